/*
 * Pairs the raw bytes of one email with its archive data (id, accounts, timestamp, mailbox path,
 * import profile) and parses the bytes only when they are first needed. Mail and Parse share the
 * cached message and parse result, so the parser runs only while no message is cached. A wrapper
 * built from an already parsed message never parses. An EUID set before or after parsing is copied
 * into the message's MessageId.
 */
namespace Obnevio.EmailArchive.Email
{
    using System;
    using System.Collections.Generic;
    using Obnevio.EmailArchive.Utils;

    public class LfMailMessageWrapper
    {
        private LfMailParserErrorObjs _parseResult;
        private LfMailMessage? _mail;
        private string? _uid;

        /// <summary>
        /// A new wrapper gets a fresh GUID id, the current UTC time and its own copy of the account
        /// list, which is empty when none is given.
        /// </summary>
        public static LfMailMessageWrapper CreateNew(byte[] rawData, List<string>? accountIds = null)
        {
            return new LfMailMessageWrapper(null)
            {
                UniqueId = Guid.NewGuid().ToString(),
                RawData = rawData,
                AccountIds = accountIds == null ? new List<string>() : new List<string>(accountIds),
                TimeStamp = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Keeps the caller's list object itself, so later changes to that list show in AccountIds.
        /// </summary>
        public static LfMailMessageWrapper CreateExisting(string id, LfMailMessage mail, byte[] rawData, List<string> accountIds, DateTime timeStamp)
        {
            return new LfMailMessageWrapper(mail)
            {
                UniqueId = id,
                RawData = rawData,
                AccountIds = accountIds,
                TimeStamp = timeStamp
            };
        }

        private LfMailMessageWrapper(LfMailMessage? mail)
        {
            _mail = mail;
        }

        /// <summary>
        /// Parses on first read. Parse flags are stored but not reported here; callers who need
        /// them use Parse or TryParse.
        /// </summary>
        public LfMailMessage Mail
        {
            get
            {
                if (_mail == null)
                {
                    this.Parse();
                }
                return _mail!;
            }
        }

        public byte[] RawData { get; private set; }

        public List<string> AccountIds { get; private set; }

        public DateTime TimeStamp { get; set; }

        public string UniqueId { get; private set; }

        /// <summary>
        /// A null or empty value is stored but leaves MessageId unchanged. A non-empty value
        /// replaces MessageId at once if the message is already parsed, or else when Parse runs.
        /// </summary>
        public string? EUID
        {
            get { return _uid; }
            set
            {
                _uid = value;
                if (_mail != null && !string.IsNullOrEmpty(_uid))
                {
                    _mail.MessageId = _uid;
                }
            }
        }

        public string? OriginEUID { get; set; }

        public bool FromImapServer { get; set; }

        public LFMailboxInfo? Path { get; set; }

        public Obnevio.EmailArchive.Models.ImportProfile? Profile { get; set; }

        /// <summary>
        /// Once a message exists, this returns the stored flags. For a wrapper made by
        /// CreateExisting that is the default value, because no parse was done.
        /// </summary>
        public LfMailParserErrorObjs Parse()
        {
            if (_mail == null)
            {
                LfMailParser mailParser = new LfMailParser();
                LfMailMessage mail;
                _parseResult = mailParser.Parse(RawData, out mail);
                _mail = mail;
                if (!string.IsNullOrEmpty(_uid))
                {
                    _mail.MessageId = _uid;
                }
                return _parseResult;
            }
            return _parseResult;
        }

        /// <summary>
        /// False only when the CriticalError flag is among the parse flags; lesser flags still
        /// count as success.
        /// </summary>
        public bool TryParse()
        {
            if ((this.Parse() & LfMailParserErrorObjs.CriticalError) == LfMailParserErrorObjs.CriticalError)
            {
                return false;
            }
            return true;
        }
    }
}
