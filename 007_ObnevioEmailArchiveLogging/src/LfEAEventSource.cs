/*
 * Writes the mail archive service's diagnostic events through one shared EventSource object that
 * callers reach through the static Log property. Each public method is a typed event: its Event
 * attribute fixes the event ID, level, keyword, channel and message template, and the body repeats
 * that ID in a guarded WriteEvent call with the arguments in parameter order. The events fall into
 * groups by keyword: service state, SMTP, session, mail parsing, import, cache, profile, IMAP and
 * access token. Error events go to the Admin channel, Informational ones to Operational and
 * Verbose tracing to Debug.
 */
using System;
using System.Diagnostics.Tracing;

namespace Obnevio.EmailArchive.Logging
{
    /// <summary>
    /// The source name comes from the EaEventSourceName constant, so listeners and trace sessions
    /// must enable the source by that string; changing the constant changes what those tools
    /// subscribe to.
    /// </summary>
    [EventSource(Name = EaEventSourceName)]
    public sealed class LfEAEventSource : EventSource
    {
        #region Instance private members
        /// <summary>
        /// The private constructor leaves Log as the only way for outside code to get an instance,
        /// so callers all share one object.
        /// </summary>
        private LfEAEventSource() { }
        /// <summary>
        /// Lazy defers construction until the first read of Log; in Lazy's default thread-safety
        /// mode, concurrent first reads still create only one instance.
        /// </summary>
        private static readonly Lazy<LfEAEventSource> Instance = new Lazy<LfEAEventSource>(() => new LfEAEventSource());
        private const string EaEventSourceName = "Obnevio-EmailArchive-Service";
        #endregion
        /// <summary>
        /// Callers write events as, for example, LfEAEventSource.Log.ServiceStop(); the first
        /// access runs the Lazy factory.
        /// </summary>
        public static LfEAEventSource Log
        {
            get
            {
                return Instance.Value;
            }
        }
        /// <summary>
        /// EventSource looks for a nested class named Keywords when it builds its manifest, so this
        /// class name and its public constants matter. Each value is a single distinct bit, so a
        /// listener can combine groups, e.g. SMTP | IMAP = 2 | 256 = 258; no constant here uses 4.
        /// </summary>
        public class Keywords
        {
            public const EventKeywords ServiceState = (EventKeywords)1;
            public const EventKeywords SMTP = (EventKeywords)2;
            public const EventKeywords Session = (EventKeywords)8;
            public const EventKeywords MailParse = (EventKeywords)16;
            public const EventKeywords Import = (EventKeywords)32;
            public const EventKeywords Cache = (EventKeywords)64;
            public const EventKeywords Profile = (EventKeywords)128;
            public const EventKeywords IMAP = (EventKeywords)256;
            public const EventKeywords AccessToken = (EventKeywords)512;
        }

        /// <summary>
        /// Event IDs must stay unique and must match the number passed to WriteEvent in the body;
        /// the IDs are not in file order (25 and 26 sit after 11, 30 after 18), so check every
        /// attribute before choosing a new one.
        /// </summary>
        [Event(1, Level = EventLevel.Informational, Message = "Service starts on Server {0}", Keywords = Keywords.ServiceState, Channel = EventChannel.Operational)]
        public void ServiceStartup(string host)
        {
            // Because the guard passes EventKeywords.All, in effect it only checks that some
            // listener enabled this source at Informational or a more detailed level; per-keyword
            // filtering is left to WriteEvent. Skipping the call when nothing listens avoids
            // packing the arguments.
            if (IsEnabled(EventLevel.Informational, EventKeywords.All))
                WriteEvent(1, host);
        }

