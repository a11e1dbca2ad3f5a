using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Sends one discovery request over UDP from a local address to a target (unicast, broadcast
    /// or multicast) and collects every reply that comes in until Timeout; then raises done with
    /// the replies, or error if the socket failed. A disposed job raises nothing.
    /// </summary>
    public class UdpDeviceDiscoveryJob : IUdpDeviceDiscoveryJob
    {
        public delegate void DoneEvent(IUdpDeviceDiscoveryJob instance, List<byte[]> data);
        public delegate void ErrorEvent();

        public event DoneEvent done;
        public event ErrorEvent error;

        private readonly string m_source;
        private readonly string m_destination;
        private readonly int m_port;
        private readonly byte[] m_request;
        private readonly bool m_multicast;
        private volatile bool m_running;
        private volatile bool m_disposed;

        /// <param name="ipAddressSrc">Local address to send from; null or empty sends from any.</param>
        /// <param name="multicast">The destination is a multicast group; Target is then null, as
        /// replies come from addresses other than the one asked.</param>
        public UdpDeviceDiscoveryJob(string id, string ipAddressSrc, string ipAddressDst, int port, byte[] request, bool multicast)
        {
            ID = id;
            m_source = ipAddressSrc;
            m_destination = ipAddressDst;
            m_port = port;
            m_request = request;
            m_multicast = multicast;
        }

        public string ID { get; }

        public bool Running => m_running;

        public string Target => m_multicast ? null : m_destination;

        public int Timeout { get; set; } = UdpDeviceDiscovery.DefaultTimeout;

        public void Discover()
        {
            if (m_disposed || m_running)
                return;
            m_running = true;
            Task.Run(() => Run());
        }

        private void Run()
        {
            var replies = new List<byte[]>();
            try
            {
                IPAddress source = string.IsNullOrEmpty(m_source) ? IPAddress.Any : IPAddress.Parse(m_source);
                IPAddress destination = IPAddress.Parse(m_destination);
                using (var udp = new UdpClient(new IPEndPoint(source, 0)))
                {
                    udp.EnableBroadcast = destination.Equals(IPAddress.Broadcast);
                    if (m_multicast && !source.Equals(IPAddress.Any))
                        udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, source.GetAddressBytes());
                    udp.Send(m_request, m_request.Length, new IPEndPoint(destination, m_port));

                    DateTime end = DateTime.UtcNow.AddMilliseconds(Timeout);
                    TimeSpan left;
                    while (!m_disposed && (left = end - DateTime.UtcNow) > TimeSpan.Zero)
                    {
                        if (!udp.Client.Poll((int)left.TotalMilliseconds * 1000, SelectMode.SelectRead))
                            continue;
                        try
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            replies.Add(udp.Receive(ref from));
                        }
                        catch (SocketException)
                        {
                            // An ICMP "port unreachable" from a previous send; keep listening.
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_running = false;
                CmLog.Log(LoggingCategory.DiscoveryUdp, $"UdpDeviceDiscoveryJob {m_source} -> {m_destination}:{m_port}: {ex.Message}");
                if (!m_disposed)
                    error?.Invoke();
                return;
            }
            m_running = false;
            if (!m_disposed)
                done?.Invoke(this, replies);
        }

        public void Dispose()
        {
            m_disposed = true;
        }
    }
}
