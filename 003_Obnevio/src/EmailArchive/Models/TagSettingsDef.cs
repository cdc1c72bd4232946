/*
 * One tag entry, written as an "LFTag" element with Name and Comment attributes.
 */
using System;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{
    /// <summary>
    /// Defines a tag
    /// </summary>
    [Serializable]
    public class TagSettingsDef
    {
        [XmlAttribute(AttributeName = "Name")]
        public string TagName { get; set; }
        [XmlAttribute(AttributeName = "Comment")]
        public string Comment { get; set; }
    }
}
