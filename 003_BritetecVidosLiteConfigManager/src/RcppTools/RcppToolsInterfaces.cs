/*
 * Declares shared contracts and enums for the device tooling: a delegate, interfaces for keyboard
 * configuration, URLs, recording-status controls and value collections, and enums for images,
 * LEDs, storage, users, value events, data types, address selectors and tag codes. Nothing here
 * holds state or runs code. Several enums are byte, ushort or uint backed and many carry explicit
 * hex values, so callers compare numbers rather than names. Aliases such as AutoStartRecording and
 * the upper-case selector names share a value with another member.
 */
using System.Collections.Generic;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// The control itself is the only argument, so one handler can serve and tell apart several
    /// controls.
    /// </summary>
    public delegate void ValueChangedDelegate(IRecordingStatusControl idc);

    /// <summary>
    /// Line, Coder, Preset and URLLength are each a byte, so each ranges from 0 to 255. GetUrl
    /// returns the concrete Url type rather than IUrl.
    /// </summary>
    public interface IConfKbdConfig
    {
        byte Line
        {
            get;
            set;
        }

        byte Coder
        {
            get;
            set;
        }

        byte Preset
        {
            get;
            set;
        }

        byte URLLength
        {
            get;
            set;
        }

        string URL
        {
            get;
            set;
        }

        Url GetUrl();
    }

    /// <summary>
    /// Exposes an address as plain strings plus SecureString forms of the whole URL and the
    /// password. Port is a ushort, so it ranges from 0 to 65535. Clone returns the concrete Url
    /// type.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public interface IUrl
    {
        string ID { get; }

        string URL { get; }

        string Host { get; }

        string Protocol { get; }

        string Username { get; }

        string IpAddress { get; }

        ushort Port { get; }

        System.Security.SecureString SecurePassword { get; }

        string IpAddressV4 { get; }

        string IpAddressV6 { get; }

        string DomainName { get; }

        System.Security.SecureString SecureURL { get; }

        Url Clone();
    }

    /// <summary>
    /// DisplayModeParent can be set but never read back. InitLEDs takes column and row counts,
    /// while OnStatusReadGUI hands over one cumulative LedStatusEn together with a two-dimensional
    /// int array.
    /// </summary>
    public interface IRecordingStatusControl
    {
        DisplayModeEn DisplayModeParent { set; }

        RecordingStatusLogic Logic { get; }

        void SetIcon();

        void ClearParentControls();

        void ClearParent();

        void InitLEDs(int ledCols, int ledRows);

        void SetToolTipTitle(string title);

        void OnStatusReadGUI(LedStatusEn ledStatusCumulative, int[,] outLeds);

        void OnReadDoneParent();

        void OnSpanSwitchDoneParent();

        void Stop();

        void Start();

    }

    /// <summary>
    /// Members are unnumbered, so IDLE is 0 and LicenseInvalid is 8, and default(ImageId) is IDLE.
    /// </summary>
    public enum ImageId
    {
        IDLE,
        ON,
        OFF,
        REC,
        UNKNOWN,
        NoLicense,
        NoValidLicense,
        LicenseIssue,
        LicenseInvalid
    }

    /// <summary>
    /// Stored in a byte. Unknown is 0, so an unset field reads as Unknown.
    /// </summary>
    public enum LedStatusEn : byte
    {
        Unknown,
        Inactive,
        Recording,
        Error,
        SchedulerActive,
        Multiple,
        MultiPath
    }

    public enum OrientationCalibrationEn : byte
    {
        No,
        PanOnly,
        FullSupport
    }

    /// <summary>
    /// The first three members have the same values as OrientationCalibrationEn (No 0, PanOnly 1,
    /// FullSupport 2), so a cast between the two enums keeps them. PanOnlyString (3) and
    /// FullSupportString (4) have no counterpart there.
    /// </summary>
    public enum OrientationCalibrationTagEn : byte
    {
        No,
        PanOnly,
        FullSupport,
        PanOnlyString,
        FullSupportString
    }

    /// <summary>
    /// The values 1, 2 and 4 are distinct bits, so OR-ing them gives distinct numbers, for example
    /// ObjectBased | BlockBased = 5. The enum has no Flags attribute, so ToString of such a
    /// combination prints the number.
    /// </summary>
    public enum PresetAlgorithmType : byte
    {
        No = 0,
        ObjectBased = 1,
        FlowBased = 2,
        BlockBased = 4
    }

    /// <summary>
    /// Stored as a ushort, with members numbered from None 0 to Vector 5.
    /// </summary>
    public enum SensorOrientationTagEn : ushort
    {
        None,
        Pan,
        Tilt,
        Roll,
        Rotate,
        Vector
    }

    public enum StorageClass
    {
        Off,
        Local,
        VRM,
        Buffered,
        Unknown
    }

    /// <summary>
    /// Items are keyed by ValueOptions. The error messages sit in a HashSet, so adding the same
    /// text twice keeps one copy.
    /// </summary>
    public interface IValueCollection
    {
        Dictionary<ValueOptions, RWValueItem> RWValueItems
        {
            get;
        }

        HashSet<string> RWValueItemsErrorMessages
        {
            get;
        }

        /// <summary>
        /// vo defaults to null and error defaults to false, so the shortest call passes only an id
        /// and a value.
        /// </summary>
        bool ProcessValue(string id, object val, ValueOptions vo = null, bool error = false);
    }

    public enum RcppUser
    {
        Unknown,
        User,
        Service,
        Live
    }

    /// <summary>
    /// AutoStartRecording equals StartRecording (0). A switch cannot list both as case labels, and
    /// ToString cannot tell them apart.
    /// </summary>
    public enum RMAction
    {
        StartRecording,
        StopRecording,
        AutoStartRecording = StartRecording
    }

    #region Value Event

    public enum RcpPlusValueEvent { Received, Transmitted, ReceiveError, TransmitError }

    #endregion

    /// <summary>
    /// Flag is 0, so default(RcppDataType) is Flag, not None. The underlying type is int, so None
    /// is 255 rather than -1.
    /// </summary>
    public enum RcppDataType
    {
        Flag = 0x00,    // FLAG (bool)
        TOctet = 0x01,  // T_OCTET (byte)
        TWord = 0x02,   // T_WORD (ushort)
        TInt = 0x04,    // T_INT (int)
        TDWord = 0x08,  // T_DWORD (uint)
        POctet = 0x0C,  // T_P_OCTET  (bytes)
        PString = 0x10, // T_P_STRING
        PUnicode = 0x14,    // T_P_UNICODE (string)
        None = 0xff
    }

    /// <summary>
    /// The values are single bits, so IPV4_ADDR_SUBNET_AND_GATEWAY is 0x01 | 0x02 | 0x04 = 0x07.
    /// The upper-case names are aliases with the same values as their camel-case members.
    /// </summary>
    public enum RcppDeviceIpAddressSelectorEn : uint
    {
        Ipv4Address = 0x01,
        Ipv4SubnetMask = 0x02,
        Ipv4Gateway = 0x04,
        Ipv6Address = 0x08,
        Ipv6Gateway = 0x10,
        IPV4_ADDRESS = Ipv4Address,
        IPV4_SUBNETMASK = Ipv4SubnetMask,
        IPV4_GATEWAY = Ipv4Gateway,
        IPV4_ADDR_SUBNET_AND_GATEWAY = Ipv4Address | Ipv4SubnetMask | Ipv4Gateway
    }

    #region VSConnectConstants

    /// <summary>
    /// Declaration order does not follow value order; for example, DateYear 0x002A is declared
    /// before DateMonth 0x0029. The underlying type is int, yet every value fits in 16 bits, with
    /// the largest being 0xFF10.
    /// </summary>
    public enum TagCode
    {
        UnitName = 0x0024,

        HardwareVersion = 0x002E,

        SoftwareVersion = 0x002F,

        CameraName = 0x0019,

        SubnetStr = 0x007D,
        GatewayIpStr = 0x007F,
        IpStr = 0x007C,

        IpV6Str = 0x0B06,

        ApplyNetSettings = 0x0CBE,

        MacAddress = 0x00BC,
        /// <summary>
        /// DeviceCapability (0xFF10) and DeviceCapabilities (0x0B60) are separate codes despite the
        /// similar names.
        /// </summary>
        DeviceCapability = 0xFF10,
        DeviceCapabilities = 0x0B60,
        EncStampingProperties = 0x0BB3,

        Mpeg2BandwidthKbps = 0x0505,

        Mpeg2Resolution = 0x0507,
        Mpeg2Name = 0x0508,
        Mpeg4Name = 0x0602,
        Mpeg4BandwidthKbps = 0x0607,
        Mpeg4BandwidthKbpsSoftLimit = 0x0612,
        Mpeg4Resolution = 0x0608,

        HDMaxNumberOfPartitions = 0x0900,
        HDPartitionFileInfo = 0x0901,
        HDPartitionProp = 0x090B,
        HDPartitionPropSecondary = 0x0A4E,
        HDSizeMB = 0x090C,
        HDPartitionGeo = 0x090D,
        HDRecorderTimetable = 0x090E,
        HDAlarmTimetable = 0x0910,
        HDMgrStart = 0x0913,
        HDMgrStartSecondary = 0x0A46,
        HDMgrStop = 0x0914,
        HDMgrStopSecondary = 0x0A47,

        HDAlarmPreSec = 0x0918,
        HDAlarmPostSec = 0x0912,
        HDAlarmMotion = 0x0916,
        HDAlarmInput = 0x0917,

        HDMaxAlarmTracksPerPartition = 0x0919,

        HDAlarmMotion_Vjx00 = 0x0921,

        HDTimeRecordingIntraOnly = 0x0928,
        HDTimeRecordingPostQuality = 0x097F,
        HDTimePostSec = 0x0980,

        HDAlarmRecordingIntraOnly = 0x0929,
        HDAlarmRecordingPostQuality = 0x097E,
        HDAlarmSelect = 0x0981,


        HDSupportMpeg2IfrmRecording = 0x093A,

        HDRecordSchedule = 0x0A0B,
        HDRecordScheduleSecondary = 0x0A49,
        HDRecordHolidays = 0x0A0C,
        HDRecordProfiles = 0x0A0D,
        HDRecordProfilesV2 = 0x0AD0,
        HDRecordProfilesSecondary = 0x0A91,
        HDRecordProfilesSecondaryV2 = 0x0AD1,
        ViprocHolidaysSchedule = 0x0A67,
        VideoMaxParamsetCnt = 0x0983,

        StorageReport = 0x09CF,
        StorageMediumType = 0x09D3,

        DateYear = 0x002A,
        DateMonth = 0x0029,
        DateDay = 0x0028,
        TimeHrs = 0x002D,
        TimeMin = 0x002C,
        TimeSec = 0x002B,
        DatetimeFormat = 0x01E9,
        OemDeviceName = 0x097C,
        TempSens = 0x09C5,
        ClusterGroupSettings = 0x09CA,
        ClusterID = 0x09CB,

        MonitorName = 0x028A,
        VideoOutStandard = 0x0700,
        DecoderLayout = 0x09A2,
        VideoOutMonitorSpec = 0x0708,
        DayLightSaveTimeTable = 0x0987,

        SpanPartitionPropAlarm = 0x09FB,
        RecordModeSpans = 0x09F6,

        // Begin VRM Proxy
        VrmProxyCameraList = 0xd100,
        VrmProxyMaxCameraCount = 0xd104,
        VrmProxyConfiguredCameras = 0xd105,
        // End VRM Proxy

        // Begin Decoder
        DecoderGroup = 0xE21D,
        // End Decoder

        BiComSubcomponentsList = 0x0AA5,

        ManagingVRM = 0x0AEB,

        AddRemoteDevice = 0x0B52,

        // Begin HTTPS
        LocalHttpPort = 0x0954,
        LocalHttpsPort = 0x0A0E,
        // End of HTTPS

        Device_Type_Gui = 0xD040,
        Submodel_Type = 0xD03F,
        DeviceTypeIDs = 0x0B07,
        CTN = 0x0BE7,
        VrmServerStatus = 0xD01F,
        VirtualLines = 0x0BF4,

        SealStatus = 0x0C8A
    }

    #endregion

    /// <summary>
    /// Unknown is 0xFF, outside the 0x00 to 0x04 run of formats, and the default value is None.
    /// </summary>
    public enum HDPartitionPropVideoType
    {
        None = 0x00,
        Mpeg2 = 0x01,
        Mpeg2ProgramStream = 0x02,
        Mpeg4_H263 = 0x03,
        Mpeg4_H264 = 0x04,
        Unknown = 0xff,
    }

    public enum VSGCameraConnectionTypeEn : byte
    {
        UdpUnicast,
        UdpMulticast,
        TCP
    }

    public enum VSGConfigurationModeEn
    {
        Complete,
        Partial
    }

    public enum VSGDeviceProtocolEn : byte
    {
        None,
        Onvif,
        Jpeg,
        Ixdalin,
        Rtsp
    }

    /// <summary>
    /// Container tags end in 00, and the tags inside a container share its upper byte. For example,
    /// Camera 0x2100 groups CameraID 0x2101 and RcpStreamNumber 0x2131, while Device 0x2000 groups
    /// 0x2001 to 0x2005.
    /// </summary>
    public enum VSGDevicesTagEn : ushort
    {
        ConfigurationMode = 0x1000,
        Device = 0x2000,
        DeviceId = 0x2001,
        DeviceUrl = 0x2002,
        DeviceName = 0x2003,
        DeviceProtocol = 0x2004,
        SubscribeToEvent = 0x2005,
        Camera = 0x2100,
        Input = 0x2200,
        Relay = 0x2300,
        CameraID = 0x2101,
        CameraConnectionType = 0x2102,
        OnvifProfileToken = 0x2110,
        OnvifVideoToken = 0x2111,
        JpegFrameRate = 0x2120,
        RcpLineNumber = 0x2130,
        RcpStreamNumber = 0x2131,
        InputID = 0x2201,
        InputProfileToken = 0x2210,
        RelayID = 0x2301,
        RelayProfileToken = 0x2310
    }
}
