/*
 * Drives periodic maintenance from one one-minute timer. Start registers each task event with its
 * interval in minutes, read from the configuration, and starts the timer. On every tick a running
 * minute count advances, and each event whose interval divides the count is raised with a cutoff
 * time of now minus that interval. After the events run, a full garbage collection with large
 * object heap compaction is forced.
 */
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils;
using System;
using System.Timers;

namespace Obnevio.EmailArchive
{
    internal class EmailTaskScheduler : IDisposable
    {
        public delegate void TaskEventHandler(DateTime timeStamp);

        public event TaskEventHandler PartialMessageReceiveTimedOut = delegate { };
        public event TaskEventHandler RetryFailedMessage = delegate { };
        public event TaskEventHandler CompactDatabase = delegate { };
        public event TaskEventHandler ClearSession = delegate { };
        public event TaskEventHandler RefreshOAuthConnectionAccessToken = delegate { };
        public event TaskEventHandler CleanupOAuthConnectionAccessToken = delegate { };

        private System.Timers.Timer _timer;
        private IEmailTaskSchedulerConfiguration _config;
        private int _totalMinutes;
        private System.Collections.Generic.List<Tuple<int, TaskEventHandler>> _handlers;

        public EmailTaskScheduler(IEmailTaskSchedulerConfiguration config)
        {
            _config = config;
            // The interval is in milliseconds. Setting Enabled already starts the timer, so ticks
            // before Start advance _totalMinutes while no handlers are registered.
            _timer = new System.Timers.Timer(60 * 1000);
            _timer.Enabled = true;
            _timer.AutoReset = true;
            _timer.Elapsed += this.OneMinuteElapsed;
            _totalMinutes = 0;
            _handlers = new System.Collections.Generic.List<Tuple<int, TaskEventHandler>>();
        }

        public void Start()
        {
            // Intervals are read once here, so later configuration changes are not seen.
            _handlers.Add(new Tuple<int, TaskEventHandler>(_config.PartialMessageReceiveTimeoutInMinutes, PartialMessageReceiveTimedOut));
            _handlers.Add(new Tuple<int, TaskEventHandler>(_config.RetryIntervalInMinutes, RetryFailedMessage));
            _handlers.Add(new Tuple<int, TaskEventHandler>(_config.CompactIntervalInMinutes, CompactDatabase));
            _handlers.Add(new Tuple<int, TaskEventHandler>(_config.ClearSessionIntervalInMinutes, ClearSession));
            _handlers.Add(new Tuple<int, TaskEventHandler>(_config.OAuthRefreshIntervalInMinutes, RefreshOAuthConnectionAccessToken));
            _handlers.Add(new Tuple<int, TaskEventHandler>(_config.OAuthCleanupIntervalInMinutes, CleanupOAuthConnectionAccessToken));
            _timer.Start();
        }

        private void OneMinuteElapsed(Object sender, ElapsedEventArgs e)
        {
            _totalMinutes++;
            foreach (var handler in _handlers)
            {
                // Intervals must be positive, because 0 makes the modulo throw. With an interval
                // of 15 the event fires at minutes 15, 30 and 45, and each time receives the
                // current UTC time minus 15 minutes.
                if (_totalMinutes % handler.Item1 == 0)
                {
                    handler.Item2(DateTime.UtcNow.AddMinutes(0 - handler.Item1));
                }
            }
           
            // The setting applies only to the next blocking full collection, which the following
            // Collect forces, and then resets itself.
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            System.GC.Collect();
        }

        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
