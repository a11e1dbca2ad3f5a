/*
 * Summarizes an E-Series array from SANtricity REST objects and estimates what a proposed setup
 * would yield. Init must run first. It counts available and hot-spare drives per drive capacity
 * into avDriveCapacityMap and hotSpareCapacityMap, sums used and free capacity, and derives one
 * RAID state for all pools. It also picks the current and alternate controller slots and decides
 * multipathing. SimulateSetup then reads those maps through SimulateSpareDiskAssignment, splits
 * each capacity's drives into groups with ComputeVolumeGroups, sizes each group with
 * ComputeVolumeGroupCapacity and counts LUNs with GetVolumeCount.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Components.NetApp.SANtricity;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public class ESeriesIscsiStorageSystemSA : IESeriesIscsiStorageSystem
    {
        /// <summary>
        /// Byte multiples are typed UInt64, so multiplying a uint MB count by MB promotes the
        /// product to 64 bits instead of overflowing 32.
        /// </summary>
        private const UInt64 KB = 1024;
        private const UInt64 MB = 1024 * KB;
        private const UInt64 GB = 1024 * MB;
        private const UInt64 TB = 1024 * GB;
        private const UInt64 PB = 1024 * TB;

        public string Name { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public string FwVersion { get; set; } = "";
        public string NvsramVersion { get; set; } = "";

        public List<string> SerialNrs { get; set; } = new List<string>();
        /// <summary>
        /// Init sets these three. FreeCapacityMB sums the volume candidates of at least 20,480 MB,
        /// UsedCapacityMB sums existing volume capacities and NrLuns counts existing volumes;
        /// SimulateSetup starts its estimate from them.
        /// </summary>
        public uint FreeCapacityMB { get; set; }
        public uint UsedCapacityMB { get; set; }
        public uint NrLuns { get; set; }

        //Map with key=diskCapacityMB and value=nrDrives
        public Dictionary<uint, uint> NrAvailableDrives { get; set; } = new Dictionary<uint, uint>();
        /// <summary>
        /// Init rebuilds NrAvailableDrives and NrHotSpares as copies of avDriveCapacityMap and
        /// hotSpareCapacityMap; SimulateSetup reads the field maps, not these properties.
        /// </summary>
        public Dictionary<uint, uint> NrHotSpares { get; set; } = new Dictionary<uint, uint>();
        /// <summary>
        /// Set by Init to the available plus hot-spare drives of the largest capacity found on any
        /// drive; it is 0 when every largest drive is in use.
        /// </summary>
        public uint MaxHotSpares { get; set; }

        public bool IsConfigurable { get; set; }
        public bool IsDualControllerSystem { get; set; }

        // VidosLite-8668
        public bool SupportsMultipathing { get; set; }
        /// <summary>
        /// Init resets both slots to 1; AlternateControllerSlot changes only when a second active
        /// controller is found.
        /// </summary>
        public int CurrentControllerSlot { get; set; }
        public int AlternateControllerSlot { get; set; }

        /// <summary>
        /// RaidAll remains only when Init sees no storage pools; otherwise it becomes the pools'
        /// common state or Unsupported.
        /// </summary>
        public RaidState RaidState { get; set; } = RaidState.RaidAll;

        /// <summary>
        /// Filled by Init with available-drive counts keyed by capacity in MB; SimulateSetup reads
        /// it directly, so it is empty until Init has run.
        /// </summary>
        public Dictionary<uint, uint> avDriveCapacityMap = new Dictionary<uint, uint>();
        /// <summary>
        /// Same keying for hot-spare drives; a drive flagged both available and hot spare is
        /// counted only in avDriveCapacityMap.
        /// </summary>
        public Dictionary<uint, uint> hotSpareCapacityMap = new Dictionary<uint, uint>();/// key: diskCapacityMB, value:nrDrives

        //Simulate setup with new parameters
        public bool SimulateSetup(SetupSettings settings, out ISimulatedStorage result)
        {
            // The out value is created before any check, so callers get a non-null result even
            // when false is returned.
            result = new SimulatedStorageSA();
            // Only 5, 6 and 7 are accepted; 7 selects the disk pool formula in
            // ComputeVolumeGroupCapacity.
            if  (settings.RaidLevel != 5 && settings.RaidLevel != 6 && settings.RaidLevel != 7)
                return false; // invalid raid level

            // The clamp writes back into the caller's settings object.
            if (settings.VolumeSizeMB > SANtricityConst.MaxVolumeSizeMB)
                settings.VolumeSizeMB = SANtricityConst.MaxVolumeSizeMB;

            result.ResultingCapacityMB = UsedCapacityMB + FreeCapacityMB;
            // Half of the free bytes is counted and the result doubled. For example, 204,800 MB
            // free with 30 GB volumes halves to 100 GB, which fits three volumes of 30 GB with 10
            // GB left under the 20 GB floor, so 6 LUNs are added.
            result.ResultingNrLuns = NrLuns + 2 * GetVolumeCount(FreeCapacityMB * MB / 2, settings.VolumeSizeMB);

            Dictionary<uint, uint> diskmap = new Dictionary<uint, uint>();

            // diskmap receives per-capacity drive counts minus the extra requested spares; false
            // means the largest capacity has too few drives. With no available drives it stays
            // empty and only the baseline above is returned.
            if (!SimulateSpareDiskAssignment(settings, diskmap))
                return false;

            foreach (KeyValuePair<uint, uint > vg in diskmap)
            {
                List<uint> volumeGroups = new List<uint>();
                // Each element added to volumeGroups is the drive count of one group.
                ComputeVolumeGroups(vg.Value, settings.RaidLevel, volumeGroups);

                foreach (uint capacityMB in volumeGroups)
                {
                    // The group's drive count is passed as driveCount and vg.Key, the per-drive
                    // capacity, as capacityMB, matching the callee's parameter order.
                    ulong vgCapacityMB = ComputeVolumeGroupCapacity(settings.RaidLevel, capacityMB, vg.Key);
                    result.ResultingCapacityMB += (uint)vgCapacityMB;
                    // Each group's LUNs are counted with the same halve-and-double scheme as the
                    // free space.
                    result.ResultingNrLuns += 2 * GetVolumeCount( (ulong)vgCapacityMB * MB / 2, settings.VolumeSizeMB);
                }
            }
            
            return true;
        }

        private bool SimulateSpareDiskAssignment(SetupSettings settings, Dictionary<uint, uint> diskmap)
        {
            // No available drives means nothing can become a spare, and diskmap stays empty.
            if(avDriveCapacityMap.Count == 0)
                return true;

            uint nrAvailHotSpares = 0;
            uint avDriveMaxCapacity = 0;
            
            // Copies each capacity's available count into diskmap while tracking the largest
            // capacity, and sums existing hot spares only for capacities that also have available
            // drives.
            foreach( KeyValuePair<uint, uint> driveCapMap in avDriveCapacityMap)
            {
                uint capacityMB = driveCapMap.Key;

                if (avDriveMaxCapacity < capacityMB)
                    avDriveMaxCapacity = capacityMB;

                uint driveCount = driveCapMap.Value;
                if(hotSpareCapacityMap.TryGetValue(capacityMB, out uint hsCount))
                {
                    nrAvailHotSpares += hsCount;
                }
                if (!diskmap.ContainsKey(capacityMB))
                    diskmap.Add(capacityMB, driveCount);
                else
                    diskmap[capacityMB] = driveCount;
            }

            //Compute the number of hot spares to convert form drives to volume groups
            int nrAssignedHotSpares = (int)settings.HotSpareCount - (int)nrAvailHotSpares;

            // A positive difference means more spares are requested than exist. For example, 3
            // requested with 1 existing takes 2 drives from the largest capacity, so 10 becomes 8.
            if (nrAssignedHotSpares == 0)
                return true;

            // Spares are drawn only from the largest capacity; that key is always in diskmap
            // because it came from the same map.
            if( (nrAssignedHotSpares > 0) && ((uint)nrAssignedHotSpares > diskmap[avDriveMaxCapacity]))
                return false; //  not enough drives were available
            
            if(diskmap.TryGetValue(avDriveMaxCapacity, out uint nrDrivesAtMaxCapacity))
                diskmap[avDriveMaxCapacity] = nrDrivesAtMaxCapacity - (uint)nrAssignedHotSpares;
            
            return true;
        }

        /// <summary>
        /// Call once on a fresh instance, because the drive maps, SerialNrs, UsedCapacityMB and
        /// FreeCapacityMB are added to, not reset. Identity fields are set whenever storageSystem
        /// is given, even if the other inputs are missing.
        /// </summary>
        public void Init(string managementAddress, StorageSystem storageSystem, SSControllers controllers, SSDrives drives, SSVolumes volumes, SSStoragePools storagePools, SSVolumeCandidates volumeCandidates, SSGraph graph)
        {
            if (storageSystem != null)
            {
                Name = storageSystem.name;
                SerialNumber = storageSystem.chassisSerialNumber;
                SerialNrs.Add(storageSystem.chassisSerialNumber);
                FwVersion = storageSystem.fwVersion;
                NvsramVersion = storageSystem.nvsramVersion;
            }

            // Without any of these inputs the capacity, RAID and controller fields keep their
            // defaults; volumeCandidates alone may be null.
            if (controllers == null || drives == null || volumes == null || storagePools == null || graph == null)
                return;

            uint maxDriveCapacity = 0, nrTotalDrives = 0;

            foreach (SSDrive drive in drives.Drives)
            {
                // The converted byte count is truncated to whole MB, and that value becomes the
                // map key.
                uint capacityMB = (uint)(GuardedConvert.ToUInt64(drive.usableCapacity) / MB);

                // The maximum covers every drive, including ones that are neither available nor
                // hot spare.
                if (maxDriveCapacity < capacityMB)
                    maxDriveCapacity = capacityMB;

                // Drives that are neither available nor hot spare are left out of both maps and of
                // nrTotalDrives.
                if (drive.available)
                {
                    if (!avDriveCapacityMap.TryGetValue(capacityMB, out uint v))
                        avDriveCapacityMap.Add(capacityMB, 1);
                    else
                        avDriveCapacityMap[capacityMB] = v + 1;
                    ++nrTotalDrives;
                }
                else if (drive.hotSpare)
                {
                    if (!hotSpareCapacityMap.TryGetValue(capacityMB, out uint v))
                        hotSpareCapacityMap.Add(capacityMB, 1);
                    else hotSpareCapacityMap[capacityMB] = v + 1;
                    ++nrTotalDrives;
                }
            }

            //Get maximum available drives count
            avDriveCapacityMap.TryGetValue(maxDriveCapacity, out uint nrAvailableDrives);
            // If no available or hot-spare drive has the largest capacity, both lookups yield 0.
            hotSpareCapacityMap.TryGetValue(maxDriveCapacity, out uint nrHotSpareDrives);

            MaxHotSpares = nrAvailableDrives + nrHotSpareDrives;

            //consolidate list of available drives
            NrAvailableDrives.Clear();
            foreach (KeyValuePair<uint, uint> map in avDriveCapacityMap)
                NrAvailableDrives.Add(map.Key, map.Value);

            NrHotSpares.Clear();
            //consolidate list of hot spare drives
            foreach (KeyValuePair<uint, uint> map in hotSpareCapacityMap)
                NrHotSpares.Add(map.Key, map.Value);

            //number of volumes
            NrLuns = (uint)volumes.Volumes.Count;

            //total capacity of all volumes
            foreach (SSVolume volume in volumes.Volumes)
                UsedCapacityMB += (uint)(GuardedConvert.ToUInt64(volume.capacity) / MB);

            //find available capacity
            bool bFoundCandidate = false;
            // Candidates under 20,480 MB are ignored; any larger one adds to FreeCapacityMB and
            // marks free space as found.
            if (volumeCandidates != null && volumeCandidates.volumeCandidate != null)
                foreach (VolumeCandidate candidate in volumeCandidates.volumeCandidate)
                {
                    uint capacityMB = (uint)(GuardedConvert.ToUInt64(candidate.rawSize) / MB);
                    if (capacityMB < 20 * 1024)
                        continue;

                    bFoundCandidate = true;
                    FreeCapacityMB += capacityMB;
                }

            RaidState = RaidState.RaidAll;
            //Raid level
            foreach (SSStoragePool pool in storagePools.StoragePools)
            {
                bool bValidState = false;
                // A pool counts as valid when its RAID state's integer value is 5, 6 or 7.
                for (int iState = 5; iState != 8; ++iState)
                {
                    if (iState == (int)NetAppTools.GetRaidState(pool.raidLevel))
                    {
                        bValidState = true;
                        break;
                    }
                }
                // The first pool sets the state, or Unsupported if it is invalid; any later pool
                // with a different state forces Unsupported, so mixed RAID levels make the array
                // non-configurable.
                if (RaidState == RaidState.RaidAll)
                    RaidState = bValidState ? NetAppTools.GetRaidState(pool.raidLevel) : RaidState.Unsupported;
                else if (RaidState != NetAppTools.GetRaidState(pool.raidLevel))
                    RaidState = RaidState.Unsupported;
            }

            // The array is configurable when at least four available or hot-spare drives exist, a
            // candidate of at least 20,480 MB was found, or one available drive has the largest
            // capacity.
            if (RaidState != RaidState.Unsupported)
                IsConfigurable = (nrTotalDrives >= SANtricityConst.MinVolumeGroupDiskCount) || bFoundCandidate || nrAvailableDrives >= 1; // are there enough drives to setup volumes ?
            else
                IsConfigurable = false; // cannot configure if there are unsupported raid configurations

            IsDualControllerSystem = false; // assume single controller
            CurrentControllerSlot = AlternateControllerSlot = 1;

            // This stays empty if no Ethernet address matches managementAddress. The second loop
            // then takes the first active controller whose reference differs from empty as the
            // alternate, while CurrentControllerSlot stays 1.
            string currentControllerRef = "";
            //Status of both controllers
            foreach (SSController controller in controllers.Controllers)
            {
                if (controller == null || !controller.active)
                    continue;

                foreach (NetInterface net in controller.netInterfaces)
                {
                    if (net.interfaceType != "ethernet")
                        continue;
                    // When several interfaces match, the last match wins.
                    if (net.ethernet.ipv4Address == managementAddress)
                    {
                        CurrentControllerSlot = controller.physicalLocation.slot;
                        currentControllerRef = controller.controllerRef;
                    }
                }

            }

            foreach (SSController controller in controllers.Controllers)
            {
                if (controller == null || !controller.active)
                    continue;
                // The first active controller other than the matched one becomes the alternate and
                // marks the system as dual-controller.
                if (currentControllerRef != controller.controllerRef)
                {
                    AlternateControllerSlot = controller.physicalLocation.slot;
                    IsDualControllerSystem = true;
                    break;
                }
            }

            SupportsMultipathing = false;
            if(graph.sa != null && graph.sa.hostSpecificVals != null)
            {
                // The range check is evaluated before the index, so an out-of-range default host
                // port type yields false instead of an exception.
                SupportsMultipathing = IsDualControllerSystem &&
                    graph.sa.hostSpecificVals.Count > 0 &&
                    graph.sa.defaultHostPortTypeIndex < graph.sa.hostSpecificVals.Count && graph.sa.hostSpecificVals[(int)graph.sa.defaultHostPortTypeIndex].asymmetricLUAccess;
            }
        }

        //It allows the free space to be broken into multiple volumes.
        //Each volume can have a maximum of 2 LUNs( 2 paths in case of multipath interfaces)
        private static uint GetVolumeCount(ulong usableSizeByte, uint volumeSizeMB)
        {
            uint count = 0;
            // Takes volumes off the remaining bytes until GetVolumeSizeByte returns 0. For
            // example, 55 GB with 30 GB volumes gives 30 GB and then 25 GB, so the count is 2.
            while (true)
            {
                ulong lunsize = GetVolumeSizeByte(usableSizeByte, volumeSizeMB);
                if (lunsize <= 0)
                    break;
                usableSizeByte -= lunsize;//If we have enough capacity left, create another LUN. This consumes all the free space that we have
                ++count;
            }
            return count;
        }
        //It returns the lun size based on the volume size in MB. It also doesn't allow LUNs smaller than 10GB
        private static UInt64 GetVolumeSizeByte(UInt64 usableSizeByte, uint volumeSizeMB)
        {
            // A return of 0 means stop: either fewer than 20 GB remain or the requested size is
            // below 10,240 MB, and in the second case GetVolumeCount yields 0 for any capacity.
            if (volumeSizeMB > SANtricityConst.MaxVolumeSizeMB)
                volumeSizeMB = SANtricityConst.MaxVolumeSizeMB;

            //check minimum capacity to be able to create at least one volume
            if (usableSizeByte < 20 * GB || volumeSizeMB < 10 * 1024)
                return 0;

            UInt64 lunsize = (UInt64)volumeSizeMB * MB;

            // A shortened last volume takes all remaining bytes and is at least 20 GB.
            if (usableSizeByte < lunsize)
                lunsize = usableSizeByte;

            return lunsize;
        }
        /// <summary>
        /// Splits driveCount into the fewest groups allowed by the maximum group size and spreads
        /// drives evenly, with later groups taking the remainder. For example, 25 drives at RAID 5
        /// or 6 give 3 groups of 8, 8 and 9. RAID 7 yields a single group of all drives and needs
        /// at least 11; below the minimum nothing is added.
        /// </summary>
        private static void ComputeVolumeGroups(uint driveCount, int raidLevel, List<uint> candidateInformation)
        {
            // first we need to recompute the volume groups based on the new raid level
            const uint MIN_DRIVE_COUNT = 4;
            const uint MAX_RAID_6_DRIVE_COUNT = 12;
            const uint MIN_DRIVE_COUNT_DBP = 11;
            const uint MAX_RAID_7_DRIVE_COUNT = 0xffffffff;


            uint minDriveCount, maxDriveCount;

            if (raidLevel == 7)
            {
                minDriveCount = MIN_DRIVE_COUNT_DBP; maxDriveCount = MAX_RAID_7_DRIVE_COUNT;
            }
            else { minDriveCount = MIN_DRIVE_COUNT; maxDriveCount = MAX_RAID_6_DRIVE_COUNT; }

            if (driveCount < minDriveCount)
                return; // not enough drives in the list
            uint volumeGroupCount = driveCount / maxDriveCount;

            if (maxDriveCount * volumeGroupCount < driveCount)
                ++volumeGroupCount;

            while (volumeGroupCount > 0)
            {
                uint volumeGroupDriveCount = driveCount / volumeGroupCount;

                driveCount -= volumeGroupDriveCount;
                // The number added is the drive count of one group, which SimulateSetup passes to
                // ComputeVolumeGroupCapacity as driveCount.
                candidateInformation.Add(volumeGroupDriveCount);//the capacity of the entire group of drives before using the raid level
                volumeGroupCount--;
            }
        }
        /// <summary>
        /// RAID 5 gives up one drive and RAID 6 two, so 8 drives of 1,000,000 MB at RAID 6 give
        /// 6,000,000 MB. RAID 7 returns 0 for 10 drives or fewer and otherwise runs the disk pool
        /// estimate below.
        /// </summary>
        private static UInt64 ComputeVolumeGroupCapacity(int raidLevel, uint driveCount, uint capacityMB)
        {
            //RAID7 stands for disk pools, which need more than 10 disks
            if (raidLevel != 7)
            {
                return (UInt64)capacityMB * (raidLevel == 5 ? (driveCount - 1) : (driveCount - 2));
            }
            if (driveCount <= 10)
                return 0;

            #region Disk Pool Capacity Computation
            // Convert the drive capacity from MB to whole GB and subtract 5.5 as per the DBP logic
            double diskCapacityGB = capacityMB / 1024 - 5.5;

            // Convert the capacity in GB to extents
            UInt64 diskCapacityExtents = (UInt64)(diskCapacityGB * 2 * 1024 * KB);

            // subtract the metadata extents
            UInt64 lessFivePercentReserved = diskCapacityExtents - 5 * 1024 * 1024;

            // capacityMB / 1024 is integer division before 5.5 is subtracted. For 1,000,000 MB
            // this gives 976 − 5.5 = 970.5, then 970.5 × 2,097,152 − 5,242,880 = 2,030,043,136,
            // which divided by MB is 1936.
            UInt64 freeDriveSizeMB = lessFivePercentReserved / MB;


            UInt64 disk_cap_extents = freeDriveSizeMB;
            // The key joins the drive-count bucket and the per-drive bucket, so 12 drives with
            // 1936 give "36-6200", which maps to 20.
            string extentsCapacityPercentKey = DriveCountCode(driveCount) + "-" + PercentError(disk_cap_extents);
            UInt32 value = GetErrorPercent(extentsCapacityPercentKey);

            /* Compute the total capacity of the disk by computing the amount of free space available for volumes */
            ulong TotalDiskCapacity = driveCount * freeDriveSizeMB / 10;

            // Continuing with 12 drives of 1936: the total is 12 × 1936 / 10 = 2323, the factor is
            // (2323 × 20 / 100 + 1) / 10 = 46, and 2277 is left.
            ulong relativeFactor = ((TotalDiskCapacity * value / 100) /*relative error*/ + 1) / 10;/* add 1 because this is how the DBP works for some rounding error*/

            ulong driveGroupUsableCapacityMB = TotalDiskCapacity - relativeFactor;

            // one drive share is reserved for each started group of 24 drives
            UInt64 reservedDriveCount = 1 + (driveCount - 1) / 24;
            // With 12 drives one share is reserved: 1 × 2277 / 12 = 189, leaving 2088. Adding (12
            // + 2) / 4 = 3 gives 2091, which is returned as 2091 × 4096 = 8,564,736.
            UInt64 availBitValue = reservedDriveCount * driveGroupUsableCapacityMB / driveCount;

            UInt64 newPoolSizeBitValue = driveGroupUsableCapacityMB - availBitValue;
            newPoolSizeBitValue += ((driveCount + 2) / 4);/// Add back a rounded-up quarter of the drive count for "reconstruct read" optimization (used by discretionary access)

            return (newPoolSizeBitValue * 4 * KB);// every extent unit stands for 4 kb so we have to transform it before returning   
            #endregion
        }

        /// <summary>
        /// Buckets the drive count: 11 to 36 map to 36, all other counts up to 64 map to 64, and
        /// counts above 64 map to 48. Only counts above 10 reach it.
        /// </summary>
        private static uint DriveCountCode(uint driveCount)
        {
            uint drive_count_code;
            if (driveCount > 10 && driveCount <= 36)
                drive_count_code = 36;
            else if (driveCount <= 64)
                drive_count_code = 64;
            else
                drive_count_code = 48;
            return drive_count_code;
        }

        /// <summary>
        /// Rounds the per-drive figure up to the bucket limit 600, 1400 or 6200, and maps anything
        /// larger to 50000.
        /// </summary>
        private static uint PercentError(ulong disk_cap_extents)
        {            
            if (disk_cap_extents <= 600)
                return 600;
            if (disk_cap_extents <= 1400)
                return 1400;
            if (disk_cap_extents <= 6200)
                return 6200;
            return 50000;
        }
        /// <summary>
        /// The two bucket helpers only produce the twelve keys listed here; any other string falls
        /// back to 5.
        /// </summary>
        private static uint GetErrorPercent(string val)
        {
            if (val.Equals("36-600"))
                return 40;
            if (val.Equals("36-1400"))
                return 35;
            if (val.Equals("36-6200"))
                return 20;
            if (val.Equals("36-50000"))
                return 15;
            if (val.Equals("64-600"))
                return 20;
            if (val.Equals("64-1400"))
                return 15;
            if (val.Equals("64-6200"))
                return 10;
            if (val.Equals("64-50000"))
                return 5;
            if (val.Equals("48-600"))
                return 20;
            if (val.Equals("48-1400"))
                return 15;
            if (val.Equals("48-6200"))
                return 10;
            if (val.Equals("48-50000"))
                return 5;
            return 5;
        }
    }
}
