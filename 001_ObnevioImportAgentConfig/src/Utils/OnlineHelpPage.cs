namespace Obnevio.ImportAgent.Config.Utils
{
    /// <summary>
    /// Online Help Pages
    /// </summary>
    public enum OnlineHelpPage
    {
        /// <summary>
        /// Values are implicit, starting with Overview at 0, so inserting a member renumbers every
        /// member after it.
        /// </summary>
        Overview,
        CreateProfile,
        Options,
        ChooseColumns,
        OCRSettings,
        TextType,
    }
}
