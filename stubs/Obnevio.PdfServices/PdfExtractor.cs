// Stand-in for PdfExtractor of the PDF import library (Obnevio.PdfServices), over NuGet PdfPig. A PDF becomes one
// repository page per PDF page: its text (ImportText) and its largest embedded image taken out directly
// (ImportImages); the PDF itself becomes the electronic file (ImportEdoc). PdfPig does not render, so a page with
// no embedded image gets no image (GetPDFPagesImageAsTiff writes a blank page for it), annotations are neither
// burned nor kept, and the image settings (resolution, monochrome, recompression, content type) are not applied.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Obnevio.DocumentServices;
using Obnevio.Imaging;
using Obnevio.RepositoryAccess;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using UglyToad.PdfPig.Exceptions;

namespace Obnevio.PdfServices
{
    /// <summary>
    /// Imports the pages, text and file of a PDF into a document.
    /// </summary>
    public class PdfExtractor
    {
        /// <summary>
        /// What generated page images hold.
        /// </summary>
        [Flags]
        public enum PDFContentType
        {
            Optimized = 1,
            Annotations = 2,
        }

        public PdfExtractor(string licenseKey)
        {
        }

        public bool ImportPages { get; set; }
        public bool ImportImages { get; set; }
        public bool ImportText { get; set; }
        public bool ImportEdoc { get; set; }
        public bool ImportAnnotations { get; set; }
        public bool MonochromeImages { get; set; }
        public bool RecompressImages { get; set; }
        public bool UseDirectImageExtraction { get; set; } = true;
        public int JpegQualityLevel { get; set; }
        public PDFContentType PDFContent { get; set; } = PDFContentType.Optimized;
        public string OwnerPassword { get; set; }
        public string UserPassword { get; set; }

        /// <summary>
        /// Dots per inch of blank pages.
        /// </summary>
        public long ImageResolution { get; set; } = 200;

        public void ImportPDFFile(string path, DocumentInfo document)
        {
            using (FileStream content = File.OpenRead(path))
            {
                ImportPDFStream(content, document);
            }
        }

        public void ImportPDFStream(Stream content, DocumentInfo document)
        {
            MemoryStream data = new MemoryStream();
            content.CopyTo(data);
            byte[] bytes = data.ToArray();
            if (ImportPages && (ImportImages || ImportText))
            {
                using (PdfDocument pdf = Open(bytes))
                {
                    foreach (Page pdfPage in pdf.GetPages())
                    {
                        PageInfo page = document.InsertPage(document.PageCount + 1);
                        byte[] image = ImportImages ? PageImage(pdfPage) : null;
                        if (image != null)
                        {
                            File.WriteAllBytes(RepositoryStore.PageFile(document, document.PageCount, PagePart.Image), image);
                        }
                        string text = ImportText ? ContentOrderTextExtractor.GetText(pdfPage) : "";
                        if (text.Trim().Length > 0)
                        {
                            using (TextWriter writer = page.WriteTextPagePart())
                            {
                                writer.Write(text);
                            }
                        }
                    }
                }
            }
            if (ImportEdoc)
            {
                new DocumentImporter { Document = document }.ImportEdoc("application/pdf", new MemoryStream(bytes));
                document.Extension = "pdf";
            }
        }

        /// <summary>
        /// Writes a multi-page TIFF with an image for each PDF page.
        /// </summary>
        public void GetPDFPagesImageAsTiff(string pdfPath, string outputPath)
        {
            List<Bitmap> pages = new List<Bitmap>();
            try
            {
                using (PdfDocument pdf = Open(File.ReadAllBytes(pdfPath)))
                {
                    foreach (Page pdfPage in pdf.GetPages())
                    {
                        byte[] image = PageImage(pdfPage);
                        pages.Add(image != null ? LfiImage.LoadFrame(image, 0) : Blank(pdfPage));
                    }
                }
                LfiImage.Save(pages, outputPath, LfiContainerFormat.Tiff, LfiBitmapCodec.LZW, 0);
            }
            finally
            {
                pages.ForEach(p => p.Dispose());
            }
        }

        private PdfDocument Open(byte[] bytes)
        {
            string password = string.IsNullOrEmpty(UserPassword) ? OwnerPassword : UserPassword;
            try
            {
                return PdfDocument.Open(bytes, new ParsingOptions { Passwords = new[] { UserPassword, OwnerPassword }.Where(p => !string.IsNullOrEmpty(p)).ToList() });
            }
            catch (PdfDocumentEncryptedException)
            {
                throw new Exception(string.IsNullOrEmpty(password) ? "Password needed" : "Invalid password");
            }
        }

        /// <summary>
        /// The largest embedded image of a page as a PNG or JPEG file, or null.
        /// </summary>
        private static byte[] PageImage(Page page)
        {
            foreach (IPdfImage image in page.GetImages().OrderByDescending(i => i.WidthInSamples * i.HeightInSamples))
            {
                if (image.TryGetPng(out byte[] png))
                {
                    return png;
                }
                byte[] raw = image.RawBytes.ToArray();
                if (raw.Length > 2 && raw[0] == 0xFF && raw[1] == 0xD8)
                {
                    return raw;
                }
            }
            return null;
        }

        private Bitmap Blank(Page page)
        {
            Bitmap blank = new Bitmap(Math.Max(1, (int)(page.Width * ImageResolution / 72)), Math.Max(1, (int)(page.Height * ImageResolution / 72)));
            blank.SetResolution(ImageResolution, ImageResolution);
            using (Graphics g = Graphics.FromImage(blank))
            {
                g.Clear(Color.White);
            }
            return blank;
        }
    }
}
