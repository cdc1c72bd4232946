/*
 * Holds an alternative body part's bytes and optional content type, with ContentId and
 * TransferEncoding inherited from the base.
 */
namespace Obnevio.EmailArchive.Email
{
	/// <summary>
	/// Summary description for LfAlternateView.
	/// </summary>
	public class LfAlternateView : LfAttachmentBase
	{
		public LfAlternateView(byte[] content)
			: base(content)
		{
		}

		public LfAlternateView(byte[] content, LfContentType contentType)
			: base(content, contentType)
		{
		}
	}
}
