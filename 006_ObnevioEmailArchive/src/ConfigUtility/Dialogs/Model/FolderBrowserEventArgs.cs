/*
 * Event data carrying a TreeViewAction together with the connector ID, entry id and entry path it
 * applies to.
 */
using System;
using System.Windows.Forms;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    public sealed class FolderBrowserEventArgs : EventArgs
    {
        public FolderBrowserEventArgs()
        {
        }

        public string ConnectorID { set; get; }
        public int EntryId { set; get; }
        public string EntryPath { set; get; }
        public TreeViewAction Action { set; get; }
    }
}
