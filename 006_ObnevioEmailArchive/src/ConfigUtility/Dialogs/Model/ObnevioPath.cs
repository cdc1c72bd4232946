/*
 * Repository path split into a repository name and a backslash path within it, with FullPath as
 * their plain concatenation. The constructor normalizes the path and derives Name, GetByFullPath
 * parses a full string back, and Equals compares FullPath ignoring case.
 */
using System;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    public sealed class ObnevioPath
    {
        public string Repository { get; private set; }
        public string Path { get; private set; }
        public string Name { get; private set; }

        public string FullPath
        {
            get
            {
                return Repository + Path;
            }
        }

        /// <summary>
        /// Constructor for default path
        /// </summary>
        internal ObnevioPath() :
            this(string.Empty, string.Empty)
        { }

        public ObnevioPath(string repo, string path)
        {
            Repository = repo;
            // Trailing backslashes are removed unless the path is exactly \, the root. For
            // example, \A\B\ becomes \A\B with Name B, while the root keeps its backslash and gets
            // an empty Name.
            Path = (path != "\\")?
                path.TrimEnd('\\') :
                path; // root special case

            Name = string.Empty;
            int idx = Path.LastIndexOf('\\');
            if (idx >= 0)
            {
                Name = Path.Substring(idx + 1);
            }
        }

        public static ObnevioPath GetByFullPath(string v)
        {
            if (string.IsNullOrEmpty(v))
                return null;

            // Splits at the first backslash: Repo\A\B gives repository Repo and path \A\B. No
            // backslash, or one at the start, yields null.
            int idx = v.IndexOf('\\');
            if (idx <= 0)
            {
                return null;
            }
            return new ObnevioPath(v.Substring(0, idx), v.Substring(idx));
        }

        public ObnevioPath GetParentPath()
        {
            int idx = Path.LastIndexOf('\\');
            // At or directly under the root the parent is the root itself, so \A and \ both give
            // \.
            if (idx <= 0)
                return new ObnevioPath(Repository, "\\");

            return new ObnevioPath(Repository, Path.Substring(0, idx));
        }

        public string ToRegString()
        {
            return FullPath;
        }

        public override bool Equals(object obj)
        {
            var p = obj as ObnevioPath;
            return p != null && string.Equals(FullPath, p.FullPath, StringComparison.InvariantCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return FullPath;
        }
    }
}
