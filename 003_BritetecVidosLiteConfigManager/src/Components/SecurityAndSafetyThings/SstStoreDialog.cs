/*
 * Lists the apps licensed through an online app store, with details, per-device license state and
 * actions to download an app package, claim licenses for devices, save license files and remove
 * licenses. Every store call goes through one shared ApiCallTasks queue: each reply arrives in
 * OnApiRequestResponse, which is marshalled to the UI thread and dispatched on the queue's ID. A
 * handler for one step often starts the next step. On load the chain runs license quantities, then
 * app info per app, then the licenses of each app, then fills the app tree. Claim and remove reuse
 * the tail of that chain, and m_processedApp tells the final step which refresh to run.
 */
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Button = System.Windows.Forms.Button;
using Label = System.Windows.Forms.Label;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using static Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.OnvifSettingsAppManagement;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Components.SecurityAndSafetyThings
{
  /// <summary>
  /// Owns all store state for one dialog session: cached quantities, app infos and licenses, plus
  /// the task queue and the progress timer. It subscribes to the store's events in the constructor
  /// and unsubscribes in FormClosing.
  /// </summary>
  public class SstStoreDialog : Form
  {
    /// <summary>
    /// Runs a sequence of API requests one at a time. Next sends the following request, and the
    /// response handler must call Next again to advance. ID names the whole batch, so the response
    /// handler can tell which kind of reply it got.
    /// </summary>
    public class ApiCallTasks
    {
      /// <summary>
      /// Requests of the current batch, in send order. Init empties the list.
      /// </summary>
      private List<SstStoreDialog.ApiCallItem> m_apiCallItems;
      /// <summary>
      /// Position of the request most recently sent. It starts at -1 so that the first Next moves
      /// it to 0.
      /// </summary>
      private int m_index;
      /// <summary>
      /// Store that actually sends the requests; this class only sequences them.
      /// </summary>
      private SstStore m_sstStore;

      /// <summary>
      /// Batch name set by Init. The dialog uses the unresolved endpoint template as the name, for
      /// example "/software/v1/apps/{appId}".
      /// </summary>
      public string ID { get; set; } = "";

      /// <summary>
      /// Resolved path of the request in flight. The response handler compares it with the reply's
      /// ApiCall to drop replies from an older batch. It returns "" when the list is empty or every
      /// item has been used.
      /// </summary>
      public string CurApiCal
      {
        get
        {
          // Past the end means the batch is finished, so no reply can match the "" that is
          // returned here.
          if (this.m_apiCallItems.Count == 0 || this.m_index >= this.m_apiCallItems.Count)
            return "";
          return this.m_apiCallItems[this.m_index].ApiRequest.ApiCall;
        }
      }

      /// <summary>
      /// The queue starts empty and unnamed, and nothing is sent until Init, AddItem and Start have
      /// been called.
      /// </summary>
      public ApiCallTasks(SstStore sstStore)
      {
        this.m_apiCallItems = new List<SstStoreDialog.ApiCallItem>();
        this.m_index = -1;
        this.m_sstStore = sstStore;
      }

      /// <summary>
      /// Discards any unfinished batch before naming the new one. Replies still arriving for the
      /// old batch then no longer match CurApiCal and are ignored.
      /// </summary>
      public void Init(string taskID)
      {
        this.Clear();
        this.ID = taskID;
      }

      /// <summary>
      /// Items are sent in the order they were added.
      /// </summary>
      public void AddItem(SstStoreDialog.ApiCallItem item) => this.m_apiCallItems.Add(item);

      /// <summary>
      /// Resets the index to -1 so the next Start begins again at the first item.
      /// </summary>
      private void Clear()
      {
        this.m_index = -1;
        this.m_apiCallItems.Clear();
        this.ID = "";
      }

      /// <summary>
      /// The return value of Next is ignored here. An empty batch therefore sends nothing and no
      /// reply ever arrives to continue the chain.
      /// </summary>
      public void Start() => this.Next();

      /// <summary>
      /// Advances and sends the next request, or returns false when there is none left. Callers use
      /// false to learn that the batch is complete and to move on to the follow-up step.
      /// </summary>
      public bool Next()
      {
        if (this.m_apiCallItems.Count == 0)
          return false;
        // The index is incremented before the bounds check, so after the last item it stays at
        // Count. CurApiCal then keeps returning "".
        ++this.m_index;
        if (this.m_index >= this.m_apiCallItems.Count)
          return false;
        // Fire-and-forget: the result comes back through the store's apiRequestResponse event, not
        // from this call.
        this.m_sstStore.RequestAsync(this.m_apiCallItems[this.m_index].ApiRequest);
        return true;
      }
    }

    /// <summary>
    /// Wraps one ApiRequest so that placeholders in its path can be filled in before it is queued.
    /// </summary>
    public class ApiCallItem
    {
      public ApiCallItem(ApiRequest apiRequest) => this.ApiRequest = apiRequest;

      public ApiRequest ApiRequest { get; set; }

      /// <summary>
      /// Plain string replacement of every occurrence of key. For example,
      /// "/software/v1/apps/{appId}" with key "{appId}" and value "A7" becomes
      /// "/software/v1/apps/A7".
      /// </summary>
      public void SetParam(string key, string value) => this.ApiRequest.ApiCall = this.ApiRequest.ApiCall.Replace(key, value);
    }

    /// <summary>
    /// Which user action started the current licenses reload; it decides what happens when that
    /// reload ends.
    /// </summary>
    public enum AppProcessTypeEn
    {
      None,
      ClaimLicense,
      RemoveLicense,
    }

    /// <summary>
    /// Remembers the app and action behind a claim or remove. The final licenses reply reads it and
    /// then calls Reset.
    /// </summary>
    public class ProcessedApp
    {
      public string AppID { get; set; } = "";

      public SstStoreDialog.AppProcessTypeEn AppProcess { get; set; }

      /// <summary>
      /// Back to None, so that a later plain licenses reload only rebuilds the app list.
      /// </summary>
      public void Reset()
      {
        this.AppID = "";
        this.AppProcess = SstStoreDialog.AppProcessTypeEn.None;
      }
    }
    /// <summary>
    /// Shown in the installed-version column for a licensed device that does not have the app. The
    /// same text appears literally in SetSelectedAppDetails.
    /// </summary>
    private const string VersionEmptyText = "License installed, app not installed";
    private Button m_buttonDownloadApp;
    private DBTreeListView m_treeViewApps;
    private FilterControl m_filterControl;
    private FlatTabControl.FlatTabControl m_tabControl;
    private TabPage m_tabPageAppDetails;
    private WebBrowser m_webBrowserAppDetails;
    private TabPage m_tabPageDevicesInstalled;
    private DBTreeListView m_treeViewDevicesInstalled;
    private Panel m_panelButtonsInstalled;
    private TabPage m_tabPageDevicesAvailable;
    private DBTreeListView m_treeViewDevicesAvailable;
    private Panel m_panelButtonsAvailable;
    /// <summary>
    /// The three license buttons are created here rather than in InitializeComponent. The
    /// constructor places them on tab pages it builds itself.
    /// </summary>
    private Button m_buttonSaveLicense = new Button();
    private Button m_buttonRemoveLicense = new Button();
    private Button m_buttonClaimLicense = new Button();
    private ToolTip m_toolTip;
    /// <summary>
    /// Filled one app at a time by "/software/v1/apps/{appId}" replies; it becomes the source rows
    /// for SetAppsList.
    /// </summary>
    private List<SSAppInfo> m_appsInfoList = new List<SSAppInfo>();
    /// <summary>
    /// AppId to quantity record. It stays null until the first licensequantities reply, and later
    /// single-app replies add to it or replace entries.
    /// </summary>
    private Dictionary<string, SSLicenseQuantities> m_licenseQuantities;
    /// <summary>
    /// AppId to the licenses dictionary returned for that app. SetSelectedAppDetails treats the
    /// inner keys as device IDs when deciding which devices are still available.
    /// </summary>
    private Dictionary<string, Dictionary<string, SSLicensesOfAnApp>> m_licensesOfAnApp = new Dictionary<string, Dictionary<string, SSLicensesOfAnApp>>();
    private SstStore m_sstStore;
    private SstStoreDialog.ApiCallTasks m_apiCallTasks;
    private SstStoreDialog.ProcessedApp m_processedApp = new SstStoreDialog.ProcessedApp();
    /// <summary>
    /// Device IDs whose DELETE request was sent in the current remove batch. Failed replies take
    /// their ID back out, so only succeeded devices get the app removed from the local database.
    /// </summary>
    private List<string> m_uninstallAppOnDevices = new List<string>();
    private Timer m_progressTimer;
    private int m_progressIndex;
    /// <summary>
    /// Sixteen animation frames that the progress timer cycles through after the status text.
    /// </summary>
    private string[] m_progress = new string[16];
    private string m_timerLabelText = "";
    /// <summary>
    /// Download percentage, or -1 when no percentage should be shown. Only DownloadSelectedApp sets
    /// it to 0, and OnApiTransferProgress updates it.
    /// </summary>
    private int m_percentDone = -1;
    private System.ComponentModel.IContainer components;
    private Panel m_panelFilter;
    private Panel m_panelTree;
    private TableLayoutPanel m_tableLayoutPanel;
    private Panel m_panelDetails;
    private Panel m_panelButtonsApps;
    private RichTextBox m_richTextBoxHead;
    private Label m_labelStatus;

    /// <summary>
    /// Looks up a translation under this dialog's name as the context.
    /// </summary>
    private static string tr(string text) => Translator.Translate(nameof (SstStoreDialog), text);

    /// <summary>
    /// InitializeComponent must run first because it creates the panels that the following code
    /// fills. The store events are subscribed here and removed again in FormClosing.
    /// </summary>
    public SstStoreDialog(SstStore sstStore)
    {
      this.InitializeComponent();
      this.Icon = IconManager.CmIcon;
      this.m_sstStore = sstStore;
      // Replies can come from another thread; OnApiRequestResponse moves them to the UI thread.
      this.m_sstStore.apiRequestResponse += new SstStore.ApiRequestResponseDelegate(this.OnApiRequestResponse);
      this.m_sstStore.apiTransferProgress += new SstStore.ApiTransferProgressDelegate(this.OnApiTransferProgress);
      // The queue sends through the same store whose events were just subscribed, so every reply
      // from this queue reaches this dialog.
      this.m_apiCallTasks = new SstStoreDialog.ApiCallTasks(this.m_sstStore);
      this.BackColor = ColorScheme.DialogBackgroundColor;
      this.m_toolTip = new ToolTip();
      this.m_toolTip.IsBalloon = true;
      this.m_toolTip.AutoPopDelay = 3000;
      this.m_toolTip.ShowAlways = true;
      this.m_toolTip.ToolTipTitle = "";
      this.m_richTextBoxHead.BackColor = ColorScheme.DialogBackgroundColor;
      this.m_richTextBoxHead.Text = SstStoreDialog.tr("Purchased apps. To search and buy more apps, go to application store https://store.azena.com");
      // Clicking the link opens it through the shell; see OnRichTextBoxHead_LinkClicked.
      this.m_richTextBoxHead.LinkClicked += new LinkClickedEventHandler(this.OnRichTextBoxHead_LinkClicked);
      this.m_filterControl = new FilterControl(false, false);
      this.m_filterControl.BackColor = this.BackColor;
      this.m_filterControl.Dock = DockStyle.Fill;
      this.m_panelFilter.Controls.Add((Control) this.m_filterControl);
      // The app tree is built in code so its columns can be added here. The column order sets the
      // cell order used by SetAppsList and UpdateAppsListItem.
      this.m_treeViewApps = new DBTreeListView(true, true);
      this.m_treeViewApps.m_isDeviceTree = false;
      ((System.ComponentModel.ISupportInitialize) this.m_treeViewApps).BeginInit();
      ((Control) this.m_treeViewApps).Dock = DockStyle.Fill;
      ((Control) this.m_treeViewApps).Name = "m_treeViewApps";
      ((Control) this.m_treeViewApps).TabIndex = 3;
      this.m_treeViewApps.DragDropEnabled = false;
      this.m_treeViewApps.AfterNodeSelect += new DevComponents.AdvTree.AdvTreeNodeEventHandler(this.OnTreeViewApps_AfterNodeSelect);
      this.m_treeViewApps.AddColumnHead(SstStoreDialog.tr("App name"), 30, false, true);
      this.m_treeViewApps.AddColumnHead(SstStoreDialog.tr("Version available"), 15, false, false);
      this.m_treeViewApps.AddColumnHead(SstStoreDialog.tr("Version installed"), 15, false, false);
      this.m_treeViewApps.AddColumnHead(SstStoreDialog.tr("Licenses available"), 15, false, false);
      this.m_treeViewApps.AddColumnHead(SstStoreDialog.tr("Licenses installed"), 15, false, false);
      this.m_treeViewApps.AddColumnHead(SstStoreDialog.tr("Trial license"), 10, false, false);
      ((System.ComponentModel.ISupportInitialize) this.m_treeViewApps).EndInit();
      this.m_panelTree.Controls.Add((Control) this.m_treeViewApps);
      // Typing in the filter box filters the app tree directly.
      this.m_filterControl.textChangedEvent += new FilterControl.TextChangedEvent(this.m_treeViewApps.Filter);
      this.m_buttonDownloadApp.Font = IxdalinStyle.GetIconFont();
      this.m_buttonDownloadApp.Text = "\uE149";
      // Disabled until an app is selected; SetSelectedAppDetails switches it.
      this.m_buttonDownloadApp.Enabled = false;
      this.m_buttonDownloadApp.BackColor = ColorScheme.DialogBackgroundColor;
      this.m_toolTip.SetToolTip((Control) this.m_buttonDownloadApp, SstStoreDialog.tr("Download App..."));
      this.m_webBrowserAppDetails = new WebBrowser();
      this.m_webBrowserAppDetails.Dock = DockStyle.Fill;
      this.m_webBrowserAppDetails.BackColor = System.Drawing.Color.White;
      // Script errors in the app description page are not shown as pop-ups.
      this.m_webBrowserAppDetails.ScriptErrorsSuppressed = true;
      this.m_tabPageAppDetails = new TabPage();
      // Layout is suspended while the page is filled and resumed after the tab control is
      // assembled.
      this.m_tabPageAppDetails.SuspendLayout();
      this.m_tabPageAppDetails.Dock = DockStyle.Fill;
      this.m_tabPageAppDetails.BackColor = ColorScheme.DialogBackgroundColor;
      this.m_tabPageAppDetails.Controls.Add((Control) this.m_webBrowserAppDetails);
      this.m_tabPageAppDetails.Name = "m_tabPageAppDetails";
      this.m_tabPageAppDetails.Text = SstStoreDialog.tr("Details");
      this.m_treeViewDevicesInstalled = new DBTreeListView(true, true);
      this.m_treeViewDevicesInstalled.m_isDeviceTree = false;
      ((System.ComponentModel.ISupportInitialize) this.m_treeViewDevicesInstalled).BeginInit();
      ((Control) this.m_treeViewDevicesInstalled).Anchor = ((AnchorStyles) (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
      ((Control) this.m_treeViewDevicesInstalled).Location = new System.Drawing.Point(0, 0);
      ((Control) this.m_treeViewDevicesInstalled).Name = "m_treeViewDevicesInstalled";
      ((Control) this.m_treeViewDevicesInstalled).TabIndex = 3;
      this.m_treeViewDevicesInstalled.DragDropEnabled = false;
      // Multi-select lets save and remove act on several devices at once.
      this.m_treeViewDevicesInstalled.MultiSelect = true;
      this.m_treeViewDevicesInstalled.AddColumnHead(SstStoreDialog.tr("Device ID"), 35, false, true);
      this.m_treeViewDevicesInstalled.AddColumnHead(SstStoreDialog.tr("Device name"), 35, false, false);
      this.m_treeViewDevicesInstalled.AddColumnHead(SstStoreDialog.tr("Version installed"), 20, false, false);
      ((Control) this.m_treeViewDevicesInstalled).SizeChanged += new EventHandler(this.OnTreeViewDevicesInstalled_SizeChanged);
      this.m_treeViewDevicesInstalled.AfterNodeSelect += new DevComponents.AdvTree.AdvTreeNodeEventHandler(this.OnTreeViewDevicesInstalled_AfterNodeSelect);
      ((System.ComponentModel.ISupportInitialize) this.m_treeViewDevicesInstalled).EndInit();
      this.m_tabPageDevicesInstalled = new TabPage();
      this.m_tabPageDevicesInstalled.SuspendLayout();
      this.m_tabPageDevicesInstalled.Dock = DockStyle.Fill;
      this.m_tabPageDevicesInstalled.BackColor = ColorScheme.DialogBackgroundColor;
      this.m_tabPageDevicesInstalled.Controls.Add((Control) this.m_treeViewDevicesInstalled);
      this.m_tabPageDevicesInstalled.Name = "m_tabPageDevicesInstalled";
      this.m_tabPageDevicesInstalled.Text = SstStoreDialog.tr("Licenses installed");
      ((Control) this.m_treeViewDevicesInstalled).Size = new System.Drawing.Size(this.m_tabPageDevicesInstalled.Width, this.m_tabPageDevicesInstalled.Height - 60);
      this.m_panelButtonsInstalled = new Panel();
      this.m_panelButtonsInstalled.Dock = DockStyle.Bottom;
      this.m_panelButtonsInstalled.Name = "m_panelButtonsInstalled";
      this.m_panelButtonsInstalled.Size = new System.Drawing.Size(this.m_tabPageDevicesInstalled.Width, 40);
      this.m_tabPageDevicesInstalled.Controls.Add((Control) this.m_panelButtonsInstalled);
      this.m_buttonSaveLicense.Anchor = ((AnchorStyles) (AnchorStyles.Top | AnchorStyles.Right));
      this.m_buttonSaveLicense.FlatStyle = FlatStyle.Flat;
      // Right-anchored. Its position is computed from the page width at construction, 90 px from
      // the right with the remove button at 45.
      this.m_buttonSaveLicense.Location = new System.Drawing.Point(this.m_tabPageDevicesInstalled.Width - 90, 3);
      this.m_buttonSaveLicense.Name = "m_buttonSaveLicense";
      this.m_buttonSaveLicense.Size = new Size(35, 35);
      this.m_buttonSaveLicense.TabIndex = 0;
      this.m_buttonSaveLicense.UseVisualStyleBackColor = true;
      this.m_buttonSaveLicense.Font = IxdalinStyle.GetIconFont();
      this.m_buttonSaveLicense.Text = "\uE232";
      // Enabled by UpdateDeviceInstalledIcons once installed devices are selected.
      this.m_buttonSaveLicense.Enabled = false;
      this.m_buttonSaveLicense.BackColor = ColorScheme.DialogBackgroundColor;
      this.m_toolTip.SetToolTip((Control) this.m_buttonSaveLicense, SstStoreDialog.tr("Save license..."));
      this.m_buttonSaveLicense.Click += new EventHandler(this.OnButtonSaveLicense_Click);
      this.m_panelButtonsInstalled.Controls.Add((Control) this.m_buttonSaveLicense);
      this.m_buttonRemoveLicense.Anchor = ((AnchorStyles) (AnchorStyles.Top | AnchorStyles.Right));
      this.m_buttonRemoveLicense.FlatStyle = FlatStyle.Flat;
      this.m_buttonRemoveLicense.Location = new System.Drawing.Point(this.m_tabPageDevicesInstalled.Width - 45, 3);
      this.m_buttonRemoveLicense.Name = "m_buttonRemoveLicense";
      this.m_buttonRemoveLicense.Size = new Size(35, 35);
      this.m_buttonRemoveLicense.TabIndex = 0;
      this.m_buttonRemoveLicense.UseVisualStyleBackColor = true;
      this.m_buttonRemoveLicense.Font = IxdalinStyle.GetIconFont();
      this.m_buttonRemoveLicense.Text = "\uE118";
      // UpdateDeviceInstalledIcons decides when removal is allowed.
      this.m_buttonRemoveLicense.Enabled = false;
      this.m_buttonRemoveLicense.BackColor = ColorScheme.DialogBackgroundColor;
      this.m_toolTip.SetToolTip((Control) this.m_buttonRemoveLicense, SstStoreDialog.tr("Remove license"));
      this.m_buttonRemoveLicense.Click += new EventHandler(this.OnButtonRemoveLicense_Click);
      this.m_panelButtonsInstalled.Controls.Add((Control) this.m_buttonRemoveLicense);
      this.m_treeViewDevicesAvailable = new DBTreeListView(true, true);
      this.m_treeViewDevicesAvailable.m_isDeviceTree = false;
      ((System.ComponentModel.ISupportInitialize) this.m_treeViewDevicesAvailable).BeginInit();
      ((Control) this.m_treeViewDevicesAvailable).Anchor = ((AnchorStyles) (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
      ((Control) this.m_treeViewDevicesAvailable).Location = new System.Drawing.Point(0, 0);
      ((Control) this.m_treeViewDevicesAvailable).Size = new System.Drawing.Size(this.m_tabPageDevicesInstalled.Width, this.m_tabPageDevicesInstalled.Height - 60);
      ((Control) this.m_treeViewDevicesAvailable).Name = "m_treeViewDevicesAvailable";
      ((Control) this.m_treeViewDevicesAvailable).TabIndex = 3;
      this.m_treeViewDevicesAvailable.DragDropEnabled = false;
      this.m_treeViewDevicesAvailable.MultiSelect = true;
      this.m_treeViewDevicesAvailable.AddColumnHead(SstStoreDialog.tr("Device ID"), 45, false, true);
      this.m_treeViewDevicesAvailable.AddColumnHead(SstStoreDialog.tr("Device name"), 45, false, false);
      ((Control) this.m_treeViewDevicesAvailable).SizeChanged += new EventHandler(this.OnTreeViewDevicesAvailable_SizeChanged);
      this.m_treeViewDevicesAvailable.AfterNodeSelect += new DevComponents.AdvTree.AdvTreeNodeEventHandler(this.OnTreeViewDevicesAvailable_AfterNodeSelect);
      ((System.ComponentModel.ISupportInitialize) this.m_treeViewDevicesAvailable).EndInit();
      this.m_tabPageDevicesAvailable = new TabPage();
      this.m_tabPageDevicesAvailable.SuspendLayout();
      this.m_tabPageDevicesAvailable.Dock = DockStyle.Fill;
      this.m_tabPageDevicesAvailable.BackColor = ColorScheme.DialogBackgroundColor;
      this.m_tabPageDevicesAvailable.Controls.Add((Control) this.m_treeViewDevicesAvailable);
      this.m_tabPageDevicesAvailable.Name = "m_tabPageDevicesAvailable";
      this.m_tabPageDevicesAvailable.Text = SstStoreDialog.tr("Available devices");
      this.m_panelButtonsAvailable = new Panel();
      this.m_panelButtonsAvailable.Dock = DockStyle.Bottom;
      this.m_panelButtonsAvailable.Name = "m_panelButtonsAvailable";
      this.m_panelButtonsAvailable.Size = new System.Drawing.Size(this.m_tabPageDevicesInstalled.Width, 40);
      this.m_tabPageDevicesAvailable.Controls.Add((Control) this.m_panelButtonsAvailable);
      this.m_buttonClaimLicense.Anchor = ((AnchorStyles) (AnchorStyles.Bottom | AnchorStyles.Right));
      this.m_buttonClaimLicense.FlatStyle = FlatStyle.Flat;
      this.m_buttonClaimLicense.Location = new System.Drawing.Point(this.m_tabPageDevicesAvailable.Width - 45, 3);
      this.m_buttonClaimLicense.Name = "m_buttonClaimLicense";
      this.m_buttonClaimLicense.Size = new Size(35, 35);
      this.m_buttonClaimLicense.TabIndex = 0;
      this.m_buttonClaimLicense.UseVisualStyleBackColor = true;
      this.m_buttonClaimLicense.Font = IxdalinStyle.GetIconFont();
      this.m_buttonClaimLicense.Text = "\uE149";
      // Enabled only while at least one available device is selected.
      this.m_buttonClaimLicense.Enabled = false;
      this.m_buttonClaimLicense.BackColor = ColorScheme.DialogBackgroundColor;
      this.m_toolTip.SetToolTip((Control) this.m_buttonClaimLicense, SstStoreDialog.tr("Claim and download license..."));
      this.m_buttonClaimLicense.Click += new EventHandler(this.OnButtonClaimLicense_Click);
      this.m_panelButtonsAvailable.Controls.Add((Control) this.m_buttonClaimLicense);
      // Three tabs in order: details, devices with a license, and devices without one.
      this.m_tabControl = new FlatTabControl.FlatTabControl();
      this.m_tabControl.SuspendLayout();
      this.m_tabControl.Dock = DockStyle.Fill;
      this.m_tabControl.Controls.Add((Control) this.m_tabPageAppDetails);
      this.m_tabControl.Controls.Add((Control) this.m_tabPageDevicesInstalled);
      this.m_tabControl.Controls.Add((Control) this.m_tabPageDevicesAvailable);
      this.m_tabControl.Name = "m_tabControl";
      this.m_tabControl.SelectedIndex = 0;
      this.m_tabControl.TabIndex = 4;
      this.m_tabControl.UseWindowDefBG = true;
      this.m_panelDetails.Controls.Add((Control) this.m_tabControl);
      this.m_tabPageAppDetails.ResumeLayout();
      this.m_tabPageDevicesInstalled.ResumeLayout();
      this.m_tabPageDevicesAvailable.ResumeLayout();
      this.m_tabControl.ResumeLayout();
      // Frames grow to five dots, slide right, then shrink away before the cycle repeats.
      this.m_progress[0] = ".";
      this.m_progress[1] = "..";
      this.m_progress[2] = "...";
      this.m_progress[3] = "....";
      this.m_progress[4] = ".....";
      this.m_progress[5] = " .....";
      this.m_progress[6] = "  .....";
      this.m_progress[7] = "   .....";
      this.m_progress[8] = "    .....";
      this.m_progress[9] = "     .....";
      this.m_progress[10] = "     .....";
      this.m_progress[11] = "      ....";
      this.m_progress[12] = "       ...";
      this.m_progress[13] = "        ..";
      this.m_progress[14] = "         .";
      this.m_progress[15] = "          ";
      this.m_progressTimer = new Timer();
      this.m_progressTimer.Tick += new EventHandler(this.ProgressTimerEventProcessor);
      // 100 ms per frame, so one full cycle of the 16 frames takes 1.6 s.
      this.m_progressTimer.Interval = 100;
      // Opened before any list is built, because every listing reads devices from this database.
      SstStore.Instance.DeviceDatabase.Open();
    }

    /// <summary>
    /// Rebuilds the app tree from m_appsInfoList. It runs when the initial load chain ends.
    /// </summary>
    private void SetAppsList()
    {
      this.m_treeViewApps.Nodes.Clear();
      foreach (SSAppInfo appsInfo in this.m_appsInfoList)
      {
        // Each node keeps its SSAppInfo in Tag; GetAppInfo and GetSelectedAppInfo read it back.
        DBTreeListViewNode dbTreeListViewNode = this.m_treeViewApps.AddNode((DBTreeListViewNode) null, new DBTreeListViewNode(appsInfo.Name, "AppID"), true);
        dbTreeListViewNode.Tag = (object) appsInfo;
        dbTreeListViewNode.AddCell(appsInfo.VersionName);
        dbTreeListViewNode.AddCell(this.GetInstalledVersion(appsInfo.AppId));
        SSLicenseQuantities licenseQuantity;
        // An app without a quantity record gets only the name and version cells, so its license
        // columns stay empty.
        if (this.m_licenseQuantities.TryGetValue(appsInfo.AppId, out licenseQuantity))
        {
          dbTreeListViewNode.AddCell(licenseQuantity.CountFree.ToString());
          dbTreeListViewNode.AddCell(licenseQuantity.CountUsed.ToString());
          // Only the type "EVALUATION" shows as Yes in the trial column.
          dbTreeListViewNode.AddCell(licenseQuantity.LicenseType == "EVALUATION" ? SstStoreDialog.tr("Yes") : SstStoreDialog.tr("No"));
        }
      }
      // Sorts by the first column, the app name.
      this.m_treeViewApps.SortNodes(this.m_treeViewApps.Columns[0], this.m_treeViewApps.Nodes, false);
    }

    /// <summary>
    /// Fills the details page and both device trees for one app; a null app clears them and
    /// disables download. The content is rebuilt from cached data with no store request.
    /// </summary>
    private void SetSelectedAppDetails(SSAppInfo appInfo)
    {
      // Cleared first so a failed page render leaves an empty page rather than the previous app's
      // details.
      this.m_webBrowserAppDetails.DocumentText = "<p></p>";
      this.m_treeViewDevicesInstalled.Nodes.Clear();
      this.m_treeViewDevicesAvailable.Nodes.Clear();
      if (appInfo == null)
      {
        this.m_buttonDownloadApp.Enabled = false;
      }
      else
      {
        this.m_buttonDownloadApp.Enabled = true;
        StringBuilder sb = new StringBuilder();
        // The page is a template with placeholder tokens, replaced below with translated labels
        // and HTML-encoded app fields.
        sb.Append("<html><body style=\"font-family:arial;font-size:0.8em\"><table width=\"90%\" cellpadding=\"1\" cellspacing=\"0\" style=\"page-break-before: always; font-family:arial;font-size:1em\">\t<col width=\"128*\"/>\t<col width=\"128*\"/>\t<tr valign=\"top\">\t\t<td rowspan=\"4\" width=\"10%\"><p align=\"left\">\t\t\t<img src=\"__IMG_SRC__\" style =\"width:4em; height:4em;\"/>\t\t</td>\t\t<td width=\"75%\">__APP_NAME_LABEL__: __APP_NAME__</td>\t</tr>\t<tr valign=\"top\">\t\t<td width=\"75%\">__CURRENT_VERSION_LABEL__: __CURRENT_VERSION__</td>\t</tr>\t<tr valign=\"top\">\t\t<td width=\"75%\">__APPLICATION_ID_LABEL__: __APPLICATION_ID__</td>\t</tr>\t<tr valign=\"top\">\t\t<td width=\"75%\">_DETAIL_URL_LABEL__: <a href='_DETAIL_URL__'>_DETAIL_URL__</a></td>\t</tr></table><p>__DESCRIPTION__</p></body></html>");
        sb.Replace("__APP_NAME_LABEL__", SstStoreDialog.tr("App name"));
        sb.Replace("__CURRENT_VERSION_LABEL__", SstStoreDialog.tr("Current Version"));
        sb.Replace("__APPLICATION_ID_LABEL__", SstStoreDialog.tr("Application ID"));
        // The detail URL tokens use a single leading underscore, and the replacements match that
        // spelling.
        sb.Replace("_DETAIL_URL_LABEL__", SstStoreDialog.tr("Detail URL"));
        sb.Replace("__IMG_SRC__", System.Net.WebUtility.HtmlEncode(appInfo.Icon));
        sb.Replace("__APP_NAME__", System.Net.WebUtility.HtmlEncode(appInfo.Name));
        sb.Replace("__CURRENT_VERSION__", System.Net.WebUtility.HtmlEncode(appInfo.VersionName));
        sb.Replace("__APPLICATION_ID__", System.Net.WebUtility.HtmlEncode(appInfo.AppId));
        sb.Replace("_DETAIL_URL__", System.Net.WebUtility.HtmlEncode(appInfo.DetailUrl));
        sb.Replace("__DESCRIPTION__", System.Net.WebUtility.HtmlEncode(appInfo.Description));
        try
        {
          // Any exception from rendering is swallowed, and the device lists below are still
          // filled.
          this.m_webBrowserAppDetails.DocumentText = sb.ToString();
        }
        catch
        {
        }
        Dictionary<string, SSLicensesOfAnApp> dictionary;
        // Apps with no cached licenses add nothing to the installed tab and leave dictionary null.
        // A null dictionary makes every known device count as available below.
        if (this.m_licensesOfAnApp.TryGetValue(appInfo.AppId, out dictionary))
        {
          foreach (SSLicensesOfAnApp ssLicensesOfAnApp in dictionary.Values)
          {
            // A license's device is looked up in the local database for its name and app version.
            SstDeviceDatabase.DBDevice dbDevice = this.m_sstStore.DeviceDatabase.Get(ssLicensesOfAnApp.DeviceId);
            if (dbDevice != null)
            {
              DBTreeListViewNode dbTreeListViewNode = this.m_treeViewDevicesInstalled.AddNode((DBTreeListViewNode) null, new DBTreeListViewNode(dbDevice.OnvifDeviceId, ssLicensesOfAnApp.DeviceId), true);
              dbTreeListViewNode.Tag = (object) ssLicensesOfAnApp;
              dbTreeListViewNode.AddCell(dbDevice.Name);
              AppInfo appInfo1 = dbDevice.GetAppInfo(appInfo.AppId);
              // A removed or missing app still keeps its license row, but shows the placeholder
              // text instead of a version.
              if (appInfo1 != null && !appInfo1.Removed)
                dbTreeListViewNode.AddCell(appInfo1.Version);
              else
                dbTreeListViewNode.AddCell("License installed, app not installed");
            }
            else
            {
              // A license for a device unknown to the database is still listed, with its device ID
              // in both places and an empty name.
              DBTreeListViewNode dbTreeListViewNode = this.m_treeViewDevicesInstalled.AddNode((DBTreeListViewNode) null, new DBTreeListViewNode(ssLicensesOfAnApp.DeviceId, ssLicensesOfAnApp.DeviceId), true);
              dbTreeListViewNode.Tag = (object) ssLicensesOfAnApp;
              dbTreeListViewNode.AddCell("");
              dbTreeListViewNode.AddCell("License installed, app not installed");
            }
          }
        }
        // Available devices are all database devices whose ID is not a key of this app's license
        // dictionary.
        foreach (KeyValuePair<string, SstDeviceDatabase.DBDevice> device in this.m_sstStore.DeviceDatabase.Devices)
        {
          if (dictionary == null || !dictionary.ContainsKey(device.Value.OnvifDeviceId))
          {
            DBTreeListViewNode dbTreeListViewNode = this.m_treeViewDevicesAvailable.AddNode((DBTreeListViewNode) null, new DBTreeListViewNode(device.Value.OnvifDeviceId, device.Value.OnvifDeviceId), true);
            dbTreeListViewNode.Tag = (object) device.Value;
            dbTreeListViewNode.AddCell(device.Value.Name);
          }
        }
        // The selection was cleared above, so this resets the save and remove buttons.
        this.UpdateDeviceInstalledIcons();
      }
    }

    /// <summary>
    /// Returns null when nothing is selected or the node carries no tag.
    /// </summary>
    private SSAppInfo GetSelectedAppInfo() => !(this.m_treeViewApps.SelectedNode is DBTreeListViewNode selectedNode) || selectedNode.Tag == null ? (SSAppInfo) null : (SSAppInfo) selectedNode.Tag;

    private SSAppInfo GetAppInfo(DBTreeListViewNode node) => node == null || node.Tag == null ? (SSAppInfo) null : (SSAppInfo) node.Tag;

    /// <summary>
    /// Collects the version of this app from every device that reports it. Devices without the app
    /// are skipped. The result is Translations.Multiple when the container reports several values,
    /// otherwise its single value.
    /// </summary>
    private string GetInstalledVersion(string appId)
    {
      StringValueContainer valueContainer = new StringValueContainer();
      foreach (KeyValuePair<string, SstDeviceDatabase.DBDevice> device in this.m_sstStore.DeviceDatabase.Devices)
      {
        AppInfo appInfo = device.Value.GetAppInfo(appId);
        if (appInfo != null)
          valueContainer.Value = appInfo.Version;
      }
      return valueContainer.MultipleValue ? Translations.Multiple : valueContainer.Value;
    }

    /// <summary>
    /// First step of the load chain; its reply leads to LoadAppsList.
    /// </summary>
    private void AllLicenseQuantities()
    {
      this.m_apiCallTasks.Init("/license/v1/licensequantities");
      this.m_apiCallTasks.AddItem(new SstStoreDialog.ApiCallItem(new ApiRequest("/license/v1/licensequantities")));
      this.m_apiCallTasks.Start();
    }

    /// <summary>
    /// Queues one app-info request per app in the quantity map. Nothing is requested when there are
    /// no quantities, so the app list then stays empty.
    /// </summary>
    private void LoadAppsList()
    {
      if (this.m_licenseQuantities == null || this.m_licenseQuantities.Count == 0)
        return;
      this.m_timerLabelText = SstStoreDialog.tr("Load apps info");
      // The status animation runs until the licenses batch finishes and stops the timer.
      this.m_progressTimer.Start();
      this.m_apiCallTasks.Init("/software/v1/apps/{appId}");
      foreach (KeyValuePair<string, SSLicenseQuantities> licenseQuantity in this.m_licenseQuantities)
      {
        // Each request path becomes concrete only through SetParam, and that concrete path is what
        // CurApiCal matches replies against.
        SstStoreDialog.ApiCallItem apiCallItem = new SstStoreDialog.ApiCallItem(new ApiRequest("/software/v1/apps/{appId}"));
        apiCallItem.SetParam("{appId}", licenseQuantity.Value.AppId);
        this.m_apiCallTasks.AddItem(apiCallItem);
      }
      this.m_apiCallTasks.Start();
    }

    /// <summary>
    /// Requests the licenses of every known app. The app ID goes into the request Tag because the
    /// reply handler uses the Tag as the cache key.
    /// </summary>
    public void LoadlicensesOfAnApp()
    {
      this.m_apiCallTasks.Init("/license/v1/licenses/apps/{appId}");
      foreach (SSAppInfo appsInfo in this.m_appsInfoList)
      {
        SstStoreDialog.ApiCallItem apiCallItem = new SstStoreDialog.ApiCallItem(new ApiRequest("/license/v1/licenses/apps/{appId}", (object) appsInfo.AppId));
        apiCallItem.SetParam("{appId}", appsInfo.AppId);
        this.m_apiCallTasks.AddItem(apiCallItem);
      }
      this.m_apiCallTasks.Start();
    }

    /// <summary>
    /// Same as the overload above for a single app; used after a claim or remove to refresh just
    /// that app.
    /// </summary>
    public void LoadlicensesOfAnApp(string appID)
    {
      this.m_apiCallTasks.Init("/license/v1/licenses/apps/{appId}");
      SstStoreDialog.ApiCallItem apiCallItem = new SstStoreDialog.ApiCallItem(new ApiRequest("/license/v1/licenses/apps/{appId}", (object) appID));
      apiCallItem.SetParam("{appId}", appID);
      this.m_apiCallTasks.AddItem(apiCallItem);
      this.m_apiCallTasks.Start();
    }

    /// <summary>
    /// Starts the app download for the selected app and shows a percentage in the status line. The
    /// button stays disabled until the reply handler turns it back on.
    /// </summary>
    private void DownloadSelectedApp()
    {
      SSAppInfo selectedAppInfo = this.GetSelectedAppInfo();
      if (selectedAppInfo == null)
        return;
      this.m_buttonDownloadApp.Enabled = false;
      this.m_timerLabelText = SstStoreDialog.tr("Downloading app");
      // Starting at 0 makes the timer show "0%" until transfer progress arrives.
      this.m_percentDone = 0;
      this.m_progressTimer.Start();
      this.m_apiCallTasks.Init("/software/v1/apps/{appId}/download");
      // The loop adds one identical download item for the selected app for each entry in the
      // quantity map.
      foreach (KeyValuePair<string, SSLicenseQuantities> licenseQuantity in this.m_licenseQuantities)
      {
        // The SSAppInfo travels in the Tag so the reply handler can build the file name.
        SstStoreDialog.ApiCallItem apiCallItem = new SstStoreDialog.ApiCallItem(new ApiRequest("/software/v1/apps/{appId}/download", (object) selectedAppInfo));
        apiCallItem.SetParam("{appId}", selectedAppInfo.AppId);
        this.m_apiCallTasks.AddItem(apiCallItem);
      }
      this.m_apiCallTasks.Start();
    }

    /// <summary>
    /// Claims licenses for the selected available devices after checking the free count and asking
    /// for confirmation. For example, with CountFree 3 and 2 devices selected, the prompt says 1
    /// license is left; selecting 4 only shows the warning.
    /// </summary>
    private void ClaimDownloadLicense()
    {
      if (this.m_treeViewDevicesAvailable.SelectedNodes.Count == 0)
        return;
      SSAppInfo selectedAppInfo = this.GetSelectedAppInfo();
      if (selectedAppInfo == null)
        return;
      SSLicenseQuantities licenseQuantity;
      if (!this.m_licenseQuantities.TryGetValue(selectedAppInfo.AppId, out licenseQuantity))
        return;
      int count = this.m_treeViewDevicesAvailable.SelectedNodes.Count;
      if (licenseQuantity.CountFree < count)
      {
        int num = (int) TopMostMessageBox.Show(string.Format(SstStoreDialog.tr("You have not enough licenses for {0} device(s)."), (object) count), SstStoreDialog.tr("Exclamation"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
      }
      else if (TopMostMessageBox.Show(string.Format(SstStoreDialog.tr("Do you want to assign license to selcted device(s)?\nAfter this operation you have {0} licenses left."), (object) (licenseQuantity.CountFree - count)), SstStoreDialog.tr("Information"), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) != DialogResult.OK)
      {
      }
      else
      {
        // Builds the quoted, comma-separated device list for the JSON body, for example "d1",
        // "d2".
        StringBuilder stringBuilder = new StringBuilder();
        foreach (DBTreeListViewNode selectedNode in this.m_treeViewDevicesAvailable.SelectedNodes)
        {
          SstDeviceDatabase.DBDevice tag = (SstDeviceDatabase.DBDevice) selectedNode.Tag;
          if (tag != null)
          {
            if (stringBuilder.Length > 0)
              stringBuilder.Append(", ");
            stringBuilder.Append("\"" + tag.OnvifDeviceId + "\"");
          }
        }
        // Recorded so the licenses reply and the follow-up reload know that this was a claim.
        this.m_processedApp.AppID = selectedAppInfo.AppId;
        this.m_processedApp.AppProcess = SstStoreDialog.AppProcessTypeEn.ClaimLicense;
        this.m_apiCallTasks.Init("/license/v1/licenses");
        List<StringPairObject> headers = new List<StringPairObject>()
        {
          new StringPairObject("Content-Type", "application/json")
        };
        // Hand-built JSON of the form {"applicationId": "A7", "deviceIds": [ "d1", "d2" ],
        // "licenseType": "..."}. The license type is taken from the app's quantity record.
        string str = "{" + string.Format("\"applicationId\": \"{0}\", \"deviceIds\": [ {1} ], \"licenseType\": \"{2}\"", (object) selectedAppInfo.AppId, (object) stringBuilder.ToString(), (object) licenseQuantity.LicenseType) + "}";
        CmLog.Log(LoggingCategory.SSTStore, "ClaimLicense: " + str);
        byte[] bytes = Encoding.UTF8.GetBytes(str);
        AdvStreamContent content = new AdvStreamContent(bytes, headers);
        // Sent as a PUT with a JSON content type. The reply contains the new licenses, which are
        // saved to files.
        content.HttpMethod = System.Net.Http.HttpMethod.Put;
        SstStoreDialog.ApiCallItem apiCallItem = new SstStoreDialog.ApiCallItem(new ApiRequest("/license/v1/licenses", (object) selectedAppInfo, content));
        this.m_apiCallTasks.AddItem(apiCallItem);
        this.m_apiCallTasks.Start();
      }
    }

    /// <summary>
    /// Writes the licenses of the selected installed devices to the Licenses folder under the store
    /// path, then confirms. This is a purely local action with no store request.
    /// </summary>
    private void SaveLicense()
    {
      if (this.m_treeViewDevicesInstalled.SelectedNodes.Count == 0)
        return;
      SSAppInfo selectedAppInfo = this.GetSelectedAppInfo();
      if (selectedAppInfo == null)
        return;
      Dictionary<string, SSLicensesOfAnApp> licenses = new Dictionary<string, SSLicensesOfAnApp>();
      foreach (DBTreeListViewNode selectedNode in this.m_treeViewDevicesInstalled.SelectedNodes)
      {
        // Keyed by device ID, so each device produces one license file.
        SSLicensesOfAnApp tag = (SSLicensesOfAnApp) selectedNode.Tag;
        if (tag != null)
          licenses.Add(tag.DeviceId, tag);
      }
      this.SaveLicenses(licenses, SstStore.SstPath + "\\Licenses");
      int num = (int) TopMostMessageBox.Show(SstStoreDialog.tr("Licenses saved."), SstStoreDialog.tr("Information"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
    }

    /// <summary>
    /// Writes one XML file per license, named from the device and app IDs. A failed write shows its
    /// error, and the loop continues with the remaining licenses.
    /// </summary>
    private void SaveLicenses(Dictionary<string, SSLicensesOfAnApp> licenses, string path)
    {
      if (licenses == null || licenses.Count == 0)
        return;
      foreach (KeyValuePair<string, SSLicensesOfAnApp> license in licenses)
      {
        string fileName = SstStore.CreateLicenseFileName(license.Value.DeviceId, license.Value.AppId);
        string error = (string) null;
        FileTools.WriteFile(path + "\\" + fileName, license.Value.ToXML(), out error);
        if (!string.IsNullOrEmpty(error))
        {
          int num = (int) TopMostMessageBox.Show(string.Format(SstStoreDialog.tr("Error saving license for device {0}: \"{1}\""), (object) license.Value.DeviceId, (object) error), SstStoreDialog.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
      }
    }

    /// <summary>
    /// After confirmation, sends one DELETE per selected device for the selected app. When the
    /// batch ends, the reply handler updates the local database and reloads that app's licenses.
    /// </summary>
    private void RemoveLicense()
    {
      if (this.m_treeViewDevicesInstalled.SelectedNodes.Count == 0)
        return;
      SSAppInfo selectedAppInfo = this.GetSelectedAppInfo();
      if (selectedAppInfo == null)
        return;
      if (TopMostMessageBox.Show(string.Format(SstStoreDialog.tr("Do you want to delete the license \"{0}\" from selected device(s) and return them to the license pool of the store?\nNote: This is a prerequisite prior to transferring the license to a different device."), (object) selectedAppInfo.Name), SstStoreDialog.tr("Delete license"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
        return;
      this.m_processedApp.AppID = selectedAppInfo.AppId;
      this.m_processedApp.AppProcess = SstStoreDialog.AppProcessTypeEn.RemoveLicense;
      // Cleared so only devices from this batch are removed from the database afterwards.
      this.m_uninstallAppOnDevices.Clear();
      this.m_apiCallTasks.Init("/software/v1/apps/{appId}/devices/{deviceId}");
      foreach (DBTreeListViewNode selectedNode in this.m_treeViewDevicesInstalled.SelectedNodes)
      {
        SSLicensesOfAnApp tag = (SSLicensesOfAnApp) selectedNode.Tag;
        if (tag != null)
        {
          SstStoreDialog.ApiCallItem apiCallItem = new SstStoreDialog.ApiCallItem(new ApiRequest("/software/v1/apps/{appId}/devices/{deviceId}", (object) selectedAppInfo, System.Net.Http.HttpMethod.Delete));
          apiCallItem.SetParam("{appId}", tag.AppId);
          apiCallItem.SetParam("{deviceId}", tag.DeviceId);
          this.m_apiCallTasks.AddItem(apiCallItem);
          // Added optimistically; a failed reply removes the ID again.
          this.m_uninstallAppOnDevices.Add(tag.DeviceId);
        }
      }
      this.m_apiCallTasks.Start();
    }

    /// <summary>
    /// Save is enabled whenever installed devices are selected. Remove is enabled only when none of
    /// them still has the app installed and the app's license is not of type "EVALUATION". num1
    /// counts the blockers.
    /// </summary>
    private void UpdateDeviceInstalledIcons()
    {
      int num1 = 0;
      SSAppInfo selectedAppInfo = this.GetSelectedAppInfo();
      SSLicenseQuantities licenseQuantity;
      if (selectedAppInfo != null && this.m_licenseQuantities.TryGetValue(selectedAppInfo.AppId, out licenseQuantity))
      {
        if (licenseQuantity.LicenseType == "EVALUATION")
        {
          // A trial license always blocks removal, whatever the selection.
          num1 = 1;
        }
        else
        {
          foreach (DBTreeListViewNode selectedNode in this.m_treeViewDevicesInstalled.SelectedNodes)
          {
            // Node IDs in the installed tree are the license's device ID, set when
            // SetSelectedAppDetails creates the nodes.
            SstDeviceDatabase.DBDevice dbDevice = this.m_sstStore.DeviceDatabase.Get(selectedNode.ID);
            if (dbDevice != null)
            {
              AppInfo appInfo = dbDevice.GetAppInfo(selectedAppInfo.AppId);
              if (appInfo != null && !appInfo.Removed)
                ++num1;
            }
          }
        }
      }
      this.m_buttonSaveLicense.Enabled = this.m_treeViewDevicesInstalled.SelectedNodes.Count > 0;
      this.m_buttonRemoveLicense.Enabled = num1 == 0;
    }

    /// <summary>
    /// Refreshes the free and used license cells of one app row from m_licenseQuantities.
    /// </summary>
    private void UpdateAppsListItem(DBTreeListViewNode node)
    {
      if (node == null)
        return;
      SSAppInfo appInfo = this.GetAppInfo(node);
      if (appInfo == null)
        return;
      SSLicenseQuantities ssLicenseQuantities;
      if (this.m_licenseQuantities.TryGetValue(appInfo.AppId, out ssLicenseQuantities))
      {
        // Cells 3 and 4 are the available and installed license columns, in the order they were
        // added in SetAppsList.
        node.Cells[3].Text = ssLicenseQuantities.CountFree.ToString();
        node.Cells[4].Text = ssLicenseQuantities.CountUsed.ToString();
      }
    }

    /// <summary>
    /// Clears the details page and starts the load chain when the form opens.
    /// </summary>
    private void SstStoreDialog_Load(object sender, EventArgs e)
    {
      this.m_webBrowserAppDetails.DocumentText = "<p></p>";
      this.AllLicenseQuantities();
    }

    /// <summary>
    /// Detaches from the store so replies after closing no longer reach this form.
    /// </summary>
    private void SstStoreDialog_FormClosing(object sender, FormClosingEventArgs e)
    {
      this.m_sstStore.apiRequestResponse -= new SstStore.ApiRequestResponseDelegate(this.OnApiRequestResponse);
      this.m_sstStore.apiTransferProgress -= new SstStore.ApiTransferProgressDelegate(this.OnApiTransferProgress);
    }

    private void OnRichTextBoxHead_LinkClicked(object sender, LinkClickedEventArgs e)
    {
      try
      {
        // The link text is handed to the shell, and any failure to open it is swallowed.
        Process.Start(e.LinkText);
      }
      catch
      {
      }
    }

    private void OnTreeViewApps_AfterNodeSelect(object sender, DevComponents.AdvTree.AdvTreeNodeEventArgs e) => this.SetSelectedAppDetails(this.GetAppInfo((DBTreeListViewNode) e.Node));

    /// <summary>
    /// Splits the width evenly and keeps 95%. For example, width 600 with 3 columns gives 600 / 3 =
    /// 200, then 200 * 0.95 = 190 px each. The division is integer division before scaling.
    /// </summary>
    private void OnTreeViewDevicesInstalled_SizeChanged(object sender, EventArgs e)
    {
      foreach (DevComponents.AdvTree.ColumnHeader column in this.m_treeViewDevicesInstalled.Columns)
        column.Width.Absolute = (int) ((double) (((Control) this.m_treeViewDevicesInstalled).Width / this.m_treeViewDevicesInstalled.Columns.Count) * 0.95);
    }

    /// <summary>
    /// Same sizing as the installed tree; with 2 columns and width 600, each column gets 285 px.
    /// </summary>
    private void OnTreeViewDevicesAvailable_SizeChanged(object sender, EventArgs e)
    {
      foreach (DevComponents.AdvTree.ColumnHeader column in this.m_treeViewDevicesAvailable.Columns)
        column.Width.Absolute = (int) ((double) (((Control) this.m_treeViewDevicesAvailable).Width / this.m_treeViewDevicesAvailable.Columns.Count) * 0.95);
    }

    private void OnButtonDownloadApp_Click(object sender, EventArgs e) => this.DownloadSelectedApp();

    private void OnTreeViewDevicesInstalled_AfterNodeSelect(
      object sender,
      DevComponents.AdvTree.AdvTreeNodeEventArgs e)
    {
      this.UpdateDeviceInstalledIcons();
    }

    private void OnTreeViewDevicesAvailable_AfterNodeSelect(
      object sender,
      DevComponents.AdvTree.AdvTreeNodeEventArgs e)
    {
      this.m_buttonClaimLicense.Enabled = this.m_treeViewDevicesAvailable.SelectedNodes.Count > 0;
    }

    private void OnButtonSaveLicense_Click(object sender, EventArgs e) => this.SaveLicense();

    private void OnButtonRemoveLicense_Click(object sender, EventArgs e) => this.RemoveLicense();

    private void OnButtonClaimLicense_Click(object sender, EventArgs e) => this.ClaimDownloadLicense();

    /// <summary>
    /// Central reply handler, run on the UI thread through BeginInvoke. It ignores any reply that
    /// is not for the request currently in flight. It then branches on the batch ID, and most
    /// branches either send the next request or start the follow-up batch.
    /// </summary>
    private void OnApiRequestResponse(ApiRequest apiRequest, bool successfull, object data)
    {
      EventHandler method = (EventHandler) ((param1, param2) =>
      {
        if (!successfull)
        {
          int num = (int) TopMostMessageBox.Show(SstStoreDialog.tr(string.Format("Error load setting: \"{0}\"", (object) apiRequest.ApiCall)), SstStoreDialog.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
          // A failed reply carries no usable data, but the current step still completes so the
          // chain can continue.
          data = null;
        }
        {
          // Rejects stale replies from an earlier batch that Init has already replaced.
          if (!(this.m_apiCallTasks.CurApiCal == apiRequest.ApiCall))
            return;
          switch (this.m_apiCallTasks.ID)
          {
            case "/license/v1/licensequantities":
              // A failed or empty reply leaves quantities unset, and the chain stops here.
              Dictionary<string, SSLicenseQuantities> quantities = data as Dictionary<string, SSLicenseQuantities>;
              if (quantities == null)
                break;
              this.m_licenseQuantities = quantities;
              // Next step of the load chain.
              this.LoadAppsList();
              break;
            // Reached only after a claim or remove; it updates this one app's counts and refreshes
            // the selected row.
            case "/license/v1/licensequantities/apps/{appId}":
              SSLicenseQuantities appQuantities = data as SSLicenseQuantities;
              if (appQuantities == null)
                break;
              if (this.m_licenseQuantities.ContainsKey(appQuantities.AppId))
                this.m_licenseQuantities[appQuantities.AppId] = appQuantities;
              else
                this.m_licenseQuantities.Add(appQuantities.AppId, appQuantities);
              this.UpdateAppsListItem((DBTreeListViewNode) this.m_treeViewApps.SelectedNode);
              break;
            case "/software/v1/apps/{appId}":
              SSAppInfo ssAppInfo = data as SSAppInfo;
              // A missing app info is skipped, but the batch still advances.
              if (ssAppInfo != null)
                this.m_appsInfoList.Add(ssAppInfo);
              if (this.m_apiCallTasks.Next())
                break;
              // All app infos are in, so the licenses of every app are loaded next.
              this.LoadlicensesOfAnApp();
              break;
            case "/license/v1/licenses/apps/{appId}":
              Dictionary<string, SSLicensesOfAnApp> licensesOfApp = data as Dictionary<string, SSLicensesOfAnApp>;
              if (licensesOfApp != null && apiRequest.Tag != null)
              {
                // The request Tag is the app ID and serves as the cache key, replacing any earlier
                // entry for that app.
                if (!this.m_licensesOfAnApp.ContainsKey(apiRequest.Tag.ToString()))
                  this.m_licensesOfAnApp.Add(apiRequest.Tag.ToString(), licensesOfApp);
                else
                  this.m_licensesOfAnApp[apiRequest.Tag.ToString()] = licensesOfApp;
              }
              if (this.m_apiCallTasks.Next())
                break;
              // Last licenses reply: the status animation ends here for both the initial load and
              // the reload after a claim or remove.
              this.m_progressTimer.Stop();
              this.m_labelStatus.Text = "";
              switch (this.m_processedApp.AppProcess)
              {
                case SstStoreDialog.AppProcessTypeEn.None:
                  // Initial load: the app list is built once all licenses are cached.
                  this.SetAppsList();
                  break;
                case SstStoreDialog.AppProcessTypeEn.ClaimLicense:
                case SstStoreDialog.AppProcessTypeEn.RemoveLicense:
                  // After a claim or remove, the details are redrawn from the refreshed cache. The
                  // counts for the app are then fetched again.
                  if (this.m_treeViewApps.SelectedNode != null)
                    this.SetSelectedAppDetails(this.GetSelectedAppInfo());
                  if (this.m_processedApp.AppProcess == SstStoreDialog.AppProcessTypeEn.RemoveLicense)
                    this.m_labelStatus.Text = SstStoreDialog.tr("License(s) uninstalled");
                  // Starting this batch replaces the licenses batch, so the only reply still
                  // accepted is the quantity reply.
                  this.m_apiCallTasks.Init("/license/v1/licensequantities/apps/{appId}");
                  SstStoreDialog.ApiCallItem apiCallItem = new SstStoreDialog.ApiCallItem(new ApiRequest("/license/v1/licensequantities/apps/{appId}", (object) this.m_processedApp.AppID));
                  apiCallItem.SetParam("{appId}", this.m_processedApp.AppID);
                  this.m_apiCallTasks.AddItem(apiCallItem);
                  this.m_apiCallTasks.Start();
                  break;
              }
              // Reset runs right after starting the quantity refresh, so the next licenses reload
              // will only rebuild the list.
              this.m_processedApp.Reset();
              break;
            case "/software/v1/apps/{appId}/download":
              this.m_progressTimer.Stop();
              this.m_labelStatus.Text = "";
              // Only a byte array counts as a downloaded package; anything else reports an error.
              if (data != null && data is byte[])
              {
                SSAppInfo tag = (SSAppInfo) apiRequest.Tag;
                string error;
                // Saved as Apps\<name>__AppID_<id>.apk under the store path, with illegal path
                // characters in the name and ID encoded.
                FileTools.WriteFile(string.Format("{0}\\{1}__AppID_{2}.apk", (object) (SstStore.SstPath + "\\Apps"), (object) PathFileTools.EncodeIllegalChars(tag.Name), (object) PathFileTools.EncodeIllegalChars(tag.AppId)), (byte[]) data, out error);
                if (!string.IsNullOrEmpty(error))
                {
                  int num = (int) TopMostMessageBox.Show(SstStoreDialog.tr(string.Format("Error save app: \"{0}\"", (object) error)), SstStoreDialog.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                  int num = (int) TopMostMessageBox.Show(SstStoreDialog.tr("App download finished."), SstStoreDialog.tr("Information"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
              }
              else
              {
                int num = (int) TopMostMessageBox.Show(SstStoreDialog.tr("Error download app"), SstStoreDialog.tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
              }
              // Re-enabled whatever the outcome, ending the disable done in DownloadSelectedApp.
              this.m_buttonDownloadApp.Enabled = true;
              break;
            case "/license/v1/licenses":
              // The reply is used only while a claim is being processed.
              if (this.m_processedApp.AppProcess != SstStoreDialog.AppProcessTypeEn.ClaimLicense)
                break;
              Dictionary<string, SSLicensesOfAnApp> licenses = data as Dictionary<string, SSLicensesOfAnApp>;
              if (licenses == null || apiRequest.Tag == null)
                break;
              this.SaveLicenses(licenses, SstStore.SstPath + "\\Licenses");
              int num1 = (int) TopMostMessageBox.Show(SstStoreDialog.tr("Download licenses finished."), SstStoreDialog.tr("Information"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
              // Reloads this app's licenses, and the end of that batch also refreshes its
              // quantities.
              this.LoadlicensesOfAnApp(this.m_processedApp.AppID);
              break;
            case "/software/v1/apps/{appId}/devices/{deviceId}":
              // A device whose removal failed keeps the app in the local database.
              if (!successfull)
                this.m_uninstallAppOnDevices.RemoveAll(d => apiRequest.ApiCall.EndsWith("/devices/" + d));
              if (!this.m_apiCallTasks.Next())
              {
                if (this.m_processedApp.AppProcess != SstStoreDialog.AppProcessTypeEn.RemoveLicense)
                  break;
                // Removes the app from the devices whose DELETE succeeded, and saves only when
                // RemoveApps returns true.
                if (SstStore.Instance.DeviceDatabase.RemoveApps(this.m_processedApp.AppID, this.m_uninstallAppOnDevices))
                  SstStore.Instance.DeviceDatabase.Save();
                // Dropped first so a failed reload cannot leave the old licenses showing.
                if (this.m_licensesOfAnApp.ContainsKey(this.m_processedApp.AppID))
                  this.m_licensesOfAnApp.Remove(this.m_processedApp.AppID);
                this.LoadlicensesOfAnApp(this.m_processedApp.AppID);
                break;
              }
              break;
          }
        }
      });
      // Replies that arrive before the window exists or after it is disposed are dropped, because
      // BeginInvoke needs a live handle.
      if (!this.IsHandleCreated || this.IsDisposed)
        return;
      this.BeginInvoke((Delegate) method);
    }

    /// <summary>
    /// Runs on the caller's thread and only stores the percentage; the timer displays it.
    /// </summary>
    private void OnApiTransferProgress(ApiRequest apiRequest, int percentDone)
    {
      if (!(this.m_apiCallTasks.CurApiCal == apiRequest.ApiCall))
        return;
      // Only the download batch reports a percentage.
      if (this.m_apiCallTasks.ID == "/software/v1/apps/{appId}/download")
        this.m_percentDone = percentDone;
    }

    /// <summary>
    /// Redraws the status line every tick, for example "Downloading app 42% ..." or "Load apps info
    /// ." when no percentage is set.
    /// </summary>
    private void ProgressTimerEventProcessor(object myObject, EventArgs myEventArgs)
    {
      string str = this.m_percentDone >= 0 ? this.m_percentDone.ToString() + "% " : "";
      this.m_labelStatus.Text = string.Format("{0} {1}{2}", (object) this.m_timerLabelText, (object) str, (object) this.m_progress[this.m_progressIndex]);
      ++this.m_progressIndex;
      // Wraps to frame 0 after frame 15.
      if (this.m_progressIndex < this.m_progress.Length)
        return;
      this.m_progressIndex = 0;
    }

    /// <summary>
    /// Releases designer components; the dynamically built controls go with the form's control
    /// tree.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the fixed layout: a six-row table holding the header text (49 px), the filter (55
    /// px), the app tree (50%), the download button row (55 px), the detail tabs (50%) and the
    /// status line (29 px). It also wires Load and FormClosing.
    /// </summary>
    private void InitializeComponent()
    {
      this.m_panelFilter = new Panel();
      this.m_panelTree = new Panel();
      this.m_tableLayoutPanel = new TableLayoutPanel();
      this.m_panelDetails = new Panel();
      this.m_panelButtonsApps = new Panel();
      this.m_buttonDownloadApp = new Button();
      this.m_richTextBoxHead = new RichTextBox();
      this.m_labelStatus = new Label();
      this.m_tableLayoutPanel.SuspendLayout();
      this.m_panelButtonsApps.SuspendLayout();
      this.SuspendLayout();
      this.m_panelFilter.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.m_panelFilter.Dock = DockStyle.Fill;
      this.m_panelFilter.Location = new System.Drawing.Point(3, 52);
      this.m_panelFilter.Name = "m_panelFilter";
      this.m_panelFilter.Size = new Size(1398, 49);
      this.m_panelFilter.TabIndex = 5;
      this.m_panelTree.Dock = DockStyle.Fill;
      this.m_panelTree.Location = new System.Drawing.Point(3, 107);
      this.m_panelTree.Name = "m_panelTree";
      this.m_panelTree.Size = new Size(1398, 351);
      this.m_panelTree.TabIndex = 6;
      this.m_tableLayoutPanel.Anchor = ((AnchorStyles) (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
      this.m_tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.m_tableLayoutPanel.ColumnCount = 1;
      this.m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
      this.m_tableLayoutPanel.Controls.Add((Control) this.m_panelFilter, 0, 1);
      this.m_tableLayoutPanel.Controls.Add((Control) this.m_panelTree, 0, 2);
      this.m_tableLayoutPanel.Controls.Add((Control) this.m_panelDetails, 0, 4);
      this.m_tableLayoutPanel.Controls.Add((Control) this.m_panelButtonsApps, 0, 3);
      this.m_tableLayoutPanel.Controls.Add((Control) this.m_richTextBoxHead, 0, 0);
      this.m_tableLayoutPanel.Controls.Add((Control) this.m_labelStatus, 0, 5);
      this.m_tableLayoutPanel.Location = new System.Drawing.Point(28, 12);
      this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
      this.m_tableLayoutPanel.RowCount = 6;
      this.m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 49f));
      this.m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 55f));
      this.m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
      this.m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 55f));
      this.m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
      this.m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 29f));
      this.m_tableLayoutPanel.Size = new Size(1404, 902);
      this.m_tableLayoutPanel.TabIndex = 7;
      this.m_panelDetails.Dock = DockStyle.Fill;
      this.m_panelDetails.Location = new System.Drawing.Point(3, 519);
      this.m_panelDetails.Name = "m_panelDetails";
      this.m_panelDetails.Size = new Size(1398, 351);
      this.m_panelDetails.TabIndex = 7;
      this.m_panelButtonsApps.Controls.Add((Control) this.m_buttonDownloadApp);
      this.m_panelButtonsApps.Dock = DockStyle.Fill;
      this.m_panelButtonsApps.Location = new System.Drawing.Point(3, 464);
      this.m_panelButtonsApps.Name = "m_panelButtonsApps";
      this.m_panelButtonsApps.Size = new Size(1398, 49);
      this.m_panelButtonsApps.TabIndex = 8;
      this.m_buttonDownloadApp.Anchor = ((AnchorStyles) (AnchorStyles.Top | AnchorStyles.Right));
      this.m_buttonDownloadApp.FlatStyle = FlatStyle.Flat;
      this.m_buttonDownloadApp.Location = new System.Drawing.Point(1354, 3);
      this.m_buttonDownloadApp.Name = "m_buttonDownloadApp";
      this.m_buttonDownloadApp.Size = new Size(40, 40);
      this.m_buttonDownloadApp.TabIndex = 0;
      this.m_buttonDownloadApp.UseVisualStyleBackColor = true;
      this.m_buttonDownloadApp.Click += new EventHandler(this.OnButtonDownloadApp_Click);
      this.m_richTextBoxHead.BorderStyle = BorderStyle.None;
      this.m_richTextBoxHead.Dock = DockStyle.Fill;
      this.m_richTextBoxHead.Font = new System.Drawing.Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.m_richTextBoxHead.Location = new System.Drawing.Point(3, 3);
      this.m_richTextBoxHead.Multiline = false;
      this.m_richTextBoxHead.Name = "m_richTextBoxHead";
      this.m_richTextBoxHead.ReadOnly = true;
      this.m_richTextBoxHead.Size = new Size(1398, 43);
      this.m_richTextBoxHead.TabIndex = 9;
      this.m_richTextBoxHead.Text = "";
      this.m_labelStatus.AutoSize = true;
      this.m_labelStatus.Dock = DockStyle.Fill;
      this.m_labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 10f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.m_labelStatus.Location = new System.Drawing.Point(3, 876);
      this.m_labelStatus.Margin = new Padding(3);
      this.m_labelStatus.Name = "m_labelStatus";
      this.m_labelStatus.Size = new Size(1398, 23);
      this.m_labelStatus.TabIndex = 10;
      this.m_labelStatus.TextAlign = ContentAlignment.MiddleLeft;
      this.AutoScaleDimensions = new SizeF(9f, 20f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(1454, 931);
      this.Controls.Add((Control) this.m_tableLayoutPanel);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = nameof (SstStoreDialog);
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "Security and Safety Things Store";
      this.FormClosing += new FormClosingEventHandler(this.SstStoreDialog_FormClosing);
      this.Load += new EventHandler(this.SstStoreDialog_Load);
      this.m_tableLayoutPanel.ResumeLayout(false);
      this.m_tableLayoutPanel.PerformLayout();
      this.m_panelButtonsApps.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
