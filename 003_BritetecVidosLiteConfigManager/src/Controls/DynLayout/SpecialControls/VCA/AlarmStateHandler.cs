/*
 * Turns VCA status, motion alarm and alarm info values from cameras into the state of an alarm
 * indicator, five condition picture boxes and a countdown label. The caller hands over the UI
 * elements through write-only properties, calls Init with the cameras, and then passes each
 * incoming value to Set, which picks a handler by opcode. VCA status values update a per-camera
 * state table, and the indicator shows the combined state of all cameras. Motion alarm values set
 * the indicator directly and leave the table unchanged.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.VdnAppearance;
using Appearance = Britetec.VidosLite.ConfigManager.VdnAppearance.Appearance;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;

public class AlarmStateHandler
{
    internal enum State
    {
        OFF,
        ON,
        ERROR
    }

    /// <summary>
    /// Last known state of each camera. Init fills it, and VCA status values update only cameras
    /// already in it. Its combined value drives the alarm indicator.
    /// </summary>
    private Dictionary<Camera, State> m_alarmState = new Dictionary<Camera, State>();

    private DynPictureBox m_labelAlarm;

    private PictureBox m_pictureBoxGlobalChange;

    private PictureBox m_pictureBoxUseReference;

    private PictureBox m_pictureBoxToBright;

    private PictureBox m_pictureBoxToDark;

    private PictureBox m_pictureBoxToNoisy;

    private System.Windows.Forms.Label m_labelSecondsToAlarm;

    /// <summary>
    /// The UI targets are optional: each one left null is skipped when updates arrive, although
    /// SetAlarm itself expects the alarm label to be set.
    /// </summary>
    public DynPictureBox LabelAlarm
    {
        set
        {
            m_labelAlarm = value;
        }
    }

    public PictureBox PictureBoxGlobalChange
    {
        set
        {
            m_pictureBoxGlobalChange = value;
        }
    }

    public PictureBox PictureBoxUseReference
    {
        set
        {
            m_pictureBoxUseReference = value;
        }
    }

    public PictureBox PictureBoxToBright
    {
        set
        {
            m_pictureBoxToBright = value;
        }
    }

    public PictureBox PictureBoxToDark
    {
        set
        {
            m_pictureBoxToDark = value;
        }
    }

    public PictureBox PictureBoxToNoisy
    {
        set
        {
            m_pictureBoxToNoisy = value;
        }
    }

    public System.Windows.Forms.Label LabelSecondsToAlarm
    {
        set
        {
            m_labelSecondsToAlarm = value;
        }
    }

    /// <summary>
    /// Looks up the translation under the "AlarmStateHandler" context.
    /// </summary>
    private string tr(string text)
    {
        return Translator.Translate("AlarmStateHandler", text);
    }

    /// <summary>
    /// Rebuilds the table so that every given camera starts at OFF. The ContainsKey branch keeps a
    /// camera listed twice from making Add throw.
    /// </summary>
    public void Init(IEnumerable<ISubDevice> keys)
    {
        m_alarmState.Clear();
        foreach (Camera key in keys)
        {
            if (m_alarmState.ContainsKey(key))
            {
                m_alarmState[key] = State.OFF;
            }
            else
            {
                m_alarmState.Add(key, State.OFF);
            }
        }
    }

    /// <summary>
    /// Opcodes other than these three are ignored.
    /// </summary>
    public void Set(OpCode opcode, object val, Camera key)
    {
        switch (opcode)
        {
            case OpCode.VCA_STATUS:
                SetAlarmStateViproc(val, key);
                break;
            case OpCode.MOTION_ALARM:
                SetAlarmStateMotionAlarm(val);
                break;
            case OpCode.VCA_ALARM_INFO:
                SetReferenceImageCheckInfoMessage(val);
                break;
        }
    }

    private void SetAlarmStateViproc(object val, Camera key)
    {
        if (val == null)
        {
            return;
        }
        byte[] bytes = (byte[])val;
        if (bytes == null || bytes.Length < 2)
        {
            return;
        }
        // The first two bytes form a big-endian word. For example, bytes {0x40, 0x80} give 0x4080.
        uint statusWord = ((uint)bytes[0] << 8) + (uint)bytes[1];
        if (m_alarmState.ContainsKey(key))
        {
            // A zero word means OFF. A nonzero word with bit 0x80 set means ERROR, otherwise ON.
            // The example 0x4080 becomes ERROR.
            m_alarmState[key] = ((statusWord == 0) ? State.OFF : (((statusWord & 0x80) == 0) ? State.ON : State.ERROR));
        }
        // Combines the states of all cameras. ERROR wins and ends the loop, any ON otherwise gives
        // ON, and an empty table gives OFF. This runs even when the key is not in the table.
        State state = State.OFF;
        foreach (State value in m_alarmState.Values)
        {
            if (value == State.ERROR)
            {
                state = value;
                break;
            }
            if (value == State.ON)
            {
                state = value;
            }
        }
        if (m_labelAlarm != null)
        {
            SetAlarmLabel(state);
        }
        // Each picture box follows one bit of this camera's word: 0x4000, 0x2000, 0x1000, 0x400
        // and 0x100 for global change, bright, dark, noisy and use reference. For example, 0x4080
        // lights only global change.
        if (m_pictureBoxGlobalChange != null)
        {
            m_pictureBoxGlobalChange.Image = (((statusWord & 0x4000) != 0) ? Appearance.GetImage("Event_24.png") : Appearance.GetImage("EventInactive_24.png"));
        }
        if (m_pictureBoxToBright != null)
        {
            m_pictureBoxToBright.Image = (((statusWord & 0x2000) != 0) ? Appearance.GetImage("Event_24.png") : Appearance.GetImage("EventInactive_24.png"));
        }
        if (m_pictureBoxToDark != null)
        {
            m_pictureBoxToDark.Image = (((statusWord & 0x1000) != 0) ? Appearance.GetImage("Event_24.png") : Appearance.GetImage("EventInactive_24.png"));
        }
        if (m_pictureBoxToNoisy != null)
        {
            m_pictureBoxToNoisy.Image = (((statusWord & 0x400) != 0) ? Appearance.GetImage("Event_24.png") : Appearance.GetImage("EventInactive_24.png"));
        }
        if (m_pictureBoxUseReference != null)
        {
            m_pictureBoxUseReference.Image = (((statusWord & 0x100) != 0) ? Appearance.GetImage("Event_24.png") : Appearance.GetImage("EventInactive_24.png"));
        }
    }

    /// <summary>
    /// Shows true as ON and false as OFF without touching the per-camera table, so the next VCA
    /// status value replaces it with the combined state.
    /// </summary>
    private void SetAlarmStateMotionAlarm(object val)
    {
        if (val != null && m_labelAlarm != null)
        {
            SetAlarmLabel((!(bool)val) ? State.OFF : State.ON);
        }
    }

    /// <summary>
    /// The icon is written only when it differs. The colours are always written, and Invalidate
    /// forces a repaint. The tooltip puts the translated "Alarm status" heading above the state
    /// text.
    /// </summary>
    internal void SetAlarm(string text, string icon, Color back, Color fore)
    {
        if (m_labelAlarm.DControl.Icon != icon)
        {
            m_labelAlarm.DControl.Icon = icon;
        }
        m_labelAlarm.DControl.BackColor = back;
        m_labelAlarm.DControl.ForeColor = fore;
        m_labelAlarm.DControl.Invalidate();
        m_labelAlarm.SetAttribute("tooltip", tr("Alarm status") + ":\r\n" + text);
    }

    /// <summary>
    /// ON and ERROR share the red-on-white colours and differ only in icon. Any other value gets
    /// the OFF look.
    /// </summary>
    internal void SetAlarmLabel(State on)
    {
        switch (on)
        {
            case State.ON:
                SetAlarm(tr("On"), "\ue1f6", IxdalinColors2.IxdalinRed, IxdalinColors2.IxdalinWhite);
                break;
            case State.ERROR:
                SetAlarm(tr("Error"), "\ueb09", IxdalinColors2.IxdalinRed, IxdalinColors2.IxdalinWhite);
                break;
            default:
                SetAlarm(tr("Off"), "\ue1f5", IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinDarkBlue);
                break;
        }
    }

    private Color GetParentBG(Control c)
    {
        if (c == null)
        {
            return Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.TabPageBackgroundColor;
        }
        if (c.BackColor != Color.Transparent && c.BackColor != Color.Empty)
        {
            return c.BackColor;
        }
        return GetParentBG(c.Parent);
    }

    private void SetReferenceImageCheckInfoMessage(object val)
    {
        if (val == null)
        {
            return;
        }
        byte[] bytes = (byte[])val;
        if (bytes == null || bytes.Length < 5)
        {
            return;
        }
        // Reads a 16-bit count starting at byte 3, which is why at least five bytes are required,
        // and shows it in whole seconds.
        int seconds = (int)ConvertArray.ToInt16(bytes, 3);
        if (m_labelSecondsToAlarm != null)
        {
            m_labelSecondsToAlarm.Text = tr("Seconds to alarm:") + " " + seconds;
        }
    }
}
