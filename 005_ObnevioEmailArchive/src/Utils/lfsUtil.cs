/*
 * Builds a document name at most 255 characters long from a name and an extension. It can keep or
 * drop the extension, maps backslashes to slashes, and turns whitespace characters into spaces.
 */
using System.Text.RegularExpressions;

namespace Obnevio.EmailArchive.Utils
{

    internal class LFSUtil
    {
        public static string NormalizeDocumentName(string name, string extension, bool retainExtension)
        {
            string normalized_extension;
            if (string.IsNullOrEmpty(extension))
            {
                normalized_extension = "";
            }
            else
            {
                normalized_extension = extension[0] == '.' ? extension : "." + extension;
            }

            string estimatedName;
            if (string.IsNullOrEmpty(normalized_extension))
            {
                estimatedName = name;
            }
            else
            {
                // Case-sensitive suffix check: "report.pdf" with "pdf" gives "report", but
                // "report.PDF" is left whole.
                estimatedName = name.EndsWith(normalized_extension) ? name.Substring(0, name.Length - normalized_extension.Length) : name;
            }

            string documentName;
            if (retainExtension)
            {
                // The base name is trimmed so that the base plus the extension is at most 255
                // characters.
                if (estimatedName.Length + normalized_extension.Length > 255)
                {
                    estimatedName = estimatedName.Substring(0, 255 - normalized_extension.Length);
                }
                documentName = estimatedName + normalized_extension;
            }
            else
            {
                documentName = estimatedName.Length > 255 ? estimatedName.Substring(0, 255) : estimatedName;
                if (string.IsNullOrEmpty(documentName))
                {
                    // The default name is used only when the extension is dropped and nothing is
                    // left.
                    documentName = "Untitled attachment";
                }
            }

            return Regex.Replace(documentName.Replace('\\', '/'), @"\s", " ");
        }
    }
}
