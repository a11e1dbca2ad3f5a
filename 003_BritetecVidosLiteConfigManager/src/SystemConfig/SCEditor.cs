/*
 * Runs a two-pane dialog that allocates devices found by a network scan into a tree of system
 * configurations and then writes the differences back to each configuration database. The left
 * tree is refilled by NetworkScanDone, which also loads device initial values in batches of
 * m_loadAtOnce; the right tree is loaded when the form is shown. Drag-and-drop between or inside
 * the trees goes through DoDragDropWork and MoveNode, which change only the trees and mark
 * databases as changed. OK calls Save, which removes vanished pools and devices, queues group,
 * pool and storage writes, and queues DeviceCreator tasks for new devices. A one-second timer and
 * each creator's completion callback then poll the shared counters and close the dialog once every
 * task and write has finished.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Ixdalin.StoreManagerUI.Storage;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    public partial class SCEditor : IxdalinForm
    {
        #region member vars
        /// <summary>
        /// Left tree holding the scanned devices; built in the constructor rather than by the
        /// designer, and set to null in Dispose together with m_treeViewSys.
        /// </summary>
        private Britetec.VidosLite.ConfigManager.Resources.Devices.NSTreeListView m_treeViewNS;
        private SCTreeView m_treeViewSys;
        /// <summary>
        /// Set by DragOver on the right tree and cleared when a drag starts from the right tree;
        /// the right tree's DragDrop handler ignores a drop unless this flag is set, so a drop only
        /// counts after at least one DragOver over that tree.
        /// </summary>
        private bool m_dragOver;
        /// <summary>
        /// Number of DeviceCreator tasks that reported failure; a nonzero value sends
        /// CheckDeviceCreationStatus down the error branch instead of the normal close.
        /// </summary>
        private int m_erroneousDevice;
        /// <summary>
        /// Successful creations; counted only for the status line built by SetStatus.
        /// </summary>
        private int m_successfullDevice;
        /// <summary>
        /// Incremented for each DeviceCreator queued in AddChangeDevices and decremented for each
        /// completion, so it reaches zero once every queued creator has reported.
        /// </summary>
        private int m_remainingDevice;
        /// <summary>
        /// Creators started and not yet finished; ProgressCreatingDevices raises it and
        /// CreateDeviceFinishedInvoke lowers it.
        /// </summary>
        private int m_running;
        /// <summary>
        /// False while SavePriv is still building the work lists, which makes
        /// CheckDeviceCreationStatus return at once so the dialog cannot close on half-built state.
        /// </summary>
        private bool m_canExitDialog;
        /// <summary>
        /// License-type failures among m_erroneousDevice; a nonzero value adds an extra message
        /// before the general failure message.
        /// </summary>
        private int m_licenseErrors;
        /// <summary>
        /// True once all queued removals have been confirmed; the success branch of
        /// CheckDeviceCreationStatus waits for it.
        /// </summary>
        private bool m_removeDone;
        /// <summary>
        /// Replies counted by SystemConfigCollection_DBChanged whose xpath is listed in
        /// m_urlToRemove.
        /// </summary>
        private int m_removedCount;
        /// <summary>
        /// Number of removals whose replies are expected; compared with m_removedCount in
        /// CheckRemoveStatus.
        /// </summary>
        private int m_valuesToRemove;
        /// <summary>
        /// Set at the end of SavePriv so that CheckRemoveStatus cannot declare removal finished
        /// while more removals may still be queued.
        /// </summary>
        private bool m_removeProcessDone;
        /// <summary>
        /// Polls the creation status every 1000 ms after a save; its Elapsed event is marshalled
        /// through DeviceManager.SynchronizingObject.
        /// </summary>
        private System.Timers.Timer m_checkDeviceCreationStatusTimer;
        /// <summary>
        /// Pending DeviceCreator tasks keyed by TaskID; an entry leaves the dictionary when its
        /// completion is handled, and the dictionary also serves as the lock object for the status
        /// counters.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<int, DeviceCreator> m_deviceCreator = new System.Collections.Concurrent.ConcurrentDictionary<int, DeviceCreator>();
        /// <summary>
        /// Xpaths of pools and server-type devices removed during the save; only replies for these
        /// xpaths advance m_removedCount.
        /// </summary>
        private System.Collections.Specialized.StringCollection m_urlToRemove = new System.Collections.Specialized.StringCollection();
        /// <summary>
        /// Cleared once a final outcome has been handled, so the close or the error messages happen
        /// a single time even if the timer and a completion callback both reach the check.
        /// </summary>
        private bool m_checkStatus = true;
        /// <summary>
        /// IDs of databases whose part of the right tree was edited; IsChanged consults it, and
        /// only listed databases have pools or devices added, removed or reordered.
        /// </summary>
        private List<string> m_changedConfigs = new List<string>();
        /// <summary>
        /// Per database ID, URL IDs of devices removed from server-type databases; handed over in
        /// one call to StorageDescriptor.RemoveCompleteFromVrmDb after all removals.
        /// </summary>
        private Dictionary<string, List<string>> m_removedDevices = new Dictionary<string, List<string>>();
        /// <summary>
        /// Pending XML writes; each is started at the end of SavePriv and dropped from the list by
        /// its reply, and the dialog only closes once the list is empty.
        /// </summary>
        private List<SCAddRemoveItems> m_scAddRemoveItems = new List<SCAddRemoveItems>();
        /// <summary>
        /// URL IDs of removed devices whose stored password may need clearing on close;
        /// AddChangeDevices takes an ID out again when the device is still allocated somewhere in
        /// the tree.
        /// </summary>
        private List<string> m_checkClearDevicePassword = new List<string>();
        /// <summary>
        /// Per database ID, the pool IDs that receive the follow-up device write after all
        /// creations succeed; AddPoolSanityCheckToSave keeps each ID once.
        /// </summary>
        private Dictionary<string, List<int>> m_poolSanityCheckToSave = new Dictionary<string, List<int>>();
        /// <summary>
        /// Set while the mouse is in the top 17 pixels of either tree and cleared on mouse-up;
        /// while set, mouse moves do not start a drag.
        /// </summary>
        private bool m_doNotDragDrop = false;
        /// <summary>
        /// Format string whose {0} receives the database ID; filled by IsChanged for changed
        /// databases that are not open.
        /// </summary>
        private string m_errorMessageDbOffline;
        /// <summary>
        /// How many entries of m_devices have already been handed to initial-value loading;
        /// advanced by m_loadAtOnce after each batch.
        /// </summary>
        private int m_devicesLoaded;
        /// <summary>
        /// Device list taken on the first scan; DevicesForInitVal slices it into batches.
        /// </summary>
        private IEnumerable<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice> m_devices;
        /// <summary>
        /// Last task ID handed out through NewTaskID.
        /// </summary>
        private int taskID;
        /// <summary>
        /// Distinguishes the first NetworkScanDone, which rebuilds the left tree and starts batch
        /// loading, from later scans.
        /// </summary>
        private bool m_firstInitDone;
        /// <summary>
        /// Device class types excluded from initial-value loading on scans after the first.
        /// </summary>
        private static Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType[] skipInitVal = new Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType[]
        {
            Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType.DiBos,
            Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType.Divar,
            Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType.Gartevo,
            Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType.Onvif
        };
        /// <summary>
        /// Identifies the tree a drag started in; the enum value itself is the drag data, and
        /// handlers look it up under typeof(TreeEn).ToString().
        /// </summary>
        public enum TreeEn
        {
            NetworkScan,
            System
        }
        /// <summary>
        /// Upper bound on DeviceCreator tasks running at once, enforced by ProgressCreatingDevices.
        /// </summary>
        const int m_runningLimit = 20;

        // lazy loading
        private int m_loadAtOnce = 100;
        /// <summary>
        /// Nodes removed from the right tree during this session; dropping the same device back
        /// into the same database reuses the removed node's element instead of creating a new
        /// device.
        /// </summary>
        private List<SCTreeNode> m_removedDevicesTmp = new List<SCTreeNode>();
        /// <summary>
        /// Filled by GetAllDeviceGroups during CreateDeviceGroups and read by AddChangeDevices to
        /// find a device's group ID, so CreateDeviceGroups has to run first in SavePriv.
        /// </summary>
        private Dictionary<SCTreeNode, CNode> m_dictNodeToCNode = new Dictionary<SCTreeNode, CNode>();
        #endregion

        #region constructor 

#pragma warning disable IDE1006
        /// <summary>
        /// Filter box above the left tree; its text changes are forwarded to the tree's Filter
        /// method.
        /// </summary>
        private Britetec.VidosLite.ConfigManager.DBControls.FilterControl m_filterControlNS;
        /// <summary>
        /// Filter box above the right tree, wired the same way to m_treeViewSys.Filter.
        /// </summary>
        private Britetec.VidosLite.ConfigManager.DBControls.FilterControl m_filterControlSys;
#pragma warning restore IDE1006

        /// <summary>
        /// Builds both trees in code, wires the drag, mouse, change and scan events, and starts a
        /// network scan; every handler attached here is detached again in SCEditor_FormClosing.
        /// </summary>
        public SCEditor(Britetec.VidosLite.ConfigManager.Resources.Devices.FormsSystemDeviceResourceView resourceView, Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceResourceView devResourceView)
        {
            // Must run first, since the next line takes the designed size as the minimum.
            InitializeComponent();
            // The designed size becomes the lower limit, so restoring a saved rectangle or
            // resizing cannot shrink the window below the layout the designer set up.
            this.MinimumSize = this.Size;
            // restore location in configuration file
            Config.RestoreDialogRect("/config/ConfigManager/DeviceAllocator", this, new Britetec.VidosLite.ConfigManager.Utility.Rect(this.Top, this.Left, this.Width, this.Height));
           
            // Replaces the designer's literal texts with translated ones; tr uses the "SCEditor"
            // context.
            this.Text = tr("Device Allocator");
            m_labelNonAllocatedDevices.Text = tr("Installed devices");
            m_labelAllocatedDevices.Text = tr("Allocated devices");
            m_labelNonAllocatedDevices.Font = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.IxdalinStyle.GetFontContent(Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.IxdalinStyle.Size.Standard).Font;
            m_labelAllocatedDevices.Font = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.IxdalinStyle.GetFontContent(Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.IxdalinStyle.Size.Standard).Font;
            m_buttonOK.Text = tr("OK");
            m_buttonCancel.Text = tr("Cancel");
            // Only the translated format string is stored here; the database ID is filled in later
            // by IsChanged.
            m_errorMessageDbOffline = tr("VRM {0} is off-line. Changes could not be saved.");

            //setup icon
            this.Icon = Britetec.VidosLite.ConfigManager.Icons.IconManager.CmIcon;
            // Dialog background colour, also copied onto both filter controls below.
            this.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;

            // The recording checkbox is offered only when the root configuration is a server
            // database; its state becomes RecordingFlag for devices created in server-type
            // databases.
            if(SystemConfigCollection.RootSystemConfig != null && SystemConfigCollection.RootSystemConfig.Type == SCDBType.Server)
            {
                m_chkboxVRM.Visible = true;
                m_chkboxVRM.Text = tr("Recordings managed by VRM");

            }
            else
            {
                // Hidden for other root types; the checkbox value is then still read in
                // AddChangeDevices, but only for server-type databases.
                m_chkboxVRM.Visible = false;
            }

            //0
            m_filterControlNS = new FilterControl(false, false);
            // Filter control sits in row 1 of the table; row 0 holds the labels at 20 pixels and
            // row 2 takes the remaining height for the tree.
            m_filterControlNS.BackColor = this.BackColor;
            m_filterControlNS.ReflectionAutocompleteEnabled = true;
            m_filterControlNS.Dock = DockStyle.Fill;
            // Column 0 is the left pane, column 1 the right pane, each 50 percent wide.
            m_tableLayoutPanel.Controls.Add(m_filterControlNS, 0, 1);
            m_filterControlNS.SetReflectionAutocompleteParent(this);

            // Left tree in DevicesEditor style with the short header; devices offered to it are
            // checked by m_treeViewNS_addDevicePermitted.
            m_treeViewNS = new Britetec.VidosLite.ConfigManager.Resources.Devices.NSTreeListView(devResourceView, SCTreeView.ViewStyleEn.DevicesEditor, Britetec.VidosLite.ConfigManager.Resources.Devices.NSTreeListView.HeaderStyleEn.Short);
            ((System.ComponentModel.ISupportInitialize)(m_treeViewNS)).BeginInit();
            // The tree's own drag-drop is switched off; dragging is driven by the form through
            // MouseMove, DoDragDrop and the handlers attached below.
            this.m_treeViewNS.DragDropEnabled = false;
            this.m_treeViewNS.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_treeViewNS.Location = new System.Drawing.Point(0, 0);            
            this.m_treeViewNS.TabIndex = 0;
            this.m_treeViewNS.Name = "m_treeViewNS";
            this.m_treeViewNS.Text = "m_treeViewNS";
            this.m_treeViewNS.AlignColumnHeadWidthOnResize = true;
            // Sorts by the third column, ascending.
            this.m_treeViewNS.SortColumnIndex = 2;
            this.m_treeViewNS.ColumnHeaderSortDirection = DevComponents.AdvTree.eSortDirection.Ascending;
            
            this.m_treeViewNS.AllowDrop = true;
            // Assigned as the tree's addDevicePermitted callback, which applies the type, error
            // and root-configuration rules.
            this.m_treeViewNS.addDevicePermitted = m_treeViewNS_addDevicePermitted;
            this.m_treeViewNS.DragEnter += new System.Windows.Forms.DragEventHandler(this.m_treeViewNS_DragEnter);
            this.m_treeViewNS.DragOver += new System.Windows.Forms.DragEventHandler(this.m_treeViewNS_DragOver);
            this.m_treeViewNS.DragDrop += new System.Windows.Forms.DragEventHandler(this.m_treeViewNS_DragDrop);
            this.m_treeViewNS.MouseMove += new System.Windows.Forms.MouseEventHandler(this.m_treeViewNS_MouseMove);
            // Both trees share one MouseUp handler, which re-arms dragging after the pointer was
            // in the filter area.
            this.m_treeViewNS.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_treeView_MouseUp);
            // Placeholder node shown until the first NetworkScanDone clears the left tree.
            this.m_treeViewNS.AddNode(null, new DBTreeListViewNode(ConfigManagerMainWindow.ScanningNetwork), true, -1);
            this.m_tableLayoutPanel.Controls.Add(this.m_treeViewNS, 0, 2);
            ((System.ComponentModel.ISupportInitialize)(m_treeViewNS)).EndInit();

            // Typing in the left filter box filters the left tree.
            m_filterControlNS.textChangedEvent += m_treeViewNS.Filter;


            // 
            // m_treeView
            // 
            m_filterControlSys = new FilterControl(false, false);
            m_filterControlSys.BackColor = this.BackColor;
            m_filterControlSys.ReflectionAutocompleteEnabled = true;
            m_filterControlSys.Dock = DockStyle.Fill;
            m_tableLayoutPanel.Controls.Add(m_filterControlSys, 1, 1);
            m_filterControlSys.SetReflectionAutocompleteParent(this);

            // Right tree showing the configuration databases and their devices, groups, pools and
            // storages.
            m_treeViewSys = new SCTreeView(resourceView, SCTreeView.ViewStyleEn.DevicesEditor);
            ((System.ComponentModel.ISupportInitialize)(m_treeViewSys)).BeginInit();
            // As with the left tree, dragging is handled by the form, not by the control.
            this.m_treeViewSys.DragDropEnabled = false;
            this.m_treeViewSys.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_treeViewSys.Location = new System.Drawing.Point(0, 0);
            this.m_treeViewSys.TabIndex = 0;
            this.m_treeViewSys.Name = "m_treeViewSys";
            this.m_treeViewSys.Text = "m_treeViewSys";            
            this.m_treeViewSys.AlignColumnHeadWidthOnResize = true;

            this.m_treeViewSys.AllowDrop = true;
            this.m_treeViewSys.DragEnter += new System.Windows.Forms.DragEventHandler(this.m_treeViewSys_DragEnter);
            this.m_treeViewSys.DragOver += new System.Windows.Forms.DragEventHandler(this.m_treeViewSys_DragOver);
            this.m_treeViewSys.DragDrop += new System.Windows.Forms.DragEventHandler(this.m_treeViewSys_DragDrop);
            this.m_treeViewSys.MouseMove += new System.Windows.Forms.MouseEventHandler(this.m_treeViewSys_MouseMove);
            this.m_treeViewSys.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_treeView_MouseUp);
            // Records every node removed from the right tree in m_removedDevicesTmp.
            this.m_treeViewSys.AfterNodeRemove += m_treeViewSys_AfterNodeRemove;
            // Marks a database as changed; Save writes only to databases that appear in
            // m_changedConfigs.
            m_treeViewSys.configForDBChanged += OnConfigforDbChanged;
            this.m_tableLayoutPanel.Controls.Add(this.m_treeViewSys, 1, 2);
            ((System.ComponentModel.ISupportInitialize)(m_treeViewSys)).EndInit();

            // Typing in the right filter box filters the right tree.
            m_filterControlSys.textChangedEvent += m_treeViewSys.Filter;

            // Created here but not started until SavePriv has queued its work.
            m_checkDeviceCreationStatusTimer = new System.Timers.Timer(1000);
            m_checkDeviceCreationStatusTimer.Elapsed += new System.Timers.ElapsedEventHandler(CheckDeviceCreationStatusTimerEventProcessor);
            // Elapsed is raised through this synchronizing object, so CheckDeviceCreationStatus
            // runs on that object's thread rather than a pool thread.
            m_checkDeviceCreationStatusTimer.SynchronizingObject = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.SynchronizingObject;

            // Database change replies arrive here and are counted against m_urlToRemove.
            SystemConfigCollection.scDBChanged += this.SystemConfigCollection_DBChanged;

            // The handler is attached before Scan is called, and the first result replaces the
            // placeholder node in the left tree.
            Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanRcpPlusDevices.networkScanDone += NetworkScanDone;
            Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanRcpPlusDevices.Scan();

            // Layout is suspended for the whole resize drag and resumed when it ends.
            this.ResizeBegin += SCEditor_ResizeBegin;
            this.ResizeEnd += SCEditor_ResizeEnd;

        }
        #endregion 


        /// <summary>
        /// Next batch of m_devices for initial-value loading: at most m_loadAtOnce entries from
        /// position m_devicesLoaded. With 250 devices and 200 loaded, fromRange is 50 and
        /// GetRange(200, 50) returns the last 50; with 300 loaded it is -50 and an empty list is
        /// returned. m_devices is set by the first NetworkScanDone before this is read.
        /// </summary>
        private List<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice> DevicesForInitVal
        {
            get
            {
                int fromRange = m_devices.Count() - m_devicesLoaded;
                if(fromRange <= 0)
                {
                    return new List<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice>();
                }
                
                // The enumerable is copied into a new list on every read before slicing.
                return m_devices.ToList().GetRange(m_devicesLoaded, (fromRange < m_loadAtOnce) ? fromRange : m_loadAtOnce);
            }
        }

        /// <summary>
        /// Pre-increments, so the first task ID is 1 and each DeviceCreator gets a distinct key in
        /// m_deviceCreator.
        /// </summary>
        private int NewTaskID
        {
            get
            {
                return ++taskID;
            }
        }

        /// <summary>
        /// Translates with the fixed context "SCEditor".
        /// </summary>
        private string tr(string text)
        {
            return Britetec.Translator.Translate("SCEditor", text);
        }

        #region misc routines

        /// <summary>
        /// Adds a database ID once; repeated notifications for the same database are ignored.
        /// </summary>
        private void OnConfigforDbChanged(string dbID)
        {
            if (!m_changedConfigs.Contains(dbID))
            { 
                m_changedConfigs.Add(dbID);
            }
        }

        /// <summary>
        /// Returns the deepest node whose top edge is at or above y. It keeps the last sibling
        /// whose Bounds.Top is not below y, then repeats in that sibling's children and prefers a
        /// child match. With roots at tops 0, 20 and 40 and y = 30, the node at 20 is taken; if it
        /// has a child at top 25, that child is returned. The loop relies on siblings being in
        /// display order.
        /// </summary>
        private DevComponents.AdvTree.Node GetNodeAbove(DevComponents.AdvTree.NodeCollection nodes, int y)
        {
            DevComponents.AdvTree.Node nodeAbove = null;
            DevComponents.AdvTree.Node nodeChildren = null;
            foreach (DevComponents.AdvTree.Node node in nodes)
            {
                if (node.Bounds.Top > y)
                {
                    break;
                }
                nodeAbove = node;

            }
            // Children are searched only under the chosen sibling; if none of them starts above y,
            // the sibling itself is returned.
            if (nodeAbove != null && nodeAbove.Nodes.Count > 0)
            {
                nodeChildren = GetNodeAbove(nodeAbove.Nodes, y);
                if (nodeChildren != null)
                {
                    return nodeChildren;
                }
            }
            return nodeAbove;

        }

        /// <summary>
        /// True if any node at any depth starts below y; the drop handler uses it to tell a drop
        /// between rows from a drop past the last row.
        /// </summary>
        private bool HasNodesBelow(DevComponents.AdvTree.NodeCollection nodes, int y)
        {
            foreach (DevComponents.AdvTree.Node node in nodes)
            {
                if (node.Bounds.Top > y)
                {
                    return true;
                }

                if (HasNodesBelow(node.Nodes, y))
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Depth-first search for the exact node object in the collection and all its descendants.
        /// </summary>
        private bool IsChild(DevComponents.AdvTree.NodeCollection nodes, DevComponents.AdvTree.Node node)
        {
            foreach (DevComponents.AdvTree.Node n in nodes)
            {
                if (n == node)
                {
                    return true;
                }

                if (IsChild(n.Nodes, node))
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Builds the status line from the four counters; the lock matches the one held while
        /// CreateDeviceFinishedInvoke updates them.
        /// </summary>
        private void SetStatus()
        {
            lock (m_deviceCreator)
            {
                m_labelStatus.Text = tr("Devices successfully allocated:") + " " + m_successfullDevice + tr(", not allocated:") + " " + m_erroneousDevice + tr(", remaining for allocation:") + " " + m_remainingDevice + tr(", running allocations:") + " " + m_running;
            }
        }

        /// <summary>
        /// Records a pool of a database for the follow-up write after saving; both the database
        /// entry and the pool ID are added once only.
        /// </summary>
        private void AddPoolSanityCheckToSave(string systemConfigID, int poolID)
        {
            List<int> plist=null;
            if (!m_poolSanityCheckToSave.TryGetValue(systemConfigID, out plist))
            {
                plist = new List<int>();
                m_poolSanityCheckToSave.Add(systemConfigID, plist);
            }
            if (!plist.Contains(poolID))
            {
                plist.Add(poolID);
            }
        }
        #endregion


        #region Nodes/Devices operations

        /// <summary>
        /// Decides which devices the left tree lists: null devices, devices of excluded types or
        /// classes, devices carrying an Error, and devices the root configuration does not accept
        /// are left out.
        /// </summary>
        private bool m_treeViewNS_addDevicePermitted(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device)
        {
            if(device == null)
            {
                return false;
            }

            //ignore i4 and non rcpplusdevice
            if (device.Type == (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceDef.DevType.DT_Mobile ||
                device.Type == 0 ||
                device.DeviceClassType == Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType.Iscsi)
            {
                return false;
            }

            // A device with a pending error is not listed at all.
            if(device.Error != null)
            {
                return false;
            }

            // Applies the same rule used for moves into the root configuration.
            if (!DevicePermitted(device.Type, SystemConfigCollection.RootSystemConfig))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The only refusal is a DT_IPRECORDER device for a configuration whose own device is in
        /// the storage manager family; a null configuration or a configuration without a device
        /// accepts every type.
        /// </summary>
        private bool DevicePermitted(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType deviceType, ISystemConfig systemConfig)
        {
            if (systemConfig != null && systemConfig.Device != null)
            {
                if (systemConfig.Device.IsStorageManagerFamily &&
                    deviceType == (Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType)(int)Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceDef.DevType.DT_IPRECORDER)
                {
                    // StoreManager can't record ANR
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// A read-only destination is refused here with a message naming its ID; every other case
        /// goes to SCUtil.AddDevicePermitted, which also gets the list of configurations in the
        /// right tree that already hold the device's URL ID.
        /// </summary>
        private bool AddDevicePermitted(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device, ISystemConfig systemConfigSrc, ISystemConfig systemConfigDest, bool moveNode, out AddDevicePermittedResult result)
        {
            if(systemConfigDest.ReadOnly)
            {
                result = new AddDevicePermittedResult();
                result.ErrMsg = String.Format(tr("The element '{0}' is not writable - ignoring."), systemConfigDest.ID);
                return false;
            }

            return SCUtil.AddDevicePermitted(device, systemConfigSrc, systemConfigDest, moveNode, m_treeViewSys.GetSystemConfigListByDeviceUrlID(device.URL.ID, null), out result);
        }

        /// <summary>
        /// Allows every drag that starts in the left tree; for a drag from the right tree it
        /// refuses a selected license group and a selected read-only node. The read-only test
        /// applies only when the node's runtime type is exactly SCTreeNode.
        /// </summary>
        private bool DragDropAllowedOnNSTree(DragEventArgs e)
        {
            TreeEn source;

            // Reads back the TreeEn value passed to DoDragDrop, stored under its type name.
            source = (TreeEn)e.Data.GetData(typeof(TreeEn).ToString());

            if (source == TreeEn.System)
            {
                // check permission on the nodes to be allocated
                DBTreeListViewNode nodeToAllocated = (DBTreeListViewNode)m_treeViewSys.SelectedNode;
                if (nodeToAllocated != null)
                {
                    if (nodeToAllocated.IsType((uint)SCTreeNodeType.LicenseGroup))
                    {
                        return false;
                    }
                    if (nodeToAllocated.GetType() == typeof(SCTreeNode) &&
                        ((SCTreeNode)nodeToAllocated).ReadOnly)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Decides whether a drop at the cursor is allowed on the right tree. The selected node is
        /// checked first when the drag came from the right tree, then the node under the cursor.
        /// Group and iSCSI nodes get their own placement rules, and a drop on empty space accepts
        /// only devices and groups.
        /// </summary>
        private bool DragDropAllowedOnSystemTree(DragEventArgs e)
        {
            TreeEn source;
            DBTreeListViewNode nodeToAllocated = null;
            DBTreeListViewNode nodeBelowMouse;
            source = (TreeEn)e.Data.GetData(typeof(TreeEn).ToString());

            if (source == TreeEn.System)
            {
                // check permission on the nodes to be allocated
                nodeToAllocated = (DBTreeListViewNode)m_treeViewSys.SelectedNode;
                if (nodeToAllocated != null)
                {
                    // Local master-device and local group nodes, as matched by IsType with the
                    // combined mask, are never dragged inside the right tree.
                    if (nodeToAllocated.IsType((uint)(SCTreeNodeType.LocalRelatedMasterDevice | SCTreeNodeType.LocalGroup)))
                    {
                        return false;
                    }
                    if (nodeToAllocated.IsType(SCTreeNodeType.iSCSI) &&
                        nodeToAllocated.Parent != null)
                    {
                        DBTreeListViewNode dbParent = (DBTreeListViewNode)nodeToAllocated.Parent;
                        if (dbParent != null && dbParent.IsType(SCTreeNodeType.SSUnmanaged))
                        {
                            //we don't allocate direct iSCSI from VRM into VRM
                            return false;
                        }
                    }

                    // Read-only nodes stay where they are.
                    if (nodeToAllocated.GetType() == typeof(SCTreeNode) &&
                        ((SCTreeNode)nodeToAllocated).ReadOnly)
                    {
                        return false;
                    }
                }
            }

            // Node under the cursor, looked up with the raw DragEventArgs coordinates.
            nodeBelowMouse = m_treeViewSys.GetTreeViewNodeAt(e.X, e.Y);
            if (nodeBelowMouse != null)
            {
                if (nodeToAllocated != null)
                {
                    // A group cannot be dropped onto a group inside itself, which would make it
                    // its own ancestor.
                    if (nodeToAllocated.IsType(SCTreeNodeType.Group) &&
                        nodeBelowMouse.IsType(SCTreeNodeType.Group) &&
                        nodeToAllocated.ContainsChildNode(nodeBelowMouse))
                    {
                        return false;
                    }

                    // iSCSI nodes stay within their owning configuration: it must be known, the
                    // same on both sides and writable, and the target must be a managed storage
                    // system or the virtual storage root.
                    if (nodeToAllocated.IsType(SCTreeNodeType.iSCSI))
                    {
                        ISystemConfig scsiOwner = SCTreeView.GetSystemConfig(nodeToAllocated, false);
                        ISystemConfig nodeBelowMouseOwner = SCTreeView.GetSystemConfig(nodeBelowMouse, false);
                        if (scsiOwner == null && nodeBelowMouseOwner == null ||
                            scsiOwner != nodeBelowMouseOwner ||
                            nodeBelowMouseOwner.ReadOnly)
                        {
                            return false;
                        }

                        if (nodeBelowMouse.IsType(SCTreeNodeType.SSManaged))
                        {
                            return true;
                        }

                        // Dropping on the virtual storage root is allowed when it is empty or
                        // holds no managed storage system; a root that already has one managed
                        // child refuses.
                        if (nodeBelowMouse.IsType(SCTreeNodeType.VirtualStorageSystemsRootNode))
                        {
                            if (nodeBelowMouse.Nodes == null || nodeBelowMouse.Nodes.Count == 0)
                            {
                                return true;
                            }
                            foreach (DBTreeListViewNode node in nodeBelowMouse.Nodes)
                            {
                                if (node.IsType((uint)SCTreeNodeType.SSManaged))
                                {
                                    return false;
                                }
                            }
                            return true; // max one managed system
                        }
                        return false; // shall not be here
                    }
                }


                // Nodes that IsType does not match against the All mask are accepted here.
                if (!nodeBelowMouse.IsType((uint)SCTreeNodeType.All))
                {
                    // dirty trick, we don't have all cases in the code ...
                    // thats the case when an element will placed after root node (all)
                    return true; // all root nodes
                }
                // License groups never accept drops.
                if (nodeBelowMouse.IsType((uint)SCTreeNodeType.LicenseGroup))
                {
                    return false;
                }
            }
            else
            {
                // Empty space below the rows: only devices and groups may be placed there.
                if (nodeToAllocated != null &&
                    (!nodeToAllocated.IsType(SCTreeNodeType.Device) && !nodeToAllocated.IsType(SCTreeNodeType.Group)))
                {
                    // just allow devices/groups after/before root nodes
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Called by the timer and after every creator completion. Succeeds and closes when no
        /// creator or write is pending, none failed and all removals are confirmed; it then writes
        /// the pool follow-up values. Reports errors and closes when creators are done but some
        /// failed.
        /// </summary>
        private void CheckDeviceCreationStatus()
        {
            // Does nothing while SavePriv is still running or after an outcome was handled.
            if (!m_canExitDialog || !m_checkStatus)
            {
                return;
            }
            // Refreshes m_removeDone before it is used below, then updates the status line.
            CheckRemoveStatus();
            SetStatus();

            if (m_deviceCreator.Count == 0 &&
                m_erroneousDevice == 0 &&
                m_removeDone &&
                m_scAddRemoveItems.Count == 0)
            {
                m_checkStatus = false;
                m_checkDeviceCreationStatusTimer.Stop();

                //sanity check on recording sessions
                uint valuePoolSanityCheckOpCode = 0xD01E0431;
                foreach (KeyValuePair<string, List<int>> kv in m_poolSanityCheckToSave)
                {
                    ISystemConfig sc = SystemConfigCollection.Get(kv.Key);
                    if (sc != null && sc.Device != null)
                    {
                        foreach (int poolID in kv.Value)
                        {
                            // Writes the value 1 with the pool ID as the numeric argument on the
                            // owning configuration's device, for each pool collected during the
                            // save.
                            sc.Device.WriteDeviceValue((Britetec.RcpPlus.OpCode)valuePoolSanityCheckOpCode, (ushort)poolID, 1, new ValueOptions());
                        }
                    }
                }

                PerformanceDebugLogger.Log("SCEditor.CheckDeviceCreationStatus() Done", PerformanceDebugLogger.PerformanceLoggerSource.Other);
                this.Cursor = System.Windows.Forms.Cursors.Default;
                if (IsHandleCreated)
                {
                    // Closing is posted through BeginInvoke so it runs after the current handler
                    // returns; without a window handle the dialog is not closed here.
                    this.BeginInvoke(new Action(delegate { this.Close(); }));
                }
            }
            else if (m_deviceCreator.Count == 0 &&
                m_erroneousDevice != 0 &&
                m_scAddRemoveItems.Count == 0)
            {
                // Stops a second caller from showing the messages again.
                if (!m_checkStatus)
                {
                    return;
                }
                m_checkStatus = false;
                m_checkDeviceCreationStatusTimer.Stop();

                this.Cursor = System.Windows.Forms.Cursors.Default;
                // Example: with one license failure and two other failures, the license message
                // appears first and then the general message; the dialog closes after both.
                if (m_licenseErrors > 0)
                {
                    Britetec.VidosLite.ConfigManager.Dialogs.TopMostMessageBox.Show(tr("Not enough licensed channels."),
                        tr("Error"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
                Britetec.VidosLite.ConfigManager.Dialogs.TopMostMessageBox.Show(tr("Not all devices could be created."),
                    tr("Error"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                PerformanceDebugLogger.Log("SCEditor.CheckDeviceCreationStatus() Done", PerformanceDebugLogger.PerformanceLoggerSource.Other);
                if (IsHandleCreated)
                {
                    this.BeginInvoke(new Action(delegate { this.Close(); }));
                }
            }
        }

        /// <summary>
        /// Removal counts as finished only when the reply count matches the expected count and
        /// SavePriv has finished queuing; with zero expected, SavePriv sets m_removeDone itself.
        /// </summary>
        private void CheckRemoveStatus()
        {
            if (m_removedCount == m_valuesToRemove && m_removeProcessDone)
            {
                m_removeDone = true;
            }
        }

        /// <summary>
        /// NetworkScan is suspended for the whole save and resumed in finally even if SavePriv
        /// throws. The catch logs and reports any exception, and a failed save leaves the dialog
        /// open with its controls disabled.
        /// </summary>
        private void Save()
        {
            try
            {
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                // Suspend NetworkScan during Save
                Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanRcpPlusDevices.Suspend();
                // Returns once the work is queued; the outcome is handled later by the timer and
                // the completion callbacks.
                SavePriv();
                return;
            }
            catch (Exception ex)
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                CmLog.Log(LoggingType.Error, "SCEditor.Save() failed: " + ex);
                Britetec.VidosLite.ConfigManager.Dialogs.TopMostMessageBox.Show(tr("Changes could not be saved.") + "\n" + ex.Message,
                    tr("Error"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                // Resume NetworkScan after Save
                Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanRcpPlusDevices.Resume();
            }
        }

        /// <summary>
        /// Runs the save in a fixed order: duplicate-GUID warning, removal of vanished devices and
        /// pools, device groups, new pools, new or changed devices, then storage pools. Afterwards
        /// it shows collected warnings, starts the queued writes and the first creators, and starts
        /// the status timer.
        /// </summary>
        private void SavePriv()
        {
            PerformanceDebugLogger.Log("SCEditor.Save() Start", PerformanceDebugLogger.PerformanceLoggerSource.Other);
            CmLog.Log(LoggingType.Information, "SCEditor.Save() Start");
            // Shows a warning for devices sharing a GUID; the save goes on whatever the result.
            CheckChangeDevices(SystemConfigCollection.RootSystemConfig, m_treeViewSys.Nodes);
            // Editing is blocked from here on, because the trees are now the source the queued
            // work was built from.
            m_treeViewNS.Enabled = false;
            m_treeViewSys.Enabled = false;
            m_chkboxVRM.Enabled = false;
            m_buttonOK.Enabled = false;
            // Holds off CheckDeviceCreationStatus until the work lists are complete.
            m_canExitDialog = false;

            List<string> errors = new List<string>();
            // remove from dbclick devices which are not available anymore
            ArrayList nodes = m_treeViewSys.GetNodes(null, (ushort)SCTreeNodeType.Device);

            foreach (SCTreeNode scNode in nodes)
            {
                if(scNode.Device == null) {
                    continue;
                }
                string key = scNode.Device.URL.ID;
                // A device that is not a child server of the root but has its own configuration
                // database is itself checked for vanished devices and pools.
                if (!SystemConfigCollection.RootSystemConfig.ChildServers.Contains(key))
                {
                    ISystemConfig dev = SystemConfigCollection.Get(key);
                    if (dev != null)
                    {
                        RemoveUnusedDevices(dev, scNode, errors);
                        RemoveUnusedPools(dev, scNode, errors);
                    }
                }
            }

            // The root database is handled last, after the per-device databases.
            RemoveUnusedPools(SystemConfigCollection.RootSystemConfig, null, errors);
            RemoveUnusedDevices(SystemConfigCollection.RootSystemConfig, null, errors);
            // Storage cleanup for removed devices runs once with the whole per-database list.
            if (m_removedDevices.Count > 0)
            {
                Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement.StorageList.StorageDescriptor.RemoveCompleteFromVrmDb(m_removedDevices);
            }
            // add devices which are new
            CreateDeviceGroups();
            AddPools(SystemConfigCollection.RootSystemConfig, m_treeViewSys.Nodes, errors);
            // Running position for device order in the root database; groups share it, so order
            // counts across group boundaries.
            int index = 0;
            // Resort and the change event happen only if some device got a new OrderID.
            if (AddChangeDevices(SystemConfigCollection.RootSystemConfig, m_treeViewSys.Nodes, errors, ref index))
            {
                SystemConfigCollection.RootSystemConfig.SCDeviceCollection.Resort();
                (SystemConfigCollection.RootSystemConfig as SystemConfig).SendDBChangedByExternalEvent();
            }

            // Updates pool assignments of iSCSI storages after devices are in place.
            UpdateStorages(SystemConfigCollection.RootSystemConfig, m_treeViewSys.Nodes, errors);

            // Warnings such as offline databases are shown modally; the save continues afterwards.
            if (errors.Count > 0)
            {
                StringCollection sc = new StringCollection();
                sc.AddRange(errors.ToArray());

                Britetec.VidosLite.ConfigManager.Dialogs.MsgListDialog md = new Britetec.VidosLite.ConfigManager.Dialogs.MsgListDialog("", "", sc, tr("Warning"), MessageBoxButtons.OK);
                md.ShowDialog();
            }
            // From here on, CheckDeviceCreationStatus may act on the counters.
            m_canExitDialog = true;
            m_removeProcessDone = true;
            // Without queued removals, nothing will ever raise m_removedCount, so removal is
            // marked done here.
            if (m_valuesToRemove == 0)
            {
                m_removeDone = true;
            }

            // Locked because scAddRemoveItems_reply removes entries from the same list.
            lock (m_scAddRemoveItems)
            {
                foreach (SCAddRemoveItems sca in m_scAddRemoveItems)
                {
                    sca.Start();
                }
            }

            // Starts up to m_runningLimit creators; later ones start as earlier ones finish.
            ProgressCreatingDevices();
            m_checkDeviceCreationStatusTimer.Start();
            PerformanceDebugLogger.Log("SCEditor.Save() End", PerformanceDebugLogger.PerformanceLoggerSource.Other);
            CmLog.Log(LoggingType.Information, "SCEditor.Save() End");
        }


        /// <summary>
        /// Rebuilds the device group XML for every database that supports groups and queues a write
        /// only where it differs from the stored /system/deviceGroups content. GUIDs are checked or
        /// created for each group node before serialising.
        /// </summary>
        private void CreateDeviceGroups()
        {
            // get all groups
            Dictionary<ISystemConfig, List<CNode>> groups = new Dictionary<ISystemConfig, List<CNode>>();
            GetAllDeviceGroups(SystemConfigCollection.RootSystemConfig, m_treeViewSys.Nodes, ref groups);
            foreach (KeyValuePair<ISystemConfig, List<CNode>> kv in groups)
            {
                foreach (CNode node in kv.Value)
                {
                    Britetec.VidosLite.ConfigManager.Collections.CNodeTools.CheckCreateGUIDs(node);
                }
            }
            // Each database gets a new deviceGroups element filled from its top-level groups and
            // their children.
            foreach (KeyValuePair<ISystemConfig, List<CNode>> kv in groups)
            {
                XmlElement root = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.deviceGroups]);
                foreach (CNode node in kv.Value)
                {
                    SCDeviceGroupTools.CreateDeviceGroupsInnerXml(root, node);
                }
                string xpath = "/system/deviceGroups";
                string xml = kv.Key.GetValue(xpath, "");
                // Unchanged group XML causes no write, so a save without group edits leaves
                // m_scAddRemoveItems untouched for that database.
                if (xml != root.InnerXml)
                {
                    SCAddRemoveItems scAddRemoveItems = new SCAddRemoveItems(scAddRemoveItems_reply,
                                            kv.Key, xpath, root.InnerXml);
                    m_scAddRemoveItems.Add(scAddRemoveItems);
                    CmLog.Log(LoggingType.Information, $"SCEditor: Update device groups. Database \"{kv.Key.ID}\"");
                }

            }
        }

        /// <summary>
        /// For a changed database, removes each pool whose tree node is missing, counting it as an
        /// expected reply and recording it for the follow-up write. Then recurses into
        /// storage-manager-family devices that still have a node, whether or not this database
        /// changed.
        /// </summary>
        private void RemoveUnusedPools(ISystemConfig systemConfig, SCTreeNode rootNode, List<string> errors)
        {
            if (systemConfig == null || !systemConfig.IsDBOpen)
            {
                return;
            }
            if (IsChanged(systemConfig, errors))
            {
                if (systemConfig.SCPoolCollection != null)
                {
                    foreach (Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCPool scPool in systemConfig.SCPoolCollection.Elements)
                    {
                        int iPoolID = -1;
                        int.TryParse(scPool.ID, out iPoolID);
                        // Tree node ID built from database, pool and type; for database "A" and
                        // pool "3" it is "A_3_Pool".
                        string id = systemConfig.ID + "_" + scPool.ID + "_" + SCTreeNodeType.Pool.ToString();
                        SCTreeNode scNode = m_treeViewSys.GetNode(id, (uint)SCTreeNodeType.Pool);
                        if (scNode == null)
                        {
                            CmLog.Log(LoggingType.Information, $"SCEditor: Remove pool. Database \"{systemConfig.ID}\", Pool.ID \"{scPool.ID}\"");
                            m_valuesToRemove++;
                            // The xpath is recorded first so that its reply is recognised by
                            // SystemConfigCollection_DBChanged.
                            m_urlToRemove.Add("/system/pools/pool[@id='" + scPool.ID + "']");
                            systemConfig.RemoveValue("/system/pools/pool[@id='" + scPool.ID + "']");
                            AddPoolSanityCheckToSave(systemConfig.ID, iPoolID);
                        }
                    }
                }
            }

            // Recursion covers devices whose node lies under rootNode for this database's runtime
            // ID.
            foreach (SCDevice scDev in systemConfig.SCDeviceCollection.Devices)
            {
                SCTreeNode scTreeNode = m_treeViewSys.GetNode(scDev.URL.ID, rootNode, (ushort)(SCTreeNodeType.iSCSI | SCTreeNodeType.Device), systemConfig.RuntimeID);
                if (scTreeNode != null)
                {
                    Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice dev = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.GetDeviceByUrlID(scDev.URL.ID);
                    if (dev != null && dev.IsStorageManagerFamily)
                    {
                        ISystemConfig sysDev = SystemConfigCollection.Get(dev.URL.ID);
                        if (sysDev != null)
                        {
                            RemoveUnusedPools(sysDev, scTreeNode, errors);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a changed database, removes each device that has no node left anywhere in the right
        /// tree. Removals in server-type databases are counted as expected replies and recorded for
        /// storage cleanup; every removed device becomes a password-clearing candidate. Devices
        /// still present recurse into their own configuration when they belong to the storage
        /// manager family.
        /// </summary>
        private void RemoveUnusedDevices(ISystemConfig systemConfig, SCTreeNode rootNode, List<string> errors)
        {
            if (systemConfig == null)
            {
                return;
            }

            // Backup servers and closed databases are skipped entirely.
            if (systemConfig.IsBackupServer || !systemConfig.IsDBOpen)
            {
                return;
            }
            bool check = IsChanged(systemConfig, errors);

            // Iterates a snapshot so that removals made during the loop do not change the sequence
            // being enumerated.
            List<SCDevice> devices = new List<SCDevice>(systemConfig.SCDeviceCollection.Devices);
            foreach (SCDevice scDev in devices)
            {
                // Searches the whole tree, limited to this database's runtime ID, so a device
                // moved to another folder of the same database is not removed.
                SCTreeNode scTreeNode = m_treeViewSys.GetNode(scDev.URL.ID, null, (ushort)(SCTreeNodeType.iSCSI | SCTreeNodeType.Device), systemConfig.RuntimeID);
                if (check && scTreeNode == null)
                {
                    CmLog.Log(LoggingType.Information, $"SCEditor: Remove device. Database \"{systemConfig.ID}\", Device.URL.ID \"{scDev.URL.ID}\", Device.ID \"{scDev.ID}\"");
                    // Only server-type databases count replies; other types are removed without
                    // being waited for.
                    if (systemConfig.Type == SCDBType.Server) // Not StoreManager
                    {
                        m_valuesToRemove++;
                        m_urlToRemove.Add("/system/devices/device[@id='" + scDev.ID + "']");
                    }

                    if (!m_checkClearDevicePassword.Contains(scDev.URL.ID))
                    {
                        m_checkClearDevicePassword.Add(scDev.URL.ID);
                    }

                    systemConfig.RemoveValue("/system/devices/device[@id='" + scDev.ID + "']");

                    if (systemConfig.Type == SCDBType.Server) // Not StoreManager
                    {
                        if (!m_removedDevices.ContainsKey(systemConfig.ID))
                        {
                            m_removedDevices.Add(systemConfig.ID, new List<string>());
                        }
                        m_removedDevices[systemConfig.ID].Add(scDev.URL.ID);
                    }
                    // The device's former pool is recorded for the follow-up write.
                    if (systemConfig.SupportPools)
                    {
                        AddPoolSanityCheckToSave(systemConfig.ID, scDev.PoolID);
                    }
                }
                else
                {
                    // Also reached when the database is unchanged, so nested storage-manager
                    // configurations are still checked.
                    Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice dev = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.GetDeviceByUrlID(scDev.URL.ID);
                    if (dev != null && dev.IsStorageManagerFamily)
                    {
                        ISystemConfig sysDev = SystemConfigCollection.Get(dev.URL.ID);
                        if (sysDev != null)
                        {
                            RemoveUnusedDevices(sysDev, scTreeNode, errors);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// A database is changed if it is open and its ID is in m_changedConfigs. A closed but
        /// edited database adds the offline message once to errors and counts as unchanged; for
        /// example, an edited database "X" that is offline yields one warning and no writes for
        /// "X".
        /// </summary>
        private bool IsChanged(ISystemConfig systemConfig, List<string> errors)
        {
            if (systemConfig == null)
            {
                return false;
            }
            if (systemConfig.IsDBOpen == false)
            {
                //can happen while connect is pending
                if (m_changedConfigs.Contains(systemConfig.ID))
                {
                    string msg = string.Format(m_errorMessageDbOffline, systemConfig.ID);
                    if (!errors.Contains(msg))
                    {
                        errors.Add(msg);
                    }
                }
                return false;
            }
            return m_changedConfigs.Contains(systemConfig.ID);
        }

        /// <summary>
        /// Queues a pool creation for each pool node in a changed database that has no stored pool
        /// with that ID yet. It recurses into groups with the same database and into
        /// storage-manager-family devices with their own database.
        /// </summary>
        private void AddPools(ISystemConfig systemConfig, DevComponents.AdvTree.NodeCollection nodes, List<string> errors)
        {
            if (systemConfig == null || nodes == null)
            {
                return;
            }
            bool check = IsChanged(systemConfig, errors);

            foreach (SCTreeNode scNode in nodes)
            {
                if (scNode.IsType(SCTreeNodeType.Pool))
                {
                    if (check)
                    {
                        Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCPool scPool = systemConfig.SCPoolCollection.GetPool(scNode.PoolID);
                        if (scPool == null)
                        {
                            // The new pool is built from a detached pools/pool element whose id
                            // attribute comes from the node, and its XML is queued as a write at
                            // the pool's xpath.
                            scPool = new Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCPool();
                            XmlElement el = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.pool]);
                            XmlElement root = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.pools]);
                            root.AppendChild(el);
                            el.SetAttribute("id", scNode.PoolID.ToString());
                            scPool.Create(el, systemConfig, true);
                            scPool.Name = scNode.Name;
                            string xpath = $"/system/pools/pool[@id='{scPool.ID}']";
                            SCAddRemoveItems scAddRemoveItems = new SCAddRemoveItems(scAddRemoveItems_reply,
                                                    systemConfig, xpath, scPool.CurrentXML.InnerXml);
                            m_scAddRemoveItems.Add(scAddRemoveItems);
                            CmLog.Log(LoggingType.Information, $"SCEditor: Create pool. Database \"{systemConfig.ID}\", Pool.ID \"{scPool.ID}\"");
                        }
                    }
                }
                else if (scNode.IsType(SCTreeNodeType.Device))
                {
                    if (scNode.Device != null && scNode.Device.IsStorageManagerFamily)
                    {
                        ISystemConfig sysDev = SystemConfigCollection.Get(scNode.Device.URL.ID);
                        if (sysDev != null)
                        {
                            AddPools(sysDev, scNode.Nodes, errors);
                        }
                    }
                }
                else if (scNode.IsType(SCTreeNodeType.Group))
                {
                    AddPools(systemConfig, scNode.Nodes, errors);
                }
            }
        }


        /// <summary>
        /// Warns when devices in one server-type database share a non-empty GUID; each group lists
        /// the GUID and the URLs of the devices. Example: two devices with GUID "g" in database "A"
        /// produce one line naming "A" and "g" followed by both URLs. Returns false only when a
        /// warning was shown.
        /// </summary>
        private bool CheckChangeDevices(ISystemConfig systemConfig, DevComponents.AdvTree.NodeCollection nodes)
        {
            if (systemConfig == null || nodes == null)
            {
                return true;
            }
            Dictionary<ISystemConfig, List<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice>> devices = new Dictionary<ISystemConfig, List<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice>>();
            GetAllDevices(systemConfig, nodes, ref devices);

            var sameGUIDsByDbConfig =
            devices.Where(kvp => kvp.Key.Type == SCDBType.Server)
            .Select(kvp => new
            {
                DbConfig = kvp.Key,
                DevicesWithSameGUIDs = kvp.Value.Where(d => !string.IsNullOrEmpty(d.GUID)).GroupBy(dev => dev.GUID).Where(g => g.Count() > 1)
            });

            StringBuilder sb = new StringBuilder();
            bool isFirstDbIteration = true;
            foreach (var kvp in sameGUIDsByDbConfig)
            {
                if (kvp.DevicesWithSameGUIDs.Count() > 0)
                {
                    if (!isFirstDbIteration)
                    {
                        sb.Append("\n");
                    }
                    isFirstDbIteration = false;
                    bool first = true;
                    foreach (var g in kvp.DevicesWithSameGUIDs)
                    {
                        if (!first)
                        {
                            sb.Append(" ");
                        }
                        first = false;
                        sb.Append(
                            string.Format(tr("In VRM {0} configuration, GUID {1} is the same for the following devices:") + "\n",
                            kvp.DbConfig.ID,
                            g.Key));
                        bool isFirstDevice = true;
                        foreach (var device in g.ToList())
                        {
                            if (!isFirstDevice)
                            {
                                sb.Append("\n");
                            }
                            isFirstDevice = false;
                            sb.Append(device.URL.URL);
                        }
                    }                    
                }
            }
            // One message box holds all databases, separated by line breaks.
            if (sb.Length> 0)
            {
                Britetec.VidosLite.ConfigManager.Dialogs.TopMostMessageBox.Show(sb.ToString(),
                    tr("Warning"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Collects each device node once per database. It descends into plain groups but not local
        /// groups, and into the own configuration of storage-manager-family devices. Every visited
        /// database gets an entry, even an empty one.
        /// </summary>
        private void GetAllDevices(ISystemConfig config, DevComponents.AdvTree.NodeCollection nodes, ref Dictionary<ISystemConfig, List<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice>> devices)
        {
            if (nodes == null)
            {
                return;
            }
            if (!devices.ContainsKey(config))
            {
                devices.Add(config, new List<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice>());
            }
            foreach (SCTreeNode scNode in nodes)
            {
                if (scNode.IsType(SCTreeNodeType.Device))
                {
                    Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice dev = (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice)scNode.DBSourceObject;
                    if (!devices[config].Contains(dev))
                    {
                        devices[config].Add(dev);
                    }
                    if (dev.IsStorageManagerFamily)
                    {
                        ISystemConfig sysDev = SystemConfigCollection.Get(dev.URL.ID);
                        if (sysDev != null)
                        {
                            GetAllDevices(sysDev, scNode.Nodes, ref devices);
                        }
                    }
                }
                else if (scNode.IsType(SCTreeNodeType.Group) && !scNode.IsType((uint)SCTreeNodeType.LocalGroup)) // OEM shall not created new Groups
                {
                    GetAllDevices(config, scNode.Nodes, ref devices);
                }
            }
        }

        /// <summary>
        /// Builds a CNode tree of groups per database that supports device groups: top-level groups
        /// go into the database's list, nested ones become children of the parent CNode. Each tree
        /// node is mapped to its CNode in m_dictNodeToCNode. Devices are entered only to reach the
        /// configuration of storage-manager-family devices.
        /// </summary>
        private void GetAllDeviceGroups(ISystemConfig config, DevComponents.AdvTree.NodeCollection nodes, ref Dictionary<ISystemConfig, List<CNode>> groups, CNode nodeParent = null)
        {
            if (!config.SupportDeviceGroups || nodes == null)
            {
                return;
            }
            if (!groups.ContainsKey(config))
            {
                groups.Add(config, new List<CNode>());
            }
            foreach (SCTreeNode scNode in nodes)
            {
                if (scNode.IsType(SCTreeNodeType.Device))
                {
                    Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice dev = (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice)scNode.DBSourceObject;
                    if (dev.IsStorageManagerFamily)
                    {
                        ISystemConfig sysDev = SystemConfigCollection.Get(dev.URL.ID);
                        if (sysDev != null)
                        {
                            GetAllDeviceGroups(sysDev, scNode.Nodes, ref groups);
                        }
                    }
                }
                else if (scNode.IsType(SCTreeNodeType.Group) && !scNode.IsType((uint)SCTreeNodeType.LocalGroup)) // OEM Groups doesn't have to be created
                {
                    // The CNode takes the node's text and ID and keeps the tree node itself.
                    CNode node = new CNode(scNode.Text, scNode.ID, scNode);
                    m_dictNodeToCNode.Add(scNode, node);
                    if (nodeParent != null)
                    {
                        nodeParent.AddChild(node);
                    }
                    else
                    {
                        List<CNode> list;
                        if (groups.TryGetValue(config, out list))
                        {
                            list.Add(node);
                        }
                    }
                    if (scNode.Nodes != null)
                    {
                        GetAllDeviceGroups(config, scNode.Nodes, ref groups, node);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the tree for one database. A changed database reorders existing devices by
        /// position and updates their group and pool, and queues a DeviceCreator for each device
        /// node without a matching stored entry. It also recurses into groups and into
        /// storage-manager-family devices. Returns true if any existing device changed its order.
        /// </summary>
        private bool AddChangeDevices(ISystemConfig systemConfig, DevComponents.AdvTree.NodeCollection nodes, List<string> errors, ref int index)
        {
            if (systemConfig == null || nodes == null)
            {
                return false;
            }
            bool devCountChanged = false;
            bool check = IsChanged(systemConfig, errors);
            foreach (SCTreeNode scNode in nodes)
            {
                if (scNode.IsType(SCTreeNodeType.Device))
                {
                    Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice dev = (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice)scNode.DBSourceObject;
                    if (dev != null)
                    {
                        SCDevice scDev = scNode.ScElement as SCDevice;
                        string group = string.Empty;
                        CNode cnodeParent;
                        // Inside a mapped group, the group's CNode ID becomes the device's group;
                        // otherwise the node's group path string is used.
                        if (systemConfig.SupportDeviceGroups &&
                            scNode.Parent != null &&
                            m_dictNodeToCNode.TryGetValue((SCTreeNode)scNode.Parent, out cnodeParent) && cnodeParent != null)
                        {
                            group = cnodeParent.ID;
                        }
                        else
                        {
                            group = scNode.GetDeviceGroupPath();
                        }
                        // Reuses the stored entry with the same URL ID and the node's element ID.
                        // When no such entry exists, scDev becomes null and the device is created.
                        SCDevice existingScDef = systemConfig.SCDeviceCollection.GetDevicesByUrlID(dev.URL.ID).Find(d => d.ID == scDev?.ID);
                        // An existing entry is reused only if it is the entry (its ID) this node
                        // carries; each write rebuilds the collection, so after an earlier device's
                        // group update the node holds a former object of it. A node copied from
                        // another database therefore counts as a new device.
                        if (existingScDef == null)
                        { 
                            scDev = null;
                        }
                        else
                        {
                            scDev = existingScDef;
                        }
                        // Databases without pools keep pool ID 0.
                        int poolID = 0;
                        if (systemConfig.SupportPools)
                        {
                            poolID = m_treeViewSys.GetPoolID(scNode);
                        }
                    
                        if (check)
                        {
                            if (scDev != null)
                            {
                                // Nested storage-manager databases pass index -1, so their devices
                                // are never reordered here.
                                if (index >= 0)
                                {
                                    // Example: a device stored with OrderID 3 found at position 2
                                    // sets the flag, gets OrderID 2 and moves index to 3.
                                    devCountChanged |= (scDev.OrderID != index);
                                    scDev.OrderID = index++;
                                }
                                if (scDev.Group != group)
                                {
                                    CmLog.Log(LoggingType.Information, $"SCEditor: Update group. Database \"{systemConfig.ID}\", Device.ID \"{scDev.ID}\", Group path \"{group}\"");
                                    systemConfig.SetValue("/system/devices/device[@id='" + scDev.ID + "']/group", group);
                                }
                                // Both the old and the new pool are recorded, so the follow-up
                                // write reaches each side of the move.
                                if (systemConfig.SupportPools && scDev.PoolID != poolID)
                                {
                                    AddPoolSanityCheckToSave(systemConfig.ID, scDev.PoolID);
                                    scDev.PoolID = poolID;
                                    AddPoolSanityCheckToSave(systemConfig.ID, scDev.PoolID);
                                    CmLog.Log(LoggingType.Information, $"SCEditor: Update pool. Database \"{systemConfig.ID}\", Device.ID \"{scDev.ID}\", Device.PoolID \"{scDev.PoolID}\"");
                                    systemConfig.SetValue("/system/devices/device[@id='" + scDev.ID + "']/@pool", scDev.PoolID.ToString());
                                }
                            }
                            else
                            {
                                // A device already known to the device manager with the same URL
                                // ID and MAC address is passed as a device object; otherwise the
                                // creator gets the type and URL.
                                Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice existingDev = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.GetDeviceByUrlIDAndMacAddress(dev.URL.ID, dev.MacAddress);
                                DeviceCreator dc = existingDev == null ?
                                    new DeviceCreator(systemConfig.ID, dev.Type, dev.URL,
                                    group, true, true, true, NewTaskID,
                                    null,
                                    null) : new DeviceCreator(systemConfig.ID, dev, group, NewTaskID, true);

                                // Nodes added from the scan list or moved by the user skip the
                                // permission check; ForceID is set when the database already holds
                                // a device with that URL ID. The flag is cleared on the node so
                                // the exemption is used once.
                                if (scNode.UserAction)
                                {
                                    dc.CheckPermitted = false;
                                    scNode.UserAction = false;
                                    dc.ForceID = systemConfig.SCDeviceCollection.GetDevicesByUrlID(dev.URL.ID).Count != 0;
                                }
                                if (systemConfig.Type == SCDBType.Server)
                                {
                                    dc.RecordingFlag = (byte)(m_chkboxVRM.Checked ? 1 : 0);
                                }
                                if (systemConfig.SupportPools)
                                {
                                    dc.PoolID = poolID;
                                    AddPoolSanityCheckToSave(systemConfig.ID, dc.PoolID);
                                }
                                dc.completed += CreateDeviceFinishedInvoke;
                                // The key is the creator's unique TaskID; the update delegate
                                // replaces any entry with the new creator.
                                m_deviceCreator.AddOrUpdate(dc.TaskID, dc,
                                                                        (int oldKey, DeviceCreator oldVal)
                                                                        => dc);
                                m_remainingDevice++;
                                CmLog.Log(LoggingType.Information, $"SCEditor: Create device. Database \"{systemConfig.ID}\", Device.URL.ID \"{dev.URL.ID}\"");
                            }
                        }


                        // Nested configurations are visited even when this database is unchanged.
                        if (dev.IsStorageManagerFamily)
                        {
                            ISystemConfig sysDev = SystemConfigCollection.Get(dev.URL.ID);
                            if (sysDev != null)
                            {
                                int indexSM = -1; //not used
                                AddChangeDevices(sysDev, scNode.Nodes, errors, ref indexSM);
                            }
                        }
                        // A device still allocated somewhere keeps its password on close.
                        if (m_checkClearDevicePassword.Contains(dev.URL.ID))
                        {
                            m_checkClearDevicePassword.Remove(dev.URL.ID);
                        }
                    }
                }
                else if (scNode.IsType(SCTreeNodeType.Group) && !scNode.IsType((uint)SCTreeNodeType.LocalGroup))
                {
                    // Groups share the running index, and their reorder result is merged into the
                    // return value.
                    devCountChanged |= AddChangeDevices(systemConfig, scNode.Nodes, errors, ref index);
                }
            }
            return devCountChanged;
        }

        /// <summary>
        /// For a changed database that supports pools, moves each iSCSI storage to the pool of its
        /// tree position and records both pools. Storages are looked up by the node's IP address;
        /// recursion follows groups and storage-manager-family devices.
        /// </summary>
        private void UpdateStorages(ISystemConfig systemConfig, DevComponents.AdvTree.NodeCollection nodes, List<string> errors)
        {
            if (systemConfig == null || nodes == null)
            {
                return;
            }
            bool check = IsChanged(systemConfig, errors);
            foreach (SCTreeNode scNode in nodes)
            {
                if (scNode.IsType(SCTreeNodeType.iSCSI))
                {
                    if (check && systemConfig.SupportPools)
                    {
                        Ixdalin.StoreManagerUI.Storage.IscsiNode iscsiNode = (Ixdalin.StoreManagerUI.Storage.IscsiNode)scNode;
                        if (iscsiNode != null)
                        {
                            int poolID = m_treeViewSys.GetPoolID(scNode);
                            Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCiSCSI sci = systemConfig.SCStorageCollection[iscsiNode.IP];
                            if (sci != null && sci.PoolID != poolID)
                            {
                                AddPoolSanityCheckToSave(systemConfig.ID, sci.PoolID);
                                sci.PoolID = poolID;
                                AddPoolSanityCheckToSave(systemConfig.ID, sci.PoolID);
                                CmLog.Log(LoggingType.Information, $"SCEditor: Update pool. Database \"{systemConfig.ID}\", SCSI.ID \"{sci.ID}\", SCSI.PoolID \"{sci.PoolID}\"");
                                systemConfig.SetValue("/system/storage/iscsi[@id='" + sci.ID + "']/@pool", sci.PoolID.ToString());
                            }
                        }
                    }
                }
                else if (scNode.IsType(SCTreeNodeType.Device))
                {
                    Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice dev = (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice)scNode.DBSourceObject;
                    if (dev != null && dev.IsStorageManagerFamily)
                    {
                        ISystemConfig sysDev = SystemConfigCollection.Get(dev.URL.ID);
                        if (sysDev != null)
                        {
                            UpdateStorages(sysDev, scNode.Nodes, errors);
                        }
                    }
                }
                else if (scNode.IsType(SCTreeNodeType.Group))
                {
                    UpdateStorages(systemConfig, scNode.Nodes, errors);
                }
            }
        }

        /// <summary>
        /// Follows a path of group names from nodes downward and returns true if the path does not
        /// exist or the final group has no children. For ["A", "B"] it looks for group "A", then
        /// group "B" inside it, and checks B's children.
        /// </summary>
        private bool IsEmpty(string[] path, DevComponents.AdvTree.NodeCollection nodes)
        {
            if (path.Length == 0)
            {
                return nodes == null || nodes.Count == 0;
            }
            string topNode = path.First();
            if (nodes != null)
            {
                foreach (SCTreeNode scNode in nodes.Cast<SCTreeNode>())
                {
                    if (scNode.IsType(SCTreeNodeType.Group) &&
                        scNode.Name == topNode)
                    {
                        return IsEmpty(path.Skip(1).ToArray(), scNode.Nodes);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Applies a drop. From the left tree into the right tree it adds the selected scanned
        /// devices; from the right tree into the left tree it removes the selected nodes; inside
        /// the right tree it moves the selected nodes. Finally it expands the destination folder.
        /// </summary>
        private void DoDragDropWork(TreeEn source, TreeEn destination, DevComponents.AdvTree.Node nodeDest, DevComponents.AdvTree.Node insert = null)
        {
            DBTreeListViewNode nodeSelected = (DBTreeListViewNode)nodeDest;
            DBTreeListViewNode nodeDevFolder = null;
            DBTreeListViewNode nodeRedundantLeadDev = null;
            if (nodeSelected != null)
            {
                // The destination folder depends on the drop target: a storage-manager-family
                // device searches downward, any other device upward, and a group is its own
                // folder.
                if (nodeSelected.IsType(SCTreeNodeType.Device) && nodeSelected is SCTreeNode)
                {
                    if ((nodeSelected as SCTreeNode).Device != null && (nodeSelected as SCTreeNode).Device.IsStorageManagerFamily)
                    {
                        nodeRedundantLeadDev = nodeSelected; // redundant master device can contain both, Groups and Devices
                        nodeDevFolder = m_treeViewSys.GetNode(nodeSelected, (ushort)SCTreeNodeType.LocalGroup | (ushort)SCTreeNodeType.RedundantLeadDevice, DBTreeListView.DirectionEn.Down);
                    }
                    else
                    {
                        nodeDevFolder = m_treeViewSys.GetNode(nodeSelected, (ushort)SCTreeNodeType.iSCSI | (ushort)SCTreeNodeType.RedundantLeadDevice, DBTreeListView.DirectionEn.Up);
                    }
                }
                else if (nodeSelected.IsType(SCTreeNodeType.Group))
                {
                    nodeDevFolder = nodeSelected;
                }
            }
            // Without a folder from the drop target, the insert point's parent becomes the folder.
            if (nodeDevFolder == null && insert != null)
            {
                nodeDevFolder = insert.Parent as DBTreeListViewNode;
            }
            // Destination database is derived from the folder found above.
            SCTreeNode nodeRootDevices = (SCTreeNode)m_treeViewSys.GetNode(nodeSelected, (ushort)SCTreeNodeType.LocalRelatedMasterDevice, DBTreeListView.DirectionEn.Up);
            ISystemConfig systemConfigDest = SCTreeView.GetSystemConfig(nodeDevFolder, false);
            AddDevicePermittedResult permittedError = null;

            // no action if no source allocated
            if (source == TreeEn.NetworkScan && destination == TreeEn.NetworkScan)
            {
                return;
            }


            // copy devices to the configuration
            if (source == TreeEn.NetworkScan && destination == TreeEn.System)
            {
                StringCollection sc = new StringCollection();

                IEnumerable<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice> selectedNodes = m_treeViewNS.GetSelectedDevicesList();
                foreach (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device in selectedNodes)
                {
                    // A storage-manager-family device already in the right tree is skipped without
                    // a message.
                    if (device.IsStorageManagerFamily &&
                        ((DBTreeListView)m_treeViewSys).GetNode(device, null) != null)
                    {
                        continue;
                    }
                    // A node of the same device removed earlier from the same database is revived
                    // with its old element, and no permission check is made.
                    SCTreeNode nodeRemove = m_removedDevicesTmp.FirstOrDefault(n => SCTreeView.GetSystemConfig(n, false) == systemConfigDest && device.URL.ID == n.URL.ID);
                    if (nodeRemove != null)
                    {
                        m_removedDevicesTmp.Remove(nodeRemove);
                        m_treeViewSys.AddDevice(systemConfigDest, device, nodeRootDevices, (SCTreeNode)nodeDevFolder, -1, nodeRemove.ScElement);
                    }
                    else if (AddDevicePermitted(device, null, systemConfigDest, false, out permittedError))
                    {
                        SCTreeNode node = m_treeViewSys.AddDevice(systemConfigDest, device, nodeRootDevices, (SCTreeNode)nodeDevFolder);
                        if (node == null)
                        {
                            sc.Add(String.Format(tr("Device {0} can't be created."), device.URL.ID));
                        }
                        else
                        {
                            // Marks the node so the creator later skips the permission check.
                            node.UserAction = true; // adding new device from NS
                        }
                    }
                    else
                    {
                        // Refused devices are collected and shown together; the debug text goes
                        // only to the log.
                        sc.Add(permittedError.ErrMsg);
                        CmLog.Log(LoggingType.Error, permittedError.DbgErrMsg);
                    }
                }

                if (sc.Count > 0)
                {
                    Britetec.VidosLite.ConfigManager.Dialogs.MsgListDialog md = new Britetec.VidosLite.ConfigManager.Dialogs.MsgListDialog("", "", sc, tr("Information"), MessageBoxButtons.OK);
                    md.Width = 1000;
                    md.ShowDialog();
                }
            }
            else if (source == TreeEn.System && destination == TreeEn.NetworkScan)
            {
                // Removed nodes are recorded by m_treeViewSys_AfterNodeRemove and can be revived
                // by a later drop.
                m_treeViewSys.RemoveSelectedNodes();
            }
            else if (source == TreeEn.System && destination == TreeEn.System)
            {
                // move nodes from one to another place in configuration  
                List<DevComponents.AdvTree.Node> nodesSelected = m_treeViewSys.GetSelectedNodesList();
                // Dropping next to a node inside the selection itself changes nothing.
                if (insert != null && nodeDevFolder == insert.Parent)
                {
                    if (nodesSelected.Count > 0)
                    {
                        if (IsChild(m_treeViewSys.SelectedNodes, insert))
                        {
                            nodeDevFolder = null; // nothing changes
                            insert = null;
                        }
                    }
                }
                ISystemConfig systemConfigSrc = SCTreeView.GetSystemConfig(m_treeViewSys.SelectedNode, false);
                // Moving out of a server-type database into another database needs confirmation;
                // Cancel aborts the whole move.
                if (systemConfigSrc != null &&
                    systemConfigSrc.ID != systemConfigDest.ID &&
                    systemConfigSrc.Type == SCDBType.Server)
                {
                    // move from one VRM to another
                    // accept remove from ones and add to new one
                    string question = tr("Selected items will be moved.");

                    question += "\n\n" + CommonDefs.EnhanceWarningRemoveDevice;

                    DialogResult ret1 = Britetec.VidosLite.ConfigManager.Dialogs.TopMostMessageBox.Show(question, tr("Warning"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                    if (ret1 != DialogResult.OK)
                    {
                        return;
                    }
                }

                // Each moved node becomes the insert point for the next one, so the selection
                // keeps its order. Moving A then B after X places A after X and B after A.
                foreach (DevComponents.AdvTree.Node nodeSelect in nodesSelected)
                {
                    if (nodeSelect != nodeDevFolder)
                    {
                        insert = MoveNode((SCTreeNode)nodeSelect, nodeRootDevices, (SCTreeNode)nodeDevFolder, systemConfigDest, insert);
                    }
                }
            }

            // user feedback that something changed
            if (nodeRedundantLeadDev != null)
            {
                nodeRedundantLeadDev.Expand();
            }
            if (nodeDevFolder != null)
            {
                nodeDevFolder.Expand();
            }
        }

        /// <summary>
        /// Moves one node to a folder in the destination database and returns the node to use as
        /// the next insert point. Devices are removed and re-added, with a permission check that
        /// the user can override. Groups are recreated and their children moved recursively, and
        /// iSCSI nodes are reparented directly.
        /// </summary>
        public SCTreeNode MoveNode(SCTreeNode node, SCTreeNode nodeRootDevices, SCTreeNode destFolder, ISystemConfig systemConfigDest, DevComponents.AdvTree.Node insert)
        {
            if (node == null)
            {
                return null;
            }
            int index = -1;
            // An insert point that is a group means first child of that group; any other insert
            // point means the position right after it in its parent. An insert at index 4 gives
            // index 5.
            if (insert != null)
            {
                if (((DBTreeListViewNode)insert).IsType(SCTreeNodeType.Group))
                {
                    destFolder = (SCTreeNode)insert;
                    index = 0;
                }
                else
                {
                    index = insert.Index + 1;
                    destFolder = (SCTreeNode)insert.Parent;
                }
            }

            if (node.IsType(SCTreeNodeType.Device))
            {
                // change device within local device tree
                Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice dev = (Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice)node.DBSourceObject;
                AddDevicePermittedResult result = null;
                // The source database comes from the node's GroupID; a refusal can still be
                // accepted by the user.
                if (!AddDevicePermitted(dev, SystemConfigCollection.Get(node.GroupID), systemConfigDest, true, out result))
                {
                    if (!result.GetUserConfirmation())
                    {
                        return null;
                    }
                }
                // group could be empty afterwards
                m_treeViewSys.RemoveNode(node);

                SCElementBase scElement = node.ScElement;
                if (scElement != null)
                {
                    // The existing element is kept only inside the same database; across databases
                    // the device is added as new.
                    if (scElement.m_systemConfig == null || scElement.m_systemConfig.ID != systemConfigDest.ID)
                    {
                        scElement = null;
                    }
                }
                SCTreeNode newNode = m_treeViewSys.AddDevice(systemConfigDest, dev, nodeRootDevices, destFolder, index, scElement);
                if (newNode != null)
                {
                    // Lets the same device be added again in the destination database during
                    // creation.
                    newNode.UserAction = true; // allow addition of same device
                }
                return newNode;
            }

            if (node.IsType(SCTreeNodeType.Group))
            {
                // move group to a different place within local device tree
                SCTreeNode newFolder = (SCTreeNode)m_treeViewSys.AddNode(destFolder, new SCTreeNode(node.Text, (ushort)SCTreeNodeType.Group), true, index);
                newFolder.ImageIndex = Britetec.VidosLite.ConfigManager.Resources.Controls.IconList.getFolderIndex();

                // Children are copied to a list first because MoveNode removes them from
                // node.Nodes while the loop runs.
                List<DevComponents.AdvTree.Node> sn = new List<DevComponents.AdvTree.Node>();

                foreach (DevComponents.AdvTree.Node n in node.Nodes)
                {
                    sn.Add(n);
                }

                foreach (DevComponents.AdvTree.Node n in sn)
                {
                    if (n != node)
                    {
                        MoveNode((SCTreeNode)n, nodeRootDevices, newFolder, systemConfigDest, null);
                    }
                }
                // The old group is removed only after all children were moved; the original node
                // is returned.
                m_treeViewSys.RemoveNode(node);
            }
            else if (node.IsType(SCTreeNodeType.iSCSI))
            {
                // iSCSI not inside
                node.Parent.Nodes.Remove(node);
                destFolder.Nodes.Add(node);
            }
            return node;
        }


        /// <summary>
        /// Starts waiting creators until m_runningLimit are running. Started creators use up the
        /// budget and unstarted ones take what is left. Example: 25 entries with 15 started leave a
        /// budget of 5, so 5 more start and the loop stops.
        /// </summary>
        private void ProgressCreatingDevices()
        {
            int count = m_runningLimit;
            foreach (KeyValuePair<int, DeviceCreator> kv in m_deviceCreator)
            {
                if (kv.Value.Started)
                {
                    count--;
                }
                if (!kv.Value.Started)
                {
                    if (count-- > 0)
                    {
                        kv.Value.Start();
                        m_running++;
                    }
                }
                if (count <= 0)
                {
                    return;
                }
            }
        }

        #endregion

        #region event handler
        // drop into the node tree
        private void m_treeViewNS_DragEnter(object sender, DragEventArgs e)
        {
            //check data type if available from the source (TreeViewSys)
            if (e.Data.GetDataPresent(typeof(TreeEn).ToString()))
            {
                //effect allow to change the copy state
                e.Effect = DragDropEffects.Move; //remove 
            }
        }

        /// <summary>
        /// Applies the hover style, then allows a move only when DragDropAllowedOnNSTree agrees.
        /// </summary>
        private void m_treeViewNS_DragOver(object sender, DragEventArgs e)
        {
            m_treeViewNS.SetDragOverHoverStyle(e);
            //check data type if available from the source (TreeViewSys)
            if (e.Data.GetDataPresent(typeof(TreeEn).ToString()))
            {
                //effect allow to change the copy state
                e.Effect = DragDropAllowedOnNSTree(e) ? DragDropEffects.Move : e.Effect = DragDropEffects.None;
            }
        }

        // drop to the tree
        private void m_treeViewNS_DragDrop(object sender, DragEventArgs e)
        {
            // Hover styles are reset on both trees because the drag may have crossed both.
            m_treeViewNS.SetDragDropHoverStyle();
            m_treeViewSys.SetDragDropHoverStyle();
            //check data type if available from the source (TreeViewSys)
            if (e.Data.GetDataPresent(typeof(TreeEn).ToString()))
            {
                // The node under the cursor is passed on, but a drop on the left tree either does
                // nothing or removes the right tree's selection.
                DoDragDropWork((TreeEn)e.Data.GetData(typeof(TreeEn).ToString()), TreeEn.NetworkScan, m_treeViewNS.GetTreeViewNodeAt(e.X, e.Y));
            }
        }

        /// <summary>
        /// A left-button move with a selection starts a drag whose data is TreeEn.NetworkScan.
        /// </summary>
        private void m_treeViewNS_MouseMove(object sender, MouseEventArgs e)
        {
            // search box is overlapping its parent 
            if (e.Y < 17)
            {
                // Set by a move into the top area of the tree and kept until MouseUp, so a press
                // starting there cannot start a drag.
                m_doNotDragDrop = true;
            }
            if (m_doNotDragDrop)
            {
                return;
            }
            //When the left button is clicked and selected node is not null  
            if ((e.Button == System.Windows.Forms.MouseButtons.Left) && (m_treeViewNS.SelectedNodes.Count > 0))
            {
                this.DoDragDrop(TreeEn.NetworkScan, DragDropEffects.Move);
            }
        }


        // drop into the node tree
        private void m_treeViewSys_DragEnter(object sender, DragEventArgs e)
        {
            //check data type if available from the source (TreeViewSys)
            if (e.Data.GetDataPresent(typeof(TreeEn).ToString()))
            {
                //effect allow to change the copy state
                e.Effect = DragDropEffects.Move; //remove 
            }
        }

        /// <summary>
        /// Also sets m_dragOver, which the right tree's DragDrop handler requires.
        /// </summary>
        private void m_treeViewSys_DragOver(object sender, DragEventArgs e)
        {
            m_treeViewSys.SetDragOverHoverStyle(e);
            //check data type if available from the source (TreeViewSys)
            if (e.Data.GetDataPresent(typeof(TreeEn).ToString()))
            {
                //effect allow to change the copy state
                e.Effect = DragDropAllowedOnSystemTree(e) ? DragDropEffects.Move : e.Effect = DragDropEffects.None;
                m_dragOver = true;
            }
        }

        // drop to the tree
        private void m_treeViewSys_DragDrop(object sender, DragEventArgs e)
        {
            m_treeViewNS.SetDragDropHoverStyle();
            m_treeViewSys.SetDragDropHoverStyle();
            //check data type if available from the source (TreeViewSys)
            if (e.Data.GetDataPresent(typeof(TreeEn).ToString()) && m_dragOver)
            {
                // Cleared at once so a repeated drop event without a new DragOver is ignored.
                m_dragOver = false;
                TreeEn source = (TreeEn)e.Data.GetData(typeof(TreeEn).ToString());
                DBTreeListViewNode nodeSelected = null;
                if (source == TreeEn.System)
                {
                    nodeSelected = (DBTreeListViewNode)m_treeViewSys.SelectedNode;
                }

                DBTreeListViewNode destNode = m_treeViewSys.GetTreeViewNodeAt(e.X, e.Y);
                // Dropping the selected node onto itself changes nothing.
                if (nodeSelected != null && destNode != null && nodeSelected == destNode)
                {
                    // nothing changed, just self dragging
                    return;
                }
                // The source and destination nodes are passed to SendChangedForDb before the tree
                // is changed.
                m_treeViewSys.SendChangedForDb(nodeSelected as SCTreeNode);
                m_treeViewSys.SendChangedForDb(destNode as SCTreeNode);

                DBTreeListViewNode nodeDest = m_treeViewSys.GetTreeViewNodeAt(e.X, e.Y);
                DevComponents.AdvTree.Node nodeInsert = null;

                // Over empty space: the items go after the nearest node above, or at the end when
                // no node lies below the cursor.
                if (nodeDest == null)
                {
                    // The drop coordinates are screen-based and converted to the tree's client
                    // coordinates for the row comparison.
                    int y = this.m_treeViewSys.PointToClient(new System.Drawing.Point(e.X, e.Y)).Y;
                    nodeInsert = (DBTreeListViewNode)GetNodeAbove(m_treeViewSys.Nodes, y);
                    if (!HasNodesBelow(m_treeViewSys.Nodes, y))
                    {
                        nodeInsert = null; // add at then end
                    }

                }
                else if (!nodeDest.IsType(SCTreeNodeType.Group | SCTreeNodeType.Pool))
                {
                    // On a node that is neither group nor pool, the insert point is its previous
                    // sibling, so the moved items take the target's own position. With no previous
                    // sibling, the insert point stays null.
                    nodeInsert = nodeDest.PrevNode;
                }
                DoDragDropWork((TreeEn)e.Data.GetData(typeof(TreeEn).ToString()), TreeEn.System, nodeDest, nodeInsert);
            }
        }

        private void m_treeViewSys_MouseMove(object sender, MouseEventArgs e)
        {
            // search box is overlapping its parent 
            if (e.Y < 17)
            {
                m_doNotDragDrop = true;
            }
            if (m_doNotDragDrop)
            {
                return;
            }
            //When the left button is clicked and selected node is not null  
            if ((e.Button == System.Windows.Forms.MouseButtons.Left) && (m_treeViewSys.SelectedNodes.Count > 0))
            {
                // Cleared before the drag so the drop is accepted only after a fresh DragOver.
                m_dragOver = false;
                this.DoDragDrop(TreeEn.System, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Re-arms dragging for both trees.
        /// </summary>
        private void m_treeView_MouseUp(object sender, MouseEventArgs e)
        {
            m_doNotDragDrop = false;
        }

        /// <summary>
        /// Called when a creator finishes; the work is posted to the UI thread. It detaches the
        /// creator, removes it from the pending dictionary, updates the counters, checks for
        /// completion and starts the next creators. Without a window handle the result is not
        /// processed.
        /// </summary>
        private void CreateDeviceFinishedInvoke(DeviceCreator dc, DCEventArgs e)
        {
            Action action = () =>
            {
                lock (m_deviceCreator)
                {
                    dc.completed -= CreateDeviceFinishedInvoke;
                    // Detaches the creator's other events as well, so it raises nothing more to
                    // this form.
                    dc.DisconnectEvents(); // all other events as well                    
                    DeviceCreator dcDummy;
                    m_deviceCreator.TryRemove(dc.TaskID, out dcDummy);                    
                    if (e.Success)
                    {
                        m_successfullDevice++;
                    }
                    else
                    {
                        m_erroneousDevice++;
                        if (dc.ErrorType == DeviceCreator.ErrorTypeEn.License)
                        {
                            m_licenseErrors++;
                        }
                    }
                    m_running--;
                    m_remainingDevice--;
                }
                // The check runs before the next creators start, so a last completion can close
                // the dialog directly.
                CheckDeviceCreationStatus();
                ProgressCreatingDevices();
            };

            if (IsHandleCreated)
            {
                this.BeginInvoke(action, null);
            }
        }

        /// <summary>
        /// Timer tick, passed on to the same status check.
        /// </summary>
        private void CheckDeviceCreationStatusTimerEventProcessor(object sender, System.Timers.ElapsedEventArgs e)
        {
            CheckDeviceCreationStatus();
        }

        /// <summary>
        /// Counts confirmations of removals queued by this dialog; replies for other xpaths, or
        /// those after removal is done, are ignored.
        /// </summary>
        private void SystemConfigCollection_DBChanged(string srvID, SCDBChangedEventArgs e)
        {
            switch (e.Action)
            {
                case SCDBChangedEventArgs.ActionEn.ChangeReply:
                {
                    if (m_removeDone)
                    {
                        return;
                    }
                    if (!m_urlToRemove.Contains(e.Xpath))
                    {
                        return;
                    }
                    m_removedCount++;
                    CheckRemoveStatus();
                }
                break;
            }
        }

        /// <summary>
        /// Disposes the finished write and drops it from the pending list, whatever its success;
        /// CheckDeviceCreationStatus waits for this list to be empty.
        /// </summary>
        private void scAddRemoveItems_reply(object source, bool success)
        {
            SCAddRemoveItems scAddRemoveItems = source as SCAddRemoveItems;
            if (scAddRemoveItems == null)
            {
                return;
            }
            scAddRemoveItems.Dispose();
            lock (m_scAddRemoveItems)
            {
                m_scAddRemoveItems.Remove(scAddRemoveItems); // we dont handle problems here
            }
        }


        /// <summary>
        /// The first result clears the placeholder, refills the left tree from the device manager
        /// and starts chained batch loading of initial values. Later results load initial values
        /// only for new devices outside the excluded classes. The left tree is filtered again and
        /// sorted each time.
        /// </summary>
        private void NetworkScanDone(IEnumerable<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice> devices)
        {
            // we skip to load initial values for devices which has no additional values
            IEnumerable<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice> withInitVal = devices.Where(d => !skipInitVal.Contains(d.DeviceClassType));

            if (!m_firstInitDone)
            {
                // Removes the scanning placeholder node added in the constructor.
                m_treeViewNS.Nodes.Clear();
                m_treeViewNS.GetDevicesFromDeviceManager();
                // all devices from DM
                m_devices = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.GetDeviceList(
                    new[] { Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceClassType.Rcpp }
                    );
                // Each finished batch calls InitValLoaded, which requests the next one.
                Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.LoadInitialValues(
                    DevicesForInitVal,
                    Britetec.VidosLite.ConfigManager.Resources.Devices.LoadInitialValuesMode.MissingValuesOnly,
                    (bool s) =>
                    {
                        InitValLoaded();
                }, null);
                m_firstInitDone = true;
            }
            else
            {
                // The identifier NewDevicesOlny is used as the library defines it.
                Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.LoadInitialValues(withInitVal.ToList(),
                    Britetec.VidosLite.ConfigManager.Resources.Devices.LoadInitialValuesMode.NewDevicesOlny);
            }
            if (m_filterControlNS != null)
            {
                // update if tree has changed
                m_filterControlNS.Filter(false);
            }
            // Sorts the rebuilt or updated left tree.
            m_treeViewNS.SortNodes(m_treeViewNS.Nodes, true);
        }

        /// <summary>
        /// Attached to the Shown event, so the right tree loads after the form is first displayed.
        /// </summary>
        private void SCEditor_Load(object sender, EventArgs e)
        {
            m_treeViewSys.InitConfigsToBeLoaded();
            m_treeViewSys.Reload(false);
        }

        /// <summary>
        /// Moves to the next batch and requests it, which chains until the list is exhausted. With
        /// 250 devices: after the first batch it loads 100 to 199, then 200 to 249, then stops when
        /// the range is empty.
        /// </summary>
        private void InitValLoaded()
        {
            m_devicesLoaded += m_loadAtOnce;
            IEnumerable<Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice> fromRange = DevicesForInitVal;
            if(fromRange.Count() > 0)
            {
                Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.LoadInitialValues(
                   fromRange,
                   Britetec.VidosLite.ConfigManager.Resources.Devices.LoadInitialValuesMode.MissingValuesOnly,
                   (bool s) =>
                   {
                       InitValLoaded();
                   },
                   null);
            }
        }


        /// <summary>
        /// Saves the window rectangle, clears stored passwords of removed devices that no
        /// configuration still holds, shuts down both trees, stops the timer and detaches all
        /// handlers attached in the constructor. Running creators are detached as well.
        /// </summary>
        private void SCEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            Config.SetDialogRect("/config/ConfigManager/DeviceAllocator", this);

            // Only devices with no remaining configured entry lose their password in the device
            // manager cache.
            foreach (string urlID in m_checkClearDevicePassword)
            {
                SCDevice scDev = SystemConfigCollection.GetSCDevice(urlID);
                if (scDev == null)
                {
                    // any other Devices in DewviceManager cache with same url and password
                    Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice dev = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.GetDeviceByUrlID(urlID);
                    if (dev != null)
                    {
                        dev.URL.Password = "";
                    }
                }
            }

            m_treeViewNS.Shutdown();
            m_treeViewSys.Shutdown();
            m_checkDeviceCreationStatusTimer.Stop();
            SystemConfigCollection.scDBChanged -= this.SystemConfigCollection_DBChanged;
            this.m_treeViewSys.DragEnter -= new System.Windows.Forms.DragEventHandler(this.m_treeViewSys_DragEnter);
            this.m_treeViewSys.DragOver -= new System.Windows.Forms.DragEventHandler(this.m_treeViewSys_DragOver);
            this.m_treeViewSys.DragDrop -= new System.Windows.Forms.DragEventHandler(this.m_treeViewSys_DragDrop);
            this.m_treeViewSys.MouseMove -= new System.Windows.Forms.MouseEventHandler(this.m_treeViewSys_MouseMove);
            this.m_treeViewSys.MouseUp -= new System.Windows.Forms.MouseEventHandler(this.m_treeView_MouseUp);
            this.m_treeViewSys.AfterNodeRemove -= m_treeViewSys_AfterNodeRemove;
            m_treeViewSys.configForDBChanged -= OnConfigforDbChanged;
            m_filterControlSys.textChangedEvent -= m_treeViewSys.Filter;
            m_checkDeviceCreationStatusTimer.Elapsed -= new System.Timers.ElapsedEventHandler(CheckDeviceCreationStatusTimerEventProcessor);
            SystemConfigCollection.scDBChanged -= this.SystemConfigCollection_DBChanged;
            Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanRcpPlusDevices.networkScanDone -= NetworkScanDone;
            this.ResizeBegin -= SCEditor_ResizeBegin;
            this.ResizeEnd -= SCEditor_ResizeEnd;
            // Detached creators no longer report to this form once it is closing.
            foreach (DeviceCreator dc in m_deviceCreator.Values)
            {
                dc.DisconnectEvents();
            }
        }

        /// <summary>
        /// Disconnects and removes every loaded configuration except the root and its child
        /// servers, so databases opened only for this dialog do not stay connected.
        /// </summary>
        private void SCEditor_FormClosed(object sender, FormClosedEventArgs e)
        {
            // dont remove and disconnects systemconfigs which survives from this dialog
            List<string> removeKeys = new List<string>();
            var items = SystemConfigCollection.SystemDataServerDictionary;
            foreach (KeyValuePair<string, ISystemConfig> kv in items)
            {
                if (SystemConfigCollection.RootSystemConfig.ID != kv.Key)
                {
                    removeKeys.Add(kv.Key);
                }
            }
            foreach (string key in removeKeys)
            {
                if (!SystemConfigCollection.RootSystemConfig.ChildServers.Contains(key))
                {

                    ISystemConfig revRelLeadDevice = SystemConfigCollection.Get(key);
                    if (revRelLeadDevice != null)
                    {
                        revRelLeadDevice.Disconnect(true);

                        SystemConfigCollection.Remove(revRelLeadDevice, true);
                    }
                }
            }
        }


        /// <summary>
        /// Starts the save; the dialog closes later from CheckDeviceCreationStatus, not here.
        /// </summary>
        private void m_buttonOK_Click(object sender, EventArgs e)
        {
            Save();
        }



        /// <summary>
        /// Detaches and aborts every pending creator; the button's DialogResult of Cancel then
        /// closes the dialog.
        /// </summary>
        private void m_buttonCancel_Click(object sender, EventArgs e)
        {
            foreach (DeviceCreator dc in m_deviceCreator.Values)
            {
                dc.completed -= CreateDeviceFinishedInvoke;
                dc.DisconnectEvents(); // all other events as well
                dc.Abort();
            }
        }
        #endregion

        /// <summary>
        /// Layout stays suspended for the duration of the resize drag.
        /// </summary>
        private void SCEditor_ResizeBegin(object sender, EventArgs e)
        {
            this.SuspendLayout();
        }

        private void SCEditor_ResizeEnd(object sender, EventArgs e)
        {
            this.ResumeLayout();
        }

        /// <summary>
        /// Every removed node is kept so that dropping the same device back into the same database
        /// can reuse its element.
        /// </summary>
        private void m_treeViewSys_AfterNodeRemove(object sender, DevComponents.AdvTree.TreeNodeCollectionEventArgs e)
        {
            SCTreeNode prevNode = (SCTreeNode)e.Node;
            if(prevNode == null)
            {
                return;
            }
           
            m_removedDevicesTmp.Add(prevNode);
        }
    }
}
