using System;

namespace Obnevio.EmailArchive.OAuth.Models
{
    /// <summary>
    /// Values are powers of two, but GetService matches each one on its own, so combined values are
    /// not supported.
    /// </summary>
    [Flags]
    enum OAuthTokenGrantType : uint
    {
        AuthCode = 1,
        ClientCredentials = 2,
        Password = 4,
        RefreshToken = 8
    }
}
