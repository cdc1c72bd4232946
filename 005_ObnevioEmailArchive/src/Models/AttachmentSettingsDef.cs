using System;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{
    [Serializable()]
    public class AttachmentSettingsDef
    {
        /// <summary>
        /// Inline attachments are ignored unless the profile turns this off, because XmlSerializer
        /// keeps this value when the attribute is absent.
        /// </summary>
        public AttachmentSettingsDef()
        {
            this.IgnoreInlineAttachment = true;
        }

        /// <summary>
        /// XML attribute name differs from the property name. Renaming either side changes which
        /// saved profiles still load.
        /// </summary>
        [XmlAttribute(AttributeName = "AttachmentHandling")]
        public AttachmentHandling AttachmentHandle { get; set; }

        /// <summary>
        /// Whether to enable distribution list file
        /// </summary>
        [XmlAttribute(AttributeName = "FileDistributionList")]
        public bool FileDistributionList { get; set; }

        /// <summary>
        /// Kept as a single raw string, with no parsing into separate extensions done here.
        /// </summary>
        [XmlAttribute(AttributeName = "AttachmentExtensionList")]
        public string AttachmentExtensionList { get; set; }

        /// <summary>
        /// Whether to ignore inline attachment when <see cref="Obnevio.EmailArchive.Models.AttachmentSettingsDef.AttachmentHandle"/>
        /// is <see cref="Obnevio.EmailArchive.Models.AttachmentHandling.IncludeWithEmail"/>.
        /// </summary>
        [XmlAttribute(AttributeName = "IgnoreInlineAttachment")]
        public bool IgnoreInlineAttachment { get; set; }

        /// <summary>
        /// Whether to apply email standard fields to attachment when <see cref="Obnevio.EmailArchive.Models.AttachmentSettingsDef.AttachmentHandle"/>
        /// is <see cref="Obnevio.EmailArchive.Models.AttachmentHandling.SeparateDocument"/>.
        /// </summary>
        [XmlAttribute(AttributeName = "ApplyMailFieldsToAttachments")]
        public bool ApplyMailFieldsToAttachments { get; set; }

        /// <summary>
        /// Linking fields: the two link names give each direction of the message-attachment link,
        /// and the comment is stored alongside them.
        /// </summary>
        [XmlAttribute(AttributeName = "LinkMessageWithAttachments")]
        public bool LinkMessageWithAttachments { get; set; }
        [XmlAttribute(AttributeName = "MessageToAttachmentLinkName")]
        public string MessageToAttachmentLinkName { get; set; }
        [XmlAttribute(AttributeName = "AttachmentToMessageLinkName")]
        public string AttachmentToMessageLinkName { get; set; }
        [XmlAttribute(AttributeName = "AttachmentLinkComment")]
        public string AttachmentLinkComment { get; set; }

        /// <summary>
        /// Whether to link message with distribution list file
        /// </summary>
        [XmlAttribute(AttributeName = "LinkMessageWithDistributionList")]
        public bool LinkMessageWithDistributionList { get; set; }

        /// <summary>
        /// Link name from the message in the message entry to the distribution list entry in Obnevio
        /// </summary>
        [XmlAttribute(AttributeName = "MessageToDistributionListLinkName")]
        public string MessageToDistributionListLinkName { get; set; }

        /// <summary>
        /// Link name from the distribution list entry to the message in the message entry in Obnevio
        /// </summary>
        [XmlAttribute(AttributeName = "DistributionListToMessageLinkName")]
        public string DistributionListToMessageLinkName { get; set; }

        /// <summary>
        /// Comment for legacy link name from the message entry to the distribution list entry in Obnevio
        /// </summary>
        [XmlAttribute(AttributeName = "DistributionListLinkComment")]
        public string DistributionListLinkComment { get; set; }

        /// <summary>
        /// Naming and collision options for attachments stored as documents, mirroring the same
        /// attributes in DocSettingsDef.
        /// </summary>
        [XmlAttribute(AttributeName = "RetainExtension")]
        public bool RetainExtension { get; set; }

        [XmlAttribute(AttributeName = "CollisionHandling")]
        public CollisionHandlingDef CollisionHandler { get; set; }

        [XmlAttribute(AttributeName = "CustomizeAttachmentName")]
        public bool CustomizeAttachmentName { get; set; }

        /// <summary>
        /// Name used for attachments when CustomizeAttachmentName is set.
        /// </summary>
        [XmlAttribute(AttributeName = "AttachmentName")]
        public String AttachmentName { get; set; }
    }
}
