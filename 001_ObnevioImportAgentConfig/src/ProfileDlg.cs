/*
 * Runs the main window that lists saved import profiles and controls a Windows service. On load it
 * runs the persistence checks, builds the column-choice menu, loads the saved column layout, fills
 * the list from ProfileSerializer, and then sets the service commands from the live service
 * status. When an add, edit or removal succeeds, the list is reloaded through RefreshProfileList.
 * Adding and editing first get a repository session, either silently from stored details or
 * through LoginDlg, pass it to the WPF detail dialog and log it out afterwards. Toolbar buttons
 * and menu items call the same action methods, and service actions poll the shared
 * ServiceController until the target status is reached.
 */
using System.Collections;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Security.AccessControl;
using System.Security.Principal;

using Obnevio.ImportAgent.Library;
using Obnevio.RepositoryAccess;
using Obnevio.ImportAgent.Config.DetailProfileDialog;
using Obnevio.ImportAgent.Config.Utils;
using Obnevio.ImportAgent.Config.LocalResources;

using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using static Obnevio.ImportAgent.Library.Resources;
using Obnevio.ImportAgent.Config.Model;
using System.Windows.Interop;
using Obnevio.ImportAgent.Config.DetailProfileDialog.ViewModel;

namespace Obnevio.ImportAgent.Config
{
  /// <summary>
  /// Summary description for ProfileDlg.
  /// </summary>
  public class ProfileDlg : System.Windows.Forms.Form
  {
    private System.Windows.Forms.ToolBar toolBar;
    private System.Windows.Forms.ImageList imageListIcons;
    private System.Windows.Forms.ToolBarButton toolBarButtonAdd;
    private System.Windows.Forms.ToolBarButton toolBarButtonEdit;
    private System.Windows.Forms.ToolBarButton toolBarButtonRemove;
    /// <summary>
    /// Holds ProfileListViewItem rows and ProfileColumnHeader columns; the casts in EditProfile,
    /// RemoveProfile and the column handlers depend on both.
    /// </summary>
    private System.Windows.Forms.ListView lvProfiles;
    private MainMenu mainMenu;
    private MenuItem menuItem2;
    private MenuItem menuItemNew;
    private MenuItem menuItemEdit;
    private MenuItem menuItemRemove;
    /// <summary>
    /// Holds only ProfileColumnMenuItem entries, one per column type, added in ProfileDlg_Load;
    /// cmnuColumns_Popup casts each entry to that type.
    /// </summary>
    private ContextMenu cmnuColumns;
    private ToolBarButton toolBarButtonStartService;
    private ToolBarButton toolBarButtonStopService;
    private ToolBarButton toolBarButtonPauseService;
    /// <summary>
    /// Shared by every start, stop, pause and refresh path; each of them calls Refresh before
    /// reading Status so that it sees the current state.
    /// </summary>
    private ServiceController serviceController;
    /// <summary>
    /// This is the separator between the profile buttons and the service buttons, so
    /// toolBar_ButtonClick matches no action for it.
    /// </summary>
    private ToolBarButton toolBarButton1;
    private MenuItem menuItem1;
    private MenuItem menuItemOptions;
    private MenuItem menuItem4;
    private MenuItem menuItemExit;
    private MenuItem menuItem3;
    private MenuItem menuItemStartService;
    private MenuItem menuItemStopService;
    private MenuItem menuItemPauseService;
    private MenuItem menuItem5;
    private MenuItem menuItem7;
    private MenuItem menuItem9;
    private MenuItem menuItemChooseColumns;
    private MenuItem menuItemHelpContents;
    private MenuItem menuItemAboutImportAgent;
    /// <summary>
    /// Panel 0 shows the progress text while a service action is running and is cleared when the
    /// action ends.
    /// </summary>
    private StatusBar statusBar;
    private StatusBarPanel statusBarPanel1;
    private MenuItem menuItemRefresh;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// The order of steps matters: InitializeComponent creates and positions the controls, the
    /// right-to-left step reorders them, and then localized strings and icons replace what the
    /// designer resources applied.
    /// </summary>
    public ProfileDlg()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      #region [DOTNET-5793] Toolbar buttons in right-to-left orientation should be mirrored horizontally
      // Bug:
      //   In right-to-left orientation in Import Agent Config, the toolbar buttons are not mirrored horizontally,
      //     which is inconsistent with other parts of the UI.
      // Solution:
      //   Reverse the xml order of the toolbar buttons programmatically in right-to-left orientation. This will allow WinForms
      //   to automatically mirror the positions of the toolbar buttons.
      if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
      {
        this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
        this.RightToLeftLayout = true;
        this.lvProfiles.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
        this.lvProfiles.RightToLeftLayout = true;
        toolBar.Buttons.Clear();
        // This is the exact reverse of the designer order, separator included, so the mirrored
        // layout keeps the profile group and the service group apart.
        toolBar.Buttons.AddRange(new ToolBarButton[] { toolBarButtonPauseService, toolBarButtonStopService, toolBarButtonStartService, toolBarButton1, toolBarButtonRemove, toolBarButtonEdit, toolBarButtonAdd });
      }
      #endregion

      // Runs after InitializeComponent, so the DialogResources strings replace any text the
      // designer resources set.
      InitializeStrings();

