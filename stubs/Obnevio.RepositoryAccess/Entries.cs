// Stand-in for Obnevio.RepositoryAccess (the document repository client): folders, documents and shortcuts, each a
// folder below root/ of the repository folder with its entry.xml (id, type, template, field values, tags, state).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Obnevio.RepositoryAccess.ClientManagement;

namespace Obnevio.RepositoryAccess
{
    /// <summary>
    /// A repository entry: its folder on disk and its entry.xml. Changes are written at once.
    /// </summary>
    public class EntryInfo : IDisposable
    {
        private static readonly Dictionary<string, Session> _locks = new Dictionary<string, Session>();
        private List<BadFieldValue> _bad = new List<BadFieldValue>();

        internal EntryInfo(Session session)
        {
            session.CheckConnected();
            Session = session;
        }

        internal string Dir { get; set; }
        internal XElement Meta { get; set; }

        public Session Session { get; }

        public int Id
        {
            get { return (int)Meta.Attribute("id"); }
        }

        public string Name
        {
            get { return Id == 1 ? "" : RepositoryStore.EntryName(System.IO.Path.GetFileName(Dir)); }
        }

        /// <summary>
        /// The repository path, "\" for the root and "\A\B" below it.
        /// </summary>
        public string Path
        {
            get { return "\\" + RepositoryStore.EntryName(Dir.Substring(RepositoryStore.Root(Session.Folder).Length).Trim(System.IO.Path.DirectorySeparatorChar).Replace(System.IO.Path.DirectorySeparatorChar, '\\')); }
        }

        public EntryType EntryType
        {
            get { return (EntryType)Enum.Parse(typeof(EntryType), (string)Meta.Attribute("type")); }
        }

        public bool IsLocked
        {
            get { lock (_locks) { return _locks.TryGetValue(LockKey, out Session owner) && owner == Session; } }
        }

        private string LockKey
        {
            get { return Session.Folder + "|" + Id; }
        }

        internal string Attr(string name)
        {
            return (string)Meta.Attribute(name) ?? "";
        }

        internal void SetAttr(string name, object value)
        {
            Meta.SetAttributeValue(name, value);
            Write();
        }

        internal void Write()
        {
            Meta.SetAttributeValue("modified", DateTime.UtcNow.ToString("o"));
            lock (RepositoryStore.MetaLock)
            {
                Meta.Save(System.IO.Path.Combine(Dir, RepositoryStore.MetaFile));
            }
        }

        /// <summary>
        /// Makes the entry's folder below a parent, with a fresh id.
        /// </summary>
        internal void CreateIn(FolderInfo parent, string name, EntryType type, EntryNameOption option)
        {
            lock (RepositoryStore.MetaLock)
            {
                Dir = System.IO.Path.Combine(parent.Dir, FreeName(parent.Dir, name, option));
                Directory.CreateDirectory(Dir);
                Meta = new XElement("entry", new XAttribute("id", RepositoryStore.NextId(Session.Folder)), new XAttribute("type", type),
                    new XAttribute("creator", Session.UserName), new XAttribute("created", DateTime.UtcNow.ToString("o")));
                Write();
            }
        }

        private static string FreeName(string parentDir, string name, EntryNameOption option)
        {
            string free = RepositoryStore.DiskName(name);
            for (int i = 2; RepositoryRoot.FindChild(parentDir, free) != null; i++)
            {
                if (option <= EntryNameOption.NoRenaming)
                {
                    throw new ObnevioRepositoryException("An entry named " + name + " already exists.", 9002);
                }
                free = RepositoryStore.DiskName(name + " (" + i + ")");
            }
            return free;
        }

        internal static EntryInfo Load(Session session, string dir)
        {
            XElement meta = RepositoryStore.Load(System.IO.Path.Combine(dir, RepositoryStore.MetaFile));
            EntryType type = (EntryType)Enum.Parse(typeof(EntryType), (string)meta.Attribute("type"));
            EntryInfo entry = type == EntryType.Document ? new DocumentInfo(session) : type == EntryType.Shortcut ? new ShortcutInfo(session) : (EntryInfo)new FolderInfo(session);
            entry.Dir = dir;
            entry.Meta = meta;
            return entry;
        }

        internal static void ReleaseLocks(Session session)
        {
            lock (_locks)
            {
                foreach (string key in _locks.Where(l => l.Value == session).Select(l => l.Key).ToList())
                {
                    _locks.Remove(key);
                }
            }
        }

