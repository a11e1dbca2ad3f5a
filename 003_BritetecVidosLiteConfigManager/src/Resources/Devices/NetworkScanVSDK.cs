/*
 * Wraps one shared SDK device finder in static state and keeps a dictionary of detected devices
 * for the rest of the program. Start creates the finder once, wires its detect and remove events
 * and begins detection. Stop and Shutdown halt detection, and Shutdown also blocks any later
 * Start. Each detect event is mapped to a DeviceType, merged with any device the DeviceManager
 * already knows by URL ID, and stored under the SDK's URL string; a remove event drops that entry.
 * Start and Stop serialize on m_lock, while the dictionary is guarded by locking on itself.
 */
using System;
using System.Collections.Generic;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Ixdalin.VideoSDK.Device;
using Ixdalin.VideoSDK.GCALib;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
namespace Britetec.VidosLite.ConfigManager.Resources.Devices;

public class NetworkScanVSDK
{
  // Determines whether device detection is in progress.
  public static bool IsDetecting
  {
    get
    {
      // The finder is null until Start runs and again after Shutdown, so detection reads as false
      // at those times.
      if (DeviceFinder == null) return false;
      return DeviceFinder.IsDetecting;
    }
  }

  /// <summary>
  /// Set once by Shutdown and never cleared, so Start and both event handlers return early from
  /// then on.
  /// </summary>
  private static bool m_shutdown = false;
  /// <summary>
  /// Starts true so events are ignored until Start; Stop sets it again, so events that arrive while
  /// detection winds down are dropped.
  /// </summary>
  private static bool m_freeze = true;

  private static object m_lock = new();
  private static object m_deviceFinder = null;
  private static DeviceFinderClass DeviceFinder { get { return (DeviceFinderClass)m_deviceFinder; } }
    
  private static void AddFilter(string filter)
  {
    // A failing filter is logged and skipped, so the remaining filters are still added.
    try { DeviceFinder.AddProgIDFilter(filter); } catch (Exception ex) { CmLog.Log(LoggingType.Error, "NetworkScanVSDK.Start: Failed AddProgIDFilter " + filter + ", " + ex.Message); }
  }

  /// <summary>
  /// Creates the finder on first use, with a filter for each device proxy the program handles,
  /// and starts detecting; detected devices are kept in Devices until the SDK removes them.
  /// </summary>
  public static void Start()
  {
    lock (m_lock)
    {
      if (m_shutdown) return;
      // Filters are added only when the finder is first created, so the ONVIF setting is read
      // once; the finder is cleared only by Shutdown, which also blocks Start, so later changes to
      // the setting have no effect.
      if (m_deviceFinder == null)
      {
        m_deviceFinder = new DeviceFinderClass();
        DeviceFinder.DeviceDetected += OnDeviceDetected;
        DeviceFinder.DeviceRemoved += OnDeviceRemoved;
        AddFilter("GCA.VIP.DeviceProxy");
        AddFilter("GCA.DiBos.DeviceProxy");
        if (Settings.Settings.NetworkScanVSDKVsdkNsEnabledONVIF)
          AddFilter("GCA.ONVIF.DeviceProxy");
      }
      m_freeze = false;
      // IsDetecting is checked first so a repeated Start doesn't restart detection.
      try { if (!DeviceFinder.IsDetecting) DeviceFinder.StartDetect(); } catch (Exception ex) { CmLog.Log(LoggingType.Error, "NetworkScanVSDK.Start: " + ex.Message); }
    }
  }

  public static void Stop()
  {
    lock (m_lock)
    {
      m_freeze = true;
      // Errors while stopping are swallowed, so Shutdown still goes on to clear the finder.
      try { if (m_deviceFinder != null && DeviceFinder.IsDetecting) DeviceFinder.StopDetect(); } catch { }
    }
  }

  public static void Shutdown()
  {
		m_shutdown = true;

		Stop();

    // This runs after Stop, so detection is halted before the finder is dropped.
    lock (m_lock)
      m_deviceFinder = null;
  }

