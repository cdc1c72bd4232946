/*
 * Code-behind for the general profile tab that keeps two PasswordBox fields in step with a
 * TabGeneralViewModel that stores their values encrypted. On Loaded the stored values are
 * decrypted into the boxes, and private attached properties are bound to the view model so its
 * validation can mark the boxes. Each edit is encrypted again and written back. Two result text
 * blocks announce their changes to assistive technology.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Threading;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel;
using Obnevio.EmailArchive.Utils.ZalteNia;
using System.Windows.Data;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    /// <summary>
    /// Interaction logic for EAProfileTabGeneral.xaml
    /// </summary>
    public partial class EAProfileTabGeneral : UserControl
    {
        /// <summary>
        /// PasswordBox.Password is not a dependency property, so these attached properties act as
        /// binding targets on the boxes; their registered names are reused as the binding paths
        /// into the view model.
        /// </summary>
        private static readonly DependencyProperty ImapRawPasswordProperty = DependencyProperty.RegisterAttached("ImapRawPassword", typeof(string),
            typeof(EAProfileTabGeneral));

        private static readonly DependencyProperty ImapRawClientSecretProperty = DependencyProperty.RegisterAttached("ImapRawClientSecret", typeof(string),
            typeof(EAProfileTabGeneral));

        /// <summary>
        /// Constructor
        /// </summary>
        public EAProfileTabGeneral()
        {
            InitializeComponent();
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
            this.Loaded += EAProfileTabGeneral_Loaded;
        }

        /// <summary>
        /// Loaded can be raised again when the control re-enters the visual tree, and each time the
        /// boxes are refilled from the view model and the bindings are created again.
        /// </summary>
        private void EAProfileTabGeneral_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                var encryptor = new MessageSealerWrapper();
                // The view model's stored values pass through SafeDecryptText before they are
                // shown; the direct cast requires the DataContext to be a TabGeneralViewModel.
                pwdBox.Password = encryptor.SafeDecryptText(((TabGeneralViewModel)this.DataContext).ImapRawPassword);
                pwdClientSecretBox.Password = encryptor.SafeDecryptText(((TabGeneralViewModel)this.DataContext).ImapRawClientSecret);

                // With the source set to the DataContext, ValidatesOnDataErrors and
                // NotifyOnValidationError let errors reported for this property mark the box and
                // raise Validation.Error.
                var pwdBidning = new Binding(ImapRawPasswordProperty.Name)
                {
                    Source = DataContext,
                    ValidatesOnDataErrors = true,
                    NotifyOnValidationError = true
                };
                pwdBox.SetBinding(ImapRawPasswordProperty, pwdBidning);

                var clientSecretBing = new Binding(ImapRawClientSecretProperty.Name)
                {
                    Source = DataContext,
                    ValidatesOnDataErrors = true,
                    NotifyOnValidationError = true
                };
                pwdClientSecretBox.SetBinding(ImapRawClientSecretProperty, clientSecretBing);
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var pwdBox = sender as PasswordBox;
            if (this.DataContext != null)
            {
                // Every change encrypts the whole current password again and replaces the stored
                // value, so the view model is only given encrypted text.
                var encryptor = new MessageSealerWrapper();
                ((TabGeneralViewModel)this.DataContext).ImapRawPassword = encryptor.EncryptText(pwdBox.Password);
            }
        }

        private void ClientSecret_PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var pwdBox = sender as PasswordBox;
            if (this.DataContext != null)
            {
                var encryptor = new MessageSealerWrapper();
                ((TabGeneralViewModel)this.DataContext).ImapRawClientSecret = encryptor.EncryptText(pwdBox.Password);
            }
        }

        private void AuthorizeResultBlock_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // FromElement returns null when no automation peer exists, which is why the call is
            // null-conditional; otherwise LiveRegionChanged tells screen readers to announce the
            // updated text.
            AutomationPeer peer = UIElementAutomationPeer.FromElement(authResultBlock);
            peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
        }

        private void TestResultBlock_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            AutomationPeer peer = UIElementAutomationPeer.FromElement(testResultBlock);
            peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
        }

    }

}
