using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.Components.SecurityAndSafetyThings;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Dialogs.ProjectAssistant;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using GridView = Britetec.VidosLite.ConfigManager.DynLayout.GridView.GridView;
using Items = Britetec.VidosLite.ConfigManager.MainNavigation.MenuItems;

namespace Britetec.VidosLite.ConfigManager
{
    /// <summary>
    /// The program's shell: navigation bar, resource pane (trees) on the left, config pane on the
    /// right, status bar below. Sets up what the views expect at start and takes it down at close.
    /// </summary>
    public class ConfigManagerMainWindow : IxdalinForm
    {
        /// <summary>
        /// URL scheme of a launch through a link; the rest is a device host or an OpenID callback.
        /// </summary>
        public const string paramUrl = "btcm://";

        /// <summary>
        /// Orientation of the navigation bar (System.Windows.Forms.Orientation); read at start.
        /// </summary>
        public const string PositionPath = "/config/ConfigManager/MainWindow/Position";
        private const string LastPIDPath = "/config/ConfigManager/MainWindow/PID";

        public static MultiLogWriter LogWriterHttp;
        public static MultiLogWriter LogWriterOnvif;
        public static MultiLogWriter LogWriterDiscovery;

        public static string ScanningNetwork
        {
            get { return tr("Scanning network..."); }
        }

        public static string InvalidPass
        {
            get { return tr("The password is invalid or missing."); }
        }

        private static string tr(string text)
        {
            return Translator.Translate("ConfigManagerMainWindow", text);
        }

        /// <summary>
        /// The constructor decided to end the program; Application.Run is skipped.
        /// </summary>
        public bool KilledInConstructor { get; private set; }

        /// <summary>
        /// True while the window is being set up; errors of the page libraries are collected then.
        /// </summary>
        public bool AppStarting { get; private set; } = true;

        /// <summary>
        /// Process ID of the last session if it did not end cleanly, else 0; -1 once handled.
        /// </summary>
        public int LastPID { get; set; }

        public MainNavigation MainNavigation { get; private set; }

        private readonly SplitContainer m_split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
        private readonly StatusStrip m_statusBar = new StatusStrip();
        private readonly ToolStripStatusLabel[] m_statusFields = Enumerable.Range(0, 4).Select(i => new ToolStripStatusLabel { Spring = i == 0, TextAlign = ContentAlignment.MiddleLeft }).ToArray();
        private MainViewResource m_mainViewResource;
        private MainViewConfig m_mainViewConfig;
        private GridView m_gridView;
        private readonly HashSet<IResourceView> m_shownViews = new HashSet<IResourceView>();
        private bool m_focusBeforeModal;

