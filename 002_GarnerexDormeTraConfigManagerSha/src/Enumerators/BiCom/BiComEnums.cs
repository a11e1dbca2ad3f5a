/*
 * Defines three enumerations of numeric codes: data type codes 0x01 to 0x0B, each with aliases
 * under other names; device type ids; and device family codes. For several 16-bit device ids the
 * high byte equals a family code, e.g. 0x0351 >> 8 = 0x03 (VG4AutoDome) and 0x0418 >> 8 = 0x04
 * (DinionIP). 32-bit ids such as 0x2C0C1213 do not follow that pattern.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom
{
    /// <summary>
    /// Aliases share an underlying value, so ToString or Enum.GetName on an Int32 value may return
    /// any of sl, sInt32, slong32 or IntConst. For the same reason, a switch cannot list two
    /// aliases of one value as separate cases.
    /// </summary>
    public enum BiComDataType
    {
        Unknown = 0x00,
        us = 0x01,
        ss = 0x02,
        uc = 0x03,
        s = 0x04,
        ul = 0x05,
        sl = 0x06,
        a = 0x07,
        @as = 0x08,
        al = 0x09,
        auto = 0x0A,
        StringArray = 0x0B,

        // The same types under the names the callers use
        UInt16 = us,
        ushort16 = us,
        UShortConst = us,
        sInt16 = ss,
        Int16 = ss,
        sshort16 = ss,
        ShortConst = ss,
        UInt8 = uc,
        uchar = uc,
        String = s,
        cstring = s,
        StringValue = s,
        UInt32 = ul,
        ulong32 = ul,
        UIntConst = ul,
        sInt32 = sl,
        Int32 = sl,
        slong32 = sl,
        IntConst = sl,
        Array = a,
        vectoroct = a,
        OctetValue = a,
        ByteRaw = a,
        ArrayShort = @as,
        vectorshort = @as,
        UInt16Array = @as,
        NumberArray = @as,
        ArrayLong = al,
        vectorlong = al,
        UInt32Array = al
    }

    public enum BiComDeviceType
    {
        //VG4

        VG4AutoDome = 0x0300,
        /// <summary>
        /// Within the VG4 block the third hex digit follows the series in the names (0x35x, 0x33x,
        /// 0x32x), and the last digit marks the same variant in each series, e.g. 0x0351, 0x0331
        /// and 0x0321 all end in _s_26x_dn.
        /// </summary>
        VG4AutoDome_500_s_26x_dn = 0x0351,
        VG4AutoDome_500_s_18x_dn = 0x0352,
        VG4AutoDome_500_s_18x_c = 0x0353,
        VG4AutoDome_500_s_f_dn = 0x0354,
        VG4AutoDome_500_s_f_c = 0x0355,
        VG4AutoDome_500_s_36x_dn_hr = 0x0356,
        VG4AutoDome_500_s_26x_dn_hr = 0x0357,
        VG4AutoDome_500_s_18x_dn_hr = 0x0358,

        VG4AutoDome_300_s_26x_dn = 0x0331,
        VG4AutoDome_300_s_18x_dn = 0x0332,
        VG4AutoDome_300_s_18x_c = 0x0333,
        VG4AutoDome_300_s_f_dn = 0x0334,
        VG4AutoDome_300_s_f_c = 0x0335,
        VG4AutoDome_300_s_36x_dn_hr = 0x0336,
        VG4AutoDome_300_s_26x_dn_hr = 0x0337,
        VG4AutoDome_300_s_18x_dn_hr = 0x0338,

        VG4AutoDome_200_s_26x_dn = 0x0321,
        VG4AutoDome_200_s_18x_dn = 0x0322,
        VG4AutoDome_200_s_18x_c = 0x0323,
        VG4AutoDome_200_s_f_dn = 0x0324,
        VG4AutoDome_200_s_f_c = 0x0325,
        VG4AutoDome_200_s_36x_dn_hr = 0x0326,
        VG4AutoDome_200_s_26x_dn_hr = 0x0327,
        VG4AutoDome_200_s_18x_dn_hr = 0x0328,

        // VG4 Generic
        VG4AutoDome_0x051C = 0x051C,
        /// <summary>
        /// These generic ids, like 0x051C, have a high byte of 0x05, the VG4AutoDomeDI family code.
        /// </summary>
        VG4AutoDome_0x051D = 0x051D,
        VG4AutoDome_0x051E = 0x051E,
        VG4AutoDome_0x051F = 0x051F,

        // regular Autodome
        Auto_Dome_800_HD = 0x1610,
        // Autodome 7000
        AUTODOME_7000_IP = 0x1616,
        AUTODOME_7000_HD = 0x1615,

        // Dinions
        DinionIP_NWC_0495_20P = 0x0418,
        DinionIP_NWC_0495_10P = 0x0419,
        DinionIP_NWC_0455_20P = 0x041A,
        DinionIP_NWC_0455_10P = 0x041B,
        /// <summary>
        /// In these 32-bit pairs the IVA variant is its base id plus 0x01000000, e.g. 0x2D0C1213
        /// against 0x2C0C1213; the 32-bit FlexiDome pairs below follow the same step.
        /// </summary>
        Dinion_NBC_455_P = 0x2C0C1213,
        Dinion_NBC_455_P_IVA = 0x2D0C1213,
        Dinion_NBN_498_P = 0x2C0C1011,
        Dinion_NBN_498_P_IVA = 0x2D0C1011,
        Dinion_NBN_921_P = 0x0C14,
        Dinion_HD_1080p_HDR = 0x1013,
        Dinion_HD_1080p = 0x100F,
        Dinion_HD_720p = 0x110F,
        Dinion_NER_L2 = 0x0C11,

        DINION_imager_9000_HD = 0x120F,
        DINION_5000_HD = 0x0F13,
        DINION_5000_MP = 0x0F14,
        DINION_4000_HD = 0x0F15,

        //FlexiDome
        FlexiDome_IP_NTSC = 0x0714,
        FlexiDome_IP_PAL = 0x0715,
        FlexiDome_DN_IP_NTSC = 0x071A,
        FlexiDome_DN_IP_PAL = 0x071B,
        FlexiDome_NDC_455_P = 0x2A0B1213,
        FlexiDome_NDC_455_P_IVA = 0x2B0B1213,
        FlexiDome_NDN_498_P = 0x2A0B1011,
        FlexiDome_NDN_498_P_IVA = 0x2B0B1011,
        FlexiDome_NDN_921_P = 0x0B14,
        FlexiDome_HD_1080p_HDR_RD = 0x1112,
        FlexiDome_HD_1080p_HDR_VR = 0x1212,
        FlexiDome_HD_1080p_VR = 0x140E,
        FlexiDome_HD_1080p_RD = 0x100E,
        FlexiDome_HD_720p_RD = 0x150E,
        FlexiDome_HD_720p_VR = 0x160E,

        //AutoDomeEasyIP2
        AutoDomeEasyIP2 = 0x0D15,
        AutoDome_Jr_800_HD = 0x0D16,
        AutoDome_Jr_800_HD_Fixed = 0x0D17,

        //D6115x
        NEI_30_IR_Imager = 0x0C10,

        // Exisiting cameras
        NDC_265_P = 0x1014,
        NDC_274_P = 0x120E,
        NDC_284_P = 0x130E,
        NBC_265 = 0x1015,
        NTC_265_PI = 0x1214,
        MIC_550 = 0x1111,
        MIC_612 = 0x1711,
        MIC_7130 = 0x1F10,
        MIC_7230 = 0x1F11,
        VOT_320V = 0x1016,
        NDN_822 = 0x110E,
        NDN_265_PIO = 0x1114,

        IP_micro_2000 = 0x1215,
        IP_micro_2000_HD = 0x1115,
        IP_bullet_4000_HD = 0x1424,
        IP_bullet_5000_HD = 0x1914,
        FLEXIDOME_micro_2000_IP = 0x1D14,
        FLEXIDOME_micro_2000_HD = 0x1C14,
        FLEXIDOME_micro_5000_HD = 0x1A14,
        FLEXIDOME_micro_5000_MP = 0x1B14,

        FLEXIDOME_IP_indoor_4000_HD = 0x1420,
        FLEXIDOME_IP_indoor_4000_IR = 0x1421,
        FLEXIDOME_IP_outdoor_4000_HD = 0x1422,
        FLEXIDOME_IP_outdoor_4000_IR = 0x1423,
        FLEXIDOME_outdoor_5000_HD = 0x1614,
        FLEXIDOME_outdoor_5000_MP = 0x1814,
        FLEXIDOME_outdoor_5000_IR = 0x1714,
        FLEXIDOME_indoor_5000_MP = 0x1514,
        FLEXIDOME_indoor_5000_HD = 0x1314,
        FLEXIDOME_indoor_5000_IR = 0x1414,

        // FLEXIDOME corner 9000
        FLEXIDOME_corner_9000_MP = 0x170E,

        // unknown device type
        Unknown = 0xFF,
        /// <summary>
        /// Undefined is 0, the value a default-initialised field of this enum holds. Unknown, 0xFF,
        /// equals BiComDeviceTypeFamily.Unknown, and ND is another name for it.
        /// </summary>
        Undefined = 0x00,
        ND = Unknown,

        // The first and last id of the VG4 AutoDome family (0x03xx to 0x05xx)
        AutoDomeGen4 = VG4AutoDome,
        /// <summary>
        /// Upper bound of the VG4 span, while AutoDomeGen4 is another name for VG4AutoDome
        /// (0x0300). The span 0x0300 to 0x05FF also contains the 0x04xx DinionIP ids such as
        /// 0x0418, so a test between these two values includes them.
        /// </summary>
        AutoDome7000Gen4 = 0x05FF,

        // Types the callers tell apart whose ids are not known: free ids
        AR633DM3 = 0x7F01,
        /// <summary>
        /// These ids run from 0x7F01 upward one at a time. A new one needs a value no other member
        /// uses, or it becomes an alias and ToString may report either name.
        /// </summary>
        AR633DM3_5 = 0x7F02,
        AR633DM4 = 0x7F03,
        AR633DM4_5 = 0x7F04,
        ARHD3400DM2 = 0x7F05,
        ARHD3400DM2_5 = 0x7F06,
        ARHD3400DM3 = 0x7F07,
        ARHD3400DM3_5 = 0x7F08,
        FLEXIDOMEHDDM2 = 0x7F09,
        FLEXIDOMEHDDM2_5 = 0x7F0A,
        FLEXIDOMEHDDM3 = 0x7F0B,
        FLEXIDOMEHDDM3_5 = 0x7F0C,
        BIC_DEVICE_ALARM_TRACE_VIP_10 = 0x7F0D,
        BIC_DEVICE_CLASS_6_VIP_10 = 0x7F0E,
        BIC_DEVICE_CLASS_8_VIP_10 = 0x7F0F,
        BIC_DEVICE_MEDIA_PORTAL_VIP_10 = 0x7F10,
        LantronixXPort = 0x7F11,
        LantroniDevicePort = 0x7F12,
    }

    /// <summary>
    /// Family codes, comparable with the high byte of 16-bit device ids, such as 0x0715 &gt;&gt; 8
    /// = 0x07 for FlexiDome.
    /// </summary>
    public enum BiComDeviceTypeFamily
    {
        VG4AutoDome = 0x03,
        VG4AutoDomeDI = 0x05,
        DinionIP = 0x04,
        FlexiDome = 0x07,
        FlexiDome_NDx = 0x0B,
        AutoDomeEasyIP2 = 0x0D,
        Unknown = 0xFF,
    }
}
