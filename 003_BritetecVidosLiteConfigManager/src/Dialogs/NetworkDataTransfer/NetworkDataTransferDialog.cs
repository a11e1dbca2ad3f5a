/*
 * Shows a list of devices, one row per transfer task, and drives those tasks from start to finish.
 * Callers fill the device map through SetDevices and adjust TransferOptions before the form loads,
 * because the Load handler runs Init. Init turns each device entry into a task with its own copy
 * of the options and a row holding status text and a progress bar. Start launches the tasks,
 * optionally capped by MaxTasksCount, and the tasks report back through three events keyed by URL
 * ID that are marshalled onto the UI thread. Closing maps the overall state to the DialogResult
 * and cancels unfinished work.
 */
using DBControls = Britetec.VidosLite.ConfigManager.DBControls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer
{
    public partial class NetworkDataTransferDialog : Form
    {
        /// <summary>
        /// Created in code and docked to fill m_panelListView; its column order must match the cell
        /// indices 1 and 2 that ListViewNode reads.
        /// </summary>
        private DBControls.DBTreeListView m_listView;

        /// <summary>
        /// Read only by Init to fill each row's status cell, so it must be set before the form
        /// loads; when empty, the translated 'Click Start' hint is used instead.
        /// </summary>
        public string InitialStatusMsg { get; set; } = "";
        /// <summary>
        /// Caps how many tasks run at once; zero or a negative value, such as the default -1, makes
        /// Start launch every task together.
        /// </summary>
        public int MaxTasksCount { get; set; } = -1;
        

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr w, IntPtr l);

        public NetworkDataTransferDialog()
        {
            InitializeComponent();

            BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;
            m_listView = new DBControls.DBTreeListView(true, true);
            ((ISupportInitialize)(m_listView)).BeginInit();
            m_listView.Dock = DockStyle.Fill;
            m_listView.Name = "m_listView";
            m_listView.TabIndex = 0;
            m_listView.DragDropEnabled = false;
            m_listView.HotTracking = false;
            m_listView.SelectionPerCell = false;
            m_listView.SelectedNodes.Clear();
            // Cancelling every selection means clicks never select a row.
            m_listView.BeforeNodeSelect += (s, args) =>
            {
                args.Cancel = true;
            };
            m_listView.ToolTipEnabled = true;
            m_panelListView.Controls.Add(m_listView);

            // Column order defines the cell indices: Device is cell 0 (the node name), Status is
            // cell 1 and Progress is cell 2.
            m_listView.AddColumnHead(tr("Device"), 40, false, true);
            m_listView.AddColumnHead(tr("Status"), 40, false, false);
            m_listView.AddColumnHead(tr("Progress"), 19, false, false);

            ((ISupportInitialize)(m_listView)).EndInit();
        }

        /// <summary>
        /// Per-device settings for Init: TaskType picks the task class, a non-empty UrlPath
        /// replaces the copied options' UrlPath, and Tag is passed only to the CBSCommission task.
        /// The parameterless constructor leaves TaskType at its first value, http, which is what
        /// both list-based SetDevices overloads use.
        /// </summary>
        public class TaskOptions
        {
            public string UrlPath { get; set; } = "";
            public TaskTypeEn TaskType;
            public object Tag { get; set; }

            public TaskOptions()
            {
            }

            public TaskOptions(TaskTypeEn taskType, object tag = null)
            {
                TaskType = taskType;
                Tag = tag;
            }

            public TaskOptions(string urlPath)
            {
                UrlPath = urlPath;
            }
        }

        private string tr(string text)
        {
            return Translator.Translate("NetworkDataTransferDialog", text);
        }

        /// <summary>
        /// Device-to-settings map that Init walks; SetDevices either appends to it or replaces it
        /// wholesale.
        /// </summary>
        private Dictionary<IDevice, TaskOptions> m_devices = new Dictionary<IDevice, TaskOptions>();

        /// <summary>
        /// Template options with a 180 second timeout. Callers configure it through
        /// TransferOptions, and Init gives each task a copy, so changes to its fields after Load do
        /// not reach existing tasks.
        /// </summary>
        private NetworkDataTransferOptions m_transferOptions = new NetworkDataTransferOptions(TimeSpan.FromSeconds(180));

        /// <summary>
        /// Serialises the finish handler's scan of task states, its running-counter update and its
        /// start of the next waiting task.
        /// </summary>
        private object m_taskOperationFinishedLock = new object();

        /// <summary>
        /// Both maps are keyed by the task's URL ID, the same key the task events carry, so an
        /// event can find its task and its row.
        /// </summary>
        private Dictionary<string, INetworkDataTransferTask> m_networkDataTransferTasks = new Dictionary<string, INetworkDataTransferTask>();
        private Dictionary<string, ListViewNode> m_listViewNodeByUrlID = new Dictionary<string, ListViewNode>();



        /// <summary>
        /// Row for one task: cell 1 holds the status text and tooltip, and cell 2 hosts the
        /// progress bar added in Init.
        /// </summary>
        private class ListViewNode : DBControls.DBTreeListViewNode
        {
            public int ProgressBarValue
            {
                get
                {
                    return ProgressBar.Value;
                }
                set
                {
                    // Out-of-range values are ignored instead of being passed to
                    // ProgressBar.Value, which throws for them; with Init's 0 to 100 range, a
                    // report of 150 leaves the bar unchanged.
                    if (value < ProgressBar.Minimum || value > ProgressBar.Maximum)
                        return;

                    ProgressBar.Value = value;
                }
            }

            public ProgressBar ProgressBar
            {
                get
                {
                    // Casts the control hosted in cell 2, so it depends on Init having added the
                    // ProgressBar as the second extra cell.
                    return (ProgressBar)GetCellInfo(2).Cell.HostedControl;
                }
            }

            public ListViewNode(string name) : base(name)
            {

            }

            public void SetStatus(string msg)
            {
                GetCellInfo(1).Text = msg;
            }

            public void SetTooltip(string msg)
            {
                GetCellInfo(1).ToolTip = msg;
            }

            public string GetStatus()
            {
                return GetCellInfo(1).Text;
            }

            /// <summary>
            /// A negative progress leaves the bar as it is, so a report that carries only a byte
            /// count does not move it.
            /// </summary>
            public void SetProgress(int progress, long bytesReceived, string msg)
            {
                var statusMsg = "";
                if (!string.IsNullOrEmpty(msg))
                    statusMsg = msg;

                if (bytesReceived > 0)
                {
                    if (statusMsg.Length > 0)
                        statusMsg += "  ";

                    statusMsg += "Transmitted " + (bytesReceived / 1024) + " KB";
                }                    

                // Update Progressbar
                if (progress >= 0)
                    ProgressBarValue = progress;
            }
        }

        /// <summary>
        /// Builds one task and one row per device entry; it runs from the Load handler, so the
        /// device map and options must be complete before the form is shown.
        /// </summary>
        private void Init()
        {
            foreach (var pair in m_devices)
            {
                INetworkDataTransferTask networkDataTransferTask = null;
                var device = pair.Key;
                var task = pair.Value;
                var taskName = pair.Key.Name + " (" + pair.Key.URL.ID + ")";
                // Each task gets its own copy of the template, and the optional UpdateMimeInfo
                // hook then adjusts that copy's MimeInfo for this device.
                NetworkDataTransferOptions transferOptions = new NetworkDataTransferOptions(m_transferOptions);
                transferOptions.UpdateMimeInfo?.Invoke(transferOptions.MimeInfo, device);

                switch (task.TaskType)
                {
                    case TaskTypeEn.http:
                        // The copy constructor does not carry UseNetClient, so the template's
                        // value is handed to the HTTP task directly.
                        networkDataTransferTask = new HttpNetworkDataTransferTask(transferOptions, device, taskName, m_transferOptions.UseNetClient);
                        break;
                    case TaskTypeEn.NetApp:
                        networkDataTransferTask = new NetAppNetworkDataTransferTask(transferOptions, device, taskName);
                        break;
                    case TaskTypeEn.CBSCommission:
                        networkDataTransferTask = new CBSCommissionTask(transferOptions, device, taskName, task.Tag);
                        break;
                }

                // A TaskType with no case above leaves the task null, so that device gets neither
                // a task nor a row.
                if (networkDataTransferTask != null)
                {
                    if (!string.IsNullOrEmpty(task.UrlPath))
                    {
                        networkDataTransferTask.TransferOptions.UrlPath = task.UrlPath;
                    }
                    networkDataTransferTask.transferProgressChanged += TaskTransferProgressChanged;
                    networkDataTransferTask.operationFinished += TaskOperationFinished;
                    networkDataTransferTask.statusChanged += TaskStatusChanged;
                    // When two devices share a URL ID, only the first task goes into the map, so
                    // Start, the finish scan and closing see only that one.
                    if (!m_networkDataTransferTasks.ContainsKey(networkDataTransferTask.URL.ID))
                        m_networkDataTransferTasks.Add(networkDataTransferTask.URL.ID, networkDataTransferTask);

                    var node = new ListViewNode(networkDataTransferTask.Name);
                    m_listView.AddNode(null, node, true, -1);
                    // Cells must be added in this order: the status text becomes cell 1 and the
                    // progress bar cell 2, matching ListViewNode.
                    if (!string.IsNullOrEmpty(InitialStatusMsg))
                        node.AddCell(InitialStatusMsg);
                    else
                        node.AddCell(tr("Click 'Start' to transfer file."));
                    var progressBar = new ProgressBar();
                    progressBar.Minimum = 0;
                    progressBar.Maximum = 100;
                    progressBar.Step = 1;
                    progressBar.Value = 0;
                    progressBar.Height = 20;
                    node.AddCell(progressBar);

                    if (!m_listViewNodeByUrlID.ContainsKey(networkDataTransferTask.URL.ID))
                        m_listViewNodeByUrlID.Add(networkDataTransferTask.URL.ID, node);
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws if a device is already present, including one added by an earlier
        /// call.
        /// </summary>
        public void SetDevices(ArrayList devices)
        {
            foreach (IDevice device in devices)
            {
                m_devices.Add(device, new TaskOptions());
            }
        }

        public void SetDevices(IEnumerable<IDevice> devices)
        {
            foreach (IDevice device in devices)
            {
                m_devices.Add(device, new TaskOptions());
            }
        }

        /// <summary>
        /// Keeps the caller's dictionary itself rather than a copy, so changes the caller makes to
        /// it before Load are seen by Init.
        /// </summary>
        public void SetDevices(Dictionary<IDevice, TaskOptions> devices)
        {
            m_devices = devices;
        }
        
        /// <summary>
        /// Overall dialog state: Start sets it to Started, and the finish handler sets it to Done
        /// or Error once all tasks have finished; FormClosing maps it to the DialogResult.
        /// </summary>
        private StateEn m_state;

        /// <summary>
        /// Counts tasks that have started but not yet reported finishing; with MaxTasksCount set,
        /// it limits how many tasks Start launches.
        /// </summary>
        private int m_runningTasksCount = 0;

        /// <summary>
        /// Walks the tasks in the map's enumeration order. With MaxTasksCount 2 and five tasks, the
        /// first two start and the loop stops when the count reaches 2; the finish handler later
        /// starts the rest that are still in state None, one per finished task.
        /// </summary>
        private void Start()
        {
            m_state = StateEn.Started;

            foreach (var task in m_networkDataTransferTasks.Values)
            {
                m_runningTasksCount++;
                task.Start();
                if (MaxTasksCount > 0 && m_runningTasksCount >= MaxTasksCount)
                    break;
            }
        }

        /// <summary>
        /// Shared by the dialog and its tasks; the finish handler counts only Done, Error and
        /// Canceled as finished, and only Done as success.
        /// </summary>
        public enum StateEn
        {
            None,
            Started,
            Transfering,
            Done,
            Error,
            Canceled,
            NotStarted,
            FileNotFound,
            Fail,
            DeviceNotConnected
        }

        public enum TaskTypeEn
        {
            http,
            NetApp,
            CBSCommission
        }

        public NetworkDataTransferOptions TransferOptions
        {
            get
            {
                return m_transferOptions;
            }
        }

        /// <summary>
        /// Passes a URL ID to the matching task's Update; an unknown ID is ignored.
        /// </summary>
        public void CheckTaskState(string url)
        {
            INetworkDataTransferTask task;
            if (!m_networkDataTransferTasks.TryGetValue(url, out task))
                return;
            
            task.Update();
        }

        /// <summary>
        /// Task events may arrive on other threads, so the row update is posted to the UI thread
        /// with BeginInvoke, or run directly when already on it; a URL ID with no row is ignored.
        /// </summary>
        void TaskTransferProgressChanged(string urlID, int progress, long bytesReceived, string msg)
        {
            Action updateProgressbar = new Action(() =>
            {
                if (!m_listViewNodeByUrlID.TryGetValue(urlID, out ListViewNode node))
                    return;

                node.SetProgress(progress, bytesReceived, msg);
            });

            if (this.InvokeRequired)
                this.BeginInvoke(updateProgressbar);
            else
                updateProgressbar();
        }

        /// <summary>
        /// Decides whether the whole batch is over by reading every task's State, not the state
        /// argument, so a task must set its own State to Done, Error or Canceled before raising
        /// this event.
        /// </summary>
        void TaskOperationFinished(string urlID, StateEn state, object Tag, string errorMessage, System.IO.MemoryStream stream)
        {
            Action taskOperationFinished = new Action(() =>
            {
                lock (m_taskOperationFinishedLock)
                {
                    bool errorOccured = false;
                    bool allTasksFinished = true;
                    foreach (INetworkDataTransferTask dstask in m_networkDataTransferTasks.Values)
                    {
                        // Example: Done, Error, Done means all tasks are finished with an error,
                        // giving Error overall, while Done, Started, Done leaves the batch
                        // unfinished. A running task also sets errorOccured, but that flag is read
                        // only when every task has finished.
                        if (dstask.State != StateEn.Done && dstask.State != StateEn.Error &&
                            dstask.State != StateEn.Canceled)
                        {
                            allTasksFinished = false;
                        }

                        if (dstask.State != StateEn.Done)
                        {
                            errorOccured = true;
                        }
                    }

                    // The check keeps an extra finish report from driving the counter below zero.
                    if (m_runningTasksCount > 0)
                        m_runningTasksCount--;

                    if (allTasksFinished)
                    {
                        m_state = errorOccured ? StateEn.Error : StateEn.Done;
                        // Only the bar of the task whose report completed the batch turns red,
                        // through native progress-bar state 2.
                        if (m_state == StateEn.Error && m_listViewNodeByUrlID.TryGetValue(urlID, out var node))
                            SetProgressBarColor(node.ProgressBar.Handle, 2);

                        // Restores the label that the Start click changed to Cancel.
                        m_buttonClose.Text = tr("Close");
                    }

                    // Keeps the cap in force: each finish starts at most one waiting task, the
                    // first one in state None in map order.
                    if (MaxTasksCount > 0)
                    {
                        // start next task
                        foreach (var item in m_networkDataTransferTasks.Values)
                        {
                            if (item.State == StateEn.None)
                            {
                                m_runningTasksCount++;
                                item.Start();
                                break;
                            }
                        }
                    }
                }
            });

            if (this.InvokeRequired)
                this.BeginInvoke(taskOperationFinished);
            else
                taskOperationFinished();
        }


        /// <summary>
        /// Reading Handle creates the native window if it does not exist yet, and SendMessage
        /// delivers the message synchronously.
        /// </summary>
        private void SetProgressBarColor(IntPtr handle, int state)
        {
            // WM_USER (0x400) plus 16 is the progress bar's PBM_SETSTATE message.
            const uint PBM_SETSTATE = 0x400 + 16;
            // Note:
            //  PBST_NORMAL (1): Normal (Green)
            //  PBST_ERROR (2): Error (Red)
            //  PBST_PAUSED (3): Paused (Yellow)
            //
            SendMessage(handle, PBM_SETSTATE, (IntPtr)state, IntPtr.Zero);
        }

        /// <summary>
        /// The lookup and the duplicate check run on the calling thread before marshalling, and a
        /// message equal to the current status is dropped. A null or empty tooltip leaves the
        /// previous tooltip in place.
        /// </summary>
        void TaskStatusChanged(string urlID, string msg, string tooltipText = null)
        {
            ListViewNode node = null;
            if (!m_listViewNodeByUrlID.TryGetValue(urlID, out node))
                return;

            if (msg == node.GetStatus())
                return;

            Action setStatus = new Action(() =>
            {
                node.SetStatus(msg);
                if (!string.IsNullOrEmpty(tooltipText))
                    node.SetTooltip(tooltipText);
            });

            if (this.InvokeRequired)
                this.BeginInvoke(setStatus);
            else
                setStatus();
        }

        /// <summary>
        /// Disabling Start keeps the batch from being launched twice, and Close reads Cancel while
        /// tasks run until the finish handler sets it back.
        /// </summary>
        private void m_buttonStart_Click(object sender, EventArgs e)
        {
            m_buttonStart.Enabled = false;
            m_buttonClose.Text = tr("Cancel");
           
            Start();
        }

        private void m_buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void NetworkDataTransferDialog_Load(object sender, EventArgs e)
        {
            Init();
        }

        /// <summary>
        /// Any state other than Done, Error included, gives Abort and calls Cancel on every task
        /// whether finished or not; only Done yields OK.
        /// </summary>
        private void NetworkDataTransferDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            switch (m_state)
            {
                default:
                case StateEn.None:
                case StateEn.Started:
                case StateEn.Transfering:
                case StateEn.Error:
                case StateEn.Canceled:
                    DialogResult = DialogResult.Abort;
                    foreach (var task in m_networkDataTransferTasks.Values)
                    {
                        task.Cancel();
                    }
                    break;
                case StateEn.Done:
                    DialogResult = DialogResult.OK;
                    break;
            }

            // Unsubscribing comes last, so events raised after the form has closed no longer call
            // into it.
            foreach (var task in m_networkDataTransferTasks.Values)
            {
                task.transferProgressChanged -= TaskTransferProgressChanged;
                task.operationFinished -= TaskOperationFinished;
                task.statusChanged -= TaskStatusChanged;
            }
        }
    }
}
