// Stand-in for DevComponents.DotNetBar ElementStyle and its enums: the colours, font, padding and borders a tree element is drawn with.
using System.Drawing;

namespace DevComponents.DotNetBar
{
    public enum eStyleBorderType { None, Solid, Dash, Dot, DashDot, DashDotDot, Double }

    public enum eCornerType { Inherit, Square, Rounded, Diagonal }

    public enum eColorSchemePart { None, ItemHotBackground, ItemHotBackground2 }

    public enum eColorSchemeStyle { Office2003, VS2005, Office2007 }

    public enum eStyleTextTrimming { None, Character, EllipsisCharacter, EllipsisPath, EllipsisWord, Word }

    public enum eStyle { Office2007Blue, Office2010Silver, Metro }

    public enum eScrollBarAppearance { Default, ApplicationScroll }

    public enum eTooltipColor { Default, Blue, Yellow, Gray }

    public enum eProgressBarItemColor { Normal, Paused, Error }

    public enum eDotNetBarStyle { Office2003, Office2007, Metro, StyleManagerControlled }

    /// <summary>
    /// The library-wide visual style; the stand-in only keeps the value.
    /// </summary>
    public static class StyleManager
    {
        public static eStyle Style { get; set; }
    }

    /// <summary>
    /// How an element is drawn. Unset colours are Color.Empty and an unset font is null, so the
    /// tree falls back to its own.
    /// </summary>
    public class ElementStyle
    {
        public string Name { get; set; } = "";
        public string Class { get; set; } = "";
        public Color BackColor { get; set; } = Color.Empty;
        public Color BackColor2 { get; set; } = Color.Empty;
        public int BackColorGradientAngle { get; set; }
        public eColorSchemePart BackColor2SchemePart { get; set; }
        public Color TextColor { get; set; } = Color.Empty;
        public Font Font { get; set; }
        public eCornerType CornerType { get; set; }
        public bool WordWrap { get; set; }
        public eStyleTextTrimming TextTrimming { get; set; } = eStyleTextTrimming.EllipsisCharacter;
        public int PaddingLeft { get; set; }
        public int PaddingRight { get; set; }
        public int PaddingTop { get; set; }
        public int PaddingBottom { get; set; }
        public int MarginLeft { get; set; }
        public int MarginRight { get; set; }
        public int MarginTop { get; set; }
        public int MarginBottom { get; set; }
        public Color BorderColor { get; set; } = Color.Empty;
        public Color BorderColor2 { get; set; } = Color.Empty;
        public int BorderWidth { get; set; } = 1;
        public int BorderTopWidth { get; set; } = 1;
        public int BorderBottomWidth { get; set; } = 1;
        public eStyleBorderType BorderLeft { get; set; }
        public eStyleBorderType BorderRight { get; set; }
        public eStyleBorderType BorderTop { get; set; }
        public eStyleBorderType BorderBottom { get; set; }

        /// <summary>
        /// Sets all four sides at once.
        /// </summary>
        public eStyleBorderType Border
        {
            get { return BorderLeft; }
            set { BorderLeft = BorderRight = BorderTop = BorderBottom = value; }
        }

        public ElementStyle Copy()
        {
            return (ElementStyle)MemberwiseClone();
        }

        /// <summary>
        /// Fills the rectangle with BackColor, or a gradient to BackColor2, and draws the borders
        /// whose type is not None.
        /// </summary>
        internal void PaintBackground(Graphics g, Rectangle r)
        {
            if (r.Width <= 0 || r.Height <= 0)
            {
                return;
            }
            if (!BackColor.IsEmpty && BackColor.A > 0)
            {
                if (!BackColor2.IsEmpty && BackColor2 != BackColor)
                {
                    using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(r, BackColor, BackColor2, BackColorGradientAngle))
                    {
                        g.FillRectangle(brush, r);
                    }
                }
                else
                {
                    using (var brush = new SolidBrush(BackColor))
                    {
                        g.FillRectangle(brush, r);
                    }
                }
            }
            if (BorderColor.IsEmpty)
            {
                return;
            }
            using (var pen = new Pen(BorderColor, System.Math.Max(1, BorderWidth)))
            {
                if (BorderLeft != eStyleBorderType.None) g.DrawLine(pen, r.Left, r.Top, r.Left, r.Bottom - 1);
                if (BorderRight != eStyleBorderType.None) g.DrawLine(pen, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
                if (BorderTop != eStyleBorderType.None && BorderTopWidth > 0) g.DrawLine(pen, r.Left, r.Top, r.Right - 1, r.Top);
                if (BorderBottom != eStyleBorderType.None && BorderBottomWidth > 0) g.DrawLine(pen, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
            }
        }
    }
}

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// Named styles of a control; elements refer to them by Name.
    /// </summary>
    public class ElementStyleCollection : System.Collections.Generic.IEnumerable<ElementStyle>
    {
        private readonly System.Collections.Generic.List<ElementStyle> m_list = new System.Collections.Generic.List<ElementStyle>();

        public void Add(ElementStyle style) => m_list.Add(style);

        public System.Collections.Generic.IEnumerator<ElementStyle> GetEnumerator() => m_list.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => m_list.GetEnumerator();
    }
}
