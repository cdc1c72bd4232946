using System;
using System.Net.Mail;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    /// <summary>
    /// Checks one mail address typed in the import rules.
    /// </summary>
    internal static class MailAddressParser
    {
        /// <summary>
        /// Returns null and sets address to its plain form ("Ann &lt;ann@x.org&gt;" gives
        /// "ann@x.org") when it parses; otherwise returns the error to show and leaves it as it is.
        /// </summary>
        public static string ValidateMailAddress(ref string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return Resources.TabGeneral_Error_EmptyMailAddress;
            }
            try
            {
                address = new MailAddress(address.Trim()).Address;
                return null;
            }
            catch (FormatException)
            {
                return Resources.TabImportRules_Error_InvalidMailAddress;
            }
        }
    }
}
