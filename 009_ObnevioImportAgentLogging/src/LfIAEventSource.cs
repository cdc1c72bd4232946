/*
 * Declares the ETW event source named Obnevio-ImportAgent-Service, through which the import agent
 * publishes service lifecycle, license, session, import, OCR, profile, settings and migration
 * events. Each public method is bound by its Event attribute to one ID from EventIds, a level, a
 * channel, a keyword and a message template. It forwards its arguments to WriteEvent under that
 * same ID, so listeners fill the template's placeholders from the payload in argument order.
 * Callers reach the one instance through Log, which is built on first use. Every method checks
 * IsEnabled before writing.
 */
using System.Diagnostics.Tracing;
using System;

namespace Obnevio.ImportAgent.Logging
{
    /// <summary>
    /// EventSource for Obnevio.ImportAgent
    /// </summary>
    [EventSource(Name = IaEventSourceName)]
    public sealed class LfIAEventSource : EventSource
    {
        /// <summary>
        /// EventSource Name
        /// </summary>
        private const string IaEventSourceName = "Obnevio-ImportAgent-Service";

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safety mode runs the factory at most once, on the
        /// first read of Log, even when several threads race to read it.
        /// </summary>
        private static readonly Lazy<LfIAEventSource> Instance = new Lazy<LfIAEventSource>(() => new LfIAEventSource());

        /// <summary>
        /// The constructor is private, so Log and the lazily built instance are the only way to
        /// obtain the source.
        /// </summary>
        private LfIAEventSource() { }

        /// <summary>
        /// Instance of the IAEventSource
        /// </summary>
        public static LfIAEventSource Log
        {
            get
            {
                // The first read of Value constructs the source, and every later read returns that
                // same object.
                return Instance.Value;
            }
        }

        /// <summary>
        /// Keywords are used to categorize the events.Administrators can use keywords to filter events 
        /// and consumers can use the keywords to filter events flowing through the EventSource.
        /// </summary>
        public class Keywords
        {
            /// <summary>
            /// Each keyword is a distinct single bit (1, 2, 8, 16, 128, 256, 512, 1024), so a
            /// session can select several categories by OR-ing them. For example, Import | OCR = 2
            /// | 16 = 18 selects both import and OCR events.
            /// </summary>
            public const EventKeywords ServiceState = (EventKeywords)1;
            public const EventKeywords Import = (EventKeywords)2;
            public const EventKeywords Session = (EventKeywords)8;
            public const EventKeywords OCR = (EventKeywords)16;
            public const EventKeywords Profile = (EventKeywords)128;
            public const EventKeywords Token = (EventKeywords)256;
            public const EventKeywords Settings = (EventKeywords)512;
            public const EventKeywords Migrate = (EventKeywords)1024;
        }

        
        /// <summary>
        /// The ID passed to WriteEvent must equal the attribute's ID, and the arguments must follow
        /// the method's parameter order, so that the payload lines up with the template. Here host
        /// fills {0}.
        /// </summary>
        [Event(EventIds.ServiceStartUp, Message = "Service started successfully on Server {0}", Level = EventLevel.Informational,
        Channel = EventChannel.Operational, Keywords = Keywords.ServiceState)]
        public void ServiceStartup(string host)
        {
            // With EventKeywords.All this asks only whether some session listens at Informational
            // or a more detailed level. When none does, the method returns without building an
            // event.
            if (IsEnabled(EventLevel.Informational, EventKeywords.All))
                WriteEvent(EventIds.ServiceStartUp, host);
        }

        /// <summary>
        /// Stop, continue and pause carry no payload, so the fixed message is the whole event text.
        /// They share the ServiceState keyword with startup.
        /// </summary>
        [Event(EventIds.ServiceStop, Message = "Service stopped successfully.", Level = EventLevel.Informational,
        Channel = EventChannel.Operational, Keywords = Keywords.ServiceState)]
        public void ServiceStop()
        {
            if (IsEnabled(EventLevel.Informational, EventKeywords.All))
                WriteEvent(EventIds.ServiceStop);
        }

        [Event(EventIds.ServiceContinue, Message = "Service restarted successfully.", Level = EventLevel.Informational,
        Channel = EventChannel.Operational, Keywords = Keywords.ServiceState)]
        public void ServiceContinue()
        {
            if (IsEnabled(EventLevel.Informational, EventKeywords.All))
                WriteEvent(EventIds.ServiceContinue);
        }

