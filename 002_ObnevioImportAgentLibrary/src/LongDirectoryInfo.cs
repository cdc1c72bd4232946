/*
 * Represents one directory by the full path in the base class's _sFullName and passes each
 * operation to LongDirectory, LongPath and Helpers. Listings use the "*.*" pattern unless a
 * pattern is given.
 */
using System;
using System.IO;

namespace Obnevio.ImportAgent.Library
{
    public class LongDirectoryInfo : LongFileSystemInfo
    {
        public override bool Exists
        {
            get
            {
                return LongDirectory.Exists(_sFullName);
            }
        }

        public override string Name
        {
            get
            {
                // The last path segment is taken first and then passed through
                // LongPath.GetNormalPath.
                return LongPath.GetNormalPath(LongPath.GetFileName(_sFullName));
            }
        }

        public LongDirectoryInfo Parent
        {
            // Each read builds a new instance from the directory part of the path, so repeated
            // reads give distinct objects.
            get { return new LongDirectoryInfo(LongPath.GetDirectoryName(this._sFullName)); }
        }

        public string Root
        {
            get { return LongPath.GetPathRoot(this._sFullName); }
        }


        public LongDirectoryInfo(string dir)
            : base(dir)
        {
        }

        /// <summary>
        /// Lets enumeration code build an instance from find data it already holds by passing both
        /// to the base constructor.
        /// </summary>
        public LongDirectoryInfo(string file, WIN32_FIND_DATAW structFindData)
            : base(file, structFindData)
        {

        }

        public void Create()
        {
            LongDirectory.CreateDirectory(this._sFullName);
        }

        public LongFileInfo[] GetFiles()
        {
            return Helpers.FindFilesInfos(_sFullName, "*.*");
        }

        public LongFileInfo[] GetFiles(string searchPattern)
        {
            return Helpers.FindFilesInfos(_sFullName, searchPattern);
        }

        public LongDirectoryInfo[] GetDirectories()
        {
            return Helpers.FindDirectoriesInfos(_sFullName, "*.*");
        }

        public LongDirectoryInfo[] GetDirectories(string searchPattern)
        {
            return Helpers.FindDirectoriesInfos(_sFullName, searchPattern);
        }

        public LongDirectoryInfo[] GetDirectories(string searchPattern, SearchOption searchOption)
        {
            if (searchOption == SearchOption.AllDirectories)
                throw new Exception("The method or operation is not implemented.");
            return Helpers.FindDirectoriesInfos(_sFullName, searchPattern);
        }

        /// <summary>
        /// The parameterless delete is non-recursive; Delete(true) passes recursive to the same
        /// helper.
        /// </summary>
        public override bool Delete()
        {
            return Helpers.DeleteDirectory(_sFullName, false);
        }

        public bool Delete(bool recursive)
        {
            return Helpers.DeleteDirectory(_sFullName, recursive);
        }

        /// <summary>
        /// A directory is moved with the same Helpers.MoveFile call that LongFile.Move uses for
        /// files.
        /// </summary>
        public bool MoveTo(string destination)
        {
            return Helpers.MoveFile(_sFullName, destination);
        }
    }
}
