/*
 * Declares the contract for managing a storage array with one or two controllers, plus the data
 * shapes it returns and the enums for link, API, RAID and setup-step values. A caller connects
 * with an IP and password, queries or configures the array, and disconnects. Most operations
 * return a bool for success and pass their data through out parameters, and a string accessor
 * holds the last error. Methods that take alternateController pick which of the two controller
 * slots the call targets. The storage snapshot can simulate a setup before doSetup is run with the
 * same settings type.
 */
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    /// <summary>
    /// Extends IDisposable, so whoever creates an instance owns disposing it; disposing is a
    /// separate call from disconnect.
    /// </summary>
    public interface IESeriesDevice : IDisposable
    {
        /// <summary>
        /// The property cannot report a failed query, whereas isDualControllerStorageArray returns
        /// success apart from the answer in its out parameter.
        /// </summary>
        bool IsDualControllerStorageArrayC { get; }

        bool connect(string ip, string passwd);
        void disconnect();
        string getLastError();
        string getIp();
        bool getSubmodelId(out int submodelId);
        List<IPortResult> getPortInformation();
        /// <summary>
        /// Unlike the list overload, this one reports success as a bool and returns a single result
        /// for either the connected or the alternate controller.
        /// </summary>
        bool getPortInformation(out IPortResult result, bool alternateController);
        string getConnectedSlot();
        bool getSystemInformation(out IESeriesIscsiStorageSystem storage);
        bool getVolumesOfController(bool alternateController, out List<int> luns);
        string getPassword();
        bool setControllerGateway(string gateway, bool alternateController);
        bool setStorageArrayName(string name);
        bool setStorageArrayPassword(string curAdminPW, string newAdminPW);
        bool setChapPassword(string adminPW, string chapPW);
        bool setIscsiInterfaceProperties(int channel, string ip, string subnetmask, string gateway, string maxSpeed, bool alternateController);
        bool setMgmtInterfaceProperties(int channel, string ip, string subnetmask, bool alternateController);
        bool setMgmtInterfaceProperties(int channel, string ip, string subnetmask, string gateway, bool alternateController);
        bool setToFactoryDefault();
        bool isDualControllerStorageArray(out bool result);
        bool isChapEnabled(out bool enabled);
        bool supportsMultipathing(out bool result);
        bool doSoftReset(SoftResetCallback src, string alternateIP);
        bool doSetup(SetupSettings settings, SetupCallbacks cbs, string alternateIP);
        void cancelSetup();
        void updateCache();
    }

    public interface IESeriesIscsiStorageSystem
    {
        uint FreeCapacityMB { get; set; }
        uint UsedCapacityMB { get; set; }
        string Name { get; set; }
        string SerialNumber { get; set; }
        string FwVersion { get; set; }
        string NvsramVersion { get; set; }
        List<string> SerialNrs { get; set; }
        uint NrLuns { get; set; }
        Dictionary<uint, uint> NrAvailableDrives { get; set; }
        Dictionary<uint, uint> NrHotSpares { get; set; }
        uint MaxHotSpares { get; set; }
        RaidState RaidState { get; set; }
        bool IsConfigurable { get; set; }
        bool IsDualControllerSystem { get; set; }
        bool SupportsMultipathing { get; set; }
        int CurrentControllerSlot { get; set; }
        int AlternateControllerSlot { get; set; }

        /// <summary>
        /// Takes the same SetupSettings type as doSetup and yields the resulting capacity in MB and
        /// LUN count, so a caller can compare them with FreeCapacityMB and NrLuns before
        /// committing.
        /// </summary>
        bool SimulateSetup(SetupSettings settings, out ISimulatedStorage result);
    }

    public interface IISCSIInterface
    {
        /// <summary>
        /// LinkStatus is an int here; matching it to the LinkStatus enum, whose values run 0 to 4,
        /// is left to callers.
        /// </summary>
        int Channel { get; }
        int LinkStatus { get; }
        string CurrentInterfaceSpeed { get; }
        string MaximumInterfaceSpeed { get; }
        List<string> SupportedInterfaceSpeeds { get; }
        string Ip { get; }
        string SubnetMask { get; }
        string GatewayIp { get; }
        bool AutoConfigSupport { get; }
        bool Ipv4Enabled { get; }
        bool Ipv6Enabled { get; }
        bool IsBackupPort { get; }
    }

    /// <summary>
    /// Unlike IISCSIInterface, every member here is settable.
    /// </summary>
    public interface IManagementInterface
    {
        int Channel { get; set; }
        int LinkStatus { get; set; }
        string InterfaceName { get; set; }
        string Alias { get; set; }
        string Ip { get; set; }
        string SubnetMask { get; set; }
        string GatewayIp { get; set; }
        bool Ipv4Enabled { get; set; }
        bool Ipv6Enabled { get; set; }
        string Ipv6LocalAddress { get; set; }
    }

    public interface IPortResult
    {
        int ControllerSlot { get; set; }
        List<IManagementInterface> MgmtPort { get; set; }
        List<IISCSIInterface> IscsiPort { get; set; }
    }

    public interface ISimulatedStorage
    {
        uint ResultingCapacityMB { get; set; }
        uint ResultingNrLuns { get; set; }
    }

    public enum LinkStatus
    {
        None = 0,
        Up = 1,
        Down = 2,
        Failed = 3,
        Undefinded = 4
    }

    public enum NetAppAPIType
    {
        Unknown = 0,
        SYMbol = 1,
        SANtricity = 2
    }

    /// <summary>
    /// Values 0 to 6 equal RAID level numbers, but 2 and 4 have no member, so casting 2 gives an
    /// unnamed value; -2, -1 and 7 to 9 are not level numbers.
    /// </summary>
    public enum RaidState
    {
        Unsupported = -2,
        RaidAll = -1,
        Raid0 = 0,
        Raid1 = 1,
        Raid3 = 3,
        Raid5 = 5,
        Raid6 = 6,
        RaidDiskPool = 7,
        RaidUnknown = 8,
        Raid1p = 9
    }

    public enum WorkingStep
    {
        retrieveSystemInfo = 0,
        assignHotspares = 1,
        createNewVolGroups = 2,
        createNewVols = 3
    }

    public enum WorkingStepStatus
    {
        working = 0,
        finished = 1,
        pending = 2,
        error = 3
    }
}
