/*
 * Holds the info message item to show, with no measuring, painting or event hookup. Init picks the
 * temporary item when its caption and message are both non-empty, and otherwise the parent tab
 * control's item.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using Britetec.VidosLite.ConfigManager.Controls.Forms;
    using Britetec.VidosLite.ConfigManager.Controls.Web;
    using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

    public class WebInfoMessageControl : WebUserControl, IInfoMessageControl
    {
        /// <summary>
        /// The getter has no fallback to the temporary item, so it returns null until Init or a
        /// caller assigns an item.
        /// </summary>
        public InfoMessageItem InfoMessageItem
        {
            get
            {
                return m_infoMessageItem;
            }
            set
            {
                m_infoMessageItem = value;
            }
        }

        public InfoMessageItem TmpImi
        {
            get
            {
                return m_tmpImi;
            }

            set
            {
                m_tmpImi = value;
            }
        }

        private InfoMessageItem m_tmpImi = new InfoMessageItem();
        private InfoMessageItem m_infoMessageItem;
        private IDynControl m_parent;

        public WebInfoMessageControl()
        {
        }

        public WebInfoMessageControl(IDynControl parent)
            : this()
        {
            m_parent = parent;
        }

        public void Reset()
        {
            // Clears every status flag on the owning dynamic control; without a parent it does
            // nothing.
            m_parent?.ClearStatus(ControlStatus.Any);
        }

        public void Init()
        {
            if (TmpImi.Caption.Length > 0 && TmpImi.Message.Length > 0)
            {
                InfoMessageItem = TmpImi;
            }
            else if (m_parent != null)
            {
                var logicDynTabPage = m_parent.Info.IDynParentControl;
                // The tab control's item is taken only when the parent chain provides a tab page
                // and that page's tab control has an item.
                if (logicDynTabPage != null && logicDynTabPage.DynTabControl.InfoMessageItem != null)
                {
                    InfoMessageItem = logicDynTabPage.DynTabControl.InfoMessageItem;
                }
            }
        }
    }
}
