/*
 * Converts a Profile to and from an XML file of named attribute/value pairs and child elements,
 * and keeps a static map from profile name to file path. UpdateNamePathDict fills that map by
 * scanning the profile directory and reading each file's ProfileName. ProfileExists,
 * GetProfileNames, LoadProfile, DeleteProfile and Save of an existing profile all read the map, so
 * UpdateNamePathDict must run before them. Save builds an IAProfileDef from the Profile's fields
 * and hands it to IASerializer; LoadProfile reads one back onto a new Profile, and any attribute
 * or element that is absent leaves that setting at the Profile default. The password goes through
 * MessageSealerWrapper in both directions, and the profile run count is stored apart from the XML
 * through Persistence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Obnevio.EmailArchive.Utils;
using Obnevio.EmailArchive.Utils.ZalteNia;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// This class contains operations of serialization/deserialization for
    /// Profile object, as well as the operation of Generating Profile 
    /// Serialization path.
    /// </summary>
    public sealed class ProfileSerializer
    {
        //Constants
        //Node/Attibute names of profile XML
        private const string PROFILENAME = "ProfileName";
        /// <summary>
        /// Save writes these names and LoadProfile matches on them, so they are the XML contract.
        /// Changing a value means files written earlier no longer match the switch case, and that
        /// setting silently falls back to the Profile default on load.
        /// </summary>
        private const string MONITOREDDIRECTORY = "MonitoredDirectory";
        private const string MONITORSUBDIRECTORIES = "MonitorSubdirectories";
        private const string FAILEDDIRECTORY = "FailedDirectory";
        private const string FAILEDSUBFOLDER = "FailedSubfolder";
        private const string SUCCESSDIRECTORY = "SuccessDirectory";
        private const string SUCCESSSUBFOLDER = "SuccessSubfolder";
        private const string NEEDDELETEAFTERMOVE = "NeedDeleteAfterMove";
        //Obnevio Brief Case Filter
        private const string LEAVEREFERENCEDFILES = "LeaveReferencedFiles";
        //monitored schedule settings
        private const string TIMENUM = "TimeNum";
        /// <summary>
        /// TimeNum is written with XmlConvert and read back with int.Parse. TimeUnit is stored as
        /// plain text with no conversion.
        /// </summary>
        private const string TIMEUNIT = "TimeUnit";
        //convert image files only
        private const string ALLFILES = "AllFiles";
        //filter file types
        private const string FILTERS = "Filters";
        //Ocr settings
        private const string OCR = "OCRSettings";
        //Server info
        private const string SERVER = "Server";
        /// <summary>
        /// CloudAccountId and CloudHost are written only when an account id is present, so a
        /// profile without one has neither attribute.
        /// </summary>
        private const string CLOUDACCOUNTID = "CloudAccountId";
        private const string REPOSITORY = "Repository";
        private const string USESSL = "UseSSL";
        private const string USERNAME = "Username";
        /// <summary>
        /// The Password attribute holds the output of EncryptText, never the plain text;
        /// LoadProfile keeps both the decrypted and the stored form.
        /// </summary>
        private const string PASSWORD = "Password";
        //Destination info
        //Naming rules
        private const string DOCNAME = "DocName";
        /// <summary>
        /// DocAltFolder is saved and loaded like DocFolder but kept in its own field,
        /// strAltLfFolder.
        /// </summary>
        private const string DOCFOLDER = "DocFolder";
        private const string DOCALTFOLDER = "DocAltFolder";
        private const string DOCVOLUME = "DocVolume";
        private const string DOCTEMPLATE = "DocTemplate";
        /// <summary>
        /// DocFields and DocTags name container elements whose children carry the LFField/LFValue
        /// and TagName/TagComments pairs.
        /// </summary>
        private const string DOCFIELDS = "DocFields";
        private const string DOCTAGS = "DocTags";
        //the handling of physical file and documents
        private const string DOCHANDLING = "DocHandling";
        /// <summary>
        /// DocHandling, EDocHandling, CollisionHandling and FolderHandling are enums stored as
        /// their integer values, so reordering those enums changes the meaning of saved files.
        /// </summary>
        private const string EDOCHANDLING = "EDocHandling";
        private const string IMPORTALWAYS = "ImportAlways";
        //Schedule Segments
        private const string SCHEDULE = "Schedule";
        //Enabled or not
        private const string ENABLED = "Enabled";
        //collision setting
        private const string COLLISIONHANDLING = "CollisionHandling";
        //if the FolderHandling is CreateSubfolders, the naming followed
        private const string FOLDERHANDLING = "FolderHandling";
        //ocr options on images
        private const string OCRIMAGES = "OCRImages";
        //Index text
        private const string INDEXTEXT = "IndexText";
        /// <summary>
        /// SplitTextFiles and LinesPerPage sit beside IndexText; LinesPerPage is parsed as a long
        /// on load.
        /// </summary>
        private const string SPLITTEXTFILES = "SplitTextFiles";
        private const string LINESPERPAGE = "LinesPerPage";
        //exception folder
        private const string EXCEPTIONFOLDER = "ExceptionFolder";
        //pdf options
        private const string PDFGENERATEPAGES = "GeneratePdfImages";  //Generate PDF Pages
        private const string PDFKEEPORIGINAL = "KeepOriginalPdf";  //Keep Original Pdf
        private const string PDFPRESERVEANNOTATION = "PreservePdfAnnotation";  //Preserve pdf annotation
        private const string PDFIMPORTMONO = "ImportMonochromeImage";  //Import Monochrome Image Instead of color image
        private const string PDFIGNORENATIVETEXT = "PdfIgnoreNativeText"; // whether ignore the text in native pdf file and generate pdf page with ocr the image on the pdf
        private const string PDFUSECUSTOMDPI = "SetPdfImageDpi";  //check to set custom DPI or use the DPI in the pdf file
        /// <summary>
        /// PdfImportResolution is stored as a number and parsed as a long, independent of whether
        /// SetPdfImageDpi is true.
        /// </summary>
        private const string PDFPDFIMAGEDPI = "PdfImportResolution";  //DPI value that careted a custom image resolution.
        private const string PDFTEXTHANDLING = "PdfTextHandle";
        private const string PDFGENERATEPAGETYPE = "GeneratePageType"; //Generate all pages PDF, specific page range PDF or non-PDF files
        private const string DELETESUBFOLDERS = "DeleteSubFolder"; //Post-processing, delete subfolders or not
        private const string NewVersion = "NewVersion"; //whether import file as a new version
        private const string FastGenerateText = "FastGenerateText"; //whether use fast generate text settings performance

        //OCR setting constants
        private const string OCRUSEDEFAULT = "OcrUseDefault"; //Use Default option or not
        /// <summary>
        /// The Ocr* names other than OcrUseDefault are attributes of the OCRSettings child element,
        /// not of the profile definition itself.
        /// </summary>
        private const string OCRDECOLUMNIZE = "OcrDecolumnize";
        private const string OCRLANGUAGE = "OcrLanguage";
        private const string OCROPTIMIZATION = "OcrOptimization";
        private const string OCRPERFORMIMAGEENHANCEMENT = "OcrPerformImageEnhancement"; //Image Enhancement Option
        private const string OCRROTATEIMAGE = "OcrRotateImage"; //whether rotate the image
        private const string OCRROTATIONTYPE = "OcrRotationType";
        private const string OCRDESKEW = "OcrDeskew";
        private const string OCRDESPECKLE = "OcrDespeckle";
        private const string OCRHORIZLINEREMOVAL = "OcrHorizLineRemoval";
        private const string OCRVERTLINEREMOVAL = "OcrVertLineRemoval";
        private const string OCRSPECKLESIZE = "OcrSpeckleSize";

        /// <summary>
        /// CloudHost is a top-level attribute, read back in the same switch as the others.
        /// </summary>
        private const string CLOUDHOST = "CloudHost";
        /// <summary>
        /// Filter, LFField, LFValue, TagName, TagComments, StartTime and EndTime are attribute
        /// names on the child entries of the Filters, DocFields, DocTags and Schedule elements.
        /// </summary>
        private const string Filter = "Filter"; //naming field		
        private const string LFField = "LFField";  //naming field
        private const string LFValue = "LFValue";
        private const string TagName = "TagName"; //naming tag
        private const string TagComments = "TagComments";

        private const string StartTime = "StartTime";
        private const string EndTime = "EndTime"; //schedule segment

        // support ObnevioFiles handling profile setting
        private const string UseLocalObnevioFilesSettings = "UseLocalObnevioFilesSettings";
        /// <summary>
        /// ObnevioFiles names a child element whose three attributes are the Import*Files flags.
        /// </summary>
        private const string ObnevioFiles = "ObnevioFiles";
        private const string ImportListFiles = "ImportListFiles";
        private const string ImportXmlFiles = "ImportXmlFiles";
        private const string ImportBriefcaseFiles = "ImportBriefcaseFiles";

        /// <summary>	
        /// Write Profile object to the file
        /// </summary>
        /// <param name="profile">Profile object</param>
        /// <param name="savedPath">profile path</param>
        public static void Save(Profile profile, string savedPath = null)
        {
            // The target path depends on the profile's state: a new profile gets a generated path
            // in ProfileDir, a renamed one gets a generated path in savedPath or ProfileDir, and
            // an unchanged one reuses the path recorded in _namePathDict.
            string strProfilePathName;
            // A null, empty or whitespace name is rejected before any file or count is touched.
            if (string.IsNullOrWhiteSpace(profile.ProfileName))
            {
                throw new Exception(Resource.MustSpecifyProfileName);
            }

            // A new profile always stores its run count, since no earlier count exists for its
            // name.
            if (profile.m_bIsNewProfile)
            {
                strProfilePathName = GenerateProfilePath(profile.ProfileName);
                Persistence.SaveProfileCount(profile.ProfileName, profile.nProfileCount.ToString(CultureInfo.InvariantCulture));
            }
            else if (profile.ProfileNameChanged)
            {
                // After a rename the file name is derived afresh from the new name. The count is
                // stored under the new name only when no savedPath is given, so saving to another
                // folder leaves persisted counts alone.
                strProfilePathName = GenerateProfilePath(profile.ProfileName, savedPath);
                if (string.IsNullOrEmpty(savedPath))
                {
                    Persistence.SaveProfileCount(profile.ProfileName,
                        profile.nProfileCount.ToString(CultureInfo.InvariantCulture));
                }
            }
            else
            {
                // This lookup throws KeyNotFoundException when the name is not in _namePathDict,
                // for example when UpdateNamePathDict has not run since the file was created. Save
                // never adds to the dictionary, so a newly saved profile is only found after the
                // next rescan.
                strProfilePathName = GetProfileFullPath(profile.ProfileName);
                // For an unchanged profile the count is rewritten only when the Profile marks it
                // as changed.
                if (profile.bProfileCountChanged)
                {
                    Persistence.SaveProfileCount(profile.ProfileName,
                        profile.nProfileCount.ToString(CultureInfo.InvariantCulture));
                }
            }

            // The definition gets flat attributes first and then child elements. LoadProfile reads
            // attributes by name, so their order here does not matter to it.
            var iaProfile = new IAProfile();
            IAProfileDef profileDef = new IAProfileDef();
            profileDef.ProfileName = profile.ProfileName;

            //Attributes
            //Add monitored folder node
            profileDef.Attributes.Add(new IAAttributeDef() { Name = MONITOREDDIRECTORY, Value = profile.strMonitoredDirectory });
            // XmlConvert.ToString writes booleans as lowercase "true" or "false", which bool.Parse
            // on load accepts.
            profileDef.Attributes.Add(new IAAttributeDef() { Name = MONITORSUBDIRECTORIES, Value = XmlConvert.ToString(profile.bMonitorSubDirectories) });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = FAILEDDIRECTORY, Value = profile.strFailedDirectory });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = FAILEDSUBFOLDER, Value = profile.strFailedSubfolder });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = SUCCESSDIRECTORY, Value = profile.strSuccessDirectory });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = SUCCESSSUBFOLDER, Value = profile.strSuccessSubfolder });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = NEEDDELETEAFTERMOVE, Value = XmlConvert.ToString(profile.bNeedDeleteAfterMove) });
            //Add leave referenced files node
            profileDef.Attributes.Add(new IAAttributeDef() { Name = LEAVEREFERENCEDFILES, Value = XmlConvert.ToString(profile.bLeaveReferencedFiles) });
            //Add schedule settings node
            profileDef.Attributes.Add(new IAAttributeDef() { Name = TIMENUM, Value = XmlConvert.ToString(profile.iTimeNum) });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = TIMEUNIT, Value = profile.strTimeUnit });
            //Add convert image files only node
            profileDef.Attributes.Add(new IAAttributeDef() { Name = ALLFILES, Value = XmlConvert.ToString(profile.bAllFiles) });
            //Account ID
            if (!string.IsNullOrEmpty(profile.strAccountId))
            {
                profileDef.Attributes.Add(new IAAttributeDef() { Name = CLOUDACCOUNTID, Value = profile.strAccountId });
                // CloudHost is only written alongside an account id, and only when it differs,
                // ignoring case, from "obnevio.com". A missing CloudHost attribute on load
                // therefore leaves strCloudHost at the Profile default.
                if (!string.IsNullOrEmpty(profile.strCloudHost) &&
                    string.Compare("obnevio.com", profile.strCloudHost, true) != 0)
                {
                    profileDef.Attributes.Add(new IAAttributeDef() { Name = CLOUDHOST, Value = profile.strCloudHost });
                }
            }
            //Add server info node
            profileDef.Attributes.Add(new IAAttributeDef() { Name = SERVER, Value = profile.strServer });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = REPOSITORY, Value = profile.strRepository });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = USESSL, Value = XmlConvert.ToString(profile.bUseSSL) });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = USERNAME, Value = profile.strUsername });
            // The stored value is whatever MessageSealerWrapper returns for the plain password.
            profileDef.Attributes.Add(new IAAttributeDef() { Name = PASSWORD, Value = EncryptText(profile.strPassword) });
            //Add destination info node
            //Add naming rules node
            profileDef.Attributes.Add(new IAAttributeDef() { Name = DOCNAME, Value = profile.strNamingConvention });
            // The folder, volume and template strings are written as they are, and a null value is
            // handed to IASerializer unchanged.
            profileDef.Attributes.Add(new IAAttributeDef() { Name = DOCFOLDER, Value = profile.strLfFolder });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = DOCALTFOLDER, Value = profile.strAltLfFolder }); //for save option.
            profileDef.Attributes.Add(new IAAttributeDef() { Name = DOCVOLUME, Value = profile.strVolume });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = DOCTEMPLATE, Value = profile.strTemplate });
            //Add import handling node
            //Import Physical file
            profileDef.Attributes.Add(new IAAttributeDef() { Name = DOCHANDLING, Value = XmlConvert.ToString((int)profile.nDocHandling) });
            //Import electronic document
            profileDef.Attributes.Add(new IAAttributeDef() { Name = EDOCHANDLING, Value = XmlConvert.ToString((int)profile.nEDocHandling) });
            //Add collision handling node
            profileDef.Attributes.Add(new IAAttributeDef() { Name = COLLISIONHANDLING, Value = XmlConvert.ToString((int)profile.nCollisionHandling) });
            //Add folder naming node
            profileDef.Attributes.Add(new IAAttributeDef() { Name = FOLDERHANDLING, Value = XmlConvert.ToString((int)profile.nFolderHandling) });
            // ImportAlways is grouped with the handling settings but is a plain boolean.
            profileDef.Attributes.Add(new IAAttributeDef() { Name = IMPORTALWAYS, Value = XmlConvert.ToString(profile.bImportAlways) });
            //Add enabled or not node
            profileDef.Attributes.Add(new IAAttributeDef() { Name = ENABLED, Value = XmlConvert.ToString(profile.bEnabled) });
            // Add OCR settings
            profileDef.Attributes.Add(new IAAttributeDef() { Name = OCRIMAGES, Value = XmlConvert.ToString(profile.bOCRImages) });
            // OcrUseDefault is always written, and it also decides whether the OCRSettings element
            // is written below.
            profileDef.Attributes.Add(new IAAttributeDef() { Name = OCRUSEDEFAULT, Value = XmlConvert.ToString(profile.bOcrUseDefaultSettings) });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = FastGenerateText, Value = XmlConvert.ToString(profile.bFastGenerateText) });
            // Add Index text
            profileDef.Attributes.Add(new IAAttributeDef() { Name = INDEXTEXT, Value = XmlConvert.ToString(profile.bIndexText) });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = SPLITTEXTFILES, Value = XmlConvert.ToString(profile.bSplitTextFiles) });
            // nLinesPerPage is written with XmlConvert and read back with long.Parse.
            profileDef.Attributes.Add(new IAAttributeDef() { Name = LINESPERPAGE, Value = XmlConvert.ToString(profile.nLinesPerPage) });
            //Add PDF options
            profileDef.Attributes.Add(new IAAttributeDef() { Name = PDFGENERATEPAGES, Value = XmlConvert.ToString(profile.bGeneratePDFPages) });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = PDFIMPORTMONO, Value = XmlConvert.ToString(profile.bImportMonoChromeImage) });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = PDFIGNORENATIVETEXT, Value = XmlConvert.ToString(profile.bIgnoreNativeText) });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = PDFKEEPORIGINAL, Value = XmlConvert.ToString(profile.bKeepOriginalPDF) });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = PDFPDFIMAGEDPI, Value = XmlConvert.ToString(profile.nPDFImageDPI) });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = PDFPRESERVEANNOTATION, Value = XmlConvert.ToString(profile.bPreseverPDFAnnotation) });
            profileDef.Attributes.Add(new IAAttributeDef() { Name = PDFUSECUSTOMDPI, Value = XmlConvert.ToString(profile.bUseCustomDPI) });
            // GeneratePageType is a plain integer here, not an enum cast.
            profileDef.Attributes.Add(new IAAttributeDef() { Name = PDFGENERATEPAGETYPE, Value = XmlConvert.ToString(profile.nGeneratePageType) });

            // Get post-processing setting - deleteEmptySubfolders
            profileDef.Attributes.Add(new IAAttributeDef() { Name = DELETESUBFOLDERS, Value = XmlConvert.ToString(profile.bDeleteEmptySubFolders) });
            // NewVersion and UseLocalObnevioFilesSettings are flat booleans; the second also
            // decides whether the ObnevioFiles element is written at the end.
            profileDef.Attributes.Add(new IAAttributeDef() { Name = NewVersion, Value = XmlConvert.ToString(profile.bNewVersion)});
            profileDef.Attributes.Add(new IAAttributeDef() { Name = UseLocalObnevioFilesSettings, Value = XmlConvert.ToString(profile.bUseLocalObnevioFilesSettings) });

            //Add Exception folder
            profileDef.Attributes.Add(new IAAttributeDef() { Name = EXCEPTIONFOLDER, Value = profile.exceptionFolder });

            //Elements
            //add Ocr advanced setting node.
            if (!profile.bOcrUseDefaultSettings)
            {
                // With default OCR settings this element is left out, so on load the advanced OCR
                // fields keep whatever the new Profile starts with.
                IAElementDef ocrElement = new IAElementDef();
                ocrElement.Name = OCR;
                ocrElement.Attributes.Add(new IAAttributeDef() { Name = OCRDECOLUMNIZE, Value = XmlConvert.ToString(profile.bOcrDecolumnize) });
                ocrElement.Attributes.Add(new IAAttributeDef() { Name = OCRLANGUAGE, Value = profile.strOcrLanguage });
                ocrElement.Attributes.Add(new IAAttributeDef() { Name = OCROPTIMIZATION, Value = profile.strOcrOptimization });
                ocrElement.Attributes.Add(new IAAttributeDef() { Name = OCRPERFORMIMAGEENHANCEMENT, Value = XmlConvert.ToString(profile.bOcrPerformImageEnhancement) });
                ocrElement.Attributes.Add(new IAAttributeDef() { Name = OCRROTATEIMAGE, Value = XmlConvert.ToString(profile.bOcrRotateImage) });
                ocrElement.Attributes.Add(new IAAttributeDef() { Name = OCRROTATIONTYPE, Value = XmlConvert.ToString(profile.iOcrRotationType) });
                ocrElement.Attributes.Add(new IAAttributeDef() { Name = OCRDESKEW, Value = XmlConvert.ToString(profile.bOcrDeskew) });
                ocrElement.Attributes.Add(new IAAttributeDef() { Name = OCRDESPECKLE, Value = XmlConvert.ToString(profile.bOcrDespeckle) });
                ocrElement.Attributes.Add(new IAAttributeDef() { Name = OCRHORIZLINEREMOVAL, Value = XmlConvert.ToString(profile.bOcrHorizLineRemoval) });
                ocrElement.Attributes.Add(new IAAttributeDef() { Name = OCRVERTLINEREMOVAL, Value = XmlConvert.ToString(profile.bOcrVertLineRemoval) });
                ocrElement.Attributes.Add(new IAAttributeDef() { Name = OCRSPECKLESIZE, Value = XmlConvert.ToString(profile.iOcrSpeckleSize) });
                profileDef.Elements.Add(ocrElement);
            }

            //Add Filter node
            IAElementDef scFilterElement = new IAElementDef();
            // The Filters element is always written, even with no filters, and each filter becomes
            // one child holding a single Filter attribute.
            scFilterElement.Name = FILTERS;
            scFilterElement.Children = new List<IAElementDef>();
            foreach (string NewFilter in profile.scFilter)
            {
                IAElementDef filterElement = new IAElementDef();
                filterElement.Attributes.Add(new IAAttributeDef() { Name = Filter, Value = NewFilter });
                scFilterElement.Children.Add(filterElement);
            }
            profileDef.Elements.Add(scFilterElement);

            //Add Field node
            IAElementDef ldFieldElement = new IAElementDef();
            ldFieldElement.Name = DOCFIELDS;
            ldFieldElement.Children = new List<IAElementDef>();
            // Each field entry yields one child per value. For example, key "Author" with a list
            // "A", "B" gives two children, each with LFField "Author" and LFValues "A" and "B".
            foreach (DictionaryEntry de in profile.ldFields)
            {
                if (de.Value is ICollection)
                {
                    // Collection values are enumerated as List<string>, and each string is written
                    // as its own LFField/LFValue pair under the same field name.
                    foreach (string value in de.Value as List<string>)
                    {
                        IAElementDef fieldElement = new IAElementDef();
                        fieldElement.Attributes.Add(new IAAttributeDef() { Name = LFField, Value = de.Key.ToString() });
                        fieldElement.Attributes.Add(new IAAttributeDef() { Name = LFValue, Value = value.ToString() });
                        ldFieldElement.Children.Add(fieldElement);
                    }
                }
                else
                {
                    // A single value is written through ToString, so non-string values are stored
                    // as their text form.
                    IAElementDef fieldElement = new IAElementDef();
                    fieldElement.Attributes.Add(new IAAttributeDef() { Name = LFField, Value = de.Key.ToString() });
                    fieldElement.Attributes.Add(new IAAttributeDef() { Name = LFValue, Value = de.Value.ToString() });
                    ldFieldElement.Children.Add(fieldElement);
                }
            }
            profileDef.Elements.Add(ldFieldElement);

            //Add Tag node
            IAElementDef ldTagElement = new IAElementDef();
            // Each tag becomes one child with its key as TagName and its value's text as
            // TagComments.
            ldTagElement.Name = DOCTAGS;
            ldTagElement.Children = new List<IAElementDef>();
            foreach (DictionaryEntry de in profile.ldTags)
            {
                IAElementDef tagElement = new IAElementDef();
                tagElement.Attributes.Add(new IAAttributeDef() { Name = TagName, Value = de.Key.ToString() });
                tagElement.Attributes.Add(new IAAttributeDef() { Name = TagComments, Value = de.Value.ToString() });
                ldTagElement.Children.Add(tagElement);
            }
            profileDef.Elements.Add(ldTagElement);

            //Schedule node
            IAElementDef scheduleElement = new IAElementDef();
            scheduleElement.Name = SCHEDULE;
            // Entries in profile.schedule are cast to ScheduleSegment; any other entry is skipped
            // rather than causing an error.
            foreach (var scheduleSegment in profile.schedule)
            {
                var segment = scheduleSegment as ScheduleSegment;
                if (segment != null)
                {
                    IAElementDef segmentElement = new IAElementDef();
                    // Each boundary is stored as the string from TimeOfWeek.GetSaveString, which
                    // LoadProfile turns back into a value with TimeOfWeek.Parse.
                    segmentElement.Attributes.Add(new IAAttributeDef() { Name = StartTime, Value = segment.twFrom.GetSaveString() });
                    segmentElement.Attributes.Add(new IAAttributeDef() { Name = EndTime, Value = segment.twTo.GetSaveString() });
                    scheduleElement.Children.Add(segmentElement);
                }
            }
            profileDef.Elements.Add(scheduleElement);

            // The ObnevioFiles element is written only when local settings are used. Otherwise
            // the three import flags are not stored, and on load they keep their defaults.
            if (profile.bUseLocalObnevioFilesSettings)
            {
                IAElementDef obnevioFilesSettingsElement = new IAElementDef();
                obnevioFilesSettingsElement.Name = ObnevioFiles;
                obnevioFilesSettingsElement.Attributes.Add(new IAAttributeDef() { Name = ImportListFiles, Value = XmlConvert.ToString(profile.bImportListFiles) });
                obnevioFilesSettingsElement.Attributes.Add(new IAAttributeDef() { Name = ImportXmlFiles, Value = XmlConvert.ToString(profile.bImportXmlFiles) });
                obnevioFilesSettingsElement.Attributes.Add(new IAAttributeDef() { Name = ImportBriefcaseFiles, Value = XmlConvert.ToString(profile.bImportBriefcaseFiles) });
                profileDef.Elements.Add(obnevioFilesSettingsElement);
            }

            // The finished definition is attached only after every attribute and element has been
            // added, then written in a single serializer call.
            iaProfile.ProfileDef = profileDef;
            // Any serialization failure is replaced by a new exception whose message names the
            // target path, so callers see only that message and not the original exception.
            try
            {
                //Serialize profile
                IASerializer.Serialize(iaProfile, strProfilePathName);
            }
            catch (Exception)
            {
                throw new Exception(string.Format(Resource.ErrorSerializeProfile, strProfilePathName));
            }

        }

        /// <summary>
        /// Check if profile exists with the unique profile name.
        /// </summary>
        /// <param name="name">Unique profile name.</param>
        /// <returns>True for exist, false to not.</returns>
        public static bool ProfileExists(string name)
        {
            // The answer reflects the last UpdateNamePathDict scan, not the disk, and uses the
            // dictionary's default case-sensitive string comparison.
            return _namePathDict.ContainsKey(name);
        }

        /// <summary>
        /// Get all the profile names.
        /// </summary>
        /// <returns>Array of profile names.</returns>
        public static List<string> GetProfileNames()
        {
            // Returns a new list, so callers can change it without touching _namePathDict; the
            // order follows the dictionary's enumeration.
            return new List<string>(_namePathDict.Keys);
        }

        /// <summary>
        /// Update the key-value pair between profile name(key) and file 
        /// path(value) of the profile. To refresh the data, invoke this method first:
        /// 1. after 16.1 upgrade
        /// 2. for initial import from EV 9 and EV 10
        /// 3. after all the import actions
        /// </summary>
        public static void UpdateNamePathDict()
        {
            // clear dictionary
            _namePathDict.Clear();
            // A missing profile directory leaves the dictionary empty rather than raising an
            // error.
            if (LongDirectory.Exists(ProfileDir))
            {
                // Every file found directly in ProfileDir is tried, whatever its extension; the
                // profile name comes from inside the file, not from its file name.
                foreach (var file in LongDirectory.GetFiles(ProfileDir))
                {
                    try
                    {
                        // The whole file is deserialized, but only ProfileDef.ProfileName is used.
                        // A file that fails to deserialize or cast is skipped by the empty catch
                        // below.
                        string profileName =
                            ((IAProfile)IASerializer.Deserialize(file, typeof(IAProfile))).ProfileDef.ProfileName;
                        if (!string.IsNullOrEmpty(profileName))
                        {
                            // When two files hold the same profile name, the file enumerated later
                            // wins, so which path is kept depends on the order GetFiles returns.
                            if (!_namePathDict.ContainsKey(profileName))
                                _namePathDict.Add(profileName, file);
                            else // duplicated profile name
                                _namePathDict[profileName] = file;
                        }
                    }
                    catch (Exception) { } //not a profile xml
                }
            }
        }

        /// <summary>	
        /// Readin profile file
        /// </summary>
        /// <param name="name">profile name</param>
        public static Profile LoadProfile(string name, bool suppressDecryptPasswordError = true)
        {
            // Blank names are rejected with the same message that Save uses.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new Exception(Resource.MustSpecifyProfileName);
            }

            // The path comes from _namePathDict, so an unknown name throws KeyNotFoundException
            // here, before the existence check. A name still in the dictionary whose file has
            // since been removed reaches the ErrorProfileNotFound branch instead.
            string profilePath = GetProfileFullPath(name);
            if (!LongFile.Exists(profilePath))
            {
                throw new Exception(string.Format(Resource.ErrorProfileNotFound, profilePath));
            }

            IAProfile iaProfile;
            try
            {
                // Any failure to read or cast the file is replaced by an exception naming the
                // path.
                iaProfile = (IAProfile)(IASerializer.Deserialize(profilePath, typeof(IAProfile)));
            }
            catch
            {
                throw new Exception(string.Format(Resource.ErrorDeserializeProfile, profilePath));
            }

            // SchemaVersion is copied from the file so callers can tell which layout the profile
            // was saved with.
            Profile profile = new Profile(name, name, false) {SchemaVersion = iaProfile.SchemaVersion};

            int tmpCount;
            // The count is kept as text by Persistence. For example "3" gives 3, while a missing
            // or non-numeric value gives 1.
            if (int.TryParse(Persistence.LoadProfileCount(profile.ProfileName), out tmpCount))
                profile.nProfileCount = tmpCount;
            else //expected. the first count is 1;
                profile.nProfileCount = 1;

            // Attributes are applied in file order. Names not matched by any case are ignored, and
            // a repeated name leaves the last value in place.
            foreach (var attribute in iaProfile.ProfileDef.Attributes)
            {
                switch (attribute.Name)
                {
                    case MONITOREDDIRECTORY:
                        profile.strMonitoredDirectory = attribute.Value;
                        break;
                    case MONITORSUBDIRECTORIES:
                        // bool.Parse and the int/long parses below throw FormatException on
                        // malformed text. Those exceptions are not caught here, so one bad value
                        // makes the whole load fail.
                        profile.bMonitorSubDirectories = bool.Parse(attribute.Value);
                        break;
                    case FAILEDDIRECTORY:
                        profile.strFailedDirectory = attribute.Value;
                        break;
                    case FAILEDSUBFOLDER:
                        profile.strFailedSubfolder = attribute.Value;
                        break;
                    case SUCCESSDIRECTORY:
                        profile.strSuccessDirectory = attribute.Value;
                        break;
                    case SUCCESSSUBFOLDER:
                        profile.strSuccessSubfolder = attribute.Value;
                        break;
                    case NEEDDELETEAFTERMOVE:
                        profile.bNeedDeleteAfterMove = bool.Parse(attribute.Value);
                        break;
                    case LEAVEREFERENCEDFILES:
                        profile.bLeaveReferencedFiles = bool.Parse(attribute.Value);
                        break;
                    case TIMENUM:
                        profile.iTimeNum = int.Parse(attribute.Value);
                        break;
                    case TIMEUNIT:
                        profile.strTimeUnit = attribute.Value;
                        break;
                    case ALLFILES:
                        profile.bAllFiles = bool.Parse(attribute.Value);
                        break;
                    case CLOUDACCOUNTID:
                        profile.strAccountId = attribute.Value;
                        break;
                    case SERVER:
                        profile.strServer = attribute.Value;
                        break;
                    case REPOSITORY:
                        profile.strRepository = attribute.Value;
                        break;
                    case USESSL:
                        profile.bUseSSL = bool.Parse(attribute.Value);
                        break;
                    case USERNAME:
                        profile.strUsername = attribute.Value;
                        break;
                    case PASSWORD:
                        // With suppressDecryptPasswordError true (the default), a password that
                        // cannot be decrypted becomes an empty string and the load goes on;
                        // strRawPassword still keeps the stored text either way.
                        profile.strPassword = DecryptText(attribute.Value, suppressDecryptPasswordError);
                        profile.strRawPassword = attribute.Value;
                        break;
                    case DOCNAME:
                        profile.strNamingConvention = attribute.Value;
                        break;
                    case DOCFOLDER:
                        profile.strLfFolder = attribute.Value;
                        break;
                    case DOCALTFOLDER:
                        profile.strAltLfFolder = attribute.Value;
                        break;
                    case DOCVOLUME:
                        profile.strVolume = attribute.Value;
                        break;
                    case DOCTEMPLATE:
                        profile.strTemplate = attribute.Value;
                        break;
                    case DOCHANDLING:
                        // The stored integer is cast straight to the enum, so a number with no
                        // matching member still loads without error.
                        profile.nDocHandling = (DocHandling)int.Parse(attribute.Value);
                        break;
                    case EDOCHANDLING:
                        profile.nEDocHandling = (EDocHandling)int.Parse(attribute.Value);
                        break;
                    case COLLISIONHANDLING:
                        profile.nCollisionHandling = (CollisionHandling)int.Parse(attribute.Value);
                        break;
                    case FOLDERHANDLING:
                        profile.nFolderHandling = (FolderHandling)int.Parse(attribute.Value);
                        break;
                    case IMPORTALWAYS:
                        profile.bImportAlways = bool.Parse(attribute.Value);
                        break;
                    case ENABLED:
                        profile.bEnabled = bool.Parse(attribute.Value);
                        break;
                    case OCRIMAGES:
                        profile.bOCRImages = bool.Parse(attribute.Value);
                        break;
                    case OCRUSEDEFAULT:
                        profile.bOcrUseDefaultSettings = bool.Parse(attribute.Value);
                        break;
                    case INDEXTEXT:
                        profile.bIndexText = bool.Parse(attribute.Value);
                        break;
                    case SPLITTEXTFILES:
                        profile.bSplitTextFiles = bool.Parse(attribute.Value);
                        break;
                    case LINESPERPAGE:
                        // LinesPerPage and PdfImportResolution are parsed as long to match how
                        // those fields are declared.
                        profile.nLinesPerPage = long.Parse(attribute.Value);
                        break;
                    case EXCEPTIONFOLDER:
                        profile.exceptionFolder = attribute.Value;
                        break;
                    case PDFGENERATEPAGES:
                        profile.bGeneratePDFPages = bool.Parse(attribute.Value);
                        break;
                    case PDFIMPORTMONO:
                        profile.bImportMonoChromeImage = bool.Parse(attribute.Value);
                        break;
                    case PDFIGNORENATIVETEXT:
                        profile.bIgnoreNativeText = bool.Parse(attribute.Value);
                        break;
                    case PDFKEEPORIGINAL:
                        profile.bKeepOriginalPDF = bool.Parse(attribute.Value);
                        break;
                    case PDFPDFIMAGEDPI:
                        profile.nPDFImageDPI = long.Parse(attribute.Value);
                        break;
                    case PDFPRESERVEANNOTATION:
                        profile.bPreseverPDFAnnotation = bool.Parse(attribute.Value);
                        break;
                    case PDFUSECUSTOMDPI:
                        profile.bUseCustomDPI = bool.Parse(attribute.Value);
                        break;
                    case PDFGENERATEPAGETYPE:
                        profile.nGeneratePageType = int.Parse(attribute.Value);
                        break;
                    case CLOUDHOST:
                        profile.strCloudHost = attribute.Value;
                        break;
                    case DELETESUBFOLDERS:
                        profile.bDeleteEmptySubFolders = bool.Parse(attribute.Value);
                        break;
                    case NewVersion:
                        profile.bNewVersion = bool.Parse(attribute.Value);
                        break;
                    case FastGenerateText:
                        profile.bFastGenerateText = bool.Parse(attribute.Value);
                        break;
                    case UseLocalObnevioFilesSettings:
                        profile.bUseLocalObnevioFilesSettings = bool.Parse(attribute.Value);
                        break;
                }//switch
            }

            // Child elements are matched by name. Filters, tags and schedule replace the Profile's
            // collections with freshly built ones, while fields are added into the existing field
            // dictionary.
            foreach (var el in iaProfile.ProfileDef.Elements)
            {
                // This check is separate from the if/else chain below, but the element names
                // differ, so at most one branch handles any element.
                if (el.Name == OCR) //read ocr option attributes
                {
                    foreach (var att in el.Attributes)
                    {
                        switch (att.Name)
                        {
                            case OCRDECOLUMNIZE:
                                profile.bOcrDecolumnize = bool.Parse(att.Value);
                                break;
                            case OCRLANGUAGE:
                                profile.strOcrLanguage = att.Value;
                                break;
                            case OCROPTIMIZATION:
                                profile.strOcrOptimization = att.Value;
                                break;
                            case OCRPERFORMIMAGEENHANCEMENT:
                                profile.bOcrPerformImageEnhancement = bool.Parse(att.Value);
                                break;
                            case OCRROTATEIMAGE:
                                profile.bOcrRotateImage = bool.Parse(att.Value);
                                break;
                            case OCRROTATIONTYPE:
                                profile.iOcrRotationType = int.Parse(att.Value);
                                break;
                            case OCRDESKEW:
                                profile.bOcrDeskew = bool.Parse(att.Value);
                                break;
                            case OCRDESPECKLE:
                                profile.bOcrDespeckle = bool.Parse(att.Value);
                                break;
                            case OCRHORIZLINEREMOVAL:
                                profile.bOcrHorizLineRemoval = bool.Parse(att.Value);
                                break;
                            case OCRVERTLINEREMOVAL:
                                profile.bOcrVertLineRemoval = bool.Parse(att.Value);
                                break;
                            case OCRSPECKLESIZE:
                                profile.iOcrSpeckleSize = int.Parse(att.Value);
                                break;
                        }
                    }
                }

                if (el.Name == FILTERS)//read filter options
                {
                    // Every attribute value of every Filters child is added, whatever the
                    // attribute's name, so each child written by Save contributes exactly one
                    // filter.
                    CustomStringCollection tmpScFilter = new CustomStringCollection();
                    foreach (var childEl in el.Children)
                    {
                        foreach (var att in childEl.Attributes)
                        {
                            tmpScFilter.Add(att.Value);
                        }
                    }
                    profile.scFilter = tmpScFilter;
                }
                else if (el.Name == DOCFIELDS)//read lf document fields
                {
                    // A field dictionary the Profile already has is kept and extended rather than
                    // replaced.
                    if (profile.ldFields == null)
                    {
                        profile.ldFields = new FieldListDictionary();
                    }
                    //Add Field node
                    foreach (var childEl in el.Children)
                    {
                        // A child missing LFField or LFValue passes an empty string in its place.
                        string field = string.Empty;
                        string value = string.Empty;
                        foreach (var att in childEl.Attributes)
                        {
                            if (att.Name == LFField)
                            {
                                field = att.Value;
                            }
                            else if (att.Name == LFValue)
                            {
                                value = att.Value;
                            }
                        }
                        // Repeated children for one field, as Save writes for list values, each go
                        // through AddOrUpdateValue in file order.
                        profile.ldFields.AddOrUpdateValue(field, value);
                    }
                }
                else if (el.Name == DOCTAGS)//read lf document tags
                {
                    // Tags are collected into a new dictionary and assigned only after every child
                    // has been read.
                    TagListDictionary tmpLdTag = new TagListDictionary();
                    //Add Tag node
                    foreach (var childEl in el.Children)
                    {
                        string tag = string.Empty;
                        string comment = string.Empty;
                        foreach (var att in childEl.Attributes)
                        {
                            if (att.Name == TagName)
                            {
                                tag = att.Value;
                            }
                            else if (att.Name == TagComments)
                            {
                                comment = att.Value;
                            }
                        }
                        // A child missing TagName or TagComments adds an empty string in its
                        // place.
                        tmpLdTag.Add(tag, comment);
                    }
                    profile.ldTags = tmpLdTag;
                }
                else if (el.Name == SCHEDULE)
                {
                    // A Schedule element with no children yields an empty schedule that still
                    // replaces the Profile's current one.
                    Schedule tmpSchedule = new Schedule();
                    foreach (var scheduleSegment in el.Children)
                    {
                        string strStartTime = string.Empty;
                        string strEndtime = string.Empty;
                        foreach (var att in scheduleSegment.Attributes)
                        {
                            if (att.Name == StartTime)
                            {
                                strStartTime = att.Value;
                            }
                            else if (att.Name == EndTime)
                            {
                                strEndtime = att.Value;
                            }
                        }
                        // A segment missing StartTime or EndTime passes an empty string to
                        // TimeOfWeek.Parse.
                        var from = TimeOfWeek.Parse(strStartTime);
                        var to = TimeOfWeek.Parse(strEndtime);
                        var newScheduleSegment = new ScheduleSegment(from, to);
                        tmpSchedule.Add(newScheduleSegment);
                    }
                    profile.schedule = tmpSchedule;
                }
                else if (el.Name == ObnevioFiles)
                {
                    // The three flags are set only when this element exists, which Save writes
                    // only for local settings.
                    foreach (var att in el.Attributes)
                    {
                        switch (att.Name)
                        {
                            case ImportXmlFiles:
                                profile.bImportXmlFiles = bool.Parse(att.Value);
                                break;
                            case ImportBriefcaseFiles:
                                profile.bImportBriefcaseFiles = bool.Parse(att.Value);
                                break;
                            case ImportListFiles:
                                profile.bImportListFiles = bool.Parse(att.Value);
                                break;
                        }
                    }
                }
            }//foreach

            // The returned Profile is built fresh on each call and is not cached.
            return profile;
        }
        /// <summary>
        /// Delete one profile
        /// </summary>
        /// <param name="name">profile name</param>
        public static void DeleteProfile(string name)
        {
            // Blank names are rejected before any deletion is attempted.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new Exception(Resource.MustSpecifyProfileName);
            }
            // The path comes from _namePathDict, so an unknown name throws before anything is
            // deleted. The dictionary entry itself is not removed here, so ProfileExists still
            // reports the name until the next UpdateNamePathDict.
            LongFile.Delete(GetProfileFullPath(name));
            // The persisted data kept under the profile's name is cleared after its file.
            Persistence.DeleteProfile(name);
        }

        /// <summary>
        /// Generate a full path of profile under ProfileDir according to name of profile.
        /// To rename a .xml file will cause failing to generate full path. The only
        /// identifier is the node of ProfileName
        /// </summary>
        /// <param name="profileName">ProfileName</param>
        /// <returns>string:Full path of profile</returns>
        static private string GenerateProfilePath(string profileName, string savedPath = null)
        {
            // An empty or null savedPath falls back to ProfileDir, and either folder is created
            // when missing so the serializer can write into it.
            string dir = string.IsNullOrEmpty(savedPath) ? ProfileDir : savedPath;
            if (!LongDirectory.Exists(dir))
            {
                LongDirectory.CreateDirectory(dir);
            }

            // The file name is derived from the profile name by IOUtil.GetValidFileName with the
            // .xml extension. Files are still identified by the ProfileName inside them, not by
            // this file name.
            return IOUtil.GetValidFileName(dir, profileName, ".xml");
        }

        /// <summary>
        /// Get full path of profile by its name
        /// </summary>
        /// <param name="profileName">Profile Name</param>
        /// <returns>string: full path of profile</returns>
        public static string GetProfileFullPath(string profileName)
        {
            // The Dictionary indexer throws KeyNotFoundException for a name that has no entry; no
            // existence check is done here.
            return _namePathDict[profileName];
        }

        /// <summary>
        /// Encrypt strText
        /// </summary>
        /// <param name="strText">String of password</param>
        /// <returns>Return the encrypted string</returns>
        public static string EncryptText(string strText)
        {
            // A new wrapper is created for each call; the result is what Save writes into the
            // Password attribute.
            var oMessageSealerWrapper = new MessageSealerWrapper();
            return oMessageSealerWrapper.EncryptText(strText);
        }

        /// <summary>
        /// Decrypt strText
        /// </summary>
        /// <param name="strText">Encrypted string</param>
        /// <returns>Return password string</returns>
        static private string DecryptText(string strText, bool suppressDecryptPasswordError)
        {
            // A new wrapper is created for each call, matching EncryptText.
            try
            {

                var oMessageSealerWrapper = new MessageSealerWrapper();
                return oMessageSealerWrapper.DecryptText(strText);
            }
            catch
            {
                // Any decryption failure becomes an empty password when suppression is on;
                // otherwise the original exception is rethrown unchanged.
                if (suppressDecryptPasswordError)
                {
                    return string.Empty;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Constant for profile directory
        /// </summary>
        public static readonly string ProfileDir = LongPath.Combine(IOUtil.GetIAAllUserFolder(), "Profiles");

        /// <summary>
        /// Maps profile name to profile file path. It is filled only by UpdateNamePathDict and
        /// stays empty until that runs, and it is static, so all callers in the process share the
        /// same map.
        /// </summary>
        private static Dictionary<string, string> _namePathDict = new Dictionary<string, string>();
    }
}
