// Stand-in for the DevComponents.AdvTree enums, event arguments, delegates and SelectedNodesCollection that the tree raises and keeps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevComponents.AdvTree
{
    /// <summary>
    /// What caused a change: program code, the mouse or the keyboard.
    /// </summary>
    public enum eTreeAction { Code, Mouse, Keyboard, Expand, Collapse }

    public enum eMultiSelectRule { SameParent, AnyNode }

    public enum eExpandButtonType { Rectangle, Ellipse, Triangle, Image }

    public enum eSelectionStyle { HighlightCells, FullRowSelect, NodeMarker }

    public class AdvTreeNodeEventArgs : EventArgs
    {
        public AdvTreeNodeEventArgs(eTreeAction action, Node node)
        {
            Action = action;
            Node = node;
        }

        public eTreeAction Action { get; }

        public Node Node { get; }
    }

    public delegate void AdvTreeNodeEventHandler(object sender, AdvTreeNodeEventArgs e);

    public class AdvTreeNodeCancelEventArgs : AdvTreeNodeEventArgs
    {
        public AdvTreeNodeCancelEventArgs(eTreeAction action, Node node) : base(action, node)
        {
        }

        public bool Cancel { get; set; }
    }

    public delegate void AdvTreeNodeCancelEventHandler(object sender, AdvTreeNodeCancelEventArgs e);

    public class TreeNodeCollectionEventArgs : EventArgs
    {
        public TreeNodeCollectionEventArgs(eTreeAction action, Node node, Node parentNode)
        {
            Action = action;
            Node = node;
            ParentNode = parentNode;
        }

        public eTreeAction Action { get; }

        public Node Node { get; }

        public Node ParentNode { get; }
    }

    public delegate void TreeNodeCollectionEventHandler(object sender, TreeNodeCollectionEventArgs e);

    public class AdvTreeCellEventArgs : EventArgs
    {
        public AdvTreeCellEventArgs(eTreeAction action, Cell cell)
        {
            Action = action;
            Cell = cell;
        }

        public eTreeAction Action { get; }

        public Cell Cell { get; }
    }

    public delegate void AdvTreeCellEventHandler(object sender, AdvTreeCellEventArgs e);

    public class CellEditEventArgs : EventArgs
    {
        public CellEditEventArgs(Cell cell, eTreeAction action, string newText)
        {
            Cell = cell;
            Action = action;
            NewText = newText;
        }

        public Cell Cell { get; }

        public eTreeAction Action { get; }

        public string NewText { get; set; }

        public bool Cancel { get; set; }

        public bool IsUserCanceled { get; internal set; }
    }

    public delegate void CellEditEventHandler(object sender, CellEditEventArgs e);

    public class TreeNodeMouseEventArgs : MouseEventArgs
    {
        public TreeNodeMouseEventArgs(Node node, MouseButtons button, int clicks, int delta, int x, int y)
            : base(button, clicks, x, y, delta)
        {
            Node = node;
        }

        public Node Node { get; }
    }

    public delegate void TreeNodeMouseEventHandler(object sender, TreeNodeMouseEventArgs e);

    public class TreeDragDropEventArgs : AdvTreeNodeCancelEventArgs
    {
        public TreeDragDropEventArgs(eTreeAction action, Node node, Node oldParentNode, Node newParentNode)
            : base(action, node)
        {
            OldParentNode = oldParentNode;
            NewParentNode = newParentNode;
        }

        public Node OldParentNode { get; }

        public Node NewParentNode { get; set; }
    }

    public delegate void TreeDragDropEventHandler(object sender, TreeDragDropEventArgs e);

    public class TreeDragFeedbackEventArgs : EventArgs
    {
        public TreeDragFeedbackEventArgs(Node parentNode)
        {
            ParentNode = parentNode;
        }

        public Node ParentNode { get; set; }

        public bool AllowDrop { get; set; } = true;
    }

    public delegate void TreeDragFeedbackEventHandler(object sender, TreeDragFeedbackEventArgs e);

    /// <summary>
    /// The selected nodes of a tree, in the order they were selected. Adding and removing go
    /// through the tree, which raises the select events.
    /// </summary>
    public class SelectedNodesCollection : NodeCollection
    {
        private readonly AdvTree m_tree;

        internal SelectedNodesCollection(AdvTree tree) : base((Node)null)
        {
            m_tree = tree;
        }

        public override int Add(Node node, eTreeAction action)
        {
            m_tree.SelectNode(node, action, true);
            return IndexOf(node);
        }

        public override void Insert(int index, Node node)
        {
            m_tree.SelectNode(node, eTreeAction.Code, true);
        }

        public override void Remove(Node node, eTreeAction action)
        {
            m_tree.DeselectNode(node, action);
        }

        public override void Clear()
        {
            m_tree.ClearSelection(eTreeAction.Code);
        }
    }
}
