/*
 * Builds the fixed table of network services and security settings used to rate a set of devices,
 * keyed by the string constants below. The constructor hands the devices to Init. Init creates one
 * entry per key with its translated display name and a translated description. Service entries
 * also get protocols, ports, a network type and a rating delegate, while setting entries get
 * rating and display delegates. Init then swaps the finished table into Services and points every
 * entry back at this list. Two static dictionaries, filled during type initialization, supply the
 * display names Init reads and a grouping of the keys under headings, and callers fetch typed
 * entries through TryGetService.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System.Collections.Generic;
using System.Net.Sockets;
using Britetec.VidosLite.ConfigManager.Collections;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    /// <summary>
    /// Each instance owns its own entry objects, built for the device set it was given, while the
    /// static dictionaries are shared by all instances.
    /// </summary>
    public class ServiceList
    {
        /// <summary>
        /// Each constant is both a key into Services and Translations and the name handed to its
        /// entry. Several values differ from their identifiers, for example ISCSITarget is
        /// "iscsiRec" and Cyphers is "CipherSuite", so lookups must use the constant rather than
        /// the identifier text.
        /// </summary>
        public const string HTTP = "HTTP";
        public const string HTTPS = "HTTPS";
        public const string TELNET = "TELNET";
        public const string RTSP = "RTSP";
        public const string RTSPS = "RTSPS";
        public const string RCP = "RCP";
        public const string RCPoverHTTPS = "RCPoverHTTPS";
        public const string FTP = "FTP";
        public const string SNMP = "SNMP";
        public const string ISCSI = "ISCSI";
        public const string UPNP = "UPNP";
        public const string NTPServer = "NTP Server";
        public const string Discover = "Discover";
        public const string ONVIFDiscover = "ONVIF Discover";
        public const string GBT28181 = "GB/T 28181";
        public const string ResetPassword = "Reset Password";
        public const string RTSPoverHTTPS = "RTSPoverHTTPS";
        public const string PingResponse = "Ping Response";

        /// <summary>
        /// Apart from ISCSITarget, Init registers the keys declared from here down as Entry2 or
        /// GenericEntry objects, which carry rating and display delegates instead of protocols and
        /// ports.
        /// </summary>
        public const string BruteforceProtection = "Bruteforce";

        public const string Cyphers = "CipherSuite";
        public const string ISCSITarget = "iscsiRec";
        public const string Auth8021x = "Auth802.1x";
        public const string AuthenticationMethod = "AuthModes";
        public const string Certificates = "Certificates";
        public const string ConnectionCyphers = "ConCipherSuite";
        /// <summary>
        /// These three keys are private, so outside code cannot name them, yet their entries still
        /// sit in Services and in the public Environment group, where callers can reach them by
        /// iterating.
        /// </summary>
        private const string Network = "NetworkType";
        private const string PhysACC = "PhysicalAccess";
        private const string UpDate = "Updates";
        public const string ConnectionServer = "ConnectionServer";
        public const string ConnectionClient = "ConnectionClient";


        /// <summary>
        /// Translates text in the "ServiceList" context. Translations calls this from a static
        /// initializer, so the translator first runs when the type is initialized, and an exception
        /// there surfaces as a TypeInitializationException on first use of the class.
        /// </summary>
        public static string tr(string text) => Britetec.Translator.Translate("ServiceList", text);

        /// <summary>
        /// Starts as an empty dictionary and is replaced wholesale by Init. As a public mutable
        /// field, any caller can add, remove or swap entries after construction.
        /// </summary>
        public Dictionary<string, Entry> Services = new Dictionary<string, Entry>();

        /// <summary>
        /// Returns an entry only if the key exists and the stored object is a T. A missing key and
        /// an entry of another type both give false with service null, so the caller cannot tell
        /// the two cases apart. A null name makes Dictionary.TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public bool TryGetService<T>(string name, out T service) where T : class
        {
            // With the class constraint, default(T) is null, so service is null on every false
            // return.
            service = default(T);
            if (!Services.TryGetValue(name, out var service2))
            {
                return false;
            }

            // The as operator yields null instead of throwing when the stored entry is not a T,
            // which turns a type mismatch into an ordinary false result.
            service = service2 as T;

            return service != null;
        }

        /// <summary>
        /// The devices sequence is passed unchanged to every entry Init creates. If it is a lazily
        /// evaluated query, each enumeration by an entry runs it again.
        /// </summary>
        public ServiceList(IEnumerable<IDevice> devices)
        {

            Init(devices);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate key, and Translations[key] throws
        /// KeyNotFoundException for a key it lacks. Adding a service therefore needs a new
        /// constant, a Translations entry and, to belong to a heading, a place in ServciesByGroup.
        /// </summary>
        private void Init(IEnumerable<IDevice> devices)
        {
            // The table is built in a local dictionary so that Services is only touched once every
            // entry exists.
            var l = new Dictionary<string, Entry>();

            // ServiceEntry arguments run: the key twice, the display name, the devices, a
            // translated description, the protocols, the ports, a SeciuritySettings.NetworkType
            // value and a rating delegate. Some calls add a bool after the description or a
            // configuration path at the end.
            l.Add(HTTP, new ServiceEntry(
                HTTP,
                HTTP,
                Translations[HTTP],
                devices,
                tr("Hypertext Transfer Protocol (HTTP)."),
                new[] { ProtocolType.Tcp },
                new ushort[] { 80 },
                SeciuritySettings.NetworkType.dedicated,
                RatingMethods.EnvironmentDependent));

            l.Add(HTTPS, new ServiceEntry(
                HTTPS,
                HTTPS,
                Translations[HTTPS],
                devices,
                tr("Secure Hypertext Transfer Protocol (HTTPS)."),
                new[] { ProtocolType.Tcp },
                new ushort[] { 443 },
                SeciuritySettings.NetworkType.Internet,
                RatingMethods.EnvironmentDependent));

            l.Add(RTSP, new ServiceEntry(
                RTSP,
                RTSP,
                Translations[RTSP],
                devices,
                tr("Real Time Streaming Protocol (RTSP)."),
                new[] { ProtocolType.Tcp, ProtocolType.Udp },
                new ushort[] { 554 },
                SeciuritySettings.NetworkType.shared,
                RatingMethods.EnvironmentDependent));

            l.Add(RTSPS, new ServiceEntry(
                RTSPS,
                RTSPS,
                Translations[RTSPS],
                devices,
                tr("Secure Real Time Streaming Protocol (RTSPS)."),
                new[] { ProtocolType.Tcp, ProtocolType.Udp },
                new ushort[] { 9554 },
                SeciuritySettings.NetworkType.Internet,
                RatingMethods.EnvironmentDependent));

            // This call uses the overload with an extra true before the protocols, as do
            // RCPoverHTTPS, PingResponse and ISCSITarget. It lists port 443, the same port as
            // HTTPS.
            l.Add(RTSPoverHTTPS, new ServiceEntry(
                RTSPoverHTTPS,
                RTSPoverHTTPS,
                Translations[RTSPoverHTTPS],
                devices,
                tr("RTP/RTSP over HTTPS. Active when HTTPS is active."),
                true,
                new[] { ProtocolType.Tcp },
                new ushort[] { 443 },
                SeciuritySettings.NetworkType.Internet,
                RatingMethods.EnvironmentDependent));

            l.Add(RCP, new ServiceEntry(
                RCP,
                RCP,
                Translations[RCP],
                devices,
                tr("Ixdalin RCP+ (RCP plus)."),
                new[] { ProtocolType.Tcp },
                new ushort[] { 1756 },
                SeciuritySettings.NetworkType.shared,
                RatingMethods.EnvironmentDependent));

            l.Add(RCPoverHTTPS, new ServiceEntry(
                RCPoverHTTPS,
                RCPoverHTTPS,
                Translations[RCPoverHTTPS],
                devices,
                tr("Ixdalin RCP+ (RCP plus) over HTTPS. Active when HTTPS is active."),
                true,
                new[] { ProtocolType.Tcp },
                new ushort[] { 443 },
                SeciuritySettings.NetworkType.Internet,
                RatingMethods.EnvironmentDependent));

            // Enumerable.Range(1757, 43) yields 43 consecutive values, so the ports are 1757
            // through 1799 inclusive (1757 + 43 - 1 = 1799). Each int is cast to ushort, and none
            // of these exceed the ushort range.
            l.Add(Discover, new ServiceEntry(
                Discover,
                Discover,
                Translations[Discover],
                devices,
                tr("Ixdalin RCP+ Discovery."),
                new[] { ProtocolType.Udp },
                Enumerable.Range(1757, 43).Select(i => (ushort)i).ToArray(),
                SeciuritySettings.NetworkType.dedicated,
                RatingMethods.SafeInPrivateNetwork));

            l.Add(ONVIFDiscover, new ServiceEntry(
                ONVIFDiscover,
                ONVIFDiscover,
                Translations[ONVIFDiscover],
                devices,
                tr("ONVIF WS-Discovery via multicast."),
                new[] { ProtocolType.Udp },
                new ushort[] { 3702 },
                SeciuritySettings.NetworkType.dedicated,
                RatingMethods.SafeInPrivateNetwork));

            l.Add(UPNP, new ServiceEntry(
                UPNP,
                UPNP,
                Translations[UPNP],
                devices,
                tr("Universal Plug and Play Discovery."),
                new[] { ProtocolType.Udp },
                new ushort[] { 1900 },
                SeciuritySettings.NetworkType.dedicated,
                RatingMethods.SafeInPrivateNetwork));

            // The port given here is 23.
            l.Add(TELNET, new ServiceEntry(
                TELNET,
                TELNET,
                Translations[TELNET],
                devices,
                tr("Virtual terminal connection."),
                new[] { ProtocolType.Tcp },
                new ushort[] { 23 },
                SeciuritySettings.NetworkType.dedicated,
                RatingMethods.EnvironmentDependent));

            l.Add(FTP, new ServiceEntry(
                FTP,
                FTP,
                Translations[FTP],
                devices,
                tr("File Transfer Protocol."),
                new[] { ProtocolType.Tcp },
                new ushort[] { 21 },
                SeciuritySettings.NetworkType.dedicated,
                RatingMethods.EnvironmentDependent));

            // Protocols and ports are separate arrays, not pairs. Here two ports share the single
            // TCP protocol, while RTSP above lists one port for both TCP and UDP.
            l.Add(SNMP, new ServiceEntry(
                SNMP,
                SNMP,
                Translations[SNMP],
                devices,
                tr("Simple Network Management Protocol (SNMP)."),
                new[] { ProtocolType.Tcp },
                new ushort[] { 161 /*Simple Network Management Protocol v1, v2, v3*/,
                                162 /*Simple Network Management Protocol Traps*/},
                SeciuritySettings.NetworkType.dedicated,
                RatingMethods.EnvironmentDependent));

            l.Add(ISCSI, new ServiceEntry(
                ISCSI,
                ISCSI,
                Translations[ISCSI],
                devices,
                tr("Internet Small Computer Systems Interface (iSCSI)."),
                new[] { ProtocolType.Tcp },
                new ushort[] { 860/*Internet Small Computer Systems Interface over TLS*/,
                               3260/*Internet Small Computer Systems Interface*/},
                SeciuritySettings.NetworkType.dedicated,
                RatingMethods.EnvironmentDependent));

            // ICMP has no port numbers, so the port array is empty rather than null. GB/T 28181
            // below likewise passes an empty port array.
            l.Add(PingResponse, new ServiceEntry(
                PingResponse,
                PingResponse,
                Translations[PingResponse],
                devices,
                tr("Ping via Internet Control Message Protocol (ICMP)."),
                true,
                new[] { ProtocolType.Icmp },
                new ushort[0],
                SeciuritySettings.NetworkType.dedicated,
                RatingMethods.EnvironmentDependent));

            l.Add(GBT28181, new ServiceEntry(
                GBT28181,
                GBT28181,
                Translations[GBT28181],
                devices,
                tr("Security and protection video monitoring network system technical specification for information transport, switch and control (GB/T 28181)."),
                new[] { ProtocolType.Tcp },
                new ushort[0],
                SeciuritySettings.NetworkType.Internet,
                RatingMethods.EnvironmentDependent));

            l.Add(NTPServer, new ServiceEntry(
                NTPServer,
                NTPServer,
                Translations[NTPServer],
                devices,
                tr("Network Time Protocol"),
                new[] { ProtocolType.Udp },
                new ushort[] { 123 },
                SeciuritySettings.NetworkType.shared,
                RatingMethods.EnvironmentDependent));

            // Passes both an empty protocol array and an empty port array, so this entry carries
            // no network data, and its rating comes from the delegate RatingMethods.ResetPassword.
            l.Add(ResetPassword, new ServiceEntry(
                ResetPassword,
                ResetPassword,
                Translations[ResetPassword],
                devices,
                tr("Password reset service active or reset button can be pressed."),
                new ProtocolType[0],
                new ushort[0],
                SeciuritySettings.NetworkType.dedicated,
                RatingMethods.ResetPassword
                ));


            // Reuses the two ISCSI ports but passes an empty protocol array. It also takes the
            // extra true and a trailing configuration path, and rates through
            // RatingMethods.IscsiTarget.
            l.Add(ISCSITarget, new ServiceEntry(
                ISCSITarget,
                ISCSITarget,
                Translations[ISCSITarget],
                devices,
                tr("Recording is being stored on ISCSI Target."),
                true,
                new ProtocolType[0],
                new ushort[] { 860/*Internet Small Computer Systems Interface over TLS*/,
                               3260/*Internet Small Computer Systems Interface*/},
                SeciuritySettings.NetworkType.dedicated,
                RatingMethods.IscsiTarget,
                "/.RecordingManagement"));

            // Named arguments skip the rating delegate, so this entry gets only a display method
            // and a configuration path. The Network entry below is built the same way but without
            // a path.
            l.Add(Auth8021x, new Entry2(
                Auth8021x,
                Auth8021x,
                Translations[Auth8021x],
                devices,
                tr("Extensible Authentication Protocol (EAP). May improve security in some cases eg. while using ISCSI Target."),
                displayMethod: TextMethods.Auth8021x,
                configureON: "/.NetworkAdvanced"));



            // This is the positional form of Entry2: the key twice, the display name, the devices,
            // the description, a rating delegate, a display delegate and, in some later calls, a
            // configuration path.
            l.Add(BruteforceProtection, new Entry2(
                            BruteforceProtection,
                            BruteforceProtection,
                            Translations[BruteforceProtection],
                            devices,
                            tr("Bruteforce protection."),
                            RatingMethods.BruteforceProtection,
                            TextMethods.BrutforceProtection));

            l.Add(AuthenticationMethod, new Entry2(
                            AuthenticationMethod,
                            AuthenticationMethod,
                            Translations[AuthenticationMethod],
                            devices,
                            tr("All cameras use secure passwords"),
                            RatingMethods.AuthMethods,
                            TextMethods.AuthMethods,
                            "UserManagement"));

            // Certificates, ConnectionClient and ConnectionServer all use
            // GenericEntry<CertificateInfo> with TextMethods.Certificates and the same description
            // text. Only this one has a configuration path, and ConnectionServer rates with
            // RatingMethods.CertificatesWithCountCount instead of RatingMethods.Certificates.
            l.Add(Certificates, new GenericEntry<CertificateInfo>(
                            Certificates,
                            Certificates,
                            Translations[Certificates],
                            devices,
                            tr("All cameras are accessible via certificates only, password based accounts are disabled."),
                            RatingMethods.Certificates,
                            TextMethods.Certificates,
                            "Service/Certificates"));

            l.Add(Cyphers, new Entry2(
                            Cyphers,
                            Cyphers,
                            Translations[Cyphers],
                            devices,
                            tr("Secure connection uses state of the art cyphers (i.e. minimal TLS1.2 with Perfect Forward Secrecy)."),
                            RatingMethods.Cyphers,
                            TextMethods.Cyphers,
                            "/Network/Access"));

            // The display lambda ignores its argument and reads SeciuritySettings.Network each
            // time it is invoked. The shown value therefore follows the current static setting,
            // not the value at construction.
            l.Add(Network, new Entry2(
                Network,
                Network,
                Translations[Network],
                devices,
                tr("Type of the network."),
                displayMethod: (x) => SeciuritySettings.Network.ToString()));

            // As with the Network entry, the lambda reads SeciuritySettings.PhysicallAccess at
            // call time and passes it through Text.ToYesNo. Unlike Network, this entry also has a
            // rating delegate.
            l.Add(PhysACC, new GenericEntry<Info>(
                PhysACC,
                PhysACC,
                Translations[PhysACC],
                devices,
                tr("Physical access to cameras by worker or customers."),
                RatingMethods.PhysACC,
                displayMethod: (si) => Text.ToYesNo(SeciuritySettings.PhysicallAccess)));

            // Reads SeciuritySettings.Updates at call time in the same way, and it is rated
            // through RatingMethods.UpDate.
            l.Add(UpDate, new Entry2(
                UpDate,
                UpDate,
                Translations[UpDate],
                devices,
                tr("Firmware of devices is being updated"),
                RatingMethods.UpDate,
                displayMethod: (si) => Text.ToYesNo(SeciuritySettings.Updates)));

            l.Add(ConnectionCyphers, new Entry2(
                ConnectionCyphers,
                ConnectionCyphers,
                Translations[ConnectionCyphers],
                devices,
                tr("Cypher suite used by connection."),
                RatingMethods.ConnectionCyphers,
                TextMethods.ConnectionCyphers));

            // This entry and ConnectionServer below are keyed separately but share the description
            // text used for Certificates.
            l.Add(ConnectionClient, new GenericEntry<CertificateInfo>(
                ConnectionClient,
                ConnectionClient,
                Translations[ConnectionClient],
                devices,
                tr("All cameras are accessible via certificates only, password based accounts are disabled."),
                RatingMethods.Certificates,
                TextMethods.Certificates));

            l.Add(ConnectionServer, new GenericEntry<CertificateInfo>(
                ConnectionServer,
                ConnectionServer,
                Translations[ConnectionServer],
                devices,
                tr("All cameras are accessible via certificates only, password based accounts are disabled."),
                RatingMethods.CertificatesWithCountCount,
                TextMethods.Certificates));


            // Services is replaced only after every Add has succeeded. If any constructor or
            // lookup above throws, the field keeps its earlier dictionary instead of a partly
            // built one.
            Services = l;


            // Back-references are set after the swap, so every entry in the final table points to
            // this instance. The entry constructors above run before this loop, so they execute
            // before this class has set ServiceList on them.
            foreach (var entry in Services)
            {
                entry.Value.ServiceList = this;
            }
        }

        /// <summary>
        /// Maps heading names to arrays of keys and is shared by all instances, so a caller
        /// resolves each key through Services or TryGetService. The five groups list 30 keys, each
        /// exactly once, and every one is a key Init registers, so a lookup of any grouped key
        /// finds an entry.
        /// </summary>
        public static Dictionary<string, string[]> ServciesByGroup = new Dictionary<string, string[]>
        {
            {
                "Miscellaneous" ,
                new string[]
                {
                    ConnectionCyphers,
                    ConnectionServer,
                    ConnectionClient,
                    BruteforceProtection,
                    AuthenticationMethod,
                    Auth8021x,
                    Cyphers,
                    Certificates,
                    ISCSITarget,
                }
            },
            {
                "Discovery" ,
                new string[]
                {
                    UPNP,
                    Discover,
                    ONVIFDiscover,
                    PingResponse,
                }
            },
            {
                "Environment" ,
                new string[]
                {
                    Network,
                    PhysACC,
                    UpDate,
                }
            },
            {
                "Services",
                new string[]
                {
                    HTTP,
                    HTTPS,
                    RCP,
                    RCPoverHTTPS,
                    TELNET,
                    FTP,
                    SNMP,
                    ISCSI,
                    GBT28181,
                    NTPServer,
                    ResetPassword,
                }
            },
            {
                "Streaming",
                new string[]
                {
                    RTSP,
                    RTSPS,
                    RTSPoverHTTPS,
                }
            }
        };

        /// <summary>
        /// Holds a display name for each key, translated once during type initialization and then
        /// stored, so it keeps whatever Translate returned at that moment. Init reads it for every
        /// entry and fails with KeyNotFoundException if a registered key is missing here. Its 30
        /// keys match the 30 that Init adds.
        /// </summary>
        public static Dictionary<string, string> Translations = new Dictionary<string, string>()
        {
            {HTTP,tr("HTTP")},
            {HTTPS,tr("HTTPS")},
            {TELNET,tr("Telnet")},
            {RTSP,tr("RTSP")},
            {RTSPS,tr("RTSPS")},
            {RCP,tr("RCP Plus")},
            {RCPoverHTTPS,tr("RCP Plus over HTTPS")},
            {FTP,tr("FTP")},
            {SNMP,tr("SNMP")},
            {ISCSI,tr("iSCSI")},
            {UPNP,tr("UPnP Discovery")},
            {NTPServer,tr("NTP Server")},
            {Discover,tr("RCP Plus discovery")},
            {ONVIFDiscover,tr("ONVIF discovery")},
            {GBT28181,tr("GB/T 28181")},
            {ResetPassword,tr("Password reset")},
            {RTSPoverHTTPS,tr("RTSP over HTTPS")},
            {PingResponse,tr("Ping response")},

            {BruteforceProtection,tr("Bruteforce protection")},

            {Cyphers,tr("Minimal excepted TLS version")},
            {ISCSITarget,tr("Recording to ISCSI")},
            {Auth8021x,tr("802.1x authentication")},
            {AuthenticationMethod,tr("Authentication method")},
            {Certificates,tr("Certificate quality")},
            {ConnectionCyphers,tr("Cipher suite")},
            {ConnectionServer,tr("Server certificate")},
            {ConnectionClient,tr("Client certificate")},
            {Network,tr("Network type")},
            {PhysACC,tr("Physical access")},
            {UpDate,tr("Updates")},
        };


      }
}
