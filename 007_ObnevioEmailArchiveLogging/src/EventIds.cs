/*
 * Central table of integer identifiers, one per kind of logged event: service lifecycle and
 * licensing, SMTP listening and sessions, parsing and partial-mail reassembly, profile matching,
 * repository sessions and imports, caching, IMAP polling and post-processing. The class has no
 * access modifier, so it is internal and visible only inside this assembly. Every value is
 * distinct, but the values are not in declaration order, so a new identifier must be checked
 * against the whole list rather than taken as one past the last line.
 */
namespace Obnevio.EmailArchive.Logging
{
    class EventIds
    {
        /// <summary>
        /// Being const, each value is compiled into the code that reads it, so renumbering changes
        /// the identifiers that earlier output carries.
        /// </summary>
        public const int ServiceStartUp = 1;
        public const int ServiceStartUpError = 2;
        /// <summary>
        /// ServiceStop is 4 while LicenseError, declared after it, is 3.
        /// </summary>
        public const int ServiceStop = 4;
        public const int LicenseError = 3;
        
        public const int SmtpListenStart = 5;
        public const int SmtpClientConnect = 6;
        public const int SmtpTslResult = 7;

        public const int SmtpRecipientAccept = 8;
        public const int SmtpRecipientReject = 9;
        public const int SmtpMailReceived = 10;
        public const int SmtpClientDisconnect = 11;
        public const int SmtpError = 12;

        /// <summary>
        /// These two session identifiers sit among the SMTP group but use 25 and 26, after the
        /// import range.
        /// </summary>
        public const int SmtpSessionConnect = 25;
        public const int SmtpSessionDisconnect = 26;
        
        public const int ParseResult = 13;
        public const int PartialEmailReceived = 14;
        public const int PartialEmailReassemblyResult = 15;

        public const int ProfileMatchResult = 16;
        public const int SessionLogin = 17;
        public const int SessionLogOut = 18;
        public const int ImportEmailResult = 19;
        public const int ImportEmailError = 20;
        public const int ImportAttachmentResult = 21;
        public const int ImportAttachmentError = 22;
        public const int ImportDistributionResult = 23;
        public const int ImportDistributionError = 24;

        public const int SessionError = 30;

        /// <summary>
        /// The cache pair takes 27 and 28 although SessionError, declared before them, is 30.
        /// </summary>
        public const int AddItemInCache = 27;
        public const int LoadItemFromCache = 28;

        public const int ProfileLoadError = 31;

        public const int ImapServerError = 32;
        public const int ImapConnect = 33;
        public const int PollingTriggered = 34;

        public const int PostProcessSuccess = 35;
        public const int PostProcessError = 36;
        public const int AccessTokenError = 37;
    }
}
