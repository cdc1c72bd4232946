namespace Obnevio.EmailArchive.OAuth.Models
{
    /// <summary>
    /// Needs only the shared endpoint, client and scope fields.
    /// </summary>
    public class ClientCredentialsRequestData : OAuthTokenRequestDataBase
    {
        internal override OAuthTokenGrantType GrantType => OAuthTokenGrantType.ClientCredentials;
    }
}
