// Stand-in for Obnevio.RepositoryAccess (the document repository client): servers, repositories, sessions and log-in.
// A server is a folder below OBNEVIO_REPOSITORY_ROOT, a repository a folder below it; users.txt lists who may log in.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Xml.Linq;
using Obnevio.RepositoryAccess.ClientManagement;

namespace Obnevio.RepositoryAccess
{
    /// <summary>
    /// A repository server: a folder below the repository root.
    /// </summary>
    public class Server
    {
        public Server(string name) : this(name, 0, false)
        {
        }

        public Server(string name, int port) : this(name, port, false)
        {
        }

        public Server(string name, int port, bool isConnectionSecure)
        {
            Name = name;
            IsConnectionSecure = isConnectionSecure;
        }

        public string Name { get; }
        public bool IsConnectionSecure { get; set; }

        /// <summary>
        /// The server's serial number, the text of serial.txt in its folder ("" when absent).
        /// </summary>
        public string Serial
        {
            get
            {
                string file = Path.Combine(Folder, "serial.txt");
                return File.Exists(file) ? File.ReadAllText(file).Trim() : "";
            }
        }

        internal string Folder
        {
            get { return RepositoryRoot.FindServer(Name) ?? throw new ObnevioRepositoryException("The server " + Name + " was not found.", 9001); }
        }

        /// <summary>
        /// Checks that the server is there.
        /// </summary>
        public void Refresh()
        {
            string folder = Folder;
        }

        public RepositoryRegistrationCollection GetRepositories()
        {
            return new RepositoryRegistrationCollection(Directory.GetDirectories(Folder).OrderBy(d => d, StringComparer.OrdinalIgnoreCase)
                .Select(d => new RepositoryRegistration(this, Path.GetFileName(d))).ToList());
        }

        public static ServerCollection GetAllServers()
        {
            string root = RepositoryRoot.Folder;
            IEnumerable<string> dirs = Directory.Exists(root) ? Directory.GetDirectories(root).OrderBy(d => d, StringComparer.OrdinalIgnoreCase) : Enumerable.Empty<string>();
            return new ServerCollection(dirs.Select(d => new Server(Path.GetFileName(d))).ToList());
        }

        public static RepositoryRegistrationCollection GetAllRepositories()
        {
            return new RepositoryRegistrationCollection(GetAllServers().SelectMany(s => s.GetRepositories()).ToList());
        }

        public static RepositoryRegistrationCollection GetAllRepositories(TimeSpan timeout)
        {
            return GetAllRepositories();
        }
    }

    /// <summary>
    /// The servers found below the repository root.
    /// </summary>
    public class ServerCollection : ReadOnlyCollection<Server>
    {
        internal ServerCollection(IList<Server> list) : base(list)
        {
        }
    }

    /// <summary>
    /// A repository on a server.
    /// </summary>
    public class RepositoryRegistration
    {
        private readonly Server _server;

        public RepositoryRegistration(Server server, string name)
        {
            _server = server;
            Name = name;
        }

        public RepositoryRegistration(string serverName, string name) : this(new Server(serverName), name)
        {
        }

        public string Name { get; }

        public string ServerName
        {
            get { return _server.Name; }
        }

        public Server GetServer()
        {
            return _server;
        }

        internal string Folder
        {
            get { return RepositoryRoot.FindChild(_server.Folder, Name) ?? throw new ObnevioRepositoryException("The repository " + Name + " was not found.", 9001); }
        }
    }

    /// <summary>
    /// Repositories of one or all servers.
    /// </summary>
    public class RepositoryRegistrationCollection : ReadOnlyCollection<RepositoryRegistration>
    {
        internal RepositoryRegistrationCollection(IList<RepositoryRegistration> list) : base(list)
        {
        }
    }

    /// <summary>
    /// A connection to one repository as one user.
    /// </summary>
    public class Session : ISession, IDisposable
    {
        private static int _lastId;

        public string ApplicationName { get; set; }
        public bool IsSecure { get; set; }
        public bool IsConnected { get; private set; }
        public int Id { get; private set; }
        public string UserName { get; private set; }
        public SecurityIdentifier UserIdentity { get; private set; }
        public RepositoryRegistration Repository { get; private set; }

