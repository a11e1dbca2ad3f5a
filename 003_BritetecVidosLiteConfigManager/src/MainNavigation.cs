/*
 * Builds the application's main navigation menu and lets the rest of the program show, hide,
 * enable, select, relabel and order its items by string key. The constructor picks a horizontal
 * TopMenu or a vertical LeftMenu and feeds both the same three static MenuInfo dictionaries (top,
 * center, bottom), so each key resolves to the same item whichever orientation is used. Visibility
 * and order come from two '|'-separated config strings read through the cached ExpertItemsVisible
 * and UserItemsVisible properties; SetVisibleControlsFromConfig clears those caches, re-reads
 * them, applies visibility and then reorders the visible items with UpdateControlsOrder. Every
 * per-item method looks the key up in the control's Items dictionary and does nothing when the key
 * is absent; Item returns null in that case.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager
{
    /// <summary>
    /// Wraps one INavMenu control created in the constructor; all instance members act on that
    /// control's items, so the constructor must finish before any of them is called.
    /// </summary>
    public class MainNavigation
    {
        /// <summary>
        /// Holds the string keys used throughout: they key the menu dictionaries, fill the item
        /// lists below and are matched against the tokens stored in the config strings, so changing
        /// a value also changes what existing config strings must contain to keep an item visible.
        /// </summary>
        public sealed class MenuItems : LeftMenu
        {
            public MenuItems() : base( null, null, null ) { }

            /// <summary>
            /// Keys must stay distinct within one menu dictionary, because the dictionaries are
            /// built with index initializers, where a repeated key overwrites the earlier entry
            /// instead of raising an error.
            /// </summary>
            public static string
              File = "file",
              edit = "edit",
              ToolsExpert = "toolsExpert",
              tools = "tools",
              cbsConnect = "cbs",
              emulateSystem = "emulateSystem",
              cbsLogout = "cbsLogout",
              exportVDB = "exportVDB",
              close = "close",
              devices = "devices",
              network = "network",
              preferences = "system",
              about = "about",
              help = "help",
              help_online = "help_online",
              help_vrm = "help_vrm",
              help_iva = "help_iva",
              reload = "reload",
              save = "save",
              info = "info",
              liveVideo = "live_video",
              deviceHealthMonitor = "device_health_monitor",
              logging = "logging",
              deviceAllocator = "device_allocation_editor",
              tableView = "table_view",
              import = "import",
              export = "export",
              fwUpload = "fwUpload",
              configRepository = "configRepostory",
              expert = "expert",
              expandCollapse = "expand_collapse_nodes",
              showDevValues = "showDevValues",
              objectBrowser = "objectBrowser",
              deviceConsole = "deviceConsole",
              output = "output",
              libBuilder = "libbuilder",
              xmlEditor = "xmleditor",
              devTypes = "devTypes",
              onvifReq = "onvifreq",
              snapshotList = "snapshotList",
              devSysMonitor = "devSysMonitor",
              storeSettings = "storeSettings",
              CSVimport = "CSVimport",
              PaImport = "paImport",
              ExpandTree = "ExpandTree",
              EditReloadDatabase = "EditReloadDatabase",
              EditViewCurrentDatabaseXml = "EditViewCurrentDatabaseXml",
              EditViewAppLogFile = "EditViewAppLogFile",
              EditWatchAppLogFile = "EditWatchAppLogFile",
              EditEditConfigFile = "EditEditConfigFile",
              EditOpenAppConfigConsole = "EditOpenAppConfigConsole",
              EditOpenSystemConfigConsole = "EditOpenSystemConfigConsole",
              EditRestoreDatabaseXml = "EditRestoreDatabaseXml",
              EditOpenDatabaseXml = "EditOpenDatabaseXml",
              EditOpenDefaultDatabaseXML = "EditOpenDefaultDatabaseXML",
              AddDevices = "AddDevices",
              ConfigEditor = "ConfigEditor",
              setSessionAuth = "setSessionAuth",

              ToolsLogging = "ToolsLogging",

              ToolsDeviceAllocationEditor = "ToolsDeviceAllocationEditor",
              ToolsTableView = "ToolsTableView",
              ToolsSnapshotList = "ToolsSnapshotList",
              ToolsDevSysMonitor = "ToolsDevSysMonitor",

              ToolsBackups = "ToolsBackups",

              ToolStripMenuItemStoreSettings = "ToolStripMenuItemStoreSettings",
              ToolsImportCSVToolStripMenuItem = "ToolsImportCSVToolStripMenuItem",
              ToolsImportProjectAssistantTSI = "ToolsImportProjectAssistantTSI",

              ToolsOutputDialog = "ToolsOutputDialog",
              ToolsXmlBuilderEditor = "ToolsXmlBuilderEditor",
              ToolsObjectBrowser = "ToolsObjectBrowser",
              ToolsVerifyTranslationFiles = "ToolsVerifyTranslationFiles",
              ToolsShowTranslationFileDiff = "ToolsShowTranslationFileDiff",
              ToolsDisassembleOnvifLogFile = "ToolsDisassembleOnvifLogFile",
              ToolsOnvifXmlGrabber = "ToolsOnvifXmlGrabber",
              ToolsDeviceTypeListEditor = "ToolsDeviceTypeListEditor",
              ToolsDebugDlg = "ToolsDebugDlg",
              ToolsShowHttpClientTestTool = "ToolsShowHttpClientTestTool",
              ToolsHexViewer = "ToolsHexViewer",
              ToolsRcppTools = "ToolsRcppTools",
              ToolsRcppLoggingTools = "ToolsRcppLoggingTools",
              Builid = "builid";
        }

        /// <summary>
        /// Center-menu keys that need both expert mode and a listing in the PathExpert config
        /// string to be shown; SetVisibleControlsFromConfig applies the second condition only to
        /// keys in this array.
        /// </summary>
        public static string[] ExpertItemsNavBar =
        {
            MenuItems.libBuilder,
            MenuItems.expandCollapse,
            MenuItems.showDevValues,
            MenuItems.objectBrowser,
            MenuItems.deviceConsole,
            MenuItems.output,
            MenuItems.xmlEditor,
            MenuItems.devTypes,
            MenuItems.onvifReq
        };

        /// <summary>
        /// Every key whose visibility SetVisibleControlsFromConfig ties to expert mode; entries not
        /// also in ExpertItemsNavBar are shown whenever expert mode is on, whatever the config
        /// string says.
        /// </summary>
        public static string[] ExpertItemsAll =
        {
            MenuItems.Builid,
            MenuItems.edit,
            MenuItems.ToolsExpert,
            MenuItems.ToolsOutputDialog,
            MenuItems.ToolsXmlBuilderEditor,
            MenuItems.ToolsVerifyTranslationFiles,
            MenuItems.ToolsShowTranslationFileDiff,
            MenuItems.ToolsShowHttpClientTestTool,
            MenuItems.expert,
            MenuItems.ToolsObjectBrowser,
            MenuItems.ToolsDisassembleOnvifLogFile,
            MenuItems.ToolsOnvifXmlGrabber,
            MenuItems.ToolsDeviceTypeListEditor,
            MenuItems.libBuilder,
            MenuItems.ToolsDebugDlg,
            MenuItems.ToolsHexViewer,
            MenuItems.expandCollapse,
            MenuItems.showDevValues,
            MenuItems.objectBrowser,
            MenuItems.deviceConsole,
            MenuItems.output,
            MenuItems.xmlEditor,
            MenuItems.devTypes,
            MenuItems.onvifReq
        };

        /// <summary>
        /// Fallback used by UserItemsVisible when the PathUser config key has no value at all,
        /// giving the string "info|live_video|configRepostory|table_view".
        /// </summary>
        static string[] defaultUserItems =
                {
                    MenuItems.info,
                    MenuItems.liveVideo,
                    MenuItems.configRepository,
                    MenuItems.tableView,
                };

        /// <summary>
        /// User-mode keys whose visibility and order come from the PathUser config string; an entry
        /// is shown only when that string lists it.
        /// </summary>
        public static string[] UserItemsNavBar =
        {
            MenuItems.info,
            MenuItems.liveVideo,
            MenuItems.configRepository,
            MenuItems.tableView,
			MenuItems.logging,
            MenuItems.deviceAllocator,
            MenuItems.snapshotList,
            MenuItems.devSysMonitor,
            MenuItems.storeSettings,
            MenuItems.CSVimport,
            MenuItems.PaImport
        };

        /// <summary>
        /// Holds the same four keys as defaultUserItems.
        /// </summary>
        public static string[] UserItemsNavBarDefault =
        {
            MenuItems.info,
            MenuItems.liveVideo,
            MenuItems.configRepository,
            MenuItems.tableView,
        };

        /// <summary>
        /// Config path whose value is a '|'-separated list of expert keys; the order of the tokens
        /// sets the order of the visible items.
        /// </summary>
        public const string PathExpert = "/config/ConfigManager/MainWindow/ToolBarExpert";
        /// <summary>
        /// Config path for the user-mode list, in the same '|'-separated format; the token order
        /// sets the toolbar order.
        /// </summary>
        public const string PathUser = "/config/ConfigManager/MainWindow/ToolBar";

        /// <summary>
        /// Parses the expert config string once and caches the array until
        /// SetVisibleControlsFromConfig clears the cache.
        /// </summary>
        public static string[] ExpertItemsVisible
        {
            get
            {
                if (s_itemsVisibleExpert != null)
                {
                    return s_itemsVisibleExpert;
                }

                // The default is an empty string, so a missing key and an empty value both lead to
                // an empty array, which hides every key in ExpertItemsNavBar.
                string items = Config.AppConfig.Get(PathExpert, "");
                if (string.IsNullOrEmpty(items))
                {
                    s_itemsVisibleExpert = new string[] { };
                }
                else
                {
                    // Tokens are compared exactly against MenuItems values, so "output|devTypes"
                    // yields ["output", "devTypes"], while a token with surrounding spaces matches
                    // nothing.
                    s_itemsVisibleExpert = items.Split('|');
                }

                return s_itemsVisibleExpert;
            }
        }
        /// <summary>
        /// Cache for ExpertItemsVisible; null means "not read yet".
        /// </summary>
        static string[] s_itemsVisibleExpert = null;


        /// <summary>
        /// Parses the user config string once and caches it, falling back to defaultUserItems only
        /// when the key is absent.
        /// </summary>
        public static string[] UserItemsVisible
        {
            get
            {
                if (s_itemsVisibleUser != null)
                {
                    return s_itemsVisibleUser;
                }

                // The "notconfigured" default marks a missing key, so it can be told apart from a
                // key that is present but empty.
                string items = Config.AppConfig.Get(PathUser, "notconfigured");
                if (items == "notconfigured")
                {
                    items = string.Join("|", defaultUserItems);
                }

                // A key that is present with an empty value ends here and gives an empty array,
                // hiding every user nav item instead of falling back to the defaults.
                if (string.IsNullOrEmpty(items))
                {
                    s_itemsVisibleUser = new string[] { };
                }
                else
                {
                    s_itemsVisibleUser = items.Split('|');
                }

                return s_itemsVisibleUser;
            }
        }
        /// <summary>
        /// Cache for UserItemsVisible; null means "not read yet".
        /// </summary>
        static string[] s_itemsVisibleUser = null;


        /// <summary>
        /// The control's own item dictionary, keyed by MenuItems strings; all per-item methods
        /// below go through it.
        /// </summary>
        protected Dictionary<string, ListItem> Items
        {
            get
            {
                return m_menuControl.Items; 
            }
        }

        /// <summary>
        /// Exposes only the keys, so callers can enumerate items without reaching the ListItem
        /// objects.
        /// </summary>
        internal IEnumerable<string> ItemKeys { get { return m_menuControl.Items.Keys; } }

        // hält eine Referenz auf die Programmauswahl
        private INavMenu m_menuControl;

        /// <summary>
        /// Null when the menu control is not a UserControl, since the cast uses "as"; SetVisible
        /// and SetVisibleControlsFromConfig call members on it without checking.
        /// </summary>
        public UserControl FormsControl { get { return m_menuControl as UserControl; } }

        /// <summary>
        /// Passed straight through from the menu control.
        /// </summary>
        public int MaxWidth
        {
            get { return m_menuControl.MaxWidth; }
        }

        public ExpandedState ExpandedState
        {
            get { return m_menuControl.ExpandedState; }
        }

        /// <summary>
        /// All translations here use the "MainNavigation" context. Calls in the static dictionaries
        /// run once when the class is first initialized, so their texts are fixed in the language
        /// active at that moment.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("MainNavigation", text);
        }

        /// <summary>
        /// Selectable entries that the constructor joins into one radio set. CBSLogo() also runs
        /// during static initialization, so the logo file is read once.
        /// </summary>
        private static Dictionary<string, MenuInfo> topMenu = new Dictionary<string, MenuInfo>()
        {
            [MenuItems.cbsConnect] = new MenuInfo
            {
                Text = tr("Remote Portal"),
                Icon = CBSLogo(),
                Selectable = true
            },
            [MenuItems.network] = new MenuInfo
            {
                Text = tr("Network Scan"),
                Icon = "\uE2FB",
                Selectable = true
            },
            [MenuItems.devices] = new MenuInfo
            {
                Text = tr("My Devices"),
                Icon = "\uE273",
                Selectable = true
            },
            [MenuItems.preferences] = new MenuInfo
            {
                Text = tr("Preferences"),
                Icon = "\uE23F",
                Selectable = true
            },
        };

        /// <summary>
        /// Bottom menu with submenus; the "Expert edit" and "Expert tools" texts, and those of
        /// their subitems, are not passed through tr and stay untranslated.
        /// </summary>
        private static Dictionary<string, MenuInfo> m_bottomMenu = new Dictionary<string, MenuInfo>
        {
            [MenuItems.edit] = new MenuInfo
            {
                Text = "Expert edit",
                Icon = "\uE12E",
                HotTracking = true,
                SubMenu = new Dictionary<string, MenuInfo>
                {
                    [MenuItems.EditReloadDatabase] = new MenuInfo
                    {
                        Text = "Reload Database",
                        Icon = "\uE12E"
                    },
                    [MenuItems.EditViewCurrentDatabaseXml] = new MenuInfo
                    {
                        Text = "View Current Database XML...",
                        Icon = "\uE12E"
                    },
                    [MenuItems.EditViewAppLogFile] = new MenuInfo
                    {
                        Text = "View App Log File...",
                        Icon = "\uE12E"
                    },
                    [MenuItems.EditWatchAppLogFile] = new MenuInfo
                    {
                        Text = "Watch App Log File...",
                        Icon = "\uE12E"
                    },
                    [MenuItems.EditEditConfigFile] = new MenuInfo
                    {
                        Text = "Edit Config File...",
                        Icon = "\uE12E"
                    },
                    [MenuItems.EditOpenAppConfigConsole] = new MenuInfo
                    {
                        Text = "Open App Config Console...",
                        Icon = "\uE12E"
                    },
                    [MenuItems.EditOpenSystemConfigConsole] = new MenuInfo
                    {
                        Text = "Open System Config Console...",
                        Icon = "\uE12E"
                    },
                    [MenuItems.EditRestoreDatabaseXml] = new MenuInfo
                    {
                        Text = "Restore Database XML...",
                        Icon = "\uE12E"
                    },
                    [MenuItems.EditOpenDatabaseXml] = new MenuInfo
                    {
                        Text = "Open Database XML...",
                        Icon = "\uE12E"
                    },
                    [MenuItems.EditOpenDefaultDatabaseXML] = new MenuInfo
                    {
                        Text = "Open Default Database XML",
                        Icon = "\uE12E"
                    },
                    [MenuItems.AddDevices] = new MenuInfo
                    {
                        Text = "Add Devices...",
                        Icon = "\uE12E"
                    },
                    [MenuItems.ConfigEditor] = new MenuInfo
                    {
                        Text = "Config Editor...",
                        Icon = "\uE12E"
                    }
                }
            },
            [MenuItems.ToolsExpert] = new MenuInfo
            {
                Text = "Expert tools",
                Icon = "\uE2C8",
                HotTracking = true,
                SubMenu = new Dictionary<string, MenuInfo>
                {
                    [MenuItems.Builid] = new MenuInfo
                    {
                        Text = "ConfigXmlLib Builder...",
                        Icon = "\uE11E"
                    },
                    [MenuItems.ToolsOutputDialog] = new MenuInfo
                    {
                        Text = "Output...",
                        Icon = "\uE39B"
                    },
                    [MenuItems.ToolsXmlBuilderEditor] = new MenuInfo
                    {
                        Text = "XML Builder Editor...",
                        Icon = "\uE142"
                    },
                    [MenuItems.ToolsObjectBrowser] = new MenuInfo
                    {
                        Text = "Object Browser...",
                        Icon = "\uE39B"
                    },
                    [MenuItems.ToolsVerifyTranslationFiles] = new MenuInfo
                    {
                        Text = "Verify Translation Files...",
                        Icon = "\uE105"
                    },
                    [MenuItems.ToolsShowTranslationFileDiff] = new MenuInfo
                    {
                        Text = "Show Translation File Diff...",
                        Icon = "\uE0A3"
                    },
                    [MenuItems.ToolsDisassembleOnvifLogFile] = new MenuInfo
                    {
                        Text = "Disassemble Onvif Log File...",
                        Icon = "\uE131"
                    },
                    [MenuItems.ToolsOnvifXmlGrabber] = new MenuInfo
                    {
                        Text = "Onvif XML Grabber...",
                        Icon = "\uE2C8"
                    },
                    [MenuItems.ToolsDeviceTypeListEditor] = new MenuInfo
                    {
                        Text = "Device Type List Editor...",
                        Icon = "\uE1AE"
                    },
                    [MenuItems.ToolsDebugDlg] = new MenuInfo
                    {
                        Text = "Dbg Dialog...",
                        Icon = "\uE0C4"
                    },
                    [MenuItems.ToolsShowHttpClientTestTool] = new MenuInfo
                    {
                        Text = "Http Client Test Tool...",
                        Icon = "\uE2BC"
                    },
                    [MenuItems.ToolsHexViewer] = new MenuInfo
                    {
                        Text = "Hex Viewer...",
                        Icon = "\uE152"
                    },
                    [MenuItems.ToolsRcppTools] = new MenuInfo
                    {
                        Text = "RCP+ Tools...",
                        Icon = "\uE44A"
                    },
                    [MenuItems.ToolsRcppLoggingTools] = new MenuInfo
                    {
                        Text = "RCP+ Logging Tools...",
                        Icon = "\uE44A"
                    },
                }
            },
            [""] = new MenuInfo { }, // dummy spacer
            [MenuItems.File] = new MenuInfo
            {
                Text = tr("File"),
                Icon = "\uE2C7",
                HotTracking = true,
                SubMenu = new Dictionary<string, MenuInfo>
                {
                    [MenuItems.cbsLogout] = new MenuInfo
                    {
                        Text = tr("Log out of the Remote Portal..."),
                        Icon = "\uE1CC"
                    },
                    [MenuItems.emulateSystem] = new MenuInfo
                    {
                        Text = tr("Emulate Alien System..."),
                        Icon = "\uE108"
                    },
                    [MenuItems.exportVDB] = new MenuInfo
                    {
                        Text = tr("Export VDB..."),
                        Icon = "\uE166"
                    },
                    [MenuItems.close] = new MenuInfo
                    {
                        Text = tr("Close"),
                        Icon = "\uE163"
                    },
                }
            },
            [MenuItems.tools] = new MenuInfo
            {
                Text = tr("Tools"),
                Icon = "\uE2C8",
                HotTracking = true,
                SubMenu = new Dictionary<string, MenuInfo>
                {
                    [MenuItems.ToolsLogging] = new MenuInfo
                    {
                        Text = tr("Logging..."),
                        Icon = "\uE26F"
                    },
                    [MenuItems.ToolsDeviceAllocationEditor] = new MenuInfo
                    {
                        Text = tr("Device Allocator..."),
                        Icon = "\uE441"
                    },
                    [MenuItems.ToolsSnapshotList] = new MenuInfo
                    {
                        Text = tr("Snapshot Scan..."),
                        Icon = "\uE0D1"
                    },
                    [MenuItems.ToolsDevSysMonitor] = new MenuInfo
                    {
                        Text = tr("Device Health Monitor..."),
                        Icon = "\uE2BB"
                    },
                    [MenuItems.ToolStripMenuItemStoreSettings] = new MenuInfo
                    {
                        Text = tr("Save System Image..."),
                        Icon = "\uE13A"
                    },
                    [MenuItems.ToolsImportCSVToolStripMenuItem] = new MenuInfo
                    {
                        Text = tr("Import CSV-File..."),
                        Icon = "\uE1A5"
                    },
                    [MenuItems.ToolsImportProjectAssistantTSI] = new MenuInfo
                    {
                        Text = tr("Import Project Assistant File..."),
                        Icon = "\uE1A5"
                    },
                }
            },
            [MenuItems.help] = new MenuInfo
            {
                Text = tr("Help"),
                Icon = "\uE89B",
                SubMenu = new Dictionary<string, MenuInfo>
                {
                   [MenuItems.help_online] = new MenuInfo
                   {
                       Text = tr("Online Help..."),
                       Icon = "\uE89B"
                   },
                    [MenuItems.help_vrm] = new MenuInfo
                    {
                        Text = tr("Online Help VRM..."),
                        Icon = "\uE89B"
                    },
                    [MenuItems.help_iva] = new MenuInfo
                    {
                        Text = tr("Online Help IVA..."),
                        Icon = "\uE89B"
                    },
                    [MenuItems.about] = new MenuInfo
                    {
                        Text = tr("About"),
                        Icon = "\uE899"
                    },
                }
            },
        };

        /// <summary>
        /// Center menu items. The "" and "spacer" entries carry no text or icon, and they need
        /// different keys because a repeated key in an index initializer would replace the first
        /// entry.
        /// </summary>
        private static Dictionary<string, MenuInfo> centerMenu = new Dictionary<string, MenuInfo>
        {
            [MenuItems.reload] = new MenuInfo
            {
                Text = tr("Reload page (F5)"),
                Icon = "\uE21E"
            },
            [MenuItems.save] = new MenuInfo
            {
                Text = tr(""),
                Icon = "\uE232"
            },
            [""] = new MenuInfo { }, // dummy spacer
            [MenuItems.info] = new MenuInfo
            {
                Text = tr(""),
                Icon = "\uE8AB"
            },
            [MenuItems.liveVideo] = new MenuInfo
            {
                Text = tr("Live video"),
                Icon = "\uE2A8"
            },
            [MenuItems.configRepository] = new MenuInfo
            {
                Text = tr("Configuration repository..."),
                Icon = "\uE38B"
            },
            [MenuItems.tableView] = new MenuInfo
            {
                Text = tr("Table View..."),
                Icon = "\uE190",
                Selectable = true
            },
            [MenuItems.export] = new MenuInfo
            {
                Text = tr("Export"),
                Icon = "\uE166"
            },
            [MenuItems.import] = new MenuInfo
            {
                Text = tr("Import"),
                Icon = "\uE1A5"
            },
            [MenuItems.fwUpload] = new MenuInfo
            {
                Text = tr("Firmware Upload Status"),
                Icon = "\uE8B1"
            },
            [MenuItems.logging] = new MenuInfo
            {
                Text = tr("Logging..."),
                Icon = "\uE26F"
            },
            [MenuItems.deviceAllocator] = new MenuInfo
            {
                Text = tr("Device Allocator..."),
                Icon = "\uE441"
            },
            [MenuItems.snapshotList] = new MenuInfo
            {
                Text = tr("Snapshot Scan..."),
                Icon = "\uE0D1"
            },
            [MenuItems.devSysMonitor] = new MenuInfo
            {
                Text = tr("Device Health Monitor..."),
                Icon = "\uE2BB"
            },
            [MenuItems.storeSettings] = new MenuInfo
            {
                Text = tr("Save System Image..."),
                Icon = "\uE13A"
            },
            [MenuItems.CSVimport] = new MenuInfo
            {
                Text = tr("Import CSV-File..."),
                Icon = "\uE1A5"
            },
            [MenuItems.PaImport] = new MenuInfo
            {
                Text = tr("Import Project Assistant File..."),
                Icon = "\uE1A5"
            },
            [MenuItems.ExpandTree] = new MenuInfo
            {
                Text = tr("Expand tree..."),
                Icon = "\uE181"
            },
            ["spacer"] = new MenuInfo { }, // spacer for Right side end
            [MenuItems.setSessionAuth] = new MenuInfo
            {
                Text = tr(tr("Set Session Authentication...")),
                Icon = "\uE1C9",
            },
            [MenuItems.expandCollapse] = new MenuInfo
            {
                Text = tr("Expand/Collapse Nodes"),
                Icon = "\uE17D",
            },
            [MenuItems.showDevValues] = new MenuInfo
            {
                Text = "Show device values...",
                Icon = "\uE08D",
            },
            [MenuItems.objectBrowser] = new MenuInfo
            {
                Text = "Object browser...",
                Icon = "\uE39B"
            },
            [MenuItems.deviceConsole] = new MenuInfo
            {
                Text = "Device console...",
                Icon = "\uE2BD",
            },
            [MenuItems.output] = new MenuInfo
            {
                Text = tr("Output"),
                Icon = "\uE2C2",
            },
            [MenuItems.libBuilder] = new MenuInfo
            {
                Text = "ConfigXmlLib Builder...",
                Icon = "\uE11C",
            },
            [MenuItems.xmlEditor] = new MenuInfo
            {
                Text = "XML Builder Editor",
                Icon = "\uE142",
            },
            [MenuItems.devTypes] = new MenuInfo
            {
                Text = "Device Type List Editor...",
                Icon = "\uE1AE",
            },
            [MenuItems.onvifReq] = new MenuInfo
            {
                Text = "Onvif Request",
                Icon = "\uE2BC",
            },
        };

        /// <summary>
        /// Gives "network|devices|system", because the preferences key has the value "system".
        /// </summary>
        public static string AlwaysPresent = string.Format("{0}|{1}|{2}",
            MenuItems.network, MenuItems.devices, MenuItems.preferences);


        /// <summary>
        /// Maps the resources handled by Select(CM_Resource, bool) to menu keys; a resource not
        /// listed here makes that method throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<CM_Resource, string> s_toolStripNames = new Dictionary<CM_Resource, string>
        {
            [CM_Resource.Devices] = MenuItems.network,           // ScannerControl
            [CM_Resource.SystemDevices] = MenuItems.devices,
            [CM_Resource.Preferences] = MenuItems.preferences,
        };

        //------------------------------------------------------------
        public MainNavigation(Orientation orientation, Action collapsed = null, Action expanded = null)
        {
            // Both branches build from the same three dictionaries, so every key used below exists
            // in either orientation.
            switch (orientation)
            {
                case Orientation.Horizontal:
                    m_menuControl = new TopMenu(
                        topMenu: MainNavigation.topMenu,
                        centerMenu: MainNavigation.centerMenu,
                        bottomMenu: MainNavigation.m_bottomMenu);
                    break;
                case Orientation.Vertical:
         
                    // Only the vertical menu gets the collapsed and expanded callbacks; for
                    // Horizontal they are ignored.
                    var leftMenu =  new LeftMenu(
                        topMenu:     MainNavigation.topMenu,
                        centerMenu:  MainNavigation.centerMenu,
                        bottomMenu:  MainNavigation.m_bottomMenu);
                    // Null callbacks are skipped, so no empty handler is attached.
                    if( collapsed != null )
                      leftMenu.collapsed += collapsed; 
                    if( expanded != null )
                      leftMenu.expanded += expanded; 
                    m_menuControl = leftMenu;
                    break;
            }

            // assign RadioSet
            var group = new List<ListItem>{
               Items[MenuItems.cbsConnect],
               Items[MenuItems.devices],
               Items[MenuItems.network],
               Items[MenuItems.preferences],
            };
            // All four items share one list instance, so selecting one of them can act on the
            // others through the same RadioSet.
            Items[MenuItems.cbsConnect].RadioSet = group;
            Items[MenuItems.devices].RadioSet = group;
            Items[MenuItems.network].RadioSet = group;
            Items[MenuItems.preferences].RadioSet = group;
            // The program marks these itself (the page shown, the open Table View) in the click's handlers; the click's own toggle after them would undo it.
            foreach (var item in group.Append(Items[MenuItems.tableView]))
                item.BeforeSelectionChanged += (i, e) => e.Cancel = e.IsMouse;
        }

        // Convert item strings to translateable strings
        public static string GetItemText(string item)
        {
            // Searches top, then bottom, then center and returns the first match, so a key in more
            // than one dictionary gets the top or bottom text. Only top-level keys are searched:
            // "network" returns the translated "Network Scan", while a submenu key such as
            // "EditReloadDatabase" comes back unchanged.
            if (topMenu.TryGetValue(item, out var menuInfo))
                return menuInfo.Text;
            if (m_bottomMenu.TryGetValue(item, out menuInfo))
                return menuInfo.Text;
            if (centerMenu.TryGetValue(item, out menuInfo))
                return menuInfo.Text;
            return item;
        }

        /// <summary>
        /// Renders the item's IconLeft glyph into a new w by h bitmap that the caller owns and has
        /// to dispose.
        /// </summary>
        public Image GetIcon(string name, int w, int h)
        {
            // An unknown name does not throw; it leaves bindDefinition null and skips the drawing.
            var bindDefinition = Items.TryGetValue(name, out var item) ? item : null;

            // Created before the lookup result is checked, so an unknown name still returns a
            // bitmap of the requested size with nothing drawn on it.
            Bitmap iconImage = new Bitmap(w, h);
            // The font size is always WinUtil.ICON_SIZE pixels whatever w and h are, so a bitmap
            // smaller than that can clip the glyph.
            if (bindDefinition != null)
                using (Font font = new Font(
                    IxdalinFonts.Icons,
                    WinUtil.ICON_SIZE, FontStyle.Regular, GraphicsUnit.Pixel))
                    using (var graphics = Graphics.FromImage(iconImage))
                    using (var brush = new SolidBrush(Color.Black))
                    {
                        // Fills the bitmap with a white background before drawing the glyph in
                        // black.
                        graphics.Clear(Color.White);
                        // IxdalinStyle.IconPos computes where the glyph is drawn inside the full
                        // bitmap rectangle, using the same graphics and font that do the drawing.
                        graphics.DrawString(bindDefinition.IconLeft, font, brush,
                            IxdalinStyle.IconPos(
                                new Rectangle(0, 0, w, h),
                                graphics,
                                bindDefinition.IconLeft,
                                font));
                    }
            // Returned both when the glyph was drawn and when the name was unknown.
            return iconImage;
        }

        /// <summary>
        /// Applies config-driven visibility and order to the expert and user items; may be called
        /// from any thread.
        /// </summary>
        internal void SetVisibleControlsFromConfig()
        {
            // In external devices mode the menu keeps its current visibility and order.
            if (MainStartup.ExternalDevicesMode)
                return;

            // BeginInvoke queues the same method on the UI thread and returns at once, so the
            // caller continues before the update is applied.
            if (FormsControl.InvokeRequired)
            {
                FormsControl.BeginInvoke(new Action(SetVisibleControlsFromConfig));
                return;
            }

            // Maps each item's position in its config string to its key; the SortedList enumerates
            // them in config order, which UpdateControlsOrder relies on.
            SortedList<int, string> visItemsSorted = new SortedList<int, string>();

            // Clearing both caches makes the properties below read the config again, so edits to
            // the strings made since the last call take effect.
            s_itemsVisibleExpert = null;
            s_itemsVisibleUser = null;

            // Reading both properties here refills the caches right after they were cleared; the
            // loops then reuse the cached arrays.
            var itemsExpert = ExpertItemsVisible;
            var itemsUser = UserItemsVisible;
            
            // expert mode items
            foreach (var toolStrip in ExpertItemsAll)
            {
                // Expert mode is the base condition for every key in ExpertItemsAll.
                var itemVisible =
                    Settings.Settings.ExpertMode;
                // Only nav bar keys also need a config listing, so with expert mode on and an
                // empty expert string, "edit" shows while "output" stays hidden.
                if (ExpertItemsNavBar.Contains(toolStrip))
                {
                    itemVisible &= ExpertItemsVisible.Contains(toolStrip);
                    
                } 
                SetVisible(itemVisible, toolStrip);
                // A visible key is queued for reordering only when it also appears in the config
                // string; other visible expert keys keep their place.
                if (itemVisible)
                {
                    for (int i = 0; i < ExpertItemsVisible.Length; i++)
                    {
                        if (ExpertItemsVisible[i] == toolStrip)
                        {
                            // The first match wins and the loop breaks, so a token listed twice
                            // only counts at its first position. The keys of ExpertItemsAll differ
                            // from one another, so no position is added twice.
                            visItemsSorted.Add(i, toolStrip);
                            break;
                        }
                    }
                }
            }
            // Reorders the expert items before the list is cleared and reused for the user items,
            // so the two groups are ordered separately.
            UpdateControlsOrder(visItemsSorted.Values.ToList());
            visItemsSorted.Clear();

            // user mode items
            foreach (var toolStrip in UserItemsNavBar)
            {
                // User items ignore expert mode: a key is visible exactly when the user config
                // string lists it.
                SetVisible(UserItemsVisible.Contains(toolStrip), toolStrip);

                // With the string "logging|info", logging gets position 0 and info position 1, so
                // UpdateControlsOrder places logging first.
                for (int i = 0; i < UserItemsVisible.Length; i++)
                {
                    if (UserItemsVisible[i] == toolStrip)
                    {
                        visItemsSorted.Add(i, toolStrip);
                        break;
                    }
                }
            }

            // An empty list returns at once inside UpdateControlsOrder, so no user item is
            // reordered.
            UpdateControlsOrder(visItemsSorted.Values.ToList());
        }

        /// <summary>
        /// Enables or disables one item and ignores unknown keys.
        /// </summary>
        private void SetButtonEnabled(bool enabled, string buttonName, bool triggerClick)
        {
            if (Items.TryGetValue(buttonName, out var item))
            {
                if (item != null)
                {
                    item.Enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Parameter order (bool, params string[]) keeps this public overload apart from the
        /// private (string, bool) one. Unknown keys are skipped.
        /// </summary>
        public void SetVisible(bool visible, params string[] elements)
        {
            // Layout is suspended around the batch so that changing many items causes one size
            // update and one layout pass.
            FormsControl.SuspendLayout();
            foreach (var element in elements)
            {
                SetVisible(element, visible);
            }
            // Called once after all changes, because hiding or showing items changes how much room
            // the menu needs.
            m_menuControl.UpdateSize();
            FormsControl.ResumeLayout();
        }

        /// <summary>
        /// Per-item worker for the public overload; it changes only Visible and leaves layout and
        /// size to the caller.
        /// </summary>
        private void SetVisible(string target, bool visible)
        {
            if (Items.TryGetValue(target, out var item) && item != null)
            {
                item.Visible = visible;
            }
        }

        /// <summary>
        /// Unknown keys are ignored.
        /// </summary>
        public void SetEnabled(string target, bool enabled)
        {
            if (Items.TryGetValue(target, out var item) && item != null)
            {
                item.Enabled = enabled;
            }
        }

        /// <summary>
        /// Sets SelectedNoEvent instead of Selected, for changes that should not go through the
        /// normal selection path used by Select.
        /// </summary>
        public void SelectWithoutEvent(string target, bool selected)
        {
            if (Items.TryGetValue(target, out var item) && item != null)
            {
                item.SelectedNoEvent = selected;
            }
        }

        /// <summary>
        /// Replaces the glyph or markup shown as the item's left icon.
        /// </summary>
        public void SetIcon(string target, string icon)
        {
            if (Items.TryGetValue(target, out var item) && item != null)
            {
                item.IconLeft = icon;
                // Refresh repaints the item at once so the new icon shows without waiting for
                // another invalidation.
                item.Refresh();
            }
        }

        /// <summary>
        /// Changes an item's label; for a TopMenu the width can also be recomputed.
        /// </summary>
        public void SetText(string target, string text, bool updateSize = false)
        {
            if (Items.TryGetValue(target, out var item) && item != null)
            {
                item.Text = text;

                // TopMenu: Built-in size needs to be updated manually
                if (updateSize && m_menuControl is TopMenu)
                {
                    // Width is REM_3_0 plus the measured text width plus left and right content
                    // padding; text measuring 80 px with padding 8 and 8 gives REM_3_0 + 96.
                    int w = WinUtil.REM_3_0 + TextRenderer.MeasureText(text, item.Font).Width;
                    w += item.Style.PaddingContent.Left + item.Style.PaddingContent.Right;
                    item.Width = w;
                    // Lets the TopMenu re-lay itself out around the item's new width.
                    m_menuControl.UpdateSize();
                }
            }
        }

        /// <summary>
        /// Selects the menu item for a resource; only the three resources in s_toolStripNames are
        /// accepted.
        /// </summary>
        public void Select(CM_Resource resource, bool value)
        {
            // Select "CBSConnection" instead of DeviceTree
            if( resource == CM_Resource.SystemDevices )
            {
                // When the root system config is of type CBS, SystemDevices selects the cbsConnect
                // item instead of devices. A null RootSystemConfig makes the check false and falls
                // through to devices.
                if( SystemConfigCollection.RootSystemConfig?.Type == SCDBType.CBS )
                {
                  Select( MenuItems.cbsConnect, value );
                  return;
                }
            }

            // Any resource missing from s_toolStripNames throws KeyNotFoundException here.
            Select(s_toolStripNames[resource], value);
        }

        /// <summary>
        /// Sets Selected instead of SelectedNoEvent; the handler attached in the constructor
        /// cancels only changes whose IsMouse is set.
        /// </summary>
        public void Select(string target, bool value)
        {
            if (Items.TryGetValue(target, out var item) && item != null)
            {
                item.Selected = value;
            }
        }

        /// <summary>
        /// Returns null for an unknown name, because TryGetValue leaves the out value at its
        /// default.
        /// </summary>
        public ListItem Item(string name)
        {
            Items.TryGetValue(name, out var item);
            return item;
        }

        /// <summary>
        /// Supplies the cbsConnect icon: the SVG file's text when the file exists under the device
        /// config path, otherwise a font glyph. The Icon value can therefore be either SVG markup
        /// or a glyph character.
        /// </summary>
        private static string CBSLogo()
        {
            var path = Config.GetDeviceConfigPath()
                + $"/images/remote_portal_logo.svg";

            // Only existence is checked here; a file that exists but cannot be read lets the
            // exception escape from static initialization.
            if (System.IO.File.Exists(path))
                return System.IO.File.ReadAllText(path);
            else
                return "\uE0F2";
        }

        // Einblenden der zuvor unsichtbar gemachten Toolstrip items
        public void ShowItems()
        {
            // Passed straight through to the menu control.
            m_menuControl.ShowItems();
        }

        // fixes the menus order by rearranging the itmes correctly
        // expects a sorted list of items, where the most left item is the first
        private void UpdateControlsOrder(List<string> itemsSorted)
        {
            // An empty list is common, for example when no visible item appears in its config
            // string, and returning here leaves the order unchanged.
            if (itemsSorted.Count == 0)
                return;

            ListItem item = null;
            // Collects the named items keyed by their current Index, so the smallest Index gives
            // the first slot that the reordered block will occupy.
            SortedList<int, ListItem> items = new SortedList<int, ListItem>();
            foreach (var itVis in itemsSorted)
            {
                if (Items.TryGetValue(itVis, out item) && item != null)
                {
                    items.Add(item.Index, item);
                }
            }
            // Example: info at Index 5 and logging at Index 12 with itemsSorted = [logging, info]
            // give indexStart 5; logging is then moved to 5 and info to 6.
            var indexStart = items.Keys[0];

            // we need to sort the items or the order of both lists to be the same
            foreach (var itVis in itemsSorted)
            {
                // This pass matches by the item's Name, not its dictionary key, so an item whose
                // Name differs from its key is skipped and not moved.
                var list = new List<ListItem>(items.Values.Where(d => { return d.Name == itVis; }));

                // Each item is moved within its own parent FlowLayoutPanel, which must be the
                // direct Parent of the item.
                if (list.Count > 0)
                {
                    (list[0].Parent as FlowLayoutPanel).Controls.SetChildIndex(list[0], indexStart++);
                }
            }
        }

        /// <summary>
        /// False for an unknown key as well as for an item that is not selected.
        /// </summary>
        public bool IsSelected(string target)
        {
            return Items.TryGetValue(target, out var item) && item != null && item.Selected;
        }

        /// <summary>
        /// Adds a Click handler for the key; calling it again for the same key adds another
        /// handler, and each one runs on every click.
        /// </summary>
        public void EventHandler(string target, EventHandler eh)
        {
            if (Items.TryGetValue(target, out var item) && item != null)
                item.Click += eh;
        }

        /// <summary>
        /// Subscribes to MouseDown instead of Click, so the handler gets the mouse button and
        /// position; unknown keys are ignored.
        /// </summary>
        public void MouseEventHandler(string target, MouseEventHandler eh)
        {
            if (Items.TryGetValue(target, out var item) && item != null)
                item.MouseDown += eh;
        }
    }
}// namespace Britetec.VidosLite.ConfigManager
