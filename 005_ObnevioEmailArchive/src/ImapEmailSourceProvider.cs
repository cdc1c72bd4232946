/*
 * Runs a pool of worker threads that take import profiles from the task queue, connect to each
 * profile's mail server through the client factory, and search the monitored folder and its
 * subfolders for mail. Each message found is either marked read in place or moved to a working
 * folder. It is then wrapped with its profile, id and folder and pushed onto the email queue for
 * later stages. A shared counter caps the total number of messages taken when a positive limit is
 * given, and per-folder locks stop two workers from searching the same folder at once. Start must
 * run before any work begins; Dispose stops the workers and joins them.
 */
using Obnevio.EmailArchive.Email;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Obnevio.EmailArchive.Utils;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// Desktop client which provides emails to process
    /// </summary>
    internal class ImapEmailSourceProvider
    {
        /// <summary>
        /// Raised each time a worker finds the task queue empty; the loop has no wait of its own,
        /// so any pause between dequeues comes from the handlers or from Dequeue.
        /// </summary>
        public event EventHandler Idle = (s, e) => { };
        /// <summary>
        /// Counts messages toward _totalLimit. It changes only through Interlocked and is never
        /// reset, so the cap spans the provider's whole lifetime.
        /// </summary>
        private volatile int _count;
        /// <summary>
        /// A value of zero or less turns off all counting and every limit check.
        /// </summary>
        private int _totalLimit;
        private int _threadCount;
        private IImapClientFactory _imapClientFactory;
        private IConcurrentQueue<ImportProfile> _taskQueue;
        private IConcurrentQueue<LfMailMessageWrapper> _emailQueue;
        private Thread[] _workerThreads;
        private volatile bool _terminate;
        /// <summary>
        /// Holds one lock object per server, user and folder key from GetLocation; each is created
        /// on first use and kept for the provider's lifetime.
        /// </summary>
        private ConcurrentDictionary<string, object> _locationLocks;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImapEmailSourceProvider"/> class.
        /// </summary>
        /// <param name="threadCount">The file save thread count.</param>
        /// <param name="imapClientFactory">The IMAP client factory.</param>
        /// <param name="taskQueue">The queue of profiles to import from.</param>
        /// <param name="emailQueue">The queue for checking whether a document need saving or being deleted.</param>
        public ImapEmailSourceProvider(int threadCount, IImapClientFactory imapClientFactory, IConcurrentQueue<ImportProfile> taskQueue, IConcurrentQueue<LfMailMessageWrapper> emailQueue, int totalLimit = -1)
        {
            _threadCount = threadCount;
            _imapClientFactory = imapClientFactory;
            _taskQueue = taskQueue;
            _emailQueue = emailQueue;
            _count = 0;
            _totalLimit = totalLimit;
            _locationLocks = new ConcurrentDictionary<string, object>();
        }

        /// <summary>
        /// Initialize and start the worker threads.
        /// </summary>
        public void Start()
        {
            // Each worker runs WorkerThreadRun until Dispose sets _terminate; with a thread count
            // of zero, no worker is started.
            _workerThreads = new Thread[_threadCount];
            for (int i = 0; i < _workerThreads.Length; i++)
            {
                _workerThreads[i] = new Thread(WorkerThreadRun);
                _workerThreads[i].SetApartmentState(ApartmentState.STA);
                _workerThreads[i].Start();
            }
        }

        /// <summary>
        /// Dispose the file save worker threads.
        /// </summary>
        public void Dispose()
        {
            // Workers read _terminate only at the top of their loop, so Join waits for each one to
            // finish the profile it is currently handling.
            _terminate = true;
            if (_workerThreads != null)
            {
                foreach (Thread workerThread in _workerThreads)
                {
                    if (workerThread != null)
                    {
                        workerThread.Join();
                    }
                }

                _workerThreads = null;
            }
        }

        private string GetWorkingMailBoxName(ImportProfile profile)
        {
            // With no working folder set, a fixed-name subfolder of the monitored folder is used,
            // e.g. "Inbox/" gives "Inbox/Obnevio Email Archive Service Working Folder".
            if (string.IsNullOrWhiteSpace(profile?.ImapServerSettings?.WorkingFolder))
            {
                return profile.ImapServerSettings.MonitorFolder?.TrimEnd('/') + "/Obnevio Email Archive Service Working Folder";
            }
            return profile.ImapServerSettings.WorkingFolder;
        }

        /// <summary>
        /// Retrieves emails for the profiles in <see cref="_taskQueue"/> and adds them to <see cref="_emailQueue"/>.
        /// </summary>
        private void WorkerThreadRun()
        {
            while (!_terminate)
            {
                if (_taskQueue.Dequeue(out ImportProfile profile))
                {
                    // Once the cap is reached, dequeued profiles are dropped rather than requeued;
                    // the inbox monitor's timers queue them again on their next tick.
                    if (EmailCountExceeds())
                    {
                        continue;
                    }

                    try
                    {
                        ImapServerSettingsDef settings = profile.ImapServerSettings;
                        // The parse result is ignored, so an unparsable value leaves imapAuthType
                        // at the enum's default.
                        Enum.TryParse(settings.ImapAuthType, out ImapAuthType imapAuthType);
                        string password = settings.RawPassword;
                        // For Google OAuth, the access token stored on the profile's OAuth
                        // connection is passed in place of the password; without a token the pass
                        // fails and the error is logged below.
                        if (imapAuthType == ImapAuthType.GoogleOAuth2)
                        {
                            Models.OAuthConnection existingConnection = Utils.OAuthConnectionUtils.GetOAuthConnectionByProfileId(profile.UID);
                            if (!string.IsNullOrEmpty(existingConnection?.AccessToken))
                            {
                                password = existingConnection.AccessToken;
                            }
                            else
                            {
                                throw new Exception("OAuth 2.0 configuration is required to be authorized in the configuration utility.");
                            }
                        }

                        // Opens one connection per profile pass. It is disposed once every folder
                        // has been handled, or when an exception leaves the block.
                        using (IEmailProvider imapClient = _imapClientFactory.Create(settings.Server, settings.Port, settings.UserQualifiedBySharedMailbox(), password, settings.UseSSL, imapAuthType,
                            settings.ClientId, settings.RawClientSecret, settings.TenantId))
                        {
                            LfEALogWrapper.ImapConnect(settings.Server + ":" + settings.Port, settings.UserQualifiedBySharedMailbox());
                            //Get working folder
                            IEnumerable<string> mails;

                            // A null result means the monitored folder path does not resolve on
                            // the server, which aborts this profile's pass.
                            LFMailboxInfo monitoredFolder = imapClient.GetMailbox(settings.MonitorFolder, null);

                            if (monitoredFolder == null)
                            {
                                throw new Exception("Can not find monitored folder.");
                            }

                            // Makes sure the working folder exists, so it can be left out of the
                            // folder list and used as the move target.
                            LFMailboxInfo inboxWorkingFolder = imapClient.CreateMailbox(GetWorkingMailBoxName(profile), null);


                            //Get monitored folder and its subfolders (excludes working folder, processed folder and error folder)
                            List<LFMailboxInfo> folders = imapClient.GetAllMonitoredFoldersExcludeSpecialFolder(monitoredFolder, inboxWorkingFolder,
                                profile.ImapServerSettings.SkipMonitorFolderSubfolders);

                            //Iterate through the monitored folders and do the polling
                            foreach (LFMailboxInfo folder in folders)
                            {
                                // Once the cap is hit, the remaining folders are skipped, though
                                // the loop still runs through the whole list.
                                if (EmailCountExceeds())
                                {
                                    continue;
                                }

                                // Serializes search and move on one folder across workers that
                                // dequeue the same profile, for example after a Continue requeue;
                                // the key is Server, User and folder id joined with no separator.
                                lock (_locationLocks.GetOrAdd(GetLocation(settings, folder.Id), new object()))
                                {
                                    DateTime currentPollTime = DateTime.UtcNow;
                                    // The current UTC time is passed as the search's time bound;
                                    // the Office365 provider uses it as the latest received time
                                    // to include.
                                    MailSearchResult searchResult = imapClient.Search(settings.RetrieveUnreadEmails, folder, currentPollTime);
                                    mails = searchResult.Mails;
                                    bool @continue = searchResult.Continue;

                                    foreach (string euid in mails)
                                    {
                                        // The count rises before the check, so a message is taken
                                        // only while the peeked value stays within the cap. With
                                        // _totalLimit 3, counts 1 and 2 pass (peeks 2 and 3),
                                        // while count 3 peeks 4 and is skipped. Skipped messages
                                        // still add to the count.
                                        IncreaseEmailCount();
                                        if (EmailCountExceeds())
                                        {
                                            continue;
                                        }
                                        // Unread mode leaves the message in its folder and only
                                        // marks it read, so Path is the source folder; the other
                                        // mode first moves the message to the working folder.
                                        if (settings.RetrieveUnreadEmails)
                                        {
                                            LfMailMessageWrapper mailMessage = LfMailMessageWrapper.CreateNew(imapClient.GetMailData(euid, folder), null);

                                            mailMessage.FromImapServer = true;
                                            mailMessage.EUID = euid;
                                            mailMessage.Profile = profile;

                                            // Flagging happens after the data is read and before
                                            // the message is queued, so later unread searches skip
                                            // this message.
                                            imapClient.FlagMessageToRead(euid, folder);
                                            mailMessage.Path = folder;

                                            // Retries every 100 ms until the email queue accepts
                                            // the message. This worker stays blocked meanwhile and
                                            // keeps holding the folder lock.
                                            while (!_emailQueue.Enqueue(mailMessage, false))
                                            {
                                                Thread.Sleep(100);
                                            }

                                        }
                                        else
                                        {
                                            //creat mailbox every time, else the working mailbox may be different from source folder with the same name. (A->B, A/B->B the third B!=the second B)
                                            inboxWorkingFolder = imapClient.CreateMailbox(GetWorkingMailBoxName(profile), null);

                                            //Move message to working folder
                                            string newEUID = imapClient.MoveMessage(euid, inboxWorkingFolder, folder);
                                            // Expunges the source folder after the move; the
                                            // message is then read back by the id it now has in
                                            // the working folder.
                                            imapClient.Expunge(folder);
                                            // load message to ILfEmail and enqueue
                                            LfMailMessageWrapper mailMessageWrapper = LfMailMessageWrapper.CreateNew(imapClient.GetMailData(newEUID, inboxWorkingFolder), null);

                                            mailMessageWrapper.FromImapServer = true;
                                            mailMessageWrapper.EUID = newEUID;
                                            // OriginEUID keeps the id from the monitored folder,
                                            // while EUID and Path point at the working-folder copy
                                            // that the post processor later moves or deletes.
                                            mailMessageWrapper.OriginEUID = euid;
                                            mailMessageWrapper.Profile = profile;
                                            mailMessageWrapper.Path = inboxWorkingFolder;


                                            while (!_emailQueue.Enqueue(mailMessageWrapper, false))
                                            {
                                                Thread.Sleep(100);
                                            }
                                        }
                                    }

                                    // When the search reports more mail than it returned, the
                                    // profile goes back on the task queue, so a later pass,
                                    // possibly on another worker, picks up the rest.
                                    if (@continue)
                                    {
                                        _taskQueue.Enqueue(profile, false);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure ends this profile's pass; messages already queued stay
                        // queued, and the profile waits for its next enqueue.
                        LfEALogWrapper.ImapServerError(profile.ID, e);
                    }
                }
                else
                {
                    Idle(this, null);
                }
            }
        }

        /// <summary>
        /// Counts only when a positive limit is set.
        /// </summary>
        private void IncreaseEmailCount()
        {
            if (_totalLimit > 0)
            {
                Interlocked.Increment(ref _count);
            }
        }

        /// <summary>
        /// Peeks at count + 1 without keeping the change: it increments, compares, then decrements.
        /// For example, a count of 5 with a limit of 5 gives 6 &gt; 5 and reports exceeded.
        /// </summary>
        private bool EmailCountExceeds()
        {
            if (_totalLimit > 0)
            {
                bool exceeds = Interlocked.Increment(ref _count) > _totalLimit;
                Interlocked.Decrement(ref _count);
                return exceeds;
            }

            return false;
        }

        private static string GetLocation(ImapServerSettingsDef imapServerSettings, string folder)
        {
            return imapServerSettings.Server + imapServerSettings.User + folder;
        }
    }
}
