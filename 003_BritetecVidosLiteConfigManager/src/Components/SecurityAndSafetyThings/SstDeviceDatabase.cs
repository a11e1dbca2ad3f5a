/*
 * Keeps a local XML record of each SST device seen: its name, ONVIF device id, app-management OS
 * version and features, and its app list. Update loads the record from disk if needed and compares
 * each qualifying device in a DeviceValueCollection with its stored entry. It rebuilds the entries
 * that differ and saves the whole file once if anything changed. Apps that disappear from a device
 * are kept with Removed set rather than dropped, so the record remembers them. Open, Save and
 * Close share the Devices dictionary, and IsOpen stops Open from rereading the file while it is
 * loaded.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Extensions;
using static Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.OnvifSettingsAppManagement;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.Components.SecurityAndSafetyThings
{
    public class SstDeviceDatabase
    {
        /// <summary>
        /// One device entry as stored in the file; ToXML writes it and Open reads it back using the
        /// same Device attributes and OnvifAppsInfo child element.
        /// </summary>
        public class DBDevice
        {
            public string             Name         { get; set; } = "";
            public string             OnvifDeviceId { get; set; } = "";
            public string             OsVersion    { get; set; } = "";
            public string             Features     { get; set; } = "";
            public List<AppInfo>      AppInfoList  { get; set; } = new List<AppInfo>();
            /// <summary>
            /// Cache of the EssentialDataSHA1 values in AppInfoList, filled by
            /// ContainsEssentialDataSHA1 on its first call with a non-empty list; it does not
            /// follow later changes to AppInfoList, which works here because Update replaces whole
            /// DBDevice objects instead of editing them.
            /// </summary>
            HashSet<string>           m_appInfoEssentialDataSHA1s = new HashSet<string>();


            // Here we try to optimize speed
            public bool ContainsEssentialDataSHA1(string essentialDataSHA1)
            {
                // This is a quick way to see if essentialDataSHA1 is already in the list.
                if (m_appInfoEssentialDataSHA1s.Count == 0)
                {
                    // The set is built only while it is empty, so with an empty AppInfoList it
                    // stays empty and every call rescans the list and answers false.
                    foreach (AppInfo appInfo in AppInfoList)
                    {
                        m_appInfoEssentialDataSHA1s.Add(appInfo.EssentialDataSHA1);
                    }
                }
                return m_appInfoEssentialDataSHA1s.Contains(essentialDataSHA1);
            }

            /// <summary>
            /// Name goes through SecurityElement.Escape so that quotes or ampersands in a device
            /// name cannot break its single-quoted attribute. Each app is written with
            /// ToXMLEssential inside OnvifAppsInfo, the element Open hands to
            /// AppInfo.ParseGetAppsInfo.
            /// </summary>
            public string ToXML()
            {
                StringBuilder sbOut = new StringBuilder();
                sbOut.AppendLine(string.Format("<Device Name='{0}' OnvifDeviceId='{1}' OsVersion='{2}' Features='{3}'>",
                                                SecurityElement.Escape(Name), OnvifDeviceId, OsVersion, Features));
                sbOut.AppendLine("<OnvifAppsInfo>");
                foreach (AppInfo appInfo in AppInfoList)
                {
                    sbOut.AppendLine(appInfo.ToXMLEssential());
                }
                sbOut.AppendLine("</OnvifAppsInfo>");
                sbOut.AppendLine("</Device>");
                return sbOut.ToString();
            }

            /// <summary>
            /// Returns the first app whose AppID matches exactly, including entries flagged
            /// Removed, or null when none does.
            /// </summary>
            public AppInfo GetAppInfo(string appId)
            {
                foreach (AppInfo appInfo in AppInfoList)
                {
                    if (appInfo.AppID == appId)
                    {
                        return appInfo;
                    }
                }
                return null;
            }

            public void RemoveApp(string appId)
            {
                foreach (AppInfo appInfo in AppInfoList)
                {
                    if (appInfo.AppID == appId)
                    {
                        AppInfoList.Remove(appInfo);
                        // Leaving the loop right after Remove is required, because continuing a
                        // foreach over a List that was just changed throws
                        // InvalidOperationException. Only the first matching entry is removed, and
                        // an unknown appId changes nothing.
                        break;
                    }
                }
            }
        } // End class DBDevice


        /// <summary>
        /// Keyed by OnvifDeviceId; Open and Update both keep each key equal to its entry's
        /// OnvifDeviceId.
        /// </summary>
        public Dictionary<string, DBDevice> Devices { get; } = new Dictionary<string, DBDevice>();

        string DbFileName         => "SstDeviceDatabase.xml";



        /// <summary>
        /// Returns true only when something changed and Save was called. Devices that are not SST
        /// systems or have no ONVIF device class are skipped. Example: a stored device lists apps A
        /// and B, and the camera now reports only A with unchanged data. No SHA1 is new, but B is
        /// missing and not yet Removed, so the entry is rebuilt as A plus B flagged Removed and
        /// saved. On the next call B is already Removed, so nothing is saved.
        /// </summary>
        public bool Update(DeviceValueCollection deviceValueCollection)
        {
            Open();

            bool shouldSave = false;
            foreach (IDevice device in deviceValueCollection.Keys)
            {
                if (!SstStore.IsSstDevice(device) || 
                    device.OnvifDeviceClass == null)
                {
                    continue;
                }

                ValueCollection valueCollection = deviceValueCollection.GetValueCollection(device);

                DBDevice dbDevice = null;

                bool shouldUpdate = false;
                // A device seen for the first time is stored straight away and forces a save.
                if (!Devices.TryGetValue(valueCollection.DeviceId, out dbDevice))
                {
                   dbDevice = CreateDBDevice(device, null, valueCollection);
                   Devices.Add(valueCollection.DeviceId, dbDevice);
                    shouldSave = true;
                }
                else
                {
                    // The EssentialDataSHA1s is a quick way to see if AppInfo is configured that we need to update.
                    string osVersion = device.OnvifDeviceClass.ServiceCapabilities.Get("AppMgmt.OsVersion");
                    string features  = device.OnvifDeviceClass.ServiceCapabilities.Get("AppMgmt.Features");
                    if (dbDevice.Name          != device.Name                    ||
                        dbDevice.OnvifDeviceId != valueCollection.DeviceId       ||
                        dbDevice.OsVersion     != osVersion                      ||
                        dbDevice.Features      != features)
                    {
                        shouldUpdate = true;
                    }
                    else
                    {
                        foreach (AppInfo appInfo in valueCollection.AppInfos)
                        {
                            if (!dbDevice.ContainsEssentialDataSHA1(appInfo.EssentialDataSHA1))
                            {
                                shouldUpdate = true;
                                break;
                            }
                        }

                        if (!shouldUpdate)
                        {
                            foreach (AppInfo appInfoOld in dbDevice.AppInfoList)
                            {
                                // Only apps not already flagged Removed count here, so a removal
                                // that is already recorded does not cause a rebuild and save on
                                // every call.
                                if (valueCollection.AppInfos.Where(d => d.AppID == appInfoOld.AppID).ToArray().Count() == 0
                                &&  !appInfoOld.Removed)
                                {
                                    // Removed
                                    shouldUpdate = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (shouldUpdate)
                    {
                        // Alert!! we overwrite the current here.
                        dbDevice = CreateDBDevice(device, dbDevice, valueCollection);
                        // The rebuilt entry lands under the same key, because CreateDBDevice takes
                        // its OnvifDeviceId from valueCollection.DeviceId, the key looked up
                        // above.
                        Devices[dbDevice.OnvifDeviceId] = dbDevice;
                        shouldSave                      = true;
                    }
                }
            }
            bool wasUpdated = false;
            if (shouldSave)
            {
                Save();
                wasUpdated = true;
            }

            return wasUpdated;
        }



        /// <summary>
        /// Removes appID from each listed device found in Devices and returns true if at least one
        /// such device was found, whether or not it had that app. Nothing is written to disk here;
        /// a later Save stores the change. Returns false for a null or empty appID or an empty
        /// list.
        /// </summary>
        public bool RemoveApps(string appID, List<string> deviceIDs)
        {
            if (string.IsNullOrEmpty(appID) ||
                deviceIDs.Count == 0)
            {
                return false;
            }

            bool hasUpdate = false;
            DBDevice dbDevice = null;
            foreach (string id in deviceIDs)
            {
                if (Devices.TryGetValue(id, out dbDevice))
                {
                    dbDevice.RemoveApp(appID);
                    hasUpdate = true;
                }
            }

            return hasUpdate;
        }



        public bool IsOpen { get; private set; }

        /// <summary>
        /// Does nothing while already open. On a file read error it logs and returns with Devices
        /// empty and IsOpen still false, so the next Update tries the file again. A file without a
        /// Devices element counts as an empty database and is opened.
        /// </summary>
        public void Open()
        {
            if (IsOpen)
            {
                return;
            }

            IsOpen = false;

            Devices.Clear();

            XmlDocumentResult xmlDocResult = XmlTools.GetXmlDocumentFromFile(SstStore.SstPath + "\\" + DbFileName, false);
            if (!string.IsNullOrEmpty(xmlDocResult.Error))
            {
                CmLog.Log(LoggingCategory.SSTStore, string.Format("SstDeviceDatabase:Open: {0}", xmlDocResult.Error));
                return;
            }

            XmlNode xmlDevices = OnvifTools.GetNode(xmlDocResult.XmlDocument.ChildNodes, "Devices");
            if (xmlDevices == null)
            {
                IsOpen = true;
                return;
            }

            foreach (XmlNode xmlChild in xmlDevices.ChildNodes)
            {
                if (xmlChild.LocalName == "Device")
                {
                    DBDevice dbDevice = new DBDevice()
                    {
                        Name          = OnvifTools.GetAttribute(xmlChild, "Name"),
                        OnvifDeviceId = OnvifTools.GetAttribute(xmlChild, "OnvifDeviceId"),
                        OsVersion     = OnvifTools.GetAttribute(xmlChild, "OsVersion"),
                        Features      = OnvifTools.GetAttribute(xmlChild, "Features"),
                    };


                    XmlNode xmlAppsInfo = OnvifTools.GetNode(xmlChild.ChildNodes, "OnvifAppsInfo");
                    if (xmlAppsInfo != null)
                    {
                        dbDevice.AppInfoList = AppInfo.ParseGetAppsInfo(xmlAppsInfo);
                    }

                    // Entries with no OnvifDeviceId are skipped, and when the file holds duplicate
                    // ids the first one wins.
                    if (!string.IsNullOrEmpty(dbDevice.OnvifDeviceId) &&
                         !Devices.ContainsKey(dbDevice.OnvifDeviceId))
                    {
                        Devices.Add(dbDevice.OnvifDeviceId, dbDevice);
                    }
                }
            }

            IsOpen = true;
        }

        /// <summary>
        /// Clearing IsOpen makes the next Open reload the file from disk.
        /// </summary>
        public void Close()
        {
            IsOpen = false;
            Devices.Clear();
        }

        /// <summary>
        /// Serialises every entry in Devices under a Devices root and writes it to
        /// SstPath\SstDeviceDatabase.xml. The text is first run through XmlTools.TryFormatXml; if
        /// that reports an error, nothing is written.
        /// </summary>
        public void Save()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<Devices>");
            foreach (var kvp in Devices)
            {
                sb.Append(kvp.Value.ToXML());
            }
            sb.AppendLine("</Devices>");


            string error;
            string buffer = XmlTools.TryFormatXml(sb.ToString(), out error, true);
            if (!string.IsNullOrEmpty(error))
            {
                CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.ERROR, string.Format("SstDeviceDatabase:Save: TryFormatXml eror: {0}", error));
                return;
            }

            FileTools.WriteFile(SstStore.SstPath + "\\" + DbFileName, buffer, out error);
            if (!string.IsNullOrEmpty(error))
            {
                CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.ERROR, string.Format("SstDeviceDatabase:Save: {0}", error));
            }

            CmLog.Log(LoggingCategory.SSTStore, "SstDeviceDatabase:Save: Save successfull.");
        }

        /// <summary>
        /// Builds a fresh entry from the device's current name, its AppMgmt capabilities and copies
        /// of the current apps, each with Removed cleared. When an old entry is given, each old app
        /// whose AppID no longer appears is appended again as a copy flagged Removed, so removed
        /// apps are carried forward from one rebuild to the next.
        /// </summary>
        DBDevice CreateDBDevice(IDevice device, DBDevice dbDeviceOld, ValueCollection valueCollection)
        {
            DBDevice dbDevice = new DBDevice() { Name          = device.Name, 
                                                 OnvifDeviceId = valueCollection.DeviceId };

            dbDevice.OsVersion = device.OnvifDeviceClass.ServiceCapabilities.Get("AppMgmt.OsVersion");
            dbDevice.Features  = device.OnvifDeviceClass.ServiceCapabilities.Get("AppMgmt.Features");

            foreach (AppInfo appInfoCur in valueCollection.AppInfos)
            {
                AppInfo appInfo = new AppInfo(appInfoCur) { Removed = false };
                dbDevice.AppInfoList.Add(appInfo);
            }


            if (dbDeviceOld != null)
            {
                // This is for removing.
                // Adding old again, but with Removed = true
                foreach (AppInfo appInfoOld in dbDeviceOld.AppInfoList)
                {
                    if (dbDevice.AppInfoList.Where(d => d.AppID == appInfoOld.AppID).ToArray().Count() == 0)
                    {
                        // Removed
                        AppInfo appInfo = new AppInfo(appInfoOld) { Removed = true};
                        dbDevice.AppInfoList.Add(new AppInfo(appInfo));
                    }
                }

            }

            return dbDevice;
        }

        /// <summary>
        /// Scans the values for a matching OnvifDeviceId instead of using the key; since keys equal
        /// ids, it finds the same entry a key lookup would, or returns null.
        /// </summary>
        public DBDevice Get(string deviceID)
        {
            foreach (var kvp in Devices)
            {
                if (kvp.Value.OnvifDeviceId == deviceID)
                {
                    return kvp.Value;
                }
            }
            return null;
        }
    }
}
