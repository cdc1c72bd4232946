/*
 * Holds the IMAP connection and mailbox-handling settings, each read from an XML attribute of the
 * same element. XmlSerializer calls the parameterless constructor first, so any attribute missing
 * from the XML keeps its constructor or type default. The one method combines User, SharedMailbox
 * and ImapAuthType into the login name. The password and client secret are kept as the raw
 * attribute text.
 */
namespace Obnevio.EmailArchive.Models
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class ImapServerSettingsDef
    {
        /// <summary>
        /// UseSSL is the only property given a non-default value here, so a settings element
        /// without a UseSSL attribute connects over SSL.
        /// </summary>
        public ImapServerSettingsDef()
        {
            // Secure SSL by default
            this.UseSSL = true;
        }

        [XmlAttribute(AttributeName = "Server")]
        public string Server { get; set; }

        [XmlAttribute(AttributeName = "Port")]
        public int Port { get; set; }

        [XmlAttribute(AttributeName = "User")]
        public string User { get; set; }

        /// <summary>
        /// This is applicable only when the archiving process uses Basic Authentication and is monitoring a shared mailbox. 
        /// </summary>
        [XmlAttribute(AttributeName = "SharedMailbox")]
        public string SharedMailbox { get; set; }

        /// <summary>
        /// Gets the user information to use for logging into the email server.
        /// If 'Basic Authentication' is specified and 'Shared Mailbox' is not empty, returns "[User]\[Shared Mailbox]".
        /// Otherwise, returns [User].
        /// </summary>
        public string UserQualifiedBySharedMailbox()
        {
            // ImapAuthType is a free string, so it must match the enum member name exactly, with
            // ordinal, case-sensitive string equality. For example, with User "svc", SharedMailbox
            // "archive" and ImapAuthType equal to the BasicAuth name, the result is "svc\archive".
            // Any other auth type, or an empty SharedMailbox, returns just "svc".
            if (this.ImapAuthType == Models.ImapAuthType.BasicAuth.ToString() && !string.IsNullOrEmpty(this.SharedMailbox))
            {
                return this.User + "\\" + this.SharedMailbox;
            }
            else
            {
                return this.User;
            }
        }
        
        /// <summary>
        /// The attribute is named Password, but the property holds its text unchanged; nothing in
        /// this class transforms it.
        /// </summary>
        [XmlAttribute(AttributeName = "Password")]
        public string RawPassword { get; set; }

        [XmlAttribute(AttributeName = "UseSSL")]
        public bool UseSSL { get; set; }

        [XmlAttribute(AttributeName = "PollingInterval")]
        public long PollingInterval { get; set; }

        [XmlAttribute(AttributeName = "MonitorFolder")]
        public string MonitorFolder { get; set; }

        [XmlAttribute(AttributeName = "SkipMonitorFolderSubfolders")]
        public bool SkipMonitorFolderSubfolders { get; set; }

        [XmlAttribute(AttributeName = "WorkingFolder")]
        public string WorkingFolder { get; set; }

        [XmlAttribute(AttributeName = "DeletePermanently")]
        public bool DeletePermanently { get; set; }

        [XmlAttribute(AttributeName = "ProcessedFolder")]
        public string ProcessedFolder { get; set; }

        [XmlAttribute(AttributeName = "ErrorFolder")]
        public string ErrorFolder { get; set; }

        [XmlAttribute(AttributeName = "RetrieveUnreadEmails")]
        public bool RetrieveUnreadEmails { get; set; }

        /// <summary>
        /// Stored as a string rather than the enum, so values outside the enum still deserialize
        /// and simply fail the BasicAuth comparison above.
        /// </summary>
        [XmlAttribute(AttributeName = "ImapAuthType")]
        public string ImapAuthType { get; set; }

        [XmlAttribute(AttributeName = "ClientId")]
        public string ClientId { get; set; }

        [XmlAttribute(AttributeName = "TenantId")]
        public string TenantId { get; set; }

        [XmlAttribute(AttributeName = "ClientSecret")]
        public string RawClientSecret { get; set; }
    }
}
