using System.Globalization;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    /// <summary>
    /// The display language chosen in the configuration options, kept in the user's Options
    /// registry key, and culture names as the repository writes them.
    /// </summary>
    internal static class LocalizationUtil
    {
        private const string LanguageValueName = "Language";

        /// <summary>
        /// The saved language, or the UI culture's name when none was saved.
        /// </summary>
        public static string GetCurrentLanguageFromRegistry()
        {
            var language = RegistryUtil.GetOptionsValueString(LanguageValueName);
            return string.IsNullOrEmpty(language) ? CultureInfo.CurrentUICulture.Name : language;
        }

        public static void SetCurrentLanguageToRegistry(string language)
        {
            RegistryUtil.SetOptionsValueString(LanguageValueName, language);
        }

        /// <summary>
        /// The culture's standard name ("en-us" gives "en-US"); an unknown name is returned as given.
        /// </summary>
        public static string GetStandardCulture(string cultureName)
        {
            try
            {
                return CultureInfo.GetCultureInfo(cultureName).Name;
            }
            catch (CultureNotFoundException)
            {
                return cultureName;
            }
        }
    }
}
