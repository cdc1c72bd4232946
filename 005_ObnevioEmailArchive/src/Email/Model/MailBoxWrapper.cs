/*
 * Turns a MailBox into display strings. The email address is the formatted AddressSpec, and the
 * display name is trimmed. The DisplayName getter falls back to the address, but ToString reads
 * the raw name. Ordering and equality both go by address.
 */
using System;

namespace Obnevio.EmailArchive.Email.Model
{
    public class MailBoxWrapper : IComparable<MailBoxWrapper>
    {
        private string _displayName;
        public string DisplayName
        {
            get
            {
                // With no name set, the address stands in, so the getter never returns an empty
                // name for a filled mailbox.
                if (string.IsNullOrEmpty(this._displayName))
                {
                    return this.EmailAddress;
                }

                return this._displayName;
            }
            // Whitespace is trimmed on every set, including in the constructors.
            set 
            {
                this._displayName = value;
                if (!string.IsNullOrEmpty(_displayName))
                {
                    this._displayName = this._displayName.Trim();
                }
            }
        }
        public string EmailAddress { get; set; }

        public MailBoxWrapper()
        {
            this.DisplayName = string.Empty;
            this.EmailAddress = string.Empty;
        }

        public MailBoxWrapper(MailBox mb)
        {
            // A mailbox with no AddrSpec gives empty strings rather than throwing.
            if (mb == null || mb.AddrSpec == null) 
            {
                this.DisplayName = string.Empty;
                this.EmailAddress = string.Empty;
                return;
            }
            this.DisplayName = mb.DisplayName == null ? string.Empty : mb.DisplayName;
            this.EmailAddress = mb.AddrSpec.ToString();
        }

        public int CompareTo(MailBoxWrapper other)
        {
            if (other == null) 
            {
                return 1;
            }

            // Orders by formatted address using the current culture; a null other sorts first.
            return this.EmailAddress.CompareTo(other.EmailAddress);
        }
        /// <summary>
        /// This is an overload that ignores case, not an override of object.Equals, so
        /// List.Contains and hash-based collections do not call it.
        /// </summary>
        public bool Equals(MailBoxWrapper other)
        {
            if (other == null) 
            {
                return false;
            }

            return String.Equals(this.EmailAddress, other.EmailAddress, StringComparison.InvariantCultureIgnoreCase);
        }
        public override string ToString()
        {
            // Reads the field, not the property, so an empty name gives "<a@b>" instead of
            // repeating the address.
            if (string.IsNullOrEmpty(this._displayName))
            {
                return $"<{this.EmailAddress}>";
            }
            return string.Format("{0} <{1}>", this._displayName, this.EmailAddress);
        }
    }
}
