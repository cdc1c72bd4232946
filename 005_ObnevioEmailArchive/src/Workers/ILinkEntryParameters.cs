/*
 * Source and target link names plus a comment for linking entries.
 */
namespace Obnevio.EmailArchive.Workers
{
    public interface ILinkEntryParameters
    {
        string SourceLinkName { get; }
        string TargetLinkName { get; }
        string Comment { get; }
    }
}
