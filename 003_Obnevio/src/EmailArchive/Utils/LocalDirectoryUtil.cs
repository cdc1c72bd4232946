/*
 * Builds the folder paths the email archive service uses under the machine-wide application data
 * folder: the service root, plus subfolders for profiles, authentication and the OAuth cache. Each
 * getter joins a fixed folder name onto one precomputed root, so every path shares the same base.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Obnevio.EmailArchive.Utils
{
    internal class LocalDirectoryUtil
    {
        public static string GetProfilesDirectory()
        {
            return Path.Combine(EaProgramDataFolder, ProfilesFolder);
        }

        public static string GetServiceDirectory()
        {
            return EaProgramDataFolder;
        }

        public static string GetAuthenticationDirectory()
        {
            return Path.Combine(EaProgramDataFolder, AuthenticationFolder);
        }

        public static string GetOAuthCacheDirectory()
        {
            return Path.Combine(EaProgramDataFolder, OAuthCacheFolder);
        }

        private static readonly string ServiceAppDataFolder = "EmailArchiveService";
        private static readonly string AuthenticationFolder = "Auth";
        private static readonly string ProfilesFolder = "Profiles";
        private static readonly string OAuthCacheFolder = "OAuthCache";
        private static readonly string CommonProgramDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        /// <summary>
        /// Static initializers run in textual order, so this line must stay after
        /// CommonProgramDataFolder and ServiceAppDataFolder; moved above them, it would combine
        /// null values and fail during type initialization.
        /// </summary>
        private static readonly string EaProgramDataFolder = Path.Combine(CommonProgramDataFolder, "Obnevio", ServiceAppDataFolder);
    }
}
