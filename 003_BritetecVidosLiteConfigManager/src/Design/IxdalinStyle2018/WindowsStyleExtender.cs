/*
 * Supplies ToolStrip renderers that give WinForms tool strips a flat, square-cornered tab-bar
 * look. All three renderers share PageGroupCT as their color table and override the background,
 * border, button and text hooks to paint the Ixdalin palette. Each renderer finds the checked
 * ToolStripButtons by walking the strip's items and adding up their widths. It then draws either a
 * filled block or an underline under those buttons. PageGroupRenderer2 and BlueBarRenderer also
 * read the Highlight group tables, so buttons whose name appears in a highlight group get marked
 * while their background is painted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    using ToolStrip = System.Windows.Forms.ToolStrip;
    /// <summary>
    /// Makes the strip's border and content panel transparent. Selected, pressed and checked
    /// buttons get a solid light-gray fill, because each begin/end gradient pair returns the same
    /// color. Pressed buttons get a light-blue border and selected buttons a dark-blue one.
    /// </summary>
    internal class PageGroupCT : ProfessionalColorTable
    {

        public override System.Drawing.Color ToolStripBorder
        {
            get { return Color.Transparent; }
        }
        public override System.Drawing.Color ToolStripContentPanelGradientBegin
        {
            get { return Color.Transparent; }
        }
        public override System.Drawing.Color ToolStripContentPanelGradientEnd
        {
            get { return Color.Transparent; }
        }

        public override Color ButtonSelectedGradientBegin
        { get { return IxdalinColors2.IxdalinLightGrayW50; } }
        public override Color ButtonSelectedGradientEnd
        { get { return IxdalinColors2.IxdalinLightGrayW50; } }
        public override Color ButtonPressedGradientBegin
        { get { return IxdalinColors2.IxdalinLightGrayW50; } }
        public override Color ButtonPressedGradientEnd
        { get { return IxdalinColors2.IxdalinLightGrayW50; } }
        public override Color ButtonPressedBorder
        { get { return IxdalinColors2.IxdalinLightBlue; } }
        public override Color ButtonSelectedBorder
        { get { return IxdalinColors2.IxdalinDarkBlue; } }
        public override Color ButtonCheckedGradientBegin
        { get { return IxdalinColors2.IxdalinLightGrayW50; } }
        public override Color ButtonCheckedGradientEnd
        { get { return IxdalinColors2.IxdalinLightGrayW50; } }

        public PageGroupCT() : base()
        {
        }
    }

    /// <summary>
    /// Paints a dark-blue strip with a light-blue block behind the checked button. Button text is
    /// shown in white.
    /// </summary>
    public class PageGroupRenderer2 : ToolStripProfessionalRenderer
    {

        public PageGroupRenderer2() :
            base(new PageGroupCT())
        {
            this.RoundedEdges = false;
        }
        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            e.Graphics.Clear(Color.Pink);
        }

        protected override void OnRenderOverflowButtonBackground(ToolStripItemRenderEventArgs e)
        {
            e.Graphics.Clear(Color.Blue);
        }

        protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
        {
            e.Graphics.Clear(Color.Green);
        }

        /// <summary>
        /// Does nothing, so status labels show the strip background beneath them.
        /// </summary>
        protected override void OnRenderToolStripStatusLabelBackground(ToolStripItemRenderEventArgs e)
        {
            return;
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            Rectangle borderRectangle = GetActiveRect(e.ToolStrip);
            if (borderRectangle != Rectangle.Empty)
            {
                using (Pen border = new Pen(IxdalinColors2.IxdalinDarkBlue, 2))
                {
                }
            }

        }

        /// <summary>
        /// Measures from the strip's left padding and adds each item's width in order, stopping at
        /// the first checked button. It returns that button's span at the full strip height, or
        /// Rectangle.Empty when no button is checked. The result relies on items sitting side by
        /// side with no gaps. Example: padding 4, widths 50 and 60, second checked: offset 54,
        /// right 114, so the rectangle is (54, 0, 60, height).
        /// </summary>
        Rectangle GetActiveRect(ToolStrip ts)
        {
            Rectangle rv = Rectangle.Empty;
            int offset = ts.Padding.Left;
            int right = 0;
            foreach (ToolStripItem tool in ts.Items)
            {
                ToolStripButton tsb = tool as ToolStripButton;
                if (tsb != null && tsb.Checked)
                {
                    right = offset + tool.Width;
                    break;
                }
                offset += tool.Width;
            }

            if (right != 0)
            {
                rv = new Rectangle(offset, 0, right - offset, ts.Height);
            }
            return rv;
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            // A strip with items gets dark blue, an empty strip gets white.
            using (SolidBrush brushWhite = new SolidBrush(
                (e.ToolStrip.Items.Count > 0) ? IxdalinColors2.IxdalinDarkBlue : IxdalinColors2.IxdalinWhite))
                e.Graphics.FillRectangle(brushWhite, e.AffectedBounds);


            // This is painted after the base fill so the block sits on top. When GetActiveRect
            // returns Rectangle.Empty, nothing visible is filled.
            using (SolidBrush brushBlue = new SolidBrush(IxdalinColors2.IxdalinLightBlue))
                e.Graphics.FillRectangle(brushBlue, GetActiveRect(e.ToolStrip));
        }
        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {

        }
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {

            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // Sets ForeColor before the base call so the base text drawing uses the state color.
            // Items that are not ToolStripButtons keep their own color.
            ToolStripButton item = e.Item as ToolStripButton;
            if (item != null)
            {
                if (item.Checked)
                {
                    item.ForeColor = IxdalinColors2.IxdalinWhite;
                }
                else if (item.Selected)
                {
                    item.ForeColor = IxdalinColors2.IxdalinWhite;
                }
                else
                {
                    item.ForeColor = IxdalinColors.IxdalinWhite;
                }

            }

            e.TextRectangle = new Rectangle(e.TextRectangle.X, e.TextRectangle.Y,
                e.TextRectangle.Width, e.TextRectangle.Height);
            base.OnRenderItemText(e);
        }



        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // Only ToolStripButtons get custom backgrounds. Other item types get no background at
            // all, because the base method is not called.
            ToolStripButton item = e.Item as ToolStripButton;
            if (item == null)
            {
                return;
            }

            // The height is stretched to the whole strip so the fill covers the full bar height,
            // not just the item.
            Rectangle backgroundRectangle = e.Item.Bounds;
            backgroundRectangle.Height = e.ToolStrip.Height;

            using (SolidBrush brush =
                new SolidBrush(
                    item.Checked ? IxdalinColors2.IxdalinLightBlue : IxdalinColors2.IxdalinDarkBlue))
                e.Graphics.FillRectangle(brush, backgroundRectangle);

            ///Reset from Highlight render
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;




            ///From HIghlight system
            Color drawColor = Color.Empty;
            // Checks every highlight color entry. If the item's name is in more than one group,
            // the last matching group found wins. The line is drawn only when some group matched.
            foreach (var item_hl in Britetec.VidosLite.ConfigManager.Controls.Highlight.HighlightColor)
            {
                if (Britetec.VidosLite.ConfigManager.Controls.Highlight.HighlightedGroups[item_hl.Key].Contains(e.Item.Name))
                    drawColor = item_hl.Value;
            }
            if (drawColor != Color.Empty)
            {
                using (Pen markpen = new Pen(Color.Wheat, 2))
                {
                    // Drawn 2 px above the item's bottom edge, across its full width.
                    e.Graphics.DrawLine(markpen, 0, e.Item.Height - 2, e.Item.Width, e.Item.Height - 2);
                }
            }
        }


    }

    /// <summary>
    /// Paints a light-gray tab strip with white checked buttons. A 2 px gray line runs along the
    /// bottom, and a white segment covers that line under each checked button.
    /// </summary>
    public class PageGroupRenderer : ToolStripProfessionalRenderer
    {
        static Color bgColor = IxdalinColors2.IxdalinLightGrayW75;

        static Color activeColor = IxdalinColors2.IxdalinWhite;

        /// <summary>
        /// The alpha is 40 of 255, so the hover tint is mostly see-through and blends over the
        /// gray.
        /// </summary>
        static Color hoverColor = Color.FromArgb(40, 67, 86, 103);

        static Color mouseDownColor = IxdalinColors2.IxdalinWhite;

        public PageGroupRenderer()
            : base(new PageGroupCT())
        {

            this.RoundedEdges = false;
        }

        protected override void OnRenderToolStripStatusLabelBackground(ToolStripItemRenderEventArgs e)
        {
            return;
        }


        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // An empty strip gets no bottom line.
            if (e.ToolStrip.Items.Count == 0)
            {
                return;
            }

            using (var pen = new Pen(bgColor, 2))
            {
                var rects = GetActiveRect(e.ToolStrip);
                e.Graphics.DrawLine(pen, e.AffectedBounds.X, e.AffectedBounds.Height - 1, e.AffectedBounds.Right, e.AffectedBounds.Height - 1);
            }

            // These white segments are drawn after the gray line, so they replace it under each
            // checked button and make the active tab look joined to the content below.
            foreach (System.Drawing.Rectangle borderRectangle in GetActiveRect(e.ToolStrip))
            {
                using (Pen border = new Pen(activeColor, 2))
                {
                    var rects = GetActiveRect(e.ToolStrip);
                    e.Graphics.DrawLine(border, borderRectangle.X, e.AffectedBounds.Height - 1, borderRectangle.X + borderRectangle.Width, e.AffectedBounds.Height - 1);
                }
            }

        }

        /// <summary>
        /// Same width-summing walk as PageGroupRenderer2, but it yields a rectangle for every
        /// checked button, not just the first. It is a lazy iterator, so each foreach walks the
        /// items again with their current widths and checked states.
        /// </summary>
        IEnumerable<Rectangle> GetActiveRect(ToolStrip ts)
        {
            Rectangle rv = Rectangle.Empty;
            int left = ts.Padding.Left;
            int right = 0;
            foreach (ToolStripItem tool in ts.Items)
            {
                ToolStripButton tsb = tool as ToolStripButton;
                if (tsb != null && tsb.Checked)
                {
                    right = left + tool.Width;
                    yield return new Rectangle(left, 0, right - left, ts.Height);
                }
                left += tool.Width;
            }
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            // An empty strip keeps its own BackColor. Otherwise it is filled light gray starting 1
            // px down, which leaves the top pixel row unpainted.
            using (SolidBrush brush = new SolidBrush(
                (e.ToolStrip.Items.Count == 0) ? e.ToolStrip.BackColor : IxdalinColors2.IxdalinLightGrayW75))
            {
                e.Graphics.FillRectangle(
                    brush,
                    new Rectangle(
                        e.AffectedBounds.X,
                        e.AffectedBounds.Y + 1,
                        e.AffectedBounds.Width,
                        e.AffectedBounds.Height - 1));
            }
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {

        }


        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            // Non-button items fall back to the base professional rendering.
            if (!(e.Item is ToolStripButton button))
            {
                base.OnRenderButtonBackground(e);
                return;
            }

            // Each later check overrides the earlier ones, so the order of priority is Checked
            // over Pressed over Selected over the default. Example: a checked button under the
            // mouse stays white.
            Color col = IxdalinColors2.IxdalinLightGrayW75;
            if (button.Selected)
            {
                col = Color.FromArgb(40, 67, 86, 103);
            }

            if (button.Pressed)
            {
                col = IxdalinColors2.IxdalinLightGrayW50;
            }

            if (button.Checked)
            {
                col = IxdalinColors2.IxdalinWhite;
            }

            using (SolidBrush brush = new SolidBrush(col))
            {
                // Fills in item-local coordinates from (0, 0) over the item's whole size.
                e.Graphics.FillRectangle(brush, new Rectangle(0, 0, e.Item.Width, e.Item.Height));
            }

        }

    }

    /// <summary>
    /// A tab bar with two palettes, chosen by the constructor flag. The Background and Text arrays
    /// are indexed by State, and the active tab is marked with an inset underline drawn in
    /// Text[Active].
    /// </summary>
    public class BlueBarRenderer : ToolStripProfessionalRenderer
    {

        /// <summary>
        /// Inset from each side of a checked button's span, so the active underline is shorter than
        /// the button.
        /// </summary>
        public static int PaddingLeftRight = WinUtil.REM_1;

        /// <summary>
        /// Each palette array needs one entry per State member (four here), in enum order, because
        /// it is indexed by (int)State.
        /// </summary>
        public static Color[] BackgroundStandard =
            new[] { IxdalinColors2.IxdalinLightGrayW75, IxdalinColors2.IxdalinLightGrayW75, IxdalinColors2.IxdalinLightGrayW75, IxdalinColors2.IxdalinLightGrayW75 };

        public static Color[] BackgroundOptional =
            new[] { IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinWhite };

        /// <summary>
        /// Text colors by state: Normal black, Hover light blue B25, Selected light blue, Active
        /// dark blue. Active is also the underline color.
        /// </summary>
        public static Color[] Text =
            new[] { IxdalinColors2.IxdalinBlack, IxdalinColors2.IxdalinLightBlueB25, IxdalinColors2.IxdalinLightBlue, IxdalinColors2.IxdalinDarkBlue };

        public static Color DividerStandard =
             IxdalinColors2.IxdalinLightGrayW25;

        public static Color DividerOptional =
            IxdalinColors2.IxdalinLightGray;


        /// <summary>
        /// These are used as pen widths: the divider width and the active-underline thickness.
        /// </summary>
        static int DividerHeight = WinUtil.LU(1);
        static int ActiveHeight = WinUtil.LU(2);

        public static int MarginText = WinUtil.REM_3_125;
        public static int MarginIconText = WinUtil.REM_3_125;
        public static int MarginIconTextStack = WinUtil.REM_3_5;

        /// <summary>
        /// Set only in the constructor. It picks the optional or the standard colors for both
        /// Divider and Background.
        /// </summary>
        bool m_optionalColors;
        Color Divider
        {
            get { return m_optionalColors ? DividerOptional : DividerStandard; }
        }

        public Color[] Background
        {
            get { return m_optionalColors ? BackgroundOptional : BackgroundStandard; }
        }

        public BlueBarRenderer(bool optional)
            : base(new PageGroupCT())
        {
            m_optionalColors = optional;
            RoundedEdges = false;
        }

        protected override void OnRenderToolStripStatusLabelBackground(ToolStripItemRenderEventArgs e)
        {
            return;
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Draws a divider across the full strip width, 1 px above the bottom.
            using (Pen pen = new Pen(Divider, DividerHeight))
            {
                var rects = GetActiveRect(e.ToolStrip);
                e.Graphics.DrawLine(pen, e.AffectedBounds.X, e.AffectedBounds.Height - 1, e.AffectedBounds.Right, e.AffectedBounds.Height - 1);
            }

            // Each checked button gets an underline placed ActiveHeight above the bottom. Example:
            // button at x=54, width 60, PaddingLeftRight 8: the line runs from 62 to 54 + (60 − 8)
            // = 106.
            foreach (System.Drawing.Rectangle borderRectangle in GetActiveRect(e.ToolStrip))
            {
                using (Pen border = new Pen(Text[(int)State.Active], ActiveHeight))
                {
                    var rects = GetActiveRect(e.ToolStrip);
                    e.Graphics.DrawLine(
                        border,
                        borderRectangle.X + PaddingLeftRight,
                        e.AffectedBounds.Height - ActiveHeight,
                        borderRectangle.X + (borderRectangle.Width - PaddingLeftRight),
                        e.AffectedBounds.Height - ActiveHeight);
                }
            }


        }

        IEnumerable<Rectangle> GetActiveRect(ToolStrip ts)
        {
            Rectangle rv = Rectangle.Empty;
            int left = ts.Padding.Left;
            int right = 0;
            foreach (ToolStripItem tool in ts.Items)
            {
                ToolStripButton tsb = tool as ToolStripButton;
                if (tsb != null && tsb.Checked)
                {
                    right = left + tool.Width;
                    yield return new Rectangle(left, 0, right - left, ts.Height);
                }
                left += tool.Width;
            }
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            // The strip itself always uses the Normal entry of the active palette.
            using (var brushWhite = new SolidBrush(Background[(int)State.Normal]))
            {
                e.Graphics.FillRectangle(brushWhite, e.AffectedBounds);
            }
        }
        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {

        }
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            State state = State.Normal;

            e.TextRectangle = new Rectangle(e.TextRectangle.X, e.TextRectangle.Y, e.TextRectangle.Width, e.TextRectangle.Height);
            // Only buttons get a state color. Other items keep the TextColor the base renderer
            // supplied.
            if (TryGetState(e.Item, out state))
            {
                e.TextColor = Text[(int)state];
            }
            base.OnRenderItemText(e);
        }

        /// <summary>
        /// Returns false, with state Normal, for anything that is not a ToolStripButton. Later
        /// checks override earlier ones, so Checked (Active) beats Pressed (Selected), which beats
        /// Selected (Hover). Pressed maps to the enum's Selected member, not Hover.
        /// </summary>
        private bool TryGetState(ToolStripItem item, out State state)
        {
            state = State.Normal;
            ToolStripButton button = item as ToolStripButton;
            if (button == null)
            {
                return false;
            }

            if (button.Selected)
            {
                state = State.Hover;
            }

            if (button.Pressed)
            {
                state = State.Selected;
            }

            if (button.Checked)
            {
                state = State.Active;
            }

            return true;
        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            State state = State.Normal;
            // Non-buttons fall back to the base rendering.
            if (!TryGetState(e.Item, out state))
            {
                base.OnRenderButtonBackground(e);
                return;
            }

            ///From HIghlight system
            Color drawColor = Background[(int)state];
            // Any highlight group that contains the item's name replaces the state background
            // color. When several groups match, the last one found wins.
            foreach (var item in Britetec.VidosLite.ConfigManager.Controls.Highlight.HighlightColor)
            {
                if (Britetec.VidosLite.ConfigManager.Controls.Highlight.HighlightedGroups[item.Key].Contains(e.Item.Name))
                    drawColor = item.Value;
            }

            using (SolidBrush brush = new SolidBrush(drawColor))
                e.Graphics.FillRectangle(brush, new Rectangle(0, 0, e.Item.Width, e.Item.Height));
        }

        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
        {
            base.OnRenderItemImage(e);
        }


        /// <summary>
        /// The member order is the index into Background and Text, so reordering or adding members
        /// means the palette arrays must change to match.
        /// </summary>
        public enum State
        {
            Normal,
            Hover,
            Selected,
            Active,
        }

    }
}
