/*
 * Decrypts legacy Base64 text with DES in CBC mode, using a fixed IV and a key taken from a
 * string. DecryptText is the public entry and turns any failure into an empty string, while
 * Decrypt does the work with one provider instance kept in a static field.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Obnevio.ImportAgent.Migration
{
    static class LegacyDecryptor
    {
        private static DESCryptoServiceProvider des;

        /// <summary>
        /// Any exception, such as malformed Base64, bad padding or a key-length problem, is
        /// swallowed and returns an empty string, so callers cannot tell a failure from an empty
        /// plaintext.
        /// </summary>
        public static string DecryptText(string strText)
        {
            try
            {
                return Decrypt(strText, "");
            }
            catch
            {
                return "";
            }
        }

        private static string Decrypt(string strText, string strDecrKey)
        {
            if (des == null)
            {
                des = new DESCryptoServiceProvider();
            }

            byte[] IV = { 0x18, 0x42, 0xCA, 0xE8, 0x0B, 0x75, 0x92, 0xEB };
            // DES takes a 64-bit key, so only the first eight characters are encoded; Substring
            // throws when the string is shorter than eight characters.
            byte[] key = Encoding.UTF8.GetBytes(strDecrKey.Substring(0, 8));

            byte[] encryptedText = Convert.FromBase64String(strText);

            MemoryStream ms = new MemoryStream();

            ICryptoTransform decryptor = des.CreateDecryptor(key, IV);
            CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write);

            cs.Write(encryptedText, 0, encryptedText.Length);
            // FlushFinalBlock decrypts the last block and strips its padding; without it, the tail
            // of the plaintext would never reach ms.
            cs.FlushFinalBlock();

            var encoding = Encoding.UTF8;
            cs.Clear();
            decryptor.Dispose();
            // cs.Clear also closes ms, but MemoryStream.ToArray still returns the buffered bytes
            // after the stream is closed.
            return encoding.GetString(ms.ToArray());
        }
    }
}
