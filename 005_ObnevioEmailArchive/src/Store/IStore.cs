/*
 * Storage contract backed by XML or cloud. It saves and loads objects by type, looks up a route
 * rule's account id, and loads or updates import profiles.
 */
using Obnevio.EmailArchive.Models;
using System.Collections.Generic;

namespace Obnevio.EmailArchive.Store
{
    internal enum StoreObjectType
    {
        Configuration,
    }

    internal enum StoreType
    {
        Xml,   // xml store
        Cloud
    }

    internal interface IStore
    {
        void Save(StoreObjectType objectType, object obj);

        object Load(StoreObjectType objectType);

        bool TryLoadRouteRule(string uniqueId, out string accountId);

        List<ImportProfile> LoadImportProfiles(string accountID);

        List<ImportProfile> LoadAllProfiles();

        void UpdateProfiles(string existingProfilePath, string newProfilePath);
    }
}
