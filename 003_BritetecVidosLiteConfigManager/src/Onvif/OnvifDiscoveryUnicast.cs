/*
 * Unicast variant that probes individual IPv4 addresses, building one OnvifDiscoveryJob per
 * address. The addresses come from IP-range filters in the device view, an optional
 * ExtendedScanRange and an optional ExtendedScanList. Addresses are held as uint with the most
 * significant octet first and turned into IPAddress by reversing BitConverter's bytes on a
 * little-endian machine. Reply parsing is inherited, with RCPP creation switched on in the
 * constructor. Static helpers parse masks, single addresses, "a-b" ranges and "a/n" CIDR queries,
 * and test whether a URL falls inside such a query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Onvif {
    public class OnvifDiscoveryUnicast : OnvifDiscovery {
        /// <summary>
        /// Hides the base field, so this Instance returns a separate singleton of the subclass.
        /// </summary>
        protected static OnvifDiscoveryUnicast m_instance;
        /// <summary>
        /// Filter ranges whose end minus start exceeds this value are skipped. A difference of
        /// exactly 256 still passes, which means up to 257 addresses.
        /// </summary>
        public const int MaxRange = 256;
        protected override bool IsUnicast => true;

        public static OnvifDiscoveryUnicast Instance {
            get {
                if (m_instance == null)
                    m_instance = new OnvifDiscoveryUnicast();
                return m_instance;
            }
        }

        public ScanRange ExtendedScanRange { get; set; } = null;
        public ScanList ExtendedScanList { get; set; } = null;

        /// <summary>
        /// Private, so the singleton is the only way to get an instance. Already listed Ixdalin
        /// devices are kept.
        /// </summary>
        private OnvifDiscoveryUnicast() {
            m_createRcppDevices = true;
        }

        /// <summary>
        /// Inclusive bounds, most significant octet first, for example 0xC0A80101 for 192.168.1.1.
        /// </summary>
        public class ScanRange {
            public uint RangeStart { get; private set; }
            public uint RangeEnd { get; private set; }
            public ScanRange (uint start, uint end) {
                RangeStart = start;
                RangeEnd = end;
            }
        }

        /// <summary>
        /// Addresses are kept in insertion order. Duplicates produce duplicate jobs.
        /// </summary>
        public class ScanList {
            private List<uint> m_ranges;
            public IReadOnlyCollection<uint> IP {
                get { return m_ranges; }
            }

            public ScanList() {
                m_ranges = new List<uint>();
            }

            public void Add(uint ip) {
                m_ranges.Add(ip);
            }
        }

        public static uint MaskToCIDR(string netMask) {
            var ipaddr = IPAddress.Parse(netMask);
            var x = ipaddr.GetAddressBytes();

            UInt32 ip = System.Convert.ToUInt32(x[0]) * 0x1000000 + System.Convert.ToUInt32(x[1]) * 0x10000 +
                                 System.Convert.ToUInt32(x[2]) * 0x100 + System.Convert.ToUInt32(x[3]) * 0x1;
            UInt32 mask = 0x80000000;
            UInt32 cidr = 0;
            for (int i = 0; i < 32; i++) {
                if (!((mask & ip).Equals(mask)))
                    break;
                cidr++;
                mask = mask >> 1;
            }

            return cidr;
        }

        /// <summary>
        /// Requires exactly three dots and the IPv4 family, so shorthand such as "10.1", which
        /// IPAddress.TryParse accepts, is rejected.
        /// </summary>
        static bool TryParseIP(string input, out IPAddress address) {
            address = new IPAddress(0);
            return input.Count(c => c.Equals('.')) == 3 && IPAddress.TryParse(input, out address) &&
                   (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
        }

        public static bool TryGetIpRange(string query, out IPAddress startIP, out IPAddress endIP) {
            startIP = new IPAddress(0);
            endIP = new IPAddress(0);

            if (TryParseIP(query, out startIP))
                endIP = startIP;
            else if (query.Contains("-")) {
                var result = query.Split(new char[] { '-' });
                if (result.Length != 2)
                    return false;
                if (!TryParseIP(result[0], out startIP))
                    return false;
                if (!TryParseIP(result[1], out endIP))
                    return false;
            }
            else if (query.Contains("/")) {

                var result = query.Split(new char[] { '/' });
                if (result.Length != 2)
                    return false;
                if (!TryParseIP(result[0], out startIP))
                    return false;

                uint mask;
                if (!UInt32.TryParse(result[1], out mask))
                    return false;

                uint address = 0;
                for (var i = 0; i < mask; i++) {
                    address |= (1u << (31 - i));
                }
                var addr = new IPAddress(BitConverter.GetBytes(address).Reverse().ToArray());

                startIP.Address &= addr.Address;
                // Sets all host bits to 1 within the low 32 bits, giving the broadcast address as
                // the end.
                endIP.Address = startIP.Address | (4294967295 & ~addr.Address);
            }
            else
                return false;

            return true;
        }

        public static bool BelongsToRange(string query, Url url) {
            IPAddress searchAddress;

            if (IPAddress.TryParse(url.IpAddressV4, out searchAddress)) {
                if (TryGetIpRange(query, out var startIP, out var endIP)) {
                    var scl = BitConverter.ToUInt32(startIP.GetAddressBytes().Reverse().ToArray(), 0);
                    var ecl = BitConverter.ToUInt32(endIP.GetAddressBytes().Reverse().ToArray(), 0);
                    var tst = BitConverter.ToUInt32(searchAddress.GetAddressBytes().Reverse().ToArray(), 0);
                    return (tst >= scl && tst <= ecl);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns no jobs when the source and mask lengths differ, for example an IPv4 source with
        /// an IPv6 mask. Filter ranges are used only while the Devices view is shown. All three
        /// sources are added without removing duplicates.
        /// </summary>
        public override IEnumerable<IUdpDeviceDiscoveryJob> CreateUdpDeviceDiscoveryJob(string ipAddressSrc, string mask) {
            var jobs = new List<IUdpDeviceDiscoveryJob>();

            var sourceAddress = IPAddress.Parse(ipAddressSrc).GetAddressBytes().Reverse().ToArray();
            // check source address
            var maskAddress = IPAddress.Parse(mask).GetAddressBytes().Reverse().ToArray();
            if (maskAddress.Length != sourceAddress.Length)
                return jobs;

            // from device manager
            var view = GlobalState.Instance.MainViewResource.GetFormsIResourceView();
            if(view != null && view.Resource == CM_Resource.Devices && view.FilterControl != null && view.FilterControl.LastProperties != null) {
                foreach(var element in view.FilterControl.LastProperties) {
                    if(element.IsIpRange && ((element.IpRangeEND - element.IpRangeStart) <= MaxRange)) {
                        CreateUdpDeviceDiscoveryJob(jobs, ipAddressSrc, sourceAddress.Length, element.IpRangeStart, element.IpRangeEND);
                    }
                }
            }

            if (ExtendedScanRange != null)
                CreateUdpDeviceDiscoveryJob(jobs, ipAddressSrc, sourceAddress.Length, ExtendedScanRange.RangeStart, ExtendedScanRange.RangeEnd);

            if (ExtendedScanList != null)
                CreateUdpDeviceDiscoveryJob(jobs, ipAddressSrc, sourceAddress.Length, ExtendedScanList.IP);


            return jobs;
        }

        protected void CreateUdpDeviceDiscoveryJob(List<IUdpDeviceDiscoveryJob> jobs, string ipAddressSrc, int sourceAddressLength, uint rangeStart, uint rangeEnd) {
            for (uint ip = rangeStart; ip <= rangeEnd; ip++) {
                byte[] asBytes = BitConverter.GetBytes(ip);
                if (sourceAddressLength != asBytes.Length) {
                    return;
                }
                var addr = new IPAddress(BitConverter.GetBytes(ip).Reverse().ToArray());
                jobs.Add(new OnvifDiscoveryJob(Guid.NewGuid().ToString(), ipAddressSrc, addr.ToString(), false));
            }
        }

        /// <summary>
        /// Same conversion as the range version, applied to each listed address in order.
        /// </summary>
        protected void CreateUdpDeviceDiscoveryJob(List<IUdpDeviceDiscoveryJob> jobs, string ipAddressSrc, int sourceAddressLength, IEnumerable<uint> ips) {
            foreach (uint ip in ips) {
                byte[] asBytes = BitConverter.GetBytes(ip);
                if (sourceAddressLength != asBytes.Length) {
                    return;
                }
                var addr = new IPAddress(BitConverter.GetBytes(ip).Reverse().ToArray());
                jobs.Add(new OnvifDiscoveryJob(Guid.NewGuid().ToString(), ipAddressSrc, addr.ToString(), false));
            }
        }


    }
}
