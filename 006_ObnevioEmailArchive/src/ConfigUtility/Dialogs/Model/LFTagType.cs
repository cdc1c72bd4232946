namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    /// <summary>
    /// An enum indicating the type of the LF tag.
    /// </summary>
    public enum LFTagType
    {
        /// <summary>
        /// Tag type : Information
        /// </summary>
        Information,

        /// <summary>
        /// Tag type : Security
        /// </summary>
        Security
    }
}