  public static List<DeviceInfo> GetDeviceInfoList()
  {
    List<DeviceInfo> deviceInfos = new List<DeviceInfo>();
    try
    {
      // The SDK collection is read at indices 1 through Count; an exception ends the loop, and
      // whatever was copied so far is returned.
      if (DeviceFinder != null && DeviceFinder.DeviceInfos != null)
      for (int i = 1; i <= DeviceFinder.DeviceInfos.Count; i++)
      {
        deviceInfos.Add(DeviceFinder.DeviceInfos[i]);
      }
    }
    catch
    {
    }

    return deviceInfos;
  }

  private static Dictionary<string, NsDevice> m_nsDevices = new();
  public static List<NsDevice> Devices
  {
    get
    {
      // Returns a copy taken under the dictionary lock, so callers can enumerate it while events
      // add or remove entries.
      lock (m_nsDevices)
      {
        List<NsDevice> devices = new();
        foreach (var dev in m_nsDevices.Values)
          devices.Add(dev);

        return devices;
      }
    }
  }

  public static DeviceType GetDeviceType(DeviceInfo deviceInfo)
  {
    switch (deviceInfo.Type)
    {
      case DeviceTypeEnum.Camera:          return DeviceType.CPP1; // Probably not used.
      case DeviceTypeEnum.CameraHD:        return DeviceType.CPP3; // Probably not used.
      case DeviceTypeEnum.CameraSD:        return DeviceType.CPP4; // Probably not used.
      case DeviceTypeEnum.CameraHDFlex:    return DeviceType.CPP7; // Probably not used.
      case DeviceTypeEnum.CameraHDFlex_v2: return DeviceType.CPP7V2; // Probably not used.
      case DeviceTypeEnum.ClientSDK:       return DeviceType.ClientSDK;
      case DeviceTypeEnum.Conitec:         return DeviceType.Conitec;
      case DeviceTypeEnum.DIBOS_6000:      return DeviceType.DIBOS6000; //< Not so good, we need also hardware type.
      case DeviceTypeEnum.DIBOS_7000HD:    return DeviceType.DIBOS7000HD; // Probably not used.
      case DeviceTypeEnum.DINION_IP:       return DeviceType.DINION; // Probably not used.
      case DeviceTypeEnum.VidosServer:     return DeviceType.VidosServer;
      case DeviceTypeEnum.DVR:             return DeviceType.DVR; // Probably not used.
      case DeviceTypeEnum.LiveViewClient:  return DeviceType.LiveViewClient;
      case DeviceTypeEnum.BVMAClient:      return DeviceType.BVMAClient;
      // A Generic device counts only as ONVIF, and only when it comes through the ONVIF proxy with
      // ONVIF scanning enabled; for two specific names a further setting must also be on. Both
      // event handlers ignore anything mapped to NA.
      case DeviceTypeEnum.Generic:
        if (deviceInfo.ProgID == "GCA.ONVIF.DeviceProxy" && Settings.Settings.NetworkScanVSDKVsdkNsEnabledONVIF)
        {
          if (deviceInfo.Name == "Ixdalin" || deviceInfo.Name == "RTEC")
          {
            if (!Settings.Settings.ONVIFNsEnabledDetectBoshDevices) return DeviceType.NA; //< Detect Ixdalin ONVIF is disabled.
          }

          return DeviceType.ONVIF;
        }
        return DeviceType.NA;
      default:                             return DeviceType.NA;
    }
  }
    
  public static string GetDeviceInfoSwVersion(DeviceInfo deviceInfo)
  {
    string swversion = "";

    // Hardware drivers, these have no sw version so we ensure a true generic was requested.
    if (deviceInfo.ProgID != null && (deviceInfo.ProgID.Contains("DVR5000") || deviceInfo.ProgID.Contains("DiBos"))) return "";

    // Each failure case returns "" rather than null, so callers can assign the result directly.
    IDeviceInfo4 di4 = deviceInfo as IDeviceInfo4;
    if (di4 == null) return "";

    try { swversion = di4.SoftwareVersion; } catch { return ""; }
    if (swversion == null) return "";

    return swversion;
  }

