/*
 * Writes the From, To, CC and BCC address lists into a new in-memory UTF-16 text stream: a label
 * line followed by one comma-separated line per list. A null list is left out entirely, while an
 * empty list still writes its label and an empty line. Example: To = {"a@x", "b@x"} gives "To:"
 * and then "a@x,b@x".
 */
using System.IO;
using System.Linq;
using System.Text;

namespace Obnevio.EmailArchive.Workers
{
    public class GenerateDistributionListWork
    {
        public Stream Generate(IDistributionListParameters parameters)
        {
            MemoryStream stream = new MemoryStream();

            // leaveOpen keeps the MemoryStream usable after the writer is disposed, which flushes
            // the writer's buffer into the stream.
            using (StreamWriter sw = new StreamWriter(stream, Encoding.Unicode, bufferSize: 16384, leaveOpen: true))
            {
                if (parameters.From != null)
                {
                    sw.WriteLine("From:");
                    sw.WriteLine(string.Join(",", parameters.From));
                }

                if (parameters.To != null)
                {
                    sw.WriteLine("To:");
                    sw.WriteLine(string.Join(",", parameters.To));
                }

                if (parameters.CC != null)
                {
                    sw.WriteLine("CC:");
                    sw.WriteLine(string.Join(",", parameters.CC));
                }

                if (parameters.Bcc != null)
                {
                    sw.WriteLine("BCC:");
                    sw.WriteLine(string.Join(",", parameters.Bcc));
                }
            }

            // The stream is rewound so the caller, which owns it, reads from the first byte.
            stream.Seek(0, SeekOrigin.Begin);

            return stream;
        }
    }
}
