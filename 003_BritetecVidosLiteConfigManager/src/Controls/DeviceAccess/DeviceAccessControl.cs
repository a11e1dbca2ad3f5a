/*
 * Builds and edits a permission grid with user-group columns and device-input rows. SetTable
 * clears the old grid, then adds up to 32 vertical header labels and up to 200 DALine rows, each
 * given the same column dictionary, so header index i and cell slot i in every row refer to the
 * same column. Right-clicking a header remembers that label and offers a menu whose choice is
 * applied to that column in all rows. GetLineData gathers the edited rows. InitList,
 * GetDeviceNames and GetSortedUsers prepare the group list, the per-group inputs and the columns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls.DeviceAccess
{
    public partial class DeviceAccess : UserControl
    {
        /// <summary>
        /// Permission list from SetTable; menu position i applies entry i, so at most five entries
        /// fit the five handlers.
        /// </summary>
        List<DAAdditions.PermissionType> m_permissions = new List<DAAdditions.PermissionType>();
        Dictionary<int, DAColumnData> m_xValues = new Dictionary<int, DAColumnData>();
        /// <summary>
        /// Reverse of m_xValues, rebuilt on every SetTable call.
        /// </summary>
        Dictionary<DAColumnData, int> m_xValuesByName = new Dictionary<DAColumnData, int>();
        Dictionary<int, DALineData> m_yValues = new Dictionary<int, DALineData>();

        /// <summary>
        /// Header label i matches cell slot i in every DALine; CreateColumnHeader fills at most
        /// these 32 slots.
        /// </summary>
        SLabel[] m_labels = new SLabel[32];
        /// <summary>
        /// Rows are filled from slot 0 upward; CreateLines stops after 200.
        /// </summary>
        DALine[] m_lines = new DALine[10000];

        EventHandler[] m_EventHandlers = new EventHandler[5];
        /// <summary>
        /// This is the header last right-clicked; SetPermission looks up its index to know which
        /// column to change.
        /// </summary>
        SLabel m_contextMenuLabel = new SLabel();

        public DeviceAccess()
        {
            InitializeComponent();
            m_EventHandlers[0] = new EventHandler(PermissionItem0_Click);
            m_EventHandlers[1] = new EventHandler(PermissionItem1_Click);
            m_EventHandlers[2] = new EventHandler(PermissionItem2_Click);
            m_EventHandlers[3] = new EventHandler(PermissionItem3_Click);
            m_EventHandlers[4] = new EventHandler(PermissionItem4_Click);
            DAAdditions daAdditions = new DAAdditions();
            m_labelSelectDeviceGroup.Text = tr("Select device group:");
           
        }
        public ComboBox GroupSelector
        {
            get
            {
                return m_comboBoxSelectDeviceGroup;
            }
        }
        /// <summary>
        /// Falls back to the untranslated text when the translator throws or returns null, so a
        /// missing translation never blanks the label.
        /// </summary>
        private string tr(string text)
        {
            string translated = null;
            try
            {
                translated = Translator.Translate("DeviceAccess", text);
            }
            catch (Exception)
            {
            }
            if (translated == null)
            {
                return text;
            }
            else
            {
                return translated;
            }
        }
        

        /// <summary>
        /// Unhooks each header's MouseDown handler before disposing it, and sets every filled slot
        /// back to null so later loops see an empty grid.
        /// </summary>
        private void CleanControl()
        {
            m_xValues = new Dictionary<int, DAColumnData>();
            m_yValues = new Dictionary<int, DALineData>();
            m_permissions = new List<DAAdditions.PermissionType>();
            m_xValuesByName.Clear();
            for (int i = 0; i < m_labels.Length; i++)
            {
                if (m_labels[i] != null)
                {
                    m_labels[i].MouseDown -= ColumnHeader_MouseDown;
                    Controls.Remove(m_labels[i]);
                    m_labels[i].Dispose();
                    m_labels[i] = null;
                }
            }
            for (int i = 0; i < m_lines.Length; i++)
            {
                if (m_lines[i] != null)
                {
                    Controls.Remove(m_lines[i]);
                    m_lines[i].Dispose();
                    m_lines[i] = null;
                }
            }
        }

        /// <summary>
        /// Cleared before the new dictionaries are stored; CleanControl drops the old references
        /// rather than clearing them in place, because they may be the caller's own.
        /// </summary>
        public void SetTable(Dictionary<int, DAColumnData> xValues, Dictionary<int, DALineData> yValues, List<DAAdditions.PermissionType> permissions)
        {
            CleanControl();
            m_xValues = xValues;
            m_yValues = yValues;
            m_permissions = permissions;
            m_xValuesByName.Clear();
            foreach (int key in m_xValues.Keys)
            {
                // Dictionary.Add throws if two keys hold equal column data.
                m_xValuesByName.Add(m_xValues[key], key);
            }
            // Headers are built before lines because CreateLines reads m_labels[0] to size the
            // panel.
            this.CreateColumnHeader();
            this.CreateLines();
            m_captionPanel.SetPermissions(permissions);
        }

        private void CreateColumnHeader()
        {
            SuspendLayout();
            // Keys are sorted ascending; DALine.SetRow sorts the same dictionary the same way,
            // which keeps header index and cell slot aligned.
            List<int> sortedKeys = SortedKeys(m_xValues);
            for (int i = 0; i < sortedKeys.Count && i < 32; i++)
            {
                m_labels[i] = new SLabel();
                m_labels[i].Size = new System.Drawing.Size(21, 115);
                // Gives x = 300 + 21·i, the same x offsets DALine gives its cells, with y = 30 for
                // the header strip.
                m_labels[i].Location = new System.Drawing.Point(300 + i * m_labels[i].Size.Width, 30);
                m_labels[i].TextAlignment = SLabel.TextAlignmentEn.Vertical;
                m_labels[i].Text = m_xValues[sortedKeys[i]].Name;
                m_labels[i].MouseDown += ColumnHeader_MouseDown;
                m_labels[i].ToolTipActive = true;
                Controls.Add(m_labels[i]);
            }
            ResumeLayout();
        }

        private void CreateLines()
        {
            SuspendLayout();
            List<int> sortedKeys = SortedKeys(m_yValues);
            // Only the first 200 rows by ascending key get a line; each is 21 pixels tall, so row
            // i sits at y = 21·i.
            for (int i = 0; i < sortedKeys.Count && i < 200; i++)
            {
                m_lines[i] = new DALine();
                m_lines[i].Size = new System.Drawing.Size(300, 21);
                m_lines[i].Location = new System.Drawing.Point(0, i * m_lines[i].Size.Height);
                m_lines[i].SetRow(m_yValues[sortedKeys[i]], m_xValues, m_permissions);
                m_panel_Perm.Controls.Add(m_lines[i]);
            }
            // No header exists when there are no columns, and then the panel keeps its width.
            if (m_labels[0] != null)
            {
                // Five columns give 300 + 21·5 = 405, so the panel becomes 425 pixels wide; the
                // count is m_xValues.Count, not the number of headers shown.
                int newWidth = m_labels[0].Location.X + (m_labels[0].Width * m_xValues.Count);
                m_panel_Perm.Width = newWidth + 20;
            }
            ResumeLayout();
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

        public List<DALineData> GetLineData()
        {
            List<DALineData> rows = new List<DALineData>();
            // Rows come back in slot order, which is ascending row key; empty slots are skipped.
            foreach (DALine dALine in m_lines)
            {
                if (dALine != null)
                {
                    rows.Add(dALine.GetLineData());
                }
            }
            return rows;
        }

        private void ColumnHeader_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Stored so the menu handler, which only gets the menu item as sender, knows which
                // column was clicked.
                m_contextMenuLabel = sender as SLabel;
                ContextMenu contextMenu = new ContextMenu();
                for (int i = 0; i < m_permissions.Count; i++)
                {
                    MenuItem menuItem = new MenuItem(DAAdditions.GetText(m_permissions[i]), new EventHandler(m_EventHandlers[i]));
                    contextMenu.MenuItems.Add(menuItem);
                }
                contextMenu.Show(m_contextMenuLabel, e.Location);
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

        /// <summary>
        /// Finds the remembered header's position, which is also that column's cell slot in each
        /// row, then sets that slot in every row.
        /// </summary>
        void SetPermission(DAAdditions.PermissionType permission)
        {
            int labelID = 0;
            while (labelID < m_labels.Length)
            {
                if (m_labels[labelID] == m_contextMenuLabel)
                {
                    break;
                }
                labelID++;
            }
            for (int i = 0; i < m_lines.Length; i++)
            {
                if (m_lines[i] != null)
                {
                    m_lines[i].SetPermission(permission, labelID);
                }
            }
        }


        /// <summary>
        /// Rebuilds the group combo box and the map of group, then IpInput, then input from the
        /// video client's inputs; the map is cleared first, so earlier contents are lost.
        /// </summary>
        public void InitList(ref Dictionary<string, Dictionary<string, DAInput>> inputsByGroupIpLine, Dictionary<string, DAInput> inputsFromVideoClient)
        {
            GroupSelector.Items.Clear();
            inputsByGroupIpLine.Clear();
            
            Dictionary<string, string> deviceNames = new Dictionary<string, string>();
            Dictionary<string, string> cameraNames = new Dictionary<string, string>();
            GetDeviceNames(ref deviceNames, ref cameraNames);

            //foreach camera
            foreach (DAInput input in inputsFromVideoClient.Values)
            {
                //set group
                if (!GroupSelector.Items.Contains(input.GroupName))
                {
                    GroupSelector.Items.Add(input.GroupName);
                }

                Dictionary<string, DAInput> ip_lines;
                if (!inputsByGroupIpLine.TryGetValue(input.GroupName, out ip_lines))
                {
                    ip_lines = new Dictionary<string, DAInput>();
                    inputsByGroupIpLine.Add(input.GroupName, ip_lines);
                }
                // Within a group, the first input seen for an IpInput is kept, and later ones with
                // the same IpInput are ignored.
                if (!ip_lines.ContainsKey(input.IpInput))
                {
                    ip_lines.Add(input.IpInput, input);
                }
                // deviceNames is keyed by IP address, so DeviceId is looked up among those keys;
                // unmatched inputs keep their DeviceName.
                if (deviceNames.ContainsKey(input.DeviceId))
                {
                    input.DeviceName = deviceNames[input.DeviceId];
                }
            }
        }

        private void GetDeviceNames(ref Dictionary<string, string> deviceNames, ref Dictionary<string, string> cameraNames)
        {
            foreach (SystemConfig.ISystemConfig systemConfig in SystemConfig.SystemConfigCollection.SystemDataServerDictionary.Values)
            {
                foreach (SystemConfig.SCDevice scDevice in systemConfig.SCDeviceCollection.Devices)
                {
                    Resources.Devices.IDevice baseDevice = Resources.Devices.DeviceManager.GetDeviceByUrlID(scDevice.URL.ID);
                    // Devices that DeviceManager cannot find all fall under the empty-string key.
                    String ip = baseDevice != null ? baseDevice.URL.IpAddress : "";
                    // Remove then Add lets a later device with the same key replace the earlier
                    // name instead of throwing.
                    if (deviceNames.ContainsKey(ip))
                    {
                        deviceNames.Remove(ip);
                    }
                    deviceNames.Add(ip, scDevice.Name);
                    foreach (SystemConfig.SCElements.SCCamera scCamera in scDevice.Elements)
                    {
                        // The camera key is the device key, an underscore, then the camera ID.
                        String ip_cameraId = ip + "_" + scCamera.ID;
                        if (cameraNames.ContainsKey(ip_cameraId))
                        {
                            cameraNames.Remove(ip_cameraId);
                        }
                        cameraNames.Add(ip_cameraId, scCamera.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Returns user-group columns read from the root system config's user-management data,
        /// keyed by group ID.
        /// </summary>
        public Dictionary<int, DAColumnData> GetSortedUsers()
        {
            Dictionary<int, DAColumnData> result = new Dictionary<int, DAColumnData>();

            //Sort
            List<int> sortedKeys = new List<int>();
            Utility.UserManagementAssistent userManagementAssistent = new Utility.UserManagementAssistent();

            userManagementAssistent.ReadDatabase(SystemConfig.SystemConfigCollection.RootSystemConfig);
            Dictionary<int, Utility.UserManagementAssistent.Group> groups = userManagementAssistent.UserManagementData[SystemConfig.SystemConfigCollection.RootSystemConfig].Groups;

            foreach (int key in groups.Keys)
            {
                sortedKeys.Add(key);
            }
            sortedKeys.Sort();

            // Groups whose name is not also a key in Users are dropped; removal is by GroupID,
            // matched against the group dictionary keys.
            List<int> level2delete = new List<int>();
            foreach (Utility.UserManagementAssistent.Group group in groups.Values)
            {
                if (userManagementAssistent.UserManagementData[SystemConfig.SystemConfigCollection.RootSystemConfig].Users.ContainsKey(group.Name) == false)
                {
                    level2delete.Add(group.GroupID);
                }
            }
            foreach (int id in level2delete)
            {
                sortedKeys.Remove(id);
            }
            for (int i = 0; i < sortedKeys.Count; i++)
            {
                // Only IDs 100 to 132 inclusive become columns; the second DAColumnData argument
                // is the ID modulo 100, so 107 gives 7 and 132 gives 32.
                if (sortedKeys[i] <= 132 && sortedKeys[i] >= 100)
                {
                    result.Add(sortedKeys[i], new DAColumnData(groups[sortedKeys[i]].Name, sortedKeys[i] % 100));
                }
            }
            
            // Keys go in ascending order, but the grid code re-sorts keys with SortedKeys before
            // use.
            return result;
        }
    }
}
