/*
 * Token kinds for substitution into text. They cover date and time, user name, literal percent and
 * dollar signs, message header values, attachment name, and legacy forms.
 */
namespace Obnevio.EmailArchive.Token
{
    public enum EATokenType
    {
        Date,
        Time,
        DateTime,
        Username,
        PercentSign,
        DollarSign,
        EmailSender,
        EmailSenderAddr,
        EmailRecipients,
        EmailRecipientAddrs,
        EmailCCs,
        EmailCCAddrs,
        EmailBCCs,
        EmailBCCAddrs,
        EmailSubject,
        EmailSentTime,
        EmailReceivedTime,
        EmailPriority,
        EmailPriorityInt,
        EmailConversationID,
        EmailUniqueMessageID,
        EmailAttachmentName,
        LegacyWAUserName,
        LegacyWAEmailSender,
        LegacyWASentTime,
        LegacyWATimeReceived,
    }
}
