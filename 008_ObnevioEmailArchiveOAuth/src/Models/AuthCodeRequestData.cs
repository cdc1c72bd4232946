namespace Obnevio.EmailArchive.OAuth.Models
{
    /// <summary>
    /// Read and written across both steps of the code flow; keep the same instance between building
    /// the URL and redeeming the code.
    /// </summary>
    public class AuthCodeRequestData : OAuthTokenRequestDataBase
    {
        internal override OAuthTokenGrantType GrantType => OAuthTokenGrantType.AuthCode;

        /// <summary>
        /// Gets or sets the authorize endpoint.
        /// </summary>
        /// <value>
        /// The authorize endpoint.
        /// </value>
        public string AuthorizeEndpoint { get; set; }
        /// <summary>
        /// Gets or sets the redirect URI.
        /// </summary>
        /// <value>
        /// The redirect URI.
        /// </value>
        public string RedirectURI { get; set; }
        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        public string User { get; set; }

        /// <summary>
        /// Gets or sets the callback URI.
        /// </summary>
        /// <value>
        /// The callback URI.
        /// </value>
        public string CallbackURI { get; set; }

        /// <summary>
        /// Gets or sets the intermediate state value used to protect against CSRF attacks.
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// Gets or sets the code verifier for PKCE, a random secret generated for a single OAuth session.
        /// </summary>
        public string CodeVerifier { get; set; }
    }
}
