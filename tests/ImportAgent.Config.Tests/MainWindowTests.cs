/*
 * Drives the import agent configuration code through the calls its window and dialogs make,
 * without creating controls, and checks the results on disk and in the registry. Profiles are
 * built as ProfileDetail objects, turned into library profiles by Save, and read back through
 * ProfileSerializer. Its name list must be refreshed with UpdateNamePathDict after each change to
 * the profile folder. Tests that need repository data call OpenRepository first, which writes a
 * small repository tree, logs a Session in and places it in the RepositoryUtil singleton. Column
 * layout and global settings are restored in finally blocks, and tests that make profiles delete
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Obnevio.ImportAgent.Config;
using Obnevio.ImportAgent.Config.DetailProfileDialog.ViewModel;
using Obnevio.ImportAgent.Config.Model;
using Obnevio.ImportAgent.Config.Utils;
using Obnevio.ImportAgent.Library;
using Obnevio.RepositoryAccess;
using Xunit;

namespace ImportAgent.Config.Tests
{
    /// <summary>
    /// The main window's jobs through what its handlers call (WinForms controls need a display
    /// under Mono): the profile list and its columns, copying a profile, the global settings, and
    /// the profile dialog's tabs. The repository session is the one the licence-checked log-in
    /// would have opened.
    /// </summary>
    public class MainWindowTests
    {
        /// <summary>
        /// Eight hex digits of a new GUID, added to every profile name and text extension the tests
        /// create, so they do not clash with existing entries or with another run.
        /// </summary>
        private static readonly string Tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Saves two profiles and stores a three-column layout. Then checks the rows built from it,
        /// and that the list follows files added to or removed from the profile folder.
        /// </summary>
        [Fact]
        public void ListFollowsTheProfileFolderAndTheChosenColumns()
        {
            string a = "List A " + Tag, b = "List B " + Tag, c = "List C " + Tag;
            Save(NewProfile(a, "/tmp/in/a"), null);
            Save(NewProfile(b, "/tmp/in/b"), null);
            // The earlier Columns value is kept for the finally block; it is null when the key or
            // the value is missing.
            string columnsBefore = (string)Registry.LocalMachine.OpenSubKey(ProfileColumnPersistence.strColumnsKey)?.GetValue("Columns");
            try
            {
                // Choose columns' OK, then the list as RefreshColumnsAndProfileList builds it.
                ProfileColumnPersistence.SaveColumns(new[] { new ProfileColumnHeader(ProfileColumnHeader.ProfileColumnType.Name),
                    new ProfileColumnHeader(ProfileColumnHeader.ProfileColumnType.Server) { Width = 77 },
                    new ProfileColumnHeader(ProfileColumnHeader.ProfileColumnType.MonitoredDirectory) });
                // LoadColumns gives an untyped collection, hence the Cast; the stored order and
                // the Server width of 77 must come back unchanged.
                List<ProfileColumnHeader> columns = ProfileColumnPersistence.LoadColumns().Cast<ProfileColumnHeader>().ToList();
                Assert.Equal(new[] { "Name", "Server", "MonitoredDirectory" }, columns.Select(h => h.ColType.ToString()));
                Assert.Equal(77, columns[1].Width);
                // Cells follow the column order: the name, srv from NewProfile's server name, then
                // the monitored folder.
                Assert.Equal(new[] { a, "srv", "/tmp/in/a" }, Rows(columns)[a]);
                Assert.True(Rows(columns).ContainsKey(b));

                // Refresh lists a profile that appeared in the folder; Remove deletes one.
                string dir = Path.GetDirectoryName(ProfileSerializer.GetProfileFullPath(a));
                // c is made by copying a's file under a new file name, with every quoted copy of
                // a's name replaced; the folder stays /tmp/in/a because its text is not a quoted
                // copy of that name.
                File.WriteAllText(Path.Combine(dir, c + ".xml"), File.ReadAllText(ProfileSerializer.GetProfileFullPath(a)).Replace("\"" + a + "\"", "\"" + c + "\""));
                // Rows refreshes the name list first, so the copied file shows up without any
                // other call.
                Assert.Equal("/tmp/in/a", Rows(columns)[c][2]);
                ProfileSerializer.DeleteProfile(b);
                // After DeleteProfile, the next refresh drops b from the rows.
                Assert.False(Rows(columns).ContainsKey(b));
            }
            finally
            {
                // CreateSubKey opens or creates the key, and an empty string is written when there
                // was no earlier value.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProfileColumnPersistence.strColumnsKey))
                    key.SetValue("Columns", columnsBefore ?? "");
                // Only names still listed are deleted, since b is already gone when the try block
                // completes.
                foreach (string name in new[] { a, b, c }.Where(ProfileSerializer.GetProfileNames().Contains))
                    ProfileSerializer.DeleteProfile(name);
            }
        }

        /// <summary>
        /// Copies a profile through the same calls as the main window's copy, renames it and points
        /// it to a new folder. Then checks that the copy kept the rest and that the original is
        /// unchanged.
        /// </summary>
        [Fact]
        public void CopyMakesANewProfileFromTheChosenOne()
        {
            Session session = OpenRepository(out string root);
            string original = "Copy from " + Tag, copy = "Copy to " + Tag;
            IProfileInfo template = NewProfile(original, "/tmp/in/orig");
            // A template and a tag are set so the test can see them carried into the copy.
            template.TemplateName = "Invoice";
            template.DocLfTags = new Dictionary<string, string> { { "Reviewed", "" } };
            Save(template, null);

            // AddProfile's copy path, then the dialog's OK (General tab: new name and folder).
            IProfileInfo newProfile = ProfileAdapterUtil.ConvertToConfigProfile(ProfileSerializer.LoadProfile(original, true));
            // These are the values the copy path sets on the loaded profile before the dialog
            // edits it.
            newProfile.ExistingProfileNames = ProfileSerializer.GetProfileNames();
            newProfile.SaveNewProfile = true;
            newProfile.ProfileCount = 1;
            newProfile.ProfileCountChanged = true;
            newProfile.RASession = session;
            newProfile.ProfileName = copy;
            newProfile.MonitoredFolder = "/tmp/in/copy";
            // The original's name goes in as openedName, yet the check below shows the original
            // file keeps its own folder.
            Save(newProfile, original);

            Profile saved = ProfileSerializer.LoadProfile(copy, true);
            // The copy has the new folder but the template, volume and server of the original.
            Assert.Equal(new[] { "/tmp/in/copy", "Invoice", "VOL1", "srv" }, new[] { saved.strMonitoredDirectory, saved.strTemplate, saved.strVolume, saved.strServer });
            Assert.True(saved.ldTags.Contains("Reviewed"));
            Assert.Equal("/tmp/in/orig", ProfileSerializer.LoadProfile(original, true).strMonitoredDirectory);
            ProfileSerializer.DeleteProfile(copy);
            ProfileSerializer.DeleteProfile(original);
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Adds a text extension and stores a count through the same calls as the options dialog,
        /// reads both back, then writes the earlier values back.
        /// </summary>
        [Fact]
        public void OptionsSaveTheGlobalSettings()
        {
            // Snapshot of the settings and the count taken before anything changes, written back
            // in finally.
            Settings before = SettingsUtil.SafelyLoadSettings();
            string countBefore = Persistence.LoadCount();
            try
            {
                // OptionsDlg's OK with a text extension added, and the count it stores on its own.
                Settings settings = SettingsUtil.SafelyLoadSettings();
                // The extension includes Tag, so the Contains check below cannot pass on an entry
                // that was already there.
                settings.scTextExtensions.Add("log" + Tag);
                Assert.True(settings.Save());
                Persistence.SaveCount("42");

                // Loaded again rather than reusing settings, so the check reads what was stored.
                Assert.Contains("log" + Tag, SettingsUtil.SafelyLoadSettings().scTextExtensions.Cast<string>());
                Assert.Equal("42", Persistence.LoadCount());
            }
            finally
            {
                before.Save();
                Persistence.SaveCount(countBefore);
            }
        }

        /// <summary>
        /// Fills every tab view model of the profile dialog, collects them into one profile and
        /// saves it. Then checks the saved XML and a reload for editing.
        /// </summary>
        [Fact]
        public void ProfileDialogTabsReachTheSavedProfile()
        {
            Session session = OpenRepository(out string root);
            string name = "Tabs " + Tag;
            // The session sits on the profile passed to every tab; the templates and tags the tabs
            // list are the ones OpenRepository wrote.
            IProfileInfo profile = new ProfileDetail { RASession = session, LFServerName = "srv", RepositoryName = "Repo1", UserName = "admin",
                UserPassword = "pw", SaveNewProfile = true, ExistingProfileNames = ProfileSerializer.GetProfileNames(), ConfiguredFields = new List<MetadataMappingModel>(),
                DocLfTags = new Dictionary<string, string>(), ImportSchedules = new List<ScheduleSegment>(), ImportAlways = true };

            // Built as DetailProfileContainerViewModel builds them; values as the user enters them.
            GeneralTabViewModel general = new GeneralTabViewModel(profile) { ProfileName = name, MonitoredFolder = "/tmp/in/tabs", ImportSpecificFiles = true, FilterFiles = "*.pdf; *.tif" };
            PropertiesTabViewModel properties = new PropertiesTabViewModel(profile) { VolumeName = "VOL1", DocName = "%(Filename)", LfFolder = "\\Invoices" };
            FieldsTabViewModel fields = new FieldsTabViewModel(profile);
            // Invoice is the one template in templates.txt; choosing it lists its field Invoice
            // No, whose value is set next.
            fields.FieldAssigning.SelectedTemplate = fields.FieldAssigning.AllTemplates.Single(t => t.ValueName == "Invoice");
            fields.FieldAssigning.SelectedFields.Single(f => f.FieldName == "Invoice No").FieldValue = "%(Filename)";
            TagsTabViewModel tags = new TagsTabViewModel(profile);
            // Reviewed comes from tags.txt; choosing it and giving a comment fills the TagName and
            // TagComments attributes.
            LFTagModel reviewed = tags.AllTags.Single(t => t.TagName == "Reviewed");
            reviewed.IsChosen = true;
            reviewed.Comments = "Checked by AP";
            ScheduleTabViewModel schedule = new ScheduleTabViewModel(profile) { ImportAtSpecifiedTimes = true };
            // The segment runs from Monday 08:30 to Friday 17:45. It is saved as
            // day.hours:minutes:seconds with DayOfWeek numbering, Monday 1 and Friday 5, giving
            // 1.08:30:00 and 5.17:45:00.
            schedule.ImportSchedules.Add(new ScheduleSegment(new TimeOfWeek(DayOfWeek.Monday, 8, 30), new TimeOfWeek(DayOfWeek.Friday, 17, 45)));
            // Each value here is checked as text in the attribute list after the save, for example
            // DPI 301 as "301" and lines per page 57 as "57".
            ProcessingTabViewModel processing = new ProcessingTabViewModel(profile) { OcrImageFile = true, OcrUseDefaultSettings = false, OcrLanguage = "German",
                OcrOptimization = "2", OcrDeskew = true, OcrSpeckleSize = 4, SplitLargeTextToPages = true, NumberOfLinesPerPage = 57, PdfImportSetDPI = true, PdfImportDPISetting = 301, PdfGeneratePages = true };
            PostProcessingTabViewModel post = new PostProcessingTabViewModel(profile) { SucceedProcessFolder = "/tmp/done", SucceedProcessSubfolder = "ok%(Date)",
                FailedProcessFolder = "/tmp/failed", FailedProcessSubfolder = "bad", NeedDeleteAfterMove = true, TimeNum = 12, TimeUnit = "Hours", ExceptionFolder = "/tmp/exc" };
            // Changing existing documents and merging metadata, switched on and off again, leave the create-new modes.
            DocumentHandlingTabViewModel undone = new DocumentHandlingTabViewModel(profile) { ChangeExistingDoc = true, UpdateExistingMeta = true };
            undone.ChangeExistingDoc = false;
            undone.UpdateExistingMeta = false;
            Assert.Equal(Obnevio.ImportAgent.Config.Model.DocHandling.CreateNewDoc, undone.DocHandle);
            Assert.Equal(MetadataHandling.NotModifyExisting, undone.MetadataHandle);
            // A second view model on the same profile picks the update modes; they are compared
            // after the save as the saved text of DocHandling, EDocHandling, CollisionHandling and
            // NewVersion.
            DocumentHandlingTabViewModel documents = new DocumentHandlingTabViewModel(profile) { ChangeExistingDoc = true, SelectedExistDocHandle = Obnevio.ImportAgent.Config.Model.DocHandling.UpdateExistingDocWithPrepending,
                EdocHandle = EdocHandling.ReplaceEdoc, UpdateExistingMeta = true, SelectedExistMetaHandle = MetadataHandling.MergeMetadataWithNewDocFirst, NewVersion = true };
            // undone is not among the tabs, so only documents writes document handling into the
            // profile.
            ITabViewModel[] tabs = { general, properties, fields, tags, schedule, processing, post, documents };
            // Every tab must report valid before collecting; a failure names the tab's type.
            Assert.All(tabs, tab => Assert.True(tab.IsValid, tab.GetType().Name));
            // All tabs write into the same profile object, in the array's order.
            foreach (ITabViewModel tab in tabs)
                tab.CollectProfileInfo(profile);
            Save(profile, null);

            string xml = File.ReadAllText(ProfileSerializer.GetProfileFullPath(name));
            // Plain text checks on the raw file cover the General, Properties and Fields values.
            foreach (string part in new[] { "\"/tmp/in/tabs\"", "*.pdf", "*.tif", "\"VOL1\"", "\"Invoice\"", "Invoice No", "%(Filename)", "\\Invoices" })
                Assert.Contains(part, xml);
            // The other tabs' values, as named attributes (the first of each name) of the saved file.
            XElement[] attributes = XDocument.Parse(xml).Descendants("Attribute").ToArray();
            // ImportAlways is saved as false once ImportAtSpecifiedTimes is set, although the
            // profile was built with it true.
            Assert.Equal(new[] { "Reviewed", "Checked by AP", "1.08:30:00", "5.17:45:00", "false", "true",
                    "true", "false", "German", "2", "true", "4", "true", "57", "true", "301",
                    "/tmp/done", "ok%(Date)", "/tmp/failed", "bad", "true", "12", "Hours", "/tmp/exc",
                    "5", "4", "3", "true" },
                new[] { "TagName", "TagComments", "StartTime", "EndTime", "ImportAlways", "Enabled",
                    "OCRImages", "OcrUseDefault", "OcrLanguage", "OcrOptimization", "OcrDeskew", "OcrSpeckleSize", "SplitTextFiles", "LinesPerPage", "SetPdfImageDpi", "PdfImportResolution",
                    "SuccessDirectory", "SuccessSubfolder", "FailedDirectory", "FailedSubfolder", "NeedDeleteAfterMove", "TimeNum", "TimeUnit", "ExceptionFolder",
                    "DocHandling", "EDocHandling", "CollisionHandling", "NewVersion" }
                    .Select(n => (string)attributes.First(a => (string)a.Attribute("name") == n).Attribute("value")));
            // Opened again for editing: the configured fields and the document handling come back.
            Profile saved = ProfileSerializer.LoadProfile(name, true);
            // Pages from PDFs at the page type that a new profile starts with: standard (2), one the service takes.
            Assert.Equal(2, saved.nGeneratePageType);
            // Converting back gives the model the edit dialog works on; FieldValue is a
            // collection, hence Single.
            IProfileInfo edited = ProfileAdapterUtil.ConvertToConfigProfile(saved);
            Assert.Equal("%(Filename)", edited.ConfiguredFields.Single(f => f.FieldName == "Invoice No").FieldValue.Single());
            Assert.Equal(Obnevio.ImportAgent.Config.Model.DocHandling.UpdateExistingDocWithPrepending, edited.DocHandle);
            ProfileSerializer.DeleteProfile(name);
            Directory.Delete(root, true);
        }

        /// <summary>
        /// A minimal new profile with every collection non-null, and the server, repository and
        /// volume that OpenRepository's files use.
        /// </summary>
        private static IProfileInfo NewProfile(string name, string folder)
        {
            return new ProfileDetail { SaveNewProfile = true, LFServerName = "srv", RepositoryName = "Repo1", UserName = "admin", UserPassword = "pw",
                ProfileName = name, MonitoredFolder = folder, ImportFileFilterType = FilterType.AllFiles, ImportFilterFiles = new List<string>(),
                ConfiguredFields = new List<MetadataMappingModel>(), DocLfTags = new Dictionary<string, string>(), ImportSchedules = new List<ScheduleSegment>(),
                ImportAlways = true, LfVolume = "VOL1" };
        }

        /// <summary>
        /// What the profile dialog's OK saves (the profile under the name it was opened with), then
        /// the main window's refresh of the name list.
        /// </summary>
        private static void Save(IProfileInfo profile, string openedName)
        {
            // ConvertToLibProfile turns the config model into the library profile that
            // ProfileSerializer writes.
            ProfileSerializer.Save(profile.ConvertToLibProfile(openedName));
            // The name list must be refreshed before GetProfileNames or GetProfileFullPath can see
            // the new file.
            ProfileSerializer.UpdateNamePathDict();
        }

        /// <summary>
        /// RefreshProfileList's rows: every listed profile, a cell per column as ProfileListViewItem fills it.
        /// </summary>
        private static Dictionary<string, string[]> Rows(List<ProfileColumnHeader> columns)
        {
            // Refreshed first, so files added or deleted outside ProfileSerializer are reflected.
            ProfileSerializer.UpdateNamePathDict();
            // Every profile in the folder is loaded, including any this test did not make;
            // ToDictionary throws if two share a ProfileName.
            return ProfileSerializer.GetProfileNames().Select(n => ProfileSerializer.LoadProfile(n, true))
                .ToDictionary(p => p.ProfileName, p => columns.Select(h => h.GetSubItemText(p)).ToArray());
        }

        /// <summary>
        /// A repository stand-in and the session RepositoryUtil holds after the checked log-in.
        /// </summary>
        private static Session OpenRepository(out string root)
        {
            // A fresh folder per call, which the caller removes with Directory.Delete.
            root = Path.Combine(Path.GetTempPath(), "ia-config-" + Guid.NewGuid().ToString("N"));
            // The path is server, then repository, matching srv and Repo1 in the profiles.
            string repo = Path.Combine(root, "srv", "Repo1");
            Directory.CreateDirectory(Path.Combine(repo, "root"));
            // Each file is tab-separated with one entry per line: user admin with password pw,
            // field Invoice No, template Invoice listing that field, tag Reviewed and volume VOL1.
            File.WriteAllText(Path.Combine(repo, "users.txt"), "admin\tpw\n");
            File.WriteAllText(Path.Combine(repo, "fields.txt"), "Invoice No\tString\t40\t\t\t\t\n");
            File.WriteAllText(Path.Combine(repo, "templates.txt"), "Invoice\tInvoice No\n");
            File.WriteAllText(Path.Combine(repo, "tags.txt"), "Reviewed\tChecked\t\n");
            File.WriteAllText(Path.Combine(repo, "volumes.txt"), "VOL1\n");
            // The environment variable is process-wide, so it points the repository code at this
            // root for the rest of the run.
            Environment.SetEnvironmentVariable("OBNEVIO_REPOSITORY_ROOT", root);
            Session session = new Session();
            session.LogIn("admin", "pw", new RepositoryRegistration("srv", "Repo1"));
            // Reflection writes the private _session field of the shared RepositoryUtil instance,
            // so the config code uses this session without a log-in of its own.
            typeof(RepositoryUtil).GetField("_session", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(RepositoryUtil.RepUtil, session);
            RepositoryUtil.RepUtil.ResetRepositoryInfo();
            return session;
        }
    }
}
