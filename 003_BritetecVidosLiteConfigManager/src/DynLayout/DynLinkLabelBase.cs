/*
 * Defines a link-label dynamic control as a generic base with a Forms variant and a web variant.
 * Its value is a "text|link" string: the text is shown and the link is stored on the control. A
 * click marks the link as visited, tries to open it with Process.Start and, when enabled, raises a
 * value-changed event. SetAttribute applies size, font, colour, text, click and padding settings.
 * GetClassInfo registers the name "linklabel", and Reset restores DefaultValue or else the static
 * text.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Represents a dynamically created link label
    /// </summary>
    public class WebDynLinkLabel : DynLinkLabelBase<WebDynLinkLabelControl>
    {
        /// <summary>
        /// Runs the parameterless base constructor, which creates a WebDynLinkLabelControl through
        /// new T().
        /// </summary>
        public WebDynLinkLabel()
        {
        }
    }

    /// <summary>
    /// Represents a dynamically created link label
    /// </summary>
    public class FormsDynLinkLabel : DynLinkLabelBase<DynLinkLabelControl>
    {
        /// <summary>
        /// Initializes a new instance of the DynLinkLabel class
        /// </summary>
        public FormsDynLinkLabel() : this(new DynLinkLabelControl())
        {

        }

        /// <summary>
        /// Initializes a new instance of the DynLinkLabel class
        /// </summary>
        /// <param name="control">The control to use</param>
        public FormsDynLinkLabel(DynLinkLabelControl control) : base(control)
        {
        }
    } //class DynLinkLabel

    /// <summary>
    /// Represents a dynamically created link label
    /// </summary>
    public class DynLinkLabelBase<T> : DynControl<Object> where T : class, ILinkLabel, new()
    {
        #region Controls

        /// <summary>
        /// The 'as' cast yields null if m_control is not a T; both constructors store a T.
        /// </summary>
        public T DControl { get { return m_control as T; } }

        #endregion

        #region Value Assignment

        /// <summary>
        /// Holds the text part of the last value assigned through ValueString.
        /// </summary>
        private string m_svcValue = "";
        /// <summary>
        /// Raw "text" attribute, which may include "|link", replayed by Reset.
        /// </summary>
        private string m_text = "";
        private bool m_sendEventOnClick = false;

        #endregion

        #region Implementation of Abstract Members

        public override String ValueString
        {
            get
            {
                // Returns the shown text only, so after assigning "Docs|x" the getter gives "Docs"
                // and not the link.
                return DControl.Text;
            }
            set
            {
                // Expects "text|link"; a value with no '|' gets an empty link, and this includes
                // the "text" attribute path.
                String[] value2 = value.Split('|');
                // Split breaks at every '|'. For "a|b|c", the text is "a", the link is "b", and
                // "c" is dropped.
                m_svcValue = value2[0];
                m_multipleValue = false;
                DControl.Text = m_svcValue;
                DControl.HyperLink = value2.Length > 1 ? value2[1] : "";
                SetState(ControlState.Loaded);
            }
        }

        public override Boolean MultipleValue
        {
            get
            {
                return m_multipleValue;
            }
            set
            {
                // Whatever is assigned, the flag becomes true and the multiple-value text is
                // shown; the link is left as it was.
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
        /// This cache exists once per closed generic type, so the web and Forms variants each build
        /// their own ClassInfo.
        /// </summary>
        private static ClassInfo m_classInfo;
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("linklabel");
                m_classInfo.createWebControl = delegate (Attributes a) { return new WebDynLinkLabel(); };
                // Only the Forms factory passes the attributes on, so that the width is applied
                // when the control is built.
                m_classInfo.createControl = delegate (Attributes a) { return new FormsDynLinkLabel(new DynLinkLabelControl(a)); };
                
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
                case "forecolor":
                    if (Control != null)
                        Control.ForeColor = Color.FromArgb(DynLayoutTools.ToIntFromHex(val));
                    break;
                case "text":
                    m_text = val;
                    // The value goes through ValueString, so a "text|link" attribute sets both the
                    // text and the link.
                    ValueString = val;
                    break;
                case "sendeventonclick":
                    m_sendEventOnClick = GuardedConvert.ToBoolean(val);
                    break;
                case "textPadding":
                    // The web control's TextPadding setter does nothing.
                    DControl.TextPadding = GuardedConvert.ToBoolean(val);
                    break;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DynLinkLabelBase class
        /// </summary>
        public DynLinkLabelBase(T control)
        {
            m_control = control;
            DControl.Click += new EventHandler(DControl_Click);
        }


        /// <summary>
        /// Initializes a new instance of the DynLinkLabelBase class
        /// </summary>
        public DynLinkLabelBase()
        {
            m_control = new T();
            DControl.Click += new EventHandler(DControl_Click);
        }

        
        void DControl_Click(object sender, EventArgs e)
        {
            // The control is marked visited before the attempt to open the link.
            DControl.LinkVisited = true;
            try
            {
                // Process.Start throws on an empty or null HyperLink, and any such exception is
                // swallowed so that the optional event below still fires.
                Process.Start(DControl.HyperLink);
            }
            catch { }
            if (!m_sendEventOnClick)
                return;
            SendEventValueChanged();
		}
        #endregion

        public override void Reset()
        {
            base.Reset ();
            // DefaultValue replaces only the text and leaves the link as it was; the m_text path
            // sets both again through ValueString.
            if (!String.IsNullOrEmpty(DefaultValue))
                DControl.Text = DefaultValue;
            else if(m_text.Length > 0)
                ValueString = m_text;
        }
   } //class DynLinkLabel 
} //namespace Britetec.VidosLite.ConfigManager.DynLayout
