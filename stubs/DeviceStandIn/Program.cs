// Device stand-in: a fake camera on 127.0.0.1 that answers the RCP+ scan, RCP+ and HTTP; no video, no real firmware.
//
//   mono DeviceStandIn.exe --rcp-port 17560 --http-port 17580 --user service --password secret [--data device.txt] [--scan-port 1757]
//
// RCP+ (TCP, the framing of stubs/Britetec.RcpPlus/RcpClient.cs): a login with the user and password given here
// gets privilege level 2, any other is refused with status 0xa0; reads answer the value stored for (opcode tag, num),
// writes store the payload so a later read returns it, and a command without a value gets status 0x40. A written alarm
// task script (09F30C31) is answered by its compile result, pushed as a message of 09F30C30.
// Scan (UDP, 1757 on every address, shared, and --scan-port as well): any datagram gets the device's scan XML back. HTTP: GET/POST /upload.htm (firmware upload; every file part of it or of a POST / is kept: GET /<file name>; the file's
// header sets the reported software version), /maintenance_log.txt, /snap.jpg (JpegSize S/M/L/XL: 176/352/704/1408 wide, else 320), the device photo
// (/js/photos.json naming /photo.jpg, and /photos/photo_default.jpg: a blank placeholder as the snapshot), /rcp.xml?command=..&type=..&direction=..&num=..,
// /rtc_image_xml (the settings image: every stored value as hex; POST /xml stores such an image's values again)
// Both TCP ports take either: a connection whose first byte is 0 speaks RCP+, any other HTTP; HTTP requests also
// come through RCP+ (opcode 0xFFFF0020, as the program's RcpHttpClient sends them).
// BiCom (opcode F00C0C30, the payload a BiCom message): answered from the BiCom values by server type, object id and
// num; a Set stores its payload. Network services (0C62) writes replace the stored entries of their ids. ONVIF (HTTP POST /onvif/...): a Get operation answers the stored response content of
// that operation, a Set operation changes the matching elements of the stored Get response (see OnvifSet).
// The values live in the data file beside the program (device.txt), so two stand-ins can differ.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Britetec.RcpPlus;

