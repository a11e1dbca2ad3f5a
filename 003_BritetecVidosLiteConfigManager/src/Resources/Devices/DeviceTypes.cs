/*
 * Builds and serves one shared registry of device types. It holds three maps: DeviceType to its
 * DeviceTypeInfo, RCPP hardware id plus variant id to DeviceType, and name to DeviceType. Init
 * must run first: it adds the hardcoded entries, then entries from IdJsonReader, then derives the
 * hardware-id tables from every registered RCPP entry, and finally loads project codenames from a
 * text file. Later, GetDeviceType and GetDeviceTypeInfo decode packed 32-bit type values and may
 * register new entries on the fly for unseen hardware. Only the public AddDeviceTypeInfo and
 * GetDeviceTypeInfo take the shared lock; Init and the other lookups read and write the static
 * state without it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Garnerex.DormeTra.ConfigManager.Shared.Converters;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
   /// <summary>
   /// Holds only static members and one nested lock type, so every caller shares the same registry
   /// state.
   /// </summary>
   public class DeviceTypes
   {
      /// <summary>
      /// Returns the live outer dictionary: the key is the RCPP hardware id byte, and each inner
      /// dictionary maps a variant id to a DeviceType. The public AddDeviceTypeInfo swaps
      /// m_deviceTypeByHidPidVid for a copy when it adds a new hardware id. A reference taken
      /// earlier therefore misses later hardware ids, but it still sees variants added to existing
      /// inner tables, because those are mutated in place.
      /// </summary>
      public static Dictionary<byte, Dictionary<ulong, DeviceType>> DeviceTypeByHidPidVid
      {
         get => m_deviceTypeByHidPidVid;
      }

      /// <summary>
      /// Exposes the current m_deviceTypeInfo instance as read-only. The public AddDeviceTypeInfo
      /// replaces that instance with a copy, so a reference obtained here is not extended by it,
      /// although the private adders and GetDeviceTypeInfo write into whichever instance is
      /// current. Inside this class the simple name DeviceTypeInfo binds to this property, which is
      /// why the type's static helpers are reached as Devices.DeviceTypeInfo.
      /// </summary>
      public static IReadOnlyDictionary<DeviceType, DeviceTypeInfo> DeviceTypeInfo
      {
         get => m_deviceTypeInfo;
      }

      /// <summary>
      /// Filled with project codenames, one per line, by LoadSupportedProjectsList; empty lines are
      /// skipped and the set drops repeats. Each Init call adds to the existing set rather than
      /// replacing it.
      /// </summary>
      public static HashSet<string> SupportedProjects { get; private set; } = new HashSet<string>();

      /// <summary>
      /// Must run before any lookup. The hardcoded entries go in first, so an id-data entry whose
      /// composed DeviceType collides with one of them is skipped and the hardcoded entry wins.
      /// Running Init again re-adds nothing already present, since every adder checks for an
      /// existing key, but it does re-read the id data and the project list.
      /// </summary>
      public static void Init()
      {
         Iscsi.TypeCollection.Init();

         // These two entries are the fallbacks GetDeviceTypeInfo depends on. It reads the Unknown
         // entry with TryGetValue, so without it that path returns null. It indexes Unknown_RCPP
         // directly, so without that entry those paths throw KeyNotFoundException.
         AddDeviceTypeInfo(DeviceType.Unknown, "Unknown", 1, DTPlatform.Unknown, DTProtocol.Unknown);
         AddDeviceTypeInfo(DeviceType.Unknown_RCPP, "Unknown RCPP", 2, DTPlatform.Unknown, DTProtocol.RcpPlus);

         /////////////////////////////////////////////////////////////////////
         // VideoJet former scheme devices

         // VideoJet
         AddDeviceTypeInfo(DeviceType.VideoJet_Generic, "VideoJet Generic", 3, DTPlatform.VideoJet);
         // The third argument is the numeric id stored in the DeviceTypeInfo, not the dictionary
         // key, which is the DeviceType itself. Ids are not listed in ascending order (130 sits
         // among the 30s below), so an id cannot be found by its position in this list.
         AddDeviceTypeInfo(DeviceType.VideoJet_H323, "VideoJet H323", 4, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.C100_VIP100, "C100/VIP100", 5, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VideoJet_10S, "VideoJet 10S", 6, DTPlatform.VideoJet);
         // Entries with the decoder platform differ from their neighbours only in the DTPlatform
         // argument. That platform is what GetPlatformType falls back to when a device's
         // capabilities are missing or report Other.
         AddDeviceTypeInfo(DeviceType.VideoJet_10E, "VideoJet 10E", 7, DTPlatform.VideoJetDecoder);
         AddDeviceTypeInfo(DeviceType.VideoJet_100S, "VideoJet 100S", 8, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VideoJet_100E, "VideoJet 100E", 9, DTPlatform.VideoJetDecoder);
         AddDeviceTypeInfo(DeviceType.VideoJet_400, "VideoJet 400", 10, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VideoJet_1000, "VideoJet 1000", 11, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VideoJet_8000, "VideoJet 8000/V8", 12, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VideoJet_8004, "VideoJet 8004/V8x4", 13, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VideoJet_8008, "VideoJet 8008/V8x8", 14, DTPlatform.VideoJet);

         // VIP
         AddDeviceTypeInfo(DeviceType.VIP_10S, "VIP 10S", 15, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VIP_10E, "VIP 10E", 16, DTPlatform.VideoJetDecoder);
         AddDeviceTypeInfo(DeviceType.VIP_110S, "VIP 110S", 17, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VIP_110E, "VIP 110E", 18, DTPlatform.VideoJetDecoder);
         AddDeviceTypeInfo(DeviceType.VIP_1000S, "VIP 1000S", 19, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VIP_1000E, "VIP 1000E", 20, DTPlatform.VideoJetDecoder);
         AddDeviceTypeInfo(DeviceType.VIP_X1, "VIP X1", 21, DTPlatform.VideoJet);

         // VideoJet with former scheme and project codename devices
         AddDeviceTypeInfo(DeviceType.VideoJet_X20, "VideoJet X20", 30, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VideoJet_X20_VCA, "VideoJet X20 VCA", 31, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VideoJet_X20_ECO, "VideoJet X20 SN", 32, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VideoJet_X20_ECO_VCA, "VideoJet X20 SN VCA", 33, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VideoJet_X40, "VideoJet X40", 34, DTPlatform.VideoJet);
         // Listing order has no effect on DeviceType lookups, because every entry goes into a
         // dictionary keyed by DeviceType; only the key and the arguments matter.
         AddDeviceTypeInfo(DeviceType.IP200B, "Extreme Series IP", 130, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VideoJet_X40_ECO, "VideoJet X40 SN", 35, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VIP_X2, "VIP X2", 22, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.SLOT, "SLOT", 27, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VideoJet_X10, "VideoJet X10", 28, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VIP_X1600_M4, "VIP X1600-M4", 82, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VIP_X1600_M2, "VIP X1600-M2", 83, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VIP_X1600_XFM4, "VIP X1600-XFM4", 84, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VIP_X2E, "VIP X2E", 87, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VideoJet_X10_ECO, "VideoJet X10 SN", 29, DTPlatform.VideoJet);
         AddDeviceTypeInfo(DeviceType.VIDEOJET_decoder_3000, "VIDEOJET decoder 3000", 201, DTPlatform.VideoJetDecoder);
         AddDeviceTypeInfo(DeviceType.VIP_XD, "VIP XD", 23, DTPlatform.VideoJetDecoder);
         AddDeviceTypeInfo(DeviceType.VIP_X1600_M4D, "VIP X1600-XFMD", 86, DTPlatform.VideoJetDecoder);

         // Auto domes
         AddDeviceTypeInfo(DeviceType.Auto_Dome_Easy_IP, "AUTODOME Easy IP", 124, DTPlatform.CPP3, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.Dinion_IP, "DINION-IP", 40, DTPlatform.CPP3);

         // Dinion NBx 4xx former scheme projects codenames
         AddDeviceTypeInfo(DeviceType.Dinion_NBx_4xx_P, "DINION NBx 4xx P", 41, DTPlatform.CPP3);
         AddDeviceTypeInfo(DeviceType.Dinion_NBx_4xx_P_IVA, "DINION NBx 4xx P IVA", 42, DTPlatform.CPP3);
         AddDeviceTypeInfo(DeviceType.Dinion_NBN_921_P, "DINION NBN-921-P", 43, DTPlatform.CPP3);

         // Flexidome former scheme projects codenames
         AddDeviceTypeInfo(DeviceType.FlexiDome_IP, "FLEXIDOME-IP", 88, DTPlatform.CPP3);

         // VG4 AUTODOMEs
         AddDeviceTypeInfo(DeviceType.Gen4_Auto_Dome, "VG4 AUTODOME MPEG-4", 63, DTPlatform.CPP3, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.VG4_AutoDome, "VG4 AUTODOME H.264", 64, DTPlatform.CPP3, DeviceFeature.PTZ);

         //AUTODOME Easy II IP
         AddDeviceTypeInfo(DeviceType.Auto_Dome_Easy_IP_2, "AUTODOME Easy II IP", 125, DTPlatform.CPP3, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.Auto_Dome_Easy_IP_2_E, "AUTODOME Easy II IP E", 126, DTPlatform.CPP3, DeviceFeature.PTZ);

         // AUTODOME 800
         AddDeviceTypeInfo(DeviceType.Auto_Dome_Jr_800_HD, "AUTODOME JR 800 HD", 127, DTPlatform.CPP3, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.Auto_Dome_Jr_800_HD_Fixed, "AUTODOME JR 800 HD FIXED", 128, DTPlatform.CPP3, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.Auto_Dome_700, "AUTODOME 700", 129, DTPlatform.CPP3, DeviceFeature.PTZ);

         // NBC
         AddDeviceTypeInfo(DeviceType.NBC_225_P, "NBC 225 P", 131, DTPlatform.CPP3);
         AddDeviceTypeInfo(DeviceType.NBC_255_P, "NBC 255 P", 132, DTPlatform.CPP3);
         AddDeviceTypeInfo(DeviceType.NBC_255_W, "NBC 255 W", 133, DTPlatform.CPP3, DeviceFeature.WLAN);
         AddDeviceTypeInfo(DeviceType.NBC_265_P, "NBC 265 P", 134, DTPlatform.CPP3);
         AddDeviceTypeInfo(DeviceType.NBC_265_W, "NBC 265 W", 135, DTPlatform.CPP3, DeviceFeature.WLAN);

         // NDC
         AddDeviceTypeInfo(DeviceType.NDC_225_P, "NDC 225 P", 136, DTPlatform.CPP3);
         AddDeviceTypeInfo(DeviceType.NDC_255_P, "NDC 255 P", 137, DTPlatform.CPP3);
         AddDeviceTypeInfo(DeviceType.NDC_265_P, "NDC 265 P", 138, DTPlatform.CPP3);
         AddDeviceTypeInfo(DeviceType.NDC_225_PI, "NDC 225 PI", 139, DTPlatform.CPP3);

         // NDN
         AddDeviceTypeInfo(DeviceType.NDN_265_PIO, "NDN 265 PIO", 142, DTPlatform.CPP3);

         // NTC
         AddDeviceTypeInfo(DeviceType.NTC_255_PI, "NTC 255 PI", 144, DTPlatform.CPP3);
         AddDeviceTypeInfo(DeviceType.NTC_265_PI, "NTC 265 PI", 145, DTPlatform.CPP3);

         // VOT
         AddDeviceTypeInfo(DeviceType.VOT_320V, "VOT 320V", 146, DTPlatform.CPP3, DeviceFeature.Thermal);

         // NEI
         AddDeviceTypeInfo(DeviceType.NEI_30_IR_Imager, "NEI-30 IR Imager", 147, DTPlatform.CPP3);

         // NEN
         AddDeviceTypeInfo(DeviceType.NEN_65_Ex_Protected, "NEN-65 Ex Protected", 148, DTPlatform.CPP3);

         // MIC
         AddDeviceTypeInfo(DeviceType.MIC_VIP, "MIC VIP", 149, DTPlatform.CPP3, DeviceFeature.PTZ);

         // NER
         AddDeviceTypeInfo(DeviceType.Dinion_NER_L2, "DINION NER-L2", 52, DTPlatform.CPP3);

         // VIP X1 XF
         AddDeviceTypeInfo(DeviceType.VIP_X1_XF, "VIP X1 XF", 24, DTPlatform.CPP3);

         // Others
         AddDeviceTypeInfo(DeviceType.Auto_Dome_800_HD, "AUTODOME 800 HD", 65, DTPlatform.CPP3, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.VG5_836, "VG5-836", 66, DTPlatform.CPP3, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.VIP_X1_XF_E, "VIP X1 XF E", 25, DTPlatform.CPP3);
         AddDeviceTypeInfo(DeviceType.VIP_X1_XF_W, "VIP X1 XF W", 26, DTPlatform.CPP3);
         AddDeviceTypeInfo(DeviceType.FlexiDome_NDx_4xx_P, "FLEXIDOME NDx 4xx P", 89, DTPlatform.CPP3);
         AddDeviceTypeInfo(DeviceType.FlexiDome_NDx_4xx_P_IVA, "FLEXIDOME NDx 4xx P IVA", 90, DTPlatform.CPP3);
         AddDeviceTypeInfo(DeviceType.FlexiDome_NDN_921_P, "FLEXIDOME NDN-921-P", 91, DTPlatform.CPP3);

         ////////////////////////////////////
         // CPP4 devices

         AddDeviceTypeInfo(DeviceType.RTCAM_7000S_dome, "RTCAM 7000S dome", 103, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FlexiDome_HD_1080p_RD, "FLEXIDOME IP 7000 RD", 104, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_outdoor_5000_IR, "FLEXIDOME IP outdoor 5000 IR", 105, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_indoor_5000_IR, "FLEXIDOME IP indoor 5000 IR", 106, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_5000_MP, "FLEXIDOME IP panoramic 5000 MP", 119, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_3000, "FLEXIDOME IP panoramic 3000", 120, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_5000_MP_VANDAL, "FLEXIDOME IP panoramic 5000 MP VANDAL", 121, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_3000_VANDAL, "FLEXIDOME IP panoramic 3000", 122, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_5000_MP_MSI, "FLEXIDOME IP panoramic 5000 MP MSI", 123, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.NDC_274_P, "NDC 274 P", 140, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.NDC_284_P, "NDC 284 P", 141, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.NDN_822, "NDN 822", 143, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.MIC_IP_starlight_7000_HD, "MIC IP starlight 7000 HD", 150, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.RTCAM_7000S_Special_PTZ, "RTCAM 7000S Special PTZ", 151, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.MIC_IP_starlight_7000_XT, "MIC IP starlight 7000 XT", 152, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.MIC_IP_dynamic_7000_HD, "MIC IP dynamic 7000 HD", 153, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.RTCAM_7000D_Special_PTZ, "RTCAM 7000D Special PTZ", 154, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.MIC_IP_dynamic_7000_XT, "MIC IP dynamic 7000 XT", 155, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.EXTEGRA_IP_starlight_9000_FX, "EXTEGRA IP starlight 9000 FX", 158, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.EXTEGRA_IP_dynamic_9000_FX, "EXTEGRA IP dynamic 9000 FX", 159, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.TINYON_IP_2000, "TINYON IP 2000", 160, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.TINYON_IP_2000_HD, "TINYON IP 2000 HD", 161, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.TINYON_IP_2000_WI, "TINYON IP 2000 WI", 162, DTPlatform.CPP4, DeviceFeature.WLAN);
         AddDeviceTypeInfo(DeviceType.TINYON_IP_2000_PIR, "TINYON IP 2000 PIR", 163, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.IP_bullet_4000_HD, "DINION IP bullet 4000 HD", 164, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.IP_bullet_5000_HD, "DINION IP bullet 5000 HD", 165, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.RTCAM_5000_bullet, "RTCAM 5000 bullet", 166, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.DINION_IP_bullet_4000_HD, "DINION IP bullet 4000 HD", 167, DTPlatform.CPP4);
         // This display name also belongs to another entry above. GetTypeFromGUIString returns
         // whichever matching pair the dictionary enumerates first, so a name shared by several
         // types resolves to only one of them.
         AddDeviceTypeInfo(DeviceType.RTCAM_5000_bullet_2, "RTCAM 5000 bullet", 168, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.DINION_IP_bullet_5000_HD, "DINION IP bullet 5000 HD", 169, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.DINION_IP_3000_XT, "DINION IP bullet 5000 HD", 170, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_indoor_4000_HD, "FLEXIDOME IP indoor 4000 HD", 174, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.RTCAM_4000_dome, "RTCAM 4000 dome", 175, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_indoor_4000_IR, "FLEXIDOME IP indoor 4000 IR", 176, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_outdoor_4000_HD, "FLEXIDOME IP outdoor 4000 HD", 177, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_outdoor_3000, "FLEXIDOME IP outdoor 3000", 178, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_outdoor_4000_IR, "FLEXIDOME IP outdoor 4000 IR", 179, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_outdoor_3000_IR, "FLEXIDOME IP outdoor 3000", 180, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_outdoor_5000_HD, "FLEXIDOME IP outdoor 5000 HD", 181, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_outdoor_5000_IR, "FLEXIDOME IP outdoor 5000 IR", 182, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.RTCAM_5000_dome, "RTCAM 5000 dome", 183, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_outdoor_5000_MP, "FLEXIDOME IP outdoor 5000 MP", 184, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_indoor_5000_HD, "FLEXIDOME IP indoor 5000 HD", 185, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_indoor_3000, "FLEXIDOME IP indoor 3000", 186, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_indoor_5000_IR, "FLEXIDOME IP indoor 5000 IR", 187, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_indoor_3000_IR, "FLEXIDOME IP indoor 3000", 188, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_indoor_5000_MP, "FLEXIDOME IP indoor 5000 MP", 189, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_micro_2000_IP, "FLEXIDOME IP micro 2000", 190, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_micro_2000_HD, "FLEXIDOME IP micro 2000 HD", 191, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_micro_5000_HD, "FLEXIDOME IP micro 5000 HD", 192, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_micro_2000, "FLEXIDOME IP micro 2000", 193, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_micro_5000_MP, "FLEXIDOME IP micro 5000 MP", 194, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_micro_2000_MP, "FLEXIDOME IP micro 2000", 195, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_corner_9000_MP, "FLEXIDOME IP corner 9000 MP", 196, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.Dinion_HD_1080p_HDR, "DINION IP dynamic 7000 HD", 44, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.RTCAM_7000D, "RTCAM 7000D", 45, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.Dinion_HD_720p, "DINION IP starlight 7000 HD", 46, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.RTCAM_7000S, "RTCAM 7000S", 50, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.Dinion_HD_1080p, "DINION IP 7000 HD", 51, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.DINION_imager_9000_HD, "DINION imager 9000 HD", 53, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.DINION_5000_HD, "DINION 5000 HD", 56, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.DINION_5000_MP, "DINION 5000 MP", 57, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.DINION_4000_HD, "DINION 4000 HD", 58, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.AUTODOME_7000_IP, "AUTODOME 7000 IP", 67, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.AUTODOME_7000_HD, "AUTODOME IP 7000 HD", 68, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_7000_HD, "AUTODOME IP starlight 7000 HD", 69, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_dynamic_7000_HD, "AUTODOME IP dynamic 7000 HD", 71, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.RTCAM_7000D_PTZ, "RTCAM 7000D PTZ", 72, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.RTCAM_7000S_PTZ, "RTCAM 7000S PTZ", 73, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_4000_HD, "AUTODOME IP 4000 HD", 74, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_5000_HD, "AUTODOME IP 5000 HD", 75, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_5000_IR, "AUTODOME IP 5000 IR", 76, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.FlexiDome_HD_1080p_HDR_RD, "FLEXIDOME IP dynamic 7000 RD", 92, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FlexiDome_HD_1080p_HDR_VR, "FLEXIDOME IP dynamic 7000 VR", 93, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.RTCAM_7000D_dome, "RTCAM 7000D dome", 94, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FlexiDome_HD_1080p_VR, "FLEXIDOME IP 7000 VR", 95, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FlexiDome_HD_720p_RD, "FLEXIDOME IP starlight 7000 RD", 96, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.FlexiDome_HD_720p_VR, "FLEXIDOME IP starlight 7000 VR", 97, DTPlatform.CPP4);
         AddDeviceTypeInfo(DeviceType.VIDEOJET_multi_7000, "VIDEOJET multi 7000", 38, DTPlatform.CPP5);
         AddDeviceTypeInfo(DeviceType.VIDEOJET_multi_4000, "VIDEOJET multi 4000", 39, DTPlatform.CPP5);
         AddDeviceTypeInfo(DeviceType.VIP_X16_XF_E, "VIP X16 XF E", 85, DTPlatform.CPP5);
         // Names contain the degree sign. GetType and GetTypeFromGUIString compare names with
         // ordinal equality, so callers must pass exactly the same characters.
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_7000_MP_180, "FLEXIDOME IP panoramic 7000 MP 180°", 107, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_7000_MP_180_DEWARP, "FLEXIDOME IP panoramic 7000 MP 180° DEWARP", 108, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_7000_MP_360, "FLEXIDOME IP panoramic 7000 MP 360°", 109, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_7000_MP_360_DEWARP, "FLEXIDOME IP panoramic 7000 MP 360° DEWARP", 110, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_7000_MP_COV_180, "FLEXIDOME IP panoramic 7000 IC 180°", 111, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_7000_MP_COV_360, "FLEXIDOME IP panoramic 7000 IC 360°", 112, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_6000_MP_180, "FLEXIDOME IP panoramic 6000 MP 180°", 113, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_6000_MP_180_DEWARP, "FLEXIDOME IP panoramic 6000 MP 180° DEWARP", 114, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_6000_MP_360, "FLEXIDOME IP panoramic 6000 MP 360°", 115, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_6000_MP_360_DEWARP, "FLEXIDOME IP panoramic 6000 MP 360° DEWARP", 116, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_6000_MP_outdoor_180, "FLEXIDOME IP panoramic 6000 MP outdoor 180°", 248, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_6000_MP_outdoor_180_DEWARP, "FLEXIDOME IP panoramic 6000 MP outdoor 180° DEWARP", 249, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_6000_MP_outdoor_360, "FLEXIDOME IP panoramic 6000 MP outdoor 360°", 250, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_6000_MP_outdoor_360_DEWARP, "FLEXIDOME IP panoramic 6000 MP outdoor 360° DEWARP", 251, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_7000_MP_outdoor_180, "FLEXIDOME IP panoramic 7000 MP outdoor 180°", 254, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_7000_MP_outdoor_180_DEWARP, "FLEXIDOME IP panoramic 7000 MP outdoor 180° DEWARP", 255, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_7000_MP_outdoor_360, "FLEXIDOME IP panoramic 7000 MP outdoor 360°", 252, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_7000_MP_outdoor_360_DEWARP, "FLEXIDOME IP panoramic 7000 MP outdoor 360° DEWARP", 253, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_6000_IC_180, "FLEXIDOME IP panoramic 6000 IC 180°", 233, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_panoramic_6000_IC_360, "FLEXIDOME IP panoramic 6000 IC 360°", 236, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.RTCAM_7000_panoramic, "RTCAM 7000 panoramic", 117, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.SONY_SNC_HMX70, "SNC-HMX70", 240, DTPlatform.CPP6);
         // Ids are ushort values and exceed 255 from here on, so they are not limited to the byte
         // range of the RcppHwId keys used in the hardware-id tables.
         AddDeviceTypeInfo(DeviceType.SONY_SNC_HMX72, "SNC-HMX72", 256, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.RTCAM_7000_panoramic_DEWARP, "RTCAM 7000 panoramic DEWARP", 118, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.DINION_IP_Starlight_8000MP, "DINION IP starlight 8000 MP", 54, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.RTCAM_8000, "RTCAM 8000", 55, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.DINION_IP_ultra_8000_MP, "DINION IP ultra 8000 MP", 59, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.DINION_IP_ultra_8000_MP_8C, "DINION IP ultra 8000 MP", 60, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.VideoBasedFireDetection, "AVIOTEC IP starlight 8000", 61, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.FireEye, "Fire Eye", 237, DTPlatform.CPP6);
         AddDeviceTypeInfo(DeviceType.RTCAM_7000D_V2, "RTCAM 7000D", 102, DTPlatform.CPP7);
         AddDeviceTypeInfo(DeviceType.DINION_IP_starlight_7000_HD, "DINION IP starlight 7000 HD", 47, DTPlatform.CPP7);
         AddDeviceTypeInfo(DeviceType.DINION_IP_starlight_6000_HD, "DINION IP starlight 6000 HD", 48, DTPlatform.CPP7);
         AddDeviceTypeInfo(DeviceType.RTCAM_7000B, "RTCAM 7000B", 49, DTPlatform.CPP7);
         AddDeviceTypeInfo(DeviceType.DINION_IP_thermal_8000, "DINION IP thermal 8000", 62, DTPlatform.CPP7, DeviceFeature.Thermal);
         AddDeviceTypeInfo(DeviceType.DINION_IP_thermal_9000_RM, "DINION IP thermal 9000 RM", 271, DTPlatform.CPP7, DeviceFeature.Thermal);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_starlight_7000_VR, "FLEXIDOME IP starlight 7000 VR", 98, DTPlatform.CPP7);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_starlight_6000_VR, "FLEXIDOME IP starlight 6000 VR", 99, DTPlatform.CPP7);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_starlight_8000i, "FLEXIDOME IP starlight 8000i", 100, DTPlatform.CPP7_3);
         // The literal 0 converts implicitly to DeviceFeature and means no feature flags. It lets
         // the codename be passed as the next positional argument, and that codename is handed to
         // the DeviceTypeInfo constructor as given.
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_starlight_8000i_A13, "FLEXIDOME IP starlight 8000i", 276, DTPlatform.CPP7_3, 0, "Atlantis13");
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_ultra_8000i, "FLEXIDOME IP starlight 8000i", 101, DTPlatform.CPP7_3, 0, "Atlantis13");
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_indoor_8000i, "FLEXIDOME IP indoor 8000i", 238, DTPlatform.CPP7_3, 0, "Interius");
         // Feature values are combined with bitwise OR, so one entry can carry several
         // DeviceFeature flags at once.
         AddDeviceTypeInfo(DeviceType.MIC_IP_fusion_9000i, "MIC IP fusion 9000i", 156, DTPlatform.CPP7_3, DeviceFeature.Thermal | DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.MIC_IP_starlight_7000i, "MIC IP starlight 7000i", 157, DTPlatform.CPP7_3, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.MIC_IP_ultra_7100i, "MIC IP ultra 7100i", 243, DTPlatform.CPP7_3, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.MIC_IP_starlight_7100i, "MIC IP starlight 7100i", 244, DTPlatform.CPP7_3, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.DINION_IP_3000_XT_S3L, "DINION IP bullet 5000 HD", 239, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.DINION_IP_4000i_IR, "DINION IP 4000i IR", 171, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.DINION_IP_5000i_IR, "DINION IP 5000i IR", 172, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.DINION_IP_starlight_6000i_IR, "DINION IP starlight 6000i IR", 173, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_4000i, "FLEXIDOME IP 4000i", 197, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_4000i_IR, "FLEXIDOME IP 4000i IR", 198, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_5000i, "FLEXIDOME IP 5000i", 199, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_5000i_IR, "FLEXIDOME IP 5000i IR", 200, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_5000i_IR_5MP, "FLEXIDOME IP 5000i IR - 5MP", 270, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_starlight_5000i, "FLEXIDOME IP starlight 5000i", 272, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_starlight_5000i_IR, "FLEXIDOME IP starlight 5000i IR", 273, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_micro_3000i, "FLEXIDOME IP micro 3000i", 259, DTPlatform.CPP7_3, 0, "Chopper");
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_turret_3000i, "FLEXIDOME IP turret 3000i IR", 266, DTPlatform.CPP7_3, 0, "Chopper");
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_3000i, "FLEXIDOME IP 3000i", 267, DTPlatform.CPP7_3, 0, "Chopper");
         AddDeviceTypeInfo(DeviceType.FLEXIDOME_IP_3000i_IR, "FLEXIDOME IP 3000i IR", 269, DTPlatform.CPP7_3, 0, "Altair 3000");
         AddDeviceTypeInfo(DeviceType.DINION_IP_3000i, "DINION IP 3000i", 268, DTPlatform.CPP7_3, 0, "Chopper");
         AddDeviceTypeInfo(DeviceType.SONY_SNC_EMX30, "SNC-EMX30", 260, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.SONY_SNC_EMX30R, "SNC-EMX30R", 261, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.SONY_SNC_EMX32R, "SNC-EMX32R", 262, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.SONY_SNC_EMX50, "SNC-EMX50", 263, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.SONY_SNC_EMX50R, "SNC-EMX50R", 264, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.SONY_SNC_EMX52R, "SNC-EMX52R", 265, DTPlatform.CPP7_3);
         AddDeviceTypeInfo(DeviceType.VIDEOJET_encoder_5000, "VIDEOJET encoder 5000", 246, DTPlatform.CPP7_3, 0, "Bumblebee");
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_7000i, "AUTODOME IP starlight 7000i", 70, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Kitkat2");
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_7000i_kk3, "AUTODOME IP starlight 7000i", 245, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Kitkat3");
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_4000i, "AUTODOME IP 4000i", 77, DTPlatform.CPP7_3, DeviceFeature.PTZ);
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_5000i, "AUTODOME IP 5000i", 78, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas3");
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5000i, "AUTODOME IP starlight 5000i", 257, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas4");
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5000i_o, "AUTODOME IP starlight 5000i - 2MP", 277, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Overhaul");
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5100i, "AUTODOME IP starlight 5100i", 274, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas5");
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5100i_o, "AUTODOME IP starlight 5100i - 4MP", 278, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Overhaul");
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_5000i_IR, "AUTODOME IP 5000i IR", 79, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas3");
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5000i_IR, "AUTODOME IP starlight 5000i IR", 258, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas4");
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5000i_IR_o, "AUTODOME IP starlight 5000i IR - 2MP", 279, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Overhaul");
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5100i_IR, "AUTODOME IP starlight 5100i IR", 275, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas5");
         AddDeviceTypeInfo(DeviceType.AUTODOME_IP_starlight_5100i_IR_o, "AUTODOME IP starlight 5100i IR - 4MP", 280, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Overhaul");

         // CPP_Embedded devices
         AddDeviceTypeInfo(DeviceType.VJT_X20XF_E, "VJT-X20XF-E", 36, DTPlatform.CPP_ENC);
         AddDeviceTypeInfo(DeviceType.VJT_X40XF_E, "VJT-X40XF-E", 37, DTPlatform.CPP_ENC);
         AddDeviceTypeInfo(DeviceType.VIDEOJET_connect_7000, "VIDEOJET connect 7000", 204, DTPlatform.CPP_ENC, DeviceFeature.Transcoder);
         AddDeviceTypeInfo(DeviceType.VJT_XTC_XF, "VJT XTC XF", 80, DTPlatform.CPP_ENC, DeviceFeature.Transcoder);
         AddDeviceTypeInfo(DeviceType.VIP_XTC_XF_USB, "VIP XTC XF USB", 81, DTPlatform.CPP_ENC, DeviceFeature.Transcoder);

         // Divar IP
         AddDeviceTypeInfo(DeviceType.DIVAR_IP_GARTEVO, "DIVAR IP GARTEVO", "DIVAR IP 3000/7000", 218, DTPlatform.Gartevo);
         AddDeviceTypeInfo(DeviceType.DIVAR_IP_3000, "DIVAR IP 3000", 227, DTPlatform.Gartevo);
         AddDeviceTypeInfo(DeviceType.DIVAR_IP_7000, "DIVAR IP 7000", 231, DTPlatform.Gartevo);
         AddDeviceTypeInfo(DeviceType.DIVAR_IP_7000_R2, "DIVAR IP 7000 R2", 232, DTPlatform.Gartevo);
         AddDeviceTypeInfo(DeviceType.DiBos8, "DiBos8", "DiBos", 216, DTPlatform.DiBos);
         AddDeviceTypeInfo(DeviceType.BRS, "BRS", 217, DTPlatform.DiBos);

         // DIVAR AN/network
         AddDeviceTypeInfo(DeviceType.DVR_3000, "DVR-3000", "DIVAR AN 3000", 208, DTPlatform.DivarAN3k5k);
         AddDeviceTypeInfo(DeviceType.DVR_5000, "DVR-5000", "DIVAR AN 5000", 209, DTPlatform.DivarAN3k5k);
         AddDeviceTypeInfo(DeviceType.DDH_3000, "DDH3000", "DIVAR hybrid 3000", 210, DTPlatform.DivarAN3k5k);
         AddDeviceTypeInfo(DeviceType.DRH_5000, "DRH5000", "DIVAR hybrid 5000", 211, DTPlatform.DivarAN3k5k);
         AddDeviceTypeInfo(DeviceType.DDN_2000, "DDN2000", "DIVAR network 2000", 212, DTPlatform.DivarAN3k5k);
         AddDeviceTypeInfo(DeviceType.DDN_3000, "DDN3000", "DIVAR network 3000", 213, DTPlatform.DivarAN3k5k);
         AddDeviceTypeInfo(DeviceType.DRN_5000, "DRN5000", "DIVAR network 5000", 214, DTPlatform.DivarAN3k5k);

         // Divar analog
         AddDeviceTypeInfo(DeviceType.Divar_400, "Divar 400", "DVR-400 Series", 205, DTPlatform.DivarAnalog);
         AddDeviceTypeInfo(DeviceType.Divar_600, "Divar 600", "DVR-600 Series", 206, DTPlatform.DivarAnalog);
         AddDeviceTypeInfo(DeviceType.Divar_700, "Divar 700", 207, DTPlatform.DivarAnalog);
         AddDeviceTypeInfo(DeviceType.Divar_XF, "Divar XF", 215, DTPlatform.DivarAnalog);

         // decoders
         AddDeviceTypeInfo(DeviceType.VIDEOJET_decoder_7000, "VIDEOJET decoder 7000", 202, DTPlatform.DEC);
         AddDeviceTypeInfo(DeviceType.VIDEOJET_decoder_8000, "VIDEOJET decoder 8000", 203, DTPlatform.DEC);
         // The UI name here equals the display name of another entry. m_deviceTypeByName is
         // written with the indexer, so if DTPlatform.DEC's value is above 1000, that shared
         // string maps to whichever qualifying entry was added last, which is this one.
         AddDeviceTypeInfo(DeviceType.VIDEOJET_decoder_7513, "VIDEOJET decoder 7513", "VIDEOJET decoder 7000", 241, DTPlatform.DEC);
         AddDeviceTypeInfo(DeviceType.VIDEOJET_decoder_7523, "VIDEOJET decoder 7523", "VIDEOJET decoder 7523", 242, DTPlatform.DEC);
         AddDeviceTypeInfo(DeviceType.VIDEOJET_decoder_7533, "VIDEOJET decoder 7533", "VIDEOJET decoder 7533", 247, DTPlatform.DEC);
         // Barco RCP Agent
         AddDeviceTypeInfo(DeviceType.BarcoRCPAgent, "BarcoRCPAgent", "Barco RCP Agent", 224, DTPlatform.DEC);
         // Monitor Wall
         AddDeviceTypeInfo(DeviceType.VIDOS_Monitor, "VIDOS Monitor", "Monitor Wall", 234, DTPlatform.DEC);
         // VIP XD HD
         AddDeviceTypeInfo(DeviceType.VIP_XDHD, "VIP XD HD", 235, DTPlatform.DEC);

         // ONVIF Device
         AddDeviceTypeInfo(DeviceType.ONVIF, "ONVIF", 219, DTPlatform.Onvif);

         // VRM
         AddDeviceTypeInfo(DeviceType.Storage_Manager, "Storage Manager", "VRM", 221, DTPlatform.VRM);
         AddDeviceTypeInfo(DeviceType.VRM_1200_Series_IP_Video_Storage_System, "1200 Series IP Video Storage System", 222, DTPlatform.VRM);
         AddDeviceTypeInfo(DeviceType.VRM_1400_Series_IP_Video_Storage_Array, "1400 Series IP Video Storage Array", 223, DTPlatform.VRM);
         AddDeviceTypeInfo(DeviceType.DIVAR_IP_2000, "DIVAR IP 2000", 225, DTPlatform.VRM);
         AddDeviceTypeInfo(DeviceType.DIVAR_IP_2000_R2, "DIVAR IP 2000 R2", "DIVAR IP 5000", 226, DTPlatform.VRM);
         AddDeviceTypeInfo(DeviceType.DIVAR_IP_6000, "DIVAR IP 6000", 228, DTPlatform.VRM);
         AddDeviceTypeInfo(DeviceType.DIVAR_IP_6000_R2, "DIVAR IP 6000 R2", 229, DTPlatform.VRM);
         AddDeviceTypeInfo(DeviceType.DIVAR_IP_6000_R2_PSS, "DIVAR IP 6000 R2 PSS", 230, DTPlatform.VRM);

         // VRM-Proxy
         AddDeviceTypeInfo(DeviceType.VRM_Proxy, "VRM Proxy", "Video Streaming Gateway", 220, DTPlatform.VRM_Proxy);

         // Load Remaining Device Info from Id Files
         IdJsonReader jsonReader = new IdJsonReader();
         if (jsonReader.Open() == true)
         {
            // Each item pairs a DeviceTypeInfo with its reader item. The same DeviceTypeInfo
            // object is stored under one key per listed variant id, so several DeviceType keys can
            // share one info instance whose own DeviceType property is not rewritten per key.
            foreach (var xmlIdInfo in jsonReader.CreateDeviceTypeInfo())
            {
               foreach (var variantId in xmlIdInfo.Value.VariantId)
               {
                  // Example: ProductId 0x12 with variant 5 gives PidVidBase | 0x1205. Variant
                  // 0x1000003 gives PidVidBase | 0x10001203, because ComposeDeviceType moves
                  // variant bits 24 to 27 into the top nibble.
                  DeviceType variantType = ComposeDeviceType(xmlIdInfo.Value.ProductId, variantId);
                  // Skips keys that already exist, so hardcoded types and earlier variants take
                  // precedence; the bool result is not used here.
                  AddDeviceTypeInfo(variantType, xmlIdInfo);
               }
            }

            jsonReader.Clear();
         }

         // Second pass: derives the hardware-id tables used by GetDeviceType from every registered
         // entry, hardcoded or read from id data. Former-scheme types are decoded arithmetically
         // in GetDeviceType and need no table.
         foreach (var kvp in m_deviceTypeInfo)
         {
            // Only new-scheme RCPP and VRM entries take part, so VRM types resolve through the
            // same hardware-id tables as new-scheme devices.
            if (kvp.Value.TypeScheme == TypeSchemeEn.RcppDeviceNewScheme || kvp.Value.TypeScheme == TypeSchemeEn.RcppVrm)
            {
               // RcppHwId selects the outer table. New-scheme entries are forced to variant key 0,
               // while VRM entries keep their HwSubID. A new-scheme entry therefore only claims
               // variant 0 of its hardware id, and the specific variants come from the
               // hand-written tables below.
               byte hwId = kvp.Value.RcppHwId;
               uint variantId = kvp.Value.HwSubID;
               if (kvp.Value.TypeScheme == TypeSchemeEn.RcppDeviceNewScheme)
               {
                  variantId = 0;
               }

               // The first time a hardware id is met, a hand-written variant table is installed if
               // the switch has a case for it; ids without a case go to the else branch further
               // down. The table is installed before this entry's own variant is added, so a
               // variant listed in the switch wins over the entry's default mapping.
               if (!m_deviceTypeByHidPidVid.ContainsKey(hwId))
               {
                  // Collection initializers call Add, so a repeated key inside one of these
                  // literals throws ArgumentException during Init. Case labels must also be
                  // distinct constants (0x85 is 133, 0xB7 is 183) or the switch will not compile.
                  switch (hwId)
                  {
                     // Example: an entry with RcppHwId 3 installs this table. GetDeviceType with a
                     // new-scheme hwVersion whose bits 8 to 15 equal 3 and variant 10 then
                     // resolves to the second type listed here.
                     case 3: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, DeviceType.VIP_XD }, { 10, DeviceType.BarcoRCPAgent } }); break;
                     // Keys are variant ids as passed to GetDeviceType. Keys with bit 24 set
                     // (0x1000000 and up) are separate keys from their low-bit counterparts and
                     // map to other types. When no key matches, GetDeviceType's fallback shifts
                     // that bit into the type's top nibble.
                     case 113: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, DeviceType.DINION_IP_Starlight_8000MP }, { 3, DeviceType.DINION_IP_Starlight_8000MP }, { 4, DeviceType.DINION_IP_Starlight_8000MP }, { 0x1000000, DeviceType.RTCAM_8000 }, { 0x1000003, DeviceType.RTCAM_8000 }, { 0x1000004, DeviceType.RTCAM_8000 } }); break;
                     case 114: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 1, DeviceType.MIC_IP_starlight_7000_HD }, { 5, DeviceType.MIC_IP_starlight_7000_HD }, { 13, DeviceType.MIC_IP_starlight_7000_HD }, { 15, DeviceType.MIC_IP_starlight_7000_HD }, { 2, DeviceType.MIC_IP_starlight_7000_XT }, { 4, DeviceType.MIC_IP_dynamic_7000_XT }, { 6, DeviceType.MIC_IP_starlight_7000_XT }, { 8, DeviceType.MIC_IP_dynamic_7000_XT }, { 3, DeviceType.MIC_IP_dynamic_7000_HD }, { 7, DeviceType.MIC_IP_dynamic_7000_HD }, { 17, DeviceType.MIC_IP_dynamic_7000_HD }, { 11, DeviceType.MIC_IP_dynamic_7000_HD }, { 0x1000001, DeviceType.RTCAM_7000S_Special_PTZ }, { 0x1000005, DeviceType.RTCAM_7000S_Special_PTZ }, { 0x1000009, DeviceType.RTCAM_7000S_Special_PTZ }, { 0x1000003, DeviceType.RTCAM_7000D_Special_PTZ }, { 0x1000007, DeviceType.RTCAM_7000D_Special_PTZ }, { 0x100000B, DeviceType.RTCAM_7000D_Special_PTZ } }); break;
                     // The mapping is many-to-one: several variant ids lead to the same type, and
                     // nothing here maps a type back to its variants.
                     case 115: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 1, DeviceType.EXTEGRA_IP_starlight_9000_FX }, { 3, DeviceType.EXTEGRA_IP_starlight_9000_FX }, { 0, DeviceType.EXTEGRA_IP_dynamic_9000_FX }, { 2, DeviceType.EXTEGRA_IP_dynamic_9000_FX } }); break;
                     case 77: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, DeviceType.AUTODOME_7000_HD }, { 1, DeviceType.AUTODOME_7000_HD }, { 5, DeviceType.AUTODOME_7000_HD }, { 10, DeviceType.AUTODOME_7000_HD }, { 11, DeviceType.AUTODOME_7000_HD }, { 6, DeviceType.AUTODOME_IP_starlight_7000_HD }, { 7, DeviceType.AUTODOME_IP_starlight_7000_HD }, { 12, DeviceType.AUTODOME_IP_starlight_7000_HD }, { 13, DeviceType.AUTODOME_IP_starlight_7000_HD }, { 15, DeviceType.AUTODOME_IP_starlight_7000_HD }, { 8, DeviceType.AUTODOME_IP_dynamic_7000_HD }, { 9, DeviceType.AUTODOME_IP_dynamic_7000_HD }, { 0x1000000, DeviceType.RTCAM_7000D_PTZ }, { 0x1000009, DeviceType.RTCAM_7000D_PTZ }, { 0x1000007, DeviceType.RTCAM_7000S_PTZ } }); break;
                     case 101: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 3, DeviceType.FLEXIDOME_outdoor_5000_IR }, { 0x1000003, DeviceType.RTCAM_5000_dome }, { 0x1000026, DeviceType.RTCAM_5000_dome } }); break;
                     case 102: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 4, DeviceType.IP_bullet_5000_HD }, { 0x1000004, DeviceType.RTCAM_5000_bullet } }); break;
                     case 89: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 21, DeviceType.FlexiDome_HD_1080p_HDR_VR }, { 22, DeviceType.FlexiDome_HD_1080p_HDR_VR }, { 53, DeviceType.FlexiDome_HD_1080p_HDR_VR }, { 0x1000016, DeviceType.RTCAM_7000D_dome }, { 0x1000035, DeviceType.RTCAM_7000D_dome } }); break;
                     case 90: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 24, DeviceType.FlexiDome_HD_720p_VR }, { 0x1000018, DeviceType.RTCAM_7000S_dome }, { 0x1000027, DeviceType.RTCAM_7000S_dome }, { 0x1000037, DeviceType.RTCAM_7000S_dome }, { 0x100003D, DeviceType.RTCAM_7000S_dome } }); break;
                     case 86: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 16, DeviceType.Dinion_HD_720p }, { 32, DeviceType.Dinion_HD_720p }, { 33, DeviceType.Dinion_HD_720p }, { 34, DeviceType.Dinion_HD_720p }, { 35, DeviceType.Dinion_HD_720p }, { 56, DeviceType.Dinion_HD_720p }, { 57, DeviceType.Dinion_HD_720p }, { 15, DeviceType.Dinion_HD_720p }, { 30, DeviceType.Dinion_HD_720p }, { 31, DeviceType.Dinion_HD_720p }, { 44, DeviceType.Dinion_HD_720p }, { 45, DeviceType.Dinion_HD_720p }, { 0x100001F, DeviceType.RTCAM_7000S }, { 0x1000023, DeviceType.RTCAM_7000S }, { 0x1000039, DeviceType.RTCAM_7000S }, { 0x100002D, DeviceType.RTCAM_7000S } }); break;
                     case 79: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 6, DeviceType.Dinion_HD_1080p_HDR }, { 7, DeviceType.Dinion_HD_1080p_HDR }, { 8, DeviceType.Dinion_HD_1080p_HDR }, { 29, DeviceType.Dinion_HD_1080p_HDR }, { 43, DeviceType.Dinion_HD_1080p_HDR }, { 0x100001D, DeviceType.RTCAM_7000D }, { 0x100002B, DeviceType.RTCAM_7000D } }); break;
                     case 131: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 8, DeviceType.FLEXIDOME_IP_panoramic_6000_IC_180 }, { 9, DeviceType.FLEXIDOME_IP_panoramic_6000_IC_180 } }); break;
                     case 132: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 16, DeviceType.FLEXIDOME_IP_panoramic_6000_IC_360 }, { 17, DeviceType.FLEXIDOME_IP_panoramic_6000_IC_360 } }); break;
                     // Hex and decimal keys are mixed (0x3E8 is 1000); only the numeric value
                     // counts for the ulong key.
                     case 0x85: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, DeviceType.FLEXIDOME_IP_panoramic_7000_MP_180 }, { 4, DeviceType.FLEXIDOME_IP_panoramic_7000_MP_180 }, { 1, DeviceType.FLEXIDOME_IP_panoramic_7000_MP_180_DEWARP }, { 5, DeviceType.FLEXIDOME_IP_panoramic_7000_MP_180_DEWARP }, { 0x3E8, DeviceType.FLEXIDOME_IP_panoramic_6000_MP_180 }, { 0x3E9, DeviceType.FLEXIDOME_IP_panoramic_6000_MP_180_DEWARP }, { 0x10, DeviceType.FLEXIDOME_IP_panoramic_6000_MP_outdoor_180 }, { 0x11, DeviceType.FLEXIDOME_IP_panoramic_6000_MP_outdoor_180_DEWARP }, { 0x12, DeviceType.FLEXIDOME_IP_panoramic_7000_MP_outdoor_180 }, { 0x13, DeviceType.FLEXIDOME_IP_panoramic_7000_MP_outdoor_180_DEWARP } }); break;
                     case 0x86: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 2, DeviceType.FLEXIDOME_IP_panoramic_7000_MP_360 }, { 6, DeviceType.FLEXIDOME_IP_panoramic_7000_MP_360 }, { 3, DeviceType.FLEXIDOME_IP_panoramic_7000_MP_360_DEWARP }, { 7, DeviceType.FLEXIDOME_IP_panoramic_7000_MP_360_DEWARP }, { 0x3EA, DeviceType.FLEXIDOME_IP_panoramic_6000_MP_360 }, { 0x3EB, DeviceType.FLEXIDOME_IP_panoramic_6000_MP_360_DEWARP }, { 20, DeviceType.FLEXIDOME_IP_panoramic_6000_MP_outdoor_360 }, { 21, DeviceType.FLEXIDOME_IP_panoramic_6000_MP_outdoor_360_DEWARP }, { 0x16, DeviceType.FLEXIDOME_IP_panoramic_7000_MP_outdoor_360 }, { 0x17, DeviceType.FLEXIDOME_IP_panoramic_7000_MP_outdoor_360_DEWARP }, { 0x1000006, DeviceType.RTCAM_7000_panoramic }, { 0x1000007, DeviceType.RTCAM_7000_panoramic_DEWARP }, { 0x3000002, DeviceType.SONY_SNC_HMX70 }, { 0x3000003, DeviceType.SONY_SNC_HMX70 }, { 0x3000006, DeviceType.SONY_SNC_HMX70 }, { 0x3000014, DeviceType.SONY_SNC_HMX72 }, { 0x3000015, DeviceType.SONY_SNC_HMX72 } }); break;
                     // Tables for ids 251 and 252 map only a few variants. 252 is also the one id
                     // for which GetDeviceType's computed fallback uses segment 0x03000000 instead
                     // of 0x02000000.
                     case 251: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, DeviceType.VRM_Proxy }, { 3, DeviceType.VRM_Proxy } }); break;
                     case 252: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, DeviceType.Storage_Manager } }); break;
                     case 121: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 7, DeviceType.FLEXIDOME_IP_indoor_4000_HD }, { 24, DeviceType.FLEXIDOME_IP_indoor_4000_HD }, { 16, DeviceType.FLEXIDOME_IP_indoor_4000_HD }, { 29, DeviceType.FLEXIDOME_IP_indoor_4000_HD }, { 0x1000010, DeviceType.RTCAM_4000_dome } }); break;
                     case 129: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, DeviceType.DINION_IP_bullet_4000_HD }, { 2, DeviceType.DINION_IP_bullet_4000_HD }, { 1, DeviceType.DINION_IP_bullet_5000_HD }, { 0x1000001, DeviceType.RTCAM_5000_bullet_2 }, { 1001, DeviceType.DINION_IP_3000_XT } }); break;
                     case 173: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 5, DeviceType.DINION_IP_3000_XT_S3L } }); break;
                     case 85: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, DeviceType.VIP_X16_XF_E }, { 1, DeviceType.VIDEOJET_multi_4000 } }); break;
                     case 144: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, DeviceType.VIDEOJET_decoder_8000 }, { 1, DeviceType.VIDEOJET_decoder_7513 }, { 2, DeviceType.VIDEOJET_decoder_7523 }, { 3, DeviceType.VIDEOJET_decoder_7533 } }); break;
                     case 145: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 1, DeviceType.DINION_IP_starlight_6000_HD }, { 3, DeviceType.DINION_IP_starlight_6000_HD }, { 7, DeviceType.DINION_IP_starlight_6000_HD }, { 9, DeviceType.DINION_IP_starlight_6000_HD }, { 11, DeviceType.DINION_IP_starlight_6000_HD }, { 12, DeviceType.DINION_IP_starlight_6000_HD }, { 13, DeviceType.DINION_IP_starlight_6000_HD }, { 18, DeviceType.DINION_IP_starlight_6000_HD }, { 19, DeviceType.DINION_IP_starlight_6000_HD }, { 0x1000000, DeviceType.RTCAM_7000B }, { 0x1000002, DeviceType.RTCAM_7000B }, { 0x100000A, DeviceType.RTCAM_7000B }, { 0x100000C, DeviceType.RTCAM_7000B } }); break;
                     case 148: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 5, DeviceType.FLEXIDOME_IP_starlight_6000_VR }, { 7, DeviceType.FLEXIDOME_IP_starlight_6000_VR }, { 17, DeviceType.FLEXIDOME_IP_starlight_6000_VR }, { 15, DeviceType.FLEXIDOME_IP_starlight_6000_VR }, { 0x1000004, DeviceType.RTCAM_7000D_V2 }, { 0x1000006, DeviceType.RTCAM_7000D_V2 }, { 0x100000E, DeviceType.RTCAM_7000D_V2 }, { 0x1000010, DeviceType.RTCAM_7000D_V2 } }); break;
                     // This table lists only one key, with high bits set. Variant 0 for this id is
                     // resolved only if a new-scheme entry with this hardware id adds it below;
                     // otherwise it falls to GetDeviceType's computed fallback.
                     case 149: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x200000B, DeviceType.FireEye } }); break;
                     // Variant keys need not be contiguous. A variant missing here, such as 19, is
                     // not found in this table, so GetDeviceType uses its computed fallback for
                     // it.
                     case 150: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 40, DeviceType.FLEXIDOME_IP_3000i_IR }, { 41, DeviceType.FLEXIDOME_IP_3000i_IR }, { 42, DeviceType.FLEXIDOME_IP_3000i_IR }, { 43, DeviceType.FLEXIDOME_IP_3000i_IR }, { 4, DeviceType.FLEXIDOME_IP_4000i }, { 5, DeviceType.FLEXIDOME_IP_4000i_IR }, { 6, DeviceType.FLEXIDOME_IP_4000i }, { 7, DeviceType.FLEXIDOME_IP_4000i_IR }, { 14, DeviceType.FLEXIDOME_IP_starlight_5000i }, { 15, DeviceType.FLEXIDOME_IP_starlight_5000i_IR }, { 16, DeviceType.FLEXIDOME_IP_starlight_5000i }, { 17, DeviceType.FLEXIDOME_IP_starlight_5000i_IR }, { 18, DeviceType.FLEXIDOME_IP_5000i }, { 20, DeviceType.FLEXIDOME_IP_5000i }, { 21, DeviceType.FLEXIDOME_IP_5000i }, { 22, DeviceType.FLEXIDOME_IP_5000i }, { 23, DeviceType.FLEXIDOME_IP_5000i }, { 24, DeviceType.FLEXIDOME_IP_4000i }, { 25, DeviceType.FLEXIDOME_IP_4000i_IR }, { 27, DeviceType.FLEXIDOME_IP_5000i }, { 28, DeviceType.FLEXIDOME_IP_5000i }, { 29, DeviceType.FLEXIDOME_IP_5000i }, { 30, DeviceType.FLEXIDOME_IP_5000i_IR }, { 31, DeviceType.FLEXIDOME_IP_4000i }, { 34, DeviceType.FLEXIDOME_IP_4000i }, { 35, DeviceType.FLEXIDOME_IP_4000i_IR }, { 36, DeviceType.FLEXIDOME_IP_4000i }, { 37, DeviceType.FLEXIDOME_IP_4000i_IR }, { 60, DeviceType.FLEXIDOME_IP_5000i_IR }, { 50, DeviceType.FLEXIDOME_IP_5000i_IR_5MP }, { 51, DeviceType.FLEXIDOME_IP_5000i_IR_5MP }, { 0x3000004, DeviceType.SONY_SNC_EMX30 }, { 0x3000005, DeviceType.SONY_SNC_EMX30R }, { 0x3000007, DeviceType.SONY_SNC_EMX32R }, { 0x300001B, DeviceType.SONY_SNC_EMX50 }, { 0x300001C, DeviceType.SONY_SNC_EMX50R }, { 0x300001E, DeviceType.SONY_SNC_EMX52R } }); break;
                     case 154: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 2, DeviceType.AUTODOME_IP_5000i }, { 3, DeviceType.AUTODOME_IP_5000i }, { 5, DeviceType.AUTODOME_IP_starlight_5000i }, { 6, DeviceType.AUTODOME_IP_starlight_5000i } }); break;
                     case 0xB7: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x1E, DeviceType.AUTODOME_IP_starlight_5000i_o }, { 0x1F, DeviceType.AUTODOME_IP_starlight_5000i_o } }); break;
                     case 0xB8: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 32, DeviceType.AUTODOME_IP_starlight_5000i_IR_o } }); break;
                     case 0xB9: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 40, DeviceType.AUTODOME_IP_starlight_5100i_o }, { 41, DeviceType.AUTODOME_IP_starlight_5100i_o } }); break;
                     case 0xBA: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 42, DeviceType.AUTODOME_IP_starlight_5100i_IR_o } }); break;
                     case 155: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 4, DeviceType.AUTODOME_IP_5000i_IR }, { 7, DeviceType.AUTODOME_IP_starlight_5000i_IR } }); break;
                     // Some variant keys (0x3F2 here, 0x3F4 and 0x3F5 below) appear under several
                     // hardware ids. They only have to be unique within one inner table, since the
                     // outer byte key keeps the tables apart.
                     case 0x5D: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3F1, DeviceType.FLEXIDOME_IP_micro_2000 }, { 0x3F2, DeviceType.FLEXIDOME_IP_micro_2000 } }); break;
                     case 0x5E: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3F2, DeviceType.FLEXIDOME_IP_micro_2000_MP } }); break;
                     case 0x62: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3F4, DeviceType.FLEXIDOME_IP_indoor_3000 }, { 0x3F5, DeviceType.FLEXIDOME_IP_indoor_3000 } }); break;
                     case 0x7B: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3FA, DeviceType.FLEXIDOME_IP_outdoor_3000 } }); break;
                     case 0x7C: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3FB, DeviceType.FLEXIDOME_IP_outdoor_3000_IR } }); break;
                     case 0x8B: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3F4, DeviceType.FLEXIDOME_IP_panoramic_3000 } }); break;
                     case 0x8D: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3F5, DeviceType.FLEXIDOME_IP_panoramic_3000_VANDAL } }); break;
                     case 0x63: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3F5, DeviceType.FLEXIDOME_IP_indoor_3000_IR } }); break;
                     case 0xA9: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, DeviceType.MIC_IP_ultra_7100i }, { 1, DeviceType.MIC_IP_ultra_7100i }, { 0x64, DeviceType.MIC_IP_ultra_7100i }, { 3, DeviceType.MIC_IP_starlight_7100i }, { 4, DeviceType.MIC_IP_starlight_7100i }, { 6, DeviceType.MIC_IP_starlight_7100i }, { 7, DeviceType.MIC_IP_starlight_7100i }, { 0x67, DeviceType.MIC_IP_starlight_7100i } }); break;
                     case 0xB0: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, DeviceType.FLEXIDOME_IP_micro_3000i }, { 1, DeviceType.FLEXIDOME_IP_micro_3000i }, { 2, DeviceType.FLEXIDOME_IP_micro_3000i }, { 3, DeviceType.FLEXIDOME_IP_micro_3000i }, { 12, DeviceType.FLEXIDOME_IP_micro_3000i }, { 13, DeviceType.FLEXIDOME_IP_micro_3000i }, { 14, DeviceType.FLEXIDOME_IP_micro_3000i }, { 15, DeviceType.FLEXIDOME_IP_micro_3000i }, { 4, DeviceType.FLEXIDOME_IP_turret_3000i }, { 5, DeviceType.FLEXIDOME_IP_turret_3000i }, { 6, DeviceType.FLEXIDOME_IP_turret_3000i }, { 7, DeviceType.FLEXIDOME_IP_turret_3000i }, { 16, DeviceType.FLEXIDOME_IP_turret_3000i }, { 17, DeviceType.FLEXIDOME_IP_turret_3000i }, { 18, DeviceType.FLEXIDOME_IP_turret_3000i }, { 19, DeviceType.FLEXIDOME_IP_turret_3000i }, { 8, DeviceType.FLEXIDOME_IP_3000i_IR }, { 9, DeviceType.FLEXIDOME_IP_3000i_IR }, { 10, DeviceType.DINION_IP_3000i }, { 11, DeviceType.DINION_IP_3000i } }); break;
                     // Variant 0 is listed explicitly here, so whichever new-scheme entry installs
                     // this table cannot claim variant 0 for itself in the check below; the key is
                     // already taken.
                     case 0x97: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 50, DeviceType.DINION_IP_thermal_8000 }, { 51, DeviceType.DINION_IP_thermal_8000 }, { 52, DeviceType.DINION_IP_thermal_8000 }, { 53, DeviceType.DINION_IP_thermal_8000 }, { 60, DeviceType.DINION_IP_thermal_8000 }, { 61, DeviceType.DINION_IP_thermal_8000 }, { 62, DeviceType.DINION_IP_thermal_8000 }, { 64, DeviceType.DINION_IP_thermal_8000 }, { 65, DeviceType.DINION_IP_thermal_8000 }, { 66, DeviceType.DINION_IP_thermal_8000 }, { 67, DeviceType.DINION_IP_thermal_8000 }, { 0, DeviceType.DINION_IP_thermal_9000_RM } }); break;
                  }
               }

               // The entry's own variant is added only when missing, so the first entry enumerated
               // for a given hardware id and variant keeps that slot.
               if (m_deviceTypeByHidPidVid.TryGetValue(hwId, out Dictionary<ulong, DeviceType> dict))
               {
                  if (!dict.ContainsKey(variantId))
                  {
                     dict.Add(variantId, kvp.Value.DeviceType);
                  }
               }
               else
               {
                  // Reached for hardware ids without a switch case. Later entries sharing this id
                  // find the new table through TryGetValue and add their variants to it.
                  AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { variantId, kvp.Value.DeviceType } });
               }
            }
         }

         // Runs last, after every type is registered. A failure to read the file is logged inside
         // and does not abort Init.
         LoadSupportedProjectsList();
      }

      /// <summary>
      /// Adder for id-data items: stores the item's DeviceTypeInfo under the composed key and
      /// returns false if that key is already taken. It leaves the name map and the hardware tables
      /// alone.
      /// </summary>
      private static bool AddDeviceTypeInfo(DeviceType deviceType, KeyValuePair<DeviceTypeInfo, IdJsonReaderItem> kvp)
      {
         if (m_deviceTypeInfo.ContainsKey(deviceType) == false)
         {
            m_deviceTypeInfo.Add(deviceType, kvp.Key);
            return true;
         }

         return false;
      }

      /// <summary>
      /// Used for the two Unknown fallbacks. Unlike the other private adders it passes a DTProtocol
      /// to the DeviceTypeInfo constructor, and it never registers a name for GetType.
      /// </summary>
      private static void AddDeviceTypeInfo(DeviceType deviceType, string name, ushort id, DTPlatform platform, DTProtocol protocol)
      {
         // An existing entry is kept, so a second Init leaves the first instance in place.
         if (m_deviceTypeInfo.ContainsKey(deviceType))
         {
            return;
         }

         DeviceTypeInfo item = new DeviceTypeInfo(deviceType, id, platform, name, protocol);
         m_deviceTypeInfo.Add(item.DeviceType, item);
      }

      /// <summary>
      /// The first table registered for a hardware id wins and a later call for the same byte is
      /// ignored. This is why Init checks ContainsKey before its switch and then merges single
      /// variants itself.
      /// </summary>
      private static void AddDevTypeByPidVid(byte hwID, Dictionary<ulong, DeviceType> devTypeByPidVid)
      {
         if (m_deviceTypeByHidPidVid.ContainsKey(hwID))
         {
            return;
         }

         m_deviceTypeByHidPidVid.Add(hwID, devTypeByPidVid);
      }

      /// <summary>
      /// Full adder behind the hardcoded list. If the type is already registered, it returns the
      /// existing info unchanged and ignores the new name, id, platform, features and codename.
      /// </summary>
      private static DeviceTypeInfo AddDeviceTypeInfo(DeviceType deviceType, string name, string uiname, ushort id, DTPlatform platform,
                                                       DeviceFeature features = DeviceFeature.Unknown, string codename = "")
      {
         if (m_deviceTypeInfo.ContainsKey(deviceType))
         {
            return m_deviceTypeInfo[deviceType];
         }

         DeviceTypeInfo info = new DeviceTypeInfo(deviceType, id, platform, name, features, codename);
         m_deviceTypeInfo.Add(info.DeviceType, info);
         // Only platforms whose numeric DTPlatform value exceeds 1000 feed the name map, so
         // GetType finds only those types by name. The indexer overwrites, so when two qualifying
         // entries share a string the later one wins, unlike RegisterTypeName, which keeps the
         // first.
         if ((int)platform > 1000)
         {
            m_deviceTypeByName[name] = info.DeviceType;
            // The shorter overload passes null here, so entries without a UI name register only
            // their display name.
            if (uiname != null)
            {
               m_deviceTypeByName[uiname] = info.DeviceType;
            }
         }

         return info;
      }

      /// <summary>
      /// Overload without a UI name. The early return hands back an existing info before the null
      /// UI name ever reaches the other overload, so repeated types behave the same through either
      /// path.
      /// </summary>
      private static DeviceTypeInfo AddDeviceTypeInfo(DeviceType deviceType, string name, ushort id, DTPlatform platform,
                                                       DeviceFeature features = DeviceFeature.Unknown, string codename = "")
      {
         if (m_deviceTypeInfo.ContainsKey(deviceType))
         {
            return m_deviceTypeInfo[deviceType];
         }

         return AddDeviceTypeInfo(deviceType, name, null, id, platform, features, codename);
      }

      /// <summary>
      /// Main registry keyed by DeviceType. The public adder replaces this reference with an
      /// extended copy, while Init, the private adders and GetDeviceTypeInfo write into the current
      /// instance directly.
      /// </summary>
      private static Dictionary<DeviceType, DeviceTypeInfo> m_deviceTypeInfo = new Dictionary<DeviceType, DeviceTypeInfo>();
      /// <summary>
      /// The outer key is the RCPP hardware id byte, taken from bits 8 to 15 of a new-scheme
      /// hwVersion; the inner key is the variant id. Key 255 also serves GetDeviceType as the table
      /// to try when a hardware id has none of its own.
      /// </summary>
      private static Dictionary<byte, Dictionary<ulong, DeviceType>> m_deviceTypeByHidPidVid = new Dictionary<byte, Dictionary<ulong, DeviceType>>();
      /// <summary>
      /// Maps display and UI names to types. It is filled by the hardcoded adder for platforms with
      /// values above 1000 and by RegisterTypeName, and read by GetType.
      /// </summary>
      private static Dictionary<string, DeviceType> m_deviceTypeByName = new Dictionary<string, DeviceType>();
      /// <summary>
      /// Lock object taken only by the public AddDeviceTypeInfo and GetDeviceTypeInfo, so only
      /// those two are serialized against each other.
      /// </summary>
      private static CLock m_lockAdd = new CLock();

      /// <summary>
      /// Adds a type at runtime while holding m_lockAdd, and returns false without changes if the
      /// type exists. The main dictionary is copied, extended and then assigned as a whole, so a
      /// reader holding the previous reference never sees this add half-done.
      /// </summary>
      public static bool AddDeviceTypeInfo(DeviceTypeInfo dti)
      {
         lock (m_lockAdd)
         {
            if (m_deviceTypeInfo.ContainsKey(dti.DeviceType))
            {
               return false;
            }

            // The copy is extended before the field changes, and the field is replaced in a single
            // reference assignment.
            Dictionary<DeviceType, DeviceTypeInfo> newDictionary = new Dictionary<DeviceType, DeviceTypeInfo>(m_deviceTypeInfo) { { dti.DeviceType, dti } };

            m_deviceTypeInfo = newDictionary;

            // Only new-scheme types are mirrored into the hardware tables here. VRM and
            // former-scheme types added at runtime go into the main registry only.
            if (dti.TypeScheme == TypeSchemeEn.RcppDeviceNewScheme)
            {
               // Init keys a new-scheme entry under variant 0, but a runtime addition uses the
               // info's HwSubID, so it claims that specific variant slot.
               uint variantId = dti.HwSubID;
               Dictionary<ulong, DeviceType> dict = null;
               if (m_deviceTypeByHidPidVid.TryGetValue(dti.RcppHwId, out dict))
               {
                  // An existing variant mapping is kept, so GetDeviceType keeps resolving that
                  // variant to the earlier type even after this info is registered.
                  if (!dict.ContainsKey(variantId))
                  {
                     dict.Add(variantId, dti.DeviceType);
                  }
               }
               else
               {
                  // A new hardware id gets a copied outer dictionary assigned in one step,
                  // mirroring the copy done for m_deviceTypeInfo above. The existing inner tables
                  // are shared between the old and new outer dictionaries.
                  Dictionary<byte, Dictionary<ulong, DeviceType>> regDictionary = new Dictionary<byte, Dictionary<ulong, DeviceType>>(m_deviceTypeByHidPidVid);
                  dict = new Dictionary<ulong, DeviceType> { { variantId, dti.DeviceType } };
                  regDictionary.Add(dti.RcppHwId, dict);
                  m_deviceTypeByHidPidVid = regDictionary;
               }
            }

            return true;
         }
      }

      /// <summary>
      /// Public entry that takes the hardware version as text. It converts the string to a uint and
      /// hands it to the private overload, so a string that yields 0 ends in DeviceType.Unknown.
      /// </summary>
      public static DeviceType CreateNewDeviceType(string HWVersion, uint productID, uint variantID, string typeName, XmlDeviceDetails xmlDeviceDetails,
                                                    ConfCapabilityList deviceCapability = null)
      {
         uint hwVersion = Ut.ParseAsciiHex(HWVersion);
         return CreateNewDeviceType(hwVersion, productID, variantID, typeName, xmlDeviceDetails, deviceCapability);
      }

      ///<summary>
      /// Create a new device type
      /// HwVersion = rcpp hw id
      ///</summary>
      private static DeviceType CreateNewDeviceType(uint hwVersion, uint productID, uint variantID, string typeName, XmlDeviceDetails xmlDeviceDetails, ConfCapabilityList deviceCapability)
      {
         // Zero carries no hardware information, so nothing is looked up, named, registered or
         // logged.
         if (hwVersion == 0)
         {
            return DeviceType.Unknown;
         }

         // GetDeviceType may itself register a derived product variant or a platform candidate; in
         // that case the check below returns that type at once.
         DeviceType dt = GetDeviceType(hwVersion, productID, variantID, typeName);
         if (DeviceTypeInfo.ContainsKey(dt) == true)
         {
            return dt;
         }

         // assigning a proper name
         if (typeName != null)
         {
            // Only whether typeName is null matters. Any non-null value is replaced by a hex label
            // built from the hardware bits, and null becomes an empty name. Examples: a
            // former-scheme dt from hwVersion 0x0A000000 is labelled 0x0A000000, a new-scheme dt
            // from 0xF0007200 is labelled 0x00007200, and other schemes use dt's RCPP hardware id.
            switch (Devices.DeviceTypeInfo.GetTypeScheme(dt))
            {
               case TypeSchemeEn.RcppDeviceFormerScheme:
                  typeName = "0x" + string.Format("{0:X8}", hwVersion & 0xFF000000); // RCPPID
                  break;
               // Type with new scheme
               case TypeSchemeEn.RcppDeviceNewScheme:
                  typeName = "0x" + string.Format("{0:X8}", hwVersion & 0x0000ff00); // RCPPID
                  break;
               default:
                  typeName = "0x" + string.Format("{0:X8}", Devices.DeviceTypeInfo.GetRcppHwID(dt));
                  break;
            }
         }
         else
         {
            typeName = "";
         }

         // The new info gets id 0 and an unknown platform. The ContainsKey re-check and the false
         // result from AddDeviceTypeInfo both cover dt becoming registered between the first check
         // and this point.
         DeviceTypeInfo newDti = new DeviceTypeInfo(dt, 0, DTPlatform.Unknown, typeName);
         if (DeviceTypeInfo.ContainsKey(newDti.DeviceType) == false)
         {
            // AddDeviceTypeInfo returns false if the type is present by the time it holds the
            // lock, and this method then reports Unknown rather than the existing type.
            if (!AddDeviceTypeInfo(newDti))
            {
               return DeviceType.Unknown;
            }

            // Logs only for a type actually created here, and only while the System logging
            // category is active.
            if (CmLog.Active.HasFlag(LoggingCategory.System))
            {
               CmLog.Log(LoggingType.OperativeLow,
                   "Created new device type: " + newDti.Name + ", RcppHwId: " + string.Format("0x{0:X2}", newDti.RcppHwId));
            }
         }

         // If the re-check found the type already present, this returns newDti.DeviceType without
         // registering newDti.
         return newDti.DeviceType;
      }

      /// <summary>
      /// Packs product and variant into a DeviceType on top of PidVidBase: productID goes to bits 8
      /// and up, the low byte of variantID to bits 0 to 7, and variant bits 24 to 27 to bits 28 to
      /// 31. Variant bits 8 to 23 are dropped, so variants differing only there compose to the same
      /// type. Example: product 0x12 with variant 0x1000003 gives PidVidBase | 0x10001203.
      /// </summary>
      public static DeviceType ComposeDeviceType(uint productID, uint variantID)
      {
         uint t1 = ((variantID & 0xF000000) << 4);

         return (DeviceType)((DeviceTypeConverters.ToUint(DeviceType.PidVidBase)) | (productID << 8) | (variantID & 0xFF) | t1);
      }

      /// <summary>
      /// Resolves ids to a DeviceType in stages: an exact product/variant match in the registry,
      /// then a variant derived from the product's variant-0 entry, then decoding hwVersion. For
      /// platforms listed in ConfDeviceCapabilities.CPP4PlatformTypes, a product-level candidate is
      /// built but registered only if hardware decoding yields 0 or Unknown_RCPP.
      /// </summary>
      public static DeviceType GetDeviceType(uint hwVersion, uint productID = 0, uint variantID = 0, string typeName = "",
                                              DTPlatform platform = DTPlatform.Unknown, DeviceFeature features = DeviceFeature.Unknown)
      {
         DeviceType dtr = DeviceType.Unknown;
         byte hwVer = 0;
         DeviceTypeInfo potionalDti = null;

         // productID 0 skips registry matching entirely and goes straight to decoding hwVersion.
         if (productID > 0)
         {
            // First tries the exact product/variant key; on a hit, the registered info decides the
            // returned type.
            DeviceType potionalDeviceType = ComposeDeviceType(productID, variantID);
            if (m_deviceTypeInfo.TryGetValue(potionalDeviceType, out potionalDti))
            {
               return potionalDti.DeviceType;
            }

            // Example: product 0x12 with an unregistered variant 7 falls back to the key
            // PidVidBase | 0x1200. If that key is registered, a new info is derived from it for
            // variant 7, registered and returned.
            DeviceType composedDtCommon = ComposeDeviceType(productID, 0);
            if (m_deviceTypeInfo.TryGetValue(composedDtCommon, out DeviceTypeInfo composedCommon))
            {
               if (String.IsNullOrEmpty(typeName))
               {
                  typeName = composedCommon.Name;
               }

               // The derived info inherits the base entry's platform; the caller's platform and
               // features arguments are not used on this path.
               potionalDti = new DeviceTypeInfo(composedCommon, variantID, typeName, composedCommon.Platform);
               AddDeviceTypeInfo(potionalDti);
               return potionalDti.DeviceType;
            }
            else
            {
               // The candidate keeps the composed product/variant type and is not registered yet.
               // An empty typeName falls back to the platform's GUI name.
               if ((int)platform > 0 && ConfDeviceCapabilities.CPP4PlatformTypes.Contains((int)platform))
               {
                  if (String.IsNullOrEmpty(typeName))
                  {
                     typeName = platform.GuiName();
                  }

                  potionalDti = new DeviceTypeInfo(potionalDeviceType, 0, platform, typeName, features);
               }
            }
         }

         // New-scheme hardware versions have all four top bits set, and the hardware id byte is
         // bits 8 to 15. Example: 0xF0007200 gives hwVer 0x72 (114), which is then looked up
         // together with the variant id.
         if ((hwVersion & 0xF0000000) == 0xF0000000)
         {
            // HwId is new scheme

            uint hwVerTmp = hwVersion & 0xff00;
            // Only bits 8 to 15 form the id, so bits 16 to 27 of a new-scheme hwVersion have no
            // influence on the lookup.
            hwVer = (byte)(hwVerTmp >> 8);

            ulong variantIDL = (ulong)variantID;

            if (m_deviceTypeByHidPidVid.TryGetValue(hwVer, out Dictionary<ulong, DeviceType> dt))
            {
               // On a miss, TryGetValue writes default(DeviceType), numerically 0, into dtr and
               // overwrites its Unknown initial value. That is why the fallback below tests for 0.
               dt.TryGetValue(variantIDL, out dtr);
            }
            else if (m_deviceTypeByHidPidVid.TryGetValue(255, out dt))
            {
               dt.TryGetValue(variantIDL, out dtr);
            }

            // If it is a RCPP device w. unknown productID/variantID, treat as Genuine VJ device by default
            if ((uint)dtr == 0)
            {
               uint vjOrVrmSeg = (hwVer == 252) ? 0x03000000u : 0x02000000u;
               uint variantIdTmp = (variantID & 0xF000000) << 4;
               dtr = (DeviceType)(variantIdTmp | vjOrVrmSeg | hwVer);
            }
         }
         else
         {
            // Former scheme: exactly 0x100 maps to hardware id 1, otherwise the id is the top
            // byte, and the type is that id ORed with 0x01000000. Example: 0x0A000000 becomes
            // 0x0100000A.
            if (hwVersion == 0x100)
            {
               hwVer = 0x01;
            }
            else
            {
               uint hwVerTmp = hwVersion & 0xff000000;
               hwVer = (byte)(hwVerTmp >> 24);
            }

            // The resulting scheme field, bits 24 to 27, reads 1 when GetDeviceTypeInfo decodes
            // this value.
            dtr = (DeviceType)(0x01000000 | hwVer);
         }

         // The candidate only replaces a hardware-derived result of 0 or Unknown_RCPP, and it is
         // registered at that moment through the locked adder.
         if (potionalDti != null)
         {
            if ((uint)dtr == 0 || dtr == DeviceType.Unknown_RCPP)
            {
               AddDeviceTypeInfo(potionalDti);
               return potionalDti.DeviceType;
            }
         }

         return dtr;
      }

      /// <summary>
      /// Extracts the hardware id byte by the same rules GetDeviceType applies: bits 8 to 15 when
      /// the top nibble is 0xF, 1 for exactly 0x100, otherwise the top byte. Examples: 0xF0005D00
      /// gives 0x5D and 0x0A000000 gives 0x0A. Keep the two methods in step when changing either.
      /// </summary>
      public static byte GetRcppHwId(uint hwVersion)
      {
         byte res = 0;
         if ((hwVersion & 0xF0000000) == 0xF0000000)
         {
            // HwId is new scheme
            uint hwVerTmp;
            hwVerTmp = hwVersion & 0xff00;
            res = (byte)(hwVerTmp >> 8);
         }
         else if (hwVersion == 0x100) // typenum 0xff value 0x1 is used in old projects
         {
            res = 0x01;
         }
         else
         {
            uint hwVerTmp = hwVersion & 0xff000000;
            res = (byte)(hwVerTmp >> 24);
         }

         return res;
      }

      /// <summary>
      /// Looks names up in m_deviceTypeByName only. Names of types whose platform value is 1000 or
      /// less, and names never passed to RegisterTypeName, return Unknown_RCPP rather than Unknown.
      /// </summary>
      public static DeviceType GetType(string type)
      {
         if (!m_deviceTypeByName.ContainsKey(type))
         {
            return DeviceType.Unknown_RCPP;
         }

         return m_deviceTypeByName[type];
      }

      /// <summary>
      /// Clears the top nibble and bits 16 to 23, keeping the scheme nibble and the low 16 bits.
      /// Example: 0x12000A72 becomes 0x02000A72, the same value without the top-nibble marker set
      /// by GetDeviceType's fallback.
      /// </summary>
      public static DeviceType GetTypeFromOEM(DeviceType type)
      {
         return (DeviceType)(type.ToUint() & 0x0F00FFFF);
      }

      /// <summary>
      /// Returns the literal string Unknown for unregistered types, without consulting the name
      /// stored in the Unknown entry.
      /// </summary>
      public static string GetTypeString(DeviceType type)
      {
         if (m_deviceTypeInfo.ContainsKey(type))
         {
            return m_deviceTypeInfo[type].Name;
         }

         return "Unknown";
      }

      /// <summary>
      /// Linear scan over the registry comparing display names exactly. With no match, it returns
      /// the Key of a default pair, which is numeric 0 as a DeviceType; with duplicate names, it
      /// returns the first pair enumerated.
      /// </summary>
      public static DeviceType GetTypeFromGUIString(string type)
      {
         return m_deviceTypeInfo.FirstOrDefault(x => (x.Value.Name == type)).Key;
      }

      /// <summary>
      /// Resolves an info for any type and may register derived infos for unknown RCPP types on the
      /// fly. It holds m_lockAdd throughout, so it cannot interleave with the public
      /// AddDeviceTypeInfo.
      /// </summary>
      public static DeviceTypeInfo GetDeviceTypeInfo(DeviceType type)
      {
         lock (m_lockAdd)
         {
            // Registered types return at once; only unregistered ones go through the decoding
            // below.
            if (m_deviceTypeInfo.ContainsKey(type))
            {
               return m_deviceTypeInfo[type];
            }

            // Splits the packed value: the top nibble is the vendor/OEM marker, bits 24 to 27 are
            // the type scheme, and the low byte is the hardware id. The variant key combines bits
            // 8 to 15 with the marker placed back at bit 24, where the hand-written variant keys
            // carry it. Example: 0x12000A72 gives devVendorOem 0x10000000, vendorOemKey
            // 0x0100000A, hwId 0x72 and type_scheme 2.
            uint deviceTypeIn = type.ToUint();
            uint devVendorOem = deviceTypeIn & 0xF0000000;
            uint vendorOemKey = (((deviceTypeIn & 0xff00) >> 8) | (devVendorOem >> 4));
            uint hwId = deviceTypeIn & 0xff;
            uint type_scheme = (deviceTypeIn & 0xf000000) >> 24;

            // Types outside the new RCPP and VRM schemes get the registered Unknown info, or null
            // if that entry was never added.
            if (type_scheme != (uint)TypeSchemeEn.RcppDeviceNewScheme && type_scheme != (uint)TypeSchemeEn.RcppVrm)
            {
               m_deviceTypeInfo.TryGetValue(DeviceType.Unknown, out DeviceTypeInfo defaultUnknown);

               return defaultUnknown;
            }

            Dictionary<ulong, DeviceType> hardwareTypes = null;

            // Find device type by HardwareId
            if (m_deviceTypeInfo.ContainsKey(type))
            {
               return m_deviceTypeInfo[type];
            }
            else if (m_deviceTypeByHidPidVid.TryGetValue((byte)hwId, out hardwareTypes) == false)
            {
               // Just get the Vodra type as best estimation
               return m_deviceTypeInfo[DeviceType.Unknown_RCPP];
            }

            // Now find the offical device type by HardwareId and OemVendorId
            DeviceType vendorIsVJ = (DeviceType)(DeviceTypeConverters.ToUint(hardwareTypes.Values.First()) | devVendorOem);
            // Builds a base type from the first type the hardware table enumerates, ORed with the
            // caller's vendor marker. Only if that combination is registered is a vendor-specific
            // info derived from it.
            if (m_deviceTypeInfo.TryGetValue(vendorIsVJ, out DeviceTypeInfo vjInfo))
            {
               // The derived info is written with the indexer, and its variant key is added to the
               // hardware table if absent. Later GetDeviceType calls with that variant then
               // resolve through the table to ndt.DeviceType instead of the computed fallback.
               DeviceTypeInfo ndt = new DeviceTypeInfo(vjInfo, vendorOemKey, "", DTPlatform.Unknown);
               // add new device type
               m_deviceTypeInfo[ndt.DeviceType] = ndt;
               if (!hardwareTypes.ContainsKey(vendorOemKey))
               {
                  hardwareTypes.Add(vendorOemKey, ndt.DeviceType);
               }

               return ndt;
            }

            // Falls back to Unknown_RCPP when the vendor-marked base type is not registered.
            return m_deviceTypeInfo[DeviceType.Unknown_RCPP];
         }
      }

      /// <summary>
      /// Prefers the platform from the device's RCPP capabilities. It falls back to the registered
      /// type's platform when capabilities are missing, are not RCPP, or report Other; a null
      /// device gives Unknown.
      /// </summary>
      public static DTPlatform GetPlatformType(IDevice device)
      {
         if (device == null)
         {
            return DTPlatform.Unknown;
         }

         if (device.Capabilities != null && device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities rcppCapabilities) && rcppCapabilities.PlatformType != DTPlatform.Other)
         {
            return rcppCapabilities.PlatformType;
         }

         return device.TypeInfo.Platform;
      }

      /// <summary>
      /// Only top nibble 1 maps to OemName.RTEC; every other top nibble, including 0, gives None.
      /// Example: 0x12000072 gives RTEC and 0x02000072 gives None.
      /// </summary>
      public static OemName GetOemName(DeviceType type)
      {
         uint tmp = type.ToUint() & 0xF0000000;
         if (tmp == 0x10000000)
         {
            return OemName.RTEC;
         }

         return OemName.None;
      }

      /// <summary>
      /// Plain registry lookup that returns null for unknown types, with no decoding, registration
      /// or lock. Use GetDeviceTypeInfo when a derived info is wanted.
      /// </summary>
      public static DeviceTypeInfo GetDeviceTypeInfoByType(DeviceType dt)
      {
         if (!m_deviceTypeInfo.TryGetValue(dt, out DeviceTypeInfo dti))
         {
            return null;
         }

         return dti;
      }

      /// <summary>
      /// Any non-zero top nibble counts, so this is broader than GetOemName, which recognizes only
      /// nibble 1. Example: 0x12000072 is OEM and 0x02000072 is not.
      /// </summary>
      public static bool IsOemDevice(DeviceType deviceType)
      {
         uint OemSeg = deviceType.ToUint() & 0xF0000000;
         return OemSeg != 0;
      }

      /// <summary>
      /// Counts devices whose registered type platform is CPP14, CPP16 or CPP17, the same test
      /// IsLinuxDevice applies. The capability-reported platform from GetPlatformType is not
      /// consulted, and an empty sequence gives 0.
      /// </summary>
      public static int LinuxDeviceCount(IEnumerable<IDevice> devices)
      {
         int cnt = 0;
         foreach (var dev in devices)
         {
            DTPlatform platform = dev.TypeInfo.Platform;
            if (platform == DTPlatform.CPP14
               || platform == DTPlatform.CPP16
               || platform == DTPlatform.CPP17
               )
            {
               ++cnt;
            }
         }

         return cnt;
      }

      ///<summary>
      /// Check if it is a linux device
      ///</summary>
      public static bool IsLinuxDevice(IDevice device)
      {
         // Uses only the registered type's platform; keep the platform list in step with
         // LinuxDeviceCount.
         DTPlatform platform = device.TypeInfo.Platform;
         if (platform == DTPlatform.CPP14
            || platform == DTPlatform.CPP16
            || platform == DTPlatform.CPP17
            )
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Keeps the first type registered for a name, whereas the hardcoded adder uses the indexer
      /// and overwrites. Both feed GetType.
      /// </summary>
      public static void RegisterTypeName(string name, DeviceType deviceType)
      {
         if (!m_deviceTypeByName.ContainsKey(name))
         {
            m_deviceTypeByName.Add(name, deviceType);
         }
      }

      /// <summary>
      /// Reads one codename per line from supported_devices.txt under the configuration application
      /// root into SupportedProjects. A missing or unreadable file is logged and leaves the set as
      /// it was, possibly partly filled if the error occurs mid-file.
      /// </summary>
      static void LoadSupportedProjectsList()
      {
         String appRoot = Config.GetConfPathAppRoot();
         String fileName = appRoot + @"\supported_devices.txt";
         if (String.IsNullOrEmpty(fileName))
         {
            return;
         }

         try
         {
            // A missing file raises an exception when the reader is opened, and the catch below
            // logs it.
            TextReader tr = new StreamReader(fileName);
            String codeName = tr.ReadLine();
            while (codeName != null)
            {
               // Empty lines are skipped. Other lines are added exactly as read, including
               // surrounding spaces, and the HashSet drops repeats.
               if (codeName.Length > 0)
               {
                  SupportedProjects.Add(codeName);
               }

               codeName = tr.ReadLine();
            }

            tr.Close();
         }
         catch (Exception err)
         {
            // Only the message is logged and the exception is not rethrown, so Init continues
            // after a read error.
            Logger.LogError(String.Format("DeviceTypes:LoadSupportedProjectsList: Error read {0}: \"{1}\"", fileName, err.Message));
         }
      }

      /// <summary>
      /// Empty class that serves only as the object m_lockAdd locks on.
      /// </summary>
      public class CLock
      {
      }
   }
}
