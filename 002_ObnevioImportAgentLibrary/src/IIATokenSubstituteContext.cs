namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// Supplies the value of an Import Agent token; the substituter asks each context in turn.
    /// </summary>
    public interface IIATokenSubstituteContext
    {
        /// <summary>
        /// Returns false when the context has no value for the requested token.
        /// </summary>
        bool GetIATokenValue(Token.Type type, out object value);
    }
}
