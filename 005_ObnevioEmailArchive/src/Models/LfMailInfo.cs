using Obnevio.EmailArchive.Email;
using Obnevio.EmailArchive.Email.Model;
using System;
using System.Collections.Generic;

namespace Obnevio.EmailArchive.Models
{
    /// <summary>
    /// Flattened, list-based view of a parsed message's sender, recipient and header fields. Every
    /// address property holds display names and addresses as two parallel lists, where index i in
    /// one matches index i in the other.
    /// </summary>
    public class LfMailInfo : ILfMailInfo
    {
        /// <summary>
        /// Only the combined lists are created here, and the per-role lists stay null until
        /// assigned. The message constructor is the one that fills every list.
        /// </summary>
        public LfMailInfo()
        {
            EmailSentTos = new List<string>();
            EmailSentToAddrs = new List<string>();
        }

        /// <summary>
        /// Both times come from DeliveryDate, so received and sent time are always equal for
        /// objects built this way.
        /// </summary>
        public LfMailInfo(LfMailMessage mail)
        {
            EmailReceivedTime = mail.DeliveryDate;
            EmailSentTime = mail.DeliveryDate;
            // These must exist before InitTo, InitCc and InitBcc run, because those methods append
            // to them rather than replace them.
            EmailSentTos = new List<string>();
            EmailSentToAddrs = new List<string>();

            // Order matters for the combined lists. To, then Cc, then Bcc gives EmailSentTos the
            // order To entries first, Cc next, Bcc last.
            InitFrom(mail.From);
            InitSender(mail.Sender);
            InitTo(mail.To);
            InitCc(mail.Cc);
            InitBcc(mail.Bcc);

            EmailUniqueMessageID = mail.MessageId;
            InReplyTo = mail.InReplyTo;
            EmailReferences = mail.References;
            EmailSubject = mail.Subject;
            EmailComments = mail.Comments;
            EmailKeyWords = mail.KeyWords;
            EmailMimeVersion = mail.MimeVersion;
            // Joined as main/sub, e.g. "text" and "plain" give "text/plain". Null parts give
            // "/plain" or "/" rather than failing.
            EmailContentType = string.Format("{0}/{1}", mail.MediaMainType, mail.MediaSubType);
            EmailContentID = mail.ContentID;
            EmailContentDescription = mail.ContentDescription;
            EmailContentTransferEncoding = mail.TransferType;
            // The name and the numeric value of the same Importance are kept side by side, so both
            // always describe one value.
            EmailPriority = mail.Importance.ToString();
            EmailPriorityInt = (int)mail.Importance;
        }

        public DateTime EmailReceivedTime { get; set; }

        public DateTime EmailSentTime { get; set; }

        /// <summary>
        /// Display Name for the sender.
        /// </summary>
        public List<string> EmailFrom { get; set; }
        /// <summary>
        /// Email Address for the sender.
        /// </summary>
        public List<string> EmailFromAddr { get; set; }

        /// <summary>
        /// Display Name for the acutal sender.
        /// </summary>
        public List<string> EmailSender { get; set; }

        /// <summary>
        /// Email Address for the acutal sender.
        /// </summary>
        public List<string> EmailSenderAddr { get; set; }

        /// <summary>
        /// Display Names for the recipients, excluding Cc and Bcc recipients.
        /// </summary>
        public List<string> EmailRecipients { get; set; }

        /// <summary>
        /// Email Addresses for the recipients, excluding Cc and Bcc recipients.
        /// </summary>
        public List<string> EmailRecipientAddrs { get; set; }

        /// <summary>
        /// Display Names for the Cc recipients.
        /// </summary>
        public List<string> EmailCCs { get; set; }

        /// <summary>
        /// Email Addresses for the Cc recipients.
        /// </summary>
        public List<string> EmailCCAddrs { get; set; }

        /// <summary>
        /// Display Names for the Bcc recipients.
        /// </summary>
        public List<string> EmailBCCs { get; set; }

        /// <summary>
        /// Email Addresses for the Bcc recipients.
        /// </summary>
        public List<string> EmailBCCAddrs { get; set; }

        /// <summary>
        /// Display Names for all To Recipients (To, Cc and Bcc).
        /// </summary>
        public List<string> EmailSentTos { get; set; }

        /// <summary>
        /// Email Addresses for all To Recipients (To, Cc and Bcc).
        /// </summary>
        public List<string> EmailSentToAddrs { get; set; }

