/*
 * Builds an IEmailProvider from host, port and credentials. Auth type defaults to basic; OAuth
 * client id, secret and tenant default to null.
 */
using Obnevio.EmailArchive.Models;

namespace Obnevio.EmailArchive
{
    public interface IImapClientFactory
    {
        IEmailProvider Create(string hostname, int port, string user, string password, bool useSSL, ImapAuthType authType = ImapAuthType.BasicAuth, string clientId = null, string clientSecret = null, string tenantId = null);
    }
}
