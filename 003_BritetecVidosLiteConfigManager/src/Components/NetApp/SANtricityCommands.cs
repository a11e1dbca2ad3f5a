/*
 * Relative REST paths for the SANtricity web services API. Paths containing {0} are
 * composite-format templates that take one storage system value per call, while Login and
 * StorageSystems take none. Paths under /symbol/ name individual array operations: reading
 * candidates, creating and deleting pools, groups, volumes and LUN mappings, assigning hot spares,
 * setting cache and interface parameters, and resetting the configuration.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public class SANtricityCommands
    {
        //commands
        public const string Login = "/devmgr/utils/login";
        /// <summary>
        /// None of the other paths begins with this prefix.
        /// </summary>
        public const string APIPathPrefix = "/devmgr/v2";

        public const string StorageSystems = "/storage-systems";
        public const string SSControllers = "/storage-systems/{0}/controllers";
        public const string SSDrives= "/storage-systems/{0}/drives";
        public const string SSStoragePools = "/storage-systems/{0}/storage-pools";
        public const string SSVolumes = "/storage-systems/{0}/volumes";
        /// <summary>
        /// The graph queries carry a URL-encoded filter in which %2F is a slash, so these select
        /// /sa, /storagePoolBundle/target, /storagePoolBundle/lunMapping and /volumeGroup.
        /// </summary>
        public const string SSGraphSA = "/storage-systems/{0}/graph/xpath-filter?query=%2Fsa";
        public const string SSGraphSPBT = "/storage-systems/{0}/graph/xpath-filter?query=%2FstoragePoolBundle%2Ftarget";
        public const string SSGraphSPBLM = "/storage-systems/{0}/graph/xpath-filter?query=%2FstoragePoolBundle%2FlunMapping";
        public const string SSGraphVolumeGroup = "/storage-systems/{0}/graph/xpath-filter?query=%2FvolumeGroup";
        public const string SSCConfiguration = "/storage-systems/{0}/configuration";
        public const string SSiSCSITargetSettings = "/storage-systems/{0}/iscsi/target-settings";
        public const string SSCEthernetInterfaces = "/storage-systems/{0}/configuration/ethernet-interfaces";


        public const string SyGetVolumeCandidates = "/storage-systems/{0}/symbol/getVolumeCandidates";
        public const string SyGetDiskPoolExpansionCandidates = "/storage-systems/{0}/symbol/getDiskPoolExpansionCandidates";

        public const string SySetIscsiInterfaceProperties = "/storage-systems/{0}/symbol/setIscsiInterfaceProperties";

        public const string SySetSACacheParams = "/storage-systems/{0}/symbol/setSACacheParams";
        public const string SySetAutoLoadBalancing = "/storage-systems/{0}/symbol/setAutoLoadBalancing";
        public const string SySetDiskPoolReservedDriveCount = "/storage-systems/{0}/symbol/setDiskPoolReservedDriveCount";

        public const string SySetVolumeCacheParams = "/storage-systems/{0}/symbol/setVolumeCacheParams";

        // Create
        public const string SyCreateDiskPool = "/storage-systems/{0}/symbol/createDiskPool";
        public const string SyCreateVolumeGroup = "/storage-systems/{0}/symbol/createVolumeGroup";
        public const string SyCreateVolume = "/storage-systems/{0}/symbol/createVolume";

        // Delete
        public const string SyDeleteDiskPool = "/storage-systems/{0}/symbol/deleteDiskPool";
        public const string SyDeleteVolumeGroup = "/storage-systems/{0}/symbol/deleteVolumeGroup";
        public const string SyDeleteVolumeFromGroup = "/storage-systems/{0}/symbol/deleteVolumeFromGroup";
        public const string SyDeleteLUNMapping = "/storage-systems/{0}/symbol/deleteLUNMapping";

        public const string SyResetSAConfiguration = "/storage-systems/{0}/symbol/resetSAConfiguration";
        public const string SyAssignSpecificDrivesAsHotSpares = "/storage-systems/{0}/symbol/assignSpecificDrivesAsHotSpares";
        public const string SyDeassignDrivesAsHotSpares = "/storage-systems/{0}/symbol/deassignDrivesAsHotSpares";

        public const string SyStartDiskPoolExpansion = "/storage-systems/{0}/symbol/startDiskPoolExpansion";
    }
}
