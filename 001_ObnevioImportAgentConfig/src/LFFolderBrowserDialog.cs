/*
 * Lets the user pick a folder in a tree rooted at the given path. Child entries are fetched on
 * demand through the GetSubEntriesHandler event: folder id 1 on load, then each expanded entry's
 * id.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Obnevio.ImportAgent.Config.Model;
using Obnevio.ImportAgent.Config.Utils;

namespace Obnevio.ImportAgent.Config
{
    public partial class LFFolderBrowserDialog : Form
    {
        #region Construct and Destruct

        public LFFolderBrowserDialog(ObnevioPath lfPath)
        {
            this.InitializeComponent();
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
                this.RightToLeftLayout = true;
            }

            this.InitializeStrings();
            this.uxFolderBrowser.ShowShortCut = true;
            this.uxFolderBrowser.RootRepository = lfPath;
            this.uxFolderBrowser.ItemsRequired += this.uxFolderBrowser_ItemsRequired;
            this.uxFolderBrowser.Load += this.uxFolderBrowser_Load;
            this.uxFolderBrowser.SelectionChanged += this.uxFolderBrowser_SelectionChanged;
        }
        #endregion

        /// <summary>
        /// Returns the child entries of the folder with the given id. The caller must subscribe a
        /// handler before showing the dialog, or the tree stays empty.
        /// </summary>
        public delegate IEnumerable<ObnevioEntryItem> GetSubEntries(int folderId);
    }
}
