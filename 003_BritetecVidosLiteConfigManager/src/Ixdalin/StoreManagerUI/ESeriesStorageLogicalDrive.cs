/*
 * Presents an E-Series device and its storage system snapshot as an IscsiStorageLogicalDrive,
 * answering capacity, LUN and hot-spare queries from the snapshot and returning 0 for every count
 * when no snapshot is held.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Components.NetApp;

namespace Ixdalin.StoreManagerUI
{
	public class ESeriesStorageLogicalDrive : IscsiStorageLogicalDrive
	{
		IESeriesDevice m_esd = null;
		IESeriesIscsiStorageSystem m_storage = null;

		public ESeriesStorageLogicalDrive()
		{
			m_storage = null;
			m_esd = null;
		}

		public ESeriesStorageLogicalDrive(IESeriesDevice esd, IESeriesIscsiStorageSystem storage)
		{
			m_esd = esd;
			m_storage = storage;
		}

		/// <summary>
		/// Simulates a setup that requests uint.MaxValue, so the result is the most capacity the
		/// disks allow at this RAID level and spare count; a failed simulation gives 0, and
		/// Convert.ToInt32 throws above int.MaxValue.
		/// </summary>
		public int AvailableCapacityDisksMB(int raidLevel, int spares)
		{
			if (m_storage == null)
			{
				return 0;
			}
			SetupSettings ss = new SetupSettings(raidLevel, uint.MaxValue, System.Convert.ToUInt32( spares) );
			ISimulatedStorage simulatedStorage;
			if (!m_storage.SimulateSetup(ss, out simulatedStorage))
			{
				return 0;
			}
			return System.Convert.ToInt32( simulatedStorage.ResultingCapacityMB );
		}

		public int NumberOfLuns
		{
			get {
				if (m_storage != null)
				{
					return System.Convert.ToInt32( m_storage.NrLuns );
				}
				return 0;
			}
		}

		public int getMinNumberOfLuns()
		{
			return 0;
		}

		/// <summary>
		/// Sums the values of the NrHotSpares map, so {1: 2, 2: 1} gives 3.
		/// </summary>
		public int NumberOfSpares
		{
			get
			{
				if (m_storage != null)
				{
					uint nr = 0;
					foreach (KeyValuePair<uint, uint> h in m_storage.NrHotSpares)
					{
						nr += h.Value;
					}
					return System.Convert.ToInt32(nr);
				}
				return 0;
			}
		}

		public int MaximumNumberOfSpares
		{
			get {
				if (m_storage != null)
				{
					return System.Convert.ToInt32(m_storage.MaxHotSpares);
				}
				return 0;
			}
		}

		public int InitializingProgress
		{
			get { return 100; }
		}

		public string InfoText
		{
			get { return ""; }
		}

		public IESeriesIscsiStorageSystem ESeriesIscsiStorageSystem
		{
			get { return m_storage; }
		}

		public IESeriesDevice Device
		{
			get { return m_esd; }
		}
	}
}
