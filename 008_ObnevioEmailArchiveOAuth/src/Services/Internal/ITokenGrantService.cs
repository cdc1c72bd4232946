/*
 * Contract each grant service meets: build an authorize URL, or fetch tokens.
 */
using Obnevio.EmailArchive.OAuth.Models;
using System;
using System.Threading.Tasks;

namespace Obnevio.EmailArchive.OAuth.Services.Internal
{
    internal interface ITokenGrantService
    {
        System.String GenerateOAuthUrl();
        Task<OAuthTokenData> RequestOAuthToken();
    }
}
