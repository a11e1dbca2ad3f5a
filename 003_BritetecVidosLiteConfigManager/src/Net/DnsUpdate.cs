using System;
using System.Net;
using System.Net.Sockets;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>
    /// Resolves a domain name in the background and enters its addresses into the URLs of the
    /// devices that carry that name; done tells whether an address was found.
    /// </summary>
    public static class DnsUpdate
    {
        public delegate void DoneEvent(string domainName, bool successful);

        public static event DoneEvent done;

        public static void UpdateHostAddress(string domainName)
        {
            try
            {
                Dns.BeginGetHostAddresses(domainName, ar => Resolved(domainName, ar), null);
            }
            catch (Exception e)
            {
                CmLog.Log(LoggingType.DevDiscovery, String.Format("{0}.{1}: '{2}' {3}", nameof(DnsUpdate), nameof(UpdateHostAddress), domainName, e.Message));
                done?.Invoke(domainName, false);
            }
        }

        private static void Resolved(string domainName, IAsyncResult ar)
        {
            bool successful = false;
            try
            {
                foreach (IPAddress address in Dns.EndGetHostAddresses(ar))
                {
                    foreach (IDevice device in DeviceManager.GetDeviceListByDomainName(domainName))
                    {
                        if (address.AddressFamily == AddressFamily.InterNetwork)
                            device.URL.IpAddressV4 = address.ToString();
                        else if (address.AddressFamily == AddressFamily.InterNetworkV6)
                            device.URL.IpAddressV6 = address.ToString();
                        else
                            continue;
                        successful = true;
                    }
                }
            }
            catch (Exception e)
            {
                CmLog.Log(LoggingType.DevDiscovery, String.Format("{0}.{1}: '{2}' {3}", nameof(DnsUpdate), nameof(Resolved), domainName, e.Message));
            }
            done?.Invoke(domainName, successful);
        }
    }
}
