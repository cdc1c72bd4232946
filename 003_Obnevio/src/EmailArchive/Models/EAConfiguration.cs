using Obnevio.EmailArchive.Repository;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

namespace Obnevio.EmailArchive.Models
{
    /// <summary>
    /// Defines the tags that can be used to get or set attachment settings
    /// </summary>
    [Serializable]
    public class AttachmentSettingsDef
    {
        /// <summary>
        /// Constructs an instance of class <see cref="AttachmentSettingsDef"/> with default values.
        /// </summary>
        public AttachmentSettingsDef()
        {
            // Default value
            // ignore inline attachment
            IgnoreInlineAttachment = true;
        }

        /// <summary>
        /// Determines what attachments will be imported with the message. 
        /// Values can be 0-All Attachments, 1-None, 2-List 
        /// </summary>
        [XmlAttribute(AttributeName = "AttachmentHandling")]
        public AttachmentHandling AttachmentHandle { get; set; }

        /// <summary>
        /// Determines whether we will import each attachment as an individual document, or we will import one document and save all the attachments into it.
        /// </summary>
        [XmlAttribute(AttributeName = "FileDistributionList")]
        public bool FileDistributionList { get; set; }

        /// <summary>
        ///  If the list option is selected for "AttachmentHandling", the string will be used to specify attachment extensions.
        /// </summary>
        [XmlAttribute(AttributeName = "AttachmentExtensionList")]
        public string AttachmentExtensionList { get; set; }

        /// <summary>
        ///  Determines whether to to import and link inline attachments of the message.
        /// </summary>
        [XmlAttribute(AttributeName = "IgnoreInlineAttachment")]
        public bool IgnoreInlineAttachment { get; set; }

        /// <summary>
        /// Determines whether to to apply metadata entered in Import Agent to attachments.
        /// </summary>
        [XmlAttribute(AttributeName = "ApplyMailFieldsToAttachments")]
        public bool ApplyMailFieldsToAttachments { get; set; }

        /// <summary>
        /// Determines whether we will create links between message and attachment(s).
        /// </summary>
        [XmlAttribute(AttributeName = "LinkMessageWithAttachments")]
        public bool LinkMessageWithAttachments { get; set; }

        /// <summary>
        /// This is the name of the link that is created when the source document is linked to the target attachments.
        /// </summary>
        [XmlAttribute(AttributeName = "MessageToAttachmentLinkName")]
        public string MessageToAttachmentLinkName { get; set; }

        /// <summary>
        /// This is the name of the link that is created when attachments are linking to the  message.
        /// </summary>
        [XmlAttribute(AttributeName = "AttachmentToMessageLinkName")]
        public string AttachmentToMessageLinkName { get; set; }

        /// <summary>
        /// Link comment for attachment links. If it's null or empty user name will be used as comment.
        /// </summary>
        [XmlAttribute(AttributeName = "AttachmentLinkComment")]
        public string AttachmentLinkComment { get; set; }

        /// <summary>
        /// Determines whether we will create links between message and distribution file.
        /// </summary>
        [XmlAttribute(AttributeName = "LinkMessageWithDistributionList")]
        public bool LinkMessageWithDistributionList { get; set; }

        /// <summary>
        /// This is the name of the link that is created when the message is linked to the distribution file.
        /// </summary>
        [XmlAttribute(AttributeName = "MessageToDistributionListLinkName")]
        public string MessageToDistributionListLinkName { get; set; }

        /// <summary>
        /// This is the name of the link that is created when distribution is linked to the  message.
        /// </summary>
        [XmlAttribute(AttributeName = "DistributionListToMessageLinkName")]
        public string DistributionListToMessageLinkName { get; set; }

        /// <summary>
        /// Link comment for distribution link. 
        /// If it's null or empty user name will be used as comment.
        /// </summary>
        [XmlAttribute(AttributeName = "DistributionListLinkComment")]
        public string DistributionListLinkComment { get; set; }

        /// <summary>
        /// Determines whether file extensions are retained if the template is specified in the profile.
        /// </summary>
        [XmlAttribute(AttributeName = "RetainExtension")]
        public bool RetainExtension { get; set; }

        /// <summary>
        /// Determines what action is taken if a collision occurs when the document name property is applied.
        /// </summary>
        [XmlAttribute(AttributeName = "CollisionHandling")]
        public CollisionHandlingDef CollisionHandler { get; set; }

        /// <summary>
        /// Determines whether the document name property will be applied
        /// </summary>
        [XmlAttribute(AttributeName = "CustomizeAttachmentName")]
        public bool CustomizeAttachmentName { get; set; }

