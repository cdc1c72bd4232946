namespace Obnevio.EmailArchive.OAuth.Models
{
    /// <summary>
    /// Grant data for sign-in with a username and password.
    /// </summary>
    public class PasswordRequestData : OAuthTokenRequestDataBase
    {
        internal override OAuthTokenGrantType GrantType => OAuthTokenGrantType.Password;

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password { get; set; }
    }
}
