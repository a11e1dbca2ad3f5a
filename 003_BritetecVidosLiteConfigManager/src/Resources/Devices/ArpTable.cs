/*
 * Resolves an IP address string to a MAC address string. GetMAC first tries to read the MAC
 * straight out of an IPv6 link-local address. Otherwise it looks the address up in a static cache,
 * which LoadARP fills from the Windows neighbor table through GetIpNetTable2 and FreeMibTable. The
 * cache is reloaded only from inside GetMAC, on a miss, and at most once per
 * NetworkScanRcpPlusDevices.Interval seconds. Each reload builds a new dictionary and swaps it in
 * whole. Cached MACs use dash separators, while link-local derived ones use colons.
 */
using CSMACAddress.NetworkInformation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Dll imports of GetIpNetTable2 and FreeMibTable to read ipv4 and ipv6 network address MAC table
    /// </summary>
    public class ArpTable
    {
        const ushort AF_UNSPEC = 0;
        /// <summary>
        /// Windows address-family numbers, compared against the si_family of each row returned by
        /// GetIpNetTable2.
        /// </summary>
        const ushort AF_INET = 2;
        const ushort AF_INET6 = 23;
        /// <summary>
        /// Cache keyed by IPAddress.ToString() text. It holds IPv4, IPv4-mapped IPv6 and scoped
        /// IPv6 forms side by side, so lookups only hit when the caller passes the same text form.
        /// </summary>
        static Dictionary<string, string> m_ARPTable = new Dictionary<string, string>();
        /// <summary>
        /// The all-zero MAC in dash form is the not-found result; GetMAC never reports it as
        /// success.
        /// </summary>
        static string m_emptyMAC = String.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}", 0, 0, 0, 0, 0, 0);
        static int m_macLen = m_emptyMAC.Length;
        /// <summary>
        /// Time of the last reload attempt; MinValue makes the first miss reload at once.
        /// </summary>
        static DateTime UpdateTime = DateTime.MinValue;

        [DllImport("IpHlpApi.dll", EntryPoint = "FreeMibTable", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int FreeMibTable(IntPtr plpNetTable);

        [DllImport("iphlpapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U4)]
        internal static extern int GetIpNetTable2([In][MarshalAs(UnmanagedType.U2)] ushort Family, [Out] out IntPtr Table); // IPHLPAPI_DLL_LINKAGE DWORD GetIpNetTable2(IN ADDRESS_FAMILY Family, OUT PMIB_IPNET_TABLE2 *Table);

        #region public IP to MAC

        /// <summary>
        /// Use WindowsAPI-Dlls GetIpNetTable2 and FreeMibTable
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="mac"></param>
        /// <returns></returns>
        public static bool GetMAC(string ip, out string mac)
        {
            mac = m_emptyMAC;

            // Candidate keys, tried in order: the string as given and, for scoped IPv6, the same
            // text without its zone part.
            List<string> list = new List<string> { ip };

            IPAddress ipaddress = null;
            if (ip.Contains(':') && IPAddress.TryParse(ip, out ipaddress) && ipaddress.AddressFamily == AddressFamily.InterNetworkV6)
            {
                // A zone suffix after '%' is cut off before deriving the MAC or retrying the
                // cache.
                int idx = ip.IndexOf('%');
                string ip2 = idx == -1 ? ip : ip.Substring(0, idx);
                try
                {
                    if (ip2.StartsWith("fe80")) //Link local addresses Equel to MacAdresses of the Device
                    {
                        // Empty groups from "::" parse as 0, and only the last four groups are
                        // used. Example: fe80::0211:22ff:fe33:4455 ends in 0x0211, 0x22ff, 0xfe33
                        // and 0x4455; flipping bit 0x02 of the first byte gives 00:11:22:33:44:55.
                        // With fewer than four groups the indexing throws, and the empty catch
                        // sends the address on to the cache lookup.
                        int[] eh = ip2.Split(':').Select(x => String.IsNullOrEmpty(x) ? 0 : Convert.ToInt32(x, 16)).ToArray();
                        var lenght = eh.Length;
                        mac = String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", (((eh[lenght - 4] & 0xff00) >> 8) ^ 0x02), eh[lenght - 4] & 0xff, (eh[lenght - 3] & 0xff00) >> 8, eh[lenght - 2] & 0xff, (eh[lenght - 1] & 0xff00) >> 8, eh[lenght - 1] & 0xff);
                        return true;
                    }
                }
                catch (Exception)
                {
                }

                if (idx != -1)
                {
                    list.Add(ip2);
                }
            }

            foreach (string i in list)
            {
                // On a miss TryGetValue sets mac to null, which later makes GetMAC return false.
                if (!m_ARPTable.TryGetValue(i, out mac))
                {
                    // Reload only when the last attempt is older than the interval; otherwise the
                    // miss stands until a later call.
                    if ((DateTime.Now - UpdateTime).TotalSeconds > NetworkScanRcpPlusDevices.Interval)//Update ARP Table
                    {

                        try
                        {
                            // Stamped before loading, so a load that fails also waits out the
                            // interval before the next attempt.
                            UpdateTime = DateTime.Now;
                            LoadARP(); //Fetch new ArpTable
                        }
                        catch
                        {
                        }
                        finally
                        {
                            m_ARPTable.TryGetValue(i, out mac);
                        }
                    }
                }
                // Stop at the first candidate that gives a real MAC; otherwise the scope-less form
                // is tried next.
                if (!String.IsNullOrEmpty(mac) && mac != m_emptyMAC)
                {
                    break;
                }
            }
            if (String.IsNullOrEmpty(mac))
            {
                return false;
            }
            return mac == m_emptyMAC ? false : true;
        }


        private static void LoadARP()
        {
            Dictionary<string, string> arpTable = new Dictionary<string, string>();
            IntPtr netTablePtr = IntPtr.Zero;
            try
            {
                // Family 0 asks for IPv4 and IPv6 rows in a single call.
                var errorNumber = GetIpNetTable2(0, out netTablePtr); // With SocketAddress Family unspecified -> IPV4 AND IPV6
                //If unmanaged memory is short due to an exception (OutOfMemoryException), the HResult will be set to E_OUTOFMEMORY.
                //If insufficient resources are available in the OS, the HResult will be set to something like ERROR_NOT_ENOUGH_MEMORY.
                Marshal.ThrowExceptionForHR(errorNumber);
                MIB_IPNET_ROW2[] ipNetTable = MIB_IPNET_TABLE2.GetTable(netTablePtr);
                // Rows without a physical address are skipped, and only six-byte addresses are
                // kept below.
                foreach (MIB_IPNET_ROW2 row in ipNetTable.Where(r => r.PhysicalAddressLength != 0))
                {
                    MIB_IPNET_ROW2 entry = row;
                    if (entry.PhysicalAddressLength == 6)// Eliminates -> Ethernet Address =" -------------- "
                    {
                        StringBuilder macString = new StringBuilder();
                        for (int i = 0; i < entry.PhysicalAddressLength; i++)
                        {
                            if (macString.Length > 0)
                                macString.Append('-');
                            // Builds text such as "0A-1B-2C-3D-4E-5F", two uppercase hex digits
                            // per byte.
                            macString.Append(String.Format("{0:X2}", entry.PhysicalAddress[i]));
                        }

                        List<IPAddress> ipAddresses = new List<IPAddress>();
                        if (entry.Address.si_family == AF_INET)
                        {
                            IPAddress ipadr = new IPAddress(entry.Address.Ipv4.Address);
                            ipAddresses.Add(ipadr);

                            if (ipadr.AddressFamily == AddressFamily.InterNetwork)
                            {
                                ipAddresses.Add(ipadr.MapToIPv6()); //Add ipv4mappedv6-address to the ARP-Table, so han there be in request-call type ipv6 to get mac address
                            }
                        }
                        if (entry.Address.si_family == AF_INET6)
                        {
                            // The scope id is kept, so ToString of a scoped link-local row
                            // includes a %zone suffix; this is why GetMAC also tries the form
                            // without the suffix.
                            IPAddress ipadr = new IPAddress(entry.Address.Ipv6.Address, entry.Address.Ipv6.sin6_scope_id);
                            ipAddresses.Add(ipadr);

                            if (ipadr.IsIPv4MappedToIPv6)
                            {
                                ipAddresses.Add(ipadr.MapToIPv4());
                            }
                        }

                        string mac = macString.ToString();
                        foreach (var ipaddress in ipAddresses)
                        {
                            string ip = ipaddress.ToString();
                            // Indexer assignment lets a later row for the same address text
                            // overwrite an earlier one.
                            arpTable[ip] = mac;
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // This block also runs after an exception, so the swap below always happens. A
                // failed read therefore replaces the cache with whatever rows were gathered so
                // far, possibly none.
                FreeMibTable(netTablePtr);
                m_ARPTable.Clear(); // Remove old ArpTable
                m_ARPTable = arpTable; // Use new ArpTable
            }
        }

        #endregion
    }
}
