/*
 * Describes one page of a ConfigXml: name, a lazily translated name, ID, page group, absolute CID,
 * attributes, the groups on the page and the owning ConfigXml. Pages are either read from XML or
 * copied from another page. From XML, the name, id and pgroup attributes fill the matching
 * properties, and every attribute is also kept in the map. CopySettings copies from another page,
 * can deep-copy its groups, and points each copied group back at the new page.
 */
using System.Collections.Generic;
using System.Xml;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
	public class ConfigXmlPage
    {
        private AttributesClass m_attributes = new AttributesClass();

        private string m_name = "";

        private string m_nameTranslated;

        private string m_id = "";

        private string m_pageGroup = "";

        private string m_absoluteCID = "";

        private List<ConfigXmlGroup> m_configXmlGroups = new List<ConfigXmlGroup>();

        private ConfigXml m_configXml;

        public Attributes Attributes => m_attributes;

        /// <summary>
        /// Translated once through DynLayoutTools.tr, with the name as both arguments, and then
        /// cached. Setting Name clears the cache, so the next read translates again.
        /// </summary>
        public string NameTranslated => m_nameTranslated = m_nameTranslated?? DynLayoutTools.tr(Name, Name);

        public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
				m_nameTranslated = null;
			}
		}

		public string ID
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
			}
		}

		public string PageGroup
		{
			get
			{
				return m_pageGroup;
			}
			set
			{
				m_pageGroup = value;
			}
		}

		public string AbsoluteCID
		{
			get
			{
				return m_absoluteCID;
			}
			set
			{
				m_absoluteCID = value;
			}
		}

		public List<ConfigXmlGroup> ConfigXmlGroups => m_configXmlGroups;

        public ConfigXml Parent => m_configXml;

        public ConfigXmlPage(ConfigXml configXml)
		{
			m_configXml = configXml;
		}

		/// <summary>
		/// Always copies groups; the three-argument form lets the caller skip them.
		/// </summary>
		public ConfigXmlPage(ConfigXml configXml, ConfigXmlPage configXmlPage)
		{
			m_configXml = configXml;

            CopySettings(configXmlPage, copyGroups:true);
		}

		public ConfigXmlPage(ConfigXml configXml, ConfigXmlPage configXmlPage, bool copyGroups)
		{
			m_configXml = configXml;
            CopySettings(configXmlPage, copyGroups);
		}

		public ConfigXmlPage(ConfigXml config, XmlNode node)
		{
            m_configXml = config;

            // ID is only derived when the node has an attribute collection; otherwise ID stays
            // empty.
            if (node.Attributes != null)
			{
				foreach (XmlAttribute attribute in node.Attributes)
				{
					if (attribute.Name == "name")
					{
						Name = attribute.Value;
					}
					else if (attribute.Name == "id")
					{
						ID = attribute.Value;
					}
					else if (attribute.Name == "pgroup")
					{
						PageGroup = attribute.Value;
					}
					m_attributes[attribute.Name] = attribute.Value;
				}

				// With no id attribute, the ID is built from the name by StringTools.ToXMLID.
				if (string.IsNullOrEmpty(ID))
				{
					ID = StringTools.ToXMLID(Name);
				}
			}
		}

		private void CopySettings(ConfigXmlPage configXmlPage, bool copyGroups)
		{
			// A null source leaves the page at its default values.
			if (configXmlPage == null)
			{
				return;
			}
			foreach (KeyValuePair<string, string> attribute in configXmlPage.Attributes)
			{
				m_attributes.Add(attribute.Key, attribute.Value);
			}
			// Writes the name field directly; the translation cache of a new page is still null,
			// so NameTranslated translates on first read.
			m_name = configXmlPage.Name;
			m_id = (m_id = configXmlPage.ID);
			m_pageGroup = configXmlPage.PageGroup;
			m_absoluteCID = configXmlPage.AbsoluteCID;
			if (copyGroups)
			{
				foreach (ConfigXmlGroup configXmlGroup in configXmlPage.ConfigXmlGroups)
				{
					// Groups are copied with their child nodes, since copyGroups is true here.
					// Each copy is then pointed at this page, replacing the page taken from the
					// source group.
					ConfigXmlGroup configXmlGroup2 = new ConfigXmlGroup(configXmlGroup, copyGroups);
					m_configXmlGroups.Add(configXmlGroup2);
					configXmlGroup2.Page = this;
				}
			}
		}
	}
}
