/*
 * Imports one content source into a repository document as image pages, as text pages, as
 * PDF-derived pages plus the PDF file, or as a stored electronic file. ImportDoc takes the
 * declared type or, when that is Auto, detects one from the extension and the content, then hands
 * off to one import routine. The image, text and electronic routines go through DocumentImporter,
 * and the PDF routine builds a PdfExtractor from the settings. source.Content is read more than
 * once and each stream taken from it is disposed after use, so every read must yield a fresh
 * stream positioned at the start.
 */
using System;
using System.IO;
using System.Linq;

namespace Obnevio.EmailArchive.Workers
{
    using Obnevio.DocumentServices;
    using Obnevio.Imaging;
    using Obnevio.EmailArchive.Utils;
    using Obnevio.PdfServices;
    using Obnevio.RepositoryAccess;

    using Microsoft.Win32;

    public class ImportDocumentWork
    {
        public ImportDocumentWork()
        {
        }

        /// <summary>
        /// Import content into a repository document. The content can be an image (output is image pages),
        /// text (output is text pages), pdf (output 0 ~ n image (or text) pages + a pdf electronic document),
        /// or otherwise an electronic document.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="settings"></param>
        /// <param name="source"></param>
        public void ImportDoc(DocumentInfo doc, IImportDocumentWorkSettings settings, IImportDocumentSource source)
        {
            // Detection consumes and disposes its own stream, and the chosen importer then reads
            // the content again.
            DocumentType type = source.Type;
            if (type == DocumentType.Auto)
            {
                using (Stream stream = source.Content)
                {
                    type = GetDocumentType(source.Extension, stream, settings);
                }
            }

            switch (type)
            {
                case DocumentType.Image:
                    this.ImportImages(doc, settings, source);
                    break;
                case DocumentType.Text:
                    this.ImportText(doc, settings, source);
                    break;
                case DocumentType.Pdf:
                    this.ImportPdf(doc, settings, source);
                    break;
                // native or briefcase
                case DocumentType.Electronic:
                case DocumentType.Briefcase:
                    this.ImportEdoc(doc, settings, source);
                    break;
                // DocumentType values not handled above import nothing and raise no error.
                default:
                    // Not supported
                    break;
            }
        }

        /// <summary>
        /// Decides the type in this order: an empty extension is Electronic and ".lfb" is
        /// Briefcase. An extension in the comma-separated ImportConversionList is Image if the
        /// content decodes as a bitmap and Text otherwise. ".pdf" is Pdf, and anything else is
        /// Electronic. Example: with the list "tif,txt", the extension ".TXT" matches ".txt"
        /// ignoring case, and the bitmap constructor throwing on text content gives Text.
        /// </summary>
        private static DocumentType GetDocumentType(string extension, Stream stream, IImportDocumentWorkSettings settings)
        {
            if (String.IsNullOrEmpty(extension))
            {
                return DocumentType.Electronic;
            }

            string exts = settings.ImportConversionList;
            if (exts == null)
            {
                exts = string.Empty;
            }

            if (extension.Equals(".lfb", StringComparison.InvariantCultureIgnoreCase))
            {
                return DocumentType.Briefcase;
            }
            // Check image
            string[] e = exts.Split(',');
            // List entries are used as written, with a dot prepended and no trimming, so "tif,
            // txt" yields ". txt", which matches no real extension. A null list becomes empty and
            // yields the single entry ".".
            foreach (string ex in e)
            {
                string checkEx = "." + ex;
                if (extension.Equals(checkEx, StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        // Any exception from decoding, not only a format error, classifies the
                        // content as Text.
                        using (LfiWriteableBitmap image = new LfiWriteableBitmap(stream))
                        {
                            return DocumentType.Image;
                        }
                    }
                    catch (Exception)
                    {
                        return DocumentType.Text;
                    }
                }
            }

            // This check runs after the list, so listing "pdf" in ImportConversionList sends PDFs
            // through image-or-text detection instead.
            if (extension.Equals(".pdf", StringComparison.InvariantCultureIgnoreCase))
            {
                return DocumentType.Pdf;
            }

            // The default to native
            return DocumentType.Electronic;
        }