        /// <summary>
        /// Defines the name of the document name property which is only used when CustomizeAttachmentName is true
        /// </summary>
        [XmlAttribute(AttributeName = "AttachmentName")]
        public string AttachmentName { get; set; }
    }

    /// <summary>
    /// Defines the configurations of Email Archive Cloud Service(OAuth).
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Cloud", IsNullable = false)]
    public class CloudConfiguration
    {
        /// <summary>
        /// Gets or sets the Acs end point.
        /// </summary>
        [XmlElement("AcsEndPoint")]
        public string AcsEndPoint { get; set; }

        /// <summary>
        /// Gets or sets the Acs application client ID.
        /// </summary>
        [XmlElement("AcsApplicationKey")]
        public string AcsApplicationKey { get; set; }

        /// <summary>
        /// Gets or sets the Acs application client secret.
        /// </summary>
        [XmlElement("AcsSharedSecret")]
        public string AcsSharedSecret { get; set; }
    }

    /// <summary>
    /// Defines the configurations of Email Archive Cloud Service(OAuth).
    /// </summary>
    [Serializable]
    public class CloudRepositorySettingsDef
    {
        /// <summary>
        /// Gets or sets the Acs end point.
        /// </summary>
        public string AcsEndPoint { get; set; }

        /// <summary>
        /// Gets or sets the Cloud account ID.
        /// </summary>
        public string AccountId { get; set; }

        /// <summary>
        /// Gets or sets the Acs application client ID.
        /// </summary>
        public string ApplicationKey { get; set; }

        /// <summary>
        /// Gets or sets the Repository ID.
        /// </summary>
        public string ResourceId { get; set; }
    }

    /// <summary>
    /// A model class representing serviceconfiguration.xml
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Configuration", IsNullable = false)]
    public class Configuration
    {
        /// <summary>
        /// SMTP configuration.
        /// </summary>
        [XmlElement("SMTP")]
        public SmtpConfiguration Smtp { get; set; }

        /// <summary>
        /// Import configuration.
        /// </summary>
        [XmlElement("Import")]
        public ImportConfiguration Import { get; set; }

        /// <summary>
        /// Cache configuration.
        /// </summary>
        [XmlElement("Cache")]
        public CacheConfiguration Cache { get; set; }

        /// <summary>
        /// Database configuration.
        /// </summary>
        [XmlElement("Database")]
        public DatabaseConfiguration Database { get; set; }

        /// <summary>
        /// Web Server configuration.
        /// </summary>
        [XmlElement("WebServer")]
        public WebServerConfiguration WebServer { get; set; }

        /// <summary>
        /// Create an instance of class <see cref="Configuration"/>.
        /// </summary>
        public Configuration()
        {
            this.Smtp = new SmtpConfiguration();
            this.Import = new ImportConfiguration();
            this.Cache = new CacheConfiguration();
            this.Database = new DatabaseConfiguration();
            this.WebServer = new WebServerConfiguration();
        }
    }

    /// <summary>
    /// Defines model for SMTP Configuration
    /// </summary>
    [Serializable]
    public class SmtpConfiguration
    {
        /// <summary>
        /// Maximum size of email allowed before rejecting the email.
        /// </summary>
        [XmlElement("MaxEmailSize")]
        public long MaxEmailSize { get; set; }

        /// <summary>
        /// Determines whether a secure (TLS) SMTP connection is required.
        /// </summary>
        [XmlElement("RequireTLS")]
        public bool RequireSecure { get; set; }

        /// <summary>
        /// Defines configuration for secure incoming SMTP connection
        /// </summary>
        [XmlElement("TLS")]
        public TlsConfiguration Secure { get; set; }
        /// <summary>
        /// The port on which the service is to listen for emails from SMTP connections.
        /// </summary>
        [XmlElement("Port")]
        public int Port { get; set; }

        /// <summary>
        /// Instantiate an instance of <see cref="SmtpConfiguration"/>.
        /// </summary>
        public SmtpConfiguration()
        {
            this.Secure = new TlsConfiguration();
            this.Port = 25;
        }
    }

    /// <summary>
    /// Defines the configurations for secured connection using SSL or TLS v1.1-1.2
    /// </summary>
    [Serializable]
    public class TlsConfiguration
    {
        /// <summary>
        /// Certificate thumbprint in hexadecimal format
        /// </summary>
        [XmlElement("Thumbprint")]
        public string CertificateThumbprint { get; set; }

