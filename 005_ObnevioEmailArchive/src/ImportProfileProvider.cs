/*
 * Passes profile lookups straight to the store: one query returns the import profiles for a given
 * id, the other returns every stored profile.
 */
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Store;
using System.Collections.Generic;

namespace Obnevio.EmailArchive
{
    internal class ImportProfileProvider : IProfileProvider
    {
        private IStore _store;

        public ImportProfileProvider(IStore store)
        {
            _store = store;
        }

        public List<ImportProfile> GetImportProfiles(string id)
        {
            return _store.LoadImportProfiles(id);
        }

        public List<ImportProfile> GetAllProfiles()
        {
            return _store.LoadAllProfiles();
        }
    }
}
