/*
 * Keeps one repository session per import profile in a process-wide cache, so imports reuse
 * logged-in sessions. The static TryGetSession creates a cache entry on demand, and the entry logs
 * in lazily against a cloud resource, a cloud account or an on-premises server, depending on the
 * profile's settings. Callers mark an entry busy by setting its last-active time to 0, and idle by
 * setting a tick count. ClearInactiveSessions removes and logs out entries that have been idle
 * since a cutoff. The pool lock guards cache membership, while each entry's own lock guards its
 * login.
 */
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils;
using ZalteNia = Obnevio.EmailArchive.Utils.ZalteNia;
using Obnevio.RepositoryAccess;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Obnevio.EmailArchive
{
    public class ProfileSessionPool
    {
        private static readonly ProfileSessionPool Pool = new ProfileSessionPool();

        /// <summary>
        /// Makes lookup-and-mark and scan-and-remove atomic with respect to each other, so an entry
        /// cannot be removed between being fetched and being marked busy.
        /// </summary>
        private object _lockObj = new object();

        private ConcurrentDictionary<string, ProfileSession> _sessionCache;

        private ProfileSessionPool()
        {
            _sessionCache = new ConcurrentDictionary<string, ProfileSession>();
        }

        public static bool TryGetSession(ImportProfile profile, out Session session)
        {
            return Pool.TryGetProfileSession(profile, out session);
        }

        public static bool SetSessionLastActiveTime(string sessionKey, long activeTime)
        {
            return Pool.SetProfileSessionLastActiveTime(sessionKey, activeTime);
        }

        /// <summary>
        /// Returns false for a null or empty key, an unknown profile id or a null entry. Otherwise
        /// it overwrites the time, where 0 marks the entry busy.
        /// </summary>
        private bool SetProfileSessionLastActiveTime(string sessionKey, long activeTime)
        {
            if(string.IsNullOrEmpty(sessionKey))
            {
                return false;
            }
            lock (_lockObj)
            {
                if(_sessionCache.TryGetValue(sessionKey, out ProfileSession profileSession))
                {
                    if(profileSession != null)
                    {
                        profileSession.LastActiveTime = activeTime;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        // Active session for specific user
        // Cache session for future usage
        private bool TryGetProfileSession(ImportProfile profile, out Session session)
        {
            ProfileSession profileSession = null;
            lock (_lockObj)
            {
                // Entries are keyed by profile ID and only created here; logging in happens later,
                // in ProfileSession.TryGetSession.
                profileSession = _sessionCache.GetOrAdd(profile.ID, (v) =>
                {
                    return new ProfileSession(profile.ID);
                });
                // ProfileSession takes some time to setup and maybe removed by the GC thread
                profileSession.LastActiveTime = 0;
            }
            // Login runs outside the pool lock, so a slow connection for one profile does not
            // block other profiles. The entry's own lock serializes concurrent logins for the same
            // profile.
            var ret = profileSession.TryGetSession(profile, out session);
            // Stamped with the current time whether or not login succeeded, which leaves the entry
            // eligible for cleanup until a caller sets the time back to 0.
            profileSession.LastActiveTime = DateTime.UtcNow.Ticks;
            return ret;
        }

        /// <summary>
        /// timeStamp is a cutoff: an entry whose last-active ticks are positive and at or before it
        /// is removed. With a cutoff of now minus 30 minutes, an entry last active 40 minutes ago
        /// is removed, one active 10 minutes ago stays, and one at 0 is busy and is kept.
        /// </summary>
        private void ClearInactiveProfileSession(DateTime timeStamp)
        {
            List<ProfileSession> sessionsToClear = new List<ProfileSession>();
            lock (_lockObj)
            {
                // Keys returns a snapshot, so TryRemove inside the loop does not disturb the
                // iteration.
                foreach (var key in _sessionCache.Keys)
                {
                    var curSession = _sessionCache[key];
                    if(curSession.LastActiveTime > 0)
                    {
                        if(timeStamp.Ticks >= curSession.LastActiveTime)
                        {
                            if(_sessionCache.TryRemove(key, out curSession))
                            {
                                sessionsToClear.Add(curSession);
                            }
                        }
                    }
                }
            }
            // Logouts run after the lock is released, so slow logouts do not hold up lookups.
            // Exceptions from Dispose are dropped, so one failure does not stop the remaining
            // logouts.
            foreach(var session in sessionsToClear)
            {
                try
                {
                    session.Dispose();
                }
                catch { }
            }
        }

        public static void ClearInactiveSessions(DateTime timestamp)
        {
            Pool.ClearInactiveProfileSession(timestamp);
        }

        /// <summary>
        /// Holds a profile's single cached session, which is returned to every caller once created
        /// until Dispose. A failed attempt leaves it null, so the next call tries again.
        /// </summary>
        private class ProfileSession : IDisposable
        {
            private Session _session;
            private bool _sessionCreationFailure;
            private long _lastActiveTime;
            private string _profileId;
            private object _sessionLock = new object();

            public ProfileSession(string profileId)
            {
                _lastActiveTime = DateTime.UtcNow.Ticks;
                _profileId = profileId;
            }


            /// <summary>
            /// Interlocked keeps the 64-bit reads and writes atomic even in 32-bit processes. This
            /// matters because workers and the cleanup timer touch the value without a shared lock.
            /// </summary>
            public long LastActiveTime
            {
                get
                {
                    return System.Threading.Interlocked.Read(ref _lastActiveTime);
                }
                set
                {
                    System.Threading.Interlocked.Exchange(ref _lastActiveTime, value);
                }
            }

            /// <summary>
            /// Picks the login route in priority order: cached session, cloud resource settings,
            /// cloud account settings, then the on-premises server. The lock serializes first-time
            /// logins for one profile.
            /// </summary>
            public bool TryGetSession(ImportProfile profile, out Session session)
            {
                lock (_sessionLock)
                {
                    if (_sessionCreationFailure)
                    {
                        session = null;
                        return false;
                    }
                    if (_session != null)
                    {
                        session = _session;
                        return true;
                    }
                    if (profile.CloudRepositorySettings != null)
                    {
                        return TryGetSession(profile.CloudRepositorySettings, out session);
                    }

                    if (profile.RepositorySettings.IsCloud)
                    {
                        return TryGetCloudSession(profile.RepositorySettings, out session);
                    }
                    else
                    {
                        return TryGetSession(profile.RepositorySettings, out session);
                    }
                }
            }

            /// <summary>
            /// Integer-divides the numeric account id by 1,000,000,000 to pick a host. A result of
            /// 0 gives the first host, 1 the second and 2 the third; anything else, for example
            /// 3500000000 giving 3, falls back to the first host. A non-numeric id makes
            /// Convert.ToInt64 throw, which the caller's catch reports as a failed login.
            /// </summary>
            private string GetDefaultCloudHost(string accountId)
            {
                var accId = Convert.ToInt64(accountId);
                var regionPart = accId / 1000000000;
                if (regionPart == 0)
                {
                    return "region-us.example";
                }
                else if (regionPart == 1)
                {
                    return "region-ca.example";
                }
                else if (regionPart == 2)
                {
                    return "region-eu.example";
                }
                else
                {
                    return "region-us.example";
                }
            }

            private bool TryGetCloudSession(RepositorySettingsDef repository, out Session session)
            {
                try
                {
                    var cloudDatabase = new LFCloudDatabase(BuiltinConstant.ApplicationName, GetDefaultCloudHost(repository.CloudAccountId));
                    _session = cloudDatabase.GetCloudSession(repository.CloudAccountId, repository.CloudUsername, repository.CloudRawPassword);

                    // The license check runs on the live session. If it throws, the catch logs out
                    // the session that was just created.
                    string serialNo = _session.Repository.GetServer().Serial;
                    LicenseChecker.GetInstance().CheckConnectionFeature(serialNo);

                    session = _session;
                    Logging.LfEALogWrapper.SessionLogin(repository.Repository, repository.UserName, _profileId);
                    return true;
                }
                catch (Exception ex)
                {
                    Logging.LfEALogWrapper.SessionError(repository.Repository, repository.UserName, _profileId, ex);
                    // The failure path logs out any connected, half-made session and leaves
                    // _session null, so the cached entry retries the login on its next call.
                    if (_session != null && _session.IsConnected)
                    {
                        try
                        {
                            _session.LogOut();
                            Logging.LfEALogWrapper.SessionLogOut(repository.Repository, repository.UserName, _profileId);
                        }
                        catch (Exception ex2)
                        {
                            Logging.LfEALogWrapper.SessionError(repository.Repository, repository.UserName, _profileId, ex2);
                        }
                        _session = null;
                    }
                    _session = null;
                    session = null;
                    return false;
                }
            }

            private bool TryGetSession(CloudRepositorySettingsDef repository, out Session session)
            {
                try {
                    // Credentials are built from the resource id and application key. For example,
                    // resource id r1 with key k1 gives the user name !r1;k1.
                    string userName = GenerateUserName(repository.ResourceId, repository.ApplicationKey);
                    string password = DerivePassword(repository.ResourceId, repository.ApplicationKey, repository.SharedSecret);

                    var settings = new CloudTicketRequestSettings()
                    {
                        AccountId = repository.AccountId,
                        CustomEndpoint = new Uri(repository.AcsEndPoint),
                        UserName = userName,
                        Password = password
                    };
                    // Exchanges the derived credentials for a ticket at the configured endpoint. A
                    // malformed endpoint makes the Uri constructor throw into the catch below.
                    var ticket = CloudTicket.GetTicket(settings);

                    _session = Session.Create(repository.ResourceId, ticket);
                    session = _session;
                    Logging.LfEALogWrapper.SessionLogin(repository.ResourceId, "", _profileId);
                    return true;
                }
                catch (Exception ex)
                {
                    Logging.LfEALogWrapper.SessionError(repository.ResourceId, "", _profileId, ex);
                    if (_session != null && _session.IsConnected)
                    {
                        try
                        {
                            _session.LogOut();
                            Logging.LfEALogWrapper.SessionLogOut(repository.ResourceId, "", _profileId);
                        }
                        catch (Exception ex2)
                        {
                            Logging.LfEALogWrapper.SessionError(repository.ResourceId, "", _profileId, ex2);
                        }
                        _session = null;
                    }
                    _session = null;
                    session = null;
                    return false;
                }
            }

            private string GenerateUserName(string resourceID, string applicationKey)
            {
                return string.Format("!{0};{1}", resourceID, applicationKey);
            }

            /// <summary>
            /// Concatenates the resource id, shared secret and application key in that order,
            /// hashes the UTF-8 bytes with SHA-256 and returns the 32-byte digest as a 44-character
            /// Base64 string. Changing the order changes the password.
            /// </summary>
            private string DerivePassword(string resourceID, string applicationKey, string sharedSecret)
            {
                StringBuilder passwordString = new StringBuilder();
                passwordString.Append(resourceID);
                passwordString.Append(sharedSecret);
                passwordString.Append(applicationKey);

                using (var hash = SHA256.Create())
                {
                    return Convert.ToBase64String(hash.ComputeHash(Encoding.UTF8.GetBytes(passwordString.ToString())));
                }
            }

            private bool TryGetSession(RepositorySettingsDef repository, out Session session)
            {
                string name = repository.Server;
                try
                {
                    // The port comes from the server text when present. Otherwise SSL uses port
                    // 443 and plain connections use the Server default.
                    GetLfServerName(repository.Server, out name, out int? port);
                    Server server = null;
                    if (port != null)
                    {
                        server = new Server(name, port.Value, repository.UseSSL);
                    }
                    else if (repository.UseSSL)
                    {
                        server = new Server(name, 443, true);
                    }
                    else
                    {
                        server = new Server(name);
                    }
                    // Server details are fetched before login so the license check can read the
                    // serial number. If the check throws, no login is attempted.
                    server.Refresh();
                    string serialNo = server.Serial;
                    LicenseChecker.GetInstance().CheckConnectionFeature(serialNo);

                    var repo = new RepositoryRegistration(server, repository.Repository);

                    _session = new Session();
                    _session.ApplicationName = BuiltinConstant.ApplicationName;
                    _session.IsSecure = repository.UseSSL;
                    // With no user name, the login passes no credentials. Otherwise SessionLogin
                    // chooses between Windows impersonation and repository credentials.
                    if (string.IsNullOrEmpty(repository.UserName))
                    {
                        _session.LogIn(repo);
                    }
                    else
                    {
                        SessionLogin(_session, repo, repository.UserName, repository.RawPassword);
                    }
                    session = _session;
                    Logging.LfEALogWrapper.SessionLogin(repository.Repository, repository.UserName, _profileId);
                    return true;
                }
                catch (Exception ex)
                {
                    Logging.LfEALogWrapper.SessionError(repository.Repository, repository.UserName, _profileId, ex);
                    if (_session != null && _session.IsConnected)
                    {
                        try
                        {
                            _session.LogOut();
                            Logging.LfEALogWrapper.SessionLogOut(repository.Repository, repository.UserName, _profileId);
                        }
                        catch (Exception ex2)
                        {
                            Logging.LfEALogWrapper.SessionError(repository.Repository, repository.UserName, _profileId, ex2);
                        }
                        _session = null;
                    }
                    _session = null;
                    session = null;
                    return false;
                }
            }

            /// <summary>
            /// Splits an optional trailing port off the host text. A single colon splits, so
            /// host:8080 gives host and 8080. A bracketed address splits only on a colon after the
            /// bracket, so [::1]:80 gives [::1] and 80, while a bare ::1 is left whole. A
            /// non-numeric port, as in host:abc, keeps host and leaves the port null.
            /// </summary>
            private void GetLfServerName(string name, out string serverName, out int? serverPort)
            {
                serverName = name;
                serverPort = null;
                int index = name.LastIndexOf(':');
                if (index != -1)
                {
                    int index2 = name.IndexOf(']');
                    if (name.IndexOf(':') == index || (index2 != -1 && index2 < index))
                    {
                        serverName = name.Substring(0, index);
                        if (int.TryParse(name.Substring(index + 1), out int port))
                        {
                            serverPort = port;
                        }
                    }
                }
                // IdnMapping converts a Unicode host name to its ASCII Punycode form. It throws on
                // names it cannot map, and the caller's catch turns that into a failed login.
                var idnMapping = new System.Globalization.IdnMapping();
                serverName = idnMapping.GetAscii(serverName);
            }

            private void SessionLogin(Session session, RepositoryRegistration repo, string userName, string pwd)
            {
                if (!String.IsNullOrEmpty(userName) && userName.Contains("\\"))
                {
                    var domainUser = userName.Split('\\');
                    System.Security.Principal.WindowsImpersonationContext context = null;
                    IntPtr tokenPtr = IntPtr.Zero;
                    try
                    {
                        if (this.Impersonate(domainUser[1], domainUser[0], pwd, ref context, ref tokenPtr))
                        {
                            session.LogIn(repo);
                        }
                        else
                        {
                            throw new AccessDeniedException(9010);
                        }
                    }
                    finally
                    {
                        if (context != null)
                        {
                            context.Undo();
                        }
                        Methods.CloseHandle(tokenPtr);
                    }
                }
                else
                {
                    // Other names log in with repository credentials, using the stored password
                    // after it passes through DecryptText.
                    ZalteNia.MessageSealerWrapper decrypter = new ZalteNia.MessageSealerWrapper();
                    session.LogIn(userName, decrypter.DecryptText(pwd), repo);
                }
            }

            /// <summary>
            /// Calls Methods.LogonUser with the password from SafeDecryptText and, if that returns
            /// true, impersonates the token it produced. Both the token and the context go back by
            /// ref so SessionLogin can release them.
            /// </summary>
            private bool Impersonate(String user, String domain, String password,
                ref System.Security.Principal.WindowsImpersonationContext ctx, ref IntPtr tokenPtr)
            {
                ZalteNia.MessageSealerWrapper decrypter = new ZalteNia.MessageSealerWrapper();
                bool retVal = Methods.LogonUser(
                     user, domain, decrypter.SafeDecryptText(password),
                     out tokenPtr);
                if (retVal)
                {
                    ctx = System.Security.Principal.WindowsIdentity.Impersonate(tokenPtr);
                }
                return retVal;
            }

            /// <summary>
            /// Reads the repository and user names before logging out so the log entry can still
            /// name them. A logout failure is logged, and _session is cleared either way.
            /// </summary>
            public void Dispose()
            {
                if (_session != null)
                {
                    string server = _session.Repository.ServerName;
                    string repo = _session.Repository.Name;
                    string userName = _session.UserName;
                    try
                    {
                        _session.LogOut();
                        Logging.LfEALogWrapper.SessionLogOut(repo, userName, _profileId);
                    }
                    catch (Exception ex)
                    {
                        Logging.LfEALogWrapper.SessionError(repo, userName, _profileId, ex);
                    }
                    _session = null;
                }
            }
        }
    }
}