        public FolderInfo GetParentFolder()
        {
            return (FolderInfo)Load(Session, System.IO.Path.GetDirectoryName(Dir));
        }

        public void MoveTo(FolderInfo parent, string newName, EntryNameOption option)
        {
            if (string.Equals(System.IO.Path.Combine(parent.Dir, RepositoryStore.DiskName(newName)), Dir, StringComparison.OrdinalIgnoreCase))
            {
                string temp = Dir + ".moving";
                Directory.Move(Dir, temp);
                Dir = temp;
            }
            string target = System.IO.Path.Combine(parent.Dir, FreeName(parent.Dir, newName, option));
            Directory.Move(Dir, target);
            Dir = target;
        }

        /// <summary>
        /// Locks the entry for this session; a lock of another session fails with 9013.
        /// </summary>
        public void LockWithCheck(LockType type, string reason = null, string comment = null, LockExtent extent = LockExtent.EntireEntry)
        {
            lock (_locks)
            {
                if (_locks.TryGetValue(LockKey, out Session owner) && owner != Session)
                {
                    throw new ObnevioRepositoryException("The entry is locked.", 9013);
                }
                _locks[LockKey] = Session;
            }
        }

        public void Refresh(bool full)
        {
            Meta = RepositoryStore.Load(System.IO.Path.Combine(Dir, RepositoryStore.MetaFile));
        }

        /// <summary>
        /// Writes the entry; a deleted entry has nothing left to save.
        /// </summary>
        public void Save()
        {
            if (Directory.Exists(Dir))
            {
                Write();
            }
        }

        public void Delete()
        {
            Dispose();
            Directory.Delete(Dir, true);
        }

        public void Dispose()
        {
            lock (_locks)
            {
                if (Meta != null && IsLocked)
                {
                    _locks.Remove(LockKey);
                }
            }
        }

        public void AssignTag(TagInfo tag, string comment)
        {
            Meta.Elements("tag").Where(t => (int)t.Attribute("id") == tag.Id).Remove();
            Meta.Add(new XElement("tag", new XAttribute("id", tag.Id), new XAttribute("name", tag.Name), comment ?? ""));
            Write();
        }

        public void UnassignTag(int tagId)
        {
            Meta.Elements("tag").Where(t => (int)t.Attribute("id") == tagId).Remove();
            Write();
        }

        public List<IEntryTag> GetAssignedTags()
        {
            return Meta.Elements("tag").Select(t => (IEntryTag)new EntryTag((int)t.Attribute("id"), t.Value)).ToList();
        }

        /// <summary>
        /// Sets the template ("" for none, which also clears the fields) and the field values.
        /// </summary>
        public void SetTemplate(string templateName, FieldValueCollection values, bool check = true)
        {
            string name = string.IsNullOrEmpty(templateName) ? "" : Template.GetInfo(templateName, Session).Name;
            Meta.SetAttributeValue("template", name.Length == 0 ? null : name);
            if (name.Length == 0)
            {
                Meta.Elements("field").Remove();
            }
            SetFieldValues(values ?? new FieldValueCollection());
        }

        public FieldValueCollection GetFieldValues()
        {
            FieldValueCollection values = new FieldValueCollection { TemplateName = Attr("template") };
            foreach (XElement field in Meta.Elements("field"))
            {
                string name = (string)field.Attribute("name");
                FieldInfo info = Field.All(Session).FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                object[] items = field.Elements("v").Select(v => info == null ? v.Value : info.ToValue(v.Value)).ToArray();
                values[name] = info != null && info.IsMultiValue ? items : items.FirstOrDefault();
                if (field.Attribute("rows") != null)
                {
                    values.SetFieldRowNumbers(name, ((string)field.Attribute("rows")).Split(',').Select(int.Parse));
                }
            }
            return values;
        }

