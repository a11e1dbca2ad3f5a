using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// The network scan behind "Network Scan": sends the RCP+ scan request as a broadcast from
    /// every local IPv4 address and as a unicast to each address of the extended scan range and
    /// list (OnvifDiscoveryUnicast), parses the replies with XmlDeviceDetails, adds what the ONVIF,
    /// video SDK and storage scanners found, and brings DeviceManager up to date: a device found
    /// again gets ZombieTTL 0, a new one is created, one not found counts its ZombieTTL up. Every
    /// finished scan raises networkScanDone with the devices of the DeviceManager. With
    /// ContinuousNetworkScan on, a scan repeats every Interval seconds.
    /// </summary>
    public static class NetworkScanRcpPlusDevices
    {
        public delegate void NetworkScanDoneEvent(IEnumerable<IDevice> devices);
        public static event NetworkScanDoneEvent networkScanDone;
        public static event Action networkScanBegin;

        /// <summary>UDP port the devices take the scan request on.</summary>
        public static int Port = 1757;

        /// <summary>Seconds between two scans of the continuous scan.</summary>
        public static int Interval { get; set; } = 10;

        public static DateTime DateTimeOfLastScan { get; private set; } = DateTime.MinValue;

        public static bool Running => m_running;

        private static readonly object m_lock = new object();
        private static volatile bool m_running;
        private static int m_suspended;
        private static System.Timers.Timer m_timer;

        /// <summary>Starts a scan unless one is running or scanning is suspended.</summary>
        public static void Scan()
        {
            lock (m_lock)
            {
                if (m_running || m_suspended > 0 || DeviceManager.Shutdown)
                    return;
                m_running = true;
                if (m_timer == null && Settings.Settings.ContinuousNetworkScan)
                {
                    m_timer = new System.Timers.Timer(Interval * 1000.0);
                    m_timer.Elapsed += (s, e) => Scan();
                    m_timer.Elapsed += NetworkScanESeriesDevice.UpdateTimer_Elapsed;
                    m_timer.Start();
                }
            }
            networkScanBegin?.Invoke();
            Task.Run(() => ScanThread());
        }

        /// <summary>Holds scanning back (firmware upload, system monitor, ...) until Resume is called as often.</summary>
        public static void Suspend()
        {
            lock (m_lock)
            {
                m_suspended++;
            }
        }

        public static void Resume()
        {
            lock (m_lock)
            {
                if (m_suspended > 0)
                    m_suspended--;
            }
        }

        /// <summary>
        /// Moves a device whose address has changed to its new URL at once, without waiting for a
        /// scan to find it there.
        /// </summary>
        public static void UpdateIPaddress(IDevice device, Url newUrl, Action<IDevice> updated = null)
        {
            if (device == null || newUrl == null)
                return;
            DeviceManager.ReplaceURL(device, newUrl);
            device.ZombieTTL = 0;
            updated?.Invoke(device);
        }

        private static void ScanThread()
        {
            try
            {
                string id = Guid.NewGuid().ToString();
                var jobs = CreateJobs(id);
                var replies = new List<byte[]>();
                var pending = new CountdownEvent(jobs.Count);
                foreach (var job in jobs)
                {
                    job.done += (j, data) => { lock (replies) replies.AddRange(data); pending.Signal(); };
                    job.error += () => pending.Signal();
                    job.Discover();
                }

                OnvifDiscovery.Instance.Scan();
                OnvifDiscoveryUnicast.Instance.Scan();

                pending.Wait(UdpDeviceDiscovery.DefaultTimeout * 2);
                jobs.ForEach(j => j.Dispose());
                SpinWait.SpinUntil(() => !OnvifDiscovery.Instance.JobsRunning && !OnvifDiscoveryUnicast.Instance.JobsRunning,
                    Math.Max(OnvifDiscovery.Instance.MaxJobTimeout, OnvifDiscoveryUnicast.Instance.MaxJobTimeout));

                var found = new List<NsDevice>();
                lock (replies)
                {
                    foreach (byte[] reply in replies)
                    {
                        NsDevice device = CreateNsDevice(reply);
                        if (device != null && !found.Any(d => d.URL.ID == device.URL.ID))
                            found.Add(device);
                    }
                }
                found.AddRange(OnvifDiscovery.Instance.GetClearDevicesList());
                found.AddRange(OnvifDiscoveryUnicast.Instance.GetClearDevicesList());
                found.AddRange(NetworkScanVSDK.Devices);
                found.AddRange(NetworkScanESeriesDevice.Devices);

                Update(found);
            }
            catch (Exception ex)
            {
                CmLog.Log(LoggingCategory.DiscoveryRCPP, "NetworkScanRcpPlusDevices: " + ex.Message);
            }
            finally
            {
                DateTimeOfLastScan = DateTime.Now;
                m_running = false;
            }
            // Its handlers fill trees and start timers: raised on the window's side, as the DeviceManager's events are.
            var devices = DeviceManager.Devices.ToList();
            Action done = () => networkScanDone?.Invoke(devices);
            if (DeviceManager.SynchronizingObject.InvokeRequired)
                DeviceManager.SynchronizingObject.BeginInvoke(done, null);
            else
                done();
        }

        /// <summary>One broadcast per local IPv4 address, one unicast per address of the extended range and list.</summary>
        private static List<UdpDeviceDiscoveryJob> CreateJobs(string id)
        {
            byte[] request = Encoding.ASCII.GetBytes("RCPP-SCAN " + id);
            var jobs = new List<UdpDeviceDiscoveryJob>();
            foreach (NetUtil.NetworkInfo ni in NetUtil.NetworkInfos)
            {
                foreach (var na in ni.Addresses.Where(a => NetUtil.IsValidIpAddressV4(a.Address)))
                {
                    jobs.Add(new UdpDeviceDiscoveryJob(id, na.Address, "255.255.255.255", Port, request, false));
                }
            }

            var unicast = new List<uint>();
            var range = OnvifDiscoveryUnicast.Instance.ExtendedScanRange;
            if (range != null && range.RangeEnd - range.RangeStart <= OnvifDiscoveryUnicast.MaxRange)
            {
                for (uint ip = range.RangeStart; ip <= range.RangeEnd; ip++)
                    unicast.Add(ip);
            }
            if (OnvifDiscoveryUnicast.Instance.ExtendedScanList != null)
                unicast.AddRange(OnvifDiscoveryUnicast.Instance.ExtendedScanList.IP);
            foreach (uint ip in unicast.Distinct())
            {
                // The range and list hold host-order integers, as OnvifDiscoveryUnicast keeps them.
                var address = new System.Net.IPAddress(BitConverter.GetBytes(ip).Reverse().ToArray());
                jobs.Add(new UdpDeviceDiscoveryJob(id, null, address.ToString(), Port, request, false));
            }
            return jobs;
        }

        /// <summary>The device of one scan reply, typed by its hardware version; null if the reply is no device.</summary>
        internal static NsDevice CreateNsDevice(byte[] reply)
        {
            XmlDeviceDetails details = XmlDeviceDetails.ParseXmlDeviceDetails(Encoding.UTF8.GetString(reply));
            if (details == null || (string.IsNullOrEmpty(details.IpAddressV4) && string.IsNullOrEmpty(details.IpAddressV6)))
                return null;

            string host = !string.IsNullOrEmpty(details.IpAddressV4) && details.IpAddressV4 != "0.0.0.0"
                ? details.IpAddressV4 : "[" + details.IpAddressV6 + "]";
            var device = new NsDevice();
            device.XmlDevDet = details;
            device.URL = new Url(details.RCPPort != 0 && details.RCPPort != Url.Ports["rcpp"] ? host + ":" + details.RCPPort : host);
            device.Name = details.UnitName;
            device.MacAddress = details.PhysAddress ?? "";
            device.SWVersion = details.SWVersion;
            device.SetTypes();
            device.DeviceClassType = Device.GetDeviceClassType(device.DeviceType);

            if (CmLog.Active.HasFlag(LoggingCategory.DiscoveryRCPP))
            {
                CmLog.Log(LoggingCategory.PrintTimeStamp | LoggingCategory.DiscoveryRCPP,
                    $"NetworkScanRcpPlusDevices: IP=\"{host}\"  MAC=\"{device.MacAddress}\"  Name=\"{device.Name}\"  HW=\"{details.HWVersion}\"  SW=\"{details.SWVersion}\"");
            }
            return device;
        }

        /// <summary>Finds each scanned device in the DeviceManager or creates it, and ages the ones not found.</summary>
        private static void Update(List<NsDevice> found)
        {
            var seen = new HashSet<IDevice>();
            var added = new List<IDevice>();
            foreach (NsDevice ns in found)
            {
                XmlDeviceDetails details = ns.XmlDevDet;
                IDevice device = DeviceManager.GetDeviceListByIpAddress(ns.URL.IpAddress,
                        details != null ? details.RCPPort : (ushort)0,
                        details != null && details.HTTPPortEnabled ? details.HTTPPort : (ushort)0,
                        details != null && details.HTTPSPortEnabled ? details.HTTPSPort : (ushort)0,
                        ns.URL.Port, string.IsNullOrEmpty(ns.URL.Protocol) ? "rcpp" : ns.URL.Protocol)
                    .FirstOrDefault() ?? DeviceManager.GetDeviceByUrlID(ns.URL.ID);
                if (device == null)
                {
                    device = Device.Create(ns.DeviceType, string.IsNullOrEmpty(ns.Name) ? ns.URL.ID : ns.Name, ns.URL);
                    device.ProgID = ns.ProgID ?? device.ProgID;
                    added.Add(device);
                }
                if (details != null)
                {
                    device.XmlDeviceDetails = details;
                    if (details.ScanType == XmlDeviceDetails.ScanTypes.RCPP && device is Device d)
                    {
                        d.HWVersion = details.HWVersion;
                        d.SWVersion = details.SWVersion;
                    }
                }
                if (!string.IsNullOrEmpty(ns.MacAddress))
                    device.MacAddress = ns.MacAddress;
                device.ZombieTTL = 0;
                seen.Add(device);
            }
            if (added.Count > 0)
                DeviceManager.Add(added);

            foreach (IDevice device in DeviceManager.Devices.Where(d => !seen.Contains(d) && d.ZombieTTL >= 0 && d.ZombieTTL < d.MaxTTL))
            {
                device.ZombieTTL++;
            }
            // A device added by hand (Expert edit > Add Devices...) is kept while the scan does not find it: it is
            // listed as discovered (ZombieTTL_Discovered), which does not age.
            foreach (IDevice device in DeviceManager.Devices.Where(d => !seen.Contains(d) && d.KeepDeviceInDeviceManagerWhileUnreachable && d.ZombieTTL >= d.MaxTTL))
            {
                device.ZombieTTL = Device.ZombieTTL_Discovered;
            }
        }
    }
}
