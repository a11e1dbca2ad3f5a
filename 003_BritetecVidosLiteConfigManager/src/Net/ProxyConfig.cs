/*
 * Builds the program's HTTP proxy from stored settings and applies it both to .NET networking and
 * to the RCP++ stack. ProxyConfig reads the mode, host, port, PAC location, credentials and
 * exception list from Settings. It then builds an IWebProxy: a WebProxy for Manual, the system
 * proxy for Auto, a PacProxy for PAC, and none otherwise. It also hands a matching host string and
 * exception list to RcpSystem.setOption. PacProxy answers each lookup by running the PAC script
 * through WinHTTP. OnProxyConfigChanged rereads the settings and replaces the proxy.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Text;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Settings;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>
    /// Resolves proxies by evaluating a PAC script through WinHTTP, opening a new session on every
    /// GetProxy call. It owns an unmanaged copy of the PAC location, so GetProxy must not run after
    /// Dispose.
    /// </summary>
    public class PacProxy : IWebProxy, IDisposable {
        public enum WINHTTP_ACCESS_TYPES {
            WINHTTP_ACCESS_TYPE_DEFAULT_PROXY = 0,
            WINHTTP_ACCESS_TYPE_NO_PROXY = 1,
            WINHTTP_ACCESS_TYPE_NAMED_PROXY = 3
        };

        /// <summary>
        /// Of these flags, GetProxy sets only WINHTTP_AUTOPROXY_CONFIG_URL, so WinHTTP uses the
        /// script at PacPath.
        /// </summary>
        private const uint WINHTTP_AUTOPROXY_AUTO_DETECT = 0x00000001;
        private const uint WINHTTP_AUTOPROXY_CONFIG_URL = 0x00000002;
        private const uint WINHTTP_AUTOPROXY_HOST_KEEPCASE = 0x00000004;
        private const uint WINHTTP_AUTOPROXY_HOST_LOWERCASE = 0x00000008;
        private const uint WINHTTP_AUTOPROXY_RUN_INPROCESS = 0x00010000;
        private const uint WINHTTP_AUTOPROXY_RUN_OUTPROCESS_ONLY = 0x00020000;
        private const uint WINHTTP_AUTOPROXY_NO_DIRECTACCESS = 0x00040000;
        private const uint WINHTTP_AUTOPROXY_NO_CACHE_CLIENT = 0x00080000;
        private const uint WINHTTP_AUTOPROXY_NO_CACHE_SVC = 0x00100000;

        private const uint WINHTTP_AUTO_DETECT_TYPE_DHCP = 0x00000001;
        private const uint WINHTTP_AUTO_DETECT_TYPE_DNS_A = 0x00000002;

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool WinHttpGetProxyForUrl(
                IntPtr hSession,
                [MarshalAs(UnmanagedType.LPWStr)] string lpcwszUrl,
                ref WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions,
                ref WINHTTP_PROXY_INFO pProxyInfo);

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr WinHttpOpen(
                [MarshalAs(UnmanagedType.LPWStr)] string pwszUserAgent,
                Int32 dwAccessType,
                IntPtr pwszProxyName,
                IntPtr pwszProxyBypass,
                Int32 dwFlags);

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool WinHttpCloseHandle(IntPtr hInternet);
        /// <summary>
        /// Sequential layout keeps the field order that WinHttpGetProxyForUrl reads from native
        /// memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINHTTP_AUTOPROXY_OPTIONS {
            public uint dwFlags;
            public uint dwAutoDetectFlags;
            /// <summary>
            /// Must point to a null-terminated UTF-16 string; GetProxy fills it from PacPath.
            /// </summary>
            public IntPtr lpszAutoConfigUrl;
            public IntPtr lpvReserved;
            public uint dwReserved;
            public bool fAutoLogonIfChallenged;
        }

        public struct WINHTTP_CURRENT_USER_IE_PROXY_CONFIG {
            public bool fAutoDetect;
            public IntPtr lpszAutoConfigUrl;
            public IntPtr lpszProxy;
            public IntPtr lpszProxyBypass;
        }


        /// <summary>
        /// On return, the native proxy strings are marshaled into managed strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINHTTP_PROXY_INFO {
            public WINHTTP_ACCESS_TYPES dwAccessType;
            public string lpszProxy;
            public string lpszProxyBypass;
        }

        private const string UserKey = "User";
        /// <summary>
        /// Unmanaged UTF-16 copy of the PAC location, allocated in the constructor and released in
        /// Dispose.
        /// </summary>
        private IntPtr PacPath;

        public PacProxy(string path) {
            // Allocates unmanaged memory that only Dispose frees.
            this.PacPath = Marshal.StringToHGlobalUni(path);
        }
        public ICredentials Credentials { get; set; }

        public void Dispose() {
            Marshal.FreeHGlobal(this.PacPath);
        }

        public Uri GetProxy(Uri destination) {
            // Uses the user agent "User", access type 0 (default proxy) and no flags.
            var session = WinHttpOpen(UserKey, 0, IntPtr.Zero, IntPtr.Zero, 0);
            var found = false;
            var result = new WINHTTP_PROXY_INFO();
            try {
                var options = new WINHTTP_AUTOPROXY_OPTIONS {
                    dwFlags = WINHTTP_AUTOPROXY_CONFIG_URL,
                    dwAutoDetectFlags = WINHTTP_AUTO_DETECT_TYPE_DHCP | WINHTTP_AUTO_DETECT_TYPE_DNS_A,
                    lpszAutoConfigUrl = this.PacPath,
                };
                // Any exception is swallowed and leaves found false, so the lookup then yields
                // null.
                found = WinHttpGetProxyForUrl(session, destination.AbsoluteUri, ref options, ref result);
            } catch {
            } finally {
                // Runs in finally so the session handle is released even when the lookup throws.
                WinHttpCloseHandle(session);
            }

            if (found && !string.IsNullOrEmpty(result.lpszProxy)) {
                var proxyInfo = result.lpszProxy.Split(';').ToArray();
                if (proxyInfo != null && proxyInfo.Length > 0) {
                    return new Uri("http://" + proxyInfo[0]);
                }
            }

            // A null result means no proxy, either because the lookup failed or because the script
            // returned no proxy.
            return null;
        }

        public bool IsBypassed(Uri host) {
            // Performs a full WinHTTP lookup again, so it costs as much as GetProxy.
            return GetProxy(host) == null;
        }
    }

    public class ProxyConfig {
        private enum RcppOptionsProxy {
            /// <summary>
            /// Option identifiers passed to RcpSystem.setOption in ReconfigureProxy.
            /// </summary>
            SO_HttpProxy = 8,
            SO_HttpProxyException = 9,
        }

        /// <summary>
        /// The stored integer maps to these values: Off=0, Auto=1, Manual=2, PAC=3.
        /// </summary>
        public enum ProxyModes { Off = 0, Auto, Manual, PAC };

        static ProxyConfig m_instnace;

        /// <summary>
        /// static accessor
        /// </summary>
        public static ProxyConfig Instance {
            // The first access creates the instance, which reads the settings and configures RCP++
            // at that moment.
            get { if (m_instnace == null) m_instnace = new ProxyConfig(); return m_instnace; }
        }


        // paths for parameter/RCP
        const string Path = "/config/ConfigManager/NetworkProxy/";
        const string Mode = "/config/ConfigManager/NetworkProxy/Mode";
        const string Host = "/config/ConfigManager/NetworkProxy/HTTPProxy";
        const string Port = "/config/ConfigManager/NetworkProxy/HTTPProxyPort";
        const string AutoUrl = "/config/ConfigManager/NetworkProxy/HTTPProxyAutoURL";
        const string Exceptions = "/config/ConfigManager/NetworkProxy/HTTPProxyExceptions";
        const string User = "/config/ConfigManager/NetworkProxy/HTTPProxyUser";
        const string Pass = "/config/ConfigManager/NetworkProxy/HTTPProxyPass";
        /// <summary>
        /// Must match the stored key exactly as written here.
        /// </summary>
        const string Domain = "/config/ConfigManager/NetworkProxy/HTTPProxyDomian";

        public ProxyModes ProxyMode;
        public string ProxyHost;
        public string ProxyUser;
        public string ProxyPass;
        public string ProxyDomain;
        /// <summary>
        /// Filled by casting a stored int, so out-of-range values wrap; for example, 70000 becomes
        /// 4464.
        /// </summary>
        public ushort ProxyPort;
        public string ProxyPAC;

        public string[] ProxyExceptions;

        private IWebProxy m_proxy;
        public IWebProxy Proxy { get { return m_proxy; } }

        /// <summary>
        /// ctor - reads configuration and reconfigures the network (RCP++ stack).
        /// </summary>
        private ProxyConfig() {
            // ReadConfig must run first, because ReconfigureProxy works only from the fields it
            // fills.
            ReadConfig();
            m_proxy = ReconfigureProxy();
        }

        /// <summary>
        /// Has no body; calling it through Instance only forces the singleton to be built.
        /// </summary>
        public void Init() { }

        private void SetProxyCredentials(IWebProxy proxy) {
            // Credentials are set only when both user and password are non-empty; the domain is
            // optional.
            if (!string.IsNullOrEmpty(this.ProxyUser) && !string.IsNullOrEmpty(this.ProxyPass)) {
                if (string.IsNullOrEmpty(ProxyDomain)) {
                    proxy.Credentials = new NetworkCredential(this.ProxyUser, this.ProxyPass);
                } else {
                    proxy.Credentials = new NetworkCredential(this.ProxyUser, this.ProxyPass, this.ProxyDomain);
                }
            }
        }

        private IWebProxy ReconfigureProxy() {
            IWebProxy proxy = null;
            string hostSetting = null;

            switch (this.ProxyMode) {
                case ProxyModes.Manual:
                    if (!String.IsNullOrEmpty(this.ProxyHost)) {
                        hostSetting = string.Format("{0}:{1}", this.ProxyHost, this.ProxyPort);
                        try {
                            // Local addresses are not bypassed automatically (false), and the
                            // exception entries are passed as the WebProxy bypass list.
                            proxy = new WebProxy(new Uri("http://" + hostSetting), false, this.ProxyExceptions);
                            this.SetProxyCredentials(proxy);
                        } catch {
                            // If the host cannot form a valid Uri, RCP++ receives no host and
                            // Proxy stays null.
                            hostSetting = null;
                        }
                    }
                    break;
                case ProxyModes.Auto:
                    // RCP++ receives the literal "auto" while .NET uses the system proxy.
                    hostSetting = "auto";
                    proxy = WebRequest.GetSystemWebProxy();
                    this.SetProxyCredentials(proxy);
                    break;
                case ProxyModes.PAC:
                    hostSetting = this.ProxyPAC;
                    // The PAC location is passed both to RCP++ and to PacProxy; no credentials are
                    // set for this mode.
                    proxy = new PacProxy(this.ProxyPAC);
                    break;
            }

            // With no host (Off, an unknown mode, or an empty or invalid manual host), a single
            // zero byte is sent instead.
            var hostArg = hostSetting != null ? Encoding.UTF8.GetBytes(hostSetting) : new byte[1];
            RcpSystem.setOption((int)RcppOptionsProxy.SO_HttpProxy, hostArg);

            // Entries are joined with ';'; for example, ["a","b"] becomes "a;b". An empty list
            // sends a single zero byte.
            var exceptionsArg = this.ProxyExceptions != null && this.ProxyExceptions.Length > 0 ? Encoding.UTF8.GetBytes(string.Join(";", this.ProxyExceptions)) : new byte[1];
            RcpSystem.setOption((int)RcppOptionsProxy.SO_HttpProxyException, exceptionsArg);

            return proxy;
        }

        private void ReadConfig() {
            // The enum cast has no range check; a value outside 0–3 matches no case in
            // ReconfigureProxy and gives a null proxy.
            ProxyMode = (ProxyModes)Settings.Settings.GetInt(Mode);
            ProxyHost = Settings.Settings.GetString(Host, false, true);
            ProxyPort = (ushort)Settings.Settings.GetInt(Port);
            ProxyPAC = Settings.Settings.GetString(AutoUrl, false, true);
            ProxyUser = Settings.Settings.GetString(User, false, true);
            ProxyPass = Settings.Settings.GetString(Pass, false, true);
            ProxyDomain = Settings.Settings.GetString(Domain, false, true);
            // Entries may be separated by CR, LF, ';' or ','. For example, "a, b;\r\nc" gives
            // ["a","b","c"]. Pieces are trimmed before empty ones are dropped, so a piece made only
            // of spaces is removed.
            var exceptions = Settings.Settings.GetString(Exceptions, false, true).Split("\r\n;,".ToCharArray()).Select(x => x.Trim(" ".ToCharArray())).Where(x => !string.IsNullOrEmpty(x));
            ProxyExceptions = exceptions.ToArray();
        }

        /// <summary>
        /// The key and value are ignored; any change rereads every setting and replaces Proxy with
        /// a newly built instance.
        /// </summary>
        public void OnProxyConfigChanged(string key, object value) {
            // new config - update everything
            this.ReadConfig();
            m_proxy = ReconfigureProxy();
        }
    };
}
