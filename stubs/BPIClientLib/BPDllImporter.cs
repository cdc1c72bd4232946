// Stand-in for the image-cleanup engine's native loader (BPDllImporter), kept in the Import Agent service's
// namespace: the engine is not to be had here, so there is nothing to load.
namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Prepares the image-cleanup engine before its COM classes are created. The engine's classes
    /// are reached through their registered ProgIDs (IABPProcessWrapper), so there is nothing to
    /// load here; a missing engine shows as a failed creation there.
    /// </summary>
    public static class BPDllImporter
    {
        public static void Import()
        {
        }
    }
}
