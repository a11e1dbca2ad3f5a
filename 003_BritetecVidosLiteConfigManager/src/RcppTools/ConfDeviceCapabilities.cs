using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Device capabilities.
    /// </summary>
    /// <remarks>
    /// Device capabilities interogated by the RCP+ command 0x1073
    /// Note: Do not remove or modify Tags. More Tags may be added later.
    /// The tag structure is defined by the firmware and it is the primary means of communication.
    /// </remarks>
    public class ConfDeviceCapabilities : IReflectionAware
    {
        /// <summary>
        /// TAG_LIST
        /// </summary>
        public enum TagsEn
        {
            // the numbers below specify the TAG ID.

            // <summary>
            // TAG_DEVICE_TYPE
            // </summary>
            DeviceType = 1,                 //(value 0-Other, 1-Encoder, 2-Camera, 3-Transcoder, 4-VRM ... etc. see Values:DeviceTypes)
            // <summary>
            // PtzCamera
            // </summary>
            PtzCamera,				        // u8
            // <summary>
            // RoiCamera
            // </summary>
            RoiCamera,                      //	u8
            // <summary>
            // AutoTracker
            // </summary>
            AutoTracker,                    //	u8
            // <summary>
            // NbrVideoIn
            // </summary>
            NbrVideoIn,                     //	u16
            // <summary>
            // NbrTranscoder
            // </summary>
            NbrTranscoder,                  //	u16
            // <summary>
            // NbrAudioIn
            // </summary>
            NbrAudioIn,				        // u16
            // <summary>
            // NbrAudioOut
            // </summary>
            NbrAudioOut,                    // 	u16

            // <summary>
            // AudioOptions
            // </summary>
            AudioOptions,                   //		u32

            // <summary>
            // EPtz
            // </summary>
            EPtz,                           //  u8			digital PTZ

            // <summary>
            // ImagePipeFeaturesOld
            // </summary>
            ImagePipeFeaturesOld,           //	byte[]		ImagePipe: List of existing image pipes (OBSOLETE)
            // <summary>
            // BestFace
            // </summary>
            BestFace,                       //	u8          Best Face Feature available
            // <summary>
            // PlatformType
            // </summary>
            PlatformType,                   //		u8
            // <summary>
            // BicomDome
            // </summary>
            BicomDome,                      //  u8

            // <summary>
            // FPGA
            // </summary>
            FPGA,                           // 	u8

            // <summary>
            // Vout
            // </summary>
            Vout,                           // u8

            // <summary>
            // Heater
            // </summary>
            Heater,                         //	u8

            // <summary>
            // SerialPort
            // </summary>
            SerialPort,                     //	u8

            // <summary>
            // NTCIP
            // </summary>
            NTCIP,                          //	u8

            // <summary>
            // Replay
            // </summary>
            Replay,                         // 	u32

            // <summary>
            // GB28181
            // </summary>
            GB28181,                        //	u8

            // <summary>
            // FontSupport
            // </summary>
            FontSupport,				// 	byte[]

            // <summary>
            // Recorder
            // </summary>
            Recorder,				        // 	byte[]

            // <summary>
            // PtzOnClient
            // </summary>
            PtzOnClient,                    //	u8

            // <summary>
            // VirtualLines
            // </summary>
            VirtualLines,                   //	u32

            // <summary>
            // DptzStaticCaps
            // </summary>
            DptzStaticCaps,                 //	byte[]
			
            // <summary>
            // MaxDecResolution
            // </summary>
            MaxDecResolution,	            //	byte[]
			
            // <summary>
            // MaxSubviews
            // </summary>
            MaxSubviews,                    //	ui32  		max possible avalaible nmbr of substreams
            // <summary>
            // FireDetection
            // </summary>
            FireDetection,                  //	u8			0-No; 1-StandardMode; 2-ExpertMode
            // <summary>
            // FWUploadSignature
            // </summary>
            FWUploadSignature,              //	u8			CPP-ENC, 0-false, 1-true
            // <summary>
            // ImagePipeFeatures
            // </summary>
            ImagePipeFeatures,              //	byte[]		ImagePipe: List of existing image pipes
            // <summary>
            // ClusteredDevice
            // </summary>
            ClusteredDevice,                //	u8			0-false, 1-true
            // <summary>
            // PIR
            // </summary>
            PIR,                            //	u32			PIR(0)
            // <summary>
            // AmbientLightDetect
            // </summary>
            AmbientLightDetect,             // u8
            // <summary>
            // SupportSudoUrl
            // </summary>
            SupportSudoUrl,                 //	u8  		0 -false, 1-true
            // <summary>
            // IsInForcePwdMode
            // </summary>
            IsInForcePwdMode,               //	u8  		0 -false, 1-true
            // <summary>
            // IsPTZInVCD
            // </summary>
            IsPTZInVCD,                     //	u8  		0 -false, 1-true
            // <summary>
            // CoderSpecEncProf
            // </summary>
            CoderSpecEncProf,               //	u8  		0 -false, 1-true
            // <summary>
            // PoeBaseClass
            // </summary>
            PoeBaseClass,                   //  u8			0-Class 0, 1-Class 1, 2-Class 2, 3-Class 3, 4-Class 4, 255- no PoE support
            // <summary>
            // SodDetectionAvailable
            // </summary>
            SodDetectionAvailable,          //  u8
            // <summary>
            // ISCSISupport
            // </summary>
            ISCSISupport = 42,              //  u32
            // <summary>
            // IndividualEncoderOperationModeConfig
            // </summary>
            IndividualEncoderOperationModeConfig,   //  u16
            // <summary>
            // WiFi
            // </summary>
            WiFi,                           //  u8  		0 -false, 1-true
            // <summary>
            // CMount
            // </summary>
            CMount,                         //  u8  		0 -false, 1-true
            // <summary>
            // TcEncH265
            // </summary>
            TcEncH265,                      //  u8  		0 -false, 1-true
            // <summary>
            // NetDynamic
            // </summary>
            NetDynamic,                     //  u8
            // <summary>
            // AmazonKinesis
            // </summary>
            AmazonKinesis,                  //  u8  		0 -false, 1-true
            // <summary>
            // AmazonS3
            // </summary>
            AmazonS3,                       //  u8  		0 -false, 1-true
            // <summary>
            // RcpUdpPayloadEncryption
            // </summary>
            RcpUdpPayloadEncryption,        //  u8  		0 -false, 1-true
            // <summary>
            // ImuTag
            // </summary>
            ImuTag,                         //  u32
            // <summary>
            // CloudWatchSupport
            // </summary>
            CloudWatchSupport,              //  u8  		0 -false, 1-true
            // <summary>
            // CalibrationLineDependencies
            // </summary>
            CalibrationLineDependencies,    //  Cpp14CalibrationDependencies
            // <summary>
            // AccountTypeSupport
            // </summary>
            AccountTypeSupport,             // u32  		0 -false, 1-true
            // <summary>
            // DynSceneCtrlOptionsTag
            // </summary>
            DynSceneCtrlOptionsTag,         //  u8  		0 -false, 1-true
            // <summary>
            // SupportReferenceOrientation
            // </summary>
            SupportReferenceOrientation,    // u8  		0 -false, 1-true
            // <summary>
            // IsSastSystem
            // </summary>
            IsSastSystem,                   //  u8  		0 -false, 1-true
            // <summary>
            // EncBaseOperationModeType
            // </summary>
            EncBaseOperationModeType,       //  u8 (0-Other, 1-Automatic Mode, 2-Protected Mode, Only static capability tags are allowed.)
            // <summary>
            // DeveloperModeAllowed
            // </summary>
            DeveloperModeAllowed,           //  u8  		0 -false, 1-true, 
            // <summary>
            // DeveloperModeEnabled
            // </summary>
            DeveloperModeEnabled,           //  u8  		0 -false, 1-true, 
            // <summary>
            // RetailAanalytics
            // </summary>
            RetailAanalytics,               // u8  		0 -false, 1-true, 
            // <summary>
            // RawFirImage
            // </summary>
            RawFirImage,                    // u8  		0 -false, 1-true, 
            // <summary>
            // TransDataOverIPAvail
            // </summary>
            TransDataOverIPAvail,           //  u8  		0 -false, 1-true, 
            // <summary>
            // UPNPSupport
            // </summary>
            UPNPSupport,                    //  u8  		0 -false, 1-true, 
            // <summary>
            // SmartSearchOptions
            // </summary>
            SmartSearchOptions,             //  u32  		(ST SmartSearchOptions)  
            // <summary>
            // SupportReferenceImageCheck
            // </summary>
            SupportReferenceImageCheck,     // u8  		 
            // <summary>
            // StreamPriorityStreams
            // </summary>
            StreamPriorityStreams,          //  u32
            // <summary>
            // VcaOverlay
            // </summary>
            VcaOverlay,                     //  u8
            // <summary>
            // SupportBrightnessCheck
            // </summary>
            SupportBrightnessCheck,         // u8  		  
            // <summary>
            // SupportCBSLicensing
            // </summary>
            SupportCBSLicensing,            //  u8
            // <summary>
            // AudioAI
            // </summary>
            AudioAI,                        // u8  		 
            // <summary>
            // NumberOfExternalUsbPorts
            // </summary>
            NumberOfExternalUsbPorts,       // u16  		 
            // <summary>
            // IVAPackList
            // </summary>
            IVAPackList,                    // IVAPackList  
            // <summary>
            // BlurringSupported
            // </summary>
            BlurringSupported,              // u16  		 
            // <summary>
            // BlurringFeatures
            // </summary>
            BlurringFeatures,               // u16
            // <summary>
            // SupportAutoCalibration
            // </summary>
            SupportAutoCalibration,         // u16  		 
            // <summary>
            // SupportStealthMode
            // </summary>
            SupportStealthMode,             // u16  		 
            // <summary>
            // DeviceOptimizationProfiles
            // </summary>
            DeviceOptimizationProfiles,     // u32
            // <summary>
            // VideoSourceType
            // </summary>
            VideoSourceType,                // u32 (value 0 - OpticalVideo, 1 - ThermalVideo, 2..n - values reserved for future use)
            // <summary>
            // Profile0Enabled
            // </summary>
            Profile0Enabled                 //  u8        
        }

        /// <summary>
        /// <para> BEST_FACE_NO
        /// BEST_FACE_STANDARD_MODE
        /// BEST_FACE_EXPERT_MODE</para>
        /// </summary>
        public enum FireDetectionEn : byte
        {
            /// <summary>
            /// <para> BEST_FACE_NO</para>
            /// </summary>
            No = 0,
            /// <summary>
            /// <para> BEST_FACE_STANDARD_MODE</para>
            /// </summary>
            StandardMode = 1,
            /// <summary>
            /// <para> BEST_FACE_EXPERT_MODE</para>
            /// </summary>
            ExpertMode = 2
        }

        /// <summary>
        /// <para> DEVICE_TYPE_OTHER
        /// DEVICE_TYPE_ENCODER
        /// DEVICE_TYPE_CAMERA
        /// DEVICE_TYPE_TRANSCODER
        /// DEVICE_TYPE_VRM
        /// DEVICE_TYPE_DECODER
        /// DEVICE_TYPE_STREAMING_GATEWAY
        /// DEVICE_TYPE_STORAGE</para>
        /// </summary>
        public enum DeviceTypeEn
        {
            /// <summary>
            /// <para> DEVICE_TYPE_OTHER</para>
            /// </summary>
            Other = 0,
            /// <summary>
            /// <para> DEVICE_TYPE_ENCODER</para>
            /// </summary>
            Encoder = 1,
            /// <summary>
            /// <para> DEVICE_TYPE_CAMERA</para>
            /// </summary>
            Camera = 2,
            /// <summary>
            /// <para> DEVICE_TYPE_TRANSCODER</para>
            /// </summary>
            Transcoder = 3,
            /// <summary>
            /// <para> DEVICE_TYPE_VRM</para>
            /// </summary>
            VRM = 4,
            /// <summary>
            /// <para> DEVICE_TYPE_DECODER</para>
            /// </summary>
            Decoder = 5,
            /// <summary>
            /// <para> DEVICE_TYPE_STREAMING_GATEWAY</para>
            /// </summary>
            StreamingGateway = 6,
            /// <summary>
            /// <para> DEVICE_TYPE_STORAGE</para>
            /// </summary>
            Storage = 8
        }

        /// <summary>
        /// <para> POE_CLASS_0
        /// POE_CLASS_1
        /// POE_CLASS_2
        /// POE_CLASS_3
        /// POE_CLASS_4
        /// POE_CLASS_255</para>
        /// </summary>
        public enum PoeBaseClassEn
        {
            /// <summary>
            /// <para> POE_CLASS_0</para>
            /// </summary>
            [Description("Class 0")]
            Class_0 = 0x00,
            /// <summary>
            /// <para> POE_CLASS_1</para>
            /// </summary>
            [Description("Class 1")]
            Class_1 = 0x01,
            /// <summary>
            /// <para> POE_CLASS_2</para>
            /// </summary>
            [Description("Class 2")]
            Class_2 = 0x02,
            /// <summary>
            /// <para> POE_CLASS_3</para>
            /// </summary>
            [Description("Class 3")]
            Class_3 = 0x03,
            /// <summary>
            /// <para> POE_CLASS_4</para>
            /// </summary>
            [Description("Class 4")]
            Class_4 = 0x04,
            /// <summary>
            /// <para> POE_CLASS_255</para>
            /// </summary>
            [Description("No PoE")]
            No_PoE = 0xFF
        }

        /// <summary>
        /// <para> EVO_ISCSI_NOT_SUPPORTED
        /// EVO_ISCSI_NetApp_E2800
        /// EVO_ISCSI_Multipathing        </para>
        /// </summary>
        public enum IscsiSupportEn
        {
            /// <summary>
            /// <para> EVO_ISCSI_NetApp_E2800</para>
            /// </summary>
            [Description("NetApp E2800")]
            NetApp_E2800 = 0x1,
            /// <summary>
            /// <para> EVO_ISCSI_Multipathing        </para>
            /// </summary>
            [Description("Multipathing")]
            Multipathing = 0x2
        }

        /// <summary>
        /// <para> CAP_WIFI_NO
        /// CAP_WIFI_STATION
        /// CAP_WIFI_ACCESS_POINT</para>
        /// </summary>
        public enum WiFiEn : byte
        {
            /// <summary>
            /// <para> CAP_WIFI_NO</para>
            /// </summary>
            [Description("No")]
            No = 0,
            /// <summary>
            /// <para> CAP_WIFI_STATION</para>
            /// </summary>
            [Description("Station")]
            Station = 1,
            /// <summary>
            /// <para> CAP_WIFI_ACCESS_POINT</para>
            /// </summary>
            [Description("Access point")]
            AccesPoint = 2
        }

        /// <summary>
        /// <para> STREAMPRIORITY_STREAM_4
        /// STREAMPRIORITY_STREAM_3
        /// STREAMPRIORITY_STREAM_2
        /// STREAMPRIORITY_STREAM_1</para>
        /// </summary>
        public enum StreamPriorityStreamsEn
        {
            /// <summary>
            /// <para> STREAMPRIORITY_STREAM_4</para>
            /// </summary>
            Stream4 = 0x8,
            /// <summary>
            /// <para> STREAMPRIORITY_STREAM_3</para>
            /// </summary>
            Stream3 = 0x4,
            /// <summary>
            /// <para> STREAMPRIORITY_STREAM_2</para>
            /// </summary>
            Stream2 = 0x2,
            /// <summary>
            /// <para> STREAMPRIORITY_STREAM_1</para>
            /// </summary>
            Stream1 = 0x1
        }

        /// <summary>
        /// <para> SSO_TEXTSEARCH_IN_ALARMLAYER
        /// SSO_RECORDED_ALARMS
        /// SSO_BESTFACE
        /// SSO_LINECROSSING
        /// SSO_OBJECTINFIELD
        /// SSO_ANYMOTION</para>
        /// </summary>
        public enum SmartSearchOptionsEn
        {
            /// <summary>
            /// <para> SSO_TEXTSEARCH_IN_ALARMLAYER</para>
            /// </summary>
            TextSearchInAlarmlayer = 0x20,
            /// <summary>
            /// <para> SSO_RECORDED_ALARMS</para>
            ///  </summary>
            RecordedAlarms = 0x10,
            /// <summary>
            /// <para>SSO_BESTFACE</para>
            /// </summary>
            BestFace = 0x08,
            /// <summary>
            /// <para> SSO_LINECROSSING</para>
            ///  </summary>
            LineCrossing = 0x04,
            /// <summary>
            /// <para> SSO_OBJECTINFIELD</para>
            ///  </summary>
            ObjectInField = 0x02,
            /// <summary>
            /// <para> SSO_ANYMOTION</para>
            /// </summary>
            AnyMotion = 0x01
        }

        /// <summary>
        /// <para> VCA_OVERLAY_ON
        /// VCA_OVERLAY_PRIVACY_MODE
        /// VCA_OVERLAY_BLURRED_CPP13
        /// VCA_OVERLAY_BLURRED_CPP14
        /// VCA_OVERLAY_VEHICLES
        /// VCA_OVERLAY_PERSONS</para>
        /// </summary>
        public enum VcaOverlayEn : byte
        {
            /// <summary>
            /// <para> VCA_OVERLAY_ON</para>
            /// </summary>
            On = 0x1,
            /// <summary>
            /// <para> VCA_OVERLAY_PRIVACY_MODE</para>
            /// </summary>
            PrivacyMode = 0x2,
            /// <summary>
            /// <para> VCA_OVERLAY_BLURRED_CPP13</para>
            /// </summary>
            BlurredCPP13 = 0x4,
            /// <summary>
            /// <para> VCA_OVERLAY_BLURRED_CPP14</para>
            /// </summary>    
            BlurredCPP14 = 0x8,
            /// <summary>
            /// <para> VCA_OVERLAY_VEHICLES</para>
            /// </summary>
            Vehicles = 0x10,
            /// <summary>
            /// <para> VCA_OVERLAY_PERSONS</para>
            /// </summary>
            Persons = 0x20,
            FullAnonymization = 0x40,
            FaceAnonymization = 0x80,
            NONE = 0x0,
            ON = On,
            PIXEL_BLOCK = PrivacyMode,
            VEHICLE_ANONYMIZATION = Vehicles,
            PEOPLE_ANONYMIZATION = Persons,
            FULL_ANONYMIZATION = FullAnonymization,
            FACE_ANONYMIZATION = FaceAnonymization
        }

        /// <summary>
        /// <para> Platform type/class</para>
        /// </summary>
        public enum PlatformTypeEn
        {
            /// <summary>
            /// <para> CPP3</para>
            /// </summary>
            CPP3 = 1,
            /// <summary>
            /// <para> CPP4</para>
            /// </summary>
            CPP4 = 2,
            /// <summary>
            /// <para> CPP_ENC</para>
            /// </summary>
            CPP_ENC = 3,
            /// <summary>
            /// <para> CPP5</para>
            /// </summary>
            CPP5 = 4,
            /// <summary>
            /// <para> CPP6</para>
            /// </summary>
            CPP6 = 5,
            /// <summary>
            /// <para> CPP7</para>
            /// </summary>
            CPP7 = 6,
            /// <summary>
            /// <para> CPP7.3</para>
            /// </summary>
            CPP7_3 = 7,
            /// <summary>
            /// <para> CPP13</para>
            /// </summary>          
            CPP13 = 9,
            /// <summary>
            /// <para> CPP14_1</para>
            /// </summary>
            CPP14_1 = 10,
            /// <summary>
            /// <para> CPP14_2</para>
            /// </summary>
            CPP14_2 = 11,
            /// <summary>
            /// <para> CPP14_m</para>
            /// </summary>
            CPP14_m = 12,
            /// <summary>
            /// <para> CPP14_2_SMARC</para>
            /// </summary>
            CPP14_2_SMARC = 13,
            /// <summary>
            /// <para> CPP14_3</para>
            /// </summary>
            CPP14_3 = 14,
            /// <summary>
            /// <para> CPP14_1_SMARC</para>
            /// </summary>
            CPP14_1_SMARC = 15,
            /// <summary>
            /// <para> CPP16</para>
            /// </summary>
            CPP16 = 16,
            /// <summary>
            /// <para> CPP15</para>
            /// </summary>
            CPP15	        = 17,
            Other = 0xFF
        }

        /// <summary>
        /// <para> byte    enumeration - enum VideoSourceType</para>
        /// </summary>
        public enum VideoSourceTypeEn
        {
            /// <summary>
            /// <para> OpticalVideo</para>
            /// </summary>
            OpticalVideo = 0,
            /// <summary>
            /// <para> ThermalVideo</para>
            /// </summary>
            ThermalVideo = 1
        }

        /// <summary>
        /// <para>byte    enumeration - enum DeviceOptimizationProfiles</para>
        /// </summary>
        public enum DeviceOptimizationProfilesEn
        {
            /// <summary>
            /// <para>BALANCED_BIT</para>
            /// </summary>
            Balanced = 0x00000001,
            /// <summary>
            /// <para>STREAM_OPTIMIZED_BIT</para>
            /// </summary>
            StreamOptimized = 0x00000002,
            /// <summary>
            /// <para>IVA_OPTIMIZED_BIT</para>
            /// </summary>
            IvaOptimzed = 0x00000004
        }

        /// <summary>
        /// <para>bool    enumeration - enum AccountTypeSupport</para>
        /// </summary>
        public enum AccountTypeSupportEn
        {
            /// <summary>
            /// <para>NO_TYPE</para>
            /// </summary>
            NoType = 1,
            /// <summary>
            /// <para>FTP_BIT</para>
            /// </summary>
            FTP = 2,
            /// <summary>
            /// <para>DROPBOX_BIT</para>
            /// </summary>
            Dropbox = 4,
            /// <summary>
            /// <para>SMB_BIT</para>
            /// </summary>
            SMB = 8,
            /// <summary>
            /// <para>RECORD_BIT</para>
            /// </summary>
            Record = 16,
            /// <summary>
            /// <para>AWS_S3_BIT</para>
            /// </summary>
            AwsS3 = 32,
            /// <summary>
            /// <para>AMAZON_KINESIS_BIT</para>
            /// </summary>
            Kinesis = 64,
            /// <summary>
            /// <para>2 - new account type</para>
            /// </summary>
            file = 128
        }

        /// <summary>
        /// <para>u16    enumeration - enum BlurringFeatures</para>
        /// </summary>
        public enum BlurringFeaturesEn
        {
            /// <summary>
            /// <para>FIRSTBIT</para>
            /// </summary>
            Level = 0x0001,
            Color = 0x0002,
            /// <summary>
            /// <para>PIXELIZATION_LEVEL_SUPPORTED_BIT</para>
            /// </summary>
            PixelizationLevel = 0x0004
        }

        /// <summary>
        /// <para>PSpin platform support</para>
        /// </summary>
        public static HashSet<int> CPP4PlatformTypes = new HashSet<int>() { (int)PlatformTypeEn.CPP14_1, (int)PlatformTypeEn.CPP14_m, 
                                                            (int)PlatformTypeEn.CPP14_2, (int)PlatformTypeEn.CPP14_2_SMARC,
                                                            (int)PlatformTypeEn.CPP14_3};

        private byte[] m_fontSupport;

        public string AsciiHex { get; private set; } = "";

        public string Tags
        { get { return GetTags(); } }

        public DeviceTypeEn DeviceType { get; private set; }

        public bool PtzCamera { get; private set; }

        public bool RoiCamera { get; private set; }

        public bool AutoTracker { get; private set; }

        public int NbrVideoIn { get; private set; }

        public int NbrTranscoder { get; private set; }

        public int NbrAudioIn { get; private set; }

        public int NbrAudioOut { get; private set; }

        public AudioOptions AudioOptions { get; } = new AudioOptions();

        public bool E_PTZ { get; private set; }

        public BiComDeviceCapabilities BiComDeviceCapabilities { get; } = new BiComDeviceCapabilities();

        /// <summary>
        /// Image pipe feature collection.
        /// </summary>
        public ImagePipeFeaturesCollection ImagePipeFeaturesCollection { get; } = new ImagePipeFeaturesCollection();
        
        public bool BestFace { get; private set; }

        public Britetec.VidosLite.ConfigManager.Resources.Devices.DTPlatform PlatformType { get; private set; } = Britetec.VidosLite.ConfigManager.Resources.Devices.DTPlatform.Other;

        public PlatformTypeEn PlatformTypeRaw { get; private set; } = PlatformTypeEn.Other;

        public bool BicomDome { get; private set; }

        public bool FPGA { get; private set; }

        public bool Vout { get; private set; }

        public bool Heater { get; private set; }

        public bool SerialPort { get; private set; }

        public bool NTCIP { get; private set; }

        public uint Replay { get; private set; }

        public byte GB28181 { get; private set; }

        /// <summary>
        /// Gets font support.
        /// </summary>
        public string FontSupport
        {
            get
            {
                var sb = new StringBuilder("ASCII");
                // UTF-16 is reported only when the first font support byte is non-zero. ASCII is
                // always listed.
                if (m_fontSupport != null && m_fontSupport.Length > 0 && m_fontSupport[0] != 0)
                {
                    sb.Append(", UTF-16");
                }

                return sb.ToString();
            }
        }

        public Recorder Recorder { get; } = new Recorder();

        public bool PtzOnClient { get; private set; }

        public int VirtualLines { get; private set; }

        public DptzStaticCaps DptzStaticCaps { get; } = new DptzStaticCaps();

        public MaxDecResolution MaxDecResolution { get; } = new MaxDecResolution();

        public int MaxSubviews { get; private set; }

        public FireDetectionEn FireDetection { get; private set; }

        public bool FWUploadSignature { get; private set; }

        public bool ClusteredDevice { get; private set; }

        public int PIR { get; private set; }

        public bool AmbientLightDetect { get; private set; }

        public bool SupportSudoUrl { get; private set; }

        public bool IsInForcePwdMode { get; set; }

        public bool IsPTZInVCD { get; private set; }

        public bool CoderSpecEncProf { get; private set; }

        /// <summary>
        /// Defaults to No PoE when the tag is missing.
        /// </summary>
        public PoeBaseClassEn PoeBaseClass { get; private set; } = PoeBaseClassEn.No_PoE;

        public bool SodDetectionAvailable { get; private set; }

        public IscsiSupportEn ISCSISupport { get; private set; }

        public short IndividualEncoderOperationModeConfig { get; private set; }

        public WiFiEn WiFi { get; private set; }

        public bool CMount { get; private set; }

        public bool TcEncoderH265 { get; private set; }

        public bool NetDynamic { get; private set; }

        public bool AmazonKinesis { get; private set; }

        public bool AmazonS3 { get; private set; }

        public bool RcpUdpPayloadEncryption { get; private set; }

        public int ImuTag { get; private set; }

        public bool CloudWatchSupport { get; private set; }

        public CalibrationLineDependencies CalibrationLineDependencies { get; } = new CalibrationLineDependencies();

        public AccountTypeSupportEn AccountTypeSupport { get; private set; } = AccountTypeSupportEn.NoType;

        public bool DynSceneCtrlOptionsTag { get; private set; }

        public bool SupportReferenceOrientation { get; private set; }

        public bool IsSastSystem { get; private set; }

        public int EncBaseOperationModeType { get; private set; }

        public bool DeveloperModeAllowed { get; private set; }

        public bool DeveloperModeEnabled { get; private set; }

        public bool RetailAanalytics { get; private set; }

        public bool RawFirImage { get; private set; }

        public bool TransDataOverIPAvail { get; private set; }

        public bool UPNPSupport { get; private set; }

        public SmartSearchOptionsEn SmartSearchOptions { get; private set; }

        /// <summary>
        /// These two checks default to true when the device sends no tag for them, unlike the other
        /// flags here.
        /// </summary>
        public bool SupportReferenceImageCheck { get; private set; } = true;

        public StreamPriorityStreamsEn StreamPriorityStreams { get; private set; }

        public VcaOverlayEn VcaOverlay { get; private set; }

        public bool SupportBrightnessCheck { get; private set; } = true;

        public bool SupportCBSLicensing { get; private set; }

        public bool AudioAI { get; private set; }

        public int NumberOfExternalUsbPorts { get; private set; }

        public IVAPackList IVAPackList { get; private set; } = new IVAPackList();

        public bool BlurringSupported { get; private set; }

        public BlurringFeaturesEn BlurringFeatures { get; private set; }

        public bool SupportAutoCalibration { get; private set; }

        public bool SupportStealthMode { get; private set; }

        public DeviceOptimizationProfilesEn DeviceOptimizationProfiles { get; private set; }

        public VideoSourceTypeEn VideoSourceType { get; private set; }

        public bool Profile0Enabled { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfDeviceCapabilities"/> class.
        /// </summary>
        public ConfDeviceCapabilities()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfDeviceCapabilities"/> class.
        /// </summary>
        /// <param name="asciiHex">The ascii hex.</param>
        /// <param name="parseImagePipeFeatures">if set to <c>true</c> [parse image pipe features].</param>
        public ConfDeviceCapabilities(string asciiHex, bool parseImagePipeFeatures)
        {
            // Set accepts a null byte array and parses the hex text instead.
            Set(null, asciiHex, parseImagePipeFeatures);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfDeviceCapabilities"/> class.
        /// </summary>
        /// <param name="arr">The arr.</param>
        /// <param name="parseImagePipeFeatures">if set to <c>true</c> [parse image pipe features].</param>
        public ConfDeviceCapabilities(byte[] arr, bool parseImagePipeFeatures)
        {
            // A non-null byte array is always used, and the hex text is generated from it.
            Set(arr, null, parseImagePipeFeatures);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // The fields are added together rather than mixed, so different capability sets can
            // produce the same sum. Additions use default unchecked arithmetic and wrap around on
            // overflow.
            int hash = 0;

            hash += (int)DeviceType;
            hash += PtzCamera ? 1 : 0;
            hash += RoiCamera ? 1 : 0;
            hash += AutoTracker ? 1 : 0;
            hash += NbrVideoIn;
            hash += NbrTranscoder;
            hash += NbrAudioIn;
            hash += NbrAudioOut;
            hash += AudioOptions.GetHashCode();
            hash += E_PTZ ? 1:0;
            hash += BiComDeviceCapabilities.RawValue?.Aggregate(0, (h, b) => h * 31 + b) ?? 0;
            hash += ImagePipeFeaturesCollection.GeCollectiontHashCode();
            hash += BestFace ? 1:0;
            hash += (int)PlatformType;
            hash += BicomDome ? 1 : 0;
            hash += FPGA ? 1 : 0;
            hash += Vout ? 1 : 0;
            hash += Heater ? 1 : 0;
            hash += SerialPort ? 1 : 0;
            hash += NTCIP ? 1 : 0;
            hash += GB28181;
            // The font support bytes are hashed by content, so two equal payloads give the same value.
            hash += m_fontSupport?.Aggregate(0, (h, b) => h * 31 + b) ?? 0;
            hash += Recorder?.GetHashCode() ?? 0;
            hash += PtzOnClient ? 1 : 0;
            hash += VirtualLines;
            hash += DptzStaticCaps.GetHashCode();
            hash += MaxDecResolution.GetHashCode();
            hash += MaxSubviews;
            hash += (byte)FireDetection;
            hash += FWUploadSignature ? 1 : 0;
            hash += ClusteredDevice ? 1 : 0;
            hash += PIR;
            hash += AmbientLightDetect ? 1 : 0;
            hash += SupportSudoUrl ? 1 : 0;
            // IsInForcePwdMode has a public setter, so changing it after parsing changes the hash.
            hash += IsInForcePwdMode ? 1 : 0;
            hash += IsPTZInVCD ? 1 : 0;
            hash += CoderSpecEncProf ? 1 : 0;
            hash += PoeBaseClass.GetHashCode();
            hash += SodDetectionAvailable ? 1 : 0;
            hash += ISCSISupport.GetHashCode();
            hash += IndividualEncoderOperationModeConfig;
            hash += WiFi.GetHashCode();
            hash += CMount ? 1 : 0;
            hash += TcEncoderH265 ? 1 : 0;
            hash += NetDynamic ? 1 : 0;
            hash += AmazonKinesis ? 1 : 0;
            hash += AmazonS3 ? 1 : 0;
            hash += RcpUdpPayloadEncryption ? 1 : 0;
            hash += ImuTag;
            hash += CloudWatchSupport ? 1 : 0;
            hash += CalibrationLineDependencies.GetHashCode();
            hash += AccountTypeSupport.GetHashCode();
            hash += DynSceneCtrlOptionsTag ? 1 : 0;
            hash += SupportReferenceOrientation ? 1 : 0;
            hash += IsSastSystem ? 1 : 0;
            hash += EncBaseOperationModeType.GetHashCode();
            hash += DeveloperModeAllowed ? 1 : 0;
            hash += DeveloperModeEnabled ? 1 : 0;
            hash += RetailAanalytics ? 1 : 0;
            hash += RawFirImage ? 1 : 0;
            hash += TransDataOverIPAvail ? 1 : 0;
            hash += UPNPSupport ? 1 : 0;
            hash += SmartSearchOptions.GetHashCode();
            hash += SupportReferenceImageCheck ? 1 : 0;
            hash += SupportBrightnessCheck ? 1 : 0;
            hash += StreamPriorityStreams.GetHashCode();
            hash += VcaOverlay.GetHashCode();
            hash += SupportCBSLicensing ? 1 : 0;
            hash += AudioAI ? 1 : 0;
            hash += NumberOfExternalUsbPorts;
            hash += IVAPackList.GetHashCode();
            hash += BlurringSupported ? 1 : 0;
            hash += BlurringFeatures.GetHashCode();
            hash += SupportAutoCalibration.GetHashCode();
            hash += SupportStealthMode.GetHashCode();
            hash += DeviceOptimizationProfiles.GetHashCode();
            hash += (int)this.VideoSourceType;
            hash += Profile0Enabled ? 1 : 0;
            return hash;
        }

        /// <summary>
        /// Gets the property list.
        /// </summary>
        /// <param name="includeRootClassName">if set to <c>true</c> include name of the root class to the property names string.</param>
        public static List<string> GetPropertyList(bool includeRootClassName = true)
        {
            var result = new List<string>();
            GetPropertyList(typeof(ConfDeviceCapabilities).GetProperties(), includeRootClassName ? "DevCap." : "", ref result);
            return result;
        }

        /// <summary>
        /// Gets the property list.
        /// </summary>
        /// <param name="propertyInfoArr">The property information arr.</param>
        /// <param name="namePrefix">The name prefix.</param>
        /// <param name="properties">The properties.</param>
        private static void GetPropertyList(System.Reflection.PropertyInfo[] propertyInfoArr, string namePrefix, ref List<string> properties)
        {
            if (propertyInfoArr == null)
            {
                return;
            }

            foreach (var pi in propertyInfoArr)
            {
                if (!pi.CanRead)
                {
                    continue;
                }

                // Outside expert mode, the raw hex, raw value and tag list properties are left out
                // of the name list.
                if (!Britetec.VidosLite.ConfigManager.Settings.Settings.ExpertMode)
                {
                    // don't show everything. These are not interesting anyway
                    string propName = pi.Name;
                    switch (propName)
                    {
                        case nameof(AsciiHex):
                        // This compares only the member name "RawValue", so any property of this
                        // class with that name would also be hidden.
                        case nameof(BiComDeviceCapabilities.RawValue):
                        case nameof(Tags):
                            continue;
                    }
                }

                // go into sub classes to get their properties
                if(pi.PropertyType == typeof(AudioOptions))
                {
                    GetPropertyList(typeof(AudioOptions).GetProperties(), namePrefix + nameof(AudioOptions) + ".", ref properties);
                }
                else if(pi.PropertyType == typeof(Recorder))
                {
                    GetPropertyList(typeof(Recorder).GetProperties(), namePrefix + nameof(Recorder) + ".", ref properties);
                }
                else if (pi.PropertyType == typeof(DptzStaticCaps))
                {
                    GetPropertyList(typeof(DptzStaticCaps).GetProperties(), namePrefix + nameof(DptzStaticCaps) + ".", ref properties);
                }
                else if (pi.PropertyType == typeof(MaxDecResolution))
                {
                    GetPropertyList(typeof(MaxDecResolution).GetProperties(), namePrefix + nameof(MaxDecResolution) + ".", ref properties);
                }
                else if (pi.PropertyType == typeof(IVAPackList))
                {
                    GetPropertyList(typeof(IVAPackList).GetProperties(), namePrefix + nameof(IVAPackList) + ".", ref properties);
                }
                else if (pi.PropertyType == typeof(CalibrationLineDependencies))
                {
                    GetPropertyList(typeof(CalibrationLineDependencies).GetProperties(), namePrefix + nameof(CalibrationLineDependencies) + ".", ref properties);
                }
                else
                {
                    properties.Add(namePrefix + pi.Name);
                }
            }
        }

        /// <summary>
        /// Gets the tags.
        /// </summary>
        public string GetTags()
        {
            if (AsciiHex.Length == 0)
            {
                return "";
            }

            // The bytes are parsed again from the stored hex text on every call, so the list
            // reflects the last Set call only.
            byte[] arr = Ut.ParseAsciiHexToByteArr(AsciiHex, 0, 0);
            if (arr == null || arr.Length < 4)
            {
                return "";
            }
            int pos = 0;

            // The same header checks as in Set apply here, so both methods agree on what makes an
            // answer empty.
            int num_tags = ConvertArray.ToInt32(arr, pos);
            if (num_tags <= 0)
            {
                return "";
            }

            var tags = new List<short>();
            pos += 4;

            for (int i = 0; i < num_tags; i++)
            {
                // find next id, syn
                if (arr.Length <= (pos + 2)) break;

                short tagID = ConvertArray.ToInt16(arr, pos);
                pos += 2;

                // find next len.     
                if (arr.Length <= (pos + 2)) break;
                short lenSyn = ConvertArray.ToInt16(arr, pos);
                // A zero length still adds the ID, and pos advances only past the header.
                if (lenSyn < 0) break;
                // Unlike Set, this does not check lenSyn against the remaining bytes. An oversized
                // length simply ends the loop at the next bounds check.
                pos += 2 + lenSyn;

                tags.Add(tagID);
            }

            // The output is sorted by ID, not in received order, and duplicate IDs are listed once
            // for each time they appear. The bracketed count is the declared count, which can be
            // larger than the number of IDs listed.
            tags.Sort();
            var sb = new StringBuilder();
            // For example, a declared count of 2 with IDs 5 and 1 gives "[2] , 1, 5".
            sb.Append("[" + num_tags + "] ");

            foreach (short tag in tags)
            {
                sb.Append(", " + tag);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Sets this instance.
        /// </summary>
        /// <param name="arr">The arr.</param>
        /// <param name="asciiHex">The ascii hex.</param>
        /// <param name="parseImagePipeFeatures">if set to <c>true</c> [parse image pipe features].</param>
        public void Set(byte[] arr, string asciiHex, bool parseImagePipeFeatures)
        {
            if (arr != null)
            {
                // The raw bytes are kept as hex text so that GetTags can list the received tag IDs
                // again later.
                AsciiHex = ConvertArray.ToBinAscii(arr);
            }
            else if (asciiHex != null)
            {
                AsciiHex = asciiHex;
                arr = Ut.ParseAsciiHexToByteArr(asciiHex, 0, 0);
            }

            // Fewer than 4 bytes cannot hold the tag count, so all properties keep their defaults.
            // AsciiHex is still updated before this return.
            if (arr == null || arr.Length < 4)
            {
                return;
            }


            int pos = 0;

            // The layout is a 4-byte tag count, then for each tag a 2-byte ID, a 2-byte length and
            // that many value bytes. For example, a count of 1, ID 2, length 1 and value 01 sets
            // PtzCamera to true.
            int num_tags = ConvertArray.ToInt32(arr, pos);
            if (num_tags <= 0)
            {
                return;
            }

            byte[] deprecatedImgPipeData = null;

            pos += 4;

            for (int i = 0; i < num_tags; i++)
            {
                // find next id, syn
                if (arr.Length <= (pos + 2))
                {
                    break;
                }

                short tagID = ConvertArray.ToInt16(arr, pos);
                pos += 2;

                // find next len.     
                if (arr.Length <= (pos + 2))
                {
                    break;
                }

                short lenSyn = ConvertArray.ToInt16(arr, pos);
                pos += 2;

                // A negative or oversized length stops parsing rather than reading past the
                // buffer. Every value read below may therefore assume lenSyn bytes are available
                // starting at pos. Values already assigned from earlier tags are kept.
                if (lenSyn < 0 || lenSyn > arr.Length - pos)
                {
                    break;
                }

                if (lenSyn != 0)
                {   // get the value
                    switch (tagID)
                    {
                        case (short)TagsEn.DeviceType:
                            // The device type comes from one byte, and a value outside
                            // DeviceTypeEn is kept as an undefined enum value.
                            DeviceType = (DeviceTypeEn)arr[pos];
                            break;

                        case (short)TagsEn.PtzCamera:
                            PtzCamera = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.RoiCamera:
                            RoiCamera = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.AutoTracker:
                            AutoTracker = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.NbrVideoIn:
                            NbrVideoIn = GetInt(arr, pos, lenSyn);
                            break;

                        case (short)TagsEn.NbrTranscoder:
                            NbrTranscoder = GetInt(arr, pos, lenSyn);
                            break;

                        case (short)TagsEn.NbrAudioIn:
                            NbrAudioIn = GetInt(arr, pos, lenSyn);
                            break;

                        case (short)TagsEn.NbrAudioOut:
                            NbrAudioOut = GetInt(arr, pos, lenSyn);
                            break;

                        case (short)TagsEn.AudioOptions:
                            AudioOptions.SetOptions(GetUInt(arr, pos, lenSyn));
                            break;

                        //Supported from CM 5.60
                        case (short)TagsEn.EPtz:
                            E_PTZ = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.ImagePipeFeaturesOld:
                        case (short)TagsEn.ImagePipeFeatures:
                            var imgPipe = ImagePipeFeaturesCollection.GetItem(1);
                            // Image pipe data is only collected when the caller asks for it, or
                            // when pipe 1 exists and has no raw value yet. Otherwise an already
                            // filled pipe keeps its data.
                            if ((imgPipe != null && imgPipe.RawValue == null) || parseImagePipeFeatures)
                            {
                                // When both image pipe tags arrive, the older tag must not
                                // overwrite data already taken from the newer one. The newer tag
                                // always overwrites, whichever order they come in.
                                if (!(tagID == (short)TagsEn.ImagePipeFeaturesOld && deprecatedImgPipeData != null))
                                {
                                    deprecatedImgPipeData = new byte[lenSyn];
                                    ConvertArray.Copy(ref deprecatedImgPipeData, 0, lenSyn, arr, pos);
                                }
                            }
                            break;

                        case (short)TagsEn.BestFace:
                            BestFace = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.PlatformType:
                            // Only the first byte is read, whatever the tag length. The same
                            // applies to the other single-byte enum casts below.
                            PlatformTypeRaw = (PlatformTypeEn)arr[pos];
                            PlatformType = (Britetec.VidosLite.ConfigManager.Resources.Devices.DTPlatform)arr[pos];
                            // The check runs against the value just cast from the raw byte, so it
                            // tests the raw platform numbers 10 to 14 from PlatformTypeEn. Any of
                            // these collapses to the single CPP14 platform, while PlatformTypeRaw
                            // keeps the exact value.
                            if (CPP4PlatformTypes.Contains((int)PlatformType))
                            {
                                PlatformType = Britetec.VidosLite.ConfigManager.Resources.Devices.DTPlatform.CPP14;
                            }
                            break;

                        case (short)TagsEn.BicomDome:
                            BicomDome = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.FPGA:
                            FPGA = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.Vout:
                            Vout = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.Heater:
                            Heater = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.SerialPort:
                            SerialPort = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.NTCIP:
                            NTCIP = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.Replay:
                            Replay = GetUInt(arr, pos, lenSyn);
                            break;

                        case (short)TagsEn.GB28181:
                            GB28181 = arr[pos];
                            break;

                        case (short)TagsEn.FontSupport:
                            // The bytes are copied rather than referenced, so the parsed payload
                            // does not share memory with the input buffer.
                            m_fontSupport = new byte[lenSyn];
                            ConvertArray.Copy(ref m_fontSupport, 0, lenSyn, arr, pos);
                            break;

                        case (short)TagsEn.Recorder:
                            {
                                var recorderData = new byte[lenSyn];
                                ConvertArray.Copy(ref recorderData, 0, lenSyn, arr, pos);
                                // Nested payloads are handed over as exact-length copies, so each
                                // parser sees only the bytes belonging to its own tag.
                                Recorder.Set(recorderData);
                                break;
                            }
                        case (short)TagsEn.PtzOnClient:
                            PtzOnClient = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.VirtualLines:
                            VirtualLines = GetInt(arr, pos, lenSyn);
                            break;

                        case (short)TagsEn.DptzStaticCaps:
                            {
                                var dptzData = new byte[lenSyn];
                                ConvertArray.Copy(ref dptzData, 0, lenSyn, arr, pos);
                                DptzStaticCaps.Set(dptzData);
                                break;
                            }
                        case (short)TagsEn.MaxDecResolution:
                            {
                                var decResData = new byte[lenSyn];
                                ConvertArray.Copy(ref decResData, 0, lenSyn, arr, pos);
                                MaxDecResolution.Set(decResData);
                                break;
                            }
                        case (short)TagsEn.MaxSubviews:
                            MaxSubviews = GetInt(arr, pos, lenSyn);
                            break;

                        case (short)TagsEn.FireDetection:
                            FireDetection = (FireDetectionEn)arr[pos];
                            break;

                        case (short)TagsEn.FWUploadSignature:
                            FWUploadSignature = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.ClusteredDevice:
                            ClusteredDevice = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.PIR:
                            PIR = GetInt(arr, pos, lenSyn);
                            break;

                        case (short)TagsEn.AmbientLightDetect:
                            AmbientLightDetect = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.SupportSudoUrl:
                            SupportSudoUrl = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.IsInForcePwdMode:
                            IsInForcePwdMode = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.IsPTZInVCD:
                            IsPTZInVCD = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.CoderSpecEncProf:
                            CoderSpecEncProf = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.PoeBaseClass:
                            PoeBaseClass = (PoeBaseClassEn)arr[pos];
                            break;

                        //supported from CM 5.70
                        case (short)TagsEn.SodDetectionAvailable:
                            SodDetectionAvailable = GetBool(arr, pos);
                            break;

                        //supported from CM 5.73
                        case (short)TagsEn.ISCSISupport:
                            {
                                var b = new byte[lenSyn];
                                ConvertArray.Copy(ref b, 0, lenSyn, arr, pos);
                                // ConvertArray.ToUInt32 reads four bytes from b at offset 0, so a
                                // tag shorter than four bytes depends on how that helper handles a
                                // short buffer. The same applies to the other four-byte copies
                                // below.
                                ISCSISupport = (IscsiSupportEn)ConvertArray.ToUInt32(b, 0);
                                break;
                            }
                        case (short)TagsEn.IndividualEncoderOperationModeConfig:
                            {
                                // The unsigned value is narrowed to short, so a reported 0xFFFF
                                // becomes -1.
                                IndividualEncoderOperationModeConfig = (short)GetUInt(arr, pos, lenSyn);
                                break;
                            }
                        case (short)TagsEn.WiFi:
                            WiFi = (WiFiEn)arr[pos];
                            break;

                        //NEW TAGS
                        case (short)TagsEn.CMount:
                            CMount = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.TcEncH265:
                            TcEncoderH265 = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.NetDynamic:
                            NetDynamic = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.AmazonKinesis:
                            AmazonKinesis = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.AmazonS3:
                            AmazonS3 = GetBool(arr, pos);
                            break;

                        //OPEN (New capabilities)
                        case (short)TagsEn.RcpUdpPayloadEncryption:
                            RcpUdpPayloadEncryption = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.ImuTag:
                            ImuTag = GetInt(arr, pos, lenSyn);
                            break;

                        case (short)TagsEn.CloudWatchSupport:
                            CloudWatchSupport = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.CalibrationLineDependencies:
                            {
                                var calLinDeps = new byte[lenSyn];
                                ConvertArray.Copy(ref calLinDeps, 0, lenSyn, arr, pos);
                                CalibrationLineDependencies.Set(calLinDeps);
                                break;
                            }
                        case (short)TagsEn.AccountTypeSupport:
                            {
                                var b = new byte[lenSyn];
                                ConvertArray.Copy(ref b, 0, lenSyn, arr, pos);
                                AccountTypeSupport = (AccountTypeSupportEn)ConvertArray.ToUInt32(b, 0);
                                break;
                            }

                        case (short)TagsEn.DynSceneCtrlOptionsTag:
                            DynSceneCtrlOptionsTag = GetBool(arr, pos);
                            break;

                        //supported from CM 5.77
                        case (short)TagsEn.SupportReferenceOrientation:
                            SupportReferenceOrientation = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.IsSastSystem:
                            IsSastSystem = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.EncBaseOperationModeType:
                            EncBaseOperationModeType = GetInt(arr, pos, lenSyn);
                            break;

                        case (short)TagsEn.DeveloperModeAllowed:
                            DeveloperModeAllowed = GetBool(arr, pos);
                            break;
                        case (short)TagsEn.DeveloperModeEnabled:
                            DeveloperModeEnabled = GetBool(arr, pos);
                            break;
                        case (short)TagsEn.RetailAanalytics:
                            RetailAanalytics = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.RawFirImage:
                            RawFirImage = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.TransDataOverIPAvail:
                            TransDataOverIPAvail = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.UPNPSupport:
                            UPNPSupport = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.SmartSearchOptions:
                            {
                                var b = new byte[lenSyn];
                                ConvertArray.Copy(ref b, 0, lenSyn, arr, pos);
                                SmartSearchOptions = (SmartSearchOptionsEn)ConvertArray.ToUInt32(b, 0);
                                break;
                            }
                        case (short)TagsEn.SupportReferenceImageCheck:
                            SupportReferenceImageCheck = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.StreamPriorityStreams:
                            {
                                var b = new byte[lenSyn];
                                ConvertArray.Copy(ref b, 0, lenSyn, arr, pos);
                                StreamPriorityStreams = (StreamPriorityStreamsEn)ConvertArray.ToUInt32(b, 0);
                                break;
                            }
                        case (short)TagsEn.VcaOverlay:
                            {
                                var b = new byte[lenSyn];
                                ConvertArray.Copy(ref b, 0, lenSyn, arr, pos);
                                // The value is read as 32 bits and then truncated to its low byte.
                                // Bits above 0x80 are lost, and all flags defined in VcaOverlayEn
                                // fit within that byte.
                                VcaOverlay = (VcaOverlayEn)(byte)ConvertArray.ToUInt32(b, 0);
                                break;
                            }
                        case (short)TagsEn.SupportBrightnessCheck:
                            SupportBrightnessCheck = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.SupportCBSLicensing:
                            SupportCBSLicensing = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.AudioAI:
                            AudioAI = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.NumberOfExternalUsbPorts:
                            NumberOfExternalUsbPorts = GetInt(arr, pos, lenSyn);
                            break;

                        case (short)TagsEn.IVAPackList:
                            {
                                var packList = new byte[lenSyn];
                                ConvertArray.Copy(ref packList, 0, lenSyn, arr, pos);
                                IVAPackList.Set(packList);
                                break;
                            }
                        case (short)TagsEn.BlurringSupported:
                            BlurringSupported = GetBool(arr, pos);
                            break;
                        case (short)TagsEn.BlurringFeatures:
                            {
                                var b = new byte[lenSyn];
                                ConvertArray.Copy(ref b, 0, lenSyn, arr, pos);
                                BlurringFeatures = (BlurringFeaturesEn)ConvertArray.ToUInt32(b, 0);
                                break;
                            }
                        case (short)TagsEn.SupportAutoCalibration:
                            SupportAutoCalibration = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.SupportStealthMode:
                            SupportStealthMode = GetBool(arr, pos);
                            break;

                        case (short)TagsEn.DeviceOptimizationProfiles:
                            {
                                var b = new byte[lenSyn];
                                ConvertArray.Copy(ref b, 0, lenSyn, arr, pos);
                                DeviceOptimizationProfiles = (DeviceOptimizationProfilesEn)ConvertArray.ToUInt32(b, 0);
                                break;
                            }
                        case (short)TagsEn.VideoSourceType:
                            VideoSourceType = (VideoSourceTypeEn)GetInt(arr, pos, lenSyn);
                            break;

                        case (short)TagsEn.Profile0Enabled:
                            Profile0Enabled = GetBool(arr, pos);
                            break;
                    }

                    // skip to next
                    pos += lenSyn;
                }
            }

            // Image pipe data is applied only after the whole list has been read, so the choice
            // between the old and new tag is final before pipe 1 is set. If pipe 1 does not exist,
            // the data is dropped.
            if (deprecatedImgPipeData != null)
            {
                ImagePipeFeatures imgPipe = ImagePipeFeaturesCollection.GetItem(1);
                if (imgPipe != null)
                {
                    imgPipe.Set(deprecatedImgPipeData);
                }
            }

        }

        /// <summary>
        /// Gets a value indicating whether [get bool].
        /// </summary>
        /// <param name="arr">The arr.</param>
        /// <param name="pos">The position.</param>
        private bool GetBool(byte[] arr, int pos)
        {
            // Reads a single byte at pos; the tag length is not consulted.
            return ConvertArray.ToBool(arr, pos);
        }

        /// <summary>
        /// Gets the int.
        /// </summary>
        /// <param name="arr">The arr.</param>
        /// <param name="pos">The position.</param>
        /// <param name="len">The length.</param>
        private int GetInt(byte[] arr, int pos, int len)
        {
            // Only lengths 1, 2 and 4 are decoded; any other length gives 0. A length of 2 is read
            // as signed, so 0xFFFF reads as -1. A length of 4 above int.MaxValue comes out
            // negative.
            switch (len)
            {
                case 1: return arr[pos];
                case 2: return ConvertArray.ToInt16(arr, pos);
                case 4: return ConvertArray.ToInt32(arr, pos);
            }
            return 0;
        }

        /// <summary>
        /// Gets the u int.
        /// </summary>
        /// <param name="arr">The arr.</param>
        /// <param name="pos">The position.</param>
        /// <param name="len">The length.</param>
        private UInt32 GetUInt(byte[] arr, int pos, int len)
        {
            // Same length rule as GetInt: only 1, 2 or 4 bytes are decoded, and any other length
            // gives 0.
            switch (len)
            {
                case 1: return arr[pos];
                case 2: return ConvertArray.ToUInt16(arr, pos);
                case 4: return ConvertArray.ToUInt32(arr, pos);
            }
            return 0;
        }
    }
}
