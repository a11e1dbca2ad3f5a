/*
 * Shows the root system configuration as a tree of child config servers, pools, storage systems,
 * device-group folders, devices, video inputs and subdevices, and turns the current selection into
 * IoTarget objects for the resource view. Database events from SystemConfigCollection and
 * DeviceManager lead to ReloadTree. ReloadTree moves the work to the UI thread, or delays it by a
 * one-second timer for server roots. ReloadTreeInvoked then rebuilds each config through
 * ReloadTreeModeDevices, ReloadTreePools and the Storage, DeviceGroups and Devices fillers, which
 * end in AddDevice. The fillers share the base class's ID and name node indexes,
 * m_selectGroupIDMap, m_collapsedNodes and m_enumeratorLock. The Devices style hands edits to
 * DeviceTools, while DevicesEditor edits nodes in place and reports them through
 * configForDBChanged. Shutdown must run before the control goes away so that the static event
 * handlers are detached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows.Forms;
using DevComponents.AdvTree;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Logging = Britetec.VidosLite.ConfigManager.Logging;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.Utility.Comparer;
using Ixdalin.StoreManagerUI;
using Ixdalin.StoreManagerUI.Storage;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Collections;


namespace Britetec.VidosLite.ConfigManager.SystemConfig;

public class SCTreeView : DBTreeListView
{
    public delegate void SaveCollapsedXmlNodesEvent();

    public delegate Dictionary<string, bool> GetCollapsedNodesEvent();

    public enum NodeTypeEn
    {
        None,
        Device,
        Folder,
        iSCSI,
        Target,
        VideoInput
    }

    public delegate void UpdateStorageResourceViewEvent(ISystemConfig systemConfig);

    /// <summary>
    /// Devices is the live view, in which additions and removals go through DeviceTools and
    /// StorageResourceView and the selection feeds the resource view. DevicesEditor changes nodes
    /// directly, asks before removing devices and reports each change through configForDBChanged.
    /// </summary>
    public enum ViewStyleEn
    {
        Devices,
        DevicesEditor
    }

    // timer for delayed reloads. Only used for server mode
    private System.Timers.Timer m_reloadTimer;

    // default width for the head column, pixels
    private const int s_defaultColumnHeadNameWidth = 200;

    /// <summary>
    /// While true the tree is disabled and empty, and the reload, open, close and aggregated-change
    /// handlers all return early. Change it only through Unplugged, which also saves and restores
    /// the collapsed state.
    /// </summary>
    private bool m_unplugged;
    // Set while ReloadTreeInvoked adds the devices.
    private bool m_addingDevices;
    /// <summary>
    /// When true, every resize gives column 0 the width left over by the other columns; see
    /// AlignColumnHeadWidth.
    /// </summary>
    private bool m_alignColumnHeadWidthOnResize;
    /// <summary>
    /// Optional widths per column, looked up by column index in CreateColumnHeaders through
    /// ColumnWidth; null lets each column use the default passed next to it.
    /// </summary>
    private int[] m_columnsWidth;

    // current database identifier
    private string m_rootDatabaseID = "";

    // Set to true if selected devices are modified off the selection of the tree.
    private bool m_reloadSelectedDevices = true;

    // Map for storing selectGroupIds. The Id stays the same as long as the node exits.
    private NKeysToIdMap m_selectGroupIDMap = new NKeysToIdMap();

    // This are the Configs for which the loading of the databases will be triggered if the server does not has the database ready
    // whenthe Nodes are clicked.
    private List<string> m_configsToOpen = new List<string>();

    // This is the Status of the last Root database connection
    private Dictionary<string, Config.DbStatus> m_lastRootDbStatus = new Dictionary<string, Config.DbStatus>();

    // last database type
    private SCDBType m_lastSystemConfigType;

    // collapsed nodes
    private Dictionary<string, bool> m_collapsedNodes;

    /// <summary>
    /// These column flags are static, so every instance shares them. UpdateColumHeadersVisibility
    /// refreshes them from the app config and CreateColumnHeaders reads them, so a refresh done by
    /// one tree decides the columns that any tree builds afterwards.
    /// </summary>
    internal static bool s_showCTN = true;
    internal static bool s_showMAC = false;
    internal static bool s_showPlatform = false;
    internal static bool s_showPCN = false;

    /// <summary>
    /// Raised with a system-config ID when the editor view changes nodes of that config;
    /// SendChangedForDb raises it only in DevicesEditor style.
    /// </summary>
    public event Action<string> configForDBChanged;

    /// <summary>
    /// Uses this class's name as the translation context; the new modifier hides the base class's
    /// tr.
    /// </summary>
    public static new string tr(string text)
    {
        return Translator.Translate(nameof(SCTreeView), text);
    }

    /// <summary>
    /// Setting the same value again does nothing. Setting true disables and empties the tree and
    /// then sends one selection-changed event, so listeners see an empty selection. Setting false
    /// restores the collapsed state saved for the root config, enables the tree and reloads it.
    /// </summary>
    public bool Unplugged
    {
        get { return m_unplugged; }
        set
        {
            if (m_unplugged == value)
            {
                return;
            }

            m_unplugged = value;

            if (m_unplugged)
            {
                Enabled = false;
                // Saved before ClearTree, while the nodes whose expanded state is written still
                // exist.
                SaveCollapsedXmlNodes(SystemConfigCollection.RootSystemConfig);

                if (Nodes.Count > 0)
                {
                    // The lock keeps ClearTree from raising a selection event for each removed
                    // node; the single event follows after the tree is empty.
                    LockSelectedIndexChangedEvent = true;
                    ClearTree();
                    LockSelectedIndexChangedEvent = false;
                }

                SendSelectionChangedEvent();
                return;
            }

            // Read before Reload so that ReloadTreeInvoked finds it in m_collapsedNodes and
            // applies it through CollapseNodes.
            m_collapsedNodes = ReadCollapsedXmlNodes(SystemConfigCollection.RootSystemConfig);
            Enabled = true;
            Reload(false);
        }
    }

    /// <summary>
    /// False in any resource view other than the system-devices one, and when IsCBS is set.
    /// Otherwise the database counts as writable only if the config for m_currentDatabaseID exists
    /// and is not read-only. GetTargets updates m_currentDatabaseID, so the result follows the last
    /// computed selection.
    /// </summary>
    public override bool IsDbWritable
    {
        get
        {
            if ((m_resourceView != null && m_resourceView.Resource != CM_Resource.SystemDevices) || IsCBS)
            {
                return false;
            }

            ISystemConfig systemConfig = SystemConfigCollection.Get(m_currentDatabaseID);
            return systemConfig != null && !systemConfig.ReadOnly;
        }
    }

    /// <summary>
    /// Column flags are read before the headers are built, because CreateColumnHeaders decides from
    /// them which columns exist. Handlers for the static collection and device-manager events are
    /// attached here and detached only in Shutdown.
    /// </summary>
    public SCTreeView(ResourceView resourceView, ViewStyleEn viewStyle, int[] columnsWidth = null) : base(resourceView, true, true)
    {
        m_viewStyle = viewStyle;
        m_columnsWidth = columnsWidth;

        MultiSelect = true;
        MultiSelectRule = DevComponents.AdvTree.eMultiSelectRule.AnyNode;
        DragDropEnabled = false;
        ToolTipEnabled = true;

        UpdateColumHeadersVisibility();
        CreateColumnHeaders();

        Resize += SCTreeView_Resize;
        AfterCellEdit += SCTreeView_AfterCellEdit;
        // Both removal events go to the same handler. It marks the node removed and detaches the
        // subdevice-change handler from the node's device.
        AfterNodeRemove += OnBeforeNodeRemove;
        BeforeNodeRemove += OnBeforeNodeRemove;
        AfterExpand += OnAfterExpand;
        MouseDown += SelectOnRightClick;

        ImageList = IconList.List;

        // The timer is started by Reload for server roots and stopped again by ReloadTimerElapsed,
        // so each start gives one delayed reload.
        m_reloadTimer = new System.Timers.Timer();
        m_reloadTimer.Elapsed += ReloadTimerElapsed;
        // With a synchronizing object the Elapsed handler runs on that object's thread. Without
        // one it runs on a thread-pool thread, and ReloadTree then hands the rebuild to the UI
        // thread through BeginInvoke.
        if (DeviceManager.SynchronizingObject != null)
        {
            m_reloadTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
        }

        m_reloadTimer.Interval = 1000;

        // These are static events, so the collection holds a reference to this instance until
        // Shutdown removes the handlers.
        SystemConfigCollection.connectionStateChanged += SystemConfigCollection_connectionStateChanged;
        SystemConfigCollection.scDBChanged += SystemConfigCollection_DBChanged;
        SystemConfigCollection.dbChangedAggregated += SystemConfigCollection_dbChangedAggregated;
        DeviceManager.deviceReplaced += Replace;

        // In DontCare mode the user's last expand and collapse state for the root config is
        // restored on the first reload. The other modes collapse or expand everything after each
        // reload instead.
        if (Settings.Settings.SystemTreeNodesMode == SystemTreeNodesModeEn.DontCare)
        {
            ISystemConfig systemConfig = SystemConfigCollection.RootSystemConfig;
            m_collapsedNodes = ReadCollapsedXmlNodes(systemConfig);
        }
    }

    /// <summary>
    /// Runs Shutdown first if it has not run yet, so the static handlers are detached even when the
    /// owner disposes the control without calling Shutdown.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!m_shutdown)
        {
            Shutdown();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// A second call does nothing because of m_shutdown. The db-closed and aggregated-change
    /// handlers also check m_shutdown, so events that are already queued do nothing after this.
    /// </summary>
    public void Shutdown()
    {
        if (m_shutdown)
        {
            return;
        }

        m_shutdown = true;

        m_reloadTimer.Stop();
        m_reloadTimer.Elapsed -= ReloadTimerElapsed;
        BeforeNodeRemove -= OnBeforeNodeRemove;
        AfterNodeRemove -= OnBeforeNodeRemove;

        SystemConfigCollection.connectionStateChanged -= SystemConfigCollection_connectionStateChanged;
        SystemConfigCollection.scDBChanged -= SystemConfigCollection_DBChanged;
        SystemConfigCollection.dbChangedAggregated -= SystemConfigCollection_dbChangedAggregated;
        DeviceManager.deviceReplaced -= Replace;
    }

    /// <summary>
    /// Candidates come from the base class's ID index. The first node whose ID equals id and whose
    /// type matches is returned. The result is null for a null or empty id, an id missing from the
    /// index, no match, or a match that is not an SCTreeNode.
    /// </summary>
    public SCTreeNode GetNode(string id, uint type)
    {
        if (id == null || id.Length == 0)
        {
            return null;
        }

        List<DBTreeListViewNode> nodeList;
        if (!m_nodesByID.TryGetValue(id, out nodeList))
        {
            return null;
        }
        return nodeList.Where(node => node.ID == id && node.IsType(type)).FirstOrDefault() as SCTreeNode;
    }

    /// <summary>
    /// Also compares the group ID through Matches and, when a parent is given, requires that exact
    /// parent; a null parent accepts any. For example, a device listed in two configs has two nodes
    /// with the same URL ID, and the runtime ID passed as groupID picks the node of the wanted
    /// config.
    /// </summary>
    public SCTreeNode GetNode(string id, SCTreeNode parent, uint type, uint groupID)
    {
        if (id == null || id.Length == 0)
        {
            return null;
        }

        List<DBTreeListViewNode> nodeList;
        if (!m_nodesByID.TryGetValue(id, out nodeList))
        {
            return null;
        }

        return nodeList.Where(node => node.Matches(id, type, groupID) && (parent != null ? node.Parent == parent : true)).FirstOrDefault() as SCTreeNode;
    }

    /// <summary>
    /// Walks depth first from node and adds every node whose device URL ID equals urlID, so a
    /// device shown in several places gives several nodes. The foreach casts each child to
    /// SCTreeNode.
    /// </summary>
    private void GetNodeListByDeviceUrlIDPriv(string urlID, SCTreeNode node, ref List<SCTreeNode> retList)
    {
        if (node == null)
        {
            return;
        }

        if (node.Device != null && node.Device.URL.ID == urlID)
        {
            retList.Add(node);
        }

        if (node.Nodes.Count > 0)
        {
            lock (m_enumeratorLock)
            {
                foreach (SCTreeNode child in node.Nodes)
                {
                    GetNodeListByDeviceUrlIDPriv(urlID, child, ref retList);
                }
            }
        }
    }

    /// <summary>
    /// Looks up a folder by its display text in the base class's name index. Without a parent it
    /// returns the first node with that text at root level. With a parent it uses the list
    /// overload, which picks the child of that parent.
    /// </summary>
    private SCTreeNode GetGroupNode(SCTreeNode parent, string group, ISystemConfig systemConfig)
    {
        if (group == null || group.Length == 0)
        {
            return null;
        }
        List<DBTreeListViewNode> nodeList;
        if (!m_nodesByName.TryGetValue(group, out nodeList))
        {
            return null;
        }

        // With parent null, only root-level nodes count, so a folder with the same name deeper in
        // the tree is not returned.
        if (parent == null)
        {
            if (nodeList.Count == 0)
            {
                return null;
            }
            return nodeList.FirstOrDefault(x => x.Parent == null) as SCTreeNode;
        }


        return GetGroupNode(nodeList, parent, systemConfig);
    }

    /// <summary>
    /// Same as GetGroupNode but uses the ID index. Pool, storage-root and devices-root IDs are
    /// built as configID_poolID_kind, so each config's nodes stay distinct here.
    /// </summary>
    private SCTreeNode GetGroupNodeByID(SCTreeNode parent, string id, ISystemConfig systemConfig)
    {
        if (id == null || id.Length == 0)
        {
            return null;
        }

        List<DBTreeListViewNode> nodeList;
        if (!m_nodesByID.TryGetValue(id, out nodeList))
        {
            return null;
        }

        return GetGroupNode(nodeList, parent, systemConfig);
    }

    /// <summary>
    /// With a parent, the first node under that parent wins. Without one, the first node whose
    /// owning config, found through GetSystemConfig, is the given config wins. An empty list gives
    /// null.
    /// </summary>
    private SCTreeNode GetGroupNode(List<DBTreeListViewNode> nodeList, SCTreeNode parent, ISystemConfig systemConfig)
    {
        if (nodeList.Count == 0)
        {
            return null;
        }
        if (parent != null)
        {
            return nodeList.FirstOrDefault(x => x.Parent == parent) as SCTreeNode;
        }

        return nodeList.FirstOrDefault(x => systemConfig == GetSystemConfig(x)) as SCTreeNode;
    }

    /// <summary>
    /// Gives the root config when nothing is selected, else the config that owns the selected node.
    /// </summary>
    private ISystemConfig GetSelectedSystemConfig()
    {
        if (SelectedNode == null)
        {
            return SystemConfigCollection.RootSystemConfig;
        }
        return GetSystemConfig(SelectedNode);
    }

    /// <summary>
    /// Finds the config a node belongs to. A node that is not an SCTreeNode gives the root. A node
    /// whose element carries a config gives that config. Otherwise the search climbs to the parent
    /// with VRM set, so a storage-manager-family device with its own config claims the nodes below
    /// it. That makes a folder under a child server resolve to the child server, not the root.
    /// </summary>
    internal static ISystemConfig GetSystemConfig(DevComponents.AdvTree.Node nodeBase, bool VRM = false)
    {
        var node = nodeBase as SCTreeNode;
        if (node == null)
        {
            return SystemConfigCollection.RootSystemConfig;
        }
        // The start node is checked for its own config only when the caller asks; the recursion
        // always asks.
        if (VRM)
        {
            // if the selected node is not VRM, check if SCDevice attribute is set to VRM
            if (node.Device != null && node.Device.IsStorageManagerFamily)
            {
                ISystemConfig SCfg = SystemConfigCollection.Get(node.Device.URL.ID);
                if (SCfg != null)
                {
                    return SCfg;
                }
            }
        }

        if (node.ScElement != null && node.ScElement.m_systemConfig != null)
        {
            return node.ScElement.m_systemConfig;
        }

        // The climb ends at a root-level node, which falls back to the root config.
        if (node.Parent != null)
        {
            return GetSystemConfig(node.Parent, true);
        }

        return SystemConfigCollection.RootSystemConfig;
    }

    /// <summary>
    /// Returns 0 when nothing is selected. GetPoolID also returns 0 when no pool node lies on the
    /// path, so callers treat 0 as no pool.
    /// </summary>
    private int GetPoolIdOfSelectedNode()
    {
        if (SelectedNode == null)
        {
            return 0;
        }

        return GetPoolID((SCTreeNode)SelectedNode);
    }

    // try to get the pool id of a node. Maybe the node itself is no node of type pool, than search in the parents path.
    public int GetPoolID(SCTreeNode node)
    {
        if (node == null)
        {
            return 0;
        }

        if (node.IsType(SCTreeNodeType.Pool))
        {
            return node.PoolID;
        }

        if (node.Parent == null)
        {
            return 0;
        }

        return GetPoolID((SCTreeNode)node.Parent);
    }

    /// <summary>
    /// Climbs from node to the nearest device node whose URL ID has its own system config, which is
    /// the child-server node that owns this subtree. Returns null if none is found up to the root.
    /// </summary>
    public SCTreeNode GetVRMNode(SCTreeNode node)
    {
        if (node == null)
        {
            return null;
        }

        if (node.IsType(SCTreeNodeType.Device))
        {
            if (node.Device != null && SystemConfigCollection.Get(node.Device.URL.ID) != null)
            {
                return node;
            }
        }

        if (node.Parent == null)
        {
            return null;
        }

        return GetVRMNode((SCTreeNode)node.Parent);
    }

    /// <summary>
    /// Depth-first search below nodeRoot for the pool node with poolID, returning the first in
    /// child order or null. The recursion takes m_enumeratorLock again on the same thread, which a
    /// C# lock allows.
    /// </summary>
    private SCTreeNode GetPoolNode(SCTreeNode nodeRoot, int poolID)
    {
        if (nodeRoot == null)
        {
            return null;
        }

        if (nodeRoot.IsType(SCTreeNodeType.Pool) && nodeRoot.PoolID == poolID)
        {
            return nodeRoot;
        }

        if (!nodeRoot.HasChildNodes)
        {
            return null;
        }

        lock (m_enumeratorLock)
        {
            foreach (SCTreeNode node in nodeRoot.Nodes)
            {
                SCTreeNode retNode = GetPoolNode(node, poolID);
                if (retNode != null)
                {
                    return retNode;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Builds the '|' separated folder path from the single selected node up to the nearest
    /// child-server device node, pool or devices root, none of which is included. Returns empty for
    /// zero or several selected nodes, a custom device node, or a selected pool or devices root
    /// itself. NewDevice and NewPool pass the result to DeviceTools as the place for the new item.
    /// </summary>
    private string GetPathAfterSelectedSystemConfigServer()
    {
        List<DBTreeListViewNode> listNodes = GetSelectedNodes(null, (uint)SCTreeNodeType.AllNodesMask);

        if (listNodes.Count != 1)
        {
            return "";
        }
        SCTreeNode node = (SCTreeNode)listNodes[0];

        if (node == null)
        {
            return "";
        }
        if (node is CustomDeviceNode)
        {
            return "";
        }
        if (node.IsType(SCTreeNodeType.Pool | SCTreeNodeType.VirtualDevicesRootNode))
        {
            return "";
        }

        string ret = "";
        GetPathAfterSelectedSystemConfigServer(node, ref ret);

        return ret;
    }

    /// <summary>
    /// Prepends each node's text, with '|' in front of any path already built, then recurses to the
    /// parent. Example: folder B inside folder A inside a devices root gives 'B', then 'A|B', and
    /// the climb stops at the devices root.
    /// </summary>
    private void GetPathAfterSelectedSystemConfigServer(SCTreeNode node, ref string retVal)
    {
        if (node is CustomDeviceNode)
        {
            return;
        }

        if (node.IsType(SCTreeNodeType.Pool | SCTreeNodeType.VirtualDevicesRootNode))
        {
            return;
        }

        // A device node that owns a system config marks the child-server boundary, so the path is
        // relative to it.
        if (node.Device != null)
        {
            if (SystemConfigCollection.Get(node.Device.URL.ID) != null)
            {
                return;
            }
        }

        if (retVal.Length > 0)
        {
            retVal = retVal.Insert(0, "|");
        }
        retVal = retVal.Insert(0, node.Text);

        if (node.Parent != null)
        {
            GetPathAfterSelectedSystemConfigServer((SCTreeNode)node.Parent, ref retVal);
        }
    }

    /// <summary>
    /// Adds the node's device when its Tag is an IDevice, then descends only into group nodes, so
    /// devices reached only through device nodes are not collected. Nothing is added unless dev is
    /// an ICollection.
    /// </summary>
    private void GetDevices(SCTreeNode node, IEnumerable<IDevice> dev)
    {
        if (node == null)
        {
            return;
        }

        if (node.Tag is IDevice)
        {
            (dev as ICollection<IDevice>)?.Add(node.Tag as IDevice);
        }

        if (node.IsType(SCTreeNodeType.Group))   //Recursive applies only to folders
        {
            foreach (var o in node.Nodes)
            {
                GetDevices(o as SCTreeNode, dev);
            }
        }
    }

    //	=====================================================================

    public override IEnumerable<IDevice> RetrieveDevicesFromStructure()
    {
        // Starts from the selected devices. A selected group adds every device inside it and
        // inside its subfolders.
        List<IDevice> dev = GetSelectedDevicesList().ToList();

        SCTreeNode node = (SCTreeNode)SelectedNode;
        if (node != null && node.IsType(SCTreeNodeType.Group))
        {
            GetDevices(node, dev);
        }

        return dev;
    }

    /// <summary>
    /// Collects the configs of nodes that show this URL ID, searching below parent or from the
    /// roots. NewDevice passes the result to AddDevicePermitted as the configs that already hold
    /// the device. A null or empty urlID gives an empty list.
    /// </summary>
    public List<ISystemConfig> GetSystemConfigListByDeviceUrlID(string urlID, SCTreeNode parent)
    {
        List<ISystemConfig> retList = new List<ISystemConfig>();

        if (urlID == null || urlID.Length == 0)
        {
            return retList;
        }

        lock (m_enumeratorLock)
        {
            NodeCollection collection = null;
            if (parent == null)
            {
                collection = Nodes;
            }
            else
            {
                collection = parent.Nodes;
            }

            foreach (SCTreeNode child in collection)
            {
                GetSystemConfigListByDeviceUrlIDPriv(urlID, child, ref retList);
            }
        }

        return retList;
    }

    /// <summary>
    /// For each matching node, the config is looked up through the node's GroupID. A node whose
    /// GroupID gives no config adds nothing.
    /// </summary>
    private void GetSystemConfigListByDeviceUrlIDPriv(string urlID, SCTreeNode node, ref List<ISystemConfig> retList)
    {
        if (node == null)
        {
            return;
        }

        if (node.URL != null && node.URL.ID == urlID)
        {
            ISystemConfig scfg = SystemConfigCollection.Get(node.GroupID);
            if (scfg != null)
            {
                retList.Add(scfg);
            }
        }

        if (node.Nodes.Count > 0)
        {
            foreach (SCTreeNode child in node.Nodes)
            {
                if (child != node)
                {
                    GetSystemConfigListByDeviceUrlIDPriv(urlID, child, ref retList);
                }
            }
        }
    }

    /// <summary>
    /// Returns all visible devices in node-tree
    /// </summary>
    /// <returns>Device list</returns>
    public IEnumerable<IDevice> GetDevices()
    {
        // Starts at each root node and descends only through group nodes, as the private
        // GetDevices does.
        var l = new List<IDevice>();

        lock (m_enumeratorLock)
        {
            foreach (SCTreeNode child in Nodes)
            {
                GetDevices(child, l);
            }
        }

        return l;
    }

    /// <summary>
    /// Makes sure a folder path such as 'A|B|C' exists under parent and returns the deepest folder.
    /// Existing leading levels are reused by name; from the first missing level on, every remaining
    /// level is created. Example: with A present and B missing, 'A|B|C' recurses into A with 'B|C',
    /// then creates B and C. A null or empty group returns parent.
    /// </summary>
    private SCTreeNode CreateGroupNode(ISystemConfig systemConfig, SCElementBase scElement, SCTreeNode parent, string group, int imageIndex, uint selectGroupIdBase, bool possibleSiteNode = false)
    {

        if (group == null || group.Length == 0)
        {
            return parent;
        }

        // folder strips levels
        string[] stripped = group.Split(new char[] { '|' });

        // Only the first level is looked up; a hit recurses with the text after the first '|'.
        SCTreeNode node = GetGroupNode(parent, stripped[0], systemConfig);

        if (node != null)
        {
            if (stripped.Length > 1)
            {
                // skip over existing folders
                return CreateGroupNode(systemConfig, scElement, node, group.Substring(group.IndexOf('|') + 1), imageIndex, selectGroupIdBase, true);
            }
            else
            {
                // done - folder already exists
                return node;
            }
        }

        // write back stripped strings
        SCTreeNode lastNode = parent;
        // Once a level is missing, nothing can exist below it, so the remaining levels are created
        // without further lookups.
        foreach (string elem in stripped)
        {
            SCTreeNode tmp = new SCTreeNode(elem, (uint)SCTreeNodeType.Group, scElement);
            node = AddNode(lastNode, tmp, true) as SCTreeNode;
            node.ImageIndex = imageIndex;
            // The key is the config base plus the node depth, so folders of one config at the same
            // depth and type pass the same keys to the map.
            node.SelectGroupID = m_selectGroupIDMap.Get(selectGroupIdBase + (uint)node.Level, node.Type); /* node.Level is max five bit = 32, so far enough.*/
            lastNode = node;
        }

        return node;
    }

    /// <summary>
    /// Rebuilds the config's device-group hierarchy as folder nodes, depth first. Each node's ID is
    /// the group's ID, so AddDevice can place a device by group ID through the ID index. No
    /// existing node is looked up, so the parent's children are expected to have been removed by
    /// the caller's reload.
    /// </summary>
    private void CreateDeviceGroups(ISystemConfig systemConfig, SCTreeNode nodeParent, int folderIconIndex, IEnumerable<SCDeviceGroup> groups)
    {
        foreach (var group in groups)
        {

            SCTreeNode tmp = new SCTreeNode(group.Name, (uint)SCTreeNodeType.Group, null);
            tmp.ID = group.ID;
            SCTreeNode node = AddNode(nodeParent, tmp, true) as SCTreeNode;
            node.ImageIndex = folderIconIndex;
            node.SelectGroupID = m_selectGroupIDMap.Get(systemConfig.RuntimeID + (uint)node.Level, node.Type); /* node.Level is max five bit = 32, so far enough.*/
            if (group.ChildGroups.Count > 0)
            {
                CreateDeviceGroups(systemConfig, node, folderIconIndex, group.ChildGroups);
            }
        }
    }

    /// <summary>
    /// Creates the pool folder through CreateGroupNode, then sets its ID and PoolID, adds the Pool
    /// type bit, and gives it a select group keyed by the config's runtime ID and the new type. An
    /// empty name becomes 'Pool ' plus the number, e.g. poolID 2 gives 'Pool 2'.
    /// </summary>
    private SCTreeNode CreateNodePool(ISystemConfig systemConfig, SCTreeNode nodeParent, SCPool pool, string nodeID, string nodeName, int poolID)
    {
        if (nodeName.Length == 0)
        {
            nodeName = "Pool " + (poolID).ToString();
        }

        SCTreeNode node = CreateGroupNode(systemConfig, pool, nodeParent, nodeName, IconList.getPoolIcon(), systemConfig.RuntimeID);

        node.ID = nodeID;
        node.PoolID = poolID;
        node.Type |= (uint)SCTreeNodeType.Pool;
        node.SelectGroupID = m_selectGroupIDMap.Get(systemConfig.RuntimeID, node.Type);

        return node;
    }

    /// <summary>
    /// Gets or creates the translated 'Storage Systems' folder under nodeParent through
    /// CreateGroupNode, then tags it as storage root with the given ID and its own select group.
    /// </summary>
    private SCTreeNode CreateNodeStorage(ISystemConfig systemConfig, SCTreeNode nodeParent, string nodeID)
    {
        SCTreeNode node = CreateGroupNode(systemConfig, null, nodeParent, tr("Storage Systems"), IconList.getFolderIndex(), systemConfig.RuntimeID);
        node.ID = nodeID;
        node.Type |= (uint)SCTreeNodeType.VirtualStorageSystemsRootNode;
        node.SelectGroupID = m_selectGroupIDMap.Get(systemConfig.RuntimeID, node.Type);

        return node;
    }

    /// <summary>
    /// Gets or creates the translated 'Devices' folder under nodeParent, tagged as devices root
    /// with the given ID; ReloadTreeDevices and NewPool use it as the anchor for device nodes.
    /// </summary>
    private SCTreeNode CreateNodeDevices(ISystemConfig systemConfig, SCTreeNode nodeParent, string nodeID)
    {
        SCTreeNode node = CreateGroupNode(systemConfig, null, nodeParent, tr("Devices"), IconList.getFolderIndex(), systemConfig.RuntimeID);
        node.ID = nodeID;
        node.Type |= (uint)SCTreeNodeType.VirtualDevicesRootNode;
        node.SelectGroupID = m_selectGroupIDMap.Get(systemConfig.RuntimeID, node.Type);
        return node;
    }

    /// <summary>
    /// The node ID joins device URL ID and camera ID, e.g. device 'dev' and camera 2 give 'dev|2'.
    /// The node takes its parent's GroupID and uses its type plus 100 as the second select-group
    /// key, which differs from the plain type keys used elsewhere. It is bound to the camera as
    /// data source and takes its icon from IconID.
    /// </summary>
    private SCTreeNode CreateNodeVideoInput(ISystemConfig systemConfig, SCTreeNode nodeParent, Camera camera, SCCamera scCamera)
    {
        SCTreeNode node = new SCTreeNode(scCamera, camera.Name, camera.Device.URL.ID + "|" + camera.ID.ToString(), (uint)SCTreeNodeType.VideoInput);
        node.GroupID = nodeParent.GroupID;
        node.SelectGroupID = m_selectGroupIDMap.Get(systemConfig.RuntimeID, node.Type + 100);
        node.Text = camera.Name;
        node.SetDataSource(camera);
        node.ImageIndex = node.IconID;
        return node;
    }

    /// <summary>
    /// Reset the NodeList when a node is deleted
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnBeforeNodeRemove(object sender, DevComponents.AdvTree.TreeNodeCollectionEventArgs e)
    {
        if (e == null || e.Node == null)
        {
            return;
        }
        if (e.Node is DBTreeListViewNode)
        {
            (e.Node as DBTreeListViewNode).Removed = true;
        }

        // The handler attached in AddDevice is removed here, so a device that outlives its node no
        // longer calls into this tree.
        if (e.Node is SCTreeNode)
        {
            RcppDevice device = (e.Node as SCTreeNode).Device as RcppDevice;
            if (device != null)
            {
                device.subDeviceListChanged -= SCTreeView_subDeviceListChanged;
            }
        }
    }

    /// <summary>
    /// Rebuilds m_configsToOpen from the given config (the root by default) and each of its child
    /// servers whose database is not open yet. In DevicesEditor style
    /// SystemConfigCollection_dbOpened handles only configs in this list and removes each one as it
    /// opens, so the list works as a set of pending opens.
    /// </summary>
    public void InitConfigsToBeLoaded(ISystemConfig systemConfig = null)
    {
        if (systemConfig == null)
        {
            systemConfig = SystemConfigCollection.RootSystemConfig;
        }

        m_configsToOpen.Clear();

        if (systemConfig != null)
        {
            if (!systemConfig.IsDBOpen)
            {
                m_configsToOpen.Add(systemConfig.ID);
            }

            foreach (string configID in systemConfig.ChildServers)
            {
                ISystemConfig childConfig = SystemConfigCollection.Get(configID);

                if (childConfig != null && !childConfig.IsDBOpen)
                {
                    m_configsToOpen.Add(configID);
                }
            }
        }
    }

    /// <summary>
    /// forceUpdate replaces m_targets with a new empty IoTarget, so the next SelectTargets never
    /// finds it equal to the resource view's targets and reselects. Server roots reload after the
    /// one-second timer; other configs reload at once, on the device manager's synchronizing object
    /// when called from another thread.
    /// </summary>
    public void Reload(bool forceUpdate = false)
    {
        if (forceUpdate)
        {
            m_targets = new IoTarget(); // always reload if forceUpdate is set
        }

        if (SystemConfigCollection.IsRootSystemConfigTypeServer == true)
        {
            // for server there is only one system config possible
            // it is required to take care of state update between server and other clients
            // so reload must be delayed for merge server update and sending tree event
            m_reloadTimer.Interval = 1000;
            // Assigning Interval on a running timer restarts its count, so several Reload calls
            // within a second end in a single reload.
            m_reloadTimer.Start();
        }
        else
        {
            // local database, just reload
            if (DeviceManager.SynchronizingObject.InvokeRequired)
            {
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() => { ReloadTree(); }), null);
            }
            else
            {
                ReloadTree();
            }
        }
    }

    // execute by ReloadTimerElapsed
    private void ReloadTimerElapsed(System.Object myObject, EventArgs myEventArgs)
    {
        m_reloadTimer.Stop();
        ReloadTree(null);
    }

    /// <summary>
    /// Does nothing until the window handle exists, because BeginInvoke and the rebuild need it.
    /// With collections null, ReloadTreeInvoked rebuilds from the root config.
    /// </summary>
    public void ReloadTree(ICollection<string> collections = null)   //collections UIDs. if null -> shows all root comfigs
    {
        if (!IsHandleCreated)
        {
            return;
        }

        // This method can be called from the timer thread or from database events. The actual
        // rebuild must run on the UI thread. A database event of the reload itself (Device.Create
        // moves a device's old firmware node) waits for it to end: run inside it, the rest of its
        // devices were added a second time.
        if (InvokeRequired || m_addingDevices)
        {
            BeginInvoke(new Action<ICollection<string>>(ReloadTreeInvoked), new object[] { collections });
            return;
        }

        ReloadTreeInvoked(collections);
    }

    /// <summary>
    /// Runs the full rebuild on the UI thread. It remembers the selection, chooses and filters the
    /// configs, clears the tree when the root is among them, rebuilds each config, restores the
    /// collapsed state and the expand mode, reselects targets and remembered paths, restores
    /// scrolling, and sends a selection-changed event only when the selection changed.
    /// </summary>
    private void ReloadTreeInvoked(ICollection<string> collections = null) //collections UIDs. if null -> shows all root comfigs
    {
        if (m_unplugged || IsDisposed || !IsHandleCreated)
        {
            return;
        }

        // ReloadTree already moves the call to the UI thread, so a call from another thread here
        // is a usage error and throws instead of touching the control.
        if (InvokeRequired)
        {
            //thread out of sync
            throw new Exception("ReloadTree called out of sync");
        }

        PerformanceDebugLogger.Log("ReloadTree", PerformanceDebugLogger.PerformanceLoggerSource.Other);

        //fill selected for post proceed to sync it after reload

        var selecteds = new Dictionary<string, List<string>>();   // key: fullpath of node, value: devURLID of selected in this group

        // Each key is a selected node's full path. The value lists the URL IDs of the device nodes
        // selected at that path, since several nodes can share one path; it stays null when only
        // non-device nodes were selected there.
        foreach (Node n in SelectedNodes)
        {
            if (!selecteds.ContainsKey(n.FullPath))
            {
                selecteds.Add(n.FullPath, null);
            }

            if (n is SCTreeNode)
            {
                SCTreeNode scNode = n as SCTreeNode;

                if (scNode.Device != null)
                {
                    if (selecteds[n.FullPath] == null)
                    {
                        selecteds[n.FullPath] = new List<string>();
                    }

                    selecteds[n.FullPath].Add(scNode.Device.URL.ID);
                }
            }
        }

        List<ISystemConfig> systemConfigs = new List<ISystemConfig>();
        ISystemConfig rootSystemConfig = SystemConfigCollection.RootSystemConfig;
        if (collections != null)
        {
            foreach (string systemConfigID in collections)
            {
                // An empty ID in collections stands for the root config.
                ISystemConfig systemConfig = string.IsNullOrEmpty(systemConfigID) ? rootSystemConfig : SystemConfigCollection.Get(systemConfigID);

                if (systemConfig != null)
                {
                    // A non-root config is kept if its own node already exists, if its device
                    // already has a node, or if the root config lists a device with its URL ID.
                    // Otherwise it is skipped, because nothing in the tree could hold it.
                    if (!systemConfig.IsRootConfig && GetNode(systemConfig.ID, (uint)SCTreeNodeType.TreeNodeSchnapschuss) == null && (systemConfig.Device == null || GetNode(systemConfig.Device) == null))
                    {
                        SCDevice device = rootSystemConfig.GetDeviceByUrlID(systemConfig.ID);
                        if (device == null)
                        {
                            continue;
                        }
                    }
                    systemConfigs.Add(systemConfig);
                }
            }
        }
        else if (rootSystemConfig != null)
        {
            systemConfigs.Add(rootSystemConfig);
        }

        // Records the root as opened, so a later open event for it is not treated as a new root in
        // SystemConfigCollection_connectionStateChanged.
        if (rootSystemConfig != null && rootSystemConfig.IsRootConfig)
        {
            lock (m_lastRootDbStatus)
            {
                m_lastRootDbStatus.Clear();
                m_lastRootDbStatus.Add(rootSystemConfig.ID, Config.DbStatus.Opened);
            }
        }

        if (systemConfigs.Count == 0)
        {
            return;
        }

        // Moves the root config to the front, so systemConfigs[0] decides rootDeviceMode and the
        // clearing below. The comparer only separates root from non-root, and List.Sort is not
        // stable, so the other configs may change order.
        systemConfigs.Sort((ISystemConfig c1, ISystemConfig c2) =>
        {
            if (c2.IsRootConfig == true)
            {
                return 1;
            }
            else if (c1.IsRootConfig == true)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        });

        // A non-root config is dropped when the root is in the list and does not list it as a
        // child server, and in every other case when its own node does not exist yet. Child
        // servers of a root rebuild come back anyway through AddDevice, which calls
        // ReloadTreeModeDevices for them.
        bool rootDeviceMode = systemConfigs[0].IsRootConfig;
        List<ISystemConfig> removeableConfigs = new List<ISystemConfig>();

        foreach (ISystemConfig systemConfig in systemConfigs)
        {
            if (!systemConfig.IsRootConfig)
            {
                if (rootDeviceMode && !systemConfigs[0].ChildServers.Contains(systemConfig.ID))
                {
                    removeableConfigs.Add(systemConfig);
                }
                else
                {
                    if (GetNode(systemConfig.ID, (uint)SCTreeNodeType.TreeNodeSchnapschuss) == null)
                    {
                        removeableConfigs.Add(systemConfig);
                    }
                }
            }
        }

        // Remove selected configs
        foreach (ISystemConfig systemConfig in removeableConfigs)
        {
            systemConfigs.Remove(systemConfig);
        }

        // While set, OnAfterExpand ignores the expansions that the rebuild and CollapseNodes
        // cause.
        ReloadFlag = true;
        ManagedBeginUpdate();

        if (m_collapsedNodes == null)
        {
            // With nothing restored, the live tree's collapsed state is captured now, before the
            // tree may be cleared, so the rebuild keeps it.
            m_collapsedNodes = GetCollapsedNodes(false);
        }

        // Saved so the scroll position survives the clear and the rebuild.
        var beforeScrollposition = new Point(AutoScrollPosition.X, AutoScrollPosition.Y);

        if (0 < systemConfigs.Count && systemConfigs[0].IsRootConfig)
        {
            // A root rebuild starts from an empty tree and an empty select-group map. Clear runs
            // with m_selectionChangedSuspended set, and the previous value is put back afterwards.
            m_selectGroupIDMap.Clear();
            var saveValue = m_selectionChangedSuspended;
            m_selectionChangedSuspended = true;
            Clear();
            m_selectionChangedSuspended = saveValue;
            if (ViewStyleEn.Devices == m_viewStyle && rootSystemConfig.Type == SCDBType.Server)
            {
                rootSystemConfig.ReadLicenseInformation();
            }
        }

        // The early exit still calls ManagedEndUpdate to balance ManagedBeginUpdate and resets
        // ReloadFlag.
        if (systemConfigs.Count == 0 || systemConfigs.Where(config => config != null).Count() == 0)
        {
            ManagedEndUpdate();
            ReloadFlag = false;
            return;
        }

        // Brackets the per-config rebuild that ReloadTree checks, so a reload requested from
        // inside it is queued behind this one.
        m_addingDevices = true;
        foreach (ISystemConfig systemConfig in systemConfigs.Where(config => config != null))
        {
            ReloadTreeModeDevices(systemConfig);
        }
        m_addingDevices = false;

        // Applies the saved state, then drops it so the next reload captures the live state again.
        CollapseNodes(m_collapsedNodes);
        m_collapsedNodes = null;

        // Collapsed and Expanded override the restored state; DontCare keeps it.
        switch (Settings.Settings.SystemTreeNodesMode)
        {
            case SystemTreeNodesModeEn.Collapsed:
                CollapseAll();
                break;
            case SystemTreeNodesModeEn.Expanded:
                ExpandAll();
                break;
            default:
                break;
        }

        ManagedEndUpdate();

        // Cleared so that only the reselection below decides what is selected in the rebuilt tree.
        SelectedNodes.Clear();

        m_selectionChangedSuspended = true;
        // SelectTargets returns early when the resource view's targets are the same object as
        // m_targets.
        SelectTargets(m_resourceView.Targets);
        if (selecteds.Count != 0)
        {
            SelectNodes(Nodes, selecteds);
        }

        m_selectionChangedSuspended = false;

        // If the saved vertical offset is larger than the new content height, the view scrolls
        // back to the top. Example: a saved Y of -500 with a content height of 300 becomes 0.
        // Math.Abs is needed because AutoScrollPosition reads as negative.
        beforeScrollposition.Y = (AutoScrollMinSize.Height < System.Math.Abs(beforeScrollposition.Y)) ? 0 : beforeScrollposition.Y;
        AutoScrollPosition = new Point(beforeScrollposition.X, beforeScrollposition.Y);

        string databaseID = null;
        // GetTargets also refreshes m_targets and m_currentDatabaseID from the rebuilt selection.
        IoTarget targets = GetTargets(out databaseID);
        // The event is sent when m_reloadSelectedDevices asks for it, when fewer or more nodes are
        // selected than paths were remembered, or when the device or camera counts differ from the
        // resource view's targets. m_reloadSelectedDevices starts true, so the first reload always
        // sends.
        if (m_reloadSelectedDevices || selecteds.Count != SelectedNodes.Count || targets.Devices.Count() != m_resourceView.Targets.Devices.Count() || targets.Cameras.Count() != m_resourceView.Targets.Cameras.Count())
        {
            m_reloadSelectedDevices = false;
            SendSelectionChangedEvent();
        }

        ReloadFlag = false;

        // Queued through BeginInvoke so the odd and even marking runs on the finished tree after
        // this call returns.
        DeviceManager.SynchronizingObject.BeginInvoke(new Action(() => { MarkOddEven(); }), null);
        SendtreeReloaded();

        PerformanceDebugLogger.Log("ReloadTree done", PerformanceDebugLogger.PerformanceLoggerSource.Other);
    }

    /// <summary>
    /// Recursively selects nodes whose full path was remembered. A path with a null or empty list
    /// selects any node with it. A path with URL IDs selects only device nodes whose URL ID is
    /// listed, so a folder with the same path stays unselected. The foreach casts every child to
    /// SCTreeNode.
    /// </summary>
    private void SelectNodes(NodeCollection nodes, Dictionary<string, List<string>> pathes)
    {
        lock (m_enumeratorLock)
        {
            foreach (SCTreeNode node in nodes)
            {
                List<string> selected = null;
                if (pathes.TryGetValue(node.FullPath, out selected))
                {

                    bool isSelected = true;
                    if (selected != null && selected.Count > 0)
                    {
                        if (node.Device != null)
                        {
                            isSelected = selected.Contains(node.Device.URL.ID);
                        }
                        else
                        {
                            isSelected = false;
                        }

                    }

                    node.Selected = isSelected;
                }

                if (node.Nodes != null)
                {
                    SelectNodes(node.Nodes, pathes);
                }

            }
        }
    }

    /// <summary>
    /// Rebuilds one config. It removes the children of the config's existing anchor node, adds a
    /// root-level device node for a server root whose device is in the storage-manager family, and
    /// fills pools, storage and devices only when the database is open, initialised and not a
    /// backup server.
    /// </summary>
    private void ReloadTreeModeDevices(ISystemConfig systemConfig)
    {
        SCTreeNode node = GetNode(systemConfig.ID, (uint)SCTreeNodeType.TreeNodeDeviceBaum);

        if (node != null)
        {
            RemoveChildNodes(node, systemConfig);
        }

        if (systemConfig.IsRootConfig && systemConfig.Type == SCDBType.Server && systemConfig.Device != null && systemConfig.Device.IsStorageManagerFamily)
        {
            IDevice device = systemConfig.Device;
            // The config's own device becomes the root-level anchor. ReloadTreePools later finds
            // it with GetNode by the config's ID and the TreeNodeDeviceBaum type.
            SCTreeNode tmp = new SCTreeNode((SCElementBase)null, device, systemConfig.RuntimeID, m_selectGroupIDMap.Get(systemConfig.RuntimeID, (uint)(SCTreeNodeType.TreeNodeSchnapschuss | SCTreeNodeType.TreeNodeDeviceBaum)), false, false, GetCellValues(device), m_viewStyle);

            lock (m_enumeratorLock)
            {
                AddNode(null, tmp, true);
            }

            node = tmp;
        }

        // A closed, uninitialised or backup-server database keeps only its anchor node and shows
        // no content.
        if (!systemConfig.IsDBOpen)
        {
            return;
        }

        if (!systemConfig.IsDBInitialized)
        {
            return;
        }

        if (systemConfig.IsBackupServer == true)
        {
            return;
        }


        ReloadTreePools(systemConfig);
    }

    /// <summary>
    /// With pools, each pool gets or reuses a pool node under the config's anchor, and below it its
    /// own storage, device-group and device subtrees filtered by pool ID. Without pools, these
    /// subtrees go under the anchor, or at root level when there is none. A config with pools but
    /// no anchor node shows nothing.
    /// </summary>
    private void ReloadTreePools(ISystemConfig systemConfig)
    {
        if (systemConfig == null)
        {
            return;
        }

        SCTreeNode nodeRootTreeNodeDeviceBaum = GetNode(systemConfig.ID, (uint)SCTreeNodeType.TreeNodeDeviceBaum);
        bool createVirtualDevicesRoot = systemConfig.Type == SCDBType.Server && nodeRootTreeNodeDeviceBaum == null;

        if (systemConfig.SCPoolCollection != null && systemConfig.SCPoolCollection.Count > 0)
        {
            if (nodeRootTreeNodeDeviceBaum == null)
            {
                return;
            }

            foreach (SCPool pool in systemConfig.SCPoolCollection.Elements)
            {
                // TryParse sets poolID to 0 when pool.ID is not a number.
                int poolID = -1;
                int.TryParse(pool.ID, out poolID);
                // The ID joins config ID, pool ID and kind, e.g. config 'A' and pool '2' give
                // 'A_2_Pool', so pool nodes of different configs never share an index entry.
                string nodeID = systemConfig.ID + "_" + pool.ID + "_" + SCTreeNodeType.Pool.ToString();

                SCTreeNode nodePool = GetGroupNodeByID(nodeRootTreeNodeDeviceBaum, nodeID, systemConfig);

                if (nodePool == null)
                {
                    nodePool = CreateNodePool(systemConfig, nodeRootTreeNodeDeviceBaum, pool, nodeID, pool.Name, poolID);
                }

                ReloadTreeStorage(systemConfig, nodePool, systemConfig.SCStorageCollection.Elements, poolID);

                if (systemConfig.SupportDeviceGroups)
                    ReloadTreeDeviceGroups(systemConfig, nodePool, systemConfig.SCDeviceGroupCollection.Elements);

                ReloadTreeDevices(systemConfig, nodePool, systemConfig.SCDeviceCollection.Devices, poolID);
            }
        }
        else
        {
            ReloadTreeStorage(systemConfig, nodeRootTreeNodeDeviceBaum, systemConfig.SCStorageCollection.Elements);

            if (systemConfig.SupportDeviceGroups)
                ReloadTreeDeviceGroups(systemConfig, nodeRootTreeNodeDeviceBaum, systemConfig.SCDeviceGroupCollection.Elements);

            ReloadTreeDevices(systemConfig, nodeRootTreeNodeDeviceBaum, systemConfig.SCDeviceCollection.Devices);
        }
    }

    /// <summary>
    /// Reload the SCTreeView to show the Storage Systems (both iSCSI and NAS
    /// </summary>
    /// <param name="systemConfig">ISystemConfig for the selected config</param>
    /// <param name="nodeParent">The root node of the selected config</param>
    /// <param name="iSCSIs">scstorage collection</param>
    private void ReloadTreeStorage(ISystemConfig systemConfig, SCTreeNode nodeParent, IEnumerable<SCiSCSI> iSCSIs, int poolID = -1)
    {
        // Stays null when there is no parent. The storage nodes are then added at root level, and
        // the root level is sorted at the end.
        SCTreeNode nodeStorage = null;

        //====== Storage systems ====================================================

        if (nodeParent != null)
        {
            // Example: config 'A' without pools, where poolID is -1, gives
            // 'A_-1_VirtualStorageSystemsRootNode'.
            string nodeStorageID = systemConfig.ID + "_" + poolID.ToString() + "_" + SCTreeNodeType.VirtualStorageSystemsRootNode.ToString();
            nodeStorage = GetGroupNodeByID(nodeParent, nodeStorageID, systemConfig);

            if (nodeStorage == null)
            {
                nodeStorage = CreateNodeStorage(systemConfig, nodeParent, nodeStorageID);
            }
        }

        int ctnTarget = 1; // counter target
        int ctnTargetUI = 1; // counter target for UI (consecutive numbers in gridview)
        Dictionary<string, int> tnaList = new Dictionary<string, int>(); // List of storage manager IPv4 addresses (with active storage manager device)

        // Storage systems with the same joined management addresses reuse the sequence number of
        // the first one, so they share a select group. Example: S1 and S2 both reached through the
        // same address list get sequence 1, and a later S3 with other addresses gets the counter
        // value at its turn.
        foreach (SCiSCSI iSCSI in iSCSIs)
        {
            // poolID -1 means no pool filter, so every storage system is shown.
            if (poolID == -1 || iSCSI.PoolID == poolID)
            {
                // A storage system already shown anywhere in the tree is skipped, so each iSCSI ID
                // appears once even across pools.
                if (GetNode(iSCSI.ID, (uint)SCTreeNodeType.iSCSI) == null)
                {
                    List<string> Discoverytargetportals = new List<string>();
                    // The second management address is used only when a first one exists.
                    if (iSCSI.ManagementIP != "")
                    {
                        Discoverytargetportals.Add(iSCSI.ManagementIP);
                        if (iSCSI.ManagementIP2 != "")
                        {
                            Discoverytargetportals.Add(iSCSI.ManagementIP2);
                        }
                    }

                    int sequenceN = ctnTarget;
                    // The joined key, e.g. addresses P1 and P2 give 'P1_P2'; an empty list gives
                    // an empty key, which is not stored.
                    string IpAddresses = string.Join("_", Discoverytargetportals);
                    if (!string.IsNullOrEmpty(IpAddresses))
                    {
                        if (tnaList.ContainsKey(IpAddresses))
                        {
                            sequenceN = tnaList[IpAddresses];
                        }
                        else
                        {
                            tnaList.Add(IpAddresses, ctnTarget);
                        }
                    }

                    IscsiNode node = new IscsiNode(iSCSI.ID, Discoverytargetportals, Resources.Iscsi.TypeCollection.get(iSCSI.Type).IscsiDeviceType, iSCSI.User, iSCSI.SecurePassword, systemConfig.ID, iSCSI);
                    node.Type = (uint)SCTreeNodeType.iSCSI;
                    node.GroupID = systemConfig.RuntimeID;
                    // The sum is done in ulong and cut back by the cast, so a large runtime ID
                    // wraps around instead of throwing in a checked context.
                    node.SelectGroupID = m_selectGroupIDMap.Get((uint)((ulong)systemConfig.RuntimeID + (ulong)sequenceN), node.Type);

                    // Only the Devices view advances the counter, so in the editor every storage
                    // system uses sequence 1.
                    if (m_viewStyle == ViewStyleEn.Devices)
                    {
                        ctnTarget++;
                    }

                    AddNode(nodeStorage, node, true);

                    // Each target becomes a child of its storage node. ctnTargetUI runs across all
                    // storage systems of this call, so every target gets its own select-group key.
                    foreach (SCTarget target in iSCSI.Elements)
                    {
                        if (target == null)
                        {
                            Logger.Log("SCTreeView.ReloadTreeStorage", "Value.ID equals null");
                            continue;
                        }

                        TargetNode targetNode = null;
                        switch (m_viewStyle)
                        {
                            case ViewStyleEn.Devices:
                                targetNode = new TargetNode(node, target.ID.ToString(), systemConfig.ID);
                                break;
                            case ViewStyleEn.DevicesEditor:
                                targetNode = new TargetNode(target.ID.ToString(), m_currentDatabaseID); // ID is used as a key in the tree node, but databaseID is used for initialship for selection mode changed event (the node does not contain the reference to the tree)
                                break;
                        }

                        targetNode.Type = (uint)SCTreeNodeType.NasNode;
                        targetNode.GroupID = systemConfig.RuntimeID;
                        targetNode.SelectGroupID = m_selectGroupIDMap.Get((uint)((ulong)systemConfig.RuntimeID + (ulong)ctnTargetUI), targetNode.Type);

                        ctnTargetUI++;

                        lock (m_enumeratorLock)
                        {
                            node.Nodes.Add(targetNode);
                        }
                    }

                }
            }


        }

        lock (m_enumeratorLock)
        {
            // Sorted under the lock because the sort enumerates the collection.
            SortNodes(nodeStorage != null ? nodeStorage.Nodes : Nodes, true);
        }
    }

    /// <summary>
    /// Reload the SCTreeView to show the Device groups
    /// </summary>
    /// <param name="systemConfig">ISystemConfig for the selected config</param>
    /// <param name="nodeParent">The root node of the selected config</param>
    /// <param name="groups">Device Groups List</param>
    private void ReloadTreeDeviceGroups(ISystemConfig systemConfig, SCTreeNode nodeParent, IEnumerable<SCDeviceGroup> groups)
    {
        CreateDeviceGroups(systemConfig, nodeParent, IconList.getFolderIndex(), groups);
    }

    private void ReloadTreeDevices(ISystemConfig systemConfig, SCTreeNode nodeParent, IEnumerable<SCDevice> devList, int poolID = -1)
    {
        SCTreeNode nodeRootDevices = null;

        if (nodeParent != null)
        {
            // The pool is part of the ID only when filtering: 'A_VirtualDevicesRootNode' without
            // pools, 'A_2_VirtualDevicesRootNode' for pool 2, which matches the IDs NewPool
            // creates.
            string nodeDevicesID = systemConfig.ID + "_" + ((poolID != -1) ? poolID.ToString() + "_" : "") + SCTreeNodeType.VirtualDevicesRootNode.ToString();
            nodeRootDevices = GetGroupNodeByID(nodeParent, nodeDevicesID, systemConfig);

            if (nodeRootDevices == null)
            {
                nodeRootDevices = CreateNodeDevices(systemConfig, nodeParent, nodeDevicesID);
            }
        }

        // True when the target collection had no children before this pass, which lets AddDevice
        // skip looking for an existing node.
        bool isEmpty = (nodeRootDevices != null ? nodeRootDevices.Nodes.Count : Nodes.Count) == 0;

        //====== Devices ============================================================

        foreach (SCDevice scDevice in devList)
        {
            if (poolID == -1 || scDevice.PoolID == poolID)
            {
                string id = scDevice.ID;
                string mac = scDevice.MAC;
                if (id != "" && scDevice.URL != null && !string.IsNullOrEmpty(scDevice.URL.URL) && scDevice.URL.URL != "0.0.0.0")
                {
                    // Only a 17-character value counts as a MAC, the length of six bytes written
                    // with separators, e.g. 'AA:BB:CC:DD:EE:FF'.
                    bool SearchConfigForMac = !string.IsNullOrEmpty(mac) && mac.Length == 17;
                    IList<IDevice> devs = DeviceManager.GetDeviceListByUrlID(scDevice.URL.ID).ToList();

                    if (devs.Count > 1)          // Need to consider MAC if exists in UrlID
                    {
                        if (SearchConfigForMac)  // there is a Mac and it is equal to the Mac Id
                        {
                            devs = devs.Where(d => string.Equals(d.MacAddress, mac, StringComparison.OrdinalIgnoreCase)).ToList();
                        }
                        else  // if there is no Mac, try to find the device by only AddressID
                        {
                            devs = devs.Where(d => string.IsNullOrEmpty(d.MacAddress)).ToList();
                        }
                    }

                    // For a non-server config this comes down to having no live device: one is
                    // created from the config entry, registered in DeviceManager and used below.
                    if (devs.Count != 1 && systemConfig.Type != SCDBType.Server && devs.Count == 0)    // new device or new pool
                    {
                        string tmpName = scDevice.Name;
                        IDevice newDev = Britetec.VidosLite.ConfigManager.Resources.Devices.Device.Create(scDevice, tmpName);
                        newDev.MacAddress = mac;
                        newDev.Name = tmpName;
                        DeviceManager.Add(newDev);
                        devs.Add(newDev);
                    }

                    // If several live devices remain after filtering, the first one is used.
                    if (devs.Count != 0)
                    {
                        if (string.IsNullOrEmpty(devs[0].MacAddress))
                        {
                            devs[0].MacAddress = mac;        // if there is a Mac Address in Config, always overwrite a existing or unset one with it.
                        }

                        AddDevice(systemConfig, devs[0], scDevice, nodeRootDevices, isEmpty);
                    }
                }
            }
        }

        SortNodes(nodeRootDevices != null ? nodeRootDevices.Nodes : Nodes, true);
    }

    /// <summary>
    /// Add a freshly configured device to config
    /// </summary>
    /// <param name="device">device, OSDP and CBS configured at system config server and it is getting configured to it</param>
    /// <returns></returns>
    public SCTreeNode AddDevice(ISystemConfig systemConfig, IDevice device, SCTreeNode nodeRootDevices, SCTreeNode destFolder, int index = -1, SCElementBase scClement = null)
    {
        // Only the editor view adds devices here; the Devices view returns null and leaves adding
        // to DeviceTools. The method also returns null while unplugged or when the config or
        // device is null.
        if (m_unplugged)
        {
            return null;
        }

        if (m_viewStyle != ViewStyleEn.DevicesEditor)
        {
            return null;
        }

        if (systemConfig == null)
        {
            return null;
        }
        if (device == null)
        {
            return null;
        }

        // The new node goes into destFolder at the given index, under the TreeNodeDeviceBaum
        // select group of the config.
        SCTreeNode newNode = new SCTreeNode(scClement, device, systemConfig.RuntimeID, m_selectGroupIDMap.Get(systemConfig.RuntimeID, (uint)SCTreeNodeType.TreeNodeDeviceBaum), true, false, GetCellValues(device), m_viewStyle);
        AddNode(destFolder, newNode, true, index);

        // The change is reported to the owning config before any child server is loaded.
        SendChangedForDb(newNode);

        // add configservers if necessary
        if (device.IsStorageManagerFamily)
        {
            ISystemConfig SCfg = SystemConfigCollection.Get(device.URL.ID);
            if (SCfg != null)
            {   // dbs for configservers was already loaded, so update the treenodes and target list for figures
                // trigger reload
                ReloadTreeModeDevices(SCfg);
            }
            else
            {
                // fixing missing attributes
                if (device.URL.Username.Length == 0)
                {
                    // Fills an empty user name with a fixed default before the config server is
                    // created and connected.
                    device.URL.Username = "srvadmin";
                }

                // if not exist, create and open configserver db
                ISystemConfig configServer;
                if ((configServer = SystemConfigCollection.GetCreateConfigServer(device)) is ISystemConfig && !configServer.IsDBOpen)
                {
                    if (!m_configsToOpen.Contains(device.URL.ID))
                    {
                        m_configsToOpen.Add(device.URL.ID);
                    }

                    configServer.Connect();
                }
            }
        }

        return newNode;
    }

    /// <summary>
    /// Places one configured device. An existing node for it in this config is returned, with a
    /// transcoder's subdevices refreshed. Otherwise the folder is found by device-group ID or by
    /// '|' path, the node is created, video inputs and subdevices are added, and a child server's
    /// own subtree is rebuilt when the device has a config.
    /// </summary>
    private SCTreeNode AddDevice(ISystemConfig systemConfig, IDevice device, SCDevice scDevice, SCTreeNode nodeRootDevices, bool isEmpty)
    {
        if (systemConfig == null || scDevice == null || scDevice.URL == null || string.IsNullOrEmpty(scDevice.URL.URL))
        {
            return null;
        }

        if (device == null)
        {
            return null;
        }

        // Looks up by URL ID, devices root and runtime ID. This is skipped when the collection was
        // empty at the start of the pass, since no node could exist yet.
        SCTreeNode deviceNode = isEmpty ? null : GetNode(device.URL.ID, nodeRootDevices, (uint)SCTreeNodeType.TreeNodeDeviceBaum, systemConfig.RuntimeID);

        if (deviceNode != null)
        {
            if (device.IsTranscoder)
            {
                AddSubDevicesForScNode(device, deviceNode, true);
            }

            return deviceNode;
        }

        //create or find Groups
        string groupName = scDevice.Group;
        SCTreeNode parentfolder = nodeRootDevices;

        if (!string.IsNullOrEmpty(groupName))
        {
            List<DBTreeListViewNode> nodeList;
            // With device groups, Group holds a group ID and the first node indexed under it is
            // the folder. Otherwise Group is a folder path that is created when missing.
            if (systemConfig.SupportDeviceGroups && m_nodesByID.TryGetValue(groupName, out nodeList))
            {
                parentfolder = nodeList.FirstOrDefault() as SCTreeNode;
            }
            else    // recursivly check if the folder exist, if not it will be create.
            {
                // The whole string is looked up by name, so a nested path like 'A|B' is not found
                // here and goes to CreateGroupNode, which walks it level by level.
                parentfolder = GetGroupNode(nodeRootDevices, groupName, systemConfig);

                if (parentfolder == null)
                {
                    parentfolder = CreateGroupNode(systemConfig, null, nodeRootDevices, groupName, IconList.getFolderIndex(), systemConfig.RuntimeID, true);
                    if (parentfolder != null)
                    {
                        parentfolder.SelectGroupID = m_selectGroupIDMap.Get(systemConfig.RuntimeID + (uint)parentfolder.Level, parentfolder.Type); /* node.Level is max five bit = 32, so far enough.*/
                    }
                }
            }
        }

        deviceNode = new SCTreeNode(scDevice, device, systemConfig.RuntimeID, m_selectGroupIDMap.Get(systemConfig.RuntimeID, (uint)SCTreeNodeType.TreeNodeDeviceBaum), false, true, GetCellValues(device), m_viewStyle);

        // Subscribed so that later changes to the device's subdevice list refresh every node of
        // this device; OnBeforeNodeRemove detaches it again.
        if (device is RcppDevice)
        {
            (device as RcppDevice).subDeviceListChanged += SCTreeView_subDeviceListChanged;
        }

        AddNode(parentfolder, deviceNode, false);

        if (device.IsTranscoder)
        {
            // Set TranscoderID
            deviceNode.TranscoderRuntimeID = SystemConfig.GetIncrementRuntimeID();

            // Add SubDevice. It's just substream info
            AddSubDevicesForScNode(device, deviceNode, true);
        }
        else if (m_viewStyle == ViewStyleEn.Devices)
        {
            // Video inputs are added first. Once they are added, clearChildNodes turns false so
            // adding the subdevices does not remove them.
            bool clearChildNodes = true;

            // Add VideoInputs
            if (ShowVideoInputs(device))
            {
                AddVideoInputs(systemConfig, device, deviceNode, scDevice);

                clearChildNodes = false;
            }

            // Add SubDevices
            if (device.SupportSubDevices)
            {
                AddSubDevicesForScNode(device, deviceNode, clearChildNodes);
            }
        }

        // A device that owns a config is a child server, and its subtree is rebuilt under the new
        // node. If that config has the same ID as the one being built, the rebuild is skipped and
        // an error is logged, since it would start rebuilding the config that is being filled.
        ISystemConfig scfg = SystemConfigCollection.Get(device.URL.ID);
        if (scfg != null)
        {
            if (systemConfig.ID == scfg.ID)
            {
                Logging.CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "SCTreeView.AddDevice: '" + systemConfig.ID + "', Child server found with same ID as master!");
            }
            else
            {
                ReloadTreeModeDevices(scfg);
            }
        }

        return deviceNode;
    }

    /// <summary>
    /// Subdevice is created
    /// can be only called from subdevice refresh request
    /// </summary>
    /// <param name="device">device whose subdevices changed</param>
    private void SCTreeView_subDeviceListChanged(IDevice device)
    {
        // May be raised on any thread; the refresh runs on the UI thread, queued with BeginInvoke
        // when needed. SystemConfigCollection_DBChanged also calls this directly after a device
        // element was added.
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() =>
            {
                AddSubDevices(device);
            }));
        }
        else
        {
            AddSubDevices(device);
        }
    }

    private void AddVideoInputs(ISystemConfig systemConfig, IDevice device, SCTreeNode deviceNode, SCDevice scDevice)
    {
        // Use the registered VideoInputs instead of the configured VideoInputs because sometimes they are unequal.
        // The number of the registered VideoInputs is checked and the device way updated if it is unequal.
        if (scDevice.Count != 0 && scDevice.Count > device.Capabilities.VideoInputCount)
        {
            device.UpdateCameras(scDevice.Elements, scDevice.Count);
        }

        if (device.Camera.Count() == 0)
        {
            return;
        }

        // Add the VideoInputs
        foreach (var camera in device.Camera)
        {
            // A camera with no configured counterpart in the config entry gets no node.
            SCCamera scCamera = scDevice.GetCamera(camera.Key);
            if (scCamera != null)
            {
                // For this device type, a camera whose Configured value is '0' is hidden; an empty
                // or other value shows it.
                if (device.Type == DeviceType.Ixdalin_Monitor_Wall)
                {
                    string configured = scCamera.Configured;
                    if (!string.IsNullOrEmpty(configured) && configured == "0")
                    {
                        continue;
                    }
                }

                SCTreeNode cameraNode = CreateNodeVideoInput(systemConfig, deviceNode, camera.Value as Camera, scCamera);
                AddNode(deviceNode, cameraNode, false);
            }
        }
    }

    /// <summary>
    /// Refreshes every node that shows this device. When ShowVideoInputs allows it, each node's
    /// children are rebuilt from the device's cameras, and then subdevices are appended, or replace
    /// the children when no cameras were shown. If the device is among the current targets, a
    /// selection-changed event refreshes the dependent views.
    /// </summary>
    public void AddSubDevices(IDevice device)
    {
        if (device == null)
        {
            return;
        }

        List<SCTreeNode> deviceNodées = new List<SCTreeNode>(); //all tree nodes for that device, if virtual -> more then one.

        if (!string.IsNullOrEmpty(device.URL.ID))
        {
            lock (m_enumeratorLock)
            {
                foreach (SCTreeNode child in Nodes)
                {
                    GetNodeListByDeviceUrlIDPriv(device.URL.ID, child, ref deviceNodées);
                }
            }
        }

        bool clearChildNodes = true;
        // Add both Cameras and MediaProfiles
        if (ShowVideoInputs(device))
        {
            lock (m_enumeratorLock)
            {
                foreach (var deviceNodée in deviceNodées)
                {
                    // Old children are removed first so that repeated refreshes do not duplicate
                    // camera nodes.
                    if (deviceNodée.HasChildNodes)
                        deviceNodée.Nodes.Clear();

                    // Add the Camera / Transcoder
                    if (device.Camera.Count() > 0)
                    {
                        Logging.CmLog.Log(Logging.LogDestinationType.OutputDialog, "Add cameras for device with url " + device.URL.ID);

                        foreach (var camera in device.Camera)
                        {
                            Camera dbCamera = camera.Value as Camera;
                            if (dbCamera != null)
                            {
                                // Only nodes backed by an SCDevice get camera nodes. A camera
                                // missing from that entry still gets a node, with a null SCCamera.
                                SCDevice scDevice = deviceNodée.ScElement as SCDevice;
                                if (scDevice != null)
                                {
                                    SCCamera scCamera = scDevice.GetCamera(camera.Key);
                                    SCTreeNode cameraNode = CreateNodeVideoInput(GetSystemConfig(deviceNodée), deviceNodée, dbCamera, scCamera);

                                    AddNode(deviceNodée, cameraNode, false);
                                }
                            }
                        }
                    }
                }

                // Set even when the device has no cameras; the nodes were already cleared above,
                // so the subdevices are then appended without another clear.
                clearChildNodes = false;
            }
        }

        if (device.SupportSubDevices)
        {
            foreach (var deviceNodée in deviceNodées)
            {
                AddSubDevicesForScNode(device, deviceNodée, clearChildNodes);
            }
        }

        // to show targetNode again after IQN Value is read after connection
        if (m_targets != null)
        {
            if (m_targets.Devices.Contains(device))
            {
                SendSelectionChangedEvent();
            }
        }
    }

    /// <summary>
    /// Adds one read-only node per subdevice under deviceNode, clearing the node first when asked.
    /// Each subdevice node takes the parent's transcoder runtime ID and select group ID. For the
    /// four subdevice types checked here, the parent's user name and password are copied to the
    /// subdevice before its node is built.
    /// </summary>
    private void AddSubDevicesForScNode(IDevice device, SCTreeNode deviceNode, bool clearChildNodes = true)
    {
        lock (m_enumeratorLock)
        {
            if (deviceNode.HasChildNodes & clearChildNodes)
            {
                deviceNode.Nodes.Clear();
            }

            foreach (var subDevice in device.SubDevices)
            {
                if (subDevice.Value.DeviceClassType == DeviceClassType.Rcpp)
                {
                    if (subDevice.Value.Type == DeviceType.OSDP || subDevice.Value.Type == DeviceType.CBS || subDevice.Value.Type == DeviceType.OSDP_Shadow || subDevice.Value.Type == DeviceType.CBS_Shadow)
                    {
                        //update the crematials of subdevices
                        subDevice.Value.URL.Username = device.URL.Username;
                        subDevice.Value.URL.SecurePassword = device.URL.SecurePassword;
                    }
                }

                SCTreeNode tmp = new SCTreeNode((SCElementBase)null, subDevice.Value, deviceNode.TranscoderRuntimeID, deviceNode.SelectGroupID, false, true, GetCellValues(device), m_viewStyle);
                tmp.ReadOnly = true;
                AddNode(deviceNode, tmp, true);
            }
        }
    }

    /// <summary>
    /// Remove one or more items in actual systemconfig
    /// </summary>
    public void RemoveSelectedNodes()
    {
        lock (m_enumeratorLock)
        {
            SCTreeNode selectedSCNode = (SCTreeNode)SelectedNode; ;
            IscsiNode selectedIscsiNode = null;

            if (selectedSCNode != null && selectedSCNode.IsType(SCTreeNodeType.iSCSI))
            {
                selectedIscsiNode = (IscsiNode)selectedSCNode;
            }

            // The Devices view hands storage systems to StorageResourceView, pools to
            // DeviceTools.DeletePool and everything else to RemoveSelectedDevices. The editor
            // removes the nodes itself and reports the change through configForDBChanged.
            switch (m_viewStyle)
            {
                case ViewStyleEn.Devices:
                    if (selectedIscsiNode != null)
                    {
                        StorageResourceView.Remove(SelectedNodes, ResourceView); // removing on a lower level, not within SCTreeView
                    }
                    else if (selectedSCNode != null && selectedSCNode.IsType(SCTreeNodeType.Pool))
                    {
                        DeviceTools.DeletePool(GetSelectedSystemConfig(), selectedSCNode.PoolID);
                    }
                    else
                    {
                        RemoveSelectedDevices();
                    }

                    break;
                case ViewStyleEn.DevicesEditor:
                    if (selectedIscsiNode != null)
                    {
                        RemoveSelectedNodesPriv();
                    }
                    else if (selectedSCNode != null && selectedSCNode.IsType(SCTreeNodeType.Pool))
                    {
                        // The pool node is removed first; the change report then resolves the
                        // config from the node itself, which no longer has a parent.
                        selectedSCNode.Parent.Nodes.Remove(selectedSCNode);
                        SendChangedForDb(selectedSCNode);
                    }
                    else
                    {
                        RemoveSelectedDevices();
                    }

                    break;
            }

            if (m_viewStyle == ViewStyleEn.Devices && m_resourceView != null)
            {
                // Clean Selected Nodes after removing (FB 44430)
                m_resourceView.Select(new IoTarget(), string.Empty, false);
            }
        }
    }

    // private part needed if child server is removed and MUST be removed while remove device from master server
    // should never include a call to "StorageResourceView.Remove"
    private void RemoveSelectedNodesPriv()
    {
        // The selection is copied and cleared under the lock, because it cannot be enumerated
        // while its nodes are being removed.
        List<Node> selected = new List<Node>();
        lock (m_enumeratorLock)
        {
            var selection = SelectedNodes;
            foreach (Node n in selection)
            {
                selected.Add(n);
            }

            SelectedNodes.Clear();
        }

        foreach (Node n in selected)
        {
            // Reported before RemoveNode while the node still has its parents, so GetSystemConfig
            // can climb through them to the right config.
            SendChangedForDb(n as SCTreeNode);
            RemoveNode(n);
        }
    }

    /// <summary>
    /// Remove one or more devices from actual configuration
    /// Check every device where connectet subdevices are (e.g. cameras), as the device was removed, all these subdevices are also removed.
    /// As we delete the whole handler removing viedeo inputs must be extra checked, because subdevices were added to treenodes but not to databases.
    /// Also if a device was removed with resources open the resource refuses to close because the subdevices can not be closed (so the video was still decoded and displayed)
    /// </summary>
    public override bool RemoveSelectedDevices()
    {
        ISystemConfig selectedConfig = GetSelectedSystemConfig();

        // The Devices view collects selected device nodes that have both a live device and an
        // SCDevice element and hands them to DeviceTools.Delete with the selected config; it
        // returns true even if none were collected. The editor asks for confirmation, with an
        // extra warning for server configs, and returns false if the user declines.
        switch (m_viewStyle)
        {
            case ViewStyleEn.Devices:
                var deviceListWithScElements = new List<KeyValuePair<IDevice, SCDevice>>();
                if (this.SelectedNodes != null)
                {
                    var deviceNodes = GetNodesFromCollection(this.SelectedNodes, (uint)SCTreeNodeType.Device);
                    foreach (SCTreeNode deviceNode in deviceNodes)
                    {
                        if (deviceNode.Device != null && deviceNode.ScElement != null && deviceNode.ScElement is SCDevice)
                        {
                            deviceListWithScElements.Add(new KeyValuePair<IDevice, SCDevice>(deviceNode.Device, deviceNode.ScElement as SCDevice));
                        }
                    }
                }
                if (deviceListWithScElements.Count > 0)
                {
                    DeviceTools.Delete(deviceListWithScElements, selectedConfig, true, true, null);
                }
                break;
            case ViewStyleEn.DevicesEditor:
                string warningRemoveDevice = CommonDefs.DefaultWarningRemoveDevice;
                if (selectedConfig != null && selectedConfig.Type == SCDBType.Server)
                {
                    warningRemoveDevice = $"{warningRemoveDevice}\n\n{CommonDefs.EnhanceWarningRemoveDevice}";
                }

                DialogResult res =
                TopMostMessageBox.Show(warningRemoveDevice, tr( "Warning" ),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (res != DialogResult.Yes)
                {
                    return false;
                }

                RemoveSelectedNodesPriv();
                break;
        }

        return true;
    }

    // should never include a call to "StorageResourceView.Remove"
    private void RemoveChildNodes(DBTreeListViewNode node, ISystemConfig systemConfig)
    {
        // Locking the selected-index event keeps the removal from raising selection changes;
        // locking on this instance serialises calls that overlap.
        lock (this)
        {
            LockSelectedIndexChangedEvent = true;
            RemoveChildNodes(node);
            LockSelectedIndexChangedEvent = false;
        }
    }

    /// <summary>
    /// Editor view only: resolves the node's config and raises configForDBChanged with its ID. A
    /// null node or an unresolved config does nothing.
    /// </summary>
    public void SendChangedForDb(SCTreeNode changedNode)
    {
        if (m_viewStyle != ViewStyleEn.DevicesEditor || changedNode == null)
        {
            return;
        }

        ISystemConfig systemConfig = GetSystemConfig(changedNode);
        if (systemConfig == null)
        {
            return;
        }

        SendChangedForDb(systemConfig.ID);
    }

    private void SendChangedForDb(string dbId)
    {
        if (configForDBChanged == null)
        {
            return;
        }

        configForDBChanged.Invoke(dbId);
    }

    /// <summary>
    /// Empties the tree with selection events locked, then sends one selection-changed event. An
    /// exception is logged with its message and not passed on.
    /// </summary>
    private void Clear()
    {
        try
        {
            LockSelectedIndexChangedEvent = true;
            ClearTree();
            LockSelectedIndexChangedEvent = false;
            SendSelectionChangedEvent();
        }
        catch (Exception ex)
        {
            Logger.Log(nameof(SCTreeView) + "." + nameof(Clear), ex.Message);
        }
    }

    //	=============================================
    /// <summary>
    /// Selects several nodes according to intree target list
    /// </summary>
    public override void SelectTargets(IIoTarget targets)
    {
        // Returns early when targets is the same object last stored by GetTargets, so the tree's
        // own selection is not applied again; Reload(true) replaces m_targets to get past this.
        // Nodes are only selected here, never deselected, so callers clear the selection first, as
        // ReloadTreeInvoked does.
        if (targets == m_targets)
        {
            return;
        }

        foreach (DBTreeListViewNode childNode in Nodes)
        {
            SelectTargets(childNode, targets);
        }

        LockSelectedIndexChangedEvent = false;
    }

    //	=============================================

    private void SelectTargets(DBTreeListViewNode node, IIoTarget targets)
    {
        lock (m_enumeratorLock)
        {
            if (node is SCTreeNode)
            {
                if (targets.SelectionMode == TargetMode.Devices)
                {
                    IDevice nodeDevice = ((SCTreeNode)node).DBSourceObject as IDevice;
                    foreach (IDevice target in targets.Devices)
                    {
                        if (target == nodeDevice)
                        {
                            node.Selected = true;
                        }
                    }
                }
                else if (targets.SelectionMode == TargetMode.VideoInputs)
                {
                    ISubDevice nodeCamera = ((SCTreeNode)node).DBSourceObject as ISubDevice;
                    foreach (ISubDevice camera in targets.Cameras)
                    {
                        if (camera == nodeCamera)
                        {
                            node.Selected = true;
                        }
                    }
                }
            }

            if (node.Nodes.Count > 0)
            {
                foreach (DBTreeListViewNode child in node.Nodes)
                    SelectTargets(child, targets);
            }
        }
    }

    /// <summary>
    /// Formats the subdevice ID and its device's URL ID around '@', e.g. subdevice 3 of device
    /// 'dev' gives '3@dev'; null gives an empty string.
    /// </summary>
    public static string GetSubDeviceID(ISubDevice subdevice)
    {
        if (subdevice != null)
        {
            return string.Format("{0}@{1}", subdevice.ID, subdevice.Device.URL.ID);
        }

        return string.Empty;
    }

    //	=============================================

    protected override bool FilterAS(string expression, DBTreeListViewNode node)
    {
        // Device, target and iSCSI nodes are each evaluated with their own expression solver, and
        // any result other than '0' shows the node. Every other node type, and a device node
        // without a device, stays hidden.
        bool isNodeVisible = false;
        if (node.IsType(SCTreeNodeType.Device) && node is SCTreeNode)
        {
            if ((node as SCTreeNode).Device != null)
            {
                FastExpression expr = new FastExpression(new ExpressionSolver((node as SCTreeNode).Device));
                string result = expr.EvaluateSecure(expression);
                isNodeVisible = (result != "0");
            }
        }
        else if (node.IsType(SCTreeNodeType.Target))
        {
            TargetNode target = (TargetNode)node;
            if (target != null)
            {
                FastExpression expr = new FastExpression(new TargetExpressionSolver(target));
                string result = expr.EvaluateSecure(expression);
                isNodeVisible = (result != "0");
            }
        }
        else if (node.IsType(SCTreeNodeType.iSCSI))
        {
            IscsiNode iscsinode = (IscsiNode)node;
            if (iscsinode != null)
            {
                FastExpression expr = new FastExpression(new IscsiExpressionSolver(iscsinode));
                string result = expr.EvaluateSecure(expression);
                isNodeVisible = (result != "0");
            }
        }

        return isNodeVisible;
    }

    //	=============================================

    protected override bool SCDeviceContainStringInAuxData(string text, Node node, PropertySolver.PropertyItem[] items)
    {
        // Matches search items against the tags of the node's SCDevice. Tags whose key equals any
        // item's text are chosen, and the node matches if any chosen tag value matches any item
        // through ItemMatch. With fewer than two items the result is false. Example: items 'site'
        // and 'north' match the tag site=north-wing, because the unquoted 'north' is found inside
        // the value.
        SCTreeNode scNode = node.DbNode() as SCTreeNode;
        SCDevice device = scNode?.ScElement as SCDevice;

        if (scNode == null || device == null || items.Length < 2)
        {
            return false;
        }

        var tagsByKey = device.Tags.Where(kvp => items.Any(i => kvp.Key.Equals(i.Text, StringComparison.InvariantCultureIgnoreCase)));

        return tagsByKey.Any(t => items.Any(i => ItemMatch(i, t.Value)));
    }

    /// <summary>
    /// A null item or empty text never matches. The checks run in order: quote marks in the text,
    /// then the Quoted flag, then a substring search. All three ignore case.
    /// </summary>
    private bool ItemMatch(PropertySolver.PropertyItem item, string text)
    {
        if (item == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(item.Text))
        {
            return false;
        }

        // check wether the item text is a quoted text
        // in case where the item is a quoted text (i.e. "some text") extracts
        // the text in between and compares it with the provided text argument
        // hint: the case where item text only consists of quotation marks ("")
        // is ignored and handled in the case of unquoted item texts, since in this
        // case item.text has a length of 2 and also contains the quotation marks
        // for which the comparison to the provided text argument fails
        if (item.Text.StartsWith("\"") && item.Text.EndsWith("\"") && item.Text.Length > 1)
        {
            string itemTextUnquoted = item.Text.Substring(1, item.Text.Length - 2);
            return text.Equals(itemTextUnquoted, StringComparison.InvariantCultureIgnoreCase);
        }
        
        // the item was explicitly quoted in the search expression, so the entire
        // text of the item must be equal the given text argument
        // i.e.) quoted "some text" should match "some text" but not "some text is extended"
        if(item.Quoted)
        {
            return text.Equals(item.Text, StringComparison.InvariantCultureIgnoreCase);
        }
        
        // otherwise the item is unquoted, so it's sufficient to check if the item text is contained in the given text argument
        int idx = text.IndexOf(item.Text, StringComparison.InvariantCultureIgnoreCase);
        return (idx >= 0);
    }

    /// <summary>
    /// Reads the four column flags from the app config; CTN defaults to shown and the other three
    /// to hidden.
    /// </summary>
    private void UpdateColumHeadersVisibility()
    {
        // devices text column
        s_showCTN = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Appearance/SCTreeView/CTN", true);
        s_showMAC = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Appearance/SCTreeView/MACAddress", false);
        s_showPlatform = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Appearance/SCTreeView/Platform", false);
        s_showPCN = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Appearance/SCTreeView/ProjectCodeName", false);
    }

    /// <summary>
    /// Adds Name, URL and Type, then CTN if enabled. The Devices view adds FW version and, if
    /// enabled, Platform, PCN and MAC. i counts the columns added so far, so both the
    /// m_columnsWidth index and each comparer's column follow this order. Example: in the Devices
    /// view with CTN and MAC shown, MAC is column 5.
    /// </summary>
    private void CreateColumnHeaders()
    {
        int i = 0;
        AdvTreeColumnHeader head = (AdvTreeColumnHeader)AddColumnHead(Britetec.VidosLite.ConfigManager.DBControls.DBProperty.Name, tr("Name"), ColumnWidth(i++, m_columnsWidth, s_defaultColumnHeadNameWidth), true);
        head.TripleState = true;

        head = new AdvTreeColumnHeader();
        head.SortingEnabled = false;
        // Each sortable column gets its comparer bound to its own index i before i is advanced.
        head.SortComparer = new IpAddressAdvTreeComparer(head, i);
        AddColumnHead(Britetec.VidosLite.ConfigManager.DBControls.DBProperty.UrlID, "URL", ColumnWidth(i++, m_columnsWidth, 90), false, head);

        head = new AdvTreeColumnHeader();
        head.SortingEnabled = false;
        head.SortComparer = new StringAdvTreeComparer(head, i);
        AddColumnHead(Britetec.VidosLite.ConfigManager.DBControls.DBProperty.Type, tr("Type"), ColumnWidth(i++, m_columnsWidth, 160), false, head);

        if (s_showCTN)
        {
            head = new AdvTreeColumnHeader();
            head.SortingEnabled = false;
            head.SortComparer = new StringAdvTreeComparer(head, i);
            AddColumnHead(Britetec.VidosLite.ConfigManager.DBControls.DBProperty.CTN, tr("CTN"), ColumnWidth(i++, m_columnsWidth, 160), false, head);
        }

        if (m_viewStyle == ViewStyleEn.Devices)
        {
            head = new AdvTreeColumnHeader();
            head.SortingEnabled = false;
            head.SortComparer = new StringAdvTreeComparer(head, i);
            AddColumnHead(Britetec.VidosLite.ConfigManager.DBControls.DBProperty.SWVersion, tr("FW version"), ColumnWidth(i++, m_columnsWidth, 80), false, head);

            if (s_showPlatform)
            {
                head = new AdvTreeColumnHeader();
                head.SortingEnabled = false;
                head.SortComparer = new StringAdvTreeComparer(head, i);
                AddColumnHead(Britetec.VidosLite.ConfigManager.DBControls.DBProperty.Platform, "Platform", ColumnWidth(i++, m_columnsWidth, 160), false, head);
            }

            if (s_showPCN)
            {
                head = new AdvTreeColumnHeader();
                head.SortingEnabled = false;
                head.SortComparer = new StringAdvTreeComparer(head, i);
                AddColumnHead(Britetec.VidosLite.ConfigManager.DBControls.DBProperty.ProjectCodeName, "PCN", ColumnWidth(i++, m_columnsWidth, 160), false, head);
            }

            if (s_showMAC)
            {
                head = new AdvTreeColumnHeader();
                head.SortingEnabled = false;
                head.SortComparer = new StringAdvTreeComparer(head, i);
                AddColumnHead(Britetec.VidosLite.ConfigManager.DBControls.DBProperty.MacAddress, tr("MAC Address"), ColumnWidth(i++, m_columnsWidth, s_defaultColumnHeadNameWidth), false, head);
            }
        }
    }

    /// <summary>
    /// Rebuilds every column from the current app-config flags, so a change in column visibility
    /// takes effect without recreating the tree.
    /// </summary>
    public void UpdateColumHeaders()
    {
        Columns.Clear();
        UpdateColumHeadersVisibility();
        CreateColumnHeaders();
    }

    /// <summary>
    /// Setting the value aligns the columns at once, not only on the next resize.
    /// </summary>
    public bool AlignColumnHeadWidthOnResize
    {
        get { return m_alignColumnHeadWidthOnResize; }
        set
        {
            m_alignColumnHeadWidthOnResize = value;
            AlignColumnHeadWidth();
        }
    }

    /// <summary>
    /// Set Column[0] width * Width minus all Columns[1..n] width.
    /// Default set the width if no columns[1..n] are enabled
    /// </summary>
    private void AlignColumnHeadWidth()
    {
        if (!m_alignColumnHeadWidthOnResize)
        {
            return;
        }

        // With two columns or fewer nothing is adjusted.
        if (Columns.Count <= 2)
        {
            return;
        }

        int width = Width;
        for (int i = 1; i < Columns.Count; i++)
        {
            width -= Columns[i].Width.Absolute;
        }
        // Example: a width of 800 with other columns of 90, 160, 160 and 80 leaves 310, which
        // becomes 280 after the 30-pixel margin. Anything under 200 gives the name column 200
        // instead, and the tree then needs horizontal scrolling.
        if (width < s_defaultColumnHeadNameWidth)
            width = s_defaultColumnHeadNameWidth;
        else
            width -= 30;  // because this is an auto calcultate we must mitigate the clippings right on the edge of the control, there is some stuff in the edge, independend from the auto scroll bar appearance (which is not clear to calculate for smaller lists, it flickers)

        Columns[0].Width.Absolute = width;
    }

    /// <summary>
    /// Returns the first node in devices whose device host equals host and removes it from the
    /// list, so repeated calls return each node at most once. The loop ends right after the
    /// removal, so the enumerator is never advanced over the changed list.
    /// </summary>
    private SCTreeNode FindDeviceAndRemoveItFromList(List<SCTreeNode> devices, string host)
    {
        foreach (SCTreeNode device in devices.Where(d => d.Device != null))
        {
            if (device.Device.URL.Host == host)
            {
                devices.Remove(device);
                return device;
            }
        }

        return null;
    }

    /// <summary>
    /// Builds the key from user and config ID, keeping only letters and digits so the key can sit
    /// inside the XPath attribute predicate. Example: user 'op' and ID 'cfg-1' give 'op|cfg-1',
    /// which becomes 'opcfg1'. A null config gives an empty string.
    /// </summary>
    private string ComposeCollapsedTreeNodesId(ISystemConfig systemConfig)
    {
        if (systemConfig == null)
        {
            return string.Empty;
        }

        string id = $"{systemConfig.User}|{systemConfig.ID}";
        return new string(id.Where(c => Char.IsLetterOrDigit(c)).ToArray());
    }

    /// <summary>
    /// Loads this config's saved node entries from the app config and wraps them in one root
    /// element so they parse as a single document, then returns path mapped to collapsed. The first
    /// entry wins for a repeated path. Returns null when nothing is saved or the config is null,
    /// and an empty dictionary when the saved text holds no nodes.
    /// </summary>
    private Dictionary<string, bool> ReadCollapsedXmlNodes(ISystemConfig systemConfig)
    {
        if (systemConfig == null)
        {
            return null;
        }

        string id = ComposeCollapsedTreeNodesId(systemConfig);
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        string res = Config.GetValue(Config.ConfigFile.AppConfig, $"/config/ConfigManager/MainViewResource/SystemDeviceResourceView/CollapsedTreeNodes[@id='{id}']", "");
        if (res.Length > 0)
        {
            res = "<CollapsedTreeNodes>" + res + "</CollapsedTreeNodes>";
            var nodes = SCXmlNode.ParseNodes(SCUtil.GetFirstChild(res, false));
            var retVal = new Dictionary<string, bool>();

            if (nodes != null && nodes.Count > 0)
            {
                foreach (var node in nodes)
                {
                    var path = node.GetAttribute("path");
                    if (!string.IsNullOrEmpty(path) && !retVal.ContainsKey(path))
                    {
                        retVal.Add(path, GuardedConvert.ToBoolean(node.GetAttribute("collapsed")));
                    }
                }
            }

            return retVal;
        }

        return null;
    }

    /// <summary>
    /// Stores state only in DontCare mode. Each entry is written in the form ReadCollapsedXmlNodes
    /// parses, with the path escaped by SecurityElement.Escape so that quotes and angle brackets in
    /// node names keep the XML well formed.
    /// </summary>
    public void SaveCollapsedXmlNodes(ISystemConfig systemConfig)
    {
        if (systemConfig == null)
        {
            return;
        }

        if (Settings.Settings.SystemTreeNodesMode != SystemTreeNodesModeEn.DontCare)
        {
            return;
        }

        var nodes = GetCollapsedNodes(true);
        var builder = new System.Text.StringBuilder();
        foreach (var node in nodes)
        {
            builder.AppendLine($"<node path=\"{System.Security.SecurityElement.Escape(node.Key)}\" collapsed=\"{node.Value}\"/>");
        }

        string id = ComposeCollapsedTreeNodesId(systemConfig);
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        Config.SetValue(Config.ConfigFile.AppConfig, $"/config/ConfigManager/MainViewResource/SystemDeviceResourceView/CollapsedTreeNodes[@id='{id}']", builder.ToString());
    }

    //	=============================================

    private void SystemConfigCollection_connectionStateChanged( string srvID, SCConnectEventArgs result )
    {
        ISystemConfig systemConfig = result.SystemConfig;

        if (result.Status == Config.DbStatus.Opened)
        {
            SystemConfigCollection_dbOpened(srvID);

            bool newRoot = systemConfig.IsRootConfig;
            if (systemConfig.IsRootConfig)
            {
                lock (m_lastRootDbStatus)
                {
                    Config.DbStatus lastValue;
                    if (m_lastRootDbStatus.TryGetValue(srvID, out lastValue) && lastValue == Config.DbStatus.Opened)
                    {
                        newRoot = false;
                    }
                }
            }

            if (newRoot && systemConfig.IsRootConfig && Settings.Settings.SystemTreeNodesMode == SystemTreeNodesModeEn.DontCare)
            {
                m_collapsedNodes = ReadCollapsedXmlNodes(systemConfig);
            }
        }
        else
        {
            // Captured before dbClosed, which resets m_rootDatabaseID when the root closes.
            bool wasRootSrvID = srvID == m_rootDatabaseID;
            SystemConfigCollection_dbClosed(srvID, systemConfig, result.RootSystemConfig);
            if((systemConfig != null && systemConfig.IsRootConfig) || wasRootSrvID)
            {
                // Saved before Clear, while the nodes that hold the state still exist.
                SaveCollapsedXmlNodes(systemConfig);
                Clear();
            }
            // when exiting application -> database closed event fired: systemConfig is null
        }

        if (systemConfig != null && systemConfig.IsRootConfig)
        {
            lock (m_lastRootDbStatus)
            {
                m_lastRootDbStatus.Clear();
                m_lastRootDbStatus.Add(srvID, result.Status);
            }
        }
    }

    /// <summary>
    /// In the editor view, only configs waiting in m_configsToOpen are handled, each one once, and
    /// each triggers an immediate reload of that config. A root open records m_rootDatabaseID and,
    /// in the editor, refreshes the pending list. A child open is ignored unless the root lists it
    /// as a child. Both then report a collective change for the config.
    /// </summary>
    private void SystemConfigCollection_dbOpened(string srvID)
    {
        bool prioReload = false;
        if (m_viewStyle == ViewStyleEn.DevicesEditor)
        {
            if (!m_configsToOpen.Contains(srvID))
            {
                return;
            }

            prioReload = true;

            m_configsToOpen.Remove(srvID);
        }

        if (m_unplugged)
        {
            return;
        }

        ISystemConfig systemConfig = SystemConfigCollection.Get(srvID);
        if (systemConfig == null)
        {
            return;
        }

        if (systemConfig.IsRootConfig)
        {
            m_rootDatabaseID = srvID;
            if (m_viewStyle == ViewStyleEn.DevicesEditor)
            {
                InitConfigsToBeLoaded(systemConfig);
                if (prioReload)
                {
                    ReloadTree(new string[] { srvID });
                }
            }
        }
        else
        {
            // normal child config member of the root config -> CmConfigServer

            ISystemConfig rootSysCfg = SystemConfigCollection.RootSystemConfig;
            if (rootSysCfg == null || !rootSysCfg.ContainsChildSystemConfig(srvID))
            {
                return;
            }

            SystemConfigCollection.OnDBCollectiveChanged(new List<string>() { systemConfig.ID });
            if (prioReload)
            {
                ReloadTree(new string[] { srvID });
            }

            return;
        }

        // Only reached for a root config, since the child branch returned above.
        m_lastSystemConfigType = systemConfig.Type;

        SystemConfigCollection.OnDBCollectiveChanged(new List<string>() { systemConfig.ID });
    }

    /// <summary>
    /// Acts only in the Devices view, while running and plugged in. When the root closes,
    /// m_rootDatabaseID is cleared. For a non-root config while the root is still open, the
    /// children of the config's node are removed and the node itself is kept.
    /// </summary>
    private void SystemConfigCollection_dbClosed(string srvID, ISystemConfig systemConfig, bool rootSystemConfig)
    {
        // do not remove child nodes because they, and their systemconfig might exist after closingg the rootsystemconfig!

        if (m_viewStyle == ViewStyleEn.DevicesEditor)
        {
            return;
        }

        if (m_shutdown || GlobalState.Instance.IsShutdown)
        {
            return;
        }

        if (m_unplugged)
        {
            return;
        }

        if (srvID == m_rootDatabaseID)
        {
            m_rootDatabaseID = "";
            rootSystemConfig = true;
        }


        if (systemConfig != null && systemConfig.IsRootConfig == false && !rootSystemConfig)
        {
            SCTreeNode node = GetNode(systemConfig.ID, (uint)SCTreeNodeType.TreeNodeSchnapschuss);
            if (node != null)
            {
                RemoveChildNodes(node, systemConfig);
            }
        }

        return;
    }

    /// <summary>
    /// In the Devices view, ChangedByExternal for the root, or for an ID with no config, becomes a
    /// collective change for that ID. DataChanged looks at the XPath: a pool name change renames
    /// the pool node in place, and a change under a device element refreshes its subdevices when
    /// the device element itself was added, or reapplies the target selection when 'configured'
    /// changed.
    /// </summary>
    private void SystemConfigCollection_DBChanged(string srvID, SCDBChangedEventArgs e)
    {
        if (e.Action == SCDBChangedEventArgs.ActionEn.ChangedByExternal)
        {
            if (m_viewStyle == ViewStyleEn.DevicesEditor)
            {
                return;
            }

            if (!IsHandleCreated)
            {
                return;
            }

            if (m_unplugged)
            {
                return;
            }

            ISystemConfig systemConfig = SystemConfigCollection.Get(srvID);
            if (systemConfig != null && !systemConfig.IsRootConfig)
            {
                return;
            }

            SystemConfigCollection.OnDBCollectiveChanged(new List<string>() { srvID });
        }

        if (e.Action == SCDBChangedEventArgs.ActionEn.DataChanged)
        {
            ISystemConfig systemConfig = SystemConfigCollection.Get(srvID);

            // An XPath under the pool elements that ends with 'name' is a pool rename. The pool ID
            // is read from the XPath, and the node is found by its 'configID_poolID_Pool' ID under
            // the config's anchor.
            if (e.Xpath.StartsWith("/system/pools/pool") && e.Xpath.EndsWith("name"))
            {
                string toRemove;
                SCUtils.GetIDName(SCNodeType.pool, SCNodeType.pools, out toRemove);

                string parentXPath = string.Empty;
                SCUtils.GetParentXPath(SCNodeType.pool, ref parentXPath, false);

                string poolID;
                SystemConfig.GetAttrFromXPath(e.Xpath, parentXPath, SCUtils.NodeNamesByTypes[SCNodeType.pool], toRemove, out poolID);

                SCPool pool = systemConfig.SCPoolCollection.GetById(poolID) as SCPool;
                if (pool == null)
                {
                    return;
                }

                int poolIDnumber = -1;
                int.TryParse(pool.ID, out poolIDnumber);
                string nodeID = systemConfig.ID + "_" + pool.ID + "_" + SCTreeNodeType.Pool.ToString();

                SCTreeNode nodeRootDevices = GetNode(systemConfig.ID, (uint)SCTreeNodeType.TreeNodeDeviceBaum);
                SCTreeNode nodePool = GetGroupNodeByID(nodeRootDevices, nodeID, systemConfig);

                if (nodePool == null)
                {
                    return;
                }

                nodePool.Text = pool.Name;
            }

            if (e.Xpath.StartsWith("/system/devices/device"))
            {
                string toRemove;
                SCUtils.GetIDName(SCNodeType.device, SCNodeType.devices, out toRemove);

                string parentXPath = string.Empty;
                SCUtils.GetParentXPath(SCNodeType.device, ref parentXPath, false);

                string deviceID;
                SystemConfig.GetAttrFromXPath(e.Xpath, parentXPath, SCUtils.NodeNamesByTypes[SCNodeType.device], toRemove, out deviceID);

                SCDevice scdevice = systemConfig.SCDeviceCollection.GetById(deviceID) as SCDevice;
                if (scdevice == null)
                {
                    return;
                }

                IDevice device = DeviceManager.GetDeviceByUrlID(scdevice.URL.ID);
                if (device == null)
                {
                    return;
                }

                // A device not shown for this config's runtime ID is left alone.
                SCTreeNode node = GetNode(scdevice.URL.ID, null, (uint)SCTreeNodeType.TreeNodeDeviceBaum, systemConfig.RuntimeID);
                if (node == null)
                {
                    return;
                }

                if (e.Xpath.EndsWith("[@id='" + deviceID + "']"))     // final tag of new device added, check that it was really a device and than send AddSubDevices event
                {
                    SCTreeView_subDeviceListChanged(device);
                    SelectTargets(m_resourceView.Targets);
                }

                if (e.Xpath.EndsWith("configured"))
                {
                    SelectTargets(m_resourceView.Targets); // do not trigger device selection event but must update icons, because configured changed
                }
            }
        }
    }

    /// <summary>
    /// Collects the config IDs for which at least one node type is flagged true and reloads only
    /// those configs in one ReloadTree call. Example: A with device true and B with pool false
    /// reloads only A. Ignored in the editor view, while unplugged, and during shutdown.
    /// </summary>
    private void SystemConfigCollection_dbChangedAggregated(Dictionary<string, Dictionary<SCNodeType, bool>> collections)
    {
        if (m_viewStyle == ViewStyleEn.DevicesEditor)
        {
            return;
        }

        if (m_unplugged)
        {
            return;
        }

        if (m_shutdown || GlobalState.Instance.IsShutdown)
        {
            return;
        }

        List<string> reloadCollections = new List<string>();
        foreach (var collKVP in collections)
        {
            if (collKVP.Value != null && collKVP.Value.Count > 0)
            {
                if (collKVP.Value.Where(kvp2 => kvp2.Value).Count() > 0)
                {
                    reloadCollections.Add(collKVP.Key);
                }
            }
        }

        if (reloadCollections.Count() > 0)
        {
            ReloadTree(reloadCollections);
        }
    }

    //	=============================================

    protected override int NodeGroupID(DBTreeListViewNode node)
    {
        // Returns -1 for null; otherwise the uint select group ID is cast to int, which gives a
        // negative number for values above int.MaxValue.
        if (node == null)
        {
            return -1;
        }

        return (int)node.SelectGroupID;
    }

    /// <summary>
    /// Replaces the selection with device nodes of the selected folders' select groups. For each
    /// selected group node, the first TreeNodeDeviceBaum node found below it supplies the group ID
    /// that SelectNodes matches. Events stay locked meanwhile, and one selection-changed event is
    /// sent at the end.
    /// </summary>
    public void SelectGroup()
    {
        LockSelectedIndexChangedEvent = true;
        List<DBTreeListViewNode> nodeList = GetSelectedNodes(null, (uint)SCTreeNodeType.Group);
        SelectedNodes.Clear();
        foreach (var node in nodeList)
        {
            DBTreeListViewNode target = GetNode(node, (uint)SCTreeNodeType.TreeNodeDeviceBaum, DirectionEn.Down);
            if (target != null)
            {
                SelectNodes(node, (uint)SCTreeNodeType.TreeNodeDeviceBaum, target.SelectGroupID);
            }
        }

        LockSelectedIndexChangedEvent = false;
        SendSelectionChangedEvent();
    }

    public void NodeExpand()
    {
        // BeginUpdate and EndUpdate around the loop make the tree redraw once instead of once per
        // expanded node.
        BeginUpdate();

        foreach (Node n in SelectedNodes)
        {
            {
                n.Expand();
                n.ExpandAll();
            }
        }

        EndUpdate();
    }

    public void NodeCollapse()
    {
        // BeginUpdate and EndUpdate around the loop make the tree redraw once instead of once per
        // collapsed node.
        BeginUpdate();

        foreach (Node n in SelectedNodes)
        {
            {
                n.Collapse();
                n.CollapseAll();
            }
        }

        EndUpdate();
    }

    // Add a folder for grouping

    public void NewFolder()
    {
        // The name is capped at 150 characters. Removing '|' keeps CreateGroupNode from reading
        // the name as several levels later, and the other removed characters would otherwise end
        // up raw in the stored XML.
        StringInputDialog stringDlg = new StringInputDialog(tr("New group"), tr("Group name"), tr("Add New Group"));
        stringDlg.ValueMaxLength = 150;

        if (stringDlg.ShowDialog() != DialogResult.OK)
        {
            stringDlg.Dispose();
            return;
        }

        // get selected system config and search node
        SCTreeNode selectedNode = null;
        ISystemConfig systemConfig = SystemConfigCollection.RootSystemConfig;
        if (SelectedNode != null)
        {
            selectedNode = (SCTreeNode)SelectedNode;
            systemConfig = GetSystemConfig(selectedNode);
        }

        string retStringSafe = XmlStringValueController.RemoveEvilChars(stringDlg.Value, "<>|&\"");

        // An existing folder with this name under the selection is selected and scrolled into view
        // instead of adding a duplicate.
        SCTreeNode node = GetGroupNode(selectedNode, retStringSafe, systemConfig);
        if (node != null)
        {
            node.Selected = true;
            node.EnsureVisible();
        }
        else
        {
            SCTreeNode nodeNew = new SCTreeNode(retStringSafe, (uint)SCTreeNodeType.Group, null);
            node = (SCTreeNode)AddNode(selectedNode, nodeNew, true);
            node.ImageIndex = IconList.getFolderIndex();

            SendChangedForDb(node);
        }

        stringDlg.Dispose();
    }

    // Add a site for grouping
    public void NewSite()
    {
        // Same flow as NewFolder, with a 256-character limit and no folder icon set on the new
        // node.
        StringInputDialog stringDlg = new StringInputDialog(tr("New site"), tr("Site name"), tr("Add New Site"));
        stringDlg.ValueMaxLength = 256;

        if (stringDlg.ShowDialog() != DialogResult.OK)
        {
            stringDlg.Dispose();
            return;
        }

        // get selected system config and search node
        SCTreeNode selectedNode = (SCTreeNode)SelectedNode;
        ISystemConfig systemConfig = SystemConfigCollection.RootSystemConfig;
        if (selectedNode != null)
        {
            systemConfig = GetSystemConfig(selectedNode);
        }

        string retStringSafe = XmlStringValueController.RemoveEvilChars(stringDlg.Value, "<>|&\"");

        SCTreeNode node = GetGroupNode(selectedNode, retStringSafe, systemConfig);

        if (node != null)
        {
            node.Selected = true;
            node.EnsureVisible();
        }
        else
        {
            SCTreeNode nodeNew = new SCTreeNode(retStringSafe, (uint)SCTreeNodeType.Group, null);
            node = (SCTreeNode)AddNode(selectedNode, nodeNew, true);

            SendChangedForDb(node);
        }

        stringDlg.Dispose();
    }

    /// <summary>
    /// Gives the DeviceEditor mode for a new device. The result is true when the target config is a
    /// server, unless the server's device reports ManagedRecordingInstance equal to
    /// ManagedVideo.Service; then the result is false and forceVrmMode is set. Only no selection or
    /// a group node leads to a config; any other node gives false.
    /// </summary>
    private bool BelongsToVRM(SCTreeNode node, ref bool forceVrmMode)
    {
        forceVrmMode = false;
        ISystemConfig systemConfig = node == null ? SystemConfigCollection.RootSystemConfig : (node.IsType(SCTreeNodeType.Group)) ? GetSystemConfig(node) : null;

        if (systemConfig != null && systemConfig.Type == SCDBType.Server)
        {
            // here also decide if only one of the devices in a system config
            if (systemConfig.Device != null && systemConfig.Device.ManagedRecordingInstance == (uint)ManagedVideo.Service)
            {
                forceVrmMode = true;
                return false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// The Devices view hands the job to DeviceTools with the config, folder path and pool ID of
    /// the selection. The editor opens DeviceEditor, then checks AddDevicePermitted against the
    /// configs that already hold the URL ID, where the user may confirm a violation. Finally it
    /// adds the device under the selected node.
    /// </summary>
    public void NewDevice()
    {
        ISystemConfig systemConfig = GetSelectedSystemConfig();

        if (systemConfig == null)
        {
            return;
        }

        switch (m_viewStyle)
        {
            case ViewStyleEn.Devices:
                DeviceTools.NewDevice(systemConfig.ID, GetPathAfterSelectedSystemConfigServer(), GetPoolIdOfSelectedNode());
                break;
            case ViewStyleEn.DevicesEditor:
                {
                    SCTreeNode parentSCNode = (SCTreeNode)SelectedNode;
                    bool forceVrmMode = false;
                    DeviceEditor deviceEditor = new DeviceEditor(BelongsToVRM(parentSCNode, ref forceVrmMode), false);
                    deviceEditor.ShowDialog();
                    if (deviceEditor.DialogResult != DialogResult.OK)
                    {
                        deviceEditor.Dispose();
                        break;
                    }

                    Britetec.VidosLite.ConfigManager.RcppTools.Url url = deviceEditor.URL;
                    IDevice scDevice = DeviceManager.GetDeviceByUrlID(url.ID);
                    // A device already known by URL ID is reused unless the editor chose a known
                    // type that differs from it; in that case a new device of the chosen type is
                    // created.
                    if (scDevice != null && scDevice.Type != deviceEditor.DeviceType && deviceEditor.DeviceType != DeviceType.Unknown)
                    {
                        scDevice = null;        // delete not thrusted device and fianally create new device with thrusted type from editor
                    }

                    if (scDevice == null)
                    {
                        scDevice = Device.Create(deviceEditor.DeviceType, url.IpAddress, url);
                    }

                    deviceEditor.Dispose();

                    // The nearest devices root above the selection is passed as nodeRootDevices,
                    // while the node itself goes under the selected node.
                    SCTreeNode destFolder = (SCTreeNode)GetNode(parentSCNode, (uint)SCTreeNodeType.VirtualDevicesRootNode, DirectionEn.Up);
                    ISystemConfig sysConfig = GetSystemConfig(parentSCNode);

                    AddDevicePermittedResult permissionResult = null;
                    if (!SCUtil.AddDevicePermitted(scDevice, null, sysConfig, false, GetSystemConfigListByDeviceUrlID(scDevice.URL.ID, null), out permissionResult) && !permissionResult.GetUserConfirmation())
                    { // not permitted, user does not confirm a violation of the rules, so skip import
                        break;
                    }

                    SCTreeNode added = AddDevice(sysConfig, scDevice, destFolder, parentSCNode);
                    if (added != null)
                    {
                        added.UserAction = true;
                    }

                    break;
                }
        }
    }


    public void NewPool()
    {
        // A pool can only be added under a selected device node that owns its own config.
        if (!(SelectedNode is SCTreeNode) || (SelectedNode as SCTreeNode).Device == null)
        {
            return;
        }

        ISystemConfig systemConfig = SystemConfigCollection.Get((SelectedNode as SCTreeNode).Device.URL.ID);
        if (systemConfig == null)
        {
            return;
        }

        switch (m_viewStyle)
        {
            case ViewStyleEn.Devices:
                DeviceTools.NewPool(systemConfig.ID, GetPathAfterSelectedSystemConfigServer(), true, "");
                break;
            case ViewStyleEn.DevicesEditor:
                if (systemConfig.SCPoolCollection == null)
                    break;

                SCPool newPool = new SCPool();
                newPool.m_systemConfig = systemConfig;
                var pools = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.pools]);
                var target = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.pool]);
                pools.AppendChild(target);

                //	next free index
                int poolID = systemConfig.SCPoolCollection.GetFreeID();
                target.SetAttribute("id", poolID.ToString());

                newPool.Create(target, systemConfig, true);

                // A negative ID means the pool limit is reached, and no pool node is added.
                if (poolID < 0)
                {
                    TopMostMessageBox.Show(tr("Maximum number of pools has been reached."), tr("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                }

                PoolEditor dlg = new PoolEditor();
                dlg.PoolName = string.Format(tr("Pool {0}"), newPool.ID);
                dlg.ShowDialog();

                if (dlg.DialogResult != DialogResult.OK)
                {
                    dlg.Dispose();
                    break;
                }

                newPool.Name = dlg.PoolName;
                // An empty name becomes 'Pool ' plus the ID, e.g. 'Pool 3'.
                if (newPool.Name.Length == 0)
                {
                    newPool.Name = "Pool " + newPool.ID;
                }

                dlg.Dispose();

                // These IDs follow the configID_poolID_kind scheme of ReloadTreePools, so a later
                // reload finds and reuses the pool, storage and devices nodes made here.
                string nodeID = systemConfig.ID + "_" + newPool.ID + "_" + SCTreeNodeType.Pool.ToString();

                SCTreeNode nodePool = CreateNodePool(systemConfig, (SCTreeNode)SelectedNode, newPool, nodeID, newPool.Name, poolID);

                string nodeStorageID = systemConfig.ID + "_" + newPool.ID + "_" + SCTreeNodeType.VirtualStorageSystemsRootNode.ToString();
                SCTreeNode nodeparent = CreateNodeStorage(systemConfig, nodePool, nodeStorageID);

                string nodeDevicesID = systemConfig.ID + "_" + newPool.ID + "_" + SCTreeNodeType.VirtualDevicesRootNode.ToString();
                CreateNodeDevices(systemConfig, nodePool, nodeDevicesID);

                SendChangedForDb(nodePool);
                break;
        }
    }

    public void AddiSCSISystem()
    {
        // The config comes from the URL ID of the only selected device. With no selected devices
        // it comes from a selected storage-root folder's ID, taking the text before the first '_',
        // e.g. 'A_2_VirtualStorageSystemsRootNode' gives 'A'. The change is reported, and then the
        // add-storage flow runs for the resource view's current config and the selected pool.
        string databaseID = "";

        lock (m_targets.Devices)
        {
            if (m_targets.Devices.Count() == 1)
            {
                databaseID = m_targets.Devices.First().URL.ID;
            }
            else if (m_targets.Devices.Count() == 0)
            {
                DBTreeListViewNode nodeParent = GetSelectedNode(null, (uint)SCTreeNodeType.Group);
                if (nodeParent != null)
                {
                    SCTreeNode s = (SCTreeNode)nodeParent;
                    if (s != null && s.IsType((uint)SCTreeNodeType.VirtualStorageSystemsRootNode | 4096u))
                    {
                        int p = s.ID.IndexOf('_');
                        if (p > 0)
                        {
                            databaseID = s.ID.Substring(0, p);
                        }
                        else
                        {
                            databaseID = s.ID;
                        }
                    }
                }
            }
        }

        SendChangedForDb(databaseID);

        StorageResourceAddIscsi.contextMenuAddIscsi(m_resourceView.CurrentISystemConfig, StorageResourceView.VRM_INITIATOR_NAME(m_resourceView.CurrentISystemConfig), GetPoolIdOfSelectedNode());
    }

    public void LunAssignment()
    {
        // Only a selected iSCSI node opens the target assignment.
        if (SelectedNode is IscsiNode)
        {
            LunAdder.AddTarget(m_resourceView, SelectedNode as IscsiNode);
        }
    }

    //	=============================================

    public void RenameFolder()
    {
        // Starts in-place editing of the selected node; SCTreeView_AfterCellEdit checks the new
        // text. The change is reported when editing starts, before the new name is committed.
        Node node = SelectedNode;
        if (node == null)
        {
            return;
        }

        node.BeginEdit();

        SendChangedForDb(node as SCTreeNode);
    }

    //	=============================================

    public void ToggleVideoLines(bool configured)
    {
        // Sets Configured to '1' or '0' on the SCCamera of each selected video-input node and
        // syncs it. A camera element with no XML, or no XML parent, is looked up again through the
        // config's device entry, cached per URL ID so each device is looked up once. File-based
        // configs also get a status property-changed event, and one selection-changed event at the
        // end refreshes the figures.
        NodeCollection nodes = SelectedNodes;
        ISystemConfig sysConfig = GetSelectedSystemConfig();

        Dictionary<string, SCDevice> scDevices = new Dictionary<string, SCDevice>();

        foreach (Node n in nodes)
        {
            var node = n as SCTreeNode;
            if (node != null)
            {
                var camera = node.DBSourceObject as Camera;
                if (camera != null)
                {
                    var scCamera = node.ScElement as SCCamera;
                    if (scCamera != null)
                    {
                        if (scCamera.DbXML == null || scCamera.DbXML.ParentNode == null)            // if SCCamera is not proper initialized, search it again
                        {
                            SCDevice scDevice = null;
                            if (!scDevices.TryGetValue(camera.Device.URL.ID, out scDevice))
                            {
                                scDevice = sysConfig.GetDeviceByUrlID(camera.Device.URL.ID);
                                if (scDevice != null)
                                {
                                    scDevices.Add(camera.Device.URL.ID, scDevice);
                                }
                            }

                            if (scDevice != null)
                            {
                                scCamera = scDevice.GetCamera(camera.ID);
                            }
                        }

                        if (scCamera != null)
                        {
                            scCamera.Configured = configured ? "1" : "0";
                            scCamera.Sync();
                            if (scCamera.m_systemConfig.Type == SCDBType.File)
                            {
                                camera.SendPropertyChangedEvent(new DBProperty[] { DBProperty.Status });
                            }
                        }
                    }
                }
            }
        }

        SendSelectionChangedEvent();    // trigger update for video input figures
    }

    /// <summary>
    /// Stores the selected config's ID as m_currentDatabaseID, empty while unplugged, and the
    /// computed targets as m_targets; IsDbWritable and SelectTargets rely on both. The database ID
    /// found by the inner call is not used.
    /// </summary>
    protected override IoTarget GetTargets(out string databaseID)
    {
        // Get selected system config
        databaseID = string.Empty;
        if (!m_unplugged)
        {
            ISystemConfig sysConfig = GetSelectedSystemConfig();
            if (sysConfig != null)
            {
                databaseID = sysConfig.ID;
            }
        }

        // Get selected nodes
        IoTarget targets = new IoTarget();
        lock (m_enumeratorLock)
        {
            var id = string.Empty;
            targets = GetTargets(SCUtil.Sort(SelectedNodes), out id);
        }

        m_currentDatabaseID = databaseID;
        m_targets = targets;

        return targets;
    }

    /// <summary>
    /// Prefers the URL stored in the node's SCDevice. A subdevice without one asks its parent Rcpp
    /// device for the subdevice URL. Null when neither is available.
    /// </summary>
    private Britetec.VidosLite.ConfigManager.RcppTools.IUrl GetDeviceUrl(SCTreeNode scNode, IDevice device)
    {
        var parentDevice = GetParentDevice(scNode);

        SCDevice scDevice = scNode.ScElement as SCDevice;
        Britetec.VidosLite.ConfigManager.RcppTools.IUrl deviceUrl = scDevice?.URL;

        if (deviceUrl == null && parentDevice is RcppDevice)
        {
            deviceUrl = (parentDevice as RcppDevice).GetSubDeviceURL(device);
        }
        return deviceUrl;
    }

    /// <summary>
    /// Turns visible selected nodes into an IoTarget of devices, cameras, pools and their parents.
    /// The selection mode is set by the last node that sets one: video inputs and targets give
    /// VideoInputs, pools and unknown nodes give Unknown, and device and iSCSI nodes leave it as it
    /// is. Example: a device then a camera gives VideoInputs, and a camera then a pool gives
    /// Unknown.
    /// </summary>
    protected override IoTarget GetTargets(IList nodes, out string databaseID)
    {
        IoTarget targets = new IoTarget();

        // The database ID comes from the first node's config, or from the root when nothing is
        // selected.
        if (nodes.Count == 0)
        {
            databaseID = SystemConfigCollection.RootSystemConfig?.ID;
        }
        else
        {
            databaseID = GetSystemConfig(nodes[0] as Node)?.ID;
        }

        TargetMode selectionMode = TargetMode.Devices;

        HashSet<IDevice> devs = new HashSet<IDevice>();
        HashSet<ISubDevice> subDevs = new HashSet<ISubDevice>();
        HashSet<IDevice> parentDevs = new HashSet<IDevice>();
        HashSet<ISubDevice> subDevsParents = new HashSet<ISubDevice>();
        HashSet<SCTreeNode> pools = new HashSet<SCTreeNode>();

        List<SCTreeNode> treeNodes = new List<SCTreeNode>();

        foreach (Node baseNode in nodes)
        {
            SCTreeNode node = baseNode as SCTreeNode;

            if (node == null || node.Visible == false)
                continue;

            treeNodes.Add(node);

            if (node.IsType(SCTreeNodeType.Device))
            {
                // Device / dealer node, which means they have a device (IDevice object)
                IDevice device = (IDevice)node.Tag;
                if (device != null)
                {
                    // A node flagged by SetAsOnvifDevices is reported as an ONVIF device created
                    // from the device's Rcpp class.
                    if (node.AsOnvif && device.RcppDeviceClass != null)
                    {
                        device = device.RcppDeviceClass.CreateOnvifDevice();
                    }

                    var scDeviceUrl = GetDeviceUrl(node, device);

                    if (scDeviceUrl != null && device.URL != null && !IsCBS)
                    {
                        // The password and user name are copied from the config URL only when no
                        // session authentication is set for the device in this database. A
                        // user-name change reconnects and pings the device through SetUserName.
                        if (!DeviceTools.IsSessionAuthenticationSet(device, databaseID))
                        {
                            if (!SecureStringTools.IsEqual(device.URL.SecurePassword, scDeviceUrl.SecurePassword))
                            {
                                device.URL.SecurePassword = scDeviceUrl.SecurePassword;
                            }
                            if (device.URL.Username != scDeviceUrl.Username)
                            {
                                SetUserName(device, scDeviceUrl.Username);
                            }
                        }
                        //PLATFORM-2598-fixed overwrite the subdevice protocol type from config server and initalized predefined by CreateRcppSubdevice
                        if (scDeviceUrl.Protocol != device.URL.Protocol)
                        {
                            device.URL.Protocol = scDeviceUrl.Protocol;
                        }
                        if (scDeviceUrl.Host != device.URL.Host)
                        {
                            device.URL.IpAddress = scDeviceUrl.Host;
                        }
                    }

                    // The hash set keeps a device that was selected through several nodes only
                    // once, and its parents are added on its first occurrence.
                    if (!devs.Contains(device))
                    {
                        devs.Add(device);
                        AddParents(node, device, parentDevs, subDevsParents);
                    }
                }
            }
            else if (node.IsType(SCTreeNodeType.VideoInput))
            {
                // Video input (camera or transcoder) node has a Camera object instead of an IDevice
                ISubDevice subDevice = node.DBSourceObject as Camera;
                if (subDevice != null)
                {
                    subDevs.Add(subDevice);

                    selectionMode = TargetMode.VideoInputs;
                }
            }
            else if (node.IsType(SCTreeNodeType.Pool))
            {
                pools.Add(node);
                selectionMode = TargetMode.Unknown;
            }
            else if (node.IsType(SCTreeNodeType.iSCSI))
            {
                IDevice device = (node as IscsiNode).IDevice;
                if (device != null)
                {
                    devs.Add(device);
                    IDevice parentDevice = GetParentDevice(node);
                    if (parentDevice != null)
                    {
                        parentDevs.Add(parentDevice);
                    }
                }
                // An iSCSI device takes the password of its SCiSCSI element when the two differ.
                var asScDevice = node?.DBSourceObject as IscsiDevice;
                if (asScDevice != null)
                {
                    var iscsiPw = node?.ScElement is Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCiSCSI ?
                    (node.ScElement as Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCiSCSI).SecurePassword : null;
                    if( iscsiPw != null && !SecureStringTools.IsEqual(asScDevice.URL.SecurePassword, iscsiPw) )
                    {
                        asScDevice.URL.SecurePassword = iscsiPw;
                    }
                }
            }
            else if (node is TargetNode)
            {
                selectionMode = TargetMode.VideoInputs;

                ISubDevice subDevice = node.DBSourceObject as ISubDevice;
                if (subDevice != null)
                {
                    if (!subDevs.Contains(subDevice))
                    {
                        subDevs.Add(subDevice);
                    }
                }
            }
            else if (GridView)
            {
                selectionMode = TargetMode.Devices;
            }
            else
            {
                selectionMode = TargetMode.Unknown;
            }
        }

        targets.Devices = targets.Devices.Concat<IDevice>(devs);

        foreach (SCTreeNode node in pools)
        {
            targets.Pools.Add(new Britetec.VidosLite.ConfigManager.Utility.Pool(node.PoolID, node.Name, node.ID));
        }

        targets.Cameras = targets.Cameras.Concat(subDevs);

        // Add all parents (devices only)
        AddParents(targets, parentDevs, subDevsParents);

        targets.SelectionMode = selectionMode;
        targets.TreeNodes = treeNodes;

        ISystemConfig sysConfig = SystemConfigCollection.Get(databaseID);
        // For CBS configs the remote ID of the selected devices is added to the targets.
        if (sysConfig != null && sysConfig.Type == SCDBType.CBS)
        {
            targets.RemoteID = sysConfig.GetRemoteID(targets.Devices);
        }

        targets.Update();

        return targets;
    }

    /// <summary>
    /// Applies the new user name by reconnecting the device and pinging it with the default
    /// protocol.
    /// </summary>
    private static void SetUserName(IDevice dev, string userString)
    {
        dev.URL.Username = userString;
        dev.Reconnect();
        dev.Ping(PingProtocolEn.Default);
    }

    /// <summary>
    /// Flags each selected node; GetTargets then reports those devices as ONVIF devices, and the
    /// selection-changed event makes listeners fetch the new targets.
    /// </summary>
    public override void SetAsOnvifDevices(bool asOnvif)
    {
        foreach (Node n in SelectedNodes)
        {
            SCTreeNode node = n as SCTreeNode;
            if (node != null)
            {
                node.AsOnvif = asOnvif;
            }
        }

        SendSelectionChangedEvent();
    }

    //	=============================================

    private void SCTreeView_Resize( object sender, EventArgs e )
    {
        AlignColumnHeadWidth();
    }

    /// <summary>
    /// Checks a rename in the editor view. Unchanged text is accepted, empty text is cancelled, and
    /// a name whose new full path is already used by a sibling is cancelled. The new path swaps the
    /// last occurrence of the old text in the node's full path for the new text.
    /// </summary>
    private void SCTreeView_AfterCellEdit( object sender, DevComponents.AdvTree.CellEditEventArgs e )
    {
        if( m_viewStyle != ViewStyleEn.DevicesEditor )
        {
            return;
        }

        SCTreeNode node = e.Cell.Parent as SCTreeNode;
        if( node == null )
        {
            return;
        }

        if( e.NewText == node.Text )
        {
            return;
        }

        if( string.IsNullOrEmpty( e.NewText ) )
        {
            e.Cancel = true;
            return;
        }

        int n = node.FullPath.LastIndexOf( e.Cell.Text );
        string myFullpath = ( n == -1 ) ? node.FullPath : node.FullPath.Remove( n, e.Cell.Text.Length ).Insert( n, e.NewText );

        lock( m_enumeratorLock )
        {
            var nodes = node.Parent != null ? node.Parent.Nodes : Nodes;
            foreach( SCTreeNode n2 in nodes.Cast<SCTreeNode>() )
            {
                if( n2.FullPath == myFullpath )
                {
                    e.Cancel = true;
                    return;
                }
            }
        }
    }

    //	=============================================

    private void SelectOnRightClick( object sender, MouseEventArgs e )
    {
        if( e.Button != MouseButtons.Right )
        {
            return;
        }

        Node node = GetNodeAt(e.Y);

        if (node != null && node.IsSelected == false)
        {
            SelectedNode= node;
        }
    }
    //	=============================================

    private void LastVisibileNode(Node node, ref List<Node> visibleNodes)
    {
        lock (m_enumeratorLock)
        {
            foreach (Node n in node.Nodes)
            {
                if (n.IsVisible)
                {
                    visibleNodes.Add(n);
                }
            }
        }

        if (visibleNodes.Count > 0)
        {
            var last = visibleNodes.Last();
            List<Node> newlist = new List<Node>();
            LastVisibileNode(last, ref newlist);
            visibleNodes.AddRange(newlist);
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// After the user expands a node, scrolls so that as much of its subtree as fits is shown. It
    /// aims at the lowest visible descendant; when the distance from the node's top to it exceeds
    /// the control height minus a 30-pixel margin, it aims at the lowest descendant that still
    /// fits. Skipped during reloads and for nodes without children.
    /// </summary>
    private void OnAfterExpand(object sender, DevComponents.AdvTree.AdvTreeNodeEventArgs e)
    {
        if (ReloadFlag || e.Node.HasChildNodes == false)
        {
            return;
        }

        lock (m_enumeratorLock)
        {
            List<Node> visibleNodes = new List<Node>();
            LastVisibileNode(e.Node, ref visibleNodes);

            // the parentNode didn't show all its childern. So its child where collapsed. Show the last child node instead
            if (visibleNodes.Count > 0)
            {
                Node lastNode = visibleNodes.Last();

                if ((lastNode.Bounds.Bottom - e.Node.Bounds.Top) > (Bounds.Height - 30))   // The parent gets Visible, but not all the childern. So choose the child before the actual Node bottom.
                {
                    visibleNodes.Reverse();
                    foreach (var tntt in visibleNodes)
                    {
                        if ((tntt.Bounds.Bottom - e.Node.Bounds.Top) <= (Bounds.Height - 30))
                        {
                            lastNode = tntt;
                            break;
                        }
                    }
                }

                lastNode.EnsureVisible();
            }
        }
    }

    /// <summary>
    /// A node made from a name, ID and type name with no type bits set.
    /// GetPathAfterSelectedSystemConfigServer never builds a path through it.
    /// </summary>
    public class CustomDeviceNode : SCTreeNode
    {
        private static int id;
        public string DatabaseID;
        public string TypeName { get; }

        public CustomDeviceNode(string name, string id, string typeName, SCElementBase scElement = null)
            : base(scElement, name, id, 0u)
        {
            TypeName = typeName;
        }

        public static string tr(string text)
        {
            return Translator.Translate(nameof(CustomDeviceNode), text);
        }
    }

    /// <summary>
    /// Answers filter-expression constants for a target node. Names starting with 'Target' are read
    /// by reflection on the node; booleans become '1' or '0', and null values or other names give
    /// '0'. Functions always give '0'.
    /// </summary>
    public class TargetExpressionSolver : IFastExpressionProvider, IReflectionAware
    {
        private TargetNode m_target;

        public TargetExpressionSolver(TargetNode target)
        {
            m_target = target;
        }

        public string EvaluateConstant(string name)
        {
            if (!name.StartsWith("Target"))
            {
                return "0";
            }

            object value = ReflectionUtils.GetPropertyValue(m_target, ReflectionUtils.GetPath(name, 7), 0);
            if (value == null)
            {
                return "0";
            }

            if (value is bool)
            {
                return Convert.ToBoolean(value) ? "1" : "0";
            }

            return value.ToString();
        }

        public string EvaluateFunction(string name, string body)
        {
            return "0";
        }
    }

    /// <summary>
    /// Same as TargetExpressionSolver but for iSCSI nodes and without the name-prefix check, so any
    /// name is read by reflection on the node.
    /// </summary>
    public class IscsiExpressionSolver : IFastExpressionProvider, IReflectionAware
    {
        private IscsiNode m_node;

        public IscsiExpressionSolver(IscsiNode node)
        {
            m_node = node;
        }

        public string EvaluateConstant(string name)
        {
            object value = ReflectionUtils.GetPropertyValue(m_node, ReflectionUtils.GetPath(name, 6), 0);
            if (value == null)
            {
                return "0";
            }

            if (value is bool)
            {
                return Convert.ToBoolean(value) ? "1" : "0";
            }

            return value.ToString();
        }

        public string EvaluateFunction(string name, string body)
        {
            return "0";
        }
    }
};
