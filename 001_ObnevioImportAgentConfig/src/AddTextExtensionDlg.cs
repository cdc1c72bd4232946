using System;
using System.Windows.Forms;
using Obnevio.ImportAgent.Config.LocalResources;

namespace Obnevio.ImportAgent.Config
{
    /// <summary>
    /// Asks for one text file extension for the options dialog; OK returns it in strTextExtension
    /// in the list's form, for example ".log".
    /// </summary>
    public class AddTextExtensionDlg : Form
    {
        private readonly TextBox _txtExtension = new TextBox { Width = 300 };

        public string strTextExtension = "";

        public AddTextExtensionDlg()
        {
            Text = DialogResources.AddTextExtensionDlg_Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(330, 110);

            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(8) };
            panel.Controls.Add(new Label { Text = DialogResources.AddTextExtensionDlg_Label1, AutoSize = true });
            panel.SetFlowBreak(panel.Controls[0], true);
            panel.Controls.Add(_txtExtension);
            panel.SetFlowBreak(_txtExtension, true);
            Button btnOK = new Button { Text = DialogResources.Btn_OK_Content };
            Button btnCancel = new Button { Text = DialogResources.Btn_Cancel_Content, DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;
            panel.Controls.AddRange(new Control[] { btnOK, btnCancel });
            Controls.Add(panel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Leading '*' and '.' are dropped and one '.' put back, so "txt", "*.txt" and ".txt" all
        /// give ".txt"; an empty entry gives "".
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            string ext = _txtExtension.Text.Trim().TrimStart('*', '.');
            strTextExtension = ext.Length == 0 ? "" : "." + ext.ToLower();
            DialogResult = DialogResult.OK;
        }
    }
}
