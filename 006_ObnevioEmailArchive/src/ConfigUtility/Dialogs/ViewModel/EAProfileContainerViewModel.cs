using Obnevio.EmailArchive.ConfigUtility.Commands;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;
using Obnevio.EmailArchive.ConfigUtility.Utils;
using Obnevio.EmailArchive.ConfigUtility.Wpf;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    public class EAProfileContainerViewModel : EANotifyPropertyChangedBase, IProfileInfo, IDisposable, IProfilesInfo
    {
        private ImportProfile _profile;

        private WizardCommand _helpCommand;
        private ActionCommand _cancelCommand;
        private ActionCommand _okCommand;

        private ObservableCollection<ITabViewModel> _allTabsViewModels;

        private ITabViewModel _selectedTabViewModel;

        private string _existingProfilePath;
        /// <summary>
        /// Held open with no sharing from construction until save or Dispose. This keeps the
        /// profile file locked while it is edited.
        /// </summary>
        private FileStream _profileStream;

        private ObservableCollection<EAProfileViewModel> _profileModels;

        /// <summary>
        /// Subscribe to saved profile events from the ViewModel
        /// </summary>
        public event EventHandler<OnSavedEventArgs> ProfileSaved;

        /// <summary>
        /// Subscribe to wizard closed events from the ViewModel
        /// </summary>
        public event EventHandler<OnClosedEventArgs> WizardClosed;

        #region constructor

        /// <summary>
        /// This only opens and locks the file. Initialize must run before Profile or the tabs are
        /// used.
        /// </summary>
        public EAProfileContainerViewModel(string profilePath, EAMainWindowViewModel mainWindow)
        {
            // Throws if the file is already open elsewhere, for example in another edit window, so
            // no second editor is created for it.
            _profileStream = new FileStream(profilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            IsExistingProfile = true;
            _existingProfilePath = profilePath;
            _profileModels = mainWindow.Profiles;
        }

        /// <summary>
        ///  Save to an existing profile
        /// </summary>
        /// <param name="profile"></param>
        public void Initialize(ImportProfile profile, Obnevio.RepositoryAccess.Session session)
        {
            // Must precede the next call, which writes Profile.RepositorySettings. Because Profile
            // is profile here, its settings are replaced by a field-by-field copy.
            _profile = profile;

            _allTabsViewModels = new ObservableCollection<ITabViewModel>();
            // Runs before any tab is built, so RepoInfoProvider and the repository settings exist
            // when each tab receives this.
            UpdateProfileAfterLoginBasedOnProfile(profile, session);
            _allTabsViewModels.Add(CreateTabGeneralViewModel());
            // The import rules tab sits at index 1. The protocol handler re-inserts it at that
            // position.
            _allTabsViewModels.Add(CreateTabImportRulesViewModel());
            var tabMailSettings = new TabMailSettingsViewModel(this)
            {
                HeaderTabTitle = Resources.ProfileWindow_Tab_MailSettings,
            };
            // Switches back to the first tab when a mail settings action needs a repository
            // connection.
            tabMailSettings.RepositoryRequired += onRepositoryRequired;
            _allTabsViewModels.Add(tabMailSettings);
            _allTabsViewModels.Add(new TabTemplateFieldsViewModel(this)
            {
                HeaderTabTitle = Resources.ProfileWindow_Tab_TemplateFields,
            });
            _allTabsViewModels.Add(new TabTagsViewModel(this)
            {
                HeaderTabTitle = Resources.ProfileWindow_Tab_Tags,
            });
            // Index 0 is the General tab, and onRepositoryRequired relies on that.
            _selectedTabViewModel = _allTabsViewModels[0];
        }

        /// <summary>
        /// Save to a new profile
        /// </summary>
        /// <param name="id"></param>
        /// <param name="model"></param>
        public EAProfileContainerViewModel(string id, EADialogLoginViewModel model, EAMainWindowViewModel mainWindow)
        {
            _profileModels = mainWindow.Profiles;
            _profile = new ImportProfile();
            _profile.ID = id;
            // New profiles default to IMAP. The import rules tab is still added below and is only
            // removed once the General tab raises PropertyChanged with IMAP selected.
            _profile.EmailServerSettings.Protocol = EmailProtocol.IMAP;
            // PDF pages start at the standard colour quality (the service's page type 2).
            _profile.ImportSettings.PdfGeneratePageType = 2;

            _allTabsViewModels = new ObservableCollection<ITabViewModel>();
            UpdateProfileBasedOnLoginResult(model);
            _allTabsViewModels.Add(CreateTabGeneralViewModel());
            _allTabsViewModels.Add(CreateTabImportRulesViewModel());
            var tabMailSettings = new TabMailSettingsViewModel(this)
            {
                HeaderTabTitle = Resources.ProfileWindow_Tab_MailSettings,
            };
            tabMailSettings.RepositoryRequired += onRepositoryRequired;
            _allTabsViewModels.Add(tabMailSettings);
            _allTabsViewModels.Add(new TabTemplateFieldsViewModel(this)
            {
                HeaderTabTitle = Resources.ProfileWindow_Tab_TemplateFields,
            });
            _allTabsViewModels.Add(new TabTagsViewModel(this)
            {
                HeaderTabTitle = Resources.ProfileWindow_Tab_Tags,
            });
            _selectedTabViewModel = _allTabsViewModels[0];
        }

        private TabGeneralViewModel CreateTabGeneralViewModel()
        {
            var generalTab = new TabGeneralViewModel(this, this)
            {
                HeaderTabTitle = Resources.ProfileWindow_Tab_General
            };
            // Runs on every General tab property change, not only on protocol changes. While IMAP
            // is selected, any change resets Profile.RuleDef.
            generalTab.PropertyChanged += (sender, e) =>
            {
                if (generalTab.Protocol == EmailProtocol.IMAP)
                {
                    ITabViewModel target = null;
                    foreach (var tab in _allTabsViewModels)
                    {
                        if (tab is TabImportRulesViewModel)
                        {
                            target = tab;
                        }
                    }
                    if (target != null)
                    {
                        _allTabsViewModels.Remove(target);
                    }
                    // IMAP profiles carry an empty rule set.
                    Profile.RuleDef = new EARuleDef();
                }
                else if (generalTab.Protocol == EmailProtocol.SMTP)
                {
                    ITabViewModel target = null;
                    foreach (var tab in _allTabsViewModels)
                    {
                        if (tab is TabImportRulesViewModel)
                        {
                            target = tab;
                        }
                    }
                    // Keeps a single import rules tab directly after General. A new view model is
                    // created, so state from a removed tab is not restored.
                    if (target == null)
                    {
                        _allTabsViewModels.Insert(1, CreateTabImportRulesViewModel());
                    }
                }
            };

            return generalTab;
        }
        private TabImportRulesViewModel CreateTabImportRulesViewModel()
        {
            return new TabImportRulesViewModel(this)
            {
                HeaderTabTitle = Resources.ProfileWindow_Tab_ImportRules,
            };
        }
        #endregion constructors

        /// <summary>
        /// Create <see name=" Model.ImportProfile"/> based on what user input in ImportProfileDialog
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private void UpdateProfileBasedOnLoginResult(EADialogLoginViewModel model)
        {
            // SessionUpdated makes every tab refetch repository information through
            // OnSessionUpdated.
            RepoInfoProvider = new RepositoryInfoProvider(model.LfSession);
            RepoInfoProvider.SessionUpdated += OnSessionUpdated;

            // Cloud and server settings are filled exclusively. Each branch leaves the other's
            // fields unset.
            if (model.IsCloud)
            {
                Profile.RepositorySettings = new RepositorySettingsDef()
                {
                    CloudAccountId = model.CloudAccountId,
                    CloudUsername = model.CloudUsername,
                    CloudRawPassword = model.CloudRawPassword,
                    IsCloud = true,
                };
            }
            else
            {
                Profile.RepositorySettings = new RepositorySettingsDef()
                {
                    Server = model.LFServer,
                    Repository = model.Repository,
                    UseSSL = model.UseSSL,
                    UserName = model.IsWindowsAuth ? "" : model.User,
                    RawPassword = model.IsWindowsAuth ? "" : model.RawPassword,
                };
            }
        }

        private void UpdateProfileAfterLoginBasedOnProfile(ImportProfile profile, Obnevio.RepositoryAccess.Session session)
        {
            RepoInfoProvider = new RepositoryInfoProvider(session);
            RepoInfoProvider.SessionUpdated += OnSessionUpdated;

            Profile.RepositorySettings = new RepositorySettingsDef()
            {
                Server = profile.RepositorySettings.Server,
                Repository = profile.RepositorySettings.Repository,
                UseSSL = profile.RepositorySettings.UseSSL,
                UserName = profile.RepositorySettings.UserName,
                RawPassword = profile.RepositorySettings.RawPassword,
                IsCloud = profile.RepositorySettings.IsCloud,
                CloudAccountId = profile.RepositorySettings.CloudAccountId,
                CloudUsername = profile.RepositorySettings.CloudUsername,
                CloudRawPassword = profile.RepositorySettings.CloudRawPassword,
            };
        }

        /// <summary>
        /// List of profiles contained in the main window
        /// </summary>
        public ICollection<ImportProfile> Profiles
        {
            get
            {
                // A new list is built on each read, so a list already obtained does not track
                // later changes.
                return _profileModels.Select(m => m.Profile).ToList();
            }
        }

        /// <summary>
        /// The <see cref="Profile"/> that represents the data to be serialized
        /// in the configuration file. 
        /// </summary>
        public ImportProfile Profile
        {
            get { return _profile; }
            set
            {
                if (_profile != value)
                {
                    _profile = value;
                }
            }
        }

        /// <summary>
        /// profile repository info
        /// </summary>
        public RepositoryInfoProvider RepoInfoProvider { get; set; }

        /// <summary>
        /// Truee: user want to modify  an existing profile
        /// False: user want to add a new profile
        /// </summary>
        public bool IsExistingProfile { get; set; }

        /// <summary>
        /// UI: Title, either  <see cref="Resources.ProfileWindow_Title_AddProfile"/> or <see cref="Resources.ProfileWindow_Title_EditProfile"/>
        /// </summary>
        public string Title
        {
            get
            {
                if (!IsExistingProfile)
                {
                    return Resources.ProfileWindow_Title_AddProfile;
                }
                else
                {
                    return string.Format(Resources.ProfileWindow_Title_EditProfile, _profile.ID);
                }
            }
        }

        public ITabViewModel SelectedTabViewModel
        {
            get
            {
                return _selectedTabViewModel;
            }
            set
            {
                if (_selectedTabViewModel != value)
                {
                    _selectedTabViewModel = value;
                    OnPropertyChanged(nameof(SelectedTabViewModel));
                }
            }
        }

        /// <summary>
        /// A property that contains all possible view models for the wizards
        /// </summary>
        public ObservableCollection<ITabViewModel> AllTabsViewModels
        {
            get
            {
                return _allTabsViewModels;
            }
        }

        #region actions
        /// <summary>
        /// Open up the related help page for an active tab
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                if (_helpCommand == null)
                {
                    _helpCommand = new WizardCommand(() => Help());
                }
                return _helpCommand;
            }
        }

        /// <summary>
        /// Save profiles if all tabs on the wizard window have pass validation check
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new ActionCommand((object win) => ValidateAndSave(win));
                }
                return _okCommand;
            }
        }

        /// <summary>
        /// Close the wizard window without saving profiles
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new ActionCommand((object win) => Cancel(win));
                }
                return _cancelCommand;
            }
        }
        #endregion

        /// <summary>
        /// Redirects to a related online help page
        /// </summary>
        private void Help()
        {
            OnlineHelpPage helpTopic = OnlineHelpPage.TabGeneral;
            if (_selectedTabViewModel != null)
            {
                if (_selectedTabViewModel is TabGeneralViewModel)
                {
                    helpTopic = OnlineHelpPage.TabGeneral;
                }
                else if (_selectedTabViewModel is TabImportRulesViewModel)
                {
                    helpTopic = OnlineHelpPage.TabImportRules;
                }
                else if (_selectedTabViewModel is TabMailSettingsViewModel)
                {
                    helpTopic = OnlineHelpPage.TabMailSettings;
                }
                else if (_selectedTabViewModel is TabTagsViewModel)
                {
                    helpTopic = OnlineHelpPage.TabTags;
                }
            }
            OnlineHelpUtil.OpenHelp(helpTopic);
        }

        /// <summary>
        /// Close the profile wizard without saving
        /// </summary>
        private void Cancel(object win) => CloseWindow(win);

        /// <summary>
        /// Refetch repository information when users login to another repository in one of the connected tabs 
        /// </summary>
        private void OnSessionUpdated(object sender, EventArgs args)
        {
            foreach (ITabViewModel t in _allTabsViewModels)
            {
                t.OnRepositoryChanged();
            }
        }

        /// <summary>
        /// Set the profile wizard to Connection tab when user try to perform some actions that require 
        /// a valid connection to a repository but it is not connected
        /// </summary>
        private void onRepositoryRequired(object sender, EventArgs e)
        {
            SelectedTabViewModel = _allTabsViewModels[0];
            bool valid = SelectedTabViewModel.IsValid;
        }

        /// <summary>
        /// Checks if the data inserted into this dialog are all valid
        /// </summary>
        public bool IsValid
        {
            get
            {
                try
                {
                    // The loop does not stop at the first failure. Every tab is validated, and the
                    // last invalid tab in order ends up selected.
                    bool error = false;
                    foreach (ITabViewModel t in _allTabsViewModels)
                    {
                        if (!t.IsValid)
                        {
                            SelectedTabViewModel = t;
                            error = true;
                        }
                    }

                    return !error;
                }
                catch (Exception ex)
                {
                    // An exception from any tab's validation is shown and counts as invalid.
                    MessageBoxUtil.ShowException(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Validate profile. If valid, save the profile to ProfilesDir folder and close this profile wizard 
        /// if all tabs on the wizard window pass validation check. 
        /// </summary>
        public void ValidateAndSave(object win)
        {
            // not valid but is disabled. still save
            if (IsValid || Profile.Disabled)
            {
                try
                {
                    var path = SaveProfile();
                    CloseWindow(win);

                    if (ProfileSaved != null)
                    {
                        OnSavedEventArgs args = new OnSavedEventArgs();
                        // OldPath is empty for a new profile, so handlers can tell an add from an
                        // edit.
                        args.OldPath = _existingProfilePath ?? string.Empty;
                        args.NewPath = path;
                        ProfileSaved(this, args);
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxUtil.ShowException(ex);
                }
            }
        }

        /// <remarks>
        /// There are 4 situations when saving profiles
        /// <list type="number">
        /// <item>
        /// <description>Add a new profile when no folder is selected</description>
        /// </item>
        /// <item>
        /// <description>Add a new profile when a folder is selected</description>
        /// </item>
        /// <item>
        /// <description><see cref="LocalResources.Resources.MainWindow_Tooltip_EditProfile"/> when no folder is selected</description>
        /// </item>
        /// <item>
        /// <description><see cref="LocalResources.Resources.MainWindow_Tooltip_EditProfile"/> when a folder is selected</description>
        /// </item>
        /// </list>
        /// </remarks>
        private string SaveProfile()
        {
            // Returned unchanged unless a new file is written below.
            var profilePath = _existingProfilePath ?? string.Empty;
            try
            {
                string defaultUserProfilesDirectory = LocalDirectoryUtil.GetProfilesDirectory();
                if (!Directory.Exists(defaultUserProfilesDirectory))
                {
                    Directory.CreateDirectory(defaultUserProfilesDirectory);
                }
                // The ID is cut to 200 characters and stripped of invalid characters, so two IDs
                // can map to one file name. CreateFileWithAutoRename then adds a suffix.
                string customizedFileName = CustomizeFileName(_profile.ID);
                string fileName = string.Format("{0}.xml", customizedFileName);
                string fullPath = Path.Combine(defaultUserProfilesDirectory, fileName);

                // unlock
                if (_profileStream != null)
                {
                    // The file was opened with FileShare.None. It must be released before it can
                    // be written or deleted below.
                    _profileStream.Dispose();
                    _profileStream = null;
                }

                // if existing path equals new path, then save and don't do anything
                // if they are different, then save it to a new file 
                // and delete the existing one if exists
                bool actionOverwrite = false;
                if (IsExistingProfile && !string.IsNullOrEmpty(_existingProfilePath))
                {
                    // Compares file names only, case-sensitively. Example: existing "Sales.xml"
                    // and ID "sales" do not match, and "sales.xml" already exists on a
                    // case-insensitive disk, so "sales (2).xml" is written and "Sales.xml"
                    // deleted.
                    actionOverwrite = Path.GetFileName(_existingProfilePath).Equals(fileName);
                }

                if (actionOverwrite)
                {
                    FileSerializeUtil.Serialize(_profile, fullPath);
                }
                else
                {
                    // The new file is written before the old one is deleted, so a failed write
                    // leaves the old profile in place.
                    profilePath = CreateFileWithAutoRename(fullPath);
                    FileSerializeUtil.Serialize(_profile, profilePath);
                    if (IsExistingProfile && !string.IsNullOrEmpty(_existingProfilePath))
                    {
                        File.Delete(_existingProfilePath);
                    }
                }

                // Link the authorized Google OAuth2 connection to the saved IMAP profile
                if (!LfEmailArchiveServiceUtil.Instance.CanStartService && _profile.EmailServerSettings.Protocol == EmailProtocol.IMAP)
                {
                    if (_profile.ImapServerSettings.ImapAuthType == ImapAuthType.GoogleOAuth2.ToString())
                    {
                        foreach (ITabViewModel t in _allTabsViewModels)
                        {
                            if (t is TabGeneralViewModel tab)
                            {
                                // Nothing to link if no connection was authorized. There is only
                                // one General tab, so the loop ends here.
                                if (tab.CurrentConnection is null) break;

                                Exception saveTaskException = null;
                                // Exceptions from the server calls are captured here and rethrown
                                // on the calling thread after the task ends, where the outer catch
                                // shows them.
                                Task task = Task.Run(async () =>
                                {
                                    try
                                    {
                                        using EAWebServer server = new EAWebServer();
                                        var authorizedConnection = tab.CurrentConnection;
                                        // If the profile UID already has a connection, the new
                                        // authorization is copied into it and its own record
                                        // deleted. This leaves one connection per profile.
                                        var conn = await server.RetrieveOAuthConnectionByUID(_profile.UID);
                                        if (conn is null)
                                        {
                                            authorizedConnection.ProfileId = _profile.UID;
                                            await server.UpdateOAuthConnection(authorizedConnection);
                                        }
                                        else
                                        {
                                            authorizedConnection.CopyTo(conn);
                                            await server.UpdateOAuthConnection(conn);
                                            await server.DeleteOAuthConnection(authorizedConnection.Id);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        saveTaskException = ex;
                                    }
                                });
                                // Blocks the calling thread, checking every 100 ms, until the task
                                // completes.
                                while (task != null && !task.IsCompleted)
                                {
                                    Thread.Sleep(100);
                                }
                                if (saveTaskException != null) throw saveTaskException;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return profilePath;
        }

        /// <summary>
        /// Customize a valid file name
        /// </summary>
        private string CustomizeFileName(string fileName)
        {
            // Example: a 250-character ID keeps its first 200 characters, then characters such as
            // ':' and '?' are removed, so "A:B?" becomes "AB".
            string profileName = fileName.Length > 200 ? fileName.Substring(0, 200) : fileName;
            return Path.GetInvalidFileNameChars().Aggregate(profileName,
                        (current, c) => current.Replace(c.ToString(), string.Empty));
        }

        /// <summary>
        /// Create a profile called <see cref="ImportProfile.ID"/> followed by ".xml" and performs auto rename
        /// if a file with name <see cref="ImportProfile.ID"/> ".xml" has already exists
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        private string CreateFileWithAutoRename(string fullPath)
        {
            // The first alternative is "(2)". If "Profile.xml" exists, "Profile (2).xml" is tried,
            // then "Profile (3).xml".
            int index = 2;
            var fileName = Path.GetFileNameWithoutExtension(fullPath);
            var extension = Path.GetExtension(fullPath);
            var folder = Path.GetDirectoryName(fullPath);
            var savedPath = fullPath;
            // Only checks for existence. Nothing is created here, and the serializer writes the
            // file afterwards.
            while (File.Exists(savedPath))
            {
                string newName = string.Format("{0} ({1})", fileName, index++);
                savedPath = Path.Combine(folder, newName + extension);
            }
            return savedPath;
        }

        /// <summary>
        /// Close the profile wizard when the corresponding action is performed
        /// </summary>
        private void CloseWindow(object win)
        {
            // The command parameter must be the Window. Any other value closes nothing.
            if (win is System.Windows.Window window)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Close the profile wizard by clicking the window's close button
        /// </summary>
        public void OnWindowClosed()
        {
            if (WizardClosed != null)
            {
                OnClosedEventArgs paths = new OnClosedEventArgs();
                paths.Path = _existingProfilePath ?? string.Empty;
                WizardClosed(this, paths);
            }
        }

        #region implementation of interface IDisposable

        ///<inheritdoc/>
        public void Dispose()
        {
            // If the profile was never saved, the file stays locked until this runs.
            if (RepoInfoProvider != null)
            {
                RepoInfoProvider.Dispose();
            }
            if (_profileStream != null)
            {
                _profileStream.Dispose();
                _profileStream = null;
            }
        }
        #endregion implementation of interface IDisposable
    }
}
