/*
 * Builds a static catalogue of iSCSI storage types, once per process, from storagetypes.xml under
 * the storage config folder, plus one extra entry in expert mode. Each storage element becomes a
 * TypeInfo indexed three ways: by its ISCSIDeviceType id, by its database type string, and by one
 * composed DeviceType per listed subfamily. Each composed type is also registered in the global
 * DeviceTypes table. A missing required element, an unknown family, a duplicate name or any
 * exception empties the id index. The lookup methods read these indexes but don't fill them, so
 * Init or SupportedIscsiTypes must run first.
 */
using Ixdalin.StoreManagerUI;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;


namespace Britetec.VidosLite.ConfigManager.Resources.Iscsi
{
  public class TypeInfo
  {
    /// <summary>
    /// With several subfamilies this holds the last composed type, but each composed type still
    /// maps to this same instance.
    /// </summary>
    public DeviceType Devicetype;
    public ISCSIDeviceType IscsiDeviceType = ISCSIDeviceType.Undefined;
    public string DbType = "";
    public string GuiName = "";
    public TypeFamily TypeFamily = TypeFamily.Undefined;
    public int PerformanceHardlimit;
    public int ConnectionsHardlimit;
    public int MaxPerformanceHardlimit;
    public int MaxConnectionsHardlimit;
    public bool DualControllerSupport;
    public bool MultipathSupport;
    public List<int> TypeSubfamilies = new List<int>();
    public bool Visible = true;
    public bool DiskpoolSupport;
  }

  public class TypeCollection
  {
    public const string fasobsolete = "NetApp FAS-series";
    public const string eseriesobsolete = "DSA E-Series";
    public const string eseriesdcobsolete = "DSA E-Series Duplex";

    /// <summary>
    /// A null m_storages means Init hasn't run; an empty one means the load failed, and Init won't
    /// retry it.
    /// </summary>
    private static Dictionary<ISCSIDeviceType, TypeInfo> m_storages;
    private static Dictionary<DeviceType, TypeInfo> m_storagesByDeviceType;
    private static Dictionary<string, TypeInfo> m_storagesByDbType;
    private static Dictionary<string, TypeFamily> m_stringToTypeFamily;

    static string tr(string text)
    {
      return Translator.Translate("CustomDeviceNode", text);
    }

