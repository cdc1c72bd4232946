/*
 * Models one parsed message or MIME entity: addresses, identifiers, subject, other headers,
 * decoded body bytes, content type and disposition. It also holds the alternate views and
 * attachments that the parser copies up from child entities.
 */
using System;
using System.Collections.Generic;

namespace Obnevio.EmailArchive.Email
{
    public class LfMailMessage
    {
        /// <summary>
        /// All lists except From, plus both collections and OptionalHeaders, start empty. From,
        /// Sender, ContentDisposition, BodyContent and Parent start null.
        /// </summary>
        public LfMailMessage()
        {
            AlternateViews = new LfAlternateViewCollection();
            Attachments = new LfAttachmentCollection();
            Bcc = new List<Model.AddressWrapper>();
            Cc = new List<Model.AddressWrapper>();
            ReplyToList = new List<Model.AddressWrapper>();
            To = new List<Model.AddressWrapper>();
            InReplyTo = new List<string>();
            References = new List<string>();
            Comments = new List<string>();
            KeyWords = new List<string>();
            // Header names are looked up ignoring case, and each name maps to a list so a repeated
            // header can keep several values.
            OptionalHeaders = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            // The transfer encoding is stored twice, as an enum and as the text 7bit; changing one
            // does not update the other.
            ContentTransferEncoding = LfTransferEncoding.SevenBit;
            TransferType = "7bit";

            ContentType = new LfContentType();
            // These repeat ContentType's default text/plain as separate fields, so replacing
            // ContentType leaves them unchanged.
            MediaMainType = "text";
            MediaSubType = "plain";

            Importance = LfMailImportance.Normal;
        }

        public DateTime DeliveryDate { get; set; }

        public List<Model.AddressWrapper> From { get; set; }

        public Model.AddressWrapper Sender { get; set; }

        /// <summary>
        /// These address lists are get-only, so callers add to the existing lists rather than
        /// replace them.
        /// </summary>
        public List<Model.AddressWrapper> ReplyToList { get; }

        public List<Model.AddressWrapper> To { get; }

        public List<Model.AddressWrapper> Cc { get; }

        public List<Model.AddressWrapper> Bcc { get; }

        public string MessageId { get; set; }

        public List<string> InReplyTo { get; set; }

        public List<string> References { get; set; }

        public string Subject { get; set; }

        public List<string> Comments { get; set; }

        public List<string> KeyWords { get; set; }

        public string DeliveredTo { get; set; }

        public string MimeVersion { get; set; }

        public string ContentID { get; set; }

        public string ContentDescription { get; set; }

        public string TransferType { get; set; }

        public LfContentDisposition ContentDisposition { get; set; }

        public LfTransferEncoding ContentTransferEncoding { get; set; }

        public LfContentType ContentType { get; set; }

        public string MediaMainType { get; set; }

        public string MediaSubType { get; set; }

        public LfMailMessage Parent { get; set; }

        /// <summary>
        /// Any other header exists in the mime message
        /// </summary>
        public Dictionary<string, List<string>> OptionalHeaders { get; set; }

        public byte[] BodyContent { get; set; }

        public LfAlternateViewCollection AlternateViews { get; }

        public LfAttachmentCollection Attachments { get; }

        public LfMailImportance Importance { get; set; }

        /// <summary>
        /// Null means no priority was set, unlike Importance, which defaults to Normal.
        /// </summary>
        public LfMailPriority? Priority { get; set; }
    }
}
