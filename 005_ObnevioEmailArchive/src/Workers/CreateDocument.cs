/*
 * Collision choices for a new document, and the settings a create step reads: folder, name,
 * volume, extension and collision handling.
 */
namespace Obnevio.EmailArchive.Workers
{
    public enum DocCollisionHandling
    {
        AddNewDocAutoRename,
        AddNewVersion,
        Overwrite
    }

    public interface ICreateDocumentWorkParameters
    {
        string FolderName { get;  }
        string DocName { get; }
        string VolName { get; }
        string Extension { get; }
        bool RetainExtension { get; }
        DocCollisionHandling DocCollisionHandler { get; }
    }
}
