// Stand-in for OcrEngine of the document import library (Obnevio.DocumentServices): no OCR engine is to be had
// here, so OCR finds no text and the pages are left as they are.
using System;
using Obnevio.RepositoryAccess;

namespace Obnevio.DocumentServices
{
    /// <summary>
    /// How the OCR engine weighs speed against accuracy.
    /// </summary>
    public enum OcrOptimizationMode
    {
        None,
        Fast,
        Accurate,
    }

    /// <summary>
    /// Recognizes the text of image pages (finds none here).
    /// </summary>
    public class OcrEngine : IDisposable
    {
        public static OcrEngine LoadEngine()
        {
            return new OcrEngine();
        }

        public bool AutoOrient { get; set; }

        public OcrOptimizationMode OptimizationMode { get; set; }

        public string Language { get; set; }

        public void Run(DocumentInfo document, PageSet pages)
        {
        }

        public void Dispose()
        {
        }
    }
}
