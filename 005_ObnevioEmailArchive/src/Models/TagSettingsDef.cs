/*
 * Maps one LFTag entry of a profile: the tag name and its comment, both as XML attributes.
 */
using System;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{    
    [Serializable()]
    public class TagSettingsDef
    {
        [XmlAttribute(AttributeName = "Name")]
        public string TagName { get; set; }

        [XmlAttribute(AttributeName = "Comment")]
        public string Comment { get; set; }
    }
}
