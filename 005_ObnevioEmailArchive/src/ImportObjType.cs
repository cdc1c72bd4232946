/*
 * Kinds of object an import handles: email, attachment or distribution list.
 */
namespace Obnevio.EmailArchive
{
    public enum ImportObjType
    {
        Email,
        Attachment,
        DistributionList
    }
}
