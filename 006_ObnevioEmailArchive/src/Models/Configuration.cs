namespace Obnevio.EmailArchive.Models
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// A serializable class for the Configuration xml file that store settings for MailServer service.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Configuration", IsNullable = false)]
    public class Configuration
    {
        /// <summary>
        /// Gets or sets the SMTP configurations.
        /// </summary>
        /// <value>
        /// The SMTP configurations.
        /// </value>
        [XmlElement("SMTP")]
        public SmtpConfiguration Smtp { get; set; }

        /// <summary>
        /// Gets or sets the import processing configurations.
        /// </summary>
        /// <value>
        /// The import processing configurations.
        /// </value>
        [XmlElement("Import")]
        public ImportConfiguration Import { get; set; }

        /// <summary>
        /// Gets or sets the cache configurations.
        /// </summary>
        /// <value>
        /// The cache configurations.
        /// </value>
        [XmlElement("Cache")]
        public CacheConfiguration Cache { get; set; }

        /// <summary>
        /// Gets or sets the database configurations.
        /// </summary>
        /// <value>
        /// The database configurations.
        /// </value>
        [XmlElement("Database")]
        public DatabaseConfiguration Database { get; set; }

        /// <summary>
        /// Gets or sets the web server configurations.
        /// </summary>
        /// <value>
        /// The web server configurations.
        /// </value>
        [XmlElement("WebServer")]
        public WebServerConfiguration WebServer { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Configuration"/> class.
        /// </summary>
        public Configuration()
        {
            // Every section is created here so code that reads a loaded or new configuration can
            // reach Smtp, Import, Cache, Database and WebServer without null checks. XmlSerializer
            // runs this constructor before it reads the file, so a section missing from the XML
            // keeps its default object rather than becoming null.
            this.Smtp = new SmtpConfiguration();
            // Import starts with ThreadCount at zero and a null SessionIdleTimeOut, because
            // ImportConfiguration sets no defaults of its own. Anything that needs a positive
            // thread count has to supply it from the file or check for zero.
            this.Import = new ImportConfiguration();
            // Cache also starts with zero in every interval and capacity field and a null
            // Location. A file that leaves out one of these attributes therefore reads back as
            // zero, not as some other default.
            this.Cache = new CacheConfiguration();
            // Database starts with zero for all three OAuth intervals and a null Location, for the
            // same reason.
            this.Database = new DatabaseConfiguration();
            // WebServer is the only section apart from Smtp that sets a non-zero default, the port
            // assigned in its own constructor.
            this.WebServer = new WebServerConfiguration();
        }
    }

    /// <summary>
    /// A serializable class for SMTP configurations.
    /// </summary>
    [Serializable]
    public class SmtpConfiguration
    {
        /// <summary>
        /// Gets or sets the maximum size of the email for processing.
        /// </summary>
        /// <value>
        /// The maximum size of the email.
        /// </value>
        [XmlElement("MaxEmailSize")]
        public long MaxEmailSize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the SMTP server accepts only secure connections.
        /// </summary>
        /// <value>
        /// <c>true</c> if to requires secure mode; otherwise, <c>false</c>.
        /// </value>
        [XmlElement("RequireTLS")]
        public bool RequireSecure { get; set; }

        /// <summary>
        /// Gets or sets the secure configuration TLS.
        /// </summary>
        /// <value>
        /// The secure configuration TLS.
        /// </value>
        [XmlElement("TLS")]
        public TlsConfiguration Secure { get; set; }

        /// <summary>
        /// Gets or sets the port the SMTP server listens to.
        /// </summary>
        /// <value>
        /// The port number.
        /// </value>
        [XmlElement("Port")]
        public int Port { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpConfiguration"/> class.
        /// </summary>
        public SmtpConfiguration()
        {
            // Secure is created here so a TLS element missing from the file leaves an empty
            // TlsConfiguration with a null thumbprint and both flags false, rather than a null
            // reference.
            this.Secure = new TlsConfiguration();
            // The SMTP port defaults to 25 when the Port element is absent. MaxEmailSize and
            // RequireSecure get no default, so they read back as 0 and false.
            this.Port = 25;
        }
    }

    /// <summary>
    /// A serializable class for a TLS configuration.
    /// </summary>
    [Serializable]
    public class TlsConfiguration
    {
        /// <summary>
        /// Gets or sets the TLS certificate identification, which is a value indicating the unique SHA-1 hash id of a certificate in Local Computer store.
        /// </summary>
        /// <value>
        /// The certificate thumb print.
        /// </value>
        [XmlElement("Thumbprint")]
        public string? CertificateThumbprint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the SMTP server requires a client certificate.
        /// </summary>
        /// <value>
        /// <c>true</c> if [secure connection required client certificate]; otherwise, <c>false</c>.
        /// </value>
        [XmlElement("ClientCertificateRequired")]
        public bool ClientCertificateRequired { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the SMTP server would check for a client certificate for chain and validity.
        /// </summary>
        /// <value>
        /// <c>true</c> if the SMTP server checks for client certificate chain and validity; otherwise, <c>false</c>.
        /// </value>
        [XmlElement("CheckClientCertificate")]
        public bool CheckClientCertificate { get; set; }
    }

    /// <summary>
    /// A serializable class for Import processing configuration.
    /// </summary>
    [Serializable]
    public class ImportConfiguration
    {
        /// <summary>
        /// Gets or sets the number of threads the service.
        /// </summary>
        /// <value>
        /// The thread count the service.
        /// </value>
        [XmlAttribute(AttributeName = "ThreadCount")]
        public int ThreadCount { get; set; }

        /// <summary>
        /// Gets or sets the SMTP session idle timeout in seconds.
        /// </summary>
        /// <value>
        /// The SMTP session idle timeout.
        /// </value>
        [XmlAttribute(AttributeName = "SessionIdleTimeOut")]
        public string? SessionIdleTimeOut { get; set; }
    }

    /// <summary>
    /// A serializable class for the cache configuration.
    /// </summary>
    [Serializable]
    public class CacheConfiguration
    {
        /// <summary>
        /// Gets or sets the email storage location.
        /// </summary>
        /// <value>
        /// The location of the cache.
        /// </value>
        [XmlAttribute(AttributeName = "Location")]
        public string? Location { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of emails can be handled by the service.
        /// </summary>
        /// <value>
        /// The queue capability.
        /// </value>
        [XmlAttribute(AttributeName = "QueueCapability")]
        public int QueueCapability { get; set; }

        /// <summary>
        /// Gets or sets the partial message timeout threshold for the service to clean partially received email messages in minutes.
        /// </summary>
        /// <value>
        /// The partial message timeout in minutes.
        /// </value>
        [XmlAttribute(AttributeName = "PartialMessageReceiveTimeout")]
        public int PartialMessageReceiveTimeout { get; set; }

        /// <summary>
        /// Gets or sets the import failure retry interval in hours. The processor will retry the failed emails periodically based on this interval.
        /// </summary>
        /// <value>
        /// The retry interval in hours.
        /// </value>
        [XmlAttribute(AttributeName = "RetryInterval")]
        public int RetryInterval { get; set; }

        /// <summary>
        /// Gets or sets the compact interval. The processor will compact the database periodically based on this interval.
        /// </summary>
        /// <value>
        /// The compact interval in hours.
        /// </value>
        [XmlAttribute(AttributeName = "CompactInterval")]
        public int CompactInterval { get; set; }
    }

    /// <summary>
    /// A serializable class for database configuration.
    /// </summary>
    [Serializable]
    public class DatabaseConfiguration
    {
        /// <summary>
        /// Gets or sets the location of the database.
        /// </summary>
        [XmlAttribute(AttributeName = "Location")]
        public string? Location { get; set; }

        /// <summary>
        /// Gets or sets the OAuth connections refresh interval in minutes.
        /// </summary>
        [XmlAttribute(AttributeName = "OAuthRefreshIntervalInMinutes")]
        public int OAuthRefreshIntervalInMinutes { get; set; }

        /// <summary>
        /// Gets or sets the OAuth connections cleanup interval in minutes.
        /// </summary>
        [XmlAttribute(AttributeName = "OAuthCleanupIntervalInMinutes")]
        public int OAuthCleanupIntervalInMinutes { get; set; }

        /// <summary>
        /// Gets or sets the OAuth connections cache lifetime in minutes.
        /// </summary>
        [XmlAttribute(AttributeName = "OAuthCacheLifetimeInMinutes")]
        public int OAuthCacheLifetimeInMinutes { get; set; }
    }

    /// <summary>
    /// A serializable class for web server configuration.
    /// </summary>
    [Serializable]
    public class WebServerConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebServerConfiguration"/> class.
        /// </summary>
        public WebServerConfiguration()
        {
            // The web server port defaults to 6953 when the Port element is absent from the file.
            this.Port = 6953;
        }

        /// <summary>
        /// Gets or sets the port that web server listen on
        /// </summary>
        [XmlElement(ElementName = "Port")]
        public int Port { get; set; }
    }
}
