/*
 * Defines one flat table of string constants. Each constant names a single ONVIF web-service
 * operation as a path of the form onvif:/Service/Operation. The paths are grouped by service:
 * Device, DeviceIO, Events, Imaging, Media, Media2, PTZ, Analytics, Recording, AdvancedSecurity
 * and AppMgmt. The class has no behaviour, no state and no call order. It only gives every caller
 * one shared spelling for each path. Every member is a const, so its value is copied into each
 * compiled caller, and changing a string here takes effect only after those callers are rebuilt.
 */
namespace Britetec.VidosLite.ConfigManager.Onvif {
    /// <summary>
    /// Every member is const, so each one is reached through the type name, as in
    /// OnvifSOPath.Media_GetProfiles. An instance of this class would expose nothing extra.
    /// </summary>
    public class OnvifSOPath {
        // Device Service
        public const string Device_GetDeviceInformation = "onvif:/Device/GetDeviceInformation";
        public const string Device_GetServices = "onvif:/Device/GetServices";
        public const string Device_GetCapabilities = "onvif:/Device/GetCapabilities";
        public const string Device_GetNetworkInterfaces = "onvif:/Device/GetNetworkInterfaces";
        public const string Device_GetNetworkDefaultGateway = "onvif:/Device/GetNetworkDefaultGateway";
        public const string Device_GetHostname = "onvif:/Device/GetHostname";
        public const string Device_GetDNS = "onvif:/Device/GetDNS";
        public const string Device_GetNTP = "onvif:/Device/GetNTP";
        public const string Device_GetNetworkProtocols = "onvif:/Device/GetNetworkProtocols";
        public const string Device_GetZeroConfiguration = "onvif:/Device/GetZeroConfiguration";
        public const string Device_GetDiscoveryMode = "onvif:/Device/GetDiscoveryMode";
        public const string Device_GetSystemDateAndTime = "onvif:/Device/GetSystemDateAndTime";
        public const string Device_GetUsers = "onvif:/Device/GetUsers";
        public const string Device_GetScopes = "onvif:/Device/GetScopes";
        /// <summary>
        /// The operation name GetRelayOutputs also appears under DeviceIO below. The two values
        /// differ only in the service segment: "onvif:/Device/GetRelayOutputs" here and
        /// "onvif:/DeviceIO/GetRelayOutputs" there. Anything that matched on the operation name
        /// alone would treat them as the same path.
        /// </summary>
        public const string Device_GetRelayOutputs = "onvif:/Device/GetRelayOutputs";
        public const string Device_GetStorageConfigurations = "onvif:/Device/GetStorageConfigurations";

        /// <summary>
        /// The read operations of the Device service end with the blank line above. From here the
        /// entries are Set, Create and Delete operations, plus device-wide actions such as reboot,
        /// firmware upgrade and system restore.
        /// </summary>
        public const string Device_SetSystemFactoryDefault = "onvif:/Device/SetSystemFactoryDefault";
        public const string Device_SetHostnameFromDHCP = "onvif:/Device/SetHostnameFromDHCP";
        /// <summary>
        /// These two relay setters are also duplicated under DeviceIO. Only the Device or DeviceIO
        /// segment tells them apart, so the full constant must be used when choosing which one is
        /// meant.
        /// </summary>
        public const string Device_SetRelayOutputSettings = "onvif:/Device/SetRelayOutputSettings";
        public const string Device_SetRelayOutputState = "onvif:/Device/SetRelayOutputState";
        public const string Device_SetUser = "onvif:/Device/SetUser";
        public const string Device_SetStorageConfiguration = "onvif:/Device/SetStorageConfiguration";
        public const string Device_CreateUsers = "onvif:/Device/CreateUsers";
        public const string Device_CreateStorageConfiguration = "onvif:/Device/CreateStorageConfiguration";
        public const string Device_DeleteUsers = "onvif:/Device/DeleteUsers";
        public const string Device_DeleteStorageConfiguration = "onvif:/Device/DeleteStorageConfiguration";
        /// <summary>
        /// Under the ONVIF standard, SystemReboot, StartFirmwareUpgrade and StartSystemRestore act
        /// on the whole device rather than on one setting. SetSystemFactoryDefault above also
        /// belongs with them.
        /// </summary>
        public const string Device_SystemReboot = "onvif:/Device/SystemReboot";
        public const string Device_StartFirmwareUpgrade = "onvif:/Device/StartFirmwareUpgrade";
        public const string Device_StartSystemRestore = "onvif:/Device/StartSystemRestore";

