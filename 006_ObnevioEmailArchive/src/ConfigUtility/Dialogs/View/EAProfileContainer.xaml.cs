/*
 * Shows a profile window around a view model that the caller supplies and that becomes the
 * DataContext; when the window closes, it notifies the view model and then disposes it, so the
 * window ends the view model's life.
 */
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel;
using System;
using System.Threading;
using System.Windows;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    /// <summary>
    /// Interaction logic for EAProfileContainer.xaml
    /// </summary>
    public partial class EAProfileContainer : Window
    {
        EAProfileContainerViewModel _viewModel;

        public EAProfileContainer(EAProfileContainerViewModel viewModel)
        {
            InitializeComponent();

            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            _viewModel = viewModel;
            this.DataContext = _viewModel;
        }

        protected override void OnClosed(EventArgs e)
        {
            // OnWindowClosed runs before Dispose so the view model can still use its state, and
            // both run before the base class finishes closing.
            _viewModel.OnWindowClosed();
            _viewModel.Dispose();

            base.OnClosed(e);
        }
    }
}
