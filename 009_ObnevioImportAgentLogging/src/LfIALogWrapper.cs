/*
 * Gives the rest of the agent static entry points for each event in LfIAEventSource, turning
 * richer inputs into the flat string payloads the event source writes. Methods that take an
 * Exception reduce it through GetExceptionDetails to a message and a details string. ImportError
 * turns its integer code into text. Each method repeats the source's IsEnabled check, so no
 * formatting or walking of exception chains happens when no session listens at that level.
 */
using System;
using System.Text;

namespace Obnevio.ImportAgent.Logging
{
    public class LfIALogWrapper
    {
        /// <summary>
        /// Captured once during type initialization, so every static method here talks to the same
        /// source instance.
        /// </summary>
        private static LfIAEventSource _log = LfIAEventSource.Log;

        public static void ServiceStartup(string host)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ServiceStartup(host);
        }

        public static void ServiceStop()
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ServiceStop();
        }

        public static void ServiceContinue()
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ServiceContinue();
        }

        public static void ServicePaused()
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ServicePaused();
        }

        public static void LicenseError(string message)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Critical, System.Diagnostics.Tracing.EventKeywords.All))
                _log.LicenseError(message);

        }

        /// <summary>
        /// message acts as a format string with arg as {0}. For example, ("License expires on {0}",
        /// "server1") becomes "License expires on server1". Braces in message that do not form
        /// valid placeholders make string.Format throw FormatException.
        /// </summary>
        public static void LicenseError(string message, string arg)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Critical, System.Diagnostics.Tracing.EventKeywords.All))
                _log.LicenseError(string.Format(message, arg));
        }

        public static void LocaleSettingError(string description, Exception ex)
        {
            // Checked before GetExceptionDetails, so the inner-exception walk and string building
            // are skipped entirely when Error-level events are off.
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
            {
                string msg;
                string details;
                // When ex wraps another exception, msg and details describe the wrapped one rather
                // than ex itself.
                GetExceptionDetails(ex, out msg, out details);
                _log.LocaleSettingError(description, msg, details);
            }
        }

        public static void SettingsError(string description, Exception ex)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
            {
                string msg;
                string details;
                GetExceptionDetails(ex, out msg, out details);
                _log.SettingsError(description, msg, details);
            }
        }

        public static void SettingsLoad()
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All))
                _log.SettingsLoad();
        }

        public static void MigrateComplete()
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All))
                _log.MigrateComplete();
        }

        public static void MigrateError(Exception ex)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
            {
                string msg;
                string details;
                GetExceptionDetails(ex, out msg, out details);
                // The full type name, such as System.IO.IOException, fills the event's type field.
                // ex must not be null, because it is dereferenced here and in GetExceptionDetails.
                _log.MigrateError(ex.GetType().FullName, msg, details);
            }
        }

        public static void DeleteError(string description, string stackTrace)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Warning, System.Diagnostics.Tracing.EventKeywords.All))
                _log.DeleteError(description, stackTrace);
        }

        public static void ProfileError(string description, string stackTrace)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Critical, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ProfileError(description, stackTrace);
        }

        public static void ProfileExecuteError(string description, Exception ex)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Critical, System.Diagnostics.Tracing.EventKeywords.All))
            {
                string msg;
                string details;
                GetExceptionDetails(ex, out msg, out details);
                // description goes into the profile-name slot, which the template shows first.
                _log.ProfileExecuteError(description, msg, details);
            }
        }

        public static void SessionError(string message, Exception ex)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Critical, System.Diagnostics.Tracing.EventKeywords.All))
            {
                string msg;
                string details;
                GetExceptionDetails(ex, out msg, out details);
                _log.SessionError(message, msg, details);
            }
        }

        public static void SessionLogin(string description)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.SessionLogin(description);
        }

        public static void SessionLogOut(string description)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.SessionLogOut(description);
        }

        public static void IndexError(string description, string stackTrace)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Warning, System.Diagnostics.Tracing.EventKeywords.All))
                _log.IndexError(description, stackTrace);
        }

        /// <summary>
        /// An errorCode of -1 means no code and becomes an empty string. Any other value becomes
        /// its decimal text, for example 404 gives "404". The stack trace defaults to empty, and
        /// the source receives description, code, stack trace in that order.
        /// </summary>
        public static void ImportError(string description, string stackTrack = "", int errorCode = -1)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Critical, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ImportError(description, (errorCode == -1 ? string.Empty : Convert.ToString(errorCode)), stackTrack);
        }

        public static void ImportResult(string description)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ImportResult(description);
        }

        public static void MoveError(string message, string stackTrace)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Critical, System.Diagnostics.Tracing.EventKeywords.All))
                _log.MoveError(message, stackTrace);
        }

        public static void FieldValueError(string description)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Warning, System.Diagnostics.Tracing.EventKeywords.All))
                _log.FieldValueError(description);
        }

        public static void OCRError(string description, string stackTrace)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Warning, System.Diagnostics.Tracing.EventKeywords.All))
                _log.OCRError(description, stackTrace);
        }

        /// <summary>
        /// stackTrace defaults to empty for callers that have no exception at hand.
        /// </summary>
        public static void ImageProcessError(string description, string stackTrace = "")
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Warning, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ImageProcessError(description, stackTrace);
        }

        public static void PdfExtractError(string description, string stackTrace)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Warning, System.Diagnostics.Tracing.EventKeywords.All))
                _log.PdfExtractError(description, stackTrace);
        }

        public static void XmlImportError(string summary, Exception ex)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Critical, System.Diagnostics.Tracing.EventKeywords.All))
            {
                string msg;
                string details;
                GetExceptionDetails(ex, out msg, out details);
                _log.XmlImportError(summary, msg, details);
            }
        }

        public static void XmlImportWarning(string summary, Exception ex)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Warning, System.Diagnostics.Tracing.EventKeywords.All))
            {
                string msg;
                string details;
                GetExceptionDetails(ex, out msg, out details);
                _log.XmlImportWarning(summary, msg, details);
            }
        }

        public static void DCCError(string message, Exception ex = null)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Critical, System.Diagnostics.Tracing.EventKeywords.All))
            {
                // Without an exception, empty strings fill both detail fields, so the event still
                // carries three string fields. Otherwise the exception is reduced as in the other
                // methods.
                if (ex == null)
                {
                    _log.DCCError(message, "", "");
                }
                else
                {
                    string msg;
                    string details;
                    GetExceptionDetails(ex, out msg, out details);
                    _log.DCCError(message, msg, details);
                }
            }
        }

        public static void DCCWarning(string summary)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Warning, System.Diagnostics.Tracing.EventKeywords.All))
                _log.DCCWarning(summary);
        }

        public static void TokenResolveError(string description)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All))
                _log.TokenResolveError(description);
        }

        /// <summary>
        /// ex must not be null. Without an inner exception, its own message and stack trace are
        /// used, and the source's null-to-empty replacement covers a trace that is null because the
        /// exception was never thrown. With an inner exception, ex's own message and trace are not
        /// reported at all.
        /// </summary>
        private static void GetExceptionDetails(Exception ex, out string msg, out string details)
        {
            if (ex.InnerException != null)
            {
                GetInnerExceptionDetails(ex, out msg, out details);
            }
            else
            {
                msg = ex.Message;
                details = ex.StackTrace;
            }
        }

        /// <summary>
        /// Called only from GetExceptionDetails after InnerException was found set, so the
        /// empty-string branch is only a guard.
        /// </summary>
        private static void GetInnerExceptionDetails(Exception ex, out string msg, out string details)
        {
            if (ex.InnerException == null)
            {
                msg = string.Empty;
                details = string.Empty;
                return;
            }

            // For A wrapping B wrapping C, msg is B's message. details is B's trace, a blank line,
            // "Inner Exception: " plus C's message, and "Inner Exception Stack Trace: " plus C's
            // trace.
            msg = ex.InnerException.Message;
            StringBuilder sb = new StringBuilder();
            // StackTrace is null for an exception that was never thrown, so an empty line stands
            // in for it.
            sb.AppendLine(ex.InnerException.StackTrace ?? "");
            var innerEx = ex.InnerException;
            // Each pass moves innerEx one level deeper. The loop ends at the innermost exception,
            // whose InnerException is null, so every level below the first is recorded once.
            while (innerEx.InnerException != null)
            {
                sb.AppendLine();
                sb.AppendLine($"Inner Exception: {innerEx.InnerException.Message ?? ""}");
                sb.AppendLine($"Inner Exception Stack Trace: {innerEx.InnerException.StackTrace ?? ""}");
                innerEx = innerEx.InnerException;
            }

            details = sb.ToString();
        }
    }
}
