/*
 * Paints tool strips with a vertical gradient between the color table's two content panel colors
 * and draws separators as a two-tone vertical groove, and everything else comes from the base
 * professional renderer.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.Design.ToolStrip
{
    /// <summary>
    /// The renderer for the blue style toolbars
    /// </summary>
    public class IxdalinToolStripProfessionalRenderer : ToolStripProfessionalRenderer
    {
        public IxdalinToolStripProfessionalRenderer(ProfessionalColorTable colors)
            : base(colors)
        {
            // Rounded edges are disabled because of problems with the gradient fill.
            RoundedEdges = false;
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            using (LinearGradientBrush brush = new LinearGradientBrush(e.AffectedBounds,
                ColorTable.ToolStripContentPanelGradientBegin,
                ColorTable.ToolStripContentPanelGradientEnd,
                LinearGradientMode.Vertical))
            {
                Rectangle rect = new Rectangle(0, e.ToolStrip.Height - 2, e.ToolStrip.Width, 1);

                // The gradient spans AffectedBounds, the same area being filled, so it runs from
                // the top to the bottom of the painted region.
                e.Graphics.FillRectangle(brush, e.AffectedBounds);
            }
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            // The separator is two 1 pixel lines: a flat Blue100 line at x 0 and, beside it at x
            // 1, a line fading from Blue25 at the top to Blue75 at the bottom.
            using (Pen p = new Pen(IxdalinColors.IxdalinBlue100, 1f))
            {
                e.Graphics.DrawLine(p, new Point(0, 0), new Point(0, e.Item.Height));
            }
            using (Pen p = new Pen(new LinearGradientBrush(new Point(0, 0), new Point(0, e.Item.Height), IxdalinColors.IxdalinBlue25, IxdalinColors.IxdalinBlue75), 1f))
            {
                e.Graphics.DrawLine(p, new Point(1, 0), new Point(1, e.Item.Height));
            }
        }
    }
}
