using Obnevio.EmailArchive.Email;

namespace Obnevio.EmailArchive.Token
{
    /// <summary>
    /// Utility class to get token substitute value for email attachment
    /// </summary>
    public class EAMailAttachmentTokenSubstituterContext : IEATokenSubstituteContext
    {
        private LfAttachment _attachment;
        private IEATokenSubstituteContext _baseTokenSubstitute;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="attachment">LF email attscahment</param>
        /// <param name="tokenSubstituteContext">base token subsitute context</param>
        public EAMailAttachmentTokenSubstituterContext(LfAttachment attachment, IEATokenSubstituteContext tokenSubstituteContext)
        {
            _attachment = attachment;
            _baseTokenSubstitute = tokenSubstituteContext;
        }

        /// <summary>
        /// Returns a token for a particular EATokenType
        /// </summary>
        /// <param name="type">EATokenType</param>
        /// <param name="value">the value of the token</param>
        /// <returns>true if the provided type is valid</returns>
        public bool GetEATokenValue(EATokenType type, out object value)
        {
            // Only the attachment-name token is answered here. Every other token type goes to the
            // base context.
            if (type == EATokenType.EmailAttachmentName)
            {
                // A null or empty name is passed through unchanged as the value.
                if (string.IsNullOrEmpty(_attachment.Name))
                {
                    value = _attachment.Name;
                    return true;
                }
                string extension = System.IO.Path.GetExtension(_attachment.Name);
                string str = _attachment.Name;

                // Only the last extension is removed, so "a.tar.gz" becomes "a.tar". A name with
                // no extension is kept whole.
                if (extension?.Length > 0)
                {
                    str = str.Substring(0, str.Length - extension.Length);
                }
                value = str;

                return true;
            }
            return _baseTokenSubstitute.GetEATokenValue(type, out value);
        }
    }
}
