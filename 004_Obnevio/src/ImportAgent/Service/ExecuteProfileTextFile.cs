/*
 * Imports a plain text file into a repository document, either creating a new document or updating
 * an existing one according to the profile's document handling mode. ImportFile obtains a session,
 * resolves folder and document names through the token context and looks up any existing document.
 * It then locks, version-checks, merges properties and imports pages as the mode requires.
 * ImportTextToPage turns the text into pages and can index the result. A document created during
 * the call is deleted again if a later step throws, and a document still locked at the end is
 * disposed.
 */
using System;
using System.Linq;
using System.IO;
using Obnevio.RepositoryAccess;
using Obnevio.DocumentServices;
using Token = Obnevio.ImportAgent.Library.Token;

using Obnevio.ImportAgent.Library;
using Obnevio.ImportAgent.Logging;

namespace Obnevio.ImportAgent.Service
{
    public sealed class ExecuteProfileTextFile : ExecuteProfileFile
    {
        public ExecuteProfileTextFile(ExecuteProfile eProfile, Profile profile, ISettingProvider settingProvider, LongFileInfo file)
            : base(eProfile, profile, settingProvider, file)
        {
        }

        /// <summary>
        /// Returns false only when no session can be obtained. Any other failure is rethrown after
        /// rollback, and success returns true.
        /// </summary>
        public override bool ImportFile(ExecutionContext context)
        {
            Session session;
            bool bTransformedDeadlock;
            // The third output is passed on as the bIndexText argument of ImportTextToPage, so it
            // decides whether the document is indexed after import.
            if (!_eProfile.TryGetSession(_profile, out session, out bTransformedDeadlock))
            {
                return false; // abort!
            }

            IIATokenSubstituteContext ts = this._tokenSubstituteContext;
            LongFileInfo fi = (LongFileInfo)this._file;
            Profile LFile = this._profile;

            string strFolderName = base.GetFolderName(session, LFile, ts);
            string strDocName = base.GetDocName(LFile, ts);

            DocumentInfo LFDoc = null;
            bool bDocCreated = false;
            try
            {
                // In Create mode no lookup is done, so a new document is created even if one with
                // the same name exists.
                if (LFile.nDocHandling != DocHandling.Create)
                {
                    LFDoc = GetExistingDocument(session, strFolderName, strDocName, ts);
                }

                if (LFDoc != null)
                {
                    // In the three IfHasElecDocOnly modes, an existing document whose electronic
                    // document size is above zero is disposed and treated as missing. A new
                    // document is then created instead of overwriting it.
                    if (LFile.nDocHandling == DocHandling.OverwriteIfHasElecDocOnly ||
                        LFile.nDocHandling == DocHandling.OverwriteLatestVersionIfHasElecDocOnly ||
                        LFile.nDocHandling == DocHandling.OverwriteAllVersionsIfHasElecDocOnly)
                    {
                        if (LFDoc.ElecDocumentSize > 0)
                        {
                            LFDoc.Dispose();
                            LFDoc = null;
                        }
                    }
                }

                long nLinesPerPage;
                // A limit of zero makes ImportTextToPage allow int.MaxValue lines per page; a
                // profile value of zero or less with splitting on behaves the same way.
                if (LFile.bSplitTextFiles)
                    nLinesPerPage = LFile.nLinesPerPage;
                else
                    nLinesPerPage = 0;

                if (LFDoc == null) //create document
                {
                    LFDoc = CreateDocument(session, strFolderName, strDocName, LFile, ts);
                    bDocCreated = true;
                    #region Import
                    // Page -1 means the import starts after the current last page.
                    ImportTextToPage(LFDoc, -1, fi, bTransformedDeadlock, nLinesPerPage);
                    #endregion
                }
                else //existing doc
                {
                    //set doc comment
                    LFDoc.Comment = Resource.ImportAgent;
                    // The comment is saved before the mode is checked, so even AbortImport and
                    // Unknown leave the new comment on the existing document.
                    LFDoc.Save();

                    switch (LFile.nDocHandling)
                    {
                        // These exceptions reach the catch block with bDocCreated still false, so
                        // the existing document is not deleted.
                        case DocHandling.AbortImport:
                            {
                                throw new Exception(Resource.DocAlreadyExists);
                            }
                        case DocHandling.Unknown:
                            {
                                throw new Exception(Resource.UnknownError);
                            }
                        // These modes pass page 1, so the text pages go in front of the existing
                        // pages, while the merge modes below pass -1 to append.
                        case DocHandling.InsertPagesFirst:
                        case DocHandling.OverwriteLatestVersionIfHasElecDocOnly:
                            {
                                // An exclusive check-out lock is taken before version control, the
                                // property merge and any page changes; the finally block disposes
                                // the document while it is still locked.
                                LFDoc.LockWithCheck(LockType.ExclusiveCkOut, null, null, LockExtent.EntireEntry);
                                CheckEntryVersionControl(LFDoc, LFile.bNewVersion);

                                #region Merge doc properties
                                MergeDocumentProperties(LFDoc, LFile, ts);
                                #endregion

                                #region Import
                                ImportTextToPage(LFDoc, 1, fi, bTransformedDeadlock, nLinesPerPage);
                                #endregion
                                break;
                            }
                        case DocHandling.MergePages:
                        case DocHandling.OverwriteIfHasElecDocOnly:
                            {
                                LFDoc.LockWithCheck(LockType.ExclusiveCkOut, null, null, LockExtent.EntireEntry);
                                CheckEntryVersionControl(LFDoc, LFile.bNewVersion);
                                
                                #region Merge doc properties
                                MergeDocumentProperties(LFDoc, LFile, ts);
                                #endregion

                                #region Import
                                ImportTextToPage(LFDoc, -1, fi, bTransformedDeadlock, nLinesPerPage);
                                #endregion
                                break;
                            }
                        case DocHandling.OverwriteAllVersionsIfHasElecDocOnly:
                            {
                                LFDoc.LockWithCheck(LockType.ExclusiveCkOut, null, null, LockExtent.EntireEntry);
                                CheckEntryVersionControl(LFDoc, LFile.bNewVersion);

                                #region Merge doc properties
                                MergeDocumentProperties(LFDoc, LFile, ts);
                                #endregion

                                #region Delete pages
                                // All existing pages are removed before the import, so the
                                // document ends up holding only the new text pages.
                                PageSet aps = LFDoc.AllPages;
                                LFDoc.DeletePages(aps, (PageDeletionOptions)1);
                                #endregion

                                #region Import
                                ImportTextToPage(LFDoc, -1, fi, bTransformedDeadlock, nLinesPerPage);
                                #endregion
                                break;
                            }
                        case DocHandling.DeleteDocAndCreateNew:
                            {
                                LFDoc.LockWithCheck(LockType.ExclusiveCkOut, null, null, LockExtent.EntireEntry);

                                #region Check version
                                // With bNewVersion, the existing entry is kept and its pages
                                // replaced under version control. Otherwise the entry is deleted
                                // and recreated, and bDocCreated is set so that a later failure
                                // deletes the replacement too.
                                if (LFile.bNewVersion)
                                {
                                    CheckEntryVersionControl(LFDoc, LFile.bNewVersion);
                                    
                                    #region Delete pages
                                    PageSet aps = LFDoc.AllPages;
                                    LFDoc.DeletePages(aps);
                                    #endregion


                                    #region Merge doc properties
                                    MergeDocumentProperties(LFDoc, LFile, ts);
                                    #endregion
                                }
                                else
                                {
                                    // Save is called after Delete, before the replacement is
                                    // created in the same folder under the same name.
                                    LFDoc.Delete();
                                    LFDoc.Save();
                                    LFDoc = CreateDocument(session, strFolderName, strDocName, LFile, ts);
                                    bDocCreated = true;
                                }
                                #endregion

                                #region Import
                                ImportTextToPage(LFDoc, -1, fi, bTransformedDeadlock, nLinesPerPage);
                                #endregion
                                break;
                            }
                        default:
                            {
                                throw new Exception(Resource.InvalidDocHandlingParam);
                            }
                    } //switch handling
                } //end existing doc
            }
            catch (Exception)
            {
                //rollback
                if (bDocCreated && LFDoc != null)
                {
                    // Only a document created in this call is removed. A pre-existing document
                    // that was already changed stays as it is when the exception is rethrown.
                    LFDoc.Delete();
                    LFDoc.Save();
                    LFDoc = null;
                }
                throw;
            }
            finally
            {
                // Only a document that still reports IsLocked is disposed; after rollback LFDoc is
                // null and nothing happens here.
                if (LFDoc != null && LFDoc.IsLocked)
                    LFDoc.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Imports the whole text file starting at page nPage, where -1 means after the last page.
        /// For example, a document with 4 pages gets the text from page 5 on. Lines are never
        /// wrapped, since characters per line is int.MaxValue, and nLinesPerPage sets the page
        /// length when it is positive.
        /// </summary>
        private void ImportTextToPage(DocumentInfo LFDoc, int nPage, LongFileInfo fi, bool bIndexText, long nLinesPerPage)
        {
            //Import text
            DocumentImporter docImporter = new DocumentImporter();
            docImporter.PagePosition = -1 == nPage ? LFDoc.PageCount + 1 : nPage;
            docImporter.Document = LFDoc;
            docImporter.CharactersPerLine = int.MaxValue;
            if (0 < nLinesPerPage)
            {
                docImporter.TextLinesPerPage = (int)nLinesPerPage;
            }
            else
            {
                docImporter.TextLinesPerPage = int.MaxValue;
            }
            #region Open file to import
            // The stream is closed as soon as ImportText returns, before any indexing.
            using (FileStream textFS = LongFile.OpenRead(fi.FullName))
            {
                docImporter.ImportText(textFS);
            }
            #endregion

            //Index Document
            if (bIndexText)
            {
                // Indexing failures are logged with the document name, message and stack trace,
                // and they do not fail the import because the pages are already in place.
                try
                {
                    LFDoc.Index();
                }
                catch (Exception e)
                {
                    LfIALogWrapper.IndexError(string.Format(Resource.ErrorIndex, LFDoc.Name, e.Message), e.StackTrace);
                }
            }
        }
    }
}
