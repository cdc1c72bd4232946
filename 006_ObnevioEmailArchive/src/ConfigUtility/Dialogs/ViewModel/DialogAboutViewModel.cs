using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    /// <summary>
    /// Backs the About dialog: this program's version and the version of the service program
    /// installed beside it.
    /// </summary>
    public class DialogAboutViewModel
    {
        /// <summary>
        /// The service program's file name (005's assembly name).
        /// </summary>
        private const string ServiceExeName = "EmailArchive.exe";

        public Window Owner { get; set; }

        public string Version
        {
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion; }
        }

        /// <summary>
        /// The service's file version, or a note that it is not installed beside this program.
        /// </summary>
        public string ServiceVersion
        {
            get
            {
                var serviceExe = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ServiceExeName);
                return File.Exists(serviceExe) ? FileVersionInfo.GetVersionInfo(serviceExe).FileVersion : Resources.DialogAbout_Label_ServiceExeNotAvailable;
            }
        }

        public string CopyRight
        {
            get { return Resources.DialogAbout_Text_CopyRightStr; }
        }
    }
}
