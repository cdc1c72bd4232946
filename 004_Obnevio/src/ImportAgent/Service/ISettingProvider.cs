namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Interface used to make a call that will return the settings for the Import Agent
    /// </summary>
    public interface ISettingProvider
    {
        /// <summary>
        /// Gets settings for Import Agent excluding repository specific settings
        /// </summary>
        Library.Settings GetSettings();

        /// <summary>
        /// RunOnce is set to true if the run once importing option is turned on
        /// </summary>
        bool RunOnce { get; }

        /// <summary>
        /// true if the user wants to run the once importing job, but the job has been completed
        /// </summary>
        bool RunOnceComplete { get; set; }

        /// <summary>
        /// Method that returns if a service has been stopped
        /// </summary>
        bool IsStopped(int millisecondTimeout);

        /// <summary>
        /// Checks the thread state, with the servicestop thread constitutes locking in the import agent
        /// if the service is stopping
        /// </summary>
        void CheckIfContinue();
    }
}
