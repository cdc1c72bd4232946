/*
 * Loads this tab's markup and mirrors its layout for right-to-left UI cultures.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog
{
    /// <summary>
    /// Interaction logic for ProcessingTab.xaml
    /// </summary>
    public partial class ProcessingTab : UserControl
    {
        public ProcessingTab()
        {
            InitializeComponent();

            // The culture is read once, when the control is built.
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
                this.FlowDirection = FlowDirection.RightToLeft;
        }
    }
}
