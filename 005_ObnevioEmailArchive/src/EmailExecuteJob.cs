/*
 * Imports one mail message into a repository as an .eml document and, depending on the profile's
 * attachment handling, as separate attachment documents and a text distribution list of its
 * addresses. ImportEmailToLf builds a token context and the parameter objects for the message,
 * then passes them to DocumentWrapper for the mail and to AttachmentDistWrapper for the
 * attachments and the list. Both wrappers record each document they create. On Dispose they check
 * in checked-out versioned documents, or, once a failure has set their delete flag, delete new
 * documents and undo the checkout of existing ones. The nested parameter and source classes read
 * the shared ImportProfile when their properties are read, and resolve tokens through the job's
 * EATokenResolver. Before anything is created, the IMAP processed and error folders on that
 * profile are rewritten for each message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Obnevio.EmailArchive.Email;
using Obnevio.EmailArchive.Email.Model;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Token;
using Obnevio.EmailArchive.Workers;
using Obnevio.RepositoryAccess;

namespace Obnevio.EmailArchive
{
    /// <summary>Base execute job</summary>
    public class EmailExecuteJob
    {
        /// <summary>
        /// Every helper the job creates shares this profile. ParsePostProcessParameters writes
        /// resolved IMAP folders back into it, so its folder settings change from one imported
        /// message to the next.
        /// </summary>
        ImportProfile _profile;
        /// <summary>
        /// One resolver with all tokens registered is created per job and passed to every parameter
        /// object. Only EmailCreateDocumentParameters.FolderName builds a separate resolver of its
        /// own.
        /// </summary>
        EATokenResolver _tokenResolver;
        // The profile's own folder settings, kept per settings object before the first message
        // writes its resolved folders back into the shared profile.
        static readonly ConditionalWeakTable<ImapServerSettingsDef, string[]> _rawFolders = new ConditionalWeakTable<ImapServerSettingsDef, string[]>();

        /// <summary>
        /// Registering the tokens here lets every later Parse call on _tokenResolver use them. The
        /// constructor does nothing else, so the profile is first read when a message is imported.
        /// </summary>
        public EmailExecuteJob(ImportProfile profile)
        {
            _profile = profile;
            _tokenResolver = new EATokenResolver();
            _tokenResolver.RegisterAllTokens();
        }

        /// <summary>Parse imap post processed parameters. imap processed folder and imap error folder may have tokens.</summary>
        /// <remarks>The tokens in this two variables only support to-be-processed eamil metadata tokens</remarks>
        private void ParsePostProcessParameters(ImportProfile profile, EATokenResolver resolver, IEATokenSubstituteContext context)
        {
            // Only IMAP profiles are changed. For any other protocol, or when EmailServerSettings
            // is null, the folder values stay as they are.
            if (profile.EmailServerSettings != null && profile.EmailServerSettings.Protocol == EmailProtocol.IMAP)
            {
                // The factory runs only the first time a settings object is used as a key, so
                // later messages get the strings captured then rather than the values written
                // further down. The table holds its keys weakly, so an entry does not keep a
                // settings object alive.
                string[] rawFolders = _rawFolders.GetValue(profile.ImapServerSettings, s => new[] { s.ProcessedFolder, s.ErrorFolder });
                string pFolder = rawFolders[0];
                string eFolder = rawFolders[1];
                // Parse failures are swallowed. If the first Parse throws, both folders keep their
                // raw strings. If only the second throws, the processed folder is resolved and the
                // error folder stays raw.
                try
                {
                    pFolder = resolver.Parse(pFolder, context);
                    eFolder = resolver.Parse(eFolder, context);
                }
                catch (Exception)
                { }

                // A null or empty result falls back to the fixed names Processed and Error, so the
                // written settings never hold an empty folder name.
                profile.ImapServerSettings.ProcessedFolder = String.IsNullOrEmpty(pFolder) ? "Processed" : pFolder;
                profile.ImapServerSettings.ErrorFolder = String.IsNullOrEmpty(eFolder) ? "Error" : eFolder;
            }
        }

        /// <summary>
        /// Returns the ids of what was created. MailId is set only on the path that stores the mail
        /// itself, AttachmentIds only when attachments are filed separately, and DistributionLinkId
        /// only when a distribution list is requested. Non-fatal problems from every wrapper are
        /// collected in warnings. Fatal ones leave as exceptions after the wrappers' Dispose
        /// methods have run their cleanup.
        /// </summary>
        public ImportedDocs ImportEmailToLf(
             LfMailMessageWrapper mailWrapper,
            Session session,
            out List<ImportWarning> warnings)
        {
            ImportedDocs docs = new ImportedDocs();
            warnings = new List<ImportWarning>();
            LfMailMessage message = mailWrapper.Mail;
            // Binds token resolution to this message and session. The attachment contexts created
            // later wrap this object rather than replacing it.
            EAMailTokenSubstituterContext context = new EAMailTokenSubstituterContext(message, session);
            IImportDocumentWorkSettings importSetting = new EmailImportSettings(_profile);
            CreateDocumentWork createDocWork = new CreateDocumentWork();
            ImportDocumentWork importDocWork = new ImportDocumentWork();
            // The mail, each attachment and the distribution list all reuse this
            // AssignMetadataWork, built from the mail's context, whenever metadata is applied to
            // them. So all of them receive the mail's field values.
            var assignMetaWork = new AssignMetadataWork(session, new EmailAssignMetadataParameters(_profile, _tokenResolver, context));
            // Name and folder are resolved again on each property read. The attachment and
            // distribution list parameters copy this object's DocName, FolderName and VolName, so
            // they share the mail's folder and volume.
            var createDocParam = new EmailCreateDocumentParameters(_tokenResolver, _profile, context, mailWrapper.Mail);
            // Resolves the IMAP processed and error folder tokens against this message and writes
            // the result back into the shared profile; the original settings are kept aside so
            // each message resolves its own tokens.
            ParsePostProcessParameters(_profile, _tokenResolver, context);

            // In this mode no mail document is created and MailId is not set. The wrapper gets a
            // null source document, so no link to a mail is made. Metadata is still applied to
            // attachments, because CreateAttachments checks for this mode explicitly.
            if (_profile.AttachmentSettings.AttachmentHandle == AttachmentHandling.FileSeparatelyAndIgnoreMail)
            {
                // When the using block ends, the wrapper's Dispose checks in the attachment
                // documents it recorded. After a fatal error it removes or releases them instead.
                using (AttachmentDistWrapper dw = new AttachmentDistWrapper(
                       session,
                       _profile,
                       _tokenResolver,
                       context,
                       null))
                {
                    docs.AttachmentIds = ImportAttachmentToLf(dw, session, context, message, createDocParam, importSetting, assignMetaWork);

                    // The list is created after the attachments. If CreateDistributeList throws
                    // without suppression, it sets the wrapper's delete flag, so Dispose also
                    // removes the attachments already filed.
                    if (_profile.AttachmentSettings.FileDistributionList)
                    {
                        // CreateDistributeList returns 0 when a list failure is suppressed, so
                        // DistributionLinkId can be 0 without any exception.
                        int docId = dw.CreateDistributeList(message, createDocParam, importSetting, assignMetaWork);
                        docs.DistributionLinkId = docId;
                    }
                    // Warnings are read after both steps, so they include those from the
                    // attachments and those from the list.
                    warnings.AddRange(dw.Warnings);
                }
                return docs;
            }

            // On the mail path the raw message is stored as an Email document. The using block
            // makes sure Dispose acts on a failed step or on DeleteDoc even when an exception
            // escapes.
            using (DocumentWrapper dw = new DocumentWrapper(session, _profile, ImportObjType.Email))
            {
                // CreateDocument must run before AssignMetadata, because AssignMetadata works on
                // dw.Doc. A failure in either throws ImportException after the wrapper's delete
                // flag has been set.
                dw.CreateDocument(new EmailImportDocumentSource(mailWrapper.RawData, _profile.AttachmentSettings.AttachmentHandle), createDocParam, importSetting);
                dw.AssignMetadata(assignMetaWork);
                // Mail warnings are added before attachment warnings, so the list follows the
                // order of processing.
                warnings.AddRange(dw.Warnings);
                // The try covers only the attachment and list work. Any failure there marks the
                // mail document through DeleteDoc. The rethrow then unwinds through both using
                // blocks, so the attachment wrapper is disposed first and the mail wrapper after
                // it.
                try
                {
                    // The mail document is the source document here, so attachments and the list
                    // can be linked to it, and attachments can receive mail field values.
                    using (AttachmentDistWrapper sdw = new AttachmentDistWrapper(
                        session,
                        _profile,
                        _tokenResolver,
                        context,
                        dw.Doc))
                    {
                        // Attachments are filed as documents only in these two modes. In any other
                        // mode that reaches this point, AttachmentIds is left unset.
                        if (_profile.AttachmentSettings.AttachmentHandle == AttachmentHandling.FileSeperately
                            || _profile.AttachmentSettings.AttachmentHandle == AttachmentHandling.LeaveInAndFileACopy)
                        {
                            //create/import attachments
                            docs.AttachmentIds = ImportAttachmentToLf(sdw, session, context, message, createDocParam, importSetting, assignMetaWork);
                        }

                        if (_profile.AttachmentSettings.FileDistributionList)
                        {
                            int docId = sdw.CreateDistributeList(message, createDocParam, importSetting, assignMetaWork);
                            docs.DistributionLinkId = docId;
                        }
                        warnings.AddRange(sdw.Warnings);
                    }
                }
                catch
                {
                    // something goes wrong when attachment is imported.
                    dw.DeleteDoc();
                    // A bare throw keeps the original exception and stack trace, which may already
                    // be an ImportException raised inside a wrapper.
                    throw;
                }

                // DocId is read before the using block disposes the wrapper and clears its
                // document. After disposal it would return -1.
                docs.MailId = dw.DocId;

                return docs;
            }
        }

        /// <summary>
        /// Narrows the message's attachments in two passes, an extension whitelist and then an
        /// inline filter, and passes the remaining ones to the wrapper. It returns the ids of the
        /// documents the wrapper has recorded.
        /// </summary>
        private List<int> ImportAttachmentToLf(AttachmentDistWrapper attachmentDistWrapper, Session session, EAMailTokenSubstituterContext tokenSubstituter, LfMailMessage message, EmailCreateDocumentParameters emailCreateDocParameter, IImportDocumentWorkSettings importSettings, AssignMetadataWork assignMetaWork)
        {
            // Starts empty, so a whitelist that matches no extension imports no attachments at
            // all.
            LfAttachmentCollection tempcollect = new LfAttachmentCollection();

            //Remove illegal characters in attachment file names
            foreach (var attachment in message.Attachments)
            {
                if (!string.IsNullOrEmpty(attachment.Name))
                {
                    // Splitting on the invalid characters and rejoining with a slash turns each
                    // invalid character into one slash, and a run of them into that many slashes.
                    // On Windows, where a colon is invalid, a:b.pdf becomes a/b.pdf.
                    attachment.Name = string.Join("/", attachment.Name.Split(Path.GetInvalidFileNameChars()));
                }
            }

            // file extension filtering
            if (!String.IsNullOrEmpty(_profile.AttachmentSettings.AttachmentExtensionList))
            {
                // The whitelist is lower-cased and stripped of dots, so ".PDF, doc" gives "pdf"
                // and "doc". Each entry is trimmed, so a space after a comma does not stop a
                // match.
                string[] whiteList = _profile.AttachmentSettings.AttachmentExtensionList.Trim()
                    .ToLower().Replace(".", "")
                    .Split(new char[] { ',' }).Select(s => s.Trim()).ToArray();

                // b becomes true when any whitelist entry is a lone asterisk, which admits every
                // attachment, including those without an extension.
                bool b = false;
                foreach (var x in whiteList)
                {
                    if (x == "*")
                    {
                        b = true;
                        break;
                    }
                }

                if (b)
                {
                    tempcollect = message.Attachments;
                }
                else
                {
                    foreach (LfAttachment attach in message.Attachments)
                    {
                        // Path.GetExtension returns the dot and the suffix after the last period.
                        // For example, report.final.PDF gives .PDF, which becomes pdf once the dot
                        // is removed and the text lower-cased below.
                        string extension = Path.GetExtension(attach.Name);

                        //skip if no extension
                        if (string.IsNullOrEmpty(extension))
                            continue;

                        // Substring(1) removes the leading dot, and the lower-cased value must
                        // equal an entry exactly. A whitelist of pdf matches .PDF and .pdf but not
                        // .pdfx. Attachments with no extension are skipped before this test, so
                        // only the asterisk case admits them.
                        if (Array.IndexOf(whiteList, extension.Substring(1).ToLower()) > -1)
                        {
                            tempcollect.Add(attach);
                        }
                    }
                }
            }
            else
            {
                // An empty or null extension list means that no extension filtering is done.
                tempcollect = message.Attachments;
            }

            // ignore inline attachments
            LfAttachmentCollection coll = new LfAttachmentCollection();

            // When inline parts are ignored, an attachment is kept if its disposition is missing
            // or is anything other than inline. The comparison goes through ToLower, so INLINE is
            // dropped too, and an attachment without a disposition is always kept.
            if (_profile.AttachmentSettings.IgnoreInlineAttachment)
            {
                foreach (var item in tempcollect)
                {
                    if (item.ContentDisposition == null || item.ContentDisposition.DispositionType == null)
                    {
                        coll.Add(item);
                    }
                    else if (item.ContentDisposition.DispositionType.ToLower() != "inline")
                    {
                        coll.Add(item);
                    }
                }
            }
            else
            {
                coll = tempcollect;
            }

            // The returned ids cover every document the wrapper has recorded so far.
            return attachmentDistWrapper.CreateAttachments(coll, emailCreateDocParameter, importSettings, assignMetaWork);
        }

        /// <summary>A wrapper which management the document cleanup, it could help the clean up work in case of exception</summary>
        private class DocumentWrapper : IDisposable
        {
            /// <summary>
            /// Stays null until CreateDocument creates the document. Dispose releases it and sets
            /// the field back to null.
            /// </summary>
            private DocumentInfo _doc;
            private Session _session;
            private ImportProfile _profile;
            /// <summary>
            /// Set by DeleteDoc or by a failed step. Dispose reads it to choose between cleaning up
            /// and checking in.
            /// </summary>
            private bool _delete = false;
            /// <summary>
            /// True when CreateDocument made a new entry. On delete, only such documents are
            /// removed. For any other document, only the checkout is undone.
            /// </summary>
            private bool _isNew;
            private List<ImportWarning> _warnings;
            /// <summary>
            /// Tags every warning and ImportException this wrapper produces, so callers can tell
            /// mail failures from distribution list failures.
            /// </summary>
            private ImportObjType _type;

            /// <summary>Initializes a new instance of the DocumentWrapper class.</summary>
            public DocumentWrapper(Session session, ImportProfile profile, ImportObjType type)
            {
                this._session = session;
                this._profile = profile;
                this._warnings = new List<ImportWarning>();
                this._type = type;
            }

            /// <summary>Delete the doccumnet.</summary>
            public void DeleteDoc()
            {
                // Only sets the flag. Nothing is deleted until Dispose runs.
                this._delete = true;
            }

            /// <summary>Gets the warnings.</summary>
            public List<ImportWarning> Warnings
            {
                get
                {
                    return this._warnings;
                }
            }

            /// <summary>Gets the document id.</summary>
            public int DocId
            {
                get
                {
                    // Returns -1 when no document has been created, or after Dispose has cleared
                    // it.
                    return _doc?.Id ?? -1;
                }
            }

            /// <summary>Gets the document object</summary>
            public DocumentInfo Doc
            {
                get
                {
                    return this._doc;
                }
            }

            /// <summary>Create a document object on server</summary>
            public void CreateDocument(IImportDocumentSource source, ICreateDocumentWorkParameters emailCreateDocParameter, IImportDocumentWorkSettings importSettings)
            {
                // If the document is created but importing its content fails, _doc and _isNew are
                // already set, so Dispose can still delete the partly filled new document.
                try
                {
                    var createDocWork = new CreateDocumentWork();
                    var importDocWork = new ImportDocumentWork();
                    bool isNew;
                    this._doc = createDocWork.CreateDocument(_session, emailCreateDocParameter, out isNew);
                    this._isNew = isNew;

                    importDocWork.ImportDoc(this._doc, importSettings, source);
                }
                catch (Exception ex)
                {
                    this._delete = true;
                    // Every failure is rethrown wrapped in an ImportException tagged with this
                    // wrapper's type, after the document has been marked for deletion.
                    throw new ImportException(ex, _type);
                }
            }

            /// <summary>Assign metadata to a LF document</summary>
            public void AssignMetadata(AssignMetadataWork assignMetaWork)
            {
                try
                {
                    // Warnings from the metadata work are kept, and Save commits the assigned
                    // values. Save is inside the try, so a failed save is handled like a failed
                    // assignment.
                    var warnings = assignMetaWork.AssignMetadata(this.Doc);

                    if (warnings != null && warnings.Count > 0)
                    {
                        foreach (var warning in warnings)
                        {
                            _warnings.Add(new ImportWarning(warning, _type));
                        }
                    }

                    this.Doc.Save();
                }
                catch (Exception ex)
                {
                    // When metadata errors are suppressed, the document gets Refresh(false), the
                    // error becomes a warning and the document is kept. Otherwise it is marked for
                    // deletion and the error is rethrown.
                    if (this._profile.DocumentSettings.SuppressMetadataErrors)
                    {
                        this.Doc.Refresh(false);
                        this._warnings.Add(new ImportWarning(ex, _type));
                        return;
                    }

                    this._delete = true;
                    throw new ImportException(ex, _type);
                }
            }

            /// <summary>Link a mail document with an attachment document</summary>
            public void LinkEntry(DocumentInfo sourceDoc, ILinkEntryParameters linkParameters)
            {
                // Links sourceDoc to this wrapper's document, so it must be called after
                // CreateDocument. Failures follow the same suppress-or-delete rule as
                // AssignMetadata.
                try
                {
                    var linkEntryWork = new LinkEntryWork();
                    linkEntryWork.Link(sourceDoc, this._doc, linkParameters);
                }
                catch (Exception ex)
                {
                    if (this._profile.DocumentSettings.SuppressMetadataErrors)
                    {
                        this.Doc.Refresh(false);
                        this._warnings.Add(new ImportWarning(ex, _type));
                        return;
                    }

                    this._delete = true;
                    throw new ImportException(ex, _type);
                }
            }

            /// <summary>Delete or check in the document after job is done.</summary>
            public void Dispose()
            {
                // When deleting, a new document is deleted and saved, and an existing one only has
                // its checkout undone. Otherwise a checked-out versioned document is checked in.
                // Errors in either branch are swallowed, so these cleanup steps do not throw out
                // of Dispose.
                if (this._delete)
                {
                    // delete document
                    if (this._doc != null)
                    {
                        try
                        {
                            if (this._isNew)
                            {
                                this._doc.Delete();
                                this._doc.Save();
                            }
                            else
                            {
                                if (_doc.IsUnderVersionControl && _doc.IsCheckedOut)
                                    _doc.UndoCheckOut();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    if (this._doc != null && _doc.IsUnderVersionControl && _doc.IsCheckedOut)
                    {
                        try
                        {
                            this._doc.CheckIn();
                        }
                        catch
                        {
                        }
                    }
                }

                // The handle is released in both branches and the field is cleared. After that
                // DocId returns -1, and a second Dispose finds no document to act on.
                if (this._doc != null)
                {
                    this._doc.Dispose();
                    this._doc = null;
                }
            }
        }

        /// <summary>
        /// Creates the attachment documents and the distribution list for one message, optionally
        /// linked to the mail document and given its metadata. On Dispose it cleans up the recorded
        /// attachment documents with the same rules DocumentWrapper applies to its single document.
        /// </summary>
        private class AttachmentDistWrapper : IDisposable
        {
            /// <summary>
            /// Maps each recorded attachment document to whether it was newly created. Dispose uses
            /// this flag to choose between deleting and undoing a checkout. The ids returned by
            /// CreateAttachments come from these keys.
            /// </summary>
            private Dictionary<DocumentInfo, bool> _attachments;
            private Session _session;
            private ImportProfile _profile;
            /// <summary>
            /// True for every handling mode except FileSeperately, including
            /// FileSeparatelyAndIgnoreMail. It selects the tolerant branch of CreateAttachments,
            /// where failures to create or import an attachment become warnings.
            /// </summary>
            private bool _leaveInBody;
            private EATokenResolver _tokenResolver;
            private IEATokenSubstituteContext _tokenSubstituter;
            /// <summary>
            /// Set when a failure is fatal. Dispose then removes or releases every attachment
            /// document recorded so far, not only the one that failed.
            /// </summary>
            private bool _delete;
            private List<ImportWarning> _warnings;
            /// <summary>
            /// Null in the ignore-mail mode, which turns off linking attachments and the list to a
            /// mail document.
            /// </summary>
            private DocumentInfo _sourceDoc;

            /// <summary>Initializes a new instance of the AttachmentDistWrapper class.</summary>
            public AttachmentDistWrapper(Session session, ImportProfile profile, EATokenResolver tokenResolver, IEATokenSubstituteContext context, DocumentInfo sourceDoc)
            {
                this._session = session;
                this._profile = profile;
                this._leaveInBody = (this._profile.AttachmentSettings.AttachmentHandle != AttachmentHandling.FileSeperately);
                this._tokenResolver = tokenResolver;
                this._tokenSubstituter = context;
                this._attachments = new Dictionary<DocumentInfo, bool>();
                this._warnings = new List<ImportWarning>();
                this._sourceDoc = sourceDoc;
            }

            /// <summary>Gets the warnings.</summary>
            public List<ImportWarning> Warnings
            {
                get
                {
                    return this._warnings;
                }
            }

            /// <summary>Create a import attachment.</summary>
            public List<int> CreateAttachments(
                LfAttachmentCollection attachments,
                ICreateDocumentWorkParameters emailCreateDocParameter,
                IImportDocumentWorkSettings importSettings,
                AssignMetadataWork assignMetaWork)
            {
                var createDocWork = new CreateDocumentWork();
                var importDocWork = new ImportDocumentWork();

                foreach (LfAttachment attach in attachments)
                {
                    if (_leaveInBody)
                    {
                        // in this mode, errors are ignored and the leave-in-body attachment will be treated as same file albeit it's not.
                        // So, we need to close the doc handle and delete/undocheckout the new/existing document
                        // all failed attachment will not have a document id to be passed back to the database to be tagged
                        DocumentInfo doc = null;
                        bool createdNew = false;
                        // Tells the finally block whether to discard the document. The catch sets
                        // it, and the catch runs before the finally.
                        bool errorFound = false;
                        try
                        {
                            EAMailAttachmentTokenSubstituterContext context =
                                new EAMailAttachmentTokenSubstituterContext(attach, this._tokenSubstituter);

                            var createDocParam = new AttachmentCreateDocumentParameters(
                                emailCreateDocParameter.DocName,
                                emailCreateDocParameter.FolderName,
                                emailCreateDocParameter.VolName,
                                attach,
                                this._profile,
                                context,
                                _tokenResolver);

                            // CreateDocument sets createdNew, so if this call throws, createdNew
                            // stays false and doc stays null.
                            doc = createDocWork.CreateDocument(this._session, createDocParam, out createdNew);
                            importDocWork.ImportDoc(doc, importSettings, new AttachmentImportDocumentSource(attach));
                        }
                        catch (Exception ex)
                        {
                            this._warnings.Add(new ImportWarning(ex, ImportObjType.Attachment));
                            errorFound = true;
                            // continue skips the link and metadata step for this attachment, but
                            // the finally block below still runs first.
                            continue;
                        }
                        finally
                        {
                            // close the handle of the failed new import file
                            if (errorFound)
                            {
                                try
                                {
                                    // A new document whose import failed is deleted and saved. An
                                    // existing checked-out one is released. In both cases doc is
                                    // cleared, so it is not recorded below and its id is not
                                    // returned.
                                    if (createdNew)
                                    {
                                        doc.Delete();
                                        doc.Save();
                                        doc = null;
                                    }
                                    else if (doc.IsUnderVersionControl && doc.IsCheckedOut)
                                    {
                                        doc.UndoCheckOut();
                                        doc = null;
                                    }
                                }
                                catch
                                {
                                    // ignore, in case of db exception.
                                }
                            }

                            // Each recorded document is checked in, or cleaned up after a fatal
                            // error, when the wrapper is disposed.
                            if (doc != null)
                            {
                                this._attachments.Add(doc, createdNew);
                            }
                        }

                        try
                        {
                            // Linking needs a mail document, so with a null _sourceDoc this step
                            // is skipped even when the setting is on.
                            if (_profile.AttachmentSettings.LinkMessageWithAttachments &&
                                _sourceDoc != null)
                            {
                                // link target document
                                var linkParameters = new AttachmentLinkParameters(_profile, _tokenResolver, _tokenSubstituter);

                                var linkEntryWork = new LinkEntryWork();
                                linkEntryWork.Link(_sourceDoc, doc, linkParameters);
                            }
                            if (_profile.AttachmentSettings.ApplyMailFieldsToAttachments)
                            {
                                // Mail metadata is applied when a mail document exists, or in the
                                // ignore-mail mode where the attachments stand alone. The values
                                // come from the same AssignMetadataWork used for the mail.
                                if (_sourceDoc != null
                                || _profile.AttachmentSettings.AttachmentHandle == AttachmentHandling.FileSeparatelyAndIgnoreMail)
                                {
                                    var warnings = assignMetaWork.AssignMetadata(doc);

                                    if (warnings != null && warnings.Count > 0)
                                    {
                                        foreach (var warning in warnings)
                                        {
                                            _warnings.Add(new ImportWarning(warning, ImportObjType.Attachment));
                                        }
                                    }

                                    doc.Save();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // This branch runs only when _leaveInBody is true, so the condition
                            // always holds. Link and metadata errors here become warnings and the
                            // document is kept.
                            if (this._profile.DocumentSettings.SuppressMetadataErrors || this._leaveInBody)
                            {
                                doc.Refresh(false);
                                this._warnings.Add(new ImportWarning(ex, ImportObjType.Attachment));
                            }
                            else
                            {
                                this._delete = true;
                                throw new ImportException(ex, ImportObjType.Attachment);
                            }
                        }
                    }
                    else
                    {
                        DocumentInfo doc = null;
                        bool createdNew = false;

                        // when it's not leave-in-body mode, errors are not ignored.
                        // The leaveInBody flag will decide whether to delete any documents.
                        try
                        {
                            EAMailAttachmentTokenSubstituterContext context =
                                new EAMailAttachmentTokenSubstituterContext(attach, _tokenSubstituter);

                            var createDocPara = new AttachmentCreateDocumentParameters(
                                emailCreateDocParameter.DocName,
                                emailCreateDocParameter.FolderName,
                                emailCreateDocParameter.VolName,
                                attach,
                                this._profile,
                                context,
                                _tokenResolver);

                            // Any failure to create or import sets _delete and throws. The finally
                            // below still records doc first, so a partly imported new document is
                            // among those Dispose later removes, together with every earlier
                            // attachment.
                            doc = createDocWork.CreateDocument(this._session, createDocPara, out createdNew);
                            importDocWork.ImportDoc(doc, importSettings, new AttachmentImportDocumentSource(attach));
                        }
                        catch (Exception ex)
                        {
                            this._delete = true;
                            throw new ImportException(ex, ImportObjType.Attachment);
                        }
                        finally
                        {
                            if (doc != null)
                            {
                                this._attachments.Add(doc, createdNew);
                            }
                        }

                        try
                        {
                            if (_profile.AttachmentSettings.LinkMessageWithAttachments &&
                                _sourceDoc != null)
                            {
                                // link target document
                                var linkParameters = new AttachmentLinkParameters(_profile, _tokenResolver, _tokenSubstituter);

                                var linkEntryWork = new LinkEntryWork();
                                linkEntryWork.Link(_sourceDoc, doc, linkParameters);
                            }

                            if (this._profile.AttachmentSettings.ApplyMailFieldsToAttachments)
                            {
                                if (_sourceDoc != null
                                || _profile.AttachmentSettings.AttachmentHandle == AttachmentHandling.FileSeparatelyAndIgnoreMail)
                                {
                                    var warnings = assignMetaWork.AssignMetadata(doc);

                                    if (warnings != null && warnings.Count > 0)
                                    {
                                        foreach (var warning in warnings)
                                        {
                                            _warnings.Add(new ImportWarning(warning, ImportObjType.Attachment));
                                        }
                                    }

                                    doc.Save();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Here _leaveInBody is false, so SuppressMetadataErrors alone decides
                            // whether a link or metadata error becomes a warning or a fatal
                            // ImportException.
                            if (this._profile.DocumentSettings.SuppressMetadataErrors || this._leaveInBody)
                            {
                                doc.Refresh(false);
                                this._warnings.Add(new ImportWarning(ex, ImportObjType.Attachment));
                            }
                            else
                            {
                                this._delete = true;
                                throw new ImportException(ex, ImportObjType.Attachment);
                            }
                        }
                    }
                }

                // The ids come from every recorded document, across all calls on this wrapper, in
                // the dictionary's enumeration order.
                return this._attachments.Keys.Select(k => k.Id).ToList();
            }

            /// <summary>
            /// Creates one text document that lists the message's addresses, named after the mail's
            /// DocName and placed in the mail's folder and volume. It returns the document id, or 0
            /// when a failure is suppressed.
            /// </summary>
            public int CreateDistributeList(LfMailMessage message, ICreateDocumentWorkParameters emailCreateDocParameter, IImportDocumentWorkSettings importSettings, AssignMetadataWork assignMetaWork)
            {
                var distCreateDocPara = new DistributionListCreateDocumentParameters(
                    emailCreateDocParameter.FolderName,
                    emailCreateDocParameter.VolName,
                    emailCreateDocParameter.DocName,
                    this._profile);

                try
                {
                    // The list has its own DocumentWrapper, so when this using block ends it is
                    // checked in or cleaned up on its own, not by this wrapper's Dispose.
                    using (var dw = new DocumentWrapper(this._session, this._profile, ImportObjType.DistributionList))
                    {
                        dw.CreateDocument(new DistributionListImportDocumentSource(message), distCreateDocPara, importSettings);

                        // A link is made only when the setting is on and a mail document exists.
                        // LinkEntry then applies its own suppress-or-delete rule.
                        if (_profile.AttachmentSettings.LinkMessageWithDistributionList)
                        {
                            DistributionListLinkParameters linkParameter = new DistributionListLinkParameters(_profile, _tokenResolver, _tokenSubstituter);
                            if (_sourceDoc != null)
                            {
                                dw.LinkEntry(_sourceDoc, linkParameter);
                            }
                        }

                        // The list gets mail metadata under the same setting as attachments, but
                        // without the condition that a mail document exists.
                        if (this._profile.AttachmentSettings.ApplyMailFieldsToAttachments)
                        {
                            dw.AssignMetadata(assignMetaWork);
                        }

                        if (dw.Warnings != null && dw.Warnings.Count > 0)
                        {
                            _warnings.AddRange(dw.Warnings);
                        }

                        // DocId is read while the inner wrapper still holds the document. The
                        // using block then disposes it.
                        return dw.DocId;
                    }
                }
                catch (Exception ex)
                {
                    // The catch also receives the ImportException that
                    // DocumentWrapper.CreateDocument always throws on failure. Here
                    // SuppressMetadataErrors turns even a creation failure into a warning and a
                    // return value of 0.
                    if (this._profile.DocumentSettings.SuppressMetadataErrors)
                    {
                        this._warnings.Add(new ImportWarning(ex, ImportObjType.DistributionList));
                        return 0;
                    }

                    // Setting _delete makes this wrapper's Dispose remove the attachment documents
                    // as well, and the exception is rethrown unchanged.
                    this._delete = true;
                    throw;
                }
            }

            /// <summary>Delete or check in the document after job is done.</summary>
            public void Dispose()
            {
                // Applies the same rule to each document as DocumentWrapper.Dispose, except that
                // an undone checkout is also saved here. Each document has its own try, so one
                // failing cleanup does not stop the others.
                foreach (var kvp in this._attachments)
                {
                    if (this._delete)
                    {
                        // delete document
                        if (kvp.Key != null)
                        {
                            try
                            {
                                if (kvp.Value == true)
                                {
                                    kvp.Key.Delete();
                                    kvp.Key.Save();
                                }
                                else if (kvp.Key.IsUnderVersionControl && kvp.Key.IsCheckedOut)
                                {
                                    kvp.Key.UndoCheckOut();
                                    kvp.Key.Save();
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        if (kvp.Key.IsUnderVersionControl && kvp.Key.IsCheckedOut)
                        {
                            try
                            {
                                kvp.Key.CheckIn();
                            }
                            catch
                            {
                            }
                        }
                    }

                    if (kvp.Key != null)
                    {
                        kvp.Key.Dispose();
                    }
                }

                // Clearing the map means a second Dispose finds no documents to act on.
                this._attachments.Clear();
            }
        }

        /// <summary>Generate document parameters from parsed metadata setting.</summary>
        private class EmailCreateDocumentParameters : ICreateDocumentWorkParameters
        {
            private EATokenResolver _tokenResolver;
            private ImportProfile _profile;
            private IEATokenSubstituteContext _context;
            private LfMailMessage _message;

            /// <summary>Initializes a new instance of the EmailCreateDocumentParameters class.</summary>
            public EmailCreateDocumentParameters(EATokenResolver tokenResolver, ImportProfile profile, IEATokenSubstituteContext context, LfMailMessage message)
            {
                this._tokenResolver = tokenResolver;
                this._profile = profile;
                this._context = context;
                this._message = message;
            }

            /// <summary>
            /// Resolved and trimmed on each read. If the result is empty, the trimmed subject is
            /// used, and failing that, Untitled message. For example, a template resolving to
            /// spaces with a subject of " Invoice " gives Invoice.
            /// </summary>
            public string DocName
            {
                get
                {
                    var pDocName = _tokenResolver.Parse(_profile.DocumentSettings.DocName, _context).Trim();

                    if (String.IsNullOrEmpty(pDocName))
                    {
                        // try to get mail subject as doc name
                        if (_message != null && !string.IsNullOrEmpty(_message.Subject))
                        {
                            // need to trim end
                            pDocName = _message.Subject.Trim();
                            // A subject made only of whitespace passes the outer check but trims
                            // to empty, so it falls through to Untitled message.
                            if (!string.IsNullOrEmpty(pDocName))
                            {
                                return pDocName;
                            }
                        }

                        return "Untitled message";
                    }
                    else
                    {
                        return pDocName;
                    }
                }
            }

            public string FolderName
            {
                get
                {
                    // A fresh resolver set up with RegisterAllTokensAndServerTokens is built on
                    // every read instead of the shared one. The attachment and list documents
                    // reuse this folder through FolderName.
                    EATokenResolver sResolver = new EATokenResolver();
                    sResolver.RegisterAllTokensAndServerTokens();

                    return sResolver.Parse(_profile.DocumentSettings.DocFolder, _context);
                }
            }

            public string Extension
            {
                get
                {
                    return ".eml";
                }
            }

            /// <summary>
            /// eml is not in the default conversion list, so by default this returns the profile's
            /// document RetainExtension. Entries are not trimmed, so a custom list of "txt, eml"
            /// leaves " eml" unmatched and the setting still decides.
            /// </summary>
            public bool RetainExtension
            {
                get
                {
                    string conversionList = _profile.ImportSettings.ImportConversionList;
                    if (conversionList == null)
                        conversionList = "tif,tiff,bmp,pcx,jpg,jpeg,txt,gif,png";

                    List<string> extensionList = conversionList.Split(',').ToList();
                    string fileExtensionTrimmed = this.Extension.TrimStart('.');

                    bool convertible = extensionList.Contains(fileExtensionTrimmed, StringComparer.OrdinalIgnoreCase);

                    return !convertible && _profile.DocumentSettings.RetainExtension;
                }
            }

            public string VolName
            {
                get
                {
                    return _profile.DocumentSettings.DocVolume;
                }
            }

            /// <summary>
            /// Document collision handling
            /// </summary>
            public DocCollisionHandling DocCollisionHandler
            {
                get
                {
                    // Every collision setting other than AddNewVersion maps to creating a new,
                    // auto-renamed document.
                    if (_profile.DocumentSettings.CollisionHandler == CollisionHandlingDef.AddNewVersion)
                    {
                        return DocCollisionHandling.AddNewVersion;
                    }
                    else
                    {
                        return DocCollisionHandling.AddNewDocAutoRename;
                    }
                }
            }
        }

        /// <summary>Generate import parameters from parsed metadata setting.</summary>
        private class EmailImportSettings : IImportDocumentWorkSettings
        {
            private ImportProfile _profile;

            /// <summary>Initializes a new instance of the EmailImportSettings class.</summary>
            public EmailImportSettings(ImportProfile profile)
            {
                this._profile = profile;
            }

            /// <summary>
            /// Uses the same default list as the RetainExtension properties when the profile gives
            /// none.
            /// </summary>
            public string ImportConversionList
            {
                get
                {
                    if (this._profile.ImportSettings.ImportConversionList == null)
                        return "tif,tiff,bmp,pcx,jpg,jpeg,txt,gif,png";
                    else
                        return this._profile.ImportSettings.ImportConversionList;
                }
            }

            public bool ExtractEdocText
            {
                get
                {
                    return this._profile.ImportSettings.ExtractEdocText;
                }
            }

            public bool BurnPdfAnnotationsOnImage
            {
                get
                {
                    return this._profile.ImportSettings.BurnPdfAnnotationsOnImage;
                }
            }

            public bool PreservePdfAnnotations
            {
                get
                {
                    return this._profile.ImportSettings.PreservePdfAnnotations;
                }
            }

            public bool GeneratePagesOnPdfImport
            {
                get
                {
                    return this._profile.ImportSettings.GeneratePagesOnPdfImport;
                }
            }

            public int? PdfImportResolution
            {
                get
                {
                    // Zero or a negative resolution becomes null, so no resolution value is passed
                    // on.
                    if (_profile.ImportSettings.PdfImportResolution <= 0)
                        return null;
                    return _profile.ImportSettings.PdfImportResolution;
                }
            }

            public int PdfGeneratePageType
            {
                get
                {
                    return this._profile.ImportSettings.PdfGeneratePageType;
                }
            }

            public bool KeepPDFFile
            {
                get
                {
                    return this._profile.ImportSettings.KeepPDFFile;
                }
            }

            public int TextLinesPerPage
            {
                get
                {
                    int rtn = this._profile.ImportSettings.TextLinesPerPage;
                    // Zero or a negative value becomes Int32.MaxValue. For example, 0 lines per
                    // page is passed on as 2147483647.
                    return rtn <= 0 ? Int32.MaxValue : rtn;
                }
            }

            public string PdfPassword
            {
                get
                {
                    // An empty password is always returned, whatever the profile holds.
                    return string.Empty;
                }
            }
        }

        private class EmailImportDocumentSource : IImportDocumentSource
        {
            private byte[] _rawData;
            private AttachmentHandling _attachmentHandling;

            /// <summary>Initializes a new instance of the EmailImportDocumentSource class.</summary>
            public EmailImportDocumentSource(byte[] rawData, AttachmentHandling attachmentHandling)
            {
                _rawData = rawData;
                _attachmentHandling = attachmentHandling;
            }

            /// <summary>
            /// Each read builds a new stream. For FileSeperately, the attachments are removed from
            /// the raw message and the output stream is rewound to its start so the reader gets the
            /// whole stripped message. Otherwise the raw bytes are wrapped unchanged.
            /// </summary>
            public Stream Content
            {
                get
                {
                    if (_attachmentHandling == AttachmentHandling.FileSeperately)
                    {
                        // invoke the removal attachment functionality here.
                        var output = new MemoryStream();
                        var removal = new LfAttachmentRemoval();
                        removal.Remove(_rawData, output);
                        output.Seek(0, System.IO.SeekOrigin.Begin);
                        return output;
                    }
                    else
                    {
                        return new MemoryStream(_rawData);
                    }
                }
            }

            public string ContentType
            {
                get { return null; }
            }

            public string Extension
            {
                get { return ".eml"; }
            }

            public DocumentType Type
            {
                get { return DocumentType.Electronic; }
            }
        }

        private class EmailAssignMetadataParameters : IAssignMetadaParameters
        {
            private ImportProfile _profile;
            private EATokenResolver _tokenResolver;
            private IEATokenSubstituteContext _context;

            public EmailAssignMetadataParameters(ImportProfile profile, EATokenResolver tokenResolver, IEATokenSubstituteContext context)
            {
                this._profile = profile;
                this._tokenResolver = tokenResolver;
                this._context = context;
            }

            public string Template
            {
                get { return _profile.DocumentSettings.DocTemplate; }
            }

            /// <summary>
            /// Both dictionaries are rebuilt on every read, so each property access parses all
            /// tokens again against the context.
            /// </summary>
            public Dictionary<string, List<string>> LFFieldValue
            {
                get { return GetFieldValues(); }
            }

            public Dictionary<string, string> LFTagComment
            {
                get { return GetTagComments(); }
            }

            public bool SuppressErrors
            {
                get { return _profile.DocumentSettings.SuppressMetadataErrors; }
            }

            private Dictionary<string, List<string>> GetFieldValues()
            {
                Dictionary<string, List<string>> mdf = new Dictionary<string, List<string>>();

                foreach (FieldSettingsDef mdfSet in _profile.FieldSettings)
                {
                    List<string> fieldValue = new List<string>();

                    foreach (string token in mdfSet.Values)
                    {
                        // Parsed values are flattened into one list. Strings are added, string
                        // lists are expanded, DateTime values are formatted, and nulls and other
                        // types are dropped.
                        object v = _tokenResolver.ParseFieldValue(token, _context);
                        if (v != null)
                        {
                            if (v is string)
                            {
                                fieldValue.Add((string)v);
                            }
                            else if (v is List<string>)
                            {
                                fieldValue.AddRange((List<string>)v);
                            }
                            if (v is DateTime)
                            {
                                fieldValue.Add(FormatDateTime(v));
                            }
                        }
                    }

                    // Settings that name the same field are merged. Two settings for a field
                    // Author with values a and b give Author = [a, b].
                    if (!mdf.ContainsKey(mdfSet.FieldName))
                    {
                        mdf.Add(mdfSet.FieldName, fieldValue);
                    }
                    else
                    {
                        mdf[mdfSet.FieldName].AddRange(fieldValue);
                    }
                }

                return mdf;
            }

            private string FormatDateTime(object dt)
            {
                // DateTime.ToString without a format uses the current culture, so the stored text
                // depends on the culture settings of the process.
                return ((DateTime)dt).ToString();
            }

            private Dictionary<string, string> GetTagComments()
            {
                Dictionary<string, string> tags = new Dictionary<string, string>();

                foreach (TagSettingsDef ts in _profile.TagsSettings)
                {
                    string comment = _tokenResolver.Parse(ts.Comment, _context);

                    // Dictionary.Add throws on a duplicate key, so a tag name may appear only once
                    // in the tag settings.
                    tags.Add(ts.TagName, comment);
                }
                return tags;
            }
        }

        /// <summary>
        /// Holds the parameters for one attachment document. Folder, volume and mail name are
        /// copied from the mail's resolved values, while the name and extension come from the
        /// attachment.
        /// </summary>
        private class AttachmentCreateDocumentParameters : ICreateDocumentWorkParameters
        {
            private string _folder;
            private string _volume;
            private string _mailName;
            private ImportProfile _profile;
            private LfAttachment _attach;
            private IEATokenSubstituteContext _tokenSubstituter;
            private EATokenResolver _tokenResolver;

            /// <summary>Initializes a new instance of the AttachmentCreateDocumentParameters class.</summary>
            public AttachmentCreateDocumentParameters(string mailName, string folder, string volume, LfAttachment attach, ImportProfile profile, IEATokenSubstituteContext tokenSubstituter, EATokenResolver tokenResolver)
            {
                this._mailName = mailName;
                this._folder = folder;
                this._volume = volume;
                this._attach = attach;
                this._profile = profile;
                this._tokenSubstituter = tokenSubstituter;
                this._tokenResolver = tokenResolver;
            }

            /// <summary>
            /// With CustomizeAttachmentName, the resolved template replaces the file name entirely.
            /// An empty or whitespace result becomes the fallback name, so a mail named Invoice
            /// gives Untitled attachment of Invoice.
            /// </summary>
            public string DocName
            {
                get
                {
                    string attName = _attach.Name;
                    if (_profile.AttachmentSettings.CustomizeAttachmentName)
                    {
                        attName = _tokenResolver.Parse(_profile.AttachmentSettings.AttachmentName, this._tokenSubstituter);
                    }

                    if (String.IsNullOrEmpty(attName))
                    {
                        return string.Format("Untitled attachment of {0}", _mailName).Trim();
                    }
                    else
                    {
                        string rtn = attName.Trim();
                        if (string.IsNullOrEmpty(rtn))
                        {
                            return string.Format("Untitled attachment of {0}", _mailName).Trim();
                        }

                        return rtn;
                    }
                }
            }

            /// <summary>
            /// Empty for an unnamed attachment. Otherwise it is the suffix after the last period,
            /// dot included, or empty when the name has no period.
            /// </summary>
            public string Extension
            {
                get
                {
                    if (string.IsNullOrEmpty(_attach.Name))
                    {
                        return "";
                    }
                    return Path.GetExtension(_attach.Name);
                }
            }

            /// <summary>
            /// photo.JPG gives JPG, which matches jpg regardless of case, so the extension is not
            /// retained. report.pdf is not in the default list, so the attachment RetainExtension
            /// setting decides.
            /// </summary>
            public bool RetainExtension
            {
                get
                {
                    string conversionList = _profile.ImportSettings.ImportConversionList;
                    if (conversionList == null)
                        conversionList = "tif,tiff,bmp,pcx,jpg,jpeg,txt,gif,png";

                    List<string> extensionList = conversionList.Split(',').ToList();
                    string fileExtensionTrimmed = this.Extension.TrimStart('.');

                    bool convertible = extensionList.Contains(fileExtensionTrimmed, StringComparer.OrdinalIgnoreCase);

                    return !convertible && _profile.AttachmentSettings.RetainExtension;
                }
            }

            public string FolderName
            {
                get { return _folder; }
            }

            public string VolName
            {
                get { return _volume; }
            }

            /// <summary>
            /// Document collision handling
            /// </summary>
            public DocCollisionHandling DocCollisionHandler
            {
                get
                {
                    if (_profile.AttachmentSettings.CollisionHandler == CollisionHandlingDef.AddNewVersion)
                    {
                        return DocCollisionHandling.AddNewVersion;
                    }
                    else
                    {
                        return DocCollisionHandling.AddNewDocAutoRename;
                    }
                }
            }
        }

        private class AttachmentImportDocumentSource : IImportDocumentSource
        {
            private LfAttachment _attach;

            /// <summary>Initializes a new instance of the AttachmentImportDocumentSource class.</summary>
            public AttachmentImportDocumentSource(LfAttachment attach)
            {
                this._attach = attach;
            }

            /// <summary>
            /// Each read wraps the attachment's bytes in a new stream.
            /// </summary>
            public Stream Content
            {
                get { return new MemoryStream(this._attach.Content); }
            }

            public string ContentType
            {
                // MediaType is read directly from ContentType, so the attachment must carry a
                // content type.
                get { return this._attach.ContentType.MediaType; }
            }

            public string Extension
            {
                get
                {
                    string extension = "";
                    if (!string.IsNullOrEmpty(_attach.Name))
                    {
                        extension = Path.GetExtension(_attach.Name);
                    }
                    // .pdf is supplied only when the name gives no extension and the media type,
                    // compared in lower case, is application/pdf. An unnamed attachment of any
                    // other type keeps an empty extension.
                    if (String.IsNullOrEmpty(extension) && !string.IsNullOrEmpty(this._attach.ContentType.MediaType) && this._attach.ContentType.MediaType.ToLowerInvariant() == "application/pdf")
                    {
                        extension = ".pdf";
                    }

                    return extension;
                }
            }

            public DocumentType Type
            {
                get { return DocumentType.Auto; }
            }
        }

        /// <summary>
        /// Supplies the parameters for links between the mail and an attachment. The comment is
        /// resolved against the mail-level context, because the wrapper passes its own substituter
        /// rather than the attachment's.
        /// </summary>
        private class AttachmentLinkParameters : ILinkEntryParameters
        {
            private ImportProfile _profile;
            private EATokenResolver _tokenResolver;
            private IEATokenSubstituteContext _context;

            /// <summary>Initializes a new instance of the AttachmentLinkParameters class.</summary>
            public AttachmentLinkParameters(ImportProfile profile, EATokenResolver tokenResolver, IEATokenSubstituteContext context)
            {
                this._profile = profile;
                this._tokenResolver = tokenResolver;
                this._context = context;
            }

            public string Comment
            {
                get
                {
                    return _tokenResolver.Parse(_profile.AttachmentSettings.AttachmentLinkComment, this._context);
                }
            }

            public string SourceLinkName
            {
                // Link is called with the mail as source and the attachment as target, so these
                // two names label the two sides of that link.
                get { return _profile.AttachmentSettings.MessageToAttachmentLinkName; }
            }

            public string TargetLinkName
            {
                get { return _profile.AttachmentSettings.AttachmentToMessageLinkName; }
            }
        }

        private class DistributionListCreateDocumentParameters : ICreateDocumentWorkParameters
        {
            private string _folder;
            private string _volume;
            private string _mailName;
            private ImportProfile _profile;

            /// <summary>Initializes a new instance of the DistributionListCreateDocumentParameters class.</summary>
            public DistributionListCreateDocumentParameters(string folder, string volume, string mailName, ImportProfile profile)
            {
                // The arguments are folder, volume, then mail name, unlike the attachment
                // parameters where the mail name comes first. CreateDistributeList passes them in
                // this order.
                this._folder = folder;
                this._volume = volume;
                this._mailName = mailName;
                this._profile = profile;
            }

            public string DocName
            {
                get
                {
                    // For a mail named Invoice, the list is named Distribution list for Invoice.
                    return string.Format("Distribution list for {0}", _mailName).Trim();
                }
            }

            public string Extension
            {
                get { return ".txt"; }
            }

            /// <summary>
            /// txt is in the default conversion list, so this returns false unless a custom list
            /// leaves txt out. It reads the attachment RetainExtension setting, not the document
            /// one.
            /// </summary>
            public bool RetainExtension
            {
                get
                {
                    string conversionList = _profile.ImportSettings.ImportConversionList;
                    if (conversionList == null)
                        conversionList = "tif,tiff,bmp,pcx,jpg,jpeg,txt,gif,png";

                    List<string> extensionList = conversionList.Split(',').ToList();
                    string fileExtensionTrimmed = this.Extension.TrimStart('.');

                    bool convertible = extensionList.Contains(fileExtensionTrimmed, StringComparer.OrdinalIgnoreCase);

                    return !convertible && _profile.AttachmentSettings.RetainExtension;
                }

            }

            public string FolderName
            {
                get { return _folder; }
            }

            public string VolName
            {
                get { return _volume; }
            }

            /// <summary>
            /// Document collision handling
            /// </summary>
            public DocCollisionHandling DocCollisionHandler
            {
                get
                {
                    // Uses the attachment collision setting, not the document one.
                    if (_profile.AttachmentSettings.CollisionHandler == CollisionHandlingDef.AddNewVersion)
                    {
                        return DocCollisionHandling.AddNewVersion;
                    }
                    else
                    {
                        return DocCollisionHandling.AddNewDocAutoRename;
                    }
                }
            }
        }

        /// <summary>
        /// Serves as both the content source and the address provider. Reading Content passes this
        /// object to GenerateDistributionListWork, which can read the address lists through the
        /// explicit interface members.
        /// </summary>
        private class DistributionListImportDocumentSource : IImportDocumentSource, IDistributionListParameters
        {
            private LfMailMessage _message;

            /// <summary>Initializes a new instance of the DistributionListImportDocumentSource class.</summary>
            public DistributionListImportDocumentSource(LfMailMessage messsage)
            {
                _message = messsage;
            }

            public Stream Content
            {
                get
                {
                    var disGenWork = new GenerateDistributionListWork();
                    // The list is generated again on each read of Content.
                    return disGenWork.Generate(this);
                }
            }

            public string ContentType
            {
                get { return ""; }
            }

            public string Extension
            {
                get { return ".txt"; }
            }

            public DocumentType Type
            {
                get { return DocumentType.Auto; }
            }

            string[] IDistributionListParameters.Bcc
            {
                get { return ConstructStringList(_message.Bcc); }
            }

            string[] IDistributionListParameters.CC
            {
                get { return ConstructStringList(_message.Cc); }
            }

            string[] IDistributionListParameters.From
            {
                get { return ConstructStringList(_message.From); }
            }

            string[] IDistributionListParameters.To
            {
                get { return ConstructStringList(_message.To); }
            }

            /// <summary>
            /// A null list gives null rather than an empty array. Otherwise each address becomes
            /// its ToString text, in the original order.
            /// </summary>
            private string[] ConstructStringList(List<AddressWrapper> addrList)
            {
                if (addrList == null)
                {
                    return null;
                }

                string[] list = new string[addrList.Count];
                if (addrList != null)
                {
                    for (int i = 0; i < addrList.Count; i++)
                    {
                        list[i] = addrList[i].ToString();
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Has the same shape as AttachmentLinkParameters but reads the distribution list comment
        /// and link names. LinkEntry uses it with the mail as source and the list as target.
        /// </summary>
        private class DistributionListLinkParameters : ILinkEntryParameters
        {
            private ImportProfile _profile;
            private EATokenResolver _tokenResolver;
            private IEATokenSubstituteContext _context;

            /// <summary>Initializes a new instance of the DistributionListLinkParameters class.</summary>
            public DistributionListLinkParameters(ImportProfile profile, EATokenResolver tokenResolver, IEATokenSubstituteContext context)
            {
                this._profile = profile;
                this._tokenResolver = tokenResolver;
                this._context = context;
            }

            public string Comment
            {
                get
                {
                    return _tokenResolver.Parse(_profile.AttachmentSettings.DistributionListLinkComment, this._context);
                }
            }

            public string SourceLinkName
            {
                get { return _profile.AttachmentSettings.MessageToDistributionListLinkName; }
            }

            public string TargetLinkName
            {
                get { return _profile.AttachmentSettings.DistributionListToMessageLinkName; }
            }
        }
    }
}
