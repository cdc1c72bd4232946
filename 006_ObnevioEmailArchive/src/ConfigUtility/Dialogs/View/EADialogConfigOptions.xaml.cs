/*
 * Hosts a dialog whose window creates its own EADialogConfigOptionsViewModel, binds to it, and
 * closes itself when the view model raises CloseRequested, so the view model decides when the
 * dialog ends.
 */
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel;
using System;
using System.Threading;
using System.Windows;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    /// <summary>
    /// Interaction logic for EADialogConfigOptions.xaml
    /// </summary>
    public partial class EADialogConfigOptions : Window
    {
        readonly EADialogConfigOptionsViewModel _model;
        /// <summary>
        /// Constructor
        /// </summary>
        public EADialogConfigOptions()
        {
            InitializeComponent();

            // Right-to-left UI cultures mirror the whole window, but the language dropdown is set
            // back to left-to-right with right-aligned content so it still lines up on the
            // mirrored side.
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;

                langDropdown.FlowDirection = FlowDirection.LeftToRight;
                langDropdown.HorizontalContentAlignment = HorizontalAlignment.Right;
            }

            _model = new EADialogConfigOptionsViewModel();
            _model.CloseRequested += OnCloseRequested;
            this.DataContext = _model;
        }

        private void OnCloseRequested(object sender, EventArgs args)
        {
            this.Close();
        }
    }
}
