/*
 * Holds an attachment's bytes and content type, plus a file name, its encoding and a disposition
 * the constructor creates empty.
 */
using System.Text;

namespace Obnevio.EmailArchive.Email
{
	public class LfAttachment : LfAttachmentBase
	{
		public LfAttachment(byte[] content, LfContentType type)
			: base(content, type)
		{
			ContentDisposition = new LfContentDisposition();
		}

		public LfContentDisposition ContentDisposition { get; }

		public string Name { get; set; }

		public Encoding NameEncoding { get; set; }
	}
}