        /// <summary>
        /// Stores the values that suit their fields; the others are kept for GetBadFieldValues (9001 no such field,
        /// 9020 value not of the field's kind). An empty value clears the field.
        /// </summary>
        public void SetFieldValues(FieldValueCollection values)
        {
            _bad = new List<BadFieldValue>();
            foreach (KeyValuePair<string, object> pair in values)
            {
                FieldInfo info = Field.All(Session).FirstOrDefault(f => string.Equals(f.Name, pair.Key, StringComparison.OrdinalIgnoreCase));
                if (info == null)
                {
                    _bad.Add(new BadFieldValue(pair.Key, "The field was not found.", 9001));
                    continue;
                }
                try
                {
                    object[] items = (pair.Value as object[] ?? new[] { pair.Value }).Select(info.ToValue).Where(v => v != null).ToArray();
                    Meta.Elements("field").Where(f => string.Equals((string)f.Attribute("name"), info.Name, StringComparison.OrdinalIgnoreCase)).Remove();
                    if (items.Length > 0)
                    {
                        values.Rows.TryGetValue(pair.Key, out List<int> rows);
                        Meta.Add(new XElement("field", new XAttribute("name", info.Name), rows == null ? null : new XAttribute("rows", string.Join(",", rows)),
                            items.Select(v => new XElement("v", FieldInfo.ToText(v)))));
                    }
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    _bad.Add(new BadFieldValue(info.Name, e.Message, 9020));
                }
            }
            Write();
        }

        public ICollection<BadFieldValue> GetBadFieldValues()
        {
            return _bad;
        }
    }

    /// <summary>
    /// A folder.
    /// </summary>
    public class FolderInfo : EntryInfo
    {
        public FolderInfo(Session session) : base(session)
        {
        }

        public void Create(FolderInfo parent, string name, EntryNameOption option)
        {
            CreateIn(parent, name, EntryType.Folder, option);
        }

        public FolderListing OpenFolderListing(EntryListingSettings settings, int batchSize)
        {
            List<EntryInfo> rows = new List<EntryInfo>();
            foreach (string dir in Directory.GetDirectories(Dir).Where(d => File.Exists(System.IO.Path.Combine(d, RepositoryStore.MetaFile))))
            {
                EntryInfo entry = Load(Session, dir);
                bool folderShortcut = entry is ShortcutInfo shortcut && shortcut.TargetType == EntryType.Folder;
                if (settings.EntryFilter != EntryTypeFilter.Folder || entry is FolderInfo || (settings.IncludeShortcuts && folderShortcut))
                {
                    rows.Add(entry);
                }
            }
            return new FolderListing(this, rows.OrderBy(e => e.Name, StringComparer.OrdinalIgnoreCase).ToList());
        }
    }

    /// <summary>
    /// A shortcut to another entry.
    /// </summary>
    public class ShortcutInfo : EntryInfo
    {
        internal ShortcutInfo(Session session) : base(session)
        {
        }

        public int TargetId
        {
            get { return int.Parse(Attr("target")); }
        }

        public EntryType TargetType
        {
            get { return (EntryType)Enum.Parse(typeof(EntryType), Attr("targetType")); }
        }
    }

    /// <summary>
    /// A tag on an entry.
    /// </summary>
    public interface IEntryTag
    {
        int TagId { get; }
        string Comment { get; }
    }

    /// <summary>
    /// A tag on an entry with its comment.
    /// </summary>
    public class EntryTag : IEntryTag
    {
        internal EntryTag(int tagId, string comment)
        {
            TagId = tagId;
            Comment = comment;
        }

        public int TagId { get; }
        public string Comment { get; }
    }

    /// <summary>
    /// Look-up of entries by path, id or name in a folder.
    /// </summary>
    public static class Entry
    {
        public static EntryInfo GetEntryInfo(string path, Session session)
        {
            session.CheckConnected();
            string dir = RepositoryStore.Root(session.Folder);
            foreach (string name in (path ?? "").Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                dir = Child(dir, name) ?? throw new ObjectNotFoundException("The entry " + path + " was not found.");
            }
            return EntryInfo.Load(session, dir);
        }

        public static EntryInfo GetEntryInfo(int id, Session session)
        {
            session.CheckConnected();
            return EntryInfo.Load(session, RepositoryStore.FindById(session.Folder, id) ?? throw new ObjectNotFoundException("The entry " + id + " was not found."));
        }

        public static EntryInfo GetEntryInfo(FolderInfo parent, string name, Session session)
        {
            return TryGetEntryInfo(parent, name, session) ?? throw new ObjectNotFoundException("The entry " + name + " was not found.");
        }

        public static EntryInfo TryGetEntryInfo(FolderInfo parent, string name, Session session)
        {
            string dir = Child(parent.Dir, name);
            return dir == null ? null : EntryInfo.Load(session, dir);
        }

