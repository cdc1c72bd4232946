/*
 * Runs a one-time profile migration and then upgrades schema 1.0 profiles, writing progress to
 * MigrationLog.txt beside the executable. First, if Import Agent 8 registry profiles exist and the
 * Migrated flag is not set, each profile is loaded from the registry and saved to a temp folder.
 * The files are moved into the profile folder only when all of them were saved, and then the flag
 * is set. Next, Import Agent and Email Archive profile files with schema 1.0 are backed up to a
 * timestamped Backup folder, updated and saved as 1.1. A completion event is logged when any stage
 * ran.
 */
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils;
using Obnevio.ImportAgent.Library;
using Obnevio.ImportAgent.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using CUtils = Obnevio.EmailArchive.ConfigUtility.Utils;

namespace Obnevio.ImportAgent.Migration
{
    internal static class Migrate
    {
        /// <summary>
        /// Each stage opens the log in append mode, so entries from earlier runs are kept. Any
        /// exception that escapes the inner handlers is reported through MigrateError.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            try
            {
                bool success = true;
                bool runMigration = false;
                // Despite its name, logDir is the full path of the log file, not a directory.
                string logDir = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "MigrationLog.txt");
                if (IfIA8Exists() && !CheckIfMigrated())
                {
                    runMigration = true;
                    using (StreamWriter log = new StreamWriter(logDir, true))
                    {
                        log.AutoFlush = true;
                        log.WriteLine();
                        log.WriteLine(string.Format("{0} - Start migrating: ", DateTime.Now.ToString()));

                        List<string> profileNames = new List<string>();
                        try
                        {
                            log.WriteLine("Get profile names");
                            profileNames = LoadRegistry.GetProfileNames();
                        }
                        catch (Exception e)
                        {
                            log.WriteLine("**Error: Fail to get profile name. " + e.Message);
                        }

                        // With no registry profiles, or when listing them failed, the flag is
                        // still set, so this stage does not run again.
                        if (profileNames == null || profileNames.Count == 0)
                        {
                            log.WriteLine("Migration finished. No profiles available.");
                            SetRegistry();
                        }
                        else
                        {
                            string tempDir = "";
                            tempDir = GetTemporaryDirectory();
                            log.WriteLine(string.Format("Create temp folder {0}", tempDir));
                            foreach (string name in profileNames)
                            {
                                log.WriteLine(string.Format("Process profile {0}", name));
                                try
                                {
                                    Profile pf = LoadRegistry.LoadProfile(name);
                                    // Profiles are saved to the temp folder first, so a failure
                                    // partway through leaves the real profile folder untouched.
                                    ProfileSerializer.Save(pf, tempDir);
                                }
                                catch (Exception e)
                                {
                                    log.WriteLine(string.Format("**Error: Fail to migrate profile {0}. {1}", name, e.Message));
                                    success = false;
                                    // The first failing profile stops the whole stage; success
                                    // stays false, the flag is not set, and the registry migration
                                    // is retried on the next run.
                                    break;
                                }
                            }

                            if (success)
                            {
                                log.WriteLine("Copy to profile folder");
                                try
                                {
                                    if (!Directory.Exists(ProfileSerializer.ProfileDir))
                                    {
                                        Directory.CreateDirectory(ProfileSerializer.ProfileDir);
                                    }
                                    // Moving happens only after every profile was saved; a move
                                    // failure also leaves the flag unset.
                                    MoveProfiles(tempDir, ProfileSerializer.ProfileDir);
                                }
                                catch (Exception e)
                                {
                                    success = false;
                                    log.WriteLine(string.Format("**Error: Fail to copy profiles to target folder {0}. {1}", ProfileSerializer.ProfileDir, e.Message));
                                }
                            }

                            if (success)
                            {
                                log.WriteLine("Migrated to profiles successfully.");
                                SetRegistry();
                            }
                        }
                    }
                }

                // One UTC timestamp names both backup folders, so a single run's backups share a
                // folder name, for example Backup\20240101T120000.
                string newTime = DateTime.UtcNow.ToString("yyyyMMddTHHmmss");

