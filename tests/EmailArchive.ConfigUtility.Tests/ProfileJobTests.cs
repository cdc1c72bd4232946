/*
 * Drives the profile dialogs end to end against a temporary repository under
 * OBNEVIO_REPOSITORY_ROOT. The constructor writes users, fields, templates, tags and volumes files
 * and builds the main window view model. AddProfile fills each tab of a new profile container and
 * presses OK. The tests then read the saved XML, list it, rename it, delete it or inspect the
 * rules tab. Every profile ID starts with a per-instance GUID, so Dispose removes only this test's
 * files from the shared profiles directory. The recorded message list is cleared at construction
 * and checked empty after each OK, so any message box shown fails the test.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel;
using Obnevio.EmailArchive.ConfigUtility.Utils;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils;
using Obnevio.RepositoryAccess;
using Xunit;

namespace EmailArchive.ConfigUtility.Tests
{
    /// <summary>
    /// The profile jobs through the view models as App and the main window join them: list, add
    /// (the log-in's session given as the licence-checked log-in would have opened it), edit,
    /// delete, import rules. Under Mono the WPF types they hold come from tests/WpfShim.
    /// </summary>
    public class ProfileJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own repository
        /// root.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ea-profiles-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Prefix of every profile ID written here. Dispose deletes the files that match it, and
        /// suffixed IDs such as -imap, -broken or -renamed still match the wildcard.
        /// </summary>
        private readonly string _id = "config-test-" + Guid.NewGuid().ToString("N");
        private readonly EAMainWindowViewModel _main;

        public ProfileJobTests()
        {
            var repo = Path.Combine(_root, "lfserver", "Mail");
            Directory.CreateDirectory(repo);
            File.WriteAllText(Path.Combine(repo, "users.txt"), "admin\tsecret\n");
            // The repository has two fields, but the Email template uses only Sender, which the
            // asterisk marks as required.
            File.WriteAllText(Path.Combine(repo, "fields.txt"), "Sender\tString\t100\t\t\t\t\nSubject\tString\t200\t\t\t\t\n");
            File.WriteAllText(Path.Combine(repo, "templates.txt"), "Email\tSender*\n");
            File.WriteAllText(Path.Combine(repo, "tags.txt"), "Archived\tmail archive\t\n");
            // The only volume the mail settings tab can offer; AddProfile asserts that the tab
            // lists exactly this one.
            File.WriteAllText(Path.Combine(repo, "volumes.txt"), "DEFAULT\n");
            Environment.SetEnvironmentVariable("OBNEVIO_REPOSITORY_ROOT", _root);
            _main = new EAMainWindowViewModel(null);
            // The recorder is static and shared by all tests, so it is emptied here before this
            // test's checks that no message appeared.
            MessagesShown().Clear();
        }

        public void Dispose()
        {
            var profiles = LocalDirectoryUtil.GetProfilesDirectory();
            // The existence check covers the case where no test saved a profile and the profiles
            // directory was never created.
            foreach (var file in Directory.Exists(profiles) ? Directory.GetFiles(profiles, _id + "*") : new string[0])
            {
                File.Delete(file);
            }
            Environment.SetEnvironmentVariable("OBNEVIO_REPOSITORY_ROOT", null);
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// The session the log-in dialog's OK would have opened behind its licence check.
        /// </summary>
        private static Session LogIn()
        {
            var session = new Session();
            session.LogIn("admin", "secret", new RepositoryRegistration(new Server("lfserver"), "Mail"));
            return session;
        }

        /// <summary>
        /// The messages the program showed (recorded by the WpfShim message box).
        /// </summary>
        private static System.Collections.Generic.List<string> MessagesShown()
        {
            // The type is found by name through reflection, so the test has no compile-time
            // reference to a Shown field. If the loaded MessageBox has no such field, GetField
            // returns null and GetValue throws.
            return (System.Collections.Generic.List<string>)Type.GetType("System.Windows.MessageBox, PresentationFramework").GetField("Shown").GetValue(null);
        }

        private static T Tab<T>(EAProfileContainerViewModel container)
        {
            // Single throws unless exactly one tab of type T exists, so a missing or duplicated
            // tab fails the test at once.
            return container.AllTabsViewModels.OfType<T>().Single();
        }

        /// <summary>
        /// What App.ShowAddProfileWindow opens after a successful log-in, set to SMTP.
        /// </summary>
        private EAProfileContainerViewModel NewSmtpProfile()
        {
            // LfSession comes from a real log-in, so the container's tabs can read templates, tags
            // and volumes from the temporary repository.
            var login = new EADialogLoginViewModel { LFServer = "lfserver", Repository = "Mail", User = "admin", RawPassword = "sealed", LfSession = LogIn() };
            // The default profile name is taken from the program's own resources, as it is when
            // adding a profile through the main window.
            var container = new EAProfileContainerViewModel(Obnevio.EmailArchive.ConfigUtility.LocalResources.Resources.Profile_DefaultName, login, _main);
            // Setting SMTP before any tab is edited means AddProfile and the rules test start from
            // the protocol that carries import rules.
            Tab<TabGeneralViewModel>(container).Protocol = EmailProtocol.SMTP;
            return container;
        }

        /// <summary>
        /// A new SMTP (or IMAP) profile with its tabs filled in; OK saves it and the main window lists it.
        /// </summary>
        private string AddProfile(EmailProtocol protocol = EmailProtocol.SMTP)
        {
            var container = NewSmtpProfile();
            string saved = null;
            // The handler mirrors the main window's wiring: it records the new path and passes
            // both the old and the new path to the main view model so its list is refreshed.
            container.ProfileSaved += (s, e) => { saved = e.NewPath; _main.LoadNewProfiles(e.OldPath, e.NewPath); };
            var general = Tab<TabGeneralViewModel>(container);
            general.ID = _id;
            general.Address = "archive@example.com";
            if (protocol == EmailProtocol.IMAP)
            {
                // The IMAP profile gets a distinct ID, so an SMTP and an IMAP profile can exist
                // together in one test and still match the Dispose wildcard.
                general.ID = _id + "-imap";
                general.Protocol = EmailProtocol.IMAP;
                general.ImapServer = "imap.example.com";
                general.ImapPort = 993;
                general.ImapUser = "mailbox@example.com";
                general.MonitorFolder = "INBOX";
            }
            // Import rules are for SMTP profiles only.
            foreach (var rules in container.AllTabsViewModels.OfType<TabImportRulesViewModel>())
            {
                rules.IsFromConfigured = true;
                rules.FromOperator = RuleOperatorAvailable.Equals;
                rules.FromContent = "boss@example.com";
            }
            var mail = Tab<TabMailSettingsViewModel>(container);
            // Volumes are read from volumes.txt through the session, so this checks that the tab
            // loaded them before DEFAULT is chosen.
            Assert.Equal(new[] { "DEFAULT" }, mail.Volumes);
            mail.DocName = "%(EmailSubject)";
            mail.DocFolder = "\\Mail";
            mail.DocVolume = "DEFAULT";
            var fields = Tab<TabTemplateFieldsViewModel>(container);
            fields.SelectedTemplate = "Email";
            // Choosing Email fills FieldMappings from that template; Single fails if Sender is not
            // among the mappings.
            fields.FieldMappings.Single(m => m.FieldName == "Sender").FieldValue = "%(EmailSenderAddr)";
            var tags = Tab<TabTagsViewModel>(container);
            tags.AllTags.Single(t => t.TagName == "Archived").IsChosen = true;
            // OK writes the profile and raises ProfileSaved, whose handler sets saved. If an error
            // box is shown instead, MessagesShown is no longer empty and saved stays null.
            container.OKCommand.Execute(null);
            container.Dispose();
            Assert.Empty(MessagesShown());
            Assert.NotNull(saved);
            return saved;
        }

        [Fact]
        public void ListShowsTheProfileFilesAndMarksBrokenOnes()
        {
            var good = AddProfile();
            var broken = Path.Combine(LocalDirectoryUtil.GetProfilesDirectory(), _id + "-broken.xml");
            // An unclosed root element, so the file is not well-formed XML.
            File.WriteAllText(broken, "<ImportProfile>");
            // Well-formed, but with an element that the service's profile schema refuses.
            var unknown = Path.Combine(LocalDirectoryUtil.GetProfilesDirectory(), _id + "-unknown.xml");
            var xml = File.ReadAllText(good);
            // Inserts the element just before the last closing tag, which places it inside the
            // root at its end; for example '<A><B/></A>' becomes '<A><B/><Unknown /></A>'.
            File.WriteAllText(unknown, xml.Insert(xml.LastIndexOf("</"), "<Unknown />"));
            // Reloads the list from disk, since the two hand-written files never passed through
            // ProfileSaved.
            _main.LoadProfiles();
            Assert.True(_main.Profiles.Single(p => p.FilePath == good).Valid);
            Assert.False(_main.Profiles.Single(p => p.FilePath == broken).Valid);
            Assert.False(_main.Profiles.Single(p => p.FilePath == unknown).Valid);
        }

        [Fact]
        public void AddSavesTheProfileTheServiceReads()
        {
            var path = AddProfile();
            // The file is named after the profile ID plus .xml.
            Assert.Equal(_id + ".xml", Path.GetFileName(path));
            var profile = (ImportProfile)FileSerializeUtil.Deserialize(path, typeof(ImportProfile));
            Assert.Equal(EmailProtocol.SMTP, profile.EmailServerSettings.Protocol);
            Assert.Equal("archive@example.com", profile.Address);
            Assert.Equal("lfserver", profile.RepositorySettings.Server);
            Assert.Equal("Mail", profile.RepositorySettings.Repository);
            Assert.Equal("admin", profile.RepositorySettings.UserName);
            // The From rule set on the rules tab is stored under the key EmailFromAddr.
            Assert.Equal("EmailFromAddr", profile.RuleDef.Rules.Single().Key);
            Assert.Equal("\\Mail", profile.DocumentSettings.DocFolder);
            Assert.Equal("Email", profile.DocumentSettings.DocTemplate);
            Assert.Equal("%(EmailSenderAddr)", profile.FieldSettings.Single(f => f.FieldName == "Sender").Values.Single());
            Assert.Equal("Archived", profile.TagsSettings.Single().TagName);
            // Listed through the main window's loader, which checks the service's profile schema.
            Assert.True(_main.Profiles.Single(p => p.FilePath == path).Valid);
            // An IMAP profile is loaded by the service's profile store under its mailbox.
            AddProfile(EmailProtocol.IMAP);
            // The XML store reads the same profiles directory the dialog saved into, so the IMAP
            // profile is found by its ID.
            var loaded = new Obnevio.EmailArchive.Store.StoreFactory().CreateStore(Obnevio.EmailArchive.Store.StoreType.Xml).LoadAllProfiles();
            var imap = loaded.Single(p => p.ID == _id + "-imap");
            Assert.Equal("mailbox@example.com", imap.Address);
            // A new profile's PDF pages are the standard colour quality, the service's page type 2.
            Assert.Equal(2, imap.ImportSettings.PdfGeneratePageType);
        }

        [Fact]
        public void EditSavesUnderTheNewIdAndDeleteRemovesTheFile()
        {
            var path = AddProfile();
            var row = _main.Profiles.Single(p => p.FilePath == path);
            // What EditProfileAction and App.ShowEditProfileWindow do, with the session the
            // licence-checked log-in would have opened.
            var container = new EAProfileContainerViewModel(row.FilePath, _main);
            // Unlike the add path, this container is built from the row's file path and then
            // initialized with the listed profile and a new session.
            container.Initialize(ObjectCopier.Clone(row.Profile), LogIn());
            container.ProfileSaved += (s, e) => _main.LoadNewProfiles(e.OldPath, e.NewPath);
            // A new ID gives a new file name, so saving writes a new file and the old path is
            // expected to disappear.
            Tab<TabGeneralViewModel>(container).ID = _id + "-renamed";
            Tab<TabMailSettingsViewModel>(container).DocName = "%(EmailSubject) edited";
            container.OKCommand.Execute(null);
            container.Dispose();
            Assert.Empty(MessagesShown());
            Assert.False(File.Exists(path));
            var edited = _main.Profiles.Single(p => p.ID == _id + "-renamed");
            Assert.Equal("%(EmailSubject) edited", edited.Profile.DocumentSettings.DocName);
            // The rule from the original add is still present after the edit, which shows the
            // rules passed through the tabs and back.
            Assert.Equal("EmailFromAddr", edited.Profile.RuleDef.Rules.Single().Key);

            // Both the row's flag and SelectedProfile are set, as a list selection would set them,
            // before Delete runs.
            edited.IsSelected = true;
            _main.SelectedProfile = edited;
            // The user answers Yes (6) to the confirmation.
            var answer = Type.GetType("System.Windows.MessageBox, PresentationFramework").GetField("Answer");
            // Enum.ToObject converts the number into the field's own enum type, which is known
            // only at run time through reflection.
            answer.SetValue(null, Enum.ToObject(answer.FieldType, 6));
            try
            {
                _main.DeleteCommand.Execute(null);
            }
            finally
            {
                // Restored to 0 in finally, so a delete that throws does not leave later tests
                // answering Yes.
                answer.SetValue(null, Enum.ToObject(answer.FieldType, 0));
            }
            Assert.False(File.Exists(edited.FilePath));
            Assert.DoesNotContain(_main.Profiles, p => p.ID == edited.ID);
        }

        [Fact]
        public void ImportRulesTabWritesTheRules()
        {
            var container = NewSmtpProfile();
            // The container's Profile is read directly to see what the rules tab writes into it as
            // properties change, without pressing OK.
            var profile = container.Profile;
            var rules = Tab<TabImportRulesViewModel>(container);
            rules.IsFromConfigured = true;
            rules.FromOperator = RuleOperatorAvailable.IsIn;
            rules.FromContentList = new ObservableCollection<EAMailModel> { new EAMailModel { Value = "a@example.com" }, new EAMailModel { Value = "b@example.com" } };
            rules.IsSubjectConfigured = true;
            rules.SubjectOperator = RuleOperatorAvailable.Contains;
            rules.SubjectContent = "invoice";
            Assert.True(rules.IsValid);
            // IsIn is written as AnyIn with both list addresses as its values, and Contains as
            // Contain with a single value; each string joins key, operator and values, as in
            // EmailSubject:Contain:invoice.
            Assert.Equal(new[] { "EmailFromAddr:AnyIn:a@example.com|b@example.com", "EmailSubject:Contain:invoice" },
                profile.RuleDef.Rules.Select(r => r.Key + ":" + r.Operator + ":" + string.Join("|", r.Value)));

            // The advanced view shows the same rules as XML; edited there, they are written as given.
            rules.AdvancedCommand.Execute(null);
            Assert.Contains("invoice", rules.AdvancedRulesContent);
            // Editing the XML text replaces the rules, so the second rule's value changes from
            // invoice to receipt.
            rules.AdvancedRulesContent = rules.AdvancedRulesContent.Replace("invoice", "receipt");
            Assert.True(rules.IsValid);
            Assert.Equal("receipt", profile.RuleDef.Rules[1].Value.Single());
            container.Dispose();
        }
    }
}
