/*
 * Holds one setting, the email protocol, which is read from an XML attribute named Protocol.
 */
namespace Obnevio.EmailArchive.Models
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class EmailServerSettingsDef
    {
        [XmlAttribute(AttributeName = "Protocol")]
        public EmailProtocol Protocol { get; set; }
    }
}
