/*
 * Copies the OCR, text-file and PDF import settings into bindable properties. They come from the
 * opened profile or, for a new one, from a library Profile converted through ProfileAdapterUtil,
 * and CollectProfileInfo writes every one of them back as it is. The only value set here rather
 * than copied is the page type of a new profile. OcrLanguages, OcrOptimizations and PdfPageTypes
 * supply the choices for the pick lists. The single rule, checked by IsValid, needs a positive
 * line count when large text files are split. There is no IDataErrorInfo here, so this tab reports
 * no per-field errors.
 */
using System.Collections.Generic;
using System.Windows;
using Obnevio.ImportAgent.Config.LocalResources;
using Obnevio.ImportAgent.Config.Model;
using Obnevio.ImportAgent.Config.Utils;
using Obnevio.ImportAgent.Config.WPF;
using Obnevio.ImportAgent.Library;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog.ViewModel
{
    /// <summary>
    /// View model for the processing tab: OCR of images, text files and PDF files. A new profile
    /// starts from the library's profile defaults.
    /// </summary>
    internal class ProcessingTabViewModel : IANotifiyPropertyChangedBase, ITabViewModel
    {
        public ProcessingTabViewModel(IProfileInfo profile)
        {
            // For a new profile, every value except the page type comes from a freshly built
            // library Profile.
            IProfileInfo source = profile.OpenExistingProfile ? profile : ProfileAdapterUtil.ConvertToConfigProfile(new Profile("", "", false));
            OcrImageFile = source.OcrImageFile;
            FastGenerateText = source.FastGenerateText;
            AutoIndexRepo = source.AutoIndexRepo;
            SplitLargeTextToPages = source.SplitLargeTextToPages;
            NumberOfLinesPerPage = source.NumberOfLinesPerPage;
            PdfGeneratePages = source.PdfGeneratePages;
            PdfKeepOriginal = source.PdfKeepOriginal;
            PdfPerserveAnnotations = source.PdfPerserveAnnotations;
            PdfImportMonochromeImage = source.PdfImportMonochromeImage;
            PdfIgnoreNativeText = source.PdfIgnoreNativeText;
            PdfImportSetDPI = source.PdfImportSetDPI;
            PdfImportDPISetting = source.PdfImportDPISetting;
            // A new profile's PDF pages start at the standard colour quality (the service's page type 2).
            PdfGeneratePageType = profile.OpenExistingProfile ? source.PdfGeneratePageType : 2;
            OcrUseDefaultSettings = source.OcrUseDefaultSettings;
            OcrLanguage = source.OcrLanguage;
            OcrOptimization = source.OcrOptimization;
            OcrDecolumnize = source.OcrDecolumnize;
            OcrPerformImageEnhancement = source.OcrPerformImageEnhancement;
            OcrRotateImage = source.OcrRotateImage;
            OcrRotationType = source.OcrRotationType;
            OcrDeskew = source.OcrDeskew;
            OcrDespeckle = source.OcrDespeckle;
            OcrSpeckleSize = source.OcrSpeckleSize;
            OcrHorizLineRemoval = source.OcrHorizLineRemoval;
            OcrVertLineRemoval = source.OcrVertLineRemoval;
        }

        public bool OcrImageFile { get; set; }
        public bool FastGenerateText { get; set; }
        public bool AutoIndexRepo { get; set; }
        private bool _splitLargeTextToPages;
        /// <summary>
        /// Raises a change notification when toggled; IsValid depends on this flag.
        /// </summary>
        public bool SplitLargeTextToPages
        {
            get { return _splitLargeTextToPages; }
            set { _splitLargeTextToPages = value; OnPropertyChanged(); }
        }
        /// <summary>
        /// Checked only while SplitLargeTextToPages is on.
        /// </summary>
        public int NumberOfLinesPerPage { get; set; }
        private bool _pdfGeneratePages;
        /// <summary>
        /// Raises a change notification so views bound to it refresh when PDF page generation is
        /// toggled.
        /// </summary>
        public bool PdfGeneratePages
        {
            get { return _pdfGeneratePages; }
            set { _pdfGeneratePages = value; OnPropertyChanged(); }
        }
        public bool PdfKeepOriginal { get; set; }
        public bool PdfPerserveAnnotations { get; set; }
        public bool PdfImportMonochromeImage { get; set; }
        public bool PdfIgnoreNativeText { get; set; }
        public bool PdfImportSetDPI { get; set; }
        public int PdfImportDPISetting { get; set; }
        /// <summary>
        /// Holds one of the numbers paired in PdfPageTypes, 1 to 3.
        /// </summary>
        public int PdfGeneratePageType { get; set; }
        public bool OcrUseDefaultSettings { get; set; }
        public string OcrLanguage { get; set; }
        /// <summary>
        /// "0" speed, "1" balance, "2" accuracy, as on the options dialog.
        /// </summary>
        public string OcrOptimization { get; set; }
        public bool OcrDecolumnize { get; set; }
        public bool OcrPerformImageEnhancement { get; set; }
        public bool OcrRotateImage { get; set; }
        public int OcrRotationType { get; set; }
        public bool OcrDeskew { get; set; }
        public bool OcrDespeckle { get; set; }
        public int OcrSpeckleSize { get; set; }
        public bool OcrHorizLineRemoval { get; set; }
        public bool OcrVertLineRemoval { get; set; }

        public IList<string> OcrLanguages
        {
            // The list is fetched from OcrEngineHelper on each read and is not cached here.
            get { return OcrEngineHelper.GetSupportedLanguages(); }
        }

        public IList<string> OcrOptimizations
        {
            // Returns the stored codes themselves, not display names, as a new array on each read.
            get { return new[] { "0", "1", "2" }; }
        }

        /// <summary>
        /// The page types in the service's values: 1 black and white, 2 standard, 3 high quality.
        /// </summary>
        public IList<LFPdfPageTypeModel> PdfPageTypes
        {
            get
            {
                // Each read builds new models that pair a localized name from DialogResources with
                // the number stored in PdfGeneratePageType.
                return new[]
                {
                    new LFPdfPageTypeModel(DialogResources.OptionsDlg_ComboBox_GeneratePageType_BlackAndWhite, 1),
                    new LFPdfPageTypeModel(DialogResources.OptionsDlg_ComboBox_GeneratePageType_Standard, 2),
                    new LFPdfPageTypeModel(DialogResources.OptionsDlg_ComboBox_GeneratePageType_HighQuality, 3),
                };
            }
        }

        #region ITabViewModel Members

        public string HeaderTabTitle { get; set; }

        public bool IsValid
        {
            // Splitting on with 0 lines is invalid. Splitting off with 0 lines is valid, because
            // the count is then ignored.
            get { return !SplitLargeTextToPages || NumberOfLinesPerPage > 0; }
        }

        public Window Owner { get; set; }

        /// <summary>
        /// Every value is written back as it is, with no null replacement, and the line count is
        /// saved even when splitting is off.
        /// </summary>
        public void CollectProfileInfo(IProfileInfo profileInfo)
        {
            profileInfo.OcrImageFile = OcrImageFile;
            profileInfo.FastGenerateText = FastGenerateText;
            profileInfo.AutoIndexRepo = AutoIndexRepo;
            profileInfo.SplitLargeTextToPages = SplitLargeTextToPages;
            profileInfo.NumberOfLinesPerPage = NumberOfLinesPerPage;
            profileInfo.PdfGeneratePages = PdfGeneratePages;
            profileInfo.PdfKeepOriginal = PdfKeepOriginal;
            profileInfo.PdfPerserveAnnotations = PdfPerserveAnnotations;
            profileInfo.PdfImportMonochromeImage = PdfImportMonochromeImage;
            profileInfo.PdfIgnoreNativeText = PdfIgnoreNativeText;
            profileInfo.PdfImportSetDPI = PdfImportSetDPI;
            profileInfo.PdfImportDPISetting = PdfImportDPISetting;
            profileInfo.PdfGeneratePageType = PdfGeneratePageType;
            profileInfo.OcrUseDefaultSettings = OcrUseDefaultSettings;
            profileInfo.OcrLanguage = OcrLanguage;
            profileInfo.OcrOptimization = OcrOptimization;
            profileInfo.OcrDecolumnize = OcrDecolumnize;
            profileInfo.OcrPerformImageEnhancement = OcrPerformImageEnhancement;
            profileInfo.OcrRotateImage = OcrRotateImage;
            profileInfo.OcrRotationType = OcrRotationType;
            profileInfo.OcrDeskew = OcrDeskew;
            profileInfo.OcrDespeckle = OcrDespeckle;
            profileInfo.OcrSpeckleSize = OcrSpeckleSize;
            profileInfo.OcrHorizLineRemoval = OcrHorizLineRemoval;
            profileInfo.OcrVertLineRemoval = OcrVertLineRemoval;
        }

        /// <summary>
        /// This tab keeps no repository data, so the change is ignored.
        /// </summary>
        public void OnRepositoryChanged()
        {
        }

        #endregion
    }
}
