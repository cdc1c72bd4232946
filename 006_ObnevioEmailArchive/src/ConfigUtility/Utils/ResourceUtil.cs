/*
 * Looks up a localized string by key; an empty key gives an empty string, and a missing or empty
 * resource gives the key followed by "[Unavailable]".
 */
using System;
using System.Text;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    public class ResourceUtil
    {
        public static string GetString(string key)
        {
            if (String.IsNullOrEmpty(key))
            {
                return "";
            }

            string value = LocalResources.Resources.ResourceManager.GetString(key);
            if (!String.IsNullOrEmpty(value))
            {
                return value;
            }
            return key + "[Unavailable]";
        }
    }
}
