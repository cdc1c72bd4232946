/*
 * Builds, for one kind of repository metadata, a map from each item's name to its localized
 * display names keyed by culture. Each public method passes its kind to
 * GetAllMetadataLocalizedNames. That method fetches extended properties through the Session and
 * cuts the item name out of each response href after a prefix specific to the kind. It then parses
 * each property value with Deserialize as "culture=name" lines. Both the outer and the inner
 * dictionaries compare keys ignoring case. Exceptions are swallowed, so callers receive whatever
 * had been collected, possibly an empty map.
 */
using Obnevio.RepositoryAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    internal class MetadataLocalizedNameUtil
    {
        private enum MetadataType
        {
            Template,
            Field,
            Tag,
            LinkType,
            Volume,
        }
        public static Dictionary<string, Dictionary<string, string>> GetAllTemplateLocalizedNames(Session session)
        {
            return GetAllMetadataLocalizedNames(MetadataType.Template, session);
        }

        public static Dictionary<string, Dictionary<string, string>> GetAllFieldLocalizedNames(Session session)
        {
            return GetAllMetadataLocalizedNames(MetadataType.Field, session);
        }

        public static Dictionary<string, Dictionary<string, string>> GetAllTagLocalizedNames(Session session)
        {
            return GetAllMetadataLocalizedNames(MetadataType.Tag, session);
        }

        public static Dictionary<string, Dictionary<string, string>> GetAllLinkTypeLocalizedNames(Session session)
        {
            return GetAllMetadataLocalizedNames(MetadataType.LinkType, session);
        }

        public static Dictionary<string, Dictionary<string, string>> GetAllVolumeLocalizedNames(Session session)
        {
            return GetAllMetadataLocalizedNames(MetadataType.Volume, session);
        }

        private static Dictionary<string, Dictionary<string, string>> GetAllMetadataLocalizedNames(MetadataType metadataType, Session session)
        {
            // The outer catch returns this dictionary as filled so far; for example, an item name
            // repeated ignoring case makes Add throw and stops the loop at that point.
            Dictionary<string, Dictionary<string, string>> metadataFullNames = new Dictionary<string, Dictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);
            try
            {
                List<PropValue> nameProps = new List<PropValue>();
                // Only the template, field, tag and default branches pass this request list; the
                // link type and volume calls take just the session.
                nameProps.Add(new PropValue() { Name = "LF:Name", Namespace = "http://obnevio.com/namespaces/cr/fields/" });
                List<PropResponse> propResponses;
                string urlPrefix;

                switch (metadataType)
                {
                    case MetadataType.Template:
                        propResponses = Template.GetExtendedProperties(nameProps, session);
                        urlPrefix = "+LF/pset/";
                        break;
                    case MetadataType.Field:
                        propResponses = Field.GetExtendedProperties(nameProps, session);
                        urlPrefix = "+LF/prop/";
                        break;
                    case MetadataType.Tag:
                        propResponses = Tag.GetExtendedProperties(nameProps, session);
                        urlPrefix = "+LF/tag/";
                        break;
                    case MetadataType.LinkType:
                        propResponses = EntryLinkType.GetExtendedProperties(session);
                        urlPrefix = "+LF/linktype?id=";
                        break;
                    case MetadataType.Volume:
                        propResponses = Volume.GetExtendedProperties(session);
                        urlPrefix = "+LF/vol/";
                        break;
                    default:
                        propResponses = Field.GetExtendedProperties(nameProps, session);
                        urlPrefix = "+LF/prop/";
                        break;
                }

                foreach (PropResponse propResponse in propResponses)
                {
                    // Only the first PropStat entry is read, and the item is skipped unless its
                    // status text contains "200".
                    if (propResponse.PropStat[0].Status.Contains("200"))
                    {
                        string decodedHref = HttpUtility.UrlDecode(propResponse.Href);
                        // Example: an href ending in "+LF/tag/Due%20Date" decodes to
                        // "...+LF/tag/Due Date", so the metadata name is "Due Date".
                        int idStartIndex = decodedHref.IndexOf(urlPrefix) + urlPrefix.Length;
                        string metadataName = decodedHref.Substring(idStartIndex);

                        Dictionary<string, string> nameByCultureName = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                        foreach (PropValue prop in propResponse.PropStat[0].Props)
                        {
                            try
                            {
                                // This inner try means a value that fails to parse skips only that
                                // property, while the item's other properties still contribute
                                // names.
                                Dictionary<string, string> localizationValues = Deserialize(prop.Value);
                                foreach (var keyyValue in localizationValues)
                                {
                                    string cultureName = LocalizationUtil.GetStandardCulture(keyyValue.Key);
                                    // Keys are first mapped through
                                    // LocalizationUtil.GetStandardCulture; when two keys map to
                                    // the same culture, the first value seen is kept.
                                    if (!nameByCultureName.ContainsKey(cultureName))
                                    {
                                        nameByCultureName.Add(cultureName, keyyValue.Value);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        metadataFullNames.Add(metadataName, nameByCultureName);
                    }
                }
            }
            catch (Exception)
            {

            }
            return metadataFullNames;
        }

        private static Dictionary<string, string> Deserialize(string serializedString)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            if (string.IsNullOrEmpty(serializedString))
            {
                return values;
            }

            // Example: "en-US = Invoice\r\nfr=Facture\r\n" splits into two lines and gives
            // {"en-US": "Invoice", "fr": "Facture"}; blank lines between entries are dropped.
            List<string> lines = serializedString.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (lines.Count == 0)
            {
                return values;
            }

            foreach (string line in lines)
            {
                // The split is at the first '=', so a value may itself contain '='; a line with no
                // '=' throws, which makes the caller skip the whole property.
                int separatorIndex = line.IndexOf('=');
                if (separatorIndex == -1)
                {
                    throw new Exception("Could not parse serialized properties");
                }

                string key = line.Substring(0, separatorIndex).Trim();
                string value = line.Substring(separatorIndex + 1).Trim();
                // A key repeated ignoring case makes Add throw, which likewise discards the whole
                // property in the caller.
                values.Add(key, value);
            }

            return values;
        }
    }
}
