namespace Obnevio.EmailArchive.Models
{
    using System.Xml.Serialization;

    /// <summary>
    /// A serializable class for IMAP server settings.
    /// </summary>
    [System.Serializable]
    public class ImapServerSettingsDef
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImapServerSettingsDef"/> class.
        /// </summary>
        public ImapServerSettingsDef()
        {
            // UseSSL defaults to true, so a profile that leaves out the UseSSL attribute connects
            // with SSL. Port gets no default and reads back as 0 when absent.
            this.UseSSL = true;
        }

        /// <summary>
        /// Gets or sets the IMAP server.
        /// </summary>
        /// <value>
        /// The IMAP server.
        /// </value>
        [XmlAttribute(AttributeName = "Server")]
        public string? Server { get; set; }

        /// <summary>
        /// Gets or sets the IMAP port.
        /// </summary>
        /// <value>
        /// The IMAP port.
        /// </value>
        [XmlAttribute(AttributeName = "Port")]
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the IMAP user.
        /// </summary>
        /// <value>
        /// The IMAP user.
        /// </value>
        [XmlAttribute(AttributeName = "User")]
        public string? User { get; set; }

        /// <summary>
        /// Gets or sets the shared mailbox.
        /// </summary>
        /// <value>
        /// The shared mailbox (how the user can access a shared mailbox in another user's mailbox)
        /// </value>
        [XmlAttribute(AttributeName = "SharedMailbox")]
        public string? SharedMailbox { get; set; }

        /// <summary>
        /// Returns the User value qualified by the SharedMailbox property value by a backslash.
        /// </summary>
        /// <returns>The IMAP, IMAPS, or EXCHANGE account name to use when logging into the email server.</returns>
        public string UserQualifiedBySharedMailbox()
        {
            // The shared mailbox is used only when ImapAuthType equals the text of BasicAuth
            // exactly. For any OAuth type, or a null ImapAuthType, SharedMailbox is ignored. The
            // comparison is ordinal and case-sensitive, so a value written as "basicauth" would
            // not match.
            if (this.ImapAuthType == Models.ImapAuthType.BasicAuth.ToString() && !string.IsNullOrEmpty(this.SharedMailbox))
            {
                // For example, User "jsmith" with SharedMailbox "sales" gives "jsmith\sales".
                return this.User + "\\" + this.SharedMailbox;
            }

            // When User is null this returns null despite the non-nullable return type; the
            // null-forgiving operator only silences the compiler warning.
            return this.User!;
        }

        /// <summary>
        /// Gets or sets the IMAP raw password (still encrypted).
        /// </summary>
        /// <value>
        /// The raw password.
        /// </value>
        [XmlAttribute(AttributeName = "Password")]
        public string? RawPassword { get; set; }

        /// <summary>
        ///  Gets or sets a value indicating whether IMAP server uses SSL.
        /// </summary>
        /// <value>
        ///   <c>true</c> if IMAP server uses SSL; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "UseSSL")]
        public bool UseSSL { get; set; }

        /// <summary>
        /// Gets or sets the polling interval in miliseconds.
        /// </summary>
        /// <value>
        /// The polling interval.
        /// </value>
        [XmlAttribute(AttributeName = "PollingInterval")]
        public long PollingInterval { get; set; }

        /// <summary>
        /// Gets or sets the monitored folder path in the IMAP server.
        /// </summary>
        /// <value>
        /// The monitored folder.
        /// </value>
        [XmlAttribute(AttributeName = "MonitorFolder")]
        public string? MonitorFolder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to skip the processing of the subfolders of the monitored folder.
        /// </summary>
        /// <value>
        ///   <c>true</c> if to skip the processing of the subfolders; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "SkipMonitorFolderSubfolders")]
        public bool SkipMonitorFolderSubfolders { get; set; }

        /// <summary>
        /// Gets or sets the working folder path in the IMAP server.
        /// </summary>
        /// <value>
        /// The working folder.
        /// </value>
        [XmlAttribute(AttributeName = "WorkingFolder")]
        public string? WorkingFolder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to perform a permanent delete operation when moving email.
        /// </summary>
        /// <value>
        ///   <c>true</c> if to delete permanently; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "DeletePermanently")]
        public bool DeletePermanently { get; set; }

        /// <summary>
        /// Gets or sets the processed folder path in the IMAP server.
        /// </summary>
        /// <value>
        /// The processed folder.
        /// </value>
        [XmlAttribute(AttributeName = "ProcessedFolder")]
        public string? ProcessedFolder { get; set; }

        /// <summary>
        /// Gets or sets the error folder path in the IMAP server.
        /// </summary>
        /// <value>
        /// The error folder.
        /// </value>
        [XmlAttribute(AttributeName = "ErrorFolder")]
        public string? ErrorFolder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the service polls new unread email messages only.
        /// </summary>
        /// <value>
        ///   <c>true</c> if only unread emails to be polled from the server; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "RetrieveUnreadEmails")]
        public bool RetrieveUnreadEmails { get; set; }

        /// <summary>
        /// Gets or sets the imap auth type.
        /// </summary>
        /// <value>
        /// The imap auth type.
        /// </value>
        [XmlAttribute(AttributeName = "ImapAuthType")]
        public string? ImapAuthType { get; set; }

        /// <summary>
        /// Gets or sets the client id.
        /// </summary>
        /// <value>
        /// The client id.
        /// </value>
        [XmlAttribute(AttributeName = "ClientId")]
        public string? ClientId { get; set; }

        /// <summary>
        /// Gets or sets the tenant id.
        /// </summary>
        /// <value>
        /// The tenant id.
        /// </value>
        [XmlAttribute(AttributeName = "TenantId")]
        public string? TenantId { get; set; }

        /// <summary>
        /// Gets or sets the client secret.
        /// </summary>
        /// <value>
        /// The client secret.
        /// </value>
        [XmlAttribute(AttributeName = "ClientSecret")]
        public string? RawClientSecret { get; set; }
    }
}
