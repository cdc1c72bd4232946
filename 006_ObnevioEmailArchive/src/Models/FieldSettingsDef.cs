namespace Obnevio.EmailArchive.Models
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// A serializable class for field settings definition class.
    /// </summary>
    [System.Serializable]
    public class FieldSettingsDef
    {
        /// <summary>
        /// Gets or sets the name of the field.
        /// </summary>
        /// <value>
        /// The name of the field.
        /// </value>
        [XmlAttribute(AttributeName = "Name")]
        public string? FieldName { get; set; }

        /// <summary>
        ///  Gets or sets the collection of values of the field.
        /// </summary>
        /// <value>
        /// The collection of values of the field.
        /// </value>
        [XmlElement(ElementName = "Value")]
        public List<string>? Values { get; set; }
    }
}
