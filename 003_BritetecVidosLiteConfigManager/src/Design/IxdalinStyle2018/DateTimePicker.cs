/*
 * A date and time picker in the style's content font whose read-only mode works by dropping input
 * rather than disabling the control. ProcessCmdKey swallows every key except Tab, and WndProc
 * swallows left mouse presses but still takes focus. Label is plain storage, and SetDisplayStatus
 * only records the state and repaints.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Date and time picker in the content font of the style. A read-only picker keeps its value.
    /// </summary>
    public class DateTimePicker : System.Windows.Forms.DateTimePicker, IIxdalinControl, IControl, IStatus
    {
        private class PickerStyle : IxdalinStyle
        {
            public PickerStyle(IIxdalinControl control)
                : base(control, Size.Standard)
            {
            }
        }

        private readonly PickerStyle m_style;
        private bool m_readOnly;

        public event EventHandler ReadOnlyChanged;

        public DateTimePicker()
        {
            m_style = new PickerStyle(this);
            Font = m_style.FontContent.Font;
        }

        public IxdalinStyle Style
        {
            get { return m_style; }
        }

        public string Label { get; set; }

        public bool ReadOnly
        {
            get { return m_readOnly; }
            set
            {
                if (m_readOnly != value)
                {
                    m_readOnly = value;
                    // Only the flag changes; Enabled and the look of the picker stay the same, so
                    // a read-only picker still looks editable.
                    ReadOnlyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public ControlStatus Status { get; private set; }

        public bool HasStatusArea
        {
            get { return false; }
        }

        public void SetDisplayStatus(ControlStatus state, string message)
        {
            Status = state;
            Invalidate();
        }

        /// <summary>
        /// Returning true marks the key as handled; Shift+Tab also passes through, because the mask
        /// keeps only the key code.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Read-only: the keys that would change the value are swallowed, Tab still moves on.
            if (m_readOnly && (keyData & Keys.KeyCode) != Keys.Tab)
                return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void WndProc(ref Message m)
        {
            const int WM_LBUTTONDOWN = 0x0201;
            // Dropping the left button press keeps the calendar from dropping down and the date
            // fields from being selected; Focus() still lets the user tab on from here.
            if (m_readOnly && m.Msg == WM_LBUTTONDOWN)
            {
                Focus();
                return;
            }
            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_style.Dispose();
            base.Dispose(disposing);
        }
    }
}