        public ConfigManagerMainWindow(string[] args)
        {
            // The views and libraries created below reach the window through GlobalState already.
            GlobalState.Instance.MainWindow = this;
            ProgressManager.SendProgressEvent(ProgressManagerEventType.StartApp, tr("Loading settings"));
            SystemDataFileClient.OnPasswordRequest = RequestPassword;
            if (!Config.OpenConfigFile(Config.ConfigFile.AppConfig))
            {
                KilledInConstructor = true;
                return;
            }
            Config.OpenConfigFile(Config.ConfigFile.System);
            LastPID = Config.GetInt32Value(Config.ConfigFile.AppConfig, LastPIDPath, 0);
            Config.SetInt32Value(Config.ConfigFile.AppConfig, LastPIDPath, Process.GetCurrentProcess().Id);
            // Written at once (Config writes a second later otherwise), so a crash during the start is seen.
            Config.Flush(Config.ConfigFile.AppConfig, true);

            ColorScheme.Init(ColorSchemeEn.CM);
            CommonDefs.Init();
            DeviceTypes.Init();
            TimeZoneInformationCollection.Init();
            CMSecurity.Init();
            LogWriterHttp = new MultiLogWriter(Config.GetLogHttpPath());
            LogWriterOnvif = new MultiLogWriter(Config.GetLogOnvifPath());
            LogWriterDiscovery = new MultiLogWriter(Config.GetLogDiscoveryPath());
            // The RCP+ log is written by the RCP+ library into the folder it is given (LogCheck takes it away).
            if (CmLog.Active.HasFlag(LoggingCategory.Rcpp))
                Britetec.RcpPlus.RcpSystem.setLoggingDirectory(Config.GetLogRcppPath(Config.App.ConfigManager));

            Text = "Configuration Manager";
            Size = new Size(1280, 800);
            StartPosition = FormStartPosition.CenterScreen;
            m_statusBar.Items.AddRange(m_statusFields);
            MainNavigation = new MainNavigation((Orientation)Config.GetInt32Value(Config.ConfigFile.AppConfig, PositionPath, (int)Orientation.Vertical));
            Controls.Add(m_split);
            Controls.Add(MainNavigation.FormsControl);
            Controls.Add(m_statusBar);
            m_split.SplitterDistance = WinUtil.REM(22);

            DeviceManager.Init(this);
            DeviceTools.Init(this);
            LiveVideoDialogLoader.Init();
            IcmpPingManager.Init();
            IcmpPingManager.Start();

            ProgressManager.SendProgressEvent(ProgressManagerEventType.StartApp, tr("Loading device descriptions"));
            ConfigXmlCollectionFactory.Instance.LoadAll();
            // The page controls are registered once per process; a host may have done it already.
            if (DynLayout.DynControlCollection.Control.Count == 0)
                DynLayout.DynControlCollection.LoadControls();

            ProgressManager.SendProgressEvent(ProgressManagerEventType.StartApp, tr("Opening the database"));
            SystemConfigCollection.ReplaceRootServerAndConnect(false);
            RemoteControl.Instance = new RemoteControl();

            // The config pane first: the resource views add their config views to it.
            m_mainViewConfig = new MainViewConfig { Dock = DockStyle.Fill };
            m_mainViewResource = new MainViewResource { Dock = DockStyle.Fill };
            m_split.Panel2.Controls.Add(m_mainViewConfig);
            m_split.Panel1.Controls.Add(m_mainViewResource);
            m_mainViewResource.ResourceIndexChanged += OnResourceIndexChanged;
            m_mainViewResource.SendStatusMsg += OnSendStatusMsg;
            WireMenu();
            MainNavigation.SetVisible(false, Items.fwUpload, Items.ExpandTree);
            MainNavigation.SetVisibleControlsFromConfig();
            SetSaveButtonState(false);

            m_mainViewResource.LoadResource();

            if (!MainStartup.ExternalDevicesMode)
            {
                NetworkScanRcpPlusDevices.Scan();
            }

            MainStartup.Options.ConfigureWebAppHost();
            _ = MainStartup.Options.WebAppHost.StartWebserver(m_mainViewResource, TelemetryLogger.Instance);
            AppStarting = false;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            LogCheck.Check(LogCheck.CheckType.Startup);
            // The page collections and libraries gather their errors while the program starts.
            string errors = ConfigXmlCollection.Errors.ToString() + ConfigXmlLibLoader.Errors.ToString();
            if (errors.Length > 0)
                new TextViewer(errors, 3, false, false) { Text = tr("Errors at start") }.Show(this);
        }

        /// <summary>
        /// A modal dialog disables the window while it is open. Under Mono without a window manager no window gets the
        /// keyboard focus back when it closes (its activation request goes to the window manager), so keys such as F5
        /// went nowhere until a control was clicked; the window's control that had the focus takes it again.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            if (!Enabled)
                m_focusBeforeModal = ContainsFocus;
            else if (m_focusBeforeModal && Type.GetType("Mono.Runtime") != null)
                (ActiveControl ?? this).Focus();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.Cancel)
                return;

