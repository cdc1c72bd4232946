/*
 * Makes random OAuth state values and PKCE verifier and challenge pairs for the authorization code
 * flow.
 */
using IdentityModel;
using System.Security.Cryptography;
using System.Text;

namespace Obnevio.EmailArchive.OAuth.Services.Internal
{
    class CryptoHelper
    {
        public static string CreateState(int length) => CryptoRandom.CreateUniqueId(length);

        /// <summary>
        /// The challenge is the SHA-256 hash of the verifier's UTF-8 bytes, Base64Url-encoded,
        /// which matches the S256 method sent with it; only the challenge goes into the authorize
        /// URL.
        /// </summary>
        public static Pkce CreatePkceData()
        {
            var pkce = new Pkce
            {
                CodeVerifier = CryptoRandom.CreateUniqueId(32)
            };

            using (var sha256 = SHA256.Create())
            {
                var challengeBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(pkce.CodeVerifier));
                pkce.CodeChallenge = Base64Url.Encode(challengeBytes);
            }

            return pkce;
        }

        internal class Pkce
        {
            public string CodeVerifier { get; set; }
            public string CodeChallenge { get; set; }
        }
    }
}
