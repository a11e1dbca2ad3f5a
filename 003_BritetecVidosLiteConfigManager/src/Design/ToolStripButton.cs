/*
 * Adds a private mouse state to a tool strip button, kept up to date by handlers the constructor
 * attaches to MouseDown, MouseUp, MouseMove and MouseLeave, and exposed read-only through State.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Design
{
    public class ToolStripButton : System.Windows.Forms.ToolStripButton
    {
        private ToolStripState state;
        private void OnMouseLeaveState(object sender, EventArgs args) 
        {
            if (state == ToolStripState.Hover)
            {
                state = ToolStripState.Normal;
            }
        }

        private void OnMouseMoveState(object sender, System.Windows.Forms.MouseEventArgs args)
        {
            if (state == ToolStripState.Normal)
            {
                state = ToolStripState.Hover;
            }
        }

        /// <summary>
        /// A press from any state sets MouseDown, and it is the only way out of Active, because
        /// leave and move act only on Hover and Normal, and mouse-up acts only on MouseDown.
        /// </summary>
        private void OnMouseDownState(object sender, System.Windows.Forms.MouseEventArgs args)
        {
            state = ToolStripState.MouseDown;
        }

        private void OnMouseUpState(object sender, System.Windows.Forms.MouseEventArgs args)
        {
            if (state == ToolStripState.MouseDown)
            {
                state = ToolStripState.Active;
            }
        }

        public ToolStripState State
        {
            get{ return state; }
        }

        public ToolStripButton()
        {
            this.MouseDown += OnMouseDownState;
            this.MouseUp += OnMouseUpState;
            this.MouseMove += OnMouseMoveState;
            this.MouseLeave += OnMouseLeaveState;
        }
    }
}
