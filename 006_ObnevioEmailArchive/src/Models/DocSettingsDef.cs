namespace Obnevio.EmailArchive.Models
{
    using System.Xml.Serialization;

    /// <summary>
    /// A serializable class for document settings definition.
    /// </summary>
    [System.Serializable]
    public class DocSettingsDef
    {
        /// <summary>
        /// Gets or sets the Obnevio document name.
        /// </summary>
        /// <value>
        /// The Obnevio document name.
        /// </value>
        [XmlAttribute(AttributeName = "DocName")]
        public string? DocName { get; set; }

        /// <summary>
        /// Gets or sets the repository path of the folder where the document will be archived to.
        /// </summary>
        /// <value>
        /// The repository path of the folder where the document will be archived to.
        /// </value>
        [XmlAttribute(AttributeName = "DocFolder")]
        public string? DocFolder { get; set; }

        /// <summary>
        /// Gets or sets the Obnevio repository volume name.
        /// </summary>
        /// <value>
        /// Obnevio repository volume name.
        /// </value>
        [XmlAttribute(AttributeName = "DocVolume")]
        public string? DocVolume { get; set; }

        /// <summary>
        /// Gets or sets the document template name.
        /// </summary>
        /// <value>
        /// The document template name.
        /// </value>
        [XmlAttribute(AttributeName = "DocTemplate")]
        public string? DocTemplate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to retain the extension of the Obnevio document.
        /// </summary>
        /// <value>
        /// <c>true</c> if to retain the extension of the filed document; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "RetainExtension")]
        public bool RetainExtension { get; set; }

        /// <summary>
        /// Gets or sets the collision handling option.
        /// </summary>
        /// <value>
        /// The collision handling option.
        /// </value>
        [XmlAttribute(AttributeName = "CollisionHandling")]
        public CollisionHandlingDef CollisionHandler { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to suppress metadata errors.
        /// </summary>
        /// <value>
        ///   <c>true</c> if to suppress metadata errors; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "SuppressMetadataErrors")]
        public bool SuppressMetadataErrors { get; set; }
    }
}
