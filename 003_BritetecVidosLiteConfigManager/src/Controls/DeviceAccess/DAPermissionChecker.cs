/*
 * A 21-pixel panel shows one permission choice as its background colour and lets the user change
 * it. A left click advances to the next entry in the permission list; a right click opens a menu
 * of all entries. Assigning Permissions builds that menu and, if nothing is selected yet, picks
 * the first entry. Every real change of SelectedPermission recolours the panel and raises the
 * static ValueChanged event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls.DeviceAccess
{
    public partial class DAPermissionChecker : Panel
    {
        public delegate void ValueChangedEvent(DAPermissionChecker sender);
        /// <summary>
        /// Because the event is static, one subscription hears changes from every checker; the
        /// sender argument tells which cell changed.
        /// </summary>
        public static event ValueChangedEvent ValueChanged;

        /// <summary>
        /// Menu entry i runs handler i and sets permission i, so at most five permissions can be
        /// listed.
        /// </summary>
        EventHandler[] m_EventHandlers = new EventHandler[5];
        List<DAAdditions.PermissionType> m_permissions = new List<DAAdditions.PermissionType>();
        DAAdditions.PermissionType m_selectedPermission = DAAdditions.PermissionType.unknown;
        ContextMenu m_contextMenu = new ContextMenu();
        /// <summary>
        /// Stays -1 until the owner sets it; the owning row uses SaveId minus one as the index into
        /// its permission string.
        /// </summary>
        private int m_saveId = -1;

        public int SaveId
        {
            get { return m_saveId; }
            set { m_saveId = value; }
        }

        public List<DAAdditions.PermissionType> Permissions
        {
            set
            {
                m_permissions = value;
                // Only the first assignment picks a default, and at that point the list must not
                // be empty.
                if (SelectedPermission == DAAdditions.PermissionType.unknown)
                {
                    SelectedPermission = m_permissions[0];
                }
                SetupContextMenu();
            }
        }

        public DAAdditions.PermissionType SelectedPermission
        {
            get
            {
                return m_selectedPermission;
            }
            set
            {
                // Assigning the current value does nothing, so there is no colour update and no
                // event.
                if (m_selectedPermission != value)
                {
                    m_selectedPermission = value;
                    BackColor = DAAdditions.GetColor(value);
                    if (ValueChanged != null)
                    {
                        ValueChanged(this);
                    }
                }
            }
        }

        public DAPermissionChecker()
        {
            InitializeComponent();

            m_EventHandlers[0] = new EventHandler(PermissionItem0_Click);
            m_EventHandlers[1] = new EventHandler(PermissionItem1_Click);
            m_EventHandlers[2] = new EventHandler(PermissionItem2_Click);
            m_EventHandlers[3] = new EventHandler(PermissionItem3_Click);
            m_EventHandlers[4] = new EventHandler(PermissionItem4_Click);
        }

        private void DAPermissionChecker_MouseDown(object sender, MouseEventArgs e)
        {
            // Without a list there is no menu and nothing to cycle through.
            if (m_permissions.Count == 0)
            {
                return;
            }

            if (e.Button == MouseButtons.Right)
            {
                m_contextMenu.Show(this, e.Location);
            }
            else if (e.Button == MouseButtons.Left)
            {
                // Finds the current entry's index; if it is not in the list, the loop ends at
                // Count. With three entries, index 1 moves to 2, and index 2 wraps to 0 via (2 +
                // 1) % 3.
                int selIndex = 0;
                while (selIndex < m_permissions.Count)
                {
                    if (SelectedPermission == m_permissions[selIndex])
                    {
                        break;
                    }
                    selIndex++;
                }
                SelectedPermission = m_permissions[(selIndex + 1) % m_permissions.Count];
            }
        }

        void SetupContextMenu()
        {
            // Cleared first so that reassigning Permissions replaces the entries rather than
            // adding to them.
            m_contextMenu.MenuItems.Clear();
            for (int i = 0; i < m_permissions.Count; i++)
            {
                MenuItem menuItem = new MenuItem(DAAdditions.GetText(m_permissions[i]), new EventHandler(m_EventHandlers[i]));
                m_contextMenu.MenuItems.Add(menuItem);
            }
        }

        private void PermissionItem0_Click(object sender, EventArgs e)
        {
            SelectedPermission = m_permissions[0];
        }

        private void PermissionItem1_Click(object sender, EventArgs e)
        {
            SelectedPermission = m_permissions[1];
        }

        private void PermissionItem2_Click(object sender, EventArgs e)
        {
            SelectedPermission = m_permissions[2];
        }

        private void PermissionItem3_Click(object sender, EventArgs e)
        {
            SelectedPermission = m_permissions[3];
        }

        private void PermissionItem4_Click(object sender, EventArgs e)
        {
            SelectedPermission = m_permissions[4];
        }
    }
}
