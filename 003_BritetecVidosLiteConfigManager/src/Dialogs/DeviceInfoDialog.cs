/*
 * Shows a modal Windows Forms dialog with details about one device, spread over tabs. The
 * constructor builds the fixed tabs plus optional ones (database XML, network scan, database tags,
 * ONVIF trees) and fills the General and Status rows at once. The Load handler sends the first
 * asynchronous device reads and starts a one-second timer that re-reads the values of whichever
 * tab is selected. Answers come back through OnValueResponse into ValueChanged or
 * BiComValueChanged, which write into list view rows kept in fields. Changing tabs loads the
 * Capabilities tree and the live video tab lazily, and starts or stops the system monitor and the
 * video stream. Closing sets m_shutdown first so late callbacks return, then stops the timer and
 * releases the monitor, HTTP client and video.
 */
#region

using FlatTabControl;
using Garnerex.DormeTra.ConfigManager.Shared.Converters;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.VdnAppearance;

#endregion

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    ///     The info dialog.
    /// </summary>
    public class DeviceInfoDialog : Form
    {
        /// <summary>
        /// Chooses where OnResponse puts the result of an owner lookup: the "Device owner" row of
        /// the General list, or a message box. The field defaults to the first member, which the
        /// lookup started from the Load handler uses; double-clicking a connection switches it to
        /// Dialog, and it stays that way.
        /// </summary>
        public enum WhoIsAnswerEn
        {
            ListViewDeviceOwner,
            Dialog
        }

        /// <summary>
        ///     The values to load per opcode.
        /// </summary>
        public class ValueToLoadInfo
        {
            /// <summary>
            ///     The number description (index 1..n).
            /// </summary>
            public ushort NumDescr;

            /// <summary>
            ///     The list view item.
            /// </summary>
            public ListViewItem ListViewItem;

            /// <summary>
            /// Leaves NumDescr at 0, so the Load handler reads the op code with descriptor 0 and
            /// ValueChanged takes the string at index 0 of the answer.
            /// </summary>
            public ValueToLoadInfo(ListViewItem listViewItem)
            {
                ListViewItem = listViewItem;
            }

            /// <summary>
            /// Pairs a row with a descriptor index; the Load handler passes it to ReadDeviceValue
            /// and ValueChanged passes it to GetString when the answer arrives.
            /// </summary>
            public ValueToLoadInfo(ushort numDescr, ListViewItem listViewItem)
            {
                NumDescr = numDescr;
                ListViewItem = listViewItem;
            }
        }

        /// <summary>
        ///     True, if the form is closing.
        /// </summary>
        private bool m_shutdown;

        /// <summary>
        ///     The device.
        /// </summary>
        private IDevice m_device;

        /// <summary>
        ///     The active connection list.
        /// </summary>
        private ActiveConnectionList m_activeConnectionList;

        /// <summary>
        /// Read by OnResponse to route the lookup answer; set to Dialog only by
        /// m_listViewConnections_DoubleClick.
        /// </summary>
        private WhoIsAnswerEn m_whoIsAnswer;

        /// <summary>
        /// Host that WhoIs puts in front of the lookup path; read from the application config in
        /// the constructor, with a built-in default when the key is absent.
        /// </summary>
        private string m_whoIsServer = "";
        /// <summary>
        /// Tag of the tab that was selected before the current one;
        /// m_tabControl_SelectedIndexChanged uses it to stop the video or the system monitor of the
        /// tab being left, then overwrites it. Empty at start, so the first switch has nothing to
        /// stop.
        /// </summary>
        private string m_lastSelectedPage = "";

        /// <summary>
        /// Owner lookup switch from the application config: it adds the "Device owner:" row, starts
        /// a lookup in the Load handler and allows lookups by double-clicking a connection.
        /// </summary>
        private bool m_whoIs;

        /// <summary>
        /// At most one lookup client exists at a time: WhoIs disposes the previous one before
        /// creating a new one, and Closing disposes the last one.
        /// </summary>
        private AdvHttpClient m_httpClient;

        /// <summary>
        ///     True, if external sanity check.
        /// </summary>
        private bool m_sanityCheck;

        /// <summary>
        /// Either passed in or, when null, found by the device's URL ID; while it stays null the
        /// database text and the Device Tags tab stay empty or absent.
        /// </summary>
        private ISystemConfig m_systemConfig;

        /// <summary>
        ///     The URL used to get live video.
        /// </summary>
        private Url m_url;

        /// <summary>
        /// Stops ConnectLiveVideo from connecting the MPEG viewer twice; cleared when the Live
        /// video tab is left, so returning to it reconnects. The snapshot path does not set it.
        /// </summary>
        private bool m_videoConnected;

        /// <summary>
        ///     The number of channels.
        /// </summary>
        private int m_cameraCount;

        /// <summary>
        ///     True, if the live video tab was loaded.
        /// </summary>
        private bool m_tabSnapshotLoaded;

        /// <summary>
        ///     The snapshot viewer.
        /// </summary>
        private SnapshotView m_snapshotView;

        /// <summary>
        ///     The live video viewer.
        /// </summary>
        private LiveVideo m_liveVideo;

        /// <summary>
        ///     The firmware version list view item.
        /// </summary>
        private ListViewItem m_fwVersion;

        /// <summary>
        ///     The min. firmware version list view item.
        /// </summary>
        private ListViewItem m_minFWVersion;

        /// <summary>
        ///     The owner of device list view item.
        /// </summary>
        private ListViewItem m_deviceOwner;

        /// <summary>
        ///     The status list view item.
        /// </summary>
        private ListViewItem m_status;

        /// <summary>
        ///     The digital input list view item.
        /// </summary>
        private ListViewItem m_digitalInput;

        /// <summary>
        ///     The digital output list view item.
        /// </summary>
        private ListViewItem m_digitalOutput;

        /// <summary>
        ///     The video alarm list view item.
        /// </summary>
        private ListViewItem m_videoAlarm;

        /// <summary>
        ///     The motion alarm list view item.
        /// </summary>
        private ListViewItem m_motionAlarm;

        /// <summary>
        ///     The temperature sensor list view item.
        /// </summary>
        private ListViewItem m_tempSens;

        /// <summary>
        ///     The sensor temperature list view item.
        /// </summary>
        private ListViewItem m_sensorTemperature;

        /// <summary>
        ///     The sensor serial number list view item.
        /// </summary>
        private ListViewItem m_sensorSerialNumber;

        /// <summary>
        ///     The fan speed list view item.
        /// </summary>
        private ListViewItem m_fanSpeed;

        /// <summary>
        ///     The power supply input list view item.
        /// </summary>
        private ListViewItem m_powerSupply;

        /// <summary>
        ///     The sanity check HDDs list view item.
        /// </summary>
        private ListViewItem m_sanityCheckHdd;

        /// <summary>
        ///     The sanity check device sensor list view item.
        /// </summary>
        private ListViewItem m_sanityCheckDevice;

        /// <summary>
        ///     The sanity check coprocessor list view item.
        /// </summary>
        private ListViewItem m_sanityCheckCoproc;

        /// <summary>
        ///     The security coproc version list view item.
        /// </summary>
        private ListViewItem m_securityCoprocVersion;

        /// <summary>
        ///     The number of channels.
        /// </summary>
        private int m_videoFormatCount;

        /// <summary>
        ///     The number of digital inputs.
        /// </summary>
        private int m_digitalInputCount;

        /// <summary>
        ///     The number of digital outputs.
        /// </summary>
        private int m_digitalOutputCount;

        /// <summary>
        ///     The number of video alarm outputs.
        /// </summary>
        private int m_videoAlarmCount;

        /// <summary>
        ///     The number of video alarm outputs.
        /// </summary>
        private int m_motionAlarmCount;

        /// <summary>
        ///     The number of sensors.
        /// </summary>
        private int m_tempSensCount = -1;

        /// <summary>
        ///     The current temperature value [CELSIUS].
        /// </summary>
        private float m_tempSensVal = -1f;

        /// <summary>
        ///     The max. temperature value [CELSIUS].
        /// </summary>
        private float m_tempSensMaxVal = -1f;

        /// <summary>
        ///     The number of fans
        /// </summary>
        private uint m_nbrOfFans;

        /// <summary>
        ///     The digital input received counter.
        /// </summary>
        private int m_digitalInputReceived;

        /// <summary>
        ///     The digital output received counter.
        /// </summary>
        private int m_digitalOutputReceived;

        /// <summary>
        ///     The video alarm received count.
        /// </summary>
        private int m_videoAlarmReceived;

        /// <summary>
        ///     The motion alarm received count.
        /// </summary>
        private int m_motionAlarmReceived;

        /// <summary>
        ///     The fan speed received count.
        /// </summary>
        private int m_fanSpeedReceived;

        /// <summary>
        ///     The connections received count.
        /// </summary>
        private byte[] m_connections;

        /// <summary>
        /// Rows whose value is read once in the Load handler and written as text by ValueChanged,
        /// keyed by op code. LoadTabGeneral adds the commercial type number row here; since
        /// LoadTabGeneral runs once, Dictionary.Add never meets the same key twice.
        /// </summary>
        Dictionary<OpCode, ValueToLoadInfo> m_listViewItemByOpCode = new Dictionary<OpCode, ValueToLoadInfo>();

        /// <summary>
        ///     The update timer.
        /// </summary>
        private System.Windows.Forms.Timer m_updateTimer;

        /// <summary>
        /// Created in the constructor but filled only by LoadTabCapabilities on first selection of
        /// the Capabilities tab; AddReflectionNodesToTreeList also writes into this tree.
        /// </summary>
        private DBTreeListView m_treeListViewCapabilities;
        /// <summary>
        /// Exists only for devices with an OnvifDeviceClass; stays null otherwise.
        /// </summary>
        private DBTreeListView m_treeListViewOnvifServiceCapabilities;
        /// <summary>
        /// Exists only for devices with an OnvifDeviceClass; holds the TopicSet part of the event
        /// properties.
        /// </summary>
        private DBTreeListView m_treeListViewOnvifEvents;

        /// <summary>
        /// Holds the folder icon at index 0, which group nodes refer to through ImageIndex 0; if
        /// the image cannot be loaded the list stays empty and those nodes show no icon.
        /// </summary>
        protected ImageList m_imageList16x16;
        /// <summary>
        /// Created only by LoadTabStatus for RCPP devices; started when the Status tab is selected,
        /// stopped when it is left and released on closing.
        /// </summary>
        private DevSysMonitorControl m_devSysMonitor;
        /// <summary>
        /// Closing clears its imageReceived handler when the field is set.
        /// </summary>
        private WebImageLoader m_imageLoader;
        private Design.IxdalinStyle2018.Button m_buttonOK;
        private Design.IxdalinStyle2018.Button m_buttonCopy;
        /// <summary>
        /// Every tab page carries a Tag string; the timer, the Copy button and the tab switch
        /// handler all branch on that Tag, not on the localized tab text.
        /// </summary>
        private FlatTabControl.FlatTabControl m_tabControl;
        private TabPage m_tabPageGeneral;
        private TabPage m_tabPageCapabilities;
        /// <summary>
        /// Name/value rows grouped under gray section headers whose value cell is empty; the copy
        /// menu relies on that empty value to recognize a header.
        /// </summary>
        private IxdalinCustomListView m_listViewGeneral;
        private TabPage m_tabPageConnections;
        /// <summary>
        /// Rebuilt by LoadTabConnections whenever the connection bytes reported by the device
        /// change.
        /// </summary>
        private IxdalinCustomListView m_listViewConnections;
        private TabPage m_tabPageSnapshot;
        private TabPage m_tabPageStatus;
        /// <summary>
        /// Rows kept in fields (m_status, m_digitalInput and so on) are created empty here and
        /// filled by ValueChanged as answers arrive.
        /// </summary>
        private IxdalinCustomListView m_listViewStatus;
        private TabPage m_tabPageDatabase;
        /// <summary>
        /// Exists only when CreateTabDatabase ran (expert mode), so every writer checks it for null
        /// first.
        /// </summary>
        private Label m_labelDatabaseID;
        private RichTextBox m_richTextBoxDatabase;
        /// <summary>
        /// Created only in expert mode and only for the device classes listed in the constructor.
        /// </summary>
        private TabPage m_tabPageNetworkScan;
        private RichTextBox m_richTextBoxNetworkScan;
        /// <summary>
        /// Created only when the device entry in the system config has at least one tag.
        /// </summary>
        private TabPage m_tabPageDbDeviceTags;
        private IxdalinCustomListView m_listViewDbDeviceTags;
        private TabPage m_tabPageDevicePhoto;
        private PictureBox m_pictureBoxDevicePhoto;
        /// <summary>
        /// One context menu is shared by the General list and the Capabilities tree; it is shown by
        /// hand in ListView_MouseDown rather than attached to the controls, so item visibility can
        /// be set for the clicked row.
        /// </summary>
        private ContextMenuStrip m_menuListView;
        /// <summary>
        /// Copies the selected row, or the whole section when a header row is selected.
        /// </summary>
        private ToolStripMenuItem m_menuCopy;
        /// <summary>
        /// Copies only the first column of the selected row or node.
        /// </summary>
        private ToolStripMenuItem m_menuCopyName;
        /// <summary>
        /// Copies only the second column, and only when it is not empty.
        /// </summary>
        private ToolStripMenuItem m_menuCopyValue;

        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// Every translated text of this dialog is looked up under the "DeviceInfoDialog" section;
        /// a few expert-only labels skip it and appear in English.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate("DeviceInfoDialog", text);
        }

        /// <summary>
        ///     Gets the device.
        /// </summary>
        /// <value>The device.</value>
        public IDevice Device => m_device;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DeviceInfoDialog" /> class.
        /// </summary>
        /// <param name="device">The.</param>
        public DeviceInfoDialog(IDevice device, ISystemConfig systemConfig)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            //
            // The buttons and texts must be set in the constructor, because
            // the Translator doesn't parse the dialogs button names per default.
            //
            BackColor = ColorScheme.DialogBackgroundColor;

            // Replaced later in the constructor by the device name, OEM type and URL ID when a
            // device is given.
            Text = tr("Device info");

            m_tabPageGeneral.Text = tr("General");
            m_tabPageCapabilities.Text = tr("Capabilities");
            m_tabPageStatus.Text = tr("Status");
            m_tabPageConnections.Text = tr("Connections");
            m_tabPageSnapshot.Text = tr("Live video");
            m_tabPageDevicePhoto.Text = tr("Device photo");

            m_buttonOK.Text = tr("OK");
            m_buttonCopy.Text = tr("Copy");

            // OK is both the accept and the cancel button, so Enter and Escape both close the
            // dialog with DialogResult.OK.
            m_buttonOK.DialogResult = DialogResult.OK;
            AcceptButton = m_buttonOK;
            CancelButton = m_buttonOK;

            // Closing runs before the controls are destroyed, which lets this_Closing stop the
            // timer and streams while their targets still exist.
            Closing += this_Closing;

            // Expert mode widens the dialog for its extra rows; it grows by another 60 pixels once
            // the expert tabs are added.
            if (Settings.Settings.ExpertMode)
            {
                Width = 750;
            }

            // Tree list view
            m_imageList16x16 = new ImageList();
            // A missing icon is ignored; the tree nodes then simply have no image.
            try
            {
                m_imageList16x16.Images.Add(VdnAppearance.Appearance.GetImage("Icon_Folder_White.png"));
            }
            catch
            {
            }

            // The menu items are built here so their texts go through tr and their click handlers
            // are wired once for the dialog's lifetime.
            m_menuListView = new ContextMenuStrip();

            m_menuCopy = new ToolStripMenuItem();
            m_menuCopy.Text = tr("Copy");
            m_menuCopy.Click += m_menuCopy_Click;
            m_menuListView.Items.Add(m_menuCopy);

            m_menuCopyName = new ToolStripMenuItem();
            m_menuCopyName.Text = tr("Copy name");
            m_menuCopyName.Click += m_menuCopyName_Click;
            m_menuListView.Items.Add(m_menuCopyName);

            m_menuCopyValue = new ToolStripMenuItem();
            m_menuCopyValue.Text = tr("Copy value");
            m_menuCopyValue.Click += m_menuCopyValue_Click;
            m_menuListView.Items.Add(m_menuCopyValue);

            // One tick per second; the timer is started only in the Load handler for RCPP devices
            // and stopped first thing in Closing.
            m_updateTimer = new System.Windows.Forms.Timer();
            m_updateTimer.Interval = 1000; // msec
            m_updateTimer.Tick += UpdateTimerEventProcessor;

            // Config
            m_systemConfig = systemConfig;

            // The device must be set before the rest of the constructor, which reads its type,
            // capabilities and URL throughout.
            m_device = device;

            if (m_device != null)
            {
                // Without a given system config, the one holding this device's URL ID is used.
                if (m_systemConfig == null)
                {
                    m_systemConfig = SystemConfigCollection.GetSystemConfigBySCDeviceUrlID(m_device.URL.ID);
                }

                // Only RCPP and ONVIF devices get a camera count; for all others it stays 0 and
                // the Live video tab is removed further down.
                if (m_device.DeviceClassType == DeviceClassType.Rcpp ||
                    m_device.DeviceClassType == DeviceClassType.Onvif)
                {
                    m_cameraCount = m_device.Capabilities.VideoInputCount;
                }
            }

            // Position of dialog
            var startPosition = Settings.Settings.DeviceInfoDialogStartPosition;
            // CenterParent is turned into manual centering on the main window. Example: main
            // window at Left 0 with Width 1920 and a dialog 500 wide gives Left = 0 + 960 - 250 =
            // 710; Top is worked out the same way from the heights.
            if (startPosition == FormStartPosition.CenterParent)
            {
                // Do not use CenterParent, because the parent is the config manager,
                // which is usually maximized.
                if (GlobalState.Instance != null && GlobalState.Instance.MainWindow != null)
                {
                    StartPosition = FormStartPosition.Manual;
                    Left = (GlobalState.Instance.MainWindow.Left + GlobalState.Instance.MainWindow.Width / 2) - Width / 2;
                    Top = (GlobalState.Instance.MainWindow.Top + GlobalState.Instance.MainWindow.Height / 2) - Height / 2;
                }
                else
                {
                    // No main window is known, so the dialog is centered on the screen instead.
                    StartPosition = FormStartPosition.CenterScreen;
                }
            }
            else
            {
                // Any other start position from the settings is used as it stands.
                StartPosition = Settings.Settings.DeviceInfoDialogStartPosition;
            }

            // Whois
            m_whoIs = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Advanced/WhoIs", false);
            // Read together with the WhoIs switch; the value is only used when that switch is on.
            m_whoIsServer = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Advanced/WhoIsServer", "203.0.113.10");

            // Load
            var deviceTypeInfo = m_device.TypeInfo;

            // The five columns match the order of the five-value CreateListViewItem overload used
            // by LoadTabConnections: IP address, coder, input, coding, session ID.
            m_listViewConnections.View = View.Details;
            m_listViewConnections.AllowColumnReorder = true;
            m_listViewConnections.Columns.Add(tr("IP address"), 120, HorizontalAlignment.Left);
            m_listViewConnections.Columns.Add(tr("Coder"), 100, HorizontalAlignment.Left);
            m_listViewConnections.Columns.Add(tr("Input"), 100, HorizontalAlignment.Left);
            m_listViewConnections.Columns.Add(tr("Coding"), 100, HorizontalAlignment.Left);
            m_listViewConnections.Columns.Add(tr("Session ID"), 120, HorizontalAlignment.Left);
            m_listViewConnections.RecalculateColumns = false;

            // The Database tab exists only in expert mode; without it m_tabPageDatabase stays null
            // and LoadTabDatabase returns at once.
            if (Settings.Settings.ExpertMode)
            {
                CreateTabDatabase();

                // The network scan tab is added only for the listed device classes; every other
                // class gets no such tab.
                switch (m_device.DeviceClassType)
                {
                    case DeviceClassType.Unknown:
                    case DeviceClassType.Rcpp:
                    case DeviceClassType.DivarAN3k5k:
                    case DeviceClassType.Gartevo:
                    case DeviceClassType.Onvif:
                        CreateTabNetworkScan();
                        break;
                }

                // Extra width for the expert tabs, on top of the 750 set earlier.
                Width += 60;
            }

            // For firmware devices, the two characters at index 5 and 6 of SWVersion are read as a
            // number; values above 20 turn on the hardware sanity check. Example: if those
            // characters are "25", numFv is 25 and the check is on; "20" leaves it off.
            if (m_device.TypeInfo.IsFirmware && m_device.SWVersion != null)
            {
                var numFv = 0;
                if (m_device.SWVersion.Length > 0)
                {
                    try
                    {
                        // A string shorter than 7 characters makes Substring throw and non-digits
                        // make Convert throw; both are caught and numFv stays 0, so the check
                        // stays off.
                        numFv = Convert.ToInt32(m_device.SWVersion.Substring(5, 2));
                    }
                    catch
                    {
                    }
                }

                if (numFv > 20)
                {
                    m_sanityCheck = true;
                }
            }

            // These device types get the sanity check whatever their firmware string says.
            switch (m_device.Type)
            {
                case DeviceType.VbcSilverbox:
                case DeviceType.DirectorAsp:
                case DeviceType.Pc:
                    m_sanityCheck = true;
                    break;
            }

            // Capabilities
            m_treeListViewCapabilities = new DBTreeListView(true, true);
            m_treeListViewCapabilities.BeginInit();
            m_treeListViewCapabilities.Dock = DockStyle.Fill;
            m_treeListViewCapabilities.Location = new Point(4, 4);
            m_treeListViewCapabilities.Name = "m_treeListViewCapabilities";
            m_treeListViewCapabilities.TabIndex = 0;
            m_treeListViewCapabilities.ImageList = m_imageList16x16;
            m_treeListViewCapabilities.DragDropEnabled = false;
            // Right-clicks on the tree open the shared copy menu through ListView_MouseDown.
            m_treeListViewCapabilities.MouseDown += m_treeListViewCapabilities_MouseDown;

            m_tabPageCapabilities.Controls.Add(m_treeListViewCapabilities);

            // The two columns match the two cells set by CreateTreeListViewNode: name first, value
            // second.
            m_treeListViewCapabilities.AddColumnHead(tr("Name"), 450);
            m_treeListViewCapabilities.AddColumnHead(tr("Value"), 400);

            m_treeListViewCapabilities.EndInit();

            // Load
            LoadTabGeneral();

            // Status rows and the system monitor exist only for RCPP devices; for others the
            // Status tab is removed a few lines below.
            if (m_device.RcppDeviceClass != null)
            {
                LoadTabStatus();
            }

            // With no cameras there is nothing to show live, so the tab is dropped; the tab
            // handler also checks the count before loading video.
            if (m_cameraCount == 0)
            {
                m_tabControl.TabPages.Remove(m_tabPageSnapshot);
            }

            // The photo tab stays only for RCPP devices that are not in the storage manager
            // family, are not of type Nim and pass the firmware version check in RcppUtil.
            if (m_device.RcppDeviceClass == null ||
                m_device.IsStorageManagerFamily ||
                m_device.Type == DeviceType.Nim ||
                !RcppUtil.IsDeviceFirmwareVersion(m_device, ">=", 1280))
            {
                // Removed before the user can select it, so GetDeviceImage is never called for
                // these devices.
                m_tabControl.TabPages.Remove(m_tabPageDevicePhoto);
            }

            // Fills the Database tab; it returns early unless expert mode created that tab and a
            // system config is known.
            LoadTabDatabase();

            if (m_device != null)
            {
                // Window caption in the form "name [OEM type, URL ID]".
                Text = $"{m_device.Name} [{m_device.TypeStringOEM}, {m_device.URL.ID}]";

                // These counts bound both the polling loops in the timer handler and the answer
                // counting in ValueChanged. Video alarm, motion alarm and video format counts all
                // equal the number of video inputs, one per input.
                m_digitalInputCount = m_device.Capabilities.DigitalInputCount;
                m_digitalOutputCount = m_device.Capabilities.DigitalOutputCount;
                m_videoAlarmCount = m_device.Capabilities.VideoInputCount;
                m_motionAlarmCount = m_device.Capabilities.VideoInputCount;
                m_videoFormatCount = m_device.Capabilities.VideoInputCount;
            }

            // Devices without an RCPP class have no connection or status data, so both tabs are
            // removed and their row fields stay null.
            if (m_device.RcppDeviceClass == null)
            {
                m_tabControl.Controls.Remove(m_tabPageConnections);
                m_tabControl.Controls.Remove(m_tabPageStatus);
            }

            // Runs after LoadTabDatabase and sets the database label again when that label exists.
            CreateTabDbDeviceTags();

            // Both ONVIF tabs are built from data the OnvifDeviceClass already holds, so no
            // request is sent here.
            if (m_device.OnvifDeviceClass != null)
            {
                CreateTabOnvifServiceCapabilities();
                CreateTabOnvifEvents();
            }
        }

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Frees the designer container; the timer and the other fields created in the
            // constructor are not placed in it.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceInfoDialog));

            this.m_buttonOK = new Design.IxdalinStyle2018.Button();
            this.m_buttonCopy = new Design.IxdalinStyle2018.Button();
            this.m_tabControl = new FlatTabControl.FlatTabControl();
            this.m_tabPageGeneral = new System.Windows.Forms.TabPage();
            this.m_listViewGeneral = new IxdalinCustomListView();
            this.m_tabPageStatus = new System.Windows.Forms.TabPage();
            this.m_listViewStatus = new IxdalinCustomListView();
            this.m_tabPageCapabilities = new System.Windows.Forms.TabPage();
            this.m_tabPageConnections = new System.Windows.Forms.TabPage();
            this.m_listViewConnections = new IxdalinCustomListView();
            this.m_tabPageSnapshot = new System.Windows.Forms.TabPage();

            this.m_tabPageDevicePhoto = new System.Windows.Forms.TabPage();
            this.m_pictureBoxDevicePhoto = new System.Windows.Forms.PictureBox();

            this.m_tabControl.SuspendLayout();
            this.m_tabPageGeneral.SuspendLayout();
            this.m_tabPageStatus.SuspendLayout();
            this.m_tabPageConnections.SuspendLayout();
            this.SuspendLayout();

            // buttonOK
            this.m_buttonOK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.m_buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonOK.Location = new System.Drawing.Point(366, 448);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new System.Drawing.Size(75, 23);
            this.m_buttonOK.TabIndex = 1;
            this.m_buttonOK.Text = "OK";
            this.m_buttonOK.Click += this.m_buttonOK_Click;

            // buttonCopy
            this.m_buttonCopy.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.m_buttonCopy.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonCopy.Name = "m_buttonCopy";
            this.m_buttonCopy.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCopy.Location = new System.Drawing.Point(this.m_buttonOK.Left - this.m_buttonCopy.Width - 15, 448);
            this.m_buttonCopy.TabIndex = 2;
            this.m_buttonCopy.Text = "Copy";
            this.m_buttonCopy.Click += this.m_buttonCopy_Click;

            // tabControl
            this.m_tabControl.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
            this.m_tabControl.Controls.Add(this.m_tabPageGeneral);
            this.m_tabControl.Controls.Add(this.m_tabPageStatus);
            this.m_tabControl.Controls.Add(this.m_tabPageCapabilities);
            this.m_tabControl.Controls.Add(this.m_tabPageConnections);
            this.m_tabControl.Controls.Add(this.m_tabPageSnapshot);
            this.m_tabControl.Controls.Add(this.m_tabPageDevicePhoto);

            this.m_tabControl.Location = new System.Drawing.Point(8, 8);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            this.m_tabControl.Size = new System.Drawing.Size(430, 432);
            this.m_tabControl.TabIndex = 0;
            this.m_tabControl.SelectedIndexChanged += this.m_tabControl_SelectedIndexChanged;

            // tabPageGeneral
            this.m_tabPageGeneral.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.m_tabPageGeneral.Controls.Add(this.m_listViewGeneral);
            this.m_tabPageGeneral.Location = new System.Drawing.Point(4, 25);
            this.m_tabPageGeneral.Name = "m_tabPageGeneral";
            this.m_tabPageGeneral.Size = new System.Drawing.Size(422, 403);
            this.m_tabPageGeneral.TabIndex = 0;
            this.m_tabPageGeneral.Tag = "General";
            this.m_tabPageGeneral.Text = "General";

            // listViewGeneral
            this.m_listViewGeneral.Dock = DockStyle.Fill;
            this.m_listViewGeneral.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.m_listViewGeneral.FullRowSelect = true;
            this.m_listViewGeneral.Location = new System.Drawing.Point(8, 8);
            this.m_listViewGeneral.MultiSelect = false;
            this.m_listViewGeneral.Name = "m_listViewGeneral";
            this.m_listViewGeneral.OwnerDraw = true;
            this.m_listViewGeneral.Size = new System.Drawing.Size(406, 389);
            this.m_listViewGeneral.TabIndex = 0;
            this.m_listViewGeneral.UseCompatibleStateImageBehavior = false;
            this.m_listViewGeneral.MouseDown += this.m_listViewGeneral_MouseDown;

            // tabPageStatus
            this.m_tabPageStatus.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.m_tabPageStatus.Controls.Add(this.m_listViewStatus);
            this.m_tabPageStatus.Location = new System.Drawing.Point(4, 25);
            this.m_tabPageStatus.Name = "m_tabPageStatus";
            this.m_tabPageStatus.Size = new System.Drawing.Size(422, 403);
            this.m_tabPageStatus.TabIndex = 1;
            this.m_tabPageStatus.Tag = "Status";
            this.m_tabPageStatus.Text = "Status";

            // listViewStatus
            this.m_listViewStatus.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
            this.m_listViewStatus.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.m_listViewStatus.FullRowSelect = true;
            this.m_listViewStatus.HideSelection = false;
            this.m_listViewStatus.Location = new System.Drawing.Point(8, 8);
            this.m_listViewStatus.MultiSelect = false;
            this.m_listViewStatus.Name = "m_listViewStatus";
            this.m_listViewStatus.OwnerDraw = true;
            this.m_listViewStatus.Size = new System.Drawing.Size(406, 343);
            this.m_listViewStatus.TabIndex = 0;
            this.m_listViewStatus.UseCompatibleStateImageBehavior = false;
            this.m_listViewStatus.View = System.Windows.Forms.View.Details;

            // tabPageCapabilities   
            this.m_tabPageCapabilities.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.m_tabPageCapabilities.Location = new System.Drawing.Point(4, 25);
            this.m_tabPageCapabilities.Name = "m_tabPageCapabilities";
            this.m_tabPageCapabilities.Size = new System.Drawing.Size(422, 403);
            this.m_tabPageCapabilities.TabIndex = 2;
            this.m_tabPageCapabilities.Tag = "Capabilities";
            this.m_tabPageCapabilities.Text = "Capabilities";

            // tabPageConnections
            this.m_tabPageConnections.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.m_tabPageConnections.Controls.Add(this.m_listViewConnections);
            this.m_tabPageConnections.Location = new System.Drawing.Point(4, 25);
            this.m_tabPageConnections.Name = "m_tabPageConnections";
            this.m_tabPageConnections.Size = new System.Drawing.Size(192, 71);
            this.m_tabPageConnections.TabIndex = 3;
            this.m_tabPageConnections.Tag = "Connections";
            this.m_tabPageConnections.Text = "Connections";

            // listViewConnections
            this.m_listViewConnections.Dock = DockStyle.Fill;
            this.m_listViewConnections.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.m_listViewConnections.FullRowSelect = true;
            this.m_listViewConnections.Location = new System.Drawing.Point(8, 8);
            this.m_listViewConnections.MultiSelect = false;
            this.m_listViewConnections.Name = "m_listViewConnections";
            this.m_listViewConnections.OwnerDraw = true;
            this.m_listViewConnections.Size = new System.Drawing.Size(176, 57);
            this.m_listViewConnections.TabIndex = 0;
            this.m_listViewConnections.UseCompatibleStateImageBehavior = false;
            this.m_listViewConnections.DoubleClick += this.m_listViewConnections_DoubleClick;

            // tabPageSnapshot
            this.m_tabPageSnapshot.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.m_tabPageSnapshot.Location = new System.Drawing.Point(4, 25);
            this.m_tabPageSnapshot.Name = "m_tabPageSnapshot";
            this.m_tabPageSnapshot.Size = new System.Drawing.Size(422, 403);
            this.m_tabPageSnapshot.TabIndex = 4;
            this.m_tabPageSnapshot.Tag = "LiveVideo";
            this.m_tabPageSnapshot.Text = "Live video";

            // pictureBoxDevicePhoto
            this.m_pictureBoxDevicePhoto.Dock = DockStyle.Fill;
            this.m_pictureBoxDevicePhoto.Location = new System.Drawing.Point(6, 10);
            this.m_pictureBoxDevicePhoto.Name = "m_pictureBoxDevicePhoto";
            this.m_pictureBoxDevicePhoto.Size = new System.Drawing.Size(369, 203);
            this.m_pictureBoxDevicePhoto.TabIndex = 0;
            this.m_pictureBoxDevicePhoto.TabStop = false;
            this.m_pictureBoxDevicePhoto.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;

            // tabPageDevicePhoto
            this.m_tabPageDevicePhoto.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.m_tabPageDevicePhoto.Location = new System.Drawing.Point(4, 25);
            this.m_tabPageDevicePhoto.Name = "m_tabPageDevicePhoto";
            this.m_tabPageDevicePhoto.Size = new System.Drawing.Size(422, 403);
            this.m_tabPageDevicePhoto.TabIndex = 5;
            this.m_tabPageDevicePhoto.Tag = "DevicePhoto";
            this.m_tabPageDevicePhoto.Text = "Device photo";
            this.m_tabPageDevicePhoto.Controls.Add(this.m_pictureBoxDevicePhoto);

            // DeviceInfoDialog
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Window;
            ClientSize = new System.Drawing.Size(446, 478);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_buttonCopy);
            this.Controls.Add(this.m_tabControl);
            this.Icon = IconManager.GetIcon("info");
            this.MinimizeBox = false;
            this.Name = "DeviceInfoDialog";
            this.Load += this.DeviceInfoDialog_Load;
            this.SizeChanged += this.DeviceInfoDialog_SizeChanged;
            this.m_tabControl.ResumeLayout(false);
            this.m_tabPageGeneral.ResumeLayout(false);
            this.m_tabPageStatus.ResumeLayout(false);
            this.m_tabPageConnections.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Builds the expert-only Database tab: a one-column table with the system config ID label
        /// on top and a read-only text box below, which LoadTabDatabase fills. Its Tag "Database"
        /// is what the Copy button and the tab switch handler look for.
        /// </summary>
        private void CreateTabDatabase()
        {
            this.m_tabPageDatabase = new System.Windows.Forms.TabPage();
            this.m_labelDatabaseID = new System.Windows.Forms.Label();
            this.m_richTextBoxDatabase = new System.Windows.Forms.RichTextBox();

            this.m_tabPageDatabase.SuspendLayout();

            // Tab order follows the order of Add calls, so this tab comes after the designer tabs.
            this.m_tabControl.Controls.Add(this.m_tabPageDatabase);

            var tableLayout = new TableLayoutPanel();
            tableLayout.Dock = DockStyle.Fill;
            this.m_tabPageDatabase.Controls.Add(tableLayout);

            //m_tabPageDatabase
            this.m_tabPageDatabase.Location = new System.Drawing.Point(4, 22);
            this.m_tabPageDatabase.Name = "m_tabPageDatabase";
            this.m_tabPageDatabase.Size = new System.Drawing.Size(416, 406);
            this.m_tabPageDatabase.TabIndex = 6;
            this.m_tabPageDatabase.Tag = "Database";
            this.m_tabPageDatabase.Text = "Database";
            this.m_tabPageDatabase.BackColor = System.Drawing.Color.White;

            //tableLayoutPanelTabX
            tableLayout.SuspendLayout();
            // One column at 100 percent, two auto-sized rows: label in row 0, text box in row 1.
            tableLayout.ColumnCount = 1;
            tableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayout.Controls.Add(this.m_labelDatabaseID, 0, 0);
            tableLayout.Controls.Add(this.m_richTextBoxDatabase, 0, 1);

            tableLayout.Location = new System.Drawing.Point(7, 8);
            tableLayout.Name = "m_tableLayoutPanelTabX";
            tableLayout.RowCount = 2;
            tableLayout.RowStyles.Add(new RowStyle());
            tableLayout.RowStyles.Add(new RowStyle());
            tableLayout.Size = new System.Drawing.Size(539, 254);
            tableLayout.TabIndex = 0;

            //m_labelDatabaseID
            this.m_labelDatabaseID.Location = new System.Drawing.Point(8, 8);
            this.m_labelDatabaseID.AutoSize = true;

            //m_richTextBoxDatabase
            this.m_richTextBoxDatabase.Dock = DockStyle.Fill;
            this.m_richTextBoxDatabase.BackColor = System.Drawing.Color.White;
            this.m_richTextBoxDatabase.Location = new System.Drawing.Point(8, 20);
            this.m_richTextBoxDatabase.Name = "m_richTextBoxDatabase";
            this.m_richTextBoxDatabase.ReadOnly = true;
            this.m_richTextBoxDatabase.TabIndex = 0;
            this.m_richTextBoxDatabase.ScrollBars = RichTextBoxScrollBars.Both;
            // No wrapping and both scroll bars, so long XML lines stay on one line and can be
            // scrolled.
            this.m_richTextBoxDatabase.WordWrap = false;

            tableLayout.ResumeLayout(false);
            tableLayout.PerformLayout();
            this.m_tabPageDatabase.ResumeLayout(false);
        }

        /// <summary>
        /// Builds the expert-only "NetworkScan" tab. For a CBS device, when the root system config
        /// is a CBS database, it lists the remote device info fetched by MAC address; otherwise it
        /// shows the device's raw XML details, reformatted for reading.
        /// </summary>
        private void CreateTabNetworkScan()
        {
            // Get config info from database for CBS device
            RemoteDeviceInfo dbRemoteDeviceInfo = null;
            // Both conditions are needed: the device must be a CBS device and the root config must
            // be of CBS type, because the cast to SystemConfigCBS depends on the second.
            if (m_device != null && m_device.IsCBSDevice &&
                SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS)
            {
                dbRemoteDeviceInfo = ((SystemConfigCBS)SystemConfigCollection.RootSystemConfig).GetDeviceInfo(m_device.MacAddress);
            }

            this.m_tabPageNetworkScan = new System.Windows.Forms.TabPage();
            this.m_richTextBoxNetworkScan = new System.Windows.Forms.RichTextBox();

            this.m_tabPageNetworkScan.SuspendLayout();

            this.m_tabControl.Controls.Add(this.m_tabPageNetworkScan);

            //m_tabPageNetworkScan
            this.m_tabPageNetworkScan.Controls.Add(this.m_richTextBoxNetworkScan);
            this.m_tabPageNetworkScan.Location = new System.Drawing.Point(4, 22);
            this.m_tabPageNetworkScan.Name = "m_tabPageNetworkScan";
            this.m_tabPageNetworkScan.Size = new System.Drawing.Size(416, 406);
            this.m_tabPageNetworkScan.TabIndex = 7;
            this.m_tabPageNetworkScan.Tag = "NetworkScan";
            // Only the visible title changes with the source; the Tag stays "NetworkScan", so the
            // Copy button works for both.
            this.m_tabPageNetworkScan.Text = (dbRemoteDeviceInfo != null) ? "CBS device info" : "Network scan";
            this.m_tabPageNetworkScan.BackColor = System.Drawing.Color.White;

            //m_richTextBoxNetworkScan
            this.m_richTextBoxNetworkScan.Dock = DockStyle.Fill;
            this.m_richTextBoxNetworkScan.BackColor = System.Drawing.Color.White;
            this.m_richTextBoxNetworkScan.Location = new System.Drawing.Point(8, 8);
            this.m_richTextBoxNetworkScan.Name = "m_richTextBoxNetworkScan";
            this.m_richTextBoxNetworkScan.ReadOnly = true;
            this.m_richTextBoxNetworkScan.TabIndex = 0;
            this.m_richTextBoxNetworkScan.ScrollBars = RichTextBoxScrollBars.Both;
            this.m_richTextBoxNetworkScan.WordWrap = false;

            // Each line is a label and a value separated by tabs, so they line up in the text box
            // and in the copied text.
            if (dbRemoteDeviceInfo != null)
            {
                var sb = new StringBuilder();
                sb.Append("\n");
                sb.Append(string.Format("Mac address\t\t{0}\n", dbRemoteDeviceInfo.MacAddress));
                sb.Append(string.Format("Connected\t\t{0}\n", dbRemoteDeviceInfo.Connected));
                sb.Append(string.Format("Friendly name\t\t{0}\n", dbRemoteDeviceInfo.FriendlyName));
                sb.Append(string.Format("Type\t\t\t{0}\n", dbRemoteDeviceInfo.DeviceType));
                sb.Append(string.Format("Sub type\t\t\t{0}\n", dbRemoteDeviceInfo.SubType));
                sb.Append(string.Format("Remote connect status\t{0}\n", dbRemoteDeviceInfo.RemoteConnectStatus));
                sb.Append(string.Format("Group id\t\t\t{0}\n", dbRemoteDeviceInfo.GroupId));
                // A missing line count is shown as 0.
                sb.Append(string.Format("Num lines\t\t{0}\n", dbRemoteDeviceInfo.NumLines.HasValue ? dbRemoteDeviceInfo.NumLines.Value : 0));
                this.m_richTextBoxNetworkScan.Text = sb.ToString();
            }
            else if (m_device != null && m_device.XmlDeviceDetails != null && !string.IsNullOrEmpty(m_device.XmlDeviceDetails.RawXmlString))
            {
                var cs = m_device.XmlDeviceDetails.RawXmlString;
                // For this class the raw string is split at commas into lines. Example: "a,b,c"
                // becomes "a,\nb,\nc".
                if (m_device.DeviceClassType == DeviceClassType.DivarAN3k5k)
                {
                    this.m_richTextBoxNetworkScan.Text = m_device.XmlDeviceDetails.RawXmlString.Replace(",", ",\n");
                }
                else
                {
                    // Other classes get the XML parsed and written back indented; if parsing fails
                    // the exception is swallowed and the box stays empty.
                    try
                    {
                        var xd = new XmlDocument();
                        xd.LoadXml(cs);

                        StringWriter sw = new StringWriter();
                        XmlTextWriter xtw = new XmlTextWriter(sw);
                        xtw.Formatting = Formatting.Indented;
                        xd.Save(xtw);
                        xtw.Close();
                        this.m_richTextBoxNetworkScan.Text = sw.ToString();
                    }
                    catch { }
                }
            }

            this.m_tabPageNetworkScan.ResumeLayout(false);
        }

        /// <summary>
        /// Adds the Device Tags tab listing the name/value tags of this device's entry in the
        /// system config. With no config, no matching device or no tags, no tab is created and
        /// m_tabPageDbDeviceTags stays null.
        /// </summary>
        private void CreateTabDbDeviceTags()
        {
            if (m_systemConfig == null)
            {
                return;
            }

            // Also sets the database label when the Database tab exists, the same as
            // LoadTabDatabase does.
            if (this.m_labelDatabaseID != null)
            {
                this.m_labelDatabaseID.Text = m_systemConfig.ID;
            }

            // The device is matched by URL ID inside the config's device collection.
            var device = m_systemConfig.SCDeviceCollection.GetDeviceByUrlID(m_device.URL.ID);
            if (device == null)
            {
                return;
            }

            IEnumerable<KeyValuePair<string, string>> tags = device.Tags;
            // Count() walks the sequence; an empty tag set leaves the dialog without this tab.
            if (tags == null || (tags.Count() == 0))
            {
                return;
            }

            this.m_tabPageDbDeviceTags = new System.Windows.Forms.TabPage();
            this.m_tabPageDbDeviceTags.SuspendLayout();

            this.m_tabControl.Controls.Add(this.m_tabPageDbDeviceTags);

            //m_listViewDbDeviceTags
            m_listViewDbDeviceTags = new IxdalinCustomListView();
            this.m_tabPageDbDeviceTags.Controls.Add(this.m_listViewDbDeviceTags);

            //m_tabPageDbDeviceAuxData
            this.m_tabPageDbDeviceTags.Location = new System.Drawing.Point(4, 22);
            this.m_tabPageDbDeviceTags.Name = "m_tabPageDbDeviceAuxData";
            this.m_tabPageDbDeviceTags.Size = new System.Drawing.Size(416, 406);
            this.m_tabPageDbDeviceTags.TabIndex = 8;
            this.m_tabPageDbDeviceTags.Tag = "DbDeviceAuxData";
            this.m_tabPageDbDeviceTags.Text = tr("Device Tags");
            this.m_tabPageDbDeviceTags.BackColor = System.Drawing.Color.White;

            //m_listViewDbDeviceAuxData
            this.m_listViewDbDeviceTags.Dock = DockStyle.Fill;
            this.m_listViewDbDeviceTags.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.m_listViewDbDeviceTags.FullRowSelect = true;
            this.m_listViewDbDeviceTags.HideSelection = false;
            this.m_listViewDbDeviceTags.Location = new System.Drawing.Point(8, 8);
            this.m_listViewDbDeviceTags.MultiSelect = false;
            this.m_listViewDbDeviceTags.Name = "m_listViewDbDeviceAuxData";
            this.m_listViewDbDeviceTags.OwnerDraw = true;
            this.m_listViewDbDeviceTags.TabIndex = 0;
            this.m_listViewDbDeviceTags.UseCompatibleStateImageBehavior = false;
            this.m_listViewDbDeviceTags.View = System.Windows.Forms.View.Details;
            this.m_listViewDbDeviceTags.Columns.Add(tr("Name"), 190, HorizontalAlignment.Left);
            // A width of -2 is the WinForms value that sizes the column to its header and, as the
            // last column, stretches it over the remaining width.
            this.m_listViewDbDeviceTags.Columns.Add(tr("Value"), -2, HorizontalAlignment.Left);

            foreach (var tag in tags)
            {
                // One row per tag, key as name and value as value, in the order the tags are
                // enumerated.
                m_listViewDbDeviceTags.Items.Add(CreateListViewItem(tag.Key, tag.Value));
            }

            this.m_tabPageDbDeviceTags.ResumeLayout(false);
        }

        /// <summary>
        /// Adds a tab with the device's ONVIF GetServices answer as a tree, or the GetCapabilities
        /// answer when there is no GetServices answer. The tab caption and Tag tell which one was
        /// used.
        /// </summary>
        private void CreateTabOnvifServiceCapabilities()
        {
            // ONVIF
            var tabPageOnvifServiceCapabilities = new TabPage();
            tabPageOnvifServiceCapabilities.SuspendLayout();

            // TreeList View
            m_treeListViewOnvifServiceCapabilities = new DBTreeListView(true, true);
            m_treeListViewOnvifServiceCapabilities.BeginInit();
            m_treeListViewOnvifServiceCapabilities.Dock = DockStyle.Fill;
            m_treeListViewOnvifServiceCapabilities.Location = new Point(4, 4);
            m_treeListViewOnvifServiceCapabilities.Size = new Size(438, 280);
            m_treeListViewOnvifServiceCapabilities.Name = "m_onvifServiceCapabilities";
            m_treeListViewOnvifServiceCapabilities.TabIndex = 0;
            m_treeListViewOnvifServiceCapabilities.ImageList = m_imageList16x16;
            m_treeListViewOnvifServiceCapabilities.DragDropEnabled = false;
            // Adding the tree to the Capabilities page here and to its own page further down moves
            // it, because a WinForms control has only one parent; it ends up on the new tab.
            m_tabPageCapabilities.Controls.Add(m_treeListViewOnvifServiceCapabilities);

            m_treeListViewOnvifServiceCapabilities.AddColumnHead(tr("Name"), 45, false, true);
            m_treeListViewOnvifServiceCapabilities.AddColumnHead(tr("Value"), 50, false, false);

            m_treeListViewOnvifServiceCapabilities.EndInit();

            // Tab text & caption
            var tabCaption = "Onvif ";
            // GetServices is tried first; only when it yields nothing does the code try
            // GetCapabilities.
            XmlNode capNode = m_device.OnvifDeviceClass.GetServiceOperationNode("Device/GetServices", false, true);
            if (capNode == null)
            {
                capNode = m_device.OnvifDeviceClass.GetServiceOperationNode("onvif:/Device/GetCapabilities", true, true);
                if (capNode != null)
                {
                    tabCaption += "Capabilities";
                }
            }
            else
            {
                tabCaption += "Services";
            }

            // With neither answer the tab still appears, titled "Onvif " and with an empty tree.
            if (capNode != null)
            {
                addOnvifCaps(m_treeListViewOnvifServiceCapabilities, null, capNode);
            }

            // The Tag matches no case in the Copy or timer switches, so the Copy button is hidden
            // on this tab.
            tabPageOnvifServiceCapabilities.Tag = tabCaption;
            tabPageOnvifServiceCapabilities.Text = tabCaption;

            tabPageOnvifServiceCapabilities.Controls.Add(m_treeListViewOnvifServiceCapabilities);
            tabPageOnvifServiceCapabilities.ResumeLayout();
            m_tabControl.Controls.Add(tabPageOnvifServiceCapabilities);
        }

        /// <summary>
        /// Adds a tab showing the TopicSet parts of the device's ONVIF GetEventProperties answer as
        /// a tree.
        /// </summary>
        private void CreateTabOnvifEvents()
        {
            // ONVIF
            var tabPageOnvifEvents = new TabPage();
            tabPageOnvifEvents.SuspendLayout();
            tabPageOnvifEvents.Tag = "Onvif Events";
            tabPageOnvifEvents.Text = "Onvif Events";

            // TreeList View
            m_treeListViewOnvifEvents = new DBTreeListView(true, true);
            m_treeListViewOnvifEvents.BeginInit();
            m_treeListViewOnvifEvents.Dock = DockStyle.Fill;
            m_treeListViewOnvifEvents.Location = new Point(4, 4);
            m_treeListViewOnvifEvents.Size = new Size(438, 280);
            m_treeListViewOnvifEvents.Name = "m_onvifServiceCapabilities";
            m_treeListViewOnvifEvents.TabIndex = 0;
            m_treeListViewOnvifEvents.ImageList = m_imageList16x16;
            m_treeListViewOnvifEvents.DragDropEnabled = false;
            // Moved onto its own page further down, as with the service capabilities tree.
            m_tabPageCapabilities.Controls.Add(m_treeListViewOnvifEvents);

            m_treeListViewOnvifEvents.AddColumnHead(tr("Name"), 250);
            m_treeListViewOnvifEvents.AddColumnHead(tr("Value"), 350);

            m_treeListViewOnvifEvents.EndInit();

            // GetEventProperties
            XmlNode propNode = m_device.OnvifDeviceClass.GetServiceOperationNode("Events/GetEventProperties", false, true);
            if (propNode != null)
            {
                // Only TopicSet children are shown; all other children of the answer are skipped.
                foreach (XmlNode node in propNode.ChildNodes)
                {
                    if (node.LocalName == "TopicSet")
                    {
                        addOnvifCaps(m_treeListViewOnvifEvents, null, node);
                    }
                }
            }

            tabPageOnvifEvents.Controls.Add(m_treeListViewOnvifEvents);
            tabPageOnvifEvents.ResumeLayout();
            m_tabControl.Controls.Add(tabPageOnvifEvents);
        }

        /// <summary>
        /// Turns an XML node into tree nodes, recursing into children. A SimpleItemDescription
        /// becomes a leaf with its Name and Type attributes; an attribute, or an element whose only
        /// child is text, becomes a leaf with its local name and text; anything else becomes an
        /// expanded branch with its child nodes first, then its attributes. Example: &lt;a
        /// x="1"&gt;&lt;b&gt;2&lt;/b&gt;&lt;/a&gt; gives branch "a" with leaf "b" = "2" followed by
        /// leaf "x" = "1".
        /// </summary>
        private void addOnvifCaps(DBTreeListView treeListView, DBTreeListViewNode outNode, XmlNode xmlNode)
        {
            if (xmlNode.LocalName == "SimpleItemDescription")
            {
                var nameAttr = xmlNode.Attributes["Name"];
                var typeAttr = xmlNode.Attributes["Type"];
                // A description missing either attribute adds nothing.
                if (nameAttr != null && typeAttr != null)
                {
                    treeListView.AddNode(outNode, CreateTreeListViewNode(nameAttr.Value, typeAttr.Value));
                }
            }
            else if (xmlNode.NodeType == XmlNodeType.Attribute ||
                (xmlNode.NodeType == XmlNodeType.Element &&
                xmlNode.ChildNodes.Count == 1 &&
                xmlNode.FirstChild.NodeType == XmlNodeType.Text))
            {
                treeListView.AddNode(outNode, CreateTreeListViewNode(xmlNode.LocalName, xmlNode.InnerText));
            }
            else
            {
                var newNode = CreateTreeListViewNode(xmlNode.LocalName, "");
                treeListView.AddNode(outNode, newNode);

                foreach (XmlNode curNode in xmlNode.ChildNodes)
                {
                    addOnvifCaps(treeListView, newNode, curNode);
                }

                foreach (XmlAttribute curNodeAttr in xmlNode.Attributes)
                {
                    // Namespace declarations, both xmlns="..." and xmlns:p="...", are left out, so
                    // only data attributes appear.
                    if (curNodeAttr.Prefix != "xmlns" && curNodeAttr.LocalName != "xmlns")
                    {
                        addOnvifCaps(treeListView, newNode, curNodeAttr);
                    }
                }

                newNode.Expand();
            }
        }

        /// <summary>
        /// Shows a number in hex, as formatted by IntTools.ConvertToHexString, followed by its
        /// decimal value. Example: 255 gives the hex text followed by "  (255)".
        /// </summary>
        private void AddItem(ListView.ListViewItemCollection items, string name, uint value)
        {
            items.Add(CreateListViewItem(name, IntTools.ConvertToHexString(value, 2, true) + "  (" + value.ToString() + ")"));
        }

        /// <summary>
        /// Fills the General list in sections: General, Hardware, Network, optional sub components,
        /// Authentication, Security, and the optional Cluster, ONVIF, iSCSI and recording parts.
        /// Section headers are gray rows with an empty value. A few rows start empty and are filled
        /// later by answers: device owner, commercial type number, min. firmware version and crypto
        /// coprocessor version.
        /// </summary>
        private void LoadTabGeneral()
        {
            m_listViewGeneral.View = System.Windows.Forms.View.Details;
            m_listViewGeneral.AllowColumnReorder = true;
            m_listViewGeneral.Columns.Add(tr("Name"), 300, HorizontalAlignment.Left);
            m_listViewGeneral.Columns.Add(tr("Value"), 800, HorizontalAlignment.Left);

            // The columns are added first, so even without a device the list has its header.
            if (m_device == null)
            {
                return;
            }

            ListViewItem itemSubComponents = null;

            //
            // General
            //
            var itemGeneralHeader = CreateListViewItem(tr("General"), "", IxdalinColors.IxdalinGray10);
            itemGeneralHeader.Name = "HeaderGeneral";
            m_listViewGeneral.Items.Add(itemGeneralHeader);

            m_listViewGeneral.Items.Add(CreateListViewItem(tr("Name"), m_device.Name));

            // Only ONVIF devices report a manufacturer here.
            switch (m_device.DeviceClassType)
            {
                case DeviceClassType.Onvif:
                    m_listViewGeneral.Items.Add(CreateListViewItem(tr("Manufacturer"), m_device.OnvifDeviceClass.Manufacturer));
                    break;
            }

            // Device owner
            if (m_whoIs)
            {
                // Kept in a field so OnResponse can write the lookup answer into it.
                m_deviceOwner = m_listViewGeneral.Items.Add(
                    CreateListViewItem("Device owner:", "")
                );
            }

            m_listViewGeneral.Items.Add(CreateListViewItem(tr("Type"), m_device.TypeStringOEM));

            // Expert mode shows the internal type enum as eight hex digits. Example: a value of
            // 0x1A is shown as "0x0000001A".
            if (Settings.Settings.ExpertMode)
            {
                // Write internal type enum as hex
                m_listViewGeneral.Items.Add(CreateListViewItem(
                    "Type internal (enum)",
                    string.Format("0x{0:X8}", (UInt32)m_device.TypeInfo.DeviceType)));

                // Write device type ID, if it's not a JSON device type
                if (m_device.TypeInfo.TypeScheme != TypeSchemeEn.RcppDeviceIDjson)
                {
                    // Four hex digits, e.g. 0x12 shows as "0x0012"; left out for the JSON type
                    // scheme.
                    m_listViewGeneral.Items.Add(CreateListViewItem(
                    "Type ID",
                    string.Format("0x{0:X4}", m_device.TypeInfo.ID)));
                }
            }

            if (m_device.RcppDeviceClass != null)
            {
                // The row is created empty and registered in m_listViewItemByOpCode, so the Load
                // handler reads DEV_SETTINGS_COMMERCIAL_RESPONSE and ValueChanged fills in the
                // text.
                if (RcppUtil.IsDeviceFirmwareVersion(m_device, ">=", 1536))
                {
                    itemSubComponents = m_listViewGeneral.Items.Add(
                        CreateListViewItem(tr("Commercial type number"), ""));

                    m_listViewItemByOpCode.Add(
                        OpcModEn.DEV_SETTINGS_COMMERCIAL_RESPONSE,
                        new ValueToLoadInfo(itemSubComponents)
                    );
                }
                m_listViewGeneral.Items.Add(CreateListViewItem(tr("HW version"), m_device.HWVersion));

                // Created empty; ValueChanged fills it from the SW_PRODUCT_STRING answer and
                // creates the row itself, at the end of the list, if this branch did not.
                if (m_device.SWVersionInt >= 1536)
                {
                    m_minFWVersion = m_listViewGeneral.Items.Add(CreateListViewItem(tr("Min. firmware version"), ""));
                }

                // A non-empty readable version is appended in parentheses. Example: SWVersion "X"
                // with SWVersionHR "Y" shows "X (Y)".
                var fwVersionSuffix = m_device.RcppDeviceClass.SWVersionHR;
                if (fwVersionSuffix.Length > 0)
                {
                    fwVersionSuffix = " (" + fwVersionSuffix + ")";
                }

                m_fwVersion = m_listViewGeneral.Items.Add(CreateListViewItem(tr("FW version"), m_device.SWVersion + fwVersionSuffix));

                // Serial number and device GUID each need a minimum firmware version, checked
                // through RcppUtil.
                if (RcppUtil.IsDeviceFirmwareVersion(m_device, ">=", 1104))
                {
                    m_listViewGeneral.Items.Add(CreateListViewItem(
                        tr("Serial number"),
                        m_device.SerialNumber));
                }

                if (RcppUtil.IsDeviceFirmwareVersion(m_device, ">=", 1360))
                {
                    m_listViewGeneral.Items.Add(CreateListViewItem(
                        tr("Device GUID"),
                        m_device.GUID));
                }
            }
            else if (m_device.OnvifDeviceClass != null)
            {
                // ONVIF devices show their hardware ID, firmware version and serial number under
                // different labels from RCPP devices.
                m_listViewGeneral.Items.Add(CreateListViewItem(tr("Hardware ID"), m_device.HWVersion));
                m_listViewGeneral.Items.Add(CreateListViewItem(tr("Firmware version"), m_device.SWVersion));
                m_listViewGeneral.Items.Add(CreateListViewItem(tr("Serial number"), m_device.SerialNumber));
            }
            else if (m_device is DivarDevice || m_device is DivarAN3k5kDevice)
            {
                // Divar families show only their firmware version here.
                itemSubComponents = m_listViewGeneral.Items.Add(CreateListViewItem(tr("Firmware version"), m_device.SWVersion));
            }
            else if (m_device is IscsiDevice)
            {
                // iSCSI devices show firmware version and serial number.
                itemSubComponents = m_listViewGeneral.Items.Add(CreateListViewItem(tr("FW version"), m_device.SWVersion));
                m_listViewGeneral.Items.Add(
                    CreateListViewItem(tr("Serial number"), m_device.SerialNumber));

            }

            //
            // Hardware
            //
            var itemHardwareHeader = CreateListViewItem(tr("Hardware"), "", IxdalinColors.IxdalinGray10);
            itemHardwareHeader.Name = "HeaderHardware";
            m_listViewGeneral.Items.Add(itemHardwareHeader);

            if (m_device.RcppDeviceClass != null)
            {
                // Hardware details come only from RCPP devices; other classes get an empty
                // Hardware section.
                m_listViewGeneral.Items.Add(CreateListViewItem(tr("Platform"), m_device.TypeInfo.PlatformGuiString));

                if (Settings.Settings.ExpertMode)
                {
                    // Write device class only for JSON devices
                    if (m_device.TypeInfo.TypeScheme == TypeSchemeEn.RcppDeviceIDjson)
                    {
                        m_listViewGeneral.Items.Add(
                            CreateListViewItem("Device class", m_device.TypeInfo.DeviceClass.ToString())
                        );
                    }

                    // Write project code name, but only if it's not empty
                    if (!string.IsNullOrEmpty(m_device.TypeInfo.ProjectCodeName))
                    {
                        m_listViewGeneral.Items.Add(
                            CreateListViewItem("Project code name", m_device.TypeInfo.ProjectCodeName)
                        );
                    }

                    // Maps the platform string to a SoC name; a platform not listed gives no row.
                    string socName = "";
                    switch (m_device.TypeInfo.PlatformGuiString)
                    {
                        case "CPP14.1":
                        case "CPP14.2":
                        case "CPP14.2.SMARC":
                            socName = "CV22";
                            break;
                        case "CPP14.3":
                            socName = "CV25";
                            break;
                        case "CPP15":
                            socName = "CV5";
                            break;
                        case "CPP16":
                            socName = "CV72";
                            break;
                    }

                    if (!string.IsNullOrEmpty(socName))
                    {
                        m_listViewGeneral.Items.Add(CreateListViewItem("SoC", socName));
                    }
                }

                // An eight-character hardware version yields a hardware ID made from its
                // characters at index 4 and 5. Example: "AABBCCDD" shows "0xCC".
                if (m_device.HWVersion.Length == 8)
                {
                    m_listViewGeneral.Items.Add(
                        CreateListViewItem(
                            tr("Hardware ID"),
                            $"0x{m_device.HWVersion.Substring(4, 2)}"
                        ));
                }

                // For the storage manager family the submodel comes from the cached
                // PRODUCT_VARIANT_ID value (firmware check permitting), else from the XML details;
                // without either, no row.
                if (m_device.IsStorageManagerFamily)
                {
                    // variant id for DSA 
                    string hwVariantId = "";
                    if (RcppUtil.IsDeviceFirmwareVersion(m_device, ">=", 768))
                    {
                        RcpPlusValue rcppValue = m_device.GetDeviceValue(OpcModEn.PRODUCT_VARIANT_ID);
                        if (rcppValue != null)
                        {
                            // Byte 0 as two hex digits, e.g. 5 shows as "0x05".
                            hwVariantId = $"0x{rcppValue.GetByte(0):X2}";
                        }
                    }

                    // XML is used for VMAXe and E series devices
                    if (hwVariantId.Length == 0 && m_device.XmlDeviceDetails != null)
                    {
                        hwVariantId = IntTools.ConvertToHexString(m_device.XmlDeviceDetails.VariantID, 2, true);
                    }

                    if (hwVariantId.Length > 0)
                    {
                        m_listViewGeneral.Items.Add(CreateListViewItem(
                            tr("Submodel type"),
                            hwVariantId
                        ));
                    }
                }
                else
                {
                    // Other RCPP devices show product ID, variant ID and BiCom frontend family
                    // from the cached product ID block, as three 32-bit values at byte offsets 0,
                    // 4 and 8.
                    RcpPlusValue raw = m_device.GetDeviceValue(OpcModEn.DEV_DETAILS_PRODUCT_ID);
                    if (raw != null)
                    {
                        byte[] values = raw.GetByteArray(0);
                        // Fewer than 12 bytes would not hold all three values, so no row is added.
                        if (values != null && values.Length >= 12)
                        {
                            AddItem(m_listViewGeneral.Items, tr("Product ID"), ConvertArray.ToUInt32(values, 0));
                            AddItem(m_listViewGeneral.Items, tr("Product variant ID"), ConvertArray.ToUInt32(values, 4));
                            AddItem(m_listViewGeneral.Items, tr("BiCom frontend family"), ConvertArray.ToUInt32(values, 8));
                        }
                    }
                    else
                    {
                        // Not for DSA
                        BiComDeviceProperties biComDeviceProps;
                        // Without a cached product ID block, the BiCom frontend family comes from
                        // the BiCom capabilities, e.g. 0x12 shows as "0x0012".
                        if (m_device.Capabilities.TryGetBiCom(out biComDeviceProps))
                        {
                            m_listViewGeneral.Items.Add(CreateListViewItem(
                                tr("BiCom frontend family"),
                                $"0x{biComDeviceProps.IntType:X4}"
                            ));
                        }
                    }
                }
            }

            //
            // Network
            //
            var itemNetworkHeader = CreateListViewItem(tr("Network"), "", IxdalinColors.IxdalinGray10);
            itemNetworkHeader.Name = "HeaderNetwork";
            m_listViewGeneral.Items.Add(itemNetworkHeader);

            // Address rows are always added, even when the value is empty.
            m_listViewGeneral.Items.Add(CreateListViewItem(tr("MAC address"), m_device.MacAddress));
            m_listViewGeneral.Items.Add(CreateListViewItem(tr("IPv4 address"), m_device.URL.IpAddressV4));
            m_listViewGeneral.Items.Add(CreateListViewItem(tr("IPv6 address"), m_device.URL.IpAddressV6));

            // iSCSI devices show no port rows.
            if (!(m_device is IscsiDevice))
            {
                if (m_device.Capabilities != null)
                {
                    // Ports are listed only when they differ from the standard 80 for HTTP and 443
                    // for HTTPS.
                    if (m_device.Capabilities.HTTPPort != 80)
                    {
                        m_listViewGeneral.Items.Add(CreateListViewItem(
                            tr("HTTP port"),
                            m_device.Capabilities.HTTPPort.ToString()));
                    }

                    if (m_device.Capabilities.HTTPSPort != 443)
                    {
                        m_listViewGeneral.Items.Add(CreateListViewItem(
                            tr("HTTPS port"),
                            m_device.Capabilities.HTTPSPort.ToString()));
                    }
                }

                // The RCPP port is listed only when it differs from 1756.
                if (m_device.RcppDeviceClass != null && m_device.XmlDeviceDetails != null && m_device.XmlDeviceDetails.RCPPort != 1756)
                {
                    m_listViewGeneral.Items.Add(CreateListViewItem(
                        tr("RCPP port"),
                        m_device.XmlDeviceDetails.RCPPort.ToString()));
                }
            }

            // Expert mode gets the full URL through UseUnsafe, which hands the string to the
            // callback that adds the row; other modes use the URL property.
            if (Settings.Settings.ExpertMode)
            {
                // URL includes password
                m_device.URL.UseUnsafe(url => m_listViewGeneral.Items.Add(
                    CreateListViewItem(tr("URL"), url)
                ));
            }
            else
            {
                // URL
                m_listViewGeneral.Items.Add(
                    CreateListViewItem(tr("URL"), m_device.URL.URL)
                );
            }

            // The URL ID is the key used elsewhere in the dialog to find this device in the system
            // config.
            m_listViewGeneral.Items.Add(
                CreateListViewItem(tr("URL ID"), m_device.URL.ID)
            );

            // Only the listed types get the BiCom sub components section.
            switch (m_device.Type)
            {
                case DeviceType.VideojetTc30xx:
                case DeviceType.VideojetTc80xx:
                case DeviceType.VideojetTc90xx:
                case DeviceType.VideojetTc9xx4k:
                case DeviceType.VideojetInteox7000xi:

                    BiComDeviceProperties biComDevice;
                    if (m_device.Capabilities.TryGetBiCom(out biComDevice))
                    {
                        // Set to false only for the four listed BiCom types on a VideojetTc9xx4k;
                        // every other combination shows the section.
                        var firmwareDetailsWithSubComps = true;

                        switch (biComDevice.Type)
                        {
                            case BiComDeviceType.BIC_DEVICE_ALARM_TRACE_VIP_10:
                            case BiComDeviceType.BIC_DEVICE_CLASS_6_VIP_10:
                            case BiComDeviceType.BIC_DEVICE_CLASS_8_VIP_10:
                            case BiComDeviceType.BIC_DEVICE_MEDIA_PORTAL_VIP_10:

                                if (m_device.TypeInfo.DeviceType == DeviceType.VideojetTc9xx4k)
                                {
                                    // These families are installed on Intox, but are not
                                    // visible in the Firmware > Details WebGUI on the device
                                    firmwareDetailsWithSubComps = false;
                                }

                                break;
                        }

                        if (firmwareDetailsWithSubComps)
                        {
                            var subCompItem = CreateListViewItem(tr("Sub components"), "", IxdalinColors.IxdalinGray10);
                            subCompItem.Name = "HeaderSubComponents";
                            m_listViewGeneral.Items.Add(subCompItem);

                            // Each row is labelled "IdString (0xFFFF)" with the family ID as four
                            // hex digits; family 888 is formatted by GetVersionString with 16 as
                            // second argument, all others with 10.
                            foreach (var subComponent in biComDevice.SubcomponentCollection.Subcomponents)
                            {
                                // Assumption: IDs 0 are artifacts and should be omitted; ID 787 is the real DF,
                                // which was already printed above as HW version...
                                if (subComponent.ID != 0 && subComponent.FamilyID != 787)
                                {
                                    string version = "";
                                    if (subComponent.FamilyID == 888) //SW version
                                    {
                                        version = BiComDeviceProperties.GetVersionString(subComponent.Version, 16);
                                    }
                                    else
                                    {
                                        version = BiComDeviceProperties.GetVersionString(subComponent.Version, 10);
                                    }
                                    m_listViewGeneral.Items.Add(
                                        CreateListViewItem(
                                            subComponent.IdString + " (" + string.Format("0x{0:X4}", subComponent.FamilyID) + ")",
                                            version
                                        )
                                    );
                                }
                            }
                        }
                    }

                    break;
            }

            //
            // Authentication
            //
            var itemAuthHeader = CreateListViewItem(tr("Authentication"), "", IxdalinColors.IxdalinGray10);
            itemAuthHeader.Name = "HeaderAuthentication";
            m_listViewGeneral.Items.Add(itemAuthHeader);

            // Client certificate, if used
            var clientCertificate = m_device.TLS.ClientCertificate?.FirstOrDefault();
            if (clientCertificate != null)
            {
                m_listViewGeneral.Items.Add(
                CreateListViewItem(
                    tr("Client certificate"),
                    clientCertificate.GetNameInfo(X509NameType.SimpleName, true))
                );
            }
            else
            {
                // User
                m_listViewGeneral.Items.Add(
                    CreateListViewItem(tr("User"), m_device.URL.Username)
                );

                // Password
                if (Settings.Settings.ExpertMode)
                {
                    // The password row exists only in expert mode, and the text is only reachable
                    // inside the UseUnsafe callback.
                    m_device.URL.SecurePassword.UseUnsafe(pwd => m_listViewGeneral.Items.Add(
                        CreateListViewItem(tr("Password"), pwd))
                    );
                }
            }

            //
            // Security
            //
            var itemSecurityHeader = CreateListViewItem(tr("Security"), "", IxdalinColors.IxdalinGray10);
            itemSecurityHeader.Name = "HeaderSecurity";
            m_listViewGeneral.Items.Add(itemSecurityHeader);

            // Trust level
            m_listViewGeneral.Items.Add(CreateListViewItem(tr("Trust level"), m_device.TrustLevel.ToString()));

            // The warning row appears only when CMSecurity returns text.
            var trustWarning = CMSecurity.GetTrustWarning(m_device);
            if (!string.IsNullOrEmpty(trustWarning))
            {
                m_listViewGeneral.Items.Add(CreateListViewItem(tr("Trust warning"), trustWarning));
            }

            // TLS version
            if (m_device.RcppDeviceClass != null &&
                m_device.RcppDeviceClass.Client != null)
            {
                // TLS version and cipher suite are read from the live communication client and
                // turned into text by the Cryptography helpers.
                m_listViewGeneral.Items.Add(CreateListViewItem(
                    tr("TLS protocol version"),
                    Cryptography.GetTlsVersion(m_device.RcppDeviceClass.Client.getInfo(
                        (int)CommunicationLibCommand.COMLIB_GET_NEGOTIATED_TLS_VERSION))));

                // TLS cipher suite
                m_listViewGeneral.Items.Add(CreateListViewItem(
                    tr("TLS cipher suite"),
                    Cryptography.GetCipherSuiteName(m_device.RcppDeviceClass.Client.getInfo(
                        (int)CommunicationLibCommand.COMLIB_GET_NEGOTIATED_CIPHER_SUITE))));
            }

            // Crypto coproc version
            if (m_device.SWVersionInt >= 1536)
            {
                // Created empty; the Load handler reads COPROC_IMG_VER_GET only when this field is
                // set, and ValueChanged writes the number.
                m_securityCoprocVersion = m_listViewGeneral.Items.Add(CreateListViewItem(tr("Crypto coprocessor version"), ""));
            }

            //
            // Cluster
            //
            if (m_device.RcppDeviceClass != null && m_device.RcppDeviceClass.ClusterID != 0)
            {
                // The Cluster section appears only for RCPP devices with a non-zero cluster ID.
                var itemClusterHeader = CreateListViewItem(tr("Cluster"), "", IxdalinColors.IxdalinGray10);
                itemClusterHeader.Name = "HeaderCluster";
                m_listViewGeneral.Items.Add(itemClusterHeader);

                m_listViewGeneral.Items.Add(CreateListViewItem(tr("Cluster ID"), m_device.RcppDeviceClass.ClusterID.ToString()));
                if (m_device.ClusterGroupSettings != null && m_device.ClusterGroupSettings.Items.Count > 0)
                {
                    // Numbering counts only non-null items, so labels run "Cluster device 1:",
                    // "Cluster device 2:" with no gaps.
                    int iCount = 1;
                    foreach (ClusterGroupSettingsItem item in m_device.ClusterGroupSettings.Items)
                    {
                        if (item != null)
                        {
                            m_listViewGeneral.Items.Add(CreateListViewItem(tr("Cluster device") + " " + iCount.ToString() + ":", item.IpAddress + " / " + item.MacAddress));
                            iCount++;
                        }
                    }
                }
            }

            //
            // Onvif
            //
            if (m_device.OnvifDeviceClass != null)
            {
                var itemOnvifHeader = CreateListViewItem(tr("ONVIF"), "", IxdalinColors.IxdalinGray10);
                itemOnvifHeader.Name = "HeaderONVIF";

                m_listViewGeneral.Items.Add(itemOnvifHeader);

                // The DynLayoutTools helpers take a list of devices, so the single device is
                // wrapped in a list.
                var devices = new ArrayList();
                devices.Add(m_device);

                m_listViewGeneral.Items.Add(
                    CreateListViewItem(tr("Profiles"), DynLayoutTools.GPV_supported_onvif_profiles(devices, null, ""))
                );
                m_listViewGeneral.Items.Add(
                    CreateListViewItem(tr("Services"), DynLayoutTools.GPV_supported_onvif_services(devices, null, ""))
                );
                // Shows which HTTP authentication the ONVIF client uses: HttpDigest or
                // UsernameToken.
                m_listViewGeneral.Items.Add(
                    CreateListViewItem(tr("HTTP authentication"), m_device.OnvifDeviceClass.AuthHttpDigest ? "HttpDigest" : "UsernameToken")
                );
            }

            if (m_device is IscsiDevice)
            {
                // List all devices of this iSCSI system
                var iscsiDeviceSelf = m_device as IscsiDevice;

                var itemISCSIHeader = CreateListViewItem(tr("iSCSI"), "", IxdalinColors.IxdalinGray10);
                itemISCSIHeader.Name = "HeaderISCSI";

                m_listViewGeneral.Items.Add(itemISCSIHeader);

                // A second gray row serves as column header for the port/address table below.
                var itemISCSIHeaderTable = CreateListViewItem(tr("iSCSI Port"), tr("Mgmt Address"), IxdalinColors.IxdalinGray10);
                itemISCSIHeaderTable.Name = "HeaderISCSITable";

                m_listViewGeneral.Items.Add(itemISCSIHeaderTable);

                // For each drive of the controller, a blank row goes before every drive except the
                // first; the first management IP shares a row with the drive IP (marked " *" when
                // FromDevice is set) and further IPs get an empty name. Example: drive A with m1
                // and m2, drive B with m3 gives "A | m1", " | m2", a blank row, "B | m3".
                var count = 0;
                foreach (IscsiDevice iscsiDevice in (Device as IscsiDevice).Controller.Drives)
                {
                    if (count > 0) m_listViewGeneral.Items.Add(CreateListViewItem(""));
                    var count2 = 0;
                    foreach (var item in iscsiDevice.Data.IscsiDbInfo.mgmtips)
                    {
                        count2++;
                        if (count2 == 1) m_listViewGeneral.Items.Add(CreateListViewItem(iscsiDevice.Data.IscsiDbInfo.ip + (iscsiDevice.Data.FromDevice ? " *" : ""), item));
                        else m_listViewGeneral.Items.Add(CreateListViewItem("", item));
                    }

                    count++;
                }

                // Mgmt addresses
                var bHeader = true;
                List<string> list = null;
                if (iscsiDeviceSelf != null && iscsiDeviceSelf.Data != null)
                {
                    list = iscsiDeviceSelf.Data.IscsiDbInfo.mgmtips;
                }

                if (list != null)
                {
                    foreach (var item in list)
                    {
                        m_listViewGeneral.Items.Add(CreateListViewItem(
                            bHeader ? tr("Mgmt Ports") : "",
                            item,
                            bHeader ? IxdalinColors.IxdalinGray10 : Color.White)
                        );
                        bHeader = false;
                    }
                }
            }

            // VRM recording manager
            if (m_device.RcppDeviceClass != null)
            {
                // Recording entries 0 and 1 give the primary and secondary managing VRM; a missing
                // entry or a null value adds no row.
                String managingVrmString = m_device.RecordingManager.Recording[0]?.ManagingVRM;
                if (managingVrmString != null)
                {
                    m_listViewGeneral.Items.Add(CreateListViewItem(
                        tr("Managing VRM"),
                        managingVrmString)
                    );
                }

                managingVrmString = m_device.RecordingManager.Recording[1]?.ManagingVRM;
                if (managingVrmString != null)
                {
                    m_listViewGeneral.Items.Add(CreateListViewItem(
                        tr("Managing Secondary VRM"),
                        managingVrmString)
                    );
                }

                // License information
                if (m_device.IsStorageManagerFamily)
                {
                    // License data comes from the system config keyed by this device's URL ID; all
                    // four rows appear together or none.
                    ISystemConfig systemConfig = SystemConfigCollection.Get(m_device.URL.ID);
                    if (systemConfig != null && systemConfig.VrmLicenseInformation != null)
                    {
                        var itemLicenseInformationHeader = CreateListViewItem(
                            tr("License information"),
                            "",
                            IxdalinColors.IxdalinGray10);
                        itemLicenseInformationHeader.Name = "HeaderLicenseInformation";
                        m_listViewGeneral.Items.Add(itemLicenseInformationHeader);

                        m_listViewGeneral.Items.Add(CreateListViewItem(
                            tr("Type"),
                            systemConfig.VrmLicenseInformation.Type.ToString()));
                        m_listViewGeneral.Items.Add(CreateListViewItem(
                            tr("Remaining days"),
                            systemConfig.VrmLicenseInformation.RemainingDays.ToString()));
                        m_listViewGeneral.Items.Add(CreateListViewItem(
                            tr("Licensed channels"),
                            systemConfig.VrmLicenseInformation.LicensedChannels.ToString()));
                        m_listViewGeneral.Items.Add(CreateListViewItem(
                            tr("Used channels"),
                            systemConfig.VrmLicenseInformation.UsedChannels.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Fills the Capabilities tree on first selection of the tab. A non-empty tree means it was
        /// already filled, so later selections do nothing. It shows up to two roots:
        /// CONF_CAPABILITY_LIST from the common capabilities, and CONF_DEVICE_CAPABILITIES from the
        /// RCPP capabilities with their BiCom parts.
        /// </summary>
        private void LoadTabCapabilities()
        {
            if (m_device == null)
            {
                return;
            }

            if (m_treeListViewCapabilities.Nodes.Count > 0)
            {
                return;
            }

            if (m_device is IscsiDevice)
            {
                // iSCSI devices have no capability data, so the tab is removed when first
                // selected.
                m_tabControl.TabPages.Remove(m_tabPageCapabilities);
                return;
            }

            // Capabilities from config manager
            if (m_device.Capabilities.TryGetCommon(out ConfCapabilityList confCapabilityList))
            {
                // CONF_CAPABILITY_LIST
                var node1 = m_treeListViewCapabilities.AddNode(null, new DBTreeListViewNode("CONF_CAPABILITY_LIST"));
                // Root expanded; the section nodes below start collapsed while each entry node is
                // expanded.
                node1.Expand();

                //  ----- cap:sections/video -----
                var node2 = m_treeListViewCapabilities.AddNode(node1, new DBTreeListViewNode(tr("Section video")));
                // Index 0 is the folder icon in m_imageList16x16.
                node2.ImageIndex = 0;

                // Null entries are skipped; each entry gets its own node with the fields turned
                // into text by the SectionVideo helpers.
                foreach (SectionVideo video in confCapabilityList.sectionVideo)
                {
                    if (video == null)
                    {
                        continue;
                    }
                    var nodeVideo = m_treeListViewCapabilities.AddNode(node2, new DBTreeListViewNode(tr("Video")));
                    nodeVideo.Expand();
                    nodeVideo.ImageIndex = 0;
                    m_treeListViewCapabilities.AddNode(nodeVideo, CreateTreeListViewNode(
                        tr("Type"),
                        SectionVideo.GetTypeString(video.Type)));
                    m_treeListViewCapabilities.AddNode(nodeVideo, CreateTreeListViewNode(
                        tr("Compression"),
                        SectionVideo.GetCompressionString(video.Compression)));
                    m_treeListViewCapabilities.AddNode(nodeVideo, CreateTreeListViewNode(
                        tr("Identifier"),
                        video.Identifier.ToString()));
                    m_treeListViewCapabilities.AddNode(nodeVideo, CreateTreeListViewNode(
                        tr("Input no."),
                        video.InputNo.ToString()));
                    m_treeListViewCapabilities.AddNode(nodeVideo, CreateTreeListViewNode(
                        tr("Resolution"),
                        SectionVideo.GetResolutionString(video.Resolution)));
                }

                //  ----- cap:sections/audio -----
                node2 = m_treeListViewCapabilities.AddNode(node1, new DBTreeListViewNode(tr("Section audio")));
                node2.ImageIndex = 0;

                // Same pattern for audio: type, compression and identifier per entry.
                foreach (SectionAudio audio in confCapabilityList.sectionAudio)
                {
                    if (audio == null)
                    {
                        continue;
                    }
                    var nodeAudio = m_treeListViewCapabilities.AddNode(node2, new DBTreeListViewNode(tr("Audio")));
                    nodeAudio.Expand();
                    nodeAudio.ImageIndex = 0;
                    m_treeListViewCapabilities.AddNode(nodeAudio, CreateTreeListViewNode(
                        tr("Type"),
                        SectionAudio.GetTypeString(audio.Type)));
                    m_treeListViewCapabilities.AddNode(nodeAudio, CreateTreeListViewNode(
                        tr("Compression"),
                        SectionAudio.GetCompressionString(audio.Compression)));
                    m_treeListViewCapabilities.AddNode(nodeAudio, CreateTreeListViewNode(
                        tr("Identifier"),
                        audio.Identifier.ToString()));
                }

                //  ----- cap:sections/serial -----
                node2 = m_treeListViewCapabilities.AddNode(node1, new DBTreeListViewNode(tr("Section serial")));
                node2.ImageIndex = 0;

                // Serial entries show type and identifier.
                foreach (SectionSerial serial in confCapabilityList.sectionSerial)
                {
                    if (serial == null)
                    {
                        continue;
                    }
                    var nodeSerial = m_treeListViewCapabilities.AddNode(node2, new DBTreeListViewNode(tr("Serial")));
                    nodeSerial.Expand();
                    nodeSerial.ImageIndex = 0;
                    m_treeListViewCapabilities.AddNode(nodeSerial, CreateTreeListViewNode(
                        tr("Type"),
                        SectionSerial.GetTypeString(serial.Type)));
                    m_treeListViewCapabilities.AddNode(nodeSerial, CreateTreeListViewNode(
                        tr("Identifier"),
                        serial.Identifier.ToString()));
                }

                //  ----- cap:sections/io -----
                node2 = m_treeListViewCapabilities.AddNode(node1, new DBTreeListViewNode(tr("Section I/O")));
                node2.ImageIndex = 0;

                // I/O entries show type and identifier.
                foreach (SectionIO io in confCapabilityList.sectionIO)
                {
                    if (io == null)
                    {
                        continue;
                    }
                    var nodeIo = m_treeListViewCapabilities.AddNode(node2, new DBTreeListViewNode(tr("I/O")));
                    nodeIo.Expand();
                    nodeIo.ImageIndex = 0;
                    m_treeListViewCapabilities.AddNode(nodeIo, CreateTreeListViewNode(
                        tr("Type"),
                        SectionIO.GetTypeString(io.Type)));
                    m_treeListViewCapabilities.AddNode(nodeIo, CreateTreeListViewNode(
                        tr("Identifier"),
                        io.Identifier.ToString()));
                }

                //  ----- cap:sections/camera_data -----
                node2 = m_treeListViewCapabilities.AddNode(node1, new DBTreeListViewNode(tr("Section camera data")));
                node2.ImageIndex = 0;

                // Camera data entries show type and input number.
                foreach (SectionCameraData data in confCapabilityList.sectionCameraData)
                {
                    if (data == null)
                    {
                        continue;
                    }
                    var nodeData = m_treeListViewCapabilities.AddNode(node2, new DBTreeListViewNode(tr("Camera data")));
                    nodeData.Expand();
                    nodeData.ImageIndex = 0;
                    m_treeListViewCapabilities.AddNode(nodeData, CreateTreeListViewNode(
                        tr("Type"),
                        SectionCameraData.GetTypeString(data.Type)));
                    m_treeListViewCapabilities.AddNode(nodeData, CreateTreeListViewNode(
                        tr("Input no."),
                        data.InputNo.ToString()));
                }
            }

            // Rcpp device capabilities
            if (m_device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities confDeviceCapabilities))
            {
                // CONF_DEVICE_CAPABILITIES
                var node1 = m_treeListViewCapabilities.AddNode(null, new DBTreeListViewNode("CONF_DEVICE_CAPABILITIES"));
                node1.Expand();

                // cap:values structure
                var properties = ConfDeviceCapabilities.GetPropertyList(false);

                // Property names are dotted paths; consecutive names with the same first part are
                // grouped under one node named after it, and names without a dot go under the
                // root. Example: "A.x", "A.y", "B.z", "w" give node A with x and y, node B with z,
                // and w directly under the root.
                var node = node1;
                string nodeParent = "";
                foreach (var property in properties)
                {
                    var parts = property.Split('.');
                    var name = parts[parts.Length - 1];

                    // Reads the value by following the path parts from index 0 on the capabilities
                    // object; a null value gives a row with an empty value.
                    var value = ReflectionUtils.GetPropertyValue(confDeviceCapabilities, parts, 0);
                    string str = "";

                    if (value != null)
                    {
                        // Byte arrays become text through ToBinAscii; flag enums list their set
                        // flag names; DTPlatform values get no row; PlatformTypeEn values are
                        // shown under the name "PlatformType".
                        if (value.GetType() == typeof(byte[]))
                        {
                            str = ConvertArray.ToBinAscii((byte[])value);
                        }
                        else if (value is ConfDeviceCapabilities.IscsiSupportEn)
                        {
                            str = EnumTools.GetStringSetFlagsFromIntEnumValue<ConfDeviceCapabilities.IscsiSupportEn>((Enum)value);
                        }
                        else if (value is ConfDeviceCapabilities.PoeBaseClassEn)
                        {
                            str = EnumTools.GetStringEnumValue<ConfDeviceCapabilities.PoeBaseClassEn>((ConfDeviceCapabilities.PoeBaseClassEn)value);
                        }
                        else if (value is ConfDeviceCapabilities.AccountTypeSupportEn)
                        {
                            str = EnumTools.GetStringSetFlagsFromIntEnumValue<ConfDeviceCapabilities.AccountTypeSupportEn>((Enum)value);
                        }
                        else if (value is ConfDeviceCapabilities.SmartSearchOptionsEn)
                        {
                            str = EnumTools.GetStringSetFlagsFromIntEnumValue<ConfDeviceCapabilities.SmartSearchOptionsEn>((Enum)value);
                        }
                        else if (value is ConfDeviceCapabilities.StreamPriorityStreamsEn)
                        {
                            str = EnumTools.GetStringSetFlagsFromIntEnumValue<ConfDeviceCapabilities.StreamPriorityStreamsEn>((Enum)value);
                        }
                        else if (value is ConfDeviceCapabilities.VcaOverlayEn)
                        {
                            str = EnumTools.GetStringSetFlagsFromIntEnumValue<ConfDeviceCapabilities.VcaOverlayEn>((Enum)value);
                        }
                        else if (value is DTPlatform)
                        {
                            // Ignore, e.g. 1800
                            continue;
                        }
                        else if (value is ConfDeviceCapabilities.PlatformTypeEn)
                        {
                            name = "PlatformType";
                            str = ((ConfDeviceCapabilities.PlatformTypeEn)value).ToString();
                        }
                        else if (value is ConfDeviceCapabilities.DeviceOptimizationProfilesEn)
                        {
                            str = EnumTools.GetStringSetFlagsFromIntEnumValue<ConfDeviceCapabilities.DeviceOptimizationProfilesEn>((Enum)value);
                        }
                        else if (value is ConfDeviceCapabilities.BlurringFeaturesEn)
                        {
                            str = EnumTools.GetStringSetFlagsFromIntEnumValue<ConfDeviceCapabilities.BlurringFeaturesEn>((Enum)value);
                        }

                        // Types not handled above, and enum helpers that return empty text, fall
                        // back to ToString.
                        if (string.IsNullOrEmpty(str))
                        {
                            str = value.ToString();
                        }
                    }

                    // A new group node is made only when the first path part changes from the
                    // previous property's.
                    if (parts.Length > 1)
                    {
                        if (nodeParent != parts[0])
                        {
                            nodeParent = parts[0];
                            node = m_treeListViewCapabilities.AddNode(node1, new DBTreeListViewNode(nodeParent));
                            node.Expand();
                        }
                    }
                    else
                    {
                        node = node1;
                    }
                    // The row name is the last path part, so "A.x" appears as "x" under group "A".
                    m_treeListViewCapabilities.AddNode(node, CreateTreeListViewNode(name, str));
                }

                //bicom device properties
                if (confDeviceCapabilities.BiComDeviceCapabilities.RawValue != null &&
                    confDeviceCapabilities.BiComDeviceCapabilities.RawValue.Length > 0)
                {
                    // Added as a top-level node rather than under CONF_DEVICE_CAPABILITIES; the
                    // property list is cleared and reused for BiComDeviceCapabilities.
                    var nodeBiCom = m_treeListViewCapabilities.AddNode(null, new DBTreeListViewNode("BiCom device capabilities"));
                    properties.Clear();
                    // Every readable public property name goes into the list; these names have no
                    // dots, so AddReflectionNodesToTreeList puts them straight under the BiCom
                    // node.
                    foreach (PropertyInfo propInfo in typeof(BiComDeviceCapabilities).GetProperties())
                    {
                        if (propInfo.CanRead)
                        {
                            properties.Add(propInfo.Name);
                        }
                    }
                    node = nodeBiCom;
                    AddReflectionNodesToTreeList(nodeBiCom, node, properties, confDeviceCapabilities.BiComDeviceCapabilities);
                }

                // bicom image pipe features 
                if (confDeviceCapabilities.ImagePipeFeaturesCollection.Items.Count > 0)
                {
                    var nodeBiCom = m_treeListViewCapabilities.AddNode(null, new DBTreeListViewNode("BiCom image pipe features"));
                    properties.Clear();
                    foreach (PropertyInfo propInfo in typeof(ImagePipeFeatures).GetProperties())
                    {
                        if (propInfo.CanRead)
                        {
                            properties.Add(propInfo.Name);
                        }
                    }
                    // The SortedList orders the image pipes by key. Example: keys 3, 1, 2 are
                    // shown as [1], [2], [3].
                    SortedList<ushort, ImagePipeFeatures> sortedList = new SortedList<ushort, ImagePipeFeatures>();
                    // Sort by key is done automatically, while the items are added to the sorted list
                    foreach (KeyValuePair<ushort, ImagePipeFeatures> item in
                            confDeviceCapabilities.ImagePipeFeaturesCollection.Items)
                    {
                        sortedList.Add(item.Key, item.Value);
                    }
                    foreach (KeyValuePair<ushort, ImagePipeFeatures> sortedItem in sortedList)
                    {
                        // One node per image pipe, labelled with its key in brackets, holding that
                        // pipe's properties.
                        var nodeImagePipeNum = m_treeListViewCapabilities.AddNode(nodeBiCom, new DBTreeListViewNode($"[{sortedItem.Key}]"));
                        nodeImagePipeNum.Expand();
                        node = nodeImagePipeNum;
                        AddReflectionNodesToTreeList(nodeImagePipeNum, node, properties, sortedItem.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one row per property path for object o, grouping dotted paths under nodes named
        /// after their first part as LoadTabCapabilities does. Byte arrays become text through
        /// ToBinAscii and all other values use ToString. Nodes always go into
        /// m_treeListViewCapabilities; curNode is only a start value and is overwritten.
        /// </summary>
        private void AddReflectionNodesToTreeList(DBTreeListViewNode rootNode, DBTreeListViewNode curNode, List<string> properties, object o)
        {
            string nodeParent = "";
            foreach (var property in properties)
            {
                var parts = property.Split('.');
                var value = ReflectionUtils.GetPropertyValue(o, parts, 0);
                string str = "";

                if (value != null)
                {
                    if (value.GetType() == typeof(byte[]))
                    {
                        str = ConvertArray.ToBinAscii((byte[])value);
                    }
                    else if (string.IsNullOrEmpty(str))
                    {
                        str = value.ToString();
                    }
                }
                if (parts.Length > 1)
                {
                    if (nodeParent != parts[0])
                    {
                        nodeParent = parts[0];
                        curNode = m_treeListViewCapabilities.AddNode(rootNode, new DBTreeListViewNode(nodeParent));
                        curNode.Expand();
                    }
                }
                else
                {
                    curNode = rootNode;
                }

                m_treeListViewCapabilities.AddNode(curNode, CreateTreeListViewNode(parts[parts.Length - 1], str));
            }
        }

        /// <summary>
        /// Builds the Status tab for RCPP devices: a system monitor strip at the bottom and a list
        /// of rows kept in fields, which ValueChanged and BiComValueChanged fill. Fan, power, iSCSI
        /// sensor and sanity rows exist only for the device kinds that report them.
        /// </summary>
        private void LoadTabStatus()
        {
            if (m_device.RcppDeviceClass == null)
            {
                return;
            }

            // Device and system monitor

            var margin = 8;

            // Example: on a page 403 high, Top = 403 - 35 - 8 = 360; the status list, 343 high at
            // top 8, ends at 351, so the strip sits below it.
            m_devSysMonitor = new DevSysMonitorControl(
                CustomBorder.BorderStyleEn.None,
                false,
                false,
                true)
            {
                Height = 35
            };
            m_devSysMonitor.Top = m_tabPageStatus.Height - m_devSysMonitor.Height - margin;
            m_devSysMonitor.Left = margin;
            // Anchored to the bottom left so it stays under the list when the dialog is resized.
            m_devSysMonitor.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            // The device is released again in Closing through ReleaseDevice.
            m_devSysMonitor.SetDevice(m_device);
            m_tabPageStatus.Controls.Add(m_devSysMonitor);

            // ListView
            m_listViewStatus.View = View.Details;
            m_listViewStatus.AllowColumnReorder = true;
            m_listViewStatus.Columns.Add(tr("Name"), 190, HorizontalAlignment.Left);
            m_listViewStatus.Columns.Add(tr("Value"), -2, HorizontalAlignment.Left);

            if (m_device == null)
            {
                return;
            }

            //
            // General
            //
            var itemGeneralHeader = CreateListViewItem(tr("General"), "", IxdalinColors.IxdalinGray10);
            itemGeneralHeader.Name = "HeaderGeneral";
            m_listViewStatus.Items.Add(itemGeneralHeader);

            // Always created; the timer reads thermostat values only after a non-zero sensor count
            // arrives, so the temperature row can stay empty.
            m_status = m_listViewStatus.Items.Add(CreateListViewItem(tr("Status"), ""));
            m_digitalInput = m_listViewStatus.Items.Add(CreateListViewItem(tr("Digital input"), ""));
            m_digitalOutput = m_listViewStatus.Items.Add(CreateListViewItem(tr("Digital output"), ""));
            m_videoAlarm = m_listViewStatus.Items.Add(CreateListViewItem(tr("Video alarm"), ""));
            m_motionAlarm = m_listViewStatus.Items.Add(CreateListViewItem(tr("Analysis alarm"), ""));
            m_tempSens = m_listViewStatus.Items.Add(CreateListViewItem(tr("Temperature"), ""));

            // Filled by BiComValueChanged from two BiCom reads: the serial number once in the Load
            // handler, the temperature on every timer tick.
            if (m_device.Type == DeviceType.Iscsi)
            {
                // iSCSI systems show chassis temperature only, but no fan speed
                m_sensorTemperature = m_listViewStatus.Items.Add(
                    CreateListViewItem(tr("Sensor temperature"), ""));
                m_sensorSerialNumber = m_listViewStatus.Items.Add(
                    CreateListViewItem(tr("Sensor serial number"), ""));
            }

            // Only these types get fan and power rows; the timer reads fan speed and power supply
            // only while those fields are non-null.
            if (m_device.Type == DeviceType.JaneishaDivaUme ||
                m_device.Type == DeviceType.JaneishaDiva ||
                m_device.Type == DeviceType.JaneishaDivaPrimary ||
                m_device.Type == DeviceType.VrmDiva)
            {
                m_fanSpeed = m_listViewStatus.Items.Add(CreateListViewItem(tr("Fan speed"), ""));
                m_powerSupply = m_listViewStatus.Items.Add(CreateListViewItem(tr("Power supply"), ""));
            }

            // Three rows filled from the bits of the ARCHIVE_GET_RAID_STATE answer.
            if (m_sanityCheck)
            {
                //
                // Hardware status
                //
                var itemHardwareStatusHeader = CreateListViewItem(tr("Hardware status"), "", IxdalinColors.IxdalinGray10);
                itemHardwareStatusHeader.Name = "HeaderHardwareStatus";
                m_listViewStatus.Items.Add(itemHardwareStatusHeader);

                m_sanityCheckHdd = m_listViewStatus.Items.Add(CreateListViewItem(tr("HDD"), ""));
                m_sanityCheckDevice = m_listViewStatus.Items.Add(CreateListViewItem(tr("Device"), ""));
                m_sanityCheckCoproc = m_listViewStatus.Items.Add(CreateListViewItem(tr("Coproc"), ""));
            }
        }

        /// <summary>
        /// Rebuilds the connection list from m_activeConnectionList, which must already be set;
        /// ValueChanged builds that list just before calling this, and only when the connection
        /// bytes changed.
        /// </summary>
        private void LoadTabConnections()
        {
            if (m_device.RcppDeviceClass == null)
            {
                return;
            }

            if (m_listViewConnections.Items.Count > 0)
            {
                m_listViewConnections.Items.Clear();
            }

            IEnumerator activeConnections = m_activeConnectionList.ActiveConnections.GetEnumerator();
            while (activeConnections.MoveNext())
            {
                var conn = (ActiveConnection)activeConnections.Current;
                if (conn != null)
                {
                    // Column order follows the headers added in the constructor; null entries are
                    // skipped.
                    m_listViewConnections.Items
                        .Add(CreateListViewItem(conn.IpAddress,
                            conn.Coder.ToString(),
                            conn.Line.ToString(),
                            conn.Coding,
                            conn.SessionID.ToString()));
                }
            }
        }

        /// <summary>
        /// Runs once, on first selection of the Live video tab: creates an MPEG live viewer or a
        /// JPEG snapshot viewer for camera 1, depending on the monitor encoder setting. With any
        /// other setting neither is created and ConnectLiveVideo does nothing.
        /// </summary>
        private void LoadTabSnapshot()
        {
            switch (Settings.Settings.MonitorEncoder)
            {
                case MonitorEncoder.MPEG:
                    m_liveVideo = new LiveVideo(this, m_device.Camera[1] as Camera, null)
                    {
                        Top = 5,
                        Left = 5
                    };
                    // Each video status change refits the viewer to its parent tab.
                    m_liveVideo.videoStatusChanged += m_liveVideo_videoStatusChanged;
                    m_tabPageSnapshot.Controls.Add(m_liveVideo);
                    m_liveVideo.DeviceClassType = m_device.DeviceClassType;
                    break;
                case MonitorEncoder.JPEG:
                    m_snapshotView = new SnapshotView(this, m_device.Camera[1] as Camera)
                    {
                        Top = 5,
                        Left = 5
                    };
                    m_snapshotView.videoStatusChanged += m_liveVideo_videoStatusChanged;
                    m_tabPageSnapshot.Controls.Add(m_snapshotView);

                    // try to load snapshot uri
                    if (m_device != null &&
                        m_device.DeviceClassType == DeviceClassType.Onvif &&
                        string.IsNullOrEmpty(m_device.GetSnapshotURL(1, "", true)))
                    {
                        // An ONVIF device with no snapshot URL yet is asked to load one; no
                        // callback waits for it, and the timer's Connect() call each second picks
                        // up the URL once it exists.
                        m_device.OnvifDeviceClass.LoadSnapshotUri(null, null);
                    }

                    break;
            }
        }

        /// <summary>
        /// Shows this device's entry from the system config database as indented XML. It finds the
        /// entry by plain text search for the opening tag with the matching id and the next closing
        /// tag, then parses and reformats that slice. Any missing piece or parse error leaves the
        /// box empty.
        /// </summary>
        private void LoadTabDatabase()
        {
            if (m_tabPageDatabase == null)
            {
                return;
            }

            if (m_systemConfig == null)
            {
                return;
            }

            if (this.m_labelDatabaseID != null)
            {
                this.m_labelDatabaseID.Text = m_systemConfig.ID;
            }

            var dbPath = "";
            var deviceTag = "";
            var deviceId = "";

            // iSCSI devices are found under the storage part with tag "iscsi" and their IP as id;
            // all others under the devices part with tag "device" and the id of the matching
            // config entry.
            switch (m_device.DeviceClassType)
            {
                case DeviceClassType.Iscsi:
                    dbPath = m_systemConfig.GetValue("/system/storage", "");
                    deviceTag = "iscsi";
                    deviceId = m_device.URL.IpAddress;
                    break;
                default:
                    dbPath = m_systemConfig.GetValue("/system/devices", "");
                    deviceTag = "device";
                    var scDevice = m_systemConfig.SCDeviceCollection.GetDeviceByUrlID(m_device.URL.ID);
                    if (scDevice == null)
                    {
                        return;
                    }
                    deviceId = scDevice.ID;
                    break;
            }

            if (deviceId.Length == 0)
            {
                return;
            }

            if (dbPath == null || dbPath.Length == 0)
            {
                return;
            }

            // Both quote styles are tried. Example: tag "device" and id "7" look for <device
            // id="7" first, then <device id='7'.
            int iStartPos = dbPath.IndexOf("<" + deviceTag + " id=\"" + deviceId + "\"");
            if (iStartPos < 0)
            {
                iStartPos = dbPath.IndexOf("<" + deviceTag + " id='" + deviceId + "'");
            }

            if (iStartPos < 0)
            {
                return;
            }

            int iEndPos = dbPath.IndexOf("</" + deviceTag + ">", iStartPos);
            if (iEndPos < 0)
            {
                return;
            }

            // Moves the end past the closing tag, which is the tag name plus three characters.
            // Example: "</device>" found at 400 gives an end of 409; a start of 100 then takes 309
            // characters.
            iEndPos = iEndPos + deviceTag.Length + 3;

            XmlDocument xd = new XmlDocument();
            try
            {
                // Parsing the slice catches a malformed entry; the text box then stays empty.
                xd.LoadXml(dbPath.Substring(iStartPos, iEndPos - iStartPos));
            }
            catch
            {
                return;
            }

            StringWriter sw = new StringWriter();
            XmlTextWriter xtw = new XmlTextWriter(sw);
            xtw.Formatting = Formatting.Indented;
            xd.Save(xtw);
            xtw.Close();

            var xmlSrc = sw.ToString();

            // With some Onvif device, "<?xml version="1.0"?>\r\n" was found at the start of the XML database entry (string).
            // The next lines remove this artefact by starting to display the entry at the "<device..." part.
            var iSrcStartPos = xmlSrc.IndexOf("<" + deviceTag);
            if (iSrcStartPos > 0)
            {
                xmlSrc = xmlSrc.Remove(0, iSrcStartPos);
            }

            m_richTextBoxDatabase.Text = xmlSrc;
        }

        /// <summary>
        /// A row with one column; used for blank spacer rows.
        /// </summary>
        private ListViewItem CreateListViewItem(string val)
        {
            return new ListViewItem(val);
        }

        /// <summary>
        /// A name/value row; the value goes into subitem 1, which the copy code and context menu
        /// read.
        /// </summary>
        private ListViewItem
            CreateListViewItem(string name, string val)
        {
            var item = new ListViewItem(name);
            item.SubItems.Add(val);
            return item;
        }

        /// <summary>
        /// Like the name/value overload with a background colour; gray marks section headers.
        /// </summary>
        private ListViewItem CreateListViewItem(string name, string val, Color bgColor)
        {
            var item = new ListViewItem(name);
            item.BackColor = bgColor;
            item.SubItems.Add(val);
            return item;
        }

        /// <summary>
        /// One row of the connection list, in the column order set up in the constructor.
        /// </summary>
        private ListViewItem CreateListViewItem(string val1, string val2, string val3, string val4, string val5)
        {
            var item = new ListViewItem(val1);
            item.SubItems.Add(val2);
            item.SubItems.Add(val3);
            item.SubItems.Add(val4);
            item.SubItems.Add(val5);
            return item;
        }

        /// <summary>
        /// A tree row whose first cell is the name and whose second cell is the value; copy code
        /// reads cells 0 and 1.
        /// </summary>
        private DBTreeListViewNode CreateTreeListViewNode(string name, string val)
        {
            var n = new DBTreeListViewNode(name);
            n.AddCell(val);
            return n;
        }

        /// <summary>
        /// Setting the field to null makes a second call a no-op.
        /// </summary>
        private void DisposeHttpClient()
        {
            if (m_httpClient != null)
            {
                m_httpClient.Dispose();
                m_httpClient = null;
            }
        }

        /// <summary>
        ///     Get the temperature of a sensor. Temperature value is retrieved in CELSIUS.
        /// </summary>
        private float GetTempSens(RcpPlusValue rcppValue)
        {
            // A missing answer, or one without descriptor 1, gives 0.
            if (rcppValue == null)
            {
                return 0;
            }

            if (!rcppValue.IsNumDescrSet(1))
            {
                return 0;
            }

            uint thermostat = rcppValue.GetUInt32(1);

            // The device reports tenths of a degree. Example: 235 gives 23.5.
            return (float)thermostat / 10;
        }

        /// <summary>
        /// Builds the temperature text from the current and the maximum value. A value below 0
        /// means none has arrived yet (both start at -1) and its part is left out.
        /// </summary>
        private void UpdateTemperature()
        {
            var val = "";

            if (m_tempSensVal >= 0)
            {
                double double_value = TemperatureConverter.CelsiusToFahrenheit(m_tempSensVal);
                val = string.Format("{0}°F / {1}°C", double_value, m_tempSensVal);
            }
            if (m_tempSensMaxVal >= 0)
            {
                double double_value = TemperatureConverter.CelsiusToFahrenheit(m_tempSensMaxVal);
                val += string.Format(" (max {0}°F / {1}°C)", double_value, m_tempSensMaxVal);
            }

            // The text is assigned only when it changed, so the once-per-second poll does not
            // rewrite an identical row.
            if (m_tempSens != null && m_tempSens.SubItems[1].Text != val)
            {
                m_tempSens.SubItems[1].Text = val;
            }
        }

        /// <summary>
        /// Connects the live viewer or the snapshot viewer, whichever LoadTabSnapshot created. When
        /// the encryption setting requires it, untrusted devices get no connection at all.
        /// </summary>
        public void ConnectLiveVideo()
        {
            if (m_videoConnected)
            {
                return;
            }

            if (CMSecurity.EncryptConnection == CMSecurity.EncryptionEn.Required &&
                m_device.TrustLevel != CMSecurity.TrustLevel.Trusted)
            {
                return;
            }

            if (m_liveVideo != null)
            {
                // m_url takes precedence when set; ONVIF devices otherwise use their stream URL.
                Url url = m_url;

                if (m_device.DeviceClassType == DeviceClassType.Onvif)
                {
                    if (url == null)
                    {
                        url = m_device.OnvifDeviceClass.GetStreamUrl();
                    }

                    if (url == null)
                    {
                        // With no stream URL yet, the URI is loaded asynchronously and this method
                        // runs again on success; m_videoConnected is still false, so the second
                        // call goes ahead.
                        m_device.OnvifDeviceClass.LoadStreamUri((successfull) =>
                        {
                            if (successfull)
                            {
                                ConnectLiveVideo();
                            }
                        });
                        return;
                    }
                }
                else
                {
                    // Non-ONVIF devices always get their URL from LiveVideoTools.
                    url = LiveVideoTools.LiveVideoURL(m_device);
                }

                m_liveVideo.Connect(m_device, url);
                m_videoConnected = true;
            }
            else if (m_snapshotView != null)
            {
                // The snapshot path does not set m_videoConnected, so every call connects again
                // with a fresh snapshot URL for camera 1.
                m_snapshotView.Connect(
                    m_device.Camera[1] as Camera,
                    new Url(m_device.GetSnapshotURL(1, "", true)),
                    null
                );
            }
        }

        /// <summary>
        ///     Aligns the list view colums.
        /// </summary>
        private void AlignListViewColumns()
        {
            // Only the Status and Connections lists are resized; the General list keeps its fixed
            // column widths.
            AlignListViewColumns(m_listViewStatus);
            AlignListViewColumns(m_listViewConnections);
        }

        /// <summary>
        ///     Aligns the list view colums.
        /// </summary>
        /// <param name="listView">The list view.</param>
        private void AlignListViewColumns(IxdalinCustomListView listView)
        {
            listView.ResizeColumns();
        }

        /// <summary>
        ///     Copy the given list view to the clipboard.
        /// </summary>
        /// <param name="listView">The list view.</param>
        private void Copy(ListView listView)
        {
            if (listView == null)
            {
                return;
            }

            // Rows with a value become "\tname\t\tvalue\n"; headers and other rows without a value
            // become "name\n". Example: Name "IPv4 address" with value "v" gives "\tIPv4
            // address\t\tv\n".
            var sb = new StringBuilder();
            foreach (ListViewItem item in listView.Items)
            {
                if (item.SubItems.Count >= 2 && item.SubItems[1].Text.Length > 0)
                {
                    sb.Append("\t" + item.SubItems[0].Text + "\t\t" + item.SubItems[1].Text + "\n");
                }
                else
                {
                    sb.Append(item.SubItems[0].Text + "\n");
                }
            }

            // Clipboard.SetText rejects an empty string, so nothing is copied from an empty list.
            if (sb.Length > 0)
            {
                Clipboard.SetText(sb.ToString());
            }
        }

        private void Copy(DBTreeListView treeListView)
        {
            if (treeListView == null)
            {
                return;
            }

            var sb = new StringBuilder();
            foreach (DBTreeListViewNode node in treeListView.Nodes)
            {
                Copy(sb, node, "");
            }

            if (sb.Length > 0)
            {
                Clipboard.SetText(sb.ToString());
            }
        }

        /// <summary>
        /// Writes one line per node, name and value separated by two tabs, and indents children
        /// with one more tab per level. Example: a child of a root node gives "\tname\t\tvalue\n".
        /// </summary>
        private void Copy(StringBuilder sb, DBTreeListViewNode node, string prefixTab)
        {
            sb.Append(prefixTab + node.GetCellInfo(0).Text + "\t\t" + node.GetCellInfo(1).Text + "\n");
            if (node.HasChildNodes)
            {
                foreach (DBTreeListViewNode childNode in node.Nodes)
                {
                    Copy(sb, childNode, prefixTab + "\t");
                }
            }
        }

        /// <summary>
        /// Runs once per second and polls only what the selected tab shows. The reads are
        /// asynchronous; their answers reach OnValueResponse, and nothing is polled after Closing
        /// sets m_shutdown.
        /// </summary>
        private void UpdateTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            if (m_device == null)
            {
                return;
            }

            if (m_shutdown)
            {
                return;
            }

            var tabPage = m_tabControl.SelectedTab;
            if (tabPage == null)
            {
                return;
            }

            // Every tab page has a Tag, so ToString can be called here; Tags not listed below poll
            // nothing.
            switch (tabPage.Tag.ToString())
            {
                case "Status":
                    // Status
                    m_status.SubItems[1].Text = m_device.Status.ToString();

                    // Init
                    m_digitalInputReceived = 0;
                    // ValueChanged counts answers per kind and rebuilds a row when the count
                    // reaches the expected number, so the counters start from 0 on every tick.
                    // Example: with 4 digital inputs, four reads go out and the fourth answer
                    // brings the counter to 4 and updates the row.
                    m_digitalOutputReceived = 0;
                    m_videoAlarmReceived = 0;
                    m_motionAlarmReceived = 0;
                    m_fanSpeedReceived = 0;

                    // Video alarm
                    for (ushort n = 1; n <= m_videoAlarmCount; n++)
                    {
                        // Each video input is read twice: this answer counts toward the video
                        // alarm row, the next toward the analysis alarm row.
                        m_device.ReadDeviceValue(OpcModEn.ALARM_STATUS_DIGITAL_ENTRY_OFFSET, n, GetValueOptions());
                        m_device.ReadDeviceValue(OpcModEn.SW_CMD_GET_INP_VIDEOALARM, n, GetValueOptions());
                    }

                    // Digital input
                    for (ushort n = 1; n <= m_digitalInputCount; n++)
                    {
                        // Descriptor n runs from 1 to the input count taken from the capabilities.
                        m_device.ReadDeviceValue(OpcModEn.DIN_PORT_OFFSET, n, GetValueOptions());
                    }

                    //digital output
                    for (ushort n = 1; n <= m_digitalOutputCount; n++)
                    {
                        // Same scheme for the digital outputs.
                        m_device.ReadDeviceValue(OpcModEn.DOUT_PORT_OFFSET, n, GetValueOptions());
                    }

                    // Temperature sensors
                    if (m_tempSensCount > 0)
                    {
                        // Runs only after the sensor count answer came in above 0; the count
                        // starts at -1, so nothing is read before that. Current and maximum values
                        // are read from descriptor 1 only.
                        m_device.ReadDeviceValue(OpcModEn.SW_CMD_GET_THERMOSTAT, 1, GetValueOptions());
                        m_device.ReadDeviceValue(OpcModEn.SW_CMD_GET_MAX_THERMOSTAT, 1, GetValueOptions());
                    }

                    // The iSCSI temperature is read as a BiCom value and shown by
                    // BiComValueChanged.
                    if (m_device.Type == DeviceType.Iscsi)
                    {
                        // Temperature sensor  
                        m_device.ReadBiComValue("bicom:0004044101us", GetValueOptions());
                    }

                    //Fan speed 
                    if (m_fanSpeed != null && m_nbrOfFans > 0)
                    {
                        // One read per fan; the count comes from the SW_CMD_GET_FAN_SPEED_COUNT
                        // answer requested in the Load handler.
                        for (ushort n = 1; n <= m_nbrOfFans; n++)
                        {
                            m_device.ReadDeviceValue(OpcModEn.SW_CMD_GET_FAN_SPEED, n, GetValueOptions());
                        }
                    }

                    //Power supply
                    if (m_powerSupply != null)
                    {
                        // One read of the power supply state, shown by ValueChanged as text for
                        // the two inputs.
                        m_device.ReadDeviceValue(OpcModEn.FANS_PSU_INFOS, 0, GetValueOptions());
                    }

                    // Sanity
                    if (m_sanityCheck)
                    {
                        // The RAID state answer drives the three sanity rows.
                        m_device.ReadDeviceValue(OpcModEn.ARCHIVE_GET_RAID_STATE, 0, GetValueOptions());
                    }

                    break;

                case "LiveVideo":
                    if (m_snapshotView != null)
                    {
                        // The snapshot viewer is reconnected on every tick, which refreshes the
                        // still image once per second.
                        m_snapshotView.Connect();
                    }
                    break;

                case "Connections":
                    // The answer is recognized in ValueChanged by its tag code, not by op code.
                    m_device.ReadDeviceValue(OpcModEn.ENCODER_GET_NETWORK_CONNECTIONS, 0, GetValueOptions());
                    break;
            }
        }

        private void BiComValueChanged(BiComValue biComValue)
        {
            if (m_shutdown)
            {
                return;
            }

            // Only two BiCom commands are handled; any other answer is ignored.
            switch (biComValue.XmlCommandString)
            {
                case "bicom:0004044101us":
                    // The value arrives in tenths of a degree. Example: 412 gives 41.2°C, shown
                    // next to its Fahrenheit value.
                    float val_float = (float)biComValue.GetUInt16() / 10;
                    double double_value = TemperatureConverter.CelsiusToFahrenheit(val_float);
                    var val = string.Format("{0}°F / {1}°C", double_value, val_float);
                    if (m_sensorTemperature.SubItems[1].Text != val)
                    {
                        m_sensorTemperature.SubItems[1].Text = val;
                    }
                    break;

                case "bicom:0002013101a":
                    // The serial number arrives as bytes and is turned into text by ConvertArray.
                    m_sensorSerialNumber.SubItems[1].Text = ConvertArray.ToString(biComValue.GetByteArr());
                    break;
            }
        }

        private ValueOptions GetValueOptions()
        {
            // A new options object per request ties the answer to this dialog and to
            // OnValueResponse.
            return new ValueOptions(this, OnValueResponse, null);
        }

        /// <summary>
        /// Routes an answer by the prefix of its id: "rcpp" answers go to ValueChanged, "bicom"
        /// answers to BiComValueChanged, anything else is dropped. Both paths fetch the value again
        /// from the device object named in the options.
        /// </summary>
        private void OnValueResponse(string id, object val, ValueOptions vo)
        {
            if (m_shutdown || id == null)
            {
                return;
            }

            if (id.StartsWith("rcpp"))
            {
                uint opc = 0;
                ushort numDescr = 0;
                // The id is parsed into op code and descriptor; the value is then fetched by op
                // code alone, so ValueChanged sees every descriptor the device object holds for
                // that op code.
                if (RcpPlusValue.ParseControlId(id, ref opc, ref numDescr))
                {
                    var rcppValue = vo.Device.GetDeviceValue((OpCode)opc);
                    if (rcppValue != null)
                    {
                        ValueChanged(rcppValue);
                    }
                }
            }
            else if (id.StartsWith("bicom"))
            {
                var biComValue = vo.Device.GetBiComValue(id);

                if (biComValue != null)
                {
                    BiComValueChanged(biComValue);
                }
            }
        }

        /// <summary>
        /// Updates the dialog from one RCPP answer: a chain of branches picks the row to write by
        /// op code, or by tag code for connections. After the chain, the op code is also looked up
        /// in m_listViewItemByOpCode, so a registered op code is written there too.
        /// </summary>
        private void ValueChanged(RcpPlusValue rcppValue)
        {
            if (m_shutdown)
            {
                return;
            }

            if (rcppValue.opCode == OpcModEn.COPROC_IMG_VER_GET)
            {
                if (m_securityCoprocVersion != null)
                {
                    // The coprocessor version is shown as a plain decimal number.
                    m_securityCoprocVersion.SubItems[1].Text = rcppValue.GetUInt32(0).ToString();
                }
            }
            else if (rcppValue.TagCode == (ushort)EncTagEn.ENC_TAG_GET_CONNECTIONS)
            {
                // The connection tag is a byte block that ActiveConnectionList decodes into single
                // connections.
                byte[] tag = rcppValue.GetByteArray(0);
                if (tag != null && tag.Length > 0)
                {
                    var bRefreshActiveConnections = true;

                    // The list is rebuilt only when the bytes differ from the previous answer: a
                    // different length, or any byte changing. Identical answers arriving each
                    // second leave the list and its selection as they were.
                    if (m_connections != null && m_connections.Length == tag.Length)
                    {
                        bool bConDetailEqual = true;
                        for (var i = 0; i < tag.Length; i++)
                        {
                            if (m_connections[i] != tag[i])
                            {
                                bConDetailEqual = false;
                                break;
                            }
                        }
                        bRefreshActiveConnections = !bConDetailEqual;
                    }
                    if (bRefreshActiveConnections)
                    {
                        m_activeConnectionList = new ActiveConnectionList(tag);
                        LoadTabConnections();
                    }
                    // Keeps its own copy of the bytes for the next comparison.
                    m_connections = new byte[tag.Length];
                    for (var i = 0; i < tag.Length; i++)
                    {
                        m_connections[i] = tag[i];
                    }
                }
                else if (m_listViewConnections.Items.Count > 0)
                {
                    m_listViewConnections.Items.Clear();
                }
            }
            else if (rcppValue.opCode == OpcModEn.DIN_PORT_OFFSET)
            {
                // Once as many answers as inputs have arrived, the row is rebuilt from this last
                // answer: "1" for true, "0" for false and "Error" for a descriptor that is not
                // set, separated by commas. Example: three inputs that are true, false and unset
                // give "1,0,Error".
                m_digitalInputReceived++;
                if (m_digitalInputReceived == m_digitalInputCount && m_digitalInput != null)
                {
                    var val = "";
                    for (ushort n = 1; n <= m_digitalInputCount; n++)
                    {
                        if (val.Length != 0)
                        {
                            val += ",";
                        }

                        if (rcppValue.IsNumDescrSet(n))
                        {
                            val += Convert.ToByte(rcppValue.GetBool(n)).ToString();
                        }
                        else
                        {
                            val += tr("Error");
                        }
                    }

                    if (m_digitalInput.SubItems[1].Text != val)
                    {
                        m_digitalInput.SubItems[1].Text = val;
                    }
                }
            }
            else if (rcppValue.opCode == OpcModEn.DOUT_PORT_OFFSET)
            {
                // Same counting and formatting as the digital inputs, for the outputs.
                m_digitalOutputReceived++;
                if (m_digitalOutputReceived == m_digitalOutputCount && m_digitalOutput != null)
                {
                    var val = "";
                    for (ushort n = 1; n <= m_digitalOutputCount; n++)
                    {
                        if (val.Length != 0)
                        {
                            val += ",";
                        }

                        if (rcppValue.IsNumDescrSet(n))
                        {
                            val += Convert.ToByte(rcppValue.GetBool(n)).ToString();
                        }
                        else
                        {
                            val += tr("Error");
                        }
                    }

                    if (m_digitalOutput.SubItems[1].Text != val)
                    {
                        m_digitalOutput.SubItems[1].Text = val;
                    }
                }
            }
            else if (rcppValue.opCode == OpcModEn.ALARM_STATUS_DIGITAL_ENTRY_OFFSET)
            {
                // Counts the ALARM_STATUS_DIGITAL_ENTRY_OFFSET answers, one per video input, and
                // formats them like the digital inputs.
                m_videoAlarmReceived++;
                if (m_videoAlarmReceived == m_videoAlarmCount && m_videoAlarm != null)
                {
                    var val = "";
                    for (ushort n = 1; n <= m_videoAlarmCount; n++)
                    {
                        if (val.Length != 0)
                        {
                            val += ",";
                        }

                        if (rcppValue.IsNumDescrSet(n))
                        {
                            val += Convert.ToByte(rcppValue.GetBool(n)).ToString();
                        }
                        else
                        {
                            val += tr("Error");
                        }
                    }

                    if (m_videoAlarm.SubItems[1].Text != val)
                    {
                        m_videoAlarm.SubItems[1].Text = val;
                    }
                }
            }
            else if (rcppValue.opCode == OpcModEn.SW_CMD_GET_INP_VIDEOALARM)
            {
                // The SW_CMD_GET_INP_VIDEOALARM answers fill the "Analysis alarm" row, in the same
                // format.
                m_motionAlarmReceived++;
                if (m_motionAlarmReceived == m_motionAlarmCount && m_motionAlarm != null)
                {
                    var val = "";
                    for (ushort n = 1; n <= m_motionAlarmCount; n++)
                    {
                        if (val.Length != 0)
                        {
                            val += ",";
                        }

                        if (rcppValue.IsNumDescrSet(n))
                        {
                            val += Convert.ToByte(rcppValue.GetBool(n)).ToString();
                        }
                        else
                        {
                            val += tr("Error");
                        }
                    }

                    if (m_motionAlarm.SubItems[1].Text != val)
                    {
                        m_motionAlarm.SubItems[1].Text = val;
                    }
                }
            }
            else if (rcppValue.opCode == OpcModEn.SW_CMD_GET_THERMOSTAT_COUNT)
            {
                if (rcppValue.IsNumDescrSet(0))
                {
                    // Any count above 0 makes the timer start reading the thermostat values.
                    m_tempSensCount = (int)rcppValue.GetUInt32(0);
                }
            }
            else if (rcppValue.opCode == OpcModEn.SW_CMD_GET_THERMOSTAT)
            {
                if (m_tempSens != null)
                {
                    // The current value is stored and the combined text is rebuilt with the last
                    // known maximum.
                    m_tempSensVal = GetTempSens(rcppValue);
                    UpdateTemperature();
                }
            }
            else if (rcppValue.opCode == OpcModEn.SW_CMD_GET_MAX_THERMOSTAT)
            {
                if (m_tempSens != null)
                {
                    // The maximum is stored and the combined text is rebuilt with the last known
                    // current value.
                    m_tempSensMaxVal = GetTempSens(rcppValue);
                    UpdateTemperature();
                }
            }
            else if (rcppValue.opCode == OpcModEn.SW_CMD_GET_FAN_SPEED_COUNT)
            {
                if (rcppValue.IsNumDescrSet(0))
                {
                    // Bounds both the timer's fan loop and the answer count below.
                    m_nbrOfFans = rcppValue.GetUInt32(0);
                }
            }
            else if (rcppValue.opCode == OpcModEn.SW_CMD_GET_FAN_SPEED)
            {
                m_fanSpeedReceived++;
                // Each fan becomes a bracketed value, with "[e]" for a descriptor that is not set.
                // Example: two fans at 1200 and unset give "[1200][e]".
                if (m_fanSpeedReceived == m_nbrOfFans && m_fanSpeed != null)
                {
                    var speedVal = "";
                    for (ushort n = 1; n <= m_nbrOfFans; n++)
                    {
                        if (rcppValue.IsNumDescrSet(n))
                        {
                            speedVal = speedVal + @"[" + rcppValue.GetUInt32(n) + @"]";
                        }
                        else
                        {
                            speedVal += @"[e]";
                        }
                    }

                    if (m_fanSpeed.SubItems[1].Text != speedVal)
                    {
                        m_fanSpeed.SubItems[1].Text = speedVal;
                    }
                }
            }
            else if (rcppValue.opCode == OpcModEn.FANS_PSU_INFOS)
            {
                // Without a power row the method returns before the lookup in
                // m_listViewItemByOpCode.
                if (m_powerSupply == null)
                {
                    return;
                }

                // Bit 0 is input 1 and bit 1 is input 2, a set bit meaning OK. Example: 2 gives
                // "Input 1 failed, Input 2 OK". A value above 3, or a missing descriptor read as
                // 0, maps as the switch shows: above 3 gives empty text.
                uint power = 0;
                if (rcppValue.IsNumDescrSet(0))
                {
                    power = rcppValue.GetUInt32(0);
                }

                var val = "";
                switch (power)
                {
                    case 0: val = tr("Input 1 failed, Input 2 failed"); break;
                    case 1: val = tr("Input 1 OK, Input 2 failed"); break;
                    case 2: val = tr("Input 1 failed, Input 2 OK"); break;
                    case 3: val = tr("Input 1 OK, Input 2 OK"); break;
                }

                if (m_powerSupply.SubItems[1].Text != val)
                {
                    m_powerSupply.SubItems[1].Text = val;
                }
            }
            else if (rcppValue.opCode == OpcModEn.ARCHIVE_GET_RAID_STATE)
            {
                // Byte 0 holds three error bits: bit 0 for the HDDs, bit 1 for the device sensor,
                // bit 2 for the coprocessor. Example: 0x05 gives HDD Error, Device OK, Coproc
                // Error.
                byte[] raidState = rcppValue.GetByteArray(0);

                if (raidState != null && raidState.Length >= 1)
                {
                    //
                    // HDD
                    //

                    var val = tr("OK");
                    if ((raidState[0] & 0x0001) == 0x0001)
                    {
                        val = tr("Error");
                    }

                    if (m_sanityCheckHdd != null)
                    {
                        m_sanityCheckHdd.SubItems[1].Text = val;
                    }

                    //
                    // Device sensor
                    //

                    val = tr("OK");
                    if ((raidState[0] & 0x0002) == 0x0002)
                    {
                        val = tr("Error");
                    }

                    if (m_sanityCheckDevice != null)
                    {
                        m_sanityCheckDevice.SubItems[1].Text = val;
                    }

                    //
                    // Coprocessor
                    //

                    val = tr("OK");
                    if ((raidState[0] & 0x0004) == 0x0004)
                    {
                        val = tr("Error");
                    }

                    if (m_sanityCheckCoproc != null)
                    {
                        m_sanityCheckCoproc.SubItems[1].Text = val;
                    }
                }
            }
            else if (rcppValue.opCode == OpcModEn.SW_PRODUCT_STRING)
            {
                // If LoadTabGeneral made no row, one is appended now at the end of the General
                // list.
                if (m_minFWVersion == null)
                {
                    m_minFWVersion = m_listViewGeneral.Items.Add(CreateListViewItem(
                        tr("Min. firmware version"),
                        ""));
                }

                // The 32-bit value is turned into ASCII by ToBinAscii and then into readable
                // version text by VersionTools.
                m_minFWVersion.SubItems[1].Text = VersionTools.GetString(
                    VersionTools.VersionType.VideoJetFirmwareHumanReadable,
                    ConvertArray.ToBinAscii(rcppValue.GetUInt32(0)), true, false);
            }

            ValueToLoadInfo info = null;
            if (m_listViewItemByOpCode.TryGetValue((OpCode)rcppValue.opCode, out info))
            {
                // Registered rows take the string at their stored descriptor index.
                info.ListViewItem.SubItems[1].Text = rcppValue.GetString(info.NumDescr);
            }
        }

        /// <summary>
        /// Handles the owner lookup answer. Failed or incomplete answers, and answers that arrive
        /// after closing started, are dropped.
        /// </summary>
        private void OnResponse(AdvHttpClientResponse r)
        {
            if (m_shutdown || r.Error || !r.Completed)
            {
                return;
            }

            switch (m_whoIsAnswer)
            {
                case WhoIsAnswerEn.ListViewDeviceOwner:
                    if (m_deviceOwner != null)
                    {
                        m_deviceOwner.SubItems[1].Text = r.StringContent;
                    }
                    break;
                case WhoIsAnswerEn.Dialog:
                    {
                        // The IP is everything after "address=" in the request URI, which WhoIs
                        // built; "address=" is 8 characters long.
                        var index = r.RequestURI.IndexOf("address=");
                        string ip = "";
                        if (index > 0)
                        {
                            ip = r.RequestURI.Substring(index + 8);
                        }

                        // The message box is modal and is disposed right after it closes.
                        var dialog = new MsgDialog(
                            "Owner of device " + ip + " : '" + r.StringContent + "'",
                            "Information",
                            MessageBoxButtons.OK,
                           ""
                        );
                        dialog.TopLevel = true;
                        dialog.ShowDialog();
                        dialog.Dispose();
                        break;
                    }
            }
        }

        private delegate void BiComSubComponentVersionDoneDelegate(BiComSubComponentVersion sender);

        private delegate void BiComValueChangedDelegate(BiComValue biComValue);

        /// <summary>
        /// The done event can fire on a background thread, so the work is posted to the UI thread;
        /// it is skipped when the window handle no longer exists, because BeginInvoke needs one.
        /// </summary>
        private void BiComSubComponentVersionDoneInvoke(BiComSubComponentVersion sender)
        {
            if (m_shutdown)
            {
                return;
            }

            if (!this.IsHandleCreated)
            {
                // Dialog was closed while this function's thread was running
                return;
            }

            // BeginInvoke() = no Deadlock, if dialog is closed while the background thread is running
            this.BeginInvoke(new BiComSubComponentVersionDoneDelegate(BiComSubComponentVersionDone), sender);
        }

        /// <summary>
        /// Appends a "Subcomponents" header and one row per version entry at the end of the General
        /// list, after all other sections. Nothing is added when the loader holds no versions.
        /// </summary>
        private void BiComSubComponentVersionDone(BiComSubComponentVersion sender)
        {
            if (m_shutdown)
            {
                return;
            }

            if (m_device.RcppDeviceClass.BiComSubComponentVersion == null)
            {
                return;
            }

            if (m_device.RcppDeviceClass.BiComSubComponentVersion.Version.Count == 0)
            {
                return;
            }

            var itemSubComponents = CreateListViewItem(tr("Subcomponents"), "", IxdalinColors.IxdalinGray10);
            itemSubComponents.Name = "HeaderDevicesettingscommand";
            m_listViewGeneral.Items.Add(itemSubComponents);

            foreach (var item in m_device.RcppDeviceClass.BiComSubComponentVersion.Version)
            {
                // Each key is turned into its display text by BiComSubComponentVersion.GetGuiText.
                m_listViewGeneral.Items.Add(CreateListViewItem(
                    BiComSubComponentVersion.GetGuiText(item.Key),
                    item.Value
                ));
            }
        }

        /// <summary>
        /// Puts a new device photo into the picture box; called on the UI thread by the
        /// continuation set up when the photo tab is selected.
        /// </summary>
        private void m_imageLoader_imageReceived(object sender, Image image)
        {
            if (m_shutdown)
            {
                return;
            }

            if (m_shutdown || image == null)
            {
                return;
            }

            // The previous image is disposed before it is replaced, since every selection of the
            // tab fetches a new one.
            m_pictureBoxDevicePhoto.Image?.Dispose();
            m_pictureBoxDevicePhoto.Image = image;
        }

        /// <summary>
        /// Sends the first reads once the dialog is shown: registered rows, the coprocessor
        /// version, sensor and fan counts, power supply, product string and iSCSI serial number,
        /// depending on device kind. It then starts the polling timer for RCPP devices, begins
        /// loading sub component versions for some types and starts the owner lookup.
        /// </summary>
        private void DeviceInfoDialog_Load(object sender, EventArgs e)
        {
            // Columns are sized once the controls have their real size; SizeChanged repeats this
            // later.
            AlignListViewColumns();

            if (m_device == null)
            {
                return;
            }

            foreach (var item in m_listViewItemByOpCode)
            {
                // Each registered row is read with its own descriptor index; the answers fill the
                // rows through ValueChanged.
                m_device.ReadDeviceValue(item.Key, item.Value.NumDescr, GetValueOptions());
            }

            if (m_device.RcppDeviceClass != null)
            {
                if (m_securityCoprocVersion != null)
                {
                    // Read only when LoadTabGeneral created the coprocessor row.
                    m_device.ReadDeviceValue(OpcModEn.COPROC_IMG_VER_GET, 0, GetValueOptions());
                }

                bool bDivaClassE = RcppUtil.IsDeviceFamily(m_device, VersionTools.DeviceFamilyType.VIPX, ">", 1024);

                ArrayList ar = new ArrayList();
                ar.Add(m_device);

                // Temperature sensors
                m_device.ReadDeviceValue(OpcModEn.SW_CMD_GET_THERMOSTAT_COUNT, 0, GetValueOptions());

                // iSCSI system
                if (m_device.Type == DeviceType.Iscsi)
                {
                    // Sensor serial number
                    m_device.ReadBiComValue("bicom:0002013101a", GetValueOptions());
                }

                // Load Sys Alarms
                if (m_device.Type == DeviceType.JaneishaDivaUme ||
                    m_device.Type == DeviceType.JaneishaDiva ||
                    m_device.Type == DeviceType.JaneishaDivaPrimary ||
                    m_device.Type == DeviceType.VrmDiva)
                {
                    // Fans and power supplies
                    m_device.ReadDeviceValue(OpcModEn.SW_CMD_GET_FAN_SPEED_COUNT, 0, GetValueOptions());
                    // The fan count answer sets m_nbrOfFans, which the timer needs before it reads
                    // the speeds.
                    m_device.ReadDeviceValue(OpcModEn.FANS_PSU_INFOS, 0, GetValueOptions()); //Power supply
                }

                if (m_device.SWVersionInt >= 1536)
                {
                    // Its answer fills, or creates, the min. firmware version row.
                    m_device.ReadDeviceValue(OpcModEn.SW_PRODUCT_STRING, 0, GetValueOptions());
                }

                // Update
                m_updateTimer.Start();

                // For these camera types the sub component versions are loaded into an object
                // shared on the device's RCPP class; it is created only once per device and the
                // handler is removed again in Closing.
                switch (m_device.Type)
                {
                    case DeviceType.VideojetXtdcam720v:
                    case DeviceType.VideojetXtedome720v:
                    case DeviceType.VideojetXtcpt720v:
                    case DeviceType.VideojetXtedome:
                        // Sub component version
                        if (m_device.RcppDeviceClass.BiComSubComponentVersion == null)
                        {
                            m_device.RcppDeviceClass.BiComSubComponentVersion = new BiComSubComponentVersion(m_device.RcppDeviceClass);
                        }
                        m_device.RcppDeviceClass.BiComSubComponentVersion.done += BiComSubComponentVersionDoneInvoke;
                        m_device.RcppDeviceClass.BiComSubComponentVersion.Load();
                        break;
                }
            }

            if (m_whoIs)
            {
                // The first lookup answer goes into the "Device owner:" row, because m_whoIsAnswer
                // still holds its default.
                WhoIs();
            }
        }

        private void WhoIs()
        {
            // The lookup is for the device's own IP address.
            WhoIs(m_device.URL.IpAddress);
        }

        private void WhoIs(string ipAddress)
        {
            // Only one request is in flight per dialog; starting a new lookup disposes the client
            // of the previous one.
            DisposeHttpClient();

            // Sent with empty credentials; certificate checks follow
            // CMSecurity.ValidateStrictMode.
            m_httpClient = new AdvHttpClient(
                new NetworkCredential(),
                CMSecurity.ValidateStrictMode,
                false
            );

            // The owner lookup sends the given IP address as a query parameter to the
            // configured server.
            m_httpClient.GetAsync(
                "http://" + m_whoIsServer + "/whois.php?address=" + ipAddress,
                OnResponse,
                null
            );
        }

        /// <summary>
        /// Sets m_shutdown before anything else so answers arriving during teardown return at once,
        /// then stops the timer and the system monitor, removes the sub component handler, disposes
        /// the HTTP client and stops the snapshot and live video viewers.
        /// </summary>
        private void this_Closing(object sender, CancelEventArgs e)
        {
            m_shutdown = true;
            m_updateTimer.Stop();

            if (m_devSysMonitor != null)
            {
                m_devSysMonitor.Stop();
                m_devSysMonitor.IsActiveControl = false; // kick from Cache
                m_devSysMonitor.ReleaseDevice();
            }

            if (m_device != null && m_device.RcppDeviceClass != null)
            {
                switch (m_device.Type)
                {
                    case DeviceType.VideojetXtdcam720v:
                    case DeviceType.VideojetXtedome720v:
                    case DeviceType.VideojetXtcpt720v:
                    case DeviceType.VideojetXtedome:
                        if (m_device != null && m_device.RcppDeviceClass.BiComSubComponentVersion != null)
                        {
                            // Without this, the shared loader on the device would keep calling
                            // into the closed dialog.
                            m_device.RcppDeviceClass.BiComSubComponentVersion.done -= BiComSubComponentVersionDoneInvoke;
                        }
                        break;
                }
            }

            DisposeHttpClient();

            if (m_imageLoader != null)
            {
                // The handler is cleared so no image is delivered to the closed dialog.
                m_imageLoader.imageReceived = null;
            }

            if (m_snapshotView != null)
            {
                m_snapshotView.Cleanup();
                m_snapshotView = null;
            }

            if (m_liveVideo != null)
            {
                m_liveVideo.Disconnect();
            }
        }

        private void m_buttonOK_Click(object sender, EventArgs e)
        {
            // Closing raises the Closing event, where this_Closing does the cleanup.
            Close();
        }

        /// <summary>
        /// Copies the selected tab's content. Only the General, Capabilities, Database and
        /// NetworkScan tabs are handled, matching the tabs on which the button is visible.
        /// </summary>
        private void m_buttonCopy_Click(object sender, EventArgs e)
        {
            var tabPage = m_tabControl.SelectedTab;

            switch (tabPage.Tag.ToString())
            {
                case "General":
                    // Copies the full list with section headers, in the format built by
                    // Copy(ListView).
                    Copy(m_listViewGeneral);
                    break;

                case "Capabilities":
                    Copy(m_treeListViewCapabilities);
                    break;

                case "Database":
                    if (!string.IsNullOrEmpty(this.m_richTextBoxDatabase.Text))
                    {
                        // Unlike SetClipboard, these calls are not wrapped in a try/catch.
                        Clipboard.SetText(this.m_richTextBoxDatabase.Text);
                    }
                    break;

                case "NetworkScan":
                    if (!string.IsNullOrEmpty(this.m_richTextBoxNetworkScan.Text))
                    {
                        Clipboard.SetText(this.m_richTextBoxNetworkScan.Text);
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts an owner lookup for the IP in the first column of the selected connection, shown
        /// in a message box. Requires the lookup switch and one selected row.
        /// </summary>
        private void m_listViewConnections_DoubleClick(object sender, EventArgs e)
        {
            if (!m_whoIs)
            {
                return;
            }

            if (m_listViewConnections.SelectedItems == null)
            {
                return;
            }

            if (m_listViewConnections.SelectedItems.Count < 1)
            {
                return;
            }

            // From here on, lookup answers go to a message box instead of the General row.
            m_whoIsAnswer = WhoIsAnswerEn.Dialog;

            WhoIs(m_listViewConnections.SelectedItems[0].Text);
        }

        /// <summary>
        /// Runs in three steps: set up the newly selected tab, shut down what the previous tab had
        /// started, then show or hide the Copy button. The new Tag is stored last so the next
        /// change knows which tab was left.
        /// </summary>
        private void m_tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            TabPage tabPage = m_tabControl.SelectedTab;
            if (tabPage == null)
            {
                return;
            }

            switch (tabPage.Tag.ToString())
            {
                case "LiveVideo":
                    // Without cameras the handler returns early, so m_lastSelectedPage keeps the
                    // previous tab and the Copy button is not updated.
                    if (m_cameraCount == 0)
                    {
                        return;
                    }

                    // The viewer is created only once; later selections just connect again.
                    if (!m_tabSnapshotLoaded)
                    {
                        m_tabSnapshotLoaded = true;
                        LoadTabSnapshot();
                    }

                    ConnectLiveVideo();
                    break;

                case "Status":
                    // Update device info
                    if (m_device.RcppDeviceClass != null)
                    {
                        // The monitor exists only for RCPP devices, the same condition checked
                        // here.
                        m_devSysMonitor.Start();
                    }
                    break;

                case "DevicePhoto":
                    // The photo request is cancelled after 5000 milliseconds.
                    var cts = new CancellationTokenSource(5000);

                    try
                    {
                        Task<Image> taskImage = m_device.GetDeviceImage(cts.Token);
                        // The continuation runs on the UI thread through the current
                        // synchronization context, so the picture box can be set directly; a
                        // failed or cancelled task shows nothing.
                        taskImage.ContinueWith(image =>
                        {
                            if (image.Status == TaskStatus.RanToCompletion)
                            {
                                m_imageLoader_imageReceived(this, image.Result);
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    catch (Exception)
                    {

                    }
                    break;

                case "Capabilities":
                    // Fills the tree on first selection only; LoadTabCapabilities ignores later
                    // calls.
                    LoadTabCapabilities();
                    break;
            }

            switch (m_lastSelectedPage)
            {
                case "LiveVideo":
                    if (m_liveVideo != null)
                    {
                        // Leaving the tab drops the stream, and clearing the flag lets
                        // ConnectLiveVideo connect again on return.
                        m_liveVideo.Disconnect();
                        m_videoConnected = false;
                    }
                    break;

                case "Status":
                    if (m_device.RcppDeviceClass != null)
                    {
                        // The monitor runs only while the Status tab is shown.
                        m_devSysMonitor.Stop();
                    }
                    break;
            }

            switch (tabPage.Tag.ToString())
            {
                case "General":
                case "Capabilities":
                case "Database":
                case "NetworkScan":
                    // The same four Tags that m_buttonCopy_Click handles.
                    m_buttonCopy.Visible = true;
                    break;

                default:
                    m_buttonCopy.Visible = false;
                    break;
            }

            m_lastSelectedPage = tabPage.Tag.ToString();
        }

        private void DeviceInfoDialog_SizeChanged(object sender, EventArgs e)
        {
            // Column widths and the live video size follow the new dialog size.
            AlignListViewColumns();

            if (m_liveVideo != null)
            {
                // evaluate new size
                LiveVideoTools.FitSize(
                    m_liveVideo,
                    m_liveVideo.Parent.Width,
                    m_liveVideo.Parent.Height,
                    m_liveVideo.Parent.Width
                );
            }
        }

        /// <summary>
        /// Copies from whichever control the menu was opened on (SourceControl). A selected value
        /// row gives "name\tvalue". A selected header, meaning a row with an empty value, gives the
        /// header and the following value rows up to the next row with an empty value; when that
        /// header is the first row, the whole list is copied. Example: selecting "Network" copies
        /// that header and its rows, stopping at "Authentication". Rows still waiting for a value
        /// also count as headers and end the copy.
        /// </summary>
        private void m_menuCopy_Click(object sender, EventArgs e)
        {
            string clipboardString = "";
            // GetType() is compared exactly, so only these two control types are handled.
            if (((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl.GetType() == typeof(IxdalinCustomListView))
            {
                ListView listView = (ListView)((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl;
                if (listView == null)
                {
                    return;
                }
                if (listView.SelectedItems.Count != 1)
                {
                    return;
                }

                bool isSectionHeader = listView.SelectedItems[0].SubItems.Count >= 2 &&
                                       listView.SelectedItems[0].SubItems[1].Text == "";
                if (isSectionHeader)
                {
                    // A section that starts the list has no earlier header to bound it, so the
                    // loop then runs to the end without breaking.
                    bool secHeadIsFirstInList = isSectionHeader && listView.SelectedItems[0] == listView.Items[0];
                    bool selSection = secHeadIsFirstInList;
                    StringBuilder sb = new StringBuilder();
                    foreach (ListViewItem item in listView.Items)
                    {
                        if (selSection || item == listView.SelectedItems[0])
                        {
                            bool isValueItem = item.SubItems.Count >= 2 && item.SubItems[1].Text.Length > 0;
                            // Stops at the first row without a value after copying has started.
                            if (selSection && !isValueItem && !secHeadIsFirstInList)
                            {
                                // Reached next section heading
                                break;
                            }
                            selSection = true;
                            if (isValueItem)
                            {
                                sb.Append('\t');
                            }
                            sb.Append(item.SubItems[0].Text);
                            if (isValueItem)
                            {
                                sb.Append('\t');
                                sb.Append(item.SubItems[1].Text);
                            }
                            sb.Append('\n');
                        }
                    }
                    clipboardString = sb.ToString();
                }
                else if (listView.SelectedItems[0].SubItems.Count >= 1)
                {
                    clipboardString = listView.SelectedItems[0].SubItems[0].Text;
                    if (listView.SelectedItems[0].SubItems.Count >= 2 && listView.SelectedItems[0].SubItems[1].Text.Length > 0)
                    {
                        clipboardString += "\t" + listView.SelectedItems[0].SubItems[1].Text;
                    }
                }
            }
            else if (((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl.GetType() == typeof(DBTreeListView))
            {
                DBTreeListView treeListView = (DBTreeListView)((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl;
                if (treeListView == null)
                {
                    return;
                }
                if (treeListView.SelectedNodes.Count != 1)
                {
                    return;
                }
                // A tree node gives its name, plus a tab and its value when the value is not
                // empty.
                var node = treeListView.SelectedNodes[0].DbNode();
                int cellCount = node.CellCount;
                if (cellCount >= 1)
                {
                    if (node.GetCellInfo(0).Text != null)
                    {
                        clipboardString = node.GetCellInfo(0).Text;
                    }
                }

                if (cellCount >= 2)
                {
                    string str = node.GetCellInfo(1).Text;
                    if (str != null && str.Length > 0)
                    {
                        clipboardString += "\t" + str;
                    }
                }
            }
            else
            {
                return;
            }

            // Empty text is never put on the clipboard.
            if (!string.IsNullOrEmpty(clipboardString))
            {
                SetClipboard(clipboardString);
            }
        }

        /// <summary>
        /// Copies only the name of the selected row or node.
        /// </summary>
        private void m_menuCopyName_Click(object sender, EventArgs e)
        {
            if (((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl.GetType() == typeof(IxdalinCustomListView))
            {
                ListView listView = (ListView)((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl;
                if (listView == null)
                {
                    return;
                }
                if (listView.SelectedItems.Count != 1)
                {
                    return;
                }

                if (listView.SelectedItems[0].SubItems.Count >= 1)
                {
                    SetClipboard(listView.SelectedItems[0].SubItems[0].Text);
                    return;
                }
            }
            else if (((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl.GetType() == typeof(DBTreeListView))
            {
                DBTreeListView treeListView = (DBTreeListView)((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl;
                if (treeListView == null)
                {
                    return;
                }
                if (treeListView.SelectedNodes.Count != 1)
                {
                    return;
                }

                if (treeListView.SelectedNodes[0].DbNode().CellCount >= 1)
                {
                    SetClipboard(treeListView.SelectedNodes[0].DbNode().GetCellInfo(0).Text);
                    return;
                }
            }
        }

        /// <summary>
        /// All exceptions from the clipboard call are ignored.
        /// </summary>
        private void SetClipboard(string text)
        {
            // Clipboard.SetText() fails sometimes, therefor the try/catch
            try
            {
                Clipboard.SetText(text);
            }
            catch
            {
                // Nothing to do.
            }
        }

        /// <summary>
        /// Copies only the value of the selected row or node, and only when it is not empty.
        /// </summary>
        private void m_menuCopyValue_Click(object sender, EventArgs e)
        {
            if (((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl.GetType() == typeof(IxdalinCustomListView))
            {
                ListView listView = (ListView)((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl;
                if (listView == null)
                {
                    return;
                }

                if (listView.SelectedItems.Count != 1)
                {
                    return;
                }

                if (listView.SelectedItems[0].SubItems.Count >= 2 && listView.SelectedItems[0].SubItems[1].Text.Length > 0)
                {
                    SetClipboard(listView.SelectedItems[0].SubItems[1].Text);
                    return;
                }
            }
            else if (((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl.GetType() == typeof(DBTreeListView))
            {
                DBTreeListView treeListView = (DBTreeListView)((ContextMenuStrip)((ToolStripMenuItem)sender).Owner).SourceControl;
                if (treeListView == null)
                {
                    return;
                }

                if (treeListView.SelectedNodes.Count != 1)
                {
                    return;
                }

                if (treeListView.SelectedNodes[0].DbNode().CellCount >= 2)
                {
                    string str = treeListView.SelectedNodes[0].DbNode().GetCellInfo(1).Text;
                    if (str != null && str.Length > 0)
                    {
                        SetClipboard(treeListView.SelectedNodes[0].Cells[1].Text);
                        return;
                    }
                }
            }
        }

        private void m_listViewGeneral_MouseDown(object sender, MouseEventArgs e)
        {
            ListView_MouseDown(sender, e);
        }

        private void m_treeListViewCapabilities_MouseDown(object sender, MouseEventArgs e)
        {
            ListView_MouseDown(sender, e);
        }

        /// <summary>
        /// Opens the shared copy menu at the click point on a right-click. "Copy" is always
        /// visible; "Copy name" and "Copy value" appear only when the selected row has exactly two
        /// columns with a non-empty value. The selection is taken as it is at mouse-down.
        /// </summary>
        private void ListView_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }
            bool show = false;
            Control control = null;
            if (sender.GetType() == typeof(IxdalinCustomListView))
            {
                ListView listView = (ListView)sender;
                control = listView;
                if (listView == null)
                {
                    return;
                }
                if (listView.SelectedItems.Count == 1 && listView.SelectedItems[0].SubItems.Count == 2)
                {
                    show = listView.SelectedItems[0].SubItems[1].Text.Length > 0;
                }
            }
            else if (sender.GetType() == typeof(DBTreeListView))
            {
                DBTreeListView treeListView = (DBTreeListView)sender;
                if (treeListView == null)
                {
                    return;
                }
                // A tree with no single selected node shows no menu at all, while a list still
                // shows "Copy", whose handler then does nothing.
                if (treeListView.SelectedNodes.Count != 1)
                {
                    return;
                }
                control = treeListView;
                if (treeListView.SelectedNodes[0].DbNode().CellCount == 2)
                {
                    string str = treeListView.SelectedNodes[0].DbNode().GetCellInfo(1).Text;
                    show = !string.IsNullOrEmpty(str);
                }
            }
            else
            {
                return;
            }
            m_menuCopy.Visible = true;
            m_menuCopyName.Visible = m_menuCopyValue.Visible = show;
            // Showing the menu on the control makes it that menu's SourceControl, which the click
            // handlers read.
            m_menuListView.Show(control, new Point(e.X, e.Y));
        }

        /// <summary>
        /// A change in the video status can change the picture size, so the viewer is fitted to its
        /// tab page again.
        /// </summary>
        private void m_liveVideo_videoStatusChanged(ILiveVideo source, Ixdalin.VideoSDK.AxCameoLib._ICameoEvents_VideoStatusEvent e)
        {
            LiveVideoTools.FitSize(source, source.Control.Parent.Width, source.Control.Parent.Height, source.Control.Parent.Width);
        }
    }
}
