using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Text box of the 2018 style: a caption (Label) and a watermark shown while empty, icon buttons
    /// on the right that raise ButtonClicked, an icon on the left, and a status (warning, error)
    /// that colours the bottom border.
    /// </summary>
    public class TextBox : System.Windows.Forms.TextBox, IIxdalinControl, IControl, IStatus, ITextBox
    {
        private const int WM_PAINT = 0x000F;
        /// <summary>
        /// Icon font glyph of the button that shows a password while it is pressed.
        /// </summary>
        private const string PreviewIcon = "\uE1A5";

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, [MarshalAs(UnmanagedType.LPWStr)] string lParam);

        [Flags]
        public enum TextStyle
        {
            None = 0,
            BottomBorder = 1 << 0,
            WarningRect = 1 << 1,
        }

        /// <summary>
        /// An icon button inside the box, drawn with the icon font.
        /// </summary>
        public class ButtonInfo
        {
            public string Icon { get; set; }
            public string ToolTip { get; set; }

            public ButtonInfo(string icon, string toolTip = null)
            {
                Icon = icon;
                ToolTip = toolTip;
            }
        }

        /// <summary>
        /// The icon buttons from the right edge leftwards.
        /// </summary>
        protected internal ButtonInfo[] m_buttonStates = new ButtonInfo[0];

        private readonly TextBoxStyle m_style;
        private readonly TextStyle m_textStyle;
        private bool m_readOnlyStyle;
        private string m_label;
        private string m_watermark;
        private string m_leftIcon;
        private Color m_leftIconColor;
        private Color m_forcedBackColor = Color.Empty;
        private bool m_borderVisible = true;
        private ControlStatus m_status;
        private string m_statusMessage;
        private char m_hiddenPasswordChar;

        public event Action<ButtonInfo> ButtonClicked;
        public event EventHandler EnterPressed;
        public event EventHandler EscPressed;
        public event EventHandler ReadOnlyChanged;
        /// <summary>
        /// The password is shown while the preview button is held, and hidden again after it.
        /// </summary>
        public event Action showPassStart;
        public event Action showPassEnd;

        public TextBox()
            : this(null, IxdalinStyle.Size.Standard, TextStyle.BottomBorder)
        {
        }

        public TextBox(TextStyle style)
            : this(null, IxdalinStyle.Size.Standard, style)
        {
        }

        public TextBox(Attributes a, IxdalinStyle.Size size, TextStyle style)
        {
            m_textStyle = style;
            m_style = new TextBoxStyle(this, size);
            BorderStyle = BorderStyle.None;
            Font = m_style.FontContent.Font;
            BackColor = ColorScheme.ControlBackgroundColor;
            m_style.SetStyleChangedhandler(OnStyleChanged);
        }

        public IxdalinStyle Style
        {
            get { return m_style; }
        }

        public TextStyle Styles
        {
            get { return m_textStyle; }
        }

        public string Label
        {
            get { return m_label; }
            set
            {
                m_label = value;
                Invalidate();
            }
        }

        public new bool ReadOnly
        {
            get { return base.ReadOnly; }
            set
            {
                if (base.ReadOnly != value)
                {
                    base.ReadOnly = value;
                    ReadOnlyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Grey text shown while the box is empty.
        /// </summary>
        public string Watermark
        {
            get { return m_watermark; }
            set
            {
                m_watermark = value;
                Invalidate();
            }
        }

        /// <summary>
        /// A background that stays whatever the state; Color.Empty lets the state decide again.
        /// </summary>
        public Color ForcedBackColor
        {
            get { return m_forcedBackColor; }
            set
            {
                m_forcedBackColor = value;
                if (value != Color.Empty)
                    BackColor = value;
            }
        }

        public bool BorderVisible
        {
            get { return m_borderVisible; }
            set
            {
                m_borderVisible = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Set when the user has typed into the box; the owner clears it when it resets the value.
        /// </summary>
        public bool UserInput { get; set; }

        public int MinLength { get; set; }

        /// <summary>
        /// With a password character set, a preview button shows the password while it is held.
        /// </summary>
        public bool PassPreviewEnabled { get; set; } = true;

        private bool HasPreviewButton
        {
            get { return PassPreviewEnabled && (PasswordChar != '\0' || m_hiddenPasswordChar != '\0'); }
        }

        /// <summary>
        /// When set, leaving the box removes leading and trailing white space.
        /// </summary>
        public bool Trim { get; set; }

        public bool IsPassPreviewActive => m_hiddenPasswordChar != '\0';

        public ControlStatus Status
        {
            get { return m_status; }
            set
            {
                m_status = value;
                Invalidate();
            }
        }

        public string StatusMessage
        {
            get { return m_statusMessage; }
            set
            {
                m_statusMessage = value;
                Invalidate();
            }
        }

        public bool HasStatusArea
        {
            get { return (m_textStyle & TextStyle.WarningRect) != 0; }
        }

        public void SetDisplayStatus(ControlStatus state)
        {
            SetDisplayStatus(state, null);
        }

        public virtual void SetDisplayStatus(ControlStatus state, string message)
        {
            m_status = state;
            m_statusMessage = message;
            Invalidate();
        }

        public int GetControlWidth()
        {
            return IxdalinStyle.GetControlWidth(this);
        }

        /// <summary>
        /// Adds an icon button; a button with the same icon is not added twice.
        /// </summary>
        public void AddButton(ButtonInfo info)
        {
            if (info == null || m_buttonStates.Any(b => b.Icon == info.Icon))
                return;
            m_buttonStates = m_buttonStates.Concat(new[] { info }).ToArray();
            Invalidate();
        }

        public void RemoveButton(string icon)
        {
            if (m_buttonStates.All(b => b.Icon != icon))
                return;
            m_buttonStates = m_buttonStates.Where(b => b.Icon != icon).ToArray();
            Invalidate();
        }

        /// <summary>
        /// An icon drawn at the left end of the box; null removes it.
        /// </summary>
        public void SetLeftIcon(string icon, Color color)
        {
            m_leftIcon = icon;
            m_leftIconColor = color;
            m_style.IconLeft = icon != null;
            Invalidate();
        }

        /// <summary>
        /// Called when the icon button of that index is pressed.
        /// </summary>
        protected virtual void OnButtonDown(uint index)
        {
            if (index < m_buttonStates.Length)
                ButtonClicked?.Invoke(m_buttonStates[index]);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left || !Enabled)
                return;
            for (uint ix = 0; ix < m_buttonStates.Length; ix++)
            {
                if (IxdalinStyle.GetIconRightRect(Width, Height, ix).Contains(e.Location))
                {
                    OnButtonDown(ix);
                    return;
                }
            }
            if (HasPreviewButton && m_hiddenPasswordChar == '\0'
                && IxdalinStyle.GetIconRightRect(Width, Height, (uint)m_buttonStates.Length).Contains(e.Location))
            {
                m_hiddenPasswordChar = PasswordChar;
                PasswordChar = '\0';
                showPassStart?.Invoke();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (m_hiddenPasswordChar != '\0')
            {
                PasswordChar = m_hiddenPasswordChar;
                m_hiddenPasswordChar = '\0';
                showPassEnd?.Invoke();
            }
            base.OnMouseUp(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Return && !Multiline)
            {
                EnterPressed?.Invoke(this, EventArgs.Empty);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                EscPressed?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (!ReadOnly)
                UserInput = true;
        }

        protected override void OnLeave(EventArgs e)
        {
            if (Trim && Text != Text.Trim())
                Text = Text.Trim();
            base.OnLeave(e);
        }

        private void OnStyleChanged(IxdalinStyle.State state)
        {
            if (m_forcedBackColor == Color.Empty)
                BackColor = Enabled && !ReadOnly ? ColorScheme.ControlBackgroundColor : m_style.BackColor;
            Invalidate();
        }

        /// <summary>
        /// The box paints its text itself; the watermark, the icons and the bottom border are drawn
        /// on top.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT && IsHandleCreated && !IsDisposed)
            {
                using (Graphics g = CreateGraphics())
                {
                    DrawDecoration(g);
                }
            }
        }

        private void DrawDecoration(Graphics g)
        {
            // While the box is empty its caption stands in for a missing watermark.
            string hint = string.IsNullOrEmpty(m_watermark) ? m_label : m_watermark;
            if (string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(hint) && !Focused)
            {
                TextRenderer.DrawText(g, hint, Font, ClientRectangle, ColorScheme.TextHint, BackColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
            for (uint ix = 0; ix < m_buttonStates.Length; ix++)
            {
                IxdalinStyle.RenderDefaultIcon(Width, Height, m_buttonStates[ix].Icon, g, ForeColor, IxdalinStyle.Icon.Right, ix);
            }
            if (HasPreviewButton)
            {
                IxdalinStyle.RenderDefaultIcon(Width, Height, PreviewIcon, g, ForeColor, IxdalinStyle.Icon.Right, (uint)m_buttonStates.Length);
            }
            if (m_leftIcon != null)
            {
                IxdalinStyle.RenderDefaultIcon(Width, Height, m_leftIcon, g, m_leftIconColor, IxdalinStyle.Icon.Left);
            }
            if (m_borderVisible && (m_textStyle & TextStyle.BottomBorder) != 0)
            {
                using (Pen pen = new Pen(IxdalinStyle.ColorByState(m_status)))
                {
                    g.DrawLine(pen, 0, Height - 1, Width, Height - 1);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_style.Dispose();
            base.Dispose(disposing);
        }
    }
}
