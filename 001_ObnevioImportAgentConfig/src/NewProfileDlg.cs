/*
 * Asks whether to create a blank profile or copy an existing one. SelectedProfile returns null for
 * a new profile, or otherwise the name of the profile chosen from the list given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Obnevio.ImportAgent.Config
{
    public partial class NewProfileDlg : Form
    {
        #region Construct and Destruct


        public NewProfileDlg(List<string> existingProfiles)
        {
            InitializeComponent();
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
                this.RightToLeftLayout = true;
            }

            this.InitializeStrings();
            this.cbExistingProfiles.Items.AddRange(existingProfiles.ToArray());
            // Preselects the first name. An empty list makes this throw
            // ArgumentOutOfRangeException, so the caller must pass at least one profile.
            this.cbExistingProfiles.SelectedIndex = 0;
        }
        #endregion

        public string SelectedProfile
        {
            get
            {
                // Null means start from scratch. Otherwise the result is the combo's current item,
                // cast to string.
                if (this.rbNewProfile.Checked)
                    return null;
                else
                    return (string)cbExistingProfiles.SelectedItem;
            }
        }

        private void InitializeStrings()
        {
            this.Text = Config.LocalResources.DialogResources.NewProfileDlg_Title;
            bnCancel.Text = Config.LocalResources.DialogResources.Btn_Cancel_Content;
            bnOK.Text = Config.LocalResources.DialogResources.Btn_OK_Content;
            rbCopyExisting.Text = Config.LocalResources.DialogResources.NewProfileDlg_Rbtn_CopyExisting;
            rbNewProfile.Text = Config.LocalResources.DialogResources.NewProfileDlg_Rbtn_NewProfile;
        }

        private void NewProfileDlg_Load(object sender, EventArgs e)
        {
        }

        private void ProfileSettingChanged(object sender, EventArgs e)
        {
            // Both radios share this handler, and it enables the profile list only while copying
            // is chosen.
            this.cbExistingProfiles.Enabled = this.rbCopyExisting.Checked;
        }
    }
}