namespace DeviceStandIn
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var device = Device.Start(args);
            Console.WriteLine($"Device stand-in: RCP+ 127.0.0.1:{device.RcpPort}, HTTP {device.HttpPort}, scan UDP {device.ScanPort}");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class Device : IDisposable
    {
        private readonly Dictionary<uint, byte[]> m_values = new Dictionary<uint, byte[]>();
        private readonly Dictionary<string, string> m_options = new Dictionary<string, string>();
        private TcpListener m_rcp;
        private TcpListener m_http;
        private readonly List<UdpClient> m_scan = new List<UdpClient>();
        private readonly List<TcpClient> m_connections = new List<TcpClient>();
        private MemoryStream m_firmware;

        public int RcpPort { get; private set; }
        public int HttpPort { get; private set; }
        public int ScanPort { get; private set; }

        /// <summary>Starts the listeners; a port of 0 (or none given) takes a free one, the scan port is 1757 unless given.</summary>
        public static Device Start(string[] args)
        {
            var d = new Device();
            for (int i = 0; i + 1 < args.Length; i += 2)
                d.m_options[args[i].TrimStart('-')] = args[i + 1];
            // Several value files (comma-separated) load in turn, a later line replacing an earlier value (camera.txt after device.txt).
            foreach (string file in d.Option("data", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.txt")).Split(','))
                d.Load(file);

            d.m_rcp = new TcpListener(IPAddress.Loopback, int.Parse(d.Option("rcp-port", "0")));
            d.m_http = new TcpListener(IPAddress.Loopback, int.Parse(d.Option("http-port", "0")));
            foreach (var listener in new[] { d.m_rcp, d.m_http })
            {
                listener.Start();
                new Thread(() => d.AcceptLoop(listener)) { IsBackground = true }.Start();
            }
            d.RcpPort = ((IPEndPoint)d.m_rcp.LocalEndpoint).Port;
            d.HttpPort = ((IPEndPoint)d.m_http.LocalEndpoint).Port;

            // The scan comes as a broadcast to UDP 1757 (the program's NetworkScanRcpPlusDevices.Port), so the scan socket
            // listens on every address; several stand-ins share the port (SO_REUSEADDR) and each answers the broadcast.
            // A --scan-port is answered besides 1757: the program asks 1757 alone whether a device of its tree is reachable.
            foreach (string port in new[] { "1757", d.Option("scan-port", "1757") }.Distinct())
            {
                var scan = new UdpClient();
                scan.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                scan.Client.Bind(new IPEndPoint(IPAddress.Any, int.Parse(port)));
                d.m_scan.Add(scan);
                d.ScanPort = ((IPEndPoint)scan.Client.LocalEndPoint).Port;
                new Thread(() => d.ScanLoop(scan)) { IsBackground = true }.Start();
            }
            d.Set(OpCode.HTTPPort, 0, Encode(OpCode.HTTPPort, d.HttpPort.ToString()));
            return d;
        }

        private string Option(string name, string defaultValue) => m_options.TryGetValue(name, out var v) ? v : defaultValue;

        public void Dispose()
        {
            m_rcp.Stop();
            m_scan.ForEach(s => s.Close());
            m_http.Stop();
            lock (m_connections)
                m_connections.ForEach(c => c.Close());
        }

        #region Values

        private const OpCode HttpTunnel = (OpCode)0xFFFF0020;

        // Licences: the stand-in holds the licences of its value file (09E0/0C4A) and no activation key, so it refuses
        // every key written to it with "invalid licence", as a device refuses a key not made for it.
        private const OpCode LicenceActivation = (OpCode)0xD0100C31;
        private const int InvalidLicence = 0x70;

        private static uint Key(OpCode opCode, ushort num) => ((uint)opCode & 0xFFFF0000) | num;

        private void Set(OpCode opCode, ushort num, byte[] value)
        {
            lock (m_values)
                m_values[Key(opCode, num)] = value;
        }

        private byte[] Get(OpCode opCode, ushort num)
        {
            lock (m_values)
                return m_values.TryGetValue(Key(opCode, num), out var v) ? v : null;
        }

        private string GetText(OpCode opCode) => Decode(opCode, Get(opCode, 0) ?? new byte[0]);

        /// <summary>Lines "opcode(hex) num value"; '#' starts a comment line.</summary>
        private void Load(string path)
        {
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                string[] p = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (LoadBiComOrOnvif(p))
                    continue;
                var opCode = (OpCode)Convert.ToUInt32(p[0], 16);
                Set(opCode, ushort.Parse(p[1]), Encode(opCode, p.Length > 2 ? p[2] : ""));
            }
        }

        /// <summary>Text to payload by the opcode's data type: numbers, hex bytes (P_OCTET) or text.</summary>
        private static byte[] Encode(OpCode opCode, string text)
        {
            var os = new RcpOutputStream();
            switch (((uint)opCode >> 8) & 0xFF)
            {
                case 0x00:
                case 0x01: os.writeOctet(byte.Parse(text)); break;
                case 0x02: os.writeUShort(ushort.Parse(text)); break;
                case 0x04: os.writeInt(int.Parse(text)); break;
                case 0x08: os.writeULong(uint.Parse(text)); break;
                case 0x10: os.writeString(text); break;
                case 0x14: os.writeWString(text); break;
                default:
                    string hex = text.Replace(" ", "").Replace("-", "");
                    for (int i = 0; i + 1 < hex.Length; i += 2)
                        os.writeOctet(Convert.ToByte(hex.Substring(i, 2), 16));
                    break;
            }
            return os.ToArray();
        }

        private static string Decode(OpCode opCode, byte[] data)
        {
            var s = new RcpInputStream(data);
            switch (((uint)opCode >> 8) & 0xFF)
            {
                case 0x00:
                case 0x01: return s.readOctet().ToString();
                case 0x02: return s.readUShort().ToString();
                case 0x04: return s.readInt().ToString();
                case 0x08: return s.readULong().ToString();
                case 0x10: return s.readString();
                case 0x14: return s.readWString();
                default: return string.Join(" ", data.Select(b => b.ToString("x2")));
            }
        }

        #endregion

        #region RCP+

        private void AcceptLoop(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    TcpClient c = listener.AcceptTcpClient();
                    lock (m_connections)
                        m_connections.Add(c);
                    new Thread(() =>
                    {
                        var first = new byte[1];
                        int read;
                        try
                        {
                            read = c.Client.Receive(first, SocketFlags.Peek);
                        }
                        catch (Exception)
                        {
                            // Dispose closed the connection before it was read (an unhandled
                            // exception here ends the process that hosts the stand-in).
                            return;
                        }
                        if (read == 1 && first[0] == 0)
                            Serve(c);
                        else
                            ServeHttp(c);
                    }) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(TcpClient client)
        {
            Stream stream = client.GetStream();
            int level = 0;
            List<byte[]> progress = null;
            byte[] compiled = null;
            try
            {
                while (true)
                {
                    byte[] payload = RcpClient.ReadFrame(stream, out RcpHeader hdr, out uint id, out uint session);
                    if (payload == null)
                        break;
                    int status = 0;
                    byte[] reply = new byte[0];
                    if (hdr.opCode == RcpPlusDef.LOGIN)
                    {
                        var p = new RcpInputStream(payload);
                        bool ok = p.readString() == Option("user", "service") && p.readString() == Option("password", "");
                        level = ok ? 2 : 0;
                        Log(ok ? "login" : "login refused");
                        status = ok ? 0 : RcpStatus.InvalidAuthorizationLevel;
                        reply = new[] { (byte)level };
                    }
                    else if (level == 0)
                        status = RcpStatus.InvalidAuthorizationLevel;
                    else if (hdr.opCode == RcpPlusDef.FIRMWARE_DATA)
                        ReceiveFirmware(new RcpInputStream(payload), stream);
                    else if (hdr.opCode == HttpTunnel)
                    {
                        // The reply's status is the HTTP status, its payload the header lines and the body.
                        var r = Http(payload);
                        status = r.status;
                        reply = Encoding.ASCII.GetBytes($"Content-Type: {r.type}\r\nContent-Length: {r.body.Length}\r\n\r\n").Concat(r.body).ToArray();
                    }
                    else if (((uint)hdr.opCode & 0xFFFFFF00) == ((uint)OpCode.BICOM & 0xFFFFFF00))
                        reply = BiCom(hdr.num, payload);
                    else if (((uint)hdr.opCode & 0xFFFFFFFE) == TaggedConfig)
                        status = TaggedConfigRequest(hdr.num, payload, ((uint)hdr.opCode & 1) != 0, out reply);
                    else if (hdr.opCode == RcpPlusDef.CONNECT_VIDEO)
                        reply = new byte[16];   // port, changed, client type, clients: no media connection
                    else if (hdr.opCode == RcpPlusDef.LIVE_CHECK || hdr.opCode == RcpPlusDef.DISCONNECT_VIDEO)
                        reply = new byte[0];
                    else if (hdr.opCode == LicenceActivation)
                        status = InvalidLicence;
                    else if (hdr.opCode == OpCode.CMCertificateStoreCommand && (progress = CertificateRequest(payload)) != null) { }
                    else if (hdr.opCode == NetworkServicesWrite)
                        WriteNetworkServices(payload);
                    else if (((uint)hdr.opCode & 1) != 0)
                    {
                        Set(hdr.opCode, hdr.num, payload);
                        Console.WriteLine($"set {(uint)hdr.opCode:X8} num {hdr.num}: {BitConverter.ToString(payload)}");
                        if ((uint)hdr.opCode == AlarmTaskScript + 1)
                            compiled = CompileResult(payload);
                    }
                    else if ((reply = Get(hdr.opCode, hdr.num)) == null)
                    {
                        reply = new byte[0];
                        status = RcpStatus.InvalidCommand;
                        Console.WriteLine($"no value for {(uint)hdr.opCode:X8} num {hdr.num}");
                    }
                    Send(stream, hdr.opCode, hdr.num, status == 0 || hdr.opCode == HttpTunnel ? Britetec.RcpPlus.Action.GET : Britetec.RcpPlus.Action.FAIL, id, session, status, reply);
                    progress?.ForEach(p => Send(stream, OpCode.CMCertificateRequestProgress, 0, Britetec.RcpPlus.Action.NOTIFICATION, 0, session, 0, p));
                    progress = null;
                    if (compiled != null)
                        Send(stream, (OpCode)AlarmTaskScript, hdr.num, Britetec.RcpPlus.Action.NOTIFICATION, 0, session, 0, compiled);
                    compiled = null;
                    if (hdr.opCode == RcpPlusDef.LOGIN)
                        Send(stream, OpCode.VersionInfo, 0, Britetec.RcpPlus.Action.NOTIFICATION, 0, session, 0, Get(OpCode.SWVersion, 0) ?? new byte[0]);
                }
            }
            catch (Exception)
            {
                // The client went away.
            }
            client.Close();
            lock (m_connections)
                m_connections.Remove(client);
        }

        private const uint AlarmTaskScript = 0x09F30C30;

        /// <summary>
        /// The compile result the device pushes (as a message of the script's opcode) after the alarm task script is
        /// written: u32 result (1 = not valid), u32 reserved, then the error text. A script that does not unpack is not valid.
        /// </summary>
        private static byte[] CompileResult(byte[] script)
        {
            try
            {
                MSCompression.Decompress(script);
                return new byte[8];
            }
            catch (CompressionException e)
            {
                return new byte[] { 0, 0, 0, 1, 0, 0, 0, 0 }.Concat(Encoding.ASCII.GetBytes(e.Message)).ToArray();
            }
        }

        private static void Send(Stream stream, OpCode opCode, ushort num, Britetec.RcpPlus.Action action, uint id, uint session, int status, byte[] payload)
        {
            byte[] frame = RcpClient.Frame(opCode, num, (int)action, id, session, status, payload);
            lock (stream)
                stream.Write(frame, 0, frame.Length);
        }

        /// <summary>Collects FIRMWARE_DATA parts, reporting progress with BVIP_UPLOAD_* messages; total 0 aborts.</summary>
        private void ReceiveFirmware(RcpInputStream p, Stream stream)
        {
            uint offset = p.readULong(), total = p.readULong();
            if (total == 0)
            {
                m_firmware = null;
                Send(stream, RcpPlusDef.BVIP_UPLOAD_FAIL, 0, Britetec.RcpPlus.Action.NOTIFICATION, 0, 0, 0, new byte[4]);
                return;
            }
            if (offset == 0)
            {
                m_firmware = new MemoryStream();
                Send(stream, RcpPlusDef.BVIP_UPLOAD_INIT, 0, Britetec.RcpPlus.Action.NOTIFICATION, 0, 0, 0, new byte[4]);
            }
            byte[] data = new byte[p.available()];
            p.read(data, 0, data.Length);
            m_firmware?.Write(data, 0, data.Length);
            long done = m_firmware?.Length ?? 0;
            Send(stream, RcpPlusDef.BVIP_UPLOAD_PROGRESS, 0, Britetec.RcpPlus.Action.NOTIFICATION, 0, 0, 0, new RcpULong((uint)(done * 100 / total)).ToArray());
            if (done >= total)
            {
                Install(m_firmware.ToArray());
                Send(stream, RcpPlusDef.BVIP_UPLOAD_COMPLETE, 0, Britetec.RcpPlus.Action.NOTIFICATION, 0, 0, 0, new byte[4]);
            }
        }

        /// <summary>
        /// Takes the version of the firmware file's header as the new software version: bytes b0 b1 b2 b3 at offset 12 are
        /// version b2.b3, build low nibble of b1 and b0 (as FirmwareUpload/FirmwareFileRcpp.cs reads them), reported "b2b30nb0".
        /// </summary>
        private void Install(byte[] file)
        {
            if (file.Length >= 16)
            {
                Set(OpCode.SWVersion, 0, Encode(OpCode.SWVersion, $"{file[14]:X2}{file[15]:X2}0{file[13] & 0xF:X1}{file[12]:X2}"));
                Log("firmware " + GetText(OpCode.SWVersion) + " installed, rebooted");
            }
        }

        private readonly List<string> m_log = new List<string>();

        /// <summary>The maintenance log (GET /maintenance_log.txt): one line per login, firmware and received file.</summary>
        private void Log(string text)
        {
            lock (m_log)
                m_log.Add($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}");
        }

        /// <summary>
        /// A certificate request (store command with a key type and a request type, 0 signing request, 3 self-signed):
        /// the new entry joins the certificate list (F0280C30: entries of tagged fields, label, type, subject, issuer, not
        /// after) and the request progress is reported, generating and then done, as a device does. Other store
        /// commands give null and are kept as writes.
        /// </summary>
        private List<byte[]> CertificateRequest(byte[] payload)
        {
            var tags = new Dictionary<int, byte[]>();
            for (int i = 0; i + 4 <= payload.Length;)
            {
                int len = payload[i] << 8 | payload[i + 1];
                if (len < 4 || i + len > payload.Length)
                    break;
                tags[payload[i + 2] << 8 | payload[i + 3]] = payload.Skip(i + 4).Take(len - 4).ToArray();
                i += len;
            }
            if (!tags.ContainsKey(0) || !tags.ContainsKey(1) || !tags.ContainsKey(2))
                return null;
            byte[] label = tags[0].TakeWhile(b => b != 0).ToArray();
            uint type = (uint)(tags[2][0] << 24 | tags[2][1] << 16 | tags[2][2] << 8 | tags[2][3]);
            string name = tags.TryGetValue(5, out var cn) ? Encoding.UTF8.GetString(cn).TrimEnd('\0') : Encoding.ASCII.GetString(label);
            byte[] Tag(int tag, byte[] data) => new[] { (byte)((data.Length + 4) >> 8), (byte)(data.Length + 4), (byte)(tag >> 8), (byte)tag }.Concat(data).ToArray();
            byte[] U32(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
            byte[] Progress(uint status) => Tag(0, U32(type).Concat(U32(status)).ToArray()).Concat(Tag(1, label)).ToArray();
            var unicode = Encoding.BigEndianUnicode;
            byte[] entry = Tag(1, label).Concat(Tag(2, U32(type == 3 ? 1u | 4u : 2u | 4u))).Concat(Tag(3, unicode.GetBytes(name))).ToArray();
            if (type == 3)
                entry = entry.Concat(Tag(5, unicode.GetBytes(name))).Concat(Tag(6, unicode.GetBytes(DateTime.UtcNow.AddYears(10).ToString("yyMMddHHmmss") + "Z"))).ToArray();
            Set(OpCode.CMCertificateList, 0, (Get(OpCode.CMCertificateList, 0) ?? new byte[0]).Concat(Tag(0, entry)).ToArray());
            return new List<byte[]> { Progress(25), Progress(100) };
        }

        #endregion

        // Network services (0C620C30): list entries (length u16, tag 0x8000) of tagged fields, field 1 the service id.
        // A write carries the changed services only; each replaces the stored entry of its id.
        private const OpCode NetworkServicesWrite = (OpCode)0x0C620C31;

        private void WriteNetworkServices(byte[] payload)
        {
            List<byte[]> Entries(byte[] list)
            {
                var result = new List<byte[]>();
                for (int i = 0; i + 4 <= list.Length;)
                {
                    int len = list[i] << 8 | list[i + 1];
                    if (len < 4 || i + len > list.Length)
                        break;
                    result.Add(list.Skip(i).Take(len).ToArray());
                    i += len;
                }
                return result;
            }
            // The id field is the first field of an entry: entry header 4 bytes, field header 4 bytes, then the id.
            string Id(byte[] entry) => BitConverter.ToString(entry, 8, Math.Min(4, entry.Length - 8));
            var written = Entries(payload);
            var stored = Entries(Get(NetworkServicesWrite, 0) ?? new byte[0])
                .Select(e => written.FirstOrDefault(w => Id(w) == Id(e)) ?? e).ToList();
            Set(NetworkServicesWrite, 0, stored.SelectMany(e => e).ToArray());
            Console.WriteLine($"set {(uint)NetworkServicesWrite:X8} num 0: {BitConverter.ToString(payload)}");
        }

        #region Scan and HTTP

        private void ScanLoop(UdpClient scan)
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    scan.Receive(ref from);
                    byte[] xml = Encoding.UTF8.GetBytes(ScanXml());
                    scan.Send(xml, xml.Length, from);
                }
            }
            catch (Exception)
            {
                // The socket was closed.
            }
        }

        /// <summary>The scan reply as RcppTools/XmlDeviceDetails reads it.</summary>
        public string ScanXml()
        {
            string mac = string.Join("-", (Get(OpCode.ECP_Ethernet_MAC, 0) ?? new byte[6]).Select(b => b.ToString("X2")));
            return "<root><device>"
                + $"<unitName>{SecurityElement(GetText(OpCode.DId))}</unitName><unitIPAddress>127.0.0.1</unitIPAddress>"
                + $"<physAddress>{mac}</physAddress><serialNumber>{GetText(OpCode.HWVersion)}:{GetText(OpCode.SWVersion)}</serialNumber>"
                + $"<RCPPort>{RcpPort}</RCPPort><HTTPPort>{HttpPort}</HTTPPort><HTTPSPort>0</HTTPSPort><Flags>0</Flags>"
                + "</device></root>";
        }

        private static string SecurityElement(string s) => System.Security.SecurityElement.Escape(s);

        /// <summary>One request per connection: request line, headers, a Content-Length body; then the answer.</summary>
        private void ServeHttp(TcpClient client)
        {
            try
            {
                Stream stream = client.GetStream();
                var head = new List<byte>();
                while (head.Count < 4 || head[head.Count - 1] != '\n' || head[head.Count - 3] != '\n')
                {
                    int b = stream.ReadByte();
                    if (b < 0)
                        return;
                    head.Add((byte)b);
                }
                string text = Encoding.ASCII.GetString(head.ToArray());
                var m = System.Text.RegularExpressions.Regex.Match(text, @"content-length:\s*(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (text.IndexOf("100-continue", StringComparison.OrdinalIgnoreCase) >= 0)
                    stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
                var body = new byte[m.Success ? int.Parse(m.Groups[1].Value) : 0];
                int got = 0;
                for (int n; got < body.Length && (n = stream.Read(body, got, body.Length - got)) > 0; got += n) { }
                // A client that went away before its body was complete (an aborted upload) gets nothing done.
                if (got < body.Length)
                    return;
                var r = Http(head.Concat(body).ToArray());
                byte[] answer = Encoding.ASCII.GetBytes($"HTTP/1.1 {r.status} {(HttpStatusCode)r.status}\r\nContent-Type: {r.type}\r\n"
                    + $"Content-Length: {r.body.Length}\r\nConnection: close\r\n\r\n");
                stream.Write(answer, 0, answer.Length);
                stream.Write(r.body, 0, r.body.Length);
            }
            catch (Exception)
            {
                // The client went away.
            }
            client.Close();
            lock (m_connections)
                m_connections.Remove(client);
        }

        /// <summary>Answers an HTTP request given as its bytes (request line, headers, blank line, body).</summary>
        private (int status, string type, byte[] body) Http(byte[] request)
        {
            // Latin-1 keeps one char per byte, so positions in the text are positions in the bytes.
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            string text = latin1.GetString(request);
            int headEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string[] lines = text.Substring(0, Math.Max(headEnd, 0)).Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] requestLine = lines[0].Split(' ');
            string target = requestLine.Length > 1 ? requestLine[1] : "/";
            int q = target.IndexOf('?');
            string path = (q < 0 ? target : target.Substring(0, q)).ToLowerInvariant();
            var query = (q < 0 ? "" : target.Substring(q + 1)).Split('&').Select(kv => kv.Split(new[] { '=' }, 2))
                .Where(kv => kv.Length == 2).ToDictionary(kv => kv[0], kv => Uri.UnescapeDataString(kv[1]));
            switch (path)
            {
                case "/upload.htm":
                    if (requestLine[0] == "POST")
                    {
                        string contentType = lines.FirstOrDefault(l => l.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase)) ?? "";
                        string boundary = "--" + contentType.Split(new[] { "boundary=" }, StringSplitOptions.None).Last().Trim('"', ' ');
                        Install(latin1.GetBytes(MultipartFile(text.Substring(headEnd + 4), boundary)));
                        KeepUploads(text.Substring(headEnd + 4), boundary, latin1);
                    }
                    return (200, "text/html", Encoding.UTF8.GetBytes("<html><body><form method=\"post\" enctype=\"multipart/form-data\"><input type=\"file\" name=\"file\"/></form></body></html>"));
                case "/":
                    // The home page; a certificate is posted here (DeviceTools.ShowUploadCertificatesDialog): kept, not installed.
                    if (requestLine[0] == "POST")
                    {
                        string contentType = lines.FirstOrDefault(l => l.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase)) ?? "";
                        KeepUploads(text.Substring(headEnd + 4), "--" + contentType.Split(new[] { "boundary=" }, StringSplitOptions.None).Last().Trim('"', ' '), latin1);
                    }
                    return (200, "text/html", Encoding.UTF8.GetBytes("<html><body></body></html>"));
                case "/maintenance_log.txt":
                    lock (m_log)
                        return (200, "text/plain", Encoding.UTF8.GetBytes(string.Join("\r\n", m_log) + "\r\n"));
                case "/js/photos.json":
                    // The device photos (RcppDevice.GetDeviceImage from firmware 1904 on, read by PhotosMap): the
                    // stand-in reports no product id (0), whose photo is photo.jpg.
                    return (200, "application/json", Encoding.UTF8.GetBytes("{\"devicephotos\":[{\"comment\":\"stand-in\",\"productid\":0,\"photo\":\"photo.jpg\"}]}"));
                case "/photo.jpg":
                case "/photos/photo_default.jpg":
                    // The device photo (Device Info, the web-app host's /image): a blank placeholder, made as the snapshot.
                case "/snap.jpg":
                case "/snap_any.jpg":
                    // JpegSize S, M, L and XL are 176, 352, 704 and 1408 pixels wide (4:3); none is 320.
                    int width = query.TryGetValue("JpegSize", out string size) ? 176 << Math.Max(0, Array.IndexOf(new[] { "S", "M", "L", "XL" }, size)) : 320;
                    using (var bmp = new Bitmap(width, width * 3 / 4))
                    using (var ms = new MemoryStream())
                    {
                        using (var g = Graphics.FromImage(bmp))
                            g.Clear(Color.Gray);
                        bmp.Save(ms, ImageFormat.Jpeg);
                        return (200, "image/jpeg", ms.ToArray());
                    }
                case "/rcp.xml":
                    return (200, "text/xml", Encoding.UTF8.GetBytes(RcpXml(query)));
                case "/xml":
                    // A settings image posted back (restore, transfer): its values are stored again, but for the unit's own
                    // hardware version, MAC address and HTTP port.
                    if (requestLine[0] != "POST")
                        return (404, "text/plain", new byte[0]);
                    var own = new[] { OpCode.HWVersion, OpCode.ECP_Ethernet_MAC, OpCode.HTTPPort }.Select(o => Key(o, 0)).ToArray();
                    foreach (System.Text.RegularExpressions.Match v in System.Text.RegularExpressions.Regex.Matches(text.Substring(headEnd + 4), "<value key=\"([0-9a-f]{8})\">([0-9a-f]*)</value>"))
                        if (!own.Contains(Convert.ToUInt32(v.Groups[1].Value, 16)))
                            lock (m_values)
                                m_values[Convert.ToUInt32(v.Groups[1].Value, 16)] = Enumerable.Range(0, v.Groups[2].Length / 2).Select(i => Convert.ToByte(v.Groups[2].Value.Substring(2 * i, 2), 16)).ToArray();
                    Log("settings image restored");
                    return (200, "text/html", new byte[0]);
                case "/rtc_image_xml":
                    lock (m_values)
                        return (200, "text/xml", Encoding.UTF8.GetBytes("<rtc>" + string.Concat(m_values.Select(kv =>
                            $"<value key=\"{kv.Key:x8}\">{string.Concat(kv.Value.Select(b => b.ToString("x2")))}</value>")) + "</rtc>"));
                default:
                    if (path.StartsWith("/onvif/") && headEnd >= 0)
                        return Onvif(Encoding.UTF8.GetString(request, headEnd + 4, request.Length - headEnd - 4));
                    lock (m_uploads)
                        if (m_uploads.TryGetValue(path.TrimStart('/'), out byte[] kept))
                            return (200, "application/octet-stream", kept);
                    return (404, "text/plain", new byte[0]);
            }
        }

        private readonly Dictionary<string, byte[]> m_uploads = new Dictionary<string, byte[]>();

        /// <summary>Keeps every file part of an upload.htm post (certificate, logo, ...) under its file name, readable again
        /// with GET /&lt;file name&gt;, and names it on the console.</summary>
        private void KeepUploads(string body, string boundary, Encoding latin1)
        {
            foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                var name = headerEnd < 0 ? null : System.Text.RegularExpressions.Regex.Match(part.Substring(0, headerEnd), "filename=\"?([^\";\r]+)");
                if (name == null || !name.Success)
                    continue;
                string content = part.Substring(headerEnd + 4);
                byte[] data = latin1.GetBytes(content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content);
                lock (m_uploads)
                    m_uploads[name.Groups[1].Value.ToLowerInvariant()] = data;
                Console.WriteLine($"received {name.Groups[1].Value}, {data.Length} bytes");
                Log($"received {name.Groups[1].Value}, {data.Length} bytes");
            }
        }

        /// <summary>The part named "file" of a multipart/form-data body.</summary>
        private static string MultipartFile(string body, string boundary)
        {
            foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0 || part.Substring(0, headerEnd).IndexOf("name=\"file\"", StringComparison.OrdinalIgnoreCase) < 0
                    && part.Substring(0, headerEnd).IndexOf("name=file", StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                string content = part.Substring(headerEnd + 4);
                return content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content;
            }
            return "";
        }

        /// <summary>Reads or writes a value as the program's RcppCgiResponse reads it.</summary>
        private string RcpXml(Dictionary<string, string> query)
        {
            string[] types = { "F_FLAG", "T_OCTET", "T_WORD", "", "T_INT", "", "", "", "T_DWORD", "", "", "", "P_OCTET", "", "", "", "P_STRING", "", "", "", "P_UNICODE" };
            string Q(string key) => query.TryGetValue(key, out var v) ? v : null;
            uint command = Convert.ToUInt32(Q("command"), 16);
            int type = Array.IndexOf(types, Q("type"));
            bool write = string.Equals(Q("direction"), "WRITE", StringComparison.OrdinalIgnoreCase);
            ushort num = ushort.Parse(Q("num") ?? "0");
            var opCode = (OpCode)(command << 16 | (uint)type << 8 | (write ? 0x31u : 0x30u));
            string result;
            if (write)
            {
                Set(opCode, num, Encode(opCode, Q("payload") ?? ""));
                result = "<result></result>";
            }
            else
            {
                byte[] value = Get(opCode, num);
                string text = value == null ? null : type == 0x0C ? string.Concat(value.Select(b => b.ToString("x2"))) : Decode(opCode, value);
                result = value == null ? "<result><err>0x40</err></result>"
                    : type >= 0x0C ? $"<result><str>{SecurityElement(text)}</str><len>{value.Length}</len></result>"
                    : $"<result><dec>{text}</dec></result>";
            }
            return $"<rcp><command><hex>0x{command:x4}</hex><dec>{command}</dec></command><type>{Q("type")}</type>"
                + $"<direction>{(write ? "WRITE" : "READ")}</direction><num>{num}</num>{result}</rcp>";
        }

        #endregion
        #region BiCom and ONVIF

        private readonly Dictionary<string, byte[]> m_bicom = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, string> m_onvif = new Dictionary<string, string>();

        /// <summary>
        /// "bicom num ssoooo hex bytes" (server type and object id, the value as the device sends it) and
        /// "onvif Operation content" (the content of the operation's response element) lines.
        /// </summary>
        private bool LoadBiComOrOnvif(string[] p)
        {
            if (p[0] == "bicom" && p.Length > 2)
            {
                string[] v = p[2].Split(new[] { ' ' }, 2);
                m_bicom[BiComKey(ushort.Parse(p[1]), v[0])] = Encode((OpCode)0x00000C30, v.Length > 1 ? v[1] : "");
                return true;
            }
            if (p[0] == "vca" && p.Length > 2)
            {
                string[] v = p[2].Split(new[] { ' ' }, 3);
                m_tagged[TaggedKey(ushort.Parse(p[1]), Convert.ToUInt32(v[0], 16), Convert.ToUInt16(v[1], 16))] = Encode((OpCode)0x00000C30, v.Length > 2 ? v[2] : "");
                return true;
            }
            if (p[0] == "onvif")
            {
                m_onvif[p[1]] = p.Length > 2 ? p[2] : "";
                return true;
            }
            return false;
        }

        // VCA tagged configurations (opcode 0A420C30/31, per video line): config id u32, then items tag u16, length u16,
        // payload. A read answers the stored items of the tags asked for, a write stores its items.
        private const uint TaggedConfig = 0x0A420C30;
        private readonly Dictionary<string, byte[]> m_tagged = new Dictionary<string, byte[]>();

        private static string TaggedKey(ushort num, uint config, ushort tag) => $"{num} {config:X8} {tag:X4}";

        private int TaggedConfigRequest(ushort num, byte[] request, bool write, out byte[] reply)
        {
            var p = new RcpInputStream(request);
            uint config = p.readULong();
            var answer = new RcpOutputStream();
            answer.writeULong(config);
            while (p.available() >= 4)
            {
                ushort tag = p.readUShort(), length = p.readUShort();
                byte[] value = new byte[Math.Min(length, p.available())];
                p.read(value, 0, value.Length);
                if (tag == 0)
                    continue;   // the program's requests end in 4 zero bytes (ViprocTaggedConfig.Length counts one item more)
                lock (m_tagged)
                {
                    if (write)
                        m_tagged[TaggedKey(num, config, tag)] = value;
                    else if (!m_tagged.TryGetValue(TaggedKey(num, config, tag), out value))
                    {
                        Console.WriteLine($"no value for 0A420C30 num {num} config {config:X8} tag {tag:X4}");
                        reply = new byte[0];
                        return RcpStatus.InvalidCommand;
                    }
                }
                answer.writeUShort(tag);
                answer.writeUShort((ushort)value.Length);
                answer.write(value, 0, value.Length);
            }
            reply = write ? new byte[0] : answer.ToArray();
            return 0;
        }

        private static string BiComKey(ushort num, string serverAndObject) => num + " " + serverAndObject.ToLowerInvariant();

        /// <summary>
        /// A BiCom message: [mode byte >= 0x80] format revision, server type, object id (2 bytes), operation, payload.
        /// The answer repeats the header and the operation: a Set (2) or SetGet (3) stores the payload and answers it,
        /// any other operation answers the stored value; an object without a value gets the error operation (0x6F).
        /// </summary>
        private byte[] BiCom(ushort num, byte[] message)
        {
            int i = message.Length > 0 && message[0] >= 0x80 ? 1 : 0;
            if (message.Length < i + 5)
                return new byte[0];
            byte op = message[i + 4];
            string key = BiComKey(num, BitConverter.ToString(message, i + 1, 3).Replace("-", ""));
            byte[] value = message.Skip(i + 5).ToArray();
            lock (m_bicom)
            {
                if (op == 2 || op == 3)
                {
                    m_bicom[key] = value;
                    Console.WriteLine($"set bicom {key}: {BitConverter.ToString(value)}");
                }
                else if (!m_bicom.TryGetValue(key, out value))
                {
                    Console.WriteLine($"no value for bicom {key}");
                    return message.Take(i + 4).Concat(new byte[] { 0x6F, 0x01 }).ToArray();
                }
            }
            return message.Take(i + 5).Concat(op == 0x0A ? new byte[0] : value).ToArray();
        }

        private const string SoapNamespaces = " xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:tt=\"http://www.onvif.org/ver10/schema\""
            + " xmlns:tds=\"http://www.onvif.org/ver10/device/wsdl\" xmlns:trt=\"http://www.onvif.org/ver10/media/wsdl\"";

        /// <summary>
        /// A SOAP request: a Get operation answers its stored response content, a Set operation changes the stored
        /// Get response (OnvifSet) and answers an empty response; an operation without values answers a fault.
        /// </summary>
        private (int status, string type, byte[] body) Onvif(string soap)
        {
            var doc = new System.Xml.XmlDocument();
            System.Xml.XmlElement request;
            try
            {
                doc.LoadXml(soap);
                request = doc.DocumentElement.ChildNodes.OfType<System.Xml.XmlElement>().First(n => n.LocalName == "Body")
                    .ChildNodes.OfType<System.Xml.XmlElement>().First();
            }
            catch (Exception)
            {
                return (400, "text/plain", new byte[0]);
            }
            string op = request.LocalName, content = null;
            lock (m_onvif)
            {
                if (op.StartsWith("Set"))
                {
                    content = OnvifSet(request) ? "" : null;
                    Console.WriteLine($"set onvif {op}" + (content == null ? ": not supported" : ""));
                }
                else
                    m_onvif.TryGetValue(op, out content);
            }
            string body = content == null
                ? "<s:Fault><s:Code><s:Value>s:Receiver</s:Value></s:Code><s:Reason><s:Text xml:lang=\"en\">Action not supported: " + op + "</s:Text></s:Reason></s:Fault>"
                : $"<r:{op}Response xmlns:r=\"{request.NamespaceURI}\">{content}</r:{op}Response>";
            return (content == null ? 500 : 200, "application/soap+xml; charset=utf-8",
                Encoding.UTF8.GetBytes($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><s:Envelope{SoapNamespaces}><s:Body>{body}</s:Body></s:Envelope>"));
        }

        /// <summary>
        /// Writes the values of a Set request into the stored response of its Get operation (the longest stored
        /// "Get..." that the Set's name continues, without a plural s, e.g. SetHostnameFromDHCP changes GetHostname, SetUser
        /// GetUsers and SetRecordingJobConfiguration GetRecordingJobs): each leaf of the
        /// request changes the leaves of the stored response whose element path holds the request leaf's path in order
        /// (names compared without a plural s), e.g. NetworkInterface/IPv4/Manual/Address changes
        /// NetworkInterfaces/IPv4/Config/Manual/Address.
        /// </summary>
        private bool OnvifSet(System.Xml.XmlElement request)
        {
            string get = m_onvif.Keys.Where(k => k.StartsWith("Get") && ("Get" + request.LocalName.Substring(3)).StartsWith(k.TrimEnd('s')))
                .OrderByDescending(k => k.Length).FirstOrDefault();
            if (get == null)
                return false;
            var stored = new System.Xml.XmlDocument();
            stored.LoadXml($"<r{SoapNamespaces}>{m_onvif[get]}</r>");
            var storedLeaves = Leaves(stored.DocumentElement).ToList();
            foreach (var leaf in Leaves(request))
            {
                string[] path = ElementPath(leaf, request);
                foreach (var target in storedLeaves.Where(t => t.LocalName == leaf.LocalName && HoldsInOrder(ElementPath(t, stored.DocumentElement), path)))
                    target.InnerText = leaf.InnerText;
            }
            m_onvif[get] = stored.DocumentElement.InnerXml.Replace(SoapNamespaces, "");
            return true;
        }

        private static IEnumerable<System.Xml.XmlElement> Leaves(System.Xml.XmlElement e)
        {
            var children = e.ChildNodes.OfType<System.Xml.XmlElement>().ToList();
            return children.Count == 0 ? new[] { e } : children.SelectMany(Leaves);
        }

        private static string[] ElementPath(System.Xml.XmlNode e, System.Xml.XmlNode top)
        {
            var path = new List<string>();
            for (; e != null && e != top; e = e.ParentNode)
                path.Insert(0, e.LocalName.TrimEnd('s'));
            return path.ToArray();
        }

        private static bool HoldsInOrder(string[] path, string[] part)
        {
            int j = 0;
            foreach (string name in path)
                if (j < part.Length && name == part[j])
                    j++;
            return j == part.Length;
        }

        #endregion
    }
}
