/*
 * Finds storage systems on the network with ESeriesDiscoverer and exposes those seen in the latest
 * scan as iSCSI NsDevice entries. Everything is static and shared, so one discoverer and one
 * storage table serve the whole process. Scan starts a thread that marks every known storage
 * offline and then sends a discovery request. Responses arrive in OnStorageDetected, which adds
 * storages keyed by serial number or marks known ones online again and merges their addresses.
 * Start and Stop only gate the timer-driven scan. Shutdown sets a flag that makes Start, Scan,
 * ScanThread and OnStorageDetected return early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Ixdalin.StoreManagerUI;
using Ixdalin.StorageSDKs.ESeries;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
  public class NetworkScanESeriesDevice
  {
    /// <summary>
    /// One table entry: the first DiscoveredStorage seen for a serial number, plus whether it
    /// answered since the last scan began.
    /// </summary>
    class Discovery
    {
      public bool Online;
      public DiscoveredStorage Storage;

      public Discovery(DiscoveredStorage d)
      { Storage = d; Online = false; }
    }

    /// <summary>
    /// Returns the same dictionary as m_storages, so locking either name uses the same monitor.
    /// </summary>
    private static Dictionary<string, Discovery> Storages
    { get { return m_storages; } }

    public static void Start()
    {
      if (m_shutdown)
        return;

      m_enabled = true;
    }

    public static void Stop()
    {
      m_enabled = false;
    }

    public static void Scan()
    {
      if (m_shutdown)
        return;

      // A scan thread that is still running is aborted before a new one starts, so only the newest
      // scan thread keeps running.
      if (m_scanThread != null && m_scanThread.ThreadState == ThreadState.Running)
      {
        m_scanThread.Abort();
      }
      m_scanThread = new Thread(ScanThread);
      m_scanThread.Start();
    }

    public static void Shutdown()
    {
      // The flag is set before anything is torn down, so callbacks and scans that arrive meanwhile
      // return immediately.
      m_shutdown = true;

      Stop();

      // We can call discovery dispose in a separate thread because it takes a bit of time. 
      // Since these operations do not depend on each other, synchronous execution is of no use.
      lock (m_discovererLock)
      {
        if (m_discoverer != null)
        {
          // Disposal runs on a pool thread; the lock only guards the null check, not the disposal
          // itself.
          Task.Run(() =>
          {
            ESeriesDiscoverer discoverer = m_discoverer;
            m_discoverer = null;
            discoverer.Dispose();
          });
        }
      }

      if (m_scanThread != null && m_scanThread.ThreadState == ThreadState.Running)
      {
        m_scanThread.Abort();
      }
    }

    public static List<NsDevice> Devices
    {
      get
      {
        lock (Storages)
        {
          // Builds a new NsDevice for each online entry on every read, so callers get fresh
          // objects rather than shared ones.
          return Storages.Values.Where(v => v.Online).Select(s => CreateAddNsDevice(s.Storage)).ToList();
        }
      }
    }

    private static NsDevice CreateAddNsDevice(DiscoveredStorage discoveredStorage)
    {
      NsDevice dev = new NsDevice(DeviceType.StorageSystem);
      dev.DeviceClassType = DeviceClassType.Iscsi;
      // The IPv6 address is applied first in brackets; a non-empty IPv4 address then replaces it,
      // so a storage with both ends up with its IPv4 address.
      if (!string.IsNullOrEmpty(discoveredStorage.ipv6))
      {
        dev.URL.IpAddress = "[" + discoveredStorage.ipv6 + "]"; // add brackets to an ipv6 address
      }
      if (!string.IsNullOrEmpty(discoveredStorage.ip)) // ip address has higher priority ... override
      {
        dev.URL.IpAddress = discoveredStorage.ip;
      }

      // The chosen address is rebuilt into an iscsi URL on port 3260, which replaces the device's
      // default URL.
      Url u = new Url("iscsi://" + NetUtil.GetFormattedIPv4IPv6Address(dev.URL.IpAddress) + ":3260");
      dev.URL = u;

      // get MAC-address from ip
      if (string.IsNullOrEmpty(dev.MacAddress))
      {
        String mac = "";
        // The MAC address is taken from the ARP table for the new URL's address; if that lookup
        // fails, the MAC address is left as it was.
        if (ArpTable.GetMAC(dev.URL.IpAddress, out mac) == true)
          dev.MacAddress = mac;
      }

      dev.Name = discoveredStorage.userlabel;

      dev.IscsiDeviceType = ISCSIDeviceType.NetApp_UnknownESeries;
      dev.SerialNumber = discoveredStorage.serialNumber;

      if (CmLog.Active.HasFlag(LoggingCategory.DiscoveryESeries))
      {
        CmLog.Log(LoggingCategory.PrintTimeStamp | LoggingCategory.DiscoveryESeries,
          $"NetworkScanESeriesDevice: Added to DeviceList: IP=\"{dev.URL.IpAddress}\"  Name=\"{dev.Name}\"  NvsramVersion=\"{discoveredStorage.nvsramVersion}\"  SerialNumber=\"{discoveredStorage.serialNumber}\"");
      }

      return dev;
    }

    public static void UpdateTimer_Elapsed(Object source, ElapsedEventArgs e)
    {
      if (m_enabled == true)
      {
        Scan();
      }
    }

    private static void ScanThread()
    {
      if (m_shutdown)
        return;

      // Holding m_discovererLock keeps creation and the scan request from overlapping with
      // Shutdown's null check.
      lock (m_discovererLock)
      {
        // create discoverer object once after first scanner thread happened and when needed again.
        if (m_discoverer == null)
        {
          m_discoverer = new ESeriesDiscoverer();
          m_discoverer.ResponseReceived += new NetworkScanDelegate(OnStorageDetected);
        }

        // Every entry is marked offline before the request, so only storages that answer this scan
        // appear in Devices.
        lock (m_storages)
        {
          foreach (String key in m_storages.Keys)
          {
            m_storages[key].Online = false;
          }
        }

        m_discoverer.scanNetwork((byte)3);
      }
    }

    private static void OnStorageDetected(DiscoveredStorage storage)
    {
      if (m_shutdown)
        return;

      lock (Storages)
      {
        Discovery existingStorage;
        // The serial number is the key, so repeated responses from one storage, such as one over
        // IPv4 and one over IPv6, update one entry.
        if (!Storages.TryGetValue(storage.serialNumber, out existingStorage))
        {
          Storages.Add(storage.serialNumber, new Discovery(storage));
        }
        else
        {
          existingStorage.Online = true;
        }

        DiscoveredStorage discoveredStorage = existingStorage?.Storage;

        // Log the found storage
        string logString = storage.ip;
        if (String.IsNullOrEmpty(logString))
          logString = storage.ipv6;

        if (CmLog.Active.HasFlag(LoggingCategory.DiscoveryESeries))
        {
          CmLog.Log(LoggingCategory.PrintTimeStamp | LoggingCategory.DiscoveryESeries,
            $"NetworkScanESeriesDevice: Detected: IP=\"{logString}\"  Name=\"{storage.userlabel}\"  NvsramVersion=\"{storage.nvsramVersion}\"  SerialNumber=\"{storage.serialNumber}\"");
        }

        if (discoveredStorage != null)
        {
          if (!String.IsNullOrEmpty(storage.ip))
          {
            if (String.IsNullOrEmpty(discoveredStorage.ip) || (String.Compare(discoveredStorage.ip, storage.ip) > 0))
            {
              discoveredStorage.ip = storage.ip;
            }
          }
          if (!String.IsNullOrEmpty(storage.ipv6))
          {
            if (String.IsNullOrEmpty(discoveredStorage.ipv6) || (String.Compare(discoveredStorage.ipv6, storage.ipv6) > 0))
            {
              discoveredStorage.ipv6 = storage.ipv6;
            }
          }
        }
      }
    }

    private static ESeriesDiscoverer m_discoverer = null;
    private static object m_discovererLock = new object();

    private static volatile bool m_shutdown = false;
    private static Thread m_scanThread = null;

    /// <summary>
    /// Read by UpdateTimer_Elapsed; Scan itself ignores this flag and checks only m_shutdown.
    /// </summary>
    private static bool m_enabled = false;
    private static Dictionary<String, Discovery> m_storages = new Dictionary<String, Discovery>();
  }
}
