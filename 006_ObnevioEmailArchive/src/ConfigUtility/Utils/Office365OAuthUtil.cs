/*
 * Lists the folder paths of one Microsoft 365 user's mailbox through Microsoft Graph using
 * app-only credentials. ListMailboxes first obtains a client-credentials token, then pages through
 * the user's top-level folders and drops exempt names. For each folder it keeps, it calls
 * GetAllSubfolders, which recurses depth-first and appends "Parent/Child" paths to the same list.
 * The user, client and tenant ids stored by the constructor are used by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obnevio.EmailArchive.Utils.ZalteNia;
using Microsoft.Graph;
using Microsoft.Identity.Client;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    public sealed class Office365OAuthUtil
    {    
        private string _user;
        private string _clientId;
        private string _tenantId;
        public Office365OAuthUtil(string user, string clientId, string tenantId)
        {
            _clientId = clientId;            
            _tenantId = tenantId;
            _user = user;
        }

        private async Task<string> GetAccessToken(string clientSecret)
        {
            MessageSealerWrapper mswrapper = new MessageSealerWrapper();
            var confidentialClientApplicationOptions = new ConfidentialClientApplicationOptions()
            {
                ClientId = _clientId,
                TenantId = _tenantId,
                ClientSecret = mswrapper.SafeDecryptText(clientSecret),
                RedirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient"
            };

            IConfidentialClientApplication app = ConfidentialClientApplicationBuilder
                .CreateWithApplicationOptions(confidentialClientApplicationOptions)
                .Build();
            // The client-credentials flow requires the ".default" scope, which requests the Graph
            // application permissions already granted to this client id.
            List<string> scopes = new List<string>
            {
                "https://graph.microsoft.com/.default"
            };
            // A new confidential client application is built on every call, and the token is taken
            // for the application itself with no user sign-in.
            var result = await app.AcquireTokenForClient(scopes).ExecuteAsync();

            return result.AccessToken;            
        }
        
        public async Task<List<string>> ListMailboxes(string clientSecret, List<string> exemptMailboxes = null)
        {
            string accessToken = await GetAccessToken(clientSecret);
            // For the Mailfolder object: https://docs.microsoft.com/en-us/graph/api/resources/mailfolder?view=graph-rest-1.0
            var graphClient = new GraphServiceClient(new DelegateAuthenticationProvider(
                async (requestMessage) =>
                {
                    // The token is captured once per ListMailboxes call, so every page and
                    // subfolder request in one enumeration uses the same token.
                    requestMessage.Headers.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                }));

            List<string> mailboxes = new List<string>();            
            List<MailFolder> folders = new List<MailFolder>();
            var response = await graphClient.Users[_user].MailFolders.Request().GetAsync();
            folders.AddRange(response);

            // Graph returns folders in pages; NextPageRequest is followed until it is null so that
            // no top-level folder is missed.
            while (response.NextPageRequest != null)
            {
                response = await response.NextPageRequest.GetAsync();
                folders.AddRange(response);
            }

            // Possible to only get the top 20 non-empty folders for the user: https://docs.microsoft.com/en-us/graph/api/user-list-mailfolders?view=graph-rest-1.0&tabs=http
            // Other option is to get all folders via the /me/mailfolders/{folderID}/childFolders endpoint.
            // https://graph.microsoft.com/beta/me/mailfolders/inbox/childFolders            
            foreach (MailFolder folder in folders)
            {
                // The exemption check compares only top-level display names, ignoring case. An
                // exempt folder's whole subtree is skipped, and subfolder names are never checked
                // against the list.
                if (exemptMailboxes == null ||// If exemptMailboxes is null, then we won't check
                        !exemptMailboxes.Any(x => x.Equals(folder.DisplayName, StringComparison.OrdinalIgnoreCase)))// If exemptMailboxes this mailbox, it passes
                {
                    mailboxes.Add(folder.DisplayName);
                    string parentDisplayName = folder.DisplayName;
                    // Example: Inbox containing Projects, which contains Alpha, adds "Inbox",
                    // "Inbox/Projects" and "Inbox/Projects/Alpha" in that order.
                    await GetAllSubfolders(graphClient, folder, parentDisplayName, mailboxes);
                }
            }
            
            return mailboxes;
        }

        private async System.Threading.Tasks.Task GetAllSubfolders(GraphServiceClient graphClient, MailFolder folder, string parentDisplayName, List<string> mailboxes)
        {
            List<MailFolder> subfolders = new List<MailFolder>();
            var currentAuthenticatedUserSubfolders = await graphClient.Users[_user].MailFolders[folder.Id].ChildFolders.Request().GetAsync();          
            subfolders.AddRange(currentAuthenticatedUserSubfolders);


            // Child folders are paged the same way as the top level, so each folder costs at least
            // one Graph request.
            while (currentAuthenticatedUserSubfolders.NextPageRequest != null)
            {
                currentAuthenticatedUserSubfolders = await currentAuthenticatedUserSubfolders.NextPageRequest.GetAsync();
                subfolders.AddRange(currentAuthenticatedUserSubfolders);
            }

            foreach (var subfolder in subfolders)
            {
                // Each path is built from the parent's full path, not only its name, so nesting
                // depth shows as repeated "/" segments.
                string currentDisplayName = parentDisplayName + "/" + subfolder.DisplayName;
                mailboxes.Add(currentDisplayName);
                await GetAllSubfolders(graphClient, subfolder, currentDisplayName, mailboxes);
            }
        }
    }
}
