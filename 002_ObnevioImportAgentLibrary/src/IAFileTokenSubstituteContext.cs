/*
 * Resolves path-building tokens for one file or folder: name, path, extension, dates, monitored
 * directory and subdirectory, document properties, user name and image metadata. The constructor
 * works out the subdirectory relative to the monitored directory and takes one time snapshot, so
 * every date and time token from one instance reports the same moment. Document properties and
 * image metadata are loaded on the first token that needs them and cached in _cFileInfo and
 * _imageInfo. Image loading tries System.Drawing first, then a bitmap decoder for known image
 * extensions. A failed image load makes image tokens return an empty string and marks the cache so
 * later image tokens fail at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Obnevio.Imaging;
using System.Windows.Media.Imaging;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// File Token Substitute Context for Import Agent
    /// In addition to resolving all of the directory tokens, this context can also resolve tokens like File Name, File Extension and File Date
    /// </summary>
    public sealed class IAFileTokenSubstituteContext : IIATokenSubstituteContext
    {
        #region Private Fields
        /// <summary>
        /// Stored exactly as passed in and returned unchanged for both monitored-directory token
        /// types.
        /// </summary>
        private string _monitorDirectory;
        /// <summary>
        /// Folder of the file, or the directory itself, relative to the monitored directory, with
        /// leading separators trimmed; set once in the constructor.
        /// </summary>
        private string _subdirectory;
        /// <summary>
        /// The file or directory whose name, path, dates and contents feed every file-based token.
        /// </summary>
        private LongFileSystemInfo _fileSystemInfo;
        /// <summary>
        /// Captured once in the constructor so Date, Time and DateTime agree with each other no
        /// matter when or how often they are requested.
        /// </summary>
        private DateTime _now;
        /// <summary>
        /// Document property reader; null until the first document token, then created once by
        /// InitializeCFileInfo and reused.
        /// </summary>
        private CFileInfo _cFileInfo;
        /// <summary>
        /// Optional; the Username token returns it as stored, null included.
        /// </summary>
        private string _username;
        /// <summary>
        /// Image metadata cache; null until the first image token, then holds what was read, or
        /// NotImage = true, which makes InitializeImageInfo throw for every later image token.
        /// </summary>
        private ImageInfo _imageInfo;
        #endregion Private Fields

        #region Private Classes and Enums

        /// <summary>
        /// Class used to cache information about the image being processed, to avoid opening a file through GDI+ / Leadtools more than once
        /// </summary>
        private class ImageInfo
        {
            #region Public Fields

            public string Dimensions { get; set; } // 1287 x 1926
            public Nullable<int> Width { get; set; } // width
            public Nullable<int> Height { get; set; }   // height
            public string EquipMaker { get; set; }   // EXIF tag value
            public string EquipModel { get; set; } // EXIF tag value
            /// <summary>
            /// Stays at the default DateTime (zero ticks) when no original-date tag parsed; the
            /// TakenDate token turns that into null.
            /// </summary>
            public DateTime TakenDate { get; set; }   // EXIF tag value
            /// <summary>
            /// Length of the file in bytes, not a pixel count; both ImageSize and OriginImageSize
            /// tokens return it.
            /// </summary>
            public Nullable<long> ImageSize { get; set; } // image size
            public string Artist { get; set; } // EXIF tag value
            public string ImageType { get; set; } // TIF, PNG, etc
            /// <summary>
            /// Reset to false when the cache is created; set to true only by the catch blocks in
            /// GetIATokenValue after a load fails.
            /// </summary>
            public bool NotImage { get; set; }
            public Nullable<int> BitDepth { get; set; } // pixel format size
            /// <summary>
            /// Reference strings come straight from the EXIF ASCII tags (N or S, E or W); the
            /// coordinate strings are degree, minute and second text built by GetLoc.
            /// </summary>
            public string GpsLatitudeRef { get; set; } // Gps Latitude Reference
            public string GpsLongitude { get; set; } // Gps Longitude
            public string GpsLongitudeRef { get; set; } // Gps Longitude Reference
            public string GpsLatitude { get; set; } // Gps Latitude

            #endregion Public Fields
        }

        /// <summary>
        /// EXIF property ids used to read various metadata
        /// </summary>
        private enum ImageProperties
        {
            /// <summary>
            ///  Latitude Reference
            /// </summary>
            GpsLatitudeRef = 1,
            /// <summary>
            /// Latitude
            /// </summary>
            GpsLatitude = 2,
            /// <summary>
            ///  GPS Longitude Reference
            /// </summary>
            GpsLongitudeRef = 3,
            /// <summary>
            /// Longitude
            /// </summary>
            GpsLongitude = 4,
            /// <summary>
            /// Equip Maker
            /// </summary>
            EquipMaker = 0x10f,
            /// <summary>
            /// Equip Modle
            /// </summary>
            EquipModel = 0x110,
            /// <summary>
            /// Artist
            /// </summary>
            Artist = 0x13b,
            /// <summary>
            ///  date/time original
            /// </summary>
            ExifDTOrig = 0x9003,
        }

        #endregion Private Classes and Enums

        #region Public Constructor

        /// <summary>
        /// Default constructor for file substitute context
        /// If the file is not in the monitor directory structure, subdirectory will be resolved to empty
        /// </summary>
        /// <param name="monitorDirectory"></param>
        /// <param name="fileSystemInfo"></param>
        public IAFileTokenSubstituteContext(string monitorDirectory, LongFileSystemInfo fileSystemInfo, string username = null)
        {
            // Kept as passed in; the normalized form below is used only for prefix comparison.
            _monitorDirectory = monitorDirectory;
            // The directory info supplies a full path, so relative or differently written monitor
            // paths compare against the file's full path.
            LongDirectoryInfo monitorDirectoryInfo = new LongDirectoryInfo(monitorDirectory);
            _fileSystemInfo = fileSystemInfo;
            _username = username;

            // Case-insensitive textual prefix test; a subdirectory is worked out only when the
            // file's path begins with the monitored directory's path.
            if (fileSystemInfo.FullName.StartsWith(monitorDirectoryInfo.FullName, StringComparison.InvariantCultureIgnoreCase))
            {
                string fullDirectoryName = null;
                // For a directory the base is the directory itself; for a file it is the parent
                // folder, so the file name never ends up in the subdirectory.
                if ((fileSystemInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    fullDirectoryName = fileSystemInfo.FullName;
                }
                else
                {
                    // Parent folder of the file, e.g. C:\In\a\b for C:\In\a\b\x.txt.
                    fullDirectoryName = LongPath.GetDirectoryName(fileSystemInfo.FullName);
                }

                // Checked again because the parent folder can be shorter than the monitor path
                // even when the file's own path matched, e.g. monitor C:\In and file C:\Inbox.txt,
                // whose folder is C:\.
                if (fullDirectoryName.StartsWith(monitorDirectoryInfo.FullName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Example: monitor C:\In and folder C:\In\a\b give "\a\b", trimmed below to
                    // "a\b"; a file directly in C:\In gives "" after trimming.
                    _subdirectory = fullDirectoryName.Substring(monitorDirectoryInfo.FullName.Length);
                    // Both separator kinds are trimmed so the result can be appended to another
                    // path without a leading slash.
                    _subdirectory = _subdirectory.TrimStart('\\', '/');
                }
                else
                {
                    // A file whose folder lies outside the monitored directory gets an empty
                    // subdirectory.
                    _subdirectory = "";
                }
            }

            // Snapshot read later by the Date, Time and DateTime tokens.
            _now = DateTime.Now;
        }

        #endregion Public Constructor

        #region IIATokenSubstituteContext Members

        /// <summary>
        /// File based tokens are resolved: File Name, File Path, Exenstion, File Create Date, File Modify Date, File Data tokens, 
        /// Username, Image Width, Image Height, Equipe Make and Model, Image Taken Date, Image Size, Artist
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool GetIATokenValue(Token.Type type, out object value)
        {
            // Each recognized token sets value and returns true, even when that value is empty or
            // null; only unrecognized tokens return false, which lets a cascading context move on
            // to its next context.
            switch (type)
            {
                case Token.Type.Filename:
                    {
                        // Drops only the last extension: "report.v2.pdf" gives "report.v2";
                        // ".gitignore" gives "" because the dot sits at index 0; a name with no
                        // dot is returned whole.
                        string filename = _fileSystemInfo.Name;
                        int index = filename.LastIndexOf(".");
                        if (index >= 0)
                        {
                            value = filename.Substring(0, index);
                        }
                        else
                        {
                            value = filename;
                        }
                    }
                    return true;
                case Token.Type.FilePath:
                    // make sure the "\\" path portion isn't removed
                    {
                        string fileFullPath = _fileSystemInfo.FullName;
                        // Removes everything up to and including the first colon: "C:\In\a.txt"
                        // gives "\In\a.txt".
                        int index = fileFullPath.IndexOf(":");
                        if (index > -1 && index + 1 < fileFullPath.Length)
                        {
                            value = fileFullPath.Substring(index + 1);
                        }
                        else if (fileFullPath.Length > 2 && fileFullPath.Substring(0, 2) == "\\\\")
                        {
                            // A path with no colon that starts with two backslashes loses them:
                            // "\\srv\share\a.txt" gives "srv\share\a.txt".
                            value = fileFullPath.Substring(2);
                        }
                        else
                        {
                            // should not happen
                            value = _fileSystemInfo.FullName;
                        }

                        return true;
                    }
                case Token.Type.Extension:
                    {
                        // The extension property includes the leading dot; it is stripped below,
                        // so ".pdf" gives "pdf".
                        string extension = _fileSystemInfo.Extension;
                        if (!string.IsNullOrEmpty(extension))
                        {
                            value = extension.Substring(1, _fileSystemInfo.Extension.Length - 1);
                        }
                        else
                        {
                            // Files without an extension get an empty string, never null.
                            value = string.Empty;
                        }

                        return true;
                    }
                case Token.Type.Date:
                    // Date part of the snapshot with the time set to midnight.
                    value = new DateTime(_now.Year, _now.Month, _now.Day);
                    return true;
                case Token.Type.Time:
                    // Time of the snapshot to whole seconds; fractions are dropped.
                    value = new Obnevio.RepositoryAccess.Common.TimeOfDay(_now.Hour, _now.Minute, _now.Second);
                    return true;
                case Token.Type.DateTime:
                    value = _now;
                    return true;
                case Token.Type.MonitoredDirectory:
                case Token.Type.LegacyMonitoredDirectory:
                    value = _monitorDirectory;
                    return true;
                case Token.Type.Subdirectory:
                    // Computed in the constructor; see the subdirectory trace there.
                    value = _subdirectory;
                    return true;
                case Token.Type.FileCreateDate:
                    // Creation time in local time as reported by the file system info.
                    value = _fileSystemInfo.CreationTime;
                    return true;

                case Token.Type.FileModifiedDate:
                    value = _fileSystemInfo.LastWriteTime;
                    return true;
                case Token.Type.DocumentAuthor:
                    // Each document-property case calls InitializeCFileInfo first, so the first
                    // such token creates the reader and later ones reuse it; values pass through
                    // as the reader returns them.
                    InitializeCFileInfo();
                    value = _cFileInfo.FileAuthor;
                    return true;
                case Token.Type.DocumentComment:
                    InitializeCFileInfo();
                    value = _cFileInfo.FileComment;
                    return true;
                case Token.Type.DocumentCopyright:
                    InitializeCFileInfo();
                    value = _cFileInfo.FileCopyright;
                    return true;
                case Token.Type.DocumentRating:
                    InitializeCFileInfo();
                    value = _cFileInfo.FileRating;
                    return true;
                case Token.Type.DocumentSubject:
                    InitializeCFileInfo();
                    value = _cFileInfo.FileSubject;
                    return true;
                case Token.Type.DocumentTags:
                    InitializeCFileInfo();
                    value = _cFileInfo.FileTags;
                    return true;
                case Token.Type.DocumentTitle:
                    InitializeCFileInfo();
                    value = _cFileInfo.FileTitle;
                    return true;
                case Token.Type.DocumentType:
                    InitializeCFileInfo();
                    value = _cFileInfo.FileType;
                    return true;

                // user credentials
                case Token.Type.Username:
                    // Returned as given to the constructor, possibly null.
                    value = _username;
                    return true;

                // image related
                case Token.Type.Dimensions:
                    {
                        // Each image case follows the same pattern: load or reuse the cache,
                        // return one field, and on any exception mark NotImage and return "". A
                        // non-image file therefore yields "" for every image token without being
                        // reopened.
                        try
                        {
                            InitializeImageInfo();
                            value = _imageInfo.Dimensions;
                        }
                        catch
                        {
                            _imageInfo.NotImage = true;
                            value = "";
                        }

                        return true;
                    }
                case Token.Type.Width:
                    {
                        try
                        {
                            InitializeImageInfo();
                            // Width is nullable; if the load left it unset the token returns null,
                            // not "".
                            value = _imageInfo.Width;
                        }
                        catch
                        {
                            _imageInfo.NotImage = true;
                            value = "";
                        }

                        return true;
                    }
                case Token.Type.Height:
                    {
                        try
                        {
                            InitializeImageInfo();
                            value = _imageInfo.Height;
                        }
                        catch
                        {
                            _imageInfo.NotImage = true;
                            value = "";
                        }

                        return true;
                    }
                case Token.Type.EquipModel:
                    {
                        try
                        {
                            InitializeImageInfo();
                            // Null strings are turned into "" so text tokens never return null
                            // after a successful load.
                            value = _imageInfo.EquipModel == null ? "" : _imageInfo.EquipModel;
                        }
                        catch
                        {
                            _imageInfo.NotImage = true;
                            value = "";
                        }

                        return true;
                    }
                case Token.Type.EquipMaker:
                    {
                        try
                        {
                            InitializeImageInfo();
                            value = _imageInfo.EquipMaker == null ? "" : _imageInfo.EquipMaker;
                        }
                        catch
                        {
                            _imageInfo.NotImage = true;
                            value = "";
                        }

                        return true;
                    }
                case Token.Type.TakenDate:
                    {
                        try
                        {
                            InitializeImageInfo();
                            // Zero ticks means no parsable original-date tag was found; null is
                            // returned instead of the minimum DateTime.
                            if (_imageInfo.TakenDate.Ticks == 0)
                            {
                                value = null;
                            }
                            else
                            {
                                value = _imageInfo.TakenDate;
                            }
                        }
                        catch
                        {
                            _imageInfo.NotImage = true;
                            value = "";
                        }

                        return true;
                    }
                case Token.Type.OriginImageSize:
                    {
                        try
                        {
                            InitializeImageInfo();
                            // Same value as the ImageSize token: the file's length in bytes.
                            value = _imageInfo.ImageSize;
                        }
                        catch
                        {
                            _imageInfo.NotImage = true;
                            value = "";
                        }

                        return true;
                    }
                case Token.Type.ImageSize:
                    {
                        try
                        {
                            InitializeImageInfo();
                            value = _imageInfo.ImageSize;
                        }
                        catch
                        {
                            _imageInfo.NotImage = true;
                            value = "";
                        }
                        return true;
                    }
                case Token.Type.Artist:
                    {
                        try
                        {
                            InitializeImageInfo();
                            value = _imageInfo.Artist == null ? "" : _imageInfo.Artist;
                        }
                        catch
                        {
                            _imageInfo.NotImage = true;
                            value = "";
                        }

                        return true;
                    }
                case Token.Type.ImageType:
                    {
                        try
                        {
                            InitializeImageInfo();
                            value = _imageInfo.ImageType == null ? "" : _imageInfo.ImageType;
                        }
                        catch
                        {
                            _imageInfo.NotImage = true;
                            value = "";
                        }

                        return true;
                    }
                case Token.Type.OriginImageType:
                    {
                        try
                        {
                            InitializeImageInfo();
                            // Same value as the ImageType token: the codec name from the decoder's
                            // first frame.
                            value = _imageInfo.ImageType == null ? "" : _imageInfo.ImageType;
                        }
                        catch
                        {
                            _imageInfo.NotImage = true;
                            value = "";
                        }

                        return true;
                    }
                case Token.Type.BitDepth:
                    {
                        try
                        {
                            InitializeImageInfo();
                            // Bits per pixel, e.g. 24 for a 24-bit RGB image, or null if never
                            // set.
                            value = _imageInfo.BitDepth;
                        }
                        catch
                        {
                            _imageInfo.NotImage = true;
                            value = "";
                        }

                        return true;
                    }
                case Token.Type.ImageGps:
                    {
                        try
                        {
                            InitializeImageInfo();
                            // Only latitude is checked; a missing reference or longitude is
                            // concatenated as empty. Example: "47°36′22.5″" + "N" + "," +
                            // "122°19′55″" + "W".
                            if (_imageInfo.GpsLatitude != null)
                            {
                                value = _imageInfo.GpsLatitude + _imageInfo.GpsLatitudeRef + "," + _imageInfo.GpsLongitude + _imageInfo.GpsLongitudeRef;
                            }
                            else
                            {
                                value = "";
                            }
                        }
                        catch
                        {
                            _imageInfo.NotImage = true;
                            value = "";
                        }

                        return true;
                    }
                default:
                    // Tokens this context does not know leave value null and report failure.
                    value = null;
                    return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the document properties using OLE
        /// </summary>
        private void InitializeCFileInfo()
        {
            // The reader is built at most once per context; later document tokens return here at
            // once.
            if (_cFileInfo != null)
            {
                return;
            }

            // Built from the full path of the file this context describes.
            _cFileInfo = new CFileInfo(_fileSystemInfo.FullName);
        }

        /// <summary>
        /// Verifies that the file is an image file by the file extension.
        /// </summary>
        /// <param name="fi"></param>
        /// <returns></returns>
        private static bool IsImageFile(LongFileInfo fi)
        {
            // Extension whitelist that decides whether the bitmap decoder is tried after
            // System.Drawing fails to load the file.
            StringCollection imageTypes = new StringCollection();
            imageTypes.Add("tiff");
            imageTypes.Add("jpeg");
            imageTypes.Add("tif");
            imageTypes.Add("bmp");
            imageTypes.Add("jpg");
            imageTypes.Add("gif");
            imageTypes.Add("pcx");
            imageTypes.Add("png");
            imageTypes.Add("pcx");
            imageTypes.Add("jfif");

            string fileExt = fi.Extension;
            fileExt = fileExt.ToLower();
            // The check runs on the lowercased extension: ".JPG" becomes "jpg" and matches; an
            // empty extension skips the loop.
            if (fileExt != null &&
                fileExt.Length > 0 &&
                fileExt[0] == '.')
            {
                fileExt = fileExt.Remove(0, 1);
                foreach (string imageType in imageTypes)
                {
                    if (imageType.ToLower().CompareTo(fileExt) == 0)
                    {
                        return true;
                    }
                }
            }

            // No extension or an unlisted one gives false, and InitializeImageInfo then throws
            // FileFormatException.
            return false;
        }

        /// <summary>
        /// Converts the GPS latitude or longitude to a string in LLL°MM′SS″ format.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private string GetLoc(byte[] bytes)
        {
            // EXIF GPS coordinates are three rationals (degrees, minutes, seconds) of 8 bytes
            // each: a 4-byte numerator then a 4-byte denominator, read here as signed 32-bit
            // integers.
            int len = bytes.Length;
            // Rounds up, so a trailing partial chunk gets a slot that stays 0.
            double[] vals = new double[(len % 8 == 0) ? len / 8 : len / 8 + 1];
            for (int i = 0; i <= len - 8; i += 8)
            {
                // Example: 47/1, 36/1, 225/10 give 47, 36 and 22.5; a zero denominator gives
                // infinity or NaN as a double, not an exception.
                vals[i / 8] = (double)BitConverter.ToInt32(bytes, i) / (double)BitConverter.ToInt32(bytes, i + 4);
            }

            // Degrees, minutes and seconds are printed with the current culture's number format,
            // e.g. "47°36′22.5″".
            return vals[0].ToString() + "°" + vals[1].ToString() + "′" + vals[2].ToString() + "″";
        }

        /// <summary>
        /// Converts the propItem.Value (which is in byte[] form) to string form and removes null terminating character.
        /// </summary>
        /// <param name="propItem"></param>
        /// <returns></returns>
        private string GetInfoStr(PropertyItem propItem)
        {
            // EXIF ASCII values end in a NUL byte; only values longer than one byte whose last
            // byte is zero are decoded, without the terminator. Anything else returns "". Example:
            // 'C','a','m',0 with Len 4 gives "Cam".
            if (propItem.Len > 1 && propItem.Value[propItem.Len - 1] == 0)
            {
                byte[] infoBytes = new byte[propItem.Len - 1];
                Array.Copy(propItem.Value, infoBytes, propItem.Len - 1);
                // ASCII decoding turns bytes above 127 into '?'.
                return System.Text.Encoding.ASCII.GetString(infoBytes);
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Initializes image metaData
        /// </summary>
        private void InitializeImageInfo()
        {
            // A cache from an earlier call is reused; if that call ended with NotImage set,
            // throwing again sends the caller straight to its catch, which returns "".
            if (_imageInfo != null)
            {
                if (_imageInfo.NotImage)
                {
                    throw new FileFormatException();
                }
                return;
            }
            // Assigned before the try so the object exists even when loading throws, letting the
            // caller's catch set NotImage on it.
            _imageInfo = new ImageInfo();
            _imageInfo.NotImage = false;

            try
            {
                // Supplies the file length for ImageSize.
                LongFileInfo fileInfo = new LongFileInfo(_fileSystemInfo.FullName);
                // Jpeg, Tiff, bmp, png and gif files which could be rendered by DotNet
                using (Image image = Image.FromFile(_fileSystemInfo.FullName))
                {
                    // Bits per pixel of the decoded pixel format.
                    _imageInfo.BitDepth = Image.GetPixelFormatSize(image.PixelFormat);
                    _imageInfo.ImageSize = fileInfo.Length;


                    // Metadata items read once and scanned below; each ID matches at most one
                    // branch, and a repeated ID overwrites the earlier value.
                    PropertyItem[] propItems = image.PropertyItems;

                    _imageInfo.Width = image.Width;
                    _imageInfo.Height = image.Height;

                    if (propItems != null)
                    {
                        foreach (PropertyItem item in propItems)
                        {
                            if (item.Id == (int)ImageProperties.EquipModel)
                            {
                                _imageInfo.EquipModel = GetInfoStr(item);
                            }
                            else if (item.Id == (int)ImageProperties.EquipMaker)
                            {
                                _imageInfo.EquipMaker = GetInfoStr(item);
                            }
                            else if (item.Id == (int)ImageProperties.Artist)
                            {
                                _imageInfo.Artist = GetInfoStr(item);
                            }
                            else if (item.Id == (int)ImageProperties.ExifDTOrig)
                            {
                                try
                                {
                                    // The EXIF original date uses colon-separated date parts, a
                                    // space, then the time; parse failures are swallowed, so
                                    // TakenDate stays at default and the token returns null.
                                    _imageInfo.TakenDate = DateTime.ParseExact(GetInfoStr(item), "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture);
                                }
                                catch { } // avoid invalid exif tag presents an exception
                            }
                            else if (item.Id == (int)ImageProperties.GpsLatitudeRef)
                            {
                                _imageInfo.GpsLatitudeRef = GetInfoStr(item);
                            }
                            else if (item.Id == (int)ImageProperties.GpsLatitude)
                            {
                                // GPS values are rationals and go through GetLoc, not GetInfoStr.
                                _imageInfo.GpsLatitude = GetLoc(item.Value);
                            }
                            else if (item.Id == (int)ImageProperties.GpsLongitudeRef)
                            {
                                _imageInfo.GpsLongitudeRef = GetInfoStr(item);
                            }
                            else if (item.Id == (int)ImageProperties.GpsLongitude)
                            {
                                _imageInfo.GpsLongitude = GetLoc(item.Value);
                            }
                        }
                    }

                    // Example: Width 1287 and Height 1926 give "1287", the resource delimiter,
                    // then "1926".
                    _imageInfo.Dimensions = _imageInfo.Width.ToString() + Resource.DimensionDelimiter + _imageInfo.Height.ToString();

                    // The file is opened a second time so the decoder can report the codec name;
                    // ImageType stays null when there are no frames.
                    using (FileStream inputStream = LongFile.OpenRead(_fileSystemInfo.FullName))
                    {
                        ReadOnlyCollection<LfiBitmapFrame> frames = new LfiBitmapDecoder(inputStream, BitmapCreateOptions.PreservePixelFormat).Frames;
                        if (frames.Count > 0)
                        {
                            _imageInfo.ImageType = Convert.ToString(frames[0].Codec);
                        }
                    }
                }
            }
            catch
            {
                // Reached when any step in the try throws, including the decoder after
                // System.Drawing succeeded; fields already set are kept and may be overwritten
                // below.
                LongFileInfo fileInfo = new LongFileInfo(_fileSystemInfo.FullName);

                // The fallback runs only for whitelisted extensions; if it throws too, the
                // exception reaches the token case, which marks NotImage.
                if (IsImageFile(fileInfo))
                {
                    // other format file which should use LeadTools toolkit
                    _imageInfo.ImageSize = fileInfo.Length;
                    using (FileStream inputStream = LongFile.OpenRead(_fileSystemInfo.FullName))
                    {
                        // Height, width, bit depth, codec and dimensions all come from the first
                        // frame; with no frames only ImageSize is set.
                        ReadOnlyCollection<LfiBitmapFrame> frames = new LfiBitmapDecoder(inputStream, BitmapCreateOptions.PreservePixelFormat).Frames;
                        if (frames.Count > 0)
                        {
                            _imageInfo.Height = frames[0].PixelHeight;
                            _imageInfo.Width = frames[0].PixelWidth;
                            _imageInfo.BitDepth = frames[0].Format.BitsPerPixel;
                            _imageInfo.ImageType = Convert.ToString(frames[0].Codec);
                            _imageInfo.Dimensions = _imageInfo.Width.ToString() + Resource.DimensionDelimiter + _imageInfo.Height.ToString();
                        }
                    }
                }
                else
                {
                    // A file with a non-image extension that System.Drawing could not load is
                    // reported as a format error, which the token cases turn into "".
                    throw new FileFormatException();
                }
            }
        }

        #endregion Private Methods
    }

}
