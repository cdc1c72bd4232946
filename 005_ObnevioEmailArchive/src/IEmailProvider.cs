/*
 * Contract for working with a remote mailbox. Folders are resolved or created as LFMailboxInfo
 * under a parent. Messages are searched, then read, flagged, moved or deleted by uid. Expunge
 * completes deletion. The provider is IDisposable, so callers dispose it when finished.
 */
using Obnevio.EmailArchive.Email;
using System;
using System.Collections.Generic;

namespace Obnevio.EmailArchive
{
    public interface IEmailProvider : IDisposable
    {
        LFMailboxInfo GetMailbox(string mailbox, LFMailboxInfo parentFolder);

        LFMailboxInfo CreateMailbox(string mailbox, LFMailboxInfo parentFolder);

        void Expunge(LFMailboxInfo mailbox);

        MailSearchResult Search(bool retrieveUnreadEmailsOnly, LFMailboxInfo mailbox, DateTime pollingTime);

        void FlagMessageToRead(string uid, LFMailboxInfo mailbox);

        /// <summary>
        /// The source mailbox is optional and defaults to null; the return value is a string.
        /// </summary>
        string MoveMessage(string uid, LFMailboxInfo destination, LFMailboxInfo mailbox = null);

        byte[] GetMailData(string uid, LFMailboxInfo mailbox);

        List<LFMailboxInfo> GetAllMonitoredFoldersExcludeSpecialFolder(LFMailboxInfo monitoredFolder, LFMailboxInfo excludedFolder, bool excludeSubfolders);

        /// <summary>
        /// Exclude trash. Add deleted flag to the email. Will be permanently deleted after using Expunge.
        /// </summary>
        void DeleteMessage(string uid, LFMailboxInfo mailbox = null);
    }
}
