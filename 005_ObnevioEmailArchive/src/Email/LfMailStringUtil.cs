/*
 * Maps a charset name to an Encoding and falls back to the given default, or ASCII, when the name
 * is empty or cannot be resolved.
 */
using System;
using System.Text;

namespace Obnevio.EmailArchive.Email
{
	public class LfMailStringUtil
	{
		public static Encoding GetEncoding(string charset, Encoding defaultEncoding = null)
		{
			defaultEncoding = defaultEncoding ?? Encoding.ASCII;

			if (String.IsNullOrEmpty(charset))
				return defaultEncoding;

			try
			{
				// cp1252 is read as code page 1252. A non-numeric tail such as cpXYZ fails
				// int.Parse and returns the default.
				if (charset.StartsWith("cp", StringComparison.OrdinalIgnoreCase) && charset.Length > 2)
				{
					string strCPValue = charset.Substring(2);
					int id = int.Parse(strCPValue);
					return Encoding.GetEncoding(id);
				}
				else
					return Encoding.GetEncoding(charset);
			}
			catch
			{
				return defaultEncoding;
			}
		}
	}
}
