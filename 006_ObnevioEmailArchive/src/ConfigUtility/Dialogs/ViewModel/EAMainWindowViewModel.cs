/*
 * Drives the profile list window. It reads every file in the profiles directory into an observable
 * list of EAProfileViewModel and exposes lazily built commands whose enabled state comes from the
 * current selection and the service utility. It passes actions to App windows, modal dialogs and
 * LfEmailArchiveServiceUtil. Each file goes through GetProfile, which deserializes it, rejects
 * schema version 1.0 and validates enabled profiles against the profile schema. A file that fails
 * becomes a placeholder row carrying the error message rather than being dropped. Deleting reloads
 * the whole list from disk, while LoadNewProfiles swaps in a single entry after an edit.
 */
extern alias EmailArchiveService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Obnevio.EmailArchive.ConfigUtility.Commands;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.View;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;
using Obnevio.EmailArchive.ConfigUtility.Utils;
using Obnevio.EmailArchive.ConfigUtility.Wpf;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    public class EAMainWindowViewModel : EANotifyPropertyChangedBase
    {
        private MainWindowCommand _addCommand;
        private MainWindowCommand _editCommand;
        private MainWindowCommand _deleteCommand;
        private MainWindowCommand _startServiceCommand;
        private MainWindowCommand _stopServiceCommand;
        private MainWindowCommand _helpCommand;
        private MainWindowCommand _serverSettingsCommand;
        private MainWindowCommand _configOptionsCommand;
        private MainWindowCommand _aboutCommand;

        private ObservableCollection<EAProfileViewModel> _profiles;
        private EAProfileViewModel _selectedProfile;

        /// <summary>
        /// Used to open the add and edit windows and as the owner of the settings dialogs.
        /// </summary>
        private App _app;

        /// <summary>
        /// Loads the profiles at once, so Profiles is set as soon as the view model exists.
        /// </summary>
        public EAMainWindowViewModel(App app)
        {
            _app = app;
            LoadProfiles();
        }

        public void LoadProfiles()
        {
            // Builds a new collection instead of clearing the old one, so bindings pick it up only
            // through the Profiles notification at the end. SelectedProfile is not reset here.
            _profiles = new ObservableCollection<EAProfileViewModel>();
            var directory = LocalDirectoryUtil.GetProfilesDirectory();
            // A missing directory gives an empty list and still raises the notification.
            if (Directory.Exists(directory))
            {
                // Every file is tried whatever its extension, in the order the file system
                // enumeration returns.
                foreach (var profilePath in Directory.EnumerateFiles(directory))
                {
                    try
                    {
                        // GetProfile returns null for a file that disappeared after enumeration.
                        // The FilePath assignment then throws, and the file goes to the catch like
                        // any other failure.
                        var profileViewModel = GetProfile(profilePath);
                        profileViewModel.FilePath = profilePath;
                        _profiles.Add(profileViewModel);
                    }
                    catch (Exception ex)
                    {
                        // Builds a placeholder row whose ID is the file name (profiles\a.xml gives
                        // a.xml) and whose address and repository are empty strings. The row still
                        // shows in the list and can be ticked for deletion.
                        var profileViewModel = new EAProfileViewModel
                        {
                            FilePath = profilePath,
                            Profile = new ImportProfile
                            {
                                ID = Path.GetFileName(profilePath),
                                Address = string.Empty,
                                RepositorySettings = new RepositorySettingsDef{
                                    Repository = string.Empty
                                }
                            },
                        };
                        profileViewModel.Error = ex.Message;
                        _profiles.Add(profileViewModel);
                    }
                }
            }
            OnPropertyChanged("Profiles");
        }

        /// <summary>
        /// Replaces the entry whose FilePath equals oldPath with one read from newPath. If no entry
        /// matches, Remove is given a fresh object that is not in the list and removes nothing. The
        /// new entry is added at the end, not at the old position, and errors from GetProfile reach
        /// the caller instead of becoming placeholders.
        /// </summary>
        public void LoadNewProfiles(string oldPath,string newPath)
        {
            var profileViewModel = new EAProfileViewModel();
            foreach (var profile in _profiles)
            {
                if (profile.FilePath == oldPath)
                {
                    profileViewModel = profile;
                    break;
                }
            }
            _profiles.Remove(profileViewModel);
            var newProfile = GetProfile(newPath);
            newProfile.FilePath = newPath;
            _profiles.Add(newProfile);

            OnPropertyChanged("Profiles");
        }

        private EAProfileViewModel GetProfile(string path)
        {
            if (string.IsNullOrEmpty(path)
                || !File.Exists(path))
                return null;

            // The schema name is fetched before deserializing but is used only for enabled
            // profiles below.
            var schemaName = LocalResources.Schema.ProfileSchema;
            var profile = (ImportProfile)Utils.FileSerializeUtil.Deserialize(path, typeof(ImportProfile));
            // Version 1.0 files are refused with a localized error, which LoadProfiles shows on a
            // placeholder row.
            if (profile?.SchemaVersion == "1.0")
                throw new Exception(LocalResources.Resources.Error_ProfileVersionNotSupported);
            // Only a Disabled value of true skips schema validation; false and null both lead to
            // validation.
            if (profile?.Disabled != true)
                EmailArchiveService::Obnevio.EmailArchive.Utils.ProfileValidationUtil.ValidateSchema(path, schemaName);
            // Missing server-settings sections are replaced with empty objects, so the returned
            // view model always has both.
            if (profile.ImapServerSettings == null)
                profile.ImapServerSettings = new ImapServerSettingsDef();
            if (profile.EmailServerSettings == null)
                profile.EmailServerSettings = new EmailServerSettingsDef();
            return new EAProfileViewModel(profile);
        }

        public bool CanAdd
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// True when a SelectedProfile exists and at least one row is ticked. Valid is not checked,
        /// so invalid rows can be deleted.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                if (_selectedProfile == null)
                    return false;
                foreach (var app in _profiles)
                {
                    if (app.IsSelected == true)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Counts rows that are both ticked and valid, and editing needs exactly one such row plus
        /// a valid SelectedProfile. With row A ticked and valid and row B ticked but invalid, the
        /// count is 1, so editing is allowed if SelectedProfile is valid.
        /// </summary>
        public bool CanEdit
        {
            get
            {
                var selectedCount = 0;
                foreach (var app in _profiles)
                {
                    if (app.IsSelected && app.Valid)
                        ++selectedCount;
                }
                return selectedCount == 1 && _selectedProfile != null && _selectedProfile.Valid;
            }
        }
        public bool CanConfigServerSettings
        {
            get
            {
                return true;
            }
        }
        public bool CanConfigOptions
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Read live from the service utility on every query. The start and stop actions raise
        /// notifications for this property and for CanStopService.
        /// </summary>
        public bool CanStartService
        {
            get
            {
                return LfEmailArchiveServiceUtil.Instance.CanStartService;
            }
        }
        public bool CanStopService
        {
            get
            {
                return LfEmailArchiveServiceUtil.Instance.CanStopService;
            }
        }
        /// <summary>
        /// Each command is created on first read and cached, so the view always binds to the same
        /// instance. Its predicate reads the matching Can property on every query.
        /// </summary>
        public ICommand AddCommand
        {
            get
            {
                if (_addCommand == null)
                {
                    _addCommand = new MainWindowCommand(() => AddProfileAction(), () => CanAdd);
                }
                return _addCommand;
            }
        }
        public ICommand EditCommand
        {
            get
            {
                if (_editCommand == null)
                {
                    _editCommand = new MainWindowCommand(() => EditProfileAction(), () => CanEdit);
                }
                return _editCommand;
            }
        }
        public ICommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
                    _deleteCommand = new MainWindowCommand(() => DeleteProfileAction(), () => CanDelete);
                }
                return _deleteCommand;
            }
        }
        public ICommand StartServiceCommand
        {
            get
            {
                if (_startServiceCommand == null)
                {
                    _startServiceCommand = new MainWindowCommand(() => StartServiceAction(), () => CanStartService);
                }
                return _startServiceCommand;
            }
        }
        public ICommand StopServiceCommand
        {
            get
            {
                if (_stopServiceCommand == null)
                {
                    _stopServiceCommand = new MainWindowCommand(() => StopServiceAction(), () => CanStopService);
                }
                return _stopServiceCommand;
            }
        }
        /// <summary>
        /// Help and About are built without a predicate, unlike the other commands.
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                if (_helpCommand == null)
                {
                    _helpCommand = new MainWindowCommand(() => Help());
                }
                return _helpCommand;
            }
        }
        public ICommand ShowAboutCommand
        {
            get
            {
                if (_aboutCommand == null)
                {
                    _aboutCommand = new MainWindowCommand(() => About());
                }
                return _aboutCommand;
            }
        }
        public ICommand ServerSettingsCommand
        {
            get
            {
                if (_serverSettingsCommand == null)
                {
                    _serverSettingsCommand = new MainWindowCommand(() => ConfigServerSettingsAction(), () => CanConfigServerSettings);
                }
                return _serverSettingsCommand;
            }
        }
        public ICommand ConfigOptionsCommand
        {
            get
            {
                if (_configOptionsCommand == null)
                {
                    _configOptionsCommand = new MainWindowCommand(() => ConfigOptionsAction(), () => CanConfigOptions);
                }
                return _configOptionsCommand;
            }
        }
        public ObservableCollection<EAProfileViewModel> Profiles
        {
            get
            {
                return _profiles;
            }
        }
        public EAProfileViewModel SelectedProfile
        {
            get
            {
                return _selectedProfile;
            }
            set
            {
                // Assigning the same value is ignored, so no change event fires.
                if (value == _selectedProfile)
                    return;
                _selectedProfile = value;
                OnPropertyChanged("SelectedProfile");
            }
        }

        private void AddProfileAction()
        {
            _app.ShowAddProfileWindow();
        }
        private void EditProfileAction()
        {
            // The edit window gets a copy made by ObjectCopier together with the file path, not
            // the listed ImportProfile instance.
            var clonedProfile = ObjectCopier.Clone(_selectedProfile.Profile);
            _app.ShowEditProfileWindow(clonedProfile, _selectedProfile.FilePath);
        }
        private void DeleteProfileAction()
        {
            // Scans for ticked rows only far enough to tell none, one or more than one, so the
            // loop stops at the second.
            var multiSelection = false;
            var atLeastOneSelection = false;
            foreach (var app in _profiles)
            {
                if (app.IsSelected)
                {
                    if (atLeastOneSelection)
                    {
                        multiSelection = true;
                        break;
                    }
                    else
                        atLeastOneSelection = true;
                }
            }
            // With nothing ticked there is no prompt and no change.
            if (!atLeastOneSelection)
                return;

            // The prompt wording depends on whether one row or several are ticked, and No is the
            // default answer.
            var confirm = Utils.MessageBoxUtil.ShowYesNoWhereDefaultIsNo(multiSelection ? LocalResources.Resources.MainWindow_Confirm_DeleteProfiles : LocalResources.Resources.MainWindow_Confirm_DeleteSingleProfile);
            if (confirm)
            {
                foreach (var app in _profiles)
                {
                    if (app.IsSelected)
                    {
                        var filePath = app.FilePath;
                        // Files that are already gone are skipped. A failed delete is reported and
                        // the loop goes on to the next row.
                        if (File.Exists(filePath))
                        {
                            try
                            {
                                File.Delete(filePath);
                            }
                            catch (Exception ex)
                            {
                                MessageBoxUtil.ShowException(ex);
                            }
                        }
                    }
                }
                // Reloads from disk, so rows whose files could not be deleted appear again.
                LoadProfiles();
            }
        }
        private void ConfigServerSettingsAction()
        {
            try
            {
                // The dialog is modal and owned by the main window. Any exception while creating
                // or showing it is reported instead of escaping the command.
                var serverOptionsDialog = new EADialogServerOptions() {Owner = _app.MainWindow};
                serverOptionsDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBoxUtil.ShowException(ex);
            }
        }
        private void ConfigOptionsAction()
        {
            try
            {
                var configOptionDialog = new EADialogConfigOptions() {Owner = _app.MainWindow};
                configOptionDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBoxUtil.ShowException(ex);
            }
        }
        private void StartServiceAction()
        {
            try
            {
                // A failed start is reported. Both Can flags are raised again afterwards in either
                // case, so the buttons follow the service's actual state.
                LfEmailArchiveServiceUtil.Instance.StartService();
            }
            catch(Exception ex)
            {
                MessageBoxUtil.ShowException(ex);
            }
            OnPropertyChanged("CanStartService");
            OnPropertyChanged("CanStopService");
        }
        private void StopServiceAction()
        {
            try
            {
                LfEmailArchiveServiceUtil.Instance.StopService();
            }
            catch (Exception ex)
            {
                MessageBoxUtil.ShowException(ex);
            }
            OnPropertyChanged("CanStartService");
            OnPropertyChanged("CanStopService");
        }
        private void Help()
        {
            OnlineHelpUtil.OpenHelp(OnlineHelpPage.MainWindow);
        }
        private void About()
        {
            // Uses Application.Current.MainWindow as the owner rather than _app.
            var dialog = new Dialogs.View.DialogAbout(new DialogAboutViewModel() { Owner = Application.Current.MainWindow });
            dialog.ShowDialog();
        }
    }
}
