/*
 * Opens the online help page for a screen of the utility. ConstructHelpUrl builds a
 * language-specific home URL once, caches it, and appends the file name for the requested page.
 * OpenHelp hands the result to Process.Start.
 */
using System.Diagnostics;
using System.Threading;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    class OnlineHelpUtil
    {
        private const string HELPURL = @"https://docs.vendor.example/documentation/11/administration/{0}/Default.htm#../Subsystems/ImportAgent/Content/";
        /// <summary>
        /// Cached for the process lifetime, so culture changes after the first call do not change
        /// the help language.
        /// </summary>
        private static string homeUrl;

        public static void OpenHelp(OnlineHelpPage page)
        {
            Process.Start(ConstructHelpUrl(page));
        }

        internal static string ConstructHelpUrl(OnlineHelpPage page)
        {
            if (string.IsNullOrEmpty(homeUrl))
            {
                // Only ar, zh, es, fr and pt get their own help language, and everything else uses
                // en-us; for example de-DE gives en-us and pt-PT gives pt-br.
                string helpLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                if (helpLang.StartsWith("ar"))
                {
                    helpLang = "ar";
                }
                else if (helpLang.StartsWith("zh"))
                {
                    // The Chinese variant is chosen from CurrentCulture, not CurrentUICulture; for
                    // example a zh UI culture with a current culture of zh-TW gives zh-hant.
                    string zhlang = Thread.CurrentThread.CurrentCulture.Name;
                    // Only zh-CHS, zh-Hans, zh-CN and zh-SG map to simplified Chinese. Every other
                    // zh culture gets traditional.
                    if (string.Equals(zhlang, "zh-CHS", System.StringComparison.OrdinalIgnoreCase)
                        || string.Equals(zhlang, "zh-Hans", System.StringComparison.OrdinalIgnoreCase)
                        || string.Equals(zhlang, "zh-CN", System.StringComparison.OrdinalIgnoreCase)
                        || string.Equals(zhlang, "zh-SG", System.StringComparison.OrdinalIgnoreCase))
                    {
                        helpLang = "zh-hans";
                    }
                    else
                    {
                        helpLang = "zh-hant";
                    }
                }
                else if (helpLang.StartsWith("es", System.StringComparison.OrdinalIgnoreCase))
                {
                    helpLang = "es";
                }
                else if (helpLang.StartsWith("fr", System.StringComparison.OrdinalIgnoreCase))
                {
                    helpLang = "fr";
                }
                else if (helpLang.StartsWith("pt", System.StringComparison.OrdinalIgnoreCase))
                {
                    helpLang = "pt-br";
                }
                else
                {
                    helpLang = "en-us";
                }

                // The chosen language fills the {0} slot in HELPURL.
                homeUrl = string.Format(HELPURL, helpLang);
            }

            // A page not listed in the switch leaves this empty, so the result is the home URL
            // alone.
            string relhelp = "";
            switch (page)
            {
                case OnlineHelpPage.MainWindow:
                    relhelp = "Email-Archiving.htm";
                    break;
                case OnlineHelpPage.TabGeneral:
                case OnlineHelpPage.TabImportRules:
                case OnlineHelpPage.TabMailSettings:
                case OnlineHelpPage.TabTemplateFields:
                case OnlineHelpPage.TabTags:
                    relhelp = "email-archive-profile.htm";
                    break;
                case OnlineHelpPage.DialogServerConfiguration:
                    relhelp = "Email-Archiving.htm";
                    break;
                case OnlineHelpPage.DialogUtilityConfiguration:
                    relhelp = "Email-Archiving.htm";
                    break;
                case OnlineHelpPage.DialogOAuthConnections:
                    relhelp = "Email-Archiving.htm";
                    break;
                default:
                    break;
            }

            return homeUrl + relhelp;
        }
    }
}
