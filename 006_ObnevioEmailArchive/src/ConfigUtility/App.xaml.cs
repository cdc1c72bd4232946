using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using Obnevio.EmailArchive.ConfigUtility.Dialogs;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.View;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel;
using Obnevio.EmailArchive.ConfigUtility.Utils;
using Obnevio.EmailArchive.Models;

namespace Obnevio.EmailArchive.ConfigUtility
{
    /// <summary>
    /// The program: shows the main window over its view model in the chosen display language, and
    /// the profile dialog that the main window asks for.
    /// </summary>
    public partial class App : Application
    {
        private EAMainWindowViewModel _mainWindowViewModel;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(LocalizationUtil.GetCurrentLanguageFromRegistry());
            _mainWindowViewModel = new EAMainWindowViewModel(this);
            MainWindow = new MainWindow { DataContext = _mainWindowViewModel };
            MainWindow.Show();
        }

        /// <summary>
        /// Logs in to a repository first; the profile dialog opens only after a successful log-in.
        /// </summary>
        public void ShowAddProfileWindow()
        {
            var login = new EADialogLoginViewModel();
            if (new EADialogLogin(login) { Owner = MainWindow }.ShowDialog() == true)
            {
                ShowProfileWindow(new EAProfileContainerViewModel(LocalResources.Resources.Profile_DefaultName, login, _mainWindowViewModel));
            }
        }

        /// <summary>
        /// Opens the profile file's editor with a session from the profile's repository settings; a
        /// failed log-in is shown and the tabs open unconnected.
        /// </summary>
        public void ShowEditProfileWindow(ImportProfile profile, string profilePath)
        {
            try
            {
                var viewModel = new EAProfileContainerViewModel(profilePath, _mainWindowViewModel);
                Obnevio.RepositoryAccess.Session session = null;
                try
                {
                    session = LfSessionProvider.Instance.GetSession(profile);
                }
                catch (Exception ex)
                {
                    MessageBoxUtil.ShowException(ex);
                }
                viewModel.Initialize(profile, session);
                ShowProfileWindow(viewModel);
            }
            catch (Exception ex)
            {
                MessageBoxUtil.ShowException(ex);
            }
        }

        private void ShowProfileWindow(EAProfileContainerViewModel viewModel)
        {
            viewModel.ProfileSaved += (sender, args) => _mainWindowViewModel.LoadNewProfiles(args.OldPath, args.NewPath);
            new EAProfileContainer(viewModel) { Owner = MainWindow }.ShowDialog();
        }
    }
}
