/*
 * Runs a dynamic-layout page for the network settings of one or more devices. LoadValues checks
 * each device's platform and software version, records what it supports and sends asynchronous
 * reads. ProcessReceivedValues and InitGUI turn the answers into control values, visibility and
 * value maps. The Check* methods then keep visibility and locks in step while the user edits.
 * SaveValues writes changed controls back, packing protocol enables and traffic-shaper values into
 * device commands. Once every write is answered, CheckSaveStatus either resets the devices or
 * waits for them to come back online before reloading the view. m_deviceValueCollection holds the
 * per-device data and logs each changed control for these post-save steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.RcpPlus;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmNetworkAccess : DynControlManager<object>
    {
        #region Control IDs

        /// <summary>
        /// Keys passed to GetSlave and GetControl to find child controls; a key is not always the
        /// same text as its constant name, for example BTMinPacketSize maps to "MinPacketSize" and
        /// ModeEth1 to "ModeEth.1".
        /// </summary>
        public class CIDs
        {
            public const string SupportedProtocols = "SupportedProtocols";
            public const string DHCP = "DHCP";
            public const string Address = "Address";
            public const string Mask = "Mask";
            public const string Gateway = "Gateway";
            public const string PrefixLength = "PrefixLength";
            public const string StatelesIPv6 = "StatelesIPv6";
            public const string DNS = "DNS";
            public const string AutomaticAddress = "AutomaticAddress";
            public const string VideoTransmission = "VideoTransmission";
            public const string ModeEth1 = "ModeEth.1";
            public const string MinTlsVersion = "MinTlsVersion";
            public const string BandwidthThrottle = "BandwidthThrottle";
            public const string BTMinPacketSize = "MinPacketSize";
            public const string BTPacketOverhead = "PacketOverhead";
        }

        #endregion

        /// <summary>
        /// Lock messages are built through tr at construction, so they use the translation in
        /// effect when the manager is created.
        /// </summary>
        private string LockMsgDHCP = tr("Settings are retrieved via DHCP and cannot be modified.");
        private string LockMsgRP = tr("Settings not available via remote portal.");
        /// <summary>
        /// Per-device values plus the changed-control log; it is cleared by Reset at the start of
        /// every LoadValues.
        /// </summary>
        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        private readonly string[] IPv4Controls = new string[] { "IP4.Address", "IP4.Mask", "IP4.Gateway" };
        /// <summary>
        /// Used for visibility only; locking uses IPv6ControlsNSIPv6, so the stateless IPv6 list
        /// stays editable while DHCP locks the other IPv6 fields.
        /// </summary>
        private readonly string[] IPv6Controls = new string[] { "IP6.Address", "IP6.PrefixLength", "IP6.Gateway", "IP6.StatelesIPv6" };
        private readonly string[] IPv6ControlsNSIPv6 = new string[] { "IP6.Address", "IP6.PrefixLength", "IP6.Gateway" };
        /// <summary>
        /// Builds the keys "DNS.1" and "DNS.2" for the two DNS server controls.
        /// </summary>
        private readonly string[] DNSControls = new string[] { CIDs.DNS + ".1", CIDs.DNS + ".2" };
        /// <summary>
        /// Changed-control keys that force a device reset after saving; LoadValues replaces this
        /// set depending on whether any device reports NetDynamic.
        /// </summary>
        private HashSet<string> m_needResetControls = new HashSet<string>();

        public CmNetworkAccess()
        {
            m_control = new object();
            SupportAutoSave = false;

            // The timer is only started by DetectDevicesAfterSave, and each tick stops it again,
            // so it acts as a one-shot 1000 ms delay before pinging.
            m_checkOnlineTimer = new Timer();
            m_checkOnlineTimer.Interval = 1000;
            m_checkOnlineTimer.Tick += OnCheckOnlineTimer_Tick;
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            SetValueChanged();
            // Every change is logged under index 0, whatever the device count; CheckSaveStatus and
            // DetectDevicesAfterSave later read it back with Get(0, key).
            m_deviceValueCollection.ChangedControls.Add(0, GetKey(iDynControl), iDynControl.ValueString);

            if (m_needResetControls.Contains(GetKey(iDynControl)))
            {
                m_needReset = true;
            }

            // Only the protocol selector and the DHCP selector affect other controls, so only
            // these two re-run the visibility and lock checks here.
            switch (GetKey(iDynControl))
            {
                case "SupportedProtocols":
                    CheckSupportedProtocolsControls(out bool ipv4Visible);
                    CheckAutomaticAddressControl(ipv4Visible);
                    break;
                case "DHCP":
                    CheckDHCPControls();
                    break;
            }
        }

        /// <summary>
        /// Runs once all load reads have answered (through OnValuesLoaded) and copies raw device
        /// answers into each device's ValueCollection before InitGUI uses them.
        /// </summary>
        private void ProcessReceivedValues()
        {
            foreach (IDevice device in m_devices)
            {
                ValueCollection values = m_deviceValueCollection.CreateAddValueCollection(device);
                RcpPlusValue value;

                value = device.GetDeviceValue(RcpCommands.id_IPv4Enable);
                if (value != null)
                {
                    values.IPv4Enable = GuardedConvert.ToBoolean(value.GetUInt32());
                }

                value = device.GetDeviceValue(RcpCommands.id_IPv6Enable);
                if (value != null)
                {
                    values.IPv6Enable = GuardedConvert.ToBoolean(value.GetUInt32());
                }

                // These flags were set in LoadValues from platform and version, so a read is only
                // looked up for devices where it was requested.
                if (values.ConfTrafficShaperLimitSupported)
                {
                    value = device.GetDeviceValue(RcpCommands.id_NetworkBandwidthThrottle);
                    if (value != null)
                    {
                        values.BandwidthThrottle = value.GetUInt32();
                    }
                }

                // When a device has both flags, this extended read runs second and overwrites
                // BandwidthThrottle from the plain read with the first word of the 12-byte block.
                if (values.ConfTrafficShaperLimitExtSupported)
                {
                    value = device.GetDeviceValue(RcpCommands.id_ConfTrafficShaperLimitExt);
                    if (value != null)
                    {
                        byte[] byteArray = value.GetByteArray();
                        // The block is three 32-bit words: throttle at offset 0, minimum packet
                        // size at 4, packet overhead at 8. Any other length is ignored and the
                        // fields keep their defaults.
                        if (byteArray != null && byteArray.Length == 12)
                        {
                            values.BandwidthThrottle = ConvertArray.ToUInt32(byteArray, 0);
                            values.BTMinPacketSize = ConvertArray.ToUInt32(byteArray, 4);
                            values.BTPacketOverhead = ConvertArray.ToUInt32(byteArray, 8);
                        }
                    }
                }
            }

            InitGUI();
        }

        /// <summary>
        /// Applies the loaded data to the controls: visibility and value maps first, then one value
        /// per device for each control, and finally the protocol, automatic-address and DHCP
        /// checks, which depend on those values.
        /// </summary>
        private void InitGUI()
        {
            // The protocol selector shows when at least one device supports the IPv4/IPv6 enable
            // commands, even if others do not.
            bool ipv46EnableSupported = m_deviceValueCollection.Values.Any(d => d.IPv46EnableSupported);
            GetSlave(CIDs.SupportedProtocols).Visible = ipv46EnableSupported;

            int dhcpIPv6NotSupported = 0;
            int btSupported = 0;
            int btExtSupported = 0;
            // Counts devices per feature, so that a control is shown only when the count equals
            // m_devices.Count, that is, when every selected device has the feature.
            foreach (IDevice device in m_devices)
            {
                ValueCollection values = m_deviceValueCollection.CreateAddValueCollection(device);

                DTPlatform platform = device.TypeInfo.Platform;
                if ((platform == DTPlatform.CPP3 || platform == DTPlatform.CPP1 || platform == DTPlatform.CPP11) &&
                    device.SWVersionInt >= 1427)
                {
                    dhcpIPv6NotSupported++;
                }

                if (values.ConfTrafficShaperLimitSupported || values.ConfTrafficShaperLimitExtSupported)
                {
                    btSupported++;
                }

                if (values.ConfTrafficShaperLimitExtSupported)
                {
                    btExtSupported++;
                }
            }

            IDynControl idcGroupBT = GetControl(CIDs.BandwidthThrottle, "groupbox");
            if (idcGroupBT != null)
            {
                // Example: with two devices where one supports only the plain limit and one the
                // extended limit, btSupported is 2 and the throttle shows, but btExtSupported is
                // 1, so the packet size and overhead fields stay hidden.
                idcGroupBT.Visible = btSupported == m_devices.Count;
            }

            GetSlave(CIDs.BandwidthThrottle).Visible = btSupported == m_devices.Count;
            GetSlave(CIDs.BTMinPacketSize).Visible = btExtSupported == m_devices.Count;
            GetSlave(CIDs.BTPacketOverhead).Visible = btExtSupported == m_devices.Count;

            // The DynLayoutTools and RcppUtil helpers take a non-generic ArrayList of the devices.
            var devArray = new System.Collections.ArrayList(m_devices.ToArray());

            if (SlaveExists(CIDs.MinTlsVersion))
            {
                if (GuardedConvert.ToBoolean(DynLayoutTools.GPV_mintlsversionsupported(devArray, null, null)))
                {
                    GetSlave(CIDs.MinTlsVersion).SetAttribute("valuemap", RcppUtil.GetValueMap_MinTlsVersion(devArray));
                }
            }

            if (SlaveExists(CIDs.ModeEth1))
            {
                GetSlave(CIDs.ModeEth1).SetAttribute("valuemap", RcppUtil.GetValueMap_InterfaceModeETH(devArray));
            }

            // The "On plus Link-Local" option (value 3) is offered only when every device is on
            // platform CPP3, CPP1 or CPP11 with software version 1427 or higher.
            string valueMapDhcp = tr("0=Off|1=On");
            if (dhcpIPv6NotSupported == m_devices.Count)
            {
                valueMapDhcp += tr("|3=On plus Link-Local");
            }

            GetSlave(CIDs.DHCP).SetAttribute("valuemap", valueMapDhcp);

            string labelText = tr("Automatic assignment (DHCP)");
            // DhcpIPv6Supported is true only when every device is on CPP14, CPP12 or CPP13 (set in
            // LoadValues); otherwise the label marks DHCP as IPv4 only.
            if (!m_deviceValueCollection.DhcpIPv6Supported)
                labelText += " " + tr("(IPv4 only)");
            GetSlave(CIDs.DHCP).SetAttribute("labelText", labelText);

            // Only configure VideoTransmission on Sab if device is Sab device
            int sabDeviceCount = m_devices.Where(d => d.TypeInfo.DeviceType == DeviceType.SAB_Sentry).Count();
            if (sabDeviceCount > 0)
            {
                GetSlave(CIDs.VideoTransmission).SetAttribute("valuemap", tr("2=TCP (HTTP Port)"));
            }

            foreach (IDevice device in m_devices)
            {
                // Each registered control that has a read command gets one value per device; the
                // slave is found through the target part of the control's ID.
                foreach (IDynControl idccCmd in m_registeredControlsByKey.Values)
                {
                    if (!string.IsNullOrEmpty(idccCmd.CmCMD))
                    {
                        RcpPlusValue value = device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(idccCmd.CmCMD));
                        if (value != null)
                        {
                            string id = ControlManagerTools.GetTarget(idccCmd.Info.ID);
                            if (id == "IP6.StatelesIPv6")
                            {
                                // The device returns the stateless IPv6 addresses separated by
                                // semicolons; swapping them for line breaks puts one address on
                                // each line.
                                GetSlave(id).AddValue(null, value.GetString().Replace(";", "\r\n"));
                            }
                            else
                            {
                                // The number format for the value comes from the command's own
                                // descriptor, so the same read command string drives both the read
                                // and the display.
                                GetSlave(id).AddValue(null, value.GetString(RcpPlusValue.GetRcppNumDescr(idccCmd.CmCMD)));
                            }
                        }
                    }
                }
            }

            foreach (ValueCollection value in m_deviceValueCollection.Values)
            {
                if (ipv46EnableSupported)
                {
                    // Maps the two enable flags to the selector's values: both gives "3", IPv4
                    // only "1", IPv6 only "2", and neither leaves an empty string.
                    string mapID = "";
                    if (value.IPv4Enable && value.IPv6Enable)
                    {
                        mapID = "3";
                    }
                    else
                    {
                        if (value.IPv4Enable)
                        {
                            mapID = "1";
                        }
                        else if (value.IPv6Enable)
                        {
                            mapID = "2";
                        }
                    }
                    GetSlave(CIDs.SupportedProtocols).AddValue(null, mapID);
                }

                // A device with either limit flag gets a throttle value, so the throttle slave
                // receives one value per supporting device.
                if (value.ConfTrafficShaperLimitSupported || value.ConfTrafficShaperLimitExtSupported)
                {
                    GetSlave(CIDs.BandwidthThrottle).AddValue(null, value.BandwidthThrottle);
                }

                if (value.ConfTrafficShaperLimitExtSupported)
                {
                    GetSlave(CIDs.BTMinPacketSize).AddValue(null, value.BTMinPacketSize / 8); // value received in bits, needed in bytes in the UI
                    GetSlave(CIDs.BTPacketOverhead).AddValue(null, value.BTPacketOverhead / 8); // value received in bits, needed in bytes in the UI
                }
            }

            // These run after all values are added, because they read the slaves' MultipleValue
            // and ValueString.
            CheckSupportedProtocolsControls(out bool visible);
            CheckAutomaticAddressControl(visible);
            CheckDHCPControls();
        }

        /// <summary>
        /// Shows or hides the IPv4 and IPv6 groups based on the protocol selector and reports
        /// whether IPv4 is visible. If the selector is hidden it returns early with ipv4Visible
        /// false and leaves the groups as they are.
        /// </summary>
        private void CheckSupportedProtocolsControls(out bool ipv4Visible)
        {
            ipv4Visible = false;
            bool ipv6Visible = false;

            IDynControl idcSupportedProtocols = GetSlave(CIDs.SupportedProtocols);

            if (!idcSupportedProtocols.Visible)
            {
                return;
            }

            if (SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS)
            {
                Lock(true, LockMsgRP, CIDs.SupportedProtocols);
            }

            // With mixed selections, a group shows only if every device has that protocol enabled.
            // Example: devices with both, IPv4 only and IPv6 only give counts of 2 and 2 out of 3,
            // so both groups are hidden.
            if (idcSupportedProtocols.MultipleValue)
            {
                int ipv4Count = 0;
                int ipv6Count = 0;
                foreach (ValueCollection values in m_deviceValueCollection.Values)
                {
                    if (values.IPv4Enable && values.IPv6Enable)
                    {
                        ipv4Count++;
                        ipv6Count++;
                    }
                    else if (values.IPv4Enable)
                    {
                        ipv4Count++;
                    }
                    else if (values.IPv6Enable)
                    {
                        ipv6Count++;
                    }
                }

                ipv4Visible = ipv4Count == m_deviceValueCollection.Values.Count;
                ipv6Visible = ipv6Count == m_deviceValueCollection.Values.Count;
            }
            else
            {
                // An empty or unknown selector value leaves both flags false and hides both
                // groups.
                switch (idcSupportedProtocols.ValueString)
                {
                    case "1":                   // IPv4
                        ipv4Visible = true;
                        break;
                    case "2":                   // IPv6
                        ipv6Visible = true;
                        break;
                    case "3":                   // IPv4 + IPv6
                        ipv4Visible = true;
                        ipv6Visible = true;
                        break;
                }
            }

            IDynControl idcGrp = GetControl("IP/1", "groupbox");
            if (idcGrp != null)
                idcGrp.Visible = ipv4Visible;
            SetControlVisibleByKey(IPv4Controls, ipv4Visible);

            idcGrp = GetControl("IPv6/1", "groupbox");
            if (idcGrp != null)
                idcGrp.Visible = ipv6Visible;
            SetControlVisibleByKey(IPv6Controls, ipv6Visible);
        }

        /// <summary>
        /// Locks the address fields when DHCP is on or mixed, and unlocks them otherwise. All three
        /// Lock calls always run, so switching DHCP back to Off clears an earlier lock.
        /// </summary>
        private void CheckDHCPControls()
        {
            IDynControl idcDHCP = GetSlave(CIDs.DHCP);

            bool lockIPv4 = false;          // lock ipv4           
            bool lockIPv6 = false;          // lock ipv6           
            bool lockDNS = false;           // lock dns
            string lockMessage = "";

            // Any DHCP value above zero counts as on, including 3 (On plus Link-Local); a mixed
            // selection across devices is treated as on as well.
            if (idcDHCP.MultipleValue || GuardedConvert.ToByte(idcDHCP.ValueString) > 0)
            {
                lockIPv4 = true;
                if (m_deviceValueCollection.DhcpIPv6Supported) lockIPv6 = true;
                lockMessage = LockMsgDHCP;
            }

            int linuxDevCount = DeviceTypes.LinuxDeviceCount(m_devices);
            // DNS fields are locked by DHCP only when at least one selected device is not a Linux
            // device; if all are Linux devices, DNS stays editable whatever the DHCP setting.
            if (linuxDevCount != m_devices.Count)
            {
                lockDNS = idcDHCP.MultipleValue || GuardedConvert.ToByte(idcDHCP.ValueString) > 0;
            }

            // For the CBS system config type, everything is locked with the remote-portal message,
            // and this overrides the DHCP-based message.
            if (SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS)
            {
                lockIPv4 = lockIPv6 = lockDNS = true;
                lockMessage = LockMsgRP;
                Lock(true, lockMessage, CIDs.DHCP);
            }

            Lock(lockIPv4, lockMessage, IPv4Controls);
            Lock(lockIPv6, lockMessage, IPv6ControlsNSIPv6);
            Lock(lockDNS, lockMessage, DNSControls);
        }

        private void CheckAutomaticAddressControl(bool ipv4Visible)
        {
            if (SlaveExists("IP4.AutomaticAddress"))
            {
                IDynControl aaddr = GetSlave("IP4.AutomaticAddress");
                aaddr.Visible = !aaddr.MultipleValue && aaddr.ValueString != "0.0.0.0" && ipv4Visible;
            }
        }

        /// <summary>
        /// Passing set false still calls SetStatus, with a null message, so the same call can both
        /// lock and unlock.
        /// </summary>
        private void Lock(bool set, string message, params string[] cids)
        {
            foreach (var cid in cids)
                GetSlave(cid).SetStatus(ControlStatus.Locked, null, set ? message : null);
        }

        public override void LoadValues()
        {
            // Without target devices nothing is reset or read, so the controls keep their previous
            // state.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
                return;

            Reset();

            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();

            BeginLoad();
            int dhcpIPv6NotSupported = 0;
            // For each device, decides from platform and software version which optional reads to
            // send, and counts each asynchronous read in m_requestCount before sending it.
            foreach (IDevice device in m_devices)
            {
                ValueCollection deviceValues = m_deviceValueCollection.CreateAddValueCollection(device);

                switch (device.TypeInfo.Platform)
                {
                    case DTPlatform.CPP3:
                    case DTPlatform.CPP1:
                    case DTPlatform.CPP11:
                        {
                            // On CPP3, CPP1 and CPP11 the limit reads are exclusive. Version 1929
                            // and up reads only the extended limit; 1924 to 1928 reads only the
                            // plain one. Example: version 1926 gets the plain limit and, being
                            // 1925 or higher, the IPv4/IPv6 enable reads.
                            if (device.SWVersionInt >= 1929)
                            {
                                deviceValues.ConfTrafficShaperLimitExtSupported = true;
                                m_requestCount++;
                                device.ReadDeviceValue(RcpCommands.id_ConfTrafficShaperLimitExt, 0, new ValueOptions(this));
                            }
                            else if (device.SWVersionInt >= 1924)
                            {
                                deviceValues.ConfTrafficShaperLimitSupported = true;
                                m_requestCount++;
                                device.ReadDeviceValue(RcpCommands.id_NetworkBandwidthThrottle, 0, new ValueOptions(this));
                            }

                            if (device.SWVersionInt >= 1925)
                            {
                                deviceValues.IPv46EnableSupported = true;
                            }
                            break;
                        }
                    case DTPlatform.CPP14:
                    case DTPlatform.CPP12:
                    case DTPlatform.CPP13:
                        {
                            if (device.SWVersionInt >= 2176)
                            {
                                deviceValues.IPv46EnableSupported = true;
                            }

                            // On CPP14, CPP12 and CPP13 from version 2384, both limit reads are
                            // sent and both flags are set, which is why ProcessReceivedValues and
                            // SaveValues let the extended form win.
                            if (device.SWVersionInt >= 2384)
                            {
                                deviceValues.ConfTrafficShaperLimitExtSupported = true;
                                m_requestCount++;
                                device.ReadDeviceValue(RcpCommands.id_ConfTrafficShaperLimitExt, 0, new ValueOptions(this));
                                deviceValues.ConfTrafficShaperLimitSupported = true;
                                m_requestCount++;
                                device.ReadDeviceValue(RcpCommands.id_NetworkBandwidthThrottle, 0, new ValueOptions(this));
                            }

                            // Every device on these three platforms is counted, whatever its
                            // version, so DhcpIPv6Supported depends only on platform.
                            dhcpIPv6NotSupported++;
                            break;
                        }
                }

                // NetDynamic is true only when the device's capabilities can be read and report
                // it; it decides which changes need a reset and whether SaveValues writes
                // id_NetDynamic.
                deviceValues.NetDynamic = device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities capability) && capability.NetDynamic;

                if (deviceValues.IPv46EnableSupported)
                {
                    m_requestCount++;
                    device.ReadDeviceValue(RcpCommands.id_IPv4Enable, 0, new ValueOptions(this));
                }

                if (deviceValues.IPv46EnableSupported)
                {
                    m_requestCount++;
                    device.ReadDeviceValue(RcpCommands.id_IPv6Enable, 0, new ValueOptions(this));
                }

                // Every registered control with a read command is read from every device, in
                // addition to the capability-based reads above.
                foreach (IDynControl idcCmd in m_registeredControlsByKey.Values)
                {
                    if (!string.IsNullOrEmpty(idcCmd.CmCMD))
                    {
                        m_requestCount++;
                        device.ReadDeviceValue(idcCmd.CmCMD, new ValueOptions(this));
                    }
                }
            }

            m_deviceValueCollection.DhcpIPv6Supported = dhcpIPv6NotSupported == m_devices.Count;
            m_deviceValueCollection.NetDynamic = m_deviceValueCollection.Values.Any(d => d.NetDynamic);

            // If any device is NetDynamic, only TLS, HSTS and, when some device is on CPP9, CPP10,
            // CPP12 or CPP13, RCPP changes force a reset; otherwise address, DNS and several
            // transport settings do as well.
            if (m_deviceValueCollection.NetDynamic)
            {
                m_needResetControls = new HashSet<string>() { CIDs.MinTlsVersion, "HSTS" };
                bool showRcpp = false;

                foreach (IDevice device in m_devices)
                {
                    switch (device.TypeInfo.Platform)
                    {
                        case DTPlatform.CPP9:
                        case DTPlatform.CPP10:
                        case DTPlatform.CPP12:
                        case DTPlatform.CPP13:
                            showRcpp = true;
                            break;
                    }

                    if (showRcpp)
                        break;

                }

                if (showRcpp)
                    m_needResetControls.Add("RCPP");
            }
            else
            {
                m_needResetControls = new HashSet<string>()
                {
                    CIDs.MinTlsVersion, "HSTS",
                    "IP4.Address", "IP4.Mask", "IP4.Gateway",
                    "IP6.Address", "IP6.Gateway",
                    CIDs.DNS + ".1", CIDs.DNS + ".2",
                    "RCPP", "NetworkMss", "NetworkMtu",
                    "Discovery", "iScsiMss"
                };
            }

            EndLoad();
        }

        public override void SaveValues()
        {
            // SetState is skipped when a save is already under way, so the state is not set again.
            if (State != ControlState.Saving)
                SetState(ControlState.Saving);

            BeginSave();
            // Writes are counted in m_requestCount as they are sent; CheckSaveStatus acts only
            // once the saved count reaches this total.
            foreach (IDevice device in m_devices)
            {
                ValueCollection values = m_deviceValueCollection.CreateAddValueCollection(device);

                foreach (IDynControl idcCmd in m_registeredControlsByKey.Values)
                {
                    string tag = ControlManagerTools.GetTarget(idcCmd.Info.ID);

                    if (SlaveExists(tag))
                    {
                        IDynControl idccSlave = GetSlave(tag);

                        if (idccSlave.IsValueChanged)
                        {
                            // A control with no command of its own is written only if it is the
                            // protocol selector; other command-less controls are skipped.
                            if (string.IsNullOrEmpty(idcCmd.CmCMD))
                            {
                                if (tag == CIDs.SupportedProtocols)
                                {
                                    uint newEnableIPv4 = 1;
                                    uint newEnableIPv6 = 1;
                                    // Both enables default to 1, so "3" and any other value enable
                                    // both protocols; "1" disables IPv6 and "2" disables IPv4.
                                    switch (idccSlave.ValueString)
                                    {
                                        case "1":               // IPv4 only
                                            newEnableIPv6 = 0;
                                            break;
                                        case "2":               // IPv6 only
                                            newEnableIPv4 = 0;
                                            break;
                                    }

                                    m_requestCount++;
                                    device.WriteDeviceValue(RcpCommands.id_IPv4Enable | RcpCommands.OpCodeType.WRITE, 0, newEnableIPv4, GetValueOptions());
                                    m_requestCount++;
                                    device.WriteDeviceValue(RcpCommands.id_IPv6Enable | RcpCommands.OpCodeType.WRITE, 0, newEnableIPv6, GetValueOptions());
                                }
                            }
                            else
                            {
                                m_requestCount++;
                                // The write command is made from the read command by replacing
                                // each "0n" with "1n", and the value is sent as the control's
                                // string.
                                device.WriteDeviceValue(idcCmd.CmCMD.Replace("0n", "1n"), idccSlave.ValueString, GetValueOptions());
                            }
                        }
                    }
                }

                // The extended limit takes precedence here, so a device flagged for both writes only
                // id_ConfTrafficShaperLimitExt and the plain branch is skipped for it.
                if (values.ConfTrafficShaperLimitSupported && !values.ConfTrafficShaperLimitExtSupported)
                {
                    if (m_registeredControlsByKey.TryGetValue(CIDs.BandwidthThrottle, out IDynControl idccBandwidthThrottle))
                    {
                        if (idccBandwidthThrottle.IsValueChanged)
                        {
                            m_requestCount++;
                            device.WriteDeviceValue(RcpCommands.id_NetworkBandwidthThrottle | RcpCommands.OpCodeType.WRITE, 0, idccBandwidthThrottle.ValueString, GetValueOptions());
                        }
                    }
                }
                else if (values.ConfTrafficShaperLimitExtSupported)
                {
                    m_registeredControlsByKey.TryGetValue(CIDs.BandwidthThrottle, out IDynControl idccBandwidthThrottle);
                    m_registeredControlsByKey.TryGetValue(CIDs.BTMinPacketSize, out IDynControl idccBTMinPacketSize);
                    m_registeredControlsByKey.TryGetValue(CIDs.BTPacketOverhead, out IDynControl idccBTPacketOverhead);

                    // The combined block is written only when all three controls are registered;
                    // if any is missing, nothing is written for the extended limit.
                    if (idccBandwidthThrottle != null && idccBTMinPacketSize != null && idccBTPacketOverhead != null)
                    {
                        if (idccBandwidthThrottle.IsValueChanged || idccBTMinPacketSize.IsValueChanged || idccBTPacketOverhead.IsValueChanged)
                        {
                            byte[] newValue = new byte[12];

                            // If one changes, use the new value. If not, use the current value already present in the console.
                            if (idccBandwidthThrottle.IsValueChanged)
                            {
                                ConvertArray.FromUInt32(ref newValue, 0, GuardedConvert.ToUInt32(idccBandwidthThrottle.ValueString));
                            }
                            else
                            {
                                ConvertArray.FromUInt32(ref newValue, 0, values.BandwidthThrottle);
                            }
                            if (idccBTMinPacketSize.IsValueChanged)
                            {
                                ConvertArray.FromUInt32(ref newValue, 4, GuardedConvert.ToUInt32(idccBTMinPacketSize.ValueString) * 8); // value read in bytes, needed in bits for the network stack
                            }
                            else
                            {
                                // An unchanged field writes back the raw stored value, not the
                                // displayed one. Example: a stored 100 is shown as 12 (100 / 8),
                                // but is written as 100 rather than 96.
                                ConvertArray.FromUInt32(ref newValue, 4, values.BTMinPacketSize);
                            }
                            if (idccBTPacketOverhead.IsValueChanged)
                            {
                                ConvertArray.FromUInt32(ref newValue, 8, GuardedConvert.ToUInt32(idccBTPacketOverhead.ValueString) * 8); // value read in bytes, needed in bits for the network stack
                            }
                            else
                            {
                                ConvertArray.FromUInt32(ref newValue, 8, values.BTPacketOverhead);
                            }

                            m_requestCount++;
                            device.WriteDeviceValue(RcpCommands.id_ConfTrafficShaperLimitExt | RcpCommands.OpCodeType.WRITE, 0, newValue, GetValueOptions());
                        }
                    }
                }

                // Every NetDynamic device gets id_NetDynamic set to 1 on each save, whether or not
                // anything else was changed.
                if (values.NetDynamic)
                {
                    m_requestCount++;
                    device.WriteDeviceValue(RcpCommands.id_NetDynamic | RcpCommands.OpCodeType.WRITE, 0, 1, GetValueOptions());
                }
            }
            EndSave();
        }

        Timer m_checkOnlineTimer;
        /// <summary>
        /// Counts devices whose ping answered true since the last DetectDevicesAfterSave; when it
        /// equals m_devices.Count the view reloads.
        /// </summary>
        int m_pingSuccessfull;
        List<IDevice> m_devices;

        /// <summary>
        /// Runs as save answers come in and acts only once all writes are answered. On success it
        /// updates a single device's address, then either resets the devices or goes to online
        /// detection; after an error it goes straight to detection.
        /// </summary>
        protected override void CheckSaveStatus()
        {
            if (SavedCount == RequestCount)
            {
                if (State != ControlState.Error)
                {
                    // The address is moved to the new IP only for a single-device selection,
                    // because the logged change is not tied to a particular device.
                    if (m_devices.Count == 1)
                    {
                        ChangedControl idcc4 = m_deviceValueCollection.ChangedControls.Get(0, "IP4.Address");
                        ChangedControl idcc6 = m_deviceValueCollection.ChangedControls.Get(0, "IP6.Address");
                        if (idcc4 != null || idcc6 != null)
                        {
                            UpdateURL(idcc4 != null ? idcc4.Value : null, idcc6 != null ? idcc6.Value : null, m_devices.FirstOrDefault());
                        }
                    }

                    int resetNeeds = 0;
                    foreach (IDevice device in m_devices)
                    {
                        // A reset is needed as soon as any logged change is in
                        // m_needResetControls; the break stops the scan at the first match.
                        foreach (ChangedControl changedControl in m_deviceValueCollection.ChangedControls.Values)
                        {
                            if (m_needResetControls.Contains(changedControl.ControlId))
                            {
                                resetNeeds++;
                                break;
                            }
                        }
                    }

                    if (resetNeeds > 0)
                    {
                        DeviceTools.ResetDevices(Info.IDynParentControl.IResourceView, 0);

                    }
                    else
                    {
                        DetectDevicesAfterSave();
                    }
                }
                else
                {
                    DetectDevicesAfterSave();
                }
            }
        }

        public override void Reset()
        {
            base.Reset();
            m_deviceValueCollection.Clear();
        }

        /// <summary>
        /// A frozen manager ignores the load answers, so the controls are not filled in.
        /// </summary>
        protected override void OnValuesLoaded()
        {
            if (State == ControlState.Freeze)
                return;
            ProcessReceivedValues();
        }

        public override void RWError(string id, ValueOptions vo)
        {
            // For this one command id, an error is handled like a finished save: once all writes
            // are answered, detection starts instead of the base error handling.
            if (id == "rcpp:0CBE0831n0")
            {
                if (SavedCount == RequestCount)
                {
                    DetectDevicesAfterSave();
                }
            }
            else
            {
                base.RWError(id, vo);
            }
        }

        /// <summary>
        /// Stops the timer first so it fires only once, then pings every device with a 1000 ms
        /// timeout; answers come to OnPingResponseResponse.
        /// </summary>
        private void OnCheckOnlineTimer_Tick(object sender, EventArgs e)
        {
            m_checkOnlineTimer.Stop();
            if (State == ControlState.Freeze)
                return;

            foreach (IDevice device in m_devices)
            {
#pragma warning disable CS0612 // Type or member is obsolete
                device.Ping(PingProtocolEn.Default, new ValueOptions(OnPingResponseResponse) { ReadTimeout = 1000 });
#pragma warning restore CS0612 // Type or member is obsolete
            }
        }

        private void OnPingResponseResponse(string id, object value, ValueOptions vo)
        {
            // Freeze is checked here and again inside exec, because the state can change before
            // the marshalled action runs.
            if (State == ControlState.Freeze)
                return;
            Action exec = () =>
            {
                if (State == ControlState.Freeze)
                    return;
                // Only boolean answers count. A true answer adds to the success count; a false one
                // pings that device again at once, so each device is retried until it answers
                // true.
                if (value != null && value.GetType() == typeof(bool))
                {
                    if (GuardedConvert.ToBoolean(value))
                    {
                        m_pingSuccessfull++;
                        if (m_pingSuccessfull == m_devices.Count)
                        {
                            SetState(ControlState.Loaded);
                            Info.IDynParentControl.IResourceView.Reload();
                        }
                    }
                    else if (vo.Device != null)
                    {
#pragma warning disable CS0612 // Type or member is obsolete
                        vo.Device.Ping(PingProtocolEn.Default, new ValueOptions(OnPingResponseResponse) { ReadTimeout = 1000 });
#pragma warning restore CS0612 // Type or member is obsolete
                    }
                }
            };
            // The work runs on the synchronisation context's thread, so the counter, state and
            // reload are touched from one thread.
            if (Info.Sync.InvokeRequired)
            {
                Info.Sync.BeginInvoke(exec);
            }
            else
            {
                exec();
            }
        }

        /// <summary>
        /// Uses the new address that matches the IP version of the device's current URL, and does
        /// nothing if that address is empty or unchanged. Otherwise it updates a cloned URL through
        /// the network scan helper.
        /// </summary>
        private void UpdateURL(string newIPv4, string newIPv6, IDevice device)
        {
            Url liveUrl;
            switch (device.URL.IPVersion)
            {
                case Url.IPVersionEn.IPv4:  // IPv4
                    {
                        if (string.IsNullOrEmpty(newIPv4))
                            return;

                        if (device.URL.IpAddress == newIPv4)
                            return;

                        liveUrl = device.URL.Clone();
                        liveUrl.IpAddress = newIPv4;
                        break;
                    }
                case Url.IPVersionEn.IPv6:  // IPv6
                    {
                        if (string.IsNullOrEmpty(newIPv6))
                            return;

                        if (device.URL.IpAddress == newIPv6)
                            return;

                        liveUrl = device.URL.Clone();
                        liveUrl.IpAddress = newIPv6;
                        break;
                    }
                default:
                    return;
            }

            if (liveUrl != null)
                NetworkScanRcpPlusDevices.UpdateIPaddress(device, liveUrl, null);
        }

        /// <summary>
        /// If DHCP was not changed, or was changed to "0", pinging starts after the 1 s timer.
        /// Otherwise it waits 5000 ms, runs a network scan, and starts the timer when the scan is
        /// done.
        /// </summary>
        private void DetectDevicesAfterSave()
        {
            ChangedControl dhcpChangedControl = m_deviceValueCollection.ChangedControls.Get(0, CIDs.DHCP);

            if (dhcpChangedControl == null || dhcpChangedControl.Value == "0")
            {
                m_pingSuccessfull = 0;
                m_checkOnlineTimer.Start();
            }
            else
            {
                // The continuation runs on a worker thread; the WinForms Timer is started by the scan's done handler, on the window's.
                Task.Delay(5000).ContinueWith(x =>
                {
                    // The handler is declared as null first so the lambda can refer to itself and
                    // unsubscribe after the first scan-done event.
                    NetworkScanRcpPlusDevices.NetworkScanDoneEvent networkScanHandler = null;

                    networkScanHandler = (IEnumerable<IDevice> done) =>
                    {
                        NetworkScanRcpPlusDevices.networkScanDone -= networkScanHandler;
                        m_pingSuccessfull = 0;
                        m_checkOnlineTimer.Start();
                    };

                    NetworkScanRcpPlusDevices.networkScanDone += networkScanHandler;
                    NetworkScanRcpPlusDevices.Scan();
                });
            }
        }

        public override void Freeze(bool on)
        {
            base.Freeze(on);
            // Freezing stops pending detection; unfreezing does not restart the timer.
            if (on && m_checkOnlineTimer != null && m_checkOnlineTimer.Enabled)
            {
                m_checkOnlineTimer.Stop();
            }
        }

        /// <summary>
        /// Translates a text with "CmNetworkAccess" as the context; it is static so the field
        /// initializers above can call it.
        /// </summary>
        private static string tr(string text) { return Translator.Translate("CmNetworkAccess", text); }

        #region Device Data

        /// <summary>
        /// Adds two aggregates over all devices: DhcpIPv6Supported (every device on CPP14, CPP12 or
        /// CPP13) and NetDynamic (any device). Clear resets both together with the per-device
        /// entries.
        /// </summary>
        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
            public bool DhcpIPv6Supported;
            public bool NetDynamic;

            public override void Clear()
            {
                base.Clear();
                DhcpIPv6Supported = false;
                NetDynamic = false;
            }
        }

        /// <summary>
        /// Per-device data as read from the device; BTMinPacketSize and BTPacketOverhead are kept
        /// in the device's unit and only divided by 8 for display.
        /// </summary>
        public class ValueCollection : ValueCollectionBase
        {
            public bool IPv46EnableSupported;
            public bool IPv4Enable;
            public bool IPv6Enable;
            public bool NetDynamic;
            public uint BandwidthThrottle;
            public uint BTMinPacketSize;
            public uint BTPacketOverhead;
            public bool ConfTrafficShaperLimitSupported;
            public bool ConfTrafficShaperLimitExtSupported;
        }

        #endregion

        #region DynControl

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        /// <summary>
        /// Created on first use by GetClassInfo and then shared by every instance.
        /// </summary>
        static private ClassInfo m_classInfo;

        /// <summary>
        /// The attributes are not used; every call returns a fresh manager.
        /// </summary>
        static public IDynControl CreateDynControl(Attributes a)
        {
            return new CmNetworkAccess();
        }

        static public IDynControl CreateDynControlParams()
        {
            return new CmNetworkAccess();
        }

        static public ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("CmNetworkAccess");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CmNetworkAccess.CreateDynControl);
                // Desktop and web creation both use the same factory.
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CmNetworkAccess.CreateDynControl);
            }
            return m_classInfo;
        }

        #endregion
    }
}
