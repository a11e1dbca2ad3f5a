/*
 * Finds the innermost visible Windows Forms control under a point or under the mouse cursor by
 * recursing from an outer control through its child controls.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class ControlTools
    {

        /// <summary>
        /// Find a control at a specific position
        /// </summary>
        /// <param name="control">Outer control to look inside</param>
        /// <param name="targetPos">The postion we are looking at</param>
        /// <returns></returns>
        public static Control? CtrlAtPoint(Control control, Point targetPos)
        {
            // Child Bounds are in the parent's client coordinates, so targetPos must be relative
            // to the control being searched.
            var ctrlAtPos = from Control x in control.Controls
                            where x.Visible && x.Bounds.Contains(targetPos)
                            select x;

            foreach (Control ctrl in ctrlAtPos)
            {
                var relativePoint = new Point(targetPos.X - ctrl.Left, targetPos.Y - ctrl.Top);
                var childAtPoint = CtrlAtPoint(ctrl, relativePoint);
                // Only the first visible match in Controls order is used; the search then descends
                // into it, falling back to the match itself.
                return childAtPoint != null ? childAtPoint : ctrl;
            }

            return null;
        }

        public static Control? CtrlAtCursor(Form targetForm)
        {
            if (!targetForm.Bounds.Contains(Cursor.Position))
                return null;

            // Form bounds and Cursor.Position are both screen coordinates; PointToClient converts
            // the position for the recursive search.
            return CtrlAtPoint(targetForm, targetForm.PointToClient(Cursor.Position));
        }

    }
}
