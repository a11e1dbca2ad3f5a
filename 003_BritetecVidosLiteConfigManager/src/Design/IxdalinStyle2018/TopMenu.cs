using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Horizontal navigation bar: the items of the top menu on the left, those of the centre menu
    /// after them, those of the bottom menu at the right end, and the device monitor beside them.
    /// Sub-menus open from their item. The bar that exists last is reachable as TopMenuControl.
    /// </summary>
    public class TopMenu : UserControl, INavMenu
    {
        public static TopMenu TopMenuControl;

        public DevSysMonitorControl m_devSysMonitorControl;

        private readonly Dictionary<string, ListItem> m_items = new Dictionary<string, ListItem>();
        private readonly List<ListItem> m_leftItems = new List<ListItem>();
        private readonly List<ListItem> m_rightItems = new List<ListItem>();

        public TopMenu(Dictionary<string, MenuInfo> topMenu, Dictionary<string, MenuInfo> centerMenu, Dictionary<string, MenuInfo> bottomMenu)
        {
            SuspendLayout();
            BackColor = ListViewItemStyle.DarkColorTable[0][0][0];
            Dock = DockStyle.Top;
            Height = WinUtil.REM_3_0;

            m_leftItems.AddRange(CreateItems(topMenu));
            m_leftItems.AddRange(CreateItems(centerMenu));
            m_rightItems.AddRange(CreateItems(bottomMenu));

            m_devSysMonitorControl = new DevSysMonitorControl(CustomBorder.BorderStyleEn.None, false, false, true);
            m_devSysMonitorControl.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            Controls.Add(m_devSysMonitorControl);
            ResumeLayout();

            TopMenuControl = this;
            UpdateSize();
        }

        private IEnumerable<ListItem> CreateItems(Dictionary<string, MenuInfo> menu)
        {
            List<ListItem> created = new List<ListItem>();
            foreach (KeyValuePair<string, MenuInfo> entry in menu)
            {
                ListItem item = CreateItem(entry.Key, entry.Value);
                item.ExpandDir = ListItem.ExpandDirection.Down;
                item.m_orientation = Orientation.Horizontal;
                Controls.Add(item);
                created.Add(item);
            }
            return created;
        }

        private ListItem CreateItem(string key, MenuInfo info)
        {
            ListItem item = new ListItem(info.Text, ListViewItemStyle.ItemTypeEnum.Item, info.Icon)
            {
                Name = key,
                Theme = info.Theme,
            };
            m_items[key] = item;
            if (info.SubMenu != null)
            {
                foreach (KeyValuePair<string, MenuInfo> sub in info.SubMenu)
                {
                    ListItem subItem = CreateItem(sub.Key, sub.Value);
                    subItem.ExpandDir = sub.Value.ExpandDirection;
                    item.AddItem(subItem, WinUtil.REM(16));
                }
            }
            return item;
        }

        public int MaxWidth
        {
            get { return m_leftItems.Concat(m_rightItems).Where(i => i.Visible).Sum(i => i.Width) + m_devSysMonitorControl.Width; }
        }

        public ExpandedState ExpandedState
        {
            get { return ExpandedState.Expanded; }
        }

        public Dictionary<string, ListItem> Items
        {
            get { return m_items; }
        }

        /// <summary>
        /// Shows the bar's own items again after they were hidden.
        /// </summary>
        public void ShowItems()
        {
            foreach (ListItem item in m_leftItems.Concat(m_rightItems))
                item.Visible = true;
            UpdateSize();
        }

        /// <summary>
        /// Lays the visible items out from the left and from the right end.
        /// </summary>
        public void UpdateSize()
        {
            SuspendLayout();
            int x = 0;
            foreach (ListItem item in m_leftItems.Where(i => i.Visible))
            {
                item.SetBounds(x, 0, item.Width, Height);
                x += item.Width;
            }
            int right = Width - m_devSysMonitorControl.Width;
            m_devSysMonitorControl.SetBounds(right, 0, m_devSysMonitorControl.Width, Height);
            foreach (ListItem item in Enumerable.Reverse(m_rightItems).Where(i => i.Visible))
            {
                right -= item.Width;
                item.SetBounds(right, 0, item.Width, Height);
            }
            ResumeLayout();
        }

        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            if (m_devSysMonitorControl != null)
                UpdateSize();
        }
    }
}