        [Event(EventIds.ServicePaused, Message = "Service paused successfully.", Level = EventLevel.Informational,
        Channel = EventChannel.Operational, Keywords = Keywords.ServiceState)]
        public void ServicePaused()
        {
            if (IsEnabled(EventLevel.Informational, EventKeywords.All))
                WriteEvent(EventIds.ServicePaused);
        }

        /// <summary>
        /// Critical on the Admin channel. The caller's text is the entire message through the bare
        /// {0} template.
        /// </summary>
        [Event(EventIds.LicenseError, Message = "{0}", Level = EventLevel.Critical,
        Channel = EventChannel.Admin, Keywords = Keywords.ServiceState)]
        public void LicenseError(string message)
        {
            if (IsEnabled(EventLevel.Critical, EventKeywords.All))
                WriteEvent(EventIds.LicenseError, message);
        }

        /// <summary>
        /// Login and logout go to the Debug channel at Verbose, the most detailed level, so a
        /// session must enable Verbose to receive them.
        /// </summary>
        [Event(EventIds.SessionLogin, Message = "{0}", Level = EventLevel.Verbose,
        Channel = EventChannel.Debug, Keywords = Keywords.Session)]
        public void SessionLogin(string description)
        {
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(EventIds.SessionLogin, description);
        }

        [Event(EventIds.SessionLogOut, Message = "{0}", Channel = EventChannel.Debug, Level = EventLevel.Verbose,
        Keywords = Keywords.Session)]
        public void SessionLogOut(string description)
        {
            if (IsEnabled(EventLevel.Informational, EventKeywords.All))
                WriteEvent(EventIds.SessionLogOut, description);
        }

        /// <summary>
        /// The template puts its three fields on separate lines: profile name, exception message
        /// and stack trace, in the order WriteEvent receives them.
        /// </summary>
        [Event(EventIds.SessionError, Message = "There was an error logging into the repository while running profile {0}.\n" +
        " \nMessage: {1}\n" +
        " \nStackTrace: {2}",
        Level = EventLevel.Critical, Channel = EventChannel.Admin, Keywords = Keywords.Session)]
        public void SessionError(string profileName, string message, string stackTrace)
        {
            // A null stack trace becomes an empty string so the third field is always a string.
            // profileName and message are passed unchanged.
            if (IsEnabled(EventLevel.Critical, EventKeywords.All))
                WriteEvent(EventIds.SessionError, profileName, message, stackTrace ?? "");
        }

        /// <summary>
        /// Event log for successful import
        /// </summary>
        /// <param name="summary">Message describing the import result: [{Action}] {path}  =&gt; Success </param>
        [Event(EventIds.ImportResult, Message = "{0}", Level = EventLevel.Verbose,
        Channel = EventChannel.Debug, Keywords = Keywords.Import)]
        public void ImportResult(string summary)
        {
            // Success summaries are Verbose on Debug, so a session filtered to Informational or
            // above never sees them, while failures are Critical.
            if (IsEnabled(EventLevel.Verbose, EventKeywords.All))
                WriteEvent(EventIds.ImportResult, summary);
        }

        /// <summary>
        /// The error code arrives already as text. The wrapper sends an empty string when the
        /// caller gave no code.
        /// </summary>
        [Event(EventIds.ImportError, Message = "{0}\n" +
        " \nError Code: {1}\n" +
		" \nStackTrace: {2}",
        Level = EventLevel.Critical, Channel = EventChannel.Admin, Keywords = Keywords.Import)]
        public void ImportError(string message, string errorCode, string stackTrace)
        {
            // Both errorCode and stackTrace are replaced by empty strings when null, which keeps
            // all three fields present.
            if (IsEnabled(EventLevel.Critical, EventKeywords.All))
                WriteEvent(EventIds.ImportError, message, errorCode ?? "", stackTrace ?? "");
        }

