/*
 * Shows a modal tree of repository folders and lets the user pick one. The tree is filled only
 * through GetSubEntriesHandler, which the caller must subscribe before the dialog is shown. When
 * the embedded browser loads, the dialog fetches and expands the top level, then selects the
 * starting path. When a node needs children, it fetches that node's entries by id and attaches
 * them under its path. Each selection change decides whether OK is enabled, and SelectedFolder
 * reads the control's current selection.
 */
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs
{
    /// <summary>
    /// folder browser dialog window
    /// </summary>
    public class LFFolderBrowserDialog : System.Windows.Forms.Form
    {
        // Required designer variable.
        private System.ComponentModel.IContainer components = null;
        private Button uxOK;
        private Button uxCancel;
        /// <summary>
        /// The browser control stores the starting path and the selection, and it raises every
        /// event this dialog reacts to.
        /// </summary>
        private LFFolderBrowserControl uxFolderBrowser;

        /// <summary>
        /// Retrieves the sub entries of the folder with the given id.
        /// </summary>
        public delegate IEnumerable<ObnevioEntryItem> GetSubEntries(int folderId);

        /// <summary>
        /// Represents the method that will handle folder/subfolders retrieving.
        /// </summary>
        public event GetSubEntries GetSubEntriesHandler;

        private Label uxFolderTitle;

        /// <summary>
        /// Access to the selected folder
        /// </summary>
        public ObnevioPath SelectedFolder
        {
            // This is read straight from the control, so after OK it holds whatever was selected
            // when the dialog closed.
            get { return uxFolderBrowser.SelectedFolder; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LFFolderBrowserDialog(ObnevioPath lfPath)
        {
            // This must run first, because it creates the controls that every later line uses and
            // resets RootRepository to null.
            InitializeComponent();

            // Mirrors the layout when the current UI culture writes right to left.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            
            // Replaces the designer resource texts with localized strings.
            InitializeStrings();
            this.uxFolderBrowser.ShowShortCut = true;
            this.uxFolderBrowser.RootRepository = lfPath;
            // Handlers are attached here in the constructor, so they are in place before the
            // control's Load fires when the dialog is shown.
            this.uxFolderBrowser.ItemsRequired += this.uxFolderBrowser_ItemsRequired;
            this.uxFolderBrowser.Load += this.uxFolderBrowser_Load;
            this.uxFolderBrowser.SelectionChanged += this.uxFolderBrowser_SelectionChanged;

        }

        private void InitializeStrings()
        {
            this.Text = Resources.DialogFolderBrowser_Window_Title;
            this.uxCancel.Text = Resources.DialogFolderBrowser_Button_Cancel;
            this.uxOK.Text = Resources.DialogFolderBrowser_Button_OK;
            this.uxFolderTitle.Text = Resources.DialogFolderBrowser_Label_FolderTitle;
        }

        private void uxFolderBrowser_SelectionChanged(object sender, FolderBrowserEventArgs e)
        {
            if (this.uxFolderBrowser.SelectedEntryItem == null)
            {
                // With no entry item selected, OK is enabled only when the selected path is the
                // root "\\".
                uxOK.Enabled = this.SelectedFolder != null && this.SelectedFolder.Path == "\\";
            }
            else
            {
                // A record series can never be confirmed; any other entry item enables OK.
                uxOK.Enabled = this.uxFolderBrowser.SelectedEntryItem.IsRecordSeries ? false : true;
            }
        }

        private void uxFolderBrowser_Load(object sender, EventArgs e)
        {
            if (this.GetSubEntriesHandler != null)
            {
                // Fetches the entries of folder id 1 and loads them with a null parent. Without a
                // subscribed handler the tree stays empty.
                IEnumerable<ObnevioEntryItem> subFolders = this.GetSubEntriesHandler(1);

                this.uxFolderBrowser.UpdateSubFolders(null, subFolders, TreeViewAction.Expand);
                // Selects the starting path only after the top level has been added to the tree.
                this.uxFolderBrowser.SelectFolder(this.uxFolderBrowser.RootRepository);
            }
        }

        private void uxFolderBrowser_ItemsRequired(object sender, FolderBrowserEventArgs e)
        {
            if (this.GetSubEntriesHandler != null)
            {
                IEnumerable<ObnevioEntryItem> subEntries = this.GetSubEntriesHandler(e.EntryId);
                // Rebuilds the parent's path from the event's connector id and entry path, so the
                // children attach under the node that asked for them.
                ObnevioPath parentPath = new ObnevioPath(e.ConnectorID,e.EntryPath);

                this.uxFolderBrowser.UpdateSubFolders(parentPath, subEntries, e.Action);
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            // The base Form still disposes its child controls.
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LFFolderBrowserDialog));
            this.uxOK = new System.Windows.Forms.Button();
            this.uxCancel = new System.Windows.Forms.Button();
            this.uxFolderBrowser = new LFFolderBrowserControl();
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
