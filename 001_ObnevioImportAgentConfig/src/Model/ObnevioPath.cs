/*
 * Splits a repository location into a repository name and a backslash-separated path, and rebuilds
 * FullPath by plain concatenation. GetByFullPath takes the text before the first backslash as the
 * repository, and GetParentPath moves one level up. The constructor derives Name from the last
 * path segment. Equality and hashing compare FullPath case-insensitively with the invariant
 * culture.
 */
using System;

namespace Obnevio.ImportAgent.Config.Model
{
    public sealed class ObnevioPath
    {
        public string Repository { get; private set; }

        public string Path { get; private set; }

        public string Name { get; private set; }

        public string FullPath
        {
            get { return Repository + Path; }
        }

        internal ObnevioPath()
            : this(string.Empty, string.Empty)
        {
        }

        public ObnevioPath(string repo, string path)
        {
            Repository = repo;
            // Trailing backslashes are trimmed, except on the lone root path. For example, "\A\B\"
            // becomes "\A\B" with Name "B", while "\" keeps an empty Name. A null path throws
            // here.
            Path = path != @"\" ? path.TrimEnd('\\') : path;
            Name = string.Empty;

            int pos = Path.LastIndexOf('\\');
            if (pos >= 0)
            {
                Name = Path.Substring(pos + 1);
            }
        }

        public static ObnevioPath GetByFullPath(string v)
        {
            if (string.IsNullOrEmpty(v))
            {
                return null;
            }

            // For "Repo\A\B" the backslash is at index 4, giving repository "Repo" and path
            // "\A\B". Text with no backslash, or text that starts with one, returns null.
            int pos = v.IndexOf('\\');
            if (pos <= 0)
            {
                return null;
            }

            return new ObnevioPath(v.Substring(0, pos), v.Substring(pos));
        }

        public ObnevioPath GetParentPath()
        {
            // From "\A\B" the parent is "\A", and from "\A" it is the root "\". The root itself
            // and an empty path also give the root.
            int pos = Path.LastIndexOf('\\');
            if (pos <= 0)
            {
                return new ObnevioPath(Repository, @"\");
            }

            return new ObnevioPath(Repository, Path.Substring(0, pos));
        }

        public string ToRegString()
        {
            return FullPath;
        }

        public override bool Equals(object obj)
        {
            var item = obj as ObnevioPath;
            return (item != null) && string.Equals(FullPath, item.FullPath, StringComparison.InvariantCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(FullPath);
        }

        public override string ToString()
        {
            return FullPath;
        }
    }
}
