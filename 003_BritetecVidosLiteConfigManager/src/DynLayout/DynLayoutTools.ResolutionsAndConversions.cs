/*
 * Turns device capabilities and video-format codes into pipe-separated "key=text" value maps for
 * layout choices. It also converts raw attribute strings into ints, decimals, chars and bools,
 * returning fallbacks instead of throwing. GetVideoResolutions checks every camera's common
 * capability list and labels each accepted resolution through TryGetResolution. The format-based
 * methods pick fixed maps from a numeric video format code and the device list, and GetFpsMap
 * relies on GetBaseRate to choose a base rate before picking a rate table. FastExpressionProvider
 * resolves named constants in expressions: first from "cm:" control references, then from the
 * static delegate table, then by reflection, and otherwise returns "0".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Controls;
using System.Reflection;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class DynLayoutTools
    {

        // returns empty if no valid data
        public static string GetVideoResolutions(Int32 stream, bool wd, IEnumerable<ISubDevice> cameras)
        {
            // The base list is tried in this order, so the output map lists resolutions in this
            // order. The three widescreen entries are added only when wd is set.
            var resolutions = new List<SectionVideo.ResolutionEnum>()
            {
                SectionVideo.ResolutionEnum.QCIF,
                SectionVideo.ResolutionEnum.CIF,
                SectionVideo.ResolutionEnum._2CIF,
                SectionVideo.ResolutionEnum._4CIF,
                SectionVideo.ResolutionEnum.QVGA,
                SectionVideo.ResolutionEnum.VGA
            };

            if (wd)
            {
                resolutions.Add(SectionVideo.ResolutionEnum.WD144);
                resolutions.Add(SectionVideo.ResolutionEnum.WD288);
                resolutions.Add(SectionVideo.ResolutionEnum.WD432);
            }

            StringBuilder builder = new StringBuilder();

            // Starts true and turns false only when some device reports no HD capability, so an
            // empty or device-less camera list keeps the HD labels.
            bool isHD = true;

            // Set when any device is one of the listed types. It is passed to TryGetResolution so
            // that CIF and 4CIF get the 240p/480p labels even when not every device is HD.
            var mapCifToXp = false;

            // Devices are filtered for null here; the resolution loop below treats a camera
            // without a device as lacking video capabilities.
            var devicesOk = cameras.Select(c => c.Device).Where(d => d != null);
            // devicesOk is a deferred query, so each of the two loops re-reads cameras and
            // re-applies the null filter.
            foreach (var device in devicesOk)
            {
                switch (device.Type)
                {
                    case DeviceType.CPP7_3:
                    case DeviceType.CPP7_3_AR:
                    case DeviceType.CPP7_3_MIC_7000:
                    case DeviceType.DINION_XF_720:
                    case DeviceType.DINION_XF_MP:
                        mapCifToXp = true;
                        break;
                }
            }

            // Stops at the first non-HD device. isHD is a single flag for the whole selection, not
            // a per-camera value.
            foreach (var device in devicesOk)
            {
                if (!isHD)
                {
                    break;
                }

                if (!device.Capabilities.IsHD)
                {
                    isHD = false;
                }
            }

            // A resolution is offered only when every camera supports it for the requested stream.
            // Example: with two cameras where only one lists VGA for the stream, VGA is dropped
            // from the result.
            foreach (var res in resolutions)
            {
                var allOk = true;
                // Once allOk is false, the remaining cameras are skipped. With no cameras at all,
                // allOk stays true, so every resolution in the list reaches TryGetResolution.
                foreach (var camera in cameras)
                {
                    if (!allOk)
                    {
                        break;
                    }

                    ConfCapabilityList confCapabilityList;
                    // A missing device, no common capability list or an empty video section
                    // disqualifies this resolution for the whole selection, just as an explicit
                    // lack of support does.
                    if (camera.Device == null ||
                        !camera.Device.Capabilities.TryGetCommon(out confCapabilityList) ||
                        confCapabilityList.sectionVideo.Count == 0)
                    {
                        allOk = false;
                        continue;
                    }

                    // The camera ID is narrowed to UInt16 to pick the video section for that
                    // camera and stream. A null section counts as unsupported.
                    var sect = confCapabilityList.GetSectionVideo((UInt16)camera.ID, stream);
                    allOk = sect != null && sect.IsResolution(res);
                }

                // Each accepted resolution becomes key=text joined by '|'. Example: with wd false
                // and all devices HD, the result is 0=QCIF|1=240p|2=2CIF|3=480p|6=QVGA|7=VGA.
                if (allOk && TryGetResolution(res, out uint i, out string text, isHD, mapCifToXp))
                {
                    if (builder.Length > 0)
                        builder.Append("|");
                    builder.AppendFormat("{0}={1}", i, text);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Maps a resolution to the numeric key and display text used in value maps. The keys match
        /// those in ResolutionByKey, and keys 4 and 5 are never produced here. For any other enum
        /// value it returns false with index 0 and null text.
        /// </summary>
        public static bool TryGetResolution(SectionVideo.ResolutionEnum res, out uint index, out string text, bool isHD, bool mapCifToXp)
        {
            index = 0;
            text = null;

            switch (res)
            {

                case SectionVideo.ResolutionEnum.QCIF:
                    index = 0;
                    text = "QCIF";
                    break;

                case SectionVideo.ResolutionEnum.CIF:
                    index = 1;
                    // CIF is shown as 240p when the selection is all HD or contains one of the
                    // mapCifToXp device types; otherwise it stays plain CIF.
                    text = isHD || mapCifToXp ? "240p" : "CIF";
                    break;

                case SectionVideo.ResolutionEnum._2CIF:
                    index = 2;
                    text = "2CIF";
                    break;

                case SectionVideo.ResolutionEnum._4CIF:
                    index = 3;
                    // Same rule as CIF: 480p for HD or mapped devices, otherwise 4CIF/D1.
                    text = isHD || mapCifToXp ? "480p" : "4CIF/D1";
                    break;

                case SectionVideo.ResolutionEnum.QVGA:
                    index = 6;
                    text = "QVGA";
                    break;

                case SectionVideo.ResolutionEnum.VGA:
                    index = 7;
                    text = "VGA";
                    break;

                case SectionVideo.ResolutionEnum.WD144:
                    index = 8;
                    text = "256x144";
                    break;

                case SectionVideo.ResolutionEnum.WD288:
                    index = 9;
                    text = "512x288";
                    break;

                case SectionVideo.ResolutionEnum.WD432:
                    index = 10;
                    text = "768x432";
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Picks a fixed resolution map from the video format code, and the first matching branch
        /// wins. Codes 13 to 18 therefore never reach the m_43types check, even if that set
        /// contains them.
        /// </summary>
        public static string GetVideoResolutionsFromVideoFormat(ArrayList devices, Byte format)
        {
            StringBuilder c_map = new StringBuilder();

            if (format == 3
                || format == 16)
            {
                // Formats 3 and 16 offer only QVGA and VGA.
                c_map.Append("6=QVGA|7=VGA");
            }
            else if (format == 1
                || format == 2
                || format == 0)
            {
                // For formats 0 to 2 the choice depends on firmware. When RcppUtil reports version
                // 1424 or later, only CIF and 4CIF/D1 are listed; otherwise QCIF and 2CIF are
                // listed as well.
                if (RcppUtil.IsDeviceFirmwareVersion(devices, ">=", 1424))
                    c_map.Append("1=CIF|3=4CIF/D1");
                else
                    c_map.Append("0=QCIF|1=CIF|2=2CIF|3=4CIF/D1");
            }
            else if (format == 13)
            {
                // Format 13 offers VGA and 5MP, formats 14 and 15 offer VGA, 720p and 1080p, and
                // formats 17 and 18 offer VGA and 1280x1024.
                c_map.Append("7=VGA|15=5MP");
            }
            else if (format == 14
                     || format == 15)
            {
                c_map.Append("7=VGA|12=720p|14=1080p");
            }
            else if (format == 17
                || format == 18)
            {
                c_map.Append("7=VGA|11=1280x1024");
            }
            else if (
                m_43types.Contains(format)
                )
            {
                // Formats in m_43types always get VGA, and codes 19, 20, 26 and 27 also get the
                // translated Max entry.
                c_map.Append("7=VGA");
                if (format == 13)
                {
                    c_map.Append("|15=5MP");
                }
                else if (format == 19 || format == 20 || format == 26 || format == 27)
                {
                    c_map.Append('|');
                    c_map.Append(tr("-1=Max."));
                }
            }
            else
            {
                // Fallback for any other code: the three conditions are independent and add to one
                // another. Example: format 4 gives 8=256x144|9=512x288|10=768x432|12=720p, format
                // 11 adds |14=1080p, and format 22 adds both 1080p and the Max entry. Format 6
                // matches none of the three and returns an empty string.
                if (format == 4 || format == 5 || format >= 7)
                    c_map.Append("8=256x144|9=512x288|10=768x432|12=720p");
                if (format == 5
                    || format >= 11)
                {
                    if (c_map.Length > 0)
                        c_map.Append("|");
                    c_map.Append("14=1080p");
                }
                if (format == 21
                    || (format >= 21
                    && format <= 25)
                    || (format > 29))
                {
                    if (c_map.Length > 0)
                        c_map.Append("|");
                    c_map.Append(tr("-1=Max."));
                }
            }

            return c_map.ToString();
        }

        /// <summary>
        /// Builds a map of size choices by starting from all seven entries and removing those that
        /// the format code or the device types rule out. The removals are independent, so several
        /// rules can hit the same key.
        /// </summary>
        public static string GetValueMapFormatFromVideoFormat(ArrayList devices, Byte format)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            result.Add("Small", tr("Small"));
            result.Add("Medium", tr("Medium"));
            result.Add("Large", tr("Large"));
            result.Add("720P", "720P");
            result.Add("1080P", "1080P");
            result.Add("5MP", "5MP");
            result.Add("Max", tr("Max"));

            // Example, format 13: Small, Medium, 720P and 1080P are removed here and Max is
            // removed below (13 < 19), leaving Large=<translated Large>|5MP=5MP.
            if (format == 13)
            {
                result.Remove("Small");
                result.Remove("Medium");
                result.Remove("720P");
                result.Remove("1080P");
            }
            else if (format < 13)
            {
                result.Remove("5MP");
            }

            if (format < 11
                && format != 5)
            {
                result.Remove("1080P");
            }

            if (format < 4
                || format == 6)
            {
                result.Remove("720P");
            }

            // If any device in the list has one of these types, Small is dropped regardless of
            // format.
            var noSmallResDevs = new DeviceType[]{
                DeviceType.CPP7_3,
                DeviceType.VIP_X1600_XFM4,
                DeviceType.DINION_IP_ULTRA_8000_MP,
                DeviceType.DIN_FLEXIDOME_IP_STARLIGHT_8000_MP
            };

            if (RcppUtil.ContainsDevice(devices, noSmallResDevs))
            {
                result.Remove("Small");
            }

            // Max survives only for codes 19 to 27, 30 to 35, 37 to 39 and above 40.
            if (format < 19
                || (format > 27
                && format < 30)
                || format == 36
                || format == 40)
            {
                result.Remove("Max");
            }

            // Formats 16 and 40 lose all the named high-resolution sizes, leaving at most Small,
            // Medium and Large, since both codes also lose Max above.
            if (format == 16
                || format == 40)
            {
                result.Remove("720P");
                result.Remove("1080P");
                result.Remove("5MP");
            }

            StringBuilder builder = new StringBuilder();
            foreach (var kvp in result)
            {
                if (builder.Length > 0)
                {
                    builder.Append("|");
                }

                builder.Append(kvp.Key + "=" + kvp.Value);
                // Max gets a trailing dot, giving Max=<translated Max>., in the same style as the
                // -1=Max. entry of GetVideoResolutionsFromVideoFormat.
                if (kvp.Key == "Max")
                {
                    builder.Append(".");
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns a whole-number base frame rate. An explicit input format wins: 1 gives 25, 2
        /// gives 30, and 3 divides the sampling mode by 1000, so 50000 gives 50. Otherwise the
        /// measured rate is rounded, a device from m_fps30Devs forces 30, and defaultRate is the
        /// last resort.
        /// </summary>
        public static int GetBaseRate(IEnumerable<IDevice> devices, int baseFrameRate = 0, int optionalInputFormat = -1, int optionalSamplingMode = -1, int defaultRate = 60)
        {
            var finalRate = 0;
            if (optionalInputFormat > 0)
            {
                switch (optionalInputFormat)
                {
                    case 1:
                        finalRate = 25;
                        break;
                    case 2:
                        finalRate = 30;
                        break;
                    case 3:
                        if (optionalSamplingMode > 0)
                        {
                            finalRate = optionalSamplingMode / 1000;
                        }
                        break;
                }
            }

            // Reached when no input format was given, when the code is not 1 to 3, or when format
            // 3 produced 0, for example from a sampling mode below 1000.
            if (finalRate == 0)
            {
                // Adding 500 before the integer division rounds to the nearest whole rate: 29970
                // gives 30, 24970 gives 25 and 12500 gives 13.
                if (baseFrameRate > 0)
                {
                    // telling 24.97, 29.9 and such comparision tests must be taken with care
                    finalRate = (baseFrameRate + 500) / 1000;
                }

                // Any device whose type is in m_fps30Devs overrides the rounded measured rate with
                // 30.
                if (devices.Where(d => m_fps30Devs.Contains(d.Type)).Count() > 0)
                {
                    finalRate = 30;
                }

                if (finalRate == 0)
                {
                    finalRate = defaultRate; // US settings is not precisely the USA mandatory framerate (29.97)
                }
            }


            return finalRate;
        }

        /// <summary>
        /// Chooses a display map for the base rate from GetBaseRate. Rates with no table of their
        /// own, including the default 60, keep the first map.
        /// </summary>
        public static string GetFpsMap(IEnumerable<IDevice> devices, int baseFrameRate = 0, int optionalInputFormat = -1, int optionalSamplingMode = -1, int defaultRate = 60)
        {
            var finalRate = GetBaseRate(devices, baseFrameRate, optionalInputFormat, optionalSamplingMode, defaultRate);

            string map = "1=60|2=30|3=20|4=15|5=12|6=10|8=7.5|10=6|12=5|15=4|20=3|30=2|60=1";

            // Cases 12, 13 and 15 carry comments marking 24, 25 and 30. For example, a measured
            // 12500 rounds to 13 in GetBaseRate and selects the table that starts at 12.50.
            switch (finalRate)
            {
                case 9:
                    map = "1=9|2=4.5|3=3|4=2.25|6=1.5|9=1";
                    break;
                case 12: // 24
                    map = "1=12|2=6|3=4|4=3|6=2|8=1.5|12=1|24=0.5";
                    break;
                case 13: // 25
                    map = "1=12.50|2=6.25|3=4.17|4=3.13|5=2.50|6=2.08|8=1.56|10=1.25|12=1.04|15=0.83|20=0.63|30=0.42|60=0.21";
                    break;
                case 15: // 30
                    map = "1=15.00|2=7.50|3=5.00|4=4.75|5=3.00|6=2.50|8=1.88|10=1.50|12=1.25|15=1.00|20=0.75|30=0.50";
                    break;
                case 20:
                    map = "1=20.00|2=10.00|3=6.67|4=5.00|5=4.00|6=3.00|8=2.50|12=1.67|25=0.80";
                    break;
                case 24:
                    map = "1=24|2=12|3=8|5=5|6=4|7=3|12=2|24=1";
                    break;
                case 25:
                    map = "1=25|2=12.5|3=8.33|4=6.25|5=5|6=4.17|8=3.13|12=2.08|25=1";
                    break;
                case 30:
                    map = "1=30|2=15|3=10|4=7.5|5=6|6=5|8=3.75|10=3|15=2|30=1";
                    break;
                case 50:
                    map = "1=50|2=25|3=16|4=12.5|5=10|7=7|10=5|12=4|14=3.6|15=3.3|17=3|25=2|50=1";
                    break;
            }

            // The entries are reversed before joining, so the map runs from the largest key down.
            // Example: rate 30 gives 30=1|15=2|10=3|...|2=15|1=30.
            return string.Join("|", map.Split('|').Reverse());
        }

        /// <summary>
        /// Builds the white-balance choices either from a device capability level or, when the
        /// converted level is not positive, from image-pipe feature flags. Each label carries its
        /// numeric key inside the string passed to tr.
        /// </summary>
        public static string GetWhiteBalanceModesMap(ArrayList DeviceArrayList, IResourceView iResourceView)
        {
            var sb = new StringBuilder();
            string sValue = null;
            var atw = tr("0=ATW");
            var indoor = tr("1=Indoor");
            var outdoor = tr("2=Outdoor");
            var awbHold = tr("3=AWB hold");
            var extendedAtw = tr("4=Extended ATW");
            var manual = tr("5=Manual");
            var outdoorAuto = tr("6=Outdoor auto");
            var sodiumLampAut = tr("7=Sodium lamp auto");
            var sodiumLamp = tr("8=Sodium lamp");
            var basicAuto = tr("9=Basic auto");
            var dominantColor = tr("10=Dominant color auto");
            var manualColorTem = tr("12=Manual color temperature");

            GPV_ConfDeviceCapabilities(DeviceArrayList, null, "DevCap.BiComDeviceCapabilities.WhiteBalanceMode", ref sValue);
            int iValue = GuardedConvert.ToInt32(sValue);
            // Levels 1 to 5 each return a fixed list. Any other positive level returns an empty
            // string, not the feature-based list.
            if (iValue > 0)
            {
                switch (iValue)
                {
                    case 1:
                        return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", atw, indoor, outdoor, awbHold, extendedAtw, manual, outdoorAuto);
                    case 2:
                        return string.Format("{0}|{1}|{2}|{3}|{4}|{5}", atw, indoor, outdoor, awbHold, extendedAtw, manual);
                    case 3:
                        return string.Format("{0}|{1}|{2}|{3}|{4}|{5}", atw, awbHold, extendedAtw, manual, sodiumLampAut, sodiumLamp);
                    case 4:
                        return string.Format("{0}|{1}|{2}|{3}|{4}", atw, awbHold, extendedAtw, manual, sodiumLampAut);
                    case 5:
                        return string.Format("{0}|{1}|{2}|{3}|{4}|{5}", atw, awbHold, extendedAtw, manual, sodiumLampAut, sodiumLamp);
                    default:
                        return "";
                }
            }
            else
            {
                // Basic auto comes first when supported, and the separator check below adds '|'
                // only if it was written. Example with all three features present, before
                // translation: 9=Basic auto|0=Standard auto|2=Sodium lamp auto|10=Dominant color
                // auto|5=Manual.
                if (GetImagePipeFeature(DeviceArrayList, iResourceView, "BasicATWMode"))
                {
                    sb.Append(basicAuto);
                }
                if (sb.Length > 0)
                {
                    sb.Append('|');
                }
                sb.Append(tr("0=Standard auto"));
                if (GetImagePipeFeature(DeviceArrayList, iResourceView, "SonSoxATWMode"))
                {
                    sb.Append('|');
                    sb.Append(tr("2=Sodium lamp auto"));
                }
                if (GetImagePipeFeature(DeviceArrayList, iResourceView, "IntelligentATWMode"))
                {
                    sb.Append('|');
                    sb.Append(dominantColor);
                }
                sb.Append('|');
                sb.Append(manual);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Expands a key=text map into an array indexed by key, padding skipped keys with empty
        /// strings. Example: "0=A|2=B|C" gives ["A", "", "B", "C"], since a part without '=' is
        /// appended at the next position. A null or empty input yields a single empty string.
        /// </summary>
        public static string[] GetCleanHeadText(string headtext)
        {
            if (String.IsNullOrEmpty(headtext))
            {
                return new string[] { "" };
            }
            List<string> headList = new List<string>();
            string[] temp = headtext.Split("|".ToCharArray());
            int j = 0;
            foreach (string s in temp)
            {
                string[] pair = s.Split("=".ToCharArray());
                // Parts with more than one '=' are dropped entirely, and parts with none are
                // appended as they are.
                if (pair.Length != 2)
                {
                    if (pair.Length == 1)
                    {
                        headList.Add(pair[0]);
                    }
                    continue;
                }
                int y = GuardedConvert.ToInt32(pair[0]);
                // Pads only forward. A key lower than the next free position adds no padding, so
                // its text lands at the current end rather than at its key.
                for (int x = j; x < y; x++)
                {
                    headList.Add("");
                }
                // j becomes the position after this key, so consecutive keys 0, 1, 2 need no
                // padding.
                j = y;
                j++;
                headList.Add(pair[1]);
            }
            return headList.ToArray();
        }

        /// <summary>
        /// Feeds one resolution code per device into the value container. Returns the container's
        /// value, or Multiple when the container reports MultipleValue.
        /// </summary>
        public static DSImageResolutionEn GetDSImageResolution(ArrayList devices)
        {
            Int32ValueContainer result = new Int32ValueContainer();

            foreach (IDevice d in devices)
            {
                bool isOk = false;
                RcpPlusValue imageSensor = d.GetDeviceValue(Britetec.RcpPlus.OpCode.RCPNwDSIImgSensor);
                if (imageSensor != null)
                {
                    byte[] imageSensorValues = imageSensor.GetByteArray(0);
                    // Byte 14 of a sensor payload of at least 20 bytes is taken as the code.
                    // Shorter or missing payloads use the platform fallback below.
                    if (imageSensorValues != null && imageSensorValues.Length >= 20) // ignore invalid
                    {
                        result.Value = imageSensorValues[14];
                        isOk = true;
                    }
                }

                if (!isOk)
                {
                    // Fallback codes: CPP7_3 gives 2 from software version 1808 on and 1 before
                    // it, the CPP9 and panoramic platforms give 3, and every other platform gives
                    // 1.
                    switch (d.TypeInfo.Platform)
                    {
                        case DTPlatform.CPP7_3:
                            if (d.SWVersionInt >= 1808)
                            {
                                result.Value = 2;
                            }
                            else
                            {
                                result.Value = 1;
                            }
                            break;
                        case DTPlatform.CPP9:
                        case DTPlatform.CPP9_CO:
                        case DTPlatform.CPP_PANO:
                        case DTPlatform.CPP_PANO_CO:
                            result.Value = 3;
                            break;
                        default:
                            result.Value = 1;
                            break;
                    }
                }
            }



            if (!result.MultipleValue)
            {
                return (DSImageResolutionEn)result.Value;
            }
            return DSImageResolutionEn.Multiple;
        }

        /// <summary>
        /// Follows the same pattern as GetDSImageResolution but decides by platform alone: CPP13
        /// gives 2, every other platform gives 1.
        /// </summary>
        public static DSImageColorsEn GetDSImageColors(ArrayList devices)
        {
            Int32ValueContainer result = new Int32ValueContainer();

            foreach (IDevice d in devices)
            {
                switch (d.TypeInfo.Platform)
                {
                    case DTPlatform.CPP13:
                        result.Value = 2;
                        break;
                    default:
                        result.Value = 1;
                        break;
                }
            }

            if (!result.MultipleValue)
            {
                return (DSImageColorsEn)result.Value;
            }
            return DSImageColorsEn.Multiple;
        }

        /// <summary>
        /// Lazily yields those of the resource view's target cameras that are Camera instances,
        /// re-filtering on each enumeration.
        /// </summary>
        private static IEnumerable<Camera> Cameras(IResourceView resView)
        {
            foreach (var camera in resView.Targets.Cameras.Where(c => c is Camera))
            {
                yield return camera as Camera;
            }
        }

        public static IEnumerable<Camera> VCACameras(IResourceView resView)
        {
            return VCACameras(resView.Targets);
        }

        /// <summary>
        /// Keeps Camera instances that are not marked VirtualLine. The overload above applies the
        /// same filter to a resource view's targets.
        /// </summary>
        public static IEnumerable<Camera> VCACameras(IIoTarget target)
        {
            return target.Cameras.Where(camera => (camera is Camera && !camera.VirtualLine)).Cast<Camera>();
        }

        /// <summary>
        /// Parses with the current culture. Null, empty or non-numeric text yields 0, so a stored 0
        /// cannot be told apart from a failed parse.
        /// </summary>
        public static int ToInt(string val)
        {
            if (int.TryParse(val, out int r))
                return r;
            return 0;
        }

        /// <summary>
        /// Parses as double and narrows to float, so very precise values lose digits; failures give
        /// 0.
        /// </summary>
        public static float ToFloat(string val)
        {
            if (double.TryParse(val, out double r))
                return (float)r;
            return 0;
        }

        /// <summary>
        /// Chooses the offset passed as the second argument: 2 after a "0x" prefix, 1 after "#",
        /// and 0 otherwise. Only lower-case "0x" is recognized as a prefix.
        /// </summary>
        public static int ToIntFromHex(string val)
        {
            if (val.StartsWith("0x"))
                return (int)Ut.ParseAsciiHex(val, 2, 0);
            if (val.StartsWith("#"))
                return (int)Ut.ParseAsciiHex(val, 1, 0);
            return (int)Ut.ParseAsciiHex(val, 0, 0);
        }

        public static Int32 ToInt(string val, Int32 defVal)
        {
            // Strings longer than three characters that start with "cm:" are control references,
            // not numbers, and get defVal without parsing. A bare "cm:" goes through Convert
            // instead and falls to defVal there.
            if (val.Length > 3 && val[0] == 'c' && val[1] == 'm' && val[2] == ':')
            {
                // is placeholder value
                return defVal;
            }

            // Any conversion exception, such as a bad format or an overflow, is swallowed and
            // defVal is returned.
            try
            {
                return Convert.ToInt32(val);
            }
            catch { }
            return defVal;
        }

        /// <summary>
        /// Same rules as ToInt with a default, using Decimal.Zero as the fallback for placeholders
        /// and failed conversions.
        /// </summary>
        public static Decimal ToDecimal(string val)
        {
            if (val.Length > 3 && val[0] == 'c' && val[1] == 'm' && val[2] == ':')
            {
                // is placeholder value
                return Decimal.Zero;
            }

            try
            {
                return Convert.ToDecimal(val);
            }
            catch { }
            return Decimal.Zero;
        }

        /// <summary>
        /// Convert.ToChar accepts only a string of exactly one character. Anything else, including
        /// null, returns defVal.
        /// </summary>
        public static char ToChar(string val, char defVal)
        {
            try
            {
                return Convert.ToChar(val);
            }
            catch { }
            return defVal;
        }

        /// <summary>
        /// The six common spellings are matched directly. Other input goes to Convert.ToBoolean,
        /// which ignores case and surrounding white space, so " TRUE " is true while "yes" stays
        /// false.
        /// </summary>
        public static bool GetBoolFromString(string val)
        {
            var result = false;
            switch (val)
            {
                case "0":
                case "false":
                case "False":
                    return false;
                case "1":
                case "true":
                case "True":
                    return true;
                default:
                    try
                    {
                        result = Convert.ToBoolean(val);
                    }
                    catch { }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Unlike GetBoolFromString, this does not accept "1" or "0"; they return false through the
        /// catch.
        /// </summary>
        public static bool ToBool(string val)
        {
            try
            {
                return Convert.ToBoolean(val);
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Unparsable text gets the caller's default, but null returns false, because
        /// Convert.ToBoolean treats a null string as false.
        /// </summary>
        public static bool ToBool(string val, bool defVal)
        {
            try
            {
                return Convert.ToBoolean(val);
            }
            catch { }

            return defVal;
        }

        /// <summary>
        /// Display text for known width/height pairs, keyed by ResKey. Each text is the two numbers
        /// separated by " x ".
        /// </summary>
        private static Dictionary<ResKey, string> m_resolutions = new Dictionary<ResKey, string>()
        {
            { new ResKey(176, 120), "176 x 120" },
            { new ResKey(352, 240), "352 x 240" },
            { new ResKey(704, 240), "704 x 240" },
            { new ResKey(704, 480), "704 x 480" },
            { new ResKey(720, 480), "720 x 480" },
            { new ResKey(1280, 720), "1280 x 720" },
            { new ResKey(1920, 1080), "1920 x 1080" },
            { new ResKey(1280, 1024), "1280 x 1024" },
            { new ResKey(1600, 1200), "1600 x 1200" },
            { new ResKey(2048, 1536), "2048 x 1536" },
            { new ResKey(2592, 1944), "2592 x 1944" },
            { new ResKey(320, 240), "320 x 240" },
            { new ResKey(360, 240), "360 x 240" },
            { new ResKey(384, 240), "384 x 240" },
            { new ResKey(640, 480), "640 x 480" },
            { new ResKey(256, 144), "256 x 144" },
            { new ResKey(512, 288), "512 x 288" },
            { new ResKey(768, 432), "768 x 432" }
        };

        /// <summary>
        /// Parsed form of a "cid,column,row" attribute. Example: "cam1,3,x" gives CID cam1, Column
        /// 3, Row -1 and RowString x. Any other number of comma-separated parts leaves CID null.
        /// </summary>
        public struct TLP
        {

            public string CID;

            public Int32 Column;

            public Int32 Row;

            public string ColumnString;

            public string RowString;

            public TLP(string val)
            {
                CID = null;
                Column = Row = -1;
                ColumnString = string.Empty;
                RowString = string.Empty;

                string[] pars = val.Split(',');
                if (pars.Length == 3)
                {
                    CID = pars[0];
                    ColumnString = pars[1];
                    RowString = pars[2];
                    // Numeric parsing is tried only when the text starts with a digit. Text such
                    // as "3a" still fails in Convert and leaves -1, while the raw string is kept
                    // for ToAttr.
                    if (pars[1].Length > 0 && char.IsDigit(pars[1][0]))
                    {
                        try
                        {
                            Column = Convert.ToInt32(pars[1]);
                        }
                        catch
                        {
                        }
                    }
                    if (pars[2].Length > 0 && char.IsDigit(pars[2][0]))
                    {
                        try
                        {
                            Row = Convert.ToInt32(pars[2]);
                        }
                        catch
                        {
                        }
                    }
                }
                else
                    CID = null;
            }

            /// <summary>
            /// Rebuilds the attribute from the raw strings, so unparsed column or row text survives
            /// a round trip. An entry without a CID gives an empty string.
            /// </summary>
            public string ToAttr()
            {
                if (CID == null)
                    return string.Empty;
                return string.Format("{0},{1},{2}", CID, ColumnString, RowString);
            }
        }

        /// <summary>
        /// Both texts are translated once, during static initialization, not on each use.
        /// </summary>
        public static string MultipleTextTranslatedWithoutBrackets = tr("Multiple");
        public static string MultipleText_tr = tr("<multiple>");

        /// <summary>
        /// Name-to-delegate table that EvaluateConstant consults before reflection, so a match here
        /// takes precedence.
        /// </summary>
        private static Dictionary<string, GetPlaceholderValueDelegate> m_getPlaceholderValue = new Dictionary<string, GetPlaceholderValueDelegate>();
        private static Regex m_regexAZaz = new Regex("[A-Za-z]");

        private static Dictionary<string, string> m_screenExpressionDict = new Dictionary<string, string>();

        private static Dictionary<string, bool> m_trueDictionary = null;

        /// <summary>
        /// Format codes checked by GetVideoResolutionsFromVideoFormat after its fixed codes. Its
        /// initializer adds no entries.
        /// </summary>
        private static HashSet<Int32> m_43types = new HashSet<int>();

        /// <summary>
        /// Device types that make GetBaseRate use 30 in place of a measured rate.
        /// </summary>
        private static DeviceType[] m_fps30Devs = new DeviceType[] {
            DeviceType.CPP6_A,
            DeviceType.CPP7_A,
            DeviceType.CPP_ARMV7_IVA};

        /// <summary>
        /// Returns "True" regardless of its arguments. EvaluateConstant passes "True" through
        /// unchanged, since it maps only "false" and "False" to "0".
        /// </summary>
        private static GetPlaceholderValueDelegate GPV_True = delegate (ArrayList dev, IResourceView res, string key)
        {
            return "True";
        };

        public partial class FastExpressionProvider : IFastExpressionProvider, IReflectionAware
        {
            /// <summary>
            /// parentControl is needed only for "cm:" constants; without it, every such constant
            /// evaluates to "0".
            /// </summary>
            public FastExpressionProvider(ArrayList devices, IResourceView iResourceView, IDynControl parentControl = null)
            {
                this.m_devices = devices;
                this.m_resourceView = iResourceView;
                this.m_parentControl = parentControl;
            }

            public string EvaluateConstant(string name)
            {
                // is absolute cid x.y.z? yes check for bool style placeholders
                if (name.Length > 3 && name[0] == 'c' && name[1] == 'm' && name[2] == ':')
                {
                    // there is no embedding in CID: my_cid=cm:.my_other_cid:my_value
                    var colonSplit = name.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    // RemoveEmptyEntries splits "cm:.other:value" into three parts: cm, the
                    // relative CID .other and the value name. Any other part count yields "0".
                    if (colonSplit.Length == 3 && this.m_parentControl != null)
                    {
                        var absCID = m_parentControl.Info.ToAbsoluteCID(colonSplit[1]);
                        var val = GetValueByAbsCID(absCID, colonSplit[2]);
                        // Boolean text is mapped case-insensitively to "1" or "0", and an empty or
                        // null value falls through to "0".
                        if (!string.IsNullOrEmpty(val))
                        {
                            if (val.ToLower() == "true")
                            {
                                return "1";
                            }
                            if (val.ToLower() == "false")
                            {
                                return "0";
                            }
                            return val;
                        }
                    }
                    return "0";
                }

                // Delegate results are mapped to "0" only for "false" and "False". Any other text,
                // including null, is returned as is.
                if (m_getPlaceholderValue.TryGetValue(name, out GetPlaceholderValueDelegate personalizedDelegate))
                {
                    var personalizedValue = personalizedDelegate.Invoke(this.m_devices, this.m_resourceView, name);
                    if (personalizedValue == "false" || personalizedValue == "False")
                    {
                        return "0";
                    }
                    return personalizedValue;
                }

                string reflectionRes = null;
                // Reflection is tried last. A failed lookup or a null result ends in "0", so
                // unknown names read as false.
                if (GetPlaceholderValueByReflection(this.m_devices, this.m_resourceView, name, ref reflectionRes) && reflectionRes != null)
                {
                    if (reflectionRes.ToString() == "false" || reflectionRes.ToString() == "False")
                    {
                        return "0";
                    }
                    return reflectionRes.ToString();
                }

                return "0";
            }

            /// <summary>
            /// A non-null result text wins over the boolean; otherwise the boolean becomes "1" or
            /// "0".
            /// </summary>
            public string EvaluateFunction(string name, string body)
            {
                string result;
                bool evalResult = this.EvaluateFunctionPriv(name, body, out result);

                if (result != null)
                    return result;
                else if (evalResult == false)
                    return "0";
                else
                    return "1";
            }

            private ArrayList m_devices;

            private IResourceView m_resourceView;

            private IDynControl m_parentControl;
        }

        /// <summary>
        /// Display names for the resolution keys. Keys 0 to 3 and 6 to 10 match the indices
        /// produced by TryGetResolution.
        /// </summary>
        public static Dictionary<uint, string>
                ResolutionByKey = new()
                {
                    { 0, "QCIF" },
                    { 1, "CIF" },
                    { 2, "2CIF" },
                    { 3, "4CIF" },
                    { 4, "(1/2 D1)" },
                    { 5, "(2/3 D1)" },
                    { 6, "QVGA" },
                    { 7, "VGA" },
                    { 8, "256 x 144" },
                    { 9, "512 x 288" },
                    { 10, "768 x 432" },
                    { 18, "960 x 480" }
                };

        /// <summary>
        /// Has the same key and delegate types as m_getPlaceholderValue.
        /// </summary>
        private static Dictionary<string, GetPlaceholderValueDelegate> delegatesBackup =
            new Dictionary<string, GetPlaceholderValueDelegate>();
    }
}
