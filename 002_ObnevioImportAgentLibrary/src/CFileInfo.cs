using System;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// Document properties of a file, read once at construction. Office Open XML files (.docx,
    /// .xlsx, .pptx, ...) give title, subject, author, tags and comment from their core
    /// properties; other files give empty values. FileType names the file kind by its extension.
    /// </summary>
    public class CFileInfo
    {
        public string FileAuthor { get; private set; } = "";
        public string FileComment { get; private set; } = "";
        public string FileCopyright { get; private set; } = "";
        public string FileRating { get; private set; } = "";
        public string FileSubject { get; private set; } = "";
        public string FileTags { get; private set; } = "";
        public string FileTitle { get; private set; } = "";
        public string FileType { get; private set; } = "";

        public CFileInfo(string path)
        {
            string extension = LongPath.GetExtension(path).TrimStart('.');
            FileType = extension.Length == 0 ? "File" : extension.ToUpperInvariant() + " File";
            try
            {
                using (FileStream stream = LongFile.OpenRead(path))
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    ZipArchiveEntry core = zip.GetEntry("docProps/core.xml");
                    if (core == null)
                    {
                        return;
                    }
                    XmlDocument doc = new XmlDocument();
                    using (Stream coreStream = core.Open())
                    {
                        doc.Load(coreStream);
                    }
                    foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                    {
                        switch (node.LocalName)
                        {
                            case "creator": FileAuthor = node.InnerText; break;
                            case "description": FileComment = node.InnerText; break;
                            case "subject": FileSubject = node.InnerText; break;
                            case "keywords": FileTags = node.InnerText; break;
                            case "title": FileTitle = node.InnerText; break;
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
                // Not a package: the file has no document properties to read.
            }
        }
    }
}
