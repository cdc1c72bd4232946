using System.Collections.Generic;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// A directory waiting to be scanned, with the folders (success and failed folders) that its
    /// scan must not enter.
    /// </summary>
    public class ExecuteDirectoryItem
    {
        public string FullName { get; set; }

        public List<string> BypassFolders { get; set; }
    }
}
