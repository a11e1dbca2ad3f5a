using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls.Web
{
    /// <summary>
    /// A web TextBox that adds the text-box settings of ITextBox to the field-backed web Control.
    /// Each property only stores and returns its value, with no validation or enforcement.
    /// MaxLength starts at 128, and the rest start at false, 0 or the null character.
    /// </summary>
    public class TextBox : Control, ITextBox
    {
        /// <summary>
        /// Not checked against Text. Assigning a longer Text or a MaxLength below MinLength is
        /// accepted as is.
        /// </summary>
        private int m_maxLength = 128;
        private bool m_readOnly;
        private bool m_multiline;
        /// <summary>
        /// The default null character means no masking character has been set.
        /// </summary>
        private char m_passwordChar;
        private int m_minLength;
        private bool m_wordWrap;
        /// <summary>
        /// Only recorded here. Nothing in this class trims Text.
        /// </summary>
        private bool m_trim;


        public int MaxLength
        {
            get
            {
                return m_maxLength;
            }
            set
            {
                m_maxLength = value;
            }
        }

        public int MinLength
        {
            get
            {
                return m_minLength;
            }
            set
            {
                m_minLength = value;
            }
        }

        public bool WordWrap
        {
            get
            {
                return m_wordWrap;
            }
            set
            {
                m_wordWrap = value;
            }
        }



        public bool ReadOnly
        {
            get
            {
                return m_readOnly;
            }
            set
            {
                m_readOnly = value;
            }
        }

        public bool Multiline
        {
            get
            {
                return m_multiline;
            }
            set
            {
                m_multiline = value;
            }
        }

        public char PasswordChar
        {
            get
            {
                return m_passwordChar;
            }
            set
            {
                m_passwordChar = value;
            }
        }

        public bool Trim
        {
            get
            {
                return m_trim;
            }
            set
            {
                m_trim = value;
            }
        }
    }
}
