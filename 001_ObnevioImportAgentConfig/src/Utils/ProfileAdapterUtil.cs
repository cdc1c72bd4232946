/*
 * Converts import profiles in both directions between the library's Profile object and the
 * configuration model that IProfileInfo describes. ConvertToConfigProfile copies each library
 * field into a new ProfileDetail, turning the filter collection, the field and tag dictionaries
 * and the schedule into generic collections. ConvertToLibProfile is an extension method on
 * IProfileInfo that builds a new Profile and gives it freshly made library collections. Enum
 * settings cross between the two sides by numeric cast, so each pair of enums must keep matching
 * underlying numbers. The class holds no state, and each call returns a new object.
 */
namespace Obnevio.ImportAgent.Config.Utils
{
  using Obnevio.ImportAgent.Config.Model;
  using Obnevio.ImportAgent.Library;
  using System;
  using System.Collections;
  using System.Collections.Generic;

  public static class ProfileAdapterUtil
  {
    /// <summary>
    /// The profile and its scFilter, ldFields, ldTags and schedule collections must be non-null,
    /// because each one is read or enumerated without a check.
    /// </summary>
    public static IProfileInfo ConvertToConfigProfile(Profile profile)
    {

      ProfileDetail model = new ProfileDetail();
      // The two flags are always set as opposites from one source: a new profile gives
      // OpenExistingProfile false and SaveNewProfile true.
      model.OpenExistingProfile = !profile.IsNewProfile;
      model.SaveNewProfile = profile.IsNewProfile;

      model.ProfileName = profile.ProfileName;
      model.MonitoredFolder = profile.strMonitoredDirectory;
      model.RetrieveFromSubfolders = profile.bMonitorSubDirectories;
      // When bAllFiles is false the type becomes SpecificFiles; scFilter is copied below in either
      // case, so the filter list survives even when all files are imported.
      model.ImportFileFilterType = profile.bAllFiles ? FilterType.AllFiles : FilterType.SpecificFiles;
      ICollection<string> importFilterFiles = new List<string>();

      foreach (string s in profile.scFilter)
      {
        importFilterFiles.Add(s);
      }
      model.ImportFilterFiles = importFilterFiles;

      model.CloudAccountId = profile.strAccountId;
      model.CloudHost = profile.strCloudHost;

      model.LFServerName = profile.strServer;
      model.RepositoryName = profile.strRepository;
      model.IsSSL = profile.bUseSSL;

      model.UserName = profile.strUsername;
      model.UserPassword = profile.strPassword;
      model.DocumentName = profile.strNamingConvention;
      model.LfFolder = profile.strLfFolder;
      model.UseAltFolder = profile.nFolderHandling;
      model.LfAltFolder = profile.strAltLfFolder;
      model.LfVolume = profile.strVolume;
      model.ProfileCount = profile.nProfileCount;
      model.TemplateName = profile.strTemplate;

      List<MetadataMappingModel> configuredFields = new List<MetadataMappingModel>();
      // Entries come out as untyped DictionaryEntry pairs, so every key is cast to string, and a
      // key of any other type throws InvalidCastException.
      foreach (DictionaryEntry pair in profile.ldFields)
      {
        string fieldName = (string)pair.Key;
        // A null value becomes an empty list; a single value (LoadProfile keeps it as a string)
        // becomes a list of one.
        List<string> fieldValue = pair.Value == null ? new List<string>() : pair.Value as List<string> ?? new List<string> { pair.Value.ToString() };

        configuredFields.Add(new MetadataMappingModel { FieldName = fieldName, FieldValue = fieldValue });
      }
      model.ConfiguredFields = configuredFields;

      // Tag names are compared without regard to case, so two source tags that differ only by
      // case, such as "Invoice" and "invoice", make Add throw ArgumentException.
      IDictionary<string, string> docLfTags = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

      foreach (DictionaryEntry pair in profile.ldTags)
      {
        string key = (string)pair.Key;
        // A null tag value is stored as an empty string; any non-null value that is not a string
        // fails the cast.
        string value = pair.Value == null ? "" : (string)pair.Value;
        docLfTags.Add(key, value);
      }
      model.DocLfTags = docLfTags;

      model.IsProfileEnabled = profile.bEnabled;
      model.ImportAlways = profile.bImportAlways;

      ICollection<ScheduleSegment> importScheduleSegements = new List<ScheduleSegment>();

      foreach (ScheduleSegment ss in profile.schedule)
      {
        importScheduleSegements.Add(ss);
      }
      model.ImportSchedules = importScheduleSegements;

      model.OcrImageFile = profile.bOCRImages;

      model.FastGenerateText = profile.bFastGenerateText;
      model.SplitLargeTextToPages = profile.bSplitTextFiles;
      // Convert.ToInt32 narrows the stored line count and throws OverflowException if it does not
      // fit in an int; ConvertToLibProfile writes NumberOfLinesPerPage back without a conversion
      // call.
      model.NumberOfLinesPerPage = Convert.ToInt32(profile.nLinesPerPage);

      model.PdfGeneratePages = profile.bGeneratePDFPages;
      model.PdfKeepOriginal = profile.bKeepOriginalPDF;
      model.PdfPerserveAnnotations = profile.bPreseverPDFAnnotation;
      model.PdfImportMonochromeImage = profile.bImportMonoChromeImage;
      model.PdfIgnoreNativeText = profile.bIgnoreNativeText;
      model.PdfImportSetDPI = profile.bUseCustomDPI;
      // The DPI is narrowed in the same way; the reverse conversion widens it again with
      // Convert.ToInt64.
      model.PdfImportDPISetting = Convert.ToInt32(profile.nPDFImageDPI);
      model.PdfGeneratePageType = profile.nGeneratePageType;

      model.AutoIndexRepo = profile.bIndexText;
      model.OcrUseDefaultSettings = profile.bOcrUseDefaultSettings;
      model.OcrDecolumnize = profile.bOcrDecolumnize;
      model.OcrDeskew = profile.bOcrDeskew;
      model.OcrDespeckle = profile.bOcrDespeckle;
      model.OcrHorizLineRemoval = profile.bOcrHorizLineRemoval;
      model.OcrLanguage = profile.strOcrLanguage;
      model.OcrOptimization = profile.strOcrOptimization;
      model.OcrPerformImageEnhancement = profile.bOcrPerformImageEnhancement;
      model.OcrRotateImage = profile.bOcrRotateImage;
      model.OcrRotationType = profile.iOcrRotationType;
      model.OcrSpeckleSize = profile.iOcrSpeckleSize;
      model.OcrVertLineRemoval = profile.bOcrVertLineRemoval;

      model.SucceedProcessFolder = profile.strSuccessDirectory;
      model.SucceedProcessSubfolder = profile.strSuccessSubfolder;
      model.FailedProcessFolder = profile.strFailedDirectory;
      model.FailedProcessSubfolder = profile.strFailedSubfolder;
      model.NeedDeleteAfterMove = profile.bNeedDeleteAfterMove;
      model.LeaveReferencedFiles = profile.bLeaveReferencedFiles;

      model.TimeNum = profile.iTimeNum;
      model.TimeUnit = profile.strTimeUnit;
      // Handling modes are cast by number with no range check, so a number with no named member
      // passes through unchanged. The Model prefix is needed because both imported namespaces
      // declare a DocHandling.
      model.DocHandle = (Model.DocHandling)profile.nDocHandling;
      model.EdocHandle = (EdocHandling)profile.nEDocHandling;
      model.MetadataHandle = (MetadataHandling)profile.nCollisionHandling;
      model.NewVersion = profile.bNewVersion;
      model.ExceptionFolder = profile.exceptionFolder;
      model.DeleteEmptySubFolders = profile.bDeleteEmptySubFolders;
      model.UseLocalObnevioFilesSettings = profile.bUseLocalObnevioFilesSettings;

      model.ImportListFiles = profile.bImportListFiles;
      model.ImportXmlFiles = profile.bImportXmlFiles;
      model.ImportBriefcaseFiles = profile.bImportBriefcaseFiles;

      return model;
    }

