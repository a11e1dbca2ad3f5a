/*
 * Defines plain property classes that mirror nested JSON objects describing hardware location,
 * repair policy, controller network settings, and host, drive and management interfaces. The types
 * carry no logic and nest into one another: HostInterface holds Iscsi, which holds Ipv4Data,
 * Ipv6Data, InterfaceData and PhysicalLocation. Several are shared with other files, such as
 * PhysicalLocation, AddressState, DnsProperties and RtrAttributeData. Lists and nested objects
 * have no initialisers, so any member missing from the input stays null, and bool or int members
 * fall back to false or 0.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp.SANtricity
{
#region Hardware Inventory
	/// <summary>
	/// Shared by Sas, Iscsi and Ethernet; its LocationParent keeps typedReference as a plain
	/// string, whereas the drive-side DPhysicalLocation nests a TypedReference object.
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
		public string symbolRef { get; set; }
		public string typedReference { get; set; }
	}
	/// <summary>
	/// Also nested by DRtrAttributes in the drive types, so a change here affects both the
	/// controller and drive shapes.
	/// </summary>
	public class RtrAttributeData
	{
		public bool hasReadyToRemoveIndicator { get; set; }
		public bool readyToRemove { get; set; }
	}
	public class RtrAttributes
	{
		public string cruType { get; set; }
		public string parentCru { get; set; }
		public RtrAttributeData rtrAttributeData { get; set; }
	}
	public class RemovalData
	{
		public string removalMethod { get; set; }
		public string rtrAttributes { get; set; }
	}
	public class RepairPolicy
	{
		public RemovalData removalData { get; set; }
		public string replacementMethod { get; set; }
	}
	/// <summary>
	/// timeStamp is kept as text, so ordering or comparing dump times needs parsing first;
	/// iocDumpTag reads as 0 when absent.
	/// </summary>
	public class CtrlIocDumpData
	{
		public bool iocDumpNeedsRetrieved { get; set; }
		public int iocDumpTag { get; set; }
		public string timeStamp { get; set; }
	}
	/// <summary>
	/// versionString stays as text rather than System.Version, so comparing versions needs explicit
	/// parsing.
	/// </summary>
	public class CodeVersion
	{
		public string codeModule { get; set; }
		public string versionString { get; set; }
	}
	/// <summary>
	/// Two independent flags; nothing here ties enabled to capable.
	/// </summary>
	public class ContainerServicesConfiguration
	{
		public bool containerServicesCapable { get; set; }
		public bool containerServicesEnabled { get; set; }
	}
	/// <summary>
	/// The IPv4 router is a bare string while the IPv6 one carries an AddressState; candidate IPv6
	/// routers are a list of object, so each item keeps whatever JSON shape it arrives in and must
	/// be inspected at runtime.
	/// </summary>
	public class NetworkSettings
	{
		public string ipv4DefaultRouterAddress { get; set; }
		public Ipv6DefaultRouterAddress ipv6DefaultRouterAddress { get; set; }
		public List<object> ipv6CandidateDefaultRouterAddresses { get; set; }
		public bool remoteAccessEnabled { get; set; }
		/// <summary>
		/// DnsProperties and NtpProperties are embedded again per port in Ethernet, so the same
		/// types describe both levels.
		/// </summary>
		public DnsProperties dnsProperties { get; set; }
		public NtpProperties ntpProperties { get; set; }
		public bool sshKeyAndPasswordRequired { get; set; }
	}
	public class Ipv6DefaultRouterAddress
	{
		public string address { get; set; }
		public AddressState addressState { get; set; }
	}
	/// <summary>
	/// Shared by every IPv6 address type in this file; all three states are free-form strings, so
	/// no set of allowed values is checked.
	/// </summary>
	public class AddressState
	{
		public string addressType { get; set; }
		public string interfaceAddressState { get; set; }
		public string routerAddressState { get; set; }
	}
	public class DnsProperties
	{
		public AcquisitionProperties acquisitionProperties { get; set; }
		public List<object> dhcpAcquiredDnsServers { get; set; }
	}
	/// <summary>
	/// dnsServers is object, not a list, so it can hold null, an array or any other value the input
	/// supplies.
	/// </summary>
	public class AcquisitionProperties
	{
		public string dnsAcquisitionType { get; set; }
		public object dnsServers { get; set; }
	}
	public class NtpProperties
	{
		public AcquisitionProperties1 acquisitionProperties { get; set; }
		public List<object> dhcpAcquiredNtpServers { get; set; }
	}
	/// <summary>
	/// Same shape as AcquisitionProperties but with ntp-prefixed names, which is why NtpProperties
	/// needs a separate class.
	/// </summary>
	public class AcquisitionProperties1
	{
		public string ntpAcquisitionType { get; set; }
		public object ntpServers { get; set; }
	}
#endregion

#region Interfaces
	/// <summary>
	/// Has one slot per transport kind, but only sas has a concrete class; every other slot is
	/// object, so reading a non-SAS interface means inspecting a raw value. interfaceType is a free
	/// string and is not checked against which slot is filled.
	/// </summary>
	public class DriveInterface
	{
		public string interfaceType { get; set; }
		public object fibre { get; set; }
		public object ib { get; set; }
		public object iscsi { get; set; }
		public Sas sas { get; set; }
		public object sata { get; set; }
		public object scsi { get; set; }
		public object couplingDriverNvme { get; set; }
		public object ethernet { get; set; }
		public object pcie { get; set; }
	}	
	/// <summary>
	/// Speeds and rates are strings with no unit conversion; controllerId is object here but a
	/// string in Iscsi.
	/// </summary>
	public class Sas
	{
		public int channel { get; set; }
		public string currentInterfaceSpeed { get; set; }
		public string maximumInterfaceSpeed { get; set; }
		public string part { get; set; }
		public int revision { get; set; }
		public bool isDegraded { get; set; }
		public IocPort iocPort { get; set; }
		public string interfaceRef { get; set; }
		public PhysicalLocation physicalLocation { get; set; }
		public bool protectionInformationCapable { get; set; }
		public string oneWayMaxRate { get; set; }
		public string bidirectionalMaxRate { get; set; }
		public object controllerId { get; set; }
		public string interfaceId { get; set; }
		public string addressId { get; set; }
		public string niceAddressId { get; set; }
		public string basePortAddress { get; set; }
		public string id { get; set; }		
	}
	/// <summary>
	/// Holds both single references (channelPortRef, attachedChannelPortRef) and list forms
	/// (channelPortRefs, attachedChannelPortRefs) as separate properties, and nothing keeps them in
	/// step; discoveryStatus is a raw int.
	/// </summary>
	public class IocPort
	{
		public Parent parent { get; set; }
		public AttachedDevice attachedDevice { get; set; }
		public string state { get; set; }
		public string miswireType { get; set; }
		public string channelPortRef { get; set; }
		/// <summary>
		/// One entry per PHY; this is null rather than empty when the key is absent.
		/// </summary>
		public List<SasPhy> sasPhys { get; set; }
		public PortTypeData portTypeData { get; set; }
		public string portMode { get; set; }
		public int domainNumber { get; set; }
		public string attachedChannelPortRef { get; set; }
		public int discoveryStatus { get; set; }
		public string nonOptimalCablingType { get; set; }
		public List<string> channelPortRefs { get; set; }
		public List<string> attachedChannelPortRefs { get; set; }
	}
	/// <summary>
	/// type is a free string; only controller has a concrete type, and drive, expander and
	/// hostBoardRef are untyped object.
	/// </summary>
	public class Parent
	{
		public string type { get; set; }
		public string controller { get; set; }
		public object drive { get; set; }
		public object expander { get; set; }
		public object hostBoardRef { get; set; }
	}
	public class AttachedDevice
	{
		public int channel { get; set; }
		public string channelType { get; set; }
		public SasAttachedDeviceData sasAttachedDeviceData { get; set; }
	}
	/// <summary>
	/// Only expander is typed as string; every other attached-device slot is object.
	/// </summary>
	public class SasAttachedDeviceData
	{
		public string type { get; set; }
		public object alternateController { get; set; }
		public object drive { get; set; }
		public string expander { get; set; }
		public object remoteHostPortAddress { get; set; }
		public object localController { get; set; }
		public object physicalLocation { get; set; }
	}
	public class SasPhy
	{
		public int phyIdentifier { get; set; }
		public bool isOperational { get; set; }
	}
	public class PortTypeData
	{
		public string portType { get; set; }
		public string portIdentifier { get; set; }
		public string routingType { get; set; }
	}
	/// <summary>
	/// Mirrors DriveInterface, with iscsi as the only concrete slot and sas left as object.
	/// </summary>
	public class HostInterface
	{
		public string interfaceType { get; set; }
		public object fibre { get; set; }
		public object ib { get; set; }
		public Iscsi iscsi { get; set; }
		public object sas { get; set; }
		public object sata { get; set; }
		public object scsi { get; set; }
		public object couplingDriverNvme { get; set; }
		public object ethernet { get; set; }
		public object pcie { get; set; }
	}
	/// <summary>
	/// ipv4Enabled and ipv6Enabled sit beside ipv4Data and ipv6Data, and the data objects are bound
	/// whatever the flags say.
	/// </summary>
	public class Iscsi
	{
		public int channel { get; set; }
		public string channelPortRef { get; set; }
		/// <summary>
		/// tcpListenPort is an int, so an absent value reads as 0.
		/// </summary>
		public int tcpListenPort { get; set; }
		public bool ipv4Enabled { get; set; }
		public Ipv4Data ipv4Data { get; set; }
		public InterfaceData interfaceData { get; set; }
		public string interfaceRef { get; set; }
		public bool ipv6Enabled { get; set; }
		public Ipv6Data ipv6Data { get; set; }
		public PhysicalLocation physicalLocation { get; set; }
		public bool protectionInformationCapable { get; set; }
		public bool isIPv6Capable { get; set; }
		public string oneWayMaxRate { get; set; }
		public string bidirectionalMaxRate { get; set; }
		public bool isNetworkTraceCapable { get; set; }
		public bool isRemoteStorageVolumeCapable { get; set; }
		public string iqn { get; set; }
		public string controllerId { get; set; }
		public string interfaceId { get; set; }
		public string addressId { get; set; }
		public string niceAddressId { get; set; }
		public string id { get; set; }
	}
	/// <summary>
	/// Holds the address twice, in ipv4Address directly and inside ipv4AddressData with mask and
	/// gateway; the two are bound independently.
	/// </summary>
	public class Ipv4Data
	{
		public string ipv4Address { get; set; }
		public string ipv4AddressConfigMethod { get; set; }
		public Ipv4OutboundPacketPriority ipv4OutboundPacketPriority { get; set; }
		public Ipv4VlanId ipv4VlanId { get; set; }
		public Ipv4AddressData ipv4AddressData { get; set; }
	}
	/// <summary>
	/// Pairs an enable flag with an int value; an absent object leaves the property null, while a
	/// missing value inside a present object reads as 0.
	/// </summary>
	public class Ipv4OutboundPacketPriority
	{
		public bool isEnabled { get; set; }
		public int value { get; set; }
	}
	public class Ipv4VlanId
	{
		public bool isEnabled { get; set; }
		public int value { get; set; }
	}
	public class Ipv4AddressData
	{
		public string configState { get; set; }
		public string ipv4Address { get; set; }
		public string ipv4SubnetMask { get; set; }
		public string ipv4GatewayAddress { get; set; }
	}
	/// <summary>
	/// type is a free string; only ethernetData has a concrete class, and infinibandData is object.
	/// </summary>
	public class InterfaceData
	{
		public string type { get; set; }
		public EthernetData ethernetData { get; set; }
		public object infinibandData { get; set; }
	}
	/// <summary>
	/// Speeds, link status and FEC modes are all strings, and the supported-value lists stay null
	/// when absent.
	/// </summary>
	public class EthernetData
	{
		public PartData partData { get; set; }
		public string macAddress { get; set; }
		public bool fullDuplex { get; set; }
		public int maximumFramePayloadSize { get; set; }
		public string currentInterfaceSpeed { get; set; }
		public string maximumInterfaceSpeed { get; set; }
		public string linkStatus { get; set; }
		public List<string> supportedInterfaceSpeeds { get; set; }
		public bool autoconfigSupport { get; set; }
		public bool copperCableDiagnosticsSupport { get; set; }
		public string operationalInterfaceSpeed { get; set; }
		public List<string> supportedFECModes { get; set; }
		public string configuredFECMode { get; set; }
		public string currentFECMode { get; set; }
	}
	public class PartData
	{
		public string vendorName { get; set; }
		public string partNumber { get; set; }
		public string revisionNumber { get; set; }
		public string serialNumber { get; set; }
	}
	/// <summary>
	/// Hop limit and neighbour-discovery timings are plain ints with no unit conversion, each
	/// reading 0 when absent.
	/// </summary>
	public class Ipv6Data
	{
		public List<Ipv6LocalAddress> ipv6LocalAddresses { get; set; }
		public List<Ipv6RoutableAddress> ipv6RoutableAddresses { get; set; }
		public Ipv6PortRouterAddress ipv6PortRouterAddress { get; set; }
		public string ipv6AddressConfigMethod { get; set; }
		public Ipv6OutboundPacketPriority ipv6OutboundPacketPriority { get; set; }
		public Ipv6VlanId ipv6VlanId { get; set; }
		public int ipv6HopLimit { get; set; }
		public int ipv6NdReachableTime { get; set; }
		public int ipv6NdRetransmitTime { get; set; }
		public int ipv6NdStaleTimeout { get; set; }
		public int ipv6DuplicateAddressDetectionAttempts { get; set; }
	}
	/// <summary>
	/// Ipv6LocalAddress, Ipv6RoutableAddress, Ipv6PortRouterAddress and
	/// Ipv6PortStaticRoutableAddress share the same address-plus-state shape but are distinct
	/// types, so one cannot be assigned to another.
	/// </summary>
	public class Ipv6LocalAddress
	{
		public string address { get; set; }
		public AddressState addressState { get; set; }
	}
	public class Ipv6RoutableAddress
	{
		public string address { get; set; }
		public AddressState addressState { get; set; }
	}
	public class Ipv6PortRouterAddress
	{
		public string address { get; set; }
		public AddressState addressState { get; set; }
	}
	public class Ipv6OutboundPacketPriority
	{
		public bool isEnabled { get; set; }
		public int value { get; set; }
	}
	public class Ipv6VlanId
	{
		public bool isEnabled { get; set; }
		public int value { get; set; }
	}
	/// <summary>
	/// Wraps one Ethernet record under an interfaceType string.
	/// </summary>
	public class NetInterface
	{
		public string interfaceType { get; set; }
		public Ethernet ethernet { get; set; }
	}
	/// <summary>
	/// Carries IPv4 settings in two forms, numeric ip, gatewayIp and subnetMask and string
	/// ipv4Address, ipv4SubnetMask and ipv4GatewayAddress, and nothing here converts between them.
	/// </summary>
	public class Ethernet
	{
		public string interfaceName { get; set; }
		public int channel { get; set; }
		public int speed { get; set; }
		/// <summary>
		/// ip and gatewayIp are long while subnetMask is int, so the numeric fields do not share
		/// one width.
		/// </summary>
		public long ip { get; set; }
		public string alias { get; set; }
		public string macAddr { get; set; }
		public long gatewayIp { get; set; }
		public int subnetMask { get; set; }
		public bool bootpUsed { get; set; }
		public bool rloginEnabled { get; set; }
		public string reserved1 { get; set; }
		public bool setupError { get; set; }
		public string reserved2 { get; set; }
		public string interfaceRef { get; set; }
		public string linkStatus { get; set; }
		public bool ipv4Enabled { get; set; }
		public string ipv4Address { get; set; }
		public string ipv4SubnetMask { get; set; }
		public string ipv4AddressConfigMethod { get; set; }
		public bool ipv6Enabled { get; set; }
		public Ipv6LocalAddress ipv6LocalAddress { get; set; }
		public Ipv6PortStaticRoutableAddress ipv6PortStaticRoutableAddress { get; set; }
		/// <summary>
		/// Items are object rather than Ipv6RoutableAddress, so they keep their raw JSON shape.
		/// </summary>
		public List<object> ipv6PortRoutableAddresses { get; set; }
		public string ipv6AddressConfigMethod { get; set; }
		public bool fullDuplex { get; set; }
		public List<string> supportedSpeedSettings { get; set; }
		public string configuredSpeedSetting { get; set; }
		public string currentSpeed { get; set; }
		public PhysicalLocation physicalLocation { get; set; }
		public bool isNetworkTraceCapable { get; set; }
		public string ipv4GatewayAddress { get; set; }
		public string controllerRef { get; set; }
		public int controllerSlot { get; set; }
		public DnsProperties dnsProperties { get; set; }
		public NtpProperties ntpProperties { get; set; }
		public string id { get; set; }
	}
	public class Ipv6PortStaticRoutableAddress
	{
		public string address { get; set; }
		public AddressState addressState { get; set; }
	}
#endregion
}
