/*
 * Logs in to a cloud repository. GetCloudSession asks a login endpoint for a ticket using Basic
 * credentials, takes the SAML token from the ticket, and parses its role claims. It then picks the
 * first repository that grants session creation and opens a secure Session on that repository's
 * host. _ticket, _token and _roles are filled in that order by GetCloudSession, and ReadSAMLRoles
 * and GetAvailableRepository read them, so they depend on that call having run. Failures surface
 * as exceptions, with two server error codes mapped to resource messages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Obnevio.ImportAgent.Library;
using Obnevio.RepositoryAccess;
using Obnevio.HttpClient;

namespace Obnevio.ImportAgent.Library
{
    public class LFCloudDatabase
    {
        /// <summary>
        /// Passed to the Session as its application name.
        /// </summary>
        private string _appName;
        /// <summary>
        /// Host suffix; every use trims leading dots, so it gives the same host names with or
        /// without a leading dot.
        /// </summary>
        private string _domain;
        /// <summary>
        /// SAML token text from the ticket, parsed as XML by ReadSAMLRoles.
        /// </summary>
        private string _token;
        /// <summary>
        /// Rebuilt from scratch on each ReadSAMLRoles call.
        /// </summary>
        private List<LFSAMLRole> _roles;
        /// <summary>
        /// First repository granted session creation; joined with the domain to form the login
        /// host.
        /// </summary>
        private string _repositoryName;
        /// <summary>
        /// Kept from the login and passed to Session.LogIn as the credential.
        /// </summary>
        private CloudTicket _ticket;

        public LFCloudDatabase(string appName, string domain)
        { 
            _domain = domain;
            _appName = appName;
        }

        public Session GetCloudSession(string accountId, string userName, string password)
        {
            try
            {
                // A custom endpoint is always supplied here, built from the trimmed domain, so
                // GetTicket never uses its default-server branch on this path.
                _ticket = GetTicket(new CloudTicketRequestSettings
                {
                    AccountId = accountId,
                    UserName = userName,
                    Password = password,
                    CustomEndpoint = new System.Uri("https://acs." + _domain.TrimStart('.') + "/ACS"),
                });
            }
            catch(Exception e)
            {
                // X-Error-Code is in e.Data only when GetTicket copied it from a non-200 response
                // header. Code "2" maps to the wrong-information message and "8" to the
                // multi-factor message; no one-time password is sent from here.
                if(e.Data["X-Error-Code"] != null && e.Data["X-Error-Code"].Equals("2"))
                {
                    throw new Exception(Resource.Error_LoginDlg_CloudLoginWithWrongInformation);
                }
                else if (e.Data["X-Error-Code"] != null && e.Data["X-Error-Code"].Equals("8"))
                {
                    throw new Exception(Resource.Error_LoginDlg_CloudLoginWithMFA);
                }
                else 
                {
                    // Every other exception, including argument errors from GetTicket, propagates.
                    throw e;
                }
            }
            
            _token = _ticket.GetSamlToken();
            ReadSAMLRoles();
            string[] availableRepository = GetAvailableRepository();
            // GetAvailableRepository throws when no repository qualifies, so index 0 exists here.
            _repositoryName = availableRepository[0];
            //Login to Repository
            Session session = new Session();
            session.ApplicationName = _appName;
            session.IsSecure = true;
            // Login host is the repository name, a dot, then the domain without leading dots.
            session.LogIn(_repositoryName + "." + _domain.TrimStart('.'), _ticket);
            return session;
        }

        /// <summary>
        /// Get single use cloud ticket
        /// </summary>
        /// <param name="requestSettings">the cloud ticket request settings</param>
        /// <returns>The cloud ticket</returns>
        private static CloudTicket GetTicket(CloudTicketRequestSettings requestSettings)
        {
            if (requestSettings == null)
            {
                throw new ArgumentNullException("requestSettings");
            }

            // A null account ID is allowed and simply omitted from the query; characters that
            // would end or split the query string are rejected.
            if (requestSettings.AccountId != null && requestSettings.AccountId.IndexOfAny(new char[] { '?', '/', '%', '#' }) != -1)
            {
                throw new ArgumentException("A valid account ID was not specified.");
            }

            // The user name may not contain a colon, because Basic authentication separates user
            // and password at the first colon.
            if (string.IsNullOrEmpty(requestSettings.UserName) || requestSettings.UserName.IndexOf(":") != -1)
            {
                throw new ArgumentException("No valid user name specified.");
            }

            using (HttpConnection connection = new HttpConnection())
            {
                HttpUrl url;
                Uri audience;
                if (requestSettings.CustomEndpoint != null)
                {
                    // Only absolute http or https URLs are accepted; the scheme decides whether
                    // the connection is secure.
                    if (!requestSettings.CustomEndpoint.IsAbsoluteUri ||
                        (requestSettings.CustomEndpoint.Scheme != "https" && requestSettings.CustomEndpoint.Scheme != "http"))
                    {
                        throw new ArgumentException(
                            "The custom end-point is not a valid absolute URL.");
                    }

                    connection.IsSecure = (requestSettings.CustomEndpoint.Scheme == "https");
                    connection.Server = requestSettings.CustomEndpoint.Host;
                    connection.Port = requestSettings.CustomEndpoint.Port;
                    // A trailing slash is trimmed before appending, so "/ACS" and "/ACS/" both
                    // give "/ACS/login".
                    url = new HttpUrl(requestSettings.CustomEndpoint.AbsolutePath.TrimEnd('/') + "/login");
                    // The endpoint doubles as the audience the CloudTicket is built with.
                    audience = requestSettings.CustomEndpoint;
                }
                else
                {
                    connection.Server = "acs.obnevio.com";
                    connection.IsSecure = true;
                    url = new HttpUrl("/ACS/login");
                    audience = new Uri("https://acs.obnevio.com/ACS/", UriKind.Absolute);
                }

                // The file version of the running assembly goes into the User-Agent header.
                string versionTypeFVI = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

                string userAgent = "Obnevio Import Agent (" + versionTypeFVI + ")";
                connection.UserAgent = userAgent;

                if (requestSettings.AccountId != null)
                {
                    url.InsertQuery("customerID", requestSettings.AccountId);
                }

                if (!string.IsNullOrEmpty(requestSettings.OneTimePassword))
                {
                    url.InsertQuery("mfaCode", requestSettings.OneTimePassword);
                }

                // Credentials are sent as base64 of the UTF-8 text user name, colon, password.
                string authHeader = "Basic " +
                        Convert.ToBase64String(Encoding.UTF8.GetBytes(requestSettings.UserName + ":" + requestSettings.Password));

                using (HttpRequest request = connection.CreateRequest(url.ToUrlString()))
                {
                    request.Method = "POST";
                    request.Accept = "text/plain";
                    ((IDictionary<string, object>)request.Headers).Add("Authorization", authHeader);

                    if (!string.IsNullOrEmpty(requestSettings.ClientAddress))
                    {
                        ((IDictionary<string, object>)request.Headers).Add("X-Forwarded-For", requestSettings.ClientAddress);
                    }

                    using (HttpResponse response = request.SendRequest())
                    {
                        // Any status other than 200 becomes a CloudSessionException carrying the
                        // status and, when present, the request ID and error code in Data;
                        // GetCloudSession reads the error code.
                        if ((int)response.StatusCode != 200)
                        {
                            CloudSessionException ex = new CloudSessionException(
                                "Failed to retrieve SAML token from the provided session key.");
                            ex.Data.Add("StatusCode", response.StatusCode);
                            string headerValue;
                            if (response.Headers.TryGetValue("X-Request-Id", out headerValue))
                            {
                                ex.Data.Add("X-Request-Id", headerValue);
                            }

                            if (response.Headers.TryGetValue("X-Error-Code", out headerValue))
                            {
                                ex.Data.Add("X-Error-Code", headerValue);
                            }

                            throw ex;
                        }

                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            // The whole response body is the ticket XML.
                            string xml = reader.ReadToEnd();
                            return new CloudTicket(xml, audience);
                        }
                    }
                }
            }
        }

        private string[] GetAvailableRepository()
        {
            List<string> reposSession = new List<string>();
            // Collects the domain of every role named CreateSession, in the order the token lists
            // them.
            foreach (LFSAMLRole role in _roles)
            {
                if (role.Role == "CreateSession")
                {
                    reposSession.Add(role.RoleDomain);
                }
            }

            // With no session roles the error says either that no roles exist at all or lists
            // every role name, comma-separated.
            if (reposSession.Count == 0)
            {
                if (_roles.Count == 0)
                {
                    ThrowException("This account has not been granted login access to any repository.");
                }
                else
                {
                    StringBuilder rolesStrings = new StringBuilder(64);
                    foreach (LFSAMLRole role in _roles)
                    {
                        if (rolesStrings.Length > 0)
                        {
                            rolesStrings.Append(",");
                        }

                        rolesStrings.Append(role.Role);
                    }

                    ThrowException(
                        string.Format("This account has only been granted the following roles: {0}", rolesStrings.ToString()));
                }
                // ThrowException always throws, so this return is never reached.
                return new string[0];
            }

            return reposSession.ToArray();
        }

        private void ThrowException(string message)
        {
            throw new Exception(message);
        }

        #region SAML Content Function

        /// <summary>
        /// Retrieves the list of SAML roles from the SAML token.
        /// </summary>
        private void ReadSAMLRoles()
        {
            // Reset first so roles from an earlier token are not carried over.
            _roles = new List<LFSAMLRole>();
            
            byte[] roleContentBytes = System.Text.Encoding.UTF8.GetBytes(_token);
            using (XmlReader reader = XmlReader.Create(new MemoryStream(roleContentBytes)))
            {
                // Scans forward through every element named Attribute, wherever it sits in the
                // token.
                while (reader.ReadToFollowing("Attribute"))
                {
                    int attributeCount = reader.AttributeCount;
                    for (int i = 0; i < attributeCount; i++)
                    {
                        reader.MoveToAttribute(i);
                        // Only the attribute whose Name matches the role-claim identifier is read;
                        // other Attribute elements are skipped.
                        if (reader.LocalName == "Name" && reader.Value == "http://obnevio.com/identity/claims/catalyst/roles")
                        {
                            // Child nodes of the element have the same depth as its attributes, so
                            // the loop reads the children and stops at the element's end tag,
                            // which is one level shallower.
                            int depth = reader.Depth;
                            while (reader.Read() && reader.Depth >= depth)
                            {
                                LFSAMLRole parsedRole;
                                // Text of each AttributeValue child is parsed; values without a
                                // usable colon are skipped silently.
                                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "AttributeValue" && LFSAMLRole.TryParse(reader.ReadString(), out parsedRole))
                                {
                                    _roles.Add(parsedRole);
                                }
                            }

                            // Stops checking this element's attributes once the role claim has
                            // been read; the outer loop then seeks the next Attribute.
                            break;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds a relative URL with escaped query parameters
        /// </summary>
        [Serializable]
        internal sealed class HttpUrl
        {
            /// <summary>
            /// Holds the path followed by any query parameters appended so far.
            /// </summary>
            private StringBuilder urlBuilder = new StringBuilder(16);

            public bool InQuery { get; private set; }

            public HttpUrl(string path)
            {
                urlBuilder.Append(path);
                InQuery = false;
            }

            /// <summary>
            /// The first parameter is preceded by '?' and later ones by '&amp;'. Example:
            /// "/ACS/login" plus customerID "12.3" gives "/ACS/login?customerID=12%2e3".
            /// </summary>
            public void InsertQuery(string query, string condition)
            {
                if (InQuery)
                {
                    urlBuilder.Append("&");
                }
                else
                {
                    urlBuilder.Append("?");
                    InQuery = true;
                }

                // Dots are percent-encoded as well as the characters EscapeDataString already
                // escapes.
                urlBuilder.Append(Uri.EscapeDataString(query).Replace(".", "%2e"));
                // An empty value appends only the parameter name, with no '='.
                if (string.IsNullOrEmpty(condition))
                {
                    return;
                }

                urlBuilder.Append("=");
                urlBuilder.Append(Uri.EscapeDataString(condition).Replace(".", "%2e"));
            }

            public Uri ToUrlString()
            {
                // The result is relative; the connection supplies scheme, host and port.
                return new Uri(urlBuilder.ToString(), UriKind.Relative);
            }
        }

        private class LFSAMLRole
        {
            public string Role { get; set; }

            public string RoleDomain { get; set; }

            /// <summary>
            /// Splits at the first colon: "repo1:CreateSession" gives RoleDomain "repo1" and Role
            /// "CreateSession"; a value with no colon, or with a colon first or last, is rejected.
            /// </summary>
            public static bool TryParse(string roleValue, out LFSAMLRole role)
            {
                int indexOfColon = roleValue.IndexOf(':');
                if (indexOfColon <= 0 || indexOfColon >= roleValue.Length - 1)
                {
                    role = null;
                    return false;
                }

                role = new LFSAMLRole
                {
                    RoleDomain = roleValue.Substring(0, indexOfColon),
                    Role = roleValue.Substring(indexOfColon + 1),
                };

                return true;
            }
        }
    }
}
