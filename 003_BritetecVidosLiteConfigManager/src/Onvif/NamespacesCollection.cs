/*
 * Collects unique prefix="URI" namespace declarations for the prefixes that appear in attribute
 * values, resolving each prefix through a prefix-to-URI dictionary supplied by the caller, such as
 * one built by OnvifTools.GetNodeNamespaces. Add can be called many times, and the HashSet keeps
 * each pair once. The prefix given to the constructor is always skipped. Namespaces then joins
 * whatever has been collected.
 */
using System;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
	/// <summary>
	/// A container which collects unique namespaces: 'prefix="namespace URI"'.
	/// </summary>
	public class NamespacesCollection
	{
		/// <summary>
		/// Joins the items with single spaces, e.g. 'tt="x" tds="y"' for two items, or gives an
		/// empty string when nothing was added.
		/// </summary>
		public string Namespaces
		{
			get
			{
				StringBuilder result = new StringBuilder();

				foreach (string item in Items)
				{
					if (result.Length > 0)
						result.Append(" ");
					result.Append(item);
				}

				return result.ToString();
			}
		}
		
		public HashSet<string> Items = new HashSet<string>();

		/// <summary>
		/// Empty by default, so an empty prefix is skipped when no ignore prefix was given.
		/// </summary>
		string m_ignoreNS = "";

		public NamespacesCollection(string ignoreNS = "")
		{
			if(!string.IsNullOrEmpty(ignoreNS))
				m_ignoreNS = ignoreNS;
		}
				
		public void Add(Dictionary<string, string> namespaces, string _namespace)
		{
			// skip the ignored namespace
			if (_namespace == m_ignoreNS)
				return;
							
			string value = null;
			// skip the namespace which has not been found
			if (!namespaces.TryGetValue(_namespace, out value))
				return;

			string item = string.Format("{0}=\"{1}\"", _namespace, value);		
			if (!Items.Contains(item)) // skip the same prefix-namespaceURI pairs
				Items.Add(item);
		}

		public void Add(Dictionary<string, string> namespaces, XmlAttributeCollection attributes)
		{
			foreach (XmlAttribute attr in attributes)
			{
				// Namespace declarations are passed over; a value such as 'tt:Foo' yields prefix
				// 'tt', while a value with no colon or a leading colon (pos <= 0) adds nothing.
				if (!attr.Name.Contains("xmlns:"))
				{
					int pos = attr.Value.IndexOf(':');
					if (pos > 0)
						Add(namespaces, attr.Value.Substring(0, pos));
				}
			}
		}
	}
}
