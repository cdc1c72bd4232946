/*
 * Builds the fields tab, mirrored for right-to-left UI cultures, and announces count updates to
 * assistive technology. When a binding on the mapping list pushes a new value to its target, a
 * live-region change is raised on the chosen-fields text block.
 */
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog
{
    /// <summary>
    /// Interaction logic for FieldsTab.xaml
    /// </summary>
    public partial class FieldsTab : UserControl
    {
        public FieldsTab()
        {
            InitializeComponent();

            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Make sure user knows the count has been updated
        /// </summary>
        private void indifieldMappingListBox_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            AutomationPeer p = UIElementAutomationPeer.FromElement(chosenFieldsResultBlock);
            // FromElement gives null until a peer exists for the element; then nothing is
            // announced.
            if (p != null)
            {
                p.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            }
        }
    }
}
