/*
 * Registers the email archive as a Windows service for installation tools. A process installer and
 * a service installer named "Obnevio Email Archive Service" are created and added to Installers.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Obnevio.EmailArchive.Logging;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// RunInstaller(true) lets installer tools such as InstallUtil find and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {


        private IContainer components;

        // Required by Windows Service Control Manager to create the service
        private System.ServiceProcess.ServiceProcessInstaller EmailArchiveProcessInstaller;
        private System.ServiceProcess.ServiceInstaller EmailArchiveServiceInstaller;

        public ProjectInstaller()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Disposes the designer container only on explicit disposal; the base installer is
        /// disposed in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }






        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.EmailArchiveProcessInstaller = new ServiceProcessInstaller();
            this.EmailArchiveServiceInstaller = new ServiceInstaller();

            //
            // EmailArchiveProcessInstaller
            //
            this.EmailArchiveProcessInstaller.Password = null;
            this.EmailArchiveProcessInstaller.Username = null;
            //
            // EmailArchiveServiceInstaller
            //
            this.EmailArchiveServiceInstaller.ServiceName = "Obnevio Email Archive Service";
            //
            // ProjectInstaller
            //
            this.Installers.AddRange(new Installer[] {  this.EmailArchiveProcessInstaller,
                                                        this.EmailArchiveServiceInstaller});

        }

        #endregion
    }
}
