namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices
{
    /// <summary>
    /// Enumerator representing a list with the supported device types.
    /// </summary>
    public enum DeviceType : uint
    {
        // Starting value
        Unknown = 0x00000000,
        /// <summary>
        /// The top byte groups the identifiers: 0x01 and 0x02 for encoders and cameras, 0x03 for
        /// storage, 0x0F for recorders, 0x05 for external devices. Several models share the low
        /// bytes and differ only in the top byte, such as Dinion_HD_1080p_HDR 0x0200004F and
        /// RTCAM_7000D 0x1200004F, so compare the full value.
        /// </summary>
        Unknown_RCPP = 0x04000000,
        /// <summary>
        /// Base value above which identifiers carry a product and vendor number, as in
        /// AVIOTEC_8000i_IR 0x06005D16.
        /// </summary>
        PidVidBase = 0x06000000,

        // VideoJet IDs
        C100_VIP100 = 0x01000070,
        VideoJet_H323 = 0x01000010,
        VideoJet_10S = 0x010000B0,
        VideoJet_10E = 0x010000B1,
        VideoJet_100S = 0x010000A0,
        VideoJet_100E = 0x010000A1,
        VideoJet_400 = 0x01000060,
        VideoJet_1000 = 0x01000090,
        VideoJet_8000 = 0x01000020,
        VideoJet_8004 = 0x010000D0,
        VideoJet_8008 = 0x010000C0,

        // VIP devices
        VIP_10S = 0x01000030,
        VIP_10E = 0x01000031,
        VIP_110S = 0x01000080,
        VIP_110E = 0x01000081,
        VIP_1000S = 0x01000040,
        VIP_1000E = 0x01000041,
        VIDOS_NVR = 0x01000001,

        // VideoJet Devices
        VideoJet_X10 = 0x02000005,
        VideoJet_X10_ECO = 0x02000009,
        VideoJet_X20 = 0x02000006,
        VideoJet_X20_VCA = 0x02000017,
        VideoJet_X20_ECO = 0x0200000A,
        VideoJet_X20_ECO_VCA = 0x0200001C,
        VideoJet_X40 = 0x02000007,
        VideoJet_X40_ECO = 0x02000008,

        VIDEOJET_multi_7000 = 0x0200006F,
        VIDEOJET_multi_4000 = 0x02000155,

        // VideoJet Devices (Continued..)
        VideoJet_Generic = 0x02000000,

        // VideoJet Video Streaming Gateway (VSG) DEVICES
        VJT_X20XF_E = 0x02000026,
        VJT_X40XF_E = 0x02000027,


        // VIP Devices
        VIP_X1 = 0x02000001,
        VIP_X2 = 0x02000002,
        VIP_XD = 0x02000003,
        VIP_X1_XF = 0x0200001E,
        VIP_X1_XF_E = 0x02000025,
        VIP_X1_XF_W = 0x02000028,

        VIP_X1600_M4 = 0x0200000F,
        VIP_X1600_M2 = 0x0200001B,
        VIP_X1600_XFM4 = 0x02000015,
        VIP_X16_XF_E = 0x02000055,
        VIP_X1600_M4D = 0x02000013,

        // Dinion ID
        Dinion_IP = 0x0200000D,
        Dinion_NBx_4xx_P = 0x0200002C,
        Dinion_NBx_4xx_P_IVA = 0x0200002D,
        Dinion_NBN_921_P = 0x02000039,
        Dinion_HD_1080p_HDR = 0x0200004F,
        RTCAM_7000D = 0x1200004F,
        Dinion_HD_720p = 0x02000056,
        RTCAM_7000S = 0x12000056,
        Dinion_HD_1080p = 0x02000047,
        Dinion_NER_L2 = 0x0200004B,
        DINION_imager_9000_HD = 0x02000069,
        DINION_starlight_8000_5MP = 0x02000071,
        RTCAM_8000 = 0x12000071,
        DINION_5000_HD = 0x0200006D,
        DINION_5000_MP = 0x02000078,
        DINION_4000_HD = 0x0200006E,
        DINION_IP_ultra_8000_MP = 0x02000074,
        DINION_IP_ultra_8000_MP_8C = 0x0200008C,
        DINION_IP_starlight_7000_HD = 0x02000091,
        DINION_IP_starlight_6000_HD = 0x02000191,
        RTCAM_7000B = 0x12000091,
        VideoBasedFireDetection = 0x02000095,
        AVIOTEC_8000i_IR = 0x06005D16,
        FireEye = 0x12000095,
        DINION_IP_thermal_8000 = 0x02000197,
        DINION_IP_thermal_9000_RM = 0x02000297,

        // FlexiDome ID
        FlexiDome_IP = 0x02000011,
        FlexiDome_NDx_4xx_P = 0x0200002A,
        FlexiDome_NDx_4xx_P_IVA = 0x0200002B,
        FlexiDome_NDN_921_P = 0x0200003B,
        FlexiDome_HD_1080p_HDR_RD = 0x02000050,
        FlexiDome_HD_1080p_HDR_VR = 0x02000059,
        RTCAM_7000D_dome = 0x12000059,
        FlexiDome_HD_1080p_VR = 0x02000058,
        FlexiDome_HD_720p_RD = 0x02000057,
        FlexiDome_HD_720p_VR = 0x0200005A,
        RTCAM_7000S_dome = 0x1200005A,
        FlexiDome_HD_1080p_RD = 0x02000048,

        // FLEXIDOME ID
        FLEXIDOME_IP_outdoor_5000_IR = 0x0200007F,
        FLEXIDOME_IP_indoor_5000_IR = 0x0200007E,
        FLEXIDOME_IP_panoramic_7000_MP_180 = 0x02000085,
        FLEXIDOME_IP_panoramic_7000_MP_180_DEWARP = 0x02000185,
        FLEXIDOME_IP_panoramic_7000_MP_360 = 0x02000086,
        FLEXIDOME_IP_panoramic_7000_MP_360_DEWARP = 0x02000186,
        FLEXIDOME_IP_panoramic_7000_MP_COV_180 = 0x02000083,
        FLEXIDOME_IP_panoramic_6000_IC_180 = 0x02000183,
        FLEXIDOME_IP_panoramic_7000_MP_COV_360 = 0x02000084,
        FLEXIDOME_IP_panoramic_6000_IC_360 = 0x02000184,
        FLEXIDOME_IP_panoramic_6000_MP_180 = 0x02000285,
        FLEXIDOME_IP_panoramic_6000_MP_180_DEWARP = 0x02000385,
        FLEXIDOME_IP_panoramic_6000_MP_360 = 0x02000286,
        FLEXIDOME_IP_panoramic_6000_MP_360_DEWARP = 0x02000386,
        FLEXIDOME_IP_panoramic_6000_MP_outdoor_180 = 0x02000485,
        FLEXIDOME_IP_panoramic_6000_MP_outdoor_180_DEWARP = 0x02000585,
        FLEXIDOME_IP_panoramic_6000_MP_outdoor_360 = 0x02000486,
        FLEXIDOME_IP_panoramic_6000_MP_outdoor_360_DEWARP = 0x02000586,
        FLEXIDOME_IP_panoramic_7000_MP_outdoor_180 = 0x02000685,
        FLEXIDOME_IP_panoramic_7000_MP_outdoor_180_DEWARP = 0x02000785,
        FLEXIDOME_IP_panoramic_7000_MP_outdoor_360 = 0x02000686,
        FLEXIDOME_IP_panoramic_7000_MP_outdoor_360_DEWARP = 0x02000786,
        /// <summary>
        /// Values with top byte 0x12 reuse the low bytes of a base model, such as 0x12000286 beside
        /// 0x02000286; they must stay distinct in any lookup keyed on this enum.
        /// </summary>
        SONY_SNC_HMX70 = 0x12000286,
        SONY_SNC_HMX72 = 0x12000386,
        SONY_SNC_EMX30 = 0x12000596,
        SONY_SNC_EMX30R = 0x12000696,
        SONY_SNC_EMX32R = 0x12000796,
        SONY_SNC_EMX50 = 0x12000896,
        SONY_SNC_EMX50R = 0x12000996,
        SONY_SNC_EMX52R = 0x12000A96,
        RTCAM_7000_panoramic = 0x12000086,
        RTCAM_7000_panoramic_DEWARP = 0x12000186,
        FLEXIDOME_IP_panoramic_5000_MP = 0x0200008B,
        FLEXIDOME_IP_panoramic_3000 = 0x0200018B,
        FLEXIDOME_IP_panoramic_5000_MP_VANDAL = 0x0200008D,
        FLEXIDOME_IP_panoramic_3000_VANDAL = 0x0200018D,
        FLEXIDOME_IP_panoramic_5000_MP_MSI = 0x0200008E,
        FLEXIDOME_IP_starlight_7000_VR = 0x02000094,
        FLEXIDOME_IP_starlight_6000_VR = 0x02000194,
        RTCAM_7000D_V2 = 0x12000094,
        FLEXIDOME_IP_starlight_8000i = 0x0200009E,
        FLEXIDOME_IP_starlight_8000i_A13 = 0x020000B4,
        FLEXIDOME_IP_ultra_8000i = 0x0200009F,
        FLEXIDOME_IP_indoor_8000i = 0x020000B6,

        // AUTODOME DEVICE IDs
        Gen4_Auto_Dome = 0x0200000E,
        VG4_AutoDome = 0x0200002E,
        Auto_Dome_Easy_IP = 0x02000016,
        Auto_Dome_Easy_IP_2 = 0x02000023,
        Auto_Dome_Easy_IP_2_E = 0x02000024,
        Auto_Dome_Jr_800_HD = 0x02000041,
        Auto_Dome_Jr_800_HD_Fixed = 0x02000042,
        Auto_Dome_700 = 0x02000029,
        Auto_Dome_800_HD = 0x02000045,
        VG5_836 = 0x0200004A,
        AUTODOME_7000_IP = 0x02000052,
        AUTODOME_7000_HD = 0x0200004D,
        RTCAM_7000D_PTZ = 0x1200004D,
        RTCAM_7000S_PTZ = 0x1200074D,
        AUTODOME_IP_starlight_7000_HD = 0x0200014D,
        AUTODOME_IP_starlight_7000i = 0x0200009D,
        AUTODOME_IP_starlight_7000i_kk3 = 0x020000AA,
        AUTODOME_IP_dynamic_7000_HD = 0x0200024D,
        AUTODOME_IP_4000_HD = 0x02000080,
        AUTODOME_IP_5000_HD = 0x02000088,
        AUTODOME_IP_5000_IR = 0x02000089,
        AUTODOME_IP_4000i = 0x02000099,
        AUTODOME_IP_5000i = 0x0200009A,
        AUTODOME_IP_starlight_5000i = 0x0200019A,
        AUTODOME_IP_starlight_5000i_o = 0x020000B7,
        AUTODOME_IP_starlight_5000i_IR_o = 0x020000B8,
        AUTODOME_IP_starlight_5100i = 0x020000AE,
        AUTODOME_IP_starlight_5100i_o = 0x020000B9,
        AUTODOME_IP_5000i_IR = 0x0200009B,
        AUTODOME_IP_starlight_5000i_IR = 0x0200019B,
        AUTODOME_IP_starlight_5100i_IR = 0x020000AF,
        AUTODOME_IP_starlight_5100i_IR_o = 0x020000BA,

        VJT_XTC_XF = 0x0200004E,
        VIP_XTC_XF_USB = 0x02000053,

        // MIC IDs
        VIP_X2E = 0x02000010,
        IP200B = 0x02000019,
        NBC_225_P = 0x0200001A,
        NBC_255_P = 0x02000020,
        NBC_255_W = 0x02000021,
        NBC_265_P = 0x0200003E,
        NBC_265_W = 0x0200003C,
        NDC_225_P = 0x0200002F,
        NDC_255_P = 0x02000030,
        NDC_265_P = 0x0200003D,
        NDC_225_PI = 0x0200003F,
        NDC_274_P = 0x02000035,
        NDC_284_P = 0x02000036,
        NDN_822 = 0x0200D03A,
        NDN_265_PIO = 0x02000038,
        NTC_255_PI = 0x02000040,
        NTC_265_PI = 0x02000037,
        VOT_320V = 0x02000032,
        NEI_30_IR_Imager = 0x02000043,
        NEN_65_Ex_Protected = 0x02000046,
        MIC_VIP = 0x0200004C,
        MIC_IP_starlight_7000_HD = 0x02000172,
        MIC_IP_starlight_7000_XT = 0x02000272,
        MIC_IP_dynamic_7000_HD = 0x02000372,
        MIC_IP_dynamic_7000_XT = 0x02000472,
        MIC_IP_fusion_9000i = 0x020000A3,
        MIC_IP_starlight_7000i = 0x0200009C,
        MIC_IP_ultra_7100i = 0x020001A9,
        MIC_IP_starlight_7100i = 0x020002A9,
        RTCAM_7000S_Special_PTZ = 0x12000172,
        RTCAM_7000D_Special_PTZ = 0x12000372,

        // EXTEGRA IP ID
        EXTEGRA_IP_starlight_9000_FX = 0x02000173,
        EXTEGRA_IP_dynamic_9000_FX = 0x02000273,

        // Camera IDs
        TINYON_IP_2000 = 0x0200005F,
        TINYON_IP_2000_HD = 0x02000060,
        TINYON_IP_2000_WI = 0x02000061,
        TINYON_IP_2000_PIR = 0x02000075,
        IP_bullet_4000_HD = 0x0200007D,
        IP_bullet_5000_HD = 0x02000066,
        RTCAM_5000_bullet = 0x12000066,
        DINION_IP_bullet_4000_HD = 0x02000081,
        RTCAM_5000_bullet_2 = 0x12000081,
        DINION_IP_bullet_5000_HD = 0x02000181,
        DINION_IP_3000_XT = 0x02000281,
        DINION_IP_3000_XT_S3L = 0x020000AD,
        DINION_IP_4000i_IR = 0x020000A0,
        DINION_IP_5000i_IR = 0x020000A1,
        DINION_IP_starlight_6000i_IR = 0x020000A2,
        FLEXIDOME_micro_2000_IP = 0x0200005B,
        FLEXIDOME_micro_2000_HD = 0x0200005C,
        FLEXIDOME_micro_5000_HD = 0x0200005D,
        FLEXIDOME_IP_micro_2000 = 0x0200015D,
        FLEXIDOME_micro_5000_MP = 0x0200005E,
        FLEXIDOME_IP_micro_2000_MP = 0x0200015E,
        FLEXIDOME_IP_indoor_4000_HD = 0x02000079,
        RTCAM_4000_dome = 0x12000079,
        FLEXIDOME_IP_indoor_4000_IR = 0x0200007A,
        FLEXIDOME_IP_outdoor_4000_HD = 0x0200007B,
        FLEXIDOME_IP_outdoor_3000 = 0x0200017B,
        FLEXIDOME_IP_outdoor_4000_IR = 0x0200007C,
        FLEXIDOME_IP_outdoor_3000_IR = 0x0200017C,
        FLEXIDOME_outdoor_5000_HD = 0x02000064,
        FLEXIDOME_outdoor_5000_IR = 0x02000065,
        RTCAM_5000_dome = 0x12000065,
        FLEXIDOME_outdoor_5000_MP = 0x02000068,
        FLEXIDOME_indoor_5000_HD = 0x02000062,
        FLEXIDOME_IP_indoor_3000 = 0x02000162,
        FLEXIDOME_indoor_5000_IR = 0x02000063,
        FLEXIDOME_IP_indoor_3000_IR = 0x02000163,
        FLEXIDOME_indoor_5000_MP = 0x02000067,
        FLEXIDOME_corner_9000_MP = 0x0200006A,
        FLEXIDOME_IP_4000i = 0x02000196,
        FLEXIDOME_IP_4000i_IR = 0x02000296,
        FLEXIDOME_IP_5000i = 0x02000396,
        FLEXIDOME_IP_5000i_IR = 0x02000496,
        FLEXIDOME_IP_5000i_IR_5MP = 0x02000796,
        FLEXIDOME_IP_starlight_5000i = 0x02000596,
        FLEXIDOME_IP_starlight_5000i_IR = 0x02000696,
        FLEXIDOME_IP_micro_3000i = 0x020001B0,
        FLEXIDOME_IP_turret_3000i = 0x020002B0,
        FLEXIDOME_IP_3000i = 0x020003B0,
        FLEXIDOME_IP_3000i_IR = 0x020005B0,
        DINION_IP_3000i = 0x020004B0,

        // VIDEOJET
        VIDEOJET_decoder_3000 = 0x0200006C,
        VIDEOJET_decoder_7000 = 0x02000054,
        VIDEOJET_decoder_8000 = 0x02000090,
        VIDEOJET_decoder_7513 = 0x02000190,
        VIDEOJET_decoder_7533 = 0x02000290,
        VIDEOJET_decoder_7523 = 0x02000390,
        VIDEOJET_connect_7000 = 0x02000076,
        /// <summary>
        /// Shares the value 0x020000B1 with no other member here, but its low byte matches
        /// VideoJet_10E in the 0x01 group; only the full value tells them apart.
        /// </summary>
        VIDEOJET_encoder_5000 = 0x020000B1,


        // VIDOS
        SLOT = 0x02000004,
        VIDOS_Server = 0x020000FD,
        VIDOS_Monitor = 0x020000FE,

        // Other
        VIP_XDHD = 0x02000049,

        // STORAGE IDS
        PureStorageService = 0x020000F6,
        Storage_Manager = 0x030000FC,
        DIVAR_IP_2000 = 0x030001FC,
        DIVAR_IP_2000_R2 = 0x03000AFC,
        DIVAR_IP_3000 = 0x030002FC,
        DIVAR_IP_6000 = 0x030004FC,
        DIVAR_IP_6000_R2 = 0x030009FC,
        /// <summary>
        /// This storage model uses top byte 0x02, unlike the other DIVAR IP values in 0x03, so
        /// grouping by top byte alone would misplace it.
        /// </summary>
        DIVAR_IP_6000_R2_PSS = 0x020009F6,
        DIVAR_IP_7000 = 0x030005FC,
        DIVAR_IP_7000_R2 = 0x03000CFC,

        // MANAGEMENT IDS
        VRM_Proxy = 0x020000FB,
        VRM_1400_Series_IP_Video_Storage_Array = 0x030000F8,
        VRM_1200_Series_IP_Video_Storage_System = 0x030000F9,

        // FACTORY IDs
        BarcoRCPAgent = 0x02000A03,

        // NVRs
        Divar_400 = 0x0F000001,
        Divar_600 = 0x0F000002,
        Divar_700 = 0x0F000003,
        Divar_XF = 0x0F000004,
        DiBos8 = 0x0F000005,
        BRS = 0x0F000006,
        DVR_3000 = 0x0F000007,
        DVR_5000 = 0x0F000008,
        DIVAR_IP_GARTEVO = 0x0F000009,
        DIVAR_hybrid_3000 = 0x0F0000A3,
        DIVAR_hybrid_5000 = 0x0F0000A5,
        DIVAR_network_2000 = 0x0F0000B2,
        DIVAR_network_3000 = 0x0F0000B3,
        DIVAR_network_5000 = 0x0F0000B5,

        // ONVIF
        Onvif = 0x0F00000F,

        // External Devices
        ISCSI = 0x05000000
    }
}
