/*
 * Snapshot of one repository entry. It adds to the base Id and Name a repository name, path,
 * extension, template, volume name, template color, classification level, and flags for web, root,
 * shortcut, folder, record series and record folder. Its own properties have private setters and
 * are filled only by the constructors. Equality and hashing come from ObnevioItem, so two entries
 * compare equal on Name and Id alone.
 */
namespace Obnevio.ImportAgent.Config.Model
{
    public sealed class ObnevioEntryItem : ObnevioItem
    {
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

        public string Template { get; private set; }

        public string Extension { get; private set; }

        public string Path { get; private set; }

        /// <summary>
        /// Sets RepoName to an empty string for callers that have no repository name.
        /// </summary>
        public ObnevioEntryItem(int id, string name, string path, string extension, string template, bool isWeb, bool isRoot, bool isShortcut, bool isFolder, bool isRecordSeries, bool isRecordFolder, int templateColor, int classificationLevel, string volumeName) :
            this(string.Empty, id, name, path, extension, template, isWeb, isRoot, isShortcut, isFolder, isRecordSeries, isRecordFolder, templateColor, classificationLevel, volumeName)
        {
        }

        /// <summary>
        /// The base constructor first sets Id to -1 and Name to the default name, and the
        /// assignments below then overwrite both. A null name stays null on the object; only
        /// ToString substitutes the default.
        /// </summary>
        public ObnevioEntryItem(string repoName, int id, string name, string path, string extension, string template, bool isWeb, bool isRoot, bool isShortcut, bool isFolder, bool isRecordSeries, bool isRecordFolder, int templateColor, int classificationLevel, string volumeName)
        {
            RepoName = repoName;
            Id = id;
            Name = name;
            this.Path = path;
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
