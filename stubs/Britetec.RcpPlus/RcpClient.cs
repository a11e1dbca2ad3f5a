// Stand-in for the RCP+ client library (Britetec.RcpPlus): the client that talks to a device over TCP.
//
// Framing (shared with the device stand-in, stubs/DeviceStandIn). A connection carries frames both ways;
// every integer is big-endian:
//
//   u32 length    bytes that follow this field (20 + payload)
//   u32 opCode    the OpCode: tag << 16 | data type << 8 | 0x30 read / 0x31 write
//   u16 num       numeric descriptor (line, camera, ...)
//   u8  action    0 request, 1 reply, 2 notification (a message the device pushes), 3 error reply,
//                 0x81 one part of a reply that more parts follow
//   u8  reserved  0
//   u32 id        chosen by the client for a request and echoed in its reply; 0 in notifications
//   u32 session   the client's session id (from the constructor), 0 if none
//   u32 status    0 ok, else an RCP+ error code (texts in the program's RcppError)
//   payload       data of the command's type: T_WORD/T_DWORD big-endian, P_STRING NUL-terminated,
//                 P_UNICODE UTF-16BE with a 0x0000 end, P_OCTET raw bytes
//
// A connection opens with a LOGIN request (RcpPlusDef.LOGIN) with user and password; its reply carries
// the privilege level (one octet), a refusal carries status 0xa0 and level 0. The URL gives host and port:
// rcpp://host[:port] (1756), http://host[:port] (80), https://host[:port] (443, TLS), or a bare host.
// Errors the client itself detects come back as error replies with the RcppSDK codes: 0x101 response
// time-out, 0x105 address not found, 0x107 connection reset, 0x108 connection error, 0x122 disconnect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Britetec.RcpPlus
{
    public class RcpClient
    {
        private const int HeaderLength = 20;
        private const int DefaultTimeout = 10000;
        private const int SplitMessage = 0x81;

        private readonly string m_host;
        private readonly int m_port;
        private readonly bool m_tls;
        private readonly NetworkCredential m_credential;
        private readonly uint m_sessionId;
        private readonly string m_logName;
        private static readonly object s_logLock = new object();

        private readonly object m_lock = new object();
        private TcpClient m_tcp;
        private Stream m_stream;
        private Task m_sendChain = Task.FromResult(0);
        private Task m_callbackChain = Task.FromResult(0);
        private readonly Dictionary<uint, Pending> m_pending = new Dictionary<uint, Pending>();
        private readonly Dictionary<long, Subscription> m_subscriptions = new Dictionary<long, Subscription>();
        private uint m_nextId;
        private long m_nextSubscription;
        private int m_privilegeLevel;
        private DateTime m_connectFailedAt = DateTime.MinValue;
        private int m_connectFailStatus;
        private byte[][] m_remoteCertificates = new byte[0][];
        private SslProtocols m_tlsProtocol;
        private Timer m_liveCheck;
        private volatile bool m_uploadAborted;

        private class Pending
        {
            public uint Id;
            public OpCode OpCode;
            public ushort Num;
            public byte[] Payload;
            public RcpCallback Callback;
            public object State;
            public RcpInputStream Response;
            public Timer Timer;
            public int Done;
        }

        private class Subscription
        {
            public RcpCallback Callback;
            public object State;
            public HashSet<OpCode> OpCodes;
        }

        public RcpClient(string url, NetworkCredential credential) : this(url, credential, 0u) { }

        public RcpClient(string url, NetworkCredential credential, int liveCheckInterval) : this(url, credential, 0u)
        {
            setLiveCheckInterval(liveCheckInterval);
        }

        public RcpClient(string url, uint sessionId) : this(url, null, sessionId) { }

        public RcpClient(string url, int sessionId, int liveCheckInterval) : this(url, null, (uint)sessionId)
        {
            setLiveCheckInterval(liveCheckInterval);
        }

        /// <summary>A new connection to the same device as <paramref name="other"/>, with its own session.</summary>
        public RcpClient(RcpClient other, uint sessionId)
        {
            m_host = other.m_host;
            m_port = other.m_port;
            m_tls = other.m_tls;
            m_credential = other.m_credential;
            m_sessionId = sessionId;
            m_logName = other.m_logName;
        }

        private RcpClient(string url, NetworkCredential credential, uint sessionId)
        {
            string rest = url ?? "";
            string scheme = "rcpp";
            int p = rest.IndexOf("://", StringComparison.Ordinal);
            if (p >= 0)
            {
                scheme = rest.Substring(0, p).ToLowerInvariant();
                rest = rest.Substring(p + 3);
            }
            p = rest.IndexOfAny(new[] { '/', '?' });
            if (p >= 0)
                rest = rest.Substring(0, p);
            p = rest.LastIndexOf('@');
            if (p >= 0)
            {
                // Credentials in the URL count only when none are given.
                string[] userInfo = Uri.UnescapeDataString(rest.Substring(0, p)).Split(new[] { ':' }, 2);
                if (credential == null)
                    credential = new NetworkCredential(userInfo[0], userInfo.Length > 1 ? userInfo[1] : "");
                rest = rest.Substring(p + 1);
            }
            m_tls = scheme == "https";
            m_port = scheme == "https" ? 443 : scheme == "http" ? 80 : 1756;
            int colon = rest.LastIndexOf(':');
            if (rest.StartsWith("["))
            {
                int close = rest.IndexOf(']');
                m_host = rest.Substring(1, close - 1);
                colon = rest.IndexOf(':', close);
            }
            else
            {
                m_host = colon >= 0 ? rest.Substring(0, colon) : rest;
            }
            int defaultPort = m_port;
            if (colon >= 0 && int.TryParse(rest.Substring(colon + 1), out int port))
                m_port = port;
            m_credential = credential;
            m_sessionId = sessionId;
            // The device's URL id as a file name (Url.GetIdAsFileName): host, the port unless the scheme's own.
            m_logName = (IPAddress.TryParse(m_host, out _) ? m_host : m_host.Replace('.', '_')).Replace(':', '_').Replace('-', '_')
                + (m_port != defaultPort ? "_" + m_port : "");
        }

        #region Requests

        public void sendRequest(int timeout, OpCode opCode) => Send(timeout, opCode, 0, null, null, null, null);

        public void sendRequest(int timeout, OpCode opCode, RcpOutputStream payload) => Send(timeout, opCode, 0, payload, null, null, null);

        /// <summary>The reply fills <paramref name="response"/>; its wait() blocks until then.</summary>
        public void sendRequest(int timeout, OpCode opCode, RcpOutputStream payload, RcpInputStream response) => Send(timeout, opCode, 0, payload, null, null, response);

        public void sendRequest(int timeout, OpCode opCode, RcpCallback callback, object state) => Send(timeout, opCode, 0, null, callback, state, null);

        public void sendRequest(int timeout, OpCode opCode, RcpOutputStream payload, RcpCallback callback, object state) => Send(timeout, opCode, 0, payload, callback, state, null);

        public void sendRequest(int timeout, OpCode opCode, uint sessionId, ushort num, RcpCallback callback, object state) => Send(timeout, opCode, num, null, callback, state, null);

        public void sendRequest(int timeout, OpCode opCode, uint sessionId, ushort num, RcpOutputStream payload, RcpCallback callback, object state) => Send(timeout, opCode, num, payload, callback, state, null);

        /// <summary>
        /// Queues a request; a pool thread connects when needed and writes it, in the order of the calls.
        /// The reply, or an error reply on time-out or connection failure, goes to the callback or response stream.
        /// </summary>
        private void Send(int timeout, OpCode opCode, ushort num, RcpOutputStream payload, RcpCallback callback, object state, RcpInputStream response)
        {
            var p = new Pending { OpCode = opCode, Num = num, Payload = payload?.ToArray() ?? new byte[0], Callback = callback, State = state, Response = response };
            lock (m_lock)
            {
                p.Id = ++m_nextId;
                m_pending[p.Id] = p;
                p.Timer = new Timer(_ => Fail(p, RcpStatus.ResponseTimeout), null, timeout > 0 ? timeout : DefaultTimeout, Timeout.Infinite);
                m_sendChain = m_sendChain.ContinueWith(_ => Write(p), TaskScheduler.Default);
            }
        }

        private void Write(Pending p)
        {
            if (p.Done != 0)
                return;
            try
            {
                Stream stream = Connect();
                if (stream == null)
                {
                    Fail(p, m_connectFailStatus);
                    return;
                }
                byte[] frame = Frame(p.OpCode, p.Num, (int)Action.REQUEST, p.Id, m_sessionId, 0, p.Payload);
                lock (stream)
                    stream.Write(frame, 0, frame.Length);
                Log("send", p.OpCode, p.Num, (int)Action.REQUEST, 0, p.Payload);
            }
            catch (Exception)
            {
                Close(RcpStatus.ConnectionReset);
            }
        }

        internal static byte[] Frame(OpCode opCode, ushort num, int action, uint id, uint session, int status, byte[] payload)
        {
            var os = new RcpOutputStream();
            os.writeULong((uint)(HeaderLength + payload.Length));
            os.writeULong((uint)opCode);
            os.writeUShort(num);
            os.writeOctet((byte)action);
            os.writeOctet(0);
            os.writeULong(id);
            os.writeULong(session);
            os.writeULong((uint)status);
            os.write(payload, 0, payload.Length);
            return os.ToArray();
        }

        /// <summary>Reads one frame; null at the end of the stream.</summary>
        internal static byte[] ReadFrame(Stream stream, out RcpHeader hdr, out uint id, out uint session)
        {
            hdr = null;
            id = session = 0;
            byte[] len = ReadExactly(stream, 4);
            if (len == null)
                return null;
            var ls = new RcpInputStream(len);
            byte[] body = ReadExactly(stream, (int)ls.readULong());
            if (body == null || body.Length < HeaderLength)
                return null;
            var hs = new RcpInputStream(body);
            hdr = new RcpHeader { opCode = (OpCode)hs.readULong(), num = hs.readUShort(), action = hs.readOctet() };
            hs.readOctet();
            id = hs.readULong();
            session = hs.readULong();
            hdr.status = (int)hs.readULong();
            byte[] payload = new byte[hs.available()];
            hs.read(payload, 0, payload.Length);
            return payload;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] b = new byte[count];
            for (int got = 0; got < count;)
            {
                int n = stream.Read(b, got, count - got);
                if (n <= 0)
                    return null;
                got += n;
            }
            return b;
        }

        /// <summary>Ends a request with an error reply carrying <paramref name="status"/>.</summary>
        private void Fail(Pending p, int status)
        {
            if (p.Done == 0)
                Log(status == RcpStatus.ResponseTimeout ? "tout" : status == RcpStatus.ConnectionReset ? " rst" : "recv", p.OpCode, p.Num, 0x0F, status, new byte[0]);
            Complete(p, new RcpHeader { opCode = p.OpCode, num = p.Num, action = (int)Action.FAIL, status = status }, new byte[0]);
        }

        private void Complete(Pending p, RcpHeader hdr, byte[] payload)
        {
            if (Interlocked.Exchange(ref p.Done, 1) != 0)
                return;
            lock (m_lock)
                m_pending.Remove(p.Id);
            p.Timer?.Dispose();
            if (p.Response != null)
                p.Response.Fill(payload, hdr.status);
            else if (p.Callback != null)
                Dispatch(() => p.Callback(p.State, hdr, new RcpInputStream(payload)));
        }

        /// <summary>Callbacks run one after the other on pool threads, never on the reading thread.</summary>
        private void Dispatch(System.Action action)
        {
            lock (m_lock)
                m_callbackChain = m_callbackChain.ContinueWith(_ => action(), TaskScheduler.Default);
        }

        /// <summary>
        /// While a logging directory is set (RcpSystem.setLoggingDirectory; empty: off), appends a line per frame to
        /// "<m_logName>.log" there, which the program's Watch / Open RCP+ log open, in the layout its LogConverter
        /// reads: time, send / recv / tout / " rst", the header as four dot-separated groups of 8 hex digits (opcode;
        /// action, reserved, client id; session; num, length) and ": " the payload in hex, or of an error its code
        /// (action 0f: the library's own, 0x100 | code). The login's credentials are left out.
        /// </summary>
        private void Log(string kind, OpCode opCode, ushort num, int action, int status, byte[] payload)
        {
            string dir = RcpSystem.LoggingDirectory;
            if (string.IsNullOrEmpty(dir))
                return;
            bool error = action == (int)Action.FAIL || action == 0x0F;
            string value = error ? (status & 0xFF).ToString("x2") : BitConverter.ToString(payload).Replace("-", "").ToLowerInvariant();
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {kind} {(uint)opCode:x8}.{action & 0xFF:x2}000000.{m_sessionId:x8}.{num:x4}{(error ? 0 : payload.Length) & 0xFFFF:x4}: {value}";
            try
            {
                lock (s_logLock)
                    File.AppendAllText(Path.Combine(dir, m_logName + ".log"), line + Environment.NewLine);
            }
            catch (Exception)
            {
                // A log that cannot be written does not stop the connection.
            }
        }

        #endregion

        #region Connection

        /// <summary>Opens the connection and logs in, once; returns null when that fails.</summary>
        private Stream Connect()
        {
            lock (m_lock)
            {
                if (m_stream != null)
                    return m_stream;
                // A failed attempt is not repeated for every queued request.
                if ((DateTime.UtcNow - m_connectFailedAt).TotalMilliseconds < 1000)
                    return null;
            }
            var tcp = new TcpClient();
            Stream stream;
            try
            {
                IAsyncResult ar = tcp.BeginConnect(m_host, m_port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(DefaultTimeout))
                    throw new TimeoutException();
                tcp.EndConnect(ar);
                tcp.NoDelay = true;
                stream = tcp.GetStream();
                if (m_tls)
                {
                    // The program judges the device's certificate itself (getRemoteCertificate).
                    var ssl = new SslStream(stream, false, (s, cert, chain, errors) => true);
                    ssl.AuthenticateAsClient(m_host);
                    m_tlsProtocol = ssl.SslProtocol;
                    var certs = new List<byte[]> { ssl.RemoteCertificate.GetRawCertData() };
                    m_remoteCertificates = certs.ToArray();
                    stream = ssl;
                }
            }
            catch (Exception ex)
            {
                tcp.Close();
                lock (m_lock)
                {
                    m_connectFailedAt = DateTime.UtcNow;
                    m_connectFailStatus = ex is SocketException se && se.SocketErrorCode == SocketError.HostNotFound
                        ? RcpStatus.AddressNotFound : RcpStatus.ConnectionError;
                }
                return null;
            }
            lock (m_lock)
            {
                m_tcp = tcp;
                m_stream = stream;
            }
            new Thread(() => ReadLoop(tcp, stream)) { IsBackground = true, Name = "RcpClient " + m_host }.Start();

            // Login: the reply is read by the reading thread like any other.
            var login = new RcpOutputStream();
            login.writeString(m_credential?.UserName ?? "");
            login.writeString(m_credential?.Password ?? "");
            var response = new RcpInputStream();
            var p = new Pending { OpCode = RcpPlusDef.LOGIN, Payload = login.ToArray(), Response = response };
            lock (m_lock)
            {
                p.Id = ++m_nextId;
                m_pending[p.Id] = p;
            }
            p.Timer = new Timer(_ => Fail(p, RcpStatus.ResponseTimeout), null, DefaultTimeout, Timeout.Infinite);
            byte[] frame = Frame(p.OpCode, 0, (int)Action.REQUEST, p.Id, m_sessionId, 0, p.Payload);
            lock (stream)
                stream.Write(frame, 0, frame.Length);
            Log("send", p.OpCode, 0, (int)Action.REQUEST, 0, new byte[0]);
            try
            {
                response.wait();
                m_privilegeLevel = response.readOctet();
            }
            catch (Exception)
            {
                m_privilegeLevel = 0;
            }
            return stream;
        }

        private void ReadLoop(TcpClient tcp, Stream stream)
        {
            try
            {
                while (true)
                {
                    byte[] payload = ReadFrame(stream, out RcpHeader hdr, out uint id, out uint session);
                    if (payload == null)
                        break;
                    Log("recv", hdr.opCode, hdr.num, hdr.action, hdr.status, payload);
                    if (hdr.action == (int)Action.NOTIFICATION)
                    {
                        Notify(hdr, payload);
                        continue;
                    }
                    Pending p;
                    lock (m_lock)
                        m_pending.TryGetValue(id, out p);
                    // A split message (action 0x81) is one part of a reply; more parts follow.
                    if (p != null && hdr.action == SplitMessage)
                        Dispatch(() => p.Callback?.Invoke(p.State, hdr, new RcpInputStream(payload)));
                    else if (p != null)
                        Complete(p, hdr, payload);
                }
            }
            catch (Exception)
            {
            }
            lock (m_lock)
            {
                if (m_tcp != tcp)
                    return;
            }
            Close(RcpStatus.ConnectionReset);
        }

        private void Notify(RcpHeader hdr, byte[] payload)
        {
            List<Subscription> subscribers;
            lock (m_lock)
                subscribers = m_subscriptions.Values.Where(s => s.OpCodes.Contains(hdr.opCode)).ToList();
            foreach (var s in subscribers)
                Dispatch(() => s.Callback(s.State, new RcpHeader { opCode = hdr.opCode, action = hdr.action, num = hdr.num, status = hdr.status }, new RcpInputStream(payload)));
        }

        /// <summary>Drops the connection; requests still open get an error reply with <paramref name="status"/>.</summary>
        private void Close(int status)
        {
            List<Pending> open;
            lock (m_lock)
            {
                m_tcp?.Close();
                m_tcp = null;
                m_stream = null;
                m_privilegeLevel = 0;
                open = m_pending.Values.ToList();
            }
            foreach (var p in open)
                Fail(p, status);
        }

        public void disconnect()
        {
            setLiveCheckInterval(0);
            Close(RcpStatus.ApplicationDisconnect);
        }

        /// <summary>Sends a live check every <paramref name="seconds"/>; one that gets no reply drops the connection. 0 or less: off.</summary>
        public void setLiveCheckInterval(int seconds)
        {
            lock (m_lock)
            {
                m_liveCheck?.Dispose();
                m_liveCheck = null;
                if (seconds <= 0)
                    return;
                m_liveCheck = new Timer(_ =>
                {
                    if (m_stream != null)
                        sendRequest(seconds * 1000, RcpPlusDef.LIVE_CHECK, (o, h, p) =>
                        {
                            if (h.status == RcpStatus.ResponseTimeout)
                                Close(RcpStatus.ConnectionReset);
                        }, null);
                }, null, seconds * 1000, seconds * 1000);
            }
        }

        /// <summary>The level the device granted at login: 2 user, 255 command-specific rights, 0 none.</summary>
        public int getPrivilegeLevel() => m_privilegeLevel;

        public int getInfo(int key)
        {
            byte[] data = null;
            return getInfo(key, ref data);
        }

        /// <summary>TLS details of the connection; 0 when there are none (plain TCP).</summary>
        public int getInfo(int key, ref byte[] data)
        {
            switch (key)
            {
                case (int)RcpCInfo.TLSCurrentProtocol:
                case (int)CommunicationLibCommand.COMLIB_GET_NEGOTIATED_TLS_VERSION:
                    switch (m_tlsProtocol)
                    {
                        case SslProtocols.Tls: return 0x0301;
                        case SslProtocols.Tls11: return 0x0302;
                        case SslProtocols.Tls12: return 0x0303;
                        default: return (int)m_tlsProtocol >= 12288 ? 0x0304 : 0;
                    }
                default:
                    // No client certificate and no cipher suite number are known here.
                    return 0;
            }
        }

        /// <summary>The certificates the device presented on a TLS connection, DER encoded.</summary>
        public byte[][] getRemoteCertificate() => m_remoteCertificates;

        #endregion

        #region Messages

        /// <summary>Delivers the device's notifications with one of <paramref name="opCodes"/>; returns the subscription id.</summary>
        public long subscribeMessageCallback(RcpCallback callback, object state, OpCode[] opCodes)
        {
            long id;
            lock (m_lock)
            {
                id = ++m_nextSubscription;
                m_subscriptions[id] = new Subscription { Callback = callback, State = state, OpCodes = new HashSet<OpCode>(opCodes) };
                if (m_stream == null)
                    m_sendChain = m_sendChain.ContinueWith(_ => Connect(), TaskScheduler.Default);
            }
            return id;
        }

        public void unsubscribeMessageCallback(long id)
        {
            lock (m_lock)
                m_subscriptions.Remove(id);
        }

        #endregion

        #region Firmware upload

        /// <summary>
        /// Sends the file in FIRMWARE_DATA requests; the device reports the progress with BVIP_UPLOAD_*
        /// notifications. Returns 0 when the upload started, else an error code.
        /// </summary>
        public int startFirmwareUpload(string path)
        {
            byte[] file;
            try
            {
                file = File.ReadAllBytes(path);
            }
            catch (Exception)
            {
                return RcpStatus.BadParameter;
            }
            m_uploadAborted = false;
            Task.Run(() =>
            {
                const int chunk = 64 * 1024;
                for (int offset = 0; offset < file.Length && !m_uploadAborted; offset += chunk)
                {
                    var os = new RcpOutputStream();
                    os.writeULong((uint)offset);
                    os.writeULong((uint)file.Length);
                    os.write(file, offset, Math.Min(chunk, file.Length - offset));
                    var reply = new RcpInputStream();
                    sendRequest(DefaultTimeout, RcpPlusDef.FIRMWARE_DATA, os, reply);
                    try
                    {
                        reply.wait();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            });
            return 0;
        }

        public void abortFirmwareUpload()
        {
            m_uploadAborted = true;
            var os = new RcpOutputStream();
            os.writeULong(0);
            os.writeULong(0);
            sendRequest(DefaultTimeout, RcpPlusDef.FIRMWARE_DATA, os);
        }

        #endregion
    }
}