    public static void Init()
    {
      // Later calls return at once, even when the earlier load left the catalogue empty.
      if (m_storages != null)
        return;

      // The typeFamily text must match a key exactly, including case: "E-SERIES" maps to ESeries,
      // but "e-series" empties the catalogue.
      m_stringToTypeFamily = new Dictionary<string, TypeFamily>()
                                {
                                    { "OPEN-E", TypeFamily.OpenE},
                                    { "INFORTREND", TypeFamily.Other},
                                    { "FAS", TypeFamily.Other},
                                    { "OTHER", TypeFamily.Other},
                                    { "WSS", TypeFamily.DIP},
                                    { "E-SERIES", TypeFamily.ESeries}
                                };

      m_storages = new Dictionary<ISCSIDeviceType, TypeInfo>();
      m_storagesByDbType = new Dictionary<string, TypeInfo>();
      m_storagesByDeviceType = new Dictionary<DeviceType, TypeInfo>();

      // This entry is added before the XML entries, so the duplicate check below also compares
      // against it. An XML id equal to its key makes Add throw, and the catch then empties the
      // catalogue. It is not put into the database-type index.
      if (Settings.Settings.ExpertMode)
      {
        TypeInfo info = new TypeInfo();
        info.DbType = "Open-E";
        info.GuiName = "Open-E";
        info.TypeFamily = TypeFamily.OpenE;
        info.PerformanceHardlimit = info.MaxPerformanceHardlimit = info.ConnectionsHardlimit = info.MaxConnectionsHardlimit = 800;
        m_storages.Add(ISCSIDeviceType.Open_E, info);
      }

      string configPath = Config.GetStorageConfigPath() + "\\SupportedStorages\\storagetypes.xml";

      try
      {
        XmlTextReader textReader = new XmlTextReader(configPath);
        // With no resolver, external DTDs and entities named in the file are not fetched.
        textReader.XmlResolver = null;
        XmlDocument doc = new XmlDocument();
        doc.Load(textReader);
        textReader.Close();

        XmlElement elem = doc.DocumentElement;
        if (elem.Name == "storages")
        {
          foreach (XmlNode node in elem.ChildNodes)
          {
            if (node.Name != "storage")
              continue;

            TypeInfo info = new TypeInfo();
            if (node.Attributes == null)
              continue;
            XmlNode dev = node.Attributes.GetNamedItem("id");
            if (dev == null)
              continue;

            // The id attribute is required; a non-numeric value throws and goes to the catch.
            info.IscsiDeviceType = (ISCSIDeviceType)Convert.ToUInt32(dev.Value);

            dev = node.Attributes.GetNamedItem("visible");
            if (dev != null && dev.Value != null)
            {
              bool parseResult = true;
              // A value that TryParse rejects leaves Visible at its default of true, so only text
              // that parses as false hides the type.
              if (Boolean.TryParse(dev.Value, out parseResult))
              {
                info.Visible = parseResult;
              }
            }

            XmlElement topnode = node["dbType"];
            if (null == topnode)
            {
              m_storages.Clear();
              return;
            }
            info.DbType = topnode.InnerText;

            topnode = node["typeFamily"];
            if (null == topnode)
            {
              m_storages.Clear();
              return;
            }
            if (!(m_stringToTypeFamily.TryGetValue(topnode.InnerText, out info.TypeFamily)))
            {
              m_storages.Clear();
              return;
            }

            topnode = node["performanceHardlimit"];
            if (null == topnode)
            {
              m_storages.Clear();
              return;
            }
            info.PerformanceHardlimit = Convert.ToInt32(topnode.InnerText);

            topnode = node["connectionsHardlimit"];
            if (null == topnode)
            {
              m_storages.Clear();
              return;
            }
            info.ConnectionsHardlimit = Convert.ToInt32(topnode.InnerText);

            topnode = node["maxPerformanceHardlimit"];
            if (null != topnode)
            {
              info.MaxPerformanceHardlimit = Convert.ToInt32(topnode.InnerText);
            }
            else
            {
              // The optional limits default to 1000 for performance and 256 for connections.
              info.MaxPerformanceHardlimit = 1000;
            }
            topnode = node["maxConnectionsHardlimit"];
            if (null != topnode)
            {
              info.MaxConnectionsHardlimit = Convert.ToInt32(topnode.InnerText);
            }
            else
            {
              info.MaxConnectionsHardlimit = 256;
            }

            // The default subfamily list is the single value 0, so each entry yields at least one
            // composed device type.
            string raidLevelStr = "0";
            topnode = node["typeSubfamily"];
            if (null != topnode)
            {
              raidLevelStr = topnode.InnerText;
            }


            topnode = node["guiName"];
            if (null != topnode)
            {
              info.GuiName = topnode.InnerText;
            }
            else
            {
              info.GuiName = info.DbType;
            }

            // Only the exact lowercase text other is translated, and this happens before the
            // duplicate check, so the check compares the translated name.
            if (info.GuiName == "other")
            {
              info.GuiName = tr("Other");
            }

            topnode = node["dualController"];
            if (null != topnode)
            {
              info.DualControllerSupport = Convert.ToBoolean(topnode.InnerText);
            }

            topnode = node["multipathSupport"];
            if (null != topnode)
            {
              info.MultipathSupport = Convert.ToBoolean(topnode.InnerText);
            }

            topnode = node["diskpoolSupport"];
            if (null != topnode)
            {
              info.DiskpoolSupport = Convert.ToBoolean(topnode.InnerText);
            }

            // check for duplicates
            foreach (TypeInfo val in m_storages.Values)
            {
              // A database type or GUI name already used by an earlier entry, the expert-mode one
              // included, empties the catalogue and ends Init.
              if (val.DbType == info.DbType)
              {
                m_storages.Clear();
                return;
              }
              if (val.GuiName == info.GuiName)
              {
                m_storages.Clear();
                return;
              }
            }

            // The entry joins the id and database-type indexes before its subfamilies are
            // converted, so a bad subfamily throws after this point and goes to the catch.
            m_storages.Add(info.IscsiDeviceType, info);
            m_storagesByDbType.Add(info.DbType, info);

            // Example: typeSubfamily "1,3" gives subfamilies 1 and 3, two DeviceTypeInfo
            // registrations and two keys in the device-type index, both pointing at this entry.
            string[] raidLevels = raidLevelStr.Split(',');
            foreach (string level in raidLevels)
            {
              int r = Convert.ToInt32(level, 10);
              info.TypeSubfamilies.Add(r);

              DTProtocol protocol = 0;

              switch (info.TypeFamily)
              {
                case TypeFamily.DIP:
                  protocol = DTProtocol.RcpPlus;
                  break;
                case TypeFamily.ESeries:
                  protocol = DTProtocol.ESeries;
                  break;
              }


              // The subfamily is shifted into bits 8 and up, above the id: id 5 with subfamily 3
              // gives Storage_Any OR 5 OR 0x300.
              DeviceType deviceType = DeviceType.Storage_Any | (DeviceType)info.IscsiDeviceType | (DeviceType)(r << 8);


              DeviceTypeInfo devTypeInfo = new DeviceTypeInfo(deviceType, 0x0000, DTPlatform.ISCSI, info.GuiName, protocol);
              info.Devicetype = deviceType;
              DeviceTypes.AddDeviceTypeInfo(devTypeInfo);

              // DIP names all register under the shared ISCSI_WSS_Any, and E-Series names under
              // their own composed type; other families register no name.
              switch (info.TypeFamily)
              {
                case TypeFamily.DIP:
                  DeviceTypes.RegisterTypeName(devTypeInfo.Name, DeviceType.ISCSI_WSS_Any);
                  break;
                case TypeFamily.ESeries:
                  DeviceTypes.RegisterTypeName(devTypeInfo.Name, devTypeInfo.DeviceType);
                  break;
              }

              m_storagesByDeviceType.Add(info.Devicetype, info);
            }
          }
        }
      }
      catch (Exception)
      {
        // Any exception, whether from the file, a conversion or a duplicate key, empties the id
        // index. Execution then reaches the alias step, which finds nothing.
        m_storages.Clear();
      }

      // Old database names are mapped to the current E-Series entries. If either entry is missing,
      // for example after the catalogue was cleared, that old name is not mapped.
      TypeInfo eseriesInfo;
      if (m_storages.TryGetValue(ISCSIDeviceType.NetApp_E2600, out eseriesInfo))
        m_storagesByDbType.Add(eseriesobsolete, eseriesInfo);
      if (m_storages.TryGetValue(ISCSIDeviceType.NetApp_E2600_DC, out eseriesInfo))
        m_storagesByDbType.Add(eseriesdcobsolete, eseriesInfo);
    }

