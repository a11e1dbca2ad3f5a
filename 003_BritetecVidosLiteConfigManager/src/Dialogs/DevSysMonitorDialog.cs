/*
 * Shows a window of monitoring tiles, one per device taken from the main view's current selection,
 * and lets the user page through them, sort them and act on selected ones. CreateControls builds
 * the full tile list m_devSysMonitorControl, AddControlsToPanel copies one page of it into the
 * flow panel after the menu and tool strips, and Start and Stop run or halt every tile in that
 * list. A single instance is kept in m_instance: ShowDevSysMonitorDialog creates, fills, shows and
 * starts it, and CloseDevSysMonitorDialog, called when the form closes, saves settings, tears it
 * down and resets the field. Tile clicks maintain a selection set with Ctrl toggling and Shift
 * ranges, and a right-button release opens a context menu whose items depend on how many tiles are
 * selected. Sorting, paging and reselection stop the tiles, rebuild the page and restart them, and
 * a two-second timer after scrolling or resizing marks which tiles on the page are visible.
 */
#region ** Imports **
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Utility.Comparer;

#endregion

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Summary description for DevSysMonitorDialog
    /// </summary>
    public class DevSysMonitorDialog : Form
    {
        #region ** Constant **
        /// <summary>
        /// Milliseconds the scroll timer waits before recomputing which tiles are visible; the
        /// scroll and resize handlers also compare the timer's Interval with this value before
        /// starting it.
        /// </summary>
        private const Int32 ScrollTimerInterval = 2000;
        #endregion

        #region ** Declarations **

        /// <summary>
        /// The one open dialog, or null when none is open. The constructor assigns it and
        /// CloseDevSysMonitorDialog resets it, so ShowDevSysMonitorDialog can tell whether to build
        /// a new window or focus the existing one.
        /// </summary>
        private static DevSysMonitorDialog m_instance;
        /// <summary>
        /// Every tile built for the current device selection, in display order; sorting rewrites
        /// this order, and the panel only ever holds one page of it.
        /// </summary>
        private List<DevSysMonitorControl> m_devSysMonitorControl = new List<DevSysMonitorControl>();
        /// <summary>
        /// Selected tiles, used as a set: each entry's key and value are the same tile. ContainsKey
        /// answers whether a tile is selected, and the selection code keeps each tile's BackColor
        /// in step with its membership.
        /// </summary>
        private Dictionary<DevSysMonitorControl, DevSysMonitorControl> m_selectedControls = new Dictionary<DevSysMonitorControl, DevSysMonitorControl>();
        /// <summary>
        /// Anchor of a Shift+click range: set by every plain click, and filled from
        /// m_lastSelectedControl on a Shift+click when it is still null.
        /// </summary>
        private DevSysMonitorControl m_firstSelectedControl;
        /// <summary>
        /// Tile of the latest click; the context menu's single-device actions read their device
        /// from it through GetSelectedDevice.
        /// </summary>
        private DevSysMonitorControl m_lastSelectedControl;
        // Control selection
        private Color m_defaultControlColor = Color.LightGray;
        /// <summary>
        /// Selection is shown only through tile BackColor: this color for selected tiles,
        /// m_defaultControlColor for all others.
        /// </summary>
        private Color m_selectedControlColor = SystemColors.Highlight;
        /// <summary>
        /// Modifier state tracked from the form's key events (KeyPreview is on), used to choose
        /// between plain, Ctrl and Shift click selection.
        /// </summary>
        private bool m_controlKeyDown;
        private bool m_shiftKeyDown;
        // Sort Type
        private SortOrder m_sortOrder = SortOrder.Descending;
        /// <summary>
        /// Sort last applied; None until a sort runs and again after Clear. SortPriv compares a new
        /// request against it to decide whether to flip the order.
        /// </summary>
        private SortTypeEn m_sortType;
        // Layouting
        private FormWindowState m_lastFormWindowState;
        // Scroll Timer
        private Timer m_scrollTimer = new Timer();
        // Range Stepping
        private Int32 m_defaultStepRange = 100;
        public enum StepDirEn { Next, Previous };
        /// <summary>
        /// Set by the paging and reset paths before AddControlsToPanel runs; only Previous changes
        /// how that method computes the page start.
        /// </summary>
        private StepDirEn m_stepDirection;
        /// <summary>
        /// Index into m_devSysMonitorControl. Once AddControlsToPanel has filled a page it points
        /// one past the last tile shown, so Next simply continues from it.
        /// </summary>
        private Int32 m_deviceListStartIndex;
        #endregion

        #region ** Constructor and Destructor **
        /// <summary>
        /// Win32 LockWindowUpdate from user32, reached through the instance wrappers below, which
        /// skip it when running on Mono.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("user32", EntryPoint = "LockWindowUpdate")]
        public static extern bool LockWindowUpdate(System.IntPtr hwnd);

        /// <summary>
        /// Instance
        /// </summary>
        public static DevSysMonitorDialog Instance
        {
            // Null while no dialog is open, so a caller has to check before using it.
            get { return m_instance; }
        }

        /// <summary>
        /// DevSysMonitorDialog
        /// </summary>
        public DevSysMonitorDialog()
        {
            // The timer is set up before InitializeComponent, which wires the panel's Scroll and
            // Resize handlers that start it and check its Interval.
            m_scrollTimer.Interval = ScrollTimerInterval;
            m_scrollTimer.Tick += new EventHandler(ScrollTimerEventProcessor);

            InitializeComponent();

            // Set background color
            BackColor = ColorScheme.DialogBackgroundColor;

            // Assigned here so ShowDevSysMonitorDialog can reach the new window through m_instance
            // right after calling new.
            m_instance = this;

            // Texts set here go through tr and replace the texts assigned in InitializeComponent.
            Text = tr("Device Health Monitor");
            m_toolStripMenuItemSelection.Text = tr("Selection");
            m_toolStripMenuItemSort.Text = tr("Sort");
            m_toolStripMenuItemSortIpAddress.Text = tr("IP Address");
            m_toolStripMenuItemSortCpuLoad.Text = tr("CPU Load");
            m_toolStripMenuItemSortNetworkBandwidth.Text = tr("Network Bandwidth");
            m_toolStripMenuItemSortRecordings.Text = tr("Recordings");
            m_tolStripMenuItemSortRecordingsRecordingCount.Text = tr("Recording Count");
            m_toolStripMenuItemSortRecordingsErrorCount.Text = tr("Error Count");
            m_toolStripMenuItemView.Text = tr("View");
            m_toolStripMenuItemViewShowIconBar.Text = tr("Show Icon Bar");
            m_toolStripButtonGetDevices.Text = tr("Selection");
            m_toolStripButtonSortIpAddress.Text = tr("Sort by IP address");
            m_toolStripButtonCpuLoad.Text = tr("Sort by CPU load");
            m_toolStripButtonNetworkBandwidth.Text = tr("Sort by network bandwidth");
            m_toolStripSplitButtonRecordings.Text = tr("Sort by recordings");
            m_toolStripMenuItemRecordingsRecordingCount.Text = tr("Recording Count");
            m_toolStripMenuItemRecordingsErrorCount.Text = tr("Error Count");

            // Glyph images come from an icon font and the others from named icon resources, both
            // through IconManager.
            m_toolStripButtonGetDevices.Image = IconManager.GetImageFromIxdalinFont("\uE2C0");
            m_toolStripButtonSortIpAddress.Image = IconManager.GetImage("Sort_Ip_address_16x16");
            m_toolStripButtonCpuLoad.Image = IconManager.GetImage("Sort_CPU_16x16");
            m_toolStripButtonNetworkBandwidth.Image = IconManager.GetImage("Sort_Network_Bandwidth_16x16");
            m_toolStripSplitButtonRecordings.Image = IconManager.GetImage("Sort_Recordings_16x16");
            m_toolStripButtonPrevious.Image = IconManager.GetImageFromIxdalinFont("\uE0A0");
            m_toolStripButtonNext.Image = IconManager.GetImageFromIxdalinFont("\uE181");

            Icon = IconManager.GetIcon("performance");

            // Set background color
            BackColor = ColorScheme.DialogBackgroundColor;

            // Create context menu
            m_contextMenuStrip = new ContextMenuStrip();
            // Show Settings
            m_contextMenuShowSettings = new ToolStripMenuItem();
            // The Name values ShowSettings and ShowLiveVideo are what DevSysMonitorControl_MouseUp
            // matches when enabling items; the other items get no Name here and fall to its
            // general branches.
            m_contextMenuShowSettings.Name = "ShowSettings";
            m_contextMenuShowSettings.Text = tr("Show Settings");
            m_contextMenuShowSettings.Click += new EventHandler(m_contextMenuShowSettings_Click);
            m_contextMenuStrip.Items.Add(m_contextMenuShowSettings);
            // Show Live Video
            m_contextMenuShowLiveVideoDialog = new ToolStripMenuItem();
            m_contextMenuShowLiveVideoDialog.Name = "ShowLiveVideo";
            m_contextMenuShowLiveVideoDialog.Text = tr("Show Live Video...");
            m_contextMenuShowLiveVideoDialog.Image = IconManager.GetImageFromIxdalinFont("\uE2A8");
            m_contextMenuShowLiveVideoDialog.Click += new EventHandler(m_contextMenuShowLiveVideoDialog_Click);
            m_contextMenuStrip.Items.Add(m_contextMenuShowLiveVideoDialog);
            // Show In Web Browser
            m_contextMenuShowInWebBrowser = new ToolStripMenuItem();
            m_contextMenuShowInWebBrowser.Text = tr("Show in Web Browser...");
            m_contextMenuShowInWebBrowser.Image = IconManager.GetImageFromIxdalinFont("\uE2BC");
            m_contextMenuShowInWebBrowser.Click += new EventHandler(m_contextMenuShowInWebBrowser_Click);
            m_contextMenuStrip.Items.Add(m_contextMenuShowInWebBrowser);
            // Show Settings In Web Browser
            m_contextMenuShowSettingsInWebBrowser = new ToolStripMenuItem();
            m_contextMenuShowSettingsInWebBrowser.Text = tr("Show Settings in Web Browser...");
            m_contextMenuShowSettingsInWebBrowser.Image = IconManager.GetImageFromIxdalinFont("\uE2BC");
            m_contextMenuShowSettingsInWebBrowser.Click += new EventHandler(m_contextMenuShowSettingsInWebBrowser_Click);
            m_contextMenuStrip.Items.Add(m_contextMenuShowSettingsInWebBrowser);
            // Separator
            ToolStripSeparator separator1 = new ToolStripSeparator();
            separator1.Text = "m_menuSeparator1";
            m_contextMenuStrip.Items.Add(separator1);
            // Device Info
            m_contextMenuDeviceInfo = new ToolStripMenuItem();
            m_contextMenuDeviceInfo.Text = tr("Device Info...");
            m_contextMenuDeviceInfo.Image = IconManager.GetImageFromIxdalinFont("\uE8AB");
            m_contextMenuDeviceInfo.Click += new EventHandler(m_contextMenuDeviceInfo_Click);
            m_contextMenuStrip.Items.Add(m_contextMenuDeviceInfo);

            // Initialize RangeComboBox
            m_toolStripComboBoxRange.Items.Add(new ComboBoxItem(tr("100"), 100));
            m_toolStripComboBoxRange.Items.Add(new ComboBoxItem(tr("150"), 150));
            m_toolStripComboBoxRange.Items.Add(new ComboBoxItem(tr("300"), 300));
            m_toolStripComboBoxRange.Items.Add(new ComboBoxItem(tr("350"), 350));
            m_toolStripComboBoxRange.Items.Add(new ComboBoxItem(tr("400"), 400));
            m_toolStripComboBoxRange.Items.Add(new ComboBoxItem(tr("450"), 450));
            m_toolStripComboBoxRange.Items.Add(new ComboBoxItem(tr("500"), 500));
            // Starts with the first choice, so a page holds 100 tiles until the user picks another
            // size.
            m_toolStripComboBoxRange.SelectedIndex = 0;
        }
        #endregion

        #region ** Implementation **

        /// <summary>
        /// ShowDialog
        /// </summary>
        public static void ShowDevSysMonitorDialog()
        {
            // Only the first call builds the window; later calls just bring the existing one to
            // the front.
            if (m_instance == null)
            {
                DevSysMonitorDialog dlg = new DevSysMonitorDialog();
                // CreateControls runs before Show so the first page of tiles is already in the
                // panel when the window appears; Start then runs every tile.
                m_instance.CreateControls();
                m_instance.Show();
                m_instance.Start();
            }
            m_instance.Focus();
        }

        /// <summary>
        /// CloseDialog
        /// </summary>
        public static void CloseDevSysMonitorDialog()
        {
            // Runs from the FormClosing handler. Settings are written while the window still has
            // its final size and position; Hide, Clear and Dispose follow, and nulling the field
            // lets the next ShowDevSysMonitorDialog build a fresh window.
            m_instance.WriteSettings();
            m_instance.Hide();
            m_instance.Clear();
            m_instance.Dispose();
            m_instance = null;
        }

        /// <summary>
        /// LockWindowUpdate
        /// </summary>
        public void LockWindowUpdate()
        {
            if (Type.GetType("Mono.Runtime") == null) // Mono has no user32 LockWindowUpdate
                DevSysMonitorDialog.LockWindowUpdate(this.Handle);
        }

        /// <summary>
        /// UnLockWindowUpdate
        /// </summary>
        public void UnLockWindowUpdate()
        {
            // Passing IntPtr.Zero releases the lock taken by the earlier call with this window's
            // handle.
            if (Type.GetType("Mono.Runtime") == null) // Mono has no user32 LockWindowUpdate
                LockWindowUpdate(IntPtr.Zero);
        }

        /// <summary>
        /// WriteSettings
        /// </summary>
        public void WriteSettings()
        {
            // Write toolbar visibility
            Config.SetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/DevSysMonitorDialog/ToolStripVisible", m_toolStrip.Visible);
            // Write last dimension, position
            Config.SetDialogRect("/config/ConfigManager/DevSysMonitorDialog", this);
        }

        /// <summary>
        /// Builds one tile per eligible device in the main view's current selection, then shows the
        /// first page. Sort controls end up enabled only if at least one tile was made.
        /// </summary>
        private void CreateControls()
        {
            ArrayList devices = GlobalState.Instance.MainViewResource.GetSelectedDevices(GlobalState.Instance.MainViewResource.GetSelectedResource());
            // With no selection the method leaves before taking the window lock, so there is
            // nothing to release.
            if (devices == null || devices.Count == 0)
            {
                EnableSortButtons(false);
                return;
            }

            // Held until UnLockWindowUpdate at the end, so adding the tiles and laying out the
            // page are drawn once.
            LockWindowUpdate();

            foreach (IDevice device in devices)
            {
                // The version test applies only to these three kinds; any other device passes this
                // check whatever its SWVersionInt.
                if ((device.TypeInfo.IsFirmware ||
                    (device.TypeInfo.Platform == DTPlatform.VRM) || (device.TypeInfo.Platform == DTPlatform.DEC)) &&
                    (device.SWVersionInt < 592))
                {
                    // No support for old firmware, VRM and DEC.
                    continue;
                }
                
                // A device without an RcppDeviceClass gets no tile.
                if (device.RcppDeviceClass == null)
                {
                    continue;
                }

                // A device whose IP address equals the literal in this comparison gets no tile.
                if (device.URL.IpAddress == "192.168.0.1")
                {
                    continue;
                }

                // Each tile starts in the default color and is hooked to this dialog's click and
                // mouse-up handlers, which drive selection and the context menu.
                DevSysMonitorControl control = new DevSysMonitorControl(
                                                    CustomBorder.BorderStyleEn.Line, 
                                                    false,
                                                    false,
                                                    false
                                                );
                // Every tile has a fixed 59 by 39 size and a tooltip delay of 1000; SetDevice
                // binds the device before the tile is added to the list.
                control.Width = 59;
                control.Height = 39;
                control.BackColor = m_defaultControlColor;
                control.ToolTipDelay = 1000;
                control.SetDevice(device);
                control.Parent = this;
                control.controlMouseClick += new DevSysMonitorControl.ControlMouseEventHandler(DevSysMonitorControl_MouseClick);
                control.controlMouseUp += new DevSysMonitorControl.ControlMouseEventHandler(DevSysMonitorControl_MouseUp);
                m_devSysMonitorControl.Add(control);
            }

            // Add controls to panel
            AddControlsToPanel();

            // Enable-/Disable sort buttons
            if (m_devSysMonitorControl.Count == 0)
            {
                EnableSortButtons(false);
            }
            else
            {
                EnableSortButtons(true);
            }

            UnLockWindowUpdate();
        }

        /// <summary>
        /// Widens both strips to the larger of the panel's width and its horizontal scroll range,
        /// so in the wrapping flow layout each strip takes a full row and the tiles start on the
        /// row below.
        /// </summary>
        private void UpdateMenuSize()
        {
            int maxWidth = Math.Max(m_flowLayoutPanel.HorizontalScroll.Maximum, m_flowLayoutPanel.Width);

            // MinimumSize is set together with Size so layout does not shrink the strips below
            // this width.
            m_menuStrip.MinimumSize = m_menuStrip.Size = new Size(maxWidth, m_menuStrip.Height);
            m_toolStrip.MinimumSize = m_toolStrip.Size = new Size(maxWidth, m_toolStrip.Height);
        }

        /// <summary>
        /// Fills the flow panel with the menu strip, the tool strip and one page of up to
        /// GetStepRange tiles starting at m_deviceListStartIndex, then updates the range label. The
        /// panel's first two children are always the strips, so the number of tiles on a page is
        /// Controls.Count - 2.
        /// </summary>
        private void AddControlsToPanel()
        {
            // Get step range size
            int stepRange = GetStepRange();
            // Next or previous step?
            if (m_stepDirection == StepDirEn.Previous)
            {
                // Show previous list
                m_deviceListStartIndex -= m_flowLayoutPanel.Controls.Count - 2;
                // After a page is filled, m_deviceListStartIndex points one past the last tile
                // shown. Subtracting the panel's control count minus the menu strip and tool strip
                // added below goes back to the start of the current page, and subtracting
                // stepRange goes back one more page.
                m_deviceListStartIndex -= stepRange;
            }
            // Validate limits
            if (m_deviceListStartIndex >= m_devSysMonitorControl.Count)
            {
                // Clamped to the last tile; with an empty list this gives -1, which the next check
                // lifts to 0.
                m_deviceListStartIndex = m_devSysMonitorControl.Count - 1;
            }
            if (m_deviceListStartIndex < 0)
            {
                m_deviceListStartIndex = 0;
            }

            m_flowLayoutPanel.SuspendLayout();
            m_flowLayoutPanel.Controls.Clear();
            m_flowLayoutPanel.Controls.Add(m_menuStrip);
            m_flowLayoutPanel.Controls.Add(m_toolStrip);
            UpdateMenuSize();
            // Example with 250 tiles and a range of 100: the first page adds indices 0 to 99 and
            // leaves the index at 100, and the label computes (100 - 100) + 1 = 1, reading 1-100 /
            // 250. Next shows 101-200. The following Next adds 200 to 249, stops at the count and
            // reads (250 - 50) + 1 = 201, giving 201-250 / 250.
            for (int i = 0; i < stepRange; i++)
            {
                if (m_deviceListStartIndex >= m_devSysMonitorControl.Count)
                {
                    break;
                }

                DevSysMonitorControl ctrl = m_devSysMonitorControl[m_deviceListStartIndex];
                m_flowLayoutPanel.Controls.Add(ctrl);
                m_deviceListStartIndex++;
            }
            // Update range label
            m_toolStripLabelRange.Text =
                    ((m_deviceListStartIndex - (m_flowLayoutPanel.Controls.Count - 2)) + 1).ToString() + "-" +
                    m_deviceListStartIndex.ToString() + " / " +
                    m_devSysMonitorControl.Count.ToString();
            m_flowLayoutPanel.ResumeLayout();
        }

        /// <summary>
        /// Start
        /// </summary>
        public void Start()
        {
            // Starts every tile in the list, including those not on the current page.
            foreach (DevSysMonitorControl control in m_devSysMonitorControl)
            {
                control.Start();
            }
        }

        /// <summary>
        /// Stop
        /// </summary>
        public void Stop()
        {
            // Stops every tile in the list, whether or not it is on the current page.
            foreach (DevSysMonitorControl control in m_devSysMonitorControl)
            {
                control.Stop();
            }
        }

        /// <summary>
        /// Stops all tiles, releases their devices and removes them from the panel, then empties
        /// the list and resets sorting to None, descending, with every sort check cleared. The
        /// strips stay in the panel.
        /// </summary>
        private void Clear()
        {
            Stop();

            LockWindowUpdate();
            m_flowLayoutPanel.SuspendLayout();
            foreach (DevSysMonitorControl ctrl in m_devSysMonitorControl)
            {
                ctrl.ReleaseDevice();
                m_flowLayoutPanel.Controls.Remove(ctrl);
            }
            m_flowLayoutPanel.ResumeLayout(true);
            UnLockWindowUpdate();
            // The list is emptied only after the loop above has walked it to remove the tiles.
            m_devSysMonitorControl.Clear();
            // With the type back at None, the next sort of any type starts descending.
            m_sortType = SortTypeEn.None;
            m_sortOrder = SortOrder.Descending;
            SetCheckedSortButtons(0x00);
        }

        /// <summary>
        /// Restores the default color on every selected tile except curControl, then empties the
        /// set. curControl keeps its current color but is no longer in the set, so a following
        /// SetCurrentDevSysMonitorControl adds it again.
        /// </summary>
        private void ClearSelectedControlsList(DevSysMonitorControl curControl)
        {
            foreach (KeyValuePair<DevSysMonitorControl, DevSysMonitorControl> item in m_selectedControls)
            {
                if (item.Key != curControl)
                {
                    item.Key.BackColor = m_defaultControlColor;
                }
            }
            m_selectedControls.Clear();
        }

        /// <summary>
        /// Uses the most recently clicked tile, which every tile click sets whether that click
        /// selected or deselected it; null before any click and after a plain click on the form.
        /// </summary>
        private IDevice GetSelectedDevice()
        {
            // Sanity check
            if (m_lastSelectedControl == null)
            {
                return null;
            }

            return m_lastSelectedControl.Device;
        }

        /// <summary>
        /// Collects the devices of all selected tiles, leaving out tiles whose Device is null; used
        /// by Show Settings, the one context action enabled for several tiles.
        /// </summary>
        private List<IDevice> GetSelectedDevices()
        {
            List<IDevice> devList = new List<IDevice>();
            foreach (KeyValuePair<DevSysMonitorControl, DevSysMonitorControl> item in m_selectedControls)
            {
                if (item.Value.Device != null)
                {
                    devList.Add(item.Value.Device);
                }
            }
            return devList;
        }

        /// <summary>
        /// Rebuilds the tiles from the main view's current selection with network scanning
        /// suspended and a wait cursor; the finally block resumes scanning and restores the cursor
        /// whatever GetDevicesPriv does.
        /// </summary>
        private void GetDevices()
        {
            try
            {
                // Set mouse cursor state
                Cursor = Cursors.WaitCursor;
                // Suspend scanning
                NetworkScanRcpPlusDevices.Suspend();
                GetDevicesPriv();
            }
            catch
            {
            }
            finally
            {
                // Resume scanning
				NetworkScanRcpPlusDevices.Resume();
                // Reset mouse cursor state
                Cursor = Cursors.Default;
            }
        }

        private void GetDevicesPriv()
        {
            // The old tiles are marked inactive and paging returns to the first page before Clear
            // drops them and CreateControls builds the new set.
            SetIsActiveControl(false);
            m_stepDirection = StepDirEn.Next;
            m_deviceListStartIndex = 0;
            Clear();
            CreateControls();
            Start();
        }

        /// <summary>
        /// Returns the number held by the range combo's selected item, or 100 from
        /// m_defaultStepRange when nothing is selected or the cast fails.
        /// </summary>
        private Int32 GetStepRange()
        {
            Int32 stepRange = m_defaultStepRange;
            try
            {
                ComboBoxItem comboBoxItem = (ComboBoxItem)m_toolStripComboBoxRange.SelectedItem;
                if (comboBoxItem != null)
                {
                    stepRange = comboBoxItem.ID;
                }
            }
            catch { return stepRange; }
            return stepRange;
        }

        /// <summary>
        /// Plain click: every other selected tile is cleared first, so only this tile ends up
        /// selected. With Ctrl held, the tile's membership is toggled. Example: with A and B
        /// selected, Ctrl+click on B leaves only A; a plain click on B instead leaves only B, still
        /// highlighted.
        /// </summary>
        private void SetCurrentDevSysMonitorControl(DevSysMonitorControl ctrl)
        {
            // Reset list of selected objects
            if (!m_controlKeyDown)
            {
                ClearSelectedControlsList(ctrl);
            }

            if (m_selectedControls.ContainsKey(ctrl) == false)
            {
                m_selectedControls.Add(ctrl, ctrl);
                ctrl.BackColor = m_selectedControlColor;
            }
            else
            {
                ctrl.BackColor = m_defaultControlColor;
                m_selectedControls.Remove(ctrl);
            }
        }

        /// <summary>
        /// Sets IsActiveControl on every tile in the list, whether or not it is on the panel.
        /// </summary>
        private void SetIsActiveControl(Boolean on)
        {
            foreach (DevSysMonitorControl ctrl in m_devSysMonitorControl)
            {
                ctrl.IsActiveControl = on;
            }
        }

        /// <summary>
        /// A tile counts as active when its top or bottom edge lies within 0 to the panel height
        /// and its left or right edge within 0 to the panel width, so tiles partly scrolled into
        /// view count too. Example with a 400 pixel high panel: a tile at Top -20, Bottom 19 is
        /// active; one at Top 410 is not. Only tiles now in the panel are visited; tiles of other
        /// pages keep their earlier value.
        /// </summary>
        private void UpdateIsActiveControl()
        {
            // Sanity check
            if (m_flowLayoutPanel.Controls == null)
            {
                return;
            }

            int panelWidth = m_flowLayoutPanel.ClientSize.Width;
            int panelHeight = m_flowLayoutPanel.ClientSize.Height;
            foreach (Control ctrl in m_flowLayoutPanel.Controls)
            {
                DevSysMonitorControl c = ctrl as DevSysMonitorControl;
                if (c != null)
                {
                    Boolean fullyTopVisible = ((c.Top >= 0) && (c.Top <= panelHeight));
                    Boolean fullyBottomVisible = ((c.Bottom >= 0) && (c.Bottom <= panelHeight));
                    Boolean fullyLeftVisible = ((c.Left >= 0) && (c.Left <= panelWidth));
                    Boolean fullyRightVisible = ((c.Right >= 0) && (c.Right <= panelWidth));
                    if ((fullyTopVisible || fullyBottomVisible) && (fullyLeftVisible || fullyRightVisible))
                    {
                        c.IsActiveControl = true;
                    }
                    else
                    {
                        c.IsActiveControl = false;
                    }
                }
            }
        }

        /// <summary>
        /// All texts of this dialog are translated under the context DevSysMonitorDialog.
        /// </summary>
        private string tr(string text)
        {
            return Britetec.Translator.Translate("DevSysMonitorDialog", text);
        }
        /// <summary>
        /// Only the sort menu and sort buttons are switched; paging buttons and the range combo
        /// stay as they are.
        /// </summary>
        private void EnableSortButtons(Boolean enabled)
        {
            m_toolStripMenuItemSort.Enabled = enabled;
            m_toolStripButtonSortIpAddress.Enabled = enabled;
            m_toolStripButtonCpuLoad.Enabled = enabled;
            m_toolStripButtonNetworkBandwidth.Enabled = enabled;
            m_toolStripSplitButtonRecordings.Enabled = enabled;
        }

        /// <summary>
        /// Each mask bit drives one toolbar control and its matching menu item: bit 0 IP address, 1
        /// CPU load, 2 network bandwidth, 3 recording count, 4 error count. SortPriv passes a
        /// single bit per sort type and Clear passes 0x00.
        /// </summary>
        private void SetCheckedSortButtons(Int32 mask)
        {
            m_toolStripButtonSortIpAddress.Checked = m_toolStripMenuItemSortIpAddress.Checked = ByteTools.BitSet(0, mask);
            m_toolStripButtonCpuLoad.Checked = m_toolStripMenuItemSortCpuLoad.Checked = ByteTools.BitSet(1, mask);
            m_toolStripButtonNetworkBandwidth.Checked = m_toolStripMenuItemSortNetworkBandwidth.Checked = ByteTools.BitSet(2, mask);
            m_toolStripMenuItemRecordingsRecordingCount.Checked = m_tolStripMenuItemSortRecordingsRecordingCount.Checked = ByteTools.BitSet(3, mask);
            m_toolStripMenuItemRecordingsErrorCount.Checked = m_toolStripMenuItemSortRecordingsErrorCount.Checked = ByteTools.BitSet(4, mask);
        }

        /// <summary>
        /// Re-pages the tiles: all are stopped and marked inactive, the page is rebuilt, all are
        /// restarted, and then only the visible ones on the page are marked active, all under one
        /// window lock.
        /// </summary>
        private void PrNextChanged()
        {
            LockWindowUpdate();
            SetIsActiveControl(false);
            Stop();
            AddControlsToPanel();
            Start();
            UpdateIsActiveControl();
            UnLockWindowUpdate();
        }
        #endregion


        #region ** Sorting **

        /// <summary>
        /// None is the state after Clear; SortPriv has no case for it.
        /// </summary>
        public enum SortTypeEn { None, IPAddress, CPULoad, NetworkBandwidth, RecordingCount, RecordingErrorCount }

        /// <summary>
        /// Runs SortPriv with network scanning suspended, drawing locked and all tiles stopped and
        /// inactive. The finally block resumes scanning, restores the cursor, restarts all tiles,
        /// marks the visible ones active and unlocks the window, whether or not the sort completed.
        /// </summary>
        private void Sort(SortTypeEn sortType)
        {
            try
            {
                // Set mouse cursor state
                Cursor = Cursors.WaitCursor;
                // Suspend scanning
                NetworkScanRcpPlusDevices.Suspend();
                LockWindowUpdate();
                SetIsActiveControl(false);
                Stop();
                SortPriv(sortType);
            }
            catch
            {
            }
            finally
            {
                // Resume scanning
                NetworkScanRcpPlusDevices.Resume();
                // Reset mouse cursor state
                Cursor = Cursors.Default;
                Start();
                UpdateIsActiveControl();
                UnLockWindowUpdate();
            }
        }

        /// <summary>
        /// Choosing the same type again flips the order; a new type starts descending. Example: CPU
        /// load gives descending, CPU load again gives ascending, then IP address gives descending.
        /// The list is then rebuilt from a CMSortedList keyed by the chosen value, and the first
        /// page is shown again.
        /// </summary>
        private void SortPriv(SortTypeEn sortType)
        {
            // Reset stepping range
            m_stepDirection = StepDirEn.Next;
            m_deviceListStartIndex = 0;

            // Set order
            if (m_sortType == sortType)
            {
                if (m_sortOrder == SortOrder.Ascending)
                {
                    m_sortOrder = SortOrder.Descending;
                }
                else
                {
                    m_sortOrder = SortOrder.Ascending;
                }
            }
            else
            {
                m_sortOrder = SortOrder.Descending;
            }

            // Set type
            m_sortType = sortType;

            CMSortedList sortedList = null;
            switch (m_sortType)
            {
                // Sort by IP Address
                case SortTypeEn.IPAddress:
                    SetCheckedSortButtons(0x01);
                    sortedList = new CMSortedList(new IpAddressStringComparer(m_sortOrder));
                    // Only tiles with a Device are keyed here, and the list is rebuilt from the
                    // sorted list alone, so a tile without a Device is no longer in
                    // m_devSysMonitorControl after this sort.
                    foreach (DevSysMonitorControl ctrl in m_devSysMonitorControl)
                    {
                        if (ctrl.Device != null)
                        {
                            sortedList.Add(ctrl.Device.URL.IpAddress, ctrl);
                        }
                    }
                    break;
                // Sort by CPU Load
                case SortTypeEn.CPULoad:
                    SetCheckedSortButtons(0x02);
                    sortedList = new CMSortedList(new IntComparer(m_sortOrder));
                    foreach (DevSysMonitorControl ctrl in m_devSysMonitorControl)
                    {
                        // CPU load is keyed by each tile's MaxCpuLoad, bandwidth by
                        // TotalEthLinkTroughput, and the two recording cases by the count of
                        // recording or error LEDs in the tile's recording status.
                        sortedList.Add(ctrl.MaxCpuLoad, ctrl);
                    }
                    break;
                // Sort by Network Bandwidth
                case SortTypeEn.NetworkBandwidth:
                    SetCheckedSortButtons(0x04);
                    sortedList = new CMSortedList(new IntComparer(m_sortOrder));
                    foreach (DevSysMonitorControl ctrl in m_devSysMonitorControl)
                    {
                        sortedList.Add(ctrl.TotalEthLinkTroughput, ctrl);
                    }
                    break;
                // Sort by Recording Count
                case SortTypeEn.RecordingCount:
                    SetCheckedSortButtons(0x08);
                    sortedList = new CMSortedList(new IntComparer(m_sortOrder));
                    foreach (DevSysMonitorControl ctrl in m_devSysMonitorControl)
                    {
                        sortedList.Add(ctrl.RecStatusControl.Logic.GetLedStatusCount(LedStatusEn.Recording), ctrl);
                    }
                    break;
                // Sort by Recording Error Count
                case SortTypeEn.RecordingErrorCount:
                    SetCheckedSortButtons(0x10);
                    sortedList = new CMSortedList(new IntComparer(m_sortOrder));
                    foreach (DevSysMonitorControl ctrl in m_devSysMonitorControl)
                    {
                        sortedList.Add(ctrl.RecStatusControl.Logic.GetLedStatusCount(LedStatusEn.Error), ctrl);
                    }
                    break;
            }
            // With no matching case or an empty result, the tile order and the panel are left
            // alone, though order, type and page index were already updated above.
            if (sortedList != null && sortedList.Items.Count > 0)
            {
                m_devSysMonitorControl.Clear();
                foreach (CMSortedListItem item in sortedList.Items)
                {
                    m_devSysMonitorControl.Add((DevSysMonitorControl)item.Value);
                }
                // Add sorted controls to panel
                AddControlsToPanel();
            }
        }

        /// <summary>
        /// The timer fires once per start: the handler stops it and recomputes which tiles are
        /// visible.
        /// </summary>
        private void ScrollTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            if (m_scrollTimer != null)
            {
                m_scrollTimer.Stop();
            }
            UpdateIsActiveControl();
        }
        #endregion


        #region ** User Interface Events **

        private void DevSysMonitorDialog_Load(object sender, EventArgs e)
        {
            // Restores the saved size and position, handing the restore call a 603 by 542
            // rectangle at 200,200.
            Config.RestoreDialogRect("/config/ConfigManager/DevSysMonitorDialog", this, new Rect(200, 200, 603, 542));

            // Restore toolbar visibility
            m_toolStrip.Visible = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/DevSysMonitorDialog/ToolStripVisible", false);
            // The menu check mirrors the restored toolbar visibility, which defaults to hidden.
            m_toolStripMenuItemViewShowIconBar.Checked = m_toolStrip.Visible;
        }

        private void DevSysMonitorDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing always saves settings and disposes this window, so reopening builds a new
            // instance.
            CloseDevSysMonitorDialog();
        }

        private void DevSysMonitorDialog_KeyDown(object sender, KeyEventArgs e)
        {
            // Both flags are refreshed on every key event from the event's modifier state.
            m_controlKeyDown = e.Control;
            m_shiftKeyDown = e.Shift;
        }

        private void DevSysMonitorDialog_KeyUp(object sender, KeyEventArgs e)
        {
            m_controlKeyDown = e.Control;
            m_shiftKeyDown = e.Shift;
        }

        private void DevSysMonitorDialog_MouseClick(object sender, MouseEventArgs e)
        {
            // A plain click on the form itself drops the whole selection and both anchors.
            if (!m_controlKeyDown && !m_shiftKeyDown)
            {
                // Reset list of selected objects
                ClearSelectedControlsList(null);
                m_firstSelectedControl = null;
                m_lastSelectedControl = null;
            }
        }

        private void DevSysMonitorDialog_Resize(object sender, EventArgs e)
        {
            // While minimized, every tile is stopped and scrolling is off; on leaving the
            // minimized state for normal or maximized, they restart. m_lastFormWindowState holds
            // the previous state for that comparison.
            if (WindowState == FormWindowState.Minimized)
            {
                Stop();
                m_flowLayoutPanel.AutoScroll = false;
            }
            if (m_lastFormWindowState == FormWindowState.Minimized)
            {
                if (WindowState == FormWindowState.Normal || WindowState == FormWindowState.Maximized)
                {
                    Start();
                    m_flowLayoutPanel.AutoScroll = true;
                }
            }
            UpdateMenuSize();
            m_lastFormWindowState = WindowState;
        }

        private void DevSysMonitorControl_MouseClick(object sender, MouseEventArgs e)
        {
            // Sanity check
            if (sender == null)
            {
                return;
            }

            DevSysMonitorControl ctrl = (DevSysMonitorControl)sender;
            // Sanity check
            if (ctrl == null)
            {
                return;
            }
            // Shift+click selects the run of tiles between the anchor and the clicked tile, both
            // included, in m_devSysMonitorControl order, which can reach tiles on other pages, and
            // paints every other tile in the default color.
            if (m_shiftKeyDown)
            {
                // Without an anchor, the last clicked tile serves as one; with neither, this click
                // selects only the clicked tile and makes it the anchor.
                if (m_firstSelectedControl == null)
                {
                    m_firstSelectedControl = m_lastSelectedControl;
                }

                if (m_firstSelectedControl == null)
                {
                    // List of selected objects
                    ClearSelectedControlsList(ctrl);
                    ctrl.BackColor = m_selectedControlColor;
                    m_selectedControls.Add(ctrl, ctrl);
                    m_firstSelectedControl = ctrl;
                }
                else
                {
                    // List of selected objects
                    m_selectedControls.Clear();
                    // Walking the list, the first tile equal to either end sets start; the next
                    // tile equal to either end sets end after being selected. Example: list A B C
                    // D, anchor B, click on D selects B, C and D. If the clicked tile is the
                    // anchor, end is set at once and only that tile is selected.
                    bool start = false;
                    bool end = false;
                    bool setIt = false;
                    foreach (DevSysMonitorControl ctrlX in m_devSysMonitorControl)
                    {
                        setIt = false;
                        if (!end)
                        {
                            if (!start)
                            {
                                if (ctrlX == ctrl || ctrlX == m_firstSelectedControl)
                                {
                                    start = true;
                                    end = (ctrl == m_firstSelectedControl);
                                    setIt = true;
                                }
                            }
                            else
                            {
                                setIt = true;
                                if (ctrlX == ctrl || ctrlX == m_firstSelectedControl)
                                {
                                    end = true;
                                }
                            }
                        }
                        if (setIt)
                        {
                            m_selectedControls.Add(ctrlX, ctrlX);
                            ctrlX.BackColor = m_selectedControlColor;
                        }
                        else
                        {
                            ctrlX.BackColor = m_defaultControlColor;
                        }
                    }
                }
            }
            else
            {
                // Store first selected control
                m_firstSelectedControl = ctrl;
                // A left click goes through SetCurrentDevSysMonitorControl; buttons other than
                // left and right change no selection.
                if (e.Button == MouseButtons.Left)
                {
                    SetCurrentDevSysMonitorControl(ctrl);
                }
                else if (e.Button == MouseButtons.Right)
                {
                    // Is not already part of list
                    if (m_selectedControls.ContainsKey(ctrl) == false)
                    {
                        // A right click on a tile already in the selection keeps the selection, so
                        // the context menu acts on all selected tiles.
                        SetCurrentDevSysMonitorControl(ctrl);
                    }
                }
            }
            m_lastSelectedControl = ctrl;
        }

        /// <summary>
        /// On a right-button release, enables context items by selection size and shows the menu at
        /// the tile's Location, taken relative to this form.
        /// </summary>
        private void DevSysMonitorControl_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;

            // Reset key indicators - dirty fix for not receiving key up event if menu appears
            m_controlKeyDown = false;
            m_shiftKeyDown = false;
            if (sender == null)
                return;

            DevSysMonitorControl ctrl = (DevSysMonitorControl)sender;
            // Sanity check
            if (ctrl == null)
                return;

            // No selection disables every item. One selected tile enables all items, with live
            // video only for a device DeviceTools.IsSender accepts. Two or more leave only Show
            // Settings, which acts on the whole selection.
            switch (m_selectedControls.Count)
            {
                case 0:
                    // Disable all context menu items
                    foreach (ToolStripItem item in m_contextMenuStrip.Items)
                    {
                        item.Enabled = false;
                    }
                    break;

                case 1:
                    // Enable all context menu items
                    foreach (ToolStripItem item in m_contextMenuStrip.Items)
                    {
                        if (item.Name == "ShowLiveVideo")
                        {
                            item.Enabled = DeviceTools.IsSender(GetSelectedDevice());
                        }
                        else
                        {
                            item.Enabled = true;
                        }
                    }
                    break;

                default:
                    // Disable all context menu items, which are not mutli selection capable
                    foreach (ToolStripItem item in m_contextMenuStrip.Items)
                    {
                        if (item.Name == "ShowSettings")
                        {
                            item.Enabled = true;
                        }
                        else
                        {
                            item.Enabled = false;
                        }
                    }
                    break;
            }
            // Show context menu
            m_contextMenuStrip.Show(this, ctrl.Location);
        }

        /// <summary>
        /// Opens settings for every selected device, then activates the main window.
        /// </summary>
        private void m_contextMenuShowSettings_Click(object sender, EventArgs e)
        {
            DeviceTools.ShowSettings(GetSelectedDevices());
            GlobalState.Instance.MainWindow.Activate();
        }

        /// <summary>
        /// This action and the ones below use the last clicked tile's device through
        /// GetSelectedDevice.
        /// </summary>
        private void m_contextMenuShowLiveVideoDialog_Click(object sender, EventArgs e)
        {
            DeviceTools.ShowLiveVideoDialog(GetSelectedDevice(), 1, false);
        }

        private void m_contextMenuShowInWebBrowser_Click(object sender, EventArgs e)
        {
            DeviceTools.ShowInWebBrowser(GetSelectedDevice());
        }

        private void m_contextMenuShowSettingsInWebBrowser_Click(object sender, EventArgs e)
        {
            DeviceTools.ShowSettingsInWebBrowser(GetSelectedDevice());
        }

        private void m_contextMenuDeviceInfo_Click(object sender, EventArgs e)
        {
            DeviceTools.DeviceInfo(GetSelectedDevice());
        }

        /// <summary>
        /// The menu item and the toolbar button both rebuild the tiles from the main view's current
        /// selection.
        /// </summary>
        private void m_toolStripMenuItemSelection_Click(object sender, EventArgs e)
        {
            GetDevices();
        }

        /// <summary>
        /// Sort menu items and toolbar buttons call the same Sort, so clicking either one flips the
        /// order set by the other.
        /// </summary>
        private void m_toolStripMenuItemSortIpAddress_Click(object sender, EventArgs e)
        {
            Sort(SortTypeEn.IPAddress);
        }

        private void m_toolStripMenuItemSortCpuLoad_Click(object sender, EventArgs e)
        {
            Sort(SortTypeEn.CPULoad);
        }

        private void m_toolStripMenuItemSortNetworkBandwidth_Click(object sender, EventArgs e)
        {
            Sort(SortTypeEn.NetworkBandwidth);
        }

        private void m_tolStripMenuItemSortRecordingsRecordingCount_Click(object sender, EventArgs e)
        {
            Sort(SortTypeEn.RecordingCount);
        }

        private void m_toolStripMenuItemSortRecordingsErrorCount_Click(object sender, EventArgs e)
        {
            Sort(SortTypeEn.RecordingErrorCount);
        }

        /// <summary>
        /// Only the visible state changes here; WriteSettings saves it when the window closes.
        /// </summary>
        private void m_toolStripMenuItemViewShowIconBar_Click(object sender, EventArgs e)
        {
            m_toolStripMenuItemViewShowIconBar.Checked = !m_toolStripMenuItemViewShowIconBar.Checked;
            m_toolStrip.Visible = m_toolStripMenuItemViewShowIconBar.Checked;
        }

        private void m_toolStripButtonGetDevices_Click(object sender, EventArgs e)
        {
            GetDevices();
        }

        private void m_toolStripButtonSortIpAddress_Click(object sender, EventArgs e)
        {
            Sort(SortTypeEn.IPAddress);
        }

        private void m_toolStripButtonCpuLoad_Click(object sender, EventArgs e)
        {
            Sort(SortTypeEn.CPULoad);
        }

        private void m_toolStripButtonNetworkBandwidth_Click(object sender, EventArgs e)
        {
            Sort(SortTypeEn.NetworkBandwidth);
        }

        private void m_toolStripMenuItemRecordingsRecordingCount_Click(object sender, EventArgs e)
        {
            Sort(SortTypeEn.RecordingCount);
        }

        private void m_toolStripMenuItemRecordingsErrorCount_Click(object sender, EventArgs e)
        {
            Sort(SortTypeEn.RecordingErrorCount);
        }

        /// <summary>
        /// Changing the page size goes back to the first page.
        /// </summary>
        private void m_toolStripComboBoxRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_stepDirection = StepDirEn.Next;
            m_deviceListStartIndex = 0;
            PrNextChanged();
        }

        private void m_toolStripButtonPrevious_Click(object sender, EventArgs e)
        {
            // Paging back is refused while the index is at most one page size, so nothing happens
            // on the first page. Example with 250 tiles, range 100 and the last page 201-250
            // shown: the index is 250, AddControlsToPanel subtracts the 50 shown and another 100,
            // and tiles 101-200 appear.
            m_stepDirection = StepDirEn.Previous;
            if (m_deviceListStartIndex <= GetStepRange())
            {
                return;
            }
            PrNextChanged();
        }

        private void m_toolStripButtonNext_Click(object sender, EventArgs e)
        {
            // Next is refused once the index has reached the tile count, that is, when the last
            // page is already shown.
            m_stepDirection = StepDirEn.Next;

            if (m_deviceListStartIndex >= m_devSysMonitorControl.Count)
            {
                return;
            }

            PrNextChanged();
        }

        /// <summary>
        /// Scrolling starts the one-shot timer that recomputes visibility; Start on a Windows Forms
        /// timer that is already running leaves it running, so the tick comes about two seconds
        /// after the first event of a burst.
        /// </summary>
        private void m_flowLayoutPanel_Scroll(object sender, ScrollEventArgs e)
        {
            if (m_scrollTimer.Interval != DevSysMonitorDialog.ScrollTimerInterval)
                return;
            m_scrollTimer.Start();
        }

        /// <summary>
        /// A panel resize changes which tiles fit, so it starts the same timer.
        /// </summary>
        private void m_flowLayoutPanel_Resize(object sender, EventArgs e)
        {
            if (m_scrollTimer.Interval != DevSysMonitorDialog.ScrollTimerInterval)
                return;
            m_scrollTimer.Start();
        }

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's components container; the tiles' devices are released
            // earlier by Clear in CloseDevSysMonitorDialog.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Designer generated code

        private System.Windows.Forms.FlowLayoutPanel m_flowLayoutPanel;
        private System.Windows.Forms.ToolStrip m_toolStrip;
        private System.Windows.Forms.ToolStripButton m_toolStripButtonGetDevices;
        private System.Windows.Forms.ToolStripSeparator m_toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton m_toolStripButtonSortIpAddress;
        private System.Windows.Forms.ToolStripButton m_toolStripButtonCpuLoad;
        private System.Windows.Forms.ToolStripButton m_toolStripButtonNetworkBandwidth;
        private System.Windows.Forms.ToolStripSplitButton m_toolStripSplitButtonRecordings;
        private System.Windows.Forms.ToolStripMenuItem m_toolStripMenuItemRecordingsRecordingCount;
        private System.Windows.Forms.ToolStripMenuItem m_toolStripMenuItemRecordingsErrorCount;
        // Context Menu
        private System.Windows.Forms.ContextMenuStrip m_contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem m_contextMenuShowLiveVideoDialog;
        private System.Windows.Forms.ToolStripMenuItem m_contextMenuShowSettings;
        private System.Windows.Forms.ToolStripMenuItem m_contextMenuShowInWebBrowser;
        private System.Windows.Forms.ToolStripMenuItem m_contextMenuShowSettingsInWebBrowser;
        private System.Windows.Forms.ToolStripMenuItem m_contextMenuDeviceInfo;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The menu strip and tool strip are hosted inside m_flowLayoutPanel rather than on the
        /// form, which is why AddControlsToPanel adds them first and subtracts two from the panel's
        /// control count.
        /// </summary>
        private System.Windows.Forms.MenuStrip m_menuStrip;
        private System.Windows.Forms.ToolStripMenuItem m_toolStripMenuItemSelection;
        private System.Windows.Forms.ToolStripMenuItem m_toolStripMenuItemSort;
        private System.Windows.Forms.ToolStripMenuItem m_toolStripMenuItemView;
        private System.Windows.Forms.ToolStripMenuItem m_toolStripMenuItemViewShowIconBar;
        private System.Windows.Forms.ToolStripMenuItem m_toolStripMenuItemSortIpAddress;
        private System.Windows.Forms.ToolStripMenuItem m_toolStripMenuItemSortCpuLoad;
        private System.Windows.Forms.ToolStripMenuItem m_toolStripMenuItemSortNetworkBandwidth;
        private System.Windows.Forms.ToolStripMenuItem m_toolStripMenuItemSortRecordings;
        private System.Windows.Forms.ToolStripMenuItem m_tolStripMenuItemSortRecordingsRecordingCount;
        private System.Windows.Forms.ToolStripMenuItem m_toolStripMenuItemSortRecordingsErrorCount;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripComboBox m_toolStripComboBoxRange;
        private System.Windows.Forms.ToolStripButton m_toolStripButtonPrevious;
        private System.Windows.Forms.ToolStripButton m_toolStripButtonNext;
        private System.Windows.Forms.ToolStripLabel m_toolStripLabelRange;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_toolStrip = new System.Windows.Forms.ToolStrip();
            this.m_toolStripButtonGetDevices = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_toolStripButtonSortIpAddress = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonCpuLoad = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonNetworkBandwidth = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripSplitButtonRecordings = new System.Windows.Forms.ToolStripSplitButton();
            this.m_toolStripMenuItemRecordingsRecordingCount = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripMenuItemRecordingsErrorCount = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_toolStripButtonPrevious = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonNext = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripLabelRange = new System.Windows.Forms.ToolStripLabel();
            this.m_toolStripComboBoxRange = new System.Windows.Forms.ToolStripComboBox();
            this.m_menuStrip = new System.Windows.Forms.MenuStrip();
            this.m_toolStripMenuItemSelection = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripMenuItemSort = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripMenuItemSortIpAddress = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripMenuItemSortCpuLoad = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripMenuItemSortNetworkBandwidth = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripMenuItemSortRecordings = new System.Windows.Forms.ToolStripMenuItem();
            this.m_tolStripMenuItemSortRecordingsRecordingCount = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripMenuItemSortRecordingsErrorCount = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripMenuItemView = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripMenuItemViewShowIconBar = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStrip.SuspendLayout();
            this.m_menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_flowLayoutPanel
            // 
            this.m_flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_flowLayoutPanel.AutoScroll = true;
            this.m_flowLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_flowLayoutPanel.Name = "m_flowLayoutPanel";
            this.m_flowLayoutPanel.TabIndex = 1;
            this.m_flowLayoutPanel.Scroll += new System.Windows.Forms.ScrollEventHandler(this.m_flowLayoutPanel_Scroll);
            this.m_flowLayoutPanel.Resize += new System.EventHandler(this.m_flowLayoutPanel_Resize);
            this.m_flowLayoutPanel.WrapContents = true;
            // 
            // m_toolStrip
            // 
            this.m_toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripButtonGetDevices,
            this.m_toolStripSeparator1,
            this.m_toolStripButtonSortIpAddress,
            this.m_toolStripButtonCpuLoad,
            this.m_toolStripButtonNetworkBandwidth,
            this.m_toolStripSplitButtonRecordings,
            this.toolStripSeparator1,
            this.m_toolStripButtonPrevious,
            this.m_toolStripButtonNext,
            this.m_toolStripLabelRange,
            this.m_toolStripComboBoxRange});
            this.m_toolStrip.Name = "m_toolStrip";
            this.m_toolStrip.Size = new System.Drawing.Size(this.m_flowLayoutPanel.Width, 25);
            this.m_toolStrip.TabIndex = 2;
            this.m_toolStrip.Text = "m_toolStrip";
            this.m_toolStrip.Visible = false;
            // 
            // m_toolStripButtonGetDevices
            // 
            this.m_toolStripButtonGetDevices.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonGetDevices.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonGetDevices.Name = "m_toolStripButtonGetDevices";
            this.m_toolStripButtonGetDevices.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonGetDevices.Text = "Selection";
            this.m_toolStripButtonGetDevices.Click += new System.EventHandler(this.m_toolStripButtonGetDevices_Click);
            // 
            // m_toolStripSeparator1
            // 
            this.m_toolStripSeparator1.Name = "m_toolStripSeparator1";
            this.m_toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // m_toolStripButtonSortIpAddress
            // 
            this.m_toolStripButtonSortIpAddress.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonSortIpAddress.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonSortIpAddress.Name = "m_toolStripButtonSortIpAddress";
            this.m_toolStripButtonSortIpAddress.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonSortIpAddress.Text = "Sort by IP Address";
            this.m_toolStripButtonSortIpAddress.Click += new System.EventHandler(this.m_toolStripButtonSortIpAddress_Click);
            // 
            // m_toolStripButtonCpuLoad
            // 
            this.m_toolStripButtonCpuLoad.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonCpuLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonCpuLoad.Name = "m_toolStripButtonCpuLoad";
            this.m_toolStripButtonCpuLoad.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonCpuLoad.Text = "Sort by CPU Load";
            this.m_toolStripButtonCpuLoad.Click += new System.EventHandler(this.m_toolStripButtonCpuLoad_Click);
            // 
            // m_toolStripButtonNetworkBandwidth
            // 
            this.m_toolStripButtonNetworkBandwidth.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonNetworkBandwidth.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonNetworkBandwidth.Name = "m_toolStripButtonNetworkBandwidth";
            this.m_toolStripButtonNetworkBandwidth.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonNetworkBandwidth.Text = "Sort by Network Bandwidth";
            this.m_toolStripButtonNetworkBandwidth.Click += new System.EventHandler(this.m_toolStripButtonNetworkBandwidth_Click);
            // 
            // m_toolStripSplitButtonRecordings
            // 
            this.m_toolStripSplitButtonRecordings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripSplitButtonRecordings.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripMenuItemRecordingsRecordingCount,
            this.m_toolStripMenuItemRecordingsErrorCount});
            this.m_toolStripSplitButtonRecordings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripSplitButtonRecordings.Name = "m_toolStripSplitButtonRecordings";
            this.m_toolStripSplitButtonRecordings.Size = new System.Drawing.Size(16, 22);
            this.m_toolStripSplitButtonRecordings.Text = "Sort by Recordings";
            // 
            // m_toolStripMenuItemRecordingsRecordingCount
            // 
            this.m_toolStripMenuItemRecordingsRecordingCount.Name = "m_toolStripMenuItemRecordingsRecordingCount";
            this.m_toolStripMenuItemRecordingsRecordingCount.Size = new System.Drawing.Size(164, 22);
            this.m_toolStripMenuItemRecordingsRecordingCount.Text = "Recording Count";
            this.m_toolStripMenuItemRecordingsRecordingCount.Click += new System.EventHandler(this.m_toolStripMenuItemRecordingsRecordingCount_Click);
            // 
            // m_toolStripMenuItemRecordingsErrorCount
            // 
            this.m_toolStripMenuItemRecordingsErrorCount.Name = "m_toolStripMenuItemRecordingsErrorCount";
            this.m_toolStripMenuItemRecordingsErrorCount.Size = new System.Drawing.Size(164, 22);
            this.m_toolStripMenuItemRecordingsErrorCount.Text = "Error Count";
            this.m_toolStripMenuItemRecordingsErrorCount.Click += new System.EventHandler(this.m_toolStripMenuItemRecordingsErrorCount_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // m_toolStripButtonPrevious
            // 
            this.m_toolStripButtonPrevious.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonPrevious.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonPrevious.Name = "m_toolStripButtonPrevious";
            this.m_toolStripButtonPrevious.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonPrevious.Text = "Previous";
            this.m_toolStripButtonPrevious.Click += new System.EventHandler(this.m_toolStripButtonPrevious_Click);
            // 
            // m_toolStripButtonNext
            // 
            this.m_toolStripButtonNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_toolStripButtonNext.Name = "m_toolStripButtonNext";
            this.m_toolStripButtonNext.Size = new System.Drawing.Size(23, 22);
            this.m_toolStripButtonNext.Text = "Next";
            this.m_toolStripButtonNext.Click += new System.EventHandler(this.m_toolStripButtonNext_Click);
            // 
            // m_toolStripLabelRange
            // 
            this.m_toolStripLabelRange.Name = "m_toolStripLabelRange";
            this.m_toolStripLabelRange.Size = new System.Drawing.Size(42, 22);
            this.m_toolStripLabelRange.Text = "0-0 / n";
            // 
            // m_toolStripComboBoxRange
            // 
            this.m_toolStripComboBoxRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_toolStripComboBoxRange.DropDownWidth = 75;
            this.m_toolStripComboBoxRange.Name = "m_toolStripComboBoxRange";
            this.m_toolStripComboBoxRange.Size = new System.Drawing.Size(75, 25);
            this.m_toolStripComboBoxRange.SelectedIndexChanged += new System.EventHandler(this.m_toolStripComboBoxRange_SelectedIndexChanged);
            // 
            // m_menuStrip
            // 
            this.m_menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripMenuItemSelection,
            this.m_toolStripMenuItemSort,
            this.m_toolStripMenuItemView});
            this.m_menuStrip.Location = new System.Drawing.Point(0, 0);
            this.m_menuStrip.Name = "m_menuStrip";
            this.m_menuStrip.Size = new System.Drawing.Size(this.m_flowLayoutPanel.Width, 24);
            this.m_menuStrip.TabIndex = 3;
            this.m_menuStrip.Text = "m_menuStrip";
            // 
            // m_toolStripMenuItemSelection
            // 
            this.m_toolStripMenuItemSelection.Name = "m_toolStripMenuItemSelection";
            this.m_toolStripMenuItemSelection.Size = new System.Drawing.Size(67, 20);
            this.m_toolStripMenuItemSelection.Text = "Selection";
            this.m_toolStripMenuItemSelection.Click += new System.EventHandler(this.m_toolStripMenuItemSelection_Click);
            // 
            // m_toolStripMenuItemSort
            // 
            this.m_toolStripMenuItemSort.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripMenuItemSortIpAddress,
            this.m_toolStripMenuItemSortCpuLoad,
            this.m_toolStripMenuItemSortNetworkBandwidth,
            this.m_toolStripMenuItemSortRecordings});
            this.m_toolStripMenuItemSort.Name = "m_toolStripMenuItemSort";
            this.m_toolStripMenuItemSort.Size = new System.Drawing.Size(40, 20);
            this.m_toolStripMenuItemSort.Text = "Sort";
            // 
            // m_toolStripMenuItemSortIpAddress
            // 
            this.m_toolStripMenuItemSortIpAddress.Name = "m_toolStripMenuItemSortIpAddress";
            this.m_toolStripMenuItemSortIpAddress.Size = new System.Drawing.Size(179, 22);
            this.m_toolStripMenuItemSortIpAddress.Text = "IP Address";
            this.m_toolStripMenuItemSortIpAddress.Click += new System.EventHandler(this.m_toolStripMenuItemSortIpAddress_Click);
            // 
            // m_toolStripMenuItemSortCpuLoad
            // 
            this.m_toolStripMenuItemSortCpuLoad.Name = "m_toolStripMenuItemSortCpuLoad";
            this.m_toolStripMenuItemSortCpuLoad.Size = new System.Drawing.Size(179, 22);
            this.m_toolStripMenuItemSortCpuLoad.Text = "CPU Load";
            this.m_toolStripMenuItemSortCpuLoad.Click += new System.EventHandler(this.m_toolStripMenuItemSortCpuLoad_Click);
            // 
            // m_toolStripMenuItemSortNetworkBandwidth
            // 
            this.m_toolStripMenuItemSortNetworkBandwidth.Name = "m_toolStripMenuItemSortNetworkBandwidth";
            this.m_toolStripMenuItemSortNetworkBandwidth.Size = new System.Drawing.Size(179, 22);
            this.m_toolStripMenuItemSortNetworkBandwidth.Text = "Network Bandwidth";
            this.m_toolStripMenuItemSortNetworkBandwidth.Click += new System.EventHandler(this.m_toolStripMenuItemSortNetworkBandwidth_Click);
            // 
            // m_toolStripMenuItemSortRecordings
            // 
            this.m_toolStripMenuItemSortRecordings.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_tolStripMenuItemSortRecordingsRecordingCount,
            this.m_toolStripMenuItemSortRecordingsErrorCount});
            this.m_toolStripMenuItemSortRecordings.Name = "m_toolStripMenuItemSortRecordings";
            this.m_toolStripMenuItemSortRecordings.Size = new System.Drawing.Size(179, 22);
            this.m_toolStripMenuItemSortRecordings.Text = "Recordings";
            // 
            // m_tolStripMenuItemSortRecordingsRecordingCount
            // 
            this.m_tolStripMenuItemSortRecordingsRecordingCount.Name = "m_tolStripMenuItemSortRecordingsRecordingCount";
            this.m_tolStripMenuItemSortRecordingsRecordingCount.Size = new System.Drawing.Size(164, 22);
            this.m_tolStripMenuItemSortRecordingsRecordingCount.Text = "Recording Count";
            this.m_tolStripMenuItemSortRecordingsRecordingCount.Click += new System.EventHandler(this.m_tolStripMenuItemSortRecordingsRecordingCount_Click);
            // 
            // m_toolStripMenuItemSortRecordingsErrorCount
            // 
            this.m_toolStripMenuItemSortRecordingsErrorCount.Name = "m_toolStripMenuItemSortRecordingsErrorCount";
            this.m_toolStripMenuItemSortRecordingsErrorCount.Size = new System.Drawing.Size(164, 22);
            this.m_toolStripMenuItemSortRecordingsErrorCount.Text = "Error Count";
            this.m_toolStripMenuItemSortRecordingsErrorCount.Click += new System.EventHandler(this.m_toolStripMenuItemSortRecordingsErrorCount_Click);
            // 
            // m_toolStripMenuItemView
            // 
            this.m_toolStripMenuItemView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripMenuItemViewShowIconBar});
            this.m_toolStripMenuItemView.Name = "m_toolStripMenuItemView";
            this.m_toolStripMenuItemView.Size = new System.Drawing.Size(44, 20);
            this.m_toolStripMenuItemView.Text = "View";
            // 
            // m_toolStripMenuItemViewShowIconBar
            // 
            this.m_toolStripMenuItemViewShowIconBar.Name = "m_toolStripMenuItemViewShowIconBar";
            this.m_toolStripMenuItemViewShowIconBar.Size = new System.Drawing.Size(149, 22);
            this.m_toolStripMenuItemViewShowIconBar.Text = "Show Icon Bar";
            this.m_toolStripMenuItemViewShowIconBar.Click += new System.EventHandler(this.m_toolStripMenuItemViewShowIconBar_Click);
            // 
            // DevSysMonitorDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(595, 475);
            this.MinimumSize = new System.Drawing.Size(140, 100);
            this.m_toolStrip.ResumeLayout(false);
            this.m_toolStrip.PerformLayout();
            this.m_menuStrip.ResumeLayout(false);
            this.m_menuStrip.PerformLayout();
            this.m_flowLayoutPanel.Controls.Add(this.m_toolStrip);
            this.m_flowLayoutPanel.Controls.Add(this.m_menuStrip);
            this.Controls.Add(this.m_flowLayoutPanel);
            this.KeyPreview = true;
            this.MainMenuStrip = this.m_menuStrip;
            this.Name = "DevSysMonitorDialog";
            this.Text = "Device Health Monitor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DevSysMonitorDialog_FormClosing);
            this.Load += new System.EventHandler(this.DevSysMonitorDialog_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DevSysMonitorDialog_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DevSysMonitorDialog_KeyUp);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.DevSysMonitorDialog_MouseClick);
            this.Resize += new System.EventHandler(this.DevSysMonitorDialog_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
