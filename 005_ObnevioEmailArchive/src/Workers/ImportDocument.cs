/*
 * Describes a document to import: its content as a stream, its extension, content type and
 * DocumentType. Also holds the settings that control conversion, electronic-document text
 * extraction, PDF annotations, pages and password, and the number of text lines per page.
 */
using System;
using System.IO;

namespace Obnevio.EmailArchive.Workers
{
    public interface IImportDocumentSource
    {
        string Extension { get; }
        DocumentType Type { get; }
        string ContentType { get; }
        Stream Content { get; }
    }

    public enum DocumentType
    {
        Auto,
        Image,
        Text,
        Pdf,
        Electronic,
        Briefcase
    }

    public interface IImportDocumentWorkSettings
    {
        string ImportConversionList { get; }
        bool ExtractEdocText { get; }
        bool BurnPdfAnnotationsOnImage { get; }
        bool PreservePdfAnnotations { get; }

        bool GeneratePagesOnPdfImport { get; }

        /// <summary>
        /// Nullable, so leaving the resolution unset is distinct from any number.
        /// </summary>
        int? PdfImportResolution { get; }

        int PdfGeneratePageType { get; }

        bool KeepPDFFile { get; }

        int TextLinesPerPage { get; }

        string PdfPassword { get; }

    }
}
