/*
 * Decodes Q-encoded text: '_' becomes a space, each =XX adds one byte and other chars are copied.
 * Escaped bytes that come in a row are buffered and decoded with the given encoding only when a
 * plain char or the end of input arrives, so a multi-byte char spread over several escapes decodes
 * as one.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Obnevio.EmailArchive.Email
{
	/// <summary>
	/// Summary description for QEncoding.
	/// </summary>
	internal class QEncoding
	{
		private QEncoding()
		{
		}

		public static string Decode(string input, Encoding encoder)
		{
			if (input == null)
				throw new ArgumentNullException();

            StringBuilder output = new StringBuilder();

            // With UTF-8, caf=C3=A9_x buffers C3 and A9 together and yields "café x".
            List<byte> decoded = new List<byte>();

			for (int cpt = 0; cpt < input.Length; cpt++)
			{
				// an undercore is a space
				if (input[cpt] == '_')
				{
					if (decoded.Count > 0)
					{
						output.Append(encoder.GetString(decoded.ToArray()));
						decoded.Clear();
					}
					output.Append(" ");
				}
				else if (input[cpt] == '=')
				{
					if (input.Length < cpt + 3 &&
						!IsValidHex(input[cpt + 1]) && !IsValidHex(input[cpt + 2]))
					{
						throw new ArgumentException("Invalid hex following by = in Q encoded text", "textDecoder");
					}

					// The two chars after '=' are read as one hex byte, and cpt += 2 skips them.
					int charIntValue = Convert.ToInt32(new string(new char[] { input[cpt + 1], input[cpt + 2] }), 16);
					decoded.Add((byte)charIntValue);
					cpt += 2;
				}
				else
				{
					if (decoded.Count > 0)
					{
						output.Append(encoder.GetString(decoded.ToArray()));
						decoded.Clear();
					}
					output.Append(input[cpt]);
				}
			}

			if (decoded.Count > 0)
			{
				output.Append(encoder.GetString(decoded.ToArray()));
				decoded.Clear();
			}

			return output.ToString();

		}

		private static bool IsValidHex(char ch)
		{
			if ((ch >= '0' && ch <= '9') ||
				(ch >= 'A' && ch <= 'F'))
			{
				return true;
			}
			return false;
		}
	}
}
