/*
 * Keeps an editable copy of the post-processing settings, taken from the opened profile or, for a
 * new profile, from a Profile built by the library and converted through ProfileAdapterUtil.
 * CollectProfileInfo writes every value back and turns null strings into "". Only the success and
 * failure folders are checked. Like the general tab, errors stay off until IsValid is first read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Obnevio.ImportAgent.Config.Model;
using Obnevio.ImportAgent.Config.Utils;
using Obnevio.ImportAgent.Config.WPF;
using Obnevio.ImportAgent.Library;
using WinForms = System.Windows.Forms;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog.ViewModel
{
    /// <summary>
    /// View model for the post-processing tab: where imported and failed files go, the delayed
    /// deletion of imported files and the exception folder. A new profile starts from the
    /// library's profile defaults.
    /// </summary>
    internal class PostProcessingTabViewModel : IANotifiyPropertyChangedBase, ITabViewModel, IDataErrorInfo
    {
        private string _succeedFolder;
        private string _failedFolder;
        private bool _validationTurnedOn;
        private ConfigCommand _browseSucceedCommand;
        private ConfigCommand _browseFailedCommand;

        public PostProcessingTabViewModel(IProfileInfo profile)
        {
            // For a new profile, every starting value comes from a freshly built library Profile,
            // so defaults are changed there rather than here.
            IProfileInfo source = profile.OpenExistingProfile ? profile : ProfileAdapterUtil.ConvertToConfigProfile(new Profile("", "", false));
            _succeedFolder = source.SucceedProcessFolder;
            SucceedProcessSubfolder = source.SucceedProcessSubfolder;
            _failedFolder = source.FailedProcessFolder;
            FailedProcessSubfolder = source.FailedProcessSubfolder;
            NeedDeleteAfterMove = source.NeedDeleteAfterMove;
            LeaveReferencedFiles = source.LeaveReferencedFiles;
            TimeNum = source.TimeNum;
            TimeUnit = source.TimeUnit;
            ExceptionFolder = source.ExceptionFolder;
            DeleteEmptySubFolders = source.DeleteEmptySubFolders;
        }

        public string SucceedProcessFolder
        {
            get { return _succeedFolder; }
            // Raises a notification so the bound control queries this folder's error again after
            // each edit.
            set { _succeedFolder = value; OnPropertyChanged("SucceedProcessFolder"); }
        }

        public string SucceedProcessSubfolder { get; set; }

        public string FailedProcessFolder
        {
            get { return _failedFolder; }
            set { _failedFolder = value; OnPropertyChanged("FailedProcessFolder"); }
        }

        public string FailedProcessSubfolder { get; set; }
        private bool _needDeleteAfterMove;
        public bool NeedDeleteAfterMove
        {
            get { return _needDeleteAfterMove; }
            // Raises a change notification so views bound to this flag refresh when it is toggled.
            set { _needDeleteAfterMove = value; OnPropertyChanged(); }
        }
        public bool LeaveReferencedFiles { get; set; }
        public int TimeNum { get; set; }
        public string TimeUnit { get; set; }
        public string ExceptionFolder { get; set; }
        public bool DeleteEmptySubFolders { get; set; }

        /// <summary>
        /// Units of the delay before imported files are deleted.
        /// </summary>
        public IList<string> TimeUnits
        {
            // A new array of fixed, unlocalized strings is returned on each read.
            get { return new[] { "Minutes", "Hours", "Days" }; }
        }

        public ICommand BrowseSucceedFolderCommand
        {
            get
            {
                if (_browseSucceedCommand == null)
                    _browseSucceedCommand = new ConfigCommand(() => SucceedProcessFolder = BrowseFolder(SucceedProcessFolder));
                return _browseSucceedCommand;
            }
        }

        public ICommand BrowseFailedFolderCommand
        {
            get
            {
                if (_browseFailedCommand == null)
                    _browseFailedCommand = new ConfigCommand(() => FailedProcessFolder = BrowseFolder(FailedProcessFolder));
                return _browseFailedCommand;
            }
        }

        private string BrowseFolder(string folder)
        {
            // Starts at the given folder, or at the browser's default for null. Owner must be set,
            // because the browser is parented to it.
            using (WinForms.FolderBrowserDialog browser = new WinForms.FolderBrowserDialog { SelectedPath = folder ?? "" })
            {
                // Returns the chosen path on OK, or otherwise the folder passed in, unchanged.
                return browser.ShowDialog(Owner.GetWin32Window()) == WinForms.DialogResult.OK ? browser.SelectedPath : folder;
            }
        }

        #region ITabViewModel Members

        public string HeaderTabTitle { get; set; }

        public bool IsValid
        {
            get
            {
                // Turns errors on before notifying, so the bound folder controls see them when
                // they query again.
                _validationTurnedOn = true;
                OnPropertyChanged("SucceedProcessFolder");
                OnPropertyChanged("FailedProcessFolder");
                // The empty name checks both folders. When both are empty, the success-folder
                // message is returned because it is checked first.
                return this[""] == null;
            }
        }

        public Window Owner { get; set; }

        public void CollectProfileInfo(IProfileInfo profileInfo)
        {
            // Null strings are stored as "", so the saved profile never holds null for these
            // fields.
            profileInfo.SucceedProcessFolder = SucceedProcessFolder ?? "";
            profileInfo.SucceedProcessSubfolder = SucceedProcessSubfolder ?? "";
            profileInfo.FailedProcessFolder = FailedProcessFolder ?? "";
            profileInfo.FailedProcessSubfolder = FailedProcessSubfolder ?? "";
            profileInfo.NeedDeleteAfterMove = NeedDeleteAfterMove;
            profileInfo.LeaveReferencedFiles = LeaveReferencedFiles;
            profileInfo.TimeNum = TimeNum;
            profileInfo.TimeUnit = TimeUnit ?? "";
            profileInfo.ExceptionFolder = ExceptionFolder ?? "";
            profileInfo.DeleteEmptySubFolders = DeleteEmptySubFolders;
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

        public string this[string propertyName]
        {
            get
            {
                // Before IsValid has been read, every property reports no error.
                if (!_validationTurnedOn)
                    return null;
                // Any other property name, such as "ExceptionFolder", falls through to null.
                // "SucceedProcessFolder" with an empty folder returns MustSpecifySuccessDir.
                if ((propertyName == "SucceedProcessFolder" || propertyName == "") && String.IsNullOrEmpty(SucceedProcessFolder))
                    return Resource.MustSpecifySuccessDir;
                if ((propertyName == "FailedProcessFolder" || propertyName == "") && String.IsNullOrEmpty(FailedProcessFolder))
                    return Resource.MustSpecifyFailedDir;
                return null;
            }
        }

        #endregion
    }
}