  /// <summary>
  /// user is either empty or a name ending in "@" that is prepended to the host, so that user "u@"
  /// yields "u@" followed by the formatted address. Only ONVIF devices get an http scheme and, when
  /// the SDK reports several URLs, a host chosen by ExtractkUri instead of the plain IP.
  /// </summary>
  private static NsDevice CreateNsDevice(DeviceInfo deviceInfo, string user)
  {
    NsDevice dev = new NsDevice();

    dev.DeviceType      = GetDeviceType(deviceInfo);
    dev.DeviceClassType = Device.GetDeviceClassType(dev.DeviceType);

    if (dev.DeviceType == DeviceType.ONVIF)
    {
      string ip = "";
      if (deviceInfo is IDeviceInfo2 && ((IDeviceInfo2)deviceInfo).AllURLs != null && ((IDeviceInfo2)deviceInfo).AllURLs.Length > 1)
      {
        var uris = new System.Collections.ObjectModel.Collection<Uri>();
        foreach (var urlstr in ((IDeviceInfo2)deviceInfo).AllURLs)
          uris.Add(new Uri(urlstr));
        var uri = ExtractkUri(uris);
        if (uri != null) ip = uri.Host;
      }
      if (ip.Length == 0)
        ip = NetUtil.GetFormattedIPv4IPv6Address(deviceInfo.IPAddress);
      dev.URL = new Url("http://" + user + ip);
    }
    else
      dev.URL = new Url("" + user + NetUtil.GetFormattedIPv4IPv6Address(deviceInfo.IPAddress));

    if (!string.IsNullOrEmpty(deviceInfo.MacAddress))
    {
      dev.MacAddress = deviceInfo.MacAddress.ToUpper();
    }
    else
    {
      string macStr = "";
      // When the SDK gives no MAC, the local ARP table is queried for the URL's address; if that
      // fails, MacAddress keeps its default.
      if (ArpTable.GetMAC(dev.URL.IpAddress, out macStr))
        dev.MacAddress = macStr;
    }

    dev.Name = deviceInfo.Name;
    dev.Manufacturer = deviceInfo.Name;
    dev.Hardware = deviceInfo.Description;
    if (deviceInfo.ProgID != null && deviceInfo.ProgID.Length > 0)
      dev.ProgID = deviceInfo.ProgID;
    dev.SWVersion = GetDeviceInfoSwVersion(deviceInfo);
    return dev;
  }

  private static NsDevice CreateNsDevice(IDevice iDevice)
  {
    NsDevice dev = new NsDevice();

    dev.DeviceType = iDevice.Type;
    dev.DeviceClassType = Device.GetDeviceClassType(dev.DeviceType);
    dev.URL = iDevice.URL;
    dev.MacAddress = iDevice.MacAddress;
    dev.Name = iDevice.Name;
    return dev;
  }

  /// <summary>
  /// Picks one address in priority order: the only entry; then the first on one of this host's
  /// networks; then the first IPv4; then the first global IPv6; then a link-local IPv6; else the
  /// first entry. The collection must not be empty, and the ONVIF caller only passes lists with
  /// more than one entry.
  /// </summary>
  public static System.Uri ExtractkUri(System.Collections.ObjectModel.Collection<System.Uri> uris)
  {
    if (uris.Count == 1)
      return uris[0];

    foreach (var uri in uris)
    {
      if (NetUtil.BelongToMyNet(uri.Host))
        return uri;
    }

    foreach (var uri in uris)
    {
      if (uri.HostNameType == UriHostNameType.IPv4)
        return uri;
    }

    Uri linkLocalIPv6 = null;
    foreach (var uri in uris)
    {
      if (uri.HostNameType == UriHostNameType.IPv6)
      {
        // Uri.Host keeps the brackets around IPv6 literals, so link-local hosts start with
        // "[fe80:"; when several are present, the last one seen is kept.
        if (uri.Host.StartsWith("[fe80:"))
        {
          linkLocalIPv6 = uri; //< Don't use yet, first we want to look for a global IPv6.
          continue;
        }
        return uri;
      }
    }
    if (linkLocalIPv6 == null)
      return uris[0]; // Fall back to first item.
    return linkLocalIPv6; //< Ok only Link-local address, so use this one.
  }