                List<string> iaProfileList = GetIAProfiles();
                // The null-conditional gives null for a null list, and null > 0 is false, so the
                // stage is skipped.
                if (iaProfileList?.Count > 0)
                {
                    string iaBackupDir = LongPath.Combine(ProfileSerializer.ProfileDir, "Backup", newTime);
                    bool iaSuccess = true;
                    runMigration = true;
                    using (StreamWriter log = new StreamWriter(logDir, true))
                    {
                        log.AutoFlush = true;
                        log.WriteLine();
                        log.WriteLine(string.Format("{0} - Start updating in IA profiles: ", DateTime.Now.ToString()));

                        foreach (string path in iaProfileList)
                        {
                            try
                            {
                                var profile = ProfileSerializer.LoadProfile(path, true);
                                // Only schema 1.0 profiles are changed; profiles already at 1.1
                                // are skipped, so running the tool again does not apply the
                                // updates twice.
                                if (profile.SchemaVersion == "1.0")
                                {
                                    if (!LongDirectory.Exists(iaBackupDir))
                                    {
                                        LongDirectory.CreateDirectory(iaBackupDir);
                                    }
                                    string fullPath = ProfileSerializer.GetProfileFullPath(path);
                                    // The original file is copied to the backup folder before any
                                    // field is changed.
                                    LongFile.Copy(fullPath, LongPath.Combine(iaBackupDir, LongPath.GetFileName(fullPath)));

                                    // Save decrypted password
                                    string decrypted = DecryptTextLegacy(profile.strRawPassword);
                                    string encrypted = EncryptText(decrypted);
                                    if (!string.Equals(profile.strRawPassword, encrypted))
                                    {
                                        profile.strPassword = decrypted;
                                    }

                                    // update Schedule Destination by Monochrome Image
                                    // to Schedule Destination by PDF Generation Method
                                    if (profile.bImportMonoChromeImage)
                                    {
                                        profile.nGeneratePageType = GeneratePageType.GenerateMonochromePages;
                                    }
                                    else
                                    {
                                        profile.nGeneratePageType = GeneratePageType.GenerateColorPages;
                                    }

                                    // Both the main and alternate folder paths drop a leading
                                    // repository name.
                                    profile.strLfFolder = TrimIARepositoryFromLFPath(profile.strRepository, profile.strLfFolder);
                                    profile.strAltLfFolder = TrimIARepositoryFromLFPath(profile.strRepository, profile.strAltLfFolder);

                                    // update schema version and save profile
                                    profile.SchemaVersion = "1.1";
                                    ProfileSerializer.Save(profile, path);
                                }
                            }
                            catch (Exception e)
                            {
                                log.WriteLine(string.Format("**Error: Fail to update in profile {0}. {1}", path, e.Message));
                                iaSuccess = false;
                            }
                        }

                        if (iaSuccess)
                        {
                            log.WriteLine("IA profiles migrated successfully.");
                        }
                    }
                }

                List<string> eaProfileList = GetEAProfiles();
                if (eaProfileList?.Count > 0)
                {
                    // The backup folder is a subfolder of the profiles directory. GetEAProfiles
                    // lists top-level files only, so backed-up copies are not picked up again.
                    string eaBackupDir = LongPath.Combine(LocalDirectoryUtil.GetProfilesDirectory(), "Backup", newTime);
                    bool eaSuccess = true;
                    runMigration = true;
                    using (StreamWriter log = new StreamWriter(logDir, true))
                    {
                        log.AutoFlush = true;
                        log.WriteLine();
                        log.WriteLine(string.Format("{0} - Start updating in EA profiles: ", DateTime.Now.ToString()));

                        foreach (string path in eaProfileList)
                        {
                            try
                            {
                                // Email Archive profiles are read and written as ImportProfile
                                // through the config utility's file serializer, not through
                                // ProfileSerializer.
                                var profile = (ImportProfile)CUtils.FileSerializeUtil.Deserialize(path, typeof(ImportProfile));
                                if (profile.SchemaVersion == "1.0")
                                {
                                    if (!LongDirectory.Exists(eaBackupDir))
                                    {
                                        LongDirectory.CreateDirectory(eaBackupDir);
                                    }
                                    LongFile.Copy(path, LongPath.Combine(eaBackupDir, LongPath.GetFileName(path)));

                                    // update Schedule Destination by Monochrome Image
                                    // to Schedule Destination by PDF Generation Method
                                    if (profile.ImportSettings.PdfImportMonochrome)
                                    {
                                        profile.ImportSettings.PdfGeneratePageType = GeneratePageType.GenerateMonochromePages;
                                    }
                                    else
                                    {
                                        profile.ImportSettings.PdfGeneratePageType = GeneratePageType.GenerateColorPages;
                                    }

                                    // Only the document folder is trimmed here, and a missing
                                    // repository name is handled as a cloud path.
                                    profile.DocumentSettings.DocFolder = TrimEARepositoryFromLFPath(profile.RepositorySettings.Repository, profile.DocumentSettings.DocFolder);

                                    // update schema version and save profile
                                    profile.SchemaVersion = "1.1";
                                    CUtils.FileSerializeUtil.Serialize(profile, path);
                                }
                            }
                            catch (Exception e)
                            {
                                log.WriteLine(string.Format("**Error: Fail to update in profile {0}. {1}", path, e.Message));
                                eaSuccess = false;
                            }
                        }

                        if (eaSuccess)
                        {
                            log.WriteLine("EA profiles migrated successfully.");
                        }
                    }
                }