        // DeviceIO Service
        public const string DeviceIO_GetRelayOutputs = "onvif:/DeviceIO/GetRelayOutputs";
        public const string DeviceIO_GetRelayOutputOptions = "onvif:/DeviceIO/GetRelayOutputOptions";
        public const string DeviceIO_GetDigitalInputs = "onvif:/DeviceIO/GetDigitalInputs";

        public const string DeviceIO_SetRelayOutputSettings = "onvif:/DeviceIO/SetRelayOutputSettings";
        public const string DeviceIO_SetRelayOutputState = "onvif:/DeviceIO/SetRelayOutputState";

        // Event Service
        public const string Events_GetEventProperties = "onvif:/Events/GetEventProperties";
        public const string Events_CreatePullPointSubscription = "onvif:/Events/CreatePullPointSubscription";
        public const string Events_PullMessages = "onvif:/Events/PullMessages";
        public const string Events_Unsubscribe = "onvif:/Events/Unsubscribe";
        /// <summary>
        /// The event broker entries form one group of add, delete and list paths under the Events
        /// segment.
        /// </summary>
        public const string Events_AddEventBroker = "onvif:/Events/AddEventBroker";
        public const string Events_DeleteEventBroker = "onvif:/Events/DeleteEventBroker";
        public const string Events_GetEventBrokers = "onvif:/Events/GetEventBrokers";

        // Imaging Service
        public const string Imaging_GetImagingSettings = "onvif:/Imaging/GetImagingSettings";
        public const string Imaging_GetOptions = "onvif:/Imaging/GetOptions";
        public const string Imaging_SetImagingSettings = "onvif:/Imaging/SetImagingSettings";

        // Media Service
        public const string Media_GetProfiles = "onvif:/Media/GetProfiles";
        public const string Media_GetVideoSources = "onvif:/Media/GetVideoSources";
        public const string Media_GetVideoSourceConfigurations = "onvif:/Media/GetVideoSourceConfigurations";
        public const string Media_GetCompatibleVideoSourceConfigurations = "onvif:/Media/GetCompatibleVideoSourceConfigurations";
        /// <summary>
        /// The singular and plural forms are separate constants whose values differ only by the
        /// trailing s. "GetVideoEncoderConfiguration" and "GetVideoEncoderConfigurations" are
        /// therefore distinct paths, and the same holds wherever both forms appear.
        /// </summary>
        public const string Media_GetVideoEncoderConfiguration = "onvif:/Media/GetVideoEncoderConfiguration";
        public const string Media_GetVideoEncoderConfigurations = "onvif:/Media/GetVideoEncoderConfigurations";
        public const string Media_GetVideoEncoderConfigurationOptions = "onvif:/Media/GetVideoEncoderConfigurationOptions";
        public const string Media_GetVideoSourceConfigurationOptions = "onvif:/Media/GetVideoSourceConfigurationOptions";
        public const string Media_GetCompatibleVideoEncoderConfigurations = "onvif:/Media/GetCompatibleVideoEncoderConfigurations";
        public const string Media_GetVideoSourceModes = "onvif:/Media/GetVideoSourceModes";
        public const string Media_GetSnapshotUri = "onvif:/Media/GetSnapshotUri";
        public const string Media_GetStreamUri = "onvif:/Media/GetStreamUri";
        public const string Media_GetAudioSources = "onvif:/Media/GetAudioSources";
        public const string Media_GetAudioSourceConfigurations = "onvif:/Media/GetAudioSourceConfigurations";
        public const string Media_GetAudioEncoderConfiguration = "onvif:/Media/GetAudioEncoderConfiguration";
        public const string Media_GetAudioEncoderConfigurationOptions = "onvif:/Media/GetAudioEncoderConfigurationOptions";
        public const string Media_GetCompatibleAudioSourceConfigurations = "onvif:/Media/GetCompatibleAudioSourceConfigurations";
        public const string Media_GetCompatibleAudioEncoderConfigurations = "onvif:/Media/GetCompatibleAudioEncoderConfigurations";
        public const string Media_GetVideoAnalyticsConfiguration = "onvif:/Media/GetVideoAnalyticsConfiguration";
        public const string Media_GetCompatibleVideoAnalyticsConfigurations = "onvif:/Media/GetCompatibleVideoAnalyticsConfigurations";
        public const string Media_GetMetadataConfigurations = "onvif:/Media/GetMetadataConfigurations";

