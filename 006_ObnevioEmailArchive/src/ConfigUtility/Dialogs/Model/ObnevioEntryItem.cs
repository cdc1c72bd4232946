/*
 * Repository entry item extending ObnevioItem with the flags and values used to choose its icon,
 * plus its path, extension and template. Every property is set once by the constructor and is
 * read-only afterwards. Equality comes from ObnevioItem and compares only Name and Id, so two
 * entries with the same name and id but different paths or repositories are equal.
 */
namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.Model
{
    /// <summary>
    /// repository entry
    /// </summary>
    public sealed class ObnevioEntryItem : ObnevioItem
    {
        // 1 the values used to determine the icon
        public string RepoName { get; private set; }
        public bool IsWeb { get; private set; }
        public bool IsRoot { get; private set; }
        public bool IsShortcut { get; private set; }
        public bool IsFolder { get; private set; }
        public bool IsRecordSeries { get; private set; }
        public bool IsRecordFolder { get; private set; }
        public int TemplateColor { get; private set; }
        public int ClassificationLevel { get; private set; }
        public string VolumeName { get; private set; }

        // other fields
        public string Template { get; private set; }
        public string Extension { get; private set; }
        public string Path { get; private set; }

        /// <summary>
        /// Constructor, only called in folder browser
        /// </summary>
        public ObnevioEntryItem(int id, string name, string path, string extension, string template,
                bool isWeb, bool isRoot, bool isShortcut, bool isFolder, bool isRecordSeries, bool isRecordFolder,
                int templateColor, int classificationLevel, string volumeName)
            : this(string.Empty, id, name, path, extension, template,
                isWeb, isRoot, isShortcut, isFolder, isRecordSeries, isRecordFolder,
                templateColor, classificationLevel, volumeName)
        {
        }

        /// <summary>
        /// The base constructor runs first and sets Id to -1 and the default name; both are
        /// overwritten here, so a null or empty name still prints as the default through ToString.
        /// The shorter constructor forwards here with an empty repository name.
        /// </summary>
        public ObnevioEntryItem(string repoName, int id, string name, string path, string extension, string template,
                bool isWeb, bool isRoot, bool isShortcut, bool isFolder, bool isRecordSeries, bool isRecordFolder,
                int templateColor, int classificationLevel, string volumeName)
        {
            // for icon
            RepoName = repoName;
            Id = id;
            Name = name;
            Path = path;
            IsWeb = isWeb;
            IsRoot = isRoot;
            IsShortcut = isShortcut;
            IsFolder = isFolder;
            IsRecordSeries = isRecordSeries;
            IsRecordFolder = isRecordFolder;
            TemplateColor = templateColor;
            ClassificationLevel = classificationLevel;
            VolumeName = volumeName;

            Extension = extension;
            Template = template;
        }
    }
}