    /// <summary>
    /// Get all iSCSI storage types which either visible (configurable) by XMl to the user, and display-able (=not obsolete)
    /// set attribute 'visible' to false to hide, but still support storage type.
    /// </summary>
    public static Dictionary<ISCSIDeviceType, TypeInfo> SupportedIscsiTypes
    {
      get
      {
        if (m_storages == null)
        {
          Init();
        }
        // Builds a new filtered dictionary on each call. Hidden types are missing from it but
        // still resolve through get, and adding or removing keys in the result leaves the
        // catalogue unchanged.
        return m_storages.Where((s) => { return s.Value.Visible; }).ToDictionary((kvp) => kvp.Key, (kvp) => kvp.Value);

      }
    }
    /// <summary>
    /// An unknown id gets a fresh default TypeInfo (family Undefined, empty names) that is not
    /// stored.
    /// </summary>
    public static TypeInfo get(ISCSIDeviceType devicetype)
    {
      TypeInfo val;
      if (m_storages.TryGetValue(devicetype, out val))
      {
        return val;
      }
      return new TypeInfo();
    }

    /// <summary>
    /// Searches the database-type index linearly and returns the key of the first entry with this
    /// GUI name. With no match it returns the database type of the Other entry, which throws
    /// KeyNotFoundException if no entry has the Other id.
    /// </summary>
    public static string getByGuiName(string guiName)
    {
      foreach (KeyValuePair<string, TypeInfo> kvp in m_storagesByDbType)
      {
        if (kvp.Value.GuiName == guiName)
        {
          return kvp.Key;
        }
      }
      return m_storages[ISCSIDeviceType.Other].DbType;
    }

    /// <summary>
    /// Unlike the other get overloads, an unknown name falls back to the Other entry, and throws
    /// KeyNotFoundException if that entry is absent.
    /// </summary>
    public static TypeInfo get(string dbType)
    {
      TypeInfo val;
      if (m_storagesByDbType.TryGetValue(dbType, out val))
      {
        return val;
      }
      return m_storages[ISCSIDeviceType.Other];
    }

    /// <summary>
    /// Matches only exact composed values from Init, with the id and subfamily bits together;
    /// anything else returns a fresh default TypeInfo.
    /// </summary>
    public static TypeInfo get(DeviceType deviceType)
    {
      TypeInfo val;
      if (m_storagesByDeviceType.TryGetValue(deviceType, out val))
      {
        return val;
      }
      return new TypeInfo();
    }

    /// <summary>
    /// Returns the first E-Series entry, in enumeration order, whose dual-controller and multipath
    /// flags match and whose subfamilies contain the given one; if none matches, it returns Other.
    /// Example: subfamily 2, dual true, multipath false needs DualControllerSupport true, 2 in
    /// TypeSubfamilies and MultipathSupport false.
    /// </summary>
    public static ISCSIDeviceType GetESeriesISCSIDeviceType(int subfamily, bool dual, bool supportsMultipathing)
    {
      foreach (KeyValuePair<ISCSIDeviceType, TypeInfo> kvp in m_storages)
      {
        TypeInfo info = kvp.Value;
        if (info.TypeFamily != TypeFamily.ESeries || info.DualControllerSupport != dual)
          continue;

        bool getNext = false;
        foreach (int iRaid in info.TypeSubfamilies)
        {
          if (iRaid == subfamily)
          {
            getNext = true;
            break;
          }
        }

        if (!getNext)
          continue;

        if (info.MultipathSupport == supportsMultipathing)
        {
          return kvp.Key;
        }
      }
      return ISCSIDeviceType.Other;
    }
  }
}
