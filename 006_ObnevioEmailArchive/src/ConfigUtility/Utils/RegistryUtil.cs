using System;
using Microsoft.Win32;
using Obnevio.EmailArchive.ConfigUtility.Utils.Registry;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    internal static class RegistryUtil
    {
        private const string OptionsKey = @"Software\Obnevio\LFEmailArchive\Options";

        /// <summary>
        /// Retrieves the options value as string for the current user.
        /// </summary>
        /// <param name="valueName">The name of the registry value</param>
        /// <returns>Returns null if the value is not found.</returns>
        public static string GetOptionsValueString(string valueName, RegistryValueLevel level = RegistryValueLevel.Private)
        {
            return GetRegistryKeyValue(OptionsKey, valueName, level) as string;
        }

        /// <summary>
        /// Returns null when the key or the value is missing. Public reads HKLM and any other level
        /// reads HKCU.
        /// </summary>
        public static object GetRegistryKeyValue(string keyPath, string valueName, RegistryValueLevel level)
        {
            RegistryKey moduleKey = null;
            try
            {
                if (level == RegistryValueLevel.Public)
                {
                    moduleKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
                }
                else
                {
                    moduleKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath);
                }
                if (moduleKey != null)
                {
                    return moduleKey.GetValue(valueName);
                }
            }
            finally
            {
                if (moduleKey != null)
                {
                    moduleKey.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Changes the value in the registry that resides in the Options key under the 
        /// user's profile.
        /// </summary>
        /// <param name="valueName">The name of the registry value</param>
        /// <param name="value">The contents</param>
        public static void SetOptionsValueString(string valueName, string value)
        {
            RegistryKey moduleKey = null;
            try
            {
                // The key is opened writable, and created if absent, under HKCU only. An existing
                // value is overwritten.
                moduleKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(OptionsKey, true);
                if (moduleKey == null)
                {
                    moduleKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(OptionsKey);
                }

                if (moduleKey != null)
                {
                    moduleKey.SetValue(valueName, value, RegistryValueKind.String);
                }
            }
            finally
            {
                if (moduleKey != null)
                {
                    moduleKey.Dispose();
                }
            }
        }
    }
}
