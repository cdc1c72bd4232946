// Stand-in for DocumentImporter of the document import library (Obnevio.DocumentServices): text becomes text
// pages, images become image pages (one a frame) and any file the electronic file of a document, written into the
// repository stand-in's folders (RepositoryStore).
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Obnevio.Imaging;
using Obnevio.RepositoryAccess;

[assembly: InternalsVisibleTo("Obnevio.PdfServices")]

namespace Obnevio.DocumentServices
{
    /// <summary>
    /// Imports text, images and electronic files into a document.
    /// </summary>
    public class DocumentImporter
    {
        public DocumentInfo Document { get; set; }

        /// <summary>
        /// Longer lines are wrapped; 0 or less keeps lines whole.
        /// </summary>
        public int CharactersPerLine { get; set; }

        /// <summary>
        /// The lines of one text page; 0 or less puts all text on one page.
        /// </summary>
        public int TextLinesPerPage { get; set; }

        /// <summary>
        /// The page the import starts at (1 = first); 0 appends after the last page.
        /// </summary>
        public int PagePosition { get; set; }

        /// <summary>
        /// Whether imported pages replace the pages from PagePosition on instead of being inserted.
        /// </summary>
        public bool OverwritePages { get; set; }

        /// <summary>
        /// Recorded only: the text of an electronic file is extracted by TextExtractor.
        /// </summary>
        public bool ExtractTextFromEdoc { get; set; }

        /// <summary>
        /// Stores the content as the electronic file; the MIME type is kept when given.
        /// </summary>
        public void ImportEdoc(string mimeType, Stream content)
        {
            using (FileStream file = File.Create(RepositoryStore.ElectronicFile(Document)))
            {
                content.CopyTo(file);
            }
            if (!string.IsNullOrEmpty(mimeType))
            {
                Document.MimeType = mimeType;
            }
        }

        public void ImportEdoc(string mimeType, string path)
        {
            using (FileStream content = File.OpenRead(path))
            {
                ImportEdoc(mimeType, content);
            }
        }

        /// <summary>
        /// Imports text as text pages and returns the number of pages.
        /// </summary>
        public int ImportText(Stream content)
        {
            MemoryStream data = new MemoryStream();
            content.CopyTo(data);
            return TextPages.Write(Document, TextPages.Split(TextPages.Decode(data.ToArray()), CharactersPerLine, TextLinesPerPage), PagePosition, OverwritePages);
        }

        public int ImportText(string path)
        {
            using (FileStream content = File.OpenRead(path))
            {
                return ImportText(content);
            }
        }

        /// <summary>
        /// Imports every frame of an image as an image page; a single-frame image is stored as it is.
        /// </summary>
        public int ImportImages(Stream content)
        {
            MemoryStream data = new MemoryStream();
            content.CopyTo(data);
            byte[] bytes = data.ToArray();
            int count;
            using (Image image = LfiImage.Open(new MemoryStream(bytes)))
            {
                count = image.GetFrameCount(new FrameDimension(image.FrameDimensionsList[0]));
            }
            int position = PagePosition > 0 ? PagePosition : Document.PageCount + 1;
            for (int i = 0; i < count; i++)
            {
                Document.InsertPage(position + i);
                string path = RepositoryStore.PageFile(Document, position + i, PagePart.Image);
                if (count == 1)
                {
                    File.WriteAllBytes(path, bytes);
                    continue;
                }
                using (Bitmap page = LfiImage.LoadFrame(bytes, i))
                {
                    LfiImage.Save(new List<Bitmap> { page }, path, LfiContainerFormat.Tiff, LfiBitmapCodec.LZW, 0);
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Splits text into pages and writes them as text page parts.
    /// </summary>
    internal static class TextPages
    {
        /// <summary>
        /// Text of a file: a byte order mark decides, else UTF-8 when the bytes are valid UTF-8, else Windows-1252.
        /// </summary>
        internal static string Decode(byte[] data)
        {
            using (StreamReader reader = new StreamReader(new MemoryStream(data), new UTF8Encoding(false, true), true))
            {
                try
                {
                    return reader.ReadToEnd();
                }
                catch (DecoderFallbackException)
                {
                    return Encoding.GetEncoding(1252).GetString(data);
                }
            }
        }

        internal static List<string> Split(string text, int charactersPerLine, int linesPerPage)
        {
            List<string> lines = new List<string>();
            foreach (string line in text.Replace("\r\n", "\n").Replace('\r', '\n').TrimEnd('\n').Split('\n'))
            {
                for (int start = 0; ; start += charactersPerLine)
                {
                    if (charactersPerLine <= 0 || line.Length - start <= charactersPerLine)
                    {
                        lines.Add(line.Substring(start));
                        break;
                    }
                    lines.Add(line.Substring(start, charactersPerLine));
                }
            }
            List<string> pages = new List<string>();
            int perPage = linesPerPage > 0 ? linesPerPage : int.MaxValue;
            for (int first = 0; first < lines.Count; first += perPage)
            {
                pages.Add(string.Join("\r\n", lines.GetRange(first, System.Math.Min(perPage, lines.Count - first))));
                if (perPage == int.MaxValue)
                {
                    break;
                }
            }
            return pages;
        }

        /// <summary>
        /// Writes the pages from a position (0 = after the last page), replacing existing pages when asked.
        /// </summary>
        internal static int Write(DocumentInfo document, List<string> pages, int position, bool overwrite)
        {
            position = position > 0 ? position : document.PageCount + 1;
            for (int i = 0; i < pages.Count; i++)
            {
                PageInfo page = overwrite && position + i <= document.PageCount ? document.GetPageInfo(position + i) : document.InsertPage(position + i);
                using (TextWriter writer = page.WriteTextPagePart())
                {
                    writer.Write(pages[i]);
                }
            }
            return pages.Count;
        }
    }
}
