/*
 * Declares volume data classes: SSVolumes wraps a list of SSVolume records, and the other types
 * describe cache settings, media scan, a permission flag set and LUN mappings. They carry no logic
 * and are filled by property name, and unset lists and nested objects stay null.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Components.NetApp.SANtricity;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp.SANtricity
{
	public class SSVolumes
	{
		public List<SSVolume> Volumes { get; set; }
	}
	public class SSVolume
	{
		public string label { get; set; }
		/// <summary>
		/// capacity is a string, so compare or sum only after parsing.
		/// </summary>
		public string capacity { get; set; }
		/// <summary>
		/// Uses Cache; CacheSettings below has identical members but is a separate type, so values
		/// must be copied field by field between them.
		/// </summary>
		public Cache cache { get; set; }
		public string volumeRef { get; set; }
		public string volumeGroupRef { get; set; }
		public string currentManager { get; set; }
	}
	/// <summary>
	/// Each feature has an Enable flag and an Active flag, bound independently; nothing here
	/// derives one from the other.
	/// </summary>
	public class Cache
	{
		public bool cwob { get; set; }
		public bool enterpriseCacheDump { get; set; }
		public bool mirrorActive { get; set; }
		public bool mirrorEnable { get; set; }
		public bool readCacheActive { get; set; }
		public bool readCacheEnable { get; set; }
		public bool writeCacheActive { get; set; }
		public bool writeCacheEnable { get; set; }
		public string cacheFlushModifier { get; set; }
		/// <summary>
		/// An int that reads as 0 when absent.
		/// </summary>
		public int readAheadMultiplier { get; set; }
	}
	public class MediaScan
	{
		public bool enable { get; set; }
		public bool parityValidationEnable { get; set; }
	}
	/// <summary>
	/// Twenty-four independent bool flags; any flag missing from the input reads as false, the same
	/// as one explicitly cleared.
	/// </summary>
	public class Perms
	{
		public bool mapToLUN { get; set; }
		public bool snapShot { get; set; }
		public bool format { get; set; }
		public bool reconfigure { get; set; }
		public bool mirrorPrimary { get; set; }
		public bool mirrorSecondary { get; set; }
		public bool copySource { get; set; }
		public bool copyTarget { get; set; }
		public bool readable { get; set; }
		public bool writable { get; set; }
		public bool rollback { get; set; }
		public bool mirrorSync { get; set; }
		public bool newImage { get; set; }
		public bool allowDVE { get; set; }
		public bool allowDSS { get; set; }
		public bool concatVolumeMember { get; set; }
		public bool flashReadCache { get; set; }
		public bool asyncMirrorPrimary { get; set; }
		public bool asyncMirrorSecondary { get; set; }
		public bool pitGroup { get; set; }
		public bool cacheParametersChangeable { get; set; }
		public bool allowThinManualExpansion { get; set; }
		public bool allowThinGrowthParametersChange { get; set; }
		public bool allowImportTarget { get; set; }
	}
	public class CacheSettings
	{
		public bool cwob { get; set; }
		public bool enterpriseCacheDump { get; set; }
		public bool mirrorActive { get; set; }
		public bool mirrorEnable { get; set; }
		public bool readCacheActive { get; set; }
		public bool readCacheEnable { get; set; }
		public bool writeCacheActive { get; set; }
		public bool writeCacheEnable { get; set; }
		public string cacheFlushModifier { get; set; }
		public int readAheadMultiplier { get; set; }
	}
	/// <summary>
	/// Matches ListOfMapping in Management.cs member for member; perms is an int, not the Perms
	/// class.
	/// </summary>
	public class LunMapping
	{
		public string lunMappingRef { get; set; }
		/// <summary>
		/// lun and ssid are ints, so an absent value reads as 0, indistinguishable from an explicit
		/// 0.
		/// </summary>
		public int lun { get; set; }
		public int ssid { get; set; }
		public int perms { get; set; }
		public string volumeRef { get; set; }
		public string type { get; set; }
		public string mapRef { get; set; }
		public string id { get; set; }
	}
}
