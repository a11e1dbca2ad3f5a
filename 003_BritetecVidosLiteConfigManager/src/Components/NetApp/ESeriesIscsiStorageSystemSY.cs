/*
 * Presents an SDK storage-system record through the application's IESeriesIscsiStorageSystem
 * interface. Each mapped property reads the wrapped object on every access. When no object was
 * supplied, it falls back to 0, an empty string, null, false or Unsupported. Assigning to those
 * properties has no effect. The raid state is translated between the two RaidState enums, and
 * SimulateSetup runs a setup simulation on the wrapped object. Four plain properties at the end
 * hold controller and multipath facts that callers set themselves.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    using System.Collections.Generic;
    using Ixdalin.StorageSDKs.ESeries;

    public class ESeriesIscsiStorageSystemSY : IESeriesIscsiStorageSystem
    {
        /// <summary>
        /// May be null: every property getter checks it first, but SimulateSetup does not.
        /// </summary>
        private ESeriesIscsiStorageSystem m_storage;

        /// <summary>
        /// Keeps the reference as given. A null argument is accepted and yields the default values.
        /// </summary>
        public ESeriesIscsiStorageSystemSY(ESeriesIscsiStorageSystem storage)
        {
            m_storage = storage;
        }

        public uint FreeCapacityMB
        {
            get
            {
                if (m_storage == null)
                {
                    return 0;
                }

                return m_storage.m_freeCapacityMB;
            }

            // The setters throughout this class discard the value, since the data is read only
            // from the wrapped SDK object.
            set
            {
                return;
            }
        }

        public uint UsedCapacityMB
        {
            get
            {
                if (m_storage == null)
                {
                    return 0;
                }

                return m_storage.m_usedCapacityMB;
            }

            set
            {
                return;
            }
        }

        public string Name
        {
            get
            {
                if (m_storage == null)
                {
                    return "";
                }

                return m_storage.m_name;
            }

            set
            {
                return;
            }
        }

        public string SerialNumber
        {
            get
            {
                if (m_storage == null)
                {
                    return "";
                }

                return m_storage.m_serialNumber;
            }

            set
            {
                return;
            }
        }

        public string FwVersion
        {
            get
            {
                if (m_storage == null)
                {
                    return "";
                }

                return m_storage.m_fwVersion;
            }

            set
            {
                return;
            }
        }

        public string NvsramVersion
        {
            get
            {
                if (m_storage == null)
                {
                    return "";
                }

                return m_storage.m_nvsramVersion;
            }

            set
            {
                return;
            }
        }

        public List<string> SerialNrs
        {
            get
            {
                // The collection properties return null, not an empty collection, when nothing is
                // wrapped, so callers must check before iterating.
                if (m_storage == null)
                {
                    return null;
                }

                return m_storage.m_serialNrs;
            }

            set
            {
                return;
            }
        }

        public uint NrLuns
        {
            get
            {
                if (m_storage == null)
                {
                    return 0;
                }

                return m_storage.m_nrLuns;
            }

            set
            {
                return;
            }
        }

        public Dictionary<uint, uint> NrAvailableDrives
        {
            get
            {
                if (m_storage == null)
                {
                    return null;
                }

                return m_storage.m_nrAvailableDrives;
            }

            set
            {
                return;
            }
        }

        public Dictionary<uint, uint> NrHotSpares
        {
            get
            {
                if (m_storage == null)
                {
                    return null;
                }

                return m_storage.m_nrHotSpares;
            }

            set
            {

                return;
            }
        }

        public uint MaxHotSpares
        {
            get
            {
                if (m_storage == null)
                {
                    return 0;
                }

                return m_storage.m_maxHotSpares;
            }

            set
            {
                return;
            }
        }

        public Britetec.VidosLite.ConfigManager.Components.NetApp.RaidState RaidState
        {
            get
            {
                if (m_storage == null)
                {
                    return RaidState.Unsupported;
                }

                // Only the four concrete layouts map across. Undefined, Unsupported and any value
                // not listed all become Unsupported, the same as when nothing is wrapped.
                Ixdalin.StorageSDKs.ESeries.RaidState raidState = m_storage.m_raidState;
                switch (raidState)
                {
                    case Ixdalin.StorageSDKs.ESeries.RaidState.RaidAll:
                        return RaidState.RaidAll;
                    case Ixdalin.StorageSDKs.ESeries.RaidState.Raid5:
                        return RaidState.Raid5;
                    case Ixdalin.StorageSDKs.ESeries.RaidState.Raid6:
                        return RaidState.Raid6;
                    case Ixdalin.StorageSDKs.ESeries.RaidState.RaidDiskPool:
                        return RaidState.RaidDiskPool;
                    case Ixdalin.StorageSDKs.ESeries.RaidState.Undefined:
                    case Ixdalin.StorageSDKs.ESeries.RaidState.Unsupported:
                    default:
                        return RaidState.Unsupported;
                }
            }

            set
            {
                return;
            }
        }

        public bool IsConfigurable
        {
            get
            {
                if (m_storage == null)
                {
                    return false;
                }

                return m_storage.m_isConfigurable;
            }

            set
            {
                return;
            }
        }

        public bool SimulateSetup(Britetec.VidosLite.ConfigManager.Components.NetApp.SetupSettings settings, out ISimulatedStorage result)
        {
            // Converts the application settings to the SDK type field by field. The wrapped object
            // must be non-null here because it is dereferenced without a check.
            Ixdalin.StorageSDKs.ESeries.SetupSettings po_settings = new Ixdalin.StorageSDKs.ESeries.SetupSettings(settings.RaidLevel, settings.VolumeSizeMB, settings.HotSpareCount);
            result = null;
            Ixdalin.StorageSDKs.ESeries.SimulatedStorage pr_simulationResult = null;

            // On failure, result stays null. On success, the SDK simulation is wrapped in
            // SimulatedStorageSY, which copies its capacity and LUN count.
            if (m_storage.simulateSetup(po_settings, out pr_simulationResult) == false)
            {
                return false;
            }

            result = new SimulatedStorageSY(pr_simulationResult);
            return true;
        }

        /// <summary>
        /// Unlike the properties above, these four are ordinary stored values not taken from the
        /// wrapped object. They read false or 0 until a caller sets them.
        /// </summary>
        public bool IsDualControllerSystem
        {
            get;
            set;
        }

        public bool SupportsMultipathing
        {
            get;
            set;
        }

        public int CurrentControllerSlot
        {
            get;
            set;
        }

        public int AlternateControllerSlot
        {
            get;
            set;
        }
    }
}
