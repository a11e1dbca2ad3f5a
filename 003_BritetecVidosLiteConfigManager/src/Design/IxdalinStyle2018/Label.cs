using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Text label of the 2018 style: content font, colours following the control state unless a
    /// colour is forced, and an optional padding around the text.
    /// </summary>
    public class Label : System.Windows.Forms.Label, IIxdalinControl, IControl, IStatus
    {
        /// <summary>
        /// Plain style of a label: no borders, the standard content font.
        /// </summary>
        private class LabelStyle : IxdalinStyle
        {
            public LabelStyle(IIxdalinControl control)
                : base(control, Size.Standard)
            {
            }
        }

        private readonly LabelStyle m_style;
        private bool m_readOnly;
        private Color m_forcedColor = Color.Empty;
        private ControlStatus m_status;

        public event EventHandler ReadOnlyChanged;

        public Label()
        {
            m_style = new LabelStyle(this);
            Font = m_style.FontContent.Font;
            BackColor = ColorScheme.BackGroundColor;
            ForeColor = ColorScheme.TextPrimary;
            m_style.SetStyleChangedhandler(OnStyleChanged);
        }

        public IxdalinStyle Style
        {
            get { return m_style; }
        }

        /// <summary>
        /// A member cannot carry the class's own name, so the caption is reached through the
        /// interface.
        /// </summary>
        string IIxdalinControl.Label
        {
            get;
            set;
        }

        public bool ReadOnly
        {
            get { return m_readOnly; }
            set
            {
                if (m_readOnly != value)
                {
                    m_readOnly = value;
                    ReadOnlyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A colour that stays whatever the state; Color.Empty lets the state decide again.
        /// </summary>
        public Color ForcedColor
        {
            get { return m_forcedColor; }
            set
            {
                m_forcedColor = value;
                if (value != Color.Empty)
                    ForeColor = value;
            }
        }

        /// <summary>
        /// With padding the text keeps the style's horizontal content padding.
        /// </summary>
        public bool TextPadding
        {
            set { Padding = value ? new Padding(m_style.PaddingContent.Left, 0, m_style.PaddingContent.Right, 0) : Padding.Empty; }
        }

        public ControlStatus Status
        {
            get { return m_status; }
            set
            {
                m_status = value;
                Invalidate();
            }
        }

        public bool HasStatusArea
        {
            get { return false; }
        }

        public void SetDisplayStatus(ControlStatus state, string message)
        {
            Status = state;
        }

        /// <summary>
        /// Called on every state change of the style (hover, focus, disabled, ...).
        /// </summary>
        internal virtual void OnStyleChanged(IxdalinStyle.State state)
        {
            if (m_forcedColor != Color.Empty)
            {
                ForeColor = m_forcedColor;
                return;
            }
            ForeColor = Enabled ? ColorScheme.TextPrimary : ColorScheme.TextDisabled;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_style.Dispose();
            base.Dispose(disposing);
        }
    }
}
