using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevComponents.AdvTree;
using Newtonsoft.Json;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using static Britetec.VidosLite.ConfigManager.DBControls.DBTreeListView;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    /// <summary>
    /// UI element of the VideoConfigManager, mapping logical 
    /// tree elements to database elements
    /// </summary>
    public class DBTreeListViewNode : DevComponents.AdvTree.Node
    {
        /// <summary>
        /// Node identifier. Setting it through ID re-keys the owning DBTreeListView's node cache
        /// under the new value, while the constructors write this field directly and leave the
        /// cache untouched.
        /// </summary>
        protected String m_id = "";
        public string ID
        {
            get { return m_id; }
            set
            {
                // The previous ID is captured before the overwrite so the tree can drop the entry
                // stored under the old key.
                string oldId = m_id;
                m_id = value;
                if (TreeControl is DBTreeListView treeList)
                {
                    treeList.UpdateNodeCacheById(this, oldId);
                }
            }
        }

        /// <summary>
        /// System configuration element of this node
        /// </summary>
        protected SCElementBase m_scElement;

        /// <summary>
        /// Defines the Node type, values from SCTreeNodeType
        /// </summary>
        public uint Type
        {
            get;
            set;
        } = 0;

        /// <summary>
        /// For storing group IDs where devices are members in
        /// </summary>
        public uint GroupID { get; set; } = 0;

        /// <summary>
        /// For storing the group ID when selecting the scene devices
        /// </summary>
        public uint SelectGroupID { get; set; } = 0;

        /// <summary>
        /// Reference to a storage object implementing IDatabaseItem
        /// </summary>
        protected Resources.Devices.IDeviceBase m_dataSource;

        /// <summary>
        /// Protected reference to the data source storage element.
        /// To set, use "SetDataSource"
        /// </summary>
        public Resources.Devices.IDeviceBase DBSourceObject { get { return m_dataSource; } }

        /// <summary>
        /// Indicates that the node is removed and shall be discaded
        /// </summary>
        internal bool Removed { get; set; } = false;

        /// <summary>
        /// Returns true if the node is still part of the tree
        /// </summary>
        internal bool IsPartOfTree => !Removed && TreeControl != null;

        /// <summary>
        /// Selects or deselects this Node
        /// </summary>
        public bool Selected
        {
            get { return IsSelected; }
            set
            {
                // Selection is ignored for nodes that are removed or detached, because TreeControl
                // would be null or the node would no longer belong to its selection collection.
                if (!IsPartOfTree) return;
                if (!CanSelect) return;
                if (value)
                {
                    // eTreeAction.Code marks the change as programmatic rather than coming from
                    // mouse or keyboard input.
                    TreeControl.SelectedNodes.Add(this, eTreeAction.Code);
                }
                else if (TreeControl.SelectedNodes.Contains(this))
                {
                    TreeControl.SelectedNodes.Remove(this, eTreeAction.Code);
                }
            }
        }

        DBNodeSuperTooltipProvider m_dbNodeSuperTooltipProvider;
        public DBNodeSuperTooltipProvider NodeSuperTooltipProvider
        {
            get { return m_dbNodeSuperTooltipProvider; }
            set { m_dbNodeSuperTooltipProvider = value; }
        }

        /// <summary>
        /// Returns the value of the index to select the icon for the node.
        /// The int value is an index for the <see cref="ImageList"/> defined in IconList.
        /// </summary>
        public int IconID
        {
            get
            {
                // Without a data source the icon index falls back to 0. Non-camera sources use
                // their own IconID unchanged.
                int idx = m_dataSource != null ? m_dataSource.IconID : 0;
                if (m_dataSource is Camera c)
                {
                    var device = c.Device;
                    //Check if device has a global status and create Icon index from bitmask
                    CM_DeviceStatusIcon baseStatus = CM_DeviceStatusIcon.Online;
                    var flag = DeviceStatusFlag.None;
                    FirmwareUpdateStatus firmwareStatus = FirmwareUpdateStatus.None;

                    IconList.GetDeviceInfo(device, out baseStatus, out flag, out firmwareStatus);
                    // A camera that is not configured gets the Locked flag added, so its icon
                    // looks different even when the device is online.
                    if (!IsConfiguredCamera)
                        flag = flag | DeviceStatusFlag.Locked;
                    
                    idx = IconList.MapIndex(baseStatus, flag, Resources.Devices.Device.IconIndexSet.Camera, firmwareStatus);
                }
                return idx;
            }
        }

        /// <summary>
        /// A value of -1 means no icon change is pending. Any other value is applied to ImageIndex
        /// on the next UpdateAdvTreeCells.
        /// </summary>
        protected int m_imageIndex = -1;

        /// <summary>
        /// Every new node starts as online and odd. The Odd field below is only kept in step when
        /// ModifyStyleItem is called with ElementStyleEn.Odd.
        /// </summary>
        internal ElementStyleEn m_style = ElementStyleEn.Online | ElementStyleEn.Odd;

        /// <summary>
        /// True when the node is drawn with the odd row style
        /// </summary>
        internal bool Odd;

        /// <summary>
        /// Keyed by column index. AddCells fills in every index without a gap, so keys 0..Count-1
        /// are always present and Count can serve as the next free index.
        /// </summary>
        Dictionary<int, CellInfo> m_cells = new Dictionary<int, CellInfo>();

        /// <summary>
        /// Amount of cells in this Node,
        /// because the <see cref="Cells"/> property might take till a paint to
        /// update (through <see cref="UpdateAdvTreeCells()"/>)
        /// </summary>
        internal int CellCount => m_cells.Count;

        /// <summary>
        /// Access the text property of the DBTreeListViewNode.
        /// Change this property to update the first cell.
        /// </summary>
        public string Text
        {
            get { return GetCellInfo(0).Text; }
            set
            {
                // Cell 0 is created on demand and updated here. base.Text is also set so that
                // AdvTree has the text before the next paint.
                GetCellInfo(0).Text = value;
                base.Text = value;
            }
        }

        /// <summary>
        /// Creates a new DBTreeListViewNode from a database element.
        /// Name and ID are initialized from the dataSource. To add
        /// additional cells, use <see cref="GetCellInfo(Int32)"/> with index 1 and above
        /// </summary>
        /// <param name="dataSource">Database element on which the node shall operate</param>
        public DBTreeListViewNode(IDevice dataSource)
        {
            SetDataSource(dataSource);
        }

        /// <summary>
        /// Creates a node with preset NodeText 
        /// and without database element source.
        /// </summary>
        /// <param name="name"></param>
        public DBTreeListViewNode(string name)
        {
            // base.Name keeps the original text. Refresh restores Text from Name when a node
            // without a data source drifts from it.
            Text = name; base.Name = Text; ;
        }

        /// <summary>
        /// Creates a node with
        /// preset NodeText and node type.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        public DBTreeListViewNode(string name, uint type)
        {
            Text = name; base.Name = Text;
            Type = type;
        }

        /// <summary>
        /// Creates a node with 
        /// preset node text and predefined ID
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        public DBTreeListViewNode(string name, string id)
        {
            Text = name; ;
            base.Name = Text;
            // Assigning the field instead of the ID property skips the cache update, since the
            // node is not yet in a tree.
            m_id = id;
        }

        public DBTreeListViewNode(string name, string id, uint type)
        {
            Text = name; ;
            base.Name = Text;
            m_id = id;
            Type = type;
        }

        /// <summary>
        /// Add an Advtree cell with the given text. The newly created cell is returned,
        /// allowing you to access all cell properties.  Text property is updated when
        /// Node is bound to the TreeListView, or right away if TreeListView is not databound.
        /// </summary>
        /// <param name="text">Cell text</param>
        /// <returns>Newly created cell.</returns>
        public Cell AddCell(string text)
        {
            // Because indices are contiguous, Count is the first unused index. For example, with
            // cells 0..2 present, the new cell gets index 3.
            int index = m_cells.Count;
            var nc = GetCellInfo(index);
            nc.Text = text;
            return nc.Cell;
        }

        /// <summary>
        /// Add an Advtree cell with the given control as the hosted control. The newly created cell is returned,
        /// allowing you to access all cell properties.
        /// </summary>
        /// <param name="ctrl">Hosted control</param>
        /// <returns>Newly created cell.</returns>
        public Cell AddCell(Control ctrl)
        {
            Cell output = AddCell("");
            // The hosted control is attached to the AdvTree cell only. The CellInfo text stays
            // empty.
            output.HostedControl = ctrl;

            return output;
        }

        /// <summary>
        /// The <see cref="DevComponents.AdvTree.Node.Cells"/> collection
        /// might not immediately reflect all used cells. As the update of
        /// that collection takes place on paint, accessing cells through that
        /// collection might not succeed.
        /// </summary>
        /// <param name="index">The cell to access</param>
        /// <returns></returns>
        private CellInfo AddCells(int index)
        {
            // The data-cell decision is made once, for the requested index, and then applied to
            // every cell created in the loop below. This means gap cells created on the way to a
            // data column also get the dynamic styles. With no TreeControl, no cell is treated as
            // a data cell.
            bool isDataCell = TreeControl != null && index >= (TreeControl as DBTreeListView).FixColumnsCount;
            CellInfo output = null;
            lock (m_cells)
            {
                // Every missing index up to the requested one is created. For example, with 2
                // cells and index 4 requested, cells 2, 3 and 4 are added, and only cell 4 is
                // returned.
                for (int i = m_cells.Count; i <= index; i++)
                {
                    output = new CellInfo(this, i);
                    // An AdvTree cell that already exists at that position is reused, so that
                    // cells created by the base Node, such as the main text cell, stay in use.
                    var cell = (i < Cells.Count) ? Cells[i] : new Cell();
                    output.Cell = cell;
                    output.Index = i;
                    cell.Enabled = true;
                    cell.Selectable = true;

                    if (isDataCell)
                    {
                        cell.StyleMouseDown = cell.StyleMouseOver = cell.StyleSelected = cell.StyleNormal = DBTreeListView.DynamicCellStyle;
                        cell.StyleDisabled = DBTreeListView.DynamicDisabledCellStyle;
                    }

                    m_cells.Add(i, output);
                }
                // New cells only reach the Cells collection in UpdateAdvTreeCells, so the node is
                // marked dirty and a style refresh is queued.
                m_dirty = true;
                UpdateNodeStyleOnNextPaint();
            }
            return output;
        }

        /// <summary>
        /// Links given database element to this node
        /// </summary>
        /// <param name="dataSource"></param>
        public void SetDataSource(IDeviceBase dataSource)
        {
            if (m_dataSource != null)
            {
                // Unsubscribing from the old source first keeps the node from receiving events
                // from two devices at once.
                m_dataSource.propertiesChanged -= OnPropertyChangedInvoke;
            }
            m_dataSource = dataSource;
            // dataSource must not be null, because the handler is attached without a check. Use
            // UnsetDataSource to detach.
            m_dataSource.propertiesChanged += OnPropertyChangedInvoke;
            // Tag mirrors the source, so code that only sees the AdvTree Node can still reach the
            // device.
            Tag = m_dataSource;
            UpdateNodeStyle();
        }

        /// <summary>
        /// Removes this node from the data source element
        /// </summary>
        public void UnsetDataSource()
        {
            if (m_dataSource != null)
            {
                m_dataSource.propertiesChanged -= OnPropertyChangedInvoke;
            }
            m_dataSource = null;
            Tag = null;
            UpdateNodeStyle();
        }

        /// <summary>
        /// This Node may currently being disposed.
        /// Make sure to receive no more events from the database source element
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Detaching the handler keeps a live device from calling back into a disposed node.
            if (m_dataSource != null)
            {
                m_dataSource.propertiesChanged -= OnPropertyChangedInvoke;
            }

            lock (m_cells)
            {
                foreach (var v in m_cells)
                {
                    v.Value.Dispose();
                }
                // Both collections are cleared under the lock after each CellInfo has disposed its
                // AdvTree cell.
                Cells?.Clear();
                m_cells.Clear();
            }
        }

        /// <summary>
        /// Access the cell at a given location by index of column.
        /// If cell has not been added before, its added automatically.
        /// </summary>
        /// <param name="index">The index specifies the NEW cell to add</param>
        /// <returns>Reference to the cell to access.</returns>
        public CellInfo GetCellInfo(int index)
        {
            CellInfo cell;
            // This lookup runs outside the lock. Only creating a cell takes the lock, inside
            // AddCells.
            if (!m_cells.TryGetValue(index, out cell))
            {
                cell = AddCells(index);
            }

            return cell;
        }

        /// <summary>
        /// Access the cell at a given location by index of column.
        /// If cell has not been added before, <code>null</code> is returned
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public CellInfo TryGetCellInfo(int index)
        {
            if (m_cells.TryGetValue(index, out CellInfo cell))
            {
                return cell;
            }

            return null;
        }

        public string GetSortValue(int cell)
        {
            string output = string.Empty;
            // Trimming only applies to data columns, which lie at or beyond FixColumnsCount. Fixed
            // columns keep their whitespace.
            bool isDataCell = TreeControl != null && cell >= (TreeControl as DBTreeListView).FixColumnsCount;

            // When a column carries a ColumnsDescriptor, the live property value from the device
            // takes priority over the cached cell text.
            if (TreeControl != null && cell < TreeControl.Columns.Count)
            {
                if (TreeControl.Columns[cell].Tag is ColumnsDescriptor cd)
                {
                    if (TreeControl is DBTreeListView dbtl &&
                        m_dataSource != null)
                    {
                        var sv = dbtl.GetColumnPropertyValue(m_dataSource, cd.Property);
                        if (sv != null)
                        {
                            output = sv.ToString();
                        }
                    }
                }
            }

            // Empty property values fall through to the cell text, so columns without a descriptor
            // can still be sorted.
            if (!string.IsNullOrEmpty(output))
                return output;

            //Automatic check for values in the cell object
            if (m_cells.TryGetValue(cell, out CellInfo cellInfo))
            {
                //Use the value from the cell, if its defined, because
                //we assume this is the most up to date
                if (cellInfo.Text != null)
                    output = cellInfo.Text;
                else if (cellInfo.Cell != null && cellInfo.Cell.Text != null)
                    output = cellInfo.Cell.Text;
            }

            if (output != null &&
                isDataCell)
                output = output.Trim();

            return output;
        }

        public void Clear(int startIndex)
        {
            // Cells below startIndex, usually the fixed columns, keep their content. The same
            // reset is applied recursively to all DBTreeListViewNode children.
            var cells = m_cells.Values.Where(c => c.Index >= startIndex);
            foreach (var c in cells)
            {
                c.Text = string.Empty;
                c.MessageType = ControlStatus.Default;
                c.ToolTip = null;
                // Cleared cells are disabled, which also makes UpdateAdvTreeCells give them the
                // default cursor.
                c.Enabled = false;
                c.Changed = false;
                if (c.Cell != null)
                    c.Cell.Cursor = Cursors.Default;
            }
            if (HasChildNodes)
            {
                foreach (var n in Nodes)
                {
                    if (n is DBTreeListViewNode tn)
                        tn.Clear(startIndex);
                }
            }
        }

        /// <summary>
        /// Retrieve all active CellInfo structures and 
        /// initializes the AdvTree cells with content from
        /// the CellInfo structure.
        /// </summary>
        public void UpdateAdvTreeCells()
        {
            // m_dirty is reset before the work starts. It is set again further down if anything
            // changed, so one more pass runs on the next paint.
            if (!m_dirty)
                return;
            m_dirty = false;
            lock (m_cells)
            {
                bool changed = false;
                var ordered = new List<CellInfo>(m_cells.Values);
                foreach (CellInfo cell in m_cells.Values.Where(c => c.Cell != null))
                {
                    // The position in the value list is used as the column position, which relies
                    // on the dictionary enumerating in insertion order together with the
                    // contiguous keys from AddCells.
                    bool isDataCell = TreeControl != null && ordered.IndexOf(cell) >= (TreeControl as DBTreeListView).FixColumnsCount;

                    // A null CellInfo text means the text is not managed here, so whatever the
                    // AdvTree cell already shows is left in place.
                    if (cell.Text != null && cell.Text != cell.Cell.Text)
                    {
                        cell.Cell.Text = cell.Text;
                        changed = true;
                    }
                    if (cell.Cell.Enabled != cell.Enabled)
                    {
                        cell.Cell.Enabled = cell.Enabled;
                        changed = true;
                    }
                    cell.Cell.Cursor = (isDataCell && cell.Enabled) ? HdpiCursor.SystemHandCursor : Cursors.Default;
                    if (isDataCell)
                    {
                        var dynStyle = GetDynamicStyle(cell.MessageType, cell.Changed);
                        // Cells with the default message type use the standard disabled look.
                        // Cells with a status keep their status colour even when disabled.
                        var styleDisabled = cell.MessageType == ControlStatus.Default ? DBTreeListView.DynamicDisabledCellStyle : dynStyle;
                        // The styles are checked from most to least significant, so only the
                        // properties that differ are reassigned and changed stays false when
                        // nothing differs.
                        if (cell.Cell.StyleNormal != dynStyle)
                        {
                            cell.Cell.StyleNormal =
                            cell.Cell.StyleMouseOver = dynStyle;
                            cell.Cell.StyleDisabled = styleDisabled;
                            changed = true;
                        }
                        else if (cell.Cell.StyleMouseOver != dynStyle)
                        {
                            cell.Cell.StyleMouseOver = dynStyle;
                            cell.Cell.StyleDisabled = styleDisabled;
                            changed = true;
                        }
                        else if (cell.Cell.StyleDisabled != styleDisabled)
                        {
                            cell.Cell.StyleDisabled = styleDisabled;
                            changed = true;
                        }
                    }
                    if (!string.IsNullOrEmpty(cell.ToolTip))
                    {
                        cell.Cell.ShowToolTips = true;
                        cell.Cell.Tooltip = cell.ToolTip;
                    }
                    else
                        cell.Cell.ShowToolTips = false;

                    // Cells are appended to the AdvTree collection in index order, so when Count
                    // is at or below this index, this cell is the next one missing.
                    if (Cells.Count <= cell.Index)
                    {
                        if (cell.Cell != null)
                            Cells.Add(cell.Cell);
                        changed = true;
                    }
                }
                if (changed)
                {
                    // Any change triggers another pass on the next paint, so that changes
                    // depending on the cells just added are also picked up.
                    m_dirty = true;
                    Invalidate();
                }
            }
            if (m_updateStyle)
            {
                m_updateStyle = false;
                UpdateNodeStyle();
            }

            // A pending icon from Refresh or a property event is applied here on the paint path
            // instead of from the event handler.
            if (m_imageIndex != -1 &&
                m_imageIndex != ImageIndex)
            {
                ImageIndex = m_imageIndex;
            }
        }

        public virtual void Refresh()
        {
            if (!IsPartOfTree)
                return;
            // The cast throws if the node belongs to a different tree type. The null check only
            // covers a tree that is missing.
            DBTreeListView tl = (DBTreeListView)TreeControl;
            if (tl == null)
                return;
            bool changed = false;
            if (m_dataSource == null)
            {
                if (!string.IsNullOrEmpty(Name) && Name != Text)
                {
                    Text = Name;
                    Invalidate();
                }
                return;
            }
            // Only cells that already exist are updated. Columns without a CellInfo are not
            // created here, unlike in SetProperty.
            foreach (var cd in tl.ColumnProperties)
            {
                var val = tl.GetColumnPropertyValue(m_dataSource, cd.Property);
                if (val != null)
                {
                    string s = val.ToString();

                    if (m_cells.TryGetValue(cd.Index, out CellInfo cell))
                    {
                        if (cell.Text != s)
                        {
                            cell.Text = s;
                            changed = true;
                        }
                    }

                    // IconID is evaluated again for every column with a non-null value, even
                    // though its result does not depend on the column.
                    var iid = IconID;
                    if (iid != -1 && ImageIndex != iid)
                    {
                        m_imageIndex = iid;
                        changed = true;
                    }
                }
            }
            if (changed)
            {
                m_dirty = true;
                Invalidate();
            }
            UpdateNodeStyle();
        }

        public bool IsType(uint type)
        {
            // Type is a bitmask, so a type argument with several bits matches when any one of them
            // is set.
            return (Type & type) != 0;
        }

        /// <summary>
        /// Compares this node with the given data
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="type">Node type</param>
        /// <param name="groupID">Group ID</param>
        /// <returns></returns>
        public bool Matches(string id, uint type, uint groupID)
        {
            // The ID is compared ordinally, the type matches on any shared bit, and the group ID
            // must be equal.
            if (string.CompareOrdinal(m_id, id) == 0 &&
                (Type & type) != 0 &&
                GroupID == groupID)
                return true;
            return false;
        }

        public bool IsType(SCTreeNodeType type)
        {
            return (Type & (uint)type) != 0;
        }

        /// <summary>
        /// Traverse all child nodes of the current node and check
        /// if given node is a child node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool ContainsChildNode(DBTreeListViewNode node)
        {
            if (!HasChildNodes)
                return false;

            // Every child is expected to be a DBTreeListViewNode. Any other node type makes this
            // cast throw.
            foreach (DBTreeListViewNode child in Nodes)
            {
                if (child == node)
                    return true;
                if (child.HasChildNodes && child.ContainsChildNode(node))
                    return true;
            }
            return false;
        }

        public bool IsConfiguredCamera
        {
            get
            {
                // Elements that are not cameras count as configured. A camera whose Configured
                // value is empty or "1" also counts as configured.
                if (!(m_scElement is SCCamera))
                    return true;

                var cam = m_scElement as SCCamera;
                return String.IsNullOrEmpty(cam.Configured) || cam.Configured == "1";
            }
        }

        public void SetEnabled(bool enabled)
        {
            ModifyStyleItem(ElementStyleEn.Online, enabled, true);
        }

        internal void ModifyStyleItem(ElementStyleEn item, bool value, bool setStyle = false)
        {
            // The Odd field is only updated for the Odd flag, and it is set even when setStyle is
            // false.
            if (item == ElementStyleEn.Odd)
            {
                Odd = value;
            }
            var oldStyle = m_style;
            if (value)
            {
                m_style |= item;
            }
            else
            {
                m_style &= ~item;
            }
            // A node that has no Style yet is always styled, even if the flags are unchanged.
            if ((oldStyle != m_style || Style == null) && setStyle)
            {
                SetStyle();
            }
        }

        private ElementStyleEn GetStyle()
        {
            var style = m_style;
            // Selection overrides every other flag except Error. After that, Error overrides Bold,
            // and both of them drop Online, keeping only Odd.
            if (IsSelected)
            {
                style = ElementStyleEn.Selected | (m_style & ElementStyleEn.Error);
            }
            else if ((style & ElementStyleEn.Error) != 0)
            {
                style = (m_style & ElementStyleEn.Odd) | ElementStyleEn.Error;
            }
            else if ((style & ElementStyleEn.Bold) != 0)
            {
                style = (m_style & ElementStyleEn.Odd) | ElementStyleEn.Bold;
            }

            return style;
        }

        private void SetStyle()
        {
            var tree = TreeControl as DBTreeListView;
            // Style updates are skipped while the tree is reloading. They are applied later
            // through UpdateNodeStyle.
            if (tree == null || tree.ReloadFlag)
                return;

            var style = GetStyle();

            // When the node is not selected, hovering uses a hover style that keeps only the
            // Online state, so the odd/even shading is not shown while the mouse is over the row.
            var noSelectionStyle = (m_style & ElementStyleEn.Online) | ElementStyleEn.Hover;

            var mouseOverStyle = IsSelected ? tree.ElementStyles[style] : tree.ElementStyles[noSelectionStyle];
            var normalStyle = tree.ElementStyles[style];

            bool changedNormal = normalStyle != base.Style;
            bool changedMouseOver = mouseOverStyle != base.StyleMouseOver;

            if (changedNormal || changedMouseOver)
            {
                if (changedNormal)
                {
                    base.Style = normalStyle;
                }

                if (changedMouseOver)
                {
                    base.StyleMouseOver = mouseOverStyle;
                }

                // The selected cell is cleared so it does not keep an outdated highlight after the
                // node style changes.
                SetSelectedCell(null, eTreeAction.Code);
                for (int i = 0; i < tree.FixColumnsCount; i++)
                {
                    if (m_cells.TryGetValue(i, out var ci))
                    {
                        // Fixed columns follow the row style. Data columns keep the dynamic styles
                        // set in AddCells and UpdateAdvTreeCells.
                        ci.Cell.StyleNormal = ci.Cell.StyleMouseOver = ci.Cell.StyleSelected = base.Style;
                    }
                }
                Invalidate();
            }
        }

        private bool IsChangePossible(IDeviceBase source, out DBTreeListView listView)
        {
            listView = null;
            if (source == null)
                return false;
            if (!IsPartOfTree)
                return false;
            listView = TreeControl as DBTreeListView;
            if (listView == null)
                return false;

            return true;
        }

        /// <summary>
        /// The parameters are ignored. This only queues a full UpdateNodeStyle for the next
        /// UpdateAdvTreeCells.
        /// </summary>
        internal void UpdateNodeStyleOnNextPaint(bool online = true, bool error = false, bool bold = false)
        {
            m_updateStyle = true;
            m_dirty = true;
        }

        internal bool m_dirty = false;
        protected bool m_updateStyle = false;


        internal void UpdateNodeStyle()
        {
            // For cameras, status and errors come from the owning device instead of the camera
            // itself.
            var dev = m_dataSource as IDevice;
            if (m_dataSource is Camera)
            {
                dev = (m_dataSource as Camera).Device;
            }

            if (dev != null)
            {
                // A device counts as online if its status is available or its ZombieTTL has
                // dropped below 1.
                bool online = dev.StatusAvailable || dev.ZombieTTL < 1;
                if (m_dataSource is Camera)
                {
                    online = online && IsConfiguredCamera;
                }
                bool hasError = Resources.Devices.Device.HasErrorMessage(dev, Resources.Devices.Device.MessageType.Error, Resources.Devices.Device.MessageType.ErrorSecurity);
                // setStyle is false here, so the flags are only recorded. The single SetStyle call
                // at the end applies them once.
                ModifyStyleItem(ElementStyleEn.Error, hasError, false);
                ModifyStyleItem(ElementStyleEn.Online, online, false);

            }
            if (!IsPartOfTree)
                return;

            foreach (var sn in Nodes)
            {
                if (sn is DBTreeListViewNode cn)
                {
                    // Only child cameras are restyled, so that a device's status change is passed
                    // on to its cameras.
                    if (cn.DBSourceObject is Camera)
                    {
                        cn.UpdateNodeStyle();
                    }
                }
            }

            SetStyle();
        }

        protected virtual void OnPropertyChangedInvoke(IDeviceBase source, DBProperty[] properties)
        {
            if (source == null || DeviceManager.Shutdown || !IsPartOfTree)
                return;

            var changedValues = false;
            if (!IsChangePossible(source, out DBTreeListView listView))
                return;

            // Events from worker threads are posted to the UI thread. If the tree has no window
            // handle yet, the event is dropped.
            if (listView.InvokeRequired)
            {
                if (listView.IsHandleCreated)
                    listView.BeginInvoke(new Action(() => { OnPropertyChangedInvoke(source, properties); }));
                return;
            }

            foreach (var property in properties)
            {
                // Changes to status, error or bold only queue a restyle, because the style depends
                // on the device state.
                if (m_fontProperties.Contains(property))
                {
                    UpdateNodeStyleOnNextPaint();
                    Invalidate();
                }

                var sub = listView.ColumnProperties
                                   .Where(x => x.Property == property);

                foreach (var c in sub)
                {
                    // SetProperty runs for every column, even when an earlier column has
                    // already reported a change in this event.
                    changedValues = SetProperty(source, c) || changedValues;
                }
                if (DBProperty.Status == property)
                {
                    var iid = IconID;
                    if (iid != -1 && m_imageIndex != iid)
                    {
                        m_imageIndex = iid;
                        changedValues = true;
                        // Child camera icons depend on the parent device's status, so they are
                        // recalculated whenever the parent's icon changes.
                        foreach (var n in Nodes)
                        {
                            if (n is DBTreeListViewNode node && node.m_dataSource is Camera cam)
                            {
                                node.UpdateNodeStyleOnNextPaint();
                                node.m_imageIndex = node.IconID;
                                node.m_dirty = true;
                            }
                        }
                    }
                }
            }
            if (changedValues)
            {
                m_dirty = true;
                // The solver cache for this source is cleared so that values computed later
                // reflect the new properties.
                PropertySolver.ClearCache(DBSourceObject, this);
                Invalidate();
            }
        }

        static DBProperty[] m_fontProperties = new DBProperty[] { DBProperty.Status, DBProperty.Error, DBProperty.FontBold };

        private bool SetProperty(IDeviceBase source, ColumnsDescriptor cd)
        {
            bool output = false;
            DBTreeListView treeList;
            if (!IsChangePossible(source,out treeList))
                return output;

            var val = treeList.GetColumnPropertyValue(source, cd.Property);
            if (val != null)
            {
                // Unlike Refresh, this creates the cell when it is missing.
                var cell = GetCellInfo(cd.Index);
                string s = val.ToString();
                if (cell.Text != s)
                {
                    cell.Text = s;
                    output = true;
                }
            }
            return output;
        }

        internal void UpdateFromBaseText()
        {
            Text = base.Text;
        }

        /// <summary>
        /// Helper structure for the cells. 
        /// This allows us, to access Node informations inside cells, 
        /// e.g. getting parent nodes by the value of a cell
        /// </summary>
        public class CellInfo : IDisposable
        {
            private string t;
            public int Index;
            internal Cell Cell;
            internal DBTreeListViewNode Node;
            public string Text
            {
                get { return t; }
                set
                {
                    if (t != value)
                    {
                        // Every setter only marks the node dirty when the value actually changes,
                        // and only while the tree is visible.
                        t = value; invalidate();
                    }
                }
            }

            ControlStatus messageType;
            public ControlStatus MessageType { get { return messageType; } set { if (messageType != value) { messageType = value; invalidate(); } } }

            bool enabled;
            public bool Enabled { get { return enabled; } set { if (enabled != value) { enabled = value; invalidate(); } } }

            string toolTip;
            public string ToolTip { get { return toolTip; } set { if (toolTip != value) { toolTip = value; invalidate(); } } }

            bool changed;
            public bool Changed { get { return changed; } set { if (changed != value) { changed = value; invalidate(); } } }

            public CellInfo(DBTreeListViewNode node, int index)
            {
                Node = node;
                Index = index;
                // Cells start out enabled. All other fields start at their defaults.
                enabled = true;
            }

            /// <summary>
            /// Returns the text contained in the Cell
            /// </summary>
            /// <returns>the cells text</returns>
            public String GetText()
            {
                return Text;
            }

            private void invalidate()
            {
                // Changes made while the tree is hidden or detached do not mark the node dirty.
                if (Node != null &&
                    Node.TreeControl != null &&
                    Node.TreeControl.Visible)
                {
                    Node.m_dirty = true;
                    Node.Invalidate();
                }
            }

            public void Dispose()
            {
                Cell?.Dispose();
                // Images is read after Cell.Dispose, while the field still points to the disposed
                // cell.
                Cell?.Images?.Dispose();
                Cell = null;
                t = null;
                Node = null;
            }
        }
    }

    public class LazyLoadNode : DBTreeListViewNode
    {
        public Action<LazyLoadNode> Load;

        /// <summary>
        /// This is a placeholder child showing "..." with type 1. It starts dirty so that its first
        /// paint handles it.
        /// </summary>
        public LazyLoadNode(Action<LazyLoadNode> action) : base("...", 1)
        {
            Load = action;
            m_dirty = true;
        }
    }

}
