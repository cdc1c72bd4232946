/*
 * Backs the server options dialog by reading the configuration once in the constructor and writing
 * each bound edit straight into that object's Smtp and Cache sections. Setters raise change
 * notification only when the value really differs. Errors stay hidden until OK is pressed: IsValid
 * turns validation on, re-notifies the validated properties so the view asks the IDataErrorInfo
 * indexer again, and then checks everything through the empty property name. Only a valid dialog
 * saves the configuration and raises CloseRequested; Cancel raises the same event without saving.
 */
using Obnevio.EmailArchive.ConfigUtility.Commands;
using Obnevio.EmailArchive.ConfigUtility.Utils;
using Obnevio.EmailArchive.ConfigUtility.Wpf;
using Obnevio.EmailArchive.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Input;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    /// <remarks>
    /// Deals with <see cref="Configuration"/> which stores everything in the ServerOptionsDialog.xaml
    /// </remarks>
    internal class EADialogServerOptionsViewModel : EANotifyPropertyChangedBase, IDataErrorInfo
    {
        #region fields

        /// <summary>
        /// Configuration loaded in the constructor; every property reads and writes it in place,
        /// and OKAction passes this same object to SaveConfiguration.
        /// </summary>
        private Configuration _config;

        private MainWindowCommand _helpCommand;
        private MainWindowCommand _okCommand;
        private MainWindowCommand _cancelCommand;
        private MainWindowCommand _browserCommand;

        /// <summary>
        /// Stays false until the first OK press, so a freshly opened dialog shows no errors; it is
        /// never reset afterwards, so later edits are validated as they happen.
        /// </summary>
        private bool _validationTurnedOn;
        /// <summary>
        /// Set as a side effect of reading AllCertificates, or by the SelectedCertificate setter;
        /// until one of those runs it stays null, which Validation treats as no certificate chosen.
        /// </summary>
        private CertificateInfo _selectedCertificate;

        #endregion


        #region constructor

        public EADialogServerOptionsViewModel()
        {
            _config = ConfigProvider.GetConfiguration();
            _validationTurnedOn = false;
        }

        #endregion

        #region properties

        /// <summary>
        /// True: secure connection is required 
        /// </summary>
        public bool RequiredTLS
        {
            get { return _config.Smtp.RequireSecure; }
            set
            {
                if (_config.Smtp.RequireSecure != value)
                {
                    _config.Smtp.RequireSecure = value;
                    OnPropertyChanged(nameof(RequiredTLS));
                }
            }
        }

        /// <summary>
        /// Require the server to validate a client certificate
        /// </summary>
        public bool ClientCertificateRequired
        {
            get { return _config.Smtp.Secure.ClientCertificateRequired; }
            set
            {
                if (_config.Smtp.Secure.ClientCertificateRequired != value)
                {
                    _config.Smtp.Secure.ClientCertificateRequired = value;
                    OnPropertyChanged(nameof(ClientCertificateRequired));
                }
            }
        }

        /// <summary>
        /// All certificates available on the current machine
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<CertificateInfo> AllCertificates
        {
            // Each read opens the local machine's personal store and builds a fresh list, so the
            // CertificateInfo objects differ between reads. While building it, the entry whose
            // thumbprint equals the saved one becomes the selection without a change notification;
            // if several match, the last one wins.
            get
            {
                var allCertificates = new System.Collections.ObjectModel.ObservableCollection<CertificateInfo>();
                X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.OpenExistingOnly);
                foreach (X509Certificate2 cert in store.Certificates)
                {
                    CertificateInfo certInfo = new CertificateInfo
                    {
                        Name = GetCertificateDisplayName(cert),
                        Thumbprint = cert.Thumbprint
                    };
                    allCertificates.Add(certInfo);

                    if (certInfo.Thumbprint == _config.Smtp.Secure.CertificateThumbprint)
                    {
                        _selectedCertificate = certInfo;
                    }
                }
                return allCertificates;
            }
        }

        /// <summary>
        /// Get the display name of a certificate
        /// Priority: FriendlyName > Subject > Thumbprint
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        private string GetCertificateDisplayName(X509Certificate2 cert)
        {
            // An empty FriendlyName counts as missing just like null, so the Subject is tried
            // next.
            if (!string.IsNullOrEmpty(cert.FriendlyName))
            {             
                // Use Friendly Name
                return cert.FriendlyName;
            }
            else if (!string.IsNullOrEmpty(cert.Subject))
            {
                // Use the Subject if it is available
                return cert.Subject;
            }
            else
            {
                // Fallback to Thumbprint if both are unavailable
                return cert.Thumbprint;
            }
        }

        /// <summary>
        /// The certificate used for secure connections
        /// </summary>
        public CertificateInfo SelectedCertificate
        {
            get { return _selectedCertificate; }
            set
            {
                // Compares references; because AllCertificates creates new objects on every read,
                // an equal-looking item from an older list still counts as a change.
                if (_selectedCertificate == value)
                {
                    return;
                }
                _selectedCertificate = value;
                // The thumbprint goes into the configuration at once, so the choice is part of
                // what OKAction saves.
                _config.Smtp.Secure.CertificateThumbprint = _selectedCertificate.Thumbprint;
                OnPropertyChanged(nameof(SelectedCertificate));
            }
        }

        /// <summary>
        /// Requires certificate validation for incoming client connections
        /// </summary>
        public bool CheckClientCertificate
        {
            get { return _config.Smtp.Secure.CheckClientCertificate; }
            set
            {
                if (_config.Smtp.Secure.CheckClientCertificate != value)
                {
                    _config.Smtp.Secure.CheckClientCertificate = value;
                    OnPropertyChanged(nameof(CheckClientCertificate));
                }
            }
        }

        public string Port
        {
            // The port is kept as an int in the configuration and shown to the view as text.
            get { return _config.Smtp.Port.ToString(); }
            set
            {
                int port;
                // Text that is not an integer is ignored: the configuration keeps the previous
                // port and no notification is raised. A parsed value is stored without a range
                // check, so "70000" is kept and only rejected later by Validation.
                if (int.TryParse(value, out port))
                {
                    if (_config.Smtp.Port != port)
                    {
                        _config.Smtp.Port = port;
                        OnPropertyChanged(nameof(Port));
                    }
                }
            }
        }

        #endregion properties

        #region actions

        public ICommand HelpCommand
        {
            get
            {
                // Each command is created on first access and reused afterwards.
                if (_helpCommand == null)
                {
                    _helpCommand = new MainWindowCommand(() => Help());
                }
                return _helpCommand;
            }
        }

        public ICommand OKCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new MainWindowCommand(() => OKAction());
                }
                return _okCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new MainWindowCommand(() => Cancel());
                }
                return _cancelCommand;
            }
        }

        public ICommand BrowserCommand
        {
            get
            {
                if (_browserCommand == null)
                {
                    _browserCommand = new MainWindowCommand(() => BrowseAction());
                }
                return _browserCommand;
            }
        }

        #endregion actions

        #region methods

        /// <summary>
        /// Redirects to a related online help page
        /// </summary>
        private void Help()
        {
            OnlineHelpUtil.OpenHelp(OnlineHelpPage.DialogServerConfiguration);
        }

        /// <summary>
        /// Save changes to the configuration file and close the dialog if all data on the dialog are valid
        /// </summary>
        private void OKAction()
        {
            // Nothing is saved or closed while any check fails; the errors then show because
            // IsValid has switched validation on.
            if (IsValid())
            {
                ConfigProvider.SaveConfiguration(_config);
                RequestClose();
            }
        }

        /// <summary>
        /// Validates all data on the dialog
        /// </summary>
        /// <returns></returns>
        private bool IsValid()
        {
            // Validation must be on before the notifications below, or the view would query the
            // indexer and still get no errors.
            _validationTurnedOn = true;
            // Raising PropertyChanged for both validated properties makes bound controls read
            // their IDataErrorInfo error again and display it.
            OnPropertyChanged(nameof(SelectedCertificate));
            OnPropertyChanged("Port");
            // The empty name runs both checks in Validation, so null here means no error anywhere.
            return this[string.Empty] == null;
        }

        /// <summary>
        /// Close the dialog
        /// </summary>
        private void Cancel() => RequestClose();

        /// <summary>
        /// Prompts a dialog that allows user to browse through folders 
        /// in the local computer to select the cache location
        /// </summary>
        private void BrowseAction()
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialogEx = new System.Windows.Forms.FolderBrowserDialog();
            // The folder dialog starts at the current cache location; a chosen folder is written
            // straight into the configuration without change notification and is stored only when
            // OK saves it.
            folderBrowserDialogEx.SelectedPath = _config.Cache.Location;
            folderBrowserDialogEx.Description = LocalResources.Resources.ServerOptionsDialog_Label_Cache_Location;
            if (folderBrowserDialogEx.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _config.Cache.Location = folderBrowserDialogEx.SelectedPath;
            }
        }

        /// <summary>
        /// Request to close the view
        /// </summary>
        private void RequestClose()
        {
            // Does nothing when no one has subscribed to CloseRequested.
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Subscribe to close requested events from the ViewModel
        /// </summary>
        public event EventHandler CloseRequested;

        #endregion Methods

        #region interface IDataErrorInfo
        public string Error
        {
            // No object-level error is reported; all errors come through the indexer.
            get { return null; }
        }
        public string this[string propertyName]
        {
            get
            {
                return Validation(propertyName);
            }
        }
        #endregion interface IDataErrorInfo

        #region validation 

        /// <summary>
        /// Checks if the certificate selection and the port number are valid
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private string Validation(string propertyName)
        {
            // Before the first OK press every property is reported valid.
            if (!_validationTurnedOn)
            {
                return null;
            }
            // A certificate is required only when RequiredTLS is on; with TLS off a missing
            // certificate is accepted. This check runs first, so when both are wrong only the
            // certificate message is returned.
            if (propertyName == "CertificateThumbprint" || propertyName == nameof(SelectedCertificate) || propertyName == "")
            {
                if (RequiredTLS && _selectedCertificate == null)
                {
                    return LocalResources.Resources.Error_Dialog_MustSpecifyThumbprint;
                }
            }
            if (propertyName == "Port" || propertyName == "")
            {
                // Port is produced from an int, so parsing succeeds here; only 1 to 65535 passes,
                // so 0 or 70000 gives the invalid-port message.
                if (int.TryParse(Port, out int port))
                {
                    if (port <= 0 || port > 65535)
                    {
                        return LocalResources.Resources.Error_Dialog_InvalidPort;
                    }
                }
            }
            return null;
        }
        #endregion validation
    }

    /// <summary>
    /// Display entry for one store certificate: Name comes from GetCertificateDisplayName, and
    /// Thumbprint is what SelectedCertificate writes into the configuration.
    /// </summary>
    public class CertificateInfo
    {
        public string Name { get; set; }
        public string Thumbprint { get; set; }
    }
}
