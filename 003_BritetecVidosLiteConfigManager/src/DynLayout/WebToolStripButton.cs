/*
 * Holds a button's name, text and checked state without any UI, and raises events when these
 * change. Checked and CheckState are separate fields, and setting one never updates the other.
 * FakeClick imitates a click: it may toggle Checked, then it raises Click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebToolStripButton
    {
        private EventHandler m_onClick;
        private string m_name = "";
        private string m_text = "";
        /// <summary>
        /// There is no setter, so CanSelect is always true.
        /// </summary>
        private bool m_canSelect = true;
        private bool m_checked = false;
        private bool m_checkOnClick = true;
        /// <summary>
        /// Starts as Unchecked. That is why each constructor's checks leave m_checked false.
        /// </summary>
        private CheckState m_checkedState = CheckState.Unchecked;

        public event EventHandler CheckedChanged;
        public event EventHandler CheckStateChanged;
        public event EventHandler Click;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public bool CanSelect
        {
            get { return m_canSelect; }
        }

        public bool Checked
        {
            get { return m_checked; }
            // CheckedChanged fires on every assignment, even when the value does not change.
            set
            {
                m_checked = value;
                if (CheckedChanged != null)
                    CheckedChanged(this, new EventArgs());
            }
        }
        public bool CheckOnClick
        {
            get { return m_checkOnClick; }
            set { m_checkOnClick = value; }
        }
        public CheckState CheckState
        {
            get { return m_checkedState; }
            // Raises CheckStateChanged but leaves Checked untouched.
            set
            {
                m_checkedState = value;
                if (CheckStateChanged != null)
                    CheckStateChanged(this, new EventArgs());
            }
        }

        public WebToolStripButton()
        {
            if (m_checkedState == CheckState.Unchecked)
            { m_checked = false; }
            if (m_checkedState == CheckState.Checked)
            { m_checked = true; }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="text">Text to show on the button.</param>
        public WebToolStripButton(string text)
        {
            if (m_checkedState == CheckState.Unchecked)
            { m_checked = false; }
            if (m_checkedState == CheckState.Checked)
            { m_checked = true; }
            m_text = text;
        }
        public WebToolStripButton(string text, Image image, EventHandler onClick)
        {
            if (m_checkedState == CheckState.Unchecked)
            { m_checked = false; }
            if (m_checkedState == CheckState.Checked)
            { m_checked = true; }
            m_text = text;
            m_onClick = onClick;
        }
        public WebToolStripButton(string text, Image image, EventHandler onClick, string name)
        {
            if (m_checkedState == CheckState.Unchecked)
            { m_checked = false; }
            if (m_checkedState == CheckState.Checked)
            { m_checked = true; }
            this.m_text = text;
            this.m_onClick = onClick;
            this.m_name = name;
        }

        /// <summary>
        /// Toggles the field directly, so only CheckedChanged is raised, never CheckStateChanged.
        /// For example, an unchecked button with CheckOnClick true becomes checked, raises
        /// CheckedChanged, then raises Click. With CheckOnClick false, only Click fires.
        /// </summary>
        public void FakeClick()
        {
            if (this.CheckOnClick)
            {
                if (this.m_checked)
                    this.m_checked = false;
                else
                    this.m_checked = true;
                if (this.CheckedChanged != null)
                    this.CheckedChanged(this, new EventArgs());
            }
            if (this.Click != null)
                this.Click(this, new EventArgs());
        }
    }
}
