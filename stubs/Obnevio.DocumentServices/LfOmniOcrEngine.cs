using System;
using System.IO;
using System.Threading.Tasks;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// The local OCR engine that turns a page image into a text file and a word-location file
    /// (8 bytes a word). No OCR engine is to be had on this machine, so recognition finds no words:
    /// both files are written empty and the page keeps no text.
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
