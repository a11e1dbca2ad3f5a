/*
 * Computes string-valued flags and option lists that decide which dynamic layout elements apply to
 * the current selection of devices and cameras. Each GPV_ method takes the selected devices, the
 * resource view and a key, and returns one of four kinds of value: "True"/"False", a number, an
 * algorithm name or a pipe-separated option list. Most walk the view's cameras (Cameras or
 * VCACameras) or the device list, reading RCPP or BiCom capabilities, firmware versions and the
 * CONF_VIPROC_MODE_r value for each camera ID. Multi-selection is handled in three ways: return on
 * the first device that fails (all must pass), return on the first that matches (any may pass), or
 * value containers that record when devices disagree. FireDetection and IlluminatorSetup are
 * shared helpers behind some of the GPV methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text;

#nullable enable

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators;
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
    using Britetec.RcpPlus;
    using Britetec.VidosLite.ConfigManager;
    using Britetec.VidosLite.ConfigManager.BiComTools;
    using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
    using Britetec.VidosLite.ConfigManager.Controls;
    using Britetec.VidosLite.ConfigManager.RcppTools;
    using Britetec.VidosLite.ConfigManager.Resources.Devices;
    using Britetec.VidosLite.ConfigManager.Utility;

    /// <summary>
    /// Provides helper methods for initializing dynamic layout controls based on
    /// the properties of currently selected video devices.
    /// </summary>
    public partial class DynLayoutTools
    {
        /// <summary>
        /// Returns "False" as soon as one camera vetoes and "True" otherwise, so an empty camera
        /// set yields "True". A camera with RCPP capabilities vetoes when it lacks reference image
        /// check support. A camera without RCPP capabilities vetoes only when its device has the
        /// Thermal feature and either has no capabilities, has exactly one video input, or is a
        /// DinionBolt whose camera ID is 2. Non-thermal cameras without RCPP capabilities do not
        /// affect the result.
        /// </summary>
        public static string GPV_supportReferenceImage(ArrayList devices, IResourceView iResourceView, string key)
        {
            var refImage = new ByteValueContainer();
            foreach (var camera in Cameras(iResourceView))
            {
                if (camera.Device.Capabilities.TryGetRcpp(out var rcppCapabilities))
                {
                    if (!rcppCapabilities.SupportReferenceImageCheck)
                    {
                        return "False";
                    }
                }
                else if (camera.Device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Thermal))
                {
                    if (camera.Device.Capabilities == null || (camera.Device.Capabilities.VideoInputCount == 1) ||
                        ((camera.Device.Type == DeviceType.DinionBolt) && (camera.ID == 2)))
                    {
                        return "False";
                    }
                }
            }

            return "True";
        }

        /// <summary>
        /// Vetoes only through cameras that expose RCPP capabilities and report no brightness check
        /// support; cameras without RCPP capabilities are ignored, and no cameras gives "True".
        /// </summary>
        public static string GPV_supportBrightnessCheck(ArrayList devices, IResourceView iResourceView, string key)
        {
            var refImage = new ByteValueContainer();
            foreach (var camera in Cameras(iResourceView))
            {
                if ((camera.Device.Capabilities.TryGetRcpp(out var rcppCapabilities)) && (!rcppCapabilities.SupportBrightnessCheck))
                {
                    return "False";
                }
            }

            return "True";
        }

        /// <summary>
        /// ANDs a per-camera test over all cameras, looking up the VIPROC mode value by camera ID.
        /// Only cameras that have an entry for their ID take part, so a camera without an entry,
        /// and an empty camera list, both leave the result "True".
        /// </summary>
        public static string GPV_vcaEnabled(ArrayList devices, IResourceView iResourceView, string key)
        {
            var enabled = true;
            foreach (var camera in Cameras(iResourceView))
            {
                // The value is fetched again on every pass; unlike the methods below, nothing is
                // cached here.
                var vcaOperationMode = camera.Device.GetDeviceValue(RcppOpCodes.CONF_VIPROC_MODE_r);

                if (vcaOperationMode.TryGetValue((ushort)camera.ID, out _))
                {
                    // GetInt is truncated to its low byte before comparing with 253, so an int of
                    // 509 (256 + 253) would also compare equal.
                    enabled &= (byte)vcaOperationMode.GetInt((ushort)camera.ID) != 253;
                }
            }

            return enabled.ToString();
        }

        /// <summary>
        /// Evaluates whether global VCA pages can be shown based on
        /// firmware, PTZ capabilities and the current VCA operation mode.
        /// </summary>
        /// <param name="devices">The list of selected devices.</param>
        /// <param name="iResourceView">The current resource view.</param>
        /// <param name="key">The GPV key being evaluated.</param>
        /// <returns>
        /// <c>"True"</c> when the pages should be enabled; otherwise <c>"False"</c>.
        /// </returns>
        public static string GPV_globalVcaPages(ArrayList devices, IResourceView iResourceView, string key)
        {
            string featureEnabled;
            // The lowest firmware version among the selected devices gates everything; below 1600
            // the method returns "False" without looking at any camera.
            featureEnabled = RcppUtil.GetMinimalFirmwareVersion(devices) >= 1600 ? "true" : "false";

            // Return on early failure
            if (featureEnabled == "false")
            {
                return "False";
            }

            // The sequence is enumerated twice below, once to cache and once to check; a camera
            // that is missing from the cache in the second pass makes the method return "False".
            IEnumerable<Camera> cameras = Cameras(iResourceView);

            // Cache OpCode values
            var cameraValues = new Dictionary<Camera, RcpPlusValue>();
            foreach (var camera in cameras)
            {
                // ContainsKey keeps the first fetched value when the same camera appears more than
                // once, so each camera's device value is requested only once.
                if (!cameraValues.ContainsKey(camera))
                {
                    cameraValues[camera] = camera.Device.GetDeviceValue(RcppOpCodes.CONF_VIPROC_MODE_r);
                }
            }

            var vcaOperationModes = new ByteValueContainer();
            foreach (var camera in cameras)
            {
                // Every camera must have RCPP capabilities, report IsPTZInVCD and have a cached
                // mode value; the first camera that fails any of these ends the method with
                // "False".
                if ((!camera.Device.Capabilities.TryGetRcpp(out var rcppCapabilities)))
                {
                    return "False";
                }

                if (!rcppCapabilities.IsPTZInVCD)
                {
                    return "False";
                }

                if (!cameraValues.TryGetValue(camera, out var vcaOperationMode))
                {
                    return "False";
                }

                if (vcaOperationMode.TryGetValue((ushort)camera.ID, out var opModeValue))
                {
                    // Each camera's mode is written into the same container, which remembers
                    // whether different values were seen; the check below looks at both.
                    vcaOperationModes.Value = (byte)vcaOperationMode.GetInt((ushort)camera.ID);
                }
            }
            // Succeeds only when all cameras that had a mode entry agree and the shared value is
            // 0. For example, modes 0 and 0 give "True", while modes 0 and 1 set MultipleValue and
            // give "False".
            if (!vcaOperationModes.MultipleValue && vcaOperationModes.Value == 0)
            {
                return "True";
            }
            else
            {
                return "False";
            }
        }

        /// <summary>
        /// Every camera needs RCPP capabilities, a device software version of at least 2193 and a
        /// valid IVA pack list. found stays false when there are no cameras, so an empty selection
        /// gives "False" rather than "True".
        /// </summary>
        public static string GPV_hasIVAPacks(ArrayList devices, IResourceView iResourceView, string key)
        {
            var found = false;
            foreach (var camera in Cameras(iResourceView))
            {
                if (camera.Device.Capabilities.TryGetRcpp(out var rcppCapabilities) == false)
                {
                    return "False";
                }

                if (camera.Device.SWVersionInt < 2193)
                {
                    return "False";
                }

                if (rcppCapabilities.IVAPackList.Valid() == false)
                {
                    return "False";
                }

                found = true;
            }

            return found ? "True" : "False";
        }


        /// <summary>
        /// Same rules as GPV_hasIVAPacks, with the added requirement that every camera's pack list
        /// reports the perimeter pack.
        /// </summary>
        public static string GPV_hasPerimeterPack(ArrayList devices, IResourceView iResourceView, string key)
        {
            var found = false;
            foreach (var camera in Cameras(iResourceView))
            {
                if (camera.Device.Capabilities.TryGetRcpp(out var rcppCapabilities) == false)
                {
                    return "False";
                }

                if (camera.Device.SWVersionInt < 2193)
                {
                    return "False";
                }

                if ((rcppCapabilities.IVAPackList.Valid() == false) || (!rcppCapabilities.IVAPackList.PerimeterPackAvailable))
                {
                    return "False";
                }

                found = true;
            }

            return found ? "True" : "False";
        }

        /// <summary>
        /// Builds a pipe-separated list of value=label pairs for the packs available on every
        /// camera. Each flag starts true and is cleared by the first camera lacking that pack, so
        /// the list is the intersection across cameras.
        /// </summary>
        public static string GPV_IVAPacks(ArrayList devices, IResourceView iResourceView, string key)
        {
            var buildingsPackAvailable = true;
            var trafficPackAvailable = true;
            var perimeterPackAvailable = true;
            var visualGunDetectPackAvailable = true;
            var ppePackAvailable = true;
            var appearancePackAvailable = true;
            var lprPackAvailable = true;
            var litePackAvailable = true;

            // With no cameras the loop never runs and every flag stays true, so every entry except
            // the lite one is emitted.
            foreach (var camera in Cameras(iResourceView))
            {
                if (!camera.Device.Capabilities.TryGetRcpp(out var rcppCapabilities))
                {
                    // An empty string, not "False", is returned when any camera lacks RCPP
                    // capabilities or a valid pack list, which leaves no options at all.
                    return "";
                }

                if (!rcppCapabilities.IVAPackList.Valid())
                {
                    return "";
                }

                if (!rcppCapabilities.IVAPackList.BuildingsPackAvailable)
                {
                    buildingsPackAvailable = false;
                }

                if (!rcppCapabilities.IVAPackList.TrafficDetectorPackAvailable)
                {
                    trafficPackAvailable = false;
                }

                if (!rcppCapabilities.IVAPackList.PerimeterPackAvailable)
                {
                    perimeterPackAvailable = false;
                }

                if (!rcppCapabilities.IVAPackList.VisualGunDetectionPackAvailable)
                {
                    visualGunDetectPackAvailable = false;
                }

                if (!rcppCapabilities.IVAPackList.PPEPackAvailable)
                {
                    ppePackAvailable = false;
                }

                if (!rcppCapabilities.IVAPackList.AppearancePackAvailable)
                {
                    appearancePackAvailable = false;
                }

                if (!rcppCapabilities.IVAPackList.LPRPackAvailable)
                {
                    lprPackAvailable = false;
                }

                if (!rcppCapabilities.IVAPackList.LitePackAvailable)
                {
                    litePackAvailable = false;
                }
            }

            // Entries are appended in a fixed order: buildings, perimeter or lite, traffic, gun
            // detection, PPE, appearance, then LPR. Each block adds the separator only when
            // something precedes it. Example: buildings and traffic on all cameras give
            // "viproc_s_build=<label>|viproc_s_traffic=<label>", with the labels taken from tr.
            var ivaPacks = new StringBuilder();
            if (buildingsPackAvailable)
            {
                if (ivaPacks.Length > 0)
                {
                    ivaPacks.Append("|");
                }
                ivaPacks.AppendFormat("{0}={1}", "viproc_s_build", tr("IVA Pro Buildings"));
            }

            // The perimeter entry takes precedence. The lite entry is offered only when perimeter
            // is missing on at least one camera and lite is available on all of them.
            if (perimeterPackAvailable)
            {
                if (ivaPacks.Length > 0)
                {
                    ivaPacks.Append("|");
                }
                ivaPacks.AppendFormat("{0}={1}", "viproc_s_perimeter", tr("IVA Pro Perimeter"));
            }
            else if (litePackAvailable)
            {
                if (ivaPacks.Length > 0)
                {
                    ivaPacks.Append("|");
                }
                ivaPacks.AppendFormat("{0}={1}", "viproc_s_lite", tr("IVA Lite"));
            }

            if (trafficPackAvailable)
            {
                if (ivaPacks.Length > 0)
                {
                    ivaPacks.Append("|");
                }
                ivaPacks.AppendFormat("{0}={1}", "viproc_s_traffic", tr("IVA Pro Traffic"));
            }

            if (visualGunDetectPackAvailable)
            {
                if (ivaPacks.Length > 0)
                {
                    ivaPacks.Append("|");
                }
                ivaPacks.AppendFormat("{0}={1}", "viproc_s_weapon", tr("IVA Pro Visual Gun Detection"));
            }

            if (ppePackAvailable)
            {
                if (ivaPacks.Length > 0)
                {
                    ivaPacks.Append("|");
                }
                ivaPacks.AppendFormat("{0}={1}", "viproc_s_ppe", tr("IVA Pro PPE"));
            }

            if (appearancePackAvailable)
            {
                if (ivaPacks.Length > 0)
                {
                    ivaPacks.Append("|");
                }
                ivaPacks.AppendFormat("{0}={1}", "viproc_s_appearance", tr("IVA Pro Appearance"));
            }

            if (lprPackAvailable)
            {
                if (ivaPacks.Length > 0)
                {
                    ivaPacks.Append("|");
                }
                // The LPR entry uses the value "viproc_lpr", without the "viproc_s_" prefix
                // carried by the other entries.
                ivaPacks.AppendFormat("{0}={1}", "viproc_lpr", tr("IVA LPR MMR DGS"));
            }

            return ivaPacks.ToString();
        }

        /// <summary>
        /// Returns "True" only when every VCA camera passes all of these: firmware of 1616 or
        /// later, RCPP capabilities reporting SOD detection, and an algorithm name starting with
        /// "viproc_s". The camera must also have a cached mode value and, where a mode entry exists
        /// for its ID, a mode in the range 1 to maxStreams.
        /// </summary>
        public static string GPV_sodAvailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            IEnumerable<Camera> cameras = VCACameras(iResourceView);

            // cache oid values
            Dictionary<Camera, RcpPlusValue> cameraValues = [];
            foreach (var camera in cameras)
            {
                var cameraRoutingInput = camera.Device.GetDeviceValue(RcppOpCodes.CONF_VIPROC_DLL_NAME_r);

                var vcaOperationMode = camera.Device.GetDeviceValue(RcppOpCodes.CONF_VIPROC_MODE_r);
                // Add requires each camera to appear once in the sequence; a camera yielded twice
                // throws ArgumentException, unlike the ContainsKey guard used in the other
                // methods.
                cameraValues.Add(camera, vcaOperationMode);
            }

            bool streamsOK = true;
            foreach (var camera in cameras)
            {
                // Checks run in the written order and the first failure returns, so a camera with
                // low firmware returns "False" before its capabilities are read.
                if (camera.Device.SWVersionInt < 1616)
                {
                    return "False";
                }

                if (camera.Device.Capabilities.TryGetRcpp(out var rcppCapabilities) == false)
                {
                    return "False";
                }

                if (rcppCapabilities.SodDetectionAvailable == false)
                {
                    return "False";
                }

                if (camera.VCAAlgorithm.StartsWith("viproc_s") == false)
                {
                    return "False";
                }

                if (!cameraValues.TryGetValue(camera, out var vcaOperationMode))
                {
                    return "False";
                }

                var vcaStreamMode = vcaOperationMode.TryGetValue((ushort)camera.ID, out var streamModeValue);
                if (vcaStreamMode)
                {
                    var intval = (byte)vcaOperationMode.GetInt((ushort)camera.ID);
                    // A mode of 0, or one above maxStreams, clears streamsOK. That flag is only
                    // evaluated after the loop, so the remaining cameras are still checked and can
                    // return "False" on their own rules first.
                    streamsOK &= (intval > 0 && intval <= maxStreams);
                }
            }

            if (streamsOK == false)
            {
                return "False";
            }

            return "True";
        }

        /// <summary>
        /// Returns "True" if anyone of all selected cameras has Fire detection
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GPV_fireDetection(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Delegates to FireDetection with the view's targets. The result is "True" only when
            // at least one VCA camera exists and every one passes the fire checks there.
            return FireDetection(devices, iResourceView.Targets).ToString();
        }

        /// <summary>
        /// Reports the FireDetection capability shared by the view's devices as an integer string.
        /// It returns "0" when the minimal firmware is below 1889, and "&lt;multiple&gt;" when
        /// devices disagree.
        /// </summary>
        public static string GPV_fireMode(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 1889)
            {
                return "0";
            }
            else
            {
                StringValueContainer svc = new StringValueContainer();

                // Iterates iResourceView.Targets.Devices, not the devices argument. Null entries
                // and devices without RCPP capabilities contribute "0", so one RCPP device with a
                // nonzero capability and one device without RCPP give "<multiple>".
                foreach (var dev in iResourceView.Targets.Devices)
                {
                    if ((dev != null) && dev.Capabilities.TryGetRcpp(out var rcppCapabilities))
                    {

                        svc.Value = ((int)rcppCapabilities.FireDetection).ToString();
                    }
                    else
                    {
                        svc.Value = "0";
                    }
                }

                if (!svc.MultipleValue)
                {
                    return svc.Value;
                }
            }

            return "<multiple>";
        }


        /// <summary>
        /// Returns true only when the minimal firmware is at least 1889 and at least one VCA camera
        /// exists. Every camera must also have RCPP capabilities with fire detection other than No,
        /// not be a virtual line, and have a cached mode value. If a mode entry exists for its ID,
        /// that mode must be other than 253. Mode values are fetched for all cameras first, then
        /// checked in a second pass.
        /// </summary>
        public static bool FireDetection(IEnumerable devices, IIoTarget target)
        {
            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 1889)
            {
                return (false);
            }

            IEnumerable<Camera> cameras = VCACameras(target);

            // cache oid values
            Dictionary<Camera, RcpPlusValue> cameraValues = [];
            foreach (Camera camera in cameras)
            {
                if (!cameraValues.ContainsKey(camera))
                {
                    // cache it 
                    RcpPlusValue vcaOperationMode = camera.Device.GetDeviceValue(RcppOpCodes.CONF_VIPROC_MODE_r);
                    cameraValues[camera] = vcaOperationMode;
                }
            }

            foreach (Camera camera in cameras)
            {
                IDevice device = camera.Device;

                if (!device.Capabilities.TryGetRcpp(out var rcppCapabilities))
                {
                    return (false);
                }

                if (rcppCapabilities.FireDetection == ConfDeviceCapabilities.FireDetectionEn.No)
                {
                    return (false);
                }

                if (camera.VirtualLine)
                {
                    return (false);
                }

                if (!cameraValues.TryGetValue(camera, out var vcaOperationMode))
                {
                    return (false);
                }

                if (vcaOperationMode.TryGetValue((ushort)camera.ID, out object? vcaOperationModeValue))
                {
                    byte value = (byte)vcaOperationMode.GetInt((ushort)camera.ID);

                    if (value == 253)
                    {
                        return (false);
                    }
                }
            }

            // Count() enumerates the cameras again. An empty sequence passes every check above,
            // and this line turns it into false.
            bool result = cameras.Count() > 0;
            return (result);
        }

        /// <summary>
        /// Starts true and is cleared by the first VCA camera whose mode for its ID equals
        /// maxStreams or 254; CPP5 firmware skips the scan and always gets "True".
        /// </summary>
        public static string GPV_fixedProfile(ArrayList devices, IResourceView iResourceView, string key)
        {
            var result = true;

            if (VersionTools.GetFirmwareType(devices) == DTPlatform.CPP5)  // Do not change for CPP5
                return result.ToString();

            foreach (Camera camera in VCACameras(iResourceView))
            {
                var vcaOperationMode = camera.Device.GetDeviceValue(RcppOpCodes.CONF_VIPROC_MODE_r);

                if (vcaOperationMode.TryGetValue((ushort)camera.ID, out var modeValue))
                {
                    byte mode = (byte)modeValue;

                    if (mode == maxStreams || mode == 254)
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result.ToString();
        }


        /// <summary>
        /// Returns "True" only when there is at least one VCA camera and all of them use exactly
        /// "viproc"; an algorithm such as "viproc_s" fails the exact comparison.
        /// </summary>
        public static string GPV_isMotionAlgo(ArrayList devices, IResourceView iResourceView, string key)
        {
            IEnumerable<Camera> cameras = VCACameras(iResourceView);

            if (cameras.Count() == 0)
            {
                return (false.ToString());
            }

            foreach (Camera camera in cameras)
            {
                if (camera.VCAAlgorithm != "viproc")
                {
                    return (false.ToString());
                }
            }

            return (true.ToString());
        }

        /// <summary>
        /// ORs over the view's target devices: the first device with RCPP capabilities listing the
        /// LPR pack gives "True". Devices without RCPP capabilities are skipped, and a null device
        /// list gives "False".
        /// </summary>
        public static string GPV_lprAvailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView.Targets.Devices == null)
            {
                return (false.ToString());
            }

            foreach (IDevice device in iResourceView.Targets.Devices)
            {
                if (device.Capabilities.TryGetRcpp(out var rcppCapabilities))
                {
                    if (rcppCapabilities.IVAPackList.LPRPackAvailable)
                    {
                        return (true.ToString());
                    }
                }
            }

            return (false.ToString());
        }

        /// <summary>
        /// Returns the algorithm name shared by all VCA cameras, or an empty string when there are
        /// none or they differ. For example, "viproc_s" and "viproc_s" give "viproc_s", while
        /// "viproc_s" and "viproc_m" give "".
        /// </summary>
        public static string GPV_VCAAlgo(ArrayList devices, IResourceView iResourceView, string key)
        {
            IEnumerable<Camera> cameras = VCACameras(iResourceView);

            if (cameras.Count() == 0)
            {
                return (string.Empty);
            }

            string vcaAlgo = cameras.First().VCAAlgorithm;

            foreach (Camera camera in cameras)
            {
                if (vcaAlgo != camera.VCAAlgorithm)
                {
                    return (string.Empty);
                }
            }

            return (vcaAlgo);
        }

        /// <summary>
        /// Same all-cameras test as GPV_isMotionAlgo, but for the exact name "viproc_m".
        /// </summary>
        public static string GPV_isMOBAlgo(ArrayList devices, IResourceView iResourceView, string key)
        {
            IEnumerable<Camera> cameras = VCACameras(iResourceView);

            if (cameras.Count() == 0)
            {
                return (false.ToString());
            }

            foreach (Camera camera in cameras)
            {
                if (camera.VCAAlgorithm != "viproc_m")
                {
                    return (false.ToString());
                }
            }

            return (true.ToString());
        }

        /// <summary>
        /// Passes a camera when its algorithm starts with "viproc_f", or when its device type is
        /// CPP13 whatever the algorithm; an empty camera set gives "False".
        /// </summary>
        public static string GPV_isFireAlgo(ArrayList devices, IResourceView iResourceView, string key)
        {
            IEnumerable<Camera> cameras = VCACameras(iResourceView);

            if (cameras.Count() == 0)
            {
                return (false.ToString());
            }

            foreach (Camera camera in cameras)
            {
                // correction for CPP13, where fire detection has another algo
                if ((!camera.VCAAlgorithm.StartsWith("viproc_f")) && (camera.Device.Type != DeviceType.CPP13))
                {
                    return (false.ToString());
                }
            }

            return (true.ToString());
        }



        /// <summary>
        /// Works on the devices argument: an empty list gives "False", otherwise every device must
        /// pass IlluminatorSetup.
        /// </summary>
        private static string GPV_isIRavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count <= 0)
            {
                return "False";
            }

            foreach (IDevice device in devices)
            {
                if (!IlluminatorSetup(device))
                {
                    return "False";
                }
            }

            return "True";
        }
        /// <summary>
        /// Returns true only for a device that has all of these: an RCPP device class, a non-null
        /// value for the BiCom key read here, and BiCom capabilities. Its illuminator setup must
        /// also be Illuminator850, FixedIlluminator300 or Ild0300; any other setup or missing piece
        /// gives false.
        /// </summary>
        private static bool IlluminatorSetup(IDevice device)
        {
            if ((device.RcppDeviceClass != null) && (device.GetBiComValue("bicom:0004041201us") != null))
            {
                if (device.Capabilities.TryGetBiCom(out var biComCapabilities))
                {
                    IlluminatorSetupEn iris = biComCapabilities.IlluminatorSetup;
                    switch (iris)
                    {
                        case IlluminatorSetupEn.Illuminator850:
                        case IlluminatorSetupEn.FixedIlluminator300:
                        case IlluminatorSetupEn.Ild0300:
                            return true;
                        default:
                            break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Every device must pass the same RCPP class, BiCom value and capability checks as
        /// IlluminatorSetup and report exactly Ild0300. The first failing device returns "False",
        /// and an empty list returns "True".
        /// </summary>
        private static string GPV_isILx300(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (IDevice device in devices)
            {
                if ((device.RcppDeviceClass != null) && (device.GetBiComValue("bicom:0004041201us") != null))
                {
                    if (device.Capabilities.TryGetBiCom(out var biComCapabilities))
                    {
                        if (biComCapabilities.IlluminatorSetup == IlluminatorSetupEn.Ild0300)
                        {
                            // continue moves on to the next device; the three "False" returns
                            // below are reached only when a device fails one of the checks.
                            continue;
                        }

                        return "False";
                    }

                    return "False";
                }

                return "False";
            }

            return "True";
        }

        /// <summary>
        /// Every device's URL protocol must equal "https" exactly, in a case-sensitive comparison,
        /// and an empty list gives "True". The cast to IDeviceBase throws InvalidCastException for
        /// an entry that does not implement it.
        /// </summary>
        private static string GPV_ishttps(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (IDevice device in devices)
            {
                if (((IDeviceBase)device).URL.Protocol != "https")
                {
                    return "False";
                }
            }

            return "True";
        }


        /// <summary>
        /// ORs over the devices: the first OEM device gives "True", while no OEM device or an empty
        /// list gives "False".
        /// </summary>
        private static string GPV_contains_oem_device(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (IDevice device in devices)
            {
                if (device.TypeInfo.IsOEM)
                {
                    return "True";
                }
            }

            return "False";
        }

        /// <summary>
        /// Accepts a different set from IlluminatorSetup: Ild0300, VariableIlluminator300 and
        /// FixedIlluminator300 pass, Illuminator850 does not. An empty list gives "True".
        /// </summary>
        private static string GPV_isVLavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            foreach (IDevice device in devices)
            {
                if ((device.RcppDeviceClass != null) && (device.GetBiComValue("bicom:0004041201us") != null))
                {
                    if (device.Capabilities.TryGetBiCom(out var biComCapabilities))
                    {
                        IlluminatorSetupEn iris = biComCapabilities.IlluminatorSetup;
                        switch (iris)
                        {
                            case IlluminatorSetupEn.Ild0300:
                            case IlluminatorSetupEn.VariableIlluminator300:
                            case IlluminatorSetupEn.FixedIlluminator300:
                                // Inside the switch, continue applies to the enclosing foreach and
                                // skips the "False" return for this device; break only leaves the
                                // switch.
                                continue;
                            default:
                                break;
                        }

                        return "False";
                    }

                    return "False";
                }

                return "False";
            }

            return "True";
        }

        /// <summary>
        /// Returns "True" if all devices of the current selection have VCA analytics.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GPV_isvcaavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            return (IsVCAAvailable(devices, iResourceView, key).ToString());
        }
        /// <summary>
        /// Like the VCA wrapper above, these pass all arguments through and format the helper's
        /// bool with ToString, giving "True" or "False".
        /// </summary>
        private static string GPV_isaudioavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            return (IsAudioAvailable(devices, iResourceView, key).ToString());
        }
        private static string GPV_isipmatrixavailable(ArrayList devices, IResourceView iResourceView, string key)
        {
            return (IsIpMatrixAvailable(devices, iResourceView, key).ToString());
        }

        /// <summary>
        /// Returns "True" if all selected devices are senders/encoders (multiselect)
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GPV_issender(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Same expression as GPV_isencoder below, so both keys always give the same answer.
            return (DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Encoder).ToString());
        }

        /// <summary>
        /// Returns "True" if all selected devices are receivers/decoders (multiselect)
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GPV_isreceiver(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Same expression as GPV_isdecoder below, so both keys always give the same answer.
            return (DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Decoder).ToString());
        }
        /// <summary>
        /// Returns "True" if all selected devices have the feature "camera" or "Video inputs tab" is selceted
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GPV_iscamera(ArrayList devices, IResourceView iResourceView, string key)
        {
            // In video-inputs selection mode the device check is skipped. The literal here is
            // lowercase "true", while the other path uses bool.ToString and yields "True".
            if (iResourceView.Targets.SelectionMode == TargetMode.VideoInputs)
            {
                return "true";
            }

            return (DeviceTools.IsCamera(devices).ToString());
        }

        /// <summary>
        /// Returns "True" if  any of the selected devices have the type "panoramic".
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GPV_isPanoramic(ArrayList devices, IResourceView iResourceView, string key)
        {
            // Reads iResourceView.Targets.Devices rather than the devices argument; one
            // panoramic-class device is enough for "True".
            return (iResourceView.Targets.Devices.Where(d => d.TypeInfo.DeviceClass == DeviceClassEn.PanoramicCamera).Count() > 0) ? "True" : "False";
        }

        /// <summary>
        /// Returns "True" if all selected devices have the feature encoder/sender (multiselect)
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GPV_isencoder(ArrayList devices, IResourceView iResourceView, string key)
        {
            return (DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Encoder).ToString());
        }

        /// <summary>
        /// Returns "True" if all selected devices have the feature transcoder (multiselect)
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GPV_istranscoder(ArrayList devices, IResourceView iResourceView, string key)
        {
            return (DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Transcoder).ToString());
        }

        /// <summary>
        /// Returns "True" if all selected devices have the feature decoder/receiver (multiselect)
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="iResourceView"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GPV_isdecoder(ArrayList devices, IResourceView iResourceView, string key)
        {
            return (DeviceTools.AndFeatures(devices).HasFlag(DeviceFeature.Decoder).ToString());
        }

        /// <summary>
        /// Returns "True" if the currently selected camera (multiselect) has calibration by recognized and limited obj
        /// </summary>
        /// <param name="devices">Currently selected Devices</param>
        /// <param name="iResourceView">Current resource view</param>
        /// <param name="key">Key of GPV</param>
        /// <returns></returns>
        private static string GPV_hascalibration(ArrayList devices, IResourceView iResourceView, string key)
        {
            // These gates run in order: a null view, an empty device list or a minimal firmware
            // below 1600 each give "False" before any camera is examined.
            if (iResourceView == null)
            {
                return "False";
            }

            if (devices.Count == 0)
            {
                return "False";
            }

            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 1600)
            {
                return "False";
            }

            IEnumerable<Camera> cameras = Cameras(iResourceView);
            bool result = false;

            // Returns "True" at the first camera that qualifies. PTZ devices with minimal firmware
            // below 1808 qualify only for camera ID 1. Otherwise, devices with ConfVirtualLines
            // qualify for non-virtual-line cameras, and all others qualify. Example: a PTZ
            // selection at firmware 1700 with cameras 1 and 2 returns "True" through camera 1.
            foreach (Camera camera in cameras)
            {
                if ((camera.Device.IsPTZCamera) && (RcppUtil.GetMinimalFirmwareVersion(devices) < 1808))
                {
                    result = camera.ID == 1;
                }
                else if (camera.Device.ConfVirtualLines != null)
                {
                    result = !camera.VirtualLine;
                }
                else
                {
                    result = true;
                }

                if (result)
                {
                    return "True";
                }
            }

            return "False";
        }
        /// <summary>
        /// Returns "True" if no calibration is required, which is not the case for one camera with buildings pack only 
        /// </summary>
        /// <param name="devices">Currently selected Devices</param>
        /// <param name="iResourceView">Current resource view</param>
        /// <param name="key">Key of GPV</param>
        /// <returns></returns>
        private static string GPV_nocalibrationrequired(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (iResourceView == null)
            {
                return "False";
            }

            // Any count other than one, including an empty list, gives "True" without looking at
            // cameras.
            if (devices.Count != 1)
            {
                return "True";
            }

            if (RcppUtil.GetMinimalFirmwareVersion(devices) < 1600)
            {
                return "False";
            }

            IEnumerable<Camera> cameras = Cameras(iResourceView);

            foreach (Camera camera in cameras)
            {
                // Returns "True" only when some camera has a valid pack list holding exactly one
                // pack, and that pack is buildings. Cameras without RCPP capabilities never match.
                if ((camera.Device.Capabilities.TryGetRcpp(out var rcppCapabilities)) && (rcppCapabilities.IVAPackList.Valid()) && (rcppCapabilities.IVAPackList.NumPacksAvailable == 1) && (rcppCapabilities.IVAPackList.BuildingsPackAvailable))
                {
                    return "True";
                }
            }

            return "False";
        }

        private static string GPV_deviceisonline(ArrayList devices, IResourceView iResourceView, string key)
        {
            return (DeviceIsOnline(devices, iResourceView, key).ToString());
        }

        /// <summary>
        /// Every device must expose common capabilities with DualStream set; an empty list, or any
        /// device without common capabilities, gives "False".
        /// </summary>
        private static string GPV_dualstream(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "False";
            }

            foreach (IDevice device in devices)
            {
                if (device.Capabilities.TryGetCommon(out var commonCapabilities))
                {
                    if (!commonCapabilities.DualStream)
                    {
                        return "False";
                    }
                }
                else
                {
                    return "False";
                }
            }

            return "True";
        }

        /// <summary>
        /// Every device must have RCPP capabilities with a non-zero StreamPriorityStreams count; an
        /// empty list gives "False".
        /// </summary>
        private static string GPV_streamPriority(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "False";
            }

            foreach (IDevice device in devices)
            {
                if (device.Capabilities.TryGetRcpp(out var rcppCapabilities))
                {
                    if (rcppCapabilities.StreamPriorityStreams == 0)
                    {
                        return "False";
                    }
                }
                else
                {
                    return "False";
                }
            }

            return "True";
        }

        /// <summary>
        /// Returns the serial port application byte shared by all devices as a decimal string, or
        /// "-1" for an empty list or when devices disagree.
        /// </summary>
        private static string GPV_serialportfunction(ArrayList devices, IResourceView iResourceView, string key)
        {
            if (devices.Count == 0)
            {
                return "-1";
            }

            ByteValueContainer svc = new ByteValueContainer();
            RcpPlusValue? rp = null;

            foreach (IDevice device in devices)
            {
                rp = device.GetDeviceValue(RcppOpCodes.CONF_SERIAL_PORT_APP_VAL_r);
                // Byte index 1 of each device's value is written into the container, which sets
                // MultipleValue when a later device's byte differs. For example, bytes 3 and 3
                // give "3", while 3 and 5 give "-1".
                svc.Value = rp.GetByte(1);
            }
            
            // check multiple value within result set
            if (svc.MultipleValue)
            {
                return "-1";
            }

            return svc.Value.ToString();
        }

    }
}
