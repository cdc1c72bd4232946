// Stand-in for TextExtractor of the document import library (Obnevio.DocumentServices): the text of a document's
// electronic file becomes text pages. Text-like files are read as they are; PDF text is read with NuGet PdfPig (a
// page for each PDF page). Other formats are not supported.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obnevio.RepositoryAccess;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace Obnevio.DocumentServices
{
    /// <summary>
    /// Extracts the text of electronic files into text pages.
    /// </summary>
    public class TextExtractor : IDisposable
    {
        private static readonly string[] TextExtensions = { "txt", "text", "csv", "tsv", "log", "xml", "json", "md", "ini" };

        public static bool IsExtractorAvailable()
        {
            return true;
        }

        public static TextExtractor LoadExtractor()
        {
            return new TextExtractor();
        }

        public int CharactersPerLine { get; set; }

        public int TextLinesPerPage { get; set; }

        /// <summary>
        /// Whether the document's pages are deleted first; otherwise the text pages are appended.
        /// </summary>
        public bool OverwriteText { get; set; }

        public bool IsExtensionSupported(string extension)
        {
            extension = (extension ?? "").TrimStart('.').ToLowerInvariant();
            return extension == "pdf" || TextExtensions.Contains(extension);
        }

        /// <summary>
        /// Returns whether text was found.
        /// </summary>
        public bool ExtractFrom(DocumentInfo document)
        {
            string file = RepositoryStore.ElectronicFile(document);
            if (!File.Exists(file) || !IsExtensionSupported(document.Extension))
            {
                return false;
            }
            List<string> pages;
            if (document.Extension.TrimStart('.').Equals("pdf", StringComparison.OrdinalIgnoreCase))
            {
                using (PdfDocument pdf = PdfDocument.Open(file))
                {
                    pages = pdf.GetPages().Select(p => ContentOrderTextExtractor.GetText(p)).ToList();
                }
            }
            else
            {
                pages = TextPages.Split(TextPages.Decode(File.ReadAllBytes(file)), CharactersPerLine, TextLinesPerPage);
            }
            if (pages.All(string.IsNullOrWhiteSpace))
            {
                return false;
            }
            if (OverwriteText && document.PageCount > 0)
            {
                document.DeletePages(document.AllPages);
            }
            TextPages.Write(document, pages, 0, false);
            return true;
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }
}