      string packScheme = System.IO.Packaging.PackUriHelper.UriSchemePack;
      // Sets 32-bit depth before any image is added, so the icons keep their alpha channel.
      imageListIcons.ColorDepth = ColorDepth.Depth32Bit;
      // Removes anything the designer image stream loaded, so only the six images below remain, at
      // indexes 0 to 5.
      imageListIcons.Images.Clear();
      // Each icon is read at 16 by 16 and turned into a bitmap. The add order (new, edit, delete,
      // play, stop, pause) sets the index each image gets.
      imageListIcons.Images.Add(new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/New.ico"), 16, 16).ToBitmap());
      imageListIcons.Images.Add(new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/Edit.ico"), 16, 16).ToBitmap());
      imageListIcons.Images.Add(new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/Delete.ico"), 16, 16).ToBitmap());
      imageListIcons.Images.Add(new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/Play.ico"), 16, 16).ToBitmap());
      imageListIcons.Images.Add(new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/Stop.ico"), 16, 16).ToBitmap());
      imageListIcons.Images.Add(new Icon(IconsUtil.GetRawIcon("pack://application:,,,/ImportAgentLibrary;component/Resources/Pause.ico"), 16, 16).ToBitmap());
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Managed components such as the image list and main menu live in the components container
      // and are released only when disposing is true.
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
      components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfileDlg));
      this.toolBar = new ToolBar();
      this.toolBarButtonAdd = new ToolBarButton();
      this.toolBarButtonEdit = new ToolBarButton();
      this.toolBarButtonRemove = new ToolBarButton();
      this.toolBarButton1 = new ToolBarButton();
      this.toolBarButtonStartService = new ToolBarButton();
      this.toolBarButtonStopService = new ToolBarButton();
      this.toolBarButtonPauseService = new ToolBarButton();
      this.imageListIcons = new ImageList(this.components);
      this.lvProfiles = new ListView();
      this.cmnuColumns = new ContextMenu();
      this.mainMenu = new MainMenu(this.components);
      this.menuItem2 = new MenuItem();
      this.menuItemNew = new MenuItem();
      this.menuItemEdit = new MenuItem();
      this.menuItemRemove = new MenuItem();
      this.menuItem1 = new MenuItem();
      this.menuItemOptions = new MenuItem();
      this.menuItem4 = new MenuItem();
      this.menuItemExit = new MenuItem();
      this.menuItem5 = new MenuItem();
      this.menuItemChooseColumns = new MenuItem();
      this.menuItemRefresh = new MenuItem();
      this.menuItem3 = new MenuItem();
      this.menuItemStartService = new MenuItem();
      this.menuItemStopService = new MenuItem();
      this.menuItemPauseService = new MenuItem();
      this.menuItem7 = new MenuItem();
      this.menuItemHelpContents = new MenuItem();
      this.menuItem9 = new MenuItem();
      this.menuItemAboutImportAgent = new MenuItem();
      this.statusBar = new StatusBar();
      this.statusBarPanel1 = new StatusBarPanel();
      this.serviceController = new ServiceController();
      ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
      this.SuspendLayout();
      // 
      // toolBar
      // 
      resources.ApplyResources(this.toolBar, "toolBar");
      this.toolBar.Buttons.AddRange(new ToolBarButton[] {
            this.toolBarButtonAdd,
            this.toolBarButtonEdit,
            this.toolBarButtonRemove,
            this.toolBarButton1,
            this.toolBarButtonStartService,
            this.toolBarButtonStopService,
            this.toolBarButtonPauseService});
      this.toolBar.Divider = false;
      this.toolBar.ImageList = this.imageListIcons;
      this.toolBar.Name = "toolBar";
      this.toolBar.ButtonClick += new ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
      // 
      // toolBarButtonAdd
      // 
      resources.ApplyResources(this.toolBarButtonAdd, "toolBarButtonAdd");
      this.toolBarButtonAdd.Name = "toolBarButtonAdd";
      // 
      // toolBarButtonEdit
      // 
      resources.ApplyResources(this.toolBarButtonEdit, "toolBarButtonEdit");
      this.toolBarButtonEdit.Name = "toolBarButtonEdit";
      // 
      // toolBarButtonRemove
      // 
      resources.ApplyResources(this.toolBarButtonRemove, "toolBarButtonRemove");
      this.toolBarButtonRemove.Name = "toolBarButtonRemove";
      // 
      // toolBarButton1
      // 
      resources.ApplyResources(this.toolBarButton1, "toolBarButton1");
      this.toolBarButton1.Name = "toolBarButton1";
      this.toolBarButton1.Style = ToolBarButtonStyle.Separator;
      // 
      // toolBarButtonStartService
      // 
      resources.ApplyResources(this.toolBarButtonStartService, "toolBarButtonStartService");
      this.toolBarButtonStartService.Name = "toolBarButtonStartService";
      // 
      // toolBarButtonStopService
      // 
      resources.ApplyResources(this.toolBarButtonStopService, "toolBarButtonStopService");
      this.toolBarButtonStopService.Name = "toolBarButtonStopService";
      // 
      // toolBarButtonPauseService
      // 
      resources.ApplyResources(this.toolBarButtonPauseService, "toolBarButtonPauseService");
      this.toolBarButtonPauseService.Name = "toolBarButtonPauseService";
      // 
      // imageListIcons
      // 
      this.imageListIcons.ImageStream = ((ImageListStreamer)(resources.GetObject("imageListIcons.ImageStream")));
      this.imageListIcons.TransparentColor = System.Drawing.Color.Transparent;
      // The resources hold no image stream (the constructor adds the images), so there are no
      // designer images to name.
      if (this.imageListIcons.Images.Count == 6)
      {
        this.imageListIcons.Images.SetKeyName(0, "");
        this.imageListIcons.Images.SetKeyName(1, "");
        this.imageListIcons.Images.SetKeyName(2, "");
        this.imageListIcons.Images.SetKeyName(3, "");
        this.imageListIcons.Images.SetKeyName(4, "");
        this.imageListIcons.Images.SetKeyName(5, "");
      }
      // 
      // lvProfiles
      // 
      resources.ApplyResources(this.lvProfiles, "lvProfiles");
      this.lvProfiles.AllowColumnReorder = true;
      this.lvProfiles.ContextMenu = this.cmnuColumns;
      this.lvProfiles.FullRowSelect = true;
      this.lvProfiles.GridLines = true;
      this.lvProfiles.HideSelection = false;
      this.lvProfiles.Name = "lvProfiles";
      this.lvProfiles.UseCompatibleStateImageBehavior = false;
      this.lvProfiles.View = View.Details;
      this.lvProfiles.SelectedIndexChanged += new System.EventHandler(this.lvProfiles_SelectedIndexChanged);
      this.lvProfiles.DoubleClick += new System.EventHandler(this.lvProfiles_DoubleClick);
      this.lvProfiles.KeyDown += new KeyEventHandler(this.lvProfiles_KeyDown);
      // 
      // cmnuColumns
      // 
      resources.ApplyResources(this.cmnuColumns, "cmnuColumns");
      this.cmnuColumns.Popup += new System.EventHandler(this.cmnuColumns_Popup);
      // 
      // mainMenu
      // 
      this.mainMenu.MenuItems.AddRange(new MenuItem[] {
            this.menuItem2,
            this.menuItem5,
            this.menuItem3,
            this.menuItem7});
      resources.ApplyResources(this.mainMenu, "mainMenu");
      // 
      // menuItem2
      // 
      resources.ApplyResources(this.menuItem2, "menuItem2");
      this.menuItem2.Index = 0;
      this.menuItem2.MenuItems.AddRange(new MenuItem[] {
            this.menuItemNew,
            this.menuItemEdit,
            this.menuItemRemove,
            this.menuItem1,
            this.menuItemOptions,
            this.menuItem4,
            this.menuItemExit});
      // 
      // menuItemNew
      // 
      resources.ApplyResources(this.menuItemNew, "menuItemNew");
      this.menuItemNew.Index = 0;
      this.menuItemNew.Click += new System.EventHandler(this.menuItemNew_Click);
      // 
      // menuItemEdit
      // 
      resources.ApplyResources(this.menuItemEdit, "menuItemEdit");
      this.menuItemEdit.Index = 1;
      this.menuItemEdit.Click += new System.EventHandler(this.menuItemEdit_Click);
      // 
      // menuItemRemove
      // 
      resources.ApplyResources(this.menuItemRemove, "menuItemRemove");
      this.menuItemRemove.Index = 2;
      this.menuItemRemove.Click += new System.EventHandler(this.menuItemRemove_Click);
      // 
      // menuItem1
      // 
      resources.ApplyResources(this.menuItem1, "menuItem1");
      this.menuItem1.Index = 3;
      // 
      // menuItemOptions
      // 
      resources.ApplyResources(this.menuItemOptions, "menuItemOptions");
      this.menuItemOptions.Index = 4;
      this.menuItemOptions.Click += new System.EventHandler(this.menuItemOptions_Click);
      // 
      // menuItem4
      // 
      resources.ApplyResources(this.menuItem4, "menuItem4");
      this.menuItem4.Index = 5;
      // 
      // menuItemExit
      // 
      resources.ApplyResources(this.menuItemExit, "menuItemExit");
      this.menuItemExit.Index = 6;
      this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
      // 
      // menuItem5
      // 
      resources.ApplyResources(this.menuItem5, "menuItem5");
      this.menuItem5.Index = 1;
      this.menuItem5.MenuItems.AddRange(new MenuItem[] {
            this.menuItemChooseColumns,
            this.menuItemRefresh});
      // 
      // menuItemChooseColumns
      // 
      resources.ApplyResources(this.menuItemChooseColumns, "menuItemChooseColumns");
      this.menuItemChooseColumns.Index = 0;
      this.menuItemChooseColumns.Click += new System.EventHandler(this.menuItemChooseColumns_Click);
      // 
      // menuItemRefresh
      // 
      resources.ApplyResources(this.menuItemRefresh, "menuItemRefresh");
      this.menuItemRefresh.Index = 1;
      this.menuItemRefresh.Click += new System.EventHandler(this.menuItemRefresh_Click);
      // 
      // menuItem3
      // 
      resources.ApplyResources(this.menuItem3, "menuItem3");
      this.menuItem3.Index = 2;
      this.menuItem3.MenuItems.AddRange(new MenuItem[] {
            this.menuItemStartService,
            this.menuItemStopService,
            this.menuItemPauseService});
      // 
      // menuItemStartService
      // 
      resources.ApplyResources(this.menuItemStartService, "menuItemStartService");
      this.menuItemStartService.Index = 0;
      this.menuItemStartService.Click += new System.EventHandler(this.menuItemStartService_Click);
      // 
      // menuItemStopService
      // 
      resources.ApplyResources(this.menuItemStopService, "menuItemStopService");
      this.menuItemStopService.Index = 1;
      this.menuItemStopService.Click += new System.EventHandler(this.menuItemStopService_Click);
      // 
      // menuItemPauseService
      // 
      resources.ApplyResources(this.menuItemPauseService, "menuItemPauseService");
      this.menuItemPauseService.Index = 2;
      this.menuItemPauseService.Click += new System.EventHandler(this.menuItemPauseService_Click);
      // 
      // menuItem7
      // 
      resources.ApplyResources(this.menuItem7, "menuItem7");
      this.menuItem7.Index = 3;
      this.menuItem7.MenuItems.AddRange(new MenuItem[] {
            this.menuItemHelpContents,
            this.menuItem9,
            this.menuItemAboutImportAgent});
      // 
      // menuItemHelpContents
      // 
      resources.ApplyResources(this.menuItemHelpContents, "menuItemHelpContents");
      this.menuItemHelpContents.Index = 0;
      this.menuItemHelpContents.Click += new System.EventHandler(this.menuItemHelpContents_Click);
      // 
      // menuItem9
      // 
      resources.ApplyResources(this.menuItem9, "menuItem9");
      this.menuItem9.Index = 1;
      // 
      // menuItemAboutImportAgent
      // 
      resources.ApplyResources(this.menuItemAboutImportAgent, "menuItemAboutImportAgent");
      this.menuItemAboutImportAgent.Index = 2;
      this.menuItemAboutImportAgent.Click += new System.EventHandler(this.menuItemAboutImportAgent_Click);
      // 
      // statusBar
      // 
      resources.ApplyResources(this.statusBar, "statusBar");
      this.statusBar.Name = "statusBar";
      this.statusBar.Panels.AddRange(new StatusBarPanel[] {
            this.statusBarPanel1});
      this.statusBar.ShowPanels = true;
      // 
      // statusBarPanel1
      // 
      resources.ApplyResources(this.statusBarPanel1, "statusBarPanel1");
      this.statusBarPanel1.AutoSize = StatusBarPanelAutoSize.Spring;
      // 
      // serviceController
      // 
      try
      {
        this.serviceController.ServiceName = "Obnevio Import Agent Service";
      }
      catch (NotImplementedException)
      {
        // No service manager (Mono): RefreshServiceButtons then disables the service commands.
      }
      // 
      // ProfileDlg
      // 
      resources.ApplyResources(this, "$this");
      this.Menu = this.mainMenu;
      this.Controls.Add(this.toolBar);
      this.Controls.Add(this.lvProfiles);
      this.Controls.Add(this.statusBar);
      this.Name = "ProfileDlg";
      this.Closing += new System.ComponentModel.CancelEventHandler(this.ProfileDlg_Closing);
      this.Load += new System.EventHandler(this.ProfileDlg_Load);
      ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    /// <summary>
    /// Titles combine two resource strings with a space between them; for example, the About item
    /// becomes the "about" text followed by the agent name.
    /// </summary>
    private void InitializeStrings()
    {
      this.Text = String.Format("{0} {1}", DialogResources.Str_Import_Agent,
        DialogResources.ProfileDlg_Title);

      menuItem1.Text = DialogResources.ProfileDlg_menuItem1;
      menuItem2.Text = DialogResources.ProfileDlg_menuItem2;
      menuItem3.Text = DialogResources.ProfileDlg_menuItem3;
      menuItem4.Text = DialogResources.ProfileDlg_menuItem4;
      menuItem5.Text = DialogResources.ProfileDlg_menuItem5;
      menuItem7.Text = DialogResources.ProfileDlg_menuItem7;
      menuItem9.Text = DialogResources.ProfileDlg_menuItem9;
      menuItemAboutImportAgent.Text = String.Format("{0} {1}", DialogResources.ProfileDlg_menuItemAbout, DialogResources.Str_Import_Agent);
      menuItemChooseColumns.Text = DialogResources.ProfileDlg_menuItemChooseColumns;
      menuItemEdit.Text = DialogResources.ProfileDlg_menuItemEdit;
      menuItemExit.Text = DialogResources.ProfileDlg_menuItemExit;
      menuItemHelpContents.Text = DialogResources.ProfileDlg_menuItemHelpContents;
      menuItemNew.Text = DialogResources.ProfileDlg_menuItemNew;
      menuItemOptions.Text = DialogResources.ProfileDlg_menuItemOptions;
      menuItemPauseService.Text = DialogResources.ProfileDlg_menuItemPauseService;
      menuItemRefresh.Text = DialogResources.ProfileDlg_menuItemRefresh;
      menuItemRemove.Text = DialogResources.ProfileDlg_menuItemRemove;
      menuItemStartService.Text = DialogResources.ProfileDlg_menuItemStartService;
      menuItemStopService.Text = DialogResources.ProfileDlg_menuItemStopService;

      toolBarButtonAdd.ToolTipText = DialogResources.ProfileDlg_BtnAddToolTip;
      toolBarButtonEdit.ToolTipText = DialogResources.ProfileDlg_BtnEditToolTip;
      toolBarButtonPauseService.ToolTipText = DialogResources.ProfileDlg_BtnPauseServiceToolTip;
      toolBarButtonRemove.ToolTipText = DialogResources.ProfileDlg_BtnRemoveToolTip;
      toolBarButtonStartService.ToolTipText = DialogResources.ProfileDlg_BtnStartServiceToolTip;
      toolBarButtonStopService.ToolTipText = DialogResources.ProfileDlg_BtnStopServiceToolTip;
    }

    /// <summary>
    /// Any exception from the three persistence calls, the column setup or the first refresh is
    /// reported with the IACouldNotStart message, and the form is then disposed.
    /// </summary>
    private void ProfileDlg_Load(object sender, System.EventArgs e)
    {
      try
      {
        // These run before any profile or column is read, so the list is built from data that the
        // rights, upgrade and settings-copy steps have already handled.
        Persistence.CheckRights();
        Persistence.CheckUpgrade();
        Persistence.CopySettingsFromIA8();

        // Start Add Columns
        ArrayList sortableList = new ArrayList();
        // Lists every column type; the menu order then comes from ColTypeComparer, not from the
        // order in which the enum is declared.
        foreach (ProfileColumnHeader.ProfileColumnType type in Enum.GetValues(typeof(ProfileColumnHeader.ProfileColumnType)))
        {
          // Unknown (no column) is excluded from the column choices, so it is never offered in the header menu.
          if (type == ProfileColumnHeader.ProfileColumnType.Unknown)
            continue;
          sortableList.Add(type);
        }
        sortableList.Sort(new ColTypeComparer());

        foreach (ProfileColumnHeader.ProfileColumnType type in sortableList)
        {
          // Every column menu item shares cmnuColumnsMenuItem_Click and tells itself apart by its
          // ColType.
          cmnuColumns.MenuItems.Add(new ProfileColumnMenuItem(type, new System.EventHandler(this.cmnuColumnsMenuItem_Click)));
        }
        // End Add Columns

        RefreshColumnsAndProfileList();
        // Sets the service commands from the live status; if the service cannot be queried, they
        // all end up disabled.
        RefreshServiceButtons();
      }
      catch (Exception ex)
      {
        string message = String.Format(Library.Resources.ResMan.GetString("IACouldNotStart"),
          ex.Message);
        MessageBoxUtil.ShowMessage(this, message, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        Dispose(true);
      }
    }

    /// <summary>
    /// The separator and any button not listed fall through without acting. Any exception from the
    /// called action is shown in a stop box.
    /// </summary>
    private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
    {
      try
      {
        if (e.Button == toolBarButtonAdd)
        {
          AddProfile();
        }
        else if (e.Button == toolBarButtonEdit)
        {
          EditProfile();
        }
        else if (e.Button == toolBarButtonRemove)
        {
          RemoveProfile();
        }
        else if (e.Button == toolBarButtonStartService)
        {
          StartService();
        }
        else if (e.Button == toolBarButtonStopService)
        {
          StopService();
        }
        else if (e.Button == toolBarButtonPauseService)
        {
          PauseService();
        }
      }
      catch (Exception ex)
      {
        MessageBoxUtil.ShowMessage(this, ex.Message,
          MessageBoxButtons.OK, MessageBoxIcon.Stop);
      }
    }

    private void menuItemNew_Click(object sender, System.EventArgs e)
    {
      AddProfile();
    }

    private void menuItemEdit_Click(object sender, System.EventArgs e)
    {
      EditProfile();
    }

    private void menuItemRemove_Click(object sender, System.EventArgs e)
    {
      RemoveProfile();
    }

    /// <summary>
    /// A restart is offered only when the options dialog returned OK, reported changes, and the
    /// service is running.
    /// </summary>
    private void menuItemOptions_Click(object sender, System.EventArgs e)
    {
      try
      {
        OptionsDlg dlgOptions = new OptionsDlg();
        DialogResult result = dlgOptions.ShowDialog(this);
        if (result == DialogResult.OK)
        {
          bool bRestart = dlgOptions.HadChanges;
          if (bRestart && serviceController.Status == ServiceControllerStatus.Running)
          {
            if (MessageBoxUtil.ShowMessage(this, Library.Resources.ResMan.GetString("SettingsChanged"),
              MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
              // StopService catches and shows its own errors, so StartService still runs after a
              // failed stop.
              StopService();
              StartService();
            }
          }
        }
      }
      catch (Exception ex)
      {
        MessageBoxUtil.ShowMessage(this, ex.Message,
          MessageBoxButtons.OK, MessageBoxIcon.Stop);
      }
    }

    private void menuItemExit_Click(object sender, System.EventArgs e)
    {
      // Closing raises ProfileDlg_Closing, which saves the column layout.
      Close();
    }

    private void menuItemStartService_Click(object sender, System.EventArgs e)
    {
      StartService();
    }

    private void menuItemStopService_Click(object sender, System.EventArgs e)
    {
      StopService();
    }

    private void menuItemPauseService_Click(object sender, System.EventArgs e)
    {
      PauseService();
    }

    /// <summary>
    /// If no profiles exist, the copy-choice dialog is skipped. The same happens when the dialog
    /// returns OK with an empty SelectedProfile, so newProfileCopyTemplate stays empty and a blank
    /// profile is created after a login. Cancelling the copy choice returns without doing anything.
    /// </summary>
    private void AddProfile()
    {
      string newProfileCopyTemplate = null;
      List<string> existingProfileNames = ProfileSerializer.GetProfileNames();
      if (existingProfileNames.Count > 0)
      {
        using (NewProfileDlg dlgNewProfile = new NewProfileDlg(existingProfileNames))
        {
          DialogResult result = dlgNewProfile.ShowDialog(this);
          if (result != DialogResult.OK)
          {
            return;
          }

          newProfileCopyTemplate = dlgNewProfile.SelectedProfile;
        }
      }

      if (!String.IsNullOrEmpty(newProfileCopyTemplate))
      {
        #region [DOTNET-5803] Copying existing profile does login prompt and copy everything except name, monitored directory and export directory
        Session session = null;
        try
        {
          // The template is loaded and converted into an editable profile, then marked as a new
          // profile to save with a count of one, so the copy gets its own name rather than
          // replacing the template.
          Model.IProfileInfo newProfile = ProfileAdapterUtil.ConvertToConfigProfile(ProfileSerializer.LoadProfile(newProfileCopyTemplate, true));
          newProfile.ExistingProfileNames = ProfileSerializer.GetProfileNames();
          newProfile.SaveNewProfile = true;
          newProfile.ProfileCount = 1;
          newProfile.ProfileCountChanged = true;

          // try with the stored connection information first, then prompt with the login dialog if it doesn't work
          try
          {
            // With no stored user name, the session call is told to work without one, using the
            // same flag LoginDlg gets below.
            bool noUserName = string.IsNullOrEmpty(newProfile.UserName);
            // An empty CloudAccountId selects a server session; otherwise a cloud session is used,
            // and when no host is stored the host falls back to the default for that account.
            if (string.IsNullOrEmpty(newProfile.CloudAccountId))
            {
              session = RepositoryUtil.RepUtil.GetSession(newProfile.LFServerName, newProfile.RepositoryName, newProfile.UserName, newProfile.UserPassword, newProfile.IsSSL, noUserName, null);
            }
            else
            {
              string cloudHost = newProfile.CloudHost;
              if (string.IsNullOrEmpty(cloudHost))
              {
                cloudHost = RepositoryUtil.RepUtil.GetDefaultCloudHost(newProfile.CloudAccountId);
              }
              session = RepositoryUtil.RepUtil.GetCloudSession(cloudHost, newProfile.CloudAccountId, newProfile.UserName, newProfile.UserPassword);
            }
          }
          catch { }
          // Every failure of the silent connect is swallowed above, so any error and any missing
          // credential both lead here, to a LoginDlg filled in from the template's details.
          if (session == null) //couldn't connect or need username and password so prompt for login
          {
            // The dialog's returned values overwrite the template's connection fields only on OK,
            // so the copy keeps whatever server, account and user were actually used to log in.
            LoginDlg dlgLogin = new LoginDlg(!string.IsNullOrEmpty(newProfile.CloudAccountId), newProfile.CloudAccountId, newProfile.LFServerName, newProfile.RepositoryName, newProfile.IsSSL, string.IsNullOrEmpty(newProfile.UserName), newProfile.UserName);
            dlgLogin.StartPosition = FormStartPosition.CenterParent;
            if (dlgLogin.ShowDialog(this) == DialogResult.OK)
            {
              session = dlgLogin.IASession;
              newProfile.LFServerName = dlgLogin.strServer;
              newProfile.CloudAccountId = dlgLogin.strCloudAccountId;
              newProfile.UserName = dlgLogin.strUsername;
              newProfile.UserPassword = dlgLogin.strPassword;
              newProfile.IsSSL = dlgLogin.bUseSSL;
              newProfile.RASession = session;
              newProfile.CloudHost = dlgLogin.CloudHost;
              newProfile.RepositoryName = dlgLogin.strRepository;
            }
          }
          if (session == null) //user cancelled or an error happended
          {
            return;
          }

          // Set again here because a silent connect does not store the session on the profile.
          newProfile.RASession = session;
          // The names are read again after the login, so profiles created while the dialogs were
          // open are still counted against the new name.
          newProfile.ExistingProfileNames = ProfileSerializer.GetProfileNames();

          ShowProfileDialog(newProfile);
          // Runs whatever the dialog's outcome; the session is logged out only while still
          // connected and is then detached from the profile.
          if (newProfile.RASession != null)
          {
            if (newProfile.RASession.IsConnected)
              newProfile.RASession.LogOut();
            newProfile.RASession = null;
          }
        }
        #endregion
        catch (Exception ex)
        {
          // Any session obtained before the failure is logged out here, so an error in the detail
          // dialog does not leave a connection open.
          if (session != null)
          {
            if (session.IsConnected)
              session.LogOut();
            session = null;
          }
          MessageBoxUtil.ShowMessage(this, ex.Message,
            MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
      }
      else
      {
        // [330926] Import Agent does not automatically use Windows Authentication if multiple authentication methods available on server
        Session session = null;
        IProfileInfo newProfile = new ProfileDetail();
        newProfile.ExistingProfileNames = ProfileSerializer.GetProfileNames();
        try
        {
          // All fields start empty and the no-user-name flag is true, so the user enters every
          // connection detail.
          LoginDlg dlgLogin = new LoginDlg(false, "", "", "", false, true, "");
          dlgLogin.StartPosition = FormStartPosition.CenterParent;
          // Set before ShowDialog so the dialog opens with this choice already made.
          dlgLogin.bWindowsAuthentication = true;
          if (dlgLogin.ShowDialog(this) == DialogResult.OK)
          {
            session = dlgLogin.IASession;
            newProfile.LFServerName = dlgLogin.strServer;
            newProfile.CloudHost = dlgLogin.CloudHost;
            newProfile.CloudAccountId = dlgLogin.strCloudAccountId;
            newProfile.UserName = dlgLogin.strUsername;
            newProfile.UserPassword = dlgLogin.strPassword;
            newProfile.IsSSL = dlgLogin.bUseSSL;
            newProfile.RASession = session;
            newProfile.RepositoryName = dlgLogin.strRepository;
          }
          // Reached on cancel, or when the dialog returns OK without a session; in both cases no
          // profile dialog opens.
          if (session == null) //user cancelled or an error happended
          {
            return;
          }

          ShowProfileDialog(newProfile);
          if (newProfile.RASession != null)
          {
            if (newProfile.RASession.IsConnected)
              newProfile.RASession.LogOut();
            newProfile.RASession = null;
          }
        }
        catch (Exception ex)
        {
          if (session != null)
          {
            if (session.IsConnected)
              session.LogOut();
            session = null;
            // Unlike the copy path, the profile's reference is cleared here too, because
            // newProfile outlives the try block.
            newProfile.RASession = null;
          }
          MessageBoxUtil.ShowMessage(this, ex.Message,
            MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
      }
    }

    /// <summary>
    /// Opens the WPF profile dialog for the profile. Kept out of AddProfile and EditProfile so that
    /// their WinForms steps (copy choice, log-in) run where WPF cannot be loaded (Mono).
    /// </summary>
    private void ShowProfileDialog(IProfileInfo profile)
    {
      // The view model wraps the profile, and the WPF window is built from it. WindowInteropHelper
      // then makes this WinForms form the owner of that window.
      DetailProfileContainerViewModel newProfileContainerViewModel =
        new DetailProfileContainerViewModel(profile);
      DetailProfileContainer detailProfileContainer = new DetailProfileContainer(newProfileContainerViewModel);
      WindowInteropHelper wih = new WindowInteropHelper(detailProfileContainer);
      wih.Owner = this.Handle;
      // Each tab gets the container window as its Owner, after the interop owner is set and before
      // the window is shown.
      foreach (ITabViewModel tabViewModel in newProfileContainerViewModel.AllTabsViewModels)
      {
        tabViewModel.Owner = detailProfileContainer;
      }
      // ShowDialog returns a nullable bool; null and false both count as not saved, so only a true
      // result reloads the list.
      if (detailProfileContainer.ShowDialog().GetValueOrDefault())
      {
        RefreshProfileList();
      }
    }

    /// <summary>
    /// Does nothing when no row is selected. With several rows selected, only the first selected
    /// item is edited.
    /// </summary>
    private void EditProfile()
    {
      Session session = null;
      try
      {
        if (lvProfiles.SelectedIndices.Count > 0)
        {
          // The row's strProfileName is the key used to load the stored profile, so the editor
          // works on saved data rather than on the values shown in the list.
          IProfileInfo profile = ProfileAdapterUtil.ConvertToConfigProfile(ProfileSerializer.LoadProfile(((ProfileListViewItem)lvProfiles.SelectedItems[0]).strProfileName, true));
          try
          {
            // by the time an exception is thrown, we haven't gotten the opportunity to set the repository on the session
            // so there's no point in trying to log out.
            bool noUserName = string.IsNullOrEmpty(profile.UserName);
            if (string.IsNullOrEmpty(profile.CloudAccountId))
            {
              session = RepositoryUtil.RepUtil.GetSession(profile.LFServerName, profile.RepositoryName, profile.UserName, profile.UserPassword, profile.IsSSL, noUserName, null);
            }
            else
            {
              string cloudHost = profile.CloudHost;
              if (string.IsNullOrEmpty(cloudHost))
              {
                cloudHost = RepositoryUtil.RepUtil.GetDefaultCloudHost(profile.CloudAccountId);
              }
              session = RepositoryUtil.RepUtil.GetCloudSession(cloudHost, profile.CloudAccountId, profile.UserName, profile.UserPassword);
            }
          }
          catch { }
          // As in AddProfile, any failed or skipped silent connect leads here, to a login dialog
          // filled in from the profile.
          if (session == null) //couldn't connect or need username and password so prompt for login
          {
            LoginDlg dlgLogin = new LoginDlg(!string.IsNullOrEmpty(profile.CloudAccountId), profile.CloudAccountId, profile.LFServerName, profile.RepositoryName, profile.IsSSL, string.IsNullOrEmpty(profile.UserName), profile.UserName);
            dlgLogin.StartPosition = FormStartPosition.CenterParent;
            if (dlgLogin.ShowDialog(this) == DialogResult.OK)
            {
              session = dlgLogin.IASession;
              profile.LFServerName = dlgLogin.strServer;
              profile.CloudAccountId = dlgLogin.strCloudAccountId;
              profile.UserName = dlgLogin.strUsername;
              profile.UserPassword = dlgLogin.strPassword;
              profile.IsSSL = dlgLogin.bUseSSL;
              profile.RASession = session;
              profile.CloudHost = dlgLogin.CloudHost;
              profile.RepositoryName = dlgLogin.strRepository;
            }
          }
          if (session == null) //user cancelled or an error happended
          {
            return;
          }
          // The profile needs the session whether it came from the silent connect or from
          // LoginDlg.
          profile.RASession = session;
          // The current names are given to the editor so that a rename can be checked against the
          // other profiles.
          profile.ExistingProfileNames = ProfileSerializer.GetProfileNames();

          ShowProfileDialog(profile);
          if (profile.RASession != null)
          {
            if (profile.RASession.IsConnected)
              profile.RASession.LogOut();
            profile.RASession = null;
          }
        }
      }
      catch (Exception ex)
      {
        // A session obtained before a later failure is logged out here so that it does not stay
        // open.
        if (session != null)
        {
          if (session.IsConnected)
            session.LogOut();
          session = null;
        }
        MessageBoxUtil.ShowMessage(this, ex.Message,
          MessageBoxButtons.OK, MessageBoxIcon.Stop);
      }
    }

    /// <summary>
    /// The single-item prompt shows the profile's name; any other count uses the plural prompt with
    /// the number of selected rows. Only an answer of No stops the removal.
    /// </summary>
    private void RemoveProfile()
    {
      try
      {
        if (lvProfiles.SelectedItems.Count == 1)
        {
          DialogResult result = MessageBoxUtil.ShowMessage(this, String.Format(Library.Resources.ResMan.GetString("ConfirmDeleteProfile"),
            ((ProfileListViewItem)lvProfiles.SelectedItems[0]).strProfileName),
            MessageBoxButtons.YesNo, MessageBoxIcon.Question);

          if (result == DialogResult.No)
            return;
        }
        else
        {
          DialogResult result = MessageBoxUtil.ShowMessage(this, String.Format(Library.Resources.ResMan.GetString("ConfirmDeleteProfiles"),
            lvProfiles.SelectedItems.Count.ToString()),
            MessageBoxButtons.YesNo, MessageBoxIcon.Question);

          if (result == DialogResult.No)
            return;
        }
        bool bRefresh = false;
        // Each selected profile is deleted by name. If one deletion throws, the earlier ones stay
        // deleted, the list is not reloaded, and the error is shown.
        foreach (int index in lvProfiles.SelectedIndices)
        {
          ProfileSerializer.DeleteProfile(((ProfileListViewItem)lvProfiles.Items[index]).strProfileName);
          bRefresh = true;
        }
        if (bRefresh)
          RefreshProfileList();
      }
      catch (Exception ex)
      {
        MessageBoxUtil.ShowMessage(this, ex.Message,
          MessageBoxButtons.OK, MessageBoxIcon.Stop);
      }
    }

    /// <summary>
    /// A stopped service is started and a paused one is continued; in any other status, nothing is
    /// sent and only the wait below runs. The status text is cleared afterwards whether or not the
    /// action failed.
    /// </summary>
    private void StartService()
    {
      statusBar.Panels[0].Text = ResMan.GetString("StartingService");

      try
      {
        serviceController.Refresh();
        if (serviceController.Status == ServiceControllerStatus.Stopped)
        {
          serviceController.Start();
        }
        else if (serviceController.Status == ServiceControllerStatus.Paused)
        {
          serviceController.Continue();
        }

        // Waits up to 60 seconds for Running; an already running service returns at once.
        WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 0, 60));

        // Runs only on success; after a failure, the buttons keep their earlier state until the
        // next refresh.
        RefreshServiceButtons();
      }
      catch (Exception ex)
      {
        MessageBoxUtil.ShowMessage(this, ex.Message,
          MessageBoxButtons.OK, MessageBoxIcon.Stop);
      }

      statusBar.Panels[0].Text = "";
    }

    /// <summary>
    /// Polls every 200 milliseconds. Any status other than the target or a pending state throws at
    /// once, and a pending state that lasts longer than the timeout throws TimeoutException. For
    /// example, StartPending for 61 seconds against a 60-second timeout throws after about 300
    /// polls.
    /// </summary>
    private void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
    {
      DateTime start = DateTime.UtcNow;

      serviceController.Refresh();
      while (serviceController.Status != desiredStatus)
      {
        if ((serviceController.Status != ServiceControllerStatus.ContinuePending) &&
            (serviceController.Status != ServiceControllerStatus.PausePending) &&
            (serviceController.Status != ServiceControllerStatus.StartPending) &&
            (serviceController.Status != ServiceControllerStatus.StopPending))
        {
          throw new Exception(DialogResources.STR_StartService_Error);
        }

        // Time is checked only while the status is pending, so a service that reaches the target
        // at any point before the check returns normally.
        if (DateTime.UtcNow - start > timeout)
        {
          throw new System.TimeoutException(DialogResources.STR_StartService_TimeOut);
        }

        System.Threading.Thread.Sleep(200);
        serviceController.Refresh();
      }
    }

    /// <summary>
    /// Only a running or paused service is sent the stop command; in any other status, the method
    /// only sets and clears the status text.
    /// </summary>
    private void StopService()
    {
      statusBar.Panels[0].Text = ResMan.GetString("StoppingService");

      try
      {
        serviceController.Refresh();
        if (serviceController.Status == ServiceControllerStatus.Running ||
          serviceController.Status == ServiceControllerStatus.Paused)
        {
          serviceController.Stop();

          WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 0, 60));

          RefreshServiceButtons();
        }
      }
      catch (Exception ex)
      {
        MessageBoxUtil.ShowMessage(this, ex.Message,
          MessageBoxButtons.OK, MessageBoxIcon.Stop);
      }

      statusBar.Panels[0].Text = "";
    }

    /// <summary>
    /// Only a running service is paused; any other status leaves both the service and the buttons
    /// unchanged.
    /// </summary>
    private void PauseService()
    {
      statusBar.Panels[0].Text = ResMan.GetString("PausingService");

      try
      {
        serviceController.Refresh();
        if (serviceController.Status == ServiceControllerStatus.Running)
        {
          serviceController.Pause();

          WaitForStatus(ServiceControllerStatus.Paused, new TimeSpan(0, 0, 0, 60));

          RefreshServiceButtons();
        }
      }
      catch (Exception ex)
      {
        MessageBoxUtil.ShowMessage(this, ex.Message,
          MessageBoxButtons.OK, MessageBoxIcon.Stop);
      }

      statusBar.Panels[0].Text = ResMan.GetString("");
    }

    /// <summary>
    /// Columns are rebuilt from the saved layout; when nothing is saved, the four default columns
    /// Name, MonitoredDirectory, Schedule and Repository are used. The rows are then reloaded under
    /// the new columns.
    /// </summary>
    private void RefreshColumnsAndProfileList()
    {
      lvProfiles.Items.Clear();
      lvProfiles.Columns.Clear();
      
      ICollection columns = ProfileColumnPersistence.LoadColumns();
      if (columns.Count > 0)
      {
        foreach (ProfileColumnHeader col in columns)
        {
          lvProfiles.Columns.Add(col);
        }
      }
      else
      {
        lvProfiles.Columns.Add(new ProfileColumnHeader(ProfileColumnHeader.ProfileColumnType.Name));
        lvProfiles.Columns.Add(new ProfileColumnHeader(ProfileColumnHeader.ProfileColumnType.MonitoredDirectory));
        lvProfiles.Columns.Add(new ProfileColumnHeader(ProfileColumnHeader.ProfileColumnType.Schedule));
        lvProfiles.Columns.Add(new ProfileColumnHeader(ProfileColumnHeader.ProfileColumnType.Repository));
      }
      RefreshProfileList();
    }

    /// <summary>
    /// Clearing the items also clears the selection, so the RefreshProfileButtons call at the end
    /// always disables edit and remove.
    /// </summary>
    private void RefreshProfileList()
    {
      lvProfiles.Items.Clear();
      try
      {
        // Updated before the names are listed, so profiles added or removed on disk since the last
        // refresh are included.
        ProfileSerializer.UpdateNamePathDict();
        foreach (string name in ProfileSerializer.GetProfileNames())
        {
          // A profile that fails to load is skipped on its own, so one bad file does not stop the
          // others from being listed.
          try
          {
            Profile profile = ProfileSerializer.LoadProfile(name, true);
            // Profiles with schema version "1.0" are loaded but not shown.
            if (profile.SchemaVersion != "1.0")
            { //[PIC-4755]_21_Cleanup - ImportAgent1.0 remnants 
              // Each row is built against the current columns, so its cells follow the order and
              // set of columns at this moment.
              lvProfiles.Items.Add(new ProfileListViewItem(profile, lvProfiles.Columns));
            }
          }
          catch (Exception)
          {
            //ignore these exceptions for now
          }
        }
      }
      catch (Exception ex)
      {
        MessageBoxUtil.ShowMessage(this, ex.Message,
          MessageBoxButtons.OK, MessageBoxIcon.Stop);
      }
      RefreshProfileButtons();
    }

    /// <summary>
    /// Pending states fall to the default case and disable all three commands. Any exception, such
    /// as no service of this name being installed, does the same.
    /// </summary>
    private void RefreshServiceButtons()
    {
      try
      {
        serviceController.Refresh();
        switch (serviceController.Status)
        {
          case ServiceControllerStatus.Running:
            toolBarButtonStartService.Enabled = false;
            toolBarButtonStopService.Enabled = true;
            toolBarButtonPauseService.Enabled = true;

            menuItemStartService.Enabled = false;
            menuItemStopService.Enabled = true;
            menuItemPauseService.Enabled = true;
            break;
          case ServiceControllerStatus.Stopped:
            toolBarButtonStartService.Enabled = true;
            toolBarButtonStopService.Enabled = false;
            toolBarButtonPauseService.Enabled = false;

            menuItemStartService.Enabled = true;
            menuItemStopService.Enabled = false;
            menuItemPauseService.Enabled = false;
            break;
          // Start stays enabled because StartService sends Continue to a paused service.
          case ServiceControllerStatus.Paused:
            toolBarButtonStartService.Enabled = true;
            toolBarButtonStopService.Enabled = true;
            toolBarButtonPauseService.Enabled = false;

            // If paused, the Start button will act as a "Continue" button.

            menuItemStartService.Enabled = true;
            menuItemStopService.Enabled = true;
            menuItemPauseService.Enabled = false;
            break;
          default:
            toolBarButtonStartService.Enabled = false;
            toolBarButtonStopService.Enabled = false;
            toolBarButtonPauseService.Enabled = false;

            menuItemStartService.Enabled = false;
            menuItemStopService.Enabled = false;
            menuItemPauseService.Enabled = false;
            break;
        }
      }
      catch (Exception)
      {
        toolBarButtonStartService.Enabled = false;
        toolBarButtonStopService.Enabled = false;
        toolBarButtonPauseService.Enabled = false;

        menuItemStartService.Enabled = false;
        menuItemStopService.Enabled = false;
        menuItemPauseService.Enabled = false;
      }
    }

    /// <summary>
    /// Add is always available; edit and remove need at least one selected row.
    /// </summary>
    private void RefreshProfileButtons()
    {
      toolBarButtonAdd.Enabled = true;
      menuItemNew.Enabled = true;
      if (lvProfiles.SelectedIndices.Count > 0)
      {
        toolBarButtonEdit.Enabled = true;
        toolBarButtonRemove.Enabled = true;
        menuItemEdit.Enabled = true;
        menuItemRemove.Enabled = true;
      }
      else
      {
        toolBarButtonEdit.Enabled = false;
        toolBarButtonRemove.Enabled = false;
        menuItemEdit.Enabled = false;
        menuItemRemove.Enabled = false;
      }
    }

    private void lvProfiles_DoubleClick(object sender, System.EventArgs e)
    {
      // Only acts when the double-click left a row selected.
      if (lvProfiles.SelectedItems.Count > 0)
        EditProfile();
    }

    /// <summary>
    /// A right-click in the top 18 pixels of the list counts as a header click. For example, a
    /// click at y=10 shows every column item, checked when its column is present, while a click at
    /// y=40 hides every item.
    /// </summary>
    private void cmnuColumns_Popup(object sender, EventArgs e)
    {
      Point ptClick = lvProfiles.PointToClient(Control.MousePosition);
      Rectangle rectHeader = new Rectangle(0, 0, lvProfiles.Width, 18);
      if (rectHeader.Contains(ptClick))
      {
        foreach (ProfileColumnMenuItem col in cmnuColumns.MenuItems)
        {
          col.Visible = true;
          // See if there is already a column added for this type
          bool bExists = false;
          foreach (ProfileColumnHeader header in lvProfiles.Columns)
          {
            if (header.ColType == col.ColType)
            {
              bExists = true;
              break;
            }
          }

          if (bExists)
          {
            col.Checked = true;
          }
          else
          {
            col.Checked = false;
          }
        }
      }
      else
      {
        foreach (MenuItem item in cmnuColumns.MenuItems)
        {
          item.Visible = false;
        }
      }
    }

    private void cmnuColumnsMenuItem_Click(object sender, System.EventArgs e)
    {
      // The sender is always a ProfileColumnMenuItem, because only those items are wired to this
      // handler.
      ProfileColumnMenuItem menuItem = (ProfileColumnMenuItem)sender;

      // Determine whether the column is previously added
      bool bFound = false;
      int index = -1;
      foreach (ProfileColumnHeader col in lvProfiles.Columns)
      {
        if (col.ColType == menuItem.ColType)
        {
          bFound = true;
          index = col.Index;
          break;
        }
      }
      // The command toggles: a column that is present is removed and the method returns without
      // reloading rows, while a missing column is appended at the end.
      if (bFound)
      {
        // remove the header
        lvProfiles.Columns.RemoveAt(index);
        return;
      }
      else
      {
        lvProfiles.Columns.Add(new ProfileColumnHeader(menuItem.ColType));
      }
      RefreshProfileList(); // Makes sure any newly added columns will be populated
    }

    /// <summary>
    /// e.Cancel is never set, so the form closes even if saving the columns fails.
    /// </summary>
    private void ProfileDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      SaveColumns();
    }

    private void lvProfiles_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      RefreshProfileButtons();
    }

    /// <summary>
    /// Failures are shown with the ErrSaveColumnOrder message and go no further, so callers such as
    /// Closing and Refresh carry on.
    /// </summary>
    private void SaveColumns()
    {
      try
      {
        ProfileColumnPersistence.SaveColumns(this.lvProfiles);
      }
      catch (Exception ex)
      {
        string message = String.Format(Library.Resources.ResMan.GetString("ErrSaveColumnOrder"),
          ex.Message);
        MessageBoxUtil.ShowMessage(this, message, MessageBoxButtons.OK, MessageBoxIcon.Stop);
      }
    }

    private void menuItemChooseColumns_Click(object sender, System.EventArgs e)
    {
      try
      {
        // save current column order first.
        ProfileColumnPersistence.SaveColumns(this.lvProfiles);
        ChooseColumnsDlg dlgColumns = new ChooseColumnsDlg();
        if (dlgColumns.ShowDialog(this) == DialogResult.OK)
        {
          // reload the column order and re-populate the listview.
          RefreshColumnsAndProfileList();
        }
      }
      catch (Exception ex)
      {
        MessageBoxUtil.ShowMessage(this, ex.Message,
          MessageBoxButtons.OK, MessageBoxIcon.Stop);
      }
    }

    private void menuItemHelpContents_Click(object sender, System.EventArgs e)
    {
      OnlineHelpUtil.OpenHelp(OnlineHelpPage.Overview);
    }

    private void menuItemAboutImportAgent_Click(object sender, System.EventArgs e)
    {
      AboutDlg dlgAbout = new AboutDlg();
      dlgAbout.ShowDialog(this);
    }

    private void menuItemRefresh_Click(object sender, EventArgs e)
    {
      // Saved before the rebuild, because RefreshColumnsAndProfileList reloads the columns from
      // storage and would otherwise drop unsaved column changes.
      SaveColumns();
      RefreshColumnsAndProfileList();
      RefreshServiceButtons();
    }

    private void lvProfiles_KeyDown(object sender, KeyEventArgs e)
    {
      // Enter with no row selected reaches EditProfile, which returns without doing anything.
      if (e.KeyCode == Keys.Enter)
        EditProfile();
    }
  }
}
