/*
 * Runs an email archiving service. Start first obtains a license and retries transient failures.
 * It then builds the components in dependency order, and Dispose tears them down in roughly
 * reverse order. Messages arrive through an SMTP listener and through IMAP sources, and both are
 * handed the raw queue; the other workers are wired together through the raw, email, processed and
 * error queues created here. When the raw or email queue goes over capacity, or an import fails,
 * messages are saved to a disk cache, and idle and scheduled events load them back. Settings come
 * from an XML or cloud store, chosen by the service mode.
 */
using System;
using System.Configuration;
using System.ServiceProcess;
using Obnevio.EmailArchive.Logging;
using Obnevio.SMTPServer;
using System.Threading;
using System.Net;
using Obnevio.EmailArchive.EmbeddedServer;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Store;
using System.Collections.Generic;
using Obnevio.EmailArchive.Email;
using System.Security.Cryptography.X509Certificates;
using Obnevio.EmailArchive.Utils;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// Owns every component and queue it creates. Most members dereference fields with the
    /// null-forgiving operator, so nothing but Start and Dispose is usable until Start has finished
    /// initializing.
    /// </summary>
    internal class EmailArchiveImpl : IDisposable
    {
        /// <summary>
        /// Raised when the license cannot be read at startup or its grace period has run out, so
        /// the host can stop the service; Dispose runs right after.
        /// </summary>
        public event EventHandler<System.EventArgs>? ForceStopService;
        private SmtpServer? _smtpServer;
        private IStore? _store;
        private Models.Configuration? _config;
        /// <summary>
        /// All five queues are sized from Cache.QueueCapability. Only the raw and email queues get
        /// overflow handlers.
        /// </summary>
        private IConcurrentQueue<LfMailMessageWrapper>? _rawEmailQueue = null;
        private IConcurrentQueue<LfMailMessageWrapper>? _emailQueue = null;
        private IConcurrentQueue<Models.ImportProfile>? _monitorTaskQueue = null;
        private IConcurrentQueue<LfMailMessageWrapper>? _processedQueue = null;
        private IConcurrentQueue<LfMailMessageWrapper>? _errorQueue = null;
        private EmailImport? _mailImport = null;
        private EmailChecker? _emailChecker = null;
        private MailCache? _mailCache = null;
        private EmailTaskScheduler? _taskScheduler = null;
        private LicenseChecker? _licenseChecker = null;
        private ServiceMode _mode;
        private ImapInboxMonitor? _monitor = null;
        private ImapEmailSourceProvider? _imap = null;
        private ImapPostProcessor? _postProcessor = null;

        /// <summary>
        /// Static, so the web server from the latest Start is visible process-wide. Dispose
        /// disposes it but leaves the reference set.
        /// </summary>
        public static EmbeddedHttpServer? EmbeddedServer = null;

        /// <summary>
        /// Demo licenses use this cap twice: as the restriction passed to the IMAP provider and as
        /// MaxNumberOfIncomingMails for SMTP.
        /// </summary>
        private static readonly long DEMO_LIMIT = 500;

        public EmailArchiveImpl()
        {

        }

        /// <summary>
        /// A license failure does not throw: it raises ForceStopService, disposes and returns
        /// normally. Failures in the later initialization steps are logged and rethrown to the
        /// caller.
        /// </summary>
        public void Start(ServiceMode mode)
        {
            try
            {
                // initial wait for 5 seconds
                int waitTimeInMilliseconds = 5000;
                int maxRetryTimes = 10;
                int retryNumber = 1;
                // Loops until a license instance is obtained. Errors that
                // LicenseChecker.ShouldRetry rejects, or a failure once retryNumber reaches 10,
                // are rethrown to the outer catch.
                while (this._licenseChecker == null)
                {
                    try
                    {
                        _licenseChecker = LicenseChecker.GetInstance();
                    }
                    catch (Exception e)
                    {
                        LfEALogWrapper.LicenseError("There was an error reading the license file. ({0})", e.Message);
                        if (LicenseChecker.ShouldRetry(e.Message) && retryNumber < maxRetryTimes)
                        {
                            System.Threading.Thread.Sleep(waitTimeInMilliseconds);
                            retryNumber += 1;

                            // wait 5, 10, 20, 40, 80, 160, then 320 seconds
                            if (waitTimeInMilliseconds != 320000)
                            {
                                // Doubling from 5000 lands exactly on 320000, so the cap holds
                                // from there. retryNumber runs from 1 to 10, which gives at most 9
                                // sleeps: 5, 10, 20, 40, 80, 160, 320, 320 and 320 seconds, about
                                // 21 minutes in total before giving up.
                                waitTimeInMilliseconds *= 2;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }

                _licenseChecker = LicenseChecker.GetInstance();
                // The handler is attached before StartTimer, so any expiry the timer reports
                // reaches it.
                _licenseChecker.OnGracePeriodExpire += LicenseChecker_OnGracePeriodExpire;
                _licenseChecker.StartTimer();
            }
            catch (Exception e)
            {
                LfEALogWrapper.LicenseError("There was an error reading the license file. This program will exit. ({0})", e.Message);
                if (ForceStopService != null)
                {
                    ForceStopService(this, new System.EventArgs());
                }
                // At this point every component field is still null, so Dispose skips its shutdown
                // and queue-draining steps.
                this.Dispose();
                return;
            }

            try
            {
                // _mode is stored first because OnUpdateProfileEvent reads it. Each step needs
                // earlier ones: the config supplies every setting, the queues must exist before
                // the cache loads into them, and the checker, importer, SMTP server, IMAP provider
                // and post-processor are all handed those queues. The scheduler starts last, so
                // its events find every target already built.
                _mode = mode;
                InitializeConfig(mode);
                InitializeWebServer();
                InitializeQueues();
                InitializeCache();
                InitializeDatabase();
                InitializeEmailChecker();
                InitializeEmailImporter(mode);
                // Performance counters exist only under the Performance flag.
                // SmtpDataImportResponder checks Initialized before incrementing them.
                if (mode.HasFlag(ServiceMode.Performance)) EAPerformanceCounterProvider.InitializePerformanceCounter();
                InitializeSmtp();
                InitializeMonitor();
                InitializeImap();
                InitializePostProcessor();
                InitializeTaskScheduler();

                LfEALogWrapper.ServiceStartup(Environment.MachineName);
            }
            catch (Exception e)
            {
                if (LfEALogWrapper.IsEnabled())
                {
                    // A ConfigException puts the path of the offending file into the log; any
                    // other error is logged with an empty path.
                    if (e is ConfigException configException)
                    {
                        LfEALogWrapper.ServiceStartUpError(configException.FilePath, configException);
                    }
                    else
                    {
                        LfEALogWrapper.ServiceStartUpError("", e);
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// In Cloud mode, profile change notifications are ignored. Otherwise the store is updated
        /// when at least one path is non-empty, for example null and a new path when a profile is
        /// added. The IMAP monitor is restarted even when both paths are empty.
        /// </summary>
        public void OnUpdateProfileEvent(string? existingProfilePath, string? newProfilePath)
        {
            if (_mode.HasFlag(ServiceMode.Cloud)) return;

            if (!String.IsNullOrEmpty(existingProfilePath) || !String.IsNullOrEmpty(newProfilePath))
            {
                _store!.UpdateProfiles(existingProfilePath, newProfilePath);
            }

            if (_monitor != null)
            {
                _monitor.Restart();
            }
        }

        private void InitializeConfig(ServiceMode mode)
        {
            StoreFactory storeFactory = new StoreFactory();
            // The Cloud flag picks the cloud store; every other mode uses the XML store. The
            // loaded object is cast directly, so a store returning another type throws
            // InvalidCastException.
            this._store = mode.HasFlag(ServiceMode.Cloud) ? storeFactory.CreateStore(StoreType.Cloud) : storeFactory.CreateStore(StoreType.Xml);

            this._config = (Models.Configuration)this._store.Load(StoreObjectType.Configuration);
        }

        private void InitializeWebServer()
        {
            EmbeddedServer = new EmbeddedHttpServer(this._config!.WebServer);
            // The embedded server can end up on a port other than the configured one. When it
            // does, the real port is written back and the configuration saved, so the stored value
            // matches.
            if (this._config.WebServer.Port != EmbeddedServer.Port)
            {
                this._config.WebServer.Port = EmbeddedServer.Port;
                this._store!.Save(StoreObjectType.Configuration, this._config);
            }
        }

        private void InitializeQueues()
        {
            _rawEmailQueue = new InMemoryConcurrentQueue<LfMailMessageWrapper>(this._config!.Cache.QueueCapability);
            _rawEmailQueue.ExceedLimits += OnRawEmailQueueFull;

            _emailQueue = new InMemoryConcurrentQueue<LfMailMessageWrapper>(this._config!.Cache.QueueCapability);
            _emailQueue.ExceedLimits += OnEmailQueueFull;

            _monitorTaskQueue = new InMemoryConcurrentQueue<ImportProfile>(this._config!.Cache.QueueCapability);
            _processedQueue = new InMemoryConcurrentQueue<LfMailMessageWrapper>(this._config!.Cache.QueueCapability);
            _errorQueue = new InMemoryConcurrentQueue<LfMailMessageWrapper>(this._config!.Cache.QueueCapability);
        }

        private void InitializeCache()
        {
            _mailCache = new MailCache(this._config!.Cache.Location);
            // Reloads Raw and Pending messages cached by earlier runs. DateTime.MaxValue is passed
            // as the timestamp, and the count is at least 1; a capacity of 0 still loads 1
            // message.
            _mailCache.LoadMessages(_rawEmailQueue!, CacheEmlType.Raw, DateTime.MaxValue, Math.Max(1, this._config!.Cache.QueueCapability));
            _mailCache.LoadMessages(_emailQueue!, CacheEmlType.Pending, DateTime.MaxValue, Math.Max(1, this._config!.Cache.QueueCapability));
        }

        private void InitializeDatabase()
        {
            DatabaseStore.Instance.Initialize(this._config!.Database.Location);
            // The OAuth refresh and cleanup run once here with the current UTC time, and again
            // whenever the scheduler raises them.
            this.OnRefreshOAuthConnection(DateTime.UtcNow);
            OnCleanupOAuthConnection(DateTime.UtcNow);
        }

        private void InitializeEmailChecker()
        {
            _emailChecker = new EmailChecker(_rawEmailQueue!, _emailQueue!);
            _emailChecker.PartialMessageFound += OnPartialMessageFound;
            _emailChecker.Idle += OnEmailCheckerIdle;
        }

        private void InitializeEmailImporter(ServiceMode mode)
        {
            ImportProfileProvider profileProvider = new ImportProfileProvider(this._store!);

            // A non-positive ThreadCount, such as 0 or -1, falls back to the machine's processor
            // count, for example 8.
            int processorThreadCount = this._config!.Import.ThreadCount;
            if (processorThreadCount <= 0)
            {
                processorThreadCount = Environment.ProcessorCount;
            }

            _mailImport = new EmailImport(processorThreadCount, profileProvider, _emailQueue!, _processedQueue!, _errorQueue!);
            _mailImport.Idle += OnEmailImportIdle;
            _mailImport.Failure += OnEmailImportFailure;
            // The importer starts before SMTP and IMAP are set up, so it can already take the
            // Pending messages the cache just reloaded.
            _mailImport.Start();
        }

        private void InitializeSmtp()
        {
            EmailRoutingValidator emailRoutingValidator = new EmailRoutingValidator(this._store!);
            SmtpServer smtpServer = new SmtpServer(GetSmtpConfig());
            // The factory is assigned before BindAndListenTo, so every connection accepted after
            // binding gets responders that push into the raw queue and check recipients with the
            // routing validator.
            smtpServer.ResponderFactoryCreator = new EmailArchiveCreateResponderFactory(smtpServer.Configuration, _rawEmailQueue!,  emailRoutingValidator);
            // Listens on all IPv4 interfaces at the configured port. GetSmtpConfig has already
            // thrown by this point if TLS is required and no certificate was found, which aborts
            // Start.
            smtpServer.BindAndListenTo(IPAddress.Any, this._config!.Smtp.Port);

            this._smtpServer = smtpServer;
        }

        private void InitializeMonitor()
        {
            // The monitor, the importer and the IMAP provider each get their own
            // ImportProfileProvider over the same store.
            var monitor = new ImapInboxMonitor(new ImportProfileProvider(this._store!), new TimerFactory(), _monitorTaskQueue!);
            monitor.Start();
            _monitor = monitor;
        }

        private void InitializeImap()
        {
            ImportProfileProvider profileProvider = new ImportProfileProvider(this._store!);
            // Demo licenses pass 500 to the provider; all others pass -1.
            int restricted = _licenseChecker!.IsDemo ? (int)DEMO_LIMIT : -1;
            // The worker count here is the processor count, not Import.ThreadCount.
            var provider = new ImapEmailSourceProvider(Environment.ProcessorCount, new ImapClientFactory(), _monitorTaskQueue!, _rawEmailQueue!, restricted);
            provider.Idle += OnEmailSourceProviderIdle;
            provider.Start();
            _imap = provider;
        }

        private void InitializePostProcessor()
        {
            var processor = new ImapPostProcessor(Environment.ProcessorCount, new ImapClientFactory(), _processedQueue!, _errorQueue!);
            processor.Idle += OnPostProcessorIdle;
            processor.Start();
            _postProcessor = processor;
        }

        private void InitializeTaskScheduler()
        {
            // The scheduler reads its intervals through EmailTaskSchedulerConfiguration, which
            // substitutes defaults for non-positive settings.
            this._taskScheduler = new EmailTaskScheduler(new EmailTaskSchedulerConfiguration(this._config!));
            this._taskScheduler.CompactDatabase += OnCompactDatabase;
            this._taskScheduler.PartialMessageReceiveTimedOut += OnPartialMessageReceiveTimedOut;
            this._taskScheduler.RetryFailedMessage += OnRetryFailedMessage;
            this._taskScheduler.ClearSession += OnClearSession;
            this._taskScheduler.RefreshOAuthConnectionAccessToken += OnRefreshOAuthConnection;
            this._taskScheduler.CleanupOAuthConnectionAccessToken += OnCleanupOAuthConnection;
            this._taskScheduler.Start();
        }

        private void OnRetryFailedMessage(DateTime timestamp)
        {
            // Failed messages saved by OnEmailImportFailure are loaded back into the email queue.
            // The scheduler's timestamp is passed where startup loading passes DateTime.MaxValue.
            _mailCache!.LoadMessages(_emailQueue!, CacheEmlType.Failed, timestamp, Math.Max(1, this._config!.Cache.QueueCapability));
        }

        private void OnPartialMessageReceiveTimedOut(DateTime timestamp)
        {
            // Partial cache entries are loaded into the email queue, not the raw queue.
            _mailCache!.LoadMessages(_emailQueue!, CacheEmlType.Partial, timestamp, Math.Max(1, this._config!.Cache.QueueCapability));
        }

        private void OnCompactDatabase(DateTime timestamp)
        {
            // One scheduler event compacts both the mail cache and the database store.
            _mailCache!.CompactDatabase();
            DatabaseStore.Instance.CompactDatabase();
        }

        private void OnRefreshOAuthConnection(DateTime timestamp)
        {
            // Collects UIDs of enabled profiles that use IMAP with an auth type parsing to
            // GoogleOAuth2 and a non-empty UID. A failed Enum.TryParse simply leaves the profile
            // out.
            List<ImportProfile> profiles = _store!.LoadAllProfiles();

            List<string> uids = new List<string>();

            foreach (var profile in profiles)
            {
                if (profile.Disabled)
                {
                    continue;
                }
                if (profile.EmailServerSettings?.Protocol == EmailProtocol.IMAP && profile.ImapServerSettings != null
                    && Enum.TryParse(profile.ImapServerSettings.ImapAuthType, out ImapAuthType authType) && authType == ImapAuthType.GoogleOAuth2
                    && !String.IsNullOrEmpty(profile.UID))
                {
                    uids.Add(profile.UID);
                }
            }

            // Wait blocks the scheduler's calling thread until the refresh completes. A failure
            // surfaces as an AggregateException.
            OAuthConnectionUtils.RefreshCache(uids).Wait();
        }

        /// <summary>
        /// Uses the same filter as OnRefreshOAuthConnection except that disabled profiles are not
        /// skipped, so their UIDs are included.
        /// </summary>
        private void OnCleanupOAuthConnection(DateTime timestamp)
        {
            List<ImportProfile> profiles = _store!.LoadAllProfiles();

            List<string> uids = new List<string>();

            foreach (var profile in profiles)
            {
                if (profile.EmailServerSettings?.Protocol == EmailProtocol.IMAP && profile.ImapServerSettings != null
                    && Enum.TryParse(profile.ImapServerSettings.ImapAuthType, out ImapAuthType authType) && authType == ImapAuthType.GoogleOAuth2
                    && !String.IsNullOrEmpty(profile.UID))
                {
                    uids.Add(profile.UID);
                }
            }

            // A non-positive lifetime becomes 60 minutes: 0 gives 60, and 90 stays 90.
            OAuthConnectionUtils.CleanupCache(uids, timestamp, this._config!.Database.OAuthCacheLifetimeInMinutes > 0 ? this._config!.Database.OAuthCacheLifetimeInMinutes : 60).Wait();
        }

        private void OnClearSession(DateTime timestamp)
        {
            ProfileSessionPool.ClearInactiveSessions(timestamp);
        }

        private SmtpServerConfiguration GetSmtpConfig()
        {
            // These defaults apply when the Smtp section is missing: no TLS, no certificate, and a
            // size limit of 0, which SmtpDataImportResponder treats as unlimited.
            bool requireClientCertificate = false;
            bool requireTLS = false;
            bool checkClientCertificate = false; // do not validate client certificate
            X509Certificate? certificate = null;
            long maxEmailSize = 0;

            if (this._config!.Smtp != null)
            {
                requireTLS = this._config.Smtp.RequireSecure;
                maxEmailSize = this._config.Smtp.MaxEmailSize;

                if (this._config.Smtp.Secure != null)
                {
                    requireClientCertificate = this._config.Smtp.Secure.ClientCertificateRequired;
                    checkClientCertificate = this._config.Smtp.Secure.CheckClientCertificate;

                    // Find the certificate
                    if (!String.IsNullOrEmpty(this._config.Smtp.Secure.CertificateThumbprint))
                    {
                        // Searches the local machine's personal store; OpenExistingOnly throws if
                        // that store does not exist. The first certificate whose thumbprint
                        // matches, ignoring case, is used, and no match leaves certificate null.
                        X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                        store.Open(OpenFlags.OpenExistingOnly);
                        foreach (X509Certificate2 cert in store.Certificates)
                        {
                            if (String.Compare(cert.Thumbprint, this._config.Smtp.Secure.CertificateThumbprint, true) == 0)
                            {
                                certificate = cert;
                                break;
                            }
                        }
                    }
                }
            }

            // A configuration that requires TLS but has no usable certificate is rejected here,
            // which fails Start.
            if (requireTLS && certificate == null)
            {
                throw new Exception("no certificate");
            }

            // STARTTLS is advertised whenever a certificate was found, whatever RequireSecure
            // says. Demo licenses cap incoming mails at 500; all others use long.MaxValue.
            return new SmtpServerConfiguration()
            {
                RequireTls = requireTLS,
                SupportStartTls = certificate != null,
                Certificate = certificate,
                CheckClientCertificate = checkClientCertificate,
                ClientCertificateRequired = requireClientCertificate,
                SslProtocols = System.Security.Authentication.SslProtocols.Default | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12,
                DefaultGreeting = "Obnevio Email Archiver",
                MaxNumberOfIncomingMails = _licenseChecker!.IsDemo ? DEMO_LIMIT : long.MaxValue,
                MaxMailMessageSize = maxEmailSize
            };
        }

        private void OnPartialMessageFound(object? sender, LfMailMessageWrapper e)
        {
            // Any exception from reassembly is recorded as Failed. The result is logged only when
            // logging is enabled.
            LfEALogWrapper.PartialEmailReceived(e.UniqueId);
            LfEALogWrapper.AddItemInCache(e.UniqueId);
            EnumPartialEmailParserResult result = EnumPartialEmailParserResult.Incomplete;
            try
            {
                result = _mailCache!.ProcessPartialMessage(e, this._emailQueue!);
            }
            catch
            {
                result = EnumPartialEmailParserResult.Failed;
            }

            if (LfEALogWrapper.IsEnabled())
            {
                LfEALogWrapper.PartialEmailReassemblyResult(e.UniqueId, result.ToString());
            }
        }

        /// <summary>
        /// Overflow handler for the raw queue. Messages from an IMAP server return false without
        /// being cached. Others are saved to the cache as Raw: a successful save returns false,
        /// while a failed save puts the message back with Enqueue(e, true) and returns true.
        /// </summary>
        private bool OnRawEmailQueueFull(object? sender, LfMailMessageWrapper e)
        {
            // if the email are pulled from imap server which will regenerate it, then ignore it.
            if (e.FromImapServer)
            {
                return false;
            }

            LfEALogWrapper.AddItemInCache(e.UniqueId);
            if (!_mailCache!.SaveMessage(e, CacheEmlType.Raw))
            {
                _rawEmailQueue!.Enqueue(e, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same flow as OnRawEmailQueueFull, for the email queue with the Pending cache type.
        /// </summary>
        private bool OnEmailQueueFull(object? sender, LfMailMessageWrapper e)
        {
            // if the email are pulled from imap server which will regenerate it, then ignore it.
            if (e.FromImapServer)
            {
                return false;
            }

            LfEALogWrapper.AddItemInCache(e.UniqueId);
            if (!_mailCache!.SaveMessage(e, CacheEmlType.Pending))
            {
                // put back to queue so we do not loss them
                _emailQueue!.Enqueue(e, true);
                return true;
            }
            return false;
        }

        private void OnEmailImportIdle(object? sender, EventArgs e)
        {
            // Refills the email queue from the Pending cache, up to the larger of 10 and the
            // capacity: a capacity of 4 loads up to 10, and 50 loads up to 50. Only when nothing
            // was loaded is the checker asked to check raw emails.
            int count = _mailCache!.LoadMessages(_emailQueue!, CacheEmlType.Pending, DateTime.MaxValue, Math.Max(10, this._config!.Cache.QueueCapability));
            if (count == 0)
            {
                _emailChecker!.CheckRawEmails();
            }
            else
            {
                LfEALogWrapper.LoadItemFromCache(count);
            }
        }

        private void OnEmailCheckerIdle(object? sender, EventArgs e)
        {
            // Refills the raw queue from the Raw cache with the same count rule, and sleeps 500 ms
            // on the calling thread when nothing was loaded.
            int count = _mailCache!.LoadMessages(_rawEmailQueue!, CacheEmlType.Raw, DateTime.MaxValue, Math.Max(10, this._config!.Cache.QueueCapability));
            if (count == 0)
            {
                // There is nothing in the cache for us to process, so sleep a little while, otherwise, CPU usage to 100%
                Thread.Sleep(500);
            }
            else
            {
                LfEALogWrapper.LoadItemFromCache(count);
            }
        }

        /// <summary>
        /// Sleeps 500 ms on the provider's calling thread every time it reports idle.
        /// </summary>
        private void OnEmailSourceProviderIdle(object? sender, EventArgs e)
        {
            // There is nothing in the cache for us to process, so sleep a little while, otherwise, CPU usage to 100%
            Thread.Sleep(500);
        }

        /// <summary>
        /// Sleeps 500 ms on the post-processor's calling thread every time it reports idle.
        /// </summary>
        private void OnPostProcessorIdle(object? sender, EventArgs e)
        {
            // There is nothing in the cache for us to process, so sleep a little while, otherwise, CPU usage to 100%
            Thread.Sleep(500);
        }


        /// <summary>
        /// Saves a failed import under the Failed type so OnRetryFailedMessage can reload it. If
        /// the save fails, the message goes back into the email queue.
        /// </summary>
        private void OnEmailImportFailure(object? sender, LfMailMessageWrapper e)
        {
            LfEALogWrapper.AddItemInCache(e.UniqueId);
            if (!_mailCache!.SaveMessage(e, CacheEmlType.Failed))
            {
                // put back to queue so we do not loss them
                _emailQueue!.Enqueue(e, true);
            }
        }

        private void LicenseChecker_OnGracePeriodExpire(object? sender, GracePeriodEventArgs e)
        {
            // The service stops when TerminateImmediately is set or RemainingDays is 0 or less,
            // for example -1. Otherwise only a warning with the days left is logged and the
            // service keeps running.
            if (e.TerminateImmediately || e.RemainingDays <= 0)
            {
                LfEALogWrapper.LicenseError("There was an error reading the license file. This program will exit. ({0})", e.FailedReason);
                if (ForceStopService != null)
                {
                    ForceStopService(this, new System.EventArgs());
                }
                this.Dispose();
                return;
            }
            LfEALogWrapper.LicenseError("Email Archiving Service will shutdown after {0} days due to {1}", e.RemainingDays, e.FailedReason);
        }

        #pragma warning disable S3881 // abstract class instead of Dispose Patter 
        /// <summary>
        /// Stops the license checker and scheduler first, so no timer events fire during teardown.
        /// It then disposes the SMTP server, monitor, IMAP provider and post-processor, and flushes
        /// the raw queue to the cache. The importer is disposed before the email queue is flushed,
        /// so messages left in that queue are saved as Pending. Finally every session is cleared by
        /// passing DateTime.MaxValue.
        /// </summary>
        public void Dispose()
        {
            LfEALogWrapper.ServiceStop();

            if (EmbeddedServer != null)
            {
                EmbeddedServer.Dispose();
            }

            if (_licenseChecker != null)
            {
                _licenseChecker.Dispose();
                _licenseChecker = null;
            }

            if (_taskScheduler != null)
            {
                _taskScheduler.Dispose();
                _taskScheduler = null;
            }

            if (_smtpServer != null)
            {
                _smtpServer.Dispose();
                _smtpServer = null;
            }

            if (_monitor != null)
            {
                _monitor.Dispose();
                _monitor = null;
            }

            if (_imap != null)
            {
                _imap.Dispose();
                _imap = null;
            }

            if (_postProcessor != null)
            {
                _postProcessor.Dispose();
                _postProcessor = null;
            }

            if (_rawEmailQueue != null)
            {
                // Calls SaveMessages repeatedly until the raw queue reports empty.
                while (!_rawEmailQueue.IsEmpty)
                {
                    this._mailCache!.SaveMessages(_rawEmailQueue, CacheEmlType.Raw);
                }
            }

            if (_mailImport != null)
            {
                _mailImport.Dispose();
            }

            if (_emailQueue != null)
            {
                while (!_emailQueue.IsEmpty)
                {
                    this._mailCache!.SaveMessages(_emailQueue, CacheEmlType.Pending);
                }
            }

            ProfileSessionPool.ClearInactiveSessions(DateTime.MaxValue);
        }
        #pragma warning restore S3881


        /// <summary>
        /// Each Create call returns a new factory with a new SmtpDataImportResponder, so each
        /// responder keeps its own message buffer. The mail queue and validator are shared.
        /// </summary>
        private class EmailArchiveCreateResponderFactory : ICreateSmtpResponderFactory
        {
            IConfiguredSmtpRestrictions _configuration;
            IConcurrentQueue<LfMailMessageWrapper> _mailQueue;
            IVerifyRoutingRule _validator;

            public EmailArchiveCreateResponderFactory(IConfiguredSmtpRestrictions configuration, IConcurrentQueue<LfMailMessageWrapper> mailQueue, IVerifyRoutingRule validator)
            {
                _configuration = configuration;
                _mailQueue = mailQueue;
                _validator = validator;
            }

            public ISmtpResponderFactory Create()
            {
                return new SmtpResponderFactory(_configuration)
                {
                    DataResponder = new SmtpDataImportResponder(_configuration, _mailQueue),
                    RecipientToResponder = new SmtpEmailRoutingResponder(_configuration, _validator)
                };
            }
        }

        /// <summary>
        /// Turns configuration values into scheduler intervals in minutes and supplies a default
        /// wherever a setting is not positive.
        /// </summary>
        private class EmailTaskSchedulerConfiguration : IEmailTaskSchedulerConfiguration
        {
            private Models.Configuration _config;

            public EmailTaskSchedulerConfiguration(Models.Configuration config)
            {
                this._config = config;
            }

            public int CompactIntervalInMinutes
            {
                get
                {
                    // For example, a CompactInterval of 0 becomes 60.
                    return (this._config.Cache.CompactInterval <= 0) ? 60 : (this._config.Cache.CompactInterval);
                }
            }

            public int PartialMessageReceiveTimeoutInMinutes
            {
                get
                {
                    return (this._config.Cache.PartialMessageReceiveTimeout <= 0) ? 30 : (this._config.Cache.PartialMessageReceiveTimeout);
                }
            }

            public int RetryIntervalInMinutes
            {
                get
                {
                    // A non-positive RetryInterval becomes 1440 minutes, which is one day.
                    return (this._config.Cache.RetryInterval <= 0) ? 60 * 24 : (this._config.Cache.RetryInterval);
                }
            }

            public int ClearSessionIntervalInMinutes
            {
                get
                {
                    // A null Import section or an empty value gives 2. Otherwise the string is
                    // parsed as is: "5" gives 5, "0" gives 0 with no fallback, and a non-numeric
                    // value throws FormatException.
                    return (this._config.Import == null || String.IsNullOrEmpty(this._config.Import.SessionIdleTimeOut)) ? 2 : Convert.ToInt32(this._config.Import.SessionIdleTimeOut);
                }
            }

            public int OAuthRefreshIntervalInMinutes
            {
                get
                {
                    // A non-positive setting becomes 45 minutes.
                    return this._config.Database.OAuthRefreshIntervalInMinutes <= 0 ? 45 : this._config.Database.OAuthRefreshIntervalInMinutes;
                }
            }

            public int OAuthCleanupIntervalInMinutes
            {
                get
                {
                    // A non-positive setting becomes 60 minutes.
                    return this._config.Database.OAuthCleanupIntervalInMinutes <= 0 ? 60 : this._config.Database.OAuthCleanupIntervalInMinutes;
                }
            }
        }
    }
}
