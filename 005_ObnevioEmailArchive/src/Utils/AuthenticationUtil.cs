/*
 * Converts the credential fields of an ImportProfile between stored and usable forms.
 * EncryptProfile writes each plaintext password or secret into its Raw counterpart through
 * MessageSealerWrapper, and DecryptProfile does the reverse. Both change the given profile in
 * place and return that same object. Callers must supply RepositorySettings and
 * ImapServerSettings, or the access throws.
 */
using Obnevio.EmailArchive.Utils.ZalteNia;
using Obnevio.EmailArchive.Models;

namespace Obnevio.EmailArchive.Utils
{
    public class AuthenticationUtil
    {
        
        /// <summary>
        /// Decrypt the password of the profile
        /// </summary>
        /// <param name="profile">profile object</param>
        /// <returns>ImportProfile</returns>
        public static ImportProfile DecryptProfile(ImportProfile profile)
        {
            // If any decryption throws, even for one field, the exception is swallowed and the
            // repository password, IMAP password and client secret are set to empty.
            try
            {
                MessageSealerWrapper messageSealerWrapper = new MessageSealerWrapper();
                profile.RepositorySettings.Password = messageSealerWrapper.DecryptText(profile.RepositorySettings.RawPassword);
                profile.RepositorySettings.CloudPassword = messageSealerWrapper.DecryptText(profile.RepositorySettings.CloudRawPassword);
                profile.ImapServerSettings.Password = messageSealerWrapper.DecryptText(profile.ImapServerSettings.RawPassword);
                profile.ImapServerSettings.ClientSecret = messageSealerWrapper.DecryptText(profile.ImapServerSettings.RawClientSecret);
            }
            catch
            {
                profile.RepositorySettings.Password = string.Empty;
                profile.ImapServerSettings.Password = string.Empty;
                profile.ImapServerSettings.ClientSecret = string.Empty;
            }
            // The same instance is returned, so callers can chain the call or ignore the result.
            return profile;
        }

        /// <summary>
        /// Encrypt the password of the profile
        /// </summary>
        /// <param name="profile">profile object</param>
        /// <returns>ImportProfile</returns>
        public static ImportProfile EncryptProfile(ImportProfile profile)
        {
            // There is no try here, so an encryption failure reaches the caller and may leave only
            // some Raw fields updated.
            MessageSealerWrapper messageSealerWrapper = new MessageSealerWrapper();
            profile.RepositorySettings.RawPassword = messageSealerWrapper.EncryptText(profile.RepositorySettings.Password);
            profile.RepositorySettings.CloudRawPassword = messageSealerWrapper.EncryptText(profile.RepositorySettings.CloudPassword);
            profile.ImapServerSettings.RawPassword = messageSealerWrapper.EncryptText(profile.ImapServerSettings.Password);
            profile.ImapServerSettings.RawClientSecret = messageSealerWrapper.EncryptText(profile.ImapServerSettings.ClientSecret);
            return profile;
        }
    }
}
