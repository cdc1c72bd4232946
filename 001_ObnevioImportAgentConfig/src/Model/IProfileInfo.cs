using Obnevio.ImportAgent.Config.Utils;
using Obnevio.ImportAgent.Library;
using Obnevio.RepositoryAccess;
using System.Collections.Generic;

namespace Obnevio.ImportAgent.Config.Model
{
    /// <summary>
    /// ProfileInfo class to hold all fields and lists that will hold information from the import profile dialog in the ui
    /// </summary>
    public interface IProfileInfo
    {
        /// <summary>
        /// The Repository Access Session. RASession will have a valid session when a user downloads an existing repository profile from server 10.9+ otherwise it will be null.
        /// </summary>
        ///
        Session RASession { get; set; }
        /// <summary>
        /// Tracks whether to open an existing profile on Import Agent for the login dialog.
        /// </summary>
        bool OpenExistingProfile { get; set; }
        /// <summary>
        /// Tracks whether or not a new profile should be saved in the corresponding setting folder
        /// </summary>
        bool SaveNewProfile { get; set; }
        /// <summary>
        /// A list of the loaded existing profile names
        /// </summary>
        IList<string> ExistingProfileNames { get; set; }
        /// <summary>
        /// Profile name on the Options page
        /// </summary>
        string ProfileName { get; set; }
        /// <summary>
        /// Monitored Folder path on the Options Page
        /// </summary>
        string MonitoredFolder { get; set; }
        /// <summary>
        /// Whether the service should import from monitored folder subfolders, on the Options page
        /// </summary>
        bool RetrieveFromSubfolders { get; set; }

        /// <summary>
        /// The import filter type, i.e. import all files or import specific
        /// file types, on the Options Page
        /// </summary>
        FilterType ImportFileFilterType { get; set; }
        /// <summary>
        /// A list of the flltered files the user selected to to import when ImportFileFilterType is set to FilterType.SpecificFiles
        /// </summary>
        ICollection<string> ImportFilterFiles { get; set; }

        /// <summary>
        /// Tracks whether to use the local files settings or to use the settings configured in this profile.
        /// </summary>
        bool UseLocalObnevioFilesSettings { get; set; }

        /// <summary>
        /// Whether the Agent Service should import list files, on the
        /// Options page
        /// </summary>
        bool ImportListFiles { get; set; }
        /// <summary>
        /// Whether the Agent Service should import xml files, on the
        /// Options page
        /// </summary>
        bool ImportXmlFiles { get; set; }
        /// <summary>
        /// Whether the Agent Service should import briefcase files, on the
        /// Options page
        /// </summary>
        bool ImportBriefcaseFiles { get; set; }
        /// <summary>
        /// Cloud host type.
        /// </summary>
        string CloudHost { get; set; }
        /// <summary>
        /// Cloud host account id.
        /// </summary>
        string CloudAccountId { get; set; }
        /// <summary>
        /// LF Server name, on the import to repository page
        /// </summary>
        string LFServerName { get; set; }
        /// <summary>
        /// Repository name, on the import to repository page
        /// </summary>
        string RepositoryName { get; set; }
        /// <summary>
        /// Whether to use SSL connection, on the import to repository page
        /// </summary>
        bool IsSSL { get; set; }
        /// <summary>
        /// Selected user name, on the import to repository page
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// Specifies the document to update.
        /// </summary>
        string DocumentName { get; set; }

        /// <summary>
        /// Selected folder, on the import to repository page. Also known as DefaultFolderPath
        /// </summary>
        string LfFolder { get; set; }

        /// <summary>
        /// Whether to create or use an alterate folder when a list file
        /// contains a lftag specifying an alternate path
        /// </summary>
        FolderHandling UseAltFolder { get; set; }

        /// <summary>
        /// Alternat folder to use when a list file
        /// contains a lftag specifying an alternate path, on the
        /// import to repository page
        /// </summary>
        string LfAltFolder { get; set; }
        /// <summary>
        /// The destination volume name
        /// </summary>
        string LfVolume { get; set; }

        /// <summary>
        /// This profile number, used for profile name generation
        /// </summary>
        int ProfileCount { get; set; }
        /// <summary>
        /// Whether profile count was changed
        /// </summary>
        bool ProfileCountChanged { get; set; }
        /// <summary>
        /// User password, on the import to repository page
        /// </summary>
        string UserPassword { get; set; }
        /// <summary>
        /// Metadata field list
        /// </summary>
        List<MetadataMappingModel> ConfiguredFields { get; set; }
        /// <summary>
        /// Selected Template name, on the import to repository page
        /// </summary>
        string TemplateName { get; set; }
        /// <summary>
        /// Lftag list
        /// </summary>
        IDictionary<string, string> DocLfTags { get; set; }

        /// <summary>
        /// Whether to OCR image files, on the OCR page
        /// </summary>
        bool OcrImageFile { get; set; }

