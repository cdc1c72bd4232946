namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// The syntax a token definition answers to: $Name$ or %(Name).
    /// </summary>
    public enum IATokenFormat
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
    public enum IATokenSource
    {
        FixedString,
        Callback
    }
}
