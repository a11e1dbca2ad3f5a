/*
 * Runs the program's preferences pages against an AppConfig in a fresh temporary conf folder,
 * which the constructor creates, points Config at and opens, and Dispose shuts down and deletes,
 * so every test starts without the stored encryption node. The first test builds each preferences
 * page, loads its values and checks, element by element, that the shown value matches what the
 * Readers entry for the same xpath returns; it then saves a changed web browser choice and checks
 * that the setting reads it back. The second test stores the web app host's root and TLS values,
 * saves a nonzero server value through the xpath protocol manager, waits for the host to appear,
 * checks its API key gate over HTTP, and saves 0 to stop it. Run makes a page's callback-based
 * load or save awaitable, and Elements walks a page's node tree for xpath-bound elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;
using Xunit;
using S = Britetec.VidosLite.ConfigManager.Settings.Settings;
using WebAppHost = Britetec.VidosLite.ConfigManager.Settings.WebAppHost;

namespace ConfigManager.Tests
{
    /// <summary>
    /// The preferences pages (conf/SystemConfig) over the program's AppConfig, in a temporary conf folder.
    /// </summary>
    public class PreferencesTests : IDisposable
    {
        /// <summary>
        /// Prefix of most AppConfig paths below: R + "General/AutoSave" gives
        /// "/config/ConfigManager/General/AutoSave", the same text SCUtil.GetXpath yields for that
        /// element, so the Readers keys and the page ids meet on it.
        /// </summary>
        private const string R = "/config/ConfigManager/";
        /// <summary>
        /// One queue for the whole class, handed to every tab page and to DeviceManager.Init as
        /// their synchronisation object.
        /// </summary>
        private static readonly Sanford.Threading.DelegateQueue Sync = new Sanford.Threading.DelegateQueue();
        /// <summary>
        /// A new GUID per test instance, so repeated or parallel runs never write into each other's
        /// conf folder.
        /// </summary>
        private readonly string m_conf = Path.Combine(Path.GetTempPath(), "cm-prefs-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The order matters: the folder must exist before the redirect, and Init must come after
        /// the redirect so the AppConfig it writes lands in m_conf and not in the real conf folder.
        /// </summary>
        public PreferencesTests()
        {
            Directory.CreateDirectory(m_conf);
            Config.RedirectConfPath(m_conf, "");
            // As at the program's start: without a vdb.xml template beside it the empty one is written.
            Config.AbortIfSdSystemNotFound = false;
            Config.Init();
            // Failing here stops the test in its constructor, before any page reads an unopened
            // AppConfig.
            Assert.True(Config.OpenConfigFile(Config.ConfigFile.AppConfig));
            // The template sets the encryption; the readers' own defaults are wanted here.
            Config.RemoveNode(Config.ConfigFile.AppConfig, R + "Security/Encryption");
            // The control collection is static; the count check skips a second load when an
            // earlier test in the same process already filled it.
            if (DynControlCollection.Control.Count == 0)
            {
                DynControlCollection.LoadControls();
            }
            // Fills ConfigXmlCollectionPreferences, from which the first test takes the
            // preferences pages.
            ConfigXmlCollectionFactory.Instance.LoadAll();
        }

        /// <summary>
        /// Undoes the constructor in reverse: Config is shut down and its path redirection cleared
        /// before the folder is removed.
        /// </summary>
        public void Dispose()
        {
            Config.Shutdown();
            Config.RedirectConfPath("", "");
            // Recursive, so it also removes the webroot folder the web app host test creates
            // inside m_conf.
            Directory.Delete(m_conf, true);
        }

        /// <summary>
        /// The value each element's path has for the code that reads it (the property or the call
        /// in the class named) when AppConfig does not hold it.
        /// </summary>
        private static readonly Dictionary<string, Func<object>> Readers = new Dictionary<string, Func<object>>
        {
            [R + "General/AutoSave"] = () => S.AutoSave,
            [R + "ExpertMode"] = () => S.ExpertMode,
            // MainViewResource.RestoreLastSelection
            [R + "MainViewResource/RestoreLastSelectedDeviceView"] = () => Config.GetBoolValue(Config.ConfigFile.AppConfig, R + "MainViewResource/RestoreLastSelectedDeviceView", false),
            [R + "MainViewResource/RestoreLastSelectedDeviceViewShowMsg"] = () => Config.GetBoolValue(Config.ConfigFile.AppConfig, R + "MainViewResource/RestoreLastSelectedDeviceViewShowMsg", false),
            [R + "Restrictions"] = () => (int)S.Restrictions,
            [R + "General/WebBrowser"] = () => S.WebBrowser,
            // DeviceTools.StartTelnetSession
            [R + "General/TelnetClient"] = () => Config.GetValue(Config.ConfigFile.AppConfig, R + "General/TelnetClient", "telnet.exe"),
            [R + "General/DivarConfigToolExe"] = () => S.DivarConfigToolExe,
            [R + "General/ConfigurationRepositoryPath"] = () => Config.ConfigurationRepositoryPath,
            [R + "General/VcaSamplesPath"] = () => Config.VcaSamplePath,
            // FormsSystemDeviceResourceView.FirstNetworkScanDoneTimerEventProcessor
            [R + "General/AutoLoginToVIDOSServer"] = () => Config.GetBoolValue(Config.ConfigFile.AppConfig, R + "General/AutoLoginToVIDOSServer", false),
            [R + "General/AutoLoginToVIDOSServerURL"] = () => Config.GetValue(Config.ConfigFile.AppConfig, R + "General/AutoLoginToVIDOSServerURL", ""),
            [R + "General/AutoLoginToVIDOSServerUser"] = () => Config.GetValue(Config.ConfigFile.AppConfig, R + "General/AutoLoginToVIDOSServerUser", ""),
            [R + "General/AutoLoginToVIDOSServerPassword"] = () => Config.GetValue(Config.ConfigFile.AppConfig, R + "General/AutoLoginToVIDOSServerPassword", ""),
            [R + "General/AutoLoginToCBS"] = () => S.AutoLoginToCBS,
            [R + "OnlineUpdate/ServerUrl"] = () => Britetec.VidosLite.ConfigManager.OnlineUpdate.CheckUpdate.ServerUrl,
            // CheckDeviceFirmwareUpdate.Check
            [R + "OnlineUpdate/FirmwareServerUrl"] = () => Config.GetValue(Config.ConfigFile.AppConfig, R + "OnlineUpdate/FirmwareServerUrl", "https://downloadstore.example"),
            // ConfigManagerMainWindow constructor
            [ConfigManagerMainWindow.PositionPath] = () => Config.GetInt32Value(Config.ConfigFile.AppConfig, ConfigManagerMainWindow.PositionPath, (int)System.Windows.Forms.Orientation.Vertical),
            // FormsDynTabPage, FormsDynGroupBoxControl
            [R + "Appearance/ColorScheme/RainbowEffect"] = () => Config.GetBoolValue(Config.ConfigFile.AppConfig, R + "Appearance/ColorScheme/RainbowEffect", false),
            [R + "Appearance/SCTreeView/NodesMode"] = () => (int)S.SystemTreeNodesMode,
            // SCTreeView, NSTreeListView
            [R + "Appearance/SCTreeView/CTN"] = () => Config.GetBoolValue(Config.ConfigFile.AppConfig, R + "Appearance/SCTreeView/CTN", true),
            [R + "Appearance/SCTreeView/MACAddress"] = () => Config.GetBoolValue(Config.ConfigFile.AppConfig, R + "Appearance/SCTreeView/MACAddress", false),
            [R + "Appearance/SCTreeView/Platform"] = () => Config.GetBoolValue(Config.ConfigFile.AppConfig, R + "Appearance/SCTreeView/Platform", false),
            [R + "Appearance/SCTreeView/ProjectCodeName"] = () => Config.GetBoolValue(Config.ConfigFile.AppConfig, R + "Appearance/SCTreeView/ProjectCodeName", false),
            [R + "Appearance/ShowChildNodesOnMatch"] = () => S.ShowChildNodesOnMatch,
            [R + "Appearance/NetworkScanTree/Platform"] = () => Config.GetBoolValue(Config.ConfigFile.AppConfig, R + "Appearance/NetworkScanTree/Platform", false),
            [R + "Appearance/NetworkScanTree/ProjectCodeName"] = () => Config.GetBoolValue(Config.ConfigFile.AppConfig, R + "Appearance/NetworkScanTree/ProjectCodeName", false),
            [R + "DeviceInfoDialog/StartPosition"] = () => (int)S.DeviceInfoDialogStartPosition,
            [R + "DeviceInfoDialog/TopMost"] = () => S.DeviceInfoDialogTopMost,
            [R + "Video/MonitorEncoder"] = () => (int)S.MonitorEncoder,
            [R + "Video/MonitorEncoderStream"] = () => S.MonitorEncoderStream,
            // SnapshotView
            [R + "Video/MonitorRefreshInterval"] = () => Config.GetInt32Value(Config.ConfigFile.AppConfig, R + "Video/MonitorRefreshInterval", 1),
            [R + "Video/EnableAudio"] = () => S.EnableAudio,
            [R + "Video/LiveVideoDialogTopMost"] = () => S.LiveVideoDialogTopMost,
            [R + "Video/RenderVCD"] = () => S.RenderVCD,
            [R + "Video/RedirectVideoSourceURLs"] = () => Config.GetValue(Config.ConfigFile.AppConfig, R + "Video/RedirectVideoSourceURLs", ""),
            [R + "NetworkScan/ContinuousNetworkScan"] = () => S.ContinuousNetworkScan,
            [R + "NetworkScan/ONVIFDetectOwnDevices"] = () => S.ONVIFNsEnabledDetectBoshDevices,
            [R + "NetworkScan/VsdkEnabledONVIF"] = () => S.NetworkScanVSDKVsdkNsEnabledONVIF,
            // NetworkSettingsDialog
            [R + "NetworkScan/ScanRangeDHCP"] = () => Config.GetBoolValue(Config.ConfigFile.AppConfig, R + "NetworkScan/ScanRangeDHCP", false),
            [R + "Onvif/ServiceVersionMedia"] = () => (int)S.OnvifServiceVersionMedia,
            // ProxyConfig.ReadConfig
            [R + "NetworkProxy/Mode"] = () => S.GetInt(R + "NetworkProxy/Mode"),
            [R + "NetworkProxy/HTTPProxy"] = () => S.GetString(R + "NetworkProxy/HTTPProxy", false, true),
            [R + "NetworkProxy/HTTPProxyPort"] = () => S.GetInt(R + "NetworkProxy/HTTPProxyPort"),
            [R + "NetworkProxy/HTTPProxyExceptions"] = () => S.GetString(R + "NetworkProxy/HTTPProxyExceptions", false, true),
            [R + "NetworkProxy/HTTPProxyAutoURL"] = () => S.GetString(R + "NetworkProxy/HTTPProxyAutoURL", false, true),
            [R + "NetworkProxy/HTTPProxyDomian"] = () => S.GetString(R + "NetworkProxy/HTTPProxyDomian", false, true),
            [R + "NetworkProxy/HTTPProxyUser"] = () => S.GetString(R + "NetworkProxy/HTTPProxyUser", false, true),
            [R + "NetworkProxy/HTTPProxyPass"] = () => S.GetString(R + "NetworkProxy/HTTPProxyPass", false, true),
            [S.IxdalinRemotePortalURLPath] = () => S.GetString(S.IxdalinRemotePortalURLPath, true, true),
            [R + "RemotePortal/AuthServer"] = () => S.IxdalinRemotePortalAuthServer,
            [R + "SST/AuthorizationServerURL"] = () => S.SSTAuthorizationServerURL,
            [R + "SST/IntegratorServerURL"] = () => S.SSTIntegratorServerURL,
            // DeviceInfoDialog
            [R + "Advanced/WhoIs"] = () => Config.GetBoolValue(Config.ConfigFile.AppConfig, R + "Advanced/WhoIs", false),
            [R + "Advanced/WhoIsServer"] = () => Config.GetValue(Config.ConfigFile.AppConfig, R + "Advanced/WhoIsServer", "203.0.113.10"),
            // CMSecurity.Init
            [R + "Security/Encryption"] = () => S.GetInt(R + "Security/Encryption"),
            [R + "Security/Trust"] = () => S.GetInt(R + "Security/Trust"),
            [R + "Security/PasswordPolicy"] = () => S.GetInt(R + "Security/PasswordPolicy"),
            [R + "Security/SealIntegrity"] = () => S.GetBool(R + "Security/SealIntegrity"),
            [SeciuritySettings.Path(SeciuritySettings.KnownValues.Network)] = () => SeciuritySettings.Get(SeciuritySettings.KnownValues.Network, true),
            [SeciuritySettings.Path(SeciuritySettings.KnownValues.PhysACC)] = () => SeciuritySettings.Get(SeciuritySettings.KnownValues.PhysACC, true),
            [SeciuritySettings.Path(SeciuritySettings.KnownValues.UpDate)] = () => SeciuritySettings.Get(SeciuritySettings.KnownValues.UpDate, true),
            [R + "Database/CamNameConjuncted"] = () => S.DbCamNameConjuncted,
            [R + "Database/CreateDeviceGUID"] = () => S.DBCreateDeviceGUID,
            // DownloadToRepoDialog
            [R + "Repository/SealConfig"] = () => Config.GetBoolValue(Config.ConfigFile.AppConfig, R + "Repository/SealConfig", false),
            [R + "Logging/Audit/Enabled"] = () => Config.Audit,
            [R + "Logging/Audit/Folder"] = () => Config.AuditFolder,
            [WebAppHost.XPaths.Server] = () => S.GetInt(WebAppHost.XPaths.Server),
            [WebAppHost.XPaths.TLS] = () => S.GetBool(WebAppHost.XPaths.TLS),
            [WebAppHost.XPaths.ApiKeyCheck] = () => S.GetBool(WebAppHost.XPaths.ApiKeyCheck),
            [WebAppHost.XPaths.CSP] = () => S.GetBool(WebAppHost.XPaths.CSP),
            [WebAppHost.XPaths.AccessControlAllowOrigin] = () => S.GetString(WebAppHost.XPaths.AccessControlAllowOrigin, false, true),
            [WebAppHost.XPaths.ServerRoot] = () => S.GetString(WebAppHost.XPaths.ServerRoot, false, true),
            [WebAppHost.XPaths.AllowForAllCameras] = () => S.GetBool(WebAppHost.XPaths.AllowForAllCameras),
            [WebAppHost.XPaths.AutoUpdates] = () => S.GetBool(WebAppHost.XPaths.AutoUpdates),
            [WebAppHost.XPaths.AutoUpdatesPreReleases] = () => S.GetBool(WebAppHost.XPaths.AutoUpdatesPreReleases),
            [WebAppHost.XPaths.AutoUpdatesServerUrl] = () => S.GetString(WebAppHost.XPaths.AutoUpdatesServerUrl, false, true),
            [WebAppHost.XPaths.WebViewDebugPort] = () => S.GetInt(WebAppHost.XPaths.WebViewDebugPort),
            [R + "Advanced/CustomDeviceConfigFilesEnabled"] = () => S.CustomDeviceConfigFilesEnabled,
            [R + "Advanced/CustomDeviceConfigFiles"] = () => S.CustomDeviceConfigFiles,
            [R + "Advanced/UseHttpClientType"] = () => S.UseHttpClientType,
            // DeviceFirmwareUpdate
            [R + "FirmwareUpload/Retry"] = () => Config.GetInt32Value(Config.ConfigFile.AppConfig, R + "FirmwareUpload/Retry", 3),
            [R + "Advanced/WriteMiniDump"] = () => S.WriteMiniDump,
            // LogCheck
            [R + "Advanced/DisableLogCheck"] = () => Config.GetBoolValue(Config.ConfigFile.AppConfig, R + "Advanced/DisableLogCheck", false),
            [R + "Advanced/TesterMode"] = () => S.TesterMode,
        };

        /// <summary>
        /// Adapts a method that reports completion through a callback, such as page.LoadValues,
        /// into a Task: the callback passed in completes the task with the page it is given
        /// ignored.
        /// </summary>
        private static Task Run(Action<Action<LogicDynTabPage>> step)
        {
            // No timeout is set, so an await on the returned task waits for as long as the page
            // never calls back.
            var done = new TaskCompletionSource<bool>();
            // TrySetResult rather than SetResult, so a callback that fires more than once does not
            // throw.
            step(p => done.TrySetResult(true));
            return done.Task;
        }

        /// <summary>
        /// Depth-first, parent before children; the children of a matching node are searched too,
        /// so nested xpath elements are checked as well.
        /// </summary>
        private static IEnumerable<ConfigXmlNode> Elements(IEnumerable<ConfigXmlNode> nodes)
        {
            foreach (ConfigXmlNode node in nodes)
            {
                string id;
                // For example, an id of "xpath:/config/ConfigManager/ExpertMode" is yielded; a
                // node with no id, or another prefix, is skipped, but its children are still
                // visited.
                if (node.TryGetAttribute("id", out id) && id.StartsWith("xpath:"))
                    yield return node;
                foreach (ConfigXmlNode child in Elements(node.ConfigXmlChildNodes))
                    yield return child;
            }
        }

        [Fact]
        public async Task EachPreferenceShowsTheDefaultOfItsReaderAndASavedValueIsReadByTheCode()
        {
            // Web-app host values have their defaults registered by the host's settings.
            new CommandLineOptions().ConfigureWebAppHost();
            // The ConfigManager application preferences, whose pages are walked one by one below.
            ConfigXml prefs = ConfigXmlCollectionFactory.ConfigXmlCollectionPreferences.GetConfigXml("Applications_ConfigManager");
            // A preferences view over an empty IoTarget, so the pages bind only to AppConfig
            // xpaths and not to a device.
            var resourceView = new LineResourceView(CM_Resource.Preferences, null, new IoTarget());
            int checkedElements = 0;
            foreach (ConfigXmlPage xmlPage in prefs.ConfigXmlPages)
            {
                // Each xml page gets its own tab control and page; all share the class's Sync
                // queue.
                var page = new WebDynTabPage(new LogicDynTabControl(resourceView, null), xmlPage, prefs.ConfigXmlPageGroups, Sync);
                page.CreatePage();
                // Unfrozen before LoadValues, and the values are loaded before any control is
                // read, so the comparison sees loaded values.
                page.Freeze(false);
                await Run(page.LoadValues);
                foreach (ConfigXmlNode element in Elements(xmlPage.ConfigXmlGroups))
                {
                    string id;
                    element.TryGetAttribute("id", out id);
                    // The path becomes the Readers key; a preference element without an entry
                    // fails with the uncovered path named, so each new element needs a reader.
                    string path = SCUtil.GetXpath(id);
                    Assert.True(Readers.ContainsKey(path), "No code reads " + path);
                    string shown = page.GetControlByCID(element.AbsoluteCID).ValueString;
                    // Compared as text: a reader returning false must match "False", and an enum
                    // reader casts to int so that 2 matches "2".
                    Assert.True(Convert.ToString(Readers[path]()) == shown, $"{path}: page shows '{shown}', the code reads '{Readers[path]()}'");
                    checkedElements++;
                }

                // Only the general page gets a saved change, after its own values have been
                // checked.
                if (xmlPage.ID == "general")
                {
                    IDynControl browser = page.GetControlByCID("/general/programs/WebBrowser");
                    // GuiValue together with IsValueChanged marks the control as edited, so
                    // SaveValues writes it; the final assertion expects this value to read back as
                    // WebBrowserID.FireFox.
                    browser.GuiValue = "2";
                    browser.IsValueChanged = true;
                    await Run(page.SaveValues);
                }
            }
            // Guards against a vacuous pass: if Elements found few or no xpath ids, the loop above
            // would check almost nothing and still succeed.
            Assert.True(checkedElements > 80, checkedElements + " elements");
            Assert.Equal((int)S.WebBrowserID.FireFox, S.WebBrowser);
        }

        [Fact]
        public async Task TheWebAppHostStartsAndStopsFromThePreferences()
        {
            DeviceManager.Init(Sync);
            // The current synchronisation context is put back once MainViewResource is built and
            // set up, so the awaits below continue on the test's own context.
            var context = SynchronizationContext.Current;
            // Restored in the finally block, so later tests see the main view resource they had
            // before.
            var previous = GlobalState.Instance.MainViewResource;
            var mainView = new MainViewResource();
            // No device views (they need the main window): the host starts with no cameras to list.
            mainView.SetAllowedResource(CM_Resource.Preferences);
            SynchronizationContext.SetSynchronizationContext(context);
            // Inside m_conf, so Dispose removes it along with the manifest.
            string root = Directory.CreateDirectory(Path.Combine(m_conf, "webroot")).FullName;
            // The root web app asks for the host's API key in its start URL.
            File.WriteAllText(Path.Combine(root, "manifest.json"), "{ \"webAppId\": \"root\", \"webAppVersion\": \"1.0.0\", \"openfaceVersion\": \"1.0.0\", "
                + "\"hostInitialization\": { \"configurationManager\": { \"apiKey\": \"\" } } }");
            // Stored before the start (each saved value restarts the host on its own).
            Config.SetValue(Config.ConfigFile.AppConfig, WebAppHost.XPaths.ServerRoot, root);
            // Stored as the string "False" before ConfigureWebAppHost reads the settings, so the
            // host starts without TLS.
            Config.SetValue(Config.ConfigFile.AppConfig, WebAppHost.XPaths.TLS, "False");
            var options = new CommandLineOptions();
            options.ConfigureWebAppHost();
            // Non-public WebServer property read by reflection; null means the host is not
            // running.
            PropertyInfo server = typeof(WebAppHost).GetProperty("WebServer", BindingFlags.NonPublic | BindingFlags.Instance);
            var page = new XpathProtocolManager(null);
            // Saves as a preferences element would: save(Server, "1") calls SaveValue with "1" and
            // "xpath:" + Server + " db=appconfig", a no-op callback and no Sync queue.
            Action<string, string> save = (path, value) => page.SaveValue(value, "xpath:" + path + " db=appconfig", new ValueOptions((i, v, vo) => { }) { Sync = null }, null);
            try
            {
                // Before any save the host must not run, so the start below is caused by the saved
                // value.
                Assert.Null(server.GetValue(options.WebAppHost));
                save(WebAppHost.XPaths.Server, "1");

                // Polls every 100 ms for up to 30 seconds; the assignment inside the condition
                // keeps the last value read, which stays null if the host never appears.
                IWebAppsHost host = null;
                DateTime end = DateTime.Now.AddSeconds(30);
                while (DateTime.Now < end && (host = (IWebAppsHost)server.GetValue(options.WebAppHost)) == null)
                    await Task.Delay(100);
                Assert.NotNull(host);
                // Passes when ApiKeyCheck is stored as "True" or not stored at all, in which case
                // the default "True" is returned; the unauthorised answer below relies on the
                // check being on.
                Assert.Equal("True", Config.GetValue(Config.ConfigFile.AppConfig, WebAppHost.XPaths.ApiKeyCheck, "True"));
                // NetworkCredential turns the root web app's start URL into a plain string through
                // its Password property.
                string startUrl = new NetworkCredential(string.Empty, host.WebApps["root"]).Password;
                // The 7 skips "apiKey=" itself: a start URL ending in "?apiKey=abc" yields "abc".
                string key = startUrl.Substring(startUrl.IndexOf("apiKey=") + 7);
                // The host's first URI is the base, so "api/v0/host" below resolves against it.
                using (var http = new HttpClient { BaseAddress = host.Uris.First(), Timeout = TimeSpan.FromSeconds(10) })
                {
                    // Without the key the host answers 401; the same request with the X-Api-Key
                    // header must answer 200.
                    Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync("api/v0/host")).StatusCode);
                    http.DefaultRequestHeaders.Add("X-Api-Key", key);
                    Assert.Equal(HttpStatusCode.OK, (await http.GetAsync("api/v0/host")).StatusCode);

                    // Port 0 turns it off.
                    save(WebAppHost.XPaths.Server, "0");
                    // The host counts as stopped at the first request that fails with
                    // HttpRequestException; every answered request waits 100 ms and tries again,
                    // for up to 30 seconds.
                    bool stopped = false;
                    end = DateTime.Now.AddSeconds(30);
                    while (DateTime.Now < end && !stopped)
                    {
                        try { await http.GetAsync("api/v0/host"); await Task.Delay(100); }
                        catch (HttpRequestException) { stopped = true; }
                    }
                    Assert.True(stopped, "the host still answers");
                }
            }
            finally
            {
                // Saved again in finally, so the host is also asked to stop when an assertion
                // above failed while it was running.
                save(WebAppHost.XPaths.Server, "0");
                GlobalState.Instance.MainViewResource = previous;
                mainView.Dispose();
            }
        }
    }
}
