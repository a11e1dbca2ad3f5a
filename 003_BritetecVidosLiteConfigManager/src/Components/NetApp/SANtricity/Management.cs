/*
 * Declares data classes for a storage system summary, its controllers, key/value tags and an
 * access volume with its LUN mappings. They hold no logic, and unset lists stay null.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp.SANtricity
{
	public class StorageSystem
	{
		public string name { get; set; }
		public string fwVersion { get; set; }
		public string nvsramVersion { get; set; }
		public string chassisSerialNumber { get; set; }
	}
	public class Controller
	{
		public string controllerId { get; set; }
		public List<string> ipAddresses { get; set; }
		public string certificateStatus { get; set; }
	}
	public class MetaTag
	{
		public string key { get; set; }
		public List<string> valueList { get; set; }
	}
	/// <summary>
	/// capacity and totalSizeInBytes are strings, so size arithmetic needs parsing first;
	/// listOfMappings stays null when absent.
	/// </summary>
	public class AccessVolume
	{
		public bool enabled { get; set; }
		public int volumeHandle { get; set; }
		public string capacity { get; set; }
		public string accessVolumeRef { get; set; }
		public string reserved1 { get; set; }
		public string objectType { get; set; }
		public string currentControllerId { get; set; }
		public string wwn { get; set; }
		public string totalSizeInBytes { get; set; }
		public List<ListOfMapping> listOfMappings { get; set; }
		public string preferredControllerId { get; set; }
		public bool mapped { get; set; }
		public string name { get; set; }
		public string id { get; set; }
	}
	/// <summary>
	/// Same members as LunMapping in SSVolumes but a separate type; perms is a raw int rather than
	/// the Perms flag class.
	/// </summary>
	public class ListOfMapping
	{
		public string lunMappingRef { get; set; }
		public int lun { get; set; }
		public int ssid { get; set; }
		public int perms { get; set; }
		public string volumeRef { get; set; }
		public string type { get; set; }
		public string mapRef { get; set; }
		public string id { get; set; }
	}
	/// <summary>
	/// Has exactly three fixed string slots, so any further keys in the input have nowhere to go.
	/// </summary>
	public class UnconfiguredSpaceByDriveType
	{
		public string additionalProp1 { get; set; }
		public string additionalProp2 { get; set; }
		public string additionalProp3 { get; set; }
	}
}
