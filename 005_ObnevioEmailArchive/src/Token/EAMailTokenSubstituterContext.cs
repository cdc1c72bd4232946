/*
 * Supplies token values drawn from one mail message and a repository session. GetEATokenValue maps
 * each token type to a value: a date or time, the user name, a list of mailbox display names or
 * addresses, the subject, the delivery time, the importance, or a hashed identifier. The
 * identifier tokens first pass the subject through GetNormalizedTopic, which strips reply and
 * forward prefixes, then hash the result with GenerateMessageId. The prefixes come from a
 * repository setting that is read through the session at most once and kept in a field, with a
 * built-in list used when the setting is empty. When the message is null, the email tokens return
 * empty lists, empty strings or null instead of failing.
 */
using Obnevio.EmailArchive.Email;
using Obnevio.EmailArchive.Email.Model;
using Obnevio.RepositoryAccess;
using Obnevio.RepositoryAccess.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace Obnevio.EmailArchive.Token
{
    public class EAMailTokenSubstituterContext : IEATokenSubstituteContext
    {
        /// <summary>
        /// May be null; every email case below checks it and falls back to an empty value.
        /// </summary>
        LfMailMessage _emailInfo;
        Session _session;
        /// <summary>
        /// Cache for the prefix setting: null means it has not been read yet, and an empty string
        /// means it was read and nothing is configured, so the lookup happens at most once per
        /// instance.
        /// </summary>
        string _emailSubjectPrefixes;
        /// <summary>
        /// Pipe-separated fallback used when the setting is empty. Each entry keeps its trailing
        /// space, so "RE: Budget" is stripped but "RE:Budget" is not.
        /// </summary>
        const string SUBJ_PREFIXES = "RE: |FW: |FWD: |SV: |VS: |VL: |TR: |AW: |WG: |R: |RIF: |I: |FS: |VB: |RV: |RES: |ENC: |Odp: |PD: ";
        const string EVERYONESID = "S-1-1-0"; // Everyone SID
        /// <summary>
        /// Key looked up in the attributes of the Everyone trustee to get the configured prefixes.
        /// </summary>
        const string EmailSubjectPrefixSettingAttr = "[Settings]EmailSubjectPrefixes";

        public EAMailTokenSubstituterContext(LfMailMessage mail, Session session)
        {
            _emailInfo = mail;
            _session = session;
        }

        /// <summary>
        /// Returns true for every type handled below. For any other type it returns false with a
        /// null value, which lets ParseFieldValue fall back to plain text substitution.
        /// </summary>
        public bool GetEATokenValue(EATokenType type, out object value)
        {
            switch (type)
            {
                case EATokenType.Date:
                    // This is the local date at midnight, unlike the DateTime case, which keeps
                    // the clock time.
                    value = DateTime.Today;
                    return true;

                case EATokenType.Time:
                    var now = DateTime.Now;
                    // Fractional seconds are dropped.
                    value = new TimeOfDay(now.Hour, now.Minute, now.Second);
                    return true;

                case EATokenType.DateTime:
                    value = DateTime.Now;
                    return true;

                case EATokenType.Username:
                    value = _session.UserName;
                    return true;

                case EATokenType.EmailSender:
                case EATokenType.LegacyWAEmailSender:
                    {
                        // Each From entry can hold several mailboxes, and their display names are
                        // flattened into one list in order. A null message gives an empty list,
                        // not null.
                        var senders = new List<string>();
                        if (_emailInfo != null)
                        {
                            foreach (var from in _emailInfo.From)
                            {
                                senders.AddRange(from.MailBoxList.Select(t => t.DisplayName));
                            }
                        }
                        value = senders;
                        return true;
                    }

                case EATokenType.EmailSenderAddr:
                    {
                        var senders = new List<string>();
                        if (_emailInfo != null)
                        {
                            foreach (var from in _emailInfo.From)
                            {
                                senders.AddRange(from.MailBoxList.Select(t => t.EmailAddress));
                            }
                        }
                        value = senders;
                        return true;
                    }

                case EATokenType.EmailRecipients:
                    {
                        var recipients = new List<string>();
                        if (_emailInfo != null)
                        {
                            foreach (var to in _emailInfo.To)
                            {
                                recipients.AddRange(to.MailBoxList.Select(t => t.DisplayName));
                            }
                        }
                        value = recipients;
                        return true;
                    }

                case EATokenType.EmailRecipientAddrs:
                    {
                        var recipients = new List<string>();
                        if (_emailInfo != null)
                        {
                            foreach (var to in _emailInfo.To)
                            {
                                recipients.AddRange(to.MailBoxList.Select(t => t.EmailAddress));
                            }
                        }
                        value = recipients;
                        return true;
                    }

                case EATokenType.EmailCCs:
                    {
                        var ccs = new List<string>();
                        if (_emailInfo != null)
                        {
                            foreach (var cc in _emailInfo.Cc)
                            {
                                ccs.AddRange(cc.MailBoxList.Select(t => t.DisplayName));
                            }
                        }
                        value = ccs;
                        return true;
                    }

                case EATokenType.EmailCCAddrs:
                    {
                        var ccs = new List<string>();
                        if (_emailInfo != null)
                        {
                            foreach (var cc in _emailInfo.Cc)
                            {
                                ccs.AddRange(cc.MailBoxList.Select(t => t.EmailAddress));
                            }
                        }
                        value = ccs;
                        return true;
                    }
                case EATokenType.EmailBCCs:
                    {
                        var bccs = new List<string>();
                        if (_emailInfo != null)
                        {
                            foreach (var bcc in _emailInfo.Bcc)
                            {
                                bccs.AddRange(bcc.MailBoxList.Select(t => t.DisplayName));
                            }
                        }
                        value = bccs;
                        return true;
                    }
                case EATokenType.EmailBCCAddrs:
                    {
                        var bccs = new List<string>();
                        if (_emailInfo != null)
                        {
                            foreach (var bcc in _emailInfo.Bcc)
                            {
                                bccs.AddRange(bcc.MailBoxList.Select(t => t.EmailAddress));
                            }
                        }
                        value = bccs;
                        return true;
                    }
                case EATokenType.EmailSubject:
                    value = _emailInfo == null ? string.Empty : _emailInfo.Subject;
                    return true;

                case EATokenType.EmailSentTime:
                case EATokenType.LegacyWASentTime:
                    // Converted to local time. Without a message the value is null, not an empty
                    // string.
                    value = _emailInfo == null ? (DateTime?)null : _emailInfo.DeliveryDate.ToLocalTime();
                    return true;

                case EATokenType.EmailReceivedTime:
                case EATokenType.LegacyWATimeReceived:
                    value = _emailInfo == null ? (DateTime?)null : _emailInfo.DeliveryDate.ToLocalTime();
                    return true;

                case EATokenType.EmailPriority:
                    value = _emailInfo == null ? string.Empty : GetImportanceString(_emailInfo.Importance);
                    return true;

                case EATokenType.EmailPriorityInt:
                    // This is the numeric enum value as text, so an importance whose underlying
                    // value is 2 becomes "2". It is null rather than empty when there is no
                    // message, unlike EmailPriority.
                    value = _emailInfo == null ? null : Convert.ToString((int)_emailInfo.Importance);
                    return true;

                case EATokenType.EmailConversationID:
                    if (_emailInfo == null)
                    {
                        value = string.Empty;
                    }
                    else
                    {
                        // Only the normalized subject is hashed, so "RE: Budget" and "FW: Budget"
                        // get the same 64-character id and replies and forwards of one topic are
                        // grouped together.
                        string normalizedTopic = GetNormalizedTopic(_emailInfo.Subject);
                        value = GenerateMessageId(normalizedTopic);
                    }

                    return true;

                case EATokenType.EmailUniqueMessageID:
                    {
                        if (_emailInfo == null)
                        {
                            value = string.Empty;
                        }
                        else
                        {
                            string normalizedTopic = GetNormalizedTopic(_emailInfo.Subject);
                            // Uses UTC at one-second precision, so the id does not depend on the
                            // server's time zone.
                            string utcTime = _emailInfo.DeliveryDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                            // getting from
                            var fromsList = new List<string>();
                            foreach (var from in _emailInfo.From)
                            {
                                fromsList.AddRange(from.MailBoxList.Select(t => t.DisplayName));
                            }
                            var fromsString = string.Join("; ", fromsList);
                            // getting to
                            var tos = new List<string>();
                            foreach (var to in _emailInfo.To)
                            {
                                tos.AddRange(to.MailBoxList.Select(t => t.DisplayName));
                            }
                            var tosString = string.Join("; ", tos.ToArray());
                            // The parts are joined without separators: message id, normalized
                            // subject, UTC delivery time, sender display names, then recipient
                            // display names. Only From and To display names contribute, not
                            // addresses or CCs.
                            var temp = string.Format("{0}{1}{2}{3}{4}", _emailInfo.MessageId, normalizedTopic, utcTime, fromsString, tosString);
                            value = GenerateMessageId(temp);
                        }

                        return true;
                    }

                case EATokenType.LegacyWAUserName:
                    value = _session.UserName?.Replace('\\', '/');
                    return true;
                default:
                    value = null;
                    return false;
            }
        }

        private string GetImportanceString(LfMailImportance importance)
        {
            // Any importance other than Low or High, including unexpected values, is reported as
            // "Normal".
            return importance == LfMailImportance.Low ? "Low"
                : importance == LfMailImportance.High ? "High"
                : "Normal";
        }

        /// <summary>
        /// Returns the Email subject prefixes set by a Obnevio Web Client user.
        /// </summary>
        /// <returns>An empty string if there are no email subject prefixes that are set in the Obnevio data source.</returns>
        private string GetEmailSubjectPrefixFromAllUser()
        {
            if (_emailSubjectPrefixes == null)
            {
                // Without a session, the empty string is cached so that GetNormalizedTopic falls
                // back to the built-in list.
                if (_session == null)
                {
                    _emailSubjectPrefixes = string.Empty;
                    return _emailSubjectPrefixes;
                }

                // When the attribute is missing, the field is reset to an empty string so that the
                // cached value is non-null and the lookup is not repeated.
                if (!Trustee.GetAttributes(new SecurityIdentifier(EVERYONESID), _session).TryGetValue(EmailSubjectPrefixSettingAttr, out _emailSubjectPrefixes))
                {
                    _emailSubjectPrefixes = string.Empty;
                }
                return _emailSubjectPrefixes;
            }
            else
            {
                return _emailSubjectPrefixes;
            }
        }

        /// <summary>
        /// Strips leading prefixes over and over, ignoring case under the current culture, until
        /// none matches. A null or empty subject returns an empty string.
        /// </summary>
        private string GetNormalizedTopic(string subject)
        {
            if (string.IsNullOrEmpty(subject))
            {
                return string.Empty;
            }

            string normalizedTopic = subject;
            string prefixString = GetEmailSubjectPrefixFromAllUser();
            if (string.IsNullOrEmpty(prefixString))
            {
                prefixString = SUBJ_PREFIXES;
            }

            // The configured value is expected in the same pipe-separated form. Empty segments
            // from doubled or trailing pipes are skipped by the length check below.
            var prefixes = prefixString.Split('|');
            if (prefixes != null)
            {
                bool foundreply = true;
                while (foundreply && normalizedTopic != null)
                {
                    foundreply = false;
                    // Prefixes are tried in list order within a pass, so several can be removed in
                    // one pass, and the outer loop repeats until a whole pass removes nothing. For
                    // example, "RE: FW: Budget" loses "RE: " and then "FW: " in the same pass; the
                    // next pass finds nothing, and the result is "Budget".
                    foreach (string prefix in prefixes)
                    {
                        if (prefix.Length > 0 && normalizedTopic.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
                        {
                            normalizedTopic = normalizedTopic.Substring(prefix.Length);
                            foundreply = true;
                        }
                    }
                };
            }

            return normalizedTopic;
        }

        /// <summary>
        /// Returns the lowercase hex of the SHA-256 hash of the clue's UTF-8 bytes. The 32 hash
        /// bytes become 64 characters, so equal clues always give equal ids, and an empty clue
        /// still hashes to one fixed id.
        /// </summary>
        private string GenerateMessageId(string clue)
        {
            var encoder = new UTF8Encoding();
            byte[] clueBytes = encoder.GetBytes(clue);
            byte[] hash;
            using (SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider())
            {
                hash = sha256.ComputeHash(clueBytes);
            }

            if (hash == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(128);
            for (int i = 0; i < hash.Length; i++)
            {
                // "x2" pads each byte to two digits, so 0x0A becomes "0a" and the total length
                // stays fixed.
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();
        }
    }
}
