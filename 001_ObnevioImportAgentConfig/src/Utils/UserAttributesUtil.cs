using Obnevio.RepositoryAccess;
using System;
using System.Security.Principal;

namespace Obnevio.ImportAgent.Config.Utils
{
    internal class UserAttributesUtil
    {

        /// <summary>
        /// The well-known SID of the Everyone group.
        /// </summary>
        private const string EVERYONESID = "S-1-1-0";

        // stored in the user or group "[Settings]" user attributes key
        private const string MetadataTokenParsedAttr = "[Settings]" + "MetadataTokenParsed";

        public static bool GetMetadataTokenParsed(Session session)
        {
            string metadataTokenParsedStr;

            // check the current user first, then fall back to the Everyone group
            if (Trustee.GetAttributes(session.UserIdentity, "[Settings]", session as ISession).TryGetValue(MetadataTokenParsedAttr, out metadataTokenParsedStr)
                || Trustee.GetAttributes(new SecurityIdentifier(EVERYONESID), session as ISession).TryGetValue(MetadataTokenParsedAttr, out metadataTokenParsedStr))
            {
                return ConvertCustomToBool(metadataTokenParsedStr);
            }

            // With no value for either the user or Everyone, the setting counts as not parsed.
            return false;
        }

        public static void SetMetadataTokenParsed(bool value, Session session)
        {
            // Reads and writes only the signed-in user's "[Settings]" attributes. The Everyone
            // group's value is read as a fallback in GetMetadataTokenParsed but is never written
            // here.
            var everyonesAttributes = Trustee.GetAttributes(session.UserIdentity, "[Settings]", session);
            var boolAsString = ConvertBoolToCustomString(value);
            if (everyonesAttributes.TryGetValue(MetadataTokenParsedAttr, out string currentValueStr))
            {
                // only update if the value is different
                if (ConvertCustomToBool(currentValueStr) != value)
                {
                    everyonesAttributes[MetadataTokenParsedAttr] = boolAsString;
                    everyonesAttributes.Save();
                }
            }
            else
            {
                // if the attribute has not been set, initialize it
                everyonesAttributes.Add(MetadataTokenParsedAttr, boolAsString);
                everyonesAttributes.Save();
            }
        }

        private static bool ConvertCustomToBool(string input)
        {
            // Matches by prefix and ignores case, so "Yes", "y", "True" and "t" all give true. Any
            // other text, including an empty string, gives false.
            if (input.StartsWith("y", StringComparison.InvariantCultureIgnoreCase)
                || input.StartsWith("t", StringComparison.InvariantCultureIgnoreCase)
                || input.Equals("1", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private static string ConvertBoolToCustomString(bool input)
        {
            if (input)
            {
                return "Yes"; // use yes and no since windows explorer by default enables
                              // user to filter attributes using true and false fields but not
                              // yes and no. By using yes and no we allow the user to filter
                              // the attribute easily from Windows explorer. We rely on
                              // ConvertCustomToBool to convert to a C# bool value.
            }
            else
            {
                return "No";
            }
        }
    }
}
