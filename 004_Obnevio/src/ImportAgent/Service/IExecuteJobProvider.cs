namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Interface that is used to make the call for the job a job provider is responsible for to produce an execute job that needs to be executed
    /// </summary>
    public interface IExecuteJobProvider
    {
        /// <summary>
        /// Returns true only when fileImport holds a job; noMoreJobs reports separately that the
        /// provider has nothing left.
        /// </summary>
        bool TryGetExecuteJob(ISettingProvider settingProvider, out ExecuteJob fileImport, out bool noMoreJobs);
    }
}