        /// <summary>
        /// Each Add entry names its configuration kind in its own operation name. Media2 below
        /// replaces these with one generic AddConfiguration path.
        /// </summary>
        public const string Media_AddVideoSourceConfiguration = "onvif:/Media/AddVideoSourceConfiguration";
        public const string Media_AddVideoEncoderConfiguration = "onvif:/Media/AddVideoEncoderConfiguration";
        public const string Media_AddVideoAnalyticsConfiguration = "onvif:/Media/AddVideoAnalyticsConfiguration";
        public const string Media_AddAudioSourceConfiguration = "onvif:/Media/AddAudioSourceConfiguration";
        public const string Media_AddAudioEncoderConfiguration = "onvif:/Media/AddAudioEncoderConfiguration";
        public const string Media_AddPTZConfiguration = "onvif:/Media/AddPTZConfiguration";
        public const string Media_AddMetadataConfiguration = "onvif:/Media/AddMetadataConfiguration";

        /// <summary>
        /// Set paths for the Media service. Some of these operation names also appear under Media2,
        /// where only the segment differs.
        /// </summary>
        public const string Media_SetVideoSourceConfiguration = "onvif:/Media/SetVideoSourceConfiguration";
        public const string Media_SetVideoEncoderConfiguration = "onvif:/Media/SetVideoEncoderConfiguration";
        public const string Media_SetAudioEncoderConfiguration = "onvif:/Media/SetAudioEncoderConfiguration";
        public const string Media_SetVideoSourceMode = "onvif:/Media/SetVideoSourceMode";
        public const string Media_SetMetadataConfiguration = "onvif:/Media/SetMetadataConfiguration";

        /// <summary>
        /// This group mixes Remove operations with CreateProfile and DeleteProfile. The blank lines
        /// group entries loosely, so the blank lines alone do not tell a read path from a write
        /// path; the operation name does.
        /// </summary>
        public const string Media_RemoveVideoSourceConfiguration = "onvif:/Media/RemoveVideoSourceConfiguration";
        public const string Media_RemoveVideoEncoderConfiguration = "onvif:/Media/RemoveVideoEncoderConfiguration";
        public const string Media_RemoveAudioSourceConfiguration = "onvif:/Media/RemoveAudioSourceConfiguration";
        public const string Media_RemoveAudioEncoderConfiguration = "onvif:/Media/RemoveAudioEncoderConfiguration";
        public const string Media_CreateProfile = "onvif:/Media/CreateProfile";
        public const string Media_DeleteProfile = "onvif:/Media/DeleteProfile";
        public const string Media_RemoveMetadataConfiguration = "onvif:/Media/RemoveMetadataConfiguration";

        /// <summary>
        /// The OSD operations exist under both Media and Media2 with the same five operation names.
        /// The values differ only in the Media or Media2 segment.
        /// </summary>
        public const string Media_GetOSDs = "onvif:/Media/GetOSDs";
        public const string Media_GetOSDOptions = "onvif:/Media/GetOSDOptions";
        public const string Media_CreateOSD = "onvif:/Media/CreateOSD";
        public const string Media_DeleteOSD = "onvif:/Media/DeleteOSD";
        public const string Media_SetOSD = "onvif:/Media/SetOSD";

