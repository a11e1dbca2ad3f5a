/*
 * Supplies DotNetBar super tooltip data for one tree node. Show and Hide raise DisplayTooltip and
 * HideTooltip only while the node is non-null, visible and still attached to a tree.
 * ComponentRectangle gives the node's bounds in screen coordinates for placing the tooltip.
 */
using DevComponents.DotNetBar;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public class DBNodeSuperTooltipProvider : Component, ISuperTooltipInfoProvider
    {
        private DBTreeListViewNode m_node;

        public DBNodeSuperTooltipProvider(DBTreeListViewNode node)
        {
            m_node = node;
        }

        public event EventHandler DisplayTooltip;

        public void Show()
        {
            // Requests for a missing, hidden or detached node are ignored, so no tooltip appears
            // for rows that are not shown.
            if ((m_node == null) || !m_node.IsVisible || !m_node.IsPartOfTree)
            {
                return;
            }

            // bind
            if (DisplayTooltip != null)
            {
                DisplayTooltip(this, new EventArgs());
            }
        }

        public event EventHandler HideTooltip;

        public void Hide()
        {
            if ((m_node == null) || !m_node.IsVisible || !m_node.IsPartOfTree)
            {
                return;
            }

            // bind
            if (HideTooltip != null)
            {
                HideTooltip(this, new EventArgs());
            }
        }

        public Rectangle ComponentRectangle
        {
            get
            {
                // The node bounds are converted with the tree control's PointToScreen, so they are
                // taken as relative to that control. Only the location changes; the size stays the
                // same.
                Rectangle bounds = m_node.Bounds;
                bounds.Location = m_node.TreeControl.PointToScreen(bounds.Location);
                return bounds;
            }
        }
    }
}
