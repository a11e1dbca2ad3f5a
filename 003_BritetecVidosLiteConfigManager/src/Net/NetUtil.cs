using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>
    /// IP and MAC addresses as the devices use them: an IPv4 address as number is a.b.c.d =
    /// a&lt;&lt;24 | b&lt;&lt;16 | c&lt;&lt;8 | d, a MAC address as text is "00-1A-2B-3C-4D-5E".
    /// </summary>
    public static class NetUtil
    {
        public class NetworkAddress
        {
            public string Address { get; set; }
            public string SubnetMask { get; set; }
        }

        /// <summary>
        /// One network interface of this computer that is up.
        /// </summary>
        public class NetworkInfo
        {
            public List<string> DefaultGateways { get; } = new List<string>();
            public List<NetworkAddress> Addresses { get; } = new List<NetworkAddress>();
        }

        public static List<NetworkInfo> NetworkInfos
        {
            get
            {
                var infos = new List<NetworkInfo>();
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;
                    var info = new NetworkInfo();
                    IPInterfaceProperties props = nic.GetIPProperties();
                    info.DefaultGateways.AddRange(props.GatewayAddresses.Select(g => g.Address.ToString()));
                    foreach (UnicastIPAddressInformation ua in props.UnicastAddresses)
                    {
                        info.Addresses.Add(new NetworkAddress
                        {
                            Address = ua.Address.ToString(),
                            SubnetMask = ua.Address.AddressFamily == AddressFamily.InterNetwork && ua.IPv4Mask != null ? ua.IPv4Mask.ToString() : ""
                        });
                    }
                    infos.Add(info);
                }
                return infos;
            }
        }

        /// <summary>
        /// This computer has an address in 192.168.x.x, the network of devices that are not set up.
        /// </summary>
        public static bool IsHostNet_192_168_x_x
        {
            get { return LocalIPv4Networks().Any(n => n.Address.StartsWith("192.168.")); }
        }

        /// <summary>
        /// The host lies in the subnet of one of this computer's IPv4 addresses; a name is first
        /// looked up when resolveName is set.
        /// </summary>
        public static bool BelongToMyNet(string host, bool resolveName = true)
        {
            IPAddress ip;
            if (!IPAddress.TryParse(host, out ip))
            {
                if (!resolveName)
                    return false;
                try
                {
                    ip = Dns.GetHostAddresses(host).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                }
                catch (Exception)
                {
                    return false;
                }
                if (ip == null)
                    return false;
            }
            string address = ip.ToString();
            return LocalIPv4Networks().Any(n => IsIpInNetwork(address, GetNetworkAddress(n.Address, n.SubnetMask), n.SubnetMask));
        }

        private static IEnumerable<NetworkAddress> LocalIPv4Networks()
        {
            return NetworkInfos.SelectMany(i => i.Addresses).Where(a => IsValidIpAddressV4(a.Address) && IsValidIpAddressV4(a.SubnetMask));
        }

        /// <summary>
        /// 0 for text that is no IPv4 address.
        /// </summary>
        public static uint GetIpAddressInt(string ip)
        {
            byte[] bytes = GetIpAddressByteArr(ip);
            return bytes == null ? 0 : (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
        }

        public static string GetIpAddressString(uint ip)
        {
            return string.Format("{0}.{1}.{2}.{3}", ip >> 24, (ip >> 16) & 0xFF, (ip >> 8) & 0xFF, ip & 0xFF);
        }

        /// <summary>
        /// The four bytes from offset on as an IPv4 address.
        /// </summary>
        public static string GetIpAddressString(byte[] arr, int offset)
        {
            return string.Format("{0}.{1}.{2}.{3}", arr[offset], arr[offset + 1], arr[offset + 2], arr[offset + 3]);
        }

        /// <summary>
        /// The four bytes of an IPv4 address, null for other text.
        /// </summary>
        public static byte[] GetIpAddressByteArr(string ip)
        {
            string[] parts = (ip ?? "").Trim().Split('.');
            if (parts.Length != 4)
                return null;
            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                if (parts[i].Length == 0 || parts[i].Length > 3 || !parts[i].All(char.IsDigit) || !byte.TryParse(parts[i], out bytes[i]))
                    return null;
            }
            return bytes;
        }

        /// <summary>
        /// Drops leading zeros of an IPv4 address: "192.168.000.010" becomes "192.168.0.10".
        /// </summary>
        public static void CleanIpAddress(ref string ip)
        {
            byte[] bytes = GetIpAddressByteArr(ip);
            if (bytes != null)
                ip = GetIpAddressString(bytes, 0);
        }

        /// <summary>
        /// Six bytes of "00-1A-2B-3C-4D-5E" (':' or no separator works too); null for other text.
        /// </summary>
        public static byte[] GetByteArrMacAddress(string mac)
        {
            string hex = (mac ?? "").Replace("-", "").Replace(":", "").Trim();
            if (hex.Length != 12)
                return null;
            byte[] bytes = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                if (!byte.TryParse(hex.Substring(2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                    return null;
            }
            return bytes;
        }

        public static string GetMacAddressString(byte[] arr, int offset)
        {
            return BitConverter.ToString(arr, offset, 6);
        }

        /// <summary>
        /// An IPv6 address in brackets, as it stands in a URL; anything else unchanged.
        /// </summary>
        public static string GetFormattedIPv4IPv6Address(string ip)
        {
            return IsValidIpAddressV6(ip) ? "[" + ip + "]" : ip;
        }

        /// <summary>
        /// Joins a URL and a path with one '/' between them.
        /// </summary>
        public static string Combine(string url, string path)
        {
            return url.TrimEnd('/') + "/" + path.TrimStart('/');
        }

        public static string GetNetworkAddress(string ip, string subnetMask)
        {
            return GetIpAddressString(GetIpAddressInt(ip) & GetIpAddressInt(subnetMask));
        }

        public static bool IsIpInNetwork(string ip, string networkAddress, string subnetMask)
        {
            uint mask = GetIpAddressInt(subnetMask);
            return (GetIpAddressInt(ip) & mask) == (GetIpAddressInt(networkAddress) & mask);
        }

        /// <summary>
        /// Number of leading one bits of a mask: "255.255.255.0" gives 24.
        /// </summary>
        public static int GetPrefixLength(string subnetMask)
        {
            uint mask = GetIpAddressInt(subnetMask);
            int bits = 0;
            while (bits < 32 && (mask & (0x80000000u >> bits)) != 0)
                bits++;
            return bits;
        }

        /// <summary>
        /// The mask of a prefix length: 24 gives "255.255.255.0".
        /// </summary>
        public static string GetSubnetMaskString(int bits)
        {
            return GetIpAddressString(bits <= 0 ? 0 : bits >= 32 ? uint.MaxValue : ~(uint.MaxValue >> bits));
        }

        public static bool IsValidIpAddressV4(string ip)
        {
            return GetIpAddressByteArr(ip) != null;
        }

        public static bool IsValidIpAddressV6(string ip)
        {
            IPAddress address;
            return !string.IsNullOrEmpty(ip) && ip.Contains(":") && IPAddress.TryParse(ip, out address)
                && address.AddressFamily == AddressFamily.InterNetworkV6;
        }

        /// <summary>
        /// An IPv4 or IPv6 address, optionally refusing multicast and link-local ones. allowPort
        /// accepts "a.b.c.d:port" and "[v6]:port"; allowURL accepts a host name as well.
        /// </summary>
        public static bool IsValidIpAddress(string text, bool disallowMulticast, bool disallowLinkLocal, bool allowPort = false, bool allowURL = false)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            string host = text.Trim();
            if (allowPort)
                host = StripPort(host);
            if (host.StartsWith("[") && host.EndsWith("]"))
                host = host.Substring(1, host.Length - 2);

            IPAddress ip;
            if (IsValidIpAddressV4(host))
                ip = new IPAddress(GetIpAddressByteArr(host));
            else if (IsValidIpAddressV6(host))
                ip = IPAddress.Parse(host);
            else
                return allowURL && IsValidDomainName(host);

            byte[] b = ip.GetAddressBytes();
            bool v4 = b.Length == 4;
            if (disallowMulticast && (v4 ? b[0] >= 224 && b[0] <= 239 : ip.IsIPv6Multicast))
                return false;
            if (disallowLinkLocal && (v4 ? b[0] == 169 && b[1] == 254 : ip.IsIPv6LinkLocal))
                return false;
            return true;
        }

        private static string StripPort(string host)
        {
            int colon = host.LastIndexOf(':');
            ushort port;
            if (colon < 0 || (host.IndexOf(':') != colon && !host.StartsWith("[")) || host.EndsWith("]"))
                return host;
            return ushort.TryParse(host.Substring(colon + 1), out port) ? host.Substring(0, colon) : host;
        }

        /// <summary>
        /// A host name such as "cam1.example.org"; addresses are not names.
        /// </summary>
        public static bool IsValidDomainName(string name)
        {
            return !string.IsNullOrEmpty(name) && !IsValidIpAddressV4(name) && Uri.CheckHostName(name) == UriHostNameType.Dns;
        }

        /// <summary>
        /// A device address: an IP address or host name, optionally with scheme, user, port and
        /// path, e.g. "https://user@192.168.0.10:443/".
        /// </summary>
        public static bool IsValidURL(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return false;
            Uri uri;
            string url = text.Contains("://") ? text : "http://" + text;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return false;
            return uri.HostNameType == UriHostNameType.IPv6 || IsValidIpAddressV4(uri.Host) || IsValidDomainName(uri.Host);
        }
    }
}
