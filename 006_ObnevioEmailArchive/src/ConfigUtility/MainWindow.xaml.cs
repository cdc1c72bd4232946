using System.Windows;

namespace Obnevio.EmailArchive.ConfigUtility
{
    /// <summary>
    /// The main window: the profile list, its menus and buttons, all bound to EAMainWindowViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }
        }
    }
}