        // Media2 Service
        public const string Media2_GetProfiles = "onvif:/Media2/GetProfiles";
        public const string Media2_GetVideoSourceConfigurations = "onvif:/Media2/GetVideoSourceConfigurations";
        public const string Media2_GetVideoSourceConfigurationOptions = "onvif:/Media2/GetVideoSourceConfigurationOptions";
        public const string Media2_GetVideoEncoderConfigurations = "onvif:/Media2/GetVideoEncoderConfigurations";
        public const string Media2_GetVideoEncoderConfigurationOptions = "onvif:/Media2/GetVideoEncoderConfigurationOptions";
        public const string Media2_GetVideoSourceModes = "onvif:/Media2/GetVideoSourceModes";
        public const string Media2_GetSnapshotUri = "onvif:/Media2/GetSnapshotUri";
        public const string Media2_GetStreamUri = "onvif:/Media2/GetStreamUri";
        public const string Media2_GetAudioEncoderConfigurations = "onvif:/Media2/GetAudioEncoderConfigurations";
        public const string Media2_GetAudioEncoderConfigurationOptions = "onvif:/Media2/GetAudioEncoderConfigurationOptions";
        public const string Media2_GetAudioOutputConfigurations = "onvif:/Media2/GetAudioOutputConfigurations";
        public const string Media2_GetAudioOutputConfigurationOptions = "onvif:/Media2/GetAudioOutputConfigurationOptions";
        public const string Media2_GetAudioSourceConfigurations = "onvif:/Media2/GetAudioSourceConfigurations";
        public const string Media2_GetAudioSourceConfigurationOptions = "onvif:/Media2/GetAudioSourceConfigurationOptions";
        public const string Media2_GetAnalyticsConfigurations = "onvif:/Media2/GetAnalyticsConfigurations";
        public const string Media2_GetMetadataConfigurations = "onvif:/Media2/GetMetadataConfigurations";
        public const string Media2_SetVideoSourceConfiguration = "onvif:/Media2/SetVideoSourceConfiguration";
        public const string Media2_SetVideoEncoderConfiguration = "onvif:/Media2/SetVideoEncoderConfiguration";
        public const string Media2_SetVideoSourceMode = "onvif:/Media2/SetVideoSourceMode";
        public const string Media2_SetAudioSourceConfiguration = "onvif:/Media2/SetAudioSourceConfiguration";
        public const string Media2_SetAudioEncoderConfiguration = "onvif:/Media2/SetAudioEncoderConfiguration";
        public const string Media2_SetAudioOutputConfiguration = "onvif:/Media2/SetAudioOutputConfiguration";
        public const string Media2_SetMetadataConfiguration = "onvif:/Media2/SetMetadataConfiguration";
        /// <summary>
        /// Media2 lists a single AddConfiguration path and a single RemoveConfiguration path below,
        /// where Media lists one Add or Remove path per configuration kind. Code that maps a Media
        /// path to its Media2 counterpart cannot just swap the segment for these entries.
        /// </summary>
        public const string Media2_AddConfiguration = "onvif:/Media2/AddConfiguration";
        public const string Media2_CreateProfile = "onvif:/Media2/CreateProfile";
        public const string Media2_DeleteProfile = "onvif:/Media2/DeleteProfile";
        public const string Media2_RemoveConfiguration = "onvif:/Media2/RemoveConfiguration";

        /// <summary>
        /// Media2 OSD paths mirror the Media OSD group above with the Media2 segment.
        /// </summary>
        public const string Media2_GetOSDs = "onvif:/Media2/GetOSDs";
        public const string Media2_GetOSDOptions = "onvif:/Media2/GetOSDOptions";
        public const string Media2_CreateOSD = "onvif:/Media2/CreateOSD";
        public const string Media2_DeleteOSD = "onvif:/Media2/DeleteOSD";
        public const string Media2_SetOSD = "onvif:/Media2/SetOSD";

