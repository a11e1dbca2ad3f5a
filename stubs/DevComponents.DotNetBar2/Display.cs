// Stand-in for DevComponents.AdvTree.Display: the tree renderer's hook events, their arguments and NodeDisplay's cell geometry.
using System;
using System.Drawing;

namespace DevComponents.AdvTree
{
    public delegate void ColumnHeaderRendererEventHandler(object sender, Display.ColumnHeaderRendererEventArgs e);

    public delegate void NodeRendererEventHandler(object sender, Display.NodeRendererEventArgs e);

    public class SelectionRendererEventArgs : EventArgs
    {
        public SelectionRendererEventArgs(Graphics graphics, Node node, Rectangle bounds, eSelectionStyle style)
        {
            Graphics = graphics;
            Node = node;
            Bounds = bounds;
            SelectionBoxStyle = style;
        }

        public Graphics Graphics { get; }

        public Node Node { get; }

        public Rectangle Bounds { get; }

        public eSelectionStyle SelectionBoxStyle { get; }
    }

    public delegate void SelectionRendererEventHandler(object sender, SelectionRendererEventArgs e);
}

namespace DevComponents.AdvTree.Display
{
    public class ColumnHeaderRendererEventArgs : EventArgs
    {
        public ColumnHeaderRendererEventArgs(AdvTree tree, ColumnHeader header, Graphics graphics, Rectangle bounds)
        {
            Tree = tree;
            ColumnHeader = header;
            Graphics = graphics;
            Bounds = bounds;
        }

        public AdvTree Tree { get; }

        public ColumnHeader ColumnHeader { get; }

        public Graphics Graphics { get; }

        public Rectangle Bounds { get; }
    }

    public class NodeRendererEventArgs : EventArgs
    {
        public NodeRendererEventArgs(Graphics graphics, Node node, Rectangle bounds, DevComponents.DotNetBar.ElementStyle style)
        {
            Graphics = graphics;
            Node = node;
            NodeBounds = bounds;
            Style = style;
        }

        public Graphics Graphics { get; }

        public Node Node { get; }

        public Rectangle NodeBounds { get; }

        public DevComponents.DotNetBar.ElementStyle Style { get; }
    }

    /// <summary>
    /// Hook points of the tree's painting. Node background and column header handlers draw over
    /// the default look; selection handlers replace the default highlight.
    /// </summary>
    public class TreeRenderer
    {
        public event ColumnHeaderRendererEventHandler RenderColumnHeader;
        public event SelectionRendererEventHandler RenderSelection;
        public event NodeRendererEventHandler RenderNodeBackground;

        internal void OnRenderColumnHeader(ColumnHeaderRendererEventArgs e) => RenderColumnHeader?.Invoke(this, e);

        /// <summary>
        /// Returns false when no handler drew the selection.
        /// </summary>
        internal bool OnRenderSelection(SelectionRendererEventArgs e)
        {
            if (RenderSelection == null)
            {
                return false;
            }
            RenderSelection(this, e);
            return true;
        }

        internal void OnRenderNodeBackground(NodeRendererEventArgs e) => RenderNodeBackground?.Invoke(this, e);
    }

    /// <summary>
    /// Cell geometry of the last layout.
    /// </summary>
    public class NodeDisplay
    {
        /// <summary>
        /// The rectangle of the cell's text in content coordinates moved by offset (the tree's
        /// scroll position); margin is added left of the text. AdvTree.GetScreenRectangle turns
        /// it into client coordinates.
        /// </summary>
        internal static Rectangle GetCellTextRectangle(int margin, Cell cell, Point offset)
        {
            Rectangle r = cell.TextBounds;
            if (r.IsEmpty)
            {
                return r;
            }
            return new Rectangle(r.X + offset.X + margin, r.Y + offset.Y, r.Width - margin, r.Height);
        }
    }
}
