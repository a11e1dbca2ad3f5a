/*
 * The web counterpart of the link label, built on the web TextBox and implementing ILinkLabel.
 * Only the hyperlink and the Minimum and Maximum values are actually stored. The other members
 * return fixed values and ignore whatever is assigned to them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Web;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class WebDynLinkLabelControl : Controls.Web.TextBox, ILinkLabel
    {
        /// <summary>
        /// Constructs a new LinkLabelControl
        /// </summary>
        public WebDynLinkLabelControl()
        {
        }

        /// <summary>
        /// The defaults are 0 and Decimal.MaxValue, and nothing in this class enforces them.
        /// </summary>
        private decimal m_min;
        private decimal m_max = Decimal.MaxValue;
        /// <summary>
        /// Starts out empty, whereas the Forms control's link starts out null.
        /// </summary>
        private String link = "";

        /// <summary>
        /// Gets/Sets minimum
        /// </summary>
        public Decimal Minimum { get { return m_min; } set { m_min = value; } }

        /// <summary>
        /// Gets/Sets maximum
        /// </summary>
        public Decimal Maximum { get { return m_max; } set { m_max = value; } }

        /// <summary>
        /// These getters return fixed values (null, Color.Black, ScrollBars.None), and these
        /// setters, along with those of LinkVisited and TextPadding, discard what they are given.
        /// </summary>
        public ContextMenu ContextMenu { get { return null; } set { } }
        public String HyperLink { get { return link; } set { link = value; } }
        public Boolean LinkVisited { set { } }
        public String Watermark { get { return null; } set { } }
        public Color BackColor { get { return Color.Black; } set { } }
        public ScrollBars ScrollBars { get { return ScrollBars.None; } set { } }
        public Boolean TextPadding { set { } }
    } //class WebDynLinkLabelControl
} //namespace Britetec.VidosLite.ConfigManager.DynLayout
