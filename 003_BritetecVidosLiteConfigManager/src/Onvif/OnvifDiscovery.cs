/*
 * Turns ONVIF discovery replies into NsDevice records stored in the shared m_devices collection,
 * keyed by URL. CreateUdpDeviceDiscoveryJob supplies the jobs. When a job finishes,
 * OnDiscoveryJobDone passes each received datagram to ParseReceivedData and then hands control to
 * the base with null data. ParseReceivedData keeps only replies that carry the job's ID and the
 * onvif.org marker. It reads scopes through GetScope and GetScopes, ranks the XAddrs URLs with
 * URLItem, fills in addresses, ports and the MAC, and may reclassify Ixdalin devices as RCPP
 * before storing them under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif {
    public class OnvifDiscovery : UdpDeviceDiscovery {

        /// <summary>
        /// When true, Ixdalin devices that are already listed are still processed even if the
        /// detection setting is off. The unicast subclass constructor sets it to true.
        /// </summary>
        protected bool m_createRcppDevices = false;
        protected static OnvifDiscovery m_instance = null;
        /// <summary>
        /// Created on first access; every later access returns the same object.
        /// </summary>
        public static OnvifDiscovery Instance {
            get {
                if (m_instance == null)
                    m_instance = new OnvifDiscovery();
                return m_instance;
            }
        }

        public const string UnknownHWid = "BAADF00D";
        /// <summary>
        /// Prefix removed from the reply's Address node before a MAC is derived from it.
        /// </summary>
        public const string hwIdUUIDPrefix = "urn:uuid:";

        private static string[] macs = new string[] { "000463", "00075F" };
        private string[] m_ixdalinDeviceList = new String[] { "Ixdalin", "RTEC", "DEF", "SNC-EMX50", "SNC-EMX50R" };
        /// <summary>
        /// IsIxdalinCamera compares these names case-insensitively and exactly against the device
        /// name.
        /// </summary>
        private string[] IxdalinDeviceList = new String[] { "Ixdalin", "RTEC", "DEF", "SNC-EMX50", "SNC-EMX50R" };

        /// <summary>
        /// MAC prefixes compared against the device MAC after its separators are removed.
        /// </summary>
        private string[] MacsIxdalin = new string[] { "000463", "00075F" };

        /// <summary>
        /// Always returns exactly one multicast job, and the mask is ignored. The new GUID becomes
        /// the job ID, and ParseReceivedData later requires that ID to appear in the reply text.
        /// </summary>
        public override IEnumerable<IUdpDeviceDiscoveryJob> CreateUdpDeviceDiscoveryJob(string ipAddressSrc, string mask) {
            var jobs = new List<IUdpDeviceDiscoveryJob>();
            jobs.Add(new MulticastOnvifDiscoveryJob(Guid.NewGuid().ToString(), ipAddressSrc));
            return jobs;
        }

        private bool IsIxdalinCamera(NsDevice device) {
            foreach(var element in IxdalinDeviceList) {
                if(element.Equals(device.Name, StringComparison.InvariantCultureIgnoreCase)) {
                    return true;
                }
            }

            // Keeps only letters and digits, so "00-04-63-12-34-56" becomes "000463123456", which
            // matches the "000463" prefix.
            string mac = new string(device.MacAddress.Where(x => char.IsLetterOrDigit(x)).ToArray());
            foreach(var element in MacsIxdalin) {
                if(mac.StartsWith(element, StringComparison.InvariantCultureIgnoreCase)) {
                    return true;
                }
            }
            return false;
        }

        // parsing content received from a devices
        private void ParseReceivedData(IUdpDeviceDiscoveryJob instance, byte[] data) {
            // decoding received data
            if((data == null) || (data.Length == 0))
                return;
            // Replies are decoded as UTF-8 before any text matching.
            string receivedString = Encoding.UTF8.GetString(data);


            // enable disable log
            if (CmLog.Active.HasFlag(LoggingCategory.ContentDiscoveryUDP)) {
                // The raw reply is logged only when the ContentDiscoveryUDP category is active,
                // although it is written under DiscoveryONVIF.
                CmLog.Log(LoggingCategory.DiscoveryONVIF, string.Format("OnvifDiscovery.ParseReceivedData, raw value: {0}", receivedString));
            }


            // Default device type; it is replaced further down only for Ixdalin devices.
            DeviceType dttp = DeviceType.Sirt;

            // check status
            if(!receivedString.Contains(instance.ID))
                return;
            // Together with the ID check above, this drops any reply not answering this job or
            // lacking the ONVIF namespace, and it does so without logging.
            if(!receivedString.Contains("//www.onvif.org")) {
                return;
            }

            // Receives the end position from GetScope, but the name, hardware and manufacturer
            // lookups each start at 0, so their order does not matter.
            int receivedStringPosition = 0;

            // create a new device
            NsDevice device = new NsDevice(dttp);
            device.DeviceClassType = DeviceClassType.Onvif;
            device.XmlDevDet = new XmlDeviceDetails(receivedString);
            device.XmlDevDet.ScanType = XmlDeviceDetails.ScanTypes.ONVIF;

            // find name and hardware
            device.Name = GetScope("name", receivedString, 0, ref receivedStringPosition).DecodetUrlText();
            device.Hardware = GetScope("hardware", receivedString, 0, ref receivedStringPosition).DecodetUrlText();
            device.Manufacturer = GetScope("manufacturer", receivedString, 0, ref receivedStringPosition).DecodetUrlText().GetManufacturerName();

            // Ports are reset here and filled from the XAddrs URLs below; HTTPS counts as enabled
            // only if a positive HTTPS port is found.
            device.XmlDevDet.RCPPort = 0;
            device.XmlDevDet.HTTPSPort = 0;
            device.XmlDevDet.HTTPSPortEnabled = false;

            // Find and save profiles
            List<string> profiles = GetScopes("Profile", receivedString);
            // Sorting happens after "Streaming" is shortened, so the scopes Streaming and G become
            // ["S", "G"], then "G, S".
            profiles.Sort();
            StringBuilder scopeString = new StringBuilder();
            foreach(string s in profiles) {
                if(scopeString.Length > 0)
                    scopeString.Append(", ");
                scopeString.Append(s);
            }
            device.XmlDevDet.OnvifProfiles = scopeString.ToString();

            // Start evaluating URLs
            string xAddrs = XmlTools.GetNodeValue(receivedString, "XAddrs");
            // Splits on single spaces; empty entries caused by repeated spaces are skipped in the
            // loop.
            string[] urls = xAddrs.Split(" ".ToCharArray());

            // Index 0 holds HTTPS URLs and index 1 holds HTTP URLs. Each list is sorted by
            // Priority, so Values[0] is the best candidate, and only the first URL seen for a
            // given priority is kept.
            SortedList<int, URLItem>[] toBeChecked = new SortedList<int, URLItem>[] { new SortedList<int, URLItem>(), new SortedList<int, URLItem>() };
            // add computed priority
            foreach(var onvif_address in urls) {
                if(string.IsNullOrEmpty(onvif_address))
                    continue;
                string currentOnvifAddress = onvif_address.Replace("/onvif/device_service", "");
                if(!currentOnvifAddress.IsValidURL())
                    continue;
                // skip site static addresses
                if(currentOnvifAddress.Contains("://169.254."))
                    continue;

                URLItem item = null;
                try {
                    item = new URLItem(currentOnvifAddress);
                }
                catch {
                    // URLs that the Url constructor or the net check rejects are dropped rather
                    // than aborting the whole reply.
                    continue;
                }

                // HTTPS URLs go to list 0 and all others to list 1.
                int selector = item.HTTPS ? 0 : 1;
                if(!toBeChecked[selector].ContainsKey(item.Priority)) {
                    toBeChecked[selector].Add(item.Priority, item);
                }
            }

            // in case the client - ndiscovery = unicast, let use ndiscovery ip address, onvif sometimes gives you bad ip address
            if(instance.Target != null) {
                // For jobs with a Target, the best URL of each list gets its IPv4 address replaced
                // by the probed address when it lies outside the local nets. Only Values[0] is
                // changed.
                foreach(var items in toBeChecked) {
                    if(items.Values.Count > 0) {
                        if(items.Values[0].BelongToMyNet == false) {
                            items.Values[0].URL.IpAddressV4 = instance.Target;
                        }
                    }
                }
            }


            // if all empty, return
            if(toBeChecked.All(x => x.Count == 0)) {
                // Rejected devices are logged; at this point device.URL has not yet been filled
                // from any XAddrs entry.
                if(CmLog.Active.HasFlag(LoggingCategory.DiscoveryONVIF)) {
                    var log = string.Format("OnvifDiscovery.ParseReceivedData, device found with invalid URL, reject: URL=\"{0}\"  MAC=\"{1}\"  Name=\"{2}\"  Hardware=\"{3}\"",
                            device.URL.URL, device.MacAddress, device.Name, device.Hardware);
                    CmLog.Log(LoggingCategory.DiscoveryONVIF, log);
                }
                return;
            }


            // The HTTPS list is visited first, then the HTTP list, each in priority order.
            // device.URL takes the first URL seen, which is the best HTTPS one if any exists. The
            // IP and port fields are overwritten on each pass, so the last matching URL of each
            // kind sets them.
            foreach(var items in toBeChecked) {
                foreach(var item in items.Values) {
                    var currentNewUrl = item.URL.URL;
                    Url url = item.URL;
                    if(string.IsNullOrEmpty(device.URL.URL) || (device.URL.URL == "0.0.0.0")) {
                        device.URL.URL = currentNewUrl;
                    }
                    if(item.IPv4) {
                        device.XmlDevDet.IpAddressV4 = url.Host;
                    }
                    else {
                        device.XmlDevDet.IpAddressV6 = url.Host;
                    }

                    if(!item.HTTPS) {
                        device.XmlDevDet.HTTPPort = url.Port;
                    }
                    else {
                        device.XmlDevDet.HTTPSPort = url.Port;
                        // HTTPS is marked enabled only when the URL carries a positive port.
                        if(device.XmlDevDet.HTTPSPort > 0)
                            device.XmlDevDet.HTTPSPortEnabled = true;
                    }
                }
            }


            // A device already known by URL ID supplies the MAC. Otherwise the ARP table is
            // queried for the device's IP.
            IDevice islistedDevice = DeviceManager.GetDeviceByUrlID(device.URL.ID);
            if(islistedDevice != null) {
                if(!string.IsNullOrEmpty(islistedDevice.MacAddress)) {
                    device.MacAddress = islistedDevice.MacAddress;
                }
            }
            else {
                string mac = string.Empty;
                if(ArpTable.GetMAC(device.URL.IpAddress, out mac)) {
                    device.MacAddress = mac;
                }
            }

            // Fallback MAC taken from the reply's Address node. For example,
            // "urn:uuid:00112233-4455-6677-8899-aabbccddeeff" has its prefix and dashes removed,
            // and the first 12 characters become "00-11-22-33-44-55". Without the prefix, the
            // first 12 characters are still used.
            if(string.IsNullOrEmpty(device.MacAddress)) {
                string hwAddress = XmlTools.GetNodeValue(receivedString, "Address");
                if(hwAddress != null) {
                    if(hwAddress.StartsWith(hwIdUUIDPrefix)) {
                        hwAddress = hwAddress.Substring(hwIdUUIDPrefix.Length);
                        hwAddress = hwAddress.Replace("-", "");
                    }
                    if(hwAddress.Length >= 12) {
                        device.MacAddress = String.Join("-", Enumerable.Range(0, 6).Select(i => hwAddress.Substring((i * 2), 2))).ToUpper();
                    }
                }
            }

            if(CmLog.Active.HasFlag(LoggingCategory.DiscoveryONVIF)) {
                var log = string.Format("OnvifDiscovery.ParseReceivedData, device found: URL=\"{0}\"  MAC=\"{1}\"  Name=\"{2}\"  Hardware=\"{3}\"",
                        device.URL.URL, device.MacAddress, device.Name, device.Hardware);
                CmLog.Log(LoggingCategory.DiscoveryONVIF, log);

                // The same line is also written to the discovery file log when file logging is
                // enabled.
                if(CmLog.Active.HasFlag(LoggingCategory.DiscoveryWriteToFile)) {
                    ConfigManagerMainWindow.LogWriterDiscovery.Log("discovery_onvif", log);
                }
            }


            // Ixdalin devices get their manufacturer forced. An already listed one is dropped
            // here, before storing, unless RCPP creation or the detection setting is on. Otherwise
            // the device becomes an RCPP device, taking its type and hardware name from the listed
            // device unless that one is a MulticastCamera.
            if(IsIxdalinCamera(device)) {
                device.Manufacturer = "Ixdalin";
                if(((m_createRcppDevices == false) && (Settings.Settings.ONVIFNsEnabledDetectBoshDevices == false)) && (islistedDevice != null)) {
                    return;
                }
                device.DeviceClassType = DeviceClassType.Rcpp;
                if(islistedDevice != null && islistedDevice.Type != DeviceType.MulticastCamera) {
                    device.DeviceType = islistedDevice.Type;
                    device.Hardware = islistedDevice.TypeInfo.Name;
                }
                else {
                    device.DeviceType = DeviceType.MulticastCamera;
                    device.Hardware = device.Hardware.Replace("_", " ");
                }
            }


            // Locked because m_devices is shared. A second reply for the same URL is ignored, so
            // the first device stored wins.
            lock(m_devices) {
                if(!m_devices.ContainsKey(device.URL.URL))
                    m_devices.Add(device.URL.URL, device);
            }
            // Runs after storing and after logging, so the log line shows the scope name while
            // Name ends up as the URL ID.
            device.Name = device.URL.ID;
        }


        public class URLItem {
            public bool IPv4 = true;
            public bool HTTPS;
            public bool BelongToMyNet;
            public Url URL;

            /// <summary>
            /// 0 => MyNet && IPv4
            /// 1 => MyNet && IPv6
            /// 2 => !MyNet && IPv4
            /// 3 => !MyNet && IPv6
            /// </summary>
            public int Priority;

            /// <summary>
            /// HTTPS is detected by a case-sensitive "https" prefix. IPv6 hosts (written "://[")
            /// keep BelongToMyNet false and so always get priority 3. A local IPv4 host gets 0 and
            /// a remote IPv4 host gets 2.
            /// </summary>
            public URLItem(string url) {
                URL = new Url(url);
                HTTPS = url.StartsWith("https");

                // IPv6 has [ after protocl
                if (url.Contains("://[")) {
                    IPv4 = false;
                }
                else {
                    BelongToMyNet = NetUtil.BelongToMyNet(URL.Host, false);
                }

                Priority = (BelongToMyNet ? 0 : 2) + (!IPv4 ? 1 : 0);
            }
        }


        private string GetScope(string name, string receivedString, int startIndex, ref int endIndex) {
            StringBuilder value = new StringBuilder();
            string matchedAddress = string.Format("onvif://www.onvif.org/{0}/", name);
            int index = receivedString.IndexOf(matchedAddress, startIndex);
            if(index > 0) {
                bool found = false;
                for(int i = index + matchedAddress.Length; i < receivedString.Length; i++) {
                    if((receivedString[i] == ' ') || (receivedString[i] == '<')) {
                        found = true;
                        endIndex = i;
                    }
                    else {
                        value.Append(receivedString[i]);
                    }
                    if(found == true)
                        break;
                }
            }
            return value.ToString();
        }

        /// <summary>
        /// Each search starts at the previous scope's terminator. The loop ends at the first empty
        /// result, so "…/Profile/Streaming …/Profile/G&lt;" yields ["S", "G"].
        /// </summary>
        private List<string> GetScopes(string name, string receivedString) {
            int startIndex = 0;
            List<string> scopes = new List<string>();
            while(true) {
                string scope = GetScope(name, receivedString, startIndex, ref startIndex);
                if(String.IsNullOrEmpty(scope))
                    break;
                // shorten profile name
                if(scope == "Streaming")
                    scope = "S";
                scopes.Add(scope);
            }
            return scopes;
        }

        /// <summary>
        /// Every datagram is parsed before the base is notified, and the base receives null instead
        /// of the raw data.
        /// </summary>
        public override void OnDiscoveryJobDone(IUdpDeviceDiscoveryJob instance, List<byte[]> data) {
            foreach(var element in data) {
                ParseReceivedData(instance, element);
            }
            base.OnDiscoveryJobDone(instance, null);
        }
    }
}
