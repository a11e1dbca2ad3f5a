/*
 * Static helpers for reading, editing and building ONVIF SOAP XML. Lookups go through GetNode with
 * slash-separated paths matched by LocalName, so prefixes are ignored; a segment may carry a
 * [@name="value"] filter, and a trailing '@name' step is resolved by GetValue and SetValue after
 * the owner element has been found. String helpers split 'onvif:/Service/Operation/params' paths
 * and swap Get and Set in the operation name. TryGetErrorMessage turns a SOAP fault into
 * translated text, and CreateControlXML maps a schema item's element type to dynamic-layout
 * control markup. The class holds no state and every method is static.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using CmLog = Britetec.VidosLite.ConfigManager.Logging.CmLog;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
	public class OnvifTools
	{
		#region Utility

		/// <summary>
		/// Looks the text up under the "OnvifTools" context; it is used for the labels in SOAP
		/// fault messages.
		/// </summary>
		private static string tr(string text)
		{
			return Translator.Translate("OnvifTools", text);
		}

		/// <summary>
		/// Reparses the XML and writes it back out with indentation; null or empty input gives an
		/// empty string.
		/// </summary>
		public static string GetFormattedXmlString(string xml)
		{
			if (xml == null || xml.Length == 0)
				return "";

			XmlDocument doc = new XmlDocument();

			try
			{
				doc.LoadXml(xml);

				StringWriter s = new StringWriter();

				XmlTextWriter writer = new XmlTextWriter(s);
				writer.Formatting = Formatting.Indented;
				doc.Save(writer);
				writer.Close();

				return s.ToString();
			}
			catch (Exception ex)
			{
				CmLog.Log(LoggingType.Error, "OnvifTools.GetFormattedXmlString: " + ex.Message);
			}

			// Reached only after a parse or write error has been logged, so the caller gets the
			// original text back.
			return xml;
		}

		/// <summary>
		/// Finds the first IPv6 address of the device's network interfaces.
		/// </summary>
		public static bool GetAnyIPv6Address(OnvifDevice device, ref string address, ref string prefixLength)
		{
			// Reads the response held by the device's "Device/GetNetworkInterfaces" operation; the
			// ref arguments stay untouched whenever false is returned.
			OnvifDevice.OnvifOperation operation = device.GetOnvifOperation("Device/GetNetworkInterfaces");

			if (operation != null && operation.XmlDocResponse != null)
			{
				XmlNode response = operation.Response;

				if (response != null)
				{
					// GetNode returns the Config of the first interface that has an IPv6/Config
					// element; if that Config has no matching child, later interfaces are not
					// tried.
					XmlNode config = GetNode(response.ChildNodes, "NetworkInterfaces/IPv6/Config");

					if (config != null)
					{
						foreach (XmlNode node in config.ChildNodes)
						{
							if (node.LocalName == "Manual" || node.LocalName == "LinkLocal" || node.LocalName == "FromDHCP" || node.LocalName == "FromRA")
							{
								// The first child in document order with one of the four names
								// wins; a missing Address or PrefixLength gives an empty string,
								// but true is still returned.
								address = GetValue(node, "Address");
								prefixLength = GetValue(node, "PrefixLength");
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the service part of a path like 'onvif:/Device/GetWsdlUrl'.
		/// </summary>
		public static string GetServiceFromOnvifPath(string path)
		{
			// Splitting 'onvif:/Device/GetWsdlUrl' on '/' gives 'onvif:', 'Device' and
			// 'GetWsdlUrl', so the service is the second token; a path with fewer than three
			// tokens or another scheme gives an empty string.
			if (path.Length == 0)
				return "";

			string[] p = path.Split("/".ToCharArray(), 4);

			if (p == null || p.Length < 3)
				return "";

			if (p[0] != "onvif:")
				return "";

			return p[1];
		}

		/// <summary>
		/// Recursively finds the first node with particular name.
		/// </summary>
		public static XmlNode GetNode(XmlNodeList xmlNodeList, string path)
		{
			if (xmlNodeList == null || xmlNodeList.Count == 0)
				return null;

			// An attribute step can only follow an element, so a path that starts with '@' finds
			// nothing.
			if (path.StartsWith("@"))
				return null;

			// Only the first segment is split off; the rest, e.g. 'GetWsdlUrl/Service' from
			// 'Device/GetWsdlUrl/Service', is handed to the recursive call.
			string[] levels = path.Split("/".ToCharArray(), 2);

			if (levels == null || levels.Length == 0)
				return null;

			string[] attr = null;

			// Because i must be > 0, the filter needs a name before it; a segment that starts with
			// '[@' is compared literally.
			int i = levels[0].IndexOf("[@");

			if (i > 0)
				// has attribute specified, for example: <service role="7">...</service> in the "Device/GetWsdlUrl/Service[@role=\"7\"]" path
			{
				try
				{
					// For 'Service[@role="7"]' the text after '[@' is 'role="7"]', which splits
					// into 'role' and '"7"]'; trimming the first character and the last two then
					// leaves '7'.
					attr = levels[0].Substring(i + 2).Split("=".ToCharArray());

					if (attr != null && attr.Length == 2)
					{
						// remove " from [@instance="0"]
						if (attr[1].Length > 3)
							attr[1] = attr[1].Substring(1, attr[1].Length - 3);

						// remove attribute part from path level.
						levels[0] = levels[0].Substring(0, i);
					}
					else
						attr = null;
				}
				catch
				{
					// When the split does not give exactly two parts, the filter is dropped but
					// the segment keeps its '[@...' text, so no LocalName will match it.
					attr = null;
				}
			}

			// If a recursive search under a matching node fails, the loop goes on to later
			// siblings with the same name.
			foreach (XmlNode node in xmlNodeList)
				if (node.LocalName == levels[0])
				{
					if (levels.Length == 1)
					// only one level remaining
					{
						if (attr != null)
						// with attribute
						{
							if (GetAttribute(node, attr[0]) == attr[1])
								return node;
							else
								continue; // not found, can only be multiple <service> nodes at the same level 
						}
						else
						// without attribute
							return node;
					}
					else
					// multiple (sub)levels remaining
					{
						// A remaining '@name' step ends the element walk here; the caller reads
						// the attribute from the returned node.
						if (levels[1].StartsWith("@"))
							return node;
						else // recursive call
						{
							XmlNode resNode = GetNode(node.ChildNodes, levels[1]);

							if (resNode != null)
								return resNode;
						}
					}
				}

			// Not found.
			return null;
		}

		// simple helper to create a node and missing nodes, when the path does not exist. Only works for path with elements.
		public static XmlNode GetOrCreateNode(XmlNode parent, string path, string prefix, string _namespace)
		{
			// For 'A/B/C', A and then B are found or created one level at a time, each step
			// recursing with a single name, before C is looked up under B.
			string[] tokens = path.Split(new char[] { '/' });
			string nodeName = tokens[tokens.Length - 1];
			// make sure that there are nodes existing for the path
			if (tokens.Length > 1)
			{
				for (int i = 0; i < tokens.Length - 1; i++)
					parent = GetOrCreateNode(parent, tokens[i], prefix, _namespace);
			}
			XmlNode result = GetChild(parent, nodeName);
			if (result == null)
			{
				// it does not exist, we should ascertain its creation				
				result = parent.AppendChild(parent.OwnerDocument.CreateElement(prefix, nodeName, _namespace));
			}
			return result;
		}

		public static XmlNode GetOrCreateNode(XmlNode parent, string path)
		{
			// New elements copy the prefix and namespace of the parent's first child, or of the
			// parent itself when it has no children.
			XmlNode fc = (parent.FirstChild != null) ? parent.FirstChild : parent;
			return GetOrCreateNode(parent, path, fc.Prefix, fc.NamespaceURI);
		}

		public static XmlNode GetChild(XmlNode parent, string name)
		{
			// A leading '@' looks up an attribute through the indexer, which gives null when it is
			// absent; otherwise the first child with that LocalName is returned.
			if (name[0] == '@')
				return parent.Attributes[name.Substring(1)];
			else
			{
				foreach (XmlNode node in parent.ChildNodes)
				{
					if (node.LocalName == name)
						return node;
				}
			}
			return null;
		}

		public static void OrderNodes(XmlNode parent, string[] order)
		{
			// Groups the children by LocalName, keeping document order within each group, so that
			// the groups can be re-appended in the requested order.
			Dictionary<string, List<XmlNode>> childNodes = new Dictionary<string, List<XmlNode>>();
			XmlAttribute[] attributes = new XmlAttribute[parent.Attributes.Count];
			// The attributes are copied out first because RemoveAll clears attributes as well as
			// children; they are appended back at the end.
			parent.Attributes.CopyTo(attributes, 0);

			foreach (XmlNode node in parent.ChildNodes)
			{
				if (!childNodes.ContainsKey(node.LocalName))
					childNodes.Add(node.LocalName, new List<XmlNode>());
				childNodes[node.LocalName].Add(node);
			}
			parent.RemoveAll(); // remove all previous elements

			// Children whose names are not listed in order are not re-appended, so they are no
			// longer under the parent afterwards.
			foreach (string name in order)
			{
				List<XmlNode> value;
				if (childNodes.TryGetValue(name, out value))
					foreach (XmlNode child in value)
						parent.AppendChild(child); // append them in the order
			}

			foreach (XmlAttribute attr in attributes)
				parent.Attributes.Append(attr);
		}

		/// <summary>
		/// Depth-first and pre-order: each node is tested before its descendants, and a node's
		/// whole subtree is searched before its next sibling.
		/// </summary>
		public static XmlNode GetNode(XmlNodeList xmlNodeList, string nodeName, bool recursive)
		{
			if (xmlNodeList == null || xmlNodeList.Count == 0)
				return null;

			foreach (XmlNode node in xmlNodeList)
			{
				if (node.LocalName == nodeName)
					return node;
				else if (recursive)
				{
					XmlNode foundNode = OnvifTools.GetNode(node.ChildNodes, nodeName, true);
					if (foundNode != null)
						return foundNode;
				}
			}

			return null;
		}

		/// <summary>
		/// Same search order as the name-only overload, but the node's attrName value must also
		/// equal attrValue; a missing attribute reads as '', so an empty attrValue matches nodes
		/// that lack the attribute.
		/// </summary>
		public static XmlNode GetNode(XmlNodeList xmlNodeList, string nodeName, string attrName, string attrValue, bool recursive)
		{
			if (xmlNodeList == null || xmlNodeList.Count == 0)
				return null;

			foreach (XmlNode node in xmlNodeList)
			{
				if (node.LocalName == nodeName && attrValue == OnvifTools.GetAttribute(node, attrName))
					return node;
				else if (recursive)
				{
					XmlNode foundNode = OnvifTools.GetNode(node.ChildNodes, nodeName, attrName, attrValue, true);
					if (foundNode != null)
						return foundNode;
				}
			}

			return null;
		}

		/// <summary>
		/// Only the entries of the list itself are checked, with no recursion. index is zero-based
		/// among the matches: index 1 returns the second match, and a negative index returns the
		/// first.
		/// </summary>
		public static XmlNode GetNode(XmlNodeList xmlNodeList, string nodeName, string attrName, string attrValue, int index)
		{
			if (xmlNodeList == null || xmlNodeList.Count == 0)
				return null;

			foreach (XmlNode node in xmlNodeList)
			{
				if (node.LocalName == nodeName && attrValue == OnvifTools.GetAttribute(node, attrName))
				{
					--index;
					if (index < 0)
						return node;
				}
			}

			return null;
		}

		public static string GetValue(XmlNode xmlNode, string path)
		{
			if (xmlNode == null || path.Length == 0)
				return "";

			XmlNode n = OnvifTools.GetNode(xmlNode.ChildNodes, path);

			if (n == null)
				return "";

			string[] tokens = path.Split("/".ToCharArray());

			if (tokens != null && tokens.Length > 0 && tokens[tokens.Length - 1].StartsWith("@"))
				return GetAttribute(n, tokens[tokens.Length - 1].Substring(1));
			else
				return n.InnerText;
		}

		public static string GetValue(XmlNodeList xmlNodes, string path)
		{
			XmlNode n = OnvifTools.GetNode(xmlNodes, path);

			if (n == null)
				return "";

			return n.InnerXml;
		}

		/// <summary>
		/// GetNamedItem matches the qualified name, so a prefixed attribute must be asked for with
		/// its prefix; a missing attribute or an empty name gives ''.
		/// </summary>
		public static string GetAttribute(XmlNode xmlNode, string name)
		{
			if (xmlNode == null || xmlNode.Attributes == null || xmlNode.Attributes.Count == 0 || name.Length == 0)
				return "";

			XmlNode node = xmlNode.Attributes.GetNamedItem(name);

			if (node != null)
				return node.Value;

			return "";
		}

		public static XmlNode GetAttributeNode(XmlNode xmlNode, string name)
		{
			if (xmlNode == null || xmlNode.Attributes == null || xmlNode.Attributes.Count == 0 || name.Length == 0)
				return null;

			return xmlNode.Attributes.GetNamedItem(name);
		}

		/// <summary>
		/// Joins every attribute, namespace declarations included, as name="value" separated by
		/// single spaces.
		/// </summary>
		public static string GetAttributesString(XmlNode xmlNode)
		{
			if (xmlNode == null || xmlNode.Attributes == null || xmlNode.Attributes.Count == 0)
				return "";

			StringBuilder attrStr = new StringBuilder();

			foreach (XmlNode attr in xmlNode.Attributes)
			{
				if (attrStr.Length > 0)
					attrStr.Append(" ");
				attrStr.Append(string.Format("{0}=\"{1}\"", attr.Name, attr.Value));
			}

			return attrStr.ToString();
		}

		/// <summary>
		/// 'tt:Name' becomes 'Name'; only the first colon splits, and a name without a colon is
		/// returned unchanged.
		/// </summary>
		public static string GetNodeNameExcludedNamespace(string name)
		{
			string[] tokens = name.Split(":".ToCharArray(), 2);

			if (tokens.Length != 2)
				return name;

			return tokens[1];
		}

		/// <summary>
		/// Each segment loses everything up to its first colon, e.g. 'tds:Device/tt:Name' becomes
		/// 'Device/Name'.
		/// </summary>
		public static string GetPathExcludeNamespace(string path)
		{
			string[] nodes = path.Split("/".ToCharArray());
			StringBuilder output = new StringBuilder();

			foreach (string node in nodes)
			{
				string nameWithoutNamespace = node;
				int end = node.IndexOf(':');
				if (end >= 0)
					nameWithoutNamespace = node.Substring(end + 1);

				if (output.Length > 0)
					output.Append("/");
				output.Append(nameWithoutNamespace);
			}

			return output.ToString();
		}

		/// <summary>
		/// Collect all namespaces in document element and build a dictionary ('prefix', 'namespace URI').
		/// </summary>
		public static Dictionary<string, string> GetNodeNamespaces(XmlNode node)
		{
			if (node == null)
				return null;

			Dictionary<string, string> namespaces = new Dictionary<string, string>();

			// Only this node's own attributes are read, not those of its ancestors; a default
			// 'xmlns' declaration has no colon and is not added.
			foreach (XmlAttribute attr in node.Attributes)
			{
				if (attr.Name.StartsWith("xmlns:"))
				{
					string prefix = attr.Name.Substring(6);
					if (!namespaces.ContainsKey(prefix))
						namespaces.Add(prefix, attr.Value);
				}
			}

			return namespaces;
		}


		/// <summary>
		/// Convert string representation of onvifTypes like VideoProfilesType to valuemap.
		/// Specification: onvifTypes shortly. It is a space delimited list of strings each of which can take one at a time of the lists values.
		/// </summary>
		public static string GetCapsListValuemap(string list)
		{
			// E.g. 'H264 JPEG' becomes 'H264=H264|JPEG=JPEG'; two spaces in a row give an empty
			// '=' entry.
			if (string.IsNullOrEmpty(list))
				return "";

			string output = "";

			foreach (string item in list.Split(' '))
			{
				if (output.Length > 0)
					output += "|";

				output += item + "=" + item;
			}

			return output;
		}


		/// <summary>
		/// Recursively finds the first node with particular id and set its value.
		/// </summary>
		public static bool SetValue(XmlNode xmlNode, string path, string val)
		{
			// The path is resolved as in GetValue. A trailing '@name' updates an existing
			// attribute; otherwise InnerText is replaced, which also removes any child elements.
			if (xmlNode == null || path.Length == 0)
				return false;

			XmlNode n = OnvifTools.GetNode(xmlNode.ChildNodes, path);

			if (n == null)
				return false;

			string[] tokens = path.Split("/".ToCharArray());

			if (tokens != null && tokens.Length > 0 && tokens[tokens.Length - 1].StartsWith("@"))
				return SetAttribute(n, tokens[tokens.Length - 1].Substring(1), val);
			else
				n.InnerText = val;

			return true;
		}

		/// <summary>
		/// Matches the qualified Name and never adds a new attribute, so false also means the node
		/// has no attribute of that name.
		/// </summary>
		public static bool SetAttribute(XmlNode xmlNode, string name, string val)
		{
			if (xmlNode == null || xmlNode.Attributes == null || xmlNode.Attributes.Count == 0 || name.Length == 0)
				return false;

			foreach (XmlAttribute attr in xmlNode.Attributes)
				if (attr.Name == name)
				{
					attr.Value = val;
					return true;
				}

			return false;
		}

		public static string TryGetErrorMessage(OnvifDevice.OnvifOperation onvifOperation)
		{
			if (onvifOperation == null || onvifOperation.XmlDocResponse == null)
				return "";

			// The search starts at the document's children and matches by LocalName, so any SOAP
			// prefix works; the Fault node found here is then read by the overload below.
			XmlNode f = OnvifTools.GetNode(onvifOperation.XmlDocResponse.ChildNodes, "Envelope/Body/Fault");

			if (f == null)
				return "";

			return TryGetErrorMessage(f);

		}

		/// <summary>
		/// Takes either an Envelope, in which Body/Fault is found here, or a Fault node itself, and
		/// collects its Code, Subcode, Reason and Detail text in the SOAP 1.2 fault layout.
		/// </summary>
		public static string TryGetErrorMessage(XmlNode node)
		{
			if (node == null)
				return "";

			StringBuilder msg = new StringBuilder();

			if (node.ChildNodes != null)
			{
				XmlNode bodyNode = null;

				// Stops at the first Body that contains a Fault; if none is found, the given node
				// itself is read as the fault.
				foreach (XmlNode n in node.ChildNodes)
				{
					// Newer Onvif implementation are using envelop/body/fault.
					if (n.LocalName == "Body" && n.ChildNodes != null)
					{
						foreach (XmlNode b in n.ChildNodes)
						{
							if (b.LocalName == "Fault")
							{
								bodyNode = b;
								break;
							}
						}
					}

					if (bodyNode != null)
						break;
				}
				// Also try to dig into Fault node first if exist. 
				if (bodyNode == null)
					bodyNode = node;

				foreach (XmlNode n in bodyNode.ChildNodes)
				{
					if (n.LocalName == "Code")
					{
						if (n.ChildNodes != null)
							foreach (XmlNode c in n.ChildNodes)
							{
								if (c.LocalName == "Value")
									msg.Append("\n" + tr("Code:") + " " + c.InnerText);
								else if (c.LocalName == "Subcode" && c.ChildNodes != null)
									foreach (XmlNode c1 in c.ChildNodes)
									{
										if (c1.LocalName == "Value")
											msg.Append("\n" + tr("Subcode:") + " " + c1.InnerText);
										else if (c1.LocalName == "Subcode")
										{
											XmlNode subCode = OnvifTools.GetNode(c1.ChildNodes, "Value", true);
											if (subCode != null)
												msg.Append("\n" + tr("Subcode:") + " " + subCode.InnerText);
										}
									}
							}
					}
					else if (n.LocalName == "Reason")
					{
						XmlNode reason = OnvifTools.GetNode(n.ChildNodes, "Text", true);
						if (reason != null)
							msg.Append("\n" + tr("Reason:") + " " + reason.InnerText);

					}
					else if (n.LocalName == "Detail")
					{
						// Detail adds text only when it contains a Text element somewhere below
						// it; any other detail content is ignored.
						XmlNode reason = OnvifTools.GetNode(n.ChildNodes, "Text", true);
						if (reason != null)
							msg.Append("\n" + tr("Detail:") + " " + reason.InnerText);

					}
				}
			}

			// Each part starts with '\n', so the result reads like 'SOAP error.\nCode: ...' in
			// translated form; when no part was found the result is ''.
			if (msg.Length > 0)
				msg.Insert(0, tr("SOAP error."));

			return msg.ToString(); ;
		}

		/// <summary>
		/// Sets the 'Set' operation action into url path
		/// Example: Device/GetWsdlUrl => Device/SetWsdlUrl
		/// </summary>
		public static string SetSetOperationAction(string url)
		{
			if (url.Length == 0)
				return "";

			// 'onvif:/Device/GetWsdlUrl' gives the tokens 'onvif:', 'Device' and 'GetWsdlUrl' and
			// becomes 'onvif:/Device/SetWsdlUrl'; an operation that does not start with Get gets
			// 'Set' in front, e.g. 'Foo' becomes 'SetFoo'. Because the split stops at four tokens,
			// any parameters stay in the last token and are rejoined unchanged.
			string[] tokens = url.Split("/".ToCharArray(), 4);

			if (tokens == null || tokens.Length < 3)
				return url;

			if (tokens[0] != "onvif:")
				return url;

			if (tokens[2].StartsWith("Set"))
				return url;

			if (tokens[2].StartsWith("Get"))
				tokens[2] = "S" + tokens[2].Substring(1);
			else
				tokens[2] = "Set" + tokens[2];			

			StringBuilder newUrl = new StringBuilder();

			foreach (string t in tokens)
			{
				if (newUrl.Length > 0)
					newUrl.Append("/");
				newUrl.Append(t);
			}

			return newUrl.ToString();
		}

		/// <summary>
		/// Parses a url like '/Device/GetWsdlUrl/capabilities=ABCD,syss=AD'
		/// </summary>
		/// <returns>true if parsing succeed.</returns>
		public static bool ParseOnvifPath(string path, out string service, out string operation, out string _params)
		{
			// The outputs are cleared first, so they are empty on each early false return.
			service = operation = _params = string.Empty;

			if (path.Length == 0)
				return false;

			// E.g. 'onvif:/Device/GetWsdlUrl/capabilities=ABCD,syss=AD' gives service 'Device',
			// operation 'GetWsdlUrl' and params 'capabilities=ABCD,syss=AD'; the limit of four
			// tokens keeps any further slashes inside the params.
			string[] p = path.Split("/".ToCharArray(), 4);

			if (p == null || p.Length < 3)
				return false;

			if (p[0] != "onvif:")
				return false;

			service = p[1];
			operation = p[2];
			_params = p.Length > 3 ? p[3] : "";

			if (service.Length == 0 || operation.Length == 0)
				return false;

			return true;
		}

		public static int ParseTime(string time)
		{
			// http://www.w3.org/TR/xmlschema-2/#duration (used by onvif)
			if (time == null || time.Length == 0)   
				return 0;

			// Null or empty input gives 0, text that is not a valid duration gives -1, and
			// otherwise the whole seconds are kept by truncation, e.g. 'PT1M30.5S' gives 90.
			int seconds = -1;
			try
			{
				seconds = (int)XmlConvert.ToTimeSpan(time).TotalSeconds;
			}
			catch { }

			return seconds;
		}

		/// <summary>
		/// Appends to the caller's list without clearing it; 'a,,b' with ',' adds an empty middle
		/// item.
		/// </summary>
		public static void ParseSetListItems(List<string> list, char delimiter, string sItems)
		{
			if (!string.IsNullOrEmpty(sItems))
			{
				string[] strItems = sItems.Split(new char[] { delimiter });
				foreach (string strItem in strItems)
					list.Add(strItem);
			}
		}

		/// <summary>
		/// Splits the same way as ParseSetListItems and converts each piece with
		/// GuardedConvert.ToInt32.
		/// </summary>
		public static void ParseSetListItemsInt(List<int> list, char delimiter, string sItems)
		{
			if (!string.IsNullOrEmpty(sItems))
			{
				string[] strItems = sItems.Split(new char[] { delimiter });
				foreach (string strItem in strItems)
					list.Add(GuardedConvert.ToInt32(strItem));
			}
		}

		public static RangeString ParseMinMaxStr(XmlNode node)
		{
			RangeString range = new RangeString();

			// Only direct Min and Max children are read; if either appears twice, the last one
			// wins.
			foreach (XmlNode item in node.ChildNodes)
			{
				if (item.LocalName == "Min")
					range.Min = item.InnerText;
				else if (item.LocalName == "Max")
					range.Max = item.InnerText;
			}

			return range;
		}

		/// <summary>
		/// With path 'Range' this reads the first 'Range/Min' and 'Range/Max' found by GetNode; a
		/// missing one leaves that field as a new RangeString has it.
		/// </summary>
		public static RangeString ParseMinMaxStr(XmlNodeList nodes, string path = null)
		{
			RangeString range = new RangeString();
			string pathPrefix = string.IsNullOrEmpty(path) ? "" : (path + "/");
			
			XmlNode node = OnvifTools.GetNode(nodes, pathPrefix + "Min");
			if (node != null)
				range.Min = node.InnerText;
				
			node = OnvifTools.GetNode(nodes, pathPrefix + "Max");
			if (node != null)
				range.Max = node.InnerText;

			return range;
		}

		/// <summary>
		/// Same lookup as ParseMinMaxStr, with each text converted through GuardedConvert.ToInt32.
		/// </summary>
		public static RangeInt ParseMinMaxInt(XmlNodeList nodes, string path = null)
		{
			RangeInt range = new RangeInt();
			string pathPrefix = string.IsNullOrEmpty(path) ? "" : path + "/";

			XmlNode node = OnvifTools.GetNode(nodes, pathPrefix + "Min");
			if (node != null)
				range.Min = GuardedConvert.ToInt32(node.InnerText);

			node = OnvifTools.GetNode(nodes, pathPrefix + "Max");
			if (node != null)
				range.Max = GuardedConvert.ToInt32(node.InnerText);

			return range;
		}
		
		/// <summary>
		/// The returned root belongs to a new XmlDocument, so it must be imported before it is
		/// added to another document; malformed text throws here.
		/// </summary>
		public static XmlNode CreateNode(string xml) 
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			
			return doc.DocumentElement;
		}
	
		public static string CreateStringXMLNode(string nodeNamespace, string nodeName, string innerText)
		{
			return string.Format("<{0}:{1}>{2}</{0}:{1}>", nodeNamespace, nodeName, innerText);
		}
		
		/// <summary>
		/// The attributes and inner text are inserted exactly as given, so they must already be
		/// valid XML.
		/// </summary>
		public static string CreateStringNode(string nodeNamespace, string nodeName, string attributes, string innerText)
		{
			string attrStr = !string.IsNullOrEmpty(attributes) ? " " + attributes : "";
			return string.Format("<{0}:{1}{2}>{3}</{0}:{1}>", nodeNamespace, nodeName, attrStr, innerText);
		}
	
		/// <summary>
		/// Returns 'name="value"', ready for CreateStringNode, or '' when the attribute is missing
		/// or empty.
		/// </summary>
		public static string GetCreateStringAttribute(XmlNode node, string attrName)
		{
			string attrValue = OnvifTools.GetAttribute(node, attrName);
			
			if (string.IsNullOrEmpty(attrValue))
				return "";
				
			return string.Format("{0}=\"{1}\"", attrName, attrValue);
		}

		/// <summary>
		/// Builds one dynamic-layout &lt;element&gt;: the element type picks the control and its
		/// type-specific attributes, and the caller's 'key=value' attributes are added after them.
		/// An element type not handled by the switch gives ''.
		/// </summary>
		public static string CreateControlXML(OnvifSchemaItem onvifSchemaItem, string id, string cid, string label, List<string> attributes)
		{
			ValueMapCreator vmc = new ValueMapCreator();
			string control = "";
			StringBuilder attrs = new StringBuilder();
			OnvifSchemaItemElementTypeEn elementType = onvifSchemaItem.ElementType;

			Dictionary<string, string> attributeDict = new Dictionary<string, string>();

			foreach (string attr in attributes)
			{
				// Each string is split at its first '='; a string without '=' or starting with one
				// is ignored, and a repeated key makes Dictionary.Add throw.
				int delim = attr.IndexOf('=');
				if (delim > 0)
				{
					var attrNamValue = new string[2];
					attrNamValue[0] = attr.Substring(0, delim);
					attrNamValue[1] = attr.Substring(delim + 1);
					attributeDict.Add(attrNamValue[0], attrNamValue[1]);
					// A valuemap turns any item that is not a StringList into an Enum combobox,
					// and the break stops parsing, so attributes listed after valuemap never reach
					// attributeDict.
					if (attrNamValue[0] == "valuemap" && elementType != OnvifSchemaItemElementTypeEn.StringList)
					{
						elementType = OnvifSchemaItemElementTypeEn.Enum;
						break;
					}
				}
			}

			switch(elementType)
			{
				case OnvifSchemaItemElementTypeEn.Decimal:
					control = "spinbox";
					// Decimal, Double and Float items get nine decimal places unless the caller
					// supplied decimalplaces.
					if (!attributeDict.ContainsKey("decimalplaces"))
						attrs.Append(" decimalplaces='9'");
					break;
				case OnvifSchemaItemElementTypeEn.Double:
					control = "spinbox";
					if (!attributeDict.ContainsKey("decimalplaces"))
						attrs.Append(" decimalplaces='9'");
					break;	
				case OnvifSchemaItemElementTypeEn.Float:
					control = "spinbox";
					if (!attributeDict.ContainsKey("decimalplaces"))
						attrs.Append(" decimalplaces='9'");
					break;
				case OnvifSchemaItemElementTypeEn.Integer:
				case OnvifSchemaItemElementTypeEn.Int:
					control = "spinbox";
					// Integer types pass the raw attribute list and the matching type code to
					// DynUtil for their minval and maxval attributes.
					attrs.Append(DynUtil.ComposeMinvalMaxvalAttributes(TypeCode.Int32, attributes));
					break;
				case OnvifSchemaItemElementTypeEn.UnsignedInt:
					control = "spinbox";
					attrs.Append(DynUtil.ComposeMinvalMaxvalAttributes(TypeCode.UInt32, attributes));
					break;
				case OnvifSchemaItemElementTypeEn.Short:
					control = "spinbox";
					attrs.Append(DynUtil.ComposeMinvalMaxvalAttributes(TypeCode.Int16, attributes));
					break;
				case OnvifSchemaItemElementTypeEn.UnsignedShort:
					control = "spinbox";
					attrs.Append(DynUtil.ComposeMinvalMaxvalAttributes(TypeCode.UInt16, attributes));
					break;
				case OnvifSchemaItemElementTypeEn.Duration:
					control = "textbox";
					attrs.Append("unit='ISO 8601 Duration'");
					break;
				case OnvifSchemaItemElementTypeEn.String:
					if (!string.IsNullOrEmpty(onvifSchemaItem.ReplaceDefaultDynControl))
						control = onvifSchemaItem.ReplaceDefaultDynControl;
					else
						control = "textbox";
					break;
				case OnvifSchemaItemElementTypeEn.Enum:
					control = "combobox";
					// Schema values fill the valuemap only when the caller gave none; a caller's
					// valuemap is copied later from attributeDict.
					if (onvifSchemaItem.Values.Count > 0 && !attributeDict.ContainsKey("valuemap"))
					{
						foreach (string value in onvifSchemaItem.Values)
							vmc.Add(value);

						attrs.Append("valuemap='" + vmc.Create(vmc.GetMaxCount()) + "'");
					}
					break;
				case OnvifSchemaItemElementTypeEn.Boolean:
					control = "checkbox";					
					break;
				case OnvifSchemaItemElementTypeEn.StringList:
					control = "setbox";
					break;				
			default:
					return "";
			}

			// Caller attributes are copied after the type-specific ones. minval and maxval are
			// skipped when already produced above, for items named 'duration', or when they do not
			// parse as an integer once single quotes are trimmed, e.g. "'10'" passes and "'abc'"
			// is dropped.
			foreach (KeyValuePair<string, string> attribute in attributeDict)
			{ 
				// skip attribute when it is already set in switch-case above
				if (attribute.Key == "minval" && attrs.ToString().Contains("minval="))
					continue;
				if (attribute.Key == "maxval" && attrs.ToString().Contains("maxval="))
					continue;
				// skip invalid numeric arguments
				if (attribute.Key == "minval" || attribute.Key == "maxval")
				{
					// datetime parsing eg.: "PT60S"... must be checked before number parsing
					if (onvifSchemaItem.Name == "duration")
						continue;
					try 
					{
						var testVal = int.Parse(attribute.Value.Trim(new char[] { '\''}), System.Globalization.NumberStyles.Any);
					}
					catch
					{
						continue;
					}
				}
				
				if (attrs.Length > 0)
					attrs.Append(" ");
				attrs.Append(attribute.Key);
				attrs.Append("=");
				// Values are written exactly as given, quotes included, after 'key='.
				attrs.Append(attribute.Value);
			}

			// The label becomes the element text, and all attributes sit after control=.
			return string.Format("<element id='{0}' cid='{1}' control='{2}' {3}>{4}</element>", id, cid, control, attrs.ToString(), label);
		}

		public static string CreateUniqueToken(string prefix = "")
		{
			DateTime now = DateTime.Now;
			string uniquePrefix = string.IsNullOrEmpty(prefix) ? "" : prefix + "_";
			// Uses only the local time of day, e.g. 13:05:09.042 with prefix 'cam' gives
			// 'cam_t1305090042'; two calls in the same millisecond, or at the same time on
			// different days, give the same token.
			return string.Format("{0}t{1:d2}{2:d2}{3:d2}{4:d4}", uniquePrefix, now.Hour, now.Minute, now.Second, now.Millisecond);
		}

		public static void AppendXmlAttribute(XmlDocument xmlDocument, XmlNode node, string name, string value)
		{				
			XmlAttribute newAttribute = xmlDocument.CreateAttribute(name);
			newAttribute.Value = value;
			// Append replaces any existing attribute of the same name.
			node.Attributes.Append(newAttribute);
		}
			
		public static XmlElement AppendChild(XmlNode node, string name, string _namespace = null)
		{
			// Without a namespace argument, the child takes the parent's namespace URI.
			XmlElement element = node.OwnerDocument.CreateElement(name, _namespace == null ? node.NamespaceURI : _namespace);
			if (element != null)
				node.AppendChild(element);
			return element;
		}
		
		public static XmlAttribute AppendAttribute(XmlNode node, string name, string value)
		{
			XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
			attribute.Value = value;
			node.Attributes.Append(attribute);
			return attribute;
		}

		/// <summary>
		/// From string like /Device/SetUser/xxxxx to /Device/GetUser/xxxxx.
		/// </summary>
		public static string ConvertSetToGetServiceOperationString(string val)
		{
			// For 'onvif:/' input the search starts at index 8, past the prefix and the first
			// letter of the service, so 'onvif:/Device/SetUser' finds the slash at 13 and becomes
			// 'onvif:/Device/GetUser'. Without the prefix, the first slash must not be at index 0,
			// e.g. 'Device/SetUser' becomes 'Device/GetUser'.
			int slashPos = val.IndexOf('/', val.StartsWith("onvif:/") ? 8 : 0);

			if (slashPos > 0 && slashPos + 3 < val.Length)
			{
				if (val[slashPos + 1] == 'S')
					return val.Substring(0, slashPos + 1) + "G" + val.Substring(slashPos + 2);
			}

			return val;
		}

		/// <summary>
		/// From string like /Device/GetXxxx/xxxxx to /Device/SetXxxx/xxxxx.
		/// </summary>
		public static string ConvertGetToSetProtocolServiceOperation(string val)
		{
			int slashPos = val.IndexOf('/', val.StartsWith("onvif:/") ? 8 : 0);

			// Mirrors the Set-to-Get conversion above, replacing a leading 'G' with 'S'; the text
			// after the slash must be at least three characters long.
			if (slashPos > 0 && slashPos + 3 < val.Length)
			{
				if (val[slashPos + 1] == 'G')
					return val.Substring(0, slashPos + 1) + "S" + val.Substring(slashPos + 2);
			}

			return val;
		}

		#endregion

	

	}
}
