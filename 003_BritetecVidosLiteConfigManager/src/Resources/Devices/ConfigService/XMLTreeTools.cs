/*
 * Helpers that read and edit the XML device tree built from DevElement nodes. They map tree node
 * types to element names, define which child types each parent type may hold, turn request paths
 * into XPath, and find or match existing nodes when incoming XML is merged. NodeNames and
 * AllowedStucture are the shared tables; NodeTypes, PossibleParentTypes, IsValidNode and
 * HasValidParent read them in reverse to check where a new element may go. Upward walks through
 * GetParentDeviecNode find the owning vrm data, pool id, group path and site, while XPath searches
 * collect devices and sites and match nodes by id, name or URL. Attr and Attributes map the Attrib
 * enum to attribute names and carry name/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using System.Web;
using System.Security;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices.ConfigService
{
    public class XMLTreeTools
    {
        /// <summary>
        /// Walks upward through GetParentDeviecNode until it reaches a StorageManager node and
        /// returns that node's Tag as VRMData; gives null when the walk runs out of nodes or the
        /// Tag holds something else.
        /// </summary>
        public static VRMData GetVRMData(DevElement node)
        {
            if (node == null)
            {
                return null;
            }
            if (node.DeviceNodeType == SCTreeNodeType.StorageManager)
            {
                return node.Tag as VRMData;

            }
            return XMLTreeTools.GetVRMData(node.GetParentDeviecNode());
        }

        /// <summary>
        /// Drops the child elements that belong to the other layout: with supportPools it removes
        /// every pool child, otherwise one VDevices and one VStorages child, then records the new
        /// mode on the VRMData. GetVRMData(vrm) must find data, since its result is dereferenced
        /// without a check.
        /// </summary>
        public static void ClearVRMChildNodes(DevElement vrm, bool supportPools)
        {
            if (supportPools)
            {

                // Pools are gathered first and removed afterwards because ChildNodes is a live
                // list; removing inside the foreach would shift it and skip siblings.
                List<XmlNode> nodesToBeDeleted = new List<XmlNode>();
                foreach (XmlNode child in vrm.ChildNodes)
                {
                    if (child.Name == DevElement.GetName(DNode.Pool))
                    {
                        nodesToBeDeleted.Add(child);
                    }
                }

                foreach (XmlNode nodeToBeDeleted in nodesToBeDeleted)
                {
                    vrm.RemoveChild(nodeToBeDeleted);
                }
            }
            else
            {

                XmlNode toDeleteDevices = null;
                XmlNode tobeDeletedStorages = null;
                // The scan stops once one of each kind has been seen; a later match of one kind
                // replaces an earlier one only while the other kind is still missing.
                foreach (XmlNode child in vrm.ChildNodes)
                {
                    if (child.Name == DevElement.GetName(DNode.VDevices))
                    {
                        toDeleteDevices = child;
                    }
                    if (child.Name == DevElement.GetName(DNode.VStorages))
                    {
                        tobeDeletedStorages = child;
                    }

                    if (toDeleteDevices != null && tobeDeletedStorages != null)
                    {
                        break;
                    }
                }

                if (toDeleteDevices != null)
                {
                    vrm.RemoveChild(toDeleteDevices);
                }

                if (tobeDeletedStorages != null)
                {
                    vrm.RemoveChild(tobeDeletedStorages);
                }
            }

            XMLTreeTools.GetVRMData(vrm).SupportPools = supportPools;
        }

        /// <summary>
        /// Request path segments with these names are dropped by UrlRequestToXPath, so they never
        /// become XPath steps.
        /// </summary>
        public static List<string> NonExistingNodes = new List<string> {
            DevElement.GetName(DNode.Credentials),
            DevElement.GetName(DNode.Password),
            DevElement.GetName(DNode.User)
        };



        public static List<string> DeviecSpecificNodes = new List<string> {
            DevElement.GetName(DNode.Name),
            DevElement.GetName(DNode.Type),
			DevElement.GetName(DNode.MAC),
            DevElement.GetName(DNode.URL),
            DevElement.GetName(DNode.Camera)
        };

        /// <summary>
        /// Element name for each tree node type. Camera and VideoInput share the name camera, so
        /// reverse lookups by name (NodeTypes) return both types.
        /// </summary>
        public static Dictionary<SCTreeNodeType, string> NodeNames = new Dictionary<SCTreeNodeType, string>
        {
            {SCTreeNodeType.Group, "group"},
            {SCTreeNodeType.Device, "device"},
            {SCTreeNodeType.StorageManager, "vrm"},
            {SCTreeNodeType.Camera, "camera"},
            {SCTreeNodeType.VideoInput, "camera"},
            {SCTreeNodeType.Pool, "pool"},
            {SCTreeNodeType.Target, "target"},
            {SCTreeNodeType.Lun, "lun"},
            {SCTreeNodeType.VirtualDevicesRootNode, "devices"},
            {SCTreeNodeType.VirtualStorageSystemsRootNode, "storages"},
            {SCTreeNodeType.All, "myDevices"}
        };


        /// <summary>
        /// Child types each parent type may hold; HasValidParent reads it backwards through
        /// PossibleParentTypes. For example a device may sit under myDevices, group or devices, and
        /// a target only under storages.
        /// </summary>
        public static Dictionary<SCTreeNodeType, List<SCTreeNodeType>> AllowedStucture = new Dictionary<SCTreeNodeType, List<SCTreeNodeType>>
        {
            {SCTreeNodeType.All, new List<SCTreeNodeType>{SCTreeNodeType.Group, SCTreeNodeType.Device, SCTreeNodeType.StorageManager} },
            {SCTreeNodeType.Group, new List<SCTreeNodeType>{SCTreeNodeType.Group, SCTreeNodeType.Device, SCTreeNodeType.StorageManager} },
            {SCTreeNodeType.Device, new List<SCTreeNodeType>{SCTreeNodeType.VideoInput, SCTreeNodeType.Camera} },
            {SCTreeNodeType.StorageManager, new List<SCTreeNodeType>{SCTreeNodeType.Pool, SCTreeNodeType.VirtualDevicesRootNode, SCTreeNodeType.VirtualStorageSystemsRootNode} },
            {SCTreeNodeType.Camera, new List<SCTreeNodeType>{ }},
            {SCTreeNodeType.VideoInput, new List<SCTreeNodeType>{ }},
            {SCTreeNodeType.Pool, new List<SCTreeNodeType>{SCTreeNodeType.VirtualDevicesRootNode, SCTreeNodeType.VirtualStorageSystemsRootNode} },
            {SCTreeNodeType.Target, new List<SCTreeNodeType>{SCTreeNodeType.Lun} },
            {SCTreeNodeType.Lun, new List<SCTreeNodeType>{ } },
            {SCTreeNodeType.VirtualDevicesRootNode, new List<SCTreeNodeType>{SCTreeNodeType.Device, SCTreeNodeType.Group} },
            {SCTreeNodeType.VirtualStorageSystemsRootNode, new List<SCTreeNodeType>{SCTreeNodeType.Target} }
        };

        /// <summary>
        /// True when childNode's local name is the element name of any type allowed under
        /// parentType. parentType must be a key of AllowedStucture, else the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static bool IsCorrect(XmlNode childNode, SCTreeNodeType parentType)
        {
            var isFound = false;
            foreach (var allowedType in AllowedStucture[parentType])
            {
                if (childNode.LocalName == NodeNames[allowedType])
                {
                    isFound = true;
                    break;
                }
            }
            return isFound;
        }

        /// <summary>
        /// True only when index is in range and the segment is a known element name other than
        /// myDevices, devices or storages; UrlRequestToXPath then matches those three by local name
        /// or attribute instead of as a bare step.
        /// </summary>
        public static bool isElementName(string[] elements, int index)
        {
            if (index < elements.Length)
            {
                if (elements[index] == NodeNames[SCTreeNodeType.All])
                {
                    return false;
                }
                if (elements[index] == NodeNames[SCTreeNodeType.VirtualDevicesRootNode])
                {
                    return false;
                }
                if (elements[index] == NodeNames[SCTreeNodeType.VirtualStorageSystemsRootNode])
                {
                    return false;
                }
                return NodeNames.Values.Contains(elements[index]);
            }
            return false;
        }

        public static Dictionary<SCTreeNodeType, List<SCTreeNodeType>> ObligatoryStucture = new Dictionary<SCTreeNodeType, List<SCTreeNodeType>> { };


        /// <summary>
        /// Returns the element itself when it is a group marked site="true", otherwise the first
        /// such group among its descendants in document order, or null when there is none.
        /// </summary>
        public static DevElement GetSiteIfSubnode(DevElement elementToBeDeleted)
        {
            if (elementToBeDeleted.DeviceNodeType == SCTreeNodeType.Group && elementToBeDeleted.HasAttribute(Attr.Get(Attrib.Site)) && elementToBeDeleted.GetAttribute(Attr.Get(Attrib.Site)) == "true")
            {
                return elementToBeDeleted;
            }

            var res = elementToBeDeleted.SelectNodes(".//" + NodeNames[SCTreeNodeType.Group] + string.Format("[@{0}=\"true\"]", Attr.Get(Attrib.Site)));
            if (res.Count > 0)
            {
                return res[0] as DevElement;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Collects the element itself if it is a device or vrm, every vrm below it, and every
        /// device below it that is not inside one of those vrm elements.
        /// </summary>
        public static List<DevElement> GetAllDevices(DevElement elementToBeDeleted)
        {
            List<DevElement> listToReturn = new List<DevElement>();
            if (elementToBeDeleted.DeviceNodeType == SCTreeNodeType.Device || elementToBeDeleted.DeviceNodeType == SCTreeNodeType.StorageManager)
            {
                listToReturn.Add(elementToBeDeleted);
            }

            var resVRM = elementToBeDeleted.SelectNodes(".//" + NodeNames[SCTreeNodeType.StorageManager]);
            // Builds an XPath predicate over the collected vrm ids; with ids 1 and 2 the loop
            // yields "[@id='1'", then "[@id='1' or @id='2'", which is closed after the loop to
            // "[@id='1' or @id='2']".
            string excludeVRM = "";
            foreach (XmlNode vrm in resVRM)
            {
                if (vrm is DevElement vrmDev)
                {
                    var vrmID = vrmDev.GetAttr(Attrib.Id);
                    if (string.IsNullOrEmpty(excludeVRM))
                    {
                        excludeVRM += "[";
                    }
                    if (excludeVRM.Length > 1)
                    {
                        excludeVRM += " or ";
                    }
                    excludeVRM += "@id='" + vrmID + "'";
                    if (!listToReturn.Contains(vrm))
                    {
                        listToReturn.Add(vrmDev);
                    }
                }
            }
            if (!string.IsNullOrEmpty(excludeVRM))
            {
                excludeVRM += "]";
            }


            // Yields for example .//device[not(ancestor::vrm[@id='1' or @id='2'])], so devices
            // nested in the listed vrm elements are left out; when no vrm was found the plain
            // .//device is used.
            var res = elementToBeDeleted.SelectNodes(".//" + NodeNames[SCTreeNodeType.Device] + (string.IsNullOrEmpty(excludeVRM) ? "" : "[not(ancestor::vrm" + excludeVRM + ")]"));
            foreach (XmlNode n in res)
            {
                if (n is DevElement dev)
                {
                    var id = dev.GetAttr(Attrib.Id);
                    if (!listToReturn.Contains(n))
                    {
                        listToReturn.Add(dev);
                    }
                }
            }
            return listToReturn;
        }

        public static string UrlRequestToXPath(string request)
        {
            string[] nodeNames = HttpUtility.UrlDecode(request).Split('/');
            string xPath = "";

            for (int i = 0; i < nodeNames.Length; i++)
            {
                // Empty segments from leading, trailing or doubled slashes are skipped.
                if (string.IsNullOrEmpty(nodeNames[i]) || NonExistingNodes.Contains(nodeNames[i]))
                {
                    continue;
                }
                if (isElementName(nodeNames, i))
                {
                    xPath = xPath + "/" + nodeNames[i];
                    if (i + 1 < nodeNames.Length && !string.IsNullOrEmpty(nodeNames[i + 1]) && !isElementName(nodeNames, i + 1))
                    {
                        xPath = xPath + "[@*='" + nodeNames[i + 1] + "']";
                        // The value segment was consumed as this step's predicate, so the next
                        // iteration skips it.
                        i++;
                    }

                }
                else if (!string.IsNullOrEmpty(nodeNames[i]))
                {
                    if (nodeNames[i].Any(c => c == '[' || c == ']' || c == '@'))
                    {
                        xPath = xPath + "/" + nodeNames[i];//accepts direct xpath names based on @
                    }
                    else
                    {
                        xPath = xPath + "/*[(local-name()='" + nodeNames[i] + "') or (@*='" + nodeNames[i] + "')]";//name OR id in any attribute
                    }
                }
            }

            if (xPath.EndsWith("/"))
                xPath = xPath.Substring(0, xPath.Length - 1);

            return xPath;
        }
        /// <summary>
        /// Returns the nearest node that is a device or vrm DevElement, starting with node itself
        /// and climbing XML ParentNode links; null once the top is passed.
        /// </summary>
        public static DevElement ParentDevice(XmlNode node)
        {
            if (node == null)
                return null;

            if (node is DevElement && IsDevOrVRM(node))
            {
                return node as DevElement;
            }

            return ParentDevice(node.ParentNode);
        }

        public static bool IsDevOrVRM(XmlNode node)
        {
            if (node == null)
                return false;

            return node is DevElement && (((node as DevElement).DeviceNodeType == SCTreeNodeType.Device) || ((node as DevElement).DeviceNodeType == SCTreeNodeType.StorageManager));
        }

        /// <summary>
        /// Attribute that identifies a node: line for camera and video input, none (empty) for
        /// myDevices and the two virtual roots, and id for everything else.
        /// </summary>
        public static string GetUniqueAttrib(SCTreeNodeType type)
        {
            string unique = Attr.Get(Attrib.Id);
            if (type == SCTreeNodeType.Camera || type == SCTreeNodeType.VideoInput)
            {
                unique = Attr.Get(Attrib.Line);
            }
            if (type == SCTreeNodeType.All || type == SCTreeNodeType.VirtualDevicesRootNode || type == SCTreeNodeType.VirtualStorageSystemsRootNode)
            {
                unique = "";
            }
            return unique;
        }

        /// <summary>
        /// Compares two nodes of the same element name by their id attribute: both missing or empty
        /// counts as the same node, only one present counts as different, otherwise the values must
        /// be equal. Null nodes or differing names throw.
        /// </summary>
        public static bool IsSameNode(DevElement localNode, XmlNode putNode)
        {
            if (localNode == null || putNode == null || localNode.LocalName != putNode.LocalName)
            {
                throw new Exception("Invalid node comparison");
            }
            string unique = Attr.Get(Attrib.Id);

            if (localNode.Attributes[unique] == null || string.IsNullOrEmpty(localNode.Attributes[unique].Value))
            {
                if (putNode.Attributes[unique] == null || string.IsNullOrEmpty(putNode.Attributes[unique].Value))
                {
                    return true;
                }
            }
            else
            {
                if (putNode.Attributes[unique] == null || string.IsNullOrEmpty(putNode.Attributes[unique].Value))
                {
                    return false;
                }
                else
                {
                    return putNode.Attributes[unique].Value == localNode.Attributes[unique].Value;
                }
            }


            return false;
        }

        /// <summary>
        /// Searches all descendants of parent at any depth with toCheck's local name and the empty
        /// namespace for one whose key attribute equals toCheck's; the key is name for group and id
        /// for everything else. The first match in document order is returned in element.
        /// </summary>
        public static bool NodeExists(out DevElement element, DevElement parent, XmlNode toCheck)
        {
            element = null;
            XmlNodeList nodes = parent.GetElementsByTagName(toCheck.LocalName, "");

            if (nodes == null || nodes.Count == 0)
            {
                return false;
            }

            var attName = Attr.Get(Attrib.Id);

            if (toCheck.LocalName == NodeNames[SCTreeNodeType.Group])
            {
                attName = Attr.Get(Attrib.Name);
            }
            if (toCheck.LocalName == NodeNames[SCTreeNodeType.Pool])
            {
                attName = Attr.Get(Attrib.Id);
            }

            // toCheck must carry a non-empty key, otherwise this throws instead of returning
            // false.
            if (toCheck.Attributes[attName] == null || string.IsNullOrEmpty(toCheck.Attributes[attName].Value))
            {
                throw new Exception("Invalid XML");
            }
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes[attName] != null && !string.IsNullOrEmpty(node.Attributes[attName].Value) && node.Attributes[attName].Value == toCheck.Attributes[attName].Value)
                {
                    element = node as DevElement;
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Looks the device up in the system config of parent, first by the id attribute and then
        /// by the ip read from the URL child, both through GetDeviceByUrlID. On a hit it finds the
        /// element with that id in parent's document, and it returns true only when both the config
        /// entry and the element are found.
        /// </summary>
        public static bool DeviceExists(out DevElement existingElement, DevElement parent, XmlNode toCheck)
        {
            existingElement = null;
            XmlNode urlNode = null;
            bool found = false;
            foreach (XmlNode node in toCheck.ChildNodes)
            {
                if (node.Name == DevElement.GetName(DNode.URL))
                {
                    urlNode = node;
                    break;
                }

            }

            string ip = null;
            string port = null;
            if (urlNode != null)
            {
                DeviceXML.GetURLFromUrlNode(urlNode, out ip, out port);
            }

            ISystemConfig sc = SystemConfigCollection.Get(parent.GetSystemConfigID(true));
            string id = toCheck.Attributes[Attr.Get(Attrib.Id)] != null ? toCheck.Attributes[Attr.Get(Attrib.Id)].Value : null;
            if (sc != null)
            {
                SCDevice dev = null;

                if (!string.IsNullOrEmpty(id))
                {
                    dev = sc.GetDeviceByUrlID(id);
                    if (dev != null)
                    {
                        // A config hit on the id blocks the ip lookup below, so if no element
                        // carries that id the result is false even when the ip would match.
                        found = true;
                        try
                        {
                            // The leading // searches from the document root, not just under
                            // parent; an exception from the query leaves existingElement null.
                            existingElement = parent.SelectSingleNode(string.Format("//*[@id='{0}']", id)) as DevElement;
                        }
                        catch { }
                    }
                }

                if (!found && !string.IsNullOrEmpty(ip))
                {
                    dev = sc.GetDeviceByUrlID(ip);
                    if (dev != null)
                    {
                        found = true;
                        try
                        {
                            existingElement = parent.SelectSingleNode(string.Format("//*[@id='{0}']", ip)) as DevElement;
                        }
                        catch { }
                    }
                }
            }

            return found && existingElement != null;
        }

        /// <summary>
        /// Builds the |-joined path of group names from outermost to innermost, walking up through
        /// GetParentDeviecNode and passing over non-group nodes until the walk runs out or meets a
        /// vrm. Groups A holding B holding a device give A|B. The first call skips the null and vrm
        /// checks, so node must not be null there.
        /// </summary>
        public static void GroupOfNode(DevElement node, bool firstRun, ref string group)
        {
            if (!firstRun)
            {
                if (node == null || node.DeviceNodeType == SCTreeNodeType.StorageManager)
                    return;
            }
            if (node.DeviceNodeType == SCTreeNodeType.Group)
            {
                group = node.GetAttr(Attrib.Name) + (!string.IsNullOrEmpty(group) ? "|" + group : string.Empty);
            }
            GroupOfNode(node.GetParentDeviecNode(), false, ref group);
        }

        /// <summary>
        /// Climbs to the nearest group marked site="true" and returns the group path that ends at
        /// it; gives null when a vrm or the top is reached first.
        /// </summary>
        public static string GetSite(DevElement localParentNode)
        {
            if (localParentNode == null || localParentNode.DeviceNodeType == SCTreeNodeType.StorageManager)
                return null;

            if (localParentNode.DeviceNodeType == SCTreeNodeType.Group && localParentNode.HasAttribute(Attr.Get(Attrib.Site)) && localParentNode.GetAttr(Attrib.Site) == "true")
            {
                string group = null;
                GetGroup(localParentNode, ref group);
                return group;
            }

            return GetSite(localParentNode.GetParentDeviecNode());
        }

        /// <summary>
        /// Prepends each group name while walking upward and stops at the first node that is not a
        /// group, so only an unbroken chain of groups is included; a site group S under B under A
        /// gives S, then B|S, then A|B|S.
        /// </summary>
        public static void GetGroup(DevElement localParentNode, ref string group)
        {
            if (localParentNode == null || localParentNode.DeviceNodeType == SCTreeNodeType.StorageManager)
                return;

            if (localParentNode.DeviceNodeType == SCTreeNodeType.Group)
            {
                group = localParentNode.GetAttr(Attrib.Name) + (!string.IsNullOrEmpty(group) ? "|" + group : string.Empty);
                GetGroup(localParentNode.GetParentDeviecNode(), ref group);
            }
        }

        /// <summary>
        /// Returns the id of the nearest pool at or above the node, or -1 when there is none or it
        /// has no id attribute; an id that does not parse gives 0, since int.TryParse sets its out
        /// value to 0 on failure.
        /// </summary>
        public static int GetPoolId(DevElement localParentNode)
        {
            if (localParentNode == null)
                return -1;

            if (localParentNode.DeviceNodeType == SCTreeNodeType.Pool)
            {
                int id = -1;
                if (localParentNode.Attributes[Attr.Get(Attrib.Id)] != null)
                {
                    int.TryParse(localParentNode.Attributes[Attr.Get(Attrib.Id)].Value, out id);
                }
                return id;
            }

            return GetPoolId(localParentNode.GetParentDeviecNode());
        }


        /// <summary>
        /// Reads connection details from a device element: the URL child, the type child, and user
        /// and password under credentials, with the unreachable status switching connect off.
        /// Values not found stay empty, NA or true.
        /// </summary>
        public static void ParseDeviceXML(XmlNode toCreate, out string url, out string login, out SecureString password, out DeviceType devType, out bool connect)
        {
            url = login = string.Empty;
            password = new SecureString();
            devType = DeviceType.NA;
            connect = true;
            XmlNode urlNode = null;
            XmlNode typeNode = null;
            XmlNode usernameNode = null;
            XmlNode passwordNode = null;
            if (toCreate is XmlElement && (toCreate as XmlElement).HasAttribute(Attr.Get(Attrib.Status)) && (toCreate as XmlElement).GetAttribute(Attr.Get(Attrib.Status)) == DeviceXML.s_statusXML[DeviceStatus.Unreachable])
            {
                connect = false;
            }
            // This loop has no break, so when a child kind repeats, the last one wins.
            foreach (XmlNode node in toCreate.ChildNodes)
            {
                if (node.Name == DevElement.GetName(DNode.URL))
                {
                    urlNode = node;
                }
                else if (node.Name == DevElement.GetName(DNode.Type))
                {
                    typeNode = node;
                }
                else if (node.Name == DevElement.GetName(DNode.Credentials))
                {
                    foreach (XmlNode crd in node.ChildNodes)
                    {
                        if (crd.Name == DevElement.GetName(DNode.User))
                        {
                            usernameNode = crd;
                        }
                        if (crd.Name == DevElement.GetName(DNode.Password))
                        {
                            passwordNode = crd;
                        }

                    }
                }
            }

            if (urlNode != null)
            {
                url = urlNode.InnerText;
                // The URL text is normalised through RcppTools.Url; a user or password embedded in
                // it is taken only when present.
                RcppTools.Url urlRcpp = new RcppTools.Url(url);
                url = urlRcpp.URL;
                if (urlRcpp.SecurePassword.Length > 0)
                {
                    password = urlRcpp.SecurePassword;
                }
                
                if(!string.IsNullOrEmpty(urlRcpp.Username))
                {
                    login = urlRcpp.Username;
                }
            }

            // The credentials child overrides the URL values, but only when both user and password
            // are given.
            if (usernameNode != null && passwordNode != null)
            {
                login = usernameNode.InnerText;
                password = SecureStringTools.SecureString(passwordNode.InnerText, false);
            }

            if (typeNode != null)
            {
                // The type is matched by display name against DeviceTypes.DeviceTypeInfo; with no
                // match devType stays NA.
                var res = DeviceTypes.DeviceTypeInfo.Where(kvp => kvp.Value.Name == typeNode.InnerText);
                if (res.Count() > 0)
                {
                    devType = res.First().Key;
                }
            }
        }
        /// <summary>
        /// Checks that both the incoming node's own XML parent and the local tree parent are
        /// allowed parent types for it; for a device the allowed parents are myDevices, group and
        /// devices. A document root, or a null local parent, passes its check.
        /// </summary>
        public static bool HasValidParent(DevElement localParentNode, XmlNode toCreate)
        {
            SCTreeNodeType[] nodeTypes = NodeTypes(toCreate);
            SCTreeNodeType[] allowedParentTypes = PossibleParentTypes(nodeTypes);

            bool parentValid = true;
            if (toCreate.ParentNode != null && toCreate.ParentNode.NodeType != XmlNodeType.Document)
            {
                parentValid = IsValidNode(toCreate.ParentNode, allowedParentTypes);
            }

            bool between = true;
            if (localParentNode != null)
            {
                between = IsValidNode(localParentNode, allowedParentTypes);
            }

            return parentValid && between;
        }

        /// <summary>
        /// True when any type that node's local name maps to is in allowedTypes; an unknown name
        /// maps to no types and gives false.
        /// </summary>
        public static bool IsValidNode(XmlNode node, SCTreeNodeType[] allowedTypes)
        {
            bool found = false;
            SCTreeNodeType[] parentNodeTypes = NodeTypes(node);
            foreach (SCTreeNodeType type in parentNodeTypes)
            {
                if (allowedTypes.Contains(type))
                {
                    found = true;
                    break;
                }
            }

            return found;
        }
        /// <summary>
        /// Reverse lookup of AllowedStucture: every parent type that lists at least one of types,
        /// without duplicates. Camera or VideoInput gives Device, and Pool gives StorageManager.
        /// </summary>
        public static SCTreeNodeType[] PossibleParentTypes(SCTreeNodeType[] types)
        {
            List<SCTreeNodeType> possibleParentTypes = new List<SCTreeNodeType>();


            foreach (KeyValuePair<SCTreeNodeType, List<SCTreeNodeType>> pair in AllowedStucture)
            {
                foreach (SCTreeNodeType type in pair.Value)
                {
                    if (types.Contains(type))
                    {
                        if (!possibleParentTypes.Contains(pair.Key))
                        {
                            possibleParentTypes.Add(pair.Key);
                        }
                    }
                }
            }

            return possibleParentTypes.ToArray();
        }

        /// <summary>
        /// Reverse lookup of NodeNames by local name; camera gives Camera and VideoInput, and an
        /// unknown name gives an empty array.
        /// </summary>
        public static SCTreeNodeType[] NodeTypes(XmlNode toCheck)
        {
            List<SCTreeNodeType> types = new List<SCTreeNodeType>();
            foreach (KeyValuePair<SCTreeNodeType, string> pair in NodeNames)
            {
                if (pair.Value == toCheck.LocalName)
                {
                    if (!types.Contains(pair.Key))
                    {
                        types.Add(pair.Key);
                    }

                }
            }

            return types.ToArray();
        }


        /// <summary>
        /// Copies every attribute except id from putNode onto localNode. The result is true only
        /// when an attribute already on localNode changed value; newly added attributes are written
        /// but do not count. Null input changes nothing and gives false.
        /// </summary>
        public static bool UpdateAttributes(DevElement localNode, XmlNode putNode)
        {
            bool SCChanged = false;
            if (localNode == null || putNode == null)
            {
                return SCChanged;
            }

            foreach (XmlAttribute attr in putNode.Attributes)
            {
                if (attr.Name == Attr.Get(Attrib.Id))
                {
                    continue;
                }
                if (localNode.Attributes[attr.Name] != null && localNode.Attributes[attr.Name].Value != attr.Value)
                {
                    SCChanged = true;
                }
                localNode.SetAttribute(attr.Name, attr.Value);

            }
            return SCChanged;
        }
    }
    /// <summary>
    /// Name/value pair for an XML attribute, plus the static map from Attrib values to attribute
    /// names.
    /// </summary>
    public class Attr
    {
        public string Name;
        public string Value;
        /// <summary>
        /// Throws KeyNotFoundException for an Attrib missing from s_attributes.
        /// </summary>
        public static string Get(Attrib name)
        {
            return s_attributes[name];
        }

        /// <summary>
        /// Wraps this pair in a new one-item Attributes list.
        /// </summary>
        public Attributes ToAttributes()
        {
            return new Attributes { this };
        }

        public Attr(Attrib name, string value)
        {
            Name = s_attributes[name];
            Value = value;
        }
        public Attr(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Two pairs are equal when both name and value match; GetHashCode sums both hashes, so
        /// equal pairs hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Attr && ((obj as Attr).Name == Name && (obj as Attr).Value == Value);
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode() + Value.GetHashCode();
        }

        private static Dictionary<Attrib, string> s_attributes = new Dictionary<Attrib, string> {
            { Attrib.Reference, "ref"},
            { Attrib.NetworkScan, "networkScan"},
            { Attrib.Id, "id" }  ,
            { Attrib.Name, "name" }  ,
            { Attrib.Site, "site" }  ,
            { Attrib.Info, "info" }  ,
            { Attrib.Line, "line" }  ,
            { Attrib.Status, "status" }  ,
            { Attrib.Pool, "pool" } ,
            { Attrib.Type, "type" },
        };
    }

    public class Attributes : List<Attr>
    {
        public Attributes() { }
    }
}
