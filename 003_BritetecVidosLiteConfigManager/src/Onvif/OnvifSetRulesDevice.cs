/*
 * Turns an ONVIF device-service Set operation into the XML fragment of its request body, and
 * CreatePostXmlData picks the builder by operation name. Most builders copy their values from the
 * device's cached response to the matching Get operation. For those builders the request
 * parameters mostly only decide whether a body is built at all. The gateway and dynamic DNS
 * builders read parameter paths and values. The protocol, user and relay builders read a
 * dictionary attached to the first parameter. An unknown name, and most missing cached nodes or
 * inputs, give an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
	/// <summary>
	/// Builds request bodies for device-service Set operations. Each body is assembled as text with
	/// CreateXmlNode and literal tags, using the tds: prefix for request-level elements and tt: for
	/// nested ones.
	/// </summary>
	public class OnvifSetRulesDevice : OnvifRules
	{
		/// <summary>
		/// The switch compares names case-sensitively, so a name such as "setdns", or any name not
		/// listed, falls through to the empty string.
		/// </summary>
		public override string CreatePostXmlData(OnvifDevice device, OnvifDevice.OnvifOperation operation)
		{
			switch (operation.Name)
			{
				case "SetNetworkInterfaces":
					return this.CreatePostXmlDataNetworkInterfaces(device, operation);
				case "SetNetworkDefaultGateway":
					return this.CreatePostXmlDataNetworkDefaultGateway(device, operation);
				case "SetDNS":
					return this.CreatePostXmlDataDNS(device, operation);
				case "SetNTP":
					return this.CreatePostXmlDataNTP(device, operation);
				case "SetNetworkProtocols":
					return this.CreatePostXmlDataNetworkProtocols(device, operation);
				case "SetZeroConfiguration":
					return this.CreatePostXmlDataZeroConfiguration(device, operation);
				case "SetDiscoveryMode":
					// DiscoveryMode has no builder of its own and no parameter check. Its single
					// element is filled from the device's value for DiscoveryMode under the
					// matching Get operation.
					return CreateXmlNode("tds:DiscoveryMode", device.GetOnvifValue(OnvifTools.ConvertSetToGetServiceOperationString(operation.ServiceOperationString), "DiscoveryMode"));
				case "SetSystemDateAndTime":
					return this.CreatePostXmlDataSystemDateAndTime(device, operation);
				case "SetUser":
					return this.CreatePostXmlDataSetUser(device, operation);
				case "SetRelayOutputSettings":
					return this.CreatePostXmlDataRelayOutputSettings(device, operation);
				case "SetRelayOutputState":
					return this.CreatePostXmlDataRelayOutputState(device, operation);
				case "SetDynamicDNS":
					return this.CreatePostXmlDataDynamicDNS(device, operation);

			}
			return "";
		}
		/// <summary>
		/// Rebuilds the interface body from cached values: the interface token attribute, the IPv4
		/// block and, only if some parameter path mentions IPv6, an IPv6 block. Parameter values
		/// themselves are never read here.
		/// </summary>
		private string CreatePostXmlDataNetworkInterfaces(OnvifDevice device, OnvifDevice.OnvifOperation operation)
		{
			// The Set operation's service string is converted to its Get counterpart, and that
			// operation's stored response is the source of every value below.
			OnvifDevice.OnvifOperation OV = device.GetOnvifOperation(OnvifTools.ConvertSetToGetServiceOperationString(operation.ServiceOperationString));
			if (OV == null || OV.XmlDocResponse == null)
			{
				return("");
			}

			// A single interface node is taken, so the body names exactly one interface token.
			XmlNode iface = OnvifTools.GetNode(OV.XmlDocResponse.ChildNodes, "NetworkInterfaces", true);
			if (iface == null)
			{
				return "";
			}

			XmlNode config = OnvifTools.GetNode(iface.ChildNodes, "IPv4/Config");
			if (config == null)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();

			// With DHCP on, the Manual block is left out and only tt:DHCP is sent. With DHCP off,
			// the manual address and prefix length are copied from the cache. Example: cached DHCP
			// true gives <tt:IPv4><tt:DHCP>true</tt:DHCP></tt:IPv4>.
			Boolean isDhcp = GuardedConvert.ToBoolean(OnvifTools.GetValue(config, "DHCP"));

			sb.Append(CreateXmlNode("tds:InterfaceToken", OnvifTools.GetAttribute(iface, "token")));

			sb.Append("<tds:NetworkInterface>");

			sb.Append("<tt:IPv4>");

			if (!isDhcp)
			{
				sb.Append("<tt:Manual>");
				sb.Append(CreateXmlNode("tt:Address", OnvifTools.GetValue(config, "Manual/Address")));
				sb.Append(CreateXmlNode("tt:PrefixLength", OnvifTools.GetValue(config, "Manual/PrefixLength")));
				sb.Append("</tt:Manual>");
			}

			// ToLower turns Boolean's "True"/"False" into the "true"/"false" spelling that
			// xs:boolean requires.
			sb.Append(CreateXmlNode("tt:DHCP", isDhcp.ToString().ToLower()));

			sb.Append("</tt:IPv4>");

			// The first parameter whose path contains "IPv6" triggers one IPv6 block and then ends
			// the loop, so several IPv6 parameters still add only one block.
			foreach(DeviceValueRequest param in operation.Params)
			{
				if(param.Path.Contains("IPv6"))
				{
					// If the cache has no IPv6/Config, the break leaves the body with the IPv4
					// block only.
					XmlNode config6 = OnvifTools.GetNode(iface.ChildNodes, "IPv6/Config");
					if (config6 == null)
					{
						break;
					}

					// IPv6 DHCP is kept as the device's string, not a boolean. Only the exact
					// value "Off" adds the Manual block; other values such as "Auto" or "Stateful"
					// are sent back unchanged with no addresses.
					string dhcp = OnvifTools.GetValue(config6, "DHCP");

					sb.Append("<tt:IPv6>");

					if (dhcp == "Off")
					{
						sb.Append("<tt:Manual>");
						sb.Append(CreateXmlNode("tt:Address", OnvifTools.GetValue(config6, "Manual/Address")));
						sb.Append(CreateXmlNode("tt:PrefixLength", OnvifTools.GetValue(config6, "Manual/PrefixLength")));
						sb.Append("</tt:Manual>");
					}

					sb.Append(CreateXmlNode("tt:DHCP", dhcp));

					sb.Append("</tt:IPv6>");

					break;
				}
			}

			sb.Append("</tds:NetworkInterface>");

			return sb.ToString();
		}

		/// <summary>
		/// Builds the gateway body from the parameter values alone, without reading the cache.
		/// Paths are matched by suffix and unmatched parameters are skipped. Each matching
		/// parameter adds one element, in parameter order. Example: a path ending in
		/// NetworkGateway/IPv4Address with value v yields
		/// &lt;tds:IPv4Address&gt;v&lt;/tds:IPv4Address&gt;.
		/// </summary>
		private string CreatePostXmlDataNetworkDefaultGateway(OnvifDevice device, OnvifDevice.OnvifOperation operation)
		{
			if (operation.Params.Count == 0)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();

			foreach(DeviceValueRequest param in operation.Params)
			{
				if (param.Path.EndsWith("NetworkGateway/IPv4Address"))
				{
					sb.Append(CreateXmlNode("tds:IPv4Address", param.Value));
				}
				else if(param.Path.EndsWith("NetworkGateway/IPv6Address"))
				{
					sb.Append(CreateXmlNode("tds:IPv6Address", param.Value));
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Rebuilds the DNS body from the cached DNSInformation. There must be at least one
		/// parameter, but no parameter value is read.
		/// </summary>
		private string CreatePostXmlDataDNS(OnvifDevice device, OnvifDevice.OnvifOperation operation)
		{
			if (operation.Params.Count == 0)
			{
				return "";
			}

			OnvifDevice.OnvifOperation OV = device.GetOnvifOperation(OnvifTools.ConvertSetToGetServiceOperationString(operation.ServiceOperationString));
			if (OV == null || OV.XmlDocResponse == null)
			{
				return("");
			}

			XmlNode DNS = OnvifTools.GetNode(OV.XmlDocResponse.ChildNodes, "DNSInformation", true);
			if (DNS == null)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();

			Boolean fromDHCP = GuardedConvert.ToBoolean(OnvifTools.GetValue(DNS, "FromDHCP"));

			// When FromDHCP is true, only this flag is sent and no manual servers are included.
			sb.Append(CreateXmlNode("tds:FromDHCP", fromDHCP.ToString().ToLower()));

			if (!fromDHCP)
			{
				// The manual Type picks the element name: Type "IPv4" reads DNSManual/IPv4Address
				// and writes tt:IPv4Address. An empty Type skips DNSManual entirely, which leaves
				// just FromDHCP false. One manual entry at most is written.
				string type = OnvifTools.GetValue(DNS, "DNSManual/Type");
				if (type.Length > 0)
				{
					sb.Append("<tds:DNSManual>");
					sb.Append(CreateXmlNode("tt:Type", type));
					sb.Append(CreateXmlNode("tt:" + type + "Address", OnvifTools.GetValue(DNS, "DNSManual/" + type + "Address")));
					sb.Append("</tds:DNSManual>");
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Rebuilds the NTP body from the cached NTPInformation. As with DNS, the parameters only
		/// need to be non-empty.
		/// </summary>
		private string CreatePostXmlDataNTP(OnvifDevice device, OnvifDevice.OnvifOperation operation)
		{
			if (operation.Params.Count == 0)
			{
				return "";
			}

			OnvifDevice.OnvifOperation OV = device.GetOnvifOperation(OnvifTools.ConvertSetToGetServiceOperationString(operation.ServiceOperationString));
			if (OV == null || OV.XmlDocResponse == null)
			{
				return("");
			}

			XmlNode NTP = OnvifTools.GetNode(OV.XmlDocResponse.ChildNodes, "NTPInformation", true);
			if (NTP == null)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();

			Boolean fromDHCP = GuardedConvert.ToBoolean(OnvifTools.GetValue(NTP, "FromDHCP"));

			sb.Append(CreateXmlNode("tds:FromDHCP", fromDHCP.ToString().ToLower()));

			if (!fromDHCP)
			{
				string type = OnvifTools.GetValue(NTP, "NTPManual/Type");
				if (type.Length > 0)
				{
					sb.Append("<tds:NTPManual>");
					sb.Append(CreateXmlNode("tt:Type", type));

					// Here the address element is chosen by an explicit switch because type DNS
					// maps to tt:DNSname rather than to a name ending in "Address". Any other type
					// leaves NTPManual holding only tt:Type.
					switch (type)
					{
						case "IPv4":
							sb.Append(CreateXmlNode("tt:IPv4Address", OnvifTools.GetValue(NTP, "NTPManual/IPv4Address")));
							break;
						case "IPv6":
							sb.Append(CreateXmlNode("tt:IPv6Address", OnvifTools.GetValue(NTP, "NTPManual/IPv6Address")));
							break;
						case "DNS":
							sb.Append(CreateXmlNode("tt:DNSname", OnvifTools.GetValue(NTP, "NTPManual/DNSname")));
							break;
					}

					sb.Append("</tds:NTPManual>");
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Writes the attached values into the cached network-protocols response and then
		/// serialises all of that response's children as the body. Keys are the protocol name plus
		/// "-Enabled" or "-Port". Example: "HTTP-Port" set to 8080 replaces the Port text of the
		/// protocol named HTTP.
		/// </summary>
		private string CreatePostXmlDataNetworkProtocols(OnvifDevice device, OnvifDevice.OnvifOperation operation)
		{
			if (operation.Params.Count > 0)
			{
				if (operation.Params[0].Attachment != null)
				{
					// The attachment must be a DeviceValueRequest.Parameters; an attachment of
					// another type makes this cast throw InvalidCastException.
					DeviceValueRequest.Parameters Parms = (DeviceValueRequest.Parameters)operation.Params[0].Attachment;
					if (Parms != null)
					{
						OnvifDevice.OnvifOperation OV = device.GetOnvifOperation(OnvifTools.ConvertSetToGetServiceOperationString(operation.ServiceOperationString));
						if (OV != null && OV.XmlDocResponse != null)
						{
							XmlNode? response = OV.Response;
							if (response != null)
							{
								foreach (XmlNode node in response.ChildNodes)
								{
									if (node.LocalName == "NetworkProtocols")
									{
										// proto is reset for each NetworkProtocols node and set
										// when its Name child is reached. Name must therefore come
										// before Enabled and Port, or those are looked up under an
										// empty prefix such as "-Port".
										string proto = string.Empty;

										foreach (XmlNode node2 in node.ChildNodes)
										{
											switch (node2.LocalName)
											{
												case "Name":
													proto = node2.InnerText;
													break;
												case "Enabled":
													string sVal;
													if (Parms.TryGetValue(proto + "-Enabled", out sVal))
													{
														// The new text is written into the response tree,
														// and that edited tree is what gets serialised
														// below.
														node2.InnerText = sVal;
													}
													break;
												case "Port":
													string? portVal;
													if (Parms.TryGetValue(proto + "-Port", out portVal))
													{
														node2.InnerText = portVal;
													}
													break;
											}
										}
									}
								}
							}

							// The children of the response element are emitted, but not the
							// response element itself.
							return response != null ? this.CreatePostXmlDataGenericNodes(response) : "";
						}
					}
				}
			}

			return "";
		}

		/// <summary>
		/// Copies InterfaceToken and Enabled from the cached ZeroConfiguration unchanged, once at
		/// least one parameter exists.
		/// </summary>
		private string CreatePostXmlDataZeroConfiguration(OnvifDevice device, OnvifDevice.OnvifOperation operation)
		{
			if (operation.Params.Count == 0)
			{
				return "";
			}

			OnvifDevice.OnvifOperation OV = device.GetOnvifOperation(OnvifTools.ConvertSetToGetServiceOperationString(operation.ServiceOperationString));
			if (OV == null || OV.XmlDocResponse == null)
			{
				return("");
			}

			XmlNode node = OnvifTools.GetNode(OV.XmlDocResponse.ChildNodes, "ZeroConfiguration", true);
			if (node == null)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();

			sb.Append(CreateXmlNode("tds:InterfaceToken", OnvifTools.GetValue(node, "InterfaceToken")));
			sb.Append(CreateXmlNode("tds:Enabled", OnvifTools.GetValue(node, "Enabled")));

			return sb.ToString();
		}

		/// <summary>
		/// Re-serialises the children of a node recursively. Each element becomes
		/// &lt;Name&gt;…&lt;/Name&gt; under its qualified name, so prefixes such as tt: are kept,
		/// and text nodes are appended as InnerText. Attributes and other node types, such as
		/// comments, are not written. An element with no children comes out as an empty pair of
		/// tags.
		/// </summary>
		private string CreatePostXmlDataGenericNodes(XmlNode xmlNode)
		{
			StringBuilder X = new StringBuilder();

			foreach (XmlNode node in xmlNode.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					X.Append("<" + node.Name + ">");
					if (node.HasChildNodes)
					{
						X.Append(this.CreatePostXmlDataGenericNodes(node));
					}

					X.Append("</" + node.Name + ">");
				}
				else if (node.NodeType == XmlNodeType.Text)
				{
					X.Append(node.InnerText);
				}
			}

			return X.ToString();
		}

		/// <summary>
		/// Rebuilds the date and time body entirely from the cached SystemDateAndTime and runs even
		/// when there are no parameters. DateTimeType, DaylightSavings and TimeZone/TZ are
		/// required, and if any one is absent the result is an empty string.
		/// </summary>
		private string CreatePostXmlDataSystemDateAndTime(OnvifDevice device, OnvifDevice.OnvifOperation operation)
		{
			OnvifDevice.OnvifOperation OV = device.GetOnvifOperation(OnvifTools.ConvertSetToGetServiceOperationString(operation.ServiceOperationString));
			if (OV == null || OV.XmlDocResponse == null)
			{
				return("");
			}

			XmlNode date = OnvifTools.GetNode(OV.XmlDocResponse.ChildNodes, "SystemDateAndTime", true);
			if (date == null)
			{
				return "";
			}

			XmlNode date_time_type = OnvifTools.GetNode(date.ChildNodes, "DateTimeType");
			if (date_time_type == null)
			{
				return "";
			}

			XmlNode daylight_savings = OnvifTools.GetNode(date.ChildNodes, "DaylightSavings");
			if (daylight_savings == null)
			{
				return "";
			}

			XmlNode timezone = OnvifTools.GetNode(date.ChildNodes, "TimeZone/TZ");
			if (timezone == null)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();

			sb.Append(CreateXmlNode("tds:DateTimeType", date_time_type.InnerText));
			sb.Append(CreateXmlNode("tds:DaylightSavings", daylight_savings.InnerText));
			sb.Append("<tds:TimeZone>");
			sb.Append(CreateXmlNode("tt:TZ", timezone.InnerText));
			sb.Append("</tds:TimeZone>");

			// UTCDateTime is sent only when DateTimeType is exactly "Manual". Each of the six
			// fields is required, Time (Hour, Minute, Second) before Date (Year, Month, Day), and
			// the first missing field discards the partly built body.
			if (date_time_type.InnerText == "Manual")
			{
				XmlNode utc_date = OnvifTools.GetNode(date.ChildNodes, "UTCDateTime");
				if (utc_date == null)
				{
					return "";
				}

				sb.Append("<tds:UTCDateTime>");

				sb.Append("<tt:Time>");

				XmlNode val = OnvifTools.GetNode(utc_date.ChildNodes, "Time/Hour");
				if (val == null)
				{
					return "";
				}
				sb.Append(CreateXmlNode("tt:Hour", val.InnerText));

				val = OnvifTools.GetNode(utc_date.ChildNodes, "Time/Minute");
				if (val == null)
				{
					return "";
				}
				sb.Append(CreateXmlNode("tt:Minute", val.InnerText));

				val = OnvifTools.GetNode(utc_date.ChildNodes, "Time/Second");
				if (val == null)
				{
					return "";
				}
				sb.Append(CreateXmlNode("tt:Second", val.InnerText));

				sb.Append("</tt:Time>");

				sb.Append("<tt:Date>");

				val = OnvifTools.GetNode(utc_date.ChildNodes, "Date/Year");
				if (val == null)
				{
					return "";
				}
				sb.Append(CreateXmlNode("tt:Year", val.InnerText));

				val = OnvifTools.GetNode(utc_date.ChildNodes, "Date/Month");
				if (val == null)
				{
					return "";
				}
				sb.Append(CreateXmlNode("tt:Month", val.InnerText));

				val = OnvifTools.GetNode(utc_date.ChildNodes, "Date/Day");
				if (val == null)
				{
					return "";
				}
				sb.Append(CreateXmlNode("tt:Day", val.InnerText));

				sb.Append("</tt:Date>");


				sb.Append("</tds:UTCDateTime>");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds one tds:User from the dictionary attached to the first parameter. Username and
		/// the UserLevel key are required. Password is optional. An empty UserLevel is filled from
		/// the cached Device/GetUsers response.
		/// </summary>
		private string CreatePostXmlDataSetUser(OnvifDevice device, OnvifDevice.OnvifOperation operation)
		{
			if (operation.Params.Count == 0)
			{
				return "";
			}

			if (operation.Params[0].Attachment == null)
			{
				return "";
			}

			// The attachment must be a Dictionary<string, string>; any other type makes this cast
			// throw.
			Dictionary<string, string> userParm = (Dictionary<string, string>)operation.Params[0].Attachment;
			if (userParm == null)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();

			sb.Append("<tds:User>");
			if(!userParm.ContainsKey("Username"))
			{
				return "";
			}
			sb.Append(CreateXmlNode("tt:Username", userParm["Username"]));

			string val = "";
			// A password equal to this marker is left out, so the body then has no Password
			// element.
			if (userParm.TryGetValue("Password", out val) && val != "####_NO_PASSWORD_SET_####")
			{
				sb.Append(CreateXmlNode("tt:Password", val));
			}
			if (userParm.TryGetValue("UserLevel", out val))
			{
				// An empty level is looked up in the cached user list. Within each User, a
				// Username that differs breaks out of that user, and the first UserLevel after a
				// matching Username is taken. Example: users admin/Administrator and guest/User
				// with requested Username guest give val "User".
				if(val.Length == 0)
				{
					OnvifDevice.OnvifOperation OV = device.GetOnvifOperation("Device/GetUsers");
					if (OV != null && OV.XmlDocResponse != null)
					{
						XmlNode? response = OV.Response;
						if (response != null)
						{
							foreach (XmlNode node in response.ChildNodes)
							{
								if (node.LocalName == "User")
								{
									bool found = false;
									foreach (XmlNode child in node.ChildNodes)
									{
										if (child.LocalName == "Username")
										{
											if(child.InnerText != userParm["Username"])
											{
												break;
											}

											found = true;
										}
										else if (child.LocalName == "UserLevel")
										{
											if (found)
											{
												val = child.InnerText;
												break;
											}
										}
									}
								}

								// The search stops at the first user that yields a level. If none
								// matches, val stays empty and an empty tt:UserLevel is still
								// sent.
								if(val.Length > 0)
								{
									break;
								}
							}
						}
					}
				}

				sb.Append(CreateXmlNode("tt:UserLevel", val));
			}
			else
			{
				return "";
			}
			sb.Append("</tds:User>");
			return sb.ToString();
		}

		/// <summary>
		/// Sends the relay token and its Mode, DelayTime and IdleState. All three keys must be in
		/// the attachment. The relay must be found by token in the cached Device/GetRelayOutputs
		/// response, or the result is an empty string.
		/// </summary>
		private string CreatePostXmlDataRelayOutputSettings(OnvifDevice device, OnvifDevice.OnvifOperation operation)
		{
			if (operation.Params.Count == 0)
			{
				return "";
			}

			if (operation.Params[0].Attachment == null)
			{
				return "";
			}

			Dictionary<string, string> relayParm = (Dictionary<string, string>)operation.Params[0].Attachment;
			if (relayParm == null)
			{
				return "";
			}

			if (!relayParm.ContainsKey("Token"))
			{
				return "";
			}

			OnvifDevice.OnvifOperation OV = device.GetOnvifOperation("Device/GetRelayOutputs");
			if (OV == null)
			{
				return "";
			}

			XmlNode? response = OV.Response;
			if (response == null) 
			{
				return "";
			}

			XmlNode? properties = null;
			// The first RelayOutputs entry whose token attribute equals the attached Token is
			// chosen. If that entry has no Properties, the search still ends and properties stays
			// null.
			foreach (XmlNode node in response.ChildNodes)
			{
				if (node.LocalName == "RelayOutputs")
				{
					XmlNode? tok = node.Attributes.GetNamedItem("token");
					if(tok != null && tok.InnerText == relayParm["Token"])
					{
						properties = OnvifTools.GetNode(node.ChildNodes, "Properties");
						break;
					}
				}
			}

			if(properties == null)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();
			// In this body the token is a separate tds:RelayOutputToken element placed before
			// tds:Properties.
			sb.Append(CreateXmlNode("tds:RelayOutputToken", relayParm["Token"]));
			sb.Append("<tds:Properties>");

			string val = "";
			XmlNode? currentNode = null;

			// The marker replaces a field with this relay's cached value. Example: Mode
			// "####_MULTIPLE_####" with cached Mode "Bistable" sends tt:Mode Bistable. Any other
			// value, including an empty one, is sent as given.
			if (relayParm.TryGetValue("Mode", out val))
			{
				if (val == "####_MULTIPLE_####")
				{
					currentNode = OnvifTools.GetNode(properties.ChildNodes, "Mode");
					if (currentNode == null)
					{
						return "";
					}

					val = currentNode.InnerText;
				}

				sb.Append(CreateXmlNode("tt:Mode", val));
			}
			else
			{
				return "";
			}
			if (relayParm.TryGetValue("DelayTime", out val))
			{
				if (val == "####_MULTIPLE_####")
				{
					currentNode = OnvifTools.GetNode(properties.ChildNodes, "DelayTime");
					if (currentNode == null)
					{
						return "";
					}

					val = currentNode.InnerText;
				}

				sb.Append(CreateXmlNode("tt:DelayTime", val));
			}
			else
			{
				return "";
			}
			if (relayParm.TryGetValue("IdleState", out val))
			{
				if (val == "####_MULTIPLE_####")
				{
					currentNode = OnvifTools.GetNode(properties.ChildNodes, "IdleState");
					if (currentNode == null)
					{
						return "";
					}

					val = currentNode.InnerText;
				}

				sb.Append(CreateXmlNode("tt:IdleState", val));
			}
			else
			{
				return "";
			}
			sb.Append("</tds:Properties>");

			return sb.ToString();
		}

		/// <summary>
		/// Sends the token and logical state straight from the attachment without reading the
		/// cache. Both keys are read by indexer, so if either is missing KeyNotFoundException is
		/// thrown.
		/// </summary>
		private string CreatePostXmlDataRelayOutputState(OnvifDevice device, OnvifDevice.OnvifOperation operation)
		{
			if (operation.Params.Count == 0)
			{
				return "";
			}

			if (operation.Params[0].Attachment == null)
			{
				return "";
			}

			Dictionary<string, string> relayParm = (Dictionary<string, string>)operation.Params[0].Attachment;
			if (relayParm == null)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();
			sb.Append(CreateXmlNode("tds:RelayOutputToken", relayParm["RelayOutputToken"]));
			sb.Append(CreateXmlNode("tds:LogicalState", relayParm["LogicalState"]));

			return sb.ToString();
		}

		/// <summary>
		/// Merges edited Type, Name and TTL parameters with the cached DynamicDNSInformation. An
		/// edited field is written even when its value is empty. An unedited field with no cached
		/// value is left out.
		/// </summary>
		private string CreatePostXmlDataDynamicDNS(OnvifDevice device, OnvifDevice.OnvifOperation operation)
		{
			if (operation.Params.Count == 0)
			{
				return "";
			}

			OnvifDevice.OnvifOperation OV = device.GetOnvifOperation(OnvifTools.ConvertSetToGetServiceOperationString(operation.ServiceOperationString));
			if (OV == null || OV.XmlDocResponse == null)
			{
				return("");
			}

			XmlNode DDNS = OnvifTools.GetNode(OV.XmlDocResponse.ChildNodes, "DynamicDNSInformation", true);
			if (DDNS == null)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();

			// nodes starts with all three names and loses each name a parameter edits. After the
			// loop it holds the fields that still need a cached value. A later parameter with the
			// same suffix overwrites an earlier one in edited.
			HashSet<string> nodes = new HashSet<string>();
			nodes.Add("Type");
			nodes.Add("Name");
			nodes.Add("TTL");
			Dictionary<string, string> edited = new Dictionary<string, string>();

			foreach (DeviceValueRequest param in operation.Params)
			{
				// Edited values are collected here and written with the cached fallbacks in
				// Type, Name, TTL order.
				if (param.Path.EndsWith("/Type"))
				{
					edited["Type"] = param.Value;
					nodes.Remove("Type");
				}
				else if (param.Path.EndsWith("/Name"))
				{
					edited["Name"] = param.Value;
					nodes.Remove("Name");
				}
				else if (param.Path.EndsWith("/TTL"))
				{
					edited["TTL"] = param.Value;
					nodes.Remove("TTL");
				}
			}

			// Example: one parameter ending in /TTL with value t, a cached Type "ClientUpdates"
			// and an empty cached Name give
			// <tds:Type>ClientUpdates</tds:Type><tds:TTL>t</tds:TTL>.
			foreach (string node in new string[] { "Type", "Name", "TTL" })
			{
				if (!nodes.Contains(node))
				{
					sb.Append(CreateXmlNode("tds:" + node, edited[node]));
					continue;
				}
				string val = OnvifTools.GetValue(DDNS, node);
				if (val.Length > 0)
				{
					sb.Append(CreateXmlNode("tds:" + node, val));
				}
			}

			return sb.ToString();
		}
	}
}
