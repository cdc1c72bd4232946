/*
 * Defines the values a parsed mail message reports: its priority and its content transfer
 * encoding. It also defines a long bit mask that marks which header or body parts hit errors.
 */
using Obnevio.RepositoryAccess;
using Obnevio.ImportAgent.Library;

namespace Obnevio.EmailArchive.Email
{
	public enum LfMailPriority
	{
		Normal = 0,
		NonUrgent = 1,
		Urgent = 2
	}

	public enum LfTransferEncoding
	{
		/// <summary>
		/// Unknown uses -1, which keeps it outside the zero-based range 0 to 4 of the named
		/// encodings.
		/// </summary>
		Unknown = -1,
		QuotedPrintable = 0,
		Base64 = 1,
		SevenBit = 2,
		EightBit = 3,
		UUEncode = 4,
	}

	/// <summary>
	/// Each member is a distinct single bit, so several can be OR-ed into one long mask; None is
	/// zero.
	/// </summary>
	public enum LfMailParserErrorObjs : long
	{
		None = 0,
		BCC = 0x00000001,
		CC = 0x00000002,
		ContentDescription = 0x00000004,
		ContentDisposition = 0x00000008,
		ContentId = 0x00000010,
		ContentTransferEncoding = 0x00000020,
		ContentType = 0x00000040,
		DeliveryDate = 0x00000080,
		DeliveredTo = 0x00000100,
		From = 0x00000200,
		MessageId = 0x00000400,
		MimeVersion = 0x00000800,
		Sender = 0x00001000,
		Subject = 0x00002000,
		ReplyTo = 0x00004000,
		To = 0x00008000,
		InReplyTo = 0x00010000,
		References = 0x00020000,
		Comments = 0x00040000,
		Keywords = 0x00080000,
		Importance = 0x00100000,
		OtherHeaders = 0x00200000,
		Body = 0x00400000,
		CriticalError = 0x00800000
	}
}
