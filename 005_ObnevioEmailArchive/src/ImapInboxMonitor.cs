/*
 * Starts one repeating timer per enabled IMAP profile; each tick logs the poll and puts the
 * profile on the task queue that the ImapEmailSourceProvider workers read. Restart tears down
 * every timer and rebuilds the set from a fresh profile load, and Dispose stops and releases the
 * timers.
 */
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Timers;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// Imap inbox monitor.
    /// </summary>
    internal class ImapInboxMonitor
    {
        #region Variables

        private IProfileProvider _profileProvider;
        private ITimerFactory _timerFactory;
        private IConcurrentQueue<ImportProfile> _taskQueue;
        /// <summary>
        /// Holds the timers created by Start; it is null after Dispose.
        /// </summary>
        List<ITimer> _timers;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ImapInboxMonitor"/> class.
        /// </summary>
        /// <param name="profileProvider">The provider of the profiles to import from.</param>
        /// <param name="timerFactory">The factory for the polling timers.</param>
        /// <param name="taskQueue">The queue for checking whether new emails need to be picked up.</param>
        public ImapInboxMonitor(IProfileProvider profileProvider, ITimerFactory timerFactory, IConcurrentQueue<ImportProfile> taskQueue)
        {
            _profileProvider = profileProvider;
            _timerFactory = timerFactory;
            _taskQueue = taskQueue;
            _timers = new List<ITimer>();
        }

        /// <summary>
        /// Refreshes imap inbox objects.
        /// </summary>
        public void Start()
        {
            IEnumerable<ImportProfile> profiles = _profileProvider.GetAllProfiles();

            foreach (ImportProfile profile in profiles)
            {
                // Profiles with no email server settings, with another protocol, or marked
                // disabled get no timer.
                if (profile.EmailServerSettings != null && profile.EmailServerSettings.Protocol == EmailProtocol.IMAP)
                {
                    if (profile.Disabled)
                    {
                        continue;
                    }

                    try
                    {
                        ElapsedEventHandler timerTriggered = CreateTimedEvent(profile);
                        // PollingInterval is handed to the timer factory unchanged as the tick
                        // period.
                        ITimer updateTimer = _timerFactory.Create(profile.ImapServerSettings.PollingInterval, timerTriggered, true); 
                        _timers.Add(updateTimer);
                        updateTimer.Start();
                        // Runs the handler once right away, with null event args, so the first
                        // poll does not wait a full interval.
                        timerTriggered(updateTimer, null);
                    }
                    catch (Exception ex)
                    {
                        // A failing profile is logged and skipped, and the remaining profiles
                        // still get their timers.
                        LfEALogWrapper.ImapServerError(profile.ID, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Restart imap inbox objects.
        /// </summary>
        public void Restart()
        {
            // Restart the refresh timer
            if (_timers != null)
            {
                // Old timers are stopped and disposed before Start adds new ones, so each profile
                // ends up with a single timer rather than two.
                foreach (ITimer timer in _timers)
                {
                    timer.Stop();
                    timer.Dispose();
                }
                _timers.Clear();
                _timers = null;
            }
            _timers = new List<ITimer>();
            Start();
        }

        /// <summary>
        /// Stop polling and release resources
        /// </summary>
        public void Dispose()
        {
            if (_timers != null)
            {
                foreach (ITimer timer in _timers)
                {
                    timer.Stop();
                    timer.Dispose();
                }
                _timers.Clear();
                _timers = null;
            }
        }

        private ElapsedEventHandler CreateTimedEvent(ImportProfile profile)
        {
            // The closure captures the profile, so every tick enqueues the same object loaded at
            // Start; changed settings take effect only after Restart.
            return delegate (object source, ElapsedEventArgs args)
            {
                LfEALogWrapper.PollingTriggered(profile.ID);
                _taskQueue.Enqueue(profile, false);
            };
        }
    }
}
