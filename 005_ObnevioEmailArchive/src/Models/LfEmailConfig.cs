/*
 * Describes the service configuration file, whose root Configuration element holds SMTP, Import,
 * Cache, Database and WebServer sections. The root constructor builds every section, so a section
 * absent from the XML still yields an object instead of null. Only SmtpConfiguration and
 * WebServerConfiguration set explicit defaults: SMTP port 25, web server port 6953 and an empty
 * TLS block. The other sections keep zero, false and null until the XML supplies values. SMTP, TLS
 * and WebServer values are child elements, while Import, Cache and Database values are attributes
 * on their section element.
 */
using System;

namespace Obnevio.EmailArchive.Models
{
    [Serializable()]
    [System.Xml.Serialization.XmlRoot(ElementName = "Configuration", IsNullable = false)]
    public class Configuration
    {
        [System.Xml.Serialization.XmlElement("SMTP")]
        public SmtpConfiguration Smtp { get; set; }

        [System.Xml.Serialization.XmlElement("Import")]
        public ImportConfiguration Import { get; set; }

        [System.Xml.Serialization.XmlElement("Cache")]
        public CacheConfiguration Cache { get; set; }

        [System.Xml.Serialization.XmlElement("Database")]
        public DatabaseConfiguration Database { get; set; }

        [System.Xml.Serialization.XmlElement("WebServer")]
        public WebServerConfiguration WebServer { get; set; }

        public Configuration()
        {
            Smtp = new SmtpConfiguration();
            Import = new ImportConfiguration();
            Cache = new CacheConfiguration();
            Database = new DatabaseConfiguration();
            WebServer = new WebServerConfiguration();
        }
    }

    [Serializable()]
    public class SmtpConfiguration
    {
        [System.Xml.Serialization.XmlElement("MaxEmailSize")]
        public long MaxEmailSize { get; set; }

        /// <summary>
        /// The element RequireTLS maps to RequireSecure, and the TLS element below likewise maps to
        /// Secure.
        /// </summary>
        [System.Xml.Serialization.XmlElement("RequireTLS")]
        public bool RequireSecure { get; set; }

        [System.Xml.Serialization.XmlElement("TLS")]
        public TlsConfiguration Secure { get; set; }

        [System.Xml.Serialization.XmlElement("Port")]
        public int Port { get; set; }

        public SmtpConfiguration()
        {
            Secure = new TlsConfiguration();
            // 25 is the standard SMTP port. It applies when the SMTP section has no Port element.
            Port = 25;
        }
    }

    [Serializable()]
    public class TlsConfiguration
    {
        [System.Xml.Serialization.XmlElement("Thumbprint")]
        public string CertificateThumbprint { get; set; }

        [System.Xml.Serialization.XmlElement("ClientCertificateRequired")]
        public bool ClientCertificateRequired { get; set; }

        [System.Xml.Serialization.XmlElement("CheckClientCertificate")]
        public bool CheckClientCertificate { get; set; }
    }

    [Serializable()]
    public class ImportConfiguration
    {
        /// <summary>
        /// Without a ThreadCount attribute this stays 0, because no default is set here.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("ThreadCount")]
        public int ThreadCount { get; set; }

        /// <summary>
        /// In the format of "hh:mm:ss"
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("SessionIdleTimeOut")]
        public string SessionIdleTimeOut { get; set; }
    }

    [Serializable()]
    public class CacheConfiguration
    {
        /// <summary>
        /// All integer cache settings default to 0 when their attribute is absent, and no unit is
        /// stated for the intervals.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Location")]
        public string Location { get; set; }

        [System.Xml.Serialization.XmlAttribute("QueueCapability")]
        public int QueueCapability { get; set; }

        [System.Xml.Serialization.XmlAttribute("PartialMessageReceiveTimeout")]
        public int PartialMessageReceiveTimeout { get; set; }

        [System.Xml.Serialization.XmlAttribute("RetryInterval")]
        public int RetryInterval { get; set; }

        [System.Xml.Serialization.XmlAttribute("CompactInterval")]
        public int CompactInterval { get; set; }
    }

    [Serializable()]
    public class DatabaseConfiguration
    {
        [System.Xml.Serialization.XmlAttribute("Location")]
        public string Location { get; set; }

        /// <summary>
        /// Unlike the cache intervals, these attributes name their unit, minutes, in the attribute
        /// name.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("OAuthRefreshIntervalInMinutes")]
        public int OAuthRefreshIntervalInMinutes { get; set; }

        [System.Xml.Serialization.XmlAttribute("OAuthCleanupIntervalInMinutes")]
        public int OAuthCleanupIntervalInMinutes { get; set; }

        [System.Xml.Serialization.XmlAttribute("OAuthCacheLifetimeInMinutes")]
        public int OAuthCacheLifetimeInMinutes { get; set; }
    }

    [Serializable()]
    public class WebServerConfiguration
    {
        [System.Xml.Serialization.XmlElement("Port")]
        public int Port { get; set; }

        public WebServerConfiguration()
        {
            // Default web server port, used when the WebServer section has no Port element.
            this.Port = 6953;
        }
    }
}
