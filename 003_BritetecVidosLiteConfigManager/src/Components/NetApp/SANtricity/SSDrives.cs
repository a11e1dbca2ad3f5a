/*
 * Declares drive data classes: SSDrives wraps a list of SSDrive summaries, and the other types
 * describe a drive's interface, location, repair policy, wear and temperature. Types prefixed with
 * D parallel classes in CommonConfigurations but differ in member types; for example,
 * DLocationParent holds typedReference as an object rather than a string. None of them holds
 * logic.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp.SANtricity
{
	public class SSDrives
	{
		/// <summary>
		/// Null, not empty, until set.
		/// </summary>
		public List<SSDrive> Drives { get; set; }
	}
	public class SSDrive
	{
		public bool hotSpare { get; set; }
		public bool available { get; set; }
		public string driveRef { get; set; }
		/// <summary>
		/// usableCapacity is a string, so totals across drives need parsing first.
		/// </summary>
		public string usableCapacity { get; set; }
		public string currentVolumeGroupRef { get; set; }
	}
	/// <summary>
	/// Only sas has a concrete class; fibre, scsi and nvme are object.
	/// </summary>
	public class InterfaceType
	{
		public string driveType { get; set; }
		public object fibre { get; set; }
		public DSas sas { get; set; }
		public object scsi { get; set; }
		public object nvme { get; set; }
	}
	public class DSas
	{
		public string deviceName { get; set; }
		public List<DrivePortAddress> drivePortAddresses { get; set; }
	}
	public class DrivePortAddress
	{
		public int channel { get; set; }
		public string portIdentifier { get; set; }
	}
	public class DPhysicalLocation
	{
		public string trayRef { get; set; }
		public int slot { get; set; }
		public DLocationParent locationParent { get; set; }
		public int locationPosition { get; set; }
		public string label { get; set; }
	}
	public class DLocationParent
	{
		public string refType { get; set; }
		public object controllerRef { get; set; }
		public object symbolRef { get; set; }
		public TypedReference typedReference { get; set; }
	}
	public class TypedReference
	{
		public string componentType { get; set; }
		public string symbolRef { get; set; }
	}
	public class PhyDriveTypeData
	{
		public string phyDriveType { get; set; }
		public object sataDriveAttributes { get; set; }
	}	
	public class DRepairPolicy
	{
		public DRemovalData removalData { get; set; }
		public string replacementMethod { get; set; }
	}
	public class DRemovalData
	{
		public string removalMethod { get; set; }
		public DRtrAttributes rtrAttributes { get; set; }
	}
	public class DRtrAttributes
	{
		public string cruType { get; set; }
		/// <summary>
		/// parentCru is object here but a string in RtrAttributes; rtrAttributeData reuses the
		/// shared RtrAttributeData class.
		/// </summary>
		public object parentCru { get; set; }
		public RtrAttributeData rtrAttributeData { get; set; }
	}
	/// <summary>
	/// The percentages are ints with no range check, and an absent value reads as 0,
	/// indistinguishable from a reported 0.
	/// </summary>
	public class SsdWearLife
	{
		public int averageEraseCountPercent { get; set; }
		public int spareBlocksRemainingPercent { get; set; }
		public bool isWearLifeMonitoringSupported { get; set; }
		public int percentEnduranceUsed { get; set; }
	}
	public class ProtectionInformationCapabilities
	{
		public bool protectionInformationCapable { get; set; }
		public string protectionType { get; set; }
	}
	/// <summary>
	/// Both temperatures are ints and read as 0 when absent.
	/// </summary>
	public class DriveTemperature
	{
		public int currentTemp { get; set; }
		public int refTemp { get; set; }
	}
}
