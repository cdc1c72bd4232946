/*
 * Keeps an editable copy of the general settings. The constructor loads it from IProfileInfo, and
 * CollectProfileInfo writes it back. Errors are reported through IDataErrorInfo but stay off until
 * IsValid is first read. IsValid then turns them on, raises change notifications for the three
 * checked properties so bound controls query their errors again, and runs every rule at once
 * through the indexer with an empty name. The profile passed in is kept for the name-uniqueness
 * rule.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Obnevio.ImportAgent.Config.LocalResources;
using Obnevio.ImportAgent.Config.Model;
using Obnevio.ImportAgent.Config.WPF;
using Obnevio.ImportAgent.Library;
using WinForms = System.Windows.Forms;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog.ViewModel
{
    /// <summary>
    /// View model for the general tab: profile name, monitored folder, which files to import and
    /// the Obnevio file settings (list, XML list and briefcase files).
    /// </summary>
    internal class GeneralTabViewModel : IANotifiyPropertyChangedBase, ITabViewModel, IDataErrorInfo
    {
        /// <summary>
        /// This profile is read only by Validate, for its stored name, its edit or save-as-new
        /// flags and the names of the other profiles.
        /// </summary>
        private readonly IProfileInfo _profile;
        private string _profileName;
        private string _monitoredFolder;
        private bool _allFiles;
        private string _filterFiles;
        /// <summary>
        /// False until IsValid is read, so a freshly opened tab shows no errors.
        /// </summary>
        private bool _validationTurnedOn;
        private ConfigCommand _browseCommand;

        public GeneralTabViewModel(IProfileInfo profile)
        {
            _profile = profile;
            // A new profile starts with the default name and imports every file.
            _profileName = profile.OpenExistingProfile ? profile.ProfileName : DialogResources.Txt_Default_Profile_Name;
            _monitoredFolder = profile.MonitoredFolder;
            RetrieveFromSubfolders = profile.RetrieveFromSubfolders;
            _allFiles = !profile.OpenExistingProfile || profile.ImportFileFilterType == FilterType.AllFiles;
            // A null filter list gives empty text. Joining with ';' matches the split in Filters,
            // so the entries round-trip.
            _filterFiles = profile.ImportFilterFiles == null ? "" : String.Join("; ", profile.ImportFilterFiles);
            UseLocalObnevioFilesSettings = profile.UseLocalObnevioFilesSettings;
            ImportListFiles = profile.ImportListFiles;
            ImportXmlFiles = profile.ImportXmlFiles;
            ImportBriefcaseFiles = profile.ImportBriefcaseFiles;
        }

        public string ProfileName
        {
            get { return _profileName; }
            set { _profileName = value; OnPropertyChanged("ProfileName"); }
        }

        public string MonitoredFolder
        {
            get { return _monitoredFolder; }
            set { _monitoredFolder = value; OnPropertyChanged("MonitoredFolder"); }
        }

        public bool RetrieveFromSubfolders { get; set; }

        public bool ImportAllFiles
        {
            get { return _allFiles; }
            // Also notifies ImportSpecificFiles, which is its negation, and FilterFiles, whose
            // error depends on this choice.
            set { _allFiles = value; OnPropertyChanged("ImportAllFiles"); OnPropertyChanged("ImportSpecificFiles"); OnPropertyChanged("FilterFiles"); }
        }

        public bool ImportSpecificFiles
        {
            get { return !_allFiles; }
            // Stores nothing of its own; it only flips ImportAllFiles, which raises all the
            // notifications.
            set { ImportAllFiles = !value; }
        }

        /// <summary>
        /// The file filters as one text, separated by ';', for example "*.pdf; *.tif".
        /// </summary>
        public string FilterFiles
        {
            get { return _filterFiles; }
            set { _filterFiles = value; OnPropertyChanged("FilterFiles"); }
        }

        private bool _useLocalObnevioFilesSettings;
        public bool UseLocalObnevioFilesSettings
        {
            get { return _useLocalObnevioFilesSettings; }
            set { _useLocalObnevioFilesSettings = value; OnPropertyChanged(); }
        }
        public bool ImportListFiles { get; set; }
        public bool ImportXmlFiles { get; set; }
        public bool ImportBriefcaseFiles { get; set; }

        public ICommand BrowseFolderCommand
        {
            get
            {
                if (_browseCommand == null)
                    _browseCommand = new ConfigCommand(() => BrowseFolder());
                return _browseCommand;
            }
        }

        private void BrowseFolder()
        {
            // The browser starts at the current folder, or at its default when none is set. Cancel
            // leaves MonitoredFolder unchanged. Owner must be set before the command runs, because
            // the browser is parented to it.
            using (WinForms.FolderBrowserDialog browser = new WinForms.FolderBrowserDialog { SelectedPath = MonitoredFolder ?? "" })
            {
                if (browser.ShowDialog(Owner.GetWin32Window()) == WinForms.DialogResult.OK)
                    MonitoredFolder = browser.SelectedPath;
            }
        }

        private List<string> Filters
        {
            // Splits the text on ';', trims each part and drops empty parts, so " *.pdf;; *.tif ;"
            // gives ["*.pdf", "*.tif"] and null gives an empty list.
            get { return (_filterFiles ?? "").Split(';').Select(f => f.Trim()).Where(f => f.Length > 0).ToList(); }
        }

        #region ITabViewModel Members

        public string HeaderTabTitle { get; set; }

        public bool IsValid
        {
            get
            {
                // Validation must be switched on before the notifications, or the re-queried
                // errors would all still be null.
                _validationTurnedOn = true;
                OnPropertyChanged("ProfileName");
                OnPropertyChanged("MonitoredFolder");
                OnPropertyChanged("FilterFiles");
                // The empty name runs every rule and returns the first error, so null means the
                // whole tab is valid.
                return this[""] == null;
            }
        }

        public Window Owner { get; set; }

        public void CollectProfileInfo(IProfileInfo profileInfo)
        {
            // The name is saved trimmed, the same form Validate checks.
            profileInfo.ProfileName = (ProfileName ?? "").Trim();
            profileInfo.MonitoredFolder = MonitoredFolder;
            profileInfo.RetrieveFromSubfolders = RetrieveFromSubfolders;
            profileInfo.ImportFileFilterType = ImportAllFiles ? FilterType.AllFiles : FilterType.SpecificFiles;
            // With all files chosen, an empty list is stored, and any filter text typed earlier is
            // dropped.
            profileInfo.ImportFilterFiles = ImportAllFiles ? new List<string>() : Filters;
            profileInfo.UseLocalObnevioFilesSettings = UseLocalObnevioFilesSettings;
            profileInfo.ImportListFiles = ImportListFiles;
            profileInfo.ImportXmlFiles = ImportXmlFiles;
            profileInfo.ImportBriefcaseFiles = ImportBriefcaseFiles;
        }

        /// <summary>
        /// Nothing on this tab comes from the repository, so there is nothing to reload.
        /// </summary>
        public void OnRepositoryChanged()
        {
        }

        #endregion

        #region IDataErrorInfo Members

        public string Error { get { return null; } }

        public string this[string propertyName] { get { return Validate(propertyName); } }

        /// <summary>
        /// The name must be given, hold no '\' and, unless it is the profile's own stored name,
        /// differ from every existing profile name (ignoring case).
        /// </summary>
        private string Validate(string propertyName)
        {
            // Before IsValid has been read, every property reports no error.
            if (!_validationTurnedOn)
                return null;

            if (propertyName == "ProfileName" || propertyName == "")
            {
                string name = (ProfileName ?? "").Trim();
                if (name.Length == 0)
                    return Resource.MustSpecifyProfileName;
                if (name.Contains("\\"))
                    return Resource.ErrorProfileNameCannotContainBackslash;
                // An opened profile that is not being saved as new may keep its own name, even
                // with a change of case. For example, renaming "Scans" to "SCANS" passes. Saving
                // as new is always checked against the full name list.
                bool isOwnName = _profile.OpenExistingProfile && !_profile.SaveNewProfile &&
                    String.Compare(name, _profile.ProfileName, true) == 0;
                // When there is no list of existing names, the uniqueness check is skipped.
                if (!isOwnName && _profile.ExistingProfileNames != null &&
                    _profile.ExistingProfileNames.Any(n => String.Compare(n, name, true) == 0))
                    return Resource.ProfileExists;
            }
            if (propertyName == "MonitoredFolder" || propertyName == "")
            {
                if (String.IsNullOrEmpty(MonitoredFolder))
                    return Resource.MustSpecifyMonitoredDir;
            }
            if (propertyName == "FilterFiles" || propertyName == "")
            {
                // This applies only to specific files; text such as "; ;" counts as no filters.
                if (!ImportAllFiles && Filters.Count == 0)
                    return Resource.MustSpecifyFilters;
            }
            return null;
        }

        #endregion
    }
}
