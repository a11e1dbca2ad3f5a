/*
 * Computes the placeholder values and capability checks that decide which dynamic configuration
 * pages, groups and controls are shown for the current device selection. It also filters a
 * configuration layout down to the items that are permitted. Most GPV_ methods take the selected
 * devices, the resource view and a key, and return a string: a boolean name, a count, an ID or a
 * length. Many feed one value per device into a value container and give a separate answer when
 * the devices disagree. The G4AD and bicom helpers return true only when the list is non-empty and
 * every device has bicom properties that pass the given test. GetPermittedItems builds a copy of a
 * layout tree that keeps only the pages, groups and nodes that Permitted accepts.
 */
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Enumerators = Garnerex.DormeTra.ConfigManager.Shared.Enumerators;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{

    public partial class DynLayoutTools
    {

        //-------------------------------------------------------------
        //
        //   placeholders
        //
        //-------------------------------------------------------------


        #region Placeholder

        //---------   video line ---------------
        public static string GPV_selectedvideoline(ArrayList devices, IResourceView iResourceView, string key)
        {
            // In video-input mode the result is the ID of the first selected camera, or an empty
            // string when no camera is selected.
            if (iResourceView.Targets.SelectionMode == TargetMode.VideoInputs)
            {
                if (iResourceView.Targets.Cameras.Count() > 0)
                {
                    return iResourceView.Targets.Cameras.First().ID.ToString();
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "1"; // return any plausible string in all cases, otherwise no control at all will be generated
            }
        }
         

        /// <summary>
        /// Decides whether the license activation tool may be shown. Outside expert mode the answer
        /// is False. Otherwise every device must either report license support in its RCPP
        /// capabilities or run on the CPPLL32 platform.
        /// </summary>
        public static string GPV_CBSLicensingSupported(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (!Settings.Settings.ExpertMode)
            {
                //PERF show as read-only, but do NOT show the license activation tool
                return bool.FalseString;
            }

            // Qualifying devices are counted so that the total can be compared with the size of
            // the selection below.
            int numberOfPossibleDevices = 0;
            foreach (IDevice dev in devices)
            {
                ConfDeviceCapabilities cap;
                //for RCPP supported devices we use device capabilities of the module
                if (dev.Capabilities.TryGetRcpp(out cap) && cap.SupportCBSLicensing)
                {
                    // The else branch also runs when RCPP capabilities exist but lack the flag, so
                    // such a device still counts if its platform is CPPLL32.
                    numberOfPossibleDevices++;
                }
                else // old 3.2x devices
                if (dev.TypeInfo.Platform == DTPlatform.CPPLL32)
                {
                    //for devices where device capabilities are not avaibale, we test the platform
                    numberOfPossibleDevices++;
                }
            }

            // we wanted not show this for 3.2x and 4 devices. Therefore the test covers the case when we have only those devices selected. However, if multi-device selection is active, but no devices are selected it should not fail.
            if (devices.Count != numberOfPossibleDevices)
            {
                // One device that does not qualify is enough to return False. With an empty list
                // both counts are 0, so the method returns True.
                return bool.FalseString;
            }

            return bool.TrueString;
        }

        /// <summary>
        /// Gets any device's video output 
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GPV_DeviceVideoOutput(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Each device writes ANALOG or DIGITAL here. If the devices disagree, the container's
            // multiple-value state makes the method return MULTIPLE.
            StringValueContainer res = new StringValueContainer(); // we should not have multiple values, but lets follow guideline

            // case when no video out option is available in the video decoder (4X)
            foreach (IDevice device in devices)
            {
                RcpPlusValue rplsValue = device.GetDeviceValue((OpCode)ConfigureOpCodes.CONFVIDEOOUTSTANDARD);

                // A device that gives no video-out-standard value is counted as analog.
                if (rplsValue == null)
                {
                    res.Value = Enumerators.Devices.VideoConnectionName.ANALOG;
                    continue;
                }

                bool isAnalog = false;
                ConfVideoOutStandardOptions op = new ConfVideoOutStandardOptions(rplsValue.GetByteArray(1));
                // A parsed option list that is null or empty is also treated as analog.
                if (op.ValueArray == null || op.ValueArray.Length == 0)
                {
                    // The video output is not supported
                    isAnalog = true;
                }
                else
                {
                    // All items are scanned, and any single matching item is enough to mark the
                    // output as analog.
                    List<ConfVideoOutStandardOptionsItem> items = op.Get();
                    foreach (ConfVideoOutStandardOptionsItem item in items)
                    {
                        // An item with ID 0 and bit 0x04 set in its flags means analog. For
                        // example, flags 0x06 give 0x06 & 0x04 = 4, which is analog, while flags
                        // 0x03 give 0, which leaves the output digital.
                        if (item.ID == 0 && (item.Flags & 0x04) > 0)
                        {
                            isAnalog = true;
                        }
                    }
                }

                res.Value = isAnalog ? Enumerators.Devices.VideoConnectionName.ANALOG : Enumerators.Devices.VideoConnectionName.DIGITAL;
            }

            if (!res.MultipleValue)
                return res.Value;

            return Enumerators.Devices.VideoConnectionName.MULTIPLE;
        }

        /// <summary>
        /// Lower max. at bottom to detect minimal value
        /// </summary>
        public static string GPV_DecMaxVideoOutputCount(ArrayList devices, IResourceView iResourceView, string key)
        {
            // An empty selection gives "0".
            if (devices.Count == 0) return "0";

            // The keys stay sorted in ascending order, so the first entry after the loop is the
            // smallest count seen. Each value only repeats its key.
            SortedList<int, int> resData = new SortedList<int, int>();

            foreach (IDevice device in devices)
            {
                int maxVideoCount = MaxDecoderVideoOutputCount(device.Type);
                // Any count other than 2 or 4 is stored under key 0. For example, a DEC1LL (2) and
                // a DEC4Hydra (4) give keys {2,4} and the result "2". Adding a device of any other
                // type adds key 0, and the result becomes "0".
                switch (maxVideoCount)
                {
                    case 0x02:
                        resData[2] = 2;
                        break;
                    case 0x04:
                        resData[4] = 4;
                        break;
                    default:
                        resData[0] = 0;
                        break;
                }
            }

            return resData.FirstOrDefault().Value.ToString();
        }

        /// <summary>
        /// Get from device type the information about suppoted video out count if the device is a 4X
        /// </summary>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static int MaxDecoderVideoOutputCount(DeviceType devType)
        {
            // Turns a device type into its video output count. Types not listed here give 0, which
            // GPV_DecMaxVideoOutputCount then treats as the lowest count.
            switch (devType)
            {
                case DeviceType.DEC1LL:
                case DeviceType.DEC1Hydra:
                    return 0x02;

                case DeviceType.DEC4LL:
                case DeviceType.DEC4Hydra:
                case DeviceType.DEC4HydraPlus:
                    return 0x04;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gets any device's AuxPower
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GPV_AuxPower(ArrayList devices, IResourceView iResourceView, string key)
        {
            // An empty selection reports no aux power.
            if (devices.Count == 0) return false.ToString();

            Int32ValueContainer deviceAuxPower = new Int32ValueContainer(); // we should not have multiple values, but lets follow guideline

            foreach (IDevice device in devices)
            {
                RcpPlusValue auxPower = device.GetDeviceValue((OpCode)ConfigureOpCodes.CONFCPPAUXPOWER);
                // A missing value is stored as 0, so it takes part in the comparison as "no aux
                // power".
                if (null == auxPower)
                {
                    //Device no longer exists (invalidated?). Mark this as invalid and display in UI as an error message.
                    deviceAuxPower.Value = 0;
                    continue;
                }

                // Only the integer at index 0 of the value is used.
                deviceAuxPower.Value = auxPower.GetInt(0);
            }

            // Any disagreement gives False. For example, values 1 and 0, or 1 and a missing value,
            // make the container multiple. Values 1 and 1 give True, and 0 and 0 give False.
            if (0 == deviceAuxPower.ValueCount || deviceAuxPower.MultipleValue)
                return false.ToString();

            return (deviceAuxPower.Value > 0).ToString();
        }

        /// <summary>
        /// Check if the VCA overlay mode blurred shape is supported for the device platform.
        /// Only if all devices support it, the related configuration pages are going to be visible.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GPV_VcaShapesLevelSupported(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0) return bool.FalseString;

            foreach (IDevice dev in devices)
            {
                // A device without RCPP capabilities makes the whole selection unsupported.
                if (false == dev.Capabilities.TryGetRcpp(out ConfDeviceCapabilities cap))
                {
                    return bool.FalseString;
                }

                // The overlay kind in the capabilities must match the device's platform. An
                // unknown kind, or a mismatch such as BlurredCPP13 on a CPP14 device, returns
                // False at once.
                switch (cap.VcaOverlay)
                {
                    case ConfDeviceCapabilities.VcaOverlayEn.BlurredCPP13:
                        if (dev.TypeInfo.Platform != DTPlatform.CPP13)
                            return bool.FalseString;
                        break;

                    case ConfDeviceCapabilities.VcaOverlayEn.BlurredCPP14:
                        switch (dev.TypeInfo.Platform)
                        {
                            case DTPlatform.CPP14:
                            case DTPlatform.CPP14_PTZ:
                            case DTPlatform.CPP14c:
                                break;

                            default:
                                return bool.FalseString;
                        }
                        break;

                    default:
                        return bool.FalseString;
                }
            }

            // This is reached only when every device has passed both checks.
            return bool.TrueString;
        }

        /// <summary>
        /// Check we show WebServer section
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GPV_WebServer(ArrayList devices, IResourceView iResourceView, string key)
        {
            // The device list is ignored; the result depends only on the application's web host.
            // True needs a server object, Running status and at least one web app.
            var webAppsHost = MainStartup.Options.WebAppHost.WebServer;
            var condition = webAppsHost is not null && webAppsHost.Status == Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions.WebServerStatus.Running && webAppsHost.WebApps.Count > 0;
            return condition.ToString();
        }

        /// <summary>
        /// Check we show Media Feature Section.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GPV_MediaFeatureInstaled(ArrayList devices, IResourceView iResourceView, string key)
        {
            return Settings.Settings.MediaFeatureInstaled().ToString();
        }

        /// <summary>
        /// Used to ensure that settings cannot be accessed in peripheral devices
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GPV_ExtendedConfigurationMode(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Only devices on the DEC platform that return the value are counted; all other
            // devices are skipped.
            Int32ValueContainer res = new Int32ValueContainer();
            foreach (IDevice device in devices)
            {
                if (device.TypeInfo.Platform == DTPlatform.DEC)
                {
                    RcpPlusValue rplsValue = device.GetDeviceValue((OpCode)ConfigureOpCodes.CONFEXTENDEDCONFIGURATIONMODE);
                    if (null != rplsValue)
                    {
                        res.Value = rplsValue.GetInt(0);
                    }
                }
            }

            // When no device contributed a value, the result is False.
            if (0 == res.ValueCount)
                return false.ToString();

            // The result is True when the counted devices disagree or when they all report 0.
            // Values 0 and 0 give True, 2 and 2 give False, and 0 and 2 give True.
            return (res.MultipleValue || 0 == res.Value).ToString();
        }

        #endregion

        #region Placeholder by Reflection

        /// <summary>
        /// Handles keys that have no method of their own. Only keys with the "DevCap." prefix are
        /// resolved; any other key returns false and leaves val unchanged.
        /// </summary>
        private static bool GetPlaceholderValueByReflection(ArrayList devices, IResourceView iResourceView, string key,
           ref string val)
        {
            if (key.StartsWith("DevCap."))
            {
                return GPV_ConfDeviceCapabilities(devices, iResourceView, key, ref val);
            }

            return false;
        }

        /// <summary>
        /// Gets a ConfDeviceCapabilities property via reflection
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key">must start with "DevCap."</param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool GPV_ConfDeviceCapabilities(ArrayList devices, IResourceView iResourceView, string key, ref string val)
        {
            // An empty selection gives false and leaves val unchanged.
            if (devices.Count == 0) return false;

            // The remaining text is split on dots into a property path. For example, "DevCap.X.Y"
            // gives ["X","Y"], which ReflectionUtils walks starting at index 0.
            string[] parts = key.Substring(7).Split('.'); // we need to skipp the first 7 character "DevCap."
            if (parts.Length < 1) return false;

            ObjectValueContainer res = new ObjectValueContainer();
            foreach (IDevice device in devices)
            {
                ConfDeviceCapabilities cap;
                // Any device without RCPP capabilities makes the lookup fail for the whole
                // selection.
                if (!device.Capabilities.TryGetRcpp(out cap))
                {
                    return false;
                }

                var value = ReflectionUtils.GetPropertyValue(cap, parts, 0);
                // A null result from the reflection walk on any device ends the lookup with false.
                if (value == null)
                {
                    // ERR occured while reflecting
                    return false;
                }

                // The value of each device is added, so differing results between devices show up
                // as multiple values.
                res.Value = value;
            }

            // When the devices disagree, val is set to "_MULTIPLE_" but the method still returns
            // false. In the other failure cases val keeps the value it had before.
            if (0 == res.ValueCount || res.MultipleValue || res.Value == null)
            {
                if (res.MultipleValue)
                {
                    val = "_MULTIPLE_";
                }
                return false;
            }

            // The single agreed value is passed back through val as text.
            val = res.Value.ToString();

            return true;
        }

        #endregion

        #region Placeholder for Image Pipe functions

        /// <summary>
        /// Reads one named boolean of the per-camera image-pipe features. It goes over the view's
        /// target cameras and ignores the devices argument.
        /// </summary>
        public static bool GetImagePipeFeature(ArrayList devices, IResourceView iResourceView, string feature)
        {
            // A null or empty feature name gives false.
            if (String.IsNullOrEmpty(feature)) return false;
            BoolValueContainer res = new BoolValueContainer();

            //For old cameras cameras is null, thus we need to give out a default value back.
            foreach (ISubDevice camera in iResourceView.Targets.Cameras)
            {
                // A camera whose device has no RCPP capabilities is skipped, not failed.
                if (camera.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities cap))
                {
                    // Features are looked up by camera ID. A camera without an entry makes the
                    // result false.
                    ImagePipeFeatures imagePipeFeatures = cap.ImagePipeFeaturesCollection.GetItem((ushort)camera.ID);
                    if (imagePipeFeatures == null)
                    {
                        return false;
                    }

                    // The feature name is used as a one-step property path on the features object.
                    object value = ReflectionUtils.GetPropertyValue(imagePipeFeatures, new string[] { feature }, 0);
                    if (value == null)
                    {
                        // ERR occured while reflecting
                        return false;
                    }

                    // The found property value is cast to bool, so the feature name must refer to
                    // a boolean property.
                    res.Value = (bool)value;
                }
            }

            // If the cameras disagree, the result is false.
            if (res.MultipleValue) return false;
            return res.Value;
        }

        #endregion

        //-------------------------------------------------------------
        //
        //     Helper functions
        //
        //-------------------------------------------------------------


        private static bool ValBigger(ArrayList devices, string parString)
        {
            // parString has the form "bicom:<name>,<threshold>". Fewer than two parts, or a first
            // part without the "bicom:" prefix, gives false.
            string[] para = parString.Split(',');
            if (para.Length < 2) return false;
            if (!para[0].StartsWith("bicom:")) return false;
            int biggerThan = GuardedConvert.ToInt32(para[1]);
            foreach (IDevice dev in devices)
            {
                // The whole first part, prefix included, is passed as the value name.
                BiComValue val = dev.GetBiComValue(para[0]);
                // A device with no value, or with no typed value, makes the result false.
                if (null == val || null == val.GetTypedValue())
                {
                    return false;
                }
                // The check passes only if every device's value is at least the threshold, so a
                // value equal to it passes. With threshold 10, values 10 and 12 give true, and a
                // value of 9 gives false.
                if (val.GetUInt16() < biggerThan)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// check if virtual mask id supported for bicom (dome cameras)
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GPV_biComVirtMasks(ArrayList devices, IResourceView iResourceView, string key)
        {
            // An empty selection reports no support.
            if (0 == devices.Count) return false.ToString();

            RcpPlusValue rplsValue = null;

            foreach (IDevice device in devices)
            {
                rplsValue = device.GetDeviceValue((OpCode)ConfigureOpCodes.CONFVCAMSKVALUELIST);

                byte[] resBtes = rplsValue?.GetByteArray();
                // A device without a mask value list ends the check with False.
                if (null == resBtes || resBtes.Length == 0)
                {
                    return false.ToString();
                }

                SpecialControls.ConfVCAMskOptions vcaMskOpts = new SpecialControls.ConfVCAMskOptions(resBtes);
                // The first device whose parsed options report RcppSupportOnDome as 0 ends the
                // check with True. If no device does, the result is False.
                if (vcaMskOpts.RcppSupportOnDome == 0)
                {
                    return true.ToString();
                }
            }

            return false.ToString();
        }

        /// <summary>
        /// check if c-Capture custom exposure control is supported
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GPV_biComExposurePriority(ArrayList devices, IResourceView iResourceView, string key)
        {
            return GetImagePipeFeature(devices, iResourceView, nameof(ImagePipeFeatures.CustomizedExposureControl)).ToString();
        }

        /// <summary>
        /// check if privacy masks are supported for bicom (dome cameras)
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GPV_biComMasks(ArrayList devices, IResourceView iResourceView, string key)
        {
            // An empty selection reports no support.
            if (0 == devices.Count) return false.ToString();

            RcpPlusValue rplsValue = null;

            foreach (IDevice device in devices)
            {
                rplsValue = device.GetDeviceValue((OpCode)ConfigureOpCodes.CONFPRIVMSKVALUELIST);

                byte[] resBtes = rplsValue?.GetByteArray();
                // If the first device has no privacy-mask value list, the result is False.
                if (null == resBtes || resBtes.Length == 0)
                {
                    return false.ToString();
                }

                SpecialControls.ConfPrivMskOptions vcaMskOpts = new SpecialControls.ConfPrivMskOptions(resBtes);
                // The result comes from the first device alone. Its flag is returned, and the
                // other devices are not read.
                return vcaMskOpts.OnlyLegacyDomeCmdSupportViaBicom.ToString();
            }

            return false.ToString();
        }

        /// <summary>
        /// Gives the allowed length of a camera name as text, either "31" or "32".
        /// </summary>
        private static string GPV_cameraNameLength(ArrayList devices, IResourceView iResourceView, string key)
        {
            string cameraNameLength = "31"; // normal 31
            
            // for CPP14 or greater devices change 31 to 32
            bool allCPP14plusDevices = iResourceView.Targets.Devices.All(d => d.TypeInfo.Platform == DTPlatform.CPP14 || d.TypeInfo.Platform == DTPlatform.CPP14_PTZ || d.TypeInfo.Platform == DTPlatform.CPP14c);
            // The check uses the view's target devices, not the devices argument. All is true for
            // an empty sequence, so having no targets also gives "32".
            if (allCPP14plusDevices)
                cameraNameLength = "32";

            return cameraNameLength;
        }

        /// <summary>
        /// Returns True only when every selected device is a dome-type device and none is named as
        /// a flexidome.
        /// </summary>
        private static string GPV_MissingDayNightSwitchFeature(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (0 == devices.Count) return false.ToString();
            // A selection whose minimal firmware version is below 1600 gives False.
            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 1600) return false.ToString();

            foreach (IDevice dev in devices)
            {
                // Names are compared in lower case. Any name that contains "flexidome" also
                // contains "dome".
                bool nameIndicatesFlexidome = dev.TypeInfo.Name.ToLower().Contains("flexidome");
                bool nameIndicatesDome = dev.TypeInfo.Name.ToLower().Contains("dome");
                // Masking with maxStreams and casting to byte keeps only the base type. Type
                // values that differ only in the bits removed therefore fall into the same case
                // below.
                byte baseType = (byte)((int)dev.Type & maxStreams); // hack to ignore stream count 

                bool baseTypeIndicatesFlexidome = false;
                // Only the three listed VIP base types set the flag here. The ONVIF camera and
                // player base types set it just after.
                switch (baseType)
                {
                    case unchecked((byte)DeviceType.VIP_X40_W_XF24):
                    case unchecked((byte)DeviceType.VIP_X40_W_XF36):
                    case unchecked((byte)DeviceType.VIP_X80_XFM4):
                        baseTypeIndicatesFlexidome = true;
                        break;
                    default: break;
                }

                if (baseType == unchecked((byte)DeviceType.SURVEILLANCE_GENERIC_ONVIF_CAMERA))
                    baseTypeIndicatesFlexidome = true;
                if (baseType == unchecked((byte)DeviceType.SURVEILLANCE_PLAYER))   //332767
                    baseTypeIndicatesFlexidome = true;
                // A name containing "flexidome" rejects the device at once. Otherwise the name
                // must contain "dome" or the base type must have set the flag. Every device must
                // pass for the result to be True.
                if (nameIndicatesFlexidome) return false.ToString();
                if ((false == nameIndicatesDome) && (false == baseTypeIndicatesFlexidome)) return false.ToString();
            }

            return true.ToString();
        }

        /// <summary>
        /// Compares each device's bicom type, cast to uint, with biComDevType. An empty list, or
        /// any device without bicom properties, gives false.
        /// </summary>
        public static bool IsBiComDeviceType(ArrayList devices, uint biComDevType)
        {
            if (0 == devices.Count) return false;
            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                {
                    return false;
                }

                if ((uint)props.Type != biComDevType) return false;
            }

            return true;
        }

        /// <summary>
        /// Is IO (I/O configuration) available?
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public static bool G4ADIsIOAvailable(ArrayList devices)
        {
            // The check requires a non-empty list in which every device has bicom properties and
            // reports IO as available.
            if (0 == devices.Count) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                {
                    return false;
                }

                if (!props.IsIOAvailable()) return false;
            }

            return true;
        }

        /// <summary>
        /// Is VCA available?
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public static bool G4ADIsVCAAvailable(ArrayList devices)
        {
            // Follows the same all-devices rule as the IO check, using the VCA test.
            if (0 == devices.Count) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                {
                    return false;
                }

                if (!props.IsVCAAvailable()) return false;
            }

            return true;
        }

        /// <summary>
        /// Follows the same all-devices rule, using the PTZ test.
        /// </summary>
        public static bool G4ADIsPTZAvailable(ArrayList devices)
        {
            //rule is filled in manually after check 
            if (0 == devices.Count) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                {
                    return false;
                }


                if (!props.IsPTZAvailable()) return false;
            }

            return true;
        }

        /// <summary>
        /// Is the head UnityHead?
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public static bool G4ADIsUnityHead(ArrayList devices)
        {
            // Follows the same all-devices rule, using the UnityHead test.
            if (0 == devices.Count) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                {
                    return false;
                }
                if (!props.IsUnityHead()) return false;
            }

            return true;
        }

        /// <summary>
        /// Is head/unit type NTSC?
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public static bool G4ADIsNTSC(ArrayList devices)
        {
            // A mixed selection of NTSC and PAL devices fails both this check and G4ADIsPAL.
            if (0 == devices.Count) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                {
                    return false;
                }

                if (!props.IsNTSC()) return false;
            }

            return true;
        }

        /// <summary>
        /// The selection is true only if every device has bicom properties and reports PAL.
        /// </summary>
        public static bool G4ADIsPAL(ArrayList devices)
        {
            if (0 == devices.Count) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                {
                    return false;
                }

                if (!props.IsPAL()) return false;
            }

            return true;
        }

        /// <summary>
        /// Follows the same all-devices rule, using the standard-type test.
        /// </summary>
        public static bool G4ADIsStandard(ArrayList devices)
        {
            if (0 == devices.Count) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                {
                    return false;
                }

                if (!props.IsStandard()) return false;
            }

            return true;
        }

        /// <summary>
        /// Is the device of type bicom2? Is the head/unit type basic?
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public static bool G4ADIsBasic(ArrayList devices)
        {
            // Follows the same all-devices rule, using the basic-type test.
            if (0 == devices.Count) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                {
                    return false;
                }

                if (!props.IsBasic()) return false;
            }

            return true;
        }

        /// <summary>
        /// Is the head/unit type UNITY?
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public static bool G4ADIsUnity(ArrayList devices)
        {
            // Follows the same all-devices rule, using the Unity test. This test is separate from
            // G4ADIsUnityHead.
            if (0 == devices.Count) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                {
                    return false;
                }

                if (!props.IsUnity()) return false;
            }

            return true;
        }


        /// <summary>
        /// Is the head of type DayNight? 
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public static bool G4ADIsDayNight(ArrayList devices)
        {
            // Follows the same all-devices rule, using the DayNight test.
            if (0 == devices.Count) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                {
                    return false;
                }

                if (!props.IsDayNight())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Is head type 36x? Is it a 36x head?
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public static bool G4ADIs36XHead(ArrayList devices)
        {
            // Follows the same all-devices rule, using the 36x head test.
            if (0 == devices.Count) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                {
                    return false;
                }

                if (!props.Is36XHead()) return false;
            }

            return true;
        }

        /// <summary>
        /// The selection is true only if every device has bicom properties and reports 18x color.
        /// </summary>
        public static bool G4ADIs18xColor(ArrayList devices)
        {
            if (0 == devices.Count) return false;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                {
                    return false;
                }

                if (!props.Is18xColor()) return false;
            }

            return true;
        }

        /// <summary>
        /// Delegates to G4ADIs18xColor, so both checks always give the same answer.
        /// </summary>
        public static bool G4ADSupportShutterSpeedsBelow50(ArrayList devices)
        {
            //just use same rules as for 18x color
            return G4ADIs18xColor(devices);
        }


        /// <summary>
        /// Split Dome Azteka
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool IsClusterId(ArrayList devices, uint id)
        {
            // Every device must be an RcppDevice whose ClusterID equals id. Any other device type,
            // or an empty list, gives false.
            if (0 == devices.Count) return false;

            foreach (IDevice dev in devices)
            {
                if (!(dev is RcppDevice)) return false;

                if ((dev as RcppDevice).ClusterID != id) return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the smallest scene count among the devices. An empty list, or any device without
        /// bicom properties, gives 0.
        /// </summary>
        public static int GetG4ADMaxScenes(ArrayList devices)
        {
            if (0 == devices.Count) return 0;

            // -1 marks "no value yet". A negative count from a device is also treated as unset, so
            // the next device replaces it. For example, counts 16 and 8 give 8.
            int i = -1;

            foreach (IDevice dev in devices)
            {
                if (!dev.Capabilities.TryGetBiCom(out BiComDeviceProperties props))
                {
                    return 0;
                }
                int j = props.GetG4ADMaxScenes();
                if (i < 0) i = j;
                else
                    if (j < i) i = j;
            }

            // Only a negative value can remain here, and it is raised to 0.
            if (i < 0)
            {
                i = 0;
            }

            return i;
        }


        /// <summary>
        /// Remove not permitted items
        /// </summary>
        /// <param name="configXml"></param>
        /// <param name="iResourceView"></param>
        /// <returns></returns>
        public static ConfigXml GetPermittedItems(ConfigXml configXml, ArrayList devices, IResourceView iResourceView)
        {
            if (configXml == null) return null;

            // The copy starts from the layout's own data but with no pages; only permitted parts
            // are added below.
            ConfigXml res = new ConfigXml(configXml, false);

            // going over all pages
            foreach (ConfigXmlPage page in configXml.ConfigXmlPages)
            {
                ConfigXmlPage resPage;

                // if not permitted, we do not show the page
                if (!Permitted(page.Attributes, devices, iResourceView, PermmitedLevels.Page))
                    continue;

                // constructor only allocate the object
                resPage = new ConfigXmlPage(configXml, page, false);
                
                // adding objects to the parent
                res.ConfigXmlPages.Add(resPage);

                // all grops
                foreach (ConfigXmlGroup group in page.ConfigXmlGroups)
                {
                    // if not permitted, we do not show the page
                    if (!Permitted(group.Attributes, devices, iResourceView, PermmitedLevels.Other))
                        continue;

                    // Groups are checked at the Other level, while pages are checked at the Page
                    // level.
                    ConfigXmlGroup resGroup = new ConfigXmlGroup(group, false, null);
                    resPage.ConfigXmlGroups.Add(resGroup);
                    // The copied group is linked to the copied page, not to the source page.
                    resGroup.Page = resPage;

                    // The delegate is declared as null first so that the lambda can call itself
                    // for nested nodes.
                    Func<ConfigXmlNode, ConfigXmlNode, bool> checkChilds = null;
                    checkChilds = (configNode, parentNode)=>
                    {
                        foreach (ConfigXmlNode subNode in configNode.ConfigXmlChildNodes)
                        {
                            // A rejected node is skipped together with its whole subtree, because
                            // recursion only happens for nodes that are kept.
                            if (!Permitted(subNode.Attributes, devices, iResourceView, PermmitedLevels.Other, null))
                                continue;

                            // construction of element or group depends on subNode type
                            ConfigXmlNode resSubNode=null;
                            if (subNode is ConfigXmlElement)
                            {
                                resSubNode = ConfigXmlNode.Construct(subNode as ConfigXmlElement, false, null);
                            }

                            if (subNode is ConfigXmlGroup)
                            {
                                resSubNode = ConfigXmlNode.Construct(subNode as ConfigXmlGroup, false, null);
                            }

                            if (null!=subNode)
                            {
                                // Each copy is linked to its copied parent, and nested groups also
                                // point to the copied page.
                                resSubNode.Parent = parentNode;
                                if (resSubNode is ConfigXmlGroup)
                                {
                                    (resSubNode as ConfigXmlGroup).Page = resPage;
                                }
                                parentNode.ConfigXmlChildNodes.Add(resSubNode);

                                // The recursive call copies the node's children under the new
                                // copy, using the same rules.
                                checkChilds(subNode, resSubNode);
                            }
                        }
                        // The return value is not used by the callers.
                        return true;
                    };
                    checkChilds(group, resGroup);
                }
            }
            return res;
        }

        public static ConfigXml GetPermittedItems(ConfigXml configXml, IDevice device, IResourceView iResourceView)
        {
            // Puts the single device in a list so that the same filter applies to it.
            ArrayList devList = new ArrayList();
            devList.Add(device);

            return GetPermittedItems(configXml, devList, iResourceView);
        }

        /// <summary>
        /// Finds the managed recording instance number for a control. It returns 0 when the
        /// control, its parent control or its resource view is missing.
        /// </summary>
        public static int GetManagedRecordingInstance(DynControlInstanceInfo dci, IDevice selDevice)
        {
            if (null == dci)
                return 0;

            if (null == dci.IDynParentControl)
                return 0;

            if (null == dci.IDynParentControl.IResourceView)
                return 0;

            ISystemConfig sc = null;
            switch (dci.IDynParentControl.IResourceView.Resource)
            {
                // In the SystemDevices view the current system config of the view is used, and the
                // selected device does not matter.
                case CM_Resource.SystemDevices:
                    {
                        // SystemDevices edit only one PC, take the variable from it
                        sc = dci.IDynParentControl.IResourceView.CurrentISystemConfig;
                    }
                    break;

                default:
                    {
                        // take the variable from the selected device (actual PC)
                        if (null == selDevice)
                            return 0;
                        // For other resources the system config is found by the selected device's
                        // URL ID. Without a selected device the result is 0.
                        sc = SystemConfigCollection.GetSystemConfigBySCDeviceUrlID(selDevice.URL.ID);
                    }
                    break;

            }

            // When the system config, or its device, cannot be found, the result is 1 rather than
            // 0.
            if (null == sc) return 1;
            if (null == sc.Device) return 1; //Not possible to catch data from SystemConfig, because the PC is not identica with the device, wich should be updated or the PC could not be idnentified in setup.

            return sc.Device.ManagedRecordingInstance;
        }

        #region Resolution Calculations

        /// <summary>
        /// Looks up a display name for a width and height in m_resolutions, using ResKey as the
        /// key. It returns false when the pair is not found.
        /// </summary>
        public static bool GetVideoResolution(uint w, uint h, out string res)
        {
            res = string.Empty;
            ResKey key = new ResKey(w, h);
            if (m_resolutions.TryGetValue(key, out res))
                return true;
            return false;
        }

        #endregion
    }
}
