/*
 * Shows a modal login dialog that opens a repository session, either against a named server and
 * repository or against a cloud account, and hands the result back through public fields. The
 * constructor fills one of two tabs from saved settings. The server and repository combo boxes
 * fill themselves the first time they are dropped down or arrowed through, and cache their lists
 * in two fields that mean "not loaded yet" when null. Changing the server text discards the cached
 * repository list, so the next lookup asks the new server. btnOK_Click checks the visible tab and
 * opens the session through RepUtil. On success it copies the connection details into the public
 * fields and sets DialogResult to OK; on failure it logs out any session and shows an error,
 * leaving the dialog open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Obnevio.ImportAgent.Config.LocalResources;
using Obnevio.ImportAgent.Config.Utils;
using static Obnevio.ImportAgent.Config.Utils.RepositoryUtil;
using static Obnevio.ImportAgent.Library.Resources;
using Obnevio.RepositoryAccess;
using Microsoft.Win32;

namespace Obnevio.ImportAgent.Config
{
    public class LoginDlg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Session opened by a successful OK click; null until then and reset to null after a
        /// failed attempt. Dispose does not log it out.
        /// </summary>
        public Session IASession;
        /// <summary>
        /// Written only by a successful OK on the cloud tab, as the trimmed account ID.
        /// </summary>
        public string strCloudAccountId;
        /// <summary>
        /// True when the last successful OK came from the cloud tab and false when it came from the
        /// server tab; starts false.
        /// </summary>
        public bool bUseCloud;
        /// <summary>
        /// Server tab: the server text as typed. Cloud tab: the repository name with the cloud host
        /// part removed.
        /// </summary>
        public string strServer;
        /// <summary>
        /// Server tab: the repository text as typed. Cloud tab: the DisplayName option, else the
        /// repository name, or empty if reading the option failed.
        /// </summary>
        public string strRepository;
        public bool bUseSSL;
        public bool bWindowsAuthentication;
        /// <summary>
        /// With Windows authentication strUsername and strPassword are set to empty strings;
        /// otherwise they hold the typed credentials, with the cloud username trimmed and the
        /// password not.
        /// </summary>
        public string strUsername;
        public string strPassword;
        /// <summary>
        /// Host read from the registry or, failing that, derived from the account ID by RepUtil;
        /// also used to strip the host from the repository name.
        /// </summary>
        public string CloudHost;

        /// <summary>
        /// Server list cache filled by GetServers; null means not loaded yet or the last load
        /// failed, which makes the drop-down and arrow-key handlers load it.
        /// </summary>
        ServerCollection LFServerCollection;
        /// <summary>
        /// Repository list cache; null means it must be reloaded. cmbServer_TextChanged clears it
        /// so the list belongs to the current server text, and btnOK_Click passes it, possibly
        /// null, to RepUtil.GetSession.
        /// </summary>
        RepositoryRegistrationCollection LFDatabaseCollection;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbRepository;
        private System.Windows.Forms.Label stcUsername;
        private System.Windows.Forms.Label stcPassword;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rdoWindowsAuth;
        private System.Windows.Forms.RadioButton rdoUserAccount;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbServer;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.CheckBox chkUseSSL;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtCloudUserName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtAccountID;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtCloudPassword;

        // Required designer variable.
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Two-minute timeout passed to Server.GetAllRepositories when no server is named.
        /// </summary>
        private TimeSpan DefaultLoadTimeSpan = new TimeSpan(0, 2, 0);

        /// <summary>
        /// The parameters only fill the controls. Inside this constructor those names refer to the
        /// parameters, so the public fields of the same names stay unset until OK succeeds.
        /// </summary>
        public LoginDlg(bool cloud, string accountId, string strServer, string strRepository, bool bUseSSL,
            bool bWindowsAuthentication, string strUsername)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // For right-to-left UI cultures the form and tab control are mirrored and every
            // control inside the tabs is moved; the buttons outside the tab control keep the
            // layout from resources.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft == true)
            {
                this.RightToLeft = RightToLeft.Yes;
                this.RightToLeftLayout = true;
                this.tabControl1.RightToLeft = RightToLeft.Yes;
                this.tabControl1.RightToLeftLayout = true;
                RightAlignAllControls(tabControl1);
            }

            // Runs after InitializeComponent so these strings replace the text the designer
            // applied from resources.
            this.InitializeStrings();
            this.Icon = DialogResources.ImportAgent;

            try
            {
                IASession = null;
                LFServerCollection = null;
                LFDatabaseCollection = null;
            }
            catch (Exception e)
            {
                MessageBoxUtil.ShowErrorMessage(e.Message);
            }

            if (cloud)
            {
                txtAccountID.Text = accountId;
                txtCloudUserName.Text = strUsername;
                // Cloud mode opens on the cloud tab and puts focus on the first field still to be
                // filled: the account ID when none was saved, otherwise the username.
                tabControl1.SelectedTab = tabPage2;

                if (string.IsNullOrEmpty(accountId))
                {
                    txtAccountID.Focus();
                }
                else
                {
                    txtCloudUserName.Focus();
                }
            }
            else
            {
                tabControl1.SelectedTab = tabPage1;
                cmbServer.Text = strServer;
                cmbRepository.Text = strRepository;
                chkUseSSL.Checked = bUseSSL;
                txtUsername.Text = strUsername;
                if (bWindowsAuthentication)
                {
                    rdoWindowsAuth.Checked = true;
                }
                else
                {
                    rdoUserAccount.Checked = true;
                }
                // Called directly because setting Checked raises rdoUserAccount's CheckedChanged
                // only when its state actually changes. This way the username and password
                // controls match the chosen option either way. The handler ignores both arguments,
                // so null is accepted.
                rdoUserAccount_CheckedChanged(null, null);
            }
        }

        /// <summary>
        /// Mirrors each control horizontally inside its parent and recurses into its children, so
        /// nested controls are mirrored against their own container. Example: in a 400-wide
        /// container, a 100-wide control at X=20 moves to 400 - 100 - 20 = 280.
        /// </summary>
        void RightAlignAllControls(Control container)
        {
            foreach (Control ctrl in container.Controls)
            {
                ctrl.RightToLeft = RightToLeft.Yes;
                ctrl.Location = new Point(container.Width - ctrl.Size.Width - ctrl.Location.X, ctrl.Location.Y);
                RightAlignAllControls(ctrl);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; IASession is left as it is.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginDlg));
            this.label1 = new System.Windows.Forms.Label();
            this.cmbRepository = new System.Windows.Forms.ComboBox();
            this.stcUsername = new System.Windows.Forms.Label();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.stcPassword = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbServer = new System.Windows.Forms.ComboBox();
            this.chkUseSSL = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rdoWindowsAuth = new System.Windows.Forms.RadioButton();
            this.rdoUserAccount = new System.Windows.Forms.RadioButton();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.label3 = new System.Windows.Forms.Label();
            this.txtAccountID = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtCloudUserName = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtCloudPassword = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cmbRepository
            // 
            resources.ApplyResources(this.cmbRepository, "cmbRepository");
            this.cmbRepository.Name = "cmbRepository";
            this.cmbRepository.Sorted = true;
            this.cmbRepository.DropDown += new System.EventHandler(this.cmbRepository_DropDown);
            this.cmbRepository.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cmbRepository_KeyDown);
            this.cmbRepository.Leave += new System.EventHandler(this.cmbRepository_Leave);
            // 
            // stcUsername
            // 
            resources.ApplyResources(this.stcUsername, "stcUsername");
            this.stcUsername.Name = "stcUsername";
            // 
            // txtUsername
            // 
            resources.ApplyResources(this.txtUsername, "txtUsername");
            this.txtUsername.Name = "txtUsername";
            // 
            // stcPassword
            // 
            resources.ApplyResources(this.stcPassword, "stcPassword");
            this.stcPassword.Name = "stcPassword";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.cmbServer);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.cmbRepository);
            this.groupBox1.Controls.Add(this.chkUseSSL);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // cmbServer
            // 
            resources.ApplyResources(this.cmbServer, "cmbServer");
            this.cmbServer.Name = "cmbServer";
            this.cmbServer.Sorted = true;
            this.cmbServer.DropDown += new System.EventHandler(this.cmbServer_DropDown);
            this.cmbServer.TextChanged += new System.EventHandler(this.cmbServer_TextChanged);
            this.cmbServer.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cmbServer_KeyDown);
            // 
            // chkUseSSL
            // 
            resources.ApplyResources(this.chkUseSSL, "chkUseSSL");
            this.chkUseSSL.Name = "chkUseSSL";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.rdoWindowsAuth);
            this.groupBox2.Controls.Add(this.rdoUserAccount);
            this.groupBox2.Controls.Add(this.txtUsername);
            this.groupBox2.Controls.Add(this.stcUsername);
            this.groupBox2.Controls.Add(this.stcPassword);
            this.groupBox2.Controls.Add(this.txtPassword);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // rdoWindowsAuth
            // 
            resources.ApplyResources(this.rdoWindowsAuth, "rdoWindowsAuth");
            this.rdoWindowsAuth.Name = "rdoWindowsAuth";
            // 
            // rdoUserAccount
            // 
            resources.ApplyResources(this.rdoUserAccount, "rdoUserAccount");
            this.rdoUserAccount.Name = "rdoUserAccount";
            this.rdoUserAccount.CheckedChanged += new System.EventHandler(this.rdoUserAccount_CheckedChanged);
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.CausesValidation = false;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            // 
            // btnHelp
            // 
            this.btnHelp.CausesValidation = false;
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Controls.Add(this.groupBox2);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.txtAccountID);
            this.tabPage2.Controls.Add(this.label5);
            this.tabPage2.Controls.Add(this.txtCloudUserName);
            this.tabPage2.Controls.Add(this.label6);
            this.tabPage2.Controls.Add(this.txtCloudPassword);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // txtAccountID
            // 
            resources.ApplyResources(this.txtAccountID, "txtAccountID");
            this.txtAccountID.Name = "txtAccountID";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // txtCloudUserName
            // 
            resources.ApplyResources(this.txtCloudUserName, "txtCloudUserName");
            this.txtCloudUserName.Name = "txtCloudUserName";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // txtCloudPassword
            // 
            resources.ApplyResources(this.txtCloudPassword, "txtCloudPassword");
            this.txtCloudPassword.Name = "txtCloudPassword";
            // 
            // LoginDlg
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnHelp);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoginDlg";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.LoginDlg_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private void rdoUserAccount_CheckedChanged(object sender, System.EventArgs e)
        {
            // Username and password are usable only for user-account login. With Windows
            // authentication they are greyed out, but their text is kept.
            bool bUserAccount = rdoUserAccount.Checked;

            stcUsername.Enabled = bUserAccount;
            txtUsername.Enabled = bUserAccount;
            stcPassword.Enabled = bUserAccount;
            txtPassword.Enabled = bUserAccount;
        }

        private void cmbServer_DropDown(object sender, System.EventArgs e)
        {
            // The server list loads only once; after a successful load, later drop-downs reuse the
            // items already in the box.
            if (LFServerCollection == null)
            {
                GetServers();
            }
        }

        private void cmbServer_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Arrow keys move through the list without a drop-down event, so they trigger the same
            // lazy load.
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
            {
                if (LFServerCollection == null)
                {
                    GetServers();

                    if (cmbServer.Text != "")
                    {
                        // After the first load, selects the first item whose text starts with what
                        // was typed (FindString matches a prefix, ignoring case), so arrowing
                        // continues from the typed server rather than the top.
                        int iIndex = cmbServer.FindString(cmbServer.Text);
                        if (iIndex >= 0)
                        {
                            cmbServer.SelectedIndex = iIndex;
                        }
                    }
                }
            }
        }

        private void cmbServer_TextChanged(object sender, System.EventArgs e)
        {
            // A different server may host different repositories, so the cache and list are
            // dropped and the next drop-down or arrow key reloads them. GetRepositories only
            // appends items, so this clear also keeps entries from being listed twice.
            LFDatabaseCollection = null;
            cmbRepository.Items.Clear();
        }

        private void cmbRepository_DropDown(object sender, System.EventArgs e)
        {
            if (LFDatabaseCollection == null)
            {
                GetRepositories();
            }
        }

        private void cmbRepository_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
            {
                if (LFDatabaseCollection == null)
                {
                    GetRepositories();

                    if (cmbRepository.Text != "")
                    {
                        int iIndex = cmbRepository.FindString(cmbRepository.Text);
                        if (iIndex >= 0)
                        {
                            cmbRepository.SelectedIndex = iIndex;
                        }
                    }
                }
            }
        }

        private void cmbRepository_Leave(object sender, System.EventArgs e)
        {
            // When only a repository name is given, looks it up among the known registrations and
            // fills in its server, so the user need not know which server hosts it.
            if ((cmbServer.Text == "") && (cmbRepository.Text != ""))
            {
                if (LFDatabaseCollection == null)
                {
                    GetRepositories();
                }

                // GetRepositories leaves the cache null when loading fails, after it has already
                // shown an error, so there is nothing to search.
                if (LFDatabaseCollection == null)
                {
                    return;
                }

                foreach (RepositoryRegistration repReg in LFDatabaseCollection)
                {
                    // Case-insensitive name match; the first matching registration wins.
                    if (string.Compare(repReg.Name, cmbRepository.Text, true) == 0)
                    {
                        string strServer = repReg.ServerName;
                        // A trailing ":1888" is cut from the server name: "host:1888" becomes
                        // "host". Five characters are removed, the length of that suffix.
                        if (strServer.EndsWith(":1888"))
                        {
                            strServer = strServer.Remove(strServer.Length - 5, 5);
                        }
                        // This raises cmbServer_TextChanged, which drops the repository cache and
                        // clears the list, so the next repository drop-down asks this server.
                        cmbServer.Text = strServer;
                        break;
                    }
                }

            }
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // The visible tab decides the login path; the other tab's fields are ignored.
            if (tabControl1.SelectedTab == tabPage1)
            {
                if (cmbRepository.Text.Trim() == "")
                {
                    MessageBoxUtil.ShowErrorMessage(ResMan.GetString("MustSpecifyRepository"));
                    return;
                }

                if (rdoUserAccount.Checked && txtUsername.Text.Trim() == "")
                {
                    MessageBoxUtil.ShowErrorMessage(ResMan.GetString("MustSpecifyUsername"));
                    return;
                }

                try
                {
                    string server = cmbServer.Text;
                    string repository = cmbRepository.Text;
                    string username = txtUsername.Text;
                    string password = txtPassword.Text;
                    bool bWindowsAuthentication = !rdoUserAccount.Checked;
                    bool bUseSSL = chkUseSSL.Checked;

                    Session session = RepUtil.GetSession(server, repository, username, password, bUseSSL, bWindowsAuthentication, LFDatabaseCollection);

                    // A null session ends the click with the dialog still open and nothing copied.
                    if (session == null)
                    {
                        return;
                    }
                    this.IASession = session;

                    this.strServer = cmbServer.Text;
                    this.strRepository = cmbRepository.Text;

                    this.bUseSSL = chkUseSSL.Checked;
                    if (rdoUserAccount.Checked)
                    {
                        this.bWindowsAuthentication = false;
                        this.strUsername = txtUsername.Text;
                        this.strPassword = txtPassword.Text;
                    }
                    else
                    {
                        // With Windows authentication no credentials are stored, even if the
                        // username and password boxes still hold text.
                        this.bWindowsAuthentication = true;
                        this.strUsername = "";
                        this.strPassword = "";
                    }

                    this.bUseCloud = false;

                    // Setting DialogResult closes the modally shown dialog with OK.
                    this.DialogResult = DialogResult.OK;
                }
                catch (Exception ex)
                {
                    // Any session held at the time of the failure is logged out if connected and
                    // then dropped, so the caller never receives a session from a failed attempt.
                    if (this.IASession != null)
                    {
                        if (this.IASession.IsConnected == true)
                        {
                            this.IASession.LogOut();
                        }
                        this.IASession = null;
                    }

                    string strError;
                    // The ErrorLogIn text is used as a format string with the exception message as
                    // its argument when there is one, and on its own otherwise.
                    if (ex.Message != null && ex.Message != "")
                    {
                        strError = string.Format(ResMan.GetString("ErrorLogIn"), ex.Message);
                    }
                    else
                    {
                        strError = ResMan.GetString("ErrorLogIn");
                    }

                    MessageBoxUtil.ShowErrorMessage(strError);
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(txtAccountID.Text))
                {
                    MessageBoxUtil.ShowErrorMessage(ResMan.GetString("MustSpecifyAccountId"));
                    return;
                }

                if (string.IsNullOrWhiteSpace(txtCloudUserName.Text))
                {
                    MessageBoxUtil.ShowErrorMessage(ResMan.GetString("MustSpecifyUsername"));
                    return;
                }

                try
                {
                    // A CloudHost value under this HKLM key overrides the host. A missing key or
                    // an empty value falls back to the host RepUtil derives from the trimmed
                    // account ID.
                    RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Obnevio\\Import Agent\\Settings");
                    CloudHost = "";
                    if (key != null)
                    {
                        CloudHost = key.GetValue("CloudHost", "") as string;
                        key.Close();
                    }
                    if (string.IsNullOrEmpty(CloudHost))
                    {
                        CloudHost = RepUtil.GetDefaultCloudHost(txtAccountID.Text.Trim());
                    }

                    // Account ID and username are trimmed before use and storage; the password is
                    // passed and kept exactly as typed.
                    IASession = RepUtil.GetCloudSession(CloudHost, txtAccountID.Text.Trim(), txtCloudUserName.Text.Trim(),
                        txtCloudPassword.Text);
                    strCloudAccountId = txtAccountID.Text.Trim();
                    strUsername = txtCloudUserName.Text.Trim();
                    strPassword = txtCloudPassword.Text;

                    string displayName = "";
                    // The display name is optional. Any failure while reading it is swallowed and
                    // leaves strRepository empty instead of failing the login.
                    try
                    {
                        displayName = RepositoryOptions.GetOption("DisplayName", IASession);
                        if (string.IsNullOrEmpty(displayName))
                        {
                            displayName = IASession.Repository.Name;
                        }
                    }
                    catch
                    {
                        // ignore
                    }

                    strRepository = displayName;
                    // Removes every occurrence of "." plus the host from the repository name. For
                    // example, name "abc.host.net" with CloudHost "host.net" gives "abc".
                    strServer = IASession.Repository.Name.Replace("." + CloudHost, "");
                    bUseCloud = true;

                    DialogResult = DialogResult.OK;
                }
                catch (Exception ex)
                {
                    // Same cleanup and error message as the failure path on the server tab.
                    if (this.IASession != null)
                    {
                        if (this.IASession.IsConnected == true)
                        {
                            this.IASession.LogOut();
                        }
                        this.IASession = null;
                    }

                    string strError;
                    if (ex.Message != null && ex.Message != "")
                    {
                        strError = string.Format(ResMan.GetString("ErrorLogIn"), ex.Message);
                    }
                    else
                    {
                        strError = ResMan.GetString("ErrorLogIn");
                    }

                    MessageBoxUtil.ShowErrorMessage(strError);
                }
            }
        }

        /// <summary>
        /// Fills cmbServer from Server.GetAllServers. Items are appended without clearing, and
        /// callers run it only while the cache is null. On failure the error is shown and the cache
        /// may stay null, so the next drop-down tries again.
        /// </summary>
        void GetServers()
        {
            try
            {
                LFServerCollection = Server.GetAllServers();

                foreach (Server server in LFServerCollection)
                {
                    cmbServer.Items.Add(server.Name);
                }
            }
            catch (Exception e)
            {
                MessageBoxUtil.ShowErrorMessage(e.Message);
            }
        }

        void GetRepositories()
        {
            try
            {
                // Reset first, so a failed load leaves the cache null and the next request
                // retries.
                LFDatabaseCollection = null;
                // With no server typed, repositories from all servers are collected, waiting up to
                // DefaultLoadTimeSpan. Otherwise only the named server is asked, over a secure
                // connection when the SSL box is ticked.
                if (cmbServer.Text.Length == 0)
                {
                    LFDatabaseCollection = Server.GetAllRepositories(DefaultLoadTimeSpan);
                }
                else
                {
                    Server server = new Server(cmbServer.Text);
                    server.IsConnectionSecure = chkUseSSL.Checked;
                    LFDatabaseCollection = server.GetRepositories();
                }
                if (LFDatabaseCollection != null)
                {
                    foreach (RepositoryRegistration reg in LFDatabaseCollection)
                    {
                        cmbRepository.Items.Add(reg.Name);
                    }
                }
            }
            catch (Exception e)
            {
                string strError = ResMan.GetString("ErrorRetrievingRepositories");
                // When the exception has a message, it is appended in parentheses after the
                // localized text.
                if (e.Message != null && e.Message != "")
                {
                    strError = strError + " (" + e.Message + ")";
                }
                MessageBoxUtil.ShowErrorMessage(strError);
            }
        }

        private void InitializeStrings()
        {
            // UI text
            this.Text = DialogResources.LoginDlg_Title;
            this.btnCancel.Text = DialogResources.Btn_Cancel_Content;
            this.btnHelp.Text = DialogResources.Btn_Help_Content;
            this.btnOK.Text = DialogResources.Btn_OK_Content;
            this.chkUseSSL.Text = DialogResources.LoginDlg_Chk_UseSSL;
            this.groupBox1.Text = DialogResources.LoginDlg_Group_Repository;
            this.groupBox2.Text = DialogResources.LoginDlg_Group_Authentication;
            this.label1.Text = DialogResources.LoginDlg_Label1;
            this.label2.Text = DialogResources.LoginDlg_Label2;
            this.label3.Text = DialogResources.LoginDlg_Label3;
            this.label5.Text = DialogResources.LoginDlg_Label5;
            this.label6.Text = DialogResources.LoginDlg_Label6;
            this.rdoUserAccount.Text = DialogResources.LoginDlg_Rbtn_UserAuth;
            this.rdoWindowsAuth.Text = DialogResources.LoginDlg_Rbtn_WindowsAuth;
            this.stcPassword.Text = DialogResources.LoginDlg_Label_Password;
            this.stcUsername.Text = DialogResources.LoginDlg_Label_Name;
            this.tabPage1.Text = DialogResources.LoginDlg_TabPage1;
            this.tabPage2.Text = DialogResources.LoginDlg_TabPage2;
        }

        private void btnHelp_Click(object sender, System.EventArgs e)
        {
            // The Help button has CausesValidation off, so it opens this help page without
            // validating the fields first.
            OnlineHelpUtil.OpenHelp(OnlineHelpPage.CreateProfile);
        }

        private void LoginDlg_Load(object sender, EventArgs e)
        {
        }
    }
}
