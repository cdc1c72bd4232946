/*
 * Supplies an access token string asynchronously for Microsoft Graph use.
 */
using Microsoft.Graph;
using System.Threading.Tasks;

namespace Obnevio.EmailArchive.MicrosoftGraph
{
    public interface IAccessTokenProvider
    {
        Task<string> GetAccessToken();
    }
}
