// Stand-in for the RCP+ client library (Britetec.RcpPlus): constants, options and the MAC-addressed broadcast.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Net;
using System.Net.Sockets;

[assembly: InternalsVisibleTo("DeviceStandIn")]

namespace Britetec.RcpPlus
{
    /// <summary>Value of RcpHeader.action (see the framing in RcpClient.cs).</summary>
    public enum Action
    {
        REQUEST = 0,
        GET = 1,
        Success = GET,
        NOTIFICATION = 2,
        FAIL = 3
    }

    public enum RcpActionDef
    {
        NOTIFICATION = Action.NOTIFICATION
    }

    /// <summary>RcpHeader.status: 0 or an error code (texts in the program's RcppError).</summary>
    public static class RcpStatus
    {
        public const int Ok = 0;
        internal const int InvalidCommand = 0x40;
        internal const int InvalidAuthorizationLevel = 0xa0;
        internal const int ResponseTimeout = 0x101;
        internal const int BadParameter = 0x102;
        internal const int AddressNotFound = 0x105;
        internal const int ConnectionReset = 0x107;
        internal const int ConnectionError = 0x108;
        internal const int ApplicationDisconnect = 0x122;
    }

    /// <summary>Messages the device sends during a firmware upload, and the library's own commands.</summary>
    public static class RcpPlusDef
    {
        public const OpCode BVIP_UPLOAD_INIT = (OpCode)0xFFE00830;
        public const OpCode BVIP_UPLOAD_PROGRESS = (OpCode)0xFFE10830;
        public const OpCode BVIP_UPLOAD_COMPLETE = (OpCode)0xFFE20830;
        public const OpCode BVIP_UPLOAD_FAIL = (OpCode)0xFFE30830;
        public const OpCode BVIP_CONFMAN_PROGRESS = (OpCode)0xFFE40130;
        public const OpCode BVIP_CONFMAN_NEWSESSION = (OpCode)0xFFE50830;

        /// <summary>Payload: user and password, NUL-terminated UTF-8; the reply holds the privilege level octet.</summary>
        internal const OpCode LOGIN = (OpCode)0xFFE60C31;
        internal const OpCode LIVE_CHECK = (OpCode)0xFFE70830;
        /// <summary>Payload: offset and total length (two dwords), then the file bytes; total 0 aborts.</summary>
        internal const OpCode FIRMWARE_DATA = (OpCode)0xFFE80C31;
        /// <summary>Payload: timeout, flags, two parameters and the channel (dwords); reply: port, changed, client type, clients.</summary>
        internal const OpCode CONNECT_VIDEO = (OpCode)0xFFE90C31;
        internal const OpCode DISCONNECT_VIDEO = (OpCode)0xFFEA0031;
        /// <summary>Message: payload type octet, then the media data.</summary>
        internal const OpCode MEDIA_DATA = (OpCode)0xFFEB0C30;
        /// <summary>UDP broadcast on port 1757: destination MAC (6 bytes), then the command's payload.</summary>
        internal const OpCode BROADCAST_COMMAND = (OpCode)0xFFEC0C31;
        internal const OpCode SET_IP_ADDRESS = (OpCode)0xFFED0C31;
    }

    /// <summary>Keys of RcpClient.getInfo.</summary>
    public enum RcpCInfo
    {
        TLSCurrentProtocol = 1,
        TLSClientCertificate = 2
    }

    public enum CommunicationLibCommand
    {
        COMLIB_GET_NEGOTIATED_TLS_VERSION = 0x8001,
        COMLIB_GET_NEGOTIATED_CIPHER_SUITE = 0x8002
    }

    /// <summary>Process-wide options of the library.</summary>
    public static class RcpSystem
    {
        internal static readonly Dictionary<int, byte[]> Options = new Dictionary<int, byte[]>();
        internal static string LoggingDirectory;

        public static void setOption(int option, byte[] value)
        {
            lock (Options)
                Options[option] = value;
        }

        /// <summary>The folder in which each connection logs its frames (RcpClient.Log); empty or null: no log.</summary>
        public static void setLoggingDirectory(string directory) => LoggingDirectory = directory;
    }

    /// <summary>Commands broadcast to a device chosen by its MAC address, so it need not be reachable at its IP.</summary>
    public static class NetworkScanner
    {
        internal const int BroadcastPort = 1757;

        public static void setCommand(byte[] mac, ushort command, RcpOutputStream payload)
        {
            var os = new RcpOutputStream();
            os.write(mac, 0, mac.Length);
            byte[] data = payload?.ToArray() ?? new byte[0];
            os.write(data, 0, data.Length);
            Broadcast(RcpPlusDef.BROADCAST_COMMAND, command, os.ToArray());
        }

        public static void setIpAddress(byte[] mac, IPAddress ip, IPAddress mask, IPAddress gateway)
        {
            var os = new RcpOutputStream();
            os.write(mac, 0, mac.Length);
            foreach (var a in new[] { ip, mask, gateway })
            {
                byte[] b = a.GetAddressBytes();
                os.write(b, 0, b.Length);
            }
            Broadcast(RcpPlusDef.SET_IP_ADDRESS, 0, os.ToArray());
        }

        private static void Broadcast(OpCode opCode, ushort num, byte[] payload)
        {
            using (var udp = new UdpClient())
            {
                udp.EnableBroadcast = true;
                byte[] frame = RcpClient.Frame(opCode, num, (int)Action.REQUEST, 0, 0, 0, payload);
                udp.Send(frame, frame.Length, new IPEndPoint(IPAddress.Broadcast, BroadcastPort));
            }
        }
    }
}
