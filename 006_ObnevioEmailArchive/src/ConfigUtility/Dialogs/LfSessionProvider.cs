extern alias EmailArchiveService;
using Obnevio.EmailArchive.ConfigUtility.Native;
using Obnevio.EmailArchive.Utils.ZalteNia;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils;
using Obnevio.RepositoryAccess;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Security.Principal;
using LicenseChecker = EmailArchiveService::Obnevio.EmailArchive.Utils.LicenseChecker;
using LFCloudDatabase = EmailArchiveService::Obnevio.EmailArchive.Utils.LFCloudDatabase;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs
{
    /// <summary>
    /// The class provides access to retrieving repository sessions
    /// </summary>
    public class LfSessionProvider
    {
        /// <summary>
        /// Static initializers run in textual order, so version is set before ApplicationName uses
        /// it.
        /// </summary>
        private static string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        private static string ApplicationName = "<APPLICATION_NAME_PREFIX>" + string.Format("Contoso Email Archiving Configuration Utility ({0})", version);

        /// <summary>
        /// This is the shared instance. The constructor is private, so every caller goes through
        /// this field.
        /// </summary>
        public static LfSessionProvider Instance = new LfSessionProvider();

        /// <summary>
        /// Suppress default constructor
        /// </summary>
        private LfSessionProvider()
        {

        }

        public Session GetSession(ImportProfile profile)
        {
            if (profile.RepositorySettings.IsCloud)
            {
                // Cloud profiles use the account id to choose the host, and the server settings
                // are ignored.
                return GetCloudSession(profile.RepositorySettings.CloudAccountId, profile.RepositorySettings.CloudUsername, profile.RepositorySettings.CloudRawPassword);
            }
            else
            {
                // An empty UserName turns on the windowsAuth flag, which leads to a login without
                // credentials.
                return GetSession(profile.RepositorySettings.Server, profile.RepositorySettings.Repository, profile.RepositorySettings.UseSSL,
                    string.IsNullOrEmpty(profile.RepositorySettings.UserName), profile.RepositorySettings.UserName, profile.RepositorySettings.RawPassword);
            }
        }

        public Session GetCloudSession(string accountId, string userName, string password)
        {
            LFCloudDatabase cloudDatabase = new LFCloudDatabase(ApplicationName, GetDefaultCloudHost(accountId));
            Session session = cloudDatabase.GetCloudSession(accountId, userName, password);

            // The license is checked only after the cloud login succeeds, because the serial comes
            // from the logged-in repository's server.
            string licServerSerial = session.Repository.GetServer().Serial;
            try
            {
                LicenseChecker.GetInstance().CheckConnectionFeature(licServerSerial);
            }
            catch (Exception e)
            {
                // A failed license check must not leave an open session behind, so it is logged
                // out before the exception is rethrown.
                if (session.IsConnected)
                {
                    session.LogOut();
                }
                session = null;
                throw e;
            }
            return session;
        }

        /// <summary>
        /// Gets the default cloud host based on account id.
        /// </summary>
        /// <returns></returns>
        public string GetDefaultCloudHost(string accountId)
        {
            // Integer division keeps the billions digit and above. For example, 2000000123 gives
            // 2, which is the Europe case, and any id below 1000000000 gives 0. Non-numeric text
            // makes Convert.ToInt64 throw FormatException.
            long cloudNumber = Convert.ToInt64(accountId) / 1000000000;

            switch (cloudNumber)
            {
                case 0: // United States
                    return "cloud-us.example";
                case 1: // Canada
                    return "cloud-ca.example";
                case 2: // Europe
                    return "cloud-eu.example";
                // Any other quotient, such as 3, falls back to the United States host.
                default: // Default to the United States host
                    return "cloud-us.example";
            }
        }

        public Session GetSession(string rawServerName, string repositoryName, bool useSSL, bool windowsAuth, string userName, string password)
        {
            string serverName;
            int? serverPort;
            Session session = new Session();
            try
            {
                // For example, "host:8080" gives "host" with port 8080, and "host" gives no port.
                GetLfServerName(rawServerName, out serverName, out serverPort);
                Server server = null;
                // An explicit port always wins. Without one, SSL uses 443, and otherwise the
                // Server constructor's own default applies.
                if (serverPort.HasValue)
                {
                    server = new Server(serverName, serverPort.Value, useSSL);
                }
                else if (useSSL)
                {
                    server = new Server(serverName, 443, useSSL);
                }
                else
                {
                    server = new Server(serverName);
                }

                //refresh server to check if serviceportal suffix and server name are valid
                server.Refresh();

                // check for connection feature
                string licServerSerial = server.Serial;
                // The license is checked before any login, so a server without the connection
                // feature never gets a session.
                LicenseChecker.GetInstance().CheckConnectionFeature(licServerSerial);

                RepositoryRegistration repo = new RepositoryRegistration(server, repositoryName);

                session = new Session();

                session.ApplicationName = ApplicationName;
                session.IsSecure = useSSL;
                // No credentials are passed in this branch. Only a non-empty user name with
                // windowsAuth off takes the credential path.
                if (windowsAuth || string.IsNullOrEmpty(userName))
                {
                    session.LogIn(repo);
                }
                else
                {
                    SessionLogin(session, repo, userName, password);
                }
                return session;
            }
            catch (Exception e)
            {
                if (session != null && session.IsConnected)
                {
                    // Logout errors are swallowed so that the original exception is the one
                    // rethrown.
                    try { session.LogOut(); }
                    catch { }
                    session = null;
                }
                session = null;
                throw e;
            }
        }

        private void SessionLogin(Session session, RepositoryRegistration repo, string userName, string pwd)
        {
            // A name such as "DOMAIN\name" splits into the domain at index 0 and the user at index
            // 1. Any further backslash segments are ignored.
            if (!string.IsNullOrEmpty(userName) && userName.Contains("\\"))
            {
                string[] user = userName.Split(new char[] { '\\' });
                WindowsImpersonationContext ctx = null;
                IntPtr tokenPtr = IntPtr.Zero;
                try
                {
                    // The login happens while impersonating that Windows account. The finally
                    // block then restores the identity and closes the token whether or not the
                    // login succeeded.
                    if (Impersonate(user[1], user[0], pwd, out ctx, out tokenPtr))
                    {
                        session.LogIn(repo);
                        return;
                    }
                    else
                    {
                        // This is raised when LogonUser rejects the credentials.
                        throw new AccessDeniedException(9010);
                    }
                }
                finally
                {
                    if (ctx != null)
                        ctx.Undo();
                    Methods.CloseHandle(tokenPtr);
                }
            }
            // Names without a backslash log in with repository credentials, and the sealed
            // password is decrypted only for this call.
            MessageSealerWrapper unsealer = new MessageSealerWrapper();
            session.LogIn(userName, unsealer.SafeDecryptText(pwd), repo);
        }

        private bool Impersonate(string user, string domain, string password, out WindowsImpersonationContext ctx, out IntPtr tokenPtr)
        {
            MessageSealerWrapper unsealer = new MessageSealerWrapper();
            // tokenPtr receives the logon token, and the caller must close it.
            bool status = Methods.LogonUser(user, domain, unsealer.SafeDecryptText(password), out tokenPtr);
            if (status)
            {
                ctx = WindowsIdentity.Impersonate(tokenPtr);
            }
            else
            {
                ctx = null;
            }
            return status;
        }

        private static void GetLfServerName(string name, out string serverName, out int? serverPort)
        {
            serverName = name;
            serverPort = null;
            // The last colon separates the port. The name is split only when it has a single
            // colon, or when that colon follows a ']'.
            int idx = name.LastIndexOf(':');
            if (idx != -1)
            {
                int ipv6end = name.IndexOf(']');
                // For example, "[::1]:443" gives "[::1]" and port 443. A bare "::1" is kept whole
                // with no port, and "host:abc" gives "host" with no port.
                if (name.IndexOf(':') == idx || (ipv6end != -1 && ipv6end < idx))
                {
                    //single ':' or in userinfo belongs to IPv6
                    serverName = name.Substring(0, idx);
                    int port;
                    if (int.TryParse(name.Substring(idx + 1), out port))
                    {
                        serverPort = port;
                    }
                }
            }
            IdnMapping idn = new IdnMapping();
            // A Unicode host becomes its ASCII (punycode) form. Invalid labels make GetAscii throw
            // ArgumentException, which the caller's catch rethrows.
            serverName = idn.GetAscii(serverName);
            return;
        }
    }
}
