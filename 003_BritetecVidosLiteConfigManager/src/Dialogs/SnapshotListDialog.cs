/*
 * Shows a single reusable window of camera thumbnails, one per camera of a chosen device set,
 * loaded in batches of up to 40. ShowSnapshotListDialog creates or reuses the one instance and
 * calls StartScan, and LoadSnapshots then picks the devices from the main view's resource and the
 * two radio checkboxes and starts a thread running LoadSnapshotsPriv. That thread builds one
 * VideoSnapshot per camera and requests the first batch through LoadSnapshotSpan. Each
 * ImageReceived or Error callback counts one answer and asks for the next batch, while a
 * one-second watchdog pushes on when answers stall and switches the button back to Refresh when
 * the scan ends. The snapshot list and the requested, received and watchdog counters are shared by
 * the UI thread, the load thread, the timer and the callbacks, and the list is changed under its
 * SyncRoot lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using System.Threading;
using System.Timers;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Label = System.Windows.Forms.Label;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DBControls;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class SnapshotListDialog : Form
    {
        /// <summary>
        /// The one instance used by the static Show, Hide and Close methods; the constructor stores
        /// itself here, so constructing a dialog replaces any stored instance.
        /// </summary>
        private static SnapshotListDialog m_instance;

        private ImageList m_imageList = new ImageList();
        /// <summary>
        /// VideoSnapshot objects in creation order, indexed by m_videoSnapshotRequested; the load
        /// thread, the timer and the callbacks all use it, so changes happen under its SyncRoot
        /// lock.
        /// </summary>
        private ArrayList m_videoSnapshot = new ArrayList();
        /// <summary>
        /// Index of the next snapshot to load, which is also the number of Load calls made so far
        /// in this scan.
        /// </summary>
        private int m_videoSnapshotRequested;
        /// <summary>
        /// Number of answers counted so far; an image, a null image and an error each count as one.
        /// </summary>
        private int m_videoSnapshotReceived;
        /// <summary>
        /// The value of m_videoSnapshotReceived at the last watchdog tick; if it has not changed by
        /// the next tick, the scan is treated as stalled.
        /// </summary>
        private int m_videoSnapshotReceivedWatchdog;
        private Thread m_loadThread;
        private System.Timers.Timer m_watchdogTimer;
        /// <summary>
        /// Set while the dialog is hidden so late callbacks are dropped; LoadSnapshots clears it
        /// again.
        /// </summary>
        private bool m_freeze;
        /// <summary>
        /// Re-entry guard for CloseSnapshotListDialog.
        /// </summary>
        private static bool m_closeDialogRunning;
        private List<IDevice> m_devices;
        /// <summary>
        /// Stops the radio checkbox handlers from reacting to the Checked changes they make to each
        /// other.
        /// </summary>
        private bool m_radioButtonsEventLocked;
        /// <summary>
        /// The last device view seen in the main window (Devices or SystemDevices); All means no
        /// device view has been seen yet, so there is no device list to scan.
        /// </summary>
        private CM_Resource m_lastSelectedResource = CM_Resource.All;
        /// <summary>
        /// Copied from the filter control at the start of each load and read by the load thread.
        /// </summary>
        private string m_filterString = "";
        private DBControls.FilterControl m_filterControl;

        private ContextMenuStrip m_menuListView;
        private ToolStripMenuItem m_menuShowSnapshotDialog;
        private ToolStripMenuItem m_menuShowSettings;
        private ToolStripMenuItem m_menuShowInWebBrowser;
        private ToolStripMenuItem m_menuShowSettingsInWebBrowser;
        private ToolStripMenuItem m_menuDeviceInfo;
        private ToolStripMenuItem m_menuBlinkPowerLed;
        private ToolStripMenuItem m_menuReset;
        private ToolStripSeparator[] m_menuSeparator = new ToolStripSeparator[3];
        private ListView m_listView;
        private Design.IxdalinStyle2018.CheckBox m_checkBoxSelectedDevices;
        private Design.IxdalinStyle2018.CheckBox m_checkBoxAllDevices;
        private Design.IxdalinStyle2018.Button m_buttonRefresh;
        private Label m_labelStatus;
        private TableLayoutPanel m_tableLayoutPanelTop;
        private Container components;

        private static string tr(string text)
        {
            // Every text in this dialog is translated in the "SnapshotListDialog" context.
            return Translator.Translate("SnapshotListDialog", text);
        }

        /// <summary>
        /// A field initializer, so the translated title exists before the constructor body uses it.
        /// </summary>
        private string DialogTitle = tr("Screenshot Scan");

        public SnapshotListDialog()
        {
            // Must run first: the code below adds controls to m_tableLayoutPanelTop and sets
            // m_listView, both created here.
            InitializeComponent();

            Icon = IconManager.GetIcon("snapshot");
            this.BackColor = ColorScheme.DialogBackgroundColor;
            Text = DialogTitle;

            IxdalinDialog.SetStartPosition(this);

            m_instance = this;

            Closing += new CancelEventHandler(this_Closing);

            // ImageList scales every added image to this size, so all thumbnails share one size.
            m_imageList.ImageSize = new Size(256, 209);
            m_imageList.ColorDepth = ColorDepth.Depth24Bit;

            m_listView.LargeImageList = m_imageList;

            InitMenus();

            // The filter control goes in column 0, the two radio checkboxes in columns 1 and 2,
            // and the button in column 3 of the four-column top table.
            m_filterControl = new FilterControl(true, false);
            m_filterControl.Dock = DockStyle.Fill;
            m_filterControl.MinimumSize = new Size(200, WinUtil.REM_3_0);
            m_filterControl.BackColor = System.Drawing.Color.White;
            this.m_tableLayoutPanelTop.Controls.Add(m_filterControl, 0, 0);
            m_filterControl.FilterItemPath = "/config/ConfigManager/SnapshotListDialog";

            m_checkBoxSelectedDevices = new Design.IxdalinStyle2018.CheckBox();
            this.m_checkBoxSelectedDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_checkBoxSelectedDevices.Name = "m_checkBoxSelectedDevices";
            this.m_checkBoxSelectedDevices.Text = tr("Selected devices");
            this.m_checkBoxSelectedDevices.UseVisualStyleBackColor = true;
            this.m_checkBoxSelectedDevices.AutoSize = true;
            this.m_checkBoxSelectedDevices.IsRadioButton = true;
            // Selected devices is the default, so the first scan uses the targets of the main
            // view.
            this.m_checkBoxSelectedDevices.Checked = true;
            this.m_checkBoxSelectedDevices.CheckStateChanged += new System.EventHandler(this.CheckBoxSelectedDevices_CheckStateChanged);
            this.m_tableLayoutPanelTop.Controls.Add(m_checkBoxSelectedDevices, 1, 0);

            m_checkBoxAllDevices = new Design.IxdalinStyle2018.CheckBox();
            this.m_checkBoxAllDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.m_checkBoxAllDevices.Name = "m_checkBoxAllDevices";
            this.m_checkBoxAllDevices.Text = tr("All devices");
            this.m_checkBoxAllDevices.UseVisualStyleBackColor = true;
            this.m_checkBoxAllDevices.AutoSize = true;
            this.m_checkBoxAllDevices.IsRadioButton = true;
            this.m_checkBoxAllDevices.CheckStateChanged += new System.EventHandler(this.CheckBoxAllDevices_CheckStateChanged);
            this.m_tableLayoutPanelTop.Controls.Add(m_checkBoxAllDevices, 2, 0);

            Design.IxdalinStyle2018.Button ResetButton = new Design.IxdalinStyle2018.Button(ButtonStyle.ButtonType.Secondary, IxdalinStyle.Size.XS);
            this.m_buttonRefresh = ResetButton;
            this.m_buttonRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonRefresh.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonRefresh.Name = "m_buttonRefresh";
            this.m_buttonRefresh.AutoSize = true;
            this.m_buttonRefresh.TabIndex = 1;
            this.m_buttonRefresh.Click += new System.EventHandler(this.m_buttonRefresh_Click);
            this.m_buttonRefresh.AdjustSize = true;
            this.m_buttonRefresh.DefaultChars = 10;
            this.m_buttonRefresh.Text = tr("Refresh");
            this.m_tableLayoutPanelTop.Controls.Add(this.m_buttonRefresh, 3, 0);


            // Ticks every 1000 ms on a thread-pool thread; it starts disabled, and
            // LoadSnapshotsPriv enables it after the first batch is requested.
            m_watchdogTimer = new System.Timers.Timer(1000);
            m_watchdogTimer.Elapsed += new ElapsedEventHandler(WatchdogTimerEvent);

            // The size reached at the end of construction becomes the smallest size the user can
            // shrink the window to.
            this.MinimumSize = this.Size;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_listView = new ListView();
            m_labelStatus = new Label();

            m_tableLayoutPanelTop = new TableLayoutPanel();

            SuspendLayout();
            // 
            // m_listView
            // 
            this.m_listView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_listView.HideSelection = false;
            this.m_listView.Location = new System.Drawing.Point(13, 63);
            this.m_listView.MultiSelect = false;
            this.m_listView.Name = "m_listView";
            this.m_listView.Size = new System.Drawing.Size(1290, 482);
            this.m_listView.TabIndex = 0;
            this.m_listView.UseCompatibleStateImageBehavior = false;
            this.m_listView.DoubleClick += new System.EventHandler(this.m_listView_DoubleClick);
            this.m_listView.MouseUp += new MouseEventHandler(this.m_listView_MouseUp);

            // m_labelStatus
            // 
            this.m_labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_labelStatus.Location = new System.Drawing.Point(13, 557);
            this.m_labelStatus.Name = "m_labelStatus";
            this.m_labelStatus.Size = new System.Drawing.Size(1290, 33);
            this.m_labelStatus.TabIndex = 3;
            // 
            // m_tableLayoutPanelTop
            // 
            this.m_tableLayoutPanelTop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tableLayoutPanelTop.ColumnCount = 4;
            this.m_tableLayoutPanelTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 34.1559F));
            this.m_tableLayoutPanelTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 22.57643F));
            this.m_tableLayoutPanelTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 22.57643F));
            this.m_tableLayoutPanelTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20.69123F));
            this.m_tableLayoutPanelTop.Location = new System.Drawing.Point(12, 12);
            this.m_tableLayoutPanelTop.Name = "m_tableLayoutPanelTop";
            this.m_tableLayoutPanelTop.RowCount = 1;
            this.m_tableLayoutPanelTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tableLayoutPanelTop.Size = new System.Drawing.Size(1291, 45);
            this.m_tableLayoutPanelTop.TabIndex = 4;
            // 
            // SnapshotListDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(8, 19);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(1316, 600);
            this.Controls.Add(this.m_tableLayoutPanelTop);
            this.Controls.Add(this.m_labelStatus);
            this.Controls.Add(this.m_listView);
            this.Name = "SnapshotListDialog";
            this.Text = "Snapshot Scan";
            this.Load += new System.EventHandler(this.SnapshotListDialog_Load);
            ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Builds the context menu for a right-click on a list item; every command acts on the
        /// device or camera of the single selected snapshot.
        /// </summary>
        private void InitMenus()
        {
            m_menuListView = new ContextMenuStrip();

            m_menuSeparator[0] = new ToolStripSeparator();
            m_menuSeparator[0].Name = "m_menuSeparator0";
            m_menuListView.Items.Add(m_menuSeparator[0]);

            m_menuShowSettings = new ToolStripMenuItem();
            m_menuShowSettings.Text = tr("Show Settings");
            m_menuShowSettings.Click += new EventHandler(m_menuShowSettings_Click);
            m_menuListView.Items.Add(m_menuShowSettings);
            m_menuShowSnapshotDialog = new ToolStripMenuItem();
            m_menuShowSnapshotDialog.Text = tr("Show Live Video...");
            m_menuShowSnapshotDialog.Image = IconManager.GetImageFromIxdalinFont("\uE2A8");
            m_menuShowSnapshotDialog.Click += new EventHandler(m_menuShowSnapshotDialog_Click);
            m_menuListView.Items.Add(m_menuShowSnapshotDialog);
            m_menuShowInWebBrowser = new ToolStripMenuItem();
            m_menuShowInWebBrowser.Text = tr("Show in Web Browser...");
            m_menuShowInWebBrowser.Image = IconManager.GetImageFromIxdalinFont("\uE2BC");
            m_menuShowInWebBrowser.Click += new EventHandler(m_menuShowInWebBrowser_Click);
            m_menuListView.Items.Add(m_menuShowInWebBrowser);
            m_menuShowSettingsInWebBrowser = new ToolStripMenuItem();
            m_menuShowSettingsInWebBrowser.Text = tr("Show Settings in Web Browser...");
            m_menuShowSettingsInWebBrowser.Image = IconManager.GetImageFromIxdalinFont("\uE2BC");
            m_menuShowSettingsInWebBrowser.Click += new EventHandler(m_menuShowSettingsInWebBrowser_Click);
            m_menuListView.Items.Add(m_menuShowSettingsInWebBrowser);

            m_menuSeparator[1] = new ToolStripSeparator();
            m_menuSeparator[1].Text = "m_menuSeparator1";
            m_menuListView.Items.Add(m_menuSeparator[1]);

            m_menuDeviceInfo = new ToolStripMenuItem();
            m_menuDeviceInfo.Text = tr("Device Info...");
            m_menuDeviceInfo.Image = IconManager.GetImageFromIxdalinFont("\uE8AB");
            m_menuDeviceInfo.Click += new EventHandler(m_menuDeviceInfo_Click);
            m_menuListView.Items.Add(m_menuDeviceInfo);

            m_menuSeparator[2] = new ToolStripSeparator();
            m_menuSeparator[2].Text = "m_menuSeparator2";
            m_menuListView.Items.Add(m_menuSeparator[2]);

            m_menuBlinkPowerLed = new ToolStripMenuItem();
            m_menuBlinkPowerLed.Text = tr("Blink LED");
            m_menuBlinkPowerLed.Click += new EventHandler(m_menuBlinkPowerLed_Click);
            m_menuListView.Items.Add(m_menuBlinkPowerLed);

            m_menuReset = new ToolStripMenuItem();
            m_menuReset.Text = tr("Restart");
            m_menuReset.Image = IconManager.GetImageFromIxdalinFont("\uE21E");
            m_menuReset.Click += new EventHandler(m_menuReset_Click);
            m_menuListView.Items.Add(m_menuReset);
        }

        /// <summary>
        /// Every call restarts the scan, even when the window is already visible.
        /// </summary>
        public static void ShowSnapshotListDialog()
        {
            if (m_instance == null)
            {
                // The constructor assigns m_instance, so the local variable is not needed after
                // this line.
                SnapshotListDialog dlg = new SnapshotListDialog();
            }

            m_instance.Show();
            m_instance.StartScan();
            m_instance.BringToFront();

            if (m_instance.WindowState == FormWindowState.Minimized)
            {
                m_instance.WindowState = FormWindowState.Normal;
            }
        }

        /// <summary>
        /// m_freeze is set before the scan is stopped so that callbacks arriving in between are
        /// ignored, and Clear empties everything so the next Show starts fresh.
        /// </summary>
        public static void HideSnapshotListDialog()
        {
            if (m_instance != null)
            {
                m_instance.m_freeze = true;
                m_instance.StopScan();
                m_instance.Clear();
                m_instance.Hide();
            }
        }

        /// <summary>
        /// Close raises Closing, whose handler cancels it and hides the form, so the Dispose call
        /// is what actually destroys the window; the flag blocks a nested call while this runs.
        /// </summary>
        public static void CloseSnapshotListDialog()
        {
            if (m_closeDialogRunning)
            {
                return;
            }

            m_closeDialogRunning = true;

            if (m_instance == null)
            {
                return;
            }

            // Settings are written while the form and its filter control still exist, before
            // disposal.
            m_instance.WriteSettings();
            m_instance.Close();

            m_instance.Dispose();
            m_instance = null;
            m_closeDialogRunning = false;
        }

        public void WriteSettings()
        {
            // Only the normal window rectangle is stored, so a minimized or maximized window does
            // not overwrite the saved bounds.
            if (this.WindowState == FormWindowState.Normal)
            {
                Config.SetDialogRect("/config/ConfigManager/SnapshotListDialog", this);
            }

            if (m_filterControl != null)
            {
                m_filterControl.SaveFilteritems();
            }
        }

        /// <summary>
        /// Runs on the UI thread: it resets the view, works out the device list and hands the
        /// network work to a new thread.
        /// </summary>
        public void LoadSnapshots()
        {
            Clear();

            m_freeze = false;
            m_filterString = m_filterControl.Value;

            // A load thread that is still running is aborted so that two threads do not fill the
            // shared list at once.
            if (m_loadThread != null)
            {
                if (m_loadThread.ThreadState == ThreadState.Running)
                {
                    m_loadThread.Abort();
                }
            }

            // When the main view shows another page, the last device view is reused. For example,
            // after the user viewed Devices and then moved to another page, resource is that page,
            // m_lastSelectedResource stays Devices, and the Devices set is scanned.
            CM_Resource resource = GlobalState.Instance.MainViewResource.GetSelectedResource();
            if (resource == CM_Resource.Devices ||
                resource == CM_Resource.SystemDevices)
            {
                m_lastSelectedResource = resource;
            }
            else
            {
                if (m_lastSelectedResource == CM_Resource.Preferences ||
                    m_lastSelectedResource == CM_Resource.All)
                {
                    // No device view has been seen yet: there is nothing to scan, so the radio
                    // checkboxes are disabled and the button is enabled again after StartScan
                    // disabled it.
                    m_devices = null;
                    m_checkBoxSelectedDevices.Enabled = m_checkBoxAllDevices.Enabled = false;
                    m_buttonRefresh.Enabled = true;
                    return;
                }
            }

            switch (m_lastSelectedResource)
            {
                case CM_Resource.Devices:
                    // Selected devices uses the targets of that view; All devices uses every
                    // DeviceManager device for Devices, or every device in the system tree for
                    // SystemDevices.
                    if (m_checkBoxSelectedDevices.Checked)
                    {
                        m_devices = GlobalState.Instance.MainViewResource.GetIResourceView(m_lastSelectedResource).Targets.Devices.ToList();
                    }
                    else
                    {
                        m_devices = DeviceManager.Devices.ToList();
                    }
                    break;
                case CM_Resource.SystemDevices:
                    if (m_checkBoxSelectedDevices.Checked)
                    {
                        m_devices = GlobalState.Instance.MainViewResource.GetIResourceView(m_lastSelectedResource).Targets.Devices.ToList();
                    }
                    else
                    {
                        m_devices = ((SCTreeView)((FormsSystemDeviceResourceView)GlobalState.Instance.MainViewResource.GetIResourceView(m_lastSelectedResource)).Tree).GetDevices().ToList();
                    }
                    break;
                default:
                    break;
            }

            String current_tab;
            MainViewResource.PageNames.TryGetValue(m_lastSelectedResource, out current_tab);
            // If the lookup fails, the title keeps its current text.
            if (!String.IsNullOrEmpty(current_tab))
            {
                Text = DialogTitle + " [" + current_tab + "]";
            }

            // The radio checkboxes are usable only when there is a device list to switch between.
            m_checkBoxSelectedDevices.Enabled = m_checkBoxAllDevices.Enabled = (m_devices != null);
            if (m_devices != null)
            {
                // A new thread is made for each load; LoadSnapshotsPriv does not touch controls
                // directly and updates the button through SetButton.
                m_loadThread = new Thread(LoadSnapshotsPriv);
                m_loadThread.Start();
            }
            else
            {
                m_buttonRefresh.Enabled = true;
            }
        }

        /// <summary>
        /// Resets the counters, creates one snapshot for each camera of each device that passes the
        /// filters, requests the first batch, starts the watchdog and turns the button into Cancel.
        /// </summary>
        private void LoadSnapshotsPriv()
        {
            lock (m_videoSnapshot.SyncRoot)
            {
                m_videoSnapshot.Clear();
            }
            m_videoSnapshotRequested = 0;
            m_videoSnapshotReceived = 0;
            m_videoSnapshotReceivedWatchdog = 0;
            if (m_devices == null || m_devices.Count == 0)
            {
                // With no devices the scan ends at once, and the button, disabled by StartScan, is
                // enabled again as Refresh.
                SetButton(tr("Refresh"), true);
                return;
            }

            foreach (IDevice device in m_devices)
            {
                // Devices without a device class or with an empty software or hardware version get
                // no snapshots.
                if (device.RcppDeviceClass == null ||
                    device.SWVersion.Length == 0 ||
                    device.HWVersion.Length == 0)
                {
                    // filter out devices of unknown system device types
                    continue;
                }

                if (m_filterString.Length > 0)
                {
                    // A device is kept if its name, URL ID or type name contains the filter text
                    // as an ordinal, case-sensitive substring; for example "Cam" keeps a device
                    // named "Cam 12" but not one named "cam 12".
                    if (!device.Name.Contains(m_filterString) && !device.URL.ID.Contains(m_filterString) && !device.TypeInfo.Name.Contains(m_filterString))
                    {
                        continue;
                    }
                }

                // A device without capabilities counts as having zero cameras, so it gets no
                // snapshot.
                CreateSnapshot(device, device.Capabilities != null ? device.Capabilities.VideoInputCount : 0);
            }

            // If no snapshot was created this returns at once, and the first watchdog tick then
            // sets the button back to Refresh.
            LoadSnapshotSpan();
            m_watchdogTimer.Enabled = true;
            SetButton(tr("Cancel"), true);
        }

        private void SetButton(string text, bool enabled)
        {
            // Calls from other threads are posted with BeginInvoke to the thread of
            // DeviceManager.SynchronizingObject and run this method again there, without waiting.
            if (DeviceManager.SynchronizingObject.InvokeRequired)
            {
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() => { SetButton(text, enabled); }), null);
                return;
            }

            // A queued call can run after the dialog was disposed, so the update is then skipped.
            if (m_buttonRefresh.IsDisposed)
            {
                return;
            }

            m_buttonRefresh.Text = text;
            m_buttonRefresh.Enabled = enabled;
        }

        /// <summary>
        /// Requests the next batch of up to 40 snapshots, but only when every request so far has
        /// been answered. For example, with 95 snapshots the first call loads 0–39 (requested 40);
        /// after 40 answers it loads 40–79; after 80 answers it loads 80–94 and stops at the end of
        /// the list.
        /// </summary>
        private void LoadSnapshotSpan()
        {
            if (m_videoSnapshot.Count == 0)
            {
                return;
            }

            lock (m_videoSnapshot.SyncRoot)
            {
                // Answers are still pending for the current batch, so the next answer's call will
                // try again.
                if (m_videoSnapshotRequested != m_videoSnapshotReceived)
                {
                    return;
                }

                for (int i = 0; i < 40; ++i)
                {
                    if (m_videoSnapshotRequested >= m_videoSnapshot.Count)
                    {
                        break;
                    }

                    VideoSnapshot snapshot = (VideoSnapshot)m_videoSnapshot[m_videoSnapshotRequested];
                    if (snapshot != null)
                    {
                        snapshot.Load();
                    }

                    ++m_videoSnapshotRequested;
                }
            }
        }

        private IDevice GetSelectedDevice()
        {
            // Only an exact single selection gives a device; the result of the lookup by the
            // snapshot's device ID is returned as it is.
            if (m_listView.SelectedItems == null || m_listView.SelectedItems.Count != 1)

            {
                return null;
            }

            VideoSnapshot snapshot = (VideoSnapshot)m_listView.SelectedItems[0].Tag;
            if (snapshot == null)
            {
                return null;
            }

            IDevice device = DeviceManager.GetDeviceByUrlID(snapshot.DeviceID);
            return device;
        }

        private IEnumerable<IDevice> GetSelectedDevices()
        {
            // Wraps the one selected device for DeviceTools methods that take a collection; the
            // element is null when no single item is selected.
            return new[] { GetSelectedDevice() };
        }

        private VideoSnapshot GetSelectedVideoSnapshot()
        {
            if (m_listView.SelectedItems == null || m_listView.SelectedItems.Count != 1)
            {
                return null;
            }

            VideoSnapshot snapshot = (VideoSnapshot)m_listView.SelectedItems[0].Tag;
            return snapshot;
        }

        /// <summary>
        /// Only creates and registers the snapshot and connects its image and error callbacks;
        /// LoadSnapshotSpan or the watchdog calls Load later.
        /// </summary>
        private void CreateSnapshot(IDevice device, string url, int cameraID)
        {
            VideoSnapshot snapshot = new VideoSnapshot(device, url, cameraID, this);
            snapshot.imageReceived = new Action<object, Image>(this.ImageReceived);
            snapshot.Loader.error = new Action<object, string>(this.Error);

            lock (m_videoSnapshot.SyncRoot)
            {
                m_videoSnapshot.Add(snapshot);
            }
        }

        private void CreateSnapshot(IDevice device, int count)
        {
            // Camera IDs start at 1 and run to count, so a count of 0 creates no snapshot.
            for (int cameraID = 1; cameraID <= count; ++cameraID)
            {
                CreateSnapshot(device, device.GetSnapshotURL(cameraID, "S", true), cameraID);
            }
        }

        public void Clear()
        {
            // The watchdog is stopped first so that no tick requests loads while the list is being
            // emptied.
            m_watchdogTimer.Enabled = false;

            m_listView.Clear();
            m_labelStatus.Text = string.Empty;

            lock (m_videoSnapshot.SyncRoot)
            {
                for (int i = 0; i < m_videoSnapshot.Count; ++i)
                {
                    VideoSnapshot snapshot = (VideoSnapshot)m_videoSnapshot[i];
                    if (snapshot != null)
                    {
                        snapshot.Dispose();
                    }
                }

                m_videoSnapshot.Clear();
            }
            // The image list is emptied too, so image indexes start from 0 again; the counters are
            // reset by LoadSnapshotsPriv, not here.
            m_imageList.Images.Clear();
        }

        /// <summary>
        /// Each tick ends the scan when nothing is left to answer. Otherwise, if no answer has
        /// arrived since the last tick, it requests up to 40 more snapshots without waiting for the
        /// pending answers, so only the watchdog moves a stalled scan forward.
        /// </summary>
        private void WatchdogTimerEvent(object source, ElapsedEventArgs e)
        {
            // A tick already queued when the timer was disabled must do nothing.
            if (!m_watchdogTimer.Enabled)
            {
                return;
            }

            if (m_videoSnapshot.Count == 0 || m_videoSnapshotReceived == m_videoSnapshot.Count)
            {
                SetButton(tr("Refresh"), true);
                m_watchdogTimer.Enabled = false;
                return;
            }

            if (m_videoSnapshotReceived == m_videoSnapshotReceivedWatchdog)
            {
                lock (m_videoSnapshot.SyncRoot)
                {
                    for (int i = 0; i < 40; ++i)
                    {
                        // The scan is treated as finished once every snapshot has been requested,
                        // even if some answers are still pending. For example, with 95 snapshots
                        // and answers stuck at 30, one stalled tick loads 40–79 and the next loads
                        // 80–94, reaches the end and restores Refresh.
                        if (m_videoSnapshotRequested >= m_videoSnapshot.Count)
                        {
                            SetButton(tr("Refresh"), true);
                            m_watchdogTimer.Enabled = false;
                            return;
                        }

                        VideoSnapshot snapshot = (VideoSnapshot)m_videoSnapshot[m_videoSnapshotRequested];
                        if (snapshot != null)
                        {
                            snapshot.Load();
                        }

                        ++m_videoSnapshotRequested;
                    }
                }
            }

            // Stored for the comparison at the next tick.
            m_videoSnapshotReceivedWatchdog = m_videoSnapshotReceived;
        }

        public void ImageReceived(object sender, Image image)
        {
            VideoSnapshot snapshot = sender as VideoSnapshot;

            // Results that come in while the dialog is hidden, or from a sender that is not a
            // VideoSnapshot, are ignored and not counted.
            if (m_freeze || null == snapshot)
            {
                return;
            }

            // A snapshot that delivers no image still counts as answered, so its batch can finish,
            // but it gets no list item.
            if (null == image)
            {
                ++m_videoSnapshotReceived;
                LoadSnapshotSpan();
                return;
            }

            try
            {
                m_imageList.Images.Add(image);
            }
            catch
            {
            }

            ListViewItem item = new ListViewItem(snapshot.Name + " [" + DeviceTypes.GetTypeString(snapshot.DeviceType) + ", " + snapshot.DeviceID + ", Camera " + snapshot.CameraID.ToString() + "]", 0);
            item.Tag = snapshot;
            // The item shows the image added last, since each image is added just before its item.
            item.ImageIndex = m_imageList.Images.Count - 1;
            m_listView.Items.Add(item);

            // The count shown is the number of list items, that is, the cameras that returned an
            // image.
            m_labelStatus.Text = m_listView.Items.Count.ToString() + " " + tr("cameras found.");
            m_labelStatus.Invalidate();

            ++m_videoSnapshotReceived;
            LoadSnapshotSpan();
        }

        public void Error(object snapshot, string message)
        {
            if (m_freeze)
            {
                return;
            }

            // An error counts as an answer so the current batch can still finish and the next one
            // can start.
            ++m_videoSnapshotReceived;
            LoadSnapshotSpan();
        }

        private void this_Closing(object sender, CancelEventArgs e)
        {
            // Closing by the user is cancelled and the window is only hidden, so the instance
            // stays for the next Show.
            e.Cancel = true;
            HideSnapshotListDialog();
        }


        /// <summary>
        /// The button shows Cancel while snapshots still remain to be requested or answered and
        /// Refresh otherwise. This test chooses the action to match.
        /// </summary>
        private void m_buttonRefresh_Click(object sender, EventArgs e)
        {
            if (m_videoSnapshotRequested < m_videoSnapshot.Count || m_watchdogTimer.Enabled)
            {
                StopScan();
            }
            else
            {
                StartScan();
            }
        }

        /// <summary>
        /// Cancels and disposes every snapshot and resets the request index; thumbnails already in
        /// the list view stay visible, and m_videoSnapshotReceived is left unchanged.
        /// </summary>
        private void StopScan()
        {
            lock (m_videoSnapshot.SyncRoot)
            {
                for (int i = 0; i < m_videoSnapshot.Count; ++i)
                {
                    var snapshot = m_videoSnapshot[i] as VideoSnapshot;
                    if (snapshot != null) snapshot.Cancel();
                    if (snapshot != null) snapshot.Dispose();
                }
                m_watchdogTimer.Enabled = false;
                m_videoSnapshot.Clear();
                m_videoSnapshotRequested = 0;
                m_buttonRefresh.Text = tr("Refresh");
            }
        }

        private void StartScan()
        {
            // The button stays disabled until the load thread sets it to Cancel or Refresh, or
            // LoadSnapshots enables it when there is no device list.
            m_buttonRefresh.Enabled = false;
            LoadSnapshots();
        }

        private void m_menuShowSnapshotDialog_Click(object sender, EventArgs e)
        {
            VideoSnapshot snapshot = GetSelectedVideoSnapshot();
            if (snapshot == null)
            {
                return;
            }

            // Opens live video for the camera of the selected thumbnail, not just the device.
            DeviceTools.ShowLiveVideoDialog(GetSelectedDevice(), snapshot.CameraID, false);
        }

        private void m_menuShowSettings_Click(object sender, EventArgs e)
        {
            DeviceTools.ShowSettings(GetSelectedDevice());
            // The main window is brought to the front after the settings are opened.
            GlobalState.Instance.MainWindow.Activate();
        }

        private void m_menuShowInWebBrowser_Click(object sender, EventArgs e)
        {
            DeviceTools.ShowInWebBrowser(GetSelectedDevice());
        }

        private void m_menuShowSettingsInWebBrowser_Click(object sender, EventArgs e)
        {
            DeviceTools.ShowSettingsInWebBrowser(GetSelectedDevice());
        }

        private void m_menuDeviceInfo_Click(object sender, EventArgs e)
        {
            DeviceTools.DeviceInfo(GetSelectedDevice());
        }

        private void m_menuBlinkPowerLed_Click(object sender, EventArgs e)
        {
            // Blink and restart take a collection of devices, so the single selected device is
            // passed in an array.
            DeviceTools.BlinkPowerLed(GetSelectedDevices());
        }

        private void m_menuReset_Click(object sender, EventArgs e)
        {
            DeviceTools.ResetDevice(GetSelectedDevices());
        }

        private void m_listView_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }

            // Without exactly one selected item, every menu item is disabled and the menu is not
            // shown.
            if (m_listView.SelectedItems == null || m_listView.SelectedItems.Count != 1)
            {
                foreach (ToolStripItem it in m_menuListView.Items)
                {
                    it.Enabled = false;
                }
                return;
            }

            foreach (ToolStripItem it in m_menuListView.Items)
            {
                it.Enabled = true;
            }

            m_menuListView.Show(m_listView, e.Location);
        }

        private void m_listView_DoubleClick(object sender, EventArgs e)
        {
            if (m_listView.SelectedItems != null && m_listView.SelectedItems.Count == 1)
            {
                VideoSnapshot snapshot = GetSelectedVideoSnapshot();

                if (snapshot == null)
                {
                    return;
                }

                DeviceTools.ShowLiveVideoDialog(GetSelectedDevice(), snapshot.CameraID, false);
            }
        }

        /// <summary>
        /// Makes the two checkboxes act as a radio pair: unchecking the checked one checks it
        /// again, so one stays checked, while checking it unchecks the other. The lock flag keeps
        /// that nested change from starting this logic again.
        /// </summary>
        private void CheckBoxSelectedDevices_CheckStateChanged(object sender, EventArgs e)
        {
            if (m_radioButtonsEventLocked)
            {
                return;
            }

            m_radioButtonsEventLocked = true;
            if (!m_checkBoxSelectedDevices.Checked)
            {
                m_checkBoxSelectedDevices.Checked = true;
            }
            else
            {
                m_checkBoxAllDevices.Checked = false;
                // This goes through the button logic, so switching while a scan is running stops
                // the scan, and switching while idle starts a new one.
                m_buttonRefresh_Click(null, null);
            }
            m_radioButtonsEventLocked = false;
        }

        private void CheckBoxAllDevices_CheckStateChanged(object sender, EventArgs e)
        {
            if (m_radioButtonsEventLocked)
            {
                return;
            }

            m_radioButtonsEventLocked = true;
            if (!m_checkBoxAllDevices.Checked)
            {
                m_checkBoxAllDevices.Checked = true;
            }
            else
            {
                m_checkBoxSelectedDevices.Checked = false;
                m_buttonRefresh_Click(null, null);
            }
            m_radioButtonsEventLocked = false;
        }

        private void SnapshotListDialog_Load(object sender, EventArgs e)
        {
            // Restores the saved bounds, or uses the given default rectangle when none are stored.
            Config.RestoreDialogRect("/config/ConfigManager/SnapshotListDialog", this, new Rect(200, 200, 744, 568));
        }
    }
}
