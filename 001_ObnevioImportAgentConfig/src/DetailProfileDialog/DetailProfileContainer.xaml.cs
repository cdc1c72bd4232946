/*
 * Runs the detail-profile dialog window, whose DataContext is the view model passed to the
 * constructor. OK commits through that view model only when it reports itself valid. An exception
 * from the commit shows its message and keeps the window open, while success sets DialogResult to
 * true and closes. Closing the window by any path runs the view model's metadata-token save first.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;


namespace Obnevio.ImportAgent.Config.DetailProfileDialog
{
    /// <summary>
    /// Interaction logic for DetailProfileContainer.xaml
    /// </summary>
    public partial class DetailProfileContainer : Window
    {
        #region Member
        private DetailProfileDialog.ViewModel.DetailProfileContainerViewModel _viewModel;
        #endregion

        #region Constructor
        public DetailProfileContainer(DetailProfileDialog.ViewModel.DetailProfileContainerViewModel viewModel)
        {
            InitializeComponent();

            // Right-to-left UI cultures get a mirrored layout, checked once at construction.
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            _viewModel = viewModel;
            this.DataContext = viewModel;
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// OK button is clicked. Save all changed and close the dialog
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.IsValid)
            {
                try
                {
                    _viewModel.OK();
                }
                catch (Exception ex)
                {
                    MessageBoxUtil.ShowErrorMessage(ex.Message);
                    // Returning here leaves DialogResult unset and the window open, so the user
                    // can retry.
                    return;
                }
                DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// Before close, parse metadata token
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _viewModel.SaveMetadataTokenParsed();
        }

        #endregion
    }
}