        private static string Child(string dir, string name)
        {
            string child = RepositoryRoot.FindChild(dir, RepositoryStore.DiskName(name));
            return child != null && File.Exists(Path.Combine(child, RepositoryStore.MetaFile)) ? child : null;
        }
    }

    /// <summary>
    /// Look-up of folders.
    /// </summary>
    public static class Folder
    {
        public static FolderInfo GetFolderInfo(int id, Session session)
        {
            return Entry.GetEntryInfo(id, session) as FolderInfo ?? throw new ObjectNotFoundException("The entry " + id + " is not a folder.");
        }

        public static FolderInfo GetFolderInfo(FolderInfo parent, string name, Session session)
        {
            return Entry.GetEntryInfo(parent, name, session) as FolderInfo ?? throw new ObjectNotFoundException("The entry " + name + " is not a folder.");
        }

        public static FolderInfo GetFolderInfo(string path, Session session)
        {
            return Entry.GetEntryInfo(path, session) as FolderInfo ?? throw new ObjectNotFoundException("The entry " + path + " is not a folder.");
        }
    }

    /// <summary>
    /// Look-up of documents.
    /// </summary>
    public static class Document
    {
        public static DocumentInfo GetDocumentInfo(string path, Session session)
        {
            return Entry.GetEntryInfo(path, session) as DocumentInfo ?? throw new ObjectNotFoundException("The entry " + path + " is not a document.");
        }

        public static DocumentInfo GetDocumentInfo(FolderInfo parent, string name, Session session)
        {
            return Entry.GetEntryInfo(parent, name, session) as DocumentInfo ?? throw new ObjectNotFoundException("The entry " + name + " is not a document.");
        }
    }

    /// <summary>
    /// What a folder listing shows.
    /// </summary>
    public class EntryListingSettings
    {
        private readonly List<SystemColumn> _columns = new List<SystemColumn>();

        public EntryTypeFilter EntryFilter { get; set; }
        public bool IncludeShortcuts { get; set; }

        public void AddColumn(SystemColumn column)
        {
            _columns.Add(column);
        }

        /// <summary>
        /// Listings are sorted by name.
        /// </summary>
        public void SetSortColumn(SystemColumn column, SortDirection direction)
        {
        }
    }

    /// <summary>
    /// The entries of a folder, rows numbered from 1.
    /// </summary>
    public class FolderListing : IDisposable
    {
        private readonly FolderInfo _folder;
        private readonly List<EntryInfo> _rows;

        internal FolderListing(FolderInfo folder, List<EntryInfo> rows)
        {
            _folder = folder;
            _rows = rows;
        }

        public int RowCount
        {
            get { return _rows.Count; }
        }

        public object GetDatum(int row, SystemColumn column)
        {
            EntryInfo entry = _rows[row - 1];
            switch (column)
            {
                case SystemColumn.Id:
                    return entry.Id;
                case SystemColumn.ParentPath:
                    return _folder.Path;
                case SystemColumn.Name:
                    return entry.Name;
                case SystemColumn.EntryType:
                    return (int)entry.EntryType;
                case SystemColumn.EntryFlags:
                    return entry is ShortcutInfo shortcut ? (int)shortcut.TargetType : 0;
                case SystemColumn.Flags:
                    return 0;
                case SystemColumn.CreateTime:
                case SystemColumn.ModifyTime:
                    return DateTime.Parse(entry.Attr(column == SystemColumn.CreateTime ? "created" : "modified"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case SystemColumn.CreateUserName:
                    return entry.Attr("creator");
                case SystemColumn.CreateUserId:
                    int user = Array.FindIndex(RepositoryStore.Read(_folder.Session.Folder, "users.txt"), u => string.Equals(u[0], entry.Attr("creator"), StringComparison.OrdinalIgnoreCase));
                    return user < 0 ? (object)null : 1000 + user;
                case SystemColumn.TemplateName:
                    return entry.Attr("template");
                case SystemColumn.TemplateId:
                    return Template.All(_folder.Session).FirstOrDefault(t => t.Name == entry.Attr("template"))?.Id;
                case SystemColumn.AllowsSubEntries:
                    return entry is FolderInfo;
                default:
                    return null;
            }
        }

        public string GetDatumAsString(int row, SystemColumn column)
        {
            return Convert.ToString(GetDatum(row, column), CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
        }
    }
}
