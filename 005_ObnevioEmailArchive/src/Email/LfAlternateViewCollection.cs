using System.Collections.ObjectModel;

namespace Obnevio.EmailArchive.Email
{
	/// <summary>
	/// A collection of alternate views.
	/// </summary>
	public class LfAlternateViewCollection : Collection<LfAlternateView>
	{
		/// <summary>
		/// Collection of alternate views taken from multipart parts.
		/// </summary>
		public LfAlternateViewCollection()
		{
		}
	}
}
