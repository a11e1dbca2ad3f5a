/*
 * Defines a label-style dynamic control as a generic base with a Forms variant and a web variant.
 * Values passed to AddValue are collected until RequestCount of them have arrived. If they all
 * agree, the value is shown; otherwise the shared multiple-value text is shown, and the control is
 * marked Loaded either way. SetAttribute applies width, font size, static text, click behaviour
 * and firmware formatting, and the Forms variant adds padding and colour on top. GetClassInfo
 * registers the name "label" with a factory for each variant, and Reset restores DefaultValue or
 * else the static text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Represents a dynamically created label
    /// </summary>
    public class WebDynLabel : DynLabelBase<WebDynTextBoxControl>
    {
        /// <summary>
        /// Runs the parameterless DynLabelBase constructor, which creates the WebDynTextBoxControl
        /// through new T().
        /// </summary>
        public WebDynLabel()
        {
        }
    }

    /// <summary>
    /// Represents a dynamically created label
    /// </summary>
    public class FormsDynLabel : DynLabelBase<DynLabelControl>
    {
        /// <summary>
        /// Initializes a new instance of the DynLabel class
        /// </summary>
        public FormsDynLabel() : this(new DynLabelControl())
        {

        }

        /// <summary>
        /// Initializes a new instance of the DynLabel class
        /// </summary>
        /// <param name="control">The control to use</param>
        public FormsDynLabel(DynLabelControl control) : base(control)
        {
        }

        /// <summary>
        /// Do not call, use the constructor instead
        /// 
        /// Used by the IAttributeCreatable interface
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        public override void SetAttribute(string key, string val)
        {
            // The base runs first, so the shared keys such as width and fontsize are handled
            // before the Forms-only keys below.
            base.SetAttribute(key, val);
            switch (key)
            {
                case "textPadding": DControl.TextPadding = GuardedConvert.ToBoolean(val); break;
				// The hex string is parsed as an ARGB integer, and the same colour goes to both
				// ForeColor and ForcedColor.
				case "forecolor": DControl.ForeColor = Color.FromArgb(DynLayoutTools.ToIntFromHex(val)); DControl.ForcedColor = Color.FromArgb(DynLayoutTools.ToIntFromHex(val)); break;
            }
        }
    } //class DynLabel

    /// <summary>
    /// Represents a dynamically created label
    /// </summary>
    public class DynLabelBase<T> : DynControl<Object> where T : class, IControl, new()
    {
        #region Controls

        /// <summary>
        /// m_control is cast with 'as', so this is null if m_control is not a T; both constructors
        /// store a T.
        /// </summary>
        public T DControl { get { return m_control as T; } }

        #endregion

        #region Value Assignment

        /// <summary>
        /// Holds the first value received in a load round; each later value is compared against it.
        /// </summary>
        private string m_svcValue = "";
		/// <summary>
		/// Static text from the "text" attribute, kept so that Reset can bring it back.
		/// </summary>
		private string m_text = "";
		private bool m_sendEventOnClick = false;
        /// <summary>
        /// Only affects AddValue calls made after the "formatAsFirmware" attribute is set.
        /// </summary>
        private bool m_formatAsFirmware = false;

        public override void AddValue(string id, Object val, ValueOptions vo = null)
        {
            String v = String.Empty;
            if (val != null)
            {
                // A null value becomes an empty string, a byte array is converted with
                // ConvertArray.ToBinAscii, and anything else goes through Convert.ToString.
                v = (val.GetType() == typeof(byte[])) ? ConvertArray.ToBinAscii((byte[])val) : Convert.ToString(val);
            }

            uint vUInt = 0;
            // Only values that parse as UInt32 are reformatted; for example, "abc" passes through
            // unchanged.
            if (m_formatAsFirmware && UInt32.TryParse(v, out vUInt))
                v = VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, ConvertArray.ToBinAscii(vUInt), true, false);

            // ReceivedCount is incremented before the test. With RequestCount 3 and the values
            // "A", "A", "B", the first stores "A", the second matches, and the third differs and
            // sets MultipleValue.
            if (++ReceivedCount == 1)
                m_svcValue = v;
            else if (m_svcValue != v)
                MultipleValue = true;

            // Runs once the last requested value is in; if the values differed, the multiple-value
            // text already set by MultipleValue is left in place.
            if (ReceivedCount == RequestCount)
            {
                if (!MultipleValue)
                    DControl.Text = m_svcValue;
                SetState(ControlState.Loaded);
            }
        }
        #endregion

        #region Implementation of Abstract Members

        public override String ValueString
        {
            // Returns whatever is displayed, which can be the multiple-value text.
            get
            {
                return DControl.Text;
            }
            set
            {
				m_svcValue = value;
                // Clears the multiple flag so that a later Reset or load starts out single-valued.
                m_multipleValue = false;
                DControl.Text = m_svcValue;
                SetState(ControlState.Loaded);
            }
        }

        public override Boolean MultipleValue
        {
            get
            {
                return m_multipleValue;
            }
            // Whatever is assigned, the flag becomes true and the multiple-value text is shown;
            // the flag is cleared only through ValueString.
            set
            {
                m_multipleValue = true;
                DControl.Text = DynLayoutTools.MultipleText_tr;
                SetState(ControlState.Loaded);
            }
        }

        #endregion

        #region Class Information

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }
        /// <summary>
        /// Static fields in a generic class exist once per closed type, so each label variant
        /// builds and caches its own ClassInfo on first use.
        /// </summary>
        private static ClassInfo m_classInfo;
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("label");
                m_classInfo.SetProperties(DCProperties.ValueString);
                m_classInfo.createWebControl = delegate (Attributes a) { return new WebDynLabel(); };
                // The Forms factory passes the attributes to DynLabelControl so that width is
                // applied at construction; the web factory does not use them.
                m_classInfo.createControl = delegate (Attributes a) { return new FormsDynLabel(new DynLabelControl(a)); };
            }
            return m_classInfo;
        }
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            switch (key)
            {
                case "width":
                    DynSizeTools.SetWidth(val, Control);
                    int w = DynLayoutTools.ToInt(val);
                    // For a positive width, the width is capped at whatever SetWidth produced and
                    // the height at 1000, with AutoSize on.
                    if (Control != null && w > 0)
                    {
                        Control.MaximumSize = new Size(Control.Width, 1000);
                        Control.AutoSize = true;
                    }
                    break;
				case "fontsize":
					int size = 0;
					// A font size that is not an integer is ignored; otherwise the font family is
					// kept and only the size changes.
					if (int.TryParse(val, out size))
					{
						if (Control != null)
							Control.Font = new Font(Control.Font.FontFamily, size);
					}
					break;
				// The text is stored for Reset and also shown at once.
				case "text": m_text = val; DControl.Text = val; break;
				case "sendeventonclick":
					m_sendEventOnClick = GuardedConvert.ToBoolean(val);
					// The hand cursor is set only when click events are enabled and the control
					// exists.
					if (m_sendEventOnClick && Control != null)
						Control.Cursor = Design.HdpiCursor.SystemHandCursor;
					break;
                case "formatAsFirmware":
                    m_formatAsFirmware = GuardedConvert.ToBoolean(val);
                    break;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DynLabelBase class
        /// </summary>
        public DynLabelBase(T control)
        {
            m_control = control;
            DControl.Click += new EventHandler(DControl_Click);
        }


        /// <summary>
        /// Initializes a new instance of the DynLabelBase class
        /// </summary>
        public DynLabelBase()
        {
            m_control = new T();
            DControl.Click += new EventHandler(DControl_Click);
        }


        void DControl_Click(object sender, EventArgs e)
        {
			// A click only produces a value-changed event when the "sendeventonclick" attribute
			// was true.
			if (!m_sendEventOnClick)
				return;
			SendEventValueChanged();
		}
        #endregion

        public override void Reset()
        {
            base.Reset ();
            // DefaultValue takes precedence and is written straight to Text. The static text goes
            // through ValueString instead, which also clears the multiple flag and sets the state
            // to Loaded.
            if (!String.IsNullOrEmpty(DefaultValue))
                DControl.Text = DefaultValue;
            else if (m_text.Length > 0)
                ValueString = m_text;
        }
    } //class DynLabel 
} //namespace Britetec.VidosLite.ConfigManager.DynLayout
