using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Obnevio.Imaging;
using System.Windows.Media.Imaging;
using Obnevio.ImportAgent.Logging;
using static Obnevio.ImportAgent.Library.Resources;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// 
    /// This token substitute context is specifically designed for resolving tokens present in the options screen when
    /// %(LF.ImageType) and %(LF.ImageSize) are of these converted image format.
    /// 
    /// For example,
    /// %(MonitoredDirectory)\%(LF.ImageType)\%(Filename).%(Extension), 
    /// user will want to subdivide files by it's image type (PNG, JPG, JPX, GIF, TIFF) to separate image folder.
    /// 
    /// For another example,
    /// %(ImagePath)\%(LF.ImageType)\%(LF.ImageSize)\%(Filename).%(Extension)
    /// user will want to subdivide files by it's image type (PNG, JPG, JPX, GIF, TIFF) and size which range between 0-100KB, 100K-1M, 1M-...
    /// 
    /// For other tokens (@PageNumber, @DocID, @TotalPages, @Type, @GUID, @SourceDoc, @SourcePage), Import Agent will use IADispatchTokenSubstituteContext as token substitute context.  
    /// This context can be initialized with  $token substitute contexts, which will be searched in order to find a token value.  $token won't be resolved in the option screen.
    /// 
    /// For the case that the $token is needed to resolve and the file will be converted by the converter module, please use IACascadeTokenSubstituteContext as token substitute context.  
    /// 
    /// </summary>
    public class IANewImageTokenSubstituteContext : IIATokenSubstituteContext
    {
        #region Private Fields

        private LongFileSystemInfo _fileSystemInfo;
        private ImageInfo _imageInfo;

        #endregion Private Fields

        #region Private Classes and Enums

        /// <summary>
        /// Class used to cache information about the image being processed, so that Import Agent will avoid to open a file through Leadtools twice in GetIATokenValue()
        /// </summary>
        private class ImageInfo
        {
            public Nullable<long> ImageSize { get; set; } // image size
            public string ImageType { get; set; } // TIF, PNG, etc
        }

        #endregion Private Classes and Enums

        #region Public Constructor

        /// <summary>
        /// Constructor for the image token substitute context.  
        /// This token substitute context will resolve %(LF.ImageType) and %(LF.ImageSize)
        /// </summary>
        /// <param name="fileSystemInfo"></param>
        public IANewImageTokenSubstituteContext(LongFileSystemInfo fileSystemInfo)
        {
            _fileSystemInfo = fileSystemInfo;
            // Image data is read eagerly at construction, so the file must exist and be readable
            // when the context is created.
            InitializeImageInfo();
        }

        #endregion Public Constructor

        #region IIATokenSubstituteContext Members

        /// <summary>
        /// This function is used to convert %(LF.ImageType) and $(LF.ImageSize).
        /// By reading Imporot Agent options xml file, this function will be called on Import Agent intialization step and OK button process on the setting forms.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool GetIATokenValue(Token.Type type, out object value)
        {
            switch (type)
            {
                case Token.Type.ImageType:
                    {
                        // A null codec name is reported as an empty string so it can be used in a
                        // path.
                        value = _imageInfo.ImageType == null ? "" : _imageInfo.ImageType;
                        return true;
                    }
                case Token.Type.ImageSize:
                    {
                        value = _imageInfo.ImageSize;
                        return true;
                    }
                default:
                    value = null;
                    return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes this token substitute context.
        /// </summary>
        private void InitializeImageInfo()
        {
            try
            {

                _imageInfo = new ImageInfo();

                LongFileInfo fileInfo = new LongFileInfo(_fileSystemInfo.FullName);
                _imageInfo.ImageSize = fileInfo.Length;

                using (FileStream inputStream = LongFile.OpenRead(_fileSystemInfo.FullName))
                {
                    ReadOnlyCollection<LfiBitmapFrame> frames = new LfiBitmapDecoder(inputStream, BitmapCreateOptions.PreservePixelFormat).Frames;
                    if (frames.Count > 0)
                    {
                        _imageInfo.ImageType = Convert.ToString(frames[0].Codec);
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the error is logged and construction still succeeds; ImageType then
                // resolves to "" and ImageSize may be null.
                LfIALogWrapper.TokenResolveError(string.Format(
                    Resources.ResMan.GetString("ErrorInitializeImageInfo"), _fileSystemInfo.FullName, e.Message));
            }

        }

        #endregion Private Methods
    }

}