        // PTZ Service
        public const string PTZ_GetConfigurations = "onvif:/PTZ/GetConfigurations";
        public const string PTZ_GetConfigurationOptions = "onvif:/PTZ/GetConfigurationOptions";
        public const string PTZ_GetNode = "onvif:/PTZ/GetNode";
        public const string PTZ_ContinuousMove = "onvif:/PTZ/ContinuousMove";
        public const string PTZ_GetPresets = "onvif:/PTZ/GetPresets";
        public const string PTZ_SetPreset = "onvif:/PTZ/SetPreset";
        public const string PTZ_GotoPreset = "onvif:/PTZ/GotoPreset";
        public const string PTZ_RemovePreset = "onvif:/PTZ/RemovePreset";

        // Analytics Service
        public const string Analytics_GetAnalyticsModules = "onvif:/Analytics/GetAnalyticsModules";
        public const string Analytics_GetAnalyticsModuleOptions = "onvif:/Analytics/GetAnalyticsModuleOptions";
        public const string Analytics_GetServiceCapabilities = "onvif:/Analytics/GetServiceCapabilities";
        public const string Analytics_GetSupportedAnalyticsModules = "onvif:/Analytics/GetSupportedAnalyticsModules";
        public const string Analytics_GetRules = "onvif:/Analytics/GetRules";
        public const string Analytics_GetSupportedRules = "onvif:/Analytics/GetSupportedRules";
        public const string Analytics_GetRuleOptions = "onvif:/Analytics/GetRuleOptions";

        /// <summary>
        /// Analytics write operations: the rule paths use Modify, Create and Delete, and the
        /// analytics module paths use Modify.
        /// </summary>
        public const string Analytics_ModifyRules = "onvif:/Analytics/ModifyRules";
        public const string Analytics_CreateRules = "onvif:/Analytics/CreateRules";
        public const string Analytics_DeleteRules = "onvif:/Analytics/DeleteRules";
        public const string Analytics_ModifyAnalyticsModules = "onvif:/Analytics/ModifyAnalyticsModules";

        // Recording Service
        public const string Recording_GetServiceCapabilities = "onvif:/Recording/GetServiceCapabilities";
        public const string Recording_GetRecordings = "onvif:/Recording/GetRecordings";
        public const string Recording_GetRecordingConfiguration = "onvif:/Recording/GetRecordingConfiguration";
        public const string Recording_GetRecordingJobConfiguration = "onvif:/Recording/GetRecordingJobConfiguration";
        public const string Recording_GetRecordingJobs = "onvif:/Recording/GetRecordingJobs";
        public const string Recording_GetRecordingOptions = "onvif:/Recording/GetRecordingOptions";
        public const string Recording_GetTrackConfiguration = "onvif:/Recording/GetTrackConfiguration";
        /// <summary>
        /// The two state queries, for a recording job and for an export of recorded data, are read
        /// paths like the Get entries above them.
        /// </summary>
        public const string Recording_GetRecordingJobState = "onvif:/Recording/GetRecordingJobState";
        public const string Recording_GetExportRecordedDataState = "onvif:/Recording/GetExportRecordedDataState";

        /// <summary>
        /// Recording write operations. Each object type (recording, recording job and track) has
        /// its own Set, Create and Delete path.
        /// </summary>
        public const string Recording_SetRecordingConfiguration = "onvif:/Recording/SetRecordingConfiguration";
        public const string Recording_SetRecordingJobConfiguration = "onvif:/Recording/SetRecordingJobConfiguration";
        public const string Recording_SetTrackConfiguration = "onvif:/Recording/SetTrackConfiguration";
        public const string Recording_CreateRecording = "onvif:/Recording/CreateRecording";
        public const string Recording_CreateRecordingJob = "onvif:/Recording/CreateRecordingJob";
        public const string Recording_CreateTrack = "onvif:/Recording/CreateTrack";
        public const string Recording_DeleteRecording = "onvif:/Recording/DeleteRecording";
        public const string Recording_DeleteRecordingJob = "onvif:/Recording/DeleteRecordingJob";
        public const string Recording_DeleteTrack = "onvif:/Recording/DeleteTrack";

