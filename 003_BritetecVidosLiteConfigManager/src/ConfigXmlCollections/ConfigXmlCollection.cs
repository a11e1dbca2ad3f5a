/*
 * Loads directories of XML configuration files into an in-memory tree of ConfigXml objects, each
 * holding pages, groups and elements, then finds those trees by match pattern and intersects them.
 * The constructor gathers the *.xml files of the given directories, optionally keeps only the one
 * named by a ConfigFileFilter, and parses each document whose root has a non-empty match
 * attribute. While parsing, it loads page and group references from the first directory, and
 * splices macro nodes in as text before those referenced files are parsed. Pages, groups and
 * elements are cached by hash in instance dictionaries, and cssrc snippets are collected by their
 * SHA-1 key, which also feeds Signature. The static Create and BuildConfigLibs pick the
 * directories from settings, build a collection and pass it to ConfigXmlLibLoader, while one
 * static lock, DebugMode and Errors are shared across instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Logging;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Settings;
using System.Collections.Specialized;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    /// <summary>
    /// Holds one parsed configuration set. The public constructor parses at once; the private one,
    /// used by Create(), only allocates empty caches and leaves m_configXml null, so GetConfigXml
    /// returns null and IsIndexTab returns false for such an instance.
    /// </summary>
    public class ConfigXmlCollection
    {
        /// <summary>
        /// Pairs a path string with a node; two keys are equal only with the same path text and the
        /// same node reference, so equal keys also give the same summed hash.
        /// </summary>
        private class Key
        {
            public ConfigXmlNode Node;
            public string Path = "";

            public Key(string path, ConfigXmlNode node)
            {
                Path = path;
                Node = node;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is Key)) return false;
                // CompareTo is the culture-aware string comparison, and the node is compared by
                // reference, not by content.
                if (((Key)obj).Path.CompareTo(Path) == 0 && ((Key)obj).Node == Node) return true;
                return false;
            }

            public override int GetHashCode()
            {
                // Node must be non-null here because its AbsoluteCID is read.
                return this.Path.GetHashCode() + Node.AbsoluteCID.GetHashCode();
            }
        };

        /// <summary>
        /// CreateConfigXmlList catches this type around CreateConfigXml and logs it per file, so
        /// one bad file does not stop the others; other exception types raised there pass through
        /// that handler.
        /// </summary>
        public class ConfigXmlCollectionException : ApplicationException
        {
            public ConfigXmlCollectionException()
            {
            }

            public ConfigXmlCollectionException(string message)
                : base(message)
            {
            }

            public ConfigXmlCollectionException(string message, Exception inner)
                : base(message, inner)
            {
            }
        };

        /// <summary>
        /// Maps a collection type to a name string; only Devices and Preferences have entries.
        /// </summary>
        internal static Dictionary<CollectionType, string> LibNames =
         new Dictionary<CollectionType, string>()
        {
            {CollectionType.Devices, "DeviceConfig"},
            {CollectionType.Preferences, "SystemConfig"},
        };

        /// <summary>
        /// One lock for every instance. Create holds it while building and loading, and
        /// CreateConfigXmlList takes it again on the same thread, which is allowed because C# locks
        /// are reentrant.
        /// </summary>
        private static object m_sync = new object();

        /// <summary>
        /// Overwritten by each Create call. When false, Log also stores messages in Errors while
        /// the app is starting, and LoadXmlDocument sends a read error to the builder dialog only
        /// when it is true.
        /// </summary>
        public static bool DebugMode = false;

        /// <summary>
        /// Messages are appended with no separator between them, and nothing in this class clears
        /// the builder.
        /// </summary>
        public static StringBuilder Errors = new StringBuilder();

        /// <summary>
        /// One ConfigXml per parsed file whose root has a match attribute, in the order the files
        /// were listed. It stays null when listing a directory fails, because the load returns
        /// before the list is created.
        /// </summary>
        ArrayList m_configXml = null;
        /// <summary>
        /// Element 0 is also the base folder for referenced page files, group files and the macros
        /// subfolder.
        /// </summary>
        string[] m_configXmlPath = null;
        /// <summary>
        /// When set, CreateConfigXmlList loads only the file whose name it carries.
        /// </summary>
        ConfigFileFilter m_configFileCollection = null;
        /// <summary>
        /// Pages keyed by the hash of their full XML text, shared across all files of this
        /// collection.
        /// </summary>
        Dictionary<int, ConfigXmlPage> m_pages = null;
        /// <summary>
        /// Groups and elements keyed by GetHash, which combines their XML text with the parent's
        /// absolute CID.
        /// </summary>
        Dictionary<int, ConfigXmlNode> m_nodes = null;
        /// <summary>
        /// Distinct cssrc snippets keyed by the SHA-1 of their source text.
        /// </summary>
        Dictionary<string, ConfigXmlCsSrc> m_cssrc = null;
        /// <summary>
        /// Memo of GetConfigXmlPriv lookups, including misses stored as null. This way each match
        /// string is tested against the regex patterns only once per instance.
        /// </summary>
        Dictionary<string, ConfigXml> m_configXmlByHwSwKey = new Dictionary<string, ConfigXml>();
        /// <summary>
        /// Groups loaded from a referenced file, keyed by the ref text followed by the page's
        /// absolute CID. For example, ref 'net.xml' on page '/Net' gives the key 'net.xml/Net'.
        /// </summary>
        Dictionary<string, List<ConfigXmlNode>> m_groupsRef = null;
        /// <summary>
        /// Pages loaded from a referenced page file, keyed by the ref text alone, so every
        /// ConfigXml that references the file shares the same page objects.
        /// </summary>
        Dictionary<string, List<ConfigXmlPage>> m_pageRef = null;

        /// <summary>
        /// ParseNode's default branch never turns these names into elements. Group, row and cssrc
        /// are handled by earlier cases, so in practice only label and cmscript are excluded here.
        /// </summary>
        string[] notAttributes = new string[] { "group", "cssrc", "label", "row", "cmscript" };

        /// <summary>
        /// Controls that ParseTable places directly in a row without stamping a tlplocation
        /// attribute on them.
        /// </summary>
        private static string[] SkipInTableLayout = new string[] {
            "valuecontainer",
            "valuecollection",
            "structcontrol",
        };

        /// <summary>
        /// Allocates the caches but sets no paths and parses nothing.
        /// </summary>
        private ConfigXmlCollection()
        {
            m_pages = new Dictionary<int, ConfigXmlPage>();
            m_nodes = new Dictionary<int, ConfigXmlNode>(); ;
            m_cssrc = new Dictionary<string, ConfigXmlCsSrc>();
            m_groupsRef = new Dictionary<string, List<ConfigXmlNode>>();
            m_pageRef = new Dictionary<string, List<ConfigXmlPage>>();
        }

        /// <summary>
        /// Parses every *.xml file in the given directories at once; a non-null
        /// configFileCollection narrows this to the one file it names.
        /// </summary>
        public ConfigXmlCollection(string[] directory, ConfigFileFilter configFileCollection = null)
        {
            CreateConfigXmlList(directory, configFileCollection);
        }

        public string ConfigXmlPath
        {
            get
            {
                return m_configXmlPath[0];
            }
        }

        /// <summary>
        /// Concatenates every cssrc key in the dictionary's enumeration order, appends the
        /// executing assembly version, and hashes the result with SHA-1. Any change to the set of
        /// snippets or to the assembly version changes the value.
        /// </summary>
        public string Signature
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (string key in m_cssrc.Keys)
                    sb.Append(key);

                sb.Append(Assembly.GetExecutingAssembly().GetName().Version);

                return Cryptography.ComputeSHA1(sb.ToString());
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by a caller affect later lookups.
        /// </summary>
        public ArrayList ConfigXmlList
        {
            get { return m_configXml; }
        }

        public Dictionary<string, ConfigXmlCsSrc> CsSrc
        {
            get { return m_cssrc; }
        }

        /// <summary>
        /// Identifies a group or element by its full XML text plus the absolute CID of its parent.
        /// An identical fragment under '/P1' and under '/P2' therefore becomes two objects, while a
        /// repeat under the same parent reuses one.
        /// </summary>
        private int GetHash(string parentAbsoluteCID, XmlNode xml)
        {
            return xml.OuterXml.GetHashCode() + parentAbsoluteCID.GetHashCode();
        }

        /// <summary>
        /// Returns null when no group or element was registered under this hash.
        /// </summary>
        private ConfigXmlNode Lookup(int hash)
        {
            ConfigXmlNode retNode = null;
            if (m_nodes.TryGetValue(hash, out retNode))
                return retNode;
            else
                return null;
        }

        /// <summary>
        /// Only Create and BuildConfigLibs set this field. A collection made through either
        /// constructor or through Create() keeps it null, so ConfigXmlLib returns null for it.
        /// </summary>
        ConfigXmlLibBuildLoadContainer m_libLoadContainer = null;
        public IConfigXmlLib ConfigXmlLib
        {
            get
            {
                if (m_libLoadContainer == null)
                    return null;

                return m_libLoadContainer.ConfigXmlLib;
            }
        }
        public ConfigXmlLibBuildLoadContainer LibBuildLoadContainer
        {
            get
            {
                return m_libLoadContainer;
            }
        }
        //Builds an external ConfigXmlLib DLL
        public static bool BuildConfigLibs(CollectionType collectionType, string outputPath, string referencedAssemblyPath)
        {
            // Devices read the device folder first (or the custom folder when that setting is
            // enabled), then the storage folder, and Preferences read only the system folder.
            // configPaths[0] is the folder passed on to the lib builder.
            string[] configPaths = null;
            switch (collectionType)
            {
                case CollectionType.Devices:
                    {
                        configPaths = new string[] { Settings.Settings.CustomDeviceConfigFilesEnabled ? Settings.Settings.CustomDeviceConfigFiles : Config.GetDeviceConfigPath(), Config.GetStorageConfigPath() };
                        break;
                    }
                case CollectionType.Preferences:
                    configPaths = new string[] { Config.GetSystemConfigPath() };
                    break;
            }

            // No file filter is given, so every XML file in the chosen folders is parsed before
            // CreateLib writes the library to outputPath.
            ConfigXmlCollection configXmlCollection = new ConfigXmlCollection(configPaths, null);
            configXmlCollection.m_libLoadContainer = new ConfigXmlLibBuildLoadContainer();
            return ConfigXmlLibLoader.CreateLib(configXmlCollection.m_libLoadContainer, configXmlCollection, configPaths[0], outputPath, collectionType, referencedAssemblyPath);
        }

        /// <summary>
        /// Returns an empty collection with caches but no paths and no parsed files.
        /// </summary>
        public static ConfigXmlCollection Create() {
            return new ConfigXmlCollection();
        }

        //Builds temporary ConfigXmlLib during runtime for current configuration.
        internal static ConfigXmlCollection Create(CollectionType collectionType, bool rebuild = false, bool debugMode = false)
        {
            // Chooses the same folders as BuildConfigLibs.
            string[] configPaths = null;
            switch (collectionType)
            {
                case CollectionType.Devices:
                    {
                        configPaths = new string[] { Settings.Settings.CustomDeviceConfigFilesEnabled ? Settings.Settings.CustomDeviceConfigFiles : Config.GetDeviceConfigPath(), Config.GetStorageConfigPath() };
                        break;
                    }
                case CollectionType.Preferences:
                    configPaths = new string[] { Config.GetSystemConfigPath() };
                    break;
            }

            // Holding the lock across the DebugMode write, the parse and the lib load makes
            // concurrent Create calls build and load one collection at a time.
            lock (m_sync)
            {
                DebugMode = debugMode;
                ConfigXmlCollection configXmlCollection = null;
                configXmlCollection = new ConfigXmlCollection(configPaths, null);
                configXmlCollection.m_libLoadContainer = new ConfigXmlLibBuildLoadContainer();

                // Builds and loads the library for this collection at runtime, passing debugMode
                // along.
                ConfigXmlLibLoader.CreateLoadLib(configXmlCollection.m_libLoadContainer, configXmlCollection, configPaths[0], collectionType, debugMode);

                return configXmlCollection;
            }
        }

        /// <summary>
        /// Rebuilds every cache, lists the XML files, then loads and converts each file. Failures
        /// on one file are logged and that file is skipped; a failure while listing a directory
        /// abandons the whole load.
        /// </summary>
        private void CreateConfigXmlList(string[] configXmlPath, ConfigFileFilter configFileCollection = null)
        {
            lock (m_sync)
            {
                // Fresh dictionaries mean that hashes from an earlier load cannot resolve to stale
                // pages or nodes.
                m_pages = new Dictionary<int, ConfigXmlPage>();
                m_nodes = new Dictionary<int, ConfigXmlNode>(); ;
                m_cssrc = new Dictionary<string, ConfigXmlCsSrc>();
                m_groupsRef = new Dictionary<string, List<ConfigXmlNode>>();
                m_pageRef = new Dictionary<string, List<ConfigXmlPage>>();

                m_configXmlPath = configXmlPath;
                m_configFileCollection = configFileCollection;

                string[] allFiles = new string[0];
                int i = 0;
                try
                {
                    // Files of later folders are appended after those of earlier folders, so a
                    // file name that exists in two folders yields two entries.
                    for (i = 0; i < m_configXmlPath.Length; i++)
                    {
                        if (i == 0)
                            allFiles = Directory.GetFiles(m_configXmlPath[i], "*.xml");
                        else
                            allFiles = allFiles.Concat(Directory.GetFiles(m_configXmlPath[i], "*.xml")).ToArray();
                    }
                }
                catch (Exception e)
                {
                    // i still holds the index of the folder whose listing failed, so the logged
                    // path names that folder.
                    Log("ConfigXmlCollection.CreateConfigXmlList: Error Reading directory" + m_configXmlPath[i] + ":" + e, "");
                    return;
                }

                XmlDocument xmlDoc;
                m_configXml = new ArrayList();

                foreach (string file in allFiles)
                {
                    //Checks if file belongs to the chosen config
                    if (m_configFileCollection != null)
                    {
                        // Despite its name, skip becomes true when the file is the one the filter
                        // names, and every other file is passed over. For example, folder 'cfg'
                        // and filter name 'a.xml' keep only 'cfg\a.xml', found by exact string
                        // equality.
                        bool skip = false;
                        for (i = 0; i < m_configXmlPath.Length; i++)
                        {
                            if (m_configXmlPath[i] + "\\" + m_configFileCollection.ConfigXml == file)
                            {
                                skip = true;
                                break;
                            }
                        }
                        if (!skip)
                            continue;
                    }
                    xmlDoc = null;
                    try
                    {
                        // Clearing XmlResolver stops the reader from resolving external DTDs or
                        // entities while the document loads.
                        XmlTextReader txtReader = new XmlTextReader(file);
                        txtReader.XmlResolver = null;

                        xmlDoc = new XmlDocument();
                        xmlDoc.Load(txtReader);
                        txtReader.Close();
                    }
                    catch (Exception e)
                    {
                        // A read or parse failure leaves xmlDoc null, so the next block does
                        // nothing for this file.
                        xmlDoc = null;
                        Log("ConfigXmlCollection.CreateConfigXmlList: Error Reading file " + file + ": " + e, "");
                    }
                    try
                    {
                        if (xmlDoc != null)
                        {
                            // A null result, from a root element without a usable match attribute,
                            // drops the file without logging.
                            ConfigXml configXml = CreateConfigXml(xmlDoc, file, m_configFileCollection);
                            if (configXml != null)
                                m_configXml.Add(configXml);
                        }
                    }
                    catch (ConfigXmlCollectionException e)
                    {
                        Log("ConfigXmlCollection.CreateConfigXmlList: Error Parsing file " + file + ": " + e, "");
                    }
                }
            }
        }

        /// <summary>
        /// Only a root element with a non-empty match attribute becomes a ConfigXml.
        /// GetConfigXmlPriv later uses that match text as a regular expression.
        /// </summary>
        private ConfigXml CreateConfigXml(XmlDocument doc, string fileRef, ConfigFileFilter fileFilter = null)
        {
            ConfigXml configXml = null;

            XmlNode node = doc.DocumentElement;
            if (node == null || node.Attributes == null)
                return null;

            XmlNode attr = node.Attributes["match"];
            if (attr == null)
                return null;
            if (attr.InnerText == null || attr.InnerText.Length == 0)
                return null;

            configXml = new ConfigXml(attr.InnerText, fileRef);

            if (node.HasChildNodes)
            {
                Dictionary<string, string> pgroupMap = new Dictionary<string, string>();
                
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Element)
                    {
                        if (child.Name == "page")
                        {
                            // A page element with a ref attribute is replaced by every page in the
                            // referenced file, which is read from the first folder with its macros
                            // expanded.
                            string link = child.Attributes["ref"]?.Value;
                            if (link != null)
                            {
                                List<ConfigXmlPage> xmlPages = null;
                                // When the referenced file cannot be loaded, the list stays empty
                                // and is not cached, so each later reference tries the file again.
                                if (!m_pageRef.TryGetValue(link, out xmlPages))
                                {
                                    xmlPages = new List<ConfigXmlPage>();
                                    XmlDocument xmlRefPage = LoadXmlDocument(m_configXmlPath[0], link);
                                    if (xmlRefPage != null)
                                    {
                                        // Only the children of the document's root element are
                                        // read; a leading XML declaration or comment is passed
                                        // over.
                                        foreach (XmlNode page in xmlRefPage.DocumentElement.ChildNodes)
                                            xmlPages.Add(CreatePage(configXml, page, pgroupMap));

                                        m_pageRef[link] = xmlPages;
                                    }
                                }

                                // The cached pages were built against the ConfigXml that first
                                // loaded them. This loop therefore adds their page groups, and the
                                // pages themselves, to the current ConfigXml as well.
                                foreach (ConfigXmlPage xmlPage in xmlPages)
                                {
                                    if (!configXml.ConfigXmlPageGroups.Contains(xmlPage.PageGroup))
                                        configXml.ConfigXmlPageGroups.Add(xmlPage.PageGroup);
                                    configXml.ConfigXmlPages.Add(xmlPage);
                                }
                            }
                            else
                            {
                                // For an inline page the pgroup attribute is added here as well as
                                // in CreatePage; the Contains check keeps the list free of
                                // duplicates.
                                configXml.ConfigXmlPages.Add(CreatePage(configXml, child, pgroupMap));
                                string pgroup = child.Attributes["pgroup"]?.Value;
                                if (pgroup != null)
                                {
                                    if (!configXml.ConfigXmlPageGroups.Contains(pgroup))
                                        configXml.ConfigXmlPageGroups.Add(pgroup);
                                }
                            }
                        }
                    }
                }
            }

            return configXml;
        }

        /// <summary>
        /// Pages are cached by the hash of their XML text across all files. An identical page in
        /// two files yields the first object, and on that cache hit neither the caller's page
        /// groups nor the page's groups are touched.
        /// </summary>
        private ConfigXmlPage CreatePage(ConfigXml configXml, XmlNode xpage, Dictionary<string, string> pgroupMap)
        {
            int hash = xpage.OuterXml.GetHashCode();

            //Find page
            if (m_pages.ContainsKey(hash))
            {
                return m_pages[hash];
            }

            ConfigXmlPage retPage = new ConfigXmlPage(configXml, xpage);
            // Renames the page group when pgroupMap has an entry for it.
            if (pgroupMap.ContainsKey(retPage.PageGroup))
                retPage.PageGroup = pgroupMap[retPage.PageGroup];

            if (!configXml.ConfigXmlPageGroups.Contains(retPage.PageGroup))
                configXml.ConfigXmlPageGroups.Add(retPage.PageGroup);

            // Adds a leading slash unless the ID already has one: 'net' becomes '/net', and '/net'
            // stays as it is. The ID must be non-empty for the first-character check.
            retPage.AbsoluteCID = (retPage.ID[0] == '/' ? retPage.ID : "/" + retPage.ID);
            // A page without children is cached with no groups.
            if (!xpage.HasChildNodes)
            {
                m_pages.Add(hash, retPage);
                return m_pages[hash];
            }

            // Only group children are read; any other child of the page is ignored.
            foreach (XmlNode child in xpage.ChildNodes)
            {
                if (child.Name != "group")
                    continue;

                var groupref = child.Attributes["ref"]?.Value;
                if (groupref != null)
                {
                    //Find links in other page
                    List<ConfigXmlNode> groupRefs = null;

                    // The cache key includes the page CID. The same group file referenced from
                    // another page is parsed again with that page's CID, while a repeat on the
                    // same page reuses the group objects.
                    if (m_groupsRef.TryGetValue((groupref + retPage.AbsoluteCID), out groupRefs))
                    {
                        foreach (ConfigXmlNode node in groupRefs)
                            retPage.ConfigXmlGroups.Add(node as ConfigXmlGroup);
                        continue;
                    }

                    // The list is registered before the file is loaded. If loading fails, later
                    // references on this page find an empty list and add nothing.
                    groupRefs = m_groupsRef[(groupref + retPage.AbsoluteCID)] = new List<ConfigXmlNode>();

                    XmlDocument refDoc = LoadXmlDocument(m_configXmlPath[0], groupref);
                    if (refDoc != null)
                    {
                        // LoadGroup is given each top-level node of the referenced document, and
                        // it goes one level into the root element to find group elements.
                        foreach (XmlNode refchild in refDoc.ChildNodes)
                            LoadGroup(retPage, refchild, groupRefs);
                    }
                }
                else
                    retPage.ConfigXmlGroups.Add(CreateConfigXmlGroup(child, retPage));
            }

            m_pages.Add(hash, retPage);
            return retPage;
        }

        /// <summary>
        /// Adds a group element to the page and to the ref list. A non-group element whose parent
        /// is the document itself, that is the root, is searched one level down; other elements and
        /// all non-element nodes are ignored.
        /// </summary>
        private void LoadGroup(ConfigXmlPage page, XmlNode child, List<ConfigXmlNode> groupRefs)
        {
            if (child.NodeType != XmlNodeType.Element)
                return;

            if (child.Name == "group")
            {
                ConfigXmlGroup group = CreateConfigXmlGroup(child, page);
                if (group != null)
                {
                    page.ConfigXmlGroups.Add(group);
                    groupRefs.Add(group);
                }
            }
            else if (child.ParentNode.NodeType == XmlNodeType.Document)
            {
                foreach (XmlNode node2 in child.ChildNodes)
                    LoadGroup(page, node2, groupRefs);
            }
        }

        /// <summary>
        /// A group with the same XML under the same page CID is returned from m_nodes before any of
        /// its children are parsed again.
        /// </summary>
        private ConfigXmlGroup CreateConfigXmlGroup(XmlNode nodeGroup, ConfigXmlPage page)
        {
            int hash = GetHash(page.AbsoluteCID, nodeGroup);
            ConfigXmlGroup retGroup = Lookup(hash) as ConfigXmlGroup;
            if (retGroup != null)
                return retGroup;

            retGroup = new ConfigXmlGroup(nodeGroup, page);
            retGroup.SetAbsoluteCid(page.AbsoluteCID);
            retGroup.Page = page;

            //Is a leaf node
            if (!nodeGroup.HasChildNodes)
            {
                page.ConfigXmlGroups.Add(retGroup);
                m_nodes.Add(hash, retGroup);
                return retGroup;
            }

            // index counts group, row, element and other element children, giving their sibling
            // position, and ParseChild uses it as a default id. For children element, group and
            // table, the group gets id '1' and the table is named 'tlp_1', because
            // tatleLayoutIndex counts tables from 1.
            int index = 0; int tatleLayoutIndex = 0;
            foreach (XmlNode childNode in nodeGroup.ChildNodes)
            {
                if (childNode.NodeType != System.Xml.XmlNodeType.Element)
                    continue;
                // Non-element children were skipped above, so the positions count elements only.
                switch (childNode.Name)
                {
                    case "group":
                    case "row":
                        ParseChild(childNode, retGroup, page, index++);
                        break;
                    case "element":
                        CreateConfigXmlElement(childNode, page, retGroup);
                        index++;
                        break;
                    case "table":
                        ParseTable(childNode, page, retGroup, ++tatleLayoutIndex);
                        break;
                    // A cssrc child attaches its snippet to this group rather than adding a node.
                    case "cssrc":
                        ParseCsSrc(childNode.InnerText, retGroup);
                        break;
                    default:
                        CreateConfigXmlElement(childNode, page, retGroup);
                        index++;
                        break;
                }
            }

            m_nodes.Add(hash, retGroup);
            return retGroup;
        }

        private ConfigXmlElement CreateConfigXmlElement(XmlNode nodeElement, ConfigXmlPage page, ConfigXmlNode group)
        {
            // On a cache hit the existing element is appended to the given parent again and its
            // children are not reparsed.
            int hash = GetHash(group.AbsoluteCID, nodeElement);
            ConfigXmlElement retElement = Lookup(hash) as ConfigXmlElement;
            if (retElement != null)
            {
                group.ConfigXmlChildNodes.Add(retElement);
                return retElement;
            }

            retElement = new ConfigXmlElement(nodeElement, page, this);
            retElement.Parent = group;
            retElement.SetAbsoluteCid(group.AbsoluteCID);

            Key key = new Key(retElement.AbsoluteCID, retElement);
            // The element is registered and appended to its parent before its own children are
            // parsed, so the parent's child order follows the element order in the document.
            m_nodes.Add(hash, retElement);
            group.ConfigXmlChildNodes.Add(retElement);

            int index = 0;
            foreach (XmlNode childNode in nodeElement.ChildNodes)
            {
                // cssrc children are not passed to ParseChild on this path.
                if (childNode.Name == "cssrc")
                    continue;

                ParseChild(childNode, retElement, page, index++);
            }
            return retElement;
        }

        /// <summary>
        /// Builds one fresh node with no hashing or caching. cssrc and table are applied to the
        /// parent directly and return null, as do non-element nodes, so ParseChild adds nothing for
        /// them.
        /// </summary>
        public ConfigXmlNode ParseNode(XmlNode node, ConfigXmlNode parent, ConfigXmlPage page)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                switch (node.Name)
                {
                    case "element":
                        return new ConfigXmlElement(node, page, this);
                    case "group":
                        return new ConfigXmlGroup(node, page);
                    case "row":
                        return new ConfigXmlGroup(node, page);
                    case "cssrc":
                        ParseCsSrc(node.InnerText, parent);
                        break;
                    case "table":
                        ParseTable(node, page, parent, -1);
                        break;
                    default:
                        if (!notAttributes.Contains(node.Name))
                            return new ConfigXmlElement(node, page, this);
                        break;
                }
            }
            return null;
        }

        private void ParseTable(XmlNode table, ConfigXmlPage page, ConfigXmlNode group, int index)
        {
            // Flattens a table into its parent group. Each cell control becomes an ordinary
            // element tagged with tlplocation 'cid,col,row', and a new tablelayoutpanel element
            // carrying the table's attributes and its computed size takes the table's place.
            XmlNode newNode = table.OwnerDocument.CreateElement("element");
            // A negative index becomes the table's position among all child nodes of its parent,
            // text and comments included. A table that is the third node gets 'tlp_2'.
            if (index < 0)
            {
                for (index = 0; index < table.ParentNode.ChildNodes.Count; ++index)
                {
                    if (table == table.ParentNode.ChildNodes[index])
                        break;
                }
            }

            // A cid attribute on the table takes precedence over the generated 'tlp_' name.
            string cid = "tlp_" + index.ToString();
            if (table.Attributes["cid"] != null) cid = table.Attributes["cid"].Value;
            XmlToolsExt.SetAttribute(newNode, "cid", cid);

            int rowIndex = 0, maxCol = 0;
            // A placeholder is appended before the cells. Once the cells follow it, the layout
            // element can be written into this slot so that it comes before its cells.
            ConfigXmlElement fakeParent = new ConfigXmlElement((XmlNode)null);
            group.ConfigXmlChildNodes.Add(fakeParent);
            foreach (XmlNode row in table.ChildNodes)
            {
                int colIndex = 0;
                foreach (XmlNode column in row.ChildNodes)
                {
                    if (column.Name == "td")
                    {
                        foreach (XmlNode element in column.ChildNodes)
                        {
                            // Every node inside a td cell gets the location of its cell, so
                            // several controls can share one cell.
                            XmlToolsExt.SetAttribute(element, "tlplocation", cid + "," + colIndex.ToString() + "," + rowIndex.ToString());
                            CreateConfigXmlElement(element, page, group);
                        }
                    }
                    else
                    {
                        // A control placed directly in a row is located like a cell, unless its
                        // control name is in SkipInTableLayout.
                        if (!SkipInTableLayout.Contains(column.GetControlName()))
                            XmlToolsExt.SetAttribute(column, "tlplocation", string.Format("{0},{1},{2}", cid, colIndex, rowIndex));
                        CreateConfigXmlElement(column, page, group);
                    }

                    // colspan advances the column counter and maxCol records the furthest right
                    // edge. For example, cells with spans 1 and 2 give colIndex 3 and controlcols
                    // 3. An unparsable value adds 0, because TryParse writes 0 when it fails.
                    XmlAttribute colSpan = column.Attributes["colspan"];
                    int colSpanNum = 1;
                    if (colSpan != null) int.TryParse(colSpan.Value, out colSpanNum);
                    colIndex += colSpanNum;
                    if (colIndex > maxCol) maxCol = colIndex;
                }
                rowIndex++;
            }
            // control is set before the table attributes are copied, so a control attribute on the
            // table overrides it. controlrows and controlcols are set after, so they win over
            // table attributes of the same names.
            XmlToolsExt.SetAttribute(newNode, "control", "tablelayoutpanel");

            foreach (XmlAttribute attribute in table.Attributes)
                XmlToolsExt.SetAttribute(newNode, attribute.Name, attribute.Value);
            XmlToolsExt.SetAttribute(newNode, "controlrows", rowIndex.ToString());
            XmlToolsExt.SetAttribute(newNode, "controlcols", maxCol.ToString());

            // CreateConfigXmlElement appends the new element at the end; it is removed from there
            // and written into the placeholder's slot.
            ConfigXmlElement newElement = CreateConfigXmlElement(newNode, page, group);
            group.ConfigXmlChildNodes.Remove(newElement);
            group.ConfigXmlChildNodes[group.ConfigXmlChildNodes.IndexOf(fakeParent)] = newElement;
        }

        /// <summary>
        /// Registers a snippet once per distinct source text and renames its method so that equal
        /// names from different snippets do not clash. Every 'Name(' in the source becomes
        /// 'HK_&lt;sha1&gt;__Name(', calls inside the snippet included.
        /// </summary>
        public void ParseCsSrc(string source, ConfigXmlNode control)
        {
            //first token..
            string methodName = ConfigXmlLibSrcBuilder.GetMethodName(source);
            // Source with no method name found is ignored entirely.
            if (methodName.Length == 0)
                return;

            string HashKey = Cryptography.ComputeSHA1(source);
            string hashMethodName = "HK_" + HashKey + "__" + methodName;
            ConfigXmlCsSrc cssrc = null;
            if (!m_cssrc.TryGetValue(HashKey, out cssrc))
            {
                cssrc = new ConfigXmlCsSrc();

                cssrc.HK = HashKey;
                cssrc.MethodNameOrig = methodName;
                cssrc.MethodNameHK = hashMethodName;
                cssrc.SourceCode = source.Replace(methodName + "(", hashMethodName + "(");

                m_cssrc.Add(HashKey, cssrc);
            }

            if (control.ConfigXmlCsSrc == null)
                control.ConfigXmlCsSrc = new Dictionary<Methods, ConfigXmlCsSrc>();

            Methods method;
            // A method name that parses as a Methods member uses that member. Any other name gets
            // 1000 plus the control's current entry count, so a control that already has two
            // entries stores it under 1002.
            if (!Enum.TryParse(methodName, out method))
                method = (Methods)(1000 + control.ConfigXmlCsSrc.Count);

            control.ConfigXmlCsSrc[method] = cssrc;
        }

        /// <summary>
        /// Recursive parse. A group or row without an id gets its index written into the XML
        /// itself, and the node is built by ParseNode, linked to the parent, given a CID under the
        /// parent's, and appended. A false return, from ParseNode giving nothing, also stops
        /// descent into that subtree.
        /// </summary>
        public bool ParseChild(XmlNode xmlNode, ConfigXmlNode parent, ConfigXmlPage page, int index)
        {
            if (xmlNode.LocalName.ToLower() == "group" || xmlNode.LocalName.ToLower() == "row")
            {
                if (xmlNode is XmlElement && !(xmlNode as XmlElement).HasAttribute("id"))
                    (xmlNode as XmlElement).SetAttribute("id", index.ToString());
            }
            ConfigXmlNode control = ParseNode(xmlNode, parent, page);
            if (control == null)
                return false;

            control.Parent = parent;
            control.SetAbsoluteCid(parent.AbsoluteCID);
            parent.ConfigXmlChildNodes.Add(control);

            // This counter includes text and comment nodes, so ids given to nested groups reflect
            // their position among all child nodes.
            int i = 0;
            foreach (XmlNode node in xmlNode)
                ParseChild(node, control, page, i++);

            return true;
        }

        /// <summary>
        /// Like ParseChild, but the top node is neither appended to the parent nor given a default
        /// id; only its descendants are appended under it.
        /// </summary>
        public ConfigXmlNode ParseStandaloneChild(XmlNode xmlNode, ConfigXmlNode parent, ConfigXmlPage page)
        {
            ConfigXmlNode control = ParseNode(xmlNode, parent, page);
            if (control == null)
                return null;

            control.Parent = parent;
            control.SetAbsoluteCid(parent.AbsoluteCID);

            int i = 0;
            foreach (XmlNode node in xmlNode)
                ParseChild(node, control, page, i++);

            return control;
        }

        /// <summary>
        /// Extracts the first macro node of the source. For `&lt;macro ref="a.xml"
        /// params="X=1"/&gt;`, macroNodeString is the whole tag, refFileName is 'a.xml' and parmas
        /// is 'X=1'. It returns false when the tag is unterminated or has no ref.
        /// </summary>
        public static bool ParseMacroNode(string source, ref string macroNodeString, ref string refFileName, ref string parmas)
        {
            int start = source.IndexOf("<macro");
            if (start < 0)
                return false;

            int end = source.IndexOf(">", start);
            if (end < 0)
            {
                Log("ConfigXmlCollection.ParseMacroNode: Error find end of macro node.", "Error find end of macro node.");
                return false;
            }

            // A '/' just before the first '>' marks a self-closing tag, and the end moves past
            // that '>'. Otherwise the node runs through the first '</macro>', whose 8 characters
            // are included.
            if (source[end - 1] == '/')
                end = end + 1;
            else
            {
                end = source.IndexOf("</macro>", start);
                if (end < 0)
                {
                    Log("ConfigXmlCollection.ParseMacroNode: Error find end of macro node.", "Error find end of macro node.");
                    return false;
                }
                end = end + 8;
            }

            macroNodeString = source.Substring(start, end - start);

            //ref=
            int pos_ref = macroNodeString.IndexOf("ref=");
            if (pos_ref < 0)
                return false;

            // The character after 'ref=' is the quote in use, and the value ends at the next
            // occurrence of that same character, so single or double quotes both work.
            int pos_ref_end = macroNodeString.IndexOf(macroNodeString.Substring(pos_ref + 4, 1), pos_ref + 5);
            if (pos_ref_end < 0)
                return false;

            refFileName = macroNodeString.Substring(pos_ref + 5, pos_ref_end - pos_ref - 5);

            //params=
            int pos_parms = macroNodeString.IndexOf("params=");
            // params is optional; when it is absent, parmas keeps the caller's value.
            if (pos_parms >= 0)
            {
                int pos_parms_end = macroNodeString.IndexOf(macroNodeString.Substring(pos_parms + 7, 1), pos_parms + 8);
                if (pos_parms_end < 0)
                    return false;

                parmas = macroNodeString.Substring(pos_parms + 8, pos_parms_end - pos_parms - 8);
            }

            return true;
        }

        /// <summary>
        /// Every match must resolve, or the result is null, and an empty array also returns null.
        /// The first result is copied and each later one narrows the copy through Intersect, with
        /// repeated inputs intersected again.
        /// </summary>
        public ConfigXml GetConfigXml(string[] matches)
        {
            ConfigXml configXml = null;

            foreach (string match in matches)
            {
                var matchedConfigXml = GetConfigXmlPriv(match);
                if (matchedConfigXml == null)
                    return null;
                if (configXml == null)
                    configXml = new ConfigXml(matchedConfigXml);
                else
                    Intersect(ref configXml, matchedConfigXml);
            }
            return configXml;
        }

        /// <summary>
        /// Repeats are skipped by the resolved ConfigXml's Match pattern, not by input text. Two
        /// inputs that hit the same ConfigXml are therefore intersected only once.
        /// </summary>
        public ConfigXml GetConfigXml(StringCollection matches)
        {
            ConfigXml configXml = null;
            HashSet<string> intersectMatches = new HashSet<string>();
            foreach (string match in matches)
            {
                var matchedConfigXml = GetConfigXmlPriv(match);
                if (matchedConfigXml == null)
                    return null;
                if (configXml == null)
                    //copy is needed only the first time. Intersect is not writing into the first (matchedConfigXml).
                    configXml = new ConfigXml(matchedConfigXml);
                else
                {
                    if (intersectMatches.Contains(matchedConfigXml.Match))
                        continue;
                    Intersect(ref configXml, matchedConfigXml);
                }

                intersectMatches.Add(matchedConfigXml.Match);
            }
            intersectMatches.Clear();
            if (configXml != null)
                return configXml;
            return null;
        }

        public ConfigXml GetConfigXml(string match)
        {
            return GetConfigXmlPriv(match);
        }

        /// <summary>
        /// Returns the first ConfigXml, in list order, whose match pattern the regex engine finds
        /// anywhere in the input. The search is not anchored unless the pattern is, so 'ABC'
        /// matches 'XABC1'.
        /// </summary>
        private ConfigXml GetConfigXmlPriv(string match)
        {
            if (m_configXml == null)
                return null;
            ConfigXml cc = null;
            if (m_configXmlByHwSwKey.TryGetValue(match, out cc))
                return cc;
            foreach (ConfigXml c in m_configXml)
            {
                if (c != null)
                {
                    try
                    {
                        // A pattern that makes Regex throw is logged and skipped, and the search
                        // moves on to the next ConfigXml.
                        if (Regex.Match(match, c.Match).Success)
                        {
                            m_configXmlByHwSwKey.Add(match, c);
                            return c;
                        }
                    }
                    catch (Exception e)
                    {
                        Log("ConfigXmlCollection.GetConfigXmlPriv: " + e.Message, "");
                    }
                }
            }
            // Misses are cached too, so later calls with this string return null without testing
            // any pattern.
            m_configXmlByHwSwKey.Add(match, null);
            return null;
        }


        /// <summary>
        /// Returns true as soon as any node with this absolute CID, in any parsed ConfigXml, has
        /// the control attribute 'dynindextab'.
        /// </summary>
        public bool IsIndexTab(string absoluteCID)
        {
            if (m_configXml == null)
                return false;
            foreach (ConfigXml xml in m_configXml)
            {
                if (xml != null)
                {
                    foreach (ConfigXmlNode node in xml.GetElement(absoluteCID))
                    {
                        if (node.Attributes.Get("control") == "dynindextab")
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Joins the folder and file name with a backslash, expands macros on the raw text, and
        /// then parses it. Any read or parse failure is logged and returns null.
        /// </summary>
        static private XmlDocument LoadXmlDocument(string configXmlPath, string filePath)
        {
            string path = configXmlPath + "\\" + filePath;
            XmlDocument doc = new XmlDocument();
            StringBuilder xml = new StringBuilder();

            try
            {
                StreamReader sseriaXmlFile = new StreamReader(path);
                xml.Append(sseriaXmlFile.ReadToEnd());
                sseriaXmlFile.Close();
            }
            catch (Exception ex)
            {
                Log("ConfigXmlCollection: Error Reading xml file: " + path + ". " + ex.Message, DebugMode ? ex.Message : "");
                return null;
            }

            // Macros are expanded on the text before parsing, so a macro may supply any
            // well-formed fragment; the boolean result is not checked.
            ReplaceMacros(configXmlPath, xml);

            try
            {
                doc.LoadXml(xml.ToString());
            }
            catch (Exception ex)
            {
                Log("ConfigXmlCollection: Error create XmlDocument, file: " + path + ". " + ex.Message, "Error create XmlDocument, file: " + path + ". " + ex.Message);
                return null;
            }

            if (doc != null && !doc.HasChildNodes)
            {
                Log("ConfigXmlCollection: XML file is empty: " + path, "XML file is empty: " + path);
                return null;
            }

            return doc;
        }

        /// <summary>
        /// Expands the first macro and recurses until none is left, so macros inside inserted macro
        /// text are expanded on a later pass. A failed parse or read returns false and leaves the
        /// remaining macros in the text.
        /// </summary>
        static private bool ReplaceMacros(string configXmlPath, StringBuilder sbXml)
        {
            int start = sbXml.ToString().IndexOf("<macro");
            if (start < 0)
                return true;

            string macroNodeString = "";
            string parmas = "";
            string refFileName = "";
            if (!ParseMacroNode(sbXml.ToString(), ref macroNodeString, ref refFileName, ref parmas))
                return false;

            Dictionary<string, string> replaceDictionary = new Dictionary<string, string>();
            // 'NAME="eth0",ID=3' gives NAME to eth0 and ID to 3. Splitting on ',' and on '=' means
            // a value that contains either character is dropped or cut, and a repeated name keeps
            // its first value.
            if (parmas.Length > 0)
            {
                string[] parts = parmas.Split(',');
                foreach (string p in parts)
                {
                    string[] parm = p.Split("=".ToCharArray());
                    if (parm.Length == 2 && parm[0].Length > 0 && parm[1].Length > 0 && !replaceDictionary.ContainsKey(parm[0]))
                        replaceDictionary.Add(parm[0], parm[1].Trim("\"".ToCharArray()));
                }
            }

            StringBuilder macroXml = new StringBuilder();
            try
            {
                // The macro file is read from the '\groups\macros\' subfolder of the configuration
                // folder.
                StreamReader sseriaXmlFile = new StreamReader(configXmlPath + MacrosPath + refFileName);
                macroXml.Append(sseriaXmlFile.ReadToEnd());

                // Each name is replaced as plain text everywhere in the macro body, so a value
                // containing another parameter's name can be rewritten by a later replacement.
                foreach (var item in replaceDictionary)
                    macroXml.Replace(item.Key, item.Value);
                sseriaXmlFile.Close();
            }
            catch (Exception ex)
            {
                Log("ConfigXmlCollection.ReplaceMacros: Error Reading xml file: " + refFileName + ". " + ex.Message, "Error Reading xml file: " + refFileName + ". " + ex.Message);
                return false;
            }

            // Every occurrence of the exact same macro text is replaced at once.
            sbXml.Replace(macroNodeString, macroXml.ToString());

            return ReplaceMacros(configXmlPath, sbXml);
        }

        static private string MacrosPath { get { return "\\groups\\macros\\"; } }

        /// <summary>
        /// Deletes the files directly in the folder, not its subfolders. A missing folder returns
        /// at once, and errors during deletion are swallowed.
        /// </summary>
        private static void CleanSerConfigXmlPath(string serConfigXmlPath)
        {
            if (!Directory.Exists(serConfigXmlPath))
                return;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(serConfigXmlPath);

                FileInfo[] files = dir.GetFiles("*.*");

                foreach (FileInfo file in files)
                    file.Delete();
            }
            catch { }
        }

        /// <summary>
        /// Always writes to CmLog under DeviceController. The builder dialog gets a status only for
        /// a non-empty dialog message while the dialog exists.
        /// </summary>
        private static void Log(string msg, string logbuilderDialogMsg = "") {
            CmLog.Log(LoggingType.DeviceController, msg);
            if (logbuilderDialogMsg.Length > 0 && ConfigXmlLibBuilderDialog.Instance != null) {
                ConfigXmlLibBuilderDialog.Instance.CreateLoadLibStatus(null, ConfigXmlLibLoader.CreateLoadLibSenderEn.ConfigXmlCollection, ConfigXmlLibLoader.CreateLoadLibStatusEn.Done, true, logbuilderDialogMsg);
            }
            // Outside debug mode, messages logged while the main window is starting are kept in
            // Errors for printing later.
            if (!DebugMode && GlobalState.Instance.MainWindow != null && GlobalState.Instance.MainWindow.AppStarting)
            { //Store errors for prints at the end
                Errors.Append(msg);
            }
        }

        /// <summary>
        /// Narrows first to the pages that second also has. A page is removed when it has no
        /// counterpart, or when intersecting it leaves it with no groups.
        /// </summary>
        private void Intersect(ref ConfigXml first, ConfigXml second)
        {
            IntersectPageGroup(ref first, second);
            // Intersect the pages
            List<ConfigXmlPage> mismatchedPages = new List<ConfigXmlPage>();
            foreach (ConfigXmlPage firstPage in first.ConfigXmlPages)
            {
                ConfigXmlPage page = firstPage;
                ConfigXmlPage commonPage = ConfigXmlTools.FindPage(page, second);
                if (commonPage == null)
                    mismatchedPages.Add(page);
                else
                {
                    IntersectPage(ref page, commonPage);
                    // A page whose groups were all removed counts as a mismatch even though second
                    // has a matching page.
                    if (page.ConfigXmlGroups.Count == 0)
                        mismatchedPages.Add(page);
                }
            }

            // Remove pages that don't exist in the second
            // configuration by collecting up the pages to be
            // removed from the first.
            foreach (ConfigXmlPage m in mismatchedPages)
                first.ConfigXmlPages.Remove(m);
        }

        private void IntersectPageGroup(ref ConfigXml first, ConfigXml second)
        {
            ConfigXmlPageGroups commonGroups = new ConfigXmlPageGroups(
                  first.ConfigXmlPageGroups.Where(s => second.ConfigXmlPageGroups.Contains(s)));
        }

        /// <summary>
        /// Narrows the page's groups to those found in second. A group is removed when it has no
        /// counterpart or when intersecting it leaves it empty.
        /// </summary>
        private void IntersectPage(ref ConfigXmlPage first, ConfigXmlPage second)
        {
            // Intersect the groups
            List<ConfigXmlGroup> mismatchedGroups = new List<ConfigXmlGroup>();
            foreach (ConfigXmlGroup group in first.ConfigXmlGroups)
            {
                ConfigXmlGroup commonGroup = ConfigXmlTools.FindGroup(group, second);
                if (commonGroup == null)
                    mismatchedGroups.Add(group);
                else
                {
                    Intersect(group, commonGroup);
                    if (group.ConfigXmlChildNodes.Count == 0)
                        mismatchedGroups.Add(group);
                }
            }

            // Remove groups that don't exist in the second
            // configuration by collecting up the groups to be
            // removed from the first.
            foreach (ConfigXmlGroup m in mismatchedGroups)
                first.ConfigXmlGroups.Remove(m);
        }

        /// <summary>
        /// Narrows the node's children to those in second, recursing into children that have
        /// children of their own. A difference in cssrc clears every child, which makes the caller
        /// drop the node.
        /// </summary>
        private void Intersect(ConfigXmlNode first, ConfigXmlNode second)
        {
            List<ConfigXmlNode> mismatchedChildNodes = new List<ConfigXmlNode>();
            // When both sides have cssrc, they count as the same when they have equal counts and
            // every Methods key of first is in second. Only keys are compared, not the source
            // text, so {Validate, 1000} against {Validate, 1001} clears first.
            if (first.ConfigXmlCsSrc != null && second.ConfigXmlCsSrc != null)
            {
                bool hasMissmatch = false;
                if (first.ConfigXmlCsSrc.Count != second.ConfigXmlCsSrc.Count)
                    hasMissmatch = true;
                else
                {
                    foreach (KeyValuePair<Methods, ConfigXmlCsSrc> i in first.ConfigXmlCsSrc)
                    {
                        if (!second.ConfigXmlCsSrc.ContainsKey(i.Key))
                        {
                            hasMissmatch = true;
                            break;
                        }
                    }
                }

                // Too bad, no common source..
                // user can choose other configuration
                if (hasMissmatch == true)
                {
                    first.ConfigXmlChildNodes.Clear();
                    return;
                }
            }
            else if (first.ConfigXmlCsSrc != null || second.ConfigXmlCsSrc != null)
            {
                // When only one side has cssrc, no children are kept.
                first.ConfigXmlChildNodes.Clear();
                return;
            }

            // Intersect the controls
            foreach (ConfigXmlNode node in first.ConfigXmlChildNodes)
            {
                // Children with no counterpart in second are collected and removed after the loop.
                ConfigXmlNode commonNode = ConfigXmlTools.FindNode(node, second);
                if (commonNode == null)
                    mismatchedChildNodes.Add(node);
                else
                {
                    // Only children with children of their own are intersected further; a matched
                    // leaf is kept unchanged.
                    if (node.ConfigXmlChildNodes.Count > 0)
                    {
                        Intersect(node, commonNode);
                        if (node.ConfigXmlChildNodes.Count == 0)
                            mismatchedChildNodes.Add(node);
                    }
                }
            }

            // Remove controls that don't exist in the second
            // configuration by collecting up the controls to be
            // removed from the first.
            foreach (ConfigXmlNode m in mismatchedChildNodes)
                first.ConfigXmlChildNodes.Remove(m);
        }
    }
}
