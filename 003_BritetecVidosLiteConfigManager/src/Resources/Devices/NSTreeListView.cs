/*
 * A multi-select tree of devices that shows each device as a row whose cells come from the columns
 * built in CreateColumnHeaders. Update is the main path: it gets the current device list, removes
 * nodes whose device has reached its MaxTTL, and adds devices that have no node yet. Duplicates
 * are caught by a URL/MAC/GUID-or-serial key, the tree is then filtered and sorted, and the
 * relative scroll position is restored. In the Devices view, AddDeviceToListView hangs video
 * inputs and linked sub-devices under each device node. Sub-devices whose link is not connected
 * yet are added later by Device_initialValuesReceived. The static column flags are read from the
 * app config before every column build, and the deviceReplaced subscription made in the
 * constructor is released by Shutdown.
 */
namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;

    using DevComponents.AdvTree;

    using Ixdalin.StoreManagerUI;

    using Britetec.VidosLite.ConfigManager.Controls;
    using Britetec.VidosLite.ConfigManager.DBControls;
    using Britetec.VidosLite.ConfigManager.DynLayout;
    using Britetec.VidosLite.ConfigManager.Resources.Controls;
    using Britetec.VidosLite.ConfigManager.SystemConfig;
    using Britetec.VidosLite.ConfigManager.Utility.Comparer;

    using static RcppDevice;
    using static Britetec.VidosLite.ConfigManager.SystemConfig.SCTreeView;

    /// <summary>
    /// The column set depends on HeaderStyleEn and the two static config flags. Rows map back to
    /// devices through each node's Tag or DBSourceObject.
    /// </summary>
    public class NSTreeListView : DBTreeListView
    {
#region enums
        /// <summary>
        /// Both styles start with Name, URL and Type. Detailed adds MAC address, HW version, FW
        /// version and, when their flags are set, Platform and PCN; Short adds nothing.
        /// </summary>
        public enum HeaderStyleEn
        {
            Detailed,
            Short
        }
#endregion

#region fields
        private HeaderStyleEn m_headerStyle;
        /// <summary>
        /// Optional per-column widths in column creation order, handed to ColumnWidth together with
        /// each column's default; may be null.
        /// </summary>
        private int[] m_columnsWidth = null;
        /// <summary>
        /// Default width of the name column, and the lower limit AlignColumnHeadWidth never goes
        /// below.
        /// </summary>
        private const int s_defaultColumnHeadNameWidth = 200;
        private bool m_alignColumnHeadWidthOnResize = false;
        /// <summary>
        /// Set at the end of Update to whether any current target has URL.ID equal to
        /// NotConfiguredIP; the next Update reads it so a selected unconfigured device triggers
        /// only one selection refresh.
        /// </summary>
        private bool m_unconfiguredDeviceSelected;
        /// <summary>
        /// Static, so every instance shares these flags; UpdateColumHeadersVisibility overwrites
        /// them from the config whenever any instance rebuilds its columns.
        /// </summary>
        internal static bool s_showPlatform;
        internal static bool s_showPCN;
#endregion

#region properties
        /// <summary>
        /// Determines if the first (name) column width shall be changed to fill the free (not used) area in the tree view. Shall be disabled just before
        /// removing the last column of the tree.
        /// </summary>
        public bool AlignColumnHeadWidthOnResize
        {
            get { return m_alignColumnHeadWidthOnResize; }
            set
            {
                m_alignColumnHeadWidthOnResize = value;
                // Runs the alignment at once, so switching the flag on resizes the name column
                // immediately; switching it off turns later calls into no-ops.
                AlignColumnHeadWidth();
            }
        }
#endregion

#region methods
        /// <summary>
        /// Translations for this control use the "NSTreeListView" context.
        /// </summary>
        public static string tr(string text) { return Translator.Translate("NSTreeListView", text); }

        /// <summary>
        /// Convenience constructor for the Devices view with Detailed headers.
        /// </summary>
        public NSTreeListView(ResourceView resourceView, int[] columnsWidth = null)
                : this (resourceView, ViewStyleEn.Devices, HeaderStyleEn.Detailed, columnsWidth)
        {
        }

        public NSTreeListView (ResourceView resourceView, ViewStyleEn mode, HeaderStyleEn headerStyle, int[] columnsWidth = null)
                : base (resourceView, true, true)
        {
            // These fields must be set before CreateColumnHeaders runs, because it reads the
            // header style and the width array.
            m_headerStyle = headerStyle;
            m_viewStyle = mode;
            m_columnsWidth = columnsWidth;
            MultiSelect = true;
            MultiSelectRule = eMultiSelectRule.AnyNode;
            DragDropEnabled = false;
            ToolTipEnabled = true;

            // Non-iSCSI devices always pass; an iSCSI device passes only when it is its own
            // Controller.
            addDevicePermitted = delegate (IDevice d)
            {
                IscsiDevice iSCSIDevice = d as IscsiDevice;
                return iSCSIDevice == null || iSCSIDevice == iSCSIDevice.Controller;
            };

            UpdateColumHeadersVisibility();
            CreateColumnHeaders();

            ImageList = IconList.List;
            Resize += NSTreeListView_Resize;
            // Shutdown removes this handler; Dispose calls Shutdown if it has not run yet.
            DeviceManager.deviceReplaced += Replace;
        }


        protected override void Dispose(bool disposing)
        {
            if (!m_shutdown) Shutdown();
            base.Dispose(disposing);
        }


        public void Shutdown()
        {
            // The m_shutdown guard makes a second call (e.g. explicit Shutdown followed by
            // Dispose) a no-op.
            if (m_shutdown) return;
            m_shutdown = true;
            DeviceManager.deviceReplaced -= Replace;
        }

        /// <summary>
        /// Adds a new tree node to the tree view
        /// </summary>
        /// <param name="device">device which belongs to the new tree node</param>
        /// <param name="markAsNew">True, if the device is detected the first time in the system</param>
        private DBTreeListViewNode AddDeviceToListView(IDevice device, bool markAsNew)
        {
            // A null device adds nothing and returns null.
            if (device == null) return null;

            DBTreeListViewNode itemNode = new DBTreeListViewNode(device);
            itemNode.Type = (UInt32)NodeTypes.DeviceType;
            itemNode.GroupID = (UInt32)NodeTypes.DeviceType;
            itemNode.SelectGroupID = (UInt32)NodeTypes.DeviceType;
            itemNode.ImageIndex = itemNode.IconID;
            // Child nodes are built only in the Devices view and only when ShowVideoInputs allows
            // it for this device.
            if (m_viewStyle == ViewStyleEn.Devices && ShowVideoInputs(device))
            {
                if (itemNode.HasChildNodes)
                {
                    // Existing children are dropped so the video-input and sub-device nodes below
                    // are rebuilt rather than appended twice.
                    itemNode.Nodes.Clear();
                }
                // add video inputs only if there are more than one
                if (device.Camera.Count() > 1)
                {
                    // Example: a device with cameras under keys 1 and 2 gets two VideoInput
                    // children; with a single camera there are none. Entries whose value is not a
                    // Camera are skipped.
                    foreach (KeyValuePair<int, ISubDevice> camerasKvp in device.Camera)
                    {
                        Camera nextCamera = camerasKvp.Value as Camera;
                        if (nextCamera != null)
                        {
                            DBTreeListViewNode videoInputNode = CreateNodeVideoInput(itemNode, nextCamera, camerasKvp.Key);
                            videoInputNode.Type = (UInt32)NodeTypes.VideoInput;
                            videoInputNode.GroupID = (UInt32)NodeTypes.VideoInput;
                            videoInputNode.SelectGroupID = (UInt32)NodeTypes.VideoInput;
                            AddNode(itemNode, videoInputNode);
                        }
                    }
                }
                if (device.SupportLinkedDevice)
                {
                    // When the link is already connected, the sub-devices are added now; otherwise
                    // they are added later by Device_initialValuesReceived.
                    if (device.LinkedDeviceConnected)
                    {
                        AddSubDevices(device, itemNode);
                    }
                    else
                    {
                        switch (device.InitialValuesState)
                        {
                            case InitialValuesState.Requested:
                            case InitialValuesState.Received:
                                // Unsubscribing before subscribing keeps exactly one handler
                                // attached, even when the same device is added again. Other
                                // initial-value states attach nothing.
                                device.initialValuesReceived -= Device_initialValuesReceived;
                                device.initialValuesReceived += Device_initialValuesReceived;
                                break;
                        }
                    }
                }
            }

            // Each column whose Tag is a ColumnsDescriptor gets its cell text from
            // GetColumnPropertyValue, matched to the cell by the column's index.
            foreach (ColumnHeader head in Columns)
            {
                ColumnsDescriptor descriptor = head.Tag as ColumnsDescriptor;
                if (descriptor != null) itemNode.GetCellInfo(Columns.IndexOf(head)).Text = GetColumnPropertyValue(device, descriptor.Property);
            }
            // Devices marked as new are shown bold; UnHighlight clears the bold again for selected
            // nodes.
            if (markAsNew)
            {
                itemNode.ModifyStyleItem(ElementStyleEn.Bold, markAsNew);
                itemNode.UpdateNodeStyle();
            }

            // A null parent places the device node at the root level.
            AddNode(null, itemNode);
            return itemNode;
        }

        /// <summary>
        /// Each entry in device.SubDevices becomes a child node named after the sub-device, with
        /// its cells filled the same way as the device row.
        /// </summary>
        private void AddSubDevices(IDevice device, DBTreeListViewNode parentNode)
        {
            if (device == null || parentNode == null) return;

            foreach (var subDeviceKvp in device.SubDevices)
            {
                DBTreeListViewNode itemNode = new DBTreeListViewNode(subDeviceKvp.Value.Name);
                itemNode.SetDataSource(subDeviceKvp.Value);
                itemNode.Type = (UInt32)NodeTypes.DeviceType;
                itemNode.GroupID = (UInt32)NodeTypes.DeviceType;
                itemNode.SelectGroupID = (UInt32)NodeTypes.DeviceType;
                itemNode.ImageIndex = itemNode.IconID;
                foreach (ColumnHeader head in Columns)
                {
                    ColumnsDescriptor descriptor = head.Tag as ColumnsDescriptor;
                    if (descriptor != null) itemNode.GetCellInfo(Columns.IndexOf(head)).Text = GetColumnPropertyValue(subDeviceKvp.Value, descriptor.Property);
                }

                AddNode(parentNode, itemNode);
            }
        }

        private DBTreeListViewNode CreateNodeVideoInput(DBTreeListViewNode nodeParent, Camera camera, int line)
        {
            // An empty camera name is replaced through ForceDefaultName before the node takes
            // camera.Name as its label.
            if (string.IsNullOrEmpty(camera.Name)) camera.ForceDefaultName();
            DBTreeListViewNode nodeControl = new DBTreeListViewNode(camera.Name);
            nodeControl.SetDataSource(camera);
            nodeControl.ImageIndex = nodeControl.IconID;
            nodeControl.UpdateAdvTreeCells();
            return nodeControl;
        }

        public override void SelectTargets(IIoTarget targets)
        {
            // Only the devices of the target are used for the selection.
            SelectDevices(targets.Devices);
        }

        /// <summary>
        /// Select all tree nodes which references the <paramref name="devices"/> items and unselect all other nodes
        /// (see <see cref="DBTreeListView.SelectedNodes"/>).
        /// </summary>
        /// <param name="devices">list of devices which shall be selected.</param>
        private void SelectDevices(IEnumerable<IDevice> devices)
        {
            // The selection is rebuilt while LockSelectedIndexChangedEvent is set; a single
            // SendSelectionChangedEvent follows after it is reset.
            LockSelectedIndexChangedEvent = true;
            lock (m_enumeratorLock)
            {
                SelectedNodes.Clear();
                IDevice treeNodeDevice;
                // Only top-level nodes are checked, so video-input and sub-device children are
                // never selected here. A node matches when its Tag is the same device reference.
                foreach (DBTreeListViewNode node in Nodes)
                {
                    treeNodeDevice = (IDevice)node.Tag;
                    if (treeNodeDevice != null)
                    {
                        foreach (IDevice selectedDevice in devices)
                        {
                            if (treeNodeDevice == selectedDevice)
                            {
                                node.Selected = true;
                                break;
                            }
                        }
                    }
                }
            }
            LockSelectedIndexChangedEvent = false;
            SendSelectionChangedEvent();
        }

        public void GetDevicesFromDeviceManager()
        {
            // Rebuilds the tree from scratch, adding permitted devices without the new-device bold
            // marking, inside one ManagedBeginUpdate/ManagedEndUpdate pair.
            ClearTree();
            IEnumerable<IDevice> devicelist = DeviceManager.Devices;
            ManagedBeginUpdate();
            foreach (IDevice device in devicelist)
            {
                if (AddDevicePermitted(device)) AddDeviceToListView(device, false);
            }
            ManagedEndUpdate();
        }

        /// <summary>
        /// Determines the with of the first (name) column in the tree view so eat up all invisible otherwise unused 
        /// area in the width of the tree view
        /// </summary>
        public void AlignColumnHeadWidth()
        {
            if (!m_alignColumnHeadWidthOnResize) return;
            // With fewer than three columns the name column is left unchanged.
            if (Columns.Count < 3) return;
            int width = Width;
            for (int i = 1; i < Columns.Count; i++)
            {
                // Example: Width 800 with the other columns at 90+160+110+80+80 = 520 leaves 280,
                // which becomes 250 after the 30 subtraction; if only 150 remained, the width
                // would be raised to 200.
                width -= Columns[i].Width.Absolute;
            }
            if (width < s_defaultColumnHeadNameWidth)
            {
                width = s_defaultColumnHeadNameWidth;
            }
            else
            {
                // subtract width to leave more space between the columns
                width -= 30;
            }

            Columns[0].Width.Absolute = width;
        }


        private void CreateColumnHeaders()
        {
            // index rises by one per column, so each comparer and width lookup uses the column's
            // creation position: Name 0, URL 1, Type 2, MAC 3 and so on.
            int index = 0;

            AdvTreeColumnHeader header = new AdvTreeColumnHeader();
            header.SortingEnabled = false;
            header.SortComparer = new StringAdvTreeComparer(header, index);
            AddColumnHead(DBProperty.Name, tr("Name"), ColumnWidth(index++, m_columnsWidth, s_defaultColumnHeadNameWidth), true, header);

            header = new AdvTreeColumnHeader();
            header.SortingEnabled = false;
            // The URL column gets an IP-address comparer; the other columns compare as strings.
            header.SortComparer = new IpAddressAdvTreeComparer(header, index);
            AddColumnHead(DBProperty.UrlID, "URL", ColumnWidth(index++, m_columnsWidth, 90), false, header);

            header = new AdvTreeColumnHeader();
            header.SortingEnabled = false;
            header.SortComparer = new StringAdvTreeComparer(header, index, (IComparer)header.SortComparer);
            AddColumnHead(DBProperty.Type, tr("Type"), ColumnWidth(index++, m_columnsWidth, 160), false, header);

            // Example: Detailed with both flags set gives 8 columns; with s_showPlatform false and
            // s_showPCN true, PCN takes index 6.
            switch(m_headerStyle)
            {
                case HeaderStyleEn.Detailed:
                    header = new AdvTreeColumnHeader();
                    header.SortingEnabled = false;
                    header.SortComparer = new StringAdvTreeComparer(header, index);
                    AddColumnHead(DBProperty.MacAddress, tr("MAC address"), ColumnWidth(index++, m_columnsWidth, 110), false, header);

                    header = new AdvTreeColumnHeader();
                    header.SortingEnabled = false;
                    header.SortComparer = new StringAdvTreeComparer(header, index);
                    AddColumnHead(DBProperty.HWVersion, tr("HW version"), ColumnWidth(index++, m_columnsWidth, 80), false, header);

                    header = new AdvTreeColumnHeader();
                    header.SortingEnabled = false;
                    header.SortComparer = new StringAdvTreeComparer(header, index);
                    AddColumnHead(DBProperty.SWVersion, tr("FW version"), ColumnWidth(index++, m_columnsWidth, 80), false, header);
                    if (s_showPlatform)
                    {
                        header = new AdvTreeColumnHeader();
                        header.SortingEnabled = false;
                        header.SortComparer = new StringAdvTreeComparer(header, index);
                        AddColumnHead(DBProperty.Platform, "Platform", ColumnWidth(index++, m_columnsWidth, 160), false, header);
                    }

                    if (s_showPCN)
                    {
                        header = new AdvTreeColumnHeader();
                        header.SortingEnabled = false;
                        header.SortComparer = new StringAdvTreeComparer(header, index);
                        AddColumnHead(DBProperty.ProjectCodeName, "PCN", ColumnWidth(index++, m_columnsWidth, 160), false, header);
                    }
                    break;

                case HeaderStyleEn.Short:
                    break;

                default:
                    Debug.Assert(false);
                    break;
            }
        }

        public void UpdateColumHeaders()
        {
            // The tree is cleared before the columns are replaced, so the tree is left empty and
            // must be filled again afterwards.
            ClearTree();
            Columns.Clear();
            UpdateColumHeadersVisibility();
            CreateColumnHeaders();
        }


        private void UpdateColumHeadersVisibility()
        {
            // Both keys default to false when absent from the app config.
            s_showPlatform = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Appearance/NetworkScanTree/Platform", false);
            s_showPCN = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Appearance/NetworkScanTree/ProjectCodeName", false);
        }

        private void NSTreeListView_treeFiltered(int obj)
        {
            // After a filter run the view scrolls back to the top; Update detaches this handler
            // while it filters and sorts.
            AutoScrollPosition = new Point(AutoScrollPosition.X, 0);
        }


        protected override bool FilterAS(string expression, DBTreeListViewNode node)
        {
            // A video-input node is judged by the device that owns its camera, so it matches
            // whenever its device matches; a node with neither device nor camera never matches.
            IDevice device = node.Tag as IDevice;
            if (device == null)
            {
                Camera camera = node.Tag as Camera;
                if (camera != null) device = camera.Device;
            }
            return FilterAS(expression, device);
        }


        protected bool FilterAS(string expression, IDevice device)
        {
            bool result = false;
            if (device != null)
            {
                FastExpression fe = new FastExpression(new ExpressionSolver(device));
                // The expression is solved against the device; any result other than "0" counts as
                // a match.
                result = (fe.EvaluateSecure(expression) != "0");
            }
            return result;
        }

        /// <summary>
        /// Update the tree view to match all entries in the devices list.
        /// </summary>
        /// <param name="devices"></param>
        public void Update(IEnumerable<IDevice> devices)
        {
            bool update = false;
            // Stays set only while existing nodes are scanned and selected removed nodes are
            // deselected.
            m_selectionChangedSuspended = true;
            List<DBTreeListViewNode>  nodesToRemove = new List<DBTreeListViewNode>();
            // Contains device network identifiers like ip address, mac address and serial number.
            // Be aware a hostname or deviceId cannot be used as short for network identification as
            // modems are able to change theire hostname or has no unique deviceId.
            List<string> existingNodes = new List<string>();
            // Determine devices being removed or updated.
            foreach (DBTreeListViewNode node in Nodes)
            {
                if (node.DBSourceObject is IDevice device)
                {
                    // Key format is URL_MAC_GUID, using SerialNumber when GUID is empty. Example:
                    // URL "u", MAC "m", empty GUID and serial "s" give "u_m_s".
                    existingNodes.Add($"{device.URL}_{device.MacAddress}_"
                        + $"{(string.IsNullOrEmpty(device.GUID) ? device.SerialNumber : device.GUID)}");
                    // Device is about to be removed.
                    if (device.ZombieTTL >= device.MaxTTL)
                    {
                        // A device whose ZombieTTL has reached MaxTTL loses its node; if that node
                        // was selected, the selection is refreshed later.
                        nodesToRemove.Add(node);
                        if (SelectedNodes.Contains(node))
                        {
                            SelectedNodes.Remove(node);
                            update = true;
                        }
                    }
                    // A selected, currently reachable device still at NotConfiguredIP forces a
                    // selection refresh, unless the previous Update already recorded an
                    // unconfigured selection.
                    if (SelectedNodes.Contains(node)
                        && device.ZombieTTL == 0
                        && device.URL.ID == NotConfiguredIP
                        && !m_unconfiguredDeviceSelected)
                    {
                        // Update IP-address in case RCPP+/Proxy detects the device during
                        // the wake light animation.
                        update = true;
                    }
                }
            }

            m_selectionChangedSuspended = false;

            ManagedBeginUpdate();
            // lock redrawing the treeview while adding or removing nodes
            ReloadFlag = true;
            #region Keeps virtual height to match its height
            // Keep active scroll position values so no scoll reset will occur while updating the tree.
            Point scrollPos = AutoScrollPosition;
            // The scrollbar can be hidden without resetting its position
            if (Math.Abs(scrollPos.Y) > AutoScrollMinSize.Height)
            {
                // A stored offset beyond the content height is treated as the top.
                scrollPos.Y = 0;
            }
            // The check avoids a division by zero if no content is present
            double scrollPos_rel =
                AutoScrollMinSize.Height == 0 ? 0
                : (double)Math.Abs(scrollPos.Y) / AutoScrollMinSize.Height;
            #endregion
            // Remove obsolete devices from tree view
            foreach (DBTreeListViewNode node in nodesToRemove)
            {
                if (node.DBSourceObject is IDevice removedDevice)
                    removedDevice.initialValuesReceived -= Device_initialValuesReceived;
                Nodes.Remove(node);
                // Removed nodes are disposed after leaving the tree.
                node.Dispose();
            }

            List<string> addedNodes = new List<string>();
            if (devices.Count() > 0)
            {
                // Determine wether the tree already contains nodes.
                // New nodes are only marked as new in that case.
                bool hasDeviceNodes = Nodes.Count > 0;
                // Add new devices, which does not yet exist in the tree view.
                foreach (IDevice insertDevice in devices)
                {
                    // Determines if device is already present.
                    Node treeNodeDevice = GetNode(insertDevice);
                    // The dedup and TTL checks below can only clear this flag, never set it.
                    bool insertPermitted = AddDevicePermitted(insertDevice);
                    string identificationString = $"{insertDevice.URL}_{insertDevice.MacAddress}_"
                        + $"{(string.IsNullOrEmpty(insertDevice.GUID) ? insertDevice.SerialNumber : insertDevice.GUID)}";
                    if (treeNodeDevice == null)
                    {
                        // device has multiple wlan drivers but they are all
                        // configured to the same ip and macaddress.
                        if (existingNodes.Contains(identificationString)
                                || addedNodes.Contains(identificationString))
                        {
                            // Item already present, dont add.
                            insertPermitted = false;
                        }
                    }
                    // Disconnected for more that MaxTTL -> remove
                    if (insertDevice.ZombieTTL >= insertDevice.MaxTTL)
                    {
                        insertPermitted = false;
                    }

                    // hasDeviceNodes is taken after removals, so devices added into an empty tree
                    // are not shown bold.
                    if (treeNodeDevice == null && insertPermitted)
                    {
                        addedNodes.Add(identificationString);
                        // New node is added to the root node.
                        AddDeviceToListView(insertDevice, hasDeviceNodes);
                    }
                }
            }
            ReloadFlag = false;
            ManagedEndUpdate();

            // The scroll-to-top handler is detached during filtering and sorting, because the
            // scroll position is restored below.
            treeFiltered -= NSTreeListView_treeFiltered;
            if (m_filter != null) m_filter.Filter(true);
            SortNodes(Nodes, true);
            RefreshItems();
            // The selection event is raised only when a selected device was removed or is still
            // unconfigured, and only in GridView mode.
            if (update && GridView)
            {
                SendSelectionChangedEvent();
            }
            treeFiltered += NSTreeListView_treeFiltered;

            #region Restores scroll position with respect to its sizes before and after update
            // If the content is shorter than the control, the view goes to the top. Example: ratio
            // 0.25 and new content height 2000 give -500.
            scrollPos.Y =
                AutoScrollMinSize.Height < Height ? 0
                : (int)(-1.0 * scrollPos_rel * AutoScrollMinSize.Height);
            AutoScrollPosition = scrollPos;
            #endregion
            // Recorded for the unconfigured-device check in the next Update.
            m_unconfiguredDeviceSelected = m_targets.Devices.Any(dev => dev.URL.ID == NotConfiguredIP);
        }

        private void Device_initialValuesReceived(IDevice device, bool succeeded)
        {
            if (device == null)
                return;

            DBTreeListViewNode node = GetNode(device);

            // The handler stays subscribed until an event arrives while the linked device is
            // connected and the node still exists; the succeeded flag is not used.
            if (node != null && device.LinkedDeviceConnected)
            {
                device.initialValuesReceived -= Device_initialValuesReceived;
                AddSubDevices(device, node);
            }
        }

        public void AddToSystem()
        {
            var dev = GetSelectedDevicesList();
            // The form opens only when every selected device is iSCSI. With an empty selection All
            // is true and the form receives null.
            if (dev.All(d => d.DeviceClassType == DeviceClassType.Iscsi))
            {
                StorageResourceAddIscsi formAddIscsi = new StorageResourceAddIscsi(
                    dev.Cast<IscsiDevice>().Where(iscsi => iscsi != null).FirstOrDefault());
                EventHandler close = null;
                // The close handler detaches itself and disposes the form, so each modeless form
                // cleans up after it closes.
                close = (s, a) =>
                {
                    formAddIscsi.Closed -= close;
                    formAddIscsi.Dispose();
                    formAddIscsi = null;
                };
                formAddIscsi.Closed += close;
                formAddIscsi.Show();
            }
        }


        public void UnHighlight()
        {
            foreach (Node node in SelectedNodes)
            {
                DBTreeListViewNode itemNode = node as DBTreeListViewNode;
                if (itemNode != null)
                {
                    itemNode.ModifyStyleItem(ElementStyleEn.Bold, false);
                }
            }
        }


        protected override IoTarget GetTargets(out string databaseID)
        {
            lock (this)
            {
                lock (m_enumeratorLock)
                {
                    m_targets = new IoTarget();
                    // The selected nodes are sorted through SCUtil.Sort before they are converted
                    // to targets, and m_targets keeps the result for Update.
                    IList targets = SCUtil.Sort(SelectedNodes);
                    m_targets = GetTargets(targets, out databaseID);
                    // Target devices with an empty URL.Username get the default admin user for
                    // their device type.
                    foreach (IDevice device in m_targets.Devices.Where(d => string.IsNullOrEmpty(d.URL.Username)))
                        device.URL.Username = DeviceTools.GetDefaultDeviceAdminUser(device.Type, "");
                }
            }
            return m_targets;
        }
        #endregion

        private void NSTreeListView_Resize(object sender, EventArgs e)
        {
            // On a resize the name column is realigned, then MarkOddEven is called.
            AlignColumnHeadWidth();
            MarkOddEven();
        }
    }
}
