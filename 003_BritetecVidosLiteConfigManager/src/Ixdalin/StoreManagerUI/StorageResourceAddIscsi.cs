/*
 * Shows a dialog that adds an iSCSI storage system to a storage configuration, in one of two modes
 * chosen by the constructor. In manual mode the user picks a type, an iSCSI address and
 * credentials. okClicked validates them, and initialTypeSpecificCheck then either writes the node
 * at once or starts a background checker. The checker reports back through
 * typeSpecificCheckFinished, which is marshalled to the UI thread before the node is written with
 * AddIscsiNode. In known-device mode CheckAuthentication waits for the device's initial values,
 * then fills the lists of online iSCSI ports, target systems and pools; on OK, HandleDevices
 * writes one node per selected port.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using System.Security.Principal;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using Ixdalin.StoreManagerUI.Storage;
using static Ixdalin.StoreManagerUI.Storage.VrmDb;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.Controls;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Components.NetApp;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Label = System.Windows.Forms.Label;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources.Iscsi;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;


namespace Ixdalin.StoreManagerUI
{
    /// <summary>
    /// contextMenuAddIscsi tracks at most one open instance in m_instance. The public constructor
    /// taking an IscsiDevice creates further instances that m_instance does not track.
    /// </summary>
    public class StorageResourceAddIscsi : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set while a dialog opened by contextMenuAddIscsi is open, and reset to null by its
        /// Closed handler, so a second call brings that dialog forward instead of opening another.
        /// </summary>
        private static StorageResourceAddIscsi m_instance = null;
        /// <summary>
        /// Contract shared by the background checkers. Each one raises typeSpecificCheckFinished
        /// with itself and a success flag when its check ends, and the form then reads the concrete
        /// checker's public fields to pick the device type.
        /// </summary>
        public interface IChecker
        {
            event Action<IChecker, bool> typeSpecificCheckFinished;
        }

        /// <summary>
        /// Runs on a worker thread. CheckiSCSIParams may overwrite m_deviceType with the type
        /// detected on the array and refills m_mgmtips in place; the form copies both after a
        /// successful check.
        /// </summary>
        private class ESeriesInitChecker : IChecker
        {
            public ISCSIDeviceType m_deviceType;
            /// <summary>
            /// Starts with the single management address the user entered. After a successful check
            /// it holds one or two addresses read from the array, with the controller actually
            /// connected first.
            /// </summary>
            public List<string> m_mgmtips;
            private string m_iscsiip;
            private string m_passwd;

            public event Action<IChecker, bool> typeSpecificCheckFinished;

            private string tr(string text)
            {
                return Britetec.Translator.Translate("StorageIscsi", text);
            }

            public ESeriesInitChecker(ISCSIDeviceType type, string mgmtip, string passwd, string iscsiip)
            {
                m_deviceType = type;
                m_mgmtips = new List<string>();
                m_mgmtips.Add(mgmtip);
                m_iscsiip = iscsiip;
                m_passwd = passwd;
            }

            /// <summary>
            /// Any result other than No_Error, including Alternative_Port, counts as failure, so
            /// the form re-enables its controls instead of adding the node. The error message box
            /// is shown from the worker thread before the event is raised.
            /// </summary>
            public void Run()
            {
                string errorString;
                List<string> alternativeIps = null;
                StorageCheckResult result = CheckiSCSIParams(ref m_deviceType, m_iscsiip, m_mgmtips, m_passwd, out errorString, out alternativeIps);
                bool success = result == StorageCheckResult.No_Error;
                if (!success)
                {
                    MessageBox.Show(errorString, tr("Error"));
                }

                // The event may have no subscriber; the form subscribes before starting the
                // thread.
                if (typeSpecificCheckFinished != null)
                {
                    typeSpecificCheckFinished(this, success);
                }
            }
        }

        /// <summary>
        /// Determines the DIP submodel, first from a device already known at the address and
        /// otherwise by an RCP request over http, retried over https. Every path raises the event
        /// with true, so an unresolved submodel leaves m_deviceType unchanged and the form keeps
        /// the type the user selected.
        /// </summary>
        private class DLAInitChecker : IChecker
        {
            RcpClient m_client;
            /// <summary>
            /// Stays true until the https retry; clearing it makes a second failed reply end the
            /// check instead of retrying again.
            /// </summary>
            bool m_isHttpClient;
            string m_ip;
            /// <summary>
            /// Written only by setDipSubmodelType when a supported DIP type lists the submodel;
            /// typeSpecificCheckFinished compares it with Undefined before using it.
            /// </summary>
            public ISCSIDeviceType m_deviceType;

            public event Action<IChecker, bool> typeSpecificCheckFinished;

            public DLAInitChecker(string ip)
            {
                m_client = new RcpClient("http://" + ip, 0, 0);
                m_ip = ip;
                m_isHttpClient = true;
            }

            public void Run()
            {
                // check device list first
                IEnumerable<IDevice> devices = DeviceManager.GetDeviceListByIpAddress(m_ip);
                // Only storage-manager-family devices and recording managers are considered. The
                // first such device with details and a nonzero VariantID decides the type and ends
                // the check without any network request.
                foreach (var dev in devices)
                {
                    if (dev.IsStorageManagerFamily || dev.Type == Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.RecordingManager)
                    {
                        if (dev.XmlDeviceDetails != null)
                        {
                            uint variantId = dev.XmlDeviceDetails.VariantID;
                            if (variantId != 0)
                            {
                                setDipSubmodelType(variantId);
                                if (typeSpecificCheckFinished != null)
                                {
                                    typeSpecificCheckFinished(this, true);
                                }
                                return;
                            }
                        }
                    }
                }

                // The reply arrives in cbGetSubmodelType; Run returns right away, and the event is
                // raised from that callback.
                m_client.sendRequest(3000, OpCode.T_MGR_DEVICE_TYPE_R, cbGetSubmodelType, this);
            }

            /// <summary>
            /// A reply with action 1 and at least one readable byte supplies the submodel as its
            /// first octet. Otherwise the first failure over http switches to a new https client
            /// and re-sends, returning without raising the event; a failure over https raises
            /// success with the type unchanged.
            /// </summary>
            private void cbGetSubmodelType(object ptr, RcpHeader hdr, RcpInputStream ris)
            {
                if (hdr.action == 1 && ris.available() >= 1)
                {
                    setDipSubmodelType(ris.readOctet());
                }
                else if (m_isHttpClient)
                {
                    // try again with https
                    m_isHttpClient = false;
                    // Replaces the http client, so later requests from this checker use the https
                    // address.
                    m_client = new RcpClient("https://" + m_ip, 0, 0);
                    m_client.sendRequest(3000, OpCode.T_MGR_DEVICE_TYPE_R, cbGetSubmodelType, this);
                    return;
                }

                if (typeSpecificCheckFinished != null)
                {
                    typeSpecificCheckFinished(this, true);
                }
            }

            /// <summary>
            /// Scans every supported type of the DIP family for one whose TypeSubfamilies contains
            /// the submodel. For example, submodel 5 listed by some type sets m_deviceType to that
            /// key. The break leaves only the inner loop, so a later type listing the same submodel
            /// overrides an earlier match.
            /// </summary>
            private void setDipSubmodelType(uint typeSubfamily)
            {
                // Zero means no submodel was read and leaves the current type untouched.
                if (typeSubfamily == 0) return;

                var types = TypeCollection.SupportedIscsiTypes;
                foreach (var type in types)
                {
                    if (type.Value.TypeFamily == TypeFamily.DIP)
                    {
                        foreach (int tSubfamily in type.Value.TypeSubfamilies)
                        {
                            if (tSubfamily == typeSubfamily)
                            {
                                m_deviceType = type.Key;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Result of CheckiSCSIParams; only No_Error lets ESeriesInitChecker report success.
        /// </summary>
        public enum StorageCheckResult
        {
            No_Error,
            Too_Less_Mgmt_IPs,
            Alternative_Port,
            ConnectionError,
            Wrong_ESeries_Type,
            Unknown_Iscsi_IP
        }

        /// <summary>
        /// Target system in manual mode; the known-device constructor passes null here.
        /// </summary>
        private ISystemConfig m_systemConfig;
        private string m_initiatorName;
        /// <summary>
        /// Pool used for nodes written in manual mode; the known-device constructor passes -1, and
        /// that mode takes the pool from m_pool instead.
        /// </summary>
        private int m_poolID;
        /// <summary>
        /// A non-null device selects known-device mode throughout: DeviceType, CheckEnableOKButton,
        /// okClicked and TypeDependingControlsEnabled all branch on it.
        /// </summary>
        private IscsiDevice m_device;
        private Hashtable m_types = new Hashtable();
        private System.Windows.Forms.FlowLayoutPanel m_flowLayoutPanel;
        private System.Windows.Forms.Panel m_statusPanel;
        private System.Windows.Forms.Panel m_passwordPanel;
        private System.Windows.Forms.Panel m_typePanel;
        private System.Windows.Forms.Panel m_ipPanel;
        private System.Windows.Forms.Panel m_snmpPanel;
        private System.Windows.Forms.Panel m_controllerPanel;
        private System.Windows.Forms.Panel m_userPanel;
        private System.Windows.Forms.Panel m_buttonsPanel;
        private System.Windows.Forms.Panel m_targetPanel;
        private System.Windows.Forms.Label m_statusLabel;
        private System.Windows.Forms.Label m_passwordLabel;
        private System.Windows.Forms.Label m_typeLabel;
        private System.Windows.Forms.Label m_ipLabel;
        private System.Windows.Forms.Label m_snmpLabel;
        private System.Windows.Forms.Label m_controllerLabel;
        private System.Windows.Forms.Label m_userLabel;
        private System.Windows.Forms.Label m_targetLabel;
        private System.Windows.Forms.Label m_poolLabel;
        private System.Windows.Forms.TextBox m_password;
        private System.Windows.Forms.TextBox m_user;
        private System.Windows.Forms.ComboBox m_type;
        private System.Windows.Forms.ComboBox m_iscsiPorts;
        private System.Windows.Forms.ComboBox m_vrm;
        private System.Windows.Forms.ComboBox m_pool;
        private IPBox m_ip;
        private IPBox m_snmp;
        private IPBox m_controller;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_cancel;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_apply;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Vertical offset of the second row in the target panel; CreateLine grows that panel by
        /// this amount and places the pool row below the system row.
        /// </summary>
        const int secondLine = 32;
        /// <summary>
        /// HandleDevices compares the button text with s_connect to decide whether OK means connect
        /// or add, so both strings must come from the same translation.
        /// </summary>
        private static string s_connect = tr("Connect");
        private static string s_ok = tr("OK");

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("StorageIscsi", text);
        }

        /// <summary>
        /// Opens the dialog non-modally. The Closed handler unsubscribes itself, disposes the form
        /// and clears m_instance, which allows the next call to create a fresh dialog.
        /// </summary>
        public static void contextMenuAddIscsi(ISystemConfig systemConfig, string initiatorName, int poolID)
        {
            if (m_instance == null)
            {
                m_instance = new StorageResourceAddIscsi(systemConfig, initiatorName, poolID);
                // Declared as null first so the anonymous method can refer to its own delegate
                // when unsubscribing.
                EventHandler close = null;
                close = delegate (object s, EventArgs a)
                {
                    m_instance.Closed -= close;
                    m_instance.Dispose();
                    m_instance = null;
                };
                m_instance.Closed += close;
                m_instance.Show();
            }
            else
            {
                m_instance.BringToFront();
            }
        }

        /// <summary>
        /// A known device dictates its own type. In manual mode the selected item's tag holds the
        /// type, and an empty list or no selection yields Undefined.
        /// </summary>
        private ISCSIDeviceType DeviceType
        {
            get
            {
                if (m_device != null)
                {
                    return TypeCollection.get(m_device.Type).IscsiDeviceType;
                }

                if (m_type.Items.Count == 0 || m_type.SelectedItem == null)
                {
                    return ISCSIDeviceType.Undefined;
                }

                return (ISCSIDeviceType)(m_type.SelectedItem as ComboBoxItem).Tag;
            }
        }

        public string VRM_InitatorName
        {
            get { return m_initiatorName; }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the type list loop in the
        /// constructor can read this.
        /// </summary>
        private Dictionary<ISCSIDeviceType, TypeInfo> m_storages = TypeCollection.SupportedIscsiTypes;
        /// <summary>
        /// Shows and enables the panels the current type needs. Everything is first reset to a
        /// default of IP and type visible, target and management hidden, and SNMP, user and
        /// password visible but disabled; the family then adjusts that. For example, manual
        /// E-Series shows IP, type, management address and password. A known authenticated E-Series
        /// device shows the iSCSI port list and target, hides type and password. A DIP type enables
        /// SNMP, password and user, while other known families enable SNMP and password only.
        /// </summary>
        public void TypeDependingControlsEnabled()
        {
            // Without a window handle BeginInvoke cannot be used, so calls from other threads
            // before the handle exists are dropped.
            if (!IsHandleCreated && InvokeRequired)
            {
                return;
            }
            if (InvokeRequired)
            {
                // Re-runs on the UI thread, because the method is also reached from device
                // callbacks.
                this.BeginInvoke(new Action(() => TypeDependingControlsEnabled()));
                return;
            }
            m_ipPanel.Visible = true;
            m_typePanel.Visible = true;
            m_targetPanel.Visible = false;
            m_controllerPanel.Visible = false;
            m_snmpPanel.Visible = m_userPanel.Visible = m_passwordPanel.Visible = true;
            m_snmpPanel.Enabled = m_userPanel.Enabled = m_passwordPanel.Enabled = false;

            TypeInfo info = TypeCollection.get(DeviceType);
            if (info.TypeFamily == TypeFamily.ESeries)
            {
                m_snmpPanel.Visible = m_userPanel.Visible = false;
                if (m_device == null)
                {
                    m_controllerPanel.Visible = m_controllerPanel.Enabled = true;
                    m_passwordPanel.Enabled = true;
                }
                else
                {
                    m_typePanel.Visible = false;
                    if (m_device.Status == DeviceStatus.Authenticated)
                    {
                        m_targetPanel.Visible = true;
                        m_passwordPanel.Visible = false;
                    }
                    else
                    {
                        // An unauthenticated E-Series device shows only the password, with its
                        // port list hidden until login succeeds.
                        m_ipPanel.Visible = false;
                        m_passwordPanel.Enabled = true;
                    }
                }
            }
            else if (info.TypeFamily != TypeFamily.Undefined)
            {
                m_snmpPanel.Enabled = true;
                m_passwordPanel.Enabled = true;
                m_userPanel.Enabled = info.TypeFamily == TypeFamily.DIP;
            }
            // Re-evaluated last, so the OK button matches the layout just applied.
            CheckEnableOKButton();
        }

        /// <summary>
        /// Known-device mode only, and it expects m_device to be set. While initial values are
        /// loading it shows a loading status and waits for dev_initialValuesReceived to call it
        /// again. Otherwise it fills the lists when the load state is Complete, or shows a failure
        /// message. An unauthenticated device also gets the Connect button and an
        /// incorrect-credentials message.
        /// </summary>
        private void CheckAuthentication()
        {
            if (IsDisposed || (!IsHandleCreated && InvokeRequired))
            {
                return;
            }
            if (InvokeRequired)
            {
                this.BeginInvoke(new Action(CheckAuthentication));
                return;
            }
            bool loading = false;
            // Removing before adding keeps a single subscription however often this runs.
            m_device.initialValuesReceived -= this.dev_initialValuesReceived;
            m_device.initialValuesReceived += this.dev_initialValuesReceived;
            if (m_device.InitialValuesState == InitialValuesState.Loading)
            {
                loading = true;
            }
            // While loading, the Connect text is not applied; the loading branch below sets OK
            // instead.
            if (m_device.Status != DeviceStatus.Authenticated)
            {
                m_apply.Enabled = false;
                TypeDependingControlsEnabled();

                if (!loading)
                {
                    m_apply.Text = s_connect;
                    m_statusLabel.Text = tr("Incorrect credentials");
                }
            }

            if (loading)
            {
                m_apply.Text = s_ok;
                m_statusLabel.Text = tr("Loading initial values...");
            }
            else
            {
                DeviceManager_initialValuesReceived(m_device.InitialValuesState == InitialValuesState.Complete);
            }
        }

        /// <summary>
        /// Unsubscribes first; CheckAuthentication subscribes again, so repeated load events do not
        /// stack handlers.
        /// </summary>
        private void dev_initialValuesReceived(IDevice device, bool succeeded)
        {
            device.initialValuesReceived -= this.dev_initialValuesReceived;
            CheckAuthentication();
        }

        /// <summary>
        /// On success, fills the iSCSI port list from the device's driver data and the target
        /// system list from open storage-manager-family systems, then re-applies the layout. It is
        /// used both as the DeviceManager load callback and directly by CheckAuthentication.
        /// </summary>
        private void DeviceManager_initialValuesReceived(bool succeeded)
        {
            if (succeeded)
            {
                m_statusLabel.Text = String.Empty;
                // Only a form built for manual entry lacks the port combo box. Its IP row is
                // cleared and rebuilt in the same panel as a drop-down list, and m_ip is dropped.
                if (m_iscsiPorts == null)
                {
                    if (m_ipPanel != null)
                    {
                        m_ipPanel.Controls.Clear();
                    }
                    m_ip = null;
                    CreateLine(ref m_ipPanel, ref m_iscsiPorts, ref m_ipLabel, tr("iSCSI IP addresses"));
                    m_iscsiPorts.DropDownStyle = ComboBoxStyle.DropDownList;
                }

                m_iscsiPorts.Items.Clear();
                List<IscsiDevice> allPorts = new List<IscsiDevice>();
                foreach (IPortResult port in m_device.Driver.Ports)
                {
                    foreach (IISCSIInterface iscsiPort in port.IscsiPort.Where(p => !p.IsBackupPort && p.LinkStatus == 1))
                    {
                        if (iscsiPort.Ipv4Enabled)
                        {
                            IscsiDevice dev = DeviceManager.GetDeviceByIpAddress(iscsiPort.Ip, 3260) as IscsiDevice;
                            if ((dev != null) && (iscsiPort.Ip != "") && (iscsiPort.Ip != "0.0.0.0"))
                            {
                                allPorts.Add(dev);
                                m_iscsiPorts.Items.Add(new ComboBoxItem(iscsiPort.Ip, new List<IscsiDevice>() { dev }));
                            }
                        }
                    }
                }
                // For example, three qualifying ports give four items, and the selected "All" item
                // carries all three devices. A single port is selected directly, and none disables
                // the list, after which CheckEnableOKButton reports that no online ports were
                // found.
                if (m_iscsiPorts.Items.Count > 1)
                {
                    ComboBoxItem i = new ComboBoxItem(tr("All"), allPorts);
                    m_iscsiPorts.Items.Add(i);
                    m_iscsiPorts.SelectedItem = i;
                }
                else if (m_iscsiPorts.Items.Count == 1)
                {
                    m_iscsiPorts.SelectedIndex = 0;
                }
                else if (m_iscsiPorts.Items.Count == 0) { m_iscsiPorts.Enabled = false; }

                m_vrm.Items.Clear();
                foreach (KeyValuePair<string, ISystemConfig> item in SystemConfigCollection.SystemDataServerDictionary)
                {
                    // The tag is the dictionary key, which m_vrmChanged and HandleDevices use to
                    // look the system up again. Pools are loaded for the first listed system only.
                    if (item.Value.IsDBOpen && item.Value.IsStorageManagerFamily)
                    {
                        bool setPools = m_vrm.Items.Count == 0;
                        m_vrm.Items.Add(new ComboBoxItem(item.Value.Device.URL.ID, item.Key));
                        if (setPools)
                        {
                            SetPools(item.Value);
                        }
                    }
                }

                if (m_vrm.Items.Count > 0)
                {
                    // Selecting an item also raises m_vrmChanged, which reloads the pools for that
                    // system.
                    m_vrm.SelectedIndex = 0;
                }


                TypeDependingControlsEnabled();
                m_apply.Text = s_ok;
            }
            else
            {
                m_statusLabel.Text = tr("Loading initial values failed.");
            }
        }

        /// <summary>
        /// Clearing comes first, so a null or closed configuration leaves an empty pool list.
        /// Visibility then keeps its previous state, and CheckEnableOKButton accepts an empty list.
        /// </summary>
        private void SetPools(ISystemConfig config)
        {
            m_pool.Items.Clear();
            if (config == null || !config.IsDBOpen) { return; }

            // Systems without pool support hide both the pool row and its label, and HandleDevices
            // then uses pool 0.
            if (config.SupportPools)
            {
                foreach (SCPool pool in config.SCPoolCollection.Elements)
                {
                    m_pool.Items.Add(new ComboBoxItem(pool.Name, pool.ID));
                }
                if (m_pool.Items.Count > 0)
                {
                    m_pool.SelectedIndex = 0;
                }
                m_pool.Visible = true;
                m_poolLabel.Visible = true;
            }
            else
            {
                m_pool.Visible = false;
                m_poolLabel.Visible = false;
            }
        }

        //Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            m_password.KeyPress -= this.password_KeyPress;
            m_password.TextChanged -= this.OnValueChanged;
            m_vrm.SelectedIndexChanged -= this.OnValueChanged;
            if (m_device != null)
            {
                m_device.initialValuesReceived -= this.dev_initialValuesReceived;
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Adds a label-and-control row. A new T replaces whatever the reference held, placed at x
        /// 232 with size 170 by 20, at the row's offset plus 3.
        /// </summary>
        private void CreateLine<T>(ref Panel panel, ref T control, ref Label label, string labelText, int offset = 0) where T : Control, new()
        {
            CreateLine(ref panel, ref label, labelText, offset);
            control = new T();
            control.Location = new System.Drawing.Point(232, offset + 3);
            control.Name = "Control" + labelText;
            control.Size = new System.Drawing.Size(170, 20);
            panel.Controls.Add(control);
        }

        /// <summary>
        /// Creates a 410 by 25 panel only when the reference is null. An existing panel grows by a
        /// positive offset, so the target panel becomes 57 high after the pool row at offset 32,
        /// whose label sits at y 35. With offset 0 an existing panel keeps its height, which
        /// DeviceManager_initialValuesReceived relies on when it rebuilds the IP row.
        /// </summary>
        private void CreateLine(ref Panel panel, ref Label label, string labelText, int offset = 0)
        {
            if (panel == null)
            {
                panel = new Panel();
                panel.Name = "Panel" + labelText;
                panel.Size = new System.Drawing.Size(410, 25);
            }
            else if (offset > 0)
            {
                panel.Height += offset;
            }

            label = new Label();
            label.Location = new System.Drawing.Point(8, offset + 3);
            label.Name = "Label" + labelText;
            label.Size = new System.Drawing.Size(216, 23);
            label.Text = labelText;
            label.TextAlign = ContentAlignment.MiddleLeft;
            panel.Controls.Add(label);
        }


        /// <summary>
        /// Exactly one of m_ip and m_iscsiPorts is created here, depending on knownISCSI. The order
        /// of the Add calls at the end fixes the vertical order of the rows in the flow panel.
        /// </summary>
        private void CreateControls(System.ComponentModel.ComponentResourceManager resources, bool knownISCSI)
        {
            CreateLine(ref m_passwordPanel, ref m_password, ref m_passwordLabel, tr("Configuration password"));
            m_password.PasswordChar = '*';
            CreateLine(ref m_userPanel, ref m_user, ref m_userLabel, tr("Configuration user"));
            // Pre-filled user name; HandleDevices applies it only while the user row is visible
            // and enabled.
            m_user.Text = "BVRAdmin";

            CreateLine(ref m_typePanel, ref m_type, ref m_typeLabel, tr("Type"));
            m_type.SelectedIndexChanged += typeChanged;

            if (!knownISCSI)
            {
                CreateLine(ref m_ipPanel, ref m_ip, ref m_ipLabel, tr("iSCSI IP address"));
                m_ip.Text = "0.0.0.0";
            }
            else
            {
                CreateLine(ref m_ipPanel, ref m_iscsiPorts, ref m_ipLabel, tr("iSCSI IP addresses"));
                m_iscsiPorts.DropDownStyle = ComboBoxStyle.DropDownList;
            }
            CreateLine(ref m_snmpPanel, ref m_snmp, ref m_snmpLabel, tr("SNMP IP address"));

            CreateLine(ref m_controllerPanel, ref m_controller, ref m_controllerLabel, tr("Management address"));
            m_controller.Text = "0.0.0.0";

            CreateLine(ref m_targetPanel, ref m_vrm, ref m_targetLabel, tr("Target system"));
            // Shares the target panel with the system row, one line below it.
            CreateLine(ref m_targetPanel, ref m_pool, ref m_poolLabel, tr("Target pool"), secondLine);

            m_vrm.DropDownStyle = ComboBoxStyle.DropDownList;
            m_pool.DropDownStyle = ComboBoxStyle.DropDownList;
            m_vrm.SelectedIndexChanged += this.m_vrmChanged;

            m_flowLayoutPanel.Controls.Add(m_ipPanel);
            m_flowLayoutPanel.Controls.Add(m_typePanel);
            m_flowLayoutPanel.Controls.Add(m_snmpPanel);
            m_flowLayoutPanel.Controls.Add(m_controllerPanel);
            m_flowLayoutPanel.Controls.Add(m_userPanel);
            m_flowLayoutPanel.Controls.Add(m_passwordPanel);

            m_flowLayoutPanel.Controls.Add(m_targetPanel);
        }


        /// <summary>
        /// m_statusPanel only sizes the status label; the label itself goes straight into the flow
        /// panel, between the field rows and the buttons.
        /// </summary>
        private void CreateButtonsPanel()
        {
            m_buttonsPanel = new System.Windows.Forms.Panel();
            m_cancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_apply = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();

            m_cancel.FlatStyle = m_apply.FlatStyle = System.Windows.Forms.FlatStyle.System;
            m_apply.Size = new System.Drawing.Size(75, 23);
            m_cancel.Size = new System.Drawing.Size(88, 23);
            m_cancel.Name = "m_button_cancel";
            m_apply.Name = "m_button_ok";
            m_apply.Text = s_ok;
            m_cancel.Text = tr("Cancel");
            m_cancel.Location = new System.Drawing.Point(313, 3);
            m_apply.Location = new System.Drawing.Point(232, 3);
            m_cancel.Click += this.cancelClicked;
            m_apply.Click += this.okClicked;

            m_buttonsPanel.Name = "m_buttonsPanel";
            m_buttonsPanel.Size = new System.Drawing.Size(410, 29);
            m_buttonsPanel.Controls.Add(m_apply);
            m_buttonsPanel.Controls.Add(m_cancel);

            CreateLine(ref m_statusPanel, ref m_statusLabel, string.Empty);
            m_statusLabel.Width = m_statusPanel.Width;
            m_flowLayoutPanel.Controls.Add(m_statusLabel);

            m_flowLayoutPanel.Controls.Add(m_buttonsPanel);
        }


        /// <summary>
        /// The flow panel and the form both auto-size with grow-and-shrink, so hiding panels in
        /// TypeDependingControlsEnabled resizes the dialog. Field rows are created before the
        /// status label and buttons, so they appear above them.
        /// </summary>
        private void InitializeComponent(bool knownIscsiDevice)
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StorageResourceAddIscsi));
            m_flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();

            m_flowLayoutPanel.AutoSize = true;
            m_flowLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;

            m_flowLayoutPanel.Controls.Add(m_buttonsPanel);
            m_flowLayoutPanel.Location = new System.Drawing.Point(7, 2);
            m_flowLayoutPanel.Margin = new System.Windows.Forms.Padding(3, 3, 12, 3);
            m_flowLayoutPanel.MaximumSize = new System.Drawing.Size(410, 800);
            m_flowLayoutPanel.MinimumSize = new System.Drawing.Size(410, 52);
            m_flowLayoutPanel.Name = "flowLayoutPanel1";
            m_flowLayoutPanel.Size = new System.Drawing.Size(410, 278);
            m_flowLayoutPanel.TabIndex = 1;

            CreateControls(resources, knownIscsiDevice);
            CreateButtonsPanel();

            this.Controls.Add(m_flowLayoutPanel);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(410, 234);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(410, 100);
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Name = "StorageResourceAddIscsi";
            this.Text = "Add iSCSI device ...";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Non-E-Series types return No_Error at once, since they are checked elsewhere. E-Series
        /// needs at least one management address and connects to the first one with the password.
        /// The port check runs on that connection, then it disconnects. A failed connect returns
        /// the device's last error as ConnectionError.
        /// </summary>
        public static StorageCheckResult CheckiSCSIParams(ref ISCSIDeviceType deviceType, string iscsiip, List<string> mgmtips
            , string password, out string errorString, out List<string> alternativeIps)
        {
            errorString = "";
            alternativeIps = new List<string>();
            TypeInfo typeInfo = TypeCollection.get(deviceType);
            if (typeInfo.TypeFamily != TypeFamily.ESeries)
            {
                // everything else do not support the typelist, but has other mechanism to check the device type
                return StorageCheckResult.No_Error;
            }

            if (mgmtips == null || mgmtips.Count < 1)
            {
                errorString = tr("A management address is missing.");
                return StorageCheckResult.Too_Less_Mgmt_IPs;
            }

            IESeriesDevice esd = new ESeriesDeviceSY();
            if (!esd.connect(mgmtips[0], password))
            {
                errorString = esd.getLastError();
                return StorageCheckResult.ConnectionError;
            }

            // deviceType and mgmtips are passed through, so the caller sees the detected type and
            // the refreshed address list.
            StorageCheckResult result = checkESeriesPorts(ref esd, iscsiip, ref deviceType, mgmtips
                            , password, out errorString, out alternativeIps);
            esd.disconnect();
            return result;
        }

        /// <summary>
        /// Reads the controller layout, submodel and multipath support, and derives the device type
        /// from them. It replaces mgmtips with one management address per supported controller,
        /// checking any new address with a test login. It then looks for the iSCSI address on each
        /// controller's iSCSI ports.
        /// </summary>
        static private StorageCheckResult checkESeriesPorts(ref IESeriesDevice esd, string iscsiip
            , ref ISCSIDeviceType type, List<string> mgmtips, string password, out string errorString
            , out List<string> alternativeIps)
        {
            errorString = "";
            alternativeIps = new List<string>();
            bool isDualController;
            bool multipathSupport;
            int submodelId;
            if (!esd.isDualControllerStorageArray(out isDualController)
                || !esd.getSubmodelId(out submodelId)
                || !esd.supportsMultipathing(out multipathSupport)
                )
            {
                errorString = esd.getLastError();
                return StorageCheckResult.ConnectionError;
            }

            ISCSIDeviceType deviceType = TypeCollection.GetESeriesISCSIDeviceType(submodelId, isDualController, multipathSupport);
            TypeInfo supportInfo = TypeCollection.get(deviceType);
            // Overwrites the caller's type through the reference, so a wrongly chosen E-Series
            // variant is corrected rather than rejected.
            if (deviceType != type)
            {
                type = deviceType;
            }

            bool IpValid = false;
            bool IpIsAlternative = false;
            uint iscsiIpInt = NetUtil.GetIpAddressInt(iscsiip);
            string origMgmtIp = mgmtips[0];
            // Cleared in place, because ESeriesInitChecker passes its own list and reads the new
            // addresses from it afterwards.
            mgmtips.Clear();
            List<IPortResult> ports = esd.getPortInformation();
            // For example, a type with dual-controller support needs two port results; fewer gives
            // ConnectionError with an empty error string.
            if (ports.Count < (supportInfo.DualControllerSupport ? 2 : 1))
            {
                return StorageCheckResult.ConnectionError;
            }
            for (int i = 0; i < (supportInfo.DualControllerSupport ? 2 : 1); ++i)
            {
                string newMgmtIp = ports[i].MgmtPort[0].Ip;
                mgmtips.Add(newMgmtIp);

                // The original address was already verified by the caller's connect; only a
                // differing address gets its own connect and disconnect.
                if (newMgmtIp != origMgmtIp)
                {
                    // connect via new ip to detect also faulty management addresses
                    IESeriesDevice newESD = new ESeriesDeviceSY();
                    bool success = newESD.connect(newMgmtIp, password);
                    newESD.disconnect();
                    if (!success)
                    {
                        errorString = newESD.getLastError();
                        return StorageCheckResult.ConnectionError;
                    }
                }

                for (int p = 0; p < ports[i].IscsiPort.Count; ++p)
                {
                    // Both sides go through GetIpAddressInt, so the match is on converted values
                    // rather than on the raw text.
                    if (NetUtil.GetIpAddressInt(ports[i].IscsiPort[p].Ip) == iscsiIpInt)
                    {
                        IpValid = true;

                        // Pairs ports by index across controllers. For example, a match on
                        // controller 0 port 2 records controller 1 port 2's address as the
                        // alternative. A match already found to be a backup port suppresses this
                        // on later controllers.
                        if (multipathSupport && !IpIsAlternative)
                        {
                            alternativeIps.Add(ports[1 - i].IscsiPort[p].Ip);
                        }

                        // A later match on the second controller overwrites this flag.
                        IpIsAlternative = ports[i].IscsiPort[p].IsBackupPort;
                        if (IpIsAlternative)
                        {
                            errorString = tr("iSCSI IP address is used internally as alternate path and cannot be used directly.");
                        }
                        break;
                    }
                }
            }

            // order mgmtips: first the port which is actually connected
            string acctuallyConnected = esd.getConnectedSlot();
            // Puts the controller actually connected first; the swap needs both addresses present.
            if (acctuallyConnected == "B" && mgmtips.Count >= 2)
            {
                string tmpMgmtip = mgmtips[0];
                mgmtips[0] = mgmtips[1];
                mgmtips[1] = tmpMgmtip;
            }


            // Checked after mgmtips was replaced and reordered, so the caller's list changes even
            // when the address is rejected.
            if (!IpValid)
            {
                errorString = tr("iSCSI IP address and management address do not belong to the same disk array. Check the entries and retry.");
                return StorageCheckResult.Unknown_Iscsi_IP;
            }

            if (IpIsAlternative)
            {
                return StorageCheckResult.Alternative_Port;
            }
            return StorageCheckResult.No_Error;
        }

        /// <summary>
        /// A known but unauthenticated device always enables OK, which then acts as Connect. An
        /// authenticated device needs a defined type, a selected target system, a selected pool
        /// unless the list is empty, and at least one port. In manual mode any selected type
        /// enables it.
        /// </summary>
        private void CheckEnableOKButton()
        {
            if (m_device != null)
            {
                if (m_device.Status != DeviceStatus.Authenticated)
                {
                    m_apply.Enabled = true;
                }
                else
                {
                    m_apply.Enabled = (DeviceType != ISCSIDeviceType.Undefined)
                        && (m_vrm.Items.Count > 0) && (m_vrm.SelectedItem != null)
                        && ((m_pool.Items.Count == 0) || (m_pool.SelectedItem != null))
                        && m_iscsiPorts.Items.Count > 0;
                }
            }
            else
            {
                m_apply.Enabled = m_type.SelectedIndex != -1;
            }

            if (m_iscsiPorts != null && m_iscsiPorts.Items.Count == 0)
            {
                m_statusLabel.Text = tr("No online iSCSI ports found");
            }
        }

        private void AddIscsiNode(IscsiNodeData nodeData, bool snmpversion2, int poolID, string systemConfigID)
        {
            IscsiUtil.SnmpSettings snmpSettings = null;
            // SNMP settings are attached only for non-E-Series types with a valid SNMP address;
            // the caller chooses the version flag.
            if (TypeCollection.get(DeviceType).TypeFamily != TypeFamily.ESeries && m_snmp.IsValid())
            {
                snmpSettings = new IscsiUtil.SnmpSettings(m_snmp.IP.ToString(), snmpversion2);
            }

            CmLog.Log(LoggingType.Debug, "Adding iSCSI node " + nodeData.IscsiDbInfo.ip + " to " + systemConfigID);

            IscsiUtil.WriteItem(nodeData, snmpSettings, poolID, systemConfigID);
        }

        /// <summary>
        /// Disables input while a background check runs, and restores it on failure. The management
        /// address is enabled only for E-Series even when enabled is true.
        /// </summary>
        private void ControlsEnabled(bool enabled)
        {
            m_password.Enabled = enabled;
            m_cancel.Enabled = enabled;
            m_apply.Enabled = enabled;
            m_type.Enabled = enabled;
            m_ip.Enabled = enabled;
            m_snmp.Enabled = enabled;
            TypeInfo info = TypeCollection.get(DeviceType);
            m_controller.Enabled = enabled && (info.TypeFamily == TypeFamily.ESeries);
            m_user.Enabled = enabled;
        }

        /// <summary>
        /// Open-E and Other nodes are written at once and the dialog closes; the two differ only in
        /// the SNMP version flag. DIP and E-Series start a checker thread with the controls
        /// disabled, and the node is written later in typeSpecificCheckFinished. Any other family
        /// reports that adding is impossible.
        /// </summary>
        private void initialTypeSpecificCheck()
        {
            TypeInfo info = TypeCollection.get(DeviceType);
            switch (info.TypeFamily)
            {
                case TypeFamily.OpenE:
                    IscsiNode iscsiNodeOE = new IscsiNode(m_ip.IP.ToString(), new List<string>(), DeviceType, "",
                        SecureStringTools.SecureString(m_password.Text, false), m_systemConfig.ID, null);
                    AddIscsiNode(iscsiNodeOE.NodeData, true, m_poolID, m_systemConfig.ID);
                    this.Close();
                    break;
                case TypeFamily.DIP:
                    ControlsEnabled(false);
                    DLAInitChecker dlaChecker = new DLAInitChecker(m_ip.IP.ToString());
                    dlaChecker.typeSpecificCheckFinished += typeSpecificCheckFinished;
                    // The checker runs off the UI thread so its network calls do not block the
                    // dialog; its event is marshalled back in typeSpecificCheckFinished.
                    System.Threading.Thread dlaThread = new System.Threading.Thread(dlaChecker.Run);
                    dlaThread.Start();
                    break;
                case TypeFamily.ESeries:
                    ControlsEnabled(false);
                    // Passes the raw text of the management and IP boxes; the password is passed
                    // as plain text rather than a secure string.
                    ESeriesInitChecker eseriesChecker = new ESeriesInitChecker(DeviceType, m_controller.Text, m_password.Text, m_ip.Text);
                    eseriesChecker.typeSpecificCheckFinished += typeSpecificCheckFinished;
                    System.Threading.Thread eseriesThread = new System.Threading.Thread(eseriesChecker.Run);
                    eseriesThread.Start();
                    break;
                case TypeFamily.Other:
                    IscsiNode iscsiNodeOther = new IscsiNode(m_ip.IP.ToString(), new List<string>(), DeviceType, "",
                        SecureStringTools.SecureString(m_password.Text, false), m_systemConfig.ID, null);
                    AddIscsiNode(iscsiNodeOther.NodeData, false, m_poolID, m_systemConfig.ID);
                    Close();
                    break;
                default:
                    string errorString = tr("iSCSI system type unknown. Adding not possible.");
                    MessageBox.Show(this, errorString, tr("Error"));
                    break;
            }
        }

        /// <summary>
        /// Covers two phases in known-device mode. While the button reads Connect or the device is
        /// unauthenticated, the credentials are applied and initial values reloaded, and the result
        /// goes straight to DeviceManager_initialValuesReceived. Otherwise every device in the
        /// selected port item is written to the chosen target system and pool, skipping those it
        /// already holds, and the errors are shown after closing.
        /// </summary>
        private void HandleDevices()
        {
            if (m_apply.Text == s_connect || m_device.Status != DeviceStatus.Authenticated)
            {
                if (m_user.Visible && m_user.Enabled)
                {
                    m_device.URL.Username = m_user.Text;
                }
                m_device.URL.Password = m_password.Text;

                DeviceManager.LoadInitialValues(new List<IDevice>() { m_device }, LoadInitialValuesMode.All, DeviceManager_initialValuesReceived);
                m_statusLabel.Text = tr("Loading initial values...");
            }
            else
            {
                StringBuilder statusText = new StringBuilder();
                // The tag is either a single port's one-element list or the combined list of the
                // "All" item.
                List<IscsiDevice> iscsiPorts = m_iscsiPorts.SelectedItem != null ? (m_iscsiPorts.SelectedItem as ComboBoxItem).Tag as List<IscsiDevice> : null;

                if (iscsiPorts != null)
                {
                    int poolID = 0;
                    string vrmID = string.Empty;
                    ISystemConfig vrmConfig = null;
                    // Any exception while reading the selection or converting the pool tag is
                    // swallowed and leaves the defaults: pool 0 and possibly a null configuration.
                    try
                    {
                        vrmID = (m_vrm.SelectedItem as ComboBoxItem).Tag.ToString();
                        vrmConfig = SystemConfigCollection.Get(vrmID);
                        if (vrmConfig != null && vrmConfig.SupportPools && (m_pool.SelectedItem is ComboBoxItem))
                        {
                            poolID = Convert.ToInt32((m_pool.SelectedItem as ComboBoxItem).Tag);
                        }
                    }
                    catch { }

                    // Emptying the list makes the loop below add nothing when the target cannot be
                    // reached.
                    if (vrmConfig == null)
                    {
                        statusText.Append("Target System can not be accessed.\r\n");
                        iscsiPorts.Clear();
                    }

                    foreach (IscsiDevice port in iscsiPorts)
                    {
                        IscsiNodeData node = port.Data;
                        // The target's storage collection is keyed by iSCSI address, so a port it
                        // already holds is reported and skipped.
                        if (vrmConfig.SCStorageCollection.GetById(node.IscsiDbInfo.ip) != null)
                        {
                            statusText.Append(string.Format(tr("This iSCSI system {0} is already used by the VRM system.\r\n"), node.IscsiDbInfo.ip));
                        }
                        else
                        {
                            switch (TypeCollection.get(DeviceType).TypeFamily)
                            {
                                case TypeFamily.OpenE:
                                    AddIscsiNode(node, true, poolID, vrmID);
                                    break;
                                case TypeFamily.ESeries:
                                case TypeFamily.DIP:
                                case TypeFamily.Other:
                                    AddIscsiNode(node, false, poolID, vrmID);
                                    break;
                                default:
                                    statusText.Append(tr("iSCSI system type unknown. Adding not possible.\r\n"));
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    statusText.Append(tr("Invalid iSCSI IP addresses list.") + "\r\n");
                }

                // Closes first, so the error box appears after the dialog is gone and has no
                // owner.
                Close();

                if (statusText.Length > 0)
                {
                    MessageBox.Show(statusText.ToString(), tr("Error"));
                }
            }
        }

        /// <summary>
        /// Known-device mode delegates to HandleDevices. Manual mode requires a usable iSCSI
        /// address, a user name for DIP and a management address for E-Series. It runs the
        /// type-specific check only if the target system does not already hold that address.
        /// </summary>
        private void okClicked(object sender, System.EventArgs e)
        {
            if (m_device != null)
            {
                HandleDevices();
                return;
            }

            if (!m_ip.IsValid() || m_ip.IP.ToString() == "0.0.0.0")
            {
                MessageBox.Show(this, tr("Invalid iSCSI IP address."), tr("Error"));
                return;
            }

            bool isValid = false;
            string errorString = "";
            string syssusername = "";
            switch (TypeCollection.get(DeviceType).TypeFamily)
            {
                case TypeFamily.DIP:
                    if (m_user.Text == "")
                    {
                        errorString = tr("Invalid user name.");
                        isValid = true;
                    }
                    else { syssusername = m_user.Text; }
                    break;
                case TypeFamily.ESeries:
                    if ((!m_controller.IsValid()) || (m_controller.IP.ToString() == "0.0.0.0"))
                    {
                        errorString = tr("Invalid management address.");
                        isValid = true;
                    }
                    break;
            }

            // isValid is set when one of the family checks above fails; the dialog then shows that
            // message and stays open.
            if (isValid)
            {
                    MessageBox.Show(this, errorString, tr("Error"));
                    return;
            }

            // Without a target system nothing happens and the dialog stays open.
            ISystemConfig vrmConfig = m_systemConfig;
            if (vrmConfig != null)
            {
                if (vrmConfig.SCStorageCollection.GetById(m_ip.IP.ToString()) == null)
                {
                    initialTypeSpecificCheck();
                }
                else
                {
                    MessageBox.Show(this, string.Format(tr("This iSCSI system {0} is already used by the VRM system."), m_ip.IP.ToString()), tr("Error"));
                }
            }
        }

        private void cancelClicked(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void typeChanged(object sender, System.EventArgs e)
        {
            TypeDependingControlsEnabled();
        }

        private void OnValueChanged(object sender, System.EventArgs e)
        {
            this.CheckEnableOKButton();
        }

        /// <summary>
        /// The item's tag is the system dictionary key. A missing or non-string tag passes null,
        /// which clears the pool list.
        /// </summary>
        private void m_vrmChanged(object sender, System.EventArgs e)
        {
            ComboBoxItem item = m_vrm.SelectedItem as ComboBoxItem;
            ISystemConfig vrmConfig = null;
            if (item != null && item.Tag != null && item.Tag is string)
            {
                vrmConfig = SystemConfigCollection.Get(item.Tag as string);
            }
            SetPools(vrmConfig);

            CheckEnableOKButton();
        }

        private void password_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Setting Handled suppresses characters that XmlStringValueController.KeyPassed
            // rejects, so they never reach the password text.
            e.Handled = !XmlStringValueController.KeyPassed(e.KeyChar);
        }

        /// <summary>
        /// Raised on the checker's thread; it marshals itself onto the UI thread with BeginInvoke
        /// before touching controls. On success it prefers the type found by the checker over the
        /// selected one, adds the user name for DIP and the management addresses for E-Series, then
        /// writes the node and closes.
        /// </summary>
        private void typeSpecificCheckFinished(IChecker sender, bool success)
        {
            // Without a window handle, for example after the dialog was closed while the check
            // ran, it returns and nothing is written.
            if (!IsHandleCreated)
            {
                return;
            }
            if (InvokeRequired)
            {
                this.BeginInvoke(new Action<IChecker, bool>(typeSpecificCheckFinished), sender, success);
                return;
            }
            // Each checker is used once, so the handler is detached before anything else.
            sender.typeSpecificCheckFinished -= typeSpecificCheckFinished;
            if (!success)
            {
                ControlsEnabled(true);
                return;
            }

            string userName = "";
            List<string> mgmtIps = new List<string>();
            ISCSIDeviceType type = DeviceType;
            DLAInitChecker dlaChecker = sender as DLAInitChecker;
            if (dlaChecker != null)
            {
                if (dlaChecker.m_deviceType != ISCSIDeviceType.Undefined)
                {
                    type = dlaChecker.m_deviceType;
                }
                userName = m_user.Text;
            }
            else
            {
                ESeriesInitChecker eseriesChecker = sender as ESeriesInitChecker;
                // Management addresses are taken only together with a defined detected type;
                // otherwise the node gets an empty list.
                if (eseriesChecker != null && eseriesChecker.m_deviceType != ISCSIDeviceType.Undefined)
                {
                    type = eseriesChecker.m_deviceType;
                    mgmtIps = eseriesChecker.m_mgmtips;
                }
            }

            IscsiNode iscsiNode = new IscsiNode(m_ip.IP.ToString(), mgmtIps, type, userName,
                SecureStringTools.SecureString(m_password.Text, false), m_systemConfig.ID, null);
            AddIscsiNode(iscsiNode.NodeData, false, m_poolID, m_systemConfig.ID);
            Close();
        }
        #endregion

        /// <summary>
        /// knownIscsiDevice is true exactly when a device is given, which builds the port combo
        /// instead of the IP box. m_device is set only after the chained constructor, so that
        /// constructor's layout pass is skipped. Every system whose database is not open is
        /// connected, so it can appear in the target list.
        /// </summary>
        public StorageResourceAddIscsi(IscsiDevice device)
            : this(null, null, -1, device != null)
        {
            m_device = device;
            foreach (ISystemConfig vrm in SystemConfigCollection.SystemDataServerDictionary.Values.Where(v => !v.IsDBOpen))
            {
                vrm.Connect();
            }
            // Expects a non-null device; it drives the rest of the known-device flow.
            CheckAuthentication();
        }

        public StorageResourceAddIscsi(ISystemConfig systemConfig, string initiatorName, int poolID, bool knownIscsiDevice = false)
        {
            InitializeComponent(knownIscsiDevice);
            this.Icon = IconManager.CmIcon;

            this.BackColor = ColorScheme.DialogBackgroundColor;

            m_systemConfig = systemConfig;
            m_initiatorName = initiatorName;
            m_poolID = poolID;

            this.Text = tr("Add iSCSI System");

            m_apply.Enabled = false;
            if (!knownIscsiDevice)
            {
                // Runs while the type list is still empty, so DeviceType reports Undefined at this
                // point. Selecting a type later re-applies the layout through typeChanged.
                TypeDependingControlsEnabled();
            }

            m_type.DropDownStyle = ComboBoxStyle.DropDownList;
            // Sorting orders the list by display name regardless of the dictionary's order.
            m_type.Sorted = true;

            foreach (KeyValuePair<ISCSIDeviceType, TypeInfo> kvp in m_storages)
            {
                m_type.Items.Add(new ComboBoxItem(kvp.Value.GuiName, kvp.Key));
            }

            this.FormBorderStyle = FormBorderStyle.FixedDialog;

            // Password edits re-evaluate the OK button, and key presses are filtered by
            // password_KeyPress.
            m_password.KeyPress += this.password_KeyPress;
            m_password.TextChanged += this.OnValueChanged;
        }
    }
}
