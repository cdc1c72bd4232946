// Stand-in for Obnevio.RepositoryAccess (the document repository client): briefcase import. The stand-in's briefcase
// is a ZIP archive: each folder in it becomes a repository folder, each file a document with that electronic file.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Obnevio.RepositoryAccess
{
    /// <summary>
    /// What a briefcase importer asks its caller for next.
    /// </summary>
    public enum BriefcaseRequestType
    {
        Write,
        Seek,
        Tell,
        MatchTemplates,
        Wait,
        Done
    }

    /// <summary>
    /// A template matching rule of a briefcase (the stand-in's briefcases carry none).
    /// </summary>
    public class TemplateMatchingRule
    {
    }

    /// <summary>
    /// A request of the importer.
    /// </summary>
    public class BriefcaseRequest
    {
        internal BriefcaseRequest(BriefcaseRequestType type)
        {
            RequestType = type;
        }

        public BriefcaseRequestType RequestType { get; }
        public int DataRequested { get; } = 65536;
        public SeekOrigin SeekOrigin { get; }
        public long SeekOffset { get; }
        public TemplateMatchingRule[] MatchTemplates { get; } = new TemplateMatchingRule[0];
    }

    /// <summary>
    /// Imports a briefcase the caller streams in through WriteData (an empty write ends it).
    /// </summary>
    public class BriefcaseImporter : IDisposable
    {
        private readonly Session _session;
        private readonly string _volume;
        private readonly MemoryStream _data = new MemoryStream();

        public BriefcaseImporter(Session session)
        {
            _session = session;
        }

        public BriefcaseImporter(FolderInfo destination, VolumeInfo volume, Session session) : this(session)
        {
            DestinationFolder = destination;
            _volume = volume.Name;
        }

        public FolderInfo DestinationFolder { get; set; }

        public BriefcaseRequest Import()
        {
            return new BriefcaseRequest(BriefcaseRequestType.Write);
        }

        public BriefcaseRequest WriteData(byte[] data, int count)
        {
            if (count > 0)
            {
                _data.Write(data, 0, count);
                return new BriefcaseRequest(BriefcaseRequestType.Write);
            }
            _data.Position = 0;
            using (ZipArchive archive = new ZipArchive(_data, ZipArchiveMode.Read, true))
            {
                foreach (ZipArchiveEntry item in archive.Entries.OrderBy(e => e.FullName))
                {
                    string[] names = item.FullName.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    FolderInfo folder = DestinationFolder;
                    for (int i = 0; i < names.Length - (item.Name.Length > 0 ? 1 : 0); i++)
                    {
                        folder = Entry.TryGetEntryInfo(folder, names[i], _session) as FolderInfo ?? NewFolder(folder, names[i]);
                    }
                    if (item.Name.Length > 0)
                    {
                        DocumentInfo document = new DocumentInfo(_session);
                        if (_volume == null)
                        {
                            document.Create(folder, Path.GetFileNameWithoutExtension(item.Name), EntryNameOption.RenameIfExists);
                        }
                        else
                        {
                            document.Create(folder, Path.GetFileNameWithoutExtension(item.Name), _volume, EntryNameOption.RenameIfExists);
                        }
                        using (Stream source = item.Open())
                        using (Stream target = File.Create(RepositoryStore.ElectronicFile(document)))
                        {
                            source.CopyTo(target);
                        }
                        document.Extension = Path.GetExtension(item.Name).TrimStart('.');
                    }
                }
            }
            return new BriefcaseRequest(BriefcaseRequestType.Done);
        }

        private FolderInfo NewFolder(FolderInfo parent, string name)
        {
            FolderInfo folder = new FolderInfo(_session);
            folder.Create(parent, name, EntryNameOption.Fail);
            return folder;
        }

        public BriefcaseRequest FinishedSeek()
        {
            return new BriefcaseRequest(BriefcaseRequestType.Write);
        }

        public BriefcaseRequest TellPosition(long position)
        {
            return new BriefcaseRequest(BriefcaseRequestType.Write);
        }

        public BriefcaseRequest FinishedMatchingTemplates()
        {
            return new BriefcaseRequest(BriefcaseRequestType.Write);
        }

        public BriefcaseRequest FinishedWait()
        {
            return new BriefcaseRequest(BriefcaseRequestType.Write);
        }

        public void Dispose()
        {
            _data.Dispose();
        }
    }
}
