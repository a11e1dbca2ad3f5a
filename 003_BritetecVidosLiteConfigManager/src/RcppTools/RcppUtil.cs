/*
 * Static helpers that a configuration tool applies to a selection of devices. They build list-box
 * maps of "number=label" pairs joined by "|" from device protocol values and capabilities, rewrite
 * and compare command identifiers made of "rcpp:", eight hex digits and an "n" descriptor suffix,
 * and test device lists against types, families, firmware versions, platforms, IDs and capability
 * flags. GetValueMap and GetMinMax pick a builder by key string, and many builders feed each
 * device's value into a value container or a ValueMapCreator so the result reflects what the
 * devices share. The family checks run ParseDevFamParam and then one of the IsDeviceFamily
 * overloads. Shared static state is a locked session counter and lookup caches for parsed type IDs
 * and type strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Every method shown is static. Device lists arrive as ArrayList or IEnumerable and are cast
    /// to IDevice by foreach, so an element of another type throws InvalidCastException. The
    /// exception is ContainsDevicePlatform(string[]), which uses "as" and skips such elements.
    /// </summary>
    public class RcppUtil
    {
        // Firmware versions as the devices report them (0x0300 is 3.00)
        public const uint VIPX_FW_VER_768 = 768;
        /// <summary>
        /// This and the next two constants use the same encoding as the one above: 768, 880, 1600
        /// and 1888 are 0x300, 0x370, 0x640 and 0x760.
        /// </summary>
        public const uint VIPX_FW_VER_880 = 880;
        public const uint VIPX_FW_VER_1600 = 1600;
        public const uint VIPX_FW_VER_1888 = 1888;

        public enum RcppIDVersionMajorMinor : uint
        {
            V551 = 0x0551
        }

        /// <summary>
        /// m_lock guards m_sessionID so that concurrent callers of GetSessionID never receive the
        /// same increment.
        /// </summary>
        private static object m_lock                        = new object();
        /// <summary>
        /// Starts at 0, so the first ID handed out is 1.
        /// </summary>
        private static uint   m_sessionID                   = 0;

        /// <summary>
        /// The platforms that the version-aware IsDeviceFamily overload accepts as VIPX. The
        /// overload without a version asks VersionTools.IsVipXFamily instead, so the two tests rest
        /// on separate rules.
        /// </summary>
        private static DTPlatform[] VIPXFamily = new DTPlatform[] { DTPlatform.VideoJet, DTPlatform.VideoJetDecoder, DTPlatform.CPP_ENC };

        public enum RcpClientInfoEn
        {
            CI_ClientCertificate                    = 1,
            CI_TLS_ProtocolVersion                  = 0x8001,
            CI_TLS_CipherSuite                      = 0x8002,
            CI_DirectReturn                         = 0x8000,
        };

        /// <summary>
        /// Translates under the "RcppUtil" context. Callers pass whole map strings such as
        /// "10=N.O.|20=N.C.", so a translation has to keep the numbers and the separators intact.
        /// </summary>
        public static string tr(string text) { return Britetec.Translator.Translate("RcppUtil", text); }

        /// <summary>
        /// The pre-increment inside the lock gives each call a fresh value: 1, 2, 3 and so on. Past
        /// uint.MaxValue the counter wraps to 0 in an unchecked context.
        /// </summary>
        public static uint GetSessionID()
        {
            lock (m_lock)
            {
                return ++m_sessionID;
            }
        }

        /// <summary>
        ///  Parse a value description identifier. The dentifier has to be a rcpp value identifier e.g. rcpp:0B010F20n12
        ///  If the string is not like rcpp:... it will return -1
        /// </summary>
        /// <param name="id">The value command</param>
        /// <returns>Return the desrciptor number or -1 if not found</returns>
        public static int GetValueNumDescr(string id)
        {
            // Only the text after the last 'n' is parsed, and the prefix is not checked, so
            // "rcpp:0B010F20n12" gives 12. Text such as "n" alone or "nx" makes Convert.ToInt32
            // throw, and the catch turns that into -1. A null id throws before the try is reached.
            int ichar = id.LastIndexOf('n');
            if (ichar < 0)
                return -1; // id not found

            try
            {
                return Convert.ToInt32(id.Substring(ichar + 1));
            }
            catch { }

            return -1;
        }
        
        /// <summary>
        /// Reads descriptor nd as an unsigned number whatever its wire type. A Flag gives 0 or 1,
        /// the single-value types are widened, and a POctet array is decoded only when it is
        /// exactly 2 or 4 bytes long. Any other data type, any other array length, and any
        /// exception inside a case all yield 0, so a stored 0 cannot be told apart from a failed
        /// read.
        /// </summary>
        public static uint GetUInt32(RcpPlusValue rcppValue, ushort nd)
        {
            uint val = 0;
            switch (rcppValue.DataType)
            {
                case RcppDataType.Flag:
                    try
                    {
                        if (rcppValue.GetBool(nd))
                            val = 1;
                    }
                    catch { }
                    break;

                case RcppDataType.TOctet:
                    try
                    {
                        val = Convert.ToUInt32(rcppValue.GetByte(nd));
                    }
                    catch { }
                    break;

                case RcppDataType.TWord:
                    try
                    {
                        val = Convert.ToUInt32(rcppValue.GetUInt16(nd));
                    }
                    catch { }
                    break;

                // A negative TInt makes Convert.ToUInt32 throw OverflowException, so -5, for
                // example, comes back as 0 rather than as a wrapped value.
                case RcppDataType.TInt:
                    try
                    {
                        val = Convert.ToUInt32(rcppValue.GetInt(nd));
                    }
                    catch { }
                    break;

                case RcppDataType.TDWord:
                    try
                    {
                        val = rcppValue.GetUInt32(nd);
                    }
                    catch { }
                    break;

                // A 4-byte array goes straight through ConvertArray.ToUInt32, and the 16-bit
                // result of a 2-byte array is widened. A 3-byte array matches neither branch and
                // returns 0.
                case RcppDataType.POctet:
                    try
                    {
                        byte[] ba = rcppValue.GetByteArray(nd);
                        if (ba.Length == 2)
                        {
                            val = Convert.ToUInt32(Utility.ConvertArray.ToUInt16(ba, 0));
                        }
                        else if (ba.Length == 4)
                        {
                            val = Utility.ConvertArray.ToUInt32(ba, 0);
                        }
                    }
                    catch { }
                    break;
            }
            return val;
        }
        
        /// <summary>
        /// Get a map of values (string and integer) to be used in a list box. (e.g. "0=N.O.|1=N.C.")
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public static string GetValueMap(ArrayList devices, string[] keys)
        {
            // The first key chooses the builder. Exact names are checked before the
            // "BiComDeviceCapabilities", "bicom:" and "rcpp:" prefixes, and any other key gives an
            // empty map.
            if (keys == null || keys.Length < 1)
                return "";

            switch (keys[0])
            {
                case "CONF_ALARM_INPUT_008D_0B87":
                    // keys[1] is the alarm input number. With fewer than two keys the case breaks
                    // out, none of the prefixes below match this key, and the empty string is
                    // returned.
                    if (keys.Length >= 2)
                    {
                        return GetValueMap_CONF_ALARM_INPUT_008D_0B87(devices, Utility.GuardedConvert.ToInt32(keys[1]));
                    }
                    break;
                case "MinTlsVersion":
                    return GetValueMap_MinTlsVersion(devices);
                case "OperationalZoomRange":
                    return GetValueMap_OperationalZoomRange(devices);
                case "ColorHueRange":
                    return GetValueMap_ColorHueRange(devices);
                case "InterfaceModeETH":
                    return GetValueMap_InterfaceModeETH(devices);
                case "VideoInputLineNameI0":
                    return GetValueMap_VideoInputLineNameI0(devices);
                case "HighDynamicRange":
                    return GetValueMap_HighDynamicRange(devices);
                case "DeviceOptimizationProfiles":
                    return GetValueMap_DeviceOptimizationProfiles(devices);
            }

            // Substring(24) drops the 23-character prefix and the separator after it, so
            // "BiComDeviceCapabilities.Defog" yields "Defog". The key must therefore be longer
            // than 23 characters.
            if (keys[0].StartsWith("BiComDeviceCapabilities"))
            {
                return GetValueMapBiComDeviceCapabilities(devices, keys[0].Substring(24));
            }
            else if (keys[0].StartsWith("bicom:"))
            {
                // keys[0] is itself the command token here. ValueMapParams stores it as "cmd" next
                // to any keyword options that follow.
                return GetValueMapBiCom(devices, new ValueMapParams(keys));
            }
            else if (keys[0].StartsWith("rcpp:"))
            {
                return GetValueMapRCPP(devices, new ValueMapParams(keys));
            }

            return "";
        }

        /// <summary>
        /// Starts with the normally-open and normally-closed entries and appends the supervised
        /// entry only when no device reports capabilities that rule it out for this input. Devices
        /// without value 0xc72 cast no veto, so an empty list still offers supervised mode, and so
        /// does a list in which no device has that value.
        /// </summary>
        public static string GetValueMap_CONF_ALARM_INPUT_008D_0B87(ArrayList devices, int input) // input - 1..8
        {
            //               0x01                0x02          0x04                 0x08
            string vm = tr("10=N.O.|20=N.C.");

            // bit 1 is for supervised mode, indicating whether K1 resistors are enabled in supervised mode
            //
            // (0x01)
            // Device supports supervised alarm input mode. The operator can enable the K1 resistors via the bitmask (0x01). (0=disable)
            //
            // (0x02)
            // reserved for future use
            //
            // (0x04)
            // reserved for future use
            //
            // (0x08)
            // The device does not support mode- Alarm input mode which is either N.O. or N.C. When this bit is set then the alarm input cannot be configured to either N.O. or N.C. Hence the (0x01) set is only applicable to supervised mode

            bool supervisedModePossible = true;
            // A single device whose ConfAlarmInputCapabilities deny supervised mode for this input
            // drops the entry for the whole selection.
            foreach (IDevice device in devices)
            {
                RcpPlusValue rcppValue = device.GetDeviceValue(0xc72);
                if (rcppValue != null)
                {
                    // for VIP XDs and iSPs
                    ConfAlarmInputCapabilities capabilities = new ConfAlarmInputCapabilities(rcppValue.GetByteArray(0));
                    if (!capabilities.SupervisedModePossible(input))
                    {
                        supervisedModePossible = false;
                    }
                }
            }

            // always true for iSAP and VIP XD encoders but not for decoders, but anyway we support supervised mode for encoders only
            if (supervisedModePossible)
            {
                vm += "|" + tr("30=Supervised");
            }

            return vm;
        }

        /// <summary>
        /// Each device adds the TLS options its software version allows, and Create receives the
        /// device count. The thresholds are tested from the newest down, so each device lands in
        /// exactly one tier. For example, SWVersionInt 0x0850 is below 0x0930 but at least 0x830,
        /// so that device adds only "1.2" and "1.3".
        /// </summary>
        public static string GetValueMap_MinTlsVersion(ArrayList devices)
        {
            var valueMap = new Utility.ValueMapCreator();
            foreach (IDevice device in devices)
            {
                if (device.SWVersionInt >= 0x0930)
                {
                    // SW versions >= 9.30.00 => only minimum TLS version can be set (in some projects)
                    valueMap.Add("1.2", "258");
                    valueMap.Add("1.2+", "33026");
                    valueMap.Add("1.3", "259");
                    continue;
                }
                else if (device.SWVersionInt >= 0x830)
                {
                    // FW (inst. iSAP) uses the new TLS mode available since SW version 8.30.
                    // Use of TLS 1.2 (258) or TLS 1.3 (259) is mandatory
                    valueMap.Add("1.2", "258");
                    valueMap.Add("1.3", "259");
                    continue;
                }
                else if (device.SWVersionInt >= 0x790)
                {
                    // 256 for fixed or 257 for minumum
                    if (device.TypeInfo.Platform == DTPlatform.CPP6
                     || device.TypeInfo.Platform == DTPlatform.CPP7
                     || device.TypeInfo.Platform == DTPlatform.CPP7_3)
                    {
                        // In the 0x790 tier only the CPP6, CPP7 and CPP7_3 platforms reach this
                        // extended set. Other platforms skip this continue and fall to the default
                        // three entries after the tier checks.
                        valueMap.Add("1.0", "256");
                        valueMap.Add("1.1", "257");
                        valueMap.Add("1.2", "258");
                        valueMap.Add("1.2+", "33026");
                        continue;
                    }
                    // fall through
                }

                // default
                valueMap.Add("1.0", "256");
                valueMap.Add("1.1", "257");
                valueMap.Add("1.2", "258");
            }

            return valueMap.Create(devices.Count);
        }

        /// <summary>
        /// Builds zoom-range entries from each device's bicom maximum zoom value. A maximum of 12
        /// offers minimums 1, 3, 6 and 9, and any other maximum offers 1, 5, 10, 20 and 30. The
        /// entry value puts the minimum in the high byte and the maximum in the low byte: max 12
        /// with min 3 gives (3 &lt;&lt; 8) + 12 = 780, labelled "3x to 12x". Devices that lack the
        /// value add nothing.
        /// </summary>
        public static string GetValueMap_OperationalZoomRange(ArrayList devices)
        {
            var valMap = new Utility.ValueMapCreator();
           
            foreach (IDevice device in devices)
            {
                BiComValue bicomValue = device.GetBiComValue("bicom:000405960Bus");
                if (bicomValue != null)
                {
                    ushort max = bicomValue.GetUInt16();

                    int[] minVals;
                    if (max == 12)
                    {
                        minVals = new int[] { 1, 3, 6, 9 };
                    }
                    else
                    {
                        minVals = new int[] { 1, 5, 10, 20, 30 };
                    }

                    foreach (int min in minVals)
                    {
                        valMap.Add(string.Format("{0}x to {1}x", min, max), ((min << 8) + max).ToString());
                    }
                }
            }
            return valMap.Create(devices.Count);
        }

        /// <summary>
        /// Feeds each device's ColorHueRange into an Int32ValueContainer. A fixed table is returned
        /// only when the container holds values and MultipleValue is false. Range 0 yields 15 steps
        /// from -14 to 14 in twos, and range 1 yields 19 steps from -18 to 18. Every other case,
        /// including a container with no values, gives "".
        /// </summary>
        public static string GetValueMap_ColorHueRange(ArrayList devices)
        {
            Int32ValueContainer colorHueRange = new Int32ValueContainer();
            foreach (IDevice device in devices)
            {
                ConfDeviceCapabilities capabilities;

                // The loop stops at the first device that lacks rcpp capabilities or bicom
                // capabilities. Later devices are not examined, so the decision rests on the
                // devices before it.
                if (!device.Capabilities.TryGetRcpp(out capabilities))
                    break;

                if (capabilities.BiComDeviceCapabilities == null)
                    break;

                colorHueRange.Value = capabilities.BiComDeviceCapabilities.ColorHueRange;
            }

            if (colorHueRange.ValueCount == 0 || colorHueRange.MultipleValue) return "";

            switch (colorHueRange.Value)
            {
                case 0: return "0=-14|1=-12|2=-10|3=-8|4=-6|5=-4|6=-2|7=0|8=2|9=4|10=6|11=8|12=10|13=12|14=14";
                case 1: return "0=-18|1=-16|2=-14|3=-12|4=-10|5=-8|6=-6|7=-4|8=-2|9=0|10=2|11=4|12=6|13=8|14=10|15=12|16=14|17=16|18=18";
            }

            return "";
        }

        /// <summary>
        /// Returns one fixed map whatever devices are passed in.
        /// </summary>
        public static string GetValueMap_InterfaceModeETH(ArrayList devices)
        {
            string vm = "0=Auto|1=10 Mbps HD|2=10 Mbps FD|3=100 Mbps HD|4=100 Mbps FD"; // FW D/F

            return vm;
        }

        /// <summary>
        /// Lists every camera subdevice of every device by name. The key of device.Camera is the
        /// subdevice id, so camera 1 becomes value "0" and camera 2 becomes value "1".
        /// </summary>
        public static string GetValueMap_VideoInputLineNameI0(ArrayList devices)
        {
            var valueMap = new Utility.ValueMapCreator();

            foreach (IDevice device in devices)
            {
                foreach (var pair in device.Camera)
                {
                    // subdevice Id is starting at 1, RCP is indexing starting at 0
                    valueMap.Add(pair.Value.Name, (pair.Key - 1).ToString());
                }
            }

            return valueMap.Create(devices.Count);
        }

        /// <summary>
        /// Offers only the HDR modes that every device lists in its bicom mode table; the keys 0 to
        /// 5 of the table below are the only candidates. The HDR X variants get a "HDR X - " prefix
        /// only when the devices that report an input format agree that the selected input is in
        /// HDR X mode.
        /// </summary>
        public static string GetValueMap_HighDynamicRange(ArrayList devices)
        {
            BoolValueContainer IsHdrX = new BoolValueContainer();
            Dictionary<UInt16, int> BiComValues = new Dictionary<UInt16, int>();

            // Entries marked "_HDRX_" either get the prefix or lose the marker at the end, so key
            // 4 reads "HDR X - Extreme DR" or "Extreme DR".
            Dictionary<int, string> values = new Dictionary<int, string>() {
                    {0, tr("Off")},
                    {1, tr("On")},
                    {2, "_HDRX_" + tr("Optimized DR")},
                    {3, tr("Visibility Enhancement")},
                    {4, "_HDRX_" + tr("Extreme DR")},
                    {5, "_HDRX_" + tr("Motion optimized")}
                };

            foreach (IDevice device in devices)
            {
                // find out, if the selected video source is HDR capable
                RcpPlusValue rcppValue = device.GetDeviceValue(0xb10);
                // Descriptor 1 of value 0xb10 supplies the selected input. Its second byte, ba[1],
                // is the input id compared with the format items below.
                if (rcppValue != null)
                {
                    byte[] ba = rcppValue.GetByteArray(1);
                    if (ba == null || ba.Length == 0) continue;

                    // find out input, if it is HDRX config
                    RcpPlusValue rcpp = device.GetDeviceValue(0xbfb);

                    if (rcpp != null)
                    {
                        // Descriptor 1 of value 0xbfb lists the input formats. The device counts
                        // as HDR X when the item whose Id equals ba[1] has HDRXMode set.
                        ConfVideoInputFormatExVerbose infoPort = new ConfVideoInputFormatExVerbose(rcpp.GetByteArray(1));

                        bool isHdrx = false;
                        foreach (ConfVideoInputFormatExVerboseItem infoEx in infoPort.Items)
                        {
                            if (infoEx.Id == ba[1])
                            {
                                if (infoEx.HDRXMode)
                                {
                                    isHdrx = true;
                                    break;
                                }
                            }
                        }

                        IsHdrX.Value = isHdrx;

                        BiComValue bicomValue = device.GetBiComValue("bicom:000402600Da");
                        if (bicomValue != null)
                        {
                            byte[] bicomData = bicomValue.GetByteArr();
                            // The bicom array starts with a 16-bit count followed by that many
                            // 16-bit mode keys; with count 3, the keys sit at offsets 2, 4 and 6.
                            // Arrays of 4 bytes or fewer are ignored.
                            if (bicomData != null && bicomData.Length > 4)
                            {
                                int loops = ConvertArray.ToUInt16(bicomData, 0);
                                int ioffset = 2;

                                for (int i = 0; i < loops; i++)
                                {
                                    UInt16 key = ConvertArray.ToUInt16(bicomData, ioffset);
                                    ioffset += 2;

                                    int value;
                                    // BiComValues counts, for each mode key, how many entries
                                    // across all devices named it. With two devices that each list
                                    // 0, 1 and 4, those keys reach 2.
                                    if (!BiComValues.TryGetValue(key, out value))
                                    {
                                        BiComValues.Add(key, 1);
                                    }
                                    else
                                    {
                                        BiComValues[key] = value + 1;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The prefix applies only when IsHdrX holds a single value and that value is true.
            // Otherwise the marker is replaced by the empty string.
            string PrefixHDRX = (!IsHdrX.MultipleValue && IsHdrX.Value == true) ? "HDR X - " : "";

            // only use values, which are supported by all devices
            List<int> RemovedValues = new List<int>();
            foreach (var value in values)
            {
                int count;
                // A key is dropped when no device listed it, or when its count differs from the
                // number of devices. That includes devices skipped above for missing values. Two
                // devices that both list 0, 1 and 4 keep those three keys, giving
                // "0=Off|1=On|4=HDR X - Extreme DR" when both are HDR X.
                if (!BiComValues.TryGetValue((UInt16)value.Key, out count))
                {
                    // that value is not used at all in any device
                    RemovedValues.Add(value.Key);
                }
                else if (count != devices.Count)
                {
                    // used values must match device count
                    RemovedValues.Add(value.Key);
                }
            }

            // Removal happens after the enumeration because a Dictionary cannot be modified while
            // it is being enumerated.
            foreach (var item in RemovedValues)
                values.Remove(item);

            // The pairs are joined by hand as "key=label" with "|" between them, so an empty
            // result means no mode is common to all devices.
            StringBuilder sb = new StringBuilder();

            foreach (var value in values)
            {
                if (sb.Length > 0) sb.Append("|");
                sb.Append(string.Format("{0}={1}", value.Key, value.Value.Replace("_HDRX_", PrefixHDRX)));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Maps bits of DeviceOptimizationProfiles to entries: 0x01 to value 1, 0x02 to value 2 and
        /// 0x04 to value 3. A mask of 0x05 therefore adds Balanced (1) and IVA optimized (3).
        /// Devices without rcpp capabilities, or with a zero mask, are skipped rather than ending
        /// the loop. An empty list returns "" before any work is done.
        /// </summary>
        public static string GetValueMap_DeviceOptimizationProfiles(ArrayList devices)
        {
            if (devices.Count == 0) return "";

            var valueMap = new Utility.ValueMapCreator();
            foreach (IDevice device in devices)
            {
                ConfDeviceCapabilities capabilities;

                if (device.Capabilities.TryGetRcpp(out capabilities))
                {
                    int profiles = (int)capabilities.DeviceOptimizationProfiles;
                    if (profiles != 0)
                    {
                        if ((profiles & 0x01) > 0)
                            valueMap.Add(tr("Balanced"), "1");

                        if ((profiles & 0x02) > 0)
                            valueMap.Add(tr("Streaming optimized"), "2");

                        if ((profiles & 0x04) > 0)
                            valueMap.Add(tr("IVA optimized"), "3");
                    }
                }
            }
            return valueMap.Create(devices.Count);
        }

        /// <summary>
        /// Collects the bicom capability named by capability from each device and turns a single
        /// agreed value into a fixed map. No value, differing values, an unknown capability name or
        /// an unlisted value all give "". The loop ends at the first device without rcpp
        /// capabilities.
        /// </summary>
        public static string GetValueMapBiComDeviceCapabilities(ArrayList devices, string capability)
        {
            Int32ValueContainer bicomCapabilities = new Int32ValueContainer();
            BoolValueContainer intelligentDefogExtreme = new BoolValueContainer();

            foreach (IDevice device in devices)
            {
                ConfDeviceCapabilities capabilities;

                if (!device.Capabilities.TryGetRcpp(out capabilities))
                    break;

                switch (capability)
                {
                    case "Defog":
                        bicomCapabilities.Value = capabilities.BiComDeviceCapabilities.Defog;
                        // Defog also records whether image pipe feature item 1 supports the
                        // extreme mode. A missing item only ends this case, and the defog value
                        // recorded just above stays in place.
                        ImagePipeFeatures imagePipeFeatures = capabilities.ImagePipeFeaturesCollection.GetItem(1); // VIPX devices don't support PIP
                        if (imagePipeFeatures == null) break;
                        intelligentDefogExtreme.Value = imagePipeFeatures.IntelligentDefogExtreme;
                        break;
                    case "PictureProfiles":
                        bicomCapabilities.Value = capabilities.BiComDeviceCapabilities.PictureProfiles;
                        break;
                    case "StabilizationMode":
                        bicomCapabilities.Value = capabilities.BiComDeviceCapabilities.StabilizationMode;
                        break;
                }
            }

            if (bicomCapabilities.ValueCount == 0 || bicomCapabilities.MultipleValue) return "";

            if (capability == "Defog")
            {
                string vm = "";
                switch (bicomCapabilities.Value)
                {
                    case 1:
                        vm = tr("0=Off|1=On|2=Auto");
                        break;
                    // Defog levels 0 and 2 share one map. "Extreme" is appended only when the
                    // recorded IntelligentDefogExtreme values agree on true.
                    case 0:
                    case 2:
                        vm = tr("0=Off|1=Auto");
                        if (!intelligentDefogExtreme.MultipleValue && intelligentDefogExtreme.Value == true)
                        {
                            vm += tr("|2=Extreme");
                        }
                        break;
                    case 3:
                        vm = tr("0=Off|1=On");
                        break;
                }
                return vm;
            }
            else if (capability == "PictureProfiles")
            {
                switch (bicomCapabilities.Value)
                {
                    case 1:
                        // Another Value(2)="Motion", not available for AGCX
                        return tr("1=General|2=Motion|3=Low light|4=Indoor|5=Vibrant|6=Illuminator");
                    case 2:
                        return tr("1=Outdoor|2=Motion|3=Low light|4=Indoor|5=Vibrant");
                    // Picture profile capability 3 gives an empty map, the same result as an
                    // unlisted value.
                    case 3:
                        return "";
                    case 4:
                        return tr("1=Outdoor|4=Indoor|5=Vibrant");
                }
            }
            else if (capability == "StabilizationMode")
            {
                switch (bicomCapabilities.Value)
                {
                    case 1:
                        return tr("0=Off|1=On|2=Auto");
                    case 2:
                        return tr("0=Off|1=On");
                }
            }

            return "";
        }

        /// <summary>
        /// Turns the key tokens of a value-map request into a dictionary. ValueArray and
        /// FirstItemIsCount are flags stored with an empty value, ItemLength and GUI_Suffix take
        /// the next token as their value, and a token that starts with "bicom:" or "rcpp:" becomes
        /// the "cmd" entry. For example, ["bicom:X", "ValueArray", "ItemLength", "2", "GUI_Suffix",
        /// "ms"] gives cmd, ValueArray, ItemLength = "2" and GUI_Suffix = "ms".
        /// </summary>
        public class ValueMapParams
        {
            public Dictionary<string, string> Params { get; private set; } = new Dictionary<string, string>();

            public ValueMapParams(string[] _params)
            {
                // Null or empty input leaves Params empty, so a later Params["cmd"] lookup throws
                // KeyNotFoundException.
                if (_params == null || _params.Length == 0) return;

                string type = "";
                foreach (var p in _params)
                {
                    switch (p)
                    {
                        case Keyword.ValueArray:
                        case Keyword.FirstItemIsCount:
                            // type is cleared so that a flag coming right after ItemLength or
                            // GUI_Suffix is stored as its own keyword instead of becoming their
                            // value. ItemLength followed by ValueArray therefore leaves ItemLength
                            // empty.
                            type = "";
                            // Dictionary.Add throws ArgumentException when a keyword occurs twice.
                            // The same holds for a second command token added under Keyword.CMD.
                            Params.Add(p, "");
                            break;
                        case Keyword.ItemLength:
                        case Keyword.GUI_Suffix:
                            type = p;
                            Params.Add(p, "");
                            break;
                        default:
                            // A token arriving while type is set becomes that keyword's value.
                            // Tokens that are neither such a value nor a command are dropped
                            // without notice.
                            if (!string.IsNullOrEmpty(type))
                            {
                                Params[type] = p;
                                type = "";
                            }
                            else
                            {
                                if (p.StartsWith("bicom:") || p.StartsWith("rcpp:"))
                                {
                                    Params.Add(Keyword.CMD, p);
                                }
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// The token spellings. CMD is the dictionary key for the command, and it matches the
            /// literal "cmd" the builders index with.
            /// </summary>
            public class Keyword
            {
                public const string CMD = "cmd";
                public const string ValueArray = "ValueArray";
                public const string ItemLength = "ItemLength";
                public const string GUI_Suffix = "GUI_Suffix";
                public const string FirstItemIsCount = "FirstItemIsCount";
            }
        }

        /// <summary>
        /// For each device, reads the bicom value named by cmd. When ValueArray is set, it decodes
        /// that value into items of ItemLength bytes and adds one entry per item. A device without
        /// the value, an empty array, a missing or zero ItemLength, or a bad length ends the whole
        /// call with "". Without ValueArray the devices are only checked for the value, and the map
        /// stays empty.
        /// </summary>
        public static string GetValueMapBiCom(ArrayList devices, ValueMapParams _params)
        {
            var valMap = new Utility.ValueMapCreator();

            foreach (IDevice device in devices)
            {
                BiComValue value = device.GetBiComValue(_params.Params["cmd"]);
                if (value == null)
                {
                    // err: commmand not found
                    return "";
                }

                if (_params.Params.ContainsKey(ValueMapParams.Keyword.ValueArray))
                {
                    byte[] valueArray = value.GetByteArr();
                    if (valueArray == null || valueArray.Length == 0)
                    {
                        // wrong size value found
                        return "";
                    }

                    if (!_params.Params.ContainsKey(ValueMapParams.Keyword.ItemLength))
                    {
                        // we expect count of valid values
                        return "";
                    }

                    // Only item lengths 1, 2 and 4 are decoded by the switches below. A
                    // GuardedConvert result of 0 rejects the request.
                    int itemLen = Utility.GuardedConvert.ToInt32(_params.Params[ValueMapParams.Keyword.ItemLength]);
                    if (itemLen == 0)
                    {
                        // 4 == int32 value
                        // 2 == int16 value
                        // 1 == int8 value
                        return "";
                    }

                    bool firstIsCount = _params.Params.ContainsKey(ValueMapParams.Keyword.FirstItemIsCount); // e.g. in case of RER

                    int rem;
                    int count = 0;
                    int offset = 0;
                    // With FirstItemIsCount, the leading item holds the count and reading starts
                    // after it. Bytes [3, 10, 20, 30] with ItemLength 1 give count 3 and the items
                    // 10, 20 and 30. A count of 0 ends the call with "".
                    if (firstIsCount)
                    {
                        switch (itemLen)
                        {
                            case 1:
                                {
                                    count = valueArray[offset];
                                    offset++;
                                    break;
                                }
                            case 2:
                                {
                                    count = Utility.ConvertArray.ToInt16(valueArray, offset);
                                    offset += 2;
                                    break;
                                }
                            case 4:
                                {
                                    count = Utility.ConvertArray.ToInt32(valueArray, offset);
                                    offset += 4;
                                    break;
                                }
                        }
                        if (count == 0)
                        {
                            return "";
                        }
                    }
                    else
                    {
                        // Otherwise the whole array is items. 6 bytes with ItemLength 2 give 3
                        // items, while 7 bytes leave remainder 1 and end the call with "".
                        count = Math.DivRem(valueArray.Length, itemLen, out rem);

                        if (count == 0 || rem != 0)
                        {
                            // wrong size value array found
                            return "";
                        }
                    }

                    for (int i = 0; i < count; i++)
                    {
                        int val = 0;
                        switch (itemLen)
                        {
                            case 1:
                                {
                                    val = valueArray[offset];
                                    offset++;
                                    break;
                                }
                            case 2:
                                {
                                    // Two- and four-byte items are read as signed values, so a
                                    // two-byte 0xFFFF becomes -1.
                                    val = Utility.ConvertArray.ToInt16(valueArray, offset);
                                    offset += 2;
                                    break;
                                }
                            case 4:
                                {
                                    val = Utility.ConvertArray.ToInt32(valueArray, offset);
                                    offset += 4;
                                    break;
                                }
                        }

                        string s = val.ToString();
                        string suffix;
                        // An empty GUI_Suffix adds nothing. Otherwise the label becomes the value,
                        // a space and the suffix, for example "20 ms".
                        if (_params.Params.TryGetValue(ValueMapParams.Keyword.GUI_Suffix, out suffix))
                        {
                            if (!string.IsNullOrEmpty(suffix))
                            {
                                s += " " + suffix;
                            }
                        }
                        string cmd = _params.Params[ValueMapParams.Keyword.CMD];
                        // For this command the label is rebuilt as "1/" plus 1024 divided by the
                        // value as a float. 32 reads "1/32" and 1024 reads "1/1", while values
                        // that do not divide 1024 give a fractional denominator. Any GUI suffix is
                        // discarded, and the entry value stays the raw number.
                        if (cmd == "bicom:0004011C0Da")
                        {
                            // 2 Byte value: 1 == 1/1024 sec., 1024 == 1s
                            s = string.Format("1/{0}", (1024 / (float)val));
                            valMap.Add(s, val.ToString());
                        }
                        else
                        {
                            valMap.Add(s, val.ToString());
                        }
                    }
                }
            }

            return valMap.Create(devices.Count);
        }

        /// <summary>
        /// Builds resolution or mode maps for three rcpp command prefixes, taking the descriptor
        /// number from cmd through RcpPlusValue.GetRcppNumDescr. In the resolution branches, any
        /// device that lacks the value or returns an empty array makes the whole map "". An
        /// unmatched prefix returns the result of an empty creator.
        /// </summary>
        public static string GetValueMapRCPP(ArrayList devices, ValueMapParams _params)
        {
            var valMap = new Utility.ValueMapCreator();

            string cmd = _params.Params["cmd"];
            if (string.IsNullOrEmpty(cmd))
            {
                //cmd not found
                return "";
            }

            if (cmd.StartsWith("rcpp:0C990C30n"))
            {
                foreach (IDevice device in devices)
                {
                    RcpPlusValue opValue = device.GetDeviceValue(RcppOpCodes.CONF_ENC_PROFILE_RESOLUTION_OPTIONS);
                    if (opValue == null)
                    {
                        // cmd not found
                        return "";
                    }

                    byte[] ba = opValue.GetByteArray(RcpPlusValue.GetRcppNumDescr(cmd));
                    if (ba == null || ba.Length == 0)
                    {
                        // len error
                        return "";
                    }

                    ConfEncProfileResolutionOptions ro = new ConfEncProfileResolutionOptions(ba);
                    // Only items tagged 2 are offered. A zero width or height becomes the "Max"
                    // entry; other sizes become "W x H" with value "W,H", so 1920 and 1080 give
                    // "1920 x 1080" with value "1920,1080".
                    foreach (ConfEncProfileResolutionOptions.Item e in ro.Items)
                    {
                        // only type jpeg was used
                        if (e.Tag == 2)
                        {
                            if (e.Width == 0 || e.Height == 0)
                            {
                                valMap.Add(tr("Best possible"), "Max");
                            }
                            else
                            {
                                valMap.Add(string.Format("{0} x {1}", e.Width, e.Height), string.Format("{0},{1}", e.Width, e.Height));
                            }
                        }
                    }
                }

                // Unlike the other branches, Create gets -1 here, and SortResolution then orders
                // the resulting map.
                return Utility.ValueMapCreator.SortResolution(valMap.Create(-1), true);

            }
            else if (cmd.StartsWith("rcpp:09A60130n"))
            {
                // display support status, created for codex QR-code support
                valMap.Add(tr("Disabled"), "0");
                valMap.Add(tr("Enabled"), "1");
                // The lowest firmware version across all devices gates the extra modes, so one
                // device below 0x780 removes "Auto disable" for the whole selection. This branch
                // then falls through to the final Create.
                if (GetMinimalFirmwareVersion(devices) >= 0x780)
                {
                    valMap.Add(tr("Auto disable"), "2");
                }
                if (GetMinimalFirmwareVersion(devices) >= 0x940)
                {
                    valMap.Add(tr("Custom"), "3");
                }
            }
            else if (cmd.StartsWith("rcpp:0D090C30n"))
            {
                // CFG_RECOMMENDED_IMAGE_POST_SIZES
                foreach (IDevice device in devices)
                {
                    RcpPlusValue opValue = device.GetDeviceValue(RcppOpCodes.CONF_RECOMMENDED_JPEG_POSTING_RESOLUTIONS);
                    if (opValue == null)
                    {
                        // cmd not found
                        return "";
                    }

                    byte[] ba = opValue.GetByteArray(RcpPlusValue.GetRcppNumDescr(cmd));
                    if (ba == null || ba.Length == 0)
                    {
                        // len error
                        return "";
                    }

                    ConfRecommendedJpegPostingResolutions ro = new ConfRecommendedJpegPostingResolutions(ba);

                    var listOfResolutions = ro.Get();
                    // An empty recommended list from any one device ends the call with "".
                    if (listOfResolutions == null || listOfResolutions.Count == 0)
                    {
                        return "";
                    }
                    foreach (IntPairObject item in listOfResolutions)
                    {
                        valMap.Add(string.Format("{0} x {1}", item.V1, item.V2), string.Format("{0},{1}", item.V1, item.V2));
                    }
                }
                return Utility.ValueMapCreator.SortResolution(valMap.Create(devices.Count), true);
            }

            return valMap.Create(devices.Count);
        }

        /// <summary>
        /// Returns the range with minimal and maximal value, null if error
        /// </summary>
        /// <returns></returns>
        public static RangeInt GetMinMax(ArrayList devices, string key)
        {
            // Only "BiComDeviceCapabilities.SharpnessLevel" is recognised. A null, empty or other
            // key gives null.
            if (string.IsNullOrEmpty(key))
                return null;

            switch (key)
            {
                case "BiComDeviceCapabilities.SharpnessLevel":
                    return GetMinMaxSharpnessLevel(devices);
            }

            return null;
        }


        /// <summary>
        /// Returns 1 to 15 for sharpness capability 1 and -15 to 15 for capability 2, but only when
        /// the examined devices agree. The loop stops at the first device lacking rcpp
        /// capabilities. Disagreement, no value or any other value gives null.
        /// </summary>
        public static RangeInt GetMinMaxSharpnessLevel(ArrayList devices)
        {
            Int32ValueContainer sl = new Int32ValueContainer();

            foreach (IDevice device in devices)
            {
                ConfDeviceCapabilities capabilities;

                if (!device.Capabilities.TryGetRcpp(out capabilities))
                    break;

                sl.Value = capabilities.BiComDeviceCapabilities.SharpnessLevel;
            }

            if (sl.ValueCount == 0 || sl.MultipleValue) return null;
            switch (sl.Value)
            {
                case 1:
                    return new RangeInt(1, 15);
                case 2:
                    return new RangeInt(-15, 15);
            }
            return null;
        }

        /// <summary>
        /// Caches hex type ID strings that were already parsed. GetParseTypeID locks on this
        /// dictionary itself.
        /// </summary>
        private static Dictionary<string, ushort> s_typeIDByTypeIDString = new Dictionary<string, ushort>();

        /// <summary>
        /// Converts hex strings to 16-bit type IDs in the same order, so "1F0" becomes 0x01F0. A
        /// null or empty array gives an empty array. Parsed strings are cached under the lock, so
        /// repeated checks skip GuardedConvert.
        /// </summary>
        private static ushort[] GetParseTypeID(string[] typeIDs)
        {
            if (typeIDs == null || typeIDs.Length == 0)
                return new ushort[0];

            var parseTypeID = new ushort[typeIDs.Length];

            lock (s_typeIDByTypeIDString)
            {
                for (int i = 0; i < typeIDs.Length; i++)
                {
                    string typeIDString = typeIDs[i];

                    // On a cache miss, TryGetValue leaves 0 in the slot. An empty string keeps
                    // that 0 and is not cached.
                    if (!s_typeIDByTypeIDString.TryGetValue(typeIDString, out parseTypeID[i])
                     && !string.IsNullOrEmpty(typeIDString))
                    {
                        parseTypeID[i] = Utility.GuardedConvert.ToUInt16(typeIDString, 16);
                        s_typeIDByTypeIDString.Add(typeIDString, parseTypeID[i]);
                    }
                }
            }

            return parseTypeID;
        }

        /// <summary>
        /// Changes the last number in the rcpp descriptor to nd.
        /// Before that: rcpp:0B010F20n12 -> nd = 5 -> rcpp:0B010F20n05
        /// </summary>
        /// <param name="id">The value command</param>
        /// <param name="nd">The new descriptor number</param>
        /// <returns>Return the new command string</returns>
        public static string ConvertValueID(string id, int nd)
        {
            // Replaces the text "n0" with "n" followed by nd, so "rcpp:0B010F20n0" with nd 5
            // becomes "rcpp:0B010F20n5". An id with another descriptor, such as "n12", contains no
            // "n0" and comes back unchanged. The id therefore needs descriptor 0 first, as
            // ConvertValueIDTo0 produces.
            if (id.StartsWith("rcpp:"))
            {
                return id.Replace("n0", "n" + nd.ToString());
            }
            return id; // id kann auch bicom sein
        }

        /// <summary>
        /// Changes the last number in the rcpp descriptor to zero.
        /// Before that: rcpp:0B010F20n12 -> nd = 5 -> rcpp:0B010F20n00
        /// </summary>
        /// <param name="id">The value command</param>
        /// <returns>Return the new command string</returns>
        public static string ConvertValueIDTo0(string id)
        {
            // Keeps the first 13 characters, "rcpp:" and the eight hex digits, and appends "n0",
            // so "rcpp:0B010F20n12" becomes "rcpp:0B010F20n0". An rcpp id shorter than 13
            // characters makes Substring throw.
            if (id.StartsWith("rcpp:"))
            {
                return id.Substring(0, 13) + "n0";
            }
            return id; // id kann auch bicom sein
        }

        /// <summary>
        /// Changes the 12 position number n0 to 10 to read out the value.
        /// </summary>
        /// <param name="id">The value command</param>
        /// <returns>Return the new command string</returns>
        public static string ConvertValueToRead(string id)
        {
            // Sets the character just before the first "n", which is the eighth hex digit, to "0":
            // "rcpp:0B010F21n5" becomes "rcpp:0B010F20n5". Non-rcpp ids and ids without any "n"
            // are returned unchanged.
            if (id.StartsWith("rcpp:")) 
            {
                int iPos = id.IndexOf("n");
                if (iPos <= 0) { return id; } // error
                return id.Substring(0, iPos-1) + "0" + id.Substring(iPos);
            }
            return id; // id kann auch bicom sein
        }

        /// <summary>
        /// Changes the 12 position number n0 to 11 to write the value.
        /// </summary>
        /// <param name="id">The value command</param>
        /// <returns>Return the new command string</returns>
        public static string ConvertValueToWrite(string id)
        {
            // Sets the same position to "1", so "rcpp:0B010F20n5" becomes "rcpp:0B010F21n5". The
            // read and write forms differ only in that digit.
            if (id.StartsWith("rcpp:")) 
            {
                int iPos = id.IndexOf("n");
                if (iPos <= 0) { return id; } // error
                return id.Substring(0, iPos-1) + "1" + id.Substring(iPos);
            }
            return id; // id kann auch bicom sein
        }

        /// <summary>
        /// Changes the 10 position n0 to read and the descripor number n0 to 0.
        /// </summary>
        /// <param name="id">The value command</param>
        /// <returns>Return the new command string</returns>
        public static string ConvertValueToReadAndIDTo0(string id)
        {
            // Combines ConvertValueToRead and ConvertValueIDTo0: everything from the eighth hex
            // digit on is replaced with "0n0", so "rcpp:0B010F21n12" becomes "rcpp:0B010F20n0".
            if (id.StartsWith("rcpp:")) 
            {
                int iPos = id.IndexOf("n");
                if (iPos <= 0) { return id; } // error
                return id.Substring(0, iPos-1) + "0n0";
            }
            return id; // id kann auch bicom sein
        }

        /// <summary>
        /// Compares two command strings indepandat from the rcpp descriptor number.
        /// Compares rcpp:0B010F20n00 with rcpp:0B010F20n07 -> true
        /// "true" There is no write access flag in this version. Read and write openration to can be processed usong this compare function
        /// </summary>
        /// <param name="cmd1">The command string from the dynamic layout (hopefully).</param>
        /// <param name="cmd2">The command string from the dynamic layout (hopefully).</param>
        /// <returns>Return true if equal or false if not equal</returns>
        public static bool IsEqualCommand(string cmd1, string cmd2)
        {
            // For rcpp ids the first 13 characters must match, case-sensitively under a culture
            // comparison. The descriptor suffix is ignored, but the eighth hex digit, which the
            // read and write forms change, still counts. xpath ids must match as a whole, and any
            // other prefix gives false.
            if (cmd1.StartsWith("rcpp:"))
            { if (String.Compare(cmd1, 0, cmd2, 0, 13) == 0) return true; }
            else
            if (cmd1.StartsWith("xpath:"))
            { if (String.Compare(cmd1, cmd2)   ==    0) return true; }
            return false;
        }

        /// <summary>
        /// Check the read and write access flags.
        /// </summary>
        /// <param name="cmd1"></param>
        /// <param name="cmd2"></param>
        /// <returns></returns>
        public static bool IsEqualCommandNoRWFlag(string cmd1, string cmd2)
        {
            // Compares only 12 characters, which leaves out the eighth hex digit that
            // ConvertValueToRead and ConvertValueToWrite change. "rcpp:0B010F20n0" and
            // "rcpp:0B010F21n3" are therefore equal. xpath ids go to DynUtil.EqualID, and ids with
            // any other prefix use the 12-character test.
            if (cmd1.StartsWith("xpath:"))
            {
                return DynUtil.EqualID(cmd1, cmd2);
            }
            else { if (String.Compare(cmd1, 0, cmd2, 0, 12) == 0) return true; }
            return false;
        }

        /// <summary>
        /// Compares two command strings only there tags.
        /// Compares rcpp:0B010F20 with rcpp:0B01AB25 -> true
        /// </summary>
        /// <param name="cmd1">The command string from the dynamic layout (hopefully).</param>
        /// <param name="cmd2">The command string from the dynamic layout (hopefully).</param>
        /// <returns>Return true if equal or false if not equal</returns>
        public static bool IsEqualTag(string cmd1, string cmd2)
        { 
            // Nine characters cover "rcpp:" and the first four hex digits. The comparison is
            // case-sensitive, so "0b01" and "0B01" differ here.
            if (cmd1 == null) return false;
            if (String.Compare(cmd1, 0, cmd2, 0, 9) == 0) return true;
            return false; 
        }

        /// <summary>
        /// Compares a command string only there tags with an op code
        /// Compares rcpp:0B010F20 with 0x0B010F20 -> true
        /// Compares rcpp:0B010F20 with 0x0CC90C30 -> false
        /// </summary>
        /// <param name="cmd1">The command string from the dynamic layout (hopefully).</param>
        /// <param name="_cmd2">The command string from the dynamic layout (hopefully).</param>
        /// <returns>Return true if equal or false if not equal</returns>
        public static bool IsEqualTag(string cmd1, OpCode _cmd2)
        {
            // Matches the first four hex digits of cmd1 against the upper 16 bits of the op code,
            // ignoring case. OpCode 0x0B010F20 gives 0x0B01, whose digits '0', 'b', '0', '1' match
            // "rcpp:0B01...". OR-ing with 0x20 lowercases ASCII letters and leaves digits
            // unchanged, because digits already have that bit set. cmd1 must be longer than 9
            // characters, start with 'r' and have ':' at index 4.
            const string hex = "0123456789abcdef";
            if (cmd1 != null)
            if (cmd1.Length > 9) if (cmd1[0] == 'r') if (cmd1[4] == ':')
            {
                // c2 holds at most 16 bits, so c2 >> 12 already lies in 0..15 and, unlike the
                // other three digits, needs no mask.
                uint c2 = ((uint)_cmd2)>>16;
                if ((cmd1[5] | 0x20) == hex[(int)(c2>>12)    ]) if ((cmd1[6] | 0x20) == hex[(int)(c2>>8 )&0x0f]) 
                if ((cmd1[7] | 0x20) == hex[(int)(c2>> 4)&0x0f]) if ((cmd1[8] | 0x20) == hex[(int)(c2 )&0x0f])  
                    {
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Check if this devicetype match with the device.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsDevice(IDevice device, DeviceType type)
        {
            // An exact type test: an OEM type does not match its base type here, unlike in the
            // array overload.
            if (device == null)
                return false;

            if (device.Type != type)
                return false;

            return true;
        }

        /// <summary>
        /// Checks if the type of the device meets one of the array types.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsDevice(ArrayList devices, DeviceType type)
        {
            // True only when every device has exactly the given type. An empty list gives false.
            if (devices.Count == 0) // no device
                return false;

            foreach (IDevice device in devices)
            {
                if (device.Type != type)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the type of the device meets one of the array types.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static bool IsDevice(ArrayList devices, DeviceType[] devType)
        {
            // Each device's OEM type is first mapped to its base type, which must then appear in
            // devType. A null device, a single unmatched device or an empty list gives false.
            if (devices.Count == 0) // no device
                return false;

            DeviceType localTag = DeviceType.Unknown;
            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                bool stateOK = false;
                localTag = device.Type;
                if (DeviceTypes.IsOemDevice(device.Type))
                {
                    localTag = DeviceTypes.GetTypeFromOEM(device.Type);
                }

                for (int i = 0; i < devType.Length; i++)
                {
                    if (localTag == devType[i])
                    {
                        stateOK = true;
                        break;
                    }
                }
                if (!stateOK)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps the device in a one-element list so that the list overload's operator handling
        /// applies. A null device is skipped there, and the result is true.
        /// </summary>
        public static bool IsDeviceFirmwareVersion(IDevice device, string versionOperator, uint fwVersion)
        {
            ArrayList list = new ArrayList();
            list.Add(device);
            return IsDeviceFirmwareVersion(list, versionOperator, fwVersion);
        }

        /// <summary>
        /// Returns the lowest SWVersionInt among the non-null devices, starting from 0x9999, so
        /// versions 0x0850 and 0x0930 give 0x0850. With no non-null device the result is 0.
        /// Versions at or above 0x9999 never lower the start value. Any IEnumerable is accepted,
        /// and its elements are cast to IDevice.
        /// </summary>
        public static uint GetMinimalFirmwareVersion(IEnumerable devices)
        {
            if (devices == null)
                return 0;

            uint minVersion = 0x9999;
            int count = 0;

            foreach (IDevice device in devices)
            {
                if (device != null)
                {
                    count++;
                    if (device == null) { return 0; }

                    // use the minimal version
                    if (device.SWVersionInt < minVersion)
                    {
                        minVersion = device.SWVersionInt;
                    }
                }
            }

            // reset to 0, if no device was found
            if (count == 0) { minVersion = 0; }

            return minVersion;
        }

        /// <summary>
        /// A null element anywhere makes the result 0. An empty list also gives 0, the same as a
        /// null list.
        /// </summary>
        public static uint GetMaximalFirmwareVersion(IEnumerable<IDevice> devices)
        {
            if (devices == null)
                return 0;

            uint maxVersion = 0;

            foreach(IDevice device in devices)
            {
                if (device == null) { return 0; }

                // use the maximal version
                if (device.SWVersionInt > maxVersion)
                {
                    maxVersion = device.SWVersionInt;
                }
            }

            return maxVersion;
        }

        /// <summary>
        /// True only when every device reports exactly this version. A null element or an empty
        /// list gives false.
        /// </summary>
        public static bool IsDeviceFirmwareVersion(ArrayList devices, uint version)
        {
            if (devices == null || devices.Count == 0)
                return false;

            foreach (IDevice device in devices)
            {
                if (device == null) { return false; }
                if (device.SWVersionInt != version)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Null elements are skipped, so a list holding only nulls gives true. Every other device
        /// must pass VersionTools.IsFirmwareVersion with the given operator and version.
        /// </summary>
        public static bool IsDeviceFirmwareVersion(ArrayList devices, string versionOperator, uint fwVersion)
        {
            if (devices == null)
            {
                return false;
            }
            if (devices.Count == 0)
            {
                return false;
            }
            foreach (IDevice device in devices)
            {
                if (device == null) continue;
                if (!VersionTools.IsFirmwareVersion(device.SWVersionInt, versionOperator, fwVersion)) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Check the device family and the version
        /// </summary>
        /// <param name="device"></param>
        /// <param name="devFam"></param>
        /// <param name="firmVersion"></param>
        /// <returns></returns>
        public static bool IsDeviceFamily(IDevice device, VersionTools.DeviceFamilyType devFam, uint firmVersion)
        {
            // Maps firmVersion to a version window and checks family and both bounds through the
            // operator overload. For example, 0x150 means at least 0x150 and below 0x200, so a
            // device at 0x180 passes and one at 0x200 does not. The short forms 0x001, 0x02,
            // 0x0025, 0x03 and 0x04 stand for 0x100, 0x200, 0x250, 0x300 and 0x400, and an
            // unlisted firmVersion gives false. For CPPxCamera and NBC the operator overload
            // ignores the version, so every window reduces to family membership.
            if (device == null) { return false; }

            switch (firmVersion)
            {
                case 0x001: // 1.0.0
                case 0x100:
                    {
                        bool bgreater = IsDeviceFamily(device, devFam, ">=", 0x100); // 1.0.0
                        bool bless = IsDeviceFamily(device, devFam, "<", 0x150); // 1.5.0
                        return (bgreater && bless);
                    }

                case 0x106: // 1.0.6
                    {
                        bool bgreater = IsDeviceFamily(device, devFam, ">=", 0x106);
                        bool bless = IsDeviceFamily(device, devFam, "<", 0x170);
                        return (bgreater && bless);
                    }

                case 0x107:
                    {
                        bool bgreater = IsDeviceFamily(device, devFam, ">=", 0x107);
                        bool bless = IsDeviceFamily(device, devFam, "<", 0x150);
                        return (bgreater && bless);
                    }

                case 0x150:
                    {
                        bool bgreater = IsDeviceFamily(device, devFam, ">=", 0x150);
                        bool bless = IsDeviceFamily(device, devFam, "<", 0x200);
                        return (bgreater && bless);
                    }

                case 0x200:
                case 0x02: // 2.0.x
                    {
                        bool bgreater = IsDeviceFamily(device, devFam, ">=", 0x200);
                        bool bless = IsDeviceFamily(device, devFam, "<", 0x210);
                        return (bgreater && bless);
                    }

                case 0x250:
                case 0x0025: // 2.1.x XFM4 -> XF4 (Phase1) 
                    {
                        // This window covers 0x210 up to but excluding 0x299, not a range starting
                        // at 0x250, and the 0x300 window below starts at 0x299.
                        bool bgreater = IsDeviceFamily(device, devFam, ">=", 0x210);
                        bool bless = IsDeviceFamily(device, devFam, "<", 0x299);
                        return (bgreater && bless);
                    }

                case 0x300:
                case 0x03: // 3.0.x VRM 300
                    {
                        bool bgreater = IsDeviceFamily(device, devFam, ">=", 0x299);
                        // The upper bound depends on IsStorageManagerFamily: 0x310 for those
                        // devices and 0x400 for all others.
                        bool bless = device.IsStorageManagerFamily ? IsDeviceFamily(device, devFam, "<", 0x310) : IsDeviceFamily(device, devFam, "<", 0x400);
                        return (bgreater && bless);
                    }

                case 0x400:
                case 0x04: // Available since 4.0.0
                    {
                        // This case and the ones after it have no upper bound, so any later
                        // version of the family passes.
                        bool bgreater = IsDeviceFamily(device, devFam, ">=", 0x400);
                        return bgreater;
                    }

                case 0x212: // Available since 2.1.2
                    {
                        bool bgreater = IsDeviceFamily(device, devFam, ">=", 0x212);
                        return bgreater;
                    }

                case 0x220: // Available since 2.2.0
                    {
                        bool bgreater = IsDeviceFamily(device, devFam, ">=", 0x220);
                    return bgreater;
                }

                case 0x310: // Available since 3.1.0
                    {
                        bool bgreater = IsDeviceFamily(device, devFam, ">=", 0x310);
                        return bgreater;
                    }
            }
            return false;
        }

        /// <summary>
        /// An exact, case-sensitive match of sType against the plain type name, the
        /// type-plus-variant form, or their OEM base forms. For non-OEM devices the OEM strings are
        /// empty.
        /// </summary>
        private static bool TypesMatch(string sType, string type, string typeAndVID, string typeOEM, string typeAndVIDOEM)
        {
            if (type == sType || typeAndVID == sType)
            {
                return true;
            }
            if (typeOEM == sType || typeAndVIDOEM == sType)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every device must fall in the window. Unlike most list checks an empty list gives true,
        /// while a null element gives false.
        /// </summary>
        public static bool IsDeviceFamily(ArrayList devices, VersionTools.DeviceFamilyType devFam, uint firmVersion)
        {
            if (devices == null)
            {
                return false;
            }
            foreach (IDevice device in devices)
            {
                if (!IsDeviceFamily(device, devFam, firmVersion))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The same all-devices rule with an explicit operator. An empty list gives true.
        /// </summary>
        public static bool IsDeviceFamily(ArrayList devices, VersionTools.DeviceFamilyType devFam, string versionOperator, uint firmVersion)
        {
            if (devices == null)
            {
                return false;
            }
            foreach (IDevice device in devices)
            {
                if (!IsDeviceFamily(device, devFam, versionOperator, firmVersion))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Family membership without a version. VIPX uses VersionTools.IsVipXFamily on the type
        /// info, VIPX_Sender accepts the VideoJet and CPP_ENC platforms, and the three VJ families
        /// compare the exact DeviceType. All accepts any device, and an unlisted family gives
        /// false.
        /// </summary>
        public static bool IsDeviceFamily(IDevice device, VersionTools.DeviceFamilyType devFam)
        {
            if (device == null)
            {
                return false;
            }
            switch (devFam)
            {
                case VersionTools.DeviceFamilyType.VIPX:
                    {
                        return VersionTools.IsVipXFamily(device.TypeInfo);
                    }
                case VersionTools.DeviceFamilyType.VIPX_Sender:
                    {
                        if (device.TypeInfo.Platform != DTPlatform.VideoJet && device.TypeInfo.Platform != DTPlatform.CPP_ENC)
                            return false;
                        return true;
                    }
                case VersionTools.DeviceFamilyType.CPPxCamera:
                    {
                        return device.TypeInfo.IsCPPxCamera;
                    }
                case VersionTools.DeviceFamilyType.NBC:
                    {
                        return device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera);
                    }
                case VersionTools.DeviceFamilyType.VRM_Proxy:
                    {
                        return device.TypeInfo.Platform == DTPlatform.VRM_Proxy;
                    }
                case VersionTools.DeviceFamilyType.VJ8000:
                    {
                        return device.Type == DeviceType.VIDEOJET_8000;
                    }
                case VersionTools.DeviceFamilyType.VJ8004:
                    {
                        return device.Type == DeviceType.VIDEOJET_8004;
                    }
                case VersionTools.DeviceFamilyType.VJ8008:
                    {
                        return device.Type == DeviceType.VIDEOJET_8008;
                    }
                case VersionTools.DeviceFamilyType.All:
                    {
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Every device must belong to devFam. An empty list gives true and a null element gives
        /// false.
        /// </summary>
        public static bool IsDeviceFamily(ArrayList devices, VersionTools.DeviceFamilyType devFam)
        {
            if (devices == null)
            {
                return false;
            }
            foreach (IDevice device in devices)
            {
                if (!IsDeviceFamily(device, devFam))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies a family gate and then compares SWVersionInt through
        /// VersionTools.IsFirmwareVersion; All and any unlisted family go straight to the version
        /// test. CPPxCamera and NBC return the family test alone, without looking at the version.
        /// </summary>
        public static bool IsDeviceFamily(IDevice device, VersionTools.DeviceFamilyType devFam, string versionOperator, uint version)
        {
            if (device == null)
            {
                return false;
            }
            switch (devFam)
            {
                case VersionTools.DeviceFamilyType.VIPX:
                    {
                        // Unlike the overload without a version, VIPX membership here comes from
                        // the VIPXFamily platform list.
                        if (!VIPXFamily.Contains(device.TypeInfo.Platform))
                        { return false; }
                        break;
                    }
                case VersionTools.DeviceFamilyType.VIPX_Sender:
                    {
                        if (device.TypeInfo.Platform != DTPlatform.VideoJet && device.TypeInfo.Platform != DTPlatform.CPP_ENC)
                        { return false; }
                        break;
                    }
                case VersionTools.DeviceFamilyType.CPPxCamera:
                    {
                        return device.TypeInfo.IsCPPxCamera;
                    }
                case VersionTools.DeviceFamilyType.NBC:
                    {
                        return device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera);
                    }
                case VersionTools.DeviceFamilyType.VRM_Proxy:
                    {
                        if (device.TypeInfo.Platform != DTPlatform.VRM_Proxy)
                        { return false; }
                        break;
                    }
                case VersionTools.DeviceFamilyType.VJ8000:
                case VersionTools.DeviceFamilyType.VJ8004:
                case VersionTools.DeviceFamilyType.VJ8008:
                    {
                        if (!IsDeviceFamily(device, devFam))
                        { return false; }
                        break;
                    }
            }
            return VersionTools.IsFirmwareVersion(device.SWVersionInt, versionOperator, version);
        }

        /// <summary>
        /// True when the list is null, or when a device before any null element has an empty
        /// HWVersion. A null element stops the loop with false, and an empty list gives false.
        /// </summary>
        public static bool IsDeviceHwVersionNull(ArrayList devices)
        {
            if (devices == null)
                return true;

            foreach (IDevice device in devices)
            {
                if (device == null) { return false; }
                if (device.HWVersion.Length == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when every device has the Encoder feature flag. A null element or an empty
        /// list gives false.
        /// </summary>
        public static bool IsEncoder(ArrayList devices)
        {
            if (devices == null || devices.Count == 0)
            {
                return false;
            }
            foreach (IDevice device in devices)
            {
                if (device == null) { return false; }
                bool bresult = device.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Encoder);

                if (!bresult)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Chceking if one or more bits are not equal.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="indexByte"> If 0 only the byte in one rcp block wich a set of bits. If -1 the highest index from the rcp block.</param>
        /// <param name="indexBit"></param>
        /// <param name="len"></param>
        /// <param name="cmd"></param>
        /// <returns>if there no checkbit state like 1|1|0 (lock|unlock|mixed) </returns>
        public static bool MultipleBits(ArrayList devices, int indexByte, int indexBit, int len, string cmd)
        {
            // Reads a bitfield len bits wide at indexByte and indexBit from descriptor nd of each
            // device's value, and reports whether any bit is mixed across the devices. Devices
            // without the value, or with fewer than len8 bytes, are left out. A cmd that does not
            // start with "rcpp:", or that fails ParseControlId, gives false.
            if (devices.Count == 0) return false;
            if (cmd.Length == 0) return false;

            if (!cmd.StartsWith("rcpp:")) {return false;}
            uint tag = 0;
            ushort nd = 0;
            if(!RcpPlusValue.ParseControlId(cmd, ref tag, ref nd)) {return false;}

            // Rounds len up to whole bytes. len 10 gives len8 1, which the check below raises to
            // 2, while len 16 stays at 2.
            int len8 = len / 8;

            if (len8 * 8 != len) { len8++; } // divide by 8 with rounding up

            // get the first bit set from the first bit state
            Utility.BitArrayComparator arr = new Utility.BitArrayComparator(len8 * 8);
            RcpPlusValue val = null;
            foreach (IDevice device in devices)
            {
                val = device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(tag));
                if (val != null)
                {
                    byte[] ba = val.GetByteArray(nd);
                    if (ba != null && ba.Length >= len8)
                    {
                        // indexByte -1 anchors the field at the end of the array, so a 6-byte
                        // array with len8 2 is read from offset 4.
                        if (indexByte == -1)
                        {
                            arr.Add(Utility.ConvertArray.GetSub(ba, ba.Length - len8, len8, indexBit, len));
                        }
                        else
                        {
                            arr.Add(Utility.ConvertArray.GetSub(ba, indexByte, len8, indexBit, len));
                        }
                    }
                }         
            }
            
            // The first bit whose GetBit result is neither 0 nor 1 makes the answer true; 0 and 1
            // are the uniform states.
            for (int j = 0; j < len; j++)
            {
                int bit = arr.GetBit(j);
                if (bit < 0 || bit > 1) 
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Wraps the single device in a list; a null device therefore gives false.
        /// </summary>
        public static bool AllDeviceTypesMatch(IDevice device, string[] devType)
        {
            return AllDeviceTypesMatch(new ArrayList() { device }, devType);
        }

        /// <summary>
        /// Keyed by the type and the low byte of the variant id, since only that byte enters the
        /// string.
        /// </summary>
        private static Dictionary<(DeviceType, uint), string> m_TypeAndVidCache = new Dictionary<(DeviceType, uint), string>();
        /// <summary>
        /// Builds the type name, "_vid" and the variant byte as two upper-case hex digits, so
        /// variant 0x0123 gives "&lt;Type&gt;_vid23". Results are cached per type and byte, so the
        /// same device pair is formatted only once.
        /// </summary>
        private static string GetTypeAndVID(IDevice device)
        {
            string typeAndVID;
            uint vid = device.GetVariantIdOrSubmodelType() & 0xFF;
            if (!m_TypeAndVidCache.TryGetValue((device.Type, vid), out typeAndVID))
            {
                string svid = vid.ToString("X2");
                typeAndVID = device.Type.ToString() + "_vid" + svid;
                m_TypeAndVidCache.Add((device.Type, vid), typeAndVID);
            }
            

            return typeAndVID;
        }

        /// <summary>
        /// Type names cached by DeviceType, used by ContainsDevice(string[]) to avoid repeated enum
        /// formatting.
        /// </summary>
        private static Dictionary<DeviceType, string> s_stringDeviceTypes = new Dictionary<DeviceType, string>();

        /// <summary>
        /// Checks if all the types of the devices meets one of the string array types.
        /// also supports oem devices
        /// </summary>
        /// <param name="device"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static bool AllDeviceTypesMatch(ArrayList devices, string[] devType)
        {
            // Every device must match one entry of devType through TypesMatch. It is tested by
            // type name and "_vid" form and, for OEM devices, also by the base type name and the
            // "_vid" form rewritten to that base. Matching is case-sensitive, unlike
            // ContainsDevice(string[]).
            if (devices.Count == 0) // no device
                return false;

            if (devType.Length == 0)  // no case
                return false;

            bool stateOK = false;
            // varibles only for AS. performance.
            string type = "";  //localTag
            string typeAndVID = "";
            string typeOEM = ""; //localTag
            string typeAndVIDOEM = "";

            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                type = device.Type.ToString();
                typeAndVID = GetTypeAndVID(device);

                // Reset for each device so that OEM strings left by an earlier device never match
                // a later non-OEM one.
                typeOEM = "";
                typeAndVIDOEM = "";
                if (DeviceTypes.IsOemDevice(device.Type))
                {
                    typeOEM = DeviceTypes.GetTypeFromOEM(device.Type).ToString();
                    // Replace the type of the oem device with the type of the NOT OEM device.  e.g Display :iNBD21 ==> DINION_IP_FIG_4XFP_U_Z22_AR
                    typeAndVIDOEM = Utility.StringTools.ReplacePrefix(GetTypeAndVID(device), typeOEM, "_vid");
                }

                stateOK = false;
                foreach (string sType in devType)
                {
                    if (TypesMatch(sType, type, typeAndVID, typeOEM, typeAndVIDOEM))
                    {
                        stateOK = true;
                        break;
                    }
                }
                if (!stateOK)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks if the type of the device meets one of the array types.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static bool AllDeviceTypesMatch(ArrayList devices, DeviceType[] devType)
        {
            // Every device must carry one of the listed types, either directly or, for OEM
            // devices, through its base type. An empty list or array gives false. For non-OEM
            // devices the OEM tag stays DeviceType.Unknown, so listing Unknown in devType matches
            // every non-OEM device.
            if (devices.Count == 0) // no device
                return false;

            if (devType.Length == 0)  // no case
                return false;

            bool stateOK = false;
            DeviceType localTag = DeviceType.Unknown;
            DeviceType localTagOEM = DeviceType.Unknown;

            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                stateOK = false;
                localTag = device.Type;
                localTagOEM = DeviceType.Unknown;
                if (DeviceTypes.IsOemDevice(device.Type))
                {
                    localTagOEM = DeviceTypes.GetTypeFromOEM(device.Type);
                }

                foreach (DeviceType type in devType)
                {
                    if (localTag == type || localTagOEM == type)
                    {
                        stateOK = true;
                        break;
                    }
                }
                if (!stateOK)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks if the type ID in the SOAP response mesh with one of the type ids from the param list.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static bool AllDeviceTypeIDsMatch(ArrayList devices, string[] typeID)
        {
            // Parses the hex strings through GetParseTypeID, so "1F0" is type ID 0x01F0, and then
            // requires every device to match one of them.
            if (typeID == null || typeID.Length == 0)
                return false;

            return AllDeviceTypeIDsMatch( devices, GetParseTypeID(typeID) );
        }

        /// <summary>
        /// Checks if the type ID in the SOAP response mesh with one of the type ids from the param list.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static bool AllDeviceTypeIDsMatch(ArrayList devices, UInt16[] typeID)
        {
            // Each device's DeviceTypeInfo ID, or for OEM devices the ID of the base type, must
            // equal one entry. A device whose type has no DeviceTypeInfo gives false.
            if (devices.Count == 0) // no device
                return false;

            if (typeID.Length == 0)  // no case
                return false;

            bool stateOK = false;

            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                stateOK = false;

                DeviceTypeInfo deviceTypeInfo = DeviceTypes.GetDeviceTypeInfoByType(device.Type);
                if (deviceTypeInfo == null)
                    return false;

                DeviceTypeInfo deviceTypeInfoOEM = null;
                if (DeviceTypes.IsOemDevice(device.Type))
                {
                    deviceTypeInfoOEM = DeviceTypes.GetDeviceTypeInfoByType(DeviceTypes.GetTypeFromOEM(device.Type));
                }

                foreach (UInt16 xTypeId in typeID)
                {
                    if (deviceTypeInfo.ID == xTypeId || (deviceTypeInfoOEM != null && deviceTypeInfoOEM.ID == xTypeId))
                    {
                        stateOK = true;
                        break;
                    }
                }
                if (!stateOK) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Checks if the device is in the given device family. Is no matter if it is OEM or not. Checks given firmware versions.
        /// </summary>
        /// <param name="device">The device to check</param>
        /// <param name="_params">parameter from the xml file</param>
        /// <returns></returns>
        public static bool AllDeviceFamilyMatch(IDevice device, params string[] _params)
        {
            // Wraps the device in a one-element list; a null device gives false.
            ArrayList devices = new ArrayList();
            devices.Add(device);
            return AllDeviceFamilyMatch(devices, _params);
        }

        /// <summary>
        /// Checks if the device is in the given device family. Is no matter if it is OEM or not. Checks given firmware versions.
        /// </summary>
        /// <param name="devices">Device list to the test</param>
        /// <param name="_params">device family parameters as string : vipx_v101 NBC vipx nbc vipx_v100 NBC_v107  </param>
        /// <returns></returns>
        public static bool AllDeviceFamilyMatch(ArrayList devices, params string[] _params)
        {
            // Each device must satisfy at least one family parameter. Parameters are lowercased
            // and parsed with ParseDevFamParam, and one that fails to parse makes the whole call
            // false. A parsed version of 0 means a family-only test. A version with an operator
            // uses the operator overload, and a bare version such as "vipx_v150" uses the window
            // overload with 0x150.
            if (devices.Count == 0) // no device
                return false;

            if (_params.Length == 0)  // no case
                return false;

            bool stateOK = false;
            // devFam is passed by ref and carried from one parameter to the next. A parameter with
            // no recognised family prefix therefore reuses the previous family, or All for the
            // first one.
            VersionTools.DeviceFamilyType devFam = VersionTools.DeviceFamilyType.All;
            string operatorVersion = "";
            uint firmwareVersion = 0;

            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                stateOK = false;

                // There is no break after a match, so every parameter is still parsed for each
                // device, and a later unparsable one still returns false.
                foreach (string p in _params)
                {
                    if (!ParseDevFamParam(p.ToLower(), ref devFam, ref operatorVersion, ref firmwareVersion))
                        return false;

                    if (firmwareVersion == 0) // only device family without version
                    {
                        if (IsDeviceFamily(device, devFam))
                        {
                            stateOK = true;
                        }
                    }
                    else // no zero version
                    {
                        if (operatorVersion.Length > 0) // device family with version string e.g. ">=" vipx >= 0x101
                        {
                            if (IsDeviceFamily(device, devFam, operatorVersion, firmwareVersion))
                            {
                                stateOK = true;
                            }
                        }
                        else // device family with version e.g. vipx 0x101
                        {
                            if (IsDeviceFamily(device, devFam, firmwareVersion))
                            {
                                stateOK = true;
                            }
                        }
                    }
                }
                
                                                 
                if (!stateOK)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// the same as AllTypesMatch but he bicom version. 
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static bool AllBicomDeviceTypesMatch(ArrayList devices, string[] devType)
        {
            // Turns each string into an int, read as hex after "0x" and as decimal otherwise, so
            // "0x04" and "5" give 4 and 5. Strings that fail or are not positive are left out.
            // Because the array is sized to devType.Length, their slots stay as zeros at the end.
            if (devices.Count == 0) // no device
                return false;

            if (devType.Length == 0)  // no case
                return false;

            int[] types = new int[devType.Length];
            int i = 0;
            foreach (string s in devType)
            {
                int type = -1;
                if (s.StartsWith("0x"))
                {
                    try
                    {
                        type = Convert.ToInt32(s.Substring(2), 16);
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        type = Convert.ToInt32(s);
                    }
                    catch { }
                }
                if (type > 0)
                {
                    types[i++] = type;
                }
            }

            return AllBicomDeviceTypesMatch(devices, types);
        }

        /// <summary>
        /// the same as AllTypesMatch but he bicom version. 
        /// DEVTYPE_RCPP             = 1, 
        /// DEVTYPE_RCPP_ENC         = 2,
        /// DEVTYPE_RCPP_GENERIC     = 3,
        /// DEVTYPE_BICOM_ENC        = 4, 
        /// DEVTYPE_BICOM_STD        = 5, 
        /// DEVTYPE_RCPP_VJD         = 6, 
        /// DEVTYPE_RCPP_DEC         = 7,
        /// DEVTYPE_RCPP_NEW         = 8,
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static bool AllBicomDeviceTypesMatch(ArrayList devices, int[] devType)
        {
            // Each device's BiComDeviceProperties type must equal one entry, and a device without
            // bicom properties gives false. Zeros padded in by the string overload are compared
            // like any other entry.
            if (devices.Count == 0) // no device
                return false;

            if (devType.Length == 0)  // no case
                return false;

            bool stateOK = false;

            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                stateOK = false;
                foreach (int type in devType)
                {
                    BiComDeviceProperties prop;
                    if (!device.Capabilities.TryGetBiCom(out prop)) { return false; }                    
                    if ((int)prop.Type == type)
                    {
                        stateOK = true;
                        break;
                    }
                }
                if (!stateOK)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each device's GetVariantIdOrSubmodelType must equal one of the parsed IDs, read as hex
        /// after "0x" and decimal otherwise. A parse error is logged and gives false. The full
        /// value is compared, not just the low byte used in the "_vid" strings.
        /// </summary>
        public static bool AllDeviceVariantIDsMatch(ArrayList devices, string[] variantID)
        {
            if (devices.Count == 0) // no device
                return false;

            if (variantID.Length == 0)  // no case
                return false;

            bool stateOK = false;

            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                stateOK = false;
                foreach (string sVariantID in variantID)
                {
                    uint localVariantID = 0;
                    try
                    {
                        if (sVariantID.StartsWith("0x"))
                        {
                            localVariantID = Convert.ToUInt32(sVariantID.Substring(2), 16);
                        }
                        else
                        {
                            localVariantID = Convert.ToUInt32(sVariantID);
                        }
                    }
                    catch
                    {
                        CmLog.Log(LoggingType.Error, "RcppUtil.AllDeviceVariantIDsMatch: Error parsing value " + sVariantID);
                        return false;
                    }
                    if (device.GetVariantIdOrSubmodelType() == localVariantID)
                    {
                        stateOK = true;
                        break;
                    }
                }
                if (!stateOK)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares XmlDeviceDetails.VariantID with the parsed IDs. A device without XML details
        /// gives false, and so does a string that fails to parse, which is also logged.
        /// </summary>
        public static bool AllDeviceSubmodelTypeIDsMatch(ArrayList devices, string[] submodelTypeID)
        {
            if (devices.Count == 0) // no device
                return false;

            if (submodelTypeID.Length == 0)  // no case
                return false;

            bool stateOK = false;

            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                stateOK = false;
                foreach (string strSubmodelType in submodelTypeID)
                {
                    int localSubmodelType = 0;
                    try
                    {
                        if (strSubmodelType.StartsWith("0x"))
                        {
                            localSubmodelType = Convert.ToInt32(strSubmodelType.Substring(2), 16);
                        }
                        else
                        {
                            localSubmodelType = Convert.ToInt32(strSubmodelType);
                        }
                    }
                    catch
                    {
                        CmLog.Log(LoggingType.Error, "RcppUtil.AllDeviceSubmodelTypeIDsMatch: Error parsing value " + strSubmodelType);
                        return false;
                    }

                    if (device.XmlDeviceDetails == null)
                    { return false; }

                    if (device.XmlDeviceDetails.VariantID == localSubmodelType)
                    {
                        stateOK = true;
                        break;
                    }
                }
                if (!stateOK)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Check if all device platforms are equal.
        /// </summary>
        /// <param name="devices"></param>
        /// <returns></returns>
        public static bool EqualDeviceFamily(ArrayList devices)
        {
            // True when every device shares the platform of the first. An empty list gives true,
            // and a null list or null element gives false.
            if (devices == null)
            {
                return false;
            }
            DTPlatform platform = DTPlatform.Unknown;
            bool first = true;
            foreach (IDevice device in devices)
            {
                if (device == null)
                {
                    return false;
                }
                if (first)
                {
                    first = false;
                    platform = device.TypeInfo.Platform;
                }
                else
                {
                    if (platform != device.TypeInfo.Platform)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True when any device's project code name is in project, compared without regard to case.
        /// Count() enumerates the sequence once, and Any then enumerates it again.
        /// </summary>
        public static bool ContainsProject(IEnumerable<IDevice> deviceList, string[] project)
        {
            if (deviceList.Count() == 0) // no device
                return false;

            if (project.Length == 0)  // no case
                return false;

            return deviceList.Any
            (d =>project.Contains(d.TypeInfo.ProjectCodeName, StringComparer.OrdinalIgnoreCase));
        }


        /// <summary>
        /// The same test with All, so every device must have a listed project code name.
        /// </summary>
        public static bool AllDeviceProjectMatch(IEnumerable<IDevice> deviceList, string[] project)
        {
            if (deviceList.Count() == 0) // no device
                return false;

            if (project.Length == 0)  // no case
                return false;

            return deviceList.All
            (d => project.Contains(d.TypeInfo.ProjectCodeName, StringComparer.OrdinalIgnoreCase));
        }


        /// <summary>
        /// Checks if one type of the device meets one of the array types.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static bool ContainsDevice(ArrayList devices, string[] devType)
        {
            // True when any device matches one entry, compared without regard to case, by its type
            // name or its "_vid" form. OEM devices are compared only by their base type name and
            // the rewritten "_vid" form. A null element reached before a match gives false.
            if (devices.Count == 0) // no device
                return false;

            if (devType.Length == 0)  // no case
                return false;
            
            // varibles only for AS. performance.
            string type = "";  //localTag
            string typeAndVID = "";

            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                if (DeviceTypes.IsOemDevice(device.Type))
                {
                    type = DeviceTypes.GetTypeFromOEM(device.Type).ToString();
                    // replace the type of the oem device with the type of the NOT OEM device.  e.g Display :iNBD21 ==> DINION_IP_FIG_4XFP_U_Z22_AR
                    typeAndVID = Utility.StringTools.ReplacePrefix(GetTypeAndVID(device), type, "_vid");
                }
                else
                {
                    if (!s_stringDeviceTypes.TryGetValue(device.Type, out type))
                    {
                        type = device.Type.ToString();
                        s_stringDeviceTypes.Add(device.Type, type);
                    }

                    typeAndVID = GetTypeAndVID(device);
                }

                foreach (string sType in devType)
                {
                    if (string.Equals(type, sType, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    if (string.Equals(typeAndVID, sType, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the tpe id of the device meets one of the array types.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static bool ContainsDeviceTypeID(ArrayList devices, string[] typeID)
        {
            // Parses the hex strings with GetParseTypeID and tests whether any device matches one
            // of them.
            if (typeID == null || typeID.Length == 0)
                return false;

            return ContainsDeviceTypeID(devices, GetParseTypeID(typeID));
        }

        /// <summary>
        /// Checks if the type of the device meets one of the array types.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static bool ContainsDeviceTypeID(ArrayList devices, UInt16[] devID)
        {
            // OEM types are mapped to their base type before the DeviceTypeInfo lookup. A null
            // element, or the first device without type info, ends the search with false, even
            // when a later device would have matched.
            if (devices.Count == 0) // no device
                return false;

            if (devID.Length == 0)  // no case
                return false;

            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                DeviceType localTag = device.Type;
                if (DeviceTypes.IsOemDevice(device.Type))
                {
                    localTag = DeviceTypes.GetTypeFromOEM(device.Type);
                }

                DeviceTypeInfo deviceInfo = DeviceTypes.GetDeviceTypeInfoByType(localTag);
                if (deviceInfo == null) { return false; }

                foreach (UInt16 xTypeId in devID)
                {
                    if (deviceInfo.ID == xTypeId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the type of the device meets the platform .
        /// </summary>
        /// <param name="device"></param>
        /// <param name="platformType"></param>
        /// <returns></returns>
        public static bool ContainsDevicePlatform(ArrayList devices, DTPlatform platformType)
        {
            // Uses DeviceTypes.GetPlatformType rather than TypeInfo.Platform. A null element
            // reached before a match gives false.
            if (devices.Count == 0) // no device
                return false;

            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                DTPlatform platform = DeviceTypes.GetPlatformType(device);

                if (platformType == platform)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the pid of the device meets one of the array pids.
        /// </summary>
        public static bool ContainsProductID(ArrayList devices, int[] pids)
        {
            // True when any device's ProductID equals one of pids. A null element reached before a
            // match gives false.
            if (devices.Count == 0) // no device
                return false;

            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                foreach (int xPid in pids)
                {
                    if (device.TypeInfo.ProductID == xPid)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// _params holds a property path and an expected string. Every device must resolve that
        /// path on its rcpp capabilities to a value whose ToString equals _params[1], and exactly
        /// two parameters are required.
        /// </summary>
        public static bool IsCapabilityFlagSet(ArrayList devices, string[] _params)
        {
            if (devices.Count == 0) // no device
                return false;

            if (_params.Length != 2)  // no case
                return false;

            // cut "rcppcap."
            string[] propertyNames = _params[0].Substring(7).Split(new char[] { '.' });
            foreach (IDevice device in devices)
            {
                string val;

                if (!ConfDeviceCapabilities(device, propertyNames, out val)) { return false; }

                if (val != _params[1]) { return false; }
            }
            return true;
        }


        /// <summary>
        /// Resolves properties on the device's rcpp capabilities through
        /// ReflectionUtils.GetPropertyValue and returns the value as a string. Missing
        /// capabilities, an empty path or a null value give false, with val left empty.
        /// </summary>
        public static bool ConfDeviceCapabilities(IDevice device, string[] properties, out string val)
        {
            val = "";
            if (properties.Length < 1) { return false; }

            ConfDeviceCapabilities capabilities;

            if (!device.Capabilities.TryGetRcpp(out capabilities)) { return false; }

            object o = ReflectionUtils.GetPropertyValue(capabilities, properties, 0);
            if (o == null) { return false; }
            val = o.ToString();

            return true;
        }

        /// <summary>
        /// Checks if the type of the device meets one of the platform type array.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static bool ContainsDevicePlatform(ArrayList devices, string platformType)
        {
            // Wraps the single platform name in an array.
            return ContainsDevicePlatform(devices, new[] { platformType });
        }

        /// <summary>
        /// True when any device's platform name matches one entry. An entry ending in "*" matches
        /// by prefix, so "CPP*" matches CPP6, CPP7 and CPP7_3; other entries must equal the name
        /// exactly and case-sensitively. Elements that are not IDevice are skipped. A lone "*"
        /// leaves an empty prefix and is compared literally.
        /// </summary>
        public static bool ContainsDevicePlatform(ArrayList devices, string[] platformType)
        {
            if (devices.Count == 0) // no device
                return false;

            if (platformType.Length == 0)  // no case
                return false;

            foreach (object device in devices)
            {
                var xDevice = device as IDevice;
                if (xDevice != null)
                {
                    foreach (string sDevType in platformType)
                    {
                        string sDevPrefix = sDevType.EndsWith("*") ? sDevType.Substring(0, sDevType.Length - 1) : string.Empty;
                        if (string.IsNullOrEmpty(sDevPrefix))
                        {
                            // The negated inequality is a plain equality test between the entry
                            // and the platform name.
                            if (!(sDevType != xDevice.TypeInfo.Platform.ToString()))
                            {
                                return true;
                            }
                        }
                        else if (xDevice.TypeInfo.Platform.ToString().StartsWith(sDevPrefix))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the type of the device meets one of the array types.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static bool ContainsDevice(ArrayList devices, params DeviceType[] devType)
        {
            // True when any device's type, mapped to its base type for OEM devices, is listed. A
            // null element reached before a match gives false.
            if (devices.Count == 0) // no device
                return false;

            if (devType.Length == 0)  // no case
                return false;

            DeviceType localTag = DeviceType.Unknown;
            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                localTag = device.Type;
                if (DeviceTypes.IsOemDevice(device.Type))
                {
                    localTag = DeviceTypes.GetTypeFromOEM(device.Type);
                }

                foreach (DeviceType type in devType)
                {
                    if (localTag == type)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the type of the device meets one of the array types.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static bool ContainsDevice(IEnumerable<IDevice> devices, DeviceType[] devType)
        {
            // Works like the ArrayList overload. Count() enumerates the sequence once before the
            // loop enumerates it again.
            if (devices.Count() == 0) // no device
                return false;

            if (devType.Length == 0)  // no case
                return false;

            DeviceType localTag = DeviceType.Unknown;
            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                localTag = device.Type;
                if (DeviceTypes.IsOemDevice(device.Type))
                {
                    localTag = DeviceTypes.GetTypeFromOEM(device.Type);
                }

                foreach (DeviceType type in devType)
                {
                    if (localTag == type)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Checks if the type of the device meets one of the array types.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="hwID"></param>
        /// <returns></returns>
        public static bool ContainsDeviceHwID(ArrayList devices, string[] hwID)
        {
            // Converts each string with GuardedConvert.ToByte and delegates. A null or empty array
            // gives false.
            if (hwID == null || hwID.Length == 0)
            {
                return false;
            }

            byte[] newHwID = new byte[hwID.Length];
            for(int i = 0; i < hwID.Length; i++)
            {
                newHwID[i] = Utility.GuardedConvert.ToByte(hwID[i]);
            }

            return ContainsDeviceHwID(devices, newHwID);
        }

        /// <summary>
        /// Checks if the hw id of the device meets one of the array types.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="devType"></param>
        /// <returns></returns>
        public static bool ContainsDeviceHwID(ArrayList devices, byte[] hwID)
        {
            // True when any device's RcppHwId equals one entry. A null element reached before a
            // match gives false.
            if (devices.Count == 0) // no device
                return false;

            if (hwID.Length == 0)  // no case
                return false;

            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                foreach (byte xDevHwID in hwID)
                {
                    if (device.TypeInfo.RcppHwId == xDevHwID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }



        /// <summary>
        /// Checks if the model names of all devices match the regular expression.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="regexPattern"></param>
        /// <returns></returns>
        public static bool DeviceModelRegexMatch(ArrayList devices, string regexPattern)
        {
            // Every device's TypeStringOEM must match. Regex.Match is unanchored, so "ABC" also
            // matches "XABCY" unless the pattern uses ^ and $. An invalid pattern makes the Regex
            // constructor throw ArgumentException.
            if (devices.Count == 0) // no device
                return false;

            if (string.IsNullOrEmpty(regexPattern)) // no model search pattern
                return false;

            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(regexPattern);
            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                System.Text.RegularExpressions.Match match = regex.Match(device.TypeStringOEM);
                if (!match.Success)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// "true" check if Fw version is 'greatr then' or equal the version parameter
        /// </summary>
        /// <param name="version">The version number</param>
        /// <param name="devices">The device list to check</param>
        /// <returns>Have all devices the version >= version</returns>
        public static bool FwVersionBE(uint version, ArrayList devices)
        {
            // Compares the lowest firmware version in the list with version, so an empty list,
            // whose minimum is 0, passes only for version 0.
            return GetMinimalFirmwareVersion(devices) >= version;
        }



        /// <summary>
        /// license parser
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="license"></param>
        /// <returns></returns>
        public static bool LicenseInstalled(ArrayList devices, string license)
        {
            // After surrounding double quotes are trimmed, the license text must appear as an
            // ordinal substring of descriptor 0 of op code 0x09E21030 on every device. One device
            // with an empty string or without the text gives false.
            if (devices.Count == 0 || string.IsNullOrEmpty(license))
            {
                return false;
            }
            license = license.Trim('"');

            //first only one rcppvalue
            RcpPlusValue rcppValue;

            //each cpp4 on AS
            foreach (IDevice device in devices)
            {
                rcppValue = device.GetDeviceValue((OpCode)0x09E21030);
                string licenseString = rcppValue.GetString(0);
                if (string.IsNullOrEmpty(licenseString)|| !licenseString.Contains(license))
                {
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Count number of Autodome between two firmware versions
        /// </summary>
        /// <param name="devices"></param> list of devices
        /// <param name="from"></param> string in the "a.b.c" format (iVM = ab c)
        /// <param name="to"></param> string in the "a.b.c" format (iVM = ab c)
        /// <returns>number of Autodome between two firmware versions</returns>
        public static int DeviceAutodomeBetweenVersionCount(ArrayList devices, string from, string to)
        {
            // Counts the devices of the DeviceType tested in the condition whose SWVersion lies
            // between from and to, both ends included, using the VideoJetFirmware comparison of
            // VersionTools. A null list gives 0.
            if (devices == null)
            {
                return 0;
            }
            int count = 0;

            foreach (IDevice device in devices)
            {
                if (device != null && device.Type == DeviceType.VIDEOJET_AUTODOME && VersionTools.Compare(VersionTools.VersionType.VideoJetFirmware, device.SWVersion, from) >= 0 && VersionTools.Compare(VersionTools.VersionType.VideoJetFirmware, device.SWVersion, to) <= 0)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Counts the devices that pass the family and version test of the operator overload. Null
        /// elements are not counted, because that overload rejects them.
        /// </summary>
        public static int DeviceFamilyCount(ArrayList devices, VersionTools.DeviceFamilyType devFam, string versionOperator, uint version)
        {
            if (devices == null)
            {
                return 0;
            }
            int count = 0;

            foreach (IDevice device in devices)
            {
                if (IsDeviceFamily(device, devFam, versionOperator, version))
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Walks the devices and lets the first one that reaches a return decide for the whole
        /// list; only firmware devices at 0x250 or later move on to the next device. An empty list
        /// gives true, as does a list made only of such firmware devices. A device with version 0
        /// answers true at once.
        /// </summary>
        public static bool SupportHTTPS(IEnumerable<IDevice> devices)
        {
            foreach (IDevice device in devices)
            {
                if (device == null)
                    return false;

                if (device.SWVersionInt == 0)
                {
                    return true; // happen while discovery progress (XML not processed yet)
                }
                if (device.DeviceClassType == DeviceClassType.DivarAN3k5k)
                {
                    // The cast relies on the DeviceClassType test just above.
                    DivarAN3k5kDevice infoDivarAN3k5k = (DivarAN3k5kDevice)device;
                    return infoDivarAN3k5k.SupportHttps();
                }
                else if (device.XmlDeviceDetails != null && device.TypeInfo.Platform != DTPlatform.Onvif)
                {
                    // Devices with XML details decide by their HTTPSPortEnabled flag, except on
                    // the Onvif platform. A non-firmware Onvif device reaches the Onvif case of
                    // the switch below.
                    return device.XmlDeviceDetails.HTTPSPortEnabled;
                }
                else if (device.TypeInfo.IsFirmware)
                {
                    if (device.SWVersionInt >= 0x250) { continue; }
                    return false;
                }
                else
                {
                    switch (device.TypeInfo.Platform)
                    {
                        case DTPlatform.VRM_Proxy:
                        case DTPlatform.VRM:
                        case DTPlatform.DEC:
                            // Reject all LDV2, STATION and LDV1 iVMS
                            // For the LDA see: uploadForm(...)
                            if (device.IsStorageManagerFamily)                 // iSCSI to VRM
                            {
                                // Storage-manager devices need at least 0x300, and all others need
                                // 0x800; below that, HTTPS is reported as unsupported.
                                if (device.SWVersionInt >= 0x300) { return true; }
                            }
                            else                                            // iSCSI to disk
                            {
                                if (device.SWVersionInt >= 0x800) { return true; }
                            }

                            return false;

                        case DTPlatform.Onvif:
                            if (device.OnvifDeviceClass != null)
                            {
                                // An Onvif device with class info needs a positive TLS value.
                                // Without class info the method returns true.
                                return device.OnvifDeviceClass.OnvifDeviceInfo.TLS > 0;
                            }
                            return true;
                    }
                    return false;
                }
            }
            return true; // found only XDs 
        }

        /// <summary>
        /// Starts from true and clears it for each disqualifying device without stopping, so a
        /// single unsupported device makes the answer false. Only a null element returns early, and
        /// an empty list gives true. For example, a DVD_LDA_XC device at 0x900 is below 0x910 and
        /// turns DHCP off.
        /// </summary>
        public static bool SupportDHCP(IEnumerable<IDevice> devices)
        {
            bool enabled = true;
            foreach (IDevice device in devices)
            {
                if (device == null)
                { return false; }
                // for VRM see also: VRM: void OSDVideoTAB::doCmdDone(AXCCmd *pCmd)
                if (device.TypeInfo.IsFirmware && device.SWVersionInt < 0x400)
                { // VRM
                    enabled = false;
                }
                else if (device.TypeInfo.Platform == DTPlatform.DEC)
                {
                    // Not supported by FW A,D,F which are: LAN interface DIVAR AN 3000, IP400
                    switch (device.Type)
                    {
                        case DeviceType.DVD_LAN1050:
                            enabled = false;
                            break;

                        // Only supported by FW C and higher which is LDA-XC
                        case DeviceType.DVD_LDA_XC:
                            if (device.SWVersionInt < 0x910)
                            {
                                enabled = false;
                                break;
                            }
                            break;
                        default:
                            // Not supported by FW A which is iVMS 
                            if (device.SWVersionInt < 0x320)
                                enabled = false;
                            break;
                    }
                } // else DEC
            }
            return enabled;
        }


        /// <summary>
        /// Parser
        /// </summary>
        /// <param name="param"></param>
        /// <param name="type"></param>
        /// <param name="versionOperator"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool ParseDevFamParam(string param, ref VersionTools.DeviceFamilyType type, ref string versionOperator, ref uint version)
        {
            // Splits a lowercased family parameter into family, operator and hex version. "vipx"
            // alone gives VIPX with version 0, and "vipx_v150" gives version 0x150. For
            // "vipx_>=_v150" the text between the character after the prefix and "_v", here ">=",
            // is passed through StringTools.ConvertFromXML. Returns false only for an empty
            // parameter or when ConvertFromXML throws.
            if (param.Length == 0)
            {
                return false;
            }
            // "vipx_sender" is excluded here so that the next test can claim it. The other
            // prefixes form an else-if chain, and an unknown prefix leaves type as it was passed
            // in.
            if (param.StartsWith("vipx") && !param.StartsWith("vipx_sender"))
            {
                type = VersionTools.DeviceFamilyType.VIPX; param = param.Remove(0, 4);
            }
            if(param.StartsWith("vipx_sender"))
            {
                type = VersionTools.DeviceFamilyType.VIPX_Sender; param = param.Remove(0, 11);
            }
            else if (param.StartsWith("nbc")) 
            {
                type = VersionTools.DeviceFamilyType.NBC; param = param.Remove(0, 3);
            }
            else if (param.StartsWith("vrm_proxy")) 
            {
                type = VersionTools.DeviceFamilyType.VRM_Proxy; param = param.Remove(0, 9);
            }
            else if (param.StartsWith("vj8000")) 
            {
                type = VersionTools.DeviceFamilyType.VJ8000; param = param.Remove(0, 6);
            }
            else if (param.StartsWith("vj8004")) 
            {
                type = VersionTools.DeviceFamilyType.VJ8004; param = param.Remove(0, 6);
            }
            else if (param.StartsWith("vj8008")) 
            {
                type = VersionTools.DeviceFamilyType.VJ8008; param = param.Remove(0, 6);
            }
            else if (param.StartsWith("all")) 
            {
                type = VersionTools.DeviceFamilyType.All; param = param.Remove(0, 3);
            }


            if (param.Length == 0)
            {
                versionOperator = "";
                version = 0;
                return true;
            }

            // "_v" at index 0 means a version with no operator. When "_v" comes later, the
            // operator runs from index 1 up to it, so the character right after the family name is
            // skipped.
            int bpos = param.IndexOf("_v");
            versionOperator = "";
            version = 0;
            if (bpos > 0)
            {
                try
                {
                    versionOperator = Utility.StringTools.ConvertFromXML(param.Substring(1, bpos - 1));
                }
                catch { return false; }
            }
            if (bpos >= 0)
            {

                try
                {
                    // The version is read as hex, so "_v150" gives 0x150. Text that is not hex
                    // leaves version at 0, which AllDeviceFamilyMatch treats as a family-only
                    // test.
                    version = System.Convert.ToUInt32(param.Substring(bpos + 2), 16);
                }
                catch { version = 0; }
            }
            return true;
        }
    }
}
