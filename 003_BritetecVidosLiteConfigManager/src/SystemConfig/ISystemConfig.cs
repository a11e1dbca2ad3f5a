using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    /// <summary>
    /// A system database ("My Devices"): the local file, a server database over RCP+ or the CBS
    /// remote database. It holds the devices, device groups, pools and storages of the system.
    /// </summary>
    public interface ISystemConfig : IDisposable
    {
        event SystemConfig.SCDBChangedEvent scDBChanged;

        /// <summary>
        /// The database's identifier: the URL ID of the server device, or the file name.
        /// </summary>
        string ID { get; }
        uint RuntimeID { get; }
        SCDBType Type { get; }
        IDevice Device { get; }
        string Name { get; }
        string User { get; }

        bool IsRootConfig { get; }
        bool IsDBOpen { get; }
        bool IsDBInitialized { get; }
        bool ReadOnly { get; }
        SCDBConnectionStatus ConnectionStatus { get; }
        ReaderWriterLockSlim SafetyLock { get; }

        bool IsStorageManagerFamily { get; }
        bool IsBackupServer { get; }
        int ManagedRecordingInstance { get; }
        bool SupportPools { get; }
        bool SupportDeviceGroups { get; }
        VrmLicenseInformation VrmLicenseInformation { get; }
        List<string> ChildServers { get; }

        SCDeviceCollection SCDeviceCollection { get; }
        SCDeviceGroupCollection SCDeviceGroupCollection { get; }
        SCPoolsCollection SCPoolCollection { get; }
        SCStorageCollection SCStorageCollection { get; }

        void Connect();
        Task<Config.DbStatus> ConnectAsync();
        void Disconnect();
        void Disconnect(bool silent);
        void Flush(bool force = false);
        void FetchConfig(bool checkChildServer = false);

        string GetValue(string path, string defVal);
        string GetValue(string path, ref bool ok);
        bool SetValue(string path, string val);
        bool SetValue(string path, string val, object oTag);
        bool SetEscapedValue(string path, string val);
        bool RemoveValue(string path);
        bool RemoveValue(string path, object oTag);
        ISystemData GetConfigFileRef();

        SCDevice GetDeviceByUrlID(string urlID);
        SCDevice GetDeviceByMAC(string mac);
        bool ContainsChildSystemConfig(string id);
        string GetRemoteID(IEnumerable<IDevice> devices);
        void ReadLicenseInformation();
    }
}
