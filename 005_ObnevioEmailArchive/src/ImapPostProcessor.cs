/*
 * Runs worker threads that take finished messages from the processed and error queues and settle
 * them on the mail server. Each message gets its own connection from the client factory. A
 * processed message is deleted when its profile asks for permanent deletion; otherwise it is moved
 * to the processed or error folder, and the folder it sat in is then expunged. Start must run
 * before any work begins, and Dispose stops the workers and joins them.
 */
using Obnevio.EmailArchive.Email;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Logging;
using System;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using Obnevio.EmailArchive.Utils;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// Imap post processor.
    /// </summary>
    internal class ImapPostProcessor
    {
        /// <summary>
        /// Raised whenever both queues are empty on a pass; the loop itself never sleeps.
        /// </summary>
        public event EventHandler Idle = (s, e) => { };
        private int _threadCount;
        private IImapClientFactory _imapClientFactory;
        private IConcurrentQueue<LfMailMessageWrapper> _processedQueue;
        private IConcurrentQueue<LfMailMessageWrapper> _errorQueue;
        private Thread[] _workerThreads;
        /// <summary>
        /// Checked at the top of each loop, so a worker finishes its current message before Join in
        /// Dispose returns.
        /// </summary>
        private volatile bool _terminate;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImapPostProcessor"/> class.
        /// </summary>
        public ImapPostProcessor(int threadCount, IImapClientFactory imapClientFactory, IConcurrentQueue<LfMailMessageWrapper> processedQueue, IConcurrentQueue<LfMailMessageWrapper> errorQueue)
        {
            _threadCount = threadCount;
            _imapClientFactory = imapClientFactory;
            _processedQueue = processedQueue;
            _errorQueue = errorQueue;
        }

        /// <summary>
        /// Initializes and starts the worker threads.
        /// </summary>
        public void Start()
        {
            _workerThreads = new Thread[_threadCount];
            for (int i = 0; i < _workerThreads.Length; i++)
            {
                _workerThreads[i] = new Thread(PostProcess);
                _workerThreads[i].SetApartmentState(ApartmentState.STA);
                _workerThreads[i].Start();
            }
        }

        /// <summary>
        /// Dispose the file save worker threads.
        /// </summary>
        public void Dispose()
        {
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

        private void MoveMail(LfMailMessageWrapper mailMessageWrapper, bool isError)
        {
            ImportProfile profile = mailMessageWrapper.Profile;
            ImapServerSettingsDef settings = profile.ImapServerSettings;
            // Error messages always go to ErrorFolder; DeletePermanently applies only to processed
            // messages.
            string destinationFolder = isError ? settings.ErrorFolder : settings.ProcessedFolder;

            // Chooses credentials the same way as the source provider: the parse result is
            // ignored, and Google OAuth uses the stored access token in place of the password.
            Enum.TryParse(settings.ImapAuthType, out ImapAuthType imapAuthType);
            string password = settings.RawPassword;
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
            using (IEmailProvider client = _imapClientFactory.Create(settings.Server, settings.Port, settings.UserQualifiedBySharedMailbox(), password, settings.UseSSL, imapAuthType,
                            settings.ClientId, settings.RawClientSecret, settings.TenantId))
            {
                LfEALogWrapper.ImapConnect(settings.Server + ":" + settings.Port, settings.UserQualifiedBySharedMailbox());
                // Path is the folder recorded by the source provider: the working folder after a
                // move, or the source folder in unread mode.
                if (!isError && settings.DeletePermanently)
                {
                    client.DeleteMessage(mailMessageWrapper.EUID, mailMessageWrapper.Path);
                }
                else
                {
                    // CreateMailbox supplies the destination folder's id; with the Office365
                    // provider, an existing folder at that path is reused.
                    LFMailboxInfo destFolder = client.CreateMailbox(destinationFolder, null);
                    client.MoveMessage(mailMessageWrapper.EUID, destFolder, mailMessageWrapper.Path);
                }
                // Runs on the source folder after either action; with the Office365 provider,
                // Expunge does nothing.
                client.Expunge(mailMessageWrapper.Path);
            }
        }

        /// <summary>
        /// Move emails to their designated destinations.
        /// </summary>
        private void PostProcess()
        {
            while (!_terminate)
            {
                // The processed queue is checked first on every pass, so error messages are
                // handled only when it is empty.
                if (_processedQueue.Dequeue(out LfMailMessageWrapper mailMessageWrapper))
                {
                    // Logged on dequeue, before the move runs; a later failure adds an
                    // ImapServerError entry, but the message is not queued again.
                    LfEALogWrapper.PostProcessSuccess(mailMessageWrapper.Profile.ID, mailMessageWrapper.EUID);

                    try
                    {
                        MoveMail(mailMessageWrapper, false);
                    }
                    catch (Exception e)
                    {
                        LfEALogWrapper.ImapServerError(mailMessageWrapper.Profile.ID, e);
                    }
                }
                else if (_errorQueue.Dequeue(out mailMessageWrapper))
                {
                    LfEALogWrapper.PostProcessError(mailMessageWrapper.Profile.ID, mailMessageWrapper.EUID);

                    try
                    {
                        MoveMail(mailMessageWrapper, true);
                    }
                    catch (Exception e)
                    {
                        LfEALogWrapper.ImapServerError(mailMessageWrapper.Profile.ID, e);
                    }
                }
                else
                {
                    Idle(this, null);
                }
            }
        }
    }
}
