// Stand-in for Obnevio.RepositoryAccess (the document repository client): its enumerations and exceptions.
using System;

namespace Obnevio.RepositoryAccess
{
    /// <summary>
    /// Kinds of repository entries.
    /// </summary>
    public enum EntryType
    {
        Folder = 0,
        Document = 1,
        Shortcut = 2,
        Volume = 3,
        SmartFolder = 4,
        ShortcutToFolder = 5
    }

    /// <summary>
    /// What Create and MoveTo do when the name is taken: the first four fail (error 9002), the others
    /// pick a free name "name (2)", "name (3)", ...
    /// </summary>
    public enum EntryNameOption
    {
        None,
        Fail,
        FailIfExists,
        NoRenaming,
        GenerateUniqueName,
        RenameIfExists,
        UsePatterns,
        autoNameNoExtension
    }

    /// <summary>
    /// Kinds of field values.
    /// </summary>
    public enum FieldType
    {
        DateTime,
        Blob,
        Date,
        ShortInteger,
        LongInteger,
        List,
        Number,
        String,
        Time
    }

    /// <summary>
    /// Kinds of entry locks.
    /// </summary>
    public enum LockType
    {
        Write,
        Exclusive,
        CheckOut,
        ExclusiveCkOut,
        OptimisticLock
    }

    /// <summary>
    /// What a lock covers.
    /// </summary>
    public enum LockExtent
    {
        EntireEntry
    }

    /// <summary>
    /// The parts of a page.
    /// </summary>
    public enum PagePart
    {
        Image,
        Text,
        WordLocation,
        WordLocationsRaw,
        WordLocationsTable,
        Annotation
    }

    /// <summary>
    /// How a page part is read back.
    /// </summary>
    public enum LocationDataFormat
    {
        RawBitmap
    }

    /// <summary>
    /// Rotations of a page image.
    /// </summary>
    public enum PageRotation
    {
        None = 0,
        Rotate90 = 90,
        Rotate180 = 180,
        Rotate270 = 270
    }

    /// <summary>
    /// Options of DeletePages.
    /// </summary>
    public enum PageDeletionOptions
    {
    }

    /// <summary>
    /// Options of Volume.EnumAll.
    /// </summary>
    public enum VolumeReaderOptions
    {
        RemoveUninitializedTape
    }

    /// <summary>
    /// Columns of a folder listing.
    /// </summary>
    public enum SystemColumn
    {
        Id,
        ParentPath,
        Name,
        Flags,
        EntryType,
        EntryFlags,
        CreateTime,
        ModifyTime,
        LinkType,
        CreateUserId,
        CreateUserName,
        TemplateId,
        TemplateName,
        AllowsSubEntries
    }

    /// <summary>
    /// Sort order of a folder listing.
    /// </summary>
    public enum SortDirection
    {
        Ascending
    }

    /// <summary>
    /// Which entries a folder listing shows.
    /// </summary>
    public enum EntryTypeFilter
    {
        Folder = 1
    }

    /// <summary>
    /// A repository error. Codes used here: 9001 not found, 9002 name taken, 9010 access denied,
    /// 9013 entry locked, 9020 bad argument.
    /// </summary>
    public class ObnevioRepositoryException : Exception
    {
        public ObnevioRepositoryException(string message) : this(message, 0)
        {
        }

        public ObnevioRepositoryException(int errorCode) : this("The repository refused the request (" + errorCode + ").", errorCode)
        {
        }

        public ObnevioRepositoryException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    /// <summary>
    /// A log-in or permission was refused.
    /// </summary>
    public class AccessDeniedException : ObnevioRepositoryException
    {
        public AccessDeniedException(int errorCode) : base("Access denied.", errorCode)
        {
        }
    }

    /// <summary>
    /// An entry or object was not found (9001).
    /// </summary>
    public class ObjectNotFoundException : ObnevioRepositoryException
    {
        public ObjectNotFoundException() : base("The object was not found.", 9001)
        {
        }

        public ObjectNotFoundException(string message) : base(message, 9001)
        {
        }
    }

    /// <summary>
    /// A cloud ticket or cloud session failed.
    /// </summary>
    public class CloudSessionException : ObnevioRepositoryException
    {
        public CloudSessionException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A field value that Save would not take.
    /// </summary>
    public class BadFieldValue
    {
        internal BadFieldValue(string objectName, string message, int errorCode)
        {
            ObjectName = objectName;
            Message = message;
            ErrorCode = errorCode;
        }

        public string ObjectName { get; }
        public string Message { get; }
        public int ErrorCode { get; }
    }

    /// <summary>
    /// Marks a repository session.
    /// </summary>
    public interface ISession
    {
    }
}
