/*
 * Flattens an Address into a group name and a list of MailBoxWrapper entries, for display and
 * ordering. A plain mailbox becomes a one-entry list with an empty group name.
 */
using System;
using System.Collections.Generic;

namespace Obnevio.EmailArchive.Email.Model
{
    public class AddressWrapper : IComparable<AddressWrapper>
    {
        public string GroupName { get; set; }
        public List<MailBoxWrapper> MailBoxList { get; set; }

        public AddressWrapper()
        {
            GroupName = string.Empty;
            MailBoxList = new List<MailBoxWrapper>();
        }

        /// <summary>
        /// A null address gives an empty name and an empty list instead of throwing.
        /// </summary>
        public AddressWrapper(Address addr)
        {
            if (addr == null)
            {
                GroupName = string.Empty;
                MailBoxList = new List<MailBoxWrapper>();
            }
            else 
            {
                if (addr.IsGroup)
                {
                    this.GroupName = addr.MailGroup.DisplayName;
                    this.MailBoxList = new List<MailBoxWrapper>();
                    foreach (var mb in addr.MailGroup.GroupList)
                    {
                        this.MailBoxList.Add(new MailBoxWrapper(mb));
                    }
                }
                else
                {
                    // A one-entry list is built even if SingleMailBox is null; MailBoxWrapper
                    // turns that into empty strings.
                    this.GroupName = string.Empty;
                    this.MailBoxList = new List<MailBoxWrapper>
                    {
                        new MailBoxWrapper(addr.SingleMailBox)
                    };
                }
            }
        }

        /// <summary>
        /// Orders by group name only, using the current culture. A null other sorts before this
        /// one, and plain mailboxes, whose name is empty, sort before named groups.
        /// </summary>
        public int CompareTo(AddressWrapper other)
        {
            if (other == null)
            {
                return 1;
            }

            return this.GroupName.CompareTo(other.GroupName);
        }

        public override string ToString()
        {
            // Join calls each wrapper's ToString. Group "Team" gives "Team: <a@b>, X <c@d>;".
            string str = String.Join(", ", this.MailBoxList);
            if (String.IsNullOrEmpty(this.GroupName))
            {
                return str;
            }
            return String.Format("{0}: {1};", this.GroupName, str);
        }
    }
}
