// Stand-in for Obnevio.RepositoryAccess (the document repository client): documents, their pages (N.image, N.txt,
// N.loc, N.ann in the document's folder) and their electronic file ("electronic").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Obnevio.RepositoryAccess.Common;

namespace Obnevio.RepositoryAccess
{
    /// <summary>
    /// A document: pages, an electronic file and its state (version control, check-out).
    /// </summary>
    public class DocumentInfo : EntryInfo
    {
        public DocumentInfo(Session session) : base(session)
        {
        }

        public void Create(FolderInfo parent, string name, EntryNameOption option)
        {
            CreateIn(parent, name, EntryType.Document, option);
        }

        public void Create(FolderInfo parent, string name, string volumeName, EntryNameOption option)
        {
            VolumeInfo volume = Volume.GetInfo(volumeName, parent.Session);
            CreateIn(parent, name, EntryType.Document, option);
            SetAttr("volume", volume.Name);
        }

        public int PageCount
        {
            get { return int.TryParse(Attr("pages"), out int count) ? count : 0; }
        }

        public PageSet AllPages
        {
            get { return new PageRange(1, PageCount); }
        }

        public string Comment
        {
            get { return Attr("comment"); }
            set { SetAttr("comment", value); }
        }

        public string Extension
        {
            get { return Attr("extension"); }
            set { SetAttr("extension", value); }
        }

        public string MimeType
        {
            get { return Attr("mimeType"); }
            set { SetAttr("mimeType", value); }
        }

        public long ElecDocumentSize
        {
            get { return File.Exists(RepositoryStore.ElectronicFile(this)) ? new FileInfo(RepositoryStore.ElectronicFile(this)).Length : 0; }
        }

        public DateTime ElecDocumentLastModifiedUtc
        {
            get { return File.GetLastWriteTimeUtc(RepositoryStore.ElectronicFile(this)); }
            set
            {
                if (File.Exists(RepositoryStore.ElectronicFile(this)))
                {
                    File.SetLastWriteTimeUtc(RepositoryStore.ElectronicFile(this), value);
                }
            }
        }

        public void DeleteEdoc()
        {
            File.Delete(RepositoryStore.ElectronicFile(this));
            Meta.SetAttributeValue("mimeType", null);
            SetAttr("extension", null);
        }

        /// <summary>
        /// Inserts an empty page at a position (1 = first) and returns it.
        /// </summary>
        public PageInfo InsertPage(int position)
        {
            int count = PageCount;
            position = Math.Max(1, Math.Min(position, count + 1));
            for (int page = count; page >= position; page--)
            {
                MovePage(page, page + 1);
            }
            SetAttr("pages", count + 1);
            return new PageInfo(this, position);
        }

        public PageInfo GetPageInfo(int page)
        {
            if (page < 1 || page > PageCount)
            {
                throw new ObjectNotFoundException("The document has no page " + page + ".");
            }
            return new PageInfo(this, page);
        }

        public List<PageInfo> GetPageInfos()
        {
            return Enumerable.Range(1, PageCount).Select(p => new PageInfo(this, p)).ToList();
        }

        public void DeletePages(PageSet pages)
        {
            int count = PageCount;
            int kept = 0;
            for (int page = 1; page <= count; page++)
            {
                if (pages.Contains(page))
                {
                    foreach (PagePart part in PageParts)
                    {
                        File.Delete(RepositoryStore.PageFile(this, page, part));
                    }
                }
                else
                {
                    MovePage(page, ++kept);
                }
            }
            SetAttr("pages", kept);
        }

        public void DeletePages(PageSet pages, PageDeletionOptions options)
        {
            DeletePages(pages);
        }

        private static readonly PagePart[] PageParts = { PagePart.Image, PagePart.Text, PagePart.WordLocation, PagePart.Annotation };

