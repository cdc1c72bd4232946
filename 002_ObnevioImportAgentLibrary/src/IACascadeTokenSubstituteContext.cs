using System;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// Cascade Token Substitute Context for Import Agent
    /// This context can be initialized with $token substitute contexts, which will be searched in order to find a token value
    /// </summary>
    public sealed class IACascadeTokenSubstituteContext : IIATokenSubstituteContext
    {
        #region Private Fields
        private IIATokenSubstituteContext[] _substituteContexts;
        #endregion Private Fields

        #region Public Constructor

        /// <summary>
        /// Constructor for a cascade substitute context, which allows the user to specify individual substitute contexts and their order
        /// </summary>
        /// <param name="substituteContexts"></param>
        public IACascadeTokenSubstituteContext(IIATokenSubstituteContext[] substituteContexts)
        {
            _substituteContexts = substituteContexts;
        }

        #endregion Public Constructor

        #region IIATokenSubstituteContext Members

        /// <summary>
        /// Tries to resolve the value of the token using the different substitute contexts
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns>returns true if one of the underlying token substitute contexts resolves the token</returns>
        public bool GetIATokenValue(Token.Type type, out object value)
        {
            // Contexts are tried in array order and the first one that resolves the token wins, so
            // put the more specific context (for example a file context) ahead of a general one.
            foreach (IIATokenSubstituteContext context in _substituteContexts)
            {
                if (context.GetIATokenValue(type, out value))
                {
                    return true;
                }
            }

            // Reached only when no context resolved the token; an empty array always ends here.
            value = null;
            return false;
        }

        #endregion
    }
}
