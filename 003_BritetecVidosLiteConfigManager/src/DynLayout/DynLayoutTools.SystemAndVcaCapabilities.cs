/*
 * Computes the string values that a dynamic layout reads for the current selection. Each value is
 * built from the selected devices, the resource view and its cameras, and the shared system
 * configuration, device and settings stores. Flags come back as "True" or "False". Text values are
 * empty when nothing applies, and use a marker such as "__MULTIPLE__", "<multiple>" or
 * Translations.Multiple when the selected devices disagree. The VCA methods read each camera's
 * current profile through VcaConfig and block until it completes. The composite checks
 * (GPV_hasGlobalChange, GPV_hasTamper) call other methods here in a fixed order, where an early
 * answer can decide the result before later checks run.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Web;
using System.Security.Cryptography.X509Certificates;

using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.RcppTools;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class DynLayoutTools
    {
        /// <summary>
        /// "True" only when the view is a LineResourceView; a null view or any other view type
        /// gives "False".
        /// </summary>
        private static string GPV_gridview(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null)
                return bool.FalseString;   
            if (iResourceView is LineResourceView)
                return bool.TrueString;
            return bool.FalseString;
        }

        /// <summary>
        /// "True" only when the view shows the SystemDevices resource; a null view gives "False".
        /// </summary>
        private static string GPV_resview_systemdevices(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null)
                return bool.FalseString;
            if (iResourceView.Resource == CM_Resource.SystemDevices)
                return bool.TrueString;
            return bool.FalseString;
        }

        /// <summary>
        /// Returns the root system config device's IP address only when the root config type is
        /// server; otherwise returns an empty string.
        /// </summary>
        private static string GPV_dbserver(ArrayList devices, IResourceView iResourceView, string key)
        {
            return SystemConfigCollection.IsRootSystemConfigTypeServer ? SystemConfigCollection.RootSystemConfig.Device.URL.IpAddress : "";
        }

        /// <summary>
        /// If the targets have any parent devices, the answer is "False" before the current config
        /// is looked at. Otherwise the answer is "True" only for a config that exists and is not
        /// ReadOnly. bool.ToString() yields the same "True"/"False" text as the bool.TrueString and
        /// bool.FalseString constants.
        /// </summary>
        private static string GPV_isdbwritable(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView.Targets.Parents != null && iResourceView.Targets.Parents.Devices.Count() > 0)
                return bool.FalseString;

            var currConfig = iResourceView.CurrentISystemConfig;

            return (currConfig != null && !currConfig.ReadOnly).ToString();
        }

        /// <summary>
        /// No devices gives an empty string, one device gives its HttpUrl, and more than one gives
        /// the "__MULTIPLE__" marker.
        /// </summary>
        private static string GPV_device_http_url(ArrayList devices, IResourceView iResourceView, string key)
        {
            switch (devices.Count)
            {
                case 0: return "";
                case 1:
                    return ((IDevice)devices[0]).HttpUrl;

                default: return "__MULTIPLE__";
            }
        }      

        /// <summary>
        /// Same shape as the HTTP URL lookup, but the multi-device marker here is
        /// "&lt;multiple&gt;", not "__MULTIPLE__", so callers must compare against the marker this
        /// method returns.
        /// </summary>
        private static string GPV_device_mac(ArrayList devices, IResourceView iResourceView, string key)
        {
            switch (devices.Count)
            {
                case 0: return "";
                case 1: return ((IDevice)devices[0]).MacAddress;

                default: return "<multiple>";
            }
        }

        /// <summary>
        /// With exactly one device, returns that device's URL ID; several devices give
        /// "__MULTIPLE__".
        /// </summary>
        private static string GPV_device_url_id(ArrayList devices, IResourceView iResourceView, string key)
        {
            switch (devices.Count)
            {
                case 0: return "";
                case 1: return ((IDevice)devices[0]).URL.ID;

                default: return "__MULTIPLE__";
            }
        }

        /// <summary>
        /// Returns the configured DIVAR config tool path regardless of the selection.
        /// </summary>
        private static string GPV_divar_ct_exe(ArrayList devices, IResourceView iResourceView, string key)
        {
            return Britetec.VidosLite.ConfigManager.Settings.Settings.DivarConfigToolExe;
        }       

        /// <summary>
        /// "True" when the view's current system config exists and has the Server type.
        /// </summary>
        private static string GPV_vrmconfig(ArrayList devices, IResourceView iResourceView, string key)
        {
            return (iResourceView.CurrentISystemConfig != null && iResourceView.CurrentISystemConfig.Type == SCDBType.Server).ToString();
        }

        /// <summary>
        /// Combines the VRM role of all selected devices into one word. Devices without a config,
        /// or whose config is not Connected, are skipped. The first connected device sets the
        /// result; the first later device with a different role gives "multiple". For example,
        /// connected devices [primary, backup] give "master", then "failOver", so the result is
        /// "multiple". If every device is disconnected, the result stays "none".
        /// </summary>
        private static string GPV_vrmMode(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return "none";

            string result = "none";
            foreach (IDevice device in devices)
            {
                var currConfig = SystemConfigCollection.Get(device.URL.ID);
                if (currConfig != null && currConfig.ConnectionStatus == SCDBConnectionStatus.Connected)
                {
                    string deviceValue = currConfig.IsBackupServer ? "failOver" : "master";
                    if (result == "none")
                    {
                        result = deviceValue;
                    }
                    else if (result != deviceValue)
                    {
                        result = "multiple";
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only the first device that has a system config decides the answer; later devices are
        /// never examined. The answer is "True" when that config's ManagedRecordingInstance equals
        /// 2.
        /// </summary>
        private static string GPV_issecondaryserver(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return bool.FalseString;
            foreach (IDevice device in devices)
            {
                var currConfig = SystemConfigCollection.Get(device.URL.ID);
                if (currConfig != null)
                {
                    return (currConfig.ManagedRecordingInstance == 2).ToString();
                }
            }

            return bool.FalseString;
        }

        /// <summary>
        /// "True" as soon as any device has the HdRecordingActive bit set in its HdRecordingActive
        /// flags; the other bits of the value are ignored.
        /// </summary>
        private static string GPV_hdrecordingactive(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return bool.FalseString;
            foreach (IDevice device in devices)
            {
                if ((device.HdRecordingActive & DisableConditionEnum.HdRecordingActive) != 0)
                    return bool.TrueString;
            }

            return bool.FalseString;
        }

        /// <summary>
        /// Devices without an ONVIF device class are skipped. A profile string from the XML device
        /// details is used when present. Otherwise the profile letters are derived from the
        /// available-services string. When the container reports MultipleValue, the result is
        /// "&lt;multiple&gt;".
        /// </summary>
        public static string GPV_supported_onvif_profiles(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return "";
            StringValueContainer svc = new StringValueContainer();
            foreach (IDevice device in devices)
            {
                if (device.OnvifDeviceClass == null)
                    continue;

                if (device.XmlDeviceDetails != null && device.XmlDeviceDetails.OnvifProfiles != null)
                {
                    svc.Value = device.XmlDeviceDetails.OnvifProfiles;
                }
                else
                {
                    string services = device.OnvifDeviceClass.GetAvailableServicesString();
                    StringBuilder profiles = new StringBuilder();
                    // The sorted list keeps the letters in G, S, T order. Each service name is
                    // matched as a substring of the services text, so text containing "Media2"
                    // also matches "Media": a services text with only "Media2" yields "S, T". Text
                    // with "Recording" and "Media" yields "G, S".
                    SortedList<string, string> formatServiceName = new SortedList<string, string>();
                    formatServiceName.Add("G", "Recording");
                    formatServiceName.Add("S", "Media");
                    formatServiceName.Add("T", "Media2");
                    foreach (var serviceEntry in formatServiceName)
                    {
                        if (services.Contains(serviceEntry.Value))
                        {
                            if (profiles.Length > 0)
                                profiles.Append(", ");
                            profiles.Append(serviceEntry.Key);
                        }
                    }
                    svc.Value = profiles.ToString();
                }
            }
            return svc.MultipleValue ? "<multiple>" : svc.Value;
        }

        /// <summary>
        /// Collects each ONVIF device's available-services string; devices without an ONVIF class
        /// contribute nothing. Differing strings give "&lt;multiple&gt;".
        /// </summary>
        public static string GPV_supported_onvif_services(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return "";
            StringValueContainer svc = new StringValueContainer();
            foreach (IDevice device in devices)
            {
                if (device.OnvifDeviceClass != null)
                {
                    svc.Value = device.OnvifDeviceClass.GetAvailableServicesString();
                }
            }
            return svc.MultipleValue ? "<multiple>" : svc.Value;
        }

        /// <summary>
        /// A null view or null pool list gives an empty string. Exactly one pool gives its ID, and
        /// several give "__MULTIPLE__".
        /// </summary>
        private static string GPV_pool_id(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null || iResourceView.Targets.Pools == null)
                return "";

            switch (iResourceView.Targets.Pools.Count)
            {
                case 0: return "";
                case 1: return iResourceView.Targets.Pools[0].ID.ToString();

                default: return "__MULTIPLE__";
            }
        }

        /// <summary>
        /// Returns the current config's ID only while its database is open; a null view, a missing
        /// config or a closed database all give an empty string.
        /// </summary>
        private static string GPV_curr_system_config_id(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null)
                return "";
            
            var currConfig = iResourceView.CurrentISystemConfig;
            if (currConfig == null)
                return "";

            if (!currConfig.IsDBOpen)
                return "";

            return currConfig.ID;
        }

        /// <summary>
        /// Requires a view, a current config with an open database, and license information. After
        /// those checks, every license type except LicenseExpired counts as valid.
        /// </summary>
        private static string GPV_curr_system_config_license_valid(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null)
                return bool.FalseString;

            var currConfig = iResourceView.CurrentISystemConfig; 
            if (currConfig == null)
                return bool.FalseString;

            if (!currConfig.IsDBOpen)
                return bool.FalseString;

            if (currConfig.VrmLicenseInformation == null)
                return bool.FalseString;

            if (currConfig.VrmLicenseInformation.Type != VrmLicenseInformation.LicenceTypeEn.LicenseExpired)
                return bool.TrueString;

            return bool.FalseString;
        }

        /// <summary>
        /// "True" only when every selected device has an RCP+ device class; the first device
        /// without one ends the loop with "False".
        /// </summary>
        private static string GPV_support_protocol_rcpp(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return bool.FalseString;
            foreach (IDevice device in devices)
            {
                if (device.RcppDeviceClass == null)
                    return bool.FalseString;
            }

            return bool.TrueString;
        }
    
        /// <summary>
        /// "True" only when the view's targets are selected in Devices mode.
        /// </summary>
        private static string GPV_targetmode_devices(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null || iResourceView.Targets == null)
                return bool.FalseString;
            if (iResourceView.Targets.SelectionMode != TargetMode.Devices)
                return bool.FalseString;

            return bool.TrueString;
        }

        /// <summary>
        /// "True" only when the view's targets are selected in VideoInputs mode.
        /// </summary>
        private static string GPV_targetmode_videoinputs(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null || iResourceView.Targets == null)
                return bool.FalseString;
            if (iResourceView.Targets.SelectionMode != TargetMode.VideoInputs)
                return bool.FalseString;

            return bool.TrueString;
        }

        /// <summary>
        /// Reads each device's current encoder resolution. The width is a 16-bit value at byte
        /// offset 2 and the height one at offset 4. Any device without the value ends the method
        /// with an empty string, and a zero height ends it with "16:9". A ratio of exactly 1 gives
        /// "1:1", a ratio strictly between 0.65 and 1.5 gives "4:3", and anything else gives
        /// "16:9". For example, 1280x720 is 1.78, so "16:9", and 704x576 is 1.22, so "4:3".
        /// </summary>
        public static string GPV_aspectratio_conf_enc_cur_res(ArrayList devices, IResourceView iResourceView, string key )
        {
            if ( devices.Count == 0 )
                return "";
            StringValueContainer svc = new StringValueContainer();
            RcpPlusValue rcpValue; 
            foreach ( IDevice device in devices )
            {
                rcpValue = device.GetDeviceValue( Opc.CAMERA_CONF_ENC_CUR_RES );
                byte[] conf_enc_cur_res = rcpValue == null ? null : rcpValue.GetByteArray( 0 );
                if ( conf_enc_cur_res == null )
                    return "";
                int width = ConvertArray.ToInt16( conf_enc_cur_res, 2 );
                int height = ConvertArray.ToInt16( conf_enc_cur_res, 4 );
                if ( height == 0 )
                    return "16:9";
                float aspectratio = ( float )width / ( float )height;
                if( aspectratio == 1.0f )
                    svc.Value = "1:1";
                else
                    svc.Value = aspectratio < 1.5 && aspectratio > 0.65 ? "4:3" : "16:9";
            }
            return svc.Value;
        }

        /// <summary>
        /// Every device must have an ONVIF device class whose device info reports DynDNS; the first
        /// device that fails gives "False".
        /// </summary>
        private static string GPV_dyndns(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return bool.FalseString;

            foreach (IDevice device in devices)
            {
                if (device.OnvifDeviceClass == null || !device.OnvifDeviceClass.OnvifDeviceInfo.DynDNS)
                {
                    return bool.FalseString;
                }
            }

            return "true";
        }

        /// <summary>
        /// Every device must be one of the four listed MIC IP controller types and must have at
        /// least one cluster group item. Otherwise the method returns "False" at once.
        /// </summary>
        public static string GPV_mic_ip_7k_con_to_vjt7k(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return bool.FalseString;

            foreach (IDevice device in devices)
            {
                if (device.Type != DeviceType.MIC_IP_7000_HD_CONTROLLER && device.Type != DeviceType.MIC_IP_ULTRA_7000_HD_CONTROLLER && device.Type != DeviceType.MIC_IP_IRIS_HD_CONTROLLER && device.Type != DeviceType.MIC_IP_STARLIGHT_7000_HD_CONTROLLER)
                    return bool.FalseString;
                if (device.ClusterGroupSettings == null || device.ClusterGroupSettings.Items.Count == 0)
                    return bool.FalseString;
                // type starts as 0 and changes only when an item resolves to a known device by IP
                // and MAC. Unknown peers are skipped, and the loop stops at the first VJT_XF_FIXED
                // peer. If no peer resolves to that type, type keeps the last resolved type or 0,
                // and the device fails the check.
                DeviceType type = 0;
                foreach (ClusterGroupSettingsItem item in device.ClusterGroupSettings.Items)
                {
                    if (item == null)
                        continue;
                    IDevice foundDevice = DeviceManager.GetDeviceByIpAndMacAddress(item.IpAddress, item.MacAddress);
                    if (foundDevice == null)
                        continue;
                    type = foundDevice.Type;
                    if (foundDevice.Type == DeviceType.VJT_XF_FIXED)
                        break;
                }
                if (type != DeviceType.VJT_XF_FIXED)
                    return bool.FalseString;
            }

            return bool.TrueString;
        }

        /// <summary>
        /// Only the first selected device is examined. Its own IP is skipped among the cluster
        /// items. The first peer not found by IP and MAC returns its raw IP address. The first
        /// found peer of type VJT_XF_FIXED returns its HttpUrl. Found peers of other types are
        /// passed over.
        /// </summary>
        public static string GPV_masterurl_vjt7k(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return "";

            IDevice device = (IDevice)devices[0];
            if (device == null)
                return "";
            if (device.ClusterGroupSettings == null || device.ClusterGroupSettings.Items.Count == 0)
                return "";
            
            foreach (ClusterGroupSettingsItem item in device.ClusterGroupSettings.Items)
            {
                if (item == null)
                    continue;
                if (item.IpAddress == device.URL.IpAddress)
                    continue;
                IDevice foundDevice = DeviceManager.GetDeviceByIpAndMacAddress(item.IpAddress, item.MacAddress);
                if (foundDevice == null)
                    return item.IpAddress;
                
                if (foundDevice.Type == DeviceType.VJT_XF_FIXED)
                    return foundDevice.HttpUrl;
            }

            return "";
        }




        /// <summary>
        /// Returns Translations.Multiple as soon as the serial number container reports differing
        /// values; otherwise returns the shared serial number.
        /// </summary>
        public static string GPV_deviceserialnumber(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return "";

            StringValueContainer svc = new StringValueContainer();

            foreach (IDevice device in devices)
            {
                svc.Value = device.SerialNumber;
                if (svc.MultipleValue)
                    return Translations.Multiple;
            }

            return svc.Value;
        }

        /// <summary>
        /// Any exception from reading the profile becomes null, which the callers turn into "False"
        /// or "-1". ConfigureAwait(false) lets the continuation run without the captured context.
        /// This matters because callers block on the task with GetAwaiter().GetResult(), and
        /// resuming on a blocked Windows Forms UI context would deadlock.
        /// </summary>
        private static async Task<VCAConfigProfile> VcaConfig(uint profile, Camera camera)
        {
            try
            {
                return await camera.GetProfileConfig(profile).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Ignore, failed reading the config results in no value
                return null;
            }
        }

        /// <summary>
        /// Every camera of the view must pass. Each camera needs a non-negative current profile, a
        /// readable config and a non-empty tag 31. Each tag byte holds a capability number in its
        /// upper seven bits and an enabled flag in bit 0. For capability 18, byte 0x25 gives
        /// 0x25&gt;&gt;1 = 18 with bit 0 set, so the capability is enabled; 0x24 gives 18 with the
        /// capability disabled. With no cameras the loop never runs and the result is "True".
        /// </summary>
        private static string GPV_vcaHasCapability(ArrayList devices, IResourceView iResourceView, string key,
            byte capability, bool defaultValue)
        {
            IEnumerable cameras = Cameras(iResourceView);
            foreach (Camera camera in cameras)
            {
                int currentProfile = camera.Lock.CurrentProfile;
                if (currentProfile < 0)
                {
                    return bool.FalseString;
                }

                // Blocks the calling thread until the profile config has been read; the call only
                // works without deadlocking because VcaConfig awaits with ConfigureAwait(false).
                VCAConfigProfile analyticsConfig = VcaConfig((uint)currentProfile, camera).GetAwaiter().GetResult();
                if (analyticsConfig == null)
                {
                    return bool.FalseString;
                }

                byte[] capabilities;
                if (!analyticsConfig.VcaTags.TryGetValue(31u, out capabilities) ||
                    capabilities == null || capabilities.Length < 1)
                {
                    return bool.FalseString;
                }

                // If no byte carries the requested capability number, the caller's defaultValue
                // decides, so an unlisted capability counts as present when defaultValue is true.
                bool value = defaultValue;
                foreach (byte item in capabilities)
                {
                    if ((byte)(item >> 1) == capability)
                    {
                        value = (item & 0x01) != 0;
                        break;
                    }
                }

                if (!value)
                {
                    return bool.FalseString;
                }

            }

            return bool.TrueString;
        }

        /// <summary>
        /// A missing view, no devices or no VCA cameras give "False". A thermal camera on a device
        /// with unknown capabilities or a single video input also vetoes, as does input 2 of a
        /// DINION_THERMAL_8000. After that, capability 18, which defaults to present, must not be
        /// reported off. Finally, the fire algorithm check must return "False".
        /// </summary>
        private static string GPV_hasGlobalChange(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null)
                return bool.FalseString;
            if (devices.Count == 0)
                return bool.FalseString;
            var vcaCameras = VCACameras(iResourceView);
            if (vcaCameras == null || vcaCameras.Count() == 0)
                return bool.FalseString;
            foreach (var camera in vcaCameras)
            {
                if (camera.Device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Thermal))
                {
                    if (camera.Device.Capabilities == null || camera.Device.Capabilities.VideoInputCount == 1)
                    {
                        return bool.FalseString;
                    }
                    if (camera.Device.Type == DeviceType.DINION_THERMAL_8000 && camera.ID == 2)
                    {
                        return bool.FalseString;
                    }
                }
            }

            if (GPV_vcaHasCapability(devices, iResourceView, key, 18, true) ==
                bool.FalseString)
            {
                return bool.FalseString;
            }

            return (GPV_isFireAlgo(devices, iResourceView, key) == bool.FalseString).ToString();
        }

        /// <summary>
        /// Reads the first byte of tag 70 from each camera's current profile. Every camera must
        /// report the same value: for example, 2 and 2 give "2", while 2 and 3 give "-1". A missing
        /// profile, config or tag also gives "-1", and so does a view with no cameras, because the
        /// result never leaves -1.
        /// </summary>
        private static string GPV_vcaTrackingMode(ArrayList devices, IResourceView iResourceView, string key)
        {
            int result = -1;
            foreach (Camera camera in Cameras(iResourceView))
            {
                int currentProfile = camera.Lock.CurrentProfile;
                if (currentProfile < 0)
                {
                    return "-1";
                }

                VCAConfigProfile analyticsConfig = VcaConfig((uint)currentProfile, camera).GetAwaiter().GetResult();
                if (analyticsConfig == null)
                {
                    return "-1";
                }

                byte[] trackingMode;
                if (!analyticsConfig.VcaTags.TryGetValue(70u, out trackingMode) ||
                    trackingMode == null || trackingMode.Length < 1)
                {
                    // Tag does not exist, not supported
                    return "-1";
                }

                if (result < 0)
                {
                    result = trackingMode[0];
                }
                else if (result != trackingMode[0])
                {
                    return "-1";
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Checks capability 32 with a default of false, so a tag 31 that does not list it gives
        /// "False".
        /// </summary>
        public static string GPV_vcaHasShipTracking3D(ArrayList devices, IResourceView iResourceView, string key)
        {
            string virtualLine = GPV_vcaHasCapability(devices, iResourceView, key,
                32, false);

            return virtualLine;
        }

        /// <summary>
        /// Checks capability 33 with a default of false, so only an explicit enabled entry gives
        /// "True".
        /// </summary>
        public static string GPV_vcaHasAppearanceTracking3D(ArrayList devices, IResourceView iResourceView, string key)
        {
            string virtualLine = GPV_vcaHasCapability(devices, iResourceView, key,
                33, false);

            return virtualLine;
        }

        /// <summary>
        /// Capability 25 counts only when tag 31 lists it enabled; if it is absent, the default of
        /// false applies.
        /// </summary>
        private static string GPV_vcaHasSnapshot(ArrayList devices, IResourceView iResourceView, string key)
        {
            return GPV_vcaHasCapability(devices, iResourceView, key, 25, false);
        }

        /// <summary>
        /// Capability 22 counts only when tag 31 lists it enabled.
        /// </summary>
        private static string GPV_vcaHasPerimeterDetector(ArrayList devices, IResourceView iResourceView, string key)
        {
            return GPV_vcaHasCapability(devices, iResourceView, key, 22, false);
        }

        /// <summary>
        /// Capability 29 counts only when tag 31 lists it enabled; the capability check also needs
        /// every camera to pass.
        /// </summary>
        public static string GPV_vcaHasRemoteGunVerification(ArrayList devices, IResourceView iResourceView, string key)
        {
            return GPV_vcaHasCapability(devices, iResourceView, key, 29, false);
        }

        /// <summary>
        /// Capability 4 counts only when tag 31 lists it enabled.
        /// </summary>
        private static string GPV_vcaHasFaceDetection(ArrayList devices, IResourceView iResourceView, string key)
        {
            return GPV_vcaHasCapability(devices, iResourceView, key, 4, false);
        }

        /// <summary>
        /// Only the presence of a non-empty tag 101 in every camera's current profile is checked;
        /// the tag bytes themselves are not examined. No cameras gives "True".
        /// </summary>
        private static string GPV_vcaHasTrailerDetection(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (Camera camera in Cameras(iResourceView))
            {
                int currentProfile = camera.Lock.CurrentProfile;
                if (currentProfile < 0)
                {
                    return bool.FalseString;
                }

                VCAConfigProfile analyticsConfig = VcaConfig((uint)currentProfile, camera).GetAwaiter().GetResult();
                if (analyticsConfig == null)
                {
                    return bool.FalseString;
                }

                byte[] capabilities;
                if (!analyticsConfig.VcaTags.TryGetValue(101u, out capabilities) ||
                    capabilities == null || capabilities.Length < 1)
                {
                    return bool.FalseString;
                }
            }

            return bool.TrueString;
        }

        /// <summary>
        /// A null view or an empty selection counts as selected and gives "True". Otherwise any
        /// thermal camera gives "True" when its device has unknown capabilities or a single video
        /// input, when it is input 2 of a DINION_THERMAL_8000, or when the device is a
        /// BULLET_THERMAL_640 or DINION_THERMAL_640.
        /// </summary>
        private static string GPV_isthermallineselected(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null)
                return bool.TrueString;
            if (devices.Count == 0)
                return bool.TrueString;
            foreach (Camera camera in Cameras(iResourceView))
            {
                if (camera.Device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Thermal))
                {
                    if (camera.Device.Capabilities == null || camera.Device.Capabilities.VideoInputCount == 1)
                    {
                        return bool.TrueString;
                    }

                    if (camera.Device.Type == DeviceType.DINION_THERMAL_8000 && camera.ID == 2)
                    {
                        return bool.TrueString;
                    }

                    if (camera.Device.Type == DeviceType.BULLET_THERMAL_640 ||
                        camera.Device.Type == DeviceType.DINION_THERMAL_640)
                    {
                        return bool.TrueString;
                    }
                }
            }

            return bool.FalseString;
        }

        /// <summary>
        /// The order of checks matters. Hidden VCA pages and the grid view each veto first.
        /// Reference orientation support then gives "True" before the capability and thermal checks
        /// can reject. Capability 7, which defaults to present, must not be reported off, and a
        /// selected thermal line vetoes last.
        /// </summary>
        private static string GPV_hasTamper(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null)
                return bool.FalseString;
            if (devices.Count == 0)
                return bool.FalseString;
            if (GPV_hideVcaPages(devices, iResourceView, key) == bool.TrueString)
            {
                return bool.FalseString;
            }
            if (GPV_gridview(devices, iResourceView, key) == bool.TrueString)
            {
                return bool.FalseString;
            }
            if (GPV_supportReferenceOrientation(devices, iResourceView, key) == bool.TrueString)
            {
                return bool.TrueString;
            }
            if (GPV_vcaHasCapability(devices, iResourceView, key,
                7, true) == bool.FalseString)
            {
                return bool.FalseString;
            }
            if (GPV_isthermallineselected(devices, iResourceView, key) == bool.TrueString)
            {
                return bool.FalseString;
            }

            return bool.TrueString;
        }

        /// <summary>
        /// A null view or an empty selection gives "True", and any selection mode other than
        /// VideoInputs gives "False". Otherwise the answer is "True" when any camera of the view
        /// has VirtualLine set.
        /// </summary>
        private static string GPV_isvirtuallineselected(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null)
                return bool.TrueString;
            if (devices.Count == 0)
                return bool.TrueString;
            if (iResourceView.Targets.SelectionMode != TargetMode.VideoInputs)
                return bool.FalseString;

            foreach (Camera camera in Cameras(iResourceView))
            {
                if (camera.VirtualLine)
                {
                    return bool.TrueString;
                }
            }

            return bool.FalseString;
        }

        /// <summary>
        /// Each camera's device must report the dewarping value with a byte array at the camera's
        /// ID. Only non-empty arrays are counted. The count must equal the number of cameras, so a
        /// single empty array makes the answer "False". The view's cameras are enumerated twice,
        /// once to count and once to compare.
        /// </summary>
        private static string GPV_dewarpingavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null)
                return bool.FalseString;
            if (devices.Count == 0)
                return bool.FalseString;

            int count = 0;
            foreach (Camera camera in Cameras(iResourceView))
            {
                var rcppValue = camera.Device.GetDeviceValue(Opc.CT_DEWARPING_AVAIL);
                if (rcppValue == null)
                    return bool.FalseString;
                var bytes = rcppValue.GetByteArray((ushort)camera.ID);
                if (bytes == null)
                    return bool.FalseString;
                if (bytes.Length != 0)
                    count++;
            }

            if (count != Cameras(iResourceView).Count())
                return bool.FalseString;

            return bool.TrueString;
        }

        /// <summary>
        /// The selection list is used only for the empty check, which gives "True". The devices
        /// scanned for virtual lines are the view's target devices, and any device with a positive
        /// line count gives "True".
        /// </summary>
        private static string GPV_devhasvirtuallines(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return bool.TrueString;

            foreach (IDevice device in iResourceView.Targets.Devices)
            {
                if (device.ConfVirtualLines != null && device.ConfVirtualLines.LinesCount > 0)
                    return bool.TrueString;
            }
            return bool.FalseString;
        }

        /// <summary>
        /// Turns the PoE license check into its "True"/"False" text.
        /// </summary>
        private static string GPV_ispoelicense(ArrayList devices, IResourceView iResourceView, string key)
        {
            return GPV_isPoeLicense(devices, iResourceView, key).ToString();
        }

        /// <summary>
        /// Reads the LED function capabilities as an integer at index 0 from every device. The
        /// first disagreement gives "-1", as does an empty selection. Otherwise the method returns
        /// the shared value's text form from the container.
        /// </summary>
        private static string GPV_confledcaps(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return "-1";
            Int32ValueContainer ivc = new Int32ValueContainer();
            RcpPlusValue rcpValue = null;
            foreach (IDevice device in devices)
            {
                rcpValue = device.GetDeviceValue(Opc.LED_FUNCTION_CAPS);
                ivc.Value = rcpValue.GetInt(0);
                if (ivc.MultipleValue)
                    return "-1";
            }
            if (ivc.MultipleValue)
                return "-1";
            return ivc.String;
        }
        
        /// <summary>
        /// "True" as soon as any selected device's type maps to the RTEC OEM name; the other
        /// devices need not match.
        /// </summary>
        private static string GPV_sel_dev_cont_oem_rtec(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0 )
            {
                return bool.FalseString;
            }

            foreach ( IDevice device in devices )
            {
                if ( DeviceTypes.GetOemName( device.Type ) == OemName.RTEC)
                    return bool.TrueString;
            }
            return bool.FalseString;
        }
        
        /// <summary>
        /// Every device must hold at least one TLS server certificate; the first device with none
        /// gives "False".
        /// </summary>
        private static string GPV_sel_http_certpresent(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return bool.FalseString;
            }
            foreach (IDevice device in devices)
            {
                if (device.TLS.ServerCertificate.Count() == 0)
                    return bool.FalseString;
            }
            return bool.TrueString;
        }

        /// <summary>
        /// HWVersion is parsed as hexadecimal and mapped to an RCP+ hardware ID, which is looked up
        /// in the table below. The loop stops at the first device that does not match. A device
        /// with an empty HWVersion keeps the previous device's result. So [matching, empty] gives
        /// "True", while an empty version on the first device gives "False".
        /// </summary>
        private static string GPV_all_dev_has_menu_button(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return bool.FalseString;

            byte[] rcppHwIdReference = { 0x47, 0x48, 0x4f, 0x50, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x69, 0x71, 0x74, 0x77, 0x8c, 0x97, 0x91, 0x94, 0x9e, 0x9f };

            var ret = false;
            foreach (var device in devices.OfType<IDevice>())
            {
                if (!string.IsNullOrEmpty(device.HWVersion))
                {
                    // Convert.ToUInt32 with base 16 throws a FormatException for text that is not
                    // hexadecimal, and that exception is not caught here.
                    var hwid = DeviceTypes.GetRcppHwId(Convert.ToUInt32(device.HWVersion, 16));
                    ret = false;
                    for (int i = 0; i < rcppHwIdReference.Length; i++)
                    {
                        if (hwid == rcppHwIdReference[i])
                        {
                            ret = true;
                            break;
                        }
                    }
                }
                if (!ret)
                    break;
            }

            return ret.ToString();
        }



        /// <summary>
        /// Every IDevice in the selection must pass DevSupportCBS; OfType skips entries that are
        /// not IDevice, so such entries cannot make the answer "False".
        /// </summary>
        public static string GPV_dev_support_cbs(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
                return bool.FalseString;

            foreach (var device in devices.OfType<IDevice>())
            {
                if (!DevSupportCBS(device))
                {
                    return bool.FalseString;
                }
            }

            return bool.TrueString;
        }
    }
}
