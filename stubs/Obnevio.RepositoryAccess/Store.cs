// Stand-in for Obnevio.RepositoryAccess (the document repository client): the on-disk layout of a repository folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Obnevio.RepositoryAccess
{
    /// <summary>
    /// The files of a repository folder. Plain text files hold one record a line, fields split by tabs:
    /// users.txt (name, password), attributes.txt (trustee, key, value), fields.txt (name, type, length,
    /// flags M/R, default, constraint, list items split by |), templates.txt (name, fields split by |, each
    /// "Field[*][@group]"), tags.txt (name, description, S when secure), volumes.txt (name), linktypes.txt
    /// (source label, target label), options.txt (name, value), names.txt (kind, name, culture=text),
    /// links.txt (source id, target id, link type id, comment), nextid.txt (the last entry id).
    /// The folder tree is root/: each entry is a folder (named as the entry, "/" kept as %2F) holding entry.xml (id, type, template, fields, tags);
    /// a document's folder also holds its pages (N.image, N.txt, N.loc, N.ann) and its electronic file (electronic).
    /// </summary>
    public static class RepositoryStore
    {
        public const string MetaFile = "entry.xml";
        public const string ElectronicFileName = "electronic";
        private static readonly object _idLock = new object();

        /// <summary>
        /// Held while an entry.xml is read or written and while an entry is made, so that import threads
        /// neither meet a half-written file nor make the same entry twice.
        /// </summary>
        internal static readonly object MetaLock = new object();

        /// <summary>
        /// The folder of an entry.
        /// </summary>
        public static string EntryFolder(EntryInfo entry)
        {
            return entry.Dir;
        }

        /// <summary>
        /// The electronic file of a document (it may not exist yet).
        /// </summary>
        public static string ElectronicFile(DocumentInfo document)
        {
            return Path.Combine(document.Dir, ElectronicFileName);
        }

        /// <summary>
        /// The file of one part of a page (pages count from 1).
        /// </summary>
        public static string PageFile(DocumentInfo document, int page, PagePart part)
        {
            string ext = part == PagePart.Image ? "image" : part == PagePart.Text ? "txt" : part == PagePart.Annotation ? "ann" : "loc";
            return Path.Combine(document.Dir, page + "." + ext);
        }

        /// <summary>
        /// The folder name of an entry name: "/" is a plain character of a name, so it is kept escaped as
        /// %2F (and "%" as %25) instead of making a nested folder.
        /// </summary>
        internal static string DiskName(string name)
        {
            return name.Replace("%", "%25").Replace("/", "%2F");
        }

        /// <summary>
        /// The entry name of a folder name (or of a relative folder path).
        /// </summary>
        internal static string EntryName(string diskName)
        {
            return diskName.Replace("%2F", "/").Replace("%25", "%");
        }

        internal static string[][] Read(string repository, string file)
        {
            string path = Path.Combine(repository, file);
            if (!File.Exists(path))
            {
                return new string[0][];
            }
            return File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => l.Split('\t')).ToArray();
        }

        internal static string Col(string[] record, int index)
        {
            return index < record.Length ? record[index] : "";
        }

        internal static void Append(string repository, string file, params object[] values)
        {
            File.AppendAllText(Path.Combine(repository, file), string.Join("\t", values) + Environment.NewLine);
        }

        /// <summary>
        /// The next entry id of a repository, kept in nextid.txt.
        /// </summary>
        internal static int NextId(string repository)
        {
            lock (_idLock)
            {
                string path = Path.Combine(repository, "nextid.txt");
                int id = File.Exists(path) ? int.Parse(File.ReadAllText(path).Trim()) + 1 : 2;
                File.WriteAllText(path, id.ToString());
                return id;
            }
        }

        /// <summary>
        /// The root folder (id 1) of a repository, made on first use.
        /// </summary>
        internal static string Root(string repository)
        {
            string root = Path.Combine(repository, "root");
            lock (MetaLock)
            {
                if (!File.Exists(Path.Combine(root, MetaFile)))
                {
                    Directory.CreateDirectory(root);
                    new XElement("entry", new XAttribute("id", 1), new XAttribute("type", EntryType.Folder),
                        new XAttribute("created", DateTime.UtcNow.ToString("o"))).Save(Path.Combine(root, MetaFile));
                }
            }
            return root;
        }

        /// <summary>
        /// An entry.xml, read under the lock.
        /// </summary>
        internal static XElement Load(string meta)
        {
            lock (MetaLock)
            {
                return XElement.Load(meta);
            }
        }

        /// <summary>
        /// The folder of the entry with this id, or null.
        /// </summary>
        internal static string FindById(string repository, int id)
        {
            string root = Root(repository);
            if (id == 1)
            {
                return root;
            }
            foreach (string meta in Directory.EnumerateFiles(root, MetaFile, SearchOption.AllDirectories))
            {
                if ((int?)Load(meta).Attribute("id") == id)
                {
                    return Path.GetDirectoryName(meta);
                }
            }
            return null;
        }
    }
}
