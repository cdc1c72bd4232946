/*
 * Wraps Microsoft Graph mail-folder calls for a single mailbox user: reading one folder, listing
 * top-level or child folders, creating folders and fetching a page of messages. All calls go
 * through one GraphServiceClient. Its authentication delegate asks the token provider for a bearer
 * token before each outgoing request. The folder listings follow NextPageRequest until Graph
 * reports no further page. GetMessages stops after the first page and reports through
 * MessagesResult.HasMore whether another page may exist. The user id passed to the constructor is
 * used for every request the instance makes.
 */
using Microsoft.Graph;
using Microsoft.Graph.Extensions;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Obnevio.EmailArchive.MicrosoftGraph
{
    public class Office365MailFolderClient
    {
        private string _userId;
        private IAccessTokenProvider _tokenProvider;
        private GraphServiceClient _graphClient;

        public Office365MailFolderClient(string userId, IAccessTokenProvider tokenProvider)
        {
            _userId = userId;
            _tokenProvider = tokenProvider;
            // The delegate runs for every request, so the token lifetime and renewal are left to
            // IAccessTokenProvider and no token is kept here.
            _graphClient = new GraphServiceClient(new DelegateAuthenticationProvider(async (requestMessage) => {
                string accessToken = await _tokenProvider.GetAccessToken();
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }));
        }

        public async Task<MailFolder> Get(string id)
        {
            MailFolder folder = await _graphClient.Users[_userId].MailFolders[id].Request().GetAsync();
            return folder;
        }

        /// <summary>
        /// filterQuery is sent as an OData $filter, and null or empty means no filter. Every page
        /// is merged into one list, so each page of folders costs one round trip before the method
        /// returns.
        /// </summary>
        public async Task<IList<MailFolder>> GetRootFolders(string filterQuery = null)
        {
            List<MailFolder> folders = new List<MailFolder>();
            IUserMailFoldersCollectionPage page = null;
            if (String.IsNullOrEmpty(filterQuery))
            {
                page = await _graphClient.Users[_userId].MailFolders.Request().GetAsync();
            }
            else
            {
                page = await _graphClient.Users[_userId].MailFolders.Request().Filter(filterQuery).GetAsync();
            }
            folders.AddRange(page);

            while (page.NextPageRequest != null)
            {
                page = await page.NextPageRequest.GetAsync();
                folders.AddRange(page);
            }

            return folders;
        }

        /// <summary>
        /// Uses the same paging loop as GetRootFolders, but lists only the direct children of the
        /// folder with the given id, not deeper descendants.
        /// </summary>
        public async Task<IList<MailFolder>> GetChildFolders(String id, string filterQuery = null)
        {
            List<MailFolder> folders = new List<MailFolder>();
            IMailFolderChildFoldersCollectionPage page = null;
            if (String.IsNullOrEmpty(filterQuery))
            {
                page = await _graphClient.Users[_userId].MailFolders[id].ChildFolders.Request().GetAsync();
            }
            else
            {
                page = await _graphClient.Users[_userId].MailFolders[id].ChildFolders.Request().Filter(filterQuery).GetAsync();
            }
            folders.AddRange(page);

            while (page.NextPageRequest != null)
            {
                page = await page.NextPageRequest.GetAsync();
                folders.AddRange(page);
            }

            return folders;
        }

        /// <summary>
        /// Creates the folder at the mailbox's top level. The returned object is the one Graph
        /// sends back, so it carries the new folder's Id, which the local one lacks.
        /// </summary>
        public async Task<MailFolder> CreateFolder(String name)
        {
            MailFolder newFolder = new MailFolder { DisplayName = name };
            newFolder = await _graphClient.Users[_userId].MailFolders.Request().AddAsync(newFolder);
            return newFolder;
        }

        public async Task<MailFolder> CreateChildFolder(String id, String name)
        {
            MailFolder newFolder = new MailFolder { DisplayName = name };
            newFolder = await _graphClient.Users[_userId].MailFolders[id].ChildFolders.Request().AddAsync(newFolder);
            return newFolder;
        }

        /// <summary>
        /// Fetches a single page of at most 10 messages. select is a $select list and is skipped
        /// when null or empty.
        /// </summary>
        public async Task<MessagesResult> GetMessages(String id, string select, string filterQuery = null)
        {
            List<Message> messages = new List<Message>();
            int paging = 10;

            IMailFolderMessagesCollectionRequest request = _graphClient.Users[_userId].MailFolders[id].Messages.Request();
            if (!String.IsNullOrEmpty(filterQuery))
            {
                request = request.Filter(filterQuery);
            }
            if (!string.IsNullOrEmpty(select))
            {
                request = request.Select(select);
            }
            request.Top(paging);

            IMailFolderMessagesCollectionPage page = await request.GetAsync();

            messages.AddRange(page);

            MessagesResult result = new MessagesResult();
            result.Messages = messages;
            // HasMore is inferred from a full page, not from NextPageRequest. For example, 10
            // messages returned gives true and 7 gives false.
            result.HasMore = messages.Count == paging;
            return result;
        }
    }

    /// <summary>
    /// Result of GetMessages: the messages of one page and whether a further page may exist.
    /// </summary>
    public class MessagesResult
    {
        public IList<Message> Messages { get; set; }
        public bool HasMore { get; set; }
    }
}