    /// <summary>
    /// Only SaveNewProfile reaches the Profile constructor, together with the current name and
    /// originalName; OpenExistingProfile is not read. ProfileName is then assigned again directly.
    /// </summary>
    public static Profile ConvertToLibProfile(this IProfileInfo profile, string originalName)
    {
      Profile model = new Profile(profile.ProfileName, originalName, profile.SaveNewProfile);
      model.ProfileName = profile.ProfileName;
      model.strMonitoredDirectory = profile.MonitoredFolder;
      model.bMonitorSubDirectories = profile.RetrieveFromSubfolders;
      model.bAllFiles = profile.ImportFileFilterType == FilterType.AllFiles;
      // Every collection on the result is created fresh here and filled from the model, replacing
      // whatever the constructor may have set.
      model.scFilter = new CustomStringCollection();
      foreach (string filter in profile.ImportFilterFiles)
      {
        model.scFilter.Add(filter);
      }

      model.strAccountId = profile.CloudAccountId;
      model.strCloudHost = profile.CloudHost;

      model.strServer = profile.LFServerName;
      model.strRepository = profile.RepositoryName;
      model.bUseSSL = profile.IsSSL;

      model.strUsername = profile.UserName;
      model.strPassword = profile.UserPassword;
      model.strNamingConvention = profile.DocumentName;
      model.strLfFolder = profile.LfFolder;
      model.nFolderHandling = profile.UseAltFolder;
      model.strAltLfFolder = profile.LfAltFolder;
      model.strVolume = profile.LfVolume;
      model.nProfileCount = profile.ProfileCount;
      // ProfileCountChanged is copied only in this direction; ConvertToConfigProfile never sets it
      // from the library profile.
      model.bProfileCountChanged = profile.ProfileCountChanged;
      model.strTemplate = profile.TemplateName;

      model.ldFields = new FieldListDictionary();
      foreach (MetadataMappingModel metadataMapping in profile.ConfiguredFields)
      {
        // Each value goes in as whatever FieldValue holds. When converted back, a List<string> is
        // kept as it is, and any other non-null value becomes a one-item list of its ToString().
        model.ldFields.Add(metadataMapping.FieldName, metadataMapping.FieldValue);
      }

      model.ldTags = new TagListDictionary();
      foreach (KeyValuePair<string, string> keyValue in profile.DocLfTags)
      {
        // Keys and values pass through unchanged here; no empty-string-for-null substitution is
        // made in this direction.
        model.ldTags.Add(keyValue.Key, keyValue.Value);
      }

      model.bOCRImages = profile.OcrImageFile;

      model.bFastGenerateText = profile.FastGenerateText;
      model.bSplitTextFiles = profile.SplitLargeTextToPages;
      model.nLinesPerPage = profile.NumberOfLinesPerPage;
      model.bGeneratePDFPages = profile.PdfGeneratePages;
      model.bKeepOriginalPDF = profile.PdfKeepOriginal;
      model.bPreseverPDFAnnotation = profile.PdfPerserveAnnotations;
      model.bImportMonoChromeImage = profile.PdfImportMonochromeImage;
      model.bIgnoreNativeText = profile.PdfIgnoreNativeText;
      model.bUseCustomDPI = profile.PdfImportSetDPI;
      model.nGeneratePageType = profile.PdfGeneratePageType;
      // The int DPI widens to Int64 without any risk of overflow.
      model.nPDFImageDPI = Convert.ToInt64(profile.PdfImportDPISetting);


      model.bIndexText = profile.AutoIndexRepo;
      model.bOcrUseDefaultSettings = profile.OcrUseDefaultSettings;
      model.bOcrDecolumnize = profile.OcrDecolumnize;
      model.bOcrDeskew = profile.OcrDeskew;
      model.bOcrDespeckle = profile.OcrDespeckle;
      model.bOcrHorizLineRemoval = profile.OcrHorizLineRemoval;
      model.strOcrLanguage = profile.OcrLanguage;
      model.strOcrOptimization = profile.OcrOptimization;
      model.bOcrPerformImageEnhancement = profile.OcrPerformImageEnhancement;
      model.bOcrRotateImage = profile.OcrRotateImage;
      model.iOcrRotationType = profile.OcrRotationType;
      model.iOcrSpeckleSize = profile.OcrSpeckleSize;
      model.bOcrVertLineRemoval = profile.OcrVertLineRemoval;

      model.strSuccessDirectory = profile.SucceedProcessFolder;
      model.strSuccessSubfolder = profile.SucceedProcessSubfolder;
      model.strFailedDirectory = profile.FailedProcessFolder;
      model.strFailedSubfolder = profile.FailedProcessSubfolder;
      model.bNeedDeleteAfterMove = profile.NeedDeleteAfterMove;
      model.bLeaveReferencedFiles = profile.LeaveReferencedFiles;

      model.iTimeNum = profile.TimeNum;
      model.strTimeUnit = profile.TimeUnit;
      model.bEnabled = profile.IsProfileEnabled;
      model.bImportAlways = profile.ImportAlways;
      // Segments are added back in the same order in which ImportSchedules enumerates them.
      model.schedule = new Schedule();
      foreach (ScheduleSegment scheduleSegment in profile.ImportSchedules)
      {
        model.schedule.Add(scheduleSegment);
      }
      // The Library prefix settles the same name clash between the two DocHandling enums; as in
      // ConvertToConfigProfile, the casts keep the number and do not map by name.
      model.nDocHandling = (Library.DocHandling)profile.DocHandle;
      model.nEDocHandling = (EDocHandling)profile.EdocHandle;
      model.nCollisionHandling = (CollisionHandling)profile.MetadataHandle;
      model.bNewVersion = profile.NewVersion;
      model.exceptionFolder = profile.ExceptionFolder;
      model.bDeleteEmptySubFolders = profile.DeleteEmptySubFolders;
      model.bUseLocalObnevioFilesSettings = profile.UseLocalObnevioFilesSettings;

      model.bImportListFiles = profile.ImportListFiles;
      model.bImportXmlFiles = profile.ImportXmlFiles;
      model.bImportBriefcaseFiles = profile.ImportBriefcaseFiles;

      return model;
    }
  }
}
