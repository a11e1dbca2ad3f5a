/*
 * Edits the camera slots of one device in a Windows Forms control, with network scan results on
 * the left and a fixed list of 32 slot rows on the right. LoadValues asks a forwarder task for the
 * camera list, names and status, and ValueForwarderDone passes control to InitGUI. InitGUI fills a
 * gateway collection with the device's state and builds the working collection
 * m_cameraItemCollectionCM from it, and the editor, remove and add actions change only that
 * working copy. SaveValues compares the two collections and sends the difference as device writes,
 * profile reloads and config-file changes, counting each one it expects. Replies reach
 * ValueWritten, RWError, SetValue and sysData_ChangeReplyO, and CheckSaveStatus ends the save once
 * every counted request is answered. A five-second timer polls camera status, and a network scan
 * runs either remotely through the device's autodetect reply or locally with a three-second wait.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls {
    public class CameraListControl : System.Windows.Forms.UserControl {
        /// <summary>
        /// Incoming value ids are matched against this prefix in SetValue and RWError, and the
        /// channel number follows it in the id.
        /// </summary>
        private const string OpcodeGetProfileList = "rcpp:0A0D0C30n";
        /// <summary>
        /// ValueWritten counts a profile list write as saved when its id starts with this prefix.
        /// </summary>
        private const string OpcodeSetProfileList = "rcpp:0A0D0C31n";
        /// <summary>
        /// Read opcodes for the values this control loads or polls; each write opcode below differs
        /// from its read opcode only in the last hex digit and is used in SaveValues and
        /// SetProfiles.
        /// </summary>
        private const uint CameraListOpCode = 0x0B240C30u;
        private const uint CameraListWriteOpCode = 0x0B240C31u;
        private const uint CameraNameOpCode = 0x00191430u;
        private const uint CameraNameWriteOpCode = 0x00191431u;
        private const uint CameraStatusOpCode = 0xD1030C30u;
        private const uint StatusInfoOpCode = 0xD1050830u;
        private const uint ProfileListOpCode = 0x0A0D0C30u;
        private const uint ProfileListWriteOpCode = 0x0A0D0C31u;
        /// <summary>
        /// Tags passed to GetDeviceValue to fetch values that the forwarder load has already
        /// received; each equals the upper 16 bits of the matching opcode, for example 0x0B24 from
        /// 0x0B240C30.
        /// </summary>
        private const ushort CameraListTag = 0x0B24;
        private const ushort CameraNameTag = 0x0019;
        private const ushort CameraStatusTag = 0xD103;
        /// <summary>
        /// Owning control, which supplies the target devices, value options, status display, change
        /// flag and the saved and received notifications.
        /// </summary>
        private CameraList m_parent;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonAddCamera;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonRight;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonLeft;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonUpdate;
        private System.Windows.Forms.ComboBox m_comboBoxNSFilter;
        private System.Windows.Forms.Label m_labelCameraView;
        private System.Windows.Forms.Label m_labelNetworkScan;
        /// <summary>
        /// Working collection that the UI edits; SaveValues and isValid compare it with
        /// m_cameraItemCollectionGateway to find added, changed and removed slots.
        /// </summary>
        private CameraItemCollection m_cameraItemCollectionCM;
        private System.Windows.Forms.ListView m_listViewCamera;
        private System.Windows.Forms.ListView m_listViewNetworkScan;
        /// <summary>
        /// Each instance of this control owns its own status timer. Dispose unhooks the handler and
        /// stops it.
        /// </summary>
        private System.Timers.Timer m_timerStatusRequest;
        /// <summary>
        /// Number of replies the current save waits for; every write, profile reload and counted
        /// config change adds one before it is issued.
        /// </summary>
        private int m_valuesToSave;
        /// <summary>
        /// Successful replies counted so far in the current save, from ValueWritten and
        /// sysData_ChangeReplyO.
        /// </summary>
        private int m_valuesSaved;
        /// <summary>
        /// Failed replies counted so far; CheckSaveStatus treats the save as failed once saved plus
        /// failed reaches the expected total.
        /// </summary>
        private int m_rwErrorCount;
        /// <summary>
        /// The single target device; it stays null when the resource view has any number of targets
        /// other than one, and InitGUI, StartNetworkScan and the status timer then do nothing.
        /// </summary>
        private Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice m_device;
        /// <summary>
        /// Windows Forms timer, so its Tick runs on the UI thread; it gives the local scan three
        /// seconds before results are collected, and its handler stops it so it fires once per
        /// scan.
        /// </summary>
        private System.Windows.Forms.Timer m_nsTimer;
        /// <summary>
        /// Set by SaveValues and consumed by the next InitGUI, which then calls CreateDevices once
        /// and clears the flag.
        /// </summary>
        private bool m_reloadSubDevices;
        /// <summary>
        /// Index of the column last sorted in each list; -1 means none, so the first click on any
        /// column counts as a new column.
        /// </summary>
        private int m_sortedColumn;
        private int m_sortedNetworkScanColumn;
        private System.Windows.Forms.Button m_buttonEdit;
        private System.Windows.Forms.ContextMenuStrip m_menuListView;
        private System.Windows.Forms.ToolStripMenuItem m_menuAdd;
        private System.Windows.Forms.ToolStripMenuItem m_menuEdit;
        private System.Windows.Forms.ToolStripMenuItem m_menuRemove;
        private System.Windows.Forms.ToolStripMenuItem m_menuShowLiveVideo;
        private System.Windows.Forms.ToolStripMenuItem m_menuShowSettings;
        private System.Windows.Forms.ToolStripMenuItem m_menuShowInWebBrowser;
        private System.Windows.Forms.ToolStripMenuItem m_menuShowSettingsInWebBrowser;
        private System.Windows.Forms.ToolStripMenuItem m_menuDeviceInfo;
        private System.Windows.Forms.Label m_labelNsStatus;
        /// <summary>
        /// Column header texts, kept so CreateToolTipString can label the same values in the row
        /// tooltip.
        /// </summary>
        private string m_idText;
        private string m_cameraNameText;
        private string m_urlText;
        private string m_statusText;
        /// <summary>
        /// Placeholder shown in the name, address and status columns of empty slots.
        /// </summary>
        private string m_emptyText;
        private string m_swVersion;
        /// <summary>
        /// SetProfiles accepts only a profile list of exactly 10 × 56 = 560 bytes and rewrites byte
        /// 1 of each 56-byte profile.
        /// </summary>
        private const short NUMBEROFPROFILES = 10;
        private const short PROFILELENGTH = 56;

        /// <summary>
        /// Exposes the target device, which is null until LoadValues finds exactly one target.
        /// </summary>
        public Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice VSG {
            get {
                return m_device;
            }
        }

        /// <summary>
        /// Translates text under the "CameraListControl" context; the static strings below are
        /// translated once when the class is first used.
        /// </summary>
        public static string tr(string text) {
            return Britetec.Translator.Translate("CameraListControl", text);
        }

        /// <summary>
        /// Network scan results, kept sorted by AddCameraSorted; AddCameraSorted, getDetectionList
        /// and UpdateNetworkScanListSync lock on this list, and FinishStartNetworkScan clears it
        /// before each new fill.
        /// </summary>
        internal System.Collections.Generic.List<CameraItem> DetectedDevices = new System.Collections.Generic.List<CameraItem>();
        /// <summary>
        /// Slots as last read from or saved to the device; CheckSaveStatus replaces it with a copy
        /// of the working collection after a fully acknowledged save.
        /// </summary>
        internal CameraItemCollection m_cameraItemCollectionGateway = new CameraItemCollection();
        /// <summary>
        /// Result of the remote scan; it is set to null when that scan fails, and
        /// FinishStartNetworkScan then lists only the ONVIF devices known to DeviceManager.
        /// </summary>
        private Britetec.VidosLite.ConfigManager.RcppTools.AutodetectXmlCollection m_autodetectXmlCollection = new Britetec.VidosLite.ConfigManager.RcppTools.AutodetectXmlCollection();
        private System.Windows.Forms.ToolTip m_toolTip = new System.Windows.Forms.ToolTip();
        /// <summary>
        /// Selects the remote scan through the device instead of the local scan; LoadValues sets it
        /// from a firmware version check.
        /// </summary>
        private bool m_autodetectXML = true;
        /// <summary>
        /// Index 0 separates Remove from the device actions, and index 1 separates them from Device
        /// Info.
        /// </summary>
        private System.Windows.Forms.ToolStripSeparator[] m_menuSeparator = new System.Windows.Forms.ToolStripSeparator[2];

        /// <summary>
        /// Shown in the ONVIF tooltip line, chosen by whether the camera's optional type is a
        /// profile token or a video source.
        /// </summary>
        public static string ProfileString = tr("ONVIF Media Profile");
        public static string VideoSourceString = tr("Video source");

        /// <summary>
        /// Signature used to marshal the autodetect reply onto the UI thread with BeginInvoke.
        /// </summary>
        private delegate void RcppDeviceClass_loadAutodetectXmlResponseDelegate(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device, Britetec.VidosLite.ConfigManager.Utility.CMEventArgs e);

        /// <summary>
        /// Builds the layout, list columns, context menu and both timers; the lists stay disabled
        /// and the status timer stays stopped until InitGUI has data from the device.
        /// </summary>
        public CameraListControl(CameraList parent) {
            m_parent = parent;
            // Both columns start at -1, so the first header click on any column sorts descending.
            m_sortedColumn = m_sortedNetworkScanColumn = -1;
            m_toolTip.AutoPopDelay = 5000;
            m_toolTip.InitialDelay = 1000;
            m_toolTip.ReshowDelay = 500;
            m_toolTip.IsBalloon = false;
            InitializeComponent();
            // Scales the control's height to 55 lines of the camera list's font.
            this.Height = m_listViewCamera.Font.Height * 55;
            m_comboBoxNSFilter.Items.Add(tr("All"));
            m_comboBoxNSFilter.Items.Add(tr("Ixdalin"));
            m_comboBoxNSFilter.Items.Add(tr("ONVIF"));
            // Selecting "All" raises SelectedIndexChanged, which already runs
            // UpdateNetworkScanListSync on the still empty scan list because the handler is
            // attached in InitializeComponent.
            m_comboBoxNSFilter.SelectedIndex = 0;
            m_labelCameraView.Text = tr("VSG cameras");
            m_idText = tr("ID");
            m_cameraNameText = tr("VSG Camera Name");
            m_urlText = tr("URL");
            m_statusText = tr("Status");
            // Leading spaces indent the dashes inside the column.
            m_emptyText = "         ---";
            // Column order is relied on elsewhere: subitem 0 holds the ID parsed by
            // GetCameraListViewId, subitem 2 the address and subitem 3 the status that
            // UpdateGuiStati rewrites.
            m_listViewCamera.Columns.Add(m_idText, 30);
            m_listViewCamera.Columns.Add(m_cameraNameText, 200);
            m_listViewCamera.Columns.Add(m_urlText, 140);
            m_listViewCamera.Columns.Add(m_statusText, 110);
            // Subitem 0 holds the IP address, which UpdateGUI and ButtonRightClick match against
            // DetectedDevices.
            m_listViewNetworkScan.Columns.Add(tr("IP Address"), 150);
            m_listViewNetworkScan.Columns.Add(tr("Device"), 200);
            m_buttonAddCamera.Text = tr("Add...");
            m_buttonEdit.Text = tr("Edit...");
            m_buttonUpdate.Text = tr("Refresh");
            // The filter is hidden, so outside this constructor it stays on "All" (index 0).
            m_comboBoxNSFilter.Visible = false;
            m_buttonUpdate.Enabled = false;

            // The menu is built here and not in the designer code; m_listView_MouseUp shows and
            // hides its items for each right click.
            m_menuListView = new System.Windows.Forms.ContextMenuStrip();
            m_menuAdd = new System.Windows.Forms.ToolStripMenuItem();
            m_menuAdd.Text = tr("Add...");
            m_menuAdd.Image = Britetec.VidosLite.ConfigManager.Icons.IconManager.GetImageFromIxdalinFont("\uE2C0");
            m_menuAdd.Click += new System.EventHandler(m_menuAdd_Click);
            m_menuListView.Items.Add(m_menuAdd);
            m_menuEdit = new System.Windows.Forms.ToolStripMenuItem();
            m_menuEdit.Text = tr("Edit...");
            m_menuEdit.Image = Britetec.VidosLite.ConfigManager.Icons.IconManager.GetImageFromIxdalinFont("\uE152");
            m_menuEdit.Click += new System.EventHandler(m_menuEdit_Click);
            m_menuListView.Items.Add(m_menuEdit);
            m_menuRemove = new System.Windows.Forms.ToolStripMenuItem();
            m_menuRemove.Text = tr("Remove");
            m_menuRemove.Image = Britetec.VidosLite.ConfigManager.Icons.IconManager.GetImageFromIxdalinFont("\uE118");
            m_menuRemove.Click += new System.EventHandler(m_menuRemove_Click);
            m_menuListView.Items.Add(m_menuRemove);
            m_menuSeparator[0] = new System.Windows.Forms.ToolStripSeparator();
            m_menuListView.Items.Add(m_menuSeparator[0]);
            m_menuShowLiveVideo = new System.Windows.Forms.ToolStripMenuItem();
            m_menuShowLiveVideo.Text = tr("Show Live Video...");
            m_menuShowLiveVideo.Image = Britetec.VidosLite.ConfigManager.Icons.IconManager.GetImageFromIxdalinFont("\uE2A8");
            m_menuShowLiveVideo.Click += new System.EventHandler(m_menuShowLiveVideo_Click);
            m_menuListView.Items.Add(m_menuShowLiveVideo);
            m_menuShowSettings = new System.Windows.Forms.ToolStripMenuItem();
            m_menuShowSettings.Text = tr("Show Settings");
            m_menuShowSettings.Click += new System.EventHandler(m_menuShowSettings_Click);
            m_menuListView.Items.Add(m_menuShowSettings);
            m_menuShowInWebBrowser = new System.Windows.Forms.ToolStripMenuItem();
            m_menuShowInWebBrowser.Text = tr("Show in Web Browser...");
            m_menuShowInWebBrowser.Image = Britetec.VidosLite.ConfigManager.Icons.IconManager.GetImageFromIxdalinFont("\uE2BC");
            m_menuShowInWebBrowser.Click += new System.EventHandler(m_menuShowInWebBrowser_Click);
            m_menuListView.Items.Add(m_menuShowInWebBrowser);
            m_menuShowSettingsInWebBrowser = new System.Windows.Forms.ToolStripMenuItem();
            m_menuShowSettingsInWebBrowser.Text = tr("Show Settings in Web Browser...");
            m_menuShowSettingsInWebBrowser.Image = Britetec.VidosLite.ConfigManager.Icons.IconManager.GetImageFromIxdalinFont("\uE2BC");
            m_menuShowSettingsInWebBrowser.Click += new System.EventHandler(m_menuShowSettingsInWebBrowser_Click);
            m_menuListView.Items.Add(m_menuShowSettingsInWebBrowser);
            m_menuSeparator[1] = new System.Windows.Forms.ToolStripSeparator();
            m_menuListView.Items.Add(m_menuSeparator[1]);
            m_menuDeviceInfo = new System.Windows.Forms.ToolStripMenuItem();
            m_menuDeviceInfo.Text = tr("Device Info...");
            m_menuDeviceInfo.Image = Britetec.VidosLite.ConfigManager.Icons.IconManager.GetImageFromIxdalinFont("\uE8AB");
            m_menuDeviceInfo.Click += new System.EventHandler(m_menuDeviceInfo_Click);
            m_menuListView.Items.Add(m_menuDeviceInfo);

            // Both lists stay disabled until InitGUI; StartNetworkScan disables the scan list
            // again while a scan runs.
            m_listViewNetworkScan.Enabled = false;
            m_listViewCamera.Enabled = false;
            m_nsTimer = new System.Windows.Forms.Timer();
            m_nsTimer.Interval = 3000;
            m_nsTimer.Tick += new System.EventHandler(NSTimerEventProcessor);
            // System.Timers.Timer raises Elapsed on a thread pool thread; the handler only sends a
            // read request, and with AutoReset it repeats every 5000 ms once InitGUI starts it.
            m_timerStatusRequest = new System.Timers.Timer();
            m_timerStatusRequest.Interval = 5000d;
            m_timerStatusRequest.AutoReset = true;
            m_timerStatusRequest.Elapsed += new System.Timers.ElapsedEventHandler(statusRequestTimerElapsed);
        }

        /// <summary>
        /// Subscribes to the static database change event here, and Dispose removes the handler,
        /// because a static event keeps every subscribed control reachable.
        /// </summary>
        protected override void OnLoad(System.EventArgs e) {
            base.OnLoad(e);
            Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfigCollection.scDBChanged += new Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfig.SCDBChangedEvent(SystemConfigCollection_DBChanged);
        }

        /// <summary>
        /// Detaches the autodetect handler as well, since a remote scan reply may still be pending
        /// when the control is disposed.
        /// </summary>
        protected override void Dispose(bool disposing) {
            Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfigCollection.scDBChanged -= new Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfig.SCDBChangedEvent(SystemConfigCollection_DBChanged);
            if (m_device != null) {
                m_device.RcppDeviceClass.loadAutodetectXmlResponse -= new Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice.LoadAutodetectXmlResponseEvent(RcppDeviceClass_loadAutodetectXmlResponseInvoke);
            }
            base.Dispose(disposing);
            // The status timer of this instance is stopped here.
            m_timerStatusRequest.Elapsed -= new System.Timers.ElapsedEventHandler(statusRequestTimerElapsed);
            m_timerStatusRequest.Stop();
        }

        /// <summary>
        /// Creates and positions the child controls; the Add, Edit, Update and arrow buttons use
        /// the list views' bounds, so each list is set up before the buttons that refer to it.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CameraListControl));
            m_listViewCamera = new System.Windows.Forms.ListView();
            m_listViewNetworkScan = new System.Windows.Forms.ListView();
            m_buttonAddCamera = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_buttonEdit = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_buttonUpdate = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_buttonRight = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_buttonLeft = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_comboBoxNSFilter = new System.Windows.Forms.ComboBox();
            m_labelNetworkScan = new System.Windows.Forms.Label();
            m_labelCameraView = new System.Windows.Forms.Label();
            m_labelNsStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_listViewCamera
            // 
            m_listViewCamera.AllowColumnReorder = true;
            m_listViewCamera.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            m_listViewCamera.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            m_listViewCamera.FullRowSelect = true;
            m_listViewCamera.HideSelection = false;
            m_listViewCamera.Location = new System.Drawing.Point(450, 39);
            m_listViewCamera.Name = "m_listViewCamera";
            m_listViewCamera.Size = new System.Drawing.Size(500, 562);
            m_listViewCamera.TabIndex = 2;
            m_listViewCamera.UseCompatibleStateImageBehavior = false;
            m_listViewCamera.View = System.Windows.Forms.View.Details;
            m_listViewCamera.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(ListViewCameraColumnClick);
            m_listViewCamera.SelectedIndexChanged += new System.EventHandler(SelectionChangedClick);
            m_listViewCamera.DoubleClick += new System.EventHandler(ListViewCameraDoubleClick);
            m_listViewCamera.MouseMove += new System.Windows.Forms.MouseEventHandler(m_listViewCamera_MouseMove);
            m_listViewCamera.MouseUp += new System.Windows.Forms.MouseEventHandler(m_listView_MouseUp);
            // 
            // m_listViewNetworkScan
            // 
            m_listViewNetworkScan.AllowColumnReorder = true;
            m_listViewNetworkScan.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            m_listViewNetworkScan.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            m_listViewNetworkScan.FullRowSelect = true;
            m_listViewNetworkScan.HideSelection = false;
            m_listViewNetworkScan.Location = new System.Drawing.Point(0, 39);
            m_listViewNetworkScan.Name = "m_listViewNetworkScan";
            m_listViewNetworkScan.Size = new System.Drawing.Size(400, 562);
            m_listViewNetworkScan.TabIndex = 1;
            m_listViewNetworkScan.UseCompatibleStateImageBehavior = false;
            m_listViewNetworkScan.View = System.Windows.Forms.View.Details;
            m_listViewNetworkScan.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(ListViewNetworkScanColumnClick);
            m_listViewNetworkScan.SelectedIndexChanged += new System.EventHandler(SelectionChangedClick);
            // 
            // m_buttonAddCamera
            // 
            m_buttonAddCamera.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            m_buttonAddCamera.Enabled = false;
            m_buttonAddCamera.Location = new System.Drawing.Point(m_listViewCamera.Left, 607);
            m_buttonAddCamera.Name = "m_buttonAddCamera";
            m_buttonAddCamera.Size = new System.Drawing.Size(100, 23);
            m_buttonAddCamera.TabIndex = 6;
            m_buttonAddCamera.Text = "Add...";
            m_buttonAddCamera.UseCompatibleTextRendering = true;
            m_buttonAddCamera.UseVisualStyleBackColor = true;
            m_buttonAddCamera.Click += new System.EventHandler(ButtonAddClick);
            // 
            // m_buttonEdit
            // 
            m_buttonEdit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            m_buttonEdit.Enabled = false;
            m_buttonEdit.Location = new System.Drawing.Point(m_buttonAddCamera.Right + 10, 607);
            m_buttonEdit.Name = "m_buttonEdit";
            m_buttonEdit.Size = new System.Drawing.Size(100, 23);
            m_buttonEdit.TabIndex = 7;
            m_buttonEdit.Text = "Edit...";
            m_buttonEdit.UseVisualStyleBackColor = true;
            m_buttonEdit.Click += new System.EventHandler(m_buttonEdit_Click);
            // 
            // m_buttonUpdate
            // 
            m_buttonUpdate.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            m_buttonUpdate.Location = new System.Drawing.Point(m_listViewNetworkScan.Left, 607);
            m_buttonUpdate.Name = "m_buttonUpdate";
            m_buttonUpdate.Size = new System.Drawing.Size(100, 23);
            m_buttonUpdate.TabIndex = 5;
            m_buttonUpdate.Text = "Refresh";
            m_buttonUpdate.UseVisualStyleBackColor = true;
            m_buttonUpdate.Click += new System.EventHandler(m_buttonUpdate_Click);
            // 
            // m_buttonRight
            // 
            m_buttonRight.Enabled = false;
            m_buttonRight.Image = (System.Drawing.Image)resources.GetObject("m_buttonRight.Image");
            m_buttonRight.Location = new System.Drawing.Point(m_listViewNetworkScan.Right + 14, 269);
            m_buttonRight.Name = "m_buttonRight";
            m_buttonRight.Size = new System.Drawing.Size(23, 23);
            m_buttonRight.TabIndex = 3;
            m_buttonRight.UseVisualStyleBackColor = true;
            m_buttonRight.Click += new System.EventHandler(ButtonRightClick);
            // 
            // m_buttonLeft
            // 
            m_buttonLeft.Enabled = false;
            m_buttonLeft.Image = (System.Drawing.Image)resources.GetObject("m_buttonLeft.Image");
            m_buttonLeft.Location = new System.Drawing.Point(m_listViewNetworkScan.Right + 14, 298);
            m_buttonLeft.Name = "m_buttonLeft";
            m_buttonLeft.Size = new System.Drawing.Size(23, 23);
            m_buttonLeft.TabIndex = 4;
            m_buttonLeft.UseVisualStyleBackColor = true;
            m_buttonLeft.Click += new System.EventHandler(ButtonLeftClick);
            // 
            // m_comboBoxNSFilter
            // 
            m_comboBoxNSFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            m_comboBoxNSFilter.FormattingEnabled = true;
            m_comboBoxNSFilter.Location = new System.Drawing.Point(143, 0);
            m_comboBoxNSFilter.Name = "m_comboBoxNSFilter";
            m_comboBoxNSFilter.Size = new System.Drawing.Size(128, 21);
            m_comboBoxNSFilter.TabIndex = 0;
            m_comboBoxNSFilter.SelectedIndexChanged += new System.EventHandler(m_comboBoxNSFilter_SelectedIndexChanged);
            // 
            // m_labelNetworkScan
            // 
            m_labelNetworkScan.AutoSize = true;
            m_labelNetworkScan.Location = new System.Drawing.Point(-3, 8);
            m_labelNetworkScan.Name = "m_labelNetworkScan";
            m_labelNetworkScan.Size = new System.Drawing.Size(73, 13);
            m_labelNetworkScan.TabIndex = 1;
            m_labelNetworkScan.Text = "Network scan";
            // 
            // m_labelCameraView
            // 
            m_labelCameraView.AutoSize = true;
            m_labelCameraView.Location = new System.Drawing.Point(m_listViewCamera.Left, 8);
            m_labelCameraView.Name = "m_labelCameraView";
            m_labelCameraView.Size = new System.Drawing.Size(72, 13);
            m_labelCameraView.TabIndex = 2;
            m_labelCameraView.Text = "VSG cameras";
            // 
            // m_labelNsStatus
            // 
            m_labelNsStatus.AutoSize = true;
            m_labelNsStatus.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            m_labelNsStatus.Location = new System.Drawing.Point(m_buttonUpdate.Right + 30, m_buttonUpdate.Top);
            m_labelNsStatus.Name = "m_labelNsStatus";
            m_labelNsStatus.Size = new System.Drawing.Size(0, 13);
            m_labelNsStatus.TabIndex = 8;
            // 
            // CameraListControl
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(m_labelNsStatus);
            this.Controls.Add(m_comboBoxNSFilter);
            this.Controls.Add(m_labelNetworkScan);
            this.Controls.Add(m_labelCameraView);
            this.Controls.Add(m_listViewCamera);
            this.Controls.Add(m_listViewNetworkScan);
            this.Controls.Add(m_buttonUpdate);
            this.Controls.Add(m_buttonEdit);
            this.Controls.Add(m_buttonAddCamera);
            this.Controls.Add(m_buttonRight);
            this.Controls.Add(m_buttonLeft);
            this.Name = "CameraListControl";
            this.Size = new System.Drawing.Size(1000, 640);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Fills both collections from the values the forwarder loaded and enables the control;
        /// ValueForwarderDone calls it after a load without receive errors.
        /// </summary>
        private void InitGUI() {
            if (m_device == null) {
                return;
            }
            this.Enabled = true;
            Britetec.VidosLite.ConfigManager.RcppTools.ConfCapabilityList commonCapabilities;
            // Slot capacity is the highest video input number from the common capabilities, or 1
            // when the device reports none.
            if (m_device.Capabilities.TryGetCommon(out commonCapabilities)) {
                m_cameraItemCollectionGateway.MaxCameraCount = commonCapabilities.HighestVideoInputNo;
            } else {
                m_cameraItemCollectionGateway.MaxCameraCount = 1;
            }
            // A missing camera list value is only logged, and the lists stay disabled because the
            // steps below that enable them are skipped.
            Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue camListValue = m_device.GetDeviceValue(CameraListTag);
            if (camListValue == null) {
                Britetec.VidosLite.ConfigManager.Logging.CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "CameraListControl.InitGUI: camListValue == null");
                return;
            }
            // When the list cannot be parsed, an error status is shown and the control stays
            // without a working collection.
            if (!m_cameraItemCollectionGateway.updateCameras(camListValue)) {
                RWError(tr("Error update camera list"));
                return;
            }
            // Names are optional: without them the slots keep whatever names updateCameras gave
            // them, and the error is only logged.
            Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue camNameValue = m_device.GetDeviceValue(CameraNameTag);
            if (camNameValue != null) {
                m_cameraItemCollectionGateway.updateCameraNames(camNameValue);
            } else {
                Britetec.VidosLite.ConfigManager.Logging.CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "CameraListControl.InitGUI: camNameValue == null");
            }
            // The working collection is built from the gateway collection, so both start with the
            // same slots before any edit.
            m_cameraItemCollectionCM = new CameraItemCollection(m_cameraItemCollectionGateway);
            // Statuses are filled before the rows are built, so the first list already shows them.
            updateCameraStati();
            UpdateCameraList();
            m_listViewNetworkScan.Enabled = true;
            m_listViewCamera.Enabled = true;
            // Polling and the network scan begin only once both collections exist, because
            // updateCameraStati and UpdateGUI use the working collection.
            m_timerStatusRequest.Start();
            StartNetworkScan();
            // After a save, the device's sub-devices are recreated once on this reload.
            if (m_reloadSubDevices) {
                m_reloadSubDevices = false;
                m_device.CreateDevices();
            }
        }

        /// <summary>
        /// Copies the status bytes of the polled value into the working collection and returns true
        /// when any status changed. The status for slot ID n is read from byte n-1, so ID 3 uses
        /// states[2], and a missing or too short array gives Unknown. A second enumerator walks the
        /// gateway dictionary in step with the working one, by position, and a status is left as it
        /// is when the gateway entry at that position has a different URL.
        /// </summary>
        private bool updateCameraStati() {
            Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue statusValue = m_device.GetDeviceValue(CameraStatusTag);
            bool changed = false;
            byte[] states = statusValue != null ? statusValue.GetByteArray(1) : null;
            CameraItem.State state;
            int index;
            System.Collections.Generic.Dictionary<ushort, CameraItem>.Enumerator gatewayEnumerator = m_cameraItemCollectionGateway.CameraByID.GetEnumerator();
            foreach (System.Collections.Generic.KeyValuePair<ushort, CameraItem> entry in m_cameraItemCollectionCM.CameraByID) {
                gatewayEnumerator.MoveNext();
                index = entry.Key - 1;
                // Example: with 4 status bytes, IDs 1 to 4 read bytes 0 to 3, and ID 5 (index 4)
                // falls back to Unknown.
                if (states != null && states.Length >= index + 1) {
                    state = (CameraItem.State)states[index];
                } else {
                    state = CameraItem.State.Unknown;
                }
                if (entry.Value.Status != state) {
                    if (gatewayEnumerator.Current.Value != null) {
                        if (!gatewayEnumerator.Current.Value.Url.Equals(entry.Value.Url)) {
                            continue;
                        }
                    }
                    entry.Value.Status = state;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Example: a capacity of 4 with 3 slots filled gives 1 free slot.
        /// </summary>
        public int freeSlots() {
            return m_cameraItemCollectionCM.MaxCameraCount - m_cameraItemCollectionCM.CameraByID.Count;
        }

        /// <summary>
        /// A slot is free when the working collection has no camera under that ID, whatever the
        /// device currently holds.
        /// </summary>
        public bool isSlotFree(ushort id) {
            return !m_cameraItemCollectionCM.CameraByID.ContainsKey(id);
        }

        /// <summary>
        /// Enables the buttons from the current selections. Edit needs exactly one filled slot
        /// selected. The left arrow needs a filled slot selected while the camera list has focus.
        /// Add needs a free slot. The right arrow needs one to as many scan rows as there are free
        /// slots, all of one protocol family; for example, 3 selected scan rows with 2 free slots
        /// disable it.
        /// </summary>
        private void UpdateGUI() {
            int selectedScanCount = m_listViewNetworkScan.SelectedItems.Count;
            bool hasIxdalin = false;
            bool hasOnvif = false;
            int selectedCameraCount;
            int freeSlotCount;
            switch (m_comboBoxNSFilter.SelectedIndex) {
            // With the filter on one protocol family, only that family can be selected, so its
            // flag is set without checking the rows.
            case 1:
                hasIxdalin = true;
                break;
            case 2:
                hasOnvif = true;
                break;
            case 0:
                // For the "All" filter, the first detected device with the row's IP decides the
                // family: ONVIF sets hasOnvif, any other protocol sets hasIxdalin, and the scan
                // stops once both families are seen.
                foreach (System.Windows.Forms.ListViewItem item in m_listViewNetworkScan.SelectedItems) {
                    foreach (CameraItem device in DetectedDevices) {
                        if (device.Url.IpAddress == item.SubItems[0].Text) {
                            if (device.Protocol == CameraItem.ProtocolEnum.ONVIF) {
                                hasOnvif = true;
                                break;
                            }
                            hasIxdalin = true;
                            break;
                        }
                    }
                    if (hasIxdalin && hasOnvif) {
                        break;
                    }
                }
                break;
            }
            selectedCameraCount = 0;
            // The list always has 32 rows, so only selected rows whose ID is in the working
            // collection count as cameras.
            foreach (System.Windows.Forms.ListViewItem item in m_listViewCamera.SelectedItems) {
                if (m_cameraItemCollectionCM.CameraByID.ContainsKey(GetCameraListViewId(item))) {
                    selectedCameraCount++;
                }
            }
            freeSlotCount = freeSlots();
            m_buttonEdit.Enabled = selectedCameraCount == 1;
            m_buttonLeft.Enabled = selectedCameraCount > 0 && m_listViewCamera.Focused;
            m_buttonAddCamera.Enabled = freeSlotCount > 0;
            m_buttonRight.Enabled = !(hasIxdalin && hasOnvif) && selectedScanCount > 0 && selectedScanCount <= freeSlotCount;
        }

        /// <summary>
        /// Ignores the id and returns the translated "Add/Edit", which addCameras uses as the
        /// default camera name.
        /// </summary>
        private string GetCameraEditorTitle(string id) {
            return tr("Add/Edit");
        }

        /// <summary>
        /// Merges cameras into the working collection, marks the page as changed and rebuilds the
        /// list. A camera whose ID is already used overwrites that slot through Copy. A new camera
        /// is added as a copy; ID 0 takes the lowest free ID, an empty name gets the default title,
        /// and a zero or duplicate ID is only logged.
        /// </summary>
        public void addCameras(System.Collections.Generic.List<CameraItem> cameras) {
            CameraItem existing = null;
            foreach (CameraItem camera in cameras) {
                if (string.IsNullOrEmpty(camera.DeviceType)) {
                    // Without a device type, the type is taken from detected devices with the same
                    // IP; the loop does not stop, so the last match wins.
                    foreach (CameraItem detected in DetectedDevices) {
                        if (detected.Url.IpAddress == camera.Url.IpAddress) {
                            camera.DeviceType = detected.DeviceType;
                            camera.DeviceTypeGUI = detected.DeviceTypeGUI;
                        }
                    }
                }
                if (m_cameraItemCollectionCM.CameraByID.TryGetValue(camera.ID, out existing)) {
                    existing.Copy(camera);
                } else {
                    CameraItem newCamera = new CameraItem(camera);
                    // ID 0 means no slot was chosen, so the lowest unused ID is assigned, for
                    // example 3 when IDs 1, 2 and 4 are taken.
                    if (camera.ID == 0) {
                        newCamera.ID = GetFirstFreeCameraID();
                    }
                    if (string.IsNullOrEmpty(newCamera.CameraName)) {
                        newCamera.CameraName = GetCameraEditorTitle(newCamera.ID.ToString());
                    }
                    if (newCamera.ID > 0) {
                        if (!m_cameraItemCollectionCM.CameraByID.ContainsKey(newCamera.ID)) {
                            m_cameraItemCollectionCM.CameraByID.Add(newCamera.ID, newCamera);
                        } else {
                            Britetec.VidosLite.ConfigManager.Logging.CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "CameraListControl.addCameras: m_cameraItemCollectionCM.CameraByID.ContainsKey(_camera.ID)");
                        }
                    } else {
                        Britetec.VidosLite.ConfigManager.Logging.CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "CameraListControl.addCameras: _camera.ID == 0");
                    }
                }
            }
            SetValueChanged();
            UpdateCameraList();
        }

        /// <summary>
        /// Keeps DetectedDevices sorted by ascending IP address and unique per URL ID. For a
        /// repeated URL ID, an existing Ixdalin entry is kept and any other entry is replaced in its
        /// position. Otherwise the camera goes before the first entry with a greater IP address, or
        /// at the end.
        /// </summary>
        internal void AddCameraSorted(CameraItem camera) {
            // The same lock is taken by getDetectionList and UpdateNetworkScanListSync.
            lock (DetectedDevices) {
                for (int i = 0; i < DetectedDevices.Count; i++) {
                    // Both checks run on each entry in turn: the URL ID match is tested first,
                    // then the IP order test decides the insertion point.
                    if (DetectedDevices[i].Url.ID == camera.Url.ID) {
                        if (DetectedDevices[i].Protocol != CameraItem.ProtocolEnum.Ixdalin) {
                            DetectedDevices.RemoveAt(i);
                            DetectedDevices.Insert(i, camera);
                        }
                        return;
                    }
                    // A result above 0 means the existing entry sorts after the new camera, so the
                    // camera is inserted at its index and the rest move down.
                    if (Britetec.VidosLite.ConfigManager.Utility.Comparer.IpAddressComparer2.CompareIp(DetectedDevices[i].Url.IpAddress, camera.Url.IpAddress) > 0) {
                        DetectedDevices.Insert(i, camera);
                        return;
                    }
                }
                DetectedDevices.Add(camera);
            }
        }

        /// <summary>
        /// Works only with exactly one target device. Otherwise m_device stays null and the parent
        /// is told at once that values were received, so InitGUI and the scan return early. With
        /// one target, the firmware check picks the remote or local scan and the label tells which
        /// one was chosen.
        /// </summary>
        public void LoadValues() {
            m_device = null;
            if (System.Linq.Enumerable.Count(m_parent.Info.IDynParentControl.IResourceView.Targets.Devices) == 1) {
                m_device = System.Linq.Enumerable.First(m_parent.Info.IDynParentControl.IResourceView.Targets.Devices) as Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice;
                m_swVersion = m_device.SWVersion;
                m_autodetectXML = Britetec.VidosLite.ConfigManager.RcppTools.RcppUtil.IsDeviceFirmwareVersion(m_device, ">=", 1376u);
                if (m_autodetectXML) {
                    m_labelNetworkScan.Text = tr("Network scan (remote)");
                } else {
                    m_labelNetworkScan.Text = tr("Network scan (local)");
                }
                // An empty table comes back when the device lacks capabilities; SetForwarderValues
                // has then already flagged a read/write error.
                System.Collections.Hashtable forwarderValues = SetForwarderValues();
                foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device in m_parent.Info.IDynParentControl.IResourceView.Targets.Devices) {
                    // The task object is not kept; its completion is reported through
                    // ValueForwarderDone.
                    new Britetec.VidosLite.ConfigManager.Resources.Devices.ValueForwarderLoadTask(m_parent, device, forwarderValues, new Britetec.VidosLite.ConfigManager.Resources.Devices.ValueForwarderDoneEvent(ValueForwarderDone));
                }
            } else {
                m_parent.SendEventValueReceived();
            }
        }

        /// <summary>
        /// Starts a scan and disables the scan list and Refresh until FinishStartNetworkScan runs.
        /// The remote path subscribes to the autodetect reply and returns at once. The local path
        /// collects at once when both scanners are already running, and otherwise starts them and
        /// waits for m_nsTimer.
        /// </summary>
        private void StartNetworkScan() {
            // The results are later posted with BeginInvoke, which needs a window handle, so no
            // scan starts before the handle exists.
            if (!this.IsHandleCreated) {
                return;
            }
            if (m_device == null) {
                return;
            }
            m_labelNsStatus.Text = tr("Scanning...");
            m_listViewNetworkScan.Enabled = false;
            m_buttonUpdate.Enabled = false;
            if (m_autodetectXML) {
                // The handler removes itself on the first reply, so every request subscribes
                // again.
                m_device.RcppDeviceClass.loadAutodetectXmlResponse += new Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice.LoadAutodetectXmlResponseEvent(RcppDeviceClass_loadAutodetectXmlResponseInvoke);
                m_device.LoadAutodetectXml();
                return;
            }
            // Both scanners are already working, so the devices they found so far are collected at
            // once without a new wait.
            if (Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanRcpPlusDevices.Running && Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanVSDK.IsDetecting) {
                FinishStartNetworkScan();
                return;
            }
            Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanRcpPlusDevices.Scan();
            if (!Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanVSDK.IsDetecting) {
                Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanVSDK.Start();
            }
            m_nsTimer.Start();
        }

        /// <summary>
        /// Rebuilds DetectedDevices from the scan source and refreshes the scan list. The remote
        /// source is the autodetect collection plus the ONVIF devices from DeviceManager, and the
        /// local source is every DeviceManager device. IsValidDeviceType filters them. RCPP
        /// devices, and ONVIF devices reporting the vendor manufacturer, become native entries on
        /// UDP multicast. Other ONVIF devices become ONVIF entries on TCP/HTTP.
        /// </summary>
        private void FinishStartNetworkScan() {
            m_listViewNetworkScan.Enabled = true;
            m_labelNsStatus.Text = "";
            // Earlier results are dropped, so a device that is no longer found disappears from the
            // list.
            DetectedDevices.Clear();
            System.Collections.Generic.List<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice> devices = null;
            if (m_autodetectXML) {
                if (m_autodetectXmlCollection != null) {
                    devices = System.Linq.Enumerable.ToList(m_autodetectXmlCollection.GetCreateDevices());
                }
                System.Collections.Generic.IEnumerable<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice> onvifDevices = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.GetDeviceList(new Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType[] { Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType.Onvif });
                // A failed remote scan leaves the collection null, and only the ONVIF devices are
                // then listed.
                if (devices == null) {
                    devices = new System.Collections.Generic.List<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice>();
                }
                foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice onvifDevice in onvifDevices) {
                    devices.Add(onvifDevice);
                }
            } else {
                devices = System.Linq.Enumerable.ToList(Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.Devices);
            }
            if (devices != null) {
                foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device in devices) {
                    if (!IsValidDeviceType(device)) {
                        continue;
                    }
                    // Devices of any other class pass the validity check but are not listed.
                    Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType classType = device.DeviceClassType;
                    // Native RCP+ devices are listed as Ixdalin cameras on UDP multicast.
                    if (classType == Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType.Rcpp) {
                        AddCameraSorted(new CameraItem(0, device.Name, ((Britetec.VidosLite.ConfigManager.Resources.Devices.IDeviceBase)device).URL, 1, CameraItem.OptionalTypeEnum.CameraToken, "", "", "", device.TypeInfo.Name, device.TypeInfo.Name, CameraItem.ProtocolEnum.Ixdalin, CameraItem.ConnectionEnum.UDPMulticast, device));
                    } else if (classType == Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType.Onvif && device.Type != Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Vsg) {
                        // An ONVIF device reporting this manufacturer is still listed with the
                        // Ixdalin protocol and UDP multicast, the same as a native RCP+ device.
                        if (device.OnvifDeviceClass.Manufacturer == "Ixdalin") {
                            AddCameraSorted(new CameraItem(0, device.Name, ((Britetec.VidosLite.ConfigManager.Resources.Devices.IDeviceBase)device).URL, 1, CameraItem.OptionalTypeEnum.CameraToken, "", "", "", device.TypeInfo.Name, device.TypeInfo.Name, CameraItem.ProtocolEnum.Ixdalin, CameraItem.ConnectionEnum.UDPMulticast, device));
                        } else {
                            // The OEM type string is preferred, with the ONVIF class name as
                            // fallback when it is null or empty.
                            string typeString = device.OnvifDeviceClass.TypeStringOEM;
                            if (typeString == null || typeString.Length == 0) {
                                typeString = device.OnvifDeviceClass.Name;
                            }
                            AddCameraSorted(new CameraItem(0, device.OnvifDeviceClass.Name, ((Britetec.VidosLite.ConfigManager.Resources.Devices.IDeviceBase)device).URL, 1, CameraItem.OptionalTypeEnum.CameraToken, "", "", "", typeString, typeString, CameraItem.ProtocolEnum.ONVIF, CameraItem.ConnectionEnum.TCP_HTTP, device));
                        }
                    }
                }
            }
            // Refresh is enabled again even when the scan found nothing.
            UpdateNetworkScanList();
            m_buttonUpdate.Enabled = true;
        }

        /// <summary>
        /// Accepts a device as a camera source when it has the encoder feature or video inputs and
        /// its platform allows it. Unknown and proxy or server platforms are rejected. Legacy
        /// platforms accept only three listed types. Decoder platforms need video inputs. Every
        /// other platform rejects the types listed in IsValidNewDeviceType.
        /// </summary>
        public bool IsValidDeviceType(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice dev) {
            // && binds tighter than ||, so this reads (dev not null and has cameras) or
            // (capabilities present with at least one video input).
            bool hasVideoInputs = dev != null && dev.Camera.Count > 0 || dev.Capabilities != null && dev.Capabilities.VideoInputCount > 0;
            if (!dev.TypeInfo.FeatureSet.HasFlag(Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceFeature.Encoder) && !hasVideoInputs) {
                return false;
            }
            switch (dev.TypeInfo.Platform) {
            case Britetec.VidosLite.ConfigManager.Resources.Devices.DTPlatform.Unknown:
            case Britetec.VidosLite.ConfigManager.Resources.Devices.DTPlatform.VRM_Proxy:
            case Britetec.VidosLite.ConfigManager.Resources.Devices.DTPlatform.VRM:
                return false;
            case Britetec.VidosLite.ConfigManager.Resources.Devices.DTPlatform.Vip:
            case Britetec.VidosLite.ConfigManager.Resources.Devices.DTPlatform.VideoJet:
                return IsValidLegacyDeviceType(dev.Type);
            case Britetec.VidosLite.ConfigManager.Resources.Devices.DTPlatform.DEC:
                return hasVideoInputs;
            default:
                return IsValidNewDeviceType(dev.Type);
            }
        }

        /// <summary>
        /// Only these three legacy types are accepted; every other type on those platforms is
        /// rejected.
        /// </summary>
        private bool IsValidLegacyDeviceType(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType type) {
            switch (type) {
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VipX1:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VipX2:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VipX1600:
                return true;
            default:
                return false;
            }
        }

        /// <summary>
        /// The types listed here are rejected, and every type not listed is accepted.
        /// </summary>
        private bool IsValidNewDeviceType(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType type) {
            switch (type) {
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VipXD:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VipXDHD:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VideoJetDecoder:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Vsg:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Recorder01:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Recorder02:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Recorder03:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Recorder04:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Recorder05:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Recorder06:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Recorder07:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Recorder08:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.RecorderA3:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.RecorderA5:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.RecorderB2:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.RecorderB3:
            case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.RecorderB5:
                return false;
            default:
                return true;
            }
        }

        /// <summary>
        /// Checks the license channel count for the pending change and updates the used-channel
        /// count while doing so. The net delta is slots added minus slots removed. For example, 3
        /// added and 1 removed asks AddUsedChannels(2), and a refusal adds an error message and
        /// returns false; 1 added and 2 removed releases 1 channel. A missing device, config,
        /// collection or license record returns true.
        /// </summary>
        public bool isValid() {
            Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig systemConfig = m_parent.Info.IDynParentControl.IResourceView.CurrentISystemConfig;
            if (m_device == null || systemConfig == null || m_cameraItemCollectionGateway == null || m_cameraItemCollectionCM == null) {
                return true;
            }
            int addedCount = 0;
            System.Collections.Generic.List<CameraItem> removedCameras = new System.Collections.Generic.List<CameraItem>();
            // Slots in the gateway collection but not in the working one are removals.
            foreach (CameraItem gatewayCamera in m_cameraItemCollectionGateway.CameraByID.Values) {
                if (!m_cameraItemCollectionCM.CameraByID.ContainsKey(gatewayCamera.ID)) {
                    removedCameras.Add(gatewayCamera);
                }
            }
            // Slots in the working collection but not in the gateway one are additions; changed
            // slots count toward neither.
            foreach (CameraItem camera in m_cameraItemCollectionCM.CameraByID.Values) {
                CameraItem gatewayCamera = new CameraItem();
                if (!m_cameraItemCollectionGateway.CameraByID.TryGetValue(camera.ID, out gatewayCamera)) {
                    addedCount++;
                }
            }
            if (systemConfig.VrmLicenseInformation == null) {
                return true;
            }
            int channelDelta = addedCount - removedCameras.Count;
            if (channelDelta > 0 && !systemConfig.VrmLicenseInformation.AddUsedChannels(channelDelta)) {
                m_parent.AddErrorMessage(tr("Number of licensed VRM Server channels is exceeded. Delete some cameras from VSG or some devices from the VRM system."));
                return false;
            }
            if (channelDelta < 0) {
                systemConfig.VrmLicenseInformation.RemoveUsedChannels(-channelDelta);
            }
            return true;
        }

        /// <summary>
        /// Sends the difference between the working and gateway collections and counts every
        /// request in m_valuesToSave before it is issued. Removed slots get a list write, a profile
        /// reload and, for file configs, configured = 0. New or renamed slots get a name write. New
        /// or changed slots get a list entry write and, for file configs, configured = 1. New slots
        /// get a profile reload. The control stays disabled until InitGUI enables it again.
        /// </summary>
        public void SaveValues() {
            byte[] tmp;
            m_valuesToSave = 0;
            m_valuesSaved = 0;
            m_rwErrorCount = 0;
            this.Enabled = false;
            Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig systemConfig = m_parent.Info.IDynParentControl.IResourceView.CurrentISystemConfig;
            bool isFileConfig = false;
            Britetec.VidosLite.ConfigManager.SystemConfig.SCDevice scDevice = null;
            // With a file-based config, the replies to the configured flag changes come through
            // ChangeReplyO, so this instance subscribes before any change is sent.
            if (systemConfig != null && systemConfig.Type == Britetec.VidosLite.ConfigManager.SystemConfig.SCDBType.File) {
                isFileConfig = true;
                scDevice = systemConfig.SCDeviceCollection.GetDeviceByUrlID(m_device.URL.ID);
                Britetec.SystemData.SystemDataServerClient sysData = systemConfig.GetConfigFileRef() as Britetec.SystemData.SystemDataServerClient;
                if (sysData != null) {
                    sysData.ChangeReplyO += new Britetec.SystemData.SystemDataServerClient.ChangeReplyOEvent(sysData_ChangeReplyO);
                }
            }
            if (m_device != null) {
                foreach (CameraItem gatewayCamera in m_cameraItemCollectionGateway.CameraByID.Values) {
                    if (!m_cameraItemCollectionCM.CameraByID.ContainsKey(gatewayCamera.ID)) {
                        // The removal entry is the slot ID in bytes 0-1 followed by the bytes 0
                        // and 1.
                        byte[] removePayload = new byte[4];
                        Britetec.VidosLite.ConfigManager.Utility.ConvertArray.FromUInt16(ref removePayload, 0, System.Convert.ToUInt16(gatewayCamera.ID));
                        removePayload[2] = 0;
                        removePayload[3] = 1;
                        m_valuesToSave++;
                        m_device.WriteDeviceValue((Britetec.RcpPlus.OpCode)CameraListWriteOpCode, 0, removePayload, m_parent.GetValueOptions(null));
                        // A profile reload counts as one request: the read reply goes to
                        // SetProfiles, and the write it makes is acknowledged in ValueWritten.
                        m_valuesToSave++;
                        LoadProfile(gatewayCamera.ID);
                        if (isFileConfig) {
                            SetCameraConfigured(systemConfig, scDevice, gatewayCamera.ID, false, this);
                        }
                    }
                }
                // One 1024-byte buffer is reused for every slot, and only the first cur bytes are
                // sent each time.
                tmp = new byte[1024];
                foreach (CameraItem camera in m_cameraItemCollectionCM.CameraByID.Values) {
                    CameraItem gatewayCamera = new CameraItem();
                    bool isNew = !m_cameraItemCollectionGateway.CameraByID.TryGetValue(camera.ID, out gatewayCamera);
                    // A slot is new when the gateway collection has no camera with its ID.
                    if (isNew || camera.CameraName != gatewayCamera.CameraName) {
                        m_valuesToSave++;
                        m_device.WriteDeviceValue((Britetec.RcpPlus.OpCode)CameraNameWriteOpCode, camera.ID, camera.CameraName, m_parent.GetValueOptions("rcpp:00191431n1"));
                    }
                    if (isNew || camera.notEqual(gatewayCamera)) {
                        // Entry layout: bytes 0-1 slot ID, 2-3 zero, 4 protocol, 5 set to 1, 6
                        // connection, 7 zero, 8-11 manufacturer, 12-43 device type in a 32-byte
                        // field, then optional records from byte 44 on, each with a 2-byte type, a
                        // 2-byte length and a body.
                        Britetec.VidosLite.ConfigManager.Utility.ConvertArray.FromUInt16(ref tmp, 0, System.Convert.ToUInt16(camera.ID));
                        tmp[2] = 0;
                        tmp[3] = 0;
                        tmp[4] = System.Convert.ToByte(camera.Protocol);
                        tmp[5] = 1;
                        tmp[6] = System.Convert.ToByte(camera.Connection);
                        tmp[7] = 0;
                        Britetec.VidosLite.ConfigManager.Utility.ConvertArray.FromUInt32(ref tmp, 8, System.Convert.ToUInt32(camera.Manufacturer));
                        Britetec.VidosLite.ConfigManager.Utility.ConvertArray.FromString(ref tmp, 12, 32, camera.DeviceType);
                        int cur = 0;
                        if (camera.Protocol == CameraItem.ProtocolEnum.ONVIF) {
                            // ONVIF URLs get this suffix before the URL is serialized into the
                            // entry.
                            camera.Url.Suffix = "/onvif/device_service";
                        }
                        // The URL record starts at byte 44, and cur is set to the byte after it
                        // inside the callback.
                        camera.Url.Use(new System.Action<string>((string urlString) => {
                            cur = writeOptionalPayload(ref tmp, 44, CameraItem.OptionalTypeEnum.URL, urlString);
                        }));
                        // JPEG and Ixdalin sources add a Stream option with a 4-byte body: the video
                        // line as two bytes, the stream number as one byte, and one padding byte.
                        // ONVIF sources add their profile or video source token. Other protocols
                        // add nothing after the URL.
                        if (camera.Protocol == CameraItem.ProtocolEnum.JPEG || camera.Protocol == CameraItem.ProtocolEnum.Ixdalin) {
                            Britetec.VidosLite.ConfigManager.Utility.ConvertArray.FromUInt16(ref tmp, cur, System.Convert.ToUInt16(CameraItem.OptionalTypeEnum.Stream));
                            Britetec.VidosLite.ConfigManager.Utility.ConvertArray.FromUInt16(ref tmp, cur + 2, 4);
                            cur += 4;
                            Britetec.VidosLite.ConfigManager.Utility.ConvertArray.FromUInt16(ref tmp, cur, System.Convert.ToUInt16(camera.Line));
                            tmp[cur + 2] = System.Convert.ToByte(camera.Stream);
                            tmp[cur + 3] = 0;
                            cur += 4;
                        } else if (camera.Protocol == CameraItem.ProtocolEnum.ONVIF) {
                            cur = writeOptionalPayload(ref tmp, cur, camera.ProfileType, camera.ProfileToken);
                        }
                        // Example: a 22-character URL pads to 24 bytes, so cur = 44 + 4 + 24 = 72,
                        // and a native or JPEG stream record then adds 8 bytes for a 80-byte
                        // payload.
                        byte[] payload = new byte[cur];
                        System.Array.Copy(tmp, 0, payload, 0, cur);
                        m_valuesToSave++;
                        m_device.WriteDeviceValue((Britetec.RcpPlus.OpCode)CameraListWriteOpCode, 0, payload, m_parent.GetValueOptions(null));
                        if (isFileConfig) {
                            SetCameraConfigured(systemConfig, scDevice, camera.ID, true, this);
                        }
                    }
                    // New slots also get their profile list reloaded and written back, counted
                    // once like removals.
                    if (isNew) {
                        m_valuesToSave++;
                        LoadProfile(camera.ID);
                    }
                }
            }
            // When nothing differed, both counters are 0, and CheckSaveStatus ends the save at
            // once as a success.
            m_reloadSubDevices = true;
            CheckSaveStatus();
        }

        /// <summary>
        /// Counts config-file replies only for changes tagged with this instance in
        /// SetCameraConfigured, then checks whether the save has finished.
        /// </summary>
        private void sysData_ChangeReplyO(string xpath, bool success, object o) {
            if (o == (object)this) {
                if (success) {
                    m_valuesSaved++;
                } else {
                    m_rwErrorCount++;
                }
                CheckSaveStatus();
            }
        }

        /// <summary>
        /// Writes one optional record: a 2-byte type, a 2-byte body length rounded up to a multiple
        /// of 4, then the string padded to that length. The length is taken from the string's
        /// character count, so 5 characters give a length of 8 and 8 characters stay 8. Returns the
        /// position after the record.
        /// </summary>
        private int writeOptionalPayload(ref byte[] output, int position, CameraItem.OptionalTypeEnum type, string value) {
            Britetec.VidosLite.ConfigManager.Utility.ConvertArray.FromUInt16(ref output, position, System.Convert.ToUInt16(type));
            int length = value.Length;
            length = (length + 3) / 4 * 4;
            Britetec.VidosLite.ConfigManager.Utility.ConvertArray.FromUInt16(ref output, position + 2, System.Convert.ToUInt16(length));
            Britetec.VidosLite.ConfigManager.Utility.ConvertArray.FromString(ref output, position + 4, length, value);
            return position + 4 + length;
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can walk it while a scan refills
        /// DetectedDevices.
        /// </summary>
        internal System.Collections.Generic.List<CameraItem> getDetectionList() {
            System.Collections.Generic.List<CameraItem> detectionList = new System.Collections.Generic.List<CameraItem>();
            lock (DetectedDevices) {
                foreach (CameraItem camera in DetectedDevices) {
                    detectionList.Add(camera);
                }
            }
            return detectionList;
        }

        /// <summary>
        /// Looks up the DeviceManager device by the selected slot's URL ID; returns null with no
        /// selected filled slot or no known device.
        /// </summary>
        private Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice GetSelectedCameraDevice() {
            CameraItem camera = SelectedCamera;
            if (camera == null) {
                return null;
            }
            return Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.GetDeviceByUrlID(camera.Url.ID);
        }

        /// <summary>
        /// Returns the lowest ID from 1 upward that the working collection does not use. Example:
        /// used {1, 2, 4} sorts to the same list and returns 3 at the first gap, while used {1, 2,
        /// 3} runs out of gaps and returns 4. The slot capacity is not checked here.
        /// </summary>
        private ushort GetFirstFreeCameraID() {
            System.Collections.Generic.List<ushort> usedIds = new System.Collections.Generic.List<ushort>();
            ushort id;
            foreach (System.Collections.Generic.KeyValuePair<ushort, CameraItem> entry in m_cameraItemCollectionCM.CameraByID) {
                usedIds.Add(entry.Key);
            }
            if (usedIds.Count == 0) {
                return 1;
            }
            usedIds.Sort();
            for (id = 1; id <= usedIds.Count; id++) {
                if (id != usedIds[id - 1]) {
                    return id;
                }
            }
            return id;
        }

        /// <summary>
        /// Parses the ID column; Convert.ToUInt16 throws on text that is not a number in the ushort
        /// range.
        /// </summary>
        public ushort GetCameraListViewId(System.Windows.Forms.ListViewItem item) {
            return System.Convert.ToUInt16(item.SubItems[0].Text);
        }

        /// <summary>
        /// Uses only the first selected row and returns null when that row is an empty slot.
        /// </summary>
        public CameraItem SelectedCamera {
            get {
                if (m_listViewCamera.SelectedItems.Count == 0) {
                    return null;
                }
                System.Windows.Forms.ListViewItem item = m_listViewCamera.SelectedItems[0];
                if (item == null) {
                    return null;
                }
                CameraItem camera = null;
                if (!m_cameraItemCollectionCM.CameraByID.TryGetValue(GetCameraListViewId(item), out camera)) {
                    return null;
                }
                return camera;
            }
        }

        public string SWVersion {
            get {
                return m_swVersion;
            }
        }

        /// <summary>
        /// Sets a camera's configured flag in the system config by XPath, tagged with the caller so
        /// the reply is counted in the matching handler. It skips a missing config, device or
        /// camera, or a slot ID beyond the device's camera count; for example, a count of 4 and ID
        /// 5 return, since 4 &lt;= 4.
        /// </summary>
        private void SetCameraConfigured(Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig systemConfig, Britetec.VidosLite.ConfigManager.SystemConfig.SCDevice scDevice, ushort camID, bool configured, object tag) {
            if (systemConfig == null) {
                return;
            }
            if (scDevice == null) {
                return;
            }
            if (scDevice.Count <= camID - 1) {
                return;
            }
            Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCCamera scCamera = scDevice.GetCamera(camID);
            if (scCamera == null) {
                return;
            }
            // The reply to this change is counted in sysData_ChangeReplyO.
            if (systemConfig.GetConfigFileRef() is Britetec.SystemData.SystemDataServerClient) {
                m_valuesToSave++;
            }
            systemConfig.SetValue("/system/devices/device[@id='" + scDevice.ID + "']/camera[@id='" + scCamera.ID + "']/configured", configured ? "1" : "0", tag);
        }

        /// <summary>
        /// Builds the table of values the forwarder loads: the camera list for every video input
        /// line, status, camera names and status info. Without a device, video inputs or common
        /// capabilities, it flags a read/write error and returns an empty table.
        /// </summary>
        private System.Collections.Hashtable SetForwarderValues() {
            System.Collections.Hashtable forwarderValues = new System.Collections.Hashtable();
            Britetec.VidosLite.ConfigManager.RcppTools.ConfCapabilityList commonCapabilities;
            if (m_device == null || m_device.Capabilities.VideoInputCount <= 0 || !m_device.Capabilities.TryGetCommon(out commonCapabilities)) {
                RWError(null);
                return forwarderValues;
            }
            Britetec.VidosLite.ConfigManager.Resources.Devices.ForwarderValue cameraListValue = new Britetec.VidosLite.ConfigManager.Resources.Devices.ForwarderValue((Britetec.RcpPlus.OpCode)CameraListOpCode, 1, (uint)commonCapabilities.HighestVideoInputNo, 5000, 0);
            System.Collections.Generic.Dictionary<int, object> payload = new System.Collections.Generic.Dictionary<int, object>();
            for (int line = 1; line <= commonCapabilities.HighestVideoInputNo; line++) {
                byte[] linePayload = new byte[4];
                linePayload[0] = (byte)(line >> 8 & 255);
                linePayload[1] = (byte)(line & 255);
                linePayload[2] = 0;
                linePayload[3] = 0;
                payload.Add(line, linePayload);
            }
            cameraListValue.Payload = payload;
            cameraListValue.PayloadDataType = Britetec.VidosLite.ConfigManager.RcppTools.RcppDataType.POctet;
            forwarderValues.Add(Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue.GetRcppTagCode(CameraListOpCode), cameraListValue);
            uint statusOpCode = CameraStatusOpCode;
            forwarderValues.Add(Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue.GetRcppTagCode(statusOpCode), new Britetec.VidosLite.ConfigManager.Resources.Devices.ForwarderValue((Britetec.RcpPlus.OpCode)statusOpCode, 1, 1u, 5000, 0));
            forwarderValues.Add(Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue.GetRcppTagCode((Britetec.RcpPlus.OpCode)CameraNameOpCode), new Britetec.VidosLite.ConfigManager.Resources.Devices.ForwarderValue((Britetec.RcpPlus.OpCode)CameraNameOpCode, 0, (uint)commonCapabilities.HighestVideoInputNo, 5000, 0));
            forwarderValues.Add((Britetec.RcpPlus.OpCode)StatusInfoOpCode, new Britetec.VidosLite.ConfigManager.Resources.Devices.ForwarderValue((Britetec.RcpPlus.OpCode)StatusInfoOpCode, 1, 1u, 5000, 0));
            return forwarderValues;
        }

        /// <summary>
        /// Routes values received from the device by id. The listed id triggers a reload of the
        /// names, status ids trigger a status refresh, and profile list ids go to SetProfiles.
        /// Example: "rcpp:0A0D0C30n3" becomes "3" after the prefix and "n" are removed, so channel
        /// 3 is written back; Convert.ToUInt16 throws when the rest is not a number.
        /// </summary>
        public void SetValue(string id, object val, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo) {
            if (id == "rcpp:FF100C30n0") {
                RequestCameraNames();
            }
            if (id.StartsWith("rcpp:D1030C30n")) {
                onStatusReceived(vo);
            }
            if (id.Contains(OpcodeGetProfileList)) {
                string channel = id.Replace(OpcodeGetProfileList, "");
                channel = channel.Replace("n", "");
                SetProfiles((byte[])val, System.Convert.ToUInt16(channel));
            }
        }

        public void RequestCameraNames() {
            foreach (System.Collections.Generic.KeyValuePair<ushort, CameraItem> entry in m_cameraItemCollectionGateway.CameraByID) {
                if (entry.Value.Url.IpAddress.Length > 0 && entry.Value.Url.IpAddress != "0.0.0.0") {
                    m_device.ReadDeviceValue((Britetec.RcpPlus.OpCode)CameraNameOpCode, entry.Key, m_parent.GetValueOptions(null));
                }
            }
        }

        /// <summary>
        /// The reply reaches SetValue, which hands it to SetProfiles.
        /// </summary>
        private void LoadProfile(int channelId) {
            m_device.ReadDeviceValue((Britetec.RcpPlus.OpCode)ProfileListOpCode, System.Convert.ToUInt16(channelId), m_parent.GetValueOptions(null));
        }

        /// <summary>
        /// Sets byte 1 of each of the 10 profiles to 1 when the slot is in the working collection
        /// and to 0 otherwise, then writes the list back; ValueWritten counts that write. A null or
        /// wrongly sized list counts as one failed request of the save.
        /// </summary>
        private void SetProfiles(byte[] profiles, ushort id) {
            if (profiles == null || profiles.Length != NUMBEROFPROFILES * PROFILELENGTH) {
                m_rwErrorCount++;
                CheckSaveStatus();
                return;
            }
            bool cameraInUse = m_cameraItemCollectionCM.CameraByID.ContainsKey(id);
            for (int i = 0; i < NUMBEROFPROFILES; i++) {
                profiles[i * PROFILELENGTH + 1] = System.Convert.ToByte(cameraInUse);
            }
            m_device.WriteDeviceValue((Britetec.RcpPlus.OpCode)ProfileListWriteOpCode, id, profiles, m_parent.GetValueOptions(null));
        }

        /// <summary>
        /// The rows are touched only when a status actually changed.
        /// </summary>
        private void onStatusReceived(Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo) {
            if (updateCameraStati()) {
                UpdateGuiStati();
            }
        }

        /// <summary>
        /// Only action value 0 reloads the camera names; other actions are ignored.
        /// </summary>
        private void SystemConfigCollection_DBChanged(string srvID, Britetec.VidosLite.ConfigManager.SystemConfig.SCDBChangedEventArgs e) {
            if ((int)e.Action == 0) {
                RequestCameraNames();
            }
        }

        /// <summary>
        /// Marks the page as having unsaved changes in the owning control.
        /// </summary>
        private void SetValueChanged() {
            m_parent.IsValueChanged = true;
        }

        /// <summary>
        /// Rewrites only the status text of each filled slot, matching rows by ID text so sort
        /// order does not matter; row colors and tooltips keep the values from the last full
        /// rebuild.
        /// </summary>
        private void UpdateGuiStati() {
            m_listViewCamera.BeginUpdate();
            foreach (System.Collections.Generic.KeyValuePair<ushort, CameraItem> entry in m_cameraItemCollectionCM.CameraByID) {
                string idText = entry.Key.ToString();
                foreach (System.Windows.Forms.ListViewItem item in m_listViewCamera.Items) {
                    if (item.SubItems[0].Text == idText) {
                        string stateText = CameraItem.StateToString(entry.Value.Status);
                        if (item.SubItems[3].Text != stateText) {
                            item.SubItems[3].Text = stateText;
                        }
                        break;
                    }
                }
            }
            m_listViewCamera.EndUpdate();
        }

        /// <summary>
        /// Rebuilds all 32 rows from the working collection, whatever the slot capacity, and then
        /// updates the buttons. Filled rows show name, address, status, tooltip and state color;
        /// empty rows show the placeholder.
        /// </summary>
        private void UpdateCameraList() {
            m_listViewCamera.BeginUpdate();
            m_listViewCamera.Items.Clear();
            // The first build sets the sort order through the header handler, which chooses column
            // 0 descending because m_sortedColumn is still -1.
            if (m_listViewCamera.Sorting == System.Windows.Forms.SortOrder.None) {
                ListViewCameraColumnClick(null, new System.Windows.Forms.ColumnClickEventArgs(0));
            }
            for (ushort id = 1; id <= 32; id++) {
                System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(System.Convert.ToString(id));
                CameraItem camera;
                if (m_cameraItemCollectionCM.CameraByID.TryGetValue(id, out camera)) {
                    item.SubItems.Add(camera.CameraName);
                    string address = camera.Url.IpAddress;
                    // An empty IP address is replaced by the URL's domain name, so this column can
                    // hold host names.
                    if (address == "") {
                        address = camera.Url.DomainName;
                    }
                    item.SubItems.Add(address);
                    item.SubItems.Add(CameraItem.StateToString(camera.Status));
                    item.ToolTipText = CreateToolTipString(item, camera);
                    item.ForeColor = CameraItem.ColorByState(camera.Status);
                } else {
                    item.SubItems.Add(m_emptyText);
                    item.SubItems.Add(m_emptyText);
                    item.SubItems.Add(m_emptyText);
                    item.ToolTipText = "";
                }
                m_listViewCamera.Items.Add(item);
            }
            m_listViewCamera.EndUpdate();
            UpdateGUI();
        }

        /// <summary>
        /// Builds the row tooltip from the row's subitems, so it must be called after they are
        /// added, then appends lines for the camera's protocol. The JPEG case shows the stream
        /// value as a rate, and protocols not listed get only the common lines.
        /// </summary>
        private string CreateToolTipString(System.Windows.Forms.ListViewItem item, CameraItem cam) {
            string text = m_idText + ": " + item.SubItems[0].Text + "\n";
            text = text + m_cameraNameText + ": " + item.SubItems[1].Text + "\n";
            text = text + m_urlText + ": " + item.SubItems[2].Text + "\n";
            text = text + m_statusText + ": " + item.SubItems[3].Text + "\n";
            text = text + tr("Type:") + " " + cam.Protocol.ToString() + "\n";
            // An empty device type or "unknown" is shown as the translated "Unknown type".
            text = text + tr("Device type:") + " " + (string.IsNullOrEmpty(cam.DeviceTypeGUI) || cam.DeviceTypeGUI == "unknown" ? tr("Unknown type") : cam.DeviceTypeGUI) + "\n";
            switch (cam.Protocol) {
            case CameraItem.ProtocolEnum.Ixdalin:
                text = text + tr("Video input:") + " " + cam.Line.ToString() + "\n" + tr("Stream:") + " " + cam.Stream.ToString() + "\n" + tr("Protocol:") + " " + (cam.Connection == CameraItem.ConnectionEnum.TCP_HTTP ? "TCP" : "UDP");
                break;
            case CameraItem.ProtocolEnum.JPEG:
                text += string.Format(tr("Rate: {0} ips"), cam.Stream);
                break;
            case CameraItem.ProtocolEnum.ONVIF:
                text = text + tr("Stream:") + " " + (cam.ProfileType == CameraItem.OptionalTypeEnum.ProfileToken ? ProfileString : VideoSourceString) + "\n" + tr("Token:") + " " + cam.ProfileToken;
                break;
            case CameraItem.ProtocolEnum.RTSP:
                text = text + tr("URL:") + " " + cam.Url.URL + "\n" + tr("Protocol:") + " " + (cam.Connection == CameraItem.ConnectionEnum.TCP_HTTP ? "TCP" : "UDP");
                break;
            }
            return text;
        }

        /// <summary>
        /// Runs when the forwarder load ends; it is ignored while the owner is frozen. Any value
        /// with receive errors flags a read/write error and skips InitGUI, so the lists stay
        /// disabled. Otherwise InitGUI runs and the owner is told the values were received.
        /// </summary>
        private void ValueForwarderDone(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device, Britetec.VidosLite.ConfigManager.Resources.Devices.ValueForwarderEventArgs args) {
            if (m_parent == null || m_parent.State == ControlState.Freeze) {
                return;
            }
            bool hasError = false;
            // The same values are checked once per target device; LoadValues loads only with
            // exactly one target.
            foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice target in m_parent.Info.IDynParentControl.IResourceView.Targets.Devices) {
                if (!hasError) {
                    foreach (System.Collections.Generic.KeyValuePair<ushort, Britetec.VidosLite.ConfigManager.Resources.Devices.ForwarderValue> value in args.Values) {
                        if (value.Value.RcpPlusValueStatus.ReceiveError > 0) {
                            RWError(null);
                            hasError = true;
                        }
                    }
                }
            }
            if (!hasError) {
                InitGUI();
                m_parent.SendEventValueReceived();
            }
        }

        /// <summary>
        /// Counts acknowledged writes that belong to this control: the camera list write on channel
        /// 0, name writes, status ids and profile list writes; other ids are ignored.
        /// </summary>
        public void ValueWritten(string id, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo) {
            if (id == "rcpp:0B240C31n0" || id.StartsWith("rcpp:00191431n") || id.StartsWith("rcpp:D1030C30n") || id.StartsWith(OpcodeSetProfileList)) {
                m_valuesSaved++;
                CheckSaveStatus();
            }
        }

        /// <summary>
        /// Clears the save counters without touching either collection.
        /// </summary>
        public void Reset() {
            m_valuesToSave = 0;
            m_valuesSaved = 0;
            m_rwErrorCount = 0;
        }

        /// <summary>
        /// Counts every error. A failed write or profile list read is part of a save, so
        /// CheckSaveStatus runs; a failed status read runs the same status refresh as a successful
        /// one; other read errors are only counted.
        /// </summary>
        public void RWError(string id, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo) {
            m_rwErrorCount++;
            if (!vo.IsReadOperation || id.StartsWith(OpcodeGetProfileList)) {
                CheckSaveStatus();
                return;
            }
            if (id.StartsWith("rcpp:D1030C30n")) {
                onStatusReceived(vo);
            }
        }

        /// <summary>
        /// Flags the owner with a read/write error, and shows the message as an error status when
        /// one is given.
        /// </summary>
        public void RWError(string errMsg = null) {
            m_parent.ReadWriteError = true;
            if (errMsg != null) {
                m_parent.SetStatus(Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.ControlStatus.Error, errMsg, null);
            }
        }

        /// <summary>
        /// Lists the gateway collection's slots, each preceded by a line break, so the result
        /// starts with one when any slot exists.
        /// </summary>
        public string GuiValue {
            get {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                foreach (System.Collections.Generic.KeyValuePair<ushort, CameraItem> entry in m_cameraItemCollectionGateway.CameraByID) {
                    builder.Append("\r\n");
                    builder.Append(entry.Value.ToString());
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Ends a save on either of two conditions. When every request succeeded (5 expected, 5
        /// saved), the gateway collection becomes a copy of the working one and the owner gets the
        /// saved event. When successes plus errors reach the total (3 saved, 2 errors), an error is
        /// flagged. Example: 3 saved with 1 error out of 5 still waits.
        /// </summary>
        public void CheckSaveStatus() {
            bool finished = false;
            if (m_valuesSaved == m_valuesToSave) {
                m_cameraItemCollectionGateway = new CameraItemCollection(m_cameraItemCollectionCM);
                m_valuesSaved = 0;
                m_parent.IsValueChanged = false;
                m_parent.SendEventValueSaved();
                finished = true;
            } else if (m_valuesSaved + m_rwErrorCount == m_valuesToSave) {
                RWError(null);
                m_parent.ReadWriteError = true;
                finished = true;
            }
            // Success also reloads the device's initial values, drops the config reply handler and
            // announces a camera change in the system config.
            if (finished && !m_parent.ReadWriteError) {
                Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig systemConfig = m_parent.Info.IDynParentControl.IResourceView.CurrentISystemConfig;
                if (systemConfig != null) {
                    m_device.LoadInitialValues(Britetec.VidosLite.ConfigManager.Resources.Devices.LoadInitialValuesMode.All, null);
                    Britetec.SystemData.SystemDataServerClient sysData = systemConfig.GetConfigFileRef() as Britetec.SystemData.SystemDataServerClient;
                    if (sysData != null) {
                        sysData.ChangeReplyO -= new Britetec.SystemData.SystemDataServerClient.ChangeReplyOEvent(sysData_ChangeReplyO);
                    }
                    Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfigCollection.OnDBCollectiveChanged(systemConfig.ID, new System.Collections.Generic.Dictionary<Britetec.VidosLite.ConfigManager.SystemConfig.SCNodeType, bool>() { { Britetec.VidosLite.ConfigManager.SystemConfig.SCNodeType.camera, true } });
                }
            }
            // On failure only the config reply handler is removed.
            if (finished && m_parent.ReadWriteError) {
                Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig systemConfig = m_parent.Info.IDynParentControl.IResourceView.CurrentISystemConfig;
                Britetec.SystemData.SystemDataServerClient sysData = systemConfig != null ? systemConfig.GetConfigFileRef() as Britetec.SystemData.SystemDataServerClient : null;
                if (sysData != null) {
                    sysData.ChangeReplyO -= new Britetec.SystemData.SystemDataServerClient.ChangeReplyOEvent(sysData_ChangeReplyO);
                }
            }
        }

        internal bool CameraAlreadyExists(Britetec.VidosLite.ConfigManager.RcppTools.Url url, int line, string stream, ushort id) {
            foreach (System.Collections.Generic.KeyValuePair<ushort, CameraItem> entry in m_cameraItemCollectionCM.CameraByID) {
                if (id != entry.Key && entry.Value.Url.Equals(url)) {
                    if (entry.Value.Line == line || line == 0) {
                        if (entry.Value.Stream == stream) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only ONVIF slots are compared, on URL and profile token.
        /// </summary>
        internal bool CameraAlreadyExists(Britetec.VidosLite.ConfigManager.RcppTools.Url url, string profile, ushort id) {
            foreach (System.Collections.Generic.KeyValuePair<ushort, CameraItem> entry in m_cameraItemCollectionCM.CameraByID) {
                if (id != entry.Key && entry.Value.Protocol == CameraItem.ProtocolEnum.ONVIF && entry.Value.Url.Equals(url) && entry.Value.ProfileToken == profile) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches a slot of the same protocol at the same URL, skipping the given ID.
        /// </summary>
        internal bool CameraAlreadyExists(Britetec.VidosLite.ConfigManager.RcppTools.Url url, CameraItem.ProtocolEnum protocol, ushort id) {
            foreach (System.Collections.Generic.KeyValuePair<ushort, CameraItem> entry in m_cameraItemCollectionCM.CameraByID) {
                if (id != entry.Key && entry.Value.Protocol == protocol && entry.Value.Url.Equals(url)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the editor as a modal dialog and disposes it after. For one camera with exactly
        /// one row selected, the camera takes that row's ID when editing, or when adding into an
        /// empty row.
        /// </summary>
        private void showCameraEditor(System.Collections.Generic.List<CameraItem> cameras, Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.CameraList.CameraEditor2.AddMode addMode) {
            Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.CameraList.CameraEditor2 editor;
            if (cameras.Count == 1 && m_listViewCamera.SelectedItems.Count == 1) {
                ushort selectedId = GetCameraListViewId(m_listViewCamera.SelectedItems[0]);
                if (addMode == Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.CameraList.CameraEditor2.AddMode.Edit || isSlotFree(selectedId)) {
                    cameras[0].ID = selectedId;
                }
            }
            editor = new Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.CameraList.CameraEditor2(this, cameras, addMode);
            editor.ShowDialog();
            editor.Dispose();
        }

        /// <summary>
        /// Starts the editor in add mode with one blank camera marked as not in use.
        /// </summary>
        private void AddCamera() {
            System.Collections.Generic.List<CameraItem> cameras = new System.Collections.Generic.List<CameraItem>();
            CameraItem camera = new CameraItem();
            camera.Status = CameraItem.State.NotInUse;
            cameras.Add(camera);
            showCameraEditor(cameras, Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.CameraList.CameraEditor2.AddMode.Add);
        }

        /// <summary>
        /// Does nothing without a selected filled slot.
        /// </summary>
        private void EditSelectedCamera() {
            CameraItem camera = SelectedCamera;
            if (camera == null) {
                return;
            }
            System.Collections.Generic.List<CameraItem> cameras = new System.Collections.Generic.List<CameraItem>();
            cameras.Add(camera);
            showCameraEditor(cameras, Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.CameraList.CameraEditor2.AddMode.Edit);
        }

        /// <summary>
        /// After confirmation, removes the selected filled slots from the working collection only;
        /// the device keeps them until SaveValues sends the removals, and empty rows are skipped.
        /// </summary>
        private void RemoveSelectedCameras() {
            if (m_listViewCamera.SelectedItems.Count == 0) {
                return;
            }
            System.Windows.Forms.DialogResult result = Britetec.VidosLite.ConfigManager.Dialogs.TopMostMessageBox.Show(tr("If you delete the cameras all corresponding recordings will be lost."), tr("Attention"), System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Exclamation, null);
            if (result != System.Windows.Forms.DialogResult.OK) {
                return;
            }
            m_listViewCamera.BeginUpdate();
            foreach (System.Windows.Forms.ListViewItem item in m_listViewCamera.SelectedItems) {
                CameraItem camera = null;
                ushort id = GetCameraListViewId(item);
                if (m_cameraItemCollectionCM.CameraByID.TryGetValue(id, out camera)) {
                    m_cameraItemCollectionCM.CameraByID.Remove(id);
                }
            }
            SetValueChanged();
            UpdateCameraList();
            m_listViewCamera.EndUpdate();
        }

        /// <summary>
        /// Runs on a thread pool thread and only sends a status read; the reply reaches SetValue
        /// through the device.
        /// </summary>
        private void statusRequestTimerElapsed(object sender, System.Timers.ElapsedEventArgs e) {
            if (m_device == null) {
                return;
            }
            m_device.ReadDeviceValue((Britetec.RcpPlus.OpCode)CameraStatusOpCode, 1, m_parent.GetValueOptions(null));
        }

        /// <summary>
        /// Posts the rebuild to the list view's thread with BeginInvoke; the call returns before
        /// the rows change.
        /// </summary>
        private void UpdateNetworkScanList() {
            System.EventHandler handler = new System.EventHandler((object sender, System.EventArgs args) => {
                UpdateNetworkScanListSync();
            });
            m_listViewNetworkScan.BeginInvoke(handler);
        }

        /// <summary>
        /// Rebuilds the scan rows under the list lock. Clearing the rows drops the selection, so
        /// the right arrow is disabled here until the next selection change runs UpdateGUI.
        /// </summary>
        private void UpdateNetworkScanListSync() {
            m_listViewNetworkScan.BeginUpdate();
            m_buttonRight.Enabled = false;
            m_listViewNetworkScan.Items.Clear();
            lock (DetectedDevices) {
                // The filter is applied while the rows are built: index 1 hides non-Ixdalin devices
                // and index 2 hides Ixdalin devices. Ixdalin rows show the device name, and the others
                // show the device type.
                foreach (CameraItem camera in DetectedDevices) {
                    System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(camera.Url.IpAddress);
                    if (camera.Protocol == CameraItem.ProtocolEnum.Ixdalin) {
                        if (m_comboBoxNSFilter.SelectedIndex == 2) {
                            continue;
                        }
                        item.SubItems.Add(camera.DeviceName);
                    } else {
                        if (m_comboBoxNSFilter.SelectedIndex == 1) {
                            continue;
                        }
                        item.SubItems.Add(camera.DeviceType);
                    }
                    m_listViewNetworkScan.Items.Add(item);
                }
            }
            m_listViewNetworkScan.EndUpdate();
        }

        /// <summary>
        /// Stops the timer first so each scan collects results once; a frozen owner skips
        /// collection and leaves the scan list disabled.
        /// </summary>
        private void NSTimerEventProcessor(object myObject, System.EventArgs myEventArgs) {
            m_nsTimer.Stop();
            if (m_parent == null || m_parent.State == ControlState.Freeze) {
                return;
            }
            FinishStartNetworkScan();
        }

        /// <summary>
        /// Removes itself first, so each request is handled once, and then marshals the reply to
        /// the UI thread; without a handle BeginInvoke cannot run, so the reply is dropped.
        /// </summary>
        private void RcppDeviceClass_loadAutodetectXmlResponseInvoke(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device, Britetec.VidosLite.ConfigManager.Utility.CMEventArgs e) {
            m_device.RcppDeviceClass.loadAutodetectXmlResponse -= new Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice.LoadAutodetectXmlResponseEvent(RcppDeviceClass_loadAutodetectXmlResponseInvoke);
            if (m_parent == null || m_parent.State == ControlState.Freeze || !this.IsHandleCreated) {
                return;
            }
            RcppDeviceClass_loadAutodetectXmlResponseDelegate handler = new RcppDeviceClass_loadAutodetectXmlResponseDelegate(RcppDeviceClass_loadAutodetectXmlResponse);
            this.BeginInvoke(handler, device, e);
        }

        /// <summary>
        /// On error the label shows "Failed" and the collection is cleared, but the scan still
        /// finishes, so ONVIF devices are listed and Refresh is enabled again.
        /// </summary>
        private void RcppDeviceClass_loadAutodetectXmlResponse(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device, Britetec.VidosLite.ConfigManager.Utility.CMEventArgs e) {
            if (m_parent == null || m_parent.State == ControlState.Freeze || e == null) {
                return;
            }
            if (e.Error) {
                m_labelNsStatus.Text = tr("Failed");
                m_autodetectXmlCollection = null;
                Britetec.VidosLite.ConfigManager.Logging.CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "CameraListControl.RcppDeviceClass_loadAutodetectXmlResponseInvoke: Error, " + e.ErrorMessage);
            } else {
                m_autodetectXmlCollection = (Britetec.VidosLite.ConfigManager.RcppTools.AutodetectXmlCollection)e.Result;
            }
            FinishStartNetworkScan();
        }

        private void SelectionChangedClick(object sender, System.EventArgs e) {
            UpdateGUI();
        }

        private void ListViewCameraDoubleClick(object sender, System.EventArgs e) {
            EditSelectedCamera();
        }

        /// <summary>
        /// Hides the list while changing the sorter. The same column toggles between ascending and
        /// descending, and a new column starts descending. Column 0 sorts by IP address and the
        /// others as strings.
        /// </summary>
        private void ListViewNetworkScanColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
            m_listViewNetworkScan.Visible = false;
            if (m_sortedNetworkScanColumn == e.Column) {
                if (m_listViewNetworkScan.Sorting == System.Windows.Forms.SortOrder.Ascending) {
                    m_listViewNetworkScan.Sorting = System.Windows.Forms.SortOrder.Descending;
                } else {
                    m_listViewNetworkScan.Sorting = System.Windows.Forms.SortOrder.Ascending;
                }
            } else {
                m_sortedNetworkScanColumn = e.Column;
                m_listViewNetworkScan.Sorting = System.Windows.Forms.SortOrder.Descending;
            }
            if (e.Column == 0) {
                m_listViewNetworkScan.ListViewItemSorter = new Britetec.VidosLite.ConfigManager.Utility.Comparer.IpAddressComparer2(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Controls.ControlType.ListView, e.Column, m_listViewNetworkScan.Sorting);
            } else {
                m_listViewNetworkScan.ListViewItemSorter = new Britetec.VidosLite.ConfigManager.Utility.Comparer.StringComparer(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Controls.ControlType.ListView, e.Column, m_listViewNetworkScan.Sorting);
            }
            m_listViewNetworkScan.Visible = true;
        }

        /// <summary>
        /// Same toggling as the scan list. Column 0 sorts the IDs as integers, column 2 as IP
        /// addresses and the rest as strings; column 2 can also hold domain names.
        /// </summary>
        private void ListViewCameraColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
            if (m_sortedColumn == e.Column) {
                if (m_listViewCamera.Sorting == System.Windows.Forms.SortOrder.Ascending) {
                    m_listViewCamera.Sorting = System.Windows.Forms.SortOrder.Descending;
                } else {
                    m_listViewCamera.Sorting = System.Windows.Forms.SortOrder.Ascending;
                }
            } else {
                m_sortedColumn = e.Column;
                m_listViewCamera.Sorting = System.Windows.Forms.SortOrder.Descending;
            }
            if (e.Column == 0) {
                m_listViewCamera.ListViewItemSorter = new Britetec.VidosLite.ConfigManager.Utility.Comparer.LVIIntComparer(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Controls.ControlType.ListView, e.Column, m_listViewCamera.Sorting);
                return;
            }
            if (e.Column == 2) {
                m_listViewCamera.ListViewItemSorter = new Britetec.VidosLite.ConfigManager.Utility.Comparer.IpAddressComparer2(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Controls.ControlType.ListView, e.Column, m_listViewCamera.Sorting);
                return;
            }
            m_listViewCamera.ListViewItemSorter = new Britetec.VidosLite.ConfigManager.Utility.Comparer.StringComparer(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Controls.ControlType.ListView, e.Column, m_listViewCamera.Sorting);
        }

        /// <summary>
        /// Builds the context menu for the current selection. With no camera selected, only Add is
        /// shown, and only while a slot is free. Device actions need exactly one filled row, and
        /// for Ixdalin cameras a known device at the camera's URL.
        /// </summary>
        private void m_listView_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            // Only right clicks open the menu.
            if (e.Button != System.Windows.Forms.MouseButtons.Right) {
                return;
            }
            CameraItem camera = SelectedCamera;
            m_menuShowLiveVideo.Visible = false;
            m_menuShowSettings.Visible = false;
            m_menuShowSettingsInWebBrowser.Visible = false;
            m_menuSeparator[1].Visible = false;
            m_menuDeviceInfo.Visible = false;
            m_menuShowInWebBrowser.Visible = false;
            m_menuEdit.Visible = false;
            // With no filled slot selected, every item is hidden, including both separators, and
            // the menu opens with only Add, and only when a slot is free.
            if (camera == null) {
                foreach (System.Windows.Forms.ToolStripItem menuItem in m_menuListView.Items) {
                    menuItem.Visible = false;
                }
                if (freeSlots() <= 0) {
                    return;
                }
                m_menuAdd.Visible = true;
                m_menuAdd.Enabled = true;
                m_menuListView.Show(m_listViewCamera, e.Location);
                return;
            }
            m_menuAdd.Visible = true;
            m_menuRemove.Visible = true;
            m_menuSeparator[0].Visible = true;
            m_menuAdd.Enabled = freeSlots() > 0;
            int configuredCount = 0;
            foreach (System.Windows.Forms.ListViewItem item in m_listViewCamera.SelectedItems) {
                if (item.SubItems[2].Text.Length != 0) {
                    configuredCount++;
                }
            }
            m_menuRemove.Enabled = configuredCount > 0;
            if (configuredCount == 1) {
                // Device actions need a native-protocol camera whose URL ID is known to
                // DeviceManager; web view and Edit appear for any single filled slot.
                if (camera.Protocol == CameraItem.ProtocolEnum.Ixdalin && GetSelectedCameraDevice() != null) {
                    m_menuShowLiveVideo.Visible = m_menuShowLiveVideo.Enabled = true;
                    m_menuShowSettings.Visible = m_menuShowSettings.Enabled = true;
                    m_menuShowSettingsInWebBrowser.Visible = m_menuShowSettingsInWebBrowser.Enabled = true;
                    m_menuSeparator[1].Visible = true;
                    m_menuDeviceInfo.Visible = m_menuDeviceInfo.Enabled = true;
                }
                m_menuShowInWebBrowser.Visible = m_menuShowInWebBrowser.Enabled = true;
                m_menuEdit.Visible = m_menuEdit.Enabled = true;
            }
            m_menuListView.Show(m_listViewCamera, e.Location);
        }

        private void ButtonAddClick(object sender, System.EventArgs e) {
            AddCamera();
        }

        private void m_buttonEdit_Click(object sender, System.EventArgs e) {
            EditSelectedCamera();
        }

        private void m_buttonUpdate_Click(object sender, System.EventArgs e) {
            StartNetworkScan();
        }

        /// <summary>
        /// Adds a copy of every detected device whose IP matches a selected row, so a row with
        /// several entries for one IP gives several cameras, and opens the editor in network scan
        /// mode.
        /// </summary>
        private void ButtonRightClick(object sender, System.EventArgs e) {
            System.Collections.Generic.List<CameraItem> cameras = new System.Collections.Generic.List<CameraItem>();
            foreach (System.Windows.Forms.ListViewItem item in m_listViewNetworkScan.SelectedItems) {
                foreach (CameraItem detected in DetectedDevices) {
                    if (detected.Url.IpAddress == item.SubItems[0].Text) {
                        cameras.Add(new CameraItem(detected));
                    }
                }
            }
            showCameraEditor(cameras, Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.CameraList.CameraEditor2.AddMode.AddNetworkScan);
        }

        private void ButtonLeftClick(object sender, System.EventArgs e) {
            RemoveSelectedCameras();
        }

        /// <summary>
        /// Shows the hovered row's tooltip for 20 seconds when its text differs from the one
        /// registered for the list, and removes all tooltips when the pointer is over no row.
        /// </summary>
        private void m_listViewCamera_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            System.Windows.Forms.ListViewItem item = m_listViewCamera.GetItemAt(e.X, e.Y);
            if (item != null) {
                if (m_toolTip.GetToolTip(m_listViewCamera) != item.ToolTipText) {
                    m_toolTip.Show(item.ToolTipText, m_listViewCamera, 20000);
                }
            } else {
                m_toolTip.RemoveAll();
            }
        }

        /// <summary>
        /// Runs on the UI thread, so the list is rebuilt directly without BeginInvoke.
        /// </summary>
        private void m_comboBoxNSFilter_SelectedIndexChanged(object sender, System.EventArgs e) {
            UpdateNetworkScanListSync();
        }

        private void m_menuAdd_Click(object sender, System.EventArgs e) {
            AddCamera();
        }

        private void m_menuEdit_Click(object sender, System.EventArgs e) {
            EditSelectedCamera();
        }

        private void m_menuRemove_Click(object sender, System.EventArgs e) {
            RemoveSelectedCameras();
        }

        private void m_menuShowLiveVideo_Click(object sender, System.EventArgs e) {
            Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTools.ShowLiveVideoDialog(GetSelectedCameraDevice());
        }

        /// <summary>
        /// Returns focus to the main window after showing the device's settings.
        /// </summary>
        private void m_menuShowSettings_Click(object sender, System.EventArgs e) {
            Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device = GetSelectedCameraDevice();
            if (device == null) {
                return;
            }
            Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTools.ShowSettings(device);
            GlobalState.Instance.MainWindow.Activate();
        }

        /// <summary>
        /// An empty suffix opens the device's default page.
        /// </summary>
        private void ShowInWebBrowser(string suffix) {
            Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device = GetSelectedCameraDevice();
            if (device != null) {
                Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTools.ShowInWebBrowser(device, suffix);
            }
        }

        private void m_menuShowInWebBrowser_Click(object sender, System.EventArgs e) {
            ShowInWebBrowser("");
        }

        private void m_menuShowSettingsInWebBrowser_Click(object sender, System.EventArgs e) {
            Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTools.ShowSettingsInWebBrowser(GetSelectedCameraDevice());
        }

        private void m_menuDeviceInfo_Click(object sender, System.EventArgs e) {
            Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTools.DeviceInfo(GetSelectedCameraDevice());
        }
    }
}
