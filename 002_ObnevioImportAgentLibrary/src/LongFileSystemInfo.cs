/*
 * Keeps one path per object in full, normal form and answers each query by passing it to LongFile,
 * LongPath and Helpers, with LongFileInfo adding the file-only members. The "\\?\" prefix is
 * removed at construction, so FullName and ToString never show it, while Exists adds it back for
 * long paths before asking System.IO.
 */
using System;
using System.IO;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// A file or directory by full name. Members ask the file system each time; nothing is cached.
    /// </summary>
    public abstract class LongFileSystemInfo
    {
        protected string _sFullName;

        protected LongFileSystemInfo(string path)
        {
            // GetFullPath resolves a relative path against the current directory once, at
            // construction, so a later change of directory does not move the object; the long-path
            // prefix is removed before this.
            _sFullName = Path.GetFullPath(Helpers.GetNormalPath(path));
        }

        /// <summary>
        /// The find data is not stored, so this object is the same as one built from the path
        /// alone.
        /// </summary>
        protected LongFileSystemInfo(string path, WIN32_FIND_DATAW structFindData)
            : this(path)
        {
        }

        public abstract bool Exists { get; }
        public abstract bool Delete();

        public string FullName { get { return _sFullName; } }
        public virtual string Name { get { return LongPath.GetFileName(_sFullName); } }
        public string Extension { get { return LongPath.GetExtension(_sFullName); } }
        public FileAttributes Attributes { get { return LongFile.GetAttributes(_sFullName); } set { LongFile.SetAttributes(_sFullName, value); } }
        public DateTime CreationTime { get { return LongFile.GetCreationTime(_sFullName); } }
        public DateTime LastWriteTime { get { return LongFile.GetLastWriteTime(_sFullName); } }
        public DateTime LastWriteTimeUtc { get { return LongFile.GetLastWriteTimeUtc(_sFullName); } }

        public override string ToString() { return _sFullName; }
    }

    /// <summary>
    /// A file by full name.
    /// </summary>
    public class LongFileInfo : LongFileSystemInfo
    {
        public LongFileInfo(string file)
            : base(file)
        {
        }

        /// <summary>
        /// File.Exists gives false for a directory, so a LongFileInfo whose path names a folder
        /// reports that it does not exist.
        /// </summary>
        public override bool Exists { get { return File.Exists(Helpers.GetLongWin32Path(_sFullName)); } }
        public long Length { get { return LongFile.GetLength(_sFullName); } }
        public string DirectoryName { get { return LongPath.GetDirectoryName(_sFullName); } }

        public override bool Delete()
        {
            LongFile.Delete(_sFullName);
            return true;
        }

        /// <summary>
        /// This object keeps the old path afterwards, as LongDirectoryInfo.MoveTo does.
        /// </summary>
        public bool MoveTo(string destination) { return Helpers.MoveFile(_sFullName, destination); }
        public FileStream Open(FileMode mode, FileAccess access) { return LongFile.Open(_sFullName, mode, access, FileShare.None); }
        public FileStream OpenRead() { return LongFile.OpenRead(_sFullName); }
    }
}
