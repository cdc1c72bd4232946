using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Obnevio.EmailArchive.Utils.ZalteNia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    /// <summary>
    /// Lists the Gmail label names visible to the user behind the token.
    /// </summary>
    public class GoogleOAuthUtil
    {
        public static List<string> ListMailboxes(string rawAccessToken, List<string> exemptMailboxes = null)
        {
            MessageSealerWrapper mswrapper = new MessageSealerWrapper();

            // The token is stored sealed and is decrypted here before use.
            var credential = GoogleCredential.FromAccessToken(mswrapper.DecryptText(rawAccessToken));
            var service = new GmailService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = "Email Archive"
            });
            List<string> mailboxes = new List<string>();
            // Only one List call is made. Its result is used as the complete label set, and no
            // further pages are requested.
            foreach (var label in service.Users.Labels.List("me").Execute().Labels.ToList())
            {
                if (label.LabelListVisibility != "labelHide") // Since there's no API in gmail to check for hidden or not hidden, we can only check this string to see if it's hidden.
                {
                    // Exempt names are matched ordinally and ignore case. A null list exempts
                    // nothing.
                    if (exemptMailboxes == null ||// If exemptMailboxes is null, then we won't check
                        !exemptMailboxes.Any(x => x.Equals(label.Name, StringComparison.OrdinalIgnoreCase)))// If exemptMailboxes this mailbox, it passes
                    {
                        mailboxes.Add(label.Name);
                    }
                }
            }

            return mailboxes;
        }
    }
}
