/*
 * Runs the authorization code flow with PKCE in two calls that share one request object.
 * GenerateOAuthUrl makes a fresh state and code verifier, builds the authorize URL from them and
 * stores both on the request data. The caller then sends the user to that URL and puts the URL the
 * server redirected back to into CallbackURI. RequestOAuthToken parses that callback, checks its
 * state against the stored one and redeems the code with the stored verifier at the token
 * endpoint. Both calls must therefore see the same State and CodeVerifier.
 */
using IdentityModel;
using IdentityModel.Client;
using Obnevio.EmailArchive.OAuth.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obnevio.EmailArchive.OAuth.Services.Internal
{
    internal class AuthCodeTokenGrantService : ITokenGrantService
    {
        private readonly AuthCodeRequestData _requestData;
        public AuthCodeTokenGrantService(OAuthTokenRequestDataBase requestData)
        {
            // The 'as' cast gives null for any other request type; GetService routes here only
            // when GrantType is AuthCode, which AuthCodeRequestData reports.
            _requestData = requestData as AuthCodeRequestData;
        }

        public string GenerateOAuthUrl()
        {
            string redirectUri = _requestData.RedirectURI;
            var pkce = CryptoHelper.CreatePkceData();
            // A new random state is made for each URL, and RequestOAuthToken rejects any callback
            // whose state differs from it.
            var state = CryptoHelper.CreateState(16);

            string authorizeUrl = CreateAuthorizeUrl(state, pkce.CodeChallenge, redirectUri, _requestData.User);

            // Both values are stored for the token step; calling GenerateOAuthUrl again overwrites
            // them, so only the callback from the latest URL can be redeemed.
            _requestData.State = state;
            _requestData.CodeVerifier = pkce.CodeVerifier;

            return authorizeUrl;
        }

        public async Task<OAuthTokenData> RequestOAuthToken()
        {
            // AuthorizeResponse reads the code, state and any error from the callback URL.
            AuthorizeResponse authorizeResponse = new AuthorizeResponse(_requestData.CallbackURI);
            if (authorizeResponse.IsError)
            {
                throw new OAuthException(authorizeResponse.Error, authorizeResponse.ErrorDescription ?? "");
            }

            // A missing stored state also fails, so a callback cannot be redeemed before
            // GenerateOAuthUrl has run on this request data; the ordinal comparison means case
            // must match exactly.
            if (string.IsNullOrEmpty(_requestData.State) || !string.Equals(authorizeResponse.State, _requestData.State, StringComparison.Ordinal))
            {
                throw new OAuthException("invalid_state", "The state returned by the authorization server does not match the state of the request.");
            }

            // The redirect URI sent to the authorize endpoint is sent again here, along with the
            // verifier whose hash went out as code_challenge.
            TokenResponse tokenResponse = await RedeemCodeAsync(authorizeResponse.Code, _requestData.CodeVerifier, _requestData.RedirectURI);
            if (tokenResponse.IsError)
            {
                throw new OAuthException(tokenResponse.Error, tokenResponse.ErrorDescription);
            }

            return new OAuthTokenData()
            {
                AccessToken = tokenResponse.AccessToken,
                RefreshToken = tokenResponse.RefreshToken,
                ExpiresIn = tokenResponse.ExpiresIn,
                IdentityToken = tokenResponse.IdentityToken
            };
        }

        /// <summary>
        /// Builds the authorize query from the S256 PKCE challenge, state, client id, scope and
        /// redirect URI; login_hint carries the user, and prompt=consent asks the server to show
        /// the consent screen.
        /// </summary>
        private string CreateAuthorizeUrl(string state, string codeChallenge, string redirectUri, string user)
        {
            var scope = _requestData.Scope;

            var startUrlParameters = new Parameters
            {
                { "response_type", OidcConstants.ResponseTypes.Code },
                { "state", state },
                { "code_challenge", codeChallenge },
                { "code_challenge_method", OidcConstants.CodeChallengeMethods.Sha256 },
                { "client_id", _requestData.ClientId },
                { "scope", scope },
                { "redirect_uri", redirectUri },
                { "prompt", "consent" },
                { "login_hint", user }
            };

            string authorizeUrl = new RequestUrl(_requestData.AuthorizeEndpoint).Create(startUrlParameters);

            return authorizeUrl;
        }

        /// <summary>
        /// The client secret goes in the POST body, and a new HttpClient is created and disposed
        /// for each redemption.
        /// </summary>
        private async Task<TokenResponse> RedeemCodeAsync(string code, string codeVerifier, string redirectUri)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                var codeRequest = new AuthorizationCodeTokenRequest
                {
                    Address = _requestData.TokenEndpoint,
                    ClientId = _requestData.ClientId,
                    ClientSecret = _requestData.ClientSecret,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    Code = code,

                    RedirectUri = redirectUri,
                    CodeVerifier = codeVerifier
                };

                TokenResponse response = await httpClient.RequestAuthorizationCodeTokenAsync(codeRequest).ConfigureAwait(false);

                return response;
            }
        }
    }
}
