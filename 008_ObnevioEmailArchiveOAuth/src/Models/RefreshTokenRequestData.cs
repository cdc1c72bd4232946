namespace Obnevio.EmailArchive.OAuth.Models
{
    /// <summary>
    /// Grant data holding the refresh token to redeem.
    /// </summary>
    public class RefreshTokenRequestData : OAuthTokenRequestDataBase
    {
        internal override OAuthTokenGrantType GrantType => OAuthTokenGrantType.RefreshToken;

        /// <summary>
        /// Gets or sets the refresh token.
        /// </summary>
        /// <value>
        /// The refresh token.
        /// </value>
        public string RefreshToken { get; set; }
    }
}
