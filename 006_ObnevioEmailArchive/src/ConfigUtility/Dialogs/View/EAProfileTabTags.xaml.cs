/*
 * Loads the tags tab's XAML and, like the other profile tabs, sets right-to-left flow when the
 * current thread's UI culture is right-to-left.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading;
namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    /// <summary>
    /// Interaction logic for EAProfileTabTags.xaml
    /// </summary>
    public partial class EAProfileTabTags : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EAProfileTabTags()
        {
            InitializeComponent();

            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
        }
    }
}
