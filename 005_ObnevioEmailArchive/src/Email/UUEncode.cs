using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Obnevio.EmailArchive.Email
{
    /// <summary>
    /// Decodes uuencoded text: the first and last lines are dropped as the begin and end lines.
    /// </summary>
    class UUEncode
    {
        /// <summary>
        /// This method decodes a uuencoded file, given as a string holding the lines in the file, back to binary form.
        /// </summary>
        /// <param name="input">String holding the lines of the encoded file.</param>
        /// <returns>Decoded file, in binary form</returns>
        public static byte[] Decode(string input)
        {
            // Split string input up by newlines
            List<string> strArr = new List<string>();
            using (StringReader reader = new StringReader(input))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    strArr.Add(line);
                }
            }

            // remove header and footer
            strArr.RemoveAt(0);
            // Input with fewer than two lines throws here.
            strArr.RemoveAt(strArr.Count - 1);

            using (MemoryStream ms = new MemoryStream())
            {
                foreach (string uuLine in strArr)
                {
                    byte[] buf = Encoding.ASCII.GetBytes(uuLine);
                    // A line starting with a backtick or a space is the zero-length line that ends the data.
                    if (buf[0] == 0x60 || buf[0] == 0x20) break;

                    // The first character holds the byte count plus 32; for example 'M' gives 45
                    // bytes.
                    int bufLen = buf[0] - 32;
                    byte[] data = new byte[bufLen];

                    var i = 1;
                    var j = 0;
                    while (true)
                    {
                        // Each group of 4 characters carries 6 bits apiece and becomes 3 bytes;
                        // the loop stops once the declared count is reached.
                        byte[] decoded = buf.Skip(i).Take(4).Select(b => (byte)((b - 32) & 0x3f)).Concat(Enumerable.Repeat((byte)0, 4)).Take(4).ToArray();
                        data[j++] = (byte)((decoded[0] << 2 | (decoded[1] >> 4)));
                        if (j == bufLen) break;

                        data[j++] = (byte)((decoded[1] << 4 | (decoded[2] >> 2)));
                        if (j == bufLen) break;

                        data[j++] = (byte)((decoded[2] << 6 | decoded[3]));
                        if (j == bufLen) break;
                        i += 4;
                    }

                    ms.Write(data, 0, bufLen);
                }
                return ms.ToArray();
            }
        }
    }
}