  private static void OnDeviceDetected(DeviceInfo deviceInfo)
  {
    if (deviceInfo == null) return;

    if (m_shutdown || m_freeze) return;

    DeviceType type = GetDeviceType(deviceInfo);
    if (type == DeviceType.NA) return;

    // This Url is built from the address alone, without a user, only to get the ID for the
    // DeviceManager lookup.
    var url = new Url(NetUtil.GetFormattedIPv4IPv6Address(deviceInfo.IPAddress));

    var device = DeviceManager.GetDeviceByUrlID(url.ID);
    NsDevice nsDev = null;

		// A device that isn't yet managed gets the default admin user for its type and
		// manufacturer. A managed one keeps its own URL and name, with the SDK's ProgID,
		// manufacturer, hardware, software version and any differing MAC laid over them.
		if (device == null)
		{
			var user = "";
			string defAdminUser = Resources.Devices.DeviceTools.GetDefaultDeviceAdminUser(type, Resources.Devices.DeviceTools.GetManufacturerName(deviceInfo.Name));
			if (defAdminUser.Length > 0)
				user = defAdminUser + "@";

			nsDev = CreateNsDevice(deviceInfo, user);
		}
		else
		{
      nsDev = CreateNsDevice(device);
      if (deviceInfo.ProgID != null && deviceInfo.ProgID.Length > 0)
      {
				nsDev.ProgID = deviceInfo.ProgID;
				nsDev.Manufacturer = deviceInfo.Name;
				nsDev.Hardware = deviceInfo.Description;
				nsDev.SWVersion = GetDeviceInfoSwVersion(deviceInfo);
			}
			if (deviceInfo.MacAddress != null && deviceInfo.MacAddress.Length > 0 && nsDev.MacAddress != deviceInfo.MacAddress)
				nsDev.MacAddress = deviceInfo.MacAddress;
		}
    // Add or update in Dictionary.
    lock (m_nsDevices)
    {
      // Keyed by the SDK's URL string, so a re-detected device replaces its earlier entry.
      m_nsDevices[deviceInfo.URL] = nsDev;
    }

    if (CmLog.Active.HasFlag(LoggingCategory.DiscoveryVSDK))
    {
      string mac = !string.IsNullOrEmpty(deviceInfo.MacAddress) ? deviceInfo.MacAddress : nsDev.MacAddress;

      CmLog.Log(LoggingCategory.PrintTimeStamp | LoggingCategory.DiscoveryVSDK,
        $"NetworkScanVSDK.OnDeviceDetected: IP=\"{deviceInfo.IPAddress}\"  MAC=\"{mac}\"  Type=\"{deviceInfo.Type}\"  Name=\"{deviceInfo.Name}\"  ProgID=\"{deviceInfo.ProgID}\"");
    }
  }
    
  private static void OnDeviceRemoved(DeviceInfo deviceInfo)
  {
    if (deviceInfo == null) return;

    if (m_shutdown || m_freeze) return;

    DeviceType type = GetDeviceType(deviceInfo);
    if (type == DeviceType.NA) return;

    NsDevice dev = CreateNsDevice(deviceInfo, "");
    NsDevice current;
    // Only devices recorded at detection are handled. The managed device is found through the URL
    // ID stored at that time, and its ZombieTTL is set before the entry is removed.
    if (m_nsDevices.TryGetValue(deviceInfo.URL, out current))
    {
      var deviceCur = DeviceManager.GetDeviceByUrlID(current.URL.ID);
      if (deviceCur != null)
        deviceCur.ZombieTTL = 999;

      lock (m_nsDevices)
      {
        if (m_nsDevices.ContainsKey(deviceInfo.URL))
          m_nsDevices.Remove(deviceInfo.URL);
      }
    }

    if (CmLog.Active.HasFlag(LoggingCategory.DiscoveryVSDK))
    {
      CmLog.Log(LoggingCategory.PrintTimeStamp | LoggingCategory.DiscoveryVSDK,
        "NetworkScanVSDK.OnDeviceRemoved: " + deviceInfo.IPAddress + " MAC=\"" + deviceInfo.MacAddress + "\"  type=\"" + deviceInfo.Type.ToString() + "\" name=\"" + deviceInfo.Name + "\" progID=\"" + deviceInfo.ProgID + "\"");
    }
  }
}
