/*
 * Resolves e-mail token values for an imported .msg file by reading the message once, on first
 * use, into an EmailInfo and answering token requests from it. Token types it does not handle fall
 * through to the base class. Conversation and unique message IDs strip reply and forward prefixes
 * from the subject, then hash the result with SHA-256 into lowercase hex. The unique ID also
 * hashes in the sent time, sender and recipients. The prefix list comes from a repository setting
 * on the Everyone trustee and is cached per instance. A built-in list is used when that setting is
 * empty or no session can be obtained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Principal;
using System.Security.Cryptography;

using Obnevio.RepositoryAccess;
using Obnevio.DocumentServices;

using Obnevio.ImportAgent.Library;
using Token = Obnevio.ImportAgent.Library.Token;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Supplies token values taken from the properties of an imported .msg file,
    /// so that document properties can be created on the basis of mail properties.
    /// </summary>
    public sealed class ExecuteProfileMsgFile : ExecuteProfileElectFile, IIATokenSubstituteContext
    {
        /// <summary>
        /// Parsed message data; it stays null until InitialEmailInfo runs, and each token case maps
        /// null to an empty string or to null.
        /// </summary>
        private EmailInfo _emailInfo;
        /// <summary>
        /// Cached prefix setting: null means not yet fetched, while an empty string means fetched
        /// but absent, which makes GetNormalizedTopic fall back to SUBJ_PREFIXES.
        /// </summary>
        private string _emailSubjectPrefixes;
        private bool _emailInfoInitialized;
        /// <summary>
        /// Default pipe-separated prefixes, each with its trailing space, so "RE: Budget" strips to
        /// "Budget" but "RE:Budget" is left unchanged.
        /// </summary>
        private const string SUBJ_PREFIXES = "RE: |FW: |FWD: |SV: |VS: |VL: |TR: |AW: |WG: |R: |RIF: |I: |FS: |VB: |RV: |RES: |ENC: |Odp: |PD: ";
        /// <summary>
        /// Well-known SID for Everyone, whose trustee attributes are searched for the prefix
        /// setting.
        /// </summary>
        private const string EVERYONESID = "S-1-1-0";
        private const string EmailSubjectPrefixSettingAttr = "[Settings]EmailSubjectPrefixes";

        public ExecuteProfileMsgFile(ExecuteProfile eProfile, Profile profile, ISettingProvider settingProvider, LongFileInfo file)
            : base(eProfile, profile, settingProvider, file)
        {
            this._emailInfoInitialized = false;
        }

        /// <summary>
        /// Every e-mail token triggers the lazy load first and returns true so the caller treats it
        /// as handled. Text tokens fall back to an empty string and collection or time tokens to
        /// null when no message was loaded.
        /// </summary>
        public override bool GetIATokenValue(Token.Type type, out object value)
        {
            switch (type)
            {
                case Token.Type.EmailSender:
                    InitialEmailInfo();
                    value = _emailInfo == null ? String.Empty : _emailInfo.From;
                    return true;
                case Token.Type.EmailSenderAddr:
                    InitialEmailInfo();
                    value = _emailInfo == null ? String.Empty : _emailInfo.FromAddr;
                    return true;
                case Token.Type.EmailRecipients:
                    InitialEmailInfo();
                    value = _emailInfo == null ? null : _emailInfo.To;
                    return true;
                case Token.Type.EmailRecipientAddrs:
                    InitialEmailInfo();
                    value = _emailInfo == null ? null : _emailInfo.ToAddr;
                    return true;
                case Token.Type.EmailCCs:
                    InitialEmailInfo();
                    value = _emailInfo == null ? null : _emailInfo.CC;
                    return true;
                case Token.Type.EmailCCAddrs:
                    InitialEmailInfo();
                    value = _emailInfo == null ? null : _emailInfo.CCAddr;
                    return true;
                case Token.Type.EmailBCCs:
                    InitialEmailInfo();
                    value = _emailInfo == null ? null : _emailInfo.BCC;
                    return true;
                case Token.Type.EmailBCCAddrs:
                    InitialEmailInfo();
                    value = _emailInfo == null ? null : _emailInfo.BCCAddr;
                    return true;
                case Token.Type.EmailSubject:
                    InitialEmailInfo();
                    value = _emailInfo == null ? String.Empty : _emailInfo.Subject;
                    return true;
                case Token.Type.EmailSentTime:
                    InitialEmailInfo();
                    // The cast to object lets the conditional mix null with the value-typed time.
                    value = _emailInfo == null ? null : (object)_emailInfo.SentTime;
                    return true;
                case Token.Type.EmailReceivedTime:
                    InitialEmailInfo();
                    value = _emailInfo == null ? null : (object)_emailInfo.ReceivedTime;
                    return true;
                case Token.Type.EmailPriority:
                    InitialEmailInfo();
                    value = _emailInfo == null ? String.Empty : _emailInfo.Priority;
                    return true;
                case Token.Type.EmailPriorityInt:
                    InitialEmailInfo();
                    value = _emailInfo == null ? null : (object)_emailInfo.PriorityInt;
                    return true;
                case Token.Type.EmailConversationID:
                    InitialEmailInfo();
                    if (_emailInfo == null)
                    {
                        value = String.Empty;
                    }
                    else
                    {
                        // The conversation ID depends only on the normalized subject, so with the
                        // default prefixes "RE: FW: Budget" and "Budget" hash to the same ID.
                        string emailTopic = GetNormalizedTopic(_emailInfo.Subject);
                        value = GenerateMessageId(emailTopic);
                    }
                    return true;
                case Token.Type.EmailUniqueMessageID:
                    InitialEmailInfo();
                    if (_emailInfo == null)
                    {
                        value = String.Empty;
                    }
                    else
                    {
                        string emailTopic = GetNormalizedTopic(_emailInfo.Subject);
                        // Sent time is converted to UTC and formatted to the second, so the ID
                        // does not depend on the agent's time zone.
                        string receivedTime = _emailInfo.SentTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                        string from = _emailInfo.From;
                        // Recipient display names are joined with "; ", so their order in Values
                        // changes the hash.
                        string[] vs = _emailInfo.To.Values;
                        string to = String.Join("; ", vs);

                        // The parts are concatenated with no separator before hashing.
                        string clue = String.Format("{0}{1}{2}{3}", emailTopic, receivedTime, from, to);
                        value = GenerateMessageId(clue);
                    }
                    return true;
                default:
                    return base.GetIATokenValue(type, out value);
            }
        }

        private void InitialEmailInfo()
        {
            if (this._emailInfoInitialized)
            {
                return;
            }
            // The flag is set before the file is opened, so if opening or parsing throws, later
            // calls return at once and the tokens use their empty defaults instead of retrying.
            this._emailInfoInitialized = true;
            // The file is opened read-only with shared read access, and the message is read into
            // EmailInfo before both stream and message are disposed.
            using (FileStream msgFile = LongFile.Open(_file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (OutlookStorage.Message message = new OutlookStorage.Message(msgFile))
                {
                    this._emailInfo = new EmailInfo(message);
                }
            }
        }
        /// <summary>
        /// Looks the prefix setting up among the Everyone trustee's attributes and caches it, so
        /// the repository is queried at most once per instance.
        /// </summary>
        private string GetEmailSubjectPrefixFromAllUser()
        {
            if (this._emailSubjectPrefixes == null)
            {
                Session session;
                bool bTransformedDeadlock;
                // Without a session the cache is set to empty, which also stops later calls from
                // retrying.
                if (!this._eProfile.TryGetSession(this._profile, out session, out bTransformedDeadlock))
                {
                    this._emailSubjectPrefixes = String.Empty;
                    return this._emailSubjectPrefixes;
                }
                SecurityIdentifier si = new SecurityIdentifier(EVERYONESID);
                Dictionary<string, string> attributes = Trustee.GetAttributes(si, session);
                if (!attributes.TryGetValue(EmailSubjectPrefixSettingAttr, out this._emailSubjectPrefixes))
                {
                    this._emailSubjectPrefixes = String.Empty;
                }
                return this._emailSubjectPrefixes;
            }
            else
            {
                return this._emailSubjectPrefixes;
            }
        }
        /// <summary>
        /// Repeatedly passes over the prefix list, removing any matching leading prefix
        /// case-insensitively, until a full pass removes nothing. For example, "fw: Re: Plan" loses
        /// "fw: " in the first pass (RE: does not match yet). The second pass removes "Re: ", and
        /// the third finds nothing, giving "Plan".
        /// </summary>
        private string GetNormalizedTopic(string subject)
        {
            string normalizedTopic = subject;
            string subjectPrefixes = GetEmailSubjectPrefixFromAllUser();
            if (String.IsNullOrEmpty(subjectPrefixes))
            {
                subjectPrefixes = SUBJ_PREFIXES;
            }

            // Normalize the thread topic by stripping off the Re: and other prefixes
            string[] Subj_Prefixes = subjectPrefixes.Split('|');
            if (Subj_Prefixes != null)
            {
                bool lookingForSubjPrefix = true;
                while (lookingForSubjPrefix)
                {
                    lookingForSubjPrefix = false;
                    foreach (string prefix in Subj_Prefixes)
                    {
                        // Empty entries, such as those from a trailing or doubled "|", are
                        // skipped. Without the length check an empty prefix would always match and
                        // the loop would never end.
                        if (prefix.Length > 0 && normalizedTopic.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
                        {
                            normalizedTopic = normalizedTopic.Substring(prefix.Length);
                            lookingForSubjPrefix = true;
                        }
                    }
                }
            }
            return normalizedTopic;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of clue with SHA-256 and writes each of the 32 hash bytes as two
        /// lowercase hex digits, giving a 64-character string.
        /// </summary>
        private string GenerateMessageId(string clue)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(clue);
            byte[] hash;
            using (var sha256 = new SHA256CryptoServiceProvider())
            {
                hash = sha256.ComputeHash(bytes);
            }

            if (hash == null)
            {
                return string.Empty;
            }
            else
            {
                StringBuilder sb = new StringBuilder(2 * 64);
                // Loop through each byte of the hashed data 
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }
    }
}
