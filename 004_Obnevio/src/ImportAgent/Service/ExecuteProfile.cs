/*
 * Drives rounds of import for a profile. Execute walks the monitored directory breadth-first
 * through a queue of directory items, turns each eligible file into a job on a shared pending
 * queue, and ends the round with an ExecuteOneRound marker job. Worker threads pull jobs through
 * TryGetExecuteJob, share one repository session that TryGetSession hands out under a lock, and
 * report back through CompleteOneJob and CompleteOneFile. A running-job counter is reset to 0 by
 * Execute and read by CanRunNextRound, which decides when the next round may start and also logs
 * out the shared session. When bDemoLicense is set, static counters cap how many files are
 * imported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;

using Obnevio.ImportAgent.Library;
using static Obnevio.ImportAgent.Library.Resources;
using Obnevio.ImportAgent.Logging;
using Obnevio.RepositoryAccess;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// A job that executes a profile.
    /// </summary>
    public sealed class ExecuteProfile : IExecuteJobProvider, IDisposable
    {
        /// <summary>
        /// Cap on nImportsTotal under a demo license. CompleteOneFile reports true at the moment
        /// the total reaches this value, and TryGetExecuteJob uses it to tell callers that no more
        /// jobs will come.
        /// </summary>
        public const int DEMO_LIMIT = 500;

        /// <summary>
        /// Once the pending queue holds more than this many jobs, Execute stops walking
        /// directories. Unvisited directories stay in _directories, and the next Execute resumes
        /// from them instead of restarting at the root.
        /// </summary>
        private const int MAX_FILE_PER_ROUND = 10000;

        /// <summary>
        /// Jobs waiting for worker threads: file jobs, followed by the ExecuteOneRound marker that
        /// Execute enqueues at the end of each round.
        /// </summary>
        private ConcurrentQueue<ExecuteJob> _pendingFiles;
        /// <summary>
        /// Directories still to scan. The queue persists between calls to Execute, so a walk cut
        /// short by MAX_FILE_PER_ROUND continues in the next round.
        /// </summary>
        private ConcurrentQueue<ExecuteDirectoryItem> _directories;

        // The session used for Obnevio import, reused across import of one profile.
        private Session _session;

        // Indicate that we failed to create a session to Obnevio repository.
        // Set back to false in the next round of import.
        private bool _sessionCreationFailure;

        /// <summary>
        /// Guards _session in TryGetSession and CanRunNextRound, because worker threads ask for the
        /// session concurrently.
        /// </summary>
        private object _sessionLock = new object();

        /// <summary>
        /// Import slots left under a demo license, shared by every instance. TryGetExecuteJob
        /// reserves a slot by decrementing and gives it back on failure; CompleteOneJob adds one
        /// and CompleteOneFile takes one. A negative result after a decrement means no slot was
        /// free.
        /// </summary>
        public static int nImportsRemaining = -1;
        /// <summary>
        /// Files counted by CompleteOneFile under a demo license, compared against DEMO_LIMIT.
        /// </summary>
        public static int nImportsTotal = 0;
        public static bool bDemoLicense = false;

        // Indicating how many jobs are still running
        private int _runningJobs = -1;

        public ExecuteProfile()
        {
            _pendingFiles = new ConcurrentQueue<ExecuteJob>();
            _directories = new ConcurrentQueue<ExecuteDirectoryItem>();
        }

        /// <summary>
        /// Queue up jobs, prepare for one round of import.
        /// It is possible that new jobs are queued up even after worker threads have processed all the jobs in the previous round.
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="settingProvider"></param>
        public void Execute(Profile profile, ISettingProvider settingProvider)
        {
            // A disabled profile returns before the try block, as does an exhausted demo quota
            // below, so no ExecuteOneRound marker is queued in those cases.
            if (!profile.bEnabled)
                    return;

            //first we want to remove any pending jobs that might have been left over from
            //the last round... we don't not to have any jobs in that pipe when we start
            //a new round.
            ExecuteJob discard;
            // Leftover jobs from the previous round are discarded so the new round starts with an
            // empty queue. TryDequeue does all the work, so the loop body stays empty.
            while (_pendingFiles.TryDequeue(out discard))
            {

            }
            // Resets the running-job counter to 0. CanRunNextRound returns false until
            // CompleteOneJob calls drive the counter below zero again.
            Interlocked.Exchange(ref _runningJobs, 0);

            if (bDemoLicense)
            {
                // Tests whether a demo slot is free without keeping it: decrement, note a negative
                // result, then restore. With nImportsRemaining at 0 the decrement gives -1, so
                // this round is skipped.
                bool bOut = Interlocked.Decrement(ref nImportsRemaining) < 0;
                Interlocked.Increment(ref nImportsRemaining);

                if (bOut)
                    return;
            }

            // Errors while scanning are logged rather than thrown to the caller.
            try
            {
                // Outside the profile's schedule the scan is skipped, but the finally block still
                // queues the marker job.
                if (!OnSchedule(profile))
                    return;

                LongDirectoryInfo ldiSrcDir = new LongDirectoryInfo(profile.strMonitoredDirectory);

                //only enter if there are no pending directories
                if (_directories.IsEmpty)
                {
                    //first enqueue the root of our monitored folders
                    ExecuteDirectoryItem info = new ExecuteDirectoryItem()
                    {
                        FullName = ldiSrcDir.FullName,
                        BypassFolders = new List<string>()
                    };
                    // The root is seeded only when the queue is empty. A non-empty queue means the
                    // previous walk was cut short, and that walk is resumed instead.
                    _directories.Enqueue(info);
                }

                //now process all of the directories
                while (true)
                {
                    ExecuteDirectoryItem info = null;
                    // Directories come out in FIFO order and ExecuteProfileDirectory appends
                    // subdirectories at the back, so the walk is breadth-first and ends when the
                    // queue drains.
                    if (!_directories.TryDequeue(out info))
                        break;

                    ExecuteProfileDirectory(info, profile, settingProvider);

                    //don't want to monitor the file system too long...
                    if (_pendingFiles.Count > MAX_FILE_PER_ROUND)
                        break;
                }
            }
            catch (Exception ex)
            {
                LfIALogWrapper.ProfileExecuteError(string.Format(ResMan.GetString("ErrorExecutingProfile"), profile.ProfileName), ex);
            }
            finally
            {
                // The marker goes in after all file jobs this call queued, so in FIFO order
                // workers reach it after them.
                _pendingFiles.Enqueue(new ExecuteOneRound(this, profile));
            }
        }

        /// <summary>
        /// This is called to start a new round of import, after import from
        /// previous round are finished.
        /// </summary>
        /// <returns></returns>
        public bool CanRunNextRound()
        {
            // A counter below zero means the round has drained, or Execute has not yet run, since
            // the field starts at -1. Only then is the shared session logged out, so the next
            // round logs in afresh. The failure flag is cleared so that TryGetSession will try to
            // log in again.
            if (_runningJobs < 0)
            {
                lock (_sessionLock)
                {
                    if (_session != null)
                    {
                        try
                        {
                            // Logout failures are swallowed and the reference is cleared
                            // regardless, so a dead connection cannot block the next round.
                            _session.LogOut();
                            LfIALogWrapper.SessionLogOut(string.Format(ResMan.GetString("ServiceLoggedOut"), _session.Id));
                        }
                        catch { }
                        _session = null;
                    }
                }
                _sessionCreationFailure = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called when a job finishes. The decrement can take the counter from 0 to -1 and let
        /// CanRunNextRound succeed. Under a demo license it adds back one slot, balancing the
        /// decrement TryGetExecuteJob made when it handed out a job.
        /// </summary>
        public void CompleteOneJob()
        {
            Interlocked.Decrement(ref _runningJobs);
            if (bDemoLicense)
                Interlocked.Increment(ref nImportsRemaining);
        }

        /// <summary>
        /// Counts an imported file under a demo license: one slot is consumed for good and the
        /// total goes up. The call returns true only when it brings the total to exactly DEMO_LIMIT
        /// (the 500th file); later calls return false. Without a demo license it does nothing and
        /// returns false.
        /// </summary>
        public bool CompleteOneFile()
        {
            if (bDemoLicense)
            {
                Interlocked.Decrement(ref nImportsRemaining);
                return (Interlocked.Increment(ref nImportsTotal) == DEMO_LIMIT);
            }

            return false;
        }
        /// <summary>
        /// This is called by worker threads to get the next file ready for import.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public bool TryGetExecuteJob(ISettingProvider settingProvider, out ExecuteJob job, out bool noMoreJobs)
        {
            // Under a demo license a slot is reserved before dequeuing. With none left, callers
            // are told there are no more jobs only once DEMO_LIMIT files have been counted; before
            // that, slots come back as CompleteOneJob runs.
            if (bDemoLicense)
            {
                if (Interlocked.Decrement(ref nImportsRemaining) < 0)
                {
                    Interlocked.Increment(ref nImportsRemaining);

                    noMoreJobs = (nImportsTotal >= DEMO_LIMIT);
                    job = null;
                    return false;
                }

                bool bOut = InternalTryGetExecuteJob(settingProvider, out job, out noMoreJobs);

                // Nothing was handed out, so the reserved slot is given back.
                if (!bOut)
                    Interlocked.Increment(ref nImportsRemaining);

                return bOut;
            }

            return InternalTryGetExecuteJob(settingProvider, out job, out noMoreJobs);
        }

        public string GetDefaultCloudHost(string accountId)
        {
            // The account id divided by 10^9 picks a region. Ids below 1,000,000,000 give 0,
            // 1,234,567,890 gives 1, 2,xxx,xxx,xxx gives 2, and any other quotient falls back to
            // the same host as 0. A non-numeric id makes Convert.ToInt64 throw, and TryGetSession
            // catches that as a session failure.
            long id = Convert.ToInt64(accountId);
            long pop = (id / 1000000000);
            switch (pop)
            {
                case 0:
                    return "obnevio.com";
                case 1:
                    return "obnevio.ca";
                case 2:
                    return "eu.obnevio.com";
                default:
                    return "obnevio.com";
            }
        }

        /// <summary>
        /// This is called by each worker thread to establish connection to Obnevio repository.
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="LFDatabase"></param>
        /// <returns></returns>
        public bool TryGetSession(Profile profile, out Session LFDatabase, out bool performIndex)
        {
            // All session state is read and changed under the lock, so concurrent workers share
            // one login: the first caller logs in and the rest reuse that session.
            lock (_sessionLock)
            {
                // After a failed login, every caller fails fast until CanRunNextRound clears the
                // flag, instead of each worker retrying the login.
                if (_sessionCreationFailure)
                {
                    LFDatabase = null;
                    performIndex = false;
                    return false;
                }

                // if we already have a connection, reuse it
                if (_session != null)
                {
                    // Reading the index configuration doubles as a liveness check. If it throws,
                    // the session is dropped and a new one is created below.
                    try
                    {
                        performIndex = GetPerformIndexStatus(_session, profile);
                        LFDatabase = _session;
                        return true;
                    }
                    catch (Exception)
                    {
                        _session = null;
                    }
                }

                // create a new connection
                if (profile.IsCloud)
                {
                    try
                    {
                        //if the user didn't specify a cloud host, use one of the default names
                        //based on the first digit of their account Id
                        string host = profile.strCloudHost;
                        if (string.IsNullOrEmpty(host))
                        {
                            host = GetDefaultCloudHost(profile.strAccountId);
                        }

                        LFCloudDatabase lcd = new LFCloudDatabase("$_APP_ID_PLACEHOLDER_$" + ResourcesNotTranslated.ImportAgentService, host);
                        _session = lcd.GetCloudSession(profile.strAccountId, profile.strUsername, profile.strPassword);

                        // The connection feature is checked against the server serial after login.
                        // If the check throws, the catch below discards the new session.
                        string serial = _session.Repository.GetServer().Serial;
                        LicenseChecker.GetInstance().CheckConnectionFeature(serial);

                        LfIALogWrapper.SessionLogin(string.Format(
                            ResMan.GetString("ServiceLoggedIn"), profile.strAccountId, _session.UserName, profile.ProfileName, _session.Id)
                        );
                        LFDatabase = _session;
                        performIndex = GetPerformIndexStatus(_session, profile);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the cloud path, including the license check, logs out a
                        // session that is already connected, marks session creation as failed and
                        // returns false.
                        if (_session != null && _session.IsConnected)
                        {
                            try
                            {
                                _session.LogOut();
                                LfIALogWrapper.SessionLogOut(string.Format(ResMan.GetString("ServiceLoggedOut"), _session.Id));
                            }
                            catch { }
                        }
                        _session = null;
                        _sessionCreationFailure = true;

                        //log the exception
                        LfIALogWrapper.SessionError(profile.ProfileName, ex);

                        LFDatabase = null;
                        performIndex = false;
                        return false;
                    }
                }

                try
                {
                    // On-premise servers: the server string is parsed into a name and an optional
                    // port. The secure-connection flag is set when a port is given or SSL is
                    // requested; with neither, the Server defaults are used.
                    LfServerName serverName = ServerNameParser.GetLfServerName(profile.strServer);
                    Server server = null;

                    if (serverName.Port.HasValue)
                    {
                        server = new Server(serverName.Name, serverName.Port.Value);
                        server.IsConnectionSecure = profile.bUseSSL;
                    }
                    else if (profile.bUseSSL)
                    {
                        server = new Server(serverName.Name);
                        server.IsConnectionSecure = profile.bUseSSL;
                    }
                    else
                    {
                        server = new Server(serverName.Name);
                    }
                    // Refresh loads server details, so Serial is available for the license check
                    // before any repository login.
                    server.Refresh();

                    string serial = server.Serial;
                    LicenseChecker.GetInstance().CheckConnectionFeature(serial);

                    RepositoryRegistration repo = new RepositoryRegistration(server, profile.strRepository);

                    _session = new Session();
                    _session.ApplicationName = "$_APP_ID_PLACEHOLDER_$" + ResourcesNotTranslated.ImportAgentService;
                    _session.IsSecure = profile.bUseSSL;
                    // An empty user name logs in without explicit credentials; otherwise
                    // SessionLogin chooses between a Windows account and repository credentials.
                    if (string.IsNullOrEmpty(profile.strUsername))
                        _session.LogIn(repo);
                    else
                        SessionLogin(_session, repo, profile.strUsername, profile.strPassword);

                    LfIALogWrapper.SessionLogin(string.Format(
                        ResMan.GetString("ServiceLoggedIn"), repo.Name, _session.UserName, profile.ProfileName, _session.Id)
                    );
                    LFDatabase = _session;
                    performIndex = GetPerformIndexStatus(_session, profile);
                    return true;
                }
                catch (Exception ex)
                {
                    // Same cleanup as the cloud path: a connected session is logged out, the
                    // failure flag stops further attempts this round, and the error is logged.
                    if (_session != null && _session.IsConnected)
                    {
                        try
                        {
                            _session.LogOut();
                            LfIALogWrapper.SessionLogOut(string.Format(ResMan.GetString("ServiceLoggedOut"), _session.Id));
                        }
                        catch { }
                    }
                    _session = null;
                    _sessionCreationFailure = true;

                    //log the exception
                    LfIALogWrapper.SessionError(profile.ProfileName, ex);

                    LFDatabase = null;
                    performIndex = false;
                    return false;
                }
            }
        }

        private void SessionLogin(Session session, RepositoryRegistration repo, string userName, string pwd)
        {
            if (!string.IsNullOrEmpty(userName) && userName.Contains("\\"))
            {
                // Log on the domain\user here and impersonate the user.
                string[] info = userName.Split('\\');
                System.Security.Principal.WindowsImpersonationContext context = null;
                IntPtr hToken = System.IntPtr.Zero;
                try
                {
                    // Split puts the domain first and the user second, so they are passed swapped
                    // to match Impersonate's (user, domain) order. A failed Windows logon becomes
                    // an AccessDeniedException.
                    if (Impersonate(info[1], info[0], pwd, ref context, ref hToken))
                    {
                        session.LogIn(repo);
                    }
                    else
                    {
                        throw new AccessDeniedException(9010);
                    }
                }
                finally
                {
                    // Impersonation is undone and the token handle closed even when LogIn throws,
                    // so the worker thread does not keep running as the impersonated user.
                    if (context != null)
                        context.Undo();
                    Methods.CloseHandle(hToken);
                }
            }
            else
            {
                session.LogIn(userName, pwd, repo);
            }
        }

        private bool Impersonate(string user, string domain, string password, ref WindowsImpersonationContext ctx, ref IntPtr tokenPtr)
        {
            // LogonUser fills tokenPtr through the ref parameter, and the caller closes it.
            // Impersonation starts only after a successful logon, so ctx stays null on failure.
            bool bRet = Methods.LogonUser(user, domain, password, ref tokenPtr);

            if (bRet)
            {
                ctx = WindowsIdentity.Impersonate(tokenPtr);
            }

            return bRet;
        }

        public bool OnSchedule(Profile profile)
        {
            if (!profile.bEnabled)
                return false;

            // bImportAlways overrides the schedule.
            if (profile.bImportAlways)
                return true;

            // The schedule is matched against local time reduced to day of week, hour and minute.
            // The profile is on schedule if any segment contains that moment, so an empty schedule
            // never matches.
            DateTime dt = System.DateTime.Now;
            TimeOfWeek timeOfWeek = new TimeOfWeek(dt.DayOfWeek, dt.Hour, dt.Minute);

            foreach (ScheduleSegment scheduleSegment in profile.schedule)
            {
                if (scheduleSegment.IsWithinSegment(timeOfWeek))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Logs out the shared session at disposal, ignoring logout errors.
        /// </summary>
        public void Dispose()
        {
            if (_session != null)
            {
                try
                {
                    _session.LogOut();
                    LfIALogWrapper.SessionLogOut(string.Format(ResMan.GetString("ServiceLoggedOut"), _session.Id));
                }
                catch { }
                _session = null;
            }
        }

        #region Private methods

        private bool InternalTryGetExecuteJob(ISettingProvider settingProvider, out ExecuteJob job, out bool noMoreJobs)
        {
            var settings = settingProvider.GetSettings();
            if (!settings.bParallelMode)
            {
                // Without parallel mode only one file job may run at a time. The increment is a
                // probe: a result above 1 means another job holds the slot, so the caller backs
                // off with noMoreJobs false. Otherwise a file job adds one more and the probe is
                // removed, leaving a net +1 (0 becomes 1, then 2, then 1). The marker job is not
                // counted, so dequeuing it leaves the counter at 0.
                if (Interlocked.Increment(ref _runningJobs) > 1)
                {
                    Interlocked.Decrement(ref _runningJobs);
                    noMoreJobs = false;
                    job = null;
                    return false;
                }

                bool bOut = _pendingFiles.TryDequeue(out job);
                // In serial mode noMoreJobs is true only when the queue is empty, not when another
                // job is busy.
                noMoreJobs = !bOut;

                if (bOut && !(job is ExecuteOneRound))
                    Interlocked.Increment(ref _runningJobs);
                Interlocked.Decrement(ref _runningJobs);

                return bOut;
            }

            // Parallel mode hands out jobs without waiting. Each file job is counted in
            // _runningJobs; the marker job is not.
            if (_pendingFiles.TryDequeue(out job))
            {
                if (!(job is ExecuteOneRound))
                    Interlocked.Increment(ref _runningJobs);
                noMoreJobs = false;
                return true;
            }

            noMoreJobs = true;
            return false;
        }

        //returns true if ex/IA should perform indexing. Default should return false.
        private bool GetPerformIndexStatus(Session session, Profile profile)
        {
            IndexConfiguration config = Repository.GetIndexConfiguration(_session);

            //for namingtables/v10 repos, we never want to perform index.
            if (config.WillAutoIndex)
                return false;

            // otherwise return the current profile.bIndexText value in order to support
            // backwards profile.bIndexText in very old (and unsupported) versions of EX
            return profile.bIndexText;

        }

        private void ExecuteProfileDirectory(ExecuteDirectoryItem directoryItem, Profile profile, ISettingProvider settingProvider)
        {
            try
            {
                // Errors anywhere in one directory are caught and logged at the end, so the rest
                // of the queued directories are still scanned.
                LongDirectoryInfo ldiSrcDir = new LongDirectoryInfo(directoryItem.FullName);

                if (profile.bAllFiles)
                {
                    LongFileInfo[] files = ldiSrcDir.GetFiles();

                    Settings settings = settingProvider.GetSettings();
                    // Files are sorted by creation or modification date when the settings ask for
                    // it; any other order keeps the enumeration order.
                    if (settings.nImportOrder == Settings.ImportOrder.CreationDate)
                        Array.Sort(files, new FileInfoCreationDateComparer());
                    else if (settings.nImportOrder == Settings.ImportOrder.ModifiedDate)
                        Array.Sort(files, new FileInfoModifiedDateComparer());

                    foreach (LongFileInfo file in files)
                    {
                        // Files that have disappeared since enumeration are skipped, as are hidden
                        // and system files. Each remaining file becomes a job whose type the
                        // factory chooses.
                        if (LongFile.Exists(file.FullName) && ((file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) && ((file.Attributes & FileAttributes.System) != FileAttributes.System))
                        {
                            ExecuteProfileFile peFile = ExecuteProfileFileFactory.Create(this, profile, settingProvider, file);
                            _pendingFiles.Enqueue(peFile);
                        }
                    }
                }
                else
                {
                    foreach (string filter in profile.scFilter)
                    {
                        // Each filter pattern is enumerated and sorted on its own, so jobs come
                        // out grouped by filter, in scFilter order.
                        LongFileInfo[] files = ldiSrcDir.GetFiles(filter);

                        Settings settings = settingProvider.GetSettings();
                        if (settings.nImportOrder == Settings.ImportOrder.CreationDate)
                            Array.Sort(files, new FileInfoCreationDateComparer());
                        else if (settings.nImportOrder == Settings.ImportOrder.ModifiedDate)
                            Array.Sort(files, new FileInfoModifiedDateComparer());

                        foreach (LongFileInfo file in files)
                        {
                            if (LongFile.Exists(file.FullName) && ((file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) && ((file.Attributes & FileAttributes.System) != FileAttributes.System))
                            {
                                ExecuteProfileFile peFile = ExecuteProfileFileFactory.Create(this, profile, settingProvider, file);
                                _pendingFiles.Enqueue(peFile);
                            }
                        }
                    }
                }

                #region monitor sub directories

                if (profile.bMonitorSubDirectories)
                {
                    //build the list of excluded folders... obviously successFolder and failedFolder are
                    //explicitly excluded and any sub folders should be excluded as well.
                    var bypassFolders = new List<string>(directoryItem.BypassFolders);
                    string failedDir = ParseDirectory(profile.strFailedDirectory, profile, ldiSrcDir);
                    string successDir = ParseDirectory(profile.strSuccessDirectory, profile, ldiSrcDir);
                    if (!bypassFolders.Contains(failedDir))
                        bypassFolders.Add(failedDir);
                    if (!bypassFolders.Contains(successDir))
                        bypassFolders.Add(successDir);

                    LongFileSystemInfo[] dirs = ldiSrcDir.GetDirectories();
                    // A subdirectory that matches a bypass entry is not queued, which also prunes
                    // everything beneath it. All children of this directory share the same list
                    // instance.
                    foreach (LongDirectoryInfo dir in dirs)
                    {
                        if (!DirectoryInList(dir.FullName, bypassFolders))
                        {
                            _directories.Enqueue(new ExecuteDirectoryItem() { FullName = dir.FullName, BypassFolders = bypassFolders });
                        }
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                LfIALogWrapper.DeleteError(string.Format(ResMan.GetString("ErrorExecutingProfileDirectory"), profile.ProfileName, directoryItem.FullName, ex.Message), ex.StackTrace);
            }
        }
        private string ParseDirectory(string rawDir, Profile profile, LongDirectoryInfo di)
        {
            Token tokenParser = new Token();
            tokenParser.RegisterAllTokens();
            // Tokens in the raw path are substituted using the monitored directory, the current
            // directory and the profile user name.
            IIATokenSubstituteContext context = new IAFileTokenSubstituteContext(profile.strMonitoredDirectory, di, profile.strUsername);
            string parsedUserDir = tokenParser.Parse(rawDir, context);
            // Doubled backslashes are collapsed while a leading UNC prefix is kept: \\srv\\out
            // becomes \\srv\out.
            parsedUserDir = ((parsedUserDir.StartsWith("\\\\") ? "\\" : "") + parsedUserDir.Replace("\\\\", "\\"));

            // An empty monitored directory or an empty result is returned unchanged.
            if (profile.strMonitoredDirectory == "" || parsedUserDir == "")
            {
                return parsedUserDir;
            }

            if (parsedUserDir.Length >= 2)
            {
                // A UNC path, or one that starts with a drive letter such as D:\Failed, is treated
                // as absolute and returned as is.
                if (parsedUserDir.Substring(0, 2) == "\\\\" || (char.IsLetter(parsedUserDir[0]) && parsedUserDir[1] == ':'))
                {
                    return parsedUserDir;
                }
            }

            string parsedDir = profile.strMonitoredDirectory;
            // Anything else is taken as relative to the monitored directory. A separator is added
            // only when neither side supplies one, so C:\In plus Failed gives C:\In\Failed.
            if (profile.strMonitoredDirectory.ElementAt(profile.strMonitoredDirectory.Length - 1) != '\\' && parsedUserDir[0] != '\\')
            {
                parsedDir += '\\';
            }

            parsedDir += parsedUserDir;
            return parsedDir;
        }

        private bool DirectoryInList(string dir, List<string> folders)
        {
            foreach (string d in folders)
            {
                if (CompareTwoDirectoryPath(dir, d))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Compare two folder paths, need to handle path that ends with "\"
        /// </summary>
        /// <param name="dir1"></param>
        /// <param name="dir2"></param>
        /// <returns></returns>
        private bool CompareTwoDirectoryPath(string dir1, string dir2)
        {
            // Matches ignore case and trailing separators, and backslashes are normalized to the
            // platform separator, so C:\In\Done\ equals c:\in\done. Relative segments are not
            // resolved.
            return (0 == string.Compare(dir1.Replace('\\', Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar), dir2.Replace('\\', Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar), true));
        }
        #endregion
    }
}
