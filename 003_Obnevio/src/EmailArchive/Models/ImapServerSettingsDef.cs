/*
 * IMAP connection and folder settings, held as XML attributes of one element inside a profile.
 * UserQualifiedBySharedMailbox builds the login name from User, SharedMailbox and the auth type
 * string.
 */
using System;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{
    /// <summary>
    /// Defines the server settings for IMAP server
    /// </summary>
    [Serializable]
    public class ImapServerSettingsDef
    {
        /// <summary>
        /// XmlSerializer runs this constructor before applying the attributes it finds, so a file
        /// without a UseSSL attribute reads back as true.
        /// </summary>
        public ImapServerSettingsDef()
        {
            UseSSL = true; //Default use ssl
        }
        [XmlAttribute(AttributeName = "Server")]
        public string Server { get; set; }

        [XmlAttribute(AttributeName = "Port")]
        public int Port { get; set; }

        [XmlAttribute(AttributeName = "User")]
        public string User { get; set; }

        [XmlAttribute(AttributeName = "SharedMailbox")]
        public string SharedMailbox { get; set; }

        /// <summary>
        /// Only an exact, case-sensitive "BasicAuth" with a non-empty SharedMailbox adds a suffix:
        /// User "u1" and SharedMailbox "box" give "u1\box". A null or other auth type returns User
        /// alone.
        /// </summary>
        public string UserQualifiedBySharedMailbox()
        {
            if (ImapAuthType == Models.ImapAuthType.BasicAuth.ToString() && !String.IsNullOrEmpty(SharedMailbox))
            {
                return User + "\\" + SharedMailbox;
            }
            else
            {
                return User;
            }
        }

        /// <summary>
        /// Stored under the attribute name "Password"; the property name differs.
        /// </summary>
        [XmlAttribute(AttributeName = "Password")]
        public string RawPassword{ get; set; }

        [XmlAttribute(AttributeName = "UseSSL")]
        public bool UseSSL { get; set; }

        //Try to connection gap
        [XmlAttribute(AttributeName = "PollingInterval")]
        public long PollingInterval { get; set; }

        //Imap monitor folder
        [XmlAttribute(AttributeName = "MonitorFolder")]
        public string MonitorFolder { get; set; }

        [XmlAttribute(AttributeName = "SkipMonitorFolderSubfolders")]
        public bool SkipMonitorFolderSubfolders { get; set; }

        //Imap working folder
        [XmlAttribute(AttributeName = "WorkingFolder")]
        public string WorkingFolder { get; set; }

        //Imap delete permanently
        [XmlAttribute(AttributeName = "DeletePermanently")]
        public bool DeletePermanently { get; set; }

        //Imap processed folder
        [XmlAttribute(AttributeName = "ProcessedFolder")]
        public string ProcessedFolder { get; set; }

        //Imap error folder
        [XmlAttribute(AttributeName = "ErrorFolder")]
        public string ErrorFolder { get; set; }

        //Retrieve Unread Emails
        [XmlAttribute(AttributeName = "RetrieveUnreadEmails")]
        public bool RetrieveUnreadEmails { get; set; }

        /// <summary>
        /// A free string, not the ImapAuthType enum, so any text is accepted on read.
        /// </summary>
        [XmlAttribute(AttributeName = "ImapAuthType")]
        public string ImapAuthType { get; set; }

        [XmlAttribute(AttributeName = "ClientId")]
        public string ClientId { get; set; }

        [XmlAttribute(AttributeName = "TenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Stored under the attribute name "ClientSecret".
        /// </summary>
        [XmlAttribute(AttributeName = "ClientSecret")]
        public string RawClientSecret { get; set; }
    }
}
