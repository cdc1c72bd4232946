/*
 * Serializable holder of four string settings: an ACS endpoint plus account, application key and
 * resource identifiers, with no checks.
 */
using System;

namespace Obnevio.EmailArchive.Models
{
    /// <summary>
    /// Repository settings for cloud
    /// </summary>
    [Serializable]
    public class CloudRepositorySettingsDef
    {
        public String AcsEndPoint { get; set; }

        public String AccountId { get; set; }

        public String ApplicationKey { get; set; }

        public String ResourceId { get; set; }
    }
}
