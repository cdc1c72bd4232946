/*
 * Holds import and PDF conversion options, each read from an XML attribute. XmlSerializer runs the
 * constructor before reading attributes, so the defaults set there apply whenever an attribute is
 * absent. One property is read on load but deliberately kept out of serialized output.
 */
namespace Obnevio.EmailArchive.Models
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class ImportSettingsDef
    {
        /// <summary>
        /// Three flags start true and TextLinesPerPage starts at int.MaxValue. Any other property
        /// missing from the XML is false or 0.
        /// </summary>
        public ImportSettingsDef()
        {
            this.ExtractEdocText = true;
            this.PreservePdfAnnotations = true;
            this.KeepPDFFile = true;
            this.TextLinesPerPage = int.MaxValue;
        }

        [XmlAttribute(AttributeName = "ImportConversionList")]
        public string ImportConversionList { get; set; }

        [XmlAttribute(AttributeName = "ExtractEdocText")]
        public bool ExtractEdocText { get; set; }

        [XmlAttribute(AttributeName = "BurnPDFAnnotationsOnImage")]
        public bool BurnPdfAnnotationsOnImage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether preserve Pdf annotations. Default to true.
        /// </summary>
        [XmlAttribute(AttributeName = "PreservePDFAnnotations")]
        public bool PreservePdfAnnotations { get; set; }

        [XmlAttribute(AttributeName = "PDFImportMonochrome")]
        public bool PdfImportMonochrome { get; set; }

        /// <summary>
        /// XmlSerializer looks for a ShouldSerialize method named after the property. Returning
        /// false here means PDFImportMonochrome is never written when saving, but it is still read
        /// when present on load.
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

        [XmlAttribute(AttributeName = "TextLinesPerPage")]
        public int TextLinesPerPage { get; set; }
    }
}
