/*
 * Supplies email token values for an EML file during profile execution, and hands every other
 * token type to the base class. The first email token request parses the file once through
 * LfMailParser and caches the message. Each case then reads from that cache, and yields empty or
 * null values if no message was produced. Conversation and unique message IDs are SHA-256 hex
 * digests built from the subject after reply and forward prefixes are stripped repeatedly. The
 * prefix list is read once from the Everyone trustee's attributes in the repository, with the
 * built-in list used when no session or value is available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Obnevio.EmailArchive.Email;
using Obnevio.EmailArchive.Email.Model;
using static Obnevio.ImportAgent.Library.Resources;
using Obnevio.ImportAgent.Logging;
using Obnevio.ImportAgent.Library;
using static Obnevio.ImportAgent.Library.Token;
using Obnevio.RepositoryAccess;
using System.Security.Principal;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// .NET wrapper class for EML email files.
    /// </summary>
    public sealed class ExecuteProfileEmlFile : ExecuteProfileElectFile, Library.IIATokenSubstituteContext
    {
        /// <summary>
        /// Parsed message, filled by the first InitialEmailInfo call; it can stay null, so every
        /// token case checks it before reading.
        /// </summary>
        private LfMailMessage _emailInfo;
        /// <summary>
        /// Built-in reply and forward markers, used when the repository supplies none; entries are
        /// separated by '|' and each includes its colon and trailing space, so "RE:Budget" with no
        /// space is not stripped.
        /// </summary>
        private const string SUBJ_PREFIXES = "RE: |FW: |FWD: |" +
                                             "SV: |VS: |" +
                                             "VL: |TR: |" +
                                             "AW: |WG: |" +
                                             "R: |" +
                                             "RIF: |" +
                                             "I: |FS: |" +
                                             "VB: |" +
                                             "RV: |RES: |" +
                                             "ENC: |Odp: |" +
                                             "PD: ";
        // SID for everyone
        private const string EVERYONESID = "S-1-1-0";
        // Attribute with which EmailSubjectPrefixes are saved when they're installed to a Obnevio repository
        private const string EmailSubjectPrefixSettingAttr = "[Settings]EmailSubjectPrefixes";
        /// <summary>
        /// Cached prefix list: null means not yet looked up, while an empty string means looked up
        /// and nothing found, which also stops further lookups.
        /// </summary>
        private string _emailSubjectPrefixes;
        /// <summary>
        /// Guards InitialEmailInfo so the file is parsed at most once per instance.
        /// </summary>
        private bool _emailInfoInitialized;

        public ExecuteProfileEmlFile(
                           ExecuteProfile eProfile,
                           Library.Profile profile,
                           ISettingProvider settingProvider,
                           Library.LongFileInfo file)
            : base(eProfile, profile, settingProvider, file)
        {
            _emailInfoInitialized = false;
        }

        /// <summary>
        /// Resolves one token type to a value; every email case returns true even when no message
        /// was parsed, and unknown types fall through to the base class.
        /// </summary>
        public override bool GetIATokenValue(Obnevio.ImportAgent.Library.Token.Type type, out object value)
        {
            switch (type)
            {
                case Library.Token.Type.EmailSender:
                    InitialEmailInfo();
                    // Senders are the display names of every mailbox in every From entry,
                    // flattened into one MultipleTokenValueModel; with no message the array is
                    // empty.
                    List<String> tempSentBy = new List<string>();
                    if (_emailInfo != null)
                    {
                        foreach (var address in _emailInfo.From)
                        {
                            tempSentBy.AddRange(address.MailBoxList.Select(t => t.DisplayName));
                        }
                    }
                    value = new MultipleTokenValueModel(tempSentBy.ToArray());
                    return true;
                case Library.Token.Type.EmailSenderAddr:
                    InitialEmailInfo();
                    // Same walk as the sender case, but it collects each mailbox's address instead
                    // of its display name.
                    List<String> tempSentByAddress = new List<string>();
                    if (_emailInfo != null)
                    {
                        foreach (var address in _emailInfo.From)
                        {
                            tempSentByAddress.AddRange(address.MailBoxList.Select(t => t.EmailAddress));
                        }
                    }

                    value = new MultipleTokenValueModel(tempSentByAddress.ToArray());
                    return true;
                // The recipient, CC and BCC cases below repeat the same flattening over To, Cc and
                // Bcc, each with a name variant and an address variant.
                case Library.Token.Type.EmailRecipients:
                    InitialEmailInfo();
                    List<string> tempSendTo = new List<string>();
                    if (_emailInfo != null)
                    {
                        foreach (var address in _emailInfo.To)
                        {
                            tempSendTo.AddRange(address.MailBoxList.Select(t => t.DisplayName));
                        }
                    }
                    value = new MultipleTokenValueModel(tempSendTo.ToArray());
                    return true;
                case Library.Token.Type.EmailRecipientAddrs:
                    InitialEmailInfo();
                    List<String> tempSendToAddress = new List<string>();
                    if (_emailInfo != null)
                    {
                        foreach (var address in _emailInfo.To)
                        {
                            tempSendToAddress.AddRange(address.MailBoxList.Select(t => t.EmailAddress));
                        }
                    }

                    value = new MultipleTokenValueModel(tempSendToAddress.ToArray());
                    return true;
                case Library.Token.Type.EmailCCs:
                    InitialEmailInfo();
                    List<String> tempCC = new List<string>();
                    if (_emailInfo != null)
                    {
                        foreach (var address in _emailInfo.Cc)
                        {
                            tempCC.AddRange(address.MailBoxList.Select(t => t.DisplayName));
                        }
                    }
                    value = new MultipleTokenValueModel(tempCC.ToArray());
                    return true;
                case Library.Token.Type.EmailCCAddrs:
                    InitialEmailInfo();
                    List<String> tempCCAddresses = new List<string>();
                    if (_emailInfo != null)
                    {
                        foreach (var address in _emailInfo.Cc)
                        {
                            tempCCAddresses.AddRange(address.MailBoxList.Select(t => t.EmailAddress));
                        }
                    }
                    value = new MultipleTokenValueModel(tempCCAddresses.ToArray());
                    return true;
                case Library.Token.Type.EmailBCCs:
                    InitialEmailInfo();
                    List<String> tempBCC = new List<string>();
                    if (_emailInfo != null)
                    {
                        foreach (var address in _emailInfo.Bcc)
                        {
                            tempBCC.AddRange(address.MailBoxList.Select(t => t.DisplayName));
                        }
                    }
                    value = new MultipleTokenValueModel(tempBCC.ToArray());
                    return true;
                case Library.Token.Type.EmailBCCAddrs:
                    InitialEmailInfo();
                    List<String> tempBCCAddresses = new List<string>();
                    if (_emailInfo != null)
                    {
                        foreach (var address in _emailInfo.Bcc)
                        {
                            tempBCCAddresses.AddRange(address.MailBoxList.Select(t => t.EmailAddress));
                        }
                    }
                    value = new MultipleTokenValueModel(tempBCCAddresses.ToArray());
                    return true;
                case Library.Token.Type.EmailSubject:
                    InitialEmailInfo();
                    // A missing message yields an empty string here, while the time cases and the
                    // integer priority case yield null.
                    value = _emailInfo == null ? string.Empty : _emailInfo.Subject;
                    return true;
                case Library.Token.Type.EmailReceivedTime:
                    InitialEmailInfo();
                    // Received time and sent time both report the message's delivery date
                    // converted to local time.
                    value = _emailInfo == null ? null : (object)_emailInfo.DeliveryDate.ToLocalTime();
                    return true;
                case Library.Token.Type.EmailSentTime:
                    InitialEmailInfo();
                    value = _emailInfo == null ? null : (object)_emailInfo.DeliveryDate.ToLocalTime();
                    return true;
                case Library.Token.Type.EmailPriority:
                    InitialEmailInfo();
                    value = _emailInfo == null ? string.Empty : GetImportanceString(_emailInfo.Importance);
                    return true;
                case Library.Token.Type.EmailPriorityInt:
                    InitialEmailInfo();
                    // The importance enum's underlying integer, returned as a string rather than a
                    // number.
                    value = _emailInfo == null ? null : (object)(Convert.ToString((int)_emailInfo.Importance));
                    return true;
                case Library.Token.Type.EmailConversationID:
                    InitialEmailInfo();
                    if (_emailInfo == null)
                        value = string.Empty;
                    else
                    {
                        // The conversation ID depends only on the normalized subject, so "RE:
                        // Budget" and "Fw: Budget" hash to the same value, and a message with no
                        // subject hashes the empty string.
                        var normalizedTopic = GetNormalizedTopic(_emailInfo.Subject);
                        value = GenerateMessageId(normalizedTopic);
                    }

                    return true;
                case Library.Token.Type.EmailUniqueMessageID:
                    InitialEmailInfo();
                    if (_emailInfo == null)
                        value = string.Empty;
                    else
                    {
                        var normalizedTopic = GetNormalizedTopic(_emailInfo.Subject);
                        // Delivery time is fixed to UTC at second precision, so the ID does not
                        // depend on the machine's time zone.
                        var deliveryTime = _emailInfo.DeliveryDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");

                        var from = new List<string>();
                        foreach (var address in _emailInfo.From)
                        {
                            from.AddRange(address.MailBoxList.Select(t => t.DisplayName));
                        }
                        String fromString = String.Join("; ", from);

                        var sendTo = new List<string>();
                        foreach (var address in _emailInfo.To)
                        {
                            sendTo.AddRange(address.MailBoxList.Select(t => t.DisplayName));
                        }
                        String toString = string.Join("; ", sendTo.ToArray());

                        // The five parts are concatenated with no separators before hashing: the
                        // header message ID, the normalized subject, the UTC delivery time, and
                        // the sender and To display names each joined with "; ".
                        var clue = String.Format("{0}{1}{2}{3}{4}", _emailInfo.MessageId, normalizedTopic, deliveryTime, fromString, toString);
                        value = GenerateMessageId(clue);
                    }

                    return true;
                default:
                    return base.GetIATokenValue(type, out value);
            }
        }

        /// <summary>
        /// Lazily parses the EML file on the first email token request, and turns a false result
        /// from the parser into an exception.
        /// </summary>
        private void InitialEmailInfo()
        {
            // only initial one time
            if (_emailInfoInitialized)
                return;

            // The flag is set before parsing, so after a failure later calls return at once and
            // leave _emailInfo as the parser's out argument set it.
            _emailInfoInitialized = true;
            LfMailParser parser = new LfMailParser();
            if (!parser.Parse(_file.FullName, out _emailInfo))
            {
                throw new Exception("Invalid eml format");
            }
        }

        /// <summary>
        /// Maps importance to a display word; any value other than Low or High, including undefined
        /// ones, reads as "Normal".
        /// </summary>
        private string GetImportanceString(LfMailImportance importance)
        {
            switch (importance)
            {
                case LfMailImportance.Low:
                    return "Low";
                case LfMailImportance.High:
                    return "High";
                default:
                    return "Normal";
            }
        }

        /// <summary>
        /// Returns the '|'-separated prefix list stored on the Everyone trustee, and looks it up in
        /// the repository only on the first call.
        /// </summary>
        private string GetEmailSubjectPrefixFromAllUser()
        {
            string attributeValue;
            // The prefixes are read from the attributes of the Everyone trustee.
            if (_emailSubjectPrefixes == null)
            {
                Session session;
                if (!_eProfile.TryGetSession(_profile, out session, out _))
                {
                    // Without a session an empty result is cached, so later calls use the built-in
                    // prefixes without trying to connect again.
                    _emailSubjectPrefixes = string.Empty;
                    return _emailSubjectPrefixes;
                }

                if (Trustee.GetAttributes(new SecurityIdentifier(EVERYONESID), session)
                    .TryGetValue(EmailSubjectPrefixSettingAttr, out attributeValue))
                {
                    _emailSubjectPrefixes = attributeValue;
                }
                else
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
        /// Strips known prefixes from the front of the subject until none match, comparing
        /// case-insensitively under the current culture.
        /// </summary>
        private string GetNormalizedTopic(string subject)
        {
            if (string.IsNullOrEmpty(subject))
                return string.Empty;

            string normalizedSubject = subject;
            var subjectPrefixes = GetEmailSubjectPrefixFromAllUser();
            // An empty stored value, whether the attribute was absent or no session was available,
            // selects the built-in list.
            if (string.IsNullOrEmpty(subjectPrefixes))
                subjectPrefixes = SUBJ_PREFIXES;

            // Empty entries, such as from a stored value ending in "|", are dropped: StartsWith
            // always matches an empty prefix, removing zero characters would then set found on
            // every pass and the loop would never end.
            var prefixes = subjectPrefixes.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            if (prefixes != null)
            {
                bool found = true;
                // Passes repeat while any prefix was removed, and within one pass later prefixes
                // are tried against the already shortened subject. For "RE: Fw: Budget" with the
                // built-in list, "RE: " and then "FW: " are removed in the first pass, the second
                // pass finds nothing, and "Budget" is returned.
                while (found == true)
                {
                    found = false;
                    foreach (string prefix in prefixes)
                    {
                        if (normalizedSubject.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
                        {
                            normalizedSubject = normalizedSubject.Substring(prefix.Length);
                            found = true;
                        }
                    }
                }
            }

            return normalizedSubject;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the clue with SHA-256 and renders the 32-byte digest as 64
        /// lowercase hex characters, so equal clues always give equal IDs.
        /// </summary>
        private string GenerateMessageId(string clue)
        {
            // ComputeHash - returns byte array
            byte[] bytes;
            byte[] bytesToBeHashed = System.Text.Encoding.UTF8.GetBytes(clue);

            using (var sha256 = new SHA256CryptoServiceProvider())
            {
                bytes = sha256.ComputeHash(bytesToBeHashed);
            }

            if (bytes == null)
                return string.Empty;

            // Convert byte array to a string
            StringBuilder builder = new StringBuilder(128);
            for (int i = 0; i < bytes.Length; i++)
            {
                // The x2 format keeps leading zeros, so each byte adds exactly two characters.
                builder.Append(bytes[i].ToString("x2"));
            }
            return builder.ToString();
        }

    }
}
