/*
 * Gets tokens with the resource owner password grant. The user's name and password, the client id
 * and secret, and the scope are posted to the token endpoint, with the client secret in the form
 * body. No authorize URL exists for this grant, so GenerateOAuthUrl throws. An error response
 * becomes an OAuthException carrying the server's error code; otherwise the access token, refresh
 * token and lifetime are returned.
 */
using IdentityModel.Client;
using Obnevio.EmailArchive.OAuth.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obnevio.EmailArchive.OAuth.Services.Internal
{
    internal class PasswordTokenGrantService : ITokenGrantService
    {
        private readonly PasswordRequestData _requestData;
        internal PasswordTokenGrantService(OAuthTokenRequestDataBase requestData)
        {
            _requestData = requestData as PasswordRequestData;
        }

        public string GenerateOAuthUrl()
        {
            // There is no user-interactive step to build a URL for.
            throw new NotSupportedException();
        }

        public async Task<OAuthTokenData> RequestOAuthToken()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                var codeRequest = new PasswordTokenRequest
                {
                    Address = _requestData.TokenEndpoint,
                    ClientId = _requestData.ClientId,
                    ClientSecret = _requestData.ClientSecret,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    Scope = _requestData.Scope,

                    UserName = _requestData.Username,
                    Password = _requestData.Password
                };

                // A new HttpClient is made and disposed on each call.
                TokenResponse tokenResponse = await httpClient.RequestPasswordTokenAsync(codeRequest);

                if (tokenResponse.IsError)
                {
                    throw new OAuthException(tokenResponse.Error, tokenResponse.ErrorDescription);
                }

                // No identity token is copied into the result.
                var returnModel = new OAuthTokenData()
                {
                    AccessToken = tokenResponse.AccessToken,
                    RefreshToken = tokenResponse.RefreshToken,
                    ExpiresIn = tokenResponse.ExpiresIn
                };

                return returnModel;
            }
        }
    }
}