        private void ImportImages(DocumentInfo doc, IImportDocumentWorkSettings settings, IImportDocumentSource source)
        {
            DocumentImporter imp = new DocumentImporter();
            imp.Document = doc;
            using (Stream content = source.Content)
            {
                imp.ImportImages(content);
            }
        }

        private void ImportText(DocumentInfo doc, IImportDocumentWorkSettings settings, IImportDocumentSource source)
        {
            DocumentImporter imp = new DocumentImporter();
            imp.Document = doc;
            // TextLinesPerPage from the settings controls how the imported text is split into
            // pages.
            imp.TextLinesPerPage = settings.TextLinesPerPage;

            using (Stream content = source.Content)
            {
                imp.ImportText(content);
            }
        }

        /// <summary>
        /// Stores the extension, without leading dots, and a MIME type on the document and saves it
        /// before importing the bytes, so DocumentImporter and the later text extraction see them.
        /// A declared ContentType wins; otherwise the registry lookup fills it in. With no
        /// extension and no declared type, MimeType is set to that empty or null value.
        /// </summary>
        private void ImportEdoc(DocumentInfo doc, IImportDocumentWorkSettings settings, IImportDocumentSource source)
        {
            string extension = source.Extension;
            string contentType = source.ContentType;
            if (!String.IsNullOrEmpty(source.Extension))
            {
                // Save extension.
                extension = source.Extension.TrimStart('.');
                if (string.IsNullOrEmpty(contentType))
                {
                    // Try to get the MIME Type if unspecified
                    contentType = GetMimeType("." + extension);
                }
            }

            if (!String.IsNullOrEmpty(extension))
            {
                doc.Extension = extension;
            }
            doc.MimeType = contentType;
            doc.Save();

            DocumentImporter imp = new DocumentImporter();
            imp.Document = doc;
            imp.TextLinesPerPage = settings.TextLinesPerPage;

            // import preparation
            using (Stream content = source.Content)
            {
                imp.ImportEdoc(contentType, content);
            }

            // Do text extraction
            if (settings.ExtractEdocText)
            {
                // When extraction is requested but no extractor is available, the wrapper's check
                // throws, so the import fails after the file has already been stored.
                using (var lr = new LfTextExtractionWrapper())
                {
                    // The check uses the extension saved on the document above, which has no
                    // leading dot.
                    if (lr.IsExtensionSupported(imp.Document.Extension))
                    {
                        lr.Extract(imp.Document, false, settings.TextLinesPerPage);
                    }
                }
            }
        }

        private void ImportPdf(DocumentInfo doc, IImportDocumentWorkSettings settings, IImportDocumentSource source)
        {
            // Call our own logic
            this.GeneratePdfPages(doc, settings, source);
        }

        #region Generate page from PDF File

