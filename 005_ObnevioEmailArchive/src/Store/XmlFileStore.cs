/*
 * Keeps import profiles, loaded from XML files in the profiles directory, grouped by email
 * address, and reads and writes config.xml next to the executing assembly. The constructor runs
 * InitProfiles once. It deserializes and validates each file and registers it under its address.
 * GetAccountAddress gives each address a short alias. Two shared dictionaries link the alias and
 * the address in both directions: TryLoadRouteRule turns an address into its alias, and
 * LoadImportProfiles turns an alias back into that address's profile list. UpdateProfiles adds,
 * removes or moves single profiles at runtime, making its changes while holding a lock on the
 * alias map.
 */
namespace Obnevio.EmailArchive.Store
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Serialization;

    using Obnevio.EmailArchive.Logging;
    using Obnevio.EmailArchive.Models;
    using Obnevio.EmailArchive.Resources;
    using Obnevio.EmailArchive.Utils;

    /// <summary>
    /// Represents Xml as a local file store implementation.
    /// </summary>
    internal class XmlFileStore : IStore
    {
        /// <summary>
        /// Aliases for addresses starting with this prefix keep the prefix. Its length is also the
        /// threshold above which an address is shortened.
        /// </summary>
        private const string AddrPrefix = "archive_";
        /// <summary>
        /// Directory of the executing assembly. config.xml is read from and written to this
        /// directory.
        /// </summary>
        private string _localXmlDirectory;
        /// <summary>
        /// Keyed by email address, compared case-insensitively. Each value holds the address's
        /// alias and its profiles.
        /// </summary>
        private ConcurrentDictionary<string, AccountProfile> _importProfiles;
        /// <summary>
        /// Maps alias to address, the reverse of AccountProfile.Id. The same instance also serves
        /// as the lock object for changes to both dictionaries.
        /// </summary>
        private ConcurrentDictionary<string, string> _accountAddressMapping;
        /// <summary>
        /// Set only after a full directory scan. An early return for a missing directory leaves it
        /// false.
        /// </summary>
        private bool _profileInitialized;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFileStore"/> class.
        /// </summary>
        public XmlFileStore()
        {
            this._localXmlDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // InitProfiles creates both dictionaries before any directory check, so they are never
            // null afterwards, even with no profiles directory.
            this.InitProfiles();
        }

        /// <summary>
        /// Builds a new serializer for each call and opens the file read-only, closing it when
        /// done. Unknown elements and attributes raise events whose handlers do nothing, so the
        /// result reflects only the known members. The caller casts the returned object.
        /// </summary>
        public static object Deserialize(string inputFile, Type type)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            serializer.UnknownNode += new XmlNodeEventHandler(OnUnknownNode);
            serializer.UnknownAttribute += new XmlAttributeEventHandler(OnUnknownAttribute);

            using (FileStream fileStream = File.OpenRead(inputFile))
            {
                return serializer.Deserialize(fileStream);
            }
        }

        private static void OnUnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
        }

        private static void OnUnknownNode(object sender, XmlNodeEventArgs e)
        {
        }

        private static void Serialize(object obj, string outputFile)
        {
            // FileMode.Create truncates an existing file or creates a new one, so the output
            // replaces the old contents entirely.
            using (System.IO.FileStream outputStream = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
            {
                Serialize(obj, outputStream);
            }
        }

        public static void Serialize(object inputObject, Stream outputStream)
        {
            // The serializer is built from the object's runtime type, so a derived type is written
            // with its own members. A null input fails at GetType.
            XmlSerializer serializer = new XmlSerializer(inputObject.GetType());
            serializer.Serialize(outputStream, inputObject);
        }

        public void Save(StoreObjectType objectType, object obj)
        {
            if (objectType == StoreObjectType.Configuration)
            {
                this.SaveConfiguration(obj);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// For Configuration, returns the deserialized object only after the schema check in
        /// GetConfiguration has passed.
        /// </summary>
        public object Load(StoreObjectType objectType)
        {
            if (objectType == StoreObjectType.Configuration)
            {
                return this.GetConfiguration();
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Try load the account ID for the given address.
        /// </summary>
        public bool TryLoadRouteRule(string uniqueId, out string acountId)
        {
            if (this._importProfiles.ContainsKey(uniqueId))
            {
                acountId = this._importProfiles[uniqueId].Id;
                return true;
            }
            else
            {
                acountId = null;
                return false;
            }
        }

        /// <summary>
        /// Updates the profile storage with the new profile.
        /// </summary>
        /// <param name="existingProfilePath">The existing profile path. If existingProfilePath is null or empty, it would be an add action.</param>
        /// <param name="newProfilePath">The new profile path. If newProfilePath is null or empty, it would be a delete action.</param>
        public void UpdateProfiles(string existingProfilePath, string newProfilePath)
        {
            ImportProfile newProfile = null;
            // The new file must resolve into the profiles directory and have an .xml extension in
            // any case. Otherwise the method throws before changing any state. For example,
            // "..\other\p.xml" resolves outside that directory and is rejected.
            if (!string.IsNullOrEmpty(newProfilePath))
            {
                string profileDir = Utils.LocalDirectoryUtil.GetProfilesDirectory();
                string fullNewProfilePath = Path.GetFullPath(newProfilePath);
                string fileExt = Path.GetExtension(fullNewProfilePath)?.ToLower();
                if (!string.Equals(Path.GetDirectoryName(fullNewProfilePath), profileDir, StringComparison.OrdinalIgnoreCase) || fileExt != ".xml")
                {
                    throw new Exception($"Invalid new profile path: {newProfilePath}.");
                }
                newProfile = (ImportProfile)Deserialize(fullNewProfilePath, typeof(ImportProfile));
                // The resolved path is stored so later updates and deletes can find this profile
                // by path.
                newProfile.Path = fullNewProfilePath;
            }

            // Finds which address currently holds the existing path, comparing lower-cased paths.
            // The break leaves only the inner loop, so if the path appears under several
            // addresses, the last one scanned wins. This scan runs outside the lock.
            string existingProfileAddr = string.Empty;
            if (!string.IsNullOrEmpty(existingProfilePath))
            {
                foreach (KeyValuePair<string, AccountProfile> item in this._importProfiles)
                {
                    for (int i = 0; i < item.Value.ImportProfiles.Count; ++i)
                    {
                        if (item.Value.ImportProfiles[i].Path.ToLower() == existingProfilePath.ToLower())
                        {
                            existingProfileAddr = item.Value.ImportProfiles[i].Address;
                            break;
                        }
                    }
                }
            }
            // Delete: removes the first profile whose path matches. The address entry and its
            // alias stay in place even when its list becomes empty. If the path was not found,
            // nothing changes.
            if (newProfile == null)
            {
                if (!string.IsNullOrEmpty(existingProfileAddr))
                {
                    lock (this._accountAddressMapping)
                    {
                        for (int i = 0; i < this._importProfiles[existingProfileAddr].ImportProfiles.Count; ++i)
                        {
                            if (this._importProfiles[existingProfileAddr].ImportProfiles[i].Path.ToLower() == existingProfilePath.ToLower())
                            {
                                this._importProfiles[existingProfileAddr].ImportProfiles.Remove(this._importProfiles[existingProfileAddr].ImportProfiles[i]);
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                // An invalid rule group throws before either dictionary is touched.
                if (ImportRuleUtils.ValidateRuleGroup(newProfile.RuleDef))
                {
                    // Add: a new address first gets an entry and an alias registered in both
                    // dictionaries, and then the profile is appended.
                    if (string.IsNullOrEmpty(existingProfileAddr))
                    {
                        lock (this._accountAddressMapping)
                        {
                            if (!this._importProfiles.ContainsKey(newProfile.Address))
                            {
                                string tempAddr = this.GetAccountAddress(newProfile.Address);
                                this._importProfiles.TryAdd(newProfile.Address, new AccountProfile(tempAddr));
                                this._accountAddressMapping.TryAdd(tempAddr, newProfile.Address);
                            }
                            this._importProfiles[newProfile.Address].ImportProfiles.Add(newProfile);
                        }
                    }
                    else
                    {
                        // Replace: the old profile is removed by path first, then the new one is
                        // appended below, possibly under a different address.
                        lock (this._accountAddressMapping)
                        {
                            for (int i = 0; i < this._importProfiles[existingProfileAddr].ImportProfiles.Count; ++i)
                            {
                                if (this._importProfiles[existingProfileAddr].ImportProfiles[i].Path.ToLower() == existingProfilePath.ToLower())
                                {
                                    this._importProfiles[existingProfileAddr].ImportProfiles.Remove(this._importProfiles[existingProfileAddr].ImportProfiles[i]);
                                    break;
                                }
                            }
                            // When the address changes, the mailbox entry keeps its alias and
                            // profiles but is re-keyed: the alias now points to the new address.
                            // If the new address already has an entry, the old entry is left as it
                            // is and the profile joins the existing entry.
                            if (!string.Equals(newProfile.Address, existingProfileAddr, StringComparison.InvariantCultureIgnoreCase) && !this._importProfiles.ContainsKey(newProfile.Address))
                            {
                                foreach (KeyValuePair<string, string> addr in this._accountAddressMapping)
                                {
                                    if (string.Equals(addr.Value, existingProfileAddr, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        this._accountAddressMapping[addr.Key] = newProfile.Address;
                                        break;
                                    }
                                }
                                AccountProfile ap = this._importProfiles[existingProfileAddr];
                                this._importProfiles.TryAdd(newProfile.Address, ap);
                                this._importProfiles.TryRemove(existingProfileAddr, out ap);
                            }
                            // In every add and replace path, the new profile ends up appended to
                            // the entry for its own address, which exists by this point.
                            this._importProfiles[newProfile.Address].ImportProfiles.Add(newProfile);
                        }
                    }
                }
                else
                {
                    throw new Exception("Rule validation failure.");
                }
            }
        }

        /// <summary>
        /// Load the import profiles for the account.
        /// </summary>
        public List<ImportProfile> LoadImportProfiles(string accountID)
        {
            // Resolves alias to address and then to the profile list. It returns the stored list
            // itself, not a copy, so later updates show through. An unknown alias gets a fresh
            // empty list.
            lock (this._accountAddressMapping)
            {
                if (this._accountAddressMapping.ContainsKey(accountID))
                {
                    string account = this._accountAddressMapping[accountID];
                    return this._importProfiles[account].ImportProfiles;
                }
            }
            return new List<ImportProfile>();
        }

        /// <summary>
        /// Gets a collections of all import profiles.
        /// </summary>
        public List<ImportProfile> LoadAllProfiles()
        {
            // Flattens the profiles of all addresses into a new list. The ImportProfile objects
            // themselves are shared with the store.
            return this._importProfiles.Values.SelectMany((AccountProfile ap) => ap.ImportProfiles).ToList();
        }

        private void SaveConfiguration(object config)
        {
            string fullFile = Path.Combine(this._localXmlDirectory, "config.xml");
            try
            {
                // Any failure, whether in serializing or in file access, is rethrown as a
                // ConfigException carrying the file path.
                Serialize(config, fullFile);
            }
            catch (Exception ex)
            {
                throw new ConfigException(ex, fullFile);
            }
        }

        private object GetConfiguration()
        {
            string fullFile = Path.Combine(this._localXmlDirectory, "config.xml");
            try
            {
                // The schema check runs before deserialization, so a file that breaks the schema
                // fails here. Both kinds of failure are wrapped with the path.
                this.ValidateConfigSchema(fullFile);
                return Deserialize(fullFile, typeof(Configuration));
            }
            catch (Exception ex)
            {
                throw new ConfigException(ex, fullFile);
            }
        }

        /// <summary>
        /// Returns the account address.
        /// If the address is longer than the prefix, returns a shortened unique alias, otherwise returns the original address.
        /// </summary>
        private string GetAccountAddress(string addr)
        {
            string newAddr = addr;
            if (addr.Length > AddrPrefix.Length)
            {
                int r = 1;
                for (; r < 10; r++)
                {
                    string tempAddr = addr.StartsWith(AddrPrefix) ?
                        $"{AddrPrefix + addr.Substring(AddrPrefix.Length, 6)}~{r}" :
                        $"{addr.Substring(0, 6)}~{r}";
                    if (!this._accountAddressMapping.ContainsKey(tempAddr))
                    {
                        newAddr = tempAddr;
                        break;
                    }
                }
                if (r >= 10)
                {
                    throw new Exception($"potential duplicate address {addr}, please choose another one");
                }
            }
            return newAddr;
        }

        /// <summary>
        /// Extract import rules from profiles.
        /// </summary>
        private void InitProfiles()
        {
            // Only the constructor calls this method, and the guard stops a second scan after a
            // successful one.
            if (this._profileInitialized)
            {
                return;
            }
            // Case-insensitive comparers mean addresses differing only in case share one entry,
            // and alias lookups also ignore case.
            this._importProfiles = new ConcurrentDictionary<string, AccountProfile>(StringComparer.InvariantCultureIgnoreCase);
            this._accountAddressMapping = new ConcurrentDictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            string profilesDirectory = LocalDirectoryUtil.GetProfilesDirectory();
            if (!Directory.Exists(profilesDirectory))
            {
                return;
            }
            // Every file in the directory is tried, whatever its extension. A failure on one file
            // is logged and skipped, so the remaining files still load.
            foreach (string file in Directory.EnumerateFiles(profilesDirectory))
            {
                try
                {
                    ImportProfile profile = (ImportProfile)Deserialize(file, typeof(ImportProfile));
                    // Profiles with SchemaVersion "1.0" are rejected and logged rather than
                    // loaded.
                    if (profile?.SchemaVersion == "1.0")
                    {
                        throw new Exception("This profile out-dated and needs to be converted to a newer version.");
                    }
                    // Disabled profiles skip the schema check but are still registered if their
                    // rules validate. A null profile takes the check and then fails on the RuleDef
                    // access below.
                    if (profile?.Disabled != true)
                    {
                        this.ValidateProfileSchema(file);
                    }
                    if (ImportRuleUtils.ValidateRuleGroup(profile.RuleDef))
                    {
                        string emailAddress = profile.Address;
                        // The path is kept so UpdateProfiles can later match this profile by path.
                        profile.Path = file;
                        if (string.IsNullOrEmpty(emailAddress))
                        {
                            throw new Exception("no address");
                        }
                        if (!this._importProfiles.ContainsKey(emailAddress))
                        {
                             string tempAddr = this.GetAccountAddress(emailAddress);
                            this._importProfiles.TryAdd(emailAddress, new AccountProfile(tempAddr));
                            this._accountAddressMapping.TryAdd(tempAddr, emailAddress);
                        }
                        this._importProfiles[emailAddress].ImportProfiles.Add(profile);
                    }
                    else
                    {
                        throw new Exception("Rule validation failure.");
                    }
                }
                catch (Exception ex)
                {
                    // The file name and exception are logged, and the loop moves on to the next
                    // file.
                    LfEALogWrapper.ProfileLoadError(file, ex);
                }
            }

            this._profileInitialized = true;
        }

        private void ValidateProfileSchema(string file)
        {
            // Validates the file against the profile schema text before it is registered.
            string schema = Schema.ProfileSchema;
            ProfileValidationUtil.ValidateSchema(file, schema);
        }

        private void ValidateConfigSchema(string file)
        {
            // Validates config.xml against the configuration schema text before deserialization.
            string schema = Schema.ConfigSchema;
            ProfileValidationUtil.ValidateSchema(file, schema);
        }

        /// <summary>
        /// Groups one address's profiles under its alias. Both setters are private, so each entry's
        /// alias and list object never change. That is why the list returned by LoadImportProfiles
        /// stays current.
        /// </summary>
        private class AccountProfile
        {
            public AccountProfile(string id)
            {
                this.Id = id;
                this.ImportProfiles = new List<ImportProfile>();
            }

            public string Id { get; private set; }

            public List<ImportProfile> ImportProfiles { get; private set; }
        }
    }
}
