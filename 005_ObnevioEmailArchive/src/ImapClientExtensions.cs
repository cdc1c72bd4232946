/*
 * Adds a byte-array message fetch to the S22 ImapClient by calling its non-public GetMessageData
 * method through reflection and UTF-8 encoding the text it returns.
 */
using System.Text;
using System.Reflection;
using S22.Imap;

namespace Obnevio.EmailArchive
{
    public static class ImapClientExtensions
    {
        public static byte[] GetMailDataExt(this ImapClient client, uint uid, string mailbox)
        {
            byte[] data = null;
            try
            {
                string text = (string)typeof(ImapClient).GetMethod("GetMessageData", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(client, new object[] { uid, false, mailbox });
                data = Encoding.UTF8.GetBytes(text);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the exception raised inside GetMessageData rather than the reflection
                // wrapper around it.
                throw ex.InnerException;
            }
            return data;
        }
    }
}
