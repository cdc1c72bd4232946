/*
 * A WCF service that passes the existing and new profile paths to the archive's profile-update
 * handler.
 */
using System;
using System.ServiceModel;
using Obnevio.EmailArchive;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// Single mode is required because ProfileChange hosts this one instance it has already built.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    class ChangeProfileService : IChangeProfileService
    {
        private EmailArchiveImpl emailArchive;

        public ChangeProfileService(EmailArchiveImpl emailArchive)
        {
            this.emailArchive = emailArchive;
        }

        public string UpdatedProfile(string existingProfilePath, string newProfilePath)
        {
            emailArchive.OnUpdateProfileEvent(existingProfilePath, newProfilePath);
            return string.Empty;
        }
    }
}
