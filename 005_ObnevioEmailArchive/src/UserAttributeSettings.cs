/*
 * Resolves two integer settings for the session's user from trustee attributes. Each value is
 * looked up on the user first, then on the Everyone identity, and a missing or non-numeric value
 * falls back to a fixed default of 25 or 50. All lookups happen in the constructor, so the
 * properties do not change after it returns.
 */
using Obnevio.RepositoryAccess;
using System.Security.Principal;

namespace Obnevio.EmailArchive
{
    /// <summary>
    /// Loads up user attribute information that is configured for a specific user.
    /// Color document attributes are saved under "[Settings]" namespace with
    /// custom names StandardColorDocument and HighQualityColorDocument
    /// </summary>
    public class UserAttributeSettings
    {
        const string StandardColorDocumentAttribute = "[Settings]StandardColorDocument";
        const string HighQualityColorDocumentAttribute = "[Settings]HighQualityColorDocument";
        /// <summary>
        /// Well-known SID of the Everyone group, whose attributes serve as the shared fallback for
        /// any user lacking their own value.
        /// </summary>
        const string EVERYONESID = "S-1-1-0";

        public int StandardColorDocument { get; private set; }

        public int HighQualityColorDocument { get; private set; }

        public UserAttributeSettings(Session session)
        {
            TrusteeAttributeCollection trusteeAttributes = Trustee.GetAttributes(session.UserIdentity, "[Settings]", session);
            string standardColorDocument;
            string highQualityColorDocument;
            if (!trusteeAttributes.TryGetValue(StandardColorDocumentAttribute, out standardColorDocument))
            {
                // Queried only when the user has no value of their own; the high-quality setting
                // repeats this lookup separately.
                if (!Trustee.GetAttributes(new SecurityIdentifier(EVERYONESID) as IdentityReference, session).TryGetValue(StandardColorDocumentAttribute, out standardColorDocument))
                {
                    // An empty string fails int.TryParse below, which selects the default.
                    standardColorDocument = "";
                }
            }
            if (!trusteeAttributes.TryGetValue(HighQualityColorDocumentAttribute, out highQualityColorDocument))
            {
                if (!Trustee.GetAttributes(new SecurityIdentifier(EVERYONESID) as IdentityReference, session).TryGetValue(HighQualityColorDocumentAttribute, out highQualityColorDocument))
                {
                    highQualityColorDocument = "";
                }
            }
            // Example: a stored "40" gives 40, while a stored "abc" or a missing value gives 25.
            if (int.TryParse(standardColorDocument, out var standardValue))
            {
                this.StandardColorDocument = standardValue;
            }
            else
            {
                this.StandardColorDocument = 25;
            }
            if (int.TryParse(highQualityColorDocument, out var highQualityValue))
            {
                this.HighQualityColorDocument = highQualityValue;
            }
            else
            {
                this.HighQualityColorDocument = 50;
            }
        }
    }
}
