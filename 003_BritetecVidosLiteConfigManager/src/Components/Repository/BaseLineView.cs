/*
 * Shows a window of stored configuration backups (restore points) in an upper tree and, in a lower
 * tree, the per-device entries of the restore points currently selected. The static entry points
 * keep one view per device set and mode in a shared registry keyed by GetKey, and remove it again
 * when that form closes. The restore-point list is filled in pages of fifteen from
 * BackupData.BackupsByFile, filtered by the two date pickers and by the device set given at
 * creation. Context menus, double-click and the bottom button lead to comparing settings of two
 * backups or of a backup against a fresh snapshot, to restoring RTC images, or, in select mode, to
 * handing one chosen backup back to SearchForBackup's caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using DateTimePicker = System.Windows.Forms.DateTimePicker;
using System.IO;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.RcppTools;
using static Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    /// <summary>
    /// The constructor is private, so views are only created through ShowRepository or
    /// SearchForBackup, which also register them in RepositoryViews.
    /// </summary>
    public class BaseLineView : IxdalinForm
    {
        /// <summary>
        /// Each value is stored in a menu item's Tag; Mi_Click and GetItem read it back to dispatch
        /// and to find items.
        /// </summary>
        enum MenuActions { CompareSnapshots, CompareWithCurrent, ComparePrevious, Restore }
        /// <summary>
        /// Sets the order in which items are added to both context menus in InitContextMenu.
        /// </summary>
        private static MenuActions[] TopLevelMenu = new MenuActions[]
        {
            MenuActions.CompareWithCurrent,
            MenuActions.CompareSnapshots,
            MenuActions.ComparePrevious,
            MenuActions.Restore,
        };
        /// <summary>
        /// Captions are translated once, when the class is first used, and looked up by CreateItem.
        /// </summary>
        private static Dictionary<MenuActions, string> m_contextMenuText = new Dictionary<MenuActions, string>()
        {
            {MenuActions.CompareWithCurrent, tr("Compare with current configuration")},
            {MenuActions.CompareSnapshots, tr("Compare restore points")},
            {MenuActions.ComparePrevious, tr("Compare with previous restore point")},
            {MenuActions.Restore, tr("Restore")}
        };

        /// <summary>
        /// Stays null when no devices were passed in; null means no filter, so every backup is
        /// listed and every device node is enabled.
        /// </summary>
        List<IDevice> m_devices = null;
        /// <summary>
        /// ResPoints and Devices index both the tree array and, by the same convention,
        /// m_contextMenus: 0 is the restore-point tree and 1 is the device tree.
        /// </summary>
        const int ResPoints = 0;
        const int Devices = 1;

        /// <summary>
        /// BackupClick and BaseLineView_nodeSelected pick behaviour by comparing the button text
        /// with these strings, so the three translations must stay distinct.
        /// </summary>
        private static string Restore = tr("Restore");
        private static string Backup = tr("Backup");
        private static string Select = tr("Select");
        /// <summary>
        /// The upper tree lists restore points and the lower tree lists the device entries of the
        /// selected restore points; both are placed into the split container by the constructor.
        /// </summary>
        private DynTreeControl[] tree = new DynTreeControl[]{new DynTreeControl(),new DynTreeControl() };
        private ContextMenuStrip[] m_contextMenus = new ContextMenuStrip[2];
        /// <summary>
        /// Registry key this view was stored under; View_FormClosed uses it to remove the entry.
        /// </summary>
        internal string Key;
        /// <summary>
        /// Shared across all views, so open windows are found again by their device set and mode.
        /// </summary>
        private static Dictionary<string, BaseLineView> RepositoryViews = new Dictionary<string, BaseLineView>();
        /// <summary>
        /// Translates with the class name as context; the static string fields below depend on it
        /// when they are initialised.
        /// </summary>
        static string tr(string text) { return Translator.Translate(nameof(BaseLineView), text); }
        private static string InvalidSelection = tr("Invalid selection");
        private static string IncompleteRepository = tr("Incomplete repository");
        private static string MissingRepo = tr("Comparison possible only for valid selection.");
        private bool m_selectMode=false;
        private bool m_restoreMode;
        /// <summary>
        /// Raised by SelectClick with the chosen backup; SearchForBackup subscribes to capture the
        /// result.
        /// </summary>
        public event Action<BackupData> backupSelected;

        /// <summary>
        /// Builds the key as the mode word followed by "_MAC_ID" for each device in the order
        /// given. For example, restore mode with one device gives "Restore_&lt;mac&gt;_&lt;id&gt;",
        /// and null devices give just "Restore" or "Backup". The same devices passed in a different
        /// order give a different key.
        /// </summary>
        private static string GetKey(IEnumerable<IDevice> devices, bool restoreMode)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(restoreMode ? "Restore" : "Backup");
            if (devices != null)
            {
                foreach (IDevice device in devices)
                {
                    sb.Append("_");
                    sb.Append(device.MacAddress);
                    sb.Append("_");
                    sb.Append(device.URL.ID);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Reuses a live view for the same devices and mode by bringing it to the front; otherwise
        /// creates, registers and shows a new modeless view.
        /// </summary>
        public static void ShowRepository(IEnumerable<IDevice> devices=null, bool restoreMode = false)
        {
            string key = GetKey(devices, restoreMode);
            BaseLineView baseLineView = null;
            // A registered view may already be closing or disposed, so it is only reused when it
            // is still alive.
            if(RepositoryViews.TryGetValue(key, out baseLineView) && baseLineView!=null && !baseLineView.Disposing && !baseLineView.IsDisposed)
            {
                baseLineView.BringToFront();
                return;
            }
            baseLineView = new BaseLineView(key, devices, restoreMode);
            RepositoryViews[key] = baseLineView;
            baseLineView.FormClosed += View_FormClosed;
            baseLineView.Show();
        }
        /// <summary>
        /// Shows a modal select-mode view for a single device and returns the backup picked there,
        /// or null when the dialog ends with anything other than OK.
        /// </summary>
        public static BackupData SearchForBackup(IDevice device)
        {
            BackupData backupData=null;
            IEnumerable<IDevice> devices = new List<IDevice>(new IDevice[] { device });
            // The key is built with the restore flag set although the view is created in select
            // mode, so this shares a registry slot with a restore view of the same single device
            // and closes that view first.
            string key = GetKey(devices, true);
            BaseLineView baseLineView = null;
            if (RepositoryViews.TryGetValue(key, out baseLineView) && baseLineView != null && !baseLineView.Disposing && !baseLineView.IsDisposed)
            {
                baseLineView.Close();
            }
            baseLineView = new BaseLineView(key, devices, false, true);
            // The lambda writes into the local variable, which is why the result is available once
            // ShowDialog returns.
            baseLineView.backupSelected += (BackupData data) => backupData = data;
            RepositoryViews[key] = baseLineView;
            baseLineView.FormClosed += View_FormClosed;
            DialogResult dr = baseLineView.ShowDialog();
            // Discards a backup chosen earlier when the dialog was closed without OK.
            if(dr!= DialogResult.OK) { backupData = null; }
            return backupData;
        }

        /// <summary>
        /// Removes the registry entry only when it still points at this same instance, so closing
        /// an older view cannot drop a newer view registered under the same key.
        /// </summary>
        private static void View_FormClosed(object sender, FormClosedEventArgs e)
        {
            BaseLineView baseLineView = sender as BaseLineView;
            if (baseLineView == null) { return; }
            BaseLineView bl;
            if (RepositoryViews.TryGetValue(baseLineView.Key, out bl) &&
                (object)baseLineView == (object)bl)
            {
                RepositoryViews.Remove(baseLineView.Key);
            }
        }

        private DateTimePicker m_from;
        private DateTimePicker m_dateTo;
        private System.Windows.Forms.Label m_toLabel;
        private System.Windows.Forms.Label m_fromLabel;
        private System.ComponentModel.IContainer components;
        private SplitContainer m_splitContainer;
        Design.IxdalinStyle2018.Button m_backupButton;
        /// <summary>
        /// Yields the backups whose time falls between the start of the "from" day and midnight
        /// after the "to" day, inclusive at both ends, and that belong to the view's devices. For
        /// example, a "to" picker set to 5 March 14:30 becomes 6 March 00:00, so backups from
        /// anywhere on 5 March are included.
        /// </summary>
        private IEnumerable<KeyValuePair<string, BackupData>> GetBackups()
        {
            DateTime from = m_from.Value;
            DateTime to = m_dateTo.Value;
            from = new DateTime(from.Year, from.Month, from.Day, 0, 0, 0);
            to = new DateTime(to.Year, to.Month, to.Day, 0, 0, 0).AddDays(1);
            // Enumeration follows BackupsByFile's own order, which decides which entries land on
            // the first page.
            foreach (KeyValuePair<string, BackupData> kvp in BackupData.BackupsByFile)
            {
                if (kvp.Value != null &&
                    kvp.Value.DateTime >= from &&
                    kvp.Value.DateTime <= to &&
                    IsValidBackup(kvp.Value, m_devices))
                { yield return kvp; }
            }
        }

        /// <summary>
        /// Fills the restore-point tree with up to fifteen backups. With startItem null the tree is
        /// cleared and filling starts at the first match; otherwise entries are skipped until that
        /// exact instance is met and the new page is appended. The device tree is cleared in both
        /// cases.
        /// </summary>
        private void InitalizeList(BackupData startItem = null, bool setTimeSpans = false)
        {
            // Post-decrement lets values 15 down to 1 through, so fifteen nodes are added and the
            // sixteenth backup only marks where the next page starts.
            int numNodes = 15;
            tree[Devices].RemoveNodes();
            if (startItem == null) { tree[ResPoints].RemoveNodes(); }
            List<CNode> nodes = new List<CNode>();
            // Both bounds start at the current time and only widen, so "to" is never earlier than
            // now and "from" is never later than now.
            DateTime from = DateTime.Now;
            DateTime to = from;
            BackupData previousBackup = null;
            foreach (KeyValuePair<string, BackupData> kvp in GetBackups())
            {
                BackupData backupData = kvp.Value;
                if (startItem != null)
                {
                    // Compares by reference, so the start item must be the same instance held in
                    // BackupsByFile.
                    if ((object)backupData != (object)startItem) { continue; }
                    else { startItem = null; }
                }
                if (numNodes-- == 0)
                {
                    previousBackup = backupData;
                    break;
                }
                if (kvp.Value.DateTime < from) { from = kvp.Value.DateTime; }
                if (kvp.Value.DateTime > to) { to = kvp.Value.DateTime; }
                int i = 0;
                string key = kvp.Key;
                // For old-format entries the key also gets the first device's RTC image file; the
                // first entry is a struct, so an empty Data yields a null Value and nothing is
                // appended.
                if (kvp.Value.Message == BackupData.OldFormatComment)
                {
                    var e = kvp.Value.Data.FirstOrDefault();
                    if (e.Value != null) { key += "/" + e.Value.RTCImageFile; }
                }
                
                CNode node = new CNode("", key);
                node.Tag = kvp.Value;
                node.ColText = new SortedList<int, string>();
                // Column texts follow MetaData.RevisionColumns order, and a key missing from the
                // backup gives an empty cell, so column positions stay aligned with the headers
                // set in the constructor.
                foreach (KeyValuePair<string, Tuple<string, int>> item in MetaData.RevisionColumns)
                {
                    string content = string.Empty;
                    if (!kvp.Value.TryGetValue(item.Key, out content)) { content = string.Empty; }
                    node.ColText.Add(i++, content);
                }
                nodes.Add(node);
            }
            // A lazy-load node stands for the remaining backups; when triggered it removes itself
            // and calls InitalizeList again, starting at the sixteenth backup, which appends the
            // next page of fifteen.
            if (previousBackup != null)
            {
                LazyLoadNode lln = new DBControls.LazyLoadNode(new Action<LazyLoadNode>(
                    (n) =>
                    {
                        tree[ResPoints].TreeView.RemoveNode(n);
                        BackupData backupData = n.Tag as BackupData;
                        if (backupData != null)
                        { this.InitalizeList(backupData, setTimeSpans); }
                    }
                    ));
                lln.Tag = previousBackup;
                tree[ResPoints].TreeView.AddNode(null, lln);
            }
            tree[ResPoints].AddNodes(nodes);
            if (setTimeSpans)
            {
                // startItem is set to null once it is reached, so the "from" picker is only moved
                // when the start item was found or none was given, and no further page remains.
                // The "to" picker is always set.
                if (startItem == null && previousBackup == null) { m_from.Value = from; }
                m_dateTo.Value = to;
            }
        }
        /// <summary>
        /// Disposes the designer container before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and positions the date pickers, labels, split container and action button; the
        /// trees are added later by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_from = new System.Windows.Forms.DateTimePicker();
            this.m_dateTo = new System.Windows.Forms.DateTimePicker();
            this.m_toLabel = new System.Windows.Forms.Label();
            this.m_fromLabel = new System.Windows.Forms.Label();
            this.m_splitContainer = new System.Windows.Forms.SplitContainer();
            this.m_backupButton = new Design.IxdalinStyle2018.Button();
            ((System.ComponentModel.ISupportInitialize)(this.m_splitContainer)).BeginInit();
            this.m_splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_from
            // 
            this.m_from.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_from.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.m_from.Location = new System.Drawing.Point(526, 13);
            this.m_from.MinDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
            this.m_from.Name = "m_from";
            this.m_from.Size = new System.Drawing.Size(100, 20);
            this.m_from.TabIndex = 1;
            // 
            // m_dateTo
            // 
            this.m_dateTo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_dateTo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.m_dateTo.Location = new System.Drawing.Point(672, 13);
            this.m_dateTo.MinDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
            this.m_dateTo.Name = "m_dateTo";
            this.m_dateTo.Size = new System.Drawing.Size(100, 20);
            this.m_dateTo.TabIndex = 2;
            // 
            // m_toLabel
            // 
            this.m_toLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_toLabel.AutoSize = true;
            this.m_toLabel.Location = new System.Drawing.Point(643, 16);
            this.m_toLabel.Name = "m_toLabel";
            this.m_toLabel.Size = new System.Drawing.Size(23, 13);
            this.m_toLabel.TabIndex = 3;
            this.m_toLabel.Text = "To:";
            this.m_toLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // m_fromLabel
            // 
            this.m_fromLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_fromLabel.AutoSize = true;
            this.m_fromLabel.Location = new System.Drawing.Point(488, 16);
            this.m_fromLabel.Name = "m_fromLabel";
            this.m_fromLabel.Size = new System.Drawing.Size(33, 13);
            this.m_fromLabel.TabIndex = 4;
            this.m_fromLabel.Text = "From:";
            this.m_fromLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // m_splitContainer
            // 
            this.m_splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_splitContainer.Location = new System.Drawing.Point(13, 40);
            this.m_splitContainer.Name = "m_splitContainer";
            this.m_splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // m_splitContainer.Panel1
            // 
            this.m_splitContainer.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.m_splitContainer.Size = new System.Drawing.Size(759, 380);
            this.m_splitContainer.SplitterDistance = 176;
            this.m_splitContainer.TabIndex = 5;
            // 
            // m_backupButton
            // 
            this.m_backupButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_backupButton.Location = new System.Drawing.Point(13, 426);
            this.m_backupButton.Name = "m_backupButton";
            this.m_backupButton.Size = new System.Drawing.Size(120, 22);
            this.m_backupButton.TabIndex = 7;
            this.m_backupButton.Text = "Backup";
            this.m_backupButton.UseVisualStyleBackColor = true;
            this.m_backupButton.Click += new System.EventHandler(this.BackupClick);
            // 
            // BaseLineView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 461);
            this.Controls.Add(this.m_backupButton);
            this.Controls.Add(this.m_splitContainer);
            this.Controls.Add(this.m_fromLabel);
            this.Controls.Add(this.m_toLabel);
            this.Controls.Add(this.m_dateTo);
            this.Controls.Add(this.m_from);
            this.MinimumSize = new System.Drawing.Size(800, 500);
            this.Name = "BaseLineView";
            this.Text = "Version history";
            ((System.ComponentModel.ISupportInitialize)(this.m_splitContainer)).EndInit();
            this.m_splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Sets the modes before InitializeComponent so the button text and enabled state can be
        /// chosen right after the controls exist.
        /// </summary>
        private BaseLineView(string key, IEnumerable<IDevice> devices = null, bool restoreMode = false, bool selectMode = false)
        {
            Key = key;
            m_selectMode = selectMode;
            m_restoreMode = restoreMode;
            InitializeComponent();
            Icon = IconManager.CmIcon;
            Text = tr("Configuration repository");
            // In restore and select mode the button starts disabled and is enabled later by
            // BaseLineView_nodeSelected once the device tree holds an enabled node.
            m_backupButton.Text = restoreMode ? Restore : selectMode ? Select : Backup;
            if (selectMode)
            {
                Text = tr("Backups available for selected device(s)");
                m_backupButton.DialogResult = DialogResult.OK;
                m_backupButton.Enabled = false;
            }
            BackColor = ColorScheme.DialogBackgroundColor;
            if (restoreMode) { m_backupButton.Enabled = false; }
            // Opens the pickers to their full range so the first InitalizeList sees every backup;
            // with setTimeSpans it then narrows them to the dates actually listed.
            this.m_from.Value = this.m_from.MinDate;
            this.m_dateTo.Value = this.m_dateTo.MaxDate;
            tree[ResPoints].TreeView.MultiSelect = true;
            tree[ResPoints].TreeView.MultiSelectRule = DevComponents.AdvTree.eMultiSelectRule.AnyNode;
            m_splitContainer.Panel1.Controls.Add(tree[ResPoints]);
            tree[ResPoints].Dock = DockStyle.Fill;
            List<KeyValuePair<string, int>> backupColHeaders = new List<KeyValuePair<string, int>>();
            List<KeyValuePair<string, int>> deviceColHeaders = new List<KeyValuePair<string, int>>();
            // Header captions and widths come from MetaData, matching the column texts that
            // InitalizeList and BackupFolderSelected fill in.
            foreach (KeyValuePair<string, Tuple<string, int>> kvp in MetaData.RevisionColumns)
            {
                backupColHeaders.Add(new KeyValuePair<string, int>(kvp.Value.Item1, kvp.Value.Item2));
            }
            tree[ResPoints].AddColumnHeads(backupColHeaders);

            m_splitContainer.Panel2.Controls.Add(tree[Devices]);
            tree[Devices].Dock = DockStyle.Fill;
            foreach (KeyValuePair<string, Tuple<string, int>> kvp in MetaData.ContentColumns)
            {
                deviceColHeaders.Add(new KeyValuePair<string, int>(kvp.Value.Item1, kvp.Value.Item2));
            }
            tree[Devices].SetImages(IconList.List);
            tree[Devices].AddColumnHeads( deviceColHeaders);

            tree[ResPoints].nodeSelected += BackupFolderSelected;
            tree[Devices].nodeSelected += BaseLineView_nodeSelected;
            tree[ResPoints].TreeView.NodeDoubleClick += OnNodeDoubleClick;
            tree[Devices].TreeView.NodeDoubleClick += OnNodeDoubleClick;
            if (devices != null)
            {
                m_devices = new List<IDevice>();
                // Duplicates are dropped so each device is matched and listed once.
                foreach (IDevice device in devices)
                {
                    if (!m_devices.Contains(device)) { m_devices.Add(device); }
                }
            }
            InitalizeList(null, true);
            InitContextMenu();
            if (restoreMode | restoreMode)
            {
                // Selecting the first restore point fills the device tree and re-evaluates the
                // button.
                if (tree[ResPoints].TreeView.Nodes.Count > 0) { tree[ResPoints].TreeView.SelectNode(tree[ResPoints].TreeView.Nodes[0], DevComponents.AdvTree.eTreeAction.Keyboard); }
            }
        }

        /// <summary>
        /// Double-click follows the view's mode: select in select mode, restore in restore mode,
        /// otherwise compare with the previous restore point.
        /// </summary>
        private void OnNodeDoubleClick(object sender, DevComponents.AdvTree.TreeNodeMouseEventArgs e)
        {
            if (m_selectMode) { SelectClick(); }
            else if(m_restoreMode) { RestoreClick(); }
            else { ComparePrev(); }
        }

        /// <summary>
        /// Each call builds a new item, because a ToolStripItem belongs to one owner at a time and
        /// both menus need their own copies.
        /// </summary>
        private ToolStripMenuItem CreateItem(MenuActions ma)
        {
            ToolStripMenuItem tsmi = new ToolStripMenuItem();
            tsmi.Text = m_contextMenuText[ma];
            tsmi.Click += Mi_Click;
            tsmi.Tag = ma;
            return tsmi;
        }

        private void Mi_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
            if (tsmi == null) { return; }
            switch ((MenuActions)tsmi.Tag)
            {
                case MenuActions.CompareSnapshots: { CompareSelected(); break; }
                case MenuActions.ComparePrevious: { ComparePrev(); break; }
                case MenuActions.Restore: { RestoreClick(); break; }
                case MenuActions.CompareWithCurrent: { Compare(); break; }
            }
        }
        /// <summary>
        /// Both menus get every action; the initial hiding is only a default, since the Opening
        /// handlers recompute visibility each time a menu opens.
        /// </summary>
        private void InitContextMenu()
        {
            m_contextMenus[1] = new ContextMenuStrip();
            m_contextMenus[0] = new ContextMenuStrip();
            foreach (MenuActions ma in TopLevelMenu)
            {
                m_contextMenus[1].Items.Add(CreateItem(ma));
                m_contextMenus[0].Items.Add(CreateItem(ma));
            }
            tree[ResPoints].TreeView.ContextMenuStrip = m_contextMenus[0];
            tree[Devices].TreeView.ContextMenuStrip = m_contextMenus[1];
            tree[ResPoints].TreeView.ContextMenuStrip.Opening += BackupsOpening;
            tree[Devices].TreeView.ContextMenuStrip.Opening += DevicesOpening;
            GetItem(m_contextMenus[1], MenuActions.CompareSnapshots).Visible = false;
            GetItem(m_contextMenus[0], MenuActions.CompareWithCurrent).Visible = false;
            GetItem(m_contextMenus[0], MenuActions.Restore).Visible = false;
        }
        /// <summary>
        /// Searches the strip and then nested drop-downs recursively for the item tagged with the
        /// action; returns null when none matches.
        /// </summary>
        private ToolStripMenuItem GetItem(ContextMenuStrip strip, MenuActions ma)
        {
            foreach (ToolStripMenuItem tsmi in strip.Items)
            {
                if (tsmi != null)
                {
                    if ((MenuActions)tsmi.Tag == ma) { return tsmi; }
                    if (tsmi.HasDropDownItems)
                    {
                        ToolStripMenuItem item = GetItem(tsmi, ma);
                        if (item != null) { return item; }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same search over a menu item's drop-down items, used for the recursive step.
        /// </summary>
        private ToolStripMenuItem GetItem(ToolStripMenuItem strip, MenuActions ma)
        {
            foreach (ToolStripMenuItem tsmi in strip.DropDownItems)
            {
                if (tsmi != null)
                {
                    if ((MenuActions)tsmi.Tag == ma) { return tsmi; }
                    if (tsmi.HasDropDownItems)
                    {
                        ToolStripMenuItem item = GetItem(tsmi, ma);
                        if (item != null) { return item; }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Does nothing when the action is not found in the strip.
        /// </summary>
        private void SetItemEnabled(ContextMenuStrip strip, MenuActions ma, bool enabled)
        {
            ToolStripMenuItem tsmi = GetItem(strip, ma);
            if (tsmi != null) { tsmi.Enabled = enabled; }

        }

        /// <summary>
        /// Cancels the menu when nothing is selected, otherwise shows only actions the selection
        /// supports: comparing two restore points needs exactly two with settings, and the
        /// single-selection actions need settings, RTC data or an earlier backup respectively.
        /// </summary>
        private void BackupsOpening(object sender, CancelEventArgs e)
        {
            ContextMenuStrip cms = sender as ContextMenuStrip;
            DynTreeControl tree = this.tree[ResPoints];
            if (tree.TreeView.SelectedNodes == null || tree.TreeView.SelectedNodes.Count == 0)
            {
                e.Cancel = true;
            }
            var selectedNodes = tree.GetSelectedNodes();
            if (selectedNodes == null || selectedNodes.Count == 0 || selectedNodes.FirstOrDefault()==null)
            {
                e.Cancel = true;
                return;
            }
            IEnumerable<BackupData> bds = GetSelectedBackups();
            // With two selected, the first and last entries are the two backups compared.
            BackupData bd = bds.FirstOrDefault();
            BackupData bd2 = bds.LastOrDefault();
            int count = bds.Count();
            GetItem(cms, MenuActions.CompareSnapshots).Visible = count == 2 && HasSettings(bd) && HasSettings(bd2);
            GetItem(cms, MenuActions.CompareWithCurrent).Visible = count == 1 && HasSettings(bd);
            GetItem(cms, MenuActions.Restore).Visible = count == 1 && HasRTC(bd);
            GetItem(cms, MenuActions.ComparePrevious).Visible = count == 1 && HasSettings(bd) && GetPreviousBackup(bd)!=null;
        }

        /// <summary>
        /// Visibility is derived from the restore points selected in the upper tree, while the
        /// lower tree's selection only adds the conditions that all selected device nodes are
        /// enabled and, for the previous comparison, that exactly one is selected.
        /// </summary>
        private void DevicesOpening(object sender, CancelEventArgs e)
        {
            ContextMenuStrip cms = sender as ContextMenuStrip;
            DynTreeControl tree = this.tree[Devices];
            if (tree.TreeView.SelectedNodes == null || tree.TreeView.SelectedNodes.Count == 0)
            {
                e.Cancel = true;
            }
            var selectedNodes = tree.GetSelectedNodes();
            if (selectedNodes == null || selectedNodes.Count == 0 || selectedNodes.FirstOrDefault()==null)
            {
                e.Cancel = true;
                return;
            }
            IEnumerable<BackupData> bds = GetSelectedBackups();
            BackupData bd = bds.FirstOrDefault();
            BackupData bd2 = bds.LastOrDefault();
            int count = bds.Count();
            GetItem(cms, MenuActions.CompareSnapshots).Visible = false;
            GetItem(cms, MenuActions.CompareWithCurrent).Visible = count == 1 && selectedNodes.All(n =>n.Enabled) && HasSettings(bd);
            GetItem(cms, MenuActions.Restore).Visible = count == 1 && selectedNodes.All(n => n.Enabled) && HasRTC(bd);
            GetItem(cms, MenuActions.ComparePrevious).Visible = count == 1 && selectedNodes.Count==1 && HasSettings(bd) && GetPreviousBackup(bd) != null;
        }
        /// <summary>
        /// Without a device filter every backup qualifies; otherwise the backup needs data for at
        /// least one of the devices.
        /// </summary>
        private bool IsValidBackup(BackupData backup, IEnumerable<IDevice> devices)
        {
            if (devices == null) { return true; }
            foreach (IDevice device in devices)
            {
                DeviceBackupData dbd;
                if (backup.TryGetByDevice(device, out dbd)) { return true; }
            }            
            return false;
        }

        /// <summary>
        /// Without a filter each selected entry is resolved by MAC, then by URL ID, and otherwise
        /// wrapped in an UnknownDevice built from the stored type, name and URL. With a filter only
        /// entries matching a filtered device are kept.
        /// </summary>
        private List<IDevice> GetSelectedDevices()
        {
            List<IDevice> devices = new List<IDevice>();
            IDevice device = null;
            foreach (var n in tree[Devices].GetSelectedNodes())
            {
                DeviceBackupData dbd = n.Tag as DeviceBackupData;
                if (m_devices == null)
                {
                    device = DeviceManager.GetDeviceByMacAddress(dbd.MAC);
                    if (device == null) { device = DeviceManager.GetDeviceByUrlID(dbd.UrlID); }
                    if (device == null) { device = new UnknownDevice(DeviceTypes.GetTypeFromGUIString(dbd.Type), dbd.Name, new RcppTools.Url(dbd.URL)); }
                    devices.Add(device);
                }
                else if (TryGetDevice(dbd, out device))
                {
                    devices.Add(device);
                }
            }
            return devices;
        }
        /// <summary>
        /// Falls back when no device node is selected: the filtered device set if there is one,
        /// otherwise every transfer-capable device known to the system configuration.
        /// </summary>
        private List<IDevice> GetDevices()
        {
            List<IDevice> devices = GetSelectedDevices();
            if (devices.Count() == 0)
            {
                if (m_devices == null)
                {
                    foreach (ISystemConfig sd in SystemConfigCollection.SystemDataServerDictionary.Values)
                    {
                        foreach (SCDevice device in sd.SCDeviceCollection.Devices)
                        {
                            IUrl url = device.URL;
                            string ipAddress = url != null ? url.URL : string.Empty;
                            string scMAC = device.MAC;
                            string id = device.ID;
                            // Entries without an ID or URL, or with an empty or all-zero address,
                            // are skipped.
                            if (id.Length == 0 || url == null ||
                                string.IsNullOrEmpty(ipAddress) || ipAddress == "0.0.0.0") { continue; }
                            // A MAC counts as valid only at 17 characters, the length of six hex
                            // pairs with five separators.
                            bool macValid = !string.IsNullOrEmpty(scMAC) && scMAC.Length == 17;

                            var ddd = DeviceManager.GetDeviceListByUrlID(url.ID);
                            // When several devices share the URL ID, the list is narrowed to those
                            // with the same MAC, ignoring case, or to those without a MAC when the
                            // configured MAC is not valid.
                            if (ddd.Count() > 1)
                            {
                                if (macValid) { ddd = ddd.Where(d => string.Equals(d.MacAddress, scMAC, StringComparison.OrdinalIgnoreCase)).ToList(); }
                                else { ddd = ddd.Where(d => string.IsNullOrEmpty(d.MacAddress)).ToList(); }
                            }
                            // The flag is set outside the inner loop, so once one device's
                            // credentials differ, every later device in the same list is
                            // reconnected as well.
                            bool changed = false;

                            foreach (IDevice device2 in ddd)
                            {
                                if (HttpTransferDialog.TransferSupported.Contains(device2.DeviceClassType))
                                {

                                    // Copies password and user name from the system configuration
                                    // into the device's URL and reconnects it so the new
                                    // credentials take effect.
                                    if (!SecureStringTools.IsEqual(device2.URL.SecurePassword, url.SecurePassword))
                                    {
                                        changed=true;
                                        device2.URL.SecurePassword = url.SecurePassword;
                                    }
                                    if (device2.URL.Username != url.Username)
                                    {
                                        changed = true;
                                        device2.URL.Username = url.Username;
                                    }
                                    if (changed) { device2.Reconnect(); }
                                    devices.Add(device2);
                                }
                            }
                        }
                    }
                }
                else { devices.AddRange(m_devices); }
            }
            return devices;
        }
        /// <summary>
        /// Narrows GetDevices to the devices that have an entry in the given backup; a null backup
        /// keeps them all.
        /// </summary>
        private List<IDevice> GetActiveDevices(BackupData backupData = null)
        {
            List<IDevice> devices = GetDevices();
            if (backupData != null)
            {
                devices = devices.Where(d => backupData.TryGetByDevice(d, out DeviceBackupData x)).ToList();
            }
            return devices;
        }
        /// <summary>
        /// Keeps only devices that have an entry in every given backup, applying one filter per
        /// backup.
        /// </summary>
        private List<IDevice> GetActiveDevices(IEnumerable<BackupData> backupData = null)
        {
            List<IDevice> devices = GetDevices();
            if (backupData != null)
            {
                foreach (var bD in backupData)
                {
                    devices = devices.Where(d => bD.TryGetByDevice(d, out DeviceBackupData x)).ToList();
                }
            }
            return devices;
        }
        /// <summary>
        /// Returns the first backup in BackupsByFile order that is older than current, has settings
        /// and contains any of current's active devices, or null when none does.
        /// </summary>
        private BackupData GetPreviousBackup(BackupData current)
        {
            List<IDevice> devices = GetActiveDevices(current);
            return BackupData.BackupsByFile.FirstOrDefault(kvp =>
             kvp.Value.DateTime<current.DateTime &&
             HasSettings(kvp.Value) &&
             devices.Any(d => kvp.Value.TryGetByDevice(d, out _))).Value;
        }
        /// <summary>
        /// Lazy sequence, so each Count or FirstOrDefault by callers re-reads the current tree
        /// selection.
        /// </summary>
        private IEnumerable<BackupData> GetSelectedBackups()
        {
            foreach (var n in tree[ResPoints].GetSelectedNodes())
            {
                if (n != null)
                {
                    BackupData bd = n.Tag as BackupData;
                    if (bd != null) { yield return bd; }
                }
            }
        }
        private BackupData GetSelectedBackup()
        {
            return GetSelectedBackups().FirstOrDefault();
        }
        /// <summary>
        /// True only when at least one active device exists and each of them has settings stored in
        /// this backup.
        /// </summary>
        private bool HasSettings(BackupData backupData)
        {
            List<IDevice> devices = GetActiveDevices(backupData);
            if (devices.Count == 0) { return false; }
            foreach (IDevice d in GetActiveDevices(backupData))
            {
                DeviceBackupData dbd = null;
                if (!backupData.TryGetByDevice(d, out dbd) ||
                    !dbd.HasSettings) { return false; }
            }
            return true;
        }
        /// <summary>
        /// True when each active device has RTC data in this backup; unlike HasSettings, an empty
        /// device list also yields true.
        /// </summary>
        private bool HasRTC(BackupData backupData)
        {
            foreach (IDevice d in GetActiveDevices(backupData))
            {
                DeviceBackupData dbd = null;
                if (!backupData.TryGetByDevice(d, out dbd) ||
                    !dbd.HasRCT) { return false; }
            }
            return true;
        }


        /// <summary>
        /// Rebuilds the device tree from all selected restore points, one node per distinct URL ID,
        /// MAC and GUID combination, then re-checks the button state.
        /// </summary>
        private void BackupFolderSelected(string id)
        {
            if (m_restoreMode || m_selectMode) { m_backupButton.Enabled = false; }
            tree[Devices].RemoveNodes();
            IEnumerable <BackupData> backupDatas = GetSelectedBackups();
            if (backupDatas.Count() == 0) { return; }
            List<CNode> child = new List<CNode>();
            foreach (var backupData in backupDatas)
            {
                foreach (DeviceBackupData dbd in backupData.Data.Values)
                {
                    string key = $"{dbd.UrlID}_{dbd.MAC}_{dbd.Guid}";
                    if (!child.Any(n => n.ID == key))
                    {
                        CNode node = new CNode(dbd.Name, key);
                        node.ImageIndex = dbd.Icon;
                        // With a device filter, entries for devices outside the filter are shown
                        // but disabled, which keeps them out of the restore and select actions.
                        node.Enabled = m_devices == null || TryGetDevice(dbd, out _);
                        int i = 0;
                        node.Tag = dbd;
                        node.ColText = new SortedList<int, string>();
                        foreach (KeyValuePair<string, Tuple<string, int>> item in MetaData.ContentColumns)
                        {
                            string content = string.Empty;
                            if (!dbd.TryGetValue(item.Key, out content)) { content = string.Empty; }
                            node.ColText.Add(i++, content);
                        }

                        child.Add(node);
                    }
                }
            }
            // Button state is evaluated after the nodes exist, since it counts enabled device
            // nodes.
            tree[Devices].AddNodes(child, true);
            BaseLineView_nodeSelected(null);
        }

        /// <summary>
        /// For each filtered device in turn, matches by MAC, then URL ID, then a non-empty GUID;
        /// the first device matching any of these wins. Returns false without a filter.
        /// </summary>
        private bool TryGetDevice(DeviceBackupData dbd, out IDevice device)
        {
            device = null;
            if (m_devices == null) { return false; }
            foreach (IDevice d in m_devices)
            {
                if (d.MacAddress == dbd.MAC) { device = d; return true; }
                if (d.URL.ID == dbd.UrlID) {device = d;  return true; }
                if (!string.IsNullOrEmpty(d.GUID) && d.GUID == dbd.Guid) { device = d; return true; }
            }
            return false;
        }

        /// <summary>
        /// Only in restore or select mode, enables the button when the device tree holds at least
        /// one enabled node, whether or not it is selected.
        /// </summary>
        private void BaseLineView_nodeSelected(string id)
        {
            if (m_backupButton.Text == Restore || m_selectMode)
            {
                m_backupButton.Enabled = tree[Devices].GetNodes().Count(n => n.Enabled) > 0;
            }
        }

        /// <summary>
        /// Dispatches on the button text set in the constructor.
        /// </summary>
        private void BackupClick(object sender, EventArgs e)
        {
            if (m_backupButton.Text == Backup)
            {
                DownloadToRepoDialog dtr = new DownloadToRepoDialog(GetDevices());
                dtr.ShowDialog();
                // After a backup the pickers are reopened to the full range and the list reloaded,
                // so the new restore point can appear.
                this.m_from.Value = this.m_from.MinDate;
                this.m_dateTo.Value = this.m_dateTo.MaxDate;
                InitalizeList(null, true);
            }
            else if (m_backupButton.Text == Select)
            {
                SelectClick();
            }
            else { RestoreClick(); }
        }

        /// <summary>
        /// Compares each active device with the corresponding backup from the previous restore point. 
        /// Requires a single valid backup selection.
        /// </summary>
        private void ComparePrev()
        {
            // Uses the first selected restore point as the newer side of the comparison.
            BackupData actual = GetSelectedBackup();
            if(actual == null) { ShowMessage(MissingRepo, InvalidSelection); return; }
            IEnumerable<IDevice> devices = GetActiveDevices(actual);
            BackupData previous = GetPreviousBackup(actual);
            if(previous == null) { ShowMessage(tr("Previous backup for actual selection can not be found."),IncompleteRepository); return; }
            Compare(devices, previous, actual, tr("Previous")+" "+previous.DateTime.ToShortDateString()+" "+previous.DateTime.ToShortTimeString(),tr("Selected")+" "+actual.DateTime.ToShortDateString()+" "+actual.DateTime.ToShortTimeString());
        }

        /// <summary>
        /// Compares each active device with the corresponding backed up entry. 
        /// Requires two valid backup selections.
        /// </summary>
        private void CompareSelected()
        {
            // The sequence is re-read for the count and the two items; the first and last selected
            // become the older and newer side, and only devices present in both are compared.
            IEnumerable<BackupData> bDs = GetSelectedBackups();
            if (bDs.Count() != 2) { ShowMessage(tr("Comparison possible only for 2 valid system backups"), InvalidSelection); return; }
            var devices = GetActiveDevices(bDs);
            Compare(devices, bDs.FirstOrDefault(), bDs.LastOrDefault());
        }

        /// <summary>
        /// Compares each active device with the corresponding backed up entry. 
        /// Requires a single valid backup selection.
        /// </summary>
        private void Compare()
        {
            // A null selection makes GetActiveDevices return all devices, so the null check below
            // is what rejects it.
            BackupData bd = GetSelectedBackup();
            IEnumerable<IDevice> devices = GetActiveDevices(bd);
            if (bd == null || devices.Count() == 0)
            {
                ShowMessage(MissingRepo,InvalidSelection);
                return;
            }
            // The snapshot dialog reads current settings from the devices; its result becomes the
            // newer side, labelled "Current".
            SettingsSnapshotDialog ssd = new SettingsSnapshotDialog(devices);
            if(ssd.ShowDialog()!= DialogResult.OK) { return; }
            Compare(devices, bd, ssd.BackupData, tr("Selected") + " " + bd.DateTime.ToShortDateString() + " " + bd.DateTime.ToShortTimeString(), tr("Current") + " " + ssd.BackupData.DateTime.ToShortDateString() + " " + ssd.BackupData.DateTime.ToShortTimeString());
        }
        /// <summary>
        /// Compares Settings
        /// </summary>
        private void Compare(IEnumerable<IDevice> devices,
            BackupData old, BackupData @new,string oldName=null,string newName =null)
        {
            // Labels default to the backup's short date and time. Only devices whose entries have
            // settings in both backups and whose two snapshots load are compared; each such device
            // advances the progress bar, so it may close before reaching its maximum.
            if (old == null || @new == null) { throw new ArgumentNullException(); }
            if (oldName == null) { oldName = old.DateTime.ToShortDateString() + " " + old.DateTime.ToShortTimeString(); }
            if (newName == null) { newName = @new.DateTime.ToShortDateString() + " " + @new.DateTime.ToShortTimeString(); }
            List<Diff> diffs = new List<Diff>();
            ProgressDialog.Instance.Value = 0;
            ProgressDialog.Instance.Maximum = devices.Count();
            ProgressDialog.Instance.Show();
            foreach (IDevice device in devices)
            {
                DeviceBackupData dbdOld = null;
                DeviceBackupData dbdNew = null;
                if (old.TryGetByDevice(device,out dbdOld) && dbdOld != null && dbdOld.HasSettings &&
                    @new.TryGetByDevice(device, out dbdNew) && dbdNew != null && dbdNew.HasSettings)
                {
                    SettingsSnap ss = null;
                    SettingsSnap ss2 = null;
                    if (dbdOld.TryGetSettings(out ss) && dbdNew.TryGetSettings(out ss2))
                    {
                        bool compareStatus;
                        var settingsDiff = ConfigDiffrence.Compare(device, ss, ss2, oldName, newName, out compareStatus);
                        ProgressDialog.Instance.Value++;

                        // Devices with no differences are left out, so an empty list means nothing
                        // differed.
                        if (settingsDiff.Count != 0) { diffs.Add(new Diff(device.URL.ID, oldName, newName, settingsDiff));}
                    }
                }
            }
            ProgressDialog.KillDialog();

            if (diffs.Count > 0)
            {
                string title = tr("Settings comparison");
                DiffrenceView2 diffView = new DiffrenceView2(title, diffs);
                diffView.Show();
            }
            else if (diffs.Count == 0)
            {
                ShowMessage(tr("No differences found.\r\nNote: Only values visible in user interface were comapred."), tr("No differences found"));
            }
        }

        /// <summary>
        /// Shows an information box with only an OK button, using TopMostMessageBox.
        /// </summary>
        private void ShowMessage(string message, string header)
        {
            TopMostMessageBox.Show(
                message,
                header,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Requires exactly one selected restore point; raising the event before setting
        /// DialogResult lets SearchForBackup capture the backup before the modal dialog closes.
        /// </summary>
        private void SelectClick()
        {
            var backups = GetSelectedBackups();
            if (backups.Count() != 1) { return; }
            backupSelected?.Invoke(backups.FirstOrDefault());
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Requires exactly one selected restore point and collects, for each active device with
        /// RTC data, the image file stored in the backup's directory, then hands them with the
        /// backup's RTC password to the restore dialog.
        /// </summary>
        private void RestoreClick()
        {
            var backups = GetSelectedBackups();
            if(backups.Count() !=1) { return; }
            BackupData backupData = backups.FirstOrDefault();
            if (backupData == null) { return; }
            IEnumerable<IDevice> activeDevices = GetActiveDevices(backupData);
            Dictionary<IDevice, UploadDialog.RtcImage> rtcImages = new Dictionary<IDevice, UploadDialog.RtcImage>();
            foreach (var device in activeDevices)
            {
                DeviceBackupData dbd = null;
                if (backupData.TryGetByDevice(device, out dbd))
                {
                    if (dbd.HasRCT)
                    {
                        UploadDialog.RtcImage image = null;
                        // If loading the image throws, the device is still added with a null
                        // image.
                        try
                        {
                            image = new UploadDialog.RtcImage(backupData.Directory + "/" + dbd.RTCImageFile);
                        }
                        catch (Exception)
                        {
                        }
                        rtcImages.Add(device, image);
                    }
                }
            }
            RestoreDialog rd = new RestoreDialog(rtcImages, backupData.RtcPassword);
            rd.ShowDialog();
        }
    }
}
