/*
 * Public entry point that picks a grant service from the request data's grant type and forwards
 * the call to it. Each call builds a new service around the given request data, so any state
 * between calls lives in that object. For the code flow, the same instance must go first to
 * GenerateOAuthUrl and then to GetOAuthToken. Grants without a user step throw
 * NotSupportedException from GenerateOAuthUrl.
 */
using Obnevio.EmailArchive.OAuth.Models;
using Obnevio.EmailArchive.OAuth.Services.Internal;
using System;
using System.Threading.Tasks;

namespace Obnevio.EmailArchive.OAuth.Services
{
    public class OAuthTokenGrantUtils
    {
        /// <summary>
        /// Generates the OAuth url for OAuth grant types that are user-interactive.
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        public static string GenerateOAuthUrl(OAuthTokenRequestDataBase requestData)
        {
            var service = GetService(requestData);
            var url = service.GenerateOAuthUrl();
            return url;
        }

        /// <summary>
        /// Get the OAuth tokens and token data.
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        public static async Task<OAuthTokenData> GetOAuthToken(OAuthTokenRequestDataBase requestData)
        {
            var service = GetService(requestData);
            var tokenData = await service.RequestOAuthToken();
            return tokenData;
        }

        private static ITokenGrantService GetService(OAuthTokenRequestDataBase requestData)
        {
            switch (requestData.GrantType)
            {
                case OAuthTokenGrantType.ClientCredentials:
                    return new ClientCredentialsTokenGrantService(requestData);
                case OAuthTokenGrantType.Password:
                    return new PasswordTokenGrantService(requestData);
                case OAuthTokenGrantType.RefreshToken:
                    return new RefreshTokenGrantService(requestData);
                case OAuthTokenGrantType.AuthCode:
                    return new AuthCodeTokenGrantService(requestData);
                default:
                    // Reached when GrantType matches none of the four cases, such as the base
                    // class default of zero or a combined flag value like 3.
                    throw new NotSupportedException();
            }
        }
    }
}
