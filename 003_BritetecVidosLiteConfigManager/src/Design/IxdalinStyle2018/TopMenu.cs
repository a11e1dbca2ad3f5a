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
        private ExpandedState m_state = ExpandedState.Expanded;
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
                Selectable = info.Selectable,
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
            get { return BarItems.Where(i => i.Visible).Sum(i => TextWidth(i)) + m_devSysMonitorControl.Width; }
        }

        public ExpandedState ExpandedState
        {
            get { return m_state; }
        }

        // The built-in size of an item, as MainNavigation.SetText gives it: icon, text and padding.
        private static int TextWidth(ListItem item)
        {
            return WinUtil.REM_3_0 + TextRenderer.MeasureText(item.Text, item.Font).Width + item.Style.PaddingContent.Left + item.Style.PaddingContent.Right;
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
        /// Gives every item the bar's height and its built-in width; the flow panels place them.
        /// Where the texts do not fit beside the device monitor, the bar is folded to its icons
        /// as the vertical bar folds (the text shows as the tooltip).
        /// </summary>
        public void UpdateSize()
        {
            SuspendLayout();
            m_state = MaxWidth > Width ? ExpandedState.Collapsed : ExpandedState.Expanded;
            foreach (ListItem item in BarItems)
            {
                item.LeftIconOnly = m_state == ExpandedState.Collapsed;
                item.Size = new System.Drawing.Size(item.LeftIconOnly ? ListItem.CollapsedWidth : TextWidth(item), Height);
            }
            ResumeLayout();
        }

        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            if (m_devSysMonitorControl != null)
                UpdateSize();
        }

        // Items count in MaxWidth only while shown, so the bar is sized again once the window shows.
        protected override void OnVisibleChanged(System.EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (m_devSysMonitorControl != null)
                UpdateSize();
        }
    }
}
