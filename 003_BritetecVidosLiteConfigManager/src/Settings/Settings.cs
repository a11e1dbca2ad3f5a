using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Settings
{
    public enum SystemTreeNodesModeEn
    {
        DontCare,
        Collapsed,
        Expanded
    }

    /// <summary>
    /// Which ONVIF media service the settings pages use; Auto takes the one all devices offer.
    /// </summary>
    public enum SMServiceVersionEn
    {
        Auto,
        v1,
        v2
    }

    /// <summary>
    /// The program's settings, read from the AppConfig file through Config each time they are used.
    /// Other parts register their own items with Add; a SendMessage for an item's path calls its
    /// handler.
    /// </summary>
    public class Settings
    {
        public delegate void SettingsChangedEvent(string path, object val);

        [Flags]
        public enum RestrictionFlags
        {
            None = 0,
            LockVCA = 0x01,
            LockPrivacyMasks = 0x02,
            LockOthers = 0x04,
            LockAll = LockVCA | LockPrivacyMasks | LockOthers,
            NoVideo = 0x10,
            SnapshotOnly = 0x20
        }

        public enum WebBrowserID
        {
            SystemDefault,
            InternetExplorer,
            FireFox,
            GoogleChrome,
            MicrosoftEdge
        }

        private const string Root = "/config/ConfigManager/";
        private const string ExpertModePath = Root + "ExpertMode";
        public const string DbMode = Root + "Database/Mode";
        public const string IxdalinRemotePortalURLPath = Root + "RemotePortal/URL";

        /// <summary>
        /// The registered items by AppConfig path; Config sends each one again after the file was
        /// changed outside the program.
        /// </summary>
        public static readonly Dictionary<string, SettingsItemDescription> Items = new Dictionary<string, SettingsItemDescription>();
        private static bool? s_expertModeRuntime;

        public static event SettingsChangedEvent expertModeChanged;

        /// <summary>
        /// Set from the command line for automated UI tests; not stored.
        /// </summary>
        public static bool TestAut { get; set; }

        /// <summary>
        /// Set when the columns of the network scan tree or the system tree changed, until the
        /// view has rebuilt its headers.
        /// </summary>
        public static bool NSTreeViewColumnChanged { get; set; }
        public static bool SCTreeViewColumnChanged { get; set; }

        public static bool ExpertMode
        {
            get { return s_expertModeRuntime ?? Bool(ExpertModePath, false); }
        }

        public static RestrictionFlags Restrictions
        {
            get { return (RestrictionFlags)Int(Root + "Restrictions", 0); }
        }

        public static MonitorEncoder MonitorEncoder { get { return (MonitorEncoder)Int(Root + "Video/MonitorEncoder", 0); } }
        /// <summary>
        /// Stream of the monitor views; 0 leaves the stream of each layout.
        /// </summary>
        public static int MonitorEncoderStream { get { return Int(Root + "Video/MonitorEncoderStream", 0); } }
        public static bool EnableAudio { get { return Bool(Root + "Video/EnableAudio", false); } }
        public static bool LiveVideoDialogTopMost { get { return Bool(Root + "Video/LiveVideoDialogTopMost", false); } }
        public static bool RenderVCD { get { return Bool(Root + "Video/RenderVCD", false); } }
        public static bool AutoSave { get { return Bool(Root + "General/AutoSave", false); } }
        public static bool AutoLoginToCBS { get { return Bool(Root + "General/AutoLoginToCBS", false); } }
        public static int WebBrowser { get { return Int(Root + "General/WebBrowser", (int)WebBrowserID.SystemDefault); } }
        public static string DivarConfigToolExe { get { return Str(Root + "General/DivarConfigToolExe", ""); } }
        public static bool DbCamNameConjuncted { get { return Bool(Root + "Database/CamNameConjuncted", false); } }
        public static bool DBCreateDeviceGUID { get { return Bool(Root + "Database/CreateDeviceGUID", false); } }
        public static SystemTreeNodesModeEn SystemTreeNodesMode { get { return (SystemTreeNodesModeEn)Int(Root + "Appearance/SCTreeView/NodesMode", 0); } }
        public static bool ShowChildNodesOnMatch { get { return Bool(Root + "Appearance/ShowChildNodesOnMatch", false); } }
        public static FormStartPosition DeviceInfoDialogStartPosition { get { return (FormStartPosition)Int(Root + "DeviceInfoDialog/StartPosition", (int)FormStartPosition.CenterParent); } }
        public static bool DeviceInfoDialogTopMost { get { return Bool(Root + "DeviceInfoDialog/TopMost", false); } }
        public static bool SuspendDevSysMonitor { get { return Bool(Root + "DevSysMonitorDialog/Suspend", false); } }
        public static bool ContinuousNetworkScan { get { return Bool(Root + "NetworkScan/ContinuousNetworkScan", true); } }
        public static bool ONVIFNsEnabledDetectBoshDevices { get { return Bool(Root + "NetworkScan/ONVIFDetectOwnDevices", false); } }
        public static bool NetworkScanVSDKVsdkNsEnabledONVIF { get { return Bool(Root + "NetworkScan/VsdkEnabledONVIF", false); } }
        public static SMServiceVersionEn OnvifServiceVersionMedia { get { return (SMServiceVersionEn)Int(Root + "Onvif/ServiceVersionMedia", 0); } }
        public static bool CustomDeviceConfigFilesEnabled { get { return Bool(Root + "Advanced/CustomDeviceConfigFilesEnabled", false); } }
        public static string CustomDeviceConfigFiles { get { return Str(Root + "Advanced/CustomDeviceConfigFiles", ""); } }
        public static bool WriteMiniDump { get { return Bool(Root + "Advanced/WriteMiniDump", false); } }
        public static bool TesterMode { get { return Bool(Root + "Advanced/TesterMode", false); } }
        public static int UseHttpClientType { get { return Int(Root + "Advanced/UseHttpClientType", 0); } }
        public static string IxdalinRemotePortalAuthServer { get { return Str(Root + "RemotePortal/AuthServer", ""); } }
        public static string SSTAuthorizationServerURL { get { return Str(Root + "SST/AuthorizationServerURL", ""); } }
        public static string SSTIntegratorServerURL { get { return Str(Root + "SST/IntegratorServerURL", ""); } }

        /// <summary>
        /// Live video of a device taken from another source: entries "deviceUrl=sourceUrl" split by
        /// ';'. A key "ip:*" stands for every port of that address.
        /// </summary>
        public static Dictionary<string, Url> RedirectVideoSourceURLs
        {
            get
            {
                var urls = new Dictionary<string, Url>();
                foreach (string entry in Str(Root + "Video/RedirectVideoSourceURLs", "").Split(';'))
                {
                    int pos = entry.IndexOf('=');
                    if (pos > 0)
                        urls[entry.Substring(0, pos).Trim()] = new Url(entry.Substring(pos + 1).Trim());
                }
                return urls;
            }
        }

        public static void SetExpertMode(bool on)
        {
            s_expertModeRuntime = null;
            Config.SetBoolValue(Config.ConfigFile.AppConfig, ExpertModePath, on);
        }

        /// <summary>
        /// Until the program ends or SetExpertMode is called; AppConfig keeps its value.
        /// </summary>
        public static void SetExpertModeForRuntime(bool on)
        {
            s_expertModeRuntime = on;
        }

        /// <summary>
        /// The video decoder of the live views is registered on this computer.
        /// </summary>
        public static bool MediaFeatureInstaled()
        {
            return Config.GetVsdkVersion() != "0.00.00.00";
        }

        public static bool WebView2RuntimeInstalled()
        {
            try
            {
                return !string.IsNullOrEmpty(Microsoft.Web.WebView2.Core.CoreWebView2Environment.GetAvailableBrowserVersionString());
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Registers a setting with its default. onChange gets the path and the new value.
        /// </summary>
        public static void Add(string path, object defaultValue, Action<string, object> onChange)
        {
            lock (Items)
            {
                Items[path] = new SettingsItemDescription(path, defaultValue, onChange);
            }
        }

        /// <summary>
        /// Tells the handlers of path about a new value; sender names who changed it.
        /// </summary>
        public static void SendMessage(string path, object value, string sender)
        {
            if (path == ExpertModePath)
                expertModeChanged?.Invoke(path, value);
            SettingsItemDescription item = Item(path);
            if (item == null)
                return;
            item.OnChange?.Invoke(path, value);
            item.OnChangeAdv?.Invoke(path, value, sender);
        }

        public static int GetInt(string path)
        {
            object def = Item(path)?.DefaultValue;
            return Int(path, def == null ? 0 : Convert.ToInt32(def));
        }

        public static bool GetBool(string path)
        {
            object def = Item(path)?.DefaultValue;
            return Bool(path, def != null && Convert.ToBoolean(def));
        }

        /// <summary>
        /// With defaultIfEmpty an empty stored value gives the registered default; trim drops the
        /// outer white space.
        /// </summary>
        public static string GetString(string path, bool defaultIfEmpty, bool trim)
        {
            string def = Convert.ToString(Item(path)?.DefaultValue) ?? "";
            string val = Str(path, def);
            if (trim)
                val = val.Trim();
            return (val.Length == 0 && defaultIfEmpty) ? def : val;
        }

        private static SettingsItemDescription Item(string path)
        {
            lock (Items)
            {
                SettingsItemDescription item;
                return Items.TryGetValue(path, out item) ? item : null;
            }
        }

        private static bool Bool(string path, bool def)
        {
            return Config.GetBoolValue(Config.ConfigFile.AppConfig, path, def);
        }

        private static int Int(string path, int def)
        {
            return Config.GetInt32Value(Config.ConfigFile.AppConfig, path, def);
        }

        private static string Str(string path, string def)
        {
            return Config.GetValue(Config.ConfigFile.AppConfig, path, def);
        }
    }
}
