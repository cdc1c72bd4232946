using Obnevio.ImportAgent.Config.LocalResources;
using System.Text;

namespace Obnevio.ImportAgent.Config.Utils
{
    class ResourceUtil
    {
        /// <summary>
        /// Get localized resource string for a string ID.
        /// </summary>
        /// <param name="key">the string ID</param>
        /// <returns>localized resource string</returns>
        public static string GetString(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return "";
            }
            string localized = DialogResources.ResourceManager.GetString(key);
            if (!string.IsNullOrEmpty(localized))
            {
                return localized;
            }
            else
            {
                // A missing resource shows up as the key plus "[Unavailable]", so the gap is
                // visible in the UI rather than blank.
                return key + "[Unavailable]";
            }
        }

    }
}
