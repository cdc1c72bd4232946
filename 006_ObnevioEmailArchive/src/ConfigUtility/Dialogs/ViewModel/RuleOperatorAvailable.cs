namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
    using Obnevio.EmailArchive.Models;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// An enum that represents the type of check operators available in the combobox.
    /// </summary>
    public enum RuleOperatorAvailable
    {
        /// <summary>
        /// Equals operator which check if one equals to another.
        /// </summary>
        Equals,

        /// <summary>
        /// A contains operator that check if the string contains the sub string defined in the text field.
        /// </summary>
        Contains,

        /// <summary>
        /// A matches regular expression operator that check if a string matches a regular expression defined in the text field.
        /// </summary>
        MatchesRegularExpression,

        /// <summary>
        /// A is in operator that check if a string is in the list defined in the text field.
        /// </summary>
        IsIn
    }

    /// <summary>
    /// An enum indicating the authentication type to the repository.
    /// </summary>
    public enum EAAuthType
    {
        /// <summary>
        /// Windows authentication type.
        /// </summary>
        Windows = 0,

        /// <summary>
        /// Obnevio authentication type.
        /// </summary>
        Obnevio = 1
    }
}
