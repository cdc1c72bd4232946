using System;
using System.Security.Principal;
using Obnevio.RepositoryAccess;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Reads the repository's "[Settings]" user attributes that change how files are imported.
    /// </summary>
    internal static class UserAttributesUtil
    {
        private const string EVERYONESID = "S-1-1-0";
        private const string BurnPdfAnnotationAttr = "[Settings]BurnPdfAnnotation";

        /// <summary>
        /// Whether PDF annotations are burned into the generated page images. The user's value
        /// wins over the Everyone group's; "Yes", "True" and their first letters count as set.
        /// </summary>
        public static bool GetBurnPdfAnnotationAttr(Session session)
        {
            string value;
            if (Trustee.GetAttributes(session.UserIdentity, "[Settings]", session).TryGetValue(BurnPdfAnnotationAttr, out value)
                || Trustee.GetAttributes(new SecurityIdentifier(EVERYONESID), session).TryGetValue(BurnPdfAnnotationAttr, out value))
            {
                return value.Length > 0 && ("yes".StartsWith(value, StringComparison.OrdinalIgnoreCase) || "true".StartsWith(value, StringComparison.OrdinalIgnoreCase));
            }
            return false;
        }
    }
}
