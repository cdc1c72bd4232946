/*
 * Core service logic shared by the Windows service, console mode and one-time runs, and the
 * ISettingProvider that the monitor and workers poll. Three manual-reset events hold the shared
 * state. The stop event wakes waiting loops, the continue event holds every loop while paused, and
 * the run-once-complete event tells workers that the monitor's single pass is done. Start checks
 * the license with retries, reloads settings, then starts the file monitor and the worker pool it
 * feeds. Stop signals the threads, waits for them, disposes the OCR job instances and finally the
 * events.
 */
using System;
using System.Threading;

using Obnevio.ImportAgent.Library;
using Obnevio.ImportAgent.Logging;
using static Obnevio.ImportAgent.Library.Resources;
namespace Obnevio.ImportAgent.Service
{
    public sealed class IAServiceImpl : ISettingProvider
    {
        private ManualResetEvent _stopTrigger;
        private ManualResetEvent _continueTrigger;
        private ManualResetEvent _runOnceCompleteTrigger;

        private Settings _settings;

        FileMonitor _fileMonitor;
        FileImportScheduler _importScheduler;

        bool _runOnce;

        public event EventHandler<EventArgs> ForceStopService;

        public IAServiceImpl(bool runOnce = false)
        {
            _stopTrigger = new ManualResetEvent(false);
            // Starts signaled so loops run at once; Pause resets it.
            _continueTrigger = new ManualResetEvent(true);
            _runOnceCompleteTrigger = new ManualResetEvent(false);

            try
            {
                _settings = Persistence.LoadSettings();
            }
            catch (Exception ex)
            {
                LfIALogWrapper.SettingsError(ResMan.GetString("ErrorLoadSettings"), ex);
                throw;
            }

            _fileMonitor = new FileMonitor(this);
            _importScheduler = new FileImportScheduler(this);

            _runOnce = runOnce;
        }
       
        /// <summary>
        /// Gets a value indicating whether this instance is one time run.
        /// </summary>
        /// <value>
        ///   Returns <c>true</c> if this instance is one time run; otherwise, <c>false</c>.
        /// </value>
        public bool RunOnce
        {
            get
            {
                return _runOnce;
            }
        }

        public bool RunOnceComplete
        {
            get
            {
                // False unless this is a one-time run. WaitOne(0) only tests the event and does
                // not block.
                return _runOnce && _runOnceCompleteTrigger.WaitOne(0);
            }
            set
            {
                // Only a one-time run can be marked complete, and once set the flag cannot be
                // cleared.
                if(_runOnce && value)
                {
                    _runOnceCompleteTrigger.Set();
                }
            }

        }
        #region ISettingProvider Members

        public Settings GetSettings()
        {
            // Takes the same lock as ReloadSettings, which replaces the object.
            lock (this)
            {
                return _settings;
            }
        }

        public bool IsStopped(int millisecondTimeout)
        {
            // A timeout of zero only tests the flag; a positive timeout acts as a sleep that stop
            // can interrupt.
            return _stopTrigger.WaitOne(millisecondTimeout);
        }

        public void CheckIfContinue()
        {
            // Blocks with no timeout while paused.
            _continueTrigger.WaitOne();
        }

        #endregion

