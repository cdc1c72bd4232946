/*
 * Plain serializable holder for five string settings. It has no XML attributes, so XmlSerializer
 * maps each property to a child element named after the property.
 */
namespace Obnevio.EmailArchive.Models
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class CloudRepositorySettingsDef
    {
        public string AcsEndPoint { get; set; }

        public string AccountId { get; set; }

        public string ApplicationKey { get; set; }

        public string ResourceId { get; set; }

        public string SharedSecret { get; set; }
    }
}
