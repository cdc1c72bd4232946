namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// What to do with an existing document of the same name. The profile keeps it as a number
    /// (DocHandling attribute); the service and configuration program name the values they use.
    /// </summary>
    public enum DocHandling
    {
    }

    /// <summary>
    /// What to do with an existing electronic file. Kept as a number (EDocHandling attribute).
    /// </summary>
    public enum EDocHandling
    {
    }

    /// <summary>
    /// How field values meet those of an existing document. Kept as a number (CollisionHandling
    /// attribute).
    /// </summary>
    public enum CollisionHandling
    {
    }

    /// <summary>
    /// What to do when the destination folder is missing. Kept as a number (FolderHandling
    /// attribute).
    /// </summary>
    public enum FolderHandling
    {
    }

    /// <summary>
    /// Values of Profile.nGeneratePageType, the kind of pages generated from a PDF.
    /// </summary>
    public static class GeneratePageType
    {
        public const int GenerateMonochromePages = 1;
        public const int GenerateColorPages = 3;
    }
}
