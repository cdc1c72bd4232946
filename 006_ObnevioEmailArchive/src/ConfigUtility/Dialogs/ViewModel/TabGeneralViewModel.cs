/*
 * Exposes one import profile's general settings to the General tab, reading and writing the
 * profile held by IProfileInfo on every access, so the tab keeps no copy of its own. Protocol and
 * ImapAuthType also raise IsImap and IsOffice365, which are derived from them. The connection test
 * lists the mailbox's folders on a pool thread and publishes them as Mailboxes and TestResult.
 * Editing the repository runs the log-in dialog and, on OK, replaces the profile's repository
 * settings and hands the new session to RepoInfoProvider. Validation through IDataErrorInfo stays
 * silent until IsValid is first read, and for IMAP profiles it also sets the profile's address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Obnevio.EmailArchive.ConfigUtility.Commands;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.View;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;
using Obnevio.EmailArchive.ConfigUtility.Utils;
using Obnevio.EmailArchive.ConfigUtility.Wpf;
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils.ZalteNia;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    /// <summary>
    /// The General tab: the profile's name and state, its protocol (SMTP address, or the IMAP
    /// mailbox and its folders) and the repository it imports into. Every setter writes straight
    /// into the profile.
    /// </summary>
    public class TabGeneralViewModel : EANotifyPropertyChangedBase, ITabViewModel, IDataErrorInfo
    {
        private readonly IProfileInfo _profileInfo;
        /// <summary>
        /// Starts false, so the indexer reports no errors while fields are first filled in; IsValid
        /// sets it, and nothing here clears it again.
        /// </summary>
        private bool _validationTurnedOn;
        private WizardCommand _editRepositoryCommand;
        private WizardCommand _testConnectionCommand;
        private string _testResult;

        public TabGeneralViewModel(IProfileInfo profileInfo, IProfilesInfo profilesInfo)
        {
            _profileInfo = profileInfo;
        }

        private ImportProfile Profile
        {
            get { return _profileInfo.Profile; }
        }

        /// <summary>
        /// The IMAP settings are read and written through this even for an SMTP profile, so
        /// switching the protocol back and forth keeps the values already typed.
        /// </summary>
        private ImapServerSettingsDef Imap
        {
            get { return Profile.ImapServerSettings; }
        }

        public string HeaderTabTitle { get; set; }

        public Window Owner { get; set; }

        /// <summary>
        /// The Google OAuth connection authorized in this tab; Google sign-in is not offered, so it
        /// stays null.
        /// </summary>
        public OAuthConnection CurrentConnection { get; private set; }

        public List<ProtocolTypeOption> Protocols { get; } = new List<ProtocolTypeOption>
        {
            new ProtocolTypeOption(EmailProtocol.IMAP),
            new ProtocolTypeOption(EmailProtocol.SMTP),
        };

        public List<IMAPAuthTypeOption> AuthTypes { get; } = new List<IMAPAuthTypeOption>
        {
            new IMAPAuthTypeOption(ImapAuthType.BasicAuth),
            new IMAPAuthTypeOption(ImapAuthType.Office365OAuth2),
        };

        public string ID
        {
            get { return Profile.ID; }
            set { Profile.ID = value; OnPropertyChanged(nameof(ID)); }
        }

        public bool Disabled
        {
            get { return Profile.Disabled; }
            set { Profile.Disabled = value; OnPropertyChanged(nameof(Disabled)); }
        }

        /// <summary>
        /// The container adds or removes the import rules tab when this changes.
        /// </summary>
        public EmailProtocol Protocol
        {
            get { return Profile.EmailServerSettings.Protocol; }
            set
            {
                Profile.EmailServerSettings.Protocol = value;
                OnPropertyChanged(nameof(Protocol));
                // IsImap has no setter and is derived from Protocol, so its bindings refresh only
                // because of this call.
                OnPropertyChanged(nameof(IsImap));
            }
        }

        public bool IsImap
        {
            get { return Protocol == EmailProtocol.IMAP; }
        }

        public string Address
        {
            get { return Profile.Address; }
            set { Profile.Address = value; OnPropertyChanged(nameof(Address)); }
        }

        /// <summary>
        /// Stored by member name; an unset type reads as basic authentication.
        /// </summary>
        public ImapAuthType ImapAuthType
        {
            // The stored text is parsed by member name: "Office365OAuth2" gives that member, while
            // null or text naming no member falls back to BasicAuth instead of throwing.
            get { return Enum.TryParse(Imap.ImapAuthType, out ImapAuthType type) ? type : ImapAuthType.BasicAuth; }
            set
            {
                // Written as the member name, so Office365OAuth2 is stored as "Office365OAuth2",
                // which the getter parses back.
                Imap.ImapAuthType = value.ToString();
                OnPropertyChanged(nameof(ImapAuthType));
                OnPropertyChanged(nameof(IsOffice365));
            }
        }

        public bool IsOffice365
        {
            get { return ImapAuthType == ImapAuthType.Office365OAuth2; }
        }

        public string ImapServer
        {
            get { return Imap.Server; }
            set { Imap.Server = value; OnPropertyChanged(nameof(ImapServer)); }
        }

        public int ImapPort
        {
            get { return Imap.Port; }
            // No range check is made here; once validation is on, Validation rejects values
            // outside 1 to 65535.
            set { Imap.Port = value; OnPropertyChanged(nameof(ImapPort)); }
        }

        public bool ImapUseSSL
        {
            get { return Imap.UseSSL; }
            set { Imap.UseSSL = value; OnPropertyChanged(nameof(ImapUseSSL)); }
        }

        public string ImapUser
        {
            get { return Imap.User; }
            set { Imap.User = value; OnPropertyChanged(nameof(ImapUser)); }
        }

        /// <summary>
        /// Sealed by the view before it arrives here.
        /// </summary>
        public string ImapRawPassword
        {
            get { return Imap.RawPassword; }
            set { Imap.RawPassword = value; OnPropertyChanged(nameof(ImapRawPassword)); }
        }

        public string ImapClientId
        {
            get { return Imap.ClientId; }
            set { Imap.ClientId = value; OnPropertyChanged(nameof(ImapClientId)); }
        }

        /// <summary>
        /// Sealed by the view before it arrives here.
        /// </summary>
        public string ImapRawClientSecret
        {
            get { return Imap.RawClientSecret; }
            set { Imap.RawClientSecret = value; OnPropertyChanged(nameof(ImapRawClientSecret)); }
        }

        public string ImapTenantId
        {
            get { return Imap.TenantId; }
            set { Imap.TenantId = value; OnPropertyChanged(nameof(ImapTenantId)); }
        }

        public string ImapSharedMailbox
        {
            get { return Imap.SharedMailbox; }
            set { Imap.SharedMailbox = value; OnPropertyChanged(nameof(ImapSharedMailbox)); }
        }

        public long PollingInterval
        {
            get { return Imap.PollingInterval; }
            set { Imap.PollingInterval = value; OnPropertyChanged(nameof(PollingInterval)); }
        }

        public string MonitorFolder
        {
            get { return Imap.MonitorFolder; }
            set { Imap.MonitorFolder = value; OnPropertyChanged(nameof(MonitorFolder)); }
        }

        public string WorkingFolder
        {
            get { return Imap.WorkingFolder; }
            set { Imap.WorkingFolder = value; OnPropertyChanged(nameof(WorkingFolder)); }
        }

        public bool DeletePermanently
        {
            get { return Imap.DeletePermanently; }
            set { Imap.DeletePermanently = value; OnPropertyChanged(nameof(DeletePermanently)); }
        }

        public string ProcessedFolder
        {
            get { return Imap.ProcessedFolder; }
            set { Imap.ProcessedFolder = value; OnPropertyChanged(nameof(ProcessedFolder)); }
        }

        public string ErrorFolder
        {
            get { return Imap.ErrorFolder; }
            set { Imap.ErrorFolder = value; OnPropertyChanged(nameof(ErrorFolder)); }
        }

        /// <summary>
        /// The mailbox's folders found by the last connection test, offered for the folder boxes.
        /// </summary>
        public List<string> Mailboxes { get; private set; } = new List<string>();

        /// <summary>
        /// What the last connection test found: connecting, connected or failed.
        /// </summary>
        public string TestResult
        {
            get { return _testResult; }
            private set { _testResult = value; OnPropertyChanged(nameof(TestResult)); }
        }

        /// <summary>
        /// Connects to the mailbox with the settings given and lists its folders.
        /// </summary>
        public ICommand TestConnectionCommand
        {
            get { return _testConnectionCommand ?? (_testConnectionCommand = new WizardCommand(TestConnection)); }
        }

        /// <summary>
        /// async void lets the command start it; every exception from the awaited work lands in the
        /// catch below. After the await, the code resumes on the captured synchronization context,
        /// the UI thread under WPF, where the property changes are raised.
        /// </summary>
        private async void TestConnection()
        {
            TestResult = Resources.TabGeneral_Label_Connecting;
            try
            {
                // The whole list is replaced, so PropertyChanged must be raised by hand; a failure
                // leaves the previous Mailboxes in place.
                Mailboxes = await Task.Run(() => ListMailboxes());
                OnPropertyChanged(nameof(Mailboxes));
                TestResult = Resources.TabGeneral_Label_Sucessfully_Connected;
            }
            catch (Exception)
            {
                TestResult = Resources.TabGeneral_Label_Failed_Connection;
            }
        }

        /// <summary>
        /// Office 365 through Graph with the client secret; otherwise IMAP with the password, both
        /// sealed as the view stores them.
        /// </summary>
        private List<string> ListMailboxes()
        {
            if (IsOffice365)
            {
                // .Result blocks this pool thread until the call ends; a failure comes out wrapped
                // in an AggregateException, which the catch in TestConnection turns into the
                // failed message.
                return new Office365OAuthUtil(ImapUser, ImapClientId, ImapTenantId).ListMailboxes(ImapRawClientSecret).Result;
            }
            // The stored password is decrypted only for this connection, and the folder names are
            // copied with ToList before the using block disposes the client.
            using (var client = new S22.Imap.ImapClient(ImapServer, ImapPort, Imap.UserQualifiedBySharedMailbox(), new MessageSealerWrapper().SafeDecryptText(ImapRawPassword), S22.Imap.AuthMethod.Login, ImapUseSSL))
            {
                return client.ListMailboxes().ToList();
            }
        }

        /// <summary>
        /// The repository shown: server and repository, or the cloud account.
        /// </summary>
        public string ServerName
        {
            // For a cloud repository the account id stands in for the server, so Validation can
            // treat an empty value as no repository configured in either case.
            get { return Profile.RepositorySettings.IsCloud ? Profile.RepositorySettings.CloudAccountId : Profile.RepositorySettings.Server; }
        }

        public string RepositoryName
        {
            get { return Profile.RepositorySettings.Repository; }
        }

        public string RepositoryUser
        {
            get { return Profile.RepositorySettings.IsCloud ? Profile.RepositorySettings.CloudUsername : Profile.RepositorySettings.UserName; }
        }

        /// <summary>
        /// Logs in to another repository (or again) and keeps its settings for the profile.
        /// </summary>
        public ICommand EditRepositoryCommand
        {
            get { return _editRepositoryCommand ?? (_editRepositoryCommand = new WizardCommand(EditRepository)); }
        }

        private void EditRepository()
        {
            var login = new EADialogLoginViewModel();
            // Any result but true, whether closed or cancelled, returns with the profile
            // unchanged.
            if (new EADialogLogin(login) { Owner = Owner }.ShowDialog() != true)
            {
                return;
            }
            // The settings are replaced as a whole; with Windows authentication the user name and
            // password are stored as empty strings, and the cloud fields stay unset for a server
            // log-in.
            Profile.RepositorySettings = login.IsCloud
                ? new RepositorySettingsDef { IsCloud = true, CloudAccountId = login.CloudAccountId, CloudUsername = login.CloudUsername, CloudRawPassword = login.CloudRawPassword }
                : new RepositorySettingsDef { Server = login.LFServer, Repository = login.Repository, UseSSL = login.UseSSL, UserName = login.IsWindowsAuth ? "" : login.User, RawPassword = login.IsWindowsAuth ? "" : login.RawPassword };
            // Runs after the settings change, so the provider's session matches them; the shown
            // ServerName, RepositoryName and RepositoryUser refresh only when OnRepositoryChanged
            // is called.
            _profileInfo.RepoInfoProvider.UpdateSession(login.LfSession);
        }

        public void OnRepositoryChanged()
        {
            // These three properties have no setters, so this is the only way their bindings learn
            // of a new repository.
            OnPropertyChanged(nameof(ServerName));
            OnPropertyChanged(nameof(RepositoryName));
            OnPropertyChanged(nameof(RepositoryUser));
        }

        /// <summary>
        /// Turns validation on and makes the bound fields show their errors.
        /// </summary>
        public bool IsValid
        {
            get
            {
                _validationTurnedOn = true;
                // Raising each field makes its binding query the indexer again and show its error;
                // Address is raised even for IMAP profiles, where Validation reports no error for
                // it alone.
                foreach (var name in new[] { nameof(ID), nameof(Address), nameof(ImapServer), nameof(ImapPort), nameof(ImapUser), nameof(MonitorFolder), nameof(ServerName) })
                {
                    OnPropertyChanged(name);
                }
                // The empty name checks every field and yields only the first error found, so the
                // tab is valid exactly when this is null.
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
        /// The first error of the named field, or of every field for an empty name; IMAP fields
        /// count only for IMAP profiles and the address is typed only for SMTP ones.
        /// </summary>
        private string Validation(string propertyName)
        {
            // Until IsValid is read, every field reports no error.
            if (!_validationTurnedOn)
            {
                return null;
            }
            bool all = propertyName == string.Empty;
            if ((all || propertyName == nameof(ID)) && string.IsNullOrWhiteSpace(ID))
            {
                return Resources.Error_TabGeneral_Property_Empty;
            }
            // Checked before the protocol branch, so SMTP and IMAP profiles both need a
            // repository.
            if ((all || propertyName == nameof(ServerName)) && string.IsNullOrEmpty(ServerName))
            {
                return Resources.Error_TabGeneral_NoRepositoryConfigured;
            }
            if (!IsImap)
            {
                // SMTP profiles check only the address after the common checks; the IMAP fields
                // are skipped even when filled in.
                if (all || propertyName == nameof(Address))
                {
                    var address = Address;
                    // The parser takes the address by ref and may hand back changed text. That
                    // text goes straight into the profile, not through the Address setter, so no
                    // PropertyChanged is raised for it.
                    var error = MailAddressParser.ValidateMailAddress(ref address);
                    if (error != null)
                    {
                        return error;
                    }
                    Profile.Address = address;
                }
                return null;
            }
            // Ports run from 1 to 65535: 993 passes, while 0 or 70000 gives the port error.
            if ((all || propertyName == nameof(ImapPort)) && (ImapPort <= 0 || ImapPort > 65535))
            {
                return Resources.Error_Dialog_InvalidPort;
            }
            // The three emptiness checks share one message. Once none fails, the address line
            // below runs even when only a single field is being checked. For example, user U with
            // shared mailbox M gives M, and an empty or blank shared mailbox gives U.
            if (((all || propertyName == nameof(ImapServer)) && string.IsNullOrWhiteSpace(ImapServer))
                || ((all || propertyName == nameof(ImapUser)) && string.IsNullOrWhiteSpace(ImapUser))
                || ((all || propertyName == nameof(MonitorFolder)) && string.IsNullOrWhiteSpace(MonitorFolder)))
            {
                return Resources.Error_TabGeneral_Property_Empty;
            }
            // The service keys every profile by its address: an IMAP profile's is its mailbox.
            Profile.Address = string.IsNullOrWhiteSpace(ImapSharedMailbox) ? ImapUser : ImapSharedMailbox;
            return null;
        }
    }
}
