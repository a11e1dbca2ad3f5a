/*
 * Track bar styling made of public metric fields in layout units, plus colors looked up in the
 * active scheme on each read. The background is always the normal control background, the inactive
 * line color depends on whether the control is disabled, and the foreground follows a fixed order
 * of precedence among control states.
 */
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    public class TrackBarStyle : IxdalinStyle
    {
        /// <summary>
        /// These are public mutable fields, so callers can change the metrics of each instance
        /// after construction.
        /// </summary>
        public float LineHeight = WinUtil.LU(2); // Line _height of _progress line
        public int PaddingLR = WinUtil.REM_0_75;
        public float MarkerSize = WinUtil.REM_1_5; // Size of _thumb/_marker
        public float ReactPrimeTrackHeight = WinUtil.LU(3);
        public float ReactPrimeHandleSize = WinUtil.REM_1_25;
        public float ReactPrimeHandleBorderWidth = 3;

        public Color InactiveLine
        {
            get
            {
                return m_state.HasFlag(State.Disabled) ? LayoutManagement.ColorScheme.GetTrackBarColor(TrackBarItem.InactiveLineDisabled) : LayoutManagement.ColorScheme.GetTrackBarColor(TrackBarItem.InactiveLineEnabled);
            }
        }

        public override Color ForeColor
        {
            get
            {
                if (m_state.HasFlag(State.Disabled))
                {
                    return LayoutManagement.ColorScheme.GetTrackBarColor(TrackBarItem.Disabled);
                }

                if (m_control.ReadOnly)
                {
                    return LayoutManagement.ColorScheme.GetTrackBarColor(TrackBarItem.ReadOnly);
                }

                // The order sets precedence: Disabled, then ReadOnly, then hover or focus, then
                // MouseDown, then Default. A press while hovered therefore shows the hover color,
                // and focus counts only when a forms control is attached.
                if (m_state.HasFlag(IxdalinStyle.State.Hover) || m_formsControl != null && (m_formsControl.Focused || m_formsControl.ContainsFocus))
                {
                    return LayoutManagement.ColorScheme.GetTrackBarColor(TrackBarItem.Hover);
                }
                else if (m_state.HasFlag(IxdalinStyle.State.MouseDown))
                {
                    return LayoutManagement.ColorScheme.GetTrackBarColor(TrackBarItem.MouseDown);
                }

                return LayoutManagement.ColorScheme.GetTrackBarColor(TrackBarItem.Default);
            }
        }

        public override Color BackColor
        {
            get { return LayoutManagement.ColorScheme.GetControlColor(ControlState.Normal, IxdalinStyle.ControlColors.BackgroundColor); }
        }

        public TrackBarStyle(IIxdalinControl parent) : base(parent, IxdalinStyle.Size.Standard)
        {
        }
    }
}
