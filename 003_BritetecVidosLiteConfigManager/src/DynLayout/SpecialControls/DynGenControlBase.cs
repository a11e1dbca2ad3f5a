/*
 * Holds the plain state of a dynamically generated control: an identifier, a key, the control's
 * XML text, a current value, a pending new value and a changed flag. Each is a read/write property
 * over a private field, with no checks or side effects.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class DynGenControlBase : IDynGenControl
    {
        #region Properties

        public string ID
        {
            get
            {
                return m_idID;
            }
            set
            {
                m_idID = value;
            }
        }

        public string Key
        {
            get
            {
                return m_key;
            }
            set
            {
                m_key = value;
            }
        }

        public string ControlXml
        {
            get { return m_controlXml; }
            set { m_controlXml = value; }
        }

        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public bool Changed
        {
            get
            {
                return m_changed;
            }
            set
            {
                m_changed = value;
            }
        }

        public string NewValue
        {
            get
            {
                return m_newValue;
            }
            set
            {
                m_newValue = value;
            }
        }
        #endregion Properties

        #region Member

        /// <summary>
        /// Every string starts as "" rather than null, so readers get an empty string until a
        /// setter runs. Setting Value or NewValue does not touch Changed, so callers must keep the
        /// three in step themselves.
        /// </summary>
        private string m_idID = "";
        private string m_key = "";
        private bool m_changed = false;
        private string m_controlXml = "";
        private string m_value = "";
        private string m_newValue = "";

        #endregion Member
    }
}