        /// <summary>
        /// Determines whether client certificate is required and to be checked from SMTP connection.
        /// The clients must be trusting the issuer for the certificate.
        /// Only applicable when secured SMTP connection is enabled.
        /// </summary>
        [XmlElement("ClientCertificateRequired")]
        public bool ClientCertificateRequired { get; set; }

        /// <summary>
        /// Determines whether CRL(Certificate Revocation List) is to be checked for the validity of the certificate.
        /// </summary>
        [XmlElement("CheckClientCertificate")]
        public bool CheckClientCertificate { get; set; }
    }

    /// <summary>
    /// Defines import related configuration
    /// </summary>
    [Serializable]
    public class ImportConfiguration
    {
        /// <summary>
        /// The thread count which determines the multi-threading aspect of message processing and profile invoker
        /// </summary>
        [XmlAttribute(AttributeName = "ThreadCount")]
        public int ThreadCount { get; set; }

        /// <summary>
        /// Session Idle Time out in minutes
        /// </summary>
        [XmlAttribute(AttributeName = "SessionIdleTimeOut")]
        public string SessionIdleTimeOut { get; set; }
    }

    /// <summary>
    /// Defines cache related configurations
    /// </summary>
    [Serializable]
    public class CacheConfiguration
    {
        /// <summary>
        /// The path of the directory where cache files are at
        /// </summary>
        [XmlAttribute(AttributeName = "Location")]
        public string Location { get; set; }

        /// <summary>
        /// The maximum number of cache files in queue capability in cache directory.
        /// </summary>
        [XmlAttribute(AttributeName = "QueueCapability")]
        public int QueueCapability { get; set; }

        /// <summary>
        /// The timout length in milliseconds when awaiting completion of a partial email.
        /// </summary>
        [XmlAttribute(AttributeName = "PartialMessageReceiveTimeout")]
        public int PartialMessageReceiveTimeout { get; set; }

        /// <summary>
        /// The timout length in milliseconds when awaiting an import retry after failure.
        /// </summary>
        [XmlAttribute(AttributeName = "RetryInterval")]
        public int RetryInterval { get; set; }

        /// <summary>
        /// The interval time ( for every 10 minutes, default ) before compact/rebuild cache database
        /// </summary>
        [XmlAttribute(AttributeName = "CompactInterval")]
        public int CompactInterval { get; set; }
    }

    /// <summary>
    /// Defines configurations relevant to Email Archive's database for persisting cache data
    /// </summary>
    [Serializable]
    public class DatabaseConfiguration
    {
        /// <summary>
        /// Directory path to where Email Archive's database files are to be stored.
        /// </summary>
        [XmlAttribute(AttributeName = "Location")]
        public string Location { get; set; }


        /// <summary>
        /// The number of minutes between each run which refreshes Oauth tokens.
        /// </summary>
        [XmlAttribute(AttributeName = "OAuthRefreshIntervalInMinutes")]
        public int OAuthRefreshIntervalInMinutes { get; set; }


        /// <summary>
        /// The number of minutes between each run which removes expired Oauth cache.
        /// </summary>
        [XmlAttribute(AttributeName = "OAuthCleanupIntervalInMinutes")]
        public int OAuthCleanupIntervalInMinutes { get; set; }

        /// <summary>
        /// The number of minutes before rechecking for user authentication using Oauth cache.
        /// </summary>
        [XmlAttribute(AttributeName = "OAuthCacheLifetimeInMinutes")]
        public int OAuthCacheLifetimeInMinutes { get; set; }
    }

    /// <summary>
    /// Defines web server configurations
    /// </summary>
    [Serializable]
    public class WebServerConfiguration
    {
        /// <summary>
        /// The port on which to listen to connections for administration.
        /// </summary>
        [XmlElement("Port")]
        public int Port { get; set; }

        public WebServerConfiguration()
        {
            this.Port = 6953;
        }
    }

    /// <summary>
    /// Defines the tags that can be used to get or set document settings
    /// </summary>
    [Serializable]
    public class DocSettingsDef
    {
        /// <summary>
        /// Name of the document 
        /// </summary>
        [XmlAttribute(AttributeName = "DocName")]
        public string DocName { get; set; }

        /// <summary>
        /// Folder to be used for this profile. If not specified, default to root folder.
        /// </summary>
        [XmlAttribute(AttributeName = "DocFolder")]
        public string DocFolder { get; set; }

        /// <summary>
        /// Volume for this profile. If users don't specify thr volume, importing can only be performed in a simple volume.
        /// </summary>
        [XmlAttribute(AttributeName = "DocVolume")]
        public string DocVolume { get; set; }

