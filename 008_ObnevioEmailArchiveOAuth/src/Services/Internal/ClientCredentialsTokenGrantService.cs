/*
 * Gets tokens with the client credentials grant, where no user takes part. The client id, secret
 * and scope from the request data are posted to the token endpoint, with the secret in the form
 * body. An error response becomes an OAuthException carrying the server's error code; otherwise
 * the tokens and lifetime are copied into OAuthTokenData.
 */
using IdentityModel.Client;
using Obnevio.EmailArchive.OAuth.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obnevio.EmailArchive.OAuth.Services.Internal
{
    internal class ClientCredentialsTokenGrantService : ITokenGrantService
    {
        private readonly ClientCredentialsRequestData _requestData;
        internal ClientCredentialsTokenGrantService(OAuthTokenRequestDataBase requestData)
        {
            _requestData = requestData as ClientCredentialsRequestData;
        }

        public string GenerateOAuthUrl()
        {
            // This grant has no authorize step, so there is no URL to build.
            throw new NotSupportedException();
        }

        public async Task<OAuthTokenData> RequestOAuthToken()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                var codeRequest = new ClientCredentialsTokenRequest
                {
                    Address = _requestData.TokenEndpoint,
                    ClientId = _requestData.ClientId,
                    ClientSecret = _requestData.ClientSecret,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    

                    Scope = _requestData.Scope
                };

                TokenResponse tokenResponse = await httpClient.RequestClientCredentialsTokenAsync(codeRequest);

                if (tokenResponse.IsError)
                {
                    throw new OAuthException(tokenResponse.Error, tokenResponse.ErrorDescription);
                }

                // No identity token is copied, unlike in the authorization code flow.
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
