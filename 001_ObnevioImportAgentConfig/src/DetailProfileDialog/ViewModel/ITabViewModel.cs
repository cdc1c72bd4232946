using Obnevio.ImportAgent.Config.Model;
using System.Windows;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog.ViewModel
{
    /// <summary>
    /// Contract for one tab of the profile dialog. Each tab writes only its own fields into the
    /// shared IProfileInfo passed to CollectProfileInfo. The parent calls OnRepositoryChanged
    /// whenever the repository session changes, so a tab that shows repository data must refresh
    /// there. Owner is the window that owns this tab's view.
    /// </summary>
    public interface ITabViewModel
    {
        /// <summary>
        /// The tab header title of the tab viewmodel.
        /// </summary>
        string HeaderTabTitle { get; set; }

        /// <summary>
        /// Returns whether the fields in the viewmodel are valid and not empty.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Sets all the ProfileInfo fields that correspond to this tab viewmodel to their respectful values as per what the user provided
        /// via the fields on the corresponding view. For example, OptionsTabViewModel.CollectProfileInfo() will set ProfileInfo.LFServerName="LFServerName"
        /// </summary>
        /// <param name="profileInfo">The profile info object to collect the user input and save it to.</param>
        void CollectProfileInfo(IProfileInfo profileInfo);

        /// <summary>
        /// Called in the parent DetailProfileDialogViewModel whenever the RA session changes..
        /// </summary>
        void OnRepositoryChanged();

        /// <summary>
        /// The owner of this instance's view.
        /// </summary>
        Window Owner { get; set; }
    }
}