            m_mainViewResource.SaveSettings();
            GlobalState.Instance.IsShutdown = true;
            GlobalState.Instance.SendShutdownEvent(this, EventArgs.Empty);
            foreach (var done in GlobalState.Instance.ShutdownDoneResetEvents)
                done.WaitOne(5000);

            foreach (var view in m_shownViews)
                view.Shutdown();
            NetworkScanVSDK.Shutdown();
            NetworkScanESeriesDevice.Shutdown();
            IcmpPingManager.Shutdown();
            LiveVideoDialogLoader.Shutdown();
            SstStore.Shutdown();
            CameraCalibrationControl.Shutdown();
            DeviceManager.Shutdown = true;

            SnapshotListDialog.CloseSnapshotListDialog();
            if (DevSysMonitorDialog.Instance != null)
                DevSysMonitorDialog.CloseDevSysMonitorDialog();
            OutputDialog.CloseOutputDialog();
            OnvifRequestDialog.CloseOnvifRequestDialog();
            DbgDialog.CloseDbgDialog();
            HttpClientTestTool.CloseDbgDialog();

            (MainStartup.Options.WebAppHost?.WebServer as IDisposable)?.Dispose();
            LogWriterHttp.Stop();
            LogWriterOnvif.Stop();
            LogWriterDiscovery.Stop();

