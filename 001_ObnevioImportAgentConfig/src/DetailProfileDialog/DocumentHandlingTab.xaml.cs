/*
 * Loads the document-handling tab's XAML content and mirrors its layout when the current thread's
 * UI culture reads right to left.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog
{
    /// <summary>
    /// Interaction logic for DocumentHandlingTab.xaml
    /// </summary>
    public partial class DocumentHandlingTab : UserControl
    {
        public DocumentHandlingTab()
        {
            InitializeComponent();

            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
        }
    }
}
