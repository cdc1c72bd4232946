/*
 * Root object of a profile, read and written as a "Profile" XML element. The constructor gives
 * every nested settings object and both lists a non-null value, so sections missing from a file
 * keep these defaults after reading. The IMAP section is written only when the email protocol is
 * IMAP, and two properties are kept out of the XML entirely.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{
    /// <summary>
    /// Defines a profile
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Profile", IsNullable = false)]
    public sealed class ImportProfile
    {
        public ImportProfile()
        {
            // A SchemaVersion attribute in the file replaces this default when read.
            SchemaVersion = "1.1";
            RuleDef = new EARuleDef();
            EmailServerSettings = new EmailServerSettingsDef();
            ImapServerSettings = new ImapServerSettingsDef();
            RepositorySettings = new RepositorySettingsDef();
            DocumentSettings = new DocSettingsDef();
            AttachmentSettings = new AttachmentSettingsDef();
            FieldSettings = new List<FieldSettingsDef>();
            TagsSettings = new List<TagSettingsDef>();
            ImportSettings = new ImportSettingsDef();            
        }

        [XmlAttribute(AttributeName = "SchemaVersion")]
        public string SchemaVersion { get; set; }

        [XmlAttribute(AttributeName = "UID")]
        public string UID { get; set; }

        [XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }

        [XmlIgnore]
        public string Path { get; set; }

        [XmlAttribute(AttributeName = "Address")]
        public string Address { get; set; }

        [XmlAttribute(AttributeName = "Disabled")]
        public bool Disabled { get; set; }

        [XmlElement(ElementName = "RuleDef")]
        public EARuleDef RuleDef { get; set; }

        [XmlElement(ElementName = "EmailServerSettings")]
        public EmailServerSettingsDef EmailServerSettings { get; set; }

        [XmlElement(ElementName = "ImapServerSettings")]
        public ImapServerSettingsDef ImapServerSettings { get; set; }

        /// <summary>
        /// XmlSerializer calls this ShouldSerialize method: with Protocol SMTP or no
        /// EmailServerSettings the ImapServerSettings element is left out, though it is still read
        /// if present.
        /// </summary>
        public bool ShouldSerializeImapServerSettings()
        {
            return EmailServerSettings != null && EmailServerSettings.Protocol == EmailProtocol.IMAP;
        }

        [XmlElement(ElementName = "RepositorySettings")]
        public RepositorySettingsDef RepositorySettings { get; set; }

        [XmlIgnore]
        public CloudRepositorySettingsDef CloudRepositorySettings { get; set; }

        [XmlElement(ElementName = "DocSettings")]
        public DocSettingsDef DocumentSettings { get; set; }

        [XmlElement(ElementName = "AttachmentSettings")]
        public AttachmentSettingsDef AttachmentSettings { get; set; }

        [XmlElement(ElementName = "ImportSettings")]
        public ImportSettingsDef ImportSettings { get; set; }

        /// <summary>
        /// Written as a "Fields" element with one "LFField" child per entry.
        /// </summary>
        [XmlArray(ElementName = "Fields")]
        [XmlArrayItem(ElementName = "LFField",Type=typeof(FieldSettingsDef))]
        public List<FieldSettingsDef> FieldSettings { get; set; }

        /// <summary>
        /// Written as a "Tags" element with one "LFTag" child per entry.
        /// </summary>
        [XmlArray(ElementName = "Tags")]
        [XmlArrayItem(ElementName = "LFTag", Type = typeof(TagSettingsDef))]
        public List<TagSettingsDef> TagsSettings { get; set; }

    }
}
