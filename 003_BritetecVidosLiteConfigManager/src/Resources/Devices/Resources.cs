/*
 * Declares the device-layer contracts: type info, the main device and sub-device interfaces,
 * firmware update, TLS, UDP discovery, message consumers, capabilities and drivers, plus the enums
 * they exchange. IDevice is the hub. It extends IDeviceBase, holds its cameras as ISubDevice
 * entries keyed by int, and exposes IFirmwareUpdate, ITLS and ICommonDeviceCapabilities objects.
 * It offers reads and writes addressed either by command string or by OpCode plus number. Messages
 * reach IMessageConsumer implementations registered through SubscribeMessage. Many enums define
 * aliases that share a value with another member, so values, not names, identify a state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Extensions;

using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.RcpPlus;

using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using System.Collections;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Read-only description of a device type: base and concrete DeviceType, protocol and platform,
    /// feature bits and device class, plus naming and platform strings.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true)]
    public interface IDeviceTypeInfo
    {
        bool IsOEM
        {
            get;
        }

        DeviceType BaseType
        {
            get;
        }

        string ProjectCodeName
        {
            get;
        }

        DeviceType DeviceType
        {
            get;
        }

        string Name
        {
            get;
        }

        DTProtocol Protocol
        {
            get;
        }

        DTPlatform Platform
        {
            get;
        }

        DeviceFeature FeatureSet
        {
            get;
        }

        DeviceClassEn DeviceClass
        {
            get;
        }

        string PlatformVersion
        {
            get;
        }

        string PlatformGuiString
        {
            get;
        }

    }
}

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Returns a non-generic ArrayList, so callers must cast each element they take out.
    /// </summary>
    public delegate System.Collections.ArrayList GetDeviceListEvent();

    public delegate void ValueForwarderDoneEvent(IDevice device, ValueForwarderEventArgs eArgs);

    /// <summary>
    /// Adds two notifications to a config view: a device's status change and a new target
    /// selection.
    /// </summary>
    public interface IDeviceConfigView : Britetec.VidosLite.ConfigManager.Controls.IConfigView
    {
        void DeviceStatusChanged(IDevice device, DeviceStatus status);
        void SelectedTargetsChanged(IIoTarget deviceList);
    }

    /// <summary>
    /// Refers back to its owning IDevice and carries an int ID. VirtualLine is writable, so the
    /// flag can change after creation.
    /// </summary>
    public interface ISubDevice : IDeviceBase, Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions.IDevice, IDisposable
    {
        IDevice Device { get; }

        int ID { get; }

        bool VirtualLine { get; set; }
    }

    /// <summary>
    /// Views are added and removed by string id. Views exposes only the ItemAdded and ItemRemoved
    /// events, not the views themselves.
    /// </summary>
    public interface IMultipleConfigViews
    {
        void AddView(string id, Britetec.VidosLite.ConfigManager.Controls.IConfigView view);

        void RemoveView(string id);

        IObservableViewsDictionary Views { get; }
    }

    /// <summary>
    /// stateChanged passes two FirmwareUpdateState values, and updateMessage passes a state with
    /// two strings. Progress is reported as an int. CancellationToken is settable, so a caller can
    /// swap tokens between runs.
    /// </summary>
    public interface IFirmwareUpdate
    {
        event Action<IFirmwareUpdate, FirmwareUpdateState, FirmwareUpdateState> stateChanged;
        event Action<IFirmwareUpdate, Version> uploadVersionChanged;
        event Action<IFirmwareUpdate, FirmwareUpdateState, string, string> updateMessage;
        event Action<IFirmwareUpdate, int> uploadProgressChanged;
        event Action<IFirmwareUpdate> retry;

        FirmwareUpdateState State { get; }

        IDevice Device { get; }

        bool MaxErrorCountReached { get; }

        System.Threading.CancellationToken CancellationToken { get; set; }

        int Progress { get; }

        Version MinVersion { get; set; }
        Version CurrentUpload { get; }
        /// <summary>
        /// Keyed by Version, so files are kept in ascending version order. Add with a version
        /// already present throws, while the indexer replaces the existing entry.
        /// </summary>
        SortedList<Version, Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer.TargetFile> FirmwareFiles { get; set; }

        string StateMessage { get; }

        bool Finished { get; }

        /// <summary>
        /// version defaults to null, so StartUpdate() can be called with no argument.
        /// </summary>
        void StartUpdate(Version version = null);
        void SetErrorMessage(string message, string tooltip = null, int errorCode = 0);
        void Init(Components.FirmwareUpload.FirmwareHelper helper, bool checkFirmwareCompatibility);
        void Abort();
        void ExcludeFromUplaod();

        System.Threading.Tasks.Task<Version> GetLatestMinFwVersion();
        System.Threading.Tasks.Task<Version> GetCurrentFwVersion();
        void ResetFinishedStates();
    }

    /// <summary>
    /// Values run None 0, Inited 1, Queued 2, Running 3, Booting 4, Available 5, Done 6, Error 7,
    /// Aborted 8. Prepare and BackupFirmware equal Inited, Waiting equals Running, WaitingForReboot
    /// equals Booting, and Complete and Finished equal Done. Because of these aliases, a switch
    /// cannot use both names of a pair, and ToString may return either name.
    /// </summary>
    public enum FirmwareUpdateState
    {
        None = 0,
        Inited,
        Queued,
        Running,
        Booting,
        Available,
        Done,
        Error,
        Aborted,
        Prepare = Inited,
        BackupFirmware = Inited,
        Waiting = Running,
        WaitingForReboot = Booting,
        Complete = Done,
        Finished = Done
    }

    public interface ITLS
    {
        event Action CertificateExceptionAdded;

        Version Version { get; }
        IEnumerable<System.Security.Cryptography.X509Certificates.X509Certificate2> ServerCertificate { get; }
        IEnumerable<System.Security.Cryptography.X509Certificates.X509Certificate2> ClientCertificate { get; }

        void TrustCurrentCertificate();
        /// <summary>
        /// Returns a bool and reports through certChanged, so a caller learns two facts from one
        /// call.
        /// </summary>
        bool TrustException(out bool certChanged);
        void Clear();
        void AddServerCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2 cet);
    }

    /// <summary>
    /// Property changes arrive either one at a time or as an array. SendPropertyChangedEvent takes
    /// params, so it accepts a single property, several properties or an array. Shutdown can be set
    /// but not read.
    /// </summary>
    public interface IDeviceBase : Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions.IDevice, IDisposable
    {
        event Action<IDeviceBase, DBControls.DBProperty> propertyChanged;
        event Action<IDeviceBase, DBControls.DBProperty[]> propertiesChanged;

        bool Shutdown { set; }

        int IconID { get; }

        Url URL { get; }

        string TypeStringOEM { get; }

        string SWVersion { get; set; }

        string HWVersion { get; }

        string Name { get; set; }

        string MacAddress { get; set; }

        string CTN { get; set; }

        bool StatusAvailable { get; }

        void SendPropertyChangedEvent(params DBControls.DBProperty[] properties);

        void SetUrl(IUrl url);
    }

    public interface IDevice : IDeviceBase, Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions.IDevice, IDisposable
    {
        event Device.InitialValuesReceivedEvent initialValuesReceived;
        event Device.URLChangedEvent urlChanged;
        event Device.StatusChangedEvent statusChanged;
        event Device.FirmwareUploadStatusChangedEvent firmwareUploadStatusChanged;
        event Action<IDevice, string> valueMissingInCache;

        DeviceClassType DeviceClassType { get; }

        string GUID { get; }

        bool ReadOnly { get; }

        RcppDevice RcppDeviceClass { get; }

        OnvifDevice OnvifDeviceClass { get; }

        bool IsPTZCamera { get; }

        DeviceType Type { get; set; }

        DeviceTypeInfo TypeInfo { get; }

        string ProgID { get; set; }

        bool HasMassStorage { get; }

        uint SWVersionInt { get; }

        string SerialNumber { get; set; }

        IAdvHttpClient HttpClient { get; }

        string HttpUrl { get; }

        System.Security.SecureString SecureHttpUrl { get; }

        XmlDeviceDetails XmlDeviceDetails { get; set; }

        DeviceStatus Status { get; }

        bool Locked { get; set; }

        Device.IconIndexSet IconSet { get; }

        Utility.CMSecurity.TrustLevel TrustLevel { get; }

        IFirmwareUpdate FirmwareUpdate { get; }

        void Ping(PingProtocolEn protocol = PingProtocolEn.Default, ValueOptions vo = null);

        int MaxTTL { get; }

        int ReadTimeout { get; set; }

        int WriteTimeout { get; set; }

        ICommonDeviceCapabilities Capabilities { get; }

        ConfCapabilityList DeviceCapability { get; }

        void SubscribeMessage(IMessageConsumer receiver, OpCode[] opcodes, System.ComponentModel.ISynchronizeInvoke sync);

        void UnSubscribeMessage(IMessageConsumer receiver, OpCode[] opcodes = null);

        Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util.DisableConditionEnum HdRecordingActive { get; }

        RecordingSettingsDump RecordingSettingsDump { get; }

        Hashtable HDRecordProfiles { get; set; }

        Hashtable HDRecordProfilesSecondary { get; set; }

        Hashtable HDRecordSchedule { get; set; }

        Hashtable HDRecordScheduleSecondary { get; set; }

        Hashtable HDRecordHolidays { get; set; }

        void Disconnect();

        ConfAddRemoteDeviceCollection ConfAddRemoteDeviceCollection { get; }

        ITLS TLS { get; }

        int ZombieTTL { get; set; }

        void SetMessage(Device.MessageType type, string text);

        string Error { get; }

        bool HasError { get; }

        string Warning { get; }

        ClusterGroupSettings ClusterGroupSettings { get; }

        void AddClusterGroupSettings(ClusterGroupSettings cgs);

        StorageReport StorageReport { get; }

        /// <summary>
        /// The two overloads address a value either by command string or by OpCode plus a ushort
        /// number. Each also takes a ValueOptions.
        /// </summary>
        void WriteDeviceValue(string cmd, object val, ValueOptions vo);

        void WriteDeviceValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo);

        /// <summary>
        /// The four read overloads pair a string or an OpCode addressing form with an optional
        /// value and RcppDataType, for calls that send data along with the read.
        /// </summary>
        void ReadDeviceValue(string cmd, ValueOptions vo);

        void ReadDeviceValue(string cmd, object val, RcppDataType dataType, ValueOptions vo);

        void ReadDeviceValue(OpCode opCode, ushort numDescr, ValueOptions vo);

        void ReadDeviceValue(OpCode opCode, ushort numDescr, object val, RcppDataType dataType, ValueOptions vo);

        void WriteBiComValue(String cmd, Object val, ValueOptions vo);

        void ReadBiComValue(String cmd, ValueOptions vo);

        void ReadBiComValue(String cmd, Object val, ByteOrder byteOrder, ValueOptions vo);

        /// <summary>
        /// HttpClient DownloadStringAsync
        /// </summary>
        /// <param name="valueRequest">ValueRequest object</param>
        void HttpDownloadStringAsync(DeviceValueRequest valueRequest);

        /// <summary>
        /// Takes one request or an enumerable of them.
        /// </summary>
        void RequestAsync(DeviceValueRequest valueRequest);

        void RequestAsync(IEnumerable<DeviceValueRequest> requestList);

        /// <summary>
        /// Entries are keyed by int and enumerate in ascending key order.
        /// </summary>
        SortedList<int, ISubDevice> Camera { get; }

        IEnumerable<KeyValuePair<int, IDevice>> SubDevices { get; }

        /// <summary>
        /// The tag is a ushort, while TagCode is int-based, so a TagCode member must be cast. All
        /// shown TagCode values fit in 16 bits.
        /// </summary>
        Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue GetDeviceValue(ushort tagCode);

        Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue GetDeviceValue(OpCode opCode);

        Britetec.VidosLite.ConfigManager.BiComTools.BiComValue GetBiComValue(String opCode);

        String GetHwSwKey();

        void CreateCameras();

        /// <summary>
        /// The two overloads differ only in the out parameter's type. The caller must declare the
        /// out variable with an explicit type, because an implicitly typed out var does not decide
        /// between them.
        /// </summary>
        bool TryGetCamera(int id, out ISubDevice subDevice);

        bool TryGetCamera(int id, out Camera camera);

        ushort GetVideoCoderId(ushort videoInput, int streamID);

        string GetSnapshotURL(int videoInput, string quality = "", bool vcd = true);

        int TransmittedCount { get; }

        int ReceivedCount { get; }

        InitialValuesState InitialValuesState { get; }

        uint GetVariantIdOrSubmodelType();

        /// <summary>
        /// mode defaults to All and sync to null, so a bare call loads with both defaults.
        /// </summary>
        void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, System.ComponentModel.ISynchronizeInvoke sync = null);

        Utility.CMMethodReturnValue PrepareToFirmwareUpload(StartFirmwareUploadArgs args);

        Utility.CMMethodReturnValue StartFirmwareUpload(StartFirmwareUploadArgs args);

        void TerminateFirmwareUpload();

        void CleanupFirmwareUpload();

        void NotifyDeviceIsOnline(bool start, bool reloadInitialValues = false);

        void SendValueResponse(ValueOptions vo, Object val);

        RecordingManager RecordingManager { get; }

        void ResetHardware(bool sendCommand = true);

        void SetHardwareToDefaults();

        void SetHardwareToFactoryDefaults();

        void UpdateCameras(IEnumerable<Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCCamera> cameras, int count);

        void UpdateCameras(SortedList<int, ISubDevice> cameras);

        bool IsStorageManagerFamily { get; }

        bool IsTranscoder { get; }

        bool IsCBSDevice { get; }

        void ResetCapabilities();

        void Reconnect();

        System.Threading.Tasks.Task Connect();

        /// <summary>
        /// Settable only. It takes a function that receives the device and returns a Task.
        /// </summary>
        Func<IDevice, System.Threading.Tasks.Task> PreConnect { set; }

        int ManagedRecordingInstance { get; set; }

        bool IsBackupServer { get; set; }

        System.Security.Cryptography.X509Certificates.X509Certificate2 GetClientCert();

        bool Unconfigured { get; }

        bool OnUrlChangedEventHandlerEnabled { get; set; }

        Dictionary<Device.MessageType, string> GetMessages();

        bool RebootNeeded { get; }

        bool KeepDeviceInDeviceManagerWhileUnreachable { get; set; }
        void OnValueMissingInCache(string command);

        ConfVirtualLines ConfVirtualLines { get; }

        bool SupportSubDevices { get; }

        bool SupportLinkedDevice { get; }

        bool LinkedDeviceConnected { get; }
    }

    /// <summary>
    /// Discover starts a run, while Running, Target and a settable Timeout describe it. The outcome
    /// arrives through the done or error event.
    /// </summary>
    public interface IUdpDeviceDiscoveryJob: IDisposable
    {
        event UdpDeviceDiscoveryJob.DoneEvent done;
        event UdpDeviceDiscoveryJob.ErrorEvent error;

        String ID { get; }

        bool Running { get; }

        String Target { get; }

        int Timeout { get; set; }

        void Discover();
    }

    /// <summary>
    /// Receives the device, opcode, number and value of each message it has subscribed to through
    /// IDevice.SubscribeMessage. That call also passes an ISynchronizeInvoke, which can marshal
    /// delivery.
    /// </summary>
    public interface IMessageConsumer
    {
        void MessageReceived(IDevice device, OpCode opCode, ushort num, object val);
    }

    /// <summary>
    /// Protocol-neutral counts and flags for a device. Ports are ushort, so they range from 0 to
    /// 65535.
    /// </summary>
    public interface ICommonDeviceCapabilities : RcppTools.IReflectionAware
    {
        int VideoInputCount
        {
            get;
        }

        int VideoInputCountNonVirtual
        {
            get;
        }

        int VideoOutputCount
        {
            get;
        }

        int AudioInputCount
        {
            get;
        }

        int AudioOutputCount
        {
            get;
        }

        bool AudioLineIn
        {
            get;
        }

        bool AudioLineOut
        {
            get;
        }

        bool AudioMic
        {
            get;
        }

        bool AudioLoudspeaker
        {
            get;
        }

        int DigitalInputCount
        {
            get;
        }

        int DigitalOutputCount
        {
            get;
        }

        int TranscoderCount
        {
            get;
        }

        int RecordingStreamCount
        {
            get;
        }

        CommonDeviceCapabilities.DeviceCategoryEn DeviceCategory
        {
            get;
        }

        ushort HTTPPort
        {
            get;
        }

        ushort HTTPSPort
        {
            get;
        }

        bool SerialPort
        {
            get;
        }

        bool IsInForcePwdMode
        {
            get;
        }

        bool IsHD
        {
            get;
        }

        /// <summary>
        /// Each accessor hands out a protocol-specific capability object through an out parameter
        /// and returns a bool for success.
        /// </summary>
        bool TryGetRcpp(out ConfDeviceCapabilities caps);
        bool TryGetBiCom(out BiComTools.BiComDeviceProperties caps);
        bool TryGetCommon(out ConfCapabilityList list);
    }

    /// <summary>
    /// Default is 0 and BiCom is 1.
    /// </summary>
    public enum PingProtocolEn
    {
        Default,
        BiCom,
        // The plain RCP+ ping that Default sends (RcppDevice.Ping); its reply carries the ready value 100.
        Ping = Default
    }

    /// <summary>
    /// As a Flags enum, members combine; for example, RcpPlus | ESeries is 0x05. Unknown is 0, so
    /// HasFlag(Unknown) is true for every value.
    /// </summary>
    [System.Flags]
    public enum DTProtocol : uint
    {
        Unknown = 0x00,
        RcpPlus = 0x01,     // 0000 0001
        BiCom = 0x02,     // 0000 0010
        ESeries = 0x04     // 0000 0100
    }

    /// <summary>
    /// None and Unknown are both 0. MaxValue is int.MaxValue (0x7FFFFFFF), which has every defined
    /// bit set. A combination such as Encoder | Camera | PTZ is 0x04 | 0x10 | 0x20 = 0x34.
    /// </summary>
    [System.Flags]
    public enum DeviceFeature : int
    {
        Transcoder = 0x01,
        Thermal = 0x02,
        Encoder = 0x04,
        Decoder = 0x08,
        Camera = 0x10,
        PTZ = 0x20,
        VCA = 0x40,
        WLAN = 0x80,
        None = 0,
        Unknown = 0,
        MaxValue = int.MaxValue
    }

    /// <summary>
    /// Stored as a uint. The values are 0 to 6, plus Other at 15.
    /// </summary>
    public enum TypeSchemeEn : uint
    {
        Unknown = 0,
        RcppDeviceFormerScheme = 1,
        RcppDeviceNewScheme = 2,
        RcppVrm = 3,
        RcppUnknown = 4,
        iSCSI = 5,
        RcppDeviceIDjson = 6,
        Other = 15
    }

    public enum OemName
    {
        None = 0,
        RTEC = 0x01
    }

    /// <summary>
    /// Unknown, Undefined, None and Disconnected all equal Unreachable (0), so
    /// default(DeviceStatus) is Unreachable. Active equals Online (1) and Idle equals Authenticated
    /// (2). AuthenticationFailure is 3 and Authorization is 4.
    /// </summary>
    public enum DeviceStatus
    {
        Unreachable = 0x00,
        Online = 0x01,
        Authenticated = 0x02,
        AuthenticationFailure = 0x03,
        Unknown = Unreachable,
        Undefined = Unreachable,
        None = Unreachable,
        Disconnected = Unreachable,
        Active = Online,
        Idle = Authenticated,
        Authorization = 0x04
    }

    /// <summary>
    /// Members are unnumbered, running from Unknown 0 to ALSeriesCamera 13.
    /// </summary>
    public enum DeviceClassType
    {
        Unknown,
        Rcpp,
        Divar,
        DivarAN3k5k,
        DiBos,
        Gartevo,
        Onvif,
        Iscsi,
        LegacyDevice,
        ISight,
        Orion,
        StreamServer,
        Gen4Dome,
        ALSeriesCamera
    }

    /// <summary>
    /// Off 0, Loading 1, PartialComplete 2, LoadFailed 3, Complete 4. None and NotLoaded equal Off,
    /// Requested and ReceivingInitialValues equal Loading, and Received equals Complete.
    /// </summary>
    public enum InitialValuesState
    {
        Off,
        Loading,
        PartialComplete,
        LoadFailed,
        Complete,
        None = Off,
        NotLoaded = Off,
        Requested = Loading,
        ReceivingInitialValues = Loading,
        Received = Complete
    }

    /// <summary>
    /// All 0, MissingValuesOnly 1, NewDevicesOlny 2, NewestValuesOnly 3. LoadAllValues and
    /// WholeDevice equal All, and LoadMetadataAndUntilNowValues equals MissingValuesOnly.
    /// </summary>
    public enum LoadInitialValuesMode
    {
        All,
        MissingValuesOnly,
        NewDevicesOlny,
        NewestValuesOnly,
        LoadAllValues = All,
        LoadMetadataAndUntilNowValues = MissingValuesOnly,
        WholeDevice = All
    }

    /// <summary>
    /// No member is 0, so default(DeviceClassEn) matches no name. Unknown is 0x55, not 0.
    /// </summary>
    public enum DeviceClassEn
    {
        Unknown = 0x55,
        FixedCamera = 0x46,
        MovingCamera = 0x44,
        MultiSensorCamera = 0x4D,
        PanoramicCamera = 0x50,
        Encoder = 0x45
    }

    public enum stpm
    {
        Message = 0,    // Message
        DevicesTotal = 1,    // Devices total
        DevicesVisible = 2,    // Devices visible
        DevicesSelected = 3,    // Devices selected
    }

    public enum ValueForwarderAction
    {
        None,
        Read,
        Write
    }

    /// <summary>
    /// Value order differs from declaration order; for example, CPP15 is 17 while CPP16 is 16, so
    /// comparing platforms by value does not follow the names. Vip (258) is declared among the CPP
    /// range yet sits next to VideoJetDecoder (257).
    /// </summary>
    public enum DTPlatform
    {
        Unknown = 0,
        CPP3 = 1,
        CPP4 = 2,
        CPP_ENC = 3,
        CPP5 = 4,
        CPP6 = 5,
        CPP7 = 6,
        CPP7_3 = 7,
        CPP13 = 9,
        CPP14 = 10,
        CPP15 = 17,
        CPP16 = 16,
        Other = 255,
        VideoJet = 256,
        VideoJetDecoder = 257,
        CPP0 = 1000,
        CPPXXX = 1999,
        DivarAnalog = 2000,
        DivarAN3k5k = 2001,
        DiBos = 2002,
        Gartevo = 2003,
        VRM_Proxy = 2004,
        Onvif = 2005,
        ISCSI = 2006,
        VRM = 2007,
        DEC = 2008,
        /// <summary>
        /// Platforms that no device reports as a raw byte: CPPn takes 1000 + n as id.json does, the
        /// others free values of their range.
        /// </summary>
        CPP1 = 1001,
        CPP8 = 1008,
        CPP9 = 1009,
        CPP10 = 1010,
        CPP11 = 1011,
        CPP12 = 1012,
        CPP17 = 1017,
        CPP71 = 1071,
        CPP9_CO = 1109,
        CPP14_PTZ = 1114,
        CPP14c = 1115,
        CPP_PANO = 1120,
        CPP_PANO_CO = 1121,
        CPPLL32 = 1132,
        Vip = 258,
        ConferenceStation = 2009,
        AndroidVisual5Client = 2010,
        AndroidVisual5ARMClient = 2011,
        AndroidVisual7Client = 2012,
        AndroidVisual7ARMClient = 2013,
        AndroidVisual8Client = 2014,
        AndroidVisual9Client = 2015,
        AndroidVisualPlayerX = 2016,
        UnknownAndroidVisual = 2017,
        /// <summary>
        /// LPC and Invalid did not come with their numbers. The alarm rules give 256 presets to every
        /// platform from LPC up to Invalid, so LPC takes the next free value of its range and Invalid
        /// (no platform) lies above all platforms.
        /// </summary>
        LPC = 2018,
        Invalid = 9999
    }

    /// <summary>
    /// Exposes a connection state and a DeviceStatus, the port results and the device as read-only
    /// properties. UpdateURL, Execute and AuthenticationFailed act on the driver.
    /// </summary>
    public interface IDriver : IDisposable
    {
        DynLayout.ESeries.ConnectionState State
        {
            get;
        }

        DeviceStatus DeviceStatus
        {
            get;
        }

        IReadOnlyCollection<Components.NetApp.IPortResult> Ports
        {
            get;
        }

        Components.NetApp.IESeriesDevice ESeriesDevice
        {
            get;
        }

        void UpdateURL(Url url);

        void Execute(ValueOptions vo);

        bool AuthenticationFailed();
    }
}
namespace Britetec.VidosLite.ConfigManager.Resources.Devices.ConfigService
{
    /// <summary>
    /// Unnumbered after Reference 0, running up to Type 9.
    /// </summary>
    public enum Attrib
    {
        Reference = 0,
        NetworkScan,
        Id,
        Name,
        Site,
        Info,
        Line,
        Status,
        Pool,
        Type
    };

    /// <summary>
    /// Unnumbered after URL 0, running up to Group 18.
    /// </summary>
    public enum DNode
    {
        URL = 0,
        Credentials,
        Type,
        User,
        Password,
        RootDevices,
        RootMyDevices,
        Camera,
        Name,
        MAC,
        Device,
        VRM,
        Pool,
        VStorages,
        VDevices,
        iSCSI,
        Target,
        Lun,
        Group,
    }
}
namespace Britetec.VidosLite.ConfigManager.Resources
{
    /// <summary>
    /// Both delegates receive only the config view that was added or removed.
    /// </summary>
    public delegate void ItemAddedDelegate(Britetec.VidosLite.ConfigManager.Controls.IConfigView config);

    public delegate void ItemRemovedDelegate(Britetec.VidosLite.ConfigManager.Controls.IConfigView config);

    public enum CM_DeviceStatusIcon
    {
        Online = 0,
        Offline = 1
    }

    /// <summary>
    /// Each member is one bit (1, 2, 4, 8, 16, 32), so combinations stay distinct, for example
    /// Secure | Trusted = 3. There is no Flags attribute, so ToString of a combination prints the
    /// number.
    /// </summary>
    public enum DeviceStatusFlag
    {
        None = 0,
        Secure = 1 << 0,
        Trusted = 1 << 1,
        Warn = 1 << 2,
        Locked = 1 << 3,
        Error = 1 << 4,
        FirmwareUpdate = 1 << 5
    }

    /// <summary>
    /// All is 0x01 | 0x02 | 0x04 = 0x07.
    /// </summary>
    public enum CM_Resource
    {
        Devices = 0x01,
        SystemDevices = 0x02,
        Preferences = 0x04,
        All = Devices | SystemDevices | Preferences
    }

    public interface IObservableViewsDictionary
    {
        event ItemAddedDelegate ItemAdded;
        event ItemRemovedDelegate ItemRemoved;
    }

    /// <summary>
    /// The numbering differs from FirmwareUpdateState: Queued is 1 here but 2 there, and Running is
    /// 2 here but 3 there. A plain cast between the two enums therefore changes the meaning.
    /// </summary>
    public enum FirmwareUpdateStatus
    {
        None,
        Queued,
        Running,
        Completed,
        Failed
    };
}

namespace Britetec.VidosLite.ConfigManager.Resources.Controls
{
    /// <summary>
    /// Data is a get-only List, but the list itself can be changed in place. Invalidate and
    /// UpdateControl are there to redraw after such changes.
    /// </summary>
    public interface ISetBoxControl
    {
        System.Collections.Generic.List<Design.IxdalinStyle2018.SetBox.Item> Data { get; }
        Int32 Width { get; }
        Int32 Height { get; }

        void Invalidate();
        void UpdateControl();
    }
}

namespace Britetec.VidosLite.ConfigManager.Resources.Iscsi
{
    /// <summary>
    /// Undefined is -1, so default(TypeFamily) is Other (0), not Undefined.
    /// </summary>
    public enum TypeFamily
    {
        Undefined = -1,
        Other = 0,
        DIP = 1,
        ESeries = 2,
        OpenE = 3
    }
}
