/*
 * Exchanges a stored refresh token for new tokens at the token endpoint, sending the client id and
 * secret. Unlike the other grants, this one sets no credential style, so the library's default
 * applies, and it sends no scope. An error response becomes an OAuthException; otherwise the new
 * access token, refresh token and lifetime are returned.
 */
using IdentityModel.Client;
using Obnevio.EmailArchive.OAuth.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obnevio.EmailArchive.OAuth.Services.Internal
{
    internal class RefreshTokenGrantService: ITokenGrantService
    {
        private readonly RefreshTokenRequestData _requestData;
        internal RefreshTokenGrantService(OAuthTokenRequestDataBase requestData)
        {
            _requestData = requestData as RefreshTokenRequestData;
        }

        public string GenerateOAuthUrl()
        {
            // Refreshing needs no user step, so no authorize URL exists.
            throw new NotSupportedException();
        }

        public async Task<OAuthTokenData> RequestOAuthToken()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                var refreshTokenRequest = new RefreshTokenRequest
                {
                    Address = _requestData.TokenEndpoint,
                    ClientId = _requestData.ClientId,
                    ClientSecret = _requestData.ClientSecret,

                    RefreshToken = _requestData.RefreshToken
                };

                // A new HttpClient is created and disposed for each refresh.
                TokenResponse tokenResponse = await httpClient.RequestRefreshTokenAsync(refreshTokenRequest);

                if (tokenResponse.IsError)
                {
                    throw new OAuthException(tokenResponse.Error, tokenResponse.ErrorDescription);
                }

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
