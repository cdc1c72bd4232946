/*
 * Imports a monitored XML listing file, which describes documents, pages and the files they
 * reference, into the repository through ImportEngine. ImportFile opens a session and resolves the
 * target folder and volume. It then calls ProcessXMLFile, which loads the XML, records referenced
 * paths, validates document names, substitutes tokens in field values, expands PDFs into page
 * images, converts images and runs OCR, and saves a temp copy if anything changed. The engine
 * processes the resulting path under a static lock. Temp files gathered in _tempFiles are deleted
 * in ImportFile's finally block, and the paths in _referencedFiles are deleted or moved together
 * with the listing file afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Obnevio.RepositoryAccess;
using Obnevio.RepositoryAccess.Common;
using Obnevio.DocumentServices;
using Obnevio.Imaging;
using Obnevio.PdfServices;
using System.Windows.Media.Imaging;
using Obnevio.ImportAgent.Library;
using Obnevio.ImportAgent.Logging;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Holds per-file state in two lists that are filled while the XML is prepared and are not
    /// cleared anywhere in this class, so they accumulate over the life of the instance.
    /// </summary>
    public sealed class ExecuteProfileXmlFile : ExecuteProfileFile
    {

        #region static variables

        /// <summary>
        /// Namespace URI bound to the LF prefix in every XmlNamespaceManager built here. XPath
        /// expressions written with "LF:" therefore match elements in this namespace whatever
        /// prefix the input file itself declares.
        /// </summary>
        private const string LFImportNamespace = @"http://obnevio.com/namespaces/importengine";
        private const string LFImportPrefix = "LF";
        
        /// <summary>
        /// Static, so it serializes ImportEngine.Process across all instances in the process. The
        /// XML preparation done by ProcessXMLFile runs before the lock is taken, so several files
        /// can be prepared concurrently while only one is processed by the engine.
        /// </summary>
        private static readonly object ImportXmlLock = new object();

        #endregion

        #region Fields

        /// <summary>
        /// Each referenced path paired with the fileref node it came from. LookupAllReferencedFiles
        /// fills this before any change to the DOM, so it holds the paths given in the input rather
        /// than temp files substituted later; GetReferencedFiles reads it for deletion and moving.
        /// </summary>
        private List<Tuple<string, System.Xml.XmlNode>> _referencedFiles;

        /// <summary>
        /// Every temp path created while processing: the rewritten XML, PDF page TIFFs, converted
        /// page images and copies of OCR output. ImportFile deletes them in its finally block.
        /// </summary>
        private List<string> _tempFiles;

        #endregion

        /// <summary>
        /// Resolves the OCR options for one imagepart by collecting ocrsettings elements from the
        /// part's ancestors, nearest first, and falling back to the DCC defaults passed in.
        /// </summary>
        private class OcrSettings
        {
            /// <summary>
            /// Ordered from the innermost ancestor outward (page, then document, then
            /// importengine), and GetAttributeAsString returns the first element that has the
            /// attribute, so an inner setting overrides an outer one.
            /// </summary>
            private List<XmlElement> _elements = new List<XmlElement>();
            /// <summary>
            /// Starts as the needOCR argument; an ocr attribute on an enclosing page element
            /// replaces it.
            /// </summary>
            private bool? _ocrOnPage;
            /// <summary>
            /// Language from the page's ocrlanguage attribute; stays null when no page ancestor
            /// sets it, which sends OcrLanguage to its fallbacks.
            /// </summary>
            private string _ocrLanguageOnPage;
            private DCCOcrSettings _defaultOCRSettings;

            public OcrSettings(XmlElement element, XmlNamespaceManager nsManager, bool needOCR, DCCOcrSettings ocrSettings)
            {
                _defaultOCRSettings = ocrSettings;
                _ocrOnPage = needOCR;
                // Walks from the given element up through its ancestors, inspecting each one once.
                while (element != null)
                {
                    if (element.LocalName == "page")
                    {
                        if (element.HasAttribute("ocr"))
                        {
                            // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0" (after
                            // trimming) and throws FormatException for anything else, which aborts
                            // processing of the image part.
                            _ocrOnPage = XmlConvert.ToBoolean(element.GetAttribute("ocr"));
                        }
                        if (element.HasAttribute("ocrlanguage"))
                        {
                            _ocrLanguageOnPage = element.GetAttribute("ocrlanguage");
                        }
                        XmlElement ocrElement = element.SelectSingleNode(LFXMLNameSpace.GetChildXpath("LF:ocrsettings", null), nsManager) as XmlElement;
                        if (ocrElement != null)
                        {
                            _elements.Add(ocrElement);
                            // The page's ocrsettings is taken out of the DOM once captured, so it
                            // is not passed on to ImportEngine. ProcessImagesInXML clones the page
                            // only after building this object, so the clones lack it as well. The
                            // document and importengine settings stay in place.
                            element.RemoveChild(ocrElement);
                        }
                    }
                    else if (element.LocalName == "importengine" || element.LocalName == "document")
                    {
                        XmlElement ocrElement = element.SelectSingleNode(LFXMLNameSpace.GetChildXpath("LF:ocrsettings", null), nsManager) as XmlElement;
                        if (ocrElement != null)
                        {
                            _elements.Add(ocrElement);
                        }
                    }

                    XmlElement parent = element.ParentNode as XmlElement;
                    // The root element's ParentNode is the XmlDocument, which is not an
                    // XmlElement, so the cast gives null and the walk ends there.
                    if (parent == null || parent == element)
                    {
                        break;
                    }
                    element = parent;
                }
            }

            public bool EnableOcr
            {
                get
                {
                    if (_ocrOnPage != null)
                    {
                        return _ocrOnPage.Value;
                    }
                    return GetAttributeAsBool("ocr", false);
                }
            }

            /// <summary>
            /// Precedence: the page's ocrlanguage attribute, then the nearest ocrsettings
            /// "language" attribute, then the default. Example: a page-level ocrsettings with
            /// language="" and a document-level one with language="German" gives "" from
            /// GetAttributeAsString, because the page element comes first, so the default language
            /// is used rather than "German".
            /// </summary>
            public string OcrLanguage
            {
                get
                {
                    if (_ocrLanguageOnPage != null)
                    {
                        return _ocrLanguageOnPage; ;
                    }
                    string ocrLanguage = GetAttributeAsString("language");
                    if (string.IsNullOrEmpty(ocrLanguage))
                    {
                        return _defaultOCRSettings.Ocr_Language;
                    }
                    return ocrLanguage;
                }
            }

            public bool Decolumnize
            {
                get
                {
                    // Like the properties below, the nearest ocrsettings attribute wins and the
                    // DCC default applies only when no collected element has the attribute.
                    return GetAttributeAsBool("decolumnize", _defaultOCRSettings.Ocr_Decolumnize);
                }
            }

            public bool AutoOrient
            {
                get
                {
                    return GetAttributeAsBool("autoOrient", _defaultOCRSettings.IsAutomaticallyRotate());
                }
            }

            public int Orientation
            {
                get
                {
                    return GetAttributeAsInt("orientation", _defaultOCRSettings.GetRotateAmountInDegree());
                }
            }

            public int OptimizationMode
            {
                get
                {
                    return GetAttributeAsInt("optimizationMode", _defaultOCRSettings.Ocr_Optimization);
                }
            }

            private bool GetAttributeAsBool(string attrName, bool defaultValue)
            {
                string attribute = GetAttributeAsString(attrName);
                if (attribute != null)
                {
                    return XmlConvert.ToBoolean(attribute);
                }
                return defaultValue;
            }

            /// <summary>
            /// An attribute that is present but empty still counts as found, so an empty value
            /// stops the search and outer elements are not consulted.
            /// </summary>
            private string GetAttributeAsString(string attrName)
            {
                foreach (XmlElement element in _elements)
                {
                    if (element.HasAttribute(attrName))
                    {
                        return element.GetAttribute(attrName);
                    }
                }
                return null;
            }

            private int GetAttributeAsInt(string attrName, int defaultValue)
            {
                string attribute = GetAttributeAsString(attrName);
                if (attribute != null)
                {
                    // Throws FormatException for non-integer text such as "90deg"; the value is
                    // not range-checked here.
                    return XmlConvert.ToInt32(attribute);
                }
                return defaultValue;
            }
        }

        public ExecuteProfileXmlFile(ExecuteProfile eProfile, Profile profile, ISettingProvider settingProvider, LongFileInfo file)
            : base(eProfile, profile, settingProvider, file)
        {
            // Both lists start empty; they are filled while the listing file is processed and read
            // by the delete and move overrides.
            this._referencedFiles = new List<Tuple<string, XmlNode>>();
            this._tempFiles = new List<string>();
        }

        /// <summary>
        /// Returns false, without touching the file, when no session can be obtained; returns true
        /// when the engine finishes; on any failure it logs the error and rethrows it.
        /// </summary>
        public override bool ImportFile(ExecutionContext context)
        {
            Session hDatabase;
            bool isRepositoryOpen;
            if (!_eProfile.TryGetSession(_profile, out hDatabase, out isRepositoryOpen))
            {
                return false;
            }

            IIATokenSubstituteContext tokenContext = _tokenSubstituteContext;
            LongFileInfo monitorFile = _file;
            Profile profile = this._profile;
            // Set when the inner catch has already logged the failure, so the outer catch does not
            // log the same exception a second time.
            bool logged = false;
            try
            {
                String folderName = GetFolderName(hDatabase, profile, tokenContext);
                FolderInfo folder = GetFolder(hDatabase, folderName, true);
                VolumeInfo pVolumeInfo = GetImportVolume(profile, folder);

                var xmlImportEngine = new ImportEngine(hDatabase);
                xmlImportEngine.IgnoreErrorAndContinue = false;
                xmlImportEngine.RootPath = folder.Path;
                // An empty volume name is passed when the profile resolves no import volume for
                // the folder.
                xmlImportEngine.VolumeName = pVolumeInfo == null ? "" : pVolumeInfo.Name;
                try
                {
                    // Runs outside the lock and returns either the original path or a temp file
                    // holding the modified XML.
                    String xmlPath = ProcessXMLFile(context, hDatabase, UserAttributesUtil.GetBurnPdfAnnotationAttr(hDatabase));
                    lock (ImportXmlLock)
                    {
                        xmlImportEngine.Process(xmlPath);
                    }
                }
                catch (Exception ex)
                {
                    LfIALogWrapper.XmlImportError(String.Format(Library.Resources.ResMan.GetString("ErrorImportingListXFile"), monitorFile.FullName, profile.ProfileName), ex);
                    // After a fatal error, the errors the engine had collected before it stopped
                    // are logged too, each as an error.
                    foreach (ImportEngineException importException in xmlImportEngine.GetAllLoggedExceptions())
                    {
                        LfIALogWrapper.XmlImportError(String.Format(Library.Resources.ResMan.GetString("ErrorImportingListXFile"), monitorFile.FullName, profile.ProfileName), importException);
                    }

                    logged = true;
                    throw;
                }

                // When Process returns normally, any exceptions the engine still collected did not
                // stop the import, so they are logged only as warnings.
                foreach (ImportEngineException importException in xmlImportEngine.GetAllLoggedExceptions())
                {
                    LfIALogWrapper.XmlImportWarning(String.Format(Library.Resources.ResMan.GetString("ErrorImportingListFileNonCritical"), monitorFile.FullName, profile.ProfileName), importException);
                }
            }
            catch (Exception ex)
            {
                if (!logged)
                {
                    LfIALogWrapper.XmlImportError(String.Format(Library.Resources.ResMan.GetString("ErrorImportingListXFile"), monitorFile.FullName, profile.ProfileName), ex);
                }
                throw;
            }
            finally
            {
                // Runs on success and on failure; each deletion failure is swallowed so that one
                // locked file neither stops the remaining deletions nor replaces the exception
                // already in flight.
                foreach (String strTempFile in _tempFiles)
                {
                    try
                    {
                        DeleteTempFile(strTempFile);
                    }
                    catch
                    {
                    }
                }
            }
            return true;
        }

        protected override void DeleteFileInternal()
        {
            // Unless the profile keeps referenced files, each distinct referenced file is deleted
            // before the base class deletes the listing file itself. A failed deletion is logged
            // and the loop continues.
            if (!this._profile.bLeaveReferencedFiles)
            {
                foreach (var file in GetReferencedFiles())
                {
                    try
                    {
                        LongFile.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        LfIALogWrapper.DeleteError(String.Format(Library.Resources.ResMan.GetString("ErrorDeleteFile"), file, ex.Message), ex.StackTrace);
                    }
                }
            }

            base.DeleteFileInternal();
        }

        protected override void MoveFileInternal(string strDestinationFolder, bool isError = false)
        {
            if (!this._profile.bLeaveReferencedFiles)
            {
                // Referenced files follow the listing file only on a normal move; when isError is
                // set they are left where they are.
                if (!isError)
                {
                    foreach (var file in GetReferencedFiles())
                    {
                        try
                        {
                            MoveFile(strDestinationFolder, new LongFileInfo(file));
                        }
                        catch (Exception ex)
                        {
                            LfIALogWrapper.MoveError(String.Format(Library.Resources.ResMan.GetString("ErrorMoveFile"), file, strDestinationFolder, ex.Message), ex.StackTrace);
                        }
                    }
                }


            }

            base.MoveFileInternal(strDestinationFolder, false);
        }

        /// <summary>
        /// Removes duplicates with a case-insensitive comparison and keeps first-occurrence order.
        /// Example: "D:\in\a.tif" followed by "d:\IN\A.TIF" yields a single entry, "D:\in\a.tif".
        /// Each lookup scans the whole list, so the cost grows quadratically with the number of
        /// references.
        /// </summary>
        private ICollection<string> GetReferencedFiles()
        {
            List<string> files = new List<string>();
            foreach (var node in this._referencedFiles)
            {
                if (files.FindIndex(r =>
                {
                    return string.Compare(node.Item1, r, true) == 0; ;
                }) == -1)
                {
                    files.Add(node.Item1);
                }
            }
            return files;
        }

        /// <summary>
        /// The order of the steps matters. Referenced paths are recorded before anything rewrites
        /// fileref values. Validation runs before any change. ExtractPDFPages adds the
        /// ispdfimage-marked imageparts that ProcessImagesInXML later consumes, so extraction must
        /// come before image processing.
        /// </summary>
        private String ProcessXMLFile(ExecutionContext context, Session LFDatabase, bool willBurnPdfAnnotation)
        {
            var xmlDocument = new XmlDocument();
            using (Stream docStream = LongFile.OpenRead(this._file.FullName))
            using (XmlReader xmlReader = XmlReader.Create(docStream))
            {
                xmlDocument.Load(xmlReader);
            }

            // Must run first: later steps replace fileref values with temp paths, and only the
            // paths in the original input should be deleted or moved afterwards.
            LookupAllReferencedFiles(xmlDocument);

            bool isModified = false;
            // Throws before any other step when a document lacks a usable name, so no temp files
            // are created for an invalid listing.
            ValidateXmlDocument(xmlDocument);

            // Each step is always called; the if statements only record whether any of them
            // changed the DOM.
            if (ReplaceTokensInXml(xmlDocument, LFDatabase))
            {
                isModified = true;
            }

            if (ExtractPDFPages(xmlDocument, willBurnPdfAnnotation, LFDatabase))
            {
                isModified = true;
            }

            if (ProcessImagesInXML(context, xmlDocument))
            {
                isModified = true;
            }

            if (isModified)
            {
                string newPath = LongPath.GetTempFileName();
                // Registered before the write so the file is still cleaned up if saving fails
                // partway.
                this._tempFiles.Add(newPath);
                using (Stream newStream = LongFile.OpenWrite(newPath))
                using (XmlWriter xmlWriter = XmlWriter.Create(newStream, new XmlWriterSettings() { Indent = false }))
                {
                    xmlDocument.Save(xmlWriter);
                }

                return newPath;
            }

            // Nothing changed, so the engine reads the original listing file directly and no temp
            // copy is made.
            return this._file.FullName;
        }

        /// <summary>
        /// Finds the single file that a document refers to, for token substitution. Child names are
        /// compared as qualified names ignoring case, so these elements must be written with the LF
        /// prefix in the input. Returns false when the document holds more than one candidate.
        /// </summary>
        private bool RetrieveFileNode(XmlNode lfDocNode, out string fileRef)
        {
            List<XmlNode> electronicDocNodes = new List<XmlNode>();
            List<XmlNode> pageNodes = new List<XmlNode>();
            int numElectronicDocNodes = 0;
            int numPageNodes = 0;

            //retrieve all <LF:electronic_document> nodes and all child <LF:pages> nodes
            if (lfDocNode.ChildNodes.Count != 0)
            {
                foreach (XmlNode childNode in lfDocNode.ChildNodes)
                {
                    if (string.Equals(childNode.Name, "LF:electronic_document", StringComparison.OrdinalIgnoreCase))
                    {
                        electronicDocNodes.Add(childNode);
                        numElectronicDocNodes++;
                    }
                    else if (string.Equals(childNode.Name, "LF:pages", StringComparison.OrdinalIgnoreCase) && childNode.ChildNodes != null)
                    {
                        // Every child of every pages element counts as a page, so two pages
                        // elements with one page each give numPageNodes == 2 and no file is
                        // chosen.
                        foreach (XmlNode pageNode in childNode.ChildNodes)
                        {
                            pageNodes.Add(pageNode);
                            numPageNodes++;
                        }
                    }
                }
            }

            //e-doc, one child document
            if (numElectronicDocNodes == 1)
            {
                if (electronicDocNodes[0].ChildNodes.Count != 0)
                {
                    foreach (XmlNode eDocChildNode in electronicDocNodes[0].ChildNodes)
                    {
                        if (string.Equals(eDocChildNode.Name, "LF:fileref", StringComparison.OrdinalIgnoreCase))
                        {
                            // A fileref without a ref attribute makes Attributes["ref"] null, and
                            // reading Value throws NullReferenceException.
                            fileRef = eDocChildNode.Attributes["ref"].Value;
                            return true;
                        }
                    }
                }

                fileRef = null;
                return false;
            }

            //pageDocument, one child pages
            if (numPageNodes == 1)
            {
                XmlNode pageNode = pageNodes[0];
                int iNumImageParts = 0;
                int iNumTextParts = 0;
                XmlNode imagepartNode = null;
                XmlNode textpartNode = null;
                if (pageNode.ChildNodes.Count != 0)
                {
                    foreach (XmlNode pageChildNode in pageNode.ChildNodes)
                    {
                        if (string.Equals(pageChildNode.Name, "LF:imagepart", StringComparison.OrdinalIgnoreCase))
                        {
                            imagepartNode = pageChildNode;
                            iNumImageParts++;
                        }
                        else if (string.Equals(pageChildNode.Name, "LF:textpart", StringComparison.OrdinalIgnoreCase))
                        {
                            textpartNode = pageChildNode;
                            iNumTextParts++;
                        }
                    }
                }

                //one imagepart or one textpart (if no imagepart), one fileref child node
                if (iNumImageParts <= 1 && iNumTextParts <= 1)
                {
                    XmlNode fileNode = (imagepartNode == null) ? textpartNode : imagepartNode;
                    if (fileNode.ChildNodes != null)
                    {
                        foreach (XmlNode partChild in fileNode.ChildNodes)
                        {
                            if (string.Equals(partChild.Name, "LF:fileref", StringComparison.OrdinalIgnoreCase))
                            {
                                fileRef = partChild.Attributes["ref"].Value;
                                return true;
                            }
                        }
                    }
                }
            }

            //do nothing if >1 electronic document nodes or >1 page nodes.
            fileRef = null;
            return false;
        }

        /// <summary>
        /// Rewrites every field_value under the document's metadata/field_values with the value
        /// resolved through token substitution against the referenced file. Returns false when that
        /// structure is missing, and true once the nodes have been replaced.
        /// </summary>
        private bool ReplaceFieldValueNode(XmlNode lfDocNode, string fileRef, Session lfDatabase)
        {
            XmlNode lfMetadataNode = null;
            List<XmlNode> fieldValueNodes = new List<XmlNode>();
            Dictionary<string, List<string>> listFieldValues = new Dictionary<string, List<string>>();
            Dictionary<string, object[]> valueLookup = new Dictionary<string, object[]>();

            var file = new LongFileInfo(fileRef);
            IIATokenSubstituteContext[] contexts = null;
            // The extension picks the context: .msg and .eml files get their own message contexts,
            // anything else a plain file context. In each case this instance is listed after the
            // file-specific context in the cascade.
            if (string.Compare(file.Extension, ".msg", StringComparison.OrdinalIgnoreCase) == 0)
            {
                contexts = new IIATokenSubstituteContext[]{
                    new ExecuteProfileMsgFile(_eProfile, _profile, _settingProvider, file),
                    this
                };
            }
            else if (string.Compare(file.Extension, ".eml", StringComparison.OrdinalIgnoreCase) == 0)
            {
                contexts = new IIATokenSubstituteContext[]{
                    new ExecuteProfileEmlFile(_eProfile, _profile, _settingProvider, file),
                    this
                };
            }
            else
            {
                contexts = new IIATokenSubstituteContext[]{
                    new IAFileTokenSubstituteContext(this._profile.strMonitoredDirectory, file, this._profile.strUsername),
                    this
                };
            }

            if (contexts == null)
            {
                return false;
            }

            var tContext = new IACascadeTokenSubstituteContext(contexts);

            //retrieve lf:metadata and field value nodes
            if (lfDocNode.ChildNodes.Count != 0)
            {
                foreach (XmlNode childNode in lfDocNode.ChildNodes)
                {
                    if (string.Equals(childNode.Name, "LF:metadata", StringComparison.OrdinalIgnoreCase))
                    {
                        lfMetadataNode = childNode;
                        break;
                    }
                }
            }

            //only replace field values for 'lf:document' with 'lf:metadata' node and children 'field_value' nodes
            if (lfMetadataNode == null)
            {
                return false;
            }

            if (lfMetadataNode.ChildNodes.Count == 0)
            {
                return false;
            }

            XmlNode lfFieldValuesNode = null;
            foreach (XmlNode childNode in lfMetadataNode.ChildNodes)
            {
                if (string.Equals(childNode.Name, "LF:field_values", StringComparison.OrdinalIgnoreCase))
                {
                    lfFieldValuesNode = childNode;
                    break;
                }
            }

            if (lfFieldValuesNode == null)
            {
                return false;
            }

            // Every child of field_values is treated as a field_value and must carry a name
            // attribute, otherwise reading it throws NullReferenceException.
            XmlNodeList valueNodes = lfFieldValuesNode.ChildNodes;
            if (valueNodes.Count == 0)
            {
                return false;
            }

            //get list of field names from LF:field_value node's name attribute
            //look up values for unique field names
            foreach (XmlNode valueNode in valueNodes)
            {
                fieldValueNodes.Add(valueNode);
                string fieldName = valueNode.Attributes["name"].Value;

                // Groups the raw texts by field name in document order. Example: two field_value
                // nodes named "Author" holding "%(A)" and "x" give listFieldValues["Author"] =
                // ["%(A)", "x"].
                if (!listFieldValues.ContainsKey(fieldName))
                {
                    List<string> values = new List<string>();
                    values.Add(valueNode.InnerText);
                    listFieldValues.Add(fieldName, values);
                }
                else
                {
                    List<string> values = listFieldValues[fieldName];
                    values.Add(valueNode.InnerText);
                    listFieldValues[fieldName] = values;
                }
            }

            foreach (KeyValuePair<string, List<string>> pair in listFieldValues)
            {
                // One lookup per distinct field name, and GetFieldValue receives all raw values of
                // that field at once.
                FieldInfo lfFieldInfo = Field.GetInfo(pair.Key, lfDatabase);
                List<string> valueToReplace = pair.Value;
                object[] valueFound = GetFieldValue(null, lfFieldInfo, valueToReplace.ToArray(), tContext);
                // An empty result is stored as null, so every node of that field later gets empty
                // text, since Convert.ToString(null) returns "".
                if (valueFound.Length == 0)
                {
                    // The key is the repository field name, while the replacement loop looks
                    // values up by the attribute text. The two must match exactly, or
                    // valueLookup[fieldName] throws KeyNotFoundException.
                    valueLookup.Add(lfFieldInfo.Name, null);
                }
                else
                {
                    valueLookup.Add(lfFieldInfo.Name, valueFound);
                }
            }

            //replace each field_value node
            Dictionary<string, int> mCountOccurrences = new Dictionary<string, int>();
            foreach (XmlNode fieldValueNode in fieldValueNodes)
            {
                // A deep clone keeps the element's name and attributes; only its text is then
                // replaced.
                XmlNode nodeWithNewValue = fieldValueNode.CloneNode(true);

                string fieldName = fieldValueNode.Attributes["name"].Value;
                object[] values = valueLookup[fieldName];

                if (!mCountOccurrences.ContainsKey(fieldName))
                {
                    mCountOccurrences.Add(fieldName, 0);
                }
                else
                {
                    mCountOccurrences[fieldName]++;
                }
                int index = mCountOccurrences[fieldName];

                // Assumes GetFieldValue returned at least as many values as there are nodes for
                // the field. If it returned fewer, values[index] throws IndexOutOfRangeException.
                object value = (values != null) ? values[index] : null;
                if (value is DateTime)
                {
                    nodeWithNewValue.InnerText = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss"); //LF:dt_serializedformat is "yyyy-MM-ddTHH:mm:ss" which we don't want
                }
                else if (value is TimeOfDay)
                {
                    nodeWithNewValue.InnerText = ((TimeOfDay)value).ToString("HH:mm:ss"); //LF:tod_serializedformat is "yyyy-MM-ddTHH:mm:ss" which we don't want
                }
                else
                {
                    nodeWithNewValue.InnerText = Convert.ToString(value);
                }

                // Replacement is safe during the loop because the loop walks the separate
                // fieldValueNodes list rather than the live ChildNodes collection it is changing.
                lfFieldValuesNode.ReplaceChild(nodeWithNewValue, fieldValueNode);
            }

            // Reports a modification even when every resolved value equals the original text.
            return true;
        }

        private bool ReplaceTokensInXml(XmlDocument document, Session lfDatabase)
        {
            XmlNamespaceManager mgr = new XmlNamespaceManager(document.NameTable);
            mgr.AddNamespace(LFImportPrefix, LFImportNamespace);

            //get the lf:document nodes
            XmlNodeList lfDocNodes = document.SelectNodes(LFXMLNameSpace.GetXPath(@"LF:document"), mgr);

            bool modified = false;
            if (lfDocNodes.Count != 0)
            {
                foreach (XmlNode lfDocNode in lfDocNodes)
                {
                    string fileRef = null;
                    if (RetrieveFileNode(lfDocNode, out fileRef))
                    {
                        // The call is placed before || so that it runs for every document; with
                        // modified first, short-circuiting would skip later documents once one had
                        // changed.
                        modified = this.ReplaceFieldValueNode(lfDocNode, fileRef, lfDatabase) || modified;
                    }
                }
            }

            return modified;
        }

        /// <summary>
        /// Runs only when the profile enables PDF page generation. Each PDF electronic_document
        /// without a pages child is rendered to a multi-page TIFF and gets a new
        /// pages/page/imagepart subtree. Returns true as soon as there is at least one candidate,
        /// even if every extraction fails.
        /// </summary>
        private bool ExtractPDFPages(XmlDocument document, bool willBurnPdfAnnotation, Session session)
        {
            if (this._profile.bGeneratePDFPages)
            {
                XmlNamespaceManager mgr = new XmlNamespaceManager(document.NameTable);
                mgr.AddNamespace(LFImportPrefix, LFImportNamespace);
                XmlNodeList eDocs = document.SelectNodes(LFXMLNameSpace.GetXPath(@"LF:electronic_document"), mgr);

                // Candidates are collected first so that the DOM can be changed afterwards without
                // altering the node list being enumerated.
                List<XmlNode> nodePdfPageExtractor = new List<XmlNode>();

                foreach (XmlNode eDocNode in eDocs)
                {
                    // The extension attribute is required, since a missing one throws
                    // NullReferenceException. A leading dot is stripped, so ".PDF" becomes "PDF"
                    // and then matches "pdf" ignoring case.
                    string ext = eDocNode.Attributes["extension"].Value;
                    if (!string.IsNullOrEmpty(ext) && ext[0] == '.')
                    {
                        ext = ext.Remove(0, 1);
                    }
                    // Documents that already have pages are skipped, so an input that lists its
                    // pages explicitly is never rendered again.
                    if ((string.Compare(ext, @"pdf", true)) == 0 && (eDocNode.SelectNodes(LFXMLNameSpace.GetChildXpath(@"LF:pages"), mgr).Count == 0))
                    {
                        nodePdfPageExtractor.Add(eDocNode);
                    }
                }

                if (nodePdfPageExtractor.Count == 0)
                {
                    return false;
                }

                PdfExtractor pdfProcessor = new PdfExtractor("YOUR-PDF-EXTRACTOR-LICENSE-KEY");
                // One extractor is configured from the profile flags and reused for every PDF in
                // the file.
                pdfProcessor.ImportPages = true;
                pdfProcessor.ImportImages = true;
                pdfProcessor.ImportEdoc = this._profile.bKeepOriginalPDF;
                pdfProcessor.ImportAnnotations = this._profile.bPreseverPDFAnnotation;
                pdfProcessor.ImportText = !this._profile.bIgnoreNativeText;
                pdfProcessor.MonochromeImages = false;
                pdfProcessor.RecompressImages = false;

                // With a custom DPI the profile's resolution is applied and direct image
                // extraction is turned off together.
                if (this._profile.bUseCustomDPI)
                {
                    pdfProcessor.ImageResolution = this._profile.nPDFImageDPI;
                    pdfProcessor.UseDirectImageExtraction = false;
                }

                // Annotations are added to the rendered content only when ImportFile found the
                // burn-annotation user attribute set.
                if (willBurnPdfAnnotation)
                {
                    pdfProcessor.PDFContent = PdfExtractor.PDFContentType.Optimized | PdfExtractor.PDFContentType.Annotations;
                }
                else
                {
                    pdfProcessor.PDFContent = PdfExtractor.PDFContentType.Optimized;
                }
                foreach (XmlNode pdfNode in nodePdfPageExtractor)
                {
                    XmlNode xmlFilePath = pdfNode.SelectSingleNode(LFXMLNameSpace.GetChildXpath(@"LF:fileref"), mgr);
                    if (xmlFilePath != null)
                    {
                        string pdfPagePath = xmlFilePath.Attributes["ref"].Value;
                        if (!string.IsNullOrEmpty(pdfPagePath))
                        {
                            // Registered before extraction so the output is deleted even if
                            // rendering fails midway.
                            string outputPath = LongPath.GetTempFileName();
                            this._tempFiles.Add(outputPath);
                            try
                            {
                                pdfProcessor.GetPDFPagesImageAsTiff(pdfPagePath, outputPath);

                                // --- add new nodes to the DOM
                                XmlAttribute newNodeAttribute = document.CreateAttribute(@"ref");
                                newNodeAttribute.Value = outputPath;
                                // Created in the import namespace with the LF prefix, so later
                                // XPath queries and RetrieveFileNode's qualified-name checks both
                                // match the new elements.
                                XmlElement newFileRefNode = document.CreateElement(@"LF:fileref", LFImportNamespace);
                                newFileRefNode.Attributes.Append(newNodeAttribute);

                                XmlElement newImagePartNode = document.CreateElement(@"LF:imagepart", LFImportNamespace);
                                newImagePartNode.AppendChild(newFileRefNode);

                                XmlAttribute isPDFImage = document.CreateAttribute("ispdfimage");
                                // Marker read and removed by ProcessImagesInXML, which uses it to
                                // pick the PDF-page conversion rules.
                                isPDFImage.Value = "1";
                                newImagePartNode.Attributes.Append(isPDFImage);

                                XmlElement newPageNode = document.CreateElement(@"LF:page", LFImportNamespace);
                                XmlAttribute ocrPage = document.CreateAttribute("ocr");
                                // The page's ocr attribute is what OcrSettings picks up first; it
                                // is "true" only when both fast text generation and OCR of images
                                // are enabled in the profile.
                                ocrPage.Value = this._profile.bFastGenerateText && this._profile.bOCRImages ? "true" : "false"; // default ocr value
                                newPageNode.Attributes.Append(ocrPage);
                                newPageNode.AppendChild(newImagePartNode);

                                XmlElement newPagesNode = document.CreateElement(@"LF:pages", LFImportNamespace);
                                newPagesNode.AppendChild(newPageNode);

                                // The pages element is appended as the last child of the
                                // electronic_document's parent, the document.
                                pdfNode.ParentNode.AppendChild(newPagesNode);

                                // --- delete the old electronic document node unless the original PDF is kept
                                if (!this._profile.bKeepOriginalPDF)
                                {
                                    pdfNode.ParentNode.RemoveChild(pdfNode);
                                }

                            }
                            catch (Exception e)
                            {
                                // A failed PDF is logged and skipped: its electronic_document
                                // stays unchanged and the remaining PDFs are still processed.
                                LfIALogWrapper.PdfExtractError(String.Format(Library.Resources.ResMan.GetString("ErrorExtractPDFPages"), pdfPagePath, e.Message), e.StackTrace);
                            }
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Normalizes every imagepart: decodes the referenced image, writes one output file per
        /// frame (converted or copied), gives the page textpart and locationpart siblings, clones
        /// the page once per extra frame, then fills in each page's file references, running OCR
        /// where enabled. Returns true if any imagepart had a non-empty file reference.
        /// </summary>
        private bool ProcessImagesInXML(ExecutionContext context, XmlDocument document)
        {
            Session hDatabase;
            bool isRepositoryOpen;
            if (!_eProfile.TryGetSession(_profile, out hDatabase, out isRepositoryOpen))
            {
                return false;
            }

            bool hasImageReference = false;
            UserAttributeSettings uas = new UserAttributeSettings(hDatabase);
            // Remains 25 for page type 1; types 2 and 3 take the quality from the user attribute
            // settings. It is used only for images from extracted PDF pages.
            int quality = 25;
            bool isBlackAndWhite;
            switch (this._profile.nGeneratePageType)
            {
                case 1:
                    isBlackAndWhite = true;
                    break;
                case 2:
                    isBlackAndWhite = false;
                    quality = uas.StandardColorDocument;
                    break;
                case 3:
                    isBlackAndWhite = false;
                    quality = uas.HighQualityColorDocument;
                    break;
                default:
                    // Any other page type throws before any image part is examined, even for a
                    // listing with no imageparts.
                    throw new NotSupportedException();
            }

            XmlNamespaceManager mgr = new XmlNamespaceManager(document.NameTable);
            mgr.AddNamespace(LFImportPrefix, LFImportNamespace);
            XmlNodeList imagePartNodes = document.SelectNodes(LFXMLNameSpace.GetXPath(@"LF:imagepart"), mgr);
            foreach (XmlNode imagePartNode in imagePartNodes)
            {
                XmlAttribute attr = imagePartNode.Attributes["ispdfimage"];
                // The marker is removed before the page is cloned, so neither the copies nor the
                // XML given to the engine carry it.
                bool ispdfimgage = attr?.Value == "1";
                if (ispdfimgage) //remove attributes for PDF page node before processing attributes
                {
                    imagePartNode.Attributes.Remove(attr);
                }
         
                // When UseProfileOcrSettings is true, the profile's OCR settings and its fast-OCR
                // flag replace the global DCC settings; otherwise OCR is off unless the XML turns
                // it on.
                var ocrSettings = _settingProvider.GetSettings().DccOcrSettings;
                var fastOcr= false; 
                if(UseProfileOcrSettings())
                {
                    fastOcr= this._profile.bFastGenerateText && this._profile.bOCRImages;
                    ocrSettings=GetProfileDCCOcrSettings();

                }
                // Built before the page is cloned, and its constructor removes the page's
                // ocrsettings element.
                OcrSettings importSettings = new OcrSettings(imagePartNode as XmlElement, mgr, fastOcr, ocrSettings);
                // Each imagepart must have a fileref child with a ref attribute; otherwise this
                // line throws NullReferenceException and the import fails.
                string filename = imagePartNode.SelectSingleNode(LFXMLNameSpace.GetChildXpath(@"LF:fileref"), mgr).Attributes["ref"].Value;
                if (!String.IsNullOrEmpty(filename))
                {
                    try
                    {
                        hasImageReference = true;
                        List<string> convertedFiles = new List<string>();
                        using (Stream imageStream = LongFile.OpenRead(filename))
                        {
                            LfiBitmapDecoder decoder = new LfiBitmapDecoder(imageStream, BitmapCreateOptions.PreservePixelFormat);
                            // One output file is produced per frame, so a three-page TIFF yields
                            // three entries in convertedFiles and three page nodes.
                            for (int i = 0, iEnd = decoder.Frames.Count; i < iEnd; i++)
                            {
                                if (!ispdfimgage)
                                {
                                    // Check if greyscale or color (anything over 8bpp is greyscale or color)
                                    if (decoder.Frames[i].Format.BitsPerPixel > 8)
                                    {
                                        string outfile = LongPath.GetTempFileName();
                                        this._tempFiles.Add(outfile);

                                        LfiImageConverter converter = new LfiImageConverter();
                                        converter.Quality = uas.JPEGCompression;
                                        converter.ConvertFile(filename, i, outfile, LfiContainerFormat.Jpeg, LfiBitmapCodec.JPEG_LOSSY);
                                        convertedFiles.Add(outfile);
                                    }
                                    else
                                    {
                                        bool isServerCompatible = true;
                                        bool isColor = this.IsColorBasedOnPaletteType(decoder.Frames[i]); // do not trust metadata
                                        // A frame is kept as it is when it passes
                                        // IsServerCompatible, is already in the default
                                        // black-and-white or color format and codec for its kind,
                                        // or is inside a JPEG container while PreserveJPEG is set.
                                        isServerCompatible = this.IsServerCompatible(decoder, i);
                                        if ((!isColor) && (decoder.ContainerFormat == uas.DefaultBWFormat) && (decoder.Frames[i].Codec == uas.DefaultBWCodec))
                                        {
                                            isServerCompatible = true;
                                        }
                                        if ((isColor) && (decoder.ContainerFormat == uas.DefaultColorFormat) && (decoder.Frames[i].Codec == uas.DefaultColorCodec))
                                        {
                                            isServerCompatible = true;
                                        }
                                        if ((uas.PreserveJPEG) && (decoder.ContainerFormat == LfiContainerFormat.Jpeg))
                                        {
                                            isServerCompatible = true;
                                        }

                                        // Every branch below registers this path for cleanup and
                                        // adds it to convertedFiles.
                                        string outfile = LongPath.GetTempFileName();
                                        if (!isServerCompatible)
                                        {
                                            this._tempFiles.Add(outfile);

                                            LfiImageConverter converter = new LfiImageConverter();
                                            converter.Quality = uas.JPEGCompression;
                                            if (!isColor)
                                            {
                                                converter.ConvertFile(filename, i, outfile, uas.DefaultBWFormat, uas.DefaultBWCodec);
                                            }
                                            else
                                            {
                                                converter.ConvertFile(filename, i, outfile, uas.DefaultColorFormat, uas.DefaultColorCodec);
                                            }
                                            convertedFiles.Add(outfile);
                                        }
                                        else if (decoder.Frames.Count == 1) // set to original image if there is only one page
                                        {
                                            this._tempFiles.Add(outfile);
                                            LongFile.Copy(filename, outfile, true);
                                            convertedFiles.Add(outfile);
                                        }
                                        else
                                        {
                                            this._tempFiles.Add(outfile);
                                            LfiImageConverter converter = new LfiImageConverter();
                                            converter.ConvertFile(filename, i, outfile, decoder.ContainerFormat, decoder.Frames[i].Codec);
                                            convertedFiles.Add(outfile);
                                        }
                                    }
                                }
                                else
                                {
                                    //convert imageparts that were ispdfimage 
                                    LfiImageConverter converter = new LfiImageConverter();
                                    converter.Quality = quality;
                                    string outfile = LongPath.GetTempFileName();
                                    this._tempFiles.Add(outfile);
                                    // For PDF page images, color output with more than 8 bits per
                                    // pixel becomes lossy JPEG at the quality chosen from the page
                                    // type.
                                    if ((!isBlackAndWhite) && (decoder.Frames[i].Format.BitsPerPixel > 8))
                                    {
                                        converter.ConvertFile(filename, i, outfile, LfiContainerFormat.Jpeg, LfiBitmapCodec.JPEG_LOSSY);
                                    }
                                    else
                                    {
                                        bool isServerCompatible = true;
                                        bool isColor = this.IsColorBasedOnPaletteType(decoder.Frames[i]); // do not trust metadata
                                        isServerCompatible = this.IsServerCompatible(decoder, i);
                                        if ((!isColor) && (decoder.ContainerFormat == uas.DefaultBWFormat) && (decoder.Frames[i].Codec == uas.DefaultBWCodec))
                                        {
                                            isServerCompatible = true;
                                        }
                                        if ((isColor) && (decoder.ContainerFormat == uas.DefaultColorFormat) && (decoder.Frames[i].Codec == uas.DefaultColorCodec))
                                        {
                                            isServerCompatible = true;
                                        }
                                        if ((uas.PreserveJPEG) && (decoder.ContainerFormat == LfiContainerFormat.Jpeg))
                                        {
                                            isServerCompatible = true;
                                        }

                                        if (!isServerCompatible)
                                        {
                                            // Incompatible frames go to the default
                                            // black-and-white format when the frame is not color
                                            // or the profile asks for black and white, and to the
                                            // default color format otherwise.
                                            if (!isColor || isBlackAndWhite)
                                            {
                                                converter.ConvertFile(filename, i, outfile, uas.DefaultBWFormat, uas.DefaultBWCodec);
                                            }
                                            else
                                            {
                                                converter.ConvertFile(filename, i, outfile, uas.DefaultColorFormat, uas.DefaultColorCodec);
                                            }

                                        }
                                        else
                                        {
                                            // Even a compatible frame is converted to the default
                                            // black-and-white format when the profile asks for
                                            // black and white; otherwise it is re-encoded in its
                                            // own format, never copied.
                                            if (isBlackAndWhite)
                                            {
                                                converter.ConvertFile(filename, i, outfile, uas.DefaultBWFormat, uas.DefaultBWCodec);
                                            }
                                            else
                                            {
                                                converter.ConvertFile(filename, i, outfile, decoder.ContainerFormat, decoder.Frames[i].Codec);
                                            }
                                        }
                                    }
                                    convertedFiles.Add(outfile);
                                }

                            }
                        }

                        //create LF:textpart node as sibling for <LF:imagepart>
                        var pageNode = imagePartNode.ParentNode;
                        // Empty textpart and locationpart elements are added only when absent, so
                        // each page has all three parts before cloning; the later loop fills them
                        // in or removes them.
                        if (pageNode.SelectNodes(LFXMLNameSpace.GetChildXpath(@"LF:textpart"), mgr).Count == 0)
                        {
                            XmlElement newFileRefNode = document.CreateElement(@"LF:fileref", LFImportNamespace);
                            XmlElement newTextPartNode = document.CreateElement(@"LF:textpart", LFImportNamespace);
                            newTextPartNode.AppendChild(newFileRefNode);
                            pageNode.AppendChild(newTextPartNode);
                        }

                        //create LF:locationpart node as sibling for <LF:imagepart>
                        if (pageNode.SelectNodes(LFXMLNameSpace.GetChildXpath(@"LF:locationpart"), mgr).Count == 0)
                        {
                            XmlElement newFileRefNode = document.CreateElement(@"LF:fileref", LFImportNamespace);
                            XmlElement newLocationPartNode = document.CreateElement(@"LF:locationpart", LFImportNamespace);
                            newLocationPartNode.AppendChild(newFileRefNode);
                            pageNode.AppendChild(newLocationPartNode);
                        }

                        //clone nodes if more than one page in TIFF, or more than one image conversion to different formats
                        for (int i = 0; i < convertedFiles.Count - 1; i++)
                        {
                            XmlNode clonedNode = pageNode.CloneNode(true);
                            pageNode.ParentNode.InsertAfter(clonedNode, pageNode);
                        }

                        //insert file name and run ocr for each page
                        XmlElement curPageNode = pageNode as XmlElement;
                        foreach (string file in convertedFiles)
                        {
                            XmlElement imagePartFileRef = curPageNode.SelectSingleNode(LFXMLNameSpace.GetChildXpath(@"LF:imagepart", "LF:fileref"), mgr) as XmlElement;
                            XmlElement textPartFileRef = curPageNode.SelectSingleNode(LFXMLNameSpace.GetChildXpath(@"LF:textpart", "LF:fileref"), mgr) as XmlElement;
                            XmlElement locationPartFileRef = curPageNode.SelectSingleNode(LFXMLNameSpace.GetChildXpath(@"LF:locationpart", "LF:fileref"), mgr) as XmlElement;
                            // When OCR does not run, the refs already present in the input, or
                            // empty strings, decide below whether the parts are kept.
                            String textpartFile = (textPartFileRef == null) ? null : textPartFileRef.GetAttribute("ref");
                            String locationpartFile = (locationPartFileRef == null) ? null : locationPartFileRef.GetAttribute("ref");
                            if (importSettings.EnableOcr)
                            {
                                // Up to four OCR attempts with a 10-second pause between them. If
                                // all four fail, the last exception is rethrown after about 30
                                // seconds of waiting.
                                int attempt = 4;
                                while (true)
                                {
                                    try
                                    {
                                        context.OcrImage(importSettings.OcrLanguage, importSettings.Decolumnize, importSettings.AutoOrient ,importSettings.Orientation , importSettings.OptimizationMode, file, out textpartFile, out locationpartFile);
                                        // OCR output files are registered for cleanup as soon as
                                        // they are produced.
                                        this._tempFiles.Add(textpartFile);
                                        this._tempFiles.Add(locationpartFile);
                                        break;
                                    }
                                    catch
                                    {
                                        attempt--;
                                        if (attempt == 0)
                                        {
                                            throw;
                                        }
                                        System.Threading.Thread.Sleep(10000);
                                    }
                                }
                            }

                            imagePartFileRef.SetAttribute("ref", file);
                            // An existing text file is copied to a new temp path that the page
                            // then references. When OCR produced it, the original output is
                            // deleted at once, since only the copy is referenced.
                            if (LongFile.Exists(textpartFile))
                            {
                                String tempTextPartFile = LongPath.GetTempFileName();
                                this._tempFiles.Add(tempTextPartFile);
                                LongFile.Copy(textpartFile, tempTextPartFile, true);
                                textPartFileRef.SetAttribute("ref", tempTextPartFile);
                                if (importSettings.EnableOcr)
                                {
                                    this.DeleteTempFile(textpartFile); // delete temp file only when it's converted from file
                                }
                            }
                            else
                            {
                                // Without a text file the whole textpart is removed, so the page
                                // carries only the parts that have content.
                                curPageNode.RemoveChild(textPartFileRef.ParentNode);
                            }

                            if (LongFile.Exists(locationpartFile))
                            {
                                String tempLocationPartFile = LongPath.GetTempFileName();
                                this._tempFiles.Add(tempLocationPartFile);
                                LongFile.Copy(locationpartFile, tempLocationPartFile, true);
                                locationPartFileRef.SetAttribute("ref", tempLocationPartFile);
                                if (importSettings.EnableOcr)
                                {
                                    this.DeleteTempFile(locationpartFile); // delete temp file only when it's converted from file
                                }
                            }
                            else
                            {
                                curPageNode.RemoveChild(locationPartFileRef.ParentNode);
                            }
                            // Set on every processed page, whether or not OCR ran here.
                            curPageNode.SetAttribute("ocr", "false");
                            curPageNode = curPageNode.NextSibling as XmlElement;
                        }
                    }
                    catch (ObnevioImagingException exception)
                    {
                        LfIALogWrapper.ImageProcessError(String.Format(Library.Resources.ResMan.GetString("ErrorConvertImage"), filename, exception.Message), "");
                        throw;
                    }
                    catch (Exception exception)
                    {
                        LfIALogWrapper.OCRError(String.Format(Library.Resources.ResMan.GetString("ErrorOCRFile"), filename, exception.Message), exception.StackTrace);
                        throw;
                    }
                }
            }

            return hasImageReference;
        }

        /// <summary>
        /// Returns false only for a true black-and-white image. Without a palette, anything deeper
        /// than 1 bit per pixel is treated as color. With a palette, the result is false only when
        /// it has exactly two gray entries, each pure white or pure black. Example: {White, Black}
        /// gives false, while a 256-entry gray palette gives true, so grayscale counts as color
        /// here.
        /// </summary>
        private bool IsColorBasedOnPaletteType(LfiBitmapFrame frame)
        {
            BitmapPalette palette = frame.Palette;
            if (palette == null)
            {
                return frame.Format.BitsPerPixel > 1;
            }

            bool isGrayScale = true;
            bool isBlackAndWhite = false;

            // check if RGB values are the same for each colors in the table; if not it's a color image
            // there is no color images that has 2 colors and also not color
            foreach (var color in palette.Colors)
            {
                // An entry whose red, green and blue values differ marks the palette as non-gray,
                // and the scan stops there.
                if (color.R != color.G || color.R != color.B || color.G != color.B)
                {
                    isGrayScale = false;
                    break;
                }
            }

            if (isGrayScale && palette.Colors.Count == 2)
            {
                if (palette.Colors[0] == System.Windows.Media.Colors.White || palette.Colors[0] == System.Windows.Media.Colors.Black)
                {
                    if (palette.Colors[1] == System.Windows.Media.Colors.White || palette.Colors[1] == System.Windows.Media.Colors.Black)
                    {
                        isBlackAndWhite = true;
                    }
                }
            }

            return !isBlackAndWhite;
        }

        /// <summary>
        /// Lists the container and codec combinations the server accepts as is: lossy JPEG in a
        /// JPEG container, and in TIFF lossy JPEG, LZW at more than 1 bit per pixel, or RLE at
        /// exactly 1 bit per pixel. Example: a 1-bit LZW TIFF returns false, so the caller converts
        /// it.
        /// </summary>
        private bool IsServerCompatible(LfiBitmapDecoder decoder, int index)
        {
            if (index < 0 || index > decoder.Frames.Count)
            {
                return false;
            }

            switch (decoder.ContainerFormat)
            {
                case LfiContainerFormat.Jpeg:
                    return (decoder.Frames[index].Codec == LfiBitmapCodec.JPEG_LOSSY);
                case LfiContainerFormat.Tiff:
                    switch (decoder.Frames[index].Codec)
                    {
                        case LfiBitmapCodec.JPEG_LOSSY:
                            return true;
                        case LfiBitmapCodec.LZW:
                            return (decoder.Frames[index].Format.BitsPerPixel != 1);
                        case LfiBitmapCodec.RLE:
                            return (decoder.Frames[index].Format.BitsPerPixel == 1);
                        case LfiBitmapCodec.PACKBITS:
                        case LfiBitmapCodec.CCITT4:
                        // PackBits, CCITT4 and unlisted TIFF codecs are reported incompatible
                        // here; the caller can still keep them when they match the user's default
                        // format and codec.
                        default:
                            return false;
                    }
                case LfiContainerFormat.Bmp:
                case LfiContainerFormat.Png:
                case LfiContainerFormat.Raw:
                case LfiContainerFormat.Pcx:
                case LfiContainerFormat.Tga:
                case LfiContainerFormat.LWF:
                default:
                    // Every other container, including PNG and BMP, is reported incompatible, so
                    // such frames are kept only when they match the user's defaults.
                    return false;
            }
        }

        /// <summary>
        /// Verifies that the specified document has valid structure.
        /// </summary>
        /// <param name="document">The document to verify.</param>
        /// <exception cref="System.Exception">Invalid name and No document name</exception>
        private void ValidateXmlDocument(XmlDocument document)
        {
            XmlNamespaceManager mgr = new XmlNamespaceManager(document.NameTable);
            mgr.AddNamespace(LFImportPrefix, LFImportNamespace);
            XmlNodeList lfDocNodes = document.SelectNodes(LFXMLNameSpace.GetXPath(@"LF:document"), mgr);

            if (lfDocNodes != null)
            {
                foreach (XmlNode lfDocNode in lfDocNodes)
                {
                    // A missing name attribute and a whitespace-only name such as "  " both throw,
                    // each with its own message, before any other processing.
                    if (lfDocNode.Attributes["name"] != null)
                    {
                        if (string.IsNullOrWhiteSpace(lfDocNode.Attributes["name"].Value))
                        {
                            throw new Exception(Resource.ErrorXMLInvalidDocName);
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format(Resource.ErrorXMLNoDocName, "name"));
                    }
                }
            }
        }

        /// <summary>
        /// Records the full path of each fileref with a non-empty ref. A relative ref is combined
        /// with the filebase of the nearest enclosing pages element; rooted refs are recorded as
        /// given and then once more after the combine step. GetReferencedFiles removes
        /// case-insensitive duplicates.
        /// </summary>
        private void LookupAllReferencedFiles(XmlDocument document)
        {
            XmlNamespaceManager mgr = new XmlNamespaceManager(document.NameTable);
            mgr.AddNamespace(LFImportPrefix, LFImportNamespace);
            XmlNodeList nodes = document.SelectNodes(LFXMLNameSpace.GetXPath(@"LF:fileref"), mgr);

            foreach (XmlNode node in nodes)
            {
                // A fileref without a ref attribute throws NullReferenceException here, before
                // validation runs.
                string fileRef = node.Attributes["ref"].Value;

                if (!string.IsNullOrEmpty(fileRef))
                {
                    if (LongPath.IsPathRooted(fileRef))
                    {
                        this._referencedFiles.Add(new Tuple<string,XmlNode>( fileRef, node));
                    }

                    string baseDir = "";

                    // Get the base dir
                    XmlNode nodeWalk = node;
                    while (nodeWalk != null)
                    {
                        // Only the nearest pages ancestor's filebase is consulted. Example: a page
                        // fileref "p1.tif" under pages whose filebase ref is "D:\scan" is recorded
                        // as "D:\scan\p1.tif". An electronic_document fileref outside any pages
                        // element gets no base.
                        if (nodeWalk.LocalName == "pages")
                        {
                            XmlNode filebase = nodeWalk.SelectSingleNode(LFXMLNameSpace.GetChildXpath(@"LF:filebase"), mgr);
                            if (filebase == null || filebase.Attributes["ref"] == null)
                            {
                                // A pages element without a filebase, or whose filebase has no
                                // ref, leaves the path unchanged.
                                break;
                            }

                            baseDir = filebase.Attributes["ref"].Value;
                            break;
                        }
                        else if (nodeWalk.LocalName == "importengine")
                        {
                            // The walk stops at the importengine element, so a base directory
                            // never comes from outside the listing root.
                            break;
                        }

                        nodeWalk = nodeWalk.ParentNode;
                    }

                    if (!string.IsNullOrEmpty(baseDir))
                    {
                        fileRef = LongPath.Combine(baseDir, fileRef);
                    }

                    this._referencedFiles.Add(new Tuple<string, XmlNode>(fileRef, node));
                }
            }
        }
    }
}