        /// <summary>
        /// A failed delete of the original document is a Warning on Operational, while a failed
        /// move below is Critical on Admin.
        /// </summary>
        [Event(EventIds.DeleteError, Message = "{0}\n" +
		" \nStackTrace: {1}",
		Level = EventLevel.Warning, Channel = EventChannel.Operational, Keywords = Keywords.Import)]
        public void DeleteError(string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Warning, EventKeywords.All))
                WriteEvent(EventIds.DeleteError, message, stackTrace ?? "");
        }

        [Event(EventIds.MoveError, Message = "{0}\n" +
         " \nStackTrace: {1}",
        Level = EventLevel.Critical,
        Channel = EventChannel.Admin, Keywords = Keywords.Import)]
        public void MoveError(string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Critical, EventKeywords.All))
                WriteEvent(EventIds.MoveError, message, stackTrace ?? "");
        }

        /// <summary>
        /// The first field is a caller-supplied description shown above the message and stack
        /// trace. The settings error below has the same shape under its own ID.
        /// </summary>
        [Event(EventIds.LocaleSettingError, Message = "{0}\n" +
        " \nMessage: {1}\n" +
        " \nStackTrace: {2}", Level = EventLevel.Error, Channel = EventChannel.Admin, Keywords = Keywords.Settings)]
        public void LocaleSettingError(string type, string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Error, EventKeywords.All))
                WriteEvent(EventIds.LocaleSettingError, type, message, stackTrace ?? "");
        }

        [Event(EventIds.SettingsError, Message = "{0}\n" +
        " \nMessage: {1}\n" +
        " \nStackTrace: {2}", Level = EventLevel.Error, Channel = EventChannel.Admin, Keywords = Keywords.Settings)]
        public void SettingsError(string type, string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Error, EventKeywords.All))
                WriteEvent(EventIds.SettingsError, type, message, stackTrace ?? "");
        }

        [Event(EventIds.SettingsLoad, Message = "Settings loaded.", Level = EventLevel.Informational,
            Channel = EventChannel.Operational, Keywords = Keywords.Settings)]
        public void SettingsLoad()
        {
            if (IsEnabled(EventLevel.Informational, EventKeywords.All))
                WriteEvent(EventIds.SettingsLoad);
        }

        /// <summary>
        /// There is no payload. The fixed text directs readers to the separate migration logs.
        /// </summary>
        [Event(EventIds.MigrateComplete, Message = "Migration completed. Please check the migration logs for details.", Level = EventLevel.Informational,
            Channel = EventChannel.Operational, Keywords = Keywords.Migrate)]
        public void MigrateComplete()
        {
            if (IsEnabled(EventLevel.Informational, EventKeywords.All))
                WriteEvent(EventIds.MigrateComplete);
        }

        /// <summary>
        /// The wrapper supplies the exception's full type name as type, shown on the line after the
        /// fixed opening sentence.
        /// </summary>
        [Event(EventIds.MigrateError, Message = "An error occurred when starting migration.\n" +
         " \n{0}\n" +
         " \nMessage: {1}\n" +
         " \nStackTrace: {2}",
            Level = EventLevel.Error, Channel = EventChannel.Admin, Keywords = Keywords.Migrate)]
        public void MigrateError(string type, string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Error, EventKeywords.All))
                WriteEvent(EventIds.MigrateError, type, message, stackTrace ?? "");
        }

        [Event(EventIds.ProfileError, Message = "{0}\n" +
         " \nStackTrace: {1}",
        Level = EventLevel.Critical, Channel = EventChannel.Admin, Keywords = Keywords.Profile)]
        public void ProfileError(string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Critical, EventKeywords.All))
                WriteEvent(EventIds.ProfileError, message, stackTrace ?? "");
        }

        /// <summary>
        /// Filed under the Import keyword, not Profile, so a session that enables only Profile will
        /// not receive it.
        /// </summary>
        [Event(EventIds.ProfileExecuteError, Message = "{0}.\n" +
         " \n{1}\n" +
         " \nStackTrace: {2}",
        Level = EventLevel.Critical, Channel = EventChannel.Admin, Keywords = Keywords.Import)]
        public void ProfileExecuteError(string profileName, string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Critical, EventKeywords.All))
                WriteEvent(EventIds.ProfileExecuteError, profileName, message, stackTrace ?? "");
        }

        /// <summary>
        /// Indexing failures are Warnings on Operational rather than Critical, as with field value,
        /// OCR, image and PDF problems.
        /// </summary>
        [Event(EventIds.IndexError, Message = "{0}\n" +
         " \nStackTrace: {1}",
            Level = EventLevel.Warning, Channel = EventChannel.Operational, Keywords = Keywords.Import)]
        public void IndexError(string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Warning, EventKeywords.All))
                WriteEvent(EventIds.IndexError, message, stackTrace ?? "");
        }

        [Event(EventIds.FieldValueError, Message = "{0}", Level = EventLevel.Warning,
         Channel = EventChannel.Operational, Keywords = Keywords.Import)]
        public void FieldValueError(string message)
        {
            if (IsEnabled(EventLevel.Warning, EventKeywords.All))
                WriteEvent(EventIds.FieldValueError, message);
        }

        /// <summary>
        /// Both fields come from the caller, with OCR as the keyword.
        /// </summary>
        [Event(EventIds.OCRError, Message = "{0}\n" +
         " \nStackTrace: {1}",
        Level = EventLevel.Warning, Channel = EventChannel.Operational, Keywords = Keywords.OCR)]
        public void OCRError(string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Warning, EventKeywords.All))
                WriteEvent(EventIds.OCRError, message, stackTrace);
        }

        [Event(EventIds.ImageProcessError, Message = "{0}\n" +
         " \nStackTrace: {1}",
            Level = EventLevel.Warning, Channel = EventChannel.Operational, Keywords = Keywords.Import)]
        public void ImageProcessError(string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Warning, EventKeywords.All))
                WriteEvent(EventIds.ImageProcessError, message, stackTrace);
        }

        /// <summary>
        /// The XML import error and warning below share the summary, message and stack-trace
        /// layout. They differ only in ID, level and channel.
        /// </summary>
        [Event(EventIds.XmlImportError, Message = "{0}\n" +
         " \n{1}\n" +
         " \nStackTrace: {2}",
            Level = EventLevel.Critical, Channel = EventChannel.Admin, Keywords = Keywords.Import)]
        public void XmlImportError(string summary, string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Critical, EventKeywords.All))
                WriteEvent(EventIds.XmlImportError, summary, message, stackTrace ?? "");
        }

        [Event(EventIds.XmlImportWarning, Message = "{0}\n" +
         " \n{1}\n" +
         " \nStackTrace: {2}",
        Level = EventLevel.Warning, Channel = EventChannel.Operational, Keywords = Keywords.Import)]
        public void XmlImportWarning(string summary, string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Warning, EventKeywords.All))
                WriteEvent(EventIds.XmlImportWarning, summary, message, stackTrace ?? "");
        }

        /// <summary>
        /// A PDF page-content failure is reported as a summary plus stack trace at Warning level.
        /// </summary>
        [Event(EventIds.PdfExtractError, Message = "{0}\n" +
         " \nStackTrace: {1}",
        Level = EventLevel.Warning, Channel = EventChannel.Operational, Keywords = Keywords.Import)]
        public void PdfExtractError(string summary, string stackTrace)
        {
            if (IsEnabled(EventLevel.Warning, EventKeywords.All))
                WriteEvent(EventIds.PdfExtractError, summary, stackTrace ?? "");
        }

        /// <summary>
        /// Filed under the OCR keyword, Critical on Admin. The wrapper passes empty strings for
        /// message and stack trace when it has no exception.
        /// </summary>
        [Event(EventIds.DCCError, Message = "{0}\n" +
         " \n{1}\n" +
         " \nStackTrace: {2}",
        Level = EventLevel.Critical, Channel = EventChannel.Admin, Keywords = Keywords.OCR)]
        public void DCCError(string summary, string message, string stackTrace)
        {
            if (IsEnabled(EventLevel.Critical, EventKeywords.All))
                WriteEvent(EventIds.DCCError, summary, message, stackTrace);
        }

        /// <summary>
        /// Warning companion to DCCError, with only a summary.
        /// </summary>
        [Event(EventIds.DCCWarning, Message = "{0}", Level = EventLevel.Warning,
         Channel = EventChannel.Operational, Keywords = Keywords.OCR)]
        public void DCCWarning(string summary)
        {
            if (IsEnabled(EventLevel.Warning, EventKeywords.All))
                WriteEvent(EventIds.DCCWarning, summary);
        }

        /// <summary>
        /// Logged at Informational rather than an error level, so a session filtered to Warning or
        /// above will not receive it.
        /// </summary>
        [Event(EventIds.TokenResolveError, Message = "{0}", Level = EventLevel.Informational,
        Channel = EventChannel.Operational, Keywords = Keywords.Import)]
        public void TokenResolveError(string message)
        {
            if (IsEnabled(EventLevel.Informational, EventKeywords.All))
                WriteEvent(EventIds.TokenResolveError, message);
        }
    }
}
