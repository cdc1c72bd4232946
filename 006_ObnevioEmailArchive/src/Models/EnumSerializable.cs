namespace Obnevio.EmailArchive.Models
{
    using System.Xml.Serialization;

    /// <summary>
    /// An enum that represents the methods to handle attachments.
    /// </summary>
    public enum AttachmentHandling
    {
        /// <summary>
        /// Leave the attachment in the email and do not parse.
        /// </summary>
        [XmlEnum("0")]
        LeaveInMail = 0,

        /// <summary>
        /// File the attachment separately.
        /// </summary>
        [XmlEnum("1")]
        FileSeperately = 1,

        /// <summary>
        /// Leave the attachment in the email and file a copy separately.
        /// </summary>
        [XmlEnum("2")]
        LeaveInAndFileACopy = 2,

        /// <summary>
        /// File the attachment separately and ignore the email attached
        /// </summary>
        [XmlEnum("3")]
        FileSeparatelyAndIgnoreMail = 3
    }

    /// <summary>
    /// An enum representing the options for handling collisions in a Obnevio repository.
    /// </summary>
    public enum CollisionHandlingDef
    {
        /// <summary>
        /// Create a new entry and automatically rename any name collisions.
        /// </summary>
        [XmlEnum("0")]
        AddNewDocAutoRename = 0,

        /// <summary>
        /// Create a new volume ID (another version) for an existing document.
        /// </summary>
        [XmlEnum("1")]
        AddNewVersion = 1
    }

    /// <summary>
    /// An enum representing the protocols to check for emails.
    /// </summary>
    public enum EmailProtocol
    {
        /// <summary>
        /// SMTP protocol
        /// </summary>
        [XmlEnum("0")]
        SMTP = 0,

        /// <summary>
        /// IMAP protocol
        /// </summary>
        [XmlEnum("1")]
        IMAP = 1
    }

    /// <summary>
    /// An enum representing the imap auth type.
    /// </summary>
    public enum ImapAuthType
    {
        /// <summary>
        /// The basic auth
        /// </summary>
        [XmlEnum("BasicAuth")]
        BasicAuth,
        /// <summary>
        /// The office365 o auth2
        /// </summary>
        [XmlEnum("Office365OAuth2")]
        Office365OAuth2,
        /// <summary>
        /// The google o auth2
        /// </summary>
        [XmlEnum("GoogleOAuth2")]
        GoogleOAuth2,
        /// <summary>
        /// The custom o auth2
        /// </summary>
        [XmlEnum("CustomOAuth2")]
        CustomOAuth2
    }

    /// <summary>
    /// An enum indicating the type of OAuth2 Grant to use for authentication.
    /// </summary>
    public enum OAuthGrantType
    {
        /// <summary>
        /// Authorization Code Grant
        /// </summary>
        [XmlEnum("AuthCode")]
        AuthCode,
        /// <summary>
        /// Client Credentials Grant
        /// </summary>
        [XmlEnum("ClientCredentials")]
        ClientCredentials,
        /// <summary>
        /// Resource Owner Password Credentials Grant
        /// </summary>
        [XmlEnum("Password")]
        Password
    }

    /// <summary>
    /// An enum that represents operators used in a rule condition.
    /// </summary>
    public enum Operator
    {
        /// <summary>
        /// Equal operator
        /// </summary>
        Equal,

        /// <summary>
        /// Greater operator
        /// </summary>
        Greater,

        /// <summary>
        /// Greater or equal operator
        /// </summary>
        GreaterOrEqual,

        /// <summary>
        /// Less operator
        /// </summary>
        Less,

        /// <summary>
        /// Less or equal operator
        /// </summary>
        LessOrEqual,

        /// <summary>
        /// Contain operator
        /// </summary>
        Contain,

        /// <summary>
        /// Start with operator
        /// </summary>
        StartWith,

        /// <summary>
        /// End with operator
        /// </summary>
        EndWith,

        /// <summary>
        /// Empty operator
        /// </summary>
        IsEmpty,

        /// <summary>
        /// Regex match operator
        /// </summary>
        MatchRegex,

        /// <summary>
        /// Between operator
        /// </summary>
        Between,

        /// <summary>
        /// Is in operator
        /// </summary>
        IsIn,

        /// <summary>
        /// Any in operator
        /// </summary>
        AnyIn,

        /// <summary>
        /// Unkonwn operator
        /// </summary>
        Unknown
    }
}
