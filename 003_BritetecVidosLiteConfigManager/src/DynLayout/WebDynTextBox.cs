/*
 * Web counterpart of the text box. WebDynTextBoxControl fills in the IDynTextBoxControl members:
 * minimum and maximum are stored, while context menu, watermark, scroll bars and password preview
 * return fixed values and ignore writes. WebDynTextBox sets values through SetValue, which feeds
 * the shared text-changed handler directly.
 */
using System;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Utility;
using Text = Britetec.VidosLite.ConfigManager.Controls.Web.TextBox;
using System.Windows.Forms;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebDynTextBoxControl : Text, IDynTextBoxControl
    {
        public WebDynTextBoxControl()
        {
            
        }

        decimal m_min = 0;

        public decimal Minimum
        {
            get
            {
                return m_min;
            }
            set
            {
                m_min = value;
            }
        }

        /// <summary>
        /// With the defaults the allowed range runs from 0 to decimal.MaxValue.
        /// </summary>
        decimal m_max = decimal.MaxValue;

        public decimal Maximum
        {
            get
            {
                return m_max;
            }
            set
            {
                m_max = value;
            }
        }

        public ContextMenu ContextMenu
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public string Watermark
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public ScrollBars ScrollBars { get
            {
                return ScrollBars.None;
            }
            set
            {

            } }

        public bool IsPassPreviewActive { 
            get { 
                return false;
            } 
        }
        
        ControlStatus m_errorState;

        public ControlStatus Status { get { return m_errorState; } private set { m_errorState = value; } }

        public string[] Lines
        {
            get
            {
                // "\r\n" is matched before a lone '\r' or '\n', so "a\r\nb" gives two lines.
                return this.Text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            }
            set
            {
                // Null or an empty array clears the text. Otherwise the lines are joined with
                // CRLF, so { "a", "b" } becomes "a\r\nb" and the getter returns the same two
                // entries.
                if (value == null || value.Length == 0)
                {
                    Text = string.Empty;
                    return ;
                }
                Text = String.Join("\r\n", value);

            }
        }
    }

    public class WebDynTextBox : DynTextBoxBase<WebDynTextBoxControl>
    {
        public WebDynTextBox() : base()
        {

        }

        /// <summary>
        /// Writes the text and stored value together, then calls the text-changed handler itself so
        /// trimming and validation apply as for an edit and the value counts as user-edited. The
        /// handler does nothing while m_init is above zero or the state is Loading.
        /// </summary>
        public void SetValue(string value)
        {
            this.DControl.Text = value;
            this.m_value = value;
            this_TextChanged(this, new EventArgs());
        }
    }
}
