/*
 * Drives the profile detail dialog. It builds eight tab view models over one shared profile and
 * keeps one of them selected. On OK it gathers every tab's values into the profile, checks the
 * post-processing retention and folder settings, and saves the profile. The Properties tab's
 * repository-change event resets the shared repository cache and is relayed to every tab. IsValid
 * is the per-tab check. When a retention or folder check in OK fails, OK selects the offending tab
 * and throws an exception with a localized message. The token display value is loaded from the
 * session at construction and written back only by SaveMetadataTokenParsed.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

using Obnevio.ImportAgent.Library;

using Obnevio.ImportAgent.Config.Model;
using Obnevio.ImportAgent.Config.WPF;
using Obnevio.ImportAgent.Config.LocalResources;
using Obnevio.ImportAgent.Config.Utils;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog.ViewModel
{
    public class DetailProfileContainerViewModel : IANotifiyPropertyChangedBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// The profile shared with all tabs; in OK each tab writes into this same object.
        /// </summary>
        IProfileInfo _profile;

        /// <summary>
        /// The name as it was when the dialog opened; OK compares it with the profile's current
        /// name to detect a rename, and WindowTitle shows it.
        /// </summary>
        string _profileName;

        ConfigCommand _helpCommand;

        ObservableCollection<ITabViewModel> _allTabsViewModels;
        ITabViewModel _selectedTabViewModel;
        #endregion

        #region Constructor

        public DetailProfileContainerViewModel(IProfileInfo profileInfo)
        {
            _profile = profileInfo;
            _profileName = profileInfo.ProfileName;

            _allTabsViewModels = new ObservableCollection<ITabViewModel>();

            // Tab order matters: OK selects index 6, the post-processing tab added below, when a
            // retention or folder check fails.
            _allTabsViewModels.Add(new GeneralTabViewModel(profileInfo) { HeaderTabTitle = LocalResources.DialogResources.Tab_General_Title } );
            PropertiesTabViewModel propertyTab = new PropertiesTabViewModel(profileInfo) { HeaderTabTitle = LocalResources.DialogResources.Tab_Properties_Title };
            // Only the Properties tab raises repository changes; the handler passes them on to all
            // tabs.
            propertyTab.RepositoryChanged += new EventHandler<EventArgs>(OnRepositoryChanged);
            _allTabsViewModels.Add(propertyTab);
            _allTabsViewModels.Add(new FieldsTabViewModel(profileInfo) {HeaderTabTitle = LocalResources.DialogResources.Tab_Fields_Title });
            _allTabsViewModels.Add(new TagsTabViewModel(profileInfo) {HeaderTabTitle = LocalResources.DialogResources.Tab_Tags_Title });
            _allTabsViewModels.Add(new ScheduleTabViewModel(profileInfo) {HeaderTabTitle = LocalResources.DialogResources.Tab_Schedule_Title });
            _allTabsViewModels.Add(new ProcessingTabViewModel(profileInfo) {HeaderTabTitle = LocalResources.DialogResources.Tab_Processing_Title });
            _allTabsViewModels.Add(new PostProcessingTabViewModel(profileInfo) { HeaderTabTitle = LocalResources.DialogResources.Tab_Post_Processing_Title });
            _allTabsViewModels.Add(new DocumentHandlingTabViewModel(profileInfo) {HeaderTabTitle = LocalResources.DialogResources.Tab_Document_Handling_Title });
            
            // The first tab (General) is shown when the dialog opens.
            _selectedTabViewModel = _allTabsViewModels[0];
            // Loads the token display setting for this session; SaveMetadataTokenParsed writes it
            // back.
            TokenPicker.DisplayTokenValue = UserAttributesUtil.GetMetadataTokenParsed(profileInfo.RASession);
        }
        #endregion

        #region public Properties

        public ITabViewModel SelectedTabViewModel
        {
            get { return _selectedTabViewModel; }
            set
            {
                if (_selectedTabViewModel == value)
                    return;

                _selectedTabViewModel = value;
                OnPropertyChanged("SelectedTabViewModel");
            }
        }

        public ObservableCollection<ITabViewModel> AllTabsViewModels
        {
            get { return _allTabsViewModels; }
        }

        public string WindowTitle
        {
            get 
            {
                // A new profile gets the create title; an existing one shows the name captured at
                // construction, so a rename made in a tab does not change the title.
                if (_profile.SaveNewProfile)
                    return Resource.CreateProfileTitle;
                else
                    return String.Format(Resource.EditProfileTitle, _profileName);
            }
        }
        public ICommand HelpCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                if (_helpCommand == null)
                    _helpCommand = new ConfigCommand(() => { Help(); });

                return _helpCommand;
            }
        }

        #endregion

        #region Event Handlers

        void OnRepositoryChanged(object sender, EventArgs args)
        {
            // The repository cache is reset before any tab is notified.
            RepositoryUtil.RepUtil.ResetRepositoryInfo();
            foreach (ITabViewModel tab in _allTabsViewModels)
            {
                tab.OnRepositoryChanged();
            }
        }
        #endregion

        #region Public Methods

        public bool IsValid
        {
            get
            {
                try
                {
                    // Tabs are checked in display order. The first failing tab is selected so its
                    // errors are visible, and later tabs are not checked.
                    foreach (ITabViewModel tab in _allTabsViewModels)
                    {
                        if (!tab.IsValid)
                        {
                            SelectedTabViewModel = tab;
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from any tab's check is shown to the user and counted as
                    // invalid.
                    MessageBoxUtil.ShowErrorMessage(ex.Message);
                    return false;
                }
                return true;
            }
        }
        public void OK()
        {
            // Need to collect profile info even if invalid!

            foreach (ITabViewModel tab in _allTabsViewModels)
            {
                tab.CollectProfileInfo(_profile);
            }

            // Folder settings may contain tokens, which are expanded against the monitored folder
            // before the checks run.
            Token token = new Token();
            token.RegisterAllTokens();
            IADirecotryTokenSubstituteContext context = new IADirecotryTokenSubstituteContext(_profile.MonitoredFolder);

            string failedDir = token.Parse(_profile.FailedProcessFolder, context);
            string failedSubDir = token.Parse(_profile.FailedProcessSubfolder, context);
            string successDir = token.Parse(_profile.SucceedProcessFolder, context);
            string successSubDir = token.Parse(_profile.SucceedProcessSubfolder, context);
            var num = _profile.TimeNum;
            var unit = _profile.TimeUnit;
            var needDeleteAfterMove = _profile.NeedDeleteAfterMove;
            // More than one colon marks a path invalid: C:\Done splits into 2 parts and passes,
            // while C:\Done:x splits into 3 and fails.
            var success_invalid = successDir.Split(':').Length > 2;
            var failure_invalid = failedDir.Split(':').Length > 2;
            var successSubfolderInvalid = successSubDir.Split(':').Length > 2;
            var failureSubfolderInvalid = failedSubDir.Split(':').Length > 2;
            
            // Retention settings matter only when files are deleted after being moved. An empty
            // unit fails first, with its own message.
            if (needDeleteAfterMove && unit=="" ){
                SelectedTabViewModel = AllTabsViewModels[6];
                throw new Exception(Resource.TimeUnitInvalid);
            }
             // The count must lie from 1 to 1000; for example, 0 or 1001 fails, and the value is
             // shown in the message.
             if (needDeleteAfterMove && ( num > 1000 || num < 1 || unit == "" )){
                SelectedTabViewModel = AllTabsViewModels[6];
                throw new Exception(string.Format(Resource.TimeNumOutOfRange,num));
            }
            // Trailing backslashes are dropped before comparing, so C:\In\ and C:\In count as the
            // same folder. The comparison is case-sensitive. Because the checks form one else-if
            // chain, only the first failure is reported.
            if (successDir.TrimEnd('\\').Equals(_profile.MonitoredFolder.TrimEnd('\\'))) 
            {
                SelectedTabViewModel = AllTabsViewModels[6];
                throw new Exception(Resource.SuccessDirMatchesMonitoredDir);
            }

            else if (failedDir.TrimEnd('\\').Equals(_profile.MonitoredFolder.TrimEnd('\\')))
            {
                SelectedTabViewModel = AllTabsViewModels[6];
                throw new Exception(Resource.FailedDirMatchesMonitoredDir);
            }

            else if (success_invalid || successDir.IndexOfAny(Path.GetInvalidPathChars()) != -1) 
            {
                SelectedTabViewModel = AllTabsViewModels[6];
                throw new Exception(string.Format(Resource.SuccessDirInvalid,successDir));
            }

            else if (successSubfolderInvalid || successSubDir.IndexOfAny(Path.GetInvalidPathChars()) != -1) 
            {
                SelectedTabViewModel = AllTabsViewModels[6];
                throw new Exception(string.Format(Resource.SuccessSubfolderInvalid,successSubDir));
            }

            else if (failure_invalid || failedDir.IndexOfAny(Path.GetInvalidPathChars()) != -1) 
            {
                SelectedTabViewModel = AllTabsViewModels[6];
                throw new Exception(string.Format(Resource.FailureDirInvalid,failedDir));
            }

            else if (failureSubfolderInvalid || failedSubDir.IndexOfAny(Path.GetInvalidPathChars()) != -1) 
            {
                SelectedTabViewModel = AllTabsViewModels[6];
                throw new Exception( string.Format(Resource.FailureSubfolderInvalid,failedSubDir));
            }
           

            // The name captured at construction goes in as the original name, so a profile that the
            // tabs renamed is saved to a new file under its new name.
            ProfileSerializer.Save(_profile.ConvertToLibProfile(_profileName));

            // Only an existing profile opened for editing can leave an old file behind after a
            // rename.
            if (_profile.OpenExistingProfile && !_profile.SaveNewProfile)
            {
                // A non-zero result means the tabs renamed the profile.
                if (string.Compare(_profileName, _profile.ProfileName) != 0) 
                {
                    //Delete old profile.
                    try
                    {
                        ProfileSerializer.DeleteProfile(_profileName);
                    }
                    catch (Exception) //ignore any exception, since this old profile may not exist due to the RA password hasn't been convert.
                    {
                    }
                }
            }
        }
        void Cancel()
        {
        }
        /// <summary>
        /// Opens the create-profile help page, whether the profile is new or being edited.
        /// </summary>
        void Help()
        {
            OnlineHelpUtil.OpenHelp(OnlineHelpPage.CreateProfile);
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Persists the token display value for this session. OK does not call this, so it must be
        /// called separately for the setting to be kept.
        /// </summary>
        public void SaveMetadataTokenParsed()
        {
            UserAttributesUtil.SetMetadataTokenParsed(TokenPicker.DisplayTokenValue, _profile.RASession);
        }
    }
}
