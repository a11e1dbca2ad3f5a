/*
 * Loads, shows and saves the per-stream encoder settings of the selected cameras: the base
 * operation mode of up to four streams, the encoder profile chosen for each stream, the coder mode
 * and the profile parameters such as resolution, frame rate and bitrates. LoadValues starts device
 * reads whose replies come back through AddValue or a callback and are cached in per-camera
 * dictionaries keyed by opcode and descriptor. Some replies start further reads, so profile
 * parameters are fetched only once a device's profile buffer and per-coder flag are known.
 * SetValuesForRegistredControls then turns the caches into control values and value maps, and
 * shows differing cameras as multiple. Change handlers write edits back into the same caches, and
 * SaveValues writes the changed parts to the devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public class EncoderStreamsControlManager : DynControlManager<object>
	{
		/// <summary>
		/// Shared descriptor built on first use by GetClassInfo and returned for every instance.
		/// </summary>
		private static ClassInfo m_classInfo = null;

		/// <summary>
		/// Profile numbers offered in every profile value map and read by number when profile names
		/// are loaded. On devices with per-coder profiles, each number is combined with a coder id
		/// in the high byte before it is used as a descriptor.
		/// </summary>
		private static ushort[] encoderProfiles = new ushort[]
		{
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8
		};

		/// <summary>
		/// The stream numbers 1 to 4 key every per-stream table below. Stream S1 is also the stream
		/// whose profile and mode a copy stream takes over.
		/// </summary>
		public static int S1 = 1;

		public static int S2 = 2;

		public static int S3 = 3;

		public static int S4 = 4;

		private static string res1280x720 = "1280 x 720";

		private static string res1920x1080 = "1920 x 1080";

		private static string res2592x1944 = "2592 x 1944";

		private static string res1280x960 = "1280 x 960";

		private static string res1440x1080 = "1440 x 1080";

		/// <summary>
		/// Key handed to DynLayoutTools.GetPlaceholderValue for both the target and the maximum
		/// bitrate attribute.
		/// </summary>
		private static string tbr = "targetBitRateForPlatform";

		/// <summary>
		/// Label of the extra -1 entry that GetProfiles puts in front of the profile list when a
		/// stream's profile word is 0.
		/// </summary>
		private static string configByOnvif = EncoderStreamsControlManager.tr("Configured by ONVIF");

		/// <summary>
		/// Format for a profile that has no name from the devices, e.g. profile 3 becomes "Profile
		/// 3" after translation.
		/// </summary>
		public static string profileN = EncoderStreamsControlManager.tr("Profile {0}");

		private static Dictionary<byte, string> gopStructure = new Dictionary<byte, string>
		{
			{
				0,
				EncoderStreamsControlManager.tr("IP")
			},
			{
				1,
				EncoderStreamsControlManager.tr("IBP")
			},
			{
				2,
				EncoderStreamsControlManager.tr("IBBP")
			},
			{
				3,
				EncoderStreamsControlManager.tr("")
			}
		};

		private static string defGOP = string.Format("0={0}|1={1}|2={2}", EncoderStreamsControlManager.gopStructure[0], EncoderStreamsControlManager.gopStructure[1], EncoderStreamsControlManager.gopStructure[2]);

		/// <summary>
		/// Fixed main-property value map used instead of a computed one when no target device
		/// passed the firmware check counted in m_fwVersionBe450.
		/// </summary>
		private static string opModeFW450 = EncoderStreamsControlManager.VALMAP_OPERATION_MODE;

		/// <summary>
		/// Number of target devices that pass the RcppUtil firmware check in FinishControlCreation.
		/// LoadOperationMode needs all of them to pass before it reads the capability buffer;
		/// UpdateStream and the "valueMap" lookup need just one.
		/// </summary>
		private int m_fwVersionBe450;

		private bool m_controlInitialized;

		/// <summary>
		/// Profile control of the latest profile selection; the async reload started by
		/// OnProfileChanged marks this control, which may be newer than the one that started it.
		/// </summary>
		private IDynControl m_lastSelectedProfileControl;

		/// <summary>
		/// Control whose ControlID is "StreamLimits". Its value is a camera's whole
		/// base-operation-mode buffer shown as a decimal BigInteger, so one entry sets the mode of
		/// all streams at once.
		/// </summary>
		private IDynControl StreamLimits;

		public const int InvalidProfile = -1;

		public const string EmptyIoError = "";

		/// <summary>
		/// Labels used by GetCoderModes for coder option values; any other value falls back to its
		/// enum name.
		/// </summary>
		private static Dictionary<CoderOperationMode, string> CoderDiplayName = new Dictionary<CoderOperationMode, string>
		{
			{
				EncoderStreamsControlManager.CoderOperationMode.H263,
				"H.263"
			},
			{
				EncoderStreamsControlManager.CoderOperationMode.H264,
				"H.264"
			},
			{
				EncoderStreamsControlManager.CoderOperationMode.H265,
				"H.265"
			},
			{
				EncoderStreamsControlManager.CoderOperationMode.JPEG,
				"JPEG"
			},
			{
				EncoderStreamsControlManager.CoderOperationMode.H265_no_bframes,
				"H.265 without B-Frames"
			}
		};

		/// <summary>
		/// Byte offset of each stream's 32-bit profile word inside a camera's encoder profile
		/// buffer, e.g. stream 3 reads bytes 12 to 15, so that buffer must be at least 16 bytes
		/// long for stream 3.
		/// </summary>
		private static Dictionary<int, int> EncoderProfileOffset = new Dictionary<int, int>
		{
			{
				EncoderStreamsControlManager.S1,
				4
			},
			{
				EncoderStreamsControlManager.S2,
				8
			},
			{
				EncoderStreamsControlManager.S3,
				12
			},
			{
				EncoderStreamsControlManager.S4,
				16
			}
		};

		/// <summary>
		/// Byte offset of each stream's 32-bit mode word inside a camera's base-operation-mode
		/// buffer: stream 1 uses bytes 0 to 3 and stream 4 bytes 12 to 15. OnStreamLimitChanged
		/// assumes the same layout when it reads stream n at (n - 1) * 4.
		/// </summary>
		public static Dictionary<int, int> bomo = new Dictionary<int, int>
		{
			{
				EncoderStreamsControlManager.S1,
				0
			},
			{
				EncoderStreamsControlManager.S2,
				4
			},
			{
				EncoderStreamsControlManager.S3,
				8
			},
			{
				EncoderStreamsControlManager.S4,
				12
			}
		};

		/// <summary>
		/// Stream numbers that TryGetStreamID accepts and that saving and refreshing walk through,
		/// in this order.
		/// </summary>
		private static int[] validStreams = new int[]
		{
			EncoderStreamsControlManager.S1,
			EncoderStreamsControlManager.S2,
			EncoderStreamsControlManager.S3,
			EncoderStreamsControlManager.S4
		};

		/// <summary>
		/// Read opcodes as declared; every write in this class sets the lowest bit of the opcode
		/// first, and ParseEncoderParams rebuilds some of these values from a record tag.
		/// </summary>
		private const OpCode GopStructOpt = (OpCode)200215600u;

		private const OpCode MPEG4Names = (OpCode)100798512u;

		private const OpCode EncoderProfile = (OpCode)181537840u;

		private const OpCode BaseOperationMode = (OpCode)181603376u;

		private const OpCode BaseOperationModeCaps = (OpCode)184093744u;

		private const OpCode BaseOperationModeCapsVerbose = (OpCode)209456176u;

		private const OpCode FrameRate = (OpCode)101058608u;

		private const OpCode MaxBitrate = (OpCode)101845040u;

		private const OpCode MaxBitrateJPEG = (OpCode)102565936u;

		private const OpCode TargetBitrate = (OpCode)101124144u;

		private const OpCode GopStuct = (OpCode)177471792u;

		private const OpCode EncoderProfileParams = (OpCode)213453872u;

		private const OpCode BaseOperationModeTypeReq = (OpCode)211093552u;

		private const OpCode EncProfileResolutionsOptions = (OpCode)211356720u;

		private const OpCode MPEG4Resolution = (OpCode)101189680u;

		private const OpCode BaseFrameRate = (OpCode)181798960u;

		private const OpCode VidoInputFormat = (OpCode)84150320u;

		private const OpCode CoderOperationModeOptions = (OpCode)212012080u;

		private const OpCode CoderOperationModeRead = (OpCode)177997872u;

		private const OpCode CoderSpecificEncProf = (OpCode)211486768u;

		private const OpCode EncoderCurrentProfile = (OpCode)181668912u;

		/// <summary>
		/// Set while OnMainPropertyChanged passes a change on to the other streams, so the nested
		/// calls made through UpdateStream do not start the passing on again.
		/// </summary>
		private bool m_updatingMainProperties;

		/// <summary>
		/// The off mode is left out of the capability loop in GetValue because the
		/// "vcaoverlayValueMap" map always starts with it.
		/// </summary>
		private const ConfDeviceCapabilities.VcaOverlayEn VcaOverlayModeOff = ConfDeviceCapabilities.VcaOverlayEn.NONE;

		private const int notaStream = -1;

		/// <summary>
		/// Replaced in FinishControlCreation by a target built from the parent view; every load and
		/// save walks its devices and cameras.
		/// </summary>
		private IoTarget Target = new IoTarget();

		private Dictionary<string, string> m_attributeMap = new Dictionary<string, string>();

		/// <summary>
		/// Profile names per camera, keyed by the descriptor they were read with; with per-coder
		/// profiles the descriptor holds the coder id in its high byte, so GetProfiles must build
		/// keys the same way.
		/// </summary>
		private Dictionary<Camera, Dictionary<ushort, string>> m_mpeg4Names = new Dictionary<Camera, Dictionary<ushort, string>>();

		/// <summary>
		/// Cached profile parameters: opcode, then camera, then preset descriptor, then value. Code
		/// indexes the outer keys directly, so they must stay in place; Reset only empties the
		/// innermost dictionaries and keeps the camera entries.
		/// </summary>
		private Dictionary<OpCode, Dictionary<Camera, Dictionary<ushort, uint>>> ProfileContainers = new Dictionary<OpCode, Dictionary<Camera, Dictionary<ushort, uint>>>
		{
			{
				MPEG4Resolution,
				new Dictionary<Camera, Dictionary<ushort, uint>>()
			},
			{
				MaxBitrate,
				new Dictionary<Camera, Dictionary<ushort, uint>>()
			},
			{
				MaxBitrateJPEG,
				new Dictionary<Camera, Dictionary<ushort, uint>>()
			},
			{
				TargetBitrate,
				new Dictionary<Camera, Dictionary<ushort, uint>>()
			},
			{
				FrameRate,
				new Dictionary<Camera, Dictionary<ushort, uint>>()
			},
			{
				CoderOperationModeRead,
				new Dictionary<Camera, Dictionary<ushort, uint>>()
			},
			{
				GopStuct,
				new Dictionary<Camera, Dictionary<ushort, uint>>()
			}
		};

		/// <summary>
		/// Values read once per video line (input format and base frame rate), keyed by camera;
		/// Reset empties them.
		/// </summary>
		private Dictionary<OpCode, Dictionary<Camera, uint>> CameraContainers = new Dictionary<OpCode, Dictionary<Camera, uint>>
		{
			{
				VidoInputFormat,
				new Dictionary<Camera, uint>()
			},
			{
				BaseFrameRate,
				new Dictionary<Camera, uint>()
			}
		};

		/// <summary>
		/// Raw encoder profile buffer per camera. Edits are written into it in place by
		/// SetEncoderProfile, and SaveValues writes the whole buffer back.
		/// </summary>
		private Dictionary<Camera, byte[]> m_encoderProfile = new Dictionary<Camera, byte[]>();

		/// <summary>
		/// Raw base-operation-mode buffer per camera, edited in place by SetStreamValue and written
		/// back whole; its count is compared with the camera count to tell whether all cameras
		/// replied.
		/// </summary>
		private Dictionary<Camera, byte[]> m_baseOperationMode = new Dictionary<Camera, byte[]>();

		private Dictionary<IDevice, byte[]> m_gopStructOpt = new Dictionary<IDevice, byte[]>();

		/// <summary>
		/// Per device, whether profile descriptors carry the coder id in their high byte. It must
		/// be set before LoadEncoderSettings asks GetEncoderSettingsNumDesc for descriptors; a
		/// device with no entry reads as false.
		/// </summary>
		private Dictionary<IDevice, bool> m_profilePerCoder = new Dictionary<IDevice, bool>();

		/// <summary>
		/// Parsed capability buffer per camera; its stream count limits how many streams the mode
		/// controls handle.
		/// </summary>
		private Dictionary<Camera, H264OperationModeCaps> m_h264OperationModeCaps = new Dictionary<Camera, H264OperationModeCaps>();

		/// <summary>
		/// Mode descriptors keyed by mode id and shared by all cameras; for a duplicate id the
		/// first descriptor received is kept.
		/// </summary>
		private Dictionary<uint, EncModeDesc> m_encModeDesc = new Dictionary<uint, EncModeDesc>();

		/// <summary>
		/// Allowed coder modes per camera and coder id, filled from CoderOperationModeOptions
		/// replies.
		/// </summary>
		private Dictionary<Camera, Dictionary<ushort, uint[]>> m_coderOperationModeOptions = new Dictionary<Camera, Dictionary<ushort, uint[]>>();

		/// <summary>
		/// Active profile per stream as reported by each camera; index 0 belongs to stream 1.
		/// </summary>
		private Dictionary<Camera, List<int>> m_encCurrentProfile = new Dictionary<Camera, List<int>>();

		/// <summary>
		/// Parameters read for each active preset by LoadEncoderSettings and
		/// LoadEncoderSettingsAsync; the GOP entry is skipped by LoadEncoderSettings unless
		/// FrameRateDependsOnGob holds.
		/// </summary>
		private OpCode[] profileCommands = new OpCode[]
		{
			MPEG4Resolution,
			MaxBitrate,
			MaxBitrateJPEG,
			TargetBitrate,
			FrameRate,
			GopStuct
		};

		/// <summary>
		/// Controls whose changed values SaveValues writes per preset. Resolution is in here but
		/// not in profileOpCodes, because its value comes from GetValue and not from the cached
		/// preset values.
		/// </summary>
		private Dictionary<StreamControls.StreamControl, OpCode> ControlToOpcode = new Dictionary<StreamControls.StreamControl, OpCode>
		{
			{
				EncoderStreamsControlManager.StreamControls.StreamControl.Resolution,
				MPEG4Resolution
			},
			{
				EncoderStreamsControlManager.StreamControls.StreamControl.FrameRate,
				FrameRate
			},
			{
				EncoderStreamsControlManager.StreamControls.StreamControl.MaxBitrate,
				MaxBitrate
			},
			{
				EncoderStreamsControlManager.StreamControls.StreamControl.MaxBitrateJPEG,
				MaxBitrateJPEG
			},
			{
				EncoderStreamsControlManager.StreamControls.StreamControl.TargetBitrate,
				TargetBitrate
			}
		};

		/// <summary>
		/// Display labels for base mode ids that fix a resolution; GetResolutionValueMap uses them
		/// when a stream's resolution is the mode itself, and CheckResolution counts these ids as
		/// HD.
		/// </summary>
		private static Dictionary<uint, string> HDModes = new Dictionary<uint, string>
		{
			{
				4u,
				EncoderStreamsControlManager.res1280x720
			},
			{
				5u,
				EncoderStreamsControlManager.res1280x720
			},
			{
				6u,
				EncoderStreamsControlManager.res1920x1080
			},
			{
				7u,
				EncoderStreamsControlManager.res1280x720
			},
			{
				8u,
				EncoderStreamsControlManager.res1280x720
			},
			{
				9u,
				EncoderStreamsControlManager.res1920x1080
			},
			{
				11u,
				EncoderStreamsControlManager.res2592x1944
			},
			{
				15u,
				EncoderStreamsControlManager.res1280x960
			},
			{
				16u,
				EncoderStreamsControlManager.res1440x1080
			},
			{
				17u,
				"1280 x 1024"
			},
			{
				18u,
				"576 x 1024"
			},
			{
				19u,
				EncoderStreamsControlManager.res1280x720
			},
			{
				20u,
				"2704 x 2032"
			},
			{
				21u,
				"2992 x 1680"
			},
			{
				22u,
				"3840 x 2160"
			},
			{
				23u,
				"4000 x 3000"
			},
			{
				24u,
				"3584 x 2016"
			},
			{
				25u,
				"800 x 600"
			},
			{
				26u,
				"1024 x 768"
			},
			{
				27u,
				EncoderStreamsControlManager.res1280x960
			},
			{
				28u,
				"1600 x 1200"
			},
			{
				29u,
				"3648 x 2160"
			},
			{
				30u,
				"2640 x 2640"
			},
			{
				31u,
				"1792 x 1792"
			},
			{
				32u,
				"1024 x 1024"
			},
			{
				33u,
				"800 x 800"
			},
			{
				34u,
				"1536 x 864"
			},
			{
				35u,
				"2560 x 1440"
			},
			{
				36u,
				"2560 x 960"
			},
			{
				37u,
				"3648 x 1080"
			},
			{
				38u,
				"1824 x 1080"
			},
			{
				39u,
				"1824 x 540"
			},
			{
				40u,
				"1280 x 480"
			},
			{
				41u,
				"1536 x 1536"
			},
			{
				42u,
				"800 x 800"
			},
			{
				43u,
				"768 x 768"
			},
			{
				44u,
				"768 x 288"
			},
			{
				45u,
				"2048 x 1152"
			},
			{
				46u,
				"2688 x 800"
			},
			{
				47u,
				"672 x 200"
			},
			{
				48u,
				"608 x 360"
			},
			{
				49u,
				"640 x 240"
			},
			{
				50u,
				"768 x 576"
			},
			{
				51u,
				"3584 x 504"
			},
			{
				52u,
				"640 x 480"
			},
			{
				53u,
				"2992 x 1680"
			},
			{
				54u,
				"2704 x 2032"
			},
			{
				55u,
				"2640 x 2640"
			},
			{
				56u,
				"1792 x 1792"
			},
			{
				57u,
				"1824 x 1080"
			},
			{
				58u,
				"1216 x 720"
			},
			{
				59u,
				"1280 x 1024"
			},
			{
				60u,
				"2048 x 1536"
			},
			{
				61u,
				"1920 x 1080"
			},
			{
				62u,
				"1920 x 1080"
			},
			{
				63u,
				"3072 x 1728"
			},
			{
				64u,
				"3072 x 1728"
			},
			{
				65u,
				"2688 x 1512"
			},
			{
				66u,
				"2304 x 1296"
			},
			{
				67u,
				"2688 x 1512"
			},
			{
				68u,
				"2304 x 1296"
			},
			{
				69u,
				"Dual SD"
			},
			{
				70u,
				"3264 x 1840"
			},
			{
				71u,
				"3264 x 1840"
			},
			{
				72u,
				"480 x 480 + 1024 x 1024"
			},
			{
				73u,
				"1280 x 720 + 640 x 360"
			},
			{
				74u,
				"1920 x 1080 + 176 x 120"
			},
			{
				75u,
				"3840 x 2160"
			},
			{
				76u,
				"3840 x 2160"
			},
			{
				77u,
				"3584 x 2016"
			},
			{
				78u,
				"3264 x 1840"
			},
			{
				79u,
				"3072 x 1728"
			},
			{
				80u,
				"3584 x 2016"
			},
			{
				81u,
				"3584 x 2016"
			},
			{
				82u,
				"1920 x 1440"
			},
			{
				83u,
				"2720 x 1528"
			},
			{
				84u,
				"2720 x 1528"
			},
			{
				85u,
				"1440 x 1440"
			},
			{
				86u,
				"2688 x 1520"
			},
			{
				87u,
				"2688 x 1520"
			},
			{
				88u,
				"1920 x 1080"
			},
			{
				89u,
				"1920 x 1080"
			},
			{
				90u,
				"1280 x 720"
			},
			{
				91u,
				"1536 x 864"
			}
		};

		/// <summary>
		/// Base mode ids that CheckResolution counts as SD, so the stream's resolution comes from
		/// the encoder profile.
		/// </summary>
		private static uint[] SDModes = new uint[]
		{
			1u,
			2u,
			3u,
			10u,
			12u,
			13u,
			14u
		};

		/// <summary>
		/// Resolution options per camera from GetResolutions, used to build the resolution value
		/// map.
		/// </summary>
		private Dictionary<Camera, Resolution[]> m_mpeg4Resolutions = new Dictionary<Camera, Resolution[]>();

		/// <summary>
		/// Per device, how the base operation mode limits resolutions; CheckResolution treats
		/// UpperLimit as a cue to take the resolution from the profile.
		/// </summary>
		private Dictionary<IDevice, BaseOperationModeType> m_baseOperationModeType = new Dictionary<IDevice, BaseOperationModeType>();

		/// <summary>
		/// One slot per stream holding the controls registered for it; the four keys exist from
		/// construction, so lookups by a valid stream number find an entry.
		/// </summary>
		private Dictionary<int, StreamControls> m_streamControls = new Dictionary<int, StreamControls>
		{
			{
				EncoderStreamsControlManager.S1,
				new StreamControls()
			},
			{
				EncoderStreamsControlManager.S2,
				new StreamControls()
			},
			{
				EncoderStreamsControlManager.S3,
				new StreamControls()
			},
			{
				EncoderStreamsControlManager.S4,
				new StreamControls()
			}
		};

		/// <summary>
		/// Controls whose values SetValueForRegistredControl and OnProfileValueChanged take
		/// directly from ProfileContainers for the active preset of each camera.
		/// </summary>
		private Dictionary<StreamControls.StreamControl, OpCode> profileOpCodes = new Dictionary<StreamControls.StreamControl, OpCode>
		{
			{
				EncoderStreamsControlManager.StreamControls.StreamControl.MaxBitrate,
				MaxBitrate
			},
			{
				EncoderStreamsControlManager.StreamControls.StreamControl.MaxBitrateJPEG,
				MaxBitrateJPEG
			},
			{
				EncoderStreamsControlManager.StreamControls.StreamControl.TargetBitrate,
				TargetBitrate
			},
			{
				EncoderStreamsControlManager.StreamControls.StreamControl.FrameRate,
				FrameRate
			}
		};

		/// <summary>
		/// Maps each overlay capability flag to its index in m_valuemapPermanentMetadataDisplay,
		/// which is also the value written into the map.
		/// </summary>
		private Dictionary<ConfDeviceCapabilities.VcaOverlayEn, int> m_vcaOverlayToVMMD = new Dictionary<ConfDeviceCapabilities.VcaOverlayEn, int>
		{
			{
				ConfDeviceCapabilities.VcaOverlayEn.NONE,
				0
			},
			{
				ConfDeviceCapabilities.VcaOverlayEn.ON,
				1
			},
			{
				ConfDeviceCapabilities.VcaOverlayEn.PIXEL_BLOCK,
				2
			},
			{
				ConfDeviceCapabilities.VcaOverlayEn.FULL_ANONYMIZATION,
				3
			},
			{
				ConfDeviceCapabilities.VcaOverlayEn.FACE_ANONYMIZATION,
				4
			},
			{
				ConfDeviceCapabilities.VcaOverlayEn.VEHICLE_ANONYMIZATION,
				5
			},
			{
				ConfDeviceCapabilities.VcaOverlayEn.PEOPLE_ANONYMIZATION,
				6
			}
		};

		private Dictionary<int, string> m_valuemapPermanentMetadataDisplay = new Dictionary<int, string>
		{
			{
				0,
				EncoderStreamsControlManager.tr("Off")
			},
			{
				1,
				EncoderStreamsControlManager.tr("On")
			},
			{
				2,
				EncoderStreamsControlManager.tr("Privacy mode: Pixel block")
			},
			{
				3,
				EncoderStreamsControlManager.tr("Privacy mode: Full anonymization")
			},
			{
				4,
				EncoderStreamsControlManager.tr("Privacy mode: Face anonymization")
			},
			{
				5,
				EncoderStreamsControlManager.tr("Privacy mode: Vehicle anonymization")
			},
			{
				6,
				EncoderStreamsControlManager.tr("Privacy mode: People anonymization")
			}
		};

		/// <summary>
		/// A new translated copy of this fixed main-property value map is returned on each read.
		/// </summary>
		public static string VALMAP_OPERATION_MODE
		{
			get
			{
				return EncoderStreamsControlManager.tr("1=H.264 BP+ (HW decoder)|3=H.264 MP Low Latency");
			}
		}

		public override ClassInfo ClassInfo
		{
			get
			{
				return EncoderStreamsControlManager.GetClassInfo();
			}
		}

		/// <summary>
		/// Looks the text up in the "EncoderStreams" translation context.
		/// </summary>
		private static string tr(string text)
		{
			return Translator.Translate("EncoderStreams", text);
		}

		public EncoderStreamsControlManager()
		{
		}

		/// <summary>
		/// The factories ignore the attributes passed in and create a new manager for both the
		/// desktop and the web control.
		/// </summary>
		public static ClassInfo GetClassInfo()
		{
			if (EncoderStreamsControlManager.m_classInfo == null)
			{
				EncoderStreamsControlManager.m_classInfo = new ClassInfo();
				EncoderStreamsControlManager.m_classInfo.SetName("EncoderStreamsControlManager");
				EncoderStreamsControlManager.m_classInfo.createControl = ((Attributes attributes) => new EncoderStreamsControlManager());
				EncoderStreamsControlManager.m_classInfo.createWebControl = ((Attributes attributes) => new EncoderStreamsControlManager());
			}
			return EncoderStreamsControlManager.m_classInfo;
		}

		/// <summary>
		/// Sends one read per device and per descriptor, e.g. 2 devices and 3 descriptors make 6
		/// requests. Each request raises the request count, which the ReceivedCount increments in
		/// AddValue are paired with.
		/// </summary>
		public void LoadDeviceValue(OpCode opcode, object tag, params ushort[] numDesc)
		{
			foreach (IDevice dev in this.Target.Devices)
			{
				foreach (ushort descriptor in numDesc)
				{
					this.m_requestCount++;
					dev.ReadDeviceValue(opcode, descriptor, new ValueOptions(this, tag));
				}
			}
		}

		/// <summary>
		/// Sends one read per selected camera, using the camera id as the descriptor and tagging
		/// the reply with the camera so AddValue files it under that camera alone.
		/// </summary>
		public void LoadVideoLineValue(OpCode opcode, object val = null)
		{
			foreach (Camera camera in this.Target.Cameras)
			{
				this.m_requestCount++;
				camera.Device.ReadDeviceValue(opcode, (ushort)camera.ID, val, RcpPlusValue.GetRcppDataType(opcode), new ValueOptions(this, camera));
			}
		}

		/// <summary>
		/// Returns false with no devices, so LoadValues can end the load at once. The verbose
		/// capability read is limited to targets where every device reports software version 1632
		/// or higher, and the plain capability read to targets where all devices passed the
		/// firmware count.
		/// </summary>
		private bool LoadOperationMode()
		{
			if (this.Target.Devices.Count<IDevice>() == 0)
			{
				return false;
			}
			this.LoadVideoLineValue(BaseOperationMode, null);
			if (this.Target.Devices.All((IDevice dev) => dev.SWVersionInt >= 1632u))
			{
				this.LoadVideoLineValue(BaseOperationModeCapsVerbose, null);
			}
			if (this.m_fwVersionBe450 == this.Target.Devices.Count<IDevice>())
			{
				this.LoadVideoLineValue(BaseOperationModeCaps, null);
			}
			return true;
		}

		/// <summary>
		/// Only for devices with individual coder modes: for streams 1 to the given count it reads
		/// the current coder mode and the allowed modes of that stream's coder id. AddValue starts
		/// this chain when a camera's capability buffer arrives.
		/// </summary>
		private void LoadCoderSettings(Camera camera, int streams)
		{
			if (!EncoderStreamsControlManager.GetIndividualCoderMode(camera.Device))
			{
				return;
			}
			for (int i = 1; i <= streams; i++)
			{
				ushort videoCoderId = camera.GetVideoCoderId(i);
				this.m_requestCount++;
				camera.Device.ReadDeviceValue(CoderOperationModeRead, videoCoderId, new ValueOptions(this, camera));
				this.m_requestCount++;
				camera.Device.ReadDeviceValue(CoderOperationModeOptions, videoCoderId, new ValueOptions(this, camera));
			}
		}

		/// <summary>
		/// First reads the profile names for all descriptors of the device (every profile, or every
		/// profile of every coder when profiles are per coder). It then reads each parameter in
		/// profileCommands for the active presets only; the tags returned by
		/// GetEncoderSettingsNumDesc tell AddValue which cameras a reply belongs to.
		/// </summary>
		private void LoadEncoderSettings(IDevice device)
		{
			OpCode[] array = this.profileCommands;
			foreach (KeyValuePair<object, ushort[]> keyValuePair in this.GetEncoderSettingsNumDesc(device, false))
			{
				foreach (ushort numDesc in keyValuePair.Value)
				{
					this.m_requestCount++;
					device.ReadDeviceValue(MPEG4Names, numDesc, new ValueOptions(this, keyValuePair.Key));
				}
			}
			foreach (KeyValuePair<object, ushort[]> keyValuePair2 in this.GetEncoderSettingsNumDesc(device, true))
			{
				foreach (ushort activeNumDesc in keyValuePair2.Value)
				{
					foreach (OpCode opCode in array)
					{
						if (opCode != MPEG4Names)
						{
							// The GOP structure is read only for devices whose frame rate depends
							// on it, because UpdateFrameRateState needs it for those devices only.
							if (opCode != GopStuct || this.FrameRateDependsOnGob(device))
							{
								this.m_requestCount++;
								device.ReadDeviceValue(opCode, activeNumDesc, new ValueOptions(this, keyValuePair2.Key));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reloads the parameters of the active presets through one forwarder task per device and
		/// runs continueWith after the last device has reported. loadList holds the devices still
		/// pending and is locked because the tasks report back on their own.
		/// </summary>
		private void LoadEncoderSettingsAsync(Action continueWith)
		{
			List<IDevice> loadList = new List<IDevice>();
			// Removes the reporting device and, once none are left, runs the continuation and
			// clears it so it cannot run twice.
			Action<IDevice> onLoaded = delegate(IDevice d)
			{
				lock (loadList)
				{
					if (d != null)
					{
						loadList.Remove(d);
					}
					if (loadList.Count<IDevice>() == 0)
					{
						if (continueWith != null)
						{
							continueWith();
						}
						continueWith = null;
					}
				}
			};
			Dictionary<IDevice, Dictionary<object, ushort[]>> numDesc = new Dictionary<IDevice, Dictionary<object, ushort[]>>();
			using (IEnumerator<IDevice> enumerator = this.Target.Devices.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IDevice device = enumerator.Current;
					OpCode[] commands = this.profileCommands;
					Dictionary<object, ushort[]> encoderSettingsNumDesc = this.GetEncoderSettingsNumDesc(device, true);
					numDesc.Add(device, encoderSettingsNumDesc);
					List<ushort> numDescList = new List<ushort>();
					foreach (KeyValuePair<object, ushort[]> keyValuePair in encoderSettingsNumDesc)
					{
						numDescList.AddRange(keyValuePair.Value);
					}
					List<ForwarderValue> list = new List<ForwarderValue>();
					// A device with no selected cameras yields no descriptor groups, gets no task
					// and so is never added to loadList.
					if (encoderSettingsNumDesc.Count > 0)
					{
						foreach (OpCode opCode in commands)
						{
							list.Add(new ForwarderValue(opCode, numDescList));
						}
					}
					if (list.Count > 0)
					{
						lock (loadList)
						{
							loadList.Add(device);
						}
						// Turns each returned value back into an ordinary reply: it finds the tag
						// whose descriptor list holds the descriptor and passes the value to
						// AddValue as a normal read would.
						ValueForwarderLoadTask valueForwarderLoadTask = new ValueForwarderLoadTask(this, device, list, delegate(IDevice d, ValueForwarderEventArgs args)
						{
							Dictionary<object, ushort[]> dictionary;
							numDesc.TryGetValue(d, out dictionary);
							foreach (KeyValuePair<ushort, ForwarderValue> keyValuePair2 in args.Values)
							{
								RcpPlusValue deviceValue = device.GetDeviceValue(keyValuePair2.Value.OpCode);
								foreach (int num in keyValuePair2.Value.NumDesciptors)
								{
									ushort descriptor = (ushort)num;
									object tag = null;
									foreach (KeyValuePair<object, ushort[]> keyValuePair3 in dictionary)
									{
										if (keyValuePair3.Value.Contains(descriptor))
										{
											tag = keyValuePair3.Key;
											break;
										}
									}
									object val;
									if (deviceValue != null && deviceValue.TryGetValue(descriptor, out val))
									{
										ValueOptions valueOptions = new ValueOptions(this, tag);
										valueOptions.Device = device;
										// Raises RequestCount before AddValue raises
										// ReceivedCount, so the extra reply keeps the two counts
										// balanced.
										int requestCount = this.RequestCount;
										this.RequestCount = requestCount + 1;
										this.AddValue(RcpPlusValue.GetCmd(keyValuePair2.Value.OpCode, descriptor), val, valueOptions);
									}
								}
							}
							onLoaded(d);
						});
					}
				}
			}
			// When no device queued a task, this call finds the list empty and runs the
			// continuation at once.
			onLoaded(null);
		}

		/// <summary>
		/// Groups descriptors by reply tag. Without per-coder profiles and onlyActive false, the
		/// device gets all eight profile numbers. Otherwise each selected camera gets its own list:
		/// its active preset of each stream with a registered profile control, or, in the per-coder
		/// case without onlyActive, all profiles of every such stream's coder. Duplicates are
		/// removed, since two streams may share one preset.
		/// </summary>
		private Dictionary<object, ushort[]> GetEncoderSettingsNumDesc(IDevice device, bool onlyActive)
		{
			bool profilePerCoder;
			this.m_profilePerCoder.TryGetValue(device, out profilePerCoder);
			Dictionary<object, ushort[]> dictionary = new Dictionary<object, ushort[]>();
			if (!profilePerCoder)
			{
				if (!onlyActive)
				{
					return new Dictionary<object, ushort[]>
					{
						{
							device,
							EncoderStreamsControlManager.encoderProfiles
						}
					};
				}
				using (IEnumerator<Camera> enumerator = this.SelectedCameras(device).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Camera camera = enumerator.Current;
						List<ushort> list = new List<ushort>();
						foreach (KeyValuePair<int, EncoderStreamsControlManager.StreamControls> keyValuePair in this.ValidStreams)
						{
							ushort preset;
							if (this.TryGetEncoderPreset(camera, keyValuePair.Key, out preset))
							{
								list.Add(preset);
							}
						}
						dictionary.Add(camera, list.Distinct<ushort>().ToArray<ushort>());
					}
					return dictionary;
				}
			}
			foreach (Camera selectedCamera in this.SelectedCameras(device))
			{
				List<ushort> custom = new List<ushort>();
				using (IEnumerator<KeyValuePair<int, EncoderStreamsControlManager.StreamControls>> enumerator3 = this.ValidStreams.GetEnumerator())
				{
					while (enumerator3.MoveNext())
					{
						KeyValuePair<int, EncoderStreamsControlManager.StreamControls> stream = enumerator3.Current;
						if (!onlyActive)
						{
							// E.g. profile 3 on coder id 2 gives 3 | (2 << 8) = 515.
							new List<ushort>(EncoderStreamsControlManager.encoderProfiles).ForEach(delegate(ushort desc)
							{
								custom.Add((ushort)((int)desc | (int)selectedCamera.GetVideoCoderId(stream.Key) << 8));
							});
						}
						else
						{
							ushort coderPreset;
							if (this.TryGetEncoderPreset(selectedCamera, stream.Key, out coderPreset))
							{
								custom.Add(coderPreset);
							}
						}
					}
				}
				dictionary.Add(selectedCamera, custom.Distinct<ushort>().ToArray<ushort>());
			}
			return dictionary;
		}

		/// <summary>
		/// Reads the stream's profile word at its offset in the camera's profile buffer and keeps
		/// its low 16 bits. With per-coder profiles it adds the stream's coder id in the high byte,
		/// e.g. profile 2 on coder 1 becomes 258. Returns false when the buffer is missing or too
		/// short, e.g. stream 4 needs 20 bytes.
		/// </summary>
		private bool TryGetEncoderPreset(Camera camera, int stream, out ushort profile)
		{
			profile = 0;
			byte[] profileBytes;
			if (!this.m_encoderProfile.TryGetValue(camera, out profileBytes) || profileBytes == null)
			{
				return false;
			}
			if (EncoderStreamsControlManager.EncoderProfileOffset[stream] + 4 > profileBytes.Length)
			{
				return false;
			}
			profile = (ushort)Utils.ToUInt32(profileBytes, EncoderStreamsControlManager.EncoderProfileOffset[stream]);
			bool profilePerCoder;
			if (this.m_profilePerCoder.TryGetValue(camera.Device, out profilePerCoder) && profilePerCoder)
			{
				profile = (ushort)(profile | (ushort)(camera.GetVideoCoderId(stream) << 8));
			}
			return true;
		}

		/// <summary>
		/// Only streams with a registered profile control; the others are left out of the preset
		/// lists and control refreshes.
		/// </summary>
		private IEnumerable<KeyValuePair<int, EncoderStreamsControlManager.StreamControls>> ValidStreams
		{
			get
			{
				return this.m_streamControls.Where((KeyValuePair<int, EncoderStreamsControlManager.StreamControls> s) => s.Value.Profile != null);
			}
		}

		/// <summary>
		/// Clears the caches and starts a load in which each request raises the request count.
		/// Which reads are sent depends on which controls are registered and on each device's
		/// software version; several replies start further reads, and EndLoad closes the request
		/// phase.
		/// </summary>
		public override void LoadValues()
		{
			this.Reset();
			this.BeginLoad(0);
			if (!this.m_controlInitialized)
			{
				this.m_controlInitialized = true;
			}
			// The base operation mode is needed only by the stream-limit and main-property
			// controls; with no devices the load ends here.
			if (this.StreamLimits != null || this.m_streamControls.Any((KeyValuePair<int, EncoderStreamsControlManager.StreamControls> sc) => sc.Value.MainProperty != null))
			{
				if (!this.LoadOperationMode())
				{
					this.EndLoad();
					return;
				}
			}
			// The input format is read only when some device reports a software version below
			// 1808; base frame rate and current profiles need version 1360 or higher.
			if (this.m_streamControls.Any((KeyValuePair<int, EncoderStreamsControlManager.StreamControls> sc) => sc.Value.FrameRate != null))
			{
				if (this.Target.Devices.Where((IDevice d) => d.SWVersionInt < 1808u).Count<IDevice>() > 0)
				{
					this.LoadVideoLineValue(VidoInputFormat, null);
				}
				List<IDevice> list = new List<IDevice>();
				// A device is added to the list when one of its virtual lines is seen and dropped
				// when one of its real lines is seen afterwards; real lines read their own base
				// frame rate and current profile.
				foreach (ISubDevice subDevice in this.Target.Cameras)
				{
					if (subDevice.Device.SWVersionInt >= 1360u)
					{
						if (subDevice.VirtualLine)
						{
							if (!list.Contains(subDevice.Device))
							{
								list.Add(subDevice.Device);
							}
						}
						else
						{
							if (list.Contains(subDevice.Device))
							{
								list.Remove(subDevice.Device);
							}
							this.m_requestCount++;
							subDevice.Device.ReadDeviceValue(BaseFrameRate, (ushort)subDevice.ID, null, RcpPlusValue.GetRcppDataType(BaseFrameRate), new ValueOptions(this, subDevice));
							this.m_requestCount++;
							subDevice.Device.ReadDeviceValue(EncoderCurrentProfile, (ushort)subDevice.ID, null, RcpPlusValue.GetRcppDataType(EncoderCurrentProfile), new ValueOptions(this, subDevice));
						}
					}
				}
				// For the devices still listed, the base frame rate is read once, from the first
				// real camera of the device.
				if (list.Count<IDevice>() > 0)
				{
					list = list.Distinct<IDevice>().ToList<IDevice>();
					foreach (IDevice device in list)
					{
						foreach (ISubDevice cameraSubDevice in device.Camera.Values)
						{
							Camera camera = cameraSubDevice as Camera;
							if (camera != null && !camera.VirtualLine)
							{
								this.m_requestCount++;
								camera.Device.ReadDeviceValue(BaseFrameRate, (ushort)camera.ID, null, RcpPlusValue.GetRcppDataType(BaseFrameRate), new ValueOptions(this, camera));
								break;
							}
						}
					}
				}
			}
			// The profile buffer is read per camera, and its reply goes to the callback below and
			// not to AddValue.
			if (this.m_streamControls.Any((KeyValuePair<int, EncoderStreamsControlManager.StreamControls> sc) => sc.Value.Profile != null))
			{
				foreach (Camera targetCamera in this.Target.Cameras)
				{
					this.m_requestCount++;
					ValueOptions options = new ValueOptions(this, targetCamera);
					targetCamera.Device.ReadDeviceValue(EncoderProfile, (ushort)targetCamera.ID, null, RcpPlusValue.GetRcppDataType(EncoderProfile), options);
					// Stores the buffer and, once every selected camera of that device has one,
					// finds out whether its profiles are per coder. Devices with version 1616 or
					// higher are asked, and the answer reaches AddValue, which then loads the
					// settings; older devices are marked not per coder and loaded at once.
					options.Callback = delegate(string id, object val, ValueOptions vo)
					{
						if (vo.Error)
						{
							this.RWError(id, vo);
						}
						else
						{
							Camera taggedCamera = vo.Tag as Camera;
							this.ReceivedCount++;
							this.m_encoderProfile[taggedCamera] = (val as byte[]);
							if (this.SelectedCameras(taggedCamera.Device).All((Camera c) => this.m_encoderProfile.ContainsKey(c)))
							{
								if (taggedCamera.Device.SWVersionInt >= 1616u)
								{
									this.m_requestCount++;
									taggedCamera.Device.ReadDeviceValue(BaseOperationModeTypeReq, 0, new ValueOptions(this, null));
									this.m_requestCount++;
									taggedCamera.Device.ReadDeviceValue(CoderSpecificEncProf, 0, new ValueOptions(this, null));
								}
								else
								{
									this.m_profilePerCoder.Add(taggedCamera.Device, false);
									this.LoadEncoderSettings(taggedCamera.Device);
								}
							}
						}
						this.CheckReceiveStatus();
					};
				}
			}
			// The resolution options of each camera are read on devices with version 1616 or
			// higher.
			foreach (ISubDevice targetSubDevice in this.Target.Cameras)
			{
				if (targetSubDevice.Device.SWVersionInt >= 1616u)
				{
					this.m_requestCount++;
					targetSubDevice.Device.ReadDeviceValue(EncProfileResolutionsOptions, (ushort)targetSubDevice.ID, new ValueOptions(this, targetSubDevice));
				}
			}
			this.EndLoad();
		}

		/// <summary>
		/// Writes one value per selected camera as returned by getVal, which may return null for a
		/// camera without cached data. The lowest bit is set on the first pass; later passes find
		/// it already set.
		/// </summary>
		public void SaveVideoLineValue(OpCode opcode, Func<Camera, object> getVal)
		{
			foreach (Camera camera in this.Target.Cameras)
			{
				this.m_requestCount++;
				if (((uint)opcode & 1u) != 1u)
				{
					opcode = (OpCode)((uint)opcode | 1u);
				}
				camera.Device.WriteDeviceValue(opcode, (ushort)camera.ID, getVal(camera), new ValueOptions(this, camera));
			}
		}

		/// <summary>
		/// Writes the same value and descriptor to every target device.
		/// </summary>
		public void SaveValue(OpCode opcode, object val, ushort numDesc)
		{
			foreach (IDevice device in this.Target.Devices)
			{
				this.m_requestCount++;
				if (((uint)opcode & 1u) != 1u)
				{
					opcode = (OpCode)((uint)opcode | 1u);
				}
				device.WriteDeviceValue(opcode, numDesc, val, new ValueOptions(this, null));
			}
		}

		/// <summary>
		/// Does nothing without target devices. Order matters: coder modes are written first, then
		/// the base operation mode, then the profile buffer (after copy streams have been given
		/// stream 1's profile), and last the per-preset parameters, using presets computed from the
		/// updated profile buffer.
		/// </summary>
		public override void SaveValues()
		{
			if (base.Info.IDynParentControl.IResourceView.Targets.Devices == null || base.Info.IDynParentControl.IResourceView.Targets.Devices.Count<IDevice>() == 0)
			{
				return;
			}
			this.BeginSave();
			bool profileSet = false;
			// Each changed coder mode is written to the coder id that the stream uses on each
			// camera.
			foreach (int stream in EncoderStreamsControlManager.validStreams)
			{
				uint coderMode;
				if (this.m_streamControls[stream].Coder != null && this.m_streamControls[stream].Coder.IsValueChanged && uint.TryParse(this.m_streamControls[stream].Coder.ValueString, out coderMode))
				{
					foreach (ISubDevice subDevice in this.Target.Cameras)
					{
						Camera camera = subDevice as Camera;
						this.m_requestCount++;
						ushort videoCoderId = camera.GetVideoCoderId(stream);
						camera.Device.WriteDeviceValue((OpCode)((uint)CoderOperationModeRead | 1u), videoCoderId, coderMode, new ValueOptions(this, null));
					}
				}
			}
			// After the stream limits change, each copy stream other than stream 1 gets stream 1's
			// profile number so the profile buffer written below matches.
			if (this.StreamLimits != null && this.StreamLimits.IsValueChanged)
			{
				this.SaveVideoLineValue(BaseOperationMode, (Camera cam) => (!this.m_baseOperationMode.ContainsKey(cam)) ? null : this.m_baseOperationMode[cam]);
				foreach (KeyValuePair<int, EncoderStreamsControlManager.StreamControls> keyValuePair in this.m_streamControls)
				{
					if (keyValuePair.Key != EncoderStreamsControlManager.S1 && keyValuePair.Value.Profile != null && this.IsCopyStream(keyValuePair.Key))
					{
						uint s1Profile = 0U;
						if (uint.TryParse(this.m_streamControls[EncoderStreamsControlManager.S1].Profile.ValueString, out s1Profile))
						{
							this.SetEncoderProfile(keyValuePair.Key, s1Profile);
							profileSet = true;
						}
					}
				}
			}
			// Same handling when any stream's main property changed, limited to copy streams whose
			// own main property changed.
			if (this.m_streamControls.Any(delegate(KeyValuePair<int, EncoderStreamsControlManager.StreamControls> kvp)
			{
				bool result;
				if (kvp.Value.MainProperty != null)
				{
					result = kvp.Value.MainProperty.IsValueChanged;
				}
				else
				{
					result = false;
				}
				return result;
			}))
			{
				this.SaveVideoLineValue(BaseOperationMode, (Camera cam) => (!this.m_baseOperationMode.ContainsKey(cam)) ? null : this.m_baseOperationMode[cam]);
				foreach (KeyValuePair<int, EncoderStreamsControlManager.StreamControls> keyValuePair2 in this.m_streamControls)
				{
					if (keyValuePair2.Key != EncoderStreamsControlManager.S1 && this.IsCopyStream(keyValuePair2.Key) && keyValuePair2.Value.MainProperty != null && keyValuePair2.Value.MainProperty.IsValueChanged)
					{
						uint copiedProfile = 0U;
						if (uint.TryParse(this.m_streamControls[EncoderStreamsControlManager.S1].Profile.ValueString, out copiedProfile))
						{
							this.SetEncoderProfile(keyValuePair2.Key, copiedProfile);
							profileSet = true;
						}
					}
				}
			}
			// The profile buffer is written when the code above changed it or when any profile
			// control changed.
			if (profileSet || EncoderStreamsControlManager.validStreams.Any((int x) => this.m_streamControls[x].Profile != null && this.m_streamControls[x].Profile.IsValueChanged))
			{
				this.SaveVideoLineValue(EncoderProfile, (Camera cam) => (!this.m_encoderProfile.ContainsKey(cam)) ? null : this.m_encoderProfile[cam]);
			}
			// For each changed single-valued parameter control, the value is written to the active
			// preset of every camera that has cached values for that parameter; a camera whose
			// preset cannot be found, or a value that does not parse, adds an empty error message
			// to the control.
			foreach (int key in EncoderStreamsControlManager.validStreams)
			{
				if (this.m_streamControls[key].Profile != null)
				{
					foreach (KeyValuePair<StreamControls.StreamControl, OpCode> keyValuePair3 in this.ControlToOpcode)
					{
						IDynControl dynControl = this.m_streamControls[key][keyValuePair3.Key];
						if (dynControl != null && !dynControl.MultipleValue && dynControl.IsValueChanged)
						{
							uint value;
							if (uint.TryParse(dynControl.ValueString, out value))
							{
								foreach (KeyValuePair<Camera, Dictionary<ushort, uint>> keyValuePair4 in this.ProfileContainers[keyValuePair3.Value])
								{
									ushort preset;
									if (this.TryGetEncoderPreset(keyValuePair4.Key, key, out preset))
									{
										this.m_requestCount++;
										keyValuePair4.Key.Device.WriteDeviceValue((OpCode)((uint)keyValuePair3.Value | 1u), preset, value, new ValueOptions(this, null));
									}
									else
									{
										dynControl.AddErrorMessage("");
									}
								}
							}
							else
							{
								dynControl.AddErrorMessage("");
							}
						}
					}
				}
			}
			this.EndSave();
		}

		/// <summary>
		/// Parses a list of records, each starting with a 2-byte length (the whole record) and a
		/// 2-byte tag. Tag 2 marks an encoder-specific record with stream and coder bytes and moves
		/// the ID, width and height fields 4 bytes further. E.g. with tag 1 the three 32-bit fields
		/// sit at record offsets 4, 8 and 12; with tag 2 at 8, 12 and 16. Null data gives an empty
		/// list.
		/// </summary>
		public static List<EncoderStreamsControlManager.Resolution> GetResolutions(byte[] data)
		{
			List<EncoderStreamsControlManager.Resolution> list = new List<EncoderStreamsControlManager.Resolution>();
			if (data == null)
			{
				return list;
			}
			for (int i = 0; i < data.Length; i += (int)((ushort)BinUtil.Parsers[DataType.UWORD].Invoke(new ArraySegment<byte>(data, i, 2))))
			{
				ushort tag = (ushort)BinUtil.Parsers[DataType.UWORD].Invoke(new ArraySegment<byte>(data, i + 2, 2));
				byte stream = 0;
				byte coder = 0;
				bool perEncoder = false;
				int offset = i + 4;
				if (tag == 2)
				{
					perEncoder = true;
					stream = data[offset];
					coder = data[offset + 1];
					offset += 4;
				}
				EncoderStreamsControlManager.Resolution item = new EncoderStreamsControlManager.Resolution(perEncoder, stream, coder)
				{
					ID = (uint)BinUtil.Parsers[DataType.U32].Invoke(new ArraySegment<byte>(data, offset, 4)),
					Width = (uint)BinUtil.Parsers[DataType.U32].Invoke(new ArraySegment<byte>(data, offset + 4, 4)),
					Height = (uint)BinUtil.Parsers[DataType.U32].Invoke(new ArraySegment<byte>(data, offset + 8, 4))
				};
				list.Add(item);
			}
			return list;
		}

		/// <summary>
		/// Stores the name under the descriptor for every listed camera after
		/// UnicodeConverter.DefaultToUTF8.
		/// </summary>
		private void SetEncoderName(IEnumerable<Camera> cameras, object value, ushort numDescr)
		{
			foreach (Camera key in cameras)
			{
				if (!this.m_mpeg4Names.ContainsKey(key))
				{
					this.m_mpeg4Names[key] = new Dictionary<ushort, string>();
				}
				this.m_mpeg4Names[key][numDescr] = Garnerex.DormeTra.ConfigManager.Shared.Converters.Unicode.UnicodeConverter.DefaultToUTF8((string)value);
			}
		}

		/// <summary>
		/// Walks length and tag records like GetResolutions and maps each tag to an opcode, so one
		/// combined reply fills several caches. Unknown tags are skipped by their length; a value
		/// that fails Convert.ToUInt32 is dropped without error.
		/// </summary>
		private void ParseEncoderParams(IEnumerable<Camera> cameras, byte[] payload, ushort numDescr, ValueOptions vo)
		{
			int i = 0;
			while (i < payload.Length)
			{
				ushort length = (ushort)BinUtil.Parsers[DataType.UWORD].Invoke(new ArraySegment<byte>(payload, i, 2));
				ushort tag = (ushort)BinUtil.Parsers[DataType.UWORD].Invoke(new ArraySegment<byte>(payload, i + 2, 2));
				// The tag goes into the upper 16 bits and 2096 into the lower ones, e.g. tag 3
				// gives 196608 + 2096 = 198704; only results equal to a handled opcode are used.
				uint opcode = (uint)tag << 16 | 2096u;
				switch ((OpCode)opcode)
				{
				case MPEG4Names:
					this.SetEncoderName(cameras, BinUtil.Parsers[DataType.ASCII].Invoke(new ArraySegment<byte>(payload, i + 4, (int)length - 4)), numDescr);
					break;
				case FrameRate:
				case TargetBitrate:
				case MPEG4Resolution:
				case MaxBitrate:
				case MaxBitrateJPEG:
				{
					uint value = (uint)BinUtil.Parsers[DataType.U32].Invoke(new ArraySegment<byte>(payload, i + 4, (int)length - 4));
					Dictionary<Camera, Dictionary<ushort, uint>> dictionary;
					if (this.ProfileContainers.TryGetValue((OpCode)opcode, out dictionary))
					{
						foreach (Camera camera in cameras)
						{
							if (!dictionary.ContainsKey(camera))
							{
								dictionary[camera] = new Dictionary<ushort, uint>();
							}
							try
							{
								dictionary[camera][numDescr] = Convert.ToUInt32(value);
							}
							catch
							{
							}
						}
					}
					break;
				}
				}
				i += (int)length;
			}
		}

		/// <summary>
		/// Entry point for read replies. It parses the reply id into opcode and descriptor, picks
		/// the cameras it belongs to and files the value in the matching cache. Replies are ignored
		/// while frozen or when the value, id or options are missing; a binary opcode without a
		/// byte array sets ReadWriteError and is not counted as received.
		/// </summary>
		public override void AddValue(string id, object val, ValueOptions vo = null)
		{
			uint opcode = 0U;
			ushort numDesc = 1;
			if (base.State == ControlState.Freeze || val == null || string.IsNullOrEmpty(id) || !RcpPlusValue.ParseControlId(id, ref opcode, ref numDesc) || vo == null)
			{
				return;
			}
			// A reply tagged with a camera belongs to that camera only; otherwise it applies to
			// every selected camera of the replying device.
			Camera camera = vo.Tag as Camera;
			List<Camera> list;
			if (camera == null)
			{
				list = new List<Camera>(this.SelectedCameras(vo.Device));
			}
			else
			{
				list = new List<Camera>();
				list.Add(camera);
			}
			List<Camera> cameras = list;
			byte[] array = val as byte[];
			OpCode[] binaryOpcodes = new OpCode[]
			{
				BaseOperationModeCaps,
				BaseOperationModeCapsVerbose,
				EncProfileResolutionsOptions,
				BaseOperationMode,
				CoderOperationModeOptions
			};
			if (binaryOpcodes.Contains((OpCode)opcode) && array == null)
			{
				this.ReadWriteError = true;
			}
			else
			{
				switch ((OpCode)opcode)
				{
				case VidoInputFormat:
				case BaseFrameRate:
					if (camera != null)
					{
						this.CameraContainers[(OpCode)opcode][camera] = Convert.ToUInt32(val);
					}
					break;
				case MPEG4Names:
					this.SetEncoderName(cameras, val, numDesc);
					break;
				case BaseOperationMode:
					// These per-camera cases expect a reply tagged with a camera.
					this.m_baseOperationMode[camera] = array;
					break;
				case BaseOperationModeCaps:
					// Parsing the capability buffer gives the stream count, and the coder reads
					// for those streams start from here.
					this.m_h264OperationModeCaps[camera] = new H264OperationModeCaps(array);
					this.LoadCoderSettings(camera, this.m_h264OperationModeCaps[camera].StreamCount);
					break;
				case GopStuct:
					this.AddToProfileContainer(cameras, (OpCode)opcode, numDesc, Convert.ToByte(val));
					break;
				case EncoderCurrentProfile:
					// Only the first current-profile reply per camera is kept.
					if (camera != null && !this.m_encCurrentProfile.ContainsKey(camera))
					{
						this.m_encCurrentProfile.Add(camera, ConvertArray.ToInt32List((byte[])val, 0));
					}
					break;
				case BaseOperationModeCapsVerbose:
					this.AddEncModeDesc(array);
					break;
				case BaseOperationModeTypeReq:
					this.m_baseOperationModeType[vo.Device] = (EncoderStreamsControlManager.BaseOperationModeType)Convert.ToUInt16(val);
					break;
				case EncProfileResolutionsOptions:
					this.m_mpeg4Resolutions[camera] = EncoderStreamsControlManager.GetResolutions(array).ToArray();
					break;
				case CoderSpecificEncProf:
					// Receiving the per-coder flag is the last step before the device's profile
					// names and parameters can be read with the right descriptors.
					this.m_profilePerCoder[vo.Device] = Convert.ToBoolean(val);
					this.LoadEncoderSettings(vo.Device);
					break;
				case CoderOperationModeOptions:
				{
					if (!this.m_coderOperationModeOptions.ContainsKey(camera))
					{
						this.m_coderOperationModeOptions[camera] = new Dictionary<ushort, uint[]>();
					}
					// The reply holds 4-byte mode words, e.g. 12 bytes give 3 modes, stored under
					// the coder id used as the descriptor.
					uint[] modes = new uint[array.Length / 4];
					for (int i = 0; i < array.Length; i += 4)
					{
						modes[i >> 2] = (uint)BinUtil.Parsers[DataType.U32].Invoke(new ArraySegment<byte>(array, i, 4));
					}
					this.m_coderOperationModeOptions[camera][numDesc] = modes;
					break;
				}
				case EncoderProfileParams:
					this.ParseEncoderParams(cameras, (byte[])val, numDesc, vo);
					break;
				case FrameRate:
				case TargetBitrate:
				case MPEG4Resolution:
				case MaxBitrate:
				case MaxBitrateJPEG:
				case CoderOperationModeRead:
					this.AddToProfileContainer(cameras, (OpCode)opcode, numDesc, Convert.ToUInt32(val));
					break;
				}
				this.ReceivedCount++;
			}
			this.CheckReceiveStatus();
		}

		/// <summary>
		/// Stores one value under the descriptor for each camera and creates the camera's inner
		/// dictionary on first use; the opcode must be one of the outer ProfileContainers keys.
		/// </summary>
		private void AddToProfileContainer(IEnumerable<Camera> cameras, OpCode opcode, ushort numdesc, uint value)
		{
			Dictionary<Camera, Dictionary<ushort, uint>> dictionary = this.ProfileContainers[opcode];
			foreach (Camera key in cameras)
			{
				if (!dictionary.ContainsKey(key))
				{
					dictionary[key] = new Dictionary<ushort, uint>();
				}
				dictionary[key][numdesc] = value;
			}
		}

		/// <summary>
		/// Yields the device's cameras that are also in the target, in the device's own order.
		/// </summary>
		private IEnumerable<Camera> SelectedCameras(IDevice dev)
		{
			foreach (Camera camera in dev.Camera.Values)
			{
				if (camera != null && this.Target.Cameras.Contains(camera))
				{
					yield return camera;
				}
			}
		}

		/// <summary>
		/// Status 160 adds an authorization message before the base handling.
		/// </summary>
		public override void RWError(string id, ValueOptions vo)
		{
			if (vo.Status == 160)
			{
				this.AddErrorMessage(EncoderStreamsControlManager.tr("Authorization required."));
			}
			base.RWError(id, vo);
		}

		/// <summary>
		/// Skips a 4-byte header and reads 36-byte descriptor records, e.g. 76 bytes give (76 - 4)
		/// / 36 = 2 records at offsets 4 and 40; partial trailing bytes are ignored.
		/// </summary>
		private void AddEncModeDesc(byte[] response)
		{
			if (response == null)
			{
				return;
			}
			uint num = ConvertArray.ToUInt32(response, 0);
			int count = (response.Length - 4) / 36;
			for (int i = 0; i < count; i++)
			{
				EncModeDesc encModeDesc = new EncModeDesc(new ArraySegment<byte>(response, 4 + i * 36, 36));
				if (!this.m_encModeDesc.ContainsKey(encModeDesc.EncBaseModeId))
				{
					this.m_encModeDesc.Add(encModeDesc.EncBaseModeId, encModeDesc);
				}
			}
		}

		protected override void OnValuesLoaded()
		{
			this.SetValuesForRegistredControls();
		}

		/// <summary>
		/// Clears the change flags of the manager and every registered control after a save.
		/// </summary>
		protected override void OnValuesSaved()
		{
			this.IsValueChanged = false;
			foreach (IDynControl dynControl in this.m_registeredControlsByKey.Values)
			{
				dynControl.IsValueChanged = false;
			}
		}

		/// <summary>
		/// Empties the caches before a new load. Inner name and parameter dictionaries are cleared
		/// but their camera keys stay, so counts over ProfileContainers still include cameras from
		/// earlier loads.
		/// </summary>
		public override void Reset()
		{
			this.m_gopStructOpt.Clear();
			this.m_h264OperationModeCaps.Clear();
			this.m_encModeDesc.Clear();
			this.m_baseOperationMode.Clear();
			this.m_encoderProfile.Clear();
			foreach (KeyValuePair<Camera, Dictionary<ushort, string>> keyValuePair in this.m_mpeg4Names)
			{
				keyValuePair.Value.Clear();
			}
			foreach (KeyValuePair<OpCode, Dictionary<Camera, Dictionary<ushort, uint>>> keyValuePair2 in this.ProfileContainers)
			{
				foreach (KeyValuePair<Camera, Dictionary<ushort, uint>> keyValuePair3 in keyValuePair2.Value)
				{
					keyValuePair3.Value.Clear();
				}
			}
			foreach (KeyValuePair<OpCode, Dictionary<Camera, uint>> keyValuePair4 in this.CameraContainers)
			{
				keyValuePair4.Value.Clear();
			}
			base.Reset();
			this.m_baseOperationModeType.Clear();
			this.m_coderOperationModeOptions.Clear();
			this.m_profilePerCoder.Clear();
			this.m_encCurrentProfile.Clear();
			this.m_lastSelectedProfileControl = null;
		}

		/// <summary>
		/// Keys of the form "stream.id" file the control in that stream's slot, with a null,
		/// "value" or "id" attribute counting as the control's own value. The control with
		/// ControlID "StreamLimits" is kept apart, and every control gets its change handlers
		/// hooked up here.
		/// </summary>
		public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
		{
			int stream;
			string controlId;
			if (this.TryGetStreamID(key, out stream, out controlId))
			{
				if (attibuteName == null || attibuteName == "value" || attibuteName == "id")
				{
					this.m_streamControls[stream].Set(iDynControl, controlId, null);
				}
				else
				{
					this.m_streamControls[stream].Set(iDynControl, controlId, new AttributeInfo(iDynControl, attibuteName));
				}
			}
			if (iDynControl.Info.ControlID == "StreamLimits")
			{
				this.StreamLimits = iDynControl;
			}
			base.RegisterControl(iDynControl, attibuteName, key);
			this.RegisterEventsHandler(iDynControl);
		}

		/// <summary>
		/// Takes the key from the control when none is given, then clears the stream slot holding
		/// that control before the base removal.
		/// </summary>
		public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				key = this.GetKey(iDynControl);
			}
			int stream;
			string controlId;
			if (this.TryGetStreamID(key, out stream, out controlId))
			{
				if (attibuteName == null || attibuteName == "value" || attibuteName == "id")
				{
					this.m_streamControls[stream].Remove(iDynControl, controlId, null);
				}
				else
				{
					this.m_streamControls[stream].Remove(iDynControl, controlId, new AttributeInfo(iDynControl, attibuteName));
				}
			}
			base.DeregisterControl(iDynControl, attibuteName, key);
		}

		/// <summary>
		/// Sets each registered attribute to the string GetValue returns for its key, passing the
		/// stream number when the key has a stream prefix and -1 otherwise; a null result leaves
		/// the attribute as it is. A null control list means all controls.
		/// </summary>
		protected void SetRegistredAttributes(IEnumerable<IDynControl> controlsToset)
		{
			foreach (KeyValuePair<string, List<AttributeInfo>> keyValuePair in this.m_registredAttibutesByKey)
			{
				foreach (AttributeInfo attributeInfo in keyValuePair.Value)
				{
					IDynControl targetIDynControl = attributeInfo.TargetIDynControl;
					if (controlsToset == null || controlsToset.Contains(targetIDynControl))
					{
						if (targetIDynControl != null)
						{
							string text = "";
							int stream;
							string controlId;
							if (this.TryGetStreamID(keyValuePair.Key, out stream, out controlId))
							{
								bool streamMultiple;
								bool streamDisabled;
								text = this.GetValue(controlId, stream, out streamMultiple, out streamDisabled);
							}
							else
							{
								bool isMultiple;
								bool isDisabled;
								text = this.GetValue(keyValuePair.Key, -1, out isMultiple, out isDisabled);
							}
							if (text != null)
							{
								targetIDynControl.SetAttribute(attributeInfo.AttributeName, text);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// After the full refresh, the stream-limits combo box is hidden when it offers at most one
		/// entry. The main-property controls are all hidden when the largest of their item counts
		/// is exactly 1.
		/// </summary>
		private void SetValuesForRegistredControls()
		{
			this.SetValuesForRegistredControls(null);
			if (this.StreamLimits != null && !this.StreamLimits.MultipleValue && this.StreamLimits.ControlObject is IComboBox && (this.StreamLimits.ControlObject as IComboBox).Items.Count <= 1)
			{
				this.StreamLimits.Visible = false;
			}
			int maxItemCount = 0;
			foreach (KeyValuePair<int, EncoderStreamsControlManager.StreamControls> keyValuePair in this.ValidStreams)
			{
				if (keyValuePair.Value.MainProperty != null)
				{
					IComboBox comboBox = keyValuePair.Value.MainProperty.ControlObject as IComboBox;
					if (comboBox.Items.Count > maxItemCount)
					{
						maxItemCount = comboBox.Items.Count;
					}
				}
			}
			if (maxItemCount == 1)
			{
				foreach (KeyValuePair<int, EncoderStreamsControlManager.StreamControls> keyValuePair2 in this.ValidStreams)
				{
					if (keyValuePair2.Value.MainProperty != null)
					{
						keyValuePair2.Value.MainProperty.Visible = false;
					}
				}
			}
		}

		/// <summary>
		/// Finds which stream and which slot hold the control; when none does, it returns false
		/// with stream -1.
		/// </summary>
		private bool TryMap(IDynControl c, out EncoderStreamsControlManager.StreamControls.StreamControl sc, out int stream)
		{
			stream = -1;
			sc = EncoderStreamsControlManager.StreamControls.StreamControl.Coder;
			foreach (KeyValuePair<int, EncoderStreamsControlManager.StreamControls> keyValuePair in this.m_streamControls)
			{
				if (keyValuePair.Value.TryMap(c, out sc))
				{
					stream = keyValuePair.Key;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the registered "stream.coder" control's value; fails when it is missing, multiple,
		/// empty or not a number.
		/// </summary>
		private bool GetCoderControlValue(int stream, out int coder)
		{
			coder = 0;
			IDynControl dynControl;
			if (this.m_registeredControlsByKey.TryGetValue(string.Format("{0}.{1}", stream, "coder"), out dynControl) && dynControl != null && !dynControl.MultipleValue && !string.IsNullOrEmpty(dynControl.ValueString) && int.TryParse(dynControl.ValueString, out coder))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Parameter controls get one value per selected camera taken from the active preset
		/// (stream 1's preset for a copy stream, which also disables the control), and an empty
		/// error message for each camera without data; RequestCount is set to the camera count
		/// first. Other stream controls take their value from GetValue, and a resolution of "0"
		/// hides the control.
		/// </summary>
		private void SetValueForRegistredControl(IDynControl dc, EncoderStreamsControlManager.StreamControls.StreamControl sc, int stream)
		{
			OpCode opCode;
			Dictionary<Camera, Dictionary<ushort, uint>> dictionary;
			if (this.profileOpCodes.TryGetValue(sc, out opCode) && this.ProfileContainers.TryGetValue(opCode, out dictionary))
			{
				dc.Reset();
				dc.RequestCount = this.Target.Cameras.Count<ISubDevice>();
				foreach (Camera camera in this.Target.Cameras)
				{
					bool copyStream = this.IsCopyStream(stream, camera);
					ushort preset;
					Dictionary<ushort, uint> presetValues;
					uint presetValue;
					if (this.TryGetEncoderPreset(camera, (!copyStream) ? stream : EncoderStreamsControlManager.S1, out preset) && dictionary.TryGetValue(camera, out presetValues) && presetValues.TryGetValue(preset, out presetValue))
					{
						dc.AddValue(dc.Info.ID, presetValue, null);
					}
					else
					{
						dc.AddErrorMessage("");
					}
					if (copyStream)
					{
						dc.AlwaysDisabled = true;
					}
				}
			}
			else
			{
				int streamID;
				string controlId;
				if (this.TryGetStreamID(this.GetKey(dc), out streamID, out controlId))
				{
					bool isMultiple;
					bool alwaysDisabled;
					string value = this.GetValue(controlId, stream, out isMultiple, out alwaysDisabled);
					if (isMultiple)
					{
						dc.MultipleValue = true;
					}
					else
					{
						dc.ValueString = value;
					}
					dc.AlwaysDisabled = alwaysDisabled;
					if (controlId == "resolution")
					{
						dc.Visible = (value != "0");
					}
				}
			}
		}

		/// <summary>
		/// Change events are switched off while values are pushed into the controls, so the
		/// handlers do not treat loaded values as user edits. Coder controls are filled in the
		/// first pass, so that the second pass can show or hide the bitrate controls by coder
		/// value.
		/// </summary>
		protected void SetValuesForRegistredControls(IEnumerable<IDynControl> controlsToset)
		{
			this.RegisterEventsHandlers(false);
			foreach (IDynControl dynControl in (from kvp in this.m_registeredControlsByKey
			where controlsToset == null || controlsToset.Contains(kvp.Value)
			select kvp).Select((KeyValuePair<string, IDynControl> kvp) => kvp.Value))
			{
				if (dynControl != null)
				{
					EncoderStreamsControlManager.StreamControls.StreamControl sc;
					int stream;
					if (this.TryMap(dynControl, out sc, out stream))
					{
						if (this.GetKey(dynControl).Contains("coder"))
						{
							this.SetValueForRegistredControl(dynControl, sc, stream);
						}
					}
					else
					{
						string key = this.GetKey(dynControl);
						if (key == "StreamLimits")
						{
							// The stream-limits control becomes multiple when cameras differ in
							// stream count or one lacks capabilities; otherwise each camera adds
							// its buffer as a decimal BigInteger, which matches the keys built by
							// GetH264Modes.
							if (!this.m_h264OperationModeCaps.All((KeyValuePair<Camera, H264OperationModeCaps> x) => x.Value.StreamCount == this.m_h264OperationModeCaps.First<KeyValuePair<Camera, H264OperationModeCaps>>().Value.StreamCount))
							{
								dynControl.MultipleValue = true;
							}
							else
							{
								dynControl.RequestCount = this.m_baseOperationMode.Count;
								foreach (KeyValuePair<Camera, byte[]> keyValuePair in this.m_baseOperationMode)
								{
									H264OperationModeCaps h264OperationModeCaps;
									if (!this.m_h264OperationModeCaps.TryGetValue(keyValuePair.Key, out h264OperationModeCaps))
									{
										dynControl.MultipleValue = true;
										break;
									}
									dynControl.AddValue(dynControl.Info.ID, new BigInteger(keyValuePair.Value).ToString(), null);
								}
							}
						}
					}
				}
			}
			foreach (IDynControl registeredControl in (from kvp in this.m_registeredControlsByKey
			where controlsToset == null || controlsToset.Contains(kvp.Value)
			select kvp).Select((KeyValuePair<string, IDynControl> kvp) => kvp.Value))
			{
				EncoderStreamsControlManager.StreamControls.StreamControl streamControl;
				int controlStream;
				if (registeredControl != null && this.TryMap(registeredControl, out streamControl, out controlStream) && !this.GetKey(registeredControl).Contains("coder"))
				{
					this.SetValueForRegistredControl(registeredControl, streamControl, controlStream);
					// Coder value 0, JPEG in CoderOperationMode, shows the JPEG bitrate control
					// and hides the other two; any other value does the reverse.
					if (streamControl == EncoderStreamsControlManager.StreamControls.StreamControl.TargetBitrate || streamControl == EncoderStreamsControlManager.StreamControls.StreamControl.MaxBitrate || streamControl == EncoderStreamsControlManager.StreamControls.StreamControl.MaxBitrateJPEG)
					{
						int coder;
						if (this.GetCoderControlValue(controlStream, out coder))
						{
							switch (streamControl)
							{
							case EncoderStreamsControlManager.StreamControls.StreamControl.MaxBitrate:
								registeredControl.Visible = (coder != 0);
								break;
							case EncoderStreamsControlManager.StreamControls.StreamControl.MaxBitrateJPEG:
								registeredControl.Visible = (coder == 0);
								break;
							case EncoderStreamsControlManager.StreamControls.StreamControl.TargetBitrate:
								registeredControl.Visible = (coder != 0);
								break;
							}
						}
					}
				}
			}
			this.SetRegistredAttributes(controlsToset);
			this.RegisterEventsHandlers(true);
			// With events back on, each stream's bitrate limits, frame-rate state and overlay
			// controls are updated from the new values.
			foreach (int validStream in EncoderStreamsControlManager.validStreams)
			{
				this.UpdateMaxBitrate(this.m_streamControls[validStream].MaxBitrate);
				this.UpdateMaxBitrate(this.m_streamControls[validStream].MaxBitrateJPEG);
				this.UpdateFrameRateState(validStream);
				this.SetIVAOverlay(validStream);
			}
		}

		/// <summary>
		/// Builds the target from the parent view and counts the devices whose firmware passes the
		/// check used by the mode value maps; it must run before any load.
		/// </summary>
		public override void FinishControlCreation()
		{
			base.FinishControlCreation();
			this.Target = new IoTarget(base.Info.IDynParentControl.IResourceView.Targets);
			this.m_fwVersionBe450 = this.Target.Devices.Where((IDevice dev) => RcppUtil.IsDeviceFirmwareVersion(dev, ">=", 1104u)).Count<IDevice>();
		}

		/// <summary>
		/// Hooks the change handlers for whichever stream slot the new control fills; bitrate
		/// controls get two handlers. The first call of RegisterEventsHandlers(false) removes
		/// these, and the following enable attaches each once again.
		/// </summary>
		protected void RegisterEventsHandler(IDynControl target)
		{
			if (this.m_streamControls == null)
			{
				return;
			}
			foreach (EncoderStreamsControlManager.StreamControls streamControls in this.m_streamControls.Values)
			{
				if (streamControls.MaxBitrate != null && target == streamControls.MaxBitrate)
				{
					streamControls.MaxBitrate.valueChanged += this.UpdateMaxBitrate;
				}
				if (streamControls.TargetBitrate != null && target == streamControls.TargetBitrate)
				{
					streamControls.TargetBitrate.valueChanged += this.UpdateMaxBitrate;
				}
				if (streamControls.Coder != null && target == streamControls.Coder)
				{
					streamControls.Coder.valueChanged += this.OnCoderChanged;
				}
				if (streamControls.MainProperty != null && target == streamControls.MainProperty)
				{
					streamControls.MainProperty.valueChanged += this.OnMainPropertyChanged;
				}
				if (streamControls.Resolution != null && target == streamControls.Resolution)
				{
					streamControls.Resolution.valueChanged += this.OnResolutionChanged;
				}
				if (streamControls.Profile != null && target == streamControls.Profile)
				{
					streamControls.Profile.valueChanged += this.OnProfileChanged;
				}
				if (streamControls.FrameRate != null && target == streamControls.FrameRate)
				{
					streamControls.FrameRate.valueChanged += this.OnProfileValueChanged;
				}
				if (streamControls.MaxBitrate != null && target == streamControls.MaxBitrate)
				{
					streamControls.MaxBitrate.valueChanged += this.OnProfileValueChanged;
				}
				if (streamControls.TargetBitrate != null && target == streamControls.TargetBitrate)
				{
					streamControls.TargetBitrate.valueChanged += this.OnProfileValueChanged;
				}
			}
		}

		/// <summary>
		/// Adds or removes every change handler on every filled stream slot and on the
		/// stream-limits control.
		/// </summary>
		protected void RegisterEventsHandlers(bool enabled)
		{
			if (this.m_streamControls == null)
			{
				return;
			}
			if (this.StreamLimits != null)
			{
				if (enabled)
				{
					this.StreamLimits.valueChanged += this.OnStreamLimitChanged;
				}
				else
				{
					this.StreamLimits.valueChanged -= this.OnStreamLimitChanged;
				}
			}
			foreach (EncoderStreamsControlManager.StreamControls streamControls in this.m_streamControls.Values)
			{
				if (enabled)
				{
					if (streamControls.MaxBitrate != null)
					{
						streamControls.MaxBitrate.valueChanged += this.UpdateMaxBitrate;
					}
					if (streamControls.TargetBitrate != null)
					{
						streamControls.TargetBitrate.valueChanged += this.UpdateMaxBitrate;
					}
					if (streamControls.Coder != null)
					{
						streamControls.Coder.valueChanged += this.OnCoderChanged;
					}
					if (streamControls.MainProperty != null)
					{
						streamControls.MainProperty.valueChanged += this.OnMainPropertyChanged;
					}
					if (streamControls.Resolution != null)
					{
						streamControls.Resolution.valueChanged += this.OnResolutionChanged;
					}
					if (streamControls.Profile != null)
					{
						streamControls.Profile.valueChanged += this.OnProfileChanged;
					}
					if (streamControls.FrameRate != null)
					{
						streamControls.FrameRate.valueChanged += this.OnProfileValueChanged;
					}
					if (streamControls.MaxBitrate != null)
					{
						streamControls.MaxBitrate.valueChanged += this.OnProfileValueChanged;
					}
					if (streamControls.TargetBitrate != null)
					{
						streamControls.TargetBitrate.valueChanged += this.OnProfileValueChanged;
					}
				}
				else
				{
					if (streamControls.MaxBitrate != null)
					{
						streamControls.MaxBitrate.valueChanged -= this.UpdateMaxBitrate;
					}
					if (streamControls.TargetBitrate != null)
					{
						streamControls.TargetBitrate.valueChanged -= this.UpdateMaxBitrate;
					}
					if (streamControls.Coder != null)
					{
						streamControls.Coder.valueChanged -= this.OnCoderChanged;
					}
					if (streamControls.MainProperty != null)
					{
						streamControls.MainProperty.valueChanged -= this.OnMainPropertyChanged;
					}
					if (streamControls.Resolution != null)
					{
						streamControls.Resolution.valueChanged -= this.OnResolutionChanged;
					}
					if (streamControls.Profile != null)
					{
						streamControls.Profile.valueChanged -= this.OnProfileChanged;
					}
					if (streamControls.FrameRate != null)
					{
						streamControls.FrameRate.valueChanged -= this.OnProfileValueChanged;
					}
					if (streamControls.MaxBitrate != null)
					{
						streamControls.MaxBitrate.valueChanged -= this.OnProfileValueChanged;
					}
					if (streamControls.TargetBitrate != null)
					{
						streamControls.TargetBitrate.valueChanged -= this.OnProfileValueChanged;
					}
				}
			}
		}

		/// <summary>
		/// Writes the new value into the cached parameter of each camera's active preset, where the
		/// camera already has cached values for that parameter, so a later refresh or save uses it.
		/// </summary>
		private void OnProfileValueChanged(IDynControl idc)
		{
			if (idc.MultipleValue)
			{
				return;
			}
			int streamID = -1;
			if (!this.TryGetStreamID(idc, out streamID) || this.m_streamControls[streamID] == null)
			{
				return;
			}
			uint val = 0U;
			if (!uint.TryParse(idc.ValueString, out val))
			{
				return;
			}
			EncoderStreamsControlManager.StreamControls.StreamControl key;
			int num;
			OpCode opCode;
			if (this.TryMap(idc, out key, out num) && this.profileOpCodes.TryGetValue(key, out opCode))
			{
				Dictionary<Camera, Dictionary<ushort, uint>> dictionary;
				if (!this.ProfileContainers.TryGetValue(opCode, out dictionary))
				{
					return;
				}
				foreach (Camera camera in this.Target.Cameras)
				{
					ushort preset;
					Dictionary<ushort, uint> presetValues;
					if (this.TryGetEncoderPreset(camera, streamID, out preset) && dictionary.TryGetValue(camera, out presetValues))
					{
						presetValues[preset] = val;
						this.IsValueChanged = true;
					}
				}
			}
		}

		/// <summary>
		/// Writes the new profile into the profile buffers, disables the stream's parameter
		/// controls and reloads their values for the new presets. The continuation enables and
		/// refreshes them and marks the latest selected profile control as changed when it is not
		/// already.
		/// </summary>
		private void OnProfileChanged(IDynControl idc)
		{
			if (idc.MultipleValue)
			{
				return;
			}
			int streamID = -1;
			if (!this.TryGetStreamID(idc, out streamID) || this.m_streamControls[streamID] == null)
			{
				return;
			}
			uint profile = 0U;
			if (uint.TryParse(idc.ValueString, out profile))
			{
				this.SetEncoderProfile(streamID, profile);
			}
			foreach (IDynControl dynControl in this.m_streamControls[streamID].EncoderProfileControls)
			{
				dynControl.AlwaysDisabled = true;
			}
			this.RequestCount = 0;
			this.ReceivedCount = 0;
			this.m_lastSelectedProfileControl = idc;
			this.LoadEncoderSettingsAsync(delegate
			{
				foreach (IDynControl control in this.m_streamControls[streamID].EncoderProfileControls)
				{
					control.AlwaysDisabled = false;
				}
				this.SetValuesForRegistredControls(this.m_streamControls[streamID].EncoderProfileControls);
				this.IsValueChanged = true;
				if (this.m_lastSelectedProfileControl != null && !this.m_lastSelectedProfileControl.IsValueChanged)
				{
					this.m_lastSelectedProfileControl.Set("StateSilent", "Changed");
				}
			});
		}

		/// <summary>
		/// Stores the chosen resolution under the stream's current preset and marks the manager
		/// changed.
		/// </summary>
		private void OnResolutionChanged(IDynControl idc)
		{
			if (idc.MultipleValue)
			{
				return;
			}
			int stream = -1;
			if (!this.TryGetStreamID(idc, out stream) || this.m_streamControls[stream] == null)
			{
				return;
			}
			uint value = 0U;
			if (uint.TryParse(idc.ValueString, out value))
			{
				this.SetSDResolution(stream, value);
			}
			this.IsValueChanged = true;
		}

		/// <summary>
		/// Stores the chosen coder mode under each camera's coder id for the stream, then refreshes
		/// the parameter, main-property and profile controls, since bitrate visibility follows the
		/// coder.
		/// </summary>
		private void OnCoderChanged(IDynControl idc)
		{
			if (idc.MultipleValue)
			{
				return;
			}
			int stream = -1;
			if (!this.TryGetStreamID(idc, out stream) || this.m_streamControls[stream] == null)
			{
				return;
			}
			uint coderMode = 0U;
			if (uint.TryParse(idc.ValueString, out coderMode))
			{
				foreach (ISubDevice subDevice in this.Target.Cameras)
				{
					Camera camera = subDevice as Camera;
					ushort videoCoderId = camera.Device.GetVideoCoderId((ushort)camera.ID, stream);
					this.ProfileContainers[CoderOperationModeRead][camera][videoCoderId] = coderMode;
				}
			}
			List<IDynControl> list = new List<IDynControl>(this.m_streamControls[stream].EncoderProfileControls);
			list.AddRange(new IDynControl[]
			{
				this.m_streamControls[stream].MainProperty,
				this.m_streamControls[stream].Profile
			});
			this.SetValuesForRegistredControls(list);
			this.IsValueChanged = true;
		}

		/// <summary>
		/// Writes the chosen mode into every camera's buffer and refreshes the stream's parameter
		/// and profile controls. Unless a propagation is already under way, it then updates the
		/// other streams' allowed modes, the higher ones first, e.g. changing stream 2 with four
		/// streams updates 3, 4 and then 1. With no capabilities the highest stream count is 0 and
		/// only lower streams are visited.
		/// </summary>
		private void OnMainPropertyChanged(IDynControl idc)
		{
			if (idc.MultipleValue)
			{
				return;
			}
			int streamID = -1;
			if (!this.TryGetStreamID(idc, out streamID) || this.m_streamControls[streamID] == null)
			{
				return;
			}
			uint value = 0U;
			if (uint.TryParse(idc.ValueString, out value))
			{
				this.SetStreamValue(streamID, value);
			}
			List<IDynControl> list = new List<IDynControl>(this.m_streamControls[streamID].EncoderProfileControls);
			list.Add(this.m_streamControls[streamID].Profile);
			this.SetValuesForRegistredControls(list);
			if (!this.m_updatingMainProperties)
			{
				this.m_updatingMainProperties = true;
				int maxStreamCount = this.m_h264OperationModeCaps.Select((KeyValuePair<Camera, H264OperationModeCaps> x) => x.Value.StreamCount).DefaultIfEmpty().Max();
				for (int i = streamID + 1; i <= maxStreamCount; i++)
				{
					this.UpdateStream(streamID, i);
				}
				for (int j = streamID - 1; j >= EncoderStreamsControlManager.S1; j--)
				{
					this.UpdateStream(streamID, j);
				}
				this.m_updatingMainProperties = false;
			}
			this.IsValueChanged = true;
		}

		/// <summary>
		/// Rebuilds the target stream's value map from the changed stream's selection (or uses the
		/// fixed map), keeps its current value when the new map still holds it and otherwise picks
		/// the first entry. It then applies the value through OnMainPropertyChanged, which the
		/// guard keeps from propagating again.
		/// </summary>
		private void UpdateStream(int changedStream, int targetStream)
		{
			bool multiple = false;
			string text = (this.m_fwVersionBe450 > 0) ? this.GetH264ModesFromUI(changedStream, targetStream, out multiple) : EncoderStreamsControlManager.opModeFW450;
			if (this.m_streamControls[targetStream].MainProperty.Get("valuemap").ToString() != text)
			{
				this.m_streamControls[targetStream].MainProperty.SetAttribute("valuemap", text);
			}
			string targetStreamValue = this.m_streamControls[targetStream].MainProperty.ValueString;
			if (text.Length > 0)
			{
				ValueMap valueMap = new ValueMap(text);
				bool valueInMap = targetStreamValue.Length != 0 && valueMap.Any((ValueMapItem item) => item.Value == targetStreamValue);
				this.m_streamControls[targetStream].MainProperty.ValueString = (valueInMap ? targetStreamValue : valueMap.First<ValueMapItem>().Value);
				this.m_streamControls[targetStream].MainProperty.IsValueChanged = true;
				this.OnMainPropertyChanged(this.m_streamControls[targetStream].MainProperty);
			}
		}

		/// <summary>
		/// Splits the chosen combination into 4-byte words and applies word n - 1 to stream n, from
		/// the highest stream down. All cameras must support at least the first camera's stream
		/// count; otherwise an error is shown and nothing changes.
		/// </summary>
		private void OnStreamLimitChanged(IDynControl idc)
		{
			if (idc.MultipleValue)
			{
				return;
			}
			BigInteger bigInteger = BigInteger.Parse(idc.ValueString);
			int num = this.m_h264OperationModeCaps.First<KeyValuePair<Camera, H264OperationModeCaps>>().Value.StreamCount;
			if (!this.m_h264OperationModeCaps.All((KeyValuePair<Camera, H264OperationModeCaps> x) => x.Value.StreamCount >= num))
			{
				idc.AddErrorMessage(EncoderStreamsControlManager.tr("Multiple video stream count not supported."));
				return;
			}
			byte[] array = bigInteger.ToByteArray();
			while (num >= EncoderStreamsControlManager.S1)
			{
				uint value = Utils.ToUInt32(array, (num - 1) * 4);
				this.SetStreamValue(num, value);
				List<IDynControl> list = new List<IDynControl>(this.m_streamControls[num].EncoderProfileControls);
				list.Add(this.m_streamControls[num].Profile);
				this.SetValuesForRegistredControls(list);
				num--;
			}
			this.IsValueChanged = true;
		}

		/// <summary>
		/// True for devices whose software version is below 1408 on any platform other than CPP6.
		/// </summary>
		private bool FrameRateDependsOnGob(IDevice device)
		{
			return device.SWVersionInt < 1408u && device.TypeInfo.Platform != DTPlatform.CPP6;
		}

		/// <summary>
		/// A copy stream's overlay controls take stream 1's overlay value and are disabled; other
		/// streams' controls are enabled.
		/// </summary>
		private void SetIVAOverlay(int stream)
		{
			List<AttributeInfo> list;
			if (!this.m_registredAttibutesByKey.TryGetValue(string.Format("{0}.{1}", stream, "vcaoverlayValueMap"), out list))
			{
				return;
			}
			if (this.IsCopyStream(stream))
			{
				List<AttributeInfo> stream1Attributes;
				if (this.m_registredAttibutesByKey.TryGetValue(string.Format("{0}.{1}", 1, "vcaoverlayValueMap"), out stream1Attributes) && stream1Attributes.Count > 0)
				{
					list.ForEach(delegate(AttributeInfo ai)
					{
						ai.TargetIDynControl.ValueString = stream1Attributes.FirstOrDefault<AttributeInfo>().TargetIDynControl.ValueString;
					});
				}
			}
			list.ForEach(delegate(AttributeInfo ai)
			{
				ai.TargetIDynControl.AlwaysDisabled = this.IsCopyStream(stream);
			});
		}

		/// <summary>
		/// For a non-copy stream the frame rate is editable when every device allows it: always on
		/// devices where it does not depend on the GOP structure, otherwise only when every camera
		/// has a GOP value for the preset and all of them are 0. Copy streams stay disabled.
		/// Differing or missing base frame rates disable the control and show it as multiple.
		/// </summary>
		private void UpdateFrameRateState(int stream)
		{
			if (this.m_streamControls[stream].FrameRate == null)
			{
				return;
			}
			bool frameRateEnabled = false;
			IEnumerable<uint> enumerable;
			if (!this.IsCopyStream(stream))
			{
				BoolValueContainer boolValueContainer = new BoolValueContainer();
				foreach (IDevice device in this.Target.Devices)
				{
					if (!this.FrameRateDependsOnGob(device))
					{
						boolValueContainer.Value = true;
					}
					else
					{
						UInt32ValueContainer uint32ValueContainer = new UInt32ValueContainer();
						foreach (KeyValuePair<Camera, Dictionary<ushort, uint>> keyValuePair in this.ProfileContainers[GopStuct])
						{
							ushort preset;
							uint value;
							if (this.TryGetEncoderPreset(keyValuePair.Key, stream, out preset) && keyValuePair.Value.TryGetValue(preset, out value))
							{
								uint32ValueContainer.Value = value;
							}
						}
						boolValueContainer.Value = (!uint32ValueContainer.MultipleValue && uint32ValueContainer.ValueCount == this.Target.Cameras.Count<ISubDevice>() && uint32ValueContainer.Value == 0U);
					}
				}
				frameRateEnabled = (!boolValueContainer.MultipleValue && boolValueContainer.Value);
			}
			enumerable = this.CameraContainers[BaseFrameRate].Values.Distinct<uint>();
			if (enumerable.Count<uint>() != 1)
			{
				frameRateEnabled = false;
				this.m_streamControls[stream].FrameRate.MultipleValue = true;
			}
			this.m_streamControls[stream].FrameRate.AlwaysDisabled = !frameRateEnabled;
		}

		/// <summary>
		/// Raises the maximum bitrate's lower limit to the target bitrate when the target is below
		/// the maximum's maxval, e.g. target 2000 and maxval 8000 set minval to "2000"; a target of
		/// 9000 leaves it unchanged.
		/// </summary>
		private void UpdateMaxBitrate(IDynControl idc)
		{
			int stream = -1;
			if (!this.TryGetStreamID(idc, out stream) || this.m_streamControls[stream] == null || this.m_streamControls[stream].Profile == null || this.m_streamControls[stream].Profile.MultipleValue || this.m_streamControls[stream].MaxBitrate == null || this.m_streamControls[stream].TargetBitrate == null)
			{
				return;
			}
			int targetBitrate = 0;
			if (int.TryParse(this.m_streamControls[stream].TargetBitrate.ValueString, out targetBitrate))
			{
				int maxBitrate = 0;
				object maxVal = this.m_streamControls[stream].MaxBitrate.Get("maxval");
				if (maxVal != null && int.TryParse(maxVal.ToString(), out maxBitrate) && targetBitrate < maxBitrate)
				{
					this.m_streamControls[stream].MaxBitrate.SetAttribute("minval", targetBitrate.ToString());
				}
			}
		}

		private bool TryGetStreamID(IDynControl idc, out int streamID)
		{
			streamID = -1;
			if (idc != null)
			{
				string key = this.GetKey(idc);
				string text;
				return this.TryGetStreamID(key, out streamID, out text);
			}
			return false;
		}

		/// <summary>
		/// Splits a key such as "2.profile" into stream 2 and id "profile". Any other number of
		/// dot-separated parts, a non-number or a stream outside 1 to 4 returns false, though
		/// controlID may already be set.
		/// </summary>
		private bool TryGetStreamID(string key, out int streamID, out string controlID)
		{
			streamID = -1;
			controlID = "";
			if (string.IsNullOrEmpty(key))
			{
				return false;
			}
			string[] parts = key.Split(".".ToCharArray());
			if (parts.Length != 2)
			{
				return false;
			}
			controlID = parts[1];
			return int.TryParse(parts[0], out streamID) && EncoderStreamsControlManager.validStreams.Contains(streamID);
		}

		/// <summary>
		/// Answers each attribute or value key with a string for the given stream and reports
		/// through the out flags whether cameras differ or the control must be disabled. Stream -1
		/// stands for keys without a stream; a stream outside 1 to 4 disables the control.
		/// </summary>
		private string GetValue(string key, int stream, out bool isMultiple, out bool isDisabled)
		{
			isMultiple = false;
			isDisabled = false;
			if (key == "streamPrioritiesValueMap")
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.AppendFormat("0={0}", EncoderStreamsControlManager.tr("No prioritization"));
				using (IEnumerator<ConfDeviceCapabilities.StreamPriorityStreamsEn> enumerator = Enum.GetValues(typeof(ConfDeviceCapabilities.StreamPriorityStreamsEn)).Cast<ConfDeviceCapabilities.StreamPriorityStreamsEn>().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ConfDeviceCapabilities.StreamPriorityStreamsEn sp = enumerator.Current;
						if (this.Target.Devices.All((IDevice d) => d.Capabilities.TryGetRcpp(out ConfDeviceCapabilities confDeviceCapabilities) && (confDeviceCapabilities.StreamPriorityStreams & sp) != 0))
						{
							// Converts a single-bit flag into a stream number by counting shifts,
							// e.g. 4 shifts twice to 1 and gives "4=Stream 3".
							int streamNumber = 1;
							int mask = (int)sp;
							while (mask != 1 && mask > 0)
							{
								mask >>= 1;
								streamNumber++;
							}
							if (mask != 0)
							{
								if (stringBuilder.Length > 0)
								{
									stringBuilder.Append("|");
								}
								stringBuilder.AppendFormat("{0}={1}", (uint)sp, string.Format("Stream {0}", streamNumber));
							}
						}
					}
				}
				return stringBuilder.ToString();
			}
			if (stream != -1 && !EncoderStreamsControlManager.validStreams.Contains(stream))
			{
				isDisabled = true;
				return string.Empty;
			}
			switch (key)
			{
			case "StreamLimitsValueMap":
				return this.GetH264Modes(out isMultiple);
			case "targetBitRate":
			case "maxBitRate":
				return DynLayoutTools.GetPlaceholderValue(this.Target.Devices.ToArrayList<IDevice>(), EncoderStreamsControlManager.tbr);
			case "valueMap":
				return (this.m_fwVersionBe450 <= 0) ? EncoderStreamsControlManager.opModeFW450 : this.GetH264Modes(stream, out isMultiple);
			case "value":
				return this.MainOperationMode(stream, out isMultiple, out isDisabled).ToString();
			case "coderValueMap":
				return this.GetCoderModes(stream, out isMultiple);
			case "coder":
				return this.GetCoderValue(stream, out isMultiple, out isDisabled).ToString();
			case "resolutionValueMap":
				return this.GetResolutionValueMap(stream);
			case "frameRateValueMap":
				return this.GetFrameRateValueMap(stream);
			case "resolution":
				return this.GetResolution(stream, out isMultiple, out isDisabled);
			case "vcaoverlayValueMap":
			{
				ValueMapCreator valueMapCreator = new ValueMapCreator();
				valueMapCreator.Add(this.m_valuemapPermanentMetadataDisplay[0], "0");
				foreach (object obj in Enum.GetValues(typeof(ConfDeviceCapabilities.VcaOverlayEn)))
				{
					ConfDeviceCapabilities.VcaOverlayEn mode = (ConfDeviceCapabilities.VcaOverlayEn)obj;
					int num3;
					// An overlay mode is offered only when every device's capabilities include it.
					if (mode != VcaOverlayModeOff && this.Target.Devices.All((IDevice d) => d.Capabilities.TryGetRcpp(out ConfDeviceCapabilities confDeviceCapabilities2) && (confDeviceCapabilities2.VcaOverlay & mode) != 0) && this.m_vcaOverlayToVMMD.TryGetValue(mode, out num3))
					{
						valueMapCreator.Add(this.m_valuemapPermanentMetadataDisplay[num3], num3.ToString());
					}
				}
				return valueMapCreator.Create(1);
			}
			case "vcaoverlayDisplayMap":
				return EncoderStreamsControlManager.tr("0=Off|1=On|2=Privacy mode (Pixel block)|3=Privacy mode (Blur)");
			case "activeProfile":
				return this.GetActiveProfileValue(stream, out isMultiple, out isDisabled);
			}
			bool multiple;
			bool invalid;
			// Profile 0 and copy streams report -1, which selects the "-1=..." entry that
			// GetProfiles adds to the map.
			int encoderProfile = this.GetEncoderProfile(stream, out multiple, out invalid);
			if (key == "profile")
			{
				if (multiple)
				{
					isMultiple = true;
				}
				if (stream != EncoderStreamsControlManager.S1 && !multiple && this.IsCopyStream(stream))
				{
					isDisabled = true;
					encoderProfile = -1;
				}
				if (encoderProfile == 0)
				{
					encoderProfile = -1;
				}
				if (invalid)
				{
					isDisabled = true;
				}
				return encoderProfile.ToString();
			}
			if (key == "profileValueMap" || key == "activeProfileValueMap")
			{
				return this.GetProfiles(stream, encoderProfile, multiple);
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the coder mode used on the stream's coder id on every camera. Copy streams read
		/// stream 1's coder and are disabled. Missing base modes, differing devices or a camera
		/// without a cached mode make the result 0 or flag it as multiple or invalid.
		/// </summary>
		private uint GetCoderValue(int stream, out bool multiple, out bool invalid)
		{
			multiple = false;
			invalid = (this.m_baseOperationMode.Count != this.Target.Cameras.Count<ISubDevice>());
			bool modeInvalid;
			uint operationModeFromBaseOpMode = this.MainOperationMode(stream, out multiple, out modeInvalid);
			if (invalid || multiple)
			{
				invalid = modeInvalid;
				return 0U;
			}
			if (EncoderStreamsControlManager.IsCopyStream(operationModeFromBaseOpMode, this.m_encModeDesc))
			{
				stream = EncoderStreamsControlManager.S1;
				invalid = true;
			}
			UInt32ValueContainer uint32ValueContainer = new UInt32ValueContainer();
			if (this.IndividualCoderMode)
			{
				if (this.MixedCoderMode || this.ProfileContainers[CoderOperationModeRead].Count != this.Target.Cameras.Count<ISubDevice>())
				{
					multiple = true;
					invalid = true;
					return 0U;
				}
				foreach (KeyValuePair<Camera, Dictionary<ushort, uint>> keyValuePair in this.ProfileContainers[CoderOperationModeRead])
				{
					ushort videoCoderId = keyValuePair.Key.Device.GetVideoCoderId((ushort)keyValuePair.Key.ID, stream);
					uint value;
					if (keyValuePair.Value.TryGetValue(videoCoderId, out value))
					{
						uint32ValueContainer.Value = value;
					}
					else
					{
						invalid = true;
						break;
					}
				}
			}
			if (uint32ValueContainer.MultipleValue)
			{
				multiple = true;
			}
			return uint32ValueContainer.Value;
		}

		/// <summary>
		/// Reads the stream's 32-bit word from each camera's base-operation-mode buffer, skipping
		/// buffers too short for it, e.g. stream 3 needs 12 bytes. It is invalid when not every
		/// camera has a buffer or the stream is unknown, and multiple when the words differ.
		/// </summary>
		private uint MainOperationMode(int stream, out bool multiple, out bool invalid)
		{
			multiple = false;
			invalid = (this.m_baseOperationMode.Count != this.Target.Cameras.Count<ISubDevice>());
			UInt32ValueContainer uint32ValueContainer = new UInt32ValueContainer();
			int startIndex;
			if (!EncoderStreamsControlManager.bomo.TryGetValue(stream, out startIndex))
			{
				invalid = true;
				return 0U;
			}
			foreach (KeyValuePair<Camera, byte[]> keyValuePair in this.m_baseOperationMode)
			{
				if (startIndex + 4 <= keyValuePair.Value.Length)
				{
					uint32ValueContainer.Value = Utils.ToUInt32(keyValuePair.Value, startIndex);
				}
			}
			if (uint32ValueContainer.MultipleValue)
			{
				multiple = true;
			}
			return uint32ValueContainer.Value;
		}

		/// <summary>
		/// Writes the value into every camera's buffer at the stream's offset, reversed from
		/// BitConverter's host order, so on a little-endian host the most significant byte comes
		/// first.
		/// </summary>
		private void SetStreamValue(int stream, uint value)
		{
			foreach (KeyValuePair<Camera, byte[]> keyValuePair in this.m_baseOperationMode)
			{
				Buffer.BlockCopy(BitConverter.GetBytes(value).Reverse<byte>().ToArray<byte>(), 0, keyValuePair.Value, EncoderStreamsControlManager.bomo[stream], 4);
			}
		}

		/// <summary>
		/// Builds the target stream's value map from the modes each camera allows, given the mode
		/// now chosen on the changed stream, and keeps only the modes all cameras share, e.g. {1,
		/// 3, 6} and {3, 6, 9} give "3=...|6=...". Missing buffers or capabilities give an empty
		/// map.
		/// </summary>
		protected string GetH264ModesFromUI(int changedStream, int targetStream, out bool multiple)
		{
			multiple = false;
			if (this.m_h264OperationModeCaps == null || this.m_baseOperationMode.Count != this.m_h264OperationModeCaps.Count || this.m_baseOperationMode.Count != this.Target.Cameras.Count<ISubDevice>())
			{
				return string.Empty;
			}
			List<List<int>> list = new List<List<int>>();
			foreach (Camera key in this.m_baseOperationMode.Keys)
			{
				H264OperationModeCaps h264OperationModeCaps;
				if (this.m_h264OperationModeCaps.TryGetValue(key, out h264OperationModeCaps))
				{
					int current = -1;
					EncoderStreamsControlManager.StreamControls streamControls;
					if (this.m_streamControls.TryGetValue(changedStream, out streamControls))
					{
						int.TryParse(streamControls.MainProperty.ValueString, out current);
					}
					List<int> modes = h264OperationModeCaps.GetModes(changedStream, targetStream, current);
					list.Add(modes);
				}
			}
			return this.GetH264Modes(list.Aggregate((List<int> l1, List<int> l2) => l1.Intersect(l2).ToList<int>()), targetStream);
		}

		/// <summary>
		/// Builds a stream's value map from the modes each camera allows next to its stored stream
		/// 1 mode, intersected over all cameras. Cameras offering no mode are left out; a camera
		/// with fewer streams makes the result multiple.
		/// </summary>
		protected string GetH264Modes(int stream, out bool multiple)
		{
			multiple = false;
			if (this.m_h264OperationModeCaps == null || this.m_baseOperationMode.Count != this.m_h264OperationModeCaps.Count || this.m_baseOperationMode.Count != this.Target.Cameras.Count<ISubDevice>())
			{
				return string.Empty;
			}
			if (!this.m_h264OperationModeCaps.All((KeyValuePair<Camera, H264OperationModeCaps> x) => x.Value.StreamCount >= stream))
			{
				multiple = true;
				return string.Empty;
			}
			List<List<int>> list = new List<List<int>>();
			foreach (KeyValuePair<Camera, byte[]> keyValuePair in this.m_baseOperationMode)
			{
				H264OperationModeCaps h264OperationModeCaps;
				if (this.m_h264OperationModeCaps.TryGetValue(keyValuePair.Key, out h264OperationModeCaps))
				{
					int num = EncoderStreamsControlManager.S1 - 1;
					int current = -1;
					if (keyValuePair.Value.Length / 4 > num)
					{
						current = (int)Utils.ToUInt32(keyValuePair.Value, num * 4);
					}
					List<int> modes = h264OperationModeCaps.GetModes(EncoderStreamsControlManager.S1, stream, current);
					if (modes.Count > 0)
					{
						list.Add(modes);
					}
				}
			}
			if (list.Count > 0)
			{
				return this.GetH264Modes(list.Aggregate((List<int> l1, List<int> l2) => l1.Intersect(l2).ToList<int>()), stream);
			}
			return string.Empty;
		}

		/// <summary>
		/// Lists every stream combination from each camera's capability buffer as
		/// "key=description". The key is the decimal BigInteger of the combination's bytes, so it
		/// equals the stream-limits value of a camera set to it. Cameras must agree on stream count
		/// and produce the same list, ignoring case; otherwise the result is multiple.
		/// </summary>
		protected string GetH264Modes(out bool multiple)
		{
			multiple = false;
			if (this.m_h264OperationModeCaps == null || this.m_baseOperationMode.Count != this.m_h264OperationModeCaps.Count || this.m_baseOperationMode.Count != this.Target.Cameras.Count<ISubDevice>())
			{
				return string.Empty;
			}
			if (!this.m_h264OperationModeCaps.All((KeyValuePair<Camera, H264OperationModeCaps> x) => x.Value.StreamCount == this.m_h264OperationModeCaps.First<KeyValuePair<Camera, H264OperationModeCaps>>().Value.StreamCount))
			{
				multiple = true;
				return string.Empty;
			}
			string text = null;
			foreach (KeyValuePair<Camera, byte[]> keyValuePair in this.m_baseOperationMode)
			{
				StringBuilder stringBuilder = new StringBuilder();
				SortedList<float, List<string>> sortedList = new SortedList<float, List<string>>();
				H264OperationModeCaps h264OperationModeCaps;
				if (!this.m_h264OperationModeCaps.TryGetValue(keyValuePair.Key, out h264OperationModeCaps))
				{
					multiple = true;
					return string.Empty;
				}
				// Combinations start at byte 4 and take 4 bytes per stream, e.g. three streams
				// give rows of 12 bytes at offsets 4, 16, 28 and so on.
				for (int i = 4; i < h264OperationModeCaps.ByteConfig.Length; i += h264OperationModeCaps.StreamCount * 4)
				{
					byte[] array = new byte[h264OperationModeCaps.StreamCount * 4];
					List<uint> list = new List<uint>();
					for (int j = 0; j < h264OperationModeCaps.StreamCount; j++)
					{
						uint mode = Utils.ToUInt32(h264OperationModeCaps.ByteConfig, i + j * 4);
						list.Add(mode);
						Array.Copy(h264OperationModeCaps.ByteConfig, i + j * 4, array, j * 4, 4);
					}
					float res = -1f;
					StringBuilder description = new StringBuilder();
					int streamNumber = 1;
					// Neighbouring streams whose mode equals the first or has the same name are
					// merged, e.g. modes [6, 6, 3] read as "Stream 1-2: ... / Stream 3: ...". The
					// first mode with a descriptor gives the row's resolution in megapixels, which
					// sorts the rows; rows without one sort under -1.
					while (list.Count > 0)
					{
						uint first = list.First<uint>();
						string firstName = this.GetModeName((int)first, streamNumber - 1, false);
						IEnumerable<uint> source = list.TakeWhile((uint val) => val == first || this.GetModeName((int)val, streamNumber - 1 + list.IndexOf(val), false) == firstName);
						if (description.Length > 0)
						{
							description.Append(" / ");
						}
						if (source.Count<uint>() == 1)
						{
							description.AppendFormat("Stream {0}: {1}", streamNumber, this.GetModeName((int)first, streamNumber - 1, false));
						}
						else
						{
							description.AppendFormat("Stream {0}-{1}: {2}", streamNumber, streamNumber + source.Count<uint>() - 1, this.GetModeName((int)first, streamNumber, false));
						}
						EncModeDesc encModeDesc;
						if (res < 0f && this.m_encModeDesc.TryGetValue(first, out encModeDesc))
						{
							res = EncModeDesc.GetResolutionMP(encModeDesc.Width, encModeDesc.Height);
						}
						streamNumber += source.Count<uint>();
						list.RemoveRange(0, source.Count<uint>());
					}
					BigInteger bigInteger = new BigInteger(array);
					List<string> entries;
					if (!sortedList.TryGetValue(res, out entries))
					{
						entries = new List<string>();
						sortedList.Add(res, entries);
					}
					entries.Add(bigInteger.ToString() + "=" + description.ToString());
				}
				foreach (KeyValuePair<float, List<string>> keyValuePair2 in sortedList)
				{
					foreach (string value in keyValuePair2.Value)
					{
						string str = "";
						if (stringBuilder.Length > 0)
						{
							str = "|";
						}
						// Each entry goes to the front, so the ascending sorted list ends up with
						// the highest resolution first.
						stringBuilder.Insert(0, value + str);
					}
				}
				if (text == null)
				{
					text = stringBuilder.ToString();
				}
				else if (!text.Equals(stringBuilder.ToString(), StringComparison.InvariantCultureIgnoreCase))
				{
					multiple = true;
					break;
				}
			}
			return text;
		}

		/// <summary>
		/// Formats the modes as "id=name" pairs joined by "|"; an empty list gives an empty string.
		/// </summary>
		private string GetH264Modes(List<int> modes, int stream)
		{
			if (modes.Count == 0)
			{
				return string.Empty;
			}
			StringBuilder stringBuilder = new StringBuilder();
			foreach (int mode in modes)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append("|");
				}
				stringBuilder.Append(mode);
				stringBuilder.Append("=");
				string modeName = this.GetModeName(mode, stream, true);
				stringBuilder.Append(modeName);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Formats coder modes as "value=label", e.g. [2, 259] gives "2=H.264|259=H.265 without
		/// B-Frames"; a value the enum does not name gets an empty label.
		/// </summary>
		private string GetCoderModes(uint[] modes)
		{
			if (modes == null || modes.Length == 0)
			{
				return string.Empty;
			}
			StringBuilder stringBuilder = new StringBuilder();
			foreach (uint mode in modes)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append("|");
				}
				stringBuilder.Append(mode);
				stringBuilder.Append("=");
				string value;
				if (!EncoderStreamsControlManager.CoderDiplayName.TryGetValue((CoderOperationMode)mode, out value))
				{
					stringBuilder.Append(Enum.GetName(typeof(EncoderStreamsControlManager.CoderOperationMode), mode));
				}
				else
				{
					stringBuilder.Append(value);
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// True when the device reports individual encoder mode configuration as 1 or belongs to
		/// the CPP13 platform.
		/// </summary>
		public static bool GetIndividualCoderMode(IDevice d)
		{
			ConfDeviceCapabilities confDeviceCapabilities;
			return (d.Capabilities.TryGetRcpp(out confDeviceCapabilities) && confDeviceCapabilities.IndividualEncoderOperationModeConfig == 1) || d.TypeInfo.Platform == DTPlatform.CPP13;
		}

		protected bool IndividualCoderMode
		{
			get
			{
				return this.Target.Devices.All((IDevice d) => EncoderStreamsControlManager.GetIndividualCoderMode(d));
			}
		}

		protected bool MixedCoderMode
		{
			get
			{
				return this.Target.Devices.Any((IDevice d) => EncoderStreamsControlManager.GetIndividualCoderMode(d)) && !this.Target.Devices.All((IDevice d) => EncoderStreamsControlManager.GetIndividualCoderMode(d));
			}
		}

		/// <summary>
		/// With individual coder modes on all devices, returns the allowed coder modes of the
		/// stream's coder id when all cameras that report them report the same list. A differing
		/// list, or a camera without one after the first list was found, makes the result multiple
		/// and empty.
		/// </summary>
		protected string GetCoderModes(int stream, out bool multiple)
		{
			multiple = false;
			if (this.IndividualCoderMode)
			{
				if (this.MixedCoderMode)
				{
					multiple = true;
					return string.Empty;
				}
				uint[] first = null;
				foreach (ISubDevice subDevice in this.Target.Cameras)
				{
					Camera camera = subDevice as Camera;
					if (camera != null)
					{
						ushort videoCoderId = camera.Device.GetVideoCoderId((ushort)camera.ID, stream);
						Dictionary<ushort, uint[]> dictionary;
						if (this.m_coderOperationModeOptions.TryGetValue(camera, out dictionary) && dictionary != null)
						{
							uint[] array;
							if (dictionary.TryGetValue(videoCoderId, out array))
							{
								if (first == null)
								{
									first = array;
									continue;
								}
								if (array.SequenceEqual(first))
								{
									continue;
								}
								multiple = true;
								break;
							}
							if (first != null)
							{
								multiple = true;
								break;
							}
						}
					}
				}
				if (multiple)
				{
					return string.Empty;
				}
				return this.GetCoderModes(first);
			}
			return string.Empty;
		}

		/// <summary>
		/// Names a mode id by its low 24 bits, e.g. 16777222 (16777216 + 6) gives the same name as
		/// 6. Ids without a fixed name use a received mode descriptor or, failing that, the number
		/// itself.
		/// </summary>
		private string GetModeName(int id, int stream, bool includeRes = true)
		{
			List<DeviceType> list = null;
			string text = EncoderStreamsControlManager.tr("fixed");
			DeviceType deviceType = (list == null || list.Count == 0 || list.Count > 1) ? DeviceType.Init : list[0];
			switch (id & 16777215)
			{
			case 0:
				if (stream == 1)
				{
					EncoderStreamsControlManager.tr("Configured by ONVIF");
				}
				return EncoderStreamsControlManager.tr("Copy Stream 1");
			case 1:
				return "H.264 BP+ " + EncoderStreamsControlManager.tr("bit-rate-limited");
			case 2:
				return "High Efficiency";
			case 3:
				return "SD";
			case 4:
				switch (deviceType)
				{
				case DeviceType.CPP3_Hemispheric_Indoor_Gen3_HMP_4000:
				case DeviceType.CPP3_Hemispheric_Outdoor_Gen3_DINION_IP_4000_Series:
				case DeviceType.CPP3_Hemispheric_Indoor_Gen3_DINION_IP_5000_Series:
				case DeviceType.CPP4_1080p_Hemispherical_Outdoor_IP_Camera_NDP_5000_AL:
				case DeviceType.CPP4_Hemispheric_Outdoor_Gen3_DINION_IP_4000_Series:
				case DeviceType.CPP4_Hemispheric_Indoor_Gen3_HMP_4000:
					return "720p30 " + text;
				case DeviceType.Init:
					if (list != null && list.Count > 1)
					{
						bool allHemispheric = true;
						foreach (DeviceType listedDeviceType in list)
						{
							if (!allHemispheric)
							{
								break;
							}
							switch (listedDeviceType)
							{
							case DeviceType.CPP3_Hemispheric_Indoor_Gen3_HMP_4000:
							case DeviceType.CPP3_Hemispheric_Outdoor_Gen3_DINION_IP_4000_Series:
							case DeviceType.CPP3_Hemispheric_Indoor_Gen3_DINION_IP_5000_Series:
							case DeviceType.CPP4_Hemispheric_Outdoor_Gen3_DINION_IP_4000_Series:
							case DeviceType.CPP4_Hemispheric_Indoor_Gen3_HMP_4000:
							case DeviceType.CPP4_1080p_Hemispherical_Outdoor_IP_Camera_NDP_5000_AL:
								continue;
							}
							allHemispheric = false;
						}
						if (allHemispheric)
						{
							return "720p30 " + text;
						}
						return "720p " + text;
					}
					return "720p (1 MP)";
				default:
					return "720p (1 MP)";
				}
			case 5:
				return "720p (1 MP)";
			case 6:
				return "1080p (2 MP)";
			case 7:
				return "720p (1 MP), max. 1/3 fps";
			case 8:
				return "720p (1 MP), max. 1/4 fps ";
			case 9:
				return "1080p (2 MP), max. 1/7 fps";
			case 10:
				return "SD ROI";
			case 11:
				return "2592x1944 (5 MP)";
			case 12:
				return "400x720 upright (cropped)";
			case 13:
				return "D1 4:3 (cropped)";
			case 14:
				return "SD dual ROI";
			case 15:
				return "1280x960 (1.2 MP, cropped)";
			case 16:
				return "1440x1080 (1.5 MP)";
			case 17:
				return "1280x1024 (1.3 MP)";
			case 18:
				return "576x1024 upright (cropped)";
			case 19:
				return "720p (1 MP, cropped)";
			case 20:
				return "2704x2032 (5.5 MP)";
			case 21:
				return "2992x1680 (5 MP)";
			case 22:
				return "3840x2160 (8.3 MP)";
			case 23:
				return "4000x3000 (12 MP)";
			case 24:
				return "3584x2016 (7.2 MP)";
			case 25:
				return "800x600";
			case 26:
				return "1024x768";
			case 27:
				return "1280x960 (1.2 MP)";
			case 28:
				return "1600x1200 (2 MP)";
			case 29:
				return "3648x2160 (7.9 MP)";
			case 30:
				return "2640x2640 (7 MP)";
			case 31:
				return "1792x1792 (3.2 MP)";
			case 32:
				return "1024x1024 (1 MP)";
			case 33:
				return "800x800";
			case 34:
				return "1536x864 (1.3 MP)";
			case 35:
				return "2560x1440 (3.7 MP)";
			case 36:
				return "2560x960 (2.5 MP)";
			case 37:
				return "3648x1080 (3.9 MP)";
			case 38:
				return "1824x1080 (2 MP)";
			case 39:
				return "1824x540 (1 MP)";
			case 40:
				return "1280x480";
			case 41:
				return "1536x1536 (2.4 MP)";
			case 42:
				return "800x800 ROI";
			case 43:
				return "768x768";
			case 44:
				return "768x288";
			case 45:
				return "2048x1152 (2.4 MP)";
			case 46:
				return "2688x800 (2.2 MP)";
			case 47:
				return "672x200";
			case 48:
				return "608x360";
			case 49:
				return "640x240";
			case 50:
				return "768x576";
			case 51:
				return "3584x504 (1.9 MP)";
			case 52:
				return "640x480";
			case 53:
				return "2992x1680 (5 MP), max. 1/3 fps";
			case 54:
				return "2704x2032 (5.5 MP), max. 1/3 fps";
			case 55:
				return "2640x2640 (7 MP), max. 1/6 fps";
			case 56:
				return "1792x1792 (3.2 MP), max. 1/2 fps";
			case 57:
				return "1824x1080 (2 MP)";
			case 58:
				return "1216x720";
			case 59:
				return "1280x1024 (1.3 MP, cropped)";
			case 60:
				return "2048x1536 (3.1 MP)";
			case 61:
				return "1080p (2 MP), max. 1/2 fps";
			case 62:
				return "1080p (2 MP, cropped)";
			case 63:
				return "3072x1728 (5.3 MP)";
			case 64:
				return "3072x1728 (5.3 MP), max. 1/3 fps";
			case 65:
				return "2688x1512 (4.1 MP)";
			case 66:
				return "2304x1296 (3 MP)";
			case 67:
				return "2688x1512 (4.1 MP), max. 1/2 fps";
			case 68:
				return "2304x1296 (3 MP), max. 1/2 fps";
			case 69:
				return "Dual SD";
			case 70:
				return "3264x1840 (6 MP)";
			case 71:
				return "3264x1840 (6 MP), max. 1/3 fps";
			case 72:
				return "Dual 480x480 + 1024x1024";
			case 73:
				return "Dual 1280x720 + 640x360";
			case 74:
				return "Dual 1920x1080 max 1/2 fps + 176x120";
			case 75:
				return "3840x2160 (8.3 MP), max. 1/6 fps";
			case 76:
				return "3840x2160 (8.3 MP), max. 1/3 fps";
			case 77:
				return "3584x2016, max. 1/8 fps";
			case 78:
				return "3264x1840, max. 1/3 fps";
			case 79:
				return "3072x1728, max. 1/2 fps";
			case 80:
				return "3584x2016, max. 1/6 fps";
			case 81:
				return "3584x2016, max. 1/2 fps";
			case 82:
				return "1920x1440 (cropped)";
			case 83:
				return "2720x1528 (4.2 MP)";
			case 84:
				return "2720x1528 (4.2 MP), max. 1/2 fps";
			case 85:
				return "1440x1440 (2.1 MP)";
			case 86:
				return "2688x1520 (4 MP)";
			case 87:
				return "2688x1520 (4 MP), max. 1/2 fps";
			case 88:
				return "1080p (2 MP), max. 1/4 fps";
			case 89:
				return "1080p (2 MP), max. 1/3 fps";
			case 90:
				return "720p (1 MP), max. 1/2 fps";
			case 96:
				return "Dual 1280x720 ROI";
			case 97:
				return "Dual 1536x864 ROI";
			case 98:
				return "Dual 1920x1080 ROI";
			case 99:
				return "Dual 1280x720 + 1280x720 ROI";
			case 100:
				return "Dual 1536x864 + 1536x864 ROI";
			case 101:
				return "Dual 1920x1080 + 1920x1080 ROI";
			case 102:
				return "Dual 3072x1728 fps/4 + 1280x720 ROI";
			case 103:
				return "Dual 3072x1728 fps/4 + 1536x864 ROI";
			case 104:
				return "Dual 3072x1728 fps/4 + 1920x1080 ROI";
			case 105:
				return "Dual 3072x1728 fps/6 + 1280x720 ROI";
			case 106:
				return "Dual 3072x1728 fps/6 + 1536x864 ROI";
			case 107:
				return "Dual 3072x1728 fps/6 + 1920x1080 ROI";
			case 123:
				return "D1 (cropped)";
			}
			// The descriptor lookup uses the full id, high bits included.
			EncModeDesc encModeDesc;
			if (this.m_encModeDesc.TryGetValue((uint)id, out encModeDesc))
			{
				return encModeDesc.ToString(this.ModeName((uint)id, stream), false);
			}
			return id.ToString();
		}

		/// <summary>
		/// Only stream 1 gets an extra name from the capabilities; it is empty when no camera
		/// supplies one and the multiple text when cameras differ.
		/// </summary>
		private string ModeName(uint modeId, int stream)
		{
			if (stream != EncoderStreamsControlManager.S1)
			{
				return string.Empty;
			}
			StringValueContainer stringValueContainer = new StringValueContainer();
			foreach (Camera key in this.m_baseOperationMode.Keys)
			{
				H264OperationModeCaps h264OperationModeCaps;
				if (this.m_h264OperationModeCaps.TryGetValue(key, out h264OperationModeCaps))
				{
					string modeName = h264OperationModeCaps.GetModeName(modeId, stream, this.m_encModeDesc);
					if (!string.IsNullOrEmpty(modeName))
					{
						stringValueContainer.Value = modeName;
					}
				}
			}
			if (stringValueContainer.ValueCount == 0)
			{
				return string.Empty;
			}
			if (stringValueContainer.MultipleValue)
			{
				return DynLayoutTools.MultipleText_tr;
			}
			return stringValueContainer.Value;
		}

		/// <summary>
		/// A stream copies stream 1 when all cameras agree on its mode and the mode is 0 or a
		/// descriptor marks it as a copy.
		/// </summary>
		private bool IsCopyStream(int stream)
		{
			bool multiple;
			bool invalid;
			uint mode = this.MainOperationMode(stream, out multiple, out invalid);
			EncModeDesc encModeDesc;
			return !multiple && !invalid && (mode == 0U || (this.m_encModeDesc.TryGetValue(mode, out encModeDesc) && encModeDesc.Copy));
		}

		/// <summary>
		/// Per camera: stream 1 is never a copy; a missing or short buffer reads as mode 0 and so
		/// counts as a copy.
		/// </summary>
		private bool IsCopyStream(int stream, Camera camera)
		{
			if (stream == EncoderStreamsControlManager.S1)
			{
				return false;
			}
			int startIndex;
			if (!EncoderStreamsControlManager.bomo.TryGetValue(stream, out startIndex))
			{
				return false;
			}
			uint mode = 0U;
			byte[] baseOperationMode;
			if (this.m_baseOperationMode.TryGetValue(camera, out baseOperationMode) && startIndex + 4 <= baseOperationMode.Length)
			{
				mode = Utils.ToUInt32(baseOperationMode, startIndex);
			}
			EncModeDesc encModeDesc;
			return mode == 0U || (this.m_encModeDesc.TryGetValue(mode, out encModeDesc) && encModeDesc.Copy);
		}

		private static bool IsCopyStream(uint baseoperationMode, Dictionary<uint, EncModeDesc> desc)
		{
			EncModeDesc encModeDesc;
			return baseoperationMode == 0U || (desc.TryGetValue(baseoperationMode, out encModeDesc) && encModeDesc.Copy);
		}

		/// <summary>
		/// Reads each camera's 32-bit profile word for the stream; differing words set multiple.
		/// </summary>
		private int GetEncoderProfile(int stream, out bool multiple, out bool invalid)
		{
			multiple = false;
			invalid = (this.m_encoderProfile.Count != this.Target.Cameras.Count<ISubDevice>());
			bool modeMultiple;
			this.MainOperationMode(stream, out modeMultiple, out invalid);
			invalid |= this.IsCopyStream(stream);
			Int32ValueContainer int32ValueContainer = new Int32ValueContainer();
			foreach (KeyValuePair<Camera, byte[]> keyValuePair in this.m_encoderProfile)
			{
				int value = Utils.ToInt32(keyValuePair.Value, EncoderStreamsControlManager.EncoderProfileOffset[stream]);
				int32ValueContainer.Value = value;
			}
			if (int32ValueContainer.MultipleValue)
			{
				multiple = true;
			}
			return int32ValueContainer.Value;
		}

		/// <summary>
		/// Writes the profile number into every camera's profile buffer at the stream's offset,
		/// most significant byte first on a little-endian host.
		/// </summary>
		private void SetEncoderProfile(int stream, uint profile)
		{
			foreach (KeyValuePair<Camera, byte[]> keyValuePair in this.m_encoderProfile)
			{
				Buffer.BlockCopy(BitConverter.GetBytes(profile).Reverse<byte>().ToArray<byte>(), 0, keyValuePair.Value, EncoderStreamsControlManager.EncoderProfileOffset[stream], 4);
			}
		}

		/// <summary>
		/// Builds the profile value map. An extra "-1=..." entry comes first for a copy stream or
		/// profile 0, followed by "n=n: name" for each of the eight profiles, e.g. "3=3: Low". The
		/// name comes from the cameras' profile names; it falls back to "Profile n" when none is
		/// cached and to the multiple text when cameras differ.
		/// </summary>
		protected string GetProfiles(int stream, int encoderProfile, bool multipleProfile)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (!multipleProfile)
			{
				string text = null;
				if (stream != EncoderStreamsControlManager.S1 && this.IsCopyStream(stream))
				{
					text = this.GetModeName(0, stream, true);
				}
				else if (encoderProfile == 0)
				{
					text = EncoderStreamsControlManager.configByOnvif;
				}
				if (text != null)
				{
					stringBuilder.Append(string.Format("-1={0}", text));
				}
			}
			foreach (ushort profile in EncoderStreamsControlManager.encoderProfiles)
			{
				StringValueContainer stringValueContainer = new StringValueContainer();
				foreach (ISubDevice subDevice in this.Target.Cameras)
				{
					ushort preset = profile;
					bool perCoder;
					if (this.m_profilePerCoder.TryGetValue(subDevice.Device, out perCoder) && perCoder)
					{
						preset |= (ushort)(subDevice.Device.GetVideoCoderId((ushort)subDevice.ID, stream) << 8);
					}
					Dictionary<ushort, string> dictionary;
					string value;
					if (this.m_mpeg4Names.TryGetValue(subDevice as Camera, out dictionary) && dictionary.TryGetValue(preset, out value))
					{
						stringValueContainer.Value = value;
					}
				}
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append("|");
				}
				string name = stringValueContainer.Value;
				if (stringValueContainer.MultipleValue)
				{
					name = Translations.Multiple;
				}
				else if (string.IsNullOrEmpty(stringValueContainer.Value))
				{
					name = string.Format(EncoderStreamsControlManager.profileN, profile);
				}
				stringBuilder.Append(string.Format("{0}={1}: {2}", profile, profile, name));
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Collects each target camera's cached resolution for the preset; it is disabled unless
		/// every camera has one, and a negative profile gives 0 and disabled.
		/// </summary>
		private static uint GetSDResolutionForProfile(int stream, int profile, Dictionary<Camera, Dictionary<ushort, uint>> mpeg4Resolution, IIoTarget target, Dictionary<IDevice, bool> profilePerCoder, out bool multiple, out bool disabled)
		{
			multiple = false;
			disabled = false;
			UInt32ValueContainer uint32ValueContainer = new UInt32ValueContainer();
			if (profile >= 0)
			{
				foreach (KeyValuePair<Camera, Dictionary<ushort, uint>> keyValuePair in from kvp in mpeg4Resolution
				where target.Cameras.Contains(kvp.Key)
				select kvp)
				{
					int preset = profile;
					bool perCoder;
					if (profilePerCoder.TryGetValue(keyValuePair.Key.Device, out perCoder) && perCoder)
					{
						preset |= (int)((ushort)(keyValuePair.Key.Device.GetVideoCoderId((ushort)keyValuePair.Key.ID, stream) << 8));
					}
					uint value;
					if (keyValuePair.Value.TryGetValue((ushort)preset, out value))
					{
						uint32ValueContainer.Value = value;
					}
				}
				if (uint32ValueContainer.MultipleValue)
				{
					multiple = true;
				}
				if (uint32ValueContainer.ValueCount != target.Cameras.Count<ISubDevice>())
				{
					disabled = true;
				}
				return uint32ValueContainer.Value;
			}
			disabled = true;
			return 0U;
		}

		/// <summary>
		/// Decides where a stream's resolution comes from. When the base mode of any camera is SD,
		/// or a device limits resolution by upper bound, the value comes from the profile.
		/// Otherwise a single HD mode is itself the resolution, e.g. mode 6 returns 6 and is later
		/// shown as "1920 x 1080". mpeg4resolution reports which case applies, and several HD modes
		/// give multiple and 0.
		/// </summary>
		protected static uint CheckResolution(int stream, int profile, Dictionary<Camera, Dictionary<ushort, uint>> mpeg4Resolution, Dictionary<Camera, byte[]> baseOperationMode, Dictionary<IDevice, EncoderStreamsControlManager.BaseOperationModeType> baseOperationModeType, IIoTarget target, Dictionary<IDevice, bool> profilePerCoder, out bool mpeg4resolution, out bool multiple, out bool disabled, Dictionary<uint, EncModeDesc> modeDesc)
		{
			bool hasSD = false;
			bool hasHD = false;
			multiple = false;
			disabled = false;
			mpeg4resolution = false;
			List<uint> list = new List<uint>();
			if (baseOperationMode != null)
			{
				foreach (byte[] array in from kvp in baseOperationMode
				where target.Cameras.Contains(kvp.Key)
				select kvp.Value)
				{
					int startIndex;
					if (EncoderStreamsControlManager.bomo.TryGetValue(stream, out startIndex) && startIndex + 4 <= array.Length)
					{
						// Copy streams use stream 1's mode, and only the low 24 bits count.
						uint baseMode = Utils.ToUInt32(array, startIndex) & 16777215U;
						if (EncoderStreamsControlManager.IsCopyStream(baseMode, modeDesc))
						{
							baseMode = (Utils.ToUInt32(array, EncoderStreamsControlManager.bomo[EncoderStreamsControlManager.S1]) & 16777215U);
						}
						if (!list.Contains(baseMode))
						{
							list.Add(baseMode);
						}
					}
				}
				hasSD = (Enumerable.Where<uint>(list, (uint mode) => Enumerable.Contains<uint>(EncoderStreamsControlManager.SDModes, mode) || (modeDesc != null && modeDesc.ContainsKey(mode) && modeDesc[mode].SD)).Count<uint>() > 0);
				hasHD = (Enumerable.Where<uint>(list, (uint mode) => EncoderStreamsControlManager.HDModes.ContainsKey(mode) || (modeDesc != null && modeDesc.ContainsKey(mode) && !modeDesc[mode].SD)).Count<uint>() > 0);
			}
			else
			{
				hasSD = true;
			}
			mpeg4resolution = hasSD;
			IEnumerable<KeyValuePair<IDevice, EncoderStreamsControlManager.BaseOperationModeType>> operationModeTypes = from kvp in baseOperationModeType
			where target.Devices.Contains(kvp.Key)
			select kvp;
			if (operationModeTypes.Count() > 0)
			{
				// When only some devices report their mode type, the result is multiple, disabled
				// and 0.
				if (operationModeTypes.Count() != target.Devices.Count<IDevice>())
				{
					multiple = true;
					disabled = true;
					return 0U;
				}
				if (operationModeTypes.Any((KeyValuePair<IDevice, EncoderStreamsControlManager.BaseOperationModeType> kvp) => kvp.Value == EncoderStreamsControlManager.BaseOperationModeType.UpperLimit))
				{
					mpeg4resolution = true;
					multiple |= !operationModeTypes.All((KeyValuePair<IDevice, EncoderStreamsControlManager.BaseOperationModeType> v) => v.Value == EncoderStreamsControlManager.BaseOperationModeType.UpperLimit);
				}
			}
			if (mpeg4resolution)
			{
				return EncoderStreamsControlManager.GetSDResolutionForProfile(stream, profile, mpeg4Resolution, target, profilePerCoder, out multiple, out disabled);
			}
			if (hasHD)
			{
				if (list.Count > 1)
				{
					multiple = true;
				}
				else
				{
					disabled = true;
					return list.First<uint>();
				}
			}
			disabled = true;
			return 0U;
		}

		/// <summary>
		/// Stores the value under the stream's current preset for cameras that already cache it;
		/// does nothing when the profile control is multiple or its profile is not above 0.
		/// </summary>
		protected void SetSDResolution(int stream, uint value)
		{
			if (this.m_streamControls[stream].Profile == null || this.m_streamControls[stream].Profile.MultipleValue)
			{
				return;
			}
			int profile = -1;
			int.TryParse(this.m_streamControls[stream].Profile.ValueString, out profile);
			if (profile <= 0)
			{
				return;
			}
			foreach (KeyValuePair<Camera, Dictionary<ushort, uint>> keyValuePair in this.ProfileContainers[MPEG4Resolution])
			{
				ushort preset = (ushort)profile;
				bool perCoder;
				if (this.m_profilePerCoder.TryGetValue(keyValuePair.Key.Device, out perCoder) && perCoder)
				{
					preset |= (ushort)(keyValuePair.Key.Device.GetVideoCoderId((ushort)keyValuePair.Key.ID, stream) << 8);
				}
				if (keyValuePair.Value.ContainsKey(preset))
				{
					keyValuePair.Value[preset] = value;
				}
			}
		}

		/// <summary>
		/// Combines the per-camera resolution of the stream, with copy streams showing stream 1's
		/// resolution disabled. It is empty and multiple when not every camera has a profile
		/// buffer; differing or missing mode types also make it multiple.
		/// </summary>
		protected string GetResolution(int stream, out bool multiple, out bool disabled)
		{
			multiple = false;
			disabled = false;
			bool invalid;
			uint operationModeFromBaseOpMode = this.MainOperationMode(stream, out multiple, out invalid);
			if (invalid || multiple)
			{
				disabled = true;
				return string.Empty;
			}
			if (EncoderStreamsControlManager.IsCopyStream(operationModeFromBaseOpMode, this.m_encModeDesc))
			{
				stream = EncoderStreamsControlManager.S1;
				disabled = true;
			}
			if (this.m_encoderProfile.Count != this.Target.Cameras.Count<ISubDevice>())
			{
				disabled = true;
				multiple = true;
				return string.Empty;
			}
			StringValueContainer stringValueContainer = new StringValueContainer();
			int startIndex = EncoderStreamsControlManager.EncoderProfileOffset[stream];
			multiple |= (this.m_baseOperationModeType.Count != this.Target.Devices.Count<IDevice>() || this.m_baseOperationModeType.Values.Distinct<EncoderStreamsControlManager.BaseOperationModeType>().Count<EncoderStreamsControlManager.BaseOperationModeType>() != 1);
			foreach (KeyValuePair<Camera, byte[]> keyValuePair in this.m_encoderProfile)
			{
				int profile = Utils.ToInt32(keyValuePair.Value, startIndex);
				if (profile == 0)
				{
					stringValueContainer.Value = "";
					disabled = true;
				}
				bool resolutionMultiple;
				bool resolutionDisabled;
				// Each camera is judged on its own, so cameras with different base modes can still
				// agree on the value.
				stringValueContainer.Value = EncoderStreamsControlManager.GetResolution(stream, profile, this.ProfileContainers[MPEG4Resolution], this.m_baseOperationMode, this.m_baseOperationModeType, new IoTarget(keyValuePair.Key), out resolutionMultiple, out resolutionDisabled, this.m_profilePerCoder, this.m_encModeDesc);
				disabled |= resolutionDisabled;
				multiple |= resolutionMultiple;
			}
			multiple |= stringValueContainer.MultipleValue;
			return stringValueContainer.Value;
		}

		/// <summary>
		/// A stream whose resolution comes from the profile but whose capability list allows a
		/// single resolution uses that one: when all cameras have one and agree, it replaces the
		/// profile value; otherwise differences set multiple.
		/// </summary>
		internal static string GetResolution(int stream, int profile, Dictionary<Camera, Dictionary<ushort, uint>> mpeg4Resolution, Dictionary<Camera, byte[]> baseOperationMode, Dictionary<IDevice, EncoderStreamsControlManager.BaseOperationModeType> baseOperationModeType, IIoTarget target, out bool multiple, out bool disabled, Dictionary<IDevice, bool> profilePerCoder, Dictionary<uint, EncModeDesc> modes = null)
		{
			bool mpeg4resolution;
			uint resolution = EncoderStreamsControlManager.CheckResolution(stream, profile, mpeg4Resolution, baseOperationMode, baseOperationModeType, target, profilePerCoder, out mpeg4resolution, out multiple, out disabled, modes);
			if (mpeg4resolution)
			{
				List<uint> fixedResolutions = EncoderStreamsControlManager.GetFixedResolutions(stream, target);
				if (fixedResolutions.Count > 0)
				{
					if (fixedResolutions.Distinct<uint>().Count<uint>() > 1)
					{
						multiple = true;
					}
					else if ((long)fixedResolutions.Count<uint>() == (long)target.Cameras.Count<ISubDevice>())
					{
						resolution = fixedResolutions.FirstOrDefault<uint>();
					}
					else
					{
						multiple |= (fixedResolutions.FirstOrDefault<uint>() != resolution);
					}
				}
			}
			return resolution.ToString();
		}

		/// <summary>
		/// Always disabled, as the value is only shown; it is empty when no camera reported and
		/// multiple when cameras differ. Cameras whose list is shorter than the stream number are
		/// skipped.
		/// </summary>
		internal string GetActiveProfileValue(int stream, out bool isMultiple, out bool isDisabled)
		{
			isMultiple = false;
			isDisabled = true;
			if (this.m_encCurrentProfile.Count == 0)
			{
				return "";
			}
			Int32ValueContainer int32ValueContainer = new Int32ValueContainer();
			foreach (KeyValuePair<Camera, List<int>> keyValuePair in this.m_encCurrentProfile)
			{
				if (keyValuePair.Value.Count >= stream)
				{
					int32ValueContainer.Value = keyValuePair.Value[stream - 1];
				}
			}
			isMultiple = int32ValueContainer.MultipleValue;
			return int32ValueContainer.Value.ToString();
		}

		/// <summary>
		/// Collects, for each camera whose capability section allows exactly one resolution, that
		/// resolution's index; cameras without such a section are left out.
		/// </summary>
		private static List<uint> GetFixedResolutions(int stream, IIoTarget target)
		{
			List<uint> list = new List<uint>();
			foreach (ISubDevice subDevice in target.Cameras)
			{
				ConfCapabilityList confCapabilityList;
				if (subDevice.Device.Capabilities.TryGetCommon(out confCapabilityList))
				{
					SectionVideo sectionVideo = confCapabilityList.GetSectionVideo(subDevice.ID, stream);
					uint index;
					string text;
					if (sectionVideo != null && sectionVideo.ResolutionsCount() == 1 && DynLayoutTools.TryGetResolution((SectionVideo.ResolutionEnum)sectionVideo.Resolution, out index, out text, true, true))
					{
						list.Add(index);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Copy streams show stream 1's options; the profile is taken from the profile control when
		/// it holds a single value, otherwise -1.
		/// </summary>
		protected string GetResolutionValueMap(int stream)
		{
			if (this.IsCopyStream(stream))
			{
				stream = EncoderStreamsControlManager.S1;
			}
			int profile = -1;
			if (this.m_streamControls[stream].Profile != null && !this.m_streamControls[stream].Profile.MultipleValue)
			{
				int.TryParse(this.m_streamControls[stream].Profile.ValueString, out profile);
			}
			return EncoderStreamsControlManager.GetResolutionValueMap(stream, profile, this.Target, this.ProfileContainers[MPEG4Resolution], this.m_mpeg4Resolutions, this.CameraContainers[VidoInputFormat], this.m_baseOperationModeType, this.m_profilePerCoder, this.m_baseOperationMode, this.m_encModeDesc);
		}

		/// <summary>
		/// Builds the resolution value map. For profile resolutions it prefers the cameras' option
		/// lists and falls back to input format or capability lists; a fixed HD mode gives a single
		/// "id=label" entry.
		/// </summary>
		internal static string GetResolutionValueMap(int stream, int profile, IIoTarget target, Dictionary<Camera, Dictionary<ushort, uint>> resolutionValue, Dictionary<Camera, EncoderStreamsControlManager.Resolution[]> possibleResolutions, Dictionary<Camera, uint> videoInputFormat, Dictionary<IDevice, EncoderStreamsControlManager.BaseOperationModeType> baseOperationModeType, Dictionary<IDevice, bool> profilePerCoder, Dictionary<Camera, byte[]> baseOperationMode = null, Dictionary<uint, EncModeDesc> modes = null)
		{
			bool mpeg4resolution;
			bool multiple;
			bool disabled;
			uint resolution = EncoderStreamsControlManager.CheckResolution(stream, profile, resolutionValue, baseOperationMode, baseOperationModeType, target, profilePerCoder, out mpeg4resolution, out multiple, out disabled, modes);
			if (mpeg4resolution)
			{
				if (possibleResolutions.Count == target.Cameras.Count<ISubDevice>())
				{
					int encoderSpecificCount = 0;
					int commonCount = 0;
					using (IEnumerator<EncoderStreamsControlManager.Resolution[]> enumerator = possibleResolutions.Values.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							EncoderStreamsControlManager.Resolution[] resArray = enumerator.Current;
							encoderSpecificCount += Enumerable.Count<EncoderStreamsControlManager.Resolution>(resArray, (EncoderStreamsControlManager.Resolution x) => x.EncoderSpecific);
							commonCount += Enumerable.Count<EncoderStreamsControlManager.Resolution>(resArray, (EncoderStreamsControlManager.Resolution x) => !x.EncoderSpecific);
						}
					}
					bool hasCommon = commonCount > 0;
					bool hasEncoderSpecific = encoderSpecificCount > 0;
					StringBuilder stringBuilder = new StringBuilder();
					bool resolutionListed = false;
					EncoderStreamsControlManager.Resolution[] firstResolutions = Enumerable.FirstOrDefault<EncoderStreamsControlManager.Resolution[]>(possibleResolutions.Values);
					EncoderStreamsControlManager.Resolution[] sortedResolutions = new EncoderStreamsControlManager.Resolution[0];
					if (firstResolutions != null)
					{
						sortedResolutions = Enumerable.ToArray<EncoderStreamsControlManager.Resolution>(Enumerable.OrderByDescending<EncoderStreamsControlManager.Resolution, uint>(firstResolutions, (EncoderStreamsControlManager.Resolution x) => x.Height));
					}
					// Options must be all common or all encoder-specific over the cameras; a mix,
					// or neither, disables the control as multiple.
					if (hasCommon == hasEncoderSpecific)
					{
						disabled = true;
						multiple = true;
					}
					else
					{
						EncModeDesc encModeDesc = null;
						if (baseOperationMode != null && modes != null)
						{
							foreach (byte[] array3 in from kvp in baseOperationMode
							where target.Cameras.Contains(kvp.Key)
							select kvp.Value)
							{
								int startIndex;
								if (EncoderStreamsControlManager.bomo.TryGetValue(stream, out startIndex) && startIndex + 4 <= array3.Length && modes.TryGetValue(Utils.ToUInt32(array3, startIndex) & 16777215U, out encModeDesc))
								{
									break;
								}
							}
						}
						bool crop = encModeDesc != null && encModeDesc.Crop;
						EncoderStreamsControlManager.Resolution[] array4 = sortedResolutions;
						for (int i = 0; i < array4.Length; i++)
						{
							EncoderStreamsControlManager.Resolution res = array4[i];
							// An option is listed when it fits the kind in use (encoder-specific
							// ones must belong to this stream) and every camera offers it, by ID
							// or else by text. Options come from the first camera sorted by
							// height, tallest first.
							if ((!hasCommon || !res.EncoderSpecific) && (!hasEncoderSpecific || (res.EncoderSpecific && (int)res.Stream == stream)))
							{
								string text = res.ToString(crop);
								if (possibleResolutions.Values.All((EncoderStreamsControlManager.Resolution[] otherResolutions) => Enumerable.Any<EncoderStreamsControlManager.Resolution>(otherResolutions, (EncoderStreamsControlManager.Resolution r) => r.ID == res.ID)))
								{
									if (stringBuilder.Length > 0)
									{
										stringBuilder.Append("|");
									}
									stringBuilder.Append(text);
									resolutionListed |= (res.ID == resolution);
								}
								else if (possibleResolutions.Values.All((EncoderStreamsControlManager.Resolution[] otherResolutions) => Enumerable.Any<EncoderStreamsControlManager.Resolution>(otherResolutions, (EncoderStreamsControlManager.Resolution r) => r.ToString() == text)))
								{
									if (stringBuilder.Length > 0)
									{
										stringBuilder.Append("|");
									}
									stringBuilder.Append(text);
									resolutionListed |= (res.ID == resolution);
								}
							}
						}
					}
					// When the current resolution is not in the list, the first fitting option of
					// each camera is added. Failing that, a plain "value=value" entry is added so
					// the control can still show its value.
					if (profile != -1 && !resolutionListed && !multiple)
					{
						foreach (KeyValuePair<Camera, EncoderStreamsControlManager.Resolution[]> keyValuePair in possibleResolutions)
						{
							foreach (EncoderStreamsControlManager.Resolution fallbackRes in keyValuePair.Value)
							{
								if ((!hasCommon || !fallbackRes.EncoderSpecific) && (!hasEncoderSpecific || (fallbackRes.EncoderSpecific && (int)fallbackRes.Stream == stream)))
								{
									if (stringBuilder.Length > 0)
									{
										stringBuilder.Append("|");
									}
									stringBuilder.Append(fallbackRes.ToString());
									resolutionListed = true;
									break;
								}
							}
						}
						if (!resolutionListed)
						{
							if (stringBuilder.Length > 0)
							{
								stringBuilder.Append("|");
							}
							stringBuilder.AppendFormat("{0}={0}", resolution);
						}
					}
					return stringBuilder.ToString();
				}
				if (videoInputFormat.Count == target.Cameras.Count<ISubDevice>())
				{
					StringValueContainer stringValueContainer = new StringValueContainer();
					using (IEnumerator<ISubDevice> enumerator5 = target.Cameras.GetEnumerator())
					{
						while (enumerator5.MoveNext())
						{
							ISubDevice cam = enumerator5.Current;
							ConfCapabilityList confCapabilityList;
							if (!cam.Device.Capabilities.TryGetCommon(out confCapabilityList))
							{
								IEnumerable<KeyValuePair<Camera, uint>> source = Enumerable.Where<KeyValuePair<Camera, uint>>(videoInputFormat, (KeyValuePair<Camera, uint> kvp) => kvp.Key.Device == cam.Device);
								StringValueContainer stringValueContainer2 = new StringValueContainer();
								foreach (uint value in Enumerable.Select<KeyValuePair<Camera, uint>, uint>(source, (KeyValuePair<Camera, uint> kvp) => kvp.Value))
								{
									// An input format value of 3 selects one two-entry map and any
									// other value the other; cameras of one device with differing
									// formats make the result multiple.
									if (value == 3U)
									{
										stringValueContainer2.Value = EncoderStreamsControlManager.tr("7=VGA|6=QVGA");
									}
									else
									{
										stringValueContainer2.Value = EncoderStreamsControlManager.tr("1=CIF|3=4CIF/D1");
									}
								}
								stringValueContainer.Value = stringValueContainer2.Value;
							}
							else
							{
								stringValueContainer.Value = DynLayoutTools.GetVideoResolutions(stream, true, new List<ISubDevice>
								{
									cam
								});
							}
						}
					}
					return stringValueContainer.Value;
				}
				return DynLayoutTools.GetVideoResolutions(stream, true, target.Cameras);
			}
			if (!mpeg4resolution && !multiple)
			{
				string val = resolution.ToString();
				if (EncoderStreamsControlManager.HDModes.ContainsKey(resolution))
				{
					val = EncoderStreamsControlManager.HDModes[resolution];
				}
				else
				{
					EncModeDesc modeDesc;
					if (modes != null && modes.TryGetValue(resolution, out modeDesc))
					{
						val = string.Format("{0} x {1}", modeDesc.Width, modeDesc.Height);
					}
				}
				return string.Format("{0}={1}", resolution, val);
			}
			return string.Empty;
		}

		/// <summary>
		/// Counts lines so that a device's virtual lines add one only when the device was not
		/// counted earlier in the loop. When every line has a base frame rate, a single distinct
		/// value is passed as the frame rate and the largest value divided by 1000 as the upper
		/// limit, e.g. 30000 gives 30. Otherwise the limit stays 60 and the frame rate 0; a
		/// conversion overflow gives an empty map.
		/// </summary>
		protected string GetFrameRateValueMap(int stream)
		{
			uint fps = 0U;
			int i = 60;
			int lineCount = 0;
			HashSet<IDevice> hashSet = new HashSet<IDevice>();
			foreach (ISubDevice subDevice in this.Target.Cameras)
			{
				if (subDevice.VirtualLine)
				{
					if (!hashSet.Contains(subDevice.Device))
					{
						lineCount++;
					}
				}
				else
				{
					lineCount++;
				}
				hashSet.Add(subDevice.Device);
			}
			if (this.CameraContainers[BaseFrameRate].Count == lineCount)
			{
				IEnumerable<uint> enumerable = this.CameraContainers[BaseFrameRate].Values.Distinct<uint>();
				if (enumerable.Count<uint>() == 0)
				{
					return string.Empty;
				}
				if (enumerable.Count<uint>() == 1)
				{
					fps = enumerable.First<uint>();
				}
				i = (int)enumerable.Max() / 1000;
			}
			try
			{
				int frameRate = Convert.ToInt32(fps);
				return DynLayoutTools.GetFpsMap(this.Target.Devices, frameRate, -1, -1, i);
			}
			catch
			{
			}
			return string.Empty;
		}

		/// <summary>
		/// Read from devices as a 16-bit value in AddValue.
		/// </summary>
		public enum BaseOperationModeType : ushort
		{
			NoBaseOperationSupported,
			FixedResolution,
			UpperLimit
		}

		/// <summary>
		/// Values of the coder controls and the coder options read from devices; 0 is the one that
		/// shows the JPEG bitrate control.
		/// </summary>
		public enum CoderOperationMode : uint
		{
			JPEG,
			H263,
			H264,
			H265,
			H265_no_bframes = 259U
		}

		/// <summary>
		/// One resolution option from GetResolutions; encoder-specific options also carry the
		/// stream and coder they apply to.
		/// </summary>
		public class Resolution
		{
			public uint ID;

			public uint Width;

			public uint Height;

			public byte Stream;

			public byte Coder;

			public bool EncoderSpecific;

			/// <summary>
			/// Named aspect ratios keyed by width divided by height rounded to three places, e.g.
			/// 1280 x 1024 gives 1.25 and "5:4".
			/// </summary>
			private Dictionary<decimal, string> aspectRatios = new Dictionary<decimal, string>
			{
				{
					Math.Round(1.1875M, 3),
					"19:16"
				},
				{
					Math.Round(1.25M, 3),
					"5:4"
				},
				{
					Math.Round(1.2222222222222222222222222222M, 3),
					"5:4"
				},
				{
					Math.Round(1.3333333333333333333333333333M, 3),
					"4:3"
				},
				{
					Math.Round(1.4666666666666666666666666667M, 3),
					"4:3"
				},
				{
					Math.Round(0.8M, 3),
					"4:5"
				},
				{
					Math.Round(4M, 3),
					"4:1"
				},
				{
					Math.Round(0.75M, 3),
					"3:4"
				},
				{
					Math.Round(1.5M, 3),
					"3:2"
				},
				{
					Math.Round(1.3714285714285714285714285714M, 3),
					"48:35"
				},
				{
					Math.Round(1.375M, 3),
					"11:8"
				},
				{
					Math.Round(1.5555555555555555555555555556M, 3),
					"14:9"
				},
				{
					Math.Round(1.6M, 3),
					"16:10"
				},
				{
					Math.Round(1.75M, 3),
					"7:4"
				},
				{
					Math.Round(1.85M, 3),
					"37:20"
				},
				{
					Math.Round(1.875M, 3),
					"15:8"
				},
				{
					Math.Round(1.8962962962962962962962962963M, 3),
					"256:135"
				},
				{
					Math.Round(2M, 3),
					"18:9"
				},
				{
					Math.Round(2.1538461538461538461538461538M, 3),
					"28:13"
				},
				{
					Math.Round(2.2M, 3),
					"11:5"
				},
				{
					Math.Round(2.35M, 3),
					"47:20"
				},
				{
					Math.Round(2.3703703703703703703703703704M, 3),
					"64:27"
				},
				{
					Math.Round(2.3888888888888888888888888889M, 3),
					"43:18"
				},
				{
					Math.Round(2.4M, 3),
					"12:5"
				},
				{
					Math.Round(2.55M, 3),
					"51:20"
				},
				{
					Math.Round(2.5925925925925925925925925926M, 3),
					"70:27"
				},
				{
					Math.Round(2.6666666666666666666666666667M, 3),
					"8:3"
				},
				{
					Math.Round(2.76M, 3),
					"69:25"
				},
				{
					Math.Round(3.5555555555555555555555555556M, 3),
					"32:9"
				},
				{
					Math.Round(3.6M, 3),
					"18:5"
				},
				{
					Math.Round(12M, 3),
					"12:1"
				},
				{
					Math.Round(1M, 3),
					"1:1"
				}
			};

			public override string ToString()
			{
				return this.ToString(false);
			}

			/// <summary>
			/// Formats "id=W x H (ratio)", using "Best" when either side is 0. A ratio not in the
			/// table is checked against the 16:9 and 9:16 ranges, e.g. 1920 x 1080 gives 1.778 and
			/// "(16:9)"; failing both, it is printed as a number, e.g. 1000 x 700 gives "(1.43:1)".
			/// crop appends " cropped".
			/// </summary>
			public string ToString(bool crop)
			{
				Dictionary<string, RangeDecimal> aspectRatioRanges = new Dictionary<string, RangeDecimal>
				{
					{
						"16:9",
						new RangeDecimal(1.739M, 1.800M)
					},
					{
						"9:16",
						new RangeDecimal(0.55M, 0.58M)
					}
				};
				string text = string.Format("{0}={1}", this.ID, (this.Width == 0u || this.Height == 0u) ? EncoderStreamsControlManager.tr("Best") : string.Format("{0} x {1}", this.Width, this.Height));
				if (this.Width != 0u && this.Height != 0u)
				{
					decimal aspectRatio = Math.Round((decimal)this.Width / (decimal)this.Height, 3);
					string ratioName;
					if (this.aspectRatios.TryGetValue(aspectRatio, out ratioName))
					{
						text += string.Format(" ({0})", ratioName);
					}
					else
					{
						string rangeName = string.Empty;
						foreach (KeyValuePair<string, RangeDecimal> keyValueValidator in aspectRatioRanges)
						{
							if (keyValueValidator.Value.InsideRange(aspectRatio))
							{
								rangeName = keyValueValidator.Key;
								break;
							}
						}
						if (!string.IsNullOrEmpty(rangeName))
						{
							text += string.Format(" ({0})", rangeName);
						}
						else
						{
							text += string.Format(" ({0:0.00}:1)", aspectRatio);
						}
					}
					if (crop)
					{
						text += " cropped";
					}
				}
				return text;
			}

			public Resolution(bool perEncoder, byte stream = 0, byte coder = 0)
			{
				this.EncoderSpecific = perEncoder;
				this.Stream = stream;
				this.Coder = coder;
			}
		}

		/// <summary>
		/// Holds the controls registered for one stream, one per slot, and matches incoming
		/// controls to slots by name.
		/// </summary>
		private class StreamControls
		{
			/// <summary>
			/// All ten slots are present from the start with null, so the getters and the indexer
			/// find their key even before registration.
			/// </summary>
			private Dictionary<StreamControls.StreamControl, IDynControl> m_controls = new Dictionary<StreamControls.StreamControl, IDynControl>
			{
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.StreamLimits,
					null
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.Coder,
					null
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.MainProperty,
					null
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.Profile,
					null
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.ActiveProfile,
					null
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.Resolution,
					null
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.MaxBitrate,
					null
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.MaxBitrateJPEG,
					null
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.TargetBitrate,
					null
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.FrameRate,
					null
				}
			};

			/// <summary>
			/// Names that select each slot: the control name, the value key and the value-map key.
			/// Set checks the slots in this order and takes the first match.
			/// </summary>
			private Dictionary<StreamControls.StreamControl, string[]> m_controlsIDs = new Dictionary<StreamControls.StreamControl, string[]>
			{
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.StreamLimits,
					new string[]
					{
						"streamLimits",
						"StreamLimits",
						"StreamLimits"
					}
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.Coder,
					new string[]
					{
						"Coder",
						"coder",
						"coderValueMap"
					}
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.MainProperty,
					new string[]
					{
						"MainProperty",
						"value",
						"valueMap"
					}
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.Profile,
					new string[]
					{
						"ProfileID",
						"profile",
						"profileValueMap"
					}
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.ActiveProfile,
					new string[]
					{
						"ActiveProfileID",
						"activeProfile",
						"activeProfileValueMap"
					}
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.Resolution,
					new string[]
					{
						"Resolution",
						"resolution",
						"resolutionValueMap"
					}
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.MaxBitrate,
					new string[]
					{
						"MaxBitrate",
						"mBitrate",
						"maxBitRate"
					}
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.MaxBitrateJPEG,
					new string[]
					{
						"MaxBitrateJPEG",
						"mBitrateJPEG",
						"maxBitRateJPEG"
					}
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.TargetBitrate,
					new string[]
					{
						"TargetBitrate",
						"tBitrate",
						"targetBitRate"
					}
				},
				{
					EncoderStreamsControlManager.StreamControls.StreamControl.FrameRate,
					new string[]
					{
						"FrameRate",
						"frameRate",
						"frameRateValueMap"
					}
				}
			};

			public const string StreamLimits = "StreamLimits";

			public const string StreamLimitsValueMap = "StreamLimitsValueMap";

			public const string TargetBitrateAttr = "targetBitRate";

			public const string MaxBitrateAttr = "maxBitRate";

			public const string MaxBitrateJPEGAttr = "maxBitRateJPEG";

			public const string ResolutionValue = "resolution";

			public const string FrameRateValue = "frameRate";

			public const string MaxBitrateValue = "mBitrate";

			public const string MaxBitrateJPEGValue = "mBitrateJPEG";

			public const string TargetBitrateValue = "tBitrate";

			public const string ResolutionValueMap = "resolutionValueMap";

			public const string ProfileValue = "profile";

			public const string ActiveProfileValue = "activeProfile";

			public const string MainPropertyValue = "value";

			public const string MainPropertyValueMap = "valueMap";

			public const string VCAOverlayVM = "vcaoverlayValueMap";

			public const string VCAOverlayDM = "vcaoverlayDisplayMap";

			public const string CoderValue = "coder";

			public const string CoderyValueMap = "coderValueMap";

			public const string ProfileValueMap = "profileValueMap";

			public const string ActiveProfileValueMap = "activeProfileValueMap";

			public const string FrameRateValueMap = "frameRateValueMap";

			public const string GopStructureValueMap = "gopStructureValueMap";

			public const string StreamPrioritiesValueMap = "streamPrioritiesValueMap";

			/// <summary>
			/// Returns the slot holding this exact control; when none does, it returns false with
			/// Coder as a placeholder.
			/// </summary>
			public bool TryMap(IDynControl c, out EncoderStreamsControlManager.StreamControls.StreamControl sc)
			{
				sc = EncoderStreamsControlManager.StreamControls.StreamControl.Coder;
				foreach (KeyValuePair<EncoderStreamsControlManager.StreamControls.StreamControl, IDynControl> keyValuePair in this.m_controls)
				{
					if (c == keyValuePair.Value)
					{
						sc = keyValuePair.Key;
						return true;
					}
				}
				return false;
			}

			public IDynControl Coder
			{
				get
				{
					return this.m_controls[EncoderStreamsControlManager.StreamControls.StreamControl.Coder];
				}
			}

			public IDynControl MainProperty
			{
				get
				{
					return this.m_controls[EncoderStreamsControlManager.StreamControls.StreamControl.MainProperty];
				}
			}

			public IDynControl Profile
			{
				get
				{
					return this.m_controls[EncoderStreamsControlManager.StreamControls.StreamControl.Profile];
				}
			}

			public IDynControl ActiveProfile
			{
				get
				{
					return this.m_controls[EncoderStreamsControlManager.StreamControls.StreamControl.ActiveProfile];
				}
			}

			public IDynControl Resolution
			{
				get
				{
					return this.m_controls[EncoderStreamsControlManager.StreamControls.StreamControl.Resolution];
				}
			}

			public IDynControl MaxBitrate
			{
				get
				{
					return this.m_controls[EncoderStreamsControlManager.StreamControls.StreamControl.MaxBitrate];
				}
			}

			public IDynControl MaxBitrateJPEG
			{
				get
				{
					return this.m_controls[EncoderStreamsControlManager.StreamControls.StreamControl.MaxBitrateJPEG];
				}
			}

			public IDynControl TargetBitrate
			{
				get
				{
					return this.m_controls[EncoderStreamsControlManager.StreamControls.StreamControl.TargetBitrate];
				}
			}

			public IDynControl FrameRate
			{
				get
				{
					return this.m_controls[EncoderStreamsControlManager.StreamControls.StreamControl.FrameRate];
				}
			}

			private IEnumerable<IDynControl> All
			{
				get
				{
					return from value in this.m_controls.Values
					where value != null
					select value;
				}
			}

			/// <summary>
			/// The five per-profile parameter controls that are present; these are disabled and
			/// refreshed when a profile or mode changes.
			/// </summary>
			public IEnumerable<IDynControl> EncoderProfileControls
			{
				get
				{
					IDynControl[] source = new IDynControl[]
					{
						this.Resolution,
						this.FrameRate,
						this.MaxBitrate,
						this.MaxBitrateJPEG,
						this.TargetBitrate
					};
					return from c in source
					where c != null
					select c;
				}
			}

			public IDynControl this[EncoderStreamsControlManager.StreamControls.StreamControl key]
			{
				get
				{
					return this.m_controls[key];
				}
			}

			/// <summary>
			/// Files the control in the first slot whose names match the key, the last "/" part of
			/// its ControlID or the last "." part of its ID, e.g. ID "2.tBitrate" matches the
			/// target bitrate slot; later matches are not checked.
			/// </summary>
			public void Set(IDynControl control, string key, AttributeInfo ai = null)
			{
				if (key == null || control == null || control.Info == null)
				{
					return;
				}
				foreach (KeyValuePair<EncoderStreamsControlManager.StreamControls.StreamControl, string[]> keyValuePair in this.m_controlsIDs)
				{
					foreach (string text in keyValuePair.Value)
					{
						if (key != null && key == text)
						{
							this.m_controls[keyValuePair.Key] = control;
							return;
						}
						if (control.Info.ControlID != null && this.GetCidCtrlName(control.Info.ControlID) == text)
						{
							this.m_controls[keyValuePair.Key] = control;
							return;
						}
						if (control.Info.ID != null && this.GetIdCtrlName(control.Info.ID) == text)
						{
							this.m_controls[keyValuePair.Key] = control;
							return;
						}
					}
				}
			}

			/// <summary>
			/// Returns the part after the last slash, e.g. "a/b/coder" gives "coder", or the whole
			/// string when there is none.
			/// </summary>
			private string GetCidCtrlName(string val)
			{
				if (string.IsNullOrEmpty(val))
				{
					return "";
				}
				int slashIndex = val.LastIndexOf('/');
				if (slashIndex < 0)
				{
					return val;
				}
				return val.Substring(slashIndex + 1);
			}

			/// <summary>
			/// Returns the part after the last dot, e.g. "2.tBitrate" gives "tBitrate", or the
			/// whole string when there is none.
			/// </summary>
			private string GetIdCtrlName(string val)
			{
				if (string.IsNullOrEmpty(val))
				{
					return "";
				}
				int dotIndex = val.LastIndexOf('.');
				if (dotIndex < 0)
				{
					return val;
				}
				return val.Substring(dotIndex + 1);
			}

			/// <summary>
			/// Clears the first slot that holds this very control and whose names match the key or
			/// appear anywhere in its ControlID or ID; a slot holding another control is left
			/// alone.
			/// </summary>
			public void Remove(IDynControl control, string key, AttributeInfo ai = null)
			{
				if (key == null || control == null || control.Info == null)
				{
					return;
				}
				foreach (KeyValuePair<EncoderStreamsControlManager.StreamControls.StreamControl, string[]> keyValuePair in this.m_controlsIDs)
				{
					foreach (string text in keyValuePair.Value)
					{
						if (key != null && key == text && this.m_controls[keyValuePair.Key] == control)
						{
							this.m_controls[keyValuePair.Key] = null;
							return;
						}
						if (control.Info.ControlID != null && control.Info.ControlID.Contains(text) && this.m_controls[keyValuePair.Key] == control)
						{
							this.m_controls[keyValuePair.Key] = null;
							return;
						}
						if (control.Info.ID != null && control.Info.ID.Contains(text) && this.m_controls[keyValuePair.Key] == control)
						{
							this.m_controls[keyValuePair.Key] = null;
							return;
						}
					}
				}
			}

			public enum StreamControl
			{
				Coder,
				MainProperty,
				Profile,
				ActiveProfile,
				Resolution,
				MaxBitrate,
				MaxBitrateJPEG,
				TargetBitrate,
				FrameRate,
				StreamLimits
			}
		}
	}
}
