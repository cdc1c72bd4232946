using System.ComponentModel;
using System;

namespace Obnevio.ImportAgent.Config
{
    partial class LFFolderBrowserDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button uxOK;
        private System.Windows.Forms.Button uxCancel;
        private LFFolderBrowserControl uxFolderBrowser;
        private System.Windows.Forms.Label uxFolderTitle;

        public event GetSubEntries GetSubEntriesHandler;

        public Model.ObnevioPath SelectedFolder => uxFolderBrowser.SelectedFolder;

        private void InitializeStrings()
        {
            Text = Config.LocalResources.DialogResources.LFFolderBrowserDlg_Title;
            uxCancel.Text = Config.LocalResources.DialogResources.Btn_Cancel_Content;
            uxOK.Text = Config.LocalResources.DialogResources.Btn_OK_Content;
            uxFolderTitle.Text = Config.LocalResources.DialogResources.LFFolderBrowserDlg_UxFolderTitle;
        }

        private void uxFolderBrowser_SelectionChanged(object sender, Model.FolderBrowserEventArgs e)
        {
            if (uxFolderBrowser.SelectedEntryItem == null)
            {
                this.uxOK.Enabled = SelectedFolder != null && SelectedFolder.Path == @"\";
            }
            else
            {
                this.uxOK.Enabled = !uxFolderBrowser.SelectedEntryItem.IsRecordSeries;
            }
        }

        private void uxFolderBrowser_Load(object sender, EventArgs e)
        {
            if (GetSubEntriesHandler != null)
            {
                var items = GetSubEntriesHandler(1);
                uxFolderBrowser.UpdateSubFolders(null, items, System.Windows.Forms.TreeViewAction.Expand);
                uxFolderBrowser.SelectFolder(uxFolderBrowser.RootRepository);
            }
        }

        private void uxFolderBrowser_ItemsRequired(object sender, Model.FolderBrowserEventArgs e)
        {
            if (GetSubEntriesHandler != null)
            {
                var items = GetSubEntriesHandler(e.EntryId);
                var path = new Model.ObnevioPath(e.ConnectorID, e.EntryPath);
                uxFolderBrowser.UpdateSubFolders(path, items, e.Action);
            }
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LFFolderBrowserDialog));
            this.uxOK = new System.Windows.Forms.Button();
            this.uxCancel = new System.Windows.Forms.Button();
            this.uxFolderBrowser = new Obnevio.ImportAgent.Config.LFFolderBrowserControl();
            this.uxFolderTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // uxOK
            // 
            resources.ApplyResources(this.uxOK, "uxOK");
            this.uxOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.uxOK.Name = "uxOK";
            this.uxOK.UseVisualStyleBackColor = true;
            // 
            // uxCancel
            // 
            resources.ApplyResources(this.uxCancel, "uxCancel");
            this.uxCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.uxCancel.Name = "uxCancel";
            this.uxCancel.UseVisualStyleBackColor = true;
            // 
            // uxFolderBrowser
            // 
            resources.ApplyResources(this.uxFolderBrowser, "uxFolderBrowser");
            this.uxFolderBrowser.Name = "uxFolderBrowser";
            this.uxFolderBrowser.RootRepository = null;
            this.uxFolderBrowser.ShowShortCut = false;
            // 
            // uxFolderTitle
            // 
            resources.ApplyResources(this.uxFolderTitle, "uxFolderTitle");
            this.uxFolderTitle.Name = "uxFolderTitle";
            // 
            // LFFolderBrowserDialog
            // 
            this.AcceptButton = this.uxOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.uxCancel;
            this.Controls.Add(this.uxFolderTitle);
            this.Controls.Add(this.uxFolderBrowser);
            this.Controls.Add(this.uxCancel);
            this.Controls.Add(this.uxOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FolderBrowserDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
