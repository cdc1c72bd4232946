/*
 * Backs one tab of a profile dialog: it edits connection settings, document naming, target folders
 * and volume for an IProfileInfo. The constructor copies the profile into backing fields and
 * builds the volume list and two token trees from RepUtil. CollectProfileInfo writes the edited
 * values back. Validation stays silent until IsValid is first read, and after that the
 * IDataErrorInfo indexer reports the first missing value. ChangeRepoCommand opens a login dialog,
 * swaps the session held on the profile and raises RepositoryChanged; OnRepositoryChanged then
 * rebuilds the volume list and folder tokens for the new repository. The browse commands open a
 * folder browser that lists child folders through the profile's session, and they convert paths
 * between repository-prefixed and repository-relative forms.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Obnevio.ImportAgent.Config.LocalResources;
using Obnevio.ImportAgent.Config.Model;
using Obnevio.ImportAgent.Config.Utils;
using static Obnevio.ImportAgent.Config.Utils.RepositoryUtil;
using Obnevio.ImportAgent.Config.WPF;
using Obnevio.ImportAgent.Library;
using Obnevio.RepositoryAccess;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog.ViewModel
{
    internal class PropertiesTabViewModel : IANotifiyPropertyChangedBase, ITabViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Raised by ChangeRepository only after the login dialog returns OK and the new session
        /// has been stored on the profile, so handlers already see the new repository. This class
        /// does not subscribe OnRepositoryChanged to it itself.
        /// </summary>
        public event EventHandler<EventArgs> RepositoryChanged;

        #region bindings

        private string _server;
        public string Server
        {
            get { return _server; }
            set
            {
                if (value == _server)
                    return;

                _server = value;
                OnPropertyChanged("Server");
            }
        }
        private string _repository;
        public string Repository
        {
            get { return _repository; }
            set
            {
                if (value == _repository)
                    return;

                _repository = value;
                OnPropertyChanged("Repository");
            }
        }
        /// <summary>
        /// Display text "Yes" or "No" kept beside IsSSL. The IsSSL setter raises a notification for
        /// SSL but does not change this text, so whoever sets IsSSL must also set SSL, as
        /// ChangeRepository does.
        /// </summary>
        private string _isSSLStr;
        public string SSL
        {
            get { return _isSSLStr; }
            set
            {
                if (value == _isSSLStr)
                    return;

                _isSSLStr = value;
                OnPropertyChanged("SSL");
            }
        }

        /// <summary>
        /// With Windows authentication this holds the localized Windows-auth label rather than an
        /// empty string, so validation sees a non-empty name; CollectProfileInfo stores an empty
        /// name instead of the label.
        /// </summary>
        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (value == _userName)
                    return;

                _userName = value;
                OnPropertyChanged("UserName");
            }
        }

        private string _password;
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (_password == value)
                    return;

                _password = value;
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// Taken from the profile by checking for an empty user name; there is no separate flag on
        /// the profile.
        /// </summary>
        private bool _isWindowsAuth;
        public bool IsWindowsAuth
        {
            get { return _isWindowsAuth; }
            set
            {
                if (_isWindowsAuth == value)
                    return;

                _isWindowsAuth = value;
                OnPropertyChanged("IsWindowsAuth");
            }
        }

        private string _docName;
        public string DocName
        {
            get { return _docName; }
            set
            {
                if (value == _docName)
                    return;

                _docName = value;
                OnPropertyChanged("DocName");
            }
        }

        private string _lfFolder;
        public string LfFolder
        {
            get { return _lfFolder; }
            set
            {
                if (value == _lfFolder)
                    return;

                _lfFolder = value;
                OnPropertyChanged("LfFolder");
            }
        }

        /// <summary>
        /// Stored on the profile as a FolderHandling value: true maps to AlternateFolder and false
        /// to CreateIfNotExist.
        /// </summary>
        private bool _useAltFolder;
        public bool UseAltFolder
        {
            get
            {
                return _useAltFolder;
            }
            set
            {
                if (value == _useAltFolder)
                    return;

                _useAltFolder = value;
                OnPropertyChanged("UseAltFolder");
            }
        }

        private string _lfAltFolder;
        public string LfAltFolder
        {
            get { return _lfAltFolder; }
            set
            {
                if (value == _lfAltFolder)
                    return;
                _lfAltFolder = value;
                OnPropertyChanged("LfAltFolder");
            }
        }

        /// <summary>
        /// Rebuilt as a whole by InitialVolumeList, so it has no setter. Item 0 is a default
        /// placeholder whose value name is empty, so an empty VolumeName selects that placeholder.
        /// </summary>
        private ObservableCollection<LFVolumeModel> _allVolumes;
        public ObservableCollection<LFVolumeModel> AllVolumes
        {
            get { return _allVolumes; }
        }

        private string _volumeName;
        public string VolumeName
        {
            get
            {
                return _volumeName;
            }
            set
            {
                if (value == _volumeName)
                    return;

                _volumeName = value;
                OnPropertyChanged("VolumeName");
            }
        }

        /// <summary>
        /// Backing field of TokenCount, despite its name.
        /// </summary>
        private int _profileCount;

        /// <summary>
        /// Any real change marks _profileCountChanged, even one that later returns to the loaded
        /// value. The constructor writes the field directly, so loading a profile never sets the
        /// flag.
        /// </summary>
        public int TokenCount
        {
            get
            {
                return _profileCount;
            }
            set
            {
                if (value == _profileCount)
                {
                    return;
                }

                _profileCountChanged = true;
                _profileCount = value;
                OnPropertyChanged("TokenCount");
            }
        }

        /// <summary>
        /// Each command is created on first read and cached, so every binding gets the same
        /// instance.
        /// </summary>
        private ConfigCommand _browseLFCommand;
        public ICommand BrowseLFCommand
        {
            get
            {
                if (_browseLFCommand == null)
                {
                    _browseLFCommand = new ConfigCommand(() => BrowseLf());
                }
                return _browseLFCommand;
            }
        }

        private ConfigCommand _browserAltLFCommand;
        public ICommand BrowseAltLFCommand
        {
            get
            {
                if (_browserAltLFCommand == null)
                {
                    _browserAltLFCommand = new ConfigCommand(() => BrowseAltLf());
                }
                return _browserAltLFCommand;
            }
        }

        /// <summary>
        /// Stays false until IsValid is first read. Until then Validate returns null for every
        /// property, so a freshly opened tab shows no error markers.
        /// </summary>
        private bool _needValidation;
        private bool _isCloud;
        /// <summary>
        /// Two-level token trees (group nodes with leaf tokens) shown by the naming and folder
        /// token pickers.
        /// </summary>
        private ObservableCollection<IATokenItem> _docNameTokens;
        private ObservableCollection<IATokenItem> _folderTokens;
        private ConfigCommand _changeRepoCommand;

        public ICommand ChangeRepoCommand
        {
            get
            {
                if (_changeRepoCommand == null)
                {
                    _changeRepoCommand = new ConfigCommand(() => ChangeRepository());
                }
                return _changeRepoCommand;
            }
        }

        public ObservableCollection<IATokenItem> DocNameTokens
        {
            get
            {
                return _docNameTokens;
            }
        }

        public ObservableCollection<IATokenItem> FolderTokens
        {
            get
            {
                return _folderTokens;
            }
        }

        private bool _isSSL;
        public bool IsSSL
        {
            get
            {
                return _isSSL;
            }
            set
            {
                if (_isSSL == value)
                {
                    return;
                }
                _isSSL = value;
                OnPropertyChanged("IsSSL");
                OnPropertyChanged("SSL");
            }
        }

        /// <summary>
        /// Initialised true when the profile has a non-empty cloud account ID; CollectProfileInfo
        /// keeps that ID only while this is true.
        /// </summary>
        public bool UseCloud
        {
            get { return _isCloud; }
            set
            {
                if (value == _isCloud)
                    return;
                _isCloud = value;
                OnPropertyChanged("UseCloud");
            }
        }

        private string _cloudAccoundId;
        public string CloudAccountId
        {
            get { return _cloudAccoundId; }
            set
            {
                if (value == _cloudAccoundId)
                    return;

                _cloudAccoundId = value;
                OnPropertyChanged("CloudAccountId");
            }
        }
        #endregion

        /// <summary>
        /// Kept to reach the shared RASession for browsing and logins, and to re-read the saved
        /// volume when the repository changes.
        /// </summary>
        private IProfileInfo _profile;
        private bool _profileCountChanged;

        /// <summary>
        /// Assigns backing fields rather than properties, so loading raises no per-field
        /// notifications and leaves _profileCountChanged false. For a new profile
        /// (OpenExistingProfile false) the defaults are DocName "%(FileName)", LfFolder "\\", an
        /// empty volume and a count of 1.
        /// </summary>
        public PropertiesTabViewModel(IProfileInfo profileInfo)
        {
            _profile = profileInfo;
            _server = profileInfo.LFServerName;
            _repository = profileInfo.RepositoryName;

            _isSSL = profileInfo.IsSSL;
            _isSSLStr = ConvertBoolToYesNo(_isSSL);

            // Example: a profile with UserName "" gives _isWindowsAuth true, so the next line
            // shows the Windows-auth label as the user name.
            _isWindowsAuth = String.IsNullOrEmpty(profileInfo.UserName);

            _userName = _isWindowsAuth ? Resource.WindowsAuth : profileInfo.UserName;

            _password = profileInfo.UserPassword;

            _cloudAccoundId = profileInfo.CloudAccountId;
            _docName = profileInfo.OpenExistingProfile ? profileInfo.DocumentName : "%(FileName)";

            _lfFolder = profileInfo.OpenExistingProfile ? profileInfo.LfFolder : "\\";

            _useAltFolder = profileInfo.UseAltFolder == FolderHandling.AlternateFolder;
            _lfAltFolder = profileInfo.LfAltFolder;
            InitialVolumeList(profileInfo);

            _profileCount = profileInfo.OpenExistingProfile ? profileInfo.ProfileCount : 1;
            _needValidation = false;

            _isCloud = !String.IsNullOrEmpty(profileInfo.CloudAccountId);

            _docNameTokens = new ObservableCollection<IATokenItem>();
            InitialDocNameTokens();

            _folderTokens = new ObservableCollection<IATokenItem>();
            InitialFolderTokens();
        }

        private string ConvertBoolToYesNo(bool value)
        {
            return value ? "Yes" : "No";
        }

        /// <summary>
        /// Refills AllVolumes with the placeholder followed by the repository's volumes, then fixes
        /// VolumeName. The saved name is matched case-insensitively and replaced by the
        /// repository's own spelling: saved "vol1" with a volume "VOL1" becomes "VOL1". Only the
        /// first match counts. A null volume list or no match resets VolumeName to "", which
        /// selects the placeholder.
        /// </summary>
        private void InitialVolumeList(IProfileInfo profileInfo)
        {
            _allVolumes = new ObservableCollection<LFVolumeModel>();
            _allVolumes.Add(new LFVolumeModel(DialogResources.ComboBox_Volume_Defalut, String.Empty));
            ICollection<LFVolumeModel> volumes = RepUtil.GetAllVolumes();
            // This always starts from the profile's saved volume, not the current selection, which
            // is why OnRepositoryChanged records VolumeName before calling here.
            _volumeName = profileInfo.OpenExistingProfile ? profileInfo.LfVolume : String.Empty;
            bool hasVolume = false;
            if (volumes != null)
            {
                foreach (LFVolumeModel item in volumes)
                {
                    if (!hasVolume && String.Compare(_volumeName, item.ValueName, true) == 0)
                    {
                        hasVolume = true;
                        _volumeName = item.ValueName;
                    }
                    _allVolumes.Add(item);
                }
            }
            if (!hasVolume)
            {
                _volumeName = "";
            }

            OnPropertyChanged("AllVolumes");
            OnPropertyChanged("VolumeName");
        }

        /// <summary>
        /// Builds four groups for document naming: global, file, entry and count tokens. The entry
        /// group gets an empty child list, and the file group has no Extension token, unlike the
        /// folder tree.
        /// </summary>
        private void InitialDocNameTokens()
        {
            // Clearing first lets the tree be rebuilt without duplicate groups.
            _docNameTokens.Clear();

            IATokenItem globalItem = new IATokenItem(Resource.TokenDisplayGlobalTokens, String.Empty);
            IATokenItem fileItem = new IATokenItem(Resource.TokenDisplayFileTokens, String.Empty);
            IATokenItem entryItem = new IATokenItem(Resource.TokenDisplayEntryTokens, String.Empty);
            IATokenItem countItem = new IATokenItem(Resource.TokenDisplayCountTokens, String.Empty);

            globalItem.Children = new List<IATokenItem>();
            globalItem.Children.Add(new IATokenItem(Token.Type.Count));
            globalItem.Children.Add(new IATokenItem(Token.Type.Date));
            globalItem.Children.Add(new IATokenItem(Token.Type.Time));
            globalItem.Children.Add(new IATokenItem(Token.Type.Username));
            _docNameTokens.Add(globalItem);

            fileItem.Children = new List<IATokenItem>();
            fileItem.Children.Add(new IATokenItem(Token.Type.Filename));
            fileItem.Children.Add(new IATokenItem(Token.Type.FileCreateDate));
            fileItem.Children.Add(new IATokenItem(Token.Type.FileModifiedDate));
            _docNameTokens.Add(fileItem);

            entryItem.Children = new List<IATokenItem>();
            _docNameTokens.Add(entryItem);

            countItem.Children = new List<IATokenItem>();
            countItem.Children.Add(new IATokenItem(Token.Type.PageCount));
            _docNameTokens.Add(countItem);

        }

        /// <summary>
        /// Builds the folder-path token tree. It is also called from OnRepositoryChanged because
        /// the field group depends on the current repository, and it clears first so a rebuild does
        /// not stack duplicates.
        /// </summary>
        private void InitialFolderTokens()
        {
            _folderTokens.Clear();

            IATokenItem globalItem = new IATokenItem(Resource.TokenDisplayGlobalTokens, String.Empty);
            IATokenItem fileItem = new IATokenItem(Resource.TokenDisplayFileTokens, String.Empty);
            IATokenItem countItem = new IATokenItem(Resource.TokenDisplayCountTokens, String.Empty);
            IATokenItem lfFieldItem = new IATokenItem(Resource.TokenDisplayFieldTokens, String.Empty);

            globalItem.Children = new List<IATokenItem>();
            globalItem.Children.Add(new IATokenItem(Token.Type.Count));
            globalItem.Children.Add(new IATokenItem(Token.Type.Date));
            globalItem.Children.Add(new IATokenItem(Token.Type.Time));
            globalItem.Children.Add(new IATokenItem(Token.Type.Username));
            _folderTokens.Add(globalItem);


            fileItem.Children = new List<IATokenItem>();
            fileItem.Children.Add(new IATokenItem(Token.Type.Filename));
            fileItem.Children.Add(new IATokenItem(Token.Type.Extension));
            fileItem.Children.Add(new IATokenItem(Token.Type.FileCreateDate));
            fileItem.Children.Add(new IATokenItem(Token.Type.FileModifiedDate));
            _folderTokens.Add(fileItem);

            countItem.Children = new List<IATokenItem>();
            countItem.Children.Add(new IATokenItem(Token.Type.PageCount));
            _folderTokens.Add(countItem);

            List<LFFieldModel> allFields = RepUtil.GetAllFields(false);
            // The field group is added only when the repository returns at least one field;
            // otherwise the tree has just three groups.
            if (allFields.Count > 0)
            {
                lfFieldItem.Children = new List<IATokenItem>();
                foreach (LFFieldModel item in allFields)
                {
                    // Each field token shows the bare field name while its value carries
                    // LfFieldPrefix, for example display "Invoice" with value LfFieldPrefix +
                    // "Invoice".
                    lfFieldItem.Children.Add(new IATokenItem(item.Name, LfFieldPrefix + item.Name));
                }
                _folderTokens.Add(lfFieldItem);
            }
        }

        public string HeaderTabTitle { get; set; }
        /// <summary>
        /// Reading this turns validation on for good, then raises notifications for the four bound
        /// fields so the view re-queries the indexer and shows markers. The final check passes the
        /// empty name, which runs every rule including CloudAccountId, and returns true only when
        /// no message comes back.
        /// </summary>
        public bool IsValid
        {
            get
            {
                _needValidation = true;
                OnPropertyChanged("Server");
                OnPropertyChanged("Repository");
                OnPropertyChanged("UserName");
                OnPropertyChanged("DocName");
                return this[String.Empty] == null;
            }
        }
        public Window Owner { get; set; }

        /// <summary>
        /// Copies the tab's values into the profile. The cloud account ID is blanked when cloud is
        /// off, and both credentials are blanked under Windows authentication so the display label
        /// is never saved as a user name.
        /// </summary>
        public void CollectProfileInfo(IProfileInfo profileInfo)
        {
            if (UseCloud)
            {
                profileInfo.CloudAccountId = CloudAccountId;
            }
            else
            {
                profileInfo.CloudAccountId = "";
            }

            profileInfo.LFServerName = Server;
            profileInfo.RepositoryName = Repository;

            profileInfo.IsSSL = IsSSL;

            if (IsWindowsAuth == false)
            {
                profileInfo.UserName = UserName;
                profileInfo.UserPassword = Password;
            }
            else
            {
                profileInfo.UserName = String.Empty;
                profileInfo.UserPassword = String.Empty;
            }
            profileInfo.DocumentName = DocName;
            profileInfo.LfFolder = LfFolder;
            profileInfo.UseAltFolder = UseAltFolder ? FolderHandling.AlternateFolder : FolderHandling.CreateIfNotExist;
            profileInfo.LfAltFolder = LfAltFolder;
            profileInfo.LfVolume = VolumeName;
            profileInfo.ProfileCount = TokenCount;
            // Tells the profile whether TokenCount was edited since the tab was created.
            profileInfo.ProfileCountChanged = _profileCountChanged;
        }

        /// <summary>
        /// Saves the current selection, rebuilds the list (which resets VolumeName from the
        /// profile), then restores the saved selection only if the new list holds an exact,
        /// case-sensitive value name match; otherwise the placeholder is selected. For example,
        /// "Vol1" is kept when the new repository has "Vol1" but cleared when it only has "VOL1".
        /// The folder tokens are rebuilt because their field group comes from the repository;
        /// document tokens are left as they are.
        /// </summary>
        public void OnRepositoryChanged()
        {
            string currentVolumeName = VolumeName;
            InitialVolumeList(_profile);
            bool find = false;
            foreach (LFVolumeModel itemVolume in _allVolumes)
            {
                if (itemVolume.ValueName == currentVolumeName)
                {
                    find = true;
                    VolumeName = currentVolumeName;
                    break;
                }
            }
            if (!find)
            {
                VolumeName = "";
            }
            InitialFolderTokens();
        }

        #region IDataErrorInfo members

        /// <summary>
        /// WPF queries this for each bound property; the empty string asks for all rules, as
        /// IsValid does. Only the first failing message is returned, checked in the order Server,
        /// Repository, UserName, CloudAccountId, DocName.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                return Validate(propertyName);
            }
        }
        /// <summary>
        /// Always null; whole-object errors are reported through the indexer with an empty property
        /// name.
        /// </summary>
        public string Error
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Returns null before validation is enabled and for any property name without a rule, such
        /// as "LfFolder".
        /// </summary>
        private string Validate(string propertyName)
        {
            if (!_needValidation)
            {
                return null;
            }

            if (propertyName == "Server" || propertyName == String.Empty)
            {
                if (String.IsNullOrEmpty(_server))
                    return Resource.MustSpecifyLoginInfo;
            }
            if (propertyName == "Repository" || propertyName == String.Empty)
            {
                if (String.IsNullOrEmpty(_repository))
                {
                    return Resource.MustSpecifyLoginInfo;
                }
            }
            // Outside cloud mode a user name is needed only without Windows authentication. In
            // cloud mode it is needed regardless of that flag: for example cloud on, IsWindowsAuth
            // false and UserName "" returns MustSpecifyLoginInfo.
            if (propertyName == "UserName" || propertyName == String.Empty)
            {
                if (!_isCloud)
                {
                    if (_isWindowsAuth == false && String.IsNullOrEmpty(_userName))
                    {
                        return Resource.MustSpecifyLoginInfo;
                    }
                }
                else
                {
                    if (String.IsNullOrEmpty(_userName))
                    {
                        return Resource.MustSpecifyLoginInfo;
                    }
                }
            }
            if (propertyName == "CloudAccountId" || propertyName == String.Empty)
            {
                if (_isCloud && String.IsNullOrEmpty(_cloudAccoundId))
                {
                    return Resource.MustSpecifyLoginInfo;
                }
            }

            if (propertyName == "DocName" || propertyName == String.Empty)
            {
                if (String.IsNullOrEmpty(_docName))
                    return Resource.MustSpecifyNamingConvention;
            }
            return null;
        }
        #endregion

        #region Browse Obnevio folder

        /// <summary>
        /// Read from resources once, when the type is first used, and prefixed to every field token
        /// value.
        /// </summary>
        private static readonly string LfFieldPrefix = Resource.STR_LFField_Prefix;
        /// <summary>
        /// Turns the stored repository-relative folder into a repository-prefixed path for the
        /// browser and strips the prefix from the chosen path. An empty result means the dialog was
        /// cancelled, and LfFolder is left unchanged.
        /// </summary>
        void BrowseLf()
        {
            string lfFolder = FormatFullPath(LfFolder);
            var browsePath = GetLFFolderPath(lfFolder);
            if (!String.IsNullOrEmpty(browsePath))
            {
                LfFolder = TrimRepositoryFromLFPath(browsePath);
            }
        }
        /// <summary>
        /// Same round trip as BrowseLf, applied to the alternate folder.
        /// </summary>
        void BrowseAltLf()
        {
            string lfFolder = FormatFullPath(LfAltFolder);
            var browsePath = GetLFFolderPath(lfFolder);
            if (!String.IsNullOrEmpty(browsePath))
            {
                LfAltFolder = TrimRepositoryFromLFPath(browsePath);
            }
        }

        /// <summary>
        /// The order of steps matters. The current token display value is first stored through the
        /// old session, before any logout. The login dialog is prefilled with the current settings,
        /// passing an empty user name under Windows authentication so the label is not used as a
        /// login. On OK the old session is logged out if connected and cleared, the dialog's
        /// results and new session are copied in, RepositoryChanged is raised, and the token
        /// display value is read back from the new session. On cancel only the first step has taken
        /// effect.
        /// </summary>
        void ChangeRepository()
        {
            UserAttributesUtil.SetMetadataTokenParsed(TokenPicker.DisplayTokenValue, _profile.RASession);

            string strUsername = String.Empty;
            if (this.IsWindowsAuth == false)
            {
                strUsername = this.UserName;
            }

            LoginDlg loginDlg = new LoginDlg(this.UseCloud, this.CloudAccountId, this.Server, this.Repository, this.IsSSL, this.IsWindowsAuth, strUsername);

            if (loginDlg.ShowDialog(Owner.GetWin32Window()) == DialogResult.OK)
            {
                if (_profile.RASession != null)
                {
                    Session session = _profile.RASession;
                    if (session.IsConnected)
                    {
                        session.LogOut();
                    }

                    _profile.RASession = null;
                }

                this.UseCloud = loginDlg.bUseCloud;
                this.CloudAccountId = loginDlg.strCloudAccountId;
                this.Server = loginDlg.strServer;
                this.Repository = loginDlg.strRepository;
                this.IsSSL = loginDlg.bUseSSL;
                // Kept in step by hand because the IsSSL setter does not update the display text.
                this.SSL = ConvertBoolToYesNo(this.IsSSL);
                this.IsWindowsAuth = loginDlg.bWindowsAuthentication;
                // Shows the Windows-auth label instead of a name, matching how the constructor
                // treats Windows authentication.
                this.UserName = this.IsWindowsAuth == true ? Resource.WindowsAuth : loginDlg.strUsername;
                this.Password = loginDlg.strPassword;
                _profile.RASession = loginDlg.IASession;
                _profile.CloudHost = loginDlg.CloudHost;

                if (RepositoryChanged != null)
                {
                    RepositoryChanged(this, new EventArgs());
                }

                TokenPicker.DisplayTokenValue = UserAttributesUtil.GetMetadataTokenParsed(_profile.RASession);
            }

        }

        /// <summary>
        /// Returns the chosen folder's full path on OK, or an empty string on cancel, which callers
        /// read as "no change". The session is copied into a local before the dialog opens, so
        /// every listing request uses the session that was current then. The dialog is disposed
        /// when the method returns.
        /// </summary>
        string GetLFFolderPath(string initialPath)
        {
            Session obnevioSession = _profile.RASession;

            using (LFFolderBrowserDialog dlg = new LFFolderBrowserDialog(ObnevioPath.GetByFullPath(initialPath.Trim())))
            {
                // The dialog calls this with a folder ID to get that folder's child entries, which
                // GetFolderListing reads through the captured session.
                dlg.GetSubEntriesHandler += new LFFolderBrowserDialog.GetSubEntries(delegate (int folderId)
                {
                    return GetFolderListing(folderId, obnevioSession);
                });

                if (dlg.ShowDialog(Owner.GetWin32Window()) == DialogResult.OK)
                {
                    return dlg.SelectedFolder.FullPath;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Lists the child folders of one folder, with shortcuts included, sorted by name
        /// ascending. Each row becomes an entry item tagged with the session's repository name. The
        /// folder info and the listing are both disposed before the list is returned.
        /// </summary>
        ICollection<ObnevioEntryItem> GetFolderListing(int entryId, Session session)
        {
            List<ObnevioEntryItem> subItems = new List<ObnevioEntryItem>();

            using (FolderInfo folder = Folder.GetFolderInfo(entryId, session))
            {
                string repositoryName = session.Repository.Name;

                EntryListingSettings settings = new EntryListingSettings();
                settings.AddColumn(SystemColumn.Id);
                settings.AddColumn(SystemColumn.ParentPath);
                settings.AddColumn(SystemColumn.Name);
                settings.AddColumn(SystemColumn.Flags);
                settings.AddColumn(SystemColumn.EntryFlags);
                settings.AddColumn(SystemColumn.CreateTime);
                settings.AddColumn(SystemColumn.LinkType);
                settings.AddColumn(SystemColumn.CreateUserId);
                settings.AddColumn(SystemColumn.TemplateId);
                settings.AddColumn(SystemColumn.CreateUserName);
                settings.AddColumn(SystemColumn.TemplateName);
                settings.AddColumn(SystemColumn.ModifyTime);
                settings.AddColumn(SystemColumn.AllowsSubEntries);
                settings.SetSortColumn(SystemColumn.Name, SortDirection.Ascending);
                settings.EntryFilter = EntryTypeFilter.Folder;
                settings.IncludeShortcuts = true;

                using (FolderListing listing = folder.OpenFolderListing(settings, 300))
                {
                    // Listing rows are numbered from 1 to RowCount inclusive.
                    for (int i = 1; i <= listing.RowCount; ++i)
                    {
                        int itemId = (int)listing.GetDatum(i, SystemColumn.Id);
                        string parentPath = listing.GetDatumAsString(i, SystemColumn.ParentPath);
                        string name = listing.GetDatumAsString(i, SystemColumn.Name);
                        // Avoids a doubled separator under the root: parent "\\" with name "Scans"
                        // gives "\\Scans", while parent "\\Inbox" gives "\\Inbox\\Scans".
                        string repNameAndPath = (parentPath == "\\") ? parentPath + name : parentPath + "\\" + name;

                        EntryType type = (EntryType)listing.GetDatum(i, SystemColumn.EntryType);
                        bool adhocQueryFolder = (((int)listing.GetDatum(i, SystemColumn.Flags) & 0x40) != 0);
                        bool containUnkownResource, isFolderShortcut, isDocShortcut;

                        // Shortcuts are marked with containUnkownResource, and their folder flags
                        // come from the EntryFlags column; other entries take those flags from
                        // their own entry type.
                        if (type == EntryType.Shortcut)
                        {
                            containUnkownResource = true;
                            EntryType itemType = (EntryType)listing.GetDatum(i, SystemColumn.EntryFlags);
                            isFolderShortcut = (itemType == EntryType.Folder || itemType == EntryType.SmartFolder);
                            isDocShortcut = (itemType == EntryType.SmartFolder);
                        }
                        else
                        {
                            containUnkownResource = false;
                            isFolderShortcut = (type == EntryType.Folder || type == EntryType.SmartFolder);
                            isDocShortcut = (type == EntryType.SmartFolder);
                        }

                        // A template ID that is null or not an int is stored as 0.
                        object objectTemplate = listing.GetDatum(i, SystemColumn.TemplateId);
                        int templateId = 0;
                        if (objectTemplate != null && objectTemplate is int)
                        {
                            templateId = (int)objectTemplate;
                        }

                        string templateName = listing.GetDatumAsString(i, SystemColumn.TemplateName);
                        string linkName = listing.GetDatumAsString(i, SystemColumn.LinkType);
                        string createUserName = listing.GetDatumAsString(i, SystemColumn.CreateUserName);

                        // The creator ID may come back as uint or int. A uint is cast without an
                        // overflow check, so 4294967295 becomes -1. Null or any other type gives
                        // 0.
                        object createUserId = listing.GetDatum(i, SystemColumn.CreateUserId);
                        int createUserIdInt = 0;
                        if (createUserId != null)
                        {
                            if(createUserId is uint)
                            {
                                createUserIdInt = (int)(uint)createUserId;
                            }else if(createUserId is int)
                            {
                                createUserIdInt = (int)createUserId;
                            }                            
                        }

                        subItems.Add(new ObnevioEntryItem(repositoryName, itemId, name, repNameAndPath,
                            templateName, linkName, false, false,
                            containUnkownResource, isFolderShortcut, isDocShortcut, adhocQueryFolder, createUserIdInt, templateId, createUserName));
                    }
                }
            }

            return subItems;
        }

        /// <summary>
        /// Prefixes the repository name. An empty path gives "Repo\\", "Docs" gives "Repo\\Docs",
        /// "\\Docs" gives "Repo\\Docs", and a path already starting with "Repo\\" (matched
        /// case-sensitively) is returned unchanged.
        /// </summary>
        private string FormatFullPath(string originPath)
        {
            string repName = this.Repository;
            if (String.IsNullOrEmpty(originPath))
                return string.Format("{0}\\", repName);
            else if (originPath.StartsWith(repName + "\\"))
                return originPath;
            else if (!originPath.StartsWith("\\"))
                return string.Format("{0}\\{1}", repName, originPath);
            else
                return string.Format("{0}{1}", repName, originPath);
        }

        /// <summary>
        /// The reverse of FormatFullPath. The repository prefix is removed case-insensitively and a
        /// leading backslash is ensured: "repo\\Docs" with repository "Repo" gives "\\Docs", and
        /// "Docs" gives "\\Docs".
        /// </summary>
        private string TrimRepositoryFromLFPath(string path)
        {
            string repName = this.Repository;
            if (path.StartsWith(repName + "\\", StringComparison.InvariantCultureIgnoreCase))
            {
                path = path.Substring(repName.Length);
            }

            if (!path.StartsWith("\\"))
            {
                path = string.Format("\\{0}", path);
            }

            return path;
        }

        #endregion
    }
}
