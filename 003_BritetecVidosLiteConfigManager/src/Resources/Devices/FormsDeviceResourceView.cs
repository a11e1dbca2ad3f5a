/*
 * Builds the device list panel: a filter box docked at the top and an NSTreeListView below it,
 * plus a FormsDeviceConfigView registered with the main config view. Column widths and sort
 * settings are read from the app config on construction, and the sort settings are written back in
 * SaveSettings. Network scan results reach the tree through NetworkScanDone, which queues the
 * update onto the tree's UI thread. While the view is inactive, scan results and device status
 * changes are only flagged through m_dirty and m_auhenticationValidChanged. SendFreezeEvent
 * replays them once the view becomes active. Typing an IP range into the filter schedules a
 * rescan, which the one-second timer starts once the text has stayed unchanged.
 */
using DevComponents.AdvTree;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Iscsi;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.WebAppsHost;
using static Britetec.VidosLite.ConfigManager.Resources.Devices.NSTreeListView;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Display a list of cameras in NetStore format
    /// </summary>
    public class FormsDeviceResourceView 
        : DeviceResourceView
        , IFormsResourceView
    {
        /// <summary>
        /// Set to the last constructed view.
        /// </summary>
        private static FormsDeviceResourceView m_instance;
        NSTreeListView m_treeListView = null;
        UserControl m_formsControl = null;
        private FilterControl m_filterControl = null;

        public FilterControl FilterControl { get { return m_filterControl; } }

        public UserControl FormsControl
        {
            get { return m_formsControl; }
        }

        public DBTreeListView Tree
        {
            get { return m_treeListView; }
        }

        /// <summary>
        /// The assigned value is not read; any set queues a clear of the tree on its UI thread, so
        /// it can be called from any thread.
        /// </summary>
        public override bool TreeUnplugged
        {
            set
            {
                m_treeListView?.BeginInvoke((Action)(() =>
                {
                    m_treeListView?.ClearTree();
                }));
            }
        }


        public override bool ActiveView
        {
            get { return m_activeView; }

            set
            {
                m_activeView = value;

                // Column headers are rebuilt once per settings change, and the flag is cleared so
                // later activations skip the rebuild.
                if (Britetec.VidosLite.ConfigManager.Settings.Settings.NSTreeViewColumnChanged)
                {
                    Britetec.VidosLite.ConfigManager.Settings.Settings.NSTreeViewColumnChanged = false;
                    this.UpdateTreeHeaders();
                }

                m_deviceConfigView.ActiveView = value;

                // Called after m_activeView is set, so SendFreezeEvent sees the new state and can
                // apply deferred work on activation.
                SendFreezeEvent();
            }
        }

        /// <summary>
        /// Starts true so the first activation fills the tree from DeviceManager.Devices.
        /// </summary>
        bool m_dirty = true;

        public IFormsConfigView FormsConfigView { get { return m_deviceConfigView as IFormsConfigView; } }
        private bool m_auhenticationValidChanged = false;

        private System.Timers.Timer m_scanTimer;
        /// <summary>
        /// Time at which the next deferred rescan is due; DateTime.MaxValue means none is pending.
        /// </summary>
        private DateTime m_scanTime = DateTime.MaxValue;
        private string m_lastText = "";

        private void InitializeComponent()
        {
            this.m_formsControl.SuspendLayout();

            this.m_formsControl.Name = "DeviceResourceView";
            this.m_formsControl.Size = new System.Drawing.Size(200, 312);
            this.m_formsControl.BackColor = Color.White;

            this.m_formsControl.ResumeLayout(false);
        }

        //Translator
        public static string tr(string text)
        {
            return Translator.Translate("DeviceResourceView", text);
        }

		/// <summary>
		/// Construct the panel
		/// </summary>
		public FormsDeviceResourceView(): base()
        {

            // Build up the columns
            String columnswidth = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Appearance/DevicesColumnsWidth", String.Empty);
            // Widths are stored as "|"-separated integers. Example: "120|x|80" gives [120, -1,
            // 80], with -1 for an entry that does not parse; an empty setting leaves widths null.
            String[] cWidths = columnswidth.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            int[] widths = null;
            if (cWidths.Length > 0)
            {
                widths = new int[cWidths.Length];
                for (int i = 0; i < cWidths.Length; i++)
                {
                    int width = 0;
                    if (int.TryParse(cWidths[i], out width))
                    {
                        widths[i] = width;
                    }
                    else
                    {
                        widths[i] = -1;
                    }
                }
            }

            // Create the tree control
            m_treeListView = new NSTreeListView(this, widths);
            m_treeListView.selectionChanged += OnSelect;
            
            //create our configview
            m_configView = m_deviceConfigView = new FormsDeviceConfigView(this);

            // The config view's control starts hidden and will fill its host when shown.
            if (FormsConfigView.FormsControl != null)
            {
                FormsConfigView.FormsControl.Hide();
                FormsConfigView.FormsControl.Dock = DockStyle.Fill;
            }

            // Create new control
            m_formsControl = new UserControl();
            this.InitializeComponent();

            Control panel = new Control();
            panel.Width = 1;
            panel.Height = 1;
            panel.Top = -1;
            m_formsControl.Controls.Add(panel);


            m_filterControl = new FilterControl(true, false);
            m_filterControl.Dock = DockStyle.Top;
            m_filterControl.ReflectionAutocompleteEnabled = true;
            m_filterControl.SizeChanged += OnFilterControlSizeChanged;

            m_formsControl.Controls.Add(m_filterControl);

            //completely overwrite default logic suggestions list.
            m_filterControl.FilterItemPath = @"/config/ConfigManager/MainViewResource/DeviceResourceView";

            m_treeListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_treeListView.Name = "m_treeListView";
            m_treeListView.TabIndex = 0;
            // Applies an empty filter first so the tree starts unfiltered before the text handler
            // is attached.
            m_treeListView.Filter(m_filterControl, String.Empty, true);
            m_filterControl.textChangedEvent += OnFilter;


            m_instance = this;

            //Add to GlobalStateGUI config manager
            GlobalState.Instance.MainViewConfig.AddConfigControl(FormsConfigView, CM_Resource.Devices);

            // Set Sort-Order and column
            m_treeListView.SortColumnIndex = Config.GetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/MainViewResource/DeviceResourceView/SortColumn", 1);

            string sortOrder = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/MainViewResource/DeviceResourceView/SortOrder", "Ascending");
            if (sortOrder == "Ascending")
            {
                m_treeListView.ColumnHeaderSortDirection = eSortDirection.Ascending;
            }
            else if (sortOrder == "Descending")
            {
                m_treeListView.ColumnHeaderSortDirection = eSortDirection.Descending;
            }

            // Update callback function
            m_treeListView.treeFiltered += this.UpdateStatusBar;

            // Set the proper bounds
            m_treeListView.Location = new Point(0, m_filterControl.Bottom);
            // Initial bounds put the tree just below the filter; OnFilterControlSizeChanged
            // repeats this when the filter's size changes.
            m_treeListView.Size = new Size(m_formsControl.Width, m_formsControl.Height - m_filterControl.Bottom);

            m_formsControl.Controls.Add(m_treeListView);

            m_formsControl.CreateControl();

            //update filtercontrol autocomplete
            m_filterControl.SetReflectionAutocompleteParent(m_formsControl);

            m_treeListView.MouseLeave += DBTreeListView_MouseLeave;

            // Ticks every second, and the SynchronizingObject raises Elapsed on the filter
            // control's UI thread. A scheduled rescan therefore starts about one to two seconds
            // after the last edit.
            this.m_scanTimer = new System.Timers.Timer(1000);
            this.m_scanTimer.Elapsed += OnScanTimer;
            this.m_scanTimer.SynchronizingObject = this.FilterControl;
            this.m_scanTimer.Start();
        }

        private void OnFilterControlSizeChanged(object sender, EventArgs e)
        {
            if(this.m_treeListView == null || this.m_filterControl == null)
            {
                return;
            }
            this.m_treeListView.Location = new Point(0, this.m_filterControl.Bottom);
            this.m_treeListView.Size = new Size(this.m_formsControl.Width, this.m_formsControl.Height - this.m_filterControl.Bottom);
        }

        private void OnScanTimer(object sender, ElapsedEventArgs e)
        {
            // The due time is reset before refreshing, so each scheduled scan runs once.
            if(this.m_scanTime <= DateTime.Now)
            {
                this.m_scanTime = DateTime.MaxValue;
                this.OnRefreshClick(sender, new EventArgs());
            }
        }

        /// <summary>
        /// FilterControl inside Devices-System perspective callback.
        /// </summary>
        /// Do not call FilterControl.Update() on sender.
        /// <param name="sender"></param>
        /// <param name="text"></param>
        /// <param name="scroll"></param>
        private void OnFilter(FilterControl sender, string text, bool scroll)
        {
            m_treeListView.Filter(sender, text, scroll);

            // A rescan is scheduled only when the text changed and contains an IP range; any other
            // change cancels a pending one.
            if (text.CompareTo(this.m_lastText) != 0
                && sender.LastProperties != null
                && sender.LastProperties.Any(x => x.IsIpRange))
            {
                // A range counts as invalid when end minus start exceeds 256 or end is below
                // start. Example: start 100, end 400 gives 300, which is invalid. Only the warning
                // depends on this; the rescan is scheduled either way.
                var isInvalid = sender.LastProperties.Any(x => x.IsIpRange && (x.IpRangeEND - x.IpRangeStart > (1 << 8) || x.IpRangeEND < x.IpRangeStart));

                m_filterControl.SetWarningMessage(isInvalid ? ControlStatus.WarningMinor : ControlStatus.Ok,
                    isInvalid ? tr("IP Address outside of allowed scope.") : null);

                //IP Ranges are perfomance heavy, delay the actual scan until the input field has not changed for 1 second.
                this.m_scanTime = DateTime.Now.AddSeconds(1);
            }
            else
            {
                this.m_scanTime = DateTime.MaxValue;
            }
            
            this.m_lastText = text;
        }
        /// <summary>
        /// Move focus back to TabPage or main control
        /// </summary>
        private void DBTreeListView_MouseLeave(object sender, EventArgs e)
        {
            if (this.m_treeListView == null)
            {
                return;
            }

            // Focus leaves the tree only when it has focus and no in-place editor is open, so an
            // edit in progress is not interrupted.
            var editControl = this.m_treeListView?.ActiveEditControl?.Invoke();
            if (this.m_treeListView.Focused
                &&
                (
                    editControl == null
                    || editControl.Control == null
                )
                )
            {
                if (FormsDynTabPage.ActivePage != null
                    && FormsDynTabPage.ActivePage.TabPage != null)
                    FormsDynTabPage.ActivePage.TabPage.Focus();
                else
                    this.m_formsControl.Focus();
            }

        }

        public void Filter()
        {
            m_treeListView.Filter(m_filterControl, m_filterControl.Value, false);
        }

        public bool FilterOverTree
        {
            set
            {
                m_filterControl.DrawBorders = false;
                // True puts the tree at the top, over the filter area. False places it 2 pixels
                // below the filter and adds the filter back if it was removed.
                int y = value ? 0 : m_filterControl.Bottom + 2;
                m_treeListView.Location = new Point(0, y);
                m_treeListView.Height = m_formsControl.Height - y;

                if (!value 
                    && !m_formsControl.Controls.Contains(m_filterControl))
                    m_formsControl.Controls.Add(m_filterControl);
            }
        }

        public override void DeviceStatusChanged(IDevice device, DeviceStatus status)
        {
            base.DeviceStatusChanged(device, status);

            // Status changes seen while inactive trigger one Reload on the next activation.
            if (!ActiveView)
            {
                m_auhenticationValidChanged = true;
            }
        }

        /// <summary>
        /// Cleared by NetworkScanBegin and set again in NetworkScanDone; OnRefreshClick starts no
        /// new scan while it is false.
        /// </summary>
        bool m_refreshEnabled = true;
        protected override void NetworkScanBegin()
        {
            this.m_refreshEnabled = false;
            base.NetworkScanBegin();
        }
        protected override void NetworkScanDone(IEnumerable<IDevice> devices)
        {
            // While inactive, results are dropped and m_dirty makes SendFreezeEvent rebuild the
            // list from DeviceManager.Devices on activation.
            if (!ActiveView)
            {
                m_dirty = true;
                return;
            }

            // After Shutdown the tree is null, so results arriving later are ignored.
            if (m_shutdown == true) return;

            this.m_refreshEnabled = true;

            // Read before the base call runs, so the value reflects the state at entry to this
            // method.
            var firstInit = !this.m_firstInitDone;

            base.NetworkScanDone(devices);

            Action task = () => {
                m_treeListView.Update(devices);
                this.UpdateStatusBar();

                if (firstInit)
                {
                    SendTargetChanged();
                }
            };
            // The base work runs on the calling thread, while the tree and status bar updates are
            // queued to the tree's UI thread.
            this.m_treeListView.BeginInvoke(task);
        }

        protected override void SendFreezeEvent()
        {
            base.SendFreezeEvent();

            if (m_activeView)
            {
                if (m_dirty)
                {
                    // A device is listed if it is not an iSCSI device, or if it is its own
                    // controller and of the E-Series family. It must also have ZombieTTL from -1
                    // up to, but not including, MaxTTL.
                    List<IDevice> hosts = new List<IDevice>();
                    foreach (IDevice device in DeviceManager.Devices)
                    {
                        IscsiDevice iscsiDevice = device as IscsiDevice;
                        if (iscsiDevice == null ||
                            (iscsiDevice.Controller == device &&
                            TypeCollection.get(iscsiDevice.Type).TypeFamily == TypeFamily.ESeries))
                        {
                            // dont display zombie windows. They will be displayed after authentication
                            if (device.ZombieTTL >= -1 && device.ZombieTTL < device.MaxTTL)
                            {
                                hosts.Add(device);
                            }
                        }
                    }

                    // Cleared before NetworkScanDone runs; with the view active, that call passes
                    // its inactive check and updates the tree.
                    m_dirty = false;
                    NetworkScanDone(hosts);
                }

                if (m_auhenticationValidChanged)
                {
                    Reload();
                    m_auhenticationValidChanged = false;
                }

                this.UpdateStatusBar();
            }
        }

        public override void SaveSettings()
        {
            base.SaveSettings();
            // Sort direction is stored through the enum's ToString, in the same form the
            // constructor reads back.
            Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/MainViewResource/DeviceResourceView/SortColumn", m_treeListView.SortColumnIndex.ToString());
            Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/MainViewResource/DeviceResourceView/SortOrder", m_treeListView.ColumnHeaderSortDirection.ToString());
            if(m_filterControl !=null)
            {
                m_filterControl.SaveFilteritems();
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();
            // The timer is detached and stopped first so no pending tick calls OnRefreshClick
            // during teardown.
            m_scanTimer.Elapsed -= OnScanTimer;
            m_scanTimer.Stop();

            if (m_treeListView != null)
            {
                m_treeListView.Shutdown();
            }
            m_treeListView = null;
            // Later NetworkScanDone calls check this flag and return early.
            m_shutdown = true;
        }

        protected override void DisconnectEvents()
        {
            base.DisconnectEvents();
            m_treeListView.selectionChanged -= OnSelect;
            m_treeListView.treeFiltered -=this.UpdateStatusBar;
            this.m_filterControl.SizeChanged -= OnFilterControlSizeChanged;
        }
        /// <summary>
        /// Takes an int so it can be attached to treeFiltered as well as called directly.
        /// </summary>
        private void UpdateStatusBar(int i = -1)
        {
            base.UpdateStatusBar(this.m_treeListView);
        }

        public void UpdateTreeHeaders()
        {
            if( m_treeListView != null)
            {
                m_treeListView.UpdateColumHeaders();
            }
        }

        public void ShowSettings(IDevice device)
        {
            if(device == null)
            {
                return;
            }
            List<IDevice> devices = new List<IDevice>() { device };
            ShowSettings(devices);
        }
        public void ShowSettings(IEnumerable<IDevice> devices)
        {
            // The given devices are passed to the tree as a device target to select.
            this.m_treeListView.SelectTargets(new IoTarget(devices));
        }

        protected override void SetListSelectedDevices()
        {
            if (Targets != null)
            {
                // Locked so the target is replaced in one step with the tree's current selection,
                // in unknown mode.
                lock (Targets)
                {
                    Targets.Set(m_treeListView.GetSelectedDevicesList(), null, TargetMode.Unknown);
                }
            }
        }

        /// <summary>
        /// 若NetworkScanRcpPlusDevices有正在執行中的背景掃描任務時,則忽略此事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnRefreshClick(object sender, EventArgs e)
        {
            if (!m_refreshEnabled)
            {
                return;
            }
            // The scan runs on a background task from the shared factory, so the UI thread is not
            // blocked.
            TaskFactory.Instance.Factory.StartNew(() =>
            {
                NetworkScanRcpPlusDevices.Scan();
            });
            
        }

        protected override void OnSelectionCompleted()
        {
            base.OnSelectionCompleted();
            this.UpdateStatusBar();
        }
    }
}
