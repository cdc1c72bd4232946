namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    /// <summary>
    /// An enum that represent all the help able pages.
    /// </summary>
    internal enum OnlineHelpPage
    {
        /// <summary>
        /// Email Archive Configuration
        /// </summary>
        MainWindow = 0,

        /// <summary>
        /// Tab : General
        /// </summary>
        TabGeneral = 1,

        /// <summary>
        /// Tab : Import Rules
        /// </summary>
        TabImportRules = 2,

        /// <summary>
        /// Tab : Mail Settings
        /// </summary>
        TabMailSettings = 3,

        /// <summary>
        /// Tab : Template Fields
        /// </summary>
        TabTemplateFields = 4,

        /// <summary>
        /// Tab : Tags
        /// </summary>
        TabTags = 5,

        /// <summary>
        /// Dialog : Server Configuration
        /// </summary>
        DialogServerConfiguration = 6,

        /// <summary>
        /// Dialog : Utility Configuration
        /// </summary>
        DialogUtilityConfiguration = 7,

        /// <summary>
        /// Dialog : OAuth Connections
        /// </summary>
        DialogOAuthConnections = 8
    }
}