        internal string Folder { get; private set; }

        /// <summary>
        /// Logs in as the user running this program (Windows authentication): the name must be in users.txt.
        /// </summary>
        public void LogIn(RepositoryRegistration repository)
        {
            Connect(repository, Environment.UserName, null);
        }

        public void LogIn(string userName, string password, RepositoryRegistration repository)
        {
            Connect(repository, userName, password ?? "");
        }

        /// <summary>
        /// Logs in to a cloud repository "repository.server" as the user the ticket names.
        /// </summary>
        public void LogIn(string repositoryHost, CloudTicket ticket)
        {
            int dot = repositoryHost.IndexOf('.');
            Connect(new RepositoryRegistration(repositoryHost.Substring(dot + 1), repositoryHost.Substring(0, dot)), ticket.UserName, null);
        }

        /// <summary>
        /// A session on the cloud repository with this id, on the server named by the ticket's end-point host.
        /// </summary>
        public static Session Create(string repositoryId, CloudTicket ticket)
        {
            Session session = new Session();
            session.Connect(new RepositoryRegistration(ticket.Audience.Host, repositoryId), ticket.UserName, null);
            return session;
        }

        private void Connect(RepositoryRegistration repository, string userName, string password)
        {
            string folder = repository.Folder;
            string[][] users = RepositoryStore.Read(folder, "users.txt");
            int index = Array.FindIndex(users, u => string.Equals(u[0], userName, StringComparison.OrdinalIgnoreCase));
            if (index < 0 || (password != null && RepositoryStore.Col(users[index], 1) != password))
            {
                throw new AccessDeniedException(9010);
            }
            Folder = folder;
            Repository = repository;
            UserName = users[index][0];
            UserIdentity = UserSid(index);
            Id = Interlocked.Increment(ref _lastId);
            IsConnected = true;
            RepositoryStore.Root(folder);
        }

        internal static SecurityIdentifier UserSid(int index)
        {
            return new SecurityIdentifier("S-1-5-21-0-0-0-" + (1000 + index));
        }

        internal void CheckConnected()
        {
            if (!IsConnected)
            {
                throw new ObnevioRepositoryException("The session is not logged in.", 9010);
            }
        }

        public void LogOut()
        {
            IsConnected = false;
            EntryInfo.ReleaseLocks(this);
        }

        public void Dispose()
        {
            if (IsConnected)
            {
                LogOut();
            }
        }

        public TagInfoReader EnumAuthorizedTags()
        {
            return new TagInfoReader(TagInfo.All(this));
        }
    }

    /// <summary>
    /// A single-use ticket for a cloud log-in: the token text the sign-in end-point returned.
    /// </summary>
    public class CloudTicket
    {
        private readonly string _token;

        public CloudTicket(string token, Uri audience)
        {
            _token = token;
            Audience = audience;
        }

        internal Uri Audience { get; }

        /// <summary>
        /// The user the token names (its NameID element), else the token text itself.
        /// </summary>
        internal string UserName
        {
            get
            {
                try
                {
                    XElement name = XElement.Parse(_token).DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == "NameID");
                    return name != null ? name.Value.Trim() : _token.Trim();
                }
                catch (System.Xml.XmlException)
                {
                    return _token.Trim();
                }
            }
        }

        public string GetSamlToken()
        {
            return _token;
        }

