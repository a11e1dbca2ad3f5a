/*
 * Lets the user give one or more selected devices either a static IPv4 range with a shared subnet
 * mask and gateway, or DHCP, and builds the per-device tasks that apply the change. Once the
 * window handle exists, the dialog reads the DHCP flag, subnet and gateway from every device, and
 * FillValues merges the answers into the controls. Edits to the address fields recalculate the end
 * of the range and revalidate, which enables or disables the accept button. On OK, OnClosing turns
 * the selection into TaskTCP, TaskUDP or TaskError objects, one per device, and hands them to a
 * progress dialog. Each task sends its request, then rediscovers the device and reports its status
 * back through that progress dialog on its UI thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using TextBox = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Callers are expected to run IsValidSelection before showing the dialog, because it rejects
    /// devices that cannot be changed and asks for credentials where authentication is invalid.
    /// </summary>
    public class DeviceNetworkSettingsDialog:NetworkSettingsDialog
    {
        /// <summary>
        /// Selects how a task applies the settings. The FIXED_TCP* and DHCP_TCP modes belong to
        /// TaskTCP, FIXED_UDP and DHCP_UDP to TaskUDP, and ERROR to TaskError. UNKNWON is only the
        /// field default, and every constructor replaces it.
        /// </summary>
        public enum TaskMode
        {
            FIXED_TCP_CMD_DEVICE_IP_ADDRESS,
            FIXED_TCP,
            FIXED_UDP,
            DHCP_TCP,
            DHCP_UDP,
            ERROR,
            UNKNWON
        }

        /// <summary>
        /// Read and write opcode pairs for the DHCP flag, subnet and gateway, plus write-only
        /// opcodes for the IP address and the combined device IP command. The dialog requests the
        /// read opcodes in OnHandleCreated, and the tasks use the write opcodes.
        /// </summary>
        private static readonly OpCode OpConfDhcpValRead = (OpCode)0x00AF0130u;
        private static readonly OpCode OpConfDhcpValWrite = (OpCode)0x00AF0131u;
        private static readonly OpCode OpConfSubnetRead = (OpCode)0x007D1030u;
        private static readonly OpCode OpConfSubnetWrite = (OpCode)0x007D1031u;
        private static readonly OpCode OpConfGatewayRead = (OpCode)0x007F1030u;
        private static readonly OpCode OpConfGatewayWrite = (OpCode)0x007F1031u;
        private static readonly OpCode OpConfIpWrite = (OpCode)0x007C1031u;
        private static readonly OpCode OpCmdDeviceIpAddressWrite = (OpCode)0xD0520C31u;
        /// <summary>
        /// Command numbers that FillValues uses to look up the values cached on each device after
        /// the reads complete.
        /// </summary>
        private const ushort CmdConfDhcpVal = 175;
        private const ushort CmdConfSubnet = 125;
        private const ushort CmdConfGateway = 127;

        // DeviceNetworkSettingsDialog
        private List<IDevice> m_devices;
        /// <summary>
        /// Set once the user edits the range end by hand. After that, CalculateToAddress stops
        /// overwriting it for the rest of the dialog's life.
        /// </summary>
        private bool m_toRangeModified = false;
        /// <summary>
        /// True while CalculateToAddress writes the range end itself, so OnToRangeModified does not
        /// count that write as a user edit.
        /// </summary>
        private bool m_ignoreChange = false;
        /// <summary>
        /// These messages are translated once, when the type is initialized, and not every time
        /// they are shown.
        /// </summary>
        internal static string unreachable = tr("Unreachable");
        internal static string notSupported = tr("Device not supported");
        static string InitialPasswordNotSet = tr("Changing network settings is not possible for all selected devices, because initial password is not set.");
        static string InvalidAuthentication = tr("Changing network settings is not possible for all selected devices, because of invalid authentication.");
        static string InvalidType = tr("Changing network settings is not possible for all selected devices.");
        static string EnterCredentialsForDevice = tr("Enter credentials for the device {0}.");
        private static readonly string s_impossibileAssigment = tr("Assigning unique IP addresses is not possible with this IP pool.");

        /// <summary>
        /// Looks up the translation under this dialog's context name, so every text in the class
        /// shares one translation scope.
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("DeviceNetworkSettingsDialog", text);
        }

        /// <summary>
        /// Base class for applying the settings to one device. The subclasses put the request into
        /// SendRequested or Start and report progress through SetStatus and SetError. SetParent
        /// must run before Start, because those methods dereference dialog and deviceNode.
        /// </summary>
        public abstract class TaskInfo
        {
            public DeviceNetworkSettingsDialog.TaskMode m_mode = DeviceNetworkSettingsDialog.TaskMode.UNKNWON;
            public string ErrorMessage;
            public string OldIP;
            public string IP;
            public string Mask;
            public string Gateway;
            protected IDevice m_device;
            protected DeviceNode deviceNode;
            protected DeviceNetworkSettingsProgressDialog dialog;
            /// <summary>
            /// Guarantees that a single final log line is written per task, for whichever of
            /// success or error comes first.
            /// </summary>
            bool m_finishedLogWritten = false;
            /// <summary>
            /// Local time as 24-hour hours, minutes, seconds and milliseconds, for example
            /// 09:05:03.042, used as a prefix on the log lines.
            /// </summary>
            protected string Timestamp
            {
                get
                {
                    DateTime dt = DateTime.Now;
                    return string.Format("{0:d2}:{1:d2}:{2:d2}.{3:d3}", dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
                }
            }

            protected TaskInfo(TaskMode mode, IDevice device)
            {
                m_device = device;
                m_mode = mode;
                // The old address is captured at construction, before any change is sent, so logs
                // and the target column can compare against it later.
                OldIP = GetOldIP(device);
            }

            private string GetOldIP(IDevice dev)
            {
                string ipAdress = dev.URL.IpAddress;
                RcpPlusValue dhcp = dev.GetDeviceValue(OpConfDhcpValRead);
                if (dhcp != null && dhcp.IsNumDescrSet(0) && (dhcp.GetByte(0) == 1))
                {
                    ipAdress += string.Format(" ({0})", DeviceNetworkSettingsDialog.tr("DHCP"));
                }
                return ipAdress;
            }

            public void SetParent(DeviceNode dn, DeviceNetworkSettingsProgressDialog dialog)
            {
                deviceNode = dn;
                this.dialog = dialog;
            }

            /// <summary>
            /// For the DHCP modes, shows the address the device actually received in the target
            /// column, because the new address is not known in advance.
            /// </summary>
            protected void SetTargetIP()
            {
                // If the progress window has no handle yet or is already closed, the update is
                // dropped instead of being marshalled.
                if (dialog.IsHandleCreated==false || dialog.IsDisposed)
                    return;
                // Discovery callbacks arrive on worker threads, so the call re-queues itself on
                // the dialog's UI thread before it touches the tree node.
                if (dialog.InvokeRequired)
                {
                    dialog.BeginInvoke(new Action(() => SetTargetIP()));
                    return;
                }
                if (m_mode == TaskMode.DHCP_TCP || m_mode == TaskMode.DHCP_UDP)
                {
                    if (OldIP.StartsWith(m_device.URL.IpAddress) == false)
                    {
                        string t = m_device.URL.IpAddress;
                        t += string.Format(" ({0})", DeviceNetworkSettingsDialog.tr("DHCP"));
                        deviceNode.SetColumnValue(TreeViewCol.IpAddressTarget, t);
                    }
                }
            }

            /// <summary>
            /// Writes the success log once on Completed, before the window check, so the log is
            /// still written if the progress window has already gone. It then forwards the status
            /// on the UI thread.
            /// </summary>
            protected void SetStatus(DeviceNode.StatusEn deviceNodeStatus)
            {
                if (deviceNodeStatus == DeviceNode.StatusEn.Completed && m_finishedLogWritten == false)
                {
                    m_finishedLogWritten = true;
                    Log(false);
                }
                if (dialog.IsHandleCreated == false || dialog.IsDisposed)
                    return;
                if (dialog.InvokeRequired)
                {
                    dialog.BeginInvoke((Action)(()=> SetStatus(deviceNodeStatus)));
                    return;
                }
                dialog.SetStatus(deviceNode, deviceNodeStatus);
            }

            /// <summary>
            /// The first error writes the final error log and sets the flag, so a later Completed
            /// status no longer logs a success line.
            /// </summary>
            protected void SetError(string error)
            {
                if (m_finishedLogWritten == false)
                {
                    m_finishedLogWritten = true;
                    Log(true);
                }
                if (dialog.IsHandleCreated == false || dialog.IsDisposed)
                    return;
                if (dialog.InvokeRequired)
                {
                    dialog.BeginInvoke((Action)(()=> SetError(error)));
                    return;
                }
                dialog.SetError(deviceNode, error);
            }

            /// <summary>
            /// With reboot set, it resets the hardware and marks the device for zombie handling
            /// before searching. It then discovers the device asynchronously with the dialog's
            /// cancellation token, and DiscoverDone handles the result.
            /// </summary>
            protected void DiscoverDevice(bool reboot)
            {
                if (reboot)
                {
                    SetStatus(DeviceNode.StatusEn.RebootingDevice);
                    m_device.ResetHardware(true);
                    m_device.ZombieTTL = 99;
                }
                SetStatus(DeviceNode.StatusEn.Discovering);
                var discover = new DeviceDiscover(m_device, dialog.CTS.Token);
                var task = discover.CreateTask(200000);
                task.ContinueWith(t => DiscoverDone(t));
            }

            /// <summary>
            /// The task counts as successful if discovery did not fault and the device either
            /// reports status as available or its XML details already show the target IP. Otherwise
            /// the device is reported as unreachable.
            /// </summary>
            protected void DiscoverDone(Task<DeviceDiscover> task)
            {
                if (task.IsFaulted == false)
                {
                    if (m_device.StatusAvailable || (m_device.XmlDeviceDetails != null && m_device.XmlDeviceDetails.IpAddressV4 == IP))
                    {
                        // For static modes, the stored system configuration is switched to the new
                        // address. DHCP modes skip this because IP holds only the text "DHCP".
                        if (m_mode != TaskMode.DHCP_TCP && m_mode != TaskMode.DHCP_UDP)
                        {
                            var s = new SCReplaceDeviceItemCollection();
                            s.ReplaceIpAddress(m_device, IP, false, null);
                        }
                        SetStatus(DeviceNode.StatusEn.Completed);
                        SetTargetIP();
                        return;
                    }
                }
                SetError(DeviceNetworkSettingsDialog.unreachable);
            }

            /// <summary>
            /// Subclasses send the actual change request here. The base version sends nothing.
            /// </summary>
            protected virtual void SendRequested()
            {
            }

            /// <summary>
            /// Logs the intended change, marks the node as Applying and sends the request.
            /// Completion is driven later by responses or by discovery.
            /// </summary>
            public virtual void Start()
            {
                Util.Logger.LogInfo(Timestamp + "  Change network settings for device with MAC " + m_device.MacAddress + ". Old IP address: " + OldIP + " new IP address: " + IP);
                SetStatus(DeviceNode.StatusEn.Applying);
                SendRequested();
            }

            /// <summary>
            /// Builds the final log line, which is an error or a success line and gets ErrorMessage
            /// appended when one is set.
            /// </summary>
            protected void Log(bool isError)
            {
                var logType = isError ? LoggingType.Error : LoggingType.Info;
                string msgPrefix;
                if (isError)
                    msgPrefix = "Error change network settings";
                else
                    msgPrefix = "Network settings successfully changed";

                string msgAppendix = "";
                if (!string.IsNullOrEmpty(ErrorMessage))
                    msgAppendix = ". " + ErrorMessage;
            
                Util.Logger.Log(logType, Timestamp + "  " + msgPrefix + " for device with MAC " + m_device.MacAddress + ". Old IP address: " + OldIP + " new IP address: " + IP + msgAppendix);
            }

            /// <summary>
            /// Logs one protocol step, such as a send or a single response, with the device's MAC
            /// and its old and new addresses.
            /// </summary>
            protected void LogRcpp(string msgPrefix, bool error=false)
            {
                var logType = error ? LoggingType.Error : LoggingType.Info;
            
                Util.Logger.Log(logType, Timestamp + "  " + msgPrefix + " for device with MAC " + m_device.MacAddress + ". Old IP address: " + OldIP + " new IP address: " + IP);
            }
        }

        /// <summary>
        /// Placeholder task for a device that cannot be changed. Starting it only logs the stored
        /// message and shows it on the device's node, without contacting the device.
        /// </summary>
        public class TaskError : TaskInfo
        {
            public TaskError(IDevice device, string message):
                base(TaskMode.ERROR, device)
            {
                ErrorMessage = message;
            }

            public override void Start()
            {
                Log(true);
                dialog.SetError(deviceNode, ErrorMessage);
            }
        }

        /// <summary>
        /// Applies the settings over an authenticated connection by writing values. It counts the
        /// pending write responses in toBeSaved and reboots and rediscovers the device once all of
        /// them have succeeded.
        /// </summary>
        public class TaskTCP : TaskInfo
        {
            /// <summary>
            /// The write path uses toBeSaved to track how many responses are still outstanding.
            /// </summary>
            protected bool m_netDynamic;
            protected int toBeSaved = 1;
            /// <summary>
            /// Once a write has failed, later successful responses can no longer trigger
            /// OnAllSaved.
            /// </summary>
            private bool m_writeFailed = false;

            /// <summary>
            /// DHCP variant. IP holds the text "DHCP" for the logs, and no mask or gateway is sent.
            /// </summary>
            public TaskTCP(IDevice device) :
                base(TaskMode.DHCP_TCP, device)
            {
                IP = "DHCP";
            }

            /// <summary>
            /// Static variant that sends address, mask and gateway together in one
            /// DEVICE_IP_ADDRESS command. Save chooses it when RcpDeviceIpCmdAvailable is true.
            /// </summary>
            public TaskTCP(IDevice device, string ip, string mask, string gw) :
                base(TaskMode.FIXED_TCP_CMD_DEVICE_IP_ADDRESS, device)
            {
                IP = ip;
                Mask = mask;
                Gateway = gw;
            }

            // This is for devices capable of receiving DEVICE_IP_ADDRESS command but still being not capable of receiving proper ip settings
            // e.g. legacy software devices.
            public TaskTCP(IDevice device, string ip, string mask, string gw, bool netDynamic) :
                base(TaskMode.FIXED_TCP, device)
            {
                IP = ip;
                Mask = mask;
                Gateway = gw;
            }
            /// <summary>
            /// The number of responses expected must match the number of writes sent. DHCP and the
            /// combined command need one response each, while FIXED_TCP needs three.
            /// </summary>
            protected override void SendRequested()
            {
                if (m_mode == TaskMode.DHCP_TCP)
                {
                    toBeSaved = 1;
                    LogRcpp("Send CONF_DHCP_VAL");
                    m_device.WriteDeviceValue(OpConfDhcpValWrite, (ushort)0, (object)1, GetValueOptions());
                }
                else if (m_mode == TaskMode.FIXED_TCP_CMD_DEVICE_IP_ADDRESS)
                {
                    toBeSaved = 1;
                    // Builds the command structure in a 152-byte buffer, sets version 3 and
                    // selects address, subnet and gateway, so a single write carries all three
                    // values.
                    RcppDeviceIpAddress dia = new RcppDeviceIpAddress(new byte[152]);
                    dia.Version = 3;
                    dia.Selector = RcppDeviceIpAddressSelectorEn.IPV4_ADDR_SUBNET_AND_GATEWAY;
                    dia.Ipv4Address = IP;
                    dia.Ipv4SubnetMask = Mask;
                    dia.Ipv4Gateway = Gateway;

                    LogRcpp("Send DEVICE_IP_ADDRESS");
                    m_device.WriteDeviceValue(OpCmdDeviceIpAddressWrite, (ushort)0, (object)dia.ValueArray, GetValueOptions());
                }
                else if (m_mode == TaskMode.FIXED_TCP)
                {
                    // The three separate writes are subnet, gateway and IP, so the counter starts
                    // at 3. Each write's response decrements it.
                    toBeSaved = 3;
                    LogRcpp("Send SubnetStr, GatewayIpStr, IpStr");
                    m_device.WriteDeviceValue(OpConfSubnetWrite, (ushort)0, (object)Mask, GetValueOptions());
                    m_device.WriteDeviceValue(OpConfGatewayWrite, (ushort)0, (object)Gateway, GetValueOptions());
                    m_device.WriteDeviceValue(OpConfIpWrite, (ushort)0, (object)IP, GetValueOptions());
                }
            }

            /// <summary>
            /// A new options object per write routes every response to OnReponse.
            /// </summary>
            protected ValueOptions GetValueOptions()
            {
                return new ValueOptions(OnReponse, null);
            }

            /// <summary>
            /// Counts down one response for each call. For example, in FIXED_TCP three successful
            /// responses take toBeSaved from 3 to 0, and only then does OnAllSaved reboot and
            /// rediscover the device. The first error records m_writeFailed and reports a
            /// translated device error string instead.
            /// </summary>
            protected void OnReponse(string id, object val, ValueOptions vo)
            {
                OpCode rspCode = RcpPlusValue.GetOpCode(id);
                toBeSaved--;
                bool isError = vo.Error;
                // Special treatment: dome and PTZ firmware workaround.
                //
                // rcp command to set ip address and network parameter are acknowledged with an error status 'E_PWD_SET'
                // There is no need to update the local password cache, this status is desired.
                if (id == "rcpp:0B3F0031n0" || id == "rcpp:0CBE0831n0")
                {
                    isError = false;
                }
                if (isError)
                {
                    m_writeFailed = true;
                    LogRcpp("Error write '" + id + "'", isError);
                    // The error text is derived from the response status and the opcode that the
                    // response id maps to.
                    SetError(RcppDevice.GetErrorString(vo.Status, (UInt32)rspCode));
                }
                else
                {
                    LogRcpp("Written '" + id + "'");
                    if (toBeSaved == 0 && !m_writeFailed)
                        OnAllSaved();
                }
            }

            /// <summary>
            /// The default completion reboots the device so that the written settings take effect,
            /// then waits for it to reappear through discovery.
            /// </summary>
            protected virtual void OnAllSaved()
            {
                DiscoverDevice(true);
            }
        }

        /// <summary>
        /// Applies the settings to a device that is not authenticated. Static addresses go to the
        /// device's MAC, and DHCP uses a broadcast command. Responses are not counted, so success
        /// is judged only by the discovery that follows.
        /// </summary>
        public class TaskUDP : TaskInfo
        {
            public TaskUDP(IDevice device) :
                base(TaskMode.DHCP_UDP, device)
            {
                IP = "DHCP";
            }

            public TaskUDP(IDevice device, string ip, string mask, string gw) :
                base(TaskMode.FIXED_UDP, device)
            {
                IP = ip;
                Mask = mask;
                Gateway = gw;
            }

            /// <summary>
            /// IPAddress.Parse throws on malformed text, so the fixed path relies on the dialog's
            /// validation having accepted IP, Mask and Gateway.
            /// </summary>
            protected override void SendRequested()
            {
                if (m_mode == TaskMode.FIXED_UDP)
                {
                    NetworkScanner.setIpAddress(NetUtil.GetByteArrMacAddress(m_device.MacAddress), IPAddress.Parse(IP),
                        IPAddress.Parse(Mask), IPAddress.Parse(Gateway));

                    // The system configuration is updated right after the send, without waiting
                    // for discovery to confirm the new address.
                    var s = new SCReplaceDeviceItemCollection();
                    s.ReplaceIpAddress(m_device, IP, false, null);
                }
                else
                {
                    // The DHCP request is a four-byte broadcast payload sent through the device's
                    // RCP class.
                    byte[] cmd = new byte[4];
                    cmd[3] = 1;
                    m_device.RcppDeviceClass.SendBroadcastRcpPlusCommand(1, cmd);
                }
            }

            /// <summary>
            /// Devices without an RCP device class cannot receive either message, so they fail at
            /// once as not supported. Otherwise the request is sent and discovery starts without a
            /// reboot.
            /// </summary>
            public override void Start()
            {
                if (m_device.RcppDeviceClass == null)
                {
                    dialog.SetError(deviceNode, notSupported);
                    return;
                }
                SetStatus(DeviceNode.StatusEn.Applying);
                SendRequested();
                DiscoverDevice(false);
            }
        }

        /// <summary>
        /// Null entries are dropped. If no devices are left, the constructor returns before wiring
        /// events or filling controls, and the dialog stays inert.
        /// </summary>
        public DeviceNetworkSettingsDialog(ArrayList devices) :
            base(devices.Count)
        {
            m_devices = new List<IDevice>();
            foreach (IDevice dev in devices)
            {
                if (dev != null)
                    m_devices.Add(dev);
            }

            if (m_devices.Count == 0)
                return;

            if (m_devices.Count == 1)
            {
                this.Title = tr("Assign Unique IP Address");
            }
            // Closing starts the progress dialog, and HandleCreated starts the value reads.
            this.Closing += OnClosing;
            this.HandleCreated += OnHandleCreated;
            // DHCP can only be chosen when RcppUtil reports support for the selection.
            m_checkBoxDHCP.Enabled = RcppUtil.SupportDHCP(m_devices);
            m_unitsCount = m_devices.Count;
            // The first fill uses values already cached on the devices. Live reads arrive later
            // through OnHandleCreated.
            FillValues(null, null, null);

            UpdateLayout();
            SetHeaderMessage(null);

            if (m_devices.Count == 1)
            {
                // With one device, the start field is prefilled with its current address. The
                // text-change handlers are wired only afterwards, so this assignment does not
                // trigger them, and CalculateToAddress is called explicitly at the end instead.
                m_unitIpAddress.Text = m_devices[0].URL.IpAddress;
            }

            Validate(null, null);

            this.m_gatewayIpAddress.TextChanged += CalculateToAddress;
            this.m_subnetMask.TextChanged += CalculateToAddress;
            this.m_unitIpAddress.TextChanged += CalculateToAddress;
            this.m_unitIpAddressTo.TextChanged += OnToRangeModified;
            CalculateToAddress(null, null);
        }

        /// <summary>
        /// The reads are started only once the handle exists, because each response calls
        /// FillValues, which marshals with BeginInvoke, and that needs a window handle.
        /// </summary>
        private void OnHandleCreated(object sender, EventArgs e)
        {
            foreach (IDevice dev in m_devices)
            {
                dev.ReadDeviceValue(OpConfDhcpValRead, (ushort)0, GetValueOptions());
                dev.ReadDeviceValue(OpConfSubnetRead, (ushort)0, GetValueOptions());
                dev.ReadDeviceValue(OpConfGatewayRead, (ushort)0, GetValueOptions());
            }
        }

        /// <summary>
        /// Always shows the device count line and appends any validation message on a new line
        /// below it.
        /// </summary>
        private void SetHeaderMessage(string message=null)
        {
            // Change the IP address of {0} device(s).
            this.m_labelMsg.Text = string.Format(tr("Change the IP address of {0} device(s)."), m_devices.Count);
            if (message != null)
                this.m_labelMsg.Text += $"\r\n{message}";
        }

        /// <summary>
        /// Maps each selected device to the task that will apply the settings. With DHCP checked,
        /// authenticated devices get a TCP write, other RCP devices get the UDP broadcast, and the
        /// rest get an error. Otherwise, every device is assigned the next address of the range and
        /// then sorted by state and capability.
        /// </summary>
        private  Dictionary<IDevice, TaskInfo> Save()
        {
            Dictionary<IDevice, TaskInfo> deviceTasks = new Dictionary<IDevice, TaskInfo>();
            if (m_checkBoxDHCP.Checked)
            {
                foreach (IDevice dev in m_devices)
                {
                    if (dev.Status == DeviceStatus.Authenticated)
                        deviceTasks.Add(dev, new TaskTCP(dev));
                    else if (dev is RcppDevice)
                        deviceTasks.Add(dev, new TaskUDP(dev));
                    else
                        deviceTasks.Add(dev, new TaskError(dev, DeviceNetworkSettingsDialog.notSupported));
                }
            }
            else
            {
                // The range is generated from the start address only. The typed range end is used
                // for validation and the scan range, not here.
                var map = GetDeviceIpAddressMap(NetUtil.GetIpAddressInt(m_unitIpAddress.Text));
                foreach (var item in map)
                {
                    // An address that converts to 0 is rejected per device instead of being sent.
                    if (NetUtil.GetIpAddressInt(item.Value) == 0)
                    {
                        deviceTasks.Add(item.Key, new TaskError(item.Key, tr("Invalid IP address.")));
                    }
                    else if ((item.Key.Status != DeviceStatus.Authenticated) && (string.IsNullOrEmpty(item.Key.MacAddress)))
                    {
                        deviceTasks.Add(item.Key, new TaskError(item.Key, tr("Device offline.")));
                    }
                    else
                    {
                        IDevice dev = item.Key;
                        if (dev.Status == DeviceStatus.Authenticated)
                        {
                            if (RcpDeviceIpCmdAvailable(dev))
                            {
                                // Devices that support the combined command get it. Other
                                // authenticated devices use the three separate writes of the
                                // FIXED_TCP mode.
                                deviceTasks.Add(item.Key, new TaskTCP(dev, item.Value, m_subnetMask.Text, m_gatewayIpAddress.Text));
                            }
                            else
                            {
                                deviceTasks.Add(item.Key, new TaskTCP(dev, item.Value, m_subnetMask.Text, m_gatewayIpAddress.Text, false));
                            }
                        }
                        else
                            deviceTasks.Add(item.Key, new TaskUDP(dev, item.Value, m_subnetMask.Text, m_gatewayIpAddress.Text));
                    }
                }
            }
            return deviceTasks;
        }

        /// <summary>
        /// Read responses for this dialog are routed to FillValues so the controls update as each
        /// value arrives.
        /// </summary>
        private ValueOptions GetValueOptions()
        {
            return new ValueOptions(this, new Device.ValueResponseEvent(FillValues), null);
        }

        /// <summary>
        /// Returns null when the device may be changed, or one of the static messages when it may
        /// not. An RCP device in forced-password mode that is already configured fails with
        /// InitialPasswordNotSet. Otherwise, an RCP device that is online, has a known type and has
        /// initial values active fails with InvalidAuthentication. The listed device class types
        /// always fail with InvalidType.
        /// </summary>
        private string GetError(IDevice device)
        {
            string error = null;
            var deviceClassType = device.DeviceClassType;
            switch (deviceClassType)
            {
                case DeviceClassType.Rcpp:
                    if (device.Capabilities.IsInForcePwdMode)
                    {
                        if (device.Unconfigured == false)
                            error = InitialPasswordNotSet;
                    }
                    else if ((device.InitialValuesState != InitialValuesState.Off) &&
                                (device.Type != DeviceType.NONE) &&
                                (device.Status == DeviceStatus.Online))
                        error = InvalidAuthentication;
                    break;
                case DeviceClassType.ISight:
                case DeviceClassType.Orion:
                case DeviceClassType.StreamServer:
                case DeviceClassType.Gen4Dome:
                case DeviceClassType.ALSeriesCamera:
                    error = InvalidType;
                    break;
            }
            return error;
        }

        // Generate ip addresses for an IP address range.
        private Dictionary<IDevice, string> GetDeviceIpAddressMap(uint startIpAddr)
        {
            uint ipAddr = startIpAddr;
            var ipMap = new Dictionary<IDevice, string>();
            foreach (IDevice dev in m_devices)
            {
                if (dev != null)
                {
                    if (((dev.Type == DeviceType.VRM1) || (dev.Type == DeviceType.VRM2) || (dev.Type == DeviceType.VRM3) || (dev.Type == DeviceType.VRM4)) &&
                        (dev.RcppDeviceClass.ClusterID == 1))
                    {
                        ipMap.Add(dev, NetUtil.GetIpAddressString(ipAddr));
                        ipAddr++;
                        var enmrtr2 = dev.ClusterGroupSettings.Items.GetEnumerator();
                        while(enmrtr2.MoveNext())
                        {
                            var csi = (ClusterGroupSettingsItem)enmrtr2.Current;
                            if (csi != null && csi.MacAddress.Length > 0)
                            {
                                var device = GetDeviceByMAC(csi.MacAddress, m_devices);
                                if (device != null && device != dev)
                                {
                                    ipMap.Add(device, NetUtil.GetIpAddressString(ipAddr));
                                    ipAddr++;
                                }
                            }
                        }
                    }
                    else if (((dev.Type == DeviceType.VRM1) || (dev.Type == DeviceType.VRM2) || (dev.Type == DeviceType.VRM3) || (dev.Type == DeviceType.VRM4)) &&
                        (dev.RcppDeviceClass.ClusterID != 1))
                    {
                        if (HasMaster(dev.MacAddress) || ipMap.ContainsKey(dev))
                            continue;

                        ipMap.Add(dev, NetUtil.GetIpAddressString(ipAddr));
                        ipAddr++;
                    }
                    // Cluster Slaves are assigned when cluster Master is processed, ignore cluster slaves here.
                    else if (ipMap.ContainsKey(dev) == false)
                    {
                        ipMap.Add(dev, NetUtil.GetIpAddressString(ipAddr));
                        ipAddr++;
                    }
                }
            }
            return ipMap;
        }

        /// <summary>
        /// Returns the first non-null device whose MAC string matches exactly, or null if none
        /// matches.
        /// </summary>
        private IDevice GetDeviceByMAC(string mac, IEnumerable<IDevice> devices)
        {
            foreach(IDevice dev in devices)
            {
                if(dev != null)
                {
                    if (dev.MacAddress == mac)
                        return dev;
                }
            }
            return null;
        }

        /// <summary>
        /// Validation runs after every relevant edit and only enables or disables the accept
        /// button.
        /// </summary>
        protected override void Validate(object sender, EventArgs e)
        {
            ((System.Windows.Forms.Button)AcceptButton).Enabled =  Valdiate();
        }

        /// <summary>
        /// Edits made by CalculateToAddress are ignored. Any other change to the range end marks it
        /// as user-owned from then on.
        /// </summary>
        protected void OnToRangeModified(object sender, EventArgs e)
        {
            if (m_ignoreChange)
                return;
            m_toRangeModified = true;
            Validate(sender, e);
        }

        protected void CalculateToAddress(object sender, EventArgs e)
        {
            m_ignoreChange = true;
            if (string.IsNullOrEmpty(this.m_unitIpAddress.Text) ||
                CheckSetControl(0, m_unitIpAddress))
            {
                this.m_unitIpAddressTo.Text = string.Empty;
            }
            else if(this.m_unitIpAddress.Text == "0.0.0.0")
            {
                // Can be only for one device, so no calculation needed.
                this.m_unitIpAddressTo.Text = "0.0.0.0";
            }
            else if(!m_toRangeModified)
            {
                uint ip = NetUtil.GetIpAddressInt(this.m_unitIpAddress.Text);
                ip += (uint)(m_unitsCount - 1);
                this.m_unitIpAddressTo.Text = NetUtil.GetIpAddressString(ip);
            }
            m_ignoreChange = false;
            Validate(sender, e);
        }

        /// <summary>
        /// Returns true on error and shows the result on the control. An empty text is accepted
        /// only when allowEmpty is set, and a disabled control is shown as default without being
        /// checked. An enabled control must pass the IPv4 content check and must not convert to 0.
        /// </summary>
        private bool CheckSetControl(int index, TextBox control, bool allowEmpty = false)
        {
            ControlStatus status = ControlStatus.Default;
            if (allowEmpty && string.IsNullOrEmpty(control.Text))
            {
                control.SetDisplayStatus(status, string.Empty);
                return false;
            }

            string msg = null;

            if (control.Enabled)
            {
                msg = ContentCheck.Check(ContentType.ipv4, control.Text, null);

                if (msg == null)
                {
                    uint value = NetUtil.GetIpAddressInt(control.Text);
                    if (value == 0)
                    {
                        status = ControlStatus.Error;
                        msg = DynTextBoxBase<WebDynTextBoxControl>.InvalidIP;
                    }
                }
                else
                    status = ControlStatus.Error;
            }
            control.SetDisplayStatus(status, msg);
            return (status == ControlStatus.Error);
        }

        /// <summary>
        /// Runs the per-field checks first, and the cross-field checks only when no field has an
        /// error. The result becomes true only if both stages produce no message.
        /// </summary>
        private bool Valdiate()
        {
            bool hashError = false;
            // With DHCP checked, the address fields may be empty. The subnet and gateway are
            // checked whenever their controls are enabled.
            hashError |= CheckSetControl(0, m_unitIpAddress, m_checkBoxDHCP.Checked);
            hashError |= CheckSetControl(1, m_unitIpAddressTo, m_checkBoxDHCP.Checked);
            hashError |= CheckSetControl(2, m_subnetMask);
            hashError |= CheckSetControl(3, m_gatewayIpAddress);

            if (hashError == false)
            {
                StringBuilder controlErrorMessage = new StringBuilder();
                uint unitIpAddress = NetUtil.GetIpAddressInt(this.m_unitIpAddress.Text);
                uint unitIpAddressTo = NetUtil.GetIpAddressInt(this.m_unitIpAddressTo.Text);
                // The range end may not lie below the start. Addresses that convert to 0 skip this
                // comparison.
                if (unitIpAddress != 0 && unitIpAddressTo != 0 && unitIpAddressTo < unitIpAddress)
                    controlErrorMessage.AppendLine("Invalid IP range");

                if (!m_checkBoxDHCP.Checked)
                {
                    uint subnetMask = NetUtil.GetIpAddressInt(m_subnetMask.Text);
                    uint gatewayIpAdress = NetUtil.GetIpAddressInt(m_gatewayIpAddress.Text);
                    if (gatewayIpAdress >= unitIpAddress && gatewayIpAdress <= unitIpAddressTo)
                    {
                        controlErrorMessage.AppendLine(tr("Gateway IP adddress overlaps with assigned range."));
                    }
                    if ((unitIpAddress & subnetMask) != (gatewayIpAdress & subnetMask) ||
                        (unitIpAddressTo & subnetMask) != (gatewayIpAdress & subnetMask))
                    {
                        controlErrorMessage.AppendLine(tr("Gateway not reachable"));
                    }
                    // These calls also refresh the display status of both fields. The collision
                    // scan runs only when the start address and the mask are valid.
                    if (!CheckSetControl(0, m_unitIpAddress) &&
                        !CheckSetControl(0, m_subnetMask))
                    {
                        string netAddress = NetUtil.GetNetworkAddress(m_unitIpAddress.Text, m_subnetMask.Text);
                        // Any known device outside the selection (compared by IP) whose IPv4
                        // address is in the same network and inside the range makes the assignment
                        // impossible. The first such device ends the scan.
                        foreach (IDevice dev in DeviceManager.Devices)
                        {
                            if (!ContainedInSelectedDevicesByIP(dev) &&
                                (dev.URL.IPVersion == Url.IPVersionEn.IPv4) &&
                                NetUtil.IsIpInNetwork(dev.URL.IpAddress, netAddress, m_subnetMask.Text))
                            {
                                uint ip = 0;
                                if (dev.URL.IPVersion == Url.IPVersionEn.IPv4)
                                {
                                    ip = NetUtil.GetIpAddressInt(dev.URL.IpAddress);
                                }
                                if (ip >= unitIpAddress && ip <= unitIpAddressTo)
                                {
                                    controlErrorMessage.AppendLine(DeviceNetworkSettingsDialog.s_impossibileAssigment);
                                    break;
                                }
                            }
                        }
                    }
                }
                this.SetHeaderMessage(controlErrorMessage.Length == 0 ? null : controlErrorMessage.ToString());
                hashError = controlErrorMessage.Length > 0;
            }

            return !hashError; // valid is !error
        }

        /// <summary>
        /// Selection membership is decided by comparing URL address strings, not object identity.
        /// </summary>
        private bool ContainedInSelectedDevicesByIP(IDevice device)
        {
            var enmrt = m_devices.GetEnumerator();
            while (enmrt.MoveNext())
            {
                IDevice dev = enmrt.Current;
                if (dev != null && dev.URL.IpAddress == device.URL.IpAddress)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True if any selected VRM cluster master lists this MAC among its cluster group members.
        /// </summary>
        private bool HasMaster(string macAddress)
        {
            var enmrt = m_devices.GetEnumerator();
            while (enmrt.MoveNext())
            {
                IDevice dev = enmrt.Current;
                if (dev != null &&
                    ((dev.Type == DeviceType.VRM1) || (dev.Type == DeviceType.VRM2) || (dev.Type == DeviceType.VRM3) || (dev.Type == DeviceType.VRM4)) &&
                    (dev.RcppDeviceClass.ClusterID == 1))
                {
                    var enmrt2 = dev.ClusterGroupSettings.Items.GetEnumerator();
                    while(enmrt2.MoveNext())
                    {
                        var csi = (ClusterGroupSettingsItem)enmrt2.Current;
                        if (csi != null && csi.MacAddress.Length > 0 &&
                           (csi.MacAddress == macAddress))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks every selected device before the dialog is used. For an invalid authentication,
        /// it asks for credentials again and again, adding an invalid-password hint after the first
        /// attempt, until the error changes or the user cancels, and cancelling returns false.
        /// </summary>
        public async Task<bool> IsValidSelection(string currentDatabaseID)
        {
            string error = null;
            foreach (IDevice dev in m_devices)
            {
                error = GetError(dev);
                if (error != null)
                {
                    bool firstTry = true;
                    while (error == InvalidAuthentication)
                    {
                        if (DeviceTools.SetSessionAuthentication(new ArrayList() { dev }, currentDatabaseID, string.Format(EnterCredentialsForDevice, dev.URL.ID), firstTry ? null : tr("Invalid password.")))
                        {
                            // A short ping refreshes the device's state after new credentials. The
                            // response releases the semaphore at most once, since its maximum
                            // count is 1, and WaitAsync gives up after 300 ms without throwing,
                            // after which GetError is evaluated again.
                            var resetEvent = new SemaphoreSlim(0,1);
                            Device.ValueResponseEvent validateDevice = (cmd, obj, v) => { if(resetEvent.CurrentCount == 0) resetEvent.Release(); };
                            dev.Ping(PingProtocolEn.Default, new ValueOptions(validateDevice, null) { ReadTimeout = 200 });
                            try
                            {
                                await resetEvent.WaitAsync(300);
                            }
                            catch 
                            { 
                            }
                            error = GetError(dev);
                        }
                        else

                        {
                            return false;
                        }
                        firstTry = false;
                    }
                }
                if (error != null)
                {
                    // Any remaining error empties the device list, so a later Save builds no
                    // tasks. It also shows the message and disables every control before rejecting
                    // the selection.
                    m_devices = new List<IDevice>();
                    TopMostMessageBox.Show(error, tr("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    foreach (Control c in this.Controls)
                    {
                        c.Enabled = false;
                    }
                    return false;
                }
            }

            // Devices used in the server configuration need explicit confirmation, because a new
            // address cuts off access to older recordings. Answering No disables the dialog and
            // rejects the selection.
            if (SystemConfigCollection.DeviceIncludedInServerConfig(m_devices))
            {
                DialogResult dr = TopMostMessageBox.Show(tr("If you change the IP address, older recordings are no longer accessible.\nClick 'No' and save important recordings first to prevent loss of recordings."), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (dr == DialogResult.No)
                {
                    foreach (Control c in this.Controls)
                    {
                        c.Enabled = false;
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Decides whether the combined DEVICE_IP_ADDRESS command can be used. Storage manager
        /// family devices qualify above a minimum software version, the test unit types always
        /// qualify, and EXPLORER_MINI qualifies from its listed version. Everything else falls back
        /// to the three separate writes.
        /// </summary>
        private bool RcpDeviceIpCmdAvailable(IDevice device)
        {
            if (device.IsStorageManagerFamily && device.SWVersionInt > 864)
                return true;
            switch (device.Type)
            {
                case DeviceType.TEST_UNIT_PLATFORM:
                case DeviceType.TEST_UNIT_APPLICATION:
                case DeviceType.TEST_UNIT_ANALOG:
                    return true;
                case DeviceType.EXPLORER_MINI: //Support for DEVICE_IP_ADDRESS command has been added only in 5.0 version
                    if (device.SWVersionInt >= 2320) //  5.0 - new MiniMaximus
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Called once at construction and again for every read response. Each call rebuilds the
        /// merged view from all devices' cached values, so the fields settle as responses come in.
        /// </summary>
        private void FillValues(string id, object val, ValueOptions vo)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => this.FillValues(id, val, vo)));
                return;
            }
            StringValueContainer subnetContainer = new StringValueContainer();
            StringValueContainer gatewayContainer = new StringValueContainer();
            BoolValueContainer dhcpContainer = new BoolValueContainer();

            foreach (IDevice dev in m_devices)
            {
                // The cached read value is preferred. The device's XML details are only a fallback
                // when no read value is present.
                RcpPlusValue value = dev.GetDeviceValue(CmdConfDhcpVal);
                if (value != null && value.IsNumDescrSet(0))
                {
                    dhcpContainer.Value = value.GetByte(0) != 0;
                }
                else
                {
                    if (dev.XmlDeviceDetails != null)
                        dhcpContainer.Value = dev.XmlDeviceDetails.DHCP != 0;
                }

                value = dev.GetDeviceValue(CmdConfSubnet);
                if (value != null && value.IsNumDescrSet(0) && !string.IsNullOrEmpty(value.GetString(0)))
                {
                    subnetContainer.Value = value.GetString(0);
                }
                else
                {
                    if (dev.XmlDeviceDetails != null && !string.IsNullOrEmpty(dev.XmlDeviceDetails.UnitSubnetMask))
                        subnetContainer.Value = dev.XmlDeviceDetails.UnitSubnetMask;
                }


                value = dev.GetDeviceValue(CmdConfGateway);
                if (value != null && value.IsNumDescrSet(0) && !string.IsNullOrEmpty(value.GetString(0)))
                {
                    gatewayContainer.Value = value.GetString(0);
                }
                else
                {
                    if (dev.XmlDeviceDetails != null && !string.IsNullOrEmpty(dev.XmlDeviceDetails.UnitGatewayIp))
                        gatewayContainer.Value = dev.XmlDeviceDetails.UnitGatewayIp;
                }

            }
            if (m_checkBoxDHCP.Enabled)
            {
                // Devices that disagree on DHCP leave the checkbox Indeterminate. The checkbox is
                // only touched when DHCP is allowed for the selection.
                m_checkBoxDHCP.CheckState = dhcpContainer.MultipleValue ? CheckState.Indeterminate : dhcpContainer.Value ? CheckState.Checked : CheckState.Unchecked;
            }

            // The subnet and gateway fields are overwritten only when at least one device reported
            // a value and the container does not report multiple values.
            if ((subnetContainer.ValueCount > 0) && !subnetContainer.MultipleValue)
            {
                m_subnetMask.Text = subnetContainer.Value;
            }
            if ((gatewayContainer.ValueCount > 0) && !gatewayContainer.MultipleValue)
            {
                m_gatewayIpAddress.Text = gatewayContainer.Value;
            }
        }

        /// <summary>
        /// Acts only on OK. The start and end addresses become a unicast scan range for the
        /// progress dialog, but only if they are in order and the start is non-zero, so with DHCP
        /// and empty fields the range stays null.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                uint ip = NetUtil.GetIpAddressInt(this.m_unitIpAddress.Text);
                uint ipTo = NetUtil.GetIpAddressInt(this.m_unitIpAddressTo.Text);
                OnvifDiscoveryUnicast.ScanRange range = null;
                if (ipTo >= ip && ip != 0)
                {
                    range = new OnvifDiscoveryUnicast.ScanRange(ip, ipTo);
                }
                var tasks = Save();
                // The handler is removed before the progress dialog is created so this path runs
                // only once per dialog.
                this.Closing -= OnClosing;
                var dialog = new DeviceNetworkSettingsProgressDialog(tasks, range);
                // The progress dialog is queued on the device manager's synchronizing object, so
                // it opens only after this closing handler has returned.
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() => dialog.ShowDialog()), null);
            }
        }
    }
}
