/*
 * Builds XML request body fragments for the two relay-output Set operations of the device IO
 * service. CreatePostXmlData chooses between them by name and returns an empty string for any
 * other name. The settings builder combines the attached dictionary with the relay's cached entry
 * from Device/GetRelayOutputs, while the state builder reads only the attachment. Request-level
 * elements use the tmd: prefix and property fields use tt:.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
	internal class OnvifSetRulesDeviceIO : OnvifRules
	{
		public override string CreatePostXmlData(OnvifDevice device, OnvifDevice.OnvifOperation operation)
		{
			switch (operation.Name)
			{
				case "SetRelayOutputSettings":
					return this.CreatePostXmlDataRelayOutputSettings(device, operation);
				case "SetRelayOutputState":
					return this.CreatePostXmlDataRelayOutputState(device, operation);
			}

			return "";
		}

		/// <summary>
		/// Uses the same field rules as the device-service relay settings body, including the
		/// "####_MULTIPLE_####" fallback to cached Properties. Here, however, the token is an
		/// attribute of a tmd:RelayOutput element that wraps tt:Properties.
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

			Dictionary<string, string>? relayParm = (Dictionary<string, string>?)operation.Params[0].Attachment;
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
			foreach (XmlNode node in response.ChildNodes)
			{
				if (node.LocalName == "RelayOutputs")
				{
					// Attributes is null-checked, so a RelayOutputs node without attributes is
					// skipped instead of throwing.
					XmlNode? tok = node.Attributes?.GetNamedItem("token");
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
			// Example: Token "relay1" opens <tmd:RelayOutput token="relay1">, which is closed
			// after Properties.
			sb.Append("<tmd:RelayOutput token=\"" + relayParm["Token"] + "\">");
			sb.Append("<tt:Properties>");

			string val = "";
			XmlNode? currentNode = null;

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
			sb.Append("</tt:Properties>");
			sb.Append("</tmd:RelayOutput>");

			return sb.ToString();
		}

		/// <summary>
		/// Builds the same token and state pair as the device-service state body but with the tmd:
		/// prefix. Both keys are read by indexer, so a missing key throws KeyNotFoundException.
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
			sb.Append(CreateXmlNode("tmd:RelayOutputToken", relayParm["RelayOutputToken"]));
			sb.Append(CreateXmlNode("tmd:LogicalState", relayParm["LogicalState"]));

			return sb.ToString();
		}
	}
}
