using System.IO;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// Path operations that accept the long-path form ("\\?\C:\..." or "\\?\UNC\server\...") as
    /// well as ordinary paths; the prefix is removed before System.IO sees the path.
    /// </summary>
    public static class LongPath
    {
        public static string Combine(params string[] paths)
        {
            for (int i = 0; i < paths.Length; i++)
            {
                paths[i] = GetNormalPath(paths[i]);
            }
            return Path.Combine(paths);
        }

        public static string GetDirectoryName(string path) { return Path.GetDirectoryName(GetNormalPath(path)); }
        public static string GetFileName(string path) { return Path.GetFileName(GetNormalPath(path)); }
        public static string GetFileNameWithoutExtension(string path) { return Path.GetFileNameWithoutExtension(GetNormalPath(path)); }
        public static string GetExtension(string path) { return Path.GetExtension(GetNormalPath(path)); }
        public static string GetPathRoot(string path) { return Path.GetPathRoot(GetNormalPath(path)); }
        public static bool IsPathRooted(string path) { return Path.IsPathRooted(GetNormalPath(path)); }
        public static char[] GetInvalidFileNameChars() { return Path.GetInvalidFileNameChars(); }
        public static string GetTempFileName() { return Path.GetTempFileName(); }

        /// <summary>
        /// The form to hand to native code: prefixed on Windows when the path is too long for it.
        /// </summary>
        public static string GetLongPath(string path) { return Helpers.GetLongWin32Path(path); }

        public static string GetNormalPath(string path) { return Helpers.GetNormalPath(path); }
    }

    /// <summary>
    /// Static directory operations over long or ordinary paths.
    /// </summary>
    public static class LongDirectory
    {
        public static bool Exists(string path) { return !string.IsNullOrEmpty(path) && Directory.Exists(Helpers.GetLongWin32Path(path)); }
        public static void CreateDirectory(string path) { Directory.CreateDirectory(Helpers.GetLongWin32Path(path)); }

        /// <summary>
        /// Full paths of the files directly in the folder.
        /// </summary>
        public static string[] GetFiles(string path)
        {
            LongFileInfo[] files = Helpers.FindFilesInfos(path, "*");
            string[] names = new string[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                names[i] = files[i].FullName;
            }
            return names;
        }
    }
}
