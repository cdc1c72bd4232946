/*
 * Event data for folder browser actions: a connector ID, an entry ID and path, and a Windows Forms
 * TreeViewAction value.
 */
using System;
using System.Windows.Forms;

namespace Obnevio.ImportAgent.Config.Model
{
    public sealed class FolderBrowserEventArgs : EventArgs
    {
        public string ConnectorID { get; set; }

        public int EntryId { get; set; }

        public string EntryPath { get; set; }

        public TreeViewAction Action { get; set; }
    }
}
