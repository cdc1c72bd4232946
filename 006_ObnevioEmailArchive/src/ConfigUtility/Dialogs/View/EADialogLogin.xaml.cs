/*
 * Code-behind for the login dialog, wired to EADialogLoginViewModel events. Servers load when the
 * server drop-down opens, and repositories load when the repository box gains focus. Until a load
 * event reports items, the two flags make any pick in the matching combo box revert to no
 * selection. Picking the retry label in that state triggers a reload. Each password change passes
 * through SafeEncryptText before reaching the view model. The window closes with a true result
 * when the view model raises CloseRequested.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel;
using Obnevio.EmailArchive.Utils.ZalteNia;
using Obnevio.EmailArchive.Utils;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    /// <summary>
    /// Interaction logic for EADialogLogin.xaml
    /// </summary>
    public partial class EADialogLogin : Window
    {
        private EADialogLoginViewModel _viewModel;
        /// <summary>
        /// False while no servers are known; Model_ServersLoaded updates it after each load.
        /// </summary>
        private bool _serversSelectCanChange = false;
        private bool _reposSelectCanChange = false;

        public EADialogLogin(EADialogLoginViewModel model)
        {
            InitializeComponent();

            if (System.Threading.Thread.CurrentThread.CurrentUICulture.
                TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }

            _viewModel = model;
            DataContext = _viewModel;
            _viewModel.LoadedServers += Model_ServersLoaded;
            _viewModel.LoadedRepos += Model_ReposLoaded;
            _viewModel.CloseRequested += OnCloseRequested;
            // Seeded from the view model so that lists loaded before this window opened are
            // selectable at once.
            _serversSelectCanChange = _viewModel.IsServerLoaded;
            _reposSelectCanChange = _viewModel.IsReposLoaded;
            serverTxt.DropDownOpened += servers_DropDownOpened;
            serverTxt.SelectionChanged += servers_SelectionChanged;
            repoTxt.GotFocus += repos_GetFocus;
            repoTxt.SelectionChanged += repos_SelectionChanged;

            serverTxt.Focus();
        }

        private void servers_DropDownOpened(object sender, EventArgs e)
        {
            // Passes false here; the retry path below passes true.
            _viewModel.LoadAllServers(false);
        }

        private void servers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_serversSelectCanChange)
            {
                // Compares the selected item to the localized retry label, which the list is
                // expected to contain while nothing has loaded.
                if (Object.Equals(serverTxt.SelectedItem, LocalResources.Resources.DialogLogin_Label_RetryLoad))
                {
                    _viewModel.LoadAllServers(true);
                }
                // The handler is detached around the reset so that setting SelectedIndex to -1
                // does not re-enter this method.
                serverTxt.SelectionChanged -= servers_SelectionChanged;
                serverTxt.SelectedIndex = -1;                
                serverTxt.SelectionChanged += servers_SelectionChanged;
            }
        }

        private void repos_GetFocus(object sender, RoutedEventArgs e)
        {
            // Hands over this window's Dispatcher, which the view model's repository load takes as
            // its first argument.
            _viewModel.LoadRepositories(this.Dispatcher, false);
        }

        private void OnCloseRequested(object sender, System.EventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void repos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_reposSelectCanChange)
            {
                if (Object.Equals(repoTxt.SelectedItem, LocalResources.Resources.DialogLogin_Label_RetryLoad))
                {
                    _viewModel.LoadRepositories(this.Dispatcher, true);
                }
                repoTxt.SelectionChanged -= repos_SelectionChanged;
                repoTxt.SelectedIndex = -1;
                repoTxt.SelectionChanged += repos_SelectionChanged;
            }
        }

        private void Model_ServersLoaded(object sender, ServersLoadedEventArgs e)
        {
            // Example: a load with NoServers true sets the flag to false, so every later server
            // pick is reset to -1.
            _serversSelectCanChange = !e.NoServers;
        }

        private void Model_ReposLoaded(object sender, ReposLoadedEventArgs e)
        {
            _reposSelectCanChange = !e.NoRepos;
        }

        private void CloudPwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // A new wrapper is created on each change, and the whole current password is processed
            // again each time.
            var zalteNia = new MessageSealerWrapper();
            var password = ((PasswordBox)sender).Password;
            // Only the value returned by SafeEncryptText is stored in CloudRawPassword, not the
            // box's plain text.
            _viewModel.CloudRawPassword = zalteNia.SafeEncryptText(password);
        }

        private void PwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var zalteNia = new MessageSealerWrapper();
            var password = ((PasswordBox)sender).Password;
            // Same handling as the cloud box, but the result goes to RawPassword.
            _viewModel.RawPassword = zalteNia.SafeEncryptText(password);
        }
    }
}
