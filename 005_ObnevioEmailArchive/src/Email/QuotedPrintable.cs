/*
 * Decodes quoted-printable text to raw bytes: =XX becomes one byte, '=' followed by a line break
 * is a soft break and is dropped, and other chars are copied. Input is first converted with ASCII,
 * so chars above 0x7F become '?'.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace Obnevio.EmailArchive.Email
{
	/// <summary>
	/// Summary description for QuotedPrintable.
	/// </summary>
	internal class QuotedPrintable
	{
		private QuotedPrintable()
		{
		}

		private static byte CR = (byte)'\n';

		private static byte LF = (byte)'\r';

		public static byte[] Decode(string input)
		{
			if (input == null)
				throw new ArgumentNullException();

			byte[] inputBytes = Encoding.ASCII.GetBytes(input);

			List<byte> output = new List<byte>(inputBytes.Length);

			byte qpCode = Convert.ToByte('=');

			for (int cpt = 0; cpt < inputBytes.Length; cpt++)
			{
				if (inputBytes[cpt] == qpCode)
				{
					// An '=' with fewer than two chars after it is dropped along with the next
					// char, so a trailing =\r leaves nothing.
					if (cpt + 2 >= inputBytes.Length)
					{
						cpt++;
					}
					else
					{
						byte next = inputBytes[cpt + 1];
						byte next2 = inputBytes[cpt + 2];

						// =\r\n is removed entirely, which joins the two lines.
						if (next == CR || next == LF)
						{
							// a soft line return, eat it and thats all
							cpt++;

							if (next2 == CR || next2 == LF)
							{
								cpt++;
							}
						}
						else
						{
							byte decodedByte;
							// Either hex case works, so =3D and =3d both give 0x3D. With bad hex
							// such as =ZZ the '=' is kept, and ZZ is copied on the next
							// iterations.
							if (byte.TryParse(input.Substring(cpt + 1, 2), NumberStyles.HexNumber, null, out decodedByte))
							{
								output.Add(decodedByte);
								cpt += 2;
							}
							else
							{
								// Not a valid hex sequence, keep the = as it is
								output.Add(qpCode);
							}
						}
					}
				}
				else
				{
					output.Add(inputBytes[cpt]);
				}
			}

			return output.ToArray();

		}
	}
}
