/*
 * Pairs an EmailProtocol with a label. DisplayName returns the localized text for IMAP or SMTP and
 * an empty string for any other value, recomputing it on every read without raising change events.
 */
using Obnevio.EmailArchive.ConfigUtility.LocalResources;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    public class ProtocolTypeOption
    {
        public ProtocolTypeOption(Obnevio.EmailArchive.Models.EmailProtocol protocolType)
        {
            this.ProtocolType = protocolType;
        }

        public Obnevio.EmailArchive.Models.EmailProtocol ProtocolType
        {
            get;
            set;
        }
        public string DisplayName
        {
            get
            {
                if (this.ProtocolType == Obnevio.EmailArchive.Models.EmailProtocol.IMAP)
                    return Resources.TabGeneral_Protocol_IMAP;
                else if (this.ProtocolType == Obnevio.EmailArchive.Models.EmailProtocol.SMTP)
                    return Resources.TabGeneral_Protocol_SMTP;
                else
                    return string.Empty;
            }
        }
    }
}
