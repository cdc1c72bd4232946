using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{
    /// <summary>
    /// Represents a collection of attachment settings for EML or MSG email messages.
    /// </summary>
    [Serializable]
    public class AttachmentSettingsDef
    {
        /// <summary>
        /// Inline attachments are ignored by default. Deserialization runs this constructor first,
        /// so an XML document without the attribute keeps true.
        /// </summary>
        public AttachmentSettingsDef()
        {
            // must ignore inline attachments
            IgnoreInlineAttachment = true;
        }

        /// <summary>
        /// Gets or sets the attachment handle.
        /// </summary>
        [XmlAttribute(AttributeName = "AttachmentHandling")]
        [SuppressMessage("Microsoft.Naming", "CA1720: Identifier contains type name", MessageId = "int", Justification = "XML Attribute name same as property name for backwards compatibility")]
        public AttachmentHandling AttachmentHandle { get; set; }

        /// <summary>
        /// Gets or sets whether to export file distribution list.
        /// </summary>
        [XmlAttribute(AttributeName = "FileDistributionList")]
        public bool FileDistributionList { get; set; }

        /// <summary>
        /// Gets or sets the only extensions to include.
        /// </summary>
        [XmlAttribute(AttributeName = "AttachmentExtensionList")]
        public string AttachmentExtensionList { get; set; }

        /// <summary>
        /// Gets or sets whether to ignore inline attachments.
        /// IgnoreInlineAttachment must be true for now.
        /// </summary>
        [XmlAttribute(AttributeName = "IgnoreInlineAttachment")]
        public bool IgnoreInlineAttachment { get; set; }

        /// <summary>
        /// Gets or sets whether to apply email fields to attachments
        /// </summary>
        [XmlAttribute(AttributeName = "ApplyMailFieldsToAttachments")]
        public bool ApplyMailFieldsToAttachments { get; set; }

        /// <summary>
        /// Gets or sets whether to link email with attachments
        /// </summary>
        [XmlAttribute(AttributeName = "LinkMessageWithAttachments")]
        public bool LinkMessageWithAttachments { get; set; }

        /// <summary>
        /// Gets or sets the link label from email to attachment
        /// </summary>
        [XmlAttribute(AttributeName = "MessageToAttachmentLinkName")]
        public string MessageToAttachmentLinkName { get; set; }

        /// <summary>
        /// Gets or sets the link label from attachment to email
        /// </summary>
        [XmlAttribute(AttributeName = "AttachmentToMessageLinkName")]
        public string AttachmentToMessageLinkName { get; set; }

        /// <summary>
        /// Gets or sets the link label comment
        /// </summary>
        [XmlAttribute(AttributeName = "AttachmentLinkComment")]
        public string AttachmentLinkComment { get; set; }

        /// <summary>
        /// Gets or sets whether to link email with distribution list
        /// </summary>
        [XmlAttribute(AttributeName = "LinkMessageWithDistributionList")]
        public bool LinkMessageWithDistributionList { get; set; }

        /// <summary>
        /// Gets or sets the link label from email to distribution list
        /// </summary>
        [XmlAttribute(AttributeName = "MessageToDistributionListLinkName")]
        public string MessageToDistributionListLinkName { get; set; }

        /// <summary>
        /// Gets or sets the link label from distribution list to email
        /// </summary>
        [XmlAttribute(AttributeName = "DistributionListToMessageLinkName")]
        public string DistributionListToMessageLinkName { get; set; }

        /// <summary>
        /// Gets or sets the link label comment
        /// </summary>
        [XmlAttribute(AttributeName = "DistributionListLinkComment")]
        public string DistributionListLinkComment { get; set; }

        /// <summary>
        /// Gets or sets whether to Retrain attachment extension
        /// </summary>
        [XmlAttribute(AttributeName = "RetainExtension")]
        public bool RetainExtension { get; set; }

        /// <summary>
        /// Gets or sets the collision handler
        /// </summary>
        [XmlAttribute(AttributeName = "CollisionHandling")]
        public CollisionHandlingDef CollisionHandler { get; set; }

        /// <summary>
        /// Gets or sets whether to customize attachment name
        /// </summary>
        [XmlAttribute(AttributeName = "CustomizeAttachmentName")]
        public bool CustomizeAttachmentName { get; set; }

        /// <summary>
        /// Gets or sets the attachment name
        /// </summary>
        [XmlAttribute(AttributeName = "AttachmentName")]
        public string AttachmentName { get; set; }
    }
}
