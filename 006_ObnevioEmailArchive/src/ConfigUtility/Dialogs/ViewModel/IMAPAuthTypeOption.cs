/*
 * Pairs an ImapAuthType with a label. DisplayName maps BasicAuth, Office365OAuth2 and GoogleOAuth2
 * to localized text and any other value to an empty string. AuthType can be changed after
 * construction, and DisplayName is recomputed on every read but raises no change event.
 */
using Obnevio.EmailArchive.ConfigUtility.LocalResources;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    public class IMAPAuthTypeOption
    {
        public IMAPAuthTypeOption(Obnevio.EmailArchive.Models.ImapAuthType authType)
        {
            this.AuthType = authType;
        }
        
        public Obnevio.EmailArchive.Models.ImapAuthType AuthType
        {
            get;
            set;
        }
        public string DisplayName
        {
            get
            {
                if (this.AuthType == Obnevio.EmailArchive.Models.ImapAuthType.BasicAuth)
                    return Resources.TabGeneral_IMAP_AuthType_BasicAuth;
                else if (this.AuthType == Obnevio.EmailArchive.Models.ImapAuthType.Office365OAuth2)
                    return Resources.TabGeneral_IMAP_AuthType_Office365OAuth2;
                else if (this.AuthType == Obnevio.EmailArchive.Models.ImapAuthType.GoogleOAuth2)
                    return Resources.TabGeneral_IMAP_AuthType_GoogleOAuth2;
                else
                    return string.Empty;
            }
        }
    }
}