        // AdvancedSecurity Service
        public const string AdvancedSecurity_GetAssignedServerCertificates = "onvif:/AdvancedSecurity/GetAssignedServerCertificates";
        public const string AdvancedSecurity_GetAllCertificates = "onvif:/AdvancedSecurity/GetAllCertificates";
        public const string AdvancedSecurity_GetAllKeys = "onvif:/AdvancedSecurity/GetAllKeys";
        public const string AdvancedSecurity_GetKeyStatus = "onvif:/AdvancedSecurity/GetKeyStatus";
        public const string AdvancedSecurity_GetCertificationPath = "onvif:/AdvancedSecurity/GetCertificationPath";

        public const string AdvancedSecurity_AddServerCertificateAssignment = "onvif:/AdvancedSecurity/AddServerCertificateAssignment";
        public const string AdvancedSecurity_CreateCertificationPath = "onvif:/AdvancedSecurity/CreateCertificationPath";
        public const string AdvancedSecurity_CreateRSAKeyPair = "onvif:/AdvancedSecurity/CreateRSAKeyPair";
        /// <summary>
        /// The constant name spells Ecc, but the value spells ECCKeyPair. Matching or building
        /// paths from constant names by text would therefore give a different string than the value
        /// holds, so callers should use the value itself.
        /// </summary>
        public const string AdvancedSecurity_CreateEccKeyPair = "onvif:/AdvancedSecurity/CreateECCKeyPair";
        public const string AdvancedSecurity_CreatePKCS10CSR = "onvif:/AdvancedSecurity/CreatePKCS10CSR";
        public const string AdvancedSecurity_CreateSelfSignedCertificate = "onvif:/AdvancedSecurity/CreateSelfSignedCertificate";
        public const string AdvancedSecurity_RemoveServerCertificateAssignment = "onvif:/AdvancedSecurity/RemoveServerCertificateAssignment";
        public const string AdvancedSecurity_ReplaceServerCertificateAssignment = "onvif:/AdvancedSecurity/ReplaceServerCertificateAssignment";
        /// <summary>
        /// Upload paths for a certificate, for a passphrase and for a certificate bundled with its
        /// private key in PKCS#12 form. Each is a separate operation.
        /// </summary>
        public const string AdvancedSecurity_UploadCertificate = "onvif:/AdvancedSecurity/UploadCertificate";
        public const string AdvancedSecurity_UploadPassphrase = "onvif:/AdvancedSecurity/UploadPassphrase";
        public const string AdvancedSecurity_UploadCertificateWithPrivateKeyInPKCS12 = "onvif:/AdvancedSecurity/UploadCertificateWithPrivateKeyInPKCS12";
        /// <summary>
        /// Delete paths in this group cover certificates, keys, passphrases and certification
        /// paths.
        /// </summary>
        public const string AdvancedSecurity_DeleteCertificate = "onvif:/AdvancedSecurity/DeleteCertificate";
        public const string AdvancedSecurity_DeleteKey = "onvif:/AdvancedSecurity/DeleteKey";
        public const string AdvancedSecurity_DeletePassphrase = "onvif:/AdvancedSecurity/DeletePassphrase";
        public const string AdvancedSecurity_DeleteCertificationPath = "onvif:/AdvancedSecurity/DeleteCertificationPath";

        // AppMgmt Service
        public const string AppMgmt_Activate = "onvif:/AppMgmt/Activate";
        public const string AppMgmt_Deactivate = "onvif:/AppMgmt/Deactivate";
        public const string AppMgmt_GetAppsInfo = "onvif:/AppMgmt/GetAppsInfo";
        public const string AppMgmt_GetDeviceId = "onvif:/AppMgmt/GetDeviceId";
        public const string AppMgmt_GetServiceCapabilities = "onvif:/AppMgmt/GetServiceCapabilities";
        public const string AppMgmt_GetInstalledApps = "onvif:/AppMgmt/GetInstalledApps";
        public const string AppMgmt_InstallLicense = "onvif:/AppMgmt/InstallLicense";
        /// <summary>
        /// Last entry of the table. A new service group would follow the same
        /// onvif:/Service/Operation pattern after this line.
        /// </summary>
        public const string AppMgmt_Uninstall = "onvif:/AppMgmt/Uninstall";        
    }
}
