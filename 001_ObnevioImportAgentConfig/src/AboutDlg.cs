/*
 * Builds a fixed-size about box holding a top-down stack of wrapped labels and one OK button. The
 * labels come from the dialog resources, and the version number of the assembly running this code
 * is added after the version label. OK is both the accept and the cancel button, so Enter, Esc and
 * a click all close the dialog with DialogResult.OK.
 */
using System.Reflection;
using System.Windows.Forms;
using Obnevio.ImportAgent.Config.LocalResources;

namespace Obnevio.ImportAgent.Config
{
    /// <summary>
    /// Shows the product name, version and copyright.
    /// </summary>
    public class AboutDlg : Form
    {
        public AboutDlg()
        {
            Text = DialogResources.AboutDlg_Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(420, 200);

            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            // The second entry is built at run time from the executing assembly's name, so the
            // dialog shows whichever version that assembly carries.
            foreach (string text in new[] { DialogResources.AboutDlg_Label2,
                DialogResources.AboutDlg_LabelVersion + " " + Assembly.GetExecutingAssembly().GetName().Version,
                DialogResources.AboutDlg_Label3, DialogResources.AboutDlg_Label4, DialogResources.AboutDlg_Label5 })
            {
                // A maximum width of 400 with height 0 lets each auto-sized label wrap inside the
                // 420-pixel client area instead of growing wider.
                panel.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new System.Drawing.Size(400, 0) });
            }
            Button btnOK = new Button { Text = DialogResources.Btn_OK_Content, DialogResult = DialogResult.OK };
            panel.Controls.Add(btnOK);
            Controls.Add(panel);
            AcceptButton = CancelButton = btnOK;
        }
    }
}
