/*
 * Loads the mail settings tab's XAML and mirrors the tab when the current UI culture reads right
 * to left; it adds no event handling of its own.
 */
using Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    /// <summary>
    /// Interaction logic for EAProfileTabMailSettings.xaml
    /// </summary>
    public partial class EAProfileTabMailSettings : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EAProfileTabMailSettings()
        {
            InitializeComponent();

            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
        }
    }
}
