/*
 * Provides process-wide static access to two XML configuration stores, the per-user application
 * settings and the system database, and to the folder layout the applications use. Init builds the
 * folder tree under the user's application-data and documents folders. It then seeds
 * AppConfig.xml, crypto.xml and vdb.xml from an install's conf folder, so Init must run before
 * OpenConfigFile wraps each file in a SystemDataFileClient. Both clients share one recursive
 * reader/writer lock. The typed getters and setters all pass through GetValue and SetValue, which
 * consult a static defaults table and fall back quietly when a file is not open. Change
 * notifications from the clients are filtered against AllowedPaths before they are re-raised as
 * static events, and external edits to AppConfig are marshalled onto the UI thread before the
 * settings are broadcast again.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.Design.ToolStrip;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite
{
    /// <summary>
    /// Every member is static, so the state held here is shared by the whole process: opening,
    /// closing or redirecting a file affects every caller at once.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// XPath inside AppConfig that can hold a custom location for the system database. It is
        /// the same string as DBDir, so GetValue takes its default from the m_defaults entry for
        /// DBDir, whatever default a caller passes.
        /// </summary>
        public const string CustomSystemConfig = "/config/ConfigManager/SystemConfig";

        #region Delegates

        /// <summary>
        /// Signatures of the static events below. Where this class raises dbOpened, dbClosed or
        /// dbErrorOpen itself, it passes null for the ip argument.
        /// </summary>
        public delegate void DBChangedByExternalEvent(ConfigFile cf);
        public delegate void DBChangedEvent(ConfigFile cf, string xpath);
        public delegate void DBChangeReplyEvent(ConfigFile cf, string xpath, bool success);
        public delegate void DBChangeReplyOEvent(ConfigFile cf, string xpath, bool success, object oTag);
        public delegate void DBClosedEvent(ConfigFile cf, string ip);
        public delegate void DBConnectionLostEvent(ConfigFile cf, string message, string ip);
        public delegate void DBErrorOpenEvent(ConfigFile cf, DbStatus type, string message, string ip);
        public delegate void DBOpenedEvent(ConfigFile cf, string ip);

        #endregion

        #region Enums

        /// <summary>
        /// Selects which application's executable, working folder or log folders the lookup methods
        /// build. GetLogPath, GetDumpfilePath and GetLogRcppPath return an empty string for
        /// MonitorWall and VIDOS.
        /// </summary>
        public enum App
        {
            ArchivePlayer,
            ConfigManager,
            Viewer,
            MonitorWall,
            VIDOS
        }

        /// <summary>
        /// configuration file types.
        /// </summary>
        public enum ConfigFile
        {
            AppConfig,  // Application/user settings
            System,     // Configuration data
            ExportLimit,// External media export data volume limit
            /// <summary>
            /// Only the file-name helpers handle ExportLimit and Crypto. OpenConfigFile returns
            /// true without opening anything for them, GetValue returns the default and SetValue
            /// does nothing.
            /// </summary>
            Crypto
        }

        /// <summary>
        /// Of these values, this class passes only OpenError, and it does so from OpenConfigFile.
        /// </summary>
        public enum DbStatus
        {
            NoPrivilege,    // missing privileges
            VServer,        // open file failed since we are part of recovery job
            OpenError,      // open file failed for now
            UnknownError,   // errror will be queried from Argus
            ConnectionLost, // no longer connected
            NoAccess,       // access denied probably due missing privilege
            Closed,         // database was closed
            Opened          // database opened
        }

        /// <summary>
        /// Each member name must equal the upper-cased DriveInfo.DriveFormat text, because
        /// GetFileSystemType compares the drive format against ToString() of each member.
        /// </summary>
        public enum FileSystemTypeEnum
        {
            UNKNOWN,
            NTFS,
            FAT32,
            FAT
        }

        #endregion

        /// <summary>
        /// Open client for AppConfig.xml, or null while the file is closed. While it is null, every
        /// AppConfig getter returns its default and every setter does nothing.
        /// </summary>
        private static SystemData.SystemDataFileClient m_sdAppConfig = null;
        /// <summary>
        /// Open client for vdb.xml in the app-data conf folder, or null while closed. It follows
        /// the same null rules as the AppConfig client.
        /// </summary>
        private static SystemData.SystemDataFileClient m_sdSystemLocal = null;
        /// <summary>
        /// ConfigManager install folder, read from HKLM by ReadRegistry. An empty value makes
        /// IsInstalledConfigManager false, makes the registered-path check in Init fail, and skips
        /// that install as a vdb.xml source.
        /// </summary>
        private static string m_instPathConfigManager = "";
        private static string m_instPathMonitorWall = "";
        /// <summary>
        /// Set by Init when the application root equals the registered ConfigManager folder. Init
        /// uses it to choose where vdb.xml is seeded from and whether FileDB.xml is copied.
        /// </summary>
        private static bool m_runningFromRegisteredPath = false;
        /// <summary>
        /// Read by Init. When true, a failed or missing AppConfig.xml seed copy shows a message box
        /// and makes Init return false.
        /// </summary>
        private static bool m_abortIfSdAppConfigNotFound = true;
        /// <summary>
        /// Read by Init. When true, a vdb.xml seed failure shows a message and, if the default file
        /// also cannot be written, makes Init return false.
        /// </summary>
        private static bool m_abortIfSdSystemNotFound = true;
        /// <summary>
        /// Minimal system database that CreateDefaultVdbXml writes when no vdb.xml could be copied:
        /// a system root holding an empty devices element.
        /// </summary>
        private static string m_vdbXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?><system><devices></devices></system>";
        /// <summary>
        /// Folder name appended to the user's special folders. The folder strings below start with
        /// a backslash so they can be joined directly onto such a path. They must stay above
        /// m_defaults, because static field initializers run in textual order and m_defaults reads
        /// them.
        /// </summary>
        private static string m_homeDir = IxdalinToolStripColorTable.OemHomeDir;
        private static string m_certificates = "\\certificates";
        private static string m_bitmaps = "\\images";
        private static string m_vcasamples = "\\vca";
        private static string m_confDir = "\\conf";
        private static string m_trDir = "\\tr";
        private static string m_deviceConfigDir = "\\DeviceConfig";
        private static string m_systemConfigDir = "\\SystemConfig";
        private static string m_storageConfigDir = "\\StorageConfig";
        private static string m_logDir = "\\Log";
        private static string m_archivePlayerDir = "\\ArchivePlayer";
        private static string m_configManagerDir = "\\ConfigManager";
        private static string m_viewerDir = "\\Viewer";
        private static string m_rcppDir = "\\rcpp";
        private static string m_onvifDir = "\\onvif";
        private static string m_httpDir = "\\http";
        private static string m_discoveryDir = "\\discovery";
        private static string m_dumpDir = "\\Dump";
        private static string m_configurationRepositoryDir = "\\ConfigurationRepository";
        private static string m_snapshotsDir = "\\Snapshots";
        private static string m_recordingsDir = "\\Recordings";
        private static string m_webAppsDir = "\\WebApps";
        private static string m_exportDir = "\\Export";
        private static string m_baseLine = "\\BaseLine";
        private static string m_tmpDir = "\\tmp";
        private static string m_customViewsDir = "\\Custom views";
        private static string m_telemetryDir = "\\Telemetry";
        private static string m_firmwareFilesDir = "\\FirmwareFiles";
        /// <summary>
        /// Redirect target set by RedirectConfPath. While it is empty, GetConfPathAppData returns
        /// the app-data conf folder.
        /// </summary>
        private static string m_rConfPath = "";
        /// <summary>
        /// Repository redirect set by RedirectConfPath. While it is non-empty, it takes precedence
        /// over the AppConfig value in ConfigurationRepositoryPath.
        /// </summary>
        private static string m_rConfigurationRepositoryPath = "";
        private static string m_cryptoConfigFile = "crypto.xml";
        private static string m_appConfigFile = "AppConfig.xml";
        private static string m_exportLimitFile = "ExportLimit.xml";
        private static string m_knownHosts = "known_hosts";
        private static string m_systemConfigFile = "vdb.xml";
        private static string m_exportFileDB = "FileDB.xml";
        /// <summary>
        /// Cached version strings, filled on the first successful lookup. A failed lookup leaves
        /// them null, so the next call queries the registry and the file again.
        /// </summary>
        static private string m_vsdkVersion = null;
        static private string m_bvipVdpVersion = null;
        static private string m_mpegActiveXVersion = null;
        /// <summary>
        /// One lock object handed to both SystemDataFileClient instances, so AppConfig and the
        /// system database share it. It is created with recursion allowed.
        /// </summary>
        static private ReaderWriterLockSlim m_sync = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Set once by Init from whether an xmlbuilder folder exists under the install's
        /// DeviceConfig folder. It stays false if that check throws.
        /// </summary>
        static private bool m_xmlBuilderDirExist = false;
        /// <summary>
        /// Cache for UseCommonAppData. The read-done flag means the registry is consulted only once
        /// per process, even when that read fails.
        /// </summary>
        static private bool s_useCommonAppData = false;
        static private bool s_useCommonAppDataReadDone = false;

        /// <summary>
        /// XPaths inside AppConfig. For those that are keys of m_defaults, GetValue substitutes the
        /// table entry for whatever default the caller passes.
        /// </summary>
        private const string ConfRepositoryPath = @"/config/ConfigManager/General/ConfigurationRepositoryPath";
        private const string ConfVcaSamplesPath = @"/config/ConfigManager/General/VcaSamplesPath";
        private const string Snapshots = @"/config/directories/snapshots";
        private const string Recording = @"/config/directories/recordings";
        private const string WebApps = @"/config/directories/webapps";
        private const string ExportDB = @"/config/directories/exportdb";
        private const string DefExport = @"/config/ArchivePlayer/defaultExportPath";
        private const string DBDir = @"/config/ConfigManager/SystemConfig";
        public const string DBEncryption = @"/config/ConfigManager/Security/Database";
        public const string Password = @"/config/ConfigManager/Access/Password";
        public const string AuditPath = @"/config/ConfigManager/Logging/Audit/Enabled";
        public const string AuditFolderPath = @"/config/ConfigManager/Logging/Audit/Folder";


        /// <summary>
        /// Defaults keyed by XPath, computed once during type initialization. The common-folder
        /// registry switch is read at that moment, and a later RedirectConfPath does not change the
        /// DBDir entry. Example: with the switch off, the Snapshots entry is the user's Documents
        /// folder plus m_homeDir plus "\Snapshots".
        /// </summary>
        static private Dictionary<string, string> m_defaults = new Dictionary<string, string>()
        {
            { ConfRepositoryPath, GetPersonalPath() + m_configurationRepositoryDir },
            { Snapshots, GetPersonalPath() + m_snapshotsDir },
            { Recording, GetPersonalPath() + m_recordingsDir},
            { WebApps, GetPersonalPath() + m_webAppsDir },
            { ExportDB, GetPersonalPath() + m_exportDir},
            { DefExport, GetPersonalPath() + m_exportDir},
            { DBDir, GetConfPathAppData() + '\\' + m_systemConfigFile },
            { ConfVcaSamplesPath, GetApplicationDataDir() + m_vcasamples }
        };

        /// <summary>
        /// Optional override for the binary path. While it is null, GetBinPath returns the location
        /// of the assembly that contains this class. Setting it before Init moves the starting
        /// point of the application-root search.
        /// </summary>
        public static string BinPath = null;

        /// <summary>
        /// XPath prefixes, per file, whose change notifications may be forwarded through dbChanged.
        /// A file with no entry, or with an empty list, forwards nothing. By default only
        /// AppConfig's Password path passes, so system database changes are not forwarded unless a
        /// caller adds prefixes.
        /// </summary>
        public static Dictionary<ConfigFile, List<string>> AllowedPaths = new Dictionary<ConfigFile, List<string>>()
        {
            { ConfigFile.AppConfig, new List<string>() { Password } }
        };

        /// <summary>
        /// Looks up a user-facing message in the "Config" translation context; it is used for the
        /// message boxes shown by the file helpers.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("Config", text);
        }

        #region Events

        /// <summary>
        /// Raised by OpenConfigFile only when it creates a new client, not when the file was
        /// already open.
        /// </summary>
        public static event DBOpenedEvent dbOpened;
        public static event DBClosedEvent dbClosed;
        public static event DBErrorOpenEvent dbErrorOpen;
        /// <summary>
        /// Raised from SendDBChanged, and only for XPaths that pass the AllowedPaths prefix filter.
        /// </summary>
        public static event DBChangedEvent dbChanged;
        /// <summary>
        /// For AppConfig this is raised on the synchronizing object's thread through BeginInvoke.
        /// For the system database it is raised directly inside the client's handler, without
        /// marshalling.
        /// </summary>
        public static event DBChangedByExternalEvent dbChangedByExternal;

        /// <summary>
        /// event signaling total disconnect to AppConfig or SystemConfig
        /// </summary>
        public static event DBConnectionLostEvent dbConnectionLost
        {
            add { }
            remove { }
        }

        /// <summary>
        /// event signaling commitment of config edited by current instance in the central Config-Database
        /// </summary>
        public static event DBChangeReplyEvent dbChangeReply
        {
            add { }
            remove { }
        }

        /// <summary>
        /// event signaling commitment of config edited by current instance in the central Config-Database
        /// </summary>
        public static event DBChangeReplyOEvent dbChangeReplyO
        {
            add { }
            remove { }
        }
        #endregion

        internal static SystemData.Database DatabaseType
        {
            get
            {
                // Reads the integer stored at Settings.DbMode and casts it to the enum, giving 0
                // when the key is missing, unparsable or AppConfig is closed. The cast accepts any
                // integer, including one with no named enum member.
                return (SystemData.Database)GetInt32Value(ConfigFile.AppConfig, Settings.DbMode, 0);
            }
        }

        /// <summary>
        /// Gets SystemConfig Path from AppConfig
        /// </summary>
        public static string SCPathDefault
        {
            get
            {
                // Because CustomSystemConfig is a key of m_defaults, GetValue replaces the passed
                // default with that same entry. That entry is returned when AppConfig is closed or
                // holds an empty value.
                return GetValue(ConfigFile.AppConfig, CustomSystemConfig, m_defaults[CustomSystemConfig]);
            }
        }

        /// <summary>
        /// Gets SystemConfig Path from AppConfig
        /// </summary>
        public static string SCPath
        {
            get
            {
                // Resolves through GetConfigFileFullName, which appends vdb.xml when the custom
                // AppConfig value names a folder.
                return GetConfigFileFullName(ConfigFile.System);
            }
        }

        /// <summary>
        /// Get path to AppConfig.
        /// </summary>
        public static string AppConfigPath
        {
            get
            {
                return GetConfigFileFullName(ConfigFile.AppConfig);
            }
        }

        public static string AppConfigPathInAppRoot
        {
            get
            {
                // Install-side copy of AppConfig.xml: the application root plus
                // "\conf\AppConfig.xml". This is the file Init copies into the app-data conf
                // folder.
                return GetAppRootDirectory() + m_confDir + "\\" + m_appConfigFile;
            }
        }

        /// <summary>
        /// If ConfigManager is installed
        /// </summary>
        public static bool IsInstalledConfigManager
        {
            // Non-empty only after ReadRegistry has found a ConfigManager value, so this is false
            // before Init runs.
            get { return m_instPathConfigManager.Length > 0; }
        }

        /// <summary>
        /// If Monitor wall is installed
        /// </summary>
        public static bool IsInstalledMonitorWall
        {
            get { return m_instPathMonitorWall.Length > 0; }
        }

        public static bool IsRunningFromRegisteredPath
        {
            get { return m_runningFromRegisteredPath; }
        }

        /// <summary>
        /// Gets/sets if Init() shell return error
        /// </summary>
        public static bool AbortIfSdAppConfigNotFound
        {
            get { return m_abortIfSdAppConfigNotFound; }
            set { m_abortIfSdAppConfigNotFound = value; }
        }

        /// <summary>
        /// Gets/sets if Init() shell return error
        /// </summary>
        public static bool AbortIfSdSystemNotFound
        {
            get { return m_abortIfSdSystemNotFound; }
            set { m_abortIfSdSystemNotFound = value; }
        }

        public static bool Audit
        {
            get
            {
                // Returns false when the key is missing, when its text is not "True" or "False",
                // or when AppConfig is not open.
                return GetBoolValue(ConfigFile.AppConfig, AuditPath, false);
            }
        }

        public static string AuditFolder
        {
            get
            {
                return GetValue(ConfigFile.AppConfig, AuditFolderPath, "");
            }
        }

        public static string ConfigurationRepositoryDir
        {
            // Returns only the folder-name suffix "\ConfigurationRepository", not a full path. The
            // default full path is built from the personal folder plus this suffix.
            get { return m_configurationRepositoryDir; }
        }

        /// <summary>
        /// Gets/sets Path to ConfigurationRepository folder
        /// </summary>
        public static string ConfigurationRepositoryPath
        {
            get
            {
                // A redirect set through RedirectConfPath wins over both the AppConfig value and
                // the default.
                if (m_rConfigurationRepositoryPath.Length > 0)
                    return m_rConfigurationRepositoryPath;

                return GetValue(ConfigFile.AppConfig, ConfRepositoryPath, m_defaults[ConfRepositoryPath]);
            }
            // The setter writes AppConfig even while a redirect is active, so the getter keeps
            // returning the redirect until RedirectConfPath is called with an empty repository
            // path.
            set { SetValue(ConfigFile.AppConfig, ConfRepositoryPath, value); }
        }

        public static string VcaSamplePath
        {
            // The getter's default comes from m_defaults: the application-data folder plus "\vca".
            // The setter stores the value in AppConfig.
            get { return GetValue(ConfigFile.AppConfig, ConfVcaSamplesPath, m_defaults[ConfVcaSamplesPath]); }
            set { SetValue(ConfigFile.AppConfig, ConfVcaSamplesPath, value); }
        }

        public static string CameraTrainerPath
        {
            // Subfolder "\CT" of the VCA sample path. Init renames an old vca\sod folder under
            // application data to vca\CT, which matches this path only when the default VCA
            // location is in use.
            get { return VcaSamplePath + "\\CT"; }
        }

        /// <summary>
        /// Gets true when xmlbuilder folder exist
        /// </summary>
        public static bool XmlBuilderDirExist
        {
            get { return m_xmlBuilderDirExist; }
        }

        private static bool UseCommonAppData
        {
            get
            {
                // The registry is read once. Any exception is swallowed, and the finally block
                // marks the read as done, so a failed read is not retried and the result stays
                // false.
                if (s_useCommonAppDataReadDone == false)
                {
                    try
                    {
                        RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\Ixdalin\VIDOS");
                        if (rk != null)
                        {
                            // A missing value yields "0" (per-user folders). Any non-zero integer
                            // text, such as "1", selects the all-users folders. Non-numeric text
                            // leaves the flag false.
                            object val = rk.GetValue("CommonAppData", "0");
                            if (val != null)
                            {
                                int iRet = 0;
                                if (int.TryParse(val.ToString(), out iRet))
                                {
                                    s_useCommonAppData = (iRet != 0);
                                }
                            }
                        }
                    }
                    catch { }
                    finally
                    {
                        s_useCommonAppDataReadDone = true;
                    }
                }
                return s_useCommonAppData;
            }
        }

        /// <summary>
        /// Whether the AppConfig Datafile ("AppConfig.xml") is already loaded.
        /// </summary>
        public static bool IsAppConfigLoaded
        {
            // True between a successful OpenConfigFile(AppConfig) and the matching
            // CloseConfigFile.
            get { return m_sdAppConfig != null; }
        }

        /// <summary>
        /// Initializes Config.
        /// </summary>
        /// <returns>True if success</returns>
        public static bool Init()
        {
            // ReadRegistry must run first, because the registered-path test and the choice of
            // vdb.xml source both read m_instPathConfigManager.
            ReadRegistry();

            // check the process is running from registered path
            string appRoot = GetAppRootDirectory();
            // CompareTo returns 0 only when the two strings are equal under the current culture. A
            // registered path with a trailing backslash or different letter case therefore counts
            // as not registered.
            if (appRoot.CompareTo(m_instPathConfigManager) == 0)
                m_runningFromRegisteredPath = true;

            // Each folder is created only if it is missing. Failures are logged and the result is
            // ignored, so Init carries on even when a folder cannot be created.
            CheckCreateDir(GetApplicationDataDir(), true);
            CheckCreateDir(GetPersonalPath(), true);
            CheckCreateDir(GetConfPathAppData(), true);
            CheckCreateDir(GetLogPath(App.ArchivePlayer), true);
            CheckCreateDir(GetLogPath(App.ConfigManager), true);
            CheckCreateDir(GetLogPath(App.Viewer), true);
            CheckCreateDir(GetLogRcppPath(App.ArchivePlayer), true);
            CheckCreateDir(GetLogRcppPath(App.ConfigManager), true);
            CheckCreateDir(GetLogRcppPath(App.Viewer), true);
            CheckCreateDir(GetPersonalPath() + m_configurationRepositoryDir, true);
            CheckCreateDir(GetPersonalPath() + m_snapshotsDir, true);
            CheckCreateDir(GetPersonalPath() + m_recordingsDir, true);
            CheckCreateDir(GetPersonalPath() + m_exportDir, true);
            CheckCreateDir(GetPersonalPath() + m_baseLine, true);
            CheckCreateDir(GetPersonalPath() + m_tmpDir, true);
            CheckCreateDir(GetPersonalPath() + m_telemetryDir, true);
            CheckCreateDir(GetPersonalPath() + m_firmwareFilesDir, true);
            CheckCreateDir(GetPersonalPath() + m_customViewsDir, true);

            // Moves the old sod folder only when the CT folder does not exist yet, so existing CT
            // content is never merged or overwritten. An exception from Directory.Move propagates
            // out of Init.
            if (Directory.Exists(GetOldSODPath()) && !Directory.Exists(GetNewCameraTrainerPath()))
            {
                // rename sod to CT
                Directory.Move(GetOldSODPath(), GetNewCameraTrainerPath());
            }

            //AppConfig.xml
            bool bCopied = false;
            // AppConfig.xml is copied from the install's conf folder only when the app-data copy
            // is missing, so user edits survive later starts. With the abort flag set, a failure
            // shows a message and Init stops before touching the system database.
            bCopied = CheckCreateFile(GetConfPathAppRoot() + '\\' + m_appConfigFile, GetConfPathAppData() + '\\' + m_appConfigFile, m_abortIfSdAppConfigNotFound);
            if (!bCopied && m_abortIfSdAppConfigNotFound)
            {
                return false;
            }
            // crypto.xml is a best-effort copy with no message. The certificates folder is created
            // afterwards under application data.
            CheckCreateFile(GetAppRootDirectory() + m_confDir + '\\' + m_cryptoConfigFile, GetConfPathAppData() + '\\' + m_cryptoConfigFile, false);
            CheckCreateDir(GetCertificatesPath(), false);

            //SD-file
            bCopied = false;
            // From an unregistered location, vdb.xml is seeded from this application root's conf
            // folder. From the registered location, it is seeded from the MonitorWall install and
            // then from the ConfigManager install. In both cases CreateDefaultVdbXml is the last
            // fallback, and the abort flag stops Init only if that also fails.
            if (m_runningFromRegisteredPath == false)
            {
                bCopied = CheckCreateFile(GetConfPathAppRoot() + '\\' + m_systemConfigFile, GetConfPathAppData() + '\\' + m_systemConfigFile, m_abortIfSdSystemNotFound);
                if (!bCopied)
                {
                    bCopied = CreateDefaultVdbXml();
                }
                if (!bCopied && m_abortIfSdSystemNotFound)
                {
                    return false;
                }
            }
            else
            {
                // Tried first, when a MonitorWall install folder is known. The copy leaves an
                // existing app-data vdb.xml untouched and reports success.
                if (!bCopied && IsInstalledMonitorWall)
                    bCopied = CheckCreateFile(m_instPathMonitorWall + m_confDir + '\\' + m_systemConfigFile, GetConfPathAppData() + '\\' + m_systemConfigFile, m_abortIfSdSystemNotFound);

                // Tried next, using the ConfigManager folder that ReadRegistry found.
                if (!bCopied && IsInstalledConfigManager)
                    bCopied = CheckCreateFile(m_instPathConfigManager + m_confDir + '\\' + m_systemConfigFile, GetConfPathAppData() + '\\' + m_systemConfigFile, m_abortIfSdSystemNotFound);

                if (!bCopied)
                {
                    bCopied = CreateDefaultVdbXml();
                }
                if (!bCopied && m_abortIfSdSystemNotFound)
                {
                    return false;
                }
            }

            // FileDB.xml goes into the personal Export folder, and only when Init is not running
            // from the registered path. Failures show no message.
            if (m_runningFromRegisteredPath == false)
            {
                // FileDB.xml
                CheckCreateFile(GetConfPathAppRoot() + '\\' + m_exportFileDB, GetPersonalPath() + m_exportDir + '\\' + m_exportFileDB, false);
            }

            // A copied file keeps the source's attributes, such as read-only. Clearing them on
            // every *.xml in the conf folder lets the clients write the seeded files later.
            CheckPermissions(GetConfPathAppData(), "*.xml");

            string deviceConfigPath = GetDeviceConfigPath();
            try
            {
                // Any exception, for example an invalid path, leaves the flag false.
                m_xmlBuilderDirExist = Directory.Exists(deviceConfigPath + "\\xmlbuilder");
            }
            catch
            {
            }

            // Init does not open either file. Callers must call OpenConfigFile afterwards; until
            // then every getter returns its default.
            return true;
        }

        /// <summary>
        /// Closes the configuration files.
        /// </summary>
        public static void Shutdown()
        {
            // Closes AppConfig first and then the system database. Each raises dbClosed only if it
            // was open.
            CloseConfigFile(ConfigFile.AppConfig);
            CloseConfigFile(ConfigFile.System);
        }

        /// <summary>
        /// Close configuration file
        /// </summary>
        /// <param name="cf">Configuration file type enum.</param>
        public static void CloseConfigFile(ConfigFile cf)
        {
            if (cf == ConfigFile.AppConfig)
            {
                if (m_sdAppConfig != null)
                {
                    // The client is disconnected and its handlers removed before the field is
                    // cleared. Because dbClosed fires only inside the null check, closing twice
                    // raises it once.
                    m_sdAppConfig.Disconnect();
                    m_sdAppConfig.ExternalDatabaseChanged -= OnAppConfigChangedByExternal;
                    m_sdAppConfig.DatabaseChanged -= OnAppConfigChanged;
                    m_sdAppConfig = null;

                    if (dbClosed != null)
                        dbClosed(cf, null);
                }
            }
            else if (cf == ConfigFile.System)
            {
                if (m_sdSystemLocal != null)
                {
                    m_sdSystemLocal.Disconnect();
                    m_sdSystemLocal.DatabaseChanged -= OnDBChanged;
                    m_sdSystemLocal.ExternalDatabaseChanged -= OnSystemChangedByExternal;
                    m_sdSystemLocal = null;

                    if (dbClosed != null)
                        dbClosed(cf, null);
                }
            }
        }

        /// <summary>
        /// Open configuration file
        /// </summary>
        /// <param name="cf">Configuration file type enum.</param>
        /// <returns>True if success.</returns>
        public static bool OpenConfigFile(ConfigFile cf)
        {
            // Opening a file that is already open does nothing and returns true. ExportLimit and
            // Crypto also return true without opening anything.
            string message = "";
            try
            {
                if (cf == ConfigFile.AppConfig)
                {
                    if (m_sdAppConfig == null)
                    {
                        // The client reads AppConfig.xml from GetConfPathAppData, so a redirect
                        // set beforehand takes effect here. It receives the shared lock, and both
                        // change handlers are attached before dbOpened is raised.
                        m_sdAppConfig = new SystemData.SystemDataFileClient(Config.GetConfPathAppData() + @"\" + m_appConfigFile, m_sync, true, null);
                        m_sdAppConfig.ExternalDatabaseChanged += OnAppConfigChangedByExternal;
                        m_sdAppConfig.DatabaseChanged += OnAppConfigChanged;
                        Config.dbOpened?.Invoke(cf, null);
                    }
                }
                else if (cf == ConfigFile.System)
                {
                    if (m_sdSystemLocal == null)
                    {
                        // The client opens vdb.xml in GetConfPathAppData, not SCPath, so a custom
                        // location stored in AppConfig does not change which file is opened here.
                        m_sdSystemLocal = new SystemData.SystemDataFileClient(Config.GetConfPathAppData() + @"\" + m_systemConfigFile, m_sync, true, null);
                        m_sdSystemLocal.DatabaseChanged += OnDBChanged;
                        m_sdSystemLocal.ExternalDatabaseChanged += OnSystemChangedByExternal;
                        Config.dbOpened?.Invoke(cf, null);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // If the constructor throws, the field stays null and a later call tries again.
                // Listeners get dbErrorOpen with OpenError and the exception's message.
                message = e.Message;
            }

            Config.dbErrorOpen?.Invoke(cf, DbStatus.OpenError, message, null);
            return false;
        }

        /// <summary>
        /// Gets configuration reference.
        /// </summary>
        /// <param name="cf">Configuration file type enum.</param>
        /// <returns>SD reference.</returns>
        public static SystemData.ISystemData GetConfigFileRef(ConfigFile cf)
        {
            // Returns null for a closed file and for ExportLimit and Crypto, so callers must check
            // before use.
            if (cf == ConfigFile.AppConfig)
                return m_sdAppConfig;
            else if (cf == ConfigFile.System)
                return m_sdSystemLocal;
            return null;
        }

        /// <summary>
        /// Gets a Byte value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="defVal">Reference to result.</param>
        /// <returns>True when success.</returns>
        public static byte GetByteValue(ConfigFile cf, string path, byte defVal)
        {
            try
            {
                // The typed getters share one pattern. The default is turned into text, GetValue
                // returns the stored text or that default, and Convert parses the result with the
                // current culture; any parse or range failure returns defVal. Example: stored
                // "300" overflows a byte, so defVal is returned.
                return Convert.ToByte(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        /// <summary>
        /// Gets a Int16 value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="defVal">Reference to result.</param>
        /// <returns>True when success.</returns>
        public static short GetInt16Value(ConfigFile cf, string path, short defVal)
        {
            try
            {
                // Example: "40000" exceeds Int16's maximum of 32767, so Convert throws
                // OverflowException and defVal is returned.
                return Convert.ToInt16(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        /// <summary>
        /// Gets a Int32 value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="defVal">Reference to result.</param>
        /// <returns>True when success.</returns>
        public static int GetInt32Value(ConfigFile cf, string path, int defVal)
        {
            try
            {
                // Example: "12abc" throws FormatException, so defVal is returned. A value missing
                // from AppConfig yields defVal's own text, which parses back to defVal.
                return Convert.ToInt32(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        /// <summary>
        /// Determines and restores a dialogs rect
        /// </summary>
        /// <param name="c">Dialog reference.</param>
        public static void RestoreDialogRect(string path, Form c, Rect defaults)
        {
            // Reads the keys that SetDialogRect writes, each falling back separately to the
            // matching field of defaults. The bounds are set before maximizing, so the stored
            // normal-size rectangle is what the form returns to when it is un-maximized.
            int top = GetInt32Value(Config.ConfigFile.AppConfig, path + "/Top", defaults.Top);
            int left = GetInt32Value(Config.ConfigFile.AppConfig, path + "/Left", defaults.Left);
            int width = GetInt32Value(Config.ConfigFile.AppConfig, path + "/Width", defaults.Width);
            int height = GetInt32Value(Config.ConfigFile.AppConfig, path + "/Height", defaults.Height);
            bool bMax = GetBoolValue(Config.ConfigFile.AppConfig, path + "/Max", false);
            c.SetBounds(left, top, width, height);
            if (bMax)
                c.WindowState = FormWindowState.Maximized;
        }

        /// <summary>
        /// Determines and restores a dialogs location
        /// </summary>
        /// <param name="c">Dialog reference.</param>
        public static void RestoreDialogLocation(string path, Form c, int defX = 200, int defY = 200)
        {
            int top = GetInt32Value(Config.ConfigFile.AppConfig, path + "/Top", defY);
            // Only negative values are replaced, each coordinate on its own. Example: Top = -5
            // with Left = 300 gives (300, defY). The form's size is not touched.
            if (top < 0)
                top = defY; // upside down? something wrong, use defaults
            int left = GetInt32Value(Config.ConfigFile.AppConfig, path + "/Left", defX);
            if (left < 0)
                left = defX; // upside down? something wrong, use defaults
            c.Location = new Point(left, top);
        }

        /// <summary>
        /// Gets a Int64 value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="defVal">Reference to result.</param>
        /// <returns>True when success.</returns>
        public static long GetInt64Value(ConfigFile cf, string path, long defVal)
        {
            try
            {
                // Uses the same pattern as the other getters; text beyond the Int64 range returns
                // defVal.
                return Convert.ToInt64(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        /// <summary>
        /// Gets a SByte value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="defVal">Reference to result.</param>
        /// <returns>True when success.</returns>
        public static sbyte GetSByteValue(ConfigFile cf, string path, sbyte defVal)
        {
            try
            {
                return Convert.ToSByte(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        /// <summary>
        /// Gets a UInt16 value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="defVal">Reference to result.</param>
        /// <returns>True when success.</returns>
        public static ushort GetUInt16Value(ConfigFile cf, string path, ushort defVal)
        {
            try
            {
                // Negative text such as "-1" throws OverflowException for the unsigned types, so
                // defVal is returned. The same holds for the UInt32 and UInt64 getters.
                return Convert.ToUInt16(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        /// <summary>
        /// Gets a UInt32 value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="defVal">Reference to result.</param>
        /// <returns>True when success.</returns>
        public static uint GetUInt32Value(ConfigFile cf, string path, uint defVal)
        {
            try
            {
                return Convert.ToUInt32(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        /// <summary>
        /// Gets a UInt64 value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="defVal">Reference to result.</param>
        /// <returns>True when success.</returns>
        public static ulong GetUInt64Value(ConfigFile cf, string path, ulong defVal)
        {
            try
            {
                return Convert.ToUInt64(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        public static decimal GetDecimalValue(ConfigFile cf, string path, decimal defVal)
        {
            try
            {
                // Parsed with the current culture, like the other getters, and NumberStyles.Any.
                return GuardedConvert.ToDecimal(GetValue(cf, path, defVal.ToString()), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture.NumberFormat);
            }
            catch
            {
                return defVal;
            }
        }

        /// <summary>
        /// Gets a Bool value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="defVal">Reference to result.</param>
        /// <returns>True when success.</returns>
        public static bool GetBoolValue(ConfigFile cf, string path, bool defVal)
        {
            try
            {
                // Convert.ToBoolean on text accepts only "True" or "False", ignoring case and
                // surrounding white space. Text such as "1" or "yes" returns defVal. SetBoolValue
                // stores "True" or "False", which reads back correctly.
                return Convert.ToBoolean(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        /// <summary>
        /// Gets a Char value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="defVal">Reference to result.</param>
        /// <returns>True when success.</returns>
        public static char GetCharValue(ConfigFile cf, string path, char defVal)
        {
            try
            {
                // Convert.ToChar on a string requires exactly one character. An empty stored value
                // or "ab" returns defVal.
                return Convert.ToChar(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        /// <summary>
        /// Gets a Single value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="defVal">Reference to result.</param>
        /// <returns>True when success.</returns>
        public static float GetSingleValue(ConfigFile cf, string path, float defVal)
        {
            try
            {
                // Parsing uses the current culture, like the setters' ToString. Example: text
                // written as "1,5" under a comma-decimal culture reads as 15 under en-US, where
                // the comma is a group separator.
                return Convert.ToSingle(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        /// <summary>
        /// Gets a Double value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="defVal">Reference to result.</param>
        /// <returns>True when success.</returns>
        public static double GetDoubleValue(ConfigFile cf, string path, double defVal)
        {
            try
            {
                return Convert.ToDouble(GetValue(cf, path, defVal.ToString()));
            }
            catch
            {
                return defVal;
            }
        }

        /// <summary>
        /// Gets a String value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="defVal">Reference to result.</param>
        /// <returns>True when success.</returns>
        public static string GetValue(ConfigFile cf, string path, string defVal)
        {
            // The central reader behind every typed getter. inSync is set by the client's
            // GetElement; when it comes back false, the stored text is ignored and the default is
            // returned.
            bool inSync = true;
            bool overrule = false;
            // When the path has an m_defaults entry, the caller's default is replaced and overrule
            // is set. For AppConfig, an empty stored value then also yields the table default.
            if (m_defaults.ContainsKey(path))
            {
                defVal = m_defaults[path];
                overrule = true;
            }
            try
            {
                switch (cf)
                {
                    case ConfigFile.AppConfig:
                        if (m_sdAppConfig == null) return defVal;
                        // Example: Snapshots stored as "" returns the default Snapshots folder
                        // because overrule is set. A path that is not in m_defaults and is stored
                        // as "" returns "".
                        var appConfigValue = m_sdAppConfig.GetElement(path, ref inSync);
                        if ((!inSync) || (string.IsNullOrEmpty(appConfigValue) && overrule))
                            appConfigValue = defVal;
                        return appConfigValue;
                    case ConfigFile.System:
                        if (m_sdSystemLocal == null) return defVal;
                        // For the system database, empty stored text is returned as it is; only an
                        // out-of-sync read falls back to the default.
                        var systemValue = m_sdSystemLocal.GetElement(path, ref inSync);
                        if (!inSync) systemValue = defVal;
                        return systemValue;
                }
            }
            catch { }
            // Reached when the client throws (the exception is swallowed) and for ExportLimit and
            // Crypto, which have no case in the switch.
            return defVal;
        }

        /// <summary>
        /// Sets a Byte value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetByteValue(ConfigFile cf, string path, byte val)
        {
            // The setters format with the current culture through ToString, matching how the
            // getters parse. A value written under one culture may therefore not read back under
            // another.
            SetValue(cf, path, val.ToString());
        }

        /// <summary>
        /// Sets a Int16 value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetInt16Value(ConfigFile cf, string path, short val)
        {
            SetValue(cf, path, val.ToString());
        }

        /// <summary>
        /// Sets a Int32 value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetInt32Value(ConfigFile cf, string path, int val)
        {
            SetValue(cf, path, val.ToString());
        }

        /// <summary>
        /// Sets path to current dialog location.
        /// </summary>
        /// <param name="c">Dialog reference.</param>
        public static void SetDialogRect(string path, Form c)
        {
            // When the form is maximized, RestoreBounds is stored so that the saved rectangle is
            // the normal size. The Max flag records the window state separately.
            Rectangle r = c.WindowState == FormWindowState.Maximized ? c.RestoreBounds : c.Bounds;
            SetInt32Value(Config.ConfigFile.AppConfig, path + "/Top", r.Top);
            SetInt32Value(Config.ConfigFile.AppConfig, path + "/Left", r.Left);
            SetInt32Value(Config.ConfigFile.AppConfig, path + "/Width", r.Width);
            SetInt32Value(Config.ConfigFile.AppConfig, path + "/Height", r.Height);
            SetBoolValue(Config.ConfigFile.AppConfig, path + "/Max", c.WindowState == FormWindowState.Maximized);
        }

        public static void SetDialogPos(string path, Control c)
        {
            // Stores only Top and Left, which RestoreDialogLocation reads back.
            SetInt32Value(Config.ConfigFile.AppConfig, path + "/Top", c.Top);
            SetInt32Value(Config.ConfigFile.AppConfig, path + "/Left", c.Left);
        }

        /// <summary>
        /// Sets a Int64 value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetInt64Value(ConfigFile cf, string path, long val)
        {
            SetValue(cf, path, val.ToString());
        }

        /// <summary>
        /// Sets a SByte value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetSByteValue(ConfigFile cf, string path, sbyte val)
        {
            SetValue(cf, path, val.ToString());
        }

        /// <summary>
        /// Sets a UInt16 value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetUInt16Value(ConfigFile cf, string path, ushort val)
        {
            SetValue(cf, path, val.ToString());
        }

        /// <summary>
        /// Sets a UInt32 value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetUInt32Value(ConfigFile cf, string path, uint val)
        {
            SetValue(cf, path, val.ToString());
        }

        /// <summary>
        /// Sets a UInt64 value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetUInt64Value(ConfigFile cf, string path, ulong val)
        {
            SetValue(cf, path, val.ToString());
        }

        /// <summary>
        /// Sets a Decimal value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetDecimalValue(ConfigFile cf, string path, decimal val)
        {
            SetValue(cf, path, val.ToString());
        }

        /// <summary>
        /// Sets a Bool value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetBoolValue(ConfigFile cf, string path, bool val)
        {
            SetValue(cf, path, val.ToString());
        }

        /// <summary>
        /// Sets a Char value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetCharValue(ConfigFile cf, string path, char val)
        {
            SetValue(cf, path, val.ToString());
        }

        /// <summary>
        /// Sets a Single value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetSingleValue(ConfigFile cf, string path, float val)
        {
            SetValue(cf, path, val.ToString());
        }

        /// <summary>
        /// Sets a Double value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetDoubleValue(ConfigFile cf, string path, double val)
        {
            SetValue(cf, path, val.ToString());
        }

        /// <summary>
        /// Sets a String value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetValue(ConfigFile cf, string path, string val)
        {
            SetValue(cf, path, val, null);
        }

        public static void SetValue(ConfigFile cf, string path, System.Security.SecureString val)
        {
            // The plain text is available only inside the callback passed to
            // SecureStringTools.Use, and it is written through the same SetValue path as ordinary
            // strings.
            SecureStringTools.Use(val, (string value) =>
            {
                SetValue(cf, path, value, null);
            });
        }


        /// <summary>
        /// Sets a String value.
        /// </summary>
        /// <param name="path">XPath to element.</param>
        /// <param name="val">Value to set.</param>
        public static void SetValue(ConfigFile cf, string path, string val, object oTag)
        {
            try
            {
                switch (cf)
                {
                    case ConfigFile.AppConfig:
                        {
                            // A write made before OpenConfigFile is dropped without an error.
                            // Exceptions from the client are only logged to the console, so
                            // callers cannot tell that a write failed.
                            if (m_sdAppConfig == null) return;
                            m_sdAppConfig.SetElement(path, val);
                        }
                        break;
                    case ConfigFile.System:
                        {
                            if (m_sdSystemLocal == null) return;
                            m_sdSystemLocal.SetElement(path, val);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Console(ex.Message);
            }
        }

        public static void RemoveNode(ConfigFile cf, string path)
        {
            // ExportLimit, Crypto and a closed file all leave sd null, so nothing is removed.
            // Client exceptions are logged and swallowed.
            var sd = cf == ConfigFile.AppConfig ? m_sdAppConfig : (cf == ConfigFile.System ? m_sdSystemLocal : null);
            try
            {
                if (sd != null) sd.RemoveElement(path);
            }
            catch (Exception ex)
            {
                Logger.Console(ex.Message);
            }
        }

        /// <summary>
        /// Gets and store installation path from registry.
        /// </summary>
        /// <returns>True when success.</returns>
        private static bool ReadRegistry()
        {
            // A missing InstalledApps key, or an exception while opening it, returns false and
            // leaves the ConfigManager path empty.
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                if (rk == null)
                    return false;
            }
            catch
            {
                return false;
            }

            string[] names = rk.GetValueNames();
            foreach (string appname in names)
            {
                // Only a value named exactly "ConfigManager" is used; other value names under the
                // key are ignored.
                if (appname.CompareTo("ConfigManager") == 0)
                    m_instPathConfigManager = rk.GetValue(appname).ToString();
            }
            return true;
        }

        /// <summary>
        /// Return roor directory under current organization dir name.
        /// </summary>
        /// <returns>Directory path.</returns>
        public static string GetAppRootDirectory()
        {
            // The three forms reduce to "\conf" and "conf". DirectoryInfo.Name never contains a
            // backslash, so only "conf" can match.
            string[] directoryLevels = { m_confDir, m_confDir.TrimStart('/'), m_confDir.TrimStart('\\') };
            var di = new DirectoryInfo(GetBinDirectory());
            // Walks upward from the binary's folder, including that folder itself, and returns the
            // first folder that has a conf subfolder. Example: a binary at D:\App\bin\x.exe has no
            // conf under D:\App\bin, but D:\App does, so the result is D:\App.
            do
            {
                // Exceptions from Directory.GetDirectories, such as access denied on an ancestor
                // folder, propagate to the caller.
                var subDirs = Directory.GetDirectories(di.FullName);
                foreach (string subDir in subDirs)
                {
                    var subDirectory = new DirectoryInfo(subDir);
                    if (directoryLevels.Contains(subDirectory.Name)) return di.FullName;
                }
                di = di.Parent;
            } while (di != null);

            // fallback due to old behaviour: assume structure is like [drive]\[cme_installdir]\bin\sth.exe 
            string strExePath = Application.StartupPath;
            // Fallback: cut the startup path at the first "\bin". If it is missing or at index 0,
            // the whole path is kept. Example: "C:\Prog\bin\Release" gives "C:\Prog".
            int pos = strExePath.IndexOf("\\bin");
            if (pos <= 0)
                pos = strExePath.Length;
            return strExePath.Substring(0, pos);
        }

        /// <summary>
        /// The folder part of GetBinPath; it is the starting point of the application-root search
        /// and the parent of wwwroot.
        /// </summary>
        public static string GetBinDirectory() { return Path.GetDirectoryName(GetBinPath()); }

        /// <summary>
        /// Gets the path of the application binary
        /// </summary>
        /// <returns></returns>
        public static string GetBinPath() { return BinPath == null ? System.Reflection.Assembly.GetExecutingAssembly().Location : BinPath; }

        /// <summary>
        /// Checks for write options. Useful to check for exceptions while doing some file manipulation.
        /// </summary>
        /// <param name="path">To check.</param>
        /// <returns></returns>
        public static string WritableCheck(string path)
        {
            // Builds readable diagnostic text. A null, empty or nonexistent path returns an empty
            // string. For a file, the text reports on its folder and then on the file itself.
            var sb = new System.Text.StringBuilder();

            if (!string.IsNullOrEmpty(path))
            {
                if (Directory.Exists(path) || File.Exists(path))
                {
                    var attr = File.GetAttributes(path);
                    if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                        sb.Append("Directory is " + (IsWritable(path) ? "writable" : "unwritable"));
                    else // file was given
                    {
                        sb.Append("Directory is " + (IsWritable(Path.GetDirectoryName(path)) ? "writable" : "unwritable"));
                        sb.Append(" File is " + (IsFileWritable(path) ? "writable" : "unwritable"));
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Collects the current user's SID and group SIDs and checks every explicit and inherited
        /// rule. A matching Deny with full Write rights wins over any Allow, so the result is true
        /// only when some applicable Allow exists and no applicable Deny does. A missing file
        /// returns false.
        /// </summary>
        public static bool IsFileWritable(string path)
        {
            if (!File.Exists(path)) return false;

            bool allow = false;
            bool denied = false;
            var security = File.GetAccessControl(path);
            if (security != null)
            {
                var user = System.Security.Principal.WindowsIdentity.GetCurrent().User;
                var groups = System.Security.Principal.WindowsIdentity.GetCurrent().Groups;

                var rules = security.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
                if (rules != null)
                {
                    foreach (System.Security.AccessControl.AuthorizationRule rule in rules)
                    {
                        var ruleSid = rule.IdentityReference.Translate(typeof(System.Security.Principal.SecurityIdentifier)) as System.Security.Principal.SecurityIdentifier;
                        bool current = false;

                        // The == operator on SecurityIdentifier compares SID values, not
                        // references.
                        if (ruleSid == user) current = true;
                        if (!current && groups != null)
                        {
                            foreach (System.Security.Principal.SecurityIdentifier sid in groups)
                                if (sid == ruleSid) { current = true; break; }
                        }

                        if (current)
                        {
                            var fsRule = rule as System.Security.AccessControl.FileSystemAccessRule;
                            // FileSystemRights.Write combines WriteData, AppendData,
                            // WriteAttributes and WriteExtendedAttributes. A rule must contain all
                            // four to count, so a rule granting only WriteData is ignored.
                            if ((fsRule.FileSystemRights & System.Security.AccessControl.FileSystemRights.Write) == System.Security.AccessControl.FileSystemRights.Write)
                            {
                                if (fsRule.AccessControlType == System.Security.AccessControl.AccessControlType.Allow)
                                {
                                    allow = true;
                                }
                                else
                                {
                                    denied = true;
                                }
                            }
                        }
                    }
                }
            }
            return allow && !denied;
        }

        /// <summary>
        /// Uses the same ACL evaluation as IsFileWritable, applied to a folder's access rules. A
        /// missing folder returns false.
        /// </summary>
        public static bool IsWritable(string path)
        {
            if (!Directory.Exists(path)) return false;

            bool allow = false;
            bool denied = false;
            var security = Directory.GetAccessControl(path);
            if (security != null)
            {
                var user = System.Security.Principal.WindowsIdentity.GetCurrent().User;
                var groups = System.Security.Principal.WindowsIdentity.GetCurrent().Groups;

                var rules = security.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
                if (rules != null)
                {
                    foreach (System.Security.AccessControl.AuthorizationRule rule in rules)
                    {
                        var ruleSid = rule.IdentityReference.Translate(typeof(System.Security.Principal.SecurityIdentifier)) as System.Security.Principal.SecurityIdentifier;
                        bool current = false;

                        if (ruleSid == user) current = true;
                        if (!current && groups != null)
                        {
                            foreach (System.Security.Principal.SecurityIdentifier sid in groups)
                                if (sid == ruleSid) { current = true; break; }
                        }

                        if (current)
                        {
                            var fsRule = rule as System.Security.AccessControl.FileSystemAccessRule;
                            if ((fsRule.FileSystemRights & System.Security.AccessControl.FileSystemRights.Write) == System.Security.AccessControl.FileSystemRights.Write)
                            {
                                if (fsRule.AccessControlType == System.Security.AccessControl.AccessControlType.Allow)
                                {
                                    allow = true;
                                }
                                else
                                {
                                    denied = true;
                                }
                            }
                        }
                    }
                }
            }
            return allow && !denied;
        }

        /// <summary>
        /// Gets the application data path: "..\Document and Settings\All Users\Application data\ConfigManager"
        /// </summary>
        /// <returns>Path.</returns>
        public static string GetApplicationDataDir()
        {
            // Uses the user's roaming application-data folder, or the all-users program-data
            // folder when UseCommonAppData is set, and then appends m_homeDir.
            return Environment.GetFolderPath(UseCommonAppData ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.ApplicationData) + m_homeDir;
        }

        public static string GetCertificatesPath()
        {
            return GetApplicationDataDir() + m_certificates;
        }

        public static string GetBitmapCachePath()
        {
            return GetApplicationDataDir() + m_bitmaps;
        }

        public static string GetCustomViewsPath()
        {
            return GetPersonalPath() + m_customViewsDir;
        }

        /// <summary>
        /// The pre-rename sample folder under application data. Init moves it to
        /// GetNewCameraTrainerPath when that does not exist yet.
        /// </summary>
        public static string GetOldSODPath()
        {
            return GetApplicationDataDir() + "\\vca\\sod";
        }

        public static string GetNewCameraTrainerPath()
        {
            return GetApplicationDataDir() + "\\vca\\CT";
        }

        /// <summary>
        /// Gets the personal data path: "..\Documents and Settings\luser\Personal\ConfigManager"
        /// </summary>
        /// <returns>Path.</returns>
        public static string GetPersonalPath()
        {
            // Uses the user's Documents folder, or the public Documents folder when
            // UseCommonAppData is set, and appends m_homeDir. The log, export, snapshot and
            // temporary folders hang below it.
            return Environment.GetFolderPath(UseCommonAppData ? Environment.SpecialFolder.CommonDocuments : Environment.SpecialFolder.Personal) + m_homeDir;
        }

        /// <summary>
        /// Gets the configuration path: "..\Document and Settings\All Users\Application data\ConfigManager\conf"
        /// </summary>
        /// <returns>Path.</returns>
        public static string GetConfPathAppData()
        {
            // A redirect set by RedirectConfPath replaces the app-data conf folder for every path
            // built from this method, including the file names both clients open.
            if (m_rConfPath.Length > 0)
                return m_rConfPath;

            return GetApplicationDataDir() + m_confDir;
        }

        public static string GetTrPathAppData()
        {
            return GetApplicationDataDir() + m_trDir;
        }

        /// <summary>
        /// Gets the configuration path: "<Application root dir>\conf"
        /// </summary>
        /// <returns>Path.</returns>
        public static string GetConfPathAppRoot()
        {
            // Calls GetAppRootDirectory each time, so every call walks the file system again.
            return GetAppRootDirectory() + m_confDir;
        }

        public static string GetDeviceConfigPath()
        {
            return GetConfPathAppRoot() + m_deviceConfigDir;
        }

        public static string GetStorageConfigPath()
        {
            return GetConfPathAppRoot() + m_storageConfigDir;
        }

        public static string GetSystemConfigPath()
        {
            return GetConfPathAppRoot() + m_systemConfigDir;
        }

        public static string LogPath
        {
            get { return GetPersonalPath() + m_logDir; }
        }

        /// <summary>
        /// Gets the log path: "..\Documents and Settings\<luser>\Personal\ConfigManager\Log\<application name>"
        /// </summary>
        /// <param name="application">application enum.</param>
        /// <returns>Path.</returns>
        public static string GetLogPath(App application)
        {
            // Example: ConfigManager gives the personal folder plus "\Log\ConfigManager".
            // MonitorWall and VIDOS get an empty string.
            switch (application)
            {
                case App.ArchivePlayer:
                    return GetPersonalPath() + m_logDir + m_archivePlayerDir;
                case App.ConfigManager:
                    return GetPersonalPath() + m_logDir + m_configManagerDir;
                case App.Viewer:
                    return GetPersonalPath() + m_logDir + m_viewerDir;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Gets the dumpfile path: "..\Documents and Settings\<luser>\Personal\ConfigManager\Log\<application name>\Dump"
        /// </summary>
        /// <param name="application">application enum.</param>
        /// <returns>Path.</returns>
        public static string GetDumpfilePath(App application)
        {
            // The Dump subfolder of the application's log folder. It returns empty for
            // applications without a log folder, and Init does not create it.
            switch (application)
            {
                case App.ArchivePlayer:
                    return GetLogPath(application) + m_dumpDir;
                case App.ConfigManager:
                    return GetLogPath(application) + m_dumpDir;
                case App.Viewer:
                    return GetLogPath(application) + m_dumpDir;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Gets the RCPP path: "..\Documents and Settings\<luser>\Personal\ConfigManager\Log\<application name>\rcpp"
        /// </summary>
        /// <param name="application">application enum.</param>
        /// <returns>Path.</returns>
        public static string GetLogRcppPath(App application)
        {
            // The rcpp subfolder of the log folder. Init creates it for ArchivePlayer,
            // ConfigManager and Viewer.
            switch (application)
            {
                case App.ArchivePlayer:
                    return GetLogPath(application) + m_rcppDir;
                case App.ConfigManager:
                    return GetLogPath(application) + m_rcppDir;
                case App.Viewer:
                    return GetLogPath(application) + m_rcppDir;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Gets the Onvif log path.
        /// </summary>
        /// <returns>Path.</returns>
        public static string GetLogOnvifPath()
        {
            // The onvif, http and discovery log folders all sit below the ConfigManager log
            // folder, whichever application asks for them.
            return GetLogPath(App.ConfigManager) + m_onvifDir;
        }

        /// <summary>
        /// Gets the Http log path.
        /// </summary>
        /// <returns>Path.</returns>
        public static string GetLogHttpPath()
        {
            return GetLogPath(App.ConfigManager) + m_httpDir;
        }

        /// <summary>
        /// Gets the Discover log path.
        /// </summary>
        /// <returns>Path.</returns>
        public static string GetLogDiscoveryPath()
        {
            return GetLogPath(App.ConfigManager) + m_discoveryDir;
        }

        /// <summary>
        /// Gets the Snapshots path. Uses AppConfig <Config><Directories>.
        /// </summary>
        /// <returns>Path.</returns>
        public static string GetSnapshotsPath()
        {
            // Returns the AppConfig value, or the m_defaults path under the personal folder when
            // the value is empty or AppConfig is closed.
            return GetValue(ConfigFile.AppConfig, Snapshots, m_defaults[Snapshots]);
        }

        public static string GetWebRootPath()
        {
            // Creates wwwroot next to the binary the first time it is needed. Exceptions from
            // CreateDirectory propagate to the caller.
            string wwwrootPath = Path.Combine(GetBinDirectory(), "wwwroot");
            if (!Directory.Exists(wwwrootPath))
            {
                Directory.CreateDirectory(wwwrootPath);
            }
            return wwwrootPath;
        }

        public static string GetWebAppsPath()
        {
            // Creates the configured or default folder if it is missing, so callers receive an
            // existing folder or an exception.
            string webPath = GetValue(ConfigFile.AppConfig, WebApps, m_defaults[WebApps]);
            if (!Directory.Exists(webPath))
            {
                Directory.CreateDirectory(webPath);
            }
            return webPath;
        }

        /// <summary>
        /// Gets the Recordings path. Uses AppConfig <Config><Directories>.
        /// </summary>
        /// <returns>Path.</returns>
        public static string GetRecordingsPath()
        {
            // Same lookup as GetSnapshotsPath, using the Recording key and its default under the
            // personal folder.
            return GetValue(ConfigFile.AppConfig, Recording, m_defaults[Recording]);
        }

        /// <summary>
        /// Gets the ExportDatabase path. Uses AppConfig <Config><Directories>.
        /// </summary>
        /// <returns>Path.</returns>
        public static string GetExportDatabasePath()
        {
            // The ExportDB and DefExport keys both default to the personal Export folder, which is
            // where Init copies FileDB.xml.
            return GetValue(ConfigFile.AppConfig, ExportDB, m_defaults[ExportDB]);
        }

        /// <summary>
        /// Gets the default export path from AppConfig <ArchivePlayer><defaultExportPath>.
        /// </summary>
        /// <returns>Path.</returns>
        public static string GetExportPath()
        {
            return GetValue(ConfigFile.AppConfig, DefExport, m_defaults[DefExport]);
        }

        public static string GetTelemetryPath()
        {
            return GetPersonalPath() + m_telemetryDir;
        }

        public static string GetFirmwareFilesPath()
        {
            return GetPersonalPath() + m_firmwareFilesDir;
        }

        public static string GetDriverPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "\\Ixdalin\\VideoSDK5\\DevicePlugins\\BVIP\\pd_dlls";
        }

        public static string GetTmpPath()
        {
            return GetPersonalPath() + m_tmpDir;
        }

        public static string GetKnwonHostsPath()
        {
            // Follows the conf-path redirect, like the other conf-folder files.
            return GetConfPathAppData() + '\\' + m_knownHosts;
        }

        /// <summary>
        /// Gets full file name of config file.
        /// </summary>
        /// <param name="cf">Config file enum.</param>
        /// <returns>Full file name.</returns>
        public static string GetConfigFileFullName(ConfigFile cf)
        {
            if (cf == ConfigFile.AppConfig)
            {
                return GetConfPathAppData() + '\\' + m_appConfigFile;
            }
            else if (cf == ConfigFile.System)
            {
                // GetValue swaps the "" default for the DBDir entry of m_defaults, so a closed
                // AppConfig or an empty value returns that type-init path, which already ends in
                // vdb.xml. Example: the custom value "E:\Data" gives "E:\Data\vdb.xml", and
                // "E:\Data\vdb.xml" is returned unchanged.
                string sysPath = GetValue(ConfigFile.AppConfig, CustomSystemConfig, "");
                if (!string.IsNullOrEmpty(sysPath))
                {
                    if (sysPath.EndsWith(m_systemConfigFile)) return sysPath;
                    return sysPath + "\\" + m_systemConfigFile;
                }
                return GetConfPathAppData() + '\\' + m_systemConfigFile;
            }
            else if (cf == ConfigFile.ExportLimit)
                return GetConfPathAppData() + @"\" + m_exportLimitFile;
            else if (cf == ConfigFile.Crypto)
                return GetConfPathAppData() + @"\" + m_cryptoConfigFile;
            // Reached only for a ConfigFile value that is not one of the four named members.
            return "";
        }

        /// <summary>
        /// Passing an empty string for either argument restores that default. Already open clients
        /// are not reopened, and m_defaults keeps its type-init paths.
        /// </summary>
        public static void RedirectConfPath(string configPath, string repositoryPath)
        {
            m_rConfPath = configPath;
            m_rConfigurationRepositoryPath = repositoryPath;
        }

        /// <summary>
        /// Rotates two copies next to the app-data file. The first call copies the file to
        /// .backup1. After the file changes, .backup1 moves to .backup2 and the file is copied to
        /// .backup1. An unchanged file is left alone and the call returns true; a missing source
        /// returns false.
        /// </summary>
        public static bool MakeBackup(ConfigFile cf)
        {
            string srcFile = "", srcBackup0 = "", srcBackup1 = "";
            if (cf == ConfigFile.AppConfig)
            {
                srcFile = GetConfPathAppData() + '\\' + m_appConfigFile;
            }
            else if (cf == ConfigFile.System)
            {
                srcFile = GetConfPathAppData() + '\\' + m_systemConfigFile;
            }
            else
            {
                return false;
            }
            srcBackup0 = srcFile + ".backup1";
            srcBackup1 = srcFile + ".backup2";

            FileInfo fi = new FileInfo(srcFile);
            if (!fi.Exists) return false;

            // make a backup only when the file has changed since the last backup
            FileInfo fi0 = new FileInfo(srcBackup0);
            FileInfo fi1 = new FileInfo(srcBackup1);
            bool createBackup = false;
            if (!fi0.Exists)
            {
                createBackup = true;
            }
            else if (fi.LastWriteTime != fi0.LastWriteTime)
            {
                createBackup = true;
            }

            if (createBackup)
            {
                try
                {
                    // .backup1 is moved to .backup2 before it is overwritten, so the previous
                    // backup survives one more generation. A copy error shows a message box and
                    // returns false.
                    if (fi0.Exists) File.Copy(srcBackup0, srcBackup1, true);
                    File.Copy(srcFile, srcBackup0, true);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies the given file over the live app-data file; srcBackup is the destination,
        /// whatever its name says. A missing file or an ExportLimit or Crypto type returns false,
        /// and a copy error shows a message box.
        /// </summary>
        public static bool RestoreBackup(ConfigFile cf, string file)
        {
            string srcBackup = "";
            if (cf == ConfigFile.AppConfig)
            {
                srcBackup = GetConfPathAppData() + '\\' + m_appConfigFile;
            }
            else if (cf == ConfigFile.System)
            {
                srcBackup = GetConfPathAppData() + '\\' + m_systemConfigFile;
            }
            else
            {
                return false;
            }

            if (!File.Exists(file)) return false;

            try
            {
                File.Copy(file, srcBackup, true);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines if config file is open.
        /// </summary>
        /// <param name="cf">Configuration file enum.</param>
        /// <returns>True if config file is open.</returns>
        public static bool IsOpenConfigFile(ConfigFile cf)
        {
            // Reports whether a client is held for the file, as OpenConfigFile and CloseConfigFile
            // set it. ExportLimit and Crypto are never open.
            if (cf == ConfigFile.AppConfig)
            {
                if (m_sdAppConfig != null)
                    return true;
            }
            else if (cf == ConfigFile.System)
            {
                if (m_sdSystemLocal != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if config file exist.
        /// </summary>
        /// <param name="cf">Configuration file enum.</param>
        /// <returns>True if config file exist.</returns>
        public static bool ExistsConfigFile(ConfigFile cf)
        {
            // Checks only the app-data conf location, not a custom SCPath stored in AppConfig.
            if (cf == ConfigFile.AppConfig)
            {
                if (File.Exists(GetConfPathAppData() + '\\' + m_appConfigFile))
                    return true;
            }
            else if (cf == ConfigFile.System)
            {
                if (File.Exists(GetConfPathAppData() + '\\' + m_systemConfigFile))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a new minimum version of vdb.xml file
        /// </summary>
        /// <returns></returns>
        public static bool CreateDefaultVdbXml()
        {
            // Because CreateFile treats an existing file as success, an existing vdb.xml is never
            // overwritten with the minimal content.
            return CreateFile(GetConfPathAppData() + '\\' + m_systemConfigFile, m_vdbXML);
        }

        /// <summary>
        /// Creates a new file.
        /// </summary>
        /// <param name="file">Full file name.</param>
        /// <param name="fileContent">Content.</param>
        /// <returns>True when success.</returns>
        static bool CreateFile(string file, string fileContent)
        {
            // An existing file counts as success and is left unchanged. Any exception while
            // creating or writing returns false.
            if (File.Exists(file)) return true;
            try
            {
                using (StreamWriter sw = File.CreateText(file))
                {
                    sw.Write(fileContent);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if path exist. If not create.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="showMessage">True if message shell be shown.</param>
        /// <returns>True when success.</returns>
        static bool CheckCreateDir(string path, bool showMessage)
        {
            // An existing folder returns true without logging. CreateDirectory also creates any
            // missing parent folders.
            try
            {
                if (Directory.Exists(path))
                    return true;

                Logger.Console(String.Format("Create path {0}...", path));
                DirectoryInfo di = Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                Logger.Console("Creating path failed: " + e.Message);
                return false;
            }
            Logger.Console("Path succesfully created.");
            return true;
        }

        /// <summary>
        /// Checks if destinanion file exist. If not copy.
        /// </summary>
        /// <param name="srcFile">Source file.</param>
        /// <param name="destFile">Destingation file.</param>
        /// <param name="showMessage">True if message shell be shown.</param>
        /// <returns>True when success.</returns>
        static bool CheckCreateFile(string srcFile, string destFile, bool showMessage)
        {
            // An existing destination wins and is never overwritten. A missing source shows the
            // "not found" message only when showMessage is set. A copy error shows its message
            // under the same rule, and both failures return false.
            if (File.Exists(destFile))
                return true;

            if (File.Exists(srcFile))
            {
                try
                {
                    File.Copy(srcFile, destFile);
                    return true;
                }
                catch (Exception e)
                {
                    if (showMessage)
                        MessageBox.Show(e.Message, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                if (showMessage)
                    MessageBox.Show(tr("The following file was not found:") + "\n" + srcFile, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Checks if destinanion file exist. If not copy.
        /// </summary>
        /// <param name="ext">Extension such as "*.xml".</param>
        /// <param name="srcPath">Source file.</param>
        /// <param name="destPath">Destingation file.</param>
        /// <param name="overwrite">True if files can be overwritten.</param>
        /// <returns>True when success.</returns>
        static bool CheckCreateFiles(string ext, string srcPath, string destPath, bool overwrite)
        {
            // Copies each matching file that is missing at the destination. With overwrite set, it
            // replaces only destination files older than their source, clearing their attributes
            // first so a read-only target can be replaced. An error stops the loop, keeps the
            // earlier copies and returns false.
            try
            {
                DirectoryInfo di = new DirectoryInfo(srcPath);
                var files = di.GetFiles(ext);
                string name;
                foreach (FileInfo fi in files)
                {
                    name = destPath + '\\' + fi.Name;
                    FileInfo fiDest = new FileInfo(name);
                    if (fiDest.Exists == false)
                    {
                        File.Copy(fi.FullName, fiDest.FullName);
                    }
                    else if (overwrite)
                    {
                        if (fiDest.LastWriteTime.CompareTo(fi.LastWriteTime) < 0)
                        {
                            if (fiDest.Attributes != FileAttributes.Normal)
                                fiDest.Attributes = FileAttributes.Normal;
                            File.Copy(fi.FullName, fiDest.FullName, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Console("The process failed: " + e.Message);
                return false;
            }
            return true;
        }


        static void CheckPermissions(string path, string pattern)
        {
            // A missing folder returns quietly. Errors are logged to the console and do not stop
            // Init.
            if (!Directory.Exists(path)) return;
            try
            {
                DirectoryInfo di = new DirectoryInfo(path);
                var files = di.GetFiles(pattern);
                foreach (FileInfo fi in files)
                {
                    // Any attribute combination other than Normal, for example ReadOnly with
                    // Archive, is reset to Normal.
                    if (fi.Attributes != FileAttributes.Normal)
                    {
                        fi.Attributes = FileAttributes.Normal;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Console("CheckPermissions process failed: " + ex.Message);
            }
        }

        static void SendDBChanged(ConfigFile file, string xpath)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot clear it.
            var cb = dbChanged;

            if (cb == null) return;
            // A file with no list, a null list or an empty list forwards nothing.
            if (!AllowedPaths.ContainsKey(file) || AllowedPaths[file] == null || AllowedPaths[file].Count == 0) return; // default: disallow all

            // prevent path disclosure
            bool allowed = false;
            foreach (var path in AllowedPaths[file])
            {
                // Prefix match: an entry also passes every XPath that begins with its text, for
                // example a child element of the Password path.
                if (xpath.StartsWith(path))
                {
                    allowed = true;
                    break;
                }
            }

            if (!allowed) return;
            cb(file, xpath);
        }

        /// <summary>
        /// The changed value is ignored; only the file and the XPath reach the listeners.
        /// </summary>
        static void OnAppConfigChanged(string xpath, object val)
        {
            SendDBChanged(ConfigFile.AppConfig, xpath);
        }

        static void OnDBChanged(string xpath, object val)
        {
            SendDBChanged(ConfigFile.System, xpath);
        }

        static void OnAppConfigChangedByExternal(string filename)
        {
            // The notification is dropped when no synchronizing object is set.
            var ctl = DeviceManager.SynchronizingObject;
            if (ctl == null) return;

            // BeginInvoke needs a window handle. The handler waits for HandleCreated, removes
            // itself first so it runs only once, and then retries with the same file name.
            if ((ctl is Control) && !(ctl as Control).IsHandleCreated)
            {
                EventHandler eh = null;
                eh = (s, a) =>
                {
                    (ctl as Control).HandleCreated -= eh;
                    OnAppConfigChangedByExternal(filename);
                };
                (ctl as Control).HandleCreated += eh;
                return;
            }

            // BeginInvoke queues the work and returns before the listeners run.
            DeviceManager.SynchronizingObject.BeginInvoke(new Action<string>(OnAppConfigChangedByExternalSync), new object[] { filename });
        }

        static void OnAppConfigChangedByExternalSync(string filename)
        {
            // Listeners for the whole-file event run first. After that, each setting is sent again
            // with its current AppConfig value, so listeners see the externally edited values.
            dbChangedByExternal?.Invoke(ConfigFile.AppConfig);
            foreach (var item in Settings.Items)
            {
                if (item.Key.EndsWith("ExpertMode")) continue; // no message required
                if (item.Key == DBEncryption) continue; // do not trigger event for encryption changes
                var val = String.Empty;
                // A setting without a DefaultValue falls back to the empty string when AppConfig
                // has no value for it.
                if (item.Value.DefaultValue != null) val = item.Value.DefaultValue.ToString();
                Settings.SendMessage(item.Value.DatabasePath, GetValue(ConfigFile.AppConfig, item.Value.DatabasePath, val), null);
            }
        }

        static void OnSystemChangedByExternal(string filename)
        {
            dbChangedByExternal?.Invoke(ConfigFile.System);
        }

        /// <summary>
        /// Shorthand accessors fixed to AppConfig, following the same default, parse and fallback
        /// rules as the outer getters.
        /// </summary>
        public class AppConfig
        {
            const ConfigFile cf = ConfigFile.AppConfig;

            public static string Get(string path, string defVal)
            {
                return GetValue(ConfigFile.AppConfig, path, defVal);
            }

            public static bool GetBool(string path, bool defVal)
            {
                return GetBoolValue(ConfigFile.AppConfig, path, defVal);
            }

            public static Int32 GetInt32(string path, Int32 defVal)
            {
                return GetInt32Value(ConfigFile.AppConfig, path, defVal);
            }

            public static UInt32 GetUInt32(string path, UInt32 defVal)
            {
                return GetUInt32Value(ConfigFile.AppConfig, path, defVal);
            }
        }

        /// <summary>
        /// Get the major file name of the specified applications.
        /// e.g for more than on export application files, and the named 'Export.exe'.
        /// </summary>
        private static string GetExeName(string path)
        {
            // Example: "C:\A\B.exe" gives "B.exe". A path with no backslash, or one ending in a
            // backslash, is returned whole.
            int pos = path.LastIndexOf("\\");
            if (pos >= 0 && pos + 1 < path.Length)
                return path.Substring(pos + 1);
            else
                return path;
        }

        public static string GetAppWorkingDir(App application)
        {
            var path = GetAppExePath(application);
            var workingPath = "";
            // Everything before the last backslash. A path without any backslash gives an empty
            // string.
            int pos = path.LastIndexOf("\\");
            if (pos >= 0)
                workingPath = path.Substring(0, pos);
            return workingPath;
        }

        public static string GetAppExePath(App application)
        {
            string path = "";

            switch (application)
            {
                case App.ArchivePlayer:
                    {
                        // HKCU is checked first, so a per-user registration wins over a
                        // machine-wide one. If neither holds the value, the executable is assumed
                        // to sit next to the running program.
                        RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                        object registryValue = null;
                        if (rk != null)
                            registryValue = rk.GetValue("ArchivePlayerExe");
                        if (registryValue == null)
                        {
                            rk = Registry.LocalMachine.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                            if (rk != null)
                                registryValue = rk.GetValue("ArchivePlayerExe");
                        }
                        if (registryValue != null)
                            path = registryValue.ToString();
                        else
                            path = Application.StartupPath + "\\VL_ArchivePlayer.exe";
                    }
                    break;
                case App.ConfigManager:
                    {
                        RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                        object registryValue = null;
                        if (rk != null)
                            registryValue = rk.GetValue("ConfigManagerExe");
                        if (registryValue == null)
                        {
                            rk = Registry.LocalMachine.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                            if (rk != null)
                                registryValue = rk.GetValue("ConfigManagerExe");
                        }
                        if (registryValue != null)
                            path = registryValue.ToString();
                        else
                            path = GetBinPath();
                    }
                    break;
                case App.Viewer:
                    {
                        RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                        object registryValue = null;
                        if (rk != null)
                            registryValue = rk.GetValue("ViewerExe");
                        if (registryValue == null)
                        {
                            rk = Registry.LocalMachine.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                            if (rk != null)
                                registryValue = rk.GetValue("ViewerExe");
                        }
                        if (registryValue != null)
                            path = registryValue.ToString();
                        else
                            path = Application.StartupPath + "\\VL_Viewer.exe";
                    }
                    break;
                case App.MonitorWall:
                    {
                        RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                        object registryValue = null;
                        if (rk != null)
                            registryValue = rk.GetValue("MonitorWallExe");
                        if (registryValue == null)
                        {
                            rk = Registry.LocalMachine.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                            if (rk != null)
                                registryValue = rk.GetValue("MonitorWallExe");
                        }
                        if (registryValue != null)
                            path = registryValue.ToString();
                        else
                            path = Application.StartupPath + "\\VL_MonitorWall.exe";
                    }
                    break;
                case App.VIDOS:
                    {
                        RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                        object registryValue = null;
                        if (rk != null)
                            registryValue = rk.GetValue("VIDOSExe");
                        if (registryValue == null)
                        {
                            rk = Registry.LocalMachine.OpenSubKey(@"Software\Ixdalin\VIDOS\InstalledApps");
                            if (rk != null)
                                registryValue = rk.GetValue("VIDOSExe");
                        }
                        if (registryValue != null)
                            path = registryValue.ToString();
                        else
                        {
                            // Fallback: a fixed relative executable path below the parent of the
                            // application root. If the root has no backslash, path stays empty.
                            string strAppRoot = GetAppRootDirectory();
                            int pos = strAppRoot.LastIndexOf("\\");
                            if (pos >= 0)
                                path = strAppRoot.Substring(0, pos) + "\\VIDOS\\bin\\VIDOS.exe";
                        }
                    }
                    break;
            }

            return path;
        }

        /// <summary>
        /// The fixed names are used only when GetAppExePath returns an empty path. MonitorWall has
        /// no fixed name, so it would then yield an empty string.
        /// </summary>
        public static string GetAppExeName(App application)
        {
            string path = GetAppExePath(application);
            if (path.Length > 0)
                return GetExeName(path);

            switch (application)
            {
                case App.ArchivePlayer:
                    path = "VL_ArchivePlayer.exe";
                    break;
                case App.ConfigManager:
                    path = "VL_ConfigManager.exe";
                    break;
                case App.Viewer:
                    path = "VL_Viewer.exe";
                    break;
                case App.VIDOS:
                    path = "VIDOS.exe";
                    break;
            }
            return path;
        }

        public static string GetVsdkVersion()
        {
            // Only a successful lookup is cached; the zero-version results are recomputed on every
            // call.
            if (m_vsdkVersion != null) return m_vsdkVersion;

            RegistryKey rk = Registry.LocalMachine;
            object regObject;
            try
            {
                // A missing key makes OpenSubKey return null and the GetValue call throw, which
                // sends control to the catch block. GetValue(null) reads the key's default value.
                rk = rk.OpenSubKey(@"SOFTWARE\Classes\CLSID\{D12FF18F-AFC2-4E6E-9FEB-8FC4B57FFC93}\InprocServer32");
                regObject = rk.GetValue(null);
            }
            catch
            {
                // Not registered as a COM server (no Windows registry under Mono): the video SDK is then the
                // assembly the program references, whose file is checked below as the registered one would be.
                regObject = typeof(Ixdalin.VideoSDK.AxCameoLib.AxCameo).Assembly.Location;
            }

            try
            {
                // A missing file, or a path the FileInfo constructor rejects, returns the
                // zero-version string.
                System.IO.FileInfo fi = new System.IO.FileInfo(regObject.ToString());
                if (fi.Exists == false)
                {
                    return "0.00.00.00";
                }
            }
            catch
            {
                return "0.00.00.00";
            }

            FileVersionInfo fi2 = null;
            try
            {
                fi2 = FileVersionInfo.GetVersionInfo(regObject.ToString());
            }
            catch
            {
                return "0.00.00.00";
            }
            char[] Leading = new char[1] { '0' };
            // Only the leading zeros of the whole string are removed. Example: "05.60.0040" gives
            // "5.60.0040".
            m_vsdkVersion = fi2.FileVersion.TrimStart(Leading);
            return m_vsdkVersion;
        }

        public static string GetBVIPVDPVersion()
        {
            if (m_bvipVdpVersion != null) return m_bvipVdpVersion;

            RegistryKey rk = Registry.LocalMachine;
            object regObject;
            try
            {
                // Unlike GetVsdkVersion, a missing registration has no fallback and returns the
                // zero-version string.
                rk = rk.OpenSubKey(@"SOFTWARE\Classes\TypeLib\{42022D01-E49F-4376-863E-AD6ED461A335}\1.0\0\win32");
                regObject = rk.GetValue(null);
            }
            catch
            {
                return "0.00.00.00";
            }

            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(regObject.ToString());
                if (fi.Exists == false)
                {
                    return "0.00.00.00";
                }
            }
            catch
            {
                return "0.00.00.00";
            }

            FileVersionInfo fi2 = null;
            try
            {
                fi2 = FileVersionInfo.GetVersionInfo(regObject.ToString());
            }
            catch
            {
                return "0.00.00.00";
            }
            // Cached as reported, without the leading-zero trimming applied to the VSDK version.
            m_bvipVdpVersion = fi2.FileVersion;
            return m_bvipVdpVersion;
        }

        public static string GetMpegActiveXVersion()
        {
            if (m_mpegActiveXVersion != null) return m_mpegActiveXVersion;

            RegistryKey rk = Registry.LocalMachine;
            object regObject;
            try
            {
                rk = rk.OpenSubKey(@"SOFTWARE\Classes\CLSID\{27A44643-14B3-11D6-A3DC-0080C7CAA476}\InprocServer32");
                regObject = rk.GetValue(null);
            }
            catch
            {
                return "0.00.00.00";
            }

            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(regObject.ToString());
                if (fi.Exists == false)
                {
                    return "0.00.00.00";
                }
            }
            catch
            {
                return "0.00.00.00";
            }

            FileVersionInfo fi2 = null;
            try
            {
                fi2 = FileVersionInfo.GetVersionInfo(regObject.ToString());
            }
            catch
            {
                return "0.00.00.00";
            }
            // Cached as reported, without trimming. Any failure above returns the zero-version
            // string uncached.
            m_mpegActiveXVersion = fi2.FileVersion;
            return m_mpegActiveXVersion;
        }

        /// <summary>
        /// Flushes configuration to disk after a defined time.
        /// </summary>
        /// <param name="cf">Configuration file enum.</param>
        /// <param name="force">If true force writing immediately</param>
        public static void Flush(ConfigFile cf, bool force = false)
        {
            // Passes the force flag to the open client. A closed file, ExportLimit or Crypto does
            // nothing.
            if (cf == ConfigFile.AppConfig)
            {
                if (m_sdAppConfig != null)
                    m_sdAppConfig.WriteSync(force);
            }
            else if (cf == ConfigFile.System)
            {
                if (m_sdSystemLocal != null)
                    m_sdSystemLocal.WriteSync(force);
            }
        }

        /// <summary>
        /// Matches the path's first character against each drive's letter, ignoring case; path must
        /// be non-empty. A UNC path or an unknown letter gives UNKNOWN. Formats other than NTFS,
        /// FAT32 and FAT, for example exFAT, also give UNKNOWN.
        /// </summary>
        public static FileSystemTypeEnum GetFileSystemType(string path)
        {
            DriveInfo[] curDriveArray = DriveInfo.GetDrives();
            for (int i = 0; i < curDriveArray.Length; i++)
            {
                string drvLetter = curDriveArray[i].Name;
                // Example: "d:\x" matches the drive named "D:\". DriveFormat throws IOException
                // for a drive that is not ready, and that exception is not caught here.
                if (path[0].ToString().ToLower() == drvLetter[0].ToString().ToLower())
                {
                    if (curDriveArray[i].DriveFormat.ToUpper() == FileSystemTypeEnum.NTFS.ToString())
                        return FileSystemTypeEnum.NTFS;
                    else if (curDriveArray[i].DriveFormat.ToUpper() == FileSystemTypeEnum.FAT32.ToString())
                        return FileSystemTypeEnum.FAT32;
                    else if (curDriveArray[i].DriveFormat.ToUpper() == FileSystemTypeEnum.FAT.ToString())
                        return FileSystemTypeEnum.FAT;
                    else return FileSystemTypeEnum.UNKNOWN;
                }
            }
            return FileSystemTypeEnum.UNKNOWN;
        }

    }

}
