/*
 * Holds three string settings read by XmlSerializer from an XML document whose root element is
 * "Cloud". Each value comes from a child element of the same name. The non-nullable root means the
 * serializer treats the root as required rather than allowing it to be nil.
 */
namespace Obnevio.EmailArchive.Models
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents an object to deserialize email archive confidential configuration properties to.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Cloud", IsNullable = false)]
    public class CloudConfiguration
    {
        [XmlElement("AcsEndPoint")]
        public string AcsEndPoint
        {
            get;
            set;
        }

        [XmlElement("AcsApplicationKey")]
        public string AcsApplicationKey
        {
            get;
            set;
        }

        [XmlElement("AcsSharedSecret")]
        public string AcsSharedSecret
        {
            get;
            set;
        }
    }
}
