/*
 * Evaluates named functions for the fast expression provider against the current device list
 * m_devices and the resource view m_resourceView. EvaluateFunctionPriv dispatches on the function
 * name and passes the body text, usually split on commas, to device-matching helpers. Tests return
 * a bool, while value lookups put their text in val and return false. GetValueByAbsCID reads a
 * value from a control that the parent control finds by its absolute CID. ResKey is a width and
 * height pair usable as a hashing key, and the enums list permitted levels and image resolution
 * and color choices.
 */
using System;
using System.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Text.Json;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Logging;
using static Britetec.VidosLite.ConfigManager.Logging.CmLog;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class DynLayoutTools
    {
        #region FastExpressionProvider

        public enum PermmitedLevels
        {
            Page,
            Other,
        }

        public delegate string GetPlaceholderValueDelegate(ArrayList devices, IResourceView iResourceView, string key);

        public partial class FastExpressionProvider : IFastExpressionProvider, IReflectionAware
        {
            /// <summary>
            /// Static, so this one comma array serves every provider and every comma-separated case
            /// below.
            /// </summary>
            static char[] splitter = new char[] { ',' };

            /// <summary>
            /// Names are matched exactly and case-sensitively, so "ContainsProductID" and
            /// "containsproductid" are different functions. Any name not listed yields false with
            /// val left null.
            /// </summary>
            bool EvaluateFunctionPriv(String name, String body, out String val)
            {
                val = null;

                switch (name)
                {
                    case "alldevicetypesmatch":
                        return RcppUtil.AllDeviceTypesMatch(m_devices, body.SplitAndTrim(splitter));

                    case "alldevicetypeidsmatch":
                        return RcppUtil.AllDeviceTypeIDsMatch(m_devices, body.SplitAndTrim(splitter));

                    case "allbicomdevicetypesmatch":
                        return RcppUtil.AllBicomDeviceTypesMatch(m_devices, body.SplitAndTrim(splitter));

                    case "alldevicefamilymatch":
                        return RcppUtil.AllDeviceFamilyMatch(m_devices, body.SplitAndTrim(splitter));

                    case "alldevicevariantidsmatch":
                        return RcppUtil.AllDeviceVariantIDsMatch(m_devices, body.SplitAndTrim(splitter));

                    case "containsdevicehwid":
                        return RcppUtil.ContainsDeviceHwID(m_devices, body.SplitAndTrim(splitter));

                    case "alldevicesubmodeltypeidsmatch":
                        return RcppUtil.AllDeviceSubmodelTypeIDsMatch(m_devices, body.SplitAndTrim(splitter));

                    case "containsdevice":
                        return RcppUtil.ContainsDevice(m_devices, body.SplitAndTrim(splitter));

                    case "containsdevicetypeid":
                        return RcppUtil.ContainsDeviceTypeID(m_devices, body.SplitAndTrim(splitter));

                    // Only this case splits the body into integers rather than strings before
                    // matching product IDs.
                    case "ContainsProductID":
                        return RcppUtil.ContainsProductID(m_devices, body.SplitAndTrimInt(splitter));

                    case "IsCapabilityFlagSet":
                        return RcppUtil.IsCapabilityFlagSet(m_devices, body.SplitAndTrim(splitter));

                    // The whole body is passed unsplit, so any commas stay part of the pattern
                    // text.
                    case "devicemodelregexmatch":
                        return RcppUtil.DeviceModelRegexMatch(m_devices, body);

                    case "isfirmwareversion":
                        return ReplaceFunctionIsFirmwareVersion(m_devices, body);

                    // Always false, whatever the body or devices.
                    case "has_perimeter":
                        {
                            return false;
                        }

                    case "checkWebApp":
                        return CheckWebApp(body, m_resourceView);

                    // The capability text goes out through val, and the false return here is not a
                    // test result.
                    case "getCaps":
                        val = CommonDeviceCapabilities.Get(m_devices, body);
                        return false;

                    case "onvifCaps":
                        val = Onvif.OnvifServiceCapabilities.Get(body, m_resourceView.Targets.Devices);
                        // An empty or "false" answer becomes "0" so it reads as numeric zero; any
                        // other text passes through unchanged.
                        if ((val == "") || (val == "false"))
                        {
                            val = "0";
                        }
                        return false;

                    case "GetImagePipeFeature":
                        return GetImagePipeFeature(m_devices, m_resourceView, body);

                    // The body is hex, so "1A0" parses to 416. The case is true when the lowest
                    // firmware version among the devices is at least that value.
                    case "fw_version_be":
                        uint fw_be = 0;
                        try
                        {
                            fw_be = Convert.ToUInt32(body, 16);
                        }
                        catch
                        {
                            // Unparsable hex such as "G1" is logged and counts as false instead of
                            // throwing.
                            CmLog.Log(LoggingType.Exception, "DynLayoutTools.EvaluateFunctionPriv: Error parsing fw_version_be \"" + body + "\"");
                            return false;
                        }

                        return RcppUtil.GetMinimalFirmwareVersion(m_devices) >= fw_be;

                    case "fw_version_lo":
                        uint fw_lo = 0;

                        try
                        {
                            fw_lo = Convert.ToUInt32(body, 16);
                        }
                        catch
                        {
                            CmLog.Log(LoggingType.Exception, "DynLayoutTools.EvaluateFunctionPriv: Error parsing fw_version_lo \"" + body + "\"");
                            return false;
                        }

                        // True only when the lowest device firmware is strictly below the given
                        // hex value, the mirror of fw_version_be.
                        return RcppUtil.GetMinimalFirmwareVersion(m_devices) < fw_lo;

                    case "fw_version":
                        uint fw = 0;

                        try
                        {
                            fw = Convert.ToUInt32(body, 16);
                        }
                        catch
                        {
                            CmLog.Log(LoggingType.Exception, "DynLayoutTools.EvaluateFunctionPriv: Error parsing fw_version \"" + body + "\"");
                            return false;
                        }

                        // Exact equality: with body "200" the minimal firmware must be 512.
                        return RcppUtil.GetMinimalFirmwareVersion(m_devices) == fw;

                    case "hasH26xStream":
                        int codecMask;

                        // GetStreams runs even when the body will fail to parse; in that case the
                        // result is false.
                        var streams = GetStreams(m_devices, m_resourceView, null);
                        // The comparison is numeric, not bitwise: body "2" with streams 3 is true,
                        // and with streams 1 it is false.
                        return int.TryParse(body, out codecMask) && (streams >= codecMask);

                    case "platform":
                        // Plain Split keeps surrounding spaces, so " X" does not match "X".
                        var platforms = body.Split(new char[] { ',' });

                        foreach (var obj in m_devices)
                        {
                            // Entries that are not IDevice are skipped, so an empty list, or one
                            // with no devices, yields true.
                            IDevice d = obj as IDevice;

                            if (d != null)
                            {
                                var devPlatform = d.TypeInfo.Platform.ToString();
                                var found = false;

                                foreach (var platform in platforms)
                                {
                                    // A device passes if any listed name equals its platform enum
                                    // text or its platform subtype, and every device must pass.
                                    if (platform == devPlatform || platform == d.TypeInfo.PlatformSubType)
                                    {
                                        found = true;
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    return false;
                                }
                            }
                        }

                        return true;

                    case "containsplatform":
                        {
                            var platforms2 = body.Split(new char[] { ',' });
                            return RcppUtil.ContainsDevicePlatform(m_devices, platforms2);
                        }

                    case "ValBigger":
                        {
                            return ValBigger(m_devices, body);
                        }

                    case "LicenseInstalled":
                        return RcppUtil.LicenseInstalled(m_devices, body);

                    default:
                        return false;
                }
            }

            /// <summary>
            /// Returns null when no control has the CID or its value for key is null; otherwise
            /// returns the value's ToString text.
            /// </summary>
            string GetValueByAbsCID(string absoluteCID, string key)
            {
                string valAsStr = null;
                var ctrl = m_parentControl.Info.IDynParentControl.GetControlByCID(absoluteCID);
                if (ctrl != null)
                {
                    var val = ctrl.Get(key);
                    if (val != null)
                    {
                        valAsStr = val.ToString();
                    }
                }
                return valAsStr;
            }

        }
        #endregion

        /// <summary>
        /// A width and height key compared by value, so equal sizes find the same dictionary entry.
        /// </summary>
        class ResKey
        {
            public uint W, H;

            public ResKey(uint w, uint h)
            {
                W = w; H = h;
            }

            public override bool Equals(object obj)
            {
                return (obj is ResKey) && ((obj as ResKey).W == W && (obj as ResKey).H == H);
            }

            public override int GetHashCode()
            {
                // A uint hashes to its own value, so 640x480 and 480x640 both hash to 1120 but
                // stay unequal through Equals.
                return W.GetHashCode() + H.GetHashCode();
            }
        }

        /// <summary>
        /// Multiple is the first member and so is the default value 0.
        /// </summary>
        public enum DSImageResolutionEn
        {
            Multiple,
            _128x128,
            _300x300,
            _1024x1024
        }

        public enum DSImageColorsEn
        {
            Multiple,
            _256,
            _16M,
        }
    }
}
