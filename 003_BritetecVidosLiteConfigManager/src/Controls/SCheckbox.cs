/*
 * Check box that merges values from several sources. The first Value assignment sets the state; a
 * later one that differs switches to Indeterminate, and further assignments are ignored until the
 * user clicks or Reset runs. Changes made in code do not raise valueCheckBoxChanged, so that event
 * and IsValueChanged reflect only user edits.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;


namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class SCheckBox : CheckBox
    {
        public delegate void ValueChangedEvent();
        public event ValueChangedEvent valueCheckBoxChanged;
        /// <summary>
        /// True while code changes the state, so this_CheckedChanged ignores the resulting event;
        /// it starts true and is first cleared by a Value assignment or Reset.
        /// </summary>
        bool m_init = true;
        bool m_multipleValue = false;
        bool m_valueChanged = false;
        bool m_firstValue = true;
        public bool Value
        {
            get
            {
                return Checked;
            }
            set
            {
                if (m_multipleValue == true)
                {
                    return;
                }
                m_init = true;
                // Example: Value = true then Value = false leaves CheckState Indeterminate and
                // MultipleValue true, while Value = true twice simply stays checked.
                if (!m_firstValue)
                {
                    if (Checked != value)
                    {
                        m_multipleValue = true;
                        CheckState = CheckState.Indeterminate;
                        m_init = false;
                        return;
                    }
                }
                m_firstValue = false;
                Checked = value;
                m_init = false;
            }
        }
        public bool MultipleValue
        {
            get { return m_multipleValue; }
        }
        public bool IsValueChanged
        {
            get { return m_valueChanged; }
            set
            {
                m_valueChanged = value;
            }
        }
        public SCheckBox()
            : base()
        {
            this.CheckedChanged += new System.EventHandler(this_CheckedChanged);
        }

        private void this_CheckedChanged(object sender, System.EventArgs e)
        {
            if (m_init)
            {
                return;
            }
            // A user click turns the mixed state into a definite value.
            if (m_multipleValue)
            {
                m_multipleValue = false;
            }
            m_valueChanged = true;
            if (valueCheckBoxChanged != null)
            {
                valueCheckBoxChanged();
            }
        }
        /// <summary>
        /// Returns to the first-value state so the next Value assignment is taken as it is.
        /// </summary>
        public void Reset()
        {
            m_init = true;
            m_multipleValue = false;
            m_valueChanged = false;
            m_firstValue = true;
            Checked = false;
            m_init = false;
        }
        public IDynControl DynControl
        {
            get { return null; }
        }
    }
}