        /// <summary>
        /// On page, Whether to generate text without performing segmentation,
        /// on the OCR page
        /// </summary>
        bool FastGenerateText { get; set; }
        /// <summary>
        /// On page, whether page count is larger than 300, to split large TXT,
        /// on the OCR page
        /// </summary>
        bool SplitLargeTextToPages { get; set; }
        /// <summary>
        /// On page, whether to split larger than 50k page into equal page
        /// sizes, on the OCR page
        /// </summary>
        int NumberOfLinesPerPage { get; set; }
        /// <summary>
        /// On page, What is the maximum page limit? , on the OCR page
        /// </summary>
        bool PdfGeneratePages { get; set; }
        /// <summary>
        /// On page, whether keep original rich metadata, on the OCR page
        /// </summary>
        bool PdfKeepOriginal { get; set; }
        /// <summary>
        /// On page, whether to preserve PDF comments, only effective in
        /// Workgroup or higher, on the OCR page
        /// </summary>
        bool PdfPerserveAnnotations { get; set; }
        /// <summary>
        /// On page, whether to perform monochrome conversion, on the OCR page
        /// </summary>
        bool PdfImportMonochromeImage { get; set; }
        /// <summary>
        /// On page, whether to only import scanned images, on the OCR page
        /// </summary>
        bool PdfIgnoreNativeText { get; set; }
        /// <summary>
        /// On page,whether to import images at their native high resolution,
        /// on the OCR page
        /// </summary>
        bool PdfImportSetDPI { get; set; }
        /// <summary>
        /// On page, DPI that will be applied during the import of scanned PDF
        /// images, on the OCR page
        /// </summary>
        int PdfImportDPISetting { get; set; }
        /// <summary>
        ///On page, Only effective when “Native Reprsentation” is not selected.
        ///If this, on the OCR page
        /// </summary>
        int PdfGeneratePageType { get; set; }
        /// <summary>
        /// On page, whether to use autoindex engine, on the OCR page
        /// </summary>
        bool AutoIndexRepo { get; set; }
        /// <summary>
        /// Wheter to use default Ocr settings
        /// </summary>
        bool OcrUseDefaultSettings { get; set; }
        /// <summary>
        /// On page, OCR option, whether to remove table information from text,
        /// only for images, on the OCR page
        /// </summary>
        bool OcrDecolumnize { get; set; }
        /// <summary>
        /// On page, OCR option, which language should be applied to OCR engine,
        /// on the OCR page
        /// </summary>
        string OcrLanguage { get; set; }
        /// <summary>
        /// On page, OCR option, which optimization should be applied to OCR
        /// engine, including speed, accuracy and standard, on the OCR page
        /// </summary>
        string OcrOptimization { get; set; }
        /// <summary>
        /// On page, OCR option, whether to perform image enhancement, based on
        /// options below, on the OCR page
        /// </summary>
        bool OcrPerformImageEnhancement { get; set; }
        /// <summary>
        /// On page, OCR option, whether to perform rotation, based on options
        /// below, only for images , on the OCR page
        /// </summary>
        bool OcrRotateImage { get; set; }
        /// <summary>
        /// On page, OCR option, under auto choose, will rotate up to 90 degrees
        /// based on human language , on the OCR page
        /// </summary>
        int OcrRotationType { get; set; }
        /// <summary>
        /// On page, OCR option, whether to automatically correct a skewed
        /// image, only for images, on the OCR page
        /// </summary>
        bool OcrDeskew { get; set; }
        /// <summary>
        ///On page, OCR option, whether to remove systematic scanner noise,
        ///only for images, on the OCR page
        /// </summary>
        bool OcrDespeckle { get; set; }
        /// <summary>
        /// On page, OCR option, whether to remove horizontal lines from the
        /// image before OCR, only for images, on the OCR page
        /// </summary>
        bool OcrHorizLineRemoval { get; set; }
        /// <summary>
        /// On page, OCR option, whether to remove vertical lines from the
        /// image before OCR, only for images, on the OCR page
        /// </summary>
        bool OcrVertLineRemoval { get; set; }
        /// <summary>
        /// On page, OCR option, a maximum size (in pixels) for specks to
        /// remove, only for images under despeckling is enabled, on the OCR page
        /// </summary>
        int OcrSpeckleSize { get; set; }

        /// <summary>
        /// On page, success folder path, on the Process Result Page
        /// </summary>
        string SucceedProcessFolder { get; set; }
        /// <summary>
        /// On page, succeed folder subfolder path, on the Process Result Page
        /// </summary>
        string SucceedProcessSubfolder { get; set; }
        /// <summary>
        /// On page, failure process folder path, on the Process Result Page
        /// </summary>
        string FailedProcessFolder { get; set; }
        /// <summary>
        /// On page, failure process folder subfolder path, on the Process
        /// Result Page
        /// </summary>
        string FailedProcessSubfolder { get; set; }

        /// <summary>
        /// On page, whether to delete the imported file after import is
        /// complete, on the Process Result Page
        /// </summary>
        bool NeedDeleteAfterMove { get; set; }

