// Device stand-in: a fake camera on 127.0.0.1 that answers the RCP+ scan, RCP+ and HTTP; no video, no real firmware.
//
//   mono DeviceStandIn.exe --rcp-port 17560 --http-port 17580 --scan-port 17570 --user service --password secret [--data device.txt]
//
// RCP+ (TCP, the framing of stubs/Britetec.RcpPlus/RcpClient.cs): a login with the user and password given here
// gets privilege level 2, any other is refused with status 0xa0; reads answer the value stored for (opcode tag, num),
// writes store the payload so a later read returns it, and a command without a value gets status 0x40.
// Scan (UDP): any datagram gets the device's scan XML back. HTTP: GET/POST /upload.htm (firmware upload; the file's
// header sets the reported software version), /snap.jpg, /rcp.xml?command=..&type=..&direction=..&num=..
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
        private HttpListener m_http;
        private UdpClient m_scan;
        private readonly List<TcpClient> m_connections = new List<TcpClient>();
        private MemoryStream m_firmware;

        public int RcpPort { get; private set; }
        public int HttpPort { get; private set; }
        public int ScanPort { get; private set; }

        /// <summary>Starts the listeners; a port of 0 (or none given) takes a free one.</summary>
        public static Device Start(string[] args)
        {
            var d = new Device();
            for (int i = 0; i + 1 < args.Length; i += 2)
                d.m_options[args[i].TrimStart('-')] = args[i + 1];
            d.Load(d.Option("data", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.txt")));

            d.m_rcp = new TcpListener(IPAddress.Loopback, int.Parse(d.Option("rcp-port", "0")));
            d.m_rcp.Start();
            d.RcpPort = ((IPEndPoint)d.m_rcp.LocalEndpoint).Port;
            new Thread(d.AcceptLoop) { IsBackground = true }.Start();

            d.m_scan = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(d.Option("scan-port", "0"))));
            d.ScanPort = ((IPEndPoint)d.m_scan.Client.LocalEndPoint).Port;
            new Thread(d.ScanLoop) { IsBackground = true }.Start();

            d.HttpPort = int.Parse(d.Option("http-port", "0"));
            if (d.HttpPort == 0)
            {
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                d.HttpPort = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }
            d.m_http = new HttpListener();
            d.m_http.Prefixes.Add($"http://127.0.0.1:{d.HttpPort}/");
            d.m_http.Start();
            new Thread(d.HttpLoop) { IsBackground = true }.Start();
            d.Set(OpCode.HTTPPort, 0, Encode(OpCode.HTTPPort, d.HttpPort.ToString()));
            return d;
        }

        private string Option(string name, string defaultValue) => m_options.TryGetValue(name, out var v) ? v : defaultValue;

        public void Dispose()
        {
            m_rcp.Stop();
            m_scan.Close();
            m_http.Close();
            lock (m_connections)
                m_connections.ForEach(c => c.Close());
        }

        #region Values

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

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient c = m_rcp.AcceptTcpClient();
                    lock (m_connections)
                        m_connections.Add(c);
                    new Thread(() => Serve(c)) { IsBackground = true }.Start();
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
                        status = ok ? 0 : RcpStatus.InvalidAuthorizationLevel;
                        reply = new[] { (byte)level };
                    }
                    else if (level == 0)
                        status = RcpStatus.InvalidAuthorizationLevel;
                    else if (hdr.opCode == RcpPlusDef.FIRMWARE_DATA)
                        ReceiveFirmware(new RcpInputStream(payload), stream);
                    else if (hdr.opCode == RcpPlusDef.CONNECT_VIDEO)
                        reply = new byte[16];   // port, changed, client type, clients: no media connection
                    else if (hdr.opCode == RcpPlusDef.LIVE_CHECK || hdr.opCode == RcpPlusDef.DISCONNECT_VIDEO)
                        reply = new byte[0];
                    else if (((uint)hdr.opCode & 1) != 0)
                        Set(hdr.opCode, hdr.num, payload);
                    else if ((reply = Get(hdr.opCode, hdr.num)) == null)
                    {
                        reply = new byte[0];
                        status = RcpStatus.InvalidCommand;
                    }
                    Send(stream, hdr.opCode, hdr.num, status == 0 ? Britetec.RcpPlus.Action.GET : Britetec.RcpPlus.Action.FAIL, id, session, status, reply);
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

        /// <summary>Takes the version field of the firmware file's header (offset 12) as the new software version.</summary>
        private void Install(byte[] file)
        {
            if (file.Length >= 16)
                Set(OpCode.SWVersion, 0, Encode(OpCode.SWVersion, BitConverter.ToString(file, 12, 4).Replace("-", "")));
        }

        #endregion

        #region Scan and HTTP

        private void ScanLoop()
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    m_scan.Receive(ref from);
                    byte[] xml = Encoding.UTF8.GetBytes(ScanXml());
                    m_scan.Send(xml, xml.Length, from);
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

        private void HttpLoop()
        {
            while (m_http.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = m_http.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(ctx);
                }
                catch (Exception ex)
                {
                    ctx.Response.StatusCode = 500;
                    Write(ctx, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
                }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            var request = ctx.Request;
            switch (request.Url.AbsolutePath.ToLowerInvariant())
            {
                case "/upload.htm":
                    if (request.HttpMethod == "POST")
                        Install(MultipartFile(request));
                    Write(ctx, "text/html", Encoding.UTF8.GetBytes("<html><body><form method=\"post\" enctype=\"multipart/form-data\"><input type=\"file\" name=\"file\"/></form></body></html>"));
                    break;
                case "/snap.jpg":
                case "/snap_any.jpg":
                    using (var bmp = new Bitmap(320, 240))
                    using (var ms = new MemoryStream())
                    {
                        using (var g = Graphics.FromImage(bmp))
                            g.Clear(Color.Gray);
                        bmp.Save(ms, ImageFormat.Jpeg);
                        Write(ctx, "image/jpeg", ms.ToArray());
                    }
                    break;
                case "/rcp.xml":
                    Write(ctx, "text/xml", Encoding.UTF8.GetBytes(RcpXml(request.QueryString)));
                    break;
                default:
                    ctx.Response.StatusCode = 404;
                    Write(ctx, "text/plain", new byte[0]);
                    break;
            }
        }

        private static void Write(HttpListenerContext ctx, string contentType, byte[] body)
        {
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        /// <summary>The part named "file" of a multipart/form-data body.</summary>
        private static byte[] MultipartFile(HttpListenerRequest request)
        {
            string boundary = "--" + request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            // Latin-1 keeps one char per byte, so indexes in the text are indexes in the body.
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            foreach (string part in text.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0 || part.Substring(0, headerEnd).IndexOf("name=\"file\"", StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                string content = part.Substring(headerEnd + 4);
                if (content.EndsWith("\r\n"))
                    content = content.Substring(0, content.Length - 2);
                return Encoding.GetEncoding("ISO-8859-1").GetBytes(content);
            }
            return new byte[0];
        }

        /// <summary>Reads or writes a value as the program's RcppCgiResponse reads it.</summary>
        private string RcpXml(System.Collections.Specialized.NameValueCollection q)
        {
            string[] types = { "F_FLAG", "T_OCTET", "T_WORD", "", "T_INT", "", "", "", "T_DWORD", "", "", "", "P_OCTET", "", "", "", "P_STRING", "", "", "", "P_UNICODE" };
            uint command = Convert.ToUInt32(q["command"], 16);
            int type = Array.IndexOf(types, q["type"]);
            bool write = string.Equals(q["direction"], "WRITE", StringComparison.OrdinalIgnoreCase);
            ushort num = ushort.Parse(q["num"] ?? "0");
            var opCode = (OpCode)(command << 16 | (uint)type << 8 | (write ? 0x31u : 0x30u));
            string result;
            if (write)
            {
                Set(opCode, num, Encode(opCode, q["payload"] ?? ""));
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
            return $"<rcp><command><hex>0x{command:x4}</hex><dec>{command}</dec></command><type>{q["type"]}</type>"
                + $"<direction>{(write ? "WRITE" : "READ")}</direction><num>{num}</num>{result}</rcp>";
        }

        #endregion
    }
}
