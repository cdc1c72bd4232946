namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Prepares the image-cleanup engine before its COM classes are created. The engine's classes
    /// are reached through their registered ProgIDs (IABPProcessWrapper), so there is nothing to
    /// load here; a missing engine shows as a failed creation there.
    /// </summary>
    internal static class BPDllImporter
    {
        public static void Import()
        {
        }
    }
}
