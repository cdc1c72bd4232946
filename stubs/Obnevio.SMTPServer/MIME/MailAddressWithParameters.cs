// Stands in for Obnevio.SMTPServer.MIME (the maker's SMTP server library): the address of a
// MAIL FROM / RCPT TO command with its ESMTP parameters, and the address check.
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace Obnevio.SMTPServer.MIME
{
    /// <summary>
    /// "&lt;user@host&gt; SIZE=1234": the mailbox and its KEYWORD=value parameters.
    /// </summary>
    public class MailAddressWithParameters
    {
        public MailAddressWithParameters(string mailBox)
        {
            MailBox = mailBox;
        }

        public string MailBox { get; }

        internal Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal static MailAddressWithParameters Parse(string text)
        {
            string[] parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var address = new MailAddressWithParameters(parts.Length == 0 ? "" : parts[0].Trim('<', '>'));
            for (int i = 1; i < parts.Length; i++)
            {
                int equals = parts[i].IndexOf('=');
                address.Parameters[equals < 0 ? parts[i] : parts[i].Substring(0, equals)] = equals < 0 ? null : parts[i].Substring(equals + 1);
            }
            return address;
        }
    }

    /// <summary>
    /// Checks that a mailbox is a plain well-formed address (local@domain, no display name).
    /// </summary>
    public class XamarinEmailValidator
    {
        public bool Validate(string address)
        {
            try
            {
                return new MailAddress(address).Address == address;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                return false;
            }
        }
    }
}
