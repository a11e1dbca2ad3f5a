/*
 * A tree-list node that links a system-config element and, for device entries, the device it
 * displays. The device constructor takes the node's name and ID from the device, sets type flags
 * and fills one cell per column from the supplied strings. Search helpers walk the child nodes
 * recursively: one collects nodes of a given type, one finds a node by database ID, and one climbs
 * the parent chain to build a '|'-separated path of the enclosing groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public class SCTreeNode : DBControls.DBTreeListViewNode
    {
        #region Fields
        private bool m_readOnly = false;

        public Resources.Devices.IDevice Device => m_device;

        public SCElements.SCElementBase ScElement => m_scElement;

        public bool ReadOnly
        {
            get
            {
                return m_readOnly;
            }
            set
            {
                m_readOnly = value;
            }
        }

        private int m_poolID = 0;
        public int PoolID
        {
            get
            {
                return m_poolID;
            }
            set
            {
                m_poolID = value;
            }
        }
        protected Resources.Devices.IDevice m_device;
        #region Storage Manager
        public uint TranscoderRuntimeID = 0U;
        #endregion

        #region MT5565 - Create ONVIF Camera
        public bool UserAction = false;
        internal bool AsOnvif = false;
        #endregion

        /// <summary>
        /// Nodes without a device return a new empty Url rather than null, so callers can read URL
        /// on group or element nodes too.
        /// </summary>
        public Url URL
        {
            get
            {
                if (m_device == null)
                {
                    return new Url();
                }
                return m_device.URL;
            }
        }
        #endregion

        #region Constructor / Destructor
        public SCTreeNode(string name, uint type, SCElementBase scelement = null) : base(name, type)
        {
            m_scElement = scelement;
        }

        public SCTreeNode(SCElementBase scelement, string name, string id, uint type)
            : base(name, id, type)
        {
            m_scElement = scelement;
        }

        /// <summary>
        /// The values array sets the number of columns filled, so it must be non-null even when
        /// withValues is false, in which case every cell is blanked.
        /// </summary>
        public SCTreeNode(SCElementBase scelement, Resources.Devices.IDevice device, uint groupID, uint selectGroupID, bool refresh, bool withValues, string[] values, SCTreeView.ViewStyleEn viewStyle) : base(device.Name, device.URL.ID)
        {
            m_scElement = scelement;
            GroupID = groupID;
            SelectGroupID = selectGroupID;
            if (device != null)
            {
                SetDataSource(device);
            }

            m_device = device;
            // Type is overwritten here rather than combined with the base type; a storage manager
            // family device then gets bit 32768 added, giving 4 | 32768 = 32772.
            Type = 4u;
            if (device.IsStorageManagerFamily)
            {
                Type |= 32768u;
            }

            // A negative IconID leaves the current image index unchanged.
            if (withValues && IconID >= 0)
            {
                ImageIndex = IconID;
            }

            // Display Info
            for (int col = 0; col < values.Length; col++)
            {
                GetCellInfo(col).Text = withValues ? values[col] : string.Empty;
            }
        }
        #endregion

        #region SCSecureCopy Implementation
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The element reference is released only after base disposal has run.
            m_scElement = null;
        }
        #endregion

        #region Functions
        public void DumpTree(string indent = "")
        {
            foreach (SCTreeNode node in Nodes)
            {
                node.DumpTree(indent + "  ");
            }
        }
        /// <summary>
        /// A matching child is added without searching below it; only children that do not match
        /// and have their own children are searched recursively, so results are the topmost matches
        /// in each branch.
        /// </summary>
        public List<T> GetNodes<T>() where T : class
        {
            List<T> list = new();

            foreach (SCTreeNode childNode in Nodes)
            {
                if (childNode is T)
                    list.Add(childNode as T);
                else if (childNode.Nodes.Count > 0)
                    list.AddRange(childNode.GetNodes<T>());
            }

            return list;
        }
        /// <summary>
        /// Pre-order depth-first search: this node is tested first, then each child and its subtree
        /// in order, and the first match wins; null when no node in the subtree has the ID.
        /// </summary>
        public SCTreeNode GetNode(string databaseId)
        {
            if (this != null)
            {
                if (ID == databaseId)
                    return this;
            }

            foreach (SCTreeNode node in Nodes)
            {
                if (node != null)
                    if (node.ID == databaseId)
                        return node;

                SCTreeNode result = node.GetNode(databaseId);
                if (result != null)
                    return result;
            }
            return null;
        }

        static string GenerateDiskKey(string iscsiIP, string targetID, string diskID, string databaseID)
        {
            // Joins the four parts with underscores, e.g. "a", "b", "c", "d" gives "a_b_c_d".
            return iscsiIP + "_" + targetID + "_" + diskID + "_" + databaseID;
        }

        #region Extension for CMENT-2224: CM Update mit Ändern der IP-Adresse
		 /// <summary>
        /// Ermittlung des String-Pfads der Parents einer Node unterhalb der Node 'Devices', als String-Pfad der Parents mit '|' getrennt.
        /// </summary>
        /// <returns>String</returns>
        public string GetDeviceGroupPath()
        {
            // Stays empty when the direct parent is missing or not a plain group, so callers
            // receive "" rather than null.
            string groupPath = "";

            GetDeviceGroupPath((SCTreeNode)Parent, ref groupPath);

            return groupPath;
        }

        /// <summary>
        /// Zusammenstellung der GroupPath-Parents
        /// </summary>
        /// <param name="node"></param>
        /// <param name="groupPath"></param>
        private void GetDeviceGroupPath(SCTreeNode node, ref string groupPath)
        {
            if (node == null)
                return;

            // Climbing stops at the first ancestor that is not a Group or for which IsType(81920u)
            // holds, so the path covers only the unbroken run of group ancestors directly above
            // the node.
            if (!node.IsType(SCTreeNodeType.Group) || node.IsType(81920u))
                return;

            if (groupPath.Length == 0)
            {
                groupPath = node.Text;
            }
            else
            {
                // Each higher group is prepended: parent B under group A gives "B" first, then
                // "A|B".
                groupPath = node.Text + "|" + groupPath;
            }

            GetDeviceGroupPath((SCTreeNode)node.Parent, ref groupPath);
        }

        #endregion
        #endregion
    }
}
