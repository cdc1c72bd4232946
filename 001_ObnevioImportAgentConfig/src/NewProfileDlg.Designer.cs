namespace Obnevio.ImportAgent.Config
{
    partial class NewProfileDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.RadioButton rbNewProfile;
        private System.Windows.Forms.RadioButton rbCopyExisting;
        private System.Windows.Forms.ComboBox cbExistingProfiles;
        private System.Windows.Forms.Button bnOK;
        private System.Windows.Forms.Button bnCancel;

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewProfileDlg));
            this.rbNewProfile = new System.Windows.Forms.RadioButton();
            this.rbCopyExisting = new System.Windows.Forms.RadioButton();
            this.cbExistingProfiles = new System.Windows.Forms.ComboBox();
            this.bnOK = new System.Windows.Forms.Button();
            this.bnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // rbNewProfile
            // 
            resources.ApplyResources(this.rbNewProfile, "rbNewProfile");
            this.rbNewProfile.Name = "rbNewProfile";
            this.rbNewProfile.TabStop = true;
            this.rbNewProfile.UseVisualStyleBackColor = true;
            this.rbNewProfile.CheckedChanged += new System.EventHandler(this.ProfileSettingChanged);
            // 
            // rbCopyExisting
            // 
            resources.ApplyResources(this.rbCopyExisting, "rbCopyExisting");
            this.rbCopyExisting.Name = "rbCopyExisting";
            this.rbCopyExisting.TabStop = true;
            this.rbCopyExisting.UseVisualStyleBackColor = true;
            this.rbCopyExisting.CheckedChanged += new System.EventHandler(this.ProfileSettingChanged);
            // 
            // cbExistingProfiles
            // 
            resources.ApplyResources(this.cbExistingProfiles, "cbExistingProfiles");
            this.cbExistingProfiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbExistingProfiles.FormattingEnabled = true;
            this.cbExistingProfiles.Name = "cbExistingProfiles";
            // 
            // bnOK
            // 
            resources.ApplyResources(this.bnOK, "bnOK");
            this.bnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bnOK.Name = "bnOK";
            this.bnOK.UseVisualStyleBackColor = true;
            // 
            // bnCancel
            // 
            resources.ApplyResources(this.bnCancel, "bnCancel");
            this.bnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bnCancel.Name = "bnCancel";
            this.bnCancel.UseVisualStyleBackColor = true;
            // 
            // NewProfileDlg
            // 
            this.AcceptButton = this.bnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bnCancel;
            this.Controls.Add(this.bnCancel);
            this.Controls.Add(this.bnOK);
            this.Controls.Add(this.cbExistingProfiles);
            this.Controls.Add(this.rbCopyExisting);
            this.Controls.Add(this.rbNewProfile);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewProfileDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.NewProfileDlg_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
