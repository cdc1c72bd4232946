/*
 * Builds and opens help page URLs from a base address, localised with a tag derived once from the
 * thread's UI culture, followed by a page file chosen by OnlineHelpPage.
 */
using System;
using System.Threading;
using Obnevio.ImportAgent.Library;
using System.Diagnostics;
using System.Windows.Forms;
namespace Obnevio.ImportAgent.Config.Utils
{
    class OnlineHelpUtil
    {
        /// <summary>
        /// {0} receives the locale tag from ConstructUrl, for example "fr" or "zh-hans".
        /// </summary>
        private const string HelpBaseUrl = @"https://docs.example/documentation/11/administration/{0}/Default.htm#../Subsystems/ImportAgent/Content/";
        /// <summary>
        /// Once the first ConstructUrl call fills it, this is reused for the rest of the process,
        /// so a later UI culture change does not alter the help language.
        /// </summary>
        static string _homeUrl;

        public static void OpenHelp(OnlineHelpPage page)
        {
            // The locale is set before ConstructUrl because the first call caches the language of
            // the current UI culture.
            Localization.SetThreadLocale();
            Process.Start(ConstructUrl(page));
        }

        internal static string ConstructUrl(OnlineHelpPage page)
        {
            // Setup homeURL
            if (string.IsNullOrEmpty(_homeUrl))
            {
                // Examples: ar-SA gives "ar", zh-TW gives "zh-hant", pt-PT gives "pt-br", and
                // de-DE gives "en-us".
                var localeTag = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                // arabic
                if (localeTag.StartsWith("ar"))
                    localeTag = "ar";
                // chinese
                else if (localeTag.StartsWith("zh"))
                {
                    // hierarchy according to http://msdn.microsoft.com/en-us/library/ms144335(v=vs.80).aspx
                    // Simplified: zh-CHS or zh-Hans.
                    // Traditional: zh-Hant or zh-CHT.
                    var countryCode = Thread.CurrentThread.CurrentUICulture.Name;
                    // Only the names zh-CHS, zh-Hans, zh-CN and zh-SG select simplified Chinese; any other
                    // Chinese culture name maps to "zh-hant".
                    if ((string.Equals(countryCode, "zh-CHS", StringComparison.OrdinalIgnoreCase))
                        || (string.Equals(countryCode, "zh-Hans", StringComparison.OrdinalIgnoreCase))
                        || (string.Equals(countryCode, "zh-CN", StringComparison.OrdinalIgnoreCase))
                        || (string.Equals(countryCode, "zh-SG", StringComparison.OrdinalIgnoreCase)))
                        localeTag = "zh-hans";
                    else
                        localeTag = "zh-hant";
                }
                // Spanish, French and Portugese
                else if (localeTag.StartsWith("es", StringComparison.OrdinalIgnoreCase))
                    localeTag = "es";
                else if (localeTag.StartsWith("fr", StringComparison.OrdinalIgnoreCase))
                    localeTag = "fr";
                else if (localeTag.StartsWith("pt", StringComparison.OrdinalIgnoreCase))
                    localeTag = "pt-br";
                // else: en-us for everything else
                else
                    localeTag = "en-us";

                _homeUrl = string.Format(HelpBaseUrl, localeTag);
            }

            string url;
            // An OnlineHelpPage value with no case here gives an empty page name, so the URL ends
            // at the base address.
            switch (page)
            {
                case OnlineHelpPage.Overview:
                    url = @"Overview-of-Obnevio-Import-Agent.htm";
                    break;
                case OnlineHelpPage.CreateProfile:
                    url = @"Creating-a-Profile.htm";
                    break;
                case OnlineHelpPage.Options:
                    url = @"Options.htm";
                    break;
                case OnlineHelpPage.ChooseColumns:
                    url = @"Choose-Columns.htm";
                    break;
                case OnlineHelpPage.OCRSettings:
                    url = @"OCR-settings.htm";
                    break;
                case OnlineHelpPage.TextType:
                    url = @"Text.htm";
                    break;
                default:
                    url = string.Empty;
                    break;
            }

            return _homeUrl + url;
        }
    }
}
