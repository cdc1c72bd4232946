/*
 * Runs a pool of STA worker threads that pull import jobs from an IExecuteJobProvider and execute
 * them through a per-thread ExecutionContext. Start sizes the pool from settings. Dispose returns
 * only after every worker has left its loop. A worker leaves on the provider's stop signal or, in
 * a one-time run, when no jobs remain after the monitor has finished its pass.
 */
using System;
using System.Threading;

namespace Obnevio.ImportAgent.Service
{
    public sealed class FileImportScheduler : IDisposable
    {
        ISettingProvider _settingProvider;
        Thread[] _workerThreads;

        public FileImportScheduler(ISettingProvider settingProvider)
        {
            _settingProvider = settingProvider;
        }

        public void Start(IExecuteJobProvider provider)
        {
            // A count of zero or below means one thread per logical processor, for example 8 on an
            // 8-processor machine.
            int nThreadCount = _settingProvider.GetSettings().lImportThreadCount;
            if (nThreadCount <= 0)
            {
                nThreadCount = Environment.ProcessorCount;
            }

            _workerThreads = new Thread[nThreadCount];
            for (int i = 0; i < _workerThreads.Length; ++i)
            {
                _workerThreads[i] = new Thread(new ParameterizedThreadStart(WorkerThreadRun));
                // Each worker is an STA thread, so COM objects created during its jobs live in
                // that thread's apartment.
                _workerThreads[i].SetApartmentState(System.Threading.ApartmentState.STA);
                _workerThreads[i].Start(provider);
            }
        }

        public void Dispose()
        {
            if (_workerThreads != null)
            {
                foreach (Thread t in _workerThreads)
                {
                    if (t != null)
                    {
                        t.Join();
                    }
                }

                _workerThreads = null;
            }
        }

        private void WorkerThreadRun(object state)
        {
            try
            {
                Library.Localization.SetThreadLocale();
            }
            catch (Exception ex)
            {
                Logging.LfIALogWrapper.LocaleSettingError(Library.Resources.ResMan.GetString("ErrorSettingLocale"), ex);
            }

            IExecuteJobProvider provider = state as IExecuteJobProvider;
            using (ExecutionContext context = new ExecutionContext(_settingProvider))
            {
                // Each pass first blocks while the service is paused. It then reads
                // RunOnceComplete before asking for a job, so a thread exits only if the monitor
                // had already finished its single pass before the queue turned up empty.
                while (!_settingProvider.IsStopped(0))
                {
                    _settingProvider.CheckIfContinue();
                    bool allThreadsAreCompleted = _settingProvider.RunOnceComplete;

                    ExecuteJob job;
                    bool noMoreJobs;
                    if (provider.TryGetExecuteJob(_settingProvider, out job, out noMoreJobs))
                    {
                        job.Execute(context);
                    }
                    else if (noMoreJobs && allThreadsAreCompleted)
                    {
                        return;
                    }
                    else
                    {
                        // Nothing is available yet, so the worker polls again after 200 ms.
                        Thread.Sleep(200);
                    }
                }
            }
        }
    }
}
