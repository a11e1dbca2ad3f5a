/*
 * Supplies button styling: the button type picks one of four color sets, the font is bold under
 * the ReactPrime scheme and never smaller than Standard, and padding centres the text vertically.
 * A one-pixel border goes on all sides only when the current state's color row has a visible
 * border color. Colors, font, padding and borders are all worked out again on each read from the
 * current scheme, state and size.
 */
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    public class ButtonStyle : IxdalinStyle
    {
        public enum ButtonType
        {
            Primary,
            InvertedPrimary,
            Secondary,
            Tertiary
        }

        internal ButtonType m_buttonType;
   
        public override Color[][] Colors
        {
            // The button type, as an integer, selects the set of rows; within that set each row
            // belongs to one style state, and Borders reads entry 2 of that row.
            get { return ColorScheme.ButtonColors[(int)m_buttonType]; }
        }

        private Size SizeOfFont
        {
            get
            {
                Size theSize = m_size;
                if (ColorScheme.ActiveScheme == LayoutManagement.ColorSchemeEn.ReactPrime)
                {
                    if (theSize == Size.Standard)
                    {
                        theSize = Size.StandardBold;
                    }
                    else if (theSize == Size.XL)
                    {
                        theSize = Size.XLBold;
                    }
                }

                // This compares the underlying enum values, so any size declared before Standard
                // is raised to Standard; under ReactPrime, Standard and XL have already become
                // their bold forms by this point.
                if (theSize < Size.Standard)
                {
                    theSize = Size.Standard;
                }
                return theSize;
            }
        }

        public override FontInfo FontContent
        {
            get { return IxdalinStyle.GetFontContent(SizeOfFont); }
        }

        public override Padding PaddingContent
        {
            get
            {
                // Font gets smaller as buttons get larger so we need to adjust padding vertically to make it 
                // look centered.
                int vertPadding = Height - (int)s_fontSize[SizeOfFont];
                // Integer halving drops an odd pixel: a height of 33 with a font size of 14 leaves
                // 19, which gives 9 above and 9 below.
                return new Padding(s_padding[SizeOfFont], vertPadding/2, s_padding[SizeOfFont], vertPadding/2);
            }
        }

        public override BorderInfo[] Borders
        {
            get
            {
                BorderInfo[] borders = new BorderInfo[4];
                var state = (int)GetStyleState();
                if (Colors.Length > state && Colors[state].Length > 2)
                {
                    Color borderColor = Colors[state][2];
                    // A transparent color, or one equal to the background, would not show; the
                    // four entries then stay at their defaults, just as when the state has no
                    // third color.
                    if (borderColor != Color.Transparent && borderColor != BackColor)
                    {
                        for (var ix = 0; ix < borders.Length; ix++)
                        {
                            borders[ix] = new BorderInfo(BorderStyle.FixedSingle, borderColor);
                        }
                    }
                }

                return borders;
            }
        }

        public ButtonStyle(IIxdalinControl ixdalinControl, ButtonType type = ButtonType.Secondary, IxdalinStyle.Size size = IxdalinStyle.Size.Standard)
            : base(ixdalinControl, size)
        {
            m_buttonType = type;
        }
    }
}