        public bool Start()
        {
            try
            {
                LicenseChecker checker = null;
                int retryDelay = 5 * 1000; // Max delay of 320 seconds
                int retry = 1;
                // Makes up to ten attempts with nine sleeps of 5, 10, 20, 40, 80, 160, 320, 320
                // and 320 s. A non-retryable error, or the tenth failure, is rethrown to the outer
                // catch, which returns false.
                while (checker == null)
                {
                    try
                    {
                        checker = LicenseChecker.GetInstance();
                    }
                    catch (Exception ex)
                    {
                        LfIALogWrapper.LicenseError(ResMan.GetString("ErrorReadingLicense"), ex.Message);

                        if (LicenseChecker.ShouldRetry(ex.Message) && retry < 10)
                        {
                            Thread.Sleep(retryDelay);
                            retry++;
                            if (retryDelay != 320000)
                                retryDelay *= 2;
                            continue;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                checker.OnGracePeriodExpire += new GracePeriodHandler(LicenseChecker_OnGracePeriodExpire);
                checker.StartTimer();
                // A demo license resets ExecuteProfile's static import counters, with 500 imports
                // remaining.
                if (checker.IsDemo)
                {
                    ExecuteProfile.bDemoLicense = true;
                    ExecuteProfile.nImportsRemaining = 500;
                    ExecuteProfile.nImportsTotal = 0;
                }
            }
            catch (Exception ex)
            {
                LfIALogWrapper.LicenseError(ResMan.GetString("ErrorReadingLicense"), ex.Message);
                return false;
            }

            // Settings are reloaded after licensing so the thread count and interval come from the
            // latest stored values.
            ReloadSettings();

            _fileMonitor.Start();
            // The monitor is also the job provider for the worker pool.
            _importScheduler.Start(_fileMonitor);

            LfIALogWrapper.ServiceStartup(Environment.MachineName);
            return true;
        }

        public void Stop()
        {
            // A one-time run lets threads finish on their own and never signals stop. Joining the
            // monitor waits for its single pass, and disposing the scheduler waits for the workers
            // to drain every job.
            if (_runOnce)
            {
                _fileMonitor.Stop();
                _importScheduler.Dispose();

                _fileMonitor.Dispose();
                DCCOcrJobManager.DisposeAllInstance();

                _runOnceCompleteTrigger.Dispose();
                _continueTrigger.Dispose();
                _stopTrigger.Dispose();
            }
            else
            {
                //Cannot guarantee OnPause will be triggered before OnStop, so we need this here.
                _continueTrigger.Set();

                // Stop is signaled before the joins so the monitor's interval wait and the
                // workers' loops can end. Workers are joined before the monitor disposes the
                // profiles they take jobs from.
                _stopTrigger.Set();
                _importScheduler.Dispose();
                _fileMonitor.Dispose();
                DCCOcrJobManager.DisposeAllInstance();

                _runOnceCompleteTrigger.Dispose();
                _continueTrigger.Dispose();
                _stopTrigger.Dispose();
            }

            LfIALogWrapper.ServiceStop();
        }

        public void Continue()
        {
            ReloadSettings();

            _continueTrigger.Set();
            LfIALogWrapper.ServiceContinue();
        }

        public void Pause()
        {
            _continueTrigger.Reset();
            LfIALogWrapper.ServicePaused();
        }

        private void LicenseChecker_OnGracePeriodExpire(object sender, GracePeriodEventArgs e)
        {
            // Immediate termination, or no days left, stops the service; otherwise only a warning
            // with the days remaining is logged.
            if (e.TerminateImmediately || e.RemainingDays <= 0)
            {
                LfIALogWrapper.LicenseError(string.Format(ResMan.GetString("ErrorReadingLicense"), e.FailedReason));
                if (ForceStopService != null)
                {
                    ForceStopService(this, new EventArgs());
                }
                this.Stop();
            }
            else
            {
                LfIALogWrapper.LicenseError(string.Format("Import Agent will shutdown after {0} days due to {1}", e.RemainingDays, e.FailedReason));
            }
        }

        private void ReloadSettings()
        {
            lock (this)
            {
                try
                {
                    // A failed reload keeps the previous settings and is only logged, while a
                    // failure in the constructor is rethrown.
                    _settings = Persistence.LoadSettings();
                    LfIALogWrapper.SettingsLoad();
                }
                catch (Exception ex)
                {
                    LfIALogWrapper.SettingsError(ResMan.GetString("ErrorLoadSettings"), ex);
                }
            }

            // Cached OCR job instances are disposed outside the lock after every reload, even a
            // failed one, so none survive a reload.
            DCCOcrJobManager.DisposeAllInstance();
        }
    }
}
