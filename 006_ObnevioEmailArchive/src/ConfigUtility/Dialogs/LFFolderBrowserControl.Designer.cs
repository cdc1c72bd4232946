namespace Obnevio.EmailArchive.ConfigUtility.Dialogs
{
    partial class LFFolderBrowserControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LFFolderBrowserControl));
            this.repoTreeView = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // repoTreeView
            // 
            resources.ApplyResources(this.repoTreeView, "repoTreeView");
            this.repoTreeView.ItemHeight = 19;
            this.repoTreeView.Name = "repoTreeView";
            this.repoTreeView.ShowRootLines = false;
            this.repoTreeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.repoTreeView_BeforeExpand);
            this.repoTreeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.repoTreeView_BeforeSelect);
            this.repoTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.repoTreeView_AfterSelect);
            // 
            // FolderBrowserControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.repoTreeView);
            this.Name = "FolderBrowserControl";
            this.Load += new System.EventHandler(this.FolderBrowserControl_Load);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TreeView repoTreeView;
    }
}
