/*
 * Holds one configuration document's pages and page-group names, plus an index from absolute CID
 * to the nodes that carry it. The index is built on first use and then extended only by
 * AddElement. Nodes attached to the tree in other ways after that are not found by GetElement. The
 * copy constructors duplicate the match string, file path, group list and optionally the pages,
 * but not the index, so a copy builds its own index on its first lookup.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public class ConfigXml
    {
        private string m_match = "";

        public string Match
        {
            get { return m_match; }
        }

        private string m_filePath = "";

        private ConfigXmlPageGroups m_configXmlPageGroups = new ConfigXmlPageGroups();

        public ConfigXmlPageGroups ConfigXmlPageGroups
        {
            get { return m_configXmlPageGroups; }
            set { m_configXmlPageGroups = value; }
        }

        private List<ConfigXmlPage> m_configXmlPages = new List<ConfigXmlPage>();

        public List<ConfigXmlPage> ConfigXmlPages
        {
            get { return m_configXmlPages; }
            set { m_configXmlPages = value; }
        }

        public ConfigXml()
        {
        }

        public ConfigXml(string match, String file)
        {
            m_match = match;
            m_filePath = file;
        }

        public ConfigXml(ConfigXml configXml)
        {
            CopySettings(configXml, true);
        }

        public ConfigXml(ConfigXml configXml, bool copyPages)
        {
            CopySettings(configXml, copyPages);
        }

        /// <summary>
        /// A null source leaves this instance with its defaults. With copyPages false the page list
        /// stays empty, but the group names are still copied.
        /// </summary>
        private void CopySettings(ConfigXml configXml, bool copyPages)
        {
            if (configXml == null)
                return;

            m_match = configXml.Match;
            m_filePath = configXml.m_filePath;

            if (configXml.ConfigXmlPageGroups != null)
                m_configXmlPageGroups = new ConfigXmlPageGroups(configXml.ConfigXmlPageGroups);

            if (copyPages)
            {
                foreach (var configXmlPage in configXml.ConfigXmlPages)
                    m_configXmlPages.Add(new ConfigXmlPage(configXml, configXmlPage));
            }
        }

        /// <summary>
        /// Several nodes may share one absolute CID, so each key maps to a list.
        /// </summary>
        Dictionary<string, List<ConfigXmlNode>> m_configXmlElementByAbsoluteCID;

        /// <summary>
        /// Walks every group of every page depth-first and adds each node and all its descendants
        /// under its AbsoluteCID. The lambda is declared as null first so that it can call itself.
        /// </summary>
        void InitHash()
        {
            m_configXmlElementByAbsoluteCID = new Dictionary<string, List<ConfigXmlNode>>();
            Action<ConfigXmlNode> parse = null;
            parse = (node) =>
            {
                if (!m_configXmlElementByAbsoluteCID.ContainsKey(node.AbsoluteCID))
                    m_configXmlElementByAbsoluteCID.Add(node.AbsoluteCID, new List<ConfigXmlNode>());

                m_configXmlElementByAbsoluteCID[node.AbsoluteCID].Add(node);

                if (node.ConfigXmlChildNodes == null || node.ConfigXmlChildNodes.Count == 0)
                    return;

                foreach (var childNode in node.ConfigXmlChildNodes)
                {
                    parse(childNode);
                }
            };

            foreach (var configXmlPage in ConfigXmlPages)
                foreach (var configXmlGroup in configXmlPage.ConfigXmlGroups)
                    parse(configXmlGroup);
        }

        public List<ConfigXmlNode> GetElement(string cid)
        {
            if (m_configXmlElementByAbsoluteCID == null)
                InitHash();

            List<ConfigXmlNode> list = new List<ConfigXmlNode>();
            // For an unknown CID, TryGetValue sets list to null, so the next line returns a new
            // empty list. A known CID returns the indexed list itself, so changes to it change the
            // index.
            m_configXmlElementByAbsoluteCID.TryGetValue(cid, out list);

            return (list == null) ? new List<ConfigXmlNode>() : list;
        }
        /// <summary>
        /// Returns false when there is no first page with at least one group, or when the CID
        /// already maps to one or more nodes. Otherwise the node is indexed and attached; a node
        /// with no Parent goes under the first group of the first page.
        /// </summary>
        public bool AddElement(ConfigXmlNode element)
        {
            if (m_configXmlPages.Count == 0 || m_configXmlPages[0].ConfigXmlGroups.Count==0)
                return false;

            List<ConfigXmlNode> list = null; 

            if (m_configXmlElementByAbsoluteCID == null)
                InitHash();

            if (m_configXmlElementByAbsoluteCID.TryGetValue(element.AbsoluteCID, out list) && list.Count>0)
                return false;


            // A key that is present with an empty list arrives here with list non-null, so it is
            // reused rather than added a second time, which would throw.
            if(list==null)
                m_configXmlElementByAbsoluteCID.Add(element.AbsoluteCID, new List<ConfigXmlNode>());

            m_configXmlElementByAbsoluteCID[element.AbsoluteCID].Add(element);

            var parent = (element.Parent == null) ? m_configXmlPages[0].ConfigXmlGroups[0] : element.Parent;

            parent.ConfigXmlChildNodes.Add(element);
            element.Parent = parent;

             return true;
        }
    }
}
