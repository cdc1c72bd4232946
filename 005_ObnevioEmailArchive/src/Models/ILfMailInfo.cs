/*
 * Describes a message's header values as settable properties. These are the sent and received
 * times, subject, unique message id, references, comments and keywords. They also include MIME
 * version and content headers, and priority as both a number and a string.
 */
using System;
using System.Collections.Generic;

namespace Obnevio.EmailArchive.Models
{
    public interface ILfMailInfo
    {
        DateTime EmailReceivedTime { get; set; }
        DateTime EmailSentTime { get; set; }
        /// <summary>
        /// From, sender, recipients, CC, sent-to and BCC each have two lists: one plain, and one
        /// whose name ends in Addr.
        /// </summary>
        List<string> EmailFrom { get; set; }
        List<string> EmailFromAddr { get; set; }
        List<string> EmailSender { get; set; }
        List<string> EmailSenderAddr { get; set; }
        List<string> EmailRecipients { get; set; }
        List<string> EmailRecipientAddrs { get; set; }
        List<string> EmailCCs { get; set; }
        List<string> EmailCCAddrs { get; set; }
        List<string> EmailSentTos { get; set; }
        List<string> EmailSentToAddrs { get; set; }
        List<string> EmailBCCs { get; set; }
        List<string> EmailBCCAddrs { get; set; }
        string EmailUniqueMessageID { get; set; }
        List<string> EmailReferences { get; set; }
        string EmailSubject { get; set; }
        List<string> EmailComments { get; set; }
        List<string> EmailKeyWords { get; set; }
        string EmailMimeVersion { get; set; }
        string EmailContentType { get; set; }
        string EmailContentID { get; set; }
        string EmailContentDescription { get; set; }
        string EmailContentTransferEncoding { get; set; }
        /// <summary>
        /// Priority is kept twice, as this integer and as the string below.
        /// </summary>
        int EmailPriorityInt { get; set; }
        string EmailPriority { get; set; }
    }
}