        public String EmailUniqueMessageID { get; set; }

        /// <summary>
        /// Represents the Message-ID of the parent message. 
        /// This field should always be used if it exists, as it allows for message threading finding message replies. 
        /// </summary>
        public List<string> InReplyTo { get; set; }

        /// <summary>
        /// References to other Message-IDs, used when the In-reply-to is not specified.
        /// </summary>
        public List<string> EmailReferences { get; set; }

        public String EmailSubject { get; set; }

        public List<string> EmailComments { get; set; }

        public List<string> EmailKeyWords { get; set; }

        public string EmailMimeVersion { get; set; }

        public string EmailContentType { get; set; }

        /// <summary>
        /// A unique identifier that represents this content. Usually this value should not be used for content identification.
        /// </summary>
        public string EmailContentID { get; set; }

        public string EmailContentDescription { get; set; }

        public string EmailContentTransferEncoding { get; set; }

        public int EmailPriorityInt { get; set; }

        public string EmailPriority { get; set; }

        /// <summary>
        /// Always produces two non-null lists of equal length, empty when the input is null.
        /// Wrappers with a null MailBoxList are skipped, and a null DisplayName or EmailAddress is
        /// added as is so the indexes stay paired.
        /// </summary>
        private void ConstructAddressList(List<AddressWrapper> addrList, out List<string> displayNames, out List<string> addresses)
        {
            displayNames = new List<String>();
            addresses = new List<String>();
            if (addrList != null)
            {
                foreach (var addr in addrList)
                {
                    if (addr.MailBoxList != null)
                    {
                        foreach (var mail in addr.MailBoxList)
                        {
                            displayNames.Add(mail.DisplayName);
                            addresses.Add(mail.EmailAddress);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single-wrapper form used for Sender, with the same null handling and pairing rule as the
        /// list form.
        /// </summary>
        private void ConstructAddressList(AddressWrapper addr, out List<string> displayNames, out List<string> addresses)
        {
            displayNames = new List<String>();
            addresses = new List<String>();
            if (addr != null && addr.MailBoxList != null)
            {
                foreach (var mail in addr.MailBoxList)
                {
                    displayNames.Add(mail.DisplayName);
                    addresses.Add(mail.EmailAddress);
                }
            }
        }

        private void InitSender(AddressWrapper sender)
        {
            List<string> displayNames = new List<string>();
            List<string> emailAddrs = new List<string>();

            ConstructAddressList(sender, out displayNames, out emailAddrs);

            EmailSender = displayNames;
            EmailSenderAddr = emailAddrs;
        }

        private void InitFrom(List<AddressWrapper> froms)
        {
            List<string> displayNames = new List<string>();
            List<string> emailAddrs = new List<string>();

            ConstructAddressList(froms, out displayNames, out emailAddrs);

            EmailFrom = displayNames;
            EmailFromAddr = emailAddrs;
        }

        private void InitTo(List<AddressWrapper> tos)
        {
            List<string> displayNames = new List<string>();
            List<string> emailAddrs = new List<string>();

            ConstructAddressList(tos, out displayNames, out emailAddrs);

            EmailRecipients = displayNames;
            EmailRecipientAddrs = emailAddrs;

            // Appended, not assigned, so calling this again would duplicate the To entries in the
            // combined lists.
            EmailSentTos.AddRange(displayNames);
            EmailSentToAddrs.AddRange(emailAddrs);
        }

        private void InitCc(List<AddressWrapper> ccs)
        {
            List<string> displayNames = new List<string>();
            List<string> emailAddrs = new List<string>();

            ConstructAddressList(ccs, out displayNames, out emailAddrs);

            EmailCCs = displayNames;
            EmailCCAddrs = emailAddrs;

            EmailSentTos.AddRange(displayNames);
            EmailSentToAddrs.AddRange(emailAddrs);
        }

        private void InitBcc(List<AddressWrapper> bccs)
        {
            List<string> displayNames = new List<string>();
            List<string> emailAddrs = new List<string>();

            ConstructAddressList(bccs, out displayNames, out emailAddrs);

            EmailBCCs = displayNames;
            EmailBCCAddrs = emailAddrs;

            EmailSentTos.AddRange(displayNames);
            EmailSentToAddrs.AddRange(emailAddrs);
        }
    }
}
