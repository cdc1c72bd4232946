// Stand-in for OcrConstants of the distributed processing OCR entry interface
// (Obnevio.DistributedProcessing.ModuleInterface.OcrLfEntryInterface). The Import Agent library
// imports its members statically and uses none yet.
namespace Obnevio.DistributedProcessing.ModuleInterface.OcrLfEntryInterface
{
    /// <summary>
    /// Constants of the OCR entry module.
    /// </summary>
    public static class OcrConstants
    {
    }
}
