using System;
using System.Collections.Generic;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// This class represents a token and its display name.  Used in options forms.
    /// </summary>
    public class IATokenItem
    {
        public Token.Type TokenType { get; private set; }
        public string DisplayName { get; private set; }
        public string ValueName { get; private set; }
        public List<IATokenItem> Children { get; set; }
        public bool IsCheckbox { get; private set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="type"></param>
        public IATokenItem(Token.Type type)
        {
            TokenType = type;
            DisplayName = Token.GetDisplayName(type);

            switch(type)
            {
                // Percent and dollar signs are written doubled so they insert a literal character
                // instead of starting a token.
                case Token.Type.PercentSign:
                    ValueName = "%%";
                    break;
                case Token.Type.DollarSign:
                    ValueName = "$$";
                    break;
                default:
                    ValueName = string.Format("%({0})", Token.GetTokenString(type)); 
                    break;
            }
        }

        /// <summary>
        ///  Constructor that builds the checkbox 
        /// </summary>
        public IATokenItem(bool isCheckbox)
        {
            IsCheckbox = isCheckbox;
            // The checkbox item has no token type and an empty value, so inserting it adds no
            // text.
            DisplayName = Resource.DisplayTokenValue;
            ValueName = string.Empty;
        }

        /// <summary>
        /// Constructor for regman token's display purposes
        /// </summary>
        /// <param name="displayName"></param>
        public IATokenItem(string displayName)
            : this(displayName, displayName)
        {
        }

        /// <summary>
        /// Constructor for arbitrary display name and value
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="valueName"></param>
        public IATokenItem(string displayName, string valueName)
        {
            DisplayName = displayName;
            // A null or empty value is kept as is and not wrapped in the token syntax.
            ValueName = string.IsNullOrEmpty(valueName) ? valueName : string.Format("%({0})", valueName);
        }
    }
}
