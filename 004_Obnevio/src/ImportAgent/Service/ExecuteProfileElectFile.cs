/*
 * Imports one electronic file from disk into a repository document, picking by the profile's
 * existing-document handling mode whether to create a new document, fill an empty one, replace its
 * electronic content or recreate it. ImportFile gets a session, resolves the target folder and
 * name through base-class helpers, then branches on nEDocHandling. Every branch that succeeds ends
 * in ImportEFile. ImportEFile sends PDFs through the PDF path, falling back to plain import when
 * pages are not required, and sends other files straight to ImportEFileToElectFile. That method
 * stores the extension, MIME type and timestamp, streams the file through a DocumentImporter and
 * can extract text afterwards.
 */
using Obnevio.DocumentServices;
using System;
using System.IO;
using Obnevio.DistributedProcessing.Modules.OcrLfEntryModuleInterface;
using Obnevio.RepositoryAccess;
using Obnevio.ImportAgent.Library;
using Obnevio.ImportAgent.Logging;
using Microsoft.Win32;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Electronic-file variant of the profile file import; the profile, file, execution profile and
    /// token context it reads come from the base class.
    /// </summary>
    public class ExecuteProfileElectFile : ExecuteProfileFile
    {
        public ExecuteProfileElectFile(ExecuteProfile eProfile, Profile profile, ISettingProvider settingProvider, LongFileInfo file)
            : base(eProfile, profile, settingProvider, file)
        {
        }

        /// <summary>
        /// Returns false only when no session can be obtained and true after a completed import;
        /// any import error is rethrown to the caller after cleanup.
        /// </summary>
        public override bool ImportFile(ExecutionContext context)
        {
            Session session = null;
            bool bIndex = false;
            // Besides the session, this yields bIndex, which decides whether the finished document
            // is indexed at the end.
            if (!_eProfile.TryGetSession(_profile, out session, out bIndex)) return false;

            IIATokenSubstituteContext context1 = _tokenSubstituteContext;
            LongFileInfo fi = _file;
            Profile p = _profile;

            string lfFolderPath = GetFolderName(session, p, context1);
            string docName = GetDocName(p, context1);
            DocumentInfo LFDoc = null;
            bool createdNew = false;

            try
            {
                // When the mode is NONE the lookup is skipped, so LFDoc stays null and a fresh
                // document is always created.
                if (p.nEDocHandling != EDocHandling.NONE)
                {
                    LFDoc = GetExistingDocument(session, lfFolderPath, docName, context1);
                }
                if (LFDoc == null)    // create document 
                {
                    LFDoc = CreateDocument(session, lfFolderPath, docName, p, context1);
                    // createdNew marks a document made by this call, so the catch block may delete
                    // it; documents that already existed are never deleted there.
                    createdNew = true;
                    ImportEFile(context, LFDoc, fi, p);
                }
                else
                {
                    switch (p.nEDocHandling)
                    {
                        case EDocHandling.CREATE_NEW_VERSION:
                            throw new Exception(Resources.ResMan.GetString("DocAlreadyExists"));
                        case EDocHandling.NONE:
                            throw new Exception(Resources.ResMan.GetString("UnknownError"));
                        case EDocHandling.ADD_TO_EMPTY:
                            // An empty existing document is filled in place, while one that
                            // already has electronic content is left alone and a separate new
                            // document receives the file.
                            if (LFDoc.ElecDocumentSize > 0)
                            {
                                LFDoc.Dispose();
                                LFDoc = CreateDocument(session, lfFolderPath, docName, p, context1);
                                createdNew = true;
                                ImportEFile(context, LFDoc, fi, p);
                            }
                            else
                            {
                                // The exclusive lock is taken before version control and property
                                // merging, so both act on a document no other client can change
                                // meanwhile.
                                LFDoc.LockWithCheck(LockType.Exclusive, null, null);
                                CheckEntryVersionControl(LFDoc, p.bNewVersion);
                                MergeDocumentProperties(LFDoc, p, context1);
                                ImportEFile(context, LFDoc, fi, p);
                            }

                            break;
                        case EDocHandling.OVERWRITE_EDOC:
                            // This mode refuses any target that already holds electronic content
                            // and only fills empty documents.
                            if (LFDoc.ElecDocumentSize > 0)
                                throw new Exception(Resources.ResMan.GetString("DocAlreadyHasEFile"));
                            LFDoc.LockWithCheck(LockType.Exclusive, null, null);
                            CheckEntryVersionControl(LFDoc, p.bNewVersion);
                            MergeDocumentProperties(LFDoc, p, context1);
                            ImportEFile(context, LFDoc, fi, p);
                            break;
                        case EDocHandling.OVERWRITE_CREATEDOCCOPY:   // if target has electronic doc. Create a document copy
                            {
                                bool createNewVersion = true;
                                // The rule flips for page documents. A .pdf with bGeneratePDFPages
                                // true and bKeepOriginalPDF false reuses a target of size 0, but a
                                // target of size 500 gets a new document. A non-page import reuses
                                // the size-500 target, and a size-0 target gets a new document.
                                if (WillBeLFPageDocument(fi, p))
                                {
                                    createNewVersion = LFDoc.ElecDocumentSize <= 0;
                                }
                                else
                                {
                                    createNewVersion = LFDoc.ElecDocumentSize > 0;
                                }

                                if (createNewVersion)
                                {
                                    LFDoc.LockWithCheck(LockType.Exclusive, null, null);
                                    CheckEntryVersionControl(LFDoc, p.bNewVersion);
                                    MergeDocumentProperties(LFDoc, p, context1);
                                    // The existing electronic content is removed before
                                    // ImportEFile writes the new file into the same document.
                                    LFDoc.DeleteEdoc();
                                    ImportEFile(context, LFDoc, fi, p);
                                }
                                else
                                {
                                    LFDoc.Dispose();
                                    LFDoc = CreateDocument(session, lfFolderPath, docName, p, context1);
                                    createdNew = true;
                                    ImportEFile(context, LFDoc, fi, p);
                                }
                                break;
                            }
                        case EDocHandling.CREATE_VERSION_OVERWRITE_EDOC:
                            LFDoc.LockWithCheck(LockType.Exclusive, null, null);
                            CheckEntryVersionControl(LFDoc, p.bNewVersion);
                            MergeDocumentProperties(LFDoc, p, context1);

                            // Deletion happens only when content exists, so an empty document is
                            // imported into directly.
                            if (LFDoc.ElecDocumentSize > 0)
                            {
                                LFDoc.DeleteEdoc();
                            }
                            ImportEFile(context, LFDoc, fi, p);
                            break;
                        case EDocHandling.VERSION_OVERWRITE:
                            LFDoc.LockWithCheck(LockType.Exclusive, null, null);
                            // With bNewVersion the document keeps its identity and only loses its
                            // electronic part; without it the whole document is removed and
                            // rebuilt under the same folder and name.
                            if (p.bNewVersion)
                            {
                                CheckEntryVersionControl(LFDoc, p.bNewVersion);
                                LFDoc.DeleteEdoc();
                                MergeDocumentProperties(LFDoc, p, context1);
                            }
                            else
                            {
                                LFDoc.Delete();   //  this will invalidate oDoc for further use
                                // Save commits the deletion before a replacement with the same
                                // name is created.
                                LFDoc.Save();
                                LFDoc = CreateDocument(session, lfFolderPath, docName, p, context1);
                                createdNew = true;
                            }

                            ImportEFile(context, LFDoc, fi, p);
                            break;
                        default:
                            throw new Exception(Resources.ResMan.GetString("InvalidDocHandlingParam"));
                    }
                }

                // An indexing failure is only logged, so the file still counts as imported and
                // true is returned.
                if (bIndex)
                {
                    try
                    {
                        LFDoc.Index();
                    }
                    catch (Exception ex)
                    {
                        Obnevio.ImportAgent.Logging.LfIALogWrapper.IndexError(string.Format(Resources.ResMan.GetString("ErrorIndex"), LFDoc.Name, ex.Message), ex.StackTrace);
                    }
                }
            }
            catch (Exception)
            {
                // Rolls back a document this call created, then rethrows so the caller still sees
                // the failure.
                if (createdNew && LFDoc != null)
                {
                    LFDoc.Delete();
                    LFDoc.Save();
                    LFDoc = null;
                }

                throw;
            }
            finally
            {
                // Disposal releases the lock taken in the branches above; after rollback LFDoc is
                // null and this is skipped.
                if (LFDoc != null && LFDoc.IsLocked)
                {
                    LFDoc.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Strips one leading period and compares case-insensitively, so ".PDF" becomes "PDF" and
        /// matches.
        /// </summary>
        private bool IsImportingPDF(LongFileInfo fi)
        {
            string extension = fi.Extension;
            if (!string.IsNullOrEmpty(extension) && extension[0] == '.')
            {
                extension = extension.Remove(0, 1);
            }

            return string.Compare(extension, "pdf", true) == 0;
        }

        /// <summary>
        /// True only for PDFs whose profile asks for generated pages and does not keep the original
        /// PDF.
        /// </summary>
        private bool WillBeLFPageDocument(LongFileInfo fi, Profile profile)
        {
            return IsImportingPDF(fi) && profile.bGeneratePDFPages && !profile.bKeepOriginalPDF;
        }

        /// <summary>
        /// If PDF processing fails and pages are required, the error is rethrown. Otherwise the
        /// file is imported as a plain electronic document, and if that also fails, the PDF
        /// exception is the one reported.
        /// </summary>
        private void ImportEFile(ExecutionContext context, DocumentInfo LFDoc, LongFileInfo fi, Profile profile)
        {
            if (IsImportingPDF(fi))
            {
                try
                {
                    ImportPDFFile(context, LFDoc, fi, profile);
                }
                catch (Exception pdfex)
                {
                    if (profile.bGeneratePDFPages)
                    {
                        // can not generate pages, then throw this exception
                        throw;
                    }
                    else
                    {
                        // ingore pdf processing exception, import as og regular electric doc
                        try
                        {
                            ImportEFileToElectFile(LFDoc, fi, profile);
                        }
                        catch (Exception)
                        {
                            // doing this in order to log the actualy pdf error
                            throw pdfex;
                        }
                    }
                }
            }
            else
            {
                // normally importing e file
                ImportEFileToElectFile(LFDoc, fi, profile);
            }
        }

        /// <summary>
        /// Metadata is saved before the content is streamed in; on any failure the electronic part
        /// is deleted and the exception rethrown.
        /// </summary>
        private void ImportEFileToElectFile(DocumentInfo EFile, LongFileInfo fi, Profile profile)
        {
            try
            {
                string extension = fi.Extension;
                if (!string.IsNullOrEmpty(extension) && extension[0] == '.')
                {
                    extension = extension.Remove(0, 1);
                }

                string mimeType = GetMimeType(extension);

                EFile.Extension = extension;
                EFile.MimeType = mimeType;
                EFile.ElecDocumentLastModifiedUtc = fi.LastWriteTimeUtc;

                EFile.Save();

                DocumentImporter importer = new DocumentImporter();
                importer.Document = EFile;

                // int.MaxValue here and below sets no practical limit, so lines are not wrapped.
                importer.CharactersPerLine = int.MaxValue;

                // Paging applies only when bSplitTextFiles is set: split with 60 lines gives 60
                // lines per page, while no split or a value of 0 or less leaves one unbounded
                // page.
                long linesPerPage = profile.bSplitTextFiles ? profile.nLinesPerPage : 0;
                if (linesPerPage > 0)
                {
                    importer.TextLinesPerPage = (int)linesPerPage;
                }
                else
                {
                    importer.TextLinesPerPage = int.MaxValue;
                }

                // The same flag drives the later extraction pass, which reuses the paging chosen
                // above.
                importer.ExtractTextFromEdoc = profile.bFastGenerateText;
                using (FileStream fs = LongFile.OpenRead(fi.FullName))
                {
                    importer.ImportEdoc(mimeType, fs);

                    if (profile.bFastGenerateText)
                    {
                        //generate text afterwards			
                        using (TextExtractor extractor = TextExtractor.LoadExtractor())
                        {
                            extractor.CharactersPerLine = int.MaxValue;
                            if (linesPerPage > 0)
                            {
                                extractor.TextLinesPerPage = (int)linesPerPage;
                            }
                            else
                            {
                                extractor.TextLinesPerPage = int.MaxValue;
                            }
                            extractor.ExtractFrom(EFile);
                        }
                    }
                }
            }
            catch (Exception)
            {
                EFile.DeleteEdoc();
                throw;
            }
        }

        /// <summary>
        /// Empty extensions give "application/unknown", and a period is added if missing, so "txt"
        /// becomes ".txt". ".msg" maps to the Outlook type; any other extension is looked up as a
        /// key under HKEY_CLASSES_ROOT. The key's "Content Type" value is used when present,
        /// otherwise the unknown type is returned.
        /// </summary>
        private string GetMimeType(string strExt)
        {
            string strMimeType = "application/unknown"; // Default mime type for unknown file extension
            string strOutlookMimeType = "application/msoutlook"; // Outlook mime type

            if (string.IsNullOrEmpty(strExt))
                return strMimeType;

            // Make sure the extension has the period at the front of it (ex: '.' + 'txt')
            if (strExt[0] != '.')
            {
                strExt = "." + strExt;
            }

            if (string.Compare(".msg", strExt, true) == 0)
            {
                return strOutlookMimeType;
            }

            using (RegistryKey oRegKey = Registry.ClassesRoot.OpenSubKey(strExt, false))
            {
                if (oRegKey != null && oRegKey.GetValue("Content Type") != null)
                {
                    strMimeType = oRegKey.GetValue("Content Type").ToString();
                }
            }

            return strMimeType;
        }
    }
}
