/*
 * Keeps a forest of CNode objects together with an ID index covering every node added, so nodes
 * can be found by ID without walking the tree. AddNode enforces that IDs are unique across the
 * whole forest, and RemoveNode drops a node plus its descendants from the index. GTreeMap adds two
 * typed levels: nodes whose Tag is T0 count as level 0, and nodes tagged T1 as level 1. It
 * remembers the last selected node at each level by ID. UpdateLastSelectedNodes reads the
 * selection from a tree control, and RestoreLastSelectedNode writes a fallback-chosen selection
 * back through the same "SelectedNodeID" key.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Collections;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class TreeMap
    {
        #region data

        /// <summary>
        /// Root nodes only; children live inside their parent's ChildNodes.
        /// </summary>
        protected List<CNode> m_nodes = new List<CNode>();
        /// <summary>
        /// Index over every node added through AddNode, roots and children alike.
        /// </summary>
        protected Dictionary<string, CNode> m_nodeByID = new Dictionary<string, CNode>();

        #endregion

        #region properties

        public List<CNode> Nodes
        {
            get
            {
                return m_nodes;
            }
        }

        #endregion

        #region methods

        #region add node

        /// <summary>
        /// Returns null and adds nothing when the ID already exists anywhere in the map; a null
        /// parent makes the node a root.
        /// </summary>
        public CNode AddNode(CNode parent, string name, string id, object tag = null)
        {
            if (m_nodeByID.ContainsKey(id))
                return null;

            CNode n = new CNode(name, id, tag);
            m_nodeByID.Add(id, n);
            if (parent == null)
                m_nodes.Add(n);
            else parent.AddChild(n);

            return n;
        }

        #endregion

        #region RemoveNode

        /// <summary>
        /// Unknown IDs are ignored.
        /// </summary>
        public void RemoveNode(string id)
        {
            CNode n = null;
            if (!m_nodeByID.TryGetValue(id, out n))
                return;

            m_nodeByID.Remove(id);
            RemoveFromIndex(n);
            // Root nodes leave m_nodes here. A child leaves its parent, and its descendants leave
            // the ID index.
            if (n.ParentNode != null)
                n.ParentNode.ChildNodes.Remove(n);
            m_nodes.Remove(n);
        }

        /// <summary>
        /// Recurses depth-first so the whole subtree leaves the index.
        /// </summary>
        private void RemoveFromIndex(CNode node)
        {
            m_nodeByID.Remove(node.ID);
            foreach (CNode child in node.ChildNodes)
                RemoveFromIndex(child);
        }

        #endregion

        #region clear

        public void Clear()
        {
            m_nodes.Clear();
            m_nodeByID.Clear();
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// T0 and T1 are the Tag types that mark level-0 and level-1 nodes; other tags match neither
    /// level in the searches below.
    /// </summary>
    public class GTreeMap<T0, T1> : TreeMap where T0 : class where T1 : class
    {
        #region data

        /// <summary>
        /// Stored as IDs and resolved on each access, so a removed node reads back as null rather
        /// than as a stale reference.
        /// </summary>
        string m_lastSelectedNodeL0ID = "";
        string m_lastSelectedNodeL1ID = "";

        #endregion

        #region properties

        public CNode LastSelectedNodeL0
        {
            get
            {
                return GetNode(m_lastSelectedNodeL0ID);
            }
        }

        public CNode LastSelectedNodeL1
        {
            get
            {
                return GetNode(m_lastSelectedNodeL1ID);
            }
        }

        public string LastSelectedNodeL0ID
        {
            get
            {
                return m_lastSelectedNodeL0ID;
            }
            set
            {
                m_lastSelectedNodeL0ID = value;
            }
        }

        public string LastSelectedNodeL1ID
        {
            get
            {
                return m_lastSelectedNodeL1ID;
            }
        }

        /// <summary>
        /// Returns null when the node is gone; a node whose Tag is not a T0 (or null) makes the
        /// cast throw.
        /// </summary>
        public T0 GetLastSelectedNodeL0Object
        {
            get
            {
                CNode node = GetNode(m_lastSelectedNodeL0ID);
                if (node == null)
                    return null;

                return (T0)node.Tag;
            }
        }

        public T1 GetLastSelectedNodeL1Object
        {
            get
            {
                CNode node = GetNode(m_lastSelectedNodeL1ID);
                if (node == null)
                    return null;

                return (T1)node.Tag;
            }
        }

        #endregion

        #region GetNode

        /// <summary>
        /// Returns null for unknown IDs.
        /// </summary>
        public CNode GetNode(string id)
        {
            CNode node = null;
            if (m_nodeByID.TryGetValue(id, out node))
                return node;

            return null;
        }

        #endregion

        #region GetFirstNode

        public CNode GetFirstNode()
        {
            if (m_nodes.Count == 0)
                return null;

            return m_nodes[0];
        }

        /// <summary>
        /// Searches the roots in order and returns the first match found in a depth-first pre-order
        /// walk.
        /// </summary>
        public CNode GetFirstNode(int level)
        {
            foreach (CNode node in m_nodes)
            {
                CNode n = GetFirstNode(level, node);
                if (n != null)
                    return n;
            }
            return null;
        }

        /// <summary>
        /// Levels other than 0 and 1 never match, so the whole subtree is walked and null is
        /// returned.
        /// </summary>
        public CNode GetFirstNode(int level, CNode node)
        {
            switch (level)
            {
                case 0:
                    if (node.Tag is T0)
                        return node;
                    break;
                case 1:
                    if (node.Tag is T1)
                        return node;
                    break;
            }

            foreach (CNode child in node.ChildNodes)
            {
                CNode n = GetFirstNode(level, child);
                if (n != null)
                    return n;
            }

            return null;
        }

        #endregion

        #region GetNodeByName

        /// <summary>
        /// Same search order as GetFirstNode, but the node must also have the exact Name given.
        /// </summary>
        public CNode GetNodeByName(int level, string name)
        {
            foreach (CNode node in m_nodes)
            {
                CNode n = GetNodeByName(level, name, node);
                if (n != null)
                    return n;
            }
            return null;
        }

        public CNode GetNodeByName(int level, string name, CNode node)
        {
            switch (level)
            {
                case 0:
                    if (node.Tag is T0 && node.Name == name)
                        return node;
                    break;
                case 1:
                    if (node.Tag is T1 && node.Name == name)
                        return node;
                    break;
            }

            foreach (CNode child in node.ChildNodes)
            {
                CNode n = GetNodeByName(level, name, child);
                if (n != null)
                    return n;
            }

            return null;
        }

        #endregion

        #region LastSelected

        public void UpdateLastSelectedNodes(IDynControl idcTree)
        {
            if (idcTree == null)
                return;

            object val = idcTree.Get("SelectedNodeID");
            // A null selection is looked up as "", so no node is found.
            CNode node = GetNode(val!=null ? val.ToString():"");
            CNode nodeL0 = null;
            CNode nodeL1 = null;

            if (node != null)
            {
                // Any node not tagged T0 is treated as level 1, and its parent becomes level 0. If
                // the ID is unknown, both remembered IDs are cleared.
                if (node.Tag is T0)
                {
                    nodeL0 = node;
                }
                else
                {
                    nodeL0 = node.ParentNode;
                    nodeL1 = node;
                }
            }

            m_lastSelectedNodeL0ID = nodeL0 != null ? nodeL0.ID : "";
            m_lastSelectedNodeL1ID = nodeL1 != null ? nodeL1.ID : "";
        }

        /// <summary>
        /// Fallback order: last level-1 node, last level-0 node, first T1 node anywhere, first
        /// root. With a null tree the chosen node is neither selected nor remembered.
        /// </summary>
        public void RestoreLastSelectedNode(IDynControl idcTree)
        {
            CNode node = GetNode(m_lastSelectedNodeL1ID);
            if (node == null)
                node = GetNode(m_lastSelectedNodeL0ID);
            if (node == null)
                node = GetFirstNode(1);
            if (node == null)
                node = GetFirstNode();

            if (node != null)
            {
                if (idcTree == null)
                    return;

                idcTree.Set("SelectedNodeID", node.ID);

                // The remembered IDs are rewritten from the chosen node, so a fallback choice
                // replaces the stale ones.
                if (node.Tag is T0)
                {
                    m_lastSelectedNodeL0ID = node.ID;
                    m_lastSelectedNodeL1ID = "";
                }
                else
                {
                    m_lastSelectedNodeL0ID = (node.ParentNode!=null ? node.ParentNode.ID : "");
                    m_lastSelectedNodeL1ID = node.ID;
                }
            }
            else
            {
                m_lastSelectedNodeL0ID = "";
                m_lastSelectedNodeL1ID = "";
            }
        }

        #endregion
    }
}
