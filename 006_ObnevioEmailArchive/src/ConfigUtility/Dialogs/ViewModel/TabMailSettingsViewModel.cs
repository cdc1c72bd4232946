/*
 * Exposes one profile's document, attachment and PDF import settings to the Mail Settings tab,
 * reading and writing the profile held by IProfileInfo on every access. The repository connection
 * from RepoInfoProvider feeds two things. One is the Volumes list, rebuilt by OnRepositoryChanged
 * in the constructor and whenever it is called again. The other is the folder browser, whose tree
 * asks GetSubFolders for the children of each folder id. Without a connection, browsing raises
 * RepositoryRequired instead of opening the dialog, and, as in the General tab, validation is
 * silent until IsValid is first read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Obnevio.EmailArchive.ConfigUtility.Commands;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;
using Obnevio.EmailArchive.ConfigUtility.Wpf;
using Obnevio.EmailArchive.Models;
using Obnevio.RepositoryAccess;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    /// <summary>
    /// The Mail Settings tab: how a mail becomes a document (name, folder, volume, conflicts), its
    /// attachments and PDF pages. Every setter writes straight into the profile.
    /// </summary>
    internal class TabMailSettingsViewModel : EANotifyPropertyChangedBase, ITabViewModel, IDataErrorInfo
    {
        private readonly IProfileInfo _profileInfo;
        /// <summary>
        /// False until IsValid is read; from then on the indexer reports an empty document name or
        /// folder.
        /// </summary>
        private bool _validationTurnedOn;
        private WizardCommand _browseFolderCommand;

        public TabMailSettingsViewModel(IProfileInfo profileInfo)
        {
            _profileInfo = profileInfo;
            // A string-typed mapping model is built only for its token list, which becomes
            // NameTokens.
            var tokens = new LFFieldValueMappingModel { Type = (int)FieldType.String };
            tokens.InitFieldTokens();
            NameTokens = tokens.FieldTokens;
            // Called here so Volumes is filled before the view first binds to it.
            OnRepositoryChanged();
        }

        /// <summary>
        /// Raised when an action needs a repository connection and there is none.
        /// </summary>
        public event EventHandler RepositoryRequired;

        /// <summary>
        /// Read through the profile each time, so the tab always shows the profile's current
        /// document settings.
        /// </summary>
        private DocSettingsDef Doc
        {
            get { return _profileInfo.Profile.DocumentSettings; }
        }

        private AttachmentSettingsDef Attachments
        {
            get { return _profileInfo.Profile.AttachmentSettings; }
        }

        public string HeaderTabTitle { get; set; }

        public Window Owner { get; set; }

        /// <summary>
        /// Tokens offered for document, folder and attachment names.
        /// </summary>
        public ICollection<EATokenItem> NameTokens { get; }

        public List<string> Volumes { get; private set; }

        /// <summary>
        /// The ints come from the enum values and are what CollisionHandler stores and reads back.
        /// </summary>
        public List<EADocumentHandleModel> CollisionHandlers { get; } = new List<EADocumentHandleModel>
        {
            new EADocumentHandleModel(Resources.TabMailSettings_Combobox_AddNewDocument, (int)CollisionHandlingDef.AddNewDocAutoRename),
            new EADocumentHandleModel(Resources.TabMailSettings_Combobox_AddNewVersion, (int)CollisionHandlingDef.AddNewVersion),
        };

        public List<EADocumentHandleModel> AttachmentHandlings { get; } = new List<EADocumentHandleModel>
        {
            new EADocumentHandleModel(Resources.TabMailSettings_Combobox_LeaveInEmail, (int)AttachmentHandling.LeaveInMail),
            new EADocumentHandleModel(Resources.TabMailSettings_Combobox_FileSeparately, (int)AttachmentHandling.FileSeperately),
            new EADocumentHandleModel(Resources.TabMailSettings_Combobox_LeaveAndFileCopy, (int)AttachmentHandling.LeaveInAndFileACopy),
            new EADocumentHandleModel(Resources.TabMailSettings_Combobox_FileSparatelyAndIgnoreMail, (int)AttachmentHandling.FileSeparatelyAndIgnoreMail),
        };

        /// <summary>
        /// The number in each entry is what PdfGeneratePageType stores, and the list order is only
        /// the display order: choosing the second entry stores 3.
        /// </summary>
        public List<LFPdfPageTypeModel> PdfPageTypes { get; } = new List<LFPdfPageTypeModel>
        {
            new LFPdfPageTypeModel(Resources.TabMailSettings_ComboBox_GeneratePageType_Standard, 2),
            new LFPdfPageTypeModel(Resources.TabMailSettings_ComboBox_GeneratePageType_HighQuality, 3),
            new LFPdfPageTypeModel(Resources.TabMailSettings_ComboBox_GeneratePageType_BlackAndWhite, 1),
        };

        public string DocName
        {
            get { return Doc.DocName; }
            set { Doc.DocName = value; OnPropertyChanged(nameof(DocName)); }
        }

        public string DocFolder
        {
            get { return Doc.DocFolder; }
            set { Doc.DocFolder = value; OnPropertyChanged(nameof(DocFolder)); }
        }

        public string DocVolume
        {
            get { return Doc.DocVolume; }
            set { Doc.DocVolume = value; OnPropertyChanged(nameof(DocVolume)); }
        }

        public int CollisionHandler
        {
            // Exposed as an int so the combo box can match the ints held in CollisionHandlers; the
            // setter casts back to the enum.
            get { return (int)Doc.CollisionHandler; }
            set { Doc.CollisionHandler = (CollisionHandlingDef)value; OnPropertyChanged(nameof(CollisionHandler)); }
        }

        public int AttachmentHandle
        {
            get { return (int)Attachments.AttachmentHandle; }
            set { Attachments.AttachmentHandle = (AttachmentHandling)value; OnPropertyChanged(nameof(AttachmentHandle)); }
        }

        public bool CustomizeAttachmentName
        {
            get { return Attachments.CustomizeAttachmentName; }
            set { Attachments.CustomizeAttachmentName = value; OnPropertyChanged(nameof(CustomizeAttachmentName)); }
        }

        public string AttachmentName
        {
            get { return Attachments.AttachmentName; }
            set { Attachments.AttachmentName = value; OnPropertyChanged(nameof(AttachmentName)); }
        }

        public bool GeneratePagesOnPdfImport
        {
            get { return _profileInfo.Profile.ImportSettings.GeneratePagesOnPdfImport; }
            set { _profileInfo.Profile.ImportSettings.GeneratePagesOnPdfImport = value; OnPropertyChanged(nameof(GeneratePagesOnPdfImport)); }
        }

        public int PdfGeneratePageType
        {
            get { return _profileInfo.Profile.ImportSettings.PdfGeneratePageType; }
            set { _profileInfo.Profile.ImportSettings.PdfGeneratePageType = value; OnPropertyChanged(nameof(PdfGeneratePageType)); }
        }

        public int PdfImportResolution
        {
            get { return _profileInfo.Profile.ImportSettings.PdfImportResolution; }
            // Stored as given; no range check is made here or in Validation.
            set { _profileInfo.Profile.ImportSettings.PdfImportResolution = value; OnPropertyChanged(nameof(PdfImportResolution)); }
        }

        /// <summary>
        /// Picks the import folder in the repository's folder tree.
        /// </summary>
        public ICommand BrowseFolderCommand
        {
            get { return _browseFolderCommand ?? (_browseFolderCommand = new WizardCommand(BrowseFolder)); }
        }

        private void BrowseFolder()
        {
            var provider = _profileInfo.RepoInfoProvider;
            // Checked first because both the dialog's root and GetSubFolders read the provider's
            // session.
            if (!provider.IsConnected)
            {
                RepositoryRequired?.Invoke(this, EventArgs.Empty);
                return;
            }
            // The tree starts at the repository's root path, and the using block disposes the
            // dialog however it ends.
            using (var dialog = new LFFolderBrowserDialog(new ObnevioPath(provider.Session.Repository.Name, "\\")))
            {
                dialog.GetSubEntriesHandler += GetSubFolders;
                // Only OK with a selected folder changes DocFolder, and the change goes through
                // the setter so the bound box refreshes.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && dialog.SelectedFolder != null)
                {
                    DocFolder = dialog.SelectedFolder.Path;
                }
            }
        }

        /// <summary>
        /// The folders (and record folders) in the folder with the given id.
        /// </summary>
        private IEnumerable<ObnevioEntryItem> GetSubFolders(int folderId)
        {
            var session = _profileInfo.RepoInfoProvider.Session;
            // The filter limits the listing to folder entries, so documents never appear in the
            // tree.
            var settings = new EntryListingSettings { EntryFilter = EntryTypeFilter.Folder };
            var folders = new List<ObnevioEntryItem>();
            using (var listing = Folder.GetFolderInfo(folderId, session).OpenFolderListing(settings, 100))
            {
                // Listing rows are read from 1 through RowCount.
                for (int row = 1; row <= listing.RowCount; row++)
                {
                    var name = listing.GetDatumAsString(row, SystemColumn.Name);
                    // The parent path loses any trailing backslash before one is added: parent "\"
                    // with name Mail gives "\Mail", and parent "\Archive" gives "\Archive\Mail".
                    var path = listing.GetDatumAsString(row, SystemColumn.ParentPath).TrimEnd('\\') + "\\" + name;
                    folders.Add(new ObnevioEntryItem(session.Repository.Name, Convert.ToInt32(listing.GetDatum(row, SystemColumn.Id)), name, path, string.Empty,
                        listing.GetDatumAsString(row, SystemColumn.TemplateName), false, false, false, true, false, false, 0, 0, string.Empty));
                }
            }
            // The list is filled before the listing is disposed, so the items outlive it.
            return folders;
        }

        /// <summary>
        /// Reads the repository's volumes again; without a connection only the profile's volume is
        /// listed.
        /// </summary>
        public void OnRepositoryChanged()
        {
            var provider = _profileInfo.RepoInfoProvider;
            // Without a connection, the list holds only the profile's own volume so the current
            // choice still shows: DocVolume "Vol1" gives ["Vol1"], and null or empty gives an
            // empty list.
            Volumes = provider.IsConnected ? provider.GetVolumeNames() : new List<string> { DocVolume }.Where(v => !string.IsNullOrEmpty(v)).ToList();
            // Volumes is replaced rather than changed in place, so the binding must be told.
            OnPropertyChanged(nameof(Volumes));
        }

        public bool IsValid
        {
            get
            {
                _validationTurnedOn = true;
                // Only these two fields are raised because they are the only ones Validation
                // checks.
                OnPropertyChanged(nameof(DocName));
                OnPropertyChanged(nameof(DocFolder));
                return this[string.Empty] == null;
            }
        }

        public string Error
        {
            get { return null; }
        }

        public string this[string propertyName]
        {
            get { return Validation(propertyName); }
        }

        /// <summary>
        /// The document name and folder must be given.
        /// </summary>
        private string Validation(string propertyName)
        {
            if (!_validationTurnedOn)
            {
                return null;
            }
            // An empty name checks both fields; they share one message, and whitespace alone
            // counts as empty.
            if (((propertyName == string.Empty || propertyName == nameof(DocName)) && string.IsNullOrWhiteSpace(DocName))
                || ((propertyName == string.Empty || propertyName == nameof(DocFolder)) && string.IsNullOrWhiteSpace(DocFolder)))
            {
                return Resources.Error_TabGeneral_Property_Empty;
            }
            return null;
        }
    }
}
