/*
 * Shows the About window. It mirrors its layout for right-to-left UI cultures, binds to the
 * supplied view model, takes its owner from that model, and closes when its button is clicked.
 */
using Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel;
using System.Windows;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    /// <summary>
    /// Interaction logic for DialogAbout.xaml
    /// </summary>
    public partial class DialogAbout : Window
    {
        public DialogAbout(DialogAboutViewModel model)
        {
            InitializeComponent();
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.
                TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }
            DataContext = model;
            Owner = model.Owner;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
