/*
 * Draws tabs on a tool strip. Checked buttons become full-height tabs with rounded top corners and
 * an open bottom, while unchecked ones sit 5 pixels lower as closed shapes. A thick gray baseline
 * runs under the strip except beneath the checked tab. A tab listed in a Highlight group is filled
 * with that group's color instead of the gray and white gradients. Empty overrides suppress the
 * strip background and status label backgrounds, and text color and position are set before the
 * base renderer draws the text.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.Design.ToolStrip {
    /// <summary>
    /// The renderer for the page group toolbars
    /// </summary>
    public class GroupToolStripRenderer : ToolStripProfessionalRenderer {
        public GroupToolStripRenderer(ProfessionalColorTable colors)
            : base(colors) {
            // Rounded edges are disabled because of problems with the gradient fill.
            RoundedEdges = false;
        }

        private int trueHeight;

        /// <summary>
        /// Fixes an invisible css issue on label items (for performance).
        /// </summary>
        protected override void OnRenderToolStripStatusLabelBackground(ToolStripItemRenderEventArgs e) {
        }

        /// <summary>
        /// Draws a 3 pixel gray line along the bottom row in two segments, leaving a gap under the
        /// first checked button, and finds that gap by summing item widths from Padding.Left rather
        /// than reading item bounds. Example: Padding.Left 2 and items 60 and 80 wide with the
        /// second checked give left 62 and right 142. With no checked button, pointRight stays 0
        /// and the second segment spans the full width.
        /// </summary>
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e) {
            trueHeight = e.AffectedBounds.Height;
            using (Pen p = new Pen(IxdalinColors.IxdalinGray50, 3)) {
                int pointLeft = e.ToolStrip.Padding.Left;
                int pointRight = 0;
                bool found = false;
                foreach (ToolStripItem item in e.ToolStrip.Items) {
                    System.Windows.Forms.ToolStripButton button = item as System.Windows.Forms.ToolStripButton;
                    if (button != null && button.Checked) {
                        found = true;
                        pointRight = pointLeft + item.Width;
                        {
                            // Narrows the gap by one pixel on each side (62 and 142 become 63 and
                            // 141), so the baseline overlaps the tab's outer pixel columns.
                            pointLeft = pointLeft + 1;
                            pointRight = pointRight - 1;
                        }
                        break;
                    }
                    else {
                        if (!found)
                            pointLeft = pointLeft + item.Width;
                    }
                }

                if (e.ToolStrip.Items.Count > 0) {
                    e.Graphics.DrawLine(p, e.ToolStrip.Padding.Right - 0, e.AffectedBounds.Height  - 1,
                        pointLeft, e.AffectedBounds.Height  - 1);
                    e.Graphics.DrawLine(p, pointRight, e.AffectedBounds.Height  - 1,
                        e.AffectedBounds.Width  - e.ToolStrip.Padding.Right + 1, e.AffectedBounds.Height  - 1);
                }
            }
        }
        /// <summary>
        /// Left empty so the professional renderer paints no background gradient behind the tabs.
        /// </summary>
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e) {
        }

        /// <summary>
        /// Replaces the base separator with a 1 pixel gray line along the separator item's bottom
        /// row, spanning its full width.
        /// </summary>
        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e) {
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            // ClearTypeGridFit is 5 and AntiAlias is 4, so the OR yields 5 and the hint in effect
            // is plain ClearTypeGridFit, and the same holds in the two methods below.
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit |
                System.Drawing.Text.TextRenderingHint.AntiAlias;
            using (Pen p = new Pen(IxdalinColors.IxdalinGray50, 1f)) {
                e.Graphics.DrawLine(p, new Point(0, e.Item.Height - 1), new Point(e.Item.Width, e.Item.Height - 1));
            }
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e) {
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit |
                System.Drawing.Text.TextRenderingHint.AntiAlias;

            System.Windows.Forms.ToolStripButton button = e.Item as System.Windows.Forms.ToolStripButton;
            if (button != null) {
                // Checked and idle buttons both get black text, and only a hovered, unchecked
                // button turns dark gray. ForeColor is set on the button itself, so the color
                // stays on it after painting.
                if (button.Checked) {
                    button.ForeColor = IxdalinColors.IxdalinBlack;
                }
                else if (button.Selected) {
                    button.ForeColor = IxdalinColors.IxdalinDarkGray;
                }
                else {
                    button.ForeColor = IxdalinColors.IxdalinBlack;
                }
            }
            // Unchecked text moves 3 pixels down to follow its tab, whose background starts 5
            // pixels lower than a checked tab's.
            if (button != null && !button.Checked) {
                e.TextRectangle = new Rectangle(e.TextRectangle.X, e.TextRectangle.Y + 3, e.TextRectangle.Width, e.TextRectangle.Height);
            }
            base.OnRenderItemText(e);
        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e) {
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit |
                System.Drawing.Text.TextRenderingHint.AntiAlias;

            System.Windows.Forms.ToolStripButton button = e.Item as System.Windows.Forms.ToolStripButton;
            // Items that are not ToolStripButtons fall back to the base renderer and its color
            // table.
            if (button == null) {
                base.OnRenderButtonBackground(e);
                return;
            }

            // Define a highlight color per group tab
            Color highlightColor = Color.Empty;
            // Every highlight mode is checked, and a later match overwrites an earlier one, so a
            // tab in several groups takes the color of the last matching mode in enumeration
            // order. Color.Empty means no group lists this item's Name.
            foreach (KeyValuePair<HighlightMode, Color> kvp in Highlight.HighlightColor) {
                if (Highlight.HighlightedGroups[kvp.Key].Contains(e.Item.Name)) {
                    highlightColor = kvp.Value;
                }
            }

            LinearGradientBrush brush = null;
            int buttonHeight = e.Item.Height;
            Rectangle path;
            Rectangle background;
            // A checked tab uses the full item height, and the InterpolationColors blend replaces
            // the brush's two start colors, giving Gray25 at the top and White from 70 percent
            // down, or one flat highlight color.
            if (button.Checked) {
                path = new Rectangle(0, 0, e.Item.Width, buttonHeight);
                background = new Rectangle(0, 0, e.Item.Width - 1, buttonHeight - 1);
                brush = new LinearGradientBrush(new Rectangle(0, 0, e.Item.Width, buttonHeight),
                    highlightColor != Color.Empty ? highlightColor : IxdalinColors.IxdalinGray50,
                    highlightColor != Color.Empty ? highlightColor : IxdalinColors.IxdalinWhite, 90, true);
                ColorBlend cblend = new ColorBlend();
                cblend.Colors = new Color[] {
                    highlightColor != Color.Empty ? highlightColor : IxdalinColors.IxdalinGray25,
                    highlightColor != Color.Empty ? highlightColor : IxdalinColors.IxdalinWhite,
                    highlightColor != Color.Empty ? highlightColor : IxdalinColors.IxdalinWhite};
                cblend.Positions = new float[] { 0f, 0.7f, 1f };
                brush.InterpolationColors = cblend;
            }
            else {
                // Unchecked tabs drop 5 pixels: for an item 30 high the tab spans y 5 to 30 with
                // height 25, while the gradient still covers the whole item from y 0.
                buttonHeight -= 5;
                path = new Rectangle(0, 5, e.Item.Width , buttonHeight );
                background = new Rectangle(0, 5, e.Item.Width - 1, buttonHeight - 1);
                // Pressed runs Gray50 to Gray25 and hover runs the reverse, so the two states
                // shade in opposite directions.
                if (button.Pressed) {
                    brush = new LinearGradientBrush(new Rectangle(0, 0, e.Item.Width, e.Item.Height),
                        highlightColor != Color.Empty ? highlightColor : IxdalinColors.IxdalinGray50,
                        highlightColor != Color.Empty ? highlightColor : IxdalinColors.IxdalinGray25, 90, true);
                }
                else if (button.Selected) {
                    brush = new LinearGradientBrush(new Rectangle(0, 0, e.Item.Width, e.Item.Height),
                        highlightColor != Color.Empty ? highlightColor : IxdalinColors.IxdalinGray25,
                        highlightColor != Color.Empty ? highlightColor : IxdalinColors.IxdalinGray50, 90, true);
                }
                else {
                    brush = new LinearGradientBrush(new Rectangle(0 , 0 , e.Item.Width , e.Item.Height ), 
                                highlightColor != Color.Empty ? highlightColor : IxdalinColors.IxdalinGray25,
                                highlightColor != Color.Empty ? highlightColor : IxdalinColors.IxdalinWhite, 90, true);
	                ColorBlend cblend = new ColorBlend();
	                cblend.Colors = new Color[]{
	                                highlightColor != Color.Empty ? highlightColor : IxdalinColors.IxdalinWhite,
	                                highlightColor != Color.Empty ? highlightColor : IxdalinColors.IxdalinWhite,
	                                highlightColor != Color.Empty ? highlightColor : IxdalinColors.IxdalinGray50 };
	                // Idle tabs stay white down to 90 percent of the height and end in Gray50 at
	                // the bottom.
	                cblend.Positions = new float[] { 0f, 0.9f, 1f };
	                brush.InterpolationColors = cblend;
                }
            }

            using (Pen p = new Pen(IxdalinColors.IxdalinGray50, 1f)) {
                background = new Rectangle(1, 1, e.Item.Width - 2, buttonHeight - 2);
                // An 8 pixel square per arc gives top corners of radius 4, and shrinking path by
                // one pixel keeps the right and bottom edges inside the item. For a checked 80 by
                // 30 item, the corner boxes sit at x 0 and 71.
                int rndSize = 8;
                path.Width = path.Width - 1;
                path.Height = path.Height - 1;
                p.EndCap = p.StartCap = LineCap.Round;
                GraphicsPath gp = new GraphicsPath();
                gp.AddArc(new Rectangle(path.X, path.Y, rndSize, rndSize), 180, 90);
                gp.AddArc(new Rectangle(path.X + path.Width - rndSize, path.Y, rndSize, rndSize), 270, 90);

                gp.AddLine(new Point(path.X + path.Width, path.Y + rndSize),
                    new Point(path.X + path.Width, path.Y + path.Height));
                gp.AddLine(new Point(path.X + path.Width, path.Y + path.Height),
                    new Point(path.X, path.Y + path.Height));

                gp.CloseAllFigures();
                e.Graphics.FillPath(brush, gp);
                // For a checked tab the outline is rebuilt without its bottom edge, so only the
                // left, top and right sides are stroked and the tab stays open above the baseline
                // gap, while unchecked tabs keep the closed outline.
                if (button.Checked) {
                    gp = new GraphicsPath();
                    gp.AddLine(new Point(path.X, path.Y + path.Height), new Point(path.X, path.Y + rndSize));
                    gp.AddArc(new Rectangle(path.X, path.Y, rndSize, rndSize), 180, 90);
                    gp.AddArc(new Rectangle(path.X + path.Width - rndSize, path.Y, rndSize, rndSize), 270, 90);
                    gp.AddLine(new Point(path.X + path.Width, path.Y + rndSize),
                        new Point(path.X + path.Width, path.Y + path.Height));
                }
                e.Graphics.DrawPath(p, gp);
            }
        }
    }
}
