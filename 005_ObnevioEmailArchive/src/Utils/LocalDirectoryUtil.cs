using System;
using System.IO;

namespace Obnevio.EmailArchive.Utils
{
    // Helper class containing methods for constructing local directories and managing service data.
    public class LocalDirectoryUtil
    {
        // Service data are stored locally
        private static readonly string ServiceAppDataFolder = "EmailArchiveService";
        private static readonly string AuthenticationFolder = "Auth";
        private static readonly string ProfilesFolder = "Profiles";
        private static readonly string OAuthCacheFolder = "OAuthCache";

        // Data stored in program data
        private static readonly string CommonProgramDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        /// <summary>
        /// Resolves to the machine-wide ProgramData folder, shared by all accounts, for example
        /// C:\ProgramData\Obnevio\EmailArchiveService.
        /// </summary>
        private static readonly string EaProgramDataFolder = Path.Combine(CommonProgramDataFolder, "Obnevio", ServiceAppDataFolder);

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
    }
}
