using Obnevio.DistributedProcessing.ModuleInterface.OcrLfEntryInterface;
using static Obnevio.ImportAgent.Library.Resources;
using LFRepositoryAccess = Obnevio.RepositoryAccess;
using Microsoft.Win32;
using System;
using static Obnevio.DistributedProcessing.ModuleInterface.OcrLfEntryInterface.OcrConstants;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// Represents a profile in the Import Agent.
    /// </summary>
    public sealed class Profile
    {
        /// <summary>
        /// The handling of PDF text when creating a pdf doc. In the Pdf.cs, the ClientPdf.CreatePdf is using the order:  OriginalTextStream, OcrText, OcrTextWhenNoTextStream  
        /// </summary>
        public enum PdfTextHandle
        {
            /// <summary>
            /// Use the text in the original pdf files
            /// </summary>
            OriginalTextStream = 0,
            /// <summary>
            /// Extract the OCR text from the images
            /// </summary>
            OcrText = 1,
            /// <summary>
            /// Extract the OCR text only if the original pdf file doesn't have text
            /// </summary>
            OcrTextWhenNoTextStream = 2
        }

        // Profile variables
        public bool m_bIsNewProfile = true;
        /// <summary>
        /// When a Profile is built, a constructor always replaces this default.
        /// </summary>
        public string m_strProfileName = "";
        // Profile load persist an original as below and write back to the original profile name. And the original folder contains all of profile settings files
        public string m_strOriginalProfileName = "";

        // General tab variables
        public bool bMonitorSubDirectories;
        public bool bNeedDeleteAfterMove;
        public bool bLeaveReferencedFiles;
        public int iTimeNum;
        public string strMonitoredDirectory = "";
        public string strFailedDirectory = ResMan.GetString("DefaultFailedDir");
        public string strFailedSubfolder = ResMan.GetString("DefaultFailedSubfolder");
        public string strSuccessDirectory = ResMan.GetString("DefaultHandleImportDir");
        public string strSuccessSubfolder = ResMan.GetString("DefaultHandleImportSubfolder");
        public string strTimeUnit = "";
        public bool bAllFiles = true;
        /// <summary>
        /// Filters apply only when bAllFiles is false.
        /// </summary>
        public CustomStringCollection scFilter = new CustomStringCollection();

        //Database Tab variables
        /// <summary>
        /// If the profile is a Cloud profile, then it has a strAccountId.
        /// If the profile is an onpremise profile, then it does not have a strAccountId.
        /// </summary>
        public string strAccountId = "";
        public string strServer = "";
        public string strRepository = "";
        public bool bUseSSL;
        public string strUsername = "";
        /// <summary>
        /// This is a clear password
        /// </summary>
        public string strRawPassword = "";
        /// <summary>
        /// The strPassword will be an encrypted password if the import agent setting is enabled.
        /// </summary>
        public string strPassword = "";

        /// <summary>
        /// Exception Folder where the emails will be stored
        /// </summary>
        public string exceptionFolder = "";

        /// <summary>
        /// Cloud host where the email will be sent to (might be test or production)
        /// </summary>
        public string strCloudHost = "";

        // Schedule tab variables
        // if true then process documents even if they have none of the fields or tags; if false then send to failure folder if none of the fields or tags were
        // found in the processed document
        public bool bImportAlways = true;
        public bool bEnabled = true;
        public Schedule schedule = new Schedule();

        //Document Handling tab variables
        public DocHandling nDocHandling;
        public EDocHandling nEDocHandling;
        public CollisionHandling nCollisionHandling;
        public FolderHandling nFolderHandling;
        public bool bNewVersion;
        public string strNamingConvention = ResMan.GetString("DefaultNamingConvention");
        public string strLfFolder = "";
        public string strAltLfFolder = "";
        public string strVolume = "";
        public string strTemplate = "";
        public FieldListDictionary ldFields = new FieldListDictionary();
        public TagListDictionary ldTags = new TagListDictionary();

        /// <summary>
        /// If true, OCR images regardless of the text stream, only used if generating pdfpages
        /// </summary>
        public bool bOCRImages = true;
        /// <summary>
        /// If true, generate text from .pdf without PolyView; this is ignored if indextext / generate pdf / ignore native text checkbox is checked
        /// </summary>
        public bool bFastGenerateText = true;
        /// <summary>
        /// If true, Extract Text; ignore Text stream if Image Enhancement is toggled and active
        /// </summary>
        public bool bIndexText = true;
        /// <summary>
        /// If true, generate .txt files of the text of all imported emails
        /// </summary>
        public bool bSplitTextFiles;
        /// <summary>
        /// The number of lines per page to save in the text file
        /// </summary>
        public long nLinesPerPage = 60L;
        /// <summary>
        /// If true, enable decolumnize on OCR
        /// </summary>
        public bool bOcrDecolumnize = true;
        /// <summary>
        ///  The language to use for OCR
        /// </summary>
        public string strOcrLanguage = "";

        /// <summary>
        /// if true, use the default settings (PerformImageEnhancment) in the exported config file when running the OCR checkin handler
        /// </summary>
        public bool bOcrUseDefaultSettings = true;

        /// <summary>
        /// The optimization level is kept as text here, while Settings stores it as an int.
        /// </summary>
        public string strOcrOptimization = "2";

        /// <summary>
        /// Performing image enhancement; if not checked , only perform default image enhancement to handle the orientation
        /// </summary>
        public bool bOcrPerformImageEnhancement = true;

        /// <summary>
        /// Orientation types: Deskew  , NotSupported, Preserve
        /// </summary>
        public int iOcrRotationType;

        /// <summary>
        /// if true, correct the image rotation
        /// </summary>
        public bool bOcrRotateImage = true;

        /// <summary>
        /// if true, correct the image skew to some degrees , when Ocr_PerformImageEnhancement is true
        /// </summary>
        public bool bOcrDeskew = true;

        /// <summary>
        /// if true, check for specks , when Ocr_PerformImageEnhancement is true
        /// </summary>
        public bool bOcrDespeckle = true;

        /// <summary>
        /// if true, Remove horizontal lines in large tables, when Ocr_PerformImageEnhancement is true
        /// </summary>
        public bool bOcrHorizLineRemoval = true;

        /// <summary>
        /// if true, check for vertical line removal , when Ocr_PerformImageEnhancement is true
        /// </summary>
        public bool bOcrVertLineRemoval = true;

        /// <summary>
        /// sets the minimum size to be considered a speck when Despeckle is enabled must be legal between 1 and 100, when Ocr_PerformImageEnhancement is true
        /// </summary>
        public int iOcrSpeckleSize = 2;

        /// <summary>
        /// If true, keep the original PDF page document and use it as lossless source
        /// </summary>
        public bool bKeepOriginalPDF = true;
        /// <summary>
        /// If true, preserves annotations on the original PDF page before export
        /// </summary>
        public bool bPreseverPDFAnnotation = true;

        /// <summary>
        /// If true, generate pdf images based on setting
        /// </summary>
        public bool bGeneratePDFPages;

        /// <summary>
        /// generate pdf page type
        /// </summary>
        public int nGeneratePageType;

        /// <summary>
        /// If true, the original PDF page is saved as a one-color, black and white image before the document is exported
        /// </summary>
        public bool bImportMonoChromeImage;

        /// <summary>
        /// If true, existing text streams are ignored and text streams are generated from the export. This value is grayed out if you do not select the GENERATE PDF PAGES or KEEP ORIGINAL .PDF FILE option
        /// </summary>
        public bool bIgnoreNativeText;

        /// <summary>
        /// If true, use custom DPI
        /// </summary>
        public bool bUseCustomDPI;

        /// <summary>
        /// The pdf image dpi resolution
        /// </summary>
        public long nPDFImageDPI = 300L;

        // Module local settings
        public bool bProfileCountChanged;
        /// <summary>
        /// This starts at 1, matching the "1" fallback that LoadProfileCount returns.
        /// </summary>
        public int nProfileCount = 1;
        public bool bDeleteEmptySubFolders;
        public bool bUseLocalObnevioFilesSettings;

        // Import specific files when watching profiles
        public bool bImportListFiles;
        public bool bImportBriefcaseFiles;
        public bool bImportXmlFiles;

        /// <summary>
        /// This is the format version of the profile data.
        /// </summary>
        public string SchemaVersion = "1.1";

        /// <summary>
        /// Initializes a new instance of the Profile class.
        /// </summary>
        public Profile()
        {
            int nProfileNum = 1;
            string strName = ResMan.GetString("NewProfile");
            // The default name is numbered until it is unused, for example 2, 3 and so on. Each
            // pass asks the serializer, so the loop ends only at a free name. No lock is taken, so
            // two profiles created at the same time could get the same name.
            while (ProfileSerializer.ProfileExists(strName))
            {
                ++nProfileNum;
                // The resource string must contain a {0} placeholder for the number.
                strName = string.Format(ResMan.GetString("NewProfileNumber"), nProfileNum.ToString());
            }
            m_strProfileName = strName;
        }

        /// <summary>
        /// Initializes a new instance of the Profile class set to the
        /// given profile name and sets whether the profile is new or not.
        /// </summary>
        /// <param name="profileName">The profile Name</param>
        /// <param name="originName">The original profile Name</param>
        /// <param name="isNew">True if the profile is new; false otherwise.</param>
        public Profile(string profileName, string originName, bool isNew)
        {
            m_strOriginalProfileName = originName;
            m_bIsNewProfile = isNew;

            // Only new profiles are renamed to avoid clashes. For example, "Mail" becomes "Mail
            // (2)" when "Mail" exists, then "Mail (3)". Existing profiles keep their given name.
            if (isNew)
            {
                int nProfileNum = 1;
                string strName = profileName;

                while (ProfileSerializer.ProfileExists(strName))
                {
                    ++nProfileNum;
                    strName = string.Format("{0} ({1})", profileName, nProfileNum);
                }
                m_strProfileName = strName;
            }
            else
            {
                m_strProfileName = profileName;
            }
        }

        /// <summary>
        /// Cloud status depends only on having an account id, as described on strAccountId.
        /// </summary>
        public bool IsCloud => !string.IsNullOrEmpty(strAccountId);

        /// <summary>
        /// Gets the name of the profile.
        /// </summary>
        public string ProfileName
        {
            get
            {
                return m_strProfileName;
            }
            set
            {
                m_strProfileName = value;
            }
        }

        /// <summary>
        /// Gets the original profile name.
        /// </summary>
        public string OriginalProfileName
        {
            get
            {
                return m_strOriginalProfileName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the profile's name has been changed.
        /// </summary>
        public bool ProfileNameChanged
        {
            get
            {
                // The comparison is ordinal-like and case-sensitive, so a change only in letter
                // case counts as a rename.
                return string.Compare(m_strOriginalProfileName, ProfileName, StringComparison.InvariantCulture) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the profile is new or not
        /// </summary>
        public bool IsNewProfile
        {
            get { return m_bIsNewProfile; }
        }
    }
}
