using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Obnevio.EmailArchive.ConfigUtility.Commands;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;
using Obnevio.EmailArchive.ConfigUtility.Utils;
using Obnevio.EmailArchive.ConfigUtility.Wpf;
using Obnevio.RepositoryAccess;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    /// <summary>
    /// Says whether a server list load found any server.
    /// </summary>
    public class ServersLoadedEventArgs : EventArgs
    {
        public bool NoServers { get; set; }
    }

    /// <summary>
    /// Says whether a repository list load found any repository.
    /// </summary>
    public class ReposLoadedEventArgs : EventArgs
    {
        public bool NoRepos { get; set; }
    }

    /// <summary>
    /// Backs the repository log-in dialog: a server and repository (or a cloud account) and the
    /// credentials; OK logs in and keeps the session for the profile dialog. Passwords arrive
    /// sealed.
    /// </summary>
    public class EADialogLoginViewModel : EANotifyPropertyChangedBase
    {
        private string _lfServer;
        private string _repository;
        private MainWindowCommand _okCommand;

        public event EventHandler<ServersLoadedEventArgs> LoadedServers;
        public event EventHandler<ReposLoadedEventArgs> LoadedRepos;
        public event EventHandler CloseRequested;

        public ObservableCollection<string> Servers { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> Repositories { get; } = new ObservableCollection<string>();
        public bool IsServerLoaded { get; private set; }
        public bool IsReposLoaded { get; private set; }

        public string LFServer
        {
            get { return _lfServer; }
            set
            {
                if (_lfServer != value)
                {
                    // Another server has other repositories.
                    _lfServer = value;
                    IsReposLoaded = false;
                    OnPropertyChanged(nameof(LFServer));
                }
            }
        }

        public string Repository
        {
            get { return _repository; }
            set
            {
                _repository = value;
                OnPropertyChanged(nameof(Repository));
            }
        }

        public bool UseSSL { get; set; }
        public bool IsWindowsAuth { get; set; }
        public string User { get; set; }
        public string RawPassword { get; set; }
        public bool IsCloud { get; set; }
        public string CloudAccountId { get; set; }
        public string CloudUsername { get; set; }
        public string CloudRawPassword { get; set; }

        /// <summary>
        /// The session of the successful log-in.
        /// </summary>
        public Session LfSession { get; internal set; }

        public ICommand OKCommand
        {
            get { return _okCommand ?? (_okCommand = new MainWindowCommand(OKAction)); }
        }

        /// <summary>
        /// Lists the servers once, or again when forced; with none found the list offers a retry.
        /// </summary>
        public void LoadAllServers(bool force)
        {
            if (IsServerLoaded && !force)
            {
                return;
            }
            Servers.Clear();
            foreach (var server in Server.GetAllServers())
            {
                Servers.Add(server.Name);
            }
            var noServers = Servers.Count == 0;
            if (noServers)
            {
                Servers.Add(Resources.DialogLogin_Label_No_Servers_Found);
                Servers.Add(Resources.DialogLogin_Label_RetryLoad);
            }
            IsServerLoaded = true;
            LoadedServers?.Invoke(this, new ServersLoadedEventArgs { NoServers = noServers });
        }

        /// <summary>
        /// Lists the server's repositories on a pool thread and fills the list on the dispatcher's
        /// thread; with none found (or a failure) the list offers a retry.
        /// </summary>
        public void LoadRepositories(Dispatcher dispatcher, bool force)
        {
            if ((IsReposLoaded && !force) || string.IsNullOrEmpty(LFServer))
            {
                return;
            }
            var serverName = LFServer;
            IsReposLoaded = true;
            Task.Run(() =>
            {
                try
                {
                    return new Server(serverName).GetRepositories().Select(r => r.Name).ToList();
                }
                catch (Exception)
                {
                    return new System.Collections.Generic.List<string>();
                }
            }).ContinueWith(task => dispatcher.Invoke(() =>
            {
                Repositories.Clear();
                foreach (var name in task.Result)
                {
                    Repositories.Add(name);
                }
                var noRepos = Repositories.Count == 0;
                if (noRepos)
                {
                    Repositories.Add(Resources.DialogLogin_Label_NoRepositoryLoaded);
                    Repositories.Add(Resources.DialogLogin_Label_RetryLoad);
                }
                LoadedRepos?.Invoke(this, new ReposLoadedEventArgs { NoRepos = noRepos });
            }));
        }

        /// <summary>
        /// Logs in (licence check included); closes the dialog on success, shows the error
        /// otherwise.
        /// </summary>
        private void OKAction()
        {
            try
            {
                LfSession = IsCloud
                    ? LfSessionProvider.Instance.GetCloudSession(CloudAccountId, CloudUsername, CloudRawPassword)
                    : LfSessionProvider.Instance.GetSession(LFServer, Repository, UseSSL, IsWindowsAuth, User, RawPassword);
                CloseRequested?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MessageBoxUtil.ShowException(ex);
            }
        }
    }
}
