using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Diagnostics;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// Builtin constants for email archive.
    /// </summary>
    public class BuiltinConstant
    {
        /// <summary>
        /// File Name header
        /// </summary>
        public const string Email_FileName = "filename";

        /// <summary>
        /// CreationDate header
        /// </summary>
        public const string Email_CreationDate = "creation-date";

        /// <summary>
        /// ModificationDate header
        /// </summary>
        public const string Email_ModificationDate = "modification-date";

        /// <summary>
        /// ReadDate header
        /// </summary>
        public const string Email_ReadDate = "read-date";

        /// <summary>
        /// Size header
        /// </summary>
        public const string Email_Size = "size";

        /// <summary>
        /// Content-Type boundary parameter
        /// </summary>
        public const string Email_Boundary = "boundary";

        /// <summary>
        /// Charset
        /// </summary>
        public const string Email_Charset = "charset";

        /// <summary>
        /// Name header
        /// </summary>
        public const string Email_Name = "name";

        /// <summary>
        /// Content-Disposition type
        /// </summary>
        public const string Email_ContentDispositionType_Inline = "inline";

        /// <summary>
        /// File Name abbreviation
        /// </summary>
        public const string Email_FileName_Abbr = "~";

        /// <summary>
        /// EncodedWord enconding method
        /// </summary>
        public const string Email_EncodedWord_Encoding_Q = "q";

        /// <summary>
        /// EncodedWord enconding method
        /// </summary>
        public const string Email_EncodedWord_Encoding_B = "b";

        /// <summary>
        /// Blind carbon copy
        /// </summary>
        public const string Email_BCC = "bcc";

        /// <summary>
        /// Carbon Copy
        /// </summary>
        public const string Email_CC = "cc";

        /// <summary>
        /// Content description
        /// </summary>
        public const string Email_ContentDescrpiton = "content-description";

        /// <summary>
        /// Content disposition
        /// </summary>
        public const string Email_ContentDisposition = "content-disposition";

        /// <summary>
        /// Content id
        /// </summary>
        public const string Email_ContentId = "content-id";

        /// <summary>
        /// Transfer encoding
        /// </summary>
        public const string Email_ContentTransferEncoding = "content-transfer-encoding";

        /// <summary>
        /// Content type
        /// </summary>
        public const string Email_ContentType = "content-type";

        /// <summary>
        ///  Delivery date
        /// </summary>
        public const string Email_DeliveryDate = "date";

        /// <summary>
        ///  Delivery To
        /// </summary>
        public const string Email_DeliveredTo = "delivered-to";

        /// <summary>
        /// Originator sender
        /// </summary>
        public const string Email_From = "from";

        /// <summary>
        /// Unique message id
        /// </summary>
        public const string Email_MessageId = "message-id";

        /// <summary>
        /// MIME version
        /// </summary>
        public const string Email_MimeVersion = "mime-version";

        /// <summary>
        /// Who actually send the email
        /// </summary>
        public const string Email_Sender = "sender";

        /// <summary>
        /// Subject
        /// </summary>
        public const string Email_Subject = "subject";

        /// <summary>
        /// Received date
        /// </summary>
        public const string Email_Received = "received";

        /// <summary>
        /// Reply to address
        /// </summary>
        public const string Email_ReplyTo = "reply-to";

        /// <summary>
        /// Return path
        /// </summary>
        public const string Email_ReturnPath = "return-path";

        /// <summary>
        /// Recipient
        /// </summary>
        public const string Email_To = "to";

        /// <summary>
        /// In reply to
        /// </summary>
        public const string Email_InReplyTo = "in-reply-to";

        /// <summary>
        /// References
        /// </summary>
        public const string Email_References = "references";

        /// <summary>
        /// Comments
        /// </summary>
        public const string Email_Comments = "comments";

        /// <summary>
        /// Keywords
        /// </summary>
        public const string Email_Keywords = "keywords";

        /// <summary>
        /// Resent date
        /// </summary>
        public const string Email_ResentDate = "resent-date";

        /// <summary>
        /// Resent from
        /// </summary>
        public const string Email_ResentFrom = "resent-from";

        /// <summary>
        /// Resent sender
        /// </summary>
        public const string Email_ResentSender = "resent-sender";

        /// <summary>
        /// Resent to
        /// </summary>
        public const string Email_ResentTo = "resent-to";

        /// <summary>
        /// Resent cc
        /// </summary>
        public const string Email_ResentCC = "resent-cc";

        /// <summary>
        /// Resent bcc
        /// </summary>
        public const string Email_ResentBcc = "resent-bcc";

        /// <summary>
        /// Resent message id
        /// </summary>
        public const string Email_ResentMsgId = "resent-message-id";

        /// <summary>
        /// Importance
        /// Possible Values are Low, High, Normal
        /// </summary>
        public const string Email_Importance = "importance";

        /// <summary>
        /// Priority
        /// Possible Values are Low, High, Normal, non-urgent, normal, urgent
        /// </summary>
        public const string Email_Priority = "priority";

        /// <summary>
        /// Transfer Encoding
        /// </summary>
        public const string Email_TransferEncoding_7bit = "7bit";

        /// <summary>
        /// Transfer encoding
        /// </summary>
        public const string Email_TransferEncoding_8bit = "8bit";

        /// <summary>
        /// Transfer encoding
        /// </summary>
        public const string Email_TransferEncoding_QP = "quoted-printable";

        /// <summary>
        /// Transfer encoding
        /// </summary>
        public const string Email_TransferEncoding_Base64 = "base64";

        /// <summary>
        /// Transfer encoding based on uuencoding (http://en.wikipedia.org/wiki/Uuencoding)
        /// </summary>
        public const string Email_TransferEncoding_UUEncode = "uuencode";

        /// <summary>
        /// ContentType media-type
        /// </summary>
        public const string Email_ContentType_Text = "text";

        /// <summary>
        /// ContentType media-type
        /// </summary>
        public const string Email_ContentType_Text_Plain = "plain";

        /// <summary>
        /// ContentType media-type charset parameter
        /// </summary>
        public const string Email_ContentType_Charset_Ascii = "us-ascii";

        /// <summary>
        /// ContentType media-type charset parameter
        /// </summary>
        public const string Email_ContentType_Charset_UTF8 = "utf-8";

        /// <summary>
        /// HTML body with no charset parameter
        /// </summary>
        public const string Email_ContentType_MediaType_SubType_Html = "html";

        /// <summary>
        /// ContentType media-type charset prefix
        /// </summary>
        public const string Email_ContentType_Charset_Prefix_CP = "cp";

        /// <summary>
        /// ContentType media-type
        /// </summary>
        public const string Email_ContentType_MediaType_Multipart_Digest = "multipart/digest";

        /// <summary>
        /// ContentType media-type
        /// </summary>
        public const string Email_ContentType_MediaType_Multipart_Alternative = "multipart/alternative";

        /// <summary>
        /// ContentType media-type
        /// </summary>
        public const string Email_ContentType_MediaType_Message_Rfc822 = "message/rfc822";

        /// <summary>
        /// ContentType media-type
        /// </summary>
        public const string Email_ContentType_MediaType_TextPlain = "text/plain";

        /// <summary>
        /// Image content type
        /// </summary>
        public const string Email_ContentType_Image = "image";

        /// <summary>
        /// Audio content type
        /// </summary>
        public const string Email_ContentType_Audio = "audio";

        /// <summary>
        /// Video content type
        /// </summary>
        public const string Email_ContentType_Video = "video";

        /// <summary>
        /// Application content type
        /// </summary>
        public const string Email_ContentType_Application = "application";

        /// <summary>
        /// Message content type
        /// </summary>
        public const string Email_ContentType_Message = "message";

        /// <summary>
        /// Multipart content type
        /// </summary>
        public const string Email_ContentType_Multipart = "multipart";

        /// <summary>
        /// Email file extension
        /// </summary>
        public const string Email_EML_Name = ".eml";

        /// <summary>
        /// Content type partial id
        /// </summary>
        public const string Email_ContentType_Id = "id";

        /// <summary>
        /// Content type partial number
        /// </summary>
        public const string Email_ContentType_Number = "number";

        /// <summary>
        /// Content type partial total
        /// </summary>
        public const string Email_ContentType_Total = "total";

        /// <summary>
        /// ContentType media-type
        /// </summary>
        public const string Email_ContentType_MediaType_Message_Partial = "message/partial";

        /// <summary>
        /// Content-Type access-type
        /// </summary>
        public const string Email_ContentType_AccessType = "access-type";

        /// <summary>
        /// Content-Type expiration
        /// </summary>
        public const string Email_ContentType_Expiration = "expiration";

        /// <summary>
        /// Content-Type size
        /// </summary>
        public const string Email_ContentType_Size = "size";

        /// <summary>
        /// Content-Type permission
        /// </summary>
        public const string Email_ContentType_Permission = "permission";

        /// <summary>
        /// Content Type site
        /// </summary>
        public const string Email_ContentType_Site = "site";

        /// <summary>
        /// Content-Type directory
        /// </summary>
        public const string Email_ContentType_Directory = "directory";

        /// <summary>
        /// Content-Type mode
        /// </summary>
        public const string Email_ContentType_Mode = "mode";

        /// <summary>
        /// Content-Type server
        /// </summary>
        public const string Email_ContentType_Server = "server";

        /// <summary>
        /// Content-Type subject
        /// </summary>
        public const string Email_ContentType_Subject = "subject";

        /// <summary>
        /// Content-Type url
        /// </summary>
        public const string Email_ContentType_URL = "url";

        /// <summary>
        /// Content-Type message/external-body
        /// </summary>
        public const string Email_ContentType_Message_ExternalBody = "message/external-body";

        /// <summary>
        /// Content-Type access-type ftp
        /// </summary>
        public const string Email_ContentType_AccessType_Ftp = "ftp";

        /// <summary>
        /// Content-Type access-type tftp
        /// </summary>
        public const string Email_ContentType_AccessType_Tftp = "tftp";

        /// <summary>
        /// Content-Type access-type anon-ftp
        /// </summary>
        public const string Email_ContentType_AccessType_Anon_Ftp = "anon-ftp";

        /// <summary>
        /// Count
        /// </summary>
        public const string TokenStringCount = "Count";

        /// <summary>
        /// Date
        /// </summary>
        public const string TokenStringDate = "Date";

        /// <summary>
        /// DateTime
        /// </summary>
        public const string TokenStringDateTime = "DateTime";

        /// <summary>
        /// $$
        /// </summary>
        public const string TokenStringDollarSign = "$$";

        /// <summary>
        /// EmailBCCAddrs
        /// </summary>
        public const string TokenStringEmailBCCAddrs = "EmailBCCAddrs";

        /// <summary>
        /// EmailBCCs
        /// </summary>
        public const string TokenStringEmailBCCs = "EmailBCCs";

        /// <summary>
        /// EmailCCAddrs
        /// </summary>
        public const string TokenStringEmailCCAddrs = "EmailCCAddrs";

        /// <summary>
        /// EmailCCs
        /// </summary>
        public const string TokenStringEmailCCs = "EmailCCs";

        /// <summary>
        /// EmailConversationID
        /// </summary>
        public const string TokenStringEmailConversationID = "EmailConversationID";

        /// <summary>
        /// EmailPriority
        /// </summary>
        public const string TokenStringEmailPriority = "EmailPriority";

        /// <summary>
        /// EmailPriorityInt
        /// </summary>
        public const string TokenStringEmailPriorityInt = "EmailPriorityInt";

        /// <summary>
        /// EmailReceivedTime
        /// </summary>
        public const string TokenStringEmailReceivedTime = "EmailReceivedTime";

        /// <summary>
        /// EmailRecipientAddrs
        /// </summary>
        public const string TokenStringEmailRecipientAddrs = "EmailRecipientAddrs";

        /// <summary>
        /// EmailRecipients
        /// </summary>
        public const string TokenStringEmailRecipients = "EmailRecipients";

        /// <summary>
        /// EmailSender
        /// </summary>
        public const string TokenStringEmailSender = "EmailSender";

        /// <summary>
        /// EmailSenderAddr
        /// </summary>
        public const string TokenStringEmailSenderAddr = "EmailSenderAddr";

        /// <summary>
        /// EmailSentTime
        /// </summary>
        public const string TokenStringEmailSentTime = "EmailSentTime";

        /// <summary>
        /// EmailSubject
        /// </summary>
        public const string TokenStringEmailSubject = "EmailSubject";

        /// <summary>
        /// EmailUniqueMessageID
        /// </summary>
        public const string TokenStringEmailUniqueMessageID = "EmailUniqueMessageID";

        /// <summary>
        /// Entry ID
        /// </summary>
        public const string TokenStringEntryID = "ID";

        /// <summary>
        /// Entry Name
        /// </summary>
        public const string TokenStringEntryName = "Name";

        /// <summary>
        /// Page Count
        /// </summary>
        public const string TokenStringPageCount = "PageCount";

        /// <summary>
        /// Parent
        /// </summary>
        public const string TokenStringParentField = "Parent";

        /// <summary>
        /// ParentID
        /// </summary>
        public const string TokenStringParentID = "ParentID";

        /// <summary>
        /// ParentName
        /// </summary>
        public const string TokenStringParentName = "ParentName";

        /// <summary>
        /// %
        /// </summary>
        public const string TokenStringPercentSign = "%";

        /// <summary>
        /// ProfileCount
        /// </summary>
        public const string TokenStringProfileCount = "ProfileCount";

        /// <summary>
        /// GCount
        /// </summary>
        public const string TokenStringRepositoryCount = "GCount";

        /// <summary>
        /// Time
        /// </summary>
        public const string TokenStringTime = "Time";

        /// <summary>
        /// User Name
        /// </summary>
        public const string TokenStringUser = "UserName";

        /// <summary>
        /// EmailAttachmentName
        /// </summary>
        public const string TokenStringEmailAttachmentName = "EmailAttachmentName";

        /// <summary>
        /// LegacyWA User
        /// </summary>
        public const string TokenStringLegacyWAUser = "ImporterUser";

        /// <summary>
        /// Legacy WA Sender
        /// </summary>
        public const string TokenStringLegacyWAEmailSender = "Sender";

        /// <summary>
        /// Legacy WA Time
        /// </summary>
        public const string TokenStringLegacyWASentTime = "TimeSent";

        /// <summary>
        /// Legacy WA Time received
        /// </summary>
        public const string TokenStringLegacyWATimeReceived = "TimeReceived";

        /// <summary>
        /// Email file extention
        /// </summary>
        public const string Email_Extension = ".eml";

        /// <summary>
        /// Application temp folder
        /// </summary>
        public static string TempFolder = Path.GetTempPath() + @"Obnevio_Email_Archiving";

        /// <summary>
        /// Version
        /// </summary>
        private static string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

        /// <summary>
        /// Application Name
        /// </summary>
        public static string ApplicationName = "$_h8Lu9Fb2_NL$" + string.Format("Obnevio Email Archiving Service ({0})", version);

        /// <summary>
        /// Import Default Conversion List
        /// </summary>
        public const string ImportDefaultConversionList = "tif,tiff,bmp,pcx,jpg,jpeg,txt,gif,png";
    }
}
