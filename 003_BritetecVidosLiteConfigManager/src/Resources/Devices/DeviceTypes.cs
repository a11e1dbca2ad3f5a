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
   public class DeviceTypes
   {
      public static Dictionary<byte, Dictionary<ulong, DeviceType>> DeviceTypeByHidPidVid
      {
         get => m_deviceTypeByHidPidVid;
      }

      public static IReadOnlyDictionary<DeviceType, DeviceTypeInfo> DeviceTypeInfo
      {
         get => m_deviceTypeInfo;
      }

      public static HashSet<string> SupportedProjects { get; private set; } = new HashSet<string>();

      public static void Init()
      {
         // This runs first so the type collection exists before the device table is built.
         Iscsi.TypeCollection.Init();

         // The entries for 0 and 0x04000000 must exist, because GetDeviceTypeInfo indexes
         // 0x04000000 directly and returns the 0 entry as its fallback.
         AddDeviceTypeInfo(0, "Unknown", 1, DTPlatform.Unknown, DTProtocol.Unknown);
         AddDeviceTypeInfo((DeviceType)67108864, "Unknown RCPP", 2, DTPlatform.Unknown, DTProtocol.RcpPlus);

         /////////////////////////////////////////////////////////////////////
         // VideoJet former scheme devices

         // VideoJet
         AddDeviceTypeInfo((DeviceType)33554432, "VideoJet Generic", 3, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)16777232, "VideoJet H323", 4, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)16777328, "C100/VIP100", 5, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)16777392, "VideoJet 10S", 6, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)16777393, "VideoJet 10E", 7, DTPlatform.VideoJetDecoder);
         AddDeviceTypeInfo((DeviceType)16777376, "VideoJet 100S", 8, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)16777377, "VideoJet 100E", 9, DTPlatform.VideoJetDecoder);
         AddDeviceTypeInfo((DeviceType)16777312, "VideoJet 400", 10, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)16777360, "VideoJet 1000", 11, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)16777248, "VideoJet 8000/V8", 12, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)16777424, "VideoJet 8004/V8x4", 13, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)16777408, "VideoJet 8008/V8x8", 14, DTPlatform.VideoJet);

         // VIP
         AddDeviceTypeInfo((DeviceType)16777264, "VIP 10S", 15, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)16777265, "VIP 10E", 16, DTPlatform.VideoJetDecoder);
         AddDeviceTypeInfo((DeviceType)16777344, "VIP 110S", 17, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)16777345, "VIP 110E", 18, DTPlatform.VideoJetDecoder);
         AddDeviceTypeInfo((DeviceType)16777280, "VIP 1000S", 19, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)16777281, "VIP 1000E", 20, DTPlatform.VideoJetDecoder);
         AddDeviceTypeInfo((DeviceType)33554433, "VIP X1", 21, DTPlatform.VideoJet);

         // VideoJet with former scheme and project codename devices
         AddDeviceTypeInfo((DeviceType)33554438, "VideoJet X20", 30, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554455, "VideoJet X20 VCA", 31, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554442, "VideoJet X20 SN", 32, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554460, "VideoJet X20 SN VCA", 33, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554439, "VideoJet X40", 34, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554457, "Extreme Series IP", 130, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554440, "VideoJet X40 SN", 35, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554434, "VIP X2", 22, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554436, "SLOT", 27, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554437, "VideoJet X10", 28, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554447, "VIP X1600-M4", 82, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554459, "VIP X1600-M2", 83, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554453, "VIP X1600-XFM4", 84, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554448, "VIP X2E", 87, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554441, "VideoJet X10 SN", 29, DTPlatform.VideoJet);
         AddDeviceTypeInfo((DeviceType)33554540, "VIDEOJET decoder 3000", 201, DTPlatform.VideoJetDecoder);
         AddDeviceTypeInfo((DeviceType)33554435, "VIP XD", 23, DTPlatform.VideoJetDecoder);
         AddDeviceTypeInfo((DeviceType)33554451, "VIP X1600-XFMD", 86, DTPlatform.VideoJetDecoder);

         // Auto domes
         AddDeviceTypeInfo((DeviceType)33554454, "AUTODOME Easy IP", 124, DTPlatform.CPP3, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554445, "DINION-IP", 40, DTPlatform.CPP3);

         // Dinion NBx 4xx former scheme projects codenames
         AddDeviceTypeInfo((DeviceType)33554476, "DINION NBx 4xx P", 41, DTPlatform.CPP3);
         AddDeviceTypeInfo((DeviceType)33554477, "DINION NBx 4xx P IVA", 42, DTPlatform.CPP3);
         AddDeviceTypeInfo((DeviceType)33554489, "DINION NBN-921-P", 43, DTPlatform.CPP3);

         // Flexidome former scheme projects codenames
         AddDeviceTypeInfo((DeviceType)33554449, "FLEXIDOME-IP", 88, DTPlatform.CPP3);

         // VG4 AUTODOMEs
         AddDeviceTypeInfo((DeviceType)33554446, "VG4 AUTODOME MPEG-4", 63, DTPlatform.CPP3, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554478, "VG4 AUTODOME H.264", 64, DTPlatform.CPP3, DeviceFeature.PTZ);

         //AUTODOME Easy II IP
         AddDeviceTypeInfo((DeviceType)33554467, "AUTODOME Easy II IP", 125, DTPlatform.CPP3, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554468, "AUTODOME Easy II IP E", 126, DTPlatform.CPP3, DeviceFeature.PTZ);

         // AUTODOME 800
         AddDeviceTypeInfo((DeviceType)33554497, "AUTODOME JR 800 HD", 127, DTPlatform.CPP3, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554498, "AUTODOME JR 800 HD FIXED", 128, DTPlatform.CPP3, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554473, "AUTODOME 700", 129, DTPlatform.CPP3, DeviceFeature.PTZ);

         // NBC
         AddDeviceTypeInfo((DeviceType)33554458, "NBC 225 P", 131, DTPlatform.CPP3);
         AddDeviceTypeInfo((DeviceType)33554464, "NBC 255 P", 132, DTPlatform.CPP3);
         AddDeviceTypeInfo((DeviceType)33554465, "NBC 255 W", 133, DTPlatform.CPP3, DeviceFeature.WLAN);
         AddDeviceTypeInfo((DeviceType)33554494, "NBC 265 P", 134, DTPlatform.CPP3);
         AddDeviceTypeInfo((DeviceType)33554492, "NBC 265 W", 135, DTPlatform.CPP3, DeviceFeature.WLAN);

         // NDC
         AddDeviceTypeInfo((DeviceType)33554479, "NDC 225 P", 136, DTPlatform.CPP3);
         AddDeviceTypeInfo((DeviceType)33554480, "NDC 255 P", 137, DTPlatform.CPP3);
         AddDeviceTypeInfo((DeviceType)33554493, "NDC 265 P", 138, DTPlatform.CPP3);
         AddDeviceTypeInfo((DeviceType)33554495, "NDC 225 PI", 139, DTPlatform.CPP3);

         // NDN
         AddDeviceTypeInfo((DeviceType)33554488, "NDN 265 PIO", 142, DTPlatform.CPP3);

         // NTC
         AddDeviceTypeInfo((DeviceType)33554496, "NTC 255 PI", 144, DTPlatform.CPP3);
         AddDeviceTypeInfo((DeviceType)33554487, "NTC 265 PI", 145, DTPlatform.CPP3);

         // VOT
         AddDeviceTypeInfo((DeviceType)33554482, "VOT 320V", 146, DTPlatform.CPP3, DeviceFeature.Thermal);

         // NEI
         AddDeviceTypeInfo((DeviceType)33554499, "NEI-30 IR Imager", 147, DTPlatform.CPP3);

         // NEN
         AddDeviceTypeInfo((DeviceType)33554502, "NEN-65 Ex Protected", 148, DTPlatform.CPP3);

         // MIC
         AddDeviceTypeInfo((DeviceType)33554508, "MIC VIP", 149, DTPlatform.CPP3, DeviceFeature.PTZ);

         // NER
         AddDeviceTypeInfo((DeviceType)33554507, "DINION NER-L2", 52, DTPlatform.CPP3);

         // VIP X1 XF
         AddDeviceTypeInfo((DeviceType)33554462, "VIP X1 XF", 24, DTPlatform.CPP3);

         // Others
         AddDeviceTypeInfo((DeviceType)33554501, "AUTODOME 800 HD", 65, DTPlatform.CPP3, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554506, "VG5-836", 66, DTPlatform.CPP3, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554469, "VIP X1 XF E", 25, DTPlatform.CPP3);
         AddDeviceTypeInfo((DeviceType)33554472, "VIP X1 XF W", 26, DTPlatform.CPP3);
         AddDeviceTypeInfo((DeviceType)33554474, "FLEXIDOME NDx 4xx P", 89, DTPlatform.CPP3);
         AddDeviceTypeInfo((DeviceType)33554475, "FLEXIDOME NDx 4xx P IVA", 90, DTPlatform.CPP3);
         AddDeviceTypeInfo((DeviceType)33554491, "FLEXIDOME NDN-921-P", 91, DTPlatform.CPP3);

         ////////////////////////////////////
         // CPP4 devices

         AddDeviceTypeInfo((DeviceType)301989978, "RTCAM 7000S dome", 103, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554504, "FLEXIDOME IP 7000 RD", 104, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554559, "FLEXIDOME IP outdoor 5000 IR", 105, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554558, "FLEXIDOME IP indoor 5000 IR", 106, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554571, "FLEXIDOME IP panoramic 5000 MP", 119, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554827, "FLEXIDOME IP panoramic 3000", 120, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554573, "FLEXIDOME IP panoramic 5000 MP VANDAL", 121, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554829, "FLEXIDOME IP panoramic 3000", 122, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554574, "FLEXIDOME IP panoramic 5000 MP MSI", 123, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554485, "NDC 274 P", 140, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554486, "NDC 284 P", 141, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33607738, "NDN 822", 143, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554802, "MIC IP starlight 7000 HD", 150, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)301990258, "RTCAM 7000S Special PTZ", 151, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33555058, "MIC IP starlight 7000 XT", 152, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33555314, "MIC IP dynamic 7000 HD", 153, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)301990770, "RTCAM 7000D Special PTZ", 154, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33555570, "MIC IP dynamic 7000 XT", 155, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554803, "EXTEGRA IP starlight 9000 FX", 158, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33555059, "EXTEGRA IP dynamic 9000 FX", 159, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554527, "TINYON IP 2000", 160, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554528, "TINYON IP 2000 HD", 161, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554529, "TINYON IP 2000 WI", 162, DTPlatform.CPP4, DeviceFeature.WLAN);
         AddDeviceTypeInfo((DeviceType)33554549, "TINYON IP 2000 PIR", 163, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554557, "DINION IP bullet 4000 HD", 164, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554534, "DINION IP bullet 5000 HD", 165, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)301989990, "RTCAM 5000 bullet", 166, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554561, "DINION IP bullet 4000 HD", 167, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)301990017, "RTCAM 5000 bullet", 168, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554817, "DINION IP bullet 5000 HD", 169, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33555073, "DINION IP bullet 5000 HD", 170, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554553, "FLEXIDOME IP indoor 4000 HD", 174, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)301990009, "RTCAM 4000 dome", 175, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554554, "FLEXIDOME IP indoor 4000 IR", 176, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554555, "FLEXIDOME IP outdoor 4000 HD", 177, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554811, "FLEXIDOME IP outdoor 3000", 178, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554556, "FLEXIDOME IP outdoor 4000 IR", 179, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554812, "FLEXIDOME IP outdoor 3000", 180, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554532, "FLEXIDOME IP outdoor 5000 HD", 181, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554533, "FLEXIDOME IP outdoor 5000 IR", 182, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)301989989, "RTCAM 5000 dome", 183, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554536, "FLEXIDOME IP outdoor 5000 MP", 184, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554530, "FLEXIDOME IP indoor 5000 HD", 185, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554786, "FLEXIDOME IP indoor 3000", 186, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554531, "FLEXIDOME IP indoor 5000 IR", 187, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554787, "FLEXIDOME IP indoor 3000", 188, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554535, "FLEXIDOME IP indoor 5000 MP", 189, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554523, "FLEXIDOME IP micro 2000", 190, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554524, "FLEXIDOME IP micro 2000 HD", 191, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554525, "FLEXIDOME IP micro 5000 HD", 192, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554781, "FLEXIDOME IP micro 2000", 193, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554526, "FLEXIDOME IP micro 5000 MP", 194, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554782, "FLEXIDOME IP micro 2000", 195, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554538, "FLEXIDOME IP corner 9000 MP", 196, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554511, "DINION IP dynamic 7000 HD", 44, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)301989967, "RTCAM 7000D", 45, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554518, "DINION IP starlight 7000 HD", 46, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)301989974, "RTCAM 7000S", 50, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554503, "DINION IP 7000 HD", 51, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554537, "DINION imager 9000 HD", 53, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554541, "DINION 5000 HD", 56, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554552, "DINION 5000 MP", 57, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554542, "DINION 4000 HD", 58, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554514, "AUTODOME 7000 IP", 67, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554509, "AUTODOME IP 7000 HD", 68, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554765, "AUTODOME IP starlight 7000 HD", 69, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33555021, "AUTODOME IP dynamic 7000 HD", 71, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)301989965, "RTCAM 7000D PTZ", 72, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)301991757, "RTCAM 7000S PTZ", 73, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554560, "AUTODOME IP 4000 HD", 74, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554568, "AUTODOME IP 5000 HD", 75, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554569, "AUTODOME IP 5000 IR", 76, DTPlatform.CPP4, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554512, "FLEXIDOME IP dynamic 7000 RD", 92, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554521, "FLEXIDOME IP dynamic 7000 VR", 93, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)301989977, "RTCAM 7000D dome", 94, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554520, "FLEXIDOME IP 7000 VR", 95, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554519, "FLEXIDOME IP starlight 7000 RD", 96, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554522, "FLEXIDOME IP starlight 7000 VR", 97, DTPlatform.CPP4);
         AddDeviceTypeInfo((DeviceType)33554543, "VIDEOJET multi 7000", 38, DTPlatform.CPP5);
         AddDeviceTypeInfo((DeviceType)33554773, "VIDEOJET multi 4000", 39, DTPlatform.CPP5);
         AddDeviceTypeInfo((DeviceType)33554517, "VIP X16 XF E", 85, DTPlatform.CPP5);
         AddDeviceTypeInfo((DeviceType)33554565, "FLEXIDOME IP panoramic 7000 MP 180°", 107, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33554821, "FLEXIDOME IP panoramic 7000 MP 180° DEWARP", 108, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33554566, "FLEXIDOME IP panoramic 7000 MP 360°", 109, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33554822, "FLEXIDOME IP panoramic 7000 MP 360° DEWARP", 110, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33554563, "FLEXIDOME IP panoramic 7000 IC 180°", 111, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33554564, "FLEXIDOME IP panoramic 7000 IC 360°", 112, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33555077, "FLEXIDOME IP panoramic 6000 MP 180°", 113, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33555333, "FLEXIDOME IP panoramic 6000 MP 180° DEWARP", 114, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33555078, "FLEXIDOME IP panoramic 6000 MP 360°", 115, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33555334, "FLEXIDOME IP panoramic 6000 MP 360° DEWARP", 116, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33555589, "FLEXIDOME IP panoramic 6000 MP outdoor 180°", 248, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33555845, "FLEXIDOME IP panoramic 6000 MP outdoor 180° DEWARP", 249, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33555590, "FLEXIDOME IP panoramic 6000 MP outdoor 360°", 250, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33555846, "FLEXIDOME IP panoramic 6000 MP outdoor 360° DEWARP", 251, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33556101, "FLEXIDOME IP panoramic 7000 MP outdoor 180°", 254, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33556357, "FLEXIDOME IP panoramic 7000 MP outdoor 180° DEWARP", 255, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33556102, "FLEXIDOME IP panoramic 7000 MP outdoor 360°", 252, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33556358, "FLEXIDOME IP panoramic 7000 MP outdoor 360° DEWARP", 253, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33554819, "FLEXIDOME IP panoramic 6000 IC 180°", 233, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33554820, "FLEXIDOME IP panoramic 6000 IC 360°", 236, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)301990022, "RTCAM 7000 panoramic", 117, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)301990534, "SNC-HMX70", 240, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)301990790, "SNC-HMX72", 256, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)301990278, "RTCAM 7000 panoramic DEWARP", 118, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33554545, "DINION IP starlight 8000 MP", 54, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)301990001, "RTCAM 8000", 55, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33554548, "DINION IP ultra 8000 MP", 59, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33554572, "DINION IP ultra 8000 MP", 60, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)33554581, "AVIOTEC IP starlight 8000", 61, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)301990037, "Fire Eye", 237, DTPlatform.CPP6);
         AddDeviceTypeInfo((DeviceType)301990036, "RTCAM 7000D", 102, DTPlatform.CPP7);
         AddDeviceTypeInfo((DeviceType)33554577, "DINION IP starlight 7000 HD", 47, DTPlatform.CPP7);
         AddDeviceTypeInfo((DeviceType)33554833, "DINION IP starlight 6000 HD", 48, DTPlatform.CPP7);
         AddDeviceTypeInfo((DeviceType)301990033, "RTCAM 7000B", 49, DTPlatform.CPP7);
         AddDeviceTypeInfo((DeviceType)33554839, "DINION IP thermal 8000", 62, DTPlatform.CPP7, DeviceFeature.Thermal);
         AddDeviceTypeInfo((DeviceType)33555095, "DINION IP thermal 9000 RM", 271, DTPlatform.CPP7, DeviceFeature.Thermal);
         AddDeviceTypeInfo((DeviceType)33554580, "FLEXIDOME IP starlight 7000 VR", 98, DTPlatform.CPP7);
         AddDeviceTypeInfo((DeviceType)33554836, "FLEXIDOME IP starlight 6000 VR", 99, DTPlatform.CPP7);
         AddDeviceTypeInfo((DeviceType)33554590, "FLEXIDOME IP starlight 8000i", 100, DTPlatform.CPP7_3);
         // The last argument is the codename. A value of 0 for features means no feature flags are
         // set.
         AddDeviceTypeInfo((DeviceType)33554612, "FLEXIDOME IP starlight 8000i", 276, DTPlatform.CPP7_3, 0, "Atlantis13");
         AddDeviceTypeInfo((DeviceType)33554591, "FLEXIDOME IP starlight 8000i", 101, DTPlatform.CPP7_3, 0, "Atlantis13");
         AddDeviceTypeInfo((DeviceType)33554614, "FLEXIDOME IP indoor 8000i", 238, DTPlatform.CPP7_3, 0, "Interius");
         AddDeviceTypeInfo((DeviceType)33554595, "MIC IP fusion 9000i", 156, DTPlatform.CPP7_3, DeviceFeature.Thermal | DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554588, "MIC IP starlight 7000i", 157, DTPlatform.CPP7_3, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554857, "MIC IP ultra 7100i", 243, DTPlatform.CPP7_3, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33555113, "MIC IP starlight 7100i", 244, DTPlatform.CPP7_3, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554605, "DINION IP bullet 5000 HD", 239, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)33554592, "DINION IP 4000i IR", 171, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)33554593, "DINION IP 5000i IR", 172, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)33554594, "DINION IP starlight 6000i IR", 173, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)33554838, "FLEXIDOME IP 4000i", 197, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)33555094, "FLEXIDOME IP 4000i IR", 198, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)33555350, "FLEXIDOME IP 5000i", 199, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)33555606, "FLEXIDOME IP 5000i IR", 200, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)33556374, "FLEXIDOME IP 5000i IR - 5MP", 270, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)33555862, "FLEXIDOME IP starlight 5000i", 272, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)33556118, "FLEXIDOME IP starlight 5000i IR", 273, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)33554864, "FLEXIDOME IP micro 3000i", 259, DTPlatform.CPP7_3, 0, "Chopper");
         AddDeviceTypeInfo((DeviceType)33555120, "FLEXIDOME IP turret 3000i IR", 266, DTPlatform.CPP7_3, 0, "Chopper");
         AddDeviceTypeInfo((DeviceType)33555376, "FLEXIDOME IP 3000i", 267, DTPlatform.CPP7_3, 0, "Chopper");
         AddDeviceTypeInfo((DeviceType)33555888, "FLEXIDOME IP 3000i IR", 269, DTPlatform.CPP7_3, 0, "Altair 3000");
         AddDeviceTypeInfo((DeviceType)33555632, "DINION IP 3000i", 268, DTPlatform.CPP7_3, 0, "Chopper");
         AddDeviceTypeInfo((DeviceType)301991318, "SNC-EMX30", 260, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)301991574, "SNC-EMX30R", 261, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)301991830, "SNC-EMX32R", 262, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)301992086, "SNC-EMX50", 263, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)301992342, "SNC-EMX50R", 264, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)301992598, "SNC-EMX52R", 265, DTPlatform.CPP7_3);
         AddDeviceTypeInfo((DeviceType)33554609, "VIDEOJET encoder 5000", 246, DTPlatform.CPP7_3, 0, "Bumblebee");
         AddDeviceTypeInfo((DeviceType)33554589, "AUTODOME IP starlight 7000i", 70, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Kitkat2");
         AddDeviceTypeInfo((DeviceType)33554602, "AUTODOME IP starlight 7000i", 245, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Kitkat3");
         AddDeviceTypeInfo((DeviceType)33554585, "AUTODOME IP 4000i", 77, DTPlatform.CPP7_3, DeviceFeature.PTZ);
         AddDeviceTypeInfo((DeviceType)33554586, "AUTODOME IP 5000i", 78, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas3");
         AddDeviceTypeInfo((DeviceType)33554842, "AUTODOME IP starlight 5000i", 257, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas4");
         AddDeviceTypeInfo((DeviceType)33554615, "AUTODOME IP starlight 5000i - 2MP", 277, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Overhaul");
         AddDeviceTypeInfo((DeviceType)33554606, "AUTODOME IP starlight 5100i", 274, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas5");
         AddDeviceTypeInfo((DeviceType)33554617, "AUTODOME IP starlight 5100i - 4MP", 278, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Overhaul");
         AddDeviceTypeInfo((DeviceType)33554587, "AUTODOME IP 5000i IR", 79, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas3");
         AddDeviceTypeInfo((DeviceType)33554843, "AUTODOME IP starlight 5000i IR", 258, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas4");
         AddDeviceTypeInfo((DeviceType)33554616, "AUTODOME IP starlight 5000i IR - 2MP", 279, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Overhaul");
         AddDeviceTypeInfo((DeviceType)33554607, "AUTODOME IP starlight 5100i IR", 275, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Atlas5");
         AddDeviceTypeInfo((DeviceType)33554618, "AUTODOME IP starlight 5100i IR - 4MP", 280, DTPlatform.CPP7_3, DeviceFeature.PTZ, "Overhaul");

         // CPP_Embedded devices
         AddDeviceTypeInfo((DeviceType)33554470, "VJT-X20XF-E", 36, DTPlatform.CPP_ENC);
         AddDeviceTypeInfo((DeviceType)33554471, "VJT-X40XF-E", 37, DTPlatform.CPP_ENC);
         AddDeviceTypeInfo((DeviceType)33554550, "VIDEOJET connect 7000", 204, DTPlatform.CPP_ENC, DeviceFeature.Transcoder);
         AddDeviceTypeInfo((DeviceType)33554510, "VJT XTC XF", 80, DTPlatform.CPP_ENC, DeviceFeature.Transcoder);
         AddDeviceTypeInfo((DeviceType)33554515, "VIP XTC XF USB", 81, DTPlatform.CPP_ENC, DeviceFeature.Transcoder);

         // Divar IP
         AddDeviceTypeInfo((DeviceType)251658249, "DIVAR IP GARTEVO", "DIVAR IP 3000/7000", 218, DTPlatform.Gartevo);
         AddDeviceTypeInfo((DeviceType)50332412, "DIVAR IP 3000", 227, DTPlatform.Gartevo);
         AddDeviceTypeInfo((DeviceType)50333180, "DIVAR IP 7000", 231, DTPlatform.Gartevo);
         AddDeviceTypeInfo((DeviceType)50334972, "DIVAR IP 7000 R2", 232, DTPlatform.Gartevo);
         AddDeviceTypeInfo((DeviceType)251658245, "DiBos8", "DiBos", 216, DTPlatform.DiBos);
         AddDeviceTypeInfo((DeviceType)251658246, "BRS", 217, DTPlatform.DiBos);

         // DIVAR AN/network
         AddDeviceTypeInfo((DeviceType)251658247, "DVR-3000", "DIVAR AN 3000", 208, DTPlatform.DivarAN3k5k);
         AddDeviceTypeInfo((DeviceType)251658248, "DVR-5000", "DIVAR AN 5000", 209, DTPlatform.DivarAN3k5k);
         AddDeviceTypeInfo((DeviceType)251658403, "DDH3000", "DIVAR hybrid 3000", 210, DTPlatform.DivarAN3k5k);
         AddDeviceTypeInfo((DeviceType)251658405, "DRH5000", "DIVAR hybrid 5000", 211, DTPlatform.DivarAN3k5k);
         AddDeviceTypeInfo((DeviceType)251658418, "DDN2000", "DIVAR network 2000", 212, DTPlatform.DivarAN3k5k);
         AddDeviceTypeInfo((DeviceType)251658419, "DDN3000", "DIVAR network 3000", 213, DTPlatform.DivarAN3k5k);
         AddDeviceTypeInfo((DeviceType)251658421, "DRN5000", "DIVAR network 5000", 214, DTPlatform.DivarAN3k5k);

         // Divar analog
         AddDeviceTypeInfo((DeviceType)251658241, "Divar 400", "DVR-400 Series", 205, DTPlatform.DivarAnalog);
         AddDeviceTypeInfo((DeviceType)251658242, "Divar 600", "DVR-600 Series", 206, DTPlatform.DivarAnalog);
         AddDeviceTypeInfo((DeviceType)251658243, "Divar 700", 207, DTPlatform.DivarAnalog);
         AddDeviceTypeInfo((DeviceType)251658244, "Divar XF", 215, DTPlatform.DivarAnalog);

         // decoders
         AddDeviceTypeInfo((DeviceType)33554516, "VIDEOJET decoder 7000", 202, DTPlatform.DEC);
         AddDeviceTypeInfo((DeviceType)33554576, "VIDEOJET decoder 8000", 203, DTPlatform.DEC);
         AddDeviceTypeInfo((DeviceType)33554832, "VIDEOJET decoder 7513", "VIDEOJET decoder 7000", 241, DTPlatform.DEC);
         AddDeviceTypeInfo((DeviceType)33555344, "VIDEOJET decoder 7523", "VIDEOJET decoder 7523", 242, DTPlatform.DEC);
         AddDeviceTypeInfo((DeviceType)33555088, "VIDEOJET decoder 7533", "VIDEOJET decoder 7533", 247, DTPlatform.DEC);
         // Barco RCP Agent
         AddDeviceTypeInfo((DeviceType)33556995, "BarcoRCPAgent", "Barco RCP Agent", 224, DTPlatform.DEC);
         // Monitor Wall
         AddDeviceTypeInfo((DeviceType)33554686, "VIDOS Monitor", "Monitor Wall", 234, DTPlatform.DEC);
         // VIP XD HD
         AddDeviceTypeInfo((DeviceType)33554505, "VIP XD HD", 235, DTPlatform.DEC);

         // ONVIF Device
         AddDeviceTypeInfo((DeviceType)251658255, "ONVIF", 219, DTPlatform.Onvif);

         // VRM
         AddDeviceTypeInfo((DeviceType)50331900, "Storage Manager", "VRM", 221, DTPlatform.VRM);
         AddDeviceTypeInfo((DeviceType)50331897, "1200 Series IP Video Storage System", 222, DTPlatform.VRM);
         AddDeviceTypeInfo((DeviceType)50331896, "1400 Series IP Video Storage Array", 223, DTPlatform.VRM);
         AddDeviceTypeInfo((DeviceType)50332156, "DIVAR IP 2000", 225, DTPlatform.VRM);
         AddDeviceTypeInfo((DeviceType)50334460, "DIVAR IP 2000 R2", "DIVAR IP 5000", 226, DTPlatform.VRM);
         AddDeviceTypeInfo((DeviceType)50332924, "DIVAR IP 6000", 228, DTPlatform.VRM);
         AddDeviceTypeInfo((DeviceType)50334204, "DIVAR IP 6000 R2", 229, DTPlatform.VRM);
         AddDeviceTypeInfo((DeviceType)33556982, "DIVAR IP 6000 R2 PSS", 230, DTPlatform.VRM);

         // VRM-Proxy
         AddDeviceTypeInfo((DeviceType)33554683, "VRM Proxy", "Video Streaming Gateway", 220, DTPlatform.VRM_Proxy);

         // Load Remaining Device Info from Id Files
         IdJsonReader jsonReader = new IdJsonReader();
         // ID-file entries are added after the built-in list, and duplicates are skipped, so a
         // built-in entry always wins over an ID-file entry with the same type.
         if (jsonReader.Open() == true)
         {
            foreach (var xmlIdInfo in jsonReader.CreateDeviceTypeInfo())
            {
               // One ID-file entry is registered once per variant ID, each under its own composed
               // type but sharing the same info object.
               foreach (var variantId in xmlIdInfo.Value.VariantId)
               {
                  DeviceType variantType = ComposeDeviceType(xmlIdInfo.Value.ProductId, variantId);
                  AddDeviceTypeInfo(variantType, xmlIdInfo);
               }
            }

            jsonReader.Clear();
         }

         // This runs after every source has been registered, so hardware tables also cover types
         // read from the ID files.
         foreach (var kvp in m_deviceTypeInfo)
         {
            if (kvp.Value.TypeScheme == TypeSchemeEn.RcppDeviceNewScheme || kvp.Value.TypeScheme == TypeSchemeEn.RcppVrm)
            {
               byte hwId = kvp.Value.RcppHwId;
               uint variantId = kvp.Value.HwSubID;
               // New-scheme entries are indexed under variant 0, and VRM entries under their sub
               // ID. An existing key is never overwritten, so a predefined table keeps its own
               // mapping for variant 0.
               if (kvp.Value.TypeScheme == TypeSchemeEn.RcppDeviceNewScheme)
               {
                  variantId = 0;
               }

               // A predefined table is installed only when no table exists yet for that hardware
               // ID. It supplies the many variant and OEM keys that one type entry could not give.
               if (!m_deviceTypeByHidPidVid.ContainsKey(hwId))
               {
                  switch (hwId)
                  {
                     case 3: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, (DeviceType)33554435 }, { 10, (DeviceType)33556995 } }); break;
                     // Keys of the form 0x1000000 plus n carry OEM nibble 1 in bit 24, the form
                     // GetDeviceTypeInfo builds. They map to types in the 0x12000000 OEM range.
                     case 113: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, (DeviceType)33554545 }, { 3, (DeviceType)33554545 }, { 4, (DeviceType)33554545 }, { 0x1000000, (DeviceType)301990001 }, { 0x1000003, (DeviceType)301990001 }, { 0x1000004, (DeviceType)301990001 } }); break;
                     case 114: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 1, (DeviceType)33554802 }, { 5, (DeviceType)33554802 }, { 13, (DeviceType)33554802 }, { 15, (DeviceType)33554802 }, { 2, (DeviceType)33555058 }, { 4, (DeviceType)33555570 }, { 6, (DeviceType)33555058 }, { 8, (DeviceType)33555570 }, { 3, (DeviceType)33555314 }, { 7, (DeviceType)33555314 }, { 17, (DeviceType)33555314 }, { 11, (DeviceType)33555314 }, { 0x1000001, (DeviceType)301990258 }, { 0x1000005, (DeviceType)301990258 }, { 0x1000009, (DeviceType)301990258 }, { 0x1000003, (DeviceType)301990770 }, { 0x1000007, (DeviceType)301990770 }, { 0x100000B, (DeviceType)301990770 } }); break;
                     case 115: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 1, (DeviceType)33554803 }, { 3, (DeviceType)33554803 }, { 0, (DeviceType)33555059 }, { 2, (DeviceType)33555059 } }); break;
                     case 77: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, (DeviceType)33554509 }, { 1, (DeviceType)33554509 }, { 5, (DeviceType)33554509 }, { 10, (DeviceType)33554509 }, { 11, (DeviceType)33554509 }, { 6, (DeviceType)33554765 }, { 7, (DeviceType)33554765 }, { 12, (DeviceType)33554765 }, { 13, (DeviceType)33554765 }, { 15, (DeviceType)33554765 }, { 8, (DeviceType)33555021 }, { 9, (DeviceType)33555021 }, { 0x1000000, (DeviceType)301989965 }, { 0x1000009, (DeviceType)301989965 }, { 0x1000007, (DeviceType)301991757 } }); break;
                     case 101: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 3, (DeviceType)33554533 }, { 0x1000003, (DeviceType)301989989 }, { 0x1000026, (DeviceType)301989989 } }); break;
                     case 102: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 4, (DeviceType)33554534 }, { 0x1000004, (DeviceType)301989990 } }); break;
                     case 89: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 21, (DeviceType)33554521 }, { 22, (DeviceType)33554521 }, { 53, (DeviceType)33554521 }, { 0x1000016, (DeviceType)301989977 }, { 0x1000035, (DeviceType)301989977 } }); break;
                     case 90: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 24, (DeviceType)33554522 }, { 0x1000018, (DeviceType)301989978 }, { 0x1000027, (DeviceType)301989978 }, { 0x1000037, (DeviceType)301989978 }, { 0x100003D, (DeviceType)301989978 } }); break;
                     case 86: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 16, (DeviceType)33554518 }, { 32, (DeviceType)33554518 }, { 33, (DeviceType)33554518 }, { 34, (DeviceType)33554518 }, { 35, (DeviceType)33554518 }, { 56, (DeviceType)33554518 }, { 57, (DeviceType)33554518 }, { 15, (DeviceType)33554518 }, { 30, (DeviceType)33554518 }, { 31, (DeviceType)33554518 }, { 44, (DeviceType)33554518 }, { 45, (DeviceType)33554518 }, { 0x100001F, (DeviceType)301989974 }, { 0x1000023, (DeviceType)301989974 }, { 0x1000039, (DeviceType)301989974 }, { 0x100002D, (DeviceType)301989974 } }); break;
                     case 79: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 6, (DeviceType)33554511 }, { 7, (DeviceType)33554511 }, { 8, (DeviceType)33554511 }, { 29, (DeviceType)33554511 }, { 43, (DeviceType)33554511 }, { 0x100001D, (DeviceType)301989967 }, { 0x100002B, (DeviceType)301989967 } }); break;
                     case 131: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 8, (DeviceType)33554819 }, { 9, (DeviceType)33554819 } }); break;
                     case 132: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 16, (DeviceType)33554820 }, { 17, (DeviceType)33554820 } }); break;
                     // 0x3E8 to 0x3EB are 1000 to 1003 and are plain variant numbers, not
                     // OEM-tagged keys.
                     case 0x85: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, (DeviceType)33554565 }, { 4, (DeviceType)33554565 }, { 1, (DeviceType)33554821 }, { 5, (DeviceType)33554821 }, { 0x3E8, (DeviceType)33555077 }, { 0x3E9, (DeviceType)33555333 }, { 0x10, (DeviceType)33555589 }, { 0x11, (DeviceType)33555845 }, { 0x12, (DeviceType)33556101 }, { 0x13, (DeviceType)33556357 } }); break;
                     // Keys with 0x3000000 set carry OEM nibble 3 and map to types whose top
                     // nibble is 3.
                     case 0x86: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 2, (DeviceType)33554566 }, { 6, (DeviceType)33554566 }, { 3, (DeviceType)33554822 }, { 7, (DeviceType)33554822 }, { 0x3EA, (DeviceType)33555078 }, { 0x3EB, (DeviceType)33555334 }, { 20, (DeviceType)33555590 }, { 21, (DeviceType)33555846 }, { 0x16, (DeviceType)33556102 }, { 0x17, (DeviceType)33556358 }, { 0x1000006, (DeviceType)301990022 }, { 0x1000007, (DeviceType)301990278 }, { 0x3000002, (DeviceType)301990534 }, { 0x3000003, (DeviceType)301990534 }, { 0x3000006, (DeviceType)301990534 }, { 0x3000014, (DeviceType)301990790 }, { 0x3000015, (DeviceType)301990790 } }); break;
                     case 251: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, (DeviceType)33554683 }, { 3, (DeviceType)33554683 } }); break;
                     case 252: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, (DeviceType)50331900 } }); break;
                     case 121: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 7, (DeviceType)33554553 }, { 24, (DeviceType)33554553 }, { 16, (DeviceType)33554553 }, { 29, (DeviceType)33554553 }, { 0x1000010, (DeviceType)301990009 } }); break;
                     case 129: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, (DeviceType)33554561 }, { 2, (DeviceType)33554561 }, { 1, (DeviceType)33554817 }, { 0x1000001, (DeviceType)301990017 }, { 1001, (DeviceType)33555073 } }); break;
                     case 173: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 5, (DeviceType)33554605 } }); break;
                     case 85: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, (DeviceType)33554517 }, { 1, (DeviceType)33554773 } }); break;
                     case 144: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, (DeviceType)33554576 }, { 1, (DeviceType)33554832 }, { 2, (DeviceType)33555344 }, { 3, (DeviceType)33555088 } }); break;
                     case 145: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 1, (DeviceType)33554833 }, { 3, (DeviceType)33554833 }, { 7, (DeviceType)33554833 }, { 9, (DeviceType)33554833 }, { 11, (DeviceType)33554833 }, { 12, (DeviceType)33554833 }, { 13, (DeviceType)33554833 }, { 18, (DeviceType)33554833 }, { 19, (DeviceType)33554833 }, { 0x1000000, (DeviceType)301990033 }, { 0x1000002, (DeviceType)301990033 }, { 0x100000A, (DeviceType)301990033 }, { 0x100000C, (DeviceType)301990033 } }); break;
                     case 148: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 5, (DeviceType)33554836 }, { 7, (DeviceType)33554836 }, { 17, (DeviceType)33554836 }, { 15, (DeviceType)33554836 }, { 0x1000004, (DeviceType)301990036 }, { 0x1000006, (DeviceType)301990036 }, { 0x100000E, (DeviceType)301990036 }, { 0x1000010, (DeviceType)301990036 } }); break;
                     case 149: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x200000B, (DeviceType)301990037 } }); break;
                     case 150: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 40, (DeviceType)33555888 }, { 41, (DeviceType)33555888 }, { 42, (DeviceType)33555888 }, { 43, (DeviceType)33555888 }, { 4, (DeviceType)33554838 }, { 5, (DeviceType)33555094 }, { 6, (DeviceType)33554838 }, { 7, (DeviceType)33555094 }, { 14, (DeviceType)33555862 }, { 15, (DeviceType)33556118 }, { 16, (DeviceType)33555862 }, { 17, (DeviceType)33556118 }, { 18, (DeviceType)33555350 }, { 20, (DeviceType)33555350 }, { 21, (DeviceType)33555350 }, { 22, (DeviceType)33555350 }, { 23, (DeviceType)33555350 }, { 24, (DeviceType)33554838 }, { 25, (DeviceType)33555094 }, { 27, (DeviceType)33555350 }, { 28, (DeviceType)33555350 }, { 29, (DeviceType)33555350 }, { 30, (DeviceType)33555606 }, { 31, (DeviceType)33554838 }, { 34, (DeviceType)33554838 }, { 35, (DeviceType)33555094 }, { 36, (DeviceType)33554838 }, { 37, (DeviceType)33555094 }, { 60, (DeviceType)33555606 }, { 50, (DeviceType)33556374 }, { 51, (DeviceType)33556374 }, { 0x3000004, (DeviceType)301991318 }, { 0x3000005, (DeviceType)301991574 }, { 0x3000007, (DeviceType)301991830 }, { 0x300001B, (DeviceType)301992086 }, { 0x300001C, (DeviceType)301992342 }, { 0x300001E, (DeviceType)301992598 } }); break;
                     case 154: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 2, (DeviceType)33554586 }, { 3, (DeviceType)33554586 }, { 5, (DeviceType)33554842 }, { 6, (DeviceType)33554842 } }); break;
                     case 0xB7: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x1E, (DeviceType)33554615 }, { 0x1F, (DeviceType)33554615 } }); break;
                     case 0xB8: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 32, (DeviceType)33554616 } }); break;
                     case 0xB9: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 40, (DeviceType)33554617 }, { 41, (DeviceType)33554617 } }); break;
                     case 0xBA: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 42, (DeviceType)33554618 } }); break;
                     case 155: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 4, (DeviceType)33554587 }, { 7, (DeviceType)33554843 } }); break;
                     case 0x5D: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3F1, (DeviceType)33554781 }, { 0x3F2, (DeviceType)33554781 } }); break;
                     case 0x5E: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3F2, (DeviceType)33554782 } }); break;
                     case 0x62: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3F4, (DeviceType)33554786 }, { 0x3F5, (DeviceType)33554786 } }); break;
                     case 0x7B: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3FA, (DeviceType)33554811 } }); break;
                     case 0x7C: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3FB, (DeviceType)33554812 } }); break;
                     case 0x8B: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3F4, (DeviceType)33554827 } }); break;
                     case 0x8D: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3F5, (DeviceType)33554829 } }); break;
                     case 0x63: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0x3F5, (DeviceType)33554787 } }); break;
                     case 0xA9: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, (DeviceType)33554857 }, { 1, (DeviceType)33554857 }, { 0x64, (DeviceType)33554857 }, { 3, (DeviceType)33555113 }, { 4, (DeviceType)33555113 }, { 6, (DeviceType)33555113 }, { 7, (DeviceType)33555113 }, { 0x67, (DeviceType)33555113 } }); break;
                     case 0xB0: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 0, (DeviceType)33554864 }, { 1, (DeviceType)33554864 }, { 2, (DeviceType)33554864 }, { 3, (DeviceType)33554864 }, { 12, (DeviceType)33554864 }, { 13, (DeviceType)33554864 }, { 14, (DeviceType)33554864 }, { 15, (DeviceType)33554864 }, { 4, (DeviceType)33555120 }, { 5, (DeviceType)33555120 }, { 6, (DeviceType)33555120 }, { 7, (DeviceType)33555120 }, { 16, (DeviceType)33555120 }, { 17, (DeviceType)33555120 }, { 18, (DeviceType)33555120 }, { 19, (DeviceType)33555120 }, { 8, (DeviceType)33555888 }, { 9, (DeviceType)33555888 }, { 10, (DeviceType)33555632 }, { 11, (DeviceType)33555632 } }); break;
                     case 0x97: AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { 50, (DeviceType)33554839 }, { 51, (DeviceType)33554839 }, { 52, (DeviceType)33554839 }, { 53, (DeviceType)33554839 }, { 60, (DeviceType)33554839 }, { 61, (DeviceType)33554839 }, { 62, (DeviceType)33554839 }, { 64, (DeviceType)33554839 }, { 65, (DeviceType)33554839 }, { 66, (DeviceType)33554839 }, { 67, (DeviceType)33554839 }, { 0, (DeviceType)33555095 } }); break;
                  }
               }

               if (m_deviceTypeByHidPidVid.TryGetValue(hwId, out Dictionary<ulong, DeviceType> dict))
               {
                  if (!dict.ContainsKey(variantId))
                  {
                     dict.Add(variantId, kvp.Value.DeviceType);
                  }
               }
               else
               {
                  AddDevTypeByPidVid(hwId, new Dictionary<ulong, DeviceType> { { variantId, kvp.Value.DeviceType } });
               }
            }
         }

         LoadSupportedProjectsList();
      }

      /// <summary>
      /// This returns false and leaves the existing entry when the type is already registered.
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

      private static void AddDeviceTypeInfo(DeviceType deviceType, string name, ushort id, DTPlatform platform, DTProtocol protocol)
      {
         if (m_deviceTypeInfo.ContainsKey(deviceType))
         {
            return;
         }

         DeviceTypeInfo item = new DeviceTypeInfo(deviceType, id, platform, name, protocol);
         m_deviceTypeInfo.Add(item.DeviceType, item);
      }

      /// <summary>
      /// The first table installed for a hardware ID is kept, and later tables for the same ID are
      /// ignored.
      /// </summary>
      private static void AddDevTypeByPidVid(byte hwID, Dictionary<ulong, DeviceType> devTypeByPidVid)
      {
         if (m_deviceTypeByHidPidVid.ContainsKey(hwID))
         {
            return;
         }

         m_deviceTypeByHidPidVid.Add(hwID, devTypeByPidVid);
      }

      private static DeviceTypeInfo AddDeviceTypeInfo(DeviceType deviceType, string name, string uiname, ushort id, DTPlatform platform,
                                                       DeviceFeature features = DeviceFeature.Unknown, string codename = "")
      {
         // Duplicate types return the first registration unchanged, so the order of the calls in
         // Init decides which name and platform win.
         if (m_deviceTypeInfo.ContainsKey(deviceType))
         {
            return m_deviceTypeInfo[deviceType];
         }

         DeviceTypeInfo info = new DeviceTypeInfo(deviceType, id, platform, name, features, codename);
         m_deviceTypeInfo.Add(info.DeviceType, info);
         // Name lookup is filled only for platforms above 1000. Camera and encoder types cannot be
         // found by name through GetType.
         if ((int)platform > 1000)
         {
            m_deviceTypeByName[name] = info.DeviceType;
            if (uiname != null)
            {
               m_deviceTypeByName[uiname] = info.DeviceType;
            }
         }

         return info;
      }

      private static DeviceTypeInfo AddDeviceTypeInfo(DeviceType deviceType, string name, ushort id, DTPlatform platform,
                                                       DeviceFeature features = DeviceFeature.Unknown, string codename = "")
      {
         if (m_deviceTypeInfo.ContainsKey(deviceType))
         {
            return m_deviceTypeInfo[deviceType];
         }

         return AddDeviceTypeInfo(deviceType, name, null, id, platform, features, codename);
      }

      private static Dictionary<DeviceType, DeviceTypeInfo> m_deviceTypeInfo = new Dictionary<DeviceType, DeviceTypeInfo>();
      private static Dictionary<byte, Dictionary<ulong, DeviceType>> m_deviceTypeByHidPidVid = new Dictionary<byte, Dictionary<ulong, DeviceType>>();
      private static Dictionary<string, DeviceType> m_deviceTypeByName = new Dictionary<string, DeviceType>();
      private static CLock m_lockAdd = new CLock();

      /// <summary>
      /// This is the only add path that takes m_lockAdd. The private overloads used by Init write
      /// without it, so Init is expected to finish before any concurrent use.
      /// </summary>
      public static bool AddDeviceTypeInfo(DeviceTypeInfo dti)
      {
         lock (m_lockAdd)
         {
            if (m_deviceTypeInfo.ContainsKey(dti.DeviceType))
            {
               return false;
            }

            // A new dictionary is built and swapped in instead of adding to the live one, so a
            // caller still enumerating the old DeviceTypeInfo instance does not fail with a
            // collection-modified error.
            Dictionary<DeviceType, DeviceTypeInfo> newDictionary = new Dictionary<DeviceType, DeviceTypeInfo>(m_deviceTypeInfo) { { dti.DeviceType, dti } };

            m_deviceTypeInfo = newDictionary;

            // Only new-scheme types are indexed by hardware and variant here. VRM-scheme types are
            // indexed only in Init.
            if (dti.TypeScheme == TypeSchemeEn.RcppDeviceNewScheme)
            {
               uint variantId = dti.HwSubID;
               Dictionary<ulong, DeviceType> dict = null;
               // An existing per-hardware table is mutated in place. Only a new hardware ID causes
               // the outer dictionary to be copied and swapped.
               if (m_deviceTypeByHidPidVid.TryGetValue(dti.RcppHwId, out dict))
               {
                  // The first type registered for a hardware and variant pair keeps it. Later
                  // duplicates are added to m_deviceTypeInfo but are not reachable through the
                  // hardware table.
                  if (!dict.ContainsKey(variantId))
                  {
                     dict.Add(variantId, dti.DeviceType);
                  }
               }
               else
               {
                  Dictionary<byte, Dictionary<ulong, DeviceType>> regDictionary = new Dictionary<byte, Dictionary<ulong, DeviceType>>(m_deviceTypeByHidPidVid);
                  dict = new Dictionary<ulong, DeviceType> { { variantId, dti.DeviceType } };
                  regDictionary.Add(dti.RcppHwId, dict);
                  m_deviceTypeByHidPidVid = regDictionary;
               }
            }

            return true;
         }
      }

      public static DeviceType CreateNewDeviceType(string HWVersion, uint productID, uint variantID, string typeName, XmlDeviceDetails xmlDeviceDetails,
                                                    ConfCapabilityList deviceCapability = null)
      {
         // HWVersion is parsed as ASCII hex into the 32-bit hardware version used by the scheme
         // checks.
         uint hwVersion = Ut.ParseAsciiHex(HWVersion);
         return CreateNewDeviceType(hwVersion, productID, variantID, typeName, xmlDeviceDetails, deviceCapability);
      }

      ///<summary>
      /// Create a new device type
      /// HwVersion = rcpp hw id
      ///</summary>
      private static DeviceType CreateNewDeviceType(uint hwVersion, uint productID, uint variantID, string typeName, XmlDeviceDetails xmlDeviceDetails, ConfCapabilityList deviceCapability)
      {
         // A hardware version of 0 cannot be resolved and is never registered.
         if (hwVersion == 0)
         {
            return DeviceType.Unknown;
         }

         DeviceType dt = GetDeviceType(hwVersion, productID, variantID, typeName);
         if (DeviceTypeInfo.ContainsKey(dt) == true)
         {
            return dt;
         }

         // assigning a proper name
         if (typeName != null)
         {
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

         DeviceTypeInfo newDti = new DeviceTypeInfo(dt, 0, DTPlatform.Unknown, typeName);
         if (DeviceTypeInfo.ContainsKey(newDti.DeviceType) == false)
         {
            // This returns Unknown if another thread registered the same type between the check
            // and the add.
            if (!AddDeviceTypeInfo(newDti))
            {
               return DeviceType.Unknown;
            }

            if (CmLog.Active.HasFlag(LoggingCategory.System))
            {
               CmLog.Log(LoggingType.OperativeLow,
                   "Created new device type: " + newDti.Name + ", RcppHwId: " + string.Format("0x{0:X2}", newDti.RcppHwId));
            }
         }

         return newDti.DeviceType;
      }

      public static DeviceType ComposeDeviceType(uint productID, uint variantID)
      {
         // This moves the vendor/OEM nibble of the variant ID (bits 24 to 27) into the top nibble
         // of the device type, where GetOemName and IsOemDevice read it.
         uint t1 = ((variantID & 0xF000000) << 4);

         // The composed value keeps the product ID in bits 8 to 23, the low byte of the variant ID
         // in bits 0 to 7, the 0x06000000 scheme marker, and moves variant bits 24 to 27 up into
         // the top nibble. For example, productID 0x12 with variantID 0x01000003 gives 0x10000000
         // | 0x06000000 | 0x1200 | 0x03 = 0x16001203. Variant bits 8 to 23 and 28 to 31 are
         // dropped, so variants that differ only there compose to the same type.
         return (DeviceType)((DeviceTypeConverters.ToUint((DeviceType)100663296)) | (productID << 8) | (variantID & 0xFF) | t1);
      }

      public static DeviceType GetDeviceType(uint hwVersion, uint productID = 0, uint variantID = 0, string typeName = "",
                                              DTPlatform platform = DTPlatform.Unknown, DeviceFeature features = DeviceFeature.Unknown)
      {
         DeviceType dtr = DeviceType.Unknown;
         byte hwVer = 0;
         DeviceTypeInfo potionalDti = null;

         // A product ID of 0 skips the composed lookup entirely and resolves by hardware version
         // only.
         if (productID > 0)
         {
            DeviceType potionalDeviceType = ComposeDeviceType(productID, variantID);
            if (m_deviceTypeInfo.TryGetValue(potionalDeviceType, out potionalDti))
            {
               return potionalDti.DeviceType;
            }

            DeviceType composedDtCommon = ComposeDeviceType(productID, 0);
            // When only the product is known and not this variant, a variant entry is cloned from
            // the product's base entry (variant 0) and registered, so the next lookup hits the
            // cache.
            if (m_deviceTypeInfo.TryGetValue(composedDtCommon, out DeviceTypeInfo composedCommon))
            {
               if (String.IsNullOrEmpty(typeName))
               {
                  typeName = composedCommon.Name;
               }

               potionalDti = new DeviceTypeInfo(composedCommon, variantID, typeName, composedCommon.Platform);
               AddDeviceTypeInfo(potionalDti);
               return potionalDti.DeviceType;
            }
            else
            {
               // A guessed type is prepared only for CPP4-family platforms. It is not registered
               // yet, because the hardware lookup below may still give a better match.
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

         // Hardware versions with the top nibble 0xF use the new scheme, where the RCPP hardware
         // ID is in bits 8 to 15. For example, 0xF0007100 gives hwVer 0x71.
         if ((hwVersion & 0xF0000000) == 0xF0000000)
         {
            // HwId is new scheme

            uint hwVerTmp = hwVersion & 0xff00;
            hwVer = (byte)(hwVerTmp >> 8);

            ulong variantIDL = (ulong)variantID;

            if (m_deviceTypeByHidPidVid.TryGetValue(hwVer, out Dictionary<ulong, DeviceType> dt))
            {
               dt.TryGetValue(variantIDL, out dtr);
            }
            else if (m_deviceTypeByHidPidVid.TryGetValue(255, out dt))
            {
               dt.TryGetValue(variantIDL, out dtr);
            }

            // If it is a RCPP device w. unknown productID/variantID, treat as Genuine VJ device by default
            if ((uint)dtr == 0)
            {
               // With no match, a generic type is built. Hardware 252 goes into the 0x03000000
               // segment and the rest into 0x02000000, with the OEM nibble moved up as in
               // ComposeDeviceType. For example, hwVer 0x71 with variant 0x01000005 gives
               // 0x12000071.
               uint vjOrVrmSeg = (hwVer == 252) ? 0x03000000u : 0x02000000u;
               uint variantIdTmp = (variantID & 0xF000000) << 4;
               dtr = (DeviceType)(variantIdTmp | vjOrVrmSeg | hwVer);
            }
         }
         else
         {
            // In the former scheme the hardware ID is the top byte. The single value 0x100 is
            // mapped to hardware ID 1 rather than 0, which the top byte would give. For example,
            // 0x71000000 gives type 0x01000071.
            if (hwVersion == 0x100)
            {
               hwVer = 0x01;
            }
            else
            {
               uint hwVerTmp = hwVersion & 0xff000000;
               hwVer = (byte)(hwVerTmp >> 24);
            }

            dtr = (DeviceType)(0x01000000 | hwVer);
         }

         if (potionalDti != null)
         {
            // The composed product type is only registered and returned when the hardware lookup
            // produced nothing or only the generic "Unknown RCPP" type. A concrete hardware match
            // wins over it.
            if ((uint)dtr == 0 || dtr == (DeviceType)67108864)
            {
               AddDeviceTypeInfo(potionalDti);
               return potionalDti.DeviceType;
            }
         }

         return dtr;
      }

      public static byte GetRcppHwId(uint hwVersion)
      {
         byte res = 0;
         // This uses the same scheme rules as GetDeviceType. New scheme uses bits 8 to 15, former
         // scheme uses the top byte, and 0x100 maps to 1.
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

      public static DeviceType GetType(string type)
      {
         if (!m_deviceTypeByName.ContainsKey(type))
         {
            // Names that were never registered give "Unknown RCPP" rather than Unknown.
            return (DeviceType)67108864;
         }

         return m_deviceTypeByName[type];
      }

      public static DeviceType GetTypeFromOEM(DeviceType type)
      {
         // This clears the OEM nibble (bits 28 to 31) and bits 16 to 23. For example, 0x12000071
         // gives 0x02000071.
         return (DeviceType)(type.ToUint() & 0x0F00FFFF);
      }

      public static string GetTypeString(DeviceType type)
      {
         if (m_deviceTypeInfo.ContainsKey(type))
         {
            return m_deviceTypeInfo[type].Name;
         }

         return "Unknown";
      }

      public static DeviceType GetTypeFromGUIString(string type)
      {
         // If no name matches, the result is the default key, 0. If several entries share a name,
         // such as the bullet or panoramic models, the one returned is whichever the enumeration
         // reaches first.
         return m_deviceTypeInfo.FirstOrDefault(x => (x.Value.Name == type)).Key;
      }

      public static DeviceTypeInfo GetDeviceTypeInfo(DeviceType type)
      {
         lock (m_lockAdd)
         {
            if (m_deviceTypeInfo.ContainsKey(type))
            {
               return m_deviceTypeInfo[type];
            }

            uint deviceTypeIn = type.ToUint();
            uint devVendorOem = deviceTypeIn & 0xF0000000;
            // The key is rebuilt in the same form the per-hardware tables use, with the OEM nibble
            // at bit 24 and the byte from bits 8 to 15 below it. For example, type 0x12000371
            // gives hwId 0x71, scheme 2 and key 0x01000003, which is the form of the 0x1000003
            // entries in the Init tables.
            uint vendorOemKey = (((deviceTypeIn & 0xff00) >> 8) | (devVendorOem >> 4));
            uint hwId = deviceTypeIn & 0xff;
            uint type_scheme = (deviceTypeIn & 0xf000000) >> 24;

            if (type_scheme != (uint)TypeSchemeEn.RcppDeviceNewScheme && type_scheme != (uint)TypeSchemeEn.RcppVrm)
            {
               // Only new-scheme and VRM types can be resolved through the hardware tables. Any
               // other unregistered type gets the entry registered under DeviceType.Unknown, which
               // is null if Init has not run.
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
               return m_deviceTypeInfo[(DeviceType)67108864];
            }

            // Now find the offical device type by HardwareId and OemVendorId
            DeviceType vendorIsVJ = (DeviceType)(DeviceTypeConverters.ToUint(hardwareTypes.Values.First()) | devVendorOem);
            if (m_deviceTypeInfo.TryGetValue(vendorIsVJ, out DeviceTypeInfo vjInfo))
            {
               DeviceTypeInfo ndt = new DeviceTypeInfo(vjInfo, vendorOemKey, "", DTPlatform.Unknown);
               // add new device type
               m_deviceTypeInfo[ndt.DeviceType] = ndt;
               if (!hardwareTypes.ContainsKey(vendorOemKey))
               {
                  hardwareTypes.Add(vendorOemKey, ndt.DeviceType);
               }

               return ndt;
            }

            return m_deviceTypeInfo[(DeviceType)67108864];
         }
      }

      public static DTPlatform GetPlatformType(IDevice device)
      {
         if (device == null)
         {
            return DTPlatform.Unknown;
         }

         // A platform reported in the device capabilities overrides the static type table, except
         // for the value Other.
         if (device.Capabilities != null && device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities rcppCapabilities) && rcppCapabilities.PlatformType != DTPlatform.Other)
         {
            return rcppCapabilities.PlatformType;
         }

         return device.TypeInfo.Platform;
      }

      public static OemName GetOemName(DeviceType type)
      {
         // Only top nibble 1 is mapped to an OEM name. Other nonzero nibbles still count as OEM in
         // IsOemDevice but give None here.
         uint tmp = type.ToUint() & 0xF0000000;
         if (tmp == 0x10000000)
         {
            return OemName.RTEC;
         }

         return OemName.None;
      }

      public static DeviceTypeInfo GetDeviceTypeInfoByType(DeviceType dt)
      {
         if (!m_deviceTypeInfo.TryGetValue(dt, out DeviceTypeInfo dti))
         {
            return null;
         }

         return dti;
      }

      public static bool IsOemDevice(DeviceType deviceType)
      {
         uint OemSeg = deviceType.ToUint() & 0xF0000000;
         // Any nonzero top nibble counts as OEM, so generic types built with an OEM variant also
         // count as OEM.
         return OemSeg != 0;
      }

      public static int LinuxDeviceCount(IEnumerable<IDevice> devices)
      {
         int cnt = 0;
         foreach (var dev in devices)
         {
            DTPlatform platform = dev.TypeInfo.Platform;
            // This must stay in step with IsLinuxDevice, which checks the same three platforms.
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
         // This assumes device and its TypeInfo are not null.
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

      public static void RegisterTypeName(string name, DeviceType deviceType)
      {
         // The first registration of a name wins, and later calls with the same name are ignored.
         if (!m_deviceTypeByName.ContainsKey(name))
         {
            m_deviceTypeByName.Add(name, deviceType);
         }
      }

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
            TextReader tr = new StreamReader(fileName);
            String codeName = tr.ReadLine();
            while (codeName != null)
            {
               // Blank lines are skipped, and duplicate codenames collapse in the set.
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
            Logger.LogError(String.Format("DeviceTypes:LoadSupportedProjectsList: Error read {0}: \"{1}\"", fileName, err.Message));
         }
      }

      /// <summary>
      /// The instance is used only as the monitor for lock statements.
      /// </summary>
      public class CLock
      {
      }
   }
}
