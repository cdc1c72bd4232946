using System;

namespace Obnevio.EmailArchive.OAuth.Models
{
    /// <summary>
    /// An exception raised when an error is returned from OAuth.
    /// </summary>
    public class OAuthException : Exception
    {
        /// <summary>
        /// The message goes to Exception.Message, and code holds the OAuth error string.
        /// </summary>
        public OAuthException(string code, string message) : base(message)
        {
            ErrorCode = code;
        }

        public string ErrorCode { get; }
    }
}
