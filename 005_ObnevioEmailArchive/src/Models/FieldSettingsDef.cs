/*
 * Maps one LFField entry: the field name as a Name attribute and each value as a repeated Value
 * element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{    
    [Serializable()]
    public class FieldSettingsDef
    {
        [XmlAttribute(AttributeName = "Name")]
        public string FieldName { get; set; }

        [XmlElement(ElementName = "Value")]
        public List<string> Values { get; set; }
    }
}
