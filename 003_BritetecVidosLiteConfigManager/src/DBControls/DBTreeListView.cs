/*
 * Turns the AdvTree control into a multi-column device tree. It keeps lookup tables from node ID,
 * node name and source object to nodes, and updates them as nodes are added and removed. It paints
 * its own row backgrounds, selection bands, grid borders and grouped multi-level column headers.
 * It turns the selected nodes into an IoTarget of devices, cameras and their parent devices, which
 * it raises through selectionChanged. The methods that build and remove nodes share
 * m_enumeratorLock with the recursive query helpers, and ManagedBeginUpdate and ManagedEndUpdate
 * nest paint suspension by counting. Filter hides nodes that do not match plain text, an IP range
 * or a fast expression, using the nested ExpressionChecker and ExpressionSolver for expressions.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevComponents.AdvTree;
using DevComponents.DotNetBar;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Logging;
using System.Reflection;
using Britetec.VidosLite.ConfigManager.Components.Testing;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Settings;
using System.Linq;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.DBControls
{
    /// <summary>
    /// Derived views give these members real behaviour by overriding IsDbWritable,
    /// RemoveSelectedDevices, SelectTargets, SetAsOnvifDevices, FilterAS,
    /// SCDeviceContainStringInAuxData, NodeGroupID and the GetTargets overloads; here they do
    /// nothing, return false or use the plain group ID.
    /// </summary>
    public class DBTreeListView : AdvTree
    {
        /// <summary>
        /// Signature of the optional veto stored in addDevicePermitted; AddDevicePermitted treats a
        /// missing veto as permission for every device.
        /// </summary>
        public delegate bool AddDevicePermittedEvent(IDevice device);

        /// <summary>
        /// Raised by SendSelectionChangedEvent with the targets built from the current selection
        /// and the database ID that GetTargets reports; the base GetTargets always reports an empty
        /// string.
        /// </summary>
        public delegate void SelectionChangedEvent(IoTarget targets, string databaseID);

        /// <summary>
        /// Raised by the AfterExpand and AfterCollapse handlers only when the tree action came from
        /// the mouse, so programmatic expansion (for example CollapseNodes) does not fire it.
        /// </summary>
        public delegate void AfterCollapseExpandByUserEvent();

        /// <summary>
        /// Raised by SendtreeReloaded right after it ends the start-up test timing.
        /// </summary>
        public delegate void TreeReloaded();

        /// <summary>
        /// Search direction for the GetNode overload that walks from a node toward its ancestors
        /// (Up) or through its descendants depth first (Down) until it meets a node of the wanted
        /// type.
        /// </summary>
        public enum DirectionEn
        {
            Up = 0,
            Down = 1,
        }

        /// <summary>
        /// Bit flags whose combinations are the keys the constructor registers in m_elementStyles.
        /// For example, Online|Odd maps to the plain transparent odd-row style and Error|Selected
        /// to the selected style with error text. Combinations that were never registered have no
        /// entry.
        /// </summary>
        [Flags]
        public enum ElementStyleEn
        {
            /// <summary>
            /// Zero, so a lookup with no flag set finds the even-row offline style registered under
            /// Off.
            /// </summary>
            Off = 0,
            Bold = 1,
            Error = 2,
            Online = 4,
            Odd = 8,
            Hover = 16,
            Selected = 32,
            Edit = 64,
        }

        /// <summary>
        /// Optional per-device veto consulted by AddDevicePermitted; left null, every device is
        /// allowed.
        /// </summary>
        public AddDevicePermittedEvent addDevicePermitted = null;

        /// <summary>
        /// Supplied by the owner to report the control currently hosted over a cell.
        /// NodeRendererEventHandler calls it on every node paint to widen and move that control so
        /// it tracks the cell while scrolling.
        /// </summary>
        public Func<EditControlInfo> ActiveEditControl;

        /// <summary>
        /// Pairs a hosted editing control with the cell it overlays. The paint handler sets the
        /// control's width to the larger of the cell width and MinWidth, then moves it over the
        /// cell.
        /// </summary>
        public class EditControlInfo
        {
            public Cell Cell;

            public Control Control;

            public int MinWidth;

            public EditControlInfo(Cell cell, Control control)
            {
                Control = control;
                Cell = cell;
                // Zero means the control simply takes the cell's width unless the owner raises the
                // minimum.
                MinWidth = 0;
            }
        }

        /// <summary>
        /// While set, both MarkOddEven overloads return at once without touching any node.
        /// </summary>
        protected bool m_shutdown = false;

        /// <summary>
        /// Backing field of ReloadFlag. ClearTree sets it while tearing nodes down, so MarkOddEven
        /// skips the work that node removal events would otherwise trigger.
        /// </summary>
        private bool m_realod = false;

        // the tree should behave as master/detail component
        private bool m_isGridView = false;

        /// <summary>
        /// Estimated row count, recomputed from the control height each time ReloadFlag is cleared
        /// (height / 12, rounded up).
        /// </summary>
        private double m_nodesToSet = 0;

        /// <summary>
        /// Right edge of the visible clip area, captured at the start of each node background
        /// paint. Renderheader uses it to stop first-level group text at the visible canvas edge.
        /// </summary>
        private float m_maxVisibleX = 0;

        protected IResourceView m_resourceView;

        protected SCTreeView.ViewStyleEn m_viewStyle;

        protected TreeContextMenu m_menu;

        /// <summary>
        /// When true, SendSelectionChangedEvent returns without building targets. SelectNodes and
        /// SelectAll set it around bulk changes, so listeners get one notification instead of one
        /// per node.
        /// </summary>
        protected bool m_selectionChangedSuspended;

        /// <summary>
        /// Filter control last passed to Filter. Header painting repaints it, and EnableMouseWheel
        /// checks its focus before taking focus itself.
        /// </summary>
        protected FilterControl m_filter;

        /// <summary>
        /// When set, OnSelectionChanged only forwards to the base event and skips group conflict
        /// resolution and selectionChanged. Filter, SelectAll and ResolveGroupConflicts set it
        /// while they change selection in bulk.
        /// </summary>
        private bool m_lockSelectedIndexChangedEvent;

        /// <summary>
        /// Nesting depth of ManagedBeginUpdate calls. Layout and painting resume only when it
        /// returns to zero, and MarkOddEven does nothing while it is non-zero.
        /// </summary>
        private int m_beginEndUpdateCount;

        /// <summary>
        /// Row styles built in the constructor. Odd rows are transparent and even rows take EvenRow
        /// as background. The offline and error variants only change the text colour, so all rows
        /// share the same padding and borders.
        /// </summary>
        private ElementStyle styleOdd;
        private ElementStyle styleEven;
        private ElementStyle styleOddOffline;
        private ElementStyle styleEvenOffline;
        private ElementStyle styleOddError;
        private ElementStyle styleEvenError;
        private ElementStyle styleHover;
        private ElementStyle styleHoverOffline;
        private ElementStyle styleSelected;
        private ElementStyle styleSelectedError;
        private ElementStyle styleEdit;
        private ElementStyle m_editBakcupSelected;
        private ElementStyle m_editBakcupNormal;

        /// <summary>
        /// Node currently carrying the drag-over hover style. SetDragOverHoverStyle keeps it so the
        /// style can be removed again when the pointer reaches another node or the drop ends.
        /// </summary>
        private DBTreeListViewNode m_lastNodeHover;

        internal DevComponents.AdvTree.ColumnHeader ActiveHeader;

        /// <summary>
        /// Node types at which SelectAll's climb toward the root stops. These storage and
        /// virtual-device containers mark the edge of a select-all.
        /// </summary>
        private const SCTreeNodeType breakSelection = SCTreeNodeType.iSCSI | SCTreeNodeType.VirtualStorageSystemsRootNode
            | SCTreeNodeType.SSManaged | SCTreeNodeType.SSUnmanaged | SCTreeNodeType.VirtualDevicesRootNode
            | SCTreeNodeType.StorageManager | SCTreeNodeType.Pool;

        /// <summary>
        /// Pixel gap used around header group bands and twice, top and bottom, in HeaderRowHeight.
        /// </summary>
        private const int separatorWidth = 2;

        /// <summary>
        /// Upward offset RenderBorders uses for the very first root row instead of half the node
        /// spacing, so its border line reaches up into the header area.
        /// </summary>
        public const int MultiLineHeaderPadding = 7;

        public event SelectionChangedEvent selectionChanged;

        public event AfterCollapseExpandByUserEvent afterCollapseExpandByUser;

        public event TreeReloaded treeReloaded;

        public event Action<int> treeFiltered;

        /// <summary>
        /// Function names allowed in filter expressions. ExpressionChecker counts an expression as
        /// valid only for these names, and ExpressionSolver evaluates only these, compared
        /// case-sensitively.
        /// </summary>
        static string[] SupportedFunctions = new string[] { "contains", "startsWith", "endsWith" };

        private static Color HeaderBorderColor2 = IxdalinColors.IxdalinGray100;
        /// <summary>
        /// Translates a UI string within this class's own translation context.
        /// </summary>
        public static string tr(string text) { return Translator.Translate("DBTreeListView", text); }

        /// <summary>
        /// Status texts appended to a device tooltip body by ShowNodeTooltip, which indexes the
        /// table directly by device status. The Online status is presented to the user as not
        /// authenticated.
        /// </summary>
        internal static Dictionary<DeviceStatus, string> s_deviceStatus = new Dictionary<DeviceStatus, string>()
        {
            { DeviceStatus.Authenticated, tr("Authenticated") },
            { DeviceStatus.Unreachable, tr("Unreachable") },
            { DeviceStatus.Online, tr("Not authenticated") },
            { DeviceStatus.AuthenticationFailure, tr("Authentication failed") },
            { DeviceStatus.Authorization, tr("Authorization required") }
        };

        /// <summary>
        /// True only when the current configuration object's runtime type is exactly
        /// SystemConfigCBS. A subclass of it would not count, because the check compares types
        /// rather than testing assignability.
        /// </summary>
        public bool IsCBS
        {
            get
            {
                return CurrentISystemConfig != null && CurrentISystemConfig.GetType() == typeof(SystemConfigCBS);
            }
        }

        /// <summary>
        /// The base tree is read-only; editable views override this.
        /// </summary>
        public virtual bool IsDbWritable => false;

        public SCTreeView.ViewStyleEn ViewStyle
        {
            get { return m_viewStyle; }
        }

        /// <summary>
        /// Looked up again on every access from the shared configuration collection by
        /// m_currentDatabaseID, so it follows a change of database without any cached copy.
        /// </summary>
        public ISystemConfig CurrentISystemConfig
        {
            get { return SystemConfigCollection.Get(m_currentDatabaseID); }
        }

        public IoTarget Targets
        {
            get { return m_targets; }
        }

        public IResourceView ResourceView
        {
            get { return m_resourceView; }
        }

        /// <summary>
        /// Number of leading fixed columns. An unset value (-1) or one above the column count reads
        /// as the column count, so with 5 columns and a stored 7 the getter returns 5. That value
        /// means every column is fixed, and the grid border and selection code then treat the tree
        /// as having no scrolling columns.
        /// </summary>
        public int FixColumnsCount
        {
            get
            {
                if (m_fixColumnsCount == -1 || m_fixColumnsCount > Columns.Count)
                {
                    return Columns.Count;
                }
                return m_fixColumnsCount;
            }
            set { m_fixColumnsCount = value; }
        }

        /// <summary>
        /// Master/detail grid mode. When on, it draws column borders, cancels selection from clicks
        /// in scrolling cells, and skips group conflict resolution and wheel-focus stealing.
        /// </summary>
        public bool GridView
        {
            get { return m_isGridView; }
            set { m_isGridView = value; }
        }

        public bool LockSelectedIndexChangedEvent
        {
            get { return m_lockSelectedIndexChangedEvent; }
            set { m_lockSelectedIndexChangedEvent = value; }
        }

        /// <summary>
        /// Style table filled once by the constructor; callers may read or replace entries by flag
        /// combination.
        /// </summary>
        public Dictionary<ElementStyleEn, ElementStyle> ElementStyles
        {
            get { return m_elementStyles; }
        }

        /// <summary>
        /// Sort direction of the column whose header was last released (m_sortColumnIndex). With no
        /// valid index it reads None and silently ignores writes.
        /// </summary>
        public eSortDirection ColumnHeaderSortDirection
        {
            get
            {
                if (m_sortColumnIndex < 0 || m_sortColumnIndex >= Columns.Count)
                {
                    return eSortDirection.None;
                }
                return Columns[m_sortColumnIndex].SortDirection;
            }
            set
            {
                if (m_sortColumnIndex < 0 || m_sortColumnIndex >= Columns.Count)
                {
                    return;
                }
                Columns[m_sortColumnIndex].SortDirection = value;
            }
        }

        public bool ToolTipEnabled
        {
            get { return m_toolTipEnabled; }
            set { m_toolTipEnabled = value; }
        }

        public SuperTooltip SuperTooltip
        {
            get { return m_superTooltip; }
        }

        /// <summary>
        /// Lock shared by node insertion and removal, the recursive query helpers, collapse-state
        /// handling and filtering. ExecuteLocked lets outside callers run code under it.
        /// </summary>
        protected object m_enumeratorLock = new object();

        /// <summary>
        /// When false, EnableMouseWheel never moves focus to this tree.
        /// </summary>
        internal bool m_isDeviceTree = true;

        /// <summary>
        /// Brushes created on first header paint, indexed first by header level and then by band
        /// parity, so neighbouring group bands alternate colour.
        /// </summary>
        private static SolidBrush[][] HeaderBgColors = null;

        /// <summary>
        /// Cached reflection handle to a non-public cell-layout method of the tree library, looked
        /// up once by GetCellTextRectangle.
        /// </summary>
        private static MethodInfo miGetCellTextRectangle = null;

        /// <summary>
        /// Empty until a derived view sets it. CurrentISystemConfig and
        /// GetLevelReferencedToCurrentDatabase use it as the key for the current database.
        /// </summary>
        protected string m_currentDatabaseID = "";

        /// <summary>
        /// Current target set read by GetSelectedDevice, GetSelectedDevices and the context menu
        /// opening handler.
        /// </summary>
        protected IoTarget m_targets = new IoTarget();

        /// <summary>
        /// Style table keyed by ElementStyleEn flag combinations and exposed through ElementStyles.
        /// </summary>
        private Dictionary<DBTreeListView.ElementStyleEn, ElementStyle> m_elementStyles = new Dictionary<DBTreeListView.ElementStyleEn, ElementStyle>();

        /// <summary>
        /// Maps a node's source object to its node. OnAfterNodeInsert adds entries;
        /// OnAfterNodeRemove, RemoveNode, Replace and ClearTree remove them. Its size also gates
        /// MarkOddEven at 1000 entries.
        /// </summary>
        private Dictionary<IDeviceBase, DBTreeListViewNode> m_nodeByDBSourceObject =
            new Dictionary<IDeviceBase, DBTreeListViewNode>();

        /// <summary>
        /// Node lists keyed by node ID; a list because more than one node can be indexed under the
        /// same ID. AddNode, InsertNode, UpdateNodeCacheById and RemoveNode keep it current, and
        /// ClearTree empties it.
        /// </summary>
        protected ConcurrentDictionary<String, List<DBTreeListViewNode>> m_nodesByID = new ConcurrentDictionary<String, List<DBTreeListViewNode>>();

        /// <summary>
        /// Node lists keyed by node name, kept current the same way as the ID index.
        /// </summary>
        protected ConcurrentDictionary<String, List<DBTreeListViewNode>> m_nodesByName = new ConcurrentDictionary<String, List<DBTreeListViewNode>>();

        /// <summary>
        /// Index of the column whose header was last released; -1 until the first header click or
        /// an assignment through SortColumnIndex.
        /// </summary>
        private int m_sortColumnIndex = -1;

        /// <summary>
        /// Raw value behind FixColumnsCount; -1 means no explicit count.
        /// </summary>
        private int m_fixColumnsCount = -1;

        /// <summary>
        /// Colours used to build the row and header styles in the constructor. EvenRow is also read
        /// at paint time for unselected parts of selected rows.
        /// </summary>
        internal Color BorderColor = IxdalinColors.IxdalinGray50;

        internal Color EvenRow = LayoutManagement.ColorScheme.TreeEvenRowsColor;

        internal Color OfflineText = IxdalinColors.IxdalinGray75;

        internal Color NormalText = IxdalinColors.IxdalinBlack;

        internal Color ErrorText = IxdalinColors.IxdalinRed;

        internal Color HoverColor = IxdalinColors.IxdalinGray5;

        internal Color SelectionText = IxdalinColors.IxdalinBlack;

        internal Color BGColor = IxdalinColors.IxdalinWhite;
        internal Color HeaderBG = IxdalinColors.IxdalinGray25;
        internal Color HeaderBG2 = IxdalinColors.IxdalinGray25;
        internal Color HeaderBorderColor = Color.FromArgb(128, IxdalinColors.IxdalinGray5);
        /// <summary>
        /// Cell index last selected within its row, updated on CellSelected and BeforeNodeSelect.
        /// In grid view it cancels row selection that starts from a scrolling column.
        /// </summary>
        private int lastSelectedCell = -1;
        /// <summary>
        /// Static drawing objects for column borders, header separators and the selection band; all
        /// tree instances share them.
        /// </summary>
        static Pen BorderPen = new Pen(IxdalinColors.IxdalinGray50);
        static Pen BorderPen2 = new Pen(DBTreeListView.HeaderBorderColor2);
        static Pen BorderPen2Bold = new Pen(DBTreeListView.HeaderBorderColor2, 3);
        static SolidBrush BlueBrush = new SolidBrush(IxdalinColors2.IxdalinLightGrayW75);
        /// <summary>
        /// Characters that mark filter text as an expression rather than plain text. Filter runs
        /// the expression parser only when the text contains at least one of them.
        /// </summary>
        static readonly char[] fastExp = { '=', '!', ')', '(', '|', '&', ','};

        /// <summary>
        /// Shared cell styles built on first use by the Dynamic*CellStyle properties and shared
        /// across all instances.
        /// </summary>
        private static ElementStyle cellStyle = null;
        private static ElementStyle disabledStyle = null;
        private static ElementStyle changedStyle = null;
        private static ElementStyle errorCellStyle = null;
        private static ElementStyle warningCellStyle = null;
        private static ElementStyle successCellStyle = null;

        /// <summary>
        /// Before editing starts, switches the cell's normal and selected styles to the edit style
        /// (regular weight), then scrolls the cell into view and repaints its row so the change
        /// shows at once.
        /// </summary>
        protected override void OnBeforeCellEdit(CellEditEventArgs e)
        {
            e.Cell.StyleSelected = styleEdit;
            e.Cell.StyleNormal = styleEdit;
            e.Cell.EnsureVisible();
            e.Cell.Parent.Invalidate();
            base.OnBeforeCellEdit(e);
        }

        /// <summary>
        /// After editing, puts back the styles held in m_editBakcupSelected and m_editBakcupNormal,
        /// lets the base finish, then scrolls to and repaints the row.
        /// </summary>
        protected override void OnAfterCellEditComplete(CellEditEventArgs e)
        {
            e.Cell.StyleSelected = m_editBakcupSelected;
            e.Cell.StyleNormal = m_editBakcupNormal;
            base.OnAfterCellEditComplete(e);
            e.Cell.EnsureVisible();
            e.Cell.Parent.Invalidate();
        }

        /// <summary>
        /// Wired to AfterNodeInsert, so every inserted node paints its background across the full
        /// row width.
        /// </summary>
        private void OnBeforeNodeAdd(object sender, TreeNodeCollectionEventArgs e)
        {
            e.Node.FullRowBackground = true;
        }

        /// <summary>
        /// Runs on both select and deselect. It only asks the node to update its style on the next
        /// paint, leaving the actual restyling to the paint cycle.
        /// </summary>
        private void OnNodeSelectionChange(object sender, AdvTreeNodeEventArgs e)
        {
            Node node = (Node)e.Node;
            if (node == null)
            {
                return;
            }

            node.DbNode()?.UpdateNodeStyleOnNextPaint(true, false, false);
        }

        /// <summary>
        /// Recursive part of MarkOddEven. It walks the nodes depth first, calls ModifyStyleItem
        /// with the Odd flag on each visible one and flips the parity once per visible node,
        /// threading it through the children. Hidden nodes and their subtrees are skipped. The
        /// visible counter is passed along, but only the top-level loop increments it.
        /// </summary>
        protected bool MarkOddEven(ref int visible, NodeCollection nodes, bool odd = true)
        {
            if (m_shutdown || m_realod)
            {
                return odd;
            }
                
            foreach (Node node in nodes)
            {
                if (node.IsVisible)
                {
                    node.DbNode()?.ModifyStyleItem(ElementStyleEn.Odd, true, true);
                    odd = !odd;
                    odd = MarkOddEven(ref visible, (NodeCollection)node.Nodes, odd);
                }
            }
            return odd;
        }

        /// <summary>
        /// Called after expand, collapse, drop, node insert or remove, header click and sorting. It
        /// returns the initial true without work during shutdown or reload. It returns false
        /// without work inside a ManagedBeginUpdate block, or when over 1000 source objects are
        /// mapped, which bounds the cost on large trees. Otherwise it returns the parity after the
        /// last visible node: three visible roots without visible children go true, false, true,
        /// false.
        /// </summary>
        internal bool MarkOddEven() 
        {
            bool odd = true;
            if (m_shutdown || m_realod)
            {
                return odd;
            }

            if (m_beginEndUpdateCount != 0)
            {
                return false;
            }

            if (m_nodeByDBSourceObject.Count > 1000)
            {
                return false;
            }

            int visible = 0;
            foreach (Node node in Nodes)
            {
                if (node.IsVisible)
                {
                    visible += 1;
                    node.DbNode()?.ModifyStyleItem(ElementStyleEn.Odd, true, true);
                    odd = !odd;
                    odd = MarkOddEven(ref visible, (NodeCollection)node.Nodes, odd);
                }
            }
            return odd;
        }

        /// <summary>
        /// Builds the tree through the main constructor, then attaches the resource view and a
        /// context menu for its resource. ContextMenuStrip_Opening consults that menu from then on.
        /// </summary>
        public DBTreeListView(Controls.ResourceView resourceView, bool setDefaultStyle, bool standardSelection = true)
            : this(setDefaultStyle, standardSelection)
        {
            m_resourceView = resourceView;
            m_menu = new TreeContextMenu(this, m_resourceView.Resource);
        }

        /// <summary>
        /// Expand and collapse change which rows are visible, so the odd/even marks are renewed.
        /// </summary>
        private void OnAfterAfterExpandColapse( object sender, AdvTreeNodeEventArgs e)
        {
            MarkOddEven();         
        }

        /// <summary>
        /// A drop can reorder rows, so the odd/even marks are renewed.
        /// </summary>
        private void OnAfterNodeDrop(object sender, TreeDragDropEventArgs e)
        {
            MarkOddEven();
        }

        /// <summary>
        /// Shared by insert and remove events; each single node change re-runs the whole-tree
        /// marking unless an update block or reload is active.
        /// </summary>
        private void ColorChangeOnNodeAddRemove(object sender, TreeNodeCollectionEventArgs e)
        {
            MarkOddEven();
        }

        /// <summary>
        /// Header clicks may sort rows, so the marks are renewed afterwards.
        /// </summary>
        private void OnColumnClicked(object sender, MouseEventArgs arg)
        {
            MarkOddEven();
        }

        /// <summary>
        /// Main constructor. DBTreeListViewPriv runs first because it sets the Font that every
        /// style below copies. setDefaultStyle applies the flat look: metro style, image expand
        /// buttons, full-row selection, no grid lines and recoloured scroll bars. standardSelection
        /// makes selected rows bold with the selection text colour instead of plain regular text.
        /// </summary>
        public DBTreeListView(bool setDefaultStyle, bool standardSelection = true)
        {
            DBTreeListViewPriv();

            // AfterNodeInsert gets two handlers here: full-row background and odd/even refresh. A
            // third, for the source-object map, is added in DBTreeListViewPriv.
            AfterNodeInsert += new TreeNodeCollectionEventHandler(OnBeforeNodeAdd);
            AfterNodeDeselect += new AdvTreeNodeEventHandler(OnNodeSelectionChange);
            AfterNodeSelect += new AdvTreeNodeEventHandler(OnNodeSelectionChange);

            AfterExpand += new AdvTreeNodeEventHandler(OnAfterAfterExpandColapse);
            AfterCollapse += new AdvTreeNodeEventHandler(OnAfterAfterExpandColapse);
            AfterNodeDrop += new TreeDragDropEventHandler(OnAfterNodeDrop);

            AfterNodeRemove += new TreeNodeCollectionEventHandler(ColorChangeOnNodeAddRemove);
            AfterNodeInsert += new TreeNodeCollectionEventHandler(ColorChangeOnNodeAddRemove);

            ColumnHeaderMouseUp += new MouseEventHandler(OnColumnClicked);

            // Base odd-row style. Every other row style is copied from it or from styleEven, so
            // the padding, margins and borders set here carry over to all of them.
            styleOdd = new ElementStyle();
            styleOdd.BackColor = Color.Transparent;
            styleOdd.BackColor2 = Color.Transparent;
            styleOdd.Border = eStyleBorderType.None;
            styleOdd.CornerType = eCornerType.Square;
            styleOdd.Font = new Font(Font, FontStyle.Regular);
            styleOdd.TextColor = NormalText;

            styleOdd.PaddingBottom = 0;
            styleOdd.PaddingTop = 0;
            styleOdd.PaddingRight = 3;
            styleOdd.PaddingLeft = 0;

            styleOdd.MarginBottom = 0;
            styleOdd.MarginTop = 0;

            styleOdd.BorderColor = BorderColor;
            styleOdd.BorderColor2 = BorderColor;
            styleOdd.BorderTopWidth = 0;
            styleOdd.BorderBottomWidth = 0;

            styleOdd.BorderBottom = eStyleBorderType.None;
            styleOdd.BorderTop = eStyleBorderType.None;
            styleOdd.BorderRight = eStyleBorderType.None;
            styleOdd.BorderLeft = eStyleBorderType.None;

            // Even rows copy the odd style and only add the EvenRow background.
            styleEven = styleOdd.Copy();
            styleEven.BackColor = EvenRow;
            styleEven.BackColor2 = EvenRow;

            styleOddOffline = styleOdd.Copy();
            styleOddOffline.TextColor = OfflineText;

            styleEvenOffline = styleEven.Copy();
            styleEvenOffline.TextColor = OfflineText;

            styleOddError = styleOdd.Copy();
            styleOddError.TextColor = ErrorText;

            styleEvenError = styleEven.Copy();
            styleEvenError.TextColor = ErrorText;

            // Hover style with its own background and font; the offline variant below only greys
            // the text.
            styleHover = new ElementStyle();
            styleHover.BackColor = HoverColor;
            styleHover.BackColor2 = HoverColor;
            styleHover.BackColor2SchemePart = eColorSchemePart.ItemHotBackground2;
            styleHover.BorderBottomWidth = 0;
            styleHover.CornerType = eCornerType.Square;
            styleHover.Border = eStyleBorderType.None;
            styleHover.CornerType = eCornerType.Square;
            styleHover.Font = new Font(Font, FontStyle.Regular);
            styleHover.TextColor = NormalText;
            styleHover.PaddingBottom = 0;
            styleHover.PaddingTop = 0;
            styleHover.PaddingRight = 3;
            styleHover.PaddingLeft = 0;

            styleHoverOffline = styleHover.Copy();
            styleHoverOffline.TextColor = OfflineText;

            // selected
            styleSelected = new ElementStyle();
            // Selected rows keep a transparent background because SelectionRenderer paints the
            // selection band itself.
            styleSelected.BackColor = Color.Transparent;
            styleSelected.BackColor2 = Color.Transparent;
            styleSelected.Border = eStyleBorderType.None;
            styleSelected.CornerType = eCornerType.Square;

            styleSelected.Font = standardSelection ?
                                 new Font(Font, FontStyle.Bold) :
                                 new Font(Font, FontStyle.Regular);

            styleSelected.TextColor = standardSelection ? SelectionText : NormalText;
            styleSelected.PaddingBottom = 0;
            styleSelected.PaddingTop = 0;
            styleSelected.PaddingRight = 3;
            styleSelected.PaddingLeft = 0;
            // Selected and Error|Selected are registered without Online or Odd bits. An erroring
            // selected node loses the bold font so only its colour marks it.
            m_elementStyles.Add(ElementStyleEn.Selected, styleSelected);

            styleSelectedError = styleSelected.Copy();
            styleSelectedError.TextColor = ErrorText;
            styleSelectedError.Font = new Font(Font, FontStyle.Regular);
            m_elementStyles.Add(ElementStyleEn.Error | ElementStyleEn.Selected, styleSelectedError);

            // Edit style copies the selected style at regular weight; OnBeforeCellEdit applies it
            // to the cell being edited.
            styleEdit = styleSelected.Copy();
            styleEdit.Font = new Font(Font, FontStyle.Regular);
            m_elementStyles.Add(ElementStyleEn.Edit, styleEdit);


            // Only set up when setDefaultStyle is true; it is not attached to the tree anywhere in
            // this constructor.
            ElementStyle tempStyle = null;
            if (setDefaultStyle)
            {
                tempStyle = new ElementStyle();
                tempStyle.Class = "";
                tempStyle.CornerType = eCornerType.Square;
                tempStyle.Name = "m_elementStyle";
                tempStyle.TextColor = NormalText;

                // Sets the style manager's style. If the global renderer is an Office2007
                // renderer, it recolours that renderer's application scroll bar track in all four
                // states with system colours.
                StyleManager.Style = eStyle.Metro;
                ScrollBarAppearance = DevComponents.DotNetBar.eScrollBarAppearance.ApplicationScroll;

                DevComponents.DotNetBar.Rendering.Office2007Renderer renderer = DevComponents.DotNetBar.Rendering.GlobalManager.Renderer as DevComponents.DotNetBar.Rendering.Office2007Renderer;
                if (renderer != null)
                {
                    DevComponents.DotNetBar.Rendering.Office2007ScrollBarColorTable c = renderer.ColorTable.AppScrollBar;
                    c.Default.TrackOuterBorder = c.Default.TrackInnerBorder = c.Default.TrackSignBackground = new DevComponents.DotNetBar.Rendering.LinearGradientColorTable(SystemColors.ScrollBar);
                    c.MouseOver.TrackOuterBorder = c.MouseOver.TrackInnerBorder = c.MouseOver.TrackSignBackground = new DevComponents.DotNetBar.Rendering.LinearGradientColorTable(SystemColors.ControlDark);
                    c.Pressed.TrackOuterBorder = c.Pressed.TrackInnerBorder = c.Pressed.TrackSignBackground = new DevComponents.DotNetBar.Rendering.LinearGradientColorTable(SystemColors.ControlDarkDark);
                    c.MouseOverControl.TrackOuterBorder = c.MouseOverControl.TrackInnerBorder = c.MouseOverControl.TrackSignBackground = new DevComponents.DotNetBar.Rendering.LinearGradientColorTable(SystemColors.ScrollBar);
                }
                BackColor = BGColor;
                BackgroundStyle.Class = "TreeBorderKey";
                BackgroundStyle.CornerType = eCornerType.Square;
                ExpandButtonType = eExpandButtonType.Image;
                BackgroundStyle.Border = eStyleBorderType.None;
                BackgroundStyle.BorderColor = BGColor;
                BackgroundStyle.BorderColor2 = BGColor;
                // Arrow images are fetched from the icon manager by name.
                this.ExpandImage = IconManager.GetImage("arrow_right_7x7px");
                this.ExpandImageCollapse = IconManager.GetImage("arrow_down_7x7px");

                ExpandWidth = 7;

                HotTracking = false;
                NodeStyle = styleOdd;
                CellStyleDefault = styleOdd;
                CellStyleSelected = styleSelected;
                NodeStyleSelected = styleSelected;
                NodeStyleMouseOver = styleHover;
                CellStyleMouseOver = styleHover;
                // '|' separates levels in FullPath. CreateNode splits paths on the same character,
                // and GetCollapsedNodes and CollapseNodes key expansion state by these paths.
                PathSeparator = "|";
                NodeHorizontalSpacing = 0;

                SelectionBoxStyle = eSelectionStyle.HighlightCells;

                Styles.Add(styleOdd);

                GridColumnLines = false;

                FullRowSelect = true;
                CellHorizontalSpacing = 0;

                GridRowLines = false;

                Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
                Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);

                FullRowSelect = true;
                GridRowLines = false;
            }

            ElementStyle styleNormalEvenBold = styleEven.Copy();
            styleNormalEvenBold.Font = new Font(Font, FontStyle.Bold);

            ElementStyle styleNormalOddBold = styleOdd.Copy();
            styleNormalOddBold.Font = new Font(Font, FontStyle.Bold);

            // Row style table. Without Online the text is offline grey; without Odd the row has
            // the even background. For example, Error alone gives even background with error text,
            // and Bold|Odd the bold odd style. Of the hover keys, only Hover alone maps to the
            // offline hover style; Odd|Hover maps to the normal one.
            m_elementStyles.Add(ElementStyleEn.Off, styleEvenOffline);
            m_elementStyles.Add(ElementStyleEn.Online, styleEven);
            m_elementStyles.Add(ElementStyleEn.Error, styleEvenError);
            m_elementStyles.Add(ElementStyleEn.Bold, styleNormalEvenBold);

            m_elementStyles.Add(ElementStyleEn.Odd, styleOddOffline);
            m_elementStyles.Add(ElementStyleEn.Online | ElementStyleEn.Odd, styleOdd);
            m_elementStyles.Add(ElementStyleEn.Error | ElementStyleEn.Odd, styleOddError);
            m_elementStyles.Add(ElementStyleEn.Bold | ElementStyleEn.Odd, styleNormalOddBold);

            m_elementStyles.Add(ElementStyleEn.Hover, styleHoverOffline);
            m_elementStyles.Add(ElementStyleEn.Online | ElementStyleEn.Hover, styleHover);
            m_elementStyles.Add(ElementStyleEn.Online | ElementStyleEn.Odd | ElementStyleEn.Hover, styleHover);
            m_elementStyles.Add(ElementStyleEn.Odd | ElementStyleEn.Hover, styleHover);

            ColorSchemeStyle = eColorSchemeStyle.Office2003;


            // column header styles
            ElementStyle styleColumnNormal = new ElementStyle();
            if (ColumnStyleNormal != null)
            {
                styleColumnNormal = ColumnStyleNormal.Copy();
            }

            // Header style, copied from any existing ColumnStyleNormal so other settings survive.
            // It gets a vertical gradient, bold font and only a right border.
            // Renderer_RenderColumnHeader checks that right border to decide where to draw
            // separators.
            styleColumnNormal.BackColor = HeaderBG; 
            styleColumnNormal.BackColor2 = HeaderBG2;
            styleColumnNormal.BackColorGradientAngle = 90;
            styleColumnNormal.Font = new Font(Font, FontStyle.Bold);
            
            styleColumnNormal.TextColor = NormalText;
            styleColumnNormal.BorderWidth = 1;
            styleColumnNormal.BorderColor = HeaderBorderColor;
            styleColumnNormal.BorderColor2 = HeaderBorderColor2;
            styleColumnNormal.CornerType = eCornerType.Square;
            styleColumnNormal.PaddingBottom = 5;
            styleColumnNormal.PaddingTop = 5;
            styleColumnNormal.PaddingRight = 3;
            styleColumnNormal.PaddingLeft = 10;
            styleColumnNormal.MarginBottom = 0;
            styleColumnNormal.MarginTop = 0;
            styleColumnNormal.MarginLeft = 0;

            styleColumnNormal.Border = eStyleBorderType.Solid;

            styleColumnNormal.BorderBottom = eStyleBorderType.None;
            styleColumnNormal.BorderTop = eStyleBorderType.None;
            styleColumnNormal.BorderRight = eStyleBorderType.Solid;
            styleColumnNormal.BorderLeft = eStyleBorderType.None;

            ColumnStyleNormal = styleColumnNormal;

            // The background of the whole header strip reuses the header style.
            ColumnsBackgroundStyle = styleColumnNormal.Copy();

            // Hooks the renderer so this class also paints the selection band, node backgrounds
            // and header bands and separators.
            DevComponents.AdvTree.Display.TreeRenderer renderer2 = GetRenderer();
            renderer2.RenderSelection += new SelectionRendererEventHandler(SelectionRenderer);
            renderer2.RenderNodeBackground += new NodeRendererEventHandler(NodeRendererEventHandler);

            renderer2.RenderColumnHeader += new ColumnHeaderRendererEventHandler(Renderer_RenderColumnHeader);

            // These two handlers raise afterCollapseExpandByUser only for mouse-driven actions.
            AfterCollapse += new AdvTreeNodeEventHandler(DBTreeListView_AfterCollapse);
            AfterExpand += new AdvTreeNodeEventHandler(DBTreeListView_AfterExpand);
            BeforeNodeSelect += DBTreeListView_BeforeNodeSelect;
            CellSelected += DBTreeListView_CellSelected;
            
        }

        /// <summary>
        /// Common setup for both constructors. It sets the license key on the tree and its tooltip,
        /// creates an empty context menu strip, wires mouse, selection, insert/remove, resize and
        /// edit handlers, creates the one-second tooltip delay timer, sets 8 px node spacing and
        /// the standard font.
        /// </summary>
        private void DBTreeListViewPriv()
        {
            LicenseKey = "F962CEC7-CD8F-4911-A9E9-CAB39962FC1F";
            // Starts empty. Its Opening is cancelled unless a menu object exists or items made the
            // strip at least 10 px tall.
            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.Opening += ContextMenuStrip_Opening;
            AfterNodeInsert += new TreeNodeCollectionEventHandler(OnAfterNodeInsert);
            AfterNodeRemove += new TreeNodeCollectionEventHandler(OnAfterNodeRemove);
            SelectionChanged += OnSelectionChanged;
            MouseDown += this_MouseDown;
            MouseMove += this_MouseMove;
            MouseLeave += this_MouseLeave;
            MouseEnter += EnableMouseWheel;
            ColumnHeaderMouseUp += new MouseEventHandler(On_ColumnHeaderMouseUp);
            BeforeNodeSelect += new AdvTreeNodeCancelEventHandler(BeforeSelect);
            ColumnResized += DBTreeListView_ColumnResized;
            AfterCellEditComplete += DBTreeListView_AfterCellEditComplete;
            m_superTooltip = new SuperTooltip();
            m_superTooltip.LicenseKey = "F962CEC7-CD8F-4911-A9E9-CAB39962FC1F";
            m_superTooltip.DefaultFont = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font;
            NodeSpacing = 8;
            // Mouse movement onto a node starts this timer, and its tick shows that node's
            // tooltip, so tooltips appear after a one-second pause.
            m_tooltipDisplayDelay = new System.Windows.Forms.Timer();
            m_tooltipDisplayDelay.Interval = 1000;
            m_tooltipDisplayDelay.Tick += TooltipDisplayDelay_Tick;
            Font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font;
        }

        /// <summary>
        /// Draws on top of the library's header. Scrolling columns first get their group and
        /// auxiliary bands. Then, for tall headers (over 25 px) whose style has a right border, a
        /// short 8 px separator is drawn at the bottom right. A full-height line follows the last
        /// fixed column when its style has no right border. The header's style is matched by name
        /// among the tree's Styles, falling back to ColumnStyleNormal.
        /// </summary>
        private void Renderer_RenderColumnHeader(object sender, DevComponents.AdvTree.Display.ColumnHeaderRendererEventArgs e)
        {
            if (!e.ColumnHeader.Visible)
            {
                return;
            }

            int column = Columns.IndexOf(e.ColumnHeader);

            if (column >= FixColumnsCount)
            {
                Renderheader(e, ColumnsDescriptor.HeaderLevel.Group);
                Renderheader(e, ColumnsDescriptor.HeaderLevel.Aux);
            }

            ElementStyle style = ColumnStyleNormal;

            if (!String.IsNullOrEmpty(e.ColumnHeader.StyleNormal))
            {
                foreach (ElementStyle st in Styles)
                {
                    if (st.Name == e.ColumnHeader.StyleNormal)
                    {
                        style = st;
                        break;
                    }
                }
            }
            // Header bounds are in content coordinates. Adding the scroll X (zero or negative)
            // moves them to the visible position, and subtracting 1 puts the line on the column's
            // last pixel.
            int columnBoundsRight = e.ColumnHeader.Bounds.Right;
            columnBoundsRight += AutoScrollPosition.X;
            columnBoundsRight -= 1;

            if (e.ColumnHeader.Width.Absolute > separatorWidth && style.BorderRight != eStyleBorderType.None)
            {
                if (e.ColumnHeader.Bounds.Height > 25)
                {
                    e.Graphics.DrawLine(BorderPen2, columnBoundsRight, e.ColumnHeader.Bounds.Bottom - 8, columnBoundsRight, e.ColumnHeader.Bounds.Bottom);
                }

            }

            if (style.BorderRight == eStyleBorderType.None && FixColumnsCount != -1 && column == FixColumnsCount - 1)
            {
                e.Graphics.DrawLine(BorderPen2, columnBoundsRight, e.ColumnHeader.Bounds.Y, columnBoundsRight, e.ColumnHeader.Bounds.Height);
            }

            // The filter control is repainted after each header paint.
            if (FixColumnsCount != -1 && m_filter != null)
            {
                m_filter.Invalidate();
            }
        }

        /// <summary>
        /// Height of one header text row: font height plus 2 px above and below, for example 15 + 4
        /// = 19 px. Renderheader stacks header levels at multiples of this, and FindHeader uses it
        /// to tell the group row from the rest.
        /// </summary>
        public int HeaderRowHeight()
        {
            return Font.Height + 2 * separatorWidth;
        }

        /// <summary>
        /// Fails for a missing descriptor or a hidden header; otherwise asks the descriptor for its
        /// text at that header level.
        /// </summary>
        public bool TryGetHeaderText(ColumnsDescriptor desc, ColumnsDescriptor.HeaderLevel level, out string result)
        {
            result = null;
            if (desc == null)
            {
                return false;
            }

            if (!desc.Header.Visible)
            {
                return false;
            }

            return desc.TryGetHeaderText(level, out result);
        }

        /// <summary>
        /// Finds the horizontal span of the run of adjacent columns that share this column's header
        /// text at the given level. It scans left down to the first scrolling column and right to
        /// the last column, stopping at the first different text. Columns without text at that
        /// level are passed over, not treated as breaks. It succeeds only when both ends were
        /// found.
        /// </summary>
        private bool TryFindRange(DevComponents.AdvTree.Display.ColumnHeaderRendererEventArgs e, ColumnsDescriptor.HeaderLevel level, out int x1, out int x2, out int oddEven)
        {
            int minIndex = -1;
            int maxIndex = -1;
            int column = Columns.IndexOf(e.ColumnHeader);
            x1 = -1;
            x2 = -1;
            oddEven = 0;

            if (!Columns[column].Visible)
            {
                return false;
            }

            ColumnsDescriptor prop = e.ColumnHeader.Tag as ColumnsDescriptor;
            string first;
            if (!TryGetHeaderText(prop, level, out first))
            {
                return false;
            }

            for (int i = column; i >= FixColumnsCount; --i)
            {
                prop = Columns[i].Tag as ColumnsDescriptor;
                string value;
                if (TryGetHeaderText(prop, level, out value))
                {
                    if (!first.Equals(value))
                    {
                        break;
                    }
                    minIndex = i;
                }
            }

            for (int j = column; j < this.Columns.Count; ++j)
            {
                prop = Columns[j].Tag as ColumnsDescriptor;
                string value;
                if (TryGetHeaderText(prop, level, out value))
                {
                    if (!first.Equals(value))
                    {
                        break;
                    }
                    maxIndex = j;
                }
            }

            // oddEven is the number of distinct runs from the first scrolling column through this
            // run, taken mod 2. For group texts A, A, B, B, C the counts are 1, 1, 2, 2, 3, so the
            // parities are 1, 1, 0, 0, 1 and neighbouring groups alternate colour.
            if (minIndex != -1)
            {
                x1 = Columns[minIndex].Bounds.X;
                var uniqueCount = new List<string>();
                for (int j = FixColumnsCount; j <= minIndex; ++j)
                {
                    prop = Columns[j].Tag as ColumnsDescriptor;
                    string value;
                    if (TryGetHeaderText(prop, level, out value))
                    {
                        if (uniqueCount.Count == 0 ||
                            uniqueCount.Last() != value)
                        {
                            uniqueCount.Add(value);
                        }
                    }
                }

                oddEven = uniqueCount.Count % 2;
            }

            if (maxIndex != -1)
            {
                x2 = Columns[maxIndex].Bounds.Right;
            }

            return minIndex != -1 && maxIndex != -1;
        }

        /// <summary>
        /// Draws one header band at the Group or Aux level for the run containing this column. It
        /// skips fixed or hidden columns, columns with no text at that level, and text equal to the
        /// column's own title. Each level starts one header row lower. An Aux band on an untitled
        /// column stretches to the header bottom, and its text is drawn without truncation or
        /// centring.
        /// </summary>
        private void Renderheader(DevComponents.AdvTree.Display.ColumnHeaderRendererEventArgs e, ColumnsDescriptor.HeaderLevel level)
        {
            if (HeaderBgColors == null)
            {
                HeaderBgColors = new SolidBrush[2][];
                HeaderBgColors[0] = new[] { new SolidBrush(IxdalinColors.IxdalinGray50), new SolidBrush(IxdalinColors.IxdalinGray75) };
                HeaderBgColors[1] = new[] { new SolidBrush(IxdalinColors.IxdalinGray5), new SolidBrush(IxdalinColors.IxdalinGray35) };

            }

            int column = Columns.IndexOf(e.ColumnHeader);
            if (column < FixColumnsCount || !e.ColumnHeader.Visible)
            {
                return;
            }

            ColumnsDescriptor desc = e.ColumnHeader.Tag as ColumnsDescriptor;
            string group;
            if (!TryGetHeaderText(desc, level, out group))
            {
                return;
            }

            if (desc.Header != null && group == desc.Header.Text)
            {
                return;
            }
            
            int x = -1;
            int x2 = -1;
            bool aux = level == ColumnsDescriptor.HeaderLevel.Aux &&
                       (String.IsNullOrEmpty(e.ColumnHeader.Text));
            int oddEven = -1;

            // Left edge of the first scrolling column; first-level text is pushed right of it so
            // group text never starts over the fixed columns.
            float fixColumnsX = Columns.Count >= FixColumnsCount
                                    ? Columns[FixColumnsCount].Bounds.X
                                    : 0;
            if (!TryFindRange(e, level, out x, out x2, out oddEven))
            {
                return;
            }
            
            // Converts the span to visible coordinates. Pulling the right end in by the separator
            // plus one pixel leaves a gap between neighbouring bands.
            x += AutoScrollPosition.X;
            x2 += AutoScrollPosition.X - separatorWidth - 1;

            // The level's integer value times the header row height: with a 15 px font, level 1
            // starts 19 px below the header top.
            int y = e.Bounds.Y + (int)level * (Font.Height + 2 * separatorWidth);
            int height = HeaderRowHeight();
            if (aux)
            {
                y += separatorWidth;
                height = e.Bounds.Y + e.Bounds.Height - y;
            }

            Rectangle bounds = new Rectangle(x, y, x2 - x, height);
            // Band colour chosen by header level row and run parity.
            SolidBrush color = HeaderBgColors[(int)level][oddEven % 2];

            // normal background
            e.Graphics.FillRectangle(color, bounds);

            // Text area inset by the separator width on every side of the band.
            RectangleF rectangle_f1 = new RectangleF(bounds.X + separatorWidth, bounds.Y + separatorWidth, bounds.Width - 2 * separatorWidth, bounds.Height - 2 * separatorWidth);

            // top line
            if ((int)level == 0)
            {
                // For the first level only, text is clipped to begin at the first scrolling column
                // when the band straddles it.
                if (rectangle_f1.X < fixColumnsX && rectangle_f1.Right > fixColumnsX)
                {
                    rectangle_f1 = new RectangleF(fixColumnsX, rectangle_f1.Y,
                                                      rectangle_f1.Right - fixColumnsX, rectangle_f1.Height);
                }

                // there should be no header overlapping on canvas    
                if (m_maxVisibleX > 0 && rectangle_f1.Right > fixColumnsX)
                {
                    // Also for the first level, text is clipped at the visible right edge recorded
                    // during node painting, so a band partly off screen does not draw text past
                    // the canvas.
                    if (rectangle_f1.Right > m_maxVisibleX)
                    {
                        rectangle_f1 = new RectangleF(rectangle_f1.X, rectangle_f1.Y,
                                                          m_maxVisibleX - rectangle_f1.X, rectangle_f1.Height);
                    }
                }
            }

            // Drops one trailing character at a time and re-measures with '...' appended until the
            // text fits, so a narrow band might show 'Recor...' for a longer title. The rectangle
            // is then centred on the final measured width.
            if (!aux)
            {
                SizeF sizef = e.Graphics.MeasureString(group, Font);
                bool addAffix = false;
                while (rectangle_f1.Width - sizef.Width < 0 && group.Length > 0)
                {
                    group = group.Substring(0, group.Length - 1);
                    sizef = e.Graphics.MeasureString(group + "...", Font);
                    addAffix = true;
                }

                if (addAffix)
                {
                    group += "...";
                }
                rectangle_f1 = new RectangleF(rectangle_f1.X + (rectangle_f1.Width - sizef.Width) / 2, rectangle_f1.Y, sizef.Width + 1, rectangle_f1.Height);
            }
            // Band text is always black, independent of NormalText.
            using (SolidBrush brush = new SolidBrush(Color.Black))
            {
                e.Graphics.DrawString(group, Font, brush,
                                      rectangle_f1);
            }
        }

        /// <summary>
        /// Cancels the menu when the menu object reports nothing enabled (0), or, without a menu
        /// object, when the strip is under 10 px tall. It then subscribes to every selected device
        /// whose initial values are still pending or being received, so the menu can be rechecked
        /// and shown once they arrive.
        /// </summary>
        private void ContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_menu != null)
            {
                if (m_menu.CheckPopUpMenuDisableCondition() == 0)
                    e.Cancel = true;
            }
            else if (ContextMenuStrip.Height < 10)
            {
                e.Cancel = true;
            }

            foreach (var device in m_targets.Devices.Where((d) => d.InitialValuesState <= InitialValuesState.ReceivingInitialValues))
            {
                device.initialValuesReceived += dev_initialValuesReceived;
            }
        }

        // avoid invoking this method from message loop
        void dev_initialValuesReceived(IDevice device, bool succeeded)
        {

            // Marshals to the device manager's synchronizing object, reruns the menu's enable
            // check and shows the strip if it is hidden. The handler then unsubscribes, so each
            // device triggers this once per opening whether or not receiving succeeded.
            DeviceManager.SynchronizingObject.BeginInvoke(new System.Action(() =>
            {
                if (m_menu != null)
                {
                    m_menu.CheckPopUpMenuDisableCondition();
                }

                if (!ContextMenuStrip.Visible)
                {
                    ContextMenuStrip.Show();
                }
            }), null);
            device.initialValuesReceived -= dev_initialValuesReceived;
        }

        /// <summary>
        /// Keeps the last property column at least 80 px wide when the column before it stretches
        /// to fill. Resizing that last column to 80 px or less snaps it back to 80. Columns are
        /// ordered by descriptor Index, not position. Every exception is swallowed, so a resize
        /// never fails.
        /// </summary>
        private void DBTreeListView_ColumnResized(object sender, EventArgs e)
        {
            try
            {
                DevComponents.AdvTree.ColumnHeader header = sender as DevComponents.AdvTree.ColumnHeader;

                var all = ColumnProperties.ToList();
                if (header != null && all.Count > 1)
                {
                    var reverseOrder = all.OrderByDescending(kvp => kvp.Index);
                    ColumnsDescriptor last = reverseOrder.First();
                    ColumnsDescriptor pre = reverseOrder.Skip(1).First();
                    if (last != null && pre != null)
                    {
                        if (last.Header == header &&
                            header.Width.Absolute <= 80 &&
                            pre.Header.StretchToFill)
                        {
                            header.Width.Absolute = 80;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns a saved width, or the default when there is no array, the array is too short, or
        /// it holds -1 at that index. With widths {120, -1}, index 0 gives 120, and indexes 1 and 2
        /// give the default.
        /// </summary>
        protected int ColumnWidth(int index, int[] columnsWidth, int defaultVal)
        {
            if (columnsWidth == null || columnsWidth.Length <= index || columnsWidth[index] == -1)
            {
                return defaultVal;
            }
            return columnsWidth[index];
        }

        /// <summary>
        /// Lazily yields the descriptors of visible columns that have a descriptor, a non-negative
        /// Index and a defined property, in column order. Because this is an iterator, the lock on
        /// Columns stays held while the caller is still enumerating.
        /// </summary>
        public IEnumerable<ColumnsDescriptor> ColumnProperties
        {
            get
            {
                lock(Columns)
                {
                    for(int i=0;i< Columns.Count; i++)
                    { 
                        ColumnsDescriptor desc = Columns[i].Tag as ColumnsDescriptor;
                        if(desc!=null&&desc.Index>=0&& desc.Property != DBProperty.Undefined && Columns[i].Visible)
                        {
                            yield return desc;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One string per column in column order, hidden columns included. A column without a
        /// descriptor yields an empty string; otherwise the column property's value for the device.
        /// </summary>
        public string[] GetCellValues(IDevice device)
        {
            var cellValues = new List<string>();
            foreach (DevComponents.AdvTree.ColumnHeader header in Columns)
            {
                ColumnsDescriptor prop = header.Tag as ColumnsDescriptor;
                if (prop == null)
                {
                    cellValues.Add("");
                    continue;
                }
                cellValues.Add(GetColumnPropertyValue(device, prop.Property));
            }
            return cellValues.ToArray();
        }

        public virtual bool RemoveSelectedDevices()
        {
            return false;
        }

        /// <summary>
        /// Turns a column property into display text for a device or camera. An undefined property,
        /// a null source, an unhandled property and any exception all give an empty string.
        /// </summary>
        internal string GetColumnPropertyValue(IDeviceBase dev, DBProperty kcp)
        {
            if (kcp == DBProperty.Undefined || dev ==null)
            {
                return "";
            }
            try
            {
                switch (kcp)
                {
                    // When the URL has a suffix, the ID is cut at its first '/': an ID 'abc/2'
                    // shows as 'abc'. Without a suffix the whole ID is shown.
                    case DBProperty.UrlID:
                        if (!String.IsNullOrEmpty(dev.URL.Suffix))
                        {
                            int pos = dev.URL.ID.IndexOf("/");
                            if (pos != -1)
                            {
                                return dev.URL.ID.Substring(0, pos);
                            }
                        }
                        return dev.URL.ID;
                    case DBProperty.Type:
                        return dev.TypeStringOEM;
                    case DBProperty.SWVersion:
                        // Full devices show the human-readable version string; other sources fall
                        // back to the raw version.
                        if (dev is Device)
                        {
                            return (dev as Device).SWVersionHR;
                        }
                        return dev.SWVersion;
                    case DBProperty.Name:
                        return dev.Name;
                    case DBProperty.MacAddress:
                        return dev.MacAddress;
                    case DBProperty.HWVersion:
                        return dev.HWVersion;
                    case DBProperty.CTN:
                        return dev.CTN;
                    case DBProperty.Platform:
                        // Cameras report their parent device's platform; other source kinds have
                        // none.
                        if (dev is Device)
                        {
                            return (dev as Device).TypeInfo.PlatformGuiString;
                        }
                        if (dev is Camera)
                        {
                            return (dev as Camera).Device.TypeInfo.PlatformGuiString;
                        }
                        return "";
                    case DBProperty.ProjectCodeName:
                        if (dev is Device)
                        {
                            return (dev as Device).TypeInfo.ProjectCodeName;
                        }
                        if (dev is Camera)
                        {
                            return (dev as Camera).Device.TypeInfo.ProjectCodeName;
                        }
                        return "";
                }
            }
            catch
            {

            }
            return "";
        }

        /// <summary>
        /// Runs the action while holding the node lock, so callers can walk or change nodes without
        /// interleaving with the locked helpers. The monitor is re-entrant on the same thread.
        /// </summary>
        public void ExecuteLocked(System.Action action)
        {
            lock (m_enumeratorLock)
            {
                action();
            }
        }

        /// <summary>
        /// Counts nodes of the type below parent, or in the whole tree when parent is null, and
        /// adds the visible matches to visible. Every node is descended into, whether or not it
        /// matched.
        /// </summary>
        public int GetNodesCount(DBTreeListViewNode parent, uint type, ref int visible)
        {
            int count = 0;
            lock (m_enumeratorLock)
            {
                NodeCollection nodes = null;
                if (parent == null)
                {
                    nodes = Nodes;
                }
                else
                {
                    nodes = parent.Nodes;
                }

                foreach (DBTreeListViewNode node in nodes)
                {
                    if (node.IsType(type)) {
                        count++;
                        if (node.IsVisible) {
                            visible++;
                        }
                    }
                    count += GetNodesCount(node, type, ref visible);
                }
            }
            return count;
        }

        /// <summary>
        /// First node indexed under the ID whose current ID still equals it, found in the ID index.
        /// Null for a null or empty ID, or for an ID that was never indexed.
        /// </summary>
        public DBTreeListViewNode GetNode(string id)
        {
            if (id == null || id.Length == 0)
            {
                return null;
            }

            List<DBTreeListViewNode> list = null;

            if (!m_nodesByID.TryGetValue(id, out list))
            {
                return null;
            }

            return list.Where(node => node.ID == id).FirstOrDefault();
        }

        /// <summary>
        /// Same lookup, additionally requiring the node type. The result is cast with 'as', so a
        /// match that is not an SCTreeNode comes back as null.
        /// </summary>
        public SCTreeNode GetNode(string id, uint type)
        {
            if (id == null || id.Length == 0)
            {
                return null;
            }

            List<DBTreeListViewNode> list = null;

            if (!m_nodesByID.TryGetValue(id, out list))
            {
                return null;
            }

            return list.Where(node => node.ID == id && node.IsType(type)).FirstOrDefault() as SCTreeNode;
        }

        /// <summary>
        /// Same index lookup, using the node's Matches check on ID, type and group ID. When parent
        /// is given, the node must also be its direct child.
        /// </summary>
        public SCTreeNode GetNode(string id, SCTreeNode parent, uint type, uint groupID)
        {
            if (id == null || id.Length == 0)
            {
                return null;
            }

            List<DBTreeListViewNode> list = null;

            if (!m_nodesByID.TryGetValue(id, out list))
            {
                return null;
            }

            return list.Where(node =>node.Matches(id,type, groupID) && (parent!=null?node.Parent==parent:true)).FirstOrDefault() as SCTreeNode;
        }

        /// <summary>
        /// Copies a node collection under the lock, dropping null entries, so the caller can
        /// iterate or change the tree afterwards without holding the lock.
        /// </summary>
        public List<DBTreeListViewNode> GetSafeList(NodeCollection nodes)
        {
            List<DBTreeListViewNode> nodeList = new List<DBTreeListViewNode>();
            lock (m_enumeratorLock)
            {
                foreach (DBTreeListViewNode node in nodes)
                {
                    if (node != null)
                    {
                        nodeList.Add(node);
                    }
                }
            }
            return nodeList;
        }

        /// <summary>
        /// Counts selected nodes of the type anywhere below parent, or in the whole tree.
        /// </summary>
        public int GetSelectedNodesCount(DBTreeListViewNode parent, uint type)
        {
            int count= 0;
            lock(m_enumeratorLock)
            {
                NodeCollection nodes = null;
                if (parent == null)
                {
                    nodes = Nodes;
                }
                else
                {
                    nodes = parent.Nodes;
                }
                foreach (DBTreeListViewNode node in nodes)
                {
                    if(node.IsType(type) && node.IsSelected)
                    {
                        count++;
                    }
                    count += GetSelectedNodesCount(node, type);
                }
            }
            return count;
        }


        /// List<DBTreeListViewNode>
        public ArrayList GetNodes(DBTreeListViewNode parent, uint type)
        {
            // Collects every node of the type below parent in pre-order (each node before its
            // descendants), returned as an untyped list of DBTreeListViewNode.
            return GetNodesFromCollection(parent == null ? Nodes : parent.Nodes, type);
        }

        /// <summary>
        /// Unlocked recursive helper; its callers already hold m_enumeratorLock.
        /// </summary>
        private void GetNodes(DBTreeListViewNode parent, uint type, ref ArrayList list)
        {
            foreach (DBTreeListViewNode node in (parent == null ? Nodes : parent.Nodes))
            {
                if (node.IsType(type))
                {
                    list.Add(node);
                }
                GetNodes(node, type, ref list);
            }
        }

        /// <summary>
        /// Takes the lock once and recurses through the unlocked helper; pre-order, as for
        /// GetNodes.
        /// </summary>
        public ArrayList GetNodesFromCollection(NodeCollection nodes, uint type)
        {
            ArrayList nodeList = new ArrayList();
            lock (m_enumeratorLock)
            {
                foreach (DBTreeListViewNode node in nodes)
                {
                    if (node.IsType(type))
                    {
                        nodeList.Add(node);
                    }
                    GetNodes(node, type, ref nodeList);
                }
            }
            return nodeList;
        }

        /// <summary>
        /// Copies the current selection into a new list under the lock, so later selection changes
        /// do not affect the caller's copy.
        /// </summary>
        public List<Node> GetSelectedNodesList()
        {
            var nodes = new List<Node>();
            lock (m_enumeratorLock)
            {
                var sel = this.SelectedNodes;
                foreach (Node node in sel)
                {
                    nodes.Add(node);
                }
            }
            return nodes;
        }

        /// <summary>
        /// Selected nodes of the type below parent in pre-order. It builds a new list at each level
        /// and merges them, whereas GetSelectedNodes fills one list.
        /// </summary>
        public List<DBTreeListViewNode> GetSelectedNodesList(DBTreeListViewNode parent, uint type)
        {
            List<DBTreeListViewNode> list = new List<DBTreeListViewNode>();
            lock (m_enumeratorLock)
            {
                foreach (DBTreeListViewNode node in parent == null ? Nodes : parent.Nodes)
                {
                    if (node.IsType(type) && node.IsSelected)
                    {
                        list.Add(node);
                    }
                    list.AddRange(GetSelectedNodesPriv(node, type));
                }
            }
            return list;
        }

        /// <summary>
        /// Same result as GetSelectedNodesList, appending into one list during the recursion.
        /// </summary>
        public List<DBTreeListViewNode> GetSelectedNodes(DBTreeListViewNode parent, uint type)
        {
            List<DBTreeListViewNode> list = new List<DBTreeListViewNode>();
            lock (m_enumeratorLock)
            {
                foreach (DBTreeListViewNode node in parent == null ? Nodes : parent.Nodes)
                {
                    if (node.IsType(type) && node.IsSelected)
                    {
                        list.Add(node);
                    }
                    GetSelectedNodesPriv(node, type, list);
                }
            }
            return list;
        }

        /// <summary>
        /// Unlocked helper returning a fresh list per level; callers hold the lock.
        /// </summary>
        private List<DBTreeListViewNode> GetSelectedNodesPriv(DBTreeListViewNode parent, uint type)
        {
            List<DBTreeListViewNode> list = new List<DBTreeListViewNode>();
            foreach (DBTreeListViewNode node in parent == null ? Nodes : parent.Nodes)
            {
                if (node.IsType(type) && node.IsSelected)
                {
                    list.Add(node);
                }
                list.AddRange(GetSelectedNodesPriv(node, type));
            }
            return list;
        }

        /// <summary>
        /// Unlocked helper that appends into the caller's list; callers hold the lock.
        /// </summary>
        private void GetSelectedNodesPriv(DBTreeListViewNode parent, uint type, List<DBTreeListViewNode> list)
        {
            foreach (DBTreeListViewNode node in parent == null ? Nodes : parent.Nodes)
            {
                if (node.IsType(type) && node.IsSelected)
                {
                    list.Add(node);
                }
                GetSelectedNodesPriv(node, type, list);
            }
        }

        /// <summary>
        /// First selected node of the type in pre-order, or null.
        /// </summary>
        public DBTreeListViewNode GetSelectedNode(DBTreeListViewNode parent, uint type)
        {
            lock (m_enumeratorLock)
            {
                foreach (DBTreeListViewNode node in parent == null ? Nodes : parent.Nodes)
                {
                    if (node.IsType(type) && node.IsSelected)
                    {
                        return node;
                    }
                    DBTreeListViewNode result = GetSelectedNode(node, type);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a node whose Tag is this exact device instance, searching the whole subtree.
        /// GetNode(IDevice) instead uses the source-object map, which is faster.
        /// </summary>
        public DBTreeListViewNode GetNode(IDevice device, DBTreeListViewNode parent)
        {
            lock (m_enumeratorLock)
            {
                foreach (DBTreeListViewNode node in parent == null ? Nodes : parent.Nodes)
                {
                    IDevice compareDevice = node.Tag as IDevice;
                    if (compareDevice != null && compareDevice == device)
                    {
                        return node;
                    }
                    DBTreeListViewNode result = GetNode(device, node);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns initialNode if it already has the type. Otherwise it searches through parents
        /// (Up) or depth first through children (Down) and returns the first match. Going Up from a
        /// node under a device returns the nearest device-type ancestor. Null when nothing matches
        /// or initialNode is null.
        /// </summary>
        public DBTreeListViewNode GetNode(DBTreeListViewNode initialNode, uint type, DirectionEn direction)
        {
            if (initialNode == null)
            {
                return null;
            }
            if (initialNode.IsType(type))
            {
                return initialNode;
            }
            switch (direction)
            {
                case DirectionEn.Up:
                    return GetNode(initialNode.Parent?.DbNode(), type, direction);

                case DirectionEn.Down:
                    if (initialNode.Nodes == null)
                    {
                        return null;
                    }
                    foreach (DevComponents.AdvTree.Node childNode in initialNode.Nodes)
                    {
                        DBTreeListViewNode result = GetNode(childNode?.DbNode(), type, direction);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Constant-time lookup in the source-object map. It finds only nodes whose source object
        /// was registered on insert or by Replace.
        /// </summary>
        public DBTreeListViewNode GetNode(IDevice dataSource)
        {
            DBTreeListViewNode node = null;
            if (dataSource == null)
            {
                return null;
            }

            if(!m_nodeByDBSourceObject.TryGetValue(dataSource,out node))
            {
                return null;
            }
            return node;
        }

        /// <summary>
        /// First node indexed under the ID, without checking the node's current ID. The ID must not
        /// be null, since the concurrent dictionary rejects null keys.
        /// </summary>
        public DBTreeListViewNode GetNodeByID(string id)
        {
            List<DBTreeListViewNode> list = null;
            if (m_nodesByID.TryGetValue(id, out list) && list.Count > 0)
            {
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// Depth of a node below the current database's node. If no database node is found it
        /// returns the absolute level. A database node at level 1 and a node at level 3 give 2; a
        /// null node gives 0.
        /// </summary>
        public int GetLevelReferencedToCurrentDatabase(DBTreeListViewNode node)
        {
            if (node == null)
            {
                return 0;
            }
            SCTreeNode root = GetNode(m_currentDatabaseID, (uint)SCTreeNodeType.DatabaseNode);
            if (root == null)
            {
                return node.Level;
            }
            return node.Level - root.Level;
        }

        /// <summary>
        /// First device of the current targets, or null when there is none.
        /// </summary>
        public IDevice GetSelectedDevice()
        {
            if (m_targets.Devices.Count() > 0)
            {
                return m_targets.Devices.First();
            }
            return null;
        }

        public ArrayList GetSelectedDevices()
        {
            return m_targets.Devices.ToArrayList();
        }

        /// <summary>
        /// Returns the current targets' device sequence; the lock on this only covers fetching the
        /// reference.
        /// </summary>
        public IEnumerable<IDevice> GetSelectedDevicesList()
        {
            lock (this)
            {
                return m_targets.Devices;
            }
        }

        public virtual IEnumerable<IDevice> RetrieveDevicesFromStructure()
        {
            return this.GetSelectedDevicesList();
        }

        /// <summary>
        /// Finds once, by reflection, the library's non-public static NodeDisplay method that
        /// returns a Rectangle and takes three parameters. It calls that method with the constant
        /// 2, the cell and the offset. A missing method or any exception gives Rectangle.Empty,
        /// which MoveHostedControl treats as no position.
        /// </summary>
        internal static Rectangle GetCellTextRectangle(Cell cell, System.Drawing.Point offset)
        {
            if (miGetCellTextRectangle == null)
            {
                MethodInfo[] mis = typeof(DevComponents.AdvTree.Display.NodeDisplay).GetMethods(BindingFlags.NonPublic | BindingFlags.Static);

                foreach (var mi in mis.Where(m => m.ReturnType == typeof(System.Drawing.Rectangle)
                    && m.GetParameters().Count() == 3))
                {
                    miGetCellTextRectangle = mi;
                    break;
                }
            }
            if (miGetCellTextRectangle != null)
            {
                try
                {
                    var result = miGetCellTextRectangle.Invoke(null, new object[] { 2, cell, offset });
                    if (result != null)
                    {
                        return (System.Drawing.Rectangle)result;
                    }
                }
                catch
                {

                }
            }

            return System.Drawing.Rectangle.Empty;
        }
        /// <summary>
        /// Takes screen coordinates, converts them to client coordinates and finds the row by Y
        /// alone, so any X inside the control matches the row.
        /// </summary>
        public DBTreeListViewNode GetTreeViewNodeAt(int x, int y)
        {
            Point point = PointToClient(new System.Drawing.Point(x, y));

            DevComponents.AdvTree.Node node = GetNodeAt(point.Y);
            if (node == null)
            {
                return null;
            }
            return (DBTreeListViewNode)node;
        }

        public virtual void SelectTargets(DynLayout.IIoTarget targets)
        {

        }

        /// <summary>
        /// Gives the node and its whole subtree the same visibility.
        /// </summary>
        private void SetVisibility(bool visible, Node node)
        {
            node.Visible = visible;

            if (node.HasChildNodes)
            {
                foreach (Node child in node.Nodes)
                {
                    SetVisibility(visible, child);
                }
            }
        }

        /// <summary>
        /// Asks for session credentials for the selected devices in the current database. On
        /// success it republishes the selection so listeners see the updated state.
        /// </summary>
        public virtual void SetSessionAuthentication()
        {
            if (DeviceTools.SetSessionAuthentication(GetSelectedDevices(), m_currentDatabaseID, tr("Provide session authentication credentials for selected devices."), null))
            {
                SendSelectionChangedEvent();
            }
        }

        public virtual void SetAsOnvifDevices(bool asOnvif)
        {

        }

        /// <summary>
        /// Aligns a hosted editor with a cell. It takes the cell's text rectangle at the current
        /// scroll offset, maps it through GetScreenRectangle, centres the control vertically when
        /// the rectangle is taller, and places it 2 px higher. A 24 px rectangle at Y 100 with a 20
        /// px control gives 102, then 100. Only the location changes here.
        /// </summary>
        internal void MoveHostedControl(Control cellHostedControl, Cell cell)
        {
            Point offset = AutoScrollPosition;
            if (cellHostedControl == null || cell == null)
            {
                return;
            }

            Rectangle cellTextRectangle = DBTreeListView.GetCellTextRectangle(cell, offset);
            Rectangle cellTextScreenRectangle = GetScreenRectangle(cellTextRectangle);

            if (!cellTextRectangle.IsEmpty && cellHostedControl.Bounds != cellTextScreenRectangle)
            {
                if (cellTextScreenRectangle.Height > cellHostedControl.Height && cellHostedControl.Height > 0)
                {
                    cellTextScreenRectangle.Y += (cellTextScreenRectangle.Height - cellHostedControl.Height) / 2;
                    cellTextScreenRectangle.Height = cellHostedControl.Height;
                }
                cellHostedControl.Location = new Point(cellTextScreenRectangle.X, cellTextScreenRectangle.Y - 2);
            }
        }

        /// <summary>
        /// Moves the hover highlight during drag over. A previously hovered node gets its hover
        /// flag cleared and the odd style back; the node under the pointer gets the hover flag and
        /// style. Both are repainted. A null node simply clears the tracked node.
        /// </summary>
        public void SetDragOverHoverStyle(DragEventArgs e)
        {
            DBTreeListViewNode node = GetTreeViewNodeAt(e.X, e.Y);
            if (m_lastNodeHover != null)
            {
                if (node != m_lastNodeHover)
                {
                    m_lastNodeHover.ModifyStyleItem(ElementStyleEn.Hover, false, true);
                    m_lastNodeHover.Style = styleOdd;
                    m_lastNodeHover.Invalidate();
                }
            }
            m_lastNodeHover = node;

            if (m_lastNodeHover != null)
            {
                m_lastNodeHover.ModifyStyleItem(ElementStyleEn.Hover, true, true);
                m_lastNodeHover.Style = styleHover;
                m_lastNodeHover.Invalidate();
            }
        }

        /// <summary>
        /// Removes the drag hover highlight after a drop and forgets the node.
        /// </summary>
        public void SetDragDropHoverStyle()
        {
            if (m_lastNodeHover == null)
            {
                return;
            }
            m_lastNodeHover.ModifyStyleItem(ElementStyleEn.Hover, false, true);
            m_lastNodeHover.Style = styleOdd;
            m_lastNodeHover.Invalidate();
            m_lastNodeHover = null;
        }

        /// <summary>
        /// Records, for each node that has children and a non-empty name, whether it is collapsed,
        /// keyed by its '|'-separated full path. Recursion does not go below nodes without a name.
        /// When paths repeat, the first entry wins. CollapseNodes reads this map back.
        /// </summary>
        public Dictionary<string, bool> GetCollapsedNodes(bool removeEvilChars = false)
        {
            Dictionary<string, bool> nodeList = new Dictionary<string, bool>();
            NodeCollection nodeCollection = this.Nodes;

            lock (m_enumeratorLock)
            {
                foreach (DBTreeListViewNode node in nodeCollection)
                {
                    if (node.HasChildNodes && node.Name.Length != 0)
                    {
                        String path = node.FullPath;
                        if (!nodeList.ContainsKey(path))
                        {
                            nodeList.Add(path, !node.Expanded);
                        }
                        if (node.Nodes.Count > 0)
                        {
                            GetCollapsedNodes(node.Nodes, ref nodeList, removeEvilChars);
                        }
                    }
                }
            }
            return nodeList;
        }

        private void GetCollapsedNodes(NodeCollection nodeCollection, ref Dictionary<string, bool> nodeList, bool removeEvilChars)
        {
            if (nodeCollection == null ||
                nodeCollection.Count == 0)
            {
                return;
            }

            foreach (DBTreeListViewNode node in nodeCollection)
            {
                if (node.HasChildNodes && node.Name.Length != 0)
                {
                    String path = node.FullPath;
                    if (!nodeList.ContainsKey(path))
                    {
                        nodeList.Add(path, !node.Expanded);
                    }
                    if (node.Nodes.Count > 0)
                    {
                        GetCollapsedNodes(node.Nodes, ref nodeList, removeEvilChars);
                    }
                }
            }
        }

        /// <summary>
        /// Restores expansion state from a GetCollapsedNodes map, starting at the roots. A node
        /// whose path is missing from the map is left as it is, and its children are not visited. A
        /// null map does nothing.
        /// </summary>
        public void CollapseNodes(Dictionary<string, bool> nodeList)
        {
            if (nodeList == null)
            {
                return;
            }

            lock (m_enumeratorLock)
            {
                NodeCollection nodeCollection = this.Nodes;
                foreach (DBTreeListViewNode node in nodeCollection)
                {
                    bool collapse = false;
                    if (nodeList.TryGetValue(node.FullPath, out collapse))
                    {
                        if (collapse)
                        {
                            node.Collapse();
                        }
                        else
                        {
                            node.Expand();
                        }
                        if (node.Nodes.Count > 0)
                        {
                            CollapseNodes(node.Nodes, nodeList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursive part of CollapseNodes; it takes the re-entrant lock again at each level.
        /// </summary>
        private void CollapseNodes(NodeCollection nodeCollection, Dictionary<string, bool> nodeList)
        {
            if (nodeList == null)
            {
                return;
            }
            lock (m_enumeratorLock)
            {
                foreach (DBTreeListViewNode node in nodeCollection)
                {
                    bool collapse = false;
                    if (nodeList.TryGetValue(node.FullPath, out collapse))
                    {
                        if (collapse)
                        {
                            node.Collapse();
                        }
                        else
                        {
                            node.Expand();
                        }
                        if (node.Nodes.Count > 0)
                        {
                            CollapseNodes(node.Nodes, nodeList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects every visible node of the type in the subtree whose SelectGroupID equals
        /// selectGroupID, starting with node itself.
        /// </summary>
        public void SelectNodes(DBTreeListViewNode node, uint type, uint selectGroupID)
        {
            if (node == null)
            {
                return;
            }

            if (node.IsType(type) && node.SelectGroupID == selectGroupID && node.Visible)
            {
                node.Selected = true;
            }

            lock (m_enumeratorLock)
            {
                foreach (DBTreeListViewNode node2 in node.Nodes)
                {
                    SelectNodes(node2, type, selectGroupID);
                }
            }
        }

        /// <summary>
        /// Replaces the selection. It deselects the current nodes with notifications suspended,
        /// adds the given nodes, then raises selectionChanged once. nodes must not be null.
        /// </summary>
        public void SelectNodes(List<DBTreeListViewNode> nodes)
        {
            m_selectionChangedSuspended = true;
            var nodeList = new List<DBTreeListViewNode>();
            foreach (DBTreeListViewNode node in this.SelectedNodes)
            {
                if (node != null)
                {
                    nodeList.Add(node);
                }
            }

            foreach (DBTreeListViewNode node in nodeList)
            {
                node.Selected = false;
            }

            this.SelectedNodes.AddRange(nodes.ToArray());
            m_selectionChangedSuspended = false;
            SendSelectionChangedEvent();
        }

        /// <summary>
        /// Overloads funnel into the six-argument AddColumnHead with an absolute width. The
        /// label-only ones use DBProperty.Undefined, which ColumnProperties and
        /// GetColumnPropertyValue skip.
        /// </summary>
        public DevComponents.AdvTree.ColumnHeader AddColumnHead(String label, int labelWidth, bool isMaster = false, DevComponents.AdvTree.ColumnHeader columnHeader = null)
        {
            return AddColumnHead(DBProperty.Undefined, label, labelWidth, true, isMaster, columnHeader);
        }

        public DevComponents.AdvTree.ColumnHeader AddColumnHead(DBProperty property, String label, int labelWidth, bool isMaster = false, DevComponents.AdvTree.ColumnHeader columnHeader = null)
        {
            return AddColumnHead(property, label, labelWidth, true, isMaster, columnHeader);
        }

        /// <summary>A column that is not the master column, with the header given.</summary>
        public DevComponents.AdvTree.ColumnHeader AddColumnHead(DBProperty property, String label, int labelWidth, DevComponents.AdvTree.ColumnHeader headerTag)
        {
            return AddColumnHead(property, label, labelWidth, true, false, headerTag);
        }

        public DevComponents.AdvTree.ColumnHeader AddColumnHead(DBProperty property, String label, int labelWidth, bool labelAbsolute, bool isMaster)
        {
            return AddColumnHead(property, label, labelWidth, labelAbsolute, isMaster, null);
        }

        public DevComponents.AdvTree.ColumnHeader AddColumnHead(String label, int labelWidth, bool labelAbsolute, bool isMaster)
        {
            return AddColumnHead(DBProperty.Undefined, label, labelWidth, labelAbsolute, isMaster, null);
        }

        /// <summary>
        /// Adds a column under the Columns lock. It creates a header when none is given and sets
        /// its name and text to the label. The first column gets an 80 px minimum. Width is
        /// absolute or relative. It attaches a ColumnsDescriptor in Tag, or reuses one already
        /// there, setting its header, property and master flag; other descriptor fields keep their
        /// values.
        /// </summary>
        public DevComponents.AdvTree.ColumnHeader AddColumnHead(DBProperty property, String label, int labelWidth, bool labelAbsolute, bool isMaster, DevComponents.AdvTree.ColumnHeader columnHeader)
        {
            lock (Columns)
            {
                int colIndex = Columns.Count;
                if (columnHeader == null)
                {
                    columnHeader = new AdvTreeColumnHeader(colIndex, false);
                }

                columnHeader.Name = label;
                columnHeader.Text = label;

                if (colIndex == 0)
                {
                    columnHeader.MinimumWidth = 80;
                }
                if (labelAbsolute)
                {
                    columnHeader.Width.Absolute = labelWidth;
                }
                else
                {
                    columnHeader.Width.Relative = labelWidth;
                }
                columnHeader.CellsBackColor = IxdalinColors.IxdalinBlue25;

                ColumnsDescriptor kvp = columnHeader.Tag as ColumnsDescriptor;
                if (kvp == null)
                {
                    kvp = new ColumnsDescriptor();
                    columnHeader.Tag = kvp;
                }
                kvp.Header = columnHeader;
                kvp.Property = property;
                kvp.IsMaster = isMaster;
                Columns.Add(columnHeader);

                return columnHeader;
            }
        }

        /// <summary>
        /// Hit-tests X against the visible columns by adding absolute widths from the scroll
        /// offset. Widths 100 and 150 at scroll 0 put X 180 in the second column; X 100 falls in
        /// the first. group is true when Y lies in the first header row. afterLast is set for X
        /// past a visible last column.
        /// </summary>
        internal DevComponents.AdvTree.ColumnHeader FindHeader(int x, int y, out bool group, out bool afterLast)
        {
            afterLast = false;
            group = (y < HeaderRowHeight());
            int position = AutoScrollPosition.X;
            for (int i = 0; i < Columns.Count; i++)
            {
                if (!Columns[i].Visible)
                {
                    continue;
                }

                if (x >= position &&
                    x <= position + Columns[i].Width.Absolute)
                {
                    return Columns[i];
                }

                if (i == Columns.Count - 1 &&
                    x > position + Columns[i].Width.Absolute)
                {
                    afterLast = true;
                }
                position += Columns[i].Width.Absolute;
            }

            return null;
        }

        /// <summary>
        /// Scrolls back to the left edge before removing the column. An index at or past the column
        /// count is ignored.
        /// </summary>
        public void RemoveColumn(int column)
        {
            lock (Columns)
            {
                if (column >= Columns.Count)
                {
                    return;
                }
                AutoScrollPosition = new System.Drawing.Point(0, AutoScrollPosition.Y);

                Columns.RemoveAt(column);
            }
        }

        /// <summary>
        /// An index at or past the column count is ignored.
        /// </summary>
        public void SetColumnVisible(int column, bool visible)
        {
            if (column >= Columns.Count)
            {
                return;
            }
            Columns[column].Visible = visible;
        }

        /// <summary>
        /// Sets an absolute or relative width; an index at or past the count is ignored.
        /// </summary>
        public void SetColumnWidth(int column, int width, bool absolute)
        {
            if (column >= Columns.Count)
            {
                return;
            }
            if (absolute)
            {
                Columns[column].Width.Absolute = width;
            }
            else
            {
                Columns[column].Width.Relative = width;
            }
        }

        /// <summary>
        /// Auto-sizes only headers of the AdvTreeColumnHeader class; other headers are left as they
        /// are.
        /// </summary>
        public void AdjustToContent()
        {
            foreach (DevComponents.AdvTree.ColumnHeader header in Columns)
            {
                if (header is AdvTreeColumnHeader)
                {
                    (header as AdvTreeColumnHeader).AutoSize(true);
                }
            }
        }

        /// <summary>
        /// Under the lock, inserts the node at index, or appends it when index is negative or past
        /// the end, then registers it in the name and ID indexes. refresh chooses a full Refresh or
        /// just a style update, done outside the lock. The source-object map is filled by the
        /// AfterNodeInsert handler.
        /// </summary>
        public DBTreeListViewNode AddNode(DBTreeListViewNode parentNode, DBTreeListViewNode node, bool refresh = true, int index = -1)
        {
            lock (m_enumeratorLock)
            {
                NodeCollection collection = parentNode != null ? parentNode.Nodes : Nodes;
                if (index < 0 || index >= collection.Count)
                {
                    collection.Add(node);
                }
                else
                {
                    collection.Insert(index, node);
                }
                UpdateNodeInDict(m_nodesByName, node, node.Name);
                UpdateNodeInDict(m_nodesByID, node, node.ID);
            }

            if (refresh)
            {
                node.Refresh();
            }
            else
            {
                node.UpdateNodeStyle();
            }

            return node;
        }

        /// <summary>
        /// Moves a node between index lists. It removes the node from the list under oldID, if
        /// given, and adds it once to the list under newId, creating that list if needed. Empty
        /// keys are skipped, so nodes without an ID or name stay unindexed. A list emptied here
        /// stays in the dictionary.
        /// </summary>
        private void UpdateNodeInDict(ConcurrentDictionary<String, List<DBTreeListViewNode>> dict, DBTreeListViewNode node, String newId, String oldID = null)
        {
            if (node == null)
            {
                return;
            }

            if (!String.IsNullOrEmpty(oldID))
            {
                List<DBTreeListViewNode> prevList = null;

                if (dict.TryGetValue(oldID, out prevList))
                {
                    if (prevList.Contains(node))
                    {
                        prevList.Remove(node);
                    }
                }
            }
            if (!String.IsNullOrEmpty(newId))
            {
                List<DBTreeListViewNode> newList;
                if (!dict.TryGetValue(newId, out newList))
                {
                    newList = new List<DBTreeListViewNode>();
                    dict.TryAdd(newId, newList);
                }
                if (!newList.Contains(node))
                {
                    newList.Add(node);
                }
            }
        }

        /// <summary>
        /// Call after changing a node's ID, passing the previous ID, so ID lookups find it under
        /// the new one.
        /// </summary>
        public void UpdateNodeCacheById(DBTreeListViewNode node, String oldID)
        {
            UpdateNodeInDict(m_nodesByID, node, node.ID, oldID);
        }

        /// <summary>
        /// Root-level counterpart of AddNode with an explicit position.
        /// </summary>
        public DBTreeListViewNode InsertNode(int index, DBTreeListViewNode node, bool refresh = true)
        {
            lock (m_enumeratorLock)
            {
                Nodes.Insert(index, node);
                UpdateNodeInDict(m_nodesByName, node, node.Name);
                UpdateNodeInDict(m_nodesByID, node, node.ID);
            }

            if (refresh)
            {
                node.Refresh();
            }
            else
            {
                node.UpdateNodeStyle();
            }

            return node;
        }

        /// <summary>
        /// Moves a node under a new parent directly, without the lock and without touching the
        /// indexes; node must have a parent.
        /// </summary>
        public void MoveNode(DevComponents.AdvTree.Node node, DevComponents.AdvTree.Node nodeDest)
        {
            node.Parent.Nodes.Remove(node);
            nodeDest.Nodes.Add(node);
        }

        /// <summary>
        /// Finds or creates a chain of nodes for a '|'-separated path below parent. Each level
        /// matches on both type and name; a match recurses into the rest of the path, and a match
        /// on the last part is returned. If a level has no match, every remaining part is created
        /// as a new chain with the given type and image. An empty path returns parent.
        /// </summary>
        public DBTreeListViewNode CreateNode(DBTreeListViewNode parent, String path, uint type, int imageIndex)
        {
            DBTreeListViewNode match = null;
            if (path == null || path.Length == 0)
            {
                return parent;
            }

            lock (m_enumeratorLock)
            {
                String[] parts = path.Split("|".ToCharArray());
                NodeCollection nodes = null;
                if (parent == null)
                {
                    nodes = Nodes;
                }
                else
                {
                    nodes = parent.Nodes;
                }

                if (nodes != null)
                {
                    // sub nodes
                    foreach (DBTreeListViewNode node in nodes)
                    {
                        if (node.Type == type && node.Name == parts[0])
                        {
                            if (parts.Length > 1)
                            {
                                return CreateNode(node, path.Substring(path.IndexOf("|") + 1), type, imageIndex);
                            }
                            else
                            {
                                // found node, this is the last item on the path
                                match = node;
                                break;
                            }
                        }
                    }
                }

                // add sub nodes we don't have
                if (match == null)
                {
                    // Creation example: 'Site|Floor' with no matching Site under parent adds Site,
                    // then Floor under it, and returns Floor.
                    DBTreeListViewNode currentNode = parent;
                    foreach (String part in parts)
                    {
                        match = AddNode(currentNode, new DBTreeListViewNode(part, type))?.DbNode();
                        match.ImageIndex = imageIndex;
                        currentNode = match;
                    }
                }
            }
            return match;
        }

        /// <summary>
        /// Rebinds a node from one source object to another and moves its map entry to the new
        /// object. Nothing happens when oldDev is null or has no node.
        /// </summary>
        protected void Replace(IDevice oldDev, IDevice newDev)
        {
            if (oldDev == null)
            {
                return;
            }
            DBTreeListViewNode node = GetNode(oldDev);
            if (node == null)
            {
                return;
            }
            m_nodeByDBSourceObject.Remove(oldDev);
            node.SetDataSource(newDev);
            m_nodeByDBSourceObject.Add(newDev, node);
        }

        /// <summary>
        /// Removes a node and all descendants. It unmaps its source object only if the map still
        /// points to this node, unbinds the data source, recurses over a copy of the children,
        /// clears style references, removes the node from the ID and name indexes (deleting emptied
        /// lists), and finally deselects and detaches it under the lock.
        /// </summary>
        public void RemoveNode(DevComponents.AdvTree.Node node)
        {
            DBTreeListViewNode dbNode = node as DBTreeListViewNode;
            if (dbNode != null)
            {
                var source = dbNode.DBSourceObject;
                DBTreeListViewNode mapped;
                if (source != null && m_nodeByDBSourceObject.TryGetValue(source, out mapped) && mapped == dbNode)
                {
                    m_nodeByDBSourceObject.Remove(source);
                }
                dbNode.UnsetDataSource();          
            }
            // The children are copied first, because each recursive call detaches a child from
            // this same collection.
            if (node.Nodes.Count > 0)
            {
                DevComponents.AdvTree.Node[] nodes = new DevComponents.AdvTree.Node[node.Nodes.Count];
                node.Nodes.CopyTo(nodes, 0);
                foreach (DevComponents.AdvTree.Node childNode in nodes)
                {
                    RemoveNode(childNode);
                }
            }

            // Style references are cleared so the removed node and its cells no longer point at
            // the shared style objects.
            node.Style = null;
            node.StyleExpanded = null;
            node.StyleMouseOver = null;
            node.StyleSelected = null;

            foreach (Cell cell in node.Cells)
            {
                cell.StyleDisabled = null;
                cell.StyleMouseDown = null;
                cell.StyleMouseOver = null;
                cell.StyleNormal = null;
                cell.StyleMouseOver = null;
                cell.StyleSelected = null;
            }

            lock (m_enumeratorLock)
            {
                DBTreeListViewNode treeNode = (DBTreeListViewNode)node;
                if (treeNode != null)
                {
                    if (!String.IsNullOrEmpty(treeNode.ID))
                    {
                        List<DBTreeListViewNode> list = null;
                        if (m_nodesByID.TryGetValue(treeNode.ID, out list))
                        {
                            if (list != null && list.Contains(treeNode))
                            {
                                list.Remove(treeNode);
                            }
                            if (list == null || list.Count == 0)
                            {
                                m_nodesByID.TryRemove(treeNode.ID, out list);
                            }
                        }
                    }
                    if (!String.IsNullOrEmpty(treeNode.Name))
                    {
                        List<DBTreeListViewNode> nameNodes = null;
                        if (m_nodesByName.TryGetValue(treeNode.Name, out nameNodes))
                        {
                            if (nameNodes != null && nameNodes.Contains(treeNode))
                            {
                                nameNodes.Remove(treeNode);
                            }
                            if (nameNodes == null || nameNodes.Count == 0)
                            {
                                m_nodesByName.TryRemove(treeNode.Name, out nameNodes);
                            }
                        }
                    }
                }

                if (node.Parent != null)
                {
                    if(node.Parent.Nodes.Contains(node))
                    {
                        // Deselects before detaching so the selection does not keep a node that
                        // has left the tree.
                        DeselectNode(node, eTreeAction.Collapse);
                        node.Parent.Nodes.Remove(node);
                    }
                }
                else
                {
                    if(Nodes.Contains(node))
                    {
                        DeselectNode(node, eTreeAction.Collapse);
                        Nodes.Remove(node);
                    }
                }
            }

        }

        /// <summary>
        /// Removes every child of node inside a paint-suspension block. The children are
        /// snapshotted under the lock, then removed outside it. Does nothing when node is null, the
        /// control is disposed, or its handle does not exist yet.
        /// </summary>
        public void RemoveChildNodes(DBTreeListViewNode node)
        {
            if (node == null || IsDisposed || !IsHandleCreated)
            {
                return;
            }

            ManagedBeginUpdate();
            ArrayList nodeCollection = new ArrayList();
            IEnumerator nodeEnum = node.Nodes.GetEnumerator();
            lock (m_enumeratorLock)
            {
                while (nodeEnum.MoveNext())
                {
                    DBTreeListViewNode treeNode = (DBTreeListViewNode)nodeEnum.Current;
                    if (treeNode != null)
                    {
                        nodeCollection.Add(treeNode);
                    }
                }
            }
            nodeEnum = nodeCollection.GetEnumerator();
            while (nodeEnum.MoveNext())
            {
                DBTreeListViewNode treeNode = (DBTreeListViewNode)nodeEnum.Current;
                RemoveNode(treeNode);
            }
            ManagedEndUpdate();
        }

        /// <summary>
        /// Empties the tree with painting suspended and ReloadFlag set. It clears the selection,
        /// removes and disposes each root (RemoveNode handles descendants), then clears all three
        /// lookup tables. After one second it forces a garbage collection of each generation on a
        /// thread-pool task. Does nothing when disposed or without a handle.
        /// </summary>
        public void ClearTree()
        {
            if (IsDisposed || !IsHandleCreated)
            {
                return;
            }
            
            ManagedBeginUpdate();

            // While reloading, the insert and remove handlers' MarkOddEven calls return at once,
            // so the teardown is not slowed by per-node restyling.
            ReloadFlag = true;
            lock (m_enumeratorLock)
            {
                if (Nodes.Count > 0)
                {
                    if(SelectedNodes!=null)
                    {
                        SelectedNodes.Clear();
                    }
                    Node[] nodes = new Node[Nodes.Count];
                    Nodes.CopyTo(nodes, 0);
                    foreach (DevComponents.AdvTree.Node childNode in nodes)
                    {
                        RemoveNode(childNode);
                        DBTreeListViewNode child = childNode as DBTreeListViewNode;
                        if (child != null)
                            child.Dispose();
                        else
                            childNode.Dispose();
                    }
                }
            }
            m_nodeByDBSourceObject.Clear();
            m_nodesByID.Clear();
            m_nodesByName.Clear();
            ReloadFlag = false;

            ManagedEndUpdate();

            Task.Delay(1000).ContinueWith(r =>
            {
                GC.Collect(0, GCCollectionMode.Forced, true);
                GC.Collect(1, GCCollectionMode.Forced, true);
                GC.Collect(2, GCCollectionMode.Forced, true);
            });
        }

        /// <summary>
        /// Reload marker. Clearing it recomputes m_nodesToSet from the current height, so a 300 px
        /// tall tree gives 25.
        /// </summary>
        internal bool ReloadFlag
        {
            get
            {
                return m_realod;
            }
            set
            {
                m_realod = value;
                if (!m_realod)
                {
                    m_nodesToSet = Math.Ceiling(Height / 12.0);                    
                }
            }
        }


        public void ClearColumns()
        {
            Columns.Clear();
        }

        /// <summary>
        /// Sorts by the first column that has a sort direction, keeping or toggling it. With no
        /// sorted column it only renews the odd/even marks.
        /// </summary>
        public void SortNodes(NodeCollection nodes, bool keepSortDirection)
        {
            foreach (DevComponents.AdvTree.ColumnHeader header in Columns)
            {
                if (header.SortDirection != eSortDirection.None)
                {
                   SortNodes(header, nodes, keepSortDirection);
                   return;
                }
            }
            MarkOddEven();
        }

        /// <summary>
        /// Sorts with the header's own logic, only for headers whose type is exactly
        /// AdvTreeColumnHeader. Unless keepSortDirection is set, the direction toggles between
        /// ascending and descending, and a header with no direction starts at ascending.
        /// </summary>
        public void SortNodes(DevComponents.AdvTree.ColumnHeader columnHeader, NodeCollection nodes, bool keepSortDirection)
        {
            if (columnHeader.GetType() != typeof(AdvTreeColumnHeader))
            {
                return;
            }

            if (!keepSortDirection)
            {
                switch (columnHeader.SortDirection)
                {
                    case eSortDirection.Descending:
                        columnHeader.SortDirection = eSortDirection.Ascending;
                        break;
                    case eSortDirection.Ascending:
                        columnHeader.SortDirection = eSortDirection.Descending;
                        break;
                    default:
                        columnHeader.SortDirection = eSortDirection.Ascending;
                        break;
                }
            }
            (columnHeader as AdvTreeColumnHeader).SortNodes(nodes);
            MarkOddEven();
        }

        /// <summary>
        /// Raises treeFiltered with the given count; Filter passes -1.
        /// </summary>
        protected void SendFilterEvent(int visible)
        {
            if(treeFiltered!=null)
            {
                treeFiltered(visible);
            }
        }

        /// <summary>
        /// Expression callback that only validates filter text. A constant is accepted when it is
        /// 'projectname' or a known property name; otherwise FastExpressionException is thrown. A
        /// function counts as valid only when it is listed in SupportedFunctions. Every value
        /// evaluates to '0', since only validity matters.
        /// </summary>
        public class ExpressionChecker : IFastExpressionProvider, RcppTools.IReflectionAware
        {
            public const string ProjectName = "projectname";
            public bool IsValid = false;
            public string TranslationID;
            protected Type m_type = null;

            public ExpressionChecker(Type type)
            {
                this.m_type = type;
            }
            public virtual string EvaluateConstant(string name)
            {
                bool ok = name == ProjectName || PropertySolver.GetItemByName(name) != null;
                if (!ok)
                    throw new Britetec.VidosLite.ConfigManager.DynLayout.FastExpressionException("Property not found");
                IsValid = true;
                return "0";
            }
            public virtual string EvaluateFunction(string name, string body)
            {
                // Each function call overwrites IsValid, so the last function evaluated decides
                // the result; a valid constant only ever sets it to true.
                IsValid = SupportedFunctions.Contains(name);               
                return "0";
            }
        }

        /// <summary>
        /// Evaluates filter expressions against one target object. Property constants and supported
        /// functions read the property's values from that object. Unknown names give '0' instead of
        /// throwing.
        /// </summary>
        public class ExpressionSolver : ExpressionChecker
        {
            public const string Device = "Device";
            static char[] splitter = { ',' };
            private object m_target = null;
            public ExpressionSolver(object target) : base(target.GetType())
            {
                this.m_target = target;
            }
            public override string EvaluateConstant(string name)
            {
                object val = null;
                var prop = PropertySolver.GetItemByName(name);
                if (prop != null)
                {
                    val = prop.GetValues(m_target).FirstOrDefault();
                    // An empty or '0' first value still counts as true when any value of the
                    // property matches as a boolean; booleans are returned as '1' or '0'.
                    if (val == null || val.ToString() == "0")
                    {
                        if (prop.IsAnyBoolMatching(m_target))
                        {
                            val = true;
                        }
                    }
                }

                if (val == null)
                    return "0";

                if (val is bool)
                {
                    return Convert.ToBoolean(val) ? "1" : "0";
                }
                return val.ToString();
            }

            /// <summary>
            /// For supported functions, the first argument names a property whose values are
            /// lowercased; if it names no property, the argument text itself is the value. The
            /// second argument is lowercased and stripped of surrounding quotes. contains(name,
            /// "Lobby") gives '1' when some name value contains 'lobby'. A wrong argument count or
            /// empty pattern gives '0'; unsupported names fall back to the checker.
            /// </summary>
            public override string EvaluateFunction(string name, string body)
            {
                var args = StringTools.SplitAndTrim(body, splitter);
                IEnumerable<string> b = null;
                if (SupportedFunctions.Contains(name))
                {
                    try
                    {
                        var a = PropertySolver.GetItemByName(args[0]);
                        if(a!=null)
                        {
                            b = a.GetValues(m_target);
                            b = b.Select(p => p.ToLower());
                        }
                    }
                    catch 
                    { 

                    }

                    // Checked after the property lookup, so exceptions from a malformed first
                    // argument are swallowed before this guard returns '0'.
                    if (args.Length != 2 || String.IsNullOrEmpty(args[1]))
                    {
                        return "0";
                    }

                    args[1] = args[1].ToLower();
                    args[1] = args[1].TrimStart(new char[] { '\"' });
                    args[1] = args[1].TrimEnd(new char[] { '\"' });

                    if(b == null)
                    {
                        b = new string[] { args[0].ToLower() };
                    }

                    foreach(var s in b)
                    { 
                        switch (name)
                        {
                            case "contains":
                                if (s.Contains(args[1]))
                                {
                                    return "1";
                                }
                                break;
                            case "startsWith":
                                if (s.StartsWith(args[1]))
                                {
                                    return "1";
                                }
                                break;
                            case "endsWith":
                                if (s.EndsWith(args[1]))
                                {
                                    return "1";
                                }
                                break;
                        }
                    }
                    return "0";
                }

                return base.EvaluateFunction(name, body);
            }
        }


        /// <summary>
        /// Applies filter text to the tree. Parsed property terms are stored on the filter control.
        /// Text containing an expression character is test-parsed; a valid parse shows all nodes
        /// and then hides non-matching ones through FilterAS. Plain text runs the recursive Filter
        /// on each root. Afterwards it fills cell text for about one screen of visible roots,
        /// raises treeFiltered, and can scroll to the top and focus the filter.
        /// </summary>
        public void Filter(FilterControl filter, string text, bool scroll)
        {

            ExpressionChecker checker = null;

            // Stored before the empty-tree return, so header painting and focus checks use this
            // filter even when there are no nodes.
            m_filter = filter;

            PropertySolver.PropertyItem[] expr = Britetec.VidosLite.ConfigManager.DBControls.PropertySolver.GetExpression(text);
            filter.LastProperties = expr;

            if (Nodes == null || Nodes.Count == 0)
            {
                return;
            }

            bool showErrorParentNodes = false;
            // Selection handling is suppressed while visibility changes remove selected nodes; the
            // flag is cleared again before the final selection check.
            LockSelectedIndexChangedEvent = true;
            int selectedNodesBefore = this.SelectedNodes.Count;

            if (!String.IsNullOrEmpty(text))
            {
                checker = new ExpressionChecker(typeof(IRootAutocompleteFilter));
                // find out whether we filter by expression
                if (text.Any(c => fastExp.Contains(c)))
                {
                    var provider = new Britetec.VidosLite.ConfigManager.DynLayout.FastExpression(checker);
                    try
                    {
                        provider.Evaluate(text);
                        // Only a parse that reaches a known constant or a supported function marks
                        // the text as an expression; a parse error is logged and the text is then
                        // filtered as plain text.
                        showErrorParentNodes = checker.IsValid;
                    }
                    catch (Britetec.VidosLite.ConfigManager.DynLayout.FastExpressionException ex)
                    {
                        Logging.CmLog.Log(Logging.LoggingCategory.System, "DBTreeListView.Filter.FilterExpression.Parse: " + ex.Message);
                    }
                }
            }

            // Empty text, or a checker carrying a translation ID, counts as no filter, and every
            // node is made visible again.
            bool noText = String.IsNullOrEmpty(text) || (checker != null && !String.IsNullOrEmpty(checker.TranslationID));
            // display all nodes if search string is empty
            if (noText || showErrorParentNodes)
            {
                lock (m_enumeratorLock)
                {
                    foreach (Node node in Nodes)
                    {
                        SetVisibility(true, node);
                    }
                }
            }

            // Filtering runs only while no translation ID is set; FilterAS handles expressions,
            // and the recursive Filter handles plain text.
            if (checker == null || checker.TranslationID==null)
            {
                if (showErrorParentNodes)
                {
                    FilterAS(text, Nodes);
                }
                else if (!String.IsNullOrEmpty(text))
                {
                    bool selectionChange = false;
                    lock (m_enumeratorLock)
                    {
                        foreach (Node node in Nodes)
                        {
                            // Each root is filtered under the lock; selectionChange records
                            // whether hidden selected nodes were dropped, so one notification
                            // follows.
                            Filter(text, node, ref selectionChange, expr);
                        }
                        
                    }
                    if(selectionChange)
                    {
                        SendSelectionChangedEvent();
                    }
                }
            }
            int rowHeight = Nodes[0].Bounds.Height;
            if (rowHeight == 0)
            {
                rowHeight = 16;
            }

            // Rows per screen from the first root's height, or 16 px when it has none yet. A 480
            // px tree gives 30, so about 30 visible roots with empty text get their cells filled.
            int visible = Height / rowHeight;

            foreach (Node node in Nodes)
            {
                if (node.IsVisible)
                {
                    if (String.IsNullOrEmpty(node.Text))
                    {
                        node.DbNode().UpdateAdvTreeCells();
                    }
                    // The post-decrement lets the loop process one node past the count before it
                    // stops.
                    if (visible-- <= 0)
                        break;
                }
            }

            SendFilterEvent(-1);
            LockSelectedIndexChangedEvent = false;
            if (scroll)
            {
                AutoScrollPosition = new System.Drawing.Point(0, 0);
            }

            // Raises the selection handler when filtering changed the number of selected nodes.
            if (selectedNodesBefore != this.SelectedNodes.Count)
            {
                OnSelectionChanged(this, new EventArgs());
            }
            if (scroll)
            {
                filter.SetFocus();
            }
        }

        /// <summary>
        /// Cache for MissingProperties, built on first use from the columns present at that time.
        /// </summary>
        private List<DBProperty> m_missingProperties;

        /// <summary>
        /// Every property value that has no column carrying it. GetCellsText searches these too, so
        /// filtering matches data that is not shown.
        /// </summary>
        private List<DBProperty> MissingProperties {
            get {
                if (m_missingProperties == null) {
                    m_missingProperties = new List<DBProperty>();
                    foreach (DBProperty property in Enum.GetValues(typeof(DBProperty))) {
                        bool missingValue = true;
                        foreach (DevComponents.AdvTree.ColumnHeader header in this.Columns) {
                            ColumnsDescriptor desc = header.Tag as ColumnsDescriptor;
                            if (desc != null)
                            {
                                if (desc.Property == property)
                                {
                                    missingValue = false;
                                    break;
                                }
                            }
                        }
                        if (missingValue) {
                            m_missingProperties.Add(property);
                        }
                    }
                }
                return m_missingProperties;
            }
        }
        /// <summary>
        /// Yields the texts searched for a node: each cell's text, then, for nodes with a source
        /// object, the non-empty values of properties that have no column. Other node classes yield
        /// their raw cell texts, nulls included.
        /// </summary>
        private IEnumerable<string> GetCellsText(Node node)
        {
            if (node is DBTreeListViewNode)
            {
                for (int cell = 0; cell < (node as DBTreeListViewNode)?.CellCount; cell++)
                {
                    var txt = (node as DBTreeListViewNode).GetCellInfo(cell).Text;
                    if (txt != null)
                    {
                        yield return txt;
                    }
                }

                var dev = (node as DBTreeListViewNode)?.DBSourceObject;
                if (dev != null) {
                    foreach (DBProperty property in MissingProperties) {
                        var fVal = GetColumnPropertyValue(dev, property);
                        if (!String.IsNullOrEmpty(fVal)) {
                            yield return fVal;
                        }
                    }
                }
            }
            else
            {
                foreach (Cell child in node.Cells)
                {
                    yield return child.Text;
                }
            }
        }
        /// <summary>
        /// A node matches when the text occurs, ignoring case, in any searched text or in auxiliary
        /// data, when the device URL lies in an IP range term, or when the property terms evaluate
        /// true for the node and its device. Depending on the setting, a match shows the whole
        /// subtree; otherwise children are filtered and the node stays visible if it or a
        /// descendant matched.
        /// </summary>
        protected bool Filter(string text, Node node, ref bool selectionChange, PropertySolver.PropertyItem[] items)
        {
            bool found = false;

            foreach (string cellText in GetCellsText(node)) {
                // Invariant-culture, case-insensitive substring search; the first matching text
                // ends the scan.
                if (cellText.IndexOf(text, 0, StringComparison.InvariantCultureIgnoreCase) >= 0) {
                    found = true;
                    break;
                }
            }

            if (!found && SCDeviceContainStringInAuxData(text, node, items))
            {
                found = true;
            }

            var n = node.DbNode();
            if (!found && n != null)
            {
                var dev = n.DBSourceObject;
                if (dev != null)
                {
                    // IP range terms are tried only for nodes with a source object; the first
                    // range containing the device's URL ends the loop.
                    foreach(var ipr in items.Where(i => i.IsIpRange))
                    {
                        found |= OnvifDiscoveryUnicast.BelongsToRange(ipr.Text, dev.URL);
                        if (found)
                            break;
                    }
                }
                if (!found)
                    found = PropertySolver.Evaluate(items, new object[] { node, dev });
            }

            // With the setting on, a matching node's children are not filtered and are all shown;
            // otherwise each child is filtered and can make its parent visible.
            if (found && Settings.Settings.ShowChildNodesOnMatch)
            {
                SetVisibility(true, node);
            }
            else
            {
                foreach (Node child in node.Nodes)
                {
                    if (Filter(text, child, ref selectionChange, items))
                    {
                        found = true;
                    }
                }
                node.Visible = found;
            }           
            // A selected node that ended up hidden is removed from the selection, and
            // selectionChange tells Filter to republish it.
            if (node.IsSelected && node.IsVisible == false && this.SelectedNodes.Contains(node)) {
                this.SelectedNodes.Remove(node);
                selectionChange = true;
            }
            return found;
        }

        /// <summary>
        /// Per-node expression test for derived views; the base matches no node.
        /// </summary>
        protected virtual bool FilterAS(string expression, DBTreeListViewNode node)
        {
            return false;
        }

        /// <summary>
        /// Applies FilterAS depth first. A node that does not match is kept when a descendant
        /// matches, otherwise it is hidden. Matching nodes with children are expanded. Nodes are
        /// never made visible here, which is why Filter first shows all nodes.
        /// </summary>
        private bool FilterAS(string expression, NodeCollection nodes)
        {
            bool parentVisible = true;
            bool found = false;
            lock (m_enumeratorLock)
            {
                foreach (Node node in nodes)
                {
                    bool result = FilterAS(expression, node.DbNode());
                    // Children are searched only when the node itself did not match, so a matching
                    // node keeps its whole subtree as it was.
                    if (!result && node.HasChildNodes)
                    {
                        result = FilterAS(expression, node.Nodes);
                    }

                    if (!result)
                    {
                        node.Visible = false;
                    }
                    if (result && parentVisible &&
                        node.HasChildNodes)
                    {
                        node.Expand();
                    }
                    found |= result;
                }
            }
            return found;
        }

        /// <summary>
        /// Consults the optional veto; with none set, every device is allowed.
        /// </summary>
        protected bool AddDevicePermitted(IDevice device)
        {
            if (addDevicePermitted == null)
            {
                return true;
            }
            return addDevicePermitted(device);
        }

        /// <summary>
        /// True when no node anywhere is expanded. With displayedNodesOnly, nodes that are not
        /// displayed are treated as collapsed, and their subtrees are not checked.
        /// </summary>
        public bool AllNodesCollapsed(bool displayedNodesOnly)
        {
            NodeCollection nodes = Nodes;
            lock (m_enumeratorLock)
            {
                foreach (DBTreeListViewNode node in nodes)
                {
                    if (!AllNodesCollapsed(node, displayedNodesOnly))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private bool AllNodesCollapsed(DBTreeListViewNode node, bool displayedNodesOnly)
        {
            if (displayedNodesOnly && !node.IsDisplayed)
            {
                return true;
            }
            if (node.Expanded)
            {
                return false;
            }

            if (node.Nodes.Count > 0)
            {
                foreach (DBTreeListViewNode childNode in node.Nodes)
                {
                    if (!AllNodesCollapsed(childNode, displayedNodesOnly))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Splits text on spaces and keeps tokens of two or more characters, plus integer tokens. A
        /// lone '7' survives while a lone letter is dropped, and a token like '42' is added twice,
        /// once for each rule.
        /// </summary>
        private string[] GetSerchList(string text)
        {
            var tokens = text.Split(" ".ToCharArray()).Where(s => !String.IsNullOrEmpty(s));
            var result = new List<string>();
            foreach (string token in tokens)
            {
                if (token.Length >= 2)
                {
                    result.Add(token);
                }
                int val;
                if (Int32.TryParse(token, out val))
                {
                    result.Add(token);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Search of device data beyond the cells, for derived views; the base finds nothing.
        /// </summary>
        protected virtual bool SCDeviceContainStringInAuxData(string text, Node node, PropertySolver.PropertyItem[] items)
        {
            return false;
        }

        /// <summary>
        /// Decides whether a device's video inputs appear as their own nodes. For the listed
        /// platforms the answer is yes when capabilities report more than one input, or when the
        /// device has more than one camera.
        /// </summary>
        protected bool ShowVideoInputs(IDevice device)
        {
            #region Dev_Portal READONLY BUG FIXING
            switch (DeviceTypes.GetPlatformType(device))
            {
                case DTPlatform.CPP_ENC:
                case DTPlatform.CPP5:
                case DTPlatform.CPP6:
                case DTPlatform.CPP7:
                case DTPlatform.CPP7_3:
                case DTPlatform.CPP13:
                case DTPlatform.CPP14:
                case DTPlatform.CPP16:
                case DTPlatform.CPP15:
                    // Null capabilities count as a single input, so the camera count decides.
                    if (device.Capabilities == null || device.Capabilities.VideoInputCount <= 1)
                    {
                        if (device.Camera.Count() <= 1)
                        {
                            return false;
                        }
                    }
                    return true;
                default:
                    // Other platforms decide by device type. HxDvr needs more than one camera, the
                    // listed group always shows inputs, and every other type never does.
                    switch (device.Type)
                    {
                        case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.HxDvr:
                        {
                            return device.Camera.Count() > 1;
                        }
                        case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Hx2Dvr:
                        case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Hn2Dvr:
                        case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Hn2iDvr:
                        case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.H3Cpp:
                        case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.H3IDvr:
                        case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MultiDvr:
                        case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Mn2iDvr:
                        case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Mn2Dvr:
                        case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Mn3Dvr:
                            return true;
                        default:
                            return false;
                    }
            }
            #endregion
        }

        /// <summary>
        /// Nested paint suspension. Only the outermost call suspends layout and painting, so
        /// helpers such as ClearTree can run inside an outer update. Calls must be balanced with
        /// ManagedEndUpdate. With an outer update open, the count goes 1, 2, 1, and painting
        /// resumes only when it reaches 0.
        /// </summary>
        public void ManagedBeginUpdate()
        {
            m_beginEndUpdateCount++;
            if (m_beginEndUpdateCount == 1)
            {
                SuspendLayout();
                SuspendPaint = true;
                BeginUpdate();
            }
        }

        /// <summary>
        /// Resumes layout and painting only when the last open update ends.
        /// </summary>
        public void ManagedEndUpdate()
        {
            m_beginEndUpdateCount--;
            if (m_beginEndUpdateCount == 0)
            {
                ResumeLayout();
                SuspendPaint = false;
                EndUpdate();
            }
        }

        /// <summary>
        /// Walks the ancestors to the nearest device-type node and returns its device, taken from
        /// Tag or else the source object. Returns null when no device ancestor exists or that
        /// device belongs to the storage manager family.
        /// </summary>
        protected IDevice GetParentDevice(Node node)
        {
            DBTreeListViewNode nNode = node.Parent as DBTreeListViewNode;
            while (nNode != null)
            {
                if (nNode.IsType(SCTreeNodeType.Device))
                {
                    IDevice dev = (IDevice)nNode.Tag;
                    if (dev == null)
                    {
                        dev = nNode.DBSourceObject as IDevice;
                    }

                    // StorageManager has DvrType.Unknown, although it is a DVR - avoid the structure build up
                    if (dev != null && dev.IsStorageManagerFamily)
                    {
                        return null;
                    }

                    return dev;

                }
                nNode = nNode.Parent as DBTreeListViewNode;
            }
            return null;
        }

        /// <summary>
        /// Targets for a single node, built through the list overload.
        /// </summary>
        public IoTarget GetTargets(Node node, out string databaseID)
        {
            return GetTargets(new List<Node> { node }, out databaseID);
        }

        /// <summary>
        /// Targets for the current selection.
        /// </summary>
        protected virtual IoTarget GetTargets(out string databaseID)
        {
            return GetTargets(SelectedNodes, out databaseID);
        }

        /// <summary>
        /// Builds targets from the visible nodes in the list. A device node adds its device once,
        /// plus its parent device and matching camera as parents. A camera node adds the camera and
        /// sets the mode to VideoInputs; any other node sets Unknown. Among non-device nodes the
        /// last one decides, so a camera followed by a folder gives Unknown. The database ID is
        /// left empty.
        /// </summary>
        protected virtual IoTarget GetTargets(System.Collections.IList nodes, out string databaseID)
        {
            IoTarget targets = new IoTarget();

            databaseID = String.Empty;

            TargetMode targetMode = TargetMode.Devices;

            HashSet<IDevice> uniqueDevices = new HashSet<IDevice>();
            HashSet<ISubDevice> uniqueCameras = new HashSet<ISubDevice>();

            HashSet<IDevice> parentDevices = new HashSet<IDevice>();
            HashSet<ISubDevice> parentCameras = new HashSet<ISubDevice>();

            foreach (DBTreeListViewNode node in nodes)
            {
                // Hidden nodes, for example ones removed by filtering, never contribute to
                // targets.
                if (node.Visible)
                {
                    IDevice dev = node.DBSourceObject as IDevice;
                    ISubDevice cam = node.DBSourceObject as Camera;
                    if (dev != null)
                    {
                        if (!uniqueDevices.Contains(dev))
                        {
                            uniqueDevices.Add(dev);
                            AddParents(node, dev, parentDevices, parentCameras);
                        }
                    }
                    else if (cam != null)
                    {
                        uniqueCameras.Add(cam);
                        targetMode = TargetMode.VideoInputs;
                    }
                    else
                    {
                        targetMode = TargetMode.Unknown;
                    }
                }
            }
            if (uniqueDevices.Count > 0)
            {
                targets.Devices = targets.Devices.Concat(uniqueDevices);
            }
            if (uniqueCameras.Count > 0)
            {
                targets.Cameras = targets.Cameras.Concat(uniqueCameras);
            }

            AddParents(targets, parentDevices, parentCameras);

            targets.SelectionMode = targetMode;
            targets.Update();
            return targets;
        }

        /// <summary>
        /// Records the device's parent device once. When one of the parent's sub-devices is this
        /// device, it also records the camera stored under that key. Only the first device seen
        /// under a given parent contributes a camera, because later ones find the parent already
        /// recorded.
        /// </summary>
        protected void AddParents(DBTreeListViewNode node, IDevice device, HashSet<IDevice> parentDevices, HashSet<ISubDevice> parentCameras)
        {
            IDevice parentDevice = GetParentDevice(node);
            if (parentDevice != null && !parentDevices.Contains(parentDevice))
            {
                parentDevices.Add(parentDevice);

                foreach (var cam in parentDevice.SubDevices)
                {
                    if (cam.Value == device)
                    {
                        ISubDevice subDevice = null;
                        if (!parentDevice.TryGetCamera(cam.Key, out subDevice))
                        {
                            break;
                        }
                        parentCameras.Add(subDevice);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Assigns targets.Parents only when there is at least one parent device or camera.
        /// </summary>
        protected void AddParents(IoTarget targets, HashSet<IDevice> parentDevices, HashSet<ISubDevice> parentCameras)
        {
            if (parentDevices.Count > 0 || parentCameras.Count > 0)
            {
                targets.Parents = new IoTarget();
                if (parentDevices.Count > 0)
                {
                    targets.Parents.Devices = targets.Parents.Devices.Concat(parentDevices);
                }
                if (parentCameras.Count > 0)
                {
                    targets.Parents.Cameras = targets.Parents.Cameras.Concat(parentCameras);
                }
            }
        }

        /// <summary>
        /// Rebuilds targets from the current selection and raises selectionChanged, unless
        /// notifications are suspended for a bulk change.
        /// </summary>
        protected void SendSelectionChangedEvent()
        {
            if (m_selectionChangedSuspended)
            {
                return;
            }
            string databaseID;
            IoTarget targets = GetTargets(out databaseID);
            if (selectionChanged != null)
            {
                selectionChanged(targets, databaseID);
            }
        }

        /// <summary>
        /// Ends the start-up test timing before raising treeReloaded.
        /// </summary>
        protected void SendtreeReloaded()
        {
            TestProcessor.End(TPTestEn.StartApp);
            if (treeReloaded != null)
            {
                treeReloaded();
            }
        }

        /// <summary>
        /// Raised by SendColumSizeChanged with the sender it is given.
        /// </summary>
        public event EventHandler ColumnResized2;
        internal void SendColumSizeChanged(object sender)
        {
            if(ColumnResized2!=null)
            {
                ColumnResized2(sender, new EventArgs());
            }
        }

        /// <summary>
        /// Node whose tooltip is pending or showing. The mouse move handler sets it, the timer tick
        /// reads it, and HideNodeTooltip clears it.
        /// </summary>
        DBTreeListViewNode m_lastMouseOverNode = null;
        private System.Windows.Forms.Timer m_tooltipDisplayDelay = null;
        private SuperTooltip m_superTooltip;

        /// <summary>
        /// True if tooltip is enabled.
        /// </summary>
        private bool m_toolTipEnabled = false;

        /// <summary>
        /// For device nodes, builds the tooltip: error text under an Error title, then the warning
        /// (titled Warning only when there is no error), then the status text. The firmware message
        /// is added when the update is queued, or at or past waiting for reboot. Non-device nodes
        /// keep any tooltip set earlier.
        /// </summary>
        private void ShowNodeTooltip(DBTreeListViewNode node)
        {
            if (node == null)
            {
                return;
            }

            // device nodes
            if (node.DBSourceObject != null && node.DBSourceObject is IDevice)
            {
                IDevice dev = node.DBSourceObject as IDevice;
                string bodyText = "";
                string title = "";
                // Error and warning are joined by one line break; the status and firmware parts
                // each follow an empty line.
                if (dev.Error != null)
                {
                    bodyText = dev.Error;
                    title = tr("Error");
                }
                if (dev.Warning != null)
                {
                    if (!String.IsNullOrEmpty(bodyText))
                    {
                        bodyText += "\r\n";
                    }
                    bodyText += dev.Warning;
                    if (String.IsNullOrEmpty(title))
                    {
                        title = tr("Warning");
                    }
                }

                if (!String.IsNullOrEmpty(bodyText))
                {
                    bodyText += "\r\n\r\n";
                }
                // s_deviceStatus holds a text for every DeviceStatus value.
                bodyText += s_deviceStatus[dev.Status];
                if (dev.FirmwareUpdate.State >= FirmwareUpdateState.WaitingForReboot || dev.FirmwareUpdate.State == FirmwareUpdateState.Queued)
                {
                    if (!String.IsNullOrEmpty(bodyText))
                    {
                        bodyText += "\r\n\r\n";
                    }
                    bodyText += dev.FirmwareUpdate.StateMessage;
                }

                SetTooltipText(node, title, bodyText);
            }

            // tooltip can be null if the error check thread starts right before mouse enter happens on node. 
            if (node.IsVisible && node.TreeControl != null)
            {
                // Shown only for visible nodes still attached to a tree.
                node.NodeSuperTooltipProvider?.Show();
            }
            m_lastMouseOverNode = node;
        }

        /// <summary>
        /// Hides the tooltip of the last hovered node, if it has one, and forgets the node.
        /// </summary>
        private void HideNodeTooltip()
        {
            if (m_lastMouseOverNode != null)
            {
                if (m_lastMouseOverNode.NodeSuperTooltipProvider != null)
                {
                    m_lastMouseOverNode.NodeSuperTooltipProvider.Hide();
                }
                m_lastMouseOverNode = null;
            }
        }

        /// <summary>
        /// Fires once per hover: it stops itself, then shows the tooltip of the node recorded by
        /// the mouse move handler.
        /// </summary>
        private void TooltipDisplayDelay_Tick(object sender, EventArgs e)
        {
            m_tooltipDisplayDelay.Stop();

            if (m_lastMouseOverNode != null)
            {
                ShowNodeTooltip(m_lastMouseOverNode);
            }
        }

        /// <summary>
        /// Creates the node's tooltip provider on first non-empty content. The tooltip is updated
        /// only when header, body or image differ from what is already set. An empty body without
        /// an image removes the tooltip even if a header is given. Once a provider exists, bodyText
        /// must not be null.
        /// </summary>
        public void SetTooltipText(DBTreeListViewNode node, string headerText, string bodyText, Image img = null)
        {
            if (node.NodeSuperTooltipProvider == null)
            {
                if (String.IsNullOrEmpty(headerText) && String.IsNullOrEmpty(bodyText) && img == null)
                {
                    return;
                }
                node.NodeSuperTooltipProvider = new DBNodeSuperTooltipProvider(node);
            }

            SuperTooltipInfo oldinfo = SuperTooltip.GetSuperTooltip(node.NodeSuperTooltipProvider);

            if (bodyText.Length == 0 && img == null)
            {
                if (oldinfo != null && oldinfo.BodyText == bodyText && oldinfo.HeaderText == headerText)
                {
                    return;
                }

                SuperTooltip.SetSuperTooltip(node.NodeSuperTooltipProvider, null);
                return;
            }

            if (oldinfo != null && oldinfo.BodyText == bodyText && oldinfo.HeaderText == headerText && oldinfo.BodyImage==img)
            {
                return;
            }
            SuperTooltip.SetSuperTooltip(node.NodeSuperTooltipProvider, new SuperTooltipInfo(headerText, "", bodyText, img, null, DevComponents.DotNetBar.eTooltipColor.Default));
        }

        /// <summary>
        /// Last mouse-down arguments; this_MouseDown stores them and BeforeSelect reads them.
        /// </summary>
        MouseEventArgs m_lastMouseDown = null;

        /// <summary>
        /// Cancels selection of hidden nodes, and of clicks right of the last fixed column when
        /// both fixed and scrolling columns exist.
        /// </summary>
        private void BeforeSelect(object sender, AdvTreeNodeCancelEventArgs e)
        {
            DBTreeListViewNode node = e.Node as DBTreeListViewNode;

            if (node == null)
            {
                return;
            }

            if (!node.IsVisible)
            {
                e.Cancel = true;
            }
            // Clicks right of the right edge of the last fixed column cannot select a row, but only
            // when fixed and scrolling columns exist. m_lastMouseDown comes from this_MouseDown.
            if (m_lastMouseDown != null && MouseOverNode!=null && Columns.Count> FixColumnsCount && FixColumnsCount > 0)
            {

                if (m_lastMouseDown.X > Columns[FixColumnsCount - 1].Bounds.Right)
                {
                    e.Cancel = true; // subdevice click only for fixed columns
                }
            }
        }

        #region Key events
        /// <summary>
        /// Maps an inserted node's source object to it, unless that object is already mapped, so
        /// the first node inserted keeps the mapping.
        /// </summary>
        private void OnAfterNodeInsert(object sender, TreeNodeCollectionEventArgs e)
        {
            DBTreeListViewNode node = e.Node as DBTreeListViewNode;
            if (node == null)
            {
                return;
            }

            if(node.DBSourceObject!=null &&
               !m_nodeByDBSourceObject.ContainsKey(node.DBSourceObject))
            {
                m_nodeByDBSourceObject.Add(node.DBSourceObject, node);
            }
        }

        /// <summary>
        /// Drops the source-object mapping when a node is removed, whichever node the entry points
        /// to.
        /// </summary>
        private void OnAfterNodeRemove(object sender, TreeNodeCollectionEventArgs e)
        {
            DBTreeListViewNode node = e.Node as DBTreeListViewNode;
            if(node == null)
            {
                return;
            }

            if(node.DBSourceObject != null &&
                m_nodeByDBSourceObject.ContainsKey(node.DBSourceObject))
            {
                m_nodeByDBSourceObject.Remove(node.DBSourceObject);
            }
        }

        /// <summary>
        /// Recursive helper for SelectAll. It adds the node and those descendants that share
        /// targetID, set from the first node visited when it is -1. Storage-type nodes, nodes from
        /// another group, and the subtrees below them are skipped.
        /// </summary>
        private void SelectAll(Node node, List<Node> nodes, ref int targetID)
        {
            if (node.DbNode().IsType(SCTreeNodeType.iSCSI | SCTreeNodeType.VirtualStorageSystemsRootNode
                | SCTreeNodeType.SSManaged | SCTreeNodeType.SSUnmanaged | SCTreeNodeType.StorageManager | SCTreeNodeType.Pool))
            {
                return;
            }
            int groupID = NodeGroupID(node.DbNode());
            if (targetID == -1)
            {
                targetID = groupID;
            }
            if (targetID != groupID)
            {
                return;
            }
            if (!nodes.Contains(node))
            {
                nodes.Add(node);
            }
            foreach (Node childNode in node.Nodes)
            {
                SelectAll(childNode, nodes, ref targetID);
            }
        }

        /// <summary>
        /// Extends the selection. With nothing selected it walks from every root. Otherwise, for
        /// each selected node, it climbs parents until the group changes or a break type appears,
        /// then collects same-group nodes below the node reached. The nodes are added in one call
        /// with notifications suspended, followed by both selection notifications.
        /// </summary>
        public void SelectAll()
        {
            bool saved = this.LockSelectedIndexChangedEvent;
            this.LockSelectedIndexChangedEvent = true;
            List<Node> nodes = new List<Node> { };
            bool wholeDatabase = SelectedNode == null;
            foreach (Node selectedNode in wholeDatabase ? Nodes : SelectedNodes)
            {
                DBTreeListViewNode node = selectedNode.DbNode();
                int targetID = NodeGroupID(node);
                if (node != null)
                {
                    while (!(node.DbNode().IsType(SCTreeNodeType.iSCSI | SCTreeNodeType.VirtualStorageSystemsRootNode | SCTreeNodeType.SSManaged
                        | SCTreeNodeType.SSUnmanaged | SCTreeNodeType.StorageManager | SCTreeNodeType.Pool))
                        && node.Parent != null)
                    {
                        int parentID = NodeGroupID(node.Parent.DbNode());
                        node = node.Parent.DbNode();
                        // The climb stops at the first parent from another group or of a break
                        // type; only that parent's children whose group matches the starting
                        // node's group are collected.
                        if (parentID != targetID || node.DbNode().IsType(breakSelection))
                        {
                            break;
                        }
                    }
                }
                if (!wholeDatabase)
                {
                    foreach (Node childNode in node.Nodes)
                    {
                        SelectAll(childNode, nodes , ref targetID);
                    }
                }
                else
                {
                    SelectAll(selectedNode, nodes, ref targetID);
                }
            }
            // Suspended so the bulk AddRange does not publish targets once per node; one
            // SendSelectionChangedEvent follows.
            this.m_selectionChangedSuspended = true;
            SelectedNodes.AddRange(nodes.ToArray());
  
            this.m_selectionChangedSuspended = false;
            this.LockSelectedIndexChangedEvent = saved;
            OnSelectionChanged(this, new EventArgs());
            this.SendSelectionChangedEvent();
        }

        /// <summary>
        /// Makes node the only selection and raises both selection notifications.
        /// </summary>
        internal void Select(Node node)
        {
            this.SelectedNodes.Clear();
            SelectedNodes.Add(node);
            OnSelectionChanged(this, new EventArgs());
            this.SendSelectionChangedEvent();
        }

        /// <summary>
        /// Delete removes the selected devices through the overridable hook, after the base has
        /// handled the key.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.KeyCode == Keys.Delete)
            {
                RemoveSelectedDevices();
            }
        }

        #endregion

        #region Mouse handling
        /// <summary>
        /// After a click with no selection, publishes the empty selection (the mouse arguments pass
        /// OnSelectionChanged's empty check) and resets horizontal scroll. Vertical scroll is reset
        /// only when the content fits. With a selection, vertical scroll is reset only when the
        /// content fits.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (this.SelectedNodes.Count == 0)
            {
                this.OnSelectionChanged(this, e);
                this.AutoScrollPosition = new System.Drawing.Point(0, this.AutoScrollMinSize.Height < this.Height ? 0 : this.AutoScrollPosition.Y);
            }
            else
            {
                if (this.AutoScrollMinSize.Height < this.Height)
                {
                    this.AutoScrollPosition = new System.Drawing.Point(this.AutoScrollPosition.X, 0);
                }
            }
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
        }

        /// <summary>
        /// Group ID that keeps a selection within one group; a null node counts as group 0. Derived
        /// views may redefine grouping.
        /// </summary>
        protected virtual int NodeGroupID(DBTreeListViewNode node)
        {
            if (node == null)
            {
                return 0;
            }
            return (int)node.GroupID;
        }

        /// <summary>
        /// Keeps the selection within the group of the first selected node in pre-order. Nodes from
        /// other groups are deselected, and their cells' selected style is set to the normal one,
        /// with the selection event locked meanwhile.
        /// </summary>
        protected virtual void ResolveGroupConflicts()
        {
            List<DBTreeListViewNode> selr = GetSelectedNodes(null, UInt32.MaxValue);
            if (selr.Count == 0)
            {
                return;
            }
            List<DBTreeListViewNode> sel = new List<DBTreeListViewNode>();
            bool saved = m_lockSelectedIndexChangedEvent;
            m_lockSelectedIndexChangedEvent = true;
            int targetID = NodeGroupID(selr.FirstOrDefault());
            sel = (
                from DBTreeListViewNode x in selr
                where NodeGroupID(x) != targetID
                select x).ToList();
            foreach (DBTreeListViewNode node in sel)
            {
                node.Selected = false;
                foreach (Cell cell in node.Cells)
                {
                    cell.StyleSelected = cell.StyleNormal;
                }
            }            
            m_lockSelectedIndexChangedEvent = saved;
        }

        /// <summary>
        /// Central selection handler. An empty selection is ignored unless it came from a mouse
        /// event. When locked, only the base event fires. Otherwise, outside grid view, nodes from
        /// other groups are deselected first, then selectionChanged and the base event fire.
        /// </summary>
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            if (this.SelectedNodes.Count == 0 && !(e is MouseEventArgs))
            {
                return;
            }
            if (this.LockSelectedIndexChangedEvent)
            {
                base.OnSelectedIndexChanged(e);
                return;
            }
            if (!GridView)
            {
                this.ResolveGroupConflicts();
            }

            SendSelectionChangedEvent();
            base.OnSelectedIndexChanged(e);
        }

        /// <summary>
        /// Hides any open tooltip. A click on empty space outside grid view clears the selection,
        /// unless GetNodeAt finds a row 10 px below the pointer. The arguments are kept for
        /// BeforeSelect.
        /// </summary>
        private void this_MouseDown(object sender, MouseEventArgs e)
        {
            // hide the tooltip of the previous selected node
            if (m_toolTipEnabled)
                HideNodeTooltip();

            if (MouseOverNode == null && !GridView)
            {
                if(GetNodeAt(e.X, e.Y + 10, true)!=null)
                {
                    return;
                }
                this.SelectedNodes.Clear();
                this.SelectedNode = null;
            }
            m_lastMouseDown = e;
        }

        /// <summary>
        /// Also tries to take focus for wheel scrolling. With tooltips enabled, moving onto a
        /// different node hides the old tooltip and starts the delay timer for the new one. Moving
        /// onto a scrolling-column cell starts no timer.
        /// </summary>
        private void this_MouseMove(object sender, MouseEventArgs e)
        {
            EnableMouseWheel(sender, null);
            // don't hahndle tooltip if disabled
            if (!m_toolTipEnabled)
                return;

            Node mouseOverNode = GetNodeAt(e.X, e.Y);
            var nodeAt = mouseOverNode?.DbNode();

            // did we move to another node?
            if (nodeAt != m_lastMouseOverNode)
            {
                // hide the tooltip of the previous node
                HideNodeTooltip();

                if (nodeAt != null)
                {
                    // only show tooltip in the fixed columns
                    Cell c = GetCellAt(e.X, e.Y);
                    if (c != null)
                    {
                        int index = nodeAt.Cells.IndexOf(c);
                        if (index >= FixColumnsCount)
                            return;
                    }
                    m_lastMouseOverNode = nodeAt;
                    m_tooltipDisplayDelay.Start();
                }
            }
        }

        /// <summary>
        /// Leaving the control hides any tooltip and stops a pending delay.
        /// </summary>
        private void this_MouseLeave(object sender, EventArgs e)
        {
            if (!m_toolTipEnabled)
                return;

            // mouse left control: hide the tooltip
            HideNodeTooltip();
            m_tooltipDisplayDelay.Stop();
        }

        /// <summary>
        /// Records the released header's index, read by ColumnHeaderSortDirection.
        /// </summary>
        private void On_ColumnHeaderMouseUp(object sender, MouseEventArgs e)
        {
            DevComponents.AdvTree.ColumnHeader header = sender as DevComponents.AdvTree.ColumnHeader;
            if (sender == null)
            {
                return;
            }
            m_sortColumnIndex = this.Columns.IndexOf(header);
        }
        #endregion

        /// <summary>
        /// Settable so callers can restore the sort column that ColumnHeaderSortDirection works on.
        /// </summary>
        public int SortColumnIndex
        {
            get { return m_sortColumnIndex; }
            set { m_sortColumnIndex = value; }
        }

        /// <summary>
        /// Per-row background paint, which also does per-paint upkeep. It records the visible right
        /// edge and queues a lazy node's loader once. It refreshes cells of dirty nodes with
        /// painting suspended and fills the row with the hover or normal style colour, extended by
        /// half the node spacing above and below. Finally it draws grid borders and fits the active
        /// editor over its cell.
        /// </summary>
        protected void NodeRendererEventHandler(object sender, DevComponents.AdvTree.Display.NodeRendererEventArgs e)
        {
            m_maxVisibleX = e.Graphics.VisibleClipBounds.Right;

            DBTreeListViewNode node = e.Node?.DbNode();
            if (node == null)
            {
                return;
            }

            LazyLoadNode lazy = e.Node as LazyLoadNode;
            if (lazy != null && lazy.Load != null && IsHandleCreated)
            {
                // Load is cleared after queuing, so later paints do not queue it again.
                this.BeginInvoke(lazy.Load, lazy);
                lazy.Load = null;
            }

            if (node.m_dirty)
            {
                SuspendPaint = true;
                node.UpdateAdvTreeCells();
                SuspendPaint = false;
            }

            // With the default 8 px spacing the fill extends 4 px above and below the node bounds,
            // covering the gap between rows.
            int rectWidth = e.NodeBounds.Width - e.NodeBounds.X;
            int additionalYOffset = (int)Math.Floor((double)NodeSpacing / 2);

            ElementStyle m_style = e.Node.StyleMouseOver;
            ElementStyle m_style2 = e.Node.Style;

            Color backGroundColor = IxdalinColors.IxdalinWhite;
            if (node.IsMouseOver && m_style != null)
            {
                backGroundColor = m_style.BackColor;
            }
            else if (m_style2 != null)
            {
                backGroundColor = m_style2.BackColor;
            }

            Point point = new Point(e.NodeBounds.Location.X, e.NodeBounds.Location.Y - additionalYOffset);
            if (rectWidth > 0)
            {
                using (SolidBrush bkgBrush = new SolidBrush(backGroundColor))
                {
                    e.Graphics.FillRectangle(bkgBrush, new Rectangle(point, new Size(rectWidth, e.NodeBounds.Height + additionalYOffset * 2)));
                }
            }
            RenderBorders(node, e.Graphics);

            EditControlInfo edi = this.ActiveEditControl != null ? this.ActiveEditControl() : null;

            if (edi != null && edi.Control != null && edi.Cell != null)
            {
                // The editor takes the larger of the cell width and its minimum width, then
                // follows the cell's current position.
                int width = Math.Max(edi.Cell.Bounds.Width, edi.MinWidth);
                if (edi.Control.Width != width)
                {
                    edi.Control.Width = width;
                }
                this.MoveHostedControl(edi.Control, edi.Cell);
            }
        }

        /// <summary>
        /// In grid view with scrolling columns, draws a vertical line at the right edge of the last
        /// fixed column and of each visible column after it. With 8 px spacing, lines start 5 px
        /// above the row (7 px for the first root) and end 5 px below it.
        /// </summary>
        private void RenderBorders(DBTreeListViewNode node, Graphics g)
        {
            if (!GridView || FixColumnsCount == -1 ||
                FixColumnsCount == Columns.Count)
            {
                return;
            }

            int offset = -1 - NodeSpacing / 2;

            if (node == Nodes[0] || (node.Index == 0 && Nodes.Contains(node)))
            {
                offset = -MultiLineHeaderPadding;
            }

            for (int i = FixColumnsCount - 1; i < Columns.Count; i++)
            {
                if (!Columns[i].Visible)
                {
                    continue;
                }

                int y1 = node.Bounds.Y;
                int y2 = node.Bounds.Bottom;

                int x2 = Columns[i].Bounds.Right + AutoScrollPosition.X;

                g.DrawLine(BorderPen, x2, y1 + offset, x2, y2 + 1 + NodeSpacing / 2);
            }
        }

        /// <summary>
        /// Paints the selection band for a selected row. When fixed and scrolling columns exist,
        /// the band covers only up to the right edge of the last fixed column. The rest of the row
        /// gets the odd or even background, then any non-transparent cell backgrounds, so only
        /// fixed columns look selected.
        /// </summary>
        protected void SelectionRenderer(object sender, SelectionRendererEventArgs arg)
        {
            DBTreeListViewNode node = arg.Node as DBTreeListViewNode;

            if (!SelectedNodes.Contains(node))
            {
                return;
            }

            int groupColumnCount = FixColumnsCount;
            int groupWidth = arg.Bounds.Width - arg.Bounds.X;

            if (groupColumnCount != -1 &&
                groupColumnCount < Columns.Count &&
                groupColumnCount <= node.Cells.Count)
            {
                Cell groupRows = node.Cells[groupColumnCount - 1];
                groupWidth = groupRows.Bounds.Right;
            }

            if (groupWidth > 0)
            {
                arg.Graphics.FillRectangle(BlueBrush, new Rectangle(arg.Bounds.Location, new Size(groupWidth, arg.Bounds.Height)));
            }

            if (groupWidth != arg.Bounds.Width)
            {
                Color c = node.Odd ? BackColor : EvenRow;
                using (SolidBrush bkgBrush = new SolidBrush(c))
                {
                    arg.Graphics.FillRectangle(bkgBrush, new Rectangle(new Point(groupWidth + 1,
                                                                                arg.Bounds.Y), new Size(arg.Bounds.Width - groupWidth, arg.Bounds.Height)));
                }
                // Limited to the smaller of column and cell counts, so rows with fewer cells than
                // columns are not indexed past their end.
                int count = new[] { Columns.Count, node.Cells.Count }.Min();

                if (FixColumnsCount > 0)
                {
                    for (int i = FixColumnsCount - 1; i < count; i++)
                    {
                        Cell cell = node.Cells[i];// preferable to col.Cells
                        if (cell.StyleNormal != null && cell.StyleNormal.BackColor != Color.Transparent)
                        {
                            int y1 = node.Bounds.Y;
                            int y2 = node.Bounds.Bottom;

                            int x2 = Columns[i].Bounds.Left + AutoScrollPosition.X;

                            using (SolidBrush bkgBrush = new SolidBrush(cell.StyleNormal.BackColor))
                            {
                                arg.Graphics.FillRectangle(bkgBrush, new Rectangle(new Point(x2,
                                                                        arg.Bounds.Y),
                                                                        new Size(Columns[i].Bounds.Width, arg.Bounds.Height)));
                            }
                        }
                    }
                }
            }


            RenderBorders(node, arg.Graphics);
        }

        /// <summary>
        /// Visible, displayed nodes in pre-order; children of a node that is hidden or not
        /// displayed are not visited.
        /// </summary>
        public List<DBTreeListViewNode> DisplayedNodes
        {
            get
            {
                List<DBTreeListViewNode> displayedNodes = new List<DBTreeListViewNode>();

                GetDisplayedNodes(displayedNodes, null);

                return displayedNodes;
            }
        }

        private void GetDisplayedNodes(List<DBTreeListViewNode> result, NodeCollection nodes)
        {
            if (nodes == null)
            {
                nodes = this.Nodes;
            }
            foreach (DBTreeListViewNode node in nodes)
            {
                if (node != null && node.Visible && node.IsDisplayed)
                {
                    result.Add(node);
                    if (node.Nodes != null && node.Nodes.Count > 0)
                    {
                        GetDisplayedNodes(result, node.Nodes);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the tree focus on mouse enter or move so the wheel scrolls it. This happens only
        /// for a device tree that is not already focused and not in grid view, has no split between
        /// fixed and scrolling columns, and only while the filter is not focused and a single form
        /// is open.
        /// </summary>
        private void EnableMouseWheel(object sender, EventArgs e)
        {
            if (!m_isDeviceTree)
            {
                return;
            }

            bool filterFocused = false;

            if (m_filter!=null && m_filter.IsFocused)
            {
                filterFocused = true;
            }

            if (this.Focused)
            {
                return;
            }

            if (filterFocused)
            {
                return;
            }

            if (GridView)
            {
                return;
            }
            if (System.Windows.Forms.Application.OpenForms.Count > 1)
            {
                return;
            }

            if(FixColumnsCount!= Columns.Count)
            {
                return;
            }
            Focus();
        }

        /// <summary>
        /// Shared base style for dynamic cells: transparent, no margins, padding or border, black
        /// regular default font, single line with ellipsis. Variants copy it on first use, so later
        /// changes to it do not reach variants already built.
        /// </summary>
        public static ElementStyle DynamicCellStyle
        {
            get
            {
                if (cellStyle == null)
                {
                    cellStyle = new ElementStyle();
                    cellStyle.BackColor = System.Drawing.Color.Transparent;
                    cellStyle.BackColor2 = System.Drawing.Color.Transparent;

                    cellStyle.MarginTop = cellStyle.MarginBottom = cellStyle.MarginRight = cellStyle.MarginLeft = 0;

                    cellStyle.PaddingTop = cellStyle.PaddingBottom = cellStyle.PaddingRight = cellStyle.PaddingLeft = 0;

                    cellStyle.Border = DevComponents.DotNetBar.eStyleBorderType.None;

                    cellStyle.TextColor = Design.IxdalinColors.IxdalinBlack;
                    cellStyle.Font = new Font(System.Windows.Forms.Control.DefaultFont, FontStyle.Regular);

                    cellStyle.WordWrap = false;

                    cellStyle.TextTrimming = eStyleTextTrimming.EllipsisCharacter;
                }
                return cellStyle;
            }
        }

        /// <summary>
        /// Orange-text variant, used for warning and Off statuses.
        /// </summary>
        public static ElementStyle DynamicWarningCellStyle
        {
            get
            {
                if (warningCellStyle == null)
                {
                    warningCellStyle = DynamicCellStyle.Copy();
                    warningCellStyle.TextColor = System.Drawing.Color.FromArgb(255, 255, 128, 0);
                }
                return warningCellStyle;
            }
        }

        /// <summary>
        /// Green-text variant for validated values.
        /// </summary>
        public static ElementStyle DynamicSuccessCellStyle
        {
            get
            {
                if (successCellStyle == null)
                {
                    successCellStyle = DynamicCellStyle.Copy();
                    successCellStyle.TextColor = IconList.Green;
                }
                return successCellStyle;
            }
        }
        /// <summary>
        /// Highlighted-background variant for changed values; GetDynamicStyle prefers it over every
        /// status.
        /// </summary>
        public static ElementStyle DynamicChangedCellStyle
        {
            get
            {
                if (changedStyle == null)
                {
                    changedStyle = DynamicCellStyle.Copy();
                    changedStyle.BackColor = System.Drawing.Color.Wheat;
                    changedStyle.BackColor2 = changedStyle.BackColor;
                    changedStyle.TextColor = Design.IxdalinColors.IxdalinBlack;
                }

                return changedStyle;

            }
        }

        /// <summary>
        /// Greyed-text variant for disabled cells.
        /// </summary>
        public static ElementStyle DynamicDisabledCellStyle
        {
            get
            {
                if (disabledStyle == null)
                {
                    disabledStyle = DynamicCellStyle.Copy();
                    disabledStyle.TextColor = Design.IxdalinColors.IxdalinGray50;
                }
                return disabledStyle;

            }
        }

        /// <summary>
        /// Error variant with red text on a red-tinted background.
        /// </summary>
        public static ElementStyle DynamicErrorCellStyle
        {
            get
            {
                if (errorCellStyle == null)
                {
                    errorCellStyle = DynamicCellStyle.Copy();
                    errorCellStyle.TextColor = Design.IxdalinColors.IxdalinRed;
                    errorCellStyle.BackColor = errorCellStyle.BackColor2 = Design.IxdalinColors.IxdalinRedBG;
                }
                return errorCellStyle;
            }
        }

        /// <summary>
        /// Picks a cell style from status flags. A changed value always takes the changed style.
        /// Otherwise later checks override earlier ones: Error or DebugError beats Warning or Off,
        /// which beat Validated. Validated|Warning gives the warning style; no matching flag gives
        /// the base style.
        /// </summary>
        public static ElementStyle GetDynamicStyle(ControlStatus type, bool changed)
        {
            if (changed)
            {
                return DynamicChangedCellStyle;
            }
            var style = DynamicCellStyle;
            if (type.HasFlag(ControlStatus.Validated))
            {
                style = DynamicSuccessCellStyle;
            }

            if (type.HasFlag(ControlStatus.Off))
            {
                style = DynamicWarningCellStyle;
            }

            if (type.HasFlag(ControlStatus.Warning))
            {
                style = DynamicWarningCellStyle;
            }

            if (type.HasFlag(ControlStatus.DebugError))
            {
                style = DynamicErrorCellStyle;
            }

            if (type.HasFlag(ControlStatus.Error))
            {
                style = DynamicErrorCellStyle;
            }
            return style;
        }

        private void DBTreeListView_AfterExpand(object sender, AdvTreeNodeEventArgs e)
        {
            if (e.Action == eTreeAction.Mouse && afterCollapseExpandByUser != null)
            {
                afterCollapseExpandByUser();
            }
        }

        /// <summary>
        /// Remembers the selected cell's index. In grid view, a selected scrolling cell gets the
        /// plain dynamic style for both normal and selected states, so it shows no selection
        /// highlight.
        /// </summary>
        void DBTreeListView_CellSelected(object sender, AdvTreeCellEventArgs e)
        {
            lastSelectedCell = e.Cell.Parent.Cells.IndexOf(e.Cell);
            if (!GridView || FixColumnsCount == -1 ||
                FixColumnsCount == Columns.Count)
            {
                return;
            }

            if (e.Cell != null && e.Cell.Parent.Cells.IndexOf(e.Cell) >= FixColumnsCount)
            {
                e.Cell.StyleSelected = e.Cell.StyleNormal = DynamicCellStyle;
            }
        }

        /// <summary>
        /// In grid view, cancels row selection when the node's selected cell lies in a scrolling
        /// column, so only fixed-column cells select rows. Without a node, the last recorded cell
        /// index decides.
        /// </summary>
        void DBTreeListView_BeforeNodeSelect(object sender, AdvTreeNodeCancelEventArgs e)
        {
            if (!GridView || FixColumnsCount == -1 ||
                FixColumnsCount == Columns.Count)
            {
                return;
            }

            if (e.Node != null)
            {
                lastSelectedCell = e.Node.Cells.IndexOf(e.Node.SelectedCell);
            }

            if (lastSelectedCell >= FixColumnsCount)
            {
                e.Cancel = true;
            }
        }

        private void DBTreeListView_AfterCollapse(object sender, AdvTreeNodeEventArgs e)
        {
            if (e.Action == eTreeAction.Mouse && afterCollapseExpandByUser != null)
            {
                afterCollapseExpandByUser();
            }
        }

        /// <summary>
        /// Marks the wheel event handled after scrolling so the parent does not also scroll.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            HandledMouseEventArgs args = e as HandledMouseEventArgs;
            base.OnMouseWheel(e);
            if (args != null)
            {
                args.Handled = true;
            }
        }

        /// <summary>
        /// After a confirmed edit of the first cell, lets the node update itself from the edited
        /// text; cancelled edits and other cells are ignored.
        /// </summary>
        void DBTreeListView_AfterCellEditComplete(object sender, CellEditEventArgs e)
        {
            if (e.IsUserCanceled == false && e.Cell != null)
            {
                DBTreeListViewNode node = e.Cell.Parent.DbNode();
                if (node != null)
                {
                    if (node.Cells.IndexOf(e.Cell) == 0)
                    {
                        node.UpdateFromBaseText();
                    }
                }
            }
        }
    }
}
