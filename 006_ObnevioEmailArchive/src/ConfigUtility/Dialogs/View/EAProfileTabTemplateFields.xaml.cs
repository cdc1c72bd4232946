/*
 * Code-behind for a user control that switches its layout to right-to-left when the current UI
 * culture reads right to left. When a bound value updates, it tells assistive technology that the
 * chosen-fields text block has changed.
 */
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    public partial class EAProfileTabTemplateFields : UserControl
    {
        public EAProfileTabTemplateFields()
        {
            InitializeComponent();

            // Checked once at construction, so a culture change afterwards does not flip the
            // layout.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void IndifieldMappingListBox_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            AutomationPeer peer = UIElementAutomationPeer.FromElement(chosenFieldsResultBlock);
            if (peer != null)
            {
                peer.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            }
        }
    }
}
