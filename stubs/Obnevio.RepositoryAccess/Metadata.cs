// Stand-in for Obnevio.RepositoryAccess (the document repository client): fields, templates, tags, volumes and link
// types, read from fields.txt, templates.txt, tags.txt, volumes.txt and linktypes.txt of the repository folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obnevio.RepositoryAccess.Common;

namespace Obnevio.RepositoryAccess
{
    /// <summary>
    /// A field definition: a line "name, type, length, flags (M multi-value, R required), default, constraint, items".
    /// </summary>
    public class FieldInfo
    {
        private readonly Session _session;
        private string[] _record;

        internal FieldInfo(Session session, string[] record)
        {
            _session = session;
            _record = record;
        }

        public string Name
        {
            get { return _record[0]; }
        }

        public FieldType FieldType
        {
            get { return (FieldType)Enum.Parse(typeof(FieldType), RepositoryStore.Col(_record, 1), true); }
        }

        public int Length
        {
            get { return int.TryParse(RepositoryStore.Col(_record, 2), out int length) ? length : 0; }
        }

        public bool IsMultiValue
        {
            get { return RepositoryStore.Col(_record, 3).Contains("M"); }
        }

        public bool IsRequired
        {
            get { return RepositoryStore.Col(_record, 3).Contains("R"); }
        }

        public object DefaultValue
        {
            get { return RepositoryStore.Col(_record, 4).Length == 0 ? null : ToValue(RepositoryStore.Col(_record, 4)); }
        }

        public string Constraint
        {
            get { return RepositoryStore.Col(_record, 5); }
        }

