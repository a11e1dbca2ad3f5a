/*
 * Shows device configuration as a grid: a toolstrip of page groups, a row of page tabs, an
 * optional row of index tabs, and the resource view's tree placed below them. GetConfigXmlSuperSet
 * merges one config per distinct device type into a superset, using a static cache keyed by
 * hardware/software key and capability hash. SetConfigXML then turns the permitted page groups
 * into toolstrip buttons, and SetPages fills the tabs, after which CreatePage has the GridViewTree
 * build the selected page. Switching group or tab, reloading and releasing all ask first whether
 * unsaved values should be saved. The follow-up step waits in m_afterSave and runs at once, when
 * OnLinesSaved fires, or through the 5-second fallback that Save arms. Custom views add an
 * editable group of pages with a "+" tab, and CSV import shows a modal progress dialog that a
 * throttling timer refreshes.
 */
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using ElapsedEventHandler = System.Timers.ElapsedEventHandler;
using Timer = System.Timers.Timer;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    /// <summary>
    /// Instances come only from the static Create factory, because the constructor is private.
    /// </summary>
    public class GridView : UserControl
    {
        /// <summary>
        /// A non-zero handle stops redrawing that window and IntPtr.Zero lets it redraw again; the
        /// instance LockWindowUpdate/UnLockWindowUpdate pair wraps these calls with a nesting
        /// counter.
        /// </summary>
        [DllImport("user32", EntryPoint = "LockWindowUpdate")]
        public static extern bool LockWindowUpdate(IntPtr hwnd);

        /// <summary>
        /// SetResourceView sets this to null when the view has no tree; SetTreeSize and the
        /// buttonChecked continuation then do no layout or page work.
        /// </summary>
        private IFormsResourceView m_resourceView;
        /// <summary>
        /// Dock style and parent of the forms control, saved in SetResourceView before the control
        /// is undocked and moved into this grid; the Release continuation puts both back.
        /// </summary>
        private DockStyle m_styleBackup;
        private Control m_parentBackup;

        private ConfigXml m_config;

        /// <summary>
        /// Index into m_indexTab's pages; -1 means no index tab is selected, and ClearIndexTabs
        /// resets it to that.
        /// </summary>
        internal int m_selectedIndex = -1;
        /// <summary>
        /// Pending index value; while it is non-empty IdIndex returns it. UpdateIndexTab selects
        /// the tab whose value or display string matches it, then clears it once index tabs exist.
        /// </summary>
        string m_idIndexToSet;

        /// <summary>
        /// Nesting depth of LockWindowUpdate calls; only the step from 0 to 1 locks natively and
        /// only the step from 1 to 0 unlocks.
        /// </summary>
        protected int m_windowUpdateLocked;

        internal IFormsResourceView ResourceView => m_resourceView;

        /// <summary>
        /// Set by OnDeselecting when the user chose to save, and consumed by the OnSelecting that
        /// follows.
        /// </summary>
        bool m_saveChangesOnSelecting = false;
        /// <summary>
        /// Pending continuation to run after a save completes, or at once when nothing needs
        /// saving. Each continuation built here starts with ClearAfterSave, which sets this back to
        /// null.
        /// </summary>
        protected Action m_afterSave = null;

        // Limit the number of tab pages. If limit is 10, the user can only create 9 custom tab pages
        const int CustomTabsLimit = 10;

        private System.ComponentModel.IContainer components;
        internal GridViewTree m_treeView;
        internal DynToolStrip m_toolStrip;
        internal Panel m_topPanel;
        internal FlatTabControl.FlatTabControl m_tabControl;
        internal FlatTabControl.FlatTabControl m_indexTab;
        internal DevSysMonitorControl m_devMonitor;

        /// <summary>
        /// Example: with selected tab "Video" and IdIndex "2", "Video_2" is passed to GetFileName;
        /// with no selected tab the literal "GridView" is returned unchanged.
        /// </summary>
        public string TabName
        {
            get
            {
                if (m_tabControl.SelectedTab == null)
                {
                    return "GridView";
                }
                var name = m_tabControl.SelectedTab.Text;

                if (!string.IsNullOrEmpty(IdIndex))
                {
                    name += "_" + IdIndex;
                }
                name = CustomView.CustomPage.GetFileName(name, "GridView");
                return name;
            }
        }

        Dialogs.ProgressDialog m_progressDialog = null;
        GridViewCSV m_csv;

        static ConfigXmlCollection s_configXmlCollection = null;

        System.Threading.CancellationTokenSource m_tokenSource;

        /// <summary>
        /// Fetched lazily from the factory; while the factory yields null, every access asks again,
        /// and callers treat null as "no configuration data available".
        /// </summary>
        public static ConfigXmlCollection ConfigXmlCollection
        {
            get
            {
                if (s_configXmlCollection == null)
                {
                    s_configXmlCollection = ConfigXmlCollectionFactory.ConfigXmlCollection;
                }
                return s_configXmlCollection;
            }
        }

        /// <summary>
        /// Attribute names under which CreateElement stores the optional parent labels of
        /// custom-view elements.
        /// </summary>
        internal static string ParentLabel = "parentLabel";
        internal static string ParentLabel2 = "parentLabel2";

        public string SelectedPageAbsoluteCID
        {
            get
            {
                var page = m_tabControl.SelectedTab?.Tag as ConfigXmlPage;
                if (page != null)
                {
                    return page.AbsoluteCID;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Priority: a pending m_idIndexToSet wins, then the value of the selected index tab's
        /// ValueMapItem; otherwise the result is empty.
        /// </summary>
        public string IdIndex
        {
            get
            {
                if (!string.IsNullOrEmpty(m_idIndexToSet))
                {
                    return m_idIndexToSet;
                }
                if (m_selectedIndex < 0)
                {
                    return string.Empty;
                }
                var vm = m_indexTab.TabPages[m_selectedIndex].Tag as ValueMapItem;
                if (vm == null)
                {
                    return string.Empty;
                }
                return vm.Value;
            }
        }

        public bool IsCutomView => m_toolStrip.SelectedID == CustomView.CustomName;

        /// <summary>
        /// The outputs carry the selected tab's index and text even outside the custom group, but
        /// the result is true only when the custom group is active and a tab is selected.
        /// </summary>
        public bool TryGetCustomViewInfo(out int index, out string name)
        {
            index = -1;
            name = null;
            var isCutomView = IsCutomView;

            if (m_tabControl.SelectedTab != null)
            {
                index = m_tabControl.SelectedIndex;
                name = m_tabControl.SelectedTab.Text;
            }

            return isCutomView && index != -1;
        }

        /// <summary>
        /// True when there is no config, no page list, or the pages hold zero groups in total.
        /// </summary>
        public bool IsConfigEmpty
        {
            get
            {
                if (m_config == null)
                {
                    return true;
                }
                if (m_config.ConfigXmlPages != null)
                {
                    return m_config.ConfigXmlPages.Sum(p => p.ConfigXmlGroups.Count) == 0;
                }
                return true;
            }
        }

        public bool ButtonSetEnabled
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Looks up translations in the "GridView" context.
        /// </summary>
        static string tr(string text)
        {
            return Translator.Translate("GridView", text);
        }

        public System.Windows.Forms.Control Control => this;

        /// <summary>
        /// Latest import progress, written by UpdateImportStatus and copied into the dialog by
        /// OnProgressTimerElapsed under lock(this).
        /// </summary>
        int m_current = -1;
        int m_max = -1;
        string m_lastMessage = null;

        /// <summary>
        /// InitializeComponent must run first because SetResourceView clears and fills the controls
        /// it creates. The tab and toolstrip handlers are attached afterwards, so the clearing
        /// inside SetResourceView triggers no page creation.
        /// </summary>
        private GridView(IFormsResourceView resView)
        {
            m_resourceView = resView;
            InitializeComponent();
            m_treeView = new GridViewTree(this, resView);
            SetResourceView(resView);
            m_tabControl.SelectedIndexChanged += pageTabChanged;
            m_toolStrip.buttonChecked += buttonChecked;

            // From cancel:
            m_tabControl.Deselecting += this.OnDeselecting;
            m_tabControl.Selecting += this.OnSelecting;
        }

        /// <summary>
        /// Disables the main window's save button, resets the tree's changed flags, and drops any
        /// pending continuation. Because of this, unsaved values count as handled after every
        /// continuation.
        /// </summary>
        private void ClearAfterSave()
        {
            GlobalState.Instance.MainWindow?.SetSaveButtonActive(false);
            m_treeView.ClearChanged();
            m_afterSave = null;
        }

        /// <summary>
        /// When the user agreed to save, the switch is postponed: the save starts, and the
        /// continuation reselects e.TabPage once OnLinesSaved runs it. On that second pass
        /// m_saveChangesOnSelecting is false, so the else branch only clears state.
        /// </summary>
        private void OnSelecting(object sender, TabControlCancelEventArgs e)
        {
            if (m_saveChangesOnSelecting)
            {
                m_saveChangesOnSelecting = false;
                m_afterSave = () =>
                {
                    this.ClearAfterSave();
                    m_tabControl.SelectedTab = e.TabPage;
                };
                m_treeView.Save();
                // A still-pending continuation means the save has not finished yet, so this
                // selection is cancelled. If OnLinesSaved already ran during Save, m_afterSave is
                // null and the selection goes ahead.
                if (this.m_afterSave != null)
                {
                    e.Cancel = true;
                }
            }
            else
            {
                ClearAfterSave();
            }
        }

        /// <summary>
        /// Asks about unsaved changes before the current tab is left; a Yes answer is carried to
        /// OnSelecting.
        /// </summary>
        private void OnDeselecting(object sender, TabControlCancelEventArgs e)
        {
            m_saveChangesOnSelecting = WaitForSave();
        }

        /// <summary>
        /// Only the first device decides the result; with no devices the hash is 0 and an empty
        /// ConfigXml is returned.
        /// </summary>
        internal static ConfigXml CreateConfigXmlCollection(IIoTarget targets, out int hash)
        {
            if (targets.Devices.FirstOrDefault() != null)
            {
                return CreateConfigXmlCollection(targets.Devices.FirstOrDefault(), out hash);
            }
            hash = 0;
            return new ConfigXml();
        }

        /// <summary>
        /// Static, so all grid instances share it. The key combines the device's hardware/software
        /// key with the capability hash, so the same key with different capabilities gets a
        /// separate entry.
        /// </summary>
        static Dictionary<ConfigCacheDeviceKey, ConfigXml> s_cache = new Dictionary<ConfigCacheDeviceKey, ConfigXml>();

        /// <summary>
        /// The hash is the sum of the hash codes of the capability sets the device has; a missing
        /// set adds 0. Example: common set 5, no RCPP set, BiCom set 7 gives 12. When
        /// ConfigXmlCollection is null this returns null, while every other path returns a non-null
        /// ConfigXml.
        /// </summary>
        internal static ConfigXml CreateConfigXmlCollection(IDevice target, out int hash)
        {
            ConfigXml configXml = null;
            hash = 0;
            if (target != null)
            {
                var key = target.GetHwSwKey();

                // No data in this SDV, no need to look further.
                if (ConfigXmlCollection == null)
                {
                    return configXml;
                }

                // An empty key skips the lookup, and the result is a new empty ConfigXml with hash
                // 0.
                if (key.Length > 0)
                {
                    RcppTools.ConfCapabilityList capabilities;
                    hash += target.Capabilities.TryGetCommon(out capabilities) ? capabilities.GetHashCode() : 0;

                    RcppTools.ConfDeviceCapabilities rcppCapabilities;
                    hash += target.Capabilities.TryGetRcpp(out rcppCapabilities) ? rcppCapabilities.GetHashCode() : 0;

                    BiComTools.BiComDeviceProperties biComCapabilities;
                    hash += target.Capabilities.TryGetBiCom(out biComCapabilities) ? biComCapabilities.GetHashCode() : 0;

                    var deviceConfigKey = new ConfigCacheDeviceKey(key, hash);

                    // A missing entry or a cached null both lead to a fresh lookup by key.
                    if (!s_cache.ContainsKey(deviceConfigKey) ||
                        !s_cache.TryGetValue(deviceConfigKey, out configXml) ||
                        configXml == null)
                    {
                        configXml = ConfigXmlCollection.GetConfigXml(key);

                        // Fallback for forms
                        if (configXml == null && target.TypeInfo.IsFirmware)
                        {
                            configXml = ConfigXmlCollection.GetConfigXml("generic");
                        }

                        // A null result is cached too, but the null check above makes the next
                        // call look it up again.
                        s_cache[deviceConfigKey] = configXml;
                    }
                }
            }

            if (configXml == null)
            {
                configXml = new ConfigXml();
            }

            return configXml;
        }

        /// <summary>
        /// Returns null when there is no configuration data or no targets. Otherwise it merges one
        /// config per distinct key/hash pair and always adds the custom group and one page for each
        /// stored custom view.
        /// </summary>
        public ConfigXml GetConfigXmlSuperSet(IIoTarget targets)
        {
            List<ConfigXml> configs = new List<ConfigXml>();

            // No data in this SDV, no need to look further.
            if (ConfigXmlCollection == null)
            {
                return null;
            }

            if (targets == null)
            {
                return null;
            }

            bool zombied = !NetUtil.IsHostNet_192_168_x_x && targets.Devices.Any(d => d.URL.IpAddress == RcppDevice.NotConfiguredIP && d.ZombieTTL == 0);

            bool containsErrors = !zombied && targets.Devices.Count() > 0 && targets.Devices.Any(d => !string.IsNullOrEmpty(d.Error));

            List<ConfigCacheDeviceKey> usedHashes = new();
            ConfigXml configXmlCollection;
            foreach (var target in targets.Devices)
            {
                var hash = 0;
                ConfigXml config = CreateConfigXmlCollection(target, out hash);
                // Devices whose key and capability hash have already been seen contribute no second
                // config. Identical device types are merged only once into the superset.
                var usedKey = new ConfigCacheDeviceKey(target.GetHwSwKey(), hash);
                if (!usedHashes.Contains(usedKey))
                {
                    usedHashes.Add(usedKey);

                    // The "generic" config replaces an empty or missing one only when
                    // DeviceTools.IsKnownDevice accepts the whole device list, not just this
                    // target.
                    if (config == null || config.ConfigXmlPages.Count == 0)
                    {
                        if (DeviceTools.IsKnownDevice(targets.Devices))
                        {
                            config = ConfigXmlCollection.GetConfigXml("generic");
                        }
                    }

                    // The "generic" lookup can also yield null; such a device adds nothing to the
                    // superset.
                    if (config != null)
                    {
                        configs.Add(config);
                    }
                }
            }

            configXmlCollection = CreateSuperSet(configs);

            // The custom group is appended after the merged groups, so its button comes last
            // unless some device config already lists it.
            if (!configXmlCollection.ConfigXmlPageGroups.Any(pg => pg == CustomView.CustomName))
            {
                configXmlCollection.ConfigXmlPageGroups.Add(CustomView.CustomName);
            }
            foreach (CustomView.CustomPage p in CustomView.CustomViews)
            {
                CreateCustomPage(configXmlCollection, p);
            }

            return configXmlCollection;
        }

        /// <summary>
        /// Builds a new config from copies of the given pages. Pages with the same ID in the same
        /// group are merged, pages are sorted within their group by how many configs share them and
        /// their average position, and each merged page takes the name most configs use.
        /// </summary>
        public static ConfigXml CreateSuperSet(List<ConfigXml> configs)
        {
            var configXmlCollection = new ConfigXml(".", "TABLE_SUPERSET");

            // These eight groups are inserted first at zero usage, so they keep their positions
            // ahead of any group name that appears only in the device configs.
            Dictionary<string, PageOrder> pgUsage = new Dictionary<string, PageOrder>
            {
                { "General", new PageOrder() },
                { "Connectivity", new PageOrder() },
                { "Camera", new PageOrder() },
                { "Recording", new PageOrder() },
                { "Alarm", new PageOrder() },
                { "VCA", new PageOrder() },
                { "Network", new PageOrder() },
                { "Service", new PageOrder() },
            };

            configXmlCollection.ConfigXmlPageGroups = new ConfigXmlPageGroups();

            foreach (var cfg in configs)
            {
                if (cfg.ConfigXmlPageGroups != null)
                {
                    foreach (var pg in cfg.ConfigXmlPageGroups)
                    {
                        if (pgUsage.ContainsKey(pg))
                        {
                            pgUsage[pg].usage++;
                        }
                        else
                        {
                            pgUsage[pg] = new PageOrder(1);
                        }
                    }
                }
            }

            // Only groups listed by at least one config become page groups of the superset.
            foreach (var pgk in pgUsage.Where(x => x.Value.usage > 0))
            {
                configXmlCollection.ConfigXmlPageGroups.Add(pgk.Key);
            }

            foreach (var config in configs)
            {
                // pgPrio numbers each page by its 1-based position within its group in this one
                // config; it feeds the prio sum used for sorting.
                Dictionary<string, int> pgPrio = new Dictionary<string, int>();
                foreach (var page in config.ConfigXmlPages)
                {
                    // A page is taken only when its group was counted from some config's
                    // page-group list; other pages are skipped.
                    if (pgUsage.TryGetValue(page.PageGroup, out var po))
                    {
                        int order;
                        pgPrio.TryGetValue(page.PageGroup, out order);
                        pgPrio[page.PageGroup] = ++order;

                        // The first config with this page ID contributes a copy bound to the
                        // superset; later configs merge their groups into that copy through
                        // UpdatePage.
                        if (!po.pages.TryGetValue(page.ID, out var pu))
                        {
                            var newPage = new ConfigXmlPage(configXmlCollection, page);
                            configXmlCollection.ConfigXmlPages.Add(newPage);

                            if (!po.pages.ContainsKey(page.ID))
                            {
                                po.pages[page.ID] = new PageUsage();
                            }
                            po.pages[page.ID].page = newPage;
                        }
                        else
                        {
                            UpdatePage(pu.page, page);
                        }

                        // count is the number of configs that hold the page and prio is the sum of
                        // its positions, so prio / count is its average position.
                        po.pages[page.ID].count++;
                        po.pages[page.ID].prio += order;

                        if (po.pages[page.ID].names.ContainsKey(page.Name))
                        {
                            po.pages[page.ID].names[page.Name]++;
                        }
                        else
                        {
                            po.pages[page.ID].names[page.Name] = 1;
                        }
                    }
                }
            }

            // Each group gets a base of 10000 times its 1-based place in pgUsage, counting unused
            // groups too. The sort key is base + 100*configs/count + prio/count. Example: with 2
            // configs, a Camera page (base 30000) present in both at positions 1 and 3 scores
            // 30000+100+2 = 30102. One present only once at position 2 scores 30000+200+2 = 30202,
            // so it sorts after.
            Dictionary<string, int> pgIndex = new Dictionary<string, int>();
            int pi = 0;
            foreach (var pg in pgUsage)
            {
                pi += 10000;
                pgIndex[pg.Key] = pi;
            }

            // Sort pages
            configXmlCollection.ConfigXmlPages = configXmlCollection.ConfigXmlPages.OrderBy(p => pgIndex[p.PageGroup] + ((100 * configs.Count) / pgUsage[p.PageGroup].pages[p.ID].count) + (pgUsage[p.PageGroup].pages[p.ID].prio) / pgUsage[p.PageGroup].pages[p.ID].count).ToList();

            // Set final name
            foreach (var page in configXmlCollection.ConfigXmlPages)
            {
                // Picks the name used by the most configs; because the comparison is strict, the
                // first name met wins a tie. Example: {"Video": 2, "Stream": 1} gives "Video".
                string name = null;
                int cnt = 0;
                foreach (var n in pgUsage[page.PageGroup].pages[page.ID].names)
                {
                    if (n.Value > cnt)
                    {
                        cnt = n.Value;
                        name = n.Key;
                    }
                }

                if (name != null)
                {
                    page.Name = name;
                }
            }

            return configXmlCollection;
        }

        /// <summary>
        /// Groups are matched by AbsoluteCID. An unmatched group is added as a copy built with the
        /// true flag, and a matched one is merged child by child in UpdateGroup.
        /// </summary>
        private static void UpdatePage(ConfigXmlPage existingPage, ConfigXmlPage newPage)
        {
            foreach (var newGroup in newPage.ConfigXmlGroups)
            {
                ConfigXmlGroup xmlGroup = null;
                foreach (var existingGroup in existingPage.ConfigXmlGroups)
                {
                    if (existingGroup.AbsoluteCID == newGroup.AbsoluteCID)
                    {
                        xmlGroup = existingGroup;
                        break;
                    }
                }

                if (xmlGroup == null)
                {
                    existingPage.ConfigXmlGroups.Add(new ConfigXmlGroup(newGroup, true));
                }
                else
                {
                    UpdateGroup(xmlGroup, newGroup);
                }
            }
        }

        /// <summary>
        /// Child nodes are matched by AbsoluteCID, and only the first match counts. If the match is
        /// of the other kind (group against element), both locals stay null for the new node's
        /// kind, so a copy is added next to the existing node. Matched groups recurse, and matched
        /// elements are passed to UpdateElement.
        /// </summary>
        private static void UpdateGroup(ConfigXmlGroup existingGroup, ConfigXmlGroup newGroup)
        {
            foreach (var newNode in newGroup.ConfigXmlChildNodes)
            {
                ConfigXmlGroup group = null;
                ConfigXmlElement element = null;

                foreach (var existingNode in existingGroup.ConfigXmlChildNodes)
                {
                    if (existingNode.AbsoluteCID == newNode.AbsoluteCID)
                    {
                        if (existingNode is ConfigXmlGroup)
                        {
                            group = existingNode as ConfigXmlGroup;
                        }

                        if (existingNode is ConfigXmlElement)
                        {
                            element = existingNode as ConfigXmlElement;
                            break;
                        }
                        break;
                    }
                }

                if (group == null && newNode is ConfigXmlGroup)
                {
                    existingGroup.ConfigXmlChildNodes.Add(new ConfigXmlGroup(newNode as ConfigXmlGroup, true));
                }
                else
                if (element == null && newNode is ConfigXmlElement)
                {
                    existingGroup.ConfigXmlChildNodes.Add(new ConfigXmlElement(newNode as ConfigXmlElement, true));
                }
                else
                if (group != null && newNode is ConfigXmlGroup)
                {
                    UpdateGroup(group, newNode as ConfigXmlGroup);
                }
                else
                if (element != null && newNode is ConfigXmlElement)
                {
                    UpdateElement(element, newNode as ConfigXmlElement);
                }
            }
        }

        private static void UpdateElement(ConfigXmlElement existingElement, ConfigXmlElement newElement)
        {
        }

        /// <summary>
        /// Binds the grid to a view's tree and takes over its forms control. Handlers are removed
        /// before they are added, so calling this again leaves one subscription each. All tabs,
        /// buttons and index tabs are cleared, so the caller must load a config afterwards.
        /// </summary>
        internal void SetResourceView(IFormsResourceView resView)
        {
            if (resView.Tree == null)
            {
                m_resourceView = null;
                return;
            }

            m_resourceView = resView;

            m_treeView.LinkTree(resView.Tree);

            m_treeView.LazyLoad(null);
            m_treeView.linesSaved -= OnLinesSaved;
            m_treeView.linesSaved += OnLinesSaved;

            m_styleBackup = m_resourceView.FormsControl.Dock;
            m_parentBackup = m_resourceView.FormsControl.Parent;
            m_resourceView.Tree.ColumnResized2 -= Tree_ColumnResized;
            m_resourceView.Tree.ColumnResized2 += Tree_ColumnResized;
            m_resourceView.Tree.ColumnResized -= Tree_ColumnResized;
            m_resourceView.Tree.ColumnResized += Tree_ColumnResized;

            DevSysMonitorControl.ReleaseDevice();

            m_tabControl.Controls.Clear();
            m_toolStrip.Clear();
            m_indexTab.Controls.Clear();

            // The forms control is taken out of docking so SetTreeSize can place it below the tab
            // rows. Release restores the saved dock style and parent.
            m_resourceView.FormsControl.Dock = DockStyle.None;
            m_resourceView.FormsControl.Anchor = AnchorStyles.Left | AnchorStyles.Right;

            if (m_resourceView.FilterControl != null)
            {
                m_resourceView.FilterControl.Dock = DockStyle.None;
                m_resourceView.FilterControl.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                // The filter control covers the fixed left columns, beside the top panel, which
                // SetTreeSize starts at that same width.
                m_resourceView.FilterControl.Width = GridViewTree.GetFixedColumsWidth(resView.Tree);
                m_resourceView.FilterControl.ShowToggleSelected = true;
                m_resourceView.FilterOverTree = true;
                this.Controls.Add(m_resourceView.FilterControl);
            }
            // Sizing runs before the forms control is added so it enters at its final place. The
            // manual Tree_ColumnResized call then fits the filter and top panel to the current
            // columns while tree layout is suspended.
            SetTreeSize();

            m_resourceView.Tree.SuspendLayout();
            this.Controls.Add(resView.FormsControl);
            Tree_ColumnResized(m_resourceView.Tree, new EventArgs());
            m_resourceView.Tree.ResumeLayout();
        }

        /// <summary>
        /// The tree's top edge is the bottom of the page tab row, moved down by the index tab row's
        /// height when index tabs exist. Example: tab row bottom 60 and index row height 30 place
        /// the tree at y 90 with height Height - 90.
        /// </summary>
        public void SetTreeSize()
        {
            // Must be null, GUI uses this when application is about to close.
            if (m_resourceView == null || m_resourceView.FormsControl == null)
            {
                return;
            }

            var bottom = 0;

            bottom = m_tabControl.Bottom;

            if (m_indexTab.TabCount > 0)
            {
                bottom += m_indexTab.Height;
            }

            // The top panel starts right of the fixed tree columns, so the group buttons and tabs
            // sit above the scrolling columns.
            m_topPanel.Left = GridViewTree.GetFixedColumsWidth(m_resourceView.Tree);
            m_topPanel.Width = Width - m_topPanel.Left;

            m_resourceView.FormsControl.Location = new Point(0, bottom);
            m_resourceView.FormsControl.Size = new Size(Width, Height - bottom);
            m_resourceView.FormsControl.BringToFront();
        }

        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            SetTreeSize();
        }

        /// <summary>
        /// The page ID is the custom view's index and its AbsoluteCID is "/" plus that ID, e.g.
        /// "/3". Every custom page starts with a Default group. Plain elements go into that group,
        /// group entries get their own groups, and entries without a CID are skipped. With a null
        /// configXml nothing is created and null is returned.
        /// </summary>
        private ConfigXmlPage CreateCustomPage(ConfigXml configXml, CustomView.CustomPage customPage)
        {
            ConfigXmlPage configXmlPage = null;
            if (configXml != null)
            {
                configXmlPage = new ConfigXmlPage(configXml);
                configXmlPage.Name = customPage.Name;
                configXmlPage.ID = customPage.Index.ToString();
                configXmlPage.PageGroup = CustomView.CustomName;
                configXmlPage.AbsoluteCID = "/" + configXmlPage.ID;

                var defGrp = CreateDefaultGroup(configXmlPage);
                foreach (var elem in customPage.Elements)
                {
                    if (string.IsNullOrEmpty(elem.AbsoluteCID))
                    {
                        continue;
                    }

                    if (elem.m_group)
                    {
                        CreateGroup(configXmlPage, elem.AbsoluteCID);
                    }
                    else
                    {
                        CreateElement(configXmlPage, defGrp, elem.AbsoluteCID, elem.Name, elem.ParentLabel, elem.ParentLabel2);
                    }
                }

                configXml.ConfigXmlPages.Add(configXmlPage);
            }
            return configXmlPage;
        }

        /// <summary>
        /// Searches the page's parent config for the CID. When nothing is found, a placeholder
        /// group is made whose CID is the last path segment, e.g. "/Camera/Exposure" gives
        /// "Exposure". Found groups are copied and bound to this page; groups already on the page
        /// are not added twice.
        /// </summary>
        private List<ConfigXmlGroup> CreateGroup(ConfigXmlPage page, string groupAbsoluteCID)
        {
            List<ConfigXmlGroup> groups = new List<ConfigXmlGroup>();
            var nodes = page.Parent.GetElement(groupAbsoluteCID);

            if (nodes.Count == 0)
            {
                var group = CreateDefaultGroup(page, "", groupAbsoluteCID.Split("/".ToCharArray()).Last(), groupAbsoluteCID);
                groups.Add(group);
            }
            else
            {
                foreach (var oldGroup in nodes)
                {
                    var newGroup = ConfigXmlGroup.Construct(oldGroup as ConfigXmlGroup, true) as ConfigXmlGroup;
                    newGroup.Page = page;
                    groups.Add(newGroup);
                }
            }

            foreach (var g in groups)
            {
                if (!page.ConfigXmlGroups.Contains(g))
                {
                    page.ConfigXmlGroups.Add(g);
                }
            }

            return groups;
        }

        /// <summary>
        /// The translated text becomes the group's ID while "Default" is its CID. For page ID "3"
        /// the AbsoluteCID is "/3/Default".
        /// </summary>
        public static ConfigXmlGroup CreateDefaultGroup(ConfigXmlPage page)
        {
            string id = "Default";
            return CreateDefaultGroup(page, tr("Default"), id, $"/{page.ID}/{id}");
        }

        /// <summary>
        /// The new group is already appended to the page's groups, so callers must not add it
        /// again. The showOnTargetMode attribute is set to "all" on every group made here.
        /// </summary>
        public static ConfigXmlGroup CreateDefaultGroup(ConfigXmlPage page, string id, string cid, string absoluteCID)
        {
            var group = new ConfigXmlGroup();
            group.ID = id;
            group.CID = cid;
            group.AbsoluteCID = absoluteCID;
            group.Page = page;
            (group.Attributes as AttributesClass).Add("showOnTargetMode", "all");
            page.ConfigXmlGroups.Add(group);
            return group;
        }

        /// <summary>
        /// For each node in the page's config matching the CID, a group is copied whole with its
        /// children. An element is rebuilt as a detached element that keeps the source's control
        /// type, or "textbox" when that is empty or "dummy". Each new node is also registered with
        /// AddElement. When no node matches, nothing is added.
        /// </summary>
        public static void CreateElement(ConfigXmlPage page, ConfigXmlGroup group, string absoluteCID, string label, string parentLabel = null, string parentLabel2 = null)
        {
            var nodes = page.Parent.GetElement(absoluteCID);
            foreach (var o in nodes)
            {
                if (o is ConfigXmlGroup)
                {
                    var ng = ConfigXmlNode.Construct(o as ConfigXmlGroup, true) as ConfigXmlGroup;
                    group.ConfigXmlChildNodes.Add(ng);
                    page.Parent.AddElement(ng);
                }
                else
                {
                    string control = "textbox";
                    string c = o.Attributes.Get("control");
                    if (!string.IsNullOrEmpty(c) && c != "dummy")
                    {
                        control = c;
                    }
                    var ne = new ConfigXmlElement((XmlNode)null) { AbsoluteCID = absoluteCID, Page = page, Parent = group };
                    ne.SetAttribute("control", control);
                    ne.Label = label;
                    if (parentLabel != null)
                    {
                        ne.SetAttribute(ParentLabel, parentLabel);
                    }
                    if (parentLabel2 != null)
                    {
                        ne.SetAttribute(ParentLabel2, parentLabel2);
                    }

                    group.ConfigXmlChildNodes.Add(ne);
                    page.Parent.AddElement(ne);
                }
            }
        }

        /// <summary>
        /// Tabs are compared by the AbsoluteCID of their ConfigXmlPage tag; a null page never
        /// matches.
        /// </summary>
        private bool ContainsTabPage(ConfigXmlPage page)
        {
            for (var i = 0; i < m_tabControl.TabCount; i++)
            {
                var test = m_tabControl.TabPages[i].Tag as ConfigXmlPage;
                if (test != null)
                {
                    if (page != null)
                    {
                        if (page.AbsoluteCID == test.AbsoluteCID)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public void AddTabPage(string name, ConfigXmlPage page)
        {
            var tab = new TabPage(name);
            tab.BackColor = Color.Transparent;
            // The page object in Tag is what later reads (SelectPage, GetSelectedPage,
            // ContainsTabPage) rely on.
            tab.Tag = page;
            m_tabControl.Controls.Add(tab);
        }

        /// <summary>
        /// Tries "New page", then "New page 2", "New page 3" and so on, returning the first name no
        /// stored custom page has; exclude leaves one existing name out of the check. Example: with
        /// "New page" and "New page 2" taken, the result is "New page 3".
        /// </summary>
        private string GetPageName(string exclude = null)
        {
            int i = 0;

            var tabNames = CustomView.CustomPagesNames;
            if (exclude != null)
            {
                tabNames = tabNames.Where(p => p != exclude);
            }
            while (true)
            {
                string t = i == 0 ? tr("New page") : tr("New page {0}");
                t = string.Format(t, i + 1);

                if (tabNames.Count(p => p == t) == 0)
                {
                    return t;
                }
                i++;
            }
        }

        /// <summary>
        /// A tab given here is the clicked "+" tab; it is turned into the new page, and a fresh "+"
        /// is appended while the tab count is below CustomTabsLimit. With a null tab only the
        /// stored view and its config page are created.
        /// </summary>
        private CustomView.CustomPage AddCustomPage(string name, TabPage tab)
        {
            var customPage = CustomView.AddCustomPage(name);
            var configXmlCustomPage = CreateCustomPage(m_config, customPage);

            if (tab != null)
            {
                tab.Text = name;
                tab.Tag = configXmlCustomPage;

                if (m_tabControl.TabPages.Count < CustomTabsLimit)
                {
                    m_tabControl.Controls.Add(new TabPage("+"));
                }
                SetRemovable();
            }
            return customPage;
        }

        /// <summary>
        /// Raised by the tree when a save finishes. It cancels Save's fallback timer and runs the
        /// pending continuation once.
        /// </summary>
        private void OnLinesSaved()
        {
            m_saveTimeoutProtection?.Cancel();

            if (m_afterSave != null)
            {
                m_afterSave();
                m_afterSave = null;
            }
        }

        /// <summary>
        /// Asks only when a tab is selected and the tree reports changed values. No returns false,
        /// and the caller's continuation then drops the changes through ClearAfterSave.
        /// </summary>
        private bool WaitForSave()
        {
            if (m_treeView != null && m_tabControl.TabCount > 0 && m_tabControl.SelectedTab != null)
            {
                if (m_treeView.ValuesChanged)
                {
                    string text = FormsDynTabPage.InfoText.DoYouWantToSave;

                    DialogResult res = Dialogs.TopMostMessageBox.Show(FormsDynTabPage.InfoText.UnsavedChanges + " " + m_tabControl.SelectedTab.Text + "\n" + text, FormsDynTabPage.InfoText.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    if (res == DialogResult.Yes)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The continuation reloads the tree; it runs after the save when the user agrees,
        /// otherwise at once.
        /// </summary>
        public void Reload()
        {
            m_afterSave = () =>
            {
                this.ClearAfterSave();
                this.m_treeView.Reload();
            };
            if (WaitForSave())
            {
                m_treeView.Save();
            }
            else
            {
                m_afterSave?.Invoke();
            }
        }

        #region SetConfigXML

        /// <summary>
        /// Marshals to the UI thread first. With at most one device the index tabs are cleared.
        /// Window redraw is locked around SetConfigXML, whose continuation builds the given page
        /// from the supplied nodes.
        /// </summary>
        public void SetExternalConfig(IIoTarget targets, ConfigXml config, ConfigXmlPage page, string idIndex, IEnumerable<DBTreeListViewNode> nodes)
        {
            if (InvokeRequired)
            {
                BeginInvoke(() =>
                {
                    SetExternalConfig(targets, config, page, idIndex, nodes);
                });
                return;
            }

            m_treeView.CurrentPage = page;
            m_idIndexToSet = idIndex;
            if (targets.Devices.Count() <= 1)
            {
                ClearIndexTabs();
                SetTreeSize();
            }

            LockWindowUpdate();
            SetConfigXML(targets, config, page.PageGroup, page.AbsoluteCID, () => {
                m_treeView.Create(page, nodes);
            });
            UnLockWindowUpdate();
        }

        #endregion

        ConfigXmlPage GetSelectedPage()
        {
            ConfigXmlPage page = null;
            if (m_tabControl.SelectedTab != null && m_tabControl.SelectedTab.Tag is ConfigXmlPage)
            {
                page = m_tabControl.SelectedTab.Tag as ConfigXmlPage;
            }
            return page;
        }

        /// <summary>
        /// Only the device and system-device resources get a grid; every other resource gets null.
        /// </summary>
        public static GridView Create(IFormsResourceView res)
        {
            if (res.Resource == Resources.CM_Resource.SystemDevices || res.Resource == Resources.CM_Resource.Devices)
            {
                return new GridView(res);
            }
            return null;
        }

        /// <summary>
        /// A page is permitted if it belongs to the custom group, or if for at least one device it
        /// passes the page-level check and has a group passing the group-level check. The returned
        /// map goes from group name to translated name, in the order of
        /// configXml.ConfigXmlPageGroups; groups missing from that list are left out even when
        /// their pages are permitted.
        /// </summary>
        public Dictionary<string, string> GetAllPageGroups(ConfigXml configXml, IIoTarget target, out Dictionary<string, ConfigXmlPage> permittedPages)
        {
            permittedPages = new Dictionary<string, ConfigXmlPage>();

            List<string> pageGroups = new List<string>();
            foreach (var page in configXml.ConfigXmlPages)
            {
                bool b = page.PageGroup == CustomView.CustomName;

                if (!b)
                {
                    foreach (var device in target.Devices)
                    {
                        IoTarget trg = new IoTarget(device);

                        string databaseID = string.Empty;

                        if (m_treeView != null)
                        {
                            databaseID = m_treeView.CurrentDatabaseID;
                        }

                        LineResourceView lrv = new LineResourceView(m_resourceView.Resource, SystemConfigCollection.Get(m_treeView.CurrentDatabaseID), trg);

                        if (DynLayoutTools.Permitted(page.Attributes, lrv, DynLayoutTools.PermmitedLevels.Page))
                        {
                            var grps = page.ConfigXmlGroups.Where((group) =>
                            {
                                return DynLayoutTools.Permitted(group.Attributes, lrv, DynLayoutTools.PermmitedLevels.Other);
                            });

                            if (grps.Count() != 0)
                            {
                                b = true;
                                break;
                            }
                        }
                    }
                }

                if (b)
                {
                    permittedPages[page.AbsoluteCID] = page;
                    pageGroups.Add(page.PageGroup);
                }
            }
            pageGroups = pageGroups.Distinct().ToList();

            Dictionary<string, string> translated = new Dictionary<string, string>();

            if (configXml.ConfigXmlPageGroups != null)
            {
                foreach (var pg in configXml.ConfigXmlPageGroups)
                {
                    if (pageGroups.Contains(pg))
                    {
                        var n = Translator.Translate("pgroup", pg);
                        translated[pg] = n;
                    }
                }
            }
            return translated;
        }

        /// <summary>
        /// Groups whose names translate to the same text share one button whose ID joins them with
        /// "|", e.g. "A|B". When the toolstrip cannot check the requested group, changed is true.
        /// The tabs are then rebuilt, and CreatePage is used if no continuation was given.
        /// </summary>
        private void SetConfigXML(IIoTarget ioTarget, ConfigXml configXml, string selectedTab, string selectedPage, Action continueWith)
        {
            m_config = configXml;
            m_toolStrip.Clear();

            if (selectedTab == null)
            {
                selectedTab = String.Empty;
            }

            Dictionary<string, string> pageGroups = new Dictionary<string, string>();
            Dictionary<string, ConfigXmlPage> permitted = new Dictionary<string, ConfigXmlPage>();
            if (configXml != null)
            {
                pageGroups = GetAllPageGroups(configXml, ioTarget, out permitted);
            }

            var translated = pageGroups.Values.Distinct();

            Dictionary<string, string> uniquePageGroups = new Dictionary<string, string>();
            foreach (var name in translated)
            {
                string p = string.Empty;
                foreach (var kv in pageGroups.Where((k) => k.Value == name))
                {
                    if (p.Length > 0)
                    {
                        p += "|";
                    }
                    p += kv.Key;
                }
                uniquePageGroups.Add(p, name);
            }

            m_toolStrip.AddButtons(uniquePageGroups);
            m_toolStrip.CheckButton(selectedTab);

            // Example: the previous group "Camera" is missing for the new devices, so another
            // button is checked, SelectedID differs, and the old tabs are removed. When it
            // matches, the existing tabs stay and only their tags are refreshed.
            bool changed = selectedTab != m_toolStrip.SelectedID;
            if (changed)
            {
                if (continueWith == null)
                {
                    continueWith = CreatePage;
                }
            }

            SetPages(ioTarget, configXml, m_toolStrip.SelectedID, selectedPage, true, continueWith, changed, permitted);
        }

        /// <summary>
        /// The first tab with a matching AbsoluteCID is selected, unless it is already selected,
        /// which avoids a second SelectedIndexChanged.
        /// </summary>
        private void SelectPage(string absoluteCID)
        {
            for (int i = 0; i < m_tabControl.TabCount; i++)
            {
                var page = m_tabControl.TabPages[i].Tag as ConfigXmlPage;

                if (page != null && page.AbsoluteCID == absoluteCID && m_tabControl.SelectedIndex != i)
                {
                    m_tabControl.SelectTab(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Created by UpdateHeader and stopped by Release. The flag merges several header update
        /// requests into one rebuild per tick.
        /// </summary>
        Timer updateHeadrTimer;
        bool updateHeaderRequested;

        /// <summary>
        /// Marshals to the tab control's thread. When removePages is set, pageTabChanged is
        /// detached while tabs are cleared and refilled, so the intermediate selections build no
        /// pages, and it is attached again at the end. Tabs that already exist keep their place but
        /// get the new page object as Tag.
        /// </summary>
        private void SetPages(IIoTarget target, ConfigXml configXml, string group, string page, bool firstTry, Action continueWith, bool removePages, Dictionary<string, ConfigXmlPage> permitted)
        {
            if (m_tabControl.InvokeRequired)
            {
                m_tabControl.BeginInvoke(() =>
                {
                    SetPages(target, configXml, group, page, firstTry, continueWith, removePages, permitted);
                });
                return;
            }

            if (removePages)
            {
                m_tabControl.SelectedIndexChanged -= pageTabChanged;
                m_tabControl.Controls.Clear();
            }

            if (configXml != null)
            {
                foreach (ConfigXmlPage p in configXml.ConfigXmlPages)
                {
                    if (group == p.PageGroup)
                    {
                        if (p.PageGroup == CustomView.CustomName ||
                            permitted == null ||
                            permitted.ContainsKey(p.AbsoluteCID))
                        {
                            if (!ContainsTabPage(p))
                            {
                                AddTabPage(p.NameTranslated, p);
                            }
                            else
                            {
                                foreach (TabPage tp in m_tabControl.TabPages)
                                {
                                    if ((tp.Tag as ConfigXmlPage)?.AbsoluteCID == p.AbsoluteCID)
                                    {
                                        tp.Tag = p;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(page))
            {
                SelectPage(page);
            }

            if (removePages)
            {
                bool isCustomGroup = group == CustomView.CustomName;
                m_tabControl.TabNamesEditable = isCustomGroup;
                m_tabControl.TabsAppendable = isCustomGroup;
                m_tabControl.TabsRemovable = isCustomGroup;
                // Removing both handlers before the conditional add keeps at most one
                // subscription, however often pages are rebuilt.
                m_tabControl.tabTextChanged -= OnTabTextChanged;
                m_tabControl.TabDeleteButtonPressed -= OnTabRemoved;
                if (isCustomGroup)
                {
                    m_tabControl.tabTextChanged += OnTabTextChanged;
                    m_tabControl.TabDeleteButtonPressed += OnTabRemoved;
                    if (m_tabControl.TabPages.Count < CustomTabsLimit)
                    {
                        m_tabControl.Controls.Add(new TabPage("+"));
                    }
                    SetRemovable();
                }
                m_tabControl.SelectedIndexChanged += pageTabChanged;
            }

            // The tab row is hidden when no pages are left.
            m_tabControl.Visible = m_tabControl.TabPages.Count > 0;

            if (continueWith != null)
            {
                continueWith();
            }
        }

        /// <summary>
        /// Each export gets a fresh token source; the export itself runs on the calling thread.
        /// </summary>
        public void ExportData(String file, Encoding encoding, string separatorColmn, string separatorDecimal)
        {
            m_tokenSource = new System.Threading.CancellationTokenSource();

            GridViewCSV csv = new GridViewCSV(this, m_resourceView, m_tokenSource.Token, encoding, separatorColmn, separatorDecimal);
            csv.ExportData(file);
        }

        /// <summary>
        /// The progress dialog is centred horizontally on the main window with its top at the
        /// window's vertical middle. The import runs on the thread pool, and ShowDialog blocks
        /// until AfterImportDone closes the dialog or the user cancels it. Cancel or Abort then
        /// signals the import's token.
        /// </summary>
        public void ImportData(String fileCSV, Encoding encoding, string separatorColmn, string separatorDecimal)
        {
            m_tokenSource = new System.Threading.CancellationTokenSource();
            m_progressDialog = new Dialogs.ProgressDialog(tr("Importing CSV file..."), string.Empty);
            m_progressDialog.Tag = true;
            m_progressDialog.Value = 0;
            m_progressDialog.Maximum = 100;
            m_progressDialog.Top = GlobalState.Instance.MainWindow.Top + GlobalState.Instance.MainWindow.Height / 2;
            m_progressDialog.Left = GlobalState.Instance.MainWindow.Left + GlobalState.Instance.MainWindow.Width / 2 - m_progressDialog.Width / 2;

            m_csv = new GridViewCSV(this, m_resourceView, m_tokenSource.Token, encoding, separatorColmn, separatorDecimal);

            System.Threading.Tasks.Task.Run<bool>(() =>
               {
                   // AfterImportDone runs as a continuation whether the task finishes, fails or is
                   // cancelled.
                   return m_csv.ImportDataAsync(fileCSV);
               }
            , m_tokenSource.Token).ContinueWith((r) =>
                {
                    AfterImportDone(r);
                });

            DialogResult result = m_progressDialog.ShowDialog();

            if (result == DialogResult.Cancel || result == DialogResult.Abort)
            {
                m_tokenSource.Cancel();
            }

            // AfterImportDone may already have closed the dialog.
            if (m_progressDialog != null)
            {
                if (m_progressDialog.Visible)
                {
                    m_progressDialog.Close();
                }
                m_progressDialog.Dispose();
                m_progressDialog = null;
            }
        }

        /// <summary>
        /// Marshals to the UI thread. Messages are grouped by device: each device gets a "Device
        /// x:" header with its messages indented by a tab, while messages without a device are
        /// listed plain. The list dialog appears only when there is at least one message.
        /// </summary>
        private void AfterImportDone(System.Threading.Tasks.Task<bool> result)
        {
            if (InvokeRequired)
            {
                BeginInvoke(() =>
                {
                    AfterImportDone(result);
                });
                return;
            }

            // Only closed here: ImportData disposes it once its ShowDialog has returned (under Mono a dialog disposed
            // inside its own modal loop ended the message list's ShowDialog below at once, so the list never showed).
            if (m_progressDialog != null && m_progressDialog.Visible)
            {
                m_progressDialog.Close();
            }

            System.Collections.Specialized.StringCollection items = new System.Collections.Specialized.StringCollection();
            var errGroups = m_csv.ImportMessages.GroupBy(m => m.Device);
            foreach (var errGroup in errGroups)
            {
                if (errGroup.Key != null)
                {
                    items.Add(string.Format("Device {0}:", errGroup.Key));
                }

                foreach (var err in errGroup)
                {
                    items.Add(string.Format("{0}{1}", errGroup.Key != null ? "\t" : "", err.Message));
                }
            }

            if (items.Count > 0)
            {
                var items1 = new Dialogs.MsgListDialog(GridViewCSV.Errors, string.Empty, items, tr("CSV import status:"), MessageBoxButtons.OK);
                items1.ShowDialog();
                items1.Dispose();
            }
        }

        /// <summary>
        /// Called by the import with its current step. The values are only stored here; the timer
        /// copies whatever is newest into the dialog when it fires.
        /// </summary>
        public void UpdateImportStatus(string message, int current, int max)
        {
            m_lastMessage = message;
            m_current = current;
            m_max = max;
            UpdateProgress();
        }

        private Timer m_timer;

        /// <summary>
        /// The lock keeps concurrent callers from creating two timers. SynchronizingObject = this
        /// makes Elapsed run on the control's UI thread.
        /// </summary>
        private void UpdateProgress()
        {
            lock (this)
            {
                if (m_timer == null)
                {
                    m_timer = new Timer();
                    m_timer.SynchronizingObject = this;
                    m_timer.Interval = 200;
                    m_timer.Elapsed += new ElapsedEventHandler(OnProgressTimerElapsed);
                }
                m_timer.Start();
            }
        }

        /// <summary>
        /// Acts as a one-shot: it copies the latest values and stops until the next
        /// UpdateImportStatus starts it again. Once the dialog is gone it does nothing.
        /// </summary>
        private void OnProgressTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (this)
            {
                if (m_progressDialog == null)
                {
                    return;
                }
                m_progressDialog.DisplayText = m_lastMessage;
                m_progressDialog.Maximum = m_max;
                m_progressDialog.Value = m_current;
                m_progressDialog.Invalidate();
                m_timer.Stop();
            }
        }

        /// <summary>
        /// The continuation restores the forms control's dock style and parent, returns the filter
        /// control to top docking and then calls onDone. It runs after a confirmed save, or at
        /// once. Tree content removal and stopping the header timer happen right away, even while a
        /// save is pending.
        /// </summary>
        public void Release(Action onDone)
        {
            m_afterSave = () =>
            {
                this.ClearAfterSave();

                m_treeView.ReleaseTree();
                m_treeView.linesSaved -= OnLinesSaved;

                m_resourceView.FormsControl.Dock = m_styleBackup;
                // the view's control goes back where it was, or disposing the grid disposes it
                m_parentBackup?.Controls.Add(m_resourceView.FormsControl);
                if (m_resourceView.FilterControl != null)
                {
                    m_resourceView.FilterControl.Dock = DockStyle.Top;
                    m_resourceView.FilterControl.ShowToggleSelected = false;
                    m_resourceView.FilterOverTree = false;
                }

                if (onDone != null)
                {
                    onDone();
                }
            };

            if (DevSysMonitorControl != null)
            {
                DevSysMonitorControl.ReleaseDevice();
                DevSysMonitorControl.Stop();
            }

            if (WaitForSave())
            {
                Save();
            }
            else
            {
                if (m_afterSave != null)
                {
                    m_afterSave();
                }
            }

            if (m_treeView != null)
            {
                m_treeView.RemoveContent();
            }
            if (updateHeadrTimer != null)
            {
                updateHeadrTimer.Stop();
                updateHeadrTimer = null;
            }
        }

        /// <summary>
        /// The timer is made once and, with AutoReset on, ticks every 500 ms on the tree's thread.
        /// Each tick rebuilds only if a request came since the last one.
        /// </summary>
        internal void UpdateHeader()
        {
            updateHeaderRequested = true;

            if (updateHeadrTimer == null)
            {
                updateHeadrTimer = new Timer(500);
                updateHeadrTimer.Elapsed += UpdateHeadrTimer_Elapsed;
                updateHeadrTimer.SynchronizingObject = m_treeView.Tree;
                updateHeadrTimer.Start();
            }
        }

        /// <summary>
        /// Rebuilds the superset for all current targets and reapplies it, keeping the previously
        /// selected group and page. A null superset leaves the view as it is.
        /// </summary>
        private void UpdateHeadrTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!updateHeaderRequested)
                return;

            updateHeaderRequested = false;

            var targets = m_treeView.AllTargets;

            var oldPage = GetSelectedPage();
            var config = GetConfigXmlSuperSet(targets);

            if (config != null)
            {
                LockWindowUpdate();
                SetConfigXML(targets, config,
                              oldPage?.PageGroup,
                              oldPage?.AbsoluteCID,
                               null);
                UnLockWindowUpdate();
            }
        }


        /// <summary>
        /// For each index value, this counts how often each display string appears across the tree
        /// lines, skipping "+" entries. Existing index tabs are renamed to the most frequent
        /// string, unseen values become new tabs, and then the pending m_idIndexToSet is selected.
        /// </summary>
        internal void UpdateIndexTab(string idIndex = null)
        {
            if (InvokeRequired)
            {
                BeginInvoke(() =>
                {
                    UpdateIndexTab();
                });
                return;
            }

            var used = new Dictionary<string, TabUsages>();
            foreach (var l in m_treeView.Lines)
            {
                if (l.m_indexTab != null)
                {
                    foreach (var vm in l.m_indexTab.ValueMap)
                    {
                        if (vm.DisplayString == "+")
                        { continue; }
                        TabUsages cnt;
                        if (!used.TryGetValue(vm.Value, out cnt))
                        {
                            used[vm.Value] = cnt = new TabUsages();
                        }
                        if (!cnt.ContainsKey(vm.DisplayString))
                        {
                            cnt[vm.DisplayString] = 1;
                        }
                        else
                        {
                            cnt[vm.DisplayString]++;
                        }

                    }
                }
            }


            for (int i = 0; i < m_indexTab.TabCount; i++)
            {
                var vm = m_indexTab.TabPages[i].Tag as ValueMapItem;
                if (vm != null)
                {
                    TabUsages dsp;
                    if (used.TryGetValue(vm.Value, out dsp))
                    {
                        m_indexTab.TabPages[i].Text = dsp.Best;
                        used.Remove(vm.Value);
                    }
                }
            }

            foreach (var u in used)
            {
                var t = new TabPage(u.Value.Best);
                t.BackColor = Color.Transparent;
                t.Tag = new ValueMapItem(t.Text, u.Key);
                m_indexTab.Controls.Add(t);
            }

            if (m_idIndexToSet != null)
            {
                for (int i = 0; i < m_indexTab.TabCount; i++)
                {
                    var vm = m_indexTab.TabPages[i].Tag as ValueMapItem;
                    if (vm != null && m_idIndexToSet != null)
                    {
                        if (m_idIndexToSet == vm.Value || m_idIndexToSet == vm.DisplayString)
                        {
                            m_indexTab.SelectedIndex = i;
                            break;
                        }
                    }
                }
                // The pending value is kept while there are no index tabs yet, so a later call can
                // still select it.
                if (m_indexTab.TabCount > 0)
                {
                    m_idIndexToSet = null;
                }
            }

            SetTreeSize();
        }

        /// <summary>
        /// Only the outermost call locks natively. A failing native call is only logged, and the
        /// counter stays raised, so the matching unlock keeps it balanced.
        /// </summary>
        public void LockWindowUpdate()
        {
            var first = m_windowUpdateLocked == 0;
            m_windowUpdateLocked++;
            if (!first)
            {
                return;
            }

            try
            {
                GridView.LockWindowUpdate(this.Handle);
            }
            catch
            {
                Britetec.Util.Logger.Log("Info", "LockWindowUpdate Failed");
            }
        }

        /// <summary>
        /// The counter never goes below zero, so an extra unlock is harmless. The native unlock
        /// runs only when the outermost lock is released.
        /// </summary>
        public void UnLockWindowUpdate()
        {
            var last = m_windowUpdateLocked == 1;
            m_windowUpdateLocked--;

            if (m_windowUpdateLocked < 0)
            {
                m_windowUpdateLocked = 0;
            }

            if (last && Type.GetType("Mono.Runtime") == null) // Mono has no user32 LockWindowUpdate
            {
                LockWindowUpdate(IntPtr.Zero);
            }
        }

        /// <summary>
        /// Cancelled by OnLinesSaved, so the fallback in Save stands down once the tree reports the
        /// save.
        /// </summary>
        CancellationTokenSource m_saveTimeoutProtection;

        /// <summary>
        /// With a continuation pending, a 5000 ms fallback posts it through DeviceManager's
        /// synchronizing object in case linesSaved never fires. When the tree's Save returns false,
        /// the continuation runs at once. Each continuation here starts with ClearAfterSave, which
        /// nulls m_afterSave, so the fallback finds null once it has run.
        /// </summary>
        public void Save()
        {
            if (m_afterSave != null)
            {
                m_saveTimeoutProtection = new CancellationTokenSource();

                Task.Delay(5000, m_saveTimeoutProtection.Token).ContinueWith((t) =>
                {
                    if (t.IsCanceled)
                    {
                        return;
                    }

                    if (m_afterSave != null)
                    {
                        DeviceManager.SynchronizingObject.BeginInvoke(m_afterSave, null);
                    }
                });
            }

            if (!m_treeView.Save())
            {
                if (m_afterSave != null)
                {
                    m_afterSave();
                }
            }
        }

        /// <summary>
        /// Removes the CID from the stored custom view and from every custom config page with that
        /// name. A group with that CID is removed whole; otherwise the first child with that CID is
        /// removed from each group. The result is always true.
        /// </summary>
        public bool RemoveFromView(int viewIndex, string viewName, string absoluteCID)
        {
            CustomView.CustomPage page = null;
            foreach (var p in CustomView.CustomViews)
            {
                if (p.Index == viewIndex && p.Name == viewName)
                {
                    page = p;
                    break;
                }
            }
            CustomView.RemoveItemFromCustomView(viewIndex, viewName, absoluteCID);

            foreach (var l in m_config.ConfigXmlPages.Where((p) => p.PageGroup == CustomView.CustomName))
            {
                if (l.Name == viewName)
                {
                    // The groups are iterated over a copy, because groups are removed from the
                    // page's own list inside the loop.
                    var groups = new List<ConfigXmlGroup>(l.ConfigXmlGroups);
                    foreach (var grp in groups)
                    {
                        if (grp.AbsoluteCID == absoluteCID)
                        {
                            l.ConfigXmlGroups.Remove(grp);
                        }
                        else
                        {
                            ConfigXmlNode el = null;
                            foreach (var n in grp.ConfigXmlChildNodes)
                            {
                                if (n.AbsoluteCID == absoluteCID)
                                {
                                    el = n;
                                    break;
                                }
                            }
                            if (el != null)
                            {
                                grp.ConfigXmlChildNodes.Remove(el);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the custom view (without a tab) if it does not exist yet and records the item.
        /// It then adds the item to every custom config page with that name: groups through
        /// CreateGroup, elements into the page's first group, creating a Default group when the
        /// page has none.
        /// </summary>
        public void OnAddToCustomView(int index, string viewName, string absoluteCID, string name, int width, bool group, string parentLabel, string parentLabel2)
        {
            CustomView.CustomPage page = null;

            foreach (var p in CustomView.CustomViews)
            {
                if (p.Index == index && p.Name == viewName)
                {
                    page = p;
                    break;
                }
            }

            if (page == null)
            {
                page = AddCustomPage(viewName, null);
            }

            CustomView.AddItemToCustomView(index, viewName, absoluteCID, name, width, group, parentLabel, parentLabel2);

            foreach (var l in m_config.ConfigXmlPages.Where((p) => p.PageGroup == CustomView.CustomName))
            {
                if (l.Name == viewName)
                {
                    if (group)
                    {
                        CreateGroup(l, absoluteCID);
                    }
                    else
                    {
                        if (l.ConfigXmlGroups.Count == 0)
                        {
                            CreateDefaultGroup(l);
                        }
                        CreateElement(l, l.ConfigXmlGroups[0], absoluteCID, name, parentLabel, parentLabel2);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the filter width and the grid layout in line with the fixed columns. A resized
        /// column's width is stored per column CID in the static cache and, in the custom group,
        /// also in the custom view of the selected tab.
        /// </summary>
        private void Tree_ColumnResized(object sender, EventArgs e)
        {
            var fixedColumnsWidth = GridViewTree.GetFixedColumsWidth(m_resourceView.Tree);
            var header = sender as AdvTreeColumnHeader;
            if (m_resourceView.FilterControl != null)
            {
                m_resourceView.FilterControl.Width = fixedColumnsWidth;
            }
            SetTreeSize();

            if (header != null)
            {
                var column = header.Tag as ColumnsDescriptor;

                if (column != null)
                {
                    if (m_toolStrip.SelectedID == CustomView.CustomName)
                    {
                        if (m_tabControl != null && m_tabControl.SelectedTab != null)
                        {
                            CustomView.SetWidth(m_tabControl.SelectedIndex, m_tabControl.SelectedTab.Text, column.AbsoluteCID, header.Width.Absolute);
                        }
                    }
                    WidthCache[column.AbsoluteCID] = header.Width.Absolute;
                }
            }
        }

        /// <summary>
        /// Static, so widths resized in one grid also apply in others; keyed by column AbsoluteCID.
        /// </summary>
        static Dictionary<string, int> WidthCache = new Dictionary<string, int>();

        /// <summary>
        /// A positive width stored in the custom view for the selected tab's index and text wins.
        /// Otherwise the width from WidthCache is used, and -1 means no stored width.
        /// </summary>
        internal int GetCustomWidth(string absoluteCID)
        {
            int width = 0;
            var tab = m_tabControl;
            var idx = m_tabControl.SelectedIndex;
            if (tab != null && idx >= 0 && idx < tab.TabPages.Count)
            {
                width = CustomView.GetCustomWidth(idx, tab.TabPages[idx].Text, absoluteCID);
            }
            if (width > 0)
            {
                return width;
            }

            if (WidthCache.TryGetValue(absoluteCID, out width))
            {
                return width;
            }

            return -1;
        }

        /// <summary>
        /// The continuation recomputes the permitted pages and rebuilds the tabs for the clicked
        /// group, building the selected page through CreatePage. It runs after a confirmed save, or
        /// at once.
        /// </summary>
        private void buttonChecked(string id)
        {
            m_afterSave = () =>
            {
                this.ClearAfterSave();
                if (ResourceView == null)
                {
                    return;
                }
                Dictionary<string, string> pageGroups = new Dictionary<string, string>();
                Dictionary<string, ConfigXmlPage> permitted = new Dictionary<string, ConfigXmlPage>();

                if (m_config != null)
                {
                    pageGroups = GetAllPageGroups(m_config, m_treeView.AllTargets, out permitted);
                }
                SetPages(m_treeView.AllTargets, m_config, id, null, true, CreatePage, true, permitted);
            };
            if (WaitForSave())
            {
                m_treeView.Save();
            }
            else
            {
                m_afterSave?.Invoke();
            }
        }

        private void pageTabChanged(object sender, EventArgs e)
        {
            CreatePage();
        }

        /// <summary>
        /// Selecting the "+" tab first turns it into a new custom page with a generated name, so
        /// the Tag read below is the new page. Index tabs are cleared before the tree is built, and
        /// a header rebuild is then requested.
        /// </summary>
        private void CreatePage()
        {
            if (m_tabControl.SelectedTab == null)
            {
                return;
            }

            if (m_tabControl.SelectedTab.Text == "+")
            {
                AddCustomPage(GetPageName(), m_tabControl.SelectedTab);
            }

            var page = m_tabControl.SelectedTab.Tag as ConfigXmlPage;
            if (page == null)
            {
                return;
            }

            ClearIndexTabs();

            m_treeView.Create(page, null);

            SetTreeSize();
            UpdateHeader();
        }

        private void ClearIndexTabs()
        {
            m_selectedIndex = -1;
            m_indexTab.TabPages.Clear();
        }

        /// <summary>
        /// With two tabs or fewer (one custom page and "+") nothing is removed. When all
        /// CustomTabsLimit slots hold pages and no "+" tab exists, a "+" is added back after
        /// removal. Example: 10 pages and no "+" become 9 pages and "+".
        /// </summary>
        private void OnTabRemoved(object sender, TabControlEventArgs e)
        {
            if (m_tabControl.TabCount <= 2)
            {
                return;
            }

            bool addNew = m_tabControl.TabCount == CustomTabsLimit;
            foreach (TabPage tp in m_tabControl.TabPages)
            {
                if (tp.Text == "+")
                {
                    addNew = false;
                    break;
                }
            }

            DialogResult result = Dialogs.TopMostMessageBox.Show(tr("Do you really want to delete the selected custom view?"), tr("Question"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result != DialogResult.Yes)
            {
                return;
            }
            // The stored custom view is removed by tab index; only when that succeeds do its
            // config page and tab go too.
            if (CustomView.Remove(e.TabPageIndex))
            {
                m_config.ConfigXmlPages.Remove(e.TabPage.Tag as ConfigXmlPage);
                m_tabControl.TabPages.Remove(e.TabPage);
                SetRemovable();

                if (addNew)
                {
                    m_tabControl.Controls.Add(new TabPage("+"));
                }
            }
        }

        /// <summary>
        /// One tab must stay, plus the "+" tab when it exists. Example: one page plus "+" is 2 tabs
        /// against 2 reserved, so not removable; two pages plus "+" is 3, so removable.
        /// </summary>
        private void SetRemovable()
        {
            var reserved = 1;
            foreach (TabPage tp in m_tabControl.TabPages)
            {
                if (tp.Text == "+")
                {
                    reserved++;
                    break;
                }
            }
            m_tabControl.TabsRemovable = m_tabControl.TabPages.Count > reserved;
        }

        /// <summary>
        /// The handler is detached while the tab text is rewritten, so the rename does not call it
        /// again. Names of other tabs equal to the new name or starting with it and " (" are
        /// collected by number, and the smallest free number from 2 up to max+1 is appended, after
        /// stripping an existing " (n)". Example: others "Cams" and "Cams (2)" give [1,2], so
        /// "Cams" becomes "Cams (3)".
        /// </summary>
        private void OnTabTextChanged(int index, string oldText, string newText)
        {
            if (oldText == newText)
            {
                return;
            }

            m_tabControl.tabTextChanged -= OnTabTextChanged;
            List<string> tabNames = new List<string>();
            for (int i = 0; i < m_tabControl.TabPages.Count; i++)
            {
                if (i != index)
                {
                    tabNames.Add(m_tabControl.TabPages[i].Text);
                }
            }

            var similar = tabNames.Where(p => p == newText || p.StartsWith(newText + " (")).Select(x => getIndex(x)).ToList();

            if (similar.Count > 0)
            {
                for (int i = 1; i <= similar.Max() + 1; i++)
                {
                    if (!similar.Contains(i) && i != 1)
                    {
                        int start = newText.LastIndexOf(" (");
                        int end = newText.LastIndexOf(')');
                        if (start != -1 && end != -1 && end > start)
                        {
                            newText = newText.Substring(0, start);
                        }

                        m_tabControl.TabPages[index].Text = newText = string.Format("{0} ({1})", newText, i);
                        break;
                    }
                }
            }

            // The final name is stored in the custom view and on the page, so both stay in line
            // with the tab.
            CustomView.SetName(index, oldText, newText);

            var page = m_tabControl.TabPages[index].Tag as ConfigXmlPage;
            if (page != null)
            {
                page.Name = newText;
            }
            m_tabControl.tabTextChanged += OnTabTextChanged;
        }

        /// <summary>
        /// Reads the number between the last '(' and the last ')'. It gives 1 when either is
        /// missing, when they are reversed, or when the text does not parse. Example: "Cams (4)"
        /// gives 4 and "Cams" gives 1.
        /// </summary>
        private int getIndex(string tabName)
        {
            int val = 1;
            int start = tabName.LastIndexOf('(');
            int end = tabName.LastIndexOf(')');
            if (start == -1 || end == -1)
            {
                return val;
            }
            if (end < start)
            {
                return val;
            }
            if (!int.TryParse(tabName.Substring(start + 1, end - start - 1), out val))
            {
                val = 1;
            }
            return val;
        }

        /// <summary>
        /// Control names from all devices are merged without duplicates. Highlighting is applied
        /// now and again after each tree line loads and after each group button click, because
        /// those rebuild the labels and tabs.
        /// </summary>
        public void Highlight(HighlightMode mode, IEnumerable<String> pageGroups, IEnumerable<String> pages, System.Collections.Generic.Dictionary<IDevice, string[]> controls)
        {
            var pagesArray = pages.ToArray<string>();
            var groupsArray = pageGroups.ToArray<string>();
            List<string> controlList = new List<string>();
            foreach (var c in controls.Values)
            {
                controlList.AddRange(c);
            }
            var controlsArray = controlList.Distinct<string>().ToArray<string>();

            Action<Line> highlight = (l) =>
            {
                // Labels
                m_treeView.HighlightDynControls(mode, controls);

                // Tabs
                Britetec.VidosLite.ConfigManager.Controls.Highlight.Set(mode, groupsArray, pagesArray, controlsArray, m_toolStrip, m_tabControl, null);
            };
            highlight(null);
            m_treeView.lineLoaded += highlight;
            m_toolStrip.buttonChecked += (p) => { highlight(null); };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stats for one page ID within a group during CreateSuperSet: prio sums its 1-based
        /// positions, count is the number of configs holding it, page is the merged copy, and names
        /// counts how often each name is used.
        /// </summary>
        class PageUsage
        {
            public int prio = 0;
            public int count = 0;
            public ConfigXmlPage page = null;
            public Dictionary<string, int> names = new Dictionary<string, int>();
        }

        /// <summary>
        /// usage counts how many configs list the group; pages maps page IDs to their stats.
        /// </summary>
        class PageOrder
        {
            public int usage = 0;
            public Dictionary<string, PageUsage> pages = new Dictionary<string, PageUsage>();

            public PageOrder()
            {
            }

            public PageOrder(int i)
            {
                usage = i;
            }
        }

        /// <summary>
        /// Fixes the toolstrip width to the top panel minus the monitor, so the buttons end where
        /// the monitor begins; only done when this grid has its own monitor.
        /// </summary>
        private void Panel_SizeChanged(object sender, EventArgs e)
        {
            if (m_devMonitor != null)
            {
                m_toolStrip.MinimumSize =
                m_toolStrip.MaximumSize =
                    new Size(m_topPanel.Width - m_devMonitor.Width, m_toolStrip.Height);
            }
        }

        /// <summary>
        /// The top menu's monitor wins when one exists; otherwise the grid's own monitor, which
        /// InitializeComponent creates only when there was no top menu control.
        /// </summary>
        public DevSysMonitorControl DevSysMonitorControl
        {
            get
            {
                if (Design.IxdalinStyle2018.TopMenu.TopMenuControl != null)
                {
                    return Design.IxdalinStyle2018.TopMenu.TopMenuControl.m_devSysMonitorControl;
                }
                else
                {
                    return m_devMonitor;
                }
            }
        }

        /// <summary>
        /// Stacks the toolstrip, the page tab row and the index tab row inside the top panel, each
        /// placed below the previous one. Its own system monitor is added at the right only when no
        /// top menu control exists.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoSize = false;
            m_toolStrip = new DynToolStrip();
            m_tabControl = new FlatTabControl.FlatTabControl();
            m_indexTab = new FlatTabControl.FlatTabControl();
            m_topPanel = new Panel();

            this.SuspendLayout();
            m_topPanel.SuspendLayout();
            m_toolStrip.SuspendLayout();

            this.Size = new System.Drawing.Size(800, 500);
            this.Dock = DockStyle.Fill;

            // 
            // m_topPanel
            // 
            m_topPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_topPanel.Location = new Point(0, 0);
            m_topPanel.Name = "m_topPanel";
            m_topPanel.TabIndex = 0;
            m_topPanel.Text = "";
            m_topPanel.Size = new Size(Width, Design.IxdalinStyle2018.WinUtil.REM_3_0 * 3);
            m_topPanel.Margin = new Padding(0, 0, 0, 0);
            m_topPanel.Padding = new Padding(0, 0, 0, 0);

            bool showMonitor = Design.IxdalinStyle2018.TopMenu.TopMenuControl == null;

            if (showMonitor)
            {
                // 
                // m_toolStrip
                // 
                m_toolStrip.Dock = DockStyle.None;
                m_toolStrip.Anchor = AnchorStyles.Top | AnchorStyles.Left;

                m_devMonitor = new DevSysMonitorControl(LayoutManagement.CustomBorder.BorderStyleEn.None, false, true, true);
                m_devMonitor.Height = Design.IxdalinStyle2018.WinUtil.REM_3_0;
                m_devMonitor.Location = new Point(m_topPanel.Width - m_devMonitor.Width, 0);
                m_devMonitor.Padding = new Padding(0);
                m_devMonitor.Anchor = AnchorStyles.Top | AnchorStyles.Right;

                m_devMonitor.BackColor = Design.IxdalinColors.IxdalinWhite;

                m_topPanel.SizeChanged += Panel_SizeChanged;
                m_devMonitor.SizeChanged += Panel_SizeChanged;
            }
            else
            {
                m_toolStrip.Dock = DockStyle.Top;
            }
            Panel_SizeChanged(m_topPanel, new EventArgs());

            m_toolStrip.Location = new Point(0, 0);
            m_toolStrip.Name = "m_toolStrip";
            m_toolStrip.TabIndex = 0;
            m_toolStrip.Text = "";
            m_toolStrip.Margin = new Padding(0, 0, 0, 0);
            m_toolStrip.Padding = new Padding(0, 0, 0, 0);

            // 
            // m_tabControl
            // 
            m_tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_tabControl.Location = new Point(0, m_toolStrip.Bottom);
            m_tabControl.Name = "m_tabControl";
            m_tabControl.TabIndex = 1;
            m_tabControl.Size = new Size(Width, Design.IxdalinStyle2018.WinUtil.REM_3_0);
            m_tabControl.PaintTabBaseline = true;
            m_tabControl.PaintPages = false;
            m_tabControl.Padding = new Point(0, 0);
            m_tabControl.Margin = new Padding(0, 0, 0, 0);

            // 
            // m_indexTab
            // 
            m_indexTab.Location = new Point(0, m_tabControl.Bottom);
            m_indexTab.Name = "m_tabControlLevel2";
            m_indexTab.TabIndex = 1;
            m_indexTab.Size = new Size(Width, Design.IxdalinStyle2018.WinUtil.REM_3_0);
            m_indexTab.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_indexTab.PaintTabBaseline = true;
            m_indexTab.PaintPages = false;
            m_indexTab.Padding = new Point(0, 0);
            m_indexTab.Margin = new Padding(0, 0, 0, 0);

            m_topPanel.Controls.Add(m_toolStrip);
            m_topPanel.Controls.Add(m_tabControl);
            m_topPanel.Controls.Add(m_indexTab);

            this.Controls.Add(m_topPanel);

            if (showMonitor)
            {
                m_topPanel.Controls.Add(m_devMonitor);
                m_devMonitor.BringToFront();
            }

            this.Name = "GridViewTab";

            m_topPanel.ResumeLayout();
            m_toolStrip.ResumeLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Maps each display string of one index value to the number of lines using it.
        /// </summary>
        private class TabUsages : Dictionary<string, int>
        {
            public string Best
            {
                get
                {
                    // The most frequent string wins, the first one on a tie, and "?" is returned
                    // when empty. A "*" is added when more than one string is in use. Example:
                    // {"Cam A": 3, "Cam B": 1} gives "Cam A*".
                    int max = 0;
                    string best = "?";
                    foreach (var d in this)
                    {
                        if (d.Value > max)
                        {
                            max = d.Value;
                            best = d.Key;
                        }
                    }
                    if (this.Count > 1)
                    {
                        return best + "*";
                    }
                    return best;
                }
            }
        }
    }
}
