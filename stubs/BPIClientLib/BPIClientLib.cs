// Stand-in for the interop library of the COM image-cleanup engine (BPIClientLib): the interfaces the Import Agent
// calls. The engine's COM classes are not to be had, so nothing implements them here: creating them through their
// ProgIDs fails and the Import Agent logs that image cleanup failed and OCRs the image as it is.
namespace BPIClientLib
{
    /// <summary>
    /// An image file that cleanup operations change.
    /// </summary>
    public interface IBPImageFile
    {
        string Filename { get; set; }

        void SaveImage();
    }

    /// <summary>
    /// A page holding an image.
    /// </summary>
    public interface IBPPageEx
    {
        IBPImageFile Image { get; set; }
    }

    /// <summary>
    /// One cleanup operation (rotate, deskew, despeckle, line removal).
    /// </summary>
    public interface IBPProcessEx
    {
        void SetProperty(string name, object value);

        void Process(IBPPageEx page);
    }
}
