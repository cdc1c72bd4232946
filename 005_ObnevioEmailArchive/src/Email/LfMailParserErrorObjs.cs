/*
 * Besides None, each value in LfMailParserErrorObjs is a distinct power of two in a long, so
 * results for several header fields, the body and a critical error can be OR'ed together. The file
 * also defines mail priority levels and importance levels.
 */
using Obnevio.EmailArchive.Email.Model;
using Obnevio.EmailArchive.Utils;

namespace Obnevio.EmailArchive.Email
{
    public enum LfMailParserErrorObjs: long
    {
        None = 0, 
        BCC = 1,
        CC = 2, 
        ContentDescription = 4, 
        ContentDisposition = 8, 
        ContentId = 16, 
        ContentTransferEncoding = 32, 
        ContentType = 64, 
        DeliveryDate = 128, 
        DeliveredTo = 256, 
        From = 512, 
        MessageId = 1024, 
        MimeVersion = 2048, 
        Sender = 4096, 
        Subject = 8192, 
        ReplyTo = 16384, 
        To = 32768, 
        InReplyTo = 65536, 
        References = 131072, 
        Comments = 262144, 
        Keywords = 524288, 
        Importance = 1048576, 
        OtherHeaders = 2097152, 
        Body = 4194304, 
        CriticalError = 8388608
    }

    public enum LfMailPriority
    {
        Normal,
        NonUrgent,
        Urgent
    }

    public enum LfMailImportance
    {
        /// <summary>
        /// Importance uses the odd values 1, 3 and 5 rather than a sequence starting at zero.
        /// </summary>
        Low = 1,
        Normal = 3,
        High = 5
    }
}
