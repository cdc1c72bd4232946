/*
 * Imports one monitored image file into the repository as the pages of a document, either by
 * creating a new document or by updating an existing one according to the profile's
 * document-handling mode. ImportFile first renders the file's first frame to a temporary image, so
 * that field and tag tokens can read it. It then finds or creates the target document and hands it
 * to the create or merge routine. Both routines use OCRImportImageFile to add one page per frame,
 * with optional inline OCR, text and word locations, and then write field values. Temporary page
 * files are deleted in finally blocks, and a document created during a failed import is deleted
 * again before the exception is rethrown.
 */
using Obnevio.Imaging;
using Obnevio.ImportAgent.Library;
using static Obnevio.ImportAgent.Library.Resources;
using Obnevio.ImportAgent.Logging;
using Obnevio.RepositoryAccess;
using Obnevio.RepositoryAccess.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using PageInfo = Obnevio.RepositoryAccess.PageInfo;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Runs the import of a single image file for one profile. The base class supplies the profile,
    /// the settings provider, the file, the token context and the token resolver that the methods
    /// here read through fields beginning with an underscore.
    /// </summary>
    public sealed class ExecuteProfileImageFile : ExecuteProfileFile
    {
        public ExecuteProfileImageFile(ExecuteProfile eProfile, Profile profile, ISettingProvider settingProvider, LongFileInfo file)
            : base(eProfile, profile, settingProvider, file)
        { }

        /// <summary>
        /// Returns false only when no repository session can be obtained, and in that case it does
        /// nothing else. Every other failure is thrown to the caller after any document created in
        /// this call has been deleted. On success it returns true.
        /// </summary>
        public override bool ImportFile(ExecutionContext context)
        {
            // The session also reports whether indexing is wanted. That flag is passed down to
            // ImportImageOrTextToPage, which calls Index on the document after its pages are
            // added.
            if (!_eProfile.TryGetSession(_profile, out var nativeSession, out bool bIndexText))
            {
                return false;
            }

            IIATokenSubstituteContext tiFile = _tokenSubstituteContext;
            LongFileInfo fi = _file;
            Profile pr = _profile;
            DocumentInfo LFDoc = null;
            // The document name is resolved against the file's own token context. The folder name
            // and the field values are resolved later against the wider context that includes the
            // first page.
            string strDocName = GetDocName(pr, tiFile);
            // Tracks whether this call made the document. The catch block deletes a document only
            // when this flag is set, so an existing document that fails partway is never removed.
            bool bLFDocCreatedHere = false;
            // Page-level OCR is requested only when the profile enables both fast text generation
            // and image OCR. Whether it runs inline per page or later through the DCC job manager
            // is decided by the UseDccOcr setting.
            bool bOCRImages = pr.bFastGenerateText && pr.bOCRImages;
            string firstPagePath = "";
            try
            {
                // get first page from Image File
                DocumentInfo di = new DocumentInfo(nativeSession);
                // The DocumentInfo here is used only to reach the session's imaging settings, and
                // the result is a temporary file path. If conversion fails, the error is logged
                // and the temp file removed, but the path is still returned; the finally block
                // checks that it exists before deleting it.
                firstPagePath = GetFirstConvertedImage(di, LongPath.GetLongPath(fi.FullName));

                LongFileInfo firstPage = new LongFileInfo(firstPagePath);
                // Combines the new-image, file and this object's token contexts, so folder and
                // field templates can refer to the converted first page, to the source file
                // relative to the monitored directory, and to the general tokens.
                IIATokenSubstituteContext tiFirstPage = new IACascadeTokenSubstituteContext(new IIATokenSubstituteContext[]
                {
                    new IANewImageTokenSubstituteContext(firstPage),        // {nim:} tokens
                    new IAFileTokenSubstituteContext(pr.strMonitoredDirectory, fi),          // {file:} tokens
                    this                                                    // most {} tokens
                });
                // get folder on LF server
                string strLfFolder = GetFolderName(nativeSession, pr, tiFirstPage);

                // In Create mode any existing document is ignored and a new one is always made,
                // since LFDoc stays null and the creation branch below runs.
                if (pr.nDocHandling != DocHandling.Create)
                # region Get existing LF Doc
                {
                    LFDoc = GetExistingDocument(nativeSession, strLfFolder, strDocName, tiFirstPage);
                    if (LFDoc != null)
                    {
                        // title page is the only page in LFDoc, replace the page instead of creat a new document.
                        if ((int)pr.nDocHandling == (int)DocHandling.OverwriteIfHasElecDocOnly
                            || (int)pr.nDocHandling == (int)DocHandling.OverwriteLatestVersionIfHasElecDocOnly
                            || (int)pr.nDocHandling == (int)DocHandling.OverwriteAllVersionsIfHasElecDocOnly)
                        {
                            // For the three overwrite-if-electronic modes, an existing document
                            // that carries an electronic part is released and set to null. The
                            // code below then creates a new document instead of changing that one.
                            if (LFDoc.ElecDocumentSize > 0)
                            {
                                LFDoc.Dispose();
                                LFDoc = null;
                            }
                        }
                    }
                }
                # endregion

                if (LFDoc == null)
                {
                    // A page number of -1 makes the pages be appended after the last existing
                    // page. The new document starts empty, so the frames become pages 1, 2 and so
                    // on.
                    LFDoc = CreateDocumentAndImportImageOrTextToPage(nativeSession, strLfFolder, strDocName, pr, tiFile, context, -1, fi, bOCRImages, bIndexText: bIndexText, firstPagePath);
                    bLFDocCreatedHere = true;
                }
                else
                {
                    // mark document has update by Import Agent
                    LFDoc.Comment = ResMan.GetString("ImportAgent");
                    LFDoc.Save();

                    switch (pr.nDocHandling)
                    {
                        case DocHandling.AbortImport:
                            throw new Exception(ResMan.GetString("DocAlreadyExists"));
                        case DocHandling.InsertPagesFirst:
                        case DocHandling.OverwriteLatestVersionIfHasElecDocOnly:
                            // Each modifying case checks the document out before calling
                            // CheckEntryVersionControl and changing pages or fields. The lock is
                            // also what lets the finally block dispose the document.
                            LFDoc.LockWithCheck(LockType.CheckOut);
                            CheckEntryVersionControl(LFDoc, pr.bNewVersion);
                            // A page number of 0 means OCRImportImageFile inserts the frames at
                            // positions 1, 2 and so on, so they are placed before the existing
                            // pages rather than after them.
                            MergeDocumentPropertiesAndImportImageOrTextToPage(LFDoc, pr, tiFile, context, 0,
                                fi, bOCRImages, bIndexText,
                                DocHandling.InsertPagesFirst, firstPagePath);
                            break;
                        case DocHandling.MergePages:
                        case DocHandling.OverwriteIfHasElecDocOnly:
                            LFDoc.LockWithCheck(LockType.CheckOut);
                            CheckEntryVersionControl(LFDoc, pr.bNewVersion);
                            MergeDocumentPropertiesAndImportImageOrTextToPage(LFDoc, pr, tiFile, context, nPage: -1,
                                fi, bOCRImages, bIndexText,
                                DocHandling.MergePages, firstPagePath);
                            break;
                        case DocHandling.OverwriteAllVersionsIfHasElecDocOnly:
                            LFDoc.LockWithCheck(LockType.CheckOut);
                            CheckEntryVersionControl(LFDoc, pr.bNewVersion);
                            MergeDocumentPropertiesAndImportImageOrTextToPage(LFDoc, pr, tiFile, context, nPage: -1,
                                fi, bOCRImages, bIndexText,
                                DocHandling.OverwriteAllVersionsIfHasElecDocOnly, firstPagePath);
                            break;
                        case DocHandling.DeleteDocAndCreateNew:
                            LFDoc.LockWithCheck(LockType.CheckOut);
                            // With new versions enabled the entry is kept: its pages are deleted
                            // and the new frames and field values are merged in, so earlier
                            // versions remain. Otherwise the whole entry is deleted and a fresh
                            // document is created in the same folder and marked as created here.
                            if (pr.bNewVersion)
                            {
                                CheckEntryVersionControl(LFDoc, pr.bNewVersion);
                                PageSet pages = LFDoc.AllPages;
                                LFDoc.DeletePages(pages);

                                MergeDocumentPropertiesAndImportImageOrTextToPage(LFDoc, pr, tiFile, context, nPage: -1, fi, bOCRImages, bIndexText,
                                    DocHandling.DeleteDocAndCreateNew, firstPagePath);
                            }
                            else
                            {
                                // Delete is followed by Save to commit the removal before a
                                // document with the same name is created in the same folder.
                                LFDoc.Delete();
                                LFDoc.Save();
                                LFDoc = CreateDocumentAndImportImageOrTextToPage(nativeSession, strLfFolder, strDocName, pr, tiFile, context, nPage: -1, fi, bOCRImages, bIndexText: bIndexText, firstPagePath);
                                bLFDocCreatedHere = true;
                            }
                            break;
                        case DocHandling.Unknown:
                            throw new Exception(ResMan.GetString("UnknownError"));
                        default:
                            throw new Exception(ResMan.GetString("InvalidDocHandlingParam"));
                    }
                }

                // Document-level OCR through the DCC job manager runs only after the document is
                // complete. It is the alternative to the inline per-page OCR, which
                // OCRImportImageFile skips when UseDccOcr is set.
                if (bOCRImages && _settingProvider.GetSettings().UseDccOcr && LFDoc != null)
                {
                    // OCR new document
                    try
                    {
                        DCCOcrSettings dccOcrSettings = _settingProvider.GetSettings().DccOcrSettings;
                        // Profile-specific OCR settings replace the global DCC settings when the
                        // profile asks for them. The manager is then fetched for the profile name
                        // with whichever settings won.
                        if (UseProfileOcrSettings())
                        {
                            dccOcrSettings = GetProfileDCCOcrSettings();
                        }
                        DCCOcrJobManager manager = DCCOcrJobManager.GetInstance(_settingProvider, dccOcrSettings, pr.m_strProfileName);
                        manager.OcrEntry(nativeSession, LFDoc.Id, false);
                    }
                    catch (Exception e)
                    {
                        // An OCR failure is logged with the file path but not rethrown, so the
                        // import still counts as successful and the document is kept.
                        LfIALogWrapper.OCRError(String.Format(ResMan.GetString("ErrorOCRFile"), fi.FullName, e.Message), e.StackTrace);
                    }
                }
            }
            catch (Exception)
            {
                // Rollback applies only to a document this call created. A pre-existing document
                // that was checked out and partly changed is left in place, and the exception
                // propagates unchanged.
                if (bLFDocCreatedHere && LFDoc != null)
                {
                    LFDoc.Delete();
                    LFDoc.Save();
                    LFDoc = null;
                }
                throw;
            }
            finally
            {
                // clean up
                if (LongFile.Exists(firstPagePath))
                {
                    DeleteTempFile(firstPagePath);
                }

                // The document is disposed only while it is still locked, which covers the
                // checked-out update paths and documents left locked by creation.
                if (LFDoc != null && LFDoc.IsLocked)
                {
                    LFDoc.Dispose();
                }
            }

            return true;
        }


        /// <summary>
        /// Adds every frame of the file as pages starting after nPage and then optionally indexes
        /// the document. An index failure is logged rather than thrown, so the pages already
        /// written are kept.
        /// </summary>
        private void ImportImageOrTextToPage(ExecutionContext context, DocumentInfo LFDoc, int nPage, LongFileInfo fi, bool bOCRImages, bool bIndexText)
        {
            PageSet pages = LFDoc.AllPages;
            // Translates the -1 marker into the current page count. Example: a document with 3
            // pages gets its new frames at positions 4, 5 and so on.
            if (nPage == -1) // -1 means last page
                nPage = LFDoc.PageCount;
            OCRImportImageFile(context, LFDoc, nPage, LongPath.GetLongPath(fi.FullName), bOCRImages);

            if (bIndexText)
            {
                try { LFDoc.Index(); }
                catch (Exception e) { LfIALogWrapper.IndexError(String.Format(ResMan.GetString("ErrorIndex"), LFDoc.Name, e.Message), e.StackTrace); }
            }
        }

        // Convert the given page of a multipage image into a temporary file
        private string GetPageFromMultipageImage(string origPath, int nPage, LongFileInfo fi, LfiContainerFormat cf, LfiBitmapCodec ff, UserAttributeSettings settings, bool isColor)

        {
            // Picks a temp file name next to the source by appending an increasing counter until
            // no file with that name exists. This keeps an earlier conversion output from being
            // overwritten.
            int i = 0;
            string pageDir = fi.DirectoryName + "\\" + fi.Name + "_temp.tif";
            while (LongFile.Exists(pageDir))
            {
                i++;
                pageDir = fi.DirectoryName + fi.Name + "_temp" + i.ToString() + fi.Extension;
            }

            LfiImageConverter converter = new LfiImageConverter();
            // Only when no codec is given are the session defaults applied, choosing the color or
            // black-and-white pair by isColor. JPEG quality is also set only in that case.
            if (ff == LfiBitmapCodec.Unknown)
            {
                if (isColor)
                {
                    ff = settings.DefaultColorCodec;
                    cf = settings.DefaultColorFormat;
                }
                else
                {
                    ff = settings.DefaultBWCodec;
                    cf = settings.DefaultBWFormat;
                }
                converter.Quality = settings.JPEGCompression;
            }
            converter.ConvertFile(origPath, nPage, pageDir, cf, ff);
            return pageDir;
        }

        /// <summary>
        /// Decides color versus black-and-white for a frame. Without a palette, any frame above 1
        /// bit per pixel counts as color. With a palette, only a palette of exactly two entries,
        /// each pure white or pure black, counts as black-and-white. Example: a 256-entry gray
        /// palette returns true (color), and a white-and-black pair returns false.
        /// </summary>
        public bool IsColorBasedOnPaletteType(LfiBitmapFrame frame)
        {
            System.Windows.Media.Imaging.BitmapPalette palette = frame.Palette;
            if (palette == null)
            {
                if (frame.Format.BitsPerPixel > 1)
                    return true;
                else
                    return false;
            }
            bool bw = true;
            bool isWhiteBlack = false;
            foreach (System.Windows.Media.Color color in palette.Colors)
            {
                // A palette entry is gray only when its red, green and blue are equal. The first
                // non-gray entry ends the scan, and in that case the two-color test below cannot
                // pass.
                if (color.R != color.G || color.R != color.B || color.G != color.B)
                {
                    bw = false;
                    break;
                }
            }
            if (bw && palette.Colors.Count == 2)
            {
                if ((palette.Colors[0] == System.Windows.Media.Colors.White || palette.Colors[0] == System.Windows.Media.Colors.Black) &&
                    (palette.Colors[1] == System.Windows.Media.Colors.White || palette.Colors[1] == System.Windows.Media.Colors.Black))
                {
                    isWhiteBlack = true;
                }
            }

            if (isWhiteBlack)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Extract the first frame in the input image and convert to pages format for inserting in LF document.
        /// </summary>
        /// <param name="LFDoc">Obnevio document to insert a page.</param>
        /// <param name="imagePath">The inputt mult page image.</param>
        /// <returns>The temp file stores the first page converted from the input image.</returns>
        private string GetFirstConvertedImage(DocumentInfo LFDoc, string imagePath)
        {
            UserAttributeSettings settings = new UserAttributeSettings(LFDoc.Session);
            using (FileStream imageFile = (FileStream)LongFile.OpenRead(imagePath))
            {
                LfiBitmapDecoder decoder = new LfiBitmapDecoder(imageFile, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat);
                // The count is 1 when the decoder found any frame and 0 otherwise, so the loop
                // runs at most once. For an image with no frames, pageDir stays null and null is
                // returned.
                int imagePageCount = decoder.Frames.Count != 0 ? 1 : 0; // Only want to convert the first frames since only the first page is returned
                string pageDir = null;

                for (int i = 0; i < imagePageCount; i++)
                {
                    pageDir = LongPath.GetTempFileName();
                    try
                    {
                        // Frames deeper than 8 bits per pixel are always re-encoded as lossy JPEG
                        // at the configured quality, whatever the source format is.
                        if (decoder.Frames[i].Format.BitsPerPixel > 8)
                        {
                            LfiImageConverter converter = new LfiImageConverter() { Quality = settings.JPEGCompression };
                            converter.ConvertFile(imagePath, i, pageDir, LfiContainerFormat.Jpeg, LfiBitmapCodec.JPEG_LOSSY);
                        }
                        else
                        {
                            bool serverCompatible = true;
                            bool isColor = IsColorBasedOnPaletteType(decoder.Frames[i]);
                            serverCompatible = IsServerCompatible(decoder, i);
                            // The compatibility result is overridden to true when the frame
                            // already matches the session's default format and codec for its color
                            // class, or when JPEG preservation is on and the source is a JPEG
                            // container.
                            if (isColor == false && decoder.ContainerFormat == settings.DefaultBWFormat && decoder.Frames[i].Codec == settings.DefaultBWCodec)
                            {
                                serverCompatible = true;
                            }
                            if (isColor == true && decoder.ContainerFormat == settings.DefaultColorFormat && decoder.Frames[i].Codec == settings.DefaultColorCodec)
                            {
                                serverCompatible = true;
                            }
                            if (settings.PreserveJPEG && decoder.ContainerFormat == LfiContainerFormat.Jpeg)
                            {
                                serverCompatible = true;
                            }
                            if (serverCompatible == false)
                            {
                                if (isColor == false)
                                {
                                    LfiImageConverter converter = new LfiImageConverter() { Quality = settings.JPEGCompression };
                                    converter.ConvertFile(imagePath, i, pageDir, settings.DefaultBWFormat, settings.DefaultBWCodec);
                                }
                                else
                                {
                                    LfiImageConverter converter = new LfiImageConverter() { Quality = settings.JPEGCompression };
                                    converter.ConvertFile(imagePath, i, pageDir, settings.DefaultColorFormat, settings.DefaultColorCodec);
                                }
                            }
                            else
                            {
                                // With the count fixed at 1 in this method, a compatible source is
                                // copied byte for byte to the temp path instead of being
                                // converted.
                                if (imagePageCount == 1)
                                {
                                    LongFile.Copy(imagePath, pageDir, overwrite: true);
                                }
                                else
                                {
                                    LfiImageConverter converter = new LfiImageConverter();
                                    converter.ConvertFile(imagePath, i, pageDir, decoder.ContainerFormat, decoder.Frames[i].Codec);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LfIALogWrapper.ImageProcessError(String.Format(ResMan.GetString("ErrorConvertImage"), imagePath, e.Message), "");
                        DeleteTempFile(pageDir);
                    }
                }
                return pageDir;
            }
        }

        /// <summary>
        /// Converts each frame of the image into a page and inserts it at nPage + frame + 1. When
        /// inline OCR applies, it also attaches the text and word-location parts. It returns the
        /// number of frames in the file. Example: nPage 3 with a 2-frame TIFF inserts pages at
        /// positions 4 and 5.
        /// </summary>
        private int OCRImportImageFile(ExecutionContext context, DocumentInfo LFDoc, int nPage, string imagePath, bool bOCR)
        {
            UserAttributeSettings settings = new UserAttributeSettings(LFDoc.Session);
            using (FileStream imageFile = (FileStream)LongFile.OpenRead(imagePath))
            {
                LfiBitmapDecoder decoder = new LfiBitmapDecoder(imageFile, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat);
                int imagePageCount = decoder.Frames.Count;

                for (int i = 0; i < imagePageCount; i++)
                {
                    string pageDir = LongPath.GetTempFileName();
                    string locationFile = "";
                    string textFile = "";
                    try
                    {
                        // Frame conversion follows the same rules as GetFirstConvertedImage: deep
                        // frames go to JPEG, incompatible frames go to the session defaults, and
                        // compatible frames are copied or extracted as they are.
                        if (decoder.Frames[i].Format.BitsPerPixel > 8)
                        {
                            LfiImageConverter converter = new LfiImageConverter() { Quality = settings.JPEGCompression };
                            converter.ConvertFile(imagePath, i, pageDir, LfiContainerFormat.Jpeg, LfiBitmapCodec.JPEG_LOSSY);
                        }
                        else
                        {
                            bool serverCompatible = true;
                            bool isColor = IsColorBasedOnPaletteType(decoder.Frames[i]);
                            serverCompatible = IsServerCompatible(decoder, i);
                            if (isColor == false && decoder.ContainerFormat == settings.DefaultBWFormat && decoder.Frames[i].Codec == settings.DefaultBWCodec)
                            {
                                serverCompatible = true;
                            }
                            if (isColor == true && decoder.ContainerFormat == settings.DefaultColorFormat && decoder.Frames[i].Codec == settings.DefaultColorCodec)
                            {
                                serverCompatible = true;
                            }
                            if (settings.PreserveJPEG && decoder.ContainerFormat == LfiContainerFormat.Jpeg)
                            {
                                serverCompatible = true;
                            }
                            if (serverCompatible == false)
                            {
                                if (isColor == false)
                                {
                                    LfiImageConverter converter = new LfiImageConverter() { Quality = settings.JPEGCompression };
                                    converter.ConvertFile(imagePath, i, pageDir, settings.DefaultBWFormat, settings.DefaultBWCodec);
                                }
                                else
                                {
                                    LfiImageConverter converter = new LfiImageConverter() { Quality = settings.JPEGCompression };
                                    converter.ConvertFile(imagePath, i, pageDir, settings.DefaultColorFormat, settings.DefaultColorCodec);
                                }
                            }
                            else
                            {
                                // A single-frame source is copied whole. A multi-frame source must
                                // be reduced to frame i, so that frame is converted with its own
                                // container format and codec.
                                if (imagePageCount == 1)
                                {
                                    LongFile.Copy(imagePath, pageDir, overwrite: true);
                                }
                                else
                                {
                                    LfiImageConverter converter = new LfiImageConverter();
                                    converter.ConvertFile(imagePath, i, pageDir, decoder.ContainerFormat, decoder.Frames[i].Codec);
                                }
                            }
                        }
                    }
                    catch (Imaging.ObnevioImagingException e)
                    {
                        LfIALogWrapper.ImageProcessError(String.Format(ResMan.GetString("ErrorConvertImage"), imagePath, e.Message), "");
                        try
                        {
                            // An imaging-library failure gets a second attempt that writes the raw
                            // frame with CopyImageFrame. Only if that also fails is the temp file
                            // deleted.
                            CopyImageFrame(decoder, imagePath, i, imagePageCount, destination: pageDir);
                        }
                        catch (Exception innere)
                        {
                            LfIALogWrapper.ImageProcessError(String.Format(ResMan.GetString("ErrorConvertImage"), imagePath, innere.Message), "");
                            DeleteTempFile(pageDir);
                        }
                    }
                    catch (Exception e)
                    {
                        LfIALogWrapper.ImageProcessError(String.Format(ResMan.GetString("ErrorConvertImage"), imagePath, e.Message), "");
                        DeleteTempFile(pageDir);
                    }

                    try
                    {
                        // When no page image could be produced, a blank page is still inserted at
                        // the frame's position. Later frames therefore keep their intended page
                        // numbers.
                        if (!File.Exists(pageDir))
                        {
                            // Not OCR
                            LFDoc.InsertPage(nPage + i + 1);
                            continue;
                        }

                        ILocationTransform reversePageTransform = null;
                        // OCR
                        if (bOCR && !_settingProvider.GetSettings().UseDccOcr)
                        {
                            try
                            {
                                // Inline OCR runs only when DCC OCR is off. OCRImage fills in the
                                // text and location temp paths and may return a transform, which
                                // maps word coordinates back onto the stored page image.
                                reversePageTransform = OCRImage(context, _settingProvider.GetSettings(), pageDir, ref textFile, ref locationFile);
                            }
                            catch (Exception e)
                            {
                                // After an OCR failure, a path is kept only if its file actually
                                // exists. The text and location steps below then skip missing
                                // output instead of failing on it.
                                if (!LongFile.Exists(textFile))
                                {
                                    textFile = string.Empty;
                                }
                                if (!LongFile.Exists(locationFile))
                                {
                                    locationFile = string.Empty;
                                }
                                LfIALogWrapper.OCRError(String.Format(ResMan.GetString("ErrorOCRFile"),
                                    _file.FullName, e.Message), e.StackTrace);
                            }
                        }

                        // The page is inserted first and its image part is then written from the
                        // temp file, using the file length as the declared part size.
                        PageInfo pgInfo = LFDoc.InsertPage(nPage + i + 1);
                        using (FileStream simg = (FileStream)LongFile.OpenRead(pageDir))
                        {
                            simg.Seek(0, SeekOrigin.Begin);
                            using (Stream img = pgInfo.WritePagePart(PagePart.Image, (int)simg.Length))
                            {
                                simg.CopyTo(img);
                            }
                        }
                        if (!String.IsNullOrEmpty(textFile))
                        {
                            // Existing text and annotation parts are cleared only when OCR
                            // produced text, so a page without OCR output keeps whatever the
                            // insert gave it.
                            pgInfo.ClearPagePart(PagePart.Text);
                            pgInfo.ClearPagePart(PagePart.Annotation);

                            if (LongFile.Exists(textFile))
                            {
                                using (TextWriter txt = pgInfo.WriteTextPagePart())
                                {
                                    using (StreamReader fText = LongFile.OpenText(textFile))
                                    {
                                        // OCR text is streamed into the page's text part in chunks
                                        // of 16384 characters, so large text files are never read
                                        // into memory in one piece.
                                        Char[] buffer = new Char[16384];
                                        while (!fText.EndOfStream)
                                        {
                                            int count = fText.Read(buffer, 0, buffer.Length);
                                            if (count > 0)
                                            {
                                                txt.Write(buffer, 0, count);
                                            }
                                        }
                                    }
                                }
                            }

                            // Create location file if location file is generated
                            if (!string.IsNullOrEmpty(locationFile))
                            {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'WriteLocationsPagePart' is unsupported on: 'tvos', 'macOS/OSX', 'maccatalyst', 'ios', 'android'
                                if (LongFile.Exists(locationFile))
                                {
                                    using (FileStream fLocation = (FileStream)LongFile.OpenRead(locationFile))
                                    {
                                        try
                                        {
                                            long length = fLocation.Length;
                                            using (WordLocationsWriter writer = pgInfo.WriteLocationsPagePart((int)length))
                                            {
                                                // Each word location is an 8-byte record of four
                                                // little-endian 16-bit values: left, top, right and
                                                // bottom. Example: bytes 0x10 0x02 give 16 + 2 × 256
                                                // = 528. The loop reads one record per 8 bytes of
                                                // file length.
                                                byte[] locationBytes = new byte[8];
                                                if (reversePageTransform == null)
                                                {
                                                    for (long location = 0; location < length; location += 8)
                                                    {
                                                        fLocation.Read(locationBytes, 0, 8);
                                                        int left = locationBytes[0] + locationBytes[1] * 256;
                                                        int top = locationBytes[2] + locationBytes[3] * 256;
                                                        int right = locationBytes[4] + locationBytes[5] * 256;
                                                        int bottom = locationBytes[6] + locationBytes[7] * 256;
                                                        LfRectangle wordLocation = new LfRectangle(left, top, right, bottom);
                                                        writer.Write(wordLocation);
                                                    }
                                                }
                                                else
                                                {
                                                    for (long location = 0; location < length; location += 8)
                                                    {
                                                        fLocation.Read(locationBytes, 0, 8);
                                                        int left = locationBytes[0] + locationBytes[1] * 256;
                                                        int top = locationBytes[2] + locationBytes[3] * 256;
                                                        int right = locationBytes[4] + locationBytes[5] * 256;
                                                        int bottom = locationBytes[6] + locationBytes[7] * 256;
                                                        IARectangle location2 = new IARectangle(left, top, right, bottom);
                                                        // When OCR ran on a transformed image, each
                                                        // rectangle is mapped back through the reverse
                                                        // transform before it is written, so word positions
                                                        // line up with the stored page image.
                                                        IARectangle convertedLocation = reversePageTransform.ReverseTransform(location2);
                                                        LfRectangle wordLocation = new LfRectangle(convertedLocation.Left, convertedLocation.Top, convertedLocation.Right - convertedLocation.Left, convertedLocation.Bottom - convertedLocation.Top);
                                                        writer.Write(wordLocation);
                                                    }
                                                }
                                            }
                                        }
                                        // no words found--empty location part
                                        catch (EndOfStreamException) { }
                                    }
                                }
#pragma warning restore CA1416
                            }
                        }
                        // The transform is cleared so that no later code in this frame's pass uses
                        // it. Each frame gets its own transform from its own OCR call.
                        reversePageTransform = null;
                    }
                    finally
                    {
                        // clean up
                        if (locationFile != null && locationFile != "")
                        {
                            DeleteTempFile(locationFile);
                        }
                        if (textFile != null && textFile != "")
                        {
                            DeleteTempFile(textFile);
                        }
                        // The guard ensures the source image itself is never deleted. Only the
                        // temporary per-frame copy is removed along with the OCR outputs.
                        if (pageDir != imagePath)
                        {
                            DeleteTempFile(pageDir);
                        }
                    }
                }
                return imagePageCount;
            }
        }

        /// <summary>
        /// Writes one frame to the destination path. A single-frame source is copied whole;
        /// otherwise that frame is re-encoded alone into the decoder's container format. An unknown
        /// container falls back to TIFF.
        /// </summary>
        private void CopyImageFrame(LfiBitmapDecoder decoder, string sourceImage, int frameIndex, int imagePageCount, string destination)
        {
            if (imagePageCount == 1)
            {
                LongFile.Copy(sourceImage, destination, overwrite: true);
                return;
            }

            // If is not multi page image. Decoder will be used later.
            LfiContainerFormat containerFormat = decoder.ContainerFormat == LfiContainerFormat.Unknown ? LfiContainerFormat.Tiff : decoder.ContainerFormat;
            LfiBitmapEncoder encoder = new LfiBitmapEncoder(containerFormat)
            {
                Frames = new List<LfiBitmapFrame>()
                    {
                        decoder.Frames[frameIndex],
                    }
            };
            encoder.Save(destination);
        }

        /// <summary>
        /// Reports whether a frame can be stored without conversion. For JPEG containers that means
        /// the lossy JPEG codec. TIFF is judged by codec and bit depth. Every other container
        /// returns false.
        /// </summary>
        public bool IsServerCompatible(LfiBitmapDecoder decoder, int index)
        {
            if (index < 0 || index > decoder.Frames.Count)
            {
                return false;
            }
            switch (decoder.ContainerFormat)
            {
                case LfiContainerFormat.Jpeg:
                    return decoder.Frames[index].Codec == LfiBitmapCodec.JPEG_LOSSY;
                case LfiContainerFormat.Tiff:
                {
                    switch(decoder.Frames[index].Codec)
                    {
                        case LfiBitmapCodec.JPEG_LOSSY: return true;
                        case LfiBitmapCodec.CCITT4: return decoder.Frames[index].Format.BitsPerPixel != 1;
                        case LfiBitmapCodec.CCITT3: return decoder.Frames[index].Format.BitsPerPixel == 1;
                        case LfiBitmapCodec.LZW:
                        case LfiBitmapCodec.None: return false;
                        default: return false;
                    }
                }
                case LfiContainerFormat.Pdf:
                case LfiContainerFormat.Bmp:
                case LfiContainerFormat.Png:
                case LfiContainerFormat.Gif:
                case LfiContainerFormat.Unknown:
                default: return false;
            }
        }

        //Document already exist on LF server, merge exist Document Properties with the ones from settings, import image to the document
        public void MergeDocumentPropertiesAndImportImageOrTextToPage(DocumentInfo LFDoc, Profile profile, IIATokenSubstituteContext ti, ExecutionContext context, int nPage, LongFileInfo fi, bool bOCRImages,
            bool bIndexText, DocHandling handleCase, string firstPagePath)
        {
            MergeTagData(LFDoc, profile, ti);

            FieldValueCollection fvc = LFDoc.GetFieldValues();

            bool bUseNewTemplate = false;
            Session nativeSession = LFDoc.Session;
            // set new template for document
            if (profile.nCollisionHandling != CollisionHandling.NoMergeOK)
            {
                if (string.IsNullOrEmpty(profile.strTemplate))
                {
                    if (!String.IsNullOrEmpty(fvc.TemplateName) && profile.nCollisionHandling == CollisionHandling.AlwaysOverwrite)
                    {
                        bUseNewTemplate = true;
                    }
                }
                else
                {
                    TemplateInfo newTemplate = Template.GetInfo(profile.strTemplate, nativeSession);
                    if (String.IsNullOrEmpty(fvc.TemplateName))
                    {
                        bUseNewTemplate = true;
                    }
                    else if (String.Compare(fvc.TemplateName, newTemplate.Name, true) != 0)
                    {
                        switch (profile.nCollisionHandling)
                        {
                            case CollisionHandling.AlwaysOverwrite:
                            case CollisionHandling.AccumulateOverwrite:
                                bUseNewTemplate = true;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // Only this mode clears pages here. DeleteDocAndCreateNew reaches this method with its
            // pages already deleted by ImportFile.
            if (handleCase == DocHandling.OverwriteAllVersionsIfHasElecDocOnly)
            {
                PageSet pages = LFDoc.AllPages;
                LFDoc.DeletePages(pages);
            }
            ImportImageOrTextToPage(context, LFDoc, nPage, fi, bOCRImages, bIndexText);

            LongFileInfo firstPage = new LongFileInfo(firstPagePath);

            IIATokenSubstituteContext tiFirstPage = new IACascadeTokenSubstituteContext(new IIATokenSubstituteContext[]
            {
                    new IANewImageTokenSubstituteContext(firstPage),      // {nim:} tokens
                    new IAFileTokenSubstituteContext(profile.strMonitoredDirectory, fi),          // {file:} tokens
                    this                                                    // most {} tokens
            });

            if (profile.nCollisionHandling != CollisionHandling.NoMergeOK)
            {
                // Fields belonging to a group of the profile's template are flagged, so
                // GetFieldValue can return values spread across columns together with their column
                // list.
                Dictionary<string, int> groupColumns = GetGroupFields(profile.strTemplate, nativeSession);

                if (profile.nCollisionHandling == CollisionHandling.AccumulateNoOverwrite)
                {
                    // overwrite empty fields only
                    foreach (DictionaryEntry field in (ListDictionary)profile.ldFields)
                    {
                        List<string> fvs = field.Value as List<string>;
                        // empty field when desiging validation rules not allowed
                        if (fvs == null || fvs.Count == 0)
                        {
                            continue;
                        }


                        FieldInfo fld = Field.GetInfo((string)field.Key, nativeSession);

                        List<int> arrColumns;
                        bool multipleValuesInOneGroup = groupColumns.ContainsKey(fld.Name);
                        object[] arrValues = GetFieldValue(LFDoc, fld, fvs.ToArray(), tiFirstPage, multipleValuesInOneGroup, out arrColumns);

                        // do not change exist value, if exist value is not null
                        object val = null;
                        if (!fvc.TryGetValue(fld.Name, out val))
                        {
                            SetFieldValue(fvc, fld, arrValues, arrColumns);
                        }
                        else if (fvc.TryGetValue(fld.Name, out val) && val == null)
                        {
                            SetFieldValue(fvc, fld, arrValues, arrColumns);
                        }
                    }
                }
                else if (profile.nCollisionHandling == CollisionHandling.AccumulateOverwrite)
                {
                    // overwrite fields with the new non-empty values
                    foreach (DictionaryEntry field in (ListDictionary)profile.ldFields)
                    {
                        List<string> fvs = field.Value as List<string>;
                        if (fvs == null || fvs.Count == 0)
                        {
                            continue;
                        }

                        FieldInfo fld = Field.GetInfo((string)field.Key, nativeSession);
                        List<int> arrColumns;
                        bool multipleValuesInOneGroup = groupColumns.ContainsKey(fld.Name);
                        object[] arrValues = GetFieldValue(LFDoc, fld, fvs.ToArray(), tiFirstPage, multipleValuesInOneGroup, out arrColumns);
                        object val = null;
                        if (fvc.TryGetValue(fld.Name, out val))
                        {
                            bool allEmpty = true;
                            // AccumulateOverwrite writes a field that the document already holds
                            // only when at least one new value is non-empty, or when the field is
                            // grouped. Example: values "" and "" leave the existing value, while
                            // "" and "A" replace it.
                            foreach (object value in arrValues)
                            {
                                if (!value.Equals("") || multipleValuesInOneGroup)
                                {
                                    allEmpty = false;
                                    break;
                                }
                            }
                            if (!allEmpty)
                            {
                                SetFieldValue(fvc, fld, arrValues, arrColumns);
                            }
                        }
                        else
                        {
                            SetFieldValue(fvc, fld, arrValues, arrColumns);
                        }
                    }
                }
                else if (profile.nCollisionHandling == CollisionHandling.AlwaysOverwrite)
                {
                    // AlwaysOverwrite starts from an empty collection, so document fields that the
                    // profile does not list are not carried over. A profile field with a null
                    // value list is written with no values.
                    fvc = new FieldValueCollection();
                    foreach (DictionaryEntry field in (ListDictionary)profile.ldFields)
                    {
                        List<string> fvs = field.Value as List<string>;
                        if (fvs == null)
                        {
                            fvs = new List<string>();
                        }
                        FieldInfo fld = Field.GetInfo((string)field.Key, nativeSession);
                        List<int> arrColumns;
                        bool multipleValuesInOneGroup = groupColumns.ContainsKey(fld.Name);
                        object[] arrValues = GetFieldValue(LFDoc, fld, fvs.ToArray(), tiFirstPage, multipleValuesInOneGroup, out arrColumns);
                        SetFieldValue(fvc, fld, arrValues, arrColumns);
                    }
                }
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'WriteLocationsPagePart' is unsupported on: 'tvos', 'macOS/OSX', 'maccatalyst', 'ios', 'android'
                // All field tokens have been resolved by this point, so the first-page temp file
                // can go before the save is attempted.
                DeleteTempFile(firstPagePath);
                try
                {
                    if (bUseNewTemplate)
                    {
                        LFDoc.SetTemplate((profile.strTemplate == null ? "" : profile.strTemplate), fvc);
                        LFDoc.Save();
                    }
                    else
                    {
                        LFDoc.SetFieldValues(fvc);
                        LFDoc.Save();
                    }
                }
                catch (ObnevioRepositoryException)
                {
                    // When the save is rejected, the document's bad field values are collected
                    // into one log entry, skipping the two codes named below, and the original
                    // exception is rethrown.
                    ICollection<BadFieldValue> ie = LFDoc.GetBadFieldValues();
                    if (ie.Count > 0)
                    {
                        StringBuilder errorMessage = new StringBuilder(128);
                        foreach (BadFieldValue bfv in ie)
                        {
                            // an exception arise if this code comes from GetBadFieldValues happens:
                            // FieldCode: 9054 (Field '{fieldname}' must have a value, or its template must allow EMPTY fields.)
                            // FieldCode: 9039 (Duplicate value '' violates the unique key)
                            if (bfv.ErrorCode != 9039 && bfv.ErrorCode != 9054)
                            {
                                errorMessage.Append(String.Format("{0}:{1}", bfv.ObjectName, bfv.Message));
                            }
                        }
                        if (errorMessage.Length > 0)
                        {
                            LfIALogWrapper.ImportError(String.Format(ResMan.GetString("ErrorSetFieldValues"), errorMessage.ToString())
                                , "", -1);
                        }
                    }
                    throw;
                }
#pragma warning restore CA1416 // Validate platform compatibility
            }
            else
            {
                DeleteTempFile(firstPagePath);
            }
        }

        //Document doesn't exist on LF server, create folder if necessary, create Document, merge fields, import image to the document
        public DocumentInfo CreateDocumentAndImportImageOrTextToPage(Session LFDatabase, string strLfFolder, string strDocName, Profile profile,
            IIATokenSubstituteContext ti, ExecutionContext context, int nPage, LongFileInfo fi, bool bOCRImages, bool bIndexText, string firstPagePath)
        {
            DocumentInfo doc = null;
            bool bCreated = false;
            try
            {
                FolderInfo parent = GetFolder(LFDatabase, strLfFolder, true);
                doc = new DocumentInfo(LFDatabase);

                // A profile import volume, when one is found, is passed to Create. Otherwise the
                // repository's default applies. The auto-name option avoids a failure when the
                // name is taken.
                VolumeInfo volume = GetImportVolume(profile, parent);
                if (volume != null)
                {

                    doc.Create(parent, strDocName, volume.Name, EntryNameOption.autoNameNoExtension);
                }
                else
                {
                    doc.Create(parent, strDocName, EntryNameOption.autoNameNoExtension);
                }

                // Set right after Create succeeds, so the rollback below deletes only an entry
                // that really exists.
                bCreated = true;
                ImportImageOrTextToPage(context, doc, nPage, fi, bOCRImages, bIndexText);

                LongFileInfo firstPage = new LongFileInfo(firstPagePath);

                IIATokenSubstituteContext tiFirstPage = new IACascadeTokenSubstituteContext(new IIATokenSubstituteContext[]
                {
                    new IANewImageTokenSubstituteContext(firstPage),      // {nim:} tokens
                    new IAFileTokenSubstituteContext(profile.strMonitoredDirectory, fi),          // {file:} tokens
                    this                                                    // most {} tokens
                });

                // Template and field work runs only when the profile names a template or lists
                // fields. In both branches the first-page temp file is removed.
                if (!string.IsNullOrEmpty(profile.strTemplate) || ((ListDictionary)profile.ldFields).Count > 0)
                {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'WriteLocationsPagePart' is unsupported on: 'tvos', 'macOS/OSX', 'maccatalyst', 'ios', 'android'
                    try
                    {
                        Dictionary<string, int> groupColmns = GetGroupFields(profile.strTemplate, LFDatabase);

                        FieldValueCollection fvc = new FieldValueCollection();
                        foreach (DictionaryEntry field in (ListDictionary)profile.ldFields)
                        {
                            List<string> fvs = field.Value as List<string>;
                            // Unlike the merge path, fields with an empty value list are still
                            // written here; only a null list is skipped.
                            if (fvs != null)
                            {
                                FieldInfo fld = Field.GetInfo((string)field.Key, LFDatabase);
                                List<int> arrColumns;
                                bool multipleValuesInOneGroup = groupColmns.ContainsKey(fld.Name);
                                object[] values = GetFieldValue(doc, fld, fvs.ToArray(), tiFirstPage, multipleValuesInOneGroup, out arrColumns);

                                SetFieldValue(fvc, fld, values, arrColumns);
                            }
                        }


                        DeleteTempFile(firstPagePath);

                        // Without a template, the values are set directly; with one, the template
                        // is applied together with the values in one call before saving.
                        if (string.IsNullOrEmpty(profile.strTemplate))
                        {
                            doc.SetFieldValues(fvc);
                            doc.Save();
                        }
                        else
                        {
                            doc.SetTemplate(profile.strTemplate, fvc);
                            doc.Save();
                        }
                    }
                    catch (ObnevioRepositoryException)
                    {
                        ICollection<BadFieldValue> ie = doc.GetBadFieldValues();
                        if (ie.Count > 0)
                        {
                            StringBuilder errorMessage = new StringBuilder(128);
                            foreach (BadFieldValue bfv in ie)
                            {
                                // an exception arise if this code comes from GetBadFieldValues happens:
                                // FieldCode: 9054 (Field '{fieldname}' must have a value, or its template must allow EMPTY fields.)
                                // FieldCode: 9039 (Duplicate value '' violates the unique key)
                                if (bfv.ErrorCode != 9039 && bfv.ErrorCode != 9054)
                                {
                                    errorMessage.Append(String.Format("{0}:{1}", bfv.ObjectName, bfv.Message));
                                }
                            }
                            if (errorMessage.Length > 0)
                            {
                                LfIALogWrapper.ImportError(String.Format(ResMan.GetString("ErrorSetFieldValues"), errorMessage.ToString())
                                    , "", -1);
                            }
                        }
                        throw;
                    }
#pragma warning restore CA1416 // Validate platform compatibility
                }
                else
                {
                    DeleteTempFile(firstPagePath);
                }

                // Tag values have their tokens replaced, as the fields do.
                if (((ListDictionary)profile.ldTags).Count > 0)
                {
                    foreach (DictionaryEntry tag in (ListDictionary)profile.ldTags)
                    {
                        TagInfo ti1 = Tag.GetInfo((string)tag.Key, LFDatabase);
                        doc.AssignTag(ti1, _tokenResolver.Parse((string)tag.Value, tiFirstPage));
                    }
                }
            }
            catch (Exception)
            {
                // Temp-file cleanup errors are swallowed, so the original exception is the one
                // rethrown.
                try
                {
                    DeleteTempFile(firstPagePath);
                }
                catch
                {
                }
                // Only a document that was created here is deleted. Either way, null is
                // never returned on failure, because the exception is rethrown.
                if (bCreated && doc != null)
                {
                    doc.Delete();
                    doc.Save();
                }
                doc = null;
                throw;
            }
            return doc;
        }
    }
}
