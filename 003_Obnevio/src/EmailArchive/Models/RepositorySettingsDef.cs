/*
 * Repository connection settings stored as XML attributes. Several attribute names differ from the
 * property names (Username, Password, CloudPassword). With no constructor, UseSSL and IsCloud read
 * as false when absent.
 */
using System;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{
    [Serializable]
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

        [XmlAttribute(AttributeName = "Password")]
        public string RawPassword { get; set; }

        [XmlAttribute(AttributeName = "IsCloud")]
        public bool IsCloud { get; set; }

        [XmlAttribute(AttributeName = "CloudAccountId")]
        public string CloudAccountId { get; set; }

        [XmlAttribute(AttributeName = "CloudUsername")]
        public string CloudUsername { get; set; }

        /// <summary>
        /// Written as "CloudPassword".
        /// </summary>
        [XmlAttribute(AttributeName = "CloudPassword")]
        public string CloudRawPassword { get; set; }
    }
}
