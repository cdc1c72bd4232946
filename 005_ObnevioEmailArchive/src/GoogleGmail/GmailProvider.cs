/*
 * Implements the mail provider interface for Gmail by turning each synchronous call into Gmail API
 * calls and blocking on their results. The constructor only assembles an OAuth connection from the
 * shared constants and the caller's client id, secret and login hint. Every operation then creates
 * a fresh message or folder client from that connection, using the user id "me". Folders map to
 * labels: searching lists ids in one label, moving swaps labels, and folder lookup or creation
 * matches label names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Google.Apis.Gmail.v1.Data;
using Obnevio.EmailArchive.Models;

namespace Obnevio.EmailArchive.GoogleGmail
{
    internal class GmailProvider : IEmailProvider, IDisposable
    {
        private OAuthConnection _connection;

        /// <summary>
        /// When the token type is set to Bearer Gmail will fill this in for us with the
        /// authenticated user.
        /// </summary>
        private string _userId = "me";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="user">The Gmail email address to log in as.</param>
        /// <param name="clientId">The client ID of the application.</param>
        /// <param name="clientSecret">The client secret of the application.</param>
        public GmailProvider(string user, string clientId, string clientSecret)
        {
            var authorizationEndpoint = GmailConstants.AuthorizationEndpoint;
            var tokenEndpoint = GmailConstants.TokenEndpoint;
            var scope = GmailConstants.Scope;

            // The secret is stored as given in RawClientSecret; no token is requested here, so
            // construction makes no network call.
            _connection = new OAuthConnection
            {
                AuthorizationEndpoint = authorizationEndpoint,
                TokenEndpoint = tokenEndpoint,
                ClientId = clientId,
                RawClientSecret = clientSecret,
                Scope = scope,
                LoginHint = user
            };
        }

        public void DeleteMessage(string uid, LFMailboxInfo mailbox = null)
        {
            // Gmail's delete removes the message permanently rather than moving it to trash.
            var gmailClient = new GmailMessageClient(_userId, _connection);

            // blocking here should be fine given that we are using a COM API
            gmailClient.DeleteMessage(uid).Wait();
        }

        public void Dispose()
        {
            // no-op
        }

        public void Expunge(LFMailboxInfo mailbox)
        {
            // no-op
        }

        public void FlagMessageToRead(string uid, LFMailboxInfo mailbox)
        {
            var gmailClient = new GmailMessageClient(_userId, _connection);

            // blocking here should be fine given that we are using a COM API
            gmailClient.MarkMessageAsRead(uid).Wait();
        }

        public List<LFMailboxInfo> GetAllMonitoredFoldersExcludeSpecialFolder(LFMailboxInfo monitoredFolder, LFMailboxInfo excludedFolder, bool excludeSubfolders)
        {
            // Blocking on Result wraps any API failure in an AggregateException rather than
            // rethrowing the original exception type.
            return GetAllMonitoredFoldersExcludeSpecialFolderTask(monitoredFolder, excludedFolder, excludeSubfolders).Result;
        }

        public byte[] GetMailData(string uid, LFMailboxInfo mailbox)
        {
            var gmailClient = new GmailMessageClient(_userId, _connection);

            // blocking here should be fine given that we are using a COM API
            var emailMimeContent = gmailClient.GetMessageMimeContent(uid).Result;

            // Gmail returns raw MIME as base64url text, so it is decoded with the URL-safe
            // alphabet, where - and _ replace + and /, back into the original message bytes.
            var mimeContentBytes = Microsoft.IdentityModel.Tokens.Base64UrlEncoder.DecodeBytes(emailMimeContent);

            return mimeContentBytes;
        }

        public string MoveMessage(string uid, LFMailboxInfo destination, LFMailboxInfo mailbox = null)
        {
            // A move is one label modify call: the destination label is added and the source
            // label, taken from mailbox when given, is removed. The message keeps its id, which is
            // returned.
            var gmailClient = new GmailMessageClient(_userId, _connection);

            // blocking here should be fine given that we are using a COM API
            var movedMessage = gmailClient.MoveMessage(uid, mailbox?.Id, destination.Id).Result;

            // the message id should remain the same on a move
            return movedMessage.Id;
        }

        public MailSearchResult Search(bool retrieveUnreadEmailsOnly, LFMailboxInfo mailbox, DateTime pollingTime)
        {
            var gmailClient = new GmailFolderClient(_userId, _connection);

            MessagesResult messagesResult;
            // Gmail's before: operator takes Unix seconds, so the polling time is measured from
            // the Unix epoch; a time exactly one day after it gives before:86400.
            var pollingTimespan = pollingTime - new DateTime(1970, 1, 1);
            var pollingTimeInSeconds = Convert.ToInt64(pollingTimespan.TotalSeconds);

            if (retrieveUnreadEmailsOnly)
            {
                // The fields mask asks only for message ids, and unread filtering is joined to the
                // date condition with AND.
                messagesResult = gmailClient.GetMessages(mailbox.Id, "messages(id)", $"is:unread AND before:{pollingTimeInSeconds}").Result;
            }
            else
            {
                messagesResult = gmailClient.GetMessages(mailbox.Id, "messages(id)", $"before:{pollingTimeInSeconds}").Result;
            }

            // At most one page of ids is returned; Continue carries HasMore so the caller can poll
            // again for the rest.
            return new MailSearchResult()
            {
                Mails = messagesResult.Messages.Select(x => x.Id).ToList(),
                Continue = messagesResult.HasMore,
            };
        }

        private async Task<List<LFMailboxInfo>> GetAllMonitoredFoldersExcludeSpecialFolderTask(LFMailboxInfo monitoredFolder, LFMailboxInfo excludedFolder, bool excludeSubfolders)
        {
            var gmailClient = new GmailFolderClient(_userId, _connection);

            IList<Label> mailFolders = new List<Label>();
            var monitoredFolders = new System.Collections.Concurrent.ConcurrentBag<Label>();
            // A null monitored folder means nothing is monitored, so an empty list returns before
            // any API request.
            if (monitoredFolder == null)
            {
                // No monitored folders
                return new List<LFMailboxInfo>();
            }

            // An empty id stands for the whole mailbox. With subfolders included, every visible
            // label is collected; with them excluded, the result is empty because nothing is added
            // to the bag.
            if (string.IsNullOrEmpty(monitoredFolder.Id))
            {
                if (!excludeSubfolders)
                {
                    // All folders
                    mailFolders = await gmailClient.GetRootFolders();
                }
            }
            else
            {
                // A specific folder
                monitoredFolders.Add(new Label() { Name = monitoredFolder.Name, Id = monitoredFolder.Id });
                // A specific folder is always kept, even when it equals the excluded folder, and
                // its descendants are added only when subfolders are included.
                if (!excludeSubfolders)
                {
                    mailFolders = await gmailClient.GetChildFolders(monitoredFolder.Id);
                }
            }

            ExcludeFolderFromList(mailFolders, excludedFolder, monitoredFolders);

            return monitoredFolders.Select(x => { return new LFMailboxInfo() { Name = x.Name, Id = x.Id }; }).ToList();
        }

        private void ExcludeFolderFromList(IList<Label> mailFolders, LFMailboxInfo excludeFolder,
            System.Collections.Concurrent.ConcurrentBag<Label> subFolders)
        {
            // GetChildFolders returns null for a hidden or unknown parent, and that is treated as
            // no folders.
            if (mailFolders == null)
            {
                mailFolders = new List<Google.Apis.Gmail.v1.Data.Label>();
            }

            for (int i = 0; i < mailFolders.Count; i++)
            {
                Label label = mailFolders[i];
                // Ids are compared ignoring case, and only the label whose id equals the excluded
                // folder's id is skipped; its own sublabels are still added.
                if (!string.Equals(label.Id, excludeFolder.Id, StringComparison.InvariantCultureIgnoreCase))
                {
                    subFolders.Add(label);
                }
            }
        }

        public LFMailboxInfo GetMailbox(string mailbox, LFMailboxInfo parentFolder)
        {
            return GetMailboxTask(mailbox, parentFolder).Result;
        }

        private async Task<LFMailboxInfo> GetMailboxTask(string mailbox, LFMailboxInfo parentFolder)
        {
            // A name that is empty or made only of slashes, such as "//", maps to a root entry
            // named "/" with no id, which the folder listing treats as the whole mailbox.
            if (string.IsNullOrEmpty(mailbox) || string.IsNullOrEmpty(mailbox.Trim(new char[] { '/' })))
            {
                // folder not specified
                return new LFMailboxInfo() { Name = "/" };
            }

            var gmailClient = new GmailFolderClient(_userId, _connection);

            // Folder requested
            var existingLabel = await gmailClient.GetFromName(mailbox);

            // Lookup is by full label name, ignoring case, and null is returned when no label
            // matches.
            if (existingLabel != null)
            {
                return new LFMailboxInfo() { Name = existingLabel.Name, Id = existingLabel.Id };
            }

            return null;
        }

        public LFMailboxInfo CreateMailbox(string mailbox, LFMailboxInfo parentFolder)
        {
            return CreateMailboxTask(mailbox, parentFolder).Result;
        }

        private async Task<LFMailboxInfo> CreateMailboxTask(string mailbox, LFMailboxInfo parentFolder)
        {
            var gmailClient = new GmailFolderClient(_userId, _connection);

            // An existing label with the same name, ignoring case, is reused so repeated calls do
            // not create duplicates; otherwise a new label with the given name is created.
            var existingLabel = await gmailClient.GetFromName(mailbox);

            if (existingLabel == null)
            {
                existingLabel = await gmailClient.CreateFolder(mailbox);
            }

            return new LFMailboxInfo() { Name = existingLabel.Name, Id = existingLabel.Id };
        }
    }
}
