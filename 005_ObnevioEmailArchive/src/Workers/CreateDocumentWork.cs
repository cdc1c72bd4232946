/*
 * Creates a document inside a folder path in the repository, building any missing folders on the
 * way, and decides what happens when the document name is already taken. CreateDocument makes the
 * folder path start with a backslash and resolves or recursively creates the folder through
 * GetFolder. It then looks up an optional volume, normalizes the document name and dispatches on
 * the collision setting. The new-version path first tries a plain create; only when the repository
 * reports that the name exists does it open the existing document, lock it and check it out. The
 * out flag tells the caller which of the two happened.
 */
using System;

namespace Obnevio.EmailArchive.Workers
{
    using Obnevio.EmailArchive.Utils;
    using Obnevio.RepositoryAccess;

    public class CreateDocumentWork
    {
        /// <summary>
        /// These repository error codes are compared against ObnevioRepositoryException.ErrorCode.
        /// 9001 drives the retry loop in GetFolder, and 9002 marks a name clash in both GetFolder
        /// and CreateDocNewVersion.
        /// </summary>
        private const int EntryNotFoundError = 9001;
        private const int EntryNameAlreadyExistsError = 9002;

        /// <summary>
        /// Returns the created or reused document. isNew is true for a fresh entry and false when
        /// an existing document was opened for a new version.
        /// </summary>
        public DocumentInfo CreateDocument(Session session, ICreateDocumentWorkParameters parameters, out bool isNew)
        {
            isNew = false;

            // Example: "Mail\Inbox" becomes "\Mail\Inbox", and an empty name becomes "\", the
            // root.
            string folderName = GetFolderName(session, parameters.FolderName);

            // Passing true makes GetFolder create every missing folder along the path.
            using (FolderInfo folder = this.GetFolder(session, folderName, true))
            {
                VolumeInfo vol;
                // vol stays null when no volume name is given, and volumeSpecified then keeps the
                // helpers from reading vol.Name.
                bool volumeSpecified = this.RetrieveVolumeInfo(parameters.VolName, session, out vol);
                string docName = LFSUtil.NormalizeDocumentName(parameters.DocName, parameters.Extension, parameters.RetainExtension);

                DocumentInfo doc;
                // Auto-rename is always reported as new because it never opens an existing
                // document. Any handler value other than the first two falls through to the
                // new-version path.
                if (parameters.DocCollisionHandler == DocCollisionHandling.AddNewDocAutoRename)
                {
                    doc = CreateDocAutoRename(volumeSpecified, folder, docName, vol, session);
                    isNew = true;
                }
                else if (parameters.DocCollisionHandler == DocCollisionHandling.Overwrite)
                {
                    doc = CreateDocOverwrite(volumeSpecified, folder, docName, vol, session, out isNew);
                }
                else
                {
                    doc = CreateDocNewVersion(volumeSpecified, folder, docName, vol, session, out isNew);
                }

                return doc;
            }
        }


        /// <summary>
        /// Creates the entry with EntryNameOption.UsePatterns, unlike the NoRenaming option that
        /// CreateDocNewVersion relies on to surface a clash. The volume is passed only when one was
        /// named.
        /// </summary>
        private DocumentInfo CreateDocAutoRename(bool volumeSpecified, FolderInfo parentFolder, string docName, VolumeInfo vol, Session session)
        {
            DocumentInfo doc = new DocumentInfo(session);

            if (volumeSpecified)
            {
                doc.Create(parentFolder, docName, vol.Name, EntryNameOption.UsePatterns);
            }
            else
            {
                doc.Create(parentFolder, docName, EntryNameOption.UsePatterns);
            }

            return doc;
        }

        private DocumentInfo CreateDocOverwrite(bool volumeSpecified, FolderInfo parentFolder, string docName, VolumeInfo vol, Session session, out bool isNew)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Tries to create a new entry and, only on a name clash, makes the existing document the
        /// target instead: it is locked, put under version control if it was not, and checked out.
        /// Any other repository error propagates unchanged.
        /// </summary>
        private DocumentInfo CreateDocNewVersion(bool volumeSpecified, FolderInfo parentFolder, string docName, VolumeInfo vol, Session session, out bool isNew)
        {
            DocumentInfo doc = new DocumentInfo(session);

            try
            {
                if (volumeSpecified)
                {
                    doc.Create(parentFolder, docName, vol.Name, EntryNameOption.NoRenaming);
                }
                else
                {
                    doc.Create(parentFolder, docName, EntryNameOption.NoRenaming);
                }

                isNew = true;
            }
            catch (ObnevioRepositoryException ex)
            {
                if (ex.ErrorCode != EntryNameAlreadyExistsError)
                {
                    throw;
                }

                // The DocumentInfo built above is replaced by the existing document with the same
                // name in the same folder.
                doc = Document.GetDocumentInfo(parentFolder, docName, session);
                doc.LockWithCheck(LockType.OptimisticLock, null, null);

                if (!doc.IsUnderVersionControl)
                {
                    doc.PutUnderVersionControl();
                }

                // Rechecks IsUnderVersionControl after the previous step, and skips CheckOut for a
                // document that is already checked out.
                if (doc.IsUnderVersionControl && !doc.IsCheckedOut)
                {
                    doc.CheckOut();
                }

                isNew = false;
            }

            return doc;
        }

