/*
 * Models parsed addresses. An Address holds either one mailbox or a group, and IsGroup tells
 * which. A group pairs a display name with a list of mailboxes. A mailbox pairs a display name
 * with an AddressSpec, which formats its parts as an address string.
 */
using System.Collections.Generic;

namespace Obnevio.EmailArchive.Email.Model
{
    public class Address
    {
        public MailBox SingleMailBox { get; set; }
        public Group MailGroup { get; set; }
        /// <summary>
        /// AddressWrapper reads MailGroup when this is true and SingleMailBox otherwise.
        /// </summary>
        public bool IsGroup { get; set; }
    }

    public class AddressSpec
    {
        public string LocalPart { get; set; }
        public string Domain { get; set; }
        public string ObsRoute { get; set; }

        public AddressSpec(string localPart, string domain, string obsRoute)
        {
            this.LocalPart = localPart;
            this.Domain = domain;
            this.ObsRoute = obsRoute;
        }

        public override string ToString()
        {
            // Local part "a" and domain "b" give "a@b"; adding route "r" gives "r:a@b".
            if (string.IsNullOrEmpty(this.ObsRoute))
            {
                return string.Format("{0}@{1}", LocalPart, Domain);
            }
            return string.Format("{0}:{1}@{2}", this.ObsRoute, LocalPart, Domain);
        }
    }

    public class Group
    {
        public string DisplayName { get; set; }
        public List<MailBox> GroupList { get; set; }

        public Group()
        {
            // Starts empty, so callers can add mailboxes without a null check.
            this.GroupList = new List<MailBox>();
        }
    }

    public class MailBox
    {
        public string DisplayName { get; set; }
        public AddressSpec AddrSpec { get; set; }
        /// <summary>
        /// Leaves AddrSpec null; MailBoxWrapper turns such a mailbox into empty strings.
        /// </summary>
        public MailBox()
        {
        }

        public MailBox(string localPart, string domain, string displayName, string obsRoute)
        {
            this.AddrSpec = new AddressSpec(localPart, domain, obsRoute);
            this.DisplayName = displayName;
        }
    }
}
