/*
 * Holds the string constants shared by the email archiving code: lowercase MIME header and
 * parameter names, transfer-encoding and media-type tokens, the names of substitution tokens, and
 * a few values computed when the class is first used. Every string member is a compile-time const
 * except three static fields, version, ApplicationName and TempFolder, which static initializers
 * fill the first time the type is touched. The encoded-word parser reads its Q and B letters from
 * here and compares them without regard to case.
 */
using System;
using System.Linq;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// Because these members are const, their values are copied into the compiled code of each
    /// caller. A changed value takes effect in other assemblies only after those assemblies are
    /// rebuilt.
    /// </summary>
    public class BuiltinConstant
    {
        /// <summary>
        /// Parameter names found inside Content-Disposition and Content-Type values, kept
        /// lowercase. The dictionaries returned by EncodedWordExtensions.Parse compare keys
        /// ignoring case, so looking up "filename" there also finds a parameter written as
        /// "FileName".
        /// </summary>
        public const string Email_FileName = "filename";
        public const string Email_CreationDate = "creation-date";
        public const string Email_ModificationDate = "modification-date";
        public const string Email_ReadDate = "read-date";
        public const string Email_Size = "size";
        public const string Email_Boundary = "boundary";
        public const string Email_Charset = "charset";
        public const string Email_Name = "name";
        /// <summary>
        /// The disposition type token, which is separate from the parameter names above.
        /// </summary>
        public const string Email_ContentDispositionType_Inline = "inline";
        public const string Email_FileName_Abbr = "~";
        /// <summary>
        /// EncodedWord.GetEncoding matches the letter between the second and third '?' of an
        /// encoded word against these two values with OrdinalIgnoreCase. "Q", "q", "B" and "b" all
        /// pass, and any other letter makes that word fail to decode.
        /// </summary>
        public const string Email_EncodedWord_Encoding_Q = "q";
        public const string Email_EncodedWord_Encoding_B = "b";
        /// <summary>
        /// Header field names, all lowercase and without the trailing colon. Email_DeliveryDate
        /// holds the plain "date" header name.
        /// </summary>
        public const string Email_BCC = "bcc";
        public const string Email_CC = "cc";
        public const string Email_ContentDescrpiton = "content-description";
        public const string Email_ContentDisposition = "content-disposition";
        public const string Email_ContentId = "content-id";
        public const string Email_ContentTransferEncoding = "content-transfer-encoding";
        public const string Email_ContentType = "content-type"; //e.g. text/html; charset="utf-8"
        public const string Email_DeliveryDate = "date";
        public const string Email_DeliveredTo = "delivered-to";
        public const string Email_From = "from";
        public const string Email_MessageId = "message-id";
        public const string Email_MimeVersion = "mime-version";
        public const string Email_Sender = "sender";
        public const string Email_Subject = "subject";
        public const string Email_Received = "received";
        public const string Email_ReplyTo = "reply-to";
        public const string Email_ReturnPath = "return-path";
        public const string Email_To = "to";
        public const string Email_InReplyTo = "in-reply-to";
        public const string Email_References = "references";
        public const string Email_Comments = "comments";
        public const string Email_Keywords = "keywords";
        /// <summary>
        /// Each resent-* name matches an ordinary header above (date, from, sender, to, cc, bcc,
        /// message-id) with the "resent-" prefix added.
        /// </summary>
        public const string Email_ResentDate = "resent-date";
        public const string Email_ResentFrom = "resent-from";
        public const string Email_ResentSender = "resent-sender";
        public const string Email_ResentTo = "resent-to";
        public const string Email_ResentCC = "resent-cc";
        public const string Email_ResentBcc = "resent-bcc";
        public const string Email_ResentMsgId = "resent-message-id";
        public const string Email_Importance = "importance";
        public const string Email_Priority = "priority";
        /// <summary>
        /// Content-Transfer-Encoding tokens, lowercase.
        /// </summary>
        public const string Email_TransferEncoding_7bit = "7bit";
        public const string Email_TransferEncoding_8bit = "8bit";
        public const string Email_TransferEncoding_QP = "quoted-printable";
        public const string Email_TransferEncoding_Base64 = "base64";
        public const string Email_TransferEncoding_UUEncode = "uuencode"; //x-uue
        /// <summary>
        /// Media types appear both split into type and subtype (type "text", subtype "plain" or
        /// "html") and joined ("text/plain", "multipart/alternative"). A caller must use the form
        /// that matches how it has split the Content-Type value.
        /// </summary>
        public const string Email_ContentType_Text = "text";
        public const string Email_ContentType_Text_Plain = "plain";
        public const string Email_ContentType_Charset_Ascii = "us-ascii";
        public const string Email_ContentType_Charset_UTF8 = "utf-8";
        public const string Email_ContentType_MediaType_SubType_Html = "html";
        public const string Email_ContentType_Charset_Prefix_CP = "cp";
        public const string Email_ContentType_MediaType_Multipart_Digest = "multipart/digest";
        public const string Email_ContentType_MediaType_Multipart_Alternative = "multipart/alternative";
        public const string Email_ContentType_MediaType_Message_Rfc822 = "message/rfc822";
        public const string Email_ContentType_MediaType_TextPlain = "text/plain";
        public const string Email_ContentType_Image = "image";
        public const string Email_ContentType_Audio = "audio";
        public const string Email_ContentType_Video = "video";
        public const string Email_ContentType_Application = "application";
        public const string Email_ContentType_Message = "message";
        public const string Email_ContentType_Multipart = "multipart";
        /// <summary>
        /// Email_EML_Name and Email_Extension below hold the same ".eml" value, including the
        /// leading dot.
        /// </summary>
        public const string Email_EML_Name = ".eml";
        /// <summary>
        /// Parameter names for message/partial (id, number, total) and message/external-body
        /// (access-type through url). Email_ContentType_Size and Email_ContentType_Subject repeat
        /// the values of Email_Size and Email_Subject.
        /// </summary>
        public const string Email_ContentType_Id = "id";
        public const string Email_ContentType_Number = "number";
        public const string Email_ContentType_Total = "total";
        public const string Email_ContentType_MediaType_Message_Partial = "message/partial";
        public const string Email_ContentType_AccessType = "access-type";
        public const string Email_ContentType_Expiration = "expiration";
        public const string Email_ContentType_Size = "size";
        public const string Email_ContentType_Permission = "permission";
        public const string Email_ContentType_Site = "site";
        public const string Email_ContentType_Directory = "directory";
        public const string Email_ContentType_Mode = "mode";
        public const string Email_ContentType_Server = "server";
        public const string Email_ContentType_Subject = "subject";
        public const string Email_ContentType_URL = "url";
        public const string Email_ContentType_Message_ExternalBody = "message/external-body";
        /// <summary>
        /// These three are values of the access-type parameter, not parameter names.
        /// </summary>
        public const string Email_ContentType_AccessType_Ftp = "ftp";
        public const string Email_ContentType_AccessType_Tftp = "tftp";
        public const string Email_ContentType_AccessType_Anon_Ftp = "anon-ftp";

        //WA Configuration
        public const string TokenStringCount = "Count";
        /// <summary>
        /// Names of substitution tokens, mostly in mixed case. "$$" and "%" are literal sign tokens
        /// rather than field names.
        /// </summary>
        public const string TokenStringDate = "Date";
        public const string TokenStringDateTime = "DateTime";
        public const string TokenStringDollarSign = "$$";
        public const string TokenStringEmailBCCAddrs = "EmailBCCAddrs";
        public const string TokenStringEmailBCCs = "EmailBCCs";
        public const string TokenStringEmailCCAddrs = "EmailCCAddrs";
        public const string TokenStringEmailCCs = "EmailCCs";
        public const string TokenStringEmailConversationID = "EmailConversationID";
        public const string TokenStringEmailPriority = "EmailPriority";
        public const string TokenStringEmailPriorityInt = "EmailPriorityInt";
        public const string TokenStringEmailReceivedTime = "EmailReceivedTime";
        public const string TokenStringEmailRecipientAddrs = "EmailRecipientAddrs";
        public const string TokenStringEmailRecipients = "EmailRecipients";
        public const string TokenStringEmailSender = "EmailSender";
        public const string TokenStringEmailSenderAddr = "EmailSenderAddr";
        public const string TokenStringEmailSentTime = "EmailSentTime";
        public const string TokenStringEmailSubject = "EmailSubject";
        public const string TokenStringEmailUniqueMessageID = "EmailUniqueMessageID";
        public const string TokenStringEntryID = "ID";
        public const string TokenStringEntryName = "Name";
        public const string TokenStringPageCount = "PageCount";
        public const string TokenStringParentField = "Parent";
        public const string TokenStringParentID = "ParentID";
        public const string TokenStringParentName = "ParentName";
        public const string TokenStringPercentSign = "%";
        public const string TokenStringProfileCount = "ProfileCount";
        /// <summary>
        /// The constant's name and its value differ here; the token text is "GCount".
        /// </summary>
        public const string TokenStringRepositoryCount = "GCount";
        public const string TokenStringTime = "Time";
        public const string TokenStringUser = "UserName";
        public const string TokenStringEmailAttachmentName = "EmailAttachmentName";
        public const string TokenStringLegacyWAUser = "ImporterUser";//for legacy WebAccess token
        /// <summary>
        /// The legacy token names sit beside the newer Email-prefixed ones, such as "Sender" next
        /// to "EmailSender" and "TimeSent" next to "EmailSentTime".
        /// </summary>
        public const string TokenStringLegacyWAEmailSender = "Sender";
        public const string TokenStringLegacyWASentTime = "TimeSent";
        public const string TokenStringLegacyWATimeReceived = "TimeReceived";

        public const string Email_Extension = ".eml";

        /// <summary>
        /// A single comma-separated string of lowercase extensions without dots; callers have to
        /// split it on ',' themselves.
        /// </summary>
        public const string ImportDefaultConversionList = "tif,tiff,bmp,pcx,jpg,jpeg,txt,gif,png";

        /// <summary>
        /// Read once during type initialization from the file version resource of the assembly that
        /// contains this class. It must stay above ApplicationName because static initializers run
        /// in textual order. Declared later, it would still be null when ApplicationName is built,
        /// giving "Obnevio Email Archiving Service ()".
        /// </summary>
        private static string version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
        public static string ApplicationName ="$_h8Lu9Fb2_NL$" + string.Format("Obnevio Email Archiving Service ({0})", version);

        /// <summary>
        /// GetTempPath returns a path ending in a directory separator, so plain concatenation
        /// yields a subfolder: "/tmp/" becomes "/tmp/Obnevio_Email_Archiving". Nothing here creates
        /// the folder.
        /// </summary>
        public static string TempFolder = System.IO.Path.GetTempPath() + "Obnevio_Email_Archiving";
    }
}