        /// <summary>
        /// Prefixes a backslash when the path is empty or does not start with one, so lookups get
        /// an absolute path.
        /// </summary>
        private string GetFolderName(Session session, string folder)
        {
            string folderName = folder;
            if (folderName.Length == 0 || folderName[0] != '\\')
            {
                folderName = folderName.Insert(0, "\\");
            }

            return folderName;
        }


        /// <summary>
        /// Resolves a backslash-rooted path to a folder, following a shortcut to its target. When
        /// bCreateIfNotExists is set, it creates missing folders by recursing on the parent path
        /// first. Example: for "\A\B" with neither folder existing, it recurses to "\A", which
        /// recurses to the empty path, read as the root "\". A is then created under the root and B
        /// under A.
        /// </summary>
        private FolderInfo GetFolder(Session Database, string strFolderPath, bool bCreateIfNotExists)
        {
            if (strFolderPath.Length == 0 || strFolderPath[0] != '\\')
            {
                strFolderPath = "\\" + strFolderPath;
            }

            FolderInfo folder = null;
            EntryInfo entry = null;

            try
            {
                entry = Entry.GetEntryInfo(strFolderPath, Database);
                // A document at this path returns null only when creation is off. Otherwise folder
                // stays null, and the creation step below tries to make a folder with the same
                // name.
                if (entry.EntryType == EntryType.Document)
                {
                    if (!bCreateIfNotExists)
                    {
                        return null;
                    }
                }
                else if (entry.EntryType == EntryType.Shortcut)
                {
                    ShortcutInfo shortcut = (ShortcutInfo)entry;
                    if (shortcut.TargetType == EntryType.Document && !bCreateIfNotExists)
                    {
                        return null;
                    }
                    folder = (FolderInfo)Entry.GetEntryInfo(shortcut.TargetId, Database);
                }
                else
                {
                    folder = (FolderInfo)entry;
                }
            }
            catch (ObnevioRepositoryException repositoryException)
            {
                // Only the repository error with this exact code is rethrown. Every other
                // repository failure during lookup is swallowed, so the method falls through to
                // creation with folder still null.
                if (((long)repositoryException.ErrorCode).CompareTo(2147752892L) == 0)
                {
                    throw;
                }
            }

            // The root path "\" is never created; if it cannot be resolved, the method returns
            // null.
            if (folder == null && bCreateIfNotExists && strFolderPath != @"\" && strFolderPath != "")
            {
                // Splits at the last backslash: "\A\B" gives parent "\A" and name "B", and "\A"
                // gives an empty parent and name "A". A trailing backslash gives an empty name, so
                // the parent itself is returned.
                int iLastPos = strFolderPath.LastIndexOf(@"\");

                string strParentPath = "";
                string strEntryName = "";
                if (iLastPos >= 0)
                {
                    strParentPath = strFolderPath.Substring(0, iLastPos);
                    strEntryName = strFolderPath.Substring(iLastPos + 1, strFolderPath.Length - iLastPos - 1);
                }
                else
                {
                    strParentPath = "";
                    strEntryName = strFolderPath;
                }

                FolderInfo parentFolder = GetFolder(Database, strParentPath, true);
                if (strEntryName != "")
                {
                    try
                    {
                        folder = new FolderInfo(Database);
                        folder.Create(parentFolder, strEntryName, EntryNameOption.NoRenaming);
                        folder.Dispose();
                    }
                    catch (ObnevioRepositoryException repositoryException)
                    {
                        if (folder != null)
                        {
                            try
                            {
                                folder.Dispose();
                            }
                            catch { }
                        }

                        // A name clash means another caller may have created the folder between
                        // the lookup and the create, so the folder is fetched by name instead.
                        if (repositoryException.ErrorCode == EntryNameAlreadyExistsError)
                        {
                            // Possible race condition when creating this folder. Retry 5 times over 5 seconds if we find folder not exist error
                            int iRetries = 5;
                            while (true)
                            {
                                try
                                {
                                    folder = Folder.GetFolderInfo(parentFolder, strEntryName, Database);
                                    break;
                                }
                                catch (ObnevioRepositoryException innerRespositoryException)
                                {
                                    if (innerRespositoryException.ErrorCode == EntryNotFoundError)
                                    {
                                        // The post-decrement from 5 allows six lookups, with five
                                        // one-second sleeps between them, before the not-found
                                        // error is rethrown.
                                        if (iRetries-- == 0)
                                        {
                                            throw;
                                        }
                                        System.Threading.Thread.Sleep(1000);
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                else
                {
                    folder = parentFolder;
                }
            }

            return folder;
        }

        /// <summary>
        /// Returns false with a null volume for a null or empty name. Otherwise it looks the volume
        /// up by name and returns true, and any lookup failure propagates.
        /// </summary>
        private Boolean RetrieveVolumeInfo(string volumeName, Session session, out VolumeInfo volumeInfo)
        {
            if (String.IsNullOrEmpty(volumeName))
            {
                volumeInfo = null;
                return false;
            }
            else
            {
                volumeInfo = Volume.GetInfo(volumeName, session);
                return true;
            }
        }
    }
}
