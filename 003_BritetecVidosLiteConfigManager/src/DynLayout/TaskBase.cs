/*
 * Provides the base for dynamic layout I/O tasks on a tab page: each instance gets a sequential
 * ID, holds its controls grouped by an integer key and tracks a flag-style TaskState. State
 * changes go through SetTaskState or AppendTaskState, which raise TaskStateChanged, and
 * SetTaskState also fires OnDone once Finished is set. A deadline guards against stalled tasks:
 * StartTimeoutProtection attaches OnTimer to one static one-second timer shared by all tasks.
 * UpdateTimeToLiveTimer extends the deadline from protocol manager timeouts, and an expired
 * deadline cancels the task. Dispose detaches from the timer and marks the task disposed.
 */
using Britetec.VidosLite.ConfigManager.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Runtime.CompilerServices;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Base class for Dynconfigmanager tasks
    /// </summary>
    public class TaskBase : IIoTask, IDisposable
    {
        #region private fields
        /// <summary>
        /// Shared counter: each new instance takes the next value, so the first task gets ID 1.
        /// </summary>
        private static int s_taskID = 0;
        /// <summary>
        /// In milliseconds; also the minimum applied to protocol manager timeouts.
        /// </summary>
        private const int DefaultTimeout = 10000;

        /// <summary>
        /// The task identifier is set by
        ///   private int m_taskID = s_taskID = s_taskID + 1
        /// </summary>
        int m_taskID = ++s_taskID;
        protected LogicDynTabPage m_tabPage = null;
        protected TaskType m_taskType = TaskType.Unknown;
        protected TaskState m_taskState = TaskState.Created;
        protected string PageAbsoluteCID;
        protected string PageName;
        /// <summary>
        /// The deadline checked by OnTimer; Pulse moves it forward.
        /// </summary>
        protected DateTime LiveUntil = DateTime.Now;
        /// <summary>
        /// Sorted by key, so Controls and GetErrorItems walk the groups in ascending key order.
        /// </summary>
        protected SortedList<int, List<IDynControl>> m_controls = new SortedList<int, List<IDynControl>>();
        /// <summary>
        /// Timer is created as this:
        ///   timer = new System.Timers.Timer(1000);
        ///   timer.SynchronizingObject = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.SynchronizingObject;
        ///   timer.Start()
        /// </summary>
        private static Timer timeToLiveTimer = null;

        /// <summary>
        /// Every label is nine characters wide so that log lines stay aligned.
        /// </summary>
        public static Dictionary<TaskType, string> TaskTypeString = new Dictionary<TaskType, string>
        {
            { TaskType.Action,        "[Action] " },
            { TaskType.LoadValues,    "[Load]   " },
            { TaskType.ResetValues,    "[Reset]  " },
            { TaskType.SaveValues,    "[Save]   " },
            { TaskType.Unknown,       "[Unknown]" }
        };

        #endregion
        #region accessors
        /// <summary>
        /// The event of task state changes
        /// </summary>
        public event TaskStateChangedDelegate TaskStateChanged;
        public int ControlsCount
        {
            get
            {
                // Counts controls across all groups.
                return m_controls.Sum(kvp => kvp.Value.Count);
            }
        }
        public TaskState State
        {
            get
            {
                return m_taskState;
            }
        }

        public TaskType TaskType
        {
            get
            {
                return m_taskType;
            }
        }

        public bool Canceled
        {
            get
            {
                return m_canceled;
            }
        }

        public int TaskID
        {
            get
            {
                return m_taskID;
            }
        }
        public TaskState TaskState
        {
            get
            {
                return m_taskState;
            }
        }

        /// <summary>
        /// A task info to be printed within the logs
        /// returns
        ///     "[{page name}][Task ID: {task id}]{task type}"
        /// </summary>
        public string TaskInfo
        {
            get
            {
                string name = PageName;
                if (name.Length > 16)
                {
                    // Names over 16 characters are cut to 15 plus an asterisk, so
                    // "VideoInputSettings" becomes "VideoInputSetti*". Task 7 prints as "0007".
                    name = name.Substring(0, 15) + "*";
                }
                return string.Format("[{0}][Task ID: {1:0000}]{2} ", name.PadRight(16, ' '), TaskID, TaskTypeString[TaskType]);
            }
        }

        /// <summary>
        /// Gets the task controls
        /// </summary>
        public IEnumerable<IDynControl> Controls
        {
            get
            {
                // Builds a new flat list on each call, so callers may change it without touching
                // m_controls.
                List<IDynControl> controls = new List<IDynControl>();
                foreach (var kvp in m_controls)
                {
                    controls.AddRange(kvp.Value);
                }
                return controls;
            }
        }

        public System.Timers.Timer TimeToLiveTimer
        {
            get
            {
                // The first task that needs the timer creates it, and every task reuses it after
                // that.
                if (timeToLiveTimer == null)
                {
                    CreateTimer();
                }
                return timeToLiveTimer;
            }
        }

        protected bool IsFinished
        {
            get
            {
                // True once any of Finished, Canceled or Disposed is set.
                return m_taskState.HasFlag(TaskState.Finished) || m_taskState.HasFlag(TaskState.Canceled) || m_taskState.HasFlag(TaskState.Disposed);
            }
        }

        protected bool m_canceled = false;

        #endregion
        #region public callbacks
        public Action<bool> OnDone;

        public virtual void Cancel()
        {
            m_canceled = true;
            // OnDone therefore receives false, because the new state lacks OperationSuccess.
            SetTaskState(TaskState.Finished | TaskState.Canceled);
        }

        /// <summary>
        /// Update the task state; then execute the
        /// TaskStateChanged if it is not null
        /// </summary>
        /// <param name="state"></param>
        public void AppendTaskState(TaskState state)
        {
            // Once Canceled is set, updates without Finished are dropped. A Finished update has
            // its Canceled bit removed, though the existing Canceled bit survives the OR below.
            if (this.m_taskState.HasFlag(TaskState.Canceled))
            {
                if (!state.HasFlag(TaskState.Finished))
                    return;
                else
                    state = state & ~TaskState.Canceled;
            }

            // Adds flags to the current state and, unlike SetTaskState, never calls OnDone.
            this.m_taskState = this.m_taskState | state;
            if (this.TaskStateChanged != null)
            {
                this.TaskStateChanged(this, this.m_taskState);
            }
        }

        /// <summary>
        /// Update the task state; then execute the
        /// TaskStateChanged if it is not null
        /// </summary>
        /// <param name="state"></param>
        public void SetTaskState(TaskState state)
        {
            // Same cancel guard as AppendTaskState, but here the state is replaced. A canceled
            // task set to Finished|OperationSuccess ends with exactly those flags and no Canceled.
            if (this.m_taskState.HasFlag(TaskState.Canceled))
            {
                if (!state.HasFlag(TaskState.Finished))
                    return;
                else
                    state = state & ~TaskState.Canceled;
            }

            this.m_taskState = state;

            if (m_taskState.HasFlag(TaskState.Finished) && OnDone != null)
            {
                // OnDone gets whether OperationSuccess is set and is then cleared, so a handler
                // runs at most once even if Finished is set again.
                OnDone?.Invoke(m_taskState.HasFlag(TaskState.OperationSuccess));
                OnDone = null;
            }

            if (this.TaskStateChanged != null)
            {
                this.TaskStateChanged(this, this.m_taskState);
            }
        }

        protected void LogIOStatus(int actual, int error, int total, List<string> missing, int internalTasksCount)
        {
            // The message is built only when DynLayout logging is active. Counts print as three
            // digits, so 5/0/12 shows as 005/000/012, and missing names go on a second line.
            if (CmLog.Active.HasFlag(LoggingCategory.DynLayout))
            {
                CmLog.Log(LoggingCategory.DynLayout, TaskInfo + string.Format("{0:000}/{1:000}/{2:000} Internal tasks {3} ", actual, error, total, internalTasksCount));

                if (missing.Count > 0)
                {
                    CmLog.Log(LoggingCategory.DynLayout, string.Join(", ", missing));
                }
            }
        }

        public virtual void StartTask()
        {
        }
        #endregion

        #region time to live update

        protected void Pulse(double timeToLive)
        {
            LiveUntil = DateTime.Now.AddMilliseconds(timeToLive);
        }

        private static void CreateTimer()
        {
            timeToLiveTimer = new Timer(1000);
            timeToLiveTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
            timeToLiveTimer.Start();
        }

        public TaskBase()
        {
        }

        /// <summary>
        /// Creates the task and initializes it with 10sec timeout
        /// </summary>
        /// <param name="tabPage"></param>
        public TaskBase(LogicDynTabPage tabPage)
        {
            m_tabPage = tabPage;
            // Without a config page, the CID and name are empty strings. Every task starts with a
            // 10-second lifetime.
            PageAbsoluteCID = (m_tabPage.ConfigXmlPage != null) ? m_tabPage.ConfigXmlPage.AbsoluteCID : string.Empty;
            PageName = (m_tabPage.ConfigXmlPage != null) ? m_tabPage.ConfigXmlPage.NameTranslated : string.Empty;
            Pulse(DefaultTimeout);
        }

        protected void UpdateTimeToLiveTimer(UInt32 sid)
        {
            // Locks on the task, the same lock that OnTimer and StartTimeoutProtection take around
            // the deadline.
            lock (this)
            {
                var pms = m_tabPage.IResourceView.ProtocolManagerCollection.Items;
                // With no protocol managers, the deadline is left as it is.
                if ((pms == null) || (pms.Count == 0))
                {
                    // there is no protocol manager
                    return;
                }

                // Takes the largest timeout among distinct managers for this sid, raised to at
                // least 10000. Timeouts 4000 and 15000 give 15000, and 4000 alone gives 10000.
                var timeout = pms.Distinct().Select(p => p.IoTaskTimeout(sid)).Max();

                if (timeout < DefaultTimeout)
                {
                    timeout = DefaultTimeout;
                }

                Pulse(timeout);
            }
        }

        public void StartTimeoutProtection()
        {
            lock (this)
            {
                // The deadline is reset to 10 seconds before attaching, so an old LiveUntil cannot
                // expire the task on the next tick.
                Pulse(DefaultTimeout);
                TimeToLiveTimer.Elapsed += OnTimer;
            }
        }
        /// <summary>
        ///  Callback called in case timeout has occured
        ///  (every second when the TimeToLiveTimer is enabled)
        ///  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnTimer(Object sender, ElapsedEventArgs args)
        {
            lock (this)
            {
                // Checked on each one-second tick. The handler detaches first, so an expired task
                // is handled once.
                if (LiveUntil < DateTime.Now)
                {
                    TimeToLiveTimer.Elapsed -= OnTimer;

                    if (this.m_taskState.HasFlag(TaskState.Disposed) ||
                        this.m_taskState.HasFlag(TaskState.Finished) ||
                        this.m_taskState.HasFlag(TaskState.Canceled))
                        return;

                    // Timing out cancels the task, which invokes OnDone with false.
                    SetTaskState(TaskState.Finished | TaskState.Canceled);
                }
            }
        }

        #endregion

        #region Tasks

        public override bool Equals(object obj)
        {
            // Equality uses only the task type and tab page. The task ID is ignored, so two load
            // tasks on one page are equal.
            if (!(obj is TaskBase))
                return false;

            TaskBase t = obj as TaskBase;
            if (t.m_taskType != this.m_taskType)
                return false;

            if (t.m_tabPage != this.m_tabPage)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return (int)m_taskType + m_taskID;
        }

        public List<string> GetErrorItems()
        {
            // Error items are only gathered after a successful, uncanceled run; otherwise the
            // result is null.
            var isSuccess = State.HasFlag(TaskState.OperationSuccess) && !State.HasFlag(TaskState.Canceled);
            if (!isSuccess)
                return null;

            var r = new List<string>();
            try
            {
                foreach (var ctrlLst in m_controls.Values)
                {
                    // Hidden controls are not reported.
                    foreach (var c in ctrlLst.Where(c => c.Visible))
                    {
                        // A control in Error state is listed with the "Missing: " prefix, and any
                        // other state besides Loaded gets "  Error: ".
                        if (c.State == ControlState.Error)
                            r.Add("Missing: " + c.Info.AbsoluteCID);
                        else if (c.State != ControlState.Loaded)
                            r.Add("  Error: " + c.Info.AbsoluteCID);
                    }
                }
            }
            catch (Exception)
            {
            }

            // An empty result is returned as null, so null means both an unsuccessful run and no
            // errors.
            if (r.Count == 0)
                return null;

            return r;
        }

        public virtual void Dispose()
        {
            lock (this)
            {
                // The getter creates the shared timer if needed, so this branch is always taken.
                // On a task already Canceled, SetTaskState drops Disposed because it lacks
                // Finished.
                if (this.TimeToLiveTimer != null)
                {
                    this.TimeToLiveTimer.Elapsed -= OnTimer;
                    SetTaskState(TaskState.Disposed);
                }
            }
        }

        #endregion
    }
}
