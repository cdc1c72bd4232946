/*
 * Mutable bag of settings for one import profile, implementing IProfileInfo with auto-properties
 * only: connection and login values, the watched folder and file filter, target folder, volume and
 * metadata, OCR and PDF import options, post-processing folders, timing and schedule. No property
 * validates its value or updates another, so related values must be kept consistent by whoever
 * sets them. The constructor sets only two flags, so a fresh instance describes a new profile to
 * be saved rather than an existing one being opened.
 */
using System.Collections.Generic;

using Obnevio.ImportAgent.Library;

namespace Obnevio.ImportAgent.Config.Model
{
	public class ProfileDetail : IProfileInfo
	{
        #region IProfileInfo members
        public RepositoryAccess.Session RASession { get; set; }
        
		public string UserPassword { get; set; }

		public bool OpenExistingProfile { get; set; }

		public bool SaveNewProfile { get; set; }

		public string CloudHost { get; set; }

		public string CloudAccountId { get; set; }

		public string LFServerName { get; set; }

		public string RepositoryName { get; set; }

		public bool IsSSL { get; set; }

		public string UserName { get; set; }

		public string ProfileName { get; set; }

		public string MonitoredFolder { get; set; }

		public bool RetrieveFromSubfolders { get; set; }

		public FilterType ImportFileFilterType { get; set; }

		public ICollection<string> ImportFilterFiles { get; set; }

		public string DocumentName { get; set; }

		public string LfFolder { get; set; }

		public FolderHandling UseAltFolder { get; set; }

		public string LfAltFolder { get; set; }

		public string LfVolume { get; set; }

		public int ProfileCount { get; set; }

		/// <summary>
		/// Assigning ProfileCount does not set this flag; it changes only when set directly.
		/// </summary>
		public bool ProfileCountChanged { get; set; }

		public IDictionary<string, string> DocLfTags { get; set; }

		public List<MetadataMappingModel> ConfiguredFields { get; set; }

		public string TemplateName { get; set; }

		public bool OcrImageFile { get; set; }
        
		public bool FastGenerateText { get; set; }

		public bool SplitLargeTextToPages { get; set; }

		public int NumberOfLinesPerPage { get; set; }

		public bool PdfGeneratePages { get; set; }

		public bool PdfKeepOriginal { get; set; }

		public bool PdfPerserveAnnotations { get; set; }

		public bool PdfImportMonochromeImage { get; set; }

		public bool PdfIgnoreNativeText { get; set; }

		public bool PdfImportSetDPI { get; set; }

		public int PdfImportDPISetting { get; set; }

		public int PdfGeneratePageType { get; set; }

		public bool AutoIndexRepo { get; set; }

		public bool OcrDecolumnize { get; set; }

		public string OcrLanguage { get; set; }

		public string OcrOptimization { get; set; }

		public bool OcrPerformImageEnhancement { get; set; }

		public bool OcrRotateImage { get; set; }

		public int OcrRotationType { get; set; }

		public bool OcrDeskew { get; set; }

		public bool OcrDespeckle { get; set; }

		public bool OcrHorizLineRemoval { get; set; }

		public bool OcrVertLineRemoval { get; set; }

		public int OcrSpeckleSize { get; set; }

		public bool OcrUseDefaultSettings { get; set; }

		public string SucceedProcessFolder { get; set; }

		public string SucceedProcessSubfolder { get; set; }

		public string FailedProcessFolder { get; set; }

		public string FailedProcessSubfolder { get; set; }

		public bool NeedDeleteAfterMove { get; set; }

		public bool LeaveReferencedFiles { get; set; }

		public string TimeUnit { get; set; }

		public int TimeNum { get; set; }

		public bool IsProfileEnabled { get; set; }

		public bool ImportAlways { get; set; }

		public ICollection<ScheduleSegment> ImportSchedules { get; set; }

		public DocHandling DocHandle { get; set; }

		public EdocHandling EdocHandle { get; set; }

		public MetadataHandling MetadataHandle { get; set; }
        #endregion

        /// <summary>
        /// Null until assigned, like every other collection here, so readers check it before
        /// enumerating.
        /// </summary>
        public IList<string> ExistingProfileNames { get; set; }

		public bool NewVersion { get; set; }

		public string ExceptionFolder { get; set; }

		public bool DeleteEmptySubFolders { get; set; }

		public bool UseLocalObnevioFilesSettings { get; set; }

		public bool ImportListFiles { get; set; }

		public bool ImportXmlFiles { get; set; }

		public bool ImportBriefcaseFiles { get; set; }

		/// <summary>
		/// Every other member keeps its type default. Reference and collection properties such as
		/// ImportFilterFiles, DocLfTags, ConfiguredFields and ImportSchedules are null; numbers
		/// such as NumberOfLinesPerPage, PdfImportDPISetting and TimeNum are 0; and enum properties
		/// take their zero value.
		/// </summary>
		public ProfileDetail()
		{
			OpenExistingProfile = false;
			SaveNewProfile = true;
		}
    }
}
