/*
 * Tests the OAuth token calls against an HttpListener on a free loopback port. The constructor
 * finds the port by opening and closing a TcpListener on port 0, starts the listener and runs
 * Serve in the background. Serve records each request's form body in _lastForm and answers with
 * _answer and _status, which a test can change before it calls. xUnit builds an instance per test,
 * so each test has its own listener and starts from the default successful token answer.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Obnevio.EmailArchive.OAuth.Models;
using Obnevio.EmailArchive.OAuth.Services;
using Xunit;

namespace EmailArchive.OAuth.Tests
{
    /// <summary>
    /// Runs each grant of OAuthTokenGrantUtils against a token endpoint served on 127.0.0.1.
    /// </summary>
    public class OAuthTokenGrantUtilsTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _endpoint;
        private NameValueCollection _lastForm;
        /// <summary>
        /// The default answer is a complete token response whose values the tests assert; for
        /// example, expires_in 3600 comes back as ExpiresIn.
        /// </summary>
        private string _answer = "{\"access_token\":\"at1\",\"refresh_token\":\"rt1\",\"expires_in\":3600,\"id_token\":\"it1\",\"token_type\":\"Bearer\"}";
        private int _status = 200;

        public OAuthTokenGrantUtilsTests()
        {
            // Port 0 makes the system pick a free port, which is read and then released so
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end with a slash.
            _endpoint = $"http://127.0.0.1:{port}/oauth/token/";
            _listener.Prefixes.Add(_endpoint);
            _listener.Start();
            // Not awaited, because Serve loops until the listener is closed.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose closes the listener, and returning here ends
                // the loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    // The posted body is form-urlencoded, so ParseQueryString splits it into the
                    // fields the tests check.
                    _lastForm = HttpUtility.ParseQueryString(reader.ReadToEnd());
                }
                byte[] body = Encoding.UTF8.GetBytes(_answer);
                // The status is set before the body is written, because the headers are sent with
                // the first write.
                context.Response.StatusCode = _status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        [Fact]
        public async Task ClientCredentialsPasswordAndRefreshGrantsPostTheirFormAndReturnTokens()
        {
            var clientCredentials = new ClientCredentialsRequestData { TokenEndpoint = _endpoint, ClientId = "c", ClientSecret = "s", Scope = "mail" };
            OAuthTokenData token = await OAuthTokenGrantUtils.GetOAuthToken(clientCredentials);
            // _lastForm holds only the most recent request, so each grant's form is checked before
            // the next call.
            Assert.Equal("client_credentials", _lastForm["grant_type"]);
            Assert.Equal("s", _lastForm["client_secret"]);
            Assert.Equal("mail", _lastForm["scope"]);
            Assert.Equal("at1", token.AccessToken);
            Assert.Equal(3600, token.ExpiresIn);

            var password = new PasswordRequestData { TokenEndpoint = _endpoint, ClientId = "c", Username = "u", Password = "p" };
            token = await OAuthTokenGrantUtils.GetOAuthToken(password);
            Assert.Equal("password", _lastForm["grant_type"]);
            Assert.Equal("u", _lastForm["username"]);
            Assert.Equal("p", _lastForm["password"]);
            Assert.Equal("rt1", token.RefreshToken);

            var refresh = new RefreshTokenRequestData { TokenEndpoint = _endpoint, ClientId = "c", RefreshToken = "old" };
            token = await OAuthTokenGrantUtils.GetOAuthToken(refresh);
            Assert.Equal("refresh_token", _lastForm["grant_type"]);
            Assert.Equal("old", _lastForm["refresh_token"]);
            Assert.Equal("at1", token.AccessToken);
        }

        [Fact]
        public async Task AuthCodeGrantBuildsPkceUrlThenRedeemsTheCodeOfTheCallback()
        {
            var request = new AuthCodeRequestData
            {
                TokenEndpoint = _endpoint, ClientId = "c", ClientSecret = "s", Scope = "mail",
                AuthorizeEndpoint = "https://login.example/authorize", RedirectURI = "http://127.0.0.1/callback", User = "me@example.com"
            };
            // The state in the URL must equal request.State, and the verifier posted later must
            // equal request.CodeVerifier; the URL carries only the S256 challenge made from that
            // verifier.
            string url = OAuthTokenGrantUtils.GenerateOAuthUrl(request);
            NameValueCollection query = HttpUtility.ParseQueryString(new Uri(url).Query);
            Assert.Equal("code", query["response_type"]);
            Assert.Equal("S256", query["code_challenge_method"]);
            Assert.False(string.IsNullOrEmpty(query["code_challenge"]));
            Assert.Equal(request.State, query["state"]);
            Assert.Equal("me@example.com", query["login_hint"]);

            // The callback carries the same state, escaped as a query value, so the state check
            // passes and the code abc is redeemed.
            request.CallbackURI = "http://127.0.0.1/callback?code=abc&state=" + Uri.EscapeDataString(request.State);
            OAuthTokenData token = await OAuthTokenGrantUtils.GetOAuthToken(request);
            Assert.Equal("authorization_code", _lastForm["grant_type"]);
            Assert.Equal("abc", _lastForm["code"]);
            Assert.Equal(request.CodeVerifier, _lastForm["code_verifier"]);
            Assert.Equal("it1", token.IdentityToken);

            // A state that differs from request.State is refused with invalid_state.
            request.CallbackURI = "http://127.0.0.1/callback?code=abc&state=forged";
            var stateError = await Assert.ThrowsAsync<OAuthException>(() => OAuthTokenGrantUtils.GetOAuthToken(request));
            Assert.Equal("invalid_state", stateError.ErrorCode);
        }

        [Fact]
        public async Task ErrorAnswerOfTheEndpointComesBackAsOAuthException()
        {
            // Set before the call, so Serve answers this request with a 400 and an OAuth error
            // body.
            _status = 400;
            _answer = "{\"error\":\"invalid_client\",\"error_description\":\"bad secret\"}";
            var request = new ClientCredentialsRequestData { TokenEndpoint = _endpoint, ClientId = "c", ClientSecret = "wrong" };
            var error = await Assert.ThrowsAsync<OAuthException>(() => OAuthTokenGrantUtils.GetOAuthToken(request));
            Assert.Equal("invalid_client", error.ErrorCode);
            // The error field maps to ErrorCode, and error_description maps to the exception's
            // Message.
            Assert.Equal("bad secret", error.Message);
        }
    }
}
