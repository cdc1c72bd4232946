namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    /// <summary>
    /// An enum that represents all allowed Email Archive tokens
    /// </summary>
    public enum EATokenType
    {
        /// <summary>
        /// Get and formats the date the import was started.
        /// </summary>
        Date,

        /// <summary>
        /// Get and formats the time the import was started.
        /// </summary>
        Time,

        /// <summary>
        /// Get and formats the date and time the import was started.
        /// </summary>
        DateTime,

        /// <summary>
        /// Gets and formats the Windows name of the currently logged in Windows User account.
        /// When you use this token, the name of the logged in user that you populate in the 
        /// Repository Credential fields will be overridden by the logged in Windows user name.
        /// </summary>
        Username,

        /// <summary>
        /// Gets the entry number of the entry. If the entry is not in the repository, the token value will be replaced with an empty string.
        /// </summary>
        EntryID,

        /// <summary>
        /// Gets the total number of entries successfully imported during the current import event.
        /// </summary>
        RepositoryCount,

        /// <summary>
        /// Gets the name of the entry.
        /// </summary>
        EntryName,

        /// <summary>
        /// Gets the name of the parent folder.
        /// </summary>
        ParentName,

        /// <summary>
        /// Gets the entry number of the parent folder.
        /// </summary>
        ParentID,

        /// <summary>
        /// Gets the value of a indexing field the entry has already been populated. 
        /// You need to provide the name of the indexing field that you want populate the template field 
        /// with in the token format, for example, %Parent Field:Sales Budget 2008%.
        /// </summary>
        ParentField,

        /// <summary>
        /// Gets the "%" percent sign. Useful when using the Replace email addresses with @ option of this process.
        /// </summary>
        PercentSign,

        /// <summary>
        /// Gets the "$" dollar sign.
        /// </summary>
        DollarSign,

        /// <summary>
        /// Gets the name of the sender of the email/attachment.
        /// </summary>
        EmailSender,

        /// <summary>
        /// Gets the email address of the sender of the email/attachment.
        /// </summary>
        EmailSenderAddr,

        /// <summary>
        /// Gets the display name of the recipients of the email/attachment.
        /// </summary>
        EmailRecipients,

        /// <summary>
        /// Gets the email address of the recipients of the email/attachment.
        /// </summary>
        EmailRecipientAddrs,

        /// <summary>
        /// Gets the display name of the carbon copies of the email/attachment.
        /// </summary>
        EmailCCs,

        /// <summary>
        /// Gets the email address of the recipients in the carbon copies of the email/attachment.
        /// </summary>
        EmailCCAddrs,

        /// <summary>
        /// Gets the display name of the blind carbon copies of the email/attachment.
        /// </summary>
        EmailBCCs,

        /// <summary>
        /// Gets the email addresses of the recipients in the blind carbon copies of the email/attachment.
        /// </summary>
        EmailBCCAddrs,

        /// <summary>
        /// Gets the subject of the email.
        /// </summary>
        EmailSubject,

        /// <summary>
        /// Gets the time the email being sent by the sender.
        /// </summary>
        EmailSentTime,

        /// <summary>
        /// Gets the time the email being received.
        /// </summary>
        EmailReceivedTime,

        /// <summary>
        /// Gets the corresponding priority representation of the email.
        /// </summary>
        EmailPriority,

        /// <summary>
        /// Gets the corresponding priority integer representation of the email. Priority of High is 0, normal is 1, and low is 2.
        /// </summary>
        EmailPriorityInt,

        /// <summary>
        /// Gets the topic of the email conversation.
        /// </summary>
        EmailConversationID,

        /// <summary>
        /// Gets the unique id of the email message.
        /// </summary>
        EmailUniqueMessageID,

        /// <summary>
        /// Gets the name of the email attachment.
        /// </summary>
        EmailAttachmentName
    }
}
