/*
 * Describes the system-configuration XML schema in static tables: the element name for each node
 * type and back, the attribute that identifies each node, and which node type may contain which.
 * TryGetNameType and the GetIDName overloads classify an XmlElement by its own name and its
 * parent's name against these tables. XPath builds an absolute path for a node: GetParentXPath
 * resolves the parent type and calls XPath again for it, climbing to system. Wherever an element
 * carries its id attribute, XPath adds an [@id='...'] predicate.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
    public class SCUtils
    {
        /// <summary>
        /// Maps each node type to the attribute that identifies it, and an empty string means the
        /// node has none. For types absent here, such as lease, XPath's direct indexing throws, and
        /// XPath's catch then returns the path built so far without any id predicate.
        /// </summary>
        public static Dictionary<SCNodeType, string> IDAttributes = new Dictionary<SCNodeType, string>()
        {
            { SCNodeType.system, string.Empty },
            { SCNodeType.devices, string.Empty },
            { SCNodeType.device, "id" },
            { SCNodeType.camera, "id" },
            { SCNodeType.deviceGroups, string.Empty }, { SCNodeType.deviceGroup, "id" },
            { SCNodeType.VideoClient, string.Empty }, 
            { SCNodeType.sites, string.Empty },
            { SCNodeType.site, "id" },
            { SCNodeType.pool, "id" }, { SCNodeType.pools, string.Empty }, { SCNodeType.storage, string.Empty }, { SCNodeType.iscsi, "id" }, { SCNodeType.target, "id" }, { SCNodeType.lun, "id" }
        };

        /// <summary>
        /// Lists the parent types whose children are told apart by id. The two-argument GetIDName
        /// reports an id name only when the parent is listed here. Example: camera under device
        /// yields "id", while deviceGroup under deviceGroups yields false because deviceGroups is
        /// absent.
        /// </summary>
        public static List<SCNodeType> CollectionNodes = new List<SCNodeType>()
        {
            SCNodeType.devices, SCNodeType.device, SCNodeType.sites, SCNodeType.pools, SCNodeType.storage, SCNodeType.iscsi, SCNodeType.target
        };

        public static Dictionary<SCNodeType, string> NodeNamesByTypes = new Dictionary<SCNodeType, string>()
        {
            { SCNodeType.system, "system" },
            { SCNodeType.devices, "devices" },
            { SCNodeType.device, "device" },
            { SCNodeType.camera, "camera" },
            { SCNodeType.lease, "lease" },
            { SCNodeType.controller, "controller" },
            { SCNodeType.preset, "preset" },
            { SCNodeType.parameter, "parameter" },
            { SCNodeType.VideoClient, "VideoClient" },
            { SCNodeType.sites, "sites" },
            { SCNodeType.site, "site" },
            { SCNodeType.pools, "pools" },
            { SCNodeType.pool, "pool" },
            { SCNodeType.storage, "storage" },
            { SCNodeType.iscsi, "iscsi" },
            { SCNodeType.target, "target" },
            { SCNodeType.lun, "lun" },
            { SCNodeType.tags, "tags" },
            { SCNodeType.deviceGroups, "deviceGroups" },
            { SCNodeType.deviceGroup, "deviceGroup" }
        };

        /// <summary>
        /// Inverse of NodeNamesByTypes, except that tags has no entry, so a tags element is not
        /// recognised by any name-based lookup here.
        /// </summary>
        public static Dictionary<string, SCNodeType> NodeTypesByNames = new Dictionary<string, SCNodeType>()
        {
            { "system", SCNodeType.system },
            { "devices", SCNodeType.devices },
            { "device", SCNodeType.device },
            { "camera", SCNodeType.camera },
            { "lease", SCNodeType.lease },
            { "controller", SCNodeType.controller },
            { "preset", SCNodeType.preset },
            { "parameter", SCNodeType.parameter },
            { "VideoClient", SCNodeType.VideoClient },
            { "sites", SCNodeType.sites }, 
            { "site", SCNodeType.site },
            { "pools", SCNodeType.pools },
            { "pool", SCNodeType.pool },
            { "storage", SCNodeType.storage }, 
            { "iscsi", SCNodeType.iscsi }, 
            { "target", SCNodeType.target }, 
            { "lun", SCNodeType.lun },
            { "deviceGroups", SCNodeType.deviceGroups },
            { "deviceGroup", SCNodeType.deviceGroup }
        };

        #region Node parents map access

        /// <summary>
        /// Parents holds the primary parent of each type, with system mapped to none to end upward
        /// walks. Parents2 adds a second allowed parent, which lets a deviceGroup nest inside
        /// another deviceGroup.
        /// </summary>
        public static class ParentsMap
        {
            // parent predefined per schema
            internal static Dictionary<SCNodeType, SCNodeType> Parents = new Dictionary<SCNodeType, SCNodeType>()
            {
                { SCNodeType.system, SCNodeType.none },
                { SCNodeType.devices, SCNodeType.system },
                { SCNodeType.device, SCNodeType.devices },
                { SCNodeType.camera, SCNodeType.device },
                { SCNodeType.deviceGroups, SCNodeType.system },
                { SCNodeType.deviceGroup, SCNodeType.deviceGroups },
                { SCNodeType.VideoClient, SCNodeType.system }, 
                { SCNodeType.sites, SCNodeType.VideoClient }, 
                { SCNodeType.site, SCNodeType.sites },
                { SCNodeType.pools, SCNodeType.system }, { SCNodeType.pool, SCNodeType.pools }, { SCNodeType.storage, SCNodeType.system }, { SCNodeType.iscsi, SCNodeType.storage }, { SCNodeType.target, SCNodeType.iscsi }, { SCNodeType.lun, SCNodeType.target }
            };
            internal static Dictionary<SCNodeType, SCNodeType> Parents2 = new Dictionary<SCNodeType, SCNodeType>()
            {
                { SCNodeType.deviceGroup, SCNodeType.deviceGroup }
            };

            /// <summary>
            /// Returns true if either map names parentType as a parent. &amp;&amp; binds tighter
            /// than ||, so each TryGetValue is paired with its own comparison.
            /// </summary>
            public static bool HasParent(SCNodeType nodeType, SCNodeType parentType)
            {
                SCNodeType parent = SCNodeType.none;
                bool res = false;

                if (Parents.TryGetValue(nodeType, out parent) && parent == parentType || Parents2.TryGetValue(nodeType, out parent) && parent == parentType) { res = true; }

                return res;
            }

            /// <summary>
            /// Returns how many parent types are known, primary first. Example: deviceGroup gives
            /// [deviceGroups, deviceGroup] and 2, while system gives [none] and 1.
            /// </summary>
            public static int GetNodeType(SCNodeType nodeType, out List<SCNodeType> parentType)
            {
                parentType = new List<SCNodeType>();
                SCNodeType parent = SCNodeType.none;

                if (Parents.TryGetValue(nodeType, out parent)) { parentType.Add(parent); }

                if (Parents2.TryGetValue(nodeType, out parent)) { parentType.Add(parent); }

                return parentType.Count;
            }
        }//ParentsMap

        #endregion

        public static bool GetIDName(SCNodeType elementType, out string idName)
        {
            idName = string.Empty;
            if (IDAttributes.ContainsKey(elementType) && !string.IsNullOrEmpty(IDAttributes[elementType]))
            {
                idName = IDAttributes[elementType];
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool GetIDName(SCNodeType elementType, SCNodeType parentType, out string idName)
        {
            idName = string.Empty;
            if (CollectionNodes.Contains(parentType) && IDAttributes.ContainsKey(elementType) && !string.IsNullOrEmpty(IDAttributes[elementType]))
            {
                idName = IDAttributes[elementType];
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Classifies the element and its parent by local name and defers to the parent-aware
        /// overload. Unlike TryGetNameType, it does not check that the pair is allowed by
        /// ParentsMap.
        /// </summary>
        public static bool GetIDName(XmlElement element, out string idName)
        {
            idName = string.Empty;

            if (element.ParentNode != null && NodeTypesByNames.ContainsKey(element.LocalName) && NodeTypesByNames.ContainsKey(element.ParentNode.LocalName))
            {
                return GetIDName(NodeTypesByNames[element.LocalName], NodeTypesByNames[element.ParentNode.LocalName], out idName);
            }

            return false;
        }

        /// <summary>
        /// Succeeds only when both local names are known and ParentsMap allows the pair. Example:
        /// device inside devices gives device and true, while device inside system gives baseNode
        /// and false. If the element's own name is unknown, nodeType holds the enum's default
        /// value. If only the parent's name is unknown, nodeType keeps the element's type.
        /// </summary>
        public static bool TryGetNameType(XmlElement element, out SCNodeType nodeType)
        {
            nodeType = SCNodeType.baseNode;

            if (!NodeTypesByNames.TryGetValue(element.LocalName, out nodeType)) { return false; }

            SCNodeType parentType = SCNodeType.baseNode;

            if (element.ParentNode == null || !NodeTypesByNames.TryGetValue(element.ParentNode.LocalName, out parentType)) { return false; }

            if (false == ParentsMap.HasParent(nodeType, parentType)) 
            { 
                nodeType = SCNodeType.baseNode;
                return false; 
            }

            return true;
        }

        /// <summary>
        /// Prepends the chain of primary parents to xpath, always taking the first parent. Trace
        /// for camera with an empty xpath and usedForChild true: "/" becomes "device/", then
        /// "/device/", "devices/device/", "/devices/device/", "system/devices/device/" and finally
        /// "/system/devices/device/", to which a caller appends the node name.
        /// </summary>
        public static void GetParentXPath(SCNodeType node, ref string xpath, bool usedForChild = false)
        {
            SCNodeType parent = SCNodeType.none;
            List<SCNodeType> parentTypes;

            if (ParentsMap.GetNodeType(node, out parentTypes) > 0)
            {
                // currently only one parent expected
                if (parentTypes.Count == 1) { parent = parentTypes[0]; }
                else { parent = parentTypes[0]; }
            }

            // Adds the separator before each prepended name. On the last call, where system has
            // parent none, it adds the leading slash.
            if (!string.IsNullOrEmpty(xpath) | usedForChild) { xpath = "/" + xpath; }

            if (parent != SCNodeType.none)
            {
                xpath = NodeNamesByTypes[parent] + xpath;
                GetParentXPath(parent, ref xpath);
            }
        }

        /// <summary>
        /// This variant is used by XPath. xmlElement is the node's actual parent element: its name
        /// chooses between two possible parent types, and its id and its own parent feed the
        /// recursive XPath call, so predicates appear at every level.
        /// </summary>
        public static void GetParentXPath(XmlElement xmlElement, SCNodeType node, ref string xpath, bool usedForChild = false)
        {
            SCNodeType parent = SCNodeType.none;
            List<SCNodeType> parentTypes;
            if (ParentsMap.GetNodeType(node, out parentTypes) > 0)
            {
                // currently only one parent expected
                // if 2 - select by context
                if (parentTypes.Count == 1) { parent = parentTypes[0]; }
                else
                {
                    // A deviceGroup whose parent element is named deviceGroup gets parent type
                    // deviceGroup, and one inside deviceGroups gets deviceGroups. A null or
                    // unknown element falls back to the primary parent.
                    if (xmlElement != null && NodeTypesByNames.TryGetValue(xmlElement.Name, out var type))
                    {
                        parent = type;
                    }
                    else
                    {
                        parent = parentTypes[0];
                    }
                }
            }

            if (!string.IsNullOrEmpty(xpath) | usedForChild) { xpath = "/" + xpath; }

            if (parent != SCNodeType.none)
            {
                XmlElement parentXmlElement = xmlElement?.ParentNode as XmlElement;
                xpath = XPath(parent, xmlElement, parentXmlElement) + xpath;
            }
        }

        public static bool AddAttribute(XmlElement xmlElement, string attr, object val)
        {
            if (xmlElement == null) { return false; }

            if (string.IsNullOrEmpty(attr) || attr[0] != '@') { return false; }

            var attrVal = attr.Substring(1).Split('=');

            if (attrVal.Length == 2)
            {
                xmlElement.SetAttribute(attrVal[0], attrVal[1].Substring(1, attrVal[1].Length - 2));
                return true;
            }
            else if (attrVal.Length == 1 && val != null)
            {
                xmlElement.SetAttribute(attrVal[0], val.ToString());
                return true;
            }

            return true;
        }

        // compilation hasn't string.Split("char", StringSplitOptions)
        public static string[] SplitXPath(string xpath)
        {
            // The result has one slot per '/' plus one. A leading slash gives an empty first
            // element: "/system/devices" gives ["", "system", "devices"]. Consecutive slashes give
            // empty strings. A trailing slash ends the loop before the last slot is filled, so
            // that slot stays null.
            int count = xpath.Count((c) => { return c == '/'; });
            string[] result = new string[count+1];

            if (count == 0)
            {
                result[0] = xpath;
            }
            else
            {
                int ctr = 0;
                int startIdx = 0;
                while (startIdx < xpath.Length)
                {
                    int idx = xpath.IndexOf('/', startIdx);
                    if (idx == -1)
                    {
                        result[ctr++] = xpath.Substring(startIdx);
                        break;
                    }
                    result[ctr++] = xpath.Substring(startIdx, idx - startIdx);
                    startIdx = idx + 1;
                }
            }
            return result;
        }

        public static string XPath(SCNodeType node, XmlElement element = null, XmlElement parentNode = null)
        {
            StringBuilder sbbuilder = new StringBuilder();
            string xpath = string.Empty;
            try
            {
                GetParentXPath(parentNode, node, ref xpath, true);
                sbbuilder.Append(xpath);
                sbbuilder.Append(NodeNamesByTypes[node]);

                if (!string.IsNullOrEmpty(IDAttributes[node]) && element != null)
                {
                    if (element.Attributes[IDAttributes[node]] != null)
                    {
                        string idFormat = string.Empty;

                        // The prefix such as "[@id='" is built once per node type and cached. If
                        // two calls race, the same string is stored twice.
                        if (!s_idFormats.TryGetValue(node, out idFormat) || idFormat == null)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append("[@");
                            sb.Append(IDAttributes[node]);
                            sb.Append("='");
                            idFormat = sb.ToString();
                            s_idFormats.AddOrUpdate(node, idFormat, (k, v) => idFormat);
                        }

                        sbbuilder.Append(idFormat);
                        sbbuilder.Append(element.Attributes[IDAttributes[node]].Value);
                        sbbuilder.Append("']");
                    }
                }
            }
            catch { }

            return sbbuilder.ToString();
        }
        /// <summary>
        /// Per-type cache of id-predicate prefixes, filled lazily by XPath. Its entries depend only
        /// on IDAttributes, so they stay valid as long as that table is unchanged.
        /// </summary>
        public static ConcurrentDictionary<SCNodeType, string> s_idFormats = new ConcurrentDictionary<SCNodeType, string>();
    }//SCUtils
}
