using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls.Web
{
    /// <summary>
    /// A web Control that keeps an IDynControl reference, which callers can set but cannot read
    /// back.
    /// </summary>
    public class WebUserControl : Control
    {
        /// <summary>
        /// Assigned only through the write-only IDynControl property.
        /// </summary>
        private IDynControl m_iDynControl;
        public IDynControl IDynControl
        {
            set
            {
                m_iDynControl = value;
            }
        }
    }
}
