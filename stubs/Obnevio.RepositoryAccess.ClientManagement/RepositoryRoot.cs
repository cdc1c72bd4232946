// Stand-in for Obnevio.RepositoryAccess.ClientManagement (the client's registry of repository servers):
// a server name is a folder below the root that the OBNEVIO_REPOSITORY_ROOT environment variable names.
using System;
using System.IO;

namespace Obnevio.RepositoryAccess.ClientManagement
{
    /// <summary>
    /// Where the repository servers of this machine are kept: server X is the folder X below the root.
    /// </summary>
    public static class RepositoryRoot
    {
        public const string Variable = "OBNEVIO_REPOSITORY_ROOT";

        /// <summary>
        /// The root folder: the environment variable, else Obnevio\Repositories in the user's local application data.
        /// </summary>
        public static string Folder
        {
            get
            {
                string root = Environment.GetEnvironmentVariable(Variable);
                return string.IsNullOrEmpty(root)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obnevio", "Repositories")
                    : root;
            }
        }

        /// <summary>
        /// The folder of a server (names compare without case), or null when there is none.
        /// </summary>
        public static string FindServer(string name)
        {
            return FindChild(Folder, name);
        }

        /// <summary>
        /// The sub-folder of a folder whose name matches without case, or null.
        /// </summary>
        public static string FindChild(string folder, string name)
        {
            if (string.IsNullOrEmpty(name) || !Directory.Exists(folder))
            {
                return null;
            }
            string exact = Path.Combine(folder, name);
            if (Directory.Exists(exact))
            {
                return exact;
            }
            foreach (string dir in Directory.GetDirectories(folder))
            {
                if (string.Equals(Path.GetFileName(dir), name, StringComparison.OrdinalIgnoreCase))
                {
                    return dir;
                }
            }
            return null;
        }
    }
}
