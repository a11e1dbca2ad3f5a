/*
 * Computes selection-dependent values for a dynamic configuration layout: each GPV_ method takes
 * the selected devices, a resource view and a key, and returns a string, mostly "True"/"False" or
 * a decimal count, that holds across the whole selection. The boolean checks share one shape: an
 * empty selection gives false, and the first device that fails a check ends the loop with false.
 * The count providers assign each device's value to a value container and return "0" when the
 * container reports MultipleValue. GetStreams derives the smallest stream count over the devices
 * and feeds several stream providers. HasLicense and GPV_isPoeLicense test bits in a license byte
 * array read from each device.
 */
#region Using directives
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Linq;
using System.Text;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Components.CBSLicensing;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
#endregion Using directives

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class DynLayoutTools
    {
        #region Statics private for tools

        /// <summary>
        /// Starting value for the running minimum in GetStreams; if it survives the loop unchanged,
        /// GetStreams returns 2 instead.
        /// </summary>
        private const int maxStreams = 255;

        /// <summary>
        /// True only for a non-empty selection in which every device passes IsSstDevice; one
        /// failing device makes the whole selection false.
        /// </summary>
        public static string GPV_dev_support_sast(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return bool.FalseString;
            }

            foreach (IDevice device in devices)
            {
                if (!IsSstDevice(device))
                {
                    return bool.FalseString;
                }
            }
            return bool.TrueString;
        }

        /// <summary>
        /// A device whose capabilities hold no RCPP capability record counts as not SAST; otherwise
        /// its IsSastSystem flag decides.
        /// </summary>
        public static bool IsSstDevice(IDevice device)
        {
            ConfDeviceCapabilities conf;
            if (!device.Capabilities.TryGetRcpp(out conf))
            {
                return false;
            }
            return conf.IsSastSystem;
        }

        /// <summary>
        /// Three gates in order: software version of at least 1600, no OEM type info, and one of
        /// the eight listed platforms. For example a CPP6 device at 1599 fails at the first gate,
        /// and the same device at 1600 passes.
        /// </summary>
        public static bool DevSupportCBS(IDevice device)
        {
            if (device.SWVersionInt < 1600)
            {
                return false;
            }

            if (device.TypeInfo.IsOEM)
            {
                return false;
            }

            switch (device.TypeInfo.Platform)
            {
                case DTPlatform.CPP4:
                case DTPlatform.CPP6:
                case DTPlatform.CPP7:
                case DTPlatform.CPP7_3:
                case DTPlatform.CPP13:
                case DTPlatform.CPP14:
                case DTPlatform.CPP15:
                case DTPlatform.CPP16:
                   return true;
            }
            return false;
         }

        /// <summary>
        /// Every device must be at least version 1376, non-OEM and on one of the listed platforms;
        /// the result is True only if at least one of them is also below 1600. Two devices at 1400
        /// and 1700 give a count of 1 and "True"; two at 1700 give 0 and "False".
        /// </summary>
        private static string GPV_dev_support_mixed_cbs_legacy(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return bool.FalseString;
            }

            int selected_c_to_v_supported = 0;
            foreach (IDevice device in devices)
            {
                if (device.SWVersionInt < 1376)
                {
                    return bool.FalseString;
                }

                if (device.TypeInfo.IsOEM)
                {
                    return bool.FalseString;
                }

                switch (device.TypeInfo.Platform)
                {
                    case DTPlatform.CPP4:
                    case DTPlatform.CPP6:
                    case DTPlatform.CPP7:
                    case DTPlatform.CPP7_3:
                    case DTPlatform.CPP13:
                    case DTPlatform.CPP14:
                    case DTPlatform.CPP15:
                    case DTPlatform.CPP16:
                        break;
                    default:
                        return bool.FalseString;
                }

                // The lower bound already holds from the first check in the loop, so this counts
                // devices from 1376 through 1599.
                if (device.SWVersionInt >= 1376 && device.SWVersionInt < 1600)
                {
                    selected_c_to_v_supported++;
                }
            }

            return selected_c_to_v_supported <= 0 ? bool.FalseString : bool.TrueString;
        }

        /// <summary>
        /// Every device must be at least version 1632; further rules then depend on OEM status and
        /// platform, and any failure ends the loop with "False".
        /// </summary>
        private static string GPV_dev_support_stratocast(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return bool.FalseString;
            }

            foreach (IDevice device in devices)
            {
                if (device.SWVersionInt < 1632)
                {
                    return bool.FalseString;
                }

                if (device.TypeInfo.IsOEM)
                {
                    // The two fire-detection device types are the only OEM devices accepted, and
                    // they skip the platform checks below entirely.
                    if (device.Type == DeviceType.FireEye || DeviceType.VideoBasedFireDetection == device.Type) 
                    {
                        continue;
                    }
                    return bool.FalseString;
                }

                // CPP4, CPP6, CPP7, CPP7_3 and CPP13 pass as they are; CPP_ENC, CPP5, CPP8 and any
                // unlisted platform must be SAST systems; CPP14 to CPP16 need version 2160 or
                // later.
                switch (device.TypeInfo.Platform)
                {
                    case DTPlatform.CPP4:
                        break;
                    case DTPlatform.CPP_ENC:
                    case DTPlatform.CPP5:
                    case DTPlatform.CPP8:
                        if (!IsSstDevice(device))
                        {
                            return bool.FalseString;
                        }
                        break;
                    case DTPlatform.CPP6:
                    case DTPlatform.CPP7:
                    case DTPlatform.CPP7_3:
                    case DTPlatform.CPP13:
                        break;
                    case DTPlatform.CPP14:
                    case DTPlatform.CPP15:
                    case DTPlatform.CPP16:
                        if (device.SWVersionInt < 2160)
                        {
                            return bool.FalseString;
                        }
                        break;
                    default:
                        if (!IsSstDevice(device))
                        {
                            return bool.FalseString;
                        }
                        break;
                }
            }

            return bool.TrueString;
        }

        /// <summary>
        /// The minimum version depends on the platform: 1921 for CPP6, CPP7 and CPP7_3, 2080 for
        /// CPP13 to CPP16; any other platform makes the selection "False". OEM status is not
        /// checked here.
        /// </summary>
        private static string GPV_boschdev_support_eventbrokers(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return bool.FalseString;
            }

            foreach (IDevice device in devices)
            {
                switch (device.TypeInfo.Platform)
                {
                    case DTPlatform.CPP6:
                    case DTPlatform.CPP7:
                    case DTPlatform.CPP7_3:
                        if (device.SWVersionInt < 1921)
                        {
                            return bool.FalseString;
                        }
                        break;
                    case DTPlatform.CPP13:
                    case DTPlatform.CPP14:
                    case DTPlatform.CPP16:
                    case DTPlatform.CPP15:
                        if (device.SWVersionInt < 2080)
                        {
                            return bool.FalseString;
                        }
                        break;
                    default:
                        return bool.FalseString;
                }
            }
            return bool.TrueString;
        }
        #endregion Statics private for tools

        /// <summary>
        /// Returns the first IPv4 unicast address that is not loopback, in the order
        /// GetAllNetworkInterfaces lists the interfaces, with no filter on interface state; "+"
        /// when no such address exists.
        /// </summary>
        public static string GPV_sel_ip_address(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties properties = item.GetIPProperties();
                foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (!IPAddress.IsLoopback(ip.Address))
                        {
                            return ip.Address.ToString();
                        }
                    }
                }
            }

            return "+";
        }

        /// <summary>
        /// Builds a "value=label" option list from every non-loopback IPv4 address on the host,
        /// both sides being the address, for example "A=A|B=B" for two addresses A and B; the
        /// result is empty when none is found.
        /// </summary>
        private static string GPV_sel_ip_addresses(ArrayList devices, IResourceView iResourceView, string key)
        {
            StringBuilder sbIpList = new StringBuilder();

            foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties properties = item.GetIPProperties();
                foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (!IPAddress.IsLoopback(ip.Address))
                        {
                            // The separator goes before every entry except the first, so the list
                            // never starts or ends with "|".
                            if (sbIpList.Length > 0)
                            {
                                sbIpList.Append("|");
                            }
                            sbIpList.Append(ip.Address.ToString());
                            sbIpList.Append("=");
                            sbIpList.Append(ip.Address.ToString());
                        }
                    }
                }
            }

            return sbIpList.ToString();
        }

        /// <summary>
        /// Treats the license enum value as a bit index into the device's license byte array, with
        /// byte 0 of the count at the end of the array. For a value of 19: position 2, bit 3, mask
        /// 0x08, tested in piu[Length - 3].
        /// </summary>
        public static bool HasLicense(IDevice device, CBSLicensing.CBSLicenseType license)
        {
            RcpPlusValue value = null;
            // Devices at version 1587 or later report licenses under AVM_LicenseSupported; older
            // ones use AVM_LicenseSupportedOld.
            if (device.SWVersionInt >= 1587)
            {
                value = device.GetDeviceValue(OpCode.AVM_LicenseSupported);
            }
            else
            {
                value = device.GetDeviceValue(OpCode.AVM_LicenseSupportedOld);
            }

            // The null-conditional makes a missing device value count as no license instead of a
            // failed call.
            byte[] piu = value?.GetByteArray(0);
            if (piu == null || piu.Length == 0)
            {
                return false;
            }

            int position = (int)license / 8;
            int positionMod = (int)license % 8;

            // An array too short to hold the requested byte means the bit is not set.
            if (piu.Length <= position)
            {
                return false;
            }

            int mask = 0x01 << positionMod;

            bool test = (piu[piu.Length - (position + 1)] & mask) == mask;
            return test;
        }

        /// <summary>
        /// Returns a bool, not a string like the GPV providers around it; true only when every
        /// selected device has the PoE bit. That bit is the same one HasLicense tests for a value
        /// of 68: position 8, mask 0x10, byte piu[Length - 9].
        /// </summary>
        public static bool GPV_isPoeLicense(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return false;
            }

            RcpPlusValue value = null;
            foreach (IDevice device in devices)
            {
                // Same version switch between the two license opcodes as in HasLicense.
                if (device.SWVersionInt >= 1587)
                {
                    value = device.GetDeviceValue(OpCode.AVM_LicenseSupported);
                }
                else
                {
                    value = device.GetDeviceValue(OpCode.AVM_LicenseSupportedOld);
                }

                byte[] piu = value.GetByteArray(0);
                if (piu == null || piu.Length == 0)
                {
                    return false;
                }

                // The PoE bit is 0x10 in the ninth byte counted from the end of the license array.
                // An array shorter than nine bytes holds no PoE bit, so the selection is false.
                int poeMask = (int)0x10; // ninth byte contains the POE bit 
                if (piu.Length < 9 || (piu[piu.Length - 9] & poeMask) != poeMask)
                {
                    return false;
                }
            }
            return true;
        }
        #region Statics private for GPVs

        /// <summary>
        /// Delegates to the shared resolution check with HD720.
        /// </summary>
        private static string GPV_caplist_video_res_hd720(ArrayList devices, IResourceView iResourceView, string key)
        {
            return GPV_caplist_video_res_XXX(devices, iResourceView, key, SectionVideo.ResolutionEnum.HD720);
        }

        /// <summary>
        /// Delegates to the shared resolution check with HD1080.
        /// </summary>
        private static string GPV_caplist_video_res_hd1080(ArrayList devices, IResourceView iResourceView, string key)
        {
            return GPV_caplist_video_res_XXX(devices, iResourceView, key, SectionVideo.ResolutionEnum.HD1080);
        }

        /// <summary>
        /// Returns lowercase "true"/"false", unlike the bool.TrueString results elsewhere; true
        /// only when every device reports IsHD.
        /// </summary>
        private static string GPV_caplist_video_res_hd(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "false";
            }
            foreach (IDevice device in devices)
            {
                if (!device.Capabilities.IsHD)
                {
                    return "false";
                }
            }
            return "true";
        }

        /// <summary>
        /// Every device needs a common capability list with at least one video section entry, and
        /// only the first entry is asked whether it supports the requested resolution.
        /// </summary>
        private static string GPV_caplist_video_res_XXX(ArrayList devices, IResourceView iResourceView, string key, SectionVideo.ResolutionEnum res)
        {
            if (devices.Count == 0)
            {
                return "false";
            }
            foreach (IDevice device in devices)
            {
                ConfCapabilityList cl;
                if (!device.Capabilities.TryGetCommon(out cl))
                {
                    return "false";
                }

                if (cl.sectionVideo.Count == 0)
                {
                    return "false";
                }
                // The section list is cast per entry, so only index 0 decides, whatever later
                // entries contain.
                if (!((SectionVideo)cl.sectionVideo[0]).IsResolution(res))
                {
                    return "false";
                }
            }

            return "true";
        }

        private static string GPV_has_digitalinputs(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Continue if we have at least one selected device and key != null
            if (devices.Count == 0)
            {
                return "False";
            }

            // An empty key also yields "False" before any device is looked at.
            if (key.Length == 0)
            {
                return "False";
            }

            // Every device must report at least one digital input; one device without any gives
            // "False".
            foreach (IDevice device in devices)
            {
                if (device.Capabilities.DigitalInputCount < 1)
                {
                    return "False";
                }
            }

            return "True";
        }

        private static string GPV_has_digitaloutputs(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Continue if we have at least one selected device and key != null
            if (devices.Count == 0)
            {
                return "False";
            }

            // As for digital inputs, an empty key yields "False" before any device is looked at.
            if (key.Length == 0)
            {
                return "False";
            }

            // Every device must report at least one digital output.
            foreach (IDevice device in devices)
            {
                if (device.Capabilities.DigitalOutputCount < 1)
                {
                    return "False";
                }
            }

            return "True";
        }

        private static string GPV_has_videoinputs(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "False";
            }

            // A single device with no video inputs makes the selection "False".
            foreach (IDevice device in devices)
            {
                if (device.Capabilities.VideoInputCount == 0)
                {
                    return "False";
                }
            }

            return "True";
        }

        private static string GPV_has_serialport(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "False";
            }

            // Every device must report a serial port.
            foreach (IDevice device in devices)
            {
                if (!device.Capabilities.SerialPort)
                {
                    return "False";
                }
            }

            return "True";
        }

        /// <summary>
        /// Unlike the other checks, an empty selection returns "True". The counts come from the
        /// resource view's target devices rather than the devices argument, and "True" means the
        /// container reported MultipleValue; for targets with 4 and 1 inputs the result is "True".
        /// </summary>
        private static string GPV_haveDifferentvideoinputcount(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "True";
            }

            Int32ValueContainer vc = new Int32ValueContainer();
            // When the view selects video inputs directly, each target counts as one input and the
            // container receives a single value.
            if (iResourceView.Targets.SelectionMode == TargetMode.VideoInputs)
            {
                vc.Value = 1;
            }
            else
            {
                foreach (IDevice device in iResourceView.Targets.Devices)
                {
                    vc.Value = device.Capabilities.VideoInputCount;
                }
            }

            if (vc.MultipleValue)
            {
                return "True";
            }

            return "False";
        }

        /// <summary>
        /// Returns the video input count shared by the view's targets as a string. It gives "0"
        /// when the view has neither devices nor cameras, "1" in video-input selection mode, and
        /// "0" when the target devices report different counts.
        /// </summary>
        private static string GPV_truevideoinputcount(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView.Targets.Devices.Count() == 0 && iResourceView.Targets.Cameras.Count() == 0)
            {
                return "0";
            }

            Int32ValueContainer vc = new Int32ValueContainer();
            if (iResourceView.Targets.SelectionMode == TargetMode.VideoInputs)
            {
                vc.Value = 1;
            }
            else
            {
                foreach (IDevice device in iResourceView.Targets.Devices)
                {
                    vc.Value = device.Capabilities.VideoInputCount;
                }
            }

            if (vc.MultipleValue)
            {
                return "0";
            }

            return vc.Value.ToString();
        }

        // misc SW configuration properties
        private static string GPV_videoinputcount(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Count providers share this pattern: each device's count is assigned to the
            // container, and a MultipleValue result turns into "0". Counts of 2 and 2 give "2"; 2
            // and 4 give "0", the same text as an empty selection.
            if (devices.Count == 0)
            {
                return "0";
            }

            Int32ValueContainer vc = new Int32ValueContainer();
            foreach (IDevice device in devices)
            {
                vc.Value = device.Capabilities.VideoInputCount;
            }

            if (vc.MultipleValue)
            {
                return "0";
            }

            return vc.Value.ToString();
        }
        /// <summary>
        /// Same pattern as the video input count, over VideoOutputCount.
        /// </summary>
        private static string GPV_videooutputcount(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "0";
            }

            Int32ValueContainer vc = new Int32ValueContainer();
            foreach (IDevice device in devices)
            {
                vc.Value = device.Capabilities.VideoOutputCount;
            }

            if (vc.MultipleValue)
            {
                return "0";
            }

            return vc.Value.ToString();
        }

        /// <summary>
        /// Same pattern over AudioInputCount; differing devices give "0".
        /// </summary>
        private static string GPV_audioinputcount(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "0";
            }

            Int32ValueContainer vc = new Int32ValueContainer();
            foreach (IDevice device in devices)
            {
                vc.Value = device.Capabilities.AudioInputCount;
            }

            if (vc.MultipleValue)
            {
                return "0";
            }

            return vc.Value.ToString();
        }

        /// <summary>
        /// Same pattern over AudioOutputCount.
        /// </summary>
        private static string GPV_audiooutputcount(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "0";
            }

            Int32ValueContainer vc = new Int32ValueContainer();
            foreach (IDevice device in devices)
            {
                vc.Value = device.Capabilities.AudioOutputCount;
            }

            if (vc.MultipleValue)
            {
                return "0";
            }

            return vc.Value.ToString();
        }

        /// <summary>
        /// Same pattern over DigitalInputCount.
        /// </summary>
        private static string GPV_digitalinputcount(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "0";
            }

            Int32ValueContainer vc = new Int32ValueContainer();
            foreach (IDevice device in devices)
            {
                vc.Value = device.Capabilities.DigitalInputCount;
            }

            if (vc.MultipleValue)
            {
                return "0";
            }

            return vc.Value.ToString();
        }

        /// <summary>
        /// Same pattern over DigitalOutputCount.
        /// </summary>
        private static string GPV_digitaloutputcount(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "0";
            }

            Int32ValueContainer vc = new Int32ValueContainer();
            foreach (IDevice device in devices)
            {
                vc.Value = device.Capabilities.DigitalOutputCount;
            }

            if (vc.MultipleValue)
            {
                return "0";
            }

            return vc.Value.ToString();
        }

        /// <summary>
        /// Devices without a common capability list are skipped rather than counted, so only
        /// devices that have one take part in the comparison.
        /// </summary>
        private static string GPV_cameradatabilinxcount(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "0";
            }

            Int32ValueContainer vc = new Int32ValueContainer();
            foreach (IDevice device in devices)
            {
                ConfCapabilityList cl;
                if (device.Capabilities.TryGetCommon(out cl))
                {
                    vc.Value = cl.CameraDataBilinxCount;
                }
            }

            if (vc.MultipleValue)
            {
                return "0";
            }

            return vc.Value.ToString();
        }

        /// <summary>
        /// Uses an unsigned container and reads the first element of AVM_UserCopperPorts from each
        /// device; differing port counts give "0".
        /// </summary>
        private static string GPV_ethcopperportscount(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "0";
            }

            UInt32ValueContainer vc = new UInt32ValueContainer();
            RcpPlusValue rpv = null;
            foreach (IDevice device in devices)
            {
                rpv = device.GetDeviceValue(OpCode.AVM_UserCopperPorts);
                vc.Value = rpv.GetUInt32(0);
            }

            if (vc.MultipleValue)
            {
                return "0";
            }

            return vc.Value.ToString();
        }

        #endregion Statics private for GPVs

        #region Public statics

        /// <summary>
        /// The minimum stream count from GetStreams, as a decimal string.
        /// </summary>
        private static string GPV_streams(ArrayList devices, IResourceView iResourceView, string key)
        {
            return GetStreams(devices, iResourceView, key).ToString();
        }

        /// <summary>
        /// True only when every selected device is non-null, has an RCPP capability record and
        /// reports IndividualEncoderOperationModeConfig equal to 1.
        /// </summary>
        private static string GPV_coderperstream(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return bool.FalseString;
            }

            return devices.Cast<IDevice>().All(d => {
                ConfDeviceCapabilities devCaps;
                return d != null && d.Capabilities.TryGetRcpp(out devCaps) && devCaps.IndividualEncoderOperationModeConfig == 1;
            }).ToString();
        }

        /// <summary>
        /// Builds a "n=n" option list that always contains 1. When every device supports individual
        /// encoder configuration, it also adds 1 through GetStreams, and Distinct removes the
        /// duplicate 1. With a stream count of 3 the result is "1=1|2=2|3=3"; without support it is
        /// "1=1".
        /// </summary>
        private static string GPV_encoder_profiles_streams_vm(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return bool.FalseString;
            }

            var supportsDualStreaming = new List<int> { 1 };
            var individualEncoderConfigSupport = devices.Cast<IDevice>().All(d => {
                ConfDeviceCapabilities devCaps;
                return d != null && d.Capabilities.TryGetRcpp(out devCaps) && devCaps.IndividualEncoderOperationModeConfig == 1;
            });

            if (individualEncoderConfigSupport)
            {
                // The loop bound calls GetStreams on every pass, so device values are read again
                // for each option added.
                for (var i = 1; i <= GetStreams(devices, iResourceView, key); i++)
                {
                    supportsDualStreaming.Add(i);
                }
            }

            supportsDualStreaming = supportsDualStreaming.Distinct().ToList();

            var sb = new StringBuilder();
            foreach (var support in supportsDualStreaming)
            {
                if (sb.Length != 0)
                {
                    sb.Append("|");
                }
                sb.AppendFormat("{0}={0}", support);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Unlike the all-devices checks, one CPP7_3 device whose first codec config value is
        /// 0x0103 makes the result "True"; devices on other platforms are not examined.
        /// </summary>
        private static string GPV_h265NoBFrames(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return bool.FalseString;
            }

            foreach (var d in devices.Cast<IDevice>())
            {
                if (d.TypeInfo.Platform == DTPlatform.CPP7_3)
                {
                    RcpPlusValue value = d.GetDeviceValue(OpCode.VENC_CodecConfig);
                    if (value != null)
                    {
                        if (value.TryGetValue(0, out object codecValueObj))
                        {
                            var codecValue = Convert.ToUInt32(codecValueObj);
                            if (codecValue == 0x0103) // H265 - main
                            {
                                return true.ToString();
                            }
                        }
                    }
                }
            }
            return false.ToString();
        }

        /// <summary>
        /// Takes each device's stream count, with 2 as the default, and returns the smallest over
        /// the selection; counts of 3 and 2 give 2. The source depends on version: 0x700 and later
        /// read active video inputs, 0x450 and later read the operation mode caps, older ones read
        /// the common capability list.
        /// </summary>
        internal static uint GetStreams(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return 0;
            }

            int retVal = maxStreams;
            foreach (IDevice device in devices)
            {
                int camCount = 2;
                if (device.SWVersionInt >= 0x700)
                {
                    RcpPlusValue value = device.GetDeviceValue(OpCode.VINMAN_ActiveVideoInputs);
                    // A missing active-input value falls back to the default of 2.
                    camCount = value == null ? 2 : value.GetInt(0);
                }
                else if (device.SWVersionInt >= 0x450)
                {
                    // camCount is overwritten for every Camera entry, so the value from the last
                    // camera enumerated is the one that reaches the minimum.
                    foreach (KeyValuePair<int, ISubDevice> kvp in device.Camera)
                    {
                        Camera cam = kvp.Value as Camera;

                        if (cam != null)
                        {
                            // The caps value is read once per camera but indexed by the camera's
                            // key, so each camera gets its own byte array.
                            RcpPlusValue value = device.GetDeviceValue(OpCode.VENC_OperationModeCaps);
                            if (value == null)
                            {
                                camCount = 2;
                                continue;
                            }

                            // The key is cast to ushort to serve as the element index within the
                            // caps value.
                            byte[] piu = value.GetByteArray((ushort)kvp.Key);
                            if (piu == null || piu.Length == 0)
                            {
                                camCount = 2;
                            }
                            else
                            {
                                H264OperationModeCaps V2 = new H264OperationModeCaps(piu);
                                camCount = V2.StreamCount;
                            }
                        }
                    }
                }
                else
                {
                    ConfCapabilityList cl;
                    if (device.Capabilities.TryGetCommon(out cl))
                    {
                        // Older firmware reports the count through the common capability list,
                        // asked with the argument 1.
                        camCount = cl.GetVideoStreamCount(1);
                    }
                }

                if (retVal > camCount)
                {
                    retVal = camCount;
                }
            }

            // The sentinel is still in place only when every device reported 255 streams or more;
            // the result is then forced to 2.
            if (retVal == maxStreams)
            {
                retVal = 2;
            }
            return (uint)retVal;
        }

        /// <summary>
        /// gets H264/HEVEC Streams
        /// </summary>
        /// <param name="devices">object of Devices</param>
        /// <returns>number of streams supported by all selected devices</returns>
        public static uint VideoStreamCount(ArrayList devices)
        {
            // The null view and key do not matter, because GetStreams reads only the devices list.
            return GetStreams(devices, null, null);
        }

        /// <summary>
        /// Same text as GPV_streams, the GetStreams minimum as a decimal string.
        /// </summary>
        internal static string GPV_streamcountnojpeg(ArrayList devices, IResourceView iResourceView, string key)
        {
            return GetStreams(devices, iResourceView, key).ToString();
        }

        /// <summary>
        /// "False" as soon as any selected device is on CPP13 or CPP16; any other selection that is
        /// not empty gives "True".
        /// </summary>
        private static string GPV_jpegconfigsupported(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return bool.FalseString;
            }

            foreach(var d in devices.Cast<IDevice>())
            {
                DTPlatform platform = d.TypeInfo.Platform;
                if (platform == DTPlatform.CPP13 || platform == DTPlatform.CPP16)
                {
                    return bool.FalseString;
                }
            }
            return bool.TrueString;
        }

        /// <summary>
        /// Reads byte 2 of element 1 of each device's mirror/rotate caps, skipping devices whose
        /// array is missing or shorter than four bytes. It returns "True" as soon as two devices
        /// disagree, otherwise whether the shared byte is non-zero; an empty selection gives "0".
        /// </summary>
        private static string GPV_rotatemirrorenabled(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "0";
            }

            ByteValueContainer vc = new ByteValueContainer();
            foreach (IDevice device in devices)
            {
                RcpPlusValue rpv = device.GetDeviceValue(OpCode.VIPA_MirrorRotateCaps);
                byte[] piu = rpv.GetByteArray(1);
                if (piu != null && piu.Length >= 4)
                {
                    vc.Value = piu[2];
                    if (vc.MultipleValue)
                    {
                        // Returning here stops the loop at the first disagreement, so later
                        // devices are never read.
                        return "True";
                    }
                }
            }

            if (vc.MultipleValue)
            {
                return "True";
            }

            // With all devices agreeing, a byte of 3 gives "True" and a byte of 0 gives "False".
            return (vc.Value > 0).ToString();
        }

        #endregion Public statics
    }
}
