using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Sanford.Threading;
using ColumnHeader = DevComponents.AdvTree.ColumnHeader;
using LogicDynTabControl = Britetec.VidosLite.ConfigManager.Controls.DynLayout.LogicDynTabControl;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    /// <summary>
    /// One device row of the grid view: the settings of the current page for that device, held
    /// by a page without its own window; its values fill the row's cells.
    /// </summary>
    public class Line
    {
        public DBTreeListViewNode Node;
        public IDevice Device;
        public LineResourceView ResourceView;
        public LogicDynTabPage Page;
        /// <summary>
        /// The control of each grid column (null where the device's page has no such setting).
        /// </summary>
        public IDynControl[] Columns = new IDynControl[0];
        /// <summary>
        /// The index tab of the row's page, if it has one (e.g. camera 1..n).
        /// </summary>
        internal IDynIndex m_indexTab;

        public bool ValuesChanged => Columns.Any(c => c != null && c.IsValueChanged);
    }

    /// <summary>
    /// The rows of the grid view on the device tree: one Line per device node, one column per
    /// setting of the current page, added after the tree's own columns.
    /// </summary>
    public class GridViewTree
    {
        private static readonly object GridColumnTag = new object();

        private readonly GridView m_owner;
        private readonly IFormsResourceView m_resourceView;
        private readonly DelegateQueue m_sync = new DelegateQueue();
        private readonly List<Line> m_lines = new List<Line>();
        private readonly List<ConfigXmlNode> m_columns = new List<ConfigXmlNode>();
        private int m_fixedColumns;

        public event Action linesSaved;
        public event Action<Line> lineLoaded;

        public GridViewTree(GridView owner, IFormsResourceView resourceView)
        {
            m_owner = owner;
            m_resourceView = resourceView;
        }

        public DBTreeListView Tree { get; private set; }

        public ConfigXmlPage CurrentPage { get; set; }

        public string CurrentDatabaseID => (m_resourceView as ResourceView)?.CurrentDatabaseID ?? string.Empty;

        public IEnumerable<Line> Lines
        {
            get
            {
                lock (m_lines)
                {
                    return m_lines.ToList();
                }
            }
        }

        /// <summary>
        /// Every device shown in the tree, loaded or not.
        /// </summary>
        public IIoTarget AllTargets => new IoTarget(DeviceNodes(Tree?.Nodes).Select(n => (IDevice)n.DBSourceObject).Distinct().ToList());

        public bool ValuesChanged => Lines.Any(l => l.ValuesChanged);

        public void LinkTree(DBTreeListView tree)
        {
            Tree = tree;
            m_fixedColumns = tree.Columns.Cast<ColumnHeader>().Count(c => c.Tag != GridColumnTag);
            // The tree in grid mode (its own columns fixed) edits a grid cell in place (double click, F2); the text goes
            // to the row's control as a CSV value does.
            tree.GridView = tree.CellEdit = true;
            tree.FixColumnsCount = m_fixedColumns;
            tree.BeforeCellEdit += OnBeforeCellEdit;
            tree.AfterCellEdit += OnAfterCellEdit;
            tree.treeReloaded += OnTreeReloaded;
        }

        public void ReleaseTree()
        {
            RemoveContent();
            if (Tree != null)
            {
                Tree.GridView = Tree.CellEdit = false;
                Tree.FixColumnsCount = -1;
                Tree.BeforeCellEdit -= OnBeforeCellEdit;
                Tree.AfterCellEdit -= OnAfterCellEdit;
                Tree.treeReloaded -= OnTreeReloaded;
            }
            Tree = null;
        }

        /// <summary>
        /// A reloaded tree (e.g. after a save) has new nodes: each row moves to its device's new node and loads there.
        /// </summary>
        private void OnTreeReloaded()
        {
            foreach (Line line in Lines)
            {
                line.Node = DeviceNodes(Tree.Nodes).FirstOrDefault(n => n.DBSourceObject == line.Device) ?? line.Node;
                LoadLine(line);
            }
        }

        /// <summary>
        /// The control of a grid cell's column in its row (null for the tree's own columns and missing settings).
        /// </summary>
        private IDynControl CellControl(DevComponents.AdvTree.Cell cell, out Line line)
        {
            int column = cell.Parent.Cells.IndexOf(cell) - m_fixedColumns;
            line = Lines.FirstOrDefault(l => l.Node == cell.Parent);
            return line != null && column >= 0 && column < line.Columns.Length ? line.Columns[column] : null;
        }

        private void OnBeforeCellEdit(object sender, DevComponents.AdvTree.CellEditEventArgs e)
        {
            IDynControl control = CellControl(e.Cell, out _);
            e.Cancel = control == null || control.ReadOnly;
        }

        private void OnAfterCellEdit(object sender, DevComponents.AdvTree.CellEditEventArgs e)
        {
            IDynControl control = CellControl(e.Cell, out Line line);
            if (control == null || control.CsvValue == e.NewText)
            {
                return;
            }
            control.CsvValue = e.NewText;
            control.IsValueChanged = true;
            var cell = line.Node.GetCellInfo(line.Node.Cells.IndexOf(e.Cell));
            cell.Text = e.NewText = control.GuiValue;
            cell.Changed = true;
            GlobalState.Instance?.MainWindow?.SetSaveButtonActive(true);
        }

        /// <summary>
        /// Builds the columns of the page and the rows of the given device nodes (null: all).
        /// </summary>
        public void Create(ConfigXmlPage page, IEnumerable<DBTreeListViewNode> nodes)
        {
            RemoveContent();
            CurrentPage = page;
            if (Tree == null || page == null)
            {
                return;
            }
            foreach (ConfigXmlGroup group in page.ConfigXmlGroups)
            {
                AddColumns(group, page.Parent);
            }
            LazyLoad(nodes);
        }

        private void AddColumns(ConfigXmlNode node, ConfigXml config)
        {
            foreach (ConfigXmlNode child in node.ConfigXmlChildNodes)
            {
                if (child is ConfigXmlElement)
                {
                    m_columns.Add(child);
                    Tree.Columns.Add(new ColumnHeader { Text = GetLabel(child, config, m_resourceView, null), Tag = GridColumnTag });
                }
                else
                {
                    AddColumns(child, config);
                }
            }
        }

        /// <summary>
        /// Loads the rows of the given device nodes (null: every device node) that have none yet.
        /// </summary>
        public void LazyLoad(IEnumerable<DBTreeListViewNode> nodes)
        {
            if (Tree == null || CurrentPage == null)
            {
                return;
            }
            foreach (DBTreeListViewNode node in nodes ?? DeviceNodes(Tree.Nodes))
            {
                if (!(node.DBSourceObject is IDevice device) || Lines.Any(l => l.Node == node))
                {
                    continue;
                }
                var line = new Line { Node = node, Device = device };
                line.ResourceView = new LineResourceView(m_resourceView.Resource, m_resourceView.CurrentISystemConfig, new IoTarget(device));
                line.Page = new WebDynTabPage(new LogicDynTabControl(line.ResourceView, null), CurrentPage, CurrentPage.Parent?.ConfigXmlPageGroups, m_sync);
                line.Page.CreatePage();
                line.Page.Freeze(false);
                line.Columns = m_columns.Select(c => line.Page.GetControlByCID(c.AbsoluteCID)).ToArray();
                line.m_indexTab = CurrentPage.ConfigXmlGroups.Select(g => line.Page.GetControlByCID(g.AbsoluteCID)).OfType<IDynIndex>().FirstOrDefault();
                lock (m_lines)
                {
                    m_lines.Add(line);
                }
                LoadLine(line);
            }
        }

        private void LoadLine(Line line)
        {
            line.Page.LoadValues(p => OnTree(() =>
            {
                // A row that Create or RemoveContent dropped meanwhile leaves the cells to its successor.
                if (!Lines.Contains(line))
                {
                    return;
                }
                for (int i = 0; i < line.Columns.Length; i++)
                {
                    var cell = line.Node.GetCellInfo(m_fixedColumns + i);
                    cell.Text = line.Columns[i]?.GuiValue ?? string.Empty;
                    cell.Enabled = line.Columns[i] != null;
                    cell.Changed = false;
                }
                line.Node.UpdateAdvTreeCells();
                lineLoaded?.Invoke(line);
            }));
        }

        public void Reload()
        {
            foreach (Line line in Lines)
            {
                LoadLine(line);
            }
        }

        /// <summary>
        /// Writes the changed values of every row; linesSaved follows when all rows are done.
        /// False when nothing was changed, and then no linesSaved follows.
        /// </summary>
        public bool Save()
        {
            var changed = Lines.Where(l => l.ValuesChanged).ToList();
            if (changed.Count == 0)
            {
                return false;
            }
            int pending = changed.Count;
            foreach (Line line in changed)
            {
                line.Page.SaveValues(p =>
                {
                    LoadLine(line);
                    if (Interlocked.Decrement(ref pending) == 0)
                    {
                        OnTree(() => linesSaved?.Invoke());
                    }
                });
            }
            return true;
        }

        public void ClearChanged()
        {
            foreach (Line line in Lines)
            {
                foreach (IDynControl control in line.Columns.Where(c => c != null))
                {
                    control.IsValueChanged = false;
                }
            }
        }

        /// <summary>
        /// Marks the cells of the listed settings (absolute CIDs per device).
        /// </summary>
        public void HighlightDynControls(HighlightMode mode, Dictionary<IDevice, string[]> controls)
        {
            foreach (Line line in Lines)
            {
                if (!controls.TryGetValue(line.Device, out string[] cids))
                {
                    continue;
                }
                for (int i = 0; i < m_columns.Count; i++)
                {
                    if (cids.Contains(m_columns[i].AbsoluteCID))
                    {
                        line.Node.GetCellInfo(m_fixedColumns + i).MessageType = ControlStatus.Warning;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the rows' values and the page's columns from the tree.
        /// </summary>
        public void RemoveContent()
        {
            lock (m_lines)
            {
                foreach (Line line in m_lines)
                {
                    line.Node.Clear(m_fixedColumns);
                }
                m_lines.Clear();
            }
            m_columns.Clear();
            if (Tree != null)
            {
                for (int i = Tree.Columns.Count - 1; i >= 0; i--)
                {
                    if (Tree.Columns[i].Tag == GridColumnTag)
                    {
                        Tree.Columns.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Width of the tree's own (visible) columns, left of the grid columns.
        /// </summary>
        public static int GetFixedColumsWidth(DBTreeListView tree)
        {
            return tree.Columns.Cast<ColumnHeader>().Where(c => c.Tag != GridColumnTag && c.Visible).Sum(c => c.Width.Absolute);
        }

        /// <summary>
        /// The label a setting or group shows in its page, translated; its CID when it has none.
        /// </summary>
        public static string GetLabel(ConfigXmlNode node, ConfigXml config, IResourceView resourceView, IDevice device)
        {
            if (!string.IsNullOrEmpty(node.Label))
            {
                return DynLayoutTools.tr(node.Page?.Name ?? string.Empty, node.Label);
            }
            string cid = node.AbsoluteCID ?? string.Empty;
            return cid.Substring(cid.LastIndexOf('/') + 1);
        }

        private static IEnumerable<DBTreeListViewNode> DeviceNodes(DevComponents.AdvTree.NodeCollection nodes)
        {
            if (nodes == null)
            {
                yield break;
            }
            foreach (DevComponents.AdvTree.Node node in nodes)
            {
                if (node is DBTreeListViewNode dbNode && dbNode.DBSourceObject is IDevice)
                {
                    yield return dbNode;
                }
                foreach (DBTreeListViewNode child in DeviceNodes(node.Nodes))
                {
                    yield return child;
                }
            }
        }

        private void OnTree(Action action)
        {
            if (Tree != null && Tree.InvokeRequired)
            {
                Tree.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
