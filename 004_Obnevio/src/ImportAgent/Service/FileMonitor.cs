/*
 * Finds import profiles on a background STA thread and hands their jobs to the scheduler's workers
 * in round-robin order. Each pass reloads every profile and skips any that fail to load or use
 * schema 1.0. It keeps one ExecuteProfile per profile name in a concurrent dictionary and lets
 * each start a new round when it is ready. Many worker threads call TryGetExecuteJob, which starts
 * searching one past the profile that served last so no profile is starved. Passes repeat every
 * configured interval until stop is signaled; a one-time run makes a single pass.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

using Obnevio.ImportAgent.Library;
using Obnevio.ImportAgent.Logging;

namespace Obnevio.ImportAgent.Service
{
    public class FileMonitor : IExecuteJobProvider, IDisposable
    {
        Thread _workerThread;
        /// <summary>
        /// Keyed by profile name. Locking this dictionary also guards _lasteProfileIndex and keeps
        /// the count steady while a snapshot is indexed.
        /// </summary>
        ConcurrentDictionary<string, ExecuteProfile> _eProfiles;
        /// <summary>
        /// Index of the profile that served the last job; the next search starts one past it.
        /// </summary>
        int _lasteProfileIndex;
        ISettingProvider _settingProvider;

        public FileMonitor(ISettingProvider settingProvider)
        {
            _settingProvider = settingProvider;
            _eProfiles = new ConcurrentDictionary<string, ExecuteProfile>();
            _lasteProfileIndex = 0;
        }

        public void Start()
        {
            _workerThread = new Thread(new ThreadStart(WorkerThreadRun));
            _workerThread.SetApartmentState(System.Threading.ApartmentState.STA);
            _workerThread.Start();
        }

        public void Stop()
        {
            if (_workerThread != null)
            {
                _workerThread.Join();
                _workerThread = null;
            }
        }

        public void Dispose()
        {
            // Stopping first keeps the monitor thread from adding profiles while the existing ones
            // are being disposed.
            Stop();
            foreach (KeyValuePair<string, ExecuteProfile> profile in _eProfiles)
            {
                profile.Value.Dispose();
            }
            _eProfiles.Clear();
        }

        private void WorkerThreadRun()
        {
            try
            {
                Library.Localization.SetThreadLocale();
            }
            catch (Exception ex)
            {
                Logging.LfIALogWrapper.LocaleSettingError(Library.Resources.ResMan.GetString("ErrorSettingLocale"), ex);
            }

            do
            {
                _settingProvider.CheckIfContinue();

                ProfileSerializer.UpdateNamePathDict();

                foreach (string profileName in ProfileSerializer.GetProfileNames())
                {
                    Profile profile = null;
                    try
                    {
                        profile = ProfileSerializer.LoadProfile(profileName, false);
                        if (profile.SchemaVersion == "1.0")
                        {
                            throw new System.Exception(Library.Resources.ResMan.GetString("Error_ProfileVersionNotSupported"));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.LfIALogWrapper.ProfileError(string.Format(Library.Resources.ResMan.GetString("ErrorLoadingProfile"), profileName, ex.Message), ex.StackTrace);
                        // A profile that fails to load, or is schema 1.0, is logged and skipped
                        // for this pass only; it is loaded again on the next pass.
                        continue;
                    }

                    ExecuteProfile eProfile;
                    // GetOrAdd is thread-safe by itself. The lock keeps an addition from changing
                    // the count while TryGetExecuteJob walks its array snapshot.
                    lock (_eProfiles)
                    {
                        eProfile = _eProfiles.GetOrAdd(profileName, delegate(string name) { return new ExecuteProfile(); });
                    }

                    if (eProfile.CanRunNextRound())
                    {
                        eProfile.Execute(profile, _settingProvider);
                    }
                }

                // A one-time run stops after one pass and flags completion so idle workers can
                // exit.
                if (_settingProvider.RunOnce)
                {
                    _settingProvider.RunOnceComplete = true;
                    return;
                }

                // The interval is in seconds and is converted to milliseconds, so 60 waits 60000
                // ms. The wait ends at once if stop is signaled.
                int nInterval = (int)_settingProvider.GetSettings().lInterval;
                if (_settingProvider.IsStopped(nInterval * 1000))
                {
                    break;
                }
            }
            while (true);
        }

        public bool TryGetExecuteJob(ISettingProvider settingProvider, out ExecuteJob job, out bool noMoreJobs)
        {
            lock (_eProfiles)
            {
                if (_eProfiles.Count == 0)
                {
                    noMoreJobs = true;
                    job = null;
                    return false;
                }

                KeyValuePair<string, ExecuteProfile>[] keyValuePairArr = _eProfiles.ToArray();
                // Clamps the stored index into range, since profiles may have been added, and
                // records where the search started so each profile is visited at most once.
                // Example: with 3 profiles and an index of 5, the start is 2 and the loop checks
                // 0, 1, then 2.
                int aIndex = _lasteProfileIndex %= _eProfiles.Count;
                noMoreJobs = true;
                do
                {
                    _lasteProfileIndex++;
                    _lasteProfileIndex %= _eProfiles.Count;
                    bool profileNoMoreJobs;
                    if (keyValuePairArr[_lasteProfileIndex].Value.TryGetExecuteJob(settingProvider, out job, out profileNoMoreJobs))
                    {
                        noMoreJobs = false;
                        return true;
                    }
                    else
                    {
                        // noMoreJobs stays true only if every visited profile reports it has no
                        // jobs left.
                        noMoreJobs = noMoreJobs && profileNoMoreJobs;
                    }
                } while (_lasteProfileIndex != aIndex);

                job = null;
                return false;
            }
        }
    }
}
