using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices {
    /// <summary>
    /// The TreeListView has the additional feature of allocating resources (hard wiring).
    /// <para> This class is a selection/filter tree listing of all the devices discovered on
    /// the local lan by the <i>DeviceManager</i>. This "selection tree" is always as current as possible,
    /// and the user (engineer) can drill down further to see a "device tree"."
    /// </para>
    /// <para>Requirement: ARC3.0</para>
    /// <para>Requirement: ARC4.1</para>
    /// </summary>
    public class FormsSystemDeviceResourceView : SystemDeviceResourceView, IFormsResourceView {
        #region Fields

        private const int WM_SETREDRAW = 0x000B;
        private System.Windows.Forms.UserControl m_formsControl;
        private SCTreeView m_treeView;
        private FilterControl m_filterControl;
        private List<string> m_changedDB;
        private bool m_collapsed;
        #endregion Fields

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd,
                                             int wMsg,
                                             bool wParam,
                                             int lParam);

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public FormsSystemDeviceResourceView() : base() {
            this.FormsSystemDeviceResourceView = this;

            m_deviceConfigViewSystemDevices = new FormsDeviceConfigView(this);
            m_configView = m_deviceConfigViewSystemDevices;

            FormsConfigView.FormsControl.Hide();
            FormsConfigView.FormsControl.Dock = System.Windows.Forms.DockStyle.Fill;

            GlobalState.Instance.MainViewConfig.AddConfigControl(FormsConfigView, CM_Resource.SystemDevices);

            m_formsControl = new System.Windows.Forms.UserControl();
            InitTreeListView();
            m_formsControl.CreateControl();

            m_filterControl.SetReflectionAutocompleteParent(m_formsControl);

            m_treeView.treeFiltered += OnFilter;

            //Connect event hooks
            ConnectEvents();
        }
        #endregion Constructor

        #region Accessors

        /// <summary>
        /// Sets the collapsed state
        /// </summary>
        /// <value>True if the tree is collapsed</value>
        public override bool Collapsed {
            set {
                if(value ) {
                    GlobalState.Instance.MainWindow.CollapseResourceView();
                } else {
                    GlobalState.Instance.MainWindow.ExpandResourceView();
                }
                GlobalState.Instance.MainWindow.MainNavigation.SetVisible(value, MainNavigation.MenuItems.ExpandTree);
                m_collapsed = value;
            }
        }

        /// <summary>
        /// Gets the search tool for the resource tree.
        /// </summary>
        /// <value>The Search tool.</value>
        public FilterControl FilterControl {
            get { return m_filterControl; }
        }

        /// <summary>
        /// Provides the Windows Form control
        /// </summary>
        /// <value>Windows Form control</value>
        public System.Windows.Forms.UserControl FormsControl {
            get { return m_formsControl; }
        }

        /// <summary>
        /// Gets the resource tree
        /// </summary>
        /// <value>Tree for selecting resources</value>
        public DBTreeListView Tree {
            get { return m_treeView; }
        }

        public override bool TreeUnplugged {
            set {
                m_treeView.Unplugged = value;
            }
        }

        public IFormsConfigView FormsConfigView {
            get { return m_deviceConfigViewSystemDevices as IFormsConfigView; }
        }

        #endregion Accessors

        #region Generated Methods

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            //
            // FormsSystemDeviceResourceView
            //
            m_formsControl.SuspendLayout();
            m_formsControl.Name = "SystemDeviceResourceView";
            m_formsControl.Size = new System.Drawing.Size(200, 312);
            m_formsControl.BackColor = Color.White;
            //
            m_formsControl.ResumeLayout(false);
        }
        #endregion Generated Methods

        #region Build the view

        public static new String tr(String text) {
            return Britetec.Translator.Translate("DeviceResourceView", text);
        }

        protected void InitTreeListView() {

            System.Windows.Forms.Control dummy = new System.Windows.Forms.Control();
            dummy.Width = 1;
            dummy.Height = 1;
            dummy.Top = -1;
            m_formsControl.Controls.Add(dummy);

            m_filterControl = new FilterControl(true, false);
            m_filterControl.Dock = System.Windows.Forms.DockStyle.Top;
            m_filterControl.ReflectionAutocompleteEnabled = true;
            m_filterControl.SizeChanged += OnFilterControlSizeChanged;
            m_formsControl.Controls.Add(m_filterControl);
            m_filterControl.FilterItemPath = "/config/ConfigManager/MainViewResource/SystemDeviceResourceView";

            string widths = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Appearance/MyDevicesColumnsWidth", string.Empty);
            var widthsAgr = widths.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            int[] columnWidths = null;
            if (widthsAgr.Length > 0) {
                columnWidths = new int[widthsAgr.Length];
                for (int i = 0; i < widthsAgr.Length; i++) {
                    int val = 0;
                    if (int.TryParse(widthsAgr[i], out val)) {
                        columnWidths[i] = val;
                    } else {
                        columnWidths[i] = -1;
                    }
                }
            }

            m_treeView = new SCTreeView(this, SCTreeView.ViewStyleEn.Devices, columnWidths);

            m_treeView.BeginInit();
            m_treeView.BackColor = System.Drawing.Color.White;

            // m_treeView
            m_treeView.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
            m_treeView.TabIndex = 0;
            m_treeView.Name = "m_treeListView:SystemDeviceResourceView";
            m_treeView.Text = "m_treeListView";
            m_treeView.selectionChanged += OnSelect;
            m_treeView.Location = new System.Drawing.Point(0, m_filterControl.Bottom);
            m_treeView.Size = new System.Drawing.Size(m_formsControl.Width, m_formsControl.Height - m_filterControl.Bottom);
            m_formsControl.Controls.Add(m_treeView);

            m_treeView.EndInit();

            m_filterControl.textChangedEvent += m_treeView.Filter;

            m_treeView.treeReloaded += ResourceTree_treeReloaded;

            m_treeView.MouseLeave += DBTreeListView_MouseLeave;
        }

        private void OnFilterControlSizeChanged(object sender, EventArgs e) {
            if(m_treeView == null || m_filterControl == null) {
                return;
            }
            m_treeView.Location = new System.Drawing.Point(0, m_filterControl.Bottom);
            m_treeView.Size = new System.Drawing.Size(m_formsControl.Width, m_formsControl.Height - m_filterControl.Bottom);
        }

        private void DBTreeListView_MouseLeave(object sender, EventArgs e) {
#if DEBUG
            System.Diagnostics.Debug.WriteLine("DBTreeListView_MouseLeave");
#endif
            var active = m_treeView.ActiveEditControl?.Invoke();
            if (m_treeView.Focused) {
                if (active == null || active.Control == null) {
                    if (FormsDynTabPage.ActivePage != null && FormsDynTabPage.ActivePage.TabPage != null) {
#if DEBUG
                        System.Diagnostics.Debug.WriteLine("DBTreeListView_MouseLeave activeControl == null");
#endif
                        FormsDynTabPage.ActivePage.TabPage.Focus();
                    } else {
#if DEBUG
                        System.Diagnostics.Debug.WriteLine("DBTreeListView_MouseLeave activeControl == null");
#endif
                        m_formsControl.Focus();
                    }
                } else {
#if DEBUG
                    System.Diagnostics.Debug.WriteLine("not focused " + active.Control.Name);
#endif
                }
            }
        }

        /// <summary>
        /// Search/Filter requested.
        /// </summary>
        public void Filter() {
            m_treeView.Filter(m_filterControl, m_filterControl.Value, false);
        }

        public bool FilterOverTree {
            set {
                m_filterControl.DrawBorders = false;
                var top = value ? 0 : m_filterControl.Bottom + 2;
                m_treeView.Location = new System.Drawing.Point(0, top);
                m_treeView.Height = m_formsControl.Height - top;
                if(!value && !m_formsControl.Controls.Contains(m_filterControl) ) {
                    m_formsControl.Controls.Add(m_filterControl);
                }
            }
        }

        protected override void RemoveTreeEvents() {
            //remove event hooks
            m_treeView.selectionChanged -= OnSelect;
            m_filterControl.textChangedEvent -= m_treeView.Filter;
            m_treeView.treeFiltered -= OnFilter;
            m_treeView.treeReloaded -= ResourceTree_treeReloaded;
            m_filterControl.SizeChanged -= OnFilterControlSizeChanged;
        }
        #endregion Build the view

        #region Event handlers

        protected override void SendFreezeEvent() {
            base.SendFreezeEvent();
            if(m_activeView) {
                m_filterControl.Filter(true);
                UpdateStatusBar();
            }

        }

        /// <summary>
        /// Reapplies the current filter after the tree was reloaded.
        /// </summary>
        private void ResourceTree_treeReloaded() {
            m_treeView.Filter(m_filterControl, m_filterControl.Value, false);
        }


        #endregion Event handlers

        #region Network Events

        public override void SaveSettings() {
            base.SaveSettings();
            if (m_filterControl != null) {
                m_filterControl.SaveFilteritems();
            }
            m_treeView.SaveCollapsedXmlNodes(CurrentISystemConfig);
        }

        /// <summary>
        /// Shuts down the threads
        /// </summary>
        public override void Shutdown() {
            //Perform global shutdown
            base.Shutdown();

            //Break circular references with GlobalState to close application
            m_shutdown = true;
            DisconnectEvents();
            m_deviceConfigViewSystemDevices.Shutdown();
            lock (m_treeView) {
                m_treeView.Shutdown();
            }
        }

        #endregion Network events

        #region Helpers

        private void OnFilter(int i) {
            UpdateStatusBar();
        }

        private void UpdateStatusBar() {
            UpdateStatusBar(m_treeView);
        }

        /// <summary>
        /// Update the column headers, i.e. the width
        /// </summary>
        public void UpdateTreeHeaders() {
            if (m_treeView != null) {
                m_treeView.UpdateColumHeaders();
            }
        }

        # endregion Helpers

        # region ISystemConfigCollectionDBChanged implementation

        private void SystemConfigCollection_DBChanged(String srvID, SCDBChangedEventArgs e) {
            if(e.Action == SCDBChangedEventArgs.ActionEn.MODIFIED) {
                if(!m_changedDB.Contains(srvID)) {
                    m_changedDB.Add(srvID);
                }
            }
        }
        # endregion ISystemConfigCollectionDBChanged implementation

        # region Service handlers

        /// <summary>
        /// Show device allocation editor if available.
        /// </summary>
        public void ShowDeviceAllocationEditor() {
            DeviceResourceView resourceView = GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.Devices) as DeviceResourceView;

            if (resourceView == null)
                return;

            if (!String.IsNullOrEmpty(m_currentDatabaseID) && CurrentISystemConfig.GetType() == typeof(SystemConfigCBS))
                return;

            //Open the allocation editor so that user can edit server DB
            //The serverIDs of servers that have been modified sould be sent back
            //by the allocation editor, then reload those specific servers here
            m_changedDB = new List<string>();
            try {
                SystemConfigCollection.SuspendDbChangedEvent(true);
                SystemConfigCollection.scDBChanged += SystemConfigCollection_DBChanged;
                SCEditor allocationEditor = new SCEditor(this, resourceView);
                allocationEditor.ShowDialog(GlobalState.Instance.MainWindow);

                if (allocationEditor.IsHandleCreated)
                    allocationEditor.Dispose();
            } finally {
                SystemConfigCollection.scDBChanged -= SystemConfigCollection_DBChanged;
                SystemConfigCollection.SuspendDbChangedEvent(false);
                SystemConfigCollection.OnDBCollectiveChanged(m_changedDB);
            }

            m_changedDB.Clear();
        }
        #endregion Service handlers

        #region First scan handlers

        protected override void FirstNetworkScanDoneTimerEventProcessor(object myObject, EventArgs myEventArgs) {
            m_firstNetworkScanDoneTimer.Stop();

            bool autoLogin = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/AutoLoginToVIDOSServer", false);
            bool autoConnectCMserver = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/server/connectToServer", false);

            //Logging in From app arguments
            if (RemoteControl.Command("ConnectToDbServer").Length > 0) {
                Url arg_url = new Url(RemoteControl.Command("ConnectToDbServer"));
                //No server found
                //Wait until it is found.
                IDevice dev = DeviceManager.GetDeviceByUrlID(arg_url.ID);
                if (dev != null && dev.StatusAvailable) {
                    dev.URL.Username = arg_url.Username;
                    dev.URL.SecurePassword = arg_url.SecurePassword;
                    if (dev.URL.Username.Length == 0 || dev.URL.SecurePassword.Length == 0) {
                        LogInDialog logInDialog = new LogInDialog();

                        logInDialog.TopMost = true;
                        string[] serverUsers = new string[1];
                        if (dev.URL.Username.Length > 0)
                            serverUsers[0] = dev.URL.Username;
                        else
                            serverUsers[0] = "srvadmin";
                        logInDialog.SetUsers(serverUsers);
                        logInDialog.SelectUser("srvadmin");
                        logInDialog.ShowDialog();
                        if (logInDialog.DialogResult == System.Windows.Forms.DialogResult.OK) {
                            dev.URL.Username = logInDialog.User;
                            dev.URL.Password = logInDialog.Password;
                        }
                    }
                    SystemConfigCollection.ReplaceRootServerAndConnect(new SystemConfigServer(dev, true), shownInTree: true);
                } else {
                    FlyingInfoDialogManager.Add("TRY_CONNECT_TO_SERVER", tr("Configuration Manager"), tr("Trying to connect to server:") + " " + arg_url.ID + "...");
                    m_connectToServerDest = ConnectToServerDest.AppArg;
                }

            }
            //Logging in from Web Config mode
            else if (autoConnectCMserver) {
                m_connectToServerDest = ConnectToServerDest.ConfigServer;
                m_serverLogInTimer.Start();
            }
            else if (autoLogin) {
                string primaryServerIp = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/AutoLoginToVIDOSServerURL", "");
                IDevice primaryDev = DeviceManager.GetDeviceByIpAddress(primaryServerIp);
                if (primaryDev != null) {
                    primaryDev.URL.Username = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/AutoLoginToVIDOSServerUser", "");
                    primaryDev.URL.Password = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/AutoLoginToVIDOSServerPassword", "");
                    SystemConfigCollection.ReplaceRootServerAndConnect(new SystemConfigServer(primaryDev, true), shownInTree: true);
                }
            } else if (Settings.Settings.AutoLoginToCBS) {
                Action autoLoginToCBS = () => GlobalState.Instance.MainWindow.ConnectToCBS();
                GlobalState.Instance.MainWindow.BeginInvoke(autoLoginToCBS);
            }

        }

        #endregion First scan handlers

        #region Server Login handlers

        protected override void ServerLogInTimerEventProcessor(object myObject, EventArgs myEventArgs) {
            m_serverLogInTimer.Stop();

            if (m_connectToServerDest == ConnectToServerDest.AppArg) {
                m_connectToServerDest = ConnectToServerDest.None;

                FlyingInfoDialogManager.Remove("TRY_CONNECT_TO_SERVER");

                if (RemoteControl.Command("ConnectToDbServer").Length == 0)
                    return;

                Url arg_url = new Url(RemoteControl.Command("ConnectToDbServer"));
                string serverIpAddress = arg_url.IpAddress;
                IDevice dev = DeviceManager.GetDeviceByIpAddress(serverIpAddress);
                if (dev != null && dev.StatusAvailable) {
                    dev.URL.Username = arg_url.Username;
                    dev.URL.SecurePassword = arg_url.SecurePassword;
                    SystemConfigCollection.ReplaceRootServerAndConnect(new SystemConfigServer(dev, true), shownInTree: true);
                }
                else {
                    TopMostMessageBox.Show(tr("Could not connect to server:") + " " + serverIpAddress, tr("Error"),
                                            System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }

            } else if(m_connectToServerDest == ConnectToServerDest.ConfigServer) {
                m_connectToServerDest = ConnectToServerDest.None;

                string serverUrl = Config.GetValue(Config.ConfigFile.AppConfig, "/config/server/serverUrl", "");
                if (serverUrl.Length == 0)
                    return;

                Url srvUrl = new Url(serverUrl);
                IDevice dev = DeviceManager.GetDeviceByIpAddress(srvUrl.IpAddress);
                if (dev != null) {
                    switch (dev.Type) {
                        case DeviceType.CONFIG_SERVER:
                            break;
                        case DeviceType.CONFIG_SERVER_APPLICATION:
                        case DeviceType.CONFIG_SERVER_DEVICE:
                        case DeviceType.CONFIG_SERVER_DEVICE_ARM:
                            if (Settings.Settings.ExpertMode) {
                                break;
                            }
                            return;
                        default: return;
                    }
                }

                ServerLogIn serverLogin = new ServerLogIn(DeviceManager.GetServerList());

                serverLogin.DefaultServer = srvUrl;
                serverLogin.ShowDialog();
                if (serverLogin.DialogResult == System.Windows.Forms.DialogResult.OK) {
                    //First the selected server must be logged into
                    ServerInfo server = serverLogin.SelectedServer;
                    if (server != null) {
                        server.Device.URL.Username = server.User;
                        server.Device.URL.SecurePassword = server.Password;
                        SystemConfigCollection.ReplaceRootServerAndConnect(new SystemConfigServer(server.Device, true), shownInTree: true);
                    }
                }
                serverLogin.Dispose();
            }
        }
        #endregion Server Login handlers

        #region Networing handlers

        protected override void NetworkScanDone(IEnumerable<IDevice> devices) {
            if(!m_activeView)
                return;
            Action a = () => base.NetworkScanDone(devices);
            if (DeviceManager.SynchronizingObject.InvokeRequired) {
                DeviceManager.SynchronizingObject.BeginInvoke(a);
            } else {
                base.NetworkScanDone(devices);
            }
        }

        #endregion Networing handlers

        /// <summary>
        /// See base.
        /// </summary>
        protected override void OnSelectionCompleted() {
            base.OnSelectionCompleted();
            UpdateStatusBar();
        }

        public override void Reload() {
            base.Reload();
            DoSelect();
            UpdateVrmDatabase();
        }

        /// <summary>
        /// We can't update the VRM databases
        /// in the AsyncDataBaseLoader so do it here.
        /// </summary>
        private void UpdateVrmDatabase() {
            List<string> reload = new List<string>();
            foreach(IDevice device in Targets.Devices.Where(d => d.IsStorageManagerFamily)) {
                string srvId = device.URL.ID;
                ISystemConfig config = SystemConfigCollection.Get(srvId);

                if(config != null) {
                    if(config.IsDBOpen) {
                        reload.Add(srvId);
                    } else {
                        config.Connect();
                    }
                } else {
                    //No config was found at the given url, for some reason.
                    //Trying to connect again might fix it.
                    SystemConfigCollection.ReconnectChildServer();
                }
            }

            if(reload.Count > 0) {
                m_treeView.ReloadTree(reload);
            }
        }
    }
}
