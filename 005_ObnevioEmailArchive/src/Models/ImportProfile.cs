/*
 * Root of an import profile, serialized as a Profile XML element that groups rule, server,
 * repository, document, attachment, import, field and tag settings. The constructor creates every
 * nested object and list, so a new profile serializes with each section present and SchemaVersion
 * 1.1. A section missing from loaded XML keeps its default object rather than becoming null. Path
 * and CloudRepositorySettings are never written to XML, and ImapServerSettings is written only for
 * IMAP profiles.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{
    [Serializable()]
    [XmlRoot(ElementName = "Profile", IsNullable = false)]
    public sealed class ImportProfile
    {
        public ImportProfile()
        {
            this.SchemaVersion = "1.1";
            this.RuleDef = new EARuleDef();
            this.EmailServerSettings = new EmailServerSettingsDef();
            this.ImapServerSettings = new ImapServerSettingsDef();
            this.RepositorySettings = new RepositorySettingsDef();
            this.DocumentSettings = new DocSettingsDef();
            this.AttachmentSettings = new AttachmentSettingsDef();
            this.FieldSettings = new List<FieldSettingsDef>();
            this.TagsSettings = new List<TagSettingsDef>();
            this.ImportSettings = new ImportSettingsDef();
        }

        [XmlAttribute(AttributeName = "SchemaVersion")]
        public string SchemaVersion { get; set; }

        [XmlAttribute(AttributeName = "UID")] 
        public string UID { get; set; }

        [XmlAttribute(AttributeName = "ID")] 
        public string ID { get; set; }

        /// <summary>
        /// Excluded from XML, so it is null after loading until code sets it.
        /// </summary>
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
        /// XmlSerializer calls a public ShouldSerialize&lt;Property&gt; method by naming
        /// convention. Returning false drops the ImapServerSettings element, for example for any
        /// protocol other than IMAP or when EmailServerSettings is null.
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
        /// Serialized as a Fields wrapper holding one LFField element per entry. Tags below follows
        /// the same pattern with LFTag.
        /// </summary>
        [XmlArray(ElementName = "Fields")]
        [XmlArrayItem(ElementName = "LFField", Type = typeof(FieldSettingsDef))]
        public List<FieldSettingsDef> FieldSettings { get; set; }

        [XmlArray(ElementName = "Tags")]
        [XmlArrayItem(ElementName = "LFTag", Type = typeof(TagSettingsDef))]
        public List<TagSettingsDef> TagsSettings { get; set; }
    }
}
