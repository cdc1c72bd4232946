/*
 * Runs the archive service end to end and checks what it produces. ServiceFixture points the
 * repository root at a temporary folder and writes repositories, import profiles and a config.xml
 * beside the service assembly. It then places a licence object through reflection and calls
 * EmailArchiveImpl's private Initialize steps in a fixed order. ServiceTests share that one
 * running service through IClassFixture and drive it over SMTP, HTTP, the SQLite cache and the
 * scheduler, then poll the repository folders for each document's entry.xml. RuleTests call the
 * rule matcher directly, and Dispose undoes the fixture's files, the static licence field and the
 * temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Obnevio.EmailArchive;
using Obnevio.EmailArchive.Email;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Store;
using Obnevio.EmailArchive.Utils;
using Obnevio.EmailArchive.Utils.ZalteNia;
using Obnevio.LfLicense;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace EmailArchive.Service.Tests
{
    /// <summary>
    /// Starts what EmailArchiveImpl.Start starts once its licence check has passed (the licence
    /// stand-in always refuses, so the test stands behind the check: a licence object with no
    /// repository restriction), on free ports, with its own repository folder and profiles.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form (32 hex digits, no hyphens) gives each fixture its own temp folder,
        /// which Dispose deletes recursively.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "ea-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Chosen once and written into config.xml, so the SMTP server the service starts and the
        /// Smtp helper below use the same port.
        /// </summary>
        public readonly int SmtpPort = FreePort();
        internal readonly EmailArchiveImpl Service = new EmailArchiveImpl();
        /// <summary>
        /// Profile files go into the shared profiles directory outside Dir, so their paths are kept
        /// here for Dispose to delete one by one.
        /// </summary>
        private readonly List<string> _profiles = new List<string>();

        public ServiceFixture()
        {
            // Set before the Initialize steps run; RepositoryFolder builds its paths under this
            // same root plus the server folder srv.
            Environment.SetEnvironmentVariable("OBNEVIO_REPOSITORY_ROOT", Path.Combine(Dir, "repos"));
            CreateRepository("Archive");
            // PDF pages at the standard colour quality, as the configuration program saves a new profile.
            WriteProfile("archive@test.example", "Archive", "EmailSubject", "Invoice", p => p.ImportSettings.PdfGeneratePageType = 2);
            // An empty Contain value; the retry test sends to this address while its repository
            // Later has not been created yet.
            WriteProfile("later@test.example", "Later", "EmailSubject", "");
            // MaxEmailSize 20000 is the limit the large-mail test goes past, and ThreadCount,
            // SessionIdleTimeOut and RetryInterval are kept small for the tests.
            string serviceDir = Path.GetDirectoryName(typeof(EmailArchiveImpl).Assembly.Location);
            File.WriteAllText(Path.Combine(serviceDir, "config.xml"),
                $"<Configuration><SMTP><MaxEmailSize>20000</MaxEmailSize><Port>{SmtpPort}</Port></SMTP>"
                + "<Import ThreadCount=\"1\" SessionIdleTimeOut=\"2\" /><Cache Location=\"" + Path.Combine(Dir, "cache.db")
                + "\" QueueCapability=\"10\" RetryInterval=\"1\" /><Database Location=\"" + Path.Combine(Dir, "database.db")
                + $"\" /><WebServer><Port>{FreePort()}</Port></WebServer></Configuration>");

            // GetUninitializedObject builds both objects without running their constructors; their
            // fields are then filled by name. Connections gets an empty list, and the licence is
            // stored both in the static _license field and in the service's _licenseChecker.
            LicenseChecker licence = (LicenseChecker)FormatterServices.GetUninitializedObject(typeof(LicenseChecker));
            Application app = (Application)FormatterServices.GetUninitializedObject(typeof(Application));
            typeof(Application).GetField("<Connections>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, new List<string>());
            typeof(LicenseChecker).GetField("_licenseApp", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(licence, app);
            // The static field is process-wide; Dispose sets it back to null.
            typeof(LicenseChecker).GetField("_license", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, licence);
            typeof(EmailArchiveImpl).GetField("_licenseChecker", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Service, licence);
            // Each step is looked up as a private instance method and invoked in this list's
            // order, config first. A step with parameters gets ServiceMode.None as its single
            // argument. A misspelled name makes GetMethod return null, so the constructor throws.
            foreach (string step in new[] { "InitializeConfig", "InitializeWebServer", "InitializeQueues", "InitializeCache", "InitializeDatabase",
                "InitializeEmailChecker", "InitializeEmailImporter", "InitializeSmtp", "InitializeMonitor", "InitializeImap",
                "InitializePostProcessor", "InitializeTaskScheduler" })
            {
                MethodInfo method = typeof(EmailArchiveImpl).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance);
                method.Invoke(Service, method.GetParameters().Length == 0 ? null : new object[] { ServiceMode.None });
            }
        }

        /// <summary>
        /// "srv" matches the Server each profile's RepositorySettings names.
        /// </summary>
        public string RepositoryFolder(string name) => Path.Combine(Dir, "repos", "srv", name);

        /// <summary>
        /// Writes the tab-separated files of a repository: the current user, Sender and Subject
        /// string fields of lengths 100 and 200, an Email template of both, an Archived tag and a
        /// DEFAULT volume. These are the names WriteProfile refers to.
        /// </summary>
        public void CreateRepository(string name)
        {
            string folder = RepositoryFolder(name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "users.txt"), Environment.UserName + "\t\n");
            // The Replace removes the space after the first line break, so Subject starts its own
            // line.
            File.WriteAllText(Path.Combine(folder, "fields.txt"), "Sender\tString\t100\n Subject\tString\t200\n".Replace("\n ", "\n"));
            File.WriteAllText(Path.Combine(folder, "templates.txt"), "Email\tSender|Subject\n");
            File.WriteAllText(Path.Combine(folder, "tags.txt"), "Archived\tArchived mail\t\n");
            File.WriteAllText(Path.Combine(folder, "volumes.txt"), "DEFAULT\n");
        }

        /// <summary>
        /// Builds a profile that routes mail for the given address into the repository. It uses one
        /// Contain rule on ruleKey, names documents by subject in a folder per sender, files
        /// attachments separately, and fills the fields and tag from mail tokens. The settings
        /// callback runs last, so it can override any of this before the profile is serialized.
        /// </summary>
        public string WriteProfile(string address, string repository, string ruleKey, string ruleValue, Action<ImportProfile> settings = null)
        {
            ImportProfile profile = new ImportProfile { ID = Guid.NewGuid().ToString(), Address = address };
            profile.RuleDef.Rules = new List<Rule> { new Rule { Key = ruleKey, Operator = "Contain", Value = new List<string> { ruleValue } } };
            profile.RepositorySettings = new RepositorySettingsDef { Server = "srv", Repository = repository };
            profile.DocumentSettings = new DocSettingsDef { DocName = "%(EmailSubject)", DocFolder = "\\Mail\\%(EmailSenderAddr)", DocVolume = "DEFAULT", DocTemplate = "Email" };
            profile.AttachmentSettings.AttachmentHandle = AttachmentHandling.FileSeperately;
            profile.FieldSettings.Add(new FieldSettingsDef { FieldName = "Sender", Values = new List<string> { "%(EmailSenderAddr)" } });
            profile.FieldSettings.Add(new FieldSettingsDef { FieldName = "Subject", Values = new List<string> { "%(EmailSubject)" } });
            profile.TagsSettings.Add(new TagSettingsDef { TagName = "Archived", Comment = "%(EmailSubject)" });
            settings?.Invoke(profile);
            // The profile ID keeps each file name unique inside the shared directory.
            string file = Path.Combine(LocalDirectoryUtil.GetProfilesDirectory(), "test-" + profile.ID + ".xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (FileStream stream = File.Create(file))
            {
                XmlFileStore.Serialize(profile, stream);
            }
            _profiles.Add(file);
            return file;
        }

        /// <summary>
        /// Binding to port 0 lets the system pick an unused port, which is read back before the
        /// listener stops so the service can bind it later.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// One SMTP conversation: the greeting, then one reply for each command.
        /// </summary>
        public List<string> Smtp(params string[] commands)
        {
            // Each reply is read before the next command is sent, so index 0 is the greeting and
            // index n answers commands[n-1].
            using (TcpClient client = new TcpClient("127.0.0.1", SmtpPort))
            {
                StreamReader reader = new StreamReader(client.GetStream());
                // SMTP lines end in CRLF, and AutoFlush sends each command before ReadLine waits
                // for the answer.
                StreamWriter writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true };
                List<string> replies = new List<string> { Reply(reader) };
                foreach (string command in commands)
                {
                    writer.WriteLine(command);
                    replies.Add(Reply(reader));
                }
                return replies;
            }
        }

        /// <summary>
        /// A fourth character of '-' marks a continuation line, e.g. "250-SIZE" then "250 OK". The
        /// loop reads until a line without it and returns that last line, or null when the stream
        /// closes. The length check keeps short lines like "OK" from indexing past their end.
        /// </summary>
        private static string Reply(StreamReader reader)
        {
            string line;
            do
            {
                line = reader.ReadLine();
            }
            while (line != null && line.Length > 3 && line[3] == '-');
            return line;
        }

        public List<string> Send(string to, string message)
        {
            // Seven replies: [0] greeting 220, [1] HELO, [2] MAIL, [3] RCPT, [4] DATA 354, [5] the
            // answer to the message, [6] QUIT 221. The appended CRLF and lone dot end the DATA
            // section.
            return Smtp("HELO client.test.example", "MAIL FROM:<sender@test.example>", $"RCPT TO:<{to}>", "DATA", message + "\r\n.", "QUIT");
        }

        /// <summary>
        /// extraHeaders sits right before the blank line that ends the headers, so it must end in
        /// CRLF itself. The empty default leaves just that blank line. Every call gets a fresh
        /// Message-ID.
        /// </summary>
        public static string Mail(string to, string subject, string extraHeaders = "", string body = "Hello.")
        {
            return $"From: Sender <sender@test.example>\r\nTo: <{to}>\r\nSubject: {subject}\r\nMessage-ID: <{Guid.NewGuid():N}@test.example>\r\n{extraHeaders}\r\n{body}";
        }

        /// <summary>
        /// The entry.xml of the document of that name in the repository, waiting for it to appear.
        /// </summary>
        public string WaitForDocument(string repository, string name, int seconds = 30)
        {
            // Polls four times a second for seconds*4 rounds, about 30 s by default, searching all
            // subfolders of root for a directory matching name, where * works as a wildcard
            // ("note*"). Null means nothing appeared in time.
            for (int i = 0; i < seconds * 4; i++)
            {
                // Rebuilt and checked each round, because root is absent until the repository
                // stores its first document.
                string root = Path.Combine(RepositoryFolder(repository), "root");
                string dir = Directory.Exists(root) ? Directory.GetDirectories(root, name, SearchOption.AllDirectories).FirstOrDefault() : null;
                if (dir != null && File.Exists(Path.Combine(dir, "entry.xml")))
                {
                    // Files written after entry.xml get another 500 ms before the caller reads
                    // them.
                    Thread.Sleep(500);
                    return dir;
                }
                Thread.Sleep(250);
            }
            return null;
        }

        /// <summary>
        /// The service is stopped first so the recursive delete of Dir comes after it; the profile
        /// files live outside Dir and are deleted on their own.
        /// </summary>
        public void Dispose()
        {
            Service.Dispose();
            typeof(LicenseChecker).GetField("_license", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            _profiles.ForEach(File.Delete);
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// The service's jobs through its own classes as EmailArchiveImpl joins them.
    /// </summary>
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture _service;

        public ServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void SmtpMailIsArchivedByTheProfileRulesWithTokensAndAttachment()
        {
            // "Lunch" does not contain "Invoice", yet SMTP accepts it with 250; the last assertion
            // shows it is not archived.
            Assert.StartsWith("250", _service.Send("archive@test.example", ServiceFixture.Mail("archive@test.example", "Lunch"))[5]);
            // A one-page PDF with one line of Helvetica text, the text later expected in the scan
            // document's 1.txt.
            PdfDocumentBuilder pdf = new PdfDocumentBuilder();
            pdf.AddPage(200, 200).AddText("pdf words", 12, new UglyToad.PdfPig.Core.PdfPoint(20, 100), pdf.AddStandard14Font(Standard14Font.Helvetica));
            string multipart = "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n";
            // Three parts under boundary b1: the plain body, a text attachment and the PDF in
            // base64, closed by --b1--.
            string body = "--b1\r\nContent-Type: text/plain\r\n\r\nSee attached.\r\n--b1\r\nContent-Type: text/plain; name=\"note.txt\"\r\n"
                + "Content-Disposition: attachment; filename=\"note.txt\"\r\n\r\nAttached note.\r\n--b1\r\nContent-Type: application/pdf; name=\"scan.pdf\"\r\n"
                + "Content-Disposition: attachment; filename=\"scan.pdf\"\r\nContent-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(pdf.Build()) + "\r\n--b1--";
            // The RCPT address is mixed case while the profile's is lowercase; the reply codes
            // below show it is still accepted.
            List<string> replies = _service.Send("Archive@Test.example", ServiceFixture.Mail("archive@test.example", "Invoice 42 (part 1/2)", multipart, body));
            Assert.Equal(new[] { "220", "250", "250", "250", "354", "250", "221" }, replies.Select(r => r.Substring(0, 3)));

            // "/" is a plain character of an entry name: one entry, kept on disk with "/" escaped.
            string doc = _service.WaitForDocument("Archive", "Invoice 42 (part 1%2F2)");
            Assert.NotNull(doc);
            // The parent folder is the sender address, from the profile's \Mail\%(EmailSenderAddr)
            // folder pattern.
            Assert.Equal("sender@test.example", Path.GetFileName(Path.GetDirectoryName(doc)));
            string entry = File.ReadAllText(Path.Combine(doc, "entry.xml"));
            Assert.Contains("Email", entry);
            // The Sender field value produced by %(EmailSenderAddr).
            Assert.Contains("<v>sender@test.example</v>", entry);
            Assert.Contains("Archived", entry);
            // Each attachment is found as a document of its own, named after the file, with its
            // extracted text in 1.txt.
            Assert.Contains("Attached note.", File.ReadAllText(Path.Combine(_service.WaitForDocument("Archive", "note*"), "1.txt")));
            Assert.Equal("pdf words", File.ReadAllText(Path.Combine(_service.WaitForDocument("Archive", "scan*"), "1.txt")));
            // A one-second wait, four polls, for the mail the rule did not match.
            Assert.Null(_service.WaitForDocument("Archive", "Lunch", 1));
        }

        [Fact]
        public void MailToAnUnroutedAddressOrTooLargeIsRefused()
        {
            // Index 3 is the RCPT reply; an address with no profile must get some 5xx code.
            Assert.StartsWith("5", _service.Smtp("HELO client.test.example", "MAIL FROM:<sender@test.example>", "RCPT TO:<nobody@test.example>")[3]);
            // 400 lines of 70 x's joined by CRLF: 400·70 + 399·2 = 28,798 body characters, past
            // the MaxEmailSize of 20000.
            string large = ServiceFixture.Mail("archive@test.example", "Invoice large", "", string.Join("\r\n", Enumerable.Repeat(new string('x', 70), 400)));
            Assert.StartsWith("5", _service.Send("archive@test.example", large)[5]);
        }

        [Fact]
        public void WebServerAnswersTheOAuthConnectionApi()
        {
            // Borrows a free port for the token endpoint the same way FreePort does.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string tokenEndpoint = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/token/";
            probe.Stop();
            // The HttpListener acts as the OAuth token endpoint, while HttpClient talks to the
            // service's embedded web server.
            using (HttpListener tokenServer = new HttpListener())
            using (HttpClient http = new HttpClient { BaseAddress = new Uri(EmailArchiveImpl.EmbeddedServer.BaseUrl + "/") })
            {
                tokenServer.Prefixes.Add(tokenEndpoint);
                tokenServer.Start();
                string form = null;
                // Answers one request: it keeps the posted form and replies with JSON holding at1,
                // rt1 and expires_in 3600.
                tokenServer.GetContextAsync().ContinueWith(task =>
                {
                    form = new StreamReader(task.Result.Request.InputStream).ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes("{\"access_token\":\"at1\",\"refresh_token\":\"rt1\",\"expires_in\":3600,\"token_type\":\"Bearer\"}");
                    task.Result.Response.ContentType = "application/json";
                    task.Result.Response.OutputStream.Write(answer, 0, answer.Length);
                    task.Result.Response.Close();
                });
                // Builds the connection JSON; only ClientId differs between the create (c1) and
                // the update (c2).
                Func<string, StringContent> json = clientId => new StringContent("{\"ProfileId\":\"p-web\",\"ClientId\":\"" + clientId + "\",\"Scope\":\"mail\","
                    + "\"AuthorizationEndpoint\":\"https://auth.test.example/authorize\",\"TokenEndpoint\":\"" + tokenEndpoint + "\"}", Encoding.UTF8, "application/json");
                // The POST response body serves as the connection id in every later URL.
                string id = http.PostAsync("api/OAuthConnection", json("c1")).Result.Content.ReadAsStringAsync().Result;
                Assert.Contains("\"ClientId\":\"c1\"", http.GetStringAsync("api/OAuthConnection/" + id).Result);
                Assert.Contains(id, http.GetStringAsync("api/OAuthConnection?profileId=p-web").Result);
                Assert.Contains("\"ClientId\":\"c2\"", http.PutAsync("api/OAuthConnection/" + id, json("c2")).Result.Content.ReadAsStringAsync().Result);
                string url = http.GetStringAsync("api/OAuthConnection/" + id + "/url").Result;
                Assert.StartsWith("https://auth.test.example/authorize?", url);
                // The state from the authorization URL is sent back with the code to the callback.
                // The assertion on form then shows the service posted code1 to the token endpoint.
                string state = Regex.Match(url, "[?&]state=([^&]+)").Groups[1].Value;
                http.GetStringAsync("api/OAuthConnectionCallback?code=code1&state=" + state).Wait();
                Assert.Contains("code=code1", form);
                // The stored tokens differ from at1 and rt1 but decrypt to them. expires_in 3600
                // puts the expiry more than 50 minutes ahead.
                OAuthConnection signedIn = DatabaseStore.Instance.GetOAuthConnection(id);
                Assert.Null(signedIn.Error);
                Assert.NotEqual("at1", signedIn.AccessToken);
                Assert.Equal("at1", new MessageSealerWrapper().DecryptText(signedIn.AccessToken));
                Assert.Equal("rt1", new MessageSealerWrapper().DecryptText(signedIn.RefreshToken));
                Assert.True(signedIn.ExpirationTime > DateTime.UtcNow.AddMinutes(50));
                // Delete answers 204, and a later read of the same id answers 404.
                Assert.Equal(HttpStatusCode.NoContent, http.DeleteAsync("api/OAuthConnection/" + id).Result.StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, http.GetAsync("api/OAuthConnection/" + id).Result.StatusCode);
                // The HTML page and the localized-string endpoint are served by the same web
                // server.
                Assert.Contains("<html", http.GetStringAsync("page/OAuthConnection").Result, StringComparison.OrdinalIgnoreCase);
                Assert.False(String.IsNullOrEmpty(http.GetStringAsync("strings/?key=OAuthCallback_Succeeded").Result));
            }
        }

        [Fact]
        public void FailedMailIsCachedAndRetriedByTheScheduler()
        {
            // later@ routes to repository Later, which does not exist yet; after 3 s the cache
            // must hold at least one Failed row.
            Assert.StartsWith("250", _service.Send("later@test.example", ServiceFixture.Mail("later@test.example", "Retried"))[5]);
            Thread.Sleep(3000);
            using (SQLiteConnection cache = new SQLiteConnection("Data Source=" + Path.Combine(_service.Dir, "cache.db")))
            {
                cache.Open();
                SQLiteCommand failed = new SQLiteCommand("select count(*) from eml_cache where type = @type", cache);
                failed.Parameters.AddWithValue("@type", (int)CacheEmlType.Failed);
                Assert.True((long)failed.ExecuteScalar() >= 1);
            }
            // The retry can only store the mail once this repository exists.
            _service.CreateRepository("Later");
            Thread.Sleep(61000);
            // The scheduler's OneMinuteElapsed handler is invoked through reflection, with null
            // sender and arguments, instead of waiting for its timer.
            object scheduler = typeof(EmailArchiveImpl).GetField("_taskScheduler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_service.Service);
            scheduler.GetType().GetMethod("OneMinuteElapsed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scheduler, new object[] { null, null });
            Assert.NotNull(_service.WaitForDocument("Later", "Retried"));
        }

        [Fact]
        public void PartialMessageIsReassembled()
        {
            // Both message/partial parts share this id and total=2. Part 1 carries the inner
            // message's headers and the first half of its body; part 2 carries the rest.
            string id = Guid.NewGuid().ToString("N");
            string inner = "Subject: Invoice parts\r\nContent-Type: text/plain\r\n\r\nFirst half, ";
            for (int number = 1; number <= 2; number++)
            {
                string part = $"From: <sender@test.example>\r\nTo: <archive@test.example>\r\nSubject: Invoice parts\r\nMIME-Version: 1.0\r\n"
                    + $"Content-Type: message/partial; id=\"{id}\"; number={number}; total=2\r\n\r\n" + (number == 1 ? inner : "second half.");
                Assert.StartsWith("250", _service.Send("archive@test.example", part)[5]);
            }
            // The reassembled message's electronic file must hold text that arrived only in part
            // 2.
            Assert.Contains("second half.", File.ReadAllText(Path.Combine(_service.WaitForDocument("Archive", "Invoice parts"), "electronic")));
        }

        [Fact]
        public void ProfileAddressesRouteToAccountAliases()
        {
            // ARCHIVE@ in upper case still verifies against the lowercase profile address, and the
            // account it returns loads the Archive profile. An unknown address gives false and a
            // null account.
            IStore store = new StoreFactory().CreateStore(StoreType.Xml);
            EmailRoutingValidator validator = new EmailRoutingValidator(store);
            Assert.True(validator.Verify("ARCHIVE@test.example", out string account));
            Assert.StartsWith("archiv~", account);
            Assert.Contains(store.LoadImportProfiles(account), p => p.RepositorySettings.Repository == "Archive");
            Assert.False(validator.Verify("nobody@test.example", out account));
            Assert.Null(account);
        }
    }

    /// <summary>
    /// The import rules that the profiles match mail with.
    /// </summary>
    public class RuleTests
    {
        private static LfMailInfo Info(string subject, string from)
        {
            // Parses raw header bytes into a message, so the rules see real From and Subject
            // values.
            return new LfMailInfo(LfMailMessageWrapper.CreateNew(Encoding.UTF8.GetBytes($"From: <{from}>\r\nTo: <a@test.example>\r\nSubject: {subject}\r\n\r\nx")).Mail);
        }

        [Fact]
        public void RuleGroupsCombineNegateAndNest()
        {
            // Key and operator are lowercase here while profiles use EmailSubject and Contain; the
            // first assertion shows they still match.
            Rule invoice = new Rule { Key = "emailsubject", Operator = "contain", Value = new List<string> { "Invoice" } };
            Rule vendor = new Rule { Key = "EmailFromAddr", Operator = "AnyIn", Value = new List<string> { "billing@vendor.example" } };
            EARuleDef both = new EARuleDef { IsConjunction = true, Rules = new List<Rule> { invoice, vendor } };
            Assert.True(ImportRuleUtils.MatchRuleGroup(both, Info("Invoice 7", "billing@vendor.example")));
            Assert.False(ImportRuleUtils.MatchRuleGroup(both, Info("Invoice 7", "other@vendor.example")));
            // Either the subject contains Invoice or the negated vendor group holds. "Hello" from
            // other@ passes through the negation, and from billing@ neither branch matches.
            EARuleDef either = new EARuleDef { IsConjunction = false, Rules = new List<Rule> { invoice }, RuleGroups = new List<EARuleDef> { new EARuleDef { IsNegated = true, Rules = new List<Rule> { vendor } } } };
            Assert.True(ImportRuleUtils.MatchRuleGroup(either, Info("Hello", "other@vendor.example")));
            Assert.False(ImportRuleUtils.MatchRuleGroup(either, Info("Hello", "billing@vendor.example")));
            // An empty group matches any mail; a rule on an unknown key fails validation.
            Assert.True(ImportRuleUtils.MatchRuleGroup(new EARuleDef(), Info("Anything", "x@y.example")));
            Assert.False(ImportRuleUtils.ValidateRuleGroup(new EARuleDef { Rules = new List<Rule> { new Rule { Key = "NoSuchHeader", Operator = "Equal" } } }));
        }
    }
}
