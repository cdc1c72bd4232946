using Obnevio.EmailArchive.Logging;

namespace Obnevio.EmailArchive
{
    partial class EmailArchiveService
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.ServiceProcess.ServiceController EmailArchiveServiceController;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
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
            this.EmailArchiveServiceController = new System.ServiceProcess.ServiceController();
            // 
            // EmailArchiveServiceController
            // 
            this.EmailArchiveServiceController.ServiceName = "Obnevio Email Archive Service";
            // 
            // EmailArchiveService
            // 
            this.ServiceName = "Obnevio Email Archive Service";
        }

        #endregion Component Designer generated code
    }
}
