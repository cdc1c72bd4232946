/*
 * Hosts the server options dialog in the same way: the window creates an
 * EADialogServerOptionsViewModel, makes it the DataContext, and closes when the view model raises
 * CloseRequested.
 */
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel;
using System;
using System.Threading;
using System.Windows;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    /// <summary>
    /// Interaction logic for EADialogServerOptions.xaml
    /// </summary>
    public partial class EADialogServerOptions : Window
    {
        readonly EADialogServerOptionsViewModel _model;
        /// <summary>
        /// Constructor
        /// </summary>
        public EADialogServerOptions()
        {
            InitializeComponent();

            // Under a right-to-left UI culture the whole window is mirrored, and no control is set
            // back to left-to-right.
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            _model = new EADialogServerOptionsViewModel();
            _model.CloseRequested += OnCloseRequested;
            this.DataContext = _model;
        }

        private void OnCloseRequested(object sender, EventArgs args)
        {
            this.Close();
        }
    }
}
