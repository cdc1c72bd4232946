/*
 * Setting enums for XML serialization. The XmlEnum attributes fix the text written for each
 * member. Protocol, collision and attachment handling use numeric strings, while OAuth grant and
 * IMAP auth types use their names. Changing an attribute value stops existing XML from loading.
 */
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{
    public enum EmailProtocol
    {
        [XmlEnum("0")]
        SMTP = 0,
        [XmlEnum("1")]
        IMAP = 1,
    }

    public enum CollisionHandlingDef
    {
        [XmlEnum("0")]
        AddNewDocAutoRename = 0,
        [XmlEnum("1")]
        AddNewVersion = 1
    }

    public enum AttachmentHandling
    {
        /// <summary>
        /// These members have no explicit numbers, so their implicit values 0 to 3 match the
        /// XmlEnum strings.
        /// </summary>
        [XmlEnum("0")]
        LeaveInMail,
        [XmlEnum("1")]
        FileSeperately,
        [XmlEnum("2")]
        LeaveInAndFileACopy,
        [XmlEnum("3")]
        FileSeparatelyAndIgnoreMail
    }

    public enum OAuthGrantType
    {
        [XmlEnum("AuthCode")]
        AuthCode,
        [XmlEnum("ClientCredentials")]
        ClientCredentials,
        [XmlEnum("Password")]
        Password
    }

    public enum ImapAuthType
    {
        [XmlEnum("BasicAuth")]
        BasicAuth,
        [XmlEnum("Office365OAuth2")]
        Office365OAuth2,
        [XmlEnum("GoogleOAuth2")]
        GoogleOAuth2,
        [XmlEnum("CustomOAuth2")]
        CustomOAuth2
    }
}
