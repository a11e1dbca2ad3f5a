/*
 * Shows a flag value as a filled circle. DynCheckBoxMap.ToBool decides whether the value is on,
 * and the StateMark control repaints in red or grey. On the web layout the same class name
 * produces a WebDynCheckBox.
 */
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Read-only state of a flag (e.g. an alarm input): a round mark, red while the value is
    /// set, grey while it is not.
    /// </summary>
    public class DynTwoStateIcon : DynControl<DynTwoStateIcon.StateMark>
    {
        public class StateMark : Control
        {
            private bool m_on;

            public StateMark()
            {
                Size = new Size(Design.IxdalinStyle2018.WinUtil.REM_1_5, Design.IxdalinStyle2018.WinUtil.REM_1_5);
                // Custom painting with double buffering avoids flicker on each state change.
                SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            }

            public bool On
            {
                get { return m_on; }
                // Invalidate makes the new colour appear on the next paint.
                set { m_on = value; Invalidate(); }
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (var brush = new SolidBrush(m_on ? IxdalinColors2.IxdalinRed : Color.Gray))
                {
                    // The circle is inset by one pixel and shrunk by three so the antialiased edge
                    // stays inside the control.
                    e.Graphics.FillEllipse(brush, 1, 1, Width - 3, Height - 3);
                }
            }
        }

        private static ClassInfo s_classInfo;

        public DynTwoStateIcon()
        {
            m_control = new StateMark();
        }

        public override ClassInfo ClassInfo => s_classInfo ?? (s_classInfo = new ClassInfo("alarmStatus", a => new DynTwoStateIcon(), a => new WebDynCheckBox()));

        public override string ValueString
        {
            get { return base.ValueString; }
            set
            {
                // The text is stored first, then read with DynCheckBoxMap.ToBool: "1", "on" or
                // "true" lights the mark, and anything else greys it.
                base.ValueString = value;
                ((StateMark)m_control).On = DynCheckBoxMap.ToBool(value);
                SetState(ControlState.Loaded);
            }
        }
    }
}
