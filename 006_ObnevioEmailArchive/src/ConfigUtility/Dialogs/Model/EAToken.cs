/*
 * Translates an EATokenType in two ways through two parallel switch tables. GetTokenDisplayName
 * gives the localized label shown to the user, and GetTokenString gives the fixed name from
 * BuiltinConstant that goes into the token text. EATokenItem calls both when it is built from a
 * token type. Adding a token type means adding a case to each table, because a type missing from
 * either one falls to the default and yields an empty string.
 */
using System;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    public class EAToken
    {
        /// <summary>
        /// Reads each label from the localized resources at call time, so the text depends on the
        /// resource culture in effect when it is called.
        /// </summary>
        public static string GetTokenDisplayName(EATokenType type)
        {
            switch (type)
            {
                // The two sign tokens get labels here, but EATokenItem does not take their values
                // from GetTokenString; it hard-codes %% and $$ instead.
                case EATokenType.DollarSign: return LocalResources.Resources.TokenStringDollarSign;
                case EATokenType.Date: return LocalResources.Resources.TokenStringDate;
                case EATokenType.Time: return LocalResources.Resources.TokenStringTime;
                case EATokenType.DateTime: return LocalResources.Resources.TokenStringDateTime;
                // The enum member, the resource key and the constant have different names here
                // (Username, TokenStringUsername, TokenStringUN), so trace this token by its enum
                // member.
                case EATokenType.Username: return LocalResources.Resources.TokenStringUsername;
                case EATokenType.EntryID: return LocalResources.Resources.TokenStringEntryID;
                case EATokenType.RepositoryCount: return LocalResources.Resources.TokenStringRepositoryCount;
                case EATokenType.EntryName: return LocalResources.Resources.TokenStringEntryName;
                case EATokenType.ParentName: return LocalResources.Resources.TokenStringParentName;
                case EATokenType.ParentID: return LocalResources.Resources.TokenStringParentID;
                case EATokenType.ParentField: return LocalResources.Resources.TokenStringParentField;
                case EATokenType.PercentSign: return LocalResources.Resources.TokenStringPercentSign;
                case EATokenType.EmailSender: return LocalResources.Resources.TokenStringEmailSender;
                case EATokenType.EmailSenderAddr: return LocalResources.Resources.TokenStringEmailSenderAddr;
                case EATokenType.EmailRecipients: return LocalResources.Resources.TokenStringEmailRecipients;
                case EATokenType.EmailRecipientAddrs: return LocalResources.Resources.TokenStringEmailRecipientAddrs;
                case EATokenType.EmailCCs: return LocalResources.Resources.TokenStringEmailCCs;
                case EATokenType.EmailCCAddrs: return LocalResources.Resources.TokenStringEmailCCAddrs;
                case EATokenType.EmailBCCs: return LocalResources.Resources.TokenStringEmailBCCs;
                case EATokenType.EmailBCCAddrs: return LocalResources.Resources.TokenStringEmailBCCAddrs;
                case EATokenType.EmailSubject: return LocalResources.Resources.TokenStringEmailSubject;
                case EATokenType.EmailSentTime: return LocalResources.Resources.TokenStringEmailSentTime;
                case EATokenType.EmailReceivedTime: return LocalResources.Resources.TokenStringEmailReceivedTime;
                case EATokenType.EmailPriority: return LocalResources.Resources.TokenStringEmailPriority;
                case EATokenType.EmailPriorityInt: return LocalResources.Resources.TokenStringEmailPriorityInt;
                case EATokenType.EmailConversationID: return LocalResources.Resources.TokenStringEmailConversationID;
                case EATokenType.EmailUniqueMessageID: return LocalResources.Resources.TokenStringEmailUniqueMessageID;
                case EATokenType.EmailAttachmentName: return LocalResources.Resources.TokenStringEmailAttachmentName;
                // Any type not listed, including an integer cast to EATokenType that matches no
                // listed member, returns an empty label rather than throwing.
                default: return "";
            }
        }
        /// <summary>
        /// Returns the bare name without delimiters, and callers add the %(…) wrapping. For
        /// example, RepositoryCount returns GCount, which EATokenItem turns into %(GCount).
        /// </summary>
        public static string GetTokenString(EATokenType type)
        {
            switch (type)
            {
                // Returns $$ itself, which is the only entry here whose value already reads as
                // finished token text rather than a name to wrap.
                case EATokenType.DollarSign: return BuiltinConstant.TokenStringDollarSign;
                case EATokenType.Date: return BuiltinConstant.TokenStringDate;
                case EATokenType.Time: return BuiltinConstant.TokenStringTime;
                case EATokenType.DateTime: return BuiltinConstant.TokenStringDateTime;
                case EATokenType.Username: return BuiltinConstant.TokenStringUN;
                // EntryID and ParentField map to the short names ID and Parent, so the enum member
                // name is not the token text.
                case EATokenType.EntryID: return BuiltinConstant.TokenStringEntryID;
                case EATokenType.RepositoryCount: return BuiltinConstant.TokenStringRepositoryCount;
                case EATokenType.EntryName: return BuiltinConstant.TokenStringEntryName;
                case EATokenType.ParentName: return BuiltinConstant.TokenStringParentName;
                case EATokenType.ParentID: return BuiltinConstant.TokenStringParentID;
                case EATokenType.ParentField: return BuiltinConstant.TokenStringParentField;
                // Returns a lone %, which the usual wrapping would turn into %(%); EATokenItem
                // avoids that by using %% for this type.
                case EATokenType.PercentSign: return BuiltinConstant.TokenStringPercentSign;
                case EATokenType.EmailSender: return BuiltinConstant.TokenStringEmailSender;
                case EATokenType.EmailSenderAddr: return BuiltinConstant.TokenStringEmailSenderAddr;
                case EATokenType.EmailRecipients: return BuiltinConstant.TokenStringEmailRecipients;
                case EATokenType.EmailRecipientAddrs: return BuiltinConstant.TokenStringEmailRecipientAddrs;
                case EATokenType.EmailCCs: return BuiltinConstant.TokenStringEmailCCs;
                case EATokenType.EmailCCAddrs: return BuiltinConstant.TokenStringEmailCCAddrs;
                case EATokenType.EmailBCCs: return BuiltinConstant.TokenStringEmailBCCs;
                case EATokenType.EmailBCCAddrs: return BuiltinConstant.TokenStringEmailBCCAddrs;
                case EATokenType.EmailSubject: return BuiltinConstant.TokenStringEmailSubject;
                case EATokenType.EmailSentTime: return BuiltinConstant.TokenStringEmailSentTime;
                case EATokenType.EmailReceivedTime: return BuiltinConstant.TokenStringEmailReceivedTime;
                case EATokenType.EmailPriority: return BuiltinConstant.TokenStringEmailPriority;
                case EATokenType.EmailPriorityInt: return BuiltinConstant.TokenStringEmailPriorityInt;
                case EATokenType.EmailConversationID: return BuiltinConstant.TokenStringEmailConversationID;
                case EATokenType.EmailUniqueMessageID: return BuiltinConstant.TokenStringEmailUniqueMessageID;
                case EATokenType.EmailAttachmentName: return BuiltinConstant.TokenStringEmailAttachmentName;
                // An unlisted type returns an empty name, and EATokenItem then builds the token
                // %() from it.
                default: return "";
            }
        }
    }
}
