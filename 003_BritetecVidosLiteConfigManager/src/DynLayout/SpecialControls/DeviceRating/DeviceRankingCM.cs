/*
 * Builds the device security rating view for the selected devices: it loads their network-service
 * configuration and related device values through value forwarders, and rates each service. It
 * also writes toggled services back to every device. LoadValues sends the reads, and
 * ValueForwarderDoneRead waits for the last reply before it merges the per-device service lists.
 * It then derives the extra service states and starts certificate trust checks.
 * CheckValuesRecieved marks the manager Loaded only once all forwarder replies and all certificate
 * validations are in. SetValuesForControls pushes the shared ServiceList state into the registered
 * controls, and OnValueChanged records checkbox edits in m_changedServices for SaveValues.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.RcpPlus;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    /// <summary>
    /// Control manager for a DeviceRatingGraph. Its shared state is the per-device value
    /// collection, the merged ServiceList and the map from service keys to row controls.
    /// </summary>
    public class DeviceRankingCM: DynControlManager<DeviceRatingGraph>
    {
        /// <summary>
        /// Slave control identifiers. Of these, only Rate and RateStatus are looked up, through
        /// GetSlave in SetValuesForControls.
        /// </summary>
        private class CIDS
        {
            public const string backcolor = "backcolor";
            public const string ratebackbolor = "RateBackColor";
            public const string serviceList = "serviceList";
            public const string link = "link";
            public const string visible = "visible";
            public const string Rate = "Rate";
            public const string RateStatus = "RateStatus";
        }


        /// <summary>
        /// Looks up text in the "DeviceRanking" translation context. The static group titles below
        /// use it as dictionary keys.
        /// </summary>
        public static string tr(string text) { return Translator.Translate("DeviceRanking", text); }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }
        private static ClassInfo m_classInfo = null;

        /// <summary>
        /// Builds the ClassInfo lazily and keeps it for the process. Both factories return a new
        /// manager, but only createControl passes true, so only that path creates a
        /// DeviceRatingGraph and turns off auto-save.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("devicerankingcm");
                m_classInfo.createControl = delegate (Attributes attr) { return new DeviceRankingCM(true); };
                m_classInfo.createWebControl = delegate (Attributes attr) { return new DeviceRankingCM(false); };
            }

            return m_classInfo;
        }

        /// <summary>
        /// With false, m_control stays unset, so any code that uses DControl must allow for it
        /// being null.
        /// </summary>
        public DeviceRankingCM(bool createControl)
        {
            if (createControl)
            {
                m_control = new DeviceRatingGraph();
                SupportAutoSave = false;
            }
        }

        /// <summary>
        /// Holds one value collection per device, plus the two-way map between service labels and
        /// control ids. Reset clears it, and ProcessReceivedValuesFromValueForwarder fills it.
        /// </summary>
        private CmConfNetworkServices.DeviceValueCollection m_deviceValueCollection = new CmConfNetworkServices.DeviceValueCollection();
        /// <summary>
        /// Every service entry whose checkbox was toggled since the last Reset; a service toggled
        /// twice is added twice. SaveValues reads it to decide which items to write.
        /// </summary>
        private List<ServiceEntry> m_changedServices = new List<ServiceEntry>();
        /// <summary>
        /// Set once the table valuemaps have been pushed. Reset clears it so that the next load
        /// rebuilds them.
        /// </summary>
        bool m_tablesInited = false;
        private ServiceList m_serviceList;

        Random rnd = new Random();

        /// <summary>
        /// Groups the controls of one service row (warn icon, label, status, port, edit button).
        /// RegisterControl fills them by reflection, using the property name parsed from the
        /// control key.
        /// </summary>
        private class ServiceStatus: IReflectionAware
        {
            private LogicDynTabPage m_parentControl;

            private IDynControl m_warnIcon;
            /// <summary>
            /// Each slot getter creates a DummyDynControl on first access, so callers can set
            /// properties on a missing control without null checks. The same pattern repeats for
            /// Label, Status, Port and Edit.
            /// </summary>
            public IDynControl WarnIcon
            {
                get
                {
                    if (m_warnIcon == null)
                    {
                        m_warnIcon = new DummyDynControl();
                        m_warnIcon.Info.IDynParentControl = m_parentControl;
                    }
                    return m_warnIcon;
                }
                set { m_warnIcon = value; }
            }

            private IDynControl m_label;
            public IDynControl Label
            {
                get
                {
                    if (m_label == null)
                    {
                        m_label = new DummyDynControl();
                        m_label.Info.IDynParentControl = m_parentControl;
                    }
                    return m_label;
                }
                set { m_label = value; }
            }

            private IDynControl m_status;
            public IDynControl Status
            {
                get
                {
                    if (m_status == null)
                    {
                        m_status = new DummyDynControl();
                        m_status.Info.IDynParentControl = m_parentControl;
                    }
                    return m_status;
                }
                set { m_status = value; }
            }

            private IDynControl m_port;
            public IDynControl Port
            {
                get
                {
                    if (m_port == null)
                    {
                        m_port = new DummyDynControl();
                        m_port.Info.IDynParentControl = m_parentControl;
                    }
                    return m_port;
                }
                set { m_port = value; }
            }

            private IDynControl m_edit;
            public IDynControl Edit
            {
                get
                {
                    if (m_edit == null)
                    {
                        m_edit = new DummyDynControl();
                        m_edit.Info.IDynParentControl = m_parentControl;
                    }
                    return m_edit;
                }
                set { m_edit = value; }
            }

            /// <summary>
            /// True when no slot holds a real control. Dummies count as empty, so slots created
            /// only by getters do not keep the entry alive after deregistration.
            /// </summary>
            public bool Empty()
            {
                return (m_warnIcon == null || m_warnIcon is DummyDynControl) 
                    && (m_label == null || m_label is DummyDynControl)
                    && (m_status == null || m_status is DummyDynControl)
                    && (m_port == null || m_port is DummyDynControl)
                    && (m_edit == null || m_edit is DummyDynControl);
            }
            
            public string Name = string.Empty;

            public ServiceStatus(string name, LogicDynTabPage parentControl)
            {
                Name = name;
                m_parentControl = parentControl;
            }

        }
        /// <summary>
        /// Keyed by the service key parsed from the control key. An entry appears with the first
        /// registered control of a service and goes when all its real controls are deregistered.
        /// </summary>
        private Dictionary<string, ServiceStatus> Services2Controls = new Dictionary<string, ServiceStatus>();
        /// <summary>
        /// One slot per service group table. A valuemap control is stored under the first group
        /// name its key starts with, and these names also index ServiceList.ServciesByGroup when
        /// the valuemaps are built.
        /// </summary>
        private Dictionary<string, IDynControl> TableControls = new Dictionary<string, IDynControl> 
        {
            {"Discovery", null },
            {"Environment", null },
            {"Streaming", null },
            {"Miscellaneous", null },
            {"Services", null },
        };


        /// <summary>
        /// Sends one combined write per device, holding every changed service that device also
        /// reports. The payload is the concatenated write bytes of those items, and devices that
        /// report none of the changed services get no write.
        /// </summary>
        public override void SaveValues()
        {
            BeginSave();

            foreach (var kvp in m_deviceValueCollection)
            {
                var confs = new List<RcppTools.ConfNetworkServicesItem>();
                // Looks each changed service up by label in this device's own parsed list, so the
                // Enable flag is set on that device's item and not on a shared copy.
                foreach (var changed in m_changedServices)
                {
                    var item = kvp.Value.ConfNetworkServices.Get(changed.Label);
                    if (item != null)
                    {
                        // Enable is 1 only for status On; Off, Unknown and Multiple are all
                        // written as 0.
                        item.Enable = (uint)(changed.Info.Status == ServiceStatusEnum.On ? 1 : 0);
                        confs.Add(item);
                    }
                }
                if (confs.Count > 0)
                {
                    var buf = new List<byte>();
                    foreach (var conf in confs)
                        buf.AddRange(conf.GetByteArrayForWrite());
                    // Counts the write as an outstanding request before it is issued, in the same
                    // way the base class tracks loads.
                    m_requestCount++;
                    kvp.Key.WriteDeviceValue((OpCode)0x0C620C31, 0, buf.ToArray(), GetValueOptions());
                }
            }

            EndSave();
        }

        /// <summary>
        /// Holds the fraction of disabled services for each group, keyed by the translated group
        /// title. The -1 values stand until SetValuesForControls fills them in, and the diagram
        /// receives this dictionary.
        /// </summary>
        private Dictionary<string, float> m_configCheck = new Dictionary<string, float>
        {
            {SecuredConnections, -1f },
            {NotDiscoverable, -1f },
            {LegacyServices, -1f },
        };

        /// <summary>
        /// Services whose status is copied from the device's HTTPS status in SetServiceValues.
        /// </summary>
        static List<String> ServicesOverHTTPS = new List<String>() { "RTSPoverHTTPS", "RCPoverHTTPS" };
        /// <summary>
        /// The access services. In SetValuesForControls the last one still counted as enabled gets
        /// its checkbox locked.
        /// </summary>
        static List<String> AccessServices = new List<String>() { "HTTP", "HTTPS", "RCP" };
        /// <summary>
        /// Certificate-backed service entries. CheckValuesRecieved waits until each of them has as
        /// many validation results as certificates.
        /// </summary>
        private static readonly string[] CertificateServices = new string[] { "ConnectionServer", "ConnectionClient", "Certificates" };
  
        /// <summary>
        /// Static initializers run in textual order, so these three titles must stay above
        /// configCheckGroups and configCheckInfo; otherwise those dictionaries would be built with
        /// null keys.
        /// </summary>
        static string SecuredConnections = tr("Protocol support");
        static string NotDiscoverable = tr("Discovery");
        static string LegacyServices = tr("Legacy protocols");
        /// <summary>
        /// The service labels that each rating group is scored on. A label that the device list
        /// does not contain still counts in the group size.
        /// </summary>
        static Dictionary<string, List<string>> configCheckGroups = new Dictionary<string, List<string>>
        {
            {SecuredConnections, new List<string> {"HTTP", "RTSP", "RCP", "iscsiRec", "ISCSI" }},
            {NotDiscoverable,  new List<string> {"Discover","ONVIF Discover","UPNP" }},
            {LegacyServices,  new List<string> {"TELNET","NTP Server","SNMP","FTP"}}
        };
        /// <summary>
        /// Tooltip text per group, made of the translated service names joined with CRLF, and
        /// passed to the diagram with m_configCheck.
        /// </summary>
        static Dictionary<string, string> configCheckInfo = new Dictionary<string, string>
        {
            {SecuredConnections, String.Format("{0}\r\n{1}\r\n{2}\r\n{3}", ServiceList.Translations["HTTP"],ServiceList.Translations["RTSP"],ServiceList.Translations["iscsiRec"],ServiceList.Translations["ISCSI"]) },
            {NotDiscoverable, String.Format("{0}\r\n{1}\r\n{2}", ServiceList.Translations["Discover"], ServiceList.Translations["ONVIF Discover"], ServiceList.Translations["UPNP"]) },
            {LegacyServices, String.Format("{0}\r\n{1}\r\n{2}\r\n{3}", ServiceList.Translations["TELNET"],ServiceList.Translations["NTP Server"],ServiceList.Translations["SNMP"],ServiceList.Translations["FTP"]) }
        };

        /// <summary>
        /// Storage state per device URL ID. LoadValues creates it once and refills it on every
        /// load, and GetTargetMode reads it.
        /// </summary>
        private ConcurrentDictionary<string, DeviceStorageInfo> m_storageInfo;

        /// <summary>
        /// The registered certificate list control. CheckValuesRecieved does not finish loading
        /// while this is null or not yet Loaded.
        /// </summary>
        private Certificates.Certificates certificates = null;

        /// <summary>
        /// Parses each device's network-service list, counts how many devices report each label,
        /// and gives consecutive control ids only to labels that every device has. It then applies
        /// each device's Enable flag and non-zero port to the matching ServiceList entry.
        /// </summary>
        private void ProcessReceivedValuesFromValueForwarder()
        {
            var devices = this.Info.IDynParentControl.IResourceView.Targets.Devices;
            var intersectedServices = new Dictionary<string, int>();
            foreach (var device in devices)
            {
                // Intersect service brute force step.
                var vc = m_deviceValueCollection.CreateAddValueCollection(device);
                // A device with no value here adds nothing to the counts. Its labels then cannot
                // reach the device count, so no service gets a control id.
                var confNetworkServicesOpw = device.GetDeviceValue(0x0c62);
                if (confNetworkServicesOpw != null)
                {
                    vc.ConfNetworkServices = new ConfNetworkServices(confNetworkServicesOpw.GetByteArray(0));

                    foreach (var item in vc.ConfNetworkServices.Items)
                    {
                        // Counts each label once per occurrence. Example: with three devices where
                        // "FTP" appears on all three and "UPNP" on two, FTP ends at 3 and UPNP at
                        // 2.
                        int curCount = 0;
                        if (!intersectedServices.TryGetValue(item.Label, out curCount))
                            intersectedServices.Add(item.Label, 1);
                        else
                            intersectedServices[item.Label] = ++curCount;
                    }
                }
            }

            // Ids start at 1, and both maps receive every id, so lookups work from either side.
            int ctr = 1; // control id '0' is reserved
            foreach (var srvi in intersectedServices)
            {
                // Continuing the example, only FTP matches the device count of 3 and gets id 1;
                // UPNP is left without an id.
                if (srvi.Value == devices.Count()) // count matches key was found for each device.
                {
                    m_deviceValueCollection.ControlIdByServiceLabel.Add(srvi.Key, ctr);
                    m_deviceValueCollection.ServiceLabelByControlId.Add(ctr, srvi.Key);

                    ctr++;
                }
            }
            // End of intersect service brute force step.

            // update service status list:
            foreach (var kvp in m_deviceValueCollection)
            {
                // Entries without a parsed service list are skipped, so a device that sent no
                // service value leaves the ServiceList entries untouched.
                var vc = kvp.Value;
                if (vc != null && vc.ConfNetworkServices != null)
                {
                    foreach (var item in vc.ConfNetworkServices.Items)
                    {
                        ServiceEntry se;
                        // Only labels that ServiceList already knows are updated; any other label
                        // from the device is ignored.
                        if (m_serviceList.TryGetService(item.Label, out se))
                        {
                            if (se != null)
                            {
                                se.Info.Status = (item.Enable > 0 ? ServiceStatusEnum.On : ServiceStatusEnum.Off);
                                // Ports are collected without duplicates, and 0 is never added.
                                // Two devices with the same port add it once.
                                if (item.UdpTcpPort != 0 && !se.Ports.Contains((ushort)item.UdpTcpPort))
                                    se.Ports.Add((ushort)item.UdpTcpPort);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Resets state, rebuilds the ServiceList for the current devices and starts one value
        /// forwarder task per device. ValueForwarderDoneRead receives the replies.
        /// </summary>
        public override void LoadValues()
        {
            Reset();
            SetState(ControlState.Loading);
            var devices = this.Info.IDynParentControl.IResourceView.Targets.Devices;
            m_serviceList = new ServiceList(devices);
            SeciuritySettings.Load();
            // BeginLoad and EndLoad bracket the task creation so that the base class counts the
            // requests these tasks make.
            BeginLoad(1);
            // The extra values are requested only when the lowest firmware among the selected
            // devices is at or above each threshold, so one older device drops them for all.
            bool fw1584 = RcppUtil.GetMinimalFirmwareVersion(devices) >= 1584;
            bool fw1600 = RcppUtil.GetMinimalFirmwareVersion(devices) >= 1600;
            var values = new List<ForwarderValue>
            {
                new ForwarderValue((OpCode)0x0C620C30, 0, 1, 5000, 0),
                new ForwarderValue((OpCode)0x0C4E0130, 0, 1, 5000, 0),
                new ForwarderValue((OpCode)0x0A180230, 0, 1, 5000, 0),
                new ForwarderValue((OpCode)0x09EB0130, 0, 1, 5000, 0),
                new ForwarderValue((OpCode)0x0C560230, 0, 1, 5000, 0),
                new ForwarderValue((OpCode)0x0A370C30, 0, 1, 5000, 0),
            };
            if (fw1600)
            {
                values.Add(new ForwarderValue((OpCode)0x0C670030, 0, 1, 5000, 0));
            }
            if (fw1584)
            {
                values.Add(new ForwarderValue((OpCode)0x0BE30C30, 0, 1, 5000, 0));
                values.Add(new ForwarderValue((OpCode)0x0BDC0C30, 0, 1, 5000, 0));
            }
            if (m_storageInfo == null)
            {
                m_storageInfo = new ConcurrentDictionary<string, DeviceStorageInfo>();
            }
            // The same value list goes to every device, so one device that supports stealth mode
            // makes all devices request the stealth value.
            foreach (var device in devices)
            {
                ConfDeviceCapabilities caps;
                if (device.Capabilities.TryGetRcpp(out caps) && caps.SupportStealthMode)
                {
                    values.Add(new ForwarderValue((OpCode)0x0D2F0830, 0, 1, 5000, 0));
                }
            }
            foreach (var device in devices)
            {
                // The entry is replaced on every load, so GetTargetMode parses the storage list
                // fresh from the newly read value.
                m_storageInfo[device.URL.ID] = new DeviceStorageInfo(device, null, null);
                new ValueForwarderLoadTask(this, device, values, ValueForwarderDoneRead);
            }
            EndLoad();
        }

        /// <summary>
        /// ORs together the recording target modes of the storages that the device's recording
        /// spans use. It returns Off when the device has no storage entry and Unchanged when no
        /// storage list can be built.
        /// </summary>
        private StorageManager.RecordingTargetMode GetTargetMode(IDevice device)
        {
            DeviceStorageInfo info = null;
            var primaryMode = StorageManager.RecordingTargetMode.Off;
            var secondaryMode = StorageManager.RecordingTargetMode.Off;
            if (m_storageInfo.TryGetValue(device.URL.ID, out info))
            {
                // The storage list is parsed lazily on first call, from the storage value read
                // during load. If that value is missing, the list stays empty.
                if (info.StorageList == null)
                {
                    info.StorageList = new StorageList(info.Device);
                    var storageValue = device.GetDeviceValue((OpCode)0x0A370C30);
                    byte[] buf = null;
                    if (storageValue != null)
                        buf = storageValue.GetByteArray(0);
                    if (buf != null)
                        info.StorageList.ParseConfStorageList(buf);
                }
                if (info.StorageList == null || info.StorageList.Storage == null)
                    return StorageManager.RecordingTargetMode.Unchanged;

                foreach (var storage in info.StorageList.Storage)
                {
                    // Local targets take the device's own IP, so the span comparison below matches
                    // them by address like the remote ones.
                    var target = StorageManager.Target.GetTarget(storage, info.StorageMap);
                    if (target.IsLocal)
                        storage.ipAddress = info.DevIP;
                    info.StorageMap[target] = storage;
                    // Span data for recording 0 feeds the primary mode and recording 1 the
                    // secondary. A storage counts when IP, target index and LUN all equal those of
                    // a span.
                    var primarySpans = info.SpanMgr.GetRecSpanData(0);
                    if (primarySpans != null)
                    {
                        foreach (var span in primarySpans)
                        {
                            if (span.storageIp == storage.ipAddress && span.targetIdx == storage.targetIdx && span.lun == storage.lun)
                                primaryMode |= target.TargetMode;
                        }
                        foreach (var span in info.SpanMgr.GetRecSpanData(1))
                        {
                            if (span.storageIp == storage.ipAddress && span.targetIdx == storage.targetIdx && span.lun == storage.lun)
                                secondaryMode |= target.TargetMode;
                        }
                    }
                    else if (!storage.newlyAdd && info.RecMgnt == 0)
                    {
                        // Without span data, a storage that is not newly added counts as primary
                        // only when RecMgnt is 0.
                        primaryMode |= target.TargetMode;
                    }
                }
            }
            // Example: one span on an iSCSI1 target and another on an iSCSI2 target give both
            // flags, which SetServiceValues reports as iscsiRec On.
            return primaryMode | secondaryMode;
        }

        /// <summary>
        /// Only RcppDevice instances carry TLS certificates, so for other devices the connection
        /// certificate entries keep their current state.
        /// </summary>
        private void ValidateConnectionCerts(IDevice device)
        {
            var rcppDevice = device as RcppDevice;
            if(rcppDevice == null)
                return;
            GenericEntry<CertificateInfo> se;
            var serverCert = rcppDevice.TLS.ServerCertificate;
            var clientCert = rcppDevice.TLS.ClientCertificate;


            if (m_serviceList.TryGetService("ConnectionClient", out se))
            {
                if (se != null)
                {
                    // Marks the entry as initialized before it checks for a certificate, so a
                    // device without one still counts as checked.
                    se.Info.Initialized = true;
                    if (clientCert.Count() > 0)

                    {
                        // device is client!
                        se.Info.TotalCertificates = 1;
                        // Registers the thumbprint before the asynchronous trust calculation
                        // starts. TotalCertificates is 1, so CheckValuesRecieved waits for exactly
                        // one result on this entry.
                        se.Info.AddToValidation(clientCert.FirstOrDefault().Thumbprint);
                        CMSecurity.CalculateTrustLevel(new List<X509Certificate2>(clientCert), System.Net.Security.SslPolicyErrors.None, ClientCertificateValidationFinished, device);
                    }

                }
            }
            if (m_serviceList.TryGetService("ConnectionServer", out se) && se != null)
            {
                se.Info.Initialized = true;
                // Follows the client-side steps above; the result arrives through
                // ServerCertificateValidationFinished.
                if (serverCert.Count() > 0)
                {
                    // device is server!
                    var srvCert = serverCert!=null?serverCert.FirstOrDefault():null;
                    if (srvCert != null)
                    {
                        se.Info.TotalCertificates = 1;
                        se.Info.AddToValidation(srvCert.Thumbprint);
                        CMSecurity.CalculateTrustLevel(new List<X509Certificate2>(serverCert), System.Net.Security.SslPolicyErrors.None, ServerCertificateValidationFinished, device);
                    }
                }
            }
        }
        // Set values for services that are checked based on device functionalities
        private void SetServiceValues(IDevice device)
        {
            ServiceEntry se;
            // Ping: ON for older firmware, else get current value
            if(m_serviceList.TryGetService("Ping Response", out se))
            {
                // Firmware below 1616 always reports Ping On. Newer firmware uses the device's own
                // flag and falls back to On when the device does not list the service.
                var pingStatus = ServiceStatusEnum.On;
                if ((device.SWVersionInt) >= 1616)
                {
                    pingStatus = GetServiceStatus("Ping Response", device);
                    if (pingStatus == ServiceStatusEnum.Unknown)
                    {
                        pingStatus = ServiceStatusEnum.On;
                    }
                }
                se.Info.Status = pingStatus;
            }
            // iscsiRec
            if(m_serviceList.TryGetService("iscsiRec", out se))
            {
                // iscsiRec is derived from storage use, not from a service flag: it is On when
                // either iSCSI target mode is in use.
                var recMode = GetTargetMode(device);
                se.Info.Status = (recMode.HasFlag(StorageManager.RecordingTargetMode.iSCSI1) || recMode.HasFlag(StorageManager.RecordingTargetMode.iSCSI2))?ServiceStatusEnum.On:ServiceStatusEnum.Off;
            }
            // The HTTPS status is copied to RTSPoverHTTPS and RCPoverHTTPS. If HTTPS is Unknown,
            // they become Unknown too and their rows are hidden later.
            var m_httpsEnabled = GetServiceStatus("HTTPS", device);
            // Partial set those dependent from https enabled.
            foreach (var sh in ServicesOverHTTPS)
            {
                if (m_serviceList.TryGetService(sh, out se))
                {
                    se.Info.Status = m_httpsEnabled;
                }
            }
            // HTTPS is read-only in this view.
            if (m_serviceList.TryGetService("HTTPS", out se))
            {
                se.Info.ReadOnly = true;
            }
            // TELNET
            if (m_serviceList.TryGetService("TELNET", out se))
            {
                // The fallback below applies only when the device does not list TELNET. Then
                // TELNET is read-only and counts as On only for firmware below 1552 with a
                // non-zero port read from the device.
                var telnet = GetServiceStatus("TELNET", device);
                if(telnet == ServiceStatusEnum.Unknown)
                {
                    se.Info.ReadOnly = true;

                    var res = device.GetDeviceValue((OpCode)0x0A180230);
                    UInt16 telnetport = 0;
                    if (res != null)
                    {
                        telnetport = (UInt16)res.GetUInt32(0);
                    }
                    // Example: firmware 1500 with port 23 gives On, while firmware 1600 with the
                    // same port gives Off.
                    se.Info.Status = (RcppUtil.IsDeviceFirmwareVersion(device, "<", 1552) && telnetport > 0) ? ServiceStatusEnum.On : ServiceStatusEnum.Off;
                    if(telnetport!=0 && !se.Ports.Contains(telnetport))
                        se.Ports.Add(telnetport);
                }
            }
            // FTP
            if (m_serviceList.TryGetService("FTP", out se))
            {
                // FTP that the device does not list is shown as read-only and Off, with port 21
                // added to its port list.
                var ftp = GetServiceStatus("FTP", device);
                if (ftp == ServiceStatusEnum.Unknown)
                {
                    se.Info.ReadOnly = true;
                    se.Info.Status = ServiceStatusEnum.Off;
                    if(!se.Ports.Contains(21))
                        se.Ports.Add(21);
                }
            }
        }

        /// <summary>
        /// Completion callback for each forwarder task. Work starts only when the reply count
        /// reaches the request count, so it runs once per load.
        /// </summary>
        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            // A frozen manager ignores replies but still does not count them.
            if (State == ControlState.Freeze)
                return;

            AddErrorMessages(args);
            ReceivedCount++;
            if (ReceivedCount == RequestCount)
            {
                // Every ServiceList entry is reset before the merge, so states from an earlier
                // load do not mix with the new replies.
                foreach (var svc in m_serviceList.Services.Values)
                {
                    svc.Reset();
                }
                if (State != ControlState.Error)
                {

                    // The order matters: the merged service lists must exist before
                    // SetServiceValues reads them through GetServiceStatus, and both must finish
                    // before SetValuesForControls runs.
                    ProcessReceivedValuesFromValueForwarder();

                    var minVersion = RcppUtil.GetMaximalFirmwareVersion(this.Info.IDynParentControl.IResourceView.Targets.Devices);
                    ServiceEntry se = null;
                    if (m_serviceList.TryGetService("Ping Response", out se))
                    {
                        // The Ping checkbox is read-only while the firmware version from
                        // GetMaximalFirmwareVersion is below 1616.
                        se.Info.ReadOnly = (minVersion < 1616);
                    }
                    foreach (var device1 in this.Info.IDynParentControl.IResourceView.Targets.Devices)
                    {
                        // Certificate checks start here but finish asynchronously, so loading
                        // completes in CheckValuesRecieved and not in this callback.
                        ValidateConnectionCerts(device1);
                        SetServiceValues(device1);
                    }
                    SetValuesForControls();
                    CheckValuesRecieved();
                }
                else
                {
                    // find controls used in THIS view.
                    List<IDynControl> customGroupControls = new List<IDynControl>();
                    // On error, the top-level parent of every registered control and attribute
                    // target is collected. Each distinct group then shows the error message once.
                    foreach (var keyValuePair in m_registeredControlsByKey)
                    {
                        customGroupControls.Add(GetTopMostParent(keyValuePair.Value));
                    }

                    foreach (var keyValuePair in m_registredAttibutesByKey)
                    {
                        foreach (var ari in keyValuePair.Value)
                        {
                            customGroupControls.Add(GetTopMostParent(ari.TargetIDynControl));
                        }
                    }
                    // send messages.
                    var distGroups = customGroupControls.Where(x => x != null).Distinct();
                    // Null parents are filtered out and duplicates removed, so a group shared by
                    // several controls gets one message.
                    foreach (var group in distGroups)
                    {
                        SetErrorMessageInGroup(group);
                    }
                }
            }
        }

        /// <summary>
        /// Walks ParentControl links up to the root. It returns null for a null control and the
        /// control itself when it has no parent.
        /// </summary>
        private IDynControl GetTopMostParent(IDynControl control)
        {
            if (control == null)
                return null;
            if(control.ParentControl == null)
                return control;
            return GetTopMostParent(control.ParentControl);
        }

        /// <summary>
        /// Builds a valuemap string as safe-key=translated-label pairs joined with '|', for the
        /// services whose label is in names, in ServiceList order. Example: two matches give
        /// "HTTP=…|FTP=…".
        /// </summary>
        private string GetVM(string[] names)
        {
            StringBuilder vm = new StringBuilder();
            foreach (Entry kvp in m_serviceList.Services.Values.Where(kvp => names.Contains(kvp.Label)))
            {
                if (vm.Length > 0)
                    vm.Append('|');
                vm.Append($"{ ControlManagerTools.GetSafeKey(kvp.Label) }={kvp.LabelTranslated}");
            }
            return vm.ToString();
        }

        /// <summary>
        /// Besides base registration, it wires up the certificate control and the group tables, and
        /// places the control into its service row by key.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);
            if (key == "Certificates" && iDynControl is Britetec.VidosLite.ConfigManager.Certificates.Certificates)
            {
                certificates = iDynControl as Britetec.VidosLite.ConfigManager.Certificates.Certificates;
                // Removes the handler before adding it, so registering the same control twice
                // still leaves a single subscription.
                certificates.changed -= Certificates_valueReceived;
                certificates.changed += Certificates_valueReceived;
            }
            if (attibuteName == "valuemap")
            {
                lock (TableControls)
                {
                    // Keys are matched by prefix, and the first table name that the key starts
                    // with wins.
                    var tableKey = TableControls.Keys.FirstOrDefault(k => key.StartsWith(k));
                    if(!String.IsNullOrEmpty(tableKey))
                        TableControls[tableKey] = iDynControl;
                }
            }
            // The parsed Name selects the ServiceStatus property by reflection. For example, Name
            // "Status" fills the Status slot, and a name with no such property is ignored.
            var keyparts = ControlManagerTools.Parse(key);
            if (!string.IsNullOrEmpty(keyparts.Key) && !string.IsNullOrEmpty(keyparts.Name))
            {
                ServiceStatus ss = null;
                if (!Services2Controls.TryGetValue(keyparts.Key, out ss))
                {
                    ss = new ServiceStatus(keyparts.Key, this.Info.IDynParentControl);
                    Services2Controls.Add(keyparts.Key, ss);
                }
                var prop = ss.GetType().GetProperty(keyparts.Name);
                if (prop != null)
                {
                    prop.SetValue(ss, iDynControl);
                }
            }
        }

        /// <summary>
        /// Reverses RegisterControl. The certificate and table slots are cleared only if they still
        /// hold this same control, so deregistering a replaced control leaves the newer one in
        /// place.
        /// </summary>
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);
            if (key == "Certificates" && certificates == iDynControl)
            {
                certificates.changed -= Certificates_valueReceived;
                certificates = null;
            }
            if (attibuteName == "valuemap")
            {
                lock (TableControls)
                {
                    var tableKey = TableControls.Keys.FirstOrDefault(k => key.StartsWith(k));
                    if (!String.IsNullOrEmpty(tableKey) && TableControls.ContainsKey(tableKey) && TableControls[tableKey] == iDynControl)
                        TableControls[tableKey] = null;
                }
            }
            var keyparts = ControlManagerTools.Parse(key);
            ServiceStatus ss = null;
            if (!string.IsNullOrEmpty(keyparts.Key) && !string.IsNullOrEmpty(keyparts.Name) && Services2Controls.TryGetValue(keyparts.Key, out ss) && ss != null)
            {
                var prop = ss.GetType().GetProperty(keyparts.Name);
                if (prop != null)
                {
                    prop.SetValue(ss, null);
                }
                // The row is dropped only when no real control is left in any slot.
                if (ss.Empty())
                {
                    Services2Controls.Remove(keyparts.Key);
                }
            }
        }

        /// <summary>
        /// A checkbox edit updates the matching service entry and records it for saving. An Edit
        /// control opens the service's configuration page.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            var cb = iDynControl as IDynCheckBox;
            if (cb != null)
            {
                IsValueChanged = true;

                // Finds every row whose Status slot is this checkbox. Each entry is reset before
                // its new status is set, so values merged from several devices are replaced by the
                // user's choice.
                foreach (var s in Services2Controls.Where(k => k.Value.Status == iDynControl))
                {
                    var item = m_serviceList.Services.Values.FirstOrDefault(kvp => kvp.Key == s.Key);
                    var si = item as ServiceEntry;
                    if (si != null)
                    {
                        si.Reset();
                        si.Info.Status = (cb.Checked ? ServiceStatusEnum.On : ServiceStatusEnum.Off);
                        m_changedServices.Add(si);
                    }
                }

                SetValuesForControls();
            }

            // navigate config by service name depending on current value of current control value.
            var service = Services2Controls.FirstOrDefault(s => s.Value.Edit == iDynControl);
            // FirstOrDefault on a dictionary returns a default pair when nothing matches, so a
            // null Value means the changed control is no Edit button.
            if (service.Value != null)
            {
                var mm = m_serviceList.Services.Values.FirstOrDefault(s => s.Key == service.Key);
                if (mm != null)
                {
                    this.Info.SelectPage(mm.ConfigPage);
                }
            }

            // Requests a reset on the next cycle after any change handled here.
            m_needReset = true;
        }

        /// <summary>
        /// Reads one device's own flag for a label: On if Enable is above 0, otherwise Off. It
        /// returns Unknown when the device has no parsed list, the list is empty or the label is
        /// absent.
        /// </summary>
        private ServiceStatusEnum GetServiceStatus(string label, IDevice device)
        {
            ServiceStatusEnum retval = ServiceStatusEnum.Unknown;
            if (m_deviceValueCollection == null)
                return retval;
            var set = m_deviceValueCollection.GetValueCollection(device);
            if (set == null || set.ConfNetworkServices == null || set.ConfNetworkServices.Items.Count == 0)
                return retval;

            var srv = set.ConfNetworkServices.Items.FirstOrDefault(i => (i.Label == label));
            if (srv != null)
            {
              retval = (srv.Enable > 0 ? ServiceStatusEnum.On : ServiceStatusEnum.Off);
            }
            return retval;
        }

        /// <summary>
        /// These three callbacks only bind the ServiceList entry name for the shared handler below.
        /// </summary>
        protected  void ServerCertificateValidationFinished(X509Certificate2Collection certificates, CMSecurity.TrustLevel trustLevel, string errorMessage)
        {
             CertificateValidationFinished(certificates, trustLevel, errorMessage, "ConnectionServer");
        }

        protected void ClientCertificateValidationFinished(X509Certificate2Collection certificates, CMSecurity.TrustLevel trustLevel, string errorMessage)
        {
            CertificateValidationFinished(certificates, trustLevel, errorMessage, "ConnectionClient");
        }

        protected void DeviceCertificateValidationFinished(X509Certificate2Collection certificates, CMSecurity.TrustLevel trustLevel, string errorMessage)
        {
            CertificateValidationFinished(certificates, trustLevel, errorMessage, "Certificates");
        }

        /// <summary>
        /// Finishes loading once every forwarder reply is in, the certificate control is Loaded,
        /// and each certificate entry has as many results as certificates. Any missing condition
        /// returns quietly, and the next completion calls it again.
        /// </summary>
        private void CheckValuesRecieved()
        {
            if (ReceivedCount != RequestCount)
                return;
            if (m_serviceList == null || certificates  == null || certificates.State != ControlState.Loaded)
                return;
            GenericEntry<CertificateInfo> se = null;
            foreach (var service in CertificateServices)
            {
                if (m_serviceList.TryGetService(service, out se) && se!= null && se.Info!=null && se.Info.TotalCertificates != se.Info.Results.Count)
                    return;
            }
            // The final update runs through Info.Sync. The State check inside makes sure that
            // several calls passing the gate load the controls and send the received event only
            // once.
            Info.Sync.BeginInvoke(new Action(() => {
                if (State != ControlState.Loaded)
                {
                    SetValuesForControls();
                    SetState(ControlState.Loaded);
                    SendEventValueReceived();
                }
            }), null);
        }

        /// <summary>
        /// Records the trust result on the named entry and rechecks completion, all under the
        /// instance lock.
        /// </summary>
        protected void CertificateValidationFinished(X509Certificate2Collection certificates, CMSecurity.TrustLevel trustLevel, string errorMessage, string serviceName)
        {
            lock (this)
            {
                GenericEntry<CertificateInfo> se = null;
                if (m_serviceList.TryGetService(serviceName, out se))
                {
                    if (se != null)
                        se.Info.OnValidated(certificates, trustLevel, errorMessage);
                }
                CheckValuesRecieved();
            }
        }

        /// <summary>
        /// Runs only on the certificate control's change from Loading to Loaded. It queues a trust
        /// calculation for each listed certificate and rechecks completion.
        /// </summary>
        private void Certificates_valueReceived(IDynControl idc, ControlState old)
        {
            if (old != ControlState.Loading || idc.State != ControlState.Loaded)
                return;
            GenericEntry<CertificateInfo> service = null;
            if (m_serviceList.TryGetService("Certificates", out service) && service != null)
            {
                // The expected count is set before any result can arrive, so CheckValuesRecieved
                // cannot see equal counts while validations are still pending.
                service.Info.TotalCertificates = certificates.CertList.Count;
                foreach (var certInfo in certificates.CertList)
                {
                    // Thumbprints already in ToBeValidated are skipped, so a certificate reached
                    // both through GetCert's return and through the handed-over action is
                    // validated only once.
                    Action<X509Certificate2> act = (x509) =>
                    {
                        if (!service.Info.ToBeValidated.Contains(x509.Thumbprint))
                        {
                            service.Info.AddToValidation(x509.Thumbprint);
                            CMSecurity.CalculateTrustLevel (new List<X509Certificate2>{ x509 }, System.Net.Security.SslPolicyErrors.None, DeviceCertificateValidationFinished, null);
                        }
                    };
                    // The action goes to GetCert, and if a certificate comes back right away it is
                    // also run here.
                    var cert = certificates.DevValueCollection.GetCert(certInfo.Value, act);
                    if (cert != null)
                    {
                        act(cert);
                    }
                }
                CheckValuesRecieved();
            }
        }


        /// <summary>
        /// Pushes the service states into the row controls and rates them. It also updates the
        /// score, the group fractions and the stealth lock, and finally refreshes the diagram.
        /// </summary>
        private void SetValuesForControls()
        {
            if (State == ControlState.Freeze)
                return;
            SuspendLayout();
            lock (TableControls)
            {
                // Table valuemaps are written once per Reset. Tables registered after this point
                // do not get one until the next load.
                if (!m_tablesInited)
                {
                    m_tablesInited = true;
                    var tablekeys = new List<string>(TableControls.Keys);
                    foreach (var table in tablekeys)
                    {
                        IDynControl tablecm = null;
                        if (TableControls.TryGetValue(table, out tablecm))
                        {
                            if (tablecm != null)
                            {
                                tablecm.SetAttribute("valuemap", GetVM(ServiceList.ServciesByGroup[table]));
                            }
                        }
                    };
                }
            }
            try
            {
                // Starts at the best rating and takes the worst rating shown across the visible
                // rows.
                var rate = DeviceRating.APlus;

                foreach (var kvp in Services2Controls)
                {
                    var s = m_serviceList.Services.Values.FirstOrDefault(s1 => s1.Key == kvp.Key);
                    if (s != null)
                    {
                        var se = s as ServiceEntry;
                        // Slot getters return dummies for missing controls, so rows with only some
                        // controls registered still update without errors.
                        kvp.Value.Label.ValueString = s.LabelTranslated;
                        kvp.Value.Edit.Visible = !string.IsNullOrEmpty(s.ConfigPage);
                        kvp.Value.Status.AlwaysDisabled = s.InfoBase.ReadOnly;
                        var cb = kvp.Value.Status as IDynCheckBox;
                        if (cb != null)
                        {
                            kvp.Value.Status.ValueString = s.InfoBase.ValueString;
                            if (s.InfoBase.Multiple)
                            {
                                kvp.Value.Status.MultipleValue = true;
                            }
                            if (se != null)
                            {
                                // When all but one of the access services count as Multiple or not
                                // On, this checkbox is locked. Example: HTTP Off, HTTPS On, RCP
                                // Off gives 2 = 3 - 1, so HTTPS cannot be unchecked.
                                if(se.Info.Status == ServiceStatusEnum.On || se.Info.Status == ServiceStatusEnum.Multiple)
                                {
                                    var access = m_serviceList.Services.Where(x => AccessServices.Contains(x.Key)).Select(x => x.Value).Cast<ServiceEntry>();
                                    if (access.Contains(se))
                                    {
                                        var cntAllowed = access.Count(s0 => s0.Info.Multiple || s0.Info.Status!=ServiceStatusEnum.On);
                                        if(cntAllowed == (access.Count()) - 1)
                                        {
                                            kvp.Value.Status.AlwaysDisabled = true;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            kvp.Value.Status.ValueString = s.InfoBase?.DisplayString;
                        }
                        // Rows for services whose status is Unknown are hidden along with their
                        // label and warning icon.
                        if(se!=null && se.Info.Status == ServiceStatusEnum.Unknown)
                        {
                            SetControlRowVisible(kvp.Value.Status, false);
                            SetControlRowVisible(kvp.Value.Label, false);
                            SetControlRowVisible(kvp.Value.WarnIcon, false);
                        }
                        else
                        {
                            kvp.Value.Status.Visible = true;
                            kvp.Value.Label.Visible = true;

                            kvp.Value.Label.SetAttribute("tooltip", s.DecriptionMessage);
                            kvp.Value.Status.SetStatus(ControlStatus.Default, s.DecriptionMessage);

                            // For a known rating, F and D get the red icon and Error, C and B get
                            // warning icons, and ratings from A upward keep the default status
                            // with no image.
                            var sr = s.InfoBase.Rating;
                            if (sr != DeviceRating.Unknown)
                            {
                                var img = String.Empty;
                                var status = ControlStatus.Default;
                                switch (sr)
                                {
                                    case DeviceRating.F:
                                    case DeviceRating.D:
                                        {
                                            img = "StateErrorRed_24";
                                            status = ControlStatus.Error;
                                            break;
                                        }
                                    case DeviceRating.C:
                                        {
                                            img = "StateError_24";
                                            status = ControlStatus.Warning;
                                            break;
                                        }
                                    case DeviceRating.B:
                                        {
                                            img = "StateErrorYellow_24";
                                            status = ControlStatus.Warning;
                                            break;
                                        }

                                }
                                kvp.Value.WarnIcon.SetAttribute("image", img);
                                // The warning icon shows only for ratings ordered after A.
                                var visible = (sr > DeviceRating.A);
                                kvp.Value.WarnIcon.Visible = visible;
                                kvp.Value.WarnIcon.SetAttribute("tooltip", s.WarningMessage);
                                kvp.Value.Status.SetStatus(status, s.WarningMessage);

                                // Keeps the worst rating. Example: rows rated A, C and B leave
                                // rate at C.
                                if (sr > rate)
                                {
                                    rate = sr;
                                }
                            }
                            else
                            {
                                kvp.Value.WarnIcon.Visible = false;
                            }
                        }

                    }
                };
                var rateCtrl = GetSlave(CIDS.Rate);
                var statusCtrl = GetSlave(CIDS.RateStatus);
                var srate = Enum.GetName(rate.GetType(), rate);
                rateCtrl.SetAttribute("value", srate);
                statusCtrl.ValueString = srate;
                // The caption names the network type from the loaded security settings. The status
                // colour follows the overall rating: A or A+ validated, B or C warning, anything
                // else error.
                var statusString = string.Format(tr("Score in {0}"), RatingMethods.NetworkTypeName(SeciuritySettings.Network));
                rateCtrl.Info.Label = statusString;
                ControlStatus labelStatus = ControlStatus.Default;
                if (rate == DeviceRating.A || rate == DeviceRating.APlus)
                {
                    labelStatus = ControlStatus.Validated;
                }
                else if (rate == DeviceRating.B || rate == DeviceRating.C)
                {
                    labelStatus = ControlStatus.Warning;
                }
                else
                {
                    labelStatus = ControlStatus.Error;
                }
                statusCtrl.SetStatus(labelStatus, statusString);
                rateCtrl.ValueString = RateCalculator.BgMap[rate];

                // postprocess group checks
                foreach (var kvp in configCheckGroups)
                {
                    // Each group's value is the fraction of its listed services whose status is
                    // Off. Example: 2 of the 5 secured-connection services Off gives 0.4.
                    float count = kvp.Value.Count;
                    float cc = 0;
                    foreach (var si in kvp.Value)
                    {
                        Entry se = null;
                        if (m_serviceList.Services.TryGetValue(si, out se) && se != null)
                        {
                            var sse = se as ServiceEntry;
                            if (sse != null && sse.Info.Status == ServiceStatusEnum.Off)
                            {
                                cc++;
                            }
                        }
                    }
                    // A group with nothing Off would give 0, so it is raised to 0.05 for the
                    // diagram.
                    var lwEv = cc / count;
                    if (lwEv <= 0) // avoid full circle to look 'pretty' in sone cases
                        lwEv = 0.05f;
                    m_configCheck[kvp.Key] = lwEv;
                }
                // if any in all stealth device
                bool stealthMode = false;
                // Stealth mode counts as active if any selected device reports a non-zero stealth
                // value.
                foreach (var device in this.Info.IDynParentControl.IResourceView.Targets.Devices)
                {
                    if (stealthMode)
                        break;
                    var stm = device.GetDeviceValue((OpCode)0x0D2F0830);
                    if (stm != null && stm.GetUInt32(0) > 0)
                    {
                        stealthMode = true;
                    }
                }

                if(stealthMode)
                {
                    // Discovery services cannot be enabled
                    foreach(var discoveryService in ServiceList.ServciesByGroup["Discovery"])
                    {
                        ServiceStatus ss;
                        // Discovery service names have spaces replaced with underscores to match
                        // row keys, for example "ONVIF Discover" becomes "ONVIF_Discover".
                        // Matching rows are locked with an explanatory message.
                        if(Services2Controls.TryGetValue(discoveryService.Replace(" ", "_"), out ss))
                        {
                            ss.Status.AlwaysDisabled = true;
                            ss.Status.SetStatus(ControlStatus.Locked, "", tr("Stealth mode is active. Discovery services are disabled.\nTo revert Stealth Mode, a factory reset will be necessary."));
                        }
                    }
                }
                // update device rankings diagram
                if (DControl != null)
                    DControl.SetItems(m_configCheck, DeviceRankingCM.configCheckInfo);

            }
            catch (Exception)
            {
            }
            finally
            {
                // The layout resumes even when an exception was thrown, since SuspendLayout ran
                // before the try block.
                ResumeLayout();
            }

        }

        /// <summary>
        /// Besides the base reset, it drops the per-device values and pending edits and marks the
        /// tables for a valuemap rebuild.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_deviceValueCollection.Clear();
            m_changedServices.Clear();
            m_tablesInited = false;
        }

    }
}
