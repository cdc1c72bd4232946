using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils.ZalteNia;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obnevio.EmailArchive.MicrosoftGraph
{
    /// <summary>
    /// EWS only supports OAuth 2.0 when using client credential flow. Thus, only
    /// users who created the Exchange account using client credential flow can authenticate
    /// using OAuth.
    /// </summary>
    public sealed class Office365OAuthProvider : IAccessTokenProvider
    {
        /// <summary>
        /// Settings are captured at construction; no token is requested until the first
        /// GetAccessToken call.
        /// </summary>
        string _clientId;
        string _clientSecret;
        string _tenantId;

        IConfidentialClientApplication _cca;
        AuthenticationResult _authResult;
        List<string> _ewsScopes;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="clientId">Client ID of the registered Azure app.</param>
        /// <param name="clientSecret">Secret of the registered Azure app.</param>
        /// <param name="tenantId">Tenant ID of the registered Azure app.</param>
        public Office365OAuthProvider(string clientId, string clientSecret, string tenantId)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            _tenantId = tenantId;
            _cca = null;
            _authResult = null;
            _ewsScopes = null;
        }

        /// <summary>
        /// Return an access token for the microsoft graph service
        /// </summary>
        /// <returns>The access token</returns>
        public async Task<string> GetAccessToken()
        {
            // The first call builds the client application and fetches a token; later calls reuse
            // the cached result until it expires.
            if (_authResult == null)
            {
                var messageSealerWrapper = new MessageSealerWrapper();

                // The stored secret is decrypted here, so the constructor must receive the sealed
                // form rather than plain text.
                var ccaOptions = new ConfidentialClientApplicationOptions
                {
                    ClientId = _clientId,
                    TenantId = _tenantId,
                    ClientSecret = messageSealerWrapper.SafeDecryptText(_clientSecret),
                    RedirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient",
                    Instance = Environment.GetEnvironmentVariable("OBNEVIO_OFFICE365_URL")
                };

                _cca = ConfidentialClientApplicationBuilder
                           .CreateWithApplicationOptions(ccaOptions)
                           .Build();

                // The ".default" scope asks for every application permission granted to the app,
                // which is the form the client credential flow accepts.
                _ewsScopes = new List<string>
                {
                    "https://graph.microsoft.com/.default"
                };

                // to improve performance only retrieve another access token when necessary
                _authResult = await _cca.AcquireTokenForClient(_ewsScopes).ExecuteAsync();
            }
            else
            {
                // A token is renewed only once the current time reaches its expiry; there is no
                // margin, so a token can expire while a request is still in flight.
                if (DateTime.Compare(DateTime.UtcNow, _authResult.ExpiresOn.UtcDateTime) >= 0)
                {
                    _authResult = await _cca.AcquireTokenForClient(_ewsScopes).ExecuteAsync();
                    return _authResult.AccessToken;
                }
            }

            return _authResult.AccessToken;
        }
    }
}