        public List<string> GetItemList()
        {
            return RepositoryStore.Col(_record, 6).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Reads the definition again.
        /// </summary>
        public void Refresh(bool full)
        {
            _record = Field.GetInfo(Name, _session)._record;
        }

        /// <summary>
        /// The value of this field's type that a stored or given value stands for; throws FormatException when none.
        /// </summary>
        internal object ToValue(object value)
        {
            if (value == null || (value is string empty && empty.Length == 0))
            {
                return null;
            }
            string text = value as string;
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (FieldType)
            {
                case FieldType.Date:
                case FieldType.DateTime:
                    return value is DateTime ? value : DateTime.Parse(text ?? Convert.ToString(value, inv), inv, DateTimeStyles.RoundtripKind);
                case FieldType.Time:
                    if (value is TimeOfDay)
                    {
                        return value;
                    }
                    TimeSpan t = TimeSpan.Parse(text ?? Convert.ToString(value, inv), inv);
                    return new TimeOfDay(t.Hours, t.Minutes, t.Seconds, t.Milliseconds);
                case FieldType.ShortInteger:
                    return Convert.ToInt16(value, inv);
                case FieldType.LongInteger:
                    return Convert.ToInt32(value, inv);
                case FieldType.Number:
                    return Convert.ToDecimal(value, inv);
                case FieldType.Blob:
                    return value is byte[]? value : Convert.FromBase64String(text);
                default:
                    string s = Convert.ToString(value, inv);
                    if (Length > 0 && s.Length > Length)
                    {
                        throw new FormatException("The value is longer than " + Length + " characters.");
                    }
                    if (FieldType == FieldType.List && !GetItemList().Contains(s))
                    {
                        throw new FormatException("The value is not in the list.");
                    }
                    return s;
            }
        }

        /// <summary>
        /// The text a value is kept as.
        /// </summary>
        internal static string ToText(object value)
        {
            switch (value)
            {
                case DateTime date:
                    return date.ToString("o", CultureInfo.InvariantCulture);
                case byte[] bytes:
                    return Convert.ToBase64String(bytes);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// Look-up of field definitions.
    /// </summary>
    public static class Field
    {
        public static FieldInfo GetInfo(string name, Session session)
        {
            return All(session).FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ObjectNotFoundException("The field " + name + " was not found.");
        }

        public static FieldInfoReader EnumAll(Session session)
        {
            return new FieldInfoReader(All(session));
        }

        public static List<PropResponse> GetExtendedProperties(List<PropValue> props, Session session)
        {
            return PropResponse.For(session, "Field", "+LF/prop/", All(session).Select(f => f.Name));
        }

        internal static List<FieldInfo> All(Session session)
        {
            session.CheckConnected();
            return RepositoryStore.Read(session.Folder, "fields.txt").Select(r => new FieldInfo(session, r)).ToList();
        }
    }

    /// <summary>
    /// A template: a line "name, fields split by |", each field "Name", "Name*" (required) or "Name@group".
    /// </summary>
    public class TemplateInfo
    {
        private readonly string[] _fields;

        internal TemplateInfo(Session session, int id, string[] record)
        {
            Id = id;
            Name = record[0];
            _fields = RepositoryStore.Col(record, 1).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            Fields = _fields.Select(f => Field.GetInfo(f.Split('@')[0].TrimEnd('*'), session)).ToArray();
        }

        internal int Id { get; }

        public string Name { get; }

        public FieldInfo[] Fields { get; }

        public int GetFieldGroupId(string fieldName)
        {
            string spec = Spec(fieldName);
            return spec != null && spec.Contains("@") ? int.Parse(spec.Split('@')[1]) : 0;
        }

        public bool IsFieldRequiredForTemplate(string fieldName)
        {
            string spec = Spec(fieldName);
            return spec != null && spec.Split('@')[0].EndsWith("*");
        }

        private string Spec(string fieldName)
        {
            return _fields.FirstOrDefault(f => string.Equals(f.Split('@')[0].TrimEnd('*'), fieldName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Look-up of templates.
    /// </summary>
    public static class Template
    {
        public static TemplateInfo GetInfo(string name, Session session)
        {
            return All(session).FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ObjectNotFoundException("The template " + name + " was not found.");
        }

        public static TemplateInfoReader EnumAll(bool includeHidden, Session session)
        {
            return new TemplateInfoReader(All(session));
        }

        public static List<PropResponse> GetExtendedProperties(List<PropValue> props, Session session)
        {
            return PropResponse.For(session, "Template", "+LF/pset/", All(session).Select(t => t.Name));
        }

        internal static List<TemplateInfo> All(Session session)
        {
            session.CheckConnected();
            return RepositoryStore.Read(session.Folder, "templates.txt").Select((r, i) => new TemplateInfo(session, i + 1, r)).ToList();
        }
    }

    /// <summary>
    /// A tag: a line "name, description, S when secure"; its id is its line number.
    /// </summary>
    public class TagInfo
    {
        internal TagInfo(int id, string[] record)
        {
            Id = id;
            Name = record[0];
            Description = RepositoryStore.Col(record, 1);
            IsSecure = RepositoryStore.Col(record, 2) == "S";
        }

        public int Id { get; }
        public string Name { get; }
        public string Description { get; }
        public bool IsSecure { get; }

        internal static List<TagInfo> All(Session session)
        {
            session.CheckConnected();
            return RepositoryStore.Read(session.Folder, "tags.txt").Select((r, i) => new TagInfo(i + 1, r)).ToList();
        }
    }

    /// <summary>
    /// Look-up of tags.
    /// </summary>
    public static class Tag
    {
        public static TagInfo GetInfo(string name, Session session)
        {
            return TagInfo.All(session).FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ObjectNotFoundException("The tag " + name + " was not found.");
        }

        public static TagInfo GetInfo(int id, Session session)
        {
            return TagInfo.All(session).FirstOrDefault(t => t.Id == id) ?? throw new ObjectNotFoundException("The tag " + id + " was not found.");
        }

        public static List<PropResponse> GetExtendedProperties(List<PropValue> props, Session session)
        {
            return PropResponse.For(session, "Tag", "+LF/tag/", TagInfo.All(session).Select(t => t.Name));
        }
    }

    /// <summary>
    /// A volume: a line "name" of volumes.txt.
    /// </summary>
    public class VolumeInfo
    {
        internal VolumeInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Look-up of volumes.
    /// </summary>
    public static class Volume
    {
        public static VolumeInfo GetInfo(string name, Session session)
        {
            return All(session).FirstOrDefault(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ObjectNotFoundException("The volume " + name + " was not found.");
        }

        public static VolumeInfoReader EnumAll(VolumeReaderOptions options, Session session)
        {
            return new VolumeInfoReader(All(session));
        }

        public static List<PropResponse> GetExtendedProperties(Session session)
        {
            return PropResponse.For(session, "Volume", "+LF/vol/", All(session).Select(v => v.Name));
        }

        internal static List<VolumeInfo> All(Session session)
        {
            session.CheckConnected();
            return RepositoryStore.Read(session.Folder, "volumes.txt").Select(r => new VolumeInfo(r[0])).ToList();
        }
    }

    /// <summary>
    /// A link type: a line "source label, target label" of linktypes.txt; its id is its line number.
    /// </summary>
    public class EntryLinkTypeInfo
    {
        internal EntryLinkTypeInfo(int id, string[] record)
        {
            Id = id;
            SourceLabel = record[0];
            TargetLabel = RepositoryStore.Col(record, 1);
        }

        public int Id { get; }
        public string SourceLabel { get; }
        public string TargetLabel { get; }
    }

    /// <summary>
    /// Look-up of link types.
    /// </summary>
    public static class EntryLinkType
    {
        public static List<EntryLinkTypeInfo> EnumAll(Session session)
        {
            session.CheckConnected();
            return RepositoryStore.Read(session.Folder, "linktypes.txt").Select((r, i) => new EntryLinkTypeInfo(i + 1, r)).ToList();
        }

        public static List<PropResponse> GetExtendedProperties(Session session)
        {
            return PropResponse.For(session, "LinkType", "+LF/linktype?id=", EnumAll(session).Select(l => l.Id.ToString()));
        }
    }

    /// <summary>
    /// Links between entries, lines "source id, target id, link type id, comment" of links.txt.
    /// </summary>
    public static class EntryLink
    {
        public static void Create(EntryInfo source, EntryInfo target, int linkTypeId, string comment, Session session)
        {
            if (!EntryLinkType.EnumAll(session).Any(l => l.Id == linkTypeId))
            {
                throw new ObjectNotFoundException("The link type " + linkTypeId + " was not found.");
            }
            RepositoryStore.Append(session.Folder, "links.txt", source.Id, target.Id, linkTypeId, comment ?? "");
        }
    }

    /// <summary>
    /// A named property value.
    /// </summary>
    public class PropValue
    {
        public string Name { get; set; }
        public string Namespace { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The status and values of a property request.
    /// </summary>
    public class PropStat
    {
        public string Status { get; set; }
        public List<PropValue> Props { get; set; }
    }

    /// <summary>
    /// The localized names of one metadata object: LF:Name holds "culture=name" lines from names.txt
    /// (lines "kind, name, culture=name").
    /// </summary>
    public class PropResponse
    {
        public string Href { get; set; }
        public List<PropStat> PropStat { get; set; }

        internal static List<PropResponse> For(Session session, string kind, string prefix, IEnumerable<string> names)
        {
            string[][] localized = RepositoryStore.Read(session.Folder, "names.txt");
            return names.Select(n => new PropResponse
            {
                Href = "/" + session.Repository.Name + "/" + prefix + Uri.EscapeDataString(n),
                PropStat = new List<PropStat>
                {
                    new PropStat
                    {
                        Status = "HTTP/1.1 200 OK",
                        Props = new List<PropValue>
                        {
                            new PropValue
                            {
                                Name = "LF:Name",
                                Namespace = "http://obnevio.com/namespaces/cr/fields/",
                                Value = string.Join("\n", localized.Where(l => l[0] == kind && string.Equals(RepositoryStore.Col(l, 1), n, StringComparison.OrdinalIgnoreCase)).Select(l => RepositoryStore.Col(l, 2)))
                            }
                        }
                    }
                }
            }).ToList();
        }
    }

    /// <summary>
    /// Enumerates metadata objects read at once.
    /// </summary>
    public abstract class InfoReader<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> _items;

        internal InfoReader(List<T> items)
        {
            _items = items;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Field definitions of Field.EnumAll.
    /// </summary>
    public class FieldInfoReader : InfoReader<FieldInfo>
    {
        internal FieldInfoReader(List<FieldInfo> items) : base(items)
        {
        }
    }

    /// <summary>
    /// Templates of Template.EnumAll.
    /// </summary>
    public class TemplateInfoReader : InfoReader<TemplateInfo>
    {
        internal TemplateInfoReader(List<TemplateInfo> items) : base(items)
        {
        }
    }

    /// <summary>
    /// Tags of Session.EnumAuthorizedTags.
    /// </summary>
    public class TagInfoReader : InfoReader<TagInfo>
    {
        internal TagInfoReader(List<TagInfo> items) : base(items)
        {
        }
    }

    /// <summary>
    /// Volumes of Volume.EnumAll.
    /// </summary>
    public class VolumeInfoReader : InfoReader<VolumeInfo>
    {
        internal VolumeInfoReader(List<VolumeInfo> items) : base(items)
        {
        }
    }

    /// <summary>
    /// Field values of an entry by field name; multi-value fields hold object[]. Grouped fields keep row numbers.
    /// </summary>
    public class FieldValueCollection : Dictionary<string, object>
    {
        internal readonly Dictionary<string, List<int>> Rows = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);

        public FieldValueCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public string TemplateName { get; internal set; }

        public void AppendValues(string fieldName, object[] values)
        {
            object[] old = TryGetValue(fieldName, out object value) ? (value as object[] ?? (value == null ? new object[0] : new[] { value })) : new object[0];
            this[fieldName] = old.Concat(values).ToArray();
        }

        public void SetFieldRowNumbers(string fieldName, IEnumerable<int> rows)
        {
            Rows[fieldName] = rows.ToList();
        }
    }
}