        /// <summary>
        /// Asks the end-point for a ticket: POST {end-point}/login with the user in Basic credentials.
        /// </summary>
        public static CloudTicket GetTicket(CloudTicketRequestSettings settings)
        {
            Uri endpoint = settings.CustomEndpoint ?? new Uri("https://acs.obnevio.com/ACS/");
            UriBuilder url = new UriBuilder(endpoint);
            url.Path = endpoint.AbsolutePath.TrimEnd('/') + "/login";
            if (settings.AccountId != null)
            {
                url.Query = "customerID=" + Uri.EscapeDataString(settings.AccountId);
            }
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url.Uri);
            request.Method = "POST";
            request.ContentLength = 0;
            request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(settings.UserName + ":" + settings.Password));
            try
            {
                using (System.Net.WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return new CloudTicket(reader.ReadToEnd(), endpoint);
                }
            }
            catch (System.Net.WebException e)
            {
                CloudSessionException error = new CloudSessionException("Failed to retrieve a cloud ticket: " + e.Message);
                if (e.Response != null && e.Response.Headers["X-Error-Code"] != null)
                {
                    error.Data.Add("X-Error-Code", e.Response.Headers["X-Error-Code"]);
                }
                throw error;
            }
        }
    }

    /// <summary>
    /// What a cloud ticket is asked for with.
    /// </summary>
    public class CloudTicketRequestSettings
    {
        public string AccountId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string OneTimePassword { get; set; }
        public string ClientAddress { get; set; }
        public Uri CustomEndpoint { get; set; }
    }

    /// <summary>
    /// Repository-wide settings (options.txt).
    /// </summary>
    public static class Repository
    {
        public static IndexConfiguration GetIndexConfiguration(Session session)
        {
            return new IndexConfiguration { WillAutoIndex = RepositoryOptions.GetOption("AutoIndex", session) == "true" };
        }
    }

    /// <summary>
    /// Whether the repository indexes text itself.
    /// </summary>
    public class IndexConfiguration
    {
        public bool WillAutoIndex { get; internal set; }
    }

    /// <summary>
    /// Named repository options, lines "name TAB value" of options.txt.
    /// </summary>
    public static class RepositoryOptions
    {
        public static string GetOption(string name, Session session)
        {
            session.CheckConnected();
            string[] option = RepositoryStore.Read(session.Folder, "options.txt").FirstOrDefault(o => string.Equals(o[0], name, StringComparison.OrdinalIgnoreCase));
            return option == null ? null : RepositoryStore.Col(option, 1);
        }
    }

    /// <summary>
    /// Attributes of users and of Everyone, lines "trustee TAB key TAB value" of attributes.txt.
    /// </summary>
    public static class Trustee
    {
        private const string Everyone = "S-1-1-0";

        public static TrusteeAttributeCollection GetAttributes(IdentityReference trustee, ISession session)
        {
            return GetAttributes(trustee, "", session);
        }

        /// <summary>
        /// The attributes whose key starts with the prefix (keys keep the prefix).
        /// </summary>
        public static TrusteeAttributeCollection GetAttributes(IdentityReference trustee, string prefix, ISession session)
        {
            Session s = (Session)session;
            s.CheckConnected();
            string name = trustee.Value == Everyone ? "Everyone" : null;
            string[][] users = RepositoryStore.Read(s.Folder, "users.txt");
            for (int i = 0; i < users.Length && name == null; i++)
            {
                if (Session.UserSid(i) == trustee)
                {
                    name = users[i][0];
                }
            }
            TrusteeAttributeCollection result = new TrusteeAttributeCollection(s.Folder, name, prefix);
            foreach (string[] a in RepositoryStore.Read(s.Folder, "attributes.txt"))
            {
                if (string.Equals(a[0], name, StringComparison.OrdinalIgnoreCase) && RepositoryStore.Col(a, 1).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    result[a[1]] = RepositoryStore.Col(a, 2);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Attribute keys and values of a trustee.
    /// </summary>
    public class TrusteeAttributeCollection : Dictionary<string, string>
    {
        private readonly string _folder;
        private readonly string _trustee;
        private readonly string _prefix;

        internal TrusteeAttributeCollection(string folder, string trustee, string prefix) : base(StringComparer.OrdinalIgnoreCase)
        {
            _folder = folder;
            _trustee = trustee;
            _prefix = prefix;
        }

        /// <summary>
        /// Writes these attributes back in place of the trustee's attributes with the same prefix.
        /// </summary>
        public void Save()
        {
            string file = Path.Combine(_folder, "attributes.txt");
            List<string> lines = File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
            lines.RemoveAll(l =>
            {
                string[] a = l.Split('\t');
                return string.Equals(a[0], _trustee, StringComparison.OrdinalIgnoreCase) && RepositoryStore.Col(a, 1).StartsWith(_prefix, StringComparison.OrdinalIgnoreCase);
            });
            lines.AddRange(this.Select(a => _trustee + "\t" + a.Key + "\t" + a.Value));
            File.WriteAllLines(file, lines);
        }
    }
}
