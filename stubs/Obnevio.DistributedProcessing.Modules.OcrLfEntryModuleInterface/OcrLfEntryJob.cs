// Stand-in for the OCR entry job of the distributed processing library
// (Obnevio.DistributedProcessing.Modules.OcrLfEntryModuleInterface): no OCR engine is to be had here, so OCR finds
// no text and the entry's pages are left as they are.
using Obnevio.DistributedProcessing.Common;

namespace Obnevio.DistributedProcessing.Modules.OcrLfEntryModuleInterface
{
    /// <summary>
    /// OCRs the pages of a repository entry.
    /// </summary>
    public class OcrLfEntryJob : DccJob
    {
        public OcrLfEntryJob(string serverName, string repositoryName, int entryId, string language)
        {
            ServerName = serverName;
            RepositoryName = repositoryName;
            EntryId = entryId;
            Language = language;
        }

        public string ServerName { get; }
        public string RepositoryName { get; }
        public int EntryId { get; }
        public string Language { get; }

        /// <summary>
        /// Whether text was found (never, here).
        /// </summary>
        public bool FoundText { get; private set; }

        public override void Run()
        {
            FoundText = false;
        }
    }
}
