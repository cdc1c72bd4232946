using System.Collections.Generic;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// The folder monitoring result.
    /// </summary>
    public class MailSearchResult
    {
        /// <summary>
        /// Gets or sets the email identifying number.
        /// </summary>
        public IEnumerable<string> Mails { get; set; }

        /// <summary>
        /// Gets or sets whether contain more emails to retrieve.
        /// </summary>
        public bool Continue { get; set; }
    }
}
