/*
 * Runs a fixed pool of worker threads that take mail wrappers off a shared queue and import each
 * one into the repository, using per-profile sessions from ProfileSessionPool. Mails flagged as
 * coming from an IMAP server carry their own profile and end on the processed or error queue.
 * Other mails are imported for every account they list, and only the accounts that failed are
 * reported through Failure. Around each import the session's last-active time is set to 0 and then
 * to the current time, which keeps ClearInactiveSessions from disposing a session that is in use.
 */
using Obnevio.EmailArchive.Email;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils;
using Obnevio.RepositoryAccess;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// Import Email Content to LF Repository
    /// </summary>
    internal class EmailImport : IDisposable
    {
        /// <summary>
        /// Raised by a worker each time it finds the mail queue empty. The worker loops straight
        /// back to dequeue, so any pause between polls comes only from the handlers.
        /// </summary>
        public event EventHandler Idle = delegate { };
        public event EventHandler<LfMailMessageWrapper> Failure = delegate { };

        /// <summary>
        /// Number of worker threads that Start creates; with 0, no thread ever drains the mail
        /// queue.
        /// </summary>
        private int _importThreadCount;
        private IProfileProvider _profileProvider;
        private IConcurrentQueue<LfMailMessageWrapper> _mailQueue;
        /// <summary>
        /// Both queues default to null and are used only on the FromImapServer path, so they must
        /// be supplied whenever IMAP mails can arrive.
        /// </summary>
        private IConcurrentQueue<LfMailMessageWrapper> _processedQueue;
        private IConcurrentQueue<LfMailMessageWrapper> _errorQueue;

        private Thread[] _workerThreads;
        /// <summary>
        /// Volatile, so every worker sees the flag set by Dispose on its next loop check without
        /// locking.
        /// </summary>
        private volatile bool _terminate;

        public EmailImport(int threadCount, IProfileProvider profileProvider, 
            IConcurrentQueue<LfMailMessageWrapper> mailQueue,
            IConcurrentQueue<LfMailMessageWrapper> processedQueue = null,
            IConcurrentQueue<LfMailMessageWrapper> errorQueue = null)
        {
            _importThreadCount = threadCount;
            _profileProvider = profileProvider;
            _mailQueue = mailQueue;
            _processedQueue = processedQueue;
            _errorQueue = errorQueue;
        }

        public void Start()
        {
            _workerThreads = new Thread[_importThreadCount];
            for (int i = 0; i < _workerThreads.Length; ++i)
            {
                // All threads run the same loop over the same shared queues.
                _workerThreads[i] = new Thread(this.WorkerThreadRun);
                // Since we are doing silent-mode email import only to LF here, basic authentication
                // is enough and we don't need windows auth. So here make the threads execute
                // in windows's STA mode
                _workerThreads[i].SetApartmentState(ApartmentState.STA);
                _workerThreads[i].Start();
            }
        }

        public void Dispose()
        {
            // Workers are not interrupted: each finishes the mail it holds, sees the flag and
            // exits. Join waits for that, so Dispose can block for the length of one import.
            _terminate = true;
            if (_workerThreads != null)
            {
                foreach (var t in _workerThreads)
                {
                    if (t != null) t.Join();
                }
                _workerThreads = null;
            }
        }

        private void WorkerThreadRun()
        {
            while (!_terminate)
            {
                if (_mailQueue.Dequeue(out LfMailMessageWrapper mailWrapper))
                {
                    // Built once per mail and reused for rule matching against every profile and
                    // account.
                    var mailInfo = new LfMailInfo(mailWrapper.Mail);
                    if (mailWrapper.FromImapServer)
                    {
                        // A failed IMAP mail is reported and parked on the error queue. A
                        // successful one goes to the processed queue, including a mail that
                        // matched no rule.
                        if (!ExecuteImport(mailWrapper, mailInfo))
                        {
                            Failure(this, mailWrapper);
                            _errorQueue.Enqueue(mailWrapper);
                        }
                        else
                        {
                            _processedQueue.Enqueue(mailWrapper);
                        }
                    }
                    else
                    {
                        // Every listed account is tried even after a failure, and the failed ones
                        // are collected. For accounts [a, b, c] where only b fails, Failure
                        // receives a new wrapper with the same id, mail, raw data and time stamp
                        // but AccountIds [b], so a retry involves only b. Nothing is enqueued on
                        // this path.
                        var failed = new List<string>();
                        foreach (var account in mailWrapper.AccountIds)
                        {
                            if (!ExecuteImportForAccount(mailWrapper, mailInfo, account))
                            {
                                failed.Add(account);
                            }
                        }
                        if (failed.Count > 0)
                        {
                            Failure(this, LfMailMessageWrapper.CreateExisting(mailWrapper.UniqueId, mailWrapper.Mail, mailWrapper.RawData, failed, mailWrapper.TimeStamp));
                        }
                    }
                }
                else
                {
                    Idle(this, null);
                }
            }
        }

        /// <summary>
        /// A mail that fails the profile's rule group is skipped and still reports true. False
        /// comes only from a session that could not be obtained or an import that threw.
        /// </summary>
        private bool ExecuteImport(LfMailMessageWrapper mailWrapper, LfMailInfo mailInfo)
        {
            bool retVal = true;
            ImportProfile profile = mailWrapper.Profile;
            if (ImportRuleUtils.MatchRuleGroup(profile.RuleDef, mailInfo))
            {
                if (!ProfileSessionPool.TryGetSession(profile, out var session))
                {
                    return false;
                }
                EmailExecuteJob job = new EmailExecuteJob(profile);
                try
                {
                    // Setting the time to 0 marks the session busy, and
                    // ClearInactiveProfileSession skips sessions at 0, so the session cannot be
                    // disposed mid-import. The finally block restores a real time, which makes the
                    // session eligible for cleanup again.
                    ProfileSessionPool.SetSessionLastActiveTime(profile.ID, 0);
                    List<ImportWarning> exceptionsWrappers;
                    var result = job.ImportEmailToLf(mailWrapper, session, out exceptionsWrappers);
                    LogWarnings(exceptionsWrappers, mailWrapper.Profile.ImapServerSettings.User, mailWrapper.UniqueId, profile.ID);
                    LogResult(result, mailWrapper.Profile.ImapServerSettings.User, mailWrapper.UniqueId, profile.ID, mailWrapper.EUID, mailWrapper.OriginEUID);
                    // Counters are touched only after an import returns without throwing, and only
                    // once the provider is initialized.
                    if (EAPerformanceCounterProvider.Initialized)
                    {
                        EAPerformanceCounterProvider.ImportEmailCountCounter.Increment();
                        EAPerformanceCounterProvider.ImportEmailRateCounter.Increment();
                    }
                }
                catch (Exception ex)
                {
                    LogExceptions(ex, mailWrapper.Profile.ImapServerSettings.User, mailWrapper.UniqueId, profile.ID);
                    retVal = false;
                }
                finally
                {
                    ProfileSessionPool.SetSessionLastActiveTime(profile.ID, DateTime.UtcNow.Ticks);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Imports the mail under every profile of the account whose rule group matches it, and
        /// logs the match outcome per profile. A failing profile makes the result false, but the
        /// loop goes on, so one mail can succeed for some profiles and fail for others. An account
        /// whose profiles all miss returns true.
        /// </summary>
        private bool ExecuteImportForAccount(LfMailMessageWrapper mailWrapper, LfMailInfo mailInfo, string account)
        {
            bool retVal = true;
            var profiles = _profileProvider.GetImportProfiles(account);
            foreach (var profile in profiles)
            {
                if (ImportRuleUtils.MatchRuleGroup(profile.RuleDef, mailInfo))
                {
                    Logging.LfEALogWrapper.ProfileMatchResult(account, mailWrapper.UniqueId, profile.ID, true);
                    if (!ProfileSessionPool.TryGetSession(profile, out var session))
                    {
                        retVal = false;
                        continue;
                    }
                    EmailExecuteJob job = new EmailExecuteJob(profile);
                    try
                    {
                        ProfileSessionPool.SetSessionLastActiveTime(profile.ID, 0);
                        List<ImportWarning> exceptionsWrappers;
                        var result = job.ImportEmailToLf(mailWrapper, session, out exceptionsWrappers);
                        LogWarnings(exceptionsWrappers, account, mailWrapper.UniqueId, profile.ID);
                        LogResult(result, account, mailWrapper.UniqueId, profile.ID, mailWrapper.EUID, mailWrapper.OriginEUID);
                        if (EAPerformanceCounterProvider.Initialized)
                        {
                            EAPerformanceCounterProvider.ImportEmailCountCounter.Increment();
                            EAPerformanceCounterProvider.ImportEmailRateCounter.Increment();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogExceptions(ex, account, mailWrapper.UniqueId, profile.ID);
                        retVal = false;
                    }
                    finally
                    {
                        ProfileSessionPool.SetSessionLastActiveTime(profile.ID, DateTime.UtcNow.Ticks);
                    }
                }
                else
                {
                    Logging.LfEALogWrapper.ProfileMatchResult(account, mailWrapper.UniqueId, profile.ID, false);
                }
            }
            return retVal;
        }

        private void LogWarnings(List<ImportWarning> exceptionsWrappers, string account, string uniqueId, string profileId)
        {
            // A null list means there are no warnings. Entries of any type other than email,
            // attachment or distribution list are not logged.
            if (exceptionsWrappers != null)
            {
                foreach (var importErrorException in exceptionsWrappers)
                {
                    if (importErrorException.Type == ImportObjType.Email)
                    {
                        Logging.LfEALogWrapper.ImportEmailError(account, uniqueId, profileId, importErrorException.Exception);
                    }
                    else if (importErrorException.Type == ImportObjType.Attachment)
                    {
                        Logging.LfEALogWrapper.ImportAttachmentError(account, uniqueId, profileId, importErrorException.Exception);
                    }
                    else if (importErrorException.Type == ImportObjType.DistributionList)
                    {
                        Logging.LfEALogWrapper.ImportDistributionError(account, uniqueId, profileId, importErrorException.Exception);
                    }
                }
            }
        }

        private void LogResult(ImportedDocs docs, string account, string uniqueId, string profileId, string mailEUID, string mailOriginalEUID)
        {
            // Logs the repository ids of the imported mail, its attachments and its distribution
            // link, each with the account and the mail id.
            Logging.LfEALogWrapper.ImportEmailResult(account, uniqueId, docs.MailId, profileId, mailEUID, mailOriginalEUID);
            Logging.LfEALogWrapper.ImportAttachmentResult(account, uniqueId, docs.AttachmentIds);
            Logging.LfEALogWrapper.ImportDistributionResult(account, uniqueId, docs.DistributionLinkId);
        }

        private void LogExceptions(Exception ex, string account, string uniqueId, string profileId)
        {
            // An ImportException is logged under the object type its State names, and one with any
            // other State is not logged. Every other exception is logged as an email error.
            if (ex is ImportException importException)
            {
                if (importException.State == ImportObjType.Email)
                {
                    Logging.LfEALogWrapper.ImportEmailError(account, uniqueId, profileId, importException);
                }
                else if (importException.State == ImportObjType.Attachment)
                {
                    Logging.LfEALogWrapper.ImportAttachmentError(account, uniqueId, profileId, importException);
                }
                else if (importException.State == ImportObjType.DistributionList)
                {
                    Logging.LfEALogWrapper.ImportDistributionError(account, uniqueId, profileId, importException);
                }
            }
            else
            {
                Logging.LfEALogWrapper.ImportEmailError(account, uniqueId, profileId, ex);
            }
        }
    }
}