        /// <summary>
        /// Placeholders are numbered by parameter position: type fills {0}, message {1} and
        /// stackTrace {2}; each \n \n pair puts a line holding one space between the sections.
        /// </summary>
        [Event(2, Level = EventLevel.Error, Message = "{0}\n \nMessage: {1}\n \nStackTrace: {2}", Keywords = Keywords.ServiceState, Channel = EventChannel.Admin)]
        public void ServiceStartUpError(string type, string message, string stackTrace)
        {
            // A null stack trace is replaced by an empty string, so the StackTrace section is
            // simply blank; type and message are passed on as given.
            if (IsEnabled(EventLevel.Error, EventKeywords.All))
                WriteEvent(2, type, message, stackTrace ?? string.Empty);
        }

        /// <summary>
        /// The whole event text is the caller's message, because the template is just {0}.
        /// </summary>
        [Event(3, Level = EventLevel.Error, Message = "{0}", Keywords = Keywords.ServiceState, Channel = EventChannel.Admin)]
        public void LicenseError(string message)
        {
            if (IsEnabled(EventLevel.Error, EventKeywords.All))
                WriteEvent(3, message);
        }
        /// <summary>
        /// This event has no payload, so WriteEvent gets only the ID and the message is fixed text.
        /// </summary>
        [Event(4, Level = EventLevel.Informational, Message = "Service stopped.", Keywords = Keywords.ServiceState, Channel = EventChannel.Operational)]
        public void ServiceStop()
        {
            if (IsEnabled(EventLevel.Informational, EventKeywords.All))
                WriteEvent(4);
        }

        // SMTP Server
        [Event(5, Level = EventLevel.Verbose, Message = "Started listening to {0}:{1}", Keywords = Keywords.SMTP, Channel = EventChannel.Debug)]
        public void SmtpListenStart(string address, string port)
        {
            // Verbose events like this one are written only when a listener asks for Verbose, the
            // most detailed level, and they go to the Debug channel.
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(5, address, port);
        }

        [Event(6, Level = EventLevel.Verbose, Message = "Client connected from {0}", Keywords = Keywords.SMTP, Channel = EventChannel.Debug)]
        public void SmtpClientConnect(string remoteEndPoint)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(6, remoteEndPoint);
        }

