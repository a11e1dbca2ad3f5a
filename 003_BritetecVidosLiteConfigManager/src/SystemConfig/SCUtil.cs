/*
 * Keeps device names, camera names, firmware and CTN values in the loaded system configurations in
 * step with live devices, and also holds helpers for XPath strings, add-device checks and tree
 * node ordering. The Synchronize methods queue sync requests per device in a concurrent
 * dictionary. A one-second timer drains that queue, looks up each device's file-based and server
 * configurations, and writes changed values both into the in-memory SCDevice or SCCamera and into
 * the configuration XML. Separately, SetVDBDeviceCameraNames queues camera-name reads on a
 * DeviceValueLoader, and the loader's read-done event, wired by Init, writes the names into the
 * root configuration. AddDevicePermitted decides whether a device may be added to or moved into a
 * configuration and fills a result with the message to show.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Timers;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;
using AdvTree = DevComponents.AdvTree;
using static Britetec.VidosLite.Config;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
  public class SCUtil
  {
    public const string SUBSCRIBE_VRM_VERSION = "00000300";

    public const uint VRM_VERSION = 768;

    /// <summary>
    /// Looks up the translation of a text under the "SCUtil" context, so each message property
    /// below is translated again on every access.
    /// </summary>
    static string tr(string text) { return Translator.Translate("SCUtil", text); }
    static string s_devAlreadyExistInSimilarVrmType
    {
      get { return tr("The device {0} is already allocated to another VRM system ({1}). It is not possible to add the device here."); }
    }

    public static string s_alreadyInDatabase
    {
      get { return tr("The device {0} is already allocated in the database {1}."); }
    }
    /// <summary>
    /// Starts with a newline so it can be appended directly after one of the "already allocated"
    /// messages.
    /// </summary>
    internal static string s_ask { get { return "\n" + tr("Do you really want to add the same device multiple times?"); } }
    internal static string s_warning { get { return tr("Warning"); } }
    internal static string s_attention { get { return tr("Attention"); } }

    /// <summary>
    /// Collects the camera-name reads queued by SetVDBDeviceCameraNames; its read-done event is
    /// hooked up in Init.
    /// </summary>
    static DeviceValueLoader m_deviceValueLoader = new DeviceValueLoader();
    /// <summary>
    /// Pending sync work per device. The Synchronize methods add to it from the caller's thread,
    /// and the timer handler takes a snapshot and clears it on a thread-pool thread.
    /// </summary>
    static ConcurrentDictionary<IDevice, List<SyncTak>> s_syncTaks = new ConcurrentDictionary<IDevice, List<SyncTak>>();
    /// <summary>
    /// Chooses which value a queued sync task writes: a camera name, the device name, the firmware
    /// version or the CTN.
    /// </summary>
    public enum Mode
    {
      Camera,
      Device,
      FW,
      CTN
    }
    /// <summary>
    /// One queued synchronization request for a device; duplicates are filtered through Equals
    /// before a task is added to a device's list.
    /// </summary>
    class SyncTak
    {
      /// <summary>
      /// Defaults to Device, which is the kind of task built by the single-argument constructor
      /// that SynchronizeVDBDeviceName uses.
      /// </summary>
      public Mode SyncMode = Mode.Device;
      public ushort CameraID;
      public string Value;
      public ushort ValueUShort;
      /// <summary>
      /// When true, the timer also writes to the server configurations holding the device, not only
      /// the file-based ones. Equals ignores this flag, so a second request that differs only here
      /// is dropped while the first one is still queued.
      /// </summary>
      public bool IncludeVRM;
      public SyncTak(Mode mode)
      { SyncMode = mode; }

      /// <summary>
      /// Chains through the value constructor, so Value already holds the camera name before it is
      /// assigned again here.
      /// </summary>
      public SyncTak(Mode mode, ushort cameraID, string cameraName)
        : this(mode, cameraName)
      {
        CameraID = cameraID;
        Value = cameraName;
      }

      public SyncTak(Mode mode, string value)
        : this(mode)
      { Value = value; }

      public SyncTak(Mode mode, string protocol, ushort port)
        : this(mode)
      {
        ValueUShort = port;
        Value = protocol;
      }

      public override bool Equals(object obj)
      {
        if (!(obj is SyncTak))
          return false;

        SyncTak tak = obj as SyncTak;

        // Equality also compares Value, so a second camera rename for the same camera while one is
        // queued is added after it, and the last name wins. FW and CTN tasks always have CameraID 0, so
        // only one of each per value is kept per device.
        return this.SyncMode == tak.SyncMode && this.CameraID == tak.CameraID && this.Value == tak.Value;
      }
      public override int GetHashCode()
      {
        // The hash is consistent with Equals because it uses only fields that Equals compares.
        return (int)SyncMode + CameraID;
      }
    }

    /// <summary>
    /// Created on the first queued request and never stopped, so it keeps ticking every second and
    /// returns at once while the queue is empty.
    /// </summary>
    static Timer s_syncTimer = null;

    /// <summary>
    /// The ok flag is ignored: the names are applied from whatever the loader holds, whether or not
    /// the read succeeded.
    /// </summary>
    private static void m_deviceValueLoader_readDone(bool ok)
    {
      SetVDBDeviceCameraNamesS1();
    }

    /// <summary>
    /// Must be called before SetVDBDeviceCameraNames, otherwise the loaded camera names are never
    /// written to the configuration.
    /// </summary>
    public static void Init()
    {
      m_deviceValueLoader.readDone += new DeviceValueLoader.ReadDoneEvent(m_deviceValueLoader_readDone);
    }

    public static string ParseID(string path)
    {
      int idIndex = path.IndexOf("@id='");
      if (idIndex <= 0)
        return "";

      string s = path.Substring(idIndex + 5);

      int endIndex = s.IndexOf("']");
      return s.Substring(0, endIndex);
    }

    /// <summary>
    /// Get the first XmlChild.
    /// </summary>
    /// <param name="skipXmlVersionMsShit">If the GetFirstChild is called from GetUserConfiguration, skipXmlVersionMsShit must be enabled. This skips a leading XML version declaration.</param>
    /// <returns>Returns the first XmlChild of the XmlDevice node</returns>
    public static XmlNode GetFirstChild(string xmlDeviceNode, bool skipXmlVersionMsShit = false)
    {
      XmlNode firstChild = null;
      try
      {
        XmlDocument newDoc = new XmlDocument();
        newDoc.LoadXml(xmlDeviceNode);

        // The node after the declaration is taken only when the string begins exactly with a
        // declaration and the document has more than one child node. Otherwise the first node is
        // returned, which may be the declaration itself.
        if (skipXmlVersionMsShit && xmlDeviceNode.StartsWith(@"<?xml version=") && newDoc.ChildNodes.Count > 1)
        {
          firstChild = newDoc.ChildNodes[1];
        }
        else
        {
          firstChild = newDoc.FirstChild;
        }
      }
      catch (Exception ex)
      {
        // A parse failure is logged and null is returned, so callers must check the result.
        CmLog.Log(LoggingType.Error, "SCUtil.GetFirstChild: " + ex.Message);
      }
      return firstChild;
    }


    /// <summary>
    /// Creates the timer only once. Repeated calls from every Synchronize method do nothing after
    /// the first.
    /// </summary>
    public static void InitTimer()
    {
      if (s_syncTimer == null)
      {
        s_syncTimer = new Timer();
        s_syncTimer.Interval = 1000;
        s_syncTimer.Elapsed += s_syncTimer_Elapsed;
        s_syncTimer.Start();
      }
    }

    static void s_syncTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      if (s_syncTaks.Count == 0)
        return;

      // The snapshot is taken before Clear, so tasks queued from now on wait for the next tick
      // instead of changing the lists being walked.
      KeyValuePair<IDevice, List<SyncTak>>[] tasks = s_syncTaks.ToArray();
      s_syncTaks.Clear();

      foreach (KeyValuePair<IDevice, List<SyncTak>> devSync in tasks)
      {
        // Each device's file-based and server entries are looked up once by URL ID and shared by
        // all of that device's tasks.
        List<GenericContainer2<ISystemConfig, SCDevice>> collectionFile = SystemConfigCollection.GetSystemConfigAndSCDevice(devSync.Key.URL.ID, new SCDBType[] { SCDBType.File });
        List<GenericContainer2<ISystemConfig, SCDevice>> collectionDB = SystemConfigCollection.GetSystemConfigAndSCDevice(devSync.Key.URL.ID, new SCDBType[] { SCDBType.Server });
        
        foreach (SyncTak sync in devSync.Value)
        {
          // A fresh copy per task keeps server entries added for one task with IncludeVRM from
          // leaking into the next task.
          List<GenericContainer2<ISystemConfig, SCDevice>> collectionNew = new List<GenericContainer2<ISystemConfig, SCDevice>>(collectionFile);
          if (sync.IncludeVRM)
            collectionNew.AddRange(collectionDB);
          
          // Device-name and firmware tasks read the device's current Name and SWVersion at tick
          // time, so several renames queued before a tick end up writing only the latest name.
          if (sync.SyncMode == Mode.Device)
            SyncDevName(collectionNew, devSync.Key.Name);

          if (sync.SyncMode == Mode.Camera)
            SyncCamName(collectionNew, devSync.Key.Name, sync.CameraID, sync.Value);

          if (sync.SyncMode == Mode.FW)
            SyncFW(collectionNew, devSync.Key.SWVersion);

          if (sync.SyncMode == Mode.CTN)
            SyncCTN(collectionNew, sync.Value);
        }
      }
    }

    public static void SynchronizeVDBDeviceName(IDevice device, bool includeVRM)
    {
      // While DbParsing is set, or while the device reports an error, no sync is queued.
      if (DbParsing)
        return;

      if (device.HasError)
        return;

      SyncTak task = new SyncTak(Mode.Device);
      task.IncludeVRM = includeVRM;

      // A device with no pending tasks gets a new one-element list; otherwise the task is appended
      // unless an equal task is already waiting.
      s_syncTaks.AddOrUpdate(device, new List<SyncTak> { task },
        (oldKey, oldVal) =>
        {
          lock (oldVal)
          {
            if (!oldVal.Contains(task))
              oldVal.Add(task);
          }
          return oldVal;
        }
      );

      InitTimer();
    }

    public static void SynchronizeVDBDeviceCameraName(IDevice device, ushort cameraID, string cameraName, bool includeVRM)
    {
      if (DbParsing)
        return;

      if (device.HasError)
        return;

      SyncTak task = new SyncTak(Mode.Camera, cameraID, cameraName);
      task.IncludeVRM = includeVRM;

      s_syncTaks.AddOrUpdate(device, new List<SyncTak> { task },
        (oldKey, oldVal) =>
        {
          if (!oldVal.Contains(task))
            oldVal.Add(task);

          return oldVal;
        }
    );

      InitTimer();
    }

    public static void SynchronizeVDB(IDevice device, Mode mode, string value)
    {
      if (DbParsing)
        return;

      if (device.HasError)
        return;

      // IncludeVRM keeps its default of false here, so FW and CTN values are written only to
      // file-based configurations.
      SyncTak task = new SyncTak(mode, value);

      s_syncTaks.AddOrUpdate(device, new List<SyncTak> { task },
        (oldKey, oldVal) =>
        {
          if (!oldVal.Contains(task))
            oldVal.Add(task);

          return oldVal;
        }
    );

      InitTimer();
    }


    static void SyncDevName(List<GenericContainer2<ISystemConfig, SCDevice>> collection, string name)
    {
      foreach (GenericContainer2<ISystemConfig, SCDevice> gc in collection)
      {
        ISystemConfig systemConfig = gc.Value1;
        SCDevice scDevice = gc.Value2;

        string newName = name;

        // Only entries whose stored name differs are touched, so repeating a rename causes no
        // extra writes.
        if (newName != scDevice.Name)
        {
          if (CmLog.Active.HasFlag(LoggingCategory.Database))
            CmLog.Log(LoggingCategory.Database, "SCUtil.SynchronizeVDBDeviceName: '" + systemConfig.ID + "', " + scDevice.Name + "' to '" + newName + "'");

          // The in-memory name is updated before the XML write, so it changes even when the write
          // below throws.
          scDevice.Name = newName;

          // A null configuration ends the whole method, so any later entries in the collection are
          // not visited.
          if (systemConfig == null)
            return;

          string xpath = "/system/devices/device[@id='" + scDevice.ID + "']";
          try
          {
            // The name is written with SetEscapedValue, unlike firmware and CTN, which use
            // SetValue.
            systemConfig.SetEscapedValue(xpath + "/name", newName);
          }
          catch (Exception ex)
          {
            // A failed write is only logged, and the loop goes on with the next entry.
            CmLog.Log(LoggingType.Error, "SCUtil.SynchronizeVDBDeviceName: '" + systemConfig.ID + "', " + ex.Message);
          }
        }
      }
    }
    static void SyncFW(List<GenericContainer2<ISystemConfig, SCDevice>> collection, string fw)
    {
      foreach (GenericContainer2<ISystemConfig, SCDevice> gc in collection)
      {
        ISystemConfig systemConfig = gc.Value1;
        SCDevice scDevice = gc.Value2;

        // Works like SyncDevName, but it compares and writes the firmware node and uses SetValue.
        if (fw != scDevice.Firmware)
        {
          if (CmLog.Active.HasFlag(LoggingCategory.Database))
            CmLog.Log(LoggingCategory.Database, "SCUtil.SyncFW: '" + systemConfig.ID + "', " + scDevice.Firmware + "' to '" + fw + "'");

          scDevice.Firmware = fw;

          if (systemConfig == null)
            return;

          string xpath = "/system/devices/device[@id='" + scDevice.ID + "']";
          try
          {
            systemConfig.SetValue(xpath + "/firmware", scDevice.Firmware);
          }
          catch (Exception ex)
          {
            CmLog.Log(LoggingType.Error, "SCUtil.SyncFW: '" + systemConfig.ID + "', " + ex.Message);
          }
        }
      }
    }

    static void SyncCTN(List<GenericContainer2<ISystemConfig, SCDevice>> collection, string ctn)
    {
      foreach (GenericContainer2<ISystemConfig, SCDevice> gc in collection)
      {
        ISystemConfig systemConfig = gc.Value1;
        SCDevice scDevice = gc.Value2;

        // Works like SyncFW for the CTN node: the in-memory CTN changes first, then the XML value
        // is set.
        if (ctn != scDevice.CTN)
        {
          if (CmLog.Active.HasFlag(LoggingCategory.Database))
            CmLog.Log(LoggingCategory.Database, "SCUtil.SyncCTN: '" + systemConfig.ID + "', " + scDevice.CTN + "' to '" + ctn + "'");

          scDevice.CTN = ctn;

          if (systemConfig == null)
            return;

          string xpath = "/system/devices/device[@id='" + scDevice.ID + "']";
          try
          {
            systemConfig.SetValue(xpath + "/ctn", scDevice.CTN);
          }
          catch (Exception ex)
          {
            CmLog.Log(LoggingType.Error, "SCUtil.SyncCTN: '" + systemConfig.ID + "', " + ex.Message);
          }
        }
      }
    }

    static void SyncCamName(List<GenericContainer2<ISystemConfig, SCDevice>> collection, string deviceName, ushort cameraID, string cameraName)
    {
      foreach (GenericContainer2<ISystemConfig, SCDevice> gc in collection)
      {
        ISystemConfig systemConfig = gc.Value1;
        SCDevice scDevice = gc.Value2;

        SCCamera camera = scDevice.GetCamera(cameraID);

        // A device entry without this camera is skipped, and the sync goes on with the next entry
        // in the collection.
        if (camera == null)
          continue;

        string newName = "";

        // With DbCamNameConjuncted, the stored name is "device/camera". For example, device
        // "Lobby" with camera "Door" gives "Lobby/Door".
        if (Settings.Settings.DbCamNameConjuncted)
          newName = deviceName + "/" + cameraName;
        else
          newName = cameraName;

        if (newName != camera.Name)
        {
          // A server entry whose camera name already starts with the new name and ends in "]" (for
          // example "Lobby/Door [2]" against "Lobby/Door") keeps its name. This return leaves the
          // whole method, so later entries are not updated either.
          if (systemConfig.Type == SCDBType.Server && camera.Name.StartsWith(newName) && camera.Name.EndsWith("]"))
            return;

          if (CmLog.Active.HasFlag(LoggingCategory.Database))
            CmLog.Log(LoggingCategory.Database, "SCUtil.SynchronizeVDBDeviceCameraName: '" + systemConfig.ID + "', " + (camera != null ? camera.Name : "") + "' to '" + newName + "'");

          camera.Name = newName;

          if (systemConfig == null)
            return;

          string xpath = "/system/devices/device[@id='" + scDevice.ID + "']";
          string xpath2 = "/camera[@id='" + cameraID.ToString() + "']";
          try
          {
            systemConfig.SetEscapedValue(xpath + xpath2 + "/name", newName);
          }
          catch (Exception ex)
          {
            CmLog.Log(LoggingType.Error, "SCUtil.SynchronizeVDBDeviceCameraName: '" + systemConfig.ID + "', " + ex.Message);
          }
        }
      }
    }



    public static string DeviceXPath(string id)
    {
      return "/system/devices/device[@id='" + id + "']/url";
    }


    /// <summary>
    /// Use this function to update an <see cref="SCDevice"/> Url and the insert/update the appropriate key in the <see cref="ISystemConfig.KeyValueCollection"/>
    /// </summary>
    /// <param name="config"></param>
    /// <param name="deviceID"></param>
    /// <param name="url"></param>
    public static void UpdateDeviceURL(ISystemConfig config, string deviceID, IUrl url)
    {
      var devXPath = DeviceXPath(deviceID);

      // The cast yields null for a device that is missing or not an SCDevice; in that case only
      // the XML value is written.
      var scDevice = config.SCDeviceCollection.GetById(deviceID) as SCDevice;

      //Update the Url
      scDevice?.SetUrl(url);

      //Update the KeyValueCollection
      url.SecureURL.UseUnsafe(urlString =>
      {
        config?.SetEscapedValue(devXPath, urlString);
      });
    }

    /// <summary>
    /// Clears earlier reads, queues new ones for the root configuration and then starts the loader;
    /// when the loader reports done, the names are written by SetVDBDeviceCameraNamesS1.
    /// </summary>
    public static void SetVDBDeviceCameraNames()
    {
      m_deviceValueLoader.Clear();
      ISystemConfig systemConfig = SystemConfigCollection.RootSystemConfig;
      if (systemConfig != null)
      {
        SetVDBDeviceCameraNames(systemConfig);
      }
      m_deviceValueLoader.Start();
    }

    private static void SetVDBDeviceCameraNames(ISystemConfig systemConfig)
    {
      foreach (SCDevice scDevice in systemConfig.SCDeviceCollection.Devices)
      {
        if (scDevice != null && scDevice.Elements != null)
        {
          // Only configuration devices that have a matching live device in DeviceManager get reads
          // queued; the others are skipped.
          IDevice device = DeviceManager.GetDeviceByUrlID(scDevice.URL.ID);
          if (device != null)
          {
            foreach (SCCamera scCamera in scDevice.Elements)
            {
              // One read is queued per configured camera, with the camera ID appended to the
              // request string.
              m_deviceValueLoader.Add(device, "rcpp:00191430n" + scCamera.ID);
            }
          }
        }
      }
    }

    /// <summary>
    /// Applies the loaded names and then clears the loader, so a later run starts empty.
    /// </summary>
    private static void SetVDBDeviceCameraNamesS1()
    {
      ISystemConfig systemConfig = SystemConfigCollection.RootSystemConfig;
      if (systemConfig != null)
      {
        SetVDBDeviceCameraNamesS1(systemConfig);
      }
      m_deviceValueLoader.Clear();
    }

    private static void SetVDBDeviceCameraNamesS1(ISystemConfig systemConfig)
    {
      foreach (SCDevice scDevice in systemConfig.SCDeviceCollection.Devices)
      {
        if (scDevice != null && scDevice.Elements != null)
        {
          IDevice device = DeviceManager.GetDeviceByUrlID(scDevice.URL.ID);
          if (device != null)
          {
            // Devices reporting no cameras are skipped, as are configured cameras the live device
            // does not know by number.
            if (device.Camera.Count() > 0)
            {
              string xpathPlus = "/system/devices/device[@id='" + scDevice.ID + "']";
              foreach (SCCamera scCamera in scDevice.Elements)
              {
                ISubDevice subDevice = null;
                if (device.TryGetCamera(scCamera.IDNum, out subDevice))
                {
                  string newName = "";
                  string devName = subDevice.Name;
                  // An empty live name becomes "Camera " plus the camera ID. For example, ID "2"
                  // on device "Lobby" gives "Lobby/Camera 2" when names are conjoined.
                  if (devName.Length == 0)
                    devName = "Camera " + scCamera.ID;

                  if (Settings.Settings.DbCamNameConjuncted)
                    newName = device.Name + "/" + devName;
                  else
                    newName = devName;

                  // Only the XML value is written here; scCamera.Name is left as it was.
                  if (newName != scCamera.Name)
                  {
                    string xpath = "/camera[@id='" + scCamera.ID + "']";
                    try
                    {
                      systemConfig.SetValue(xpathPlus + xpath + "/name", newName);
                    }
                    catch (Exception ex)
                    {
                      CmLog.Log(LoggingType.Error, "SCUtil.SetVDBDeviceCameraNamesS1: " + ex.Message);
                    }
                  }
                }
              }
            }
          }
        }
      }
    }


    /// <summary>
    /// Strips the "xpath:" prefix and any trailing db marker. For example, "xpath:/a/b db=system"
    /// gives "/a/b" because the marker starts at 10 and Substring(6, 4) takes the path. An id
    /// without the prefix gives "".
    /// </summary>
    public static string GetXpath(string id)
    {
      if (id.StartsWith("xpath:"))
      {
        int pos = id.IndexOf(" db=system");

        if (pos > 0)
          return id.Substring(6, pos - 6);

        pos = id.IndexOf(" db=appconfig");
        if (pos > 0)
          return id.Substring(6, pos - 6);

        pos = id.IndexOf(" db=myServer");
        if (pos > 0)
          return id.Substring(6, pos - 6);

        return id.Substring(6);
      }
      return "";
    }

    /// <summary>
    /// Also reports the target file through cf: " db=system" selects System, and anything else
    /// selects AppConfig. A " db=myServer" suffix is not stripped by this overload and stays in the
    /// returned path.
    /// </summary>
    public static string GetXpath(string id, ref ConfigFile cf)
    {
      if (id.StartsWith("xpath:"))
      {
        int pos = id.IndexOf(" db=system");

        if (pos > 0)
        {
          cf = ConfigFile.System;
          return id.Substring(6, pos - 6);
        }

        pos = id.IndexOf(" db=appconfig");
        if (pos > 0)
        {
          cf = ConfigFile.AppConfig;
          return id.Substring(6, pos - 6);
        }
        cf = ConfigFile.AppConfig;
        return id.Substring(6);
      }
      return "";
    }


    #region Helper Methods

    /// <summary>
    /// Returns false with a message in result when the device must not go into systemConfigDest;
    /// AskUser marks the refusals the caller may let the user override. The same source and
    /// destination always pass.
    /// </summary>
    public static bool AddDevicePermitted(IDevice device, ISystemConfig systemConfigSrc, ISystemConfig systemConfigDest, bool moveNode, List<ISystemConfig> systemConfigList,
      out AddDevicePermittedResult result, bool unknownDeviceCreated = false)
    {
      result = new AddDevicePermittedResult();

      if (systemConfigSrc == systemConfigDest)
        return true;

      // The VRM checks are skipped for the express device type, which goes straight to the
      // duplicate checks.
      if (device.Type != Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.SD_MS_EXPRESS)
      {
        if (systemConfigDest.IsStorageManagerFamily && device.IsStorageManagerFamily)
        {
          string tr_err = tr("It is not possible to add VRM system {0} to another VRM system ({1}).");
          result.ErrMsg = result.DbgErrMsg = String.Format(tr_err, device.URL.ID, systemConfigDest.ID);
          result.AskUser = false;
          return false;
        }

        string managedDev = null;
        // ManagedRecordingInstance 1 or 2 maps to recording slot 0 or 1; any other value leaves
        // managedDev null and skips the managing-VRM check.
        int managedVRMindex = systemConfigDest.ManagedRecordingInstance - 1;
        if (device.RecordingManager != null && managedVRMindex >= 0 && managedVRMindex <= 1
          && device.RecordingManager.Recording[managedVRMindex] != null)
        {
          managedDev = device.RecordingManager.Recording[managedVRMindex].ManagingVRM;
        }

        // When adding (not moving) into a server configuration, a device already managed by a VRM
        // at a different IP address is refused with AskUser set.
        if (!moveNode && managedDev != null && systemConfigDest.Type == SCDBType.Server)
        {
          IUrl url = new Url(managedDev);
          if (url.IpAddress != systemConfigDest.Device.URL.IpAddress)
          {
            result.ErrMsg = String.Format(s_devAlreadyExistInSimilarVrmType, device.URL.ID, managedDev);
            result.DbgErrMsg = String.Format("SCUtil.AddDevicePermitted: {0}, (Device witch GUID {1}, CONF_MANAGING_VRM: {2})", result.ErrMsg, device.GUID, managedDev);
            result.AskUser = true;
            return false;
          }
        }
      }

      {
        // A device that was just created as unknown device is already part of the
        // destination, so it is counted once more in the checks below.
        int newDeviceCheck = unknownDeviceCreated ? 1 : 0;

        List<SCDevice> devs = null;
        // GUIDs and serial numbers made only of zeros and spaces count as missing and are not
        // checked.
        if (SCUtil.ValidID(device.GUID))
        {
          devs = systemConfigDest.SCDeviceCollection.GetDevicesByDeviceGUID(device.GUID);
          // For example, with unknownDeviceCreated set, a single GUID match is the device itself
          // (1 > 1 is false), so the add passes; a second match refuses it.
          if (devs.Count > newDeviceCheck)
          {
            result.ErrMsg = String.Format(SCUtil.s_alreadyInDatabase, device.URL.ID, systemConfigDest.ID);
            result.DbgErrMsg = String.Format("SCUtil.AddDevicePermitted: {0}, (Device witch GUID {1} found in database {2})", result.ErrMsg, device.GUID, systemConfigDest.ID);
            result.AskUser = true;
            return false;
          }
        }

        if (SCUtil.ValidID(device.SerialNumber))
        {
          devs = systemConfigDest.SCDeviceCollection.GetDevicesByDeviceSerialNumber(device.SerialNumber);
          if (devs.Count > newDeviceCheck)
          {
            result.ErrMsg = String.Format(SCUtil.s_alreadyInDatabase, device.URL.ID, systemConfigDest.ID);
            result.DbgErrMsg = String.Format("SCUtil.AddDevicePermitted: {0}, (Device with SerialNumber {1} found in database {2})", result.ErrMsg, device.SerialNumber, systemConfigDest.ID);
            result.AskUser = true;
            return false;
          }
        }
      }

      // Only storage-manager-family configurations that have no device, or a device that is not a
      // backup server, take part in these checks; refusals here leave AskUser at its default.
      foreach (ISystemConfig systemConfig in systemConfigList)
      {
        if (systemConfig.IsStorageManagerFamily)
        {
          if (systemConfig.Device == null || (!systemConfig.Device.IsBackupServer))
          {
            if (moveNode)
            {
              // When moving, another configuration with the same managed recording instance
              // refuses the move, unless it is the source or has the destination's ID.
              if (systemConfig.ManagedRecordingInstance == systemConfigDest.ManagedRecordingInstance)
              {
                if (systemConfigSrc != systemConfig)
                {
                  if (systemConfig.ID != systemConfigDest.ID)
                  {
                    result.ErrMsg = String.Format(s_devAlreadyExistInSimilarVrmType, device.URL.ID, systemConfig.ID);
                    result.DbgErrMsg = String.Format("SCUtil.AddDevicePermitted: {0}, (Device with ManagedRecordingInstance {1} found in database {2} and {3})", result.ErrMsg, systemConfigDest.ManagedRecordingInstance, systemConfig.ID, systemConfigDest.ID);
                    return false;
                  }
                }
              }
            }
            else
            {
              // When adding, a matching configuration with the destination's ID, or one sharing
              // its managed recording instance, refuses the add unless the device was just created
              // as unknown.
              if (systemConfig.ID == systemConfigDest.ID && !unknownDeviceCreated)
              {
                result.ErrMsg = String.Format(s_devAlreadyExistInSimilarVrmType, device.URL.ID, systemConfigDest.ID);
                result.DbgErrMsg = String.Format("SCUtil.AddDevicePermitted: {0}, (Device with UrlID {1} found in database {2} and {3})", result.ErrMsg, device.URL.ID, systemConfig.ID, systemConfigDest.ID);
                return false;
              }

              if (systemConfig.ManagedRecordingInstance == systemConfigDest.ManagedRecordingInstance && !unknownDeviceCreated)
              {
                result.ErrMsg = String.Format(s_devAlreadyExistInSimilarVrmType, device.URL.ID, systemConfigDest.ID);
                result.DbgErrMsg = String.Format("SCUtil.AddDevicePermitted: {0}, (Device with ManagedRecordingInstance {1} found in database {2} and {3})", result.ErrMsg, systemConfigDest.ManagedRecordingInstance, systemConfig.ID, systemConfigDest.ID);
                return false;
              }
            }
          }
        }
      }

      return true;
    }

    /// <summary>
    /// An ID counts as valid once it has a character other than '0' or space. For example, "0000
    /// 00" is invalid and "00A1" is valid; null and "" are invalid.
    /// </summary>
    public static bool ValidID(string id)
    {
      if (id == null || id.Length == 0)
        return false;

      for (int n = 0; n < id.Length; n++)
      {
        switch (id[n])
        {
          case '0':
          case ' ':
            break;
          default:
            return true; // unequel 0 and ' ';
        }
      }

      return false;
    }

    /// <summary>
    /// The DBCreateDeviceGUID setting, when on, forces true. If either argument is null, the
    /// setting alone decides.
    /// </summary>
    public static bool CreateDeviceGUID(ISystemConfig systemConfig, IDevice device)
    {
      bool createDeviceGUID = Settings.Settings.DBCreateDeviceGUID;

      if (systemConfig == null || device == null)
        return createDeviceGUID;

      if (createDeviceGUID == false)
      {
        switch (systemConfig.Type)
        {
          // File configurations always get a GUID, and server configurations only when they belong
          // to the storage manager family and their device firmware is at least 784.
          case SCDBType.File:
            createDeviceGUID = true;
            break;
          case SCDBType.Server:
            if (systemConfig.IsStorageManagerFamily && RcppUtil.IsDeviceFirmwareVersion(systemConfig.Device, ">=", 784))
              createDeviceGUID = true;
            break;
        }

        // only to increases the possibility that we do not use the same device (but may be also not the same) and we have a unambiguous configuration
        if (device.URL.IPVersion != Url.IPVersionEn.IPv4 || device.URL.IsValidDomainName)
          createDeviceGUID = true;
      }

      return createDeviceGUID;
    }


    #endregion


    /// <summary>
    /// Groups the nodes by the index path of their ancestors, for example "0_2_", or "a" for nodes
    /// without a parent, and then orders each group by node Index. Two nodes with the same key and
    /// Index make SortedList.Add throw.
    /// </summary>
    public static List<AdvTree.Node> Sort(IList nodes)
    {
      SortedList<string, SortedList<int, SNode>> sortList = new SortedList<string, SortedList<int, SNode>>();

      StringBuilder sbKey = new StringBuilder();

      foreach (AdvTree.Node node in nodes)
      {
        sbKey.Clear();

        if (node.Parent != null)
          GetParentKey(node.Parent, sbKey);

        string sKey = sbKey.ToString();
        if (string.IsNullOrEmpty(sKey))
          sKey = "a";
        SortedList<int, SNode> sortLevelList;

        if (!sortList.TryGetValue(sKey, out sortLevelList))
        {
          sortLevelList = new SortedList<int, SNode>();
          sortList.Add(sKey, sortLevelList);
        }

        sortLevelList.Add(node.Index, new SNode(node));
      }

      List<AdvTree.Node> nodesSorted = new List<AdvTree.Node>();

      // Groups come out in string order of their keys. For example, "10_" comes before "2_", and
      // "a" comes after all digit keys.
      foreach (SortedList<int, SNode> nodelist in sortList.Values)
      {
        foreach (SNode sNode in nodelist.Values)
        {
          nodesSorted.Add(sNode.ATNode);
        }
      }
      return nodesSorted;
    }

    /// <summary>
    /// Prepends each ancestor's index from the nearest upwards. For example, a parent at index 2
    /// under a root node at index 0 gives "0_2_".
    /// </summary>
    private static void GetParentKey(AdvTree.Node node, StringBuilder sbKey)
    {
      if (node.Parent != null)
      {
        sbKey.Insert(0, node.Index.ToString() + "_");
        GetParentKey(node.Parent, sbKey);
      }
      else
        sbKey.Insert(0, node.Index.ToString() + "_");
    }

    private static void AddChildNodes(SNode sNode, List<AdvTree.Node> nodesSorted)
    {
      foreach (KeyValuePair<int, SNode> s in sNode.ChildNodes)
      {
        if (s.Value.ATNode != null)
          nodesSorted.Add(s.Value.ATNode);

        if (s.Value.ChildNodes.Count > 0)
          AddChildNodes(s.Value, nodesSorted);
      }
    }


    /// <summary>
    /// Set by other code while a database is being parsed; as long as it is true, the Synchronize
    /// methods queue nothing.
    /// </summary>
    public static bool DbParsing = false;
  }
}
