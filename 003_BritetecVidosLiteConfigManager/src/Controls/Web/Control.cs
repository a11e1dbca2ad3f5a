using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;

namespace Britetec.VidosLite.ConfigManager.Controls.Web
{
    /// <summary>
    /// A non-visual IControl implementation that only stores its layout and state values in fields.
    /// The Enabled setter is the only property setter that raises an event. TextChanged fires only
    /// through SendEventTextChanged, and Click only when a subclass calls PerfromClickPriv. Parent
    /// always reads null.
    /// </summary>
    public class Control : IControl
    {
        private bool m_autoSize;
        private bool m_enabled = true;
        private int m_height;
        private bool m_disposed;
        private int m_left;
        private System.Drawing.Size m_maximumSize;
        private string m_name = string.Empty;
        private object m_tag;
        private string m_text = string.Empty;
        private int m_top;
        private bool m_visible = true;
        private int m_width;

        public event EventHandler Click;

        public event EventHandler EnabledChanged;

        public event EventHandler TextChanged;

        public Cursor Cursor
        {
            get;
            set;
        }

        public bool AutoSize
        {
            get
            {
                return m_autoSize;
            }
            set
            {
                m_autoSize = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {
                m_enabled = value;

                // Raised on every assignment, even when the value does not change.
                if (EnabledChanged != null)
                {
                    EnabledChanged(this, new EventArgs());
                }
            }
        }

        public int Height
        {
            get
            {
                return m_height;
            }
            set
            {
                m_height = value;
            }
        }

        public int Left
        {
            get
            {
                return m_left;
            }
            set
            {
                m_left = value;
            }
        }
   
        public System.Drawing.Size MaximumSize
        {
            get
            {
                return m_maximumSize;
            }
            set
            {
                m_maximumSize = value;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Always returns null, and assignments are ignored.
        /// </summary>
        public System.Windows.Forms.Control Parent
        {
            get
            {
                return null;
            }
            set
            {

            }
        }
        public object Tag
        {
            get
            {
                return m_tag;
            }
            set
            {
                m_tag = value;
            }
        }


        public string Text
        {
            get
            {
                return m_text;
            }
            // Setting Text does not raise TextChanged. Callers must invoke SendEventTextChanged
            // after changing it.
            set
            {
                m_text = value;
            }
        }

        public int Top
        {
            get
            {
                return m_top;
            }
            set
            {
                m_top = value;
            }
        }

        public virtual bool Visible
        {
            get
            {
                return m_visible;
            }
            set
            {
                m_visible = value;
            }
        }

        public int Width
        {
            get
            {
                return m_width;
            }
            set
            {
                m_width = value;
            }
        }

        public Control()
        {
           
        }

        public void SendEventTextChanged()
        {
            if (TextChanged != null)
            {
                TextChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Clears the tag and sets the flag once, so a second call does nothing. Event subscribers
        /// are not detached.
        /// </summary>
        public void Dispose()
        {
            if (!m_disposed)
            {


                m_tag = null;
                m_disposed = true;
            }
        }

        /// <summary>
        /// The supplied sender is passed to the handlers as is, not this control.
        /// </summary>
        protected void PerfromClickPriv(object sender)
        {
            if (Click != null)
            {
                Click(sender, new EventArgs());
            }
        }
        /// <summary>
        /// Reports every key as handled without looking at the message or key data.
        /// </summary>
        protected virtual Boolean ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return true;
        }
    }
}
