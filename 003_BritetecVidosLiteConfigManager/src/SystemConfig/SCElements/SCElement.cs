using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Security;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.Utility;
using static Ixdalin.StoreManagerUI.Storage.VrmDb;
using Ixdalin.StoreManagerUI;
using Britetec.VidosLite.ConfigManager.Resources.Iscsi;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
    /// <summary>
    /// Base class for all system config elements
    /// </summary>
    public class SCElementBase : ISCXmlElement, IDisposable
    {
        /// <summary>
        /// Shared by every element that does not override BelongsTo, so a caller that adds to the
        /// returned list changes it for all of them.
        /// </summary>
        static protected List<String> s_empty = new List<String>();
        static protected List<String> skippOnUpdate = new List<String>();

        protected int m_orderID = -1;
        protected SCPrivileges m_privileges;

        protected SCNodeType m_nodeType = SCNodeType.baseNode;
        protected XmlElement m_element;
        protected string m_xPath = string.Empty;

        protected string m_id = "";
        protected System.Threading.ReaderWriterLockSlim m_lock;

        /// <summary>
        /// Holds a reference to the db system configuration (server or file)
        /// </summary>
        internal ISystemConfig m_systemConfig;

        /// <summary>
        /// If is not synchronized with the server
        /// </summary>
        protected volatile bool m_outOfSync = false;

        /// <summary>
        /// delegate triggered when a member is synchromized with the server
        /// </summary>
        /// <param name="obj"></param>
        public delegate void Synchronized(ISCXmlElement obj);
        public event Synchronized synchronized;

        internal SCElementBase()
        {
            m_nodeType = SCNodeType.baseNode;
        }

        /// <summary>
        /// Returns the node type
        /// </summary>
        public SCNodeType NodeType
        {
            get { return m_nodeType; }
        }

        /// <summary>
        /// Returns the node order id
        /// </summary>
        public int OrderID
        {
            get { return m_orderID; }
            set { m_orderID = value; }
        }

        /// <summary>
        /// Returns the value of the element's id attribute
        /// </summary>
        public virtual string ID
        {
            get
            {
                string idName = string.Empty;
                if (SCUtils.GetIDName(NodeType, out idName) && !string.IsNullOrEmpty(idName) && DbXML.HasAttribute(idName))
                {
                    return DbXML.GetAttribute(idName);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the inner xml of the element
        /// </summary>
        public virtual string Value
        {
            get
            {
                return GetInnerXML();
            }

            set
            {
                SetInnerXML(value);
            }
        }

        /// <summary>
        /// List of nodes IDs which points to this collection
        /// </summary>
        public virtual List<String> BelongsTo
        {
            get
            {
                return s_empty;
            }
        }

        /// <summary>
        /// Privilages 
        /// </summary>
        public SCPrivileges Privileges
        {
            get
            {
                return m_privileges;
            }
            set
            {
                m_privileges = value;
                m_outOfSync = true;
            }
        }

        /// <summary>
        /// Returns the default priveleges for the element if any
        /// </summary>
        protected virtual SCPrivileges DefaultPrivileges
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Reference to the original xml from the db
        /// </summary>
        public XmlElement DbXML
        {
            get
            {
                return m_element;
            }
        }

        /// <summary>
        /// Returns an xml document formed by the values in the elements member values
        /// </summary>
        public virtual XmlElement CurrentXML
        {
            get
            {
                if (DbXML == null) return null;
                XmlElement curentElement = DbXML.CloneNode(true) as XmlElement;
                SetPrivilages(curentElement);
                return curentElement;
            }
        }

        /// <summary>
        /// Returns the elements child nodes default names and default values
        /// </summary>
        protected virtual Dictionary<string, string> ChildNamesValues
        {
            get
            {
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Returns the renamed child nodes, the current name mapped to the former name
        /// </summary>
        protected virtual Dictionary<string, string> RenamedChilds
        {
            get
            {
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Returns a list of child nodes names which are skipped on update
        /// </summary>
        protected virtual List<string> SkippOnUpdate
        {
            get
            {
                return skippOnUpdate;
            }
        }

        /// <summary>
        /// Sets the privileges attribute of the target element
        /// </summary>
        /// <param name="target"></param>
        protected void SetPrivilages(SCPrivileges privileges, XmlElement target)
        {
            // there are certain cases when intentionally we need to clear the privileges
            if (privileges == null && target.HasAttribute("priv"))
            {
                target.RemoveAttribute("priv");
                return;
            }

            string privString = (privileges != null ? privileges.GetString() : "");
            string currPrivString = (target.HasAttribute("priv") ? target.GetAttribute("priv") : "");

            if (currPrivString != privString)
            {
                target.SetAttribute("priv", privString);
            }
        }

        /// <summary>
        /// Sets the element's privileges attribute on the target element
        /// </summary>
        /// <param name="target"></param>
        protected void SetPrivilages(XmlElement target)
        {
            SetPrivilages(m_privileges, target);
        }

        /// <summary>
        /// Sync with the server
        /// </summary>
        public virtual bool Sync()
        {
            // An element that is already in step still raises synchronized, so subscribers are
            // notified on every Sync call; the false return tells the caller that nothing was
            // sent.
            if (!m_outOfSync)
            {
                // If setValue is NOT called...we still have to notify... This is done that way like this for...cleanness
                SendSynchronized(this);

                return false;
            }
            
            if (m_systemConfig == null)
            {
                throw new Exception("Can not synchronize -> system config is null");
            }

            // The inner xml is sent first, then each attribute separately under "path/@name".
            string parentPath = SCUtils.XPath(m_nodeType, CurrentXML, DbXML.ParentNode as XmlElement);

            m_systemConfig.SetValue(parentPath, CurrentXML.InnerXml);

            string idName = string.Empty;
            SCUtils.GetIDName(NodeType, out idName);
            // The id attribute is skipped because it is already part of the path that identifies
            // the node, so it is never rewritten through this loop.
            foreach (XmlAttribute attr in CurrentXML.Attributes)
            {
                if (attr.Name == idName) continue;
                m_systemConfig.SetValue(parentPath + "/@" + attr.Name, attr.Value);
            }

            // Cleared only after every SetValue call has returned. If one of them throws, the
            // element stays out of sync and the next Sync sends everything again.
            m_outOfSync = false;
            
            // Notify after server request execution
            SendSynchronized(this);

            return true;
        }

        /// <summary>
        /// Notifies all subscribers about the snchronization
        /// </summary>
        /// <param name="target"></param>
        protected void SendSynchronized(ISCXmlElement target)
        {
            if (synchronized != null)
            {
                 synchronized(target);
            }
        }

        /// <summary>
        /// Updates the element with values from another SCElement element,
        /// usullay different element of the same type who represents the server value
        /// </summary>
        /// <param name="element">SCElement</param>
        /// <param name="fromDb">If comes from the DB</param>
        public virtual bool Update(ISCXmlElement element, bool fromDB)
        {
            return Update(element.CurrentXML, fromDB);
        }

        /// <summary>
        /// Updates the element with values from xml element usullay with the same parent as the targeted element,
        /// have updated elements of the same type and id 
        /// </summary>
        /// <param name="toUpdate"></param>
        /// <param name="fromDB"> If comes from the DB</param>
        /// <returns></returns>
        public virtual bool Update(XmlElement toUpdate, bool fromDB = false)
        {
            string nameID = string.Empty;
            bool needCheck = SCUtils.GetIDName(toUpdate, out nameID) && !string.IsNullOrEmpty(nameID);


            // Rejects a source with a different node name. When the node type has an id attribute,
            // it also rejects a source whose id is missing or differs from this element's id, so
            // only the same entry is ever merged in.
            if (toUpdate == null || toUpdate.LocalName != SCUtils.NodeNamesByTypes[NodeType] ||
                (needCheck && (toUpdate.Attributes == null || toUpdate.Attributes[nameID] == null || toUpdate.Attributes[nameID].Value != ID))
                )
            {
                return false;
            }

            bool changed = UpdateNode(toUpdate, DbXML);

            SetSyncStatus(fromDB);

            // The structures are now synchronized
            return changed;
        }

        /// <summary>
        /// Updates an xml element with the values from another element
        /// </summary>
        /// <param name="toUpdate">xml element holding the values used for update</param>
        /// <param name="target">xml element which has to be updated</param>
        /// <returns></returns>
        protected bool UpdateNode(XmlElement toUpdate, XmlElement target)
        {
            // A complete source replaces the target's content (UpdateFull). An incomplete one is
            // only merged into it (UpdatePartial).
            return toUpdate.IsCompleat() ? 
                UpdateFull(toUpdate, target) : UpdatePartial(toUpdate, target);
        }

        /// <summary>
        /// Updates an xml element with the values from another element
        /// This update function is called when the element passed as toUpdate argument holds
        /// all properest which the update target element must represent
        /// </summary>
        /// <param name="toUpdate">xml element holding the values used for udpate</param>
        /// <param name="target">xml element which has to be udpated</param>
        /// <returns></returns>
        protected bool UpdateFull(XmlElement toUpdate, XmlElement target)
        {
            bool changed = false;
            string nameID = string.Empty;
            string sourceIDValue = string.Empty;
            
            if (target == null) return false;
            if(SCUtils.GetIDName(toUpdate, out nameID))
            {
                sourceIDValue = toUpdate.Attributes[nameID].Value;
            }

            // The whole replacement runs under the element's write lock (the configuration's lock
            // when there is one), so readers holding the same lock never see the target with its
            // attributes and children removed.
            m_lock.EnterWriteLock();
            try
            {
                // Change is detected by comparing the serialized xml before and after. A rewrite
                // that produces the same text reports no change.
                string targetOuterXMLOld = target.OuterXml;
                target.RemoveAllAttributes();

                // all node element attributes SHOULD have an ID
                if (!string.IsNullOrEmpty(nameID))
                {
                    target.SetAttribute(nameID, sourceIDValue);
                }

                // remove all elemtns, but leaf nodes
                List<XmlNode> toBeRemoved = new List<XmlNode>();
                foreach (XmlNode child in target.ChildNodes)
                {
                    // Only element children named in SkippOnUpdate survive. Text and other
                    // non-element children are always removed and rebuilt from the source.
                    if (child.NodeType == XmlNodeType.Element && SkippOnUpdate.Contains(child.LocalName)) continue;
                    toBeRemoved.Add(child);
                }
                foreach (XmlNode child in toBeRemoved)
                {
                    target.RemoveChild(child);
                }

                // update partial by default
                UpdatePartial(toUpdate, target);

                if (target.OuterXml != targetOuterXMLOld) changed = true;
            }
            catch (Exception)
            {

            }
            finally
            {
                m_lock.ExitWriteLock();
            }

            return changed;
        }

        /// <summary>
        /// Updates an xml element with the values from another element. This update function is called whens the element passed as 
        /// toUpdate argument holds onle some of the properest  which the update target element must represent
        /// </summary>
        /// <param name="toUpdate"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        protected bool UpdatePartial(XmlElement toUpdate, XmlElement target)
        {
            bool changed = false;
            string nameID = string.Empty;
            SCUtils.GetIDName(toUpdate, out nameID);

            #region Update attributes
            foreach (XmlAttribute attr in toUpdate.Attributes)
            {
                // The id attribute is never copied, and attributes missing from the source are
                // left on the target, which is what makes this a merge rather than a replacement.
                if (attr.SkipOnUpdate() || attr.Name == nameID) continue;

                if (target.HasAttribute(attr.Name))
                {
                    if (target.Attributes[attr.Name].Value != attr.Value)
                    {
                        changed = true;
                        target.SetAttribute(attr.Name, attr.Value);

                        // m_privileges is refreshed only when an existing "priv" value changes. A
                        // "priv" attribute added by the else branch below does not update it.
                        if (attr.Name == "priv")
                        {
                            m_privileges = SCPrivileges.CreatePrivileges(attr.Value);
                        }
                    }
                }
                else
                {
                    changed = true;
                    target.SetAttribute(attr.Name, attr.Value);
                }
            }
            #endregion

            #region Update child nodes
            // Create a dictionary with local name of all target's child nodes 
            Dictionary<string, XmlElement> targetNodeByName = new Dictionary<string, XmlElement>();
            // Only the first child with a given name is recorded, so for repeated names later
            // target children are never matched. Non-element children map to null and are treated
            // as absent.
            foreach (XmlNode childNode in target)
            {
                if (targetNodeByName.ContainsKey(childNode.LocalName)) continue;
                targetNodeByName[childNode.LocalName] = childNode as XmlElement;
            }

            // Compare the source node names with already created names dictionary
            foreach (XmlNode updateNode in toUpdate.ChildNodes)
            {
                // SkippOnUpdate applies to every node type here, including names of non-element
                // nodes.
                if (SkippOnUpdate.Contains(updateNode.LocalName)) continue;

                if (updateNode.NodeType == XmlNodeType.Element)
                {
                    XmlElement targetChild = null;

                    // if node name is not found, add the received
                    if (!targetNodeByName.TryGetValue(updateNode.LocalName, out targetChild) || targetChild == null)
                    {
                        AddNode(target, updateNode as XmlElement);
                        changed = true;
                    }

                    // a node with the same name found in the target -> update it
                    else if (UpdateNode(updateNode as XmlElement, targetChild))
                    {
                        changed = true;
                    }
                }

                // update node value
                XmlNode targetText = updateNode.NodeType == XmlNodeType.Text ? GetNodeByName("#text", target) : null;
                if (updateNode.NodeType == XmlNodeType.Text && (targetText == null || targetText.Value != updateNode.Value))
                {
                    if (targetText == null)
                        target.AppendChild(target.OwnerDocument.CreateTextNode(updateNode.Value));
                    else
                        targetText.Value = updateNode.Value;
                    changed = true;
                }
            }
            #endregion

            return changed;
        }

        /// <summary>
        /// Imports / Adds a node from external source as child of the Parent xml element
        /// </summary>
        /// <param name="parent">the target xml element</param>
        /// <param name="toBeAdded">the source xml element</param>
        /// <returns></returns>
        protected void AddNode(XmlElement parent, XmlElement toBeAdded)
        {
            // ImportNode is required because the source element usually belongs to a different
            // XmlDocument, and AppendChild rejects nodes from another document.
            XmlNode importedNode = parent.OwnerDocument.ImportNode(toBeAdded, true);
            parent.AppendChild(importedNode);
        }

        /// <summary>
        /// Creats a system config element from an xml
        /// </summary>
        /// <param name="toBeAdded"></param>
        /// <returns></returns>
        public virtual void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync)
        {
            CreateInternal(element, systemConfig, outOfSync);
        }

        /// <summary>
        /// The order matters. m_element and m_lock must be set before the defaults loop below,
        /// because SetInnerXML reads DbXML and takes m_lock.
        /// </summary>
        protected void CreateInternal(XmlElement element, ISystemConfig systemConfig, bool outOfSync)
        {
            m_element = element;
            m_nodeType = SCNodeType.baseNode;
            SCUtils.TryGetNameType(element, out m_nodeType);

            m_systemConfig = systemConfig;
            // The lock is shared with the configuration's SafetyLock, so element edits and
            // UpdateFull exclude each other. Without a configuration, a private recursive lock is
            // used.
            m_lock = (systemConfig != null) ? systemConfig.SafetyLock : new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            m_xPath = SCUtils.XPath(m_nodeType, element, element.ParentNode as XmlElement);

            // set the id
            string idName = string.Empty;
            // When the node type defines an id attribute, that attribute is mandatory, and
            // creation fails without it.
            if (element == null || (SCUtils.GetIDName(element, out idName) && !element.HasAttribute(idName)))
            {
                throw new Exception("element " + SCUtils.NodeNamesByTypes[NodeType] + " must contains at least attribute " + idName);
            }
            if (!string.IsNullOrEmpty(idName))
            {
                m_id = DbXML.GetAttribute(idName);
            }

            // check for child nodes of ChildNamesValues which don't exist, if neccesarry create them
            foreach (KeyValuePair<string, string> childNames in ChildNamesValues)
            {
                // A key without '/' or a leading '@' is a plain child name and is found by scanning
                // the direct children. Any other key is evaluated as XPath.
                bool fast = childNames.Key.IndexOf('/') == -1 && !childNames.Key.StartsWith("@");
                if (GetXMLNode(childNames.Key, DbXML, fast) == null)
                {
                    string defVal = childNames.Value;

                    string renamed = null;
                    if (RenamedChilds.TryGetValue(childNames.Key, out renamed))
                    {
                        XmlNode oldNode = GetXMLNode(renamed, DbXML, renamed.IndexOf('/') == -1);
                        if (oldNode != null)
                        {
                            defVal = oldNode.InnerXml;
                        }
                    }

                    // SetInnerXML also calls CheckIfSyncNeeded, so filling in defaults on a server
                    // configuration marks the element out of sync.
                    SetInnerXML(defVal, childNames.Key);
                }
            }

            // set the privileges
            if (element.HasAttribute("priv"))
            {
                m_privileges = SCPrivileges.CreatePrivileges(element.GetAttribute("priv"));
            }
            else if (DefaultPrivileges != null)
            {
                m_privileges = DefaultPrivileges;
            }

            // This can only set the flag. Passing false never clears a flag already set while
            // defaults were created.
            if (outOfSync)
            {
                m_outOfSync = true;
            }
        }

        /// <summary>
        /// Updates the element's value from the server using xpath to identify the element 
        /// and value the new value in an object format
        /// </summary>
        /// <param name="XPath"></param>
        /// <param name="value"></param>
        public virtual bool TryUpdate(string XPath, object value)
        {
            return false;
        }

        /// <summary>
        /// Creates the element from the xml if the node name matches and returns it
        /// </summary>
        /// <param name="systemConfig"></param>
        /// <param name="element"></param>
        /// <param name="outOfSync"></param>
        /// <returns></returns>
        public ISCXmlElement GetElement(ISystemConfig systemConfig, XmlElement element, bool outOfSync)
        {
            if (element != null && element.Name == SCUtils.NodeNamesByTypes[m_nodeType])
            {
                Create(element, systemConfig, outOfSync);
            }
            return this;
        }
        /// <summary>
        /// Called when the element is updated (e.g. local values changed by the user)
        /// </summary>
        protected void SetSyncStatus(bool fromDB)
        {
        }
        
        /// <summary>
        /// Checks if synchronization is needed
        /// </summary>
        protected void CheckIfSyncNeeded()
        {
            // With a server configuration, or with no configuration at all, any local edit means
            // the element must be sent on the next Sync.
            if (m_systemConfig == null || m_systemConfig.Type == SCDBType.Server)
            {
                m_outOfSync = true;
            }

            // For a file configuration, the element is marked out of sync only when it lives in
            // the file client's own document. A file write is always scheduled asynchronously
            // after each edit.
            if (m_systemConfig != null && m_systemConfig.Type == SCDBType.File)
            {
                SystemDataFileClient systemDataFileClient = m_systemConfig.GetConfigFileRef() as SystemDataFileClient;
                if (systemDataFileClient != null)
                {
                    if (systemDataFileClient.XmlRefEquals(DbXML.OwnerDocument))
                    {
                        m_outOfSync = true;
                    }

                    systemDataFileClient.WriteAsync();
                }
            }
        }
        // Locates a child node by XPath
        protected XmlNode GetXMLNode(string XPath, XmlElement root, bool fast = false)
        {
            if (root == null) return null;
            // An empty or null path addresses the root element itself, so accessors called without
            // a path act on this element.
            if (String.IsNullOrEmpty(XPath)) return root;
            if (fast)
            {
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node.LocalName == XPath)
                        return node;
                }
            }
            else
            {
                // The path is evaluated relative to root, so keys such as "@pool" return the
                // attribute node.
                return root.SelectSingleNode(XPath);
            }
            return null;
        }

        /// <summary>
        /// Returns an attribute (attributeName) from a child XML node (XPath argument)
        /// </summary>
        /// <param name="attributeName"></param>
        /// <param name="XPath"></param>
        /// <returns></returns>
        protected String GetAttribute(String attributeName, String XPath = null)
        {
            return GetAttribute(attributeName, XPath, DbXML);
        }

        /// <summary>
        /// Returns an attribute (attributeName) from a child XML node (XPath argument)
        /// </summary>
        /// <param name="attributeName"></param>
        /// <param name="XPath"></param>
        /// <returns></returns>
        protected String GetAttribute(String attributeName, String XPath, XmlElement root)
        {
            // Returns an empty string both when the node is missing and when it has no such
            // attribute, so callers cannot tell the two apart.
            XmlElement currXmlNode = GetXMLNode(XPath, root) as XmlElement;
            if (currXmlNode != null)
            {
                if (!currXmlNode.HasAttribute(attributeName))
                    return String.Empty;

                return currXmlNode.GetAttribute(attributeName);
            }

            return String.Empty;
        }

        /// <summary>
        /// Saves a new value for an attribute (attributeName) in a child XML node (XPath argument)
        /// </summary>
        /// <param name="attributeName"></param>
        /// <param name="XPath"></param>
        /// <returns></returns>
        protected void SetAttribute(String attributeName, String value, String XPath = null)
        {
            XmlElement currXmlNode = GetXMLNode(XPath, DbXML) as XmlElement;
            if (currXmlNode != null)
            {
                currXmlNode.SetAttribute(attributeName, value);
                // Sync status is checked only when the node exists. Setting an attribute on a
                // missing path is silently ignored.
                CheckIfSyncNeeded();
            }
        }

        protected SecureString GetInnerSecureXML(String XPath = null)
        {
            return SecureStringTools.SecureString(GetInnerXML(XPath), false);
        }

        protected String GetInnerXML(String XPath = null)
        {
            XmlNode currNode = GetXMLNode(XPath, DbXML);
            if (currNode != null)
            {
                return currNode.InnerXml;
            }

            return String.Empty;
        }

        internal XmlNode GetNodeByName(string name)
        {
            return GetNodeByName(name, DbXML);
        }

        protected XmlNode GetNodeByName(string name, XmlNode parent)
        {
            foreach (XmlNode currNode in parent.ChildNodes)
            {
                if (currNode != null && currNode.LocalName == name)
                {
                    return currNode;
                }
            }
            return null;
        }

        public String GetNodeValue(String XPath = null, String defaultValue = null, bool fast = false, XmlElement target = null)
        {
            if (target == null)
                target = DbXML;
            XmlNode currNode = null;
            if (fast)
                currNode = GetNodeByName(XPath, target);
            else
                currNode = GetXMLNode(XPath, target, false);
            if (currNode == null)
            {
                string defVal = null;
                // When the node is missing, the ChildNamesValues default is returned before the
                // defaultValue argument. Caller defaults apply only to paths without a registered
                // default.
                if (!String.IsNullOrEmpty(XPath) && ChildNamesValues.TryGetValue(XPath, out defVal))
                {
                    return defVal;
                }
                if (defaultValue != null)
                {
                    return defaultValue;
                }
                return String.Empty;
            }

            // Attribute and text nodes return their own value. An element returns the value of its
            // first child. For example, "<a>5</a>" gives "5", while "<a><b/></a>" gives null.
            if (currNode.Value != null)
            {
                return currNode.Value;
            }
            else if (currNode.ChildNodes.Count == 0)
            {
                return string.Empty;
            }
            else
            {
                return currNode.ChildNodes[0].Value;
            }
        }

        protected void SetInnerXML(String value, String XPath = null)
        {
            XmlNode currNode = GetXMLNode(XPath, DbXML);

            m_lock.EnterWriteLock();
            try
            {

                // A missing path is created first and then looked up again, so the assignment
                // below always goes through the same lookup as the read path.
                if (currNode == null)
                {
                    currNode = DbXML.CreatePath(XPath);
                }
                
                currNode = GetXMLNode(XPath, DbXML);
                if (currNode != null)
                {
                    currNode.InnerXml = value;
                }
            }
            finally
            {
                m_lock.ExitWriteLock();
            }

            CheckIfSyncNeeded();
        }

        protected void SetNodeValue(String value, String XPath = null)
        {
            XmlNode currNode = GetXMLNode(XPath, DbXML);

            m_lock.EnterWriteLock();
            try
            {

                if (currNode == null)
                {
                    currNode = DbXML.CreatePath(XPath);
                }

                currNode = GetXMLNode(XPath, DbXML);
                if (currNode != null)
                {
                    // All children are removed and replaced by a single text node. Unlike
                    // SetInnerXML, markup characters in the value are stored as text rather than
                    // parsed.
                    XmlNodeList children = currNode.ChildNodes;
                    while (children.Count > 0)
                    {
                        currNode.RemoveChild(children[0]);
                    }

                    currNode.AppendChild(DbXML.OwnerDocument.CreateTextNode(value));
                }
            }
            finally
            {
                m_lock.ExitWriteLock();
            }

            CheckIfSyncNeeded();
        }

        #region IDisposable Members

        public virtual void Dispose()
        {
        }

        #endregion
    }

    
    public class SCSingleValElement : SCElementBase
    {
        protected string m_innerXml;

        /// <summary>
        /// Returns the inner xml of the element
        /// </summary>
        public override string Value
        {
            get
            {
                return m_innerXml;
            }

            set
            {
                m_innerXml = value;
                m_outOfSync = true;
            }
        }

        public SCSingleValElement()
        {
            m_nodeType = SCNodeType.baseNode;
        }

        /// <summary>
        /// Returns an xml document formed by the values in the elements member values
        /// </summary>
        public override XmlElement CurrentXML
        {
            get
            {

                // Built from the cached m_innerXml rather than DbXML's children. Unlike the base
                // version, privileges are not applied here.
                XmlElement curentElement = DbXML.CloneNode(true) as XmlElement;

                curentElement.InnerXml = m_innerXml;
                return curentElement;
            }
        }

        public override bool Update(ISCXmlElement element, bool fromDB)
        {
            if (!( element is SCSingleValElement))
            {
                // Only another single-value element may be used as the source.
                throw new InvalidCastException();
            }
            return Update(element.CurrentXML, fromDB);
        }

        /// <summary>
        /// Updates the element with values from xml element usullay with the same parent as the targeted element,
        /// have updated elements of the same type and id 
        /// </summary>
        /// <param name="toUpdate"></param>
        /// <param name="fromDB">If comes from the DB</param>
        /// <returns></returns>
        public override bool Update(XmlElement toUpdate, bool fromDB = false)
        {
            // After the base merge, the cached value and m_element are taken from the source
            // element itself. The return value reflects the sync flag, not whether anything
            // changed.
            string nameID = string.Empty;
            bool needCheck = SCUtils.GetIDName(toUpdate, out nameID) && !string.IsNullOrEmpty(nameID);
            if (toUpdate == null || toUpdate.LocalName != SCUtils.NodeNamesByTypes[NodeType] ||
                (needCheck && (toUpdate.Attributes == null || toUpdate.Attributes[nameID] == null || toUpdate.Attributes[nameID].Value != ID)))
            {
                return false;
            }

            base.Update(toUpdate, fromDB);

            m_innerXml = toUpdate.InnerXml;
            m_element = toUpdate;
            SetSyncStatus(fromDB);
            // The structures are now synchronized
            return m_outOfSync;
        }

        /// <summary>
        /// Creats a system config element from an xml
        /// </summary>
        /// <param name="toBeAdded"></param>
        /// <returns></returns>
        public override void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync)
        {
            CreateInternal(element, systemConfig, outOfSync);
            // The inner xml is cached after CreateInternal, so it already includes any default
            // children created there.
            m_innerXml = element.InnerXml;
        }
    }

    public class SCPool : SCElementBase
    {
        static readonly Dictionary<string, string> s_childNamesValues = new Dictionary<string, string>
        {
            {                 "name",                                ""}, //存储池的名称
            {"loadbalancingmode",                               "1"}, //平衡模式
            {"loadbalancingperiod",                               "2"}, //平衡周期
            {        "secondarytarget",                          "false"}, //辅助目标
            {  "distributionduration",                              "4"}  //分配持续时间
        };

        protected override Dictionary<string, string> ChildNamesValues
        {
            get { return s_childNamesValues; }
        }

        public String Name
        {
            get { return GetInnerXML("name"); }
            set { SetInnerXML(value, "name"); }
        }

        public Int32 LoadBalancingMode
        {
            get { return InnerNumber("loadbalancingmode"); }
            set { InnerNumber(value, "loadbalancingmode"); }
        }

        public Int32 LoadBalancingPeriod
        {
            get { return InnerNumber("loadbalancingperiod"); }
            set { InnerNumber(value, "loadbalancingperiod"); }
        }

        public Boolean SecondaryTarget
        {
            get { return InnerBool("secondarytarget"); }
            set { InnerBool(value, "secondarytarget"); }
        }

        public Int32 DistributionDuration
        {
            get { return InnerNumber("distributionduration"); }
            set { InnerNumber(value, "distributionduration"); }
        }

        public Int32 MinFwVersion
        {
            get { return InnerNumber("minfwversion"); }
            set { InnerNumber(value, "minfwversion"); }
        }

        public SCPool()
        {
            m_nodeType = SCNodeType.pool;
        }

        protected Int32 InnerNumber(String XPath = null)
        {
            XmlNode node = GetXMLNode(XPath, DbXML);
            string numStr = node != null ? node.InnerXml : string.Empty;
            int retVal = 0;
            if (!string.IsNullOrEmpty(numStr))
            {
                // A value that is not a valid integer reads as 0, the same as a missing node.
                Int32.TryParse(numStr, out retVal);
            }

            return retVal;
        }

        protected void InnerNumber(Int32 value, String XPath = null)
        {
            SetInnerXML(value.ToString(), XPath);
        }

        protected Boolean InnerBool(String XPath = null)
        {
            XmlNode node = GetXMLNode(XPath, DbXML);
            string coreStr = node != null ? node.InnerXml : string.Empty;
            bool retVal = false;
            if (!string.IsNullOrEmpty(coreStr))
            {
                Boolean.TryParse(coreStr, out retVal);
            }

            return retVal;
        }

        protected void InnerBool(Boolean value, String XPath = null)
        {
            // Stored in lower case, for example "false", to match the default and the form
            // Boolean.TryParse reads back.
            SetInnerXML(value.ToString().ToLower(), XPath);
        }
    }

    public class SCPoolsCollection : SCCollection<SCPool>
    {
        public SCPoolsCollection()
        {
            m_nodeType = SCNodeType.pools;
        }

        /// <summary>
        /// Returns a pool instance with the given ID
        /// </summary>
        /// <param name="id">The id of the requested pool</param>
        /// <returns></returns>
        public SCPool GetPool(int id)
        {
            SCPool u = null;
            m_elementsDict.TryGetValue(id.ToString(), out u);
            return u;
        }

        /// <summary>
        /// Finds a free identifier for a new pool to be added in the collection
        /// </summary>
        public int GetFreeID()
        {
            // Only entries with a non-null value and a numeric key count as used. Other keys are
            // ignored.
            List<int> ids = new List<int>();

            List<string> keys = new List<string>(m_elementsDict.Keys);
            foreach (string key in keys)
            {
                SCPool value;
                if (m_elementsDict.TryGetValue(key, out value) && value != null)
                {
                    int tmpInt = 0;
                    if (Int32.TryParse(key, out tmpInt))
                    {
                        ids.Add(tmpInt);
                    }
                }
            }

            ids.Sort();

            // More than 120 used ids means no id is handed out, and -1 is returned.
            if (ids.Count > 120)
            {
                return -1; // no more avaiabale IDs free IDs
            }

            //还剩余ID空间
            for (int i = 0; i < int.MaxValue; ++i)
            {
                if(!ids.Contains(i))
                {
                    return i;
                }
            }
            return 0; // should not get here
        }
    }

    public class SCLun : SCSingleValElement
    {
        static readonly Dictionary<string, string> s_childNamesValues = new Dictionary<string, string>
        {
            {    "type",    ""}
        };

        protected override Dictionary<string, string> ChildNamesValues
        {
            get { return s_childNamesValues; }
        }

        public String Type
        {
            get { return GetInnerXML("type"); }
        }

        public SCLun()
        {
            m_nodeType = SCNodeType.lun;
        }
    }

    public class SCTarget : SCCollection<SCLun>
    {
        static readonly Dictionary<string, string> s_childNamesValues = new Dictionary<string, string>
        {
            {  "alternativeips",    ""},
            {            "iqn",    ""}
        };

        protected override Dictionary<string, string> ChildNamesValues
        {
            get { return s_childNamesValues; }
        }

        public String IQN
        {
            get { return GetInnerXML("iqn"); }
        }

        public List<String> AlternativeIps
        {
            get
            {
                String XML = GetInnerXML("alternativeips");
                // An empty entry gives null rather than an empty list. "a,b" gives two entries,
                // and the parts are not trimmed.
                if(XML == "")
                {
                    return null;
                }
                return new List<string>(XML.Split(','));
            }
        }

        public SCTarget()
        {
            m_nodeType = SCNodeType.target;
        }
    }

    public class SCiSCSI : SCCollection<SCTarget>
    {
        static readonly Dictionary<string, string> s_childNamesValues = new Dictionary<string, string>
        {  
            {                         "type",   ""}, //类型
            {                         "user",   ""}, //使用者
            {                     "password",   ""}, //密码
            {                        "@group",   ""}, //用户群组
            {                "managementip",   ""},
            {               "managementip2",   ""},
            { "performanceHardlimit", "0"}, //存储设备最大带宽
            {  "connectionsHardlimit", "0"}, //存储设备最大并发量
            { "performanceSoftlimit", "0"}, //存储设备额定带宽
            {  "connectionsSoftlimit", "0"}  //存储设备额定并发量
        };

        protected override Dictionary<string, string> ChildNamesValues
        {
            get { return s_childNamesValues; }
        }

        /// <summary>
        /// Static and shared by all iSCSI elements, so the returned list must not be modified.
        /// </summary>
        private static List<String> s_belongsTo = new List<String>
        {
            "@pool",
            "@group",
            "type"
        };

        public String Type
        {
            get { return GetInnerXML("type"); }
        }

        public String User
        {
            get { return GetInnerXML("user"); }
        }

        public SecureString SecurePassword
        {
            get { return SecureStringTools.SecureString(Password, false); }
        }

        // The password is text: markup characters in it are stored escaped.
        public String Password
        {
            get { return GetXMLNode("password", DbXML)?.InnerText ?? String.Empty; }
        }

        public String ManagementIP
        {
            get { return GetInnerXML("managementip"); }
        }

        public String ManagementIP2
        {
            get { return GetInnerXML("managementip2"); }
        }

        public override List<String> BelongsTo
        {
            get
            {
                return s_belongsTo;
            }
        }

        public Int32 PoolID
        {
            get
            {
                Int32 poolID = 0;
                // "@pool" is evaluated as XPath and returns the attribute node, whose InnerXml is
                // the attribute value. A missing or non-numeric value reads as 0.
                XmlNode node = GetXMLNode("@pool", DbXML);
                if (node != null)
                {
                    Int32.TryParse(node.InnerXml, out poolID);
                }
                return poolID;
            }
            // Writes the "pool" attribute directly, which is the same attribute the getter reads
            // through "@pool".
            set { SetAttribute("pool", value.ToString()); }
        }

        public SCiSCSI()
        {
            m_nodeType = SCNodeType.iscsi;
        }
    }

    public class SCStorageCollection : SCCollection<SCiSCSI>
    {
        public SCStorageCollection()
        {
            m_nodeType = SCNodeType.storage;
        }

        public override void Create(XmlElement element, ISystemConfig systemConfig, bool outOfSync)
        {
            base.Create(element, systemConfig, outOfSync);
            Dictionary<IscsiDbInfo, string> elements = new Dictionary<IscsiDbInfo, string>();
            // The keys are copied so the dictionary is not enumerated directly while devices are
            // being registered.
            List<String> keys = new List<string>(m_elementsDict.Keys);
            foreach (string key in keys)
            {
                SCiSCSI value;
                if (m_elementsDict.TryGetValue(key, out value) && value != null)
                {
                    List<string> hosts = new List<string>();
                    // The second management IP is used only when the first one is set. An empty
                    // first IP gives an empty host list even if the second one is set.
                    if (value.ManagementIP != "")
                    {
                        hosts.Add(value.ManagementIP);
                        if (value.ManagementIP2 != "")
                        {
                            hosts.Add(value.ManagementIP2);
                        }
                    }
                    string type = value.Type;

                    IscsiDbInfo sendValue = new IscsiDbInfo(value.ID, TypeCollection.get(type).IscsiDeviceType, hosts, value.User, value.SecurePassword);

                    elements.Add(sendValue, type);

                    // Each device is registered with the device manager synchronously while the
                    // collection is being created.
                    IscsiDevice.GetAddtoDeviceManager(sendValue);
                }
            }
            //ISCSI Check and Repair
            DBTaskFactory.Instance.Factory.StartNew(() =>
            {
                StorageResourceView.CheckAndRepair(elements, systemConfig.ID);
            });
        }

        public List<SCiSCSI> GetISCSIListByPoolID(int poolID)
        {
            List<SCiSCSI> res = new List<SCiSCSI>();
            foreach (SCiSCSI element in Elements)
            {
                if (element.PoolID == poolID)
                {
                    res.Add(element);
                }
            }
            return res;
        }

        public List<String> LoadTargetIds(String ip)
        {
            List<string> res = new List<string>();
            // Looked up through the collection indexer. An unknown key gives an empty list.
            SCiSCSI iscsi = this[ip];
            if (iscsi == null)
            {
                return res;
            }
            foreach (SCTarget target in iscsi.Elements)
            {
                res.Add(target.ID);
            }
            return res;
        }

        public List<LunDbInfo> LoadDiskIds(String ip, String targetId)
        {
            List<LunDbInfo> res = new List<LunDbInfo>();
            SCiSCSI iscsi = null;
            // An unknown storage key or target id gives an empty list rather than null.
            if (!m_elementsDict.TryGetValue(ip, out iscsi))
            {
                return res;
            }

            SCTarget target = iscsi[targetId];
            if (target == null)
            {
                return res;
            }

            foreach (SCLun lun in target.Elements)
            {
                LunDbInfo lunInfo = new LunDbInfo
                {
                    id = lun.ID,
                    type = lun.Type
                };
                res.Add(lunInfo);
            }
            return res;
        }
    }
}
