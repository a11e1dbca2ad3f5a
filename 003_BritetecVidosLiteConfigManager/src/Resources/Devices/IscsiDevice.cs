/*
 * Registers iSCSI storage nodes as devices in DeviceManager and groups each node under a
 * controller device found through the node's management addresses. GetAddtoDeviceManager is the
 * entry point. It reuses a node already registered at the same address, or it creates the node,
 * finds or creates its controller, adds the node to the controller's drive list and hooks up
 * status and name forwarding. LoadInitialValues on an ESeries-protocol device sends an "init" read
 * through the driver that the controller shares with its nodes. OnDriverInit applies a status,
 * name, type and port result and passes the ports to InitNodes, which registers one node per
 * non-backup iSCSI port through GetAddtoDeviceManager. LoadInitialValuesManager loads a batch of
 * devices on a thread-pool thread and raises done once each device has reported success or
 * failure.
 */
namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    using Ixdalin.StoreManagerUI;
    using Ixdalin.StoreManagerUI.Storage;
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Britetec;
    using Britetec.VidosLite.ConfigManager.DBControls;
    using Britetec.VidosLite.ConfigManager.DynLayout.ESeries;
    using Britetec.VidosLite.ConfigManager.RcppTools;
    using Britetec.VidosLite.ConfigManager.Resources.Iscsi;
    using Britetec.VidosLite.ConfigManager.Utility;

    public class IscsiDevice : Device, ISubDevice, IDeviceBase
    {
        /// <summary>
        /// Translates text under the "iSCSI" context; OnDriverInit uses it for the locked-out
        /// message.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("iSCSI", text);
        }

        /// <summary>
        /// Port used when looking up nodes and controllers by address in DeviceManager; BuildUrl
        /// writes the same number, 3260, literally into each URL.
        /// </summary>
        public const ushort DefaultPort = 3260;

        /// <summary>
        /// Addresses, credentials and type of the node. It stays null for devices built by the
        /// address-only constructors until LoadInitialValues creates it, and CreateIscsiConfig
        /// returns null while it is null.
        /// </summary>
        private IscsiNodeData m_data;
        /// <summary>
        /// Only the controller's copy of this field is used through Driver, so every node of one
        /// controller shares one driver.
        /// </summary>
        private IDriver m_driver;
        private Device m_ownerVRM;
        /// <summary>
        /// Starts out holding only this device, so a standalone controller lists itself as its own
        /// drive; the first AddSubdeviceToController call replaces the list.
        /// </summary>
        private List<IscsiDevice> m_subdevices = new List<IscsiDevice>();
        /// <summary>
        /// Position in the controller's drive list, exposed as ID; it stays 0 for a device that was
        /// never added to a controller.
        /// </summary>
        private int m_driveIndex;
        private IscsiDevice m_controller;
        private string m_serialNumber = "";
        private string m_swVersion = "";
        private IIscsiConfig m_iscsiConfig;
        private ISCSIDeviceType m_iscsiDeviceType;

        public IscsiDevice Controller
        {
            get
            {
                return m_controller;
            }
        }

        /// <summary>
        /// Returns the controller rather than this node, so callers going through the sub-device
        /// interface reach the device that owns the driver.
        /// </summary>
        public IDevice Device
        {
            get
            {
                return m_controller;
            }
        }

        public int ID
        {
            get
            {
                return m_driveIndex;
            }
        }

        public override DeviceClassType DeviceClassType
        {
            get
            {
                return DeviceClassType.Iscsi;
            }
        }

        public IscsiNodeData Data
        {
            get
            {
                return m_data;
            }
        }

        public override string SWVersion
        {
            get
            {
                return m_swVersion;
            }
            set
            {
                m_swVersion = value;
            }
        }

        /// <summary>
        /// Creates the driver on the controller the first time any node asks for it, using this
        /// node's iSCSI type. If a driver exists but is not authenticated, its URL is refreshed
        /// from the controller, so a retry uses changed addresses or credentials; an authenticated
        /// driver is left alone.
        /// </summary>
        public IDriver Driver
        {
            get
            {
                if (this.Controller.m_driver == null)
                {
                    this.Controller.m_driver = new Driver(this.Controller.URL, m_iscsiDeviceType);
                }
                else if (this.Controller.m_driver.DeviceStatus != DeviceStatus.Authenticated)
                {
                    this.Controller.m_driver.UpdateURL(this.Controller.URL);
                }
                return this.Controller.m_driver;
            }
        }

        /// <summary>
        /// Caches the config built from m_data, and UpdateIscsiInfo clears the cache. A null result
        /// is not kept, so CreateIscsiConfig runs again on every read while it returns null.
        /// </summary>
        public IIscsiConfig IscsiConfig
        {
            get
            {
                if (m_iscsiConfig == null)
                {
                    m_iscsiConfig = CreateIscsiConfig();
                }
                return m_iscsiConfig;
            }
        }

        public List<IscsiDevice> Drives
        {
            get
            {
                return m_subdevices;
            }
        }

        public override string SerialNumber
        {
            get
            {
                return m_serialNumber;
            }
            set
            {
                m_serialNumber = value;
            }
        }

        public Device OwnerVRM
        {
            get
            {
                return m_ownerVRM;
            }
            set
            {
                // Detaching from the old owner first keeps a replaced owner from still forwarding
                // its changes here.
                if (null != m_ownerVRM)
                {
                    m_ownerVRM.propertiesChanged -= IscsiDevice_propertiesChanged;
                }
                m_ownerVRM = value;
                if (null != m_ownerVRM)
                {
                    // Copies status and ZombieTTL at once so the node matches its new owner before
                    // the owner's next change arrives.
                    Status = m_ownerVRM.Status;
                    ZombieTTL = m_ownerVRM.ZombieTTL;

                    m_ownerVRM.propertiesChanged += IscsiDevice_propertiesChanged;
                }
            }
        }

        public override int ZombieTTL
        {
            get
            {
                // Owner first, then the controller when this node is not its own controller, then
                // the base value. The setter writes only the base value, so a node with a
                // controller keeps reporting the controller's value after being set.
                return null != OwnerVRM ? OwnerVRM.ZombieTTL : null != Controller && this != Controller ? Controller.ZombieTTL : base.ZombieTTL;
            }
            set
            {
                base.ZombieTTL = value;
            }
        }

        public bool VirtualLine { get; set; }

        public ISCSIDeviceType IscsiDeviceType
        {
            get
            {
                return m_iscsiDeviceType;
            }
        }

        public IscsiDevice(DeviceType type, ISCSIDeviceType iscsiDeviceType, string mgmtAddress, Url url) :
            base(type, mgmtAddress, url)
        {
            IconSet = IconIndexSet.iSCSI;
            m_progID = "";
            m_controller = this;
            // Replaces the type given to the base constructor with the type mapped from
            // iscsiDeviceType, and the type info is derived from that mapped type.
            m_type = TypeCollection.get(iscsiDeviceType).Devicetype;
            m_typeInfo = DeviceTypes.GetDeviceTypeInfo(m_type);
            m_iscsiDeviceType = iscsiDeviceType;

            m_subdevices.Add(this);
        }

        public IscsiDevice(DeviceType type, string mgmtAddress, Url url) : this(type, ISCSIDeviceType.Undefined, mgmtAddress, url)
        {
        }

        /// <summary>
        /// The URL comes from info.ip, while the management address is the first management address
        /// in info, or info.ip when there is none.
        /// </summary>
        public IscsiDevice(IscsiDbInfo info) : this(DeviceType.Iscsi, info.deviceType, info.MgmtAddress, BuildUrl(info.ip, info))
        {
            m_data = new IscsiNodeData(info);
        }

        /// <summary>
        /// When the list still holds only this device (the state the constructor leaves), it is
        /// replaced by an empty one so the controller stops counting itself. Example: a new
        /// controller's list [C] becomes [N1] with N1 at index 0, and adding N2 gives [N1, N2] with
        /// N2 at index 1.
        /// </summary>
        private void AddSubdeviceToController(IscsiDevice device)
        {
            if (m_subdevices.Count == 1 && this == m_subdevices[0])
            {
                m_subdevices = new List<IscsiDevice>();
            }
            m_subdevices.Add(device);
            device.m_controller = this;
            device.m_driveIndex = m_subdevices.Count - 1;
        }

        /// <summary>
        /// Takes the name from the owner or controller only when Name is among the changed
        /// properties, then re-raises every changed property on this node.
        /// </summary>
        private void IscsiDevice_propertiesChanged(IDeviceBase source, DBProperty[] properties)
        {
            if (properties.Contains(DBProperty.Name))
            {
                Name = source.Name;
            }
            SendPropertyChangedEvent(properties);
        }

        public void UpdateIscsiInfo(IscsiDbInfo info)
        {
            m_data = new IscsiNodeData(info);
            // Dropping the cached config makes the next IscsiConfig read build one from the new
            // data.
            m_iscsiConfig = null;
        }

        /// <summary>
        /// When no sub-device exists under id, the current camera map is copied, the new target is
        /// added and the whole map goes to UpdateCameras. An existing entry that is not an
        /// IscsiTarget comes back as null.
        /// </summary>
        public IscsiTarget AddGetTarget(int id)
        {
            if (!TryGetCamera(id, out ISubDevice camera))
            {
                var list = new SortedList<int, ISubDevice>(m_cameras);
                list[id] = camera = new IscsiTarget(this, id);
                UpdateCameras(list);
            }
            return camera as IscsiTarget;
        }

        private static Url BuildUrl(string ip, IscsiDbInfo info)
        {
            var url = new Url(string.Format("iscsi://{0}:3260", ip))
            {
                Username = info.user,
                SecurePassword = info.securePassword,
            };
            return url;
        }

        public override void Dispose()
        {
            if (null != m_driver)
            {
                m_driver.Dispose();
            }
            m_driver = null;
            base.Dispose();
        }

        public override string GetHwSwKey()
        {
            return TypeCollection.getByGuiName(TypeInfo.Name);
        }

        /// <summary>
        /// A node already registered at info.ip always gets the new user name, gets the password
        /// only when it differs, and has its data refreshed. Its controller and event wiring are
        /// not redone.
        /// </summary>
        public static IscsiDevice GetAddtoDeviceManager(IscsiDbInfo info)
        {
            var iscsi = DeviceManager.GetDeviceByIpAddress(info.ip, DefaultPort, 0, 0) as IscsiDevice;
            if (null != iscsi)
            {
                iscsi.URL.Username = info.user;
                if (!SecureStringTools.IsEqual(iscsi.URL.SecurePassword, info.securePassword))
                {
                    iscsi.URL.SecurePassword = info.securePassword;
                }

                iscsi.UpdateIscsiInfo(info);
                return iscsi;
            }

            IscsiDevice controller = null;
            lock (DeviceManager.SynchronizingObject)
            {
                // The first management address with a registered IscsiDevice supplies the
                // controller, and that controller takes the node's credentials. With no management
                // addresses, controller stays null and the node stays its own controller.
                if (info.mgmtips != null && info.mgmtips.Count > 0)
                {
                    foreach (var mgmtips in info.mgmtips)
                    {
                        controller = DeviceManager.GetDeviceByIpAddress(mgmtips, DefaultPort, 0, 0) as IscsiDevice;
                        if (null != controller)
                        {
                            controller.URL.Username = info.user;
                            controller.URL.SecurePassword = info.securePassword;
                            break;
                        }
                    }

                    if (controller == null)
                    {
                        // No controller was found, so one is created at the first management
                        // address with an empty management address and registered.
                        controller = new IscsiDevice(DeviceType.Iscsi, info.deviceType, string.Empty, BuildUrl(info.mgmtips[0], info));
                        DeviceManager.Add(controller);
                    }
                }

                iscsi = new IscsiDevice(info);

                DeviceManager.Add(iscsi);

                if (null != controller)
                {
                    controller.AddSubdeviceToController(iscsi);
                }


                // RcpPlus nodes take as owner a storage-manager-family or storage-service device
                // at the same IP. ISCSI-platform nodes follow their controller's changes. Every
                // other node is marked authenticated at once.
                if (iscsi.TypeInfo.Protocol == DTProtocol.RcpPlus)
                {
                    var vrms = DeviceManager.GetDeviceListByIpAddress(info.ip).Where(d => d.IsStorageManagerFamily || d.TypeInfo.BaseType == DeviceType.PureStorageService);
                    if (0 < vrms.Count())
                    {
                        iscsi.OwnerVRM = vrms.First() as Device;
                    }
                    else
                    {
                        /** wait for the subsequent vrm discovery to set this device's parent VRM */
                        NetworkScanRcpPlusDevices.NetworkScanDoneEvent handler = null;
                        // The handler removes itself on the first scan-done event whether or not
                        // it finds a match, so the node stays without an owner when that scan has
                        // no matching device.
                        handler = dev =>
                        {
                            NetworkScanRcpPlusDevices.networkScanDone -= handler;
                            vrms = dev.Where(d => d.URL.IpAddress == info.ip && (d.IsStorageManagerFamily || d.TypeInfo.BaseType == DeviceType.PureStorageService));
                            if (0 < vrms.Count())
                            {
                                iscsi.OwnerVRM = vrms.First() as Device;
                            }
                        };
                        NetworkScanRcpPlusDevices.networkScanDone += handler;
                    }
                }
                else if (iscsi.TypeInfo.Platform == DTPlatform.ISCSI)
                {
                    if (null != controller)
                    {
                        // Without a controller the node gets no forwarded name or property
                        // changes.
                        controller.propertiesChanged += iscsi.IscsiDevice_propertiesChanged;
                    }
                }
                else
                {
                    iscsi.Status = DeviceStatus.Authenticated;
                }

                return iscsi;
            }
        }

        /// <summary>
        /// The type family picks the config class. DIP gets the IP, user, password and type,
        /// ESeries gets the IP, management addresses, password and this node, and any other family
        /// gets null.
        /// </summary>
        public IIscsiConfig CreateIscsiConfig()
        {
            if (m_data == null)
            {
                return null;
            }
            var type = m_data.IscsiDbInfo.deviceType;
            var family = TypeCollection.get(m_data.IscsiDbInfo.deviceType).TypeFamily;
            IIscsiConfig result = null;
            if (family == TypeFamily.DIP)
            {
                result = new MSS2008Config(this.m_data.IscsiDbInfo.ip, this.m_data.IscsiDbInfo.user, this.m_data.IscsiDbInfo.securePassword, type);
            }
            else if (family == TypeFamily.ESeries)
            {
                result = new ESeriesConfig(this.m_data.IscsiDbInfo.ip, this.m_data.IscsiDbInfo.mgmtips, this.m_data.IscsiDbInfo.securePassword, this);
            }

            return result;
        }

        public override void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, System.ComponentModel.ISynchronizeInvoke sync = null)
        {
            // Marked Loading before any branch so observers see a load in progress even when the
            // answer comes back synchronously.
            m_initialValuesState = InitialValuesState.Loading;

            if (m_data == null)
            {
                // Devices made without database info get node data from their URL address and
                // type, with no management addresses.
                m_data = new IscsiNodeData(new IscsiDbInfo(URL.IpAddress, TypeCollection.get(Type).IscsiDeviceType, new List<string>()));
            }

            if (TypeInfo.Protocol == DTProtocol.ESeries)
            {
                // Sends an "init" read through the shared driver; the answer arrives in
                // OnOwnValueResponse.
                var options = new ValueOptions(OnOwnValueResponse)
                {
                    IsReadOperation = true,
                    CommandID = "init",
                    Device = this,
                    ProtocolManagerTag = new ESeriesProtocolManager.ValueOptionTag(null),
                };

                if (null != Driver)
                {
                    Driver.Execute(options);
                }

            }
            else if (TypeInfo.Protocol == DTProtocol.RcpPlus)
            {
                // Completes at once with the URL's ID as the name and no port list, so InitNodes
                // registers no nodes on this path.
                OnDriverInit(DeviceStatus.Authenticated, Type, URL.ID, null, false);
            }
            else
            {
                Status = DeviceStatus.Authenticated;
                m_initialValuesState = InitialValuesState.Complete;
                SendInitialValuesReceivedEvent(null);
            }
        }

        public override bool GetProtocolAndPort(ref string protocol, ref ushort port)
        {
            // Always reports https with the port from the Url.Ports table and returns true.
            port = Url.Ports["https"];
            protocol = "https";
            return true;
        }

        private void OnOwnValueResponse(string id, object val, ValueOptions vo)
        {
            // Only a failed response sets the state and raises the received event here; a
            // successful one just copies the driver's status.
            if (vo.Error)
            {
                m_initialValuesState = InitialValuesState.LoadFailed;
                SendInitialValuesReceivedEvent(null);
            }

            this.Status = Driver.DeviceStatus;
        }

        protected override void OnUrlChanged(DBProperty name, object oldVal, object newVal)
        {
            base.OnUrlChanged(name, oldVal, newVal);

            // Only a device that created its own driver, normally a controller, pushes the new URL
            // to it.
            if (null != m_driver)
            {
                m_driver.UpdateURL(m_url);
            }
        }

        public void OnDriverInit(DeviceStatus status, DeviceType type, string name, List<Components.NetApp.IPortResult> ports, bool locked)
        {
            // Any status other than Authenticated marks the load as failed. The name is kept when
            // the new one is empty, and the type is kept when the new one is 0.
            m_initialValuesState = status == DeviceStatus.Authenticated ? InitialValuesState.Complete : InitialValuesState.LoadFailed;
            if (!string.IsNullOrEmpty(name))
            {
                Name = name;
            }
            if (type != 0)
            {
                Type = type;
            }
            Status = status;
            EncryptionPassed();
            InitNodes(ports);
            // Sets the locked-out message, or clears it with null when the array is not locked.
            SetMessage(MessageType.ErrorLocked, locked ? string.Format(tr("The storage array {0} is currently in a locked out mode."), URL.ID) : null);
            // Raised last, so listeners see the nodes that InitNodes has already registered.
            SendInitialValuesReceivedEvent(null);
        }

        /// <summary>
        /// Entry 0 is controller A and entry 1 is controller B; any further entries are ignored. At
        /// most one management address is taken from each side: the first port with link status 1
        /// and a usable IPv4 address.
        /// </summary>
        private void InitNodes(List<Components.NetApp.IPortResult> controllerPorts)
        {
            if (controllerPorts == null || controllerPorts.Count == 0)
            {
                return;
            }

            var controlerA = controllerPorts[0];
            Components.NetApp.IPortResult controlerB = controllerPorts.Count > 1 ? controllerPorts[1] : null;

            var node_ips = new List<string>();
            foreach (var port in controlerA.MgmtPort)
            {
                var info = new PortInfo();

                if (port.Ipv4Enabled && port.Ip != "0.0.0.0")
                {
                    info.IPv4 = port.Ip;
                }
                if (port.Ipv6Enabled && port.Ipv6LocalAddress != "::")
                {
                    info.IPv6 = port.Ipv6LocalAddress;
                }

                if (node_ips.Count == 0 && port.LinkStatus == 1 && info.IPv4 != null)
                {
                    node_ips.Add(port.Ip);
                }
            }
            if (controlerB != null)
            {
                foreach (var port in controlerB.MgmtPort)
                {
                    var info = new PortInfo();

                    if (port.Ipv4Enabled && port.Ip != "0.0.0.0")
                    {
                        info.IPv4 = port.Ip;
                    }
                    if (port.Ipv6Enabled && port.Ipv6LocalAddress != "::")
                    {
                        info.IPv6 = port.Ipv6LocalAddress;
                    }

                    // Requiring exactly one earlier address means B contributes nothing when A
                    // found none; in that case the nodes get no management addresses.
                    if (node_ips.Count == 1 && port.LinkStatus == 1 && info.IPv4 != null)
                    {
                        node_ips.Add(port.Ip);
                    }
                }
            }


            var data = TypeCollection.get(Type);
            var iscsiDeviceType = data.IscsiDeviceType;
            var availableIscsiIps = new List<string>();

            // When A and B report different iSCSI port counts, no nodes are registered at all.
            if (controlerB != null && controlerA.IscsiPort.Count != controlerB.IscsiPort.Count)
            {
                return;
            }
            var multiPathSupport = data.MultipathSupport;
            // Each non-backup port becomes a node that carries the collected management addresses
            // and this device's credentials, so GetAddtoDeviceManager looks for the node's
            // controller among devices registered at those addresses.
            for (var i = 0; i < controlerA.IscsiPort.Count; i++)
            {
                // SW wants to treat active passive as different devices
                if (!controlerA.IscsiPort[i].IsBackupPort)
                {
                    var iscsiDevice = GetAddtoDeviceManager(new IscsiDbInfo(controlerA.IscsiPort[i].Ip, iscsiDeviceType, node_ips, URL.Username, URL.SecurePassword));
                }
            }
            if (controlerB != null)
            {
                for (var i = 0; i < controlerB.IscsiPort.Count; i++)
                {
                    // SW wants to treat active passive as different devices
                    if (!controlerB.IscsiPort[i].IsBackupPort)
                    {
                        var iscsiDevice = GetAddtoDeviceManager(new IscsiDbInfo(controlerB.IscsiPort[i].Ip, iscsiDeviceType, node_ips, URL.Username, URL.SecurePassword));
                    }
                }
            }
        }

        public struct PortInfo
        {
            public string IPv4;
            public string IPv6;
        }
    }

    /// <summary>
    /// A node's address, management addresses, credentials and iSCSI type. MgmtAddress falls back
    /// to ip when the management address list is empty.
    /// </summary>
    public struct IscsiDbInfo
    {
        public string MgmtAddress
        {
            get
            {
                return mgmtips.Count > 0 ? mgmtips[0] : ip;
            }
        }

        public string ip;
        public string user;
        public System.Security.SecureString securePassword;
        public List<string> mgmtips;
        public ISCSIDeviceType deviceType;

        /// <summary>
        /// A null password becomes an empty SecureString, and the management list is copied, so
        /// callers such as InitNodes can pass the same list to many nodes without sharing it.
        /// </summary>
        public IscsiDbInfo(string ip, ISCSIDeviceType deviceType, List<string> mgmtips, string user = "", System.Security.SecureString password = null)
        {
            this.ip = ip;
            this.deviceType = deviceType;
            this.user = user;
            this.securePassword = password == null ? new System.Security.SecureString() : password;
            this.mgmtips = mgmtips == null ? new List<string>() : mgmtips.ToList();
        }
    }

    public class IscsiNodeData
    {
        private IscsiDbInfo m_iscsiDbInfo;
        public bool FromDevice;
        public IscsiDbInfo IscsiDbInfo
        {
            get
            {
                return m_iscsiDbInfo;
            }
        }
        /// <summary>
        /// The info is a struct held by value, so this changes only this object's copy. The method
        /// returns true only when the type actually changed.
        /// </summary>
        public bool SetIscsiType(ISCSIDeviceType deviceType)
        {
            if (m_iscsiDbInfo.deviceType != deviceType)
            {
                m_iscsiDbInfo.deviceType = deviceType;
                return true;
            }
            return false;
        }

        private static string tr(string text)
        {
            return Translator.Translate("CustomDeviceNode", text);
        }

        public IscsiNodeData(string ip, ISCSIDeviceType deviceType, List<string> mgmtips, string user = "", System.Security.SecureString password = null)
        {
            m_iscsiDbInfo = new IscsiDbInfo(ip, deviceType, mgmtips, user, password);
        }

        public IscsiNodeData(IscsiDbInfo info)
        {
            m_iscsiDbInfo = info;
        }
    }

    /// <summary>
    /// Loads initial values for a batch of devices and raises done once, with true only when every
    /// device reported success.
    /// </summary>
    public class LoadInitialValuesManager
    {
        private List<IDevice> m_devices = new List<IDevice>();
        private LoadInitialValuesMode m_mode;
        private int m_receivedCount;
        private int m_errorCount;
        /// <summary>
        /// 0 until done is raised, then 1; Interlocked.Exchange on it lets only one thread raise
        /// done.
        /// </summary>
        private int m_doneSent;

        public delegate void DoneEvent(bool succeeded);
        public event DoneEvent done;

        /// <summary>
        /// Resets the counters and copies the devices on the caller's thread, then does the loading
        /// on a thread-pool thread.
        /// </summary>
        public void LoadInitialValues(IEnumerable<IDevice> devices, LoadInitialValuesMode mode)
        {
            m_devices.Clear();
            m_receivedCount = 0;
            m_errorCount = 0;
            m_doneSent = 0;

            foreach (var d in devices)
            {
                m_devices.Add(d);
            }
            m_mode = mode;

            System.Threading.ThreadPool.QueueUserWorkItem(LoadInitialValuesThreadProc, null);
        }

        private void LoadInitialValuesThreadProc(object o)
        {
            foreach (IDevice d in m_devices)
            {
                // Subscribing before the request catches devices that report synchronously.
                d.initialValuesReceived += this.device_initialValuesReceived;

                switch (m_mode)
                {
                    default:
                    case LoadInitialValuesMode.All:
                        d.LoadInitialValues(m_mode);
                        break;

                    // Only devices not loaded yet are asked, with MissingValuesOnly.
                    case LoadInitialValuesMode.NewDevicesOlny:
                        if (d.InitialValuesState == InitialValuesState.NotLoaded)
                        {
                            d.LoadInitialValues(LoadInitialValuesMode.MissingValuesOnly);
                        }
                        else
                        {
                            // Devices that are already loaded count as received without any
                            // request being made, so their later reports are not listened to.
                            d.initialValuesReceived -= this.device_initialValuesReceived;
                            System.Threading.Interlocked.Increment(ref m_receivedCount);
                        }
                        break;

                    case LoadInitialValuesMode.MissingValuesOnly:
                    case LoadInitialValuesMode.NewestValuesOnly:
                        d.LoadInitialValues(m_mode);
                        break;
                }
            }

            // Covers the case where every device was skipped; a device answering synchronously or
            // on another thread may reach the final count first, and done is raised only once.
            CheckReceived();
        }

        private void CheckReceived()
        {
            // Waits until successes plus failures equal the device count. Example: 3 devices with
            // 2 successes and 1 failure give done(false). An empty batch meets the count at once,
            // so the worker's final call raises done(true).
            if (m_receivedCount + m_errorCount != m_devices.Count || 0 != System.Threading.Interlocked.Exchange(ref m_doneSent, 1))
            {
                return;
            }
            if (m_receivedCount == m_devices.Count)
            {
                SendEventDone(true);
            }
            else
            {
                SendEventDone(false);
            }
        }

        private void SendEventDone(bool successfull)
        {
            if (null != done)
            {
                // Runs on whichever thread completed the count.
                done(successfull);
            }
        }

        private void device_initialValuesReceived(IDevice device, bool succeeded)
        {
            // Unsubscribing first means each device is counted once, even if it reports again.
            device.initialValuesReceived -= this.device_initialValuesReceived;
            if (succeeded)
            {
                System.Threading.Interlocked.Increment(ref m_receivedCount);
            }
            else
            {
                System.Threading.Interlocked.Increment(ref m_errorCount);
            }
            CheckReceived();
        }
    }
}