        [Event(7, Level = EventLevel.Verbose, Message = "TSL authentication result: {0}", Keywords = Keywords.SMTP, Channel = EventChannel.Debug)]
        public void SmtpTslResult(string ret)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(7, ret);
        }

        [Event(8, Level = EventLevel.Verbose, Message = "Mail recipient accepted.", Keywords = Keywords.SMTP, Channel = EventChannel.Debug)]
        public void SmtpRecipientAccept()
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(8);
        }

        [Event(9, Level = EventLevel.Verbose, Message = "Mail recipient ({0}) rejected.", Keywords = Keywords.SMTP, Channel = EventChannel.Debug)]
        public void SmtpRecipientReject(string recipient)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(9, recipient);
        }

        /// <summary>
        /// Unlike the nearby SMTP trace events, this one is Informational and goes to Operational,
        /// so listeners enabled at Informational receive it while the Verbose connect and recipient
        /// events stay silent.
        /// </summary>
        [Event(10, Level = EventLevel.Informational, Message = "{0}", Keywords = Keywords.SMTP, Channel = EventChannel.Operational)]
        public void SmtpMailReceived(string msg)
        {
            if (IsEnabled(EventLevel.Informational, EventKeywords.All))
                WriteEvent(10, msg);
        }

        [Event(11, Level = EventLevel.Verbose, Message = "Client disconnected from {0}", Keywords = Keywords.SMTP, Channel = EventChannel.Debug)]
        public void SmtpClientDisconnect(string remoteEndPoint)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(11, remoteEndPoint);
        }

        /// <summary>
        /// These two session events carry Keywords.SMTP, not Keywords.Session, so a listener that
        /// filters on Session (8) alone does not receive them.
        /// </summary>
        [Event(25, Level = EventLevel.Verbose, Message = "Session connected from {0}", Keywords = Keywords.SMTP, Channel = EventChannel.Debug)]
        public void SmtpSessionConnect(string remoteEndPoint)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(25, remoteEndPoint);
        }

        [Event(26, Level = EventLevel.Verbose, Message = "Session disconnected from {0}", Keywords = Keywords.SMTP, Channel = EventChannel.Debug)]
        public void SmtpSessionDisconnect(string remoteEndPoint)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(26, remoteEndPoint);
        }

        /// <summary>
        /// Four arguments go beyond the typed string overloads of WriteEvent, so this call resolves
        /// to WriteEvent(int, params object[]), which builds an argument array on each write.
        /// </summary>
        [Event(12, Level = EventLevel.Error, Message = "{0}\n \n{1}\n \nMessage: {2}\n \nStackTrace: {3}", Keywords = Keywords.SMTP, Channel = EventChannel.Admin)]
        public void SmtpError(string description, string type, string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Error, EventKeywords.All))
                WriteEvent(12, description, type, message, stackTrace ?? string.Empty);
        }
        #region Import Email
        [Event(13, Level = EventLevel.Verbose, Message = "Mail ({0}) : {1}", Keywords = Keywords.MailParse, Channel = EventChannel.Debug)]
        public void ParseResult(string msgId, string summary)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(13, msgId, summary);
        }

        [Event(14, Level = EventLevel.Verbose, Message = "Partial email ({0}) received", Keywords = Keywords.MailParse, Channel = EventChannel.Debug)]
        public void PartialEmailReceived(string msgId)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(14, msgId);
        }

        [Event(15, Level = EventLevel.Verbose, Message = "{0}: \n \n {1}", Keywords = Keywords.MailParse, Channel = EventChannel.Debug)]
        public void PartialEmailReassemblyResult(string msgId, string summary)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(15, msgId, summary);
        }

        /// <summary>
        /// This event carries Keywords.Import (32), not MailParse (16), so a listener that enables
        /// only MailParse does not see it.
        /// </summary>
        [Event(16, Level = EventLevel.Verbose, Message = "Account ({0}): Mail ({1}): \n \n {2}", Keywords = Keywords.Import, Channel = EventChannel.Debug)]
        public void ProfileMatchResult(string accountId, string msgId, string summary)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(16, accountId, msgId, summary);
        }

        #endregion
        #region Session events
        /// <summary>
        /// profileId is the third parameter but fills {2} at the start of the text, e.g. ("R1",
        /// "U1", "P1") renders "Session created in profile 'P1'. Repository: R1. User: U1".
        /// </summary>
        [Event(17, Level = EventLevel.Informational, Message = "Session created in profile '{2}'. Repository: {0}. User: {1}", Keywords = Keywords.Session, Channel = EventChannel.Operational)]
        public void SessionLogin(string repository, string userName, string profileId)
        {
            if (IsEnabled(EventLevel.Informational, EventKeywords.All))
                WriteEvent(17, repository, userName, profileId);
        }

        [Event(18, Level = EventLevel.Informational, Message = "Session logged out in profile '{2}'. Repository: {0}. User: {1}", Keywords = Keywords.Session, Channel = EventChannel.Operational)]
        public void SessionLogOut(string repository, string userName, string profileId)
        {
            if (IsEnabled(EventLevel.Informational, EventKeywords.All))
                WriteEvent(18, repository, userName, profileId);
        }


        /// <summary>
        /// The payload keeps method order (repository {0}, userName {1}, errorType {2}, message
        /// {3}, stackTrace {4}, profileId {5}) while the template uses those fields out of order,
        /// so WriteEvent arguments must follow the parameter list, not the text.
        /// </summary>
        [Event(30, Level = EventLevel.Error, Message = "Exception occurred in profile '{5}' when user {1} tries to login repository {0}.\n\n{2}\n \nMessage: {3}\n \nStackTrace: {4}", Keywords = Keywords.Session, Channel = EventChannel.Admin)]
        public void SessionError(string repository, string userName, string errorType, string message, string stackTrace, string profileId)
        {
            // Six arguments take the params object[] overload; only stackTrace is null-coalesced.
            if (IsEnabled(EventLevel.Error, EventKeywords.All))
                WriteEvent(30, repository, userName, errorType, message, stackTrace ?? string.Empty, profileId);
        }
        #endregion
        #region Import Email service events
        /// <summary>
        /// This is the Informational, Operational counterpart to ImportEmailError; profileId is the
        /// fourth parameter and fills {3} at the end of the first line.
        /// </summary>
        [Event(19, Level = EventLevel.Informational, Message = "Account {0}: Mail ({1}) in profile {3}: \n \n {2}", Keywords = Keywords.Import, Channel = EventChannel.Operational)]
        public void ImportEmailResult(string accountId, string msgId, string summary, string profileId)
        {
            if (IsEnabled(EventLevel.Informational, EventKeywords.All))
                WriteEvent(19, accountId, msgId, summary, profileId);
        }

        /// <summary>
        /// msgId and profileId come last in the parameter list but appear first in the text as {4}
        /// and {5}; type, message and stackTrace fill the later sections.
        /// </summary>
        [Event(20, Level = EventLevel.Error, Message = "Account {0}: Exception occurred when processing mail ({4}) in profile '{5}'.\n \n{1}\n \nMessage: {2}\n \nStackTrace: {3}", Keywords = Keywords.Import, Channel = EventChannel.Admin)]
        public void ImportEmailError(string accountId, string type, string message, string stackTrace, string msgId, string profileId)
        {
            if (IsEnabled(EventLevel.Error, EventKeywords.All))
                WriteEvent(20, accountId, type, message, stackTrace ?? string.Empty, msgId, profileId);
        }

        #endregion

        #region Import Attachment service event
        /// <summary>
        /// Attachment and distribution list results are Verbose and go to Debug, while
        /// ImportEmailResult is Informational, so at Informational level only the email-level
        /// import result is logged.
        /// </summary>
        [Event(21, Level = EventLevel.Verbose, Message = "Account {0}: Mail ({1}): \n \n {2}", Keywords = Keywords.Import, Channel = EventChannel.Debug)]
        public void ImportAttachmentResult(string accountId, string msgId, string summary)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(21, accountId, msgId, summary);
        }

        /// <summary>
        /// The payload layout matches ImportEmailError and ImportDistributionError (accountId,
        /// type, message, stackTrace, msgId, profileId), and the three are told apart by IDs 20, 22
        /// and 24.
        /// </summary>
        [Event(22, Level = EventLevel.Error, Message = "Account {0}: Exception occurred when processing mail ({4}) attachment in profile {5}.\n \n{1}\n \nMessage: {2}\n \nStackTrace: {3}", Keywords = Keywords.Import, Channel = EventChannel.Admin)]
        public void ImportAttachmentError(string accountId, string type, string message, string stackTrace, string msgId, string profileId)
        {
            if (IsEnabled(EventLevel.Error, EventKeywords.All))
                WriteEvent(22, accountId, type, message, stackTrace ?? string.Empty, msgId, profileId);
        }

        #endregion

        #region Import distribution list events
        [Event(23, Level = EventLevel.Verbose, Message = "Account {0} Mail ({1}): \n \n {2}", Keywords = Keywords.Import, Channel = EventChannel.Debug)]
        public void ImportDistributionResult(string accountId, string msgId, string summary)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(23, accountId, msgId, summary);
        }

        [Event(24, Level = EventLevel.Error, Message = "Account {0} Exception occurred when processing mail ({4}) distribution list in profile {5}.\n \n{1}\n \nMessage: {2}\n \nStackTrace: {3}", Keywords = Keywords.Import, Channel = EventChannel.Admin)]
        public void ImportDistributionError(string accountId, string type, string message, string stackTrace, string msgId, string profileId)
        {
            if (IsEnabled(EventLevel.Error, EventKeywords.All))
                WriteEvent(24, accountId, type, message, stackTrace ?? string.Empty, msgId, profileId);
        }
        #endregion

        #region Cache events
        /// <summary>
        /// Cache events carry Keywords.Cache (64) and are Verbose, so they appear only when a
        /// listener asks for that level.
        /// </summary>
        [Event(27, Level = EventLevel.Verbose, Message = "Mail ({0}) added in cache.", Keywords = Keywords.Cache, Channel = EventChannel.Debug)]
        public void AddItemInCache(string msgId)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(27, msgId);
        }


        /// <summary>
        /// number is an int payload written through WriteEvent(int, int), so it is logged as an
        /// integer rather than text; e.g. 12 renders "12 mails loaded from cache.".
        /// </summary>
        [Event(28, Level = EventLevel.Verbose, Message = "{0} mails loaded from cache.", Keywords = Keywords.Cache, Channel = EventChannel.Debug)]
        public void LoadItemFromCache(int number)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(28, number);
        }
        #endregion

        #region Profile events
        /// <summary>
        /// The template puts a period after {0}, so a type name X becomes "X." followed by the
        /// Message and StackTrace sections; a null stack trace again becomes empty text.
        /// </summary>
        [Event(31, Level = EventLevel.Error, Message = "{0}.\n \nMessage: {1}\n \nStackTrace: {2}", Keywords = Keywords.Profile, Channel = EventChannel.Admin)]
        public void ProfileLoadError(string type, string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Error, EventKeywords.All))
                WriteEvent(31, type, message, stackTrace ?? string.Empty);
        }
        #endregion

        /// <summary>
        /// This uses the same three-field layout as ProfileLoadError but with Keywords.IMAP (256)
        /// and its own ID 32.
        /// </summary>
        [Event(32, Level = EventLevel.Error, Message = "{0}.\n \nMessage: {1}\n \nStackTrace: {2}", Keywords = Keywords.IMAP, Channel = EventChannel.Admin)]
        public void ImapServerError(string type, string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Error, EventKeywords.All))
                WriteEvent(32, type, message, stackTrace ?? string.Empty);
        }

        [Event(33, Level = EventLevel.Verbose, Message = "Connect to {0},{1}.", Keywords = Keywords.IMAP, Channel = EventChannel.Debug)]
        public void ImapConnect(string endpoint, string user)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(33, endpoint, user);
        }

        /// <summary>
        /// The file argument fills the profile placeholder of the message.
        /// </summary>
        [Event(34, Level = EventLevel.Verbose, Message = "Poll server in profile {0}.", Keywords = Keywords.IMAP, Channel = EventChannel.Debug)]
        public void PollingTriggered(string file)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(34, file);
        }

        /// <summary>
        /// file and uid fill the Profile and Email uid lines; success and failure share this
        /// payload shape under IDs 35 and 36, so a consumer tells them apart by ID alone.
        /// </summary>
        [Event(35, Level = EventLevel.Verbose, Message = "Import successfully.\nProfile: {0}.\nEmail uid: {1}.", Keywords = Keywords.IMAP, Channel = EventChannel.Debug)]
        public void PostProcessSuccess(string file, string uid)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(35, file,uid);
        }

        [Event(36, Level = EventLevel.Verbose, Message = "Import error.\nProfile: {0}.\nEmail uid: {1}.", Keywords = Keywords.IMAP, Channel = EventChannel.Debug)]
        public void PostProcessError(string file, string uid)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(36, file,uid);
        }

        /// <summary>
        /// The template puts profile ({1}) before message ({0}), but WriteEvent still passes them
        /// in parameter order; e.g. message "timeout" and profile "P1" render "Failed to fetch
        /// access token for profile P1." and then a line "timeout.".
        /// </summary>
        [Event(37,Level = EventLevel.Error, Message = "Failed to fetch access token for profile {1}.\n{0}.", Keywords = Keywords.AccessToken, Channel = EventChannel.Admin)]
        public void AccessTokenError(string message, string profile)
        {
            if (IsEnabled(EventLevel.Error, EventKeywords.All))
                WriteEvent(37, message, profile);
        }
    }
}
