/*
 * Carries a profile's repository connection settings as attributes of RepositorySettings. The
 * cloud account fields sit alongside the server, repository and SSL fields.
 */
using System;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{    
    [Serializable()]
    public class RepositorySettingsDef
    {
        [XmlAttribute(AttributeName = "Server")]
        public string Server { get; set; }

        [XmlAttribute(AttributeName = "Repository")]
        public string Repository { get; set; }

        [XmlAttribute(AttributeName = "UseSSL")]
        public bool UseSSL { get; set; }

        [XmlAttribute(AttributeName = "Username")]
        public string UserName { get; set; }

        /// <summary>
        /// The XML attribute Password is held in RawPassword exactly as it appears in the file.
        /// CloudPassword maps to CloudRawPassword the same way, and Username maps to UserName.
        /// </summary>
        [XmlAttribute(AttributeName = "Password")]
        public string RawPassword { get; set; }

        [XmlAttribute(AttributeName = "IsCloud")]
        public bool IsCloud { get; set; }

        [XmlAttribute(AttributeName = "CloudAccountId")]
        public string CloudAccountId { get; set; }

        [XmlAttribute(AttributeName = "CloudUsername")]
        public string CloudUsername { get; set; }

        [XmlAttribute(AttributeName = "CloudPassword")]
        public string CloudRawPassword { get; set; }
    }
}
