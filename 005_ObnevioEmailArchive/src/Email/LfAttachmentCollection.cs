using System.Collections.ObjectModel;

namespace Obnevio.EmailArchive.Email
{
	/// <summary>
	/// Summary description for LfAttachmentCollection.
	/// </summary>
	public class LfAttachmentCollection : Collection<LfAttachment>
	{
		/// <summary>
		/// Collection that attachments of nested parts are merged into.
		/// </summary>
		public LfAttachmentCollection()
		{
		}
	}
}
