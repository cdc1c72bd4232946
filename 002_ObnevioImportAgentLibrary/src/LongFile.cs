/*
 * Static file operations that all go through Helpers. Open-style methods get a handle from
 * Helpers.CreateFile with the given access, share and mode, and wrap it in a FileStream.
 * Attribute, time, length and delete calls first convert the path with Helpers.GetLongWin32Path,
 * while open, move and copy calls pass the path unchanged. Exists also answers for drive roots and
 * UNC share roots, which it checks as directories.
 */
using System;
using System.IO;

namespace Obnevio.ImportAgent.Library
{
    public class LongFile
    {
        public static bool Exists(string path)
        {
            // Null or empty paths count as not existing.
            if (string.IsNullOrEmpty(path))
                return false;
            // Drive roots have the colon as one of the last two characters, e.g. "C:" (colon at 1,
            // length 2) or "C:\" (colon at 1, length 3); these are checked with Directory.Exists
            // after normalization.
            if (path.IndexOf(":") >= path.Length - 2)
                return System.IO.Directory.Exists(Helpers.GetNormalPath(path));
            if (path.IndexOf("\\\\?\\") != 0)
            {
                // For a plain UNC path, the first separator after the server name is searched from
                // index 3. If it is also the last one, as in \\srv\share (both at index 5), the
                // path is a share root.
                if (path.IndexOf("\\\\") == 0)
                {
                    int unc = path.IndexOf("\\", 3);
                    if (path.LastIndexOf("\\", path.Length - 1) == unc)
                        return System.IO.Directory.Exists(path);
                }
            }
            else
            {
                // In the \\?\UNC\ form the server name starts at index 8, so the search starts
                // there. A single remaining separator again means a share root, which is checked
                // on the normalized path.
                int unc = path.IndexOf("\\", 8);
                if (path.StartsWith("\\\\?\\UNC\\", StringComparison.OrdinalIgnoreCase) && path.LastIndexOf("\\", path.Length - 1) == unc)
                    return System.IO.Directory.Exists(Helpers.GetNormalPath(path));
            }
            // Any other path is checked by Helpers.PathExists.
            bool bRet = Helpers.PathExists(path);
            return bRet;
        }

        public static FileStream Create(string path)
        {
            return new FileStream(Helpers.CreateFile(path, FileAccess.ReadWrite, FileShare.None, FileMode.OpenOrCreate), FileAccess.ReadWrite);
        }

        public static void SetCreationTime(string path, DateTime create)
        {
            Helpers.SetFileTime(Helpers.GetLongWin32Path(path), create, new DateTime(), new DateTime());
        }

        public static bool Move(string source, string destination)
        {
            bool bRet = Helpers.MoveFile(source, destination);
            return bRet;
        }

        public static FileStream OpenRead(string path)
        {
            // FileShare.ReadWrite lets other handles keep the file open for reading and writing
            // while this stream reads it.
            return new FileStream(Helpers.CreateFile(path, FileAccess.Read, FileShare.ReadWrite, FileMode.Open), FileAccess.Read);
        }

        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(Helpers.CreateFile(path, access, share, mode), access);
        }

        public static DateTime GetLastWriteTimeUtc(string path)
        {
            // ToUniversalTime converts a value whose Kind is Local or Unspecified from local time
            // and leaves a Utc value unchanged.
            return LongFile.GetLastWriteTime(path).ToUniversalTime();
        }

        public static DateTime GetCreationTimeUtc(string path)
        {
            return LongFile.GetCreationTime(path).ToUniversalTime();
        }

        public static FileAttributes GetAttributes(string path)
        {
            return (FileAttributes)Helpers.GetFileInformation(Helpers.GetLongWin32Path(path)).dwFileAttributes;
        }

        public static void SetAttributes(string path, FileAttributes attributes)
        {
            Helpers.SetFileAttributes(Helpers.GetLongWin32Path(path), (uint)attributes);
        }

        public static DateTime GetLastWriteTime(string path)
        {
            return Helpers.ConvertFileTimeToDateTime(Helpers.GetFileInformation(Helpers.GetLongWin32Path(path)).ftLastWriteTime);
        }

        public static DateTime GetCreationTime(string path)
        {
            return Helpers.ConvertFileTimeToDateTime(Helpers.GetFileInformation(Helpers.GetLongWin32Path(path)).ftCreationTime);
        }

        public static bool IsReadOnly(string path)
        {
            // Bit 1 is FileAttributes.ReadOnly; all other attribute bits are masked off.
            return ((int)Helpers.GetFileInformation(Helpers.GetLongWin32Path(path)).dwFileAttributes & 1) == 1;
        }

        public static long GetLength(string path)
        {
            WIN32_FIND_DATAW fileData = Helpers.GetFileInformation(Helpers.GetLongWin32Path(path));
            // The find data reports the size as high and low 32-bit halves, which the helper
            // combines into one 64-bit length.
            return Helpers.ConvertToLongFromHighLow(fileData.nFileSizeHigh, fileData.nFileSizeLow);
        }

        public static void Copy(string soure, string destination)
        {
            // The two-argument form never overwrites: overwrite false reaches Helpers.CopyFile
            // negated, as true.
            LongFile.Copy(soure, destination, false);
        }

        public static void Copy(string source, string destination, bool overwrite)
        {
            Helpers.CopyFile(source, destination, !overwrite);
        }

        public static StreamReader OpenText(string path)
        {
            // Text is decoded as UTF-8 over a read-only handle that other handles may still read
            // and write.
            return new StreamReader((Stream)new FileStream(Helpers.CreateFile(path, FileAccess.Read, FileShare.ReadWrite, FileMode.Open), FileAccess.Read), System.Text.Encoding.UTF8);
        }

        public static FileStream OpenWrite(string path)
        {
            // FileShare.None lets no other handle share the file while this stream is open.
            return new FileStream(Helpers.CreateFile(path, FileAccess.Write, FileShare.None, FileMode.Create), FileAccess.Write);
        }

        public static void Delete(string path)
        {
            Helpers.DeleteFile(Helpers.GetLongWin32Path(path));
        }
    }
}
