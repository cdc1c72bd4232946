// Stand-in for the job manager of the distributed processing library (Obnevio.DistributedProcessing.Common): no
// job server is to be had here, so a submitted job runs at once in this process.
using System;

namespace Obnevio.DistributedProcessing.Common
{
    /// <summary>
    /// A unit of work for the job server.
    /// </summary>
    public abstract class DccJob
    {
        public abstract void Run();
    }

    /// <summary>
    /// Submits jobs to the job server of a scheduler.
    /// </summary>
    public class DccJobManager : IDisposable
    {
        public DccJobManager(string schedulerName, int portNumber)
        {
            SchedulerName = schedulerName;
            PortNumber = portNumber;
        }

        public string SchedulerName { get; }

        public int PortNumber { get; }

        public void SubmitJob(DccJob job)
        {
            job.Run();
        }

        public void Dispose()
        {
        }
    }
}
