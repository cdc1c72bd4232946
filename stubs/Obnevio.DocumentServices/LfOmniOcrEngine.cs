// Stand-in for the local OCR engine that the Import Agent service runs on page images (LfOmniOcrEngine):
// no OCR engine is to be had here, so recognition finds no words. Kept in the service's namespace.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// The local OCR engine that turns a page image into a text file and a word-location file
    /// (8 bytes a word). Here both files are written empty and the page keeps no text.
    /// </summary>
    public sealed class LfOmniOcrEngine : IDisposable
    {
        public void SetOcrEngineOptions(bool autoOrient, int orientation, bool decolumnize, int optimization, string language)
        {
        }

        public Task OcrImageAsync(string imageFile, string textFile, string locationFile)
        {
            return Task.Run(() =>
            {
                if (!File.Exists(imageFile))
                {
                    throw new FileNotFoundException(imageFile);
                }
                File.WriteAllText(textFile, string.Empty);
                File.WriteAllBytes(locationFile, new byte[0]);
            });
        }

        public void Dispose()
        {
        }
    }
}
