namespace Obnevio.EmailArchive.Token
{
    /// <summary>
    /// Description of TokenFormat.
    /// </summary>
    public enum EATokenFormat
    {
        /// <summary>
        /// Use dollar sign as part of token definition.
        /// </summary>
        DollarSign,
        /// <summary>
        /// Use percent sign as part of token definition
        /// </summary>
        PercentSign
    }

    /// <summary>
    /// A token's value either comes from a fixed string or is produced by a callback.
    /// </summary>
    public enum EATokenSource
    {
        FixedString,
        Callback
    }
}
