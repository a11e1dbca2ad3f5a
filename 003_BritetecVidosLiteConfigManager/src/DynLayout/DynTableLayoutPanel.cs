namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Implements the factory tag - contains the DynTableLayoutPanelControl
    /// </summary>
    public class DynTableLayoutPanel : TableLayoutPanel<DynTableLayoutPanelControl>
    {
        public DynTableLayoutPanel() : this(null)
        {
        }
        /// <summary>
        /// Links the inner control back to this tag so it can read the Header setting; the control
        /// needs this before any method that reads Header runs.
        /// </summary>
        public DynTableLayoutPanel(Attributes attributes = null ) : base(attributes)
        {
            DControl.DynTableLayoutPanel = this;
        }
    }
}
