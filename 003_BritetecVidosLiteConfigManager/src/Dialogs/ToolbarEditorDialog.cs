/*
 * Lets the user pick which navigation actions appear on the toolbar and in what order, for the
 * user toolbar or, when the constructor flag is set, the expert toolbar. The constructor builds
 * one icon per navbar item, then InitListViews fills the available and shown lists, ordering shown
 * items by their position in the stored config string. The arrow buttons move items between and
 * within the two lists, and any move or Default enables OK. OK stores the shown items' keys joined
 * by '|' at the config path for the current mode and asks MainNavigation to reapply visibility.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public partial class ToolbarEditorDialog : Design.IxdalinStyle2018.IxdalinForm
    {
        MainNavigation m_mainNav;
        bool m_expert;


        /// <summary>
        /// Looks up the translation of text under the ToolbarEditorDialog context; every caption
        /// set in the constructor goes through it.
        /// </summary>
        string tr(string text) { return Translator.Translate("ToolbarEditorDialog", text); }

        ColumnHeader m_listViewShowedActionsColumnHeader;
        ColumnHeader m_listViewAvailableActionsColumnHeader;

        #region m_buttonUp_Click m_buttonLeft_Click m_buttonDown_Click m_buttonRight_Click

        private void m_buttonDown_Click(object sender, EventArgs e)
        {
            // Nothing happens when no item is selected or when the selected item is already the
            // last one.
            if (m_listViewShowedActions.SelectedItems.Count == 0) return;

            if (m_listViewShowedActions.SelectedItems[0].Index == m_listViewShowedActions.Items.Count - 1) return;

            // The target index is taken before Remove: with [a,b,c] and b selected it is 2,
            // removal leaves [a,c], and inserting at 2 gives [a,c,b].
            int currentIdx = m_listViewShowedActions.SelectedItems[0].Index + 1;

            ListViewItem item = m_listViewShowedActions.SelectedItems[0];

            m_listViewShowedActions.SelectedItems[0].Remove();
            m_listViewShowedActions.Items.Insert(currentIdx, item);

            EnableButons();
        }

        private void m_buttonUp_Click(object sender, EventArgs e)
        {
            if (m_listViewShowedActions.SelectedItems.Count == 0) return;

            if (m_listViewShowedActions.SelectedItems[0].Index == 0) return;

            // With [a,b,c] and b selected the target is 0; removal leaves [a,c] and inserting at 0
            // gives [b,a,c]. The first item is excluded above, so the index never goes negative.
            int currentIdx = m_listViewShowedActions.SelectedItems[0].Index - 1;

            ListViewItem item = m_listViewShowedActions.SelectedItems[0];

            m_listViewShowedActions.SelectedItems[0].Remove();
            m_listViewShowedActions.Items.Insert(currentIdx, item);

            EnableButons();
        }

        private void m_buttonLeft_Click(object sender, EventArgs e)
        {
            if (m_listViewShowedActions.SelectedItems.Count == 0) return;

            ListViewItem item = m_listViewShowedActions.SelectedItems[0];

            m_listViewShowedActions.SelectedItems[0].Remove();

            // An item whose Tag is null is taken off the shown list without being added back to
            // the available list.
            if (item.Tag != null)
                m_listViewAvailableActions.Items.Add(item);

            EnableButons();
        }

        private void m_buttonRight_Click(object sender, EventArgs e)
        {
            if (m_listViewAvailableActions.SelectedItems.Count == 0) return;

            ListViewItem item = m_listViewAvailableActions.SelectedItems[0];

            m_listViewAvailableActions.SelectedItems[0].Remove();

            // Inserting at Count appends the item to the end of the shown list.
            m_listViewShowedActions.Items.Insert(m_listViewShowedActions.Items.Count, item);

            EnableButons();
        }

        #endregion

        #region m_buttonDefault_Click m_buttonOK_Click

        private void m_buttonDefault_Click(object sender, EventArgs e)
        {
            List<string> showedItems = new List<string>();
            List<string> availableItems = new List<string>();

            // Expert defaults show nothing and offer every expert item; user defaults show the
            // items in UserItemsNavBarDefault and offer the rest, both in UserItemsNavBar order.
            if (m_expert)
                availableItems.AddRange(MainNavigation.ExpertItemsNavBar);
            else
            {
                foreach (string item in MainNavigation.UserItemsNavBar)
                {
                    if (MainNavigation.UserItemsNavBarDefault.Contains(item))
                        showedItems.Add(item);
                    else
                        availableItems.Add(item);
                }
            }

            // InitListViews still orders shown items by the stored config string, so default items
            // that are already stored keep their stored positions.
            InitListViews(availableItems, showedItems);

            EnableButons();
        }

        private void m_buttonOK_Click(object sender, EventArgs e)
        {
            // Save runs before Close, so the config is written and the navigation refreshed before
            // the dialog goes away.
            Save();
            Close();
        }

        #endregion


        /// <summary>
        /// Maps each navbar item key to its image index in m_imageList16x16; the constructor adds
        /// images and map entries in the same loop, so the two stay in step.
        /// </summary>
        Dictionary<string, int> m_iconMap = new Dictionary<string, int>();
        ImageList m_imageList16x16 = new ImageList();

        /// <summary>
        /// Fixed leading part of the user-mode stored string: GetItems prepends it on save and
        /// InitListViews strips it before splitting on load.
        /// </summary>
        string m_dbItemsPrefix = "network|separator|devices|separator|system|separator|save|reload";
        public ToolbarEditorDialog(MainNavigation mainNav, bool expert = false)
        {
            InitializeComponent();

            this.Icon = IconManager.CmIcon;

            m_expert = expert;
            m_mainNav = mainNav;

            BackColor = ColorScheme.DialogBackgroundColor;

            TopMost = true;

            MinimumSize = Size;

            Text = tr("Toolbar Settings");

            m_labelAvailableActions.Text = tr("Available actions");
            m_labelShowedActions.Text = tr("Showed actions");

            m_buttonDefault.Text = tr("Default");
            m_buttonOK.Text = tr("OK");
            m_buttonCancel.Text = tr("Cancel");

            int index = 0;
            foreach (var item in m_expert ? MainNavigation.ExpertItemsNavBar : MainNavigation.UserItemsNavBar)
            {
                // Icons are requested at 24x24; the ImageList scales them to its ImageSize, which
                // is left at the default 16x16.
                m_imageList16x16.Images.Add(mainNav.GetIcon(item, 24, 24));
                m_iconMap.Add(item, index++);
            }

            m_listViewAvailableActions.SmallImageList = m_imageList16x16;
            m_listViewShowedActions.SmallImageList = m_imageList16x16;

            // The initial split comes from MainNavigation's visible-item lists; the order of the
            // shown list then follows the stored config.
            InitListViews(GetUnusedFromConfig(), GetUsedFromConfig());
        }

        private void InitListViews(List<string> itemsNotUsed, List<string> itemsUsed)
        {
            // Reads the stored order for the current mode and removes the user-mode prefix before
            // splitting on '|', so a stored value of prefix|x|y yields ["", x, y].
            string [] strings = Config.GetValue(Config.ConfigFile.AppConfig, m_expert ? "/config/ConfigManager/MainWindow/ToolBarExpert" : "/config/ConfigManager/MainWindow/ToolBar", "").Replace(m_dbItemsPrefix, "").Split("|".ToCharArray());
            
            m_listViewAvailableActions.Items.Clear();
            m_listViewShowedActions.Items.Clear();

            foreach (var itemNotUsed in itemsNotUsed)
            {
                ListViewItem item = null;

                if (m_iconMap.ContainsKey(itemNotUsed))
                {
                    item = new ListViewItem("  " + MainNavigation.GetItemText(itemNotUsed),
                        imageIndex: m_iconMap[itemNotUsed]);
                }
                else
                {
                    item = new ListViewItem("  " + MainNavigation.GetItemText(itemNotUsed));
                }

                item.Tag = itemNotUsed;
                m_listViewAvailableActions.Items.Add(item);
            }

            // Keys are the stored positions of the items, so the shown list keeps the stored
            // order; items not stored follow in itemsUsed order, and keys never collide.
            SortedList<int, string> sortedItemsShowed = new SortedList<int, string>();
            // For example, with strings ["", x, y] and itemsUsed [y, z, x]: y gets key 2, z is not
            // stored and gets 3 + 1 = 4, x gets key 1, so the list shows x, y, z.
            if ((strings != null) && (strings.Length > 0))
            {
                foreach (var itemShowed in itemsUsed)
                {
                    bool found = false;
                    for (int idx = 0; idx < strings.Length; idx++)
                        if (strings[idx] == itemShowed)
                        {
                            sortedItemsShowed.Add(idx, itemShowed);
                            found = true;
                            break;
                        }

                    if (!found)
                        sortedItemsShowed.Add(strings.Length + sortedItemsShowed.Count, itemShowed);
                }
            }
            else
            {
                int tmpI = 0;
                foreach (var itemShowed in itemsUsed)
                {
                    sortedItemsShowed.Add(tmpI, itemShowed);
                    tmpI++;
                }
            }

            foreach (var itemsUsedSorted in sortedItemsShowed)
            {
                ListViewItem item = null;

                if (m_iconMap.ContainsKey(itemsUsedSorted.Value))
                {
                    item = new ListViewItem("  " + MainNavigation.GetItemText(itemsUsedSorted.Value),
                        imageIndex: m_iconMap[itemsUsedSorted.Value]);
                }
                else
                {
                    item = new ListViewItem("  " + MainNavigation.GetItemText(itemsUsedSorted.Value));
                }

                item.Tag = itemsUsedSorted.Value;
                m_listViewShowedActions.Items.Add(item);
            }
        }


        /// <summary>
        /// Builds the value Save stores: each shown item's Tag in list order, joined by '|'. In
        /// user mode it starts with m_dbItemsPrefix, so shown items x and y give prefix|x|y; in
        /// expert mode with no shown items it is empty.
        /// </summary>
        private string GetItems()
        {
            StringBuilder sb = new StringBuilder();

            if (m_expert == false)
                sb.Append(m_dbItemsPrefix);

            foreach (ListViewItem item in m_listViewShowedActions.Items)
            {
                if (sb.Length > 0)
                    sb.Append("|");

                sb.Append(item.Tag.ToString());
            }

            return sb.ToString();
        }

        private void Save()
        {
            // Writes to the same mode-specific path InitListViews reads, then has MainNavigation
            // reapply visibility from the value just written.
            Config.SetValue(Config.ConfigFile.AppConfig, m_expert ? "/config/ConfigManager/MainWindow/ToolBarExpert" : "/config/ConfigManager/MainWindow/ToolBar", GetItems());
            m_mainNav.SetVisibleControlsFromConfig();
        }

        /// <summary>
        /// Returns the current mode's navbar items that are in MainNavigation's visible set, kept
        /// in navbar order; GetUnusedFromConfig returns the rest, so together they cover the navbar
        /// list.
        /// </summary>
        private List<string> GetUsedFromConfig()
        {
            if (m_expert)
            {
                return MainNavigation.ExpertItemsNavBar.Where(i => MainNavigation.ExpertItemsVisible.Contains(i)).ToList();
            }
            else
            {
                return MainNavigation.UserItemsNavBar.Where(i => MainNavigation.UserItemsVisible.Contains(i)).ToList();
            }
        }

        private List<string> GetUnusedFromConfig()
        {
            if (m_expert)
            {
                return MainNavigation.ExpertItemsNavBar.Where(i => !MainNavigation.ExpertItemsVisible.Contains(i)).ToList();
            }
            else
            {
                return MainNavigation.UserItemsNavBar.Where(i => !MainNavigation.UserItemsVisible.Contains(i)).ToList();
            }
        }

        private void EnableButons()
        {
            // OK starts disabled in the designer; each move and Default enable it, and nothing
            // disables it again.
            m_buttonOK.Enabled = true;
        }
    }
}