        private void MovePage(int from, int to)
        {
            foreach (PagePart part in PageParts)
            {
                string source = RepositoryStore.PageFile(this, from, part);
                if (from != to && File.Exists(source))
                {
                    File.Move(source, RepositoryStore.PageFile(this, to, part));
                }
            }
        }

        /// <summary>
        /// Records that the text was indexed.
        /// </summary>
        public void Index()
        {
            SetAttr("indexed", DateTime.UtcNow.ToString("o"));
        }

        public bool IsUnderVersionControl
        {
            get { return Attr("version").Length > 0; }
        }

        public bool IsCheckedOut
        {
            get { return Attr("checkedOutBy").Length > 0; }
        }

        public void PutUnderVersionControl()
        {
            SetAttr("version", 1);
        }

        public void CheckOut()
        {
            if (IsCheckedOut && Attr("checkedOutBy") != Session.UserName)
            {
                throw new ObnevioRepositoryException("The document is checked out by " + Attr("checkedOutBy") + ".", 9013);
            }
            SetAttr("checkedOutBy", Session.UserName);
        }

        /// <summary>
        /// Ends the check-out as a new version.
        /// </summary>
        public void CheckIn()
        {
            Meta.SetAttributeValue("version", int.Parse(Attr("version")) + 1);
            SetAttr("checkedOutBy", null);
        }

        public void UndoCheckOut()
        {
            SetAttr("checkedOutBy", null);
        }
    }

    /// <summary>
    /// A set of page numbers.
    /// </summary>
    public class PageSet
    {
        private readonly SortedSet<int> _pages = new SortedSet<int>();

        public void AddPage(int page)
        {
            _pages.Add(page);
        }

        internal bool Contains(int page)
        {
            return _pages.Contains(page);
        }
    }

    /// <summary>
    /// The pages from one number to another.
    /// </summary>
    public class PageRange : PageSet
    {
        public PageRange(int first, int last)
        {
            for (int page = first; page <= last; page++)
            {
                AddPage(page);
            }
        }
    }

    /// <summary>
    /// One page of a document and its part files.
    /// </summary>
    public class PageInfo
    {
        private readonly DocumentInfo _document;
        private readonly int _page;

        internal PageInfo(DocumentInfo document, int page)
        {
            _document = document;
            _page = page;
        }

        public bool HasImage
        {
            get { return File.Exists(RepositoryStore.PageFile(_document, _page, PagePart.Image)); }
        }

        public bool HasText
        {
            get { return File.Exists(RepositoryStore.PageFile(_document, _page, PagePart.Text)); }
        }

        public Stream ReadPagePart(PagePart part, LocationDataFormat format)
        {
            return File.OpenRead(RepositoryStore.PageFile(_document, _page, part));
        }

        public Stream WritePagePart(PagePart part, int length)
        {
            return File.Create(RepositoryStore.PageFile(_document, _page, part));
        }

        public TextWriter WriteTextPagePart()
        {
            return new StreamWriter(RepositoryStore.PageFile(_document, _page, PagePart.Text), false, new UTF8Encoding(false));
        }

        public WordLocationsWriter WriteLocationsPagePart(int count)
        {
            return new WordLocationsWriter(RepositoryStore.PageFile(_document, _page, PagePart.WordLocation));
        }

        public void ClearPagePart(PagePart part)
        {
            File.Delete(RepositoryStore.PageFile(_document, _page, part));
        }
    }

    /// <summary>
    /// Writes the word locations of a page, a line "left top width height" for each word.
    /// </summary>
    public class WordLocationsWriter : IDisposable
    {
        private readonly StreamWriter _writer;

        internal WordLocationsWriter(string path)
        {
            _writer = new StreamWriter(path, false);
        }

        public void Write(LfRectangle rectangle)
        {
            _writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", rectangle.Left, rectangle.Top, rectangle.Width, rectangle.Height));
        }

        public void Dispose()
        {
            _writer.Dispose();
        }
    }
}
