/*
 * Adapts an S22.Imap client to the IEmailProvider interface, converting between the interface's
 * string uids and the library's uint uids and between LFMailboxInfo objects and mailbox names.
 * Mailboxes are identified by name alone, with Id and Name holding the same value. The file also
 * holds WrappedTimer, which exposes System.Timers.Timer through ITimer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using S22.Imap;

namespace Obnevio.EmailArchive
{
    class WrappedImapClient : ImapClient, IEmailProvider
    {
        /// <summary>
        /// The base constructor takes authMethod before useSSL, so the arguments are passed in a
        /// different order than this constructor receives them.
        /// </summary>
        public WrappedImapClient(string hostname, int port, string user,
            string password, bool useSSL, AuthMethod authMethod)
            : base(hostname, port, user, password, authMethod, useSSL, null) {
        }

        public LFMailboxInfo CreateMailbox(string mailbox, LFMailboxInfo parentFolder) {
            // The mailbox is created only when it is not already listed; an exception from
            // creation is swallowed, so whether the method succeeds depends on the GetMailboxInfo
            // call that follows.
            if (!this.ListMailboxes().Contains(mailbox)) {
                try {
                    base.CreateMailbox(mailbox);
                }
                catch { }
            } 
            MailboxInfo info = this.GetMailboxInfo(mailbox);
            // NextUID is turned into its decimal string form to match the string uids used by the
            // other methods.
            return new LFMailboxInfo { Name = info.Name, Id = info.Name, NextUID = Convert.ToString(info.NextUID) };
        }

        public void DeleteMessage(string uid, LFMailboxInfo mailbox = null) {
            // A null mailbox passes a null name through to the library call.
            base.DeleteMessage(Convert.ToUInt32(uid), mailbox?.Name);
        }

        public void Expunge(LFMailboxInfo mailbox) {
            base.Expunge(mailbox.Name);
        }

        public void FlagMessageToRead(string uid, LFMailboxInfo mailbox) {
            base.AddMessageFlags(Convert.ToUInt32(uid), mailbox.Name, MessageFlag.Seen);
        }

        public LFMailboxInfo GetMailbox(string mailbox, LFMailboxInfo parentFolder) {

            MailboxInfo info = null;
            info = this.GetMailboxInfo(mailbox);

            return new LFMailboxInfo { Name = info.Name, Id = info.Name, NextUID = Convert.ToString(info.NextUID) };
        }

        public byte[] GetMailData(string uid, LFMailboxInfo mailbox) {
            return ImapClientExtensions.GetMailDataExt(this, Convert.ToUInt32(uid), mailbox.Name);
        }

        public string MoveMessage(string uid, LFMailboxInfo destination, LFMailboxInfo mailbox = null) {
            return Convert.ToString(base.MoveMessage(Convert.ToUInt32(uid), destination.Name, mailbox?.Name));
        }

        public MailSearchResult Search(bool retrieveUnreadEmailsOnly, LFMailboxInfo mailbox, DateTime pollingTime) {
            // The unread flag alone chooses between the Unseen and All conditions; every matching
            // uid is returned in one batch with Continue set to false.
            SearchCondition searchCondition = retrieveUnreadEmailsOnly ? SearchCondition.Unseen() : SearchCondition.All();
            IEnumerable<uint> searchResults = base.Search(searchCondition, mailbox.Name);
            return new MailSearchResult() { Mails = searchResults.Select((uint i) => { return i.ToString(); }).ToList(), Continue = false };
        }

        List<LFMailboxInfo> IEmailProvider.GetAllMonitoredFoldersExcludeSpecialFolder(LFMailboxInfo monitoredFolder, LFMailboxInfo excludedFolder, bool excludeSubfolders) {
            string excludedFolderName = excludedFolder.Name;
            List<string> mailboxNameResults = new List<string>();
            // The monitored folder is always listed first, followed by its descendants unless
            // excludeSubfolders is set. Example: monitoring "Inbox" with subfolders "Inbox/A" and
            // "Inbox/A/B" and excluding "Inbox/A" gives "Inbox" and "Inbox/A/B"; Remove drops only
            // the first matching entry.
            mailboxNameResults.Add(monitoredFolder.Name);
            if (!excludeSubfolders) {
                mailboxNameResults.AddRange(GetAllSubFolder(monitoredFolder.Name));
            }
            mailboxNameResults.Remove(excludedFolderName);
            return mailboxNameResults.Select(x => new LFMailboxInfo { Name = x, Id = x }).ToList();
        }

        IEnumerable<string> GetAllSubFolder(string folder) {
            // Matching on the folder name plus "/" selects descendants at any depth, such as
            // "Inbox/A/B" for "Inbox", while skipping a sibling such as "Inbox2".
            return this.ListMailboxes().DefaultIfEmpty().Where(mailbox => { return mailbox.StartsWith(folder + "/"); });
        }
    }

    /// <summary>
    /// Each ITimer member forwards to the inherited Timer member of the same name, so settings made
    /// through either type affect the same timer.
    /// </summary>
    class WrappedTimer : System.Timers.Timer, ITimer
    {

        #region Explicit interface implementation
        void ITimer.Start() {
            Start();
        }

        void ITimer.Stop() {
            Stop();
        }

        double ITimer.Interval
        {
            get
            {
                return Interval;
            }
            set
            {
                Interval = value;
            }
        }

        bool ITimer.AutoReset
        {
            get
            {
                return AutoReset;
            }
            set
            {
                AutoReset = value;
            }
        }

        event System.Timers.ElapsedEventHandler ITimer.Elapsed
        {
            add
            {
                Elapsed += value;
            }

            remove
            {
                Elapsed -= value;
            }
        }
        #endregion
    }
}
