/*
 * Logs a user into the cloud service and opens a repository session from the result.
 * GetCloudSession sends Basic credentials to the ACS login endpoint through GetTicket and gets
 * back a SAML token wrapped in a CloudTicket. ReadSAMLRoles then parses that token's XML into
 * _roles, and GetAvailableRepository keeps the domains of "CreateSession" roles. The first of
 * those domains, joined with the configured domain, becomes the host the Session logs into. Within
 * one GetCloudSession call the fields are filled in a fixed order (_ticket, _token, _roles,
 * _repositoryName), because each later step reads what the earlier one stored. HttpUrl builds the
 * relative login path with escaped query arguments, and LFSAMLRole splits "domain:role" strings.
 */
using Obnevio.EmailArchive.Utils.ZalteNia;
using Obnevio.HttpClient;
using Obnevio.RepositoryAccess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Obnevio.EmailArchive.Utils
{
    /// <summary>
    /// Interact with Obnevio Cloud database.
    /// </summary>
    public class LFCloudDatabase
    {
        /// <summary>
        /// _appName is copied onto each Session that is created. _domain is the suffix for both the
        /// ACS host and the repository host; any leading dots are trimmed where it is used, so
        /// ".x.net" and "x.net" give the same host.
        /// </summary>
        private readonly string _appName;
        private readonly string _domain;

        /// <summary>
        /// These fields are set by GetCloudSession and overwritten on every call, so they describe
        /// the most recent login.
        /// </summary>
        private string _token;
        private List<LFSAMLRole> _roles;
        private string _repositoryName;
        private CloudTicket _ticket;

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="domain"></param>
        public LFCloudDatabase(string appName, string domain)
        {
            _domain = domain;
            _appName = appName;
        }

        /// <summary>
        /// Get Obnevio Cloud session and SAML roles
        /// </summary>
        public Session GetCloudSession(string accountId, string userName, string password)
        {
            try
            {
                // The password argument is passed through DecryptText, so callers supply it in
                // sealed form, not as plain text.
                var sealer = new MessageSealerWrapper();
                _ticket = GetTicket(new CloudTicketRequestSettings
                {
                    AccountId = accountId,
                    UserName = userName,
                    Password = sealer.DecryptText(password),
                    CustomEndpoint = new Uri("https://acs." + _domain.TrimStart('.') + "/ACS")
                });
            }
            catch (Exception ex)
            {
                // GetTicket copies the response's X-Error-Code header into ex.Data. The code "2"
                // is turned into a credentials message and "8" into a multi-factor message, while
                // any other failure is rethrown.
                if (ex.Data["X-Error-Code"] != null && ex.Data["X-Error-Code"].Equals("2"))
                {
                    throw new Exception("Invalid credentials.");
                }
                if (ex.Data["X-Error-Code"] != null && ex.Data["X-Error-Code"].Equals("8"))
                {
                    throw new Exception("Import Agent does not currently support Obnevio Cloud multi-factor authentication.");
                }
                else
                {

                    throw ex;
                }
            }
            // The order of these steps matters: ReadSAMLRoles parses _token, and
            // GetAvailableRepository reads the _roles list that it fills.
            _token = _ticket.GetSamlToken();
            ReadSAMLRoles();

            var availableRepos = GetAvailableRepository();
            // The first repository is chosen, and its position follows the order of the
            // AttributeValue elements in the token.
            _repositoryName = availableRepos[0];
            var session = new Session();
            session.ApplicationName = _appName;
            session.IsSecure = true;
            // For example, the repository "repo1" with the domain ".x.net" gives the host
            // "repo1.x.net".
            string url = _repositoryName + "." + _domain.TrimStart('.');
            session.LogIn(url, _ticket);
            return session;
        }

        /// <summary>
        /// Get the LF Cloud ticket.
        /// </summary>
        /// <param name="requestSettings"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        private static CloudTicket GetTicket(CloudTicketRequestSettings requestSettings)
        {
            if (requestSettings == null)
            {
                throw new ArgumentNullException(nameof(requestSettings));
            }
            // An account ID containing '?', '/', '%' or '#' is rejected, because it is inserted
            // into the login query string.
            if (requestSettings.AccountId != null && requestSettings.AccountId.IndexOfAny(new[] { '?', '/', '%', '#' }) != -1)
            {
                throw new ArgumentException("A valid account ID was not specified.");
            }
            // The user name cannot contain ':', because the Basic header joins the user name and
            // password with a colon.
            if (string.IsNullOrEmpty(requestSettings.UserName) || requestSettings.UserName.IndexOf(":") != -1)
            {
                throw new ArgumentException("No valid user name specified.");
            }
            using (var connection = new HttpConnection())
            {
                HttpUrl url;
                Uri endPoint;
                if (requestSettings.CustomEndpoint != null)
                {
                    // Only absolute http or https endpoints are accepted, and the scheme decides
                    // whether the connection is secure.
                    if (!requestSettings.CustomEndpoint.IsAbsoluteUri ||
                        (requestSettings.CustomEndpoint.Scheme != "https"
                        && requestSettings.CustomEndpoint.Scheme != "http"))
                    {
                        throw new ArgumentException("The custom end-point is not a valid absolute URL.");
                    }
                    connection.IsSecure = requestSettings.CustomEndpoint.Scheme == "https";
                    connection.Server = requestSettings.CustomEndpoint.Host;
                    connection.Port = requestSettings.CustomEndpoint.Port;
                    // Trailing slashes are trimmed, so both "/ACS/" and "/ACS" become
                    // "/ACS/login".
                    url = new HttpUrl(requestSettings.CustomEndpoint.AbsolutePath.TrimEnd(new char[] { '/' })
                        + "/login");
                    endPoint = requestSettings.CustomEndpoint;
                }
                else
                {
                    connection.Server = "acs.cloudservice.example";
                    connection.IsSecure = true;
                    url = new HttpUrl("/ACS/login");
                    endPoint = new Uri("https://acs.cloudservice.example/ACS/", UriKind.Absolute);
                }
                if (requestSettings.AccountId != null)
                {
                    url.InsertQuery("customerID", requestSettings.AccountId);
                }
                if (!string.IsNullOrEmpty(requestSettings.OneTimePassword))
                {
                    url.InsertQuery("mfaCode", requestSettings.OneTimePassword);
                }
                // The header value is "Basic " followed by the base64 encoding of the UTF-8 string
                // "user:password".
                string authorizationHeader = "Basic " + Convert.ToBase64String(
                        Encoding.UTF8.GetBytes(requestSettings.UserName + ":" + requestSettings.Password));
                using (var request = connection.CreateRequest(url.ToUrlString()))
                {
                    request.Method = "POST";
                    request.Accept = "text/plain";
                    ((IDictionary<string, object>)request.Headers).Add("Authorization", authorizationHeader);
                    if (!string.IsNullOrEmpty(requestSettings.ClientAddress))
                    {
                        ((IDictionary<string, object>)request.Headers).Add("X-Forwarded-For", requestSettings.ClientAddress);
                    }
                    using (HttpResponse response = request.SendRequest())
                    {
                        // Any status other than 200 throws a CloudSessionException. Its Data
                        // carries the status code and, when present, the request id and the error
                        // code that GetCloudSession inspects.
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            var exception = new CloudSessionException("Failed to retrieve SAML token from the provided session key.");
                            exception.Data.Add("StatusCode", response.StatusCode);
                            string header;
                            if (response.Headers.TryGetValue("X-Request-Id", out header))
                            {
                                exception.Data.Add("X-Request-Id", header);
                            }
                            if (response.Headers.TryGetValue("X-Error-Code", out header))
                            {
                                exception.Data.Add("X-Error-Code", header);
                            }
                            throw exception;
                        }
                        // The whole response body is read as the SAML token text and paired with
                        // the endpoint in a CloudTicket.
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            var token = reader.ReadToEnd();
                            return new CloudTicket(token, endPoint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the available repository that the user has login accesss to.
        /// </summary>
        /// <returns></returns>
        private string[] GetAvailableRepository()
        {
            var availableRepos = new List<string>();
            // Each role named "CreateSession" grants login to its RoleDomain, and duplicate
            // domains are kept as they appear.
            foreach (var role in _roles)
            {
                if (role.Role == "CreateSession")
                {
                    availableRepos.Add(role.RoleDomain);
                }
            }

            // When no login role exists, ThrowException throws. The message says the account has
            // no roles at all, or it lists the roles it does have.
            if (availableRepos.Count == 0)
            {
                if (_roles.Count == 0)
                {
                    ThrowException("This account has not been granted login access to any repository.");
                }
                else
                {
                    // For example, the roles "a:Read" and "b:Write" produce "Read,Write".
                    var roleBuilder = new StringBuilder(64);
                    foreach (var role in _roles)
                    {
                        if (roleBuilder.Length > 0)
                        {
                            roleBuilder.Append(",");
                        }
                        roleBuilder.Append(role.Role);
                    }
                    ThrowException($"This account has only been granted the following roles: {roleBuilder.ToString()}");
                }
                return new string[] { };
            }
            else
            {
                return availableRepos.ToArray();
            }
        }

        private void ThrowException(string message)
        {
            throw new Exception(message);
        }

        /// <summary>
        /// Read the SAML roles from the SAML token.
        /// </summary>
        private void ReadSAMLRoles()
        {
            _roles = new List<LFSAMLRole>();
            // The token is read as XML, and every Attribute element is checked for a Name
            // attribute equal to the roles claim URI.
            using (var reader = XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(_token))))
            {
                while (reader.ReadToFollowing("Attribute"))
                {
                    int count = reader.AttributeCount;
                    for (int i = 0; i < count; ++i)
                    {
                        reader.MoveToAttribute(i);
                        if (reader.LocalName == "Name" && reader.Value == "http://obnevio.com/identity/claims/catalyst/roles")
                        {
                            // The depth is taken while the reader is positioned on the attribute.
                            // The loop keeps reading nodes nested inside the Attribute element and
                            // stops at its end tag, where the depth drops below this value.
                            int depth = reader.Depth;
                            while (reader.Read() && reader.Depth >= depth)
                            {
                                // AttributeValue text that fails LFSAMLRole.TryParse is skipped
                                // without an error.
                                if (reader.NodeType == XmlNodeType.Element
                                    && reader.LocalName == "AttributeValue"
                                    && LFSAMLRole.TryParse(reader.ReadString(), out var role))
                                {
                                    _roles.Add(role);
                                }
                            }
                            // Once the roles attribute is found, the remaining attributes of that
                            // element are not examined.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Represents a URL for an HTTP request, which may be either relative or absolute, and which may contain
        /// query strings.
        /// </summary>
        [Serializable]
        internal sealed class HttpUrl
        {
            /// <summary>
            /// Whether we're already in the query section of the url.
            /// </summary>
            public bool InQuery { get; private set; }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="path"></param>
            public HttpUrl(string path)
            {
                _urlBuilder.Append(path);
                InQuery = false;
            }

            private bool variableinquery;
            /// <summary>
            /// The builder holds the path first, and query arguments are appended to it in the
            /// order they are inserted.
            /// </summary>
            private readonly StringBuilder _urlBuilder = new StringBuilder(16);
            private int _posOfVariableQuery = -1;

            /// <summary>
            /// Inserts the query argument into the url.
            /// </summary>
            /// <param name="query">The query argument</param>
            /// <param name="condition">The condition for the query argument. (optional)</param>
            public void InsertQuery(string query, string condition)
            {
                // The first argument is prefixed with '?' and every later one with '&'; InQuery
                // records which prefix comes next.
                if (InQuery)
                {
                    _urlBuilder.Append("&");
                }
                else
                {
                    _urlBuilder.Append("?");
                    InQuery = true;
                }
                // The key is data-escaped and then each '.' becomes "%2e", so "a.b" is written as
                // "a%2eb". The value is handled the same way.
                _urlBuilder.Append(Uri.EscapeDataString(query).Replace(".", "%2e"));

                // A null or empty condition leaves a bare key with no '=' after it.
                if (string.IsNullOrEmpty(condition))
                    return;

                _urlBuilder.Append("=");
                _urlBuilder.Append(Uri.EscapeDataString(condition).Replace(".", "%2e"));
            }

            /// <summary>
            /// Returns a relative URL representation of this URL.
            /// </summary>
            /// <returns></returns>
            public Uri ToUrlString()
            {
                // The result is a relative Uri, which GetTicket passes to CreateRequest on a
                // connection whose server and port are already set.
                return new Uri(_urlBuilder.ToString(), UriKind.Relative);
            }
        }

        private class LFSAMLRole
        {
            public static bool TryParse(string roleValue, out LFSAMLRole role)
            {
                // The value is split at the first colon, so "repo1:CreateSession" gives RoleDomain
                // "repo1" and Role "CreateSession". A colon that is missing (index -1), first or
                // last makes the parse fail, as with ":x" or "x:".
                var index = roleValue.IndexOf(':');
                if (index <= 0 || index >= (roleValue.Length - 1))
                {
                    role = null;
                    return false;
                }

                role = new LFSAMLRole()
                {
                    RoleDomain = roleValue.Substring(0, index),
                    Role = roleValue.Substring(index + 1)
                };
                return true;
            }

            public string Role { get; set; }

            public string RoleDomain { get; set; }
        }
    }
}
