using System;
using System.Linq;
using System.Text.RegularExpressions;
using Britetec.VidosLite.ConfigManager.Collections;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    /// <summary>
    /// What a BiCom frontend (dome or camera head behind an RCP+ device) reports about itself: its
    /// type, versions, illuminator and subcomponents. The feature questions are answered from the
    /// type: its name tells the series (200 basic, 300 standard, 500 unity), the lens (18x, 26x,
    /// 36x, f fixed), colour or day/night (c, dn), the video standard (PAL, NTSC, P) and IVA.
    /// </summary>
    public class BiComDeviceProperties
    {
        private readonly DeviceType m_deviceType;

        public BiComDeviceProperties(DeviceType deviceType)
        {
            m_deviceType = deviceType;
            Type = BiComDeviceType.Unknown;
            IntType = (int)BiComDeviceType.Unknown;
            SubcomponentCollection = new BiComSubcomponentCollection();
        }

        public BiComDeviceType Type { get; private set; }
        /// <summary>The type number as the frontend sent it.</summary>
        public int IntType { get; private set; }
        public string TypeStringAsciiHex { get { return IntType.ToString("X4"); } }
        public ushort SwVersion { get; set; }
        public ushort HwVersion { get; set; }
        public IlluminatorSetupEn IlluminatorSetup { get; set; }
        public BiComSubcomponentCollection SubcomponentCollection { get; set; }

        public void SetType(ushort type)
        {
            IntType = type;
            Type = (BiComDeviceType)type;
        }

        /// <summary>
        /// Four version bytes, most significant first, as two digits each in the given base (10 or
        /// 16): 0x01020304 gives "01.02.03.04".
        /// </summary>
        public static string GetVersionString(int version, int numberBase)
        {
            string format = numberBase == 16 ? "X2" : "D2";
            return string.Join(".", new[] { 24, 16, 8, 0 }.Select(shift => ((version >> shift) & 0xFF).ToString(format)));
        }

        public static string GetDeviceTypeString(BiComDeviceType type)
        {
            return Enum.IsDefined(typeof(BiComDeviceType), type) ? type.ToString().Replace('_', ' ') : string.Format("0x{0:X4}", (int)type);
        }

        public string GetDeviceTypeString()
        {
            return GetDeviceTypeString(Type);
        }

        private string Name
        {
            get { return Enum.IsDefined(typeof(BiComDeviceType), Type) ? Type.ToString() + "_" : string.Empty; }
        }

        private bool NameHas(string part)
        {
            return Name.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public bool IsBasic() { return NameHas("_200_"); }
        public bool IsStandard() { return NameHas("_300_"); }
        public bool IsUnity() { return NameHas("_500_"); }
        public bool IsUnityHead() { return IsUnity() && NameHas("_hr_"); }
        public bool Is18xColor() { return NameHas("_18x_c_"); }
        public bool Is36XHead() { return NameHas("_36x_"); }
        public bool IsDayNight() { return NameHas("_dn_") || NameHas("_DN_"); }
        public bool IsPAL() { return Regex.IsMatch(Name, "_(PAL|[0-9]*P)_"); }
        public bool IsNTSC() { return NameHas("_NTSC_"); }
        public bool IsPTZAvailable() { return NameHas("AutoDome") && !NameHas("_f_") && !NameHas("_Fixed_"); }
        public bool IsIOAvailable() { return IsStandard() || IsUnity(); }
        public bool IsVCAAvailable() { return IsUnity() || NameHas("_IVA_"); }

        /// <summary>Scenes (pre-positions) the dome keeps: 99 from the standard series on, 64 below, none without PTZ.</summary>
        public int GetG4ADMaxScenes()
        {
            if (!IsPTZAvailable())
            {
                return 0;
            }
            return IsBasic() ? 64 : 99;
        }

        public override int GetHashCode()
        {
            return IntType ^ (SwVersion << 16) ^ HwVersion ^ ((int)IlluminatorSetup << 8) ^ (int)m_deviceType;
        }
    }
}
