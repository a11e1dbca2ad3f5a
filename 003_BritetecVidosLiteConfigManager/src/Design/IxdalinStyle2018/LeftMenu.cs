using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// Vertical navigation bar, the twin of TopMenu: the items of the top and centre menus run
    /// down from the top, those of the bottom menu stand at the bottom end. The first item folds
    /// the bar to its icons and opens it again.
    /// </summary>
    public class LeftMenu : UserControl, INavMenu
    {
        public event Action collapsed;
        public event Action expanded;

        private readonly Dictionary<string, ListItem> m_items = new Dictionary<string, ListItem>();
        private readonly FlowLayoutPanel m_upper = NewPanel(DockStyle.Fill);
        private readonly FlowLayoutPanel m_lower = NewPanel(DockStyle.Bottom, true);
        private readonly ListItem m_toggle = new ListItem("", ListViewItemStyle.ItemTypeEnum.Item, "\uE181") { Selectable = false };
        private ExpandedState m_state = ExpandedState.Expanded;

        public LeftMenu(Dictionary<string, MenuInfo> topMenu, Dictionary<string, MenuInfo> centerMenu, Dictionary<string, MenuInfo> bottomMenu)
        {
            SuspendLayout();
            BackColor = ListViewItemStyle.DarkColorTable[0][0][0];
            Dock = DockStyle.Left;
            Width = MaxWidth;
            Controls.Add(m_upper);
            Controls.Add(m_lower);
            m_toggle.Theme = ListItem.ThemeEnum.Dark;
            m_toggle.Click += (s, e) => SetExpandedState(m_state == ExpandedState.Expanded ? ExpandedState.Collapsed : ExpandedState.Expanded);
            m_upper.Controls.Add(m_toggle);
            CreateItems(topMenu, m_upper);
            CreateItems(centerMenu, m_upper);
            CreateItems(bottomMenu, m_lower);
            ResumeLayout();
            UpdateSize();
        }

        private static FlowLayoutPanel NewPanel(DockStyle dock, bool autoSize = false)
        {
            return new FlowLayoutPanel { Dock = dock, AutoSize = autoSize, AutoSizeMode = AutoSizeMode.GrowAndShrink, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = Padding.Empty, Margin = Padding.Empty };
        }

        private void CreateItems(Dictionary<string, MenuInfo> menu, FlowLayoutPanel panel)
        {
            if (menu == null)
                return;
            foreach (KeyValuePair<string, MenuInfo> entry in menu)
            {
                panel.Controls.Add(CreateItem(entry.Key, entry.Value));
            }
        }

        private ListItem CreateItem(string key, MenuInfo info)
        {
            ListItem item = new ListItem(info.Text, ListViewItemStyle.ItemTypeEnum.Item, info.Icon)
            {
                Name = key,
                Theme = info.Theme,
                Selectable = info.Selectable,
                Margin = Padding.Empty,
                Width = MaxWidth,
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
            get { return WinUtil.REM(16); }
        }

        public ExpandedState ExpandedState
        {
            get { return m_state; }
        }

        public Dictionary<string, ListItem> Items
        {
            get { return m_items; }
        }

        /// <summary>
        /// Folds the bar to the width of its icons, or opens it to full width with the texts.
        /// </summary>
        public void SetExpandedState(ExpandedState state)
        {
            m_state = state;
            bool iconsOnly = state == ExpandedState.Collapsed;
            foreach (ListItem item in m_upper.Controls.OfType<ListItem>().Concat(m_lower.Controls.OfType<ListItem>()))
                item.LeftIconOnly = iconsOnly;
            UpdateSize();
            if (iconsOnly)
                collapsed?.Invoke();
            else
                expanded?.Invoke();
        }

        /// <summary>
        /// Shows the bar's own items again after they were hidden.
        /// </summary>
        public void ShowItems()
        {
            foreach (ListItem item in m_upper.Controls.OfType<ListItem>().Concat(m_lower.Controls.OfType<ListItem>()))
                item.Visible = true;
            UpdateSize();
        }

        /// <summary>
        /// Sets the width of the bar and its items. Where the items do not fit the bar's height, the bar is
        /// folded to its icons (the text shows as the tooltip) and the upper items run on in further columns.
        /// </summary>
        public void UpdateSize()
        {
            SuspendLayout();
            int upper = m_upper.Controls.OfType<ListItem>().Count(i => i.Visible);
            int perColumn = (Height - m_lower.Controls.OfType<ListItem>().Where(i => i.Visible).Sum(i => i.Height)) / m_toggle.Height;
            int columns = perColumn > 0 ? (upper + perColumn - 1) / perColumn : 1;
            bool iconsOnly = m_state == ExpandedState.Collapsed || columns > 1;
            m_upper.WrapContents = columns > 1;
            Width = iconsOnly ? ListItem.CollapsedWidth * Math.Max(1, columns) : MaxWidth;
            foreach (ListItem item in m_upper.Controls.OfType<ListItem>().Concat(m_lower.Controls.OfType<ListItem>()))
            {
                item.LeftIconOnly = iconsOnly;
                item.Width = iconsOnly ? ListItem.CollapsedWidth : Width;
            }
            ResumeLayout();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateSize();
        }

        // Items count only while shown, so the bar is sized again once the window shows.
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            UpdateSize();
        }
    }
}
