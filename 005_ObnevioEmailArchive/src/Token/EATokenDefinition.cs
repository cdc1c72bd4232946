/*
 * Describes one token: its names grouped by locale, its delimiter format, and where its value
 * comes from. The source is a source kind plus a value, such as a token type or a callback.
 * EATokenResolver builds these definitions and registers them with the substituter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obnevio.EmailArchive.Token
{
    [Serializable]
    public sealed class EATokenDefinition
    {
        public void AddName(string name)
        {
            AddName(name, "");
        }

        /// <summary>
        /// A null locale is stored under the empty key. A name already listed for that locale is
        /// not added again; names are compared exactly, while locale keys are compared ignoring
        /// case.
        /// </summary>
        public void AddName(string name, string localeName)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("The name argument cannot be null or empty.", "name");
            }

            if (localeName == null)
            {
                localeName = "";
            }

            List<string> names;
            if (!this.names.TryGetValue(localeName, out names))
            {
                names = new List<string>();
                this.names[localeName] = names;
            }

            if (!names.Contains(name))
            {
                names.Add(name);
            }
        }

        public void ClearNames()
        {
            this.names.Clear();
        }

        public IEnumerator<string> Locales
        {
            get { return this.names.Keys.GetEnumerator(); }
        }

        public string[] GetNames(string localeName)
        {
            // Indexes the dictionary directly, so it throws KeyNotFoundException when the locale
            // has no names.
            return this.names[localeName ?? ""].ToArray();
        }

        public EATokenFormat Format
        {
            get;
            set;
        }

        public EATokenSource SourceLocation
        {
            get;
            set;
        }

        public object SourceValue
        {
            get;
            set;
        }

        public string ObjectType
        {
            get;
            set;
        }

        public GetTokenValue CustomCallback
        {
            get;
            set;
        }

        /// <summary>
        /// True when at least one name is registered under the given locale; it does not compare
        /// any token name.
        /// </summary>
        internal bool IsNameMatch(string localeName)
        {
            return this.names.ContainsKey(localeName);
        }

        private Dictionary<string, List<string>> names = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public delegate object GetTokenValue(string tokenName, string argument);
    }
}
