/*
 * Imports a list file into the repository: the list is first rewritten with its wildcards
 * expanded, then fed to a ListImporter whose events call back into this class. Through those
 * events the class records the referenced files and any corrupted images, numbers items with a
 * persisted counter, retries OCR, and can import referenced PDFs itself. The recorded files later
 * drive MoveFileInternal and DeleteFileInternal, which move or delete the referenced files
 * together with the list file unless the profile says to leave them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obnevio.ImportAgent.Library;
using Obnevio.RepositoryAccess;
using Obnevio.ImportAgent.Logging;
using static Obnevio.ImportAgent.Library.Resources;
using System.Text;
namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// .NET wrapper class for List files.
    /// </summary>
    public sealed class ExecuteProfileLstFile : ExecuteProfileFile
    {
        /// <summary>
        /// Set by the importer's HandleAllReferencedFiles event; it stays null if the event never
        /// fires, and the move and delete overrides then skip the referenced files.
        /// </summary>
        private IEnumerable<string> _referencedFiles;
        /// <summary>
        /// Referenced files whose image was reported corrupted; on move they go to the failed
        /// subfolder instead of the destination.
        /// </summary>
        private List<string> _errorFiles;
        /// <summary>
        /// Kept from ImportFile because the OCR and PDF handlers receive no context through their
        /// event signatures.
        /// </summary>
        private ExecutionContext _context;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="eProfile">The executing profile for the file.</param>
        /// <param name="profile">The profile that the file will execute.</param>
        /// <param name="file">The file to execute.</param>
        public ExecuteProfileLstFile(
                ExecuteProfile eProfile,
                Library.Profile profile,
                ISettingProvider settingProvider,
                Library.LongFileInfo file)
            : base(eProfile, profile, settingProvider, file)
        {
            _errorFiles = new List<string>();
        }

        /// <summary>
        /// Returns false without importing when no repository session is available. Otherwise it
        /// runs the whole import and returns true, and exceptions from the importer propagate after
        /// the rewritten list file is removed.
        /// </summary>
        public override bool ImportFile(ExecutionContext context)
        {
            Session session;
            if (!_eProfile.TryGetSession(_profile, out session, out _))
                return false;

            _context = context;

            IIATokenSubstituteContext context2 = _tokenSubstituteContext;
            LongFileInfo fileInfo = _file;
            Library.Profile profile = _profile;

            string listFilePath = null;

            try
            {
                string exceptionFolder = profile.exceptionFolder;
                if (string.IsNullOrEmpty(exceptionFolder))
                {
                    // A profile without its own exception folder uses the global one.
                    exceptionFolder = _settingProvider.GetSettings().exceptionFolder;
                }
                string repFolderPathForMissingWildCardFiles = profile.strRepository + "\\" + profile.strLfFolder;

                ListProcessor processor = new ListProcessor(fileInfo.FullName, session,
                                                                      exceptionFolder,
                                                                      repFolderPathForMissingWildCardFiles);
                // The importer reads this returned path rather than the original list file, and
                // the finally block deletes it.
                listFilePath = processor.UpdateWildCardsInListFile();

                string importFolder = GetFolderName(session, profile, context2);
                FolderInfo importParentFolder = GetFolder(session, importFolder, true);
                VolumeInfo repVolume = GetImportVolume(profile, importParentFolder);

                ListImporter listFileProcessor = new ListImporter(session);

                // Handlers are attached before ImportListFile, because the importer raises them
                // while it reads the list.
                listFileProcessor.HandleAllReferencedFiles += RetrieveAllReferencedFiles;
                listFileProcessor.HandleCorruptedImage += OnImageCorruptedOccured;
                listFileProcessor.HandleReferencedPDF += ImportPDFFiles;
                listFileProcessor.RetrieveCounter += RetrieveCounter;
                listFileProcessor.HandleOcr += OcrImage;

                listFileProcessor.RootPath = importParentFolder.Path;
                listFileProcessor.AutonameParseName = true;
                listFileProcessor.VolumeName = repVolume == null ? "" : repVolume.Name;

                using (Stream stream = LongFile.OpenRead(listFilePath))
                using (TextReader tr = new StreamReader(stream, System.Text.Encoding.Default, true, 16384, leaveOpen: true))
                {
                    listFileProcessor.ImportListFile(tr, LongPath.GetDirectoryName(fileInfo.FullName));
                }
            }
            finally
            {
                DeleteTempFile(listFilePath);
            }

            return true;
        }

        /// <summary>
        /// Hands out the next item number. Under the shared lock it saves the stored count plus
        /// one, keeping the stored digit width, and returns the count as it was before the
        /// increment. A stored "0042" returns 42 and leaves "0043"; an unparsable or missing value
        /// returns 0 and leaves "1".
        /// </summary>
        private long RetrieveCounter()
        {
            lock (ExecuteProfileFile.CountWriteLock)
            {
                string count = Persistence.LoadCount();
                long count_l = 0;
                long digits = 0;

                try
                {
                    count_l = Int64.Parse(count);
                    digits = count.Length;
                }
                catch (Exception) { /*ignored*/ }

                long newCount = count_l + 1;
                Persistence.SaveCount(newCount.ToString("D" + digits.ToString()));
                newCount = count_l;

                return newCount;
            }
        }
        /// <summary>
        /// This events handler is triggered by ListImporter, when it needs to OCR images
        /// </summary>
        /// <param name="language">Language name used for OCR</param>
        /// <param name="decolumnize">Layout analysis method used for OCR</param>
        /// <param name="autoOrient">autoOrient is used for OCR</param>
        /// <param name="orientation">Page orientation, or 0 for auto orientation</param>
        /// <param name="optimization">Image optimization type</param>
        /// <param name="image">image path</param>
        /// <param name="text">Extracted OCR text</param>
        /// <param name="location">Location xml path</param>
        private void OcrImage(string language, bool decolumnize, bool autoOrient, int orientation, int optimization, string image, out string text, out string location)
        {
            // Up to four attempts are made, with a ten-second pause after each of the first three
            // failures; the fourth failure is rethrown to the importer.
            int times = 4;
            while (true)
            {
                try
                {
                    _context.OcrImage(language, decolumnize, autoOrient, orientation, optimization, image, out text, out location);
                    break;
                }
                catch
                {
                    times--;
                    if (times < 1)
                    {
                        throw;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(10000);
                    }
                }
            }
        }

        private void ImportPDFFiles(string localfile, DocumentInfo LFDoc, ref bool cancel)
        {
            // With PDF page generation on, the referenced PDF is imported through ImportPDFFile
            // and cancel is set to true for the importer; otherwise cancel is left as the importer
            // passed it.
            if (_profile.bGeneratePDFPages == true)
            {
                ImportPDFFile(_context, LFDoc, new LongFileInfo(localfile), _profile);
                cancel = true;
            }
        }

        private void RetrieveAllReferencedFiles(IEnumerable<string> allReferencedFiles)
        {
            _referencedFiles = allReferencedFiles;
        }

        /// <summary>
        /// Records the file for failed-subfolder routing and logs an import error naming the
        /// profile, the image and the list file; the handler does not throw.
        /// </summary>
        private void OnImageCorruptedOccured(string file, Exception error)
        {
            _errorFiles.Add(file);
            string message = string.Format(ResMan.GetString("WarningErrorExecuteLSTProfileFile"), _profile.ProfileName, file, _file.Name, error.Message);
            LfIALogWrapper.ImportError(message, error.StackTrace, -1);
        }

        #region "File Management"

        /// <summary>
        /// Unless the profile keeps referenced files or this is an error move, each referenced file
        /// is moved first, with corrupted ones going to the failed subfolder; a failure on one file
        /// is logged and the rest continue. The list file itself is then moved by the base class
        /// with isError false.
        /// </summary>
        protected override void MoveFileInternal(string strDestinationFolder, bool isError = false)
        {
            if (!_profile.bLeaveReferencedFiles)
            {
                if (!isError)
                {
                    if (_referencedFiles != null)
                    {
                        foreach (string errorfile in _referencedFiles)
                        {
                            try
                            {
                                MoveFile(_errorFiles.Contains(errorfile) ? GetFailedSubfolder() : strDestinationFolder, new LongFileInfo(errorfile));
                            }
                            catch (Exception exc)
                            {
                                string message = string.Format(ResMan.GetString("ErrorMoveFile"), errorfile, strDestinationFolder, exc.Message);
                                LfIALogWrapper.MoveError(message, exc.StackTrace);
                            }
                        }
                    }
                }
            }

            base.MoveFileInternal(strDestinationFolder, false);
        }

        protected override void DeleteFileInternal()
        {
            // Referenced files are deleted only when the profile does not keep them and the
            // importer has reported the list.
            if (!_profile.bLeaveReferencedFiles && _referencedFiles != null)
            {
                // delete all referenced files
                foreach (string file in _referencedFiles)
                {
                    // delete each one in a separate try clause
                    // to ensure any error doesn't cancel
                    // whole batch
                    try
                    {
                        LongFile.Delete(file);
                    }
                    catch (Exception e)
                    {
                        string message = string.Format(ResMan.GetString("ErrorDeleteFile"), file, e.Message);
                        LfIALogWrapper.DeleteError(message, e.StackTrace);
                    }
                }
            }

            // The base deletion runs after the referenced files, whether or not any of them failed
            // to delete.
            base.DeleteFileInternal();
        }

        #endregion
    }
}
