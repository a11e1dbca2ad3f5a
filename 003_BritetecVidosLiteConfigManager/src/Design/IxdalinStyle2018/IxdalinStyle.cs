/*
 * Shared styling base for custom controls, holding interaction state and every size-dependent
 * metric. The constructor hooks the control's focus, mouse, enabled and read-only events; each
 * handler updates the State flags in m_state and calls SendStyleChanged, which passes the flags to
 * handlers added through SetStyleChangedhandler. GetStyleState maps those flags through StateMap
 * to a ControlState, which selects a row of the Colors table for the fore, background and nav
 * colours. Per-Size tables supply heights, paddings and font sizes that feed the padding and
 * rectangle helpers used by the icon, label and validation-message renderers. Content, label and
 * icon fonts are cached in static fields shared by every instance, and Dispose removes the event
 * hooks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
    {
    /// <summary>
    /// Subclasses override the virtual metrics and colour properties to change one control type's
    /// look.
    /// </summary>
    public abstract class IxdalinStyle : ControlStyle, IDisposable
        {
        #region fields
        /// <summary>
        /// Scaled default width, used for icon rectangles when there is no forms control to
        /// measure.
        /// </summary>
        public static int ControlWidth = (int)(450 * Scale.ScaleFactor);
        /// <summary>
        /// Combination of State flags. Zero means no hover, focus, press, read-only or disabled
        /// state is active.
        /// </summary>
        internal State m_state;
        protected IIxdalinControl m_control;
        /// <summary>
        /// The same object as m_control, typed as a Control; the constructor cast throws
        /// InvalidCastException if the passed object is not a Control.
        /// </summary>
        protected System.Windows.Forms.Control m_formsControl;
        /// <summary>
        /// Transparent means "not forced": ForeColor and BackColor then fall back to the
        /// state-based colours. ForceColor sets these fields.
        /// </summary>
        protected Color m_fColor = Color.Transparent;
        protected Color m_bColor = Color.Transparent;
        internal Size m_size = Size.Standard;
        /// <summary>
        /// Cache of scaled content fonts keyed by Size, filled lazily by GetFontContent.
        /// </summary>
        private static Dictionary<Size, FontInfo> s_contentFont = new Dictionary<Size, FontInfo>();
        private static FontInfo s_labelfont;
        public static readonly double IconOffset = WinUtil.REM_0_75;
        public static readonly double IconSize = WinUtil.REM_1_5;
        private static System.Drawing.Font m_iconFont;

        /// <summary>
        /// Every Size member has an entry here and in s_height and s_paddingH; a Size added without
        /// entries makes those lookups throw KeyNotFoundException.
        /// </summary>
        internal static Dictionary<Size, float> s_fontSize = new Dictionary<Size, float>()
        {
            { Size.XS,   12f },
            { Size.Tiny, 12f },
            { Size.Small,14f },
            { Size.Standard,16f},
            { Size.StandardBold,17f},
            { Size.Large, 20f },
            { Size.XL,    25f },
            { Size.XLBold,25f },
        };
        protected static Dictionary<Size, int> s_height = new Dictionary<Size, int>()
        {
            { Size.XS, WinUtil.REM_1_25 },
            { Size.Tiny, WinUtil.REM_2 },
            { Size.Small, WinUtil.REM_2_5 },
            { Size.Standard,WinUtil.REM_3_0}, //3rem
            { Size.StandardBold,WinUtil.REM_3_0},
            { Size.Large, WinUtil.REM_3_75 },
            { Size.XL, WinUtil.REM_4 }, //4rem
            { Size.XLBold, WinUtil.REM_4 },
        };
        protected static Dictionary<Size, int> s_padding = new Dictionary<Size, int>()
        {
            { Size.XS,   WinUtil.REM_0_75 },
            { Size.Tiny, WinUtil.REM_0_75 },
            { Size.Small,  WinUtil.REM_0_75 },
            { Size.Standard, WinUtil.REM_1},
            { Size.StandardBold, WinUtil.REM_1},
            { Size.Large, WinUtil.REM_1_5 },
            { Size.XL, WinUtil.REM_1_75 },
            { Size.XLBold, WinUtil.REM_1_75 },
        };
        /// <summary>
        /// Left and right padding for content and label text, chosen by m_size.
        /// </summary>
        internal static Dictionary<Size, int> s_paddingH = new Dictionary<Size, int>()
        {
            { Size.XS,   WinUtil.REM_0_5 },
            { Size.Tiny, WinUtil.REM_0_5 },
            { Size.Small,  WinUtil.REM_0_625 },
            { Size.Standard, WinUtil.REM_1},
            { Size.StandardBold, WinUtil.REM_1},
            { Size.Large, WinUtil.REM_1_5 },
            { Size.XL, WinUtil.REM_1_75 },
            { Size.XLBold, WinUtil.REM_1_75 },
        };
        #endregion

        public const int TextUpperLetterHeight = 12;
        public const int LabelUpperLetterHeight = 10;
        public const int DefaultCharacterCount = 25; //!< all the controls must be 450 px wide. 450/(width of 'W' char in tahoma 16)
        protected const int FontColorIndex = 1;
        protected const int BackGroundColorIndex = 0;
        protected const int BorderColorIndex = 2;
        protected const int NavElementColorIndex = 3;
        public static int PaddingBottomWarningRect => WinUtil.REM_1;
        public const TextFormatFlags LabelFlags = TextFormatFlags.EndEllipsis | TextFormatFlags.NoClipping | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;
        public const TextFormatFlags TextFlags = TextFormatFlags.EndEllipsis | TextFormatFlags.TextBoxControl | TextFormatFlags.NoPadding;
        #region properties
        public bool IconLeft { get; set; } = false;

        /// <summary>
        /// Vertical start of the content text. Without a label it is centred: Height 48 with a 20
        /// px font gives (48 - 20) / 2 = 14. With a label, the whole 28 px of spare height is
        /// reduced by the label gap and shifted by the font's top letter offset, which pushes the
        /// text toward the bottom.
        /// </summary>
        protected int TopOffset
            {
            get
                {
                int offset = Height - FontContent.Font.Height; //total spaces between text and content
                if( HasLabel )
                    {
                    offset -= WinUtil.REM_0_5; //spaces between label and content
                    offset += FontContent.LetterOffsetTop;
                    }
                else
                    {
                    offset = (Height - FontContent.Font.Height) / 2; //spaces around when there is no label
                    }
                return offset;
                }
            }
        protected bool HasLabel
            {
            get
                {
                // False when no control is attached or its Label is null; this switches TopOffset
                // and PaddingContent between centred and label layouts.
                return m_control != null && m_control.Label != null;
                }
            }
        #region Control spacing. Based on Control height
        virtual public int SpaceAround => WinUtil.REM_0_5;
        #endregion
        #region Control size (height). Based on control size(enum)
        virtual public int Height => s_height[m_size];
        #endregion
        #region BackColor and forecolor (dependent on state)
        virtual public Color[][] Colors => ColorScheme.ControlColors;
        /// <summary>
        /// Status colour of the attached control, falling back to the normal-state border colour.
        /// This reads m_control, so it needs a control.
        /// </summary>
        virtual public Color BorderColor => ColorScheme.GetControlStatusColor(
            m_control.Status,
            ColorScheme.GetControlColor(ControlState.Normal, ControlColors.Border));
        public static Color ColorByState(ControlStatus state)
            {
            return ColorByState(state, ColorScheme.GetControlColor(ControlState.Normal, ControlColors.Border));
            }

        public static Color ColorByState(ControlStatus state, Color defaultColor)
        {
            return ColorScheme.GetControlStatusColor(state, defaultColor);
        }

        virtual public BorderInfo[] Borders => null;
        /// <summary>
        /// A forced colour wins unless it is Transparent; otherwise the colour follows the current
        /// interaction state.
        /// </summary>
        virtual public Color ForeColor => m_fColor != Color.Transparent ? m_fColor : GetForeColor(GetStyleState());
        virtual public Color BackColor => m_bColor != Color.Transparent ? m_bColor : GetBacgroundColor(GetStyleState());
        #endregion

        #region Padding
        /// <summary>
        /// The bottom padding is smaller when a label occupies the top of the control.
        /// </summary>
        virtual public Padding PaddingContent => new Padding(s_paddingH[m_size], TopOffset, s_paddingH[m_size], HasLabel ? WinUtil.REM_0_75 : WinUtil.REM_1_125);
        /// <summary>
        /// Subtracting the font's top letter offset puts the visible glyph tops, not the font cell,
        /// at the fixed top spacing.
        /// </summary>
        virtual public Padding PaddingLabel => new Padding(s_paddingH[m_size], (WinUtil.REM_0_375 - FontLabel.LetterOffsetTop), s_paddingH[m_size], WinUtil.REM(0.5));
        #endregion
        public Font IconFont => iconFont;

        /// <summary>
        /// Since this is a static font that will never change during the session, to save GDI memory we are sharing among the controls instead of
        /// providing it locally for each controls that uses it.
        /// </summary>
        public static Font iconFont
        {
            get
            {
                if (m_iconFont == null)
                    m_iconFont = new System.Drawing.Font(IxdalinFonts.Icons, WinUtil.ICON_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);

                return m_iconFont;
            }
        }

        virtual public FontInfo FontContent => GetFontContent(m_size);
        /// <summary>
        /// After the first read the same FontInfo is returned to every caller, whereas FontContent
        /// builds a new Font on each read.
        /// </summary>
        virtual public FontInfo FontLabel => s_labelfont ??= GetFontLabel();
        #endregion

        #region Event methods
        /// <summary>
        /// Subscribes nine handlers to the control, so the control's events keep this style
        /// reachable until Dispose removes them.
        /// </summary>
        public IxdalinStyle(IIxdalinControl ixdalinControl, Size controlSize = Size.Standard)
            {
            m_size = controlSize;
            m_control = ixdalinControl;
            m_formsControl = (Control)ixdalinControl;
            m_control.GotFocus += GotFocus;
            m_control.LostFocus += LostFocus;
            m_control.MouseDown += MouseDown;
            m_control.MouseUp += MouseUp;
            m_control.MouseMove += MouseMove;
            m_control.MouseLeave += MouseLeave;
            m_control.MouseEnter += MouseEnter;
            m_control.EnabledChanged += EnabledChanged;
            m_control.ReadOnlyChanged += ReadOnlyChanged;
            }

        /// <summary>
        /// Removes exactly the handlers added by the constructor; handlers added to stateChanged
        /// stay attached.
        /// </summary>
        public void Dispose()
            {
            m_control.GotFocus -= GotFocus;
            m_control.LostFocus -= LostFocus;
            m_control.MouseDown -= MouseDown;
            m_control.MouseUp -= MouseUp;
            m_control.MouseMove -= MouseMove;
            m_control.MouseLeave -= MouseLeave;
            m_control.MouseEnter -= MouseEnter;
            m_control.EnabledChanged -= EnabledChanged;
            m_control.ReadOnlyChanged -= ReadOnlyChanged;
            }

        public static Font GetIconFont()
        {
            if (m_iconFont == null)
                m_iconFont = new System.Drawing.Font(IxdalinFonts.Icons, WinUtil.ICON_SIZE, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);

            return m_iconFont;
        }

        public static FontInfo GetFontInfo (System.Drawing.FontStyle style, Size size)
            {
            return GetFontInfo(style, s_fontSize[size]);
            }
        /// <summary>
        /// The scaled font reports its pixel letter height and top offset through the out
        /// parameters, and these are stored in the FontInfo alongside it.
        /// </summary>
        public static FontInfo GetFontInfo(System.Drawing.FontStyle style, float size)
            {
            int height, offset;
            return new FontInfo(IxdalinFontsScaled.GetFont(ColorScheme.DefaultFont, style, size, out height, out offset), height, offset);
            }
        /// <summary>
        /// Builds the scaled font once per Size and then returns a fresh Font copied from the
        /// cached one, so each caller owns and may dispose its copy without affecting the cache.
        /// StandardBold and XLBold get bold; Size.Large gives regular at 20.
        /// </summary>
        public static FontInfo GetFontContent(Size size)
            {
            FontInfo fontScaled;
            bool needBold = size == Size.StandardBold || size == Size.XLBold;
            if( !s_contentFont.TryGetValue(size, out fontScaled) )
                {
                int height, offset; //vertcial size in pixels, and offset to position center vertically to match text in 100%
                s_contentFont[size] = fontScaled = new FontInfo(IxdalinFontsScaled.GetFont(ColorScheme.DefaultFont, needBold ? FontStyle.Bold : FontStyle.Regular, s_fontSize[size], out height, out offset), height, offset);
                }

            //clone from scaled (when IxdalinFonts changes fonts, it gererated new scaled fonts)
            FontInfo fontInfo = new FontInfo(
                new System.Drawing.Font(fontScaled.Font, needBold ? FontStyle.Bold : FontStyle.Regular),
                fontScaled.LetterHeight,
                fontScaled.LetterOffsetTop);
            return fontInfo;
            }
        /// <summary>
        /// Same caching as GetFontContent but fixed to the Small size (14) in regular style. Each
        /// call returns a new Font copied from s_labelfont.
        /// </summary>
        public static FontInfo GetFontLabel()
            {
            FontInfo fontInfo;
            if( s_labelfont == null )
                {
                int height, offset; //vertcial size in pixels, and offset to position center vertically to match text in 100%
                s_labelfont = new FontInfo(IxdalinFontsScaled.GetFont(ColorScheme.DefaultFont, FontStyle.Regular, s_fontSize[Size.Small], out height, out offset), height, offset);
                }

            //clone from scaled (when IxdalinFonts changes fonts, it gererated new scaled fonts)
            fontInfo = new FontInfo(
                new System.Drawing.Font(s_labelfont.Font, FontStyle.Regular),
                s_labelfont.LetterHeight,
                s_labelfont.LetterOffsetTop);
            return fontInfo;
            }
        /// <summary>
        /// Scales by 25 characters: a font whose Size is 18 gives 450. The result is in the font's
        /// own unit.
        /// </summary>
        public static int GetControlWidth(Control control)
            {
            return (int)(control.Font.Size * DefaultCharacterCount);
            }
        /// <summary>
        /// OrderBy with a bool key is stable and moves only the Hover entry to the end, so any
        /// other active flag beats hover. For example, Hover|Focused gives Active, Hover alone
        /// gives Hover, and no flags give Normal.
        /// </summary>
        internal ControlState GetStyleState()
            {
            ControlState state = ControlState.Normal;
            foreach( KeyValuePair<State, ControlState> sm in StateMap.OrderBy(kv => kv.Key == State.Hover) )
                {
                if( m_state.HasFlag(sm.Key) )
                    {
                    state = sm.Value;
                    break;
                    }
                }
            return state;
            }
        /// <summary>
        /// Darkens near-gray colours by 50 per channel when the control is disabled. (128,128,128)
        /// has every channel within 5 of the average and a minimum above 50, so it becomes
        /// (78,78,78). A colour such as (200,100,100) is not gray and passes through unchanged. The
        /// minimum-above-50 test keeps the channels from going negative.
        /// </summary>
        public Color LabelColor(ControlStatus status, bool enabled, Color defaultColor)
            {
            defaultColor = WarningColor(status, defaultColor);
            int[] rgb = new int[] { defaultColor.R, defaultColor.G, defaultColor.B };
            int avg = rgb.Sum() / 3;
            if( !enabled && rgb.All(c => Math.Abs(c - avg) <= 5) && rgb.Min() > 50 )
                {
                defaultColor = Color.FromArgb(defaultColor.A, defaultColor.R - 50, defaultColor.G - 50, defaultColor.B - 50);
                }
            return defaultColor;
            }

        public Color WarningColor(ControlStatus status, Color defaultColor)
            {
            return defaultColor;
            }
        /// <summary>
        /// Each icon count reserves slots of IconOffset * 2 + IconSize, replacing the padding on
        /// that side rather than adding to it. If slots were 48 px, one left icon and no right icon
        /// on a 450 px control would give a rectangle from x 48 with width 450 - (48 + right
        /// padding).
        /// </summary>
        public Rectangle GetTextRect(int width, int iconLeft, int iconRight)
            {
            int left = PaddingContent.Left;
            int right = PaddingContent.Right;
            if( iconLeft != 0 ) //left icon left indent the content shape
                {
                left = iconLeft * (int)(IconOffset * 2 + IconSize);
                }
            if( iconRight != 0 ) //right icon left indent the content shape
                {
                right = iconRight * (int)(IconOffset * 2 + IconSize);
                }
            return new Rectangle(left, PaddingContent.Top, width - (left + right), Height - PaddingContent.Top);
            }

        /// <summary>
        /// Measures the real control when there is one, otherwise the shared default width.
        /// </summary>
        internal Rectangle GetIconRightRect(uint index = 0)
        {
            return GetIconRightRect(m_formsControl != null ? m_formsControl.Width : ControlWidth, Height, index);
        }

        internal static Rectangle GetIconRightRect(int w, int h, uint index = 0)
        {
            Rectangle target = new Rectangle(0, 0, w, h);
            return GetIconRightRect(target, index);
        }

        /// <summary>
        /// Index 0 is the rightmost slot, and slots step IconSize + IconOffset leftward. With width
        /// 450, IconSize 24 and IconOffset 12, index 0 gives x 414 and index 1 gives x 378; y is
        /// IconOffset from the top.
        /// </summary>
        internal static Rectangle GetIconRightRect(Rectangle target, uint index = 0)
        {
            index += 1;

            double _x = target.Width - (index * (IconSize + IconOffset));
            double _y = IconOffset;
            double _size = IconSize;

            return new Rectangle(target.X + (int)_x, target.Y + (int)_y, (int)_size, (int)_size);
        }
        internal Rectangle GetIconLefttRect()
        {
            return GetIconLefttRect(m_formsControl != null ? m_formsControl.Width : ControlWidth, Height);
            }
        /// <summary>
        /// The left icon is IconOffset in from the top-left corner, whatever the width and height.
        /// </summary>
        internal static Rectangle GetIconLefttRect(int width, int height)
            {
            Rectangle target = new Rectangle(0, 0, width, height);
            return new Rectangle(
                (int)(target.X + IconOffset),
                (int)(target.Y + IconOffset),
                (int)(IconSize),
                (int)(IconSize));
            }
        /// <summary>
        /// Centres the measured glyph in the target rectangle, flooring x and ceiling y, then
        /// shifts both by the descent's share of the line spacing scaled to the font size. The
        /// family metrics are in design units, so the ratio turns them into font-size units.
        /// </summary>
        internal static Point IconPos(Rectangle target, Graphics g, string icon, Font iconFont)
            {
            double _x = target.X;
            double _y = target.Y;
            var size = g.MeasureString(icon, iconFont);
            int lineSpacing = iconFont.FontFamily.GetLineSpacing(System.Drawing.FontStyle.Regular);
            int ascent = iconFont.FontFamily.GetCellAscent(System.Drawing.FontStyle.Regular);
            int descent = iconFont.FontFamily.GetCellDescent(System.Drawing.FontStyle.Regular);

            //centered on the rect
            _x += (Math.Floor((target.Width - size.Width) / 2));
            _y += (Math.Ceiling((target.Height - size.Height) / 2));

            _x += (descent) / (float)lineSpacing * iconFont.Size;
            _y += (descent) / (float)lineSpacing * iconFont.Size;

            return new System.Drawing.Point((int)_x, (int)_y);
            }
        internal Point GetIconPos(Rectangle target, Graphics g, string icon, Font iconFont)
            {
            return IconPos(target, g, icon, iconFont);
            }
        /// <summary>
        /// rightIndex only matters for right icons; it picks the slot counted from the right edge.
        /// </summary>
        public void RenderIcon(string icon, Graphics g, Color foreColor, Icon iconType, uint rightIndex = 0)
            {
            Rectangle rect = iconType == Icon.Left ? GetIconLefttRect() : GetIconRightRect(rightIndex);
            using( System.Drawing.SolidBrush sbrush = new System.Drawing.SolidBrush(foreColor) )
                {
                g.DrawString(icon, IconFont, sbrush, GetIconPos(rect, g, icon, IconFont));
                }
            }

        /// <summary>
        /// Static variant for callers without a style instance: it uses the given size and the
        /// shared icon font.
        /// </summary>
        public static void RenderDefaultIcon(int w, int h, string icon, Graphics g, Color foreColor, Icon iconType, uint rightIndex = 0)
        {
            Rectangle rect = iconType == Icon.Left ? GetIconLefttRect(w, h) : GetIconRightRect(w, h, rightIndex);
            using (System.Drawing.SolidBrush sbrush = new System.Drawing.SolidBrush(foreColor))
            {
                g.DrawString(icon, iconFont, sbrush, IconPos(rect, g, icon, iconFont));
            }
        }

        /// <summary>
        /// The label is a single line at the top, as wide as the clip bounds minus left padding on
        /// both sides and one letter-height tall; it is cut with an ellipsis. An Empty fore colour
        /// falls back to dark gray, and an empty label draws nothing.
        /// </summary>
        public void RenderLabel(string label, Graphics g, Color foreColor, Color backColor)
            {
            //Label content
            if( string.IsNullOrEmpty(label) )
                return;
            int width = (int)g.ClipBounds.Width - PaddingLabel.Left * 2;
            if( foreColor == Color.Empty )
                foreColor = IxdalinColors2.IxdalinDarkGray;
            TextRenderer.DrawText(
                    g,
                    label,
                    FontLabel.Font,
                    new Rectangle(PaddingLabel.Left, PaddingLabel.Top, width, FontLabel.LetterHeight),
                    foreColor,
                    backColor,
                    LabelFlags);
            }

        /// <summary>
        /// Same layout as the instance overload, but it takes the font and paddings from the caller
        /// and can use unequal left and right padding.
        /// </summary>
        public static void RenderLabel(string label, Graphics g, Color foreColor, Color backColor, FontInfo fontLabel, int paddingLeft, int paddingRight, int paddingTop)
        {
            //Label content
            if (string.IsNullOrEmpty(label))
                return;
            int width = (int)g.ClipBounds.Width - (paddingLeft + paddingRight);
            if (foreColor == Color.Empty)
                foreColor = IxdalinColors2.IxdalinDarkGray;
            TextRenderer.DrawText(
                    g,
                    label,
                    fontLabel.Font,
                    new Rectangle(paddingLeft, paddingTop, width, fontLabel.LetterHeight),
                    foreColor,
                    backColor,
                    LabelFlags);
        }


        public void RenderValidationMessage(string message, Graphics g, Color foreColor, Color backColor)
            {
            this.RenderValidationMessage(message, this.Height, g, foreColor, backColor);
            }

        /// <summary>
        /// The message is drawn just below the given height, so it lands outside the control body
        /// and the graphics must extend there. Its width follows the clip bounds but shrinks to the
        /// control's width when the control is narrower.
        /// </summary>
        public void RenderValidationMessage(string message, int height, Graphics g, Color foreColor, Color backColor)
            {
            if( string.IsNullOrEmpty(message) )
                return;
            int width = (int)g.ClipBounds.Width - PaddingLabel.Left * 2;

            if (m_formsControl != null)
            {
                if (m_formsControl.Width < g.ClipBounds.Width)
                    width = m_formsControl.Width - PaddingLabel.Left * 2;
            }

            int top = height + (WinUtil.REM(0.15) - FontLabel.LetterOffsetTop); //Relative position
            TextRenderer.DrawText(
                    g,
                    message,
                    FontLabel.Font,
                    new Rectangle(PaddingLabel.Left, top, width, FontLabel.LetterHeight),
                    foreColor,
                    backColor,
                    LabelFlags);
            }

        /// <summary>
        /// Static variant without the control-width limit; it uses the caller's font and padding.
        /// </summary>
        public static void RenderValidationMessage(string message, int height, Graphics g, Color foreColor, Color backColor, FontInfo fontLabel, int paddingLeft)
        {
            if (string.IsNullOrEmpty(message))
                return;
            int width = (int)g.ClipBounds.Width - paddingLeft * 2; 
            int top = height + (WinUtil.REM(0.15) - fontLabel.LetterOffsetTop); //Relative position
            TextRenderer.DrawText(
                    g,
                    message,
                    fontLabel.Font,
                    new Rectangle(paddingLeft, top, width, fontLabel.LetterHeight),
                    foreColor,
                    backColor,
                    LabelFlags);
        }


        #region Color getters
        /// <summary>
        /// Uses the state as the row index and the Font column; it falls back to black when the
        /// table has no such row or column.
        /// </summary>
        public Color GetForeColor(ControlState stateEnum)
            {
            int state = (int)stateEnum;
            Color foreColor = Color.Transparent;
            if( Colors.Length > state && Colors[state].Length > (int)ControlColors.Font )
                {
                foreColor = Colors[state][(int)ControlColors.Font];
                }
            else
                foreColor = IxdalinColors2.IxdalinBlack;
            return foreColor;
            }
        /// <summary>
        /// A Transparent entry is replaced by the scheme background, but a missing row or column
        /// returns Transparent itself.
        /// </summary>
        public Color GetBacgroundColor(ControlState stateEnum)
            {
            int state = (int)stateEnum;
            Color foreColor = Color.Transparent;
            if( Colors.Length > state && Colors[state].Length > (int)ControlColors.BackgroundColor )
                {
                foreColor = Colors[state][(int)ControlColors.BackgroundColor];
                if( foreColor == Color.Transparent )
                    foreColor = ColorScheme.BackGroundColor;
                }
            return foreColor;
            }
        /// <summary>
        /// Starts from the fore colour so a table without a nav column still gives a usable colour.
        /// </summary>
        public Color GetNavElementColor(ControlState stateEnum)
            {
            int state = (int)stateEnum;
            Color foreColor = GetForeColor(stateEnum);
            if( Colors.Length > state && Colors[state].Length > (int)ControlColors.NavElement )
                {
                foreColor = Colors[state][(int)ControlColors.NavElement];
                }
            return foreColor;
            }
        #endregion

        /// <summary>
        /// Passing Transparent for either colour restores the state-based colour for that one.
        /// Listeners are notified either way.
        /// </summary>
        internal void ForceColor(System.Drawing.Color foreground, System.Drawing.Color background)
            {
            m_fColor = foreground;
            m_bColor = background;
            SendStyleChanged();
            }
        #region Event handlers
        private void ReadOnlyChanged(object sender, EventArgs e)
            {
            if( m_control.ReadOnly )
                {
                m_state |= State.ReadOnly;
                }
            else
                {
                m_state &= ~State.ReadOnly;
                }
            SendStyleChanged();
            }
        /// <summary>
        /// Disabling also clears Hover and Focused so the control does not show a stale highlight
        /// when it is enabled again; enabling clears only Disabled.
        /// </summary>
        private void EnabledChanged(object sender, EventArgs e)
            {
            if( !m_control.Enabled )
                {
                m_state = (m_state | State.Disabled) & ~(State.Hover | State.Focused);
                }
            else
                {
                m_state &= ~State.Disabled;
                }
            SendStyleChanged();
            }

        /// <summary>
        /// Notifies only on the transition into hover, so repeated events do not repaint listeners.
        /// </summary>
        private void MouseEnter(object sender, EventArgs e)
            {
            if( (m_state & State.Hover) == 0 )
                {
                m_state |= State.Hover;
                SendStyleChanged();
                }
            }
        internal void MouseLeave(object sender, EventArgs e)
            {
            if( (m_state & State.Hover) != 0 )
                {
                m_state &= ~State.Hover;
                SendStyleChanged();
                }
            }

        /// <summary>
        /// Sets hover again after a press or enable change, and only notifies when the flag was
        /// off, so each pixel of movement does not raise an event.
        /// </summary>
        private void MouseMove(object sender, MouseEventArgs e)
            {
            if( (m_state & State.Hover) == 0 )
                {
                m_state |= State.Hover;
                SendStyleChanged();
                }
            }

        /// <summary>
        /// Clears the press and always notifies, even if no press was recorded.
        /// </summary>
        private void MouseUp(object sender, MouseEventArgs e)
            {
            m_state &= ~State.MouseDown;
            SendStyleChanged();
            }

        private void MouseDown(object sender, MouseEventArgs e)
            {
            m_state |= State.MouseDown;
            SendStyleChanged();
            }
        #region GotFocus LostFocus
        internal void LostFocus(object sender, EventArgs e)
            {
            m_state &= ~State.Focused;
            SendStyleChanged();
            }

        internal void GotFocus(object sender, EventArgs e)
            {
            m_state |= State.Focused;
            SendStyleChanged();
            }
        #endregion
        #endregion
        internal event Action<State> stateChanged;
        /// <summary>
        /// A null handler is ignored. A new handler is invoked at once with the current flags, but
        /// so is every handler already registered.
        /// </summary>
        public void SetStyleChangedhandler(Action<State> handler)
            {
            if( handler != null )
                {
                stateChanged += handler;
                SendStyleChanged();
                }
            }
        /// <summary>
        /// Listeners receive the raw State flags, not the mapped ControlState.
        /// </summary>
        protected void SendStyleChanged()
            {
            stateChanged?.Invoke(m_state);
            }
        #endregion
        #region theme structures and enums
        /// <summary>
        /// Focused, MouseDown and Selected all map to Active, so any of them selects the Active
        /// colour row.
        /// </summary>
        protected static Dictionary<State, ControlState> StateMap = new Dictionary<State, ControlState>()
            {
                { State.Hover, ControlState.Hover},
                { State.Focused, ControlState.Active},
                { State.MouseDown, ControlState.Active},
                { State.ReadOnly, ControlState.ReadOnly},
                { State.Disabled, ControlState.Disabled},
                { State.Selected, ControlState.Active},
            };
        public struct BorderInfo
        {
            public int Size;
            public Color Color;
            public BorderStyle Style;
            public int Radius;
            public BorderInfo(BorderStyle style, Color color, int size = 1, int radius = 0)
                {
                Size = size;
                Style = style;
                Color = color;
                Radius = radius;
                }
        }
        /// <summary>
        /// Column indices into each Colors row; Cursor and NavElement share column 3.
        /// </summary>
        public enum ControlColors
            {
            BackgroundColor = 0,
            Font = 1,
            Border = 2,
            Cursor = 3,
            NavElement = 3,
            }

        #region Enums
        /// <summary>
        /// Control state defoult styles
        /// </summary>
        public enum ControlState
            {
            Normal = 0,
            Hover,
            Active,
            Disabled,
            ReadOnly,
            }
        /// <summary>
        /// Flags that determine the state of a control;
        /// </summary>
        [Flags]
        public enum ControlStateFlags
            {
            Normal = 0x0002,
            Hover = 0x0004,
            Active = 0x0008,
            Disabled = 0x0010,
            ReadOnly = 0x0020,
            }
        public enum Icon
            {
            Left = 0,
            Right,
            }
        /// <summary>
        /// Size variations for widgets
        /// </summary>
        public enum Size
            {
            XS = 0,
            Tiny,
            Small,
            Standard,
            Large,
            StandardBold,
            XL,
            XLBold,
            }
        #endregion
        [Flags]
        public enum State
            {
            ReadOnly = 0x0002,
            Disabled = 0x0004,
            Hover = 0x0008,
            MouseDown = 0x0010,
            Focused = 0x0020,
            Selected = 0x0040
            }
        [Flags]
        public enum TrackBarItem
            {
            ReadOnly = 0x0002,
            Disabled = 0x0004,
            Hover = 0x0008,
            MouseDown = 0x0010,
            Default = 0x0020,
            InactiveLineDisabled = 0x0040,
            InactiveLineEnabled = 0x0080,
            }

        #endregion
        }
    }
