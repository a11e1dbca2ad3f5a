/*
 * A WinForms check box that takes the style's content font and primary text colour and adds a
 * read-only mode, a status hook and an optional radio-button look. ReadOnly drives AutoCheck, and
 * OnClick then decides whether a click flips Checked. IsRadioButton only switches OnPaint to draw
 * a radio glyph and the text itself. Status is stored and triggers a repaint, and no message is
 * shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Check box of the 2018 style. With IsRadioButton it draws a round mark; the choice between
    /// several such boxes stays with the form that holds them.
    /// </summary>
    public class CheckBox : System.Windows.Forms.CheckBox, IIxdalinControl, IControl, IStatus, DynLayout.IDynCheckBoxControl
    {
        /// <summary>
        /// Binds the shared style logic to this control at standard size; the instance is disposed
        /// together with the box.
        /// </summary>
        private class CheckBoxStyle : IxdalinStyle
        {
            public CheckBoxStyle(IIxdalinControl control)
                : base(control, Size.Standard)
            {
            }
        }

        private readonly CheckBoxStyle m_style;
        private bool m_readOnly;
        private bool m_isRadioButton;

        public event EventHandler ReadOnlyChanged;

        public CheckBox()
        {
            // The style must exist before its content font can be read into Font.
            m_style = new CheckBoxStyle(this);
            Font = m_style.FontContent.Font;
            ForeColor = ColorScheme.TextPrimary;
        }

        public IxdalinStyle Style
        {
            get { return m_style; }
        }

        /// <summary>
        /// The caption beside the box, as Label is the caption of the kit's other controls.
        /// </summary>
        public string Label
        {
            get { return Text; }
            set { Text = value; }
        }

        public bool ReadOnly
        {
            get { return m_readOnly; }
            set
            {
                if (m_readOnly != value)
                {
                    m_readOnly = value;
                    // Read-only turns AutoCheck off, so a click no longer flips Checked; clearing
                    // ReadOnly sets AutoCheck back to true, overriding any earlier AutoCheck =
                    // false.
                    AutoCheck = !value;
                    ReadOnlyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsRadioButton
        {
            get { return m_isRadioButton; }
            set
            {
                // There is no equality check, so every assignment repaints.
                m_isRadioButton = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The kit's box turns with a click unless it is read-only, also where AutoCheck is off (the
        /// network settings dialog's DHCP box).
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            // Checked is flipped before base.OnClick runs, so Click handlers already see the new
            // value; with ReadOnly set both conditions fail and the box stays as it is.
            if (!AutoCheck && !m_readOnly)
                Checked = !Checked;
            base.OnClick(e);
        }

        public ControlStatus Status { get; private set; }

        public bool HasStatusArea
        {
            // Without a status area the message passed to SetDisplayStatus is dropped and only the
            // state is kept.
            get { return false; }
        }

        public void SetDisplayStatus(ControlStatus state, string message)
        {
            Status = state;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            if (!m_isRadioButton)
            {
                base.OnPaint(pevent);
                return;
            }

            // The base painting is skipped in this branch, so the whole client area has to be
            // cleared here.
            pevent.Graphics.Clear(BackColor);
            RadioButtonState state = Checked
                ? (Enabled ? RadioButtonState.CheckedNormal : RadioButtonState.CheckedDisabled)
                : (Enabled ? RadioButtonState.UncheckedNormal : RadioButtonState.UncheckedDisabled);
            Size glyph = RadioButtonRenderer.GetGlyphSize(pevent.Graphics, state);
            // The glyph sits at the left padding and is centred vertically by integer division;
            // for example, Height 24 and a glyph height of 13 give y = 5.
            Point glyphAt = new Point(Padding.Left, (Height - glyph.Height) / 2);
            RadioButtonRenderer.DrawRadioButton(pevent.Graphics, glyphAt, state);
            // The text starts 3 pixels right of the glyph and fills the full height, so
            // VerticalCenter lines it up with the glyph.
            Rectangle textRect = new Rectangle(glyphAt.X + glyph.Width + 3, 0, Width - glyph.Width - 3, Height);
            // A disabled box draws its text in the scheme's disabled colour instead of ForeColor.
            TextRenderer.DrawText(pevent.Graphics, Text, Font, textRect, Enabled ? ForeColor : ColorScheme.TextDisabled,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
        }

        protected override void Dispose(bool disposing)
        {
            // The style is disposed only on an explicit Dispose, not from the finalizer path.
            if (disposing)
                m_style.Dispose();
            base.Dispose(disposing);
        }
    }
}
