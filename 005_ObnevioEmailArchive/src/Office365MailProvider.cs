/*
 * Implements the mail provider contract over Microsoft Graph for Office 365 mailboxes, with one
 * OAuth token provider shared by every call. Each operation builds a fresh message or folder
 * client and blocks on its async result, so callers can use it like the IMAP client. Folder paths
 * such as "Inbox/Done" are resolved one segment at a time, from the root folders down through
 * child folders; CreateMailbox adds missing segments, while GetMailbox returns null. Folder ids
 * serve as mailbox ids and Graph message ids serve as UIDs, while Expunge and Dispose do nothing.
 */
using Obnevio.EmailArchive.Logging;
using Obnevio.EmailArchive.MicrosoftGraph;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Obnevio.EmailArchive
{
    internal class Office365MailProvider : IEmailProvider
    {
        private string _userId;
        private IAccessTokenProvider _tokenProvider;

        public Office365MailProvider(string user, string clientId, string clientSecret, string tenantId)
        {
            // Built from the client credentials; this same provider feeds every message and folder
            // client created below.
            _tokenProvider = new Office365OAuthProvider(clientId, clientSecret, tenantId);
            _userId = user;
        }

        public void DeleteMessage(string uid, LFMailboxInfo mailbox = null)
        {
            Office365MessageClient client = new Office365MessageClient(_userId, _tokenProvider);
            // Blocks until Graph completes the delete; the mailbox argument is not used, because
            // the message is found by id alone.
            client.DeleteMessage(uid).Wait();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Does nothing; ImapPostProcessor and ImapEmailSourceProvider still call it after moves
        /// and deletes whatever the provider is.
        /// </summary>
        public void Expunge(LFMailboxInfo mailbox)
        {
        }

        public void FlagMessageToRead(string uid, LFMailboxInfo mailbox)
        {
            Office365MessageClient client = new Office365MessageClient(_userId, _tokenProvider);
            // A message object carrying only the id and IsRead = true, which UpdateMessage uses to
            // mark the message read.
            Microsoft.Graph.Message message = new Microsoft.Graph.Message()
            {
                Id = uid,
                IsRead = true,
            };

            client.UpdateMessage(message).Wait();
        }

        public List<LFMailboxInfo> GetAllMonitoredFoldersExcludeSpecialFolder(LFMailboxInfo monitoredFolder, LFMailboxInfo excludedFolder, bool excludeSubfolders)
        {
            return GetAllMonitoredFoldersExcludeSpecialFolderTask(monitoredFolder, excludedFolder, excludeSubfolders).Result;
        }

        public byte[] GetMailData(string uid, LFMailboxInfo mailbox)
        {
            Office365MessageClient client = new Office365MessageClient(_userId, _tokenProvider);
            // The MIME text is encoded as UTF-8 bytes, matching the IMAP path in GetMailDataExt.
            string content = client.GetMessageMimeContent(uid).Result;
            return Encoding.UTF8.GetBytes(content);
        }

        public string MoveMessage(string uid, LFMailboxInfo destination, LFMailboxInfo mailbox = null)
        {
            Office365MessageClient client = new Office365MessageClient(_userId, _tokenProvider);
            // Returns the id Graph reports for the moved message, which the source provider stores
            // as the new EUID in the working folder.
            Microsoft.Graph.Message result = client.MoveMessage(uid, destination.Id).Result;
            return result.Id;
        }

        public MailSearchResult Search(bool retrieveUnreadEmailsOnly, LFMailboxInfo mailbox, DateTime pollingTime)
        {
            Office365MailFolderClient client = new Office365MailFolderClient(_userId, _tokenProvider);
            MessagesResult result;
            if (retrieveUnreadEmailsOnly)
            {
                // Builds an OData filter for unread messages received no later than the poll time,
                // converted to UTC and written in round-trip "O" format; only the id field is
                // requested.
                result = client.GetMessages(mailbox.Id, "id", "isRead ne true and receivedDateTime le " + pollingTime.ToUniversalTime().ToString("O")).Result;
            }
            else
            {
                result = client.GetMessages(mailbox.Id, "id", "ReceivedDateTime le " + pollingTime.ToUniversalTime().ToString("O")).Result;
            }

            // Continue carries Graph's HasMore flag, which tells the source provider to requeue
            // the profile for the remaining messages.
            return new MailSearchResult()
            {
                Mails = result.Messages.Select(x => x.Id).ToList(),
                Continue = result.HasMore,
            };
        }

        private async Task<List<LFMailboxInfo>> GetAllMonitoredFoldersExcludeSpecialFolderTask(LFMailboxInfo monitoredFolder, LFMailboxInfo excludedFolder, bool excludeSubfolders)
        {
            Office365MailFolderClient client = new Office365MailFolderClient(_userId, _tokenProvider);
            IList<Microsoft.Graph.MailFolder> mailFolders = new List<Microsoft.Graph.MailFolder>();
            ConcurrentBag<Microsoft.Graph.MailFolder> monitoredFolders = new ConcurrentBag<Microsoft.Graph.MailFolder>();

            // Get top-level monitored folder if parentFolder is not given
            if (monitoredFolder == null)
            {
                // A null folder is treated like the root marker that GetMailbox returns for an
                // empty path.
                monitoredFolder = new LFMailboxInfo();
            }

            // With no id, the root folders are listed but the root itself is not added, so with
            // subfolders excluded the result is empty.
            if (string.IsNullOrEmpty(monitoredFolder.Id))
            {
                if (!excludeSubfolders)
                {
                    mailFolders = await client.GetRootFolders(null);
                }
            }
            else
            {
                // A folder that has an id is always in the result, followed by its descendants
                // unless subfolders are excluded.
                monitoredFolders.Add(new Microsoft.Graph.MailFolder()
                {
                    DisplayName = monitoredFolder.Name,
                    Id = monitoredFolder.Id
                });

                if (!excludeSubfolders)
                {
                    mailFolders = await client.GetChildFolders(monitoredFolder.Id, null);
                }
            }

            // excludedFolder is compared against the folders in mailFolders, so it must be
            // non-null whenever that list has entries.
            await ExcludeFolderFromList(mailFolders, excludedFolder, monitoredFolders, client, excludeSubfolders);

            return monitoredFolders.Select(x => new LFMailboxInfo
            {
                Name = x.DisplayName,
                Id = x.Id
            }).ToList();
        }

        /// <summary>
        /// Adds each folder except the excluded one to the bag and descends into its children; the
        /// excluded folder's subtree is skipped too, since it is never expanded. Ids are compared
        /// case-insensitively. Child lists are fetched one after another, while the recursive calls
        /// run as tasks awaited together, which is why results go into a ConcurrentBag.
        /// </summary>
        private async Task ExcludeFolderFromList(IList<Microsoft.Graph.MailFolder> mailFolders, LFMailboxInfo excludeFolder, ConcurrentBag<Microsoft.Graph.MailFolder> subFolders,
            Office365MailFolderClient client, bool excludeSubfolders)
        {
            if (mailFolders == null)
            {
                mailFolders = new List<Microsoft.Graph.MailFolder>();
            }

            List<Task> tasklist = new List<Task>(); ;
            for (int i = 0; i < mailFolders.Count; i++)
            {
                Microsoft.Graph.MailFolder folder = mailFolders[i];
                if (!string.Equals(folder.Id, excludeFolder.Id, StringComparison.InvariantCultureIgnoreCase))
                {
                    subFolders.Add(folder);
                    if (!excludeSubfolders)
                    {
                        IList<Microsoft.Graph.MailFolder> mailSubFolders = await client.GetChildFolders(folder.Id, null);
                        if(mailSubFolders != null)
                        {
                            tasklist.Add(ExcludeFolderFromList(mailSubFolders, excludeFolder, subFolders, client, excludeSubfolders));
                        }
                    }
                }
            }

            await Task.WhenAll(tasklist);
        }

        public LFMailboxInfo CreateMailbox(string mailbox, LFMailboxInfo parentFolder)
        {
            return CreateMailboxTask(mailbox, parentFolder).Result;
        }

        private async Task<LFMailboxInfo> CreateMailboxTask(string mailbox, LFMailboxInfo parentFolder)
        {
            Office365MailFolderClient client = new Office365MailFolderClient(_userId, _tokenProvider);
            // Trims the outer slashes and splits the path; for example, "/Inbox/Done/" gives
            // ["Inbox", "Done"].
            List<string> names = mailbox.Trim('/').Split('/').ToList();
            Microsoft.Graph.MailFolder temp = null;

            // A parent that has an id anchors the walk beneath it; otherwise the first segment is
            // looked up among the root folders.
            if (parentFolder != null && !string.IsNullOrEmpty(parentFolder.Id))
            {
                temp = new Microsoft.Graph.MailFolder { Id = parentFolder.Id };
            }

            foreach (string name in names)
            {
                // Doubles single quotes for the OData string literal, so A's becomes A''s; the raw
                // name is still used when a folder is created.
                string escapedName = name.Replace("'", "''");

                if (temp == null)
                {
                    IList<Microsoft.Graph.MailFolder> rootFolders = await client.GetRootFolders($"displayName eq '{escapedName}'");

                    if (rootFolders != null && rootFolders.Count > 0)
                    {
                        // When several folders share the name, the first one returned is taken.
                        temp = rootFolders.First();
                    }
                    else
                    {
                        temp = await client.CreateFolder(name);
                    }
                }
                else
                {
                    IList<Microsoft.Graph.MailFolder> folders = await client.GetChildFolders(temp.Id, $"displayName eq '{escapedName}'");

                    if (folders != null && folders.Count > 0)
                    {
                        temp = folders.First();
                    }
                    else
                    {
                        temp = await client.CreateChildFolder(temp.Id, name);
                    }
                }
            }

            return new LFMailboxInfo()
            {
                Name = temp.DisplayName,
                Id = temp.Id
            };
        }

        public LFMailboxInfo GetMailbox(string mailbox, LFMailboxInfo parentFolder)
        {
            return GetMailboxTask(mailbox, parentFolder).Result;
        }

        private async Task<LFMailboxInfo> GetMailboxTask(string mailbox, LFMailboxInfo parentFolder)
        {
            // An empty or slash-only path yields an LFMailboxInfo with Name "/" and no Id, which
            // GetAllMonitoredFoldersExcludeSpecialFolderTask treats as the mailbox root.
            if (string.IsNullOrEmpty(mailbox) || string.IsNullOrEmpty(mailbox.Trim('/')))
            {
                return new LFMailboxInfo() { Name = "/" };
            }

            Office365MailFolderClient client = new Office365MailFolderClient(_userId, _tokenProvider);
            List<string> names = mailbox.Trim('/').Split('/').ToList();
            Microsoft.Graph.MailFolder temp = null;

            if (parentFolder != null && !string.IsNullOrEmpty(parentFolder.Id))
            {
                temp = new Microsoft.Graph.MailFolder { Id = parentFolder.Id };
            }

            foreach (string name in names)
            {
                string escapedName = name.Replace("'", "''");
                string filter = $"displayName eq '{escapedName}'";
                if (temp == null)
                {
                    IList<Microsoft.Graph.MailFolder> rootFolders = await client.GetRootFolders(filter);
                    if (rootFolders != null && rootFolders.Count > 0)
                    {
                        temp = rootFolders.First();
                    }
                    else
                    {
                        // A missing segment ends the lookup with null, which
                        // ImapEmailSourceProvider treats as a missing monitored folder.
                        return null;
                    }
                }
                else
                {
                    IList<Microsoft.Graph.MailFolder> folders = await client.GetChildFolders(temp.Id, filter);
                    if (folders != null && folders.Count > 0)
                    {
                        temp = folders.First();
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return new LFMailboxInfo()
            {
                Name = temp.DisplayName,
                Id = temp.Id
            };
        }
    }
}
