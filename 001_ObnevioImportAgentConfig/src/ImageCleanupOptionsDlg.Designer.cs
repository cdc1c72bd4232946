namespace Obnevio.ImportAgent.Config
{
    partial class ImageCleanupOptionsDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.GroupBox _gbDeskew;
        private System.Windows.Forms.GroupBox _gbDespeckle;
        private System.Windows.Forms.GroupBox _gbRotate;
        private System.Windows.Forms.GroupBox _gbLineRemoval;
        private System.Windows.Forms.Button _bnOK;
        private System.Windows.Forms.Button _bnCancel;
        private System.Windows.Forms.CheckBox _cbDeskew;
        private System.Windows.Forms.NumericUpDown _numNoiseRemoved;
        private System.Windows.Forms.Label _lbNoiseRemoved;
        private System.Windows.Forms.CheckBox _cbDespeckle;
        private System.Windows.Forms.ComboBox _cmbRotateAmount;
        private System.Windows.Forms.RadioButton _rbByThisAmount;
        private System.Windows.Forms.RadioButton _rbAuto;
        private System.Windows.Forms.CheckBox _cbRotateImage;
        private System.Windows.Forms.CheckBox _cbVerticalLineRemoval;
        private System.Windows.Forms.CheckBox _cbHorizonalLineRemoval;
        private System.Windows.Forms.Label _lbOrientation;
        private System.Windows.Forms.Button _bnHelp;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageCleanupOptionsDlg));
            this._gbDeskew = new System.Windows.Forms.GroupBox();
            this._cbDeskew = new System.Windows.Forms.CheckBox();
            this._gbDespeckle = new System.Windows.Forms.GroupBox();
            this._cbDespeckle = new System.Windows.Forms.CheckBox();
            this._lbNoiseRemoved = new System.Windows.Forms.Label();
            this._numNoiseRemoved = new System.Windows.Forms.NumericUpDown();
            this._gbRotate = new System.Windows.Forms.GroupBox();
            this._cbRotateImage = new System.Windows.Forms.CheckBox();
            this._rbAuto = new System.Windows.Forms.RadioButton();
            this._rbByThisAmount = new System.Windows.Forms.RadioButton();
            this._cmbRotateAmount = new System.Windows.Forms.ComboBox();
            this._gbLineRemoval = new System.Windows.Forms.GroupBox();
            this._lbOrientation = new System.Windows.Forms.Label();
            this._cbHorizonalLineRemoval = new System.Windows.Forms.CheckBox();
            this._cbVerticalLineRemoval = new System.Windows.Forms.CheckBox();
            this._bnOK = new System.Windows.Forms.Button();
            this._bnCancel = new System.Windows.Forms.Button();
            this._bnHelp = new System.Windows.Forms.Button();
            this._gbDeskew.SuspendLayout();
            this._gbDespeckle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numNoiseRemoved)).BeginInit();
            this._gbRotate.SuspendLayout();
            this._gbLineRemoval.SuspendLayout();
            this.SuspendLayout();
            // 
            // _gbDeskew
            // 
            this._gbDeskew.Controls.Add(this._cbDeskew);
            resources.ApplyResources(this._gbDeskew, "_gbDeskew");
            this._gbDeskew.Name = "_gbDeskew";
            this._gbDeskew.TabStop = false;
            // 
            // _cbDeskew
            // 
            resources.ApplyResources(this._cbDeskew, "_cbDeskew");
            this._cbDeskew.Name = "_cbDeskew";
            this._cbDeskew.UseVisualStyleBackColor = true;
            // 
            // _gbDespeckle
            // 
            this._gbDespeckle.Controls.Add(this._cbDespeckle);
            this._gbDespeckle.Controls.Add(this._lbNoiseRemoved);
            this._gbDespeckle.Controls.Add(this._numNoiseRemoved);
            resources.ApplyResources(this._gbDespeckle, "_gbDespeckle");
            this._gbDespeckle.Name = "_gbDespeckle";
            this._gbDespeckle.TabStop = false;
            // 
            // _cbDespeckle
            // 
            resources.ApplyResources(this._cbDespeckle, "_cbDespeckle");
            this._cbDespeckle.Name = "_cbDespeckle";
            this._cbDespeckle.UseVisualStyleBackColor = true;
            this._cbDespeckle.CheckedChanged += new System.EventHandler(this._cbDespeckle_CheckedChanged);
            // 
            // _lbNoiseRemoved
            // 
            resources.ApplyResources(this._lbNoiseRemoved, "_lbNoiseRemoved");
            this._lbNoiseRemoved.Name = "_lbNoiseRemoved";
            // 
            // _numNoiseRemoved
            // 
            resources.ApplyResources(this._numNoiseRemoved, "_numNoiseRemoved");
            this._numNoiseRemoved.Name = "_numNoiseRemoved";
            this._numNoiseRemoved.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // _gbRotate
            // 
            this._gbRotate.Controls.Add(this._cbRotateImage);
            this._gbRotate.Controls.Add(this._rbAuto);
            this._gbRotate.Controls.Add(this._rbByThisAmount);
            this._gbRotate.Controls.Add(this._cmbRotateAmount);
            resources.ApplyResources(this._gbRotate, "_gbRotate");
            this._gbRotate.Name = "_gbRotate";
            this._gbRotate.TabStop = false;
            // 
            // _cbRotateImage
            // 
            resources.ApplyResources(this._cbRotateImage, "_cbRotateImage");
            this._cbRotateImage.Name = "_cbRotateImage";
            this._cbRotateImage.UseVisualStyleBackColor = true;
            this._cbRotateImage.CheckedChanged += new System.EventHandler(this._cbRotateImage_CheckedChanged);
            // 
            // _rbAuto
            // 
            resources.ApplyResources(this._rbAuto, "_rbAuto");
            this._rbAuto.Name = "_rbAuto";
            this._rbAuto.TabStop = true;
            this._rbAuto.UseVisualStyleBackColor = true;
            this._rbAuto.CheckedChanged += new System.EventHandler(this._rbAuto_CheckedChanged);
            // 
            // _rbByThisAmount
            // 
            resources.ApplyResources(this._rbByThisAmount, "_rbByThisAmount");
            this._rbByThisAmount.Name = "_rbByThisAmount";
            this._rbByThisAmount.TabStop = true;
            this._rbByThisAmount.UseVisualStyleBackColor = true;
            this._rbByThisAmount.CheckedChanged += new System.EventHandler(this._rbByThisAmount_CheckedChanged);
            // 
            // _cmbRotateAmount
            // 
            this._cmbRotateAmount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbRotateAmount.FormattingEnabled = true;
            this._cmbRotateAmount.Items.AddRange(new object[] {
            resources.GetString("_cmbRotateAmount.Items"),
            resources.GetString("_cmbRotateAmount.Items1"),
            resources.GetString("_cmbRotateAmount.Items2")});
            resources.ApplyResources(this._cmbRotateAmount, "_cmbRotateAmount");
            this._cmbRotateAmount.Name = "_cmbRotateAmount";
            // 
            // _gbLineRemoval
            // 
            this._gbLineRemoval.Controls.Add(this._lbOrientation);
            this._gbLineRemoval.Controls.Add(this._cbHorizonalLineRemoval);
            this._gbLineRemoval.Controls.Add(this._cbVerticalLineRemoval);
            resources.ApplyResources(this._gbLineRemoval, "_gbLineRemoval");
            this._gbLineRemoval.Name = "_gbLineRemoval";
            this._gbLineRemoval.TabStop = false;
            // 
            // _lbOrientation
            // 
            resources.ApplyResources(this._lbOrientation, "_lbOrientation");
            this._lbOrientation.Name = "_lbOrientation";
            // 
            // _cbHorizonalLineRemoval
            // 
            resources.ApplyResources(this._cbHorizonalLineRemoval, "_cbHorizonalLineRemoval");
            this._cbHorizonalLineRemoval.Name = "_cbHorizonalLineRemoval";
            this._cbHorizonalLineRemoval.UseVisualStyleBackColor = true;
            // 
            // _cbVerticalLineRemoval
            // 
            resources.ApplyResources(this._cbVerticalLineRemoval, "_cbVerticalLineRemoval");
            this._cbVerticalLineRemoval.Name = "_cbVerticalLineRemoval";
            this._cbVerticalLineRemoval.UseVisualStyleBackColor = true;
            // 
            // _bnOK
            // 
            resources.ApplyResources(this._bnOK, "_bnOK");
            this._bnOK.Name = "_bnOK";
            this._bnOK.UseVisualStyleBackColor = true;
            this._bnOK.Click += new System.EventHandler(this._bnOK_Click);
            // 
            // _bnCancel
            // 
            this._bnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._bnCancel, "_bnCancel");
            this._bnCancel.Name = "_bnCancel";
            this._bnCancel.UseVisualStyleBackColor = true;
            // 
            // _bnHelp
            // 
            resources.ApplyResources(this._bnHelp, "_bnHelp");
            this._bnHelp.Name = "_bnHelp";
            this._bnHelp.UseVisualStyleBackColor = true;
            this._bnHelp.Click += new System.EventHandler(this._bnHelp_Click);
            // 
            // ImageCleanupOptionsDlg
            // 
            this.AcceptButton = this._bnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._bnCancel;
            this.Controls.Add(this._gbDeskew);
            this.Controls.Add(this._gbDespeckle);
            this.Controls.Add(this._gbRotate);
            this.Controls.Add(this._gbLineRemoval);
            this.Controls.Add(this._bnOK);
            this.Controls.Add(this._bnCancel);
            this.Controls.Add(this._bnHelp);
            this.Name = "ImageCleanupOptionsDlg";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.ImageCleanupOptionsDlg_Load);
            this._gbDeskew.ResumeLayout(false);
            this._gbDespeckle.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._numNoiseRemoved)).EndInit();
            this._gbRotate.ResumeLayout(false);
            this._gbLineRemoval.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
