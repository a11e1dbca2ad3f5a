/*
 * Edits one or more camera items for a camera list in a dialog. The dialog works on copies of the
 * given items and can connect to the device behind the URL. It rebuilds the protocol, video-input,
 * profile and camera-name controls from whichever device is known or connected for each item.
 * Every routine that refills controls runs with m_init set, so the controls' change handlers
 * ignore those programmatic updates. Connection results from CMDeviceConnector are moved onto the
 * UI thread, attach the connected device to the matching CEDevice and trigger a rebuild. Edits to
 * the URL or credentials start a one-second timer whose tick decides what to re-enable or
 * re-detect, and OK writes the control values into the items, checks them and hands them to the
 * camera list control.
 */
using DevComponents.AdvTree;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Label = System.Windows.Forms.Label;
using TextBox = System.Windows.Forms.TextBox;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Onvif;
using static Britetec.VidosLite.ConfigManager.Onvif.StreamUriParams;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using static Britetec.VidosLite.ConfigManager.Resources.Devices.OnvifDevice;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.CameraList
{
    public class CameraEditor2 : Form
    {
        /// <summary>
        /// Pairs an edited copy of a camera item with two devices: the device taken from the item
        /// when the dialog opened, and the device reported by a connection made in this dialog.
        /// </summary>
        public class CEDevice
        {
            public CameraItem CameraItem;
            public IDevice UrlDevice;
            /// <summary>
            /// Stays null until DeviceConnector_connectResult receives a result whose URL ID
            /// matches this item's URL.
            /// </summary>
            public IDevice ConnectedDevice;
            public CEDevice(CameraItem cameraItem, IDevice urlDevice)
            {
                CameraItem = cameraItem;
                UrlDevice = urlDevice;
            }
            /// <summary>
            /// Prefers the device from a live connection, so after a connect the settings routines
            /// read profiles, stream protocols and cameras from it. Before that the item's own
            /// device is used, and it may be null.
            /// </summary>
            public IDevice GetDevice()
            {
                if (ConnectedDevice == null)
                {
                    return UrlDevice;
                }
                else
                {
                    return ConnectedDevice;
                }
            }
        }

        /// <summary>
        /// Of these values only Edit changes behaviour in the code shown: SetVideoInputs leaves out
        /// the 'All' video input entry in Edit mode.
        /// </summary>
        public enum AddMode
        {
            AddNetworkScan,
            Add,
            Edit
        }

        /// <summary>
        /// Tree dropdown for ONVIF media profiles, created in the constructor rather than in
        /// InitializeComponent. Each node's Tag holds the profile token and its second cell the
        /// video source name.
        /// </summary>
        private CMComboTree m_comboTreeProfile;
        CameraListControl m_cListControl;
        /// <summary>
        /// One entry per camera item being edited. More than one entry puts the dialog in
        /// multi-edit mode, where the URL field is locked and fields whose values differ show the
        /// 'Multiple' text.
        /// </summary>
        private List<CEDevice> m_devices = new List<CEDevice>();
        AddMode m_addMode;
        CMDeviceConnector m_deviceConnector;
        /// <summary>
        /// Decides how ONVIF stream protocols map to connection types. It is 2 when the VSG
        /// software version is at least 0x0700 and 1 otherwise. Version 1 folds RTSP into TCP_HTTP,
        /// while version 2 keeps a separate TCP_RTSP choice.
        /// </summary>
        int ConnectionTypeVersion
        {
            get
            {
                if (m_cListControl.VSG.SWVersionInt >= 0x0700)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
        }
        /// <summary>
        /// Set when the form starts closing, so late connection results and timer ticks return
        /// without touching the controls.
        /// </summary>
        bool m_formClosing = false;
        private Timer m_urlTimer;
        /// <summary>
        /// Set by the text-changed handlers and consumed by the timer tick. A URL change takes
        /// precedence over a credential change, and handling it clears both flags.
        /// </summary>
        private bool m_urlChanged;
        private bool m_userOrPasswordChanged;
        /// <summary>
        /// While true, the change handlers of the URL, credential, type, video input and profile
        /// controls return at once. It is true during construction and while SetProtocolSettings
        /// and the RTSP branch of OnUrlChanged refill controls.
        /// </summary>
        bool m_init = true;
        /// <summary>
        /// Translated display strings. m_multipleText is also compared against control text to
        /// detect that a field still shows the multi-value placeholder. m_camText and m_vsgCamText
        /// double as DataTable column names.
        /// </summary>
        string m_multipleText;
        string m_allText;
        string m_notAvailableText;
        string m_vsgCamText;
        string m_camText;

        private IContainer components;
        private TableLayoutPanel m_tableLayoutPanel;
        private Label m_descriptionLabel;
        private GroupBox m_groupBoxConnection;
        private TableLayoutPanel m_tableLayoutPanelConnection;
        private Label m_labelURL;
        private Label m_labelUserName;
        private Label m_labelPassword;
        private ComboBox m_comboBoxURL;
        private TextBox m_textBoxUserName;
        private GroupBox m_groupBoxProtocol;
        private Panel panel1;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOK;
        private TextBox m_textBoxPassword;
        private Panel m_panelConnectionButtons;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonConnect;
        private TableLayoutPanel m_tableLayoutPanelProtocol;
        private Label m_labelDeviceProtocol;
        private Label m_labelVideoInput;
        private Label m_labelStream;
        private Label m_labelProfile;
        private Label m_labelProtocol;
        private Label m_labelRate;
        private ComboBox m_comboBoxDeviceProtocol;
        private ComboBox m_comboBoxVideoInput;
        private ComboBox m_comboBoxStream;
        private ComboBox m_comboBoxProtocol;
        private ComboBox m_comboBoxRate;
        private Label m_labelCameraNames;
        private Label m_labelConnectMsg;
        private DataGridView m_dataGridViewCameraNames;

        /// <summary>
        /// Expects at least one camera item, because with a single item the URL text is read from
        /// m_devices[0]. Each item is copied with new CameraItem(...), so edits stay on the copies
        /// until OK hands them to addCameras. The original item's Device becomes the UrlDevice of
        /// its CEDevice.
        /// </summary>
        public CameraEditor2(CameraListControl cListControl, List<CameraItem> cameraItems, AddMode addMode)
        {
            InitializeComponent();

            // The profile tree goes into column 1, row 3 of the protocol table, the cell that
            // InitializeComponent leaves empty beside the Profile label.
            m_comboTreeProfile = new CMComboTree();
            m_comboTreeProfile.Dock = DockStyle.Top;
            m_comboTreeProfile.Location = new Point(173, 84);
            m_comboTreeProfile.Size = new Size(204, 21);
            m_tableLayoutPanelProtocol.Controls.Add(m_comboTreeProfile, 1, 3);
            m_comboTreeProfile.SelectionChanged += ComboTreeProfile_SelectionChanged;
            m_comboTreeProfile.AddHeader("Profile", 50, true);
            m_comboTreeProfile.AddHeader("Video source", 50, true);

            BackColor = ColorScheme.DialogBackgroundColor;

            m_cListControl = cListControl;
            foreach (var cameraItem in cameraItems)
            {
                var ceDevice = new CEDevice(new CameraItem(cameraItem), cameraItem.Device);
                if (ceDevice.CameraItem.Url.URL.Contains("/onvif/device_service"))
                {
                    ceDevice.CameraItem.Url.UseUnsafe(url => ceDevice.CameraItem.Url = new Url(url.Replace("/onvif/device_service", "")));
                }
                m_devices.Add(ceDevice);
            }
            m_addMode = addMode;
            // These strings are fixed once here. The 'Multiple' text doubles as a marker that
            // later code compares against field text.
            m_multipleText = Translations.Multiple;
            m_notAvailableText = tr("Not available");
            m_allText = tr("All");
            m_vsgCamText = tr("VSG Camera Name");
            m_camText = tr("Camera Name");

            Text = tr("Camera Editor");
            m_descriptionLabel.Text = tr(
                "Enter the necessary information in the 'Connection' group and click 'Connect'. " +
                "You may skip this step for cameras that are not accessible.");
            m_groupBoxConnection.Text = tr("Connection");
            m_labelURL.Text = tr("URL");
            m_labelUserName.Text = tr("User name");
            m_labelPassword.Text = tr("Password");
            m_buttonConnect.Text = tr("Connect");
            m_groupBoxProtocol.Text = tr("Protocol settings");
            m_labelDeviceProtocol.Text = tr("Type");
            m_labelVideoInput.Text = tr("Video input");
            m_labelStream.Text = tr("Stream");
            m_labelProfile.Text = tr("Profile");
            m_labelProtocol.Text = tr("Protocol");
            m_labelRate.Text = tr("Rate [ips]");
            m_labelCameraNames.Text = tr("A VSG camera name is mandatory. You may change the name in the 'VSG Camera Name' column.");
            m_buttonOK.Text = tr("OK");
            m_buttonCancel.Text = tr("Cancel");

            m_deviceConnector = new CMDeviceConnector();
            // Connection results may arrive on another thread; the handler moves itself onto the
            // UI thread.
            m_deviceConnector.connectResult += new CMDeviceConnector.ConnectResultEvent(DeviceConnector_connectResult);

            // Started by the text-changed handlers and stopped by its own first tick. The URL and
            // credential checks therefore run on a tick about a second after the timer starts, not
            // inside each keystroke's handler.
            m_urlTimer = new Timer();
            m_urlTimer.Interval = 1000;
            m_urlTimer.Tick += new EventHandler(UrlTimerEventProcessor);

            // framerates
            for (int n = 1; n <= 30; n++)
            {
                // Rates 1 to 30 are added in order, so an entry's index is its rate minus one.
                m_comboBoxRate.Items.Add(n.ToString());
            }
            m_comboBoxRate.SelectedIndex = 9;   // 10
            // urls
            List<CameraItem> list = m_cListControl.getDetectionList();
            if (list != null)
            {
                // Previously detected cameras are offered as URL suggestions. Each entry carries
                // its CameraItem as Tag, which GetUrlDevice and GeSetectedCameraItem use to reach
                // the detected device.
                foreach (CameraItem item in list)
                {
                    m_comboBoxURL.Items.Add(new ComboBoxItem(item.Url.URL, item));
                }
            }

            if (m_devices.Count > 1)
            {
                m_comboBoxURL.Text = m_multipleText;
                m_comboBoxURL.Enabled = false;  // changing the url on more than one device is not a good idea due to authentication problems
            }
            else
            {
                // Setting the text here does not start the URL timer, because m_init is still
                // true.
                m_comboBoxURL.Text = m_devices[0].CameraItem.Url.URL;
            }

            // user name and password
            var svcUserName = new StringValueContainer();
            var svcPassword = new StringValueContainer();
            var ivcProtocol = new Int32ValueContainer();
            // Each item's value is fed into the containers, and after the loop their MultipleValue
            // flag tells whether the items disagree. The password is available as plain text only
            // inside the SecureStringTools callback.
            foreach (var dev in m_devices)
            {
                svcUserName.Value = dev.CameraItem.Url.Username;
                SecureStringTools.UseUnsafe(dev.CameraItem.Url.SecurePassword, (pwd) => svcPassword.Value = pwd);
                ivcProtocol.Value = (int)dev.CameraItem.Protocol;
            }
            // Differing credentials leave the box empty. SetGetCameraItemValue reads an empty box
            // as "keep each item's own value".
            m_textBoxUserName.Text = (svcUserName.MultipleValue ? "" : svcUserName.Value);
            m_textBoxPassword.Text = (svcPassword.MultipleValue ? "" : svcPassword.Value);

            // device protocol (type)
            if (ivcProtocol.MultipleValue)
            {
                m_comboBoxDeviceProtocol.Text = m_multipleText;
            }
            else
            {
                CameraItem.ProtocolEnum protocol = (CameraItem.ProtocolEnum)ivcProtocol.Value;
                if (protocol == CameraItem.ProtocolEnum.None)
                {
                    protocol = CameraItem.ProtocolEnum.Ixdalin;   // protocol unknow so default to Ixdalin
                }

                // An RTSP item only offers RTSP, an ONVIF item only offers ONVIF, and anything
                // else offers Ixdalin, ONVIF and JPEG.
                if (protocol == CameraItem.ProtocolEnum.RTSP)
                {
                    AddDeviceProtocolTypeItem(protocol);
                }
                else
                {
                    // The type list depends on the item's protocol: RTSP items get only RTSP,
                    // ONVIF items get the ONVIF list, and Ixdalin and JPEG items get the Rcpp
                    // list.
                    AddDeviceProtocolTypeItems(protocol == CameraItem.ProtocolEnum.ONVIF ? DeviceClassType.Onvif : DeviceClassType.Rcpp);
                }

                // Selecting raises SelectedIndexChanged, but m_init makes that handler return, so
                // the settings are built by the explicit call below.
                SelectDeviceProtocol(protocol);

                // setup of other controls
                SetProtocolSettings();
            }

            // From here on, user edits of the fields reach their handlers.
            m_init = false;
        }

        /// <summary>
        /// Looks up the text in the translator under the CameraEditor context. The warnings shown
        /// from SetGetCameraItemValue use CameraListControl.tr instead.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate("CameraEditor", text);
        }

        /// <summary>
        /// Builds the three-column name table: number, device-side camera name and VSG camera name,
        /// of which only the last is writable. Rows are filled by the translated column names,
        /// while SetGetCameraItemValue reads the VSG name by position as cell 2.
        /// </summary>
        private DataTable CreateDataTable()
        {
            m_dataGridViewCameraNames.SuspendLayout();

            // Declare DataTable
            DataTable dt = new DataTable();

            // Declare DataColumn
            DataColumn dc = new DataColumn("#");
            dc.ReadOnly = true;
            dt.Columns.Add(dc);
            dc = new DataColumn(m_camText);
            dc.ReadOnly = true;
            dt.Columns.Add(dc);
            dc = new DataColumn(m_vsgCamText);
            dc.ReadOnly = false;
            dt.Columns.Add(dc);

            return dt;
        }

        /// <summary>
        /// Finds the device behind the URL field. A chosen detection-list entry gives its
        /// CameraItem's Device directly. Otherwise the text is parsed as a Url and the device is
        /// looked up in DeviceManager by its ID. Callers handle a null result.
        /// </summary>
        private IDevice GetUrlDevice()
        {
            if (m_comboBoxURL.Text != m_multipleText &&
                m_comboBoxURL.SelectedItem != null &&
                m_comboBoxURL.SelectedItem is ComboBoxItem &&
                ((ComboBoxItem)m_comboBoxURL.SelectedItem).Tag != null)
            {
                return ((CameraItem)((ComboBoxItem)m_comboBoxURL.SelectedItem).Tag).Device;
            }
            else
            {
                Url url = new Url(m_comboBoxURL.Text);
                return DeviceManager.GetDeviceByUrlID(url.ID);
            }
        }

        /// <summary>
        /// Returns the detection-list CameraItem behind the URL field. Returns null when no entry
        /// with a Tag is selected or when the field shows the 'Multiple' text.
        /// </summary>
        private CameraItem GeSetectedCameraItem()
        {
            if (m_comboBoxURL.Text != m_multipleText &&
                m_comboBoxURL.SelectedItem != null &&
                m_comboBoxURL.SelectedItem is ComboBoxItem &&
                ((ComboBoxItem)m_comboBoxURL.SelectedItem).Tag != null)
            {
                return (CameraItem)((ComboBoxItem)m_comboBoxURL.SelectedItem).Tag;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns None when the type list is empty or nothing is selected. SetProtocolSettings
        /// then fills no protocol-specific controls, and SetGetCameraItemValue keeps each item's
        /// own protocol.
        /// </summary>
        private CameraItem.ProtocolEnum GetSelectedDeviceProtocol()
        {
            if (m_comboBoxDeviceProtocol.SelectedItem == null)
            {
                return CameraItem.ProtocolEnum.None;
            }
            else
            {
                return (CameraItem.ProtocolEnum)((ComboBoxItem)m_comboBoxDeviceProtocol.SelectedItem).Tag;
            }
        }

        /// <summary>
        /// Falls back to TCP_HTTP when no entry is selected. The entries' Tag holds a
        /// ConnectionEnum only while the list was built by AddCBProtocolSettingsIxdalin.
        /// </summary>
        private CameraItem.ConnectionEnum GetSelectedStreamProtocolIxdalin()
        {
            if (m_comboBoxProtocol.SelectedItem == null)
            {
                return CameraItem.ConnectionEnum.TCP_HTTP;
            }
            else
            {
                return (CameraItem.ConnectionEnum)((ComboBoxItem)m_comboBoxProtocol.SelectedItem).Tag;
            }
        }

        /// <summary>
        /// Returns the selected map key that describes an ONVIF protocol and stream, or an empty
        /// string. An empty string makes SetGetCameraItemValue fall back to the device's first
        /// stream protocol.
        /// </summary>
        private string GetSelectedStreamProtocolONVIF()
        {
            if (m_comboBoxProtocol.SelectedItem == null)
            {
                return "";
            }
            else
            {
                return ((ComboBoxItem)m_comboBoxProtocol.SelectedItem).Tag.ToString();
            }
        }

        /// <summary>
        /// Returns null when the tree has no profiles; otherwise returns the tree's selected node,
        /// which may itself be null when nothing is chosen.
        /// </summary>
        private Node GetSelectedProfileItem()
        {
            if (m_comboTreeProfile.Nodes.Count == 0)
            {
                return null;
            }
            else
            {
                return m_comboTreeProfile.SelectedNode;
            }
        }

        /// <summary>
        /// Returns the chosen input's ID, where -1 means the 'All' entry and -2 means nothing is
        /// selected. The value -2 matches no camera, so callers find no sub-device for it.
        /// </summary>
        private int GetSelectedVideoInput()
        {
            if (m_comboBoxVideoInput.SelectedItem == null)
            {
                return -2;
            }
            else
            {
                return ((ComboBoxItem)m_comboBoxVideoInput.SelectedItem).ID;
            }
        }

        /// <summary>
        /// Central rebuild of the protocol group: fills the type-specific controls, then the
        /// camera-name grid. m_init is set so the SelectedIndexChanged events raised while
        /// refilling do not re-enter this method. A None type refreshes only the name grid.
        /// </summary>
        private void SetProtocolSettings()
        {
            m_init = true;

            switch (GetSelectedDeviceProtocol())
            {
                case CameraItem.ProtocolEnum.Ixdalin: SetProtocolSettingsIxdalin();
                    break;
                case CameraItem.ProtocolEnum.ONVIF: SetProtocolSettingsONVIF();
                    break;
                case CameraItem.ProtocolEnum.JPEG: SetProtocolSettingsJPEG();
                    break;
                case CameraItem.ProtocolEnum.RTSP: SetProtocolSettingsRTSP();
                    break;
            }

            SetProtocolSettingsCameraNames();

            m_init = false;
        }

        /// <summary>
        /// Ixdalin shows editable video input and stream, plus the three fixed connection choices,
        /// and selects the connection shared by all items.
        /// </summary>
        private void SetProtocolSettingsIxdalin()
        {
            // visibility and enabled
            m_labelVideoInput.Visible = m_comboBoxVideoInput.Visible = true;
            m_labelVideoInput.Enabled = m_comboBoxVideoInput.Enabled = true;
            m_labelStream.Visible = m_comboBoxStream.Visible = true;
            m_labelStream.Enabled = m_comboBoxStream.Enabled = true;
            m_labelProfile.Visible = m_comboTreeProfile.Visible = false;
            m_labelProtocol.Visible = m_comboBoxProtocol.Visible = true;
            m_labelRate.Visible = m_comboBoxRate.Visible = false;

            // video input
            SetVideoInputs();

            // stream
            SetStream();

            // protocol
            AddCBProtocolSettingsIxdalin();
            // The items' stored Connection values are compared; if they differ, the 'Multiple'
            // text is shown instead of a selection.
            var valueContainer = new Int32ValueContainer();
            foreach (CEDevice dev in m_devices)
            {
                valueContainer.Value = (int)dev.CameraItem.Connection;
            }
            if (valueContainer.MultipleValue)
            {
                m_comboBoxProtocol.Text = m_multipleText;
            }
            else
            {
                SelectStreamProtocolIxdalin((CameraItem.ConnectionEnum)valueContainer.Value);
            }
        }

        /// <summary>
        /// Builds the fixed connection list with the ConnectionEnum as Tag. SetProtocolSettingsRTSP
        /// reuses it and relies on UDP multicast being the first entry.
        /// </summary>
        private void AddCBProtocolSettingsIxdalin()
        {
            m_comboBoxProtocol.Items.Clear();
            m_comboBoxProtocol.Items.Add(new ComboBoxItem(tr("UDP multicast"), CameraItem.ConnectionEnum.UDPMulticast));
            m_comboBoxProtocol.Items.Add(new ComboBoxItem(tr("UDP unicast"), CameraItem.ConnectionEnum.UDPUnicast));
            m_comboBoxProtocol.Items.Add(new ComboBoxItem(tr("TCP"), CameraItem.ConnectionEnum.TCP_HTTP));
        }

        /// <summary>
        /// ONVIF shows the profile tree and a stream-protocol list built from each device's ONVIF
        /// data. Both stay empty until a device with an OnvifDeviceClass is known or connected.
        /// </summary>
        private void SetProtocolSettingsONVIF()
        {
            // visibility
            m_labelVideoInput.Visible = m_comboBoxVideoInput.Visible = false;
            m_labelStream.Visible = m_comboBoxStream.Visible = false;
            m_labelProfile.Visible = m_comboTreeProfile.Visible = true;
            m_labelProtocol.Visible = m_comboBoxProtocol.Visible = true;
            m_labelRate.Visible = m_comboBoxRate.Visible = false;

            // stream profile
            m_comboTreeProfile.Nodes.Clear();
            m_comboBoxProtocol.Items.Clear();
            // Profiles of every device are collected by name and token and combined through Create
            // with the device count. The parsed map's key is then used as the token (node Tag and
            // MediaProfiles.Get argument), and its value as the shown name.
            ValueMapCreator valueMapCreator = new ValueMapCreator();
            var valueContainer = new StringValueContainer();
            IDevice device = null;
            foreach (CEDevice dev in m_devices)
            {
                device = dev.GetDevice();
                if (device != null && device.OnvifDeviceClass != null)
                {
                    List<OCNameToken> profiles = device.OnvifDeviceClass.MediaProfiles.GetProfiles();
                    if (profiles.Count > 0)
                    {
                        foreach (OCNameToken profile in profiles)
                        {
                            valueMapCreator.Add(profile.Name, profile.Token);
                        }
                    }
                    // Only devices with ONVIF data contribute their stored token, so the
                    // 'Multiple' text appears only when such devices disagree.
                    valueContainer.Value = dev.CameraItem.ProfileToken;
                }
            }
            Dictionary<string, string> map = ValueMapCreator.ParseValueMap(valueMapCreator.Create(m_devices.Count));
            foreach (KeyValuePair<string, string> item in map)
            {
                string src = "";
                // device still holds the last device the loop visited, so the video source column
                // is read from that device only.
                if (device != null && device.OnvifDeviceClass != null)
                {
                    OnvifMediaProfile mediaProfile = device.OnvifDeviceClass.MediaProfiles.Get(item.Key);
                    if (mediaProfile != null)
                    {
                        src = mediaProfile.VideoSource.Name;
                    }
                }
                m_comboTreeProfile.AddNode(item.Value, new List<string>() { src }, item.Key);
            }
            if (valueContainer.MultipleValue)
            {
                m_comboTreeProfile.Text = m_multipleText;
            }
            else
            {
                // With one shared token, the matching node is selected. An empty token selects the
                // first profile. A token with no matching node leaves the selection unchanged.
                if (m_comboTreeProfile.Nodes.Count > 0)
                {
                    if (valueContainer.Value.Length > 0)
                    {
                        SelectProfile(valueContainer.Value);
                    }
                    else
                    {
                        SelectProfile(m_comboTreeProfile.Nodes[0].Tag.ToString());
                    }
                }
            }

            // stream profil
            valueMapCreator = new ValueMapCreator();
            foreach (CEDevice dev in m_devices)
            {
                device = dev.GetDevice();
                if (device != null && device.OnvifDeviceClass != null)
                {
                    foreach (StringPairObject spo in device.OnvifDeviceClass.GetStreamProtocols())
                    {
                        valueMapCreator.Add(spo.Name, spo.Value);
                    }
                }
            }
            map = ValueMapCreator.ParseValueMap(valueMapCreator.Create(m_devices.Count));

            // Keys are remembered per connection type so that the items' stored Connection can be
            // turned back into a list selection below. A type with no key stays empty and then
            // selects nothing.
            string HTTP = "";
            string RTSP = "";
            string udpUnicast = "";
            string udpMulticast = "";

            // Version 1 keeps a single TCP entry. The first key whose protocol is HTTP, RTSP or
            // RtspOverHttp becomes the HTTP key, and later TCP keys are skipped entirely, list
            // entry included. For example, keys parsing to RTSP and then HTTP give HTTP the RTSP
            // key and list only that one TCP entry.
            if (ConnectionTypeVersion == 1)
            {
                HashSet<string> tcpProtocols = new HashSet<string>();
                tcpProtocols.Add("HTTP");
                tcpProtocols.Add("RTSP");
                tcpProtocols.Add("RtspOverHttp");
                foreach (KeyValuePair<string, string> item in map)
                {
                    MediaItem mediaItem = CMedia.ParseProtocolAndStream(item.Key);
                    if (mediaItem != null)
                    {
                        if (tcpProtocols.Contains(mediaItem.Protocol))
                        {
                            if (!string.IsNullOrEmpty(HTTP))
                            {
                                continue; // takes first appearance -> otherwise test is falshely passed
                            }
                            HTTP = item.Key;
                        }
                        // UDP streams are classified by their RTP stream kind. Other streams are
                        // classified by the RtspUnicast or RtspMulticast protocol names.
                        switch (mediaItem.Stream)
                        {
                            case "RTP-Unicast":
                                {
                                    if (mediaItem.Protocol == "UDP")
                                    {
                                        udpUnicast = item.Key;
                                    }
                                    break;
                                }
                            case "RTP-Multicast":
                                {
                                    if (mediaItem.Protocol == "UDP")
                                    {
                                        udpMulticast = item.Key;
                                    }
                                    break;
                                }
                            default:
                                {
                                    switch (mediaItem.Protocol)
                                    {
                                        case "RtspUnicast": { udpUnicast = item.Key; break; }
                                        case "RtspMulticast": { udpMulticast = item.Key; break; }
                                    }
                                    break;
                                }
                        }
                        // Every key not skipped above is listed, with its display name as text and
                        // the key as Tag for SelectStreamProtocolONVIF.
                        m_comboBoxProtocol.Items.Add(new ComboBoxItem(item.Value, item.Key));
                    }
                }
            }
            else
            {
                // Version 2 lists every parsed key except RTP multicast streams over a non-UDP
                // protocol, and gives RTSP its own key. A later key of the same kind overwrites an
                // earlier one, so the last match wins.
                foreach (KeyValuePair<string, string> item in map)
                {
                    MediaItem mediaItem = CMedia.ParseProtocolAndStream(item.Key);
                    if (mediaItem != null)
                    {
                        // Keeps a key unless its stream is RTP-Multicast and its protocol is not
                        // UDP.
                        if (mediaItem.Stream != "RTP-Multicast" || mediaItem.Protocol == "UDP")
                        {
                            var _protocol = mediaItem.Protocol;
                            switch (_protocol)
                            {
                                case "HTTP":
                                case "RtspOverHttp":
                                    HTTP = item.Key;
                                    break;
                                case "RtspUnicast":
                                    udpUnicast = item.Key;
                                    break;
                                case "RtspMulticast":
                                    udpMulticast = item.Key;
                                    break;
                                case "RTSP":
                                    RTSP = item.Key;
                                    break;
                                case "UDP":
                                    {
                                        if (mediaItem.Stream == "RTP-Unicast")
                                        {
                                            udpUnicast = item.Key;
                                        } else if (mediaItem.Stream == "RTP-Multicast")
                                        {
                                            udpMulticast = item.Key;
                                        }
                                        break;
                                    }
                            }
                            m_comboBoxProtocol.Items.Add(new ComboBoxItem(item.Value, item.Key));
                        }
                    }
                }
            }

            // The list is preselected only when it has entries. The items' common Connection picks
            // the remembered key for its type. For example, TCP_RTSP selects the RTSP key, which
            // stays empty under version 1 and then selects nothing.
            if (m_comboBoxProtocol.Items.Count > 0)
            {
                var intValueContainer = new Int32ValueContainer();
                foreach (CEDevice dev in m_devices)
                {
                    intValueContainer.Value = (int)dev.CameraItem.Connection;
                }
                if (intValueContainer.MultipleValue)
                {
                    m_comboBoxProtocol.Text = m_multipleText;
                }
                else
                {
                    switch ((CameraItem.ConnectionEnum)intValueContainer.Value)
                    {
                        case CameraItem.ConnectionEnum.TCP_HTTP:
                            {
                                SelectStreamProtocolONVIF(HTTP);
                                break;
                            }
                        case CameraItem.ConnectionEnum.TCP_RTSP:
                            {
                                SelectStreamProtocolONVIF(RTSP);
                                break;
                            }
                        case CameraItem.ConnectionEnum.UDPMulticast:
                            {
                                SelectStreamProtocolONVIF(udpMulticast);
                                break;
                            }
                        case CameraItem.ConnectionEnum.UDPUnicast:
                            {
                                SelectStreamProtocolONVIF(udpUnicast);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// JPEG shows video input and stream disabled, and the rate list instead of a connection
        /// list. For JPEG the items' Stream field holds the rate, because SetGetCameraItemValue
        /// stores it there.
        /// </summary>
        private void SetProtocolSettingsJPEG()
        {
            // visibility and enabled
            m_labelVideoInput.Visible = m_comboBoxVideoInput.Visible = true;
            m_labelVideoInput.Enabled = m_comboBoxVideoInput.Enabled = false;
            m_labelStream.Visible = m_comboBoxStream.Visible = true;
            m_labelStream.Enabled = m_comboBoxStream.Enabled = false;
            m_labelProfile.Visible = m_comboTreeProfile.Visible = false;
            m_labelProtocol.Visible = m_comboBoxProtocol.Visible = false;
            m_labelRate.Visible = m_comboBoxRate.Visible = true;

            // video input
            SetVideoInputs();

            // stream
            SetStream();

            // rate
            var vc = new StringValueContainer();
            foreach (CEDevice dev in m_devices)
            {
                vc.Value = dev.CameraItem.Stream;
            }
            if (vc.MultipleValue)
            {
                m_comboBoxRate.Text = m_multipleText;
            }
            else
            {
                m_comboBoxRate.Text = vc.Value;
            }
        }

        /// <summary>
        /// RTSP cameras here have a single input and stream, so both are fixed to 1 and disabled.
        /// </summary>
        private void SetProtocolSettingsRTSP()
        {
            // visibility and enabled
            m_labelVideoInput.Visible = m_comboBoxVideoInput.Visible = true;
            m_labelVideoInput.Enabled = m_comboBoxVideoInput.Enabled = false;
            m_labelStream.Visible = m_comboBoxStream.Visible = true;
            m_labelStream.Enabled = m_comboBoxStream.Enabled = false;
            m_labelProfile.Visible = m_comboTreeProfile.Visible = false;
            m_labelProtocol.Visible = m_comboBoxProtocol.Visible = true;
            m_labelRate.Visible = m_comboBoxRate.Visible = false;

            m_comboBoxVideoInput.Items.Clear();
            m_comboBoxVideoInput.Items.Add(new ComboBoxItem("1", 1));
            m_comboBoxVideoInput.Text = "1";

            m_comboBoxStream.Items.Clear();
            m_comboBoxStream.Items.Add("1");
            m_comboBoxStream.Text = "1";

            AddCBProtocolSettingsIxdalin();
            // Index 0 is UDP multicast, the first entry added by AddCBProtocolSettingsIxdalin.
            m_comboBoxProtocol.SelectedIndex = 0;
        }

        /// <summary>
        /// Video inputs come from the first device only; without a device the list stays empty. The
        /// 'All' entry (ID -1) is offered only outside Edit mode and when the device has more than
        /// one camera.
        /// </summary>
        private void SetVideoInputs()
        {
            m_comboBoxVideoInput.Items.Clear();
            if (m_devices.Count == 0)
            {
                return;
            }
            IDevice device = m_devices.FirstOrDefault()?.GetDevice();
            if (device == null)
            {
                return;
            }
            if (m_addMode != AddMode.Edit)
            {
                if (device.Camera.Count > 1)
                {
                    m_comboBoxVideoInput.Items.Add(new ComboBoxItem(tr("All"), -1));
                }
            }
            foreach (KeyValuePair<int, ISubDevice> item in device.Camera)
            {
                m_comboBoxVideoInput.Items.Add(new ComboBoxItem(item.Key.ToString(), item.Key));
            }

            // Line values are compared across all items, even though the list comes from the first
            // device.
            var vc = new UInt16ValueContainer();
            foreach (CEDevice dev in m_devices)
            {
                vc.Value = dev.CameraItem.Line;
            }
            if (m_comboBoxVideoInput.Items.Count > 0)
            {
                if (vc.MultipleValue)
                {
                    m_comboBoxVideoInput.Text = m_multipleText;
                }
                else
                {
                    // A shared Line of 0 shows input 1.
                    if (vc.Value > 0)
                    {
                        m_comboBoxVideoInput.Text = vc.Value.ToString();
                    }
                    else
                    {
                        m_comboBoxVideoInput.Text = "1";
                    }
                }
            }
        }

        /// <summary>
        /// Offers streams 1 and 2. A shared stored value outside these, such as a JPEG rate of 10,
        /// shows stream 1.
        /// </summary>
        private void SetStream()
        {
            m_comboBoxStream.Items.Clear();
            m_comboBoxStream.Items.Add("1");
            m_comboBoxStream.Items.Add("2");

            var vc = new StringValueContainer();
            foreach (CEDevice dev in m_devices)
            {
                vc.Value = dev.CameraItem.Stream;
            }
            if (vc.MultipleValue)
            {
                m_comboBoxStream.Text = m_multipleText;
            }
            else
            {
                if (vc.Value == "1" || vc.Value == "2")
                {
                    m_comboBoxStream.Text = vc.Value;
                }
                else
                {
                    m_comboBoxStream.Text = "1";
                }
            }
        }

        /// <summary>
        /// Fills the name grid. RTSP gets one row named after the URL's ID. Otherwise rows are
        /// keyed by video input number: cams holds the device-side names, names holds the proposed
        /// VSG names, and each container flags disagreement between items.
        /// </summary>
        private void SetProtocolSettingsCameraNames()
        {
            DataTable dt = CreateDataTable();

            if (GetSelectedDeviceProtocol() == CameraItem.ProtocolEnum.RTSP)
            {
                Url url = new Url(m_comboBoxURL.Text);
                string camName = url.ID;
                DataRow dr = dt.NewRow();
                dr["#"] = "1";
                dr[m_camText] = camName;
                dr[m_vsgCamText] = camName;
                dt.Rows.Add(dr);

                SetDataTable(dt);
            }
            else
            {
                Dictionary<int, StringValueContainer> cams = new Dictionary<int, StringValueContainer>();
                Dictionary<int, StringValueContainer> names = new Dictionary<int, StringValueContainer>();
                Node node = GetSelectedProfileItem();
                // vi carries over between loop iterations, so an item without a device reuses the
                // input number of the item before it, or 0 for the first item.
                int vi = 0;
                StringValueContainer vc = null;
                foreach (CEDevice dev in m_devices)
                {
                    IDevice device = dev.GetDevice();
                    if (device != null)
                    {
                        switch (device.DeviceClassType)
                        {
                            case DeviceClassType.Rcpp:
                                {
                                    ISubDevice subDevice = null;
                                    vi = GetSelectedVideoInput();
                                    // 'All' adds every camera of the device. For example, a device
                                    // with cameras 1 and 2 gives keys 1 and 2, each with that
                                    // camera's name.
                                    if (vi == -1)
                                    {
                                        // camera name (all cameras)
                                        foreach (KeyValuePair<int, ISubDevice> IPair in device.Camera)
                                        {
                                            if (!cams.TryGetValue(IPair.Key, out vc))
                                            {
                                                vc = new StringValueContainer();
                                                cams.Add(IPair.Key, vc);
                                            }
                                            vc.Value = IPair.Value.Name;
                                        }
                                    }
                                    else
                                    {
                                        // A single input adds only that camera, keyed by the
                                        // sub-device's ID.
                                        if (device.Camera.TryGetValue(vi, out subDevice))
                                        {
                                            // camera name (one camera)
                                            if (!cams.TryGetValue(subDevice.ID, out vc))
                                            {
                                                vc = new StringValueContainer();
                                                cams.Add(subDevice.ID, vc);
                                            }
                                            vc.Value = subDevice.Name;
                                        }
                                    }
                                    break;
                                }
                            // ONVIF devices always use key 1, named 'profile name / video source
                            // name' from the selected tree node, or empty when no node is
                            // selected.
                            case DeviceClassType.Onvif:
                                {
                                    // camera name
                                    if (!cams.TryGetValue(1, out vc))
                                    {
                                        vc = new StringValueContainer();
                                        cams.Add(1, vc);
                                    }
                                    if (node != null)
                                    {
                                        vc.Value = node.Text + " / " + node.Cells[1].Text;
                                    }
                                    else
                                    {
                                        vc.Value = "";
                                    }
                                    vi = 1; // important for setting the VSG camera name
                                    break;
                                }
                        }
                    }

                    // VSG camera name
                    StringValueContainer name = null;
                    // With 'All', the VSG names are the device's camera names. Otherwise the
                    // item's own CameraName wins, and the sub-device name is the fallback.
                    if (vi == -1 && device != null)
                    {
                        // camera name (all cameras)
                        foreach (KeyValuePair<int, ISubDevice> IPair in device.Camera)
                        {
                            if (!names.TryGetValue(IPair.Key, out name))
                            {
                                name = new StringValueContainer();
                                names.Add(IPair.Key, name);
                            }
                            name.Value = IPair.Value.Name;
                        }
                    }
                    else
                    {
                        if (!names.TryGetValue(vi, out name))
                        {
                            name = new StringValueContainer();
                            names.Add(vi, name);
                        }
                        if (dev.CameraItem.CameraName.Length > 0)
                        {
                            name.Value = dev.CameraItem.CameraName;
                        }
                        else if (device != null && device.Camera.TryGetValue(vi, out ISubDevice subDevice))
                        {
                            name.Value = subDevice.Name;
                        }
                    }
                }

                // Only inputs with a device-side entry produce rows. An empty VSG name falls back
                // to the profile text when a profile node is selected.
                foreach (KeyValuePair<int, StringValueContainer> pair in cams)
                {
                    DataRow dr = dt.NewRow();
                    dr["#"] = pair.Key.ToString();
                    dr[m_camText] = pair.Value.MultipleValue ? m_multipleText : pair.Value.Value;
                    if (names.TryGetValue(pair.Key, out StringValueContainer svn))
                    {
                        string name = svn.MultipleValue ? m_multipleText : svn.Value;
                        if (String.IsNullOrEmpty(name) && node != null)
                        {
                            name = node.Text + " / " + node.Cells[1].Text;
                        }
                        dr[m_vsgCamText] = name;
                    }
                    dt.Rows.Add(dr);
                }
                SetDataTable(dt);
            }
        }

        private List<CameraItem> SetGetCameraItemValues()
        {
            if (m_devices.Count == 1 && !IsValidAddress())
            {
                TopMostMessageBox.Show(CameraListControl.tr("Invalid IP address."), CameraListControl.tr("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            List<CameraItem> cameraItems = new List<CameraItem>();
            int vi = 0;
            foreach (CEDevice dev in m_devices)
            {
                IDevice device = dev.GetDevice();
                // The same selected input applies to every item being edited.
                vi = GetSelectedVideoInput();
                // "All" (-1) expands into one new item per camera of the device, each built from
                // the edited item. Without a device the item keeps its own video input.
                if (vi == -1 && device == null)
                {
                    vi = dev.CameraItem.Line;
                }
                if (vi == -1)
                {
                    foreach (KeyValuePair<int, ISubDevice>  p in device.Camera)
                    {
                        var cameraItem = new CameraItem(dev.CameraItem);
                        if (!SetGetCameraItemValue(cameraItem, p.Key, device))
                        {
                            return null;
                        }
                        cameraItems.Add(cameraItem);
                    }
                }
                else
                {
                    // For a single input, the edited copy itself is updated and returned.
                    if (!SetGetCameraItemValue(dev.CameraItem, vi, device))
                    {
                        return null;
                    }
                    cameraItems.Add(dev.CameraItem);
                }
            }

            return cameraItems;
        }

        /// <summary>
        /// Writes the form's values into one item for camera line cameraLine and checks it. A false
        /// return means a warning was shown and nothing should be saved. Fields that are empty or
        /// still show 'Multiple' keep the item's own value.
        /// </summary>
        private bool SetGetCameraItemValue(CameraItem cameraItem, int cameraLine, IDevice device)
        {
            // url
            Url url;
            if (m_comboBoxURL.Text != m_multipleText)
            {
                url = new Url(m_comboBoxURL.Text);
                if (url.IpAddress != "0.0.0.0" && url.IsValidHost)
                {
                    cameraItem.Url = url;
                }
            }

            // username 
            if (!string.IsNullOrEmpty(m_textBoxUserName.Text) && m_textBoxUserName.Text != m_multipleText)
            {
                cameraItem.Url.Username = m_textBoxUserName.Text;
            }

            // password 
            if (!string.IsNullOrEmpty(m_textBoxPassword.Text) && m_textBoxPassword.Text != m_multipleText)
            {
                cameraItem.Url.Password = m_textBoxPassword.Text;
            }

            // protocol (type)
            CameraItem.ProtocolEnum prot = GetSelectedDeviceProtocol();
            // With no type selected, the item keeps its protocol, and everything below follows
            // that protocol.
            if (prot != CameraItem.ProtocolEnum.None)
            {
                cameraItem.Protocol = prot;
            }

            // camera name
            string vscName = "";
            if (cameraLine > 0 && m_dataGridViewCameraNames.Rows.Count > cameraLine - 1)
            {
                vscName = m_dataGridViewCameraNames.Rows[cameraLine - 1].Cells[2].FormattedValue.ToString();
            }
            else if (m_dataGridViewCameraNames.Rows.Count > 0)
            {
                vscName = m_dataGridViewCameraNames.Rows[0].Cells[2].FormattedValue.ToString();
            }
            if (string.IsNullOrEmpty(vscName) || vscName == m_multipleText)
            {
                if (cameraItem.Protocol == CameraItem.ProtocolEnum.ONVIF)
                {
                    cameraItem.CameraName = cameraItem.ProfileName;
                }
                else
                {
                    if (device != null && device.Camera.ContainsKey(cameraLine))
                    {
                        if (cameraLine == 1)
                        {
                            cameraItem.CameraName = cameraItem.CameraName;
                        }
                        else
                        {
                            cameraItem.CameraName = device.Camera[cameraLine].Name;
                        }
                    } else
                    {
                        cameraItem.CameraName = cameraItem.Url.ID;
                    }
                }
            }
            else
            {
                cameraItem.CameraName = vscName;
            }

            // protocol-connection
            if (cameraItem.Protocol == CameraItem.ProtocolEnum.Ixdalin ||
                (cameraItem.Protocol == CameraItem.ProtocolEnum.RTSP &&
                 VersionTools.IsFirmwareVersion(m_cListControl.SWVersion, ">=", "00000591")))
            {
                if (m_comboBoxProtocol.SelectedItem != null)
                {
                    cameraItem.Connection = GetSelectedStreamProtocolIxdalin();
                }
            }
            else if (cameraItem.Protocol == CameraItem.ProtocolEnum.ONVIF)
            {
                // The ONVIF key is parsed into protocol and stream. With no selection, the
                // device's first stream protocol is used. When nothing parses, the item keeps its
                // previous Connection.
                string pp = GetSelectedStreamProtocolONVIF();
                if (string.IsNullOrEmpty(pp) && device != null && device.OnvifDeviceClass != null)
                {
                    var items = device.OnvifDeviceClass.GetStreamProtocols();
                    if (items.Count > 0)
                    {
                        pp = items[0].Value;
                    }
                }
                MediaItem mi = CMedia.ParseProtocolAndStream(pp);
                if (mi != null)
                {
                    switch (mi.Protocol)
                    {
                        case "HTTP":
                        case "RtspOverHttp":
                            cameraItem.Connection = CameraItem.ConnectionEnum.TCP_HTTP;
                            break;
                        // RTSP maps to TCP_HTTP under version 1 and to TCP_RTSP under version 2,
                        // matching how SetProtocolSettingsONVIF remembered the keys.
                        case "RTSP":
                            if (ConnectionTypeVersion == 1)
                            {
                                cameraItem.Connection = CameraItem.ConnectionEnum.TCP_HTTP;
                            }
                            else
                            {
                                cameraItem.Connection = CameraItem.ConnectionEnum.TCP_RTSP;
                            }
                            break;
                        case "UDP":
                            {
                                if (mi.Stream == "RTP-Unicast")
                                {
                                    cameraItem.Connection = CameraItem.ConnectionEnum.UDPUnicast;
                                }
                                else
                                {
                                    cameraItem.Connection = CameraItem.ConnectionEnum.UDPMulticast;
                                }
                                break;
                            }
                        case "RtspUnicast":
                            cameraItem.Connection = CameraItem.ConnectionEnum.UDPUnicast;
                            break;
                        case "RtspMulticast":
                            cameraItem.Connection = CameraItem.ConnectionEnum.UDPMulticast;
                            break;
                        default:
                            cameraItem.Connection = CameraItem.ConnectionEnum.TCP_HTTP;
                            break;
                    }
                }
            }
            else if (cameraItem.Protocol == CameraItem.ProtocolEnum.JPEG)
            {
                cameraItem.Connection = CameraItem.ConnectionEnum.TCP_HTTP;
            }
            else // RTSP
            {
                cameraItem.Connection = CameraItem.ConnectionEnum.UDPMulticast;
            }

            // The protocol-specific fields are cleared first so values from a previous protocol do
            // not remain; each case below refills the fields its protocol uses.
            cameraItem.Stream = cameraItem.ProfileName = cameraItem.ProfileToken = null;
            switch (cameraItem.Protocol)
            {
                case CameraItem.ProtocolEnum.Ixdalin:
                    {
                        cameraItem.Stream = m_comboBoxStream.Text;
                        cameraItem.Line = (ushort)cameraLine;
                        // The duplicate check receives the URL, line, stream and the item's own
                        // ID.
                        if (m_cListControl.CameraAlreadyExists(cameraItem.Url, cameraItem.Line, cameraItem.Stream, cameraItem.ID))
                        {
                            TopMostMessageBox.Show(string.Format(CameraListControl.tr("URL {0}, video input {1} has already been assigned."),
                                m_comboBoxURL.Text, cameraItem.Line), CameraListControl.tr("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                        // An empty VSG name blocks saving for Ixdalin only; the other protocols
                        // fill in a name or accept an empty one.
                        if (string.IsNullOrEmpty(cameraItem.CameraName))
                        {
                            TopMostMessageBox.Show(CameraListControl.tr("Adding not possible. VSG camera name is missing."), CameraListControl.tr("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                        break;
                    }
                case CameraItem.ProtocolEnum.ONVIF:
                    {
                        // Without a selected profile, the device's first profile is used through a
                        // temporary Node that carries its name and token.
                        Node node = GetSelectedProfileItem();
                        if (node == null && device != null && device.OnvifDeviceClass != null)
                        {
                            var profiles = device.OnvifDeviceClass.MediaProfiles.GetProfiles();
                            if (profiles != null && profiles.Count > 0)
                            {
                                node = new Node(profiles[0].Name);
                                node.Tag = profiles[0].Token;
                            }
                        }
                        if (node == null)
                        {
                            TopMostMessageBox.Show(string.Format(CameraListControl.tr("Profile not found for ONVIF camera with URL {0}"), 
                                    cameraItem.Url), CameraListControl.tr("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                        if (m_cListControl.CameraAlreadyExists(cameraItem.Url, node.Tag.ToString(), cameraItem.ID))
                        {
                            TopMostMessageBox.Show(string.Format(CameraListControl.tr("Camera with URL {0} and token {1} has already been assigned."), 
                                cameraItem.Url, node.Text), CameraListControl.tr("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }

                        cameraItem.ProfileToken = node.Tag.ToString();
                        cameraItem.ProfileName = node.Text;
                        cameraItem.ProfileType = CameraItem.OptionalTypeEnum.ProfileToken;
                        cameraItem.Line = 1;
                        if (String.IsNullOrEmpty(cameraItem.CameraName))
                        {
                            cameraItem.CameraName = cameraItem.ProfileName;
                        }
                        break;
                    }
                case CameraItem.ProtocolEnum.JPEG:
                    {
                        // An empty or 'Multiple' rate falls back to 10. The rate is stored in
                        // Stream, where SetProtocolSettingsJPEG reads it back.
                        if (m_comboBoxRate.Text.Length == 0 || m_comboBoxRate.Text == m_multipleText)
                        {
                            cameraItem.Stream = "10";
                        }
                        else
                        {
                            cameraItem.Stream = m_comboBoxRate.Text;
                        }
                        if (m_cListControl.CameraAlreadyExists(cameraItem.Url, CameraItem.ProtocolEnum.JPEG, cameraItem.ID))
                        {
                            TopMostMessageBox.Show(string.Format(CameraListControl.tr("Camera with URL {0} has already been assigned."), 
                                 cameraItem.Url), CameraListControl.tr("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                        break;
                    }
                // RTSP keeps Stream null and is checked only for a duplicate URL.
                case CameraItem.ProtocolEnum.RTSP:
                    {
                        if (m_cListControl.CameraAlreadyExists(cameraItem.Url, CameraItem.ProtocolEnum.RTSP, cameraItem.ID))
                        {
                            TopMostMessageBox.Show(string.Format(CameraListControl.tr("Camera with URL {0} has already been assigned."),
                                                cameraItem.Url), CameraListControl.tr("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                        break;
                    }
            }

            return true;
        }

        /// <summary>
        /// Pads the table with empty rows up to four, then binds it and sizes the columns. At the
        /// designer width of 380, each name column gets (380 - 23) / 2 = 178 pixels beside the
        /// 20-pixel number column.
        /// </summary>
        private void SetDataTable(DataTable dt)
        {
            int count = dt.Rows.Count;
            while (dt.Rows.Count < 4)
            {
                DataRow dr = dt.NewRow();
                dr["#"] = "";
                dr[m_camText] = "";
                dr[m_vsgCamText] = "";
                dt.Rows.Add(dr);
            }

            var src = new BindingSource();
            src.DataSource = dt;
            // Binding replaces the grid's columns with the table's columns, so the width settings
            // below must come after it.
            m_dataGridViewCameraNames.DataSource = src;

            int colWidth = (m_dataGridViewCameraNames.Width - 23) / 2;
            m_dataGridViewCameraNames.Columns[0].Width = 20;
            m_dataGridViewCameraNames.Columns[1].Width = colWidth;
            m_dataGridViewCameraNames.Columns[2].Width = colWidth;

            m_dataGridViewCameraNames.ClearSelection();
        }

        /// <summary>
        /// Acts only for a single item whose URL resolves to a known device. It attaches that
        /// device, copies the device's URL, user name and password into the item, and mirrors the
        /// credentials into the text boxes. Otherwise it returns null and leaves the item
        /// unchanged.
        /// </summary>
        private IDevice SetDevice()
        {
            IDevice device = GetUrlDevice();
            if (device == null || m_devices.Count != 1)
            {
                return null;
            }
            m_devices[0].CameraItem.Device = device;
            m_devices[0].CameraItem.Url = new Url(device.URL.URL);
            m_devices[0].CameraItem.Url.Username = device.URL.Username;
            m_devices[0].CameraItem.Url.SecurePassword = device.URL.SecurePassword.Copy();
            m_textBoxUserName.Text = device.URL.Username;
            // Writing the text boxes raises their TextChanged handlers, which set the credential
            // flag and start the timer unless m_init is true.
            SecureStringTools.UseUnsafe(device.URL.SecurePassword, (pwd) => m_textBoxPassword.Text = pwd);
            return device;
        }

        /// <summary>
        /// With 'Multiple', every item with a usable address is connected using its own URL.
        /// Otherwise an rtsp: URL only enables OK, and any other URL is connected with the typed
        /// credentials. The device class is ONVIF when that type is selected and Rcpp otherwise,
        /// and results come back through DeviceConnector_connectResult.
        /// </summary>
        private void ConnectToDevice()
        {
            m_labelConnectMsg.Text = "";
            // Connect stays disabled until a later type change or timer tick re-enables it.
            m_buttonConnect.Enabled = false;

            DeviceClassType deviceType = (GetSelectedDeviceProtocol() == CameraItem.ProtocolEnum.ONVIF ? DeviceClassType.Onvif : DeviceClassType.Rcpp);

            if (m_comboBoxURL.Text == m_multipleText)
            {
                foreach (CEDevice dev in m_devices)
                {
                    if (IsValidAddress(dev.CameraItem.Url))
                    {
                        ConnectToDevice(dev.CameraItem.Url, deviceType, dev.CameraItem.Url.URL);
                    }
                }
            }
            else
            {
                if (IsDeviceProtocolRTSP())
                {
                    m_buttonOK.Enabled = true;
                }
                else
                {
                    Url url = new Url(m_comboBoxURL.Text);
                    url.Username = m_textBoxUserName.Text;
                    url.Password = m_textBoxPassword.Text;
                    if (IsValidAddress(url))
                    {
                        // The connect tag is the detection entry's URL, else the known device's
                        // URL, else (for a single item) the typed URL. In that last case the typed
                        // URL and password are also copied into the item, so the result handler
                        // can match the item by URL ID.
                        string _url = "";
                        CameraItem cameraItem = GeSetectedCameraItem();
                        if (cameraItem != null)
                        {
                            _url = cameraItem.Url.URL;
                        }
                        else
                        {
                            IDevice device = GetUrlDevice();
                            if (device != null)
                            {
                                _url = device.URL.URL;
                            }
                            else if (m_devices.Count == 1)
                            {
                                m_devices[0].CameraItem.Url.URL = url.URL;
                                SecureStringTools.UseUnsafe(url.SecurePassword, (pwd) => m_devices[0].CameraItem.Url.Password = pwd);
                                _url = url.URL;
                            }
                        }
                        ConnectToDevice(url, deviceType, _url);
                    }
                }
            }
        }

        /// <summary>
        /// The URL's plain form is available only inside UseUnsafe, so the connector is called from
        /// that callback.
        /// </summary>
        private void ConnectToDevice(Url url, DeviceClassType devClassType, object tag)
        {
            url.UseUnsafe((_url) => m_deviceConnector.Connect(_url, devClassType, tag));
        }

        /// <summary>
        /// Selects the first type entry whose Tag equals the protocol; with no match, the selection
        /// is unchanged.
        /// </summary>
        private void SelectDeviceProtocol(CameraItem.ProtocolEnum protocol)
        {
            for (int n = 0; n < m_comboBoxDeviceProtocol.Items.Count; n++)
            {
                if ((CameraItem.ProtocolEnum)((ComboBoxItem)m_comboBoxDeviceProtocol.Items[n]).Tag == protocol)
                {
                    m_comboBoxDeviceProtocol.SelectedIndex = n;
                    break;
                }
            }
        }

        private void SelectStreamProtocolIxdalin(CameraItem.ConnectionEnum protocol)
        {
            for (int n = 0; n < m_comboBoxProtocol.Items.Count; n++)
            {
                if ((CameraItem.ConnectionEnum)((ComboBoxItem)m_comboBoxProtocol.Items[n]).Tag == protocol)
                {
                    m_comboBoxProtocol.SelectedIndex = n;
                    break;
                }
            }
        }

        /// <summary>
        /// Compares each entry's Tag text with the remembered key. An empty key matches no entry
        /// and leaves the selection as it is.
        /// </summary>
        private void SelectStreamProtocolONVIF(string protocol)
        {
            for (int n = 0; n < m_comboBoxProtocol.Items.Count; n++)
            {
                if (((ComboBoxItem)m_comboBoxProtocol.Items[n]).Tag.ToString() == protocol)
                {
                    m_comboBoxProtocol.SelectedIndex = n;
                    break;
                }
            }
        }

        /// <summary>
        /// Selects the profile node whose Tag equals the given token; an unknown token leaves the
        /// selection unchanged.
        /// </summary>
        private void SelectProfile(string profile)
        {
            foreach (Node node in m_comboTreeProfile.Nodes)
            {
                if (node.Tag.ToString() == profile)
                {
                    m_comboTreeProfile.SelectedNode = node;
                    break;
                }
            }
        }

        /// <summary>
        /// Rcpp devices offer Ixdalin, ONVIF and JPEG, and ONVIF devices offer only ONVIF. The list
        /// is cleared first, so earlier entries do not remain.
        /// </summary>
        private void AddDeviceProtocolTypeItems(DeviceClassType deviceType)
        {
            m_comboBoxDeviceProtocol.Items.Clear();
            switch (deviceType)
            {
                case DeviceClassType.Rcpp:
                    {
                        AddDeviceProtocolTypeItem(CameraItem.ProtocolEnum.Ixdalin);
                        AddDeviceProtocolTypeItem(CameraItem.ProtocolEnum.ONVIF);
                        AddDeviceProtocolTypeItem(CameraItem.ProtocolEnum.JPEG);
                        break;
                    }
                case DeviceClassType.Onvif:
                    {
                        AddDeviceProtocolTypeItem(CameraItem.ProtocolEnum.ONVIF);
                        break;
                    }
            }
        }

        /// <summary>
        /// Each entry shows the protocol's display string and carries the enum as Tag, which
        /// GetSelectedDeviceProtocol and SelectDeviceProtocol cast back.
        /// </summary>
        private void AddDeviceProtocolTypeItem(CameraItem.ProtocolEnum protocol)
        {
            m_comboBoxDeviceProtocol.Items.Add(new ComboBoxItem(CameraItem.ProtocolTypeToString(protocol), protocol));
        }

        private bool IsValidAddress()
        {
            return IsValidAddress(new Url(m_comboBoxURL.Text));
        }

        /// <summary>
        /// A URL counts as usable when its host is neither empty nor 0.0.0.0.
        /// </summary>
        private bool IsValidAddress(Url url)
        {
            if (url == null)
            {
                return false;
            }
            string host = url.Host;
            return (host != "" && host != "0.0.0.0");
        }

        /// <summary>
        /// RTSP is recognised only from the URL field's scheme, in any letter case.
        /// </summary>
        private bool IsDeviceProtocolRTSP()
        {
            return m_comboBoxURL.Text.ToLower().StartsWith("rtsp:");
        }

        // -------------------- EventProcessing methods --------------------

        private void DeviceConnector_connectResult(IDevice device, bool succeeded, object tag)
        {
            // Results that arrive after closing has begun, or that carry no device, are dropped.
            if (m_formClosing)
            {
                return;
            }
            if (device == null)
            {
                return;
            }

            // invoke the control's Form, since we are running on a different thread
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { DeviceConnector_connectResult(device, succeeded, null); }));
                return;
            }

            CameraItem cameraItem = null;
            // The result is matched to an item by URL ID, and only the first match receives the
            // connected device, which GetDevice then prefers.
            foreach (CEDevice dev in m_devices)
            {
                if (dev.CameraItem.Url.ID == device.URL.ID)
                {
                    dev.ConnectedDevice = device;
                    cameraItem = dev.CameraItem;
                    break;
                }
            }

            bool _succeeded = succeeded;
            DeviceClassType ddt = device.DeviceClassType;
            switch (ddt)
            {
                case DeviceClassType.Rcpp:
                    {
                        // For Rcpp devices, success means the initial values are at least partly
                        // loaded, regardless of the reported flag. ONVIF devices keep the reported
                        // flag.
                        _succeeded = (device.InitialValuesState == InitialValuesState.PartialComplete || 
                                      device.InitialValuesState == InitialValuesState.Complete);
                        break;
                    }
                case DeviceClassType.Onvif:
                    {
                        if (cameraItem != null)
                        {
                            // Refreshes the item's profile name from its stored token, so the name
                            // fallbacks in SetGetCameraItemValue use the device's current names.
                            var profile = device.OnvifDeviceClass.MediaProfiles.Get(cameraItem.ProfileToken);
                            if (profile != null)
                            {
                                cameraItem.ProfileName = profile.Name;
                            }
                        }
                        break;
                    }
            }
            // OK follows the outcome of the latest result, so with several items the last result
            // to arrive decides.
            m_buttonOK.Enabled = _succeeded;
            m_labelConnectMsg.Text = _succeeded ? tr("Connected") : tr("Failed");
            m_labelConnectMsg.ForeColor = _succeeded ? Color.Green : Color.Red;

            // Rebuilds all protocol controls from the newly attached device data.
            SetProtocolSettings();
        }

        /// <summary>
        /// Runs once per timer start and stops the timer first. With an unusable address, it
        /// disables Connect and OK. A URL change reruns detection; a credential change alone
        /// enables OK for rtsp: URLs and Connect for all others.
        /// </summary>
        private void UrlTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            m_urlTimer.Stop();
            if (m_formClosing)
            {
                return;
            }
            if (!IsValidAddress())
            {
                m_buttonConnect.Enabled = false;
                m_buttonOK.Enabled = false;
                return;
            }

            if (m_urlChanged)
            {
                m_urlChanged = false;
                m_userOrPasswordChanged = false;
                OnUrlChanged();
            }
            else
            {
                if (m_userOrPasswordChanged)
                {
                    m_userOrPasswordChanged = false;
                    m_buttonOK.Enabled = IsDeviceProtocolRTSP();
                    m_buttonConnect.Enabled = !IsDeviceProtocolRTSP();
                }
            }
        }

        /// <summary>
        /// An rtsp: URL restricts the type list to RTSP, rebuilds the settings and leaves only OK
        /// enabled. Any other URL enables both buttons. When that URL names a known device, its
        /// type is selected, and a changed selection rebuilds the settings through
        /// SelectedIndexChanged.
        /// </summary>
        private void OnUrlChanged()
        {
            if (IsDeviceProtocolRTSP())
            {
                // m_init keeps the type change from running its handler. SetProtocolSettings below
                // resets m_init to false before SetDevice runs.
                m_init = true;
                CameraItem.ProtocolEnum cp = CameraItem.ProtocolEnum.RTSP;
                m_comboBoxDeviceProtocol.Items.Clear();
                AddDeviceProtocolTypeItem(cp);
                SelectDeviceProtocol(cp);
                SetProtocolSettings();

                m_buttonConnect.Enabled = false;
                m_buttonOK.Enabled = true;
                SetDevice();

                m_init = false;
            }
            else
            {
                m_buttonConnect.Enabled = true;
                m_buttonOK.Enabled = true;

                IDevice device = SetDevice();
                if (device != null)
                {
                    // A known device fixes the type: ONVIF devices select ONVIF, and all others
                    // select Ixdalin.
                    SelectDeviceProtocol(device.DeviceClassType == DeviceClassType.Onvif ? CameraItem.ProtocolEnum.ONVIF : CameraItem.ProtocolEnum.Ixdalin);
                }
            }
        }

        // UI-events

        private void CameraEditor2_Shown(object sender, EventArgs e)
        {
            // Connects once as soon as the dialog is shown, so items with reachable URLs get their
            // settings filled without a click.
            ConnectToDevice();
        }

        private void CameraEditor2_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The flag is set first, so any callback still arriving returns early. Removing the
            // handler with a new delegate works because delegates compare equal by target and
            // method.
            m_formClosing = true;
            if (m_deviceConnector != null)
            {
                m_deviceConnector.connectResult -= new CMDeviceConnector.ConnectResultEvent(DeviceConnector_connectResult);
                m_deviceConnector.Disconnect();
            }
        }

        private void m_buttonOK_Click(object sender, EventArgs e)
        {
            // A null or empty list means a warning was shown or there is nothing to save, and
            // nothing is added.
            List<CameraItem> cameraItems = SetGetCameraItemValues();
            if (cameraItems == null || cameraItems.Count == 0)
            {
                return;
            }
            // Items reach the camera list only after every one of them has passed its checks.
            m_cListControl.addCameras(cameraItems);
            Close();
        }

        private void m_buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void m_buttonConnect_Click(object sender, EventArgs e)
        {
            ConnectToDevice();
        }

        private void m_comboBoxURL_TextChanged(object sender, EventArgs e)
        {
            if (m_init)
            {
                return;
            }
            m_urlChanged = true;
            m_urlTimer.Start();
        }

        private void m_textBoxUserName_TextChanged(object sender, EventArgs e)
        {
            if (m_init)
            {
                return;
            }
            m_userOrPasswordChanged = true;
            m_urlTimer.Start();
        }

        private void m_textBoxPassword_TextChanged(object sender, EventArgs e)
        {
            if (m_init)
            {
                return;
            }
            m_userOrPasswordChanged = true;
            m_urlTimer.Start();
        }

        private void m_comboBoxType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_init)
            {
                return;
            }
            // A type change rebuilds the protocol group and re-enables Connect, because the
            // connect uses the selected type.
            SetProtocolSettings();
            m_buttonConnect.Enabled = true;
        }

        private void m_comboBoxVideoInput_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_init)
            {
                return;
            }
            // The video input affects only the name grid, so only the grid is rebuilt.
            SetProtocolSettingsCameraNames();
        }

        private void ComboTreeProfile_SelectionChanged(object sender, AdvTreeNodeEventArgs e)
        {
            if (m_init)
            {
                return;
            }
            // The profile choice affects only the name grid, so only the grid is rebuilt.
            SetProtocolSettingsCameraNames();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires their events. The profile tree is not
        /// created here; the constructor adds it. OK starts disabled and is enabled by a connect
        /// result, the URL timer or an RTSP URL.
        /// </summary>
        private void InitializeComponent()
        {
            m_tableLayoutPanel = new TableLayoutPanel();
            m_descriptionLabel = new Label();
            m_groupBoxConnection = new GroupBox();
            m_tableLayoutPanelConnection = new TableLayoutPanel();
            m_labelURL = new Label();
            m_labelUserName = new Label();
            m_labelPassword = new Label();
            m_comboBoxURL = new ComboBox();
            m_textBoxUserName = new TextBox();
            m_textBoxPassword = new TextBox();
            m_panelConnectionButtons = new Panel();
            m_labelConnectMsg = new Label();
            m_buttonConnect = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_groupBoxProtocol = new GroupBox();
            m_labelCameraNames = new Label();
            m_tableLayoutPanelProtocol = new TableLayoutPanel();
            m_labelDeviceProtocol = new Label();
            m_labelVideoInput = new Label();
            m_labelStream = new Label();
            m_labelProfile = new Label();
            m_labelProtocol = new Label();
            m_labelRate = new Label();
            m_comboBoxDeviceProtocol = new ComboBox();
            m_comboBoxVideoInput = new ComboBox();
            m_comboBoxStream = new ComboBox();
            m_comboBoxProtocol = new ComboBox();
            m_comboBoxRate = new ComboBox();
            panel1 = new Panel();
            m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_buttonOK = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_dataGridViewCameraNames = new DataGridView();
            m_tableLayoutPanel.SuspendLayout();
            m_groupBoxConnection.SuspendLayout();
            m_tableLayoutPanelConnection.SuspendLayout();
            m_panelConnectionButtons.SuspendLayout();
            m_groupBoxProtocol.SuspendLayout();
            m_tableLayoutPanelProtocol.SuspendLayout();
            panel1.SuspendLayout();
            ((ISupportInitialize)m_dataGridViewCameraNames).BeginInit();
            SuspendLayout();
            // 
            // m_tableLayoutPanel
            // 
            m_tableLayoutPanel.ColumnCount = 1;
            m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            m_tableLayoutPanel.Controls.Add(m_descriptionLabel, 0, 0);
            m_tableLayoutPanel.Controls.Add(m_groupBoxConnection, 0, 1);
            m_tableLayoutPanel.Controls.Add(m_groupBoxProtocol, 0, 2);
            m_tableLayoutPanel.Controls.Add(panel1, 0, 3);
            m_tableLayoutPanel.Dock = DockStyle.Fill;
            m_tableLayoutPanel.Location = new Point(0, 0);
            m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            m_tableLayoutPanel.Padding = new Padding(5);
            m_tableLayoutPanel.RowCount = 4;
            m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 60F));
            m_tableLayoutPanel.RowStyles.Add(new RowStyle());
            m_tableLayoutPanel.RowStyles.Add(new RowStyle());
            m_tableLayoutPanel.RowStyles.Add(new RowStyle());
            m_tableLayoutPanel.Size = new Size(402, 609);
            m_tableLayoutPanel.TabIndex = 0;
            // 
            // m_descriptionLabel
            // 
            m_descriptionLabel.Location = new Point(8, 5);
            m_descriptionLabel.Name = "m_descriptionLabel";
            m_descriptionLabel.Size = new Size(386, 60);
            m_descriptionLabel.TabIndex = 0;
            // 
            // m_groupBoxConnection
            // 
            m_groupBoxConnection.Controls.Add(m_tableLayoutPanelConnection);
            m_groupBoxConnection.Dock = DockStyle.Top;
            m_groupBoxConnection.Location = new Point(8, 68);
            m_groupBoxConnection.Name = "m_groupBoxConnection";
            m_groupBoxConnection.Size = new Size(386, 142);
            m_groupBoxConnection.TabIndex = 1;
            m_groupBoxConnection.TabStop = false;
            m_groupBoxConnection.Text = "Connection";
            // 
            // m_tableLayoutPanelConnection
            // 
            m_tableLayoutPanelConnection.AutoSize = true;
            m_tableLayoutPanelConnection.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_tableLayoutPanelConnection.ColumnCount = 2;
            m_tableLayoutPanelConnection.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150F));
            m_tableLayoutPanelConnection.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            m_tableLayoutPanelConnection.Controls.Add(m_labelURL, 0, 0);
            m_tableLayoutPanelConnection.Controls.Add(m_labelUserName, 0, 1);
            m_tableLayoutPanelConnection.Controls.Add(m_labelPassword, 0, 2);
            m_tableLayoutPanelConnection.Controls.Add(m_comboBoxURL, 1, 0);
            m_tableLayoutPanelConnection.Controls.Add(m_textBoxUserName, 1, 1);
            m_tableLayoutPanelConnection.Controls.Add(m_textBoxPassword, 1, 2);
            m_tableLayoutPanelConnection.Controls.Add(m_panelConnectionButtons, 1, 3);
            m_tableLayoutPanelConnection.Dock = DockStyle.Top;
            m_tableLayoutPanelConnection.Location = new Point(3, 16);
            m_tableLayoutPanelConnection.Name = "m_tableLayoutPanelConnection";
            m_tableLayoutPanelConnection.RowCount = 4;
            m_tableLayoutPanelConnection.RowStyles.Add(new RowStyle());
            m_tableLayoutPanelConnection.RowStyles.Add(new RowStyle());
            m_tableLayoutPanelConnection.RowStyles.Add(new RowStyle());
            m_tableLayoutPanelConnection.RowStyles.Add(new RowStyle());
            m_tableLayoutPanelConnection.Size = new Size(380, 120);
            m_tableLayoutPanelConnection.TabIndex = 0;
            // 
            // m_labelURL
            // 
            m_labelURL.AutoSize = true;
            m_labelURL.Dock = DockStyle.Left;
            m_labelURL.Location = new Point(3, 0);
            m_labelURL.Name = "m_labelURL";
            m_labelURL.Size = new Size(29, 27);
            m_labelURL.TabIndex = 0;
            m_labelURL.Text = "URL";
            m_labelURL.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_labelUserName
            // 
            m_labelUserName.AutoSize = true;
            m_labelUserName.Dock = DockStyle.Left;
            m_labelUserName.Location = new Point(3, 27);
            m_labelUserName.Name = "m_labelUserName";
            m_labelUserName.Size = new Size(58, 26);
            m_labelUserName.TabIndex = 1;
            m_labelUserName.Text = "User name";
            m_labelUserName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_labelPassword
            // 
            m_labelPassword.AutoSize = true;
            m_labelPassword.Dock = DockStyle.Left;
            m_labelPassword.Location = new Point(3, 53);
            m_labelPassword.Name = "m_labelPassword";
            m_labelPassword.Size = new Size(53, 26);
            m_labelPassword.TabIndex = 2;
            m_labelPassword.Text = "Password";
            m_labelPassword.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_comboBoxURL
            // 
            m_comboBoxURL.Dock = DockStyle.Top;
            m_comboBoxURL.FormattingEnabled = true;
            m_comboBoxURL.Location = new Point(153, 3);
            m_comboBoxURL.Name = "m_comboBoxURL";
            m_comboBoxURL.Size = new Size(224, 21);
            m_comboBoxURL.TabIndex = 3;
            m_comboBoxURL.TextChanged += new EventHandler(m_comboBoxURL_TextChanged);
            // 
            // m_textBoxUserName
            // 
            m_textBoxUserName.Dock = DockStyle.Top;
            m_textBoxUserName.Location = new Point(153, 30);
            m_textBoxUserName.Name = "m_textBoxUserName";
            m_textBoxUserName.Size = new Size(224, 20);
            m_textBoxUserName.TabIndex = 4;
            m_textBoxUserName.TextChanged += new EventHandler(m_textBoxUserName_TextChanged);
            // 
            // m_textBoxPassword
            // 
            m_textBoxPassword.Dock = DockStyle.Top;
            m_textBoxPassword.Location = new Point(153, 56);
            m_textBoxPassword.Name = "m_textBoxPassword";
            m_textBoxPassword.PasswordChar = '*';
            m_textBoxPassword.Size = new Size(224, 20);
            m_textBoxPassword.TabIndex = 5;
            m_textBoxPassword.TextChanged += new EventHandler(m_textBoxPassword_TextChanged);
            // 
            // m_panelConnectionButtons
            // 
            m_panelConnectionButtons.Controls.Add(m_labelConnectMsg);
            m_panelConnectionButtons.Controls.Add(m_buttonConnect);
            m_panelConnectionButtons.Dock = DockStyle.Top;
            m_panelConnectionButtons.Location = new Point(153, 82);
            m_panelConnectionButtons.Name = "m_panelConnectionButtons";
            m_panelConnectionButtons.Size = new Size(224, 35);
            m_panelConnectionButtons.TabIndex = 6;
            // 
            // m_labelConnectMsg
            // 
            m_labelConnectMsg.AutoSize = true;
            m_labelConnectMsg.Location = new Point(0, 11);
            m_labelConnectMsg.Name = "m_labelConnectMsg";
            m_labelConnectMsg.Size = new Size(0, 13);
            m_labelConnectMsg.TabIndex = 2;
            // 
            // m_buttonConnect
            // 
            m_buttonConnect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_buttonConnect.Location = new Point(115, 6);
            m_buttonConnect.Name = "m_buttonConnect";
            m_buttonConnect.Size = new Size(110, 23);
            m_buttonConnect.TabIndex = 1;
            m_buttonConnect.Text = "Connect";
            m_buttonConnect.UseVisualStyleBackColor = true;
            m_buttonConnect.Click += new EventHandler(m_buttonConnect_Click);
            // 
            // m_groupBoxProtocol
            // 
            m_groupBoxProtocol.Controls.Add(m_dataGridViewCameraNames);
            m_groupBoxProtocol.Controls.Add(m_labelCameraNames);
            m_groupBoxProtocol.Controls.Add(m_tableLayoutPanelProtocol);
            m_groupBoxProtocol.Dock = DockStyle.Top;
            m_groupBoxProtocol.Location = new Point(8, 216);
            m_groupBoxProtocol.Name = "m_groupBoxProtocol";
            m_groupBoxProtocol.Size = new Size(386, 347);
            m_groupBoxProtocol.TabIndex = 2;
            m_groupBoxProtocol.TabStop = false;
            m_groupBoxProtocol.Text = "Protocol settings";
            // 
            // m_labelCameraNames
            // 
            m_labelCameraNames.Location = new Point(6, 181);
            m_labelCameraNames.Name = "m_labelCameraNames";
            m_labelCameraNames.Size = new Size(374, 45);
            m_labelCameraNames.TabIndex = 1;
            m_labelCameraNames.TextAlign = ContentAlignment.BottomLeft;
            // 
            // m_tableLayoutPanelProtocol
            // 
            m_tableLayoutPanelProtocol.AutoSize = true;
            m_tableLayoutPanelProtocol.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_tableLayoutPanelProtocol.ColumnCount = 2;
            m_tableLayoutPanelProtocol.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150F));
            m_tableLayoutPanelProtocol.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            m_tableLayoutPanelProtocol.Controls.Add(m_labelDeviceProtocol, 0, 0);
            m_tableLayoutPanelProtocol.Controls.Add(m_labelVideoInput, 0, 1);
            m_tableLayoutPanelProtocol.Controls.Add(m_labelStream, 0, 2);
            m_tableLayoutPanelProtocol.Controls.Add(m_labelProfile, 0, 3);
            m_tableLayoutPanelProtocol.Controls.Add(m_labelProtocol, 0, 4);
            m_tableLayoutPanelProtocol.Controls.Add(m_labelRate, 0, 5);
            m_tableLayoutPanelProtocol.Controls.Add(m_comboBoxDeviceProtocol, 1, 0);
            m_tableLayoutPanelProtocol.Controls.Add(m_comboBoxVideoInput, 1, 1);
            m_tableLayoutPanelProtocol.Controls.Add(m_comboBoxStream, 1, 2);
            m_tableLayoutPanelProtocol.Controls.Add(m_comboBoxProtocol, 1, 4);
            m_tableLayoutPanelProtocol.Controls.Add(m_comboBoxRate, 1, 5);
            m_tableLayoutPanelProtocol.Dock = DockStyle.Top;
            m_tableLayoutPanelProtocol.Location = new Point(3, 16);
            m_tableLayoutPanelProtocol.Name = "m_tableLayoutPanelProtocol";
            m_tableLayoutPanelProtocol.RowCount = 6;
            m_tableLayoutPanelProtocol.RowStyles.Add(new RowStyle());
            m_tableLayoutPanelProtocol.RowStyles.Add(new RowStyle());
            m_tableLayoutPanelProtocol.RowStyles.Add(new RowStyle());
            m_tableLayoutPanelProtocol.RowStyles.Add(new RowStyle());
            m_tableLayoutPanelProtocol.RowStyles.Add(new RowStyle());
            m_tableLayoutPanelProtocol.RowStyles.Add(new RowStyle());
            m_tableLayoutPanelProtocol.Size = new Size(380, 148);
            m_tableLayoutPanelProtocol.TabIndex = 0;
            // 
            // m_labelDeviceProtocol
            // 
            m_labelDeviceProtocol.AutoSize = true;
            m_labelDeviceProtocol.Dock = DockStyle.Left;
            m_labelDeviceProtocol.Location = new Point(3, 0);
            m_labelDeviceProtocol.Name = "m_labelDeviceProtocol";
            m_labelDeviceProtocol.Size = new Size(31, 27);
            m_labelDeviceProtocol.TabIndex = 0;
            m_labelDeviceProtocol.Text = "Type";
            m_labelDeviceProtocol.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_labelVideoInput
            // 
            m_labelVideoInput.AutoSize = true;
            m_labelVideoInput.Dock = DockStyle.Left;
            m_labelVideoInput.Location = new Point(3, 27);
            m_labelVideoInput.Name = "m_labelVideoInput";
            m_labelVideoInput.Size = new Size(60, 27);
            m_labelVideoInput.TabIndex = 1;
            m_labelVideoInput.Text = "Video input";
            m_labelVideoInput.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_labelStream
            // 
            m_labelStream.AutoSize = true;
            m_labelStream.Dock = DockStyle.Left;
            m_labelStream.Location = new Point(3, 54);
            m_labelStream.Name = "m_labelStream";
            m_labelStream.Size = new Size(40, 27);
            m_labelStream.TabIndex = 2;
            m_labelStream.Text = "Stream";
            m_labelStream.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_labelProfile
            // 
            m_labelProfile.AutoSize = true;
            m_labelProfile.Dock = DockStyle.Left;
            m_labelProfile.Location = new Point(3, 81);
            m_labelProfile.Name = "m_labelProfile";
            m_labelProfile.Size = new Size(36, 13);
            m_labelProfile.TabIndex = 3;
            m_labelProfile.Text = "Profile";
            m_labelProfile.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_labelProtocol
            // 
            m_labelProtocol.AutoSize = true;
            m_labelProtocol.Dock = DockStyle.Left;
            m_labelProtocol.Location = new Point(3, 94);
            m_labelProtocol.Name = "m_labelProtocol";
            m_labelProtocol.Size = new Size(46, 27);
            m_labelProtocol.TabIndex = 4;
            m_labelProtocol.Text = "Protocol";
            m_labelProtocol.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_labelRate
            // 
            m_labelRate.AutoSize = true;
            m_labelRate.Dock = DockStyle.Left;
            m_labelRate.Location = new Point(3, 121);
            m_labelRate.Name = "m_labelRate";
            m_labelRate.Size = new Size(52, 27);
            m_labelRate.TabIndex = 5;
            m_labelRate.Text = "Rate [ips]";
            m_labelRate.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_comboBoxDeviceProtocol
            // 
            m_comboBoxDeviceProtocol.Dock = DockStyle.Top;
            m_comboBoxDeviceProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxDeviceProtocol.FormattingEnabled = true;
            m_comboBoxDeviceProtocol.Location = new Point(153, 3);
            m_comboBoxDeviceProtocol.Name = "m_comboBoxDeviceProtocol";
            m_comboBoxDeviceProtocol.Size = new Size(224, 21);
            m_comboBoxDeviceProtocol.TabIndex = 6;
            m_comboBoxDeviceProtocol.SelectedIndexChanged += new EventHandler(m_comboBoxType_SelectedIndexChanged);
            // 
            // m_comboBoxVideoInput
            // 
            m_comboBoxVideoInput.Dock = DockStyle.Top;
            m_comboBoxVideoInput.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxVideoInput.FormattingEnabled = true;
            m_comboBoxVideoInput.Location = new Point(153, 30);
            m_comboBoxVideoInput.Name = "m_comboBoxVideoInput";
            m_comboBoxVideoInput.Size = new Size(224, 21);
            m_comboBoxVideoInput.TabIndex = 7;
            m_comboBoxVideoInput.SelectedIndexChanged += new EventHandler(m_comboBoxVideoInput_SelectedIndexChanged);
            // 
            // m_comboBoxStream
            // 
            m_comboBoxStream.Dock = DockStyle.Top;
            m_comboBoxStream.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxStream.FormattingEnabled = true;
            m_comboBoxStream.Location = new Point(153, 57);
            m_comboBoxStream.Name = "m_comboBoxStream";
            m_comboBoxStream.Size = new Size(224, 21);
            m_comboBoxStream.TabIndex = 8;
            // 
            // m_comboBoxProtocol
            // 
            m_comboBoxProtocol.Dock = DockStyle.Top;
            m_comboBoxProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxProtocol.FormattingEnabled = true;
            m_comboBoxProtocol.Location = new Point(153, 97);
            m_comboBoxProtocol.Name = "m_comboBoxProtocol";
            m_comboBoxProtocol.Size = new Size(224, 21);
            m_comboBoxProtocol.TabIndex = 10;
            // 
            // m_comboBoxRate
            // 
            m_comboBoxRate.Dock = DockStyle.Top;
            m_comboBoxRate.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBoxRate.FormattingEnabled = true;
            m_comboBoxRate.Location = new Point(153, 124);
            m_comboBoxRate.Name = "m_comboBoxRate";
            m_comboBoxRate.Size = new Size(224, 21);
            m_comboBoxRate.TabIndex = 11;
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel1.Controls.Add(m_buttonCancel);
            panel1.Controls.Add(m_buttonOK);
            panel1.Location = new Point(8, 571);
            panel1.Name = "panel1";
            panel1.Size = new Size(386, 30);
            panel1.TabIndex = 3;
            // 
            // m_buttonCancel
            // 
            m_buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_buttonCancel.DialogResult = DialogResult.Cancel;
            m_buttonCancel.Location = new Point(311, 3);
            m_buttonCancel.Name = "m_buttonCancel";
            m_buttonCancel.Size = new Size(75, 23);
            m_buttonCancel.TabIndex = 1;
            m_buttonCancel.Text = "Cancel";
            m_buttonCancel.UseVisualStyleBackColor = true;
            m_buttonCancel.Click += new EventHandler(m_buttonCancel_Click);
            // 
            // m_buttonOK
            // 
            m_buttonOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_buttonOK.DialogResult = DialogResult.OK;
            m_buttonOK.Enabled = false;
            m_buttonOK.Location = new Point(230, 3);
            m_buttonOK.Name = "m_buttonOK";
            m_buttonOK.Size = new Size(75, 23);
            m_buttonOK.TabIndex = 0;
            m_buttonOK.Text = "OK";
            m_buttonOK.UseVisualStyleBackColor = true;
            m_buttonOK.Click += new EventHandler(m_buttonOK_Click);
            // 
            // m_dataGridViewCameraNames
            // 
            m_dataGridViewCameraNames.AllowUserToAddRows = false;
            m_dataGridViewCameraNames.AllowUserToDeleteRows = false;
            m_dataGridViewCameraNames.AllowUserToResizeColumns = false;
            m_dataGridViewCameraNames.AllowUserToResizeRows = false;
            m_dataGridViewCameraNames.BackgroundColor = SystemColors.Control;
            m_dataGridViewCameraNames.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            m_dataGridViewCameraNames.EditMode = DataGridViewEditMode.EditOnEnter;
            m_dataGridViewCameraNames.Location = new Point(3, 231);
            m_dataGridViewCameraNames.MultiSelect = false;
            m_dataGridViewCameraNames.Name = "m_dataGridViewCameraNames";
            m_dataGridViewCameraNames.RowHeadersVisible = false;
            m_dataGridViewCameraNames.SelectionMode = DataGridViewSelectionMode.CellSelect;
            m_dataGridViewCameraNames.Size = new Size(380, 112);
            m_dataGridViewCameraNames.TabIndex = 2;
            // 
            // CameraEditor2
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(402, 609);
            Controls.Add(m_tableLayoutPanel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CameraEditor2";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "CameraEditor2";
            FormClosing += new FormClosingEventHandler(CameraEditor2_FormClosing);
            Shown += new EventHandler(CameraEditor2_Shown);
            m_tableLayoutPanel.ResumeLayout(false);
            m_groupBoxConnection.ResumeLayout(false);
            m_groupBoxConnection.PerformLayout();
            m_tableLayoutPanelConnection.ResumeLayout(false);
            m_tableLayoutPanelConnection.PerformLayout();
            m_panelConnectionButtons.ResumeLayout(false);
            m_panelConnectionButtons.PerformLayout();
            m_groupBoxProtocol.ResumeLayout(false);
            m_groupBoxProtocol.PerformLayout();
            m_tableLayoutPanelProtocol.ResumeLayout(false);
            m_tableLayoutPanelProtocol.PerformLayout();
            panel1.ResumeLayout(false);
            ((ISupportInitialize)m_dataGridViewCameraNames).EndInit();
            ResumeLayout(false);
        }
    }
}
