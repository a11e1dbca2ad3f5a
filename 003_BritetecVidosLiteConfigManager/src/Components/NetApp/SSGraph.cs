/*
 * Plain data classes that mirror a storage array's configuration as nested objects, with one class
 * for each nested object and List properties where several entries repeat. SSGraph is the root and
 * joins three branches: the array settings under Sa, targets and LUN mappings under
 * SSGraphStoragePoolBundle, and volume groups under SSVolumeGroups. SSGraphSA,
 * SSGraphStoragePoolBundleS and SSVolumeCandidatesR each wrap a single branch, so a payload with
 * just that key can be read on its own. The creation descriptors embed a whole VolumeCandidate,
 * which lets a candidate read from SSVolumeCandidates be placed in a request unchanged. No class
 * has a constructor or logic, so unset reference and List properties stay null, numbers stay 0 and
 * bools stay false.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp {
    
    /// <summary>
    /// Bundles the parts of one outgoing request: positional string parameters, a raw JSON body and
    /// an extra path piece. Nothing here builds or sends the request; other code reads these
    /// values.
    /// </summary>
    public class ClientRequest
    {
        /// <summary>
        /// Null until assigned. No length or content is checked, so any number of parameters,
        /// including none, can be stored.
        /// </summary>
        public string[] Params { get; set; }

        /// <summary>
        /// Kept as unparsed text. Nothing here checks that it is valid JSON, and it is null when
        /// never set.
        /// </summary>
        public string JsonData { get; set; }
        /// <summary>
        /// This is the only property in the file with an initializer. It starts as an empty string
        /// rather than null, so code that reads it gets a string even when no suffix was given.
        /// </summary>
        public string ApiPathSuffix { get; set; } = "";
    }
    
    /// <summary>
    /// Root of the graph. Each of the three branches is null unless it is filled in, so readers
    /// must check each branch before going deeper.
    /// </summary>
    public class SSGraph
    {
        public Sa sa { get; set; }
        public SSGraphStoragePoolBundle storagePoolBundle { get; set; }
        public SSVolumeGroups volumeGroups { get; set; }
    }
    /// <summary>
    /// Holds only the sa branch of SSGraph. A payload carrying just that key can be read without
    /// the storage pool or volume group parts.
    /// </summary>
    public class SSGraphSA
    {
        public Sa sa { get; set; }
    }

    /// <summary>
    /// Settings of the array as a whole. Int fields default to 0 and bool fields to false, so a
    /// value missing from the source cannot be told apart from a real 0 or false.
    /// </summary>
    public class Sa
    {
        public SaData saData { get; set; }
        public SafeId safeId { get; set; }
        public Cache cache { get; set; }
        public AccessVolume accessVolume { get; set; }
        public FeatureParameters featureParameters { get; set; }
        /// <summary>
        /// Any int is accepted. No code here ties it to minMediaScanPeriod or maxMediaScanPeriod in
        /// FeatureParameters.
        /// </summary>
        public int mediaScanPeriod { get; set; }
        public List<string> capabilities { get; set; }
        /// <summary>
        /// Held as List&lt;object&gt;, so each entry keeps whatever untyped form the reader gave
        /// it, and callers must inspect or cast it.
        /// </summary>
        public List<object> premiumFeatures { get; set; }
        public TrayPositionList trayPositionList { get; set; }
        public List<string> hostPortType { get; set; }
        public List<HostSpecificVal> hostSpecificVals { get; set; }
        public List<Compatibility> compatibility { get; set; }
        public List<UsageHint> usageHints { get; set; }
        public int definedPartitionCount { get; set; }
        public int defaultHostPortTypeIndex { get; set; }
        public string remoteAccessID { get; set; }
        public bool remoteMirroringActive { get; set; }
        public int volXferAlertDelayPeriod { get; set; }
        /// <summary>
        /// The reserved fields are plain strings carried through without any meaning given to them
        /// here.
        /// </summary>
        public string reserved1 { get; set; }
        public string reserved2 { get; set; }
        public StagedFirmware stagedFirmware { get; set; }
        public UnreadableSectors unreadableSectors { get; set; }
        /// <summary>
        /// One entry per drive channel. Each entry holds separate statistics for controller A and
        /// controller B.
        /// </summary>
        public List<DriveChannel> driveChannels { get; set; }
        public List<object> portLocations { get; set; }
        public int ddcTag { get; set; }
        public FeatureBundle featureBundle { get; set; }
        public List<FeatureState> featureState { get; set; }
        public List<ChannelPortLocation> channelPortLocations { get; set; }
        public IscsiEntityData iscsiEntityData { get; set; }
        public List<string> hostType { get; set; }
        public int defaultHostTypeIndex { get; set; }
        public int rvmControllerHostChannel { get; set; }
        public SmartBatteryData smartBatteryData { get; set; }
        public bool invalidSystemConfig { get; set; }
        public bool securityLockKey { get; set; }
        /// <summary>
        /// A reference held as a string. It is not resolved to an object within this class.
        /// </summary>
        public string lockKeyIDRef { get; set; }
        public SyslogConfiguration syslogConfiguration { get; set; }
        public bool securityExternalKmsEnable { get; set; }
        public int newKeySequence { get; set; }
        public string securityExternalKmsKeyStatus { get; set; }
        public List<object> lockKeyNeededList { get; set; }
        public DplCoreDumpData dplCoreDumpData { get; set; }
        public string fcRVMState { get; set; }
        public bool asupEnabled { get; set; }
        public bool asupOnDemandEnabled { get; set; }
        public bool asupRemoteDiagsEnabled { get; set; }
        public IocDumpData iocDumpData { get; set; }
        public bool driveChannelPortDisabled { get; set; }
        public bool directExpansionPortInUse { get; set; }
        public bool highResolutionStatisticsEnabled { get; set; }
        public bool autoLoadBalancingEnabled { get; set; }
        public string reserved3 { get; set; }
        public EmbeddedExternalKMSInformation embeddedExternalKMSInformation { get; set; }
        public bool isLun0RestrictedForDefaultPartition { get; set; }
        public SecuritySettings securitySettings { get; set; }
        public ParityCheckOnMediaType parityCheckOnMediaType { get; set; }
        public bool hostConnectivityReportingEnabled { get; set; }
        public bool resourceProvisionedVolumesEnabled { get; set; }
        /// <summary>
        /// These names are entirely lower case, unlike most fields in this class. A binder that
        /// matches names by case would need the source keys spelled the same way.
        /// </summary>
        public bool vaaienabled { get; set; }
        public bool odxenabled { get; set; }
    }
    /// <summary>
    /// Identity and version data for the array. Each version is a separate string, and no parsing
    /// or comparison of versions happens here.
    /// </summary>
    public class SaData
    {
        public bool needsAttention { get; set; }
        public bool fixing { get; set; }
        public SaId saId { get; set; }
        public string managementClassName { get; set; }
        public string storageArrayLabel { get; set; }
        public string bootTime { get; set; }
        public string fwVersion { get; set; }
        public string appVersion { get; set; }
        public string bootVersion { get; set; }
        public string nvsramVersion { get; set; }
        public string fwPrefix { get; set; }
        public string chassisSerialNumber { get; set; }
        public string eventConfigurationDataVersion { get; set; }
        /// <summary>
        /// Raw integer attribute codes. No meaning is attached to any entry here.
        /// </summary>
        public List<int> arrayAttributes { get; set; }
        /// <summary>
        /// res4 to res6 are untyped lists and res7 is a string. All of them are carried as they
        /// come.
        /// </summary>
        public List<object> res4 { get; set; }
        public List<object> res5 { get; set; }
        public List<object> res6 { get; set; }
        public string res7 { get; set; }
        public ExtendedSAData extendedSAData { get; set; }
    }
    /// <summary>
    /// SaId and SafeId have the same single worldWideName field but are separate types, so C# will
    /// not assign one to the other.
    /// </summary>
    public class SaId
    {
        public string worldWideName { get; set; }
    }
    public class ExtendedSAData
    {
        public string reserved1 { get; set; }
        public List<CodeVersion> codeVersions { get; set; }
    }
    public class CodeVersion
    {
        public string codeModule { get; set; }
        public string versionString { get; set; }
    }

    public class SafeId
    {
        public string worldWideName { get; set; }
    }

    /// <summary>
    /// Cache settings for the array. The reserved strings are stored but not interpreted.
    /// </summary>
    public class Cache
    {
        public int cacheBlkSize { get; set; }
        public int demandFlushAmount { get; set; }
        public int demandFlushThreshold { get; set; }
        public string reserved1 { get; set; }
        public string reserved2 { get; set; }
        public bool cacheMirroringProtectionInformation { get; set; }
    }

    /// <summary>
    /// The access volume's data. Note that enabled and mapped are independent bools; nothing here
    /// keeps them consistent with listOfMappings.
    /// </summary>
    public class AccessVolume
    {
        public bool enabled { get; set; }
        public int volumeHandle { get; set; }
        /// <summary>
        /// capacity and totalSizeInBytes are strings rather than numbers. A byte count above
        /// 2,147,483,647, which is about 2 GiB, would not fit an int, so callers parse these text
        /// values themselves.
        /// </summary>
        public string capacity { get; set; }
        public string accessVolumeRef { get; set; }
        public string reserved1 { get; set; }
        public string objectType { get; set; }
        public List<object> listOfMappings { get; set; }
        public bool mapped { get; set; }
        public string currentControllerId { get; set; }
        public string preferredControllerId { get; set; }
        public string totalSizeInBytes { get; set; }
        public string wwn { get; set; }
        public string name { get; set; }
        public string id { get; set; }
    }

    /// <summary>
    /// Limits the array reports. Each field is stored as given, and no value here checks another.
    /// </summary>
    public class FeatureParameters
    {
        public int maxHotSpares { get; set; }
        /// <summary>
        /// This lists the allowed block sizes. Nothing checks that Cache.cacheBlkSize is one of
        /// them.
        /// </summary>
        public List<int> cacheBlockSizes { get; set; }
        public int maxDCEDrives { get; set; }
        public int maxReadAheadMultiplier { get; set; }
        public int minMediaScanPeriod { get; set; }
        public int maxMediaScanPeriod { get; set; }
        /// <summary>
        /// numStandardSegSizes is a separate int, not the list's Count. The two can differ, and
        /// nothing here reconciles them.
        /// </summary>
        public List<int> supportedSegSizes { get; set; }
        public int numStandardSegSizes { get; set; }
        public List<string> segTransitions { get; set; }
        public int mappableLUNCount { get; set; }
        public int maxPartitionCount { get; set; }
        public int maxMappingsPerVolume { get; set; }
        public int maxVolumes { get; set; }
        public int maxSnapshots { get; set; }
        public int maxSnapshotsPerBase { get; set; }
        public int minRepositorySize { get; set; }
        public int maxMirrors { get; set; }
        public int maxVolCopys { get; set; }
        public int maxConcurrentBackgroundCopys { get; set; }
        public int maxUtmLunValue { get; set; }
        public string reserved1 { get; set; }
        public string reserved2 { get; set; }
        /// <summary>
        /// The underscore name is kept as it stands. Renaming it would change which source key it
        /// binds to under name matching.
        /// </summary>
        public bool battery_not_in_configuration { get; set; }
        public List<string> supportedDriveTypes { get; set; }
        public int currentMaxMirrors { get; set; }
        public int maxVolumesPerGroup { get; set; }
        public int maxDriveDownloadFiles { get; set; }
        public int maxMgmtClientRecords { get; set; }
        public int maxMgmtClientRecordSize { get; set; }
        public string redundancyMode { get; set; }
        public int maxExpansionDriveTrays { get; set; }
        public List<string> supportedAuthMethods { get; set; }
        public int maxIscsiIpv6LocalAddressesPerPort { get; set; }
        public int maxIscsiIpv6RoutableAddressesPerPort { get; set; }
        public int absoluteMaxDssSegmentSize { get; set; }
        public bool smartBatteryTechnology { get; set; }
        public bool writeCachingEnabledDuringLearnCycle { get; set; }
        public int maxSSDsSupported { get; set; }
        public bool ssdInterfaceTypeMixingSupported { get; set; }
        public int maxDriveSlots { get; set; }
        public List<string> supportedProtectionTypes { get; set; }
        public List<string> supportedEventPriorities { get; set; }
        /// <summary>
        /// Held as a string while most other maxima in this class are ints. Callers parse it as
        /// text.
        /// </summary>
        public string maxFlashCacheSize { get; set; }
        public int defaultMediaScanPeriod { get; set; }
        public int maxNvmeofRoceV2Ipv6LocalAddressesPerPort { get; set; }
        public int maxNvmeofRoceV2RoutableAddressesPerPort { get; set; }
        public int maxCachePoolID { get; set; }
        public int maxExternalKeyServers { get; set; }
        public int maxAllowedNetworkTraceDurationSeconds { get; set; }
        public int maxAllowedNetworkTraceSizeMB { get; set; }
        public int maxAllowedNetworkTracePacketLengthBytes { get; set; }
        public int suggestedNetworkTracePacketLengthBytes { get; set; }
        public int networkTraceAvailabilityMinutes { get; set; }
    }

    /// <summary>
    /// A wrapper whose only content is an untyped list of tray positions.
    /// </summary>
    public class TrayPositionList
    {
        public List<object> trayPosition { get; set; }
    }

    public class HostSpecificVal
    {
        public bool waitForDownload { get; set; }
        public bool notReadySenseForQuiescenceInProgress { get; set; }
        public bool notReadySenseForQuiescenceInProgress2 { get; set; }
        public bool checkConditionForVendorUniqueUAConditions { get; set; }
        public bool reportDeferredErrors { get; set; }
        public bool ignoreForceUnitAccess { get; set; }
        public bool ignoreWriteCacheDisable { get; set; }
        public bool allowReservationOnUnownedLUNs { get; set; }
        public bool worldWideNameInStandardInquiry { get; set; }
        public bool propagateHostBusResets { get; set; }
        public bool reportSCCDeviceEnable { get; set; }
        public bool conditionalFCLogout { get; set; }
        public bool forceSCSI2 { get; set; }
        public bool reportUnconfiguredLUNs { get; set; }
        public bool ignoreSyncCache { get; set; }
        public bool ignoreUTMLunOwnership { get; set; }
        public bool reportLUNPreferredPathInStandardInquiry { get; set; }
        public bool retainLogins { get; set; }
        public string hostPortType { get; set; }
        public int maxRestrictedLUNs { get; set; }
        public string reserved1 { get; set; }
        public bool avtExclusionExtentsEnabled { get; set; }
        public bool suppressVolOffPreferredPathAlert { get; set; }
        public string hostType { get; set; }
        public bool tpgsSupported { get; set; }
        public bool volumeFormatOptions { get; set; }
        public bool restrictedLun0 { get; set; }
        public bool usePage2CQuiescenceTimeout { get; set; }
        public bool asymmetricLUAccess { get; set; }
        public bool ignoreISCSISessionIDInITN { get; set; }
        public bool enableLUCheckConditionParallelResponses { get; set; }
        public bool disableExplicitTPGS { get; set; }
        public bool unownedCheckConditionDuringFWActivation { get; set; }
        public bool allowPreferredOwnerReportingSuppression { get; set; }
        public bool enableTargetFailback { get; set; }
        public bool enableAutoLoadBalance { get; set; }
        /// <summary>
        /// quiescenceInProgressSenseKey, ASC and ASCQ are kept as separate ints. No range check
        /// limits them to byte values.
        /// </summary>
        public int quiescenceInProgressSenseKey { get; set; }
        public int quiescenceInProgressASC { get; set; }
        public int quiescenceInProgressASCQ { get; set; }
        public int persistentID { get; set; }
        public bool nvmeVUFailoverSupported { get; set; }
        public bool nvmeStandardFailoverSupported { get; set; }
        public bool hostUnmapEnabled { get; set; }
        public string hostTypeCategory { get; set; }
        public int hostTypePriority { get; set; }
        public bool hostConnectivityReportingSupported { get; set; }
        public int index { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword default serve as a property name. Its name as a member
        /// is still default.
        /// </summary>
        public bool @default { get; set; }
    }

    public class Compatibility
    {
        public string fwVersion { get; set; }
        public bool compatible { get; set; }
    }

    /// <summary>
    /// Pairs a usage hint with its segment size and read-ahead value. None of these is checked
    /// against FeatureParameters.supportedSegSizes.
    /// </summary>
    public class UsageHint
    {
        public string usageHint { get; set; }
        public int segmentSize { get; set; }
        public int readAhead { get; set; }
    }

    /// <summary>
    /// Version strings of staged firmware. They are meaningful only when stagedFwValid is true,
    /// which callers must test themselves.
    /// </summary>
    public class StagedFirmware
    {
        public bool stagedFwValid { get; set; }
        public string fwVersion { get; set; }
        public string appVersion { get; set; }
        public string bootVersion { get; set; }
        public string nvsramVersion { get; set; }
        public string timeStamp { get; set; }
        public string nvsramVersionString { get; set; }
        /// <summary>
        /// Untyped here, unlike ExtendedSAData.codeVersions, which uses the typed CodeVersion list.
        /// </summary>
        public List<object> codeVersions { get; set; }
    }

    /// <summary>
    /// Nothing here enforces count &lt;= maxLimit. Both fields default to 0.
    /// </summary>
    public class UnreadableSectors
    {
        public int count { get; set; }
        public int maxLimit { get; set; }
    }

    /// <summary>
    /// The two controllers get fixed properties rather than a list, so a channel can hold
    /// statistics for exactly A and B.
    /// </summary>
    public class DriveChannel
    {
        public int channel { get; set; }
        public string state { get; set; }
        public string reason { get; set; }
        public string degradingController { get; set; }
        public StatsController statsControllerA { get; set; }
        public StatsController statsControllerB { get; set; }
    }

    /// <summary>
    /// Timestamps are strings and are not parsed here. The counters are int, with a top value of
    /// 2,147,483,647.
    /// </summary>
    public class StatsController
    {
        public string startTimeStamp { get; set; }
        public string endTimeStamp { get; set; }
        public int totalIoCount { get; set; }
        public int totalIoErrorCount { get; set; }
        public string linkStatus { get; set; }
        public ErrorCounts errorCounts { get; set; }
    }

    /// <summary>
    /// Error tallies by cause. No code here sums them or compares them with totalIoErrorCount.
    /// </summary>
    public class ErrorCounts
    {
        public int nonChannelErrors { get; set; }
        public int timeoutErrors { get; set; }
        public int controllerDetectedErrors { get; set; }
        public int driveDetectedErrors { get; set; }
        public int linkDownErrors { get; set; }
    }

    /// <summary>
    /// Names a feature bundle and lists its features. Each feature then lists its attributes.
    /// </summary>
    public class FeatureBundle
    {
        public string name { get; set; }
        public List<BundledFeature> bundledFeatures { get; set; }
        public string bundleSubmodelId { get; set; }
    }

    public class BundledFeature
    {
        public string featureId { get; set; }
        public List<FeatureAttribute> featureAttribute { get; set; }
    }

    /// <summary>
    /// supportedValues is object because its shape is not fixed in this class. Callers must check
    /// the runtime type before using it.
    /// </summary>
    public class FeatureAttribute
    {
        public string featureAttrId { get; set; }
        public bool keyEnabled { get; set; }
        public int keyLimit { get; set; }
        public bool shippedEnabled { get; set; }
        public int shippedLimit { get; set; }
        public bool subjectToGoldKey { get; set; }
        public object supportedValues { get; set; }
        public int evaluationDuration { get; set; }
    }

    /// <summary>
    /// One feature's licensing and compliance status. limit and duration are ints that default to 0
    /// when absent.
    /// </summary>
    public class FeatureState
    {
        public string capability { get; set; }
        public bool isEnabled { get; set; }
        public bool isCompliant { get; set; }
        public bool isWithinLimits { get; set; }
        public string featureId { get; set; }
        public string featureRef { get; set; }
        public int limit { get; set; }
        public int duration { get; set; }
        public string enabledTime { get; set; }
        public int supportedFeatureBundleId { get; set; }
        public bool permanentLicenseApplied { get; set; }
    }

    /// <summary>
    /// Locates one channel port. It is tied to its parent through portParent and to hardware
    /// through physicalLocation.
    /// </summary>
    public class ChannelPortLocation
    {
        public string portRef { get; set; }
        public PortParent portParent { get; set; }
        public int portNumber { get; set; }
        public int channel { get; set; }
        public string channelType { get; set; }
        public PhysicalLocation physicalLocation { get; set; }
        public bool isTrunkActive { get; set; }
        public List<int> channelList { get; set; }
        public string id { get; set; }
    }

    /// <summary>
    /// type is a string, and only controllerRef is typed as a string. esmRef, minihubRef and hicRef
    /// are untyped objects that may be null.
    /// </summary>
    public class PortParent
    {
        public string type { get; set; }
        public string controllerRef { get; set; }
        public object esmRef { get; set; }
        public object minihubRef { get; set; }
        public object hicRef { get; set; }
    }

    /// <summary>
    /// slot and locationPosition are ints, so a missing value reads as 0 rather than as absent.
    /// </summary>
    public class PhysicalLocation
    {
        public string trayRef { get; set; }
        public int slot { get; set; }
        public LocationParent locationParent { get; set; }
        public int locationPosition { get; set; }
        public string label { get; set; }
    }

    public class LocationParent
    {
        public string refType { get; set; }
        public string controllerRef { get; set; }
        public object symbolRef { get; set; }
        public object typedReference { get; set; }
    }

    /// <summary>
    /// iSCSI discovery and iSNS settings. IPv4 and IPv6 addresses each have their own config method
    /// string.
    /// </summary>
    public class IscsiEntityData
    {
        public bool icmpPingResponseEnabled { get; set; }
        public bool unnamedDiscoverySessionsEnabled { get; set; }
        public int isnsServerTcpListenPort { get; set; }
        public string ipv4IsnsServerAddressConfigMethod { get; set; }
        public string ipv4IsnsServerAddress { get; set; }
        public string ipv6IsnsServerAddressConfigMethod { get; set; }
        public string ipv6IsnsServerAddress { get; set; }
        public string isnsRegistrationState { get; set; }
        public bool isnsServerRegistrationEnabled { get; set; }
        public bool hostPortsConfiguredDHCP { get; set; }
    }

    /// <summary>
    /// Learn cycle times are strings. Only the interval is numeric.
    /// </summary>
    public class SmartBatteryData
    {
        public string lastBatteryLearnCycle { get; set; }
        public string nextBatteryLearnCycle { get; set; }
        public int batteryLearnCycleInterval { get; set; }
    }

    /// <summary>
    /// syslogServerPortNumber is any int; nothing here limits it to the TCP/UDP range 0 to 65535.
    /// </summary>
    public class SyslogConfiguration
    {
        public bool syslogEnabled { get; set; }
        public int syslogServerPortNumber { get; set; }
        public SyslogServerIpAddress syslogServerIpAddress { get; set; }
    }

    public class SyslogServerIpAddress
    {
        public string addressType { get; set; }
        /// <summary>
        /// ipv4Address is typed object here while ipv6Address is a string. IpAddress further down
        /// types both as strings.
        /// </summary>
        public object ipv4Address { get; set; }
        public string ipv6Address { get; set; }
    }

    /// <summary>
    /// Core dump flags with a tag and a string timestamp. The same pattern is repeated in
    /// IocDumpData.
    /// </summary>
    public class DplCoreDumpData
    {
        public int dplCoreDumpTag { get; set; }
        public bool dplCoreDumpNeedsRetrieved { get; set; }
        public bool dplCoreDumpEnabled { get; set; }
        public string timeStamp { get; set; }
    }

    public class IocDumpData
    {
        public bool iocDumpEnabled { get; set; }
        public bool iocDumpNeedsRetrieved { get; set; }
        public int iocDumpTag { get; set; }
        public string timeStamp { get; set; }
    }

    /// <summary>
    /// Holds one current endpoint and an untyped endpoint list. Nothing here keeps them in step.
    /// </summary>
    public class EmbeddedExternalKMSInformation
    {
        public List<object> installedKMSCertificateFile { get; set; }
        public KmsEndpoint kmsEndpoint { get; set; }
        public List<object> kmsEndpointList { get; set; }
    }

    public class KmsEndpoint
    {
        public KmsAddress kmsAddress { get; set; }
        public int kmsPort { get; set; }
    }

    /// <summary>
    /// domainName and ipvxAddress are untyped. addrType is a string and presumably says which of
    /// them holds a value, but no code here enforces that.
    /// </summary>
    public class KmsAddress
    {
        public string addrType { get; set; }
        public object domainName { get; set; }
        public object ipvxAddress { get; set; }
    }

    public class SecuritySettings
    {
        public CertificateRevocationSettings certificateRevocationSettings { get; set; }
    }

    /// <summary>
    /// isOCSPResponderAddressSet is stored separately from ocspResponderAddress. Nothing derives
    /// one from the other.
    /// </summary>
    public class CertificateRevocationSettings
    {
        public bool certificateRevocationCheckEnabled { get; set; }
        public string ocspResponderAddress { get; set; }
        public bool isOCSPResponderAddressSet { get; set; }
    }

    /// <summary>
    /// Two independent switches, one for hard disks and one for solid-state drives.
    /// </summary>
    public class ParityCheckOnMediaType
    {
        public bool enabledOnHDD { get; set; }
        public bool enabledOnSSD { get; set; }
    }
    /// <summary>
    /// Wraps only the storagePoolBundle branch, in the same way SSGraphSA wraps sa.
    /// </summary>
    public class SSGraphStoragePoolBundleS
    {
        public SSGraphStoragePoolBundle storagePoolBundle { get; set; }
    }

    /// <summary>
    /// Both lists are null until set. An empty list and a missing list are different states to
    /// callers.
    /// </summary>
    public class SSGraphStoragePoolBundle
    {
        public List<Target> target { get; set; }
        public List<LunMapping> lunMapping { get; set; }
    }

    /// <summary>
    /// targetRef is a string reference. The node name, alias and auth methods hang off it as nested
    /// objects.
    /// </summary>
    public class Target
    {
        public string targetRef { get; set; }
        public NodeName nodeName { get; set; }
        public Alias alias { get; set; }
        public ConfiguredAuthMethods configuredAuthMethods { get; set; }
    }

    /// <summary>
    /// One field per interface kind. ioInterfaceType is a string and presumably tells which name
    /// field applies, though nothing here enforces that.
    /// </summary>
    public class NodeName
    {
        public string ioInterfaceType { get; set; }
        public string iscsiNodeName { get; set; }
        public string remoteNodeWWN { get; set; }
        public string nvmeNodeName { get; set; }
    }

    public class Alias
    {
        public string ioInterfaceType { get; set; }
        public string iscsiAlias { get; set; }
    }

    public class ConfiguredAuthMethods
    {
        public List<AuthMethodData> authMethodData { get; set; }
    }

    /// <summary>
    /// An auth method with any number of CHAP secrets. The list is null when absent.
    /// </summary>
    public class AuthMethodData
    {
        public string authMethod { get; set; }
        public List<ChapSecret> chapSecret { get; set; }
    }

    /// <summary>
    /// Carries two payload slots, pkcs5Data and pkcs5AesData. type is a string and presumably
    /// selects which one is filled, though nothing here enforces that.
    /// </summary>
    public class ChapSecret
    {
        public string type { get; set; }
        public Pkcs5Data pkcs5Data { get; set; }
        public Pkcs5AesData pkcs5AesData { get; set; }
    }

    /// <summary>
    /// An iteration count, salt and cipher text, as in a PKCS #5 password-based scheme.
    /// Pkcs5AesData has the same three fields but is a separate type.
    /// </summary>
    public class Pkcs5Data
    {
        public int iterations { get; set; }
        public string salt { get; set; }
        public string cipherText { get; set; }
    }

    public class Pkcs5AesData
    {
        public int iterations { get; set; }
        public string salt { get; set; }
        public string cipherText { get; set; }
    }

    /// <summary>
    /// A portal address with a group tag and TCP listen port. No range check is applied to the
    /// port.
    /// </summary>
    public class Portal
    {
        public int groupTag { get; set; }
        public IpAddress ipAddress { get; set; }
        public int tcpListenPort { get; set; }
    }

    /// <summary>
    /// Both address fields are strings. addressType presumably says which one is filled, though
    /// nothing here enforces that.
    /// </summary>
    public class IpAddress
    {
        public string addressType { get; set; }
        public string ipv4Address { get; set; }
        public string ipv6Address { get; set; }
    }

    /// <summary>
    /// Links a mapping to a volume by string references only.
    /// </summary>
    public class LunMapping
    {
        public string lunMappingRef { get; set; }
        public string volumeRef { get; set; }
    }



    /// <summary>
    /// Wraps the candidate list. Its property name starts with a capital letter, unlike most names
    /// in this file.
    /// </summary>
    public class SSVolumeCandidatesR
    {
        public SSVolumeCandidates VolumeCandidates { get; set; }
    }

    /// <summary>
    /// returnCode is a string kept next to the list. Nothing here tests it before the list is used.
    /// </summary>
    public class SSVolumeCandidates
    {
        public List<VolumeCandidate> volumeCandidate { get; set; }
        public string returnCode { get; set; }
    }

    /// <summary>
    /// type presumably names the kind of candidate. diskPoolVolumeCandidateData presumably carries
    /// its extra data only for disk pools, though nothing here enforces either.
    /// </summary>
    public class VolumeCandidateData
    {
        public string type { get; set; }
        public DiskPoolVolumeCandidateData diskPoolVolumeCandidateData { get; set; }
    }

    /// <summary>
    /// The reserved and unusable amounts are strings. Only the reserved drive count is numeric.
    /// </summary>
    public class DiskPoolVolumeCandidateData
    {
        public int reconstructionReservedDriveCount { get; set; }
        public string reconstructionReservedAmt { get; set; }
        public string unusableCapacity { get; set; }
    }
    
    public class ProtectionInformationCapabilities
    {
        public bool protectionInformationCapable { get; set; }
        public string protectionType { get; set; }
    }

    /// <summary>
    /// A wrapper around a list of drive reference strings.
    /// </summary>
    public class DriveRefList
    {
        public List<string> driveRef { get; set; }
    }

    /// <summary>
    /// One way to build storage from free drives. The descriptors below embed this type whole.
    /// </summary>
    public class VolumeCandidate
    {
        public string raidLevel { get; set; }
        public bool trayLossProtection { get; set; }
        /// <summary>
        /// rawSize and usableSize are strings, so capacities beyond int range survive as text.
        /// </summary>
        public string rawSize { get; set; }
        public string usableSize { get; set; }
        /// <summary>
        /// driveCount is stored separately. Nothing checks it against the number of entries in
        /// driveRefList.
        /// </summary>
        public int driveCount { get; set; }
        public string freeExtentRef { get; set; }
        public DriveRefList driveRefList { get; set; }
        public string candidateSelectionType { get; set; }
        public bool spindleSpeedMatch { get; set; }
        public int spindleSpeed { get; set; }
        public string phyDriveType { get; set; }
        public bool dssPreallocEnabled { get; set; }
        public string securityType { get; set; }
        public bool drawerLossProtection { get; set; }
        public string driveMediaType { get; set; }
        public bool protectionInformationCapable { get; set; }
        public ProtectionInformationCapabilities protectionInformationCapabilities { get; set; }
        public VolumeCandidateData volumeCandidateData { get; set; }
        public string driveBlockFormat { get; set; }
        public bool allocateReservedSpace { get; set; }
        public string securityLevel { get; set; }
    }

    /// <summary>
    /// A disk pool request built around one candidate. The warning and critical thresholds are
    /// plain ints, and nothing here requires warning below critical.
    /// </summary>
    public class DiskPoolCreationDescriptor
    {
        public VolumeCandidate candidate { get; set; }
        public string label { get; set; }
        public int poolUtilizationWarningThreshold { get; set; }
        public int poolUtilizationCriticalThreshold { get; set; }
        public string degradedReconstructPriority { get; set; }
        public string criticalReconstructPriority { get; set; }
        public string backgroundOperationPriority { get; set; }
    }

    /// <summary>
    /// The smallest descriptor: a candidate plus a label.
    /// </summary>
    public class VolumeGroupCreationDescriptor
    {
        public VolumeCandidate candidate { get; set; }
        public string label { get; set; }
    }

    /// <summary>
    /// Combines a candidate with volume settings. capacity is a string for the same range reason as
    /// the candidate sizes.
    /// </summary>
    public class VolumeCreationDescriptor
    {
        public VolumeCandidate candidate { get; set; }
        public string label { get; set; }
        public string manager { get; set; }
        public string capacity { get; set; }
        public int segmentSize { get; set; }
        public int readAhead { get; set; }
        public bool writeZeros { get; set; }
        public bool noMapping { get; set; }
        public string volumeGroupLabel { get; set; }
        public string protectionType { get; set; }
    }

    /// <summary>
    /// Cache settings for the volume named by volumeRef. readAheadMultiplier is not checked against
    /// FeatureParameters.maxReadAheadMultiplier here.
    /// </summary>
    public class VolumeCacheParamsUpdateDescriptor
    {
        public string volumeRef { get; set; }
        public bool cwob { get; set; }
        public bool mirrorEnable { get; set; }
        public bool readCacheEnable { get; set; }
        public bool writeCacheEnable { get; set; }
        public string cacheFlushModifier { get; set; }
        public int readAheadMultiplier { get; set; }
    }

    /// <summary>
    /// The volume group branch of SSGraph. The list is null when absent.
    /// </summary>
    public class SSVolumeGroups
    {
        public List<VolumeGroup> volumeGroup { get; set; }
    }

    /// <summary>
    /// A group's reference and label, plus its detail object.
    /// </summary>
    public class VolumeGroup
    {
        public string volumeGroupRef { get; set; }
        public string label { get; set; }
        public VolumeGroupData volumeGroupData { get; set; }
    }
}
