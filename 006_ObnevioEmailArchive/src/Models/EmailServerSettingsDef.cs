namespace Obnevio.EmailArchive.Models
{
    using System.Xml.Serialization;

    /// <summary>
    /// A serializable class for email server settings.
    /// </summary>
    [System.Serializable]
    public class EmailServerSettingsDef
    {
        /// <summary>
        /// Gets or sets the email protocol.
        /// </summary>
        /// <value>
        /// The email protocol.
        /// </value>
        [XmlAttribute(AttributeName = "Protocol")]
        public EmailProtocol Protocol { get; set; }
    }
}
