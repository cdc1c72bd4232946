/*
 * Hosts a ChangeProfileService bound to the given archive. The WCF host opens in the constructor
 * and closes once on Dispose.
 */
using Obnevio.EmailArchive;
using System;
using System.ServiceModel;

namespace Obnevio.EmailArchive
{
    class ProfileChange : IDisposable
    {
        private ServiceHost selfHost;

        public ProfileChange(EmailArchiveImpl emailArchive)
        {
            ChangeProfileService instance = new ChangeProfileService(emailArchive);
            this.selfHost = new ServiceHost(instance);
            this.selfHost.Open();
        }
        public void Dispose()
        {
            if (this.selfHost != null)
            {
                this.selfHost.Close();
                // Setting the host to null makes further Dispose calls do nothing.
                this.selfHost = null;
            }
        }
    }
}
