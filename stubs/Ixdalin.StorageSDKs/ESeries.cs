// Stand-in for the E-Series storage SDK (namespace Ixdalin.StorageSDKs.ESeries): the program's calls run, no storage array answers.
using System;
using System.Collections.Generic;

namespace Ixdalin.StorageSDKs.ESeries
{
    public enum RaidState
    {
        Undefined = -3,
        Unsupported = -2,
        RaidAll = -1,
        Raid0 = 0,
        Raid1 = 1,
        Raid3 = 3,
        Raid5 = 5,
        Raid6 = 6,
        RaidDiskPool = 7
    }

    public delegate void OutputCallbackHandler(string line);
    public delegate void ProgressCallbackHandler(int wStep, int status);
    public delegate void StepProgressCallbackHandler(int wStep, int percentage);
    public delegate void NetworkScanDelegate(DiscoveredStorage storage);

    public class SetupSettings
    {
        public SetupSettings(int raidLevel, uint volumeSizeMB, uint hotSpareCount)
        {
            RaidLevel = raidLevel;
            VolumeSizeMB = volumeSizeMB;
            HotSpareCount = hotSpareCount;
        }

        public int RaidLevel { get; }
        public uint VolumeSizeMB { get; }
        public uint HotSpareCount { get; }
    }

    public class SetupCallbacks
    {
        public OutputCallbackHandler outputhandler;
        public ProgressCallbackHandler progresshandler;
        public StepProgressCallbackHandler stepprogresshandler;
    }

    public class DiscoveredStorage
    {
        public string ip;
        public string ipv6;
        public string serialNumber;
        public string nvsramVersion;
        public string userlabel;
    }

    public class ManagementInterface
    {
        public int channel;
        public int linkStatus;
        public string interfaceName;
        public string alias;
        public string ip;
        public string subnetMask;
        public string gatewayip;
        public bool ipv4Enabled;
        public bool ipv6Enabled;
        public string ipv6LocalAddress;
    }

    public class ISCSIInterface
    {
        public int channel;
        public int linkStatus;
        public int currentInterfaceSpeed;
        public int maximumInterfaceSpeed;
        public int[] supportedInterfaceSpeeds;
        public string ip;
        public string subnetMask;
        public string gatewayip;
        public bool autoConfigSupport;
        public bool ipv4Enabled;
        public bool ipv6Enabled;
        public bool isBackupPort;
    }

    public class PortResult
    {
        public int controllerSlot;
        public List<ManagementInterface> mgmtPort = new List<ManagementInterface>();
        public List<ISCSIInterface> iscsiPort = new List<ISCSIInterface>();
    }

    public class SimulatedStorage
    {
        public uint m_resultingCapacityMB;
        public uint m_resultingNrLuns;
    }

    public class ESeriesIscsiStorageSystem
    {
        public uint m_freeCapacityMB;
        public uint m_usedCapacityMB;
        public string m_name = "";
        public string m_serialNumber = "";
        public string m_fwVersion = "";
        public string m_nvsramVersion = "";
        public List<string> m_serialNrs = new List<string>();
        public uint m_nrLuns;
        public Dictionary<uint, uint> m_nrAvailableDrives = new Dictionary<uint, uint>();
        public Dictionary<uint, uint> m_nrHotSpares = new Dictionary<uint, uint>();
        public uint m_maxHotSpares;
        public RaidState m_raidState = RaidState.Undefined;
        public bool m_isConfigurable;

        /// <summary>Without an array there is nothing to simulate on.</summary>
        public bool simulateSetup(SetupSettings settings, out SimulatedStorage result)
        {
            result = null;
            return false;
        }
    }

    /// <summary>
    /// Finds E-Series arrays on the network. The stand-in speaks no discovery protocol, so a scan
    /// finds nothing and ResponseReceived is never raised.
    /// </summary>
    public class ESeriesDiscoverer : IDisposable
    {
        public event NetworkScanDelegate ResponseReceived;

        public void scanNetwork(byte retries)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A connection to one E-Series array. No array can be reached through the stand-in: connect
    /// fails with an error text from getLastError, and every later call reports failure.
    /// </summary>
    public class ESeriesDevice : IDisposable
    {
        private const string NotReachable = "The storage system cannot be reached (no E-Series storage SDK in this build).";
        private string m_ip = "";
        private string m_password = "";
        private string m_lastError = "";

        public bool connect(string ip, string passwd)
        {
            m_ip = ip;
            m_password = passwd;
            m_lastError = NotReachable;
            return false;
        }

        public void disconnect()
        {
        }

        public string getLastError() => m_lastError;
        public string getIp() => m_ip;
        public string getPassword() => m_password;
        public string getConnectedSlot() => "";

        public bool getSubmodelId(out int submodelId)
        {
            submodelId = 0;
            return Fail();
        }

        public List<PortResult> getPortInformation() => new List<PortResult>();

        public bool getPortInformation(out PortResult result, bool alternateController)
        {
            result = null;
            return Fail();
        }

        public bool getSystemInformation(out ESeriesIscsiStorageSystem storage)
        {
            storage = null;
            return Fail();
        }

        public bool getVolumesOfController(bool alternateController, out List<int> luns)
        {
            luns = new List<int>();
            return Fail();
        }

        public bool setControllerGateway(string gateway, bool alternateController) => Fail();
        public bool setStorageArrayName(string name) => Fail();
        public bool setStorageArrayPassword(string curAdminPW, string newAdminPW) => Fail();
        public bool setChapPassword(string adminPW, string chapPW) => Fail();
        public bool setIscsiInterfaceProperties(int channel, string ip, string subnetmask, string gateway, int maxSpeed, bool alternateController) => Fail();
        public bool setMgmtInterfaceProperties(int channel, string ip, string subnetmask, bool alternateController) => Fail();
        public bool setToFactoryDefault() => Fail();
        public bool doSoftReset(string alternateIP) => Fail();
        public bool doSetup(SetupSettings settings, SetupCallbacks cbs, string alternateIP) => Fail();

        public bool isDualControllerStorageArray(out bool result)
        {
            result = false;
            return Fail();
        }

        public bool isChapEnabled(out bool enabled)
        {
            enabled = false;
            return Fail();
        }

        public bool supportsMultipathing(out bool result)
        {
            result = false;
            return Fail();
        }

        public void cancelSetup()
        {
        }

        public void updateCache()
        {
        }

        public void Dispose()
        {
        }

        private bool Fail()
        {
            m_lastError = NotReachable;
            return false;
        }
    }
}
