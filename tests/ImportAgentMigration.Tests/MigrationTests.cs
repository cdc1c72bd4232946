/*
 * Runs the ImportAgentMigration tool as a separate mono process and checks what it leaves in the
 * registry, in the profile folders and in its log. The Migrated value under the settings key
 * decides whether old registry profiles are moved. Each test clears it before the run and again in
 * finally, and the first test shows that once it is set, a second run moves nothing. The second
 * test plants schema-1.0 profiles of both kinds plus an unreadable file, then checks the upgraded
 * values, the backups and the logged error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils;
using Obnevio.ImportAgent.Library;
using Xunit;
using CUtils = Obnevio.EmailArchive.ConfigUtility.Utils;

namespace ImportAgentMigration.Tests
{
    /// <summary>
    /// Runs ImportAgentMigration.exe on old-version registry profiles and on schema-1.0 profile files.
    /// </summary>
    public class MigrationTests
    {
        /// <summary>
        /// Registry path of the old version's profiles, one subkey per profile.
        /// </summary>
        private const string OldProfiles = @"Software\Obnevio\Import Agent 8\Profiles";
        /// <summary>
        /// Holds the Migrated value that the tool sets to "true".
        /// </summary>
        private const string Settings = @"Software\Obnevio\Import Agent\Settings";
        /// <summary>
        /// Folder of the test assembly, where the tool is started from and where it writes
        /// MigrationLog.txt.
        /// </summary>
        private static readonly string ToolDir = Path.GetDirectoryName(typeof(MigrationTests).Assembly.Location);

        /// <summary>
        /// Starts the tool under mono and only asserts that it exits within 60 seconds; results are
        /// judged by their effects.
        /// </summary>
        private static void RunTool()
        {
            // The path is quoted so a folder with spaces stays one argument.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(ToolDir, "ImportAgentMigration.exe") + "\"") { UseShellExecute = false };
            using (Process process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000));
            }
        }

        [Fact]
        public void OldRegistryProfilesBecomeXmlProfilesOnce()
        {
            // Mono keeps registry key names in lower case.
            string name = "migrated " + Guid.NewGuid().ToString("N");
            using (RegistryKey settings = Registry.LocalMachine.CreateSubKey(Settings))
            {
                // Clearing Migrated makes the tool treat the old profiles as not yet moved; false
                // means a missing value throws nothing.
                settings.DeleteValue("Migrated", false);
            }
            using (RegistryKey old = Registry.LocalMachine.CreateSubKey(OldProfiles + "\\" + name))
            {
                old.SetValue("MonitoredDirectory", "/tmp/old-in");
                old.SetValue("Server", "localhost");
                old.SetValue("Repository", "Repo");
                old.SetValue("Username", "importer");
                // Sealed with the old version's key, which this source does not hold.
                old.SetValue("Password", "q83vASNFZ4k=");
                old.SetValue("DocTemplate", "Invoices");
                // Field name and value are separated by === and each entry ends with |||, which
                // gives field Customer with the single value %(Filename).
                old.SetValue("DocFields", "Customer===%(Filename)|||");
                old.SetValue("ImportMonochromeImage", "true");
            }
            try
            {
                RunTool();
                ProfileSerializer.UpdateNamePathDict();
                string path = ProfileSerializer.GetProfileFullPath(name);
                Assert.True(File.Exists(path));
                Profile profile = ProfileSerializer.LoadProfile(name);
                // The old key is empty here, so LegacyDecryptor's catch gives an empty password.
                Assert.Equal("", profile.strPassword);
                Assert.Equal("/tmp/old-in", profile.strMonitoredDirectory);
                Assert.Equal("Invoices", profile.strTemplate);
                Assert.Equal(new System.Collections.Generic.List<string> { "%(Filename)" }, profile.ldFields["Customer"]);
                using (RegistryKey settings = Registry.LocalMachine.OpenSubKey(Settings))
                {
                    Assert.Equal("true", settings.GetValue("Migrated"));
                }

                // With Migrated now true and the old key still present, the second run must not
                // recreate the deleted profile.
                ProfileSerializer.DeleteProfile(name);
                RunTool();
                ProfileSerializer.UpdateNamePathDict();
                Assert.False(ProfileSerializer.ProfileExists(name));
            }
            finally
            {
                // false lets cleanup pass when the key is missing.
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Obnevio\Import Agent 8", false);
                using (RegistryKey settings = Registry.LocalMachine.CreateSubKey(Settings))
                {
                    settings.DeleteValue("Migrated", false);
                }
            }
        }

        [Fact]
        public void SchemaOneProfilesAreBackedUpAndUpgradedAndErrorsLogged()
        {
            string name = "Schema " + Guid.NewGuid().ToString("N");
            // The folder starts with the repository name and monochrome images are off; the
            // asserts expect the prefix dropped and color pages chosen.
            var ia = new Profile(name, name, true) { strRepository = "Repo", strLfFolder = "Repo\\Inbox", bImportMonoChromeImage = false };
            ProfileSerializer.UpdateNamePathDict();
            ProfileSerializer.Save(ia);
            ProfileSerializer.UpdateNamePathDict();
            string iaPath = ProfileSerializer.GetProfileFullPath(name);
            // Save writes schemaversion 1.1, and the text is set back to 1.0 so the tool finds an
            // old profile.
            File.WriteAllText(iaPath, File.ReadAllText(iaPath).Replace("schemaversion=\"1.1\"", "schemaversion=\"1.0\""));

            string eaDir = LocalDirectoryUtil.GetProfilesDirectory();
            Directory.CreateDirectory(eaDir);
            string eaPath = Path.Combine(eaDir, name + ".xml");
            // An email-archive profile in schema 1.0 whose DocFolder starts with its repository
            // name and whose PDF import is monochrome.
            File.WriteAllText(eaPath, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Profile SchemaVersion=\"1.0\" UID=\"u1\" ID=\"Mail\">" +
                "<RepositorySettings Server=\"lf01\" Repository=\"Archive\" /><DocSettings DocName=\"%(Subject)\" DocFolder=\"Archive\\Mail\" />" +
                "<ImportSettings PDFImportMonochrome=\"true\" /></Profile>");
            string badPath = Path.Combine(eaDir, name + ".broken.xml");
            // Not XML at all: the tool must log it and carry on with the rest.
            File.WriteAllText(badPath, "not a profile");
            string log = Path.Combine(ToolDir, "MigrationLog.txt");
            // Removing the log first means the check below reads only this run's output.
            File.Delete(log);
            // An old-version profiles key with no profiles in it: nothing to move, the rest still runs.
            Registry.LocalMachine.CreateSubKey(OldProfiles).Dispose();
            using (RegistryKey settings = Registry.LocalMachine.CreateSubKey(Settings))
            {
                settings.DeleteValue("Migrated", false);
            }
            try
            {
                RunTool();
                using (RegistryKey settings = Registry.LocalMachine.OpenSubKey(Settings))
                {
                    Assert.Equal("true", settings.GetValue("Migrated"));
                }

                Profile upgraded = ProfileSerializer.LoadProfile(name);
                Assert.Equal("1.1", upgraded.SchemaVersion);
                Assert.Equal(GeneratePageType.GenerateColorPages, upgraded.nGeneratePageType);
                Assert.Equal("\\Inbox", upgraded.strLfFolder);
                // A backup with the original file name, still holding schemaversion 1.0, must
                // exist somewhere under the Backup folder.
                Assert.Contains(Directory.GetFiles(Path.Combine(ProfileSerializer.ProfileDir, "Backup"), "*", SearchOption.AllDirectories),
                    f => Path.GetFileName(f) == Path.GetFileName(iaPath) && File.ReadAllText(f).Contains("schemaversion=\"1.0\""));

                var ea = (ImportProfile)CUtils.FileSerializeUtil.Deserialize(eaPath, typeof(ImportProfile));
                Assert.Equal("1.1", ea.SchemaVersion);
                Assert.Equal(GeneratePageType.GenerateMonochromePages, ea.ImportSettings.PdfGeneratePageType);
                Assert.Equal("\\Mail", ea.DocumentSettings.DocFolder);
                // The email-archive profile gets a backup of its own.
                Assert.Contains(Directory.GetFiles(Path.Combine(eaDir, "Backup"), "*", SearchOption.AllDirectories),
                    f => Path.GetFileName(f) == Path.GetFileName(eaPath));

                // The log names the full path of the file that failed.
                Assert.Contains("**Error: Fail to update in profile " + badPath, File.ReadAllText(log));
            }
            finally
            {
                ProfileSerializer.DeleteProfile(name);
                File.Delete(eaPath);
                File.Delete(badPath);
                // Both Backup folders the tool made are removed with their contents.
                Directory.Delete(Path.Combine(eaDir, "Backup"), true);
                Directory.Delete(Path.Combine(ProfileSerializer.ProfileDir, "Backup"), true);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Obnevio\Import Agent 8", false);
                using (RegistryKey settings = Registry.LocalMachine.CreateSubKey(Settings))
                {
                    settings.DeleteValue("Migrated", false);
                }
            }
        }
    }
}
