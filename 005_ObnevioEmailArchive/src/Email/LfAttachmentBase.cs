/*
 * Shared base for attachments and alternate views. Content is fixed at construction, the
 * one-argument constructor leaves ContentType null, and the other fields may be set later.
 */
namespace Obnevio.EmailArchive.Email
{
	public abstract class LfAttachmentBase
	{
		protected LfAttachmentBase(byte[] content)
		{
			Content = content;
		}

		protected LfAttachmentBase(byte[] content, LfContentType contentType)
		{
			Content = content;
			ContentType = contentType;
		}

		public string ContentId { get; set; }

		public byte[] Content { get; }

		public LfContentType ContentType { get; set; }

		public LfTransferEncoding TransferEncoding
		{
			get;
			set;
		}
	}
}
