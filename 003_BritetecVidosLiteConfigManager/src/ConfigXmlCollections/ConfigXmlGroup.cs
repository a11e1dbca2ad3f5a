/*
 * Represents a group node of the configuration tree. Unlike other nodes it stores its own page,
 * and ConfigXmlNode.Page reads it from the root group of a chain. Built from XML, it takes its
 * label from name, uses id for both ID and CID, derives both from the label when id is missing,
 * and is marked as a groupbox control.
 */
using System;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
	public class ConfigXmlGroup : ConfigXmlNode
	{
		private ConfigXmlPage m_page;

		public override ConfigXmlPage Page
		{
			get
			{
				return m_page;
			}
			set
			{
				m_page = value;
			}
		}

		public ConfigXmlGroup() : base((XmlNode)null)
		{
		}

		public ConfigXmlGroup(XmlNode sourceNode) : base(sourceNode)
		{
		}

		public ConfigXmlGroup(ConfigXmlGroup configXmlGroup, bool copyChildNodes, Func<string, string, string> attrResolver = null)
            : base(configXmlGroup, copyChildNodes, attrResolver)
		{
			// A copied group without its own page takes its parent's page, so the copy keeps a
			// page even when the source only inherited one.
			if (configXmlGroup.Page == null && configXmlGroup.Parent != null)
			{
				Page = configXmlGroup.Parent.Page;
			}
			else
			{
				Page = configXmlGroup.Page;
			}
		}

		public ConfigXmlGroup(XmlNode node, ConfigXmlPage page) : base(node)
		{
			if (page != null)
			{
				Page = page;
			}
			if (node.Attributes != null)
			{
				foreach (XmlAttribute attribute in node.Attributes)
				{
					if (attribute.Name == "name")
					{
						Label = attribute.Value;
					}
					else if (attribute.Name == "id")
					{
						ID = attribute.Value;
						CID = attribute.Value;
					}
					SetAttribute(attribute.Name, attribute.Value);
				}
				// With no id attribute, ID and CID both come from StringTools.ToXMLID applied to
				// the name label.
				if (ID == null)
				{
					ID = (CID = StringTools.ToXMLID(Label));
				}
				// Set after the attribute loop, so it replaces any control attribute taken from
				// the XML.
				SetAttribute("control", "groupbox");
			}
		}
	}
}
