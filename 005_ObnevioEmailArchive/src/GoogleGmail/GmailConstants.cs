/*
 * Holds the Google OAuth 2.0 authorization and token endpoints and the space-separated scope list
 * that the Gmail provider copies into each connection it builds.
 */
namespace Obnevio.EmailArchive.GoogleGmail
{
    internal static class GmailConstants
    {
        /// <summary>
        /// Scope details: https://developers.google.com/identity/protocols/oauth2/scopes#gmail
        /// </summary>
        public static string AuthorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth";
        public static string Scope = "https://mail.google.com openid email";
        public static string TokenEndpoint = "https://oauth2.googleapis.com/token";
    }
}
