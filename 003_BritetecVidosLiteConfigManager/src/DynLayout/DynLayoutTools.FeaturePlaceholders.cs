using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Components.NetApp;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class DynLayoutTools
    {
        #region GPV-functions

        #region common

        /// <summary>
        /// Is mirroring enabled?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_mirrorenabled(ArrayList devices, IResourceView iResourceView, string key)
        {
            // An empty selection yields "0" rather than True or False, so callers must accept "0"
            // as a false value.
            if (devices.Count == 0) return "0";
            // The container is treated as flagging MultipleValue once devices report differing
            // values. For mirroring, a mixed selection counts as enabled, so the screen still
            // offers the setting.
            BoolValueContainer enabled = new BoolValueContainer();
            RcpPlusValue value;
            foreach (IDevice device in devices)
            {
                value = device.GetDeviceValue(RcppOpCodes.CONF_VIDEO_INPUT_FORMAT_EX_r);
                // Replies shorter than four bytes are skipped, so such a device does not change
                // the result.
                byte[] enabled_value = value.GetByteArray(1);
                if ((enabled_value != null) && (enabled_value.Length >= 4))
                {
                    // Only the lowest bit of the third byte decides the state: 3 reads as enabled
                    // and 2 as disabled.
                    enabled.Value = (enabled_value[2] % 2 == 1);
                    // Returning on the first disagreement stops the loop early. The check after
                    // the loop covers the same case when no early return happened.
                    if (enabled.MultipleValue)
                        return bool.TrueString;
                }
            }
            if (enabled.MultipleValue)
                return bool.TrueString;
            // If no device gave a usable reply, this returns the container's initial value.
            return enabled.Value.ToString();
        }

        /// <summary>
        /// Is roi supported?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_supportroi(ArrayList devices, IResourceView iResourceView, string key)
        {
            // An empty selection yields "0" rather than True or False.
            if (devices.Count == 0) return "0";
            // Unlike mirroring, a mixed selection here reads as unsupported. Devices that disagree
            // on the first reply byte hide the setting.
            ByteValueContainer maxwin = new ByteValueContainer();
            RcpPlusValue value = null;
            foreach (IDevice device in devices)
            {
                value = device.GetDeviceValue(RcppOpCodes.CONF_ROI_OPTIONS);

                byte[] maxwin_value = value.GetByteArray(1);
                if ((maxwin_value != null) && (maxwin_value.Length >= 1))
                {
                    maxwin.Value = maxwin_value[0];
                    if (maxwin.MultipleValue)
                        return bool.FalseString;
                }
            }
            if (maxwin.MultipleValue)
                return bool.FalseString;
            // Support means the first reply byte is above zero. For example, 0 gives False and 4
            // gives True.
            return (maxwin.Value > 0).ToString();
        }

        /// <summary>
        /// Is ipmatrix2configpermitted?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_ipmatrix2configpermitted(ArrayList devices, IResourceView iResourceView, string key)
        {
            // This is shown only for a single selection. Zero or several devices always give
            // False.
            if (devices.Count != 1)
                return bool.FalseString;
            RcppDeviceIpAddress thisDeviceIp = new RcppDeviceIpAddress(((IDevice)devices[0])
                .GetDeviceValue(RcppOpCodes.DEVICE_IP_ADDRESS_r).GetByteArray(0));
            ConfDecoderGroup grps = new ConfDecoderGroup(((IDevice)devices[0])
                .GetDeviceValue(RcppOpCodes.CONF_DECODER_GROUP_r).GetByteArray(0));
            // True only when the first decoder-group entry carries this device's own IPv4 address.
            // An empty group list gives False.
            if ((grps.Items.Count > 0) && (grps.Items[0].IP == thisDeviceIp.Ipv4Address))
                return bool.TrueString;
            return bool.FalseString;
        }

        /// <summary>
        /// Is DHCP enabled?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_dhcpenabled(ArrayList devices, IResourceView iResourceView, string key)
        {
            // One device reporting 0 in the first byte is enough to make the whole selection
            // False. Any non-zero value counts as enabled.
            if (devices.Count == 0) return bool.FalseString;
            RcpPlusValue rcpvalue;
            foreach (IDevice dev in devices)
            {
                rcpvalue = dev.GetDeviceValue(RcppOpCodes.CONF_DHCP_VAL_r);
                if (rcpvalue.GetByte(0) == 0)
                    return bool.FalseString;
            }
            return bool.TrueString;
        }

        /// <summary>
        /// Returns the current language
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of language</returns>
        private static string GPV_trfilelang(ArrayList devices, IResourceView iResourceView, string key)
        {
            // An unset or empty language file falls back to "en".
            if (string.IsNullOrEmpty(Translator.LanguageFile))
                return "en";
            return Translator.LanguageFile;
        }

        #endregion common

        #region MTP / MTV
        /// <summary>
        /// Gets the number of manipulation detection alarms supported by the device(s)
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of the minimum number of manipulation alarms supported.</returns>
        private static string GPV_nbrofmanipulationalarms(ArrayList devices, IResourceView iResourceView, string key)
        {
            //Start with 0
            if (devices.Count == 0) return "0";

            // Maps each reported alarm count to the number of devices reporting it. SortedList
            // keeps the keys in ascending order.
            SortedList<int, int> alarm_count = new SortedList<int, int>();
            RcpPlusValue value = null;

            foreach (IDevice dev in devices)
            {
                int alarm_nbr = 0;
                int list_entry = 0;
                value = dev.GetDeviceValue(RcppOpCodes.CONF_NBR_OF_MANIPULATION_ALARMS);
                alarm_nbr = value.GetInt(0);
                // TryGetValue leaves list_entry at 0 when the key is missing. The first sighting
                // is therefore stored as 1, and later ones are incremented.
                if (!alarm_count.TryGetValue(alarm_nbr, out list_entry))
                {
                    alarm_count.Add(alarm_nbr,1);
                }
                else
                {
                    list_entry++;
                    alarm_count[alarm_nbr] = list_entry;
                }
            }
            //Find the nbr of alarm givers that all devices supports.
            //Loops the {x = nbr of alarms, y = nbr of devices supporting x}
            foreach (KeyValuePair<int, int> count in alarm_count)
            {
                //if the nbr of devices supporting x == nbr of devices
                if (count.Value == devices.Count)
                {
                    // A key is returned only when every device reported that same value. For
                    // example, 4,4,4 gives "4", while 4,4,8 falls through to "0".
                    return count.Key.ToString();
                }
            }
            
            //Alright..they don't support the same nbr, no trigger should show
            return "0";
        }
        #endregion MTP / MTV

        #region SceneMode
        /// <summary>
        /// Are Scene Modes supported?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_SceneModeV1(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Scene mode V1 and V2 split devices by type and firmware. For the tracking types, V1
            // applies below 1808 and V2 at 1808 or above.
            if (devices.Count == 0) return bool.FalseString;
            BoolValueContainer enabled = new BoolValueContainer();
            foreach (IDevice device in devices)
            {
                switch (device.Type)
                {
                    case DeviceType.MovingTargetView: //MTV
                    case DeviceType.MovingTargetViewPro: //MTVP
                    case DeviceType.MTVDZoomNetworkCamera: //MTV D-Zoom
                    case DeviceType.Unitracker: //MTV-C
                    case DeviceType.UF:
                        // For this group, V1 is available only below firmware 1808. At 1808 and
                        // above they move to V2.
                        enabled.Value = device.SWVersionInt < 1808;
                        break;
                    case DeviceType.MovingTargetPanner: //MTP
                    case DeviceType.MovingTargetPannerII: //MTP-II
                    case DeviceType.UniPiper: //MTP-C
                    case DeviceType.MTPIIDZoomNetworkCamera: //DInion 5000HD
                    case DeviceType.MTPIIDZoomNetworkCamera2: //DInion 5000HD-II
                    case DeviceType.IPDome_HD: //IP Dome HD
                        // This group always supports V1, whatever the firmware.
                        enabled.Value = true;
                        break;
                    default:
                        // Other types follow the same firmware split as the first group.
                        enabled.Value = device.SWVersionInt < 1808;
                        break;
                }
            }

            // A selection that mixes supporting and non-supporting devices gives False, as does an
            // empty container.
            return ((enabled.MultipleValue == false) && enabled.Value).ToString();
        }

        /// <summary>
        /// Does this device have IntelligentStreaming?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_HasIntelligentStreaming(ArrayList devices, IResourceView iResourceView, string key)
        {
            bool hasIntelligentStreaming = true;
            foreach (IDevice device in devices)
            {
                RcpPlusValue rcpvalue = device.GetDeviceValue(RcppOpCodes.CONF_ENC_DYN_SCENE_CTRL_OPTIONS);
                byte[] supported = rcpvalue.GetByteArray(0);
                // A missing, empty or zero first byte marks the device as lacking the feature. The
                // flag starts true, so every device must report support.
                if ((supported == null) || (supported.Length < 1) || (supported[0] == 0))
                {
                    hasIntelligentStreaming = false;
                }
            }
            return hasIntelligentStreaming.ToString();
        }

        /// <summary>
        /// Are Scene Modes supported?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_SceneModeV2(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Every device must land on true for V2 to show. A mix of types or firmware levels
            // gives False.
            if (devices.Count == 0) return bool.FalseString;
            BoolValueContainer enabled = new BoolValueContainer();
            foreach (IDevice device in devices)
            {
                switch (device.Type)
                {
                    case DeviceType.MovingTargetView: //MTV
                    case DeviceType.MovingTargetViewPro: //MTVP
                    case DeviceType.MTVDZoomNetworkCamera: //MTV D-Zoom
                    case DeviceType.Unitracker: //MTV-C
                    case DeviceType.UF:
                        enabled.Value = device.SWVersionInt >= 1808;
                        break;
                    case DeviceType.MovingTargetPanner: //MTP
                    case DeviceType.MovingTargetPannerII: //MTP-II
                    case DeviceType.UniPiper: //MTP-C
                    case DeviceType.MTPIIDZoomNetworkCamera: //DInion 5000HD
                    case DeviceType.MTPIIDZoomNetworkCamera2: //DInion 5000HD-II
                    case DeviceType.IPDome_HD: //IP Dome HD
                    case DeviceType.AutoDome_HD:
                    case DeviceType.AutoDome_HD_2:
                    case DeviceType.CPP7Network_HD720p:
                    case DeviceType.FHDTeleOptics:
                        // These types never get V2. This includes several that V1 does not list.
                        enabled.Value = false;
                        break;
                    default:
                        // Unlisted types always use V2 here. In V1 they depend on firmware.
                        enabled.Value = true;
                        break;
                }
            }
            return ((enabled.MultipleValue == false) && enabled.Value).ToString();
        }
        #endregion SceneMode

        /// <summary>
        /// Is write protection supported?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_WriteProtectionSupported(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;

            RcpPlusValue rcpvalue = null;
            foreach (IDevice device in devices)
            {
                rcpvalue = device.GetDeviceValue(RcppOpCodes.SSD_CAPABILITIES);
                // A zero 32-bit value from any one device makes the whole selection False.
                if (rcpvalue.GetUInt32(0) == 0) return bool.FalseString;
            }
            return bool.TrueString;
        }

        /// <summary>
        /// Is SST fimware?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_IsSstSystem(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;

            ConfDeviceCapabilities conf;
            foreach (IDevice device in devices)
            {
                // Devices without RCP+ capabilities count as non-SST, so the selection gives
                // False.
                if (!device.Capabilities.TryGetRcpp(out conf)) return bool.FalseString;
                if (!conf.IsSastSystem) return bool.FalseString;
            }
            return bool.TrueString;
        }

        /// <summary>
        /// Get root config type
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>Root config type</returns>
        private static string GPV_root_system_config_type(ArrayList devices, IResourceView iResourceView, string key)
        {
            // This does not depend on the selection and reads the global root system
            // configuration.
            return SystemConfigCollection.RootSystemConfig.Type.ToString();
        }

        /// <summary>
        /// Is ForcePwdMode active?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        public static string GPV_IsInForcePwdMode(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;

            // The counter must reach the device count at the end. Any device skipped by the state
            // or firmware filters therefore forces False.
            int forcePwdCounter = 0;
            foreach (IDevice device in devices)
            {
                // Devices still loading their initial values are not counted, so the mode stays
                // hidden until loading completes.
                InitialValuesState[] allowed = new InitialValuesState[] { InitialValuesState.PartialComplete, InitialValuesState.Complete };
                if (allowed.Contains(device.InitialValuesState))
                { 
                    // stg manager 2 family has written up to all versions tested with device manager new (they all got fixed)
                    bool isStgMgr2WithNewFW = (device.IsStorageManagerFamily && (device.SWVersionInt >= 1024));
                    // first "official" release of eol devices with fixed behavior
                    bool isNetworkCamera3WithNewFW = (device.SWVersionInt >= 1584);
                    // all other devices (network camera 3-4) are not possible to lock on significant devices (only on ibis3 and other excluded devices)
                    if (isStgMgr2WithNewFW || isNetworkCamera3WithNewFW)
                    { 
                        if (device.Capabilities.IsInForcePwdMode) forcePwdCounter++;
                    }
                }
            }

            // All devices must be counted; one unqualified device gives False.
            if (forcePwdCounter != devices.Count) return bool.FalseString;
            return bool.TrueString;
        }

        /// <summary>
        /// Is UPnP supported?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        public static string GPV_UpnpSupported(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;


            int supportCounter = 0;
            foreach (IDevice device in devices)
            {                
                #region FW check
                // Any device below firmware 1040 ends the check at once, even a client-side one.
                if (device.SWVersionInt < 1040) return bool.FalseString;
                #endregion FW check

                #region Android Version check
                DTPlatform thisDeviceType = device.TypeInfo.Platform;

                // Even if the device doesn't return any UPnP values, these have fixed values:
                bool clientSide = ((thisDeviceType == DTPlatform.AndroidVisual7Client) ||
                    (thisDeviceType == DTPlatform.AndroidVisual7ARMClient) ||
                    (thisDeviceType == DTPlatform.AndroidVisual5Client) ||
                    (thisDeviceType == DTPlatform.AndroidVisual5ARMClient) ||
                    (thisDeviceType == DTPlatform.ConferenceStation));
                
                // Client platforms count as supporting without any query of their values.
                if (clientSide == true)
                {
                    supportCounter++;
                    #region Client
                    continue;
                    #endregion Client
                }
                #endregion Android Version check

                #region other check
                {
                    #region CPP6+
                    // Only JSON-scheme devices are queried. Devices of any other scheme are not
                    // counted, so they make the final comparison fail.
                    if (device.TypeInfo.TypeScheme == TypeSchemeEn.RcppDeviceIDjson)
                    {
                        ConfDeviceCapabilities conf;
                        if (!device.Capabilities.TryGetRcpp(out conf)) return bool.FalseString;

                        // An explicit lack of UPnP support on one device rejects the whole
                        // selection at once.
                        if (!conf.UPNPSupport) return bool.FalseString;
                        
                        supportCounter++;
                        continue;
                    }
                    #endregion CPP6+
                }
                #endregion other check
            }
            // Every device must have been counted by one of the two branches above.
            if (supportCounter != devices.Count) return bool.FalseString;
            
            return bool.TrueString;
        }

        /// <summary>
        /// Is rcpp 0x0d1f supported
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        public static string GPV_rcpp_0x0d1f_supported(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;

            int supportCounter = 0;
            foreach (IDevice device in devices)
            {
                // This relies on the DTPlatform enum order, taking everything from CPP5 to CPP7
                // inclusive. The firmware threshold 0x784 is 1924 in decimal.
                if ((device.TypeInfo.Platform >= DTPlatform.CPP5) && (device.TypeInfo.Platform <= DTPlatform.CPP7) && 
                    (device.SWVersionInt >= 0x784)) supportCounter++;
            }
            if (supportCounter != devices.Count) return bool.FalseString;
            return bool.TrueString;
        }
        #region Storage life manager
        #region slm_UX

        /// <summary>
        /// Is ports "x" supported?  Based on available ports
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_iscsiport(ArrayList devices, IResourceView iResourceView, string key)
        {
            string result = bool.FalseString;
            // The key carries a one-based port number after a 9-character prefix. For example,
            // "iscsiport2" parses to 2.
            if ((devices.Count == 0) || (key.Length == 0)) return result;

            int port = 0;
            // A key too short or not numeric makes Substring or ToInt32 throw. The catch turns
            // that into False.
            try { port = Convert.ToInt32(key.Substring(9)); }
            catch { return result; }
            // Zero or negative port numbers are rejected before any device is checked.
            if (port <= 0) return result;

            int portCounter = 0;
            foreach (IDevice device in devices)
            {
                IscsiDevice iscsiDev = device as IscsiDevice;
                if ((iscsiDev != null) && (iscsiDev.Controller != null) && (iscsiDev.Controller.Driver != null))
                {
                    // A device qualifies if any one of its driver ports has at least that many
                    // iSCSI ports. Port 3 needs a driver port with three or more entries.
                    if (iscsiDev.Controller.Driver.Ports.Any
                        (c => c.IscsiPort.Count() >= port))
                    {
                        portCounter++;
                    }
                }
            }

            // Non-iSCSI devices and devices with no controller or driver are not counted, so any
            // of them gives False.
            if (portCounter == devices.Count)
            {
                result = bool.TrueString;
            }
            return result;
        }

        /// <summary>
        /// Is dual controller supported?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_IsDualController(ArrayList devices, IResourceView iResourceView, string key)
        {
            string result = bool.FalseString;
            // The key itself is not used beyond this check, but an empty key still gives False.
            if ((devices.Count == 0) || (key.Length == 0)) return result;

            int dualCounter = 0;
            foreach (IDevice device in devices)
            {
                IscsiDevice iscsiDev = device as IscsiDevice;
                // The null checks come first so that devices without a driver are skipped rather
                // than dereferenced.
                if ((iscsiDev != null) && (iscsiDev.Controller != null) && (iscsiDev.Controller.Driver != null) &&
                    (iscsiDev.Controller.Driver.ESeriesDevice.IsDualControllerStorageArrayC))
                {
                    dualCounter++;
                }
            }

            if (dualCounter == devices.Count)
            {
                result = bool.TrueString;
            }

            return result;
        }
        #endregion slm_UX
        #endregion Storage life manager

        #region ImagePipe
        /// <summary>
        /// Do all devices have image pipe features?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_HasImagePipeFeatures(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;

            foreach (IDevice device in devices)
            {
                if (!DeviceTools.HasImagePipeFeatures(device)) return bool.FalseString;
            }
            return "true";
        }

        /// <summary>
        /// Is an IR illuminator present on a multi selection?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_IrIlluminatorNative(ArrayList devices, IResourceView iResourceView, string key)
        {
            // This variant applies only to multi-selections. Single selections go through
            // GPV_IrIlluminatorWeb.
            if (devices.Count <= 1) return bool.FalseString;

            return IRIlluminatorPresent(devices, iResourceView).ToString();
        }

        /// <summary>
        /// Is an IR illuminator present on a multi selection of supported devices?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_IrIlluminatorMultiselectDevice(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count <= 1) return bool.FalseString;
            if (!IRIlluminatorPresent(devices, iResourceView)) return bool.FalseString;

            foreach (IDevice device in devices)
            {
                int productId = device.TypeInfo.ProductID;
                // Every selected device must have product ID 89 or 115. Any other ID hides the
                // setting.
                if ((productId != 89) && (productId != 115)) return bool.FalseString;
            }
            return bool.TrueString;
        }

        /// <summary>
        /// Is an IR illuminator present on a multi selection of supported cameras?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_IrIlluminatorMultiselectCamera(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count <= 1) return bool.FalseString;
            if (!IRIlluminatorPresent(devices, iResourceView)) return bool.FalseString;

            foreach (IDevice device in devices)
            {
                // Every selected device must have product ID 111.
                if (device.TypeInfo.ProductID != 111) return bool.FalseString;
            }
            return bool.TrueString;
        }

        /// <summary>
        /// Is an IR illuminator present on a single device?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_IrIlluminatorWeb(ArrayList devices, IResourceView iResourceView, string key)
        {
            // This covers exactly one device and is the counterpart of the multi-selection
            // variants.
            if (devices.Count != 1) return bool.FalseString;

            return IRIlluminatorPresent(devices, iResourceView).ToString();
        }

        /// <summary>
        /// Checks whether all target cameras have an IR illuminator
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <returns>True if all target cameras have an IR illuminator</returns>
        private static bool IRIlluminatorPresent(ArrayList devices, IResourceView iResourceView)
        {
            // The device list is used only for this emptiness check. The cameras checked below
            // come from the resource view's targets.
            if (devices.Count == 0) return false;

            foreach (ISubDevice camera in iResourceView.Targets.Cameras)
            {
                ConfDeviceCapabilities conf;
                // A camera whose device lacks RCP+ capabilities makes the whole check False.
                if (!camera.Device.Capabilities.TryGetRcpp(out conf)) return false;

                // Image pipe features are looked up per camera ID, so a device with several
                // cameras is checked camera by camera.
                ImagePipeFeatures features = conf.ImagePipeFeaturesCollection.GetItem((ushort)camera.ID);
                if (features != null)
                {
                    // A camera passes if the features report an illuminator or IlluminatorSetup
                    // accepts its device. Without a features entry, only IlluminatorSetup decides.
                    if (!features.IRIlluminatorPresent && !IlluminatorSetup(camera.Device)) return false;
                }
                else if (!IlluminatorSetup(camera.Device))
                {
                    return false;
                }
            }
            // With no target cameras at all, the loop does not run and this returns True.
            return true;
        }
        #endregion ImagePipe

        #region videoinputx
        /// <summary>
        /// Is videoinputx supported?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_videoinputx(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;

            // The number follows a 10-character prefix. For example, "videoinput2" asks whether
            // every device has at least two video inputs.
            if (key.Length == 0) return bool.FalseString;
            int selectedInput = 0;
            try { selectedInput = Convert.ToInt32(key.Substring(10)); }
            catch { return bool.FalseString; }

            foreach (IDevice device in devices)
            {
                // The number is compared as a count, so 0 or negative values always pass.
                if (selectedInput > device.Capabilities.VideoInputCount) return bool.FalseString;
            }
            return bool.TrueString;
        }
        #endregion videoinputx

        #region videooutputx
        /// <summary>
        /// Is videooutputx supported?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_videooutputx(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;

            if (key.Length == 0) return bool.FalseString;
            int selectedInput = 0;
            // The number is read from character 11 onwards, and parse failures give False.
            try { selectedInput = Convert.ToInt32(key.Substring(11)); }
            catch { return bool.FalseString; }

            foreach (IDevice device in devices)
            {
                // The number is compared as a count, so 0 or negative values always pass.
                if (selectedInput > device.Capabilities.VideoOutputCount) return bool.FalseString;
            }
            return bool.TrueString;
        }
        #endregion videooutputx

        #region audioinputx
        /// <summary>
        /// Is audioinputx supported?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_audioinputx(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;

            if (key.Length == 0) return bool.FalseString;
            int selectedInput = 0;
            // The number follows a 10-character prefix. For example, "audioinput1" needs at least
            // one audio input on every device.
            try { selectedInput = Convert.ToInt32(key.Substring(10)); }
            catch { return bool.FalseString; }

            foreach (IDevice device in devices)
            {
                if (selectedInput > device.Capabilities.AudioInputCount) return bool.FalseString;
            }
            return bool.TrueString;
        }
        #endregion audioinputx

        #region audiooutputx
        /// <summary>
        /// Is audiooutputx supported?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_audiooutputx(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;

            if (key.Length == 0) return bool.FalseString;
            int selectedInput = 0;
            // The number follows an 11-character prefix. For example, "audiooutput1" needs at
            // least one audio output per device.
            try { selectedInput = Convert.ToInt32(key.Substring(11)); }
            catch { return bool.FalseString; }

            foreach (IDevice device in devices)
            {
                if (selectedInput > device.Capabilities.AudioOutputCount) return bool.FalseString;
            }
            return bool.TrueString;
        }
        #endregion audiooutputx

        #region digitalinputx
        /// <summary>
        /// Is digitalinputx supported?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_digitalinputx(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;

            if (key.Length == 0) return bool.FalseString;
            int selectedInput = 0;
            // The number follows a 12-character prefix. For example, "digitalinput4" needs four or
            // more digital inputs on every device.
            try { selectedInput = Convert.ToInt32(key.Substring(12)); }
            catch { return bool.FalseString; }

            foreach (IDevice device in devices)
            {
                if (selectedInput > device.Capabilities.DigitalInputCount) return bool.FalseString;
            }
            return bool.TrueString;
        }
        #endregion digitalinputx

        #region digitaloutputx
        /// <summary>
        /// Is digitaloutputx supported?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_digitaloutputx(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;

            if (key.Length == 0) return bool.FalseString;
            int selectedInput = 0;
            // The number follows a 13-character prefix. For example, "digitaloutput2" needs two or
            // more digital outputs.
            try { selectedInput = Convert.ToInt32(key.Substring(13)); }
            catch { return bool.FalseString; }

            foreach (IDevice device in devices)
            {
                if (selectedInput > device.Capabilities.DigitalOutputCount) return bool.FalseString;
            }
            return bool.TrueString;
        }
        #endregion digitaloutputx

        #region bdt_x
        private static string GPV_bdt_Name(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;

            if (key.Length == 0) return bool.FalseString;
            // The text after "bdt_" is compared with the lower-cased BiCom type name. The key part
            // must therefore be lower case to ever match.
            string wantedName = key.Substring(4);

            foreach (IDevice device in devices)
            {
                BiComDeviceProperties bic;
                // Devices without BiCom properties make the selection False.
                if (!device.Capabilities.TryGetBiCom(out bic)) return bool.FalseString;
                if (bic.Type.ToString().ToLower() != wantedName)
                {
                    return bool.FalseString;
                }
            }

            return bool.TrueString;
        }
        #endregion bdt_x

        #region g4ad
        /// <summary>
        /// Is IO available?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_g4ad_isioavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsIOAvailable(devices).ToString();
        }

        /// <summary>
        /// Is VCA available?
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_g4ad_isvcaavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsVCAAvailable(devices).ToString();
        }

        /// <summary>
        /// Has PTZ support
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_g4ad_hasptz(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsPTZAvailable(devices).ToString();
        }

        /// <summary>
        /// Is UnityHead unit
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_g4ad_isunityhead(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsUnityHead(devices).ToString();
        }

        /// <summary>
        /// Is unit NTSC
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_g4ad_isntsc(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsNTSC(devices).ToString();
        }

        /// <summary>
        /// Is unit PAL
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_g4ad_ispal(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsPAL(devices).ToString();
        }

        /// <summary>
        /// Is unit standard head
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_g4ad_isstandard(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsStandard(devices).ToString();
        }

        /// <summary>
        /// Is unit basic
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_g4ad_isbasic(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsBasic(devices).ToString();
        }

        /// <summary>
        /// Is unit Unity
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_g4ad_isunity(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsUnity(devices).ToString();
        }

        /// <summary>
        /// Is unit DayNight
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_g4ad_isdaynight(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIsDayNight(devices).ToString();
        }

        /// <summary>
        /// Is unit 36x head
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_g4ad_is36xhead(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIs36XHead(devices).ToString();
        }

        /// <summary>
        /// Is unit 18x color
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of bool</returns>
        private static string GPV_g4ad_is18xcolor(ArrayList devices, IResourceView iResourceView, string key)
        {
            return G4ADIs18xColor(devices).ToString();
        }
        #endregion g4ad

        #region MaxBitRateBps and TargetBitRateBps
        /// <summary>
        /// Decides the maximum bit rate for the platforms
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of max bit rate allowed</returns>
        private static string GPV_maxBitRateForPlatform(ArrayList devices, IResourceView iResourceView, string key)
        {
            // The flag is true only while every device has RCP+ capabilities on CPP5 or a later
            // platform. An empty selection keeps it true and yields "50000".
            bool old = true;
            foreach (IDevice dev in devices)
            {
                ConfDeviceCapabilities conf;
                if (!dev.Capabilities.TryGetRcpp(out conf))
                {
                    old = false;
                    break;
                }
                // This relies on DTPlatform ordering, so any platform that sorts before CPP5
                // lowers the limit.
                if (conf.PlatformType < DTPlatform.CPP5)
                {
                    old = false;
                    break;
                }
            }
            if (!old)
            {
                // One device without RCP+ capabilities, or one on an older platform, limits the
                // whole selection to 27500.
                return "27500";
            }
            return "50000"; //CPP5
        }

        /// <summary>
        /// Decides the target bit rate for the platforms
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of target bit rate allowed</returns>
        private static string GPV_targetBitRateForPlatform(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Only CPP6 qualifies here, not later platforms. An empty selection keeps the flag
            // true and yields "50000".
            bool old = true;
            foreach (IDevice dev in devices)
            {
                ConfDeviceCapabilities conf;
                if (!dev.Capabilities.TryGetRcpp(out conf))
                {
                    old = false;
                    break;
                }
                if (conf.PlatformType != DTPlatform.CPP6)
                {
                    old = false;
                    break;
                }
            }
            if (!old)
            {
                // One device that is not on CPP6 limits the whole selection to 25000.
                return "25000";
            }
            return "50000"; //CPP6
        }
        #endregion MaxBitRateBps and TargetBitRateBps

        #region STREAMING

        /// <summary>
        /// Get the needed streaming port increment to support dual/triple streams
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of port increment</returns>
        private static string GPV_streamingPortIncrement(ArrayList devices, IResourceView iResourceView, string key)
        {
			// The oldest firmware in the selection decides. Below 1424 ports step by 1, otherwise
			// by 2.
			return RcppUtil.GetMinimalFirmwareVersion(devices) < 1424 ? "1" : "2";
        }

        #endregion STREAMING

        #region Encode

        /// <summary>
        /// Get the GOP structure text
        /// </summary>
        /// <param name="devices">List of devices</param>
        /// <param name="iResourceView">IResourceView interface instance</param>
        /// <param name="key">Current key</param>
        /// <returns>String representation of GOP structure text</returns>
        private static string GPV_gopStructureStarlight(ArrayList devices, IResourceView iResourceView, string key)
        {
            // The option list uses value=label pairs separated by "|". A selection containing that
            // model is limited to IP only.
            return RcppUtil.ContainsDevice(devices, new string[] { "DINION_starlight_8000_5MP_vid04" }) ? "0=IP" : "0=IP|1=IBP|2=IBBP";
        }

        #endregion Encode

        public static string GPV_mintlsversionsupported(ArrayList devices, IResourceView iResourceView, string key)
        {
            // An empty selection yields True.
            foreach(IDevice device in devices)
            {
                // Every device needs firmware 1600 or later. The listed platforms must also reach
                // 2096.
                if(device.SWVersionInt < 1600)
                {
                    return bool.FalseString;
                }
                DTPlatform platform = device.TypeInfo.Platform;
                if (platform == DTPlatform.AndroidVisual9Client || // MuralWorks 9
                    platform == DTPlatform.AndroidVisual8Client || // CM9
                    platform == DTPlatform.UnknownAndroidVisual || // Assume CM7 for instances with missing .tri file
                    platform == DTPlatform.AndroidVisualPlayerX)   // iOS and Web App 
                {
                    // For these platforms 1600 is not enough. For example, firmware 2000 passes
                    // the general check but fails here.
                    if (device.SWVersionInt < 2096)
                    {
                        return bool.FalseString;
                    }

                }
            }
            return bool.TrueString;
        }

        private static string GPV_dualrecording(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (IDevice device in devices)
            {
                ConfDeviceCapabilities conf;
                // Devices without RCP+ capabilities are handled like devices reporting recorder
                // version 0.
                if (!device.Capabilities.TryGetRcpp(out conf) || conf.Recorder.RecorderVersion == 0)
                {
                    // Without recorder information, cameras and that client type reject the
                    // selection. Any other device is skipped and does not block True.
                    if (device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera))
                    {
                        return bool.FalseString;
                    }
                    else if(device.Type == DeviceType.AndroidClientMobileNetwork)
                    {
                        return bool.FalseString;
                    }
                    continue;
                }
                // A device with a recorder must explicitly list dual recording among its modes.
                if (!conf.Recorder.SupportedRecorderMode(RcppTools.Recorder.RecorderModeEn.DualRecording))
                {
                    return bool.FalseString;
                }
            }

            // This is also reached for an empty selection, or when every device was skipped above.
            return bool.TrueString;
        }
        #endregion GPV-functions
    }
}
