/*
 * Looks up a field's localized display name in the current UI language. The language is read from
 * the registry once and shared by all instances. Each instance loads the full map from its session
 * on the first lookup. A field or language that is not found yields an empty string.
 */
using Obnevio.EmailArchive.ConfigUtility.Utils;
using Obnevio.RepositoryAccess;
using System.Collections.Generic;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs
{
    /// <summary>
    /// Contains string language data to initialize components of Configuration Utility .
    /// </summary>
    internal class LocalizedStringProvider
    {
        /// <summary>
        /// This is static, so the first language read serves every instance. An empty result is
        /// read again on the next access.
        /// </summary>
        private static string _language = null;
        private Session _session;
        private Dictionary<string, Dictionary<string, string>> _allFieldLocalizedNames;

        private static string Language
        {
            get
            {
                if (string.IsNullOrEmpty(_language))
                {
                    _language = LocalizationUtil.GetCurrentLanguageFromRegistry();
                }
                return _language;
            }
        }

        public LocalizedStringProvider(Session session)
        {
            this._session = session;
        }


        private Dictionary<string, Dictionary<string, string>> AllFieldLocalizedNames
        {
            get
            {
                if (_allFieldLocalizedNames == null)
                {
                    // This is loaded on the first lookup and reused afterwards, so repository
                    // metadata changes made later are not seen.
                    _allFieldLocalizedNames = MetadataLocalizedNameUtil.GetAllFieldLocalizedNames(_session);
                }
                return _allFieldLocalizedNames;
            }
        }

        public string GetFieldLocalizedName(string primaryName)
        {
            string result;
            // The outer key is the field's primary name, and the inner dictionary maps a language
            // to its display name.
            if (this.AllFieldLocalizedNames.TryGetValue(primaryName, out var primaryNameLocalized))
            {
                if (!primaryNameLocalized.TryGetValue(Language, out result))
                { 
                    result = string.Empty; 
                }
            }
            else { result = string.Empty; }
            return result;

        }

    }
}
