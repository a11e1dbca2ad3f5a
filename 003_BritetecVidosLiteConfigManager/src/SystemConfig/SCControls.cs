/*
 * Wraps the device entries of a system configuration XML as objects. SCDevice reads and writes a
 * device element's child nodes, its pool attribute, its type-id block, its tags and its url, and
 * holds its cameras as child elements. SCDeviceCollection keys devices by ID and keeps a second
 * index from url ID to the IDs of the devices sharing that url. The index is kept current through
 * the idChanged and urlIDChanged events that each device raises. Create on the collection builds
 * the devices, subscribes to them and fills the index, and ItemAdded, ItemRemoved and Clear keep
 * both in step afterwards. SCFactory hands out one shared XmlDocument, and SCFetchGroup loads user
 * groups from the configuration for lookup by ID or name.
 */
using System;
using System.Collections;
using System.Xml;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Collections.Concurrent;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    /// <summary>
    /// One device element of the configuration; the SCCollection base holds its cameras, keyed by
    /// string, in m_elementsDict.
    /// </summary>
    public class SCDevice : SCCollection<SCCamera>
    {
        /// <summary>
        /// Identifies the device's child nodes; ChildNodesNames maps each one to the XML name
        /// actually used, so types is stored as "typeids".
        /// </summary>
        internal enum ChildNodes
        {
            mac = 1,
            name = 2,
            type = 3,
            group = 4,
            recmanagement = 5,
            clusterid = 6,
            types = 7,
            tags = 8,
            fwversion = 9,
            ctn = 10
        }
        /// <summary>
        /// Name of the node that Firmware reads first and that MoveFirmwareNode merges into
        /// fwversion and then removes.
        /// </summary>
        private const string firmwarePath = "firmware";

        /// <summary>
        /// Signature shared by idChanged and urlIDChanged: the device raising it, then the old and
        /// the new identifier.
        /// </summary>
        public delegate void IDChangedEvent(SCDevice device, string oldID, string newID);

        internal static Dictionary<ChildNodes, string> ChildNodesNames = new Dictionary<ChildNodes, string>
        {
            {ChildNodes.mac, "mac" },
            {ChildNodes.name, "name"},
            {ChildNodes.type, "type"},
            {ChildNodes.group, "group"},
            {ChildNodes.recmanagement, "recmanagement"},
            {ChildNodes.clusterid, "clusterid"},
            {ChildNodes.tags, "tags"},
            {ChildNodes.types, "typeids"},
            {ChildNodes.fwversion, "fwversion"},
            {ChildNodes.ctn, "ctn"}
        };

        /// <summary>
        /// Children of the typeids element; bicom is read by TypesIDs by its literal name and has
        /// no entry in the two lookup tables below.
        /// </summary>
        private enum ChildNodesTypes
        {
            hardware = 1,
            product,
            variant,
            bicom,
            submodel,
        }

        /// <summary>
        /// Child names used for lookups made relative to the typeids element passed to
        /// GetNodeValue.
        /// </summary>
        private static Dictionary<ChildNodesTypes, string> s_typeIdChildNames = new Dictionary<ChildNodesTypes, string>
        {
            { ChildNodesTypes.hardware, "hardware" },
            { ChildNodesTypes.product, "product" },
            { ChildNodesTypes.variant, "variant" },
            { ChildNodesTypes.submodel, "submodel" }
        };

        /// <summary>
        /// Paths relative to the device element, used by the setters so that SetNodeValue writes
        /// below typeids.
        /// </summary>
        private static Dictionary<ChildNodesTypes, string> s_typeIdChildXpath = new Dictionary<ChildNodesTypes, string>
        {
            { ChildNodesTypes.hardware, "typeids/hardware" },
            { ChildNodesTypes.product, "typeids/product" },
            { ChildNodesTypes.variant, "typeids/variant" },
            { ChildNodesTypes.submodel, "typeids/submodel" }
        };
        /// <summary>
        /// Default children and their initial values, exposed to the base class through
        /// ChildNamesValues; type starts as the type string for an unknown device.
        /// </summary>
        private static readonly Dictionary<string, string> s_childNamesValues = new Dictionary<string, string> {
            {ChildNodesNames[ChildNodes.mac], string.Empty},
            {ChildNodesNames[ChildNodes.name], string.Empty},
            {ChildNodesNames[ChildNodes.type], DeviceTypes.GetTypeString(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.unknown) },
            {ChildNodesNames[ChildNodes.group], string.Empty},
            {ChildNodesNames[ChildNodes.fwversion], string.Empty},
            {ChildNodesNames[ChildNodes.ctn], string.Empty},
        };

        /// <summary>
        /// Exposed through BelongsTo: the pool attribute and the group child.
        /// </summary>
        private static List<string> s_belongsTo = new List<string> { "@pool", "group" };
        /// <summary>
        /// Value Recmanagement returns when the recmanagement node is absent.
        /// </summary>
        private static string s_recmanagement = "0";

        protected override Dictionary<string, string> ChildNamesValues => SCDevice.s_childNamesValues;

        /// <summary>
        /// Builds a new dictionary on every read, pairing the fwversion name with the firmware node
        /// name for the base class.
        /// </summary>
        protected override Dictionary<string, string> RenamedChilds { 
            get
            {
                return new Dictionary<string, string>
                {
                    {ChildNodesNames[ChildNodes.fwversion], firmwarePath },
                };
            }
        }
        public event IDChangedEvent idChanged;
        public event IDChangedEvent urlIDChanged;
        /// <summary>
        /// Holds the device's url; the constructor and SetUrl subscribe UrlIDChanged to it, so an
        /// ID change inside the url reaches the collection.
        /// </summary>
        private Url m_url = new Url();


        public string MAC
        {
            get { return GetNodeValue(ChildNodesNames[ChildNodes.mac], string.Empty); }
            set { SetNodeValue(value, ChildNodesNames[ChildNodes.mac]); }
        }
        public string Name
        {
            get { return GetNodeValue(ChildNodesNames[ChildNodes.name], string.Empty); }
            set { SetNodeValue(value, ChildNodesNames[ChildNodes.name]); }
        }
        public string Type
        {
            get { return GetNodeValue(ChildNodesNames[ChildNodes.type], string.Empty); }
            set
            {
                // The same character set goes to the check and to the removal, and only the result
                // of the removal is stored.
                var substitution = "<>|&\"";
                XmlStringValueController.CheckEvilChars(value, substitution);
                SetNodeValue(XmlStringValueController.RemoveEvilChars(value, substitution), ChildNodesNames[ChildNodes.type]);
            }
        }
        public string Firmware
        {
            // A non-empty firmware node wins over fwversion: for firmware "2.1" and fwversion
            // "1.0" this returns "2.1", and with firmware empty or absent it returns "1.0".
            get
            {
                string fwversionNodeName = ChildNodesNames[ChildNodes.fwversion];
                var fwversionNode = GetXMLNode(firmwarePath, DbXML);
                var fwversionAttr = GetXMLNode(fwversionNodeName, DbXML);

                string fwversionNodeVal = fwversionNode != null ? GetNodeValue(firmwarePath, string.Empty) : string.Empty;
                string fwversionAttrVal = fwversionAttr != null ? GetNodeValue(fwversionNodeName, string.Empty) : string.Empty;
                if (fwversionNodeVal.Length > 0)
                    fwversionAttrVal = fwversionNodeVal;
                return fwversionAttrVal;
            }
            set { SetNodeValue(value, ChildNodesNames[ChildNodes.fwversion]); }
        }
        public string CTN
        {
            get { return GetNodeValue(ChildNodesNames[ChildNodes.ctn], string.Empty); }
            set { SetNodeValue(value, ChildNodesNames[ChildNodes.ctn]); }
        }
        public string Group
        {
            get { return GetNodeValue(ChildNodesNames[ChildNodes.group], string.Empty); }
            set { SetNodeValue(value, ChildNodesNames[ChildNodes.group]); }
        }
        public string Recmanagement
        {
            get { return GetNodeValue(ChildNodesNames[ChildNodes.recmanagement], s_recmanagement); }
            set { SetNodeValue(value, ChildNodesNames[ChildNodes.recmanagement]); }
        }
        public string ClusterId
        {
            get { return GetNodeValue(ChildNodesNames[ChildNodes.clusterid], string.Empty); }
            set { SetNodeValue(value, ChildNodesNames[ChildNodes.clusterid]); }
        }
        /// <summary>
        /// Reads 0 when the pool attribute is missing or not an integer, so a real pool 0 cannot be
        /// told apart from no pool; TryGetPool tells them apart.
        /// </summary>
        public int PoolID
        {
            get
            {
                int id = 0;
                TryGetPool(out id);
                return id;
            }
            set
            {
                // Stored as an attribute, which TryGetPool reads back through the "@pool" path.
                SetAttribute("pool", value.ToString());
            }
        }
        public bool TypeIDsDefined 
        { 
            // Passes true as the third argument, while TypesIDs and HardwareIDString leave it out.
            get { return GetXMLNode(ChildNodesNames[ChildNodes.types], DbXML, true) == null ? false : true; } 
        }

        /// <summary>
        /// Packs three type IDs into 12 bytes: product at offset 0, variant at 4 and bicom at 8,
        /// each written by ConvertArray.FromUInt32. A child that is empty, missing, zero or of
        /// another name leaves its 4 bytes at 0. The typeids element must exist, because it is
        /// enumerated directly; TypeIDsDefined reports whether it does.
        /// </summary>
        public byte[] TypesIDs
        {
            get
            {
                XmlNode typeIDs = GetXMLNode("typeids", DbXML);
                byte[] enEvTypeIDs = new byte[12];

                uint typeIdValue = 0;

                foreach (XmlNode child in typeIDs)
                {
                    if (child is XmlElement)
                    {
                        if(!String.IsNullOrEmpty(child.InnerText))
                        switch (child.LocalName)
                        {
                            case "product":
                                // Text that is not valid hex becomes -1 in HexStringToInt32 and
                                // 4294967295 after the cast, so it passes the greater-than-zero
                                // test and is written.
                                typeIdValue = HexStringToUInt32(child.InnerText);
                                if (typeIdValue > 0)
                                    ConvertArray.FromUInt32(ref enEvTypeIDs, 0, typeIdValue);
                                break;
                            case "variant":
                                typeIdValue = HexStringToUInt32(child.InnerText);
                                if (typeIdValue > 0)
                                    ConvertArray.FromUInt32(ref enEvTypeIDs, 4, typeIdValue);
                                break;
                            case "bicom":
                                typeIdValue = HexStringToUInt32(child.InnerText);
                                if (typeIdValue > 0)
                                    ConvertArray.FromUInt32(ref enEvTypeIDs, 8, typeIdValue);
                                break;
                        }
                    }
                }

                return enEvTypeIDs;
            }
        }
        private string HardwareIDString
        {
            get 
            {
                // Looks up hardware inside the typeids element, unlike the setter, which writes by
                // path from the device element.
                var typeNode = GetXMLNode(ChildNodesNames[ChildNodes.types], DbXML);
                return GetNodeValue(s_typeIdChildNames[ChildNodesTypes.hardware], string.Empty, false, typeNode as XmlElement); 
            }

            set
            {
                SetNodeValue(value, s_typeIdChildXpath[ChildNodesTypes.hardware]);
            }
        }
        public byte HardwareID
        {
            get 
            {
                string stringID = HardwareIDString;
                // Parses the text as hex and keeps the low byte: "1A" gives 26, and text that
                // cannot be parsed gives -1, which casts to 255.
                if (!string.IsNullOrEmpty(stringID))
                    return (byte)HexStringToInt32(stringID);
                else return 0;
            }
            set
            {
                // Stored as hex text through IntTools with a width argument of 2, the same form
                // the getter parses back.
                HardwareIDString = IntTools.ConvertToHexString(value, 2);
            }
        }
        public string ProductIDString
        {
            get 
            {
                var typeNode = GetXMLNode(ChildNodesNames[ChildNodes.types], DbXML);
                return GetNodeValue(s_typeIdChildNames[ChildNodesTypes.product], string.Empty, true, typeNode as XmlElement); 
            }

            set
            {
                SetNodeValue(value, s_typeIdChildXpath[ChildNodesTypes.product]);
            }
        }
        /// <summary>
        /// Hex text to number: "0100" gives 256; an empty or missing product gives 0.
        /// </summary>
        public uint ProductID
        {
            get
            {
                string stringID = ProductIDString;
                if (!string.IsNullOrEmpty(stringID))
                    return HexStringToUInt32(stringID);
                else
                    return 0;
            }
            set
            {
                ProductIDString = IntTools.ConvertToHexString(value, 2);
            }
        }

        /// <summary>
        /// Falls back to submodel only when variant is empty or missing. A typeids element with no
        /// variant and submodel "03" therefore yields "03", while the setter only ever writes
        /// variant.
        /// </summary>
        private string variantID
        {
            get
            {
                // With no XML loaded there is nothing to look up, so the result is an empty
                // string.
                if (DbXML != null)
                {
                    var typeIds = GetXMLNode(ChildNodesNames[ChildNodes.types], DbXML, true);
                    if (typeIds != null) {
                        string variant = GetNodeValue(s_typeIdChildNames[ChildNodesTypes.variant], string.Empty, true, typeIds as XmlElement);
                        if (!string.IsNullOrEmpty(variant))
                            return variant;
                        // Fallback to submodel when variant is empty. This lookup is scoped to
                        // the typeids element, like the variant lookup above.
                        string submodel = GetNodeValue(s_typeIdChildNames[ChildNodesTypes.submodel], string.Empty, true, typeIds as XmlElement);
                        if (!string.IsNullOrEmpty(submodel))
                            return submodel;
                    }
                }

                return string.Empty;
            }

            set
            {
                SetNodeValue(value, s_typeIdChildXpath[ChildNodesTypes.variant]);
            }
        }
        public uint VariantID
        {
            get
            {
                string stringID = variantID;
                if (!string.IsNullOrEmpty(stringID))
                    return HexStringToUInt32(stringID);
                else
                    return 0;
            }
            set
            {
                variantID = IntTools.ConvertToHexString(value, 2);
            }
        }

        /// <summary>
        /// Same object as URL, but typed as the concrete Url for callers inside the assembly, while
        /// URL exposes only IUrl.
        /// </summary>
        internal Url UpdatableURL
        {
            get { return m_url; }
        }

        public IUrl URL
        {
            get { return m_url; }
        }

        /// <summary>
        /// Writes the id attribute and the cached m_id. idChanged fires only when the old ID was
        /// non-empty and differs, so the first assignment to a new device raises nothing.
        /// </summary>
        public void SetID(string newID)
        {
            var moldID = this.ID;
            this.SetAttribute("id", newID);
            m_id = newID;
            if (moldID.Length > 0)
            {
                if (moldID != newID)
                {
                    if (this.idChanged != null)
                        idChanged(this, moldID, newID);
                }
            }
        }

        /// <summary>
        /// Replaces the url with a clone of the argument. The handler moves from the old Url object
        /// to the clone, so later ID changes on the caller's object are not seen here.
        /// </summary>
        internal void SetUrl(IUrl url)
        {
            var oldId = m_url.ID;

            m_url.urlIDchanged -= UrlIDChanged;
            m_url = url.Clone();
            m_url.urlIDchanged += UrlIDChanged;

            // Compared with the argument's ID; when they differ, UrlIDChanged stores the new ID
            // and raises urlIDChanged.
            if (!oldId.Equals(url.ID))
            {
                UrlIDChanged(oldId, url.ID);
            }
        }

        public SCDevice()
        {
            m_nodeType = SCNodeType.device;
            m_url.urlIDchanged += UrlIDChanged;
        }

        /// <summary>
        /// Walks a snapshot of the keys and matches the numeric camera ID rather than the string
        /// key; returns null when there are no cameras or none match.
        /// </summary>
        public SCCamera GetCamera(int id)
        {
            if (m_elementsDict != null)
            {
                var keys = new List<string>(m_elementsDict.Keys);

                foreach (var key in keys)
                {
                    SCCamera cam;
                    if (m_elementsDict.TryGetValue(key, out cam) && cam != null && cam.IDNum == id)
                        return cam;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false when the pool attribute is missing or not an integer, with poolId left at
        /// 0 in both cases.
        /// </summary>
        public bool TryGetPool(out int poolId)
        {
            poolId = 0;
            var poolAttr = GetXMLNode("@pool", DbXML);
            if (poolAttr != null)
            {
                return int.TryParse(poolAttr.Value, out poolId);
            }
            return false;
        }

        /// <summary>
        /// Reads each element child of tags as a name and text pair; text, comments and other nodes
        /// in between are skipped.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> Tags
        {
            get
            {
                var vals = new List<KeyValuePair<string, string>>();
                var tagsNode = GetXMLNode(ChildNodesNames[ChildNodes.tags], DbXML);

                if (tagsNode != null)
                {
                    foreach (XmlNode tag in tagsNode.ChildNodes)
                    {
                        if (tag.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            vals.Add(new KeyValuePair<string, string>(tag.LocalName, tag.InnerText));
                        }
                    }
                }
                return vals;
            }
            set
            {
                // A null value leaves the existing tags untouched.
                if (value == null)
                    return;

                StringBuilder sb = new StringBuilder();

                // Each pair becomes an element named by its key that holds its value, so the pair
                // ("zone", "north") gives <zone>north</zone>. The joined string then replaces the
                // content of tags.
                foreach (var element in value)
                {
                    sb.Append('<');
                    sb.Append(element.Key);
                    sb.Append('>');

                    sb.Append(element.Value);

                    sb.Append("</");
                    sb.Append(element.Key);
                    sb.Append('>');
                }

                SetInnerXML(sb.ToString(), ChildNodesNames[ChildNodes.tags]);
            }
        }

        public override List<string> BelongsTo { get { return s_belongsTo; } }

        /// <summary>
        /// 0 before Create has built the camera dictionary.
        /// </summary>
        public int CameraCount
        {
            get
            {
                if (m_elementsDict == null)
                {
                    return 0;
                }

                return m_elementsDict.Count;
            }
        }

        public override XmlElement CurrentXML
        {
            // Adds the url to the XML that is returned. A url element is created as the first
            // child when absent, and its text is filled from the secure url through the UseUnsafe
            // callback.
            get { var resXml = base.CurrentXML;
                  if(resXml == null)
                  {
                      return null;
                  }

                  var urlElem = resXml.SelectSingleNode("url") as XmlElement;

                  if(urlElem == null)
                  {
                      urlElem = resXml.OwnerDocument.CreateElement("url");
                      resXml.PrependChild(urlElem);
                  }

                  m_url.SecureURL.UseUnsafe((urlString =>
                  {
                      urlElem.InnerText = urlString;
                  }));
                  
                  return resXml;
            }
        }

        /// <summary>
        /// base.Create must run first: it sets the state that UpdateURL reads, such as
        /// m_systemConfig, before the url and then the cameras are loaded from the element.
        /// </summary>
        public override void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync)
        {
            base.Create(element, systemConfig, outOfSync);
            UpdateURL(element);
            m_elementsDict = GetElements(systemConfig, element, outOfSync);
        }

        private void UpdateURL(XmlElement toUpdate)
		{
            // Holds the write lock while m_url is changed, so this runs under the same m_lock as
            // the other writes in this class.
            m_lock.EnterWriteLock();
            try
            {
                XmlNode urlNode = null;
                foreach (XmlNode node in toUpdate.ChildNodes)
                {
                    // Uses the first url child for which IsOverwriten is false and ignores any
                    // later ones.
                    if (node.LocalName == "url" && !node.InnerText.IsOverwriten())
                    {
                        urlNode = node;
                        break;
                    }
                }

                if (urlNode != null)
                {
                    m_url.URL = urlNode.InnerText;

                    // Overwrite is called on the url text only when the configuration file is an
                    // ISystemConfigEncrypt and the url carries a non-empty password.
                    if(m_systemConfig.GetConfigFileRef() is ISystemConfigEncrypt && m_url.SecurePassword.Length > 0)
                    {
                        urlNode.InnerText.Overwrite();
                    }

                    // The url element's id attribute, when present, becomes the url ID, and
                    // setting it can raise urlIDChanged through the subscription.
                    var urlAttr = urlNode.Attributes["id"];
                    if(urlAttr != null)
                        m_url.ID = urlAttr.Value;
                }
            }
            finally
            {
                m_lock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Runs the base update first, then reloads the url from the same element; the result is
        /// the base result.
        /// </summary>
        public override bool Update(XmlElement toUpdate, bool fromDB)
        {
            var res = base.Update(toUpdate, fromDB);
            UpdateURL(toUpdate);
            return res;
        }

        /// <summary>
        /// Handler for m_url.urlIDchanged and called directly by SetUrl. It stores the new ID on
        /// m_url and forwards old and new values to urlIDChanged, which the collection uses to
        /// re-index this device.
        /// </summary>
        private void UrlIDChanged(string oldVal, string newVal)
        {
            m_url.ID = newVal;

            urlIDChanged?.Invoke(this, oldVal, newVal);
        }

        /// <summary>
        /// Parses base-16 text through GuardedConvert and returns -1 when parsing fails, so "ff"
        /// gives 255.
        /// </summary>
        private int HexStringToInt32(string value)
        {
            int conVal = 0;
            if (!GuardedConvert.ToInt32(value, ref conVal, 16))
                return -1;
            else
                return conVal;
        }
        /// <summary>
        /// The cast maps -1 to 4294967295, so a failed parse is nonzero here.
        /// </summary>
        private uint HexStringToUInt32(string value)
        {
            return (uint)HexStringToInt32(value);
        }

        /// <summary>
        /// Merges the firmware node into fwversion. fwversion is filled only when it is empty; with
        /// firmware "2.1" and fwversion "1.0", fwversion stays "1.0". The firmware node is then
        /// removed in either case, and the device is marked out of sync and synced. Nothing happens
        /// when firmware is empty or absent.
        /// </summary>
        public void MoveFirmwareNode()
        {
            string fwversionNodeName = ChildNodesNames[ChildNodes.fwversion];
            var fwversionNode = GetXMLNode(firmwarePath, DbXML);
            var fwversionAttr = GetXMLNode(fwversionNodeName, DbXML);

            string fwversionNodeVal = fwversionNode != null ? GetNodeValue(firmwarePath, string.Empty) : string.Empty;
            string fwversionAttrVal = fwversionAttr != null ? GetNodeValue(fwversionNodeName, string.Empty) : string.Empty;
            if (fwversionNodeVal.Length > 0)
            { 
                if(fwversionNodeVal.Equals(fwversionAttrVal) == false)
                {
                    if (fwversionAttrVal.Length == 0)
                    {
                        fwversionAttrVal = fwversionNodeVal;
                        SetNodeValue(fwversionAttrVal, fwversionNodeName);
                    }
                }

                // The node removal runs under the write lock, and the lock is released before Sync
                // is called.
                m_lock.EnterWriteLock();
                if (fwversionNode != null && fwversionNode.ParentNode != null)
                    fwversionNode.ParentNode?.RemoveChild(fwversionNode);
                m_lock.ExitWriteLock();
                
                m_outOfSync = true;
                this.Sync();
            }
        }
    }
    /// <summary>
    /// Holds the devices of the configuration, keyed by device ID, plus a map from url ID to the
    /// IDs of every device sharing that url.
    /// </summary>
    public class SCDeviceCollection : SCCollection<SCDevice>
    {
        /// <summary>
        /// Url ID to device IDs. The lists are plain List instances, so they are only changed while
        /// safetyLock is held for writing.
        /// </summary>
        private ConcurrentDictionary<string, List<string>> m_urlIDtoIDMap = new ConcurrentDictionary<string, List<string>>();

        public System.Collections.Generic.IEnumerable<SCDevice> Devices
        {
            get { return Elements; }
        }

        protected override SCPrivileges DefaultPrivileges
        {
            // Every bit set in all three privilege values.
            get { return new SCPrivileges(uint.MaxValue, uint.MaxValue, uint.MaxValue); }
        }
        public SCPrivileges RootPrivileges
        {
            get { return this.Privileges; }
        }

        /// <summary>
        /// Guards m_urlIDtoIDMap. Recursion is allowed, so a thread that already holds the write
        /// lock, as RemoveDeviceByUrlID does, can re-enter it through AddIDforURLid or
        /// RemoveIDforURLid.
        /// </summary>
        private System.Threading.ReaderWriterLockSlim safetyLock = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Moves databaseID from the old url's list to the new url's list. An old list left empty
        /// is removed from the map, and a duplicate is never added to the new list.
        /// </summary>
        private void UrlIDChanged(string oldURLid, string newURLid, string databaseID)
        {
            safetyLock.EnterWriteLock();
            try
            {
                List<string> tmpList = null;
                if (!String.IsNullOrEmpty(oldURLid) && m_urlIDtoIDMap.TryGetValue(oldURLid, out tmpList) && tmpList.Contains(databaseID))
                {
                    tmpList.Remove(databaseID);

                    if (tmpList.Count == 0)
                    {
                        m_urlIDtoIDMap.TryRemove(oldURLid, out tmpList);
                    }
                }

                tmpList = m_urlIDtoIDMap.GetOrAdd(newURLid, new List<string>());
                if (!tmpList.Contains(databaseID))
                {
                    tmpList.Add(databaseID);
                }
            }
            finally
            {
                safetyLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Re-keys the device from oldID to newID in m_elementsDict and in its url's list. A final
        /// pass over every list renames any oldID still listed, including lists for urls the device
        /// no longer uses.
        /// </summary>
        private void IDChanged(string oldID, string newID)
        {
            safetyLock.EnterWriteLock();
            try
            {
                SCDevice dev = null;
                if (m_elementsDict.TryRemove(oldID, out dev))
                {
                    List<string> tmpList = null;

                    if (m_urlIDtoIDMap.TryGetValue(dev.URL.ID, out tmpList))
                    {
                        if (tmpList.Contains(oldID))
                            tmpList.Remove(oldID);

                        tmpList.Add(newID);
                    }

                    // After the earlier TryRemove, this inserts newID, or replaces whatever device
                    // already held that key.
                    m_elementsDict.AddOrUpdate(newID, dev, (oldKey, oldVal) => { return dev; });
                }

                foreach (var val in m_urlIDtoIDMap)
                {
                    if (val.Value.Contains(oldID))
                    {
                        val.Value.Remove(oldID);
                        val.Value.Add(newID);
                    }
                }
            }
            finally
            {
                safetyLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Checks for the ID under the upgradeable read lock and upgrades to the write lock only
        /// when it must be added; an unknown urlId gets a new empty list first.
        /// </summary>
        private void AddIDforURLid(string urlId , string id)
        {
            safetyLock.EnterUpgradeableReadLock();
            try
            {
                List<string> idList = m_urlIDtoIDMap.GetOrAdd(urlId, new List<string>());
                if (!idList.Contains(id))
                {
                    safetyLock.EnterWriteLock();
                    try
                    {
                        idList.Add(id);
                    }
                    finally
                    {
                        safetyLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                safetyLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// GetOrAdd leaves an empty list behind for an unknown urlId. Lookups require a count above
        /// zero, so such an entry finds no device.
        /// </summary>
        private void RemoveIDforURLid(string urlId, string id)
        {
            safetyLock.EnterUpgradeableReadLock();
            try
            {
                List<string> idList = m_urlIDtoIDMap.GetOrAdd(urlId, new List<string>());
                if (idList.Contains(id))
                {
                    safetyLock.EnterWriteLock();
                    try
                    {
                        idList.Remove(id);
                    }
                    finally
                    {
                        safetyLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                safetyLock.ExitUpgradeableReadLock();
            }

        }

        /// <summary>
        /// Hooks a newly added device into the index: subscribes to both of its events and records
        /// its key under its url ID.
        /// </summary>
        protected override void ItemAdded(SCDevice item, string key)
        {
            base.ItemAdded(item, key);

            item.idChanged += SCDeviceIDChanged;
            item.urlIDChanged += SCDeviceUrlIDChanged;
            AddIDforURLid(item.URL.ID, key);
        }

        /// <summary>
        /// Undoes ItemAdded: unsubscribes so the removed device no longer updates this collection,
        /// and drops its key from its url's list.
        /// </summary>
        protected override void ItemRemoved(SCDevice item, string key)
        {
            base.ItemRemoved(item, key);

            item.idChanged -= SCDeviceIDChanged;
            item.urlIDChanged -= SCDeviceUrlIDChanged;
            RemoveIDforURLid(item.URL.ID, key);
        }

        public SCDeviceCollection()
        {
            m_nodeType = SCNodeType.devices;
        }

        /// <summary>
        /// Devices built by base.Create do not go through the wiring in ItemAdded, so each one is
        /// indexed and subscribed here, over a snapshot of the keys.
        /// </summary>
        public override void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync)
        {
            base.Create(element, systemConfig, outOfSync);

            var ids = new List<string>(m_elementsDict.Keys);

            foreach (var id in ids)
            {
                SCDevice device;
                if (m_elementsDict.TryGetValue(id, out device) && device != null)
                {
                    AddIDforURLid(device.URL.ID, id);
                    device.idChanged += SCDeviceIDChanged;
                    device.urlIDChanged += SCDeviceUrlIDChanged;
                }
            }
        }

        /// <summary>
        /// Indexes by the device's current ID, which SetID has already updated when this runs.
        /// </summary>
        private void SCDeviceUrlIDChanged(SCDevice dev, string oldID, string newID)
        {
            UrlIDChanged(oldID, newID, dev.ID);
        }

        private void SCDeviceIDChanged(SCDevice dev, string oldID, string newID)
        {
            IDChanged(oldID, newID);
        }

        /// <summary>
        /// Unsubscribes from every device first, then empties the lists and the map under the write
        /// lock, and only then clears the devices through the base.
        /// </summary>
        public override void Clear()
        {
            var ids = new List<string>(m_elementsDict.Keys);

            foreach (var id in ids)
            {
                SCDevice device;
                if (m_elementsDict.TryGetValue(id, out device) && device != null)
                {
                    device.urlIDChanged -= SCDeviceUrlIDChanged;
                    device.idChanged -= SCDeviceIDChanged;
                }
            }
            safetyLock.EnterWriteLock();
            try
            {
                foreach(var value in m_urlIDtoIDMap)
                {
                    value.Value.Clear();
                }
                m_urlIDtoIDMap.Clear();
            }
            finally
            {
                safetyLock.ExitWriteLock();
            }
            base.Clear();
        }

        /// <summary>
        /// Returns the first device listed for the url, or null when the url is unknown or its list
        /// is empty.
        /// </summary>
        public SCDevice GetDeviceByUrlID(string urlID)
        {
            SCDevice dev = null;
            
            safetyLock.EnterReadLock();
            try
            {
                List<string> devIds = null;
                if (m_urlIDtoIDMap.TryGetValue(urlID, out devIds) && devIds.Count > 0)
                {
                    m_elementsDict.TryGetValue(devIds[0], out dev);
                }
            }
            finally
            {
                safetyLock.ExitReadLock();
            }

            return dev;
        }

        /// <summary>
        /// Returns every listed device that still exists in the dictionary, each once; the list is
        /// empty when nothing matches.
        /// </summary>
        public List<SCDevice> GetDevicesByUrlID(string urlID)
        {
            List<SCDevice> foundDevices = new List<SCDevice>();
            SCDevice dev = null;

            safetyLock.EnterReadLock();
            try
            {
                List<string> devIds = null;
                if (m_urlIDtoIDMap.TryGetValue(urlID, out devIds) && devIds.Count > 0)
                {
                    foreach (var id in devIds)
                    {
                        if (m_elementsDict.TryGetValue(id, out dev) && !foundDevices.Contains(dev))
                        {
                            foundDevices.Add(dev);
                        }
                    }
                }
            }
            finally
            {
                safetyLock.ExitReadLock();
            }

            return foundDevices;
        }

        /// <summary>
        /// Exact, case-sensitive match on the MAC text; the first match in Devices order wins.
        /// </summary>
        public SCDevice GetDeviceByMAC(string mac)
        {
            foreach (var dev in this.Devices)
            {
                if (dev.MAC == mac)
                    return dev;
            }

            return null;
        }

        /// <summary>
        /// Looks each device's url ID up in DeviceManager and compares GUIDs ignoring case; devices
        /// that DeviceManager does not know are skipped.
        /// </summary>
        public SCDevice GetDeviceByDeviceGUID(string deviceGUID)
        {
            foreach (var dev in this.Devices)
            {
                var resDev = DeviceManager.GetDeviceByUrlID(dev.URL.ID);
                if (resDev != null && 
                    String.Compare(resDev.GUID, deviceGUID, true) == 0)
                {
                    return dev;
                }
            }

            return null;
        }

        public List<SCDevice> GetDevicesByDeviceGUID(string deviceGUID)
        {
            List<SCDevice> devices = new List<SCDevice>();
            foreach (var dev in this.Devices)
            {
                var resDev = DeviceManager.GetDeviceByUrlID(dev.URL.ID);
                if (resDev != null &&
                    String.Compare(resDev.GUID, deviceGUID, true) == 0)
                {
                    devices.Add(dev);
                }
            }

            return devices;
        }

        /// <summary>
        /// Same lookup as the GUID search, but the serial number must match exactly, case included.
        /// </summary>
        public List<SCDevice> GetDevicesByDeviceSerialNumber(string serialNumber)
        {
            List<SCDevice> devices = new List<SCDevice>();
            foreach (var dev in this.Devices)
            {
                var resDev = DeviceManager.GetDeviceByUrlID(dev.URL.ID);
                if (resDev != null &&
                    resDev.SerialNumber == serialNumber)
                {
                    devices.Add(dev);
                }
            }

            return devices;
        }
        public SCDevice GetDeviceByDeviceSerialNumber(string serialNumber)
        {

            foreach (var dev in this.Devices)
            {
                var resDev = DeviceManager.GetDeviceByUrlID(dev.URL.ID);
                if (resDev != null &&
                    resDev.SerialNumber == serialNumber)
                {
                    return dev;
                }
            }

            return null;
        }


        /// <summary>
        /// Because PoolID reads 0 for a missing or invalid pool attribute, asking for pool 0 also
        /// returns devices that have no pool.
        /// </summary>
        public List<SCDevice> GetDeviceListByPoolID(int poolID)
        {
            List<SCDevice> devices = new List<SCDevice>();
            foreach (var dev in this.Devices)
            {
                if (dev.PoolID == poolID)
                    devices.Add(dev);
            }

            return devices;
        }

        /// <summary>
        /// True for an empty collection; false as soon as any device lacks a pool attribute that
        /// parses as an integer.
        /// </summary>
        public bool AllDevicesBelongsToPool()
        {
            int val = 0;
            foreach (var dev in Devices)
            {
                if (!dev.TryGetPool(out val))
                {
                    return false;
                }
            }

            return true;
        }

        public bool ContainsGroup(String group)
        {
            foreach (var dev in this.Devices)
            {
                if (dev.Group == group)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removes every device listed for the url. The IDs are copied first so that Remove can
        /// change the original list during the loop, and an unknown url removes nothing.
        /// </summary>
        public void RemoveDeviceByUrlID(string urlID)
        {
            safetyLock.EnterWriteLock();
            try
            {
                List<string> devIds = null;
                if (!m_urlIDtoIDMap.TryGetValue(urlID, out devIds))
                {
                    devIds = new List<string>();
                }

                var tmpDevs = new List<string>(devIds);
                foreach (var id in tmpDevs)
                {
                    Remove(id);
                }
            }
            finally
            {
                safetyLock.ExitWriteLock();
            }
        }
    }

    /// <summary>
    /// Holds one XmlDocument shared by all callers through Instance.
    /// </summary>
    public class SCFactory
    {
        public XmlDocument Doc;

        private static SCFactory s_instance;
        /// <summary>
        /// Created on the first read of Instance; no lock guards that first creation.
        /// </summary>
        public static SCFactory Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new SCFactory();

                return s_instance;
            }
        }

        private SCFactory()
        {
            Doc = new XmlDocument();
        }
    }
    /// <summary>
    /// Keeps the user groups read from the configuration in an ArrayList of SCGroup.
    /// </summary>
    public class SCFetchGroup
    {
        public ArrayList Groups
        {
            get { return m_groups; }
        }

        private ArrayList m_groups = new ArrayList();


        public SCFetchGroup()
        {
        }

        public void Clear()
        {
            m_groups.Clear();
        }
        /// <summary>
        /// Wraps the text under /system/users in a groups root so that several sibling elements
        /// parse as one document. A null config or empty text keeps the groups already loaded.
        /// </summary>
        public void Fetch(ISystemConfig systemConfig)
        {
            if (systemConfig == null)
                return;

            string xmlString = systemConfig.GetValue("/system/users", "");
            if (xmlString.Length > 0)
            {
                xmlString = "<groups>" + xmlString;
                xmlString += "</groups>";
                m_groups = SCGroup.GetGroups(SCUtil.GetFirstChild(xmlString, false));
            }
        }

        /// <summary>
        /// Returns the first group with a matching ID, or null.
        /// </summary>
        public SCGroup GetGroup(int id)
        {
            SCGroup group = null;
            foreach (SCGroup aGroup in m_groups)
            {
                if (aGroup.ID == id)
                {
                    return aGroup;
                }
            }
            return group;
        }

        /// <summary>
        /// Exact, case-sensitive name match; returns the first group found, or null.
        /// </summary>
        public SCGroup GetGroup(String name)
        {
            SCGroup group = null;
            foreach (SCGroup aGroup in m_groups)
            {
                if (aGroup.Name == name)
                {
                    return aGroup;
                }
            }
            return group;
        }

        public System.Collections.Specialized.StringCollection GetNames()
        {
            System.Collections.Specialized.StringCollection names = new System.Collections.Specialized.StringCollection();
            foreach (SCGroup group in m_groups)
            {
                names.Add(group.Name);
            }
            return names;
        }

        /// <summary>
        /// Returns the group IDs in list order, each boxed in the ArrayList.
        /// </summary>
        public ArrayList GetIDs()
        {
            ArrayList names = new ArrayList();
            foreach (SCGroup group in m_groups)
            {
                names.Add(group.ID);
            }
            return names;
        }
    }
}
