namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    /// <summary>
    /// The Email Archive Windows service as the main window starts, stops and shows it.
    /// </summary>
    internal class LfEmailArchiveServiceUtil
    {
        /// <summary>
        /// The name the service installer registers (005 ProjectInstaller).
        /// </summary>
        private const string ServiceName = "Obnevio Email Archive Service";

        public static readonly LfEmailArchiveServiceUtil Instance = new LfEmailArchiveServiceUtil();

        private LfEmailArchiveServiceUtil()
        {
        }

        /// <summary>
        /// False also when the service is not installed or cannot be queried.
        /// </summary>
        public bool CanStartService
        {
            get { return WindowServiceManager.IsServicePausedOrStopped(ServiceName); }
        }

        public bool CanStopService
        {
            get { return WindowServiceManager.IsServiceRunning(ServiceName); }
        }

        public void StartService()
        {
            WindowServiceManager.StartService(ServiceName);
        }

        public void StopService()
        {
            WindowServiceManager.StopService(ServiceName);
        }
    }
}
