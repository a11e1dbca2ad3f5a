/*
 * Declares SSStoragePools as a list of pools that expose only raidLevel, plus VolumeGroupData,
 * whose diskPoolData stays an untyped object.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp.SANtricity
{
	public class SSStoragePools
	{
		public List<SSStoragePool> StoragePools { get; set; }
	}
	public class SSStoragePool
	{
		public string raidLevel { get; set; }
	}
	public class VolumeGroupData
	{
		public string type { get; set; }
		public object diskPoolData { get; set; }
	}
}
