/*
 * Static facade over the shared LfEAEventSource instance that turns domain objects such as IP
 * endpoints, certificates, exceptions, ID lists and flags into the plain strings and numbers the
 * event source methods take. Each method first asks the source whether its level (Informational,
 * Verbose or Error) is enabled for all keywords, and only then formats text and raises the event,
 * so disabled levels cost no string building. Exceptions are split into type full name, message
 * and stack trace, and the IMAP methods first unwrap an AggregateException. No state is kept
 * beyond the one static source reference, and callers need no setup or call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Obnevio.EmailArchive.Logging
{
    public class LfEALogWrapper
    {
        /// <summary>
        /// Read once when the class is initialized and shared by every method.
        /// </summary>
        private static LfEAEventSource _log = LfEAEventSource.Log;

        public static void ServiceStartup(string host)
        {
            // Startup is logged at Informational level, so it appears without Verbose tracing.
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ServiceStartup(host);
        }

        public static void ServiceStartUpError(string file, Exception ex)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
            {
                // With a file name, the name is placed before the exception type in the first
                // field, e.g. file "a.xml" and a FormatException give "Error occurred when parsing
                // a.xml. System.FormatException"; without one, only the type name is sent.
                if (!string.IsNullOrEmpty(file))
                {
                    string str = string.Format("Error occurred when parsing {0}. ", file) + ex.GetType().FullName;
                    _log.ServiceStartUpError(str, ex.Message, ex.StackTrace);
                }
                else
                {
                    _log.ServiceStartUpError(ex.GetType().FullName, ex.Message, ex.StackTrace);
                }
            }
        }

        public static void ServiceStop()
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ServiceStop();
        }

        public static void LicenseError(string message)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
                _log.LicenseError(message);
        }

        /// <summary>
        /// The message is a format string; e.g. "Key {0} invalid" with arg "X" logs "Key X
        /// invalid".
        /// </summary>
        public static void LicenseError(string message, string arg)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
                _log.LicenseError(string.Format(message, arg));
        }

        /// <summary>
        /// The integer is turned into text before formatting, e.g. "{0} of {1} used" with 3 and
        /// "10" logs "3 of 10 used".
        /// </summary>
        public static void LicenseError(string message, int arg1, string arg2)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
                _log.LicenseError(string.Format(message, Convert.ToString(arg1), arg2));
        }

        public static void SmtpListenStart(IPAddress address, int port)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.SmtpListenStart(address.ToString(), Convert.ToString(port));
        }

        public static void SmtpClientConnect(IPEndPoint remoteEndPoint)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.SmtpClientConnect(remoteEndPoint.ToString());
        }

        /// <summary>
        /// Builds one text line; errors is taken as an int and therefore printed as a number, not
        /// as enum member names.
        /// </summary>
        public static void SmtpTslResult(X509Certificate cert, int errors)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
            {
                string log;
                // Without a certificate, e.g. errors 0, the text is "No certificate.
                // SslPolicyErrors: 0"; otherwise issuer and subject go before the error value.
                if (cert == null)
                {
                    log = string.Format("No certificate. SslPolicyErrors: {0}", errors);
                }
                else
                {
                    log = string.Format("Certificate Issuer: {0}. Certificate Subject: {1}. SslPolicyErrors: {2}",
                        cert.Issuer, cert.Subject, errors);
                }

                _log.SmtpTslResult(log);
            }
        }

        public static void SmtpRecipientAccept()
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.SmtpRecipientAccept();
        }

        public static void SmtpRecipientReject(string recipient)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.SmtpRecipientReject(recipient);
        }

        /// <summary>
        /// accountId is optional; with a non-empty list the accounts are joined with "; ", e.g.
        /// ["a","b"] and "m1" give "Account (a; b) received a new mail (m1).", while null or an
        /// empty list gives "Received a new mail (m1).".
        /// </summary>
        public static void SmtpMailReceived(string msgId, List<string> accountId = null)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All))
            {
                string log;
                if (accountId != null && accountId.Count > 0)
                {
                    log = string.Format("Account ({0}) received a new mail ({1}).", string.Join("; ", accountId), msgId);
                }
                else
                {
                    log = string.Format("Received a new mail ({0}).", msgId);
                }

                _log.SmtpMailReceived(log);
            }
        }

        public static void SmtpClientDisconnect(IPEndPoint remoteEndPoint)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.SmtpClientDisconnect(remoteEndPoint.ToString());
        }

        /// <summary>
        /// Formats args into one context field placed before the exception details.
        /// </summary>
        public static void SmtpError(Exception ex, object[] args)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
            {
                string arg = "";
                // Each item is followed by a space, so {"RCPT", 5} becomes "RCPT 5 " with a
                // trailing space, and an empty array gives "".
                foreach (var item in args)
                {
                    arg += item.ToString() + " ";
                }

                _log.SmtpError(arg, ex.GetType().FullName, ex.Message, ex.StackTrace);
            }
        }

        public static void SmtpSessionConnect(IPEndPoint remoteEndPoint)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.SmtpSessionConnect(remoteEndPoint.ToString());
        }

        public static void SmtpSessionDisconnect(IPEndPoint remoteEndPoint)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.SmtpSessionDisconnect(remoteEndPoint.ToString());
        }

        public static void ParseResult(string msgId, string summary)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ParseResult(msgId, summary);
        }

        public static void PartialEmailReceived(string msgId)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.PartialEmailReceived(msgId);
        }

        public static void PartialEmailReassemblyResult(string msgId, string summary)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.PartialEmailReassemblyResult(msgId, string.Format("Reassemble result : {0}", summary));
        }

        public static void ProfileMatchResult(string accountId, string msgId, string profileId, bool matchResult)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
            {
                string log;
                // The bool only chooses the wording; the profile ID appears in both texts.
                if (matchResult)
                    log = string.Format("Matches with profile ({0})", profileId);
                else
                    log = string.Format("Does not match with profile ({0})", profileId);

                _log.ProfileMatchResult(accountId, msgId, log);
            }
        }

        public static void SessionLogin(string repository, string userName, string profileId)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All))
                _log.SessionLogin(repository, userName??"", profileId);
        }

        public static void SessionLogOut(string repository, string userName, string profileId)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All))
                _log.SessionLogOut(repository, userName, profileId);
        }

        public static void SessionError(string repository, string userName, string profileId, Exception ex)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
                _log.SessionError(repository, userName, ex.GetType().FullName, ex.Message, ex.StackTrace, profileId);
        }

        public static void ImportEmailResult(string accountId, string msgId, int docId, string profileId, string msgEUID, string msgOriginEUID)
        {
            // Nothing is logged for docId 0 or below, even when Informational is enabled, so only
            // positive document IDs reach this event.
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Informational, System.Diagnostics.Tracing.EventKeywords.All)
                && docId > 0)
            {
                string detail=string.Empty;
                // The original mail ID is added only when present, e.g. docId 42, "u1", "u0" give
                // "Doc (42) saved in LF.(From mail u1 <original: u0>)"; with no original the
                // angle-bracket part is left out.
                if (string.IsNullOrEmpty(msgOriginEUID))
                {
                    detail = string.Format("Doc ({0}) saved in LF.(From mail {1})", docId, msgEUID);
                }
                else
                {
                    detail = string.Format("Doc ({0}) saved in LF.(From mail {1} <original: {2}>)", docId, msgEUID, msgOriginEUID);
                }

                _log.ImportEmailResult(accountId, msgId, detail, profileId);
            }
        }

        public static void ImportEmailError(string accountId, string msgId, string profileId, Exception ex)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ImportEmailError(accountId, ex.GetType().FullName, ex.Message, ex.StackTrace, msgId, profileId);
        }

        public static void ImportAttachmentResult(string accountId, string msgId, List<int> ids)
        {
            // A null or empty list logs nothing; otherwise all IDs go in one event.
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All)
                && ids != null && ids.Count > 0)
            {
                // string.Join over the int array gives comma-separated text without spaces, e.g.
                // [4, 7] becomes "Doc (4,7) saved in LF.".
                string detail = string.Join(",", ids.ToArray());
                _log.ImportAttachmentResult(accountId, msgId, string.Format("Doc ({0}) saved in LF.", detail));
            }
        }

        public static void ImportAttachmentError(string accountId, string msgId, string profileId, Exception ex)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ImportAttachmentError(accountId, ex.GetType().FullName, ex.Message, ex.StackTrace, msgId, profileId);
        }

        public static void ImportDistributionResult(string accountId, string msgId, int id)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All)
                && id > 0)
            {
                _log.ImportDistributionResult(accountId, msgId, string.Format("Doc ({0}) saved in LF.", id));
            }
        }

        public static void ImportDistributionError(string accountId, string msgId, string profileId, Exception ex)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ImportDistributionError(accountId, ex.GetType().FullName, ex.Message, ex.StackTrace, msgId, profileId);
        }

        public static void AddItemInCache(string msgId)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.AddItemInCache(msgId);
        }

        /// <summary>
        /// The count is passed through as an int, not converted to text like the other numbers
        /// here.
        /// </summary>
        public static void LoadItemFromCache(int number)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.LoadItemFromCache(number);
        }

        public static void ProfileLoadError(string file, Exception ex)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
            {
                // Same prefix rule as ServiceStartUpError but with "loading profile" wording and
                // quotes around the name.
                if (!string.IsNullOrEmpty(file))
                {
                    string str = string.Format("Error occurred when loading profile '{0}'. ", file) + ex.GetType().FullName;
                    _log.ProfileLoadError(str, ex.Message, ex.StackTrace);
                }
                else
                {
                    _log.ProfileLoadError(ex.GetType().FullName, ex.Message, ex.StackTrace);
                }
            }
        }

        public static void ImapConnect(string endpoint, string user)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.ImapConnect(endpoint, user);
        }

        public static void ImapServerError(string file, Exception ex)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
            {
                // For an AggregateException, as from a faulted task, its InnerException, the first
                // inner exception, is logged in its place, so the type and message describe the
                // actual failure rather than the wrapper.
                var aggEx = ex as AggregateException;
                if (aggEx != null)
                {
                    ex = aggEx.InnerException;
                }

                // The file argument is used as the profile name in the prefix; without it only the
                // exception type is sent.
                if (!string.IsNullOrEmpty(file))
                {
                    string str = string.Format("Error occurred when request server in profile '{0}'. ", file) + ex.GetType().FullName;
                    _log.ProfileLoadError(str, ex.Message, ex.StackTrace);
                }
                else
                {
                    _log.ProfileLoadError(ex.GetType().FullName, ex.Message, ex.StackTrace);
                }
            }
        }

        public static void ImapRefreshAccessTokenError(string profile, Exception ex)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Error, System.Diagnostics.Tracing.EventKeywords.All))
            {
                // Unwraps an AggregateException the same way as ImapServerError.
                var aggEx = ex as AggregateException;
                if (aggEx != null)
                {
                    ex = aggEx.InnerException;
                }

                // Type, message and stack trace are joined into one field with newline separators
                // instead of three separate fields.
                string msg = ex.GetType().FullName + "\n" + ex.Message + "\n" + ex.StackTrace;

                // A null profile is sent as an empty string.
                _log.AccessTokenError(msg, profile ?? string.Empty);
            }
        }

        public static void PollingTriggered(string file)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.PollingTriggered(file);
        }

        public static void PostProcessSuccess(string file, string uid)
        {
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.PostProcessSuccess(file, uid);
        }

        public static void PostProcessError(string file, string uid)
        {
            // Failures here are logged at Verbose, not Error, so they are only seen when Verbose
            // events are enabled.
            if (_log.IsEnabled(System.Diagnostics.Tracing.EventLevel.Verbose, System.Diagnostics.Tracing.EventKeywords.All))
                _log.PostProcessError(file, uid);
        }

        /// <summary>
        /// Lets callers skip costly preparation of log data when no listener has enabled the source
        /// at any level.
        /// </summary>
        public static bool IsEnabled()
        {
            return _log.IsEnabled();
        }
    }
}
