/*
 * Plain settable bundle of a repository's default email import folder, attachment handling and
 * whether fields apply to attachments.
 */
using Obnevio.EmailArchive.Models;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    public class RepositoryDefaultEmailSettings
    {
        public string ImportFolder { set; get; }
        public AttachmentHandling AttachmentHandling { set; get; }
        public bool ApplyFieldsToAttachments { get; set; }
    }
}
