/*
 * Runs whole import rounds end to end and checks what lands in a file-backed repository under a
 * temporary folder. Each test writes input files into the monitored folder, shapes a profile from
 * NewProfile, and calls Run. Run logs a session in, queues the profile on ExecuteProfile, and lets
 * a FileImportScheduler work the round off with the one-pass RunOnceProvider. Results are read
 * back from each entry's metadata XML through Entry and Values, and from listings of the done and
 * failed folders. The shared _settings object is read on every round, so tests that change it
 * between rounds steer the next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Obnevio.ImportAgent.Library;
using Obnevio.ImportAgent.Service;
using Obnevio.RepositoryAccess;
using OpenMcdf;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace ImportAgent.Service.Tests
{
    /// <summary>
    /// Imports run as the service runs them once its licence check has passed: a profile's round
    /// queued by ExecuteProfile and worked off by the FileImportScheduler, into a repository folder.
    /// The licence-checked log-in is stood in for by a session opened here.
    /// </summary>
    public partial class ServiceTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" format gives each test instance its own folder, so instances never see
        /// each other's files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ia-svc-" + Guid.NewGuid().ToString("N"));
        private readonly string _in;
        private readonly string _repo;
        /// <summary>
        /// A minimum age of 0 lets files written a moment earlier be imported in the same test. The
        /// filter test raises it for one round to hold a file back.
        /// </summary>
        private readonly Settings _settings = new Settings { lMinimumAge = 0 };

        public ServiceTests()
        {
            _in = Path.Combine(_dir, "in");
            // The repository sits at srv/repo under the root, matching the server "srv" and
            // repository "repo" that NewProfile and Run use; the asserts read from its "root"
            // folder.
            _repo = Path.Combine(_dir, "srv", "repo");
            Directory.CreateDirectory(_in);
            Directory.CreateDirectory(_repo);
            // The variable is process-wide, so each instance sets it again to its own folder.
            Environment.SetEnvironmentVariable("OBNEVIO_REPOSITORY_ROOT", _dir);
            // Tab-separated user and password; Run logs in with exactly this pair.
            File.WriteAllText(Path.Combine(_repo, "users.txt"), "tester\tpw\n");
            // Declares the Source and Subject fields that the profiles fill and the asserts read
            // back.
            File.WriteAllText(Path.Combine(_repo, "fields.txt"), "Source\tString\t40\nSubject\tString\t80\n");
            // The "Mail" template lists both fields, joined by "|"; the asserts expect "Mail" as
            // each entry's template value.
            File.WriteAllText(Path.Combine(_repo, "templates.txt"), "Mail\tSource|Subject\n");
            // The Inbox tag, which NewProfile sets to "from import".
            File.WriteAllText(Path.Combine(_repo, "tags.txt"), "Inbox\tnew files\n");
            // Extensions are given without dots. jpg and tif count as images, which the image test
            // relies on for its page counts; txt counts as text and is stored as a 1.txt page.
            _settings.scImageExtensions.AddRange(new[] { "jpg", "tif" });
            _settings.scTextExtensions.Add("txt");
        }

        public void Dispose()
        {
            // The recursive delete removes the input, the done and failed folders and the
            // repository together.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void RoundImportsTextAndMailFromSavedProfileWithTokensTagsAndMovesFiles()
        {
            // With no mail headers, this file leaves %(EmailSubject) unresolved, which the asserts
            // expect.
            File.WriteAllText(Path.Combine(_in, "note.txt"), "first line\nsecond line\n");
            // A minimal message with CRLF line ends and a blank line before the body; its Subject
            // header feeds %(EmailSubject).
            File.WriteAllText(Path.Combine(_in, "mail.eml"), "From: Alice <alice@example.com>\r\nTo: Bob <bob@example.com>\r\n" +
                "Subject: RE: Quarterly report\r\nDate: Tue, 02 Jan 2024 10:00:00 +0000\r\nContent-Type: text/plain\r\n\r\nHello Bob\r\n");
            Profile profile = NewProfile();
            // A unique name keeps this saved profile apart from any other saved profile.
            profile.ProfileName = "svc test " + Guid.NewGuid().ToString("N");
            profile.ldFields.AddOrUpdateValue("Subject", "%(EmailSubject)");
            ProfileSerializer.Save(profile);
            // The name-to-path lookup is refreshed after Save so that LoadProfile can find the new
            // name; the round then runs on the reloaded copy.
            ProfileSerializer.UpdateNamePathDict();
            try
            {
                Run(ProfileSerializer.LoadProfile(profile.ProfileName));
            }
            finally
            {
                // The profile is deleted in finally, so a failing round does not leave it behind.
                ProfileSerializer.DeleteProfile(profile.ProfileName);
            }

            // Values sorts ordinally, so expected arrays come in sorted order, not field order.
            // Here Subject comes from the mail header and Source is the file name without its
            // extension.
            Assert.Equal(new[] { "Mail", "RE: Quarterly report", "from import", "mail" }, Values(Entry("Imports", "mail"), "template", "v", "tag"));
            // The mail is stored whole, as an electronic file named "electronic".
            Assert.Contains("Hello Bob", File.ReadAllText(Path.Combine(_repo, "root", "Imports", "mail", "electronic")));
            // "%(EmailSubject)" sorts first because '%' is below every letter in ordinal order.
            Assert.Equal(new[] { "%(EmailSubject)", "Mail", "from import", "note" }, Values(Entry("Imports", "note"), "template", "v", "tag"));
            Assert.Contains("second line", File.ReadAllText(Path.Combine(_repo, "root", "Imports", "note", "1.txt")));
            // "done" is relative to the monitored folder; both inputs moved there under their own
            // names.
            Assert.Equal(new[] { "mail.eml", "note.txt" }, Directory.GetFiles(Path.Combine(_in, "done")).Select(Path.GetFileName).OrderBy(n => n));
            // GetFiles lists only the top level, so files moved into done do not count here.
            Assert.Empty(Directory.GetFiles(_in));
        }

        [Fact]
        public void RoundImportsJpegAndMultiPageTiffAsImagePages()
        {
            // Two one-colour PNGs are decoded back into frames and then written out as one
            // two-frame TIFF.
            var frames = new List<Obnevio.Imaging.LfiBitmapFrame>();
            foreach (var colour in new[] { System.Drawing.Color.Red, System.Drawing.Color.Blue })
            {
                using (var bitmap = new System.Drawing.Bitmap(40, 30))
                using (var stream = new MemoryStream())
                {
                    System.Drawing.Graphics.FromImage(bitmap).Clear(colour);
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    stream.Position = 0;
                    // PreservePixelFormat keeps each frame in the PNG's own pixel format.
                    frames.AddRange(new Obnevio.Imaging.LfiBitmapDecoder(stream, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat).Frames);
                    // Only the red bitmap is also saved as a JPEG, so scan.jpg has a single page.
                    if (colour == System.Drawing.Color.Red)
                    {
                        bitmap.Save(Path.Combine(_in, "scan.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }
            }
            new Obnevio.Imaging.LfiBitmapEncoder(Obnevio.Imaging.LfiContainerFormat.Tiff) { Frames = frames }.Save(Path.Combine(_in, "pages.tif"));

            Profile profile = NewProfile();
            // The tag value takes the file name, so scan.jpg is tagged "from scan".
            profile.ldTags["Inbox"] = "from %(Filename)";
            Run(profile);

            // Ordinal order puts uppercase before lowercase: "Mail", then "from scan", then
            // "scan".
            Assert.Equal(new[] { "Mail", "from scan", "scan" }, Values(Entry("Imports", "scan"), "template", "v", "tag"));
            Assert.Equal("1", (string)Entry("Imports", "scan").Attribute("pages"));
            // The two TIFF frames become two pages.
            Assert.Equal("2", (string)Entry("Imports", "pages").Attribute("pages"));
            // The second page's image is stored as 2.image.
            Assert.True(File.Exists(Path.Combine(_repo, "root", "Imports", "pages", "2.image")));
            Assert.Equal(new[] { "pages.tif", "scan.jpg" }, Directory.GetFiles(Path.Combine(_in, "done")).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void RoundImportsPdfDocxAndMsgFromSubFoldersAsElectronicDocumentsWithMailTokens()
        {
            PdfDocumentBuilder pdf = new PdfDocumentBuilder();
            // A single page holding one line of Helvetica text, so the asserts can expect exactly
            // "pdf words" as the page's extracted text.
            pdf.AddPage(200, 200).AddText("pdf words", 12, new UglyToad.PdfPig.Core.PdfPoint(20, 100), pdf.AddStandard14Font(Standard14Font.Helvetica));
            File.WriteAllBytes(Path.Combine(_in, "paper.pdf"), pdf.Build());
            // The .docx is a zip holding only word/document.xml. The asserts expect it to be
            // stored byte for byte as an electronic file.
            using (ZipArchive docx = ZipFile.Open(Path.Combine(_in, "letter.docx"), ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(docx.CreateEntry("word/document.xml").Open()))
            {
                writer.Write("<w:document/>");
            }
            Directory.CreateDirectory(Path.Combine(_in, "sub"));
            // A compound-file .msg placed in a subfolder, which is reached only because
            // bMonitorSubDirectories is set below.
            using (RootStorage msg = RootStorage.Create(Path.Combine(_in, "sub", "note.msg"), OpenMcdf.Version.V3, StorageModeFlags.None))
            {
                foreach (string[] property in new[] { new[] { "001A", "IPM.Note" }, new[] { "0037", "Budget 2024" }, new[] { "0C1A", "Alice" } })
                {
                    // Each string property goes into its own stream, named from the prefix, the
                    // tag and a suffix, as UTF-16 bytes with no terminator.
                    Write(msg.CreateStream("__substg1.0_" + property[0] + "001F"), Encoding.Unicode.GetBytes(property[1]));
                }
                // Fixed-size properties: a 32-byte header, then tag (sent time, PT_SYSTIME), flags and value.
                Write(msg.CreateStream("__properties_version1.0"), new byte[32].Concat(BitConverter.GetBytes(0x00390040)).Concat(BitConverter.GetBytes(6))
                    .Concat(BitConverter.GetBytes(new DateTime(2024, 1, 2, 10, 0, 0, DateTimeKind.Utc).ToFileTimeUtc())).ToArray());
            }
            Profile profile = NewProfile();
            profile.bMonitorSubDirectories = true;
            // All three mail tokens go into one field, so a single assert can check subject,
            // sender and sent time together.
            profile.ldFields.AddOrUpdateValue("Subject", "%(EmailSubject) | %(EmailSender) | %(EmailSentTime)");
            Run(profile);
            // The second round finds nothing new. The asserts still expect one entry per file and
            // no renamed copies in done.
            Run(profile);

            // The sent time is rendered in a format that is not fixed here, so the pattern only
            // requires the year after the second "|".
            Assert.Matches(@"^Budget 2024 \| Alice \| .*2024", Values(Entry("Imports", "note"), "v")[0]);
            Assert.Equal(new[] { "application/msoutlook", "msg" }, Values(Entry("Imports", "note"), "mimeType", "extension"));
            Assert.Equal("pdf words", File.ReadAllText(Path.Combine(_repo, "root", "Imports", "paper", "1.txt")));
            // The copy moved into done is compared with the stored file, proving that the document
            // was stored unchanged.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_in, "done", "letter.docx")), File.ReadAllBytes(Path.Combine(_repo, "root", "Imports", "letter", "electronic")));
            // The entry from the subfolder lands directly in Imports; the subfolder is not
            // mirrored.
            Assert.Equal(new[] { "letter", "note", "paper" }, Directory.GetDirectories(Path.Combine(_repo, "root", "Imports")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "letter.docx", "note.msg", "paper.pdf" }, Directory.GetFiles(Path.Combine(_in, "done")).Select(Path.GetFileName).OrderBy(n => n));
            // Paths containing "done" are excluded; the emptied "sub" folder itself may remain, as
            // only files are counted.
            Assert.Empty(Directory.GetFiles(_in, "*", SearchOption.AllDirectories).Where(f => !f.Contains("done")));
        }

        [Fact]
        public void RoundImportsListImportXmlAndBriefcaseFilesWhenSettingsTurnThemOn()
        {
            // The list and XML files refer to files kept outside the monitored folder.
            string files = Path.Combine(_dir, "files");
            Directory.CreateDirectory(files);
            foreach (string name in new[] { "l.jpg", "x.jpg", "y.jpg" })
            {
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(20, 10))
                {
                    bitmap.Save(Path.Combine(files, name), System.Drawing.Imaging.ImageFormat.Jpeg);
                }
            }
            File.WriteAllText(Path.Combine(files, "page.txt"), "list page text");
            // FOLDERS names a subfolder and DOCUMENT the entry. Between STARTFIELDS and ENDFIELDS,
            // the lines starting with ";" are comments and the rest are values. STARTLIST gives
            // l.jpg, then a comma-prefixed page.txt; the asserts expect 2 pages, with page.txt's
            // text on page 2.
            File.WriteAllText(Path.Combine(_in, "batch.lst"), string.Join("\r\n", "OBNEVIO IMPORT LIST", "FOLDERS(Listed)", "DOCUMENT(fromlist)",
                "STARTFIELDS", "Mail", "; the source comes next", "listed", "ENDFIELDS", "STARTLIST", Path.Combine(files, "l.jpg"), "," + Path.Combine(files, "page.txt"), "ENDLIST"));
            // {0} takes the document name and {1} the image path. %(Filename) resolves to the
            // referenced image's name, so one.xml pointing at x.jpg yields "x via xml".
            string xml = "<LF:importengine xmlns:LF=\"http://obnevio.com/namespaces/importengine\"><LF:document name=\"{0}\"><LF:metadata><LF:field_values>" +
                "<LF:field_value name=\"Source\">%(Filename) via xml</LF:field_value></LF:field_values></LF:metadata><LF:pages><LF:page><LF:imagepart>" +
                "<LF:fileref ref=\"{1}\"/></LF:imagepart></LF:page></LF:pages></LF:document></LF:importengine>";
            File.WriteAllText(Path.Combine(_in, "one.xml"), string.Format(xml, "xmldoc", Path.Combine(files, "x.jpg")));
            // The same XML is given the .lstx extension.
            File.WriteAllText(Path.Combine(_in, "two.lstx"), string.Format(xml, "lstxdoc", Path.Combine(files, "y.jpg")));
            // The entry path Box/inner.txt becomes the repository folders Imports/Box/inner, with
            // the text stored as an electronic file.
            using (ZipArchive briefcase = ZipFile.Open(Path.Combine(_in, "case.lfb"), ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(briefcase.CreateEntry("Box/inner.txt").Open()))
            {
                writer.Write("in a briefcase");
            }
            // One chained assignment turns on all three importers in the shared settings before
            // the round.
            _settings.bImportListFiles = _settings.bImportXmlFiles = _settings.bImportBriefcaseFiles = true;
            Profile profile = NewProfile();
            profile.nGeneratePageType = GeneratePageType.GenerateColorPages;
            Run(profile);

            Assert.Equal(new[] { "2", "Mail", "listed" }, Values(Entry("Imports", "Listed", "fromlist"), "pages", "template", "v"));
            Assert.Equal("list page text", File.ReadAllText(Path.Combine(_repo, "root", "Imports", "Listed", "fromlist", "2.txt")));
            Assert.Equal(new[] { "1", "x via xml" }, Values(Entry("Imports", "xmldoc"), "pages", "v"));
            Assert.Equal(new[] { "1", "y via xml" }, Values(Entry("Imports", "lstxdoc"), "pages", "v"));
            Assert.Equal("in a briefcase", File.ReadAllText(Path.Combine(_repo, "root", "Imports", "Box", "inner", "electronic")));
            // The referenced files are expected in done too, moved there from the files folder
            // along with the list, XML and briefcase files.
            Assert.Equal(new[] { "batch.lst", "case.lfb", "l.jpg", "one.xml", "page.txt", "two.lstx", "x.jpg", "y.jpg" },
                Directory.GetFiles(Path.Combine(_in, "done")).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void ExistingDocumentGetsPagesAndFieldsByDocumentAndCollisionHandling()
        {
            // Every Import writes a.txt, so each round targets the same entry "a" with a new
            // Source value.
            Profile profile = NewProfile();
            Import(profile, "one");
            profile.nDocHandling = DocHandling.MergePages;
            profile.nCollisionHandling = CollisionHandling.NoMergeOK;
            // Merging with NoMergeOK adds the page but keeps the existing fields, so Source stays
            // "one".
            Import(profile, "two");
            Assert.Equal(new[] { "Mail", "from import", "one" }, Values(Entry("Imports", "a"), "template", "v", "tag"));

            profile.nCollisionHandling = CollisionHandling.AlwaysOverwrite;
            // AlwaysOverwrite replaces the fields. The pages keep adding up: 1 + 1 + 1 = 3.
            Import(profile, "three");
            Assert.Equal(new[] { "Mail", "from import", "three" }, Values(Entry("Imports", "a"), "template", "v", "tag"));
            Assert.Equal("3", (string)Entry("Imports", "a").Attribute("pages"));

            profile.nDocHandling = DocHandling.AbortImport;
            // AbortImport leaves the entry at 3 pages and rejects a.txt into failed.
            Import(profile, "four");
            Assert.Equal("3", (string)Entry("Imports", "a").Attribute("pages"));
            Assert.True(File.Exists(Path.Combine(_in, "failed", "a.txt")));

            profile.nDocHandling = DocHandling.DeleteDocAndCreateNew;
            // The entry is rebuilt with 1 page. Ordinal sorting gives "1", "Mail", "five", "from
            // import": digits come first, and 'i' sorts before 'r'.
            Import(profile, "five");
            Assert.Equal(new[] { "1", "Mail", "five", "from import" }, Values(Entry("Imports", "a"), "pages", "template", "v", "tag"));
            // The four rounds that succeeded moved a.txt into done, renamed with " (n)" after the
            // first. The aborted round's file went to failed instead.
            Assert.Equal(new[] { "a (2).txt", "a (3).txt", "a (4).txt", "a.txt" }, Directory.GetFiles(Path.Combine(_in, "done")).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void MissingFolderRejectsFileIntoFailedFolderAndYoungFilteredOrOffScheduleFilesStay()
        {
            Profile profile = NewProfile();
            profile.strLfFolder = "\\Missing";
            profile.nFolderHandling = FolderHandling.RejectFile;
            // %(Extension) makes the failed subfolder "txt".
            profile.strFailedSubfolder = "%(Extension)";
            File.WriteAllText(Path.Combine(_in, "x.txt"), "x");
            Run(profile);
            // A second rejected x.txt meets the first in failed and is renamed "x (2).txt".
            File.WriteAllText(Path.Combine(_in, "x.txt"), "x again");
            Run(profile);
            Assert.Equal(new[] { "x (2).txt", "x.txt" }, Directory.GetFiles(Path.Combine(_in, "failed", "txt")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.False(Directory.Exists(Path.Combine(_repo, "root", "Missing")));

            profile = NewProfile();
            // With bAllFiles off, only the *.txt filter applies, so skip.dat is never picked up.
            profile.bAllFiles = false;
            profile.scFilter.Add("*.txt");
            File.WriteAllText(Path.Combine(_in, "skip.dat"), "not matched by the filter");
            // The raised minimum age holds young.txt back in this round; it is reset before the
            // next one.
            _settings.lMinimumAge = 3600;
            File.WriteAllText(Path.Combine(_in, "young.txt"), "too young");
            Run(profile);
            _settings.lMinimumAge = 0;
            // With bImportAlways off, the profile's schedule governs, and the asserts expect this
            // round to import nothing either.
            profile.bImportAlways = false;
            Run(profile);
            Assert.Equal(new[] { "skip.dat", "young.txt" }, Directory.GetFiles(_in).Select(Path.GetFileName).OrderBy(n => n));
            Assert.False(Directory.Exists(Path.Combine(_repo, "root", "Imports")));
        }

        private void Import(Profile profile, string source)
        {
            // AddOrUpdateValue appends a second value to an existing name (the library test shows
            // Keywords becoming a, b), so the old Source is removed first.
            profile.ldFields.Remove("Source");
            profile.ldFields.AddOrUpdateValue("Source", source);
            File.WriteAllText(Path.Combine(_in, "a.txt"), source);
            Run(profile);
        }

        /// <summary>
        /// The method takes ownership of the stream and disposes it after the single write.
        /// </summary>
        private static void Write(Stream stream, byte[] data)
        {
            using (stream)
            {
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Collects the text of the entry and of its descendants whose local name matches, plus the
        /// matching attributes on the entry element only. It sorts the result ordinally, so the
        /// expected arrays do not depend on XML order. An element's Value includes all of its
        /// descendant text.
        /// </summary>
        private static string[] Values(XElement entry, params string[] names)
        {
            return entry.DescendantsAndSelf().SelectMany(e => names.Contains(e.Name.LocalName) ? new[] { e.Value } : new string[0])
                .Concat(entry.Attributes().Where(a => names.Contains(a.Name.LocalName)).Select(a => a.Value)).OrderBy(v => v, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// The baseline profile for every test. Server and repository match the constructor's
        /// folders, done and failed are relative to the monitored folder, and OCR is off.
        /// </summary>
        private Profile NewProfile()
        {
            Profile profile = new Profile("svc test", "svc test", true);
            profile.strMonitoredDirectory = _in;
            profile.strServer = "srv";
            profile.strRepository = "repo";
            profile.strUsername = "tester";
            profile.strLfFolder = "\\Imports";
            profile.strTemplate = "Mail";
            profile.strSuccessDirectory = "done";
            profile.strSuccessSubfolder = "";
            profile.strFailedDirectory = "failed";
            profile.strFailedSubfolder = "";
            profile.bOCRImages = false;
            profile.ldFields.AddOrUpdateValue("Source", "%(Filename)");
            profile.ldTags.Add("Inbox", "from import");
            return profile;
        }

        /// <summary>
        /// One round of the profile, with the session the licence-checked log-in would have opened.
        /// </summary>
        private void Run(Profile profile)
        {
            Session session = new Session();
            session.LogIn("tester", "pw", new RepositoryRegistration("srv", "repo"));
            ExecuteProfile eProfile = new ExecuteProfile();
            // The logged-in session is written into ExecuteProfile's private _session field by
            // reflection. If the field is renamed, GetField returns null and this line throws.
            typeof(ExecuteProfile).GetField("_session", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(eProfile, session);
            RunOnceProvider provider = new RunOnceProvider(_settings);
            // The round is queued before the scheduler exists. Start then works it off before
            // returning, which the asserts right after Run rely on.
            eProfile.Execute(profile, provider);
            FileImportScheduler scheduler = new FileImportScheduler(provider);
            scheduler.Start(eProfile);
            scheduler.Dispose();
            eProfile.Dispose();
        }

        private XElement Entry(params string[] path)
        {
            return XElement.Load(Path.Combine(_repo, "root", Path.Combine(path), RepositoryStore.MetaFile));
        }

        /// <summary>
        /// Settings of a one-pass run whose monitor pass has ended.
        /// </summary>
        private sealed class RunOnceProvider : ISettingProvider
        {
            /// <summary>
            /// This is the very Settings object the test holds, so changes made between rounds
            /// reach the next round.
            /// </summary>
            private readonly Settings _settings;

            public RunOnceProvider(Settings settings)
            {
                _settings = settings;
            }

            public Settings GetSettings()
            {
                return _settings;
            }

            public bool RunOnce => true;
            public bool RunOnceComplete { get; set; } = true;

            /// <summary>
            /// The provider never asks the scheduler to stop early, and CheckIfContinue never
            /// blocks.
            /// </summary>
            public bool IsStopped(int millisecondTimeout)
            {
                return false;
            }

            public void CheckIfContinue()
            {
            }
        }
    }
}
