// Stands in for S22.Imap (the IMAP client package): the shapes of the ImapClient members the Email
// Archive calls, so that the service compiles. Compile level only: each member throws until the
// mailbox-sources work (issue 10) hands them on to MailKit.
using System;
using System.Collections.Generic;
using System.Net.Security;

namespace S22.Imap
{
    public enum AuthMethod
    {
        Auto,
        Login,
        Plain,
        XOAuth2
    }

    public enum MessageFlag
    {
        Seen,
        Answered,
        Flagged,
        Deleted,
        Draft
    }

    /// <summary>
    /// Status of a mailbox.
    /// </summary>
    public class MailboxInfo
    {
        public string Name { get; internal set; }
        public uint NextUID { get; internal set; }
    }

    /// <summary>
    /// A search criterion.
    /// </summary>
    public class SearchCondition
    {
        internal bool UnseenOnly { get; private set; }

        public static SearchCondition All() => new SearchCondition();

        public static SearchCondition Unseen() => new SearchCondition { UnseenOnly = true };
    }

    /// <summary>
    /// An IMAP session, logged in at construction.
    /// </summary>
    public class ImapClient : IDisposable
    {
        public ImapClient(string hostname, int port, string username, string password, AuthMethod method = AuthMethod.Auto, bool ssl = false, RemoteCertificateValidationCallback validate = null)
        {
            throw NotYet();
        }

        public IEnumerable<string> ListMailboxes() => throw NotYet();

        public void CreateMailbox(string mailbox) => throw NotYet();

        public MailboxInfo GetMailboxInfo(string mailbox = null) => throw NotYet();

        public void DeleteMessage(uint uid, string mailbox = null) => throw NotYet();

        public void Expunge(string mailbox = null) => throw NotYet();

        public void AddMessageFlags(uint uid, string mailbox, params MessageFlag[] flags) => throw NotYet();

        public uint MoveMessage(uint uid, string destination, string mailbox = null) => throw NotYet();

        public IEnumerable<uint> Search(SearchCondition criteria, string mailbox = null) => throw NotYet();

        /// <summary>
        /// The message text; reached by reflection from the Email Archive.
        /// </summary>
        private string GetMessageData(uint uid, bool seen, string mailbox) => throw NotYet();

        public void Dispose()
        {
        }

        private static Exception NotYet() => new NotSupportedException("S22.Imap stand-in: IMAP is not handed on to MailKit yet.");
    }
}
