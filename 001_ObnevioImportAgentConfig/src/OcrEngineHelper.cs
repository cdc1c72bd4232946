using System.Globalization;
using static Obnevio.ImportAgent.Library.Resources;

namespace Obnevio.ImportAgent.Config
{
    /// <summary>
    /// Languages of the local OCR engine: the engine names of the library's OCR language list.
    /// </summary>
    public static class OcrEngineHelper
    {
        public static string[] GetSupportedLanguages()
        {
            return ResMan.GetString("txtOCRLanguages", CultureInfo.InvariantCulture).Split('|');
        }
    }
}
