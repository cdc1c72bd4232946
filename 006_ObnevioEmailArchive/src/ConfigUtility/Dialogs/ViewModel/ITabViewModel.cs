namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
    using Obnevio.EmailArchive.Models;
    using System.Windows;

    /// <summary>
    /// An interface for each tab's view model.
    /// </summary>
    public interface ITabViewModel
    {
        /// <summary>
        /// Gets or sets the owner window.
        /// </summary>
        /// <value>
        /// The owner window.
        /// </value>
        Window Owner { get; set; }

        /// <summary>
        /// Gets or sets the header tab title.
        /// </summary>
        /// <value>
        /// The header tab title.
        /// </value>
        string HeaderTabTitle { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        bool IsValid { get; }

        /// <summary>
        /// Called when repository changed.
        /// </summary>
        void OnRepositoryChanged();
    }
}