        /// <summary>
        /// Replaces the document's pages with ones generated from the PDF. Existing pages
        /// 1..PageCount are deleted and saved first, so a repeat import does not add to old pages.
        /// If the extractor fails with one of three password messages, it is switched to storing
        /// the PDF file alone and run once more on a fresh stream. A second failure, or any other
        /// exception, propagates.
        /// </summary>
        private void GeneratePdfPages(DocumentInfo doc, IImportDocumentWorkSettings settings, IImportDocumentSource source)
        {
            UserAttributeSettings attributeSettings = new UserAttributeSettings(doc.Session);

            PdfExtractor extractor = this.CreatePdfExtractor(settings, attributeSettings);

            // Our pdf generation allows both pdf-edoc and pdf-pages. If there are pages already,
            // we need to clear them first.
            if (doc.PageCount > 0)
            {
                doc.DeletePages(new PageRange(1, doc.PageCount));
                doc.Save();
            }

            using (Stream content = source.Content)
            {
                try
                {
                    extractor.ImportPDFStream(content, doc);
                }
                catch (Exception e)
                {
                    // Matching is on the exact exception message text, so any other wording is
                    // rethrown.
                    if (string.Equals(e.Message, "Password needed") ||
                        string.Equals(e.Message, "Invalid password") ||
                        string.Equals(e.Message, "Bad user password"))
                    {
                        UpdateNotGeneratePage(extractor);
                        // The retry reads a new stream from source.Content, starting at its
                        // beginning.
                        using (Stream retryContent = source.Content)
                        {
                            extractor.ImportPDFStream(retryContent, doc);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // The final save commits what the extractor wrote, on both the first path and the
            // retry path.
            doc.Save();
        }

        /// <summary>
        /// Leaves only the file import switched on, so no pages, images or text are produced.
        /// </summary>
        private void UpdateNotGeneratePage(PdfExtractor pdfExtractor)
        {
            pdfExtractor.ImportPages = false;
            pdfExtractor.ImportImages = false;
            pdfExtractor.ImportText = false;

            pdfExtractor.ImportEdoc = true;
        }

        /// <summary>
        /// Builds a fresh extractor from the import settings, because the password retry changes
        /// its flags. Example: GeneratePagesOnPdfImport false and ExtractEdocText false leave
        /// ImportImages and ImportText off. That turns ImportPages off and ImportEdoc on, so only
        /// the PDF file is kept.
        /// </summary>
        private PdfExtractor CreatePdfExtractor(IImportDocumentWorkSettings importSettings, UserAttributeSettings userSettings)
        {
            // Need to create a new PdfExtractor each time we plan to extract a pdf, since its
            // settings may be changed while importing.

            // Using a PDF File
            PdfExtractor pdfExtractor = new PdfExtractor("<PDF_EXTRACTOR_KEY>");

            // always import pages
            pdfExtractor.ImportPages = true;

            // Image property
            pdfExtractor.ImportImages = importSettings.GeneratePagesOnPdfImport;

            pdfExtractor.ImportText = importSettings.ExtractEdocText;

            int? resolution = importSettings.PdfImportResolution;
            if (resolution.HasValue)
            {
                pdfExtractor.ImageResolution = resolution.Value;
            }

            // these are new images generated from pdf pages
            if (importSettings.BurnPdfAnnotationsOnImage)
            {
                // PDFContentType.Optimized | PDFContentType.Annotations
                pdfExtractor.PDFContent = Obnevio.PdfServices.PdfExtractor.PDFContentType.Optimized | Obnevio.PdfServices.PdfExtractor.PDFContentType.Annotations;
            }
            else
            {
                // Annotations are not burned on the image, so use PDFContentType.Optimized only
                pdfExtractor.PDFContent = Obnevio.PdfServices.PdfExtractor.PDFContentType.Optimized;
            }

            // Generate pages from pdf
            switch (importSettings.PdfGeneratePageType)
            {
                // PDFType.MonochromeImageType:
                case 1:
                    // Case 1 leaves RecompressImages and JpegQualityLevel at the extractor's own
                    // values.
                    pdfExtractor.MonochromeImages = true;
                    break;

                // PDFType.OptimizedImageType:
                case 2:
                    pdfExtractor.MonochromeImages = false;
                    pdfExtractor.RecompressImages = true;
                    // JPEG quality for cases 2 and 3 comes from the session's user attribute
                    // settings, not from the import settings.
                    pdfExtractor.JpegQualityLevel = userSettings.StandardColorDocument;
                    break;

                // PDFType.HighQualityImageType:
                case 3:
                    pdfExtractor.MonochromeImages = false;
                    pdfExtractor.RecompressImages = true;
                    pdfExtractor.JpegQualityLevel = userSettings.HighQualityColorDocument;
                    break;

                // Default case:
                default:
                    // The page type is checked even when page generation is off, so a value other
                    // than 1, 2 or 3 makes every PDF import fail.
                    throw new NotSupportedException(String.Format("Invalid PdfGeneratePageType: {0}", importSettings.PdfGeneratePageType));
            }

            // preserve pdf annotation
            pdfExtractor.ImportAnnotations = importSettings.PreservePdfAnnotations;

            // keep pdf file, if keep original pdf is enabled or not importing images.
            pdfExtractor.ImportEdoc = importSettings.KeepPDFFile || !importSettings.GeneratePagesOnPdfImport;

            // if there is no text or image, no pages are imported.
            if (!(pdfExtractor.ImportImages || pdfExtractor.ImportText))
            {
                // Pages are dropped only when GeneratePagesOnPdfImport is off, and in that case
                // ImportEdoc is already true, so the PDF file is still kept.
                pdfExtractor.ImportPages = false;
            }

            // password for protected pdf files
            pdfExtractor.OwnerPassword = importSettings.PdfPassword;
            // One password setting is used for both the owner password and the user password.
            pdfExtractor.UserPassword = importSettings.PdfPassword;

            return pdfExtractor;
        }
        #endregion

        /// <summary>
        /// Looks up the lower-cased extension as a key under the Windows registry's
        /// HKEY_CLASSES_ROOT and reads its "Content Type" value. Example: "x.PDF" gives the key
        /// ".pdf"; a missing key or value yields "application/unknown".
        /// </summary>
        private static string GetMimeType(string fileName)
        {
            string mimeType = "application/unknown";

            string ext = System.IO.Path.GetExtension(fileName).ToLower();

            using (RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(ext))
            {
                if (regKey != null && regKey.GetValue("Content Type") != null)
                    mimeType = regKey.GetValue("Content Type").ToString();
            }

            return mimeType;
        }

        /// <summary>
        /// Wraps an optional TextExtractor that is loaded only when available. Both query methods
        /// throw when it was not loaded, except that an empty extension returns false first.
        /// Dispose closes the extractor and swallows any failure.
        /// </summary>
        private class LfTextExtractionWrapper : IDisposable
        {
            TextExtractor _extractor;
            public LfTextExtractionWrapper()
            {
                // Determine if text extraction is possible
                if (TextExtractor.IsExtractorAvailable())
                {
                    _extractor = TextExtractor.LoadExtractor();
                }
            }

            public bool IsExtensionSupported(string extension)
            {
                if (string.IsNullOrEmpty(extension))
                {
                    return false;
                }
                // Strips every leading dot: "..msg" becomes "msg", and a string of dots alone
                // becomes empty and is passed on as such.
                while (string.IsNullOrEmpty(extension) == false && extension.StartsWith("."))
                {
                    extension = extension.Substring(1);
                }
                if (_extractor == null)
                {
                    throw new Exception("TextExtractor not available");
                }
                return _extractor.IsExtensionSupported(extension);
            }

            /// <summary>
            /// deletePages becomes OverwriteText, and -1 for textLinesPerPage leaves the
            /// extractor's own setting in place. The result is whatever ExtractFrom reports.
            /// </summary>
            public bool Extract(DocumentInfo doc, bool deletePages, int textLinesPerPage = -1)
            {
                if (this._extractor == null)
                {
                    throw new Exception("TextExtractor not available");
                }
                _extractor.OverwriteText = deletePages;
                if (textLinesPerPage != -1)
                {
                    _extractor.TextLinesPerPage = textLinesPerPage;
                }
                return _extractor.ExtractFrom(doc);
            }

            public void Dispose()
            {
                try
                {
                    if (_extractor != null)
                    {
                        _extractor.Close();
                    }
                }
                catch
                {
                }
            }
        }
    }
}
