// Stand-in for ImportEngine of the document import library (Obnevio.DocumentServices): imports the documents of
// an import XML file (document name, metadata/field_values/field_value, electronic_document with its fileref,
// pages/page with imagepart, textpart and locationpart filerefs, filebase) into a repository folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Obnevio.RepositoryAccess;
using Obnevio.RepositoryAccess.Common;

namespace Obnevio.DocumentServices
{
    /// <summary>
    /// An error met while importing one document.
    /// </summary>
    public class ImportEngineException : Exception
    {
        public ImportEngineException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Imports the documents described by an import XML file.
    /// </summary>
    public class ImportEngine
    {
        private readonly Session _session;
        private readonly List<ImportEngineException> _logged = new List<ImportEngineException>();

        public ImportEngine(Session session)
        {
            _session = session;
        }

        /// <summary>
        /// Whether a failed document is logged and the next one imported, instead of stopping.
        /// </summary>
        public bool IgnoreErrorAndContinue { get; set; }

        /// <summary>
        /// The repository path of the folder the documents go to.
        /// </summary>
        public string RootPath { get; set; }

        public string VolumeName { get; set; }

        public void Process(string xmlPath)
        {
            XDocument xml = XDocument.Load(xmlPath);
            string baseDir = Path.GetDirectoryName(Path.GetFullPath(xmlPath));
            FolderInfo folder = Folder.GetFolderInfo(RootPath, _session);
            foreach (XElement element in xml.Descendants().Where(e => e.Name.LocalName == "document").ToList())
            {
                try
                {
                    ImportDocument(folder, element, baseDir);
                }
                catch (Exception e) when (IgnoreErrorAndContinue)
                {
                    _logged.Add(new ImportEngineException("Document " + (string)element.Attribute("name") + ": " + e.Message, e));
                }
            }
        }

        /// <summary>
        /// The errors logged while going on, and the fields whose values were refused.
        /// </summary>
        public List<ImportEngineException> GetAllLoggedExceptions()
        {
            return _logged;
        }

        private void ImportDocument(FolderInfo folder, XElement element, string baseDir)
        {
            string name = (string)element.Attribute("name");
            DocumentInfo document = new DocumentInfo(_session);
            if (string.IsNullOrEmpty(VolumeName))
            {
                document.Create(folder, string.IsNullOrEmpty(name) ? "New Document" : name, EntryNameOption.GenerateUniqueName);
            }
            else
            {
                document.Create(folder, string.IsNullOrEmpty(name) ? "New Document" : name, VolumeName, EntryNameOption.GenerateUniqueName);
            }
            FieldValueCollection values = new FieldValueCollection();
            foreach (IGrouping<string, XElement> field in Children(element, "metadata", "field_values", "field_value").GroupBy(f => (string)f.Attribute("name")))
            {
                values.AppendValues(field.Key, field.Select(f => (object)f.Value).ToArray());
            }
            if (values.Count > 0)
            {
                document.SetFieldValues(values);
                foreach (BadFieldValue bad in document.GetBadFieldValues())
                {
                    _logged.Add(new ImportEngineException(document.Name + ": " + bad.ObjectName + ": " + bad.Message, null));
                }
            }
            foreach (XElement edoc in Children(element, "electronic_document"))
            {
                XElement fileRef = Children(edoc, "fileref").FirstOrDefault();
                string extension = ((string)edoc.Attribute("extension") ?? "").TrimStart('.');
                File.Copy(Resolve(baseDir, (string)fileRef?.Attribute("ref")), RepositoryStore.ElectronicFile(document), true);
                document.Extension = extension;
                document.MimeType = (string)edoc.Attribute("mimetype") ?? (extension.Equals("pdf", StringComparison.OrdinalIgnoreCase) ? "application/pdf" : "application/unknown");
            }
            foreach (XElement pages in Children(element, "pages"))
            {
                string pageBase = Resolve(baseDir, (string)Children(pages, "filebase").FirstOrDefault()?.Attribute("ref") ?? "");
                foreach (XElement pageElement in Children(pages, "page"))
                {
                    PageInfo page = document.InsertPage(document.PageCount + 1);
                    string image = PartFile(pageElement, "imagepart", pageBase);
                    if (image != null)
                    {
                        using (Stream target = page.WritePagePart(PagePart.Image, 0))
                        using (Stream source = File.OpenRead(image))
                        {
                            source.CopyTo(target);
                        }
                    }
                    string text = PartFile(pageElement, "textpart", pageBase);
                    if (text != null)
                    {
                        using (TextWriter writer = page.WriteTextPagePart())
                        {
                            writer.Write(File.ReadAllText(text));
                        }
                    }
                    string locations = PartFile(pageElement, "locationpart", pageBase);
                    if (locations != null)
                    {
                        // Location files hold 8 bytes a word: left, top, width, height as 16-bit little-endian values.
                        byte[] data = File.ReadAllBytes(locations);
                        using (WordLocationsWriter writer = page.WriteLocationsPagePart(data.Length))
                        {
                            for (int i = 0; i + 8 <= data.Length; i += 8)
                            {
                                writer.Write(new LfRectangle(BitConverter.ToUInt16(data, i), BitConverter.ToUInt16(data, i + 2), BitConverter.ToUInt16(data, i + 4), BitConverter.ToUInt16(data, i + 6)));
                            }
                        }
                    }
                }
            }
            document.Save();
        }

        private static IEnumerable<XElement> Children(XElement element, params string[] path)
        {
            IEnumerable<XElement> found = new[] { element };
            foreach (string name in path)
            {
                found = found.SelectMany(e => e.Elements().Where(c => c.Name.LocalName == name));
            }
            return found;
        }

        private static string PartFile(XElement page, string part, string baseDir)
        {
            string reference = (string)Children(page, part, "fileref").FirstOrDefault()?.Attribute("ref");
            return string.IsNullOrEmpty(reference) ? null : Resolve(baseDir, reference);
        }

        private static string Resolve(string baseDir, string path)
        {
            return Path.Combine(baseDir, path.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
