namespace Obnevio.EmailArchive.ConfigUtility.Utils.Registry
{
    /// <summary>
    /// Identify that which registry name and value pair will be saved in.
    /// </summary>
    internal enum RegistryValueLevel
    {
        /// <summary>
        /// Save values in Public (HKLM) registry hive.
        /// </summary>
        Public,

        /// <summary>
        /// Save values in Private (HKCU) registry hive.
        /// </summary>
        Private
    }
}
