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
    /// Each end is a flow panel, so MainNavigation orders the items by their child index.
    /// </summary>
    public class TopMenu : UserControl, INavMenu
    {
        public static TopMenu TopMenuControl;

        public DevSysMonitorControl m_devSysMonitorControl;

        private readonly Dictionary<string, ListItem> m_items = new Dictionary<string, ListItem>();
        private readonly FlowLayoutPanel m_left = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, Margin = Padding.Empty, Padding = Padding.Empty };
        private readonly FlowLayoutPanel m_right = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = Padding.Empty, Padding = Padding.Empty };

        public TopMenu(Dictionary<string, MenuInfo> topMenu, Dictionary<string, MenuInfo> centerMenu, Dictionary<string, MenuInfo> bottomMenu)
        {
            SuspendLayout();
            BackColor = ListViewItemStyle.DarkColorTable[0][0][0];
            Dock = DockStyle.Top;
            Height = WinUtil.REM_3_0;

            CreateItems(topMenu, m_left);
            CreateItems(centerMenu, m_left);
            CreateItems(bottomMenu, m_right);

            m_devSysMonitorControl = new DevSysMonitorControl(CustomBorder.BorderStyleEn.None, false, false, true);
            m_devSysMonitorControl.Dock = DockStyle.Right;
            Controls.Add(m_left);
            Controls.Add(m_right);
            Controls.Add(m_devSysMonitorControl);
            ResumeLayout();

            TopMenuControl = this;
            UpdateSize();
        }

        private void CreateItems(Dictionary<string, MenuInfo> menu, FlowLayoutPanel panel)
        {
            foreach (KeyValuePair<string, MenuInfo> entry in menu)
            {
                ListItem item = CreateItem(entry.Key, entry.Value);
                item.ExpandDir = ListItem.ExpandDirection.Down;
                item.m_orientation = Orientation.Horizontal;
                item.Margin = Padding.Empty;
                panel.Controls.Add(item);
            }
        }

        private IEnumerable<ListItem> BarItems
        {
            get { return m_left.Controls.OfType<ListItem>().Concat(m_right.Controls.OfType<ListItem>()); }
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
            get { return BarItems.Where(i => i.Visible).Sum(i => i.Width) + m_devSysMonitorControl.Width; }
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
            foreach (ListItem item in BarItems)
                item.Visible = true;
            UpdateSize();
        }

        /// <summary>
        /// Gives every item the bar's height; the flow panels place them.
        /// </summary>
        public void UpdateSize()
        {
            SuspendLayout();
            foreach (ListItem item in BarItems)
                item.Height = Height;
            ResumeLayout();
        }
    }
}
