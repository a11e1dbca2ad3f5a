/*
 * Builds and runs one Windows Forms settings page: a CMTabPage that hosts a TableLayoutPanel
 * (m_mainPanel), whose grid of column containers is derived from the page's group descriptions and
 * then filled with group boxes and their controls. CreatePage and RecreatePage suspend layout,
 * build the grid in InitAreaForControls, create the groups and their controls recursively, and
 * finish with a forced OnResize. Size changes from the hosting Form are found by walking the
 * parent chain in OnFormsChanged and pass through OnResize into UpdateLayout, which reflows
 * equal-width column containers into more rows when the page narrows. Drawing suspension with a
 * nesting counter, one loading overlay shared by every page, highlight status marking,
 * unsaved-change prompts, and a one-second autosave timer that runs only while the page is active
 * complete the page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using static Britetec.VidosLite.ConfigManager.ConfigXmlCollections.ConfigXmlPage;
using Timer = System.Timers.Timer;

/// <summary>
/// This class contains the layout and content of each settings page of the newschool layout.
/// </summary>
using static Britetec.Translator;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class FormsDynTabPage : LogicDynTabPage
    {
        /// <summary>
        /// Static, so it is shared by every page; Activate sets it to the page most recently
        /// activated.
        /// </summary>
        public static FormsDynTabPage ActivePage = null;
        private TableLayoutPanel m_mainPanel = new TableLayoutPanel();
        /// <summary>
        /// Last WindowState seen on the hosting form; FormsResize compares against it to detect
        /// maximize and restore transitions, and OnFormsChanged reloads it whenever a new form is
        /// found.
        /// </summary>
        private FormWindowState ParentState = FormWindowState.Minimized;
        /// <summary>
        /// Static collapse memory keyed by a group's AbsoluteCID, so it survives page recreation: 1
        /// means forced collapsed, -1 forced expanded, and a missing key (read as 0) keeps the
        /// control's own state.
        /// </summary>
        public static Dictionary<string, int> CollapsedStates = new Dictionary<string, int>();
        private List<string> m_sections = new List<string>();

        /// <summary>
        /// These two instances are passed both to SetStatus and to ClearStatus in Highlightcontrol,
        /// so each status is set and cleared through the same object.
        /// </summary>
        private static StatusInfo ValueModified = new StatusInfo(ControlStatus.Warning, tr("Value modified"));
        private static StatusInfo TranslationTarget = new StatusInfo(ControlStatus.Validated, tr("Translation target"));

        CMTabPage m_formsControl;
        /// <summary>
        /// True while CreatePage or RecreatePage is building controls; FormsDynTabPage_ResizeEnd
        /// ignores form resizes during that time.
        /// </summary>
        bool m_controlCreation = false;
        /// <summary>
        /// Set by InitAreaForControls only when every column came out auto-sized; the unforced path
        /// of UpdateLayout reflows columns only while this is true.
        /// </summary>
        bool m_equalWidthColumns = false;
        private Timer m_autosaveTimer;
        /// <summary>
        /// The form whose ResizeEnd and Resize events are subscribed, kept so that both handlers
        /// can be detached on reparenting and in PrepareToRemove.
        /// </summary>
        private Form m_oldParent;
        /// <summary>
        /// Column count after the last InitAreaForControls or UpdateLayout reflow; an unforced
        /// UpdateLayout needs it to be above 1.
        /// </summary>
        private int maxColumns;


        /// <summary>
        /// Tab page whose automatic scroll to a focused child can be turned off: while
        /// PreventScrollToControl is set, ScrollToControl returns Point.Empty instead of the
        /// position the base class would compute.
        /// </summary>
        public class CMTabPage : TabPage
        {
            internal bool PreventScrollToControl = false;

            protected override Point ScrollToControl(Control activeControl)
            {
                if(PreventScrollToControl)
                    return Point.Empty;

                return base.ScrollToControl(activeControl);
            }
        }

        public CMTabPage TabPage
        {
            get { return m_formsControl; }
        }

        /// <summary>
        /// Overlay panel that draws the ImageSwitcher's current frame centred on its surface and
        /// repaints on every tick of the switcher's timer while active.
        /// </summary>
        public class Loading : Panel
        {
            bool m_active    = false;
            public bool Active
            {
                set
                {
                    m_active = value;

                    // The handler is always removed first, so setting Active to true repeatedly
                    // still leaves exactly one subscription, and setting it to false leaves none.
                    imageSwitcher.Timer.Elapsed -= Timer_Elapsed;

                    if (value)
                    {
                        imageSwitcher.Timer.Elapsed += Timer_Elapsed;
                        // BringToFront puts the overlay above the page's other children;
                        // SendToBack on deactivation drops it below them.
                        BringToFront();
                    }
                    else
                    {
                        SendToBack();
                    }

                    Invalidate();
                }
            }

            FlatTabControl.FlatTabControl.ImageSwitcher imageSwitcher;

            public Loading(Color bgColor)
            {
                this.BackColor = bgColor;

                imageSwitcher = new FlatTabControl.FlatTabControl.ImageSwitcher(bgColor);
            }

            /// <summary>
            /// Ticks that arrive after deactivation are dropped; otherwise the invalidate makes
            /// OnPaint draw whichever image the switcher currently holds.
            /// </summary>
            private void Timer_Elapsed(object sender, ElapsedEventArgs e)
            {
                if (!m_active)
                    return;

                Invalidate();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);

                Image image = imageSwitcher.CurrentImage;

                // Centring example: a 400x300 panel with a 64x64 image draws it at (168, 118);
                // integer division rounds odd differences down.
                e.Graphics.DrawImage(image,
                    new Point((Width - image.Width) / 2, (Height - image.Height) / 2));
            }
        }

        /// <summary>
        /// One overlay shared by all pages; adding it to another page's Controls collection moves
        /// it there, because a WinForms control has only one parent.
        /// </summary>
        static Loading s_loading;

        /// <summary>
        /// Activating creates the overlay again when it is missing or disposed and docks it to fill
        /// this page; deactivating removes it from this page only if it is here and invalidates the
        /// page so the area it covered repaints.
        /// </summary>
        public override void SetLoadingAnimation(bool active)
        {
            if (active)
            {
                if (s_loading == null || s_loading.IsDisposed)
                {
                    s_loading = new Loading(ColorScheme.TabPageBackgroundColor);
                    s_loading.Dock = DockStyle.Fill;
                }

                if (!m_formsControl.Controls.Contains(s_loading))
                    m_formsControl.Controls.Add(s_loading);

                s_loading.Active = true;
            }
            else
            {
                if (s_loading != null)
                {
                    s_loading.Active = false;
                    if (m_formsControl.Controls.Contains(s_loading))
                        m_formsControl.Controls.Remove(s_loading);

                    m_formsControl.Invalidate();
                }
            }
        }

        /// <summary>
        /// The base class always gets excludeTab as false; the flag only decides whether the tab
        /// page itself is also enabled or disabled.
        /// </summary>
        public override void SetAlwaysDisabled(bool value, bool excludeTab = false)
        {
            base.SetAlwaysDisabled(value, false);

            if (!excludeTab)
            {
                m_formsControl.Enabled = !value;
            }
        }

        /// <summary>
        /// Each property calls tr on every access, so callers get text in whatever language is
        /// current at that moment.
        /// </summary>
        public class InfoText
        {
            public static string NeedReboot
            {
                get
                {
                    return tr("The selected devices will be restarted when settings are saved.");
                }
            }

            public static string UnsavedChanges
            {
                get
                {
                    return tr("The following settings page contains unsaved changes:");
                }
            }

            public static string Saving
            {
                get
                {
                    return tr("The save operation is currently active.");
                }
            }

            public static string DoYouWantToSave
            {
                get
                {
                    return tr("Do you want to save the changes?");
                }
            }

            public static string DoYouWantToLeave
            {
                get
                {
                    return tr("Do you want to wait for the result?");
                }
            }

            public static string Information
            {
                get
                {
                    return tr("Information");
                }
            }

            public static string Warning
            {
                get
                {
                    return tr("Warning");
                }
            }
        }

        /// <summary>
        /// Counts column styles, not ColumnCount; InitAreaForControls skips null styles, so the two
        /// can differ.
        /// </summary>
        public int Columns
        {
            get { return (m_mainPanel == null ? 0 : m_mainPanel.ColumnStyles.Count); }
        }

        public override ConfigType ConfigType
        {
            get { return ConfigType.Forms; }
        }

        /// <summary>
        /// The device manager's synchronizing object is the thread gate that SuspendDrawing,
        /// ResumeDrawing and OnPageLoaded check before they touch the controls.
        /// </summary>
        public override System.ComponentModel.ISynchronizeInvoke Sync
        {
            get { return DeviceManager.SynchronizingObject; }
        }
        /// <summary>
        /// Translates within the "DynTabPage" context; the static StatusInfo fields and InfoText
        /// use it as well.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("DynTabPage", text);
        }

        #region Suspend and resume drawing
        // Use this to avoid flickering, ...
        public const int WM_SETREDRAW = 0xB;
        /// <summary>
        /// Nesting depth of SuspendDrawing calls: only the outermost suspend turns redraw off, and
        /// only the matching outermost resume turns it back on.
        /// </summary>
        int m_suspendDrawing = 0;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd,  // handle to destination window
            int wMsg,    // message
            bool wParam, // first message parameter
            int lParam   // second message parameter
        );
        /// <summary>
        /// A call from the wrong thread is posted asynchronously with BeginInvoke and returns at
        /// once, so the suspension takes effect later on the UI thread; without a live handle the
        /// counter is left unchanged.
        /// </summary>
        public override void SuspendDrawing()
        {
            if (Sync.InvokeRequired)
            {
                Sync.BeginInvoke(new Action(() =>
                {
                    SuspendDrawing();
                }), null);
                return;
            }

            if (!m_formsControl.IsHandleCreated || m_formsControl.IsDisposed || m_formsControl.Handle == IntPtr.Zero)
            {
                return;
            }

            // Example: the first call moves the counter from 0 to 1 and sends the message; a
            // nested call moves it from 1 to 2 and only counts.
            bool suspend = m_suspendDrawing == 0;
            ++m_suspendDrawing;

            if (suspend == false) return;

            // Layout of every DynTableLayoutPanel is suspended as well, so no layout passes run
            // while the window does not draw.
            foreach (var lpc in DynControls.Where(c => c is DynTableLayoutPanel))
            {
                (lpc as DynTableLayoutPanel).SuspendLayout();
            }
            // WM_SETREDRAW with wParam false stops the window from repainting until the same
            // message is sent with true.
            SendMessage(m_formsControl.Handle, WM_SETREDRAW, false, 0);
        }

        public override void ResumeDrawing()
        {
            if (Sync.InvokeRequired)
            {
                Sync.BeginInvoke(new Action(() =>
                {
                    ResumeDrawing();
                }), null);
                return;
            }

            if (!m_formsControl.IsHandleCreated ||
                m_formsControl.IsDisposed ||
                m_formsControl.Handle == IntPtr.Zero)
            {
                return;
            }

            // Example: with the counter at 2, the first resume only lowers it to 1; the next one
            // goes from 1 to 0 and redraws. Extra resumes are clamped at 0 and do nothing.
            bool resume = m_suspendDrawing == 1;
            --m_suspendDrawing;
            if (m_suspendDrawing < 0)
            {
                m_suspendDrawing = 0;
            }
            if (resume)
            {
                foreach (var lpc in DynControls.Where(c => c is DynTableLayoutPanel))
                {
                    (lpc as DynTableLayoutPanel).ResumeLayout();
                }
                SendMessage(m_formsControl.Handle, WM_SETREDRAW, true, 0);
                // Refresh forces a full repaint, since turning WM_SETREDRAW back on does not by
                // itself repaint what changed while drawing was off.
                m_formsControl.Refresh();
            }
        }
        #endregion

        /// <summary>
        /// When an existing tab page is passed in, its children are cleared and it is reused, and
        /// OnFormsChanged runs at once, because that page may already sit inside a form and then
        /// raises no ParentChanged. The autosave timer is created here but started only by
        /// Activate.
        /// </summary>
        public FormsDynTabPage(IDynTabControl dynTabControl, ConfigXmlPage configXmlPage, ConfigXmlPageGroups configGroups, Size parentSize, CMTabPage tabpage = null)
            : base(dynTabControl, configXmlPage)
        {
            if(tabpage == null)
                m_formsControl = new CMTabPage();
            else
            {
                tabpage.Controls.Clear();
                m_formsControl = tabpage;
                OnFormsChanged(m_formsControl, new EventArgs());
            }
            m_formsControl.BackColor = ColorScheme.TabPageBackgroundColor;
            

            
            
            m_formsControl.Width = parentSize.Width;
            m_formsControl.Height = parentSize.Height;
            m_formsControl.ParentChanged += OnFormsChanged;
            Text = m_configXmlPage.NameTranslated;
            
            SetupFormsTab();

            m_autosaveTimer = new Timer(1000D);
            // With the tab page as SynchronizingObject, Elapsed is raised on the page's UI thread,
            // so the handler can touch controls and start saves directly.
            m_autosaveTimer.SynchronizingObject = m_formsControl;
            
            m_autosaveTimer.Elapsed += OnAutosaveTimerElapsed;
        }

        /// <summary>
        /// Stops the autosave timer before the base cleanup so no tick can fire a save during
        /// teardown.
        /// </summary>
        protected override void Cleanup()
        {
            m_autosaveTimer.Stop();
            
            base.Cleanup();
        }

        /// <summary>
        /// Tag points back to this object, so code holding only the TabPage can reach the page
        /// logic. The main panel starts with one auto-size row and one column; InitAreaForControls
        /// later sets the real grid.
        /// </summary>
        protected void SetupFormsTab()
        {
            if (m_formsControl != null)
            {
                m_formsControl.Tag = this;
                if (m_configXmlPage != null)
                {
                    m_formsControl.Text = DynLayoutTools.tr(m_configXmlPage.Name, m_configXmlPage.Name);
                    m_formsControl.Name = m_configXmlPage.Name;

                    // The page's AutoScroll with this minimum width gives a horizontal scrollbar
                    // instead of squeezing the columns below PageMinWidth.
                    m_mainPanel.AutoScrollMinSize = new Size(PageMinWidth, 100);
                    m_mainPanel.BackColor = Color.Transparent;
                    Name = m_configXmlPage.Name;
                    m_formsControl.AutoScroll = true;
                    m_mainPanel.AutoSize = true;
                    m_mainPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    m_mainPanel.AutoScroll = false;
                    m_mainPanel.RowCount = 1;
                    m_mainPanel.RowStyles.Clear();
                    m_mainPanel.Margin = new Padding(0);
                    m_mainPanel.Padding = new Padding(0, WinUtil.REM_0_75, 0, 0);
                    m_mainPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    m_mainPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                    m_mainPanel.ColumnCount = maxColumns = 1;
                    m_mainPanel.MinimumSize = new Size(PageMinWidth/2, 100);

                    // The first width and height also become the OnResize baseline, so only later
                    // changes count as a resize.
                    m_mainPanel.Width = lastClientWidth = GetMainPanelWidth();
                    m_mainPanel.Height = lastClientHeight = GetMainPanelHeight();
                    m_mainPanel.Name = "MainPanel " + Name;

                    m_formsControl.Controls.Add(m_mainPanel);

                    m_formsControl.MouseDown += MouseDownColumn;
                    m_formsControl.MouseEnter += OnMouseEnter;
                    m_mainPanel.MouseEnter += OnMouseEnter;
                    m_formsControl.Scroll += OnScroll;
                    m_formsControl.MouseWheel += OnMouseWhell;
                }
            }
        }

        /// <summary>
        /// Wheel movement is routed into OnScroll, so scrolling by wheel and by scrollbar repaint
        /// the same controls.
        /// </summary>
        private void OnMouseWhell(object sender, MouseEventArgs e)
        {
            OnScroll(sender, new ScrollEventArgs(ScrollEventType.SmallIncrement, 0));
        }

        /// <summary>
        /// Refreshes the first live DynIndexTabControl placed directly on the tab page (see
        /// CreateControl) and invalidates every combo box so they repaint at their scrolled
        /// positions.
        /// </summary>
        private void OnScroll(object sender, ScrollEventArgs e)
        {
            foreach (Control c in m_formsControl.Controls)
                if (c is DynIndexTabControl && c.IsHandleCreated && !c.IsDisposed)
                {
                    c.Refresh();
                    break;
                }

            foreach (IDynControl combo in DynControls.Where(x => x is DynComboBox))
            {
                combo.Control.Invalidate();
            }
        }

        Random random = new Random();
        bool firstMouseEnter = true;

        /// <summary>
        /// Takes focus onto the tab page only on the first mouse entry after Activate, and only
        /// while the application has exactly one open form.
        /// </summary>
        void OnMouseEnter(object sender, System.EventArgs e)
        {
            if (firstMouseEnter &&
                Application.OpenForms.Count == 1)
                m_formsControl?.Focus();

            firstMouseEnter = false;
        }

        /// <summary>
        /// Returns true when the user answers anything other than OK on the restart notice, and
        /// false on OK.
        /// </summary>
        internal override bool RestartOfDevicesRequired()
        {
            DialogResult result = TopMostMessageBox.Show(InfoText.NeedReboot, InfoText.Information, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            if (result != DialogResult.OK)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the user answers Yes. During an active write task the question
        /// asks whether to wait for the result; otherwise it names the page and asks whether to
        /// save, placing any warning text before the question.
        /// </summary>
        protected override bool PageContainsUnsavedChanges(string Text, string Warn = "")
        {
            string question;

            bool hasWriteTask = HasWriteTask();

            if (hasWriteTask)
            {
                question = InfoText.Saving + "\n" + InfoText.DoYouWantToLeave;
            }
            else
            {
                string dosave = InfoText.DoYouWantToSave;
                if(!string.IsNullOrEmpty(Warn))
                {
                    // Strips a copy of the save question from the warning so it is not asked
                    // twice; for example "Check values\nDo you want to save the changes?" becomes
                    // "Check values\n", and the question is then appended once.
                    Warn = Warn.Replace(InfoText.DoYouWantToSave, string.Empty);
                    dosave = Warn + "\n" + InfoText.DoYouWantToSave;
                }

                question = InfoText.UnsavedChanges + " " + Text + "\n" + dosave;
            }

            // Snapshot views are frozen only when the monitor encoder setting is JPEG, and this
            // happens before the modal box appears.
            foreach (IDynControl snapshotView in DynControls.Where(c => c is FormsDynSnapshotView && Settings.Settings.MonitorEncoder == Britetec.VidosLite.ConfigManager.MonitorEncoder.JPEG))
            {
                snapshotView.Freeze(true);
            }

            DialogResult result = TopMostMessageBox.Show(question, InfoText.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            if (result == DialogResult.Yes)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes OK or Cancel back, so the caller can go on or stop after the warning.
        /// </summary>
        protected override DialogResult WarningInSettings(string text)
        {
            return TopMostMessageBox.Show(text, tr(@"Warning"), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
        }

        protected override void ErrorInSettings(string text)
        {
            DialogResult result = TopMostMessageBox.Show(text, tr(@"Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Rebuilds row 0 of the grid from the page's groups: one descriptor per distinct "column"
        /// value among permitted groups, one DynTabPageColumn container per cell, and a ColumnStyle
        /// per column taken from the width setting. The containers are what AddGroupToControls
        /// fills later.
        /// </summary>
        protected void InitAreaForControls()
        {
            m_mainPanel.Controls.Clear();
            m_mainPanel.ColumnStyles.Clear();
            m_mainPanel.RowStyles.Clear();

            List<ColumnDescriptor> columnDescriptors = new List<ColumnDescriptor>();

            foreach (ConfigXmlGroup configXmlGroup in m_configXmlPage.ConfigXmlGroups)
            {
                int column = GetInt(configXmlGroup.Attributes, "column");
                string width = null;

                configXmlGroup.Attributes.TryGetValue("columnWidth", out width);

                if (!string.IsNullOrEmpty(width))
                {
                    // A width with "%calc" becomes a pixel width based on the tab width: "50%calc"
                    // with a tab 800 wide, assuming PageMinWidth is smaller, gives 0.5 * 800 = 400
                    // and so "400px". A prefix that does not parse as a number clears the width.
                    int calcIdx = width.IndexOf("%calc");
                    if (calcIdx != -1)  //// it means we have "100%calc" something
                    {
                        double multcalc = 0;
                        if (double.TryParse(width.Substring(0, calcIdx), out multcalc))
                        {
                            multcalc /= 100;
                            multcalc *= Math.Max(TabPage.Width, PageMinWidth);
                            int w = (int)multcalc;
                            width = w + "px";
                        }
                        else
                            width = null;
                    }
                }
                
                // Groups that are not permitted for the current devices and view add no column.
                if (DynLayoutTools.Permitted(configXmlGroup.Attributes, DevicesArrayList, IResourceView, DynLayoutTools.PermmitedLevels.Other))
                {
                    ColumnDescriptor cdesc = new ColumnDescriptor(column, width);
                    if (configXmlGroup.Attributes.ContainsKey("span"))
                    {
                        cdesc.Span = GetInt(configXmlGroup.Attributes, "span");
                    }

                    if (configXmlGroup.Attributes.ContainsKey("rows"))
                    {
                        cdesc.RowSpan = GetInt(configXmlGroup.Attributes, "rows");
                    }

                    // Groups that share a column merge into one descriptor: the larger Span and
                    // RowSpan win, and a later group's width replaces an earlier one. For example,
                    // column 1 with span 1 and then column 1 with span 2 and "200px" yield span 2
                    // and 200px.
                    ColumnDescriptor cdescrb = columnDescriptors.FirstOrDefault(c => c.Index == column);
                    if (cdescrb != null)
                    {
                        if (cdescrb.Span < cdesc.Span)
                        {
                            cdescrb.Span = cdesc.Span;
                        }

                        if (cdescrb.RowSpan < cdesc.RowSpan)
                        {
                            cdescrb.RowSpan = cdesc.RowSpan;
                        }

                        if (cdesc.Width != null)
                        {
                            cdescrb.Width = cdesc.Width;
                        }
                    }
                    else
                    {
                        columnDescriptors.Add(cdesc);
                    }
                }
            }

            // The column count is the rightmost reach, index + span: descriptors (0, span 1) and
            // (2, span 2) give 4 columns; with no descriptors the panel keeps 1.
            IEnumerable<int> maxColumns = columnDescriptors.Select(cdesc => cdesc.Index + cdesc.Span);
            m_mainPanel.ColumnCount = maxColumns.Count() == 0 ? 1 : maxColumns.Max();

            this.maxColumns = m_mainPanel.ColumnCount;

            m_mainPanel.MouseDown += MouseDownColumn;

            // Indexed by column; an entry that no step below fills stays null and is skipped when
            // the styles are applied.
            ColumnStyle[] styles = new ColumnStyle[m_mainPanel.ColumnCount];

            // When this app setting is on, every container gets a random background colour, which
            // makes the column cells visible on screen.
            bool rainbowEffect = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Appearance/ColorScheme/RainbowEffect", false);

            int row = 0;
            int actctIdx = 0;
            foreach (ColumnDescriptor column in columnDescriptors.OrderBy(v => v.Index))
            {
                // Columns with no descriptor before this one get empty containers with zero width,
                // so every index up to the current one has a cell; descriptors at 0 and 2 yield a
                // zero-width filler at 1.
                while (actctIdx < column.Index)
                {
                    DynTabPageColumn dummyPageColumn = new DynTabPageColumn(new ColumnDescriptor(actctIdx));
                    if (rainbowEffect)
                        dummyPageColumn.BackColor = Color.FromArgb(random.Next(0, 255), random.Next(0, 255), random.Next(0, 255));

                    dummyPageColumn.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    styles[actctIdx] = new ColumnStyle(SizeType.Absolute, 0);
                    m_mainPanel.Controls.Add(dummyPageColumn, actctIdx, row);
                    actctIdx++;
                }

                DynTabPageColumn pageColumn = new DynTabPageColumn(column);
                if (rainbowEffect)
                    pageColumn.BackColor = Color.FromArgb(random.Next(0, 255), random.Next(0, 255), random.Next(0, 255));
                // Removing the handler before adding it keeps a single MouseDown subscription on
                // the container.
                pageColumn.MouseDown -= MouseDownColumn;
                pageColumn.MouseDown += MouseDownColumn;
                pageColumn.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                switch (column.Width.Mode)
                {
                    case ColumnWidth.WidthMode.Fixed:
                        styles[column.Index] = new ColumnStyle(SizeType.Absolute, (float)column.Width.Value);
                        break;
                    case ColumnWidth.WidthMode.Relative:
                        styles[column.Index] = new ColumnStyle(SizeType.Percent, (float)column.Width.Value);
                        break;
                    default:
                        styles[column.Index] = new ColumnStyle(SizeType.AutoSize);
                        break;
                }
                pageColumn.Name = string.Format("DynTabPageColumn_{0}", column.Index);
                m_mainPanel.Controls.Add(pageColumn, column.Index, row);
                actctIdx++;

                // The cells covered by a span get auto-size filler containers before
                // SetColumnSpan; index 1 with span 3 adds fillers at 2 and 3 and leaves actctIdx
                // at 4.
                if (column.Span != 1)
                {
                    while (actctIdx <= column.Index + (column.Span - 1))
                    {
                        DynTabPageColumn dummyPageColumn = new DynTabPageColumn(new ColumnDescriptor(actctIdx));
                        styles[actctIdx] = new ColumnStyle(SizeType.AutoSize);
                        m_mainPanel.Controls.Add(dummyPageColumn, actctIdx, row);
                        actctIdx++;
                    }

                    m_mainPanel.SetColumnSpan(pageColumn, column.Span);
                }

                if (column.RowSpan > 1)
                {
                    m_mainPanel.SetRowSpan(pageColumn, column.RowSpan);
                }
            }

            // When every style is auto-size and none is null, all columns become equal
            // percentages, 33.33% each for 3 columns, and the page is flagged for width-driven
            // reflow; any zero-width gap filler prevents this.
            if (styles.All(s => s != null && s.SizeType == SizeType.AutoSize))
            {
                m_equalWidthColumns = true;
                for (int i = 0; i < styles.Length; ++i)
                {
                    styles[i] = new ColumnStyle(SizeType.Percent, 100f / styles.Length);
                }
            }

            m_mainPanel.ColumnStyles.Clear();
            foreach (var style in styles)
            {
                if (style != null)
                {
                    m_mainPanel.ColumnStyles.Add(style);
                }
            }
        }

        /// <summary>
        /// A mouse-down on an empty part of the page or a column moves focus to the main panel.
        /// </summary>
        void MouseDownColumn(object sender, MouseEventArgs e)
        {
            if(!(sender is Control column))
                return;

            m_mainPanel.Focus();
        }

        /// <summary>
        /// Stops all work before removal: it marks shutdown, suspends layout and drawing, and
        /// detaches every handler this class attached, including those on the hosting form, before
        /// the base removal runs.
        /// </summary>
        public override void PrepareToRemove(IDynTabControl tabControl)
        {
            m_shutdown = true;

            m_mainPanel.SuspendLayout();
            m_formsControl.SuspendLayout();
            SuspendDrawing();

            foreach (Control c in m_mainPanel.Controls)
            {
                c.MouseDown -= MouseDownColumn;
            }

            m_mainPanel.MouseDown -= MouseDownColumn;
            m_formsControl.MouseDown -= MouseDownColumn;
            m_formsControl.MouseEnter -= OnMouseEnter;
            m_mainPanel.MouseEnter -= OnMouseEnter;
            m_formsControl.Scroll -= OnScroll;
            m_formsControl.MouseWheel -= OnMouseWhell;

            if (m_oldParent != null)
            {
                m_oldParent.ResizeEnd -= FormsDynTabPage_ResizeEnd;
                m_oldParent.Resize -= FormsResize;
                m_oldParent = null;
            }

            base.PrepareToRemove(tabControl);
        }

        /// <summary>
        /// The base check runs with window updates locked, so controls that change enabled state
        /// repaint once afterwards rather than one at a time.
        /// </summary>
        public override void CheckDisableCondition()
        {
            DynTabControl.LockWindowUpdate();
            base.CheckDisableCondition();
            DynTabControl.UnLockWindowUpdate();
        }

        /// <summary>
        /// Sums the tallest control of each row; with row 0 holding 120 and 200 high controls and
        /// row 1 an 80 high one, the result is 280, and 0 with no controls.
        /// </summary>
        private int TotalHeight()
        {
            Dictionary<int, int> rows = new Dictionary<int, int>();

            foreach (Control c in m_mainPanel.Controls)
            {
                TableLayoutPanelCellPosition pos = m_mainPanel.GetCellPosition(c);
                if (!rows.ContainsKey(pos.Row))
                {
                    rows.Add(pos.Row, 0);
                }

                if (c.Height > rows[pos.Row])
                {
                    rows[pos.Row] = c.Height;
                }
            }

            if (rows.Count == 0)
            {
                return 0;
            }

            return rows.Sum((x) => x.Value);
        }

        /// <summary>
        /// Searches rows from 1 onward for the first column where span adjacent cells are empty.
        /// Bits at or beyond visibleColumns start as blocked, so a span can never run past the
        /// right edge. Masks are 32-bit unsigned, so column indices stay within 0..31.
        /// </summary>
        bool GetFreeCell(int visibleColumns, int span, out int freeColumn, out int freeRow)
        {
            freeColumn = -1;
            freeRow = -1;

            int columns = visibleColumns;
            uint mask = 0;
            while (columns-- > 0)
            {
                mask <<= 1;
                mask |= 1;
            }
            // Example with visibleColumns 3: the loop builds 0b111 and the inversion blocks bits 3
            // and up, leaving columns 0 to 2 open.
            mask = ~mask;

            uint spanMask = 0;
            while (span-- > 0)
            {
                spanMask <<= 1;
                spanMask |= 1;
            }

            string bmask = System.Convert.ToString(spanMask, 2).PadLeft(8, '0');

            for (int row = 1; row < m_mainPanel.RowCount; ++row)
            {
                uint blocked = mask;
                for (int column = 0; column < visibleColumns; ++column)
                {
                    Control c = m_mainPanel.GetControlFromPosition(column, row);
                    if (c != null)
                    {
                        blocked |= (uint)(1 << column);
                    }
                }

                // Example with span 2 and column 0 occupied: blocked has bit 0 set; at column 0
                // the mask 0b011 overlaps it, while at column 1 the mask 0b110 does not, so the
                // result is column 1.
                for (int column = 0; column < visibleColumns; ++column)
                {
                    if ((blocked & (spanMask << column)) == 0)
                    {
                        freeRow = row;
                        freeColumn = column;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// State for OnMainPanelSizeChange and UpdateLayout: whether the first size event has been
        /// handled, the last width written, and the last column count a reflow aimed for.
        /// </summary>
        bool firstResize = true;
        int lastSetW = -1;
        int lastColmnsToBeSet = -1;

        /// <summary>
        /// Handles SizeChanged of the main panel, hooked only at the end of CreatePage. The first
        /// event runs UpdateLayout once. After that the panel always grows to the computed width,
        /// but shrinks only on that first event or when the excess is more than 1 px and less than
        /// a scrollbar's width. Writing Width raises this event again, and lastSetW ends that loop.
        /// </summary>
        void OnMainPanelSizeChange(object sender, EventArgs e)
        {
            bool first = firstResize;

            if(first)
            {
                firstResize = false;
                UpdateLayout();
            }

            int width = GetMainPanelWidth();
            if (width == lastSetW)
                return;
            
            if(m_mainPanel.Width > width)
            {
                // Example with a 17 px scrollbar: a panel at 500 with a target of 490 (excess 10)
                // is shrunk, while a target of 400 (excess 100) leaves the panel as it is.
                if(first || (m_mainPanel.Width - width < SystemInformation.VerticalScrollBarWidth && m_mainPanel.Width - width > 1))
                {
                    lastSetW = width;
                    m_mainPanel.Width = width;
                }
            }
            else if(m_mainPanel.Width < width)
            {
                lastSetW = width;
                m_mainPanel.Width = width;
            }
        }

        /// <summary>
        /// Widest preferred width among the top-level group boxes plus a REM_0_75 margin; 0 when
        /// there are no groups.
        /// </summary>
        int GetMaxGroupWidth()
        {
            int groupWidth = 0;
            foreach (FormsDynGroupBox dynGp in TopLevelControlGroups)
            {
                Size controlSize = dynGp.Control.GetPreferredSize(dynGp.Control.Size);
                int width = controlSize.Width + WinUtil.REM_0_75;
                if (width > groupWidth)
                {
                    groupWidth = width;
                }
            }

            return groupWidth;
        }

        /// <summary>
        /// Sets col to the container whose m_index matches, or null when there is none, and returns
        /// true only when that container holds at least one visible group box control.
        /// </summary>
        bool ContentVisible(int columnIndex, out DynTabPageColumn col)
        {
            col = null;
            foreach (Control c in m_mainPanel.Controls)
            {
                DynTabPageColumn dynCol = c as DynTabPageColumn;
                if (dynCol != null &&
                    columnIndex == dynCol.m_index)
                {
                    col = dynCol;
                    break;
                }
            }

            bool visible = false;

            if (col != null)
            {
                foreach (Control g in col.Controls)
                {
                    FormsDynGroupBoxControl control = g as FormsDynGroupBoxControl;
                    if (control != null &&
                        control.Visible)
                    {
                        visible = true;
                        break;
                    }
                }
            }

            return visible;
        }

        /// <summary>
        /// Walks from the rightmost column so that RemoveAt does not shift indices still to be
        /// visited; columns that have a container but no visible group lose their style, their
        /// count and their container, while indices with no container stay.
        /// </summary>
        internal void RemoveColumns()
        {
            m_mainPanel.SuspendLayout();

            for (int i = m_mainPanel.ColumnCount - 1; i >= 0; --i)
            {
                DynTabPageColumn col;
                if (!ContentVisible(i, out col))
                {
                    if (col != null)
                    {
                        m_mainPanel.ColumnStyles.RemoveAt(i);
                        --m_mainPanel.ColumnCount;
                        m_mainPanel.Controls.Remove(col);
                    }
                }
            }

            m_mainPanel.ResumeLayout();
        }
        /// <summary>
        /// One pixel less than the client area, matching the width calculation below.
        /// </summary>
        private int GetMainPanelHeight()
        {
            return m_formsControl.ClientSize.Height - 1;
        }
        /// <summary>
        /// The width is client width minus 1, minus a scrollbar width when the content's preferred
        /// height exceeds the page and no vertical scrollbar shows yet, and minus REM_0_75 whenever
        /// a vertical scrollbar is shown or expected. When the content is wider than the result,
        /// the horizontal scrollbar is also shown as a side effect.
        /// </summary>
        private int GetMainPanelWidth()
        {
            int w = m_formsControl.ClientSize.Width - 1;
            Size preferedSize = m_mainPanel.GetPreferredSize(Size.Empty);
            bool vscroll = preferedSize.Height > m_formsControl.Height && !m_formsControl.VerticalScroll.Visible;
            if (vscroll)
            {
                w -= SystemInformation.VerticalScrollBarWidth;
            }

            if (m_formsControl.VerticalScroll.Visible || vscroll)
            {
                w -= WinUtil.REM_0_75;
            }

            if(preferedSize.Width > w)
            {
                if (!m_formsControl.HorizontalScroll.Visible)
                    m_formsControl.HorizontalScroll.Visible = true;
            }

            return w;
        }

        /// <summary>
        /// In virtual dock mode (a Fill-aligned group), size, minimum and maximum are all pinned to
        /// the tab page size, so the panel tracks it exactly; the return value tells callers to
        /// skip the normal column layout.
        /// </summary>
        private bool VirtualDock()
        {
            if (m_virtualDockStyle)
            {
                Size s = m_formsControl.Size;
                m_mainPanel.Size = s;
                m_mainPanel.MinimumSize = s;
                m_mainPanel.MaximumSize = s;
            }

            return m_virtualDockStyle;
        }

        /// <summary>
        /// Reflows the column containers into a grid of fewer or more columns. It runs when forced,
        /// or when the width has changed since lastClientWidth on a multi-column, equal-width page.
        /// Containers keep their m_index order, wrap to new rows when a span does not fit, and
        /// empty columns are removed afterwards.
        /// </summary>
        void UpdateLayout(bool force = false)
        {
            if (VirtualDock())
                return;

            int deltawidth = m_mainPanel.Width - lastClientWidth;

            if (force || (lastClientWidth != -1 && m_mainPanel.Width != lastClientWidth && maxColumns > 1 && m_equalWidthColumns))
            {
                if (m_mainPanel.ColumnCount == 0)
                {
                    return;
                }

                // A cell is at most as wide as the widest group, so the column count follows what
                // the content needs and not only the current split.
                int cellWidth = m_mainPanel.Width / m_mainPanel.ColumnCount;
                int groupWidth = GetMaxGroupWidth();
                if (cellWidth > groupWidth)
                {
                    cellWidth = groupWidth;
                }

                // Example: panel 900 wide with 3 columns and a widest group of 350 gives cells of
                // 300; a lastClientWidth of 650 gives floor(2.17 + 0.01) = 2 columns. The 0.01
                // keeps float results such as 2.9999 from dropping to 2.
                int newColumns = (int)Math.Floor((float)lastClientWidth / cellWidth + 0.01f);
                if (firstResize &&
                    newColumns > m_mainPanel.ColumnCount)
                {
                    firstResize = false;
                    newColumns = m_mainPanel.ColumnCount;
                }

                // Counts outside 1..32 or equal to the current ColumnCount leave the layout as it
                // is; 32 matches the bit width used in GetFreeCell.
                if (newColumns <= 0 || newColumns > 32 || newColumns == m_mainPanel.ColumnCount)
                {
                    return;
                }

                // A target already applied by an earlier call is not applied again, which stops
                // repeated size events from reflowing to the same count.
                if (lastColmnsToBeSet == newColumns)
                    return;
                
                lastColmnsToBeSet = newColumns;

                // Sorted by m_index so the reflow keeps the containers' left-to-right order;
                // SortedDictionary.Add throws if two containers share an m_index.
                SortedDictionary<int, DynTabPageColumn> sortedDict = new SortedDictionary<int, DynTabPageColumn>();

                foreach (Control c in m_mainPanel.Controls)
                {
                    DynTabPageColumn col = c as DynTabPageColumn;
                    if (col != null)
                    {
                        sortedDict.Add(col.m_index, col);
                    }
                }

                // First pass counts rows; actRow is a count that starts at 1. Example with 2
                // columns and spans 1, 1, 1: the first two fill row 1 and the third wraps, giving
                // 2. A span that does not fit starts a new row holding newColumns - span free
                // cells.
                int actRow = 1;
                int freeColumns = newColumns;

                foreach (KeyValuePair<int, DynTabPageColumn> pair in sortedDict)
                {
                    if (freeColumns <= 0)
                    {
                        actRow++;
                        freeColumns = newColumns;
                    }

                    int span = m_mainPanel.GetColumnSpan(pair.Value);
                    if (span <= freeColumns)
                    {
                        freeColumns -= span;
                    }
                    else
                    {
                        actRow++;
                        freeColumns = newColumns - span;
                    }
                }

                m_mainPanel.SuspendLayout();

                // Extra rows are trimmed to the counted number, and their styles go with them.
                while (m_mainPanel.RowCount > actRow)
                {
                    m_mainPanel.RowCount--;
                    m_mainPanel.RowStyles.RemoveAt(m_mainPanel.RowCount);
                }

                while (actRow < m_mainPanel.RowCount)
                {
                    m_mainPanel.RowCount++;
                    m_mainPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }

                // Adds equal percentage columns until the grid holds the new count; narrowing
                // leaves the extra columns for the cleanup pass below.
                while (m_mainPanel.ColumnCount < newColumns)
                {
                    m_mainPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / newColumns));
                    m_mainPanel.ColumnCount++;
                }

                // Second pass places the columns. The loop advances by each column's span, and
                // SetMargin gets the position within the row.
                int newActRow = 0;
                int newActCounter = 0;
                foreach (KeyValuePair<int, DynTabPageColumn> pair in sortedDict)
                {
                    int span = m_mainPanel.GetColumnSpan(pair.Value);
                    // newActRow is a zero-based index, unlike the count above; a container whose
                    // span would pass the right edge starts at column 0 of the next row.
                    if (newActCounter + span > newColumns)
                    {
                        newActRow++;
                        newActCounter = 0;
                    }

                    pair.Value.SetMargin(newActCounter);
                    m_mainPanel.SetCellPosition(pair.Value, new TableLayoutPanelCellPosition(newActCounter, newActRow));
                    newActCounter += span;
                }

                // Columns with no control in any row are collected and removed from the highest
                // index down, so every RemoveAt still targets the intended style; a reflow from 4
                // to 2 columns typically empties columns 2 and 3.
                List<int> remIndexes = new List<int>();

                for (int x = 0; x < m_mainPanel.ColumnCount; ++x)
                {
                    Control control = null;
                    for (int y = 0; y < m_mainPanel.RowCount; ++y)
                    {
                        control = m_mainPanel.GetControlFromPosition(x, y);
                        if (control != null)
                        {
                            break;
                        }
                    }

                    if (control == null)
                    {
                        remIndexes.Add(x);
                    }
                }

                remIndexes.Reverse();

                foreach (int ri in remIndexes)
                {
                    if (m_mainPanel.ColumnStyles.Count > ri)
                    {
                        m_mainPanel.ColumnStyles.RemoveAt(ri);
                    }
                }

                m_mainPanel.ColumnCount -= remIndexes.Count;

                maxColumns = m_mainPanel.ColumnCount;

                m_mainPanel.ResumeLayout();

                // The height grows to the preferred height only when the content is taller than
                // both the panel and the tab page, which lets the page's AutoScroll show a
                // vertical scrollbar.
                int prefHeight = m_mainPanel.GetPreferredSize(m_mainPanel.Size).Height;
                if(m_mainPanel.Height < prefHeight && prefHeight > m_formsControl.Height)
                    m_mainPanel.Height = prefHeight;

                // Computed again after the height change because a scrollbar that has now appeared
                // narrows the usable width.
                m_mainPanel.Width = GetMainPanelWidth();
            }
        }

        /// <summary>
        /// Form resizes are ignored while frozen or while controls are being created; otherwise a
        /// full resize with re-layout runs.
        /// </summary>
        private void FormsDynTabPage_ResizeEnd(object sender, EventArgs e)
        {
            if (m_freeze || m_controlCreation)
            {
                return;
            }
            OnResize(true);
        }

        /// <summary>
        /// Baseline from the last OnResize; UpdateLayout also divides this width by the cell width
        /// to get its column count.
        /// </summary>
        int lastClientWidth = -1;
        int lastClientHeight = -1;

        /// <summary>
        /// Set once a Fill-aligned group has taken over the main panel in CreateGroupDynControl; it
        /// stays set for the life of the page.
        /// </summary>
        private bool m_virtualDockStyle = false;

        /// <summary>
        /// Acts only when the width or height changed, or when forced. Above PageMinWidth the panel
        /// takes the computed width; below it the panel is held at no less than PageMinWidth, so
        /// the tab page scrolls horizontally. With withMainPanel set, a forced UpdateLayout
        /// follows.
        /// </summary>
        internal void OnResize(bool withMainPanel = true, bool force = false)
        {
            int width = GetMainPanelWidth();
            int height = m_formsControl.ClientSize.Height - 1;

            if ((width != lastClientWidth || height != lastClientHeight) || force)
            {
                lastClientWidth = width;
                lastClientHeight = height;

                // in case of virtual dock style
                if (!VirtualDock())
                {
                    if (width > PageMinWidth)
                    {
                        m_mainPanel.Width = lastClientWidth;
                    }
                    else
                    {
                        if (m_mainPanel.Width < PageMinWidth)
                        {
                            m_mainPanel.Width = PageMinWidth;
                        }
                    }
                }

                if (withMainPanel)
                {
                    UpdateLayout(true);
                }
            }
        }

        /// <summary>
        /// Control and cell record with a span clamped to at least 1, so zero or negative spans
        /// count as one column.
        /// </summary>
        private class PageControlInfo
        {
            public Control Control;
            public TableLayoutPanelCellPosition Pos;
            public int ColSpan = 1;

            public PageControlInfo(Control c, TableLayoutPanelCellPosition pos, int colSpan = 1)
            {
                Control = c;
                Pos = pos;
                ColSpan = colSpan;
                if (ColSpan <= 0)
                    ColSpan = 1;
            }
        }

        /// <summary>
        /// Plain ascending comparison of integers.
        /// </summary>
        public sealed class ColumnsComparer : IComparer<int>
        {
            public int Compare(int x, int y)
            {
                return x.CompareTo(y);
            }
        }
        /// <summary>
        /// Returns the group as a FormsDynGroupBox, or null when it is null or of another type.
        /// </summary>
        public FormsDynGroupBox Convert(IDynControlGroup source)
        {
            FormsDynGroupBox result = null;
            if (source != null)
            {
                result = source as FormsDynGroupBox;
            }

            return result;
        }

        /// <summary>
        /// Climbs the parent chain to the hosting Form. When the chain ends before a Form, it
        /// subscribes to the topmost ancestor's ParentChanged and tries again once that ancestor is
        /// attached. Once a form is found, its resize handlers replace those on the previous form
        /// and its WindowState becomes the baseline.
        /// </summary>
        void OnFormsChanged(object sender, EventArgs e)
{
            Control p = m_formsControl.Parent;
            while(!(p is Form) && p != null)
            {
                // Wait until parent chain is built-up
                if(p.Parent == null)
                {
                    p.ParentChanged += OnFormsChanged;
                    p = null;
                }
                else
                    p = p.Parent;
            }
            if(p != null)
            {
                if (m_oldParent != null)
                {
                    m_oldParent.ResizeEnd -= FormsDynTabPage_ResizeEnd;
                    m_oldParent.Resize -= FormsResize;
                }
                ParentState = (p as Form).WindowState;
                (p as Form).ResizeEnd += FormsDynTabPage_ResizeEnd;
                (p as Form).Resize += FormsResize;
                m_oldParent = p as Form;
            }
        }

        /// <summary>
        /// A change of WindowState to maximized or normal runs a full re-layout at once; a change
        /// to minimized only records the state. With the state unchanged, re-layout happens only
        /// when the available width now exceeds the panel, that is, when the form has grown. The
        /// lock serializes these calls on this instance.
        /// </summary>
        void FormsResize(object sender, EventArgs e)
        {
            if (m_freeze)
            {
                return;
            }

            lock (this)
            {
                Form form = sender as Form;
                if (form == null)
                {
                    return;
                }

                if (form.WindowState != ParentState)
                {
                    ParentState = form.WindowState;
                    if (ParentState == FormWindowState.Maximized)
                    {
                        FormsDynTabPage_ResizeEnd(sender, e);
                    }

                    if (ParentState == FormWindowState.Normal)
                    {
                        FormsDynTabPage_ResizeEnd(sender, e);
                        return;
                    }
                }
                else
                {
                    if (GetMainPanelWidth() > m_mainPanel.Width)
                    {
                        FormsDynTabPage_ResizeEnd(sender, e);
                    }
                }
            }
        }

		/// <summary>
		/// Applies the stored states: 1 collapses, -1 expands, and 0 or no entry keeps the current
		/// state. For example a collapsed box with no entry stays collapsed, while a collapsed box
		/// with -1 opens. Group boxes whose control is not a FormsDynGroupBoxControl are skipped.
		/// </summary>
		protected void CollapseAllControls()
        {
			foreach (KeyValuePair<FormsDynGroupBoxControl, int> pair
				in TopLevelControlGroups.Select(
					dynGroupbox => new KeyValuePair<FormsDynGroupBoxControl, int>(
						dynGroupbox.Control as FormsDynGroupBoxControl,
						CollapsedStates.TryGetValue(dynGroupbox.Info.AbsoluteCID, out int collapsedWatcher)
							? collapsedWatcher
							: 0)))
            {
				if (pair.Key != null)
                {
					pair.Key.Collapsed = pair.Value == 1 || pair.Key.Collapsed && pair.Value != -1;
                }
            }
        }

        /// <summary>
        /// A header click toggles the box and records 1 or -1, so CollapseAllControls can restore
        /// the choice after the page is rebuilt. The control must be a FormsDynGroupBoxControl.
        /// </summary>
        protected void DynGroupBox_headMouseDown(FormsDynGroupBox dynGroupBox)
        {
            DynTabControl.LockWindowUpdate();
            FormsDynGroupBoxControl control = dynGroupBox.Control as FormsDynGroupBoxControl;
            control.Collapsed = !control.Collapsed;
            CollapsedStates[dynGroupBox.Info.AbsoluteCID] = (control.Collapsed ? 1 : -1);
            DynTabControl.UnLockWindowUpdate();
        }

        /// <summary>
        /// Creates the group through the factory and sets its visibility, column and header click
        /// handler. A second group with the same AbsoluteCID is logged to the output dialog and
        /// rejected with canAdd false. A Fill-aligned group replaces everything in the main panel
        /// and switches to virtual dock mode; any other group goes into its column container.
        /// </summary>
        protected override IDynControlGroup CreateGroupDynControl(ConfigXmlNode groupXML, out bool canAdd)
        {
            canAdd = true;
            int column = GetInt(groupXML.Attributes, "column");

            FormsDynGroupBox result = DynControlFactory.Create(groupXML, this, null) as FormsDynGroupBox;

            if (result != null)
            {
                CheckpageAccess();
                string section = result.Section();

                result.Visible = DynLayoutTools.Visible(groupXML.Attributes, IResourceView);
                result.Column = column;
                result.headMouseDown += DynGroupBox_headMouseDown;


                if (ControlGroup(groupXML.AbsoluteCID) != null)
                {
                    OutputDialog.AppendTextLine(@"Group name already exists: " + groupXML.Label, OutputDialog.DestinationEn.Output);

                    canAdd = false;
                    return null;
                }

                if(result.AlignStyle == DynAlignStyles.Fill)
                {
                    result.Control.Dock = DockStyle.Fill;
                    m_mainPanel.Controls.Clear();
                    m_mainPanel.Controls.Add(result.Control);
                    m_virtualDockStyle = true;
                    VirtualDock();
                }
                else
                    AddGroupToControls(result);
            }
            return result;
        }

        protected override void FinishGroupCreation()
        {
        }

        /// <summary>
        /// Puts the group's control into whichever main panel child sits in row 0 at the group's
        /// column; invisible groups are not placed, and exceptions from the cell lookups are caught
        /// and ignored.
        /// </summary>
        private void AddGroupToControls(IDynControlGroup dynGroupBox)
        {
            if (!dynGroupBox.Visible)
            {
                return;
            }

            FormsDynGroupBox grpBox = this.Convert(dynGroupBox);
            if (grpBox != null)
            {
                int actRow = 0;
                try
                {
                    foreach (Control c in m_mainPanel.Controls)
                    {
                        if (m_mainPanel.GetRow(c) == actRow && m_mainPanel.GetColumn(c) == grpBox.Column)
                        {
                            c.Controls.Add(grpBox.Control);
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Undoes the SuspendLayout that CreateControl applied to "tablelayoutpanel" controls among
        /// the group's ChildControls, and shows them.
        /// </summary>
        protected void SetTableLayoutPanelControlsVisible(IDynControlGroup group)
        {
            foreach (IDynControl control in group.ChildControls.Where(c => c.ClassInfo.Name == "tablelayoutpanel"))
            {
                control.Control.ResumeLayout();
                control.Control.Visible = true;
            }
        }

        /// <summary>
        /// A disposed tab page is ignored. Activation records this as ActivePage, applies
        /// highlighting with layout suspended, re-arms the first mouse-enter focus, and starts
        /// autosave when the setting is on.
        /// </summary>
        public override void Activate()
        {
            if (m_formsControl.IsDisposed)
                return;

            ActivePage = this;

            m_formsControl.SuspendLayout();
            base.Activate();

            Highlight();

            m_formsControl.ResumeLayout();

            firstMouseEnter = true;

            
            if (Settings.Settings.AutoSave)
                m_autosaveTimer.Start();
        }

        /// <summary>
        /// Stops autosave so only the active page can save on its own.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            
            m_autosaveTimer.Stop();
        }

        /// <summary>
        /// Does nothing until the page is initialized. The grid is rebuilt first, and the base
        /// class gets AddGroupToControls as its per-group callback in place of afterGroupCreated,
        /// so each rebuilt group lands in its column container.
        /// </summary>
        public override void RecreatePage(Action<IDynControlGroup> afterGroupCreated = null, bool reaload = false, bool deep = false)
        {
            List<IDynControlGroup> list = new List<IDynControlGroup>();

            if (!m_initialized)
            {
                return;
            }

            m_controlCreation = true;
            m_formsControl.SuspendLayout();
            m_mainPanel.SuspendLayout();

            InitAreaForControls();

            base.RecreatePage(AddGroupToControls, reaload, deep);

            m_mainPanel.ResumeLayout();
            m_formsControl.ResumeLayout();
            m_controlCreation = false;
        }

        #region Controls handling
        /// <summary>
        /// Order matters: the grid must exist before groups are created, since groups go into its
        /// containers. After creation the table panels resume, then a forced resize sizes and
        /// reflows the panel. The SizeChanged handler is hooked only after that, so the size
        /// changes made during creation never reach OnMainPanelSizeChange.
        /// </summary>
        public override void CreatePage()
        {
            m_controlCreation = true;
            m_formsControl.SuspendLayout();
            m_mainPanel.SuspendLayout();

            InitAreaForControls();

            List<FormsDynGroupBox> grpBoxes = new List<FormsDynGroupBox>();


            foreach (ConfigXmlGroup groupConfigXML in m_configXmlPage.ConfigXmlGroups)
            {
                if (DynLayoutTools.Permitted(groupConfigXML.Attributes, IResourceView, DynLayoutTools.PermmitedLevels.Other))
                {
                    IDynControlGroup idcGroupBox = CreateGroup(groupConfigXML, true);
                    if (idcGroupBox != null)
                    {
                        grpBoxes.Add(idcGroupBox as FormsDynGroupBox);
                    }
                }
            }

            foreach (IDynControlGroup grpBox in grpBoxes)
            {
                SetTableLayoutPanelControlsVisible(grpBox);
            }

            UpdateLayoutAfterCreation(true);

            m_controlCreation = false;
            OnResize(true, true);

            m_mainPanel.SizeChanged += OnMainPanelSizeChange;

            m_mainPanel.ResumeLayout();
            m_formsControl.ResumeLayout();

            SetPageInited();
        }

        /// <summary>
        /// Each control takes the first HighlightMode whose set contains its AbsoluteCID, or mode 0
        /// with the group box colour. Control managers with a non-zero mode then pass their mode
        /// and colour to their slaves, overriding what the slaves got on their own.
        /// </summary>
        public void Highlight()
        {
            Dictionary<IControlManager, System.Tuple<HighlightMode, Color>> highlightedMasters = new Dictionary<IControlManager, System.Tuple<HighlightMode, Color>>();

            foreach (IDynControl slave in DynControls)
            {
                Color color = ColorScheme.GroupBoxBackColor;
                HighlightMode mode = 0;

                foreach (KeyValuePair<HighlightMode, Color> pair in Britetec.VidosLite.ConfigManager.Controls.Highlight.HighlightColor)
                {
                    if (Britetec.VidosLite.ConfigManager.Controls.Highlight.HighlightedControls[pair.Key].Contains(slave.Info.AbsoluteCID))
                    {
                        mode = pair.Key;
                        color = pair.Value;
                        break;
                    }
                }

                Highlightcontrol(slave, mode, color);

                if (slave is IControlManager)
                {
                    highlightedMasters[slave as IControlManager] = new Tuple<HighlightMode, Color>(mode, color);
                }
            }

            foreach (KeyValuePair<IControlManager, Tuple<HighlightMode, Color>> pair in highlightedMasters)
            {
                if (pair.Value.Item1 != 0)
                {
                    foreach (IDynControl slave in pair.Key.GetSlaves(null))
                    {
                        Highlightcontrol(slave, pair.Value.Item1, pair.Value.Item2);
                    }
                }
            }
        }

        /// <summary>
        /// Only FormsDynGroupBox gets the highlight colour; other controls are reset to the control
        /// background, and buttons and info message controls keep their colours. ConfigDifferences
        /// sets the "Value modified" status and Translations sets "Translation target"; each leaves
        /// the other status as it was, and any other mode clears both.
        /// </summary>
        private void Highlightcontrol(IDynControl dc, HighlightMode mode, Color color)
        {
            Control c = dc.Control;

            Color newColor = color;

            if (!(dc.GetType() == typeof(FormsDynGroupBox)))
                newColor = ColorScheme.ControlBackgroundColor;

            if (c != null && !(c is ButtonBase) && !(c is SpecialControls.FormsInfoMessageControl) &&
                c.BackColor != newColor)
            {
                c.BackColor = newColor;
            }

            if (mode == HighlightMode.ConfigDifferences)
            {
                dc.SetStatus(ValueModified, true);
                return;
            }

            if (mode == HighlightMode.Translations)
            {
                dc.SetStatus(TranslationTarget, true);
                return;
            }

            dc.ClearStatus(ValueModified);
            dc.ClearStatus(TranslationTarget);
        }

        /// <summary>
        /// Creates one control and, when requested, its children recursively. The recursive calls
        /// take m_lock again on the same thread, which the Monitor-based lock allows.
        /// </summary>
        public override IDynControl CreateControl(ConfigXmlNode element, IDynControlGroup groupBox, ref bool dragDropEnabled, bool createChildControls = false)
        {
            Create createCheck = CheckIfCanCreateControl(element, groupBox);

            if (createCheck == Create.NotAllowed)
            {
                return null;
            }

            lock (m_lock)
            {
                string c;
                // A snapshot view whose "column" attribute is present and not exactly "0" clears
                // the live video cache before it is created.
                if (element.Attributes.TryGetValue("control", out c) && c == "snapshotview")
                {
                    string variableIdx;
                    if (element.Attributes.TryGetValue("column", out variableIdx) && variableIdx != "0")
                    {
                        LiveVideoCache.Instnace.ClearCache();
                    }
                }

                IDynControl result = DynControlFactory.Create(element, this, groupBox);

                // Table layout panels stay suspended until SetTableLayoutPanelControlsVisible
                // resumes them after the whole page is built.
                if (result.ClassInfo.Name == "tablelayoutpanel")
                {
                    result.Control.SuspendLayout();
                }

                FinishControlInit(element, result, groupBox, ref dragDropEnabled, createCheck);
                // creates child controls of the dyn controls
                
                if (result.Control is DynIndexTabControl)
                {
                    // Index tab controls sit directly on the tab page at the top left, and the
                    // main panel's left padding grows by their width so the columns start to their
                    // right; a 150 wide control moves a zero left padding to 150.
                    result.Control.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                    result.Control.Location = new Point(0, m_mainPanel.Padding.Top);
                    m_mainPanel.Padding = new Padding(m_mainPanel.Padding.Left + result.Control.Width, m_mainPanel.Padding.Top, m_mainPanel.Padding.Right, m_mainPanel.Padding.Bottom);
                    m_formsControl.Controls.Add(result.Control);
                    result.Control.BringToFront();
                }

                bool addControl = true;
                
                IDynControlFactory isFactory = result as IDynControlFactory;
                // Children are created here only for groups that are not dialogs, have child nodes
                // and have no dynamic content; a group that ends up with no children is removed
                // from its parent and not added.
                if (createChildControls && (result is IDynControlGroup) && !(result is DynDialog) && element != null && element.ConfigXmlChildNodes.Count() > 0)
                {
                    if(isFactory == null || !isFactory.HasDynamicContent())
                    {
                        foreach (ConfigXmlNode childElement in element.ConfigXmlChildNodes)
                        {
                            CreateControl(childElement, result as IDynControlGroup, ref dragDropEnabled, createChildControls);
                        }

                        if (ChildCount(result) == 0)
                            addControl = false;

                        if(!addControl)
                            groupBox.RemoveControl(result);
                    }
                }

                if (result.Control != null && addControl)
                {
                    // A control bound to a different TableLayoutPanel than this group is removed
                    // from the group, not added.
                    if (result.Info.TableLayoutPanel != null &&
                        result.Info.TableLayoutPanel != groupBox)
                    {
                        groupBox.RemoveControl(result);
                    }
                    else
                    {
                        groupBox.AddControl(result);
                    }
                }


                if (isFactory != null)
                {
                    isFactory.Factory();
                }

                string width;
                string height;

                // Both "width" and "height" must be exactly "page" for the control to fill the
                // whole tab page, replacing everything else on it, including the main panel.
                if (element.Attributes.TryGetValue("width", out width) && width == "page" &&
                    element.Attributes.TryGetValue("height", out height) && height == "page")
                {
                    // Special case - flat view
                    m_formsControl.Controls.Clear();
                    result.Control.Dock = DockStyle.Fill;
                    m_formsControl.Controls.Add(result.Control);
                }

                return result;
            }
        }

        /// <summary>
        /// Drag and drop stays enabled unless "dragdropenabled" is exactly "false"; the flag is
        /// passed by reference, so child creation can change it for the siblings that follow. The
        /// group's header is hidden when no child has a control other than index tabs.
        /// </summary>
        protected override void CreateControls(IDynControlGroup idcGroupBox, ConfigXmlNode group)
        {
            bool dragDropEnabled = true;
            string enable = null;
            if (group.Attributes.TryGetValue("dragdropenabled", out enable))
            {
                if (enable == "false")
                {
                    dragDropEnabled = false;
                }
            }

            FormsDynGroupBox grpBox = idcGroupBox as FormsDynGroupBox;
            if (grpBox != null)
            {
                grpBox.DControl.SuspendLayout();
            }

            foreach (ConfigXmlNode element in group.ConfigXmlChildNodes)
            {
                this.CreateControl(element, idcGroupBox, ref dragDropEnabled, true);
            }

            if (grpBox != null)
            {
                grpBox.DControl.ResumeLayout();

                if (grpBox.ChildControls
                    .All(dc => (dc.Control == null || dc is DynIndexTab)))
                {
                    grpBox.DControl.ShowHeader = false;
                }

            }
        }

        /// <summary>
        /// Returns false for every page of this type.
        /// </summary>
        protected override bool SingleIndexControlTask
        {
            get { return false; }
        }
        #endregion

        /// <summary>
        /// Marshalled to the synchronizing thread; highlighting is applied again, and the tab
        /// tooltip shows the IO errors one per line or is cleared when there are none.
        /// </summary>
        protected override void OnPageLoaded(bool success)
        {
            if (Sync.InvokeRequired)
            {
                Sync.BeginInvoke(new Action<bool>(OnPageLoaded), new object[] { success });
                return;
            }


            Highlight();

            if (IoErrors != null && IoErrors.Count > 0)
            {
                m_formsControl.ToolTipText = string.Join("\n", IoErrors);
            }
            else
            {
                m_formsControl.ToolTipText = null;
            }
        }

        /// <summary>
        /// Runs each second on the UI thread. It saves only when autosave is on, a change has been
        /// recorded, and the save delay has passed since it. For example, a change at tick 10000
        /// with a delay of 3000 waits until tick 13000.
        /// </summary>
        private void OnAutosaveTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (!Settings.Settings.AutoSave)
                return;


            if (m_lastValueChangedTicks < 0 || m_lastValueChangedSaveDelay < 0) return;
            if (Environment.TickCount - m_lastValueChangedTicks < m_lastValueChangedSaveDelay) return;

            // The timer is stopped during a save and restarted from the save callback, or at once
            // when nothing valid is pending. The tick stamp is set to 0, not to a negative value,
            // so later ticks still run CheckChangedValues.
            m_autosaveTimer.Stop();
            m_lastValueChangedTicks = 0;
            
            if (CheckChangedValues(false) && ValuesValid(out string errorText))
            {
                SaveValues(p =>
                {
                    m_autosaveTimer.Start();
                });
            }
            else
            {
                m_autosaveTimer.Start();
            }
        }
    }
}