            LogCheck.Check(LogCheck.CheckType.Shutdown);
            Config.SetInt32Value(Config.ConfigFile.AppConfig, LastPIDPath, 0);
            // Config.Shutdown drops what is not yet written.
            Config.Flush(Config.ConfigFile.AppConfig, true);
            Config.Shutdown();
        }

        /// <summary>
        /// Asks for the password of an encrypted database file until check accepts it or the
        /// user gives up.
        /// </summary>
        private bool RequestPassword(Func<SecureString, bool> check)
        {
            string error = null;
            while (true)
            {
                using (var dialog = new PasswordInputDialog("", "", tr("Database password"), false, false, this, label: error))
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                        return false;
                    if (check(SecureStringTools.SecureString(dialog.Password)))
                        return true;
                }
                error = InvalidPass;
            }
        }

        private IResourceView SelectedView
        {
            get { return m_mainViewResource.GetSelectedIResourceView(); }
        }

        private IEnumerable<IDevice> SelectedDevices
        {
            get { return SelectedView?.Targets?.Devices ?? Enumerable.Empty<IDevice>(); }
        }

        private void OnSelectedDevice(Action<IDevice> action)
        {
            var device = SelectedDevices.FirstOrDefault();
            if (device != null)
                action(device);
        }

        private void WireMenu()
        {
            var handlers = new Dictionary<string, Action>
            {
                [Items.cbsConnect] = ConnectToCBS,
                // With the table open the change is raised also for the page shown already: it closes the table.
                [Items.network] = () => m_mainViewResource.SetActiveView(CM_Resource.Devices, m_gridView != null),
                [Items.devices] = () => m_mainViewResource.SetActiveView(CM_Resource.SystemDevices, m_gridView != null),
                [Items.preferences] = () => m_mainViewResource.SetActiveView(CM_Resource.Preferences),

                [Items.cbsLogout] = LogoutCBS,
                [Items.exportVDB] = ExportVdb,
                [Items.close] = Close,

                [Items.reload] = ReloadPage,
                [Items.save] = () => { if (m_gridView != null) m_gridView.Save(); else SelectedView?.Save(false); },
                [Items.info] = () => OnSelectedDevice(d => DeviceTools.DeviceInfo(d, SelectedView.CurrentISystemConfig)),
                [Items.liveVideo] = () => DeviceTools.ShowLiveVideoDialog(SelectedView.Targets),
                [Items.configRepository] = () => BaseLineView.ShowRepository(SelectedDevices),
                [Items.tableView] = ToggleGridView,
                [Items.export] = () => ExportImportGridView(false),
                [Items.import] = () => ExportImportGridView(true),
                [Items.ExpandTree] = () => m_mainViewResource.SystemDeviceResourceView.Collapsed = false,
                [Items.setSessionAuth] = () => m_mainViewResource.GetFormsIResourceView()?.Tree?.SetSessionAuthentication(),
                [Items.fwUpload] = ShowFirmwareUploads,

                [Items.logging] = ShowLogViewer,
                [Items.ToolsLogging] = ShowLogViewer,
                [Items.deviceAllocator] = ShowDeviceAllocationEditor,
                [Items.ToolsDeviceAllocationEditor] = ShowDeviceAllocationEditor,
                [Items.snapshotList] = SnapshotListDialog.ShowSnapshotListDialog,
                [Items.ToolsSnapshotList] = SnapshotListDialog.ShowSnapshotListDialog,
                [Items.devSysMonitor] = DevSysMonitorDialog.ShowDevSysMonitorDialog,
                [Items.ToolsDevSysMonitor] = DevSysMonitorDialog.ShowDevSysMonitorDialog,
                [Items.storeSettings] = StoreSystemImage,
                [Items.ToolStripMenuItemStoreSettings] = StoreSystemImage,
                [Items.CSVimport] = () => new ImportCsvToDatabaseDialog().ShowDialog(this),
                [Items.ToolsImportCSVToolStripMenuItem] = () => new ImportCsvToDatabaseDialog().ShowDialog(this),
                [Items.PaImport] = () => new ProjectAssistantImport(this).ShowDialog(this),
                [Items.ToolsImportProjectAssistantTSI] = () => new ProjectAssistantImport(this).ShowDialog(this),

                [Items.showDevValues] = () => OnSelectedDevice(DeviceTools.ShowDeviceValueViewer),
                [Items.objectBrowser] = () => ObjectBrowserDialogLoader.Load(this),
                [Items.ToolsObjectBrowser] = () => ObjectBrowserDialogLoader.Load(this),
                [Items.deviceConsole] = () => DeviceTools.StartDeviceConsole(SelectedDevices, SelectedView?.CurrentISystemConfig),
                [Items.output] = OutputDialog.ShowOutputDialog,
                [Items.ToolsOutputDialog] = OutputDialog.ShowOutputDialog,
                [Items.libBuilder] = BuildConfigLibs,
                [Items.Builid] = BuildConfigLibs,
                [Items.xmlEditor] = ShowXmlBuilderEditor,
                [Items.ToolsXmlBuilderEditor] = ShowXmlBuilderEditor,
                [Items.expandCollapse] = ExpandCollapseNodes,
                [Items.devTypes] = DeviceTypeListEditor.ShowDeviceTypeListEditor,
                [Items.ToolsDeviceTypeListEditor] = DeviceTypeListEditor.ShowDeviceTypeListEditor,
                [Items.onvifReq] = OnvifRequestDialog.ShowOnvifRequestDialog,
                [Items.ToolsVerifyTranslationFiles] = TranslationFileTools.Verify,
                [Items.ToolsShowTranslationFileDiff] = TranslationFileTools.Diff,
                [Items.ToolsDisassembleOnvifLogFile] = () => OpenFile(OnvifToolsShared.DisassembleOnvifLogFile),
                [Items.ToolsOnvifXmlGrabber] = OnvifXmlGrabber.ShowOnvifXmlGrabber,
                [Items.ToolsDebugDlg] = DbgDialog.ShowDbgDialog,
                [Items.ToolsShowHttpClientTestTool] = HttpClientTestTool.ShowDbgDialog,
                [Items.ToolsHexViewer] = () => new HexViewer().Show(this),
                [Items.ToolsRcppTools] = () => new RcppToolsDialog().Show(this),
                [Items.ToolsRcppLoggingTools] = () => new RcppLoggingToolsDialog().Show(this),

                [Items.EditReloadDatabase] = SystemConfigCollection.ReconnectRootServer,
                [Items.EditViewCurrentDatabaseXml] = () => DatabaseViewer.ShowDatabaseViewer(SystemConfigCollection.RootSystemConfig),
                [Items.EditViewAppLogFile] = () => new TextViewer(Config.GetLogPath(Config.App.ConfigManager) + "\\ConfigManager.log", 3, true, false).Show(this),
                [Items.EditWatchAppLogFile] = () => new TextViewer(Config.GetLogPath(Config.App.ConfigManager) + "\\ConfigManager.log", 3 | (uint)CmMessageBoxButtons.Update, true, false).Show(this),
                [Items.EditEditConfigFile] = EditConfigFile,
                [Items.EditOpenAppConfigConsole] = () => new SystemConsole { ConfigFile = Config.ConfigFile.AppConfig }.Show(this),
                [Items.EditOpenSystemConfigConsole] = () => new SystemConsole { ConfigFile = Config.ConfigFile.System, SystemConfig = SystemConfigCollection.RootSystemConfig }.Show(this),
                [Items.EditRestoreDatabaseXml] = () => OpenFile(RestoreDatabaseXml),
                [Items.EditOpenDatabaseXml] = () => OpenFile(file => SystemConfigCollection.ReplaceRootServerAndConnect(new SystemConfig.SystemConfig(file), true)),
                [Items.EditOpenDefaultDatabaseXML] = () => SystemConfigCollection.ReplaceRootServerAndConnect(true),
                [Items.AddDevices] = DeviceTools.AddDevicesToDeviceManager,
                [Items.ConfigEditor] = () => new ConfigEditor().Show(this),

                [Items.help_online] = () => ShowHelp("HelpUrl"),
                [Items.help_vrm] = () => ShowHelp("HelpUrlVrm"),
                [Items.help_iva] = () => ShowHelp("HelpUrlIva"),
                [Items.about] = () => new InfoDialog().ShowDialog(this),
            };
            foreach (var handler in handlers)
            {
                Action action = handler.Value;
                MainNavigation.EventHandler(handler.Key, (s, e) => action());
            }
        }

        private void ReloadPage()
        {
            if (m_gridView != null)
                m_gridView.Reload();
            else
                SelectedView?.IConfigView?.ReloadValues();
        }

        /// <summary>
        /// F5 is the key of the toolbar's "Reload page (F5)".
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.F5)
            {
                ReloadPage();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void OpenFile(Action<string> action)
        {
            using (var dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    action(dialog.FileName);
            }
        }

        /// <summary>
        /// "Save System Image": the settings of every device of My Devices into the repository.
        /// </summary>
        private void StoreSystemImage()
        {
            DownloadToRepoDialog.Show(m_mainViewResource.GetFormsIResourceView(CM_Resource.SystemDevices).Tree.RetrieveDevicesFromStructure());
        }

        /// <summary>
        /// AppConfig as Config reads it (the file is encrypted); OK writes the edited text back through Config.
        /// </summary>
        private void EditConfigFile()
        {
            var viewer = new TextViewer(Config.GetValue(Config.ConfigFile.AppConfig, "/config", ""), 3, false, false);
            viewer.FormClosed += (s, e) => { if (viewer.DialogResult == DialogResult.OK) Config.SetValue(Config.ConfigFile.AppConfig, "/config", viewer.Value); };
            viewer.Show(this);
        }

        /// <summary>
        /// Puts the chosen file (an exported database or a .bak copy beside it) in place of the
        /// local database file and opens that again.
        /// </summary>
        private static void RestoreDatabaseXml(string file)
        {
            System.IO.File.Copy(file, Config.SCPath, true);
            SystemConfigCollection.ReplaceRootServerAndConnect(true);
        }

        /// <summary>
        /// The page editor on the XML builder's files (conf/DeviceConfig/xmlbuilder).
        /// </summary>
        private void ShowXmlBuilderEditor()
        {
            new ConfigEditor(Config.GetDeviceConfigPath() + "\\xmlbuilder") { Text = "XML Builder Editor" }.Show(this);
        }

        /// <summary>
        /// Collapses every node of the shown tree while one of its top nodes is expanded, else expands them all.
        /// </summary>
        private void ExpandCollapseNodes()
        {
            var tree = m_mainViewResource.GetFormsIResourceView()?.Tree;
            if (tree == null)
                return;
            if (tree.Nodes.Cast<DevComponents.AdvTree.Node>().Any(n => n.Expanded))
                tree.CollapseAll();
            else
                tree.ExpandAll();
        }

        /// <summary>
        /// Opens a help address of AppConfig (/config/ConfigManager/OnlineUpdate/HelpUrl, HelpUrlVrm,
        /// HelpUrlIva; empty by default) in the web browser.
        /// </summary>
        private static void ShowHelp(string name)
        {
            DeviceTools.ShowInWebBrowser(Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/" + name, ""));
        }

        private void ShowLogViewer()
        {
            LogViewer.Instance.Show();
            LogViewer.Instance.BringToFront();
        }

        private void ShowDeviceAllocationEditor()
        {
            m_mainViewResource.GetFormsIResourceView(CM_Resource.SystemDevices)?.ShowDeviceAllocationEditor();
        }

        /// <summary>
        /// Builds the page libraries of the devices and of the preferences into the program's folder;
        /// they are loaded at the next start.
        /// </summary>
        private void BuildConfigLibs()
        {
            // The libraries reference the program itself, as with --referencedAssemblyPath on the command line.
            string bin = Config.GetBinDirectory(), exe = typeof(ConfigManagerMainWindow).Assembly.Location;
            bool ok = ConfigXmlCollection.BuildConfigLibs(CollectionType.Devices, bin, exe)
                & ConfigXmlCollection.BuildConfigLibs(CollectionType.Preferences, bin, exe);
            TopMostMessageBox.Show(ok ? tr("The configuration libraries were built.") : tr("Building the configuration libraries failed."), Text, MessageBoxButtons.OK, ok ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        }

        private void ExportVdb()
        {
            var client = Config.GetConfigFileRef(Config.ConfigFile.System) as SystemDataFileClient;
            if (client == null)
                return;
            using (var fileDialog = new SaveFileDialog { Filter = "XML (*.xml)|*.xml", InitialDirectory = Config.GetExportDatabasePath() })
            {
                if (fileDialog.ShowDialog(this) != DialogResult.OK)
                    return;
                using (var passwordDialog = new PasswordInputDialog("", "", tr("Password of the exported file"), true, false, this))
                {
                    if (passwordDialog.ShowDialog(this) == DialogResult.OK)
                        client.Export(fileDialog.FileName, SecureStringTools.SecureString(passwordDialog.Password));
                }
            }
        }

        private void OnResourceIndexChanged(IResourceView view, Action<IResourceView> continueAction)
        {
            if (m_gridView != null)
                CloseGridView();
            // A device view's selection reaches its settings pages from the first time it is shown.
            if (m_shownViews.Add(view) && view.IConfigView is IDeviceConfigView configView)
                view.selectedTargetChanged += configView.SelectedTargetsChanged;
            MainNavigation.Select(view.Resource, true);
            continueAction?.Invoke(view);
        }

        private void OnSendStatusMsg(int index, string msg)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<int, string>(OnSendStatusMsg), index, msg);
                return;
            }
            if (index >= 0 && index < m_statusFields.Length)
                m_statusFields[index].Text = msg;
        }

        public void SuspendUI(IResourceView view)
        {
            Cursor = Cursors.WaitCursor;
            m_split.SuspendLayout();
        }

        public void ResumeUI(IResourceView view)
        {
            m_split.ResumeLayout();
            Cursor = Cursors.Default;
        }

        public bool TryGetGridView(out GridView gridView)
        {
            gridView = m_gridView;
            return gridView != null;
        }

        /// <summary>
        /// Shows the Table View of the selected tree in place of the config pane, or closes it.
        /// </summary>
        private void ToggleGridView()
        {
            if (m_gridView != null)
            {
                CloseGridView();
                return;
            }
            m_gridView = GridView.Create(m_mainViewResource.GetFormsIResourceView());
            if (m_gridView == null)
            {
                MainNavigation.SelectWithoutEvent(Items.tableView, false);
                return;
            }
            m_gridView.Dock = DockStyle.Fill;
            m_split.Panel2.Controls.Add(m_gridView);
            m_mainViewConfig.Visible = false;
            MainNavigation.SelectWithoutEvent(Items.tableView, true);
            // The page groups, tabs and columns come from the tree's devices; without this the grid has no page.
            m_gridView.UpdateHeader();
        }

        private void CloseGridView()
        {
            GridView gridView = m_gridView;
            m_gridView = null;
            MainNavigation.SelectWithoutEvent(Items.tableView, false);
            gridView.Release(() =>
            {
                m_split.Panel2.Controls.Remove(gridView);
                gridView.Dispose();
                m_mainViewConfig.Visible = true;
                // The grid may have written the devices (its save or import): the page shows what they hold now.
                ReloadPage();
            });
        }

        private void ExportImportGridView(bool import)
        {
            if (m_gridView == null)
                return;
            using (var dialog = new ExportSettingsDialog(Text, Config.GetExportPath(), import))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                if (import)
                    m_gridView.ImportData(dialog.FileName, dialog.Encoding, dialog.ColumnDelimiter, dialog.DecimalPointDelimiter);
                else
                    m_gridView.ExportData(dialog.FileName, dialog.Encoding, dialog.ColumnDelimiter, dialog.DecimalPointDelimiter);
            }
        }

        public void SetSaveButtonState(bool value)
        {
            MainNavigation?.SetEnabled(Items.save, value);
        }

        public void SetSaveButtonActive(bool active)
        {
            SetSaveButtonState(active);
        }

        public void ShowFWUpdateButton(bool visible)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<bool>(ShowFWUpdateButton), visible);
                return;
            }
            MainNavigation.SetVisible(visible, Items.fwUpload);
        }

        public void CollapseResourceView()
        {
            m_split.Panel1Collapsed = true;
        }

        public void ExpandResourceView()
        {
            m_split.Panel1Collapsed = false;
        }

        /// <summary>
        /// Makes the Remote Portal the root database and shows its devices.
        /// </summary>
        public void ConnectToCBS()
        {
            SystemConfigCollection.ReplaceRootServerAndConnect(new SystemConfigCBS(), true);
            m_mainViewResource.SetActiveView(CM_Resource.SystemDevices);
            // From My Devices the view stays the same and raises no change: the portal's item is marked here.
            MainNavigation.Select(CM_Resource.SystemDevices, true);
        }

        /// <summary>
        /// Makes the local database the root again and shows My Devices with it: the selection stays empty, so
        /// the settings pane is laid out anew (it still told of the portal's connection).
        /// </summary>
        private void LogoutCBS()
        {
            SystemConfigCollection.ReplaceRootServerAndConnect(true);
            m_mainViewResource.SetActiveView(CM_Resource.SystemDevices, true);
            SelectedView?.IConfigView?.InitDynLayout();
        }

        /// <summary>
        /// The toolbar's "Firmware Upload Status" (shown while uploads run): the upload dialog of the queued and running uploads.
        /// </summary>
        private void ShowFirmwareUploads()
        {
            var updates = Components.FirmwareUpload.FirmwareUpdateQueue.GetInstance(false).GetUpdates().ToList();
            new FirmwareUpload.FirmwareUploadDialog(updates.Select(u => u.Device), updates.SelectMany(u => u.FirmwareFiles.Values).Select(f => f.FullPath).Distinct().ToArray()).Show(this);
        }
    }
}
