/*
 * Builds and rewrites the XML elements of a device tree. DevElement is an XmlElement that also
 * carries a tree node type, a database ID, a URL ID and a free Tag, and VRMData is the lookup
 * state kept in the Tag of storage manager nodes. Element names come from one static DNode-to-name
 * table, and the typed constructors turn a DNode into both a name and a node type.
 * GetSystemConfigID climbs the parent chain to find the owning ID. The Transform methods return
 * detached copies: TransformDevice keeps only the ID and pool attributes, checks the MAC, URL and
 * credentials children, replaces each camera child with the output of TransformCamera and writes
 * back the rebuilt URL.
 */
using System.Collections.Generic;
using System.Xml;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices.ConfigService
{
    /// <summary>
    /// Per-storage-manager lookup state; the converters in DeviceXML store a fresh instance in
    /// DevElement.Tag for each vrm node they create.
    /// </summary>
    public class VRMData
    {
        public VRMData() { }

        /// <summary>
        /// Empties the three dictionaries but leaves SupportPools at its current value.
        /// </summary>
        public void Clear()
        {
            DevicesByID.Clear();
            RemapIDs.Clear();
            RemapIDsReverse.Clear();
        }

        public Dictionary<string, DevElement> DevicesByID = new Dictionary<string, DevElement>();
        public Dictionary<string, string> RemapIDs = new Dictionary<string, string>();
        public Dictionary<string, string> RemapIDsReverse = new Dictionary<string, string>();
        public bool SupportPools = true;
    }

    /// <summary>
    /// The extra fields (node type, DatabaseID, Tag, UrlID) are plain C# members held only on this
    /// object and are not written out as XML attributes.
    /// </summary>
    public class DevElement : XmlElement
    {
        #region Data

        // node name / value pairs
        private static Dictionary<DNode, string> s_commonNodeNames = new Dictionary<DNode, string>()
        {
            { DNode.URL, "url" },
            { DNode.Type, "type" },
            { DNode.Credentials, "credentials" },
            { DNode.User, "user" },
            { DNode.Password, "password" },

            { DNode.RootDevices, "devices" },
            { DNode.RootMyDevices, "myDevices" },
            { DNode.Camera, "camera" },

            { DNode.Name, "name" },
            { DNode.MAC, "mac" },

            { DNode.Device, "device" },
            { DNode.VRM, "vrm" },
            { DNode.Pool, "pool" },
            { DNode.VStorages, "storages" },
            { DNode.VDevices, "devices" },

            { DNode.iSCSI, "iscsi" },
            { DNode.Target, "target" },
            { DNode.Lun, "lun" },
            { DNode.Group, "group" }
        };

        #endregion

        #region Properties

        /// <summary>
        /// A DNode with no entry in the table throws KeyNotFoundException. RootDevices and VDevices
        /// both map to "devices", so the name alone does not tell them apart.
        /// </summary>
        public static string GetName(DNode name)
        {
            return s_commonNodeNames[name];
        }


        // For more info see description of attribute "class" in VidosLiteDeviceList\Resources\Devices\ConfigService\devicesTree.xml
        private SCTreeNodeType m_nodeType = SCTreeNodeType.All;
        /// <summary>
        /// GetSystemConfigID reads this on nodes of type All, and on StorageManager nodes reached
        /// from a child.
        /// </summary>
        public string DatabaseID = "";

        /// <summary>
        /// Defaults to All, which makes GetSystemConfigID return this node's own DatabaseID.
        /// </summary>
        public SCTreeNodeType DeviceNodeType
        {
            get { return m_nodeType; }
            set { m_nodeType = value; }
        }

        #endregion


        #region CreateNodes

        #region GetNodeType for internal server lists
        // !!! This code has to be syncronized with netwrokConfigTreeXmlTemplate.xml
        private static SCTreeNodeType TypeFromDNode(DNode localName)
        {
            // DNode values not listed, such as URL or Name, fall through and keep All.
            SCTreeNodeType res = SCTreeNodeType.All;
            switch (localName)
            {
                case DNode.VRM:
                    res = SCTreeNodeType.StorageManager;
                    break;
                case DNode.RootDevices:
                case DNode.RootMyDevices:
                    res = SCTreeNodeType.All;
                    break;
                case DNode.Camera:
                    res = SCTreeNodeType.VideoInput;
                    break;
                case DNode.Device:
                    res = SCTreeNodeType.Device;
                    break;
                case DNode.Pool:
                    res = SCTreeNodeType.Pool;
                    break;
                // VStorages and VDevices share one node type.
                case DNode.VStorages:
                    res = SCTreeNodeType.VirtualStorageSystemsRootNode;
                    break;
                case DNode.VDevices:
                    res = SCTreeNodeType.VirtualStorageSystemsRootNode;
                    break;
                case DNode.iSCSI:
                    res = SCTreeNodeType.iSCSI;
                    break;
                case DNode.Target:
                    res = SCTreeNodeType.Target;
                    break;
                case DNode.Lun:
                    res = SCTreeNodeType.Lun;
                    break;
                case DNode.Group:
                    res = SCTreeNodeType.Group;
                    break;
            }
            return res;
        }
        #endregion

        /// <summary>
        /// Produces a vrm element typed StorageManager, the same as DevElement(DNode.VRM, doc).
        /// </summary>
        public DevElement(IDevice device, XmlDocument doc)
            : this(DNode.VRM, doc)
        { }


        /// <summary>
        /// Both the element name and the node type come from the DNode. Example: DNode.Camera gives
        /// a "camera" element of type VideoInput.
        /// </summary>
        public DevElement(DNode localName, XmlDocument doc)
            : this(TypeFromDNode(localName), "", localName, "", doc)
        { }


        public DevElement(SCTreeNodeType type, DNode localName, XmlDocument doc)
            : this(type, "", localName, "", doc)
        { }


        /// <summary>
        /// Throws KeyNotFoundException through the name table if localName has no entry.
        /// </summary>
        public DevElement(SCTreeNodeType type, string prefix, DNode localName, string nameSpace, XmlDocument doc)
            : this(type, prefix, s_commonNodeNames[localName], nameSpace, doc)
        { }


        /// <summary>
        /// Every typed constructor ends here. The name-only constructors below skip it, so their
        /// node type stays All.
        /// </summary>
        public DevElement(SCTreeNodeType type, string prefix, string localName, string nameSpace, XmlDocument doc)
            : this(prefix, localName, nameSpace, doc)
        {
            m_nodeType = type;
        }
        #endregion


        /// <summary>
        /// Empty prefix and namespace URI. The converters use it for plain children such as url,
        /// name, type, mac and camera.
        /// </summary>
        public DevElement(string localName, XmlDocument doc)
            : base("", localName, "", doc)
        { }

        public DevElement(string prefix, string localName, string nameSpace, XmlDocument doc)
            : base(prefix, localName, nameSpace, doc)
        { }


        /// <summary>
        /// The converters in DeviceXML store a VRMData here on vrm nodes and a Url on url nodes.
        /// </summary>
        public object Tag;
        public string UrlID;

        #region Manage common element node names

        /// <summary>
        /// Returns "" both when the attribute is absent and when its value is empty, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        public string GetAttr(Attrib name)
        {
            if (this.Attributes != null && this.Attributes[Attr.Get(name)] != null && !string.IsNullOrEmpty(this.Attributes[Attr.Get(name)].Value))
                return this.Attributes[Attr.Get(name)].Value;
            return "";
        }

        /// <summary>
        /// SetAttribute adds the attribute or overwrites an existing value.
        /// </summary>
        public void SetAttrib(Attrib name, string value)
        {
            SetAttribute(Attr.Get(name), value);
        }

        public void removeAttrib(Attrib name)
        {
            RemoveAttribute(Attr.Get(name));
        }

        /// <summary>
        /// Null when there is no parent or when the parent is a plain XmlElement rather than a
        /// DevElement.
        /// </summary>
        public DevElement GetParentDeviecNode()
        {
            return this.ParentNode as DevElement;
        }

        public string GetSystemConfigID(bool first = true)
        {
            // && binds tighter than ||, so the test reads (!first && StorageManager) || All. A
            // node of type All returns its own DatabaseID at once, and a StorageManager node does
            // so only when reached from a child. Any other node, and a StorageManager node asked
            // directly, defers to its parent with first set to false. Example: a VideoInput camera
            // under a vrm asks the vrm, which returns its DatabaseID. With no DevElement parent
            // the result is null.
            if (!first && DeviceNodeType == SCTreeNodeType.StorageManager || DeviceNodeType == SCTreeNodeType.All)
                return DatabaseID;

            DevElement parent = GetParentDeviecNode();
            if (parent != null)
                return parent.GetSystemConfigID(false);
            return null;
        }

        /// <summary>
        /// Returns a detached copy of a camera child that keeps only its line value and text. When
        /// compleat is true, the copy also receives the attributes and children of the camera's
        /// current XML.
        /// </summary>
        private XmlElement TransformCamera(XmlElement sourceElement, SCCamera camera, bool compleat = true)
        {
            XmlElement retValue = sourceElement.Clone() as XmlElement;
            XmlElement target = camera.CurrentXML;
            // Line and name are read before RemoveAll, because RemoveAll strips both the
            // attributes and the children from the copy.
            string cameraID = retValue.GetAttribute("line");
            string name = retValue.InnerText;
            retValue.RemoveAll();

            if (compleat)
            {
                // copy attributes
                foreach (XmlAttribute attribute in target.Attributes)
                    retValue.SetAttribute(attribute.Name, attribute.Value);
                // copy child nodes
                foreach (XmlNode childNode in target.ChildNodes)
                    retValue.SetNodeValue(childNode.LocalName, childNode.InnerXml);
            }
            // The id and name are set after the copy loop, so the line value replaces any id
            // attribute taken from the camera XML.
            retValue.SetCompleat(compleat);
            // copy id
            retValue.SetAttribute("id", cameraID);
            // copy name
            retValue.SetNodeValue(GetName(DNode.Name), name);

            return retValue;
        }

        /// <summary>
        /// Creates a new element with this element's name that carries only the Id attribute and a
        /// name child filled from the Name attribute. The owner document creates it but does not
        /// attach it.
        /// </summary>
        public XmlElement TransformPool(SCPool scPool, bool compleated = true)
        {
            XmlElement target = OwnerDocument.CreateElement(LocalName);
            // copy id
            target.SetAttribute(Attr.Get(Attrib.Id), this.GetAttribute(Attr.Get(Attrib.Id)));
            target.SetCompleat(compleated);

            XmlElement nameNode = this.OwnerDocument.CreateElement(GetName(DNode.Name));
            nameNode.InnerText = this.GetAttribute(Attr.Get(Attrib.Name));
            target.AppendChild(nameNode);

            return target;
        }

        public XmlElement TransformDevice(SCDevice scDevice, bool compleated = true)
        {
            // Works on a clone of this element, so the element itself stays unchanged.
            return TransformDevice(this, scDevice, compleated);
        }

        public XmlElement TransformDevice(XmlElement target, SCDevice scDevice, bool compleated = true)
        {
            // All edits go to the clone, and target itself is not modified.
            XmlElement retValue = target.Clone() as XmlElement;
            string sc_id;
            // The name of the ID attribute depends on the device's node type.
            scDevice.NodeType.GetIDName(out sc_id);
            retValue.SetAttribute(sc_id, scDevice.ID);

            // remove all unwanted attributes
            List<string> unwantedAttributes = new List<string>();
            // Names are collected first and removed afterwards, so the attribute collection is not
            // changed while it is being enumerated. Only the ID attribute and the Pool attribute
            // remain.
            foreach (XmlAttribute attr in retValue.Attributes)
            {
                if (attr.Name == sc_id || attr.Name == Attr.Get(Attrib.Pool))
                    continue;
                unwantedAttributes.Add(attr.Name);
            }
            foreach (string attr in unwantedAttributes)
                retValue.RemoveAttribute(attr);

            // remove all unwanted nodes
            List<XmlNode> unwantedNodes = new List<XmlNode>();
            // A copy of the device URL. The url and credentials children below change it, and it
            // is written back at the end.
            Url url = scDevice.URL.Clone();
            bool foundCredentials = false;
            // Camera replacements are deferred for the same reason as the attribute removal:
            // ChildNodes is still being enumerated.
            List<KeyValuePair<XmlElement, XmlElement>> transformedCameraNodes = new List<KeyValuePair<XmlElement, XmlElement>>();
            foreach (XmlNode child in retValue.ChildNodes)
            {
                XmlElement childElem = child as XmlElement;
                if (child.LocalName == GetName(DNode.Camera))
                {
                    // Compleat camera
                    SCCamera camera = scDevice[childElem.GetAttribute(Attr.Get(Attrib.Line))];
                    // The Line attribute selects the SCCamera from the device, and the transformed
                    // copy replaces this child after the loop.
                    transformedCameraNodes.Add(new KeyValuePair<XmlElement, XmlElement>(childElem, TransformCamera(childElem, camera)));
                }
                else if (child.LocalName == GetName(DNode.Name) || child.LocalName == GetName(DNode.Group)) // Filter '&' as well here
                    child.InnerText = Britetec.VidosLite.ConfigManager.Utility.XmlStringValueController.RemoveEvilChars(child.InnerText, "<>|&\"");
                else if (child.LocalName == GetName(DNode.MAC) && child.InnerText.Length > 0)
                {
                    // A MAC must have exactly 17 characters. It is lowercased and split on '-'
                    // into six pairs of two characters, and a pair with no digit must be two
                    // letters no greater than 'f'. Example: "00-1A-2b-3C-4d-5E" passes, while
                    // "00-1A-2b-3C-4d-GG" fails because 'g' > 'f'. Every failure throws
                    // System.Exception.
                    if (child.InnerText.Length != 17)
                        throw new System.Exception("can not parse MAC");
                    string[] parts = child.InnerText.ToLower().Split("-".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 6)
                        throw new System.Exception("can not parse MAC");
                    foreach (string part in parts)
                    {
                        if (part.Length != 2)
                            throw new System.Exception("can not parse MAC");
                        // A pair that contains at least one digit skips the letter checks below.
                        if (!(char.IsDigit(part[0]) || char.IsDigit(part[1])))
                        {
                            if (!(char.IsLetter(part[0]) && char.IsLetter(part[1])))
                                throw new System.Exception("can not parse MAC");
                            if (part[0] > 'f' || part[1] > 'f')
                                throw new System.Exception("can not parse MAC");
                        }
                    }
                }
                else if (child.LocalName == GetName(DNode.Type))
                {
                    // type node is left unchanged
                }
                else if (child.LocalName == GetName(DNode.URL))
                {
                    // Update url because of changed users
                    if (!url.ParseUrl(child.InnerText, true))
                        throw new System.Exception("Can not parse URL");
                }
                else if (child.LocalName == GetName(DNode.Credentials))
                {
                    // Credentials force the URL to be rewritten below, even when compleated is
                    // false.
                    foundCredentials = true;
                    XmlNode userNode = null;
                    XmlNode passwordNode = null;
                    // If several user or password children exist, the last one of each is used.
                    foreach (XmlNode credentials in child.ChildNodes)
                    {
                        if (credentials.Name == GetName(DNode.User))
                            userNode = credentials;
                        if (credentials.Name == GetName(DNode.Password))
                            passwordNode = credentials;
                    }

                    // A missing user or password child clears that part of the URL rather than
                    // keeping the old value.
                    url.Username = userNode != null ? userNode.InnerText : "";
                    url.Password = passwordNode != null ? passwordNode.InnerText : "";
                }
            }

            foreach (XmlNode unwantedNode in unwantedNodes)
                retValue.RemoveChild(unwantedNode);

            // ReplaceChild takes the new node first and the old node second.
            foreach (KeyValuePair<XmlElement, XmlElement> transformedCamera in transformedCameraNodes)
                retValue.ReplaceChild(transformedCamera.Value, transformedCamera.Key);

            // the passed info is from a SCDevice and should contain all infos
            // compleated = false should create a node for server to delete all further information on this device
            if (compleated | foundCredentials)
            {
                // Runs when the node is complete or when credentials were found. An incomplete
                // node without credentials keeps the url child it had in the copy. The rebuilt URL
                // string is passed to the callback, which stores it as the url child's value.
                url.UseUnsafe(urlString =>
                {
                    retValue.SetNodeValue(GetName(DNode.URL), urlString);
                });
            }

            retValue.SetCompleat(compleated);
            return retValue;
        }
        #endregion
    }
}
