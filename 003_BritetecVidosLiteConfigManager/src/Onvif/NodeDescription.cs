/*
 * Describes an element by name, plus an optional attribute name; IsAttribute is true only when a
 * non-empty attribute name was given, so the one-argument constructor always describes an element.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
	/// <summary>
	/// A singleton node-attribute description with owner prefixes.
	/// </summary>
	public class NodeDescription
	{
		public bool IsAttribute { get { return AttributeName.Length > 0; } }

		public string NodeName = "";

		public string AttributeName = "";

		public NodeDescription(string nodeName)
		{
			NodeName = nodeName;
		}

		public NodeDescription(string nodeName, string attributeName)
		{
			NodeName = nodeName;
			AttributeName = attributeName;
		}
	}
}
