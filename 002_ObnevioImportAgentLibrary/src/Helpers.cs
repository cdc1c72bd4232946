using System;
using System.IO;
using System.Runtime.InteropServices;
using ComTypes = System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32.SafeHandles;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// File details in the layout of the Win32 find data the long-path classes pass around.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATAW
    {
        public uint dwFileAttributes;
        public ComTypes.FILETIME ftCreationTime;
        public ComTypes.FILETIME ftLastAccessTime;
        public ComTypes.FILETIME ftLastWriteTime;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
    }

    /// <summary>
    /// The file system work behind LongFile, LongDirectory and the info classes, done through
    /// System.IO: on Windows a path too long for the classic limit gets the "\\?\" prefix, which
    /// System.IO accepts there; elsewhere paths are used in their normal form.
    /// </summary>
    internal static class Helpers
    {
        private const string LongPrefix = @"\\?\";
        private const string LongUncPrefix = @"\\?\UNC\";
        private const int MaxShortPath = 248;

        /// <summary>
        /// Removes a long-path prefix: "\\?\C:\a" gives "C:\a" and "\\?\UNC\srv\a" gives "\\srv\a".
        /// </summary>
        public static string GetNormalPath(string path)
        {
            if (path == null)
                return null;
            if (path.StartsWith(LongUncPrefix, StringComparison.OrdinalIgnoreCase))
                return @"\\" + path.Substring(LongUncPrefix.Length);
            if (path.StartsWith(LongPrefix))
                return path.Substring(LongPrefix.Length);
            return path;
        }

        public static string GetLongWin32Path(string path)
        {
            string normal = GetNormalPath(path);
            if (Path.DirectorySeparatorChar != '\\' || normal.Length < MaxShortPath)
                return normal;
            normal = Path.GetFullPath(normal);
            return normal.StartsWith(@"\\") ? LongUncPrefix + normal.Substring(2) : LongPrefix + normal;
        }

        public static bool PathExists(string path)
        {
            string p = GetLongWin32Path(path);
            return File.Exists(p) || Directory.Exists(p);
        }

        /// <summary>
        /// Opens the file and hands over its handle: the FileStream the caller builds on it owns
        /// and closes it, so the opening stream and its handle object are let go without closing.
        /// </summary>
        public static IntPtr CreateFile(string path, FileAccess access, FileShare share, FileMode mode)
        {
            FileStream stream = new FileStream(GetLongWin32Path(path), mode, access, share);
            SafeFileHandle opened = stream.SafeFileHandle;
            IntPtr handle = opened.DangerousGetHandle();
            opened.SetHandleAsInvalid();
            GC.SuppressFinalize(stream);
            return handle;
        }

        /// <summary>
        /// Sets the times given; a default DateTime leaves that time unchanged.
        /// </summary>
        public static void SetFileTime(string path, DateTime creation, DateTime lastAccess, DateTime lastWrite)
        {
            if (creation != default(DateTime))
                File.SetCreationTime(path, creation);
            if (lastAccess != default(DateTime))
                File.SetLastAccessTime(path, lastAccess);
            if (lastWrite != default(DateTime))
                File.SetLastWriteTime(path, lastWrite);
        }

        public static WIN32_FIND_DATAW GetFileInformation(string path)
        {
            FileSystemInfo info = Directory.Exists(path) ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
            if (!info.Exists)
                throw new FileNotFoundException(null, GetNormalPath(path));
            long length = info is FileInfo file ? file.Length : 0;
            return new WIN32_FIND_DATAW
            {
                dwFileAttributes = (uint)info.Attributes,
                ftCreationTime = ToFileTime(info.CreationTimeUtc),
                ftLastAccessTime = ToFileTime(info.LastAccessTimeUtc),
                ftLastWriteTime = ToFileTime(info.LastWriteTimeUtc),
                nFileSizeHigh = (uint)(length >> 32),
                nFileSizeLow = (uint)length,
            };
        }

        /// <summary>
        /// Gives the local time of a file time.
        /// </summary>
        public static DateTime ConvertFileTimeToDateTime(ComTypes.FILETIME fileTime)
        {
            return DateTime.FromFileTime(((long)(uint)fileTime.dwHighDateTime << 32) | (uint)fileTime.dwLowDateTime);
        }

        public static long ConvertToLongFromHighLow(uint high, uint low)
        {
            return ((long)high << 32) | low;
        }

        public static void SetFileAttributes(string path, uint attributes)
        {
            File.SetAttributes(path, (FileAttributes)attributes);
        }

        public static void CopyFile(string source, string destination, bool failIfExists)
        {
            File.Copy(GetLongWin32Path(source), GetLongWin32Path(destination), !failIfExists);
        }

        public static void DeleteFile(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// Moves a file or a directory.
        /// </summary>
        public static bool MoveFile(string source, string destination)
        {
            string from = GetLongWin32Path(source);
            string to = GetLongWin32Path(destination);
            if (Directory.Exists(from))
                Directory.Move(from, to);
            else
                File.Move(from, to);
            return true;
        }

        public static bool DeleteDirectory(string path, bool recursive)
        {
            Directory.Delete(GetLongWin32Path(path), recursive);
            return true;
        }

        public static LongFileInfo[] FindFilesInfos(string path, string searchPattern)
        {
            string[] files = Directory.GetFiles(GetLongWin32Path(path), searchPattern);
            LongFileInfo[] infos = new LongFileInfo[files.Length];
            for (int i = 0; i < files.Length; i++)
                infos[i] = new LongFileInfo(files[i]);
            return infos;
        }

        public static LongDirectoryInfo[] FindDirectoriesInfos(string path, string searchPattern)
        {
            string[] dirs = Directory.GetDirectories(GetLongWin32Path(path), searchPattern);
            LongDirectoryInfo[] infos = new LongDirectoryInfo[dirs.Length];
            for (int i = 0; i < dirs.Length; i++)
                infos[i] = new LongDirectoryInfo(dirs[i]);
            return infos;
        }

        private static ComTypes.FILETIME ToFileTime(DateTime utc)
        {
            long value = utc.ToFileTimeUtc();
            return new ComTypes.FILETIME { dwHighDateTime = (int)(value >> 32), dwLowDateTime = (int)value };
        }
    }
}
