using System.Collections.Generic;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// The imported documents.
    /// </summary>
    public class ImportedDocs
    {
        /// <summary>
        /// Gets or sets the mail id.
        /// </summary>
        public int MailId { get; set; }

        /// <summary>
        /// Gets or sets the attachment ids.
        /// </summary>
        public List<int> AttachmentIds { get; set; }

        /// <summary>
        /// Gets or sets the distribution link id.
        /// </summary>
        public int DistributionLinkId { get; set; }

        /// <summary>
        /// AttachmentIds starts as an empty list so callers can add ids without a null check.
        /// </summary>
        public ImportedDocs()
        {
            AttachmentIds = new List<int>();
        }
    }
}
