/*
 * Maps EATokenType values to their token text through one static switch with no state. Most
 * entries return the enum member's own name. The dollar and percent entries return the literal
 * symbols, and the four LegacyWA entries return older names such as ImporterUser and Sender.
 */
namespace Obnevio.EmailArchive.Token
{
    /// <summary>
    /// Token string representing type corresponding tokens.
    /// </summary>
    public class EAToken
    {
        /// <summary>
        /// Returns the bare name only, without the surrounding %( ) or $ markers.
        /// </summary>
        public static string GetTokenString(EATokenType type)
        {
            switch (type)
            {
                // Returns the doubled form, which EATokenSubstituter reads as an escaped single $.
                case EATokenType.DollarSign:
                    return "$$";
                case EATokenType.Date:
                    return "Date";
                case EATokenType.Time:
                    return "Time";
                case EATokenType.DateTime:
                    return "DateTime";
                // The text differs in casing from the enum member: "UserName" rather than
                // "Username".
                case EATokenType.Username:
                    return "UserName";
                case EATokenType.PercentSign:
                    return "%";
                case EATokenType.EmailSender:
                    return "EmailSender";
                case EATokenType.EmailSenderAddr:
                    return "EmailSenderAddr";
                case EATokenType.EmailRecipients:
                    return "EmailRecipients";
                case EATokenType.EmailRecipientAddrs:
                    return "EmailRecipientAddrs";
                case EATokenType.EmailCCs:
                    return "EmailCCs";
                case EATokenType.EmailCCAddrs:
                    return "EmailCCAddrs";
                case EATokenType.EmailBCCs:
                    return "EmailBCCs";
                case EATokenType.EmailBCCAddrs:
                    return "EmailBCCAddrs";
                case EATokenType.EmailSubject:
                    return "EmailSubject";
                case EATokenType.EmailSentTime:
                    return "EmailSentTime";
                case EATokenType.EmailReceivedTime:
                    return "EmailReceivedTime";
                case EATokenType.EmailPriority:
                    return "EmailPriority";
                case EATokenType.EmailPriorityInt:
                    return "EmailPriorityInt";
                case EATokenType.EmailConversationID:
                    return "EmailConversationID";
                case EATokenType.EmailUniqueMessageID:
                    return "EmailUniqueMessageID";
                case EATokenType.EmailAttachmentName:
                    return "EmailAttachmentName";
                // The legacy entries return their own older names rather than the
                // EmailSender-style names above. For example, LegacyWASentTime gives "TimeSent",
                // not "EmailSentTime".
                case EATokenType.LegacyWAUserName:
                    return "ImporterUser";
                case EATokenType.LegacyWAEmailSender:
                    return "Sender";
                case EATokenType.LegacyWASentTime:
                    return "TimeSent";
                case EATokenType.LegacyWATimeReceived:
                    return "TimeReceived";
                // Any value not listed here, including enum members added later, returns an empty
                // string instead of throwing, so callers must treat an empty result as meaning no
                // token text.
                default:
                    return "";
            }
        }
    }
}
