/*
 * Holds the document-level archive settings of a profile's DocSettings element. Every property is
 * written as an XML attribute.
 */
using System;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{
    [Serializable()]
    public class DocSettingsDef
    {
        [XmlAttribute(AttributeName = "DocName")]
        public string DocName { get; set; }

        [XmlAttribute(AttributeName = "DocFolder")]
        public string DocFolder { get; set; }

        [XmlAttribute(AttributeName = "DocVolume")]
        public string DocVolume { get; set; }

        [XmlAttribute(AttributeName = "DocTemplate")]
        public string DocTemplate { get; set; }

        [XmlAttribute(AttributeName = "RetainExtension")]
        public bool RetainExtension { get; set; }

        /// <summary>
        /// The XML attribute is named CollisionHandling while the property is CollisionHandler. The
        /// enum is written by its member name.
        /// </summary>
        [XmlAttribute(AttributeName = "CollisionHandling")]
        public CollisionHandlingDef CollisionHandler { get; set; }

        [XmlAttribute(AttributeName = "SuppressMetadataErrors")]
        public bool SuppressMetadataErrors { get; set; }
    }
}
