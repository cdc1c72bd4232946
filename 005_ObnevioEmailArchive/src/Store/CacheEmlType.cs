/*
 * States of a cached message file: raw, pending, partial or failed, numbered from 1.
 */
namespace Obnevio.EmailArchive.Store
{
    public enum CacheEmlType
    {
        Raw = 1,
        Pending = 2,
        Partial = 3,
        Failed = 4
    }
}