        /// <summary>
        /// On page, whether to leave referenced files in their original lcoation.
        /// Only when referenced paths are not full paths and the import directory
        /// is not an absolute path, allows user specified import into child foldres only.
        /// </summary>
        bool LeaveReferencedFiles { get; set; }

        /// <summary>
        /// On page, check time unit, on the Schedule Page
        /// </summary>
        string TimeUnit { get; set; }
        /// <summary>
        /// On page, check time num, on the Schedule Page
        /// </summary>
        int TimeNum { get; set; }
        /// <summary>
        /// On page, Whether this profile should be enabled, on the Schedule
        /// Page
        /// </summary>
        bool IsProfileEnabled { get; set; }
        /// <summary>
        /// On page,whether import should run continuously, on the Schedule Page
        /// </summary>
        bool ImportAlways { get; set; }
        /// <summary>
        /// On page, The monthly import schedules
        /// </summary>
        ICollection<ScheduleSegment> ImportSchedules { get; set; }
        /// <summary>
        /// How should the document be updated in the document handling option
        /// </summary>
        DocHandling DocHandle { get; set; }
        /// <summary>
        /// How should the eDoc be updated in the document handling option
        /// </summary>
        EdocHandling EdocHandle { get; set; }
        /// <summary>
        /// New metadata handling option
        /// </summary>
        MetadataHandling MetadataHandle { get; set; }
        /// <summary>
        /// Whether to import file as a new version of an existing document
        /// </summary>
        bool NewVersion { get; set; }
        /// <summary>
        /// On page, Exception folder, on the Exception Page
        /// </summary>
        string ExceptionFolder { get; set; }
        /// <summary>
        /// Whether to delete empty subfolder, , on the Exception Page
        /// </summary>
        bool DeleteEmptySubFolders { get; set; }
    }

    /// <summary>
    /// Represents the different modalities to import.
    /// </summary>
    public enum DocHandling
    {
        /// <summary>
        /// import metadata into docuemnt(Creates a new record)
        /// </summary>
        [IADescription("Rtn_CreateNewDoc_Content")]
        CreateNewDoc,
        /// <summary>
        /// Adds pages to the end of the file(Updates an existing record and
        /// adds pages to the end of the file)
        /// </summary>
        [IADescription("List_AppendPages_Content")]
        UpdateExistingDocWithAppending = 4,
        /// <summary>
        /// Adds pages to the beginning of the file(Updates an existing
        /// record and adds pages to the beginning of the file)
        /// </summary>
        [IADescription("List_PrependingPages_Content")]
        UpdateExistingDocWithPrepending,
        /// <summary>
        /// Replaces all pages in the file(Updates an existing record and
        /// replaces all pages in the file)
        /// </summary>
        [IADescription("List_ReplacePages_Content")]
        UpdateExistingDocWithReplacing,
    }
    /// <summary>
    /// Represents the different modalities to import.
    /// </summary>
    public enum EdocHandling
    {
        /// <summary>
        /// Import As New EDoc (Default, add a new electronic document)
        /// </summary>
        CreateNewDoc,
        /// <summary>
        /// Replace Document Contents (Replace Existing Edoc)
        /// </summary>
        ReplaceEdoc = 4,
    }
    /// <summary>
    /// Remote Folder Import Options.
    /// "Merge with new document wins": Retains the new document metadata values and any existing metadata
    /// "The existing document wins": Retains existing document metadata values
    /// "The new document wins": Retains the metadata values of new document
    /// "Do not apply metadata mapping to existing doc": Does not modify the metadata on existing document
    /// </summary>
    public enum MetadataHandling
    {
        /// <summary>
        /// Do not modify exsiting document(Default, only adds new picture and
        ///        new metadata without altering metadata values that are not
        ///        overlap)
        /// </summary>
        [IADescription("Rtn_DoNotModifyMetadata_Content")]
        NotModifyExisting,
        /// <summary>
        /// Replace Entire Metdata(Replace metadata entirely)
        /// </summary>
        [IADescription("Rtn_ReplaceMetadata_Content")]
        ReplaceMetadata,
        /// <summary>
        /// Merge metadata with existing document wins(Retains existing document
        /// metadata values)
        /// </summary>
        [IADescription("List_Precedence_ExistingDoc")]
        MergeMetadataWithExistingFirst,
        /// <summary>
        /// Merge metadata with new document wins(Retains the new document
        /// metadata values and any existing metadata values)
        /// </summary>
        [IADescription("List_Precedence_NewDoc")]
        MergeMetadataWithNewDocFirst
    }

    /// <summary>
    /// Import filter type
    /// </summary>
    public enum FilterType
    {
        /// <summary>
        /// Import all the files
        /// </summary>
        AllFiles,
        /// <summary>
        /// Import only specific types of files
        /// </summary>
        SpecificFiles
    }

    /// <summary>
    /// Represents the type of LfTag
    /// </summary>
    public enum LFTagType
    {
        /// <summary>
        /// General information about the document
        /// </summary>
        Information,
        /// <summary>
        /// Security-related information about the document
        /// </summary>
        Security
    }
}
