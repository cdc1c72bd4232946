namespace Obnevio.EmailArchive.OAuth.Models
{
    /// <summary>
    /// The internal GrantType picks the service, so new grant data must override it.
    /// </summary>
    public abstract class OAuthTokenRequestDataBase
    {
        /// <summary>
        /// /oauth/token endpoint to retrieve access token.
        /// </summary>
        public string TokenEndpoint { get; set; }
        /// <summary>
        /// Gets or sets the client identifier.
        /// </summary>
        /// <value>
        /// The client identifier.
        /// </value>
        public string ClientId { get; set; }
        /// <summary>
        /// Gets or sets the client secret.
        /// </summary>
        /// <value>
        /// The client secret.
        /// </value>
        public string ClientSecret { get; set; }
        /// <summary>
        /// Gets or sets the scope.
        /// </summary>
        /// <value>
        /// The scope.
        /// </value>
        public string Scope { get; set; }

        /// <summary>
        /// Zero unless overridden, and GetService rejects zero.
        /// </summary>
        internal virtual OAuthTokenGrantType GrantType { get; }
    }
}
