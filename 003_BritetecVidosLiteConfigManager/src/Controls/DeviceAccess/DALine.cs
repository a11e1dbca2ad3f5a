/*
 * Shows one row of the device-access grid: a name label and up to 32 permission cells, one per
 * column. SetRow must run first; it builds lookups between permission types and their
 * one-character values from DAAdditions.GetDBValue, then sets each cell from the character at its
 * column's SaveId position in the row's permission string. GetLineData writes the cells back into
 * that string. A right-click on the label applies a chosen permission to every cell in the row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls.DeviceAccess
{
    public partial class DALine : UserControl
    {
        List<DAAdditions.PermissionType> m_permissions = new List<DAAdditions.PermissionType>();
        /// <summary>
        /// Character to permission, used by SetRow to read the row string; the reverse map below
        /// serves GetLineData.
        /// </summary>
        Dictionary<Char, DAAdditions.PermissionType> m_perm_ValuePerm;
        Dictionary<DAAdditions.PermissionType, Char> m_perm_PermValue;

        /// <summary>
        /// GetLineData updates this object's Permission string in place and returns the same
        /// object.
        /// </summary>
        DALineData m_lineData;

        public override String Text
        {
            get
            {
                return m_label.Text;
            }
        }
        /// <summary>
        /// Slot i holds the cell of the i-th column in ascending key order; unused slots stay null
        /// and every loop here skips them.
        /// </summary>
        DAPermissionChecker[] m_checkers = new DAPermissionChecker[32];
        /// <summary>
        /// Menu position i uses handler i, so the label menu covers at most five permissions.
        /// </summary>
        EventHandler[] m_EventHandlers = new EventHandler[5];

        public DALine()
        {
            InitializeComponent();

            m_EventHandlers[0] = new EventHandler(PermissionItem0_Click);
            m_EventHandlers[1] = new EventHandler(PermissionItem1_Click);
            m_EventHandlers[2] = new EventHandler(PermissionItem2_Click);
            m_EventHandlers[3] = new EventHandler(PermissionItem3_Click);
            m_EventHandlers[4] = new EventHandler(PermissionItem4_Click);
            
            m_label.ToolTipActive = true;
        }

        public void SetRow(DALineData lineData, Dictionary<int, DAColumnData> xValues, List<DAAdditions.PermissionType> permissions)
        {
            m_permissions = permissions;
            m_label.Text = lineData.Name;
            m_lineData = lineData;
            m_perm_ValuePerm = new Dictionary<Char, DAAdditions.PermissionType>();
            m_perm_PermValue = new Dictionary<DAAdditions.PermissionType, Char>();
            foreach (DAAdditions.PermissionType permission in m_permissions)
            {
                Char perm2Value = DAAdditions.GetDBValue(permission);
                // Add throws if two permissions share a character value.
                m_perm_ValuePerm.Add(perm2Value, permission);
                m_perm_PermValue.Add(permission, perm2Value);
            }
            // This is the same ascending order DeviceAccess uses for its headers, so slot i lines
            // up with header i.
            List<int> sortedKeys = SortedKeys(xValues);
            for (int i = 0; i < sortedKeys.Count && i < 32; i++)
            {
                // SaveId is 1-based: SaveId 3 reads index 2, so the string must be at least as
                // long as the largest SaveId.
                Char activePermValue = lineData.Permission[xValues[sortedKeys[i]].SaveId - 1];
                m_checkers[i] = new DAPermissionChecker();
                m_checkers[i].SaveId = xValues[sortedKeys[i]].SaveId;
                // With 21-pixel cells this gives x = 300, 321, 342 and so on, right of the label
                // area.
                m_checkers[i].Location = new Point(300 + i * m_checkers[i].Width, 0);
                // Set before SelectedPermission: the setter fills the cell's menu and picks the
                // first entry as a default, which the next line replaces.
                m_checkers[i].Permissions = permissions;
                // A character that matches none of the permissions makes this lookup throw
                // KeyNotFoundException.
                m_checkers[i].SelectedPermission = m_perm_ValuePerm[activePermValue];
                Controls.Add(m_checkers[i]);
            }
        }

        private List<int> SortedKeys(Dictionary<int, string> dictionary)
        {
            List<int> keyList = new List<int>();
            foreach (int key in dictionary.Keys)
            {
                keyList.Add(key);
            }
            keyList.Sort();
            return keyList;
        }

        private List<int> SortedKeys(Dictionary<int, DAColumnData> dictionary)
        {
            List<int> keyList = new List<int>();
            foreach (int key in dictionary.Keys)
            {
                keyList.Add(key);
            }
            keyList.Sort();
            return keyList;
        }

        private List<int> SortedKeys(Dictionary<int, DALineData> dictionary)
        {
            List<int> keyList = new List<int>();
            foreach (int key in dictionary.Keys)
            {
                keyList.Add(key);
            }
            keyList.Sort();
            return keyList;
        }

        private void m_label_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                ContextMenu contextMenu = new ContextMenu();
                for (int i = 0; i < m_permissions.Count; i++)
                {
                    MenuItem menuItem = new MenuItem(DAAdditions.GetText(m_permissions[i]), new EventHandler(m_EventHandlers[i]));
                    contextMenu.MenuItems.Add(menuItem);
                }
                contextMenu.Show(this, e.Location);
            }
        }

        private void PermissionItem0_Click(object sender, EventArgs e)
        {
            SetPermission(m_permissions[0]);
        }

        private void PermissionItem1_Click(object sender, EventArgs e)
        {
            SetPermission(m_permissions[1]);
        }

        private void PermissionItem2_Click(object sender, EventArgs e)
        {
            SetPermission(m_permissions[2]);
        }

        private void PermissionItem3_Click(object sender, EventArgs e)
        {
            SetPermission(m_permissions[3]);
        }

        private void PermissionItem4_Click(object sender, EventArgs e)
        {
            SetPermission(m_permissions[4]);
        }

        private void SetPermission(DAAdditions.PermissionType permission)
        {
            for (int i = 0; i < m_checkers.Length; i++)
            {
                SetPermission(permission, i);
            }
        }

        public void SetPermission(DAAdditions.PermissionType permission, int checkerID)
        {
            // checkerID must be 0 to 31; a null slot means the row has fewer columns, so nothing
            // changes.
            if (m_checkers[checkerID] != null)
            {
                m_checkers[checkerID].SelectedPermission = permission;
            }
        }

        public DALineData GetLineData()
        {
            // Starting from the current string keeps positions without a cell unchanged.
            char[] permChars = m_lineData.Permission.ToCharArray();
            foreach (DAPermissionChecker checker in m_checkers)
            {
                if (checker != null)
                {
                    // This is the same 1-based position SetRow read from: SaveId 3 writes index 2.
                    permChars[checker.SaveId - 1] = m_perm_PermValue[checker.SelectedPermission];
                }
            }
            m_lineData.Permission = new String(permChars);
            return m_lineData;
        }
    }
}