        /// <summary>
        /// Template to be used for this profile. default to desktop document
        /// </summary>
        [XmlAttribute(AttributeName = "DocTemplate")]
        public string DocTemplate { get; set; }

        /// <summary>
        /// Determines whether file extensions are retained if the template is specified in the profile.
        /// </summary>
        [XmlAttribute(AttributeName = "RetainExtension")]
        public bool RetainExtension { get; set; }

        /// <summary>
        /// Determines what action is taken if a collision occurs when the document name property is applied.
        /// </summary>
        [XmlAttribute(AttributeName = "CollisionHandling")]
        public CollisionHandlingDef CollisionHandler { get; set; }

        /// <summary>
        /// Determines whether errors associated with storing metadata should be suppressed
        /// </summary>
        [XmlAttribute(AttributeName = "SuppressMetadataErrors")]
        public bool SuppressMetadataErrors { get; set; }
    }

    /// <summary>
    /// Defines how the email profile rule should behave when it has a RuleGroups or a Rules of more than 1
    /// </summary>
    [Serializable]
    public class EARuleDef
    {
        /// <summary>
        /// Constructs a new instance of <see cref="EARuleDef"/> with default values.
        /// </summary>
        public EARuleDef()
        {
            IsConjunction = true;
            Rules = new List<Rule>();
            RuleGroups = new List<EARuleDef>();
        }

        /// <summary>
        /// Determine if the whole group is negated.
        /// </summary>
        [XmlAttribute(AttributeName = "IsNegated")]
        public bool IsNegated { get; set; }

        /// <summary>
        /// Determine if the rules/ruleGroups are conjunction i.e. AND
        /// </summary>
        [XmlAttribute(AttributeName = "IsConjunction")]
        public bool IsConjunction { get; set; }

        /// <summary>
        /// The rules in the rule group
        /// </summary>
        [XmlElement(ElementName = "Rule")]
        public List<Rule> Rules { get; set; }

        /// <summary>
        /// The rule groups within the rule group
        /// </summary>
        [XmlElement(ElementName = "RuleDef")]
        public List<EARuleDef> RuleGroups { get; set; }
    }

    /// <summary>
    /// Defines how the email profile rule should behave
    /// </summary>
    [Serializable]
    public class Rule
    {
        /// <summary>
        /// The message meta key to be checked on. Only support Email Headers right now
        /// </summary>
        [XmlAttribute(AttributeName = "Key")]
        public string Key { get; set; }

        /// <summary>
        /// Determine the comparator and comparison mechanism when we are doing routing.
        /// I.e. Is the value parsed to be a number, a string, etc.
        /// </summary>
        [XmlAttribute(AttributeName = "Operator")]
        public string Operator { get; set; }

        /// <summary>
        /// Determine whether we are going to check against the whole values collection or just one value of the collection
        /// </summary>
        [XmlElement(ElementName = "Value")]
        public List<string> Value { get; set; }
    }

    /// <summary>
    /// Defines a list of rules for email routing
    /// </summary>
    [XmlRoot(ElementName = "RouteDef", IsNullable = false)]
    public class EmailRouting
    {
        /// <summary>
        /// Constructs an instance of <see cref="EmailRouting"/> with default values.
        /// </summary>
        public EmailRouting()
        {
            RouteList = new List<RouteRule>();
        }

        /// <summary>
        /// The route rules list.
        /// </summary>
        [XmlElement(ElementName = "Route")]
        public List<RouteRule> RouteList { get; set; }
    }

    /// <summary>
    /// Defines the EA route item
    /// </summary>
    public class RouteRule
    {
        /// <summary>
        /// Gets or sets the unique identifier of an EA route item.
        /// </summary>
        [XmlAttribute(AttributeName = "UniqueId")]
        public string UniqueId { get; set; }
    }

    /// <summary>
    /// A XML configuration model class for the email server settings.
    /// </summary>
    [Serializable]
    public class EmailServerSettingsDef
    {
        /// <summary>
        /// The mail server protocol. IMAP or POP
        /// </summary>
        [XmlAttribute(AttributeName = "Protocol")]
        public EmailProtocol Protocol { get; set; }
    }

    /// <summary>
    /// Defines the tags that can be used to get or set profile settings in config file
    /// </summary>
    [Serializable]
    public class FieldSettingsDef
    {
        /// <summary>
        /// Field name
        /// </summary>
        [XmlAttribute(AttributeName = "Name")]
        public string FieldName { get; set; }

        /// <summary>
        /// Field Value list
        /// </summary>
        [XmlElement(ElementName = "Value")]
        public List<string> Values { get; set; }
    }
}
