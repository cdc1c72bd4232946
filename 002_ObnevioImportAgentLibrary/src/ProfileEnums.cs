namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// What to do with an existing document of the same name. The profile keeps it as a number
    /// (DocHandling attribute); the service and configuration program name the values they use.
    /// </summary>
    public enum DocHandling
    {
        Create,
        MergePages,
        InsertPagesFirst,
        DeleteDocAndCreateNew,
        OverwriteIfHasElecDocOnly,
        OverwriteLatestVersionIfHasElecDocOnly,
        OverwriteAllVersionsIfHasElecDocOnly,
        AbortImport,
        Unknown,
    }

    /// <summary>
    /// What to do with an existing electronic file. Kept as a number (EDocHandling attribute).
    /// </summary>
    public enum EDocHandling
    {
        NONE,
        CREATE_NEW_VERSION,
        ADD_TO_EMPTY,
        OVERWRITE_EDOC,
        OVERWRITE_CREATEDOCCOPY,
        CREATE_VERSION_OVERWRITE_EDOC,
        VERSION_OVERWRITE,
    }

    /// <summary>
    /// How field values meet those of an existing document. Kept as a number (CollisionHandling
    /// attribute).
    /// </summary>
    public enum CollisionHandling
    {
        NoMergeOK,
        AlwaysOverwrite,
        AccumulateNoOverwrite,
        AccumulateOverwrite,
    }

    /// <summary>
    /// What to do when the destination folder is missing. Kept as a number (FolderHandling
    /// attribute).
    /// </summary>
    public enum FolderHandling
    {
        CreateIfNotExist,
        AlternateFolder,
        RejectFile,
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
