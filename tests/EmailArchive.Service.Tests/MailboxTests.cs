/*
 * Runs the service's mailbox polling against two local servers started as xUnit class fixtures.
 * One is a dovecot process configured from a generated file in a temporary directory. The other is
 * an HTTPS listener that answers the token call and the Graph mail calls from in-memory folder and
 * message lists. Each test writes a profile through ServiceFixture that points at one of these
 * servers, tells the service the profile was updated, then polls until the expected document
 * appears in the repository and the mail has moved to the expected folder. DovecotFixture's Place
 * and Mailboxes log in over plain IMAP to seed mail and count it. The HTTPS server's request
 * handler and the tests both lock that fixture object around its lists. Fixtures are shared by
 * every test in the class, so each test uses its own addresses, subjects or folders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using Newtonsoft.Json.Linq;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils;
using Obnevio.EmailArchive.Utils.ZalteNia;
using Xunit;

namespace EmailArchive.Service.Tests
{
    /// <summary>
    /// A throwaway dovecot IMAP server (Debian's dovecot-imapd) on 127.0.0.1: user "archive" logs in
    /// with a password (LOGIN/PLAIN only), user "gmail" only through XOAUTH2 with <see cref="Token"/>
    /// (a passwd-file passdb that checks the token as the password). Mail is kept in a temporary maildir.
    /// </summary>
    public sealed class DovecotFixture : IDisposable
    {
        /// <summary>
        /// Token is the password stored in the tokens file, so an XOAUTH2 log-in that presents it
        /// succeeds for the gmail user.
        /// </summary>
        public const string Password = "secret", Token = "ya29.gmail-access-token";
        /// <summary>
        /// An eight-character random suffix keeps each run's directory distinct; the path is also
        /// written into the generated dovecot config.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "dovecot-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public readonly int Port;
        private readonly Process _dovecot;

        public DovecotFixture()
        {
            // Fails at once with an install hint instead of timing out later.
            Assert.True(File.Exists("/usr/lib/dovecot/imap"), "dovecot-imapd is not installed (bash build.sh installs it).");
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A free port is found by binding port 0 and releasing it for dovecot's listener.
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Directory.CreateDirectory(Path.Combine(Dir, "mail"));
            // The mail directory is made world-writable because the userdb runs mail access as the
            // dovecot user, not as the test's user.
            Process.Start("chmod", "777 " + Path.Combine(Dir, "mail")).WaitForExit();
            File.WriteAllText(Path.Combine(Dir, "passwd"), "archive:{PLAIN}" + Password + "\n");
            File.WriteAllText(Path.Combine(Dir, "tokens"), "gmail:{PLAIN}" + Token + "\n");
            // In this verbatim interpolated string, doubled braces become the literal braces of
            // dovecot's config blocks, while {Dir} and {Port} are substituted. %u is dovecot's
            // user-name variable, so each user gets a maildir under mail/.
            File.WriteAllText(Path.Combine(Dir, "dovecot.conf"), $@"base_dir = {Dir}/run
state_dir = {Dir}/state
log_path = {Dir}/dovecot.log
protocols = imap
listen = 127.0.0.1
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login xoauth2
first_valid_uid = 0
mail_location = maildir:{Dir}/mail/%u
namespace inbox {{
  inbox = yes
  separator = /
}}
service imap-login {{
  inet_listener imap {{
    port = {Port}
  }}
  inet_listener imaps {{
    port = 0
  }}
}}
passdb {{
  driver = passwd-file
  args = {Dir}/passwd
  mechanisms = plain login
}}
passdb {{
  driver = passwd-file
  args = {Dir}/tokens
  mechanisms = xoauth2
}}
userdb {{
  driver = static
  args = uid=dovecot gid=dovecot home={Dir}/mail/%u
}}
");
            // -F keeps dovecot in the foreground, so this Process is the server itself and Dispose
            // can wait on it.
            _dovecot = Process.Start(new ProcessStartInfo("/usr/sbin/dovecot", $"-F -c {Dir}/dovecot.conf") { UseShellExecute = false });
            // Tries up to 40 times at 250 ms, about 10 seconds, and returns on the first
            // successful TCP connect; it stops early if dovecot has exited.
            for (int i = 0; i < 40 && !_dovecot.HasExited; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(250);
                }
            }
            // Reached on timeout or early exit; the log is included only if dovecot wrote one.
            Assert.Fail("dovecot did not start: " + (File.Exists(Path.Combine(Dir, "dovecot.log")) ? File.ReadAllText(Path.Combine(Dir, "dovecot.log")) : ""));
        }

        public ImapClient Login(string user)
        {
            ImapClient client = new ImapClient();
            // No TLS, which matches ssl = no and disable_plaintext_auth = no in the config.
            client.Connect("127.0.0.1", Port, SecureSocketOptions.None);
            if (user == "gmail")
            {
                // The gmail user's passdb accepts only xoauth2, so a password log-in would fail
                // for that user.
                client.Authenticate(new SaslMechanismOAuth2(user, Token));
            }
            else
            {
                client.Authenticate(user, Password);
            }
            return client;
        }

        /// <summary>
        /// Appends messages to a mailbox of the user, creating it if needed.
        /// </summary>
        public void Place(string user, string mailbox, params string[] messages)
        {
            using (ImapClient client = Login(user))
            {
                // Folders other than INBOX are created under the first personal namespace; the
                // true argument makes the new folder one that can hold messages.
                IMailFolder folder = mailbox == "INBOX" ? client.Inbox : client.GetFolder(client.PersonalNamespaces[0]).Create(mailbox, true);
                foreach (string message in messages)
                {
                    // Each message is parsed from its UTF-8 text before it is appended.
                    folder.Append(MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(message))));
                }
            }
        }

        /// <summary>
        /// The message count of each of the user's selectable mailboxes.
        /// </summary>
        public Dictionary<string, int> Mailboxes(string user)
        {
            using (ImapClient client = Login(user))
            {
                // Folders that do not exist or cannot be selected are left out. Keys are full
                // names such as INBOX/child, using the / separator from the config.
                return client.GetFolders(client.PersonalNamespaces[0]).Where(f => (f.Attributes & (FolderAttributes.NonExistent | FolderAttributes.NoSelect)) == 0)
                    .ToDictionary(f => f.FullName, f =>
                    {
                        // Status refreshes Count without opening the folder.
                        f.Status(StatusItems.Count);
                        return f.Count;
                    });
            }
        }

        public void Dispose()
        {
            // Asks dovecot to stop through its own command with the same config, then waits up to
            // 10 seconds before killing the foreground process.
            Process.Start("/usr/sbin/dovecot", $"-c {Dir}/dovecot.conf stop").WaitForExit();
            if (!_dovecot.WaitForExit(10000))
            {
                _dovecot.Kill();
            }
            // Deleted only after dovecot has exited, because the run, state and mail directories
            // live under Dir.
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// The Office 365 sign-in and mailbox stand-in that OBNEVIO_OFFICE365_URL points at: HTTPS on 127.0.0.1
    /// with a self-signed certificate that this test process trusts, the client-credentials token
    /// endpoint ({tenant}/oauth2/v2.0/token) and the Graph mail folder and message calls (v1.0/users/...)
    /// over an in-memory mailbox.
    /// </summary>
    public sealed class Office365StandIn : IDisposable
    {
        /// <summary>
        /// The token endpoint grants a token only for this client and secret. Graph calls must
        /// carry Bearer with Token and have User in the path.
        /// </summary>
        public const string User = "o365@test.example", Tenant = "tenant-1", ClientId = "client-1", Secret = "client-secret", Token = "graph-access-token";
        /// <summary>
        /// Starts with one top-level folder, Inbox, whose Id tests use as the Parent of the
        /// messages they seed.
        /// </summary>
        public readonly List<Item> Folders = new List<Item> { new Item { Id = "inbox-id", Name = "Inbox" } };
        public readonly List<Item> Messages = new List<Item>();
        /// <summary>
        /// Counts calls to the token endpoint, whether granted or not.
        /// </summary>
        public int TokenRequests;
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Generated once per instance; the same certificate serves TLS and is set as the trusted
        /// anchor.
        /// </summary>
        private readonly X509Certificate2 _certificate = SelfSigned();

        /// <summary>
        /// A folder (Parent null at the top) or a message (Parent is its folder).
        /// </summary>
        public sealed class Item
        {
            public string Id, Parent, Name, Mime;
            public bool Read;
        }

        public Office365StandIn()
        {
            _listener.Start();
            // Port 0 lets the system choose, and the actual port is read back from the bound
            // endpoint.
            Environment.SetEnvironmentVariable("OBNEVIO_OFFICE365_URL", "https://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port);
            Trust(new X509CertificateCollection { _certificate });
            // The accept loop runs on a background thread, so it does not keep the process alive.
            // Stopping the listener in Dispose makes AcceptTcpClient throw, and the loop returns.
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = _listener.AcceptTcpClient();
                    }
                    catch (SocketException)
                    {
                        return;
                    }
                    // Each connection is handled on the thread pool; with Connection: close, each
                    // connection carries one request.
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Counts messages whose Parent is the Id of the first folder with that name; an unknown
        /// name gives a null Id, which matches only messages with no folder.
        /// </summary>
        public int Count(string folderName) => Messages.Count(m => m.Parent == Folders.FirstOrDefault(f => f.Name == folderName)?.Id);

        private void Serve(TcpClient client)
        {
            using (client)
            using (SslStream ssl = new SslStream(client.GetStream()))
            {
                ssl.AuthenticateAsServer(_certificate);
                StreamReader reader = new StreamReader(ssl);
                // Splits the request line on spaces into method and target, so request[1] is the
                // path with its query.
                string[] request = reader.ReadLine().Split(' ');
                int length = 0;
                string authorization = null;
                // Headers are read up to the blank line; only Content-Length and Authorization are
                // kept.
                for (string line; (line = reader.ReadLine()) != "";)
                {
                    string[] header = line.Split(new[] { ':' }, 2);
                    if (header[0].Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    {
                        length = Int32.Parse(header[1]);
                    }
                    else if (header[0].Equals("Authorization", StringComparison.OrdinalIgnoreCase))
                    {
                        authorization = header[1].Trim();
                    }
                }
                char[] body = new char[length];
                // Read may return fewer characters than requested, so the loop keeps reading until
                // the buffer holds length characters.
                for (int read = 0; read < length; read += reader.Read(body, read, length - read))
                {
                }
                int status = 200;
                string type = "application/json", answer;
                // Answer reads and changes the shared folder and message lists, so it runs under
                // the same lock the tests take on this object.
                lock (this)
                {
                    answer = Answer(request[0], request[1], new string(body), authorization, ref status, ref type);
                }
                byte[] content = Encoding.UTF8.GetBytes(answer);
                // The exact Content-Length and Connection: close let the client read one response
                // and finish; the reason phrase is arbitrary.
                byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} X\r\nContent-Type: {type}\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n");
                ssl.Write(head.Concat(content).ToArray());
            }
        }

        private string Answer(string method, string target, string body, string authorization, ref int status, ref string type)
        {
            // Path segments after the leading slash, unescaped; for example,
            // /tenant-1/oauth2/v2.0/token gives tenant-1, oauth2, v2.0 and token.
            string[] path = target.Split('?')[0].Split('/').Skip(1).Select(Uri.UnescapeDataString).ToArray();
            // Query pairs are split on & and then on the first =, with keys and values unescaped;
            // with no ? the dictionary is empty.
            Dictionary<string, string> query = target.Contains("?") ? target.Split('?')[1].Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => Uri.UnescapeDataString(p[1])) : new Dictionary<string, string>();
            query.TryGetValue("$filter", out string filter);
            // Only bodies that start with { are parsed as JSON; the token request is form-encoded
            // and is matched as text.
            JObject json = body.StartsWith("{") ? JObject.Parse(body) : null;
            // Four segments, starting with the tenant and ending in token, identify the
            // client-credentials endpoint.
            if (path.Length == 4 && path[0] == Tenant && path[3] == "token")
            {
                TokenRequests++;
                // The form is checked by substring, so the order of the parameters does not
                // matter.
                bool granted = body.Contains("grant_type=client_credentials") && body.Contains("client_id=" + ClientId) && body.Contains("client_secret=" + Secret);
                status = granted ? 200 : 401;
                return granted ? "{\"token_type\":\"Bearer\",\"expires_in\":3600,\"access_token\":\"" + Token + "\"}" : "{\"error\":\"invalid_client\"}";
            }
            // Every other call needs the granted bearer token and a v1.0/users/{User}/... path
            // with at least four segments; anything else gets 401.
            if (authorization != "Bearer " + Token || path.Length < 4 || path[0] != "v1.0" || path[2] != User)
            {
                status = 401;
                return "{}";
            }
            // Drops v1.0, users and the user name, leaving for example mailFolders, or
            // mailFolders/{id}/childFolders, or messages/{id}/move.
            path = path.Skip(3).ToArray();
            // Lists or creates folders: top-level folders when the path is only mailFolders,
            // otherwise the children of path[1].
            if (path[0] == "mailFolders" && (path.Length == 1 || path[2] == "childFolders"))
            {
                string parent = path.Length == 1 ? null : path[1];
                if (method == "POST")
                {
                    Item folder = new Item { Id = Guid.NewGuid().ToString("N"), Parent = parent, Name = (string)json["displayName"] };
                    Folders.Add(folder);
                    status = 201;
                    return new JObject { ["id"] = folder.Id, ["displayName"] = folder.Name }.ToString();
                }
                // A displayName eq filter narrows the list to one name; doubled single quotes in
                // the OData literal are turned back into one quote.
                string name = filter == null ? null : Regex.Match(filter, "displayName eq '(.*)'").Groups[1].Value.Replace("''", "'");
                return new JObject { ["value"] = new JArray(Folders.Where(f => f.Parent == parent && (name == null || f.Name == name))
                    .Select(f => new JObject { ["id"] = f.Id, ["displayName"] = f.Name })) }.ToString();
            }
            // Any other mailFolders path lists the messages of folder path[1].
            if (path[0] == "mailFolders")
            {
                // An isRead ne true filter hides read messages. $top caps the count and must be
                // present, since it is parsed with no fallback.
                bool unreadOnly = filter != null && filter.Contains("isRead ne true");
                return new JObject { ["value"] = new JArray(Messages.Where(m => m.Parent == path[1] && !(unreadOnly && m.Read))
                    .Take(Int32.Parse(query["$top"])).Select(m => new JObject { ["id"] = m.Id })) }.ToString();
            }
            // On all remaining paths, path[1] is a message id.
            Item message = Messages.FirstOrDefault(m => m.Id == path[1]);
            if (message == null)
            {
                status = 404;
                return "{\"error\":{\"code\":\"ErrorItemNotFound\"}}";
            }
            // $value returns the raw MIME text with a message content type.
            if (path.Length == 3 && path[2] == "$value")
            {
                type = "message/rfc822";
                return message.Mime;
            }
            if (path.Length == 3 && path[2] == "move")
            {
                message.Parent = (string)json["destinationId"];
                // A move gives the message a new Id and returns it, so its old id then answers
                // 404.
                message.Id = Guid.NewGuid().ToString("N");
                status = 201;
            }
            else if (method == "DELETE")
            {
                Messages.Remove(message);
                status = 204;
                return "";
            }
            else if (method == "PATCH")
            {
                // PATCH sets Read when isRead is given and otherwise leaves it unchanged.
                message.Read = (bool?)json["isRead"] ?? message.Read;
            }
            return new JObject { ["id"] = message.Id }.ToString();
        }

        private static X509Certificate2 SelfSigned()
        {
            Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator generator = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            generator.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), 2048));
            Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair keys = generator.GenerateKeyPair();
            Org.BouncyCastle.X509.X509V3CertificateGenerator certificate = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            Org.BouncyCastle.Asn1.X509.X509Name name = new Org.BouncyCastle.Asn1.X509.X509Name("CN=127.0.0.1");
            certificate.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.One);
            certificate.SetIssuerDN(name);
            certificate.SetSubjectDN(name);
            certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificate.SetNotAfter(DateTime.UtcNow.AddDays(1));
            certificate.SetPublicKey(keys.Public);
            Org.BouncyCastle.Pkcs.Pkcs12Store store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new Org.BouncyCastle.Pkcs.AsymmetricKeyEntry(keys.Private), new[] { new Org.BouncyCastle.Pkcs.X509CertificateEntry(
                certificate.Generate(new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory("SHA256WithRSA", keys.Private))) });
            MemoryStream pfx = new MemoryStream();
            store.Save(pfx, "pfx".ToCharArray(), new Org.BouncyCastle.Security.SecureRandom());
            return new X509Certificate2(pfx.ToArray(), "pfx");
        }

        /// <summary>
        /// Under Mono, HttpClient (MSAL's and Graph's) checks server certificates in Mono's TLS layer,
        /// which takes no ServicePointManager callback: the stand-in's certificate becomes a trust anchor
        /// of Mono's default TLS settings for this process (null puts the system roots back).
        /// </summary>
        private static void Trust(X509CertificateCollection anchors)
        {
            Type settings = Type.GetType("Mono.Security.Interface.MonoTlsSettings, Mono.Security", true);
            // DefaultSettings is static, so TrustAnchors is set on one shared settings object for
            // the whole process.
            settings.GetProperty("TrustAnchors").SetValue(settings.GetProperty("DefaultSettings").GetValue(null), anchors);
        }

        public void Dispose()
        {
            // Stopping the listener ends the accept loop; the trust anchor and the URL variable
            // are then reset for the rest of the process.
            _listener.Stop();
            Trust(null);
            Environment.SetEnvironmentVariable("OBNEVIO_OFFICE365_URL", null);
        }
    }

    /// <summary>
    /// IMAP and Office 365 profiles as the service polls them (ImapInboxMonitor, ImapEmailSourceProvider,
    /// ImapPostProcessor): mail is moved to the working folder, archived, then moved to the processed or
    /// error folder or deleted.
    /// </summary>
    public class MailboxTests : IClassFixture<ServiceFixture>, IClassFixture<DovecotFixture>, IClassFixture<Office365StandIn>
    {
        private readonly ServiceFixture _service;
        private readonly DovecotFixture _dovecot;
        private readonly Office365StandIn _office;

        public MailboxTests(ServiceFixture service, DovecotFixture dovecot, Office365StandIn office)
        {
            _service = service;
            _dovecot = dovecot;
            _office = office;
        }

        /// <summary>
        /// Writes an IMAP profile through ServiceFixture, with subject as the EmailSubject value,
        /// then tells the service the profile file was updated so it starts polling.
        /// </summary>
        private void StartProfile(string address, string repository, string subject, string authType, string user, string monitorFolder, bool delete,
            Action<ImapServerSettingsDef> more = null)
        {
            string file = _service.WriteProfile(address, repository, "EmailSubject", subject, p =>
            {
                // A new UID for each profile, which also keys the OAuth connection record created
                // below.
                p.UID = Guid.NewGuid().ToString();
                p.EmailServerSettings.Protocol = EmailProtocol.IMAP;
                // Polls every 5000 ms; the password and, for Gmail, the access token are sealed
                // with MessageSealerWrapper as stored values.
                p.ImapServerSettings = new ImapServerSettingsDef { Server = "127.0.0.1", Port = _dovecot.Port, User = user, UseSSL = false, PollingInterval = 5000,
                    RawPassword = new MessageSealerWrapper().EncryptText(DovecotFixture.Password), ImapAuthType = authType, MonitorFolder = monitorFolder,
                    ProcessedFolder = "Processed", ErrorFolder = "Error", DeletePermanently = delete };
                // Lets a test change settings after the defaults are set, such as the processed
                // folder or the Office 365 client data.
                more?.Invoke(p.ImapServerSettings);
                // For GoogleOAuth2, the token comes from the OAuth connection record tied to the
                // profile's UID, which is given an expiry one hour ahead.
                if (authType == "GoogleOAuth2")
                {
                    OAuthConnectionUtils.CreateNewConnection(new OAuthConnection { ProfileId = p.UID, ClientId = "gmail-client",
                        AccessToken = new MessageSealerWrapper().EncryptText(DovecotFixture.Token), ExpirationTime = DateTime.UtcNow.AddHours(1) });
                }
            });
            _service.Service.OnUpdateProfileEvent(null, file);
        }

        private static bool WaitFor(Func<bool> done)
        {
            // Up to 120 tries at 500 ms, about a minute. The final done() is returned, so a
            // success on the last wait still counts.
            for (int i = 0; i < 120 && !done(); i++)
            {
                Thread.Sleep(500);
            }
            return done();
        }

        [Fact]
        public void ImapMailIsArchivedThenMovedToTheProcessedFolderAndFailedMailToTheErrorFolder()
        {
            // INBOX gets two messages for the Archive repository. Incoming gets one for a profile
            // whose repository is Missing, and the test expects that message to land in Error.
            _dovecot.Place("archive", "INBOX", ServiceFixture.Mail("imap@test.example", "Imap one"), ServiceFixture.Mail("imap@test.example", "Imap two"));
            _dovecot.Place("archive", "Incoming", ServiceFixture.Mail("broken@test.example", "Imap broken"));
            StartProfile("imap@test.example", "Archive", "Imap", "BasicAuth", "archive", "INBOX", false);
            StartProfile("broken@test.example", "Missing", "Imap", "BasicAuth", "archive", "Incoming", false);

            Assert.Contains("Subject: Imap one", File.ReadAllText(Path.Combine(_service.WaitForDocument("Archive", "Imap one"), "electronic")));
            Assert.NotNull(_service.WaitForDocument("Archive", "Imap two"));
            Assert.True(WaitFor(() =>
            {
                Dictionary<string, int> boxes = _dovecot.Mailboxes("archive");
                // Passes when Processed holds 2, Error holds 1 and both source folders are empty;
                // on failure, the message shows every mailbox count.
                return boxes.TryGetValue("Processed", out int processed) && processed == 2 && boxes.TryGetValue("Error", out int error) && error == 1
                    && boxes["INBOX"] == 0 && boxes["Incoming"] == 0;
            }), String.Join(", ", _dovecot.Mailboxes("archive")));
            // The working folder is created under INBOX and is expected to be empty once
            // processing ends.
            Assert.Equal(0, _dovecot.Mailboxes("archive")["INBOX/Obnevio Email Archive Service Working Folder"]);
            // The failed message produced no document in Archive.
            Assert.Null(_service.WaitForDocument("Archive", "Imap broken", 1));
        }

        [Fact]
        public void ImapProcessedFolderTokensAreResolvedForEachMessage()
        {
            // The token in ProcessedFolder is resolved from each message's subject; for example,
            // Tok one is moved to Done Tok one.
            StartProfile("tok@test.example", "Archive", "Tok", "BasicAuth", "archive", "Tokens", false, s => s.ProcessedFolder = "Done %(EmailSubject)");
            // Messages are placed one at a time and each is waited for, so each ends alone in its
            // own folder.
            foreach (string subject in new[] { "Tok one", "Tok two" })
            {
                _dovecot.Place("archive", "Tokens", ServiceFixture.Mail("tok@test.example", subject));
                Assert.True(WaitFor(() => _dovecot.Mailboxes("archive").TryGetValue("Done " + subject, out int moved) && moved == 1),
                    String.Join(", ", _dovecot.Mailboxes("archive")));
            }
        }

        [Fact]
        public void GmailProfileLogsInWithTheOAuthDatabaseTokenOverXOAuth2AndDeletesArchivedMail()
        {
            _dovecot.Place("gmail", "INBOX", ServiceFixture.Mail("gmail@test.example", "Gmail one"));
            // delete is true, so archived mail is removed instead of being moved.
            StartProfile("gmail@test.example", "Archive", "Gmail", "GoogleOAuth2", "gmail", "INBOX", true);

            Assert.NotNull(_service.WaitForDocument("Archive", "Gmail one"));
            Assert.True(WaitFor(() => _dovecot.Mailboxes("gmail").Values.Sum() == 0), String.Join(", ", _dovecot.Mailboxes("gmail")));
            // When deleting, no Processed folder is created.
            Assert.DoesNotContain("Processed", _dovecot.Mailboxes("gmail").Keys);
        }

        [Fact]
        public void Office365MailIsArchivedThroughGraphThenMovedToTheProcessedFolder()
        {
            // Locks the fixture object, which its request handler also locks, so seeding cannot
            // interleave with a request.
            lock (_office)
            {
                // The processed folder exists beforehand: the post processor's threads would each create it at once.
                _office.Folders.Add(new Office365StandIn.Item { Id = "processed-id", Name = "Processed" });
                // Seeded messages sit in the Inbox folder whose Id the fixture starts with.
                _office.Messages.Add(new Office365StandIn.Item { Id = "m1", Parent = "inbox-id", Mime = ServiceFixture.Mail(Office365StandIn.User, "Office one") });
                _office.Messages.Add(new Office365StandIn.Item { Id = "m2", Parent = "inbox-id", Mime = ServiceFixture.Mail(Office365StandIn.User, "Office two") });
            }
            // Office365OAuth2 profiles also need the client id, the tenant and the sealed secret
            // for the client-credentials grant.
            StartProfile(Office365StandIn.User, "Archive", "Office", "Office365OAuth2", Office365StandIn.User, "Inbox", false, s =>
            {
                s.ClientId = Office365StandIn.ClientId;
                s.TenantId = Office365StandIn.Tenant;
                s.RawClientSecret = new MessageSealerWrapper().EncryptText(Office365StandIn.Secret);
            });

            Assert.NotNull(_service.WaitForDocument("Archive", "Office one"));
            Assert.NotNull(_service.WaitForDocument("Archive", "Office two"));
            Assert.True(WaitFor(() =>
            {
                lock (_office)
                {
                    // Passes when both messages are in Processed and none are left in Inbox or the
                    // working folder.
                    return _office.Count("Processed") == 2 && _office.Count("Inbox") == 0 && _office.Count("Obnevio Email Archive Service Working Folder") == 0;
                }
            }), String.Join(", ", _office.Folders.Select(f => f.Name + "=" + f.Id + "<" + f.Parent)) + " | " + String.Join(", ", _office.Messages.Select(m => m.Id + "@" + m.Parent)));
            // Shows the service fetched its Graph token from the token endpoint.
            Assert.True(_office.TokenRequests > 0);
        }
    }
}
