/*
 * Import options for documents and PDFs, held as attributes of one XML element. Defaults come from
 * the constructor and one initializer, and one option is never written back.
 */
using System;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{
    [Serializable]
    public class ImportSettingsDef
    {
        [XmlAttribute(AttributeName = "ImportConversionList")]
        public string ImportConversionList { get; set; }

        [XmlAttribute(AttributeName = "ExtractEdocText")]
        public bool ExtractEdocText { get; set; }

        [XmlAttribute(AttributeName = "BurnPDFAnnotationsOnImage")]
        public bool BurnPdfAnnotationsOnImage { get; set; }

        [XmlAttribute(AttributeName = "PreservePDFAnnotations")]
        public bool PreservePdfAnnotations { get; set; }

        [XmlAttribute(AttributeName = "PDFImportMonochrome")]
        public bool PdfImportMonochrome { get; set; }
        /// <summary>
        /// Always false, so XmlSerializer never writes PDFImportMonochrome; a value in a file is
        /// still read.
        /// </summary>
        public bool ShouldSerializePdfImportMonochrome()
        {
            return false;
        }

        [XmlAttribute(AttributeName = "GeneratePagesOnPDFImport")]
        public bool GeneratePagesOnPdfImport { get; set; }

        [XmlAttribute(AttributeName = "PDFImportResolution")]
        public int PdfImportResolution { get; set; }

        [XmlAttribute(AttributeName = "PDFGeneratePageType")]
        public int PdfGeneratePageType { get; set; }

        [XmlAttribute(AttributeName = "KeepPDFFile")]
        public bool KeepPDFFile { get; set; }

        /// <summary>
        /// Stays at int.MaxValue unless a file sets it.
        /// </summary>
        [XmlAttribute(AttributeName = "TextLinesPerPage")]
        public int TextLinesPerPage { get; set; } = int.MaxValue;
        /// <summary>
        /// These defaults survive a read whenever the matching attribute is absent.
        /// </summary>
        public ImportSettingsDef()
        {
            ExtractEdocText = true;
            PreservePdfAnnotations = true;
            KeepPDFFile = true;
        }
    }
}
