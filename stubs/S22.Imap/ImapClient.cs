// Stands in for S22.Imap (the IMAP client package): the ImapClient members the Email Archive calls,
// handed on to MailKit's ImapClient. Moves copy and flag the source \Deleted (expunged by the caller),
// as S22 does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Text;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;

namespace S22.Imap
{
    public enum AuthMethod
    {
        Login,
        XOAuth2
    }

    public enum MessageFlag
    {
        Seen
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
        internal SearchQuery Query { get; private set; }

        public static SearchCondition All() => new SearchCondition { Query = SearchQuery.All };

        public static SearchCondition Unseen() => new SearchCondition { Query = SearchQuery.NotSeen };
    }

    /// <summary>
    /// An IMAP session, logged in at construction.
    /// </summary>
    public class ImapClient : IDisposable
    {
        private readonly MailKit.Net.Imap.ImapClient _client = new MailKit.Net.Imap.ImapClient();

        public ImapClient(string hostname, int port, string username, string password, AuthMethod method, bool ssl = false, RemoteCertificateValidationCallback validate = null)
        {
            if (validate != null)
            {
                _client.ServerCertificateValidationCallback = validate;
            }
            _client.Connect(hostname, port, ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
            if (method == AuthMethod.XOAuth2)
            {
                _client.Authenticate(new SaslMechanismOAuth2(username, password));
            }
            else
            {
                // S22's Login is the IMAP LOGIN command, which MailKit sends when no SASL mechanism is left.
                _client.AuthenticationMechanisms.Clear();
                _client.Authenticate(username, password);
            }
        }

        public IEnumerable<string> ListMailboxes()
        {
            return _client.GetFolders(_client.PersonalNamespaces[0]).Select(f => f.FullName).ToList();
        }

        public void CreateMailbox(string mailbox)
        {
            int last = mailbox.LastIndexOf(_client.PersonalNamespaces[0].DirectorySeparator);
            IMailFolder parent = last < 0 ? _client.GetFolder(_client.PersonalNamespaces[0]) : _client.GetFolder(mailbox.Substring(0, last));
            parent.Create(mailbox.Substring(last + 1), true);
        }

        public MailboxInfo GetMailboxInfo(string mailbox = null)
        {
            IMailFolder folder = _client.GetFolder(mailbox ?? "INBOX");
            folder.Status(StatusItems.UidNext);
            return new MailboxInfo { Name = folder.FullName, NextUID = folder.UidNext?.Id ?? 0 };
        }

        public void DeleteMessage(uint uid, string mailbox = null)
        {
            Select(mailbox).AddFlags(new UniqueId(uid), MessageFlags.Deleted, true);
        }

        public void Expunge(string mailbox = null)
        {
            Select(mailbox).Expunge();
        }

        public void AddMessageFlags(uint uid, string mailbox, params MessageFlag[] flags)
        {
            Select(mailbox).AddFlags(new UniqueId(uid), MessageFlags.Seen, true);
        }

        /// <summary>
        /// Copies the message and flags the source \Deleted; returns the copy's UID.
        /// </summary>
        public uint MoveMessage(uint uid, string destination, string mailbox = null)
        {
            IMailFolder source = Select(mailbox);
            UniqueId? copy = source.CopyTo(new UniqueId(uid), _client.GetFolder(destination));
            source.AddFlags(new UniqueId(uid), MessageFlags.Deleted, true);
            return copy?.Id ?? 0;
        }

        public IEnumerable<uint> Search(SearchCondition criteria, string mailbox = null)
        {
            return Select(mailbox).Search(criteria.Query).Select(u => u.Id).ToList();
        }

        /// <summary>
        /// The message text (BODY[], or BODY.PEEK[] unless seen); reached by reflection from the Email Archive.
        /// </summary>
        private string GetMessageData(uint uid, bool seen, string mailbox)
        {
            IMailFolder folder = Select(mailbox);
            using (System.IO.Stream stream = folder.GetStream(new UniqueId(uid), String.Empty))
            using (System.IO.StreamReader reader = new System.IO.StreamReader(stream, Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                if (seen)
                {
                    folder.AddFlags(new UniqueId(uid), MessageFlags.Seen, true);
                }
                return text;
            }
        }

        private IMailFolder Select(string mailbox)
        {
            IMailFolder folder = _client.GetFolder(mailbox ?? "INBOX");
            if (!folder.IsOpen || folder.Access != FolderAccess.ReadWrite)
            {
                folder.Open(FolderAccess.ReadWrite);
            }
            return folder;
        }

        public void Dispose()
        {
            if (_client.IsConnected)
            {
                _client.Disconnect(true);
            }
            _client.Dispose();
        }
    }
}
