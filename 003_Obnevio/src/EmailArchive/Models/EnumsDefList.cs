/*
 * Enumerations whose members are written to profile XML by XmlSerializer. Members marked with
 * XmlEnum are stored under the given name, so CollisionHandlingDef.AddNewVersion appears as "1".
 * Operator carries no XmlEnum attributes and is stored by member name.
 */
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{
    public enum CollisionHandlingDef
    {
        /// <summary>
        /// Renaming or reordering members here is harmless, but changing these Name strings breaks
        /// existing files that hold the numbers.
        /// </summary>
        [XmlEnum(Name = "0")]
        AddNewDocAutoRename,
        [XmlEnum(Name = "1")]
        AddNewVersion
    }

    public enum AttachmentHandling
    {
        [XmlEnum(Name = "0")]
        LeaveInMail,
        [XmlEnum(Name = "1")]
        FileSeperately,
        [XmlEnum(Name = "2")]
        LeaveInAndFileACopy,
        [XmlEnum(Name = "3")]
        FileSeparatelyAndIgnoreMail
    }

    public enum Operator
    {
        Equal,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual,
        Contain,
        StartWith,
        EndWith,
        IsEmpty,
        MatchRegex,
        Between,
        IsIn,
        AnyIn,
        Unknown
    }

    public enum EmailProtocol
    {
        /// <summary>
        /// ImportProfile checks for IMAP to decide whether to write its IMAP settings element.
        /// </summary>
        [XmlEnum(Name = "0")]
        SMTP,
        [XmlEnum(Name = "1")]
        IMAP,
    }

    /// <summary>
    /// These names match the member names, and ImapServerSettingsDef stores the value as a plain
    /// string compared against ToString().
    /// </summary>
    public enum ImapAuthType
    {
        [XmlEnum(Name = "BasicAuth")]
        BasicAuth,
        [XmlEnum(Name = "Office365OAuth2")]
        Office365OAuth2,
        [XmlEnum(Name = "GoogleOAuth2")]
        GoogleOAuth2,
        [XmlEnum(Name = "CustomOAuth2")]
        CustomOAuth2
    }

    public enum OAuthGrantType
    {
        [XmlEnum(Name = "AuthCode")]
        AuthCode,
        [XmlEnum(Name = "ClientCredentials")]
        ClientCredentials,
        [XmlEnum(Name = "Password")]
        Password
    }
}
