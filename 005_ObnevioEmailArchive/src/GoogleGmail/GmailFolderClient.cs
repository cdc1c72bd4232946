/*
 * Wraps Gmail's label and message API calls for one user, treating labels as folders. Each
 * instance builds one Gmail service from the connection's decrypted access token and reuses it for
 * every call. Each folder lookup fetches the user's full label list and filters it locally, and
 * nothing is cached between calls. Message listing returns a single page of ids plus a flag saying
 * whether more exist.
 */
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils.ZalteNia;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Services;
using Google.Apis.Util;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obnevio.EmailArchive.GoogleGmail
{
    public class GmailFolderClient
    {
        private GmailService _gmailService;

        private string _userId;

        public GmailFolderClient(string userId, OAuthConnection connection)
        {
            _userId = userId;

            var messageSealerWrapper = new MessageSealerWrapper();

            _gmailService = new GmailService(new BaseClientService.Initializer
            {
                HttpClientInitializer = GoogleCredential.FromAccessToken(messageSealerWrapper.DecryptText(GetAccessToken(connection))),
                ApplicationName = "Email Archive"
            });
        }

        public async Task<Label> Get(string id)
        {
            var request = _gmailService.Users.Labels.Get(_userId, id);

            var result = await request.ExecuteAsync();

            return result;
        }

        public async Task<Label> GetFromName(string name)
        {
            var request = _gmailService.Users.Labels.List(_userId);

            var result = await request.ExecuteAsync();

            // Names match ignoring case and the first hit wins, so with both "Archive" and
            // "archive" present the result depends on Gmail's ordering; null means no label
            // matched.
            return result.Labels.FirstOrDefault(x => x.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase));
        }

        public async Task<IList<Label>> GetRootFolders()
        {
            var request = _gmailService.Users.Labels.List(_userId);

            var result = await request.ExecuteAsync();

            // Only labels with labelHide visibility are dropped; nested labels stay in, since
            // nothing here checks the name for a slash.
            return result.Labels.Where(label => label.LabelListVisibility != "labelHide").ToList();
        }

        public async Task<IList<Label>> GetChildFolders(string id)
        {
            var request = _gmailService.Users.Labels.List(_userId);

            var result = await request.ExecuteAsync();

            // The parent must itself be visible; a hidden or unknown id makes the method return
            // null rather than an empty list.
            var parentLabel = result.Labels.FirstOrDefault(label => label.LabelListVisibility != "labelHide" && label.Id == id);

            if (parentLabel != null)
            {
                var children = new List<Label>();

                foreach (var label in result.Labels)
                {
                    // Matching is by name prefix. For parent "Work", both "Work/Clients" and
                    // "Work/Clients/Old" match, so all descendants come back. "Workshop" does not
                    // match because of the slash.
                    if (label.Name.StartsWith(parentLabel.Name + "/") && label.LabelListVisibility != "labelHide")
                    {
                        children.Add(label);
                    }
                }

                return children;
            }

            return null;
        }

        public async Task<Label> CreateFolder(string name)
        {
            var newLabel = new Label() { Name = name };

            var request = _gmailService.Users.Labels.Create(newLabel, _userId);

            var result = await request.ExecuteAsync();

            return result;
        }

        public async Task<Label> CreateChildFolder(string id, string name)
        {
            var newLabel = new Label() { Name = name };

            var request = _gmailService.Users.Labels.Create(newLabel, _userId);

            var result = await request.ExecuteAsync();

            return result;
        }

        public async Task<MessagesResult> GetMessages(string id, string fields, string filterQuery = null)
        {
            var messages = new List<Google.Apis.Gmail.v1.Data.Message>();

            var messageRequest = _gmailService.Users.Messages.List(_userId);
            
            messageRequest.LabelIds = new Repeatable<string>(new string[] { id });

            if (!string.IsNullOrEmpty(fields))
            {
                messageRequest.Fields = fields;
            }
            if (!string.IsNullOrEmpty(filterQuery))
            {
                messageRequest.Q = filterQuery;
            }

            // Only this first page is fetched and the page token is not followed, so callers learn
            // of further messages through HasMore and must ask again.
            messageRequest.MaxResults = 100;

            var messageList = await messageRequest.ExecuteAsync();

            // A response with no messages collection leaves the list empty instead of failing.
            if (messageList != null && messageList.Messages != null)
            {
                messages.AddRange(messageList.Messages);
            }
            
            return new MessagesResult()
            {
                Messages = messages,
                HasMore = messageList != null && !string.IsNullOrEmpty(messageList.NextPageToken),
            };
        }

        /// <summary>
        /// Returns the Google API access token associated with the links account configured in <paramref name="connection"/>.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        private string GetAccessToken(OAuthConnection connection)
        {
            throw new System.Exception("OAuth 2.0 configuration is required to be authorized in the configuration utility.");
        }
    }

    /// <summary>
    /// Carries one page of listed messages; HasMore is true only when the response held a next page
    /// token.
    /// </summary>
    public class MessagesResult
    {
        public IList<Google.Apis.Gmail.v1.Data.Message> Messages { get; set; }

        public bool HasMore { get; set; }
    }
}