                // Completion is logged when any stage ran, even if some profiles failed.
                if (runMigration)
                {
                    LfIALogWrapper.MigrateComplete();
                }
            }
            catch (Exception e)
            {
                LfIALogWrapper.MigrateError(e);
            }
        }

        /// <summary>
        /// Drops the repository name but keeps the backslash after it. For example, repository
        /// "Main" and path "main\Docs\A" give "\Docs\A". "Mainframe\Docs" is left unchanged because
        /// the match needs "Main\".
        /// </summary>
        private static string TrimIARepositoryFromLFPath(string repository, string path)
        {
            if (!string.IsNullOrEmpty(repository) && path.StartsWith(repository + "\\", StringComparison.InvariantCultureIgnoreCase))
            {
                return path.Substring(repository.Length);
            }
            return path;
        }

        /// <summary>
        /// Works like the Import Agent version. When the repository is empty, a path whose first
        /// part matches a cloud repository host pattern ("r-" plus 8 or 12 hex digits and a domain)
        /// is cut at its first backslash, so "r-0123abcd.&lt;host&gt;\Docs" becomes "\Docs".
        /// </summary>
        private static string TrimEARepositoryFromLFPath(string repository, string path)
        {
            if (!string.IsNullOrEmpty(repository) && path.StartsWith(repository + "\\", StringComparison.InvariantCultureIgnoreCase))
            {
                return path.Substring(repository.Length);
            }

            // trim empty repository name if using Cloud
            if (string.IsNullOrEmpty(repository))
            {
                Regex txtRegex = new Regex(@"\b(r-[0-9a-fA-F]{8}).obnevio.com\\.*");
                Regex caTxtRegex = new Regex(@"\b(r-[0-9a-fA-F]{12}).obnevio.ca\\.*");
                Regex euRegex = new Regex(@"\b(r-[0-9a-fA-F]{12}).eu.obnevio.com\\.*");
                if (txtRegex.IsMatch(path) || caTxtRegex.IsMatch(path) || euRegex.IsMatch(path))
                {
                    int idx = path.IndexOf("\\");
                    return path.Substring(idx);
                }
            }
            return path;
        }

        /// <summary>
        /// Moves only the top-level files of the folder. File.Move throws if a file with that name
        /// already exists in the target, and that exception makes the caller mark the migration as
        /// failed.
        /// </summary>
        private static void MoveProfiles(string path, string targetPath)
        {
            var files = Directory.GetFiles(path);
            foreach (var f in files)
            {
                File.Move(f, Path.Combine(targetPath, Path.GetFileName(f)));
            }
        }

        /// <summary>
        /// CreateSubKey opens the settings key or creates it, and the Migrated value is what
        /// CheckIfMigrated reads.
        /// </summary>
        private static void SetRegistry()
        {
            using (RegistryKey regSettings = Registry.LocalMachine.CreateSubKey("Software\\Obnevio\\Import Agent\\Settings"))
            {
                if (regSettings != null)
                {
                    regSettings.SetValue("Migrated", "true");
                }
            }
        }

        /// <summary>
        /// Any non-empty string value of Migrated counts as migrated, not only "true".
        /// </summary>
        private static bool CheckIfMigrated()
        {
            using (RegistryKey regSettings = Registry.LocalMachine.OpenSubKey("Software\\Obnevio\\Import Agent\\Settings"))
            {
                if (regSettings == null)
                {
                    return false;
                }

                return !string.IsNullOrEmpty(regSettings.GetValue("Migrated", "") as string);
            }
        }

        /// <summary>
        /// A random file name under the system temp path gives a new folder on each run; the folder
        /// is created here.
        /// </summary>
        private static string GetTemporaryDirectory()
        {
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }

        /// <summary>
        /// Only the presence of the Import Agent 8 profiles key is checked; it may still have no
        /// subkeys.
        /// </summary>
        private static bool IfIA8Exists()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Obnevio\Import Agent 8\Profiles"))
            {
                if (key != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// ProfileSerializer.UpdateNamePathDict runs before each listing.
        /// </summary>
        private static List<string> GetIAProfiles()
        {
            ProfileSerializer.UpdateNamePathDict();
            return ProfileSerializer.GetProfileNames();
        }

        private static string DecryptTextLegacy(string raw)
        {
            return LegacyDecryptor.DecryptText(raw);
        }

        private static string EncryptText(string text)
        {
            return ProfileSerializer.EncryptText(text);
        }

        /// <summary>
        /// Returns null rather than an empty list when the profiles directory is missing. Otherwise
        /// it returns every top-level file, whatever its extension, and any file that fails to
        /// deserialize is logged as a failed profile.
        /// </summary>
        private static List<string> GetEAProfiles()
        {
            string path = LocalDirectoryUtil.GetProfilesDirectory();
            if (!LongDirectory.Exists(path))
            {
                return null;
            }

            return Directory.EnumerateFiles(path).ToList();
        }
    }
}
