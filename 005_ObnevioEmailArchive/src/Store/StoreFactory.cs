/*
 * Maps a StoreType to a new IStore: Xml yields an XmlFileStore, Cloud a CloudStore, and any other
 * value throws NotImplementedException.
 */
using System;

namespace Obnevio.EmailArchive.Store
{
    class StoreFactory
    {
        public IStore CreateStore(StoreType method)
        {
            switch (method)
            {
                // Default
                case StoreType.Xml:
                    return new XmlFileStore();

                case StoreType.Cloud:
                    return new CloudStore();

                default:
                    throw new NotImplementedException();
            }
        }
    }
}
