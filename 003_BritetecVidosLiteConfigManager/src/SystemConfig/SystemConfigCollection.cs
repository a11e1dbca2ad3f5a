using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    /// <summary>
    /// The system databases of the program: the root database ("My Devices": the local file, a
    /// server or CBS) and the server databases of the storage managers it holds. It forwards
    /// their change and connection events.
    /// </summary>
    public class SystemConfigCollection
    {
        public delegate void DBChangedAggregatedEvent(Dictionary<string, Dictionary<SCNodeType, bool>> collections);

        public static event SystemConfig.SCDBChangedEvent scDBChanged;
        public static event SystemConfig.ConnectionStateChangedEvent connectionStateChanged;
        public static event DBChangedAggregatedEvent dbChangedAggregated;

        private static readonly object s_sync = new object();
        private static ISystemConfig s_rootSystemConfig;
        private static Dictionary<string, ISystemConfig> s_systemConfigs = new Dictionary<string, ISystemConfig>();
        private static bool s_suspendDbChangedEvent;
        private static readonly List<string> s_modifiedWhileSuspended = new List<string>();

        /// <summary>
        /// Device GUIDs that must not be used as device IDs.
        /// </summary>
        public static readonly List<string> InvalidGUIDs = new List<string> { Guid.Empty.ToString() };

        public static ISystemConfig RootSystemConfig => s_rootSystemConfig;

        public static bool IsRootSystemConfigTypeServer => s_rootSystemConfig != null && s_rootSystemConfig.Type == SCDBType.Server;

        /// <summary>
        /// Every database by its ID, the root included. A copy: changes go through Add and Remove.
        /// </summary>
        public static Dictionary<string, ISystemConfig> SystemDataServerDictionary
        {
            get
            {
                lock (s_sync)
                    return new Dictionary<string, ISystemConfig>(s_systemConfigs);
            }
        }

        #region Registry

        public static ISystemConfig Get(string id)
        {
            if (id == null)
                return null;

            lock (s_sync)
            {
                s_systemConfigs.TryGetValue(id, out var systemConfig);
                return systemConfig;
            }
        }

        /// <summary>
        /// The database with the runtime ID (a tree node's group ID).
        /// </summary>
        public static ISystemConfig Get(uint runtimeID)
        {
            return SystemDataServerDictionary.Values.FirstOrDefault(sc => sc.RuntimeID == runtimeID);
        }

        public static ISystemConfig GetByURL(IUrl url)
        {
            return url == null ? null : Get(url.ID);
        }

        public static void Add(ISystemConfig systemConfig)
        {
            lock (s_sync)
                s_systemConfigs[systemConfig.ID] = systemConfig;
        }

        public static void Remove(ISystemConfig systemConfig, bool dispose)
        {
            if (systemConfig == null)
                return;

            lock (s_sync)
            {
                if (s_systemConfigs.TryGetValue(systemConfig.ID, out var registered) && registered == systemConfig)
                    s_systemConfigs.Remove(systemConfig.ID);
                s_rootSystemConfig?.ChildServers.Remove(systemConfig.ID);
            }

            if (dispose)
                systemConfig.Dispose();
        }

        /// <summary>
        /// Makes systemConfig the root database and connects it; the former root and its child
        /// servers are closed.
        /// </summary>
        public static void ReplaceRootServerAndConnect(ISystemConfig systemConfig, bool shownInTree)
        {
            List<ISystemConfig> closed;
            lock (s_sync)
            {
                closed = s_systemConfigs.Values.Where(sc => sc != systemConfig).ToList();
                s_systemConfigs = new Dictionary<string, ISystemConfig>();
                s_rootSystemConfig = systemConfig;
                if (systemConfig != null)
                    s_systemConfigs[systemConfig.ID] = systemConfig;
            }

            foreach (var systemConfig2 in closed)
                systemConfig2.Dispose();

            systemConfig?.Connect();
        }

        /// <summary>
        /// Makes the local file database (Config.SCPath) the root database again.
        /// </summary>
        public static void ReplaceRootServerAndConnect(bool shownInTree)
        {
            ReplaceRootServerAndConnect(new SystemConfig(Config.SCPath), shownInTree);
        }

        public static void ReconnectRootServer()
        {
            var root = s_rootSystemConfig;
            if (root == null)
                return;

            root.Disconnect();
            root.Connect();
        }

        /// <summary>
        /// Connects the child server databases that are not open.
        /// </summary>
        public static void ReconnectChildServer()
        {
            foreach (var systemConfig in SystemDataServerDictionary.Values)
            {
                if (systemConfig != s_rootSystemConfig && !systemConfig.IsDBOpen)
                    systemConfig.ConnectAsync();
            }
        }

        /// <summary>
        /// The server database of a storage manager device of the root database, created on first
        /// use.
        /// </summary>
        public static ISystemConfig GetCreateConfigServer(IDevice device)
        {
            if (device == null)
                return null;

            lock (s_sync)
            {
                if (s_systemConfigs.TryGetValue(device.URL.ID, out var systemConfig))
                    return systemConfig;

                systemConfig = new SystemConfigServer(device, false);
                s_systemConfigs[systemConfig.ID] = systemConfig;
                if (s_rootSystemConfig != null && !s_rootSystemConfig.ChildServers.Contains(systemConfig.ID))
                    s_rootSystemConfig.ChildServers.Add(systemConfig.ID);
                return systemConfig;
            }
        }

        #endregion

        #region Device lookups

        public static List<GenericContainer2<ISystemConfig, SCDevice>> GetSystemConfigAndSCDevice(string urlID, SCDBType[] types = null)
        {
            var result = new List<GenericContainer2<ISystemConfig, SCDevice>>();
            foreach (var systemConfig in SystemDataServerDictionary.Values)
            {
                if (types != null && !types.Contains(systemConfig.Type))
                    continue;

                foreach (var scDevice in systemConfig.SCDeviceCollection.GetDevicesByUrlID(urlID))
                    result.Add(new GenericContainer2<ISystemConfig, SCDevice>(systemConfig, scDevice));
            }
            return result;
        }

        public static Dictionary<ISystemConfig, List<SCDevice>> GetSystemConfigAndSCDeviceDict(string urlID)
        {
            var result = new Dictionary<ISystemConfig, List<SCDevice>>();
            foreach (var systemConfig in SystemDataServerDictionary.Values)
            {
                var scDevices = systemConfig.SCDeviceCollection.GetDevicesByUrlID(urlID);
                if (scDevices.Count > 0)
                    result[systemConfig] = scDevices;
            }
            return result;
        }

        public static List<ISystemConfig> GetSystemConfigListBySCDeviceUrlID(string urlID)
        {
            return GetSystemConfigAndSCDeviceDict(urlID).Keys.ToList();
        }

        /// <summary>
        /// The database holding the device, the root first.
        /// </summary>
        public static ISystemConfig GetSystemConfigBySCDeviceUrlID(string urlID)
        {
            var root = s_rootSystemConfig;
            if (root != null && root.GetDeviceByUrlID(urlID) != null)
                return root;

            return SystemDataServerDictionary.Values.FirstOrDefault(sc => sc.GetDeviceByUrlID(urlID) != null);
        }

        public static SCDevice GetSCDevice(string urlID)
        {
            return GetSystemConfigBySCDeviceUrlID(urlID)?.GetDeviceByUrlID(urlID);
        }

        /// <summary>
        /// The URL ID of the root database's device with the database ID dbId.
        /// </summary>
        public static string GetUrlIdFromDbId(string dbId)
        {
            var scDevice = s_rootSystemConfig?.SCDeviceCollection[dbId];
            return scDevice != null ? scDevice.URL.ID : dbId;
        }

        public static bool DeviceIncludedInServerConfig(IEnumerable<IDevice> devices)
        {
            return devices.Any(device => SystemDataServerDictionary.Values.Any(sc => sc.Type == SCDBType.Server && sc.GetDeviceByUrlID(device.URL.ID) != null));
        }

        /// <summary>
        /// True when every open database already holds the device.
        /// </summary>
        public static bool DeviceIncludedInAllConfigs(IDevice device)
        {
            var open = SystemDataServerDictionary.Values.Where(sc => sc.IsDBOpen).ToList();
            return open.Count > 0 && open.All(sc => sc.GetDeviceByUrlID(device.URL.ID) != null);
        }

        /// <summary>
        /// True when the selected devices (and the parents of a file selection) are the
        /// database's own device or held by it.
        /// </summary>
        public static bool AllDevicesInDatabase(IIoTarget targets, IIoTarget parents, ISystemConfig systemConfig)
        {
            var devices = new List<IDevice>();
            if (targets?.Devices != null)
                devices.AddRange(targets.Devices);
            if (parents?.Devices != null)
                devices.AddRange(parents.Devices);

            return devices.All(device => (systemConfig.Device != null && systemConfig.Device.URL.ID == device.URL.ID)
                || systemConfig.GetDeviceByUrlID(device.URL.ID) != null);
        }

        /// <summary>
        /// A new device GUID that no device of the database uses as its ID.
        /// </summary>
        public static string CreateDeviceGuid(ISystemConfig systemConfig)
        {
            string guid;
            do
            {
                guid = Guid.NewGuid().ToString();
            }
            while (InvalidGUIDs.Contains(guid) || (systemConfig != null && systemConfig.SCDeviceCollection[guid] != null));
            return guid;
        }

        public static string GetCreateDeviceGuid(IDevice device, ISystemConfig systemConfig)
        {
            return CreateDeviceGuid(systemConfig);
        }

        /// <summary>
        /// Checks the devices against the open databases. True when the root database is not open
        /// yet, so the check has to be repeated later.
        /// </summary>
        public static bool CheckDatabase(List<IDevice> devices)
        {
            var root = s_rootSystemConfig;
            if (root == null || !root.IsDBOpen)
                return true;

            foreach (var systemConfig in SystemDataServerDictionary.Values)
            {
                if (systemConfig.IsDBOpen && systemConfig is SystemConfig sc)
                    sc.CheckDatabase(devices);
            }
            return false;
        }

        #endregion

        #region Events

        internal static void OnSCDBChanged(string srvID, SCDBChangedEventArgs e)
        {
            scDBChanged?.Invoke(srvID, e);

            if (s_suspendDbChangedEvent && (e.Action == SCDBChangedEventArgs.ActionEn.Changed || e.Action == SCDBChangedEventArgs.ActionEn.ChangedByExternal))
            {
                lock (s_modifiedWhileSuspended)
                {
                    if (s_modifiedWhileSuspended.Contains(srvID))
                        return;
                    s_modifiedWhileSuspended.Add(srvID);
                }
                scDBChanged?.Invoke(srvID, new SCDBChangedEventArgs(SCDBChangedEventArgs.ActionEn.MODIFIED, e.Xpath));
            }
        }

        internal static void OnConnectionStateChanged(string srvID, SCConnectEventArgs e)
        {
            connectionStateChanged?.Invoke(srvID, e);
        }

        /// <summary>
        /// While suspended, changes raise MODIFIED once per database and no aggregated change; the
        /// caller sends OnDBCollectiveChanged afterwards.
        /// </summary>
        public static void SuspendDbChangedEvent(bool suspend)
        {
            s_suspendDbChangedEvent = suspend;
            lock (s_modifiedWhileSuspended)
                s_modifiedWhileSuspended.Clear();
        }

        /// <summary>
        /// Every collection of the listed databases changed.
        /// </summary>
        public static void OnDBCollectiveChanged(List<string> ids)
        {
            var collections = new Dictionary<string, Dictionary<SCNodeType, bool>>();
            foreach (var id in ids)
            {
                collections[id] = new Dictionary<SCNodeType, bool>
                {
                    { SCNodeType.devices, true }, { SCNodeType.deviceGroups, true }, { SCNodeType.pools, true }, { SCNodeType.storage, true }
                };
            }
            SendDBChangedAggregated(collections);
        }

        public static void OnDBCollectiveChanged(string id, Dictionary<SCNodeType, bool> changed)
        {
            SendDBChangedAggregated(new Dictionary<string, Dictionary<SCNodeType, bool>> { { id, changed } });
        }

        private static void SendDBChangedAggregated(Dictionary<string, Dictionary<SCNodeType, bool>> collections)
        {
            if (s_suspendDbChangedEvent || collections.Count == 0)
                return;

            dbChangedAggregated?.Invoke(collections);
        }

        #endregion
    }
}
