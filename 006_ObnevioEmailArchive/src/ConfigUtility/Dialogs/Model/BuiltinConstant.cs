/*
 * Holds the fixed token names that go inside placeholders. EAToken.GetTokenString maps each
 * EATokenType to one of these names, and EATokenItem wraps most of them as %(name), so
 * TokenStringEmailSubject becomes %(EmailSubject). Changing a value here changes every token text
 * built from it.
 */
using System;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    class BuiltinConstant
    {
        public BuiltinConstant()
        {
        }

        /// <summary>
        /// These are static readonly rather than const, so the values are read at run time and
        /// cannot be used as switch case labels.
        /// </summary>
        public static readonly string TokenStringCount = "Count";
        public static readonly string TokenStringDate = "Date";
        public static readonly string TokenStringDateTime = "DateTime";
        /// <summary>
        /// This value is already the full two-character literal, and EATokenItem hard-codes $$ for
        /// the dollar-sign token instead of wrapping it.
        /// </summary>
        public static readonly string TokenStringDollarSign = "$$";
        public static readonly string TokenStringEmailBCCAddrs = "EmailBCCAddrs";
        public static readonly string TokenStringEmailBCCs = "EmailBCCs";
        public static readonly string TokenStringEmailCCAddrs = "EmailCCAddrs";
        public static readonly string TokenStringEmailCCs = "EmailCCs";
        public static readonly string TokenStringEmailConversationID = "EmailConversationID";
        public static readonly string TokenStringEmailPriority = "EmailPriority";
        public static readonly string TokenStringEmailPriorityInt = "EmailPriorityInt";
        public static readonly string TokenStringEmailReceivedTime = "EmailReceivedTime";
        public static readonly string TokenStringEmailRecipientAddrs = "EmailRecipientAddrs";
        public static readonly string TokenStringEmailRecipients = "EmailRecipients";
        public static readonly string TokenStringEmailSender = "EmailSender";
        public static readonly string TokenStringEmailSenderAddr = "EmailSenderAddr";
        public static readonly string TokenStringEmailSentTime = "EmailSentTime";
        public static readonly string TokenStringEmailSubject = "EmailSubject";
        public static readonly string TokenStringEmailUniqueMessageID = "EmailUniqueMessageID";
        public static readonly string TokenStringEntryID = "ID";
        public static readonly string TokenStringEntryName = "Name";
        public static readonly string TokenStringPageCount = "PageCount";
        public static readonly string TokenStringParentField = "Parent";
        public static readonly string TokenStringParentID = "ParentID";
        public static readonly string TokenStringParentName = "ParentName";
        /// <summary>
        /// This is a single percent sign, but the percent-sign token that EATokenItem builds is the
        /// hard-coded %%, so this value never appears in a wrapped %(…) form there.
        /// </summary>
        public static readonly string TokenStringPercentSign = "%";
        public static readonly string TokenStringProfileCount = "ProfileCount";
        /// <summary>
        /// These three names contain spaces or are plain words, so a token wrapped from one keeps
        /// them as written, as in %(Creation Date).
        /// </summary>
        public static readonly string TokenStringQFFileCreated = "Creation Date";
        public static readonly string TokenStringQFFileModified = "Modification Date";
        public static readonly string TokenStringQFFilePath = "Path";
        public static readonly string TokenStringRepositoryCount = "GCount";
        public static readonly string TokenStringTime = "Time";
        /// <summary>
        /// EAToken maps EATokenType.Username to this field, so the token text is %(UserName).
        /// </summary>
        public static readonly string TokenStringUN = "UserName";
        public static readonly string TokenStringEmailAttachmentName = "EmailAttachmentName";
    }
}
