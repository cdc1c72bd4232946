using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Store;
using Obnevio.EmailArchive.Utils.ZalteNia;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// The imap client factory.
    /// </summary>
    internal class ImapClientFactory : IImapClientFactory
    {
        /// <summary>
        /// Creates a new imap client struct- this is the default implementation of <see cref="IImapClientFactory.Create(string, int, string, string, bool, ImapAuthType, string, string, string)"/> for creating a imap client object.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="port">The port.</param>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        /// <param name="useSSL">The use Ssl.</param>
        /// <returns>An IImapProvider object. Could be either <see cref="WrappedImapClient"/> or <see cref="Office365MailProvider"/>.</returns>
        public IEmailProvider Create(string hostname, int port, string user, string password, bool useSSL, ImapAuthType authType = ImapAuthType.BasicAuth, string clientId = null, string clientSecret = null, string tenantId = null)
        {
            // Office 365 goes through Graph with client credentials; the password is not used or
            // decrypted on this path.
            if (authType == ImapAuthType.Office365OAuth2)
            {
                return new Office365MailProvider(user, clientId, clientSecret, tenantId);
            }

            // Basic auth uses LOGIN; Google OAuth2 uses XOAUTH2 over the same IMAP client.
            S22.Imap.AuthMethod authencationType = S22.Imap.AuthMethod.Login;
            if (authType == ImapAuthType.GoogleOAuth2)
            {
                authencationType = S22.Imap.AuthMethod.XOAuth2;
            }

            // decrypt password
            MessageSealerWrapper messageSealer = new MessageSealerWrapper();
            // The password is decrypted for both basic and Google auth, so an access token passed
            // in must also be in a form DecryptText accepts.
            string decrypted = messageSealer.DecryptText(password);
            return new WrappedImapClient(hostname, port, user, decrypted, useSSL, authencationType);
        }
    }
}
